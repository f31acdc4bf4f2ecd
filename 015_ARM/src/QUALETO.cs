/*
 * Polls a data concentrator over TCP through the QualeTo Protocol client. It reads autoread
 * values, load profiles, quality parameters and event journals for the meters linked to this
 * device, and writes them to the database as queued stored-procedure calls. HandShake has to run
 * first: it connects and reads the firmware version, which decides whether whole-concentrator bulk
 * reads may be used. On its first successful run it may also copy the concentrator's meter list
 * into the database and push the database's read settings back. Each Load method tries one bulk
 * request for all meters, then falls back to per-meter requests for channels the bulk pass could
 * not cover. The Channels list, the single client connection and the shared reconnect counter tie
 * these steps together.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using QualeTo;

namespace ARM
{
    /// <summary>
    /// A MeterDevice for one concentrator. The base class supplies the port, the fider id, the
    /// parameter table (MeterParam) and the queued-SQL mechanism (queryResult plus ExecSqls), all
    /// of which this class relies on.
    /// </summary>
    public class QUALETO : MeterDevice
    {
        /// <summary>
        /// Holds the per-meter state built by loadChannels from one row of its query. The Load
        /// methods then set and clear needReread and setLastDCU on these objects in place.
        /// </summary>
        class Channel
        {
            /// <summary>
            /// The slave fider id of the meter. Every AddToData, AddToQuality and AddToLog row is
            /// written against this id, and SetLastDCU keys its parameters on it.
            /// </summary>
            public int idSlaveFider;
            public int idSlaveMeter;
            /// <summary>
            /// Meter serial as stored in t_schet. Bulk results are matched to channels by comparing
            /// it with each record's serial, and it is sent as mSerial in per-meter requests.
            /// </summary>
            public UInt64 serial;
            public byte type;
            /// <summary>
            /// Bit mask checked by needDr. Bits 1, 2, 4 and 8 enable dr values 1 to 4. A stored 0
            /// is turned into 15 on load, so such a meter is read for all four.
            /// </summary>
            public int drMeter;
            /// <summary>
            /// The need* flags come from the t_schetextparam rows for this port, with table 1
            /// mapped to needAU, 2 to needGR, 3 to needSOB, 4 to needParam, 5 to needCurDay and 7
            /// to needGrPar. A missing row counts as enabled.
            /// </summary>
            public bool needAU;
            public bool needGR;
            public bool needSOB;
            public bool needParam;
            public bool needCurDay;
            public bool needGrPar;
            /// <summary>
            /// Depths in days from the same rows, defaulting to 30. This class only compares them
            /// with the concentrator's parameters in SendMeterParamToDC; the Load methods do not
            /// use them to limit requests.
            /// </summary>
            public int deepAU;
            public int deepGR;
            public int deepSOB;
            public int deepGrPar;
            /// <summary>
            /// Set by a bulk pass when the meter's stored data is older than DeepForAll days, so
            /// the per-meter pass that follows reads this meter individually. Cleared for all
            /// channels at the start of every Load method that has a bulk pass.
            /// </summary>
            public bool needReread;
            /// <summary>
            /// Set when autoread rows were queued for this meter. SetLastDCU records this port as
            /// the meter's last reading point only for channels with this flag, and then clears it.
            /// </summary>
            public bool setLastDCU;
        }    
        /// <summary>
        /// Single protocol client for the life of the object. Connect, reconnect, login and every
        /// data request go through it, and its ErrMessage string carries the reason for a failed
        /// call.
        /// </summary>
        private readonly Protocol client;
        private readonly string IPAddr;
        private readonly int IPPort;
        /// <summary>
        /// Firmware version read once in HandShake. It is kept after that, so later handshakes skip
        /// the read. It also gates bulk reads, the meter-list call and firmware updates.
        /// </summary>
        private string DcSwVersion;
        /// <summary>
        /// ArrayList of Channel objects, rebuilt by loadChannels. The Load methods replace entries
        /// by index after changing them, and SetLastDCU walks it.
        /// </summary>
        private ArrayList Channels;
        /// <summary>
        /// Meter list last fetched from the concentrator by GetMeterList. HandleMeterList and
        /// SendMeterParamToDC both work on it, and the latter changes its parameter lists before
        /// sending them back.
        /// </summary>
        private List<cMeter> mList;
        private readonly cUserData cUser;
        private readonly bool AutoAddMeters;
        /// <summary>
        /// Day the meter list was last read, persisted as the AP_LAST_READ_ML parameter. HandShake
        /// rereads the list on automatic runs only when this differs from today.
        /// </summary>
        private DateTime LastReadMeterList;
        private readonly bool UpdateMeterReadParam;
        private readonly bool UpdateDCUFW;
        /// <summary>
        /// CanAllAutoread and CanAllProfileEvQu are set from the firmware version in HandShake and
        /// enable the bulk paths. isManualReq is set in loadChannels when only some of the linked
        /// meters were selected, and it disables every bulk path.
        /// </summary>
        private bool CanAllAutoread, CanAllProfileEvQu, isManualReq;
        /// <summary>
        /// Day window for bulk requests, overridable by DC12_DeepForAll. A negative value disables
        /// all bulk paths. A meter whose stored data is older than this many days is read
        /// individually.
        /// </summary>
        private readonly int DeepForAll = 3;
        /// <summary>
        /// Reconnect attempts since the last successful response, shared by all Load methods.
        /// Reconnecting stops once it reaches Repeat, and any successful response resets it to 0.
        /// </summary>
        private int ReconnectCnt;

        /// <summary>
        /// SQL templates filled with string.Format. Text values are passed through SqlText first so
        /// embedded quotes are doubled.
        /// </summary>
        const string sqlInsertConfTree = "insert into t_conftree (idnode, parentref, typedenom, nodename, objref, sortnum, etype) values ({0},{1},'{2}','{3}',{4},{5},1)";
        const string sqlInsertFider = "insert into t_fiders (idobjects, idtypefider, idfiders, namefider, data_set) values(0,{0},{1},'{2}',{3})";
        /// <summary>
        /// Placeholder {2}, the meter type, fills both idtypeschet and idsubtypeschet, and {8} is
        /// the idgrcom looked up by AddMeter. drmeter is fixed at 15, so a new meter has all four
        /// dr bits that needDr checks.
        /// </summary>
        const string sqlInsertMeter = "insert into t_schet (idschet, idfiders, idtypeschet, idgrcom, serial, dt_start, drmeter, isactive, descr,callnum,idsubtypeschet) values({0},{1},{2},{8},{3},{4},15,{5},'{6}',{7},{2})";
        /// <summary>
        /// Links a slave fider to the master fider with channel, dr and koef fixed at 1. The
        /// master's link rows are what loadChannels reads.
        /// </summary>
        const string sqlInsertPortLink = "insert into t_fiderlink (idmaster,idslave,channel,dr,koef) values ({0},{1},1,1,1)";
        const string sqlInsertParam = "insert into t_schetparam (idschet, paramname, val) values ({0},'{1}','{2}')";
        /// <summary>
        /// Parameters are replaced by deleting the named row and then inserting it, because there
        /// is no update template.
        /// </summary>
        const string sqlDeleteParam = "delete from t_schetparam where idschet={0} and paramname='{1}'";
        const string sqlInsertFiderParam = "insert into t_fidersparam(idfiders, paramname, val) values ({0},'{1}','{2}')";

        /// <summary>
        /// Parameter names in t_fidersparam that SetLastDCU uses to remember, per fider, the
        /// current and previous reading point and when each was last used.
        /// </summary>
        static string cLAST_POINT1 = "LAST_POINT1";
        static string cLAST_POINT2 = "LAST_POINT2";
        static string cLAST_DT1 = "LAST_DT1";
        static string cLAST_DT2 = "LAST_DT2";

        /// <summary>
        /// Reads connection settings and option flags from the device row and its MeterParam table.
        /// It does not connect; HandShake does that.
        /// </summary>
        public QUALETO(IDataReader myRead, Connect con)
            : base(myRead, con)
        {
            // isNeedPortConnect is false because the Protocol client opens its own TCP connection
            // to IPAddr:IPPort instead of using the base port.
            deviceType = 1;
            isNeedPortConnect = false;
            try
            {
                // The caption only adds the serial column. A reader without that column makes the
                // indexer throw, which is ignored here.
                this.capt = Properties.CommonResource.cUSPD + " " + myRead["serial"]?.ToString();
            }
            catch { }

            IPAddr = myRead["ipadres"].ToString();
            // If ipport is not a number, TryParse leaves IPPort at 0 and the later Connect is made
            // to port 0.
            int.TryParse(myRead["ipport"].ToString(), out IPPort);
            client = new Protocol();
            // Fixed meter-response timeout for the client. WaitResponseTimeout is set separately
            // from ReadTimeout on each HandShake.
            client.WaitResponseMeterTimeout = 300000;
            // Each option is on only when its parameter exists and equals "1" exactly. Any other
            // value leaves the readonly field false.
            if (MeterParam.ContainsKey("AUTO_METER_LIST") && MeterParam["AUTO_METER_LIST"].ToString() == "1")
            {
                AutoAddMeters = true;
            }
            // An unparseable date gives MinValue, so the meter list is reread on the next first
            // handshake. A missing key also leaves the field at its default, which is MinValue.
            if (MeterParam.ContainsKey("AP_LAST_READ_ML") && !DateTime.TryParse(MeterParam["AP_LAST_READ_ML"].ToString(), out LastReadMeterList))
            {
                LastReadMeterList = DateTime.MinValue;
            }
            if (MeterParam.ContainsKey("AUTO_METER_PARAM") && MeterParam["AUTO_METER_PARAM"].ToString() == "1")
            {
                UpdateMeterReadParam = true;
            }
            if (MeterParam.ContainsKey("AUTO_DCU_UPDATE") && MeterParam["AUTO_DCU_UPDATE"].ToString() == "1")
            {
                UpdateDCUFW = true;
            }
            // Trimmed before parsing. TryParse writes 0 when it fails, so a non-numeric value
            // turns the window into 0 days rather than keeping 3.
            if (MeterParam.ContainsKey("DC12_DeepForAll") && MeterParam["DC12_DeepForAll"].ToString() != "")
            {
                int.TryParse(MeterParam["DC12_DeepForAll"].ToString().Trim(), out DeepForAll);
            }

            // Starts from built-in default credentials. The passw column overrides them when it
            // holds a value in the form user@password, split on the first and second non-empty
            // parts.
            cUser = new cUserData { Uname = "admin", Upwd = "admin" };
            if (myRead["passw"].ToString() != "" && myRead["passw"].ToString().Contains("@"))
            {
                cUser.Uname = myRead["passw"].ToString().Split(new string[] { "@" }, StringSplitOptions.RemoveEmptyEntries)[0];
                cUser.Upwd = myRead["passw"].ToString().Split(new string[] { "@" }, StringSplitOptions.RemoveEmptyEntries)[1];
            }
            // The password is padded with spaces to 20 characters and passed through
            // Cryptor_AES.Enc before it is stored. Login and Connect in DoDeviceUpdate and
            // SendMeterParamToDC send it in this form.
            cUser.Upwd = Cryptor_AES.Enc(cUser.Upwd.PadRight(20));
        }

        /// <summary>
        /// True until a HandShake finds at least one channel, so the meter-list sync in HandShake
        /// repeats on each connect while the device still has no meters.
        /// </summary>
        bool first = true;
        /// <summary>
        /// Rebuilds Channels from the database in channel order for this port and master fider.
        /// Errors are logged rather than thrown, which leaves Channels empty or partly filled; the
        /// Load methods then simply have fewer channels to walk.
        /// </summary>
        private void loadChannels()
        {
            if (Channels == null)
            {
                Channels = new ArrayList();
            }
            else
            {
                Channels.Clear();
            }

            try
            {
                // Each left join brings in one t_schetextparam table for this port. coalesce turns
                // a missing row into active 1 and deep 30, so meters with no extended settings are
                // read for everything. Only meters with no dt_end are included.
                string query = string.Format(@"select l.*, m.serial, m.idSchet, m.idTypeSchet, m.drmeter, gr.value as periodgr, 
                    coalesce(p1.active, 1) as needAU, coalesce(p1.deep, 30) as deepAU, 
                    coalesce(p2.active, 1) as needGR, coalesce(p2.deep, 30) as deepGR, 
                    coalesce(p3.active, 1) as needSOB, coalesce(p3.deep, 30) as deepSOB, 
                    coalesce(p4.active, 1) as needParam, coalesce(p5.active, 1) as needCurDay, 
                    coalesce(p7.active, 1) as needGrPar, coalesce(p7.deep, 30) as deepGrPar
                    from t_FiderLink l, sp_grcom gr, t_schet m 
                    left join t_schetextparam p1 on m.idschet=p1.idschet and p1.idtable=1 and p1.idport= {0}  
                    left join t_schetextparam p2 on m.idschet=p2.idschet and p2.idtable=2 and p2.idport= {0} 
                    left join t_schetextparam p3 on m.idschet=p3.idschet and p3.idtable=3 and p3.idport= {0}
                    left join t_schetextparam p4 on m.idschet=p4.idschet and p4.idtable=4 and p4.idport= {0}
                    left join t_schetextparam p5 on m.idschet=p5.idschet and p5.idtable=5 and p5.idport= {0}
                    left join t_schetextparam p7 on m.idschet=p7.idschet and p7.idtable=7 and p7.idport= {0}
                    where l.idSlave=m.idFiders and m.dt_end is null and m.idgrcom=gr.idgrcom and l.idMaster={1}", PortID, idFider);
                // When the run targets specific sub-devices, only their fiders are kept. This is
                // the case that later makes isManualReq true.
                if (SubDevices != null && SubDevices.Count > 0)
                {
                    query += " and l.idslave in (select idfiders from t_schet where idschet in (" + SubDevicesString + "))";
                }
                query += " order by channel";

                if (useDump) WWErrors.ToConsole(Properties.CommonResource.logCreateMeterList, this);

                IDataReader _data = null;
                // Reuses the shared connection held by DBToolKit; OpenConnection returns the
                // connection to keep using.
                DBToolKit.sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
                try
                {
                    _data = SQLQuery.Select(query, DBToolKit.sqlConn, true);
                    while (_data.Read())
                    {
                        // An empty deep value falls back to 30. A non-numeric serial, type or
                        // depth makes Parse throw, and the outer catch logs it with the channels
                        // read so far kept.
                        Channel ch = new Channel
                        {
                            idSlaveFider = int.Parse(_data["idSlave"].ToString()),
                            idSlaveMeter = int.Parse(_data["idSchet"].ToString()),
                            serial = UInt64.Parse(_data["serial"].ToString()),
                            type = byte.Parse(_data["idTypeSchet"].ToString()),

                            drMeter = _data["drmeter"].ToString() == "0" ? 15 : int.Parse(_data["drmeter"].ToString()),
                            needAU = _data["needAU"].ToString() == "1",
                            needGR = _data["needGR"].ToString() == "1",
                            needSOB = _data["needSOB"].ToString() == "1",
                            needParam = _data["needParam"].ToString() == "1",
                            needCurDay = _data["needCurDay"].ToString() == "1",
                            needGrPar = _data["needGrPar"].ToString() == "1",

                            deepAU = string.IsNullOrEmpty(_data["deepAU"].ToString()) ? 30 : int.Parse(_data["deepAU"].ToString()),
                            deepGR = string.IsNullOrEmpty(_data["deepGR"].ToString()) ? 30 : int.Parse(_data["deepGR"].ToString()),
                            deepSOB = string.IsNullOrEmpty(_data["deepSOB"].ToString()) ? 30 : int.Parse(_data["deepSOB"].ToString()),
                            deepGrPar = string.IsNullOrEmpty(_data["deepGrPar"].ToString()) ? 30 : int.Parse(_data["deepGrPar"].ToString()),
                        };
                        Channels.Add(ch);
                    }
                    _data.Close();
                }
                finally
                {
                    // The finally block closes the reader only when the normal Close was skipped
                    // by an exception during reading.
                    if (_data != null && !_data.IsClosed) 
                        _data.Close();
                }    

                if(Config.Instance.useDump_)
                    WWErrors.ToConsole(string.Format(Properties.CommonResource.logMeterSelected, Channels.Count), this);
                
                // Compares the selected channels with all links of this master. For example, 2
                // selected out of 10 linked makes isManualReq true, so each Load method skips its
                // bulk pass and reads the selected meters one by one. Automatic ports never set
                // it.
                if (Channels.Count > 0 && !comPort.IsAutomatic)
                {
                    try
                    {
                        object o = SQLQuery.SelectScalar(string.Format("select count(*) from t_fiderlink where idmaster={0}", idFider), DBToolKit.sqlConn);
                        isManualReq = Channels.Count < int.Parse(o.ToString());
                    }
                    catch { }
                }
            }
            catch (Exception exc)
            {
                WWErrors.ToConsole(Properties.CommonResource.logErrorMeterListCreate, exc);
            }
        }

        /// <summary>
        /// Connects and prepares the session, reporting success only through the handshake field;
        /// errors are logged, not thrown. The repeat argument is not used here. Callers such as
        /// GetTime check handshake afterwards.
        /// </summary>
        public override void HandShake(int repeat)
        {
            handshake = false;
            try
            {
                // An open connection counts as done. Channels are not reloaded and the meter list
                // is not touched again until the client disconnects.
                if (client != null && client.IsConnected())
                {
                    handshake = true;
                    return;
                }

                loadChannels();
                // Without channels the connection is still made when AutoAddMeters is set, because
                // the meter-list sync below can create the meters.
                if (Channels.Count == 0 && !AutoAddMeters)
                {
                    WWErrors.ToConsole(Properties.CommonResource.logNoMeterForReq);
                    handshake = false;
                    return;
                }

                // The client's general response timeout is taken from the base ReadTimeout on
                // every connect.
                client.WaitResponseTimeout = (int)ReadTimeout;

                WWErrors.ToConsole(Properties.CommonResource.cConnect + "... (" +
                                                IPAddr + ":" + IPPort+")");
                handshake = client.Connect(IPAddr, IPPort);
                if (!handshake)
                {
                    throw new Exception(client.ErrMessage);
                }
                //read fw version
                int cnt = 0;
                // Runs until the version is known. A failed read is retried twice more, so three
                // failures in a row throw. The outer catch then logs the error with handshake
                // false.
                while (true)
                {
                    try
                    {
                        // Called by reflection so client builds without SetProtocolVersion still
                        // work. It is repeated on every loop pass, including the one that finds
                        // the version already known.
                        MethodInfo method = client.GetType().GetMethod("SetProtocolVersion");
                        if (method != null)
                        {
                            object o = method.Invoke(client, new object[] { (byte)2 });
                            if (o != null && useDump)
                                WWErrors.ToConsole("Use protocol version {0}", o);
                        }
                    }
                    catch { }

                    // Once DcSwVersion has been read on an earlier connect, the loop ends here
                    // without asking the concentrator again.
                    if (!string.IsNullOrEmpty(DcSwVersion))
                    {
                        break;
                    }
                    try
                    {
                        DcSwVersion = client.GetDcSwVersion();
                        WWErrors.ToConsole(Properties.CommonResource.logDeviceVersion.TrimEnd() + " " + DcSwVersion);
                        // Bulk autoread needs firmware 1.0.17 or newer, while bulk profile, event
                        // and quality reads need 1.0.18. For example, "1.0.17" enables only the
                        // first.
                        CanAllAutoread = MainVar.CompareVersion(DcSwVersion, "1.0.17") >= 0;
                        CanAllProfileEvQu = MainVar.CompareVersion(DcSwVersion, "1.0.18") >= 0;
                        // The version is saved as the device's SW_VERSION parameter with delete
                        // then insert, so only one row remains.
                        ModuleDB.ExecNonQuery(string.Format(sqlDeleteParam, IdDevice, "SW_VERSION"));
                        ModuleDB.ExecNonQuery(string.Format(sqlInsertParam, IdDevice, "SW_VERSION", SqlText(DcSwVersion)));
                        break;
                    }
                    catch (Exception exc)
                    {
                        cnt++;
                        if (cnt <= 2) continue;
                        WWErrors.ToConsole("Get DCU version exception: "+exc.Message);
                        handshake = false;
                        throw new Exception("Error when getting DCU version");
                    }
                }

                // The meter-list work runs only on the first successful connect of this object.
                // Its errors are logged and do not clear handshake.
                if (first && handshake)
                {
                    try
                    {
                        // First throws if the port is missing from rPointList; the catch below
                        // logs that and skips the sync.
                        RPoint.PointRunType rType = FuncClass.rPointList.First(x => x.ID == comPort.IdPorts).RunType;
                        if (AutoAddMeters || UpdateMeterReadParam)
                        {
                            // On automatic runs the list is read at most once per day. Manual and
                            // remote runs always read it.
                            if (LastReadMeterList != DateTime.Today || rType == RPoint.PointRunType.Manual || rType == RPoint.PointRunType.Remote)
                            {
                                GetMeterList();
                                if (mList == null)
                                {
                                    if (string.IsNullOrEmpty(client.ErrMessage))
                                        throw new Exception("Meters list is null");
                                    throw new Exception(client.ErrMessage);
                                }
                                // The date is saved only after a non-null list arrives, so a
                                // failed read is retried on the next first handshake.
                                LastReadMeterList = DateTime.Today;
                                ModuleDB.ExecNonQuery(string.Format(sqlDeleteParam, IdDevice, "AP_LAST_READ_ML"));
                                ModuleDB.ExecNonQuery(string.Format(sqlInsertParam, IdDevice, "AP_LAST_READ_ML", LastReadMeterList.ToString()));
                            }
                        }
                        // Database changes from HandleMeterList are followed by loadChannels, so
                        // Channels includes meters that were just added or linked.
                        if (AutoAddMeters && mList != null)
                        {
                            WWErrors.ToConsole(Properties.CommonResource.logAutoMeterListUpdate);
                            HandleMeterList(mList);
                            loadChannels();
                        }

                        // Runs after the reload so the channel flags compared with the
                        // concentrator's list come from the updated database.
                        if (UpdateMeterReadParam && mList != null)
                        {
                            SendMeterParamToDC();
                        }
                    }
                    catch (Exception exc)
                    {
                        WWErrors.ToConsole(Properties.CommonResource.cException + " " + exc.Message);
                    }
                }

                // An empty channel list leaves first set, so the next connect tries the meter-list
                // sync again.
                if (Channels.Count == 0)
                {
                    WWErrors.ToConsole(Properties.CommonResource.cWarning + "! " + Properties.CommonResource.logNoMeterForReq);
                }
                else
                {
                    first = false;
                }
            }
            catch (Exception exc)
            {
                WWErrors.ToConsole(Capt + " " + Properties.CommonResource.cConnectionError, exc);
            }
        }

        /// <summary>
        /// Closes the client only if a handshake succeeded. The flag is cleared in all cases,
        /// including when Close throws.
        /// </summary>
        public override void Close()
        {
            try
            {
                WWErrors.ToConsole(Properties.CommonResource.logMeterClose.Trim() + " ", this);
                if (handshake)
                {
                    if (client != null && client.IsConnected())
                    {
                        client.Close();
                    }
                    handshake = false;
                }
            }
            catch { }
            finally
            {
                handshake = false;
            }
        }

        /// <summary>
        /// Connects first if needed, then reads the concentrator clock. A null result or failed
        /// handshake is rethrown through WWErrors.CatchException with the client's error text.
        /// </summary>
        public override DateTime GetTime()
        {
            try
            {
                HandShake(1);
                if (!handshake)
                    throw new Exception(client.ErrMessage);

                DateTime? res = client.GetDcTime();
                if (!res.HasValue)
                {
                    throw new Exception(client.ErrMessage);
                }
                return res.Value;
            }
            catch (Exception exc)
            {
                throw WWErrors.CatchException(exc, true, true, Capt + ": " + Properties.CommonResource.cReadDateTimeError);
            }
        }

        /// <summary>
        /// Does not call HandShake, so it expects the connection to be open already. Any response
        /// other than Success is raised with the response name as its message.
        /// </summary>
        public override void SetTime(DateTime newTime)
        {
            try
            {
                var res = client.SetDcTime(newTime);
                if (res != ResponseType.Success)
                {
                    throw new Exception(res.ToString());
                }
            }
            catch (Exception exc)
            {
                throw WWErrors.CatchException(exc, true, true, Capt + Properties.CommonResource.cSyncTimeError + exc.Message);
            }
        }

        /// <summary>
        /// Maps dr 1 to 4 onto bits 1, 2, 4 and 8 of drMeter. For example, drMeter 5 (binary 101)
        /// allows dr 1 and 3 and rejects 2 and 4. Any other dr value is allowed.
        /// </summary>
        private static bool needDr(Channel ch, int dr)
        {
            if (dr == 1 && ((ch.drMeter & 1) == 0))
                return false;
            if (dr == 2 && ((ch.drMeter & 2) == 0))
                return false;
            if (dr == 3 && ((ch.drMeter & 4) == 0))
                return false;
            if (dr == 4 && ((ch.drMeter & 8) == 0))
                return false;

            return true;
        }

        /// <summary>
        /// Clears needReread on every channel, so a bulk pass starts from a clean state.
        /// </summary>
        private void unsetReread()
        {
            foreach (object o in Channels)
            {
                Channel ch = (Channel)o;
                ch.needReread = false;
            }
        }

        /// <summary>
        /// Clears setLastDCU on every channel. SetLastDCU also calls it after writing, and
        /// LoadArchiveData calls it before reading.
        /// </summary>
        private void unsetLastDCU()
        {
            foreach (object o in Channels)
            {
                Channel ch = (Channel)o;
                ch.setLastDCU = false;
            }
        }

        /// <summary>
        /// Loads autoread values for channels with needAU set. When firmware, DeepForAll and a
        /// non-manual request allow it, it first asks for all meters at once and keeps records
        /// newer than each meter's stored date. It then reads individually only the meters the bulk
        /// pass skipped, or every meter when no bulk pass ran.
        /// </summary>
        public override void LoadArchiveData()
        {
            try
            {
                bool isNeedDeep = false;
                foreach (object o in Channels)
                {
                    Channel ch = (Channel)o;
                    if (ch.needAU)
                    {
                        isNeedDeep = true;
                        break;
                    }
                }
                if (!isNeedDeep)
                    return;

                // allSuccess stays false when the bulk path is not allowed, so the per-meter loop
                // below reads every channel that has needAU set.
                bool allSuccess = false;
                unsetReread();
                unsetLastDCU();
                if (CanAllAutoread && DeepForAll >= 0 && !isManualReq)
                {
                    string rus = "(по всех счетчиках, глубина={0} дня)", ukr = "(по всіх лічільниках, глибина={0} дні)", eng = "(for all meters, deep={0} days)";
                    string d = eng;
                    if (Config.Instance.activeLanguage == "uk")
                    {
                        d = ukr;
                    }
                    else if (Config.Instance.activeLanguage == "ru")
                    {
                        d = rus;
                    }
                    WWErrors.ToConsole(Properties.CommonResource.logCalcAutoread.TrimEnd() + " " + string.Format(d, DeepForAll));
                    // The concentrator returns records for all its meters covering DeepForAll
                    // days. A null result ends the method with no per-meter fallback.
                    cMeterAutoreadList lst = client.GetAllMetersReadings(DeepForAll);
                    if (lst != null)
                    {
                        int sn = 0;
                        Channel clCh = null;
                        DateTime lastDT = DateTime.MinValue;
                        bool findKip = false;
                        List<string> queryResults = new List<string>();
                        // Walks records serial by serial. findKip with an unchanged sn skips the
                        // rest of a meter that was found too old or had no channel match. A serial
                        // that shows up again after another one is looked up and checked anew.
                        foreach (cMeterAutoread au in lst.auList)
                        {
                            if (!findKip || sn != au.serial)
                            {
                                // A new serial triggers a linear search of Channels. sn is updated
                                // only when a channel matches, so an unknown serial repeats the
                                // search for each of its records.
                                if (sn != au.serial)
                                {
                                    int j = -1;
                                    for (int k = 0; k < Channels.Count; k++)
                                    {
                                        clCh = (Channel)Channels[k];
                                        if ((int)clCh.serial == au.serial)
                                        {
                                            j = k;
                                            break;
                                        }
                                    }
                                    if (j < 0) continue;

                                    sn = (int)clCh.serial;
                                    lastDT = GetLastDataAutoread(clCh.idSlaveMeter, PortID);
                                    // For example, with DeepForAll 3 and stored data five days
                                    // old, 5 > 3. The bulk window cannot close that gap, so the
                                    // meter is marked for the per-meter pass. Data two days old is
                                    // taken from the bulk records instead.
                                    if ((DateTime.Today - lastDT.Date).TotalDays > DeepForAll)
                                    {
                                        findKip = true;
                                        clCh.needReread = true;
                                        Channels[j] = clCh;
                                        continue;
                                    }
                                    findKip = false;
                                }

                                // Only records strictly newer than the stored last date are
                                // queued, so values already saved are not written again.
                                if (au.dt > lastDT)
                                {
                                    if (!double.IsNaN(au.tall))
                                    {
                                        // NaN marks a missing tariff value and is skipped. The
                                        // four calls differ only in the field after 8: 0 for the
                                        // total and 1 to 3 for t1 to t3. The bulk path writes a
                                        // fixed 100 where the per-meter path passes au.rcode.
                                        queryResults.Add(MainVar.MakeExecSQL("AddToData", string.Format("{0},'{1}',{2},1,1,{3},8,0,255,100,0", clCh.idSlaveFider, au.dt.ToString(MainVar.cDTime), au.tall, au.dr)));
                                        clCh.setLastDCU = true;
                                    }
                                    if (!double.IsNaN(au.t1))
                                    {
                                        queryResults.Add(MainVar.MakeExecSQL("AddToData", string.Format("{0},'{1}',{2},1,1,{3},8,1,255,100,0", clCh.idSlaveFider, au.dt.ToString(MainVar.cDTime), au.t1, au.dr)));
                                        clCh.setLastDCU = true;
                                    }
                                    if (!double.IsNaN(au.t2))
                                    {
                                        queryResults.Add(MainVar.MakeExecSQL("AddToData", string.Format("{0},'{1}',{2},1,1,{3},8,2,255,100,0", clCh.idSlaveFider, au.dt.ToString(MainVar.cDTime), au.t2, au.dr)));
                                        clCh.setLastDCU = true;
                                    }
                                    if (!double.IsNaN(au.t3))
                                    {
                                        queryResults.Add(MainVar.MakeExecSQL("AddToData", string.Format("{0},'{1}',{2},1,1,{3},8,3,255,100,0", clCh.idSlaveFider, au.dt.ToString(MainVar.cDTime), au.t3, au.dr)));
                                        clCh.setLastDCU = true;
                                    }
                                }
                            }
                        }

                        // All bulk rows go through one ExecSqls batch. SetLastDCU then records
                        // this port for every channel that received rows.
                        if (queryResults.Count > 0)
                        {
                            this.queryResult = queryResults.ToArray();
                            ExecSqls();
                            GetAuOK = true;
                            SetLastDCU();
                        }
                        // Set even when nothing was queued, so meters without needReread are not
                        // requested again one by one.
                        allSuccess = true;
                    }
                    else
                    {
                        WWErrors.ToConsole(Properties.CommonResource.cNoData, new object[0]);
                        return;
                    }
                }

                // foreach with the Channel type casts each ArrayList element. The try inside keeps
                // one meter's failure from stopping the others.
                foreach (Channel ch in Channels)
                {
                    if (!ch.needAU)
                        continue;
                    if (allSuccess && !ch.needReread)
                        continue;
                    try
                    {
                        // The start is one second after the last stored record when that is later
                        // than startDate, so the stored record is not requested again.
                        DateTime dtStart = GetLastDataAutoread(ch.idSlaveMeter, PortID);
                        if (dtStart > startDate)
                        {
                            dtStart = dtStart.AddSeconds(1);
                        }
                        // A meter already read up to today is skipped unless needCurDay asks for
                        // the current day as well.
                        if (dtStart >= DateTime.Today && !ch.needCurDay)
                        {
                            continue;
                        }
                        WWErrors.ToConsole("SN-{0} : {1} {2}", ch.serial, Properties.CommonResource.logLoadArchiveDataFromDate.TrimEnd(), dtStart.ToString(MainVar.cDTime));

                        List<string> queryResults = new List<string>();
                        // One request per dr allowed by needDr. Rows for all of them are gathered
                        // and written in one batch per meter.
                        for (var dr = 1; dr <= 4; dr++)
                        {
                            if (!needDr(ch, dr))
                                continue;
                                
                            // The end is five minutes after this machine's clock, so records
                            // stamped slightly ahead of it still fall in range.
                            cGetData gd = new cGetData { mSerial = ch.serial, mType = ch.type, dtStart = dtStart, dtEnd = DateTime.Now.AddMinutes(5), dr = (sbyte)dr };
                            cAutoreadList al;
                        // The retry label re-issues the same request after a reconnect. ErrMessage
                        // is cleared first so the checks below see only this call's error.
                        getalRetry:
                            client.ErrMessage = "";
                            al = client.GetAutoreadList(gd);
                            if (al == null || al.auList == null)
                            {
                                // An unknown meter is logged and only this dr is skipped; the loop
                                // goes on to the next dr of the same meter.
                                if (client.ErrMessage == "MeterNotFound" || client.ErrMessage == "FiderNotFound")
                                {
                                    WWErrors.ToConsole(Properties.CommonResource.cError + ": " + string.Format(Properties.CommonResource.errMeterNotFaund, ch.serial.ToString()));
                                    continue;
                                }
                                else if (client.ErrMessage == "LostConnection" || !client.IsConnected())
                                {
                                    // Reconnects while ReconnectCnt is below Repeat. The counter
                                    // is shared across meters and methods, and only a successful
                                    // response resets it.
                                    if (ReconnectCnt < Repeat)
                                    {
                                        WWErrors.ToConsole(Properties.CommonResource.logReconectTry);
                                        bool hs = client.Connect(IPAddr, IPPort);
                                        ReconnectCnt++;
                                        if (hs)
                                        {
                                            WWErrors.ToConsole(Properties.CommonResource.logReconectSuccess);
                                            // After reconnecting, ClearChannel waits once for a
                                            // response and discards it, so the retried request
                                            // does not read a stale reply.
                                            ClearChannel(client.WaitResponseTimeout);
                                            goto getalRetry;
                                        }
                                    }
                                    WWErrors.ToConsole(Properties.CommonResource.cError + ": " + Properties.CommonResource.logConnectLost);
                                    // Once reconnecting is exhausted, the whole method returns;
                                    // the remaining channels are not tried.
                                    return;
                                }
                                // Any other error goes to the per-meter catch, which logs it and
                                // moves on to the next channel.
                                throw new Exception(client.ErrMessage);
                            }
                            ReconnectCnt = 0;
                            if (al.auList.Count == 0)
                            {
                                continue;
                            }
                            foreach (cAutoread au in al.auList)
                            {
                                if (au.tall.HasValue && !double.IsNaN(au.tall.Value))
                                {
                                    // Null or NaN values are left out. rcode from the response
                                    // goes into the same field where the bulk path writes 100.
                                    queryResults.Add(MainVar.MakeExecSQL("AddToData", ch.idSlaveFider + ", '" + au.dt.ToString(MainVar.cDTime) + "', " + au.tall + ", 1, 1, " + au.dr.ToString() + ", 8, 0, 255, " + au.rcode.ToString() + ", 0"));
                                    ch.setLastDCU = true;
                                }
                                if (au.t1.HasValue && !double.IsNaN(au.t1.Value))
                                {
                                    queryResults.Add(MainVar.MakeExecSQL("AddToData", ch.idSlaveFider + ", '" + au.dt.ToString(MainVar.cDTime) + "', " + au.t1 + ", 1, 1, " + au.dr.ToString() + ", 8, 1, 255, " + au.rcode.ToString() + ", 0"));
                                    ch.setLastDCU = true;
                                }
                                if (au.t2.HasValue && !double.IsNaN(au.t2.Value))
                                {
                                    queryResults.Add(MainVar.MakeExecSQL("AddToData", ch.idSlaveFider + ", '" + au.dt.ToString(MainVar.cDTime) + "', " + au.t2 + ", 1, 1, " + au.dr.ToString() + ", 8, 2, 255, " + au.rcode.ToString() + ", 0"));
                                    ch.setLastDCU = true;
                                }
                                if (au.t3.HasValue && !double.IsNaN(au.t3.Value))
                                {
                                    queryResults.Add(MainVar.MakeExecSQL("AddToData", ch.idSlaveFider + ", '" + au.dt.ToString(MainVar.cDTime) + "', " + au.t3 + ", 1, 1, " + au.dr.ToString() + ", 8, 3, 255, " + au.rcode.ToString() + ", 0"));
                                    ch.setLastDCU = true;
                                }
                            }
                        }

                        if (queryResults.Count > 0)
                        {
                            this.queryResult = queryResults.ToArray();
                            ExecSqls();
                            GetAuOK = true;
                            SetLastDCU();
                        }
                    }
                    catch (Exception exc)
                    {
                        WWErrors.ToConsole(Properties.CommonResource.logErrDataParse.Trim() + " (" + ch.serial.ToString() + ") :" + exc.Message);
                        // Compares the exact message text. Only "Read timeout" drains a late reply
                        // before the next meter is asked.
                        if (exc.Message == "Read timeout")
                            ClearChannel(client.WaitResponseTimeout);
                    }
                }
            }
            catch (Exception exc)
            {
                string msg = Capt + Properties.CommonResource.cReadArchiveError;
                throw WWErrors.CatchException(exc, true, true, msg);
            }
        }

        /// <summary>
        /// Loads profile data for channels with needGR set, with the same bulk-then-per-meter
        /// structure as LoadArchiveData. The bulk condition is CanAllProfileEvQu, and the bulk rows
        /// do not mark channels for SetLastDCU.
        /// </summary>
        public override void LoadProfileData()
        {
            try
            {
                bool isNeedGr = false;
                foreach (object o in Channels)
                {
                    Channel ch = (Channel)o;
                    if (ch.needGR)
                    {
                        isNeedGr = true;
                        break;
                    }
                }
                if (!isNeedGr)
                    return;

                bool allSuccess = false;
                unsetReread();
                if (CanAllProfileEvQu && DeepForAll >= 0 && !isManualReq)
                {
                    string rus = "(по всех счетчиках, глубина={0} дня)", ukr = "(по всіх лічільниках, глибина={0} дні)", eng = "(for all meters, deep={0} days)";
                    string d = eng;
                    if (Config.Instance.activeLanguage == "uk")
                    {
                        d = ukr;
                    }
                    else if (Config.Instance.activeLanguage == "ru")
                    {
                        d = rus;
                    }
                    WWErrors.ToConsole(Properties.CommonResource.lblReadProfile.TrimEnd() + " " + string.Format(d, DeepForAll));
                    cMeterProfileList lst = client.GetAllMeterProfiles(DeepForAll);
                    if (lst != null)
                    {
                        int sn = 0;
                        Channel clCh = null;
                        DateTime lastDT = DateTime.MinValue;
                        bool findKip = false;
                        List<string> queryResults = new List<string>();
                        foreach (cMeterProfile p in lst.pList)
                        {
                            if (!findKip || sn != p.serial)
                            {
                                if (sn != p.serial)
                                {
                                    int j = -1;
                                    for (int k = 0; k < Channels.Count; k++)
                                    {
                                        clCh = (Channel)Channels[k];
                                        if ((int)clCh.serial == p.serial)
                                        {
                                            j = k;
                                            break;
                                        }
                                    }
                                    if (j < 0) continue;

                                    sn = (int)clCh.serial;
                                    lastDT = GetLastPointProfil(clCh.idSlaveMeter, PortID);
                                    // needCurDay sends a meter straight to the per-meter pass even
                                    // when its data is recent. Otherwise the same DeepForAll age
                                    // test as in the archive walk applies.
                                    if ((clCh.needCurDay) || (DateTime.Today - lastDT.Date).TotalDays > DeepForAll)
                                    {
                                        findKip = true;
                                        clCh.needReread = true;
                                        Channels[j] = clCh;
                                        continue;
                                    }
                                    findKip = false;
                                }

                                if (p.dt > lastDT)
                                {
                                    // Bulk profile records with a NaN value are still written,
                                    // with a SQL null value. p.h25 and p.ind come from the record
                                    // as they are.
                                    queryResults.Add(MainVar.MakeExecSQL("AddToData", clCh.idSlaveFider + ",'" + p.dt.ToString(MainVar.cDTime) + "'," + (double.IsNaN(p.val) ? "null" : p.val.ToString()) + ",1,1," + p.dr.ToString() + ",29," + p.h25.ToString() + ",255," + p.rcode.ToString() + "," + p.ind.ToString()));
                                }
                            }
                        }
                        if (queryResults.Count > 0)
                        {
                            this.queryResult = queryResults.ToArray();
                            ExecSqls();
                            GetGrOK = true;
                        }
                        allSuccess = true;
                    }
                    else
                    {
                        WWErrors.ToConsole(Properties.CommonResource.cNoData, new object[0]);
                        return;
                    }
                }

                foreach (Channel ch in Channels)
                {
                    if (!ch.needGR)
                        continue;
                    if (allSuccess && !ch.needReread)
                        continue;
                    try
                    {
                        // The per-meter start comes from GetLastPointProfilV2, not from the
                        // GetLastPointProfil used by the bulk pass. It is used without the
                        // one-second step.
                        DateTime dtStart = GetLastPointProfilV2(ch.idSlaveMeter, PortID);
                        if (dtStart >= DateTime.Today && !ch.needCurDay)
                        {
                            continue;
                        }
                        WWErrors.ToConsole("SN-{0} : {1} {2}", ch.serial, Properties.CommonResource.logLoadProfileDataFromDate.TrimEnd(), dtStart.ToString(MainVar.cDTime));

                        List<string> queryResults = new List<string>();
                        for (int dr = 1; dr <= 4; dr++)
                        {
                            if (!needDr(ch, dr))
                                continue;

                            cGetData gd = new cGetData { mSerial = ch.serial, mType = ch.type, dtStart = dtStart, dtEnd = DateTime.Now.AddMinutes(5), dr = (sbyte)dr };
                            cProfileList pl;
                        getgrRetry:
                            client.ErrMessage = "";
                            pl = client.GetProfileList(gd);
                            if (pl == null || pl.prList == null)
                            {
                                if (client.ErrMessage == "MeterNotFound" || client.ErrMessage == "FiderNotFound")
                                {
                                    WWErrors.ToConsole(Properties.CommonResource.cError + ": " + string.Format(Properties.CommonResource.errMeterNotFaund, ch.serial.ToString()));
                                    // Unlike the archive loop, an unknown meter stops all
                                    // remaining dr for it. Rows already gathered for earlier dr
                                    // are still written below.
                                    break;
                                }
                                else if (client.ErrMessage == "LostConnection" || !client.IsConnected())
                                {
                                    if (ReconnectCnt < Repeat)
                                    {
                                        WWErrors.ToConsole(Properties.CommonResource.logReconectTry);
                                        bool hs = client.Connect(IPAddr, IPPort);
                                        ReconnectCnt++;
                                        if (hs)
                                        {
                                            WWErrors.ToConsole(Properties.CommonResource.logReconectSuccess);
                                            ClearChannel(client.WaitResponseTimeout);
                                            goto getgrRetry;
                                        }
                                    }
                                    WWErrors.ToConsole(Properties.CommonResource.cError + ": " + Properties.CommonResource.logConnectLost);
                                    return;
                                }
                                throw new Exception(client.ErrMessage);
                            }
                            ReconnectCnt = 0;
                            if (pl.prList.Count == 0)
                            {
                                continue;
                            }
                            foreach (cProfile p in pl.prList)
                            {
                                if (p.val.HasValue && !double.IsNaN(p.val.Value))
                                {
                                    // The dr written is the loop's dr, not a value from the
                                    // record. Null and NaN values are skipped here, whereas the
                                    // bulk path writes them as null.
                                    queryResults.Add(MainVar.MakeExecSQL("AddToData", ch.idSlaveFider + ", '" + p.dt.ToString(MainVar.cDTime) + "', " + p.val + ", 1, 1, " + dr.ToString() + ", 29, " + p.h25.ToString() + ", 255, " + p.rcode.ToString() + ", " + p.ind.ToString()));
                                }
                            }
                        }

                        if (queryResults.Count > 0)
                        {
                            this.queryResult = queryResults.ToArray();
                            ExecSqls();
                            GetGrOK = true;
                        }
                    }
                    catch (Exception exc)
                    {
                        WWErrors.ToConsole(Properties.CommonResource.logErrDataParse.Trim() + " (" + ch.serial.ToString() + ") :" + exc.Message);
                        if (exc.Message == "Read timeout")
                            ClearChannel(client.WaitResponseTimeout);
                    }
                }
            }
            catch (Exception exc)
            {
                string msg = Capt + Properties.CommonResource.cReadProfileError;
                throw WWErrors.CatchException(exc, true, true, msg);
            }
        }

        /// <summary>
        /// Loads quality parameters for channels with needParam set. The bulk pass uses
        /// GetAllMeterQualityParams, and the per-meter requests use dr 0. Both resume from the date
        /// GetLastDateExt returns for code 62.
        /// </summary>
        public override void LoadEnergyParam()
        {
            try
            {
                bool isNeedParam = false;
                foreach (object o in Channels)
                {
                    Channel ch = (Channel)o;
                    if (ch.needParam)
                    {
                        isNeedParam = true;
                        break;
                    }
                }
                if (!isNeedParam)
                    return;

                bool allSuccess = false;
                unsetReread();
                if (CanAllProfileEvQu && DeepForAll >= 0 && !isManualReq)
                {
                    string rus = "(по всех счетчиках, глубина={0} дня)", ukr = "(по всіх лічільниках, глибина={0} дні)", eng = "(for all meters, deep={0} days)";
                    string d = eng;
                    if (Config.Instance.activeLanguage == "uk")
                    {
                        d = ukr;
                    }
                    else if (Config.Instance.activeLanguage == "ru")
                    {
                        d = rus;
                    }
                    WWErrors.ToConsole(Properties.CommonResource.cQualityRequest.TrimEnd() + " " + string.Format(d, DeepForAll));
                    cMeterQualityParamsList lst = client.GetAllMeterQualityParams(DeepForAll);
                    if (lst != null)
                    {
                        int sn = 0;
                        Channel clCh = null;
                        DateTime lastDT = DateTime.MinValue;
                        bool findKip = false;
                        List<string> queryResults = new List<string>();
                        foreach (cMeterQualityParams p in lst.pList)
                        {
                            if (!findKip || sn != p.serial)
                            {
                                if (sn != p.serial)
                                {
                                    int j = -1;
                                    for (int k = 0; k < Channels.Count; k++)
                                    {
                                        clCh = (Channel)Channels[k];
                                        if ((int)clCh.serial == p.serial)
                                        {
                                            j = k;
                                            break;
                                        }
                                    }
                                    if (j < 0) continue;

                                    sn = (int)clCh.serial;
                                    DateTime dtF2;
                                    bool isV2;
                                    // Code 62 selects the date source. The dtF2 and isV2 outputs
                                    // are not used here.
                                    lastDT = GetLastDateExt(62, clCh.idSlaveFider, clCh.idSlaveMeter, PortID, 0, out dtF2, out isV2);
                                    // The one-second step is applied before the age test, which
                                    // differs from the archive and profile walks.
                                    if (lastDT > startDate)
                                    {
                                        lastDT = lastDT.AddSeconds(1);
                                    }
                                    if ((DateTime.Today - lastDT.Date).TotalDays > DeepForAll)
                                    {
                                        findKip = true;
                                        clCh.needReread = true;
                                        Channels[j] = clCh;
                                        continue;
                                    }
                                    findKip = false;
                                }

                                // Each record carries a map of parameter id to value, and every
                                // pair becomes one AddToQuality row at the record's time.
                                if (p.dt > lastDT && p.qList != null)
                                {
                                    foreach (var kvp in p.qList)
                                    {
                                        queryResults.Add(MainVar.MakeExecSQL("AddToQuality", clCh.idSlaveFider + ",'" + p.dt.ToString(MainVar.cDTime) + "'," + kvp.Key + "," + kvp.Value));
                                    }
                                }
                            }
                        }
                        if (queryResults.Count > 0)
                        {
                            this.queryResult = queryResults.ToArray();
                            ExecSqls();
                        }
                        allSuccess = true;
                    }
                    else
                    {
                        WWErrors.ToConsole(Properties.CommonResource.cNoData, new object[0]);
                        return;
                    }
                }

                foreach (Channel ch in Channels)
                {
                    if (!ch.needParam)
                        continue;
                    if (allSuccess && !ch.needReread)
                        continue;
                    try
                    {
                        DateTime dtStart;
                        DateTime dtF2;
                        bool isV2;
                        dtStart = GetLastDateExt(62, ch.idSlaveFider, ch.idSlaveMeter, PortID, 0, out dtF2, out isV2);
                        if (dtStart > startDate)
                        {
                            dtStart = dtStart.AddSeconds(1);
                        }
                        if (dtStart >= DateTime.Today && !ch.needCurDay)
                        {
                            continue;
                        }
                        WWErrors.ToConsole("SN-{0} : {1} {2}", ch.serial, Properties.CommonResource.logLoadEnergyParam.TrimEnd(), dtStart.ToString(MainVar.cDTime));

                        // One request covers the meter for dr 0, with no needDr filtering.
                        cGetData gd = new cGetData { mSerial = ch.serial, mType = ch.type, dtStart = dtStart, dtEnd = DateTime.Now.AddMinutes(5), dr = 0 };
                        cQualityParamsList qpl;
                    getprRetry:
                        client.ErrMessage = "";
                        qpl = client.GetQualityParamsList(gd);
                        if (qpl == null || qpl.datalist == null)
                        {
                            if (client.ErrMessage == "MeterNotFound" || client.ErrMessage == "FiderNotFound")
                            {
                                WWErrors.ToConsole(Properties.CommonResource.cError + ": " + string.Format(Properties.CommonResource.errMeterNotFaund, ch.serial.ToString()));
                                continue;
                            }
                            else if (client.ErrMessage == "LostConnection" || !client.IsConnected())
                            {
                                if (ReconnectCnt < Repeat)
                                {
                                    WWErrors.ToConsole(Properties.CommonResource.logReconectTry);
                                    bool hs = client.Connect(IPAddr, IPPort);
                                    ReconnectCnt++;
                                    if (hs)
                                    {
                                        WWErrors.ToConsole(Properties.CommonResource.logReconectSuccess);
                                        ClearChannel(client.WaitResponseTimeout);
                                        goto getprRetry;
                                    }
                                }
                                WWErrors.ToConsole(Properties.CommonResource.cError + ": " + Properties.CommonResource.logConnectLost);
                                return;
                            }
                            throw new Exception(client.ErrMessage);
                        }
                        ReconnectCnt = 0;
                        if (qpl.datalist.Count == 0)
                        {
                            continue;
                        }

                        int len = 0;
                        // The array leaves room for four entries per item but fills only those
                        // with a value. The entries after len stay null when ExecSqls runs.
                        queryResult = new string[qpl.datalist.Count * 4];
                        foreach (cQualityParam p in qpl.datalist)
                        {
                            if (p.val.HasValue)
                            {
                                queryResult[len++] = MainVar.MakeExecSQL("AddToQuality", ch.idSlaveFider + ",'" + p.dt.ToString(MainVar.cDTime) + "'," + p.idParam + "," + p.val);
                            }
                        }
                        ExecSqls();
                    }
                    catch (Exception exc)
                    {
                        WWErrors.ToConsole(Properties.CommonResource.logErrDataParse.Trim() + " (" + ch.serial.ToString() + ") :" + exc.Message);
                        if (exc.Message == "Read timeout") ClearChannel(client.WaitResponseTimeout);
                    }
                }
            }
            catch (Exception exc)
            {
                string msg = Capt + Properties.CommonResource.logLoadEnergyParamError;
                throw WWErrors.CatchException(exc, true, true, msg);
            }
        }

        /// <summary>
        /// Loads event journals for channels with needSOB set. Bulk records go to AddToLog2 with
        /// event info, and per-meter records go to AddToLog with the event id only. Both use
        /// millisecond timestamps.
        /// </summary>
        public override void LoadLogEventData()
        {
            try
            {
                bool isNeedSOB = false;
                foreach (object o in Channels)
                {
                    Channel ch = (Channel)o;
                    if (ch.needSOB)
                    {
                        isNeedSOB = true;
                        break;
                    }
                }
                if (!isNeedSOB)
                    return;

                bool allSuccess = false;
                unsetReread();
                if (CanAllProfileEvQu && DeepForAll >= 0 && !isManualReq)
                {
                    string rus = "(по всех счетчиках, глубина={0} дня)", ukr = "(по всіх лічільниках, глибина={0} дні)", eng = "(for all meters, deep={0} days)";
                    string d = eng;
                    if (Config.Instance.activeLanguage == "uk")
                    {
                        d = ukr;
                    }
                    else if (Config.Instance.activeLanguage == "ru")
                    {
                        d = rus;
                    }
                    WWErrors.ToConsole(Properties.CommonResource.eEventsJournals.TrimEnd() + " " + string.Format(d, DeepForAll));
                    cMeterEventsList lst = client.GetAllMeterJournals(DeepForAll);
                    if (lst != null)
                    {
                        int sn = 0;
                        Channel clCh = null;
                        DateTime lastDT = DateTime.MinValue;
                        bool findKip = false;
                        List<string> queryResults = new List<string>();
                        foreach (cMeterEvent p in lst.pList)
                        {
                            if (!findKip || sn != p.serial)
                            {
                                if (sn != p.serial)
                                {
                                    int j = -1;
                                    for (int k = 0; k < Channels.Count; k++)
                                    {
                                        clCh = (Channel)Channels[k];
                                        if ((int)clCh.serial == p.serial)
                                        {
                                            j = k;
                                            break;
                                        }
                                    }
                                    if (j < 0) continue;

                                    sn = (int)clCh.serial;
                                    // Resume point for journals is the last stored journal date,
                                    // compared with DeepForAll the same way as in the archive
                                    // walk.
                                    lastDT = GetLastDataJurnal(clCh.idSlaveMeter, PortID);
                                    if ((DateTime.Today - lastDT.Date).TotalDays > DeepForAll)
                                    {
                                        findKip = true;
                                        clCh.needReread = true;
                                        Channels[j] = clCh;
                                        continue;
                                    }
                                    findKip = false;
                                }
                                
                                if (p.dt > lastDT)
                                {
                                    // An empty evInfo is written as SQL null; otherwise it is
                                    // quoted with SqlText.
                                    queryResults.Add(MainVar.MakeExecSQL("AddToLog2", clCh.idSlaveFider.ToString() + ",'" + p.dt.ToString(MainVar.cDTimeMiSec) + "'," + p.ev.ToString() + "," + (string.IsNullOrEmpty(p.evInfo) ? "null" : "'" + SqlText(p.evInfo) + "'")));
                                }
                            }
                        }
                        if (queryResults.Count > 0)
                        {
                            this.queryResult = queryResults.ToArray();
                            ExecSqls();
                        }
                        allSuccess = true;
                    }
                    else
                    {
                        WWErrors.ToConsole(Properties.CommonResource.cNoData, new object[0]);
                        return;
                    }
                }

                foreach (Channel ch in Channels)
                {
                    if (!ch.needSOB)
                        continue;
                    if (allSuccess && !ch.needReread)
                        continue;
                    try
                    {
                        DateTime dtStart = GetLastDataJurnal(ch.idSlaveMeter, PortID);
                        if (dtStart > startDate)
                        {
                            dtStart = dtStart.AddSeconds(1);
                        }
                        if (dtStart >= DateTime.Today && !ch.needCurDay)
                        {
                            continue;
                        }
                        WWErrors.ToConsole("SN- {0} : {1} {2}", ch.serial, Properties.CommonResource.logLoadLogEventData.TrimEnd(), dtStart.ToString(MainVar.cDTime));

                        // The journal request sets no dr, so whatever default cGetData has is
                        // sent.
                        cGetData gd = new cGetData { mSerial = ch.serial, mType = ch.type, dtStart = dtStart, dtEnd = DateTime.Now.AddMinutes(5) };
                        cEventsList el;
                    getlgRetry:
                        client.ErrMessage = "";
                        el = client.GetEventsList(gd);
                        if (el == null || el.datalist == null)
                        {
                            if (client.ErrMessage == "MeterNotFound" || client.ErrMessage == "FiderNotFound")
                            {
                                WWErrors.ToConsole(Properties.CommonResource.cError + ": " + string.Format(Properties.CommonResource.errMeterNotFaund, ch.serial.ToString()));
                                continue;
                            }
                            else if (client.ErrMessage == "LostConnection" || !client.IsConnected())
                            {
                                if (ReconnectCnt < Repeat)
                                {
                                    WWErrors.ToConsole(Properties.CommonResource.logReconectTry);
                                    bool hs = client.Connect(IPAddr, IPPort);
                                    ReconnectCnt++;
                                    if (hs)
                                    {
                                        WWErrors.ToConsole(Properties.CommonResource.logReconectSuccess);
                                        ClearChannel(client.WaitResponseTimeout);
                                        goto getlgRetry;
                                    }
                                }
                                WWErrors.ToConsole(Properties.CommonResource.cError + ": " + Properties.CommonResource.logConnectLost);
                                return;
                            }
                            throw new Exception(client.ErrMessage);
                        }
                        ReconnectCnt = 0;
                        if (el.datalist.Count == 0)
                        {
                            continue;
                        }

                        int len = 0;
                        queryResult = new string[el.datalist.Count];
                        foreach (cEvent p in el.datalist)
                        {
                            // Every event in the list becomes one row, so the array is sized
                            // exactly to the list and has no empty entries.
                            queryResult[len++] = MainVar.MakeExecSQL("AddToLog", ch.idSlaveFider.ToString() + ", '" + p.dt.ToString(MainVar.cDTimeMiSec) + "'," + p.evId.ToString());
                        }
                        ExecSqls();
                    }
                    catch (Exception exc)
                    {
                        WWErrors.ToConsole(Properties.CommonResource.logErrDataParse.Trim() + " (" + ch.serial.ToString() + ") :" + exc.Message);
                        if (exc.Message == "Read timeout") ClearChannel(client.WaitResponseTimeout);
                    }
                }
            }
            catch (Exception exc)
            {
                string msg = Capt + Properties.CommonResource.cReadEventsError;
                throw WWErrors.CatchException(exc, true, true, msg);
            }
        }

        /// <summary>
        /// Reads quality parameters one meter at a time for channels with needGrPar set, using dr
        /// 2. It has no bulk pass. It resumes from the same code-62 date as LoadEnergyParam, so
        /// whichever of the two runs later starts from the data the other wrote.
        /// </summary>
        public override void LoadQualityParams()
        {
            try
            {
                bool isNeedFor = false;
                foreach (object o in Channels)
                {
                    Channel ch = (Channel)o;
                    if (ch.needGrPar)
                    {
                        isNeedFor = true;
                        break;
                    }
                }
                if (!isNeedFor)
                    return;

                foreach (Channel ch in Channels)
                {
                    if (!ch.needGrPar)
                        continue;
                    try
                    {
                        DateTime dtStart;
                        DateTime dtF2;
                        bool isV2;
                        // The one-second step and the needCurDay skip work as in LoadEnergyParam.
                        dtStart = GetLastDateExt(62, ch.idSlaveFider, ch.idSlaveMeter, PortID, 0, out dtF2, out isV2);
                        if (dtStart > startDate)
                        {
                            dtStart = dtStart.AddSeconds(1);
                        }
                        if (dtStart >= DateTime.Today && !ch.needCurDay)
                        {
                            continue;
                        }
                        WWErrors.ToConsole("SN-{0} : {1} {2}", ch.serial, Properties.CommonResource.logLoadQualityParams.TrimEnd(), dtStart.ToString(MainVar.cDTime));

                        // dr 2 is what separates this request from LoadEnergyParam's dr 0 request
                        // on the same call.
                        cGetData gd = new cGetData { mSerial = ch.serial, mType = ch.type, dtStart = dtStart, dtEnd = DateTime.Now.AddMinutes(5), dr = 2 };
                        cQualityParamsList qpl;
                    getparRetry:
                        client.ErrMessage = "";
                        qpl = client.GetQualityParamsList(gd);
                        if (qpl == null || qpl.datalist == null)
                        {
                            if (client.ErrMessage == "MeterNotFound" || client.ErrMessage == "FiderNotFound")
                            {
                                WWErrors.ToConsole(Properties.CommonResource.cError + ": " + string.Format(Properties.CommonResource.errMeterNotFaund, ch.serial.ToString()));
                                continue;
                            }
                            else if (client.ErrMessage == "LostConnection" || !client.IsConnected())
                            {
                                if (ReconnectCnt < Repeat)
                                {
                                    WWErrors.ToConsole(Properties.CommonResource.logReconectTry);
                                    bool hs = client.Connect(IPAddr, IPPort);
                                    ReconnectCnt++;
                                    if (hs)
                                    {
                                        WWErrors.ToConsole(Properties.CommonResource.logReconectSuccess);
                                        ClearChannel(client.WaitResponseTimeout);
                                        goto getparRetry;
                                    }
                                }
                                WWErrors.ToConsole(Properties.CommonResource.cError + ": " + Properties.CommonResource.logConnectLost);
                                return;
                            }
                            throw new Exception(client.ErrMessage);
                        }
                        ReconnectCnt = 0;
                        if (qpl.datalist.Count == 0)
                        {
                            continue;
                        }

                        int len = 0;
                        queryResult = new string[qpl.datalist.Count * 4];
                        foreach (cQualityParam p in qpl.datalist)
                        {
                            if (p.val.HasValue)
                            {
                                queryResult[len++] = MainVar.MakeExecSQL("AddToQuality", ch.idSlaveFider + ",'" + p.dt.ToString(MainVar.cDTime) + "'," + p.idParam + "," + p.val);
                            }
                        }
                        ExecSqls();
                    }
                    catch (Exception exc)
                    {
                        WWErrors.ToConsole(Properties.CommonResource.logErrDataParse.Trim() + " (" + ch.serial.ToString() + ") :" + exc.Message);
                        if (exc.Message == "Read timeout") ClearChannel(client.WaitResponseTimeout);
                    }
                }
            }
            catch (Exception exc)
            {
                string msg = Capt + Properties.CommonResource.logLoadEnergyParamError;
                throw WWErrors.CatchException(exc, true, true, msg);
            }
        }

        /// <summary>
        /// Sends firmware images newer than the concentrator's version, when AUTO_DCU_UPDATE is on.
        /// Errors are logged and never thrown, so a failed update does not stop the polling cycle.
        /// </summary>
        public override void DoDeviceUpdate()
        {
            if (!UpdateDCUFW)
                return;

            try
            {
                // A configured folder is taken relative to the application base after ".\\" is
                // removed. For example, ".\\fw" becomes BaseDirectory\fw. With nothing configured,
                // the DCUFWUpdate folder is used.
                string dir = Config.Instance.UpdateFWDir;
                if (string.IsNullOrEmpty(dir))
                {
                    dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DCUFWUpdate");
                }
                else
                {
                    dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dir.Replace(".\\", ""));
                }

                if (!Directory.Exists(dir))
                    return;

                // Only the top folder is scanned. Every qualifying newer file is sent, in the
                // order GetFiles returns them.
                foreach (string s in Directory.GetFiles(dir, "*", SearchOption.TopDirectoryOnly))
                {
                    string ext = Path.GetExtension(s).ToLower();
                    // Extensions are compared in lower case, so ".UPD" is accepted too.
                    if (ext != ".upd" && ext != ".gz" && ext != ".rpm")
                        continue;

                    // The version is taken from the second "_" part of the file name without its
                    // extension, as in "fw_1.2.3.upd". A part that is not a version is skipped.
                    string[] arr = Path.GetFileNameWithoutExtension(s).Split(new string[] { "_" }, StringSplitOptions.RemoveEmptyEntries);
                    Version fileVer, dcVer;
                    // Characters other than digits and dots are stripped before parsing. For
                    // example, "v2.1.0" becomes "2.1.0".
                    if (arr.Length < 2 || !Version.TryParse(Regex.Replace(arr[1], @"[^\d.]+", "").Trim('.'), out fileVer)) continue;
                    // An unknown or unparseable concentrator version ends the whole scan instead
                    // of moving on to the next file.
                    if (string.IsNullOrEmpty(DcSwVersion) || !Version.TryParse(Regex.Replace(DcSwVersion, @"[^\d.]+", "").Trim('.'), out dcVer)) return;
                    // For example, file version 2.1.0 against concentrator 2.0.5 gives a positive
                    // CompareTo, so the file is sent. An equal or older file is ignored.
                    if (fileVer.CompareTo(dcVer) > 0)
                    {
                        // Logs in before each image is sent, and throws with the client error when
                        // login fails or returns null.
                        bool? r = client.Login(cUser);
                        if (!r.HasValue || !r.Value)
                            throw new Exception(client.ErrMessage);

                        WWErrors.ToConsole(string.Format(Properties.CommonResource.cDCUFWUpdate, s));
                        byte[] bytes = File.ReadAllBytes(s);
                        // .upd files go as UpgradeProject, while .gz and .rpm go as
                        // UpgradeArchive.
                        bool isArchive = ext != ".upd";
                        var resp = client.SendDCImage(bytes, isArchive ? RequestType.UpgradeArchive : RequestType.UpgradeProject);
                        WWErrors.ToConsole(string.Format(Properties.CommonResource.cDCUFWUpdateSuccess, resp));
                    }
                }
            }
            catch (Exception exc)
            {
                WWErrors.ToConsole(string.Format(Properties.CommonResource.cDCUFWUpdateError, exc.Message));
            }
        }

        #region MeterList

        /// <summary>
        /// Adds or updates a database meter for each entry of the concentrator list. Each meter has
        /// its own try, so one failure is logged and the rest continue.
        /// </summary>
        private void HandleMeterList(List<cMeter> mList)
        {
            if (mList == null || mList.Count == 0)
                return;

            // New meters are placed under this configuration-tree node.
            int root = GetRootNodeForDCUMeters();

            for (int i = 0; i < mList.Count; i++)
            {
                cMeter m = mList[i];
                try
                {
                    if (m.Type == eMeterType.StrUnknown)
                    {
                        WWErrors.ToConsole(string.Format("{0} {1}", Properties.CommonResource.logUnknownMeterType.Trim(), m.Serial));
                        continue;
                    }
                    // A meter counts as existing when an active t_schet row has the same serial
                    // and type. A meter with a new type gets a new record.
                    object o = ModuleDB.SelectScalar("select idschet from t_schet where serial={0} and idtypeschet={1} and dt_end is null", m.Serial, (int)m.Type);
                    if (o == null)
                        AddMeter(m, IdFider, root, DcSwVersion, PortID);
                    else
                        UpdateMeter(m, IdFider, (int)o, root, DcSwVersion, PortID);

                    mList[i] = m;
                }
                catch (Exception exc)
                {
                    WWErrors.ToConsole(string.Format("{0} {1} sn={2} type={3}: {4}", Properties.CommonResource.cError, Properties.CommonResource.cbAutoRefresh, m.Serial, m.Type, exc.Message));
                }
            }
        }

        /// <summary>
        /// Creates the fider, meter, tree nodes, link and parameters for one concentrator meter.
        /// Returns the new meter id, or -1 for an unknown type. Database errors propagate to the
        /// caller, and rows already inserted are kept.
        /// </summary>
        public static int AddMeter(cMeter meter, int masterId, int confTreeNodeId, string dcVers, int idPort)
        {
            if (meter.Type == eMeterType.StrUnknown)
            {
                WWErrors.ToConsole("WARNING: meter type is UNKNOWN '" + meter.Name + "' " + meter.Serial.ToString() + " - will skipped");
                return -1;
            }
            // Passed as idtypefider of the new fider.
            int curSoob = 100;

            WWErrors.ToConsole(string.Format("{0} '{1}' sn={2} type={3}", Properties.CommonResource.mnAddMeter, meter.Name, meter.Serial, meter.Type));

            int idFider = ModuleDB.GetNextIdFromSequence("t_fiders");
            int idMeter = ModuleDB.GetNextIdFromSequence("t_schet");
            // Finds the idgrcom whose value equals the meter interval, falling back to 40 when
            // none matches.
            object o = ModuleDB.SelectScalarNE("select idgrcom from sp_grcom where value={0}", meter.Interval) ?? 40;
            ModuleDB.ExecNonQuery(string.Format(sqlInsertFider, curSoob, idFider, SqlText(meter.Name), MainVar.DateToDateTimeFormat(meter.DtStart)));
            ModuleDB.ExecNonQuery(string.Format(sqlInsertMeter, idMeter, idFider, (int)meter.Type, meter.Serial, MainVar.DateToDateTimeFormat(meter.DtStart), meter.Active, SqlText(meter.Name), string.IsNullOrEmpty(meter.CallNum) ? "null" : "'" + SqlText(meter.CallNum) + "'",o));
            // Turns on sync for the new meter, with minsync 50 and maxsync 1800.
            ModuleDB.ExecNonQuery(string.Format("update t_schet set needsync=1, minsync=50, maxsync=1800 where idschet={0}", idMeter));

            // Tree ids come from the t_conftree sequence and also serve as sortnum. The FIDER node
            // hangs under confTreeNodeId.
            int forSortNum = ModuleDB.GetNextIdFromSequence("t_conftree");
            ModuleDB.ExecNonQuery(string.Format(sqlInsertConfTree, forSortNum, confTreeNodeId, "FIDER", SqlText(meter.Name), idFider, forSortNum));
            
            // The METER node, named by serial, is a child of the FIDER node just inserted.
            int forSortNum1 = ModuleDB.GetNextIdFromSequence("t_conftree");
            ModuleDB.ExecNonQuery(string.Format(sqlInsertConfTree, forSortNum1, forSortNum, "METER", meter.Serial.ToString(), idMeter, forSortNum1));

            // Links the new fider to the master so loadChannels picks the meter up.
            ModuleDB.ExecNonQuery(string.Format(sqlInsertPortLink, masterId, idFider));
            
            // Only non-EXT_ parameters go to t_schetparam, and a failed insert is ignored. EXT_
            // keys are turned into t_schetextparam rows by UpdateMeterExtParam.
            if (meter.ParamList != null)
            {
                foreach (cParameter p in meter.ParamList)
                {
                    if (!p.ParamKey.StartsWith("EXT_"))
                    {
                        try
                        {
                            ModuleDB.ExecNonQuery(string.Format(sqlInsertParam, idMeter, SqlText(p.ParamKey), SqlText(p.ParamValue)));
                        }
                        catch { }
                    }
                }
            }

            // This meter type also gets PHASE_CNT 1 on its fider.
            if (meter.Type == eMeterType.StrR4TM3_jp)
            {
                try
                {
                    ModuleDB.ExecNonQuery(string.Format(sqlInsertFiderParam, idFider, "PHASE_CNT", 1));
                }
                catch{ }
            }

            UpdateMeterExtParam(meter, idMeter, dcVers, idPort);
            return idMeter;
        }

        /// <summary>
        /// Rebuilds a meter's t_schetextparam rows from the concentrator's EXT_ parameters. These
        /// are the rows loadChannels reads back as need and deep flags. Any exception, such as a
        /// null ParamList or a non-numeric value, stops it silently and keeps the rows inserted so
        /// far.
        /// </summary>
        public static void UpdateMeterExtParam(cMeter meter, int idMeter, string dcVers, int idPort)
        {
            try
            {
                // Removes the rows for every port, not only idPort, before inserting the new ones.
                ModuleDB.ExecNonQuery(string.Format("delete from t_schetextparam where idschet={0}", idMeter));

                string a;
                string d;
                int deep = 30;
                // Table 5 is read back as needCurDay. Without the key, firmware 2.0.0 or newer
                // gets an explicit disabled row; older firmware gets none, which loadChannels
                // treats as enabled.
                if (meter.ParamList.Exists(p => p.ParamKey == "EXT_CURRENT_ENABLE"))
                {
                    a = meter.ParamList.Find(p => p.ParamKey == "EXT_CURRENT_ENABLE").ParamValue;
                    ModuleDB.ExecNonQuery(string.Format("insert into t_schetextparam (idschet, idtable, active, deep, idport) values ({0},{1},{2},{3},{4})", idMeter, 5, int.Parse(a), 0, idPort));

                }
                else if(Utils.CompareVersion(dcVers, "2.0.0") >= 0)
                {
                    ModuleDB.ExecNonQuery(string.Format("insert into t_schetextparam (idschet, idtable, active, deep, idport) values ({0},{1},{2},{3},{4})", idMeter, 5, 0, 0, idPort));
                }

                // Table 1 holds the autoread flag and depth.
                if (meter.ParamList.Exists(p => p.ParamKey == "EXT_AUTOREAD_ENABLE"))
                {
                    a = meter.ParamList.Find(p => p.ParamKey == "EXT_AUTOREAD_ENABLE").ParamValue;
                    // A missing or "0" depth becomes 30.
                    d = (meter.ParamList.Exists(p => p.ParamKey == "EXT_AUTOREAD_DEEP") &&
                        meter.ParamList.Find(p => p.ParamKey == "EXT_AUTOREAD_DEEP").ParamValue != "0") ?
                        meter.ParamList.Find(p => p.ParamKey == "EXT_AUTOREAD_DEEP").ParamValue : deep.ToString();
                    ModuleDB.ExecNonQuery(string.Format("insert into t_schetextparam (idschet, idtable, active, deep, idport) values ({0},{1},{2},{3},{4})", idMeter, 1, int.Parse(a), int.Parse(d), idPort));
                }
                // Table 2 holds the profile flag and depth. A depth of "0" is replaced by 30
                // below.
                if (meter.ParamList.Exists(p => p.ParamKey == "EXT_PROFILE_ENABLE"))
                {
                    a = meter.ParamList.Find(p => p.ParamKey == "EXT_PROFILE_ENABLE").ParamValue;
                    d = meter.ParamList.Exists(p => p.ParamKey == "EXT_PROFILE_DEEP") ? meter.ParamList.Find(p => p.ParamKey == "EXT_PROFILE_DEEP").ParamValue : deep.ToString();
                    if (d == "0")
                    {
                        d = deep.ToString();
                    }
                    ModuleDB.ExecNonQuery(string.Format("insert into t_schetextparam (idschet, idtable, active, deep, idport) values ({0},{1},{2},{3},{4})", idMeter, 2, int.Parse(a), int.Parse(d), idPort));
                }
                else if(Utils.CompareVersion(dcVers, "2.0.0") >= 0)
                {
                    // Without the profile key, firmware 2.0.0 or newer gets disabled rows for
                    // tables 2 and 6 with depth 30.
                    ModuleDB.ExecNonQuery(string.Format("insert into t_schetextparam (idschet, idtable, active, deep, idport) values ({0},{1},{2},{3},{4})", idMeter, 2, 0, deep, idPort));
                    ModuleDB.ExecNonQuery(string.Format("insert into t_schetextparam (idschet, idtable, active, deep, idport) values ({0},{1},{2},{3},{4})", idMeter, 6, 0, deep, idPort));
                }
                // Table 3 holds the journal flag. Its depth is used as given, so "0" stays 0.
                if (meter.ParamList.Exists(p => p.ParamKey == "EXT_JOURNAL_ENABLE"))
                {
                    a = meter.ParamList.Find(p => p.ParamKey == "EXT_JOURNAL_ENABLE").ParamValue;
                    d = meter.ParamList.Exists(p => p.ParamKey == "EXT_JOURNAL_DEEP") ? meter.ParamList.Find(p => p.ParamKey == "EXT_JOURNAL_DEEP").ParamValue : deep.ToString();
                    ModuleDB.ExecNonQuery(string.Format("insert into t_schetextparam (idschet, idtable, active, deep, idport) values ({0},{1},{2},{3},{4})", idMeter, 3, int.Parse(a), int.Parse(d), idPort));
                }
                // Table 4 holds the flag read back as needParam, with depth 0.
                if (meter.ParamList.Exists(p => p.ParamKey == "EXT_MULTIM_ENABLE"))
                {
                    a = meter.ParamList.Find(p => p.ParamKey == "EXT_MULTIM_ENABLE").ParamValue;
                    ModuleDB.ExecNonQuery(string.Format("insert into t_schetextparam (idschet, idtable, active, deep, idport) values ({0},{1},{2},{3},{4})", idMeter, 4, int.Parse(a), 0, idPort));
                }
            }
            catch { }
        }

        /// <summary>
        /// Refreshes an existing meter from the concentrator list and makes sure it is linked to
        /// this master. Returns the same idMeter.
        /// </summary>
        public static int UpdateMeter(cMeter meter, int masterId, int idMeter, int confTreeNodeId, string dcVers, int idPort)
        {
            object o = ModuleDB.SelectScalarNE("select idgrcom from sp_grcom where value={0}", meter.Interval) ?? 40;
            // Only active, callnum and idgrcom are updated; name, type and start date stay as
            // stored.
            ModuleDB.ExecNonQuery(string.Format("Update t_schet set isactive={1},callnum={2},idgrcom={3} where idschet={0}", idMeter, meter.Active, string.IsNullOrEmpty(meter.CallNum) ? "null" : "'" + SqlText(meter.CallNum) + "'", o));
            object idFider = ModuleDB.SelectScalar("select idfiders from t_schet where idschet={0}", idMeter);
            // count is taken before any link is added, and is checked again below.
            object count = ModuleDB.SelectScalar("select count(*) from t_fiderlink where idmaster={0} and idslave={1}", masterId, idFider);
            if (count.ToString() == "0")
            {
                WWErrors.ToConsole(Properties.CommonResource.logLinkMeterRpoint, new object[] { "'" + meter.Name + "' " + meter.Serial.ToString(), "" });
                ModuleDB.ExecNonQuery(string.Format(sqlInsertPortLink, masterId, (int)idFider));
            }

            if (meter.ParamList != null)
            {
                // Each non-EXT_ parameter is replaced by delete then insert. Parameters missing
                // from the list are left alone.
                foreach (cParameter p in meter.ParamList)
                {
                    if (!p.ParamKey.StartsWith("EXT_"))
                    {
                        ModuleDB.ExecNonQuery(string.Format(sqlDeleteParam, idMeter, SqlText(p.ParamKey)));
                        ModuleDB.ExecNonQuery(string.Format(sqlInsertParam, idMeter, SqlText(p.ParamKey), SqlText(p.ParamValue)));
                    }
                }
            }

            // Extended settings are rebuilt only for a meter linked to this master just now. An
            // already linked meter keeps its database settings, which SendMeterParamToDC then
            // pushes to the concentrator.
            if (count.ToString() == "0")
            {
                UpdateMeterExtParam(meter, idMeter, dcVers, idPort);
            }
            
            return idMeter;
        }

        /// <summary>
        /// Unlinks from idMaster every fider whose meter id is not in mList. It reports success as
        /// a boolean and logs failures. confTreeNodeId is not used.
        /// </summary>
        public static bool DeleteMeters(List<cMeter> mList, int idMaster, int confTreeNodeId)
        {
            try
            {
                string str = string.Join(",", mList.Select(x => x.Id.ToString()).ToArray());
                // The Id values of mList are joined into the IN list. For example, ids 4 and 7
                // keep only the links of those two meters' fiders.
                ModuleDB.ExecNonQuery(string.Format("delete from t_fiderlink where idmaster={0} and idslave not in (select idfiders from t_schet where idschet in ({1}))", idMaster, str));

                return true;
            }
            catch (Exception exc)
            {
                WWErrors.ToConsole("Error while searching for disabled meters: {0}", new object[] { exc.Message });
                return false;
            }
        }

        /// <summary>
        /// Fills mList from the concentrator. Exceptions are swallowed, so after a failure mList
        /// keeps whatever it held before the call.
        /// </summary>
        private void GetMeterList()
        {
            try
            {
                // GetMetersList2 is looked up by reflection and used only when it exists and the
                // firmware is 1.0.17 or newer.
                MethodInfo method = client.GetType().GetMethod("GetMetersList2");
                if (method != null)
                {
                    if (Utils.CompareVersion(DcSwVersion, "1.0.17") >= 0)
                    {
                        mList = (List<cMeter>)method.Invoke(client, null);
                    }
                    else
                    {
                        mList = client.GetMetersList();
                    }
                }
                else
                {
                    mList = client.GetMetersList();
                }
            }
            catch { }

        }

        /// <summary>
        /// Makes the concentrator's per-meter EXT_ settings match the channel flags and depths from
        /// the database, then sends only the changed meters. Returns false on any error after
        /// logging it, and true when nothing needed sending.
        /// </summary>
        private bool SendMeterParamToDC()
        {
            if (mList == null || mList.Count == 0)
                return true;
            try
            {
                // Only meters that have a channel are compared; others are sent only if their
                // Operation from the list is already something other than NoLoad.
                foreach (Channel ch in Channels)
                {
                    cMeter m = mList.Find(x => x.Serial == ch.serial);
                    if (m != null)
                    {                      
                        // A missing key or a different value is replaced with the database value.
                        // For example, needAU true against "0" stores "1". List.Remove with the
                        // null from a failed Find does nothing.
                        if (!m.ParamList.Exists(p => p.ParamKey == "EXT_CURRENT_ENABLE") || ((m.ParamList.Find(p => p.ParamKey == "EXT_CURRENT_ENABLE").ParamValue == "1") != ch.needCurDay))
                        {
                            m.ParamList.Remove(m.ParamList.Find(p => p.ParamKey == "EXT_CURRENT_ENABLE"));
                            m.ParamList.Add(new cParameter { ParamKey = "EXT_CURRENT_ENABLE", ParamValue = ch.needCurDay ? "1" : "0" });
                            m.Operation = Operation.OverwriteAll;
                        }

                        if (!m.ParamList.Exists(p => p.ParamKey == "EXT_AUTOREAD_ENABLE") || ((m.ParamList.Find(p => p.ParamKey == "EXT_AUTOREAD_ENABLE").ParamValue == "1") != ch.needAU))
                        {
                            m.ParamList.Remove(m.ParamList.Find(p => p.ParamKey == "EXT_AUTOREAD_ENABLE"));
                            m.ParamList.Add(new cParameter { ParamKey = "EXT_AUTOREAD_ENABLE", ParamValue = ch.needAU ? "1" : "0" });
                            m.Operation = Operation.OverwriteAll;
                        }

                        // Depths are compared as text, so "030" and 30 count as different and the
                        // value is rewritten.
                        if (!m.ParamList.Exists(p => p.ParamKey == "EXT_AUTOREAD_DEEP") ||
                            (m.ParamList.Find(p => p.ParamKey == "EXT_AUTOREAD_DEEP").ParamValue != ch.deepAU.ToString()))
                        {
                            m.ParamList.Remove(m.ParamList.Find(p => p.ParamKey == "EXT_AUTOREAD_DEEP"));
                            m.ParamList.Add(new cParameter { ParamKey = "EXT_AUTOREAD_DEEP", ParamValue = ch.deepAU.ToString() });
                            m.Operation = Operation.OverwriteAll;
                        }

                        if (!m.ParamList.Exists(p => p.ParamKey == "EXT_PROFILE_ENABLE") || ((m.ParamList.Find(p => p.ParamKey == "EXT_PROFILE_ENABLE").ParamValue == "1") != ch.needGR))
                        {
                            m.ParamList.Remove(m.ParamList.Find(p => p.ParamKey == "EXT_PROFILE_ENABLE"));
                            m.ParamList.Add(new cParameter { ParamKey = "EXT_PROFILE_ENABLE", ParamValue = ch.needGR ? "1" : "0" });
                            m.Operation = Operation.OverwriteAll;
                        }

                        if (!m.ParamList.Exists(p => p.ParamKey == "EXT_PROFILE_DEEP") ||
                            (m.ParamList.Find(p => p.ParamKey == "EXT_PROFILE_DEEP").ParamValue != ch.deepGR.ToString()))
                        {
                            m.ParamList.Remove(m.ParamList.Find(p => p.ParamKey == "EXT_PROFILE_DEEP"));
                            m.ParamList.Add(new cParameter { ParamKey = "EXT_PROFILE_DEEP", ParamValue = ch.deepGR.ToString() });
                            m.Operation = Operation.OverwriteAll;
                        }

                        if (!m.ParamList.Exists(p => p.ParamKey == "EXT_JOURNAL_ENABLE") || ((m.ParamList.Find(p => p.ParamKey == "EXT_JOURNAL_ENABLE").ParamValue == "1") != ch.needSOB))
                        {
                            m.ParamList.Remove(m.ParamList.Find(p => p.ParamKey == "EXT_JOURNAL_ENABLE"));
                            m.ParamList.Add(new cParameter { ParamKey = "EXT_JOURNAL_ENABLE", ParamValue = ch.needSOB ? "1" : "0" });
                            m.Operation = Operation.OverwriteAll;
                        }

                        if (!m.ParamList.Exists(p => p.ParamKey == "EXT_JOURNAL_DEEP") ||
                            (m.ParamList.Find(p => p.ParamKey == "EXT_JOURNAL_DEEP").ParamValue != ch.deepSOB.ToString()))
                        {
                            m.ParamList.Remove(m.ParamList.Find(p => p.ParamKey == "EXT_JOURNAL_DEEP"));
                            m.ParamList.Add(new cParameter { ParamKey = "EXT_JOURNAL_DEEP", ParamValue = ch.deepSOB.ToString() });
                            m.Operation = Operation.OverwriteAll;
                        }

                        // The continue only skips this last check when the value already matches.
                        if (m.ParamList.Exists(p => p.ParamKey == "EXT_MULTIM_ENABLE") &&
                            ((m.ParamList.Find(p => p.ParamKey == "EXT_MULTIM_ENABLE").ParamValue == "1") == ch.needParam))
                        {
                            continue;
                        }
                        m.ParamList.Remove(m.ParamList.Find(p => p.ParamKey == "EXT_MULTIM_ENABLE"));
                        m.ParamList.Add(new cParameter { ParamKey = "EXT_MULTIM_ENABLE", ParamValue = ch.needParam ? "1" : "0" });
                        m.Operation = Operation.OverwriteAll;
                    }
                }

                // Sends only meters marked for writing; when none are marked, no connection or
                // login happens.
                List<cMeter> mx = mList.FindAll(meter => meter.Operation != Operation.NoLoad);
                if (mx.Count == 0)
                    return true;

                bool? res;
                // Connects with credentials when the link dropped, otherwise logs in on the open
                // connection.
                if (!client.IsConnected())
                {
                    res = client.Connect(IPAddr, IPPort, cUser);
                }
                else
                {
                    res = client.Login(cUser);
                }

                if (!res.HasValue || !res.Value)
                    throw new Exception(client.ErrMessage);

                ResponseType r = client.ExecMeters(mx);
                if (r != ResponseType.Success)
                    throw new Exception(client.ErrMessage);

                // Logout runs only after a successful ExecMeters; a failure throws before reaching
                // it.
                client.Logout();

                WWErrors.ToConsole("Sending meters parameters to DC");
                return true;
            }
            catch (Exception exc)
            {
                WWErrors.ToConsole("Error while sending meters parameters to DC: {0}", exc.Message);
                return false;
            }
        }

        #endregion

        /// <summary>
        /// For each channel flagged by the autoread load, records this port as its last reading
        /// point with the current time. When a different port held that role before, the old point
        /// and time move to the second slot. Errors are logged only.
        /// </summary>
        private void SetLastDCU()
        {
            if (useDump)
            {
                WWErrors.ToConsole("SetLastDCU...");
            }

            try
            {
                // The port id is stored as text in LAST_POINT1.
                int pr_id = comPort.IdPorts;
                List<string> queryResults = new List<string>();
                foreach (Channel ch in Channels)
                {
                    if (ch.setLastDCU)
                    {
                        // These statements are only queued until ExecSqls below, so the selects
                        // that follow still see the values from before this run.
                        queryResults.Add(string.Format("delete from t_fidersparam where idfiders={0} and paramname in ('{1}','{2}');", ch.idSlaveFider, cLAST_POINT1, cLAST_DT1));
                        queryResults.Add(string.Format("insert into t_fidersparam (idfiders,paramname,val) values({0},'{1}','{2}');", ch.idSlaveFider, cLAST_POINT1, pr_id));
                        queryResults.Add(string.Format("insert into t_fidersparam (idfiders,paramname,val) values({0},'{1}','{2}');", ch.idSlaveFider, cLAST_DT1, DateTime.Now.ToString(MainVar.cDTime)));

                        // For example, a stored point of 12 while this port is 15 means the meter
                        // was last read elsewhere. 12 and its time are then copied to LAST_POINT2
                        // and LAST_DT2.
                        string prVal = ModuleDB.SelectStringNE(string.Format("select val from t_fidersparam where idfiders={0} and paramname='{1}'", ch.idSlaveFider, cLAST_POINT1));
                        if (!string.IsNullOrEmpty(prVal) && prVal != pr_id.ToString())
                        {
                            queryResults.Add(string.Format("delete from t_fidersparam where idfiders={0} and paramname in ('{1}','{2}');", ch.idSlaveFider, cLAST_POINT2, cLAST_DT2));
                            queryResults.Add(string.Format("insert into t_fidersparam (idfiders,paramname,val) values({0},'{1}','{2}');", ch.idSlaveFider, cLAST_POINT2, prVal));

                            // The previous time is copied only when one exists, but LAST_DT2 was
                            // already deleted above either way.
                            string dtVal = ModuleDB.SelectStringNE(string.Format("select val from t_fidersparam where idfiders={0} and paramname='{1}'", ch.idSlaveFider, cLAST_DT1));
                            if (!string.IsNullOrEmpty(dtVal))
                            {
                                queryResults.Add(string.Format("insert into t_fidersparam (idfiders,paramname,val) values({0},'{1}','{2}');", ch.idSlaveFider, cLAST_DT2, dtVal));
                            }
                            if (useDump)
                            {
                                WWErrors.ToConsole(string.Format("Warning: DCU was changed, meter={0} prev point={1} {2}", ch.serial, prVal, string.IsNullOrEmpty(dtVal) ? "" : dtVal));
                            }
                        }
                    }
                }

                if (queryResults.Count > 0)
                {
                    this.queryResult = queryResults.ToArray();
                    ExecSqls();
                }
                // Flags are cleared after the batch runs, so the next write covers only newly
                // loaded meters.
                unsetLastDCU();
            }
            catch (Exception exc)
            {
                WWErrors.ToConsole("SetLastDCU exception: " + exc.Message);
            }
        }

        /// <summary>
        /// Waits up to timeout for one pending response and discards it, ignoring any error. This
        /// lets a retried or following request start on an empty channel.
        /// </summary>
        private void ClearChannel(int timeout)
        {
            try
            {
                client.WaitResponse(timeout);
            }
            catch { }
        }

        /// <summary>
        /// Doubles single quotes for SQL literals, and returns null for null.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
