using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ARM.Properties;
using Protocols2.IEC10x;
using Protocols2.IEC10x.IEC104;

namespace ARM
{
    /// <summary>
    /// The Requester's scheduler and the services its threads share: the list of ports (rPointList)
    /// loaded from t_ports, the loop that starts each port's poll when it is due (ThreadFunc), the
    /// end of a port's run, the session ids, the meters' reading switches (t_schetextparam), the
    /// reserve ports and the USPD exchange.
    /// </summary>
    public static class FuncClass
    {
        public static List<RPoint> rPointList = new List<RPoint>();
        /// <summary>Polling is on; clearing it stops the loop and tells every thread to finish.</summary>
        public static bool RequestRunning;
        /// <summary>Seconds between two checks of the schedule.</summary>
        public static int CheckInterval = 5;
        private static Thread schedulerThread;

        #region scheduler
        /// <summary>Loads the ports of this sector (Config.sector): meter ports and USPD ports.</summary>
        public static void LoadPoints()
        {
            List<RPoint> list = new List<RPoint>();
            string sector = Config.Instance.sector == 0 ? "" : " and coalesce(p.idsector, 0) = " + (Config.Instance.sector == -1 ? 0 : Config.Instance.sector);
            IDataReader r = ModuleDB.Select("select p.*, coalesce(rt.sortnum, 0) as sortnum from t_ports p left join t_reqtree rt on rt.typenode = 'PORT' and rt.objref = p.idports"
                + " where coalesce(p.portmode, 0) in (0, 4, 7)" + sector + " order by sortnum, p.idports", true);
            while (r.Read())
            {
                bool uspd = !(r["iduspd"] is DBNull);
                RPoint point = new RPoint(uspd, r["nameports"].ToString(), Convert.ToInt32(r["idtypeport"]), Convert.ToInt32(r["period"] is DBNull ? 0 : r["period"]),
                    Convert.ToInt32(r["idports"]), r["timeoffset"], r["repeatcnt"], r["active"], r["useevents"], r["rsport"], r["portmode"], r["sortnum"]);
                point.LastConnection = RPoint.GetLastConnection(r["lastconn"], point.Period);
                point.Mode = Convert.ToInt32(r["portmode"] is DBNull ? 0 : r["portmode"]);
                list.Add(point);
            }
            r.Close();
            lock (rPointList)
            {
                rPointList.Clear();
                rPointList.AddRange(list);
            }
            WWErrors.ToConsole(MainVar.ToLang(Config.Instance.activeLanguage, "Портів: {0}", "Ports: {0}", "Портов: {0}"), list.Count);
        }

        public static void Start()
        {
            RequestRunning = true;
            schedulerThread = new Thread(() => ThreadFunc()) { IsBackground = true, Name = null };
            schedulerThread.Start();
        }

        public static void Stop()
        {
            RequestRunning = false;
            lock (rPointList)
                foreach (RPoint p in rPointList)
                    if (p.IsRunning())
                        p.Stop(0);
            Port.OnRequestStop();
        }

        /// <summary>Every CheckInterval seconds: starts the ports whose poll is due and that are not running.</summary>
        public static void ThreadFunc()
        {
            while (RequestRunning)
            {
                try
                {
                    CheckPoints(DateTime.Now);
                }
                catch (Exception ex)
                {
                    WWErrors.ToConsole(CommonResource.logRequestCriticalError, ex);
                }
                for (int i = 0; i < CheckInterval * 10 && RequestRunning; i++)
                    Thread.Sleep(100);
            }
        }

        /// <summary>One pass of the scheduler; the started points.</summary>
        public static List<RPoint> CheckPoints(DateTime now)
        {
            List<RPoint> started = new List<RPoint>();
            List<RPoint> points;
            lock (rPointList)
                points = new List<RPoint>(rPointList);
            RPoint.BeforeGlobalCheck(points);
            foreach (RPoint point in points)
            {
                if (!RequestRunning)
                    break;
                if (!point.NeedToRun(now, RPoint.PointRunType.Remote, RPoint.PointRunType.Reserv, RPoint.PointRunType.Automatic))
                    continue;
                RunPoint(point);
                started.Add(point);
            }
            return started;
        }

        /// <summary>Starts the poll of a port on its own thread: meters (SchetRequesterThread) or a USPD.</summary>
        public static void RunPoint(RPoint point)
        {
            point.BeforeStart();
            ArrayList param = new ArrayList { point.ID };
            param.AddRange(point.ParamList);
            if (point.Uspds && Config.Instance.useUSPD)
                point.RThread = new UspdModemRequesterThread(param).thread;
            else
                point.RThread = new SchetRequesterThread(param).thread;
            point.AfterStart();
        }

        /// <summary>
        /// Polls the meter with this serial (UDP modems and pushing meters, which call in) over the port that its
        /// packets came through: the meter's port (t_portdescr) runs for that meter alone on that connection.
        /// False, with the reason, when no such meter or port is loaded, or its port is polling already.
        /// </summary>
        public static bool RunPointBySerial(uint serial, NetworkPortUdp port, out string err)
        {
            int meter = -1;
            RPoint point = null;
            IDataReader r = ModuleDB.Select("select d.idports, s.idschet from t_schet s, t_portdescr d where d.idfiders = s.idfiders and s.dt_end is null and s.serial = " + serial, true);
            if (r.Read())
            {
                meter = Convert.ToInt32(r["idschet"]);
                point = Point(Convert.ToInt32(r["idports"]));
            }
            r.Close();
            err = meter < 0 ? "no meter " + serial : point == null ? "no port of meter " + serial : point.IsRunning() ? point.Name + " is polling" : "";
            if (err != "")
                return false;
            Connect con = new Connect(point.ID);
            con.ALUnits.Clear();
            con.ALUnits.Add(port);
            point.Connect = con;
            point.ParamList.Clear();
            point.ParamList.Add(meter);
            RunPoint(point);
            return true;
        }

        /// <summary>True when the current port's run must end (polling stopped, or its point aborted).</summary>
        public static bool IsRequestInterrupted()
        {
            if (!RequestRunning)
                return true;
            RPoint point = CurrentPoint();
            return point != null && point.Aborted;
        }

        private static RPoint CurrentPoint()
        {
            string name = Thread.CurrentThread.Name;
            int port;
            if (string.IsNullOrEmpty(name) || name.Split('\x02').Length < 2 || !int.TryParse(name.Split('\x02')[1], out port))
                return null;
            lock (rPointList)
                return rPointList.Find(x => x.ID == port);
        }

        private static RPoint Point(int port)
        {
            lock (rPointList)
                return rPointList.Find(x => x.ID == port);
        }

        /// <summary>The next session number (d_log.idsession).</summary>
        public static int GetSessionId()
        {
            return Convert.ToInt32(ModuleDB.SelectScalar(MainVar.cDB_TYPE == "ORA" ? "select seq_idsession.nextval from dual" : "select nextval('seq_idsession')"));
        }

        public static void RequestFail(int port, DateTime dt)
        {
            RPoint point = Point(port);
            if (point != null)
                point.OnFail(dt);
            WWErrors.SendState(WWErrors.WM_USER_ERRORPORT, port, 0);
        }

        public static void RequestAbort(int port)
        {
            RPoint point = Point(port);
            if (point != null)
                point.OnAbort();
        }

        /// <summary>The end of a port's run: allDevs meters, okDevs of them read.</summary>
        public static void UpdatePort(int port, DateTime dt, int allDevs, int okDevs)
        {
            RPoint point = Point(port);
            if (point != null)
                point.OnSuccess(dt, allDevs, okDevs);
        }

        public static void ConnectPortFail(int port)
        {
            RPoint point = Point(port);
            if (point != null)
                point.OnConnectPortFail();
            MainVar.WriteWorkEvent(MainVar.localDM, DateTime.Now, MainVar.WorkEventType.ReqPointConectError, port, 0);
        }

        public static void ConnectMeterFail(int port, string meters)
        {
            RPoint point = Point(port);
            if (point != null)
                point.OnConnectMetersFail(meters);
        }

        /// <summary>Starts the reserve ports of a list (ids separated by commas or spaces).</summary>
        public static void StartReserv(string list)
        {
            foreach (RPoint p in ReservPoints(list))
                if (p.ReservExecution < 0)
                    p.ReservExecution = 0;
        }

        public static void StopReserv(string list)
        {
            foreach (RPoint p in ReservPoints(list))
                p.ReservExecution = -1;
        }

        private static List<RPoint> ReservPoints(string list)
        {
            List<int> ids = new List<int>();
            foreach (string s in (list ?? "").Split(new[] { ',', ' ', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int id;
                if (int.TryParse(s, out id))
                    ids.Add(id);
            }
            lock (rPointList)
                return rPointList.FindAll(x => x.IsReserv && ids.Contains(x.ID));
        }

        /// <summary>The port's schedule (t_portschedule): hours of the day, days of the week and of the month.</summary>
        public static bool GetSchedule(int portId, ref bool allTime, ref DateTime allTimeBegin, ref DateTime allTimeEnd, ref bool allWeek, ref int allWeekDays, ref bool allMonth, ref int allMonthDays)
        {
            allTime = true;
            allWeek = true;
            allMonth = true;
            try
            {
                IDataReader reader = ModuleDB.Select("select * from t_portschedule where idports = " + portId, true);
                if (reader.Read())
                {
                    allTime = reader["alltime"].ToString() == "1";
                    if (!allTime)
                    {
                        allTimeBegin = Convert.ToDateTime(reader["daytimeb"]);
                        allTimeEnd = Convert.ToDateTime(reader["daytimee"]);
                    }
                    allWeek = reader["allweek"].ToString() == "1";
                    if (!allWeek)
                        allWeekDays = Convert.ToInt32(reader["dayofweek"]);
                    allMonth = reader["allmonth"].ToString() == "1";
                    if (!allMonth)
                        allMonthDays = Convert.ToInt32(reader["dayofmonth"]);
                }
                reader.Close();
                return true;
            }
            catch (Exception ex)
            {
                WWErrors.ToConsole("GetSchedule", ex);
            }
            return false;
        }

        /// <summary>On a day the clock changes, the hours of Config.DstBlackZoneInterval ("01:30-04:30") are not polled.</summary>
        public static bool DstBlackZone(DateTime now)
        {
            if (!MainVar.SummerToWinter(now) && !MainVar.WinterToSummer(now))
                return false;
            string[] zone = (Config.Instance.DstBlackZoneInterval ?? "").Split('-');
            TimeSpan b, e;
            return zone.Length == 2 && TimeSpan.TryParse(zone[0], out b) && TimeSpan.TryParse(zone[1], out e)
                && now.TimeOfDay >= b && now.TimeOfDay <= e;
        }

        /// <summary>
        /// Meter clock against the computer's: 1 when they differ by more than maxSync seconds (not
        /// corrected), -1 when by less than minSync (no need), 0 when the clock is to be set.
        /// </summary>
        public static int CompareTimes(DateTime meterTime, DateTime now, int maxSync, int minSync)
        {
            double diff = Math.Abs((meterTime - now).TotalSeconds);
            if (diff > maxSync)
                return 1;
            if (diff < minSync)
                return -1;
            return 0;
        }

        /// <summary>Text as a time span: "d.hh:mm:ss", "hh:mm[:ss]" (hours may pass 23) or minutes.</summary>
        public static TimeSpan StrToSpan(string s)
        {
            string[] parts = (s ?? "").Trim().Split(':');
            if (parts.Length == 1)
                return TimeSpan.FromMinutes(double.Parse(parts[0], CultureInfo.InvariantCulture));
            return new TimeSpan(int.Parse(parts[0]), int.Parse(parts[1]), parts.Length > 2 ? int.Parse(parts[2]) : 0);
        }

        public static void SetDecSeparator(string separator)
        {
            CultureInfo culture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
            culture.NumberFormat.NumberDecimalSeparator = separator;
            Thread.CurrentThread.CurrentCulture = culture;
        }

        /// <summary>Bytes of an exchange in the port's log (Config.useDump): received or sent.</summary>
        public static void DumpIt(string data, bool received)
        {
            if (Config.Instance.useDump)
                WWErrors.ToConsole((received ? "R<- " : "S-> ") + data);
        }

        /// <summary>The folder path of a port in the polling tree (the per-port daily log goes there).</summary>
        public static string GetPortPath(string portId, string separator)
        {
            int id;
            if (!int.TryParse(portId, out id) || id < 0 || MainVar.localDM == null)
                return "";
            lock (MainVar.localDM)
                return MainVar.localDM.GetPortPath(id, separator);
        }

        /// <summary>Handshake tries of a meter (HANDSHAKE_REPEAT in t_sysparam, 3 by default).</summary>
        public static byte GetConnectCount()
        {
            byte n;
            return byte.TryParse(ModuleDB.SelectStringNE("select val from t_sysparam where paramname = 'HANDSHAKE_REPEAT'"), out n) && n > 0 ? n : (byte)3;
        }

        /// <summary>The SIM balance is checked on modem sessions (USE_BALANCE in t_sysparam).</summary>
        public static bool UseBalance()
        {
            return ModuleDB.SelectStringNE("select val from t_sysparam where paramname = 'USE_BALANCE'") == "1";
        }

        /// <summary>The USSD code of the balance of an operator (t_sysparam BALANCE_&lt;operator&gt;, else *111#).</summary>
        public static string GetBallanceString(string operatorName)
        {
            string s = ModuleDB.SelectStringNE("select val from t_sysparam where paramname = 'BALANCE_" + (operatorName ?? "").Trim().ToUpper().Replace("'", "''") + "'");
            return string.IsNullOrEmpty(s) ? "*111#" : s;
        }
        #endregion

        #region meters
        /// <summary>
        /// A reading switch of a meter (t_schetextparam.active of the table idTable: 1 billing,
        /// 2 profile, 3 events, 4 instant values, 5 current day, 6 profile readings, 7 quality,
        /// 8 events once a day, 9 monitoring, 10 current); the port's row before the common one (port 0).
        /// </summary>
        public static bool GetMeterExtParam(int idMeter, int idTable, int idPort, bool defaultValue = false)
        {
            object v = ModuleDB.SelectScalarNE("select active from t_schetextparam where idschet = {0} and idtable = {1} and coalesce(idport, 0) in (0, {2}) order by coalesce(idport, 0) desc", idMeter, idTable, idPort);
            if (v == null || v is DBNull)
                return defaultValue;
            return v.ToString() == "1";
        }

        /// <summary>What is read from a meter: profile, billing, events, instant values, profile readings.</summary>
        public static void GetMeterExtParams(int idPort, int idMeter, ref bool readGr, ref bool readAu, ref bool readJr, ref bool readMu, ref bool readGrP)
        {
            readAu = GetMeterExtParam(idMeter, (int)EXTPARAM_TABLE.EXTPARAM_TABLE_BILLING, idPort, true);
            readGr = GetMeterExtParam(idMeter, (int)EXTPARAM_TABLE.EXTPARAM_TABLE_GRPROFIL, idPort, true);
            readJr = GetMeterExtParam(idMeter, (int)EXTPARAM_TABLE.EXTPARAM_TABLE_JURNAL, idPort, true);
            readMu = GetMeterExtParam(idMeter, (int)EXTPARAM_TABLE.EXTPARAM_TABLE_MULTIMDATA, idPort, false);
            readGrP = GetMeterExtParam(idMeter, 6, idPort, false);
        }

        /// <summary>The meters behind a concentrator meter as pairs: slave meter id, its metering point.</summary>
        public static ArrayList GetSlaves(int idMeter)
        {
            ArrayList res = new ArrayList();
            IDataReader r = ModuleDB.Select("select s.idschet, l.idslave from t_fiderlink l, t_schet m, t_schet s where m.idschet = " + idMeter
                + " and l.idmaster = m.idfiders and s.idfiders = l.idslave and s.dt_end is null order by s.idschet", true);
            while (r.Read())
            {
                res.Add(Convert.ToInt32(r["idschet"]));
                res.Add(Convert.ToInt32(r["idslave"]));
            }
            r.Close();
            return res;
        }

        /// <summary>The active slave meters of a concentrator meter (their ids as text).</summary>
        public static ArrayList GetAvailableSlaves(int idMeter, int idPort)
        {
            ArrayList res = new ArrayList();
            ArrayList slaves = GetSlaves(idMeter);
            for (int i = 0; i < slaves.Count; i += 2)
                if (ModuleDB.SelectStringNE("select isactive from t_schet where idschet = " + slaves[i]) != "0")
                    res.Add(slaves[i].ToString());
            return res;
        }

        /// <summary>The slaves a remote command names (numbers among its options), of those available.</summary>
        public static ArrayList GetRequestSlaves(ArrayList cmdParam, ArrayList available)
        {
            ArrayList res = new ArrayList();
            if (cmdParam == null)
                return res;
            foreach (object o in cmdParam)
                if (available.Contains(o.ToString()) && !res.Contains(o.ToString()))
                    res.Add(o.ToString());
            return res;
        }

        /// <summary>The meter with this serial is in the database (at most a type: "1" meters, "2" concentrators).</summary>
        public static bool isMeterInDB(string serial, string mode)
        {
            if (string.IsNullOrEmpty(serial))
                return false;
            return Convert.ToInt32(ModuleDB.SelectScalar("select count(*) from t_schet s, sp_typeschet t where t.idtypeschet = s.idtypeschet and s.dt_end is null and cast(s.serial as varchar(30)) = '"
                + serial.Replace("'", "''") + "' and " + (mode == "2" ? "t.schetmode in (3, 5)" : "t.schetmode not in (3, 5)"))) > 0;
        }

        /// <summary>The number of active meters (count) is not above the licensed number plus the allowance.</summary>
        public static bool isMeterCountNormal(int allowance, out int count)
        {
            count = Convert.ToInt32(ModuleDB.SelectScalar("select count(*) from t_schet where dt_end is null and isactive = 1"));
            return count <= allowance;
        }
        #endregion

        #region USPD
        /// <summary>
        /// The poll of a USPD (param: the port id): connects by TCP or modem and runs the exchange
        /// of REQUEST (version, time, settings, then each meter's data) until it ends.
        /// </summary>
        public static void ThreadFunc(object param, bool isModem)
        {
            int port = int.Parse(((ArrayList)param)[0].ToString());
            RPoint point = Point(port);
            int session = GetSessionId();
            Thread.CurrentThread.Name = session + "\x02" + port + "\x02" + point?.Name + "\x02" + point?.SortNum;
            ecErrors res = ecErrors.NO_ERRORS;
            Socket client = null;
            ModemSerialPort rs = null;
            bool use101 = false;
            try
            {
                IDataReader r = ModuleDB.Select("select p.*, u.iduspd as uspdid, u.asdu, coalesce(u.needsync, 0) as usync, coalesce(u.minsync, 15) as umin, coalesce(u.maxsync, 300) as umax, coalesce(u.use101, 0) as u101"
                    + " from t_ports p, t_systemuspd u where p.iduspd = u.iduspd and p.idports = " + port, true);
                if (!r.Read())
                    throw new Exception(CommonResource.cUSPD + " " + port);
                int uspd = Convert.ToInt32(r["uspdid"]);
                string name = r["nameports"].ToString();
                bool useSync = r["usync"].ToString() == "1";
                int minS = Convert.ToInt32(r["umin"]), maxS = Convert.ToInt32(r["umax"]);
                use101 = r["u101"].ToString() == "1";
                isModem = Convert.ToInt32(r["idtypeport"]) == (int)PortType.LocalModem;
                WWErrors.ToDbLog(name, session, port, MainVar.DbLogMessageType.StartRequestUsdp, 0);
                if (isModem)
                    UspdModemRequesterThread.CreateConnection(r["modemstr"].ToString(), Convert.ToInt32(r["rsport"]), Convert.ToInt32(r["speed"] is DBNull ? 9600 : r["speed"]),
                        use101, ref rs, UspdModemRequesterThread.OnComReceive, false, Convert.ToInt32(r["readtm"]), Convert.ToInt32(r["writetm"]));
                else
                {
                    client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp) { ReceiveTimeout = UspdModemRequesterThread.TIMEOUT_READ };
                    client.Connect(r["ipadres"].ToString(), Convert.ToInt32(r["ipport"]));
                }
                r.Close();
                ArrayList meters = GetUspdMeters(uspd);
                DateTime lastDate = DateTime.Today.AddDays(-MainVar.DefaulReqDeep), nowDate = DateTime.Now;
                REQUEST_TYPES type = REQUEST_TYPES.VERSION_ASK;
                int iteration = 0, reDo = 0;
                byte[] data = new byte[MainVar.LengthRequesterBuf], buf = null;
                while (type != REQUEST_TYPES.NO_REQUEST && reDo >= 0 && reDo < 3 && !IsRequestInterrupted())
                {
                    if (!REQUEST.Write(isModem, rs, client, uspd, ref iteration, ref lastDate, ref nowDate, name, ref type, use101, port, ref meters, ref reDo))
                        continue;
                    if (!REQUEST.Read(rs, client, name, ref reDo, type, use101, ref buf, data))
                        continue;
                    REQUEST_STATUS st = REQUEST.Translate(buf, useSync, minS, maxS, name, uspd, ref type, ref nowDate, ref lastDate, meters);
                    if (st == REQUEST_STATUS.REQUEST_FAIL)
                        reDo++;
                    else if (st == REQUEST_STATUS.REQUEST_COUNTINUE)
                    {
                        iteration++;
                        reDo = 0;
                    }
                }
                if (reDo < 0 || reDo >= 3)
                    res = ecErrors.ReadError;
                REQUEST.LastSend(client, rs, use101, isModem, true);
            }
            catch (ThreadAbortException)
            {
                return;
            }
            catch (Exception ex)
            {
                res = ecErrors.Exception;
                WWErrors.ToConsole(CommonResource.logRequestCriticalError, ex);
            }
            finally
            {
                if (client != null)
                    client.Close();
                WWErrors.ToDbLog("", session, port, MainVar.DbLogMessageType.EndRequestUspd, (int)res);
                if (res == ecErrors.NO_ERRORS)
                    UpdatePort(port, DateTime.Now, -1, -1);
                else
                    RequestFail(port, DateTime.MinValue);
                WWErrors.SendState(SchetRequesterThread.WM_METERS_DONE, port, 0);
            }
        }

        /// <summary>The meters of a USPD in groups of four: controller id, authentication, metering point, next read date.</summary>
        private static ArrayList GetUspdMeters(int uspd)
        {
            ArrayList res = new ArrayList();
            IDataReader r = ModuleDB.Select("select su.idcontroller, coalesce(su.auth, 0) as auth, su.idfiders, su.nextdate from t_sostavuspd su where su.iduspd = " + uspd + " order by su.idcontroller", true);
            while (r.Read())
            {
                res.Add(r["idcontroller"]);
                res.Add(r["auth"]);
                res.Add(r["idfiders"]);
                res.Add(r["nextdate"] is DBNull ? (object)"" : r["nextdate"]);
            }
            r.Close();
            return res;
        }

        /// <summary>A USPD reply is [length: 4 bytes][payload]; the payload, or null when the length does not match (101: as it is).</summary>
        public static byte[] VerifyPack(byte[] buf, int length, REQUEST_TYPES type, bool use101)
        {
            if (buf == null || length <= 0)
                return null;
            if (use101)
            {
                byte[] r = new byte[length];
                Array.Copy(buf, r, length);
                return r;
            }
            if (length < 5 || BitConverter.ToInt32(buf, 0) != length - 4)
                return null;
            byte[] payload = new byte[length - 4];
            Array.Copy(buf, 4, payload, 0, payload.Length);
            return payload;
        }

        /// <summary>
        /// Stores the data a USPD sends: [type][length: 4 bytes][statements, UTF-16][CRC16 of them];
        /// the number of statements run, or -1 when the packet is damaged or a statement fails.
        /// </summary>
        public static int UpdateBase(byte[] values, string name, int idFider = 0)
        {
            try
            {
                int len = BitConverter.ToInt32(values, 1) - 2;
                ushort crc = BitConverter.ToUInt16(values, 5 + len);
                if (len < 0 || Functions.CRC16(values, 5, 5 + len) != crc)
                    return -1;
                string[] sqls = Encoding.Unicode.GetString(values, 5, len).Split(new[] { ";\r\n", ";\n", ";" }, StringSplitOptions.RemoveEmptyEntries);
                List<string> list = sqls.Select(s => idFider > 0 ? s.Replace("{idfiders}", idFider.ToString()) : s).Where(s => s.Trim().Length > 0).ToList();
                SQLQuery.ExecNonQuery(DBToolKit.sqlConn, 0, true, list.ToArray());
                return list.Count;
            }
            catch (Exception ex)
            {
                WWErrors.ToConsole(CommonResource.cUSPD + " '" + name + "': " + ex.Message);
                return -1;
            }
        }

        /// <summary>The USPD's settings are older than its meters' (t_systemuspd.last_update against t_schet/t_sostavuspd changes): 1, else 0.</summary>
        public static int NeedToUpdateUspd(int uspd)
        {
            object v = ModuleDB.SelectScalarNE("select count(*) from t_systemuspd where iduspd = {0} and (last_update is null or last_update < coalesce((select max(modify_date) from t_sostavuspd where iduspd = {0}), last_update))", uspd);
            return v == null ? 0 : Convert.ToInt32(v);
        }

        /// <summary>The statements that give the USPD its list of meters (each one also in sqls for the log).</summary>
        public static string MakeSQLforRefreshUSPD(int uspd, ref ArrayList sqls)
        {
            StringBuilder sb = new StringBuilder("delete from meters;");
            sqls.Add("delete from meters");
            IDataReader r = ModuleDB.Select("select idcontroller, coalesce(auth, 0) as auth, idfiders from t_sostavuspd where iduspd = " + uspd, true);
            while (r.Read())
            {
                string s = string.Format("insert into meters (idcontroller, auth, idfiders) values ({0}, {1}, {2})", r["idcontroller"], r["auth"], r["idfiders"]);
                sqls.Add(s);
                sb.Append(s).Append(';');
            }
            r.Close();
            return sb.ToString();
        }

        /// <summary>An IEC 104 client that connects is polled when its address is a USPD port's.</summary>
        public static bool NeedToRequestUspd(string ip)
        {
            return GetPortIdByIp(ip) > 0;
        }

        public static long GetPortIdByIp(string ip)
        {
            object v = ModuleDB.SelectScalarNE("select min(idports) from t_ports where ipadres = '{0}' and iduspd is not null", (ip ?? "").Replace("'", "''"));
            return v == null || v is DBNull ? -1 : Convert.ToInt64(v);
        }

        /// <summary>The common address (hex) of the USPD behind an address.</summary>
        public static string GetAsduByIp(string ip)
        {
            return ModuleDB.SelectStringNE("select u.asdu from t_systemuspd u, t_ports p where p.iduspd = u.iduspd and p.ipadres = '" + (ip ?? "").Replace("'", "''") + "'");
        }

        /// <summary>The read and write timeouts (ms) of the platform of a USPD.</summary>
        public static void GetPlatformTimeouts(string asdu, ref int rtm, ref int wtm)
        {
            IDataReader r = ModuleDB.Select("select p.readtm, p.writetm from t_platform p, t_systemuspd u where u.iduspd = p.iduspd and u.asdu = '" + (asdu ?? "").Replace("'", "''") + "'", true);
            if (r.Read())
            {
                if (!(r["readtm"] is DBNull)) rtm = Convert.ToInt32(r["readtm"]);
                if (!(r["writetm"] is DBNull)) wtm = Convert.ToInt32(r["writetm"]);
            }
            r.Close();
        }

        public static void UpdatePlatform(string asdu, DateTime dt)
        {
            ModuleDB.ExecNonQuery("update t_platform set lastconn = " + MainVar.DateToDateTimeFormat(dt) + " where iduspd in (select iduspd from t_systemuspd where asdu = '" + (asdu ?? "").Replace("'", "''") + "')");
        }

        /// <summary>The requests of an IEC 60870-5-104 session: a general interrogation, then the class 2 data of each platform (all when null).</summary>
        public static void MakeIecRequestList(IEC104 iec, ArrayList platforms, int idPort)
        {
            iec.AddRequestUC(UserClass.UserClass1);
            if (platforms == null)
                iec.AddRequestUC(UserClass.UserClass2);
            else
                foreach (object np in platforms)
                    iec.AddRequestUC(UserClass.UserClass2, np.ToString());
        }

        /// <summary>After a USPD session: the interval values are recalculated from the readings received.</summary>
        public static void RecalcPokaz(string asdu, ArrayList platforms, int idPort)
        {
            IDataReader r = ModuleDB.Select("select distinct s.idschet, s.idfiders from t_sostavuspd su, t_systemuspd u, t_schet s where su.iduspd = u.iduspd and u.asdu = '"
                + (asdu ?? "").Replace("'", "''") + "' and s.idfiders = su.idfiders and s.dt_end is null", true);
            List<int[]> list = new List<int[]>();
            while (r.Read())
                list.Add(new[] { Convert.ToInt32(r["idschet"]), Convert.ToInt32(r["idfiders"]) });
            r.Close();
            foreach (int[] m in list)
                SchetRequesterThread.RecalcGrFromPakaz(m[0], m[1], false, false);
        }
        #endregion
    }
}
