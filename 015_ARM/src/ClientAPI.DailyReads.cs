/*
 * Fetches daily meter profiles from the daily-profiles/search endpoint by filling the placeholders
 * in the request template cAuRequest and posting it page by page until needDataRead returns false.
 * GetAllMetersReadings asks for every meter from a start day counted back from today.
 * GetAutoreadList asks for one logical device from a start date the caller gives. Both reset the
 * shared cOffset field first and gather rows through json2Autoread into one list, so the calls on
 * one instance share paging state.
 */
using TelnoVik;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;

namespace ARM
{
    public partial class ClientAPI
    {
        public List<ClientAPI.cDailyProfile> GetAllMetersReadings(int deep)
        {
            // Restarts paging at the first page, since each pass builds its request text from this
            // field.
            cOffset = 0;
            List<ClientAPI.cDailyProfile> dailyProfiles = new List<ClientAPI.cDailyProfile>();
            dynamic respJob;

            do
            {
                // With deep = 7, DT_START becomes today minus seven days in cJsonDt format.
                // METER_LN becomes empty, so no meter filter is added. OBIS_CODES becomes a
                // quoted, comma-separated list such as 'a','b'.
                string sAu = cAuRequest.Replace("OFFSET", cOffset.ToString()).Replace("LIMIT", cLimit.ToString()).Replace("DT_START", DateTime.Today.AddDays(-deep).ToString(cJsonDt)).
                    Replace("METER_LN", "").Replace("OBIS_CODES", "'" + String.Join("','", auObis) + "'");
                if (!SendRequest(apiUrl, "daily-profiles/search", cPOST, sAu, out string resp, false))
                {
                    // A failed send throws, with the response text as the message.
                    throw new Exception(resp);
                }

                try
                {
                    respJob = JsonConvert.DeserializeObject(resp);
                }
                catch
                {
                    // A response that can't be parsed leaves respJob null, and that null is then
                    // passed to needDataRead.
                    respJob = null;
                }

                if (respJob?["data"] != null)
                {
                    json2Autoread(respJob?["data"], dailyProfiles);
                }
            }
            while (needDataRead(respJob));

            return dailyProfiles;
        }
        public List<ClientAPI.cDailyProfile> GetAutoreadList(ClientAPI.cApiGetData reqData)
        {
            cOffset = 0;
            List<ClientAPI.cDailyProfile> dailyProfiles = new List<ClientAPI.cDailyProfile>();
            dynamic respJob;

            do
            {
                // METER_LN becomes an extra equality filter on logical_device_name, with
                // reqData.ln inserted as is.
                string sAu = cAuRequest.Replace("OFFSET", cOffset.ToString()).Replace("LIMIT", cLimit.ToString()).Replace("DT_START", reqData.dtStart.ToString(cJsonDt)).
                    Replace("METER_LN", ", 'logical_device_name': {'eq': '" + reqData.ln + "'}").Replace("OBIS_CODES", "'" + String.Join("','", auObis) + "'");
                if (!SendRequest(apiUrl, "daily-profiles/search", cPOST, sAu, out string resp, false))
                {
                    throw new Exception(resp);
                }

                try
                {
                    respJob = JsonConvert.DeserializeObject(resp);
                }
                catch
                {
                    respJob = null;
                }

                if (respJob?["data"] != null)
                {
                    json2Autoread(respJob?["data"], dailyProfiles);
                }
            }
            while (needDataRead(respJob));

            return dailyProfiles;
        }
    }
}
