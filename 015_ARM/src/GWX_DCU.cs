/*
 * Reads meter readings and meter event logs from a data concentrator through HTTP GET requests to
 * its REST API, and writes them to the database. HandShake must run first: it calls LoadChannels
 * to build Channels, one Channel per active meter linked to this device. When auto-add is enabled,
 * the first successful handshake also asks the concentrator for its meter list, inserts any
 * unknown meters and reloads Channels. LoadArchiveData and LoadLogEventData then parse JSON arrays
 * of records, match each record to a Channel by serial number and collect stored-procedure calls.
 * They hand those calls to ExecSqls through queryResult. While readAllMeter is set, one request
 * covers all meters and the reply is filtered per channel; otherwise each channel makes its own
 * request.
 */
using ARM.Properties;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace ARM
{
    public class GWX_DCU : MeterDevice
    {
        /// <summary>
        /// Holds host and port together; every REST URL is built from it, so the port must already
        /// be appended.
        /// </summary>
        private readonly string IPAddr;
        /// <summary>
        /// When set, HandShake does not fail on an empty meter list, and it asks the concentrator
        /// for its meter list so that HandleMeterList can insert the missing meters.
        /// </summary>
        private readonly bool AutoAddMeters = false;
        /// <summary>
        /// Stays null until LoadChannels runs, so any Load method called before HandShake fails;
        /// each LoadChannels call replaces the whole list.
        /// </summary>
        private ArrayList Channels;
        /// <summary>
        /// Coalesce makes an empty table yield 1 instead of null; for example, a highest idfiders
        /// of 41 yields 42.
        /// </summary>
        private const string sqlSelMaxId = "select coalesce( (select max({0}) + 1 from {1}), 1)";
        /// <summary>
        /// Names are placed inside quoted SQL literals, which is why AddMeter replaces apostrophes
        /// before formatting.
        /// </summary>
        private const string sqlInsertConfTree = "insert into t_conftree (idnode, parentref, typedenom, nodename, objref, sortnum, etype) values ({0},{1},'{2}','{3}',{4},{5},2)";
        private const string sqlInsertFider = "insert into t_fiders (idobjects, idtypefider, idfiders, namefider, data_set, etype) values(0,10, {0},'{1}',{2}, 2)";
        /// <summary>
        /// Placeholder {2} fills both idtypeschet and idsubtypeschet, {8} is the idgrcom column,
        /// and drmeter is fixed at 15.
        /// </summary>
        private const string sqlInsertMeter = "insert into t_schet (idschet, idfiders, idtypeschet, idgrcom, serial, dt_start, drmeter, isactive, descr,callnum,idsubtypeschet) values({0},{1},{2},{8},{3},{4},15,{5},'{6}',{7},{2})";
        /// <summary>
        /// Links the new meter's fider under the master fider, with channel, dr and koef all fixed
        /// at 1.
        /// </summary>
        private const string sqlInsertPortLink = "insert into t_fiderlink (idmaster,idslave,channel,dr,koef) values ({0},{1},1,1,1)";

        /// <summary>
        /// One linked meter as read by LoadChannels; the archive and event loaders use it to filter
        /// concentrator records and to address database rows.
        /// </summary>
        private class Channel
        {
            /// <summary>
            /// First argument of every AddToData and AddToLog call, so readings are stored against
            /// the meter's fider, not the meter id.
            /// </summary>
            public int idSlaveFider;
            public int idSlaveMeter;
            /// <summary>
            /// Compared with the "nzav" field of each JSON record to pick this meter's records out
            /// of a shared reply.
            /// </summary>
            public ulong serial;
            public byte type;
            /// <summary>
            /// A stored drmeter of 0 is replaced by 15 when loading.
            /// </summary>
            public int drMeter;
            /// <summary>
            /// Value of the meter's command group in sp_grcom; LoadArchiveData turns it into a
            /// minute span to round reading timestamps.
            /// </summary>
            public int period;
            /// <summary>
            /// The need flags come from t_schetextparam rows for idtable 5, 1, 2, 6, 3 and 4
            /// (needCur, needAU, needGR, needGRPok, needSOB, needParam). A missing row counts as
            /// active.
            /// </summary>
            public bool needCur;
            public bool needAU;
            public bool needGR;
            public bool needGRPok;
            public bool needSOB;
            public bool needParam;
            /// <summary>
            /// Taken from callnum, with 0 when that is null, and sent as the ids query parameter in
            /// per-channel requests.
            /// </summary>
            public string kvkId;
        }

        /// <summary>
        /// Fills the connection settings from the device row; the base constructor is passed the
        /// same reader first.
        /// </summary>
        public GWX_DCU(IDataReader myRead, Connect con) : base(myRead, con)
        {
            // No port is opened for this device; each data exchange is a separate HTTP request
            // made by SendRequest.
            isNeedPortConnect = false;
            deviceType = 1;
            useTimeRequest = false;
            capt = "GWX_DCU " + myRead["serial"];
            IPAddr = myRead["ipadres"].ToString();
            // A stored port of "0" falls back to 8080, so ipport 0 gives host:8080 and ipport 9000
            // gives host:9000.
            if (myRead["ipport"].ToString() == "0")
                IPAddr += ":8080";
            else
                IPAddr += ":" + myRead["ipport"];
            // The parameter is compared as the string "1", so any other value, or a missing key,
            // leaves auto-add off.
            if (MeterParam.ContainsKey("AUTO_METER_LIST") && MeterParam["AUTO_METER_LIST"].ToString() == "1")
                AutoAddMeters = true;

            // Replies covering every meter can exceed the serializer's default length limit, so
            // the limit is raised to the maximum.
            serializer.MaxJsonLength = int.MaxValue;
        }

        /// <summary>
        /// Stays true until a handshake ends with at least one channel, so the auto-add query is
        /// retried on every handshake until then.
        /// </summary>
        private bool first = true;
        private readonly JavaScriptSerializer serializer = new JavaScriptSerializer();
        /// <summary>
        /// Chooses between one shared request per day and one request per channel in both Load
        /// methods.
        /// </summary>
        private bool readAllMeter = true;

        /// <summary>
        /// Builds Channels from the database links under idFider; on an error it only logs, so
        /// channels read before the failure remain in the list.
        /// </summary>
        private void LoadChannels()
        {
            Channels = new ArrayList();

            try
            {
                // Joins the links with the meters that have no end date and with their command
                // groups. The six left joins on t_schetextparam for this PortID supply the need
                // flags, and coalesce turns a missing row into 1.
                string query =  @"select l.*, m.serial,  coalesce(m.callnum,0) as callnum, " +
                                @" m.idSchet, m.idTypeSchet, m.drmeter, gr.value as periodgr, "+
                                @" coalesce(p1.active, 1) as needAU, coalesce(p2.active, 1) as needGR, coalesce(p6.active, 1) as needGRPok, coalesce(p3.active, 1) as needSOB, coalesce(p4.active, 1) as needParam, coalesce(p5.active, 1) as needCur" +
                                @" from t_FiderLink l, sp_grcom gr, t_schet m" +
                                @" left join t_schetextparam p1 on m.idschet=p1.idschet and p1.idtable=1 and p1.idport=" + PortID + 
                                @" left join t_schetextparam p2 on m.idschet=p2.idschet and p2.idtable=2 and p2.idport=" + PortID + 
                                @" left join t_schetextparam p3 on m.idschet=p3.idschet and p3.idtable=3 and p3.idport=" + PortID + 
                                @" left join t_schetextparam p4 on m.idschet=p4.idschet and p4.idtable=4 and p4.idport=" + PortID + 
                                @" left join t_schetextparam p5 on m.idschet=p5.idschet and p5.idtable=5 and p5.idport=" + PortID +
                                @" left join t_schetextparam p6 on m.idschet=p6.idschet and p6.idtable=6 and p6.idport=" + PortID +
                                @" where l.idSlave=m.idFiders and m.dt_end is null and m.idgrcom=gr.idgrcom and l.idMaster=" + idFider;
                // When the device is limited to sub-devices, only the fiders of those meters are
                // loaded.
                if (SubDevices != null && SubDevices.Count > 0)
                    query += " and l.idslave in (select idfiders from t_schet where idschet in (" + SubDevicesString + "))";
                query += " order by channel";

                if (useDump)
                    WWErrors.ToConsole(CommonResource.logCreateMeterList, this);

                IDataReader myRead = null;
                try
                {
                    DBToolKit.sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
                    myRead = SQLQuery.Select(query, DBToolKit.sqlConn, true);
                    while (myRead.Read())
                    {
                        // Any unparsable numeric column throws, which ends the read loop and
                        // reaches the outer catch.
                        var chan = new Channel
                        {
                            idSlaveFider = int.Parse(myRead["idSlave"].ToString()),
                            idSlaveMeter = int.Parse(myRead["idSchet"].ToString()),
                            serial = ulong.Parse(myRead["serial"].ToString()),
                            type = byte.Parse(myRead["idTypeSchet"].ToString()),
                            drMeter = myRead["drmeter"].ToString() == "0" ? 15 : int.Parse(myRead["drmeter"].ToString()),
                            period = int.Parse(myRead["periodgr"].ToString()),
                            needAU = myRead["needAU"].ToString() == "1",
                            needGR = myRead["needGR"].ToString() == "1",
                            needGRPok = myRead["needGRPok"].ToString() == "1",
                            needSOB = myRead["needSOB"].ToString() == "1",
                            needParam = myRead["needParam"].ToString() == "1",
                            needCur = myRead["needCur"].ToString() == "1",
                            kvkId = myRead["callnum"].ToString()
                        };
                        Channels.Add(chan);
                    }
                    myRead.Close();
                }
                finally
                {
                    // Closes the reader when Read or a Parse call threw before the normal Close
                    // ran.
                    if(myRead != null && !myRead.IsClosed)
                        myRead.Close();
                }

                if (Config.Instance.useDump_)
                    WWErrors.ToConsole(string.Format(CommonResource.logMeterSelected, Channels.Count), this);

            }
            catch (Exception Err)
            {
                WWErrors.ToConsole(CommonResource.logErrorMeterListCreate, Err);
            }
        }
        private bool SendRequest(string ipAddr, string func, string param, out string result)
        {
            var url = $"http://{ipAddr}/rest/{func}{(string.IsNullOrEmpty(param) ? "" : "?" + param)}";
            try
            {
                if (useDump)
                    WWErrors.ToConsole("S-> " + url);

                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                // The same ReadTimeout bounds both the wait for the response and the reading of
                // the body.
                req.Timeout = (int)ReadTimeout;
                req.ReadWriteTimeout = (int)ReadTimeout;
                req.Method = "GET";
                using (HttpWebResponse response = (HttpWebResponse)req.GetResponse())
                {
                    var resp = new System.IO.StreamReader(response.GetResponseStream());
                    result = resp.ReadToEnd(); 
                }
                return true;
            }
            catch (Exception e)
            {
                WWErrors.ToConsole(Capt + CommonResource.cReadError, e);
                result = e.Message; 
                return false;
            }
        }

        /// <summary>
        /// Reloads the channels each time and sets handshake only when at least one channel exists
        /// after any auto-add.
        /// </summary>
        public override void HandShake(int repeat)
        {
            handshake = false;

            try
            {
                LoadChannels();

                // Without auto-add an empty list cannot change during this call, so the handshake
                // fails at once.
                if (Channels.Count == 0 && !AutoAddMeters)
                {
                    WWErrors.ToConsole(CommonResource.logNoMeterForReq); 
                    handshake = false;
                    return;
                }

                handshake = true;

                // handshake is always true here, so this block runs only on the first handshake
                // that reaches it.
                if (first && handshake)
                {
                    try
                    {
                        if (AutoAddMeters)
                        {
                            WWErrors.ToConsole(CommonResource.logAutoMeterListUpdate);
                            if (SendRequest(IPAddr, "network", "", out var result))
                            {
                                // Expects a JSON array of objects that carry meterNumber,
                                // meterType, deviceLocation and kvkId. Channels is reloaded so the
                                // newly inserted meters are polled. Any error in this block is
                                // swallowed, and the count check below decides the result.
                                var re = serializer.Deserialize<Dictionary<string, object>[]>(result);
                                HandleMeterList(re);
                                LoadChannels();
                            }
                        }
                    }
                    catch { }
                }

                if (Channels.Count == 0)
                {
                    WWErrors.ToConsole(CommonResource.logNoMeterForReq); 
                    handshake = false;
                }
                else
                {
                    // Cleared only on success, so a later handshake does not repeat the meter-list
                    // request.
                    first = false;
                }
            }
            catch (Exception Err)
            {
                WWErrors.ToConsole(Capt + CommonResource.cConnectionError, Err);
            }
        }

        /// <summary>
        /// No connection is kept between requests, so closing only logs and resets handshake.
        /// </summary>
        public override void Close()
        {
            try
            {
                WWErrors.ToConsole(CommonResource.logMeterClose.Trim() + " ", this);
                if (handshake)
                {
                    handshake = false;
                }
            }
            catch
            {
            }
            finally
            {
                handshake = false;
            }
        }

        /// <summary>
        /// The concentrator's clock is not read: once handshaken this returns the local computer
        /// time, and otherwise an error is raised with the read-time message.
        /// </summary>
        public override DateTime GetTime()
        {
            try
            {
                if (!handshake)
                    throw new Exception("");
                return DateTime.Now;
            }
            catch (Exception e)
            {
                throw WWErrors.CatchException(e, true, true, Capt + ": " + CommonResource.cReadDateTimeError);
            }
        }

        public override void SetTime(DateTime newTime)
        {
        }

        /// <summary>
        /// While readAllMeter is set, this steps one day at a time from the resume date up to now.
        /// Each step makes one lastValues request for that day and stores each channel's readings.
        /// Without readAllMeter, each channel makes one request from its own last date and the loop
        /// ends after one pass.
        /// </summary>
        public override void LoadArchiveData()
        {
            try
            {
                string request = null;
                Dictionary<string, object>[] data = null;
                var param = "";
                var date = DateTime.MinValue;
                var sqlResult = new List<string>();
                // This local first, not the field, makes the resume date be computed only on the
                // first pass of the loop.
                var first = true;

                while (date < DateTime.Now)
                {
                    if (readAllMeter)
                    {
                        if (first)
                        {
                            string chIds;
                            // With more than 10 channels a subquery over all links of this master
                            // replaces the literal id list, so the SQL text does not grow with the
                            // meter count.
                            if (Channels.Count > 10)
                                chIds = $"select idslave from t_fiderlink where idmaster={idFider}";
                            else
                                chIds = string.Join(",", Channels.Cast<Channel>().Select(ch => ch.idSlaveFider).ToArray());
                            // Finds the newest stored reading with dr 2501 and a non-null zn1
                            // across all linked fiders, so one date drives the request for every
                            // meter.
                            var dt = SQLQuery.SelectScalar($"Select max(dt) from d_autoread where idFiders in ({chIds}) and dr={2501} and zn1 is not null", DBToolKit.sqlConn);
                            if (dt is DateTime day)
                            {
                                // A last reading at 14:30 resumes from the next midnight, while
                                // one at exactly midnight resumes on that same day and requests it
                                // again.
                                if(day.Hour > 0 || day.Minute > 0 || day.Second > 0) // Если дата последних данных не на начале дня, то добавляем один день.
                                    date = day.Date.AddDays(1);
                                else
                                    date = day.Date;
                            }
                            else
                                date = GetLastDataAutoread(idDevice, PortID);

                            first = false;
                        }

                        // "date=2019-12-13%2023:00"
                        WWErrors.ToConsole(CommonResource.logLoadArchiveData + " " + date.ToString(MainVar.cDT));
                        // The requested time is shifted by half of meterInterval minutes; with
                        // meterInterval 60, the midnight of the date is requested as 00:30.
                        param = $"date={date.AddMinutes(meterInterval/2).ToString("yyyy-MM-dd HH:mm")}";

                        // A failed request ends the whole day loop; days already stored are kept.
                        if (!SendRequest(IPAddr, "lastValues", param, out request))
                        {
                            break;
                        }
                        data = serializer.Deserialize<Dictionary<string, object>[]>(request);
                    }

                    foreach (Channel ch in Channels)
                    {
                        if (ch.needAU)
                        {
                            try
                            {
                                if (!readAllMeter)
                                {
                                    // Per-channel mode resumes from this meter's own last dr 2501
                                    // value. A date of today or later is skipped unless the
                                    // channel also needs current values.
                                    date = GetLastDateExt(26, ch.idSlaveFider, ch.idSlaveMeter, 0,
                                        2501, out _, out _);
                                    if (date >= DateTime.Today && !ch.needCur)
                                        continue;
                                    WWErrors.ToConsole(
                                        $"SN-{ch.serial} : " + CommonResource.logLoadArchiveDataFromDate.Trim() + " " +
                                        date);

                                    param = $"&ids={ch.kvkId}&date={date.ToString("yyyy-MM-dd HH:mm")}";
                                }

                                // In shared mode the day's reply is reused for every channel, so
                                // no request is made here.
                                if (readAllMeter || SendRequest(IPAddr, "lastValues", param, out request))
                                {
                                    if (!readAllMeter)
                                        data = serializer.Deserialize<Dictionary<string, object>[]>(request);
                                    if (data != null)
                                        foreach (var d in data)
                                        {
                                            DateTime t;
                                            // Records for other meters, and timestamps that do not
                                            // match the exact format, are skipped. An unparsable
                                            // nzav throws into the per-channel catch, which
                                            // abandons the rest of that channel's records.
                                            if (ulong.Parse(d["nzav"].ToString()) == ch.serial &&
                                                DateTime.TryParseExact(d["unixtime"].ToString(), "yyyy-MM-dd HH:mm:ss",
                                                    null, DateTimeStyles.None, out t))
                                            {
                                                // In per-channel mode only records newer than the
                                                // resume date are kept, which avoids storing the
                                                // last known value again.
                                                if (readAllMeter || (t > date))
                                                {
                                                    // The reading is converted with the invariant
                                                    // culture so the SQL text always uses a point as the
                                                    // decimal separator.
                                                    DateTime tt = t.RoundToNearest(new TimeSpan(0, ch.period, 0));
                                                    var pokaz = Convert.ToDecimal(d["pokaz"], CultureInfo.InvariantCulture)
                                                        .ToString(CultureInfo.InvariantCulture);
                                                    // When the rounded time falls on midnight, the
                                                    // rounded value is stored in the date format;
                                                    // otherwise the unrounded time is stored in the full
                                                    // time format.
                                                    if (tt.Hour == 0 && tt.Minute == 0)
                                                        sqlResult.Add(MainVar.MakeExecSQL("AddToData",
                                                            ch.idSlaveFider + ",'" + tt.ToString(MainVar.cDT) + "'," +
                                                            pokaz + ",1,1," + 2501 + ",8,0,255,1,0"));
                                                    else
                                                        sqlResult.Add(MainVar.MakeExecSQL("AddToData",
                                                            ch.idSlaveFider + ",'" + t.ToString(MainVar.cDTime) + "'," +
                                                            pokaz + ",1,1," + 2501 + ",8,0,255,1,0"));
                                                }
                                            }
                                        }
                                }

                                // Per-channel mode writes after each channel and clears the batch,
                                // so one channel's failure cannot drop rows already stored.
                                if (!readAllMeter && sqlResult.Count > 0)
                                {
                                    queryResult = sqlResult.ToArray();
                                    ExecSqls();
                                    GetAuOK = true;
                                    sqlResult.Clear();
                                }
                            }
                            catch (Exception e)
                            {
                                WWErrors.ToConsole(CommonResource.logErrDataParse.Trim() + " (" +
                                                   ch.serial + ") :" + e.Message);
                            }
                        }
                    }

                    // In shared mode the rows collected so far are written once per day, after all
                    // channels have been matched.
                    if (readAllMeter && sqlResult.Count > 0)
                    {
                        queryResult = sqlResult.ToArray();
                        ExecSqls();
                        GetAuOK = true;
                    }

                    // Per-channel mode has already covered every channel from its own date, so it
                    // leaves after one pass.
                    date = date.AddDays(1);
                    if (!readAllMeter)
                        break;
                }
            }
            catch (Exception e)
            {
                var s = Capt + CommonResource.cReadArchiveError;
                throw WWErrors.CatchException(e, true, true, s);
            }
        }

        public override void LoadProfileData()
        {

        }

        public override void LoadEnergyParam()
        {
        }

        /// <summary>
        /// Stores concentrator error records through AddToLog for channels with needSOB. In shared
        /// mode one meterErrors request serves all channels, and a failure returns quietly.
        /// Otherwise each channel requests its own records from its last journal date.
        /// </summary>
        public override void LoadLogEventData()
        {
            try
            {
                string request = null;
                Dictionary<string, object>[] data = null;
                var sqlResult = new List<string>();

                if (readAllMeter)
                {
                    if (!SendRequest(IPAddr, "meterErrors", "", out request))
                        return;
                    data = serializer.Deserialize<Dictionary<string, object>[]>(request);                   
                }

                foreach (Channel ch in Channels)
                {
                    if (ch.needSOB)
                    {
                        var param = "";
                        // The last journal date is read in both modes, because it is also the
                        // filter applied to the records below.
                        var dt = GetLastDataJurnal(ch.idSlaveMeter, 0);
                        if (!readAllMeter)
                        {
                            WWErrors.ToConsole($"SN-{ch.serial} : " + CommonResource.logLoadLogEventData, this);

                            param = $"&ids={ch.kvkId}&date={dt.ToString("yyyy-MM-dd HH:mm")}";
                        }

                        if (readAllMeter || SendRequest(IPAddr, "meterErrors", param, out request))
                        {
                            if (!readAllMeter)
                                data = serializer.Deserialize<Dictionary<string, object>[]>(request);
                            if (data != null)
                                foreach (var d in data)
                                {
                                    DateTime t;
                                    if (ulong.Parse(d["nzav"].ToString()) == ch.serial &&
                                        DateTime.TryParseExact(d["unixtime"].ToString(), "yyyy-MM-dd HH:mm:ss", null,
                                            System.Globalization.DateTimeStyles.None, out t))
                                    {
                                        // The comparison includes equality, so a record at exactly
                                        // the last stored time is passed to AddToLog again.
                                        if (t >= dt)
                                        {
                                            // errorNo must be an integer; otherwise the exception
                                            // reaches the outer catch and aborts the whole event
                                            // load.
                                            var code = int.Parse(d["errorNo"].ToString());
                                            sqlResult.Add(MainVar.MakeExecSQL("AddToLog",
                                                ch.idSlaveFider + $",'{t.ToString(MainVar.cDTimeMiSec)}'," + code));
                                        }
                                    }
                                }
                        }

                        if (!readAllMeter && sqlResult.Count > 0)
                        {
                            queryResult = sqlResult.ToArray();
                            ExecSqls();
                            sqlResult.Clear();
                        }
                    }

                }

                if (readAllMeter && sqlResult.Count > 0)
                {
                    queryResult = sqlResult.ToArray();
                    ExecSqls();
                }
            }
            catch (Exception e)
            {
                string s = Capt + CommonResource.cReadEventsError;
                throw WWErrors.CatchException(e, true, true, s);
            }
        }

        /// <summary>
        /// Inserts into the database each concentrator meter that has no active t_schet row with
        /// the same serial and type 12. New meters go under the root node from
        /// GetRootNodeForDCUMeters. A failure on one meter is logged with its meterNumber, when
        /// present, and the loop goes on.
        /// </summary>
        private void HandleMeterList(Dictionary<string, object>[] mList)
        {
            if (mList == null || mList.Length == 0)
                return;

            var confTreeNodeId = GetRootNodeForDCUMeters();

            foreach (Dictionary<string, object> meter in mList)
            {
                try
                {
                    const int idTypeSchet = 12;
                    // The serial is parsed as an unsigned number, so a non-numeric meterNumber
                    // throws and is logged before anything is inserted.
                    if (ModuleDB.SelectScalarNE("select idschet from t_schet where serial={0} and idtypeschet={1} and dt_end is null", ulong.Parse(meter["meterNumber"].ToString(), CultureInfo.InvariantCulture), idTypeSchet) == null)
                        AddMeter(meter, IdFider, idTypeSchet, confTreeNodeId);
                }
                catch (Exception e)
                {
                    WWErrors.ToConsole(CommonResource.cError + " " + CommonResource.cbAutoRefresh + " " + (meter.TryGetValue("meterNumber", out var num) ? num : null) + " :" + e.Message);
                }
            }
        }

        /// <summary>
        /// Creates one meter in this order: fider, meter, tree nodes for both, link to the master
        /// fider, extension parameters, and a channel row. It returns the new meter id. Every id is
        /// the column maximum plus one, taken just before its insert.
        /// </summary>
        public static int AddMeter(Dictionary<string, object> meter, int masterId, int idTypeSchet, int confTreeNodeId)
        {
            // Apostrophes become backticks because these values are placed inside quoted SQL
            // literals.
            var id = meter["meterType"].ToString().Replace('\'', '`');
            // Parsing and re-formatting drops leading zeros, so "000123" is stored as 123, and a
            // non-numeric value throws before any insert.
            var sn = ulong.Parse(meter["meterNumber"].ToString(), CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
            var cap = meter["deviceLocation"].ToString().Replace('\'', '`');
            WWErrors.ToConsole(CommonResource.mnAddMeter + " '" + id + "' " + sn);

            var oFiderId = ModuleDB.SelectScalar(sqlSelMaxId, "idfiders", "t_fiders");
            var oMeterId = ModuleDB.SelectScalar(sqlSelMaxId, "idschet", "t_schet");

            var date = DateTime.Today;
            // Subtracting Day minus one days gives the first day of the current month; on the
            // 17th, 16 days are taken away.
            var dataset = MainVar.DateToDateTimeFormat(date.AddDays(-DateTime.Today.Day + 1));
            // Вставка в Т_раторы
            ModuleDB.ExecNonQuery(string.Format(sqlInsertFider,
                /* 0 */oFiderId,
                /* 1 */cap + " " + id,
                /* 2 */dataset));
            // Вставка в Т_счетчиков
            if (!int.TryParse(meter["kvkId"].ToString(), out int kvkId))
                kvkId = -1;
            // A kvkId that is not an integer becomes -1, which is written as SQL null in callnum;
            // the command group is fixed at 50.
            ModuleDB.ExecNonQuery(string.Format(sqlInsertMeter,
                /* 0 */oMeterId,
                /* 1 */oFiderId, /* 2 */idTypeSchet,
                /* 3 */sn,
                /* 4 */dataset,
                /* 5 */1,
                /* 6 */"",
                /* 7 */kvkId == -1 ? "null" : kvkId.ToString(),
                /* 8 */50));

            // Добавляем Т_раторы в дерево конфигурации
            var idnode = ModuleDB.SelectScalar(sqlSelMaxId, "idnode", "t_conftree");
            // The fider node uses idnode as both its id and its sort number. The meter node
            // becomes its child, with a subquery id that is the highest node plus one and a sort
            // number of idnode plus 1.
            ModuleDB.ExecNonQuery(string.Format(sqlInsertConfTree,
                /* 0 */idnode,
                /* 1 */confTreeNodeId,
                /* 2 */"FIDER",
                /* 3 */cap + " " + id,
                /* 4 */oFiderId,
                /* 5 */idnode));
            // Добавляем Т_счетчиков
            ModuleDB.ExecNonQuery(string.Format(sqlInsertConfTree,
                /* 0 */"(select max(idnode) + 1 from t_conftree)",
                /* 1 */idnode,
                /* 2 */"METER",
                /* 3 */sn,
                /* 4 */oMeterId,
                /* 5 */(int)idnode + 1));
            // Линк
            ModuleDB.ExecNonQuery(string.Format(sqlInsertPortLink, masterId, (int)oFiderId));

            // Вставляем доп. параметры Т_раторов
            InsertMeterExtParam((int)oMeterId);
            // Вставляем настройки каналов для отображения на вкладке Регистраци
            ModuleDB.ExecNonQuery($"INSERT INTO t_channels_fiders(noderef, fiderref) VALUES({-9},{(int)oFiderId})");

            // Returns the meter id taken before the insert, which is the id used in every row
            // above.
            return (int)oMeterId;
        }

        /// <summary>
        /// Replaces all extension rows of the meter with five rows for port 0. The idtable values
        /// map to the Channel flags: 1 needAU, 2 needGR, 3 needSOB, 4 needParam, 5 needCur. Tables
        /// 5, 1 and 3 are active, with depth 30 for 1 and 3, and tables 2 and 4 are inactive.
        /// Deleting first lets the call be repeated without duplicate rows.
        /// </summary>
        public static void InsertMeterExtParam(int meterId)
        {
            ModuleDB.ExecNonQuery($"delete from t_schetextparam where idschet={meterId}");
            ModuleDB.ExecNonQuery($"insert into t_schetextparam (idschet, idtable, active, deep, idport) values ({meterId},{5},{1},{0},0)");
            ModuleDB.ExecNonQuery($"insert into t_schetextparam (idschet, idtable, active, deep, idport) values ({meterId},{1},{1},{30},0)");
            ModuleDB.ExecNonQuery($"insert into t_schetextparam (idschet, idtable, active, deep, idport) values ({meterId},{2},{0},{0},0)");
            ModuleDB.ExecNonQuery($"insert into t_schetextparam (idschet, idtable, active, deep, idport) values ({meterId},{3},{1},{30},0)");
            ModuleDB.ExecNonQuery($"insert into t_schetextparam (idschet, idtable, active, deep, idport) values ({meterId},{4},{0},{0},0)");
        }
    }
}
