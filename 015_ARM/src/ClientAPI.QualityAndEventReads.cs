/*
 * Reads quality parameters and meter events from a remote API page by page. Each method resets the
 * shared cOffset field and fills placeholders in a request template. It posts the request through
 * SendRequest, parses the JSON reply and adds its data to a list through a json2 helper. It
 * repeats while needDataRead reports more to read. A failed send throws with the reply text, while
 * a reply that won't parse adds nothing for that page.
 */
using QualeTo;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ARM
{
    public partial class ClientAPI
    {
        /// <summary>
        /// isGr switches to the average-value-profiles endpoint and the qpGrObis codes instead of
        /// instant-values and qpObis.
        /// </summary>
        public List<cQualityParams> GetQualityParamsList(cApiGetData reqData,bool isGr = false)
        {
            cOffset = 0;
            List<cQualityParams> qList = new List<cQualityParams>();
            dynamic obj;
            do
            {
                // METER_LN becomes a logical_device_name equality filter on reqData.ln, and
                // OBIS_CODES becomes a quoted comma-separated list, so codes A and B give 'A','B'.
                string req = cQualityReq.Replace("OFFSET",cOffset.ToString()).Replace("LIMIT",cLimit.ToString()).Replace("DT_START",reqData.dtStart.ToString(cJsonDt)).Replace("METER_LN",", 'logical_device_name': {'eq': '"+reqData.ln+"'}").Replace("OBIS_CODES", "'" + String.Join("','", isGr ? qpGrObis : qpObis) + "'");

                if(SendRequest(apiUrl, isGr ? "average-value-profiles/search" : "instant-values/search", cPOST, req, out string resp, false))
                {
                    try
                    {
                        obj = JsonConvert.DeserializeObject(resp);
                    }
                    catch
                    {
                        // A parse failure leaves obj null, so this page adds no rows and
                        // needDataRead gets null.
                        obj = null;
                    }
                    if(obj?.data != null)
                    {
                        json2QualityParam(obj.data, qList,isGr);
                    }
                }
                else
                {
                    // The exception message is whatever SendRequest put in resp.
                    throw new Exception(resp);
                }
            } while (needDataRead(obj));

            return qList;
        }

        public List<cApiEvents> GetAllMeterEvents(int deep)
        {
            cOffset = 0;
            List<cApiEvents> eList = new List<cApiEvents>();
            dynamic obj;
            do
            {
                // An empty METER_LN drops the meter filter, and the start is today's midnight
                // minus deep days, so deep 7 on the 10th starts on the 3rd.
                string req = cAllEventsReq.Replace("OFFSET", cOffset.ToString()).Replace("LIMIT", cLimit.ToString()).Replace("DT_START", DateTime.Today.AddDays(-deep).ToString(cJsonDt)).Replace("METER_LN", "");
                if( SendRequest(apiUrl, "events/search", cPOST, req, out string resp, false))
                {
                    try
                    {
                        obj = JsonConvert.DeserializeObject(resp);
                    }
                    catch
                    {
                        obj = null;
                    }
                    if (obj?.data != null)
                    {
                        json2Events(obj.data, eList);
                    }
                }
                else
                {
                    throw new Exception(resp);
                }
            } while (needDataRead(obj));
            return eList;
        }

        public List<cApiEvents> GetEventsList(cApiGetData reqData)
        {
            cOffset = 0;
            List<cApiEvents> eList = new List<cApiEvents>();
            dynamic obj;
            do
            {
                string req = cMeterEventsReq.Replace("OFFSET",cOffset.ToString()).Replace("LIMIT",cLimit.ToString()).Replace("DT_START",reqData.dtStart.ToString(cJsonDt)).Replace("METER_LN",", 'logical_device_name': {'eq': '" + reqData.ln + "'}");
                if(SendRequest(apiUrl, "events/search", cPOST, req, out string resp, false))
                {
                    try
                    {
                        obj = JsonConvert.DeserializeObject(resp);
                    }
                    catch
                    {
                        obj = null;
                    }
                    if (obj?.data != null)
                    {
                        // Unlike GetAllMeterEvents, this passes the meter's ln on to json2Events.
                        json2Events(obj.data, eList,reqData.ln);
                    }

                }
                else
                {
                    throw new Exception(resp);
                }
            } while (needDataRead(obj));
            return eList;
        }
    }
}
