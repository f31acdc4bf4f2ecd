/*
 * Collects meter load profiles and quality parameters by paging through a remote API's search
 * endpoints. Each method resets the shared cOffset, fills a request template by plain text
 * substitution, posts it through SendRequest, parses the JSON reply and passes its "data" part to
 * a converter that appends to the result list. The loop repeats while needDataRead(jsonData)
 * returns true.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using ARM;
using System.Web;

namespace ARM {
    public partial class ClientAPI  {
        public List<cLoadProfile> GetAllMeterProfiles(int deep) {
            // Starts paging from the first record; cOffset is instance state, so any other read
            // running on this instance would be reset as well.
            cOffset = 0;
            var result = new List<cLoadProfile>();
            dynamic jsonData;
            do {
                // With deep = 7, DT_START becomes today minus seven days formatted with cJsonDt,
                // METER_LN is removed so no meter filter is added, and the OBIS list becomes
                // quoted and comma-separated, like 'a','b'.
                var requestBody = cProfileReq
                    .Replace("OFFSET", cOffset + "")
                    .Replace("LIMIT", cLimit + "")
                    .Replace("DT_START", DateTime.Today.AddDays(-deep).ToString(cJsonDt))
                    .Replace("METER_LN", "")
                    .Replace("OBIS_CODES", "'" + string.Join("','", lpObis) + "'");
                string responce;
                // A failed send throws with the response text as its message, and any pages
                // already collected are discarded.
                if(!SendRequest(this.apiUrl, "load-profiles/search", cPOST, requestBody, out responce, false))
                    throw new Exception(responce);
                // An unparsable reply becomes null, so nothing is added and needDataRead receives
                // null.
                try { jsonData = Newtonsoft.Json.JsonConvert.DeserializeObject(responce); } catch { jsonData = null; };

                var data = jsonData?["data"];
                if(data != null)
                    json2Profile(data, result);

            } while(needDataRead(jsonData));
            return result;
        }

        public List<cLoadProfile> GetProfileList(cApiGetData reqData) {
            cOffset = 0;
            var result = new List<cLoadProfile>();
            dynamic jsonData;
            do {
                var requestBody = cProfileReq
                    .Replace("OFFSET", cOffset + "")
                    .Replace("LIMIT", cLimit + "")
                    .Replace("DT_START", reqData.dtStart.ToString(cJsonDt))
                    .Replace("METER_LN", ", 'logical_device_name': {'eq': '" + reqData.ln + "'}")
                    .Replace("OBIS_CODES", "'" + string.Join("','", lpObis) + "'");

                string responce;
                if(!SendRequest(this.apiUrl, "load-profiles/search", cPOST, requestBody, out responce, false))
                    throw new Exception(responce);
                try { jsonData = Newtonsoft.Json.JsonConvert.DeserializeObject(responce); } catch { jsonData = null; };

                var data = jsonData?["data"];
                if(data != null)
                    json2Profile(data, result);

            } while(needDataRead(jsonData));
            return result;
        }

        /// <summary>
        /// isGr switches both the OBIS list and the endpoint, between average-value profiles and
        /// instant values.
        /// </summary>
        public List<cQualityParams> GetAllMeterQualityParams(int deep, bool isGr = false) {
            cOffset = 0;
            var result = new List<cQualityParams>();
            dynamic jsonData;
            do {
                var requestBody = cQualityReq
                    .Replace("OFFSET", cOffset + "")
                    .Replace("LIMIT", cLimit + "")
                    .Replace("DT_START", DateTime.Today.AddDays(-deep).ToString(cJsonDt))
                    .Replace("METER_LN", "")
                    .Replace("OBIS_CODES", "'" + string.Join("','", isGr ? qpGrObis : qpObis) + "'");
                string responce;
                if(!SendRequest(this.apiUrl, isGr ? "average-value-profiles/search" : "instant-values/search", cPOST, requestBody, out responce, false))
                    throw new Exception(responce);
                try { jsonData = Newtonsoft.Json.JsonConvert.DeserializeObject(responce); } catch { jsonData = null; };

                var data = jsonData?["data"];
                if(data != null)
                    json2QualityParam(data, result, isGr);

            } while(needDataRead(jsonData));
            return result;
        }
    }
}
