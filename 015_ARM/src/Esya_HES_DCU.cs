/*
 * Reads meter data for one device from an HTTP API and writes the results to the database through
 * generated SQL. The constructor takes the API address from the device row and derives an auth
 * address from it. HandShake loads the meter channels from the database and, with the new API,
 * gets a token. The Load methods pass a data kind to readData, or readDataOld when newApiVers is
 * false. readData sends one GET request, gives the parsed answer to parseData once for each
 * channel whose flags ask for that kind, and runs the collected SQL in one batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

using Newtonsoft.Json;
using System.Data;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using ARM.Properties;
using System.Linq.Expressions;
using System.Windows.Forms;

namespace ARM
{
    public partial class Esya_HES_DCU : MeterDevice
    {
        /// <summary>
        /// Base address for data requests, taken as-is from the ipadres column; readData passes it
        /// to SendRequest with a method name.
        /// </summary>
        private readonly string ApiUrl;
        /// <summary>
        /// Auth address derived from ApiUrl in the constructor.
        /// </summary>
        private readonly string ApiAuthUrl;

        /// <summary>
        /// Request body template whose #-prefixed placeholders are meant to be replaced by text
        /// substitution; its keys and values use single quotes.
        /// </summary>
        private const string jsonRequest = @"{
      'jobName': '#JOB_NAME',
      'jobType': 'METER_ACTION',
      'callback': {
          'callbackOn': ['JOB_METER_CALLBACK/JOB_CALLBACK'],
          'callbackUrl': '#CALLBACK_URL'
      },
      'meters': [
          #METERS
      ],
      'timeoutTime': '#TIMEOUT_DATE',
      'startJob': 'true',
      'jobConfiguration': {
          'commands': [
              {
                  'type': 'ON_DEMAND_PROFILE ',
                  'formattedProfileObisCode': '#PROFILE',
                  'sampleStartTime': '#START_DATE',
                  'sampleStopTime': '#STOP_DATE'
              }
          ]
      }
  }";

        private readonly string CallbackUrl;
        private readonly int CallbackPort;
        /// <summary>
        /// Default of 120 holds unless a CALLBACK_TIMEOUT parameter is read in the constructor.
        /// </summary>
        private readonly int CallbackTimeout = 120;
        private List<Channel> Channels;

        /// <summary>
        /// Initialized to true before the constructor body runs, so the callback settings and the
        /// callback listener are used only when this is false.
        /// </summary>
        bool newApiVers = true;
        private string access_token = null;

        private const string cPOST = "POST";
        private const string cGET = "GET";

        /// <summary>
        /// Literal T between date and time; the two answer formats below use a space instead, and
        /// the last two formats add six fractional-second digits.
        /// </summary>
        private const string jDTime = "yyyy-MM-ddTHH:mm:ss";
        private const string jDTimeAns = "yyyy-MM-dd HH:mm:ss";
        private const string jDTimeAnsMicroSec = "yyyy-MM-dd HH:mm:ss.ffffff";
        private const string dtFormat = "yyyy-MM-dd HH:mm:ss.ffffff";
        /// <summary>
        /// Shared by LoadCurrent and LoadEnergyParam: after either one finishes without throwing,
        /// both return at once for the rest of this object's life.
        /// </summary>
        int instantCnt = 0;

        public Esya_HES_DCU(IDataReader myRead, Connect con) : base(myRead, con)
        {
            isNeedPortConnect = false;
            deviceType = 1;
            useTimeRequest = false;
            capt = "Esya_HES " + myRead["serial"]?.ToString();
            ApiUrl = myRead["ipadres"].ToString();
            int pos = ApiUrl.IndexOf("/api");
            if (pos > 0)
            {
                ApiAuthUrl = ApiUrl.Substring(0, pos + 4) + "/auth";
            }
            else
                ApiAuthUrl = ApiUrl;
            if (!newApiVers)
            {
                // int.TryParse sets its out argument to 0 on failure, so an unparsable port gives
                // 0.
                int.TryParse(myRead["ipport"].ToString(), out CallbackPort);
                if (MeterParam.ContainsKey("CALLBACK_URL"))
                    CallbackUrl = MeterParam["CALLBACK_URL"].ToString();
                else
                    CallbackUrl = $"http://203.0.113.10:{CallbackPort}/callback";

                // A CALLBACK_TIMEOUT value that is present but unparsable sets the timeout to 0
                // rather than keeping 120, for the same TryParse reason.
                if (MeterParam.ContainsKey("CALLBACK_TIMEOUT"))
                    int.TryParse(MeterParam["CALLBACK_TIMEOUT"].ToString(), out CallbackTimeout);
            }

            // ServicePointManager settings apply to the whole process, not just this device, and
            // each new instance adds one more validation handler with +=.
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls |
                SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            // This handler accepts a server certificate only when the TLS policy reports no
            // errors.
            ServicePointManager.ServerCertificateValidationCallback += (sender, cert, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;

        }

        private static bool AlwaysGoodCertificate(object sender, X509Certificate certificate, X509Chain chain,
                                         SslPolicyErrors policyErrors)
        {
            return true;
        }

        private void LoadChannels()
        {
            // The list is created before the try, so Channels is never null after this call, even
            // if the query fails; a failure part way through keeps the channels already added.
            Channels = new List<Channel>();
            try
            {
                // Each left join reads one per-port flag row from t_schetextparam, with idtable 1
                // to 6 mapped to needAU, needGR, needSOB, needParam, needCur and needGRPok.
                // coalesce(...,1) makes a missing row count as enabled. Only meters with no dt_end
                // that are linked under this idFider are selected.
                string query = "select l.*, m.serial" +
                        ",  coalesce(m.callnum,0) as callnum" +
                        ",  m.idSchet, m.idTypeSchet" +
                        ", m.drmeter" +
                        ", gr.value as periodgr" +
                        ", coalesce(p1.active, 1) as needAU" +
                        ", coalesce(p2.active, 1) as needGR" +
                        ", coalesce(p6.active, 1) as needGRPok" +
                        ", coalesce(p3.active, 1) as needSOB" +
                        ", coalesce(p4.active, 1) as needParam" +
                        ", coalesce(p5.active, 1) as needCur" +
                        " from t_FiderLink l, sp_grcom gr, t_schet m" +
                        " left join t_schetextparam p1 on m.idschet=p1.idschet and p1.idtable=1 and p1.idport= " + PortID.ToString() +
                        " left join t_schetextparam p2 on m.idschet=p2.idschet and p2.idtable=2 and p2.idport= " + PortID.ToString() +
                        " left join t_schetextparam p3 on m.idschet=p3.idschet and p3.idtable=3 and p3.idport= " + PortID.ToString() +
                        " left join t_schetextparam p4 on m.idschet=p4.idschet and p4.idtable=4 and p4.idport= " + PortID.ToString() +
                        " left join t_schetextparam p5 on m.idschet=p5.idschet and p5.idtable=5 and p5.idport= " + PortID.ToString() +
                        " left join t_schetextparam p6 on m.idschet=p6.idschet and p6.idtable=6 and p6.idport= " + PortID.ToString() +
                        " where l.idSlave=m.idFiders" +
                        " and m.dt_end is null and m.idgrcom=gr.idgrcom" +
                        " and l.idMaster=" + idFider.ToString();
                // When sub-devices are given, only their fiders are kept.
                if (SubDevices != null && SubDevices.Count > 0)
                    query += " and l.idslave in (select idfiders from t_schet where idschet in (" + SubDevicesString + "))";
                query += " order by channel";
                if (useDump)
                    WWErrors.ToConsole(CommonResource.logCreateMeterList, this);

                IDataReader r = null;
                DBToolKit.sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
                try
                {
                    r = SQLQuery.Select(query, DBToolKit.sqlConn, true);
                    while (r.Read())
                    {
                        // The need flags are true only when the column text is exactly "1". A
                        // drmeter of "0" becomes 15, and any other text must parse as an int or
                        // the whole load ends in the outer catch.
                        Channel newCh = new Channel
                        {
                            idSlaveFider = int.Parse(r["idSlave"].ToString()),
                            idSlaveMeter = int.Parse(r["idSchet"].ToString()),
                            serial = ulong.Parse(r["serial"].ToString()),
                            phase3 = r["idTypeSchet"].ToString() != "132",
                            drMeter = r["drmeter"].ToString() == "0" ? 15 : int.Parse(r["drmeter"].ToString()),
                            period = int.Parse(r["periodgr"].ToString()),

                            needAU = r["needAU"].ToString() == "1",
                            needGR = r["needGR"].ToString() == "1",
                            needGRPok = r["needGRPok"].ToString() == "1",
                            needSOB = r["needSOB"].ToString() == "1",
                            needParam = r["needParam"].ToString() == "1",
                            needCur = r["needCur"].ToString() == "1"
                        };
                        Channels.Add(newCh);
                    }
                    // Closed here on success; the finally block checks IsClosed so that it closes
                    // the reader only when this line was not reached.
                    r.Close();
                }
                finally
                {
                    if (r != null)
                        if (!r.IsClosed)
                            r.Close();
                }

                if (Config.Instance.useDump_)
                    WWErrors.ToConsole(string.Format(CommonResource.logMeterSelected, Channels.Count), this);
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown; HandShake then sees whatever Channels holds.
                WWErrors.ToConsole(CommonResource.logErrorMeterListCreate, ex);
            }
        }

        /// <summary>
        /// Процедура проверки возможности обмена. Тестирование соединения с устройством.
        /// </summary>
        /// <param name="repeat">Кол-во повторений в случае неуспешного выполнения операции</param>
        public override void HandShake(int repeat)
        {
            // Starts false so that every early exit or exception leaves the handshake failed.
            handshake = false;
            try
            {
                LoadChannels();
                if (Channels.Count == 0)
                {
                    WWErrors.ToConsole(CommonResource.logNoMeterForReq);
                    handshake = false;
                    return;
                }
                handshake = true;
                if (Channels.Count == 0)
                {
                    WWErrors.ToConsole(CommonResource.logNoMeterForReq);
                    handshake = false;
                }
                // With the new API the handshake succeeds only if GetToken succeeds; the token
                // from the out argument is not used here.
                if (handshake && newApiVers)
                    handshake = GetToken(out string accessToken);
                if (handshake)
                {
                    // The callback listener is started only for the old API, on the port read in
                    // the constructor.
                    if (!newApiVers)
                        RunCallbackListener(CallbackPort);
                }
            }
            catch (Exception ex)
            {
                handshake = false;
                WWErrors.ToConsole(this.Capt + CommonResource.cConnectionError, ex);
            }
        }

        /// <summary>
        /// Процедура закрытия соединения с устройством
        /// </summary>
        public override void Close()
        {
            handshake = false;
            // _server is stopped only if it was created.
            if (_server != null)
                _server.Stop();
        }


        /// <summary>
        /// Считывание текущей даты/времени из устройства
        /// </summary>
        /// <returns></returns>
        public override DateTime GetTime()
        {
            // Returns the local clock instead of asking the device; the constructor sets
            // useTimeRequest to false.
            return DateTime.Now;
        }

        /// <summary>
        /// Установка текущей даты/времени в устройстве
        /// </summary>
        /// <param name="newTime"></param>
        public override void SetTime(DateTime newTime)
        {
        }

        /// <summary>
        /// Чтение текущих величин
        /// </summary>
        public override void LoadCurrent()
        {
            // Returns when current values or energy parameters have already been read once.
            if (instantCnt > 0)
                return;
            try
            {
                if (newApiVers)
                    readData(jDataType.Cur);
                else
                    readDataOld(jDataType.Cur);
                // With the new API, readData logs its own errors and does not throw, so the
                // counter goes up even when the request failed.
                instantCnt++;
            }
            catch (Exception ex)
            {
                string message = Capt + CommonResource.cLoadCurrentError;
                throw WWErrors.CatchException(ex, true, true, message);
            }
        }

        /// <summary>
        /// Чтение архивных значений
        /// </summary>
        public override void LoadArchiveData()
        {
            try
            {
                // Daily archive data is read in one request covering every channel.
                if (newApiVers)
                    readData(jDataType.Daily);
                else
                    readDataOld(jDataType.Daily);
            }
            catch (Exception ex)
            {
                string message = Capt + CommonResource.cReadArchiveError;
                throw WWErrors.CatchException(ex, true, true, message);
            }
        }
        /// <summary>
        /// Чтение массива значений на интервале
        /// </summary>
        public override void LoadProfileData()
        {
            try
            {
                // With newApiVers, readData sets no method name for Hours, so it returns without
                // sending a request.
                if (newApiVers)
                    readData(jDataType.Hours);
                else
                    readDataOld(jDataType.Hours);
            }
            catch (Exception ex)
            {
                string message = Capt + CommonResource.cLoadProfileDataError;
                throw WWErrors.CatchException(ex, true, true, message);
            }
        }
        /// <summary>
        /// Чтение мгновенных параметров счетчика
        /// </summary>
        /// 
        public override void LoadEnergyParam()
        {
            if (instantCnt > 0)
                return;
            try
            {
                if (newApiVers)
                    readData(jDataType.Instant);
                else
                    readDataOld(jDataType.Instant);
                // Incremented only after a read that did not throw, which blocks any later
                // LoadCurrent as well.
                instantCnt++;
            }
            catch (Exception ex)
            {
                string message = Capt + CommonResource.cLoadEnergyParamError;
                throw WWErrors.CatchException(ex, true, true, message);
            }
        }
        /// <summary>
        /// Чтение архива событий
        /// </summary>
        /// 
        public override void LoadLogEventData()
        {

        }

        HttpServer _server = null;
        private String MeterThreadName;

        private void readData(jDataType dType)
        {
            string rAnswer = null;
            dynamic json = null;

            string param = "";

            try
            {
                string methodCall = null;
                // Picks the API method and query string. Cur and Instant use the same method, and
                // Hours and Events set none, so for those two readData returns before any request.
                switch (dType)
                {
                    case jDataType.Daily:
                        methodCall = "getDailyLoadData";
                        param = "pageNumberIn=1&sortByColumnIn=meterNumber&sortOrderIn=ASC";
                        break;
                    case jDataType.Hours:
                        break;
                    case jDataType.Cur:
                    case jDataType.Instant:
                        {
                            methodCall = "getReportInstantaneousDataRecent";
                            param = "sortByColumnIn=meterNumber&sortOrderIn=ASC";
                        }
                        break;
                    case jDataType.Events:
                        break;
                }
                if (String.IsNullOrEmpty(methodCall))
                    return;
                // On failure rAnswer holds the text that is logged, and nothing is parsed.
                if (!SendRequest(ApiUrl, methodCall, cGET, param, out rAnswer))
                {
                    WWErrors.ToConsole("Error request " + methodCall + ": " + rAnswer);
                    return;
                }
                if (useDump)
                    WWErrors.ToConsole("R<- " + rAnswer);

                List<String> sqlList = new List<string>();

                // One answer serves all channels. A channel is skipped when its flag for this kind
                // is off; for Hours it is skipped only when both needGR and needGRPok are false.
                foreach (Channel ch in Channels)
                {
                    if (dType == jDataType.Daily && !ch.needAU)
                        continue;
                    if (dType == jDataType.Hours && !ch.needGR && !ch.needGRPok)
                        continue;
                    if (dType == jDataType.Cur && !ch.needCur)
                        continue;
                    if (dType == jDataType.Instant && !ch.needParam)
                        continue;
                    if (dType == jDataType.Events && !ch.needSOB)
                        continue;

                    try
                    {
                        // The answer is parsed again for each channel, so each parseData call gets
                        // its own object; text that is not valid JSON sends null to parseData.
                        json = JsonConvert.DeserializeObject(rAnswer);
                    }
                    catch
                    {
                        json = null;
                    }
                    parseData(ch, dType, json, sqlList);
                }
                // The SQL from all channels is executed as one batch through queryResult, and only
                // when some statement was produced.
                if (sqlList.Count > 0)
                {
                    queryResult = sqlList.ToArray();
                    ExecSqls();
                    sqlList.Clear();
                }
            }
            catch (Exception ex)
            {
                // Any failure in the request, the parsing or the SQL is only logged with the data
                // kind; it is not rethrown to the calling Load method.
                WWErrors.ToConsole(CommonResource.logErrDataParse.Trim() + " (" + dType.ToString() + ") :" + ex.Message);
            }
        }
    }
}
