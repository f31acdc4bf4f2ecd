/*
 * Reads the device's identity fields and its local clock over the client's request helper, and
 * parses each JSON reply with Newtonsoft.Json. Both reading methods follow the same path: send a
 * GET, try to parse the reply, check one key field, and otherwise throw an Exception carrying
 * either the request's response text or a fixed "incorrect answer" message.
 */
using System;
using Newtonsoft.Json;

namespace ARM
{

    public partial class ClientAPI
    {
        #region API methods

        public DcInfo GetDcInfo()
        {
            string responseText;
            // On a failed request, the text returned through responseText becomes the exception
            // message at the final throw.
            if (SendRequest(apiUrl, "info", cGET, null, out responseText, false))
            {
                dynamic item = null;
                // Parse errors are swallowed, so malformed text lands in the "incorrect answer"
                // branch instead of escaping as a parser exception.
                try
                {
                    item = JsonConvert.DeserializeObject(responseText);
                }
                catch
                {
                    item = null;
                }
                // Only software_version must be present; the other three fields may come back
                // null.
                if (item != null && item["software_version"] != null)
                {
                    DcInfo dcInfo = new DcInfo();
                    dcInfo.name = item["name"]?.ToString();
                    dcInfo.modification = item["modification"]?.ToString();
                    dcInfo.logical_device_name = item["logical_device_name"]?.ToString();
                    dcInfo.software_version = item["software_version"]?.ToString();
                    return dcInfo;
                }
                else
                {
                    responseText = "GetDcSwVersion - incorrect answer";
                }
            }
            throw new Exception(responseText);
        }

        public DateTime GetDcTime()
        {
            string responseText;
            if (SendRequest(apiUrl, "status", cGET, null, out responseText, false))
            {
                dynamic item = null;
                try
                {
                    item = JsonConvert.DeserializeObject(responseText);
                }
                catch
                {
                    item = null;
                }
                if (item != null && item["local_time"] != null)
                {
                     // A present but unconvertible local_time value throws from Convert rather
                     // than producing the "incorrect answer" message.
                     return Convert.ToDateTime(item["local_time"]);
                }
                else
                {
                    responseText = "GetDcTime - incorrect answer";
                }
            }
            throw new Exception(responseText);
        }

        public QualeTo.ResponseType SetDcTime(DateTime newTime)
        {
            QualeTo.ResponseType result = 0;
            return result;
        }
        #endregion
    }
}
