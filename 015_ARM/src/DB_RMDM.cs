/*
 * Imports readings from an external metering database into the local database for the slave meters
 * linked to this device's fider. HandShake loads the meter list from local tables once, opens a
 * second connection described by the device's DB parameters, and reads per-meter scaling
 * coefficients. LoadArchiveData and LoadProfileData both call HandShake first. The archive load
 * copies midnight and latest readings. The profile load first mirrors bypass events into the local
 * journal, recalculates stored profile when those events are older than it, and then copies
 * interval values with time-zone conversion. Read rows become AddToData statements that run as one
 * batch per meter and stage through ExecSqls.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Data;

namespace ARM
{ 
    /// <summary>
    /// A MeterDevice that needs no port: every value comes from SQL, over the shared local
    /// DBToolKit.sqlConn and over RMDMCon opened in HandShake.
    /// </summary>
    public class DB_RMDM : MeterDevice
    {
        /// <summary>
        /// Connection to the external database. It is created and opened in HandShake, closed there
        /// on failure, and closed in Close.
        /// </summary>
        IDbConnection RMDMCon;
        /// <summary>
        /// Database type key from the device's DBTYPE parameter. It selects the MainVar.UsedDB
        /// entry and is passed to every SQLQuery call made on RMDMCon.
        /// </summary>
        string dbType;
        /// <summary>
        /// SlaveMeter entries built by LoadMeterList. It stays null until the first HandShake and
        /// is kept across Close, so a reconnect reuses it.
        /// </summary>
        private ArrayList MeterList;
        /// <summary>
        /// Index into MainVar.UsedDB for dbType, -1 until HandShake resolves it. Date literals in
        /// the external queries are formatted with that entry's dbType.
        /// </summary>
        private int dbIdx = -1;

        /// <summary>
        /// Fixes the identity flags for this device type; the base constructor takes the rest from
        /// the reader. With isNeedPortConnect false, no port connection is requested.
        /// </summary>
        public DB_RMDM(IDataReader myRead, Connect con)
        : base(myRead, con)
        {
            capt = "DB RMDM";
            deviceType = 3;
            isNeedPortConnect = false;
            useTimeRequest = false;
        }

        /// <summary>
        /// Fills MeterList with one SlaveMeter per current meter on the fiders linked as slaves of
        /// idFider. The list is created before the try, so after any failure it exists but may be
        /// empty or partial, and the error is only logged. HandShake relies on this when it tests
        /// Count.
        /// </summary>
        private void LoadMeterList()
        {
            if (useDump)
                WWErrors.ToConsole(ARM.Properties.CommonResource.logCreateMeterList, this);
            MeterList = new ArrayList();
            try
            {
                // Extension rows ep1..ep6 for this port map to the six read flags, and coalesce
                // makes a flag true when its row is missing. A missing ZONE_OFFSET gives -1 and a
                // missing ZONE_DST gives 1, so by default no time conversion is done. REP_CALLNUM
                // carries the node/meter pair used in the external database, and only meters with
                // a null dt_end are taken.
                string sql = @"select l.*, m.serial, m.idSchet, m.dt_start, gr.value as periodgr, p.val as callnum, 
                    coalesce(ep1.active, 1) as read_au, coalesce(ep2.active, 1) as read_gr, 
                    coalesce(ep3.active, 1) as read_journal, coalesce(ep4.active, 1) as read_multim, 
                    coalesce(ep5.active, 1) as read_cur, coalesce(ep6.active, 1) as read_grp, 
                    coalesce(fp1.val, '-1') as zoneOffset, coalesce(fp2.val, '1') as useDst 
                    from t_FiderLink l, sp_grcom gr, t_schet m 
                    left join t_schetparam p on m.idSchet=p.idSchet and p.paramName='REP_CALLNUM' 
                    left join t_schetextparam ep1 on m.idSchet=ep1.idSchet and ep1.idtable=1 and ep1.idport= " + PortID + @"
                    left join t_schetextparam ep2 on m.idSchet=ep2.idSchet and ep2.idtable=2 and ep2.idport= " + PortID + @"
                    left join t_schetextparam ep3 on m.idSchet=ep3.idSchet and ep3.idtable=3 and ep3.idport= " + PortID + @"
                    left join t_schetextparam ep4 on m.idSchet=ep4.idSchet and ep4.idtable=4 and ep4.idport= " + PortID + @"
                    left join t_schetextparam ep5 on m.idSchet=ep5.idSchet and ep5.idtable=5 and ep5.idport= " + PortID + @"
                    left join t_schetextparam ep6 on m.idSchet=ep6.idSchet and ep6.idtable=6 and ep6.idport= " + PortID + @"
                    left join t_fidersparam fp1 on m.idFiders=fp1.idFiders and fp1.paramname = 'ZONE_OFFSET' 
                    left join t_fidersparam fp2 on m.idFiders=fp2.idFiders and fp2.paramname = 'ZONE_DST' 
                    where l.idSlave=m.idFiders and m.dt_end is null and m.idgrcom=gr.idgrcom and l.idMaster=" + idFider;
                // When sub-devices are set, only slave fiders that own one of those meters are
                // kept.
                if (SubDevices != null && SubDevices.Count > 0)
                    sql += " and l.idslave in (select idfiders from t_schet where idschet in (" + SubDevicesString + "))";
                sql += " order by l.idSlave";
                IDataReader myRead = null;
                // The shared local connection is assigned back from OpenConnection before the
                // query uses it.
                DBToolKit.sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
                try
                {
                    myRead = SQLQuery.Select(sql, DBToolKit.sqlConn, true);
                    while (myRead.Read())
                    {
                        // Every field is parsed from text, so a null or malformed column throws
                        // and ends the whole load through the outer catch, keeping the meters
                        // added so far. A flag is true only when its column reads exactly "1".
                        SlaveMeter sm = new SlaveMeter
                        {
                            idSlaveFider = int.Parse(myRead["idSlave"].ToString()),
                            idSlaveMeter = int.Parse(myRead["idSchet"].ToString()),
                            serial = long.Parse(myRead["serial"].ToString()),
                            period = int.Parse(myRead["periodgr"].ToString()),
                            dtStart = DateTime.Parse(myRead["dt_start"].ToString()),
                            readAU = myRead["read_au"].ToString() == "1",
                            readGR = myRead["read_gr"].ToString() == "1",
                            readMultim = myRead["read_multim"].ToString() == "1",
                            readJournal = myRead["read_journal"].ToString() == "1",
                            readCurent = myRead["read_cur"].ToString() == "1",
                            readGRP = myRead["read_grp"].ToString() == "1",
                            timeShift = int.Parse(myRead["zoneOffset"].ToString()),
                            useDST = myRead["useDst"].ToString() == "1"
                        };
                        // The value is split at the dash into node and meter. For example, "12-5"
                        // gives idNode 12 and idMeter 5; only the first two parts are used.
                        if (myRead["callnum"].ToString().Contains("-"))
                        {
                            sm.idNode = int.Parse(myRead["callnum"].ToString().Split('-')[0]);
                            sm.idMeter = int.Parse(myRead["callnum"].ToString().Split('-')[1]);
                        }
                        else
                        {
                            // Without a dash both ids stay 0, and ReadMeterParam then leaves this
                            // meter's coefficients at their default.
                            sm.idNode = 0;
                            sm.idMeter = 0;
                        }
                        MeterList.Add(sm);
                    }
                    myRead.Close();
                }
                finally
                {
                    // Closes the reader when the loop threw before the normal Close above.
                    if ((myRead != null) && (!myRead.IsClosed))
                        myRead.Close();
                }
                if (useDump)
                    WWErrors.ToConsole(string.Format(ARM.Properties.CommonResource.logMeterSelected, MeterList.Count),
                                       this);
            }
            catch (Exception ex)
            {
                WWErrors.ToConsole(ARM.Properties.CommonResource.logErrorMeterListCreate, ex);
            }
        }

        /// <summary>
        /// Reads two scale coefficients per meter from the external Config table. Item 103 becomes
        /// AUKoef, used for archive values, and item 3 becomes GRKoef, used for profile values.
        /// Meters with idNode or idMeter 0 are skipped. Any exception, such as a value that does
        /// not parse, logs a configuration error and returns false, which HandShake turns into an
        /// exception.
        /// </summary>
        private bool ReadMeterParam()
        {
            try
            {
                foreach (SlaveMeter sm in MeterList)
                {
                    if ((sm.idNode != 0) && (sm.idMeter != 0))
                    {
                        string sql = string.Format("select ValItem from Config where idNode={0} and idMeter={1} and idItem=103", sm.idNode, sm.idMeter);
                        sm.AUKoef = double.Parse(SQLQuery.SelectScalar(sql, RMDMCon, dbType).ToString());
                        sql = string.Format("select ValItem from Config where idNode={0} and idMeter={1} and idItem=3", sm.idNode, sm.idMeter);
                        sm.GRKoef = double.Parse(SQLQuery.SelectScalar(sql, RMDMCon, dbType).ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                WWErrors.ToConsole(ARM.Properties.CommonResource.cWrongConfiguration, ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Converts a local time to the meter's clock for query bounds. timeShift is in minutes and
        /// is subtracted; -1 and 0 both mean no shift. When dt falls in local daylight time and the
        /// meter keeps no DST, one more hour is subtracted. Example: timeShift 180 and dt 12:00 in
        /// summer with useDST false gives 08:00; in winter it gives 09:00.
        /// </summary>
        private DateTime DateToMeterDate(SlaveMeter meter, DateTime dt)
        {
            if (meter.timeShift == -1)
                return dt;
            if (meter.timeShift == 0)
                return dt;
            if (dt.IsDaylightSavingTime() == true && meter.useDST == false)
                return dt.AddMinutes(-meter.timeShift - 60);
            return dt.AddMinutes(-meter.timeShift);
        }

        /// <summary>
        /// Reverse of DateToMeterDate, applied to times read back. It adds timeShift minutes, and
        /// for a meter without DST it adds one more hour when the result falls in local daylight
        /// time. Outside DST, the shifted time plus an hour is the value tested, which catches
        /// values near the spring change. Example: timeShift 180 turns 09:00 in winter into 12:00,
        /// and 08:00 in summer into 12:00.
        /// </summary>
        private DateTime MeterDateToDate(SlaveMeter meter, DateTime dt)
        {
            if (meter.timeShift == -1)
                return dt;
            if (meter.timeShift == 0)
                return dt;
            DateTime tm = dt;
            if (!meter.useDST)
            {
                tm = tm.AddMinutes(meter.timeShift);
                if (dt.IsDaylightSavingTime() == false)
                {
                    if (tm.AddMinutes(60).IsDaylightSavingTime() == true)
                        tm = tm.AddMinutes(60);
                }
                else
                {
                    if (tm.IsDaylightSavingTime() == true)
                        tm = tm.AddMinutes(60);
                }
            }
            else
                tm = tm.AddMinutes(meter.timeShift);
            return tm;
        }

        /// <summary>
        /// Strips commas and spaces from a comma-separated code and parses the digits as one
        /// integer, used as idParameter in the external data table. Example: "1, 1, 1, 8, 0, 255"
        /// becomes 111180255.
        /// </summary>
        private static int ObisToCode(string obis)
        {
            return int.Parse(obis.Replace(",", "").Replace(" ", ""));
        }


        /// <summary>
        /// Does nothing once handshake is set. Otherwise it loads the meter list on first use and
        /// throws if the list is empty. It then formats the UsedDB connection template with
        /// provider, user, password, server and database name from the device parameters, opens the
        /// connection and loads coefficients. handshake becomes true only after every step
        /// succeeds.
        /// </summary>
        public override void HandShake(int repeat)
        {
            try
            {
                if ((handshake))
                    return;
                if (MeterList == null)
                {
                    LoadMeterList();
                    if (MeterList.Count == 0)
                    {
                       WWErrors.ToConsole(ARM.Properties.CommonResource.logMeterNotFoundOnPoint);
                       throw new Exception(ARM.Properties.CommonResource.logMeterNotFoundOnPoint);
                    }
                }
                // Cleared first so that the catch block closes only a connection made in this
                // attempt.
                RMDMCon = null;
                dbType = GetDBParam(idDevice, "DBTYPE");

                dbIdx = MainVar.GetDBIndex(dbType);
                // A dbType without a UsedDB entry is rejected before any connection is made.
                if (dbIdx <= -1)
                    throw new Exception(string.Format(ARM.Properties.CommonResource.cDbTypeNotSupported, dbType));
                string usrname = GetDBParam(idDevice, "USRNAME");
                string pwd = GetDBParam(idDevice, "USRPWD");
                string srvname = GetDBParam(idDevice, "SRVNAME");
                string dbname = GetDBParam(idDevice, "DBNAME");
                string sqlCon = string.Format( MainVar.UsedDB[dbIdx].ConStr,
                            MainVar.UsedDB[dbIdx].dbProvider, usrname,
                            pwd, srvname, dbname);
                RMDMCon = DM.getNewDbConnectionByType(dbType, sqlCon);
                RMDMCon.Open();
                // A connection whose state is anything other than Open after Open() counts as a
                // failure.
                if (RMDMCon.State != ConnectionState.Open)
                    throw new Exception();
                if (!ReadMeterParam())
                    throw new Exception(ARM.Properties.CommonResource.cWrongConfiguration);
                handshake = true;
            }
            catch (Exception ex)
            {
                // On any failure the external connection is closed and the error is rethrown
                // through WWErrors with the caption prepended. handshake stays false and the
                // caller sees an exception.
                if (RMDMCon != null)
                    RMDMCon.Close();
                string errMess = this.Capt + ARM.Properties.CommonResource.cDbConnectionError + ex.Message;
                throw WWErrors.CatchException(ex, true, true, errMess);
            }
        }

        /// <summary>
        /// Returns the local clock; no query is made.
        /// </summary>
        public override DateTime GetTime()
        {
            return DateTime.Now;
        }

        public override void SetTime(DateTime newTime)
        {
        }

        /// <summary>
        /// Does nothing unless a handshake succeeded. Clearing handshake makes the next HandShake
        /// reconnect, while MeterList is kept.
        /// </summary>
        public override void Close()
        {
            if (!handshake)
                return;
            if (RMDMCon != null)
                DBToolKit.CloseConnection(RMDMCon);
            handshake = false;
        }

        /// <summary>
        /// For each meter with readAU or readCurent, runs up to two stages over four parameter
        /// codes. Stage 1 copies midnight readings newer than the last stored billing date; stage 2
        /// copies the newest reading of each code. Values are scaled by AUKoef/1000 and queued as
        /// AddToData calls whose last argument is 0. Each stage's batch goes through ExecSqls and
        /// sets GetAuOK on success. Returns without reading if HandShake leaves handshake false.
        /// </summary>
        public override void LoadArchiveData()
        {
            WWErrors.ToConsole(ARM.Properties.CommonResource.logLoadArchiveDataDb, this);
            HandShake(Repeat);
            if (!handshake)
                return;
            foreach (SlaveMeter sm in MeterList)
            {
                if (sm.readAU || sm.readCurent)
                {
                    // The same start date serves both stages; it is read once per meter before
                    // either stage runs.
                    DateTime dtBegin = MeterDevice.GetLastDataBillingV2(sm.idSlaveMeter, PortID);
                    for (int stage = 1; stage <= 2; stage++)
                    {
                        if (stage == 1)
                        {
                            if (!sm.readAU)
                                continue;
                            WWErrors.ToConsole(Capt + string.Format(ARM.Properties.CommonResource.logReadAutoreadFrom, sm.serial, 
                                dtBegin.ToString(MainVar.cDTime)));
                        }
                        if (stage == 2)
                        {
                            if (!sm.readCurent)
                                continue;
                            WWErrors.ToConsole(Capt + ARM.Properties.CommonResource.logReadCurrent + sm.serial.ToString());
                        }
                        // Each text is passed unchanged to AddToData and is also converted by
                        // ObisToCode for the external idParameter.
                        string[] obis = { "1, 1, 1, 8, 0, 255",
                                         "1, 1, 2, 8, 0, 255",
                                         "1, 1, 3, 8, 0, 255",
                                         "1, 1, 4, 8, 0, 255"};
                        // Declared inside the stage loop, so each stage collects and executes its
                        // own batch.
                        List<string> execstr = new List<string>();
                        for (int i=0; i<obis.Length;i++)
                        {
                            string sql = "";
                            switch (stage)
                            {
                                case 1:
                                    // Selects rows whose time of day formats as 00:00:00 under
                                    // CONVERT style 108 (midnight readings) and that are strictly
                                    // after dtBegin. Times are compared as stored; unlike the
                                    // profile path, no time-zone conversion is applied.
                                    sql = string.Format("select * from data where convert(varchar,dtVal,108)='00:00:00' and idNode={0} and idMeter={1} and idParameter={2} and dtVal>{3}",
                                        sm.idNode, sm.idMeter, ObisToCode(obis[i]), MainVar.DateToDateTimeFormat(dtBegin, MainVar.UsedDB[dbIdx].dbType));
                                    break;
                                case 2:
                                    // The subquery finds the latest dtVal for this node, meter and
                                    // parameter, so only rows at that time are returned.
                                    sql = string.Format("select * from data where idNode={0} and idMeter={1} and idParameter={2} and dtVal=(select max(dtVal) from data where idNode={0} and idMeter={1} and idParameter={2})",
                                        sm.idNode, sm.idMeter, ObisToCode(obis[i]));
                                    break;
                            }
                            if (useDump)
                                WWErrors.ToConsole(sql);
                            IDataReader rmdmRead = SQLQuery.Select(sql, RMDMCon, dbType, true);
                            int trez = 0;
                            while (rmdmRead.Read())
                            {
                                try
                                {
                                    // A row that fails to parse ends reading for this code through
                                    // the catch below. Rows queued before it stay in the batch.
                                    DateTime dt = DateTime.Parse(rmdmRead["dtVal"].ToString());
                                    double p = double.Parse(rmdmRead["data"].ToString());
                                    // Example: a stored 12345 with AUKoef 2 becomes 24.69.
                                    p = p * sm.AUKoef / 1000.0;
                                    int q = int.Parse(rmdmRead["quality"].ToString());
                                    //1 - хорошо, 2 - плохо, 3-непонятно. 
                                    //0- сервисный. 100 - достоверный. 
                                    //101 - расчетный Q=S - P^2. 102 - интерполированный.
                                    switch (q)
                                    {
                                        // Only 216 changes, to 107; every other code, listed here
                                        // or not, becomes 100.
                                        case 100:
                                        case 103:
                                        case 192:
                                            q = 100;
                                            break;
                                        case 216:
                                            q = 107;
                                            break;
                                        default:
                                            q = 100;
                                            break;
                                    }
                                    // The statement arguments are fider id, time in MainVar.cDTime
                                    // format, scaled value, the code text, quality and 0, in that
                                    // order.
                                    execstr.Add(MainVar.MakeExecSQL("AddToData", sm.idSlaveFider + ", '" + dt.ToString(MainVar.cDTime) + "', "
                                        + p.ToString() + ", " + obis[i] + ", " + q + ", 0"));
                                    trez++;
                                }
                                catch (Exception ex)
                                {
                                    WWErrors.ToConsole(ARM.Properties.CommonResource.logReadDataError + ex.Message);
                                    break;
                                }
                            }
                            rmdmRead.Close();
                            if (useDump)
                                WWErrors.ToConsole(ARM.Properties.CommonResource.logSelectData + ": " + trez.ToString());
                        }
                        WWErrors.ToConsole(ARM.Properties.CommonResource.logSelectedForAdd, execstr.Count);
                        if (execstr.Count > 0)
                        {
                            // The batch is handed over in queryResult before ExecSqls is called.
                            queryResult = execstr.ToArray();
                            try
                            {
                                // Exceptions from the batch are swallowed, so GetAuOK keeps its
                                // previous value when the batch fails.
                                ExecSqls();
                                GetAuOK = true;
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each meter with readGR, first mirrors bypass events from the external OV table into
        /// t_bypassjournal. It then recalculates the 30-minute profile when the new events start
        /// before the last stored profile point. Finally it copies interval values newer than that
        /// point. Journal rows are written directly on the shared local connection, while interval
        /// values go through AddToData and ExecSqls and set GetGrOK.
        /// </summary>
        public override void LoadProfileData()
        {
            WWErrors.ToConsole(ARM.Properties.CommonResource.logLoadProfileDataDb, this);
            HandShake(Repeat);
            if (!handshake)
                return;
            foreach (SlaveMeter sm in MeterList)
            {
                if (sm.readGR)
                {
                    // Reading starts after the newest journal entry. With no journal yet GetLastOV
                    // returns dtStart, which add_first_line detects.
                    DateTime dtEnd = GetLastOV(sm);
                    WWErrors.ToConsole(string.Format(ARM.Properties.CommonResource.logReadOV, sm.serial, dtEnd.ToString(MainVar.cDTime)));
                    bool add_first_line = (dtEnd == sm.dtStart);
                    // Joins each OV event of this meter's account to the account and meter on the
                    // other side. It returns the event time, the action and that meter's factory
                    // number, in time order.
                    string sql = string.Format(@"select OV.tmBegEnd, OV.Action, m.NFactory from Accounts a1
                        join OV on a1.idAccount=OV.idLine
                        join Accounts a2 on OV.idOV=a2.idAccount
                        join Meters m on a2.idNode=m.idNode and a2.idMeter=m.idMeter
                    where a1.idNode={0} and a1.idMeter={1} and tmBegEnd>{2} order by tmBegEnd", 
                        sm.idNode, sm.idMeter, MainVar.DateToDateTimeFormat(dtEnd, MainVar.UsedDB[dbIdx].dbType));
                    IDataReader rmdmRead = SQLQuery.Select(sql, RMDMCon, dbType, true);
                    DateTime dtFirst = DateTime.MaxValue;
                    int idFiderByp = -1;
                    while (rmdmRead.Read())
                    {
                        dtEnd = DateTime.Parse(rmdmRead["tmBegEnd"].ToString());
                        string act = rmdmRead["Action"].ToString();
                        act = act == "beg" ? "ON" : "OFF";
                        string serial = rmdmRead["NFactory"].ToString();
                        long serialNum;
                        object qryRes = DBNull.Value;
                        // A factory number that is not numeric leaves qryRes as DBNull, so the
                        // event is logged and skipped like an unknown serial.
                        if (long.TryParse(serial, out serialNum))
                        {
                            sql = string.Format("select idFiders from t_schet where serial={0}", serialNum);
                            qryRes = ModuleDB.SelectScalar(sql);
                        }
                        if (qryRes == null || qryRes is DBNull)
                        {
                            WWErrors.ToConsole(string.Format(ARM.Properties.CommonResource.logOVErrorNoFinde, sm.serial));
                            continue;
                        }
                        else
                        {
                            // After the loop, idFiderByp holds the last matched bypass fider,
                            // which drives the parameter update below.
                            idFiderByp = int.Parse(qryRes.ToString());
                            // When the journal was empty and the first matched event is OFF, an ON
                            // row at the meter's start date is written first. The journal then
                            // opens in the ON state, and dtFirst becomes dtStart.
                            if (add_first_line == true && act == "OFF")
                            {
                                sql = string.Format("insert into t_bypassjournal (idFider, dt, state, idBPFider) values ({0}, {1}, '{2}', {3})",
                                    sm.idSlaveFider, MainVar.DateToDateTimeFormat(sm.dtStart), "ON", idFiderByp);
                                SQLQuery.ExecNonQuery(DBToolKit.sqlConn, new string[] { sql });
                                WWErrors.ToConsole(string.Format(ARM.Properties.CommonResource.logOVAdd, dtEnd.ToString(MainVar.cDTime), act, serial));
                                if (showSqls)
                                    WWErrors.ToConsole(" SQLS << " + sql);
                                add_first_line = false;
                                dtFirst = sm.dtStart;
                            }
                            // Cleared after the first matched event either way, so only that event
                            // can add the extra row.
                            add_first_line = false;

                            sql = string.Format("insert into t_bypassjournal (idFider, dt, state, idBPFider) values ({0}, {1}, '{2}', {3})",
                            sm.idSlaveFider, MainVar.DateToDateTimeFormat(dtEnd), act, idFiderByp);
                            SQLQuery.ExecNonQuery(DBToolKit.sqlConn, new string[] { sql });
                            WWErrors.ToConsole(string.Format(ARM.Properties.CommonResource.logOVAdd, dtEnd.ToString(MainVar.cDTime), act, serial));
                            if (showSqls)
                                WWErrors.ToConsole(" SQLS << " + sql);
                            // dtFirst ends as the earliest journal time written in this run, or
                            // MaxValue if none was written.
                            if (dtEnd < dtFirst)
                                dtFirst = dtEnd;
                        }
                    }
                    rmdmRead.Close();
                    // Runs only when some event matched. BYPASS_FIDER is replaced with the last
                    // bypass fider. BYPASS_MODE is inserted as 1 only when its lookup returns
                    // null, so an existing mode is kept.
                    if (idFiderByp > 0)
                    {
                        SQLQuery.ExecNonQuery(DBToolKit.sqlConn, new string[] { string.Format("delete from t_fidersParam where idfiders={0} and paramname='BYPASS_FIDER'",
                            sm.idSlaveFider) });
                        SQLQuery.ExecNonQuery(DBToolKit.sqlConn, new string[] { string.Format("insert into t_fidersParam values ({0},'BYPASS_FIDER','{1}')",
                            sm.idSlaveFider, idFiderByp) });
                        object qryRes = ModuleDB.SelectScalar(string.Format("select val from t_fidersParam where idfiders={0} and paramname='BYPASS_MODE'",
                            sm.idSlaveFider));
                        if (qryRes == null)
                            SQLQuery.ExecNonQuery(DBToolKit.sqlConn, new string[] { string.Format("insert into t_fidersParam values ({0},'BYPASS_MODE','1')",
                            sm.idSlaveFider)});
                    }

                    // Пересоздание 30
                    DateTime dt = MeterDevice.GetLastPointProfilV2(sm.idSlaveMeter, PortID);
                    // Recalculation runs only when journal rows were written earlier than the last
                    // profile point; with nothing written, dtFirst is MaxValue and the test fails.
                    // A local DM is created and connected once, then reused through
                    // MainVar.localDM.
                    if (dtFirst < dt)
                    {
	                   if (MainVar.localDM == null)
	                   {
		                  MainVar.localDM = new DM();
		                  MainVar.localDM.Connect(null);
	                   }
                        WWErrors.ToConsole(ARM.Properties.CommonResource.logRun + " Recalc.CopyGrToGr30", useDump);
                        Recalc.CopyGrToGr30(false, MainVar.localDM, sm.idSlaveFider, dtFirst, DateTime.MinValue);
                        WWErrors.ToConsole(ARM.Properties.CommonResource.logRun + " Recalc.CopyGrToGr30 Done", useDump);
                    }

                    // Чтение профиля
                    WWErrors.ToConsole(Capt + string.Format(ARM.Properties.CommonResource.logReadProfileDbFrom, sm.serial, dt.ToString(MainVar.cDTime)));

                    // Same external table as the archive read but a different code set; these rows
                    // become profile intervals.
                    string[] obis = { "1, 1, 1, 29, 0, 255",
                                         "1, 1, 2, 29, 0, 255",
                                         "1, 1, 3, 29, 0, 255",
                                         "1, 1, 4, 29, 0, 255"};
                    List<string> execstr = new List<string>();
                    for (int i = 0; i < obis.Length; i++)
                    {
                        // The lower bound is the last stored profile point, converted to the
                        // meter's clock.
                        sql = string.Format("select * from data where idNode={0} and idMeter={1} and idParameter={2} and dtVal>{3}",
                            sm.idNode, sm.idMeter, ObisToCode(obis[i]), MainVar.DateToDateTimeFormat(DateToMeterDate(sm, dt), MainVar.UsedDB[dbIdx].dbType));
                        if (useDump)
                            WWErrors.ToConsole(sql);
                        rmdmRead = SQLQuery.Select(sql, RMDMCon, dbType, true);
                        int trez = 0;
                        while (rmdmRead.Read())
                        {
                            try
                            {
                                DateTime d = DateTime.Parse(rmdmRead["dtVal"].ToString());
                                // Each stored time is brought back to local time, then moved back
                                // one period so that the row is keyed by the start of its
                                // interval.
                                d = MeterDateToDate(sm, d);
                                d = d.AddMinutes(-sm.period);
                                // ord numbers the intervals from midnight, starting at 1. With
                                // period 30, a converted 00:30 gives d 00:00 and ord 1, while
                                // 00:00 gives d 23:30 of the day before and ord 48.
                                int ord = (d.Hour * 60 + d.Minute) / sm.period + 1;
                                double p = double.Parse(rmdmRead["data"].ToString());
                                // Profile values use GRKoef, not AUKoef. For example, 500 with
                                // GRKoef 1 becomes 0.5.
                                p = p * sm.GRKoef / 1000.0;
                                int q = int.Parse(rmdmRead["quality"].ToString());
                                //1 - хорошо, 2 - плохо, 3-непонятно. 
                                //0- сервисный. 100 - достоверный. 
                                //101 - расчетный Q=S - P^2. 102 - интерполированный.
                                 switch (q)
                                {
                                    // Same mapping as the archive path: 216 becomes 107 and
                                    // everything else becomes 100.
                                    case 100:
                                    case 103:
                                    case 192:
                                        q = 100;
                                        break;
                                    case 216:
                                        q = 107;
                                        break;
                                    default:
                                        q = 100;
                                        break;
                                }
                                // Unlike archive rows, the last argument is the interval number
                                // ord.
                                execstr.Add(MainVar.MakeExecSQL("AddToData", sm.idSlaveFider + ", '" + d.ToString(MainVar.cDTime) + "', "
                                    + p.ToString() + ", " + obis[i] + ", " + q + ", " + ord));
                                trez++;
                            }
                            catch (Exception ex)
                            {
                                WWErrors.ToConsole(ARM.Properties.CommonResource.logReadDataError + ex.Message);
                                break;
                            }
                        }
                        rmdmRead.Close();
                        if (useDump)
                            WWErrors.ToConsole(ARM.Properties.CommonResource.logSelectData + ": " + trez.ToString());
                    }
                    WWErrors.ToConsole(ARM.Properties.CommonResource.logSelectedForAdd, execstr.Count);
                    if (execstr.Count > 0)
                    {
                        queryResult = execstr.ToArray();
                        try
                        {
                            // A failed batch is swallowed, leaving GetGrOK unchanged.
                            ExecSqls();
                            GetGrOK = true;
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the newest journal time for the meter's fider, or dtStart when the maximum is
        /// DBNull (no rows). Any error, such as a result that is not a DateTime, falls back to the
        /// current time, so no events before now are read.
        /// </summary>
        private DateTime GetLastOV(SlaveMeter meter)
        {
            DateTime dt = DateTime.Now;
            try
            {
                object qryRes = ModuleDB.SelectScalar(string.Format("Select max(dt) from t_bypassjournal where idFider={0}", meter.idSlaveFider));
                if (qryRes is DBNull)
                    dt = meter.dtStart;
                else dt = (DateTime)qryRes;
            }
            catch
            {
            }
            return dt;
        }

        /// <summary>
        /// Per-meter settings joined from the local tables: local fider and meter ids, profile
        /// period in minutes, the node/meter pair in the external database, scale coefficients,
        /// read flags and time-zone settings.
        /// </summary>
        private class SlaveMeter
        {
            public int idSlaveFider;
            public int idSlaveMeter;
            public long serial;
            public int period;
            public DateTime dtStart;
            public int idNode;
            public int idMeter;
            /// <summary>
            /// Set by ReadMeterParam; stays 0 for a meter without a node/meter pair.
            /// </summary>
            public double AUKoef;
            public double GRKoef;
            public bool readAU;
            public bool readGR;
            public bool readMultim;
            public bool readJournal;
            public bool readCurent;
            public bool readGRP;
            /// <summary>
            /// Offset in minutes used by the time conversions; -1 and 0 both mean no conversion.
            /// </summary>
            public int timeShift;
            public bool useDST;
        }


        /// <summary>
        /// Only logs the call; no data is read.
        /// </summary>
        public override void LoadEnergyParam()
        {
            WWErrors.ToConsole(ARM.Properties.CommonResource.logLoadEnergyParamDb, this);
        }

        /// <summary>
        /// Only logs the call; no events are read.
        /// </summary>
        public override void LoadLogEventData()
        {
            WWErrors.ToConsole(ARM.Properties.CommonResource.logLoadLogEventDataDb, this);
        }
    }
}
