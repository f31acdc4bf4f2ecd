/*
 * Reads daily heat-meter archives for the meters linked to one concentrator and stores them as
 * quality-group rows through SQL built by MainVar.GetQualityGrSQL. The constructor picks one of
 * two modes: a REST mode, when a URL is configured, that logs in for a bearer token and asks each
 * asset's rule engine for a daily report; or a folder mode that parses XML packages from a
 * directory and moves each handled file into an Arc subfolder. HandShake must run first, because
 * it loads the meter list from the database and, in REST mode, gets the token that SendRequest
 * attaches to later calls. LoadArchiveData does nothing until that succeeds, and both modes map
 * parameter names to group codes through the same day table.
 */
namespace ARM 
{
	using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Net;
    using System.Text;
    using System.IO;
    using System.Xml;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    
    /// <summary>
    /// Device that needs no port connection; SetTime and the profile, energy-parameter and event
    /// loaders are empty, so only LoadArchiveData writes data.
    /// </summary>
    public class API_Lora_KTE : MeterDevice
    {
        /// <summary>
        /// Unix epoch in UTC, used by Unix2DateTime to turn millisecond timestamps into dates.
        /// </summary>
        private readonly static DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Base address taken from the ipadres column; when it is non-empty the device works in
        /// REST mode.
        /// </summary>
        private readonly string apiUrl;
		/// <summary>
		/// XML folder taken from modemstr; it is set only when no URL is configured, so the URL
		/// takes precedence.
		/// </summary>
		private readonly string apiPath;
        /// <summary>
        /// Bearer token filled by GetToken and added by SendRequest to every request that is not
        /// the login itself.
        /// </summary>
        private string access_token;
        private const string cPOST = "POST";
        private const string cGET = "GET";
        private bool first = true;
        /// <summary>
        /// Meters linked to this concentrator, rebuilt by LoadChannels on each handshake and walked
        /// by both loading modes.
        /// </summary>
        private readonly List<Channel> MeterList = new List<Channel>();

        /// <summary>
        /// One meter row from LoadChannels, with the per-port flags that say which data kinds to
        /// read.
        /// </summary>
        private class Channel
        {
            public int idSlaveFider;
            public int idSlaveMeter;
            public ulong serial;
            public short mtype;
            public int drMeter; // Глубина анализа данных из параметров счетчика  
            /// <summary>
            /// Filled from the periodgr column, which is the value of the linked sp_grcom row.
            /// </summary>
            public int period; // Период профиля счетчика
            /// <summary> Нужно ли считывать ТД</summary>
            public bool needCur;
            /// <summary> Нужно ли считывать контроль доступности последних суточных интервалов</summary>
            public bool needAU;
            /// <summary> Нужно ли считывать профиль мощности</summary>
            public bool needGR;
            /// <summary> Нужно ли считывать Качество сетевой частоты</summary>
            public bool needGRPok;
            /// <summary> Нужно ли считывать журнал событий</summary>
            public bool needSOB;
            /// <summary> Нужно ли считывать параметры</summary>
            public bool needParam;
        }

        /// <summary>
        /// Numeric device codes that ApiTypeToEcType turns into display names.
        /// </summary>
        private enum DeviceType
        {
            Kamstrup_Multical_66_CDE = 1,
            Kamstrup_Multical_66_B = 2,
            Kamstrup_Multical_601 = 3,
            Kamstrup_Multical_602 = 4,
            Kamstrup_Multical_III = 5,
            ASWEGA_SA_94_1 = 6,
            ASWEGA_SA_94_2 = 7,
            ASWEGA_SA_94_2M = 8,
            ASWEGA_CA_97_1 = 9,
            ASWEGA_CA_97_2 = 10,
            ASWEGA_CA_97_2M = 11,
            L__G_TB_07_K7 = 12,
            L__G_T550_UH50 = 13,
            Sharky_VMT_Energy_Int_E = 14,
            Sharky_VMT_Energy_Int_6 = 15,
            Sharky_773 = 16,
            Sharky_775 = 17,
            Sonometer_1000 = 18,
            Sonometer_2000_Infocal_5 = 19,
            Sonometer_2000_Infocal_6 = 20,
            Semtec_SVTU_11B = 21,
            Semtec_SVTU_11T = 22,
            Semtec_SVTU_10 = 23,
            Semtec_SVTU_10M = 24,
            Semtec_SVTU_10M_5M1 = 25,
            Semtec_SVTU_10M_5M2 = 26,
            NMV_93_02 = 27,
            Axis_SKS_3 = 28,
            E__orgmira_125_AA = 29,
            E__orgmira_125_AB = 30,
            E__orgmira_125_BA = 31,
            E__orgmira_125_BB = 32,
            Aqua_MVTM = 33,
            Aqua_MVTM_2 = 34,
            Sonocal_Sitrans_FUE_INFOCAL_5 = 35,
            Superkom_01_1 = 36,
            Allotherm = 37,
            Calmex_U = 38,
            Metronic_2 = 39,
            Metronic_3 = 40,
            TERM_02 = 41,
            FORT_04 = 42
        }

        public API_Lora_KTE(IDataReader myRead, Connect con)
            : base(myRead, con)
        {
            // No serial port is opened, and the device clock is not requested.
            isNeedPortConnect = false;
            deviceType = 1; // только для SPOD будем считать мгновенные профили энергоресурсов a не за период
            useTimeRequest = false;
            capt = "API_KTE " + myRead["serial"];
            // The null-conditional check lets a missing or DBNull ipadres fall through to the
            // folder branch.
            if (!string.IsNullOrEmpty(myRead["ipadres"]?.ToString()))
            {
                apiUrl = myRead["ipadres"].ToString();
                // ServicePointManager settings are process-wide, so they apply to every
                // HttpWebRequest in the process, not only to this device.
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            }
			else if (!string.IsNullOrEmpty(myRead["modemstr"]?.ToString()))
			{
				apiPath = myRead["modemstr"]?.ToString();
			}
		}

        /// <summary>
        /// True when a URL was read in the constructor; false means folder mode.
        /// </summary>
        private bool APImode => !string.IsNullOrEmpty(apiUrl);

        /// <summary>
        /// Загрузка списка каналов связи, отпределенных в файле конфигурации
        /// </summary>
        private void LoadChannels()
        {
            // Cleared first so a repeated handshake does not add the same meters twice.
            MeterList.Clear();
            try
            {
                // Joins each active meter (dt_end is null) under this master feeder with its
                // group-command row, and left-joins up to six per-port extra-parameter rows;
                // coalesce makes a missing row count as active = 1, so every data kind is enabled
                // unless a row turns it off. Table ids map as 1 → needAU, 2 → needGR, 3 → needSOB,
                // 4 → needParam, 5 → needCur, 6 → needGRPok.
                string qstr = "select l.*, m.serial,  coalesce(m.callnum,0) as callnum,  m.idSchet, m.idTypeSchet, m.drmeter, gr.value as periodgr, coalesce(p1.active, 1) as needAU, " +
                            "coalesce(p2.active, 1) as needGR, coalesce(p6.active, 1) as needGRPok, coalesce(p3.active, 1) as needSOB, coalesce(p4.active, 1) as needParam, " +
                            "coalesce(p5.active, 1) as needCur " +
                            " from t_FiderLink l, sp_grcom gr, t_schet m " +
                            " left join t_schetextparam p1 on m.idschet=p1.idschet and p1.idtable=1 and p1.idport= " + PortID +
                            " left join t_schetextparam p2 on m.idschet=p2.idschet and p2.idtable=2 and p2.idport= " + PortID +
                            " left join t_schetextparam p3 on m.idschet=p3.idschet and p3.idtable=3 and p3.idport= " + PortID +
                            " left join t_schetextparam p4 on m.idschet=p4.idschet and p4.idtable=4 and p4.idport= " + PortID +
                            " left join t_schetextparam p5 on m.idschet=p5.idschet and p5.idtable=5 and p5.idport= " + PortID +
                            " left join t_schetextparam p6 on m.idschet=p6.idschet and p6.idtable=6 and p6.idport= " + PortID +
                            " where l.idSlave=m.idFiders and m.dt_end is null and m.idgrcom=gr.idgrcom and l.idMaster=" + idFider;
                // Если привязаем конкретные концентраторы к модему, то будем добавлять только их
                if (SubDevices != null && SubDevices.Count > 0)
                {
                    // Restricts the list to the feeders of the meters whose ids are in
                    // SubDevicesString.
                    qstr += " and l.idslave in (select idfiders from t_schet where idschet in (" + SubDevicesString + "))";
                }
                qstr += " order by channel";
                if (useDump)
                {
                    WWErrors.ToConsole(Properties.CommonResource.logCreateMeterList, this);
                }
                IDataReader myRead = null;
                try
                {
                    // Reuses the shared DBToolKit connection, reassigning it with the result of
                    // OpenConnection.
                    DBToolKit.sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
                    myRead = SQLQuery.Select(qstr, DBToolKit.sqlConn, true);
                    while (myRead.Read())
                    {
                        var channel = new Channel()
                        {
                            idSlaveFider = int.Parse(myRead["idSlave"].ToString()),
                            idSlaveMeter = int.Parse(myRead["idSchet"].ToString()),
                            serial = ulong.Parse(myRead["serial"].ToString()),
                            mtype = short.Parse(myRead["idTypeSchet"].ToString()),
                            drMeter = myRead["drmeter"].ToString() == "0" ? 15 : int.Parse(myRead["drmeter"].ToString()),
                            period = int.Parse(myRead["periodgr"].ToString()),
                            needAU = myRead["needAU"].ToString() == "1",
                            needGR = myRead["needGR"].ToString() == "1",
                            needGRPok = myRead["needGRPok"].ToString() == "1",
                            needSOB = myRead["needSOB"].ToString() == "1",
                            needParam = myRead["needParam"].ToString() == "1",
                            needCur = myRead["needCur"].ToString() == "1"
                        };
                        this.MeterList.Add(channel);
                    }
                    myRead.Close();
                }
                finally
                {
                    // Closes the reader if parsing threw before the normal Close.
                    if (myRead != null && !myRead.IsClosed) myRead.Close();
                }
                if (Config.Instance.useDump_)
                {
                    WWErrors.ToConsole(string.Format(Properties.CommonResource.logMeterSelected, this.MeterList.Count), this);
                }
            }
            catch (Exception e)
            {
                // Errors are only logged, so the list can stay partly filled with the rows read
                // before the failure; HandShake then goes on with those.
                WWErrors.ToConsole(Properties.CommonResource.logErrorMeterListCreate, e);
            }
        }

		/// <summary>
		/// Sends one HTTP request and returns the whole response body in result, or the exception
		/// message and false on any failure. When auth is true, no bearer header is added and the
		/// body is not dumped, which keeps the login credentials out of the log.
		/// </summary>
		private bool SendRequest(string url_, string func, string method, string bodyParam, out string result, bool auth = false)
		{
            string url = $"{url_}/{func}";
            try
            {
                if (useDump) WWErrors.ToConsole("S-> " + url);
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.Timeout = (int)ReadTimeout;
                req.ReadWriteTimeout = (int)ReadTimeout;
                req.Method = method;
                req.ContentType = "application/json";
                req.Accept = "application/json";
                if (!auth && !string.IsNullOrEmpty(access_token))
                    req.Headers.Add("Authorization", "Bearer " + access_token);
                req.Host = new Uri(url).Host;
                if (req.Method == cPOST)
                {
                    // POST always sends a body; an empty one becomes an empty JSON object.
                    if (string.IsNullOrEmpty(bodyParam)) bodyParam = "{}";
                    if (useDump && !auth) WWErrors.ToConsole("S-> " + bodyParam);
                    // The length is the UTF-8 byte count without a BOM, which matches what the
                    // default StreamWriter writes, so the declared length equals the bytes sent.
                    req.ContentLength = new UTF8Encoding(false).GetByteCount(bodyParam);
                    using (StreamWriter sw = new StreamWriter(req.GetRequestStream()))
                        sw.Write(bodyParam);
                }
                // GetResponse throws a WebException for error status codes, so those also end in
                // the catch below and return false.
                using (HttpWebResponse rsp = (HttpWebResponse)req.GetResponse())
                {
                    StreamReader sr = new StreamReader(rsp.GetResponseStream());
                    result = sr.ReadToEnd();
                }
                return true;
            }
            catch (Exception ex)
            {
                WWErrors.ToConsole(Capt + Properties.CommonResource.cReadError, ex);
                result = ex.Message;
                return false;
            }
		}

		/// <summary> подключение </summary>
		public override void HandShake(int repeat)
		{
			// Starts as failed so every early return leaves the device disconnected.
			handshake = false;
			if (string.IsNullOrEmpty(apiUrl) && string.IsNullOrEmpty(apiPath))
            {
				WWErrors.ToConsole(MainVar.ToLang(Config.Instance.activeLanguage,
					"Помилка! Не введений лінк до API або шлях до папки", 
					"Error! API link or folder path not entered",
					"Ошибка! Не введена ссылка на API или путь к папке")
				);
				return;
            }
            try
            {
                LoadChannels();
                // With no linked meters there is nothing to read, so the handshake fails.
                if (MeterList.Count == 0)
                {
                    WWErrors.ToConsole(Properties.CommonResource.logNoMeterForReq);
                    handshake = false;
                    return;
                }
                handshake = true;
                // Cleared here and not read anywhere else in this class.
                first = false;
                if (handshake)
                {
                    if (APImode)
                    {
                        // In REST mode the handshake succeeds only if a token is obtained.
                        handshake = GetToken(out _);
                    }
                    else
                    {
                        // In folder mode the handshake only checks that the folder exists; files
                        // are read later by loadFromFiles.
                        if (!Directory.Exists(apiPath)) throw new Exception($"Directory {apiPath} is not exists");
                    }
                }
            }
            catch (Exception e)
            {
                handshake = false;
                WWErrors.ToConsole(Capt + Properties.CommonResource.cConnectionError, e);
            }
        }

        /// <summary> отключение </summary>
        public override void Close()
        {
            try
            {
                WWErrors.ToConsole(Properties.CommonResource.logMeterClose.Trim() + " ", this);
                if (handshake)
                {
                    // Whatever the state, finally leaves the device disconnected.
                    handshake = false;
                }
            }
            catch
            { /* но продолжаем работу дальше */ }
            finally
            {
                handshake = false;
            }
        }

        /// <summary> текущие дата/время </summary>
        public override DateTime GetTime()
        {
            DateTime t;
            try
            {
                // The empty exception only routes a call made before a handshake into the shared
                // error handler; when connected the local PC clock is returned.
                if (!handshake) throw new Exception("");
                t = DateTime.Now;
            }
            catch (Exception e)
            {
                throw WWErrors.CatchException(e, true, true, Capt + ": " + Properties.CommonResource.cReadDateTimeError);
            }

            return t;
        }

        /// <summary>
        /// Setting the time is not supported; the call has no effect.
        /// </summary>
        public override void SetTime(DateTime newTime)
        {
        }

        public override void LoadArchiveData()
        {
            // Without a successful handshake there is no meter list or token, so nothing is
            // loaded.
            if (!handshake) return;
            try
            {
                WWErrors.ToConsole(Properties.CommonResource.logLoadArchiveData, this);
                if (APImode)
                {
                    string res = null;
                    dynamic json = null;
                    foreach (var c in MeterList)
                    {
                        if (c.needAU == true)
                        {
                            // Start of the window is the date GetLastDataQualityParam gives for
                            // this meter with the argument 5; a date of today or later means there
                            // is nothing new, and the meter is skipped.
                            DateTime dtStartB = GetLastDataQualityParam(c.idSlaveMeter, PortID, 5);
                            if (dtStartB.Date >= DateTime.Today) continue;
                            // The window ends at tomorrow 00:00, so today's records are accepted
                            // while tomorrow's are not.
                            DateTime dtStart = DateTime.Today.AddDays(1); // Будем разбирать ответ начиная с сегодня, поскольку завтрашний, если есть, то будет только после 0:00
                            
                            // assets
                            if (!SendRequest(apiUrl, $"assetInfos/all?pageSize=10&page=0&textSearch={c.serial}", cGET, "", out res))
                            {
                                // A failed asset search only skips this meter; the loop goes on
                                // with the next one.
                                WWErrors.ToConsole(res);
                                continue;
                            }
                            try
                            {
                                json = JsonConvert.DeserializeObject(res);
                            }
                            catch { json = null; }
                            // The search is by text, returns at most ten assets and can match
                            // other names, so each result is checked below.
                            if (json == null || json["data"] == null) continue;
                            foreach (var k in json["data"])
                            {
                                // An asset is used only if its name parses to the same number as
                                // the serial and its type is kte_energy_meter.
                                if (Convert.ToUInt64(k["name"]) != c.serial || k["type"]?.ToString() != "kte_energy_meter") continue;
                                var idStr = k["id"]["id"];

                                //{"request_type": "report_daily",
                                //"startTs": 1635454105000,
                                //"endTs": 1635479305000}

                                // Rule
                                string bodyParam = $"{{'request_type': 'report_daily', 'startTs': {Date2UnixMs(dtStartB)},'endTs': {Date2UnixMs(dtStart)}}}".Replace('\'', '\"');
                                // Requests the daily report for the window [dtStartB, dtStart) in
                                // Unix milliseconds; a failed call ends the search for this meter.
                                if (!SendRequest(apiUrl, $"rule-engine/ASSET/{idStr}", cPOST, bodyParam, out res) == true) break;
                                try
                                {
                                    json = JsonConvert.DeserializeObject(res);
                                }
                                catch { json = null; }
                                // Records are under data; a missing array ends work for this
                                // meter.
                                json = json?["data"];
                                if (json == null) break;

                                List<string> s = new List<string>();
                                foreach (var r in json)
                                {
                                    //"Timestamp": "1619733600000" - время конца интервала!
                                    var dtj = Unix2DateTime(r["Timestamp"]);
                                    // Timestamp marks the end of an interval; records outside the
                                    // window are dropped, with the lower end included and the
                                    // upper end excluded.
                                    if (dtj < dtStartB || dtj >= dtStart) continue;
                                    // Each property of a record is a candidate parameter; names
                                    // not in the day table (including Timestamp) give 0 and are
                                    // skipped.
                                    foreach (JProperty p in r.Children())
                                    {
                                        int groupid = paramNameToCode(p?.Name);
                                        if (groupid <= 0) continue;
                                        if (p.Value?.ToString() == "null") continue;
                                        // Only the first word of the value is kept, e.g. "12.5
                                        // kWh" becomes "12.5".
                                        string val = p.Value.ToString().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[0];
                                        s.Add(MainVar.GetQualityGrSQL(c.idSlaveFider, dtj, groupid, val, 1));
                                    }
                                }
                                // Only the first matching asset is processed: each path after the
                                // report request leaves the asset loop.
                                if (s.Count <= 0) break;
                                // The collected statements go to ExecSqls through queryResult, and
                                // GetAuOK records that daily data was written.
                                queryResult = s.ToArray();
                                ExecSqls();
                                GetAuOK = true;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // Folder mode reads the XML packages instead of calling the API.
                    loadFromFiles();
                }
            }
            catch (Exception e)
            {
                string capt = Capt + " " + Properties.CommonResource.logReadDataError;
                // Any error is wrapped with the device caption and rethrown, ending the load for
                // all remaining meters.
                throw WWErrors.CatchException(e, true, true, capt);
            }
        }

        /// <summary>
        /// Profiles are not read by this device.
        /// </summary>
        public override void LoadProfileData()
        {
        }

        /// <summary>
        /// Energy parameters are not read by this device.
        /// </summary>
        public override void LoadEnergyParam()
        {
        }

        /// <summary>
        /// Event logs are not read by this device.
        /// </summary>
        public override void LoadLogEventData()
        {
        }

        /// <summary>
        /// Запрос токена авторизации
        /// </summary>
        bool GetToken(out string err)
        {
            try
            {
                // Cleared first so a failed login never leaves an old token in use.
                access_token = null;
				if (string.IsNullOrEmpty(password))
				{
					err = "User;Password is not defined in RalroLor";
					return false;
				}
				// The password field holds user and password split by ';' or a space, e.g.
				// "user;secret" gives ["user", "secret"]; further tokens are ignored.
				string[] up = password.Split(new char[] { ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
				if (up.Length <= 1)
				{
					err = "User or Password is not defined in RalroLor";
					return false;
				}
				string bodyParam = $"{{'username': '{up[0]}', 'password': '{up[1]}'}}".Replace('\'', '\"');
                // auth: true keeps the old token header and the body with the credentials out of
                // the request and log.
                if (SendRequest(apiUrl, "auth/login", cPOST, bodyParam, out string res, auth: true))
                {
                    dynamic json;
                    try
                    {
                        json = JsonConvert.DeserializeObject(res);
                    }
                    catch { json = null; }
                    // The token is read from the token field of the JSON response; an unparsable
                    // response leaves it empty.
                    if (json != null && json["token"] != null)
                        access_token = json["token"].ToString();
                }
				// err carries the raw response, which helps explain a login that returned no
				// token.
				err = res;
				// Success means only that a non-empty token was received.
				return !string.IsNullOrEmpty(access_token);
            }
            catch (Exception e)
            {
                access_token = null;
				err = e.Message;
                WWErrors.ToConsole("Get token exception: {0}", e.Message);
            }
            return false;
        }

		/// <summary>
		/// Imports daily archives from every XML file in the folder; a file is moved to Arc once
		/// its content has been walked, so each file is processed once.
		/// </summary>
		private void loadFromFiles()
		{
			string[] files = new string[] { };
			if (!string.IsNullOrEmpty(apiPath))
			{
				if (!Directory.Exists(apiPath)) throw new Exception($"Directory {apiPath} is not exists");
				files = Directory.GetFiles(apiPath, "*.xml");
				if (files.Length == 0)
				{
					WWErrors.ToConsole("No new XML files found...");
					return;
				}
			}
			else
				throw new Exception("Directory with XML files is not defined (modemstr)");

			foreach (var filename in files)
			{
				dynamic json = null;
				try
				{
					XmlDocument doc = new XmlDocument();
					// With no resolver, the document loads without fetching external resources.
					doc.XmlResolver = null;
					doc.Load(filename);
					// Json.NET turns XML attributes into properties prefixed with "@", and
					// repeated elements into arrays.
					json = JsonConvert.DeserializeObject(JsonConvert.SerializeXmlNode(doc));
					// A file without Package/HeatMeter throws here; the catch leaves json null, so
					// the file is skipped and not moved.
					json = json["Package"]["HeatMeter"];
				}
				catch { }
				if (json == null) continue;
				// A single HeatMeter element comes out as an object, so it is wrapped to be
				// handled like a list.
				if (json is JObject) json = new JArray((JObject)json);
				if (json is JArray)
				{
					foreach (var meter in (JArray)json)
					{
						// Entries without TypeData carry no archive and are ignored.
						if (meter["TypeData"] == null) continue;
						string sNum = meter["@Number"]?.ToString();
						// The Number attribute is matched against the serial as text; with
						// duplicate serials the last channel wins.
						Channel c = MeterList.FindLast((x) => x.serial.ToString() == sNum);
						if (c == null)
						{
							if (useDump) WWErrors.ToConsole($"Warning: Meter {sNum} is not linked to DCU");
							continue;
						}
						// Meters with daily reading turned off, or with serial 0, are skipped.
						if (!c.needAU || c.serial == 0) continue;

						WWErrors.ToConsole("=== {0} {1} ===", Properties.CommonResource.cMeter, c.serial);

						// Records are taken from the day after the last billing date for this
						// meter onward.
						DateTime dtStart = GetLastDataBillingV2(c.idSlaveMeter, PortID);
						dtStart = dtStart.Date.AddDays(1);
						List<string> s = new List<string>();
						// TypeData, like HeatMeter, may be one object or an array, so it is
						// normalised to an array.
						JArray typedatajson = new JArray();
						if (meter["TypeData"] is JArray)
							typedatajson = (JArray)meter["TypeData"];
						else
							typedatajson.Add(meter["TypeData"]);
						foreach (var typedata in typedatajson)
						{
							if (typedata["@Value"] == null) continue;
							// Only records whose Value attribute is daily_archive are imported.
							if (typedata["@Value"].ToString() != "daily_archive") continue;

							DateTime dt = DateTime.MinValue;
							// DateTime must be in the form "dd.MM.yyyy HH:mm", e.g. "05.03.2024
							// 00:00"; records with a missing or malformed date are skipped.
							if (typedata["@DateTime"] == null || !DateTime.TryParseExact(typedata["@DateTime"].ToString(), "dd.MM.yyyy HH:mm", null, System.Globalization.DateTimeStyles.None, out dt)) continue;
							// Records before the start date are already stored and are dropped.
							if (dt < dtStart) continue;
							foreach (JProperty p in typedata.Children())
							{
								// Attribute properties such as "@Value" and "@DateTime" are not in
								// the day table, so they give 0 and are skipped.
								int groupid = paramNameToCode(p?.Name);
								if (groupid <= 0) continue;
								if (!p.HasValues) continue; // не распозан тег
								// Each parameter element is an object whose value attribute holds
								// the reading.
								s.Add(MainVar.GetQualityGrSQL(c.idSlaveFider, dt, groupid, p.Value["@value"], 1));
							}
						}

						// Statements are executed per meter, so meters earlier in the file stay
						// stored even if a later one throws.
						if (s.Count > 0)
						{
							queryResult = s.ToArray();
							ExecSqls();
							GetAuOK = true;
						}
					}
					try
					{
						// Handled files go into an Arc subfolder next to the file, created on
						// first use.
						var storage = $"{Path.GetDirectoryName(filename)}{Path.DirectorySeparatorChar}Arc";
						if (!Directory.Exists(storage))
							Directory.CreateDirectory(storage);
						File.Move(filename, $"{storage}{Path.DirectorySeparatorChar}{Path.GetFileName(filename)}");
					}
					catch (Exception ex)
					{
						// A failed move leaves the file in place, so it will be read again on the
						// next run.
						if (useDump) WWErrors.ToConsole("Exception while move file into arc: " + ex.Message);
					}
				}
			}
		}

		/// <summary>
		/// Converts to UTC and counts milliseconds since the epoch, e.g. one day after it in UTC
		/// gives 86400000.
		/// </summary>
		private static long Date2UnixMs(DateTime dt) => (long)dt.ToUniversalTime().Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        /// <summary>
        /// Turns a millisecond timestamp into local time; null gives DateTime.MinValue.
        /// </summary>
        public static DateTime Unix2DateTime(object unixTime)
        {
            if (unixTime == null) return DateTime.MinValue;
            // The value must convert to Int64, so a numeric string such as "1619733600000" is
            // accepted.
            DateTime dt = epoch.AddMilliseconds(Convert.ToInt64(unixTime)).ToLocalTime();
            // Outside daylight saving time the result is moved one hour later; during it the local
            // time stays as is.
            if (!dt.IsDaylightSavingTime()) dt = dt.AddHours(1);
            return dt;
        }

        /// <summary>
        /// Hourly group codes, used when paramNameToCode is called with hour true; the calls in
        /// this class pass no flag, so they read the day table.
        /// </summary>
        private static Dictionary<string, int> param2codeHour = new Dictionary<string, int>()
        {
            { "E1", 4743 },
            { "E2", 4743 },
            { "E3", 4744 },
            { "V1", 4740 },
            { "V2", 4741 },
            { "T1", 4731 },
            { "T2", 4732 },
            { "T3", 4746 },
            { "M1", 4734 },
            { "M2", 4735 },
            { "P1", 4737 },
            { "P2", 4738 },
            { "P3", 4747 },
            { "g1", 0 },
            { "g2", 0 },
            { "Pv1", 0 },
            { "Pv2", 0 }
        };

        /// <summary>
        /// Daily group codes per parameter name; E1 and E2 share one code, and names mapped to 0
        /// are known but never stored, because callers skip codes of 0 or less.
        /// </summary>
        private static Dictionary<string, int> param2codeDay = new Dictionary<string, int>()
        {
            { "E1", 4773 },
            { "E2", 4773 },
            { "E3", 4774 },
            { "V1", 4770 },
            { "V2", 4771 },
            { "T1", 4761 },
            { "T2", 4762 },
            { "T3", 4776 },
            { "M1", 4764 },
            { "M2", 4765 },
            { "P1", 4767 },
            { "P2", 4768 },
            { "P3", 4777 },
            { "g1", 0 },
            { "g2", 0 },
            { "Pv1", 0 },
            { "Pv2", 0 }
        };

        /// <summary>
        /// Looks a name up in the day table by default or in the hourly table when hour is true; a
        /// null or unknown name gives 0, e.g. "T1" gives 4761 by day and 4731 by hour.
        /// </summary>
        private static int paramNameToCode(dynamic pname, bool hour = false)
        {
            if (!hour && pname != null && param2codeDay.ContainsKey(pname.ToString()))
                return param2codeDay[pname.ToString()];
            else if (hour == true && pname != null && param2codeHour.ContainsKey(pname.ToString()))
                return param2codeHour[pname.ToString()];
            return 0;
        }
                
        /// <summary>
        /// Maps a numeric device code to a display name through DeviceType.
        /// </summary>
        private int ApiTypeToEcType(int tp, out string typeName)
        {
            string name;
            // Stays -1 on every path, so only typeName carries a result.
            int ecType = -1;
            switch (tp)
            {
                case (int)DeviceType.Kamstrup_Multical_66_CDE:
                    name = "Kamstrup Multical 66 CDE";
                    break;
                case (int)DeviceType.Kamstrup_Multical_66_B:
                    name = "Kamstrup Multical 66 B";
                    break;
                case (int)DeviceType.Kamstrup_Multical_601:
                    name = "Kamstrup Multical 601";
                    break;
                case (int)DeviceType.Kamstrup_Multical_602:
                    name = "Kamstrup Multical 602";
                    break;
                case (int)DeviceType.Kamstrup_Multical_III:
                    name = "Kamstrup Multical III";
                    break;
                case (int)DeviceType.ASWEGA_SA_94_1:
                    name = "ASWEGA SA-94/1";
                    break;
                case (int)DeviceType.ASWEGA_SA_94_2:
                    name = "ASWEGA SA-94/2";
                    break;
                case (int)DeviceType.ASWEGA_SA_94_2M:
                    name = "ASWEGA SA-94/2М";
                    break;
                case (int)DeviceType.ASWEGA_CA_97_1:
                    name = "ASWEGA СA-97/1";
                    break;
                case (int)DeviceType.ASWEGA_CA_97_2:
                    name = "ASWEGA СA-97/2";
                    break;
                case (int)DeviceType.ASWEGA_CA_97_2M:
                    name = "ASWEGA СA-97/2M";
                    break;
                case (int)DeviceType.L__G_TB_07_K7:
                    name = "L&G ТВ-07-К7";
                    break;
                case (int)DeviceType.L__G_T550_UH50:
                    name = "L&G T550/UH50";
                    break;
                case (int)DeviceType.Sharky_VMT_Energy_Int_E:
                    name = "Sharky VMT Energy Int E";
                    break;
                case (int)DeviceType.Sharky_VMT_Energy_Int_6:
                    name = "Sharky VMT Energy Int 6";
                    break;
                case (int)DeviceType.Sharky_773:
                    name = "Sharky 773";
                    break;
                case (int)DeviceType.Sharky_775:
                    name = "Sharky 775";
                    break;
                case (int)DeviceType.Sonometer_1000:
                    name = "Sonometer 1000";
                    break;
                case (int)DeviceType.Sonometer_2000_Infocal_5:
                    name = "Sonometer 2000 Infocal 5";
                    break;
                case (int)DeviceType.Sonometer_2000_Infocal_6:
                    name = "Sonometer 2000 Infocal 6";
                    break;
                case (int)DeviceType.Semtec_SVTU_11B:
                    name = "Семпал СВТУ-11B";
                    break;
                case (int)DeviceType.Semtec_SVTU_11T:
                    name = "Семпал СВТУ-11Т";
                    break;
                case (int)DeviceType.Semtec_SVTU_10:
                    name = "Семпал СВТУ-10";
                    break;
                case (int)DeviceType.Semtec_SVTU_10M:
                    name = "Семпал СВТУ-10М";
                    break;
                case (int)DeviceType.Semtec_SVTU_10M_5M1:
                    name = "Семпал СВТУ-10М (5M1)";
                    break;
                case (int)DeviceType.Semtec_SVTU_10M_5M2:
                    name = "Семпал СВТУ-10М (5M2)";
                    break;
                case (int)DeviceType.NMV_93_02:
                    name = "НМВ-93.02";
                    break;
                case (int)DeviceType.Axis_SKS_3:
                    name = "Axis SKS-3";
                    break;
                case (int)DeviceType.E__orgmira_125_AA:
                    name = "Ергоміра 125.АА";
                    break;
                case (int)DeviceType.E__orgmira_125_AB:
                    name = "Ергоміра 125.АВ";
                    break;
                case (int)DeviceType.E__orgmira_125_BA:
                    name = "Ергоміра 125.БА";
                    break;
                case (int)DeviceType.E__orgmira_125_BB:
                    name = "Ергоміра 125.БВ";
                    break;
                case (int)DeviceType.Aqua_MVTM:
                    name = "АКВА-МВТ М";
                    break;
                case (int)DeviceType.Aqua_MVTM_2:
                    name = "АКВА-МВТ 2М";
                    break;
                case (int)DeviceType.Sonocal_Sitrans_FUE_INFOCAL_5:
                    name = "Sonocal/Sitrans FUE INFOCAL-5";
                    break;
                case (int)DeviceType.Superkom_01_1:
                    name = "Суперком-01-1";
                    break;
                case (int)DeviceType.Allotherm:
                    name = "Allotherm";
                    break;
                case (int)DeviceType.Calmex_U:
                    name = "Calmex-U";
                    break;
                case (int)DeviceType.Metronic_2:
                    name = "Metronic-2";
                    break;
                case (int)DeviceType.Metronic_3:
                    name = "Metronic-3";
                    break;
                case (int)DeviceType.TERM_02:
                    name = "ТЕРМ-02";
                    break;
                case (int)DeviceType.FORT_04:
                    name = "Форт-04";
                    break;
                // Codes outside the enum get the name "?".
                default:
                    name = "?";
                    break;
            }
            typeName = name;
            return ecType;
        }
    }
}
