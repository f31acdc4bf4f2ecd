/*
 * Connects to a data concentrator through an HTTPS client and copies its meter data into the
 * database. HandShake gets a token, fills client.Channels from the database through loadChannels
 * and reads the concentrator software version, which decides whether bulk "all meters" requests
 * may be used. On the first session with channels it can also sync meters both ways: the
 * concentrator's meter list creates or updates database rows, and database read settings are sent
 * back to the concentrator. The Load methods then write autoread values, profiles, energy and
 * quality parameters and event journals. Each first tries one bulk request when allowed and then
 * reads meter by meter for channels the bulk pass could not cover. HandShake has to run before
 * them, because every later call works on the shared client.Channels list.
 */
namespace ARM
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.IO;
	using System.Linq;
    using System.Text.RegularExpressions;

    using QualeTo;

    /// <summary>
    /// A meter device whose channels are the meters linked under idFider. Each read walks the same
    /// client.Channels list and reports rows through queryResult and ExecSqls.
    /// </summary>
    public class WELBERO_DC24 : MeterDevice
    {
        /// <summary>
        /// Built once in the constructor. loadChannels refills its Channels list, and the Load
        /// methods set per-channel flags such as needReread and setLastDCU on it.
        /// </summary>
        readonly ClientAPI client;
        /// <summary>
        /// Taken from the ipadres column. It is used both for the client URL and for the reconnects
        /// inside the per-meter read loops.
        /// </summary>
        readonly string IPAddr;
        /// <summary>
        /// Set by int.TryParse, so a missing or non-numeric ipport leaves 0 in the URL.
        /// </summary>
        readonly int IPPort;

        /// <summary>
        /// Stays empty until HandShake reads it from the concentrator, so the version is fetched at
        /// most once per instance. DoDeviceUpdate stops when it is still empty, and AddMeter and
        /// UpdateMeter pass it on to decide which ext settings rows are written.
        /// </summary>
        private string DcSwVersion;
        /// <summary>
        /// The concentrator's meter list from the last successful GetMeterList. It stays null until
        /// then. loadChannels uses it to replace a channel's ln, and HandleMeterList and
        /// SendMeterParamToDC work on it.
        /// </summary>
        private List<ClientAPI.cApiMeter> mList;

        /// <summary>
        /// True only when the AUTO_METER_LIST parameter is "1". It lets HandShake go on with no
        /// channels, so meters can be created from the concentrator's list.
        /// </summary>
        readonly bool AutoAddMeters; // = false
        /// <summary>
        /// Date of the last meter-list read, saved as AP_LAST_READ_ML. A missing or unparsable
        /// value gives DateTime.MinValue, so the list is read on the next first session.
        /// </summary>
        private DateTime LastReadMeterList;

        /// <summary>
        /// True when AUTO_METER_PARAM is "1". It also triggers reading the meter list and
        /// SendMeterParamToDC during the first session.
        /// </summary>
        readonly bool UpdateMeterReadParam; // = false
        /// <summary>
        /// True when AUTO_DCU_UPDATE is "1". Without it DoDeviceUpdate returns at once.
        /// </summary>
        readonly bool UpdateDCUFW;
        /// <summary>
        /// Set by HandShake when the cleaned software version is at least 2.3.31. It enables the
        /// bulk branch of LoadArchiveData.
        /// </summary>
        bool CanAllAutoread;
        /// <summary>
        /// Same version test as CanAllAutoread. It gates the bulk branch of the profile, energy,
        /// quality and event loaders.
        /// </summary>
        bool CanAllProfileEvQu;

        /// <summary>
        /// Number of days asked for in each bulk request, and also the largest gap a meter may have
        /// before it is sent to per-meter reading. DC24_DeepForAll overrides it. An empty value
        /// keeps 3, a non-numeric one makes TryParse store 0, and a negative value turns the bulk
        /// branches off.
        /// </summary>
        readonly int DeepForAll = 3; // = 3
        /// <summary>
        /// Set by loadChannels whenever SubDevices limits the query to chosen meters. When true,
        /// every Load method skips its bulk branch and reads each selected meter on its own.
        /// </summary>
        bool isManualReq; // если не пустой список опрашиваемых приборов - требуются точки за любой день - отдельным запросом
        /// <summary>
        /// Counts reconnect attempts across channels within a run. It is reset to 0 after any
        /// per-meter reply, and once it reaches Repeat the read method gives up.
        /// </summary>
        int ReconnectCnt;
        /// <summary>
        /// Stays true until a session finds at least one channel. While true, HandShake reloads
        /// channels and may run the meter-list sync.
        /// </summary>
        bool first = true;

        /// <summary>
        /// Result of the last SetRelayState. It is true only when the concentrator reported the
        /// requested output state.
        /// </summary>
        public bool relaySetOk;


        /// <summary>
        /// Templates for string.Format. Text arguments are first passed through EscapeSql so they
        /// fit inside quoted literals. The conftree row reuses the new node id as its sort number.
        /// </summary>
        const string sqlInsertConfTree = "insert into t_conftree (idnode, parentref, typedenom, nodename, objref, sortnum, etype) values ({0},{1},'{2}','{3}',{4},{5},1)";
        const string sqlInsertFider = "insert into t_fiders (idobjects, idtypefider, idfiders, namefider, data_set) values(0,{0},{1},'{2}',{3})";
        /// <summary>
        /// The argument order does not follow the column order: argument 8 fills idgrcom and
        /// argument 9 fills idsubtypeschet. This is why AddMeter passes idgrcom and the subtype
        /// last.
        /// </summary>
        const string sqlInsertMeter = "insert into t_schet (idschet, idfiders, idtypeschet, idgrcom, serial, dt_start, drmeter, isactive, descr,callnum,idsubtypeschet) values({0},{1},{2},{8},{3},{4},15,{5},'{6}',{7},{9})"; //15
        /// <summary>
        /// The link takes a master fider and a slave fider. Channel, dr and koef are fixed at 1.
        /// </summary>
        const string sqlInsertPortLink = "insert into t_fiderlink (idmaster,idslave,channel,dr,koef) values ({0},{1},1,1,1)";
        const string sqlInsertParam = "insert into t_schetparam (idschet, paramname, val) values ({0},'{1}','{2}')";
        /// <summary>
        /// Paired with sqlInsertParam as delete-then-insert, so each meter ends up with a single
        /// row per parameter name.
        /// </summary>
        const string sqlDeleteParam = "delete from t_schetparam where idschet={0} and paramname='{1}'";
        const string sqlInsertFiderParam = "insert into t_fidersparam(idfiders, paramname, val) values ({0},'{1}','{2}')";
        /// <summary>
        /// Looks up a subtype id by base type id and subtype name. getEcMeterSubtype uses it for
        /// the types it resolves by name.
        /// </summary>
        const string getSubTypeSql = "select idsubtype from sp_usertypeschet where idbasictype={0} and nametype='{1}'";  //return idsubtype

        /// <summary>
        /// Parameter names that SetLastDCU stores per fider. Names ending in 1 hold the point and
        /// time of the latest delivery, names ending in 2 hold the previous point when the point
        /// changed.
        /// </summary>
        static string cLAST_POINT1 = "LAST_POINT1";
        static string cLAST_POINT2 = "LAST_POINT2";
        static string cLAST_DT1 = "LAST_DT1";
        static string cLAST_DT2 = "LAST_DT2";

        
        /// <summary>
        /// Reads the connection data, options and password from the device row and MeterParam, then
        /// builds the HTTPS client. The client is built last, so it gets the final IP, port and
        /// timeout.
        /// </summary>
        public WELBERO_DC24(IDataReader myRead, Connect con)
            : base(myRead, con)
        {
            // Marks the device type, and tells the base class not to open a port connection, since
            // every exchange goes through the client.
            deviceType = ArmDeviceType.ELG_DC24;
            isNeedPortConnect = false;

            // Builds the caption from a resource string plus the serial column. Any failure is
            // ignored, so a missing serial does not stop construction.
            try
            {
                capt = Properties.CommonResource.cUSPD + " " + myRead["serial"]?.ToString();
            }
            catch { }

            // ipadres must exist in the row, because a missing column throws here and nothing
            // catches it.
            IPAddr = myRead["ipadres"].ToString();
            int.TryParse(myRead["ipport"].ToString(), out IPPort);

            // Each option is enabled only by the exact string "1", so a missing key leaves the
            // field false.
            if (MeterParam.ContainsKey("AUTO_METER_LIST") && MeterParam["AUTO_METER_LIST"].ToString() == "1")
                AutoAddMeters = true;
            // If the key exists and parses, the stored date is kept. If the key is absent, the
            // field keeps its default, which equals DateTime.MinValue.
            if (MeterParam.ContainsKey("AP_LAST_READ_ML") && !DateTime.TryParse(MeterParam["AP_LAST_READ_ML"].ToString(), out LastReadMeterList))
                LastReadMeterList = DateTime.MinValue;
            if (MeterParam.ContainsKey("AUTO_METER_PARAM") && MeterParam["AUTO_METER_PARAM"].ToString() == "1")
                UpdateMeterReadParam = true;
            if (MeterParam.ContainsKey("AUTO_DCU_UPDATE") && MeterParam["AUTO_DCU_UPDATE"].ToString() == "1")
                UpdateDCUFW = true;
            // An empty value is skipped, so 3 stays. Surrounding spaces are trimmed before
            // parsing, so " 5 " gives 5.
            if (MeterParam.ContainsKey("DC24_DeepForAll") && MeterParam["DC24_DeepForAll"].ToString() != "")
                int.TryParse(MeterParam["DC24_DeepForAll"].ToString().Trim(), out DeepForAll);
            
            // pass should be in format {user};{pass}
            string strPass = myRead["passw"].ToString();
            // Splits the stored value on ';' or space and drops empty pieces. Only exactly two
            // pieces are used, joined back with ';'. For example, "op; pw" gives "op;pw". One or
            // three pieces leave password as it was, and an empty value falls back to the same
            // fixed name used as both user and password.
            if (!string.IsNullOrEmpty(strPass))
            {
                var authate = strPass.Split(new char[] { ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (authate.Length == 2)
                    password = string.Format("{0};{1}", authate[0], authate[1]);
            }
            else
                password = string.Format("{0};{0}", "admin");

            // The URL always uses https with the numeric port. ReadTimeout is cast to int before
            // it is handed to the client.
            client = new ClientAPI(string.Format("https://{0}:{1}", IPAddr, IPPort), useDump, (int)ReadTimeout);
        }


        /// <summary>
        /// Doubles each single quote, so a value can sit inside a quoted SQL literal. For example,
        /// O'Hara becomes O''Hara. A null input returns null.
        /// </summary>
        static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }


        /// <summary>
        /// load from database information about needed data
        /// </summary>
        void loadChannels()
        {
            // Without a client there is no list to fill, so the method does nothing.
            if (client == null)
                return;
            // Reuses the existing list and clears it, so calling again after HandleMeterList does
            // not duplicate channels.
            if(client.Channels==null)
                client.Channels = new List<ClientAPI.Channel>();
            else
                client.Channels.Clear();

            // Any failure inside is only logged at the end. The list then keeps the channels added
            // before the failure, possibly none.
            try
            {
                // One row per active meter (dt_end is null) whose fider is linked under this
                // master fider. The row carries the LN parameter, the profile period, and per-port
                // ext settings from t_schetextparam tables 1, 2, 3, 4, 5 and 7. A missing ext row
                // counts as active with a depth of 30.
                string strSql = @"select l.*, m.serial, coalesce(mp.val,'') as ln, m.idSchet, m.idTypeSchet, m.drmeter, gr.value as periodgr, " +
                $@"coalesce(p1.active, 1) as needAU, coalesce(p1.deep, 30) as deepAU, coalesce(p2.active, 1) as needGR, coalesce(p2.deep, 30) as deepGR, " +
                $@"coalesce(p3.active, 1) as needSOB, coalesce(p3.deep, 30) as deepSOB, coalesce(p4.active, 1) as needParam, coalesce(p5.active, 1) as needCurDay, coalesce(p7.active, 1) as needGrParam " +
                $@"from t_FiderLink l, sp_grcom gr, t_schet m left join t_schetparam mp on mp.idschet=m.idschet and mp.paramname='LN' " +
                $@"left join t_schetextparam p1 on m.idschet=p1.idschet and p1.idtable=1 and p1.idport= {PortID.ToString()} " +
                $@"left join t_schetextparam p2 on m.idschet=p2.idschet and p2.idtable=2 and p2.idport= {PortID.ToString()} " +
                $@"left join t_schetextparam p3 on m.idschet=p3.idschet and p3.idtable=3 and p3.idport= {PortID.ToString()} " +
                $@"left join t_schetextparam p4 on m.idschet=p4.idschet and p4.idtable=4 and p4.idport= {PortID.ToString()} " +
                $@"left join t_schetextparam p5 on m.idschet=p5.idschet and p5.idtable=5 and p5.idport= {PortID.ToString()} " +
                $@"left join t_schetextparam p7 on m.idschet=p7.idschet and p7.idtable=7 and p7.idport= {PortID.ToString()} " +
                @"where l.idSlave=m.idFiders and m.dt_end is null and m.idgrcom=gr.idgrcom and l.idMaster=" + idFider.ToString();
                // With SubDevices given, only fiders of the listed meters are selected. This also
                // switches every loader to per-meter requests through isManualReq.
                if (SubDevices != null && SubDevices.Count > 0)
                {
                    strSql += " and l.idslave in (select idfiders from t_schet where idschet in (" + SubDevicesString + "))";
                    isManualReq = true;
                }
                else 
                    isManualReq = false;
                // Ordering by channel gives client.Channels a stable order, which the Load loops
                // follow.
                strSql += " order by channel";

                if (useDump)
                   WWErrors.ToConsole(Properties.CommonResource.logCreateMeterList, this);

                // The reader is kept outside the inner try, so the finally block can close it if
                // parsing throws partway through.
                IDataReader myRead = null;
                // в отдельной сессии
                DBToolKit.sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
                try
                {
                    // Each field is parsed with int, ulong or byte Parse. A value that does not
                    // parse throws and ends the loop, leaving only the earlier rows in Channels.
                    myRead = SQLQuery.Select(strSql, DBToolKit.sqlConn, true);
                    while (myRead.Read())
                    {
                        var ch = new ClientAPI.Channel()
                        {
                            idSlaveFider = int.Parse(myRead["idSlave"].ToString()), //fider id
                            idSlaveMeter = int.Parse(myRead["idSchet"].ToString()), //meter id
                            serial = ulong.Parse(myRead["serial"].ToString()),
                            ln = myRead["ln"].ToString(),
                            type = byte.Parse(myRead["idTypeSchet"].ToString()),
                            drMeter = myRead["drmeter"].ToString() == "0" ? 15 : int.Parse(myRead["drmeter"].ToString()),
                            period = int.Parse(myRead["periodgr"].ToString()),
                            needAU = myRead["needAU"].ToString() == "1",
                            needGR = myRead["needGR"].ToString() == "1",
                            needSOB = myRead["needSOB"].ToString() == "1",
                            needParam = myRead["needParam"].ToString() == "1",
                            needGrParam = myRead["needGrParam"].ToString() == "1",
                            needCurDay = myRead["needCurDay"].ToString() == "1",
                            deepAU = string.IsNullOrEmpty(myRead["deepAU"].ToString()) ? 30 : int.Parse(myRead["deepAU"].ToString()),
                            deepGR = string.IsNullOrEmpty(myRead["deepGR"].ToString()) ? 30 : int.Parse(myRead["deepGR"].ToString()),
                            deepSOB = string.IsNullOrEmpty(myRead["deepSOB"].ToString()) ? 30 : int.Parse(myRead["deepSOB"].ToString()),
                        };
                        // When a concentrator meter list is present, its Name for the same serial
                        // replaces the LN from the database. Requests then use the name the
                        // concentrator knows.
                        if (mList != null)
                        {
                            var m = mList.FirstOrDefault(x => x.Serial == ch.serial);
                            if (m != null)
                                ch.ln = m.Name;
                        }
                        // Channels are appended in query order. Duplicate serials are not merged.
                        client.Channels.Add(ch);
                    }
                    // Closed here on success. The finally below handles the case where an
                    // exception skipped this line.
                    myRead.Close();
                }
                finally { if (myRead != null && !myRead.IsClosed) myRead.Close(); }

                // Logs the channel count only when dumping is enabled in the global config.
                if (Config.Instance.useDump_)
                    WWErrors.ToConsole(string.Format(Properties.CommonResource.logMeterSelected, client.Channels.Count), this);
            }
            catch (Exception ex)
            {
                // Errors are swallowed, so HandShake goes on with whatever channels were loaded.
                WWErrors.ToConsole(Properties.CommonResource.logErrorMeterListCreate, ex);
            }
        }

        /// <summary>
        /// Connect and reading all channels data
        /// </summary>
        public override void HandShake(int repeat)
        {
            // Reset first, so a failed attempt or an early break leaves the device marked as not
            // connected.
            handshake = false;
            int j = 0;
            // Tries up to repeat times, and stops after the first attempt that ends with handshake
            // true.
            while (j < repeat)
            {
                try
                {
                    // Channels are loaded only while first is true. A session that found none
                    // keeps first true, so the next session queries the database again.
                    if (first)
                    {
                        loadChannels();
                        // No channels and no auto-add means nothing to read. The loop ends without
                        // contacting the concentrator.
                        if (client.Channels.Count == 0 && !AutoAddMeters)
                        {
                            WWErrors.ToConsole(Properties.CommonResource.logNoMeterForReq);
                            handshake = false;
                            break;
                        }
                    }

                    // Reset on every attempt. It can only be true further down, because a failed
                    // token request throws.
                    bool ok = false;

                    string token;
                    // On failure the out string holds the error text. It becomes the exception
                    // message, and the catch below logs it before the next attempt.
                    ok = client.GetToken(password, out token);
                    if (!ok)
                        throw new Exception(token);
                    

                    // The version is read once per instance and never in remote-command mode. In
                    // that mode the bulk flags stay false, so all loaders read per meter.
                    if (ok && string.IsNullOrEmpty(DcSwVersion) && !UseRemoteCommand)
                    {
                        var dcInfo = client.GetDcInfo();
                        if (dcInfo != null)
                        {
                            DcSwVersion = dcInfo.software_version;
                            WWErrors.ToConsole(Properties.CommonResource.logDeviceVersion.TrimEnd(new char[] { '*' }) + " " + DcSwVersion);

                            
                            // Removes every character other than digits and dots before comparing.
                            // For example, "ver 2.3.40" gives "2.3.40", which compares at least
                            // 2.3.31 and turns both bulk flags on.
                            string pat = @"[^\d.]+"; // Regex for get only version numbers and dots
                            string versSimple = Regex.Replace(DcSwVersion, pat, "");
                            CanAllAutoread = MainVar.CompareVersion(versSimple, "2.3.31") >= 0;
                            CanAllProfileEvQu = MainVar.CompareVersion(versSimple, "2.3.31") >= 0; // DC Версії 2.3.31 і вище відповідають на команду Full - на запит да/ год та півгодинних чи квалітиперамс даннх за дату запиту
                            // The SW_VERSION parameter is rewritten with delete-then-insert, so
                            // the device keeps one current row.
                            ModuleDB.ExecNonQuery(string.Format(sqlDeleteParam, IdDevice, "SW_VERSION"));
                            ModuleDB.ExecNonQuery(string.Format(sqlInsertParam, IdDevice, "SW_VERSION", EscapeSql(DcSwVersion)));
                        }
                    }

                    // Auto create and update meters and sending meters params from database to DC
                    if (first & ok && !UseRemoteCommand)
                    {
                        // The meter sync runs only in a first session with a valid token, and not
                        // in remote mode. Both sides of the '&' are evaluated, which has no side
                        // effect here. Any exception inside is only logged, so it does not fail
                        // the handshake.
                        try
                        {
                            // Finds the run type of this port's point. First throws when no point
                            // matches, which skips the whole sync block through the catch below.
                            var ptr = FuncClass.rPointList.First(x => x.ID == comPort.IdPorts).RunType;
                            if (AutoAddMeters || UpdateMeterReadParam)
                            {
                                // The concentrator list is read at most once a day in automatic
                                // runs, but every time in manual or remote runs. For example, if
                                // AP_LAST_READ_ML already holds today's date in a fresh instance,
                                // mList stays null and both sync steps below are skipped.
                                if (LastReadMeterList != DateTime.Today    //читати список разово за день
                                    || (ptr == RPoint.PointRunType.Manual || ptr == RPoint.PointRunType.Remote)) //або кожного разу при ручному режимі
                                {
                                    // After this call mList is either a new list or whatever it
                                    // held before, since GetMeterList keeps the old value on
                                    // error.
                                    GetMeterList();
                                    // A null list throws, so the date is not recorded and the next
                                    // session tries again.
                                    if (mList == null)
                                        throw new Exception("Meters list is null");
                                    // The date is saved both in the field and as a device
                                    // parameter, so other instances on the same day skip the read.
                                    LastReadMeterList = DateTime.Today;
                                    ModuleDB.ExecNonQuery(string.Format(sqlDeleteParam, IdDevice, "AP_LAST_READ_ML"));
                                    ModuleDB.ExecNonQuery(string.Format(sqlInsertParam, IdDevice, "AP_LAST_READ_ML", LastReadMeterList.ToString()));
                                }
                            }
                            // Creates or updates database meters from the concentrator list.
                            // Channels are reloaded right after, so new meters are read in this
                            // same session.
                            if (AutoAddMeters && mList != null)
                            {
                                WWErrors.ToConsole(Properties.CommonResource.logAutoMeterListUpdate);
                                // Runs before the reload on purpose: the new t_fiderlink rows must
                                // exist before loadChannels can select them.
                                HandleMeterList(mList);
                                //и перечитать
                                loadChannels();
                            }
                            // Sends the database read settings of each channel back to the
                            // concentrator, for meters in both lists.
                            if (UpdateMeterReadParam && mList != null)
                            {
                                SendMeterParamToDC();
                            }
                        }
                        catch (Exception ex)
                        {
                            WWErrors.ToConsole(Properties.CommonResource.cException + " " + ex.Message);
                        }
                    }

                    // With no channels the session still counts as connected if the token was
                    // valid, but first stays true.
                    if (client.Channels.Count == 0)
                        WWErrors.ToConsole(Properties.CommonResource.cWarning + "! " + Properties.CommonResource.logNoMeterForReq);
                    else
                    {
                        // Cleared only when channels exist, so later sessions skip loadChannels
                        // and the sync block.
                        first = false; // в последующих сеансах при необходимости смотреть, есть ли новые счетчики
                        // In remote mode the meter list is fetched filtered to the known serials.
                        // For example, serials 101 and 102 give the filter 'serial_no': {'in':
                        // [101, 102] }.
                        if (UseRemoteCommand && ok)
                        {
                            string serialList = string.Join(", ", client.Channels.Select(c => string.Format("{0}", c.serial)).ToArray());
                            string whrReq = "'serial_no': {'in': [" + serialList + "] }";
                            GetMeterList(whrReq);
                        }
                    }

                    // ok is true whenever this line is reached, because a failed token request
                    // throws before it.
                    handshake = ok;
                }
                catch (Exception ex)
                {
                    // Any failure in the attempt is logged with the caption, and the loop tries
                    // again until repeat is used up.
                    handshake = false;
                    WWErrors.ToConsole(Capt + " " + Properties.CommonResource.cConnectionError + ": " + ex.Message);
                } // Connect for request exception


                // The counter grows after every attempt, whether it worked or not, so the loop
                // always ends after repeat attempts at most.
                j += 1;
                if (handshake)
                    break;

            } // connect repeat cycle
        }


        /// <summary>
        /// Only logs and clears the handshake flag. The client session and the channel list are
        /// left as they are.
        /// </summary>
        public override void Close()
        {
            WWErrors.ToConsole(Properties.CommonResource.logMeterClose.Trim() + " ", this);
            // Clearing the flag makes the device count as disconnected until the next HandShake.
            handshake = false;
        }


        /// <summary>
        /// Check and send meters params from DCU to database
        /// </summary>
        private void GetMeterList(string whereStr = "")
        {

            // An empty whereStr asks for all meters. HandShake passes a serial filter in remote
            // mode.
            try
            {
                // The result replaces mList outright, including a null the client might return.
                mList = client.GetMetersList(whereStr);
            }
            catch (Exception ex)
            {
                // On an exception mList keeps its previous value, and the caller checks it for
                // null.
                WWErrors.ToConsole("Error while GetMeterList: {0}", ex.Message);
            }
        }


        /// <summary>
        /// Update meters params info into database
        /// </summary>
        /// <returns></returns>
        private void HandleMeterList(List<ClientAPI.cApiMeter> mList)
        {
            // A null or empty list does nothing, so no root node is looked up.
            if (mList == null || mList.Count==0)
                return;

            // All new meters get their tree nodes under this root node.
            int idDCU = this.GetRootNodeForDCUMeters();

            for (int i = 0; i < mList.Count; i++)
            {
                var m = mList[i];
                try
                {
                    // Unknown types are logged and skipped before any database lookup.
                    if (m.Type == eMeterType2.UNKNOWN)
                    {
                        WWErrors.ToConsole(string.Format("{0} {1}", Properties.CommonResource.logUnknownMeterType.Trim(), m.Serial));
                        continue;
                    }
                    // Matches an active meter by serial together with the base type and subtype
                    // worked out the same way as in AddMeter. The same physical meter with a
                    // different type is therefore added as a new meter.
                    object idMeter = ModuleDB.SelectScalar(
                        "select idschet from t_schet where serial={0} and idtypeschet={1} and idsubtypeschet={2} and dt_end is null",
                        m.Serial, getEcMeterType(m.Type), getEcMeterSubtype(m.Type));
                    // No match creates the meter. A match updates it, with the scalar result cast
                    // to int.
                    if (idMeter == null)
                        AddMeter(m, IdFider, idDCU, DcSwVersion, PortID);
                    else
                        UpdateMeter(m, IdFider, (int)idMeter, idDCU, DcSwVersion, PortID);

                    mList[i] = m;
                }
                catch (Exception ex)
                {
                    // Errors are caught per meter, so one bad meter does not stop the rest of the
                    // list.
                    WWErrors.ToConsole(string.Format("{0} {1} sn={2} type={3}: {4}", Properties.CommonResource.cError, Properties.CommonResource.cbAutoRefresh, m.Serial, m.Type, ex.Message));
                }
            }
        }

        /// <summary>
        /// Add new data for device and corresponding meter. 
        /// </summary>
        /// <param name="meter"></param>
        /// <param name="masterId">Master port id (for Welbero/NIK from t_port)</param>
        /// <param name="confTreeNodeId"></param>
        /// <param name="dcVers"></param>
        /// <returns></returns>
        public static int AddMeter(ClientAPI.cApiMeter meter, int masterId, int confTreeNodeId, string dcVers, int idPort)
        {
            // Unknown types write nothing and return -1, which callers can tell apart from a real
            // id.
            if (meter.Type == eMeterType2.UNKNOWN)
            {
                WWErrors.ToConsole("WARNING: meter type is UNKNOWN '" + meter.Name + "' " + meter.Serial.ToString() + " - will skipped");
                return -1;
            }
            // Every meter created here gets fider type 100.
            int fidType = 100;   // 100 dlms;
            WWErrors.ToConsole($"{Properties.CommonResource.mnAddMeter} '{meter.Name}' sn={meter.Serial} type={meter.Type}");

            // new fider
            int fid = ModuleDB.GetNextIdFromSequence("t_fiders");
            // new meter
            int vid = ModuleDB.GetNextIdFromSequence("t_schet");
            // Maps the meter's interval to an sp_grcom row by value. If no row matches, 40 is used
            // instead.
            object idgrcom = ModuleDB.SelectScalarNE("select idgrcom from sp_grcom where value={0}", meter.Interval) ?? 40;
            // fider entry
            ModuleDB.ExecNonQuery(string.Format(sqlInsertFider, fidType, fid, EscapeSql(meter.Name), MainVar.DateToDateTimeFormat(meter.DtStart)));
            // Gama have additional meter subtype to display in SDK
            int meterTypeInt, meterSubTypeInt;
            // Type values of 1000 or more hold the base type in the thousands. For example, a
            // value of 2005 stores base type 2 and the subtype from getEcMeterSubtype. Smaller
            // values use the same number for both.
            if ((int)meter.Type >= 1000)
            {
                meterTypeInt = (int)meter.Type / 1000;
                meterSubTypeInt = getEcMeterSubtype(meter.Type);
            }
            else
            {
                meterTypeInt = (int)meter.Type;
                meterSubTypeInt = meterTypeInt;
            }
            // meter entry
            ModuleDB.ExecNonQuery(string.Format(sqlInsertMeter, vid, fid, meterTypeInt, meter.Serial, MainVar.DateToDateTimeFormat(meter.DtStart), meter.Active, EscapeSql(meter.Name), String.IsNullOrEmpty(meter.CallNum)?"null":"'" + EscapeSql(meter.CallNum) + "'", idgrcom, meterSubTypeInt));
            // ln
            if (!string.IsNullOrEmpty(meter.Name))
                ModuleDB.ExecNonQuery($@"insert into t_schetparam (idschet,paramname,val) values ({vid},'LN','{EscapeSql(meter.Name)}')");
            // Turns synchronisation on for the new meter, with fixed bounds of 50 and 1800.
            ModuleDB.ExecNonQuery($@"update t_schet set needsync=1, minsync=50, maxsync=1800 where idschet={vid}");

            // new tree nodes
            int conftree_node1 = ModuleDB.GetNextIdFromSequence("t_conftree");
            // Builds two tree nodes: a FIDER node under the given root named after the meter, and
            // a METER node under it named after the serial. Each node's id is also its sort
            // number.
            ModuleDB.ExecNonQuery(string.Format(sqlInsertConfTree, conftree_node1, confTreeNodeId, "FIDER", EscapeSql(meter.Name), fid, conftree_node1));
            int conftree_node2 = ModuleDB.GetNextIdFromSequence("t_conftree");
            // The METER node points at the new meter id, while the FIDER node points at the new
            // fider id.
            ModuleDB.ExecNonQuery(string.Format(sqlInsertConfTree, conftree_node2, conftree_node1, "METER", meter.Serial.ToString(), vid, conftree_node2));
            // new link
            ModuleDB.ExecNonQuery(string.Format(sqlInsertPortLink, masterId, fid));
            // parameters
            if (meter.ParamList != null)
            {
                // Only parameters without the EXT_ prefix go to t_schetparam. A failed insert for
                // one parameter is ignored, and the loop moves on to the next.
                foreach (var p in meter.ParamList)
                    if (!p.ParamKey.StartsWith("EXT_"))
                        try { ModuleDB.ExecNonQuery(string.Format(sqlInsertParam, vid, EscapeSql(p.ParamKey), EscapeSql(p.ParamValue))); }
                        catch { }
            }
            // for G100 single phase need fidparam
            if (meter.Type == eMeterType2.GAMA100)
            {
                // This meter type gets a fider parameter PHASE_CNT of 1. A failure here is
                // ignored.
                try { ModuleDB.ExecNonQuery(string.Format(sqlInsertFiderParam, fid, "PHASE_CNT", 1)); }
                catch { }
            }

            // Ext params
            UpdateMeterExtParam(meter, vid, dcVers, idPort);


            // Returns the new t_schet id. HandleMeterList does not use it.
            return vid;
        }

        /// <summary>
        /// Values of 1000 or more are divided by 1000 with integer division. For example, 3001
        /// gives 3, while 35 stays 35.
        /// </summary>
        static int getEcMeterType(eMeterType2 mtp)
        {
            return (int)mtp >= 1000 ? (int)mtp / 1000 : (int)mtp;
        }

        /// <summary>
        /// Works out the subtype id for a meter type. Some types are looked up by name through
        /// getSubTypeSql, three return fixed ids, and every other case falls back to the base type
        /// number.
        /// </summary>
        static int getEcMeterSubtype(eMeterType2 mtp)
        {
            object res = null;
            // The base type is computed the same way as in getEcMeterType. It serves both as the
            // lookup key and as the fallback result.
            int typeInt = (int)mtp < 1000 ? (int)mtp : (int)mtp / 1000;
            switch (mtp)
            {
                case eMeterType2.G15: //150
                    res = ModuleDB.SelectScalarNE(getSubTypeSql, typeInt, "GAMA 150");
                    break;
                case eMeterType2.G35: //350
                    res = ModuleDB.SelectScalarNE(getSubTypeSql, typeInt, "GAMA 350");
                    break;
                case eMeterType2.GAMA100:  //100
                    return 57;  // NIK2104.1
                case eMeterType2.GAMA300:  //300g
                    return 55;  // NIK2300.1
                case eMeterType2.NIK2104:
                    res = ModuleDB.SelectScalarNE(getSubTypeSql, typeInt, "NIK 2104");
                    break;
                case eMeterType2.NIK2300:
                    res = ModuleDB.SelectScalarNE(getSubTypeSql, typeInt, "NIK 2300");
                    break;
                case eMeterType2.NIK:
                    return 23;  // NIK unknown
            }

            // Only a boxed int is accepted. No row, null, or a number of another boxed type (for
            // example a long) falls back to the base type.
            if (res != null && res is int)
                return (int)res;
            return typeInt;
        }


        /// <summary>
        /// Обновить доп параметры для счетчика в таблице t_schetextparam
        /// </summary>
        /// <param name="meter"></param>
        /// <param name="idMeter"></param>
        public static void UpdateMeterExtParam(ClientAPI.cApiMeter meter, int idMeter, string dcVers, int idPort)
        {
            // Rebuilds every ext settings row of the meter from its EXT_ parameters. The whole
            // body sits in a try with an empty catch. If anything fails, for example a non-numeric
            // value in int.Parse or a null ParamList, the rows deleted below stay deleted and the
            // remaining inserts do not run.
            try
            {
                // All port rows of the meter are removed first, so settings the concentrator no
                // longer reports do not remain.
                ModuleDB.ExecNonQuery($@"delete from t_schetextparam where idschet={idMeter}");
                string active;
                string deep;
                // The default depth of 30 is used when a depth parameter is missing, and also when
                // the autoread or profile depth is "0".
                int deepi = 30; // 30 дней по умолчанию
                // Table 5 holds the current-day flag with depth 0. When the parameter is missing
                // and the version is at least 2.0.0, an inactive row is written instead.
                if (meter.ParamList.Exists(p => p.ParamKey == "EXT_CURRENT_ENABLE"))
                {
                    active = meter.ParamList.Find(p => p.ParamKey == "EXT_CURRENT_ENABLE").ParamValue;
                    ModuleDB.ExecNonQuery($@"insert into t_schetextparam (idschet, idtable, active, deep, idport) values ({idMeter},{5},{int.Parse(active)},{0},{idPort})");
                }
                else if(Utils.CompareVersion(dcVers, "2.0.0")>=0)  // потому что в версии 1.8... нет параметра на эти поля
                    ModuleDB.ExecNonQuery($@"insert into t_schetextparam (idschet, idtable, active, deep, idport) values ({idMeter},{5},{0},{0},{idPort})");

                if (meter.ParamList.Exists(p => p.ParamKey == "EXT_AUTOREAD_ENABLE"))
                {
                    active = meter.ParamList.Find(p => p.ParamKey == "EXT_AUTOREAD_ENABLE").ParamValue;
                    // Autoread depth is EXT_AUTOREAD_DEEP unless it is missing or "0". For
                    // example, "0" gives 30 and "7" gives 7.
                    deep = meter.ParamList.Exists(p => p.ParamKey == "EXT_AUTOREAD_DEEP") && meter.ParamList.Find(p => p.ParamKey == "EXT_AUTOREAD_DEEP").ParamValue != "0" ? meter.ParamList.Find(p => p.ParamKey == "EXT_AUTOREAD_DEEP").ParamValue : deepi.ToString();
                    ModuleDB.ExecNonQuery($@"insert into t_schetextparam (idschet, idtable, active, deep, idport) values ({idMeter},{1},{int.Parse(active)},{int.Parse(deep)},{idPort})");
                }

                // Table 2 holds profile settings. When the parameter is missing and the version is
                // at least 2.0.0, inactive rows for both table 2 and table 6 are written with
                // depth 30.
                if (meter.ParamList.Exists(p => p.ParamKey == "EXT_PROFILE_ENABLE"))
                {
                    active = meter.ParamList.Find(p => p.ParamKey == "EXT_PROFILE_ENABLE").ParamValue;
                    deep = meter.ParamList.Exists(p => p.ParamKey == "EXT_PROFILE_DEEP") ? meter.ParamList.Find(p => p.ParamKey == "EXT_PROFILE_DEEP").ParamValue : deepi.ToString();
                    // The profile depth reaches the same "0 means 30" rule through a separate
                    // check after the lookup.
                    if (deep == "0") deep = deepi.ToString();
                    ModuleDB.ExecNonQuery($@"insert into t_schetextparam (idschet, idtable, active, deep, idport) values ({idMeter},{2},{int.Parse(active)},{int.Parse(deep)},{idPort})");
                }
                else if (Utils.CompareVersion(dcVers, "2.0.0") >= 0)  // потому что в версии 1.8... нет параметра на эти поля
                {
                    // This is the only place table 6 gets a row. It happens only when
                    // EXT_PROFILE_ENABLE is absent.
                    ModuleDB.ExecNonQuery($@"insert into t_schetextparam (idschet, idtable, active, deep, idport) values ({idMeter},{2},{0},{deepi},{idPort})");
                    ModuleDB.ExecNonQuery($@"insert into t_schetextparam (idschet, idtable, active, deep, idport) values ({idMeter},{6},{0},{deepi},{idPort})");
                }

                // Table 3 holds journal settings. Unlike autoread and profile, a journal depth of
                // "0" is stored as 0.
                if (meter.ParamList.Exists(p => p.ParamKey == "EXT_JOURNAL_ENABLE"))
                {
                    active = meter.ParamList.Find(p => p.ParamKey == "EXT_JOURNAL_ENABLE").ParamValue;
                    deep = meter.ParamList.Exists(p => p.ParamKey == "EXT_JOURNAL_DEEP") ? meter.ParamList.Find(p => p.ParamKey == "EXT_JOURNAL_DEEP").ParamValue : deepi.ToString();
                    ModuleDB.ExecNonQuery($@"insert into t_schetextparam (idschet, idtable, active, deep, idport) values ({idMeter},{3},{int.Parse(active)},{int.Parse(deep)},{idPort})");
                }

                // Table 4 holds the EXT_MULTIM_ENABLE flag with depth 0. When the key is missing,
                // no row is written.
                if (meter.ParamList.Exists(p => p.ParamKey == "EXT_MULTIM_ENABLE"))
                {
                    active = meter.ParamList.Find(p => p.ParamKey == "EXT_MULTIM_ENABLE").ParamValue;
                    ModuleDB.ExecNonQuery($@"insert into t_schetextparam (idschet, idtable, active, deep, idport) values ({idMeter},{4},{int.Parse(active)},{0}, {idPort})");
                }
            }
            catch { }
        }


        /// <summary>
        /// Update data for device and corresponding meter
        /// </summary>
        /// <param name="meter"></param>
        /// <param name="masterId"></param>
        /// <param name="idMeter"></param>
        /// <param name="confTreeNodeId"></param>
        /// <returns></returns>
        public static int UpdateMeter(ClientAPI.cApiMeter meter, int masterId, int idMeter, int confTreeNodeId, string dcVers, int idPort)
        {
            // name
            if (!string.IsNullOrEmpty(meter.Name))
            {
                // The stored LN is compared with the concentrator name. No row or DBNull inserts
                // it, a different value updates it, and an equal value changes nothing. An empty
                // meter name leaves LN untouched.
                object res = ModuleDB.SelectScalarNE($@"select coalesce(val,'') from t_schetparam where idschet={idMeter} and paramname='LN'");
                if (res == null || res is DBNull)
                    ModuleDB.ExecNonQuery($@"insert into t_schetparam (idschet,paramname,val) values ({idMeter},'LN','{EscapeSql(meter.Name)}')");
                else if (res.ToString() != meter.Name)
                    ModuleDB.ExecNonQuery($@"update t_schetparam set val='{EscapeSql(meter.Name)}' where idschet={idMeter} and paramname='LN'");
            }

            // check link
            object idSlaveFider = ModuleDB.SelectScalar("select idfiders from t_schet where idschet={0}", idMeter);
            // Counts links between the master and this meter's fider. The count decides both
            // whether a link is created and whether the ext settings are rebuilt.
            object cnt = ModuleDB.SelectScalar("select count(*) from t_fiderlink where idmaster={0} and idslave={1}", masterId, idSlaveFider);
            // A missing link is logged and created, which moves the meter under this master fider.
            if (cnt.ToString() == "0")
            {
                WWErrors.ToConsole(Properties.CommonResource.logLinkMeterRpoint, "'" + meter.Name + "' " + meter.Serial.ToString(), "");
                ModuleDB.ExecNonQuery(string.Format(sqlInsertPortLink, masterId, (int)idSlaveFider));
            }
            // parameters
            if (meter.ParamList != null)
            {
                // Non-EXT parameters are rewritten with delete-then-insert. There is no try here,
                // so a failure goes to HandleMeterList's catch for this meter.
                foreach (var p in meter.ParamList)
                    if (!p.ParamKey.StartsWith("EXT_"))
                    {
                        // The key is escaped in the delete as well, so it matches the escaped key
                        // of the insert that follows.
                        ModuleDB.ExecNonQuery(string.Format(sqlDeleteParam, idMeter, EscapeSql(p.ParamKey)));
                        ModuleDB.ExecNonQuery(string.Format(sqlInsertParam, idMeter, EscapeSql(p.ParamKey), EscapeSql(p.ParamValue)));
                    }
            }

            // Ext params
            if (cnt.ToString() == "0")
            {
                // Ext settings are rebuilt only when the link was just created. For meters already
                // linked, the database settings stay as they are, and SendMeterParamToDC later
                // pushes them to the concentrator.
                UpdateMeterExtParam(meter, idMeter, dcVers, idPort);
            }



            // Returns the same id it was given.
            return idMeter;
        }


        /// <summary>
        /// Removes the links of idMaster whose slave fider does not belong to a meter whose idschet
        /// is among the Id values in mList. The list variable holds those ids joined with commas.
        /// </summary>
        public static bool DeleteMeters(List<ClientAPI.cApiMeter> mList, int idMaster, int confTreeNodeId)
        {
            try
            {
                // удалять лишние связи
                string serialList = string.Join(",", mList.Select(x => x.Id.ToString()).ToArray());
                // Returns false and logs the error if the delete throws.
                ModuleDB.ExecNonQuery("delete from t_fiderlink where idmaster={0} and idslave not in (select idfiders from t_schet where idschet in ({1}))", idMaster, serialList);


                return true;
            }
            catch (Exception ex)
            {
                WWErrors.ToConsole("Error while searching for disabled meters: {0}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Send meters parameters to DC
        /// </summary>
        /// <returns></returns>
        private bool SendMeterParamToDC()
        {
            // Nothing to compare counts as success, so the caller sees true when the concentrator
            // list is missing or empty.
            if (mList == null || mList.Count == 0)
                return true;

            try
            {
                // Walks the database channels and finds each one's concentrator meter by serial.
                // Channels with no match are left out.
                foreach (var ch in client.Channels)
                {
                    var m = mList.Find(x => x.Serial == ch.serial);
                    if (m != null)
                    {
                        // endis params
                        if (!m.ParamList.Exists(p => p.ParamKey == "EXT_CURRENT_ENABLE") || m.ParamList.Find(p => p.ParamKey == "EXT_CURRENT_ENABLE").ParamValue == "1" != ch.needCurDay)
                        {
                            // Each of the eight checks works the same way. A key that is missing,
                            // or whose value differs from the channel setting, is replaced by one
                            // fresh entry and the meter is marked for update. Here (ParamValue ==
                            // "1") != needCurDay is tested first, so "0" against needCurDay true
                            // gives true, and the value is rewritten to "1".
                            m.ParamList.Remove(m.ParamList.Find(p => p.ParamKey == "EXT_CURRENT_ENABLE"));
                            m.ParamList.Add(new cParameter { ParamKey = "EXT_CURRENT_ENABLE", ParamValue = ch.needCurDay ? "1" : "0" });
                            m.Operation = ClientAPI.Operation.Update;
                        }
                        // The autoread enable flag is compared with needAU.
                        if (!m.ParamList.Exists(p => p.ParamKey == "EXT_AUTOREAD_ENABLE") || m.ParamList.Find(p => p.ParamKey == "EXT_AUTOREAD_ENABLE").ParamValue == "1" != ch.needAU)
                        {
                            m.ParamList.Remove(m.ParamList.Find(p => p.ParamKey == "EXT_AUTOREAD_ENABLE"));
                            m.ParamList.Add(new cParameter { ParamKey = "EXT_AUTOREAD_ENABLE", ParamValue = ch.needAU ? "1" : "0" });
                            m.Operation = ClientAPI.Operation.Update;
                        }
                        // Depths are compared as text against the int's ToString. For example,
                        // "30" matches 30, but "030" would be rewritten to "30".
                        if (!m.ParamList.Exists(p => p.ParamKey == "EXT_AUTOREAD_DEEP") || m.ParamList.Find(p => p.ParamKey == "EXT_AUTOREAD_DEEP").ParamValue != ch.deepAU.ToString())
                        {
                            m.ParamList.Remove(m.ParamList.Find(p => p.ParamKey == "EXT_AUTOREAD_DEEP"));
                            m.ParamList.Add(new cParameter { ParamKey = "EXT_AUTOREAD_DEEP", ParamValue = ch.deepAU.ToString() });
                            m.Operation = ClientAPI.Operation.Update;
                        }
                        // The profile enable flag follows needGR, and its depth follows deepGR.
                        if (!m.ParamList.Exists(p => p.ParamKey == "EXT_PROFILE_ENABLE") || m.ParamList.Find(p => p.ParamKey == "EXT_PROFILE_ENABLE").ParamValue == "1" != ch.needGR)
                        {
                            m.ParamList.Remove(m.ParamList.Find(p => p.ParamKey == "EXT_PROFILE_ENABLE"));
                            m.ParamList.Add(new cParameter { ParamKey = "EXT_PROFILE_ENABLE", ParamValue = ch.needGR ? "1" : "0" });
                            m.Operation = ClientAPI.Operation.Update;
                        }
                        // The profile depth is compared as text, the same way as the autoread
                        // depth.
                        if (!m.ParamList.Exists(p => p.ParamKey == "EXT_PROFILE_DEEP") || m.ParamList.Find(p => p.ParamKey == "EXT_PROFILE_DEEP").ParamValue != ch.deepGR.ToString())
                        {
                            m.ParamList.Remove(m.ParamList.Find(p => p.ParamKey == "EXT_PROFILE_DEEP"));
                            m.ParamList.Add(new cParameter { ParamKey = "EXT_PROFILE_DEEP", ParamValue = ch.deepGR.ToString() });
                            m.Operation = ClientAPI.Operation.Update;
                        }
                        // The journal enable flag and depth follow needSOB and deepSOB.
                        if (!m.ParamList.Exists(p => p.ParamKey == "EXT_JOURNAL_ENABLE") || m.ParamList.Find(p => p.ParamKey == "EXT_JOURNAL_ENABLE").ParamValue == "1" != ch.needSOB)
                        {
                            m.ParamList.Remove(m.ParamList.Find(p => p.ParamKey == "EXT_JOURNAL_ENABLE"));
                            m.ParamList.Add(new cParameter { ParamKey = "EXT_JOURNAL_ENABLE", ParamValue = ch.needSOB ? "1" : "0" });
                            m.Operation = ClientAPI.Operation.Update;
                        }
                        // The journal depth is compared as text against deepSOB.
                        if (!m.ParamList.Exists(p => p.ParamKey == "EXT_JOURNAL_DEEP") || m.ParamList.Find(p => p.ParamKey == "EXT_JOURNAL_DEEP").ParamValue != ch.deepSOB.ToString())
                        {
                            m.ParamList.Remove(m.ParamList.Find(p => p.ParamKey == "EXT_JOURNAL_DEEP"));
                            m.ParamList.Add(new cParameter { ParamKey = "EXT_JOURNAL_DEEP", ParamValue = ch.deepSOB.ToString() });
                            m.Operation = ClientAPI.Operation.Update;
                        }
                        // EXT_MULTIM_ENABLE follows needParam. No depth is sent for it.
                        if (!m.ParamList.Exists(p => p.ParamKey == "EXT_MULTIM_ENABLE") || m.ParamList.Find(p => p.ParamKey == "EXT_MULTIM_ENABLE").ParamValue == "1" != ch.needParam)
                        {
                            m.ParamList.Remove(m.ParamList.Find(p => p.ParamKey == "EXT_MULTIM_ENABLE"));
                            m.ParamList.Add(new cParameter { ParamKey = "EXT_MULTIM_ENABLE", ParamValue = ch.needParam ? "1" : "0" });
                            m.Operation = ClientAPI.Operation.Update;
                        }

                    }
                }
                // Selects every meter whose Operation is not NoOperation. This also includes
                // meters whose Operation was already set when the list came from the client.
                var changed = mList.FindAll(meter => meter.Operation != ClientAPI.Operation.NoOperation);

                // With no changes nothing is sent, and the session stays logged in.
                if (changed.Count == 0) return true;

                // A reply other than success throws with the client's error text, and the method
                // returns false.
                if (client.ExecMeters(changed) != ResponseType.RequestCompletedSuccessfully)
                    throw new Exception(client.ErrMessage);
                
                // Logs out after a successful send, before the log line is written.
                client.Logout();
                WWErrors.ToConsole("Sending meters parameters to DC");
                
                return true;
            }
            catch (Exception ex)
            {
                WWErrors.ToConsole("Error while sending meters parameters to DC: {0}", ex.Message);
                return false;
            }

        }


        /// <summary>
        /// Returns the concentrator clock. Any client error is rethrown as the exception built by
        /// WWErrors.CatchException.
        /// </summary>
        public override DateTime GetTime()
        {
            try
            {
                // The time comes straight from the client, with no conversion here.
                return client.GetDcTime();
            }
            catch (Exception ex)
            {
                // The thrown exception carries the caption and the read-time error text.
                throw WWErrors.CatchException(ex, true, true, Capt + ": " + Properties.CommonResource.cReadDateTimeError);
            }
        }

        /// <summary>
        /// Sends the new time. Any reply other than success becomes an exception named after the
        /// response value.
        /// </summary>
        public override void SetTime(DateTime newTime)
        {
            try
            {
                var ret = client.SetDcTime(newTime);
                // Turning the response into an exception sends failures through the same
                // CatchException path as client exceptions.
                if (ret != ResponseType.RequestCompletedSuccessfully)
                    throw new Exception(ret.ToString());
            }
            catch (Exception ex)
            {
                throw WWErrors.CatchException(ex, true, true, Capt + Properties.CommonResource.cSyncTimeError + ex.Message);
            }
        }


        /// <summary>
        /// Tests one bit of the channel's drMeter for dr values 1 to 4 (bits 0x01 to 0x08). Any
        /// other dr returns true. For example, drMeter 5 gives true for dr 1 and 3 and false for dr
        /// 2 and 4.
        /// </summary>
        static bool needDr(ClientAPI.Channel ch, int dr)
        {
            // A channel whose drmeter was stored as 0 was turned into 15 by loadChannels, so it
            // passes every test.
            if (dr == 1 && (ch.drMeter & 0x01) == 0) return false;
            if (dr == 2 && (ch.drMeter & 0x02) == 0) return false;
            if (dr == 3 && (ch.drMeter & 0x04) == 0) return false;
            if (dr == 4 && (ch.drMeter & 0x08) == 0) return false;
            return true;
        }

        /// <summary>
        /// Writes autoread tariff values. It tries one bulk request for all meters first, then
        /// reads per meter for channels the bulk pass could not cover, or for all channels when the
        /// bulk pass was not used.
        /// </summary>
        public override void LoadArchiveData()
        {
            try
            {
                bool needProcess = false;
                // Leaves early when no channel has autoread enabled, so no request is made.
                foreach (var ch in client.Channels)
                    if (ch.needAU)
                    {
                        needProcess = true;
                        break;
                    }
                if (!needProcess) return;

                bool allOk = false;
                // Clears the reread and last-point marks left by earlier runs, so only marks set
                // in this run count.
                unsetReread();
                unsetLastDCU();

                // The bulk request needs a concentrator version of at least 2.3.31, a non-negative
                // depth and no restriction to chosen meters.
                if (CanAllAutoread && DeepForAll >= 0 && !isManualReq) //for all meters in one day range
                {
                    string strDays;
                    // Only the language codes "uk" and "ru" get their own text. Every other code
                    // gets English.
                    if (Config.Instance.activeLanguage == "uk") strDays = "(по всіх лічільниках, глибина={0} дні)";
                    else if (Config.Instance.activeLanguage == "ru") strDays = "(по всех счетчиках, глубина={0} дня)";
                    else strDays = "(for all meters, deep={0} days)";

                    WWErrors.ToConsole(Properties.CommonResource.logCalcAutoread.TrimEnd(new char[] { '*' }) + " " + string.Format(strDays, DeepForAll));
                    // One request returns readings for all meters over DeepForAll days. The loop
                    // expects rows of the same serial to come one after another.
                    var data = client.GetAllMetersReadings(DeepForAll);
                    if (data != null)
                    {
                        // serial, cur, lastDate and badMeter describe the meter of the current run
                        // of rows. They change only when a row carries a new serial.
                        int serial = 0;
                        ClientAPI.Channel cur = null;
                        DateTime lastDate = DateTime.MinValue;
                        bool badMeter = false;
                        List<string> strlist = new List<string>();

                        // Rows are turned into AddToData calls and collected into one batch, which
                        // runs after the loop.
                        foreach (var pr in data)
                        {
                            // Rows are skipped only while they belong to the meter just marked
                            // bad. A new serial is always checked again.
                            if (!badMeter || serial != pr.serial)
                            {
                                if (serial != pr.serial)
                                {
                                    // Searches for the channel by comparing pr.serial with the
                                    // channel's ulong serial cast to int.
                                    int i = -1;
                                    for (int j = 0; j < client.Channels.Count; j++)
                                    {
                                        cur = client.Channels[j];
                                        if ((int)cur.serial == pr.serial)
                                        {
                                            i = j;
                                            break;
                                        }
                                    }
                                    // Rows for a meter with no channel are dropped. serial is not
                                    // updated, so the next row for that meter is searched again.
                                    if (i < 0)  // the data found, but is no current meter
                                        continue;

                                    serial = (int)cur.serial;
                                    // The last autoread time in the database for this meter and
                                    // port. Only rows later than it are written.
                                    lastDate = MeterDevice.GetLastDataAutoread(cur.idSlaveMeter, PortID);
                                    // A gap longer than the bulk depth cannot be closed by this
                                    // data, so the meter is sent to per-meter reading. For
                                    // example, with depth 3, a last date 2 days ago stays in bulk,
                                    // while one 5 days ago is marked for reread.
                                    if ((DateTime.Today - lastDate.Date).TotalDays > DeepForAll)  
                                    {
                                        badMeter = true;
                                        cur.needReread = true; // stop using of call_get_all and start manual asking
                                        client.Channels[i] = cur;
                                        continue;
                                    }
                                    else
                                        badMeter = false;
                                }

                                // Strict "later than" keeps the row already stored at lastDate
                                // from being inserted again.
                                if (pr.dt > lastDate)
                                {
                                    // Each non-null, non-NaN value becomes one AddToData call. The
                                    // four calls differ only in the index after the fixed 8: 0 for
                                    // tall, and 1, 2, 3 for t1, t2, t3.
                                    if (pr.tall != null && !double.IsNaN((double)pr.tall))
                                    {
                                        strlist.Add(MainVar.MakeExecSQL("AddToData", string.Format("{0},'{1}',{2},1,1,{3},8,0,255,100,0", cur.idSlaveFider, pr.dt.ToString(MainVar.cDTime), pr.tall, pr.dr)));
                                        // Marks the channel, so SetLastDCU records that this point
                                        // delivered data for the meter.
                                        cur.setLastDCU = true;
                                    }
                                    if (pr.t1 != null && !double.IsNaN((double)pr.t1))
                                    {
                                        strlist.Add(MainVar.MakeExecSQL("AddToData", string.Format("{0},'{1}',{2},1,1,{3},8,1,255,100,0", cur.idSlaveFider, pr.dt.ToString(MainVar.cDTime), pr.t1, pr.dr)));
                                        cur.setLastDCU = true;
                                    }
                                    if (pr.t2 != null && !double.IsNaN((double)pr.t2))
                                    {
                                        strlist.Add(MainVar.MakeExecSQL("AddToData", string.Format("{0},'{1}',{2},1,1,{3},8,2,255,100,0", cur.idSlaveFider, pr.dt.ToString(MainVar.cDTime), pr.t2, pr.dr)));
                                        cur.setLastDCU = true;
                                    }
                                    if (pr.t3 != null && !double.IsNaN((double)pr.t3))
                                    {
                                        strlist.Add(MainVar.MakeExecSQL("AddToData", string.Format("{0},'{1}',{2},1,1,{3},8,3,255,100,0", cur.idSlaveFider, pr.dt.ToString(MainVar.cDTime), pr.t3, pr.dr)));
                                        cur.setLastDCU = true;
                                    }
                                }
                            }
                        }

                        // The batch is handed over through queryResult and run by ExecSqls. Only
                        // when rows were written does it set GetAuOK and record the last point.
                        if (strlist.Count > 0)
                        {
                            queryResult = strlist.ToArray();
                            // ExecSqls runs whatever queryResult holds at that moment, so
                            // queryResult must be set just before it.
                            ExecSqls();
                            GetAuOK = true;
                            SetLastDCU();
                        }
                        // A non-null bulk reply counts as done even with no rows. After it only
                        // channels marked needReread are read one by one.
                        allOk = true;
                    }
                    else
                    {
                        // A null bulk reply ends the method without any per-meter fallback in this
                        // run.
                        WWErrors.ToConsole(Properties.CommonResource.cNoData);
                        return;
                    }
                }

                // Second pass, per meter. It covers every autoread channel when the bulk branch
                // did not run, and otherwise only the marked ones.
                foreach (var ch in client.Channels)
                {   
                    if (ch.needAU)
                    {
                        // This condition keeps meters already served by the bulk reply from being
                        // requested twice.
                        if (!allOk || ch.needReread)
                        {
                            try
                            {
                                DateTime dtLast = MeterDevice.GetLastDataAutoread(ch.idSlaveMeter, PortID);
                                // Past startDate, the last stored time is moved forward by one
                                // second, so its row is not fetched again. For example, 10:30:00
                                // becomes 10:30:01.
                                if (dtLast > startDate) dtLast = dtLast.AddSeconds(1);
                                // If data for today is already stored, the meter is skipped unless
                                // current-day reading is enabled.
                                if (dtLast >= DateTime.Today && !ch.needCurDay) continue;
                                WWErrors.ToConsole("SN-{0} : {1} {2}", ch.serial, Properties.CommonResource.logLoadArchiveDataFromDate.TrimEnd(new char[] { '*' }), dtLast.ToString(MainVar.cDTime));

                                List<string> strlist = new List<string>();
                                // Asks from the last stored time to five minutes past now, with dr
                                // 0.
                                var req = new ClientAPI.cApiGetData() { mSerial = ch.serial, ln = ch.ln, mType = ch.type, dtStart = dtLast, dtEnd = DateTime.Now.AddMinutes(5), dr = 0 };
                                client.ErrMessage = "";
                                var res = client.GetAutoreadList(req);
                                // A null reply skips the meter without a retry or reconnect,
                                // unlike the quality and event loaders.
                                if (res == null) continue;
                                // Any reply clears the reconnect counter shared with the other
                                // loaders.
                                ReconnectCnt = 0;

                                foreach (var pr in res)
                                {
                                    if (pr.tall != null && !double.IsNaN((double)pr.tall))
                                    {
                                        // Same call as in the bulk path, except the reply's rcode
                                        // takes the place of the fixed 100.
                                        strlist.Add(MainVar.MakeExecSQL("AddToData", string.Format("{0},'{1}',{2},1,1,{3},8,0,255,{4},0", ch.idSlaveFider, pr.dt.ToString(MainVar.cDTime), pr.tall, pr.dr, pr.rcode)));
                                        ch.setLastDCU = true;
                                    }
                                    if (pr.t1 != null && !double.IsNaN((double)pr.t1))
                                    {
                                        strlist.Add(MainVar.MakeExecSQL("AddToData", string.Format("{0},'{1}',{2},1,1,{3},8,1,255,{4},0", ch.idSlaveFider, pr.dt.ToString(MainVar.cDTime), pr.t1, pr.dr, pr.rcode)));
                                        ch.setLastDCU = true;
                                    }
                                    if (pr.t2 != null && !double.IsNaN((double)pr.t2))
                                    {
                                        strlist.Add(MainVar.MakeExecSQL("AddToData", string.Format("{0},'{1}',{2},1,1,{3},8,2,255,{4},0", ch.idSlaveFider, pr.dt.ToString(MainVar.cDTime), pr.t2, pr.dr, pr.rcode)));
                                        ch.setLastDCU = true;
                                    }
                                    if (pr.t3 != null && !double.IsNaN((double)pr.t3))
                                    {
                                        strlist.Add(MainVar.MakeExecSQL("AddToData", string.Format("{0},'{1}',{2},1,1,{3},8,3,255,{4},0", ch.idSlaveFider, pr.dt.ToString(MainVar.cDTime), pr.t3, pr.dr, pr.rcode)));
                                        ch.setLastDCU = true;
                                    }
                                }

                                // Each meter's rows are written as their own batch, so an error on
                                // a later meter does not undo earlier ones.
                                if (strlist.Count > 0)
                                {
                                    queryResult = strlist.ToArray();
                                    ExecSqls();
                                    GetAuOK = true;
                                    SetLastDCU();
                                }


                            }
                            catch (Exception ex)
                            {
                                // A per-meter failure is logged with the serial, and the loop goes
                                // on to the next channel.
                                WWErrors.ToConsole(Properties.CommonResource.logErrDataParse.Trim() + " (" + ch.serial.ToString() + ") :" + ex.Message);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors outside the per-meter try are wrapped with the caption and rethrown to
                // the caller.
                string msg = Capt + Properties.CommonResource.cReadArchiveError;
                throw WWErrors.CatchException(ex, true, true, msg);
            }
        }


        /// <summary>
        /// Writes profile values with the same two-pass pattern as LoadArchiveData. It differs in a
        /// few ways: it does not record the last point, current-day channels always go to per-meter
        /// reading, and each per-meter reply first passes through checkGNPeriod.
        /// </summary>
        public override void LoadProfileData()
        {
            try
            {
                // Leaves early when no channel has profile reading enabled.
                bool needProcess = false;
                foreach (var ch in client.Channels)
                    if (ch.needGR)
                    {
                        needProcess = true;
                        break;
                    }
                if (!needProcess) return;

                bool allOk = false;
                // Only the reread marks are cleared. The last-point marks are not used by this
                // loader.
                unsetReread();

                // Uses the profile, event and quality version flag instead of the autoread flag.
                if (CanAllProfileEvQu && DeepForAll >= 0 && !isManualReq) //for all meters in one day range
                {
                    string strDays;
                    if (Config.Instance.activeLanguage == "uk") strDays = "(по всіх лічільниках, глибина={0} дні)";
                    else if (Config.Instance.activeLanguage == "ru") strDays = "(по всех счетчиках, глубина={0} дня)";
                    else strDays = "(for all meters, deep={0} days)";

                    WWErrors.ToConsole(Properties.CommonResource.lblReadProfile.TrimEnd(new char[] { '*' }) + " " + string.Format(strDays, DeepForAll));
                    var data = client.GetAllMeterProfiles(DeepForAll);

                    if (data != null)
                    {
                        int serial = 0;
                        ClientAPI.Channel cur = null;
                        DateTime lastDate = DateTime.MinValue;
                        bool badMeter = false;
                        List<string> strlist = new List<string>();

                        foreach (var pr in data)
                        {
                            if (!badMeter || serial != pr.serial)
                            {
                                if (serial != pr.serial)
                                {
                                    int i = -1;
                                    for (int j = 0; j < client.Channels.Count; j++)
                                    {
                                        cur = client.Channels[j];
                                        if ((int)cur.serial == pr.serial)
                                        {
                                            i = j;
                                            break;
                                        }
                                    }
                                    if (i < 0)  // the data found, but is no current meter
                                        continue;

                                    serial = (int)cur.serial;
                                    lastDate = MeterDevice.GetLastPointProfil(cur.idSlaveMeter, PortID);
                                    // A channel with current-day reading is always moved to
                                    // per-meter reading, because the bulk reply covers whole days
                                    // only. A channel with a gap longer than the depth is moved
                                    // too.
                                    if (cur.needCurDay || (DateTime.Today - lastDate.Date).TotalDays > DeepForAll) // skip bad meters! get point per meter
                                    {
                                        badMeter = true;
                                        cur.needReread = true; // stop using of call_get_all and start manual asking
                                        client.Channels[i] = cur; 
                                        continue;
                                    }
                                    else
                                        badMeter = false;
                                }

                                if (pr.dt > lastDate)
                                {
                                    // Each row can add two calls, using 29 for val and 30 for
                                    // valp. In this bulk path a NaN is written as SQL null rather
                                    // than skipped.
                                    if (pr.val != null)
                                        strlist.Add(MainVar.MakeExecSQL("AddToData", string.Format("{0},'{1}',{2},1,1,{3},29,{4},255,{5},{6}", cur.idSlaveFider, pr.dt.ToString(MainVar.cDTime), double.IsNaN((double)pr.val) ? "null" : pr.val.ToString(), pr.dr, pr.h25, pr.rcode, pr.ind)));
                                    if (pr.valp != null)
                                        strlist.Add(MainVar.MakeExecSQL("AddToData", string.Format("{0},'{1}',{2},1,1,{3},30,{4},255,{5},{6}", cur.idSlaveFider, pr.dt.ToString(MainVar.cDTime), double.IsNaN((double)pr.valp) ? "null" : pr.valp.ToString(), pr.dr, pr.h25, pr.rcode, pr.ind)));
                                }
                            }
                        }

                        if (strlist.Count > 0)
                        {
                            queryResult = strlist.ToArray();
                            ExecSqls();
                            // GetGrOK is set only when at least one row was queued.
                            GetGrOK = true;
                        }
                        // As in the autoread loader, a non-null reply limits the second pass to
                        // the marked channels.
                        allOk = true;
                    }
                    else
                    {
                        WWErrors.ToConsole(Properties.CommonResource.cNoData);
                        return;
                    }
                }

                foreach (var ch in client.Channels)
                {
                    if (ch.needGR)
                    {
                        // The per-meter pass reads every profile channel when the bulk branch did
                        // not run, and otherwise only the marked ones.
                        if (!allOk || ch.needReread)
                        {
                            try
                            {
                                // Uses GetLastPointProfilV2 here, and the time is not moved
                                // forward by a second as it is for autoread.
                                DateTime dtLast = MeterDevice.GetLastPointProfilV2(ch.idSlaveMeter, PortID);
                                // If profile data for today is already stored, the meter is
                                // skipped unless current-day reading is enabled.
                                if (dtLast >= DateTime.Today && !ch.needCurDay) continue;
                                WWErrors.ToConsole("SN-{0} : {1} {2}", ch.serial, Properties.CommonResource.logLoadProfileDataFromDate.TrimEnd(new char[] { '*' }), dtLast.ToString(MainVar.cDTime));

                                List<string> strlist = new List<string>();
                                var req = new ClientAPI.cApiGetData() { mSerial = ch.serial, ln = ch.ln, mType = ch.type, dtStart = dtLast, dtEnd = DateTime.Now.AddMinutes(5), dr = 0 };
                                client.ErrMessage = "";
                                var res = client.GetProfileList(req);
                                if (res == null) continue;
                                ReconnectCnt = 0;

                                // Starts at -1, so checkGNPeriod checks the first row. After that
                                // it holds the fider id, and later rows return at once.
                                int curFiderId = -1;
                                foreach (var pr in res)
                                {
                                    // Runs before any row is queued, so a changed period is stored
                                    // in t_schet before these values are written.
                                    checkGNPeriod(ch.idSlaveFider, ch.idSlaveMeter, pr.interval, ch.serial, ref curFiderId); // check is GN period different before write data

                                    // Unlike the bulk path, NaN values are skipped here rather
                                    // than written as null.
                                    if (pr.val != null && !double.IsNaN((double)pr.val))
                                        strlist.Add(MainVar.MakeExecSQL("AddToData", string.Format("{0},'{1}',{2},1,1,{3},29,{4},255,{5},{6}", ch.idSlaveFider, pr.dt.ToString(MainVar.cDTime), pr.val, pr.dr, pr.h25, pr.rcode, pr.ind)));
                                    if (pr.valp != null && !double.IsNaN((double)pr.valp))
                                        strlist.Add(MainVar.MakeExecSQL("AddToData", string.Format("{0},'{1}',{2},1,1,{3},30,{4},255,{5},{6}", ch.idSlaveFider, pr.dt.ToString(MainVar.cDTime), pr.valp, pr.dr, pr.h25, pr.rcode, pr.ind)));
                                }

                                if (strlist.Count > 0)
                                {
                                    queryResult = strlist.ToArray();
                                    ExecSqls();
                                    GetGrOK = true;
                                }


                            }
                            catch (Exception ex)
                            {
                                WWErrors.ToConsole(Properties.CommonResource.logErrDataParse.Trim() + " (" + ch.serial.ToString() + ") :" + ex.Message);
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string msg = Capt + Properties.CommonResource.cReadProfileError;
                throw WWErrors.CatchException(ex, true, true, msg);
            }

        }

        /// <summary>
        /// Checking device GN period with received profile Interval value
        /// </summary>
        /// <param name="fiderId"></param>
        /// <param name="meterId"></param>
        /// <param name="dataInterval"></param>
        /// <param name="sn"></param>
        /// <param name="curFiderId"></param>
        private void checkGNPeriod(int fiderId, int meterId, short dataInterval, ulong sn, ref int curFiderId)
        {
            // If fider alredy checked or fider record not exists - exit
            if (fiderId == curFiderId)
                return;

            // Acts only for a fider that has no d_gr rows yet, meaning before its first profile is
            // stored. Every path ends with curFiderId set, so the check runs once per meter in
            // each reply, and any database error is ignored.
            try
            {
                // Returns 1 when any profile row exists for the fider, otherwise 0.
                object oCnt = SQLQuery.SelectScalar($@"SELECT count(*){MainVar.OraDual} WHERE exists (select 1 from d_gr where idfiders={fiderId})", DBToolKit.sqlConn);
                int cnt;
                if (oCnt != null && int.TryParse(oCnt.ToString(), out cnt))
                {
                    // Existing data means the period is already set, so nothing is compared.
                    if (cnt > 0)  // Data exists, check already done
                    {
                        curFiderId = fiderId;
                        return;
                    }
                    else if (cnt == 0)  // Data exists no, try insert data
                    {
                        // Reads the interval value configured for the meter through its idgrcom.
                        object oDataInterval = SQLQuery.SelectScalar($@"select s.value from t_schet m,sp_grcom s where m.idschet={meterId} and s.idgrcom=m.idgrcom", DBToolKit.sqlConn);
                        short dataIntervalInDb;
                        // Changes the meter only when the stored value parses and differs from the
                        // received interval. For example, a stored 30 against a received 15 points
                        // the meter at the sp_grcom row whose value is 15.
                        if (oDataInterval != null && short.TryParse(oDataInterval.ToString(), out dataIntervalInDb) && dataIntervalInDb != dataInterval)
                        {
                            // The new idgrcom is put straight into the update text.
                            object newIdGrcom = SQLQuery.SelectScalar($"select idgrcom from sp_grcom where value={dataInterval}", DBToolKit.sqlConn);
                            SQLQuery.ExecNonQuery(DBToolKit.sqlConn, $@"update t_schet set idgrcom={newIdGrcom} where idschet={meterId}");
                            WWErrors.ToConsole($@"Увага! Змінено період ГН для лічильника SN-{sn} з {dataIntervalInDb} на {dataInterval} (згідно отриманому ГН)");
                            // Marks the fider as checked after the change, so the remaining rows
                            // do not repeat the update.
                            curFiderId = fiderId;
                            return;
                        }
                    }
                }
            }
            catch { }
            // Reached after a matching period, an unparsable count or a swallowed error. Each one
            // marks the fider as done.
            curFiderId = fiderId;
        }


        /// <summary>
        /// Writes energy parameters through AddToQuality calls, one per key and value. It first
        /// tries a bulk request with the quality flag false, then reads per meter with a reconnect
        /// loop for lost sessions.
        /// </summary>
        public override void LoadEnergyParam()
        {
            try
            {
                bool needProcess = false;
                foreach (var ch in client.Channels)
                    if (ch.needParam)
                    {
                        needProcess = true;
                        break;
                    }
                if (!needProcess) return;

                bool allOk = false;
                // The last-point marks are not used here. Only the reread marks are reset.
                unsetReread();

                // This and the other non-autoread loaders share the CanAllProfileEvQu version
                // flag.
                if (CanAllProfileEvQu && DeepForAll >= 0 && !isManualReq) //for all meters in one day range
                {
                    string strDays;
                    if (Config.Instance.activeLanguage == "uk") strDays = "(по всіх лічільниках, глибина={0} дні)";
                    else if (Config.Instance.activeLanguage == "ru") strDays = "(по всех счетчиках, глубина={0} дня)";
                    else strDays = "(for all meters, deep={0} days)";

                    WWErrors.ToConsole(Properties.CommonResource.cQualityRequest.TrimEnd(new char[] { '*' })+ " " + string.Format(strDays, DeepForAll));
                    // The false argument selects this kind of data. LoadQualityParams makes the
                    // same call with true.
                    var data = client.GetAllMeterQualityParams(DeepForAll, false);

                    if (data != null)
                    {
                        int serial = 0;
                        ClientAPI.Channel cur = null;
                        DateTime lastDate = DateTime.MinValue;
                        bool badMeter = false;
                        List<string> strlist = new List<string>();

                        foreach (var pr in data)
                        {
                            if (!badMeter || serial != pr.serial)
                            {
                                if (serial != pr.serial)
                                {
                                    int i = -1;
                                    for (int j = 0; j < client.Channels.Count; j++)
                                    {
                                        cur = client.Channels[j];
                                        if ((int)cur.serial == pr.serial)
                                        {
                                            i = j;
                                            break;
                                        }
                                    }
                                    if (i < 0)  // the data found, but is no current meter
                                        continue;

                                    serial = (int)cur.serial;
                                    // Kind 0 in the last-date lookup matches the false flag of the
                                    // request.
                                    lastDate = MeterDevice.GetLastDataQualityParam(cur.idSlaveMeter, PortID, 0);
                                    // A last time other than midnight moves forward one second.
                                    // For example, 10:30 becomes 10:30:01 and the 10:30 row is
                                    // left out, while 00:00 stays and is compared as it is.
                                    if (lastDate.Hour > 0 || lastDate.Minute > 0) // if not 00:00 today - data for epmty time - need next data request, but not all meters, because 1/2 hour already full
                                        lastDate = lastDate.AddSeconds(1);
                                    var diff = DateTime.Today - lastDate.Date;
                                    // The gap is measured in whole days from the adjusted date. A
                                    // gap longer than the depth sends the meter to per-meter
                                    // reading.
                                    if (diff.TotalDays > DeepForAll) 
                                    {
                                        badMeter = true;
                                        cur.needReread = true; // stop using of call_get_all and start manual asking
                                        client.Channels[i] = cur;
                                        continue;
                                    }
                                    else
                                        badMeter = false;
                                }

                                // Rows without a list are skipped. Each list entry becomes one
                                // call with the fider, time, key and value.
                                if (pr.dt > lastDate && pr.qList != null)
                                    foreach (var item in pr.qList)
                                        strlist.Add(MainVar.MakeExecSQL("AddToQuality", cur.idSlaveFider + ",'" + pr.dt.ToString(MainVar.cDTime) + "'," + item.Key + "," + item.Value));
                            }
                        }

                        if (strlist.Count > 0)
                        {
                            queryResult = strlist.ToArray();
                            ExecSqls();
                        }
                        // A non-null bulk reply counts as done, even when no row was newer than
                        // the stored data.
                        allOk = true;
                    }
                    else
                    {
                        WWErrors.ToConsole(Properties.CommonResource.cNoData);
                        return;
                    }
                }

                // Second pass, per meter, for energy parameters.
                foreach (var ch in client.Channels)
                {   
                    if (ch.needParam)
                    {
                        if (!allOk || ch.needReread) // not load al ready loaded
                        {
                            try
                            {
                                // The same kind 0 last date and one-second rule as in the bulk
                                // path.
                                DateTime dtLast = MeterDevice.GetLastDataQualityParam(ch.idSlaveMeter, PortID, 0);
                                if (dtLast.Hour > 0 || dtLast.Minute > 0) // if not 00:00 today - data for epmty time - need next data request
                                    dtLast = dtLast.AddSeconds(1);
                                // The meter is skipped when today is already covered and
                                // current-day reading is off.
                                if (dtLast >= DateTime.Today && !ch.needCurDay) continue;
                                WWErrors.ToConsole("SN-{0} : {1} {2}", ch.serial, Properties.CommonResource.logLoadEnergyParam.TrimEnd(new char[] { '*' }), dtLast.ToString(MainVar.cDTime));

                                // The request runs from the adjusted last time to five minutes
                                // past now.
                                var req = new ClientAPI.cApiGetData() { mSerial = ch.serial, ln = ch.ln, mType = ch.type, dtStart = dtLast, dtEnd = DateTime.Now.AddMinutes(5), dr = 2 }; //dr==2 = 1/2 hour
                                List<ClientAPI.cQualityParams> res;
                                // Loops until data arrives. A missing meter or fider stops with
                                // res null. A lost session reconnects and asks again. Any other
                                // error throws into the per-meter catch.
                                while (true) // multi request on inner error
                                {
                                    client.ErrMessage = "";
                                    res = client.GetQualityParamsList(req, false);
                                    // A non-null reply, even an empty one, ends the loop.
                                    if (res != null) break;
                                    else if (client.ErrMessage == "MeterNotFound" || client.ErrMessage == "FiderNotFound")
                                    {
                                        WWErrors.ToConsole(Properties.CommonResource.cError + ": " + string.Format(Properties.CommonResource.errMeterNotFaund, ch.serial));
                                        break;
                                    }
                                    else if (client.ErrMessage == "LostConnection" || !client.IsConnected()) // reconnect Welbero session
                                    {
                                        // ReconnectCnt is reset only by a reply, so the Repeat
                                        // limit applies to consecutive reconnects across all
                                        // meters in the run.
                                        if (ReconnectCnt >= Repeat) // reconnect tries error on repeat
                                        {
                                            WWErrors.ToConsole(Properties.CommonResource.cError + ": " + Properties.CommonResource.logConnectLost);
                                            // This return leaves the whole method, so the
                                            // remaining channels are not read in this run.
                                            return;
                                        }
                                        WWErrors.ToConsole(Properties.CommonResource.logReconectTry);
                                        // Reconnects with the address and port read in the
                                        // constructor, then repeats the same request.
                                        bool reokres = client.Connect(IPAddr, IPPort);
                                        ReconnectCnt++;
                                        if (!reokres)
                                        {
                                            WWErrors.ToConsole(Properties.CommonResource.cError + ": " + Properties.CommonResource.logConnectLost);
                                            return;
                                        }
                                        else
                                            WWErrors.ToConsole(Properties.CommonResource.logReconectSuccess);
                                    }
                                    else
                                        throw new Exception(client.ErrMessage);
                                }
                                // Reached after a not-found reply. The meter is skipped and the
                                // loop goes on to the next channel.
                                if (res == null) continue;
                                ReconnectCnt = 0;
                                
                                // An empty reply writes nothing, and the meter's last date is left
                                // as it was.
                                if (res.Count == 0) continue;

                                List<string> strlist = new List<string>();
                                // qList is not null-checked here. A null list throws into the
                                // per-meter catch, and that meter's rows are dropped.
                                foreach (var pr in res)
                                    foreach (var item in pr.qList)
                                        strlist.Add(MainVar.MakeExecSQL("AddToQuality", ch.idSlaveFider + ",'" + pr.dt.ToString(MainVar.cDTime) + "'," + item.Key + "," + item.Value));

                                if (strlist.Count > 0)
                                {
                                    queryResult = strlist.ToArray();
                                    ExecSqls();
                                }


                            }
                            catch (Exception ex)
                            {
                                WWErrors.ToConsole(Properties.CommonResource.logErrDataParse.Trim() + " (" + ch.serial.ToString() + ") :" + ex.Message);
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string msg = Capt + Properties.CommonResource.logLoadEnergyParamError;
                throw WWErrors.CatchException(ex, true, true, msg);
            }
        }

        /// <summary>
        /// Same flow as LoadEnergyParam, but for the needGrParam channels. It uses quality flag
        /// true in the requests and kind 2 when looking up the last stored time.
        /// </summary>
        public override void LoadQualityParams()
        {
            try
            {
                bool needProcess = false;
                foreach (var ch in client.Channels)
                    if (ch.needGrParam)
                    {
                        needProcess = true;
                        break;
                    }
                if (!needProcess) return;

                bool allOk = false;
                // Only the reread marks are cleared here.
                unsetReread();

                // Bulk reading needs the same version flag, depth check and unrestricted channel
                // list as the other loaders.
                if (CanAllProfileEvQu && DeepForAll >= 0 && !isManualReq) //for all meters in one day range
                {
                    string strDays;
                    if (Config.Instance.activeLanguage == "uk") strDays = "(по всіх лічільниках, глибина={0} дні)";
                    else if (Config.Instance.activeLanguage == "ru") strDays = "(по всех счетчиках, глубина={0} дня)";
                    else strDays = "(for all meters, deep={0} days)";

                    WWErrors.ToConsole(MainVar.ToLang(Config.Instance.activeLanguage,
                        "Запит графіка параметрів якості (середніх значень) з",
                        "Request a graph of quality parameters (average values) from",
                        "Запрос графика параметров качества (средних значений) с") + " " + string.Format(strDays, DeepForAll));

                    // Same bulk call as the energy loader, with the flag set to true.
                    var data = client.GetAllMeterQualityParams(DeepForAll, true);

                    if (data != null)
                    {
                        int serial = 0;
                        ClientAPI.Channel cur = null;
                        DateTime lastDate = DateTime.MinValue;
                        bool badMeter = false;
                        List<string> strlist = new List<string>();

                        foreach (var pr in data)
                        {
                            if (!badMeter || serial != pr.serial)
                            {
                                if (serial != pr.serial)
                                {
                                    int i = -1;
                                    for (int j = 0; j < client.Channels.Count; j++)
                                    {
                                        cur = client.Channels[j];
                                        if ((int)cur.serial == pr.serial)
                                        {
                                            i = j;
                                            break;
                                        }
                                    }
                                    if (i < 0)  // the data found, but is no current meter
                                        continue;

                                    serial = (int)cur.serial;
                                    // Kind 2 in the last-date lookup matches the true request
                                    // flag, and keeps these rows apart from the kind 0 energy
                                    // data.
                                    lastDate = MeterDevice.GetLastDataQualityParam(cur.idSlaveMeter, PortID, 2);
                                    if (lastDate.Hour > 0 || lastDate.Minute > 0) // if not 00:00 today - data for epmty time - need next data request, but not all meters, because 1/2 hour already full
                                        lastDate = lastDate.AddSeconds(1);
                                    var diff = DateTime.Today - lastDate.Date;
                                    if (diff.TotalDays > DeepForAll)  // skip bad meters! get point per meter
                                    {
                                        badMeter = true;
                                        cur.needReread = true; // stop using of call_get_all and start manual asking
                                        client.Channels[i] = cur;
                                        continue;
                                    }
                                    else
                                        badMeter = false;
                                }

                                if (pr.dt > lastDate && pr.qList != null)
                                    foreach (var item in pr.qList)
                                        strlist.Add(MainVar.MakeExecSQL("AddToQuality", cur.idSlaveFider + ",'" + pr.dt.ToString(MainVar.cDTime) + "'," + item.Key + "," + item.Value));
                            }
                        }

                        if (strlist.Count > 0)
                        {
                            queryResult = strlist.ToArray();
                            ExecSqls();
                        }
                        allOk = true;
                    }
                    else
                    {
                        WWErrors.ToConsole(Properties.CommonResource.cNoData);
                        return;
                    }
                }

                foreach (var ch in client.Channels)
                {
                    if (ch.needGrParam)
                    {
                        if (!allOk || ch.needReread) // not load al ready loaded
                        {
                            try
                            {
                                // The per-meter path uses the same kind 2 last date and the same
                                // one-second rule as the bulk path.
                                DateTime dtLast = MeterDevice.GetLastDataQualityParam(ch.idSlaveMeter, PortID, 2);
                                if (dtLast.Hour > 0 || dtLast.Minute > 0) // if not 00:00 today - data for epmty time - need next data request
                                    dtLast = dtLast.AddSeconds(1);
                                if (dtLast >= DateTime.Today && !ch.needCurDay) continue;

                                WWErrors.ToConsole("SN-{0} : {1} {2}", ch.serial, MainVar.ToLang(Config.Instance.activeLanguage, 
                                    "Запит графіка параметрів якості (середніх значень) з", 
                                    "Request a graph of quality parameters (average values) from",
                                    "Запрос графика параметров качества (средних значений) c"), dtLast.ToString(MainVar.cDTime));

                                var req = new ClientAPI.cApiGetData() { mSerial = ch.serial, ln = ch.ln, mType = ch.type, dtStart = dtLast, dtEnd = DateTime.Now.AddMinutes(5), dr = 2 }; //dr==2 = 1/2 hour
                                List<ClientAPI.cQualityParams> res;
                                while (true) // multi request on inner error
                                {
                                    client.ErrMessage = "";
                                    // The reconnect handling below is the same as in
                                    // LoadEnergyParam, only with the flag set to true.
                                    res = client.GetQualityParamsList(req, true);
                                    if (res != null) break;
                                    else if (client.ErrMessage == "MeterNotFound" || client.ErrMessage == "FiderNotFound")
                                    {
                                        WWErrors.ToConsole(Properties.CommonResource.cError + ": " + string.Format(Properties.CommonResource.errMeterNotFaund, ch.serial));
                                        break;
                                    }
                                    else if (client.ErrMessage == "LostConnection" || !client.IsConnected()) // reconnect Welbero session
                                    {
                                        if (ReconnectCnt >= Repeat) // reconnect tries error on repeat
                                        {
                                            WWErrors.ToConsole(Properties.CommonResource.cError + ": " + Properties.CommonResource.logConnectLost);
                                            return;
                                        }
                                        WWErrors.ToConsole(Properties.CommonResource.logReconectTry);
                                        bool reokres = client.Connect(IPAddr, IPPort);
                                        ReconnectCnt++;
                                        if (!reokres)
                                        {
                                            WWErrors.ToConsole(Properties.CommonResource.cError + ": " + Properties.CommonResource.logConnectLost);
                                            return;
                                        }
                                        else
                                            WWErrors.ToConsole(Properties.CommonResource.logReconectSuccess);
                                    }
                                    else
                                        throw new Exception(client.ErrMessage);
                                }
                                // A meter or fider missing on the concentrator leaves res null, so
                                // the meter is skipped.
                                if (res == null) continue;
                                ReconnectCnt = 0;

                                if (res.Count == 0) continue;

                                List<string> strlist = new List<string>();
                                foreach (var pr in res)
                                    foreach (var item in pr.qList)
                                        strlist.Add(MainVar.MakeExecSQL("AddToQuality", ch.idSlaveFider + ",'" + pr.dt.ToString(MainVar.cDTime) + "'," + item.Key + "," + item.Value));

                                if (strlist.Count > 0)
                                {
                                    queryResult = strlist.ToArray();
                                    ExecSqls();
                                }


                            }
                            catch (Exception ex)
                            {
                                WWErrors.ToConsole(Properties.CommonResource.logErrDataParse.Trim() + " (" + ch.serial.ToString() + ") :" + ex.Message);
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string msg = Capt + Properties.CommonResource.logLoadEnergyParamError;
                throw WWErrors.CatchException(ex, true, true, msg);
            }
        }

        /// <summary>
        /// Writes event journal entries with AddToLog2, keeping milliseconds in the time. The same
        /// two-pass flow applies, with a reconnect loop in the per-meter path.
        /// </summary>
        public override void LoadLogEventData()
        {
            try
            {
                bool needProcess = false;
                foreach (var ch in client.Channels)
                    if (ch.needSOB)
                    {
                        needProcess = true;
                        break;
                    }
                if (!needProcess) return;

                bool allOk = false;
                // Only the reread marks are cleared before reading journals.
                unsetReread();

                // Bulk journals follow the same version flag and the same restriction rule as
                // profiles.
                if (CanAllProfileEvQu && DeepForAll >= 0 && !isManualReq) //for all meters in one day range
                {
                    string strDays;
                    if (Config.Instance.activeLanguage == "uk") strDays = "(по всіх лічільниках, глибина={0} дні)";
                    else if (Config.Instance.activeLanguage == "ru") strDays = "(по всех счетчиках, глубина={0} дня)";
                    else strDays = "(for all meters, deep={0} days)";

                    WWErrors.ToConsole(Properties.CommonResource.eEventsJournals.TrimEnd(new char[] { '*' }) + " " + string.Format(strDays, DeepForAll));
                    // Asks for events of all meters over DeepForAll days in one request.
                    var data = client.GetAllMeterEvents(DeepForAll);

                    if (data != null)
                    {
                        int serial = 0;
                        ClientAPI.Channel cur = null;
                        DateTime lastDate = DateTime.MinValue;
                        bool badMeter = false;
                        List<string> strlist = new List<string>();

                        foreach (var pr in data)
                        {
                            if (!badMeter || serial != pr.serial)
                            {
                                if (serial != pr.serial)
                                {
                                    int i = -1;
                                    for (int j = 0; j < client.Channels.Count; j++)
                                    {
                                        cur = client.Channels[j];
                                        if ((int)cur.serial == pr.serial)
                                        {
                                            i = j;
                                            break;
                                        }
                                    }
                                    if (i < 0)  // the data found, but is no current meter
                                        continue;

                                    serial = (int)cur.serial;
                                    // The last journal time in the database for this meter and
                                    // port decides both the gap check and the row filter.
                                    lastDate = MeterDevice.GetLastDataJurnal(cur.idSlaveMeter, PortID);
                                    if ((DateTime.Today - lastDate.Date).TotalDays > DeepForAll)  // skip bad meters! get point per meter
                                    {
                                        badMeter = true;
                                        cur.needReread = true; // stop using of call_get_all and start manual asking
                                        client.Channels[i] = cur;
                                        continue;
                                    }
                                    else
                                        badMeter = false;
                                }

                                // Only events later than the last stored one are queued. Empty
                                // event text is written as null, and any other text is escaped and
                                // quoted.
                                if (pr.dt > lastDate)
                                    strlist.Add(MainVar.MakeExecSQL("AddToLog2", (cur.idSlaveFider + ",'" + pr.dt.ToString(MainVar.cDTimeMiSec) + "'," + pr.ev + "," + (String.IsNullOrEmpty(pr.evInfo) ? "null" : "'" + EscapeSql(pr.evInfo) + "'"))));

                            }
                        }

                        if (strlist.Count > 0)
                        {
                            queryResult = strlist.ToArray();
                            ExecSqls();
                        }
                        allOk = true;
                    }
                    else
                    {
                        WWErrors.ToConsole(Properties.CommonResource.cNoData);
                        return;
                    }
                }

                foreach (var ch in client.Channels)
                {
                    if (ch.needSOB)
                    {
                        // A non-null bulk reply leaves only the marked meters for this pass.
                        if (!allOk || ch.needReread)
                        {

                            try
                            {
                                // Gets the last stored journal time for the per-meter request.
                                DateTime dtLast = MeterDevice.GetLastDataJurnal(ch.idSlaveMeter, PortID);
                                // Past startDate the time moves forward one second, as for
                                // autoread, so the last stored event is not requested again.
                                if (dtLast > startDate) dtLast = dtLast.AddSeconds(1);
                                if (dtLast >= DateTime.Today && !ch.needCurDay) continue;
                                WWErrors.ToConsole("SN- {0} : {1} {2}", ch.serial, Properties.CommonResource.logLoadLogEventData.TrimEnd(new char[] { '*' }), dtLast.ToString(MainVar.cDTime));

                                // No dr is set for journal requests. The window again ends five
                                // minutes past now.
                                var req = new ClientAPI.cApiGetData() { mSerial = ch.serial, ln = ch.ln, mType = ch.type, dtStart = dtLast, dtEnd = DateTime.Now.AddMinutes(5) };
                                List<ClientAPI.cApiEvents> res;
                                while (true) // multi request on inner error
                                {
                                    client.ErrMessage = "";
                                    // Not-found, reconnect and other errors are handled here the
                                    // same way as in the quality loaders.
                                    res = client.GetEventsList(req);
                                    if (res != null) break;
                                    else if (client.ErrMessage == "MeterNotFound" || client.ErrMessage == "FiderNotFound")
                                    {
                                        WWErrors.ToConsole(Properties.CommonResource.cError + ": " + string.Format(Properties.CommonResource.errMeterNotFaund, ch.serial));
                                        break;
                                    }
                                    else if (client.ErrMessage == "LostConnection" || !client.IsConnected()) // reconnect Welbero session
                                    {
                                        if (ReconnectCnt >= Repeat) // reconnect tries error on repeat
                                        {
                                            WWErrors.ToConsole(Properties.CommonResource.cError + ": " + Properties.CommonResource.logConnectLost);
                                            return;
                                        }
                                        WWErrors.ToConsole(Properties.CommonResource.logReconectTry);
                                        bool reokres = client.Connect(IPAddr, IPPort);
                                        ReconnectCnt++;
                                        if (!reokres)
                                        {
                                            WWErrors.ToConsole(Properties.CommonResource.cError + ": " + Properties.CommonResource.logConnectLost);
                                            return;
                                        }
                                        else
                                            WWErrors.ToConsole(Properties.CommonResource.logReconectSuccess);
                                    }
                                    else
                                        throw new Exception(client.ErrMessage);
                                }
                                // A not-found meter leaves res null and is skipped here.
                                if (res == null) continue;
                                ReconnectCnt = 0;

                                if (res.Count == 0) continue;

                                List<string> strlist = new List<string>();
                                // Every returned event is queued. This per-meter path has no
                                // later-than filter.
                                foreach (var pr in res)
                                    strlist.Add(MainVar.MakeExecSQL("AddToLog2", (ch.idSlaveFider + ",'" + pr.dt.ToString(MainVar.cDTimeMiSec) + "'," + pr.ev + "," + (String.IsNullOrEmpty(pr.evInfo) ? "null" : "'" + EscapeSql(pr.evInfo) + "'"))));

                                if (strlist.Count > 0)
                                {
                                    queryResult = strlist.ToArray();
                                    ExecSqls();
                                }


                            }
                            catch (Exception ex)
                            {
                                WWErrors.ToConsole(Properties.CommonResource.logErrDataParse.Trim() + " (" + ch.serial.ToString() + ") :" + ex.Message);
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string msg = Capt + Properties.CommonResource.cReadEventsError;
                throw WWErrors.CatchException(ex, true, true, msg);
            }
        }



        /// <summary>
        /// Reads the relay only when exactly one channel is loaded. It returns 1 for a "connected"
        /// output with no error and 0 for any other reported state. Any other count, or an
        /// exception, gives -1.
        /// </summary>
        public override int GetRelayState()
        {
            try
            {
                // With several channels the request has no single meter to refer to, so -1 is
                // returned at once.
                if (client.Channels.Count == 1)
                {
                    var res = client.GetRelayState();
                    // A reply that does not hold exactly one entry falls through to -1.
                    if (res.Count == 1)
                    {
                        // The state text is compared in lower case. For example, "Connected"
                        // without an error gives 1, and "disconnected" gives 0.
                        return string.IsNullOrEmpty(res[0].error) && res[0].output_state.ToLower() == "connected" ? 1 : 0;
                    }
                }
                // Also reached when the channel count is not exactly 1, so -1 then means the state
                // is unknown.
                return -1;
            }
            catch (Exception ex)
            {
                WWErrors.ToConsole(ex.Message);
                return -1;
            }
        }

        /// <summary>
        /// Switches the relay when exactly one channel is loaded, and sets relaySetOk only when the
        /// reply confirms the asked-for state. Errors are logged, not thrown, so callers must check
        /// relaySetOk.
        /// </summary>
        public override void SetRelayState(int state)
        {
            // Cleared first, so any early exit or error leaves it false.
            relaySetOk = false;
            try
            {
                // With a channel count other than 1, nothing is sent, nothing is logged, and the
                // flag stays false.
                if (client.Channels.Count == 1)
                {
                    var res = client.SetRelayState(state);
                    if (res.Count == 1)
                    {
                        // An error text in the reply is turned into an exception and logged below.
                        if (!string.IsNullOrEmpty(res[0].error)) throw new Exception("SetRelayState error: " + res[0].error);
                        // Here && binds tighter than ||, so this reads as (0 and "disconnected")
                        // or (1 and "connected"). Any other state value never matches.
                        if (state == 0 && res[0].output_state.ToLower() == "disconnected" || state == 1 && res[0].output_state.ToLower() == "connected")
                        {
                            relaySetOk = true;
                            return;
                        }
                    }

                    // Reached when the reply count is not exactly 1 or the reported state does not
                    // match.
                    throw new Exception("SetRelayState - no aswer");
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged. Callers learn of the failure through relaySetOk.
                WWErrors.ToConsole(ex.Message);
            }
        }

        /// <summary>
        /// Passes the call straight to the client. Exceptions are not caught here.
        /// </summary>
        public List<ClientAPI.cApiLimiter> GetLimiter()
        {
            return client.GetLimiter();
        }

        /// <summary>
        /// Sends the given limiter to the client and returns its reply list without changes.
        /// </summary>
        public List<ClientAPI.cApiLimiter> SetLimiter(ClientAPI.cApiLimiter lim)
        {
            return client.SetLimiter(lim);
        }

        /// <summary>
        /// Clears every channel's reread mark, so a mark from one loader does not carry into the
        /// next.
        /// </summary>
        private void unsetReread()
        {
            foreach (var ch in client.Channels)
                ch.needReread = false;
        }
        /// <summary>
        /// Clears the marks that ask SetLastDCU to record a delivery. SetLastDCU calls it too,
        /// after writing.
        /// </summary>
        private void unsetLastDCU()
        {
            foreach (var ch in client.Channels)
                ch.setLastDCU = false;
        }

        /// <summary>
        /// Remember the point that last delivered data for each meter and the previous one if it changed
        /// </summary>
        private void SetLastDCU()
        {
            // Runs through every channel marked in the autoread pass. It replaces LAST_POINT1 and
            // LAST_DT1 with this port and the current time, and when the stored point was a
            // different one, moves the old pair into LAST_POINT2 and LAST_DT2.
            if (useDump)
                WWErrors.ToConsole("SetLastDCU...");
            try
            {
                // The point id recorded is the id of the port this device runs on.
                int idPoint = comPort.IdPorts;
                List<string> strlist = new List<string>();
                foreach (var ch in client.Channels)
                {
                    if (ch.setLastDCU)
                    {
                        // The statements are only queued here. The queued delete has not run when
                        // the selects below read the old values.
                        strlist.Add(string.Format("delete from t_fidersparam where idfiders={0} and paramname in ('{1}','{2}');", ch.idSlaveFider, cLAST_POINT1, cLAST_DT1));
                        strlist.Add(string.Format("insert into t_fidersparam (idfiders,paramname,val) values({0},'{1}','{2}');", ch.idSlaveFider, cLAST_POINT1, idPoint));
                        strlist.Add(string.Format("insert into t_fidersparam (idfiders,paramname,val) values({0},'{1}','{2}');", ch.idSlaveFider, cLAST_DT1, DateTime.Now.ToString(MainVar.cDTime)));
                        // Read straight from the database, so it gets the stored point from before
                        // this batch.
                        string prevPoint = ModuleDB.SelectStringNE(string.Format("select val from t_fidersparam where idfiders={0} and paramname='{1}'", ch.idSlaveFider, cLAST_POINT1));
                        // An empty previous point means a first recording. An equal one means
                        // nothing moved, so the second pair is left as it is.
                        if (!string.IsNullOrEmpty(prevPoint) && prevPoint != idPoint.ToString())
                        {
                            strlist.Add(string.Format("delete from t_fidersparam where idfiders={0} and paramname in ('{1}','{2}');", ch.idSlaveFider, cLAST_POINT2, cLAST_DT2));
                            strlist.Add(string.Format("insert into t_fidersparam (idfiders,paramname,val) values({0},'{1}','{2}');", ch.idSlaveFider, cLAST_POINT2, prevPoint));
                            // The old time is read before the batch runs too. For example, with
                            // point 7 stored and this port 9, the result is LAST_POINT2 = 7,
                            // LAST_DT2 = the old LAST_DT1, and LAST_POINT1 = 9.
                            string prevDt = ModuleDB.SelectStringNE(string.Format("select val from t_fidersparam where idfiders={0} and paramname='{1}'", ch.idSlaveFider, cLAST_DT1));
                            if (!string.IsNullOrEmpty(prevDt))
                                strlist.Add(string.Format("insert into t_fidersparam (idfiders,paramname,val) values({0},'{1}','{2}');", ch.idSlaveFider, cLAST_DT2, prevDt));
                            // The point change is logged only when dumping is on.
                            if (useDump)
                                WWErrors.ToConsole(string.Format("Warning: DCU was changed, meter={0} prev point={1} {2}", ch.serial, prevPoint, string.IsNullOrEmpty(prevDt) ? "" : prevDt));
                        }
                    }
                }
                // The whole queue runs as one batch through queryResult and ExecSqls.
                if (strlist.Count > 0)
                {
                    queryResult = strlist.ToArray();
                    ExecSqls();
                }
                // The marks are cleared after the batch, so the next autoread pass starts clean.
                unsetLastDCU();
            }
            catch (Exception ex)
            {
                // Failures are only logged. The autoread data itself was already written before
                // this call.
                WWErrors.ToConsole("SetLastDCU exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Sends each firmware image that is newer than the concentrator's version. Images come
        /// from the configured directory, or from DCUFWUpdate under the application folder when
        /// none is set.
        /// </summary>
        public override void DoDeviceUpdate()
        {
            // The whole method is off unless the AUTO_DCU_UPDATE option was "1".
            if (!UpdateDCUFW) return;
            try
            {
                // A leading ".\" in the configured path is removed, and the rest is combined with
                // the application base directory.
                string uploadFilesDir = Config.Instance.UpdateFWDir;
                if(string.IsNullOrEmpty(uploadFilesDir))
                    uploadFilesDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DCUFWUpdate");
                else
                    uploadFilesDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, uploadFilesDir.Replace(@".\",""));
                
                // A missing directory means there is nothing to send.
                if (!Directory.Exists(uploadFilesDir)) return;
                string[] files = Directory.GetFiles(uploadFilesDir, "*", SearchOption.TopDirectoryOnly);
                foreach (var file in files)
                {
                    string ext = Path.GetExtension(file).ToLower();
                    // Only .upd, .gz and .rpm files are looked at. For "x.tar.gz" the extension is
                    // ".gz".
                    if (ext != ".upd" && ext != ".gz" && ext != ".rpm") continue;
                    // The file version is the second piece when the name is split on underscores.
                    // A name with no underscore is skipped.
                    string[] items = Path.GetFileName(file).Split(new String[] { "_" }, StringSplitOptions.RemoveEmptyEntries);
                    if (items.Length < 2) continue;
                    Version fileVer, dcVer;
                    // Characters other than digits and dots are removed, then outer dots are
                    // trimmed. For example, "fw_2.4.1.upd" gives "2.4.1.upd", then "2.4.1.", then
                    // "2.4.1". A single number such as "2" does not parse as a Version and is
                    // skipped.
                    if (!Version.TryParse(Regex.Replace(items[1], @"[^\d.]+", "").Trim('.'), out fileVer)) continue;
                    // An unknown or unparsable concentrator version stops the whole method rather
                    // than skipping one file.
                    if (string.IsNullOrEmpty(DcSwVersion) || !Version.TryParse(Regex.Replace(DcSwVersion, @"[^\d.]+", "").Trim('.'), out dcVer)) return;
                    // Every file newer than the current version is sent in the order the directory
                    // returns them. The version is not read again between uploads.
                    if (fileVer.CompareTo(dcVer) > 0) // version in file grater then current DCU sw version
                    {
                        WWErrors.ToConsole(string.Format(Properties.CommonResource.cDCUFWUpdate, file));
                        byte[] bt = File.ReadAllBytes(file);
                        // .upd files use the plain upload request, while .gz and .rpm use the
                        // image-execute request.
                        bool isTar = ext != ".upd"; //this executed when Gatway type 4 (*.tar.gz file) found
                        // The whole file is read into memory and sent in one call. The client's
                        // reply text is logged as the result.
                        string ret = client.SendDCImage(bt, (isTar ? QualeTo.RequestType.C_ExecImgDC_36 : QualeTo.RequestType.C_UploadNoHeadDC));
                        WWErrors.ToConsole(string.Format(Properties.CommonResource.cDCUFWUpdateSuccess, ret));
                    }
                }
            }
            catch (Exception ex)
            {
                // Any error, from file access or from the upload, is logged and ends the method.
                WWErrors.ToConsole(string.Format(Properties.CommonResource.cDCUFWUpdateError, ex.Message));
            }
        }
    }
}
