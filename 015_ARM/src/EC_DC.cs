/*
 * Drives a meter data concentrator over a TCP connection made by a TelnoVik Protocol client, and
 * stores what it reads in the database. HandShake fills Channels from the port's links to active
 * meters and connects. When the AUTO_METER_LIST parameter is "1", it also syncs the configuration
 * tables with the concentrator's own meter list. The Load* methods then walk Channels. For each
 * meter they request data from the last stored point up to now, build AddToData or AddToLog calls
 * into queryResult and run them through ExecSqls. The Load* methods therefore depend on HandShake
 * having filled Channels first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Data;
using TelnoVik;
using System.Windows.Forms;


namespace ARM
{
    /// <summary>
    /// Meter device for the concentrator; every meter it reads is reached through the concentrator
    /// rather than over a port of its own.
    /// </summary>
    public class EC_DC : MeterDevice
    {
        /// <summary>
        /// One protocol client per device, created in the constructor and reused by every request;
        /// HandShake connects it and Close closes it.
        /// </summary>
        private readonly Protocol client;

        /// <summary>
        /// Host and port come from the device row's ipadres and ipport columns; a non-numeric port
        /// leaves IPPort at 0.
        /// </summary>
        private readonly string IPAddr;
        private readonly int IPPort;

        private const string dtFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// One meter linked to this port. It holds both the fider id, which is written as the owner
        /// of stored values, and the t_schet id, which is used for last-date lookups.
        /// </summary>
        private struct Channel
        {
            public int idSlaveFider;
            public int idSlaveMeter;
            public ulong serial;
            /// <summary>
            /// Taken from sp_grcom.value through the meter's idgrcom.
            /// </summary>
            public int period;
            public byte type;
        }

        /// <summary>
        /// Holds boxed Channel values, so each foreach below works on an unboxed copy.
        /// </summary>
        private ArrayList Channels;

        #region для обновления конфик. таблиц автоматом

        /// <summary>
        /// Yields the next free id as max plus one, or 1 when the table is empty because max
        /// returns null. Example: if the highest idnode is 41, this returns 42.
        /// </summary>
        private const string sqlSelMaxId = "select coalesce( (select max({0}) + 1 from {1}), 1)";

        /// <summary>
        /// Text slots {2} and {3} sit inside quotes, so callers pass names through SqlText; etype
        /// is always 1.
        /// </summary>
        private const string sqlInsertConfTree = "insert into t_conftree (idnode, parentref, typedenom, nodename, objref, sortnum, etype) " +
                                                    "values ({0},{1},'{2}','{3}',{4},{5},1)";
        /// <summary>
        /// data_set ({2}) is not quoted here, so the value from MainVar.DateToDateTimeFormat has to
        /// be a complete SQL literal by itself.
        /// </summary>
        private const string sqlInsertFider = "insert into t_fiders (idobjects, idtypefider, idfiders, namefider, data_set) " +
                                                    "values(0,10, {0},'{1}',{2})";
        /// <summary>
        /// {2} fills both idtypeschet and idsubtypeschet with the meter type. idgrcom is fixed at
        /// 40 and drmeter at 15. callnum ({7}) is unquoted, so SqlCallNum supplies either quotes or
        /// null.
        /// </summary>
        private const string sqlInsertMeter = "insert into t_schet " +
	                                                "(idschet, idfiders, idtypeschet, idgrcom, serial, dt_start, drmeter, isactive, descr,callnum,idsubtypeschet) " +
	                                                "values({0},{1},{2},40,{3},{4},15,{5},'{6}',{7},{2})";
        /// <summary>
        /// Links a fider to the port with channel, dr and koef all set to 1.
        /// </summary>
        private const string sqlInsertPortLink = "insert into t_fiderlink (idmaster,idslave,channel,dr,koef) values ({0},{1},1,1,1)";
        private const string sqlInsertParam = "insert into t_schetparam (idschet, paramname, val) values ({0},'{1}','{2}')";
        /// <summary>
        /// Used together with sqlInsertParam to replace one named parameter of a meter.
        /// </summary>
        private const string sqlDeleteParam = "delete from t_schetparam where idschet={0} and paramname='{1}'";

        #endregion

        public EC_DC(System.Data.IDataReader myRead, Connect con) : base(myRead, con)
        {
            // No port connection is requested here; the TCP link is opened by the client in
            // HandShake.
            isNeedPortConnect = false;
            IPAddr = myRead["ipadres"].ToString();
            int.TryParse(myRead["ipport"].ToString(), out IPPort);
            client = new Protocol();
        }

        /// <summary>
        /// Rebuilds Channels from the database. It joins fider links of this port (idMaster =
        /// idFider) to meters whose dt_end is null, and limits the result to SubDevices when that
        /// list is not empty. Any error, including an empty result, is only logged. Channels is
        /// always a new list afterwards, and a failure part way through keeps the rows read before
        /// it.
        /// </summary>
        private void loadChannels()
        {
            Channels = new ArrayList();
            try
            {
                string sql = "select l.*, m.serial, m.idSchet, m.idTypeSchet, gr.value as periodgr" +
                    " from t_FiderLink l, t_schet m, sp_grcom gr " +
                    " where l.idSlave=m.idFiders and m.dt_end is null and m.idgrcom=gr.idgrcom and l.idMaster=" + idFider.ToString();

                if (SubDevices != null && SubDevices.Count > 0)
                {
                    // SubDevicesString holds t_schet ids; they are mapped back to fider ids
                    // because links are stored by fider.
                    sql += " and l.idslave in (select idfiders from t_schet where idschet in (" + SubDevicesString + "))";
                }
                // Ordering by link channel fixes the order in which the Load* methods poll the
                // meters.
                sql += " order by channel";
                if (Config.Instance.useDump_)
                    WWErrors.ToConsole(Properties.CommonResource.logCreateMeterList, this);

                IDataReader myRead = null;
                // Reuses the shared connection held in DBToolKit.sqlConn.
                DBToolKit.sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
                try
                {
                    myRead = SQLQuery.Select(sql, DBToolKit.sqlConn, true);
                    while (myRead.Read())
                    {
                        Channel chan = new Channel();
                        // Every column is parsed from its string form, so a null or non-numeric
                        // value throws here and ends the loop at this row.
                        chan.idSlaveFider = int.Parse(myRead["idSlave"].ToString());
                        chan.idSlaveMeter = int.Parse(myRead["idSchet"].ToString());
                        chan.serial = ulong.Parse(myRead["serial"].ToString());
                        chan.period = int.Parse(myRead["periodgr"].ToString());
                        chan.type = byte.Parse(myRead["idTypeSchet"].ToString());
                        Channels.Add(chan);
                    }
                    myRead.Close();
                }
                finally
                {
                    // Closes the reader when a parse error left the loop before the normal Close.
                    if (myRead != null && !myRead.IsClosed)
                        myRead.Close();
                }

                if (Config.Instance.useDump_)
                    WWErrors.ToConsole(string.Format(Properties.CommonResource.logMeterSelected, Channels.Count), this);
                // This throw is caught just below, so an empty list is reported in the log and not
                // to the caller.
                if (Channels.Count == 0)
                    throw new Exception(Properties.CommonResource.logNoMeterForReq);
            }
            catch (Exception ex)
            {
                WWErrors.ToConsole(Properties.CommonResource.logErrorMeterListCreate, ex);
            }
        }
         

        /// <summary>
        /// Sets handshake to true when the client is already connected, without reloading Channels.
        /// Otherwise it reloads Channels, applies ReadTimeout, and takes the handshake result from
        /// Connect.
        /// </summary>
        public override void HandShake(int repeat)
        {
            handshake = false;
            try
            {
                if (client != null && client.IsConnected())
                {
                    handshake = true;
                    return;
                }
                loadChannels();

                if (Channels.Count == 0)
                {
                    handshake = false;
                }

                // ReadTimeout is cast to int before it becomes the client's response timeout.
                client.WaitResponseTimeout = (int)ReadTimeout;
                handshake = client.Connect(IPAddr, IPPort);
                if (handshake)
                {
                   // Any failure while syncing the meter list is ignored, so a successful Connect
                   // still counts as a handshake.
                   try { 
                    if (  MeterParam.ContainsKey("AUTO_METER_LIST") && MeterParam["AUTO_METER_LIST"].ToString() == "1")
                    {
                        WWErrors.ToConsole(Properties.CommonResource.logAutoMeterListUpdate);
                        List<cMeter> mList = client.GetMetersList();
                        HandleMeterList(mList);
                    }
                    }
                    catch { }
                }
            }
            catch (Exception eh)
            {
                // An exception before Connect returns leaves handshake false.
                WWErrors.ToConsole(Capt + Properties.CommonResource.cConnectionError, eh);
            }


        }

        /// <summary>
        /// Closes the client only after a successful handshake. Errors are ignored, and the finally
        /// block resets handshake to false on every path.
        /// </summary>
        public override void Close()
        {
            try
            {
                WWErrors.ToConsole(@Properties.CommonResource.logMeterClose.Trim() + " ", this);
                if (handshake)
                {
                    if (client != null && client.IsConnected())
                        client.Close();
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

        public override DateTime GetTime()
        {
            try
            {
                // A null time means the request failed; the client's ErrMessage becomes the
                // exception text.
                DateTime? dt = client.GetDcTime();
                if (dt == null ) throw new Exception(client.ErrMessage);
                return (DateTime)dt;
            }
            catch (Exception e)
            {
                throw WWErrors.CatchException(e, true, true, Capt + ": " + Properties.CommonResource.cReadDateTimeError);
            }
        }

        public override void SetTime(DateTime newTime)
        {
            try
            {
                ResponseType rt = client.SetDcTime(  newTime);
                // Any response other than OK is turned into an exception whose message is the enum
                // name.
                if (rt != TelnoVik.ResponseType.OK) throw new Exception(rt.ToString());
            }
            catch (Exception e)
            {
                throw WWErrors.CatchException(e, true, true, Capt + Properties.CommonResource.cSyncTimeError + e.Message);
            }
        }

        /// <summary>
        /// Reads daily archive (autoread) values for each channel, for dr 1 to 4. Errors are caught
        /// per meter, so one failing meter is logged and the next one is still read. Only an error
        /// outside that loop reaches the outer catch and is rethrown.
        /// </summary>
        public override void LoadArchiveData()
        {

            try
            {
                foreach (Channel ch in Channels)
                {
                    try
                    {
                        // Requests start the day after the last stored billing date. The skip
                        // below stops a meter whose data already reaches today, unless ext
                        // parameter 5 is set for it on this port.
                        DateTime LastChanDate = GetLastDataBillingV2(ch.idSlaveMeter, 0);
                        //если не последняя ночь и не активен опрос по ручному режиму - выйти
                        if (LastChanDate >= DateTime.Today && !FuncClass.GetMeterExtParam(ch.idSlaveMeter, 5, PortID, true))
                            continue;

                        WWErrors.ToConsole("SN-" + ch.serial.ToString() + " : " + Properties.CommonResource.logLoadArchiveDataFromDate.Trim() + " " + LastChanDate.ToString(), this);

                        // Example: with data stored up to yesterday, dtStart is today, so four
                        // requests cover today up to now, one for each dr value.
                        for (int i = 1; i <= 4; i++)
                        {
                            cGetData argData = new cGetData()
                            {
                                mSerial = ch.serial,
                                mType = ch.type,

                                dtStart = LastChanDate.AddDays(1),
                                dtEnd = DateTime.Now,
                                dr = (sbyte)i
                            };

                            // ErrMessage is cleared first, so the check below only sees an error
                            // from this request.
                            client.ErrMessage = "";
                            cAutoreadList alist = client.GetAutoreadList(argData);
                            if (alist == null || alist.auList == null)
                            {
                                if (client.ErrMessage == ResponseError.ER_DEVICE_NOT_BUSORDER.ToString())
                                {
                                    WWErrors.ToConsole(Properties.CommonResource.cError + ": " + 
                                        string.Format(Properties.CommonResource.errMeterNotFaund,ch.serial));
                                    // Setting i to 6 before continue makes i 7 at the loop test.
                                    // The remaining dr values are skipped for a meter the
                                    // concentrator does not list, and the next meter is then
                                    // processed.
                                    i = 6; continue;
                                }
                                else 
                                    throw new Exception(client.ErrMessage);
                            }
                            if (alist.auList.Count == 0) continue;

                            int k = 0;
                            // Each record can give up to four values, so the array has four slots
                            // per record. Slots for missing values stay null.
                            queryResult = new string[alist.auList.Count * 4];
                            foreach (cAutoread rec in alist.auList)
                            {
                                // The tall, t1, t2 and t3 values go out as separate AddToData rows
                                // that differ only in the value and in the argument after 8 (0, 1,
                                // 2, 3). Example: 10 records with all four values give 40 calls.
                                if (rec.tall.HasValue)
                                    queryResult[k++] = MainVar.MakeExecSQL("AddToData",
                                        ch.idSlaveFider + ", '" + rec.dt.ToString(MainVar.cDTime) + "', " +
                                        rec.tall.ToString() + ", 1, 1, " +
                                        rec.dr.ToString() + ", 8, 0, 255, " + rec.rcode.ToString() + ", 0"
                                        );
                                if (rec.t1.HasValue)
                                    queryResult[k++] = MainVar.MakeExecSQL("AddToData",
                                        ch.idSlaveFider + ", '" + rec.dt.ToString(MainVar.cDTime) + "', " +
                                        rec.t1.ToString() + ", 1, 1, " +
                                        rec.dr.ToString() + ", 8, 1, 255, " + rec.rcode.ToString() + ", 0"
                                        );
                                if (rec.t2.HasValue)
                                    queryResult[k++] = MainVar.MakeExecSQL("AddToData",
                                        ch.idSlaveFider + ", '" + rec.dt.ToString(MainVar.cDTime) + "', " +
                                        rec.t2.ToString() + ", 1, 1, " +
                                        rec.dr.ToString() + ", 8, 2, 255, " + rec.rcode.ToString() + ", 0"
                                        );
                                if (rec.t3.HasValue)
                                    queryResult[k++] = MainVar.MakeExecSQL("AddToData",
                                        ch.idSlaveFider + ", '" + rec.dt.ToString(MainVar.cDTime) + "', " +
                                        rec.t3.ToString() + ", 1, 1, " +
                                        rec.dr.ToString() + ", 8, 3, 255, " + rec.rcode.ToString() + ", 0"
                                        ); 
                            }
                            ExecSqls();
                            // GetAuOK is only ever set to true here, once any dr request produced
                            // at least one row.
                            if (k > 0) GetAuOK = true;

                        }
                    
                    }
                    catch (Exception e)
                    {

                        WWErrors.ToConsole("Ошибка при обработке счетчика {0} : {1}", ch.serial, e.Message);
                    }
                }
            }
            catch (Exception er)
            {
                string errMessage = Capt + Properties.CommonResource.cReadArchiveError;
                throw WWErrors.CatchException(er, true, true, errMessage);
            }
        }

        /// <summary>
        /// Reads profile values for each channel, for dr 1 to 4, starting at the last stored
        /// profile point itself. There is no per-meter catch, so any error other than a meter
        /// missing from the concentrator stops the whole method and is rethrown.
        /// </summary>
        public override void LoadProfileData()
        {

            try
            {
                foreach (Channel ch in Channels)
                {
                    DateTime LastChanDate = GetLastPointProfilV2(ch.idSlaveMeter, 0);

                    WWErrors.ToConsole("SN-" + ch.serial.ToString() + " : " + Properties.CommonResource.logLoadProfileDataFromDate + LastChanDate.ToString(), this);

                    for (int i = 1; i <= 4; i++)
                    {

                        cGetData argData = new cGetData()
                        {
                            mSerial = ch.serial,
                            mType = ch.type,
                            dtStart = LastChanDate ,
                            dtEnd = DateTime.Now,
                            dr = (sbyte)i
                        };

                        client.ErrMessage = "";
                        cProfileList alist = client.GetProfileList(argData);
                        if (alist == null || alist.prList == null)
                        {
                            if (client.ErrMessage == ResponseError.ER_DEVICE_NOT_BUSORDER.ToString())
                            {
                                WWErrors.ToConsole(Properties.CommonResource.cError + ": " + 
                                    string.Format(Properties.CommonResource.errMeterNotFaund, ch.serial));
                                // Same skip as in LoadArchiveData: i becomes 7 after continue, so
                                // the remaining dr values for this meter are not requested.
                                i = 6; continue;
                            }
                            else
                                throw new Exception(client.ErrMessage);
                        }
                        if (alist.prList.Count == 0) continue;

                        int k = 0;
                        // At most one row per record is written, so the last three quarters of the
                        // array stay null.
                        queryResult = new string[alist.prList.Count * 4];
                        foreach (cProfile rec in alist.prList)
                        {
                            // The loop's dr value i is written, not a value from the record, along
                            // with the record's h25, rcode and ind.
                            if (rec.val.HasValue)
                                queryResult[k++] = MainVar.MakeExecSQL("AddToData",
                                  ch.idSlaveFider + ", '" + rec.dt.ToString(MainVar.cDTime) + "', " +
                                  rec.val.ToString() + ", 1, 1, " +
                                  i.ToString() + ", 29, " + rec.h25.ToString() + ", 255, " + rec.rcode.ToString() + ", " + rec.ind.ToString()
                                  );
                        }
                        ExecSqls();
                        // Overwritten on each dr that returned records, so it reflects the most
                        // recent such request.
                        GetGrOK = k > 0;
                    }
                }
            }
            catch (Exception er)
            {
                string errMessage = Capt + Properties.CommonResource.cReadProfileError;
                throw WWErrors.CatchException(er, true, true, errMessage);
            }
        }

        /// <summary>
        /// Reads quality parameters for each channel, from midnight today up to now. It makes one
        /// request per meter with dr 0. A meter missing from the concentrator is skipped, and any
        /// other error aborts the method.
        /// </summary>
        public override void LoadEnergyParam()
        {
            try
            {
                foreach (Channel ch in Channels)
                {
                    WWErrors.ToConsole("SN-" + ch.serial.ToString() + " : " + Properties.CommonResource.logLoadEnergyParam, this);

                    cGetData argData = new cGetData()
                    {
                        mSerial = ch.serial,
                        mType = ch.type,
                        dtStart =  DateTime.Today ,
                        dtEnd = DateTime.Now,
                        dr = 0
                    };
                    client.ErrMessage = "";
                    cQualityParamsList qlist = client.GetQualityParamsList(argData);
                    if (qlist == null || qlist.datalist == null)
                    {
                        if (client.ErrMessage == ResponseError.ER_DEVICE_NOT_BUSORDER.ToString())
                        {
                            WWErrors.ToConsole(Properties.CommonResource.cError + ": " + 
                                    string.Format(Properties.CommonResource.errMeterNotFaund, ch.serial));
                            continue;
                        }
                        else
                            throw new Exception(client.ErrMessage);
                    }
                    if (qlist.datalist.Count == 0) continue;

                    int k = 0;
                    queryResult = new string[qlist.datalist.Count * 4];
                    foreach (cQualityParam rec in qlist.datalist)
                    {
                        // The record's idParam takes the argument position that the other Load
                        // methods use for dr, followed by the fixed values 7 and 100.
                        if (rec.val.HasValue)
                            queryResult[k++] = MainVar.MakeExecSQL("AddToData",
                              ch.idSlaveFider + ", '" + rec.dt.ToString(MainVar.cDTime) + "', " +
                              rec.val.ToString() + ", 1, 1, " +
                              rec.idParam.ToString() + ", 7, 100, " + "255, 0, 0"
                              );
                    }
                    ExecSqls();

                }
            }
            catch (Exception er)
            {
                string errMessage = Capt + Properties.CommonResource.logLoadEnergyParamError;
                throw WWErrors.CatchException(er, true, true, errMessage);
            }
        }

        /// <summary>
        /// Reads event journals for each channel from the last stored event time up to now, with dr
        /// left at its default. It writes one AddToLog call per event, using the millisecond
        /// timestamp format. Error handling is the same as in LoadEnergyParam.
        /// </summary>
        public override void LoadLogEventData()
        {
            try
            {
                foreach (Channel ch in Channels)
                {
                    DateTime LastChanEvent = GetLastDataJurnal(ch.idSlaveMeter, 0);
                    WWErrors.ToConsole("SN-" + ch.serial + " : " + Properties.CommonResource.logLoadLogEventData, this);

                    cGetData argData = new cGetData()
                    {
                        mSerial = ch.serial,
                        mType = ch.type,
                        dtStart = LastChanEvent ,
                        dtEnd = DateTime.Now 
                    };
                    client.ErrMessage = "";
                    cEventsList alist = client.GetEventsList(argData);
                    if (alist == null || alist.datalist == null)
                    {
                        if (client.ErrMessage == ResponseError.ER_DEVICE_NOT_BUSORDER.ToString())
                        {
                            WWErrors.ToConsole(Properties.CommonResource.cError + ": " +
                                                string.Format(Properties.CommonResource.errMeterNotFaund, ch.serial));
                            continue;
                        }
                        else
                            throw new Exception(client.ErrMessage);
                    }
                    if (alist.datalist.Count == 0) continue;

                    int k = 0;
                    // Every event gives exactly one statement, so the array is sized to the event
                    // count.
                    queryResult = new string[alist.datalist.Count];
                    foreach (cEvent rec in alist.datalist)
                    {
                        queryResult[k++] = MainVar.MakeExecSQL("AddToLog",
                          ch.idSlaveFider + ", '" + rec.dt.ToString(MainVar.cDTimeMiSec) + "'," + rec.evId.ToString());
                    }
                    ExecSqls();
                }
            }
            catch (Exception er)
            {
                string errMessage = Capt + Properties.CommonResource.cReadEventsError;
                throw WWErrors.CatchException(er, true, true, errMessage);
            }
        }

        #region автообновление

        /// <summary>
        /// Syncs the configuration tables with the concentrator's meter list. It first finds the
        /// tree node that holds the port's existing FIDER nodes, or creates a root OBJECT node when
        /// there is none. Each meter is then added or updated, and a failure on one meter is
        /// logged. Links to meters missing from the list are removed only when no meter failed.
        /// </summary>
        private void HandleMeterList(List<cMeter> mList)
        {
            if (mList != null && mList.Count > 0)
            {
                object nodeid = ModuleDB.SelectScalarNE("select parentref from t_conftree where typedenom='FIDER' and objref in "+
                    "(select idslave from t_fiderlink where idmaster={0}) group by parentref", idFider);
                if (nodeid == null)
                {
                    nodeid = ModuleDB.SelectScalar(sqlSelMaxId, "idnode", "t_conftree");
                    // The new node gets parentref 0 and sortnum 0, so it sits at the top of the
                    // tree.
                    ModuleDB.ExecNonQuery(String.Format(sqlInsertConfTree, nodeid, 0, "OBJECT", Properties.CommonResource.cUSPD + " " + nMeter,
                                                    0, 0));
                }
                bool isEx = false;
                foreach (cMeter meter in mList)
                {
                    try
                    {
                        // A METER_EC_H1 type is replaced using the serial's leading digits: one
                        // digit for a 6-digit serial, two for a 7-digit one. Example: 712345 gives
                        // 7, which becomes METER_EC_1F, and 1234567 gives 12, which becomes
                        // METER_EC_3F.
                        if (meter.Type == eMeterType.METER_EC_H1)
                        {
                            string NeedLen = meter.Serial.ToString();

                                if (NeedLen.Length == 6 || NeedLen.Length == 7)
                            {
                                int IsElghmt = int.Parse(NeedLen.Substring(0, NeedLen.Length == 6 ? 1 : 2));
                                eMeterType mNewType = (IsElghmt == 7 || IsElghmt == 8)
                                            ? eMeterType.METER_EC_1F : eMeterType.METER_EC_3F;
                                WWErrors.ToConsole("Счетчик {0} имеет некорректный тип {1}, будет изменен на {2}", 
                                        meter.Serial, meter.Type.ToString(), mNewType.ToString());
                                meter.Type = mNewType;
                            }
                            else
                            {
                                // Serials of any other length stop this meter; the catch below
                                // sets isEx, which later blocks DeleteMeters.
                                throw new Exception(string.Format("Некорректный серийный номер {0} и тип счетчика {1}",
                                                     meter.Serial, meter.Type.ToString())); 
                            }
                        }

                        // Matches on serial and the possibly corrected type, and only among meters
                        // whose dt_end is null.
                        object idmeter = ModuleDB.SelectScalarNE("select idschet from t_schet where serial={0} and idtypeschet={1} and dt_end is null",
                                                          meter.Serial, (int)meter.Type);
                        if (idmeter == null)
                            AddMeter(meter, IdFider, (int)nodeid);
                        else
                        {
                            // Setting Id here, and in AddMeter for new meters, gives DeleteMeters
                            // the full list of ids to keep.
                            meter.Id = (int)idmeter;
                            UpdateMeter(meter, IdFider, (int)nodeid);
                        } 
                    }
                    catch (Exception ex)
                    {
                         WWErrors.ToConsole("Ошибка автообновления счетчика {0} : {1}", meter.Serial , ex.Message);
                         isEx = true;
                    }
                }
                // When every meter succeeded, each one in mList has a valid Id, so unlinking
                // cannot drop a meter that was only skipped by an error.
                if (!isEx)
                    DeleteMeters(mList, idFider, (int)nodeid);
            }
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted SQL literal; for example a'b
        /// becomes a''b. A null value becomes an empty string.
        /// </summary>
        private static string SqlText(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// Returns SQL text for callnum. A null or empty value gives null. Digits only gives the
        /// unquoted value, since NumberStyles.None rejects signs and spaces and the value must fit
        /// in a long. Anything else is quoted and escaped, so "+12" becomes '+12'.
        /// </summary>
        private static string SqlCallNum(string callNum)
        {
            if (string.IsNullOrEmpty(callNum)) return "null";
            long n;
            if (long.TryParse(callNum, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out n))
                return callNum;
            return "'" + SqlText(callNum) + "'";
        }

        /// <summary>
        /// Creates every row for a new meter in a fixed order. It takes the fider and meter ids as
        /// max plus one, inserts the fider and the meter, and turns on time sync. It then adds a
        /// FIDER tree node under confTreeNodeId and a METER node under that. Finally it links the
        /// fider to the port, stores the parameters, and rewrites the ext parameters. It returns
        /// the new t_schet id.
        /// </summary>
        public static int AddMeter(cMeter meter, int masterId, int confTreeNodeId)
        {

            WWErrors.ToConsole("Добавление нового счетчика '" + meter.Name + "' " + meter.Serial.ToString());
            object nFider = ModuleDB.SelectScalar(sqlSelMaxId, "idfiders", "t_fiders");
            object nMeter = ModuleDB.SelectScalar(sqlSelMaxId, "idschet", "t_schet");
            ModuleDB.ExecNonQuery(string.Format(sqlInsertFider, nFider, SqlText(meter.Name), MainVar.DateToDateTimeFormat(meter.DtStart) ));

            ModuleDB.ExecNonQuery(string.Format(sqlInsertMeter, nMeter, nFider, (int)meter.Type, meter.Serial, 
                MainVar.DateToDateTimeFormat(meter.DtStart), meter.Active, SqlText(meter.Name), SqlCallNum(meter.CallNum)));

            // Sync settings are applied in a separate update after the insert.
            ModuleDB.ExecNonQuery(string.Format("update t_schet set needsync=1, minsync=30, maxsync=43200 where idschet={0}", nMeter));

            // The FIDER node uses its own id as sortnum. Example: with max idnode 41 it becomes
            // node 42, with sortnum 42.
            object nNode = ModuleDB.SelectScalar( sqlSelMaxId,  "idnode", "t_conftree");
            ModuleDB.ExecNonQuery(string.Format(sqlInsertConfTree, nNode, confTreeNodeId, "FIDER", SqlText(meter.Name), nFider,nNode));
            // The METER node's id is an SQL expression, so the database works it out when the row
            // is inserted. Right after node 42 is inserted that gives 43, the same as the sortnum
            // nNode+1, and the node's parent is 42.
            ModuleDB.ExecNonQuery(string.Format(sqlInsertConfTree, "(select max(idnode) + 1 from t_conftree)", nNode, "METER", 
                                    meter.Serial.ToString(), nMeter, (int)nNode + 1));
            ModuleDB.ExecNonQuery(string.Format(sqlInsertPortLink, masterId, (int)nFider));

            if (meter.ParamList != null)
            {
                foreach (cParameter par in meter.ParamList)
                {
                    ModuleDB.ExecNonQuery(string.Format(sqlInsertParam, nMeter, SqlText(par.ParamKey), SqlText(par.ParamValue)));
                }
            }
            try
            {
                // SET_TIME_INTERVAL is added after ParamList, and an error on this insert is
                // ignored.
                ModuleDB.ExecNonQuery(string.Format(sqlInsertParam, nMeter, "SET_TIME_INTERVAL", "43200"));
            }
            catch { }

            meter.Id = (int)nMeter;
            UpdateMeterExtParam(meter);

            return meter.Id;
        }

        /// <summary>
        /// Replaces the meter's t_schetextparam rows by deleting them all and inserting five rows,
        /// always with idport 0. Billing, profile and journal take their active flags and depths
        /// from the meter. The MULTIMDATA and OUTJURNAL rows take their flags from the meter but a
        /// fixed depth of 10. Flags are written as 1 or 0. meter.Id has to be set first.
        /// </summary>
        public static void UpdateMeterExtParam(cMeter meter)
        { 
            ModuleDB.ExecNonQuery(string.Format("delete from t_schetextparam where idschet={0}", meter.Id));
            ModuleDB.ExecNonQuery(string.Format("insert into t_schetextparam (idschet, idtable, active, deep, idport) values ({0},{1},{2},{3},0)",
                                    meter.Id, (int)EXTPARAM_TABLE.EXTPARAM_TABLE_BILLING, meter.ReadAutoread ? 1 : 0, meter.AutoreadDepth));
            ModuleDB.ExecNonQuery(string.Format("insert into t_schetextparam (idschet, idtable, active, deep, idport) values ({0},{1},{2},{3},0)",
                                    meter.Id, (int)EXTPARAM_TABLE.EXTPARAM_TABLE_GRPROFIL, meter.ReadGR ? 1 : 0, meter.GRDepth));
            ModuleDB.ExecNonQuery(string.Format("insert into t_schetextparam (idschet, idtable, active, deep, idport) values ({0},{1},{2},{3},0)",
                                    meter.Id, (int)EXTPARAM_TABLE.EXTPARAM_TABLE_JURNAL, meter.ReadJurnal ? 1 : 0, meter.JurnalDepth));
            ModuleDB.ExecNonQuery(string.Format("insert into t_schetextparam (idschet, idtable, active, deep, idport) values ({0},{1},{2},{3},0)",
                                    meter.Id, (int)EXTPARAM_TABLE.EXTPARAM_TABLE_MULTIMDATA, meter.ReadMultim ? 1 : 0, 10));
            ModuleDB.ExecNonQuery(string.Format("insert into t_schetextparam (idschet, idtable, active, deep, idport) values ({0},{1},{2},{3},0)",
                                    meter.Id, (int)EXTPARAM_TABLE.EXTPARAM_TABLE_OUTJURNAL, meter.JurnalOneTime ? 1 : 0, 10));

        }

        /// <summary>
        /// Refreshes an existing meter whose Id is already set. It updates active, callnum and the
        /// sync settings, and links the meter's fider to the port when no link exists yet. Each
        /// parameter is replaced by a delete and then an insert, the ext parameters are rewritten,
        /// and the method returns meter.Id.
        /// </summary>
        public static int UpdateMeter(cMeter meter, int masterId, int confTreeNodeId)
        {
            ModuleDB.ExecNonQuery(string.Format("Update t_schet set isactive={1},callnum={2},needsync=1, minsync=30, maxsync=43200 where idschet={0}", meter.Id, meter.Active,
                SqlCallNum(meter.CallNum)));
            object idfider = ModuleDB.SelectScalar("select idfiders from t_schet where idschet={0}", meter.Id);
            //привязка к порту
            if (ModuleDB.SelectScalar("select count(*) from t_fiderlink where idmaster={0} and idslave={1}", masterId, idfider).ToString() == "0")
            {
                WWErrors.ToConsole("Привязка счетчика '" + meter.Name + "' " + meter.Serial.ToString() + " к списку опроса");
                ModuleDB.ExecNonQuery(string.Format(sqlInsertPortLink, masterId, (int)idfider));
            }

            if (meter.ParamList != null)
            {
                foreach (cParameter par in meter.ParamList)
                {
                    ModuleDB.ExecNonQuery(string.Format(sqlDeleteParam, meter.Id, SqlText(par.ParamKey)));
                    ModuleDB.ExecNonQuery(string.Format(sqlInsertParam, meter.Id, SqlText(par.ParamKey), SqlText(par.ParamValue)));
                }
            }
            try
            {
                // An error while replacing SET_TIME_INTERVAL is ignored, so the ext parameters
                // below are still rewritten.
                ModuleDB.ExecNonQuery(string.Format(sqlDeleteParam, meter.Id,"SET_TIME_INTERVAL"));
                ModuleDB.ExecNonQuery(string.Format(sqlInsertParam, meter.Id, "SET_TIME_INTERVAL", "43200"));
            }
            catch { }

            UpdateMeterExtParam(meter);

            return meter.Id;
        }

        /// <param name="mList">список выгруженных счетчиков</param>
        /// <param name="idMaster">id комуникационного порта</param>
        /// <param name="confTreeNodeId">id узла в конфигурационном дереве</param>
        public static bool DeleteMeters(List<cMeter> mList, int idMaster, int confTreeNodeId)
        {
            try
            {
                // Builds the comma-separated list of t_schet ids, such as "5,9,12", for the IN
                // clause.
                string IdConfTree = string.Join(",", mList.Select(x => x.Id.ToString()).ToArray());
                ModuleDB.ExecNonQuery(string.Format("delete from t_fiderlink where idmaster={0} and idslave not in (select idfiders from t_schet where idschet in ({1}))", 
                    idMaster, IdConfTree));
                return true;
            }
            catch(Exception ex)
            {
                WWErrors.ToConsole("Ошибка при поиске отключенных счетчиков: {0}", ex.Message);
                return false;
            }
        }
        #endregion

    }
}
