/*
 * Wraps a JSON HTTP API under the base address plus "/v1/". GetToken posts the credentials to
 * "login" and keeps the returned token, and each later SendRequest call attaches it as a Bearer
 * header until it is cleared. SendRequest carries every request: it builds the URL, writes a POST
 * body or sends a GET, and hands back the response text through an out parameter with a success
 * flag instead of throwing. The query templates hold single-quoted JSON with placeholder tokens,
 * next to lists of field names meant for their OBIS_CODES slot. IsConnected only reports whether a
 * token is held.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using ComponentFactory.Krypton.Toolkit;
using System.ServiceProcess;
using ARM.Properties;

namespace ARM
{
    public partial class ClientAPI
    {
        public const string cCompleted = "completed";
        public const string cExcluded = "excluded";
        public const string cError = "error";
        public const string cError2 = "finished with error";
        public const string cConnected = "connected";
        public const string cDisconnected = "disconnected";
        
        private readonly string apiUrl;

        public string ErrMessage;

        public ecLogger logger;

        private string access_token;

        private const string cPOST = "POST";
        private const string cGET = "GET";
        private const string cJsonDt = "yyyy-MM-dd HH:mm:ss";
        private const double tokW = 1000;
        private int cOffset = 0;
        private const int cLimit = 100;

        private readonly bool useDump;
        public List<Channel> Channels;

        private readonly int ReadTimeout;

        private Dictionary<int, string> mtypes;

        public ClientAPI(string _url, bool _useDump, int readTm, ecLogger logger = null)
        {
            apiUrl = _url + "/v1/";
            useDump = _useDump;
            ReadTimeout = readTm;
            this.logger = logger;
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls |
                System.Net.SecurityProtocolType.Tls11 |
                System.Net.SecurityProtocolType.Tls12;
            System.Net.ServicePointManager.ServerCertificateValidationCallback += delegate (
                    Object sender,
                    System.Security.Cryptography.X509Certificates.X509Certificate cert,
                    System.Security.Cryptography.X509Certificates.X509Chain chain,
                    System.Net.Security.SslPolicyErrors sslPolicyErrors)
            { return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None; };
        }

        /// <summary>
        /// Returns true with the response body, or false with the server's error body, the
        /// WebException message or the exception message, so callers must check the flag before
        /// parsing result. With auth set, no Authorization header is sent and the request body and
        /// reply stay off the dump console, which keeps the login password out of it.
        /// </summary>
        private bool SendRequest(string url_, string func, string method, string bodyParam, out string result, bool auth = false)
        {
            string url = string.Format("{0}{1}{2}", url_.TrimEnd(new char[] { '/' }), '/', func.TrimStart(new char[] { '/' }));
            try
            {
                if (useDump)
                    WWErrors.ToConsole(
                        "S-> " + url,
                        new object[0]);

                System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
                // Both timeouts are in milliseconds; ReadWriteTimeout also bounds writing the body
                // and reading the reply stream, which Timeout alone does not cover.
                request.Timeout = ReadTimeout;
                request.ReadWriteTimeout = ReadTimeout;
                request.Method = method;
                request.ContentType = "application/json";
                request.Accept = "application/json";
                if (!auth && !string.IsNullOrEmpty(access_token))
                {
                    request.Headers.Add("Authorization", "Bearer " + access_token);
                }
                request.Host = new Uri(url).Host;
                if (request.Method == cPOST)
                {
                    if (string.IsNullOrEmpty(bodyParam)) bodyParam = "{}";
                    // The templates are written with single quotes, so they become valid JSON only
                    // after this swap.
                    bodyParam = bodyParam.Replace('\'', '"');
                    if (useDump && !auth)
                        WWErrors.ToConsole(
                            "S-> " + bodyParam.Replace("\r", "").Replace("\n", ""),
                            new object[0]);
                        

                    // The length is counted as UTF-8 without a byte order mark, matching what the
                    // default StreamWriter emits, so multi-byte characters do not make the
                    // declared length differ from the bytes written.
                    request.ContentLength = new UTF8Encoding(false).GetByteCount(bodyParam);
                    using (var writer = new StreamWriter(request.GetRequestStream()))
                    {
                        writer.Write(bodyParam);
                    }
                }

                using (System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)request.GetResponse())
                {
                    System.IO.StreamReader sr = new System.IO.StreamReader(response.GetResponseStream());
                    result = sr.ReadToEnd();
                }
                if (useDump && !auth)
                    WWErrors.ToConsole(
                        "R<- " + result,
                        new object[0]);

                return true;
            }
            catch (System.Net.WebException wex)
            {
                // HTTP error statuses arrive here; the reply body is read so the caller gets the
                // server's error text rather than only the status message.
                if (wex.Response != null)
                {
                    using (var errResponse = wex.Response.GetResponseStream())
                    {
                        using (var reader = new StreamReader(errResponse))
                        {
                            result = reader.ReadToEnd();
                        }
                    }
                }
                else
                    result = wex.Message;

                if (useDump)
                    WWErrors.ToConsole(
                        "R<- " + result,
                        new object[0]);

                return false;
            }
            catch (Exception ex)
            {
                WWErrors.ToConsole(CommonResource.cReadError, ex);

                result = ex.Message;
                return false;
            }
        }

        public bool GetToken(string userpwd, out string err)
        {
            try
            {
                // Cleared first so that any failure path leaves the client reporting not
                // connected.
                access_token = null;
                if (string.IsNullOrEmpty(userpwd))
                {
                    err = "User;Password is not defined in RalroLor";
                    return false;
                }
                // Semicolons and spaces both separate: "user;pass" and "user pass" each give two
                // parts, and only the first two parts are used.
                var recs = userpwd.Split(new char[] { ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (recs.Length <= 1)
                {
                    err = "User or Password is not defined in RalroLor";
                    return false;
                }
                string result = null;
                dynamic response = null;
                string sBody = Newtonsoft.Json.JsonConvert.SerializeObject(new { name = recs[0], password = recs[1] },
                    new Newtonsoft.Json.JsonSerializerSettings { StringEscapeHandling = Newtonsoft.Json.StringEscapeHandling.EscapeHtml });
                sBody = sBody.Replace('\'','"');
                if (SendRequest(apiUrl, "login", cPOST, sBody, out result, true))
                {
                    try
                    {
                        response = Newtonsoft.Json.JsonConvert.DeserializeObject(result);
                    }
                    catch
                    {
                        response = null;
                    }

                    // A reply that is not JSON leaves response null and no token; a reply without
                    // a token field leaves access_token null, so the method returns false with the
                    // body in err.
                    if (response != null && response["token"] != null)
                        access_token = response["token"].ToString();
                }
                // err carries the raw reply on success as well, not only on failure.
                err = result;
                return !string.IsNullOrEmpty(access_token);
            }
            catch (Exception ex)
            {
                access_token = null;
                err = ex.Message;
                WWErrors.ToConsole("Get token exception: {0}", ex.Message);
                return false;
            }
        }

        public bool IsConnected()
        {
            return !string.IsNullOrEmpty(access_token);
        }

        
        /// <summary>
        /// These deprecated methods keep an older call pattern compiling: Connect and Login do
        /// nothing and report success, while Logout clears the token so IsConnected turns false.
        /// </summary>
        [Obsolete("Method is deprecated", false)]
        public bool Connect(string ipAddr, int ipPort, cUserData usr = null)
        {
            return true;
        }

        [Obsolete("Method is deprecated", false)]
        public bool? Login(cUserData usr)
        {
            return true;
        }

        [Obsolete("Method is deprecated", false)]
        public bool? Logout()
        {
            access_token = null;
            return true;
        }

        /// <summary>
        /// OFFSET, LIMIT, DT_START, METER_LN and OBIS_CODES are plain text tokens to be replaced
        /// before sending. METER_LN follows the date_time condition inside the where object, so its
        /// replacement must begin with a comma or be empty. Ordering by device name and then time
        /// keeps pages stable as the offset steps by the limit, for example 0, 100, 200 with cLimit
        /// 100.
        /// </summary>
        private string cAuRequest = @"{
'filters':{
'offset':OFFSET,
'limit':LIMIT,
'order':['logical_device_name','date_time'],
'where':{'date_time':{'gte':'DT_START'}METER_LN},
'fields':[
'logical_device_name',
'date_time',
OBIS_CODES
]}}";

        /// <summary>
        /// Field names for the OBIS_CODES slot; each must be quoted when inserted, since the
        /// template adds no quotes around the slot.
        /// </summary>
        private string[] auObis = new string[] { 
            "o_15_8_0","o_15_8_1","o_15_8_2","o_15_8_3","o_1_8_0","o_1_8_1","o_1_8_2","o_1_8_3",
            "o_2_8_0","o_2_8_1","o_2_8_2","o_2_8_3","o_3_8_0","o_3_8_1","o_3_8_2","o_3_8_3",
            "o_4_8_0","o_4_8_1","o_4_8_2","o_4_8_3"};

        /// <summary>
        /// Same shape as cAuRequest, but each row also returns the dst and period fields.
        /// </summary>
        private string cProfileReq = @"{
'filters':{
'offset':OFFSET,
'limit':LIMIT,
'order':['logical_device_name','date_time'],
'where':{'date_time':{'gte':'DT_START'}METER_LN},
'fields':[
'logical_device_name',
'date_time',
'dst',
'period', 
OBIS_CODES
]}}";

        private string[] lpObis = new string[] { 
            "o_15_4_0","o_1_4_0","o_2_4_0","o_3_4_0","o_4_4_0","o_15_5_0","o_1_5_0",
            "o_2_5_0","o_5_5_0","o_6_5_0","o_7_5_0","o_8_5_0","o_1_29_0","o_2_29_0",
            "o_5_29_0","o_6_29_0","o_7_29_0","o_8_29_0","o_15_8_0","o_1_8_0",
            "o_2_8_0","o_3_8_0","o_4_8_0","o_5_8_0","o_6_8_0","o_7_8_0","o_8_8_0"};

        private string cQualityReq = @"{
'filters':{
'offset':OFFSET,
'limit':LIMIT,
'order':['logical_device_name','date_time'],
'where':{'date_time':{'gte':'DT_START'}METER_LN},
'fields':[
'logical_device_name',
'date_time',
OBIS_CODES
]}}";

        /// <summary>
        /// The text is identical to cProfileReq.
        /// </summary>
        private string cProfileReq2 = @"{
'filters':{
'offset':OFFSET,
'limit':LIMIT,
'order':['logical_device_name','date_time'],
'where':{'date_time':{'gte':'DT_START'}METER_LN},
'fields':[
'logical_device_name',
'date_time',
'dst',
'period', 
OBIS_CODES
]}}";

        private string[] qpObis = new string[] { 
                        "o_14_7_0","o_15_7_0","o_16_7_0","o_21_7_0","o_31_7_0", 
                        "o_32_7_0","o_33_7_0","o_41_7_0","o_51_7_0","o_52_7_0","o_53_7_0",
                        "o_56_7_0","o_61_7_0","o_62_7_0","o_63_7_0","o_64_7_0",
                        "o_71_7_0","o_72_7_0","o_73_7_0","o_76_7_0","o_32_24_0","o_52_24_0",
                        "o_72_24_0","o_31_24_0","o_51_24_0","o_71_24_0","o_1_24_0","o_15_24_0"};

        /// <summary>
        /// Each of these six names also appears in qpObis.
        /// </summary>
        private string[] qpGrObis = new string[] { 
                        "o_32_24_0","o_52_24_0","o_72_24_0","o_31_24_0","o_51_24_0","o_71_24_0" };

        private string cAllEventsReq = @"{
'filters':{
'offset':OFFSET,
'limit':LIMIT,
'order':['logical_device_name','date_time'],
'where':{'date_time':{'gte':'DT_START'}METER_LN},
'fields':[
'logical_device_name',
'date_time',
'event_code'
]}}";

        /// <summary>
        /// Unlike cAllEventsReq, rows carry no logical_device_name field, though the query still
        /// orders by it.
        /// </summary>
        private string cMeterEventsReq = @"{
'filters':{
'offset':OFFSET,
'limit':LIMIT,
'order':['logical_device_name','date_time'],
'where':{'date_time':{'gte':'DT_START'}METER_LN},
'fields':[
'date_time',
'event_code'
]}}";

        private int sleepNext = 10000;
        private int totalWaitSec = 7200;
    }

}
