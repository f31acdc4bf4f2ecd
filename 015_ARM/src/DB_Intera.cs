/*
 * Copies meter readings from an external database into the program's own database.
 * HandShakeRemoute builds a connection string from the device's stored parameters and opens DBCon,
 * and each reader calls it first. Each reader then walks the local feeder-link rows, finds each
 * meter by its serial in the external meters table, and reads rows newer than the last stored
 * point. The readers turn those rows into stored-procedure call strings in the shared queryResult
 * buffer, which ExecSqls runs once per meter or table. The public Load* overrides are the entry
 * points, and each runs one reader.
 */
#region

using System;
using System.Data;
using System.Linq;
using ARM;

#endregion

namespace ARM
{
    /// <summary>
    /// A MeterDevice whose data comes from queries over two connections: DBCon to the external
    /// database and a second connection to the local one that lists the meters to read.
    /// </summary>
    public class DB_Intera : MeterDevice
    {
        /// <summary>
        /// External connection, created and opened in HandShakeRemoute and shared by every reader
        /// for the meters, onmet_data, IBILL, BILL and profile queries.
        /// </summary>
        IDbConnection DBCon = null;

        /// <summary>
        /// Value of the device parameter DBTYPE. It picks the connection type and is passed to each
        /// external query.
        /// </summary>
        string dbType;
        /// <summary>
        /// Index into MainVar.UsedDB for dbType. It stays -1 until a handshake resolves it, and any
        /// value of -1 or below makes the handshake throw.
        /// </summary>
        int dbIdx = -1;

        /// <summary>
        /// Sets the caption and device type 3, and turns off port connection and time requests,
        /// since all data is read through DBCon.
        /// </summary>
        public DB_Intera(IDataReader myRead, Connect con) : base(myRead, con)
        {
            capt = "DB Intera";
            deviceType = 3;
            isNeedPortConnect = false;
            useTimeRequest = false;
        }

        /// <summary>
        /// Delegates to HandShakeRemoute, which is also what every reader calls before querying.
        /// </summary>
        public override void HandShake(int repeat)
        {
            HandShakeRemoute(repeat);
        }

        public void HandShakeRemoute(int repeat)
        {
            try
            {
                // Once a handshake has succeeded, later calls from each reader reuse the open
                // DBCon and skip everything below.
                if (handshake)
                {
                    return;
                }
                // Cleared first so the catch block closes only a connection made by this attempt.
                DBCon = null;

                // All connection details come from per-device parameters keyed by idDevice, so
                // each instance can point at a different database.
                dbType = GetDBParam(idDevice, "DBTYPE");
                dbIdx = MainVar.GetDBIndex(dbType);

                // The throw goes to the catch below, which wraps the message with the caption and
                // the connection-error text.
                if (dbIdx <= -1)
                {
                    throw new Exception(string.Format(Properties.CommonResource.cDbTypeNotSupported, dbType));
                }

                string dbLogin = GetDBParam(idDevice, "USRNAME");
                string dbPassword = GetDBParam(idDevice, "USRPWD");
                string dbServer = GetDBParam(idDevice, "SRVNAME");
                string dbCatalog = GetDBParam(idDevice, "DBNAME");

                // The template from UsedDB receives provider, login, password, server and catalog
                // as placeholders 0 to 4, so the order of these arguments must match the template.
                string dbConStr = string.Format(MainVar.UsedDB[dbIdx].ConStr, MainVar.UsedDB[dbIdx].dbProvider, dbLogin, dbPassword, dbServer, dbCatalog);

                DBCon = DM.getNewDbConnectionByType(dbType, dbConStr);
                DBCon.Open();

                // handshake is set only when the state is Open. If it is left false, every reader
                // returns at once without querying.
                if (DBCon.State == ConnectionState.Open)
                {
                    handshake = true;
                }
            }
            catch (Exception ex)
            {
                // Closes a connection that was created before the failure, then rethrows through
                // WWErrors with the caption in front of the error text.
                if (DBCon != null)
                {
                    DBCon.Close();
                }
                string message = Capt + Properties.CommonResource.cDbConnectionError + ex.Message;
                throw WWErrors.CatchException(ex, true, true, message);
            }
        }

        /// <summary>
        /// Answers with the host's local clock; no time is read from the source database.
        /// </summary>
        public override DateTime GetTime()
        {
            return DateTime.Now;
        }

        public override void SetTime(DateTime newTime)
        {
        }

        /// <summary>
        /// Reads instantaneous p and q values from onmet_data and queues AddToQuality calls, two
        /// per row, keyed by ConstantKeys.PAp and ConstantKeys.PReact, with both values divided by
        /// 1000.
        /// </summary>
        private void GetMeashurement()
        {

            HandShakeRemoute(Repeat);
            if (!handshake)
            {
                return;
            }

            // Selects the meters linked under this feeder that have no dt_end. The left join on
            // idtable 4 for this port gives needRead, and coalesce defaults it to 1 when no
            // settings row exists.
            string qry = "select l.*,m.idSchet,m.serial,coalesce(p.active,1) as needRead from t_FiderLink l, t_schet m " +
                          "left join t_schetextparam p on m.idschet=p.idschet and p.idtable=4 and p.idport= " + PortID.ToString() +
                          " where l.idSlave=m.idFiders and m.dt_end is null and l.idMaster=" + idFider;

            // When sub-devices are set, only their meters are read; otherwise every linked meter
            // is read.
            if (SubDevices != null && SubDevices.Count > 0)
            {
                qry += " and l.idslave in (select idfiders from t_schet where idschet in (" + SubDevicesString + "))";
            }

            IDataReader myRead;

            // Separate connection to the local database, used only to list meters. The external
            // data goes through DBCon.
            IDbConnection con = DBToolKit.OpenConnection(DBToolKit.sqlConn);

            myRead = SQLQuery.Select(qry, con, true);
            while (myRead.Read())
            {
                // Meters whose setting row has active other than 1 are skipped, as are meters with
                // an empty serial below.
                if (myRead["needRead"].ToString() != "1")
                {
                    continue;
                }
                string serial = myRead["serial"].ToString();
                if (serial == "")
                {
                    continue;
                }

                int idMes = int.Parse(myRead["idSlave"].ToString());
                int schetID = int.Parse(myRead["idSchet"].ToString());

                object res;

                // The serial is put into the query as a bare number. When no matching meter id is
                // found, the meter is logged and skipped.
                res = SQLQuery.SelectScalar("select id from meters where mtsrn=" + serial, DBCon, dbType);
                if (res == null)
                {
                    WWErrors.ToConsole(Properties.CommonResource.cMeterNotFoundIntera, serial);
                    continue;
                }

                // Reading resumes from the last stored point for this meter and port.
                DateTime startDateTime = GetLastDataMultim(schetID, PortID);

                WWErrors.ToConsole(Capt + string.Format(Properties.CommonResource.logReadMultimFrom, serial, startDateTime.ToString(MainVar.cDTime)));

                qry = string.Format("select mid,cdt,p,q from onmet_data where mid={0} and cdt>={1} order by cdt", res,
                    MainVar.DateToDateTimeFormat(startDateTime, MainVar.UsedDB[dbIdx].dbType));

                IDataReader dbReader = SQLQuery.Select(qry, DBCon, dbType, true);

                TimeSpan dRaz = DateTime.Today.Subtract(startDateTime.Date);
                // Room for 20 statements per hour for every day from the start date through today.
                // For example, a start of yesterday gives dRaz.Days = 1 and (1+1)*24*20 = 960
                // slots, which is 480 rows at two statements each.
                int maxQueryResult = (dRaz.Days + 1) * 24 * 20;

                queryResult = new string[maxQueryResult];

                int queryResultIndex = 0;

                DateTime dT;
                int selectCount = 0;

                while (dbReader.Read())
                {
                    dT = DateTime.Parse(dbReader["cdt"].ToString());
                    // Rows earlier than the start are counted in selectCount but not written.
                    if (dT < startDateTime)
                    {
                        selectCount++;
                        continue;
                    }

                    double cData;
                    try
                    {
                        // A row whose p cannot be parsed is dropped whole and not counted.
                        cData = double.Parse(dbReader["p"].ToString());
                    }
                    catch
                    {
                        continue;
                    }

                    // The capacity is checked before each write, so the buffer never overflows and
                    // reading stops once it is full.
                    if (queryResultIndex >= maxQueryResult)
                    {
                        break;
                    }
                    queryResult[queryResultIndex++] = MainVar.MakeExecSQL("AddToQuality",
                        idMes + ",'" + dT.ToString(MainVar.cDTime) + "'," + (int)ConstantKeys.PAp + "," + MainVar.ToDot(cData / 1000));

                    if (queryResultIndex >= maxQueryResult)
                    {
                        break;
                    }
                    try
                    {
                        // If q cannot be parsed, the p statement for this row is already queued,
                        // but the row is not counted.
                        cData = double.Parse(dbReader["q"].ToString());
                    }
                    catch
                    {
                        continue;
                    }

                    queryResult[queryResultIndex++] = MainVar.MakeExecSQL("AddToQuality",
                        idMes + ",'" + dT.ToString(MainVar.cDTime) + "'," + (int)ConstantKeys.PReact + "," + MainVar.ToDot(cData / 1000));

                    if (queryResultIndex >= maxQueryResult)
                    {
                        break;
                    }

                    selectCount++;
                }
                dbReader.Close();
                WWErrors.ToConsole(Properties.CommonResource.logSelectedForAdd, selectCount);

                // Any failure while executing is ignored so the next meter is still read. The
                // buffer is replaced for the next meter.
                try
                {
                    ExecSqls();
                }
                catch
                { 
                }
            }
            // Only the local meter list is closed here; DBCon stays open for later calls.
            myRead.Close();
        }

        /// <summary>
        /// Reads billing data in two passes per meter: pass 1 reads IBILL when needAu is on
        /// (idtable 1), and pass 2 reads BILL when needTp is on (idtable 5). Each row gives four
        /// column groups, k = 1..4, of s, a, b and c values that are queued as AddToData calls.
        /// </summary>
        private void GetArhiveData()
        {

            HandShakeRemoute(Repeat);
            if (!handshake)
            {
                return;
            }

            string qry = "select l.*,m.idSchet,m.serial,coalesce(p1.active,1) as needAu,coalesce(p2.active,1) as needTp from t_FiderLink l, t_schet m " +
                          " left join t_schetextparam p1 on m.idschet=p1.idschet and p1.idtable=1 and p1.idport= " + PortID.ToString() +
                          " left join t_schetextparam p2 on m.idschet=p2.idschet and p2.idtable=5 and p2.idport= " + PortID.ToString() +
                          " where l.idSlave=m.idFiders and m.dt_end is null and l.idMaster=" + idFider;

            if (SubDevices != null && SubDevices.Count > 0)
            {
                qry += " and l.idslave in (select idfiders from t_schet where idschet in (" + SubDevicesString + "))";
            }

            IDbConnection con = DBToolKit.OpenConnection(DBToolKit.sqlConn);

            IDataReader myRead = SQLQuery.Select(qry, con, true);
            while (myRead.Read())
            {
                // A meter is skipped only when both passes are turned off; each pass is checked
                // again inside the loop.
                if (myRead["needAu"].ToString() != "1" && myRead["needTp"].ToString() != "1")
                {
                    continue;
                }
                string serial = myRead["serial"].ToString();
                if (serial == "")
                {
                    continue;
                }

                int idMes = int.Parse(myRead["idSlave"].ToString());
                int schetID = int.Parse(myRead["idSchet"].ToString());

                object res;

                res = SQLQuery.SelectScalar("select id from meters where mtsrn=" + serial, DBCon, dbType);
                if (res == null)
                {
                    WWErrors.ToConsole(Properties.CommonResource.cMeterNotFoundIntera, serial);
                    continue;
                }

                // One start point serves both passes for this meter.
                DateTime startDateTime = GetLastDataBilling(schetID, PortID);

                for (int i = 1; i <= 2; i++)
                {
                    if (i == 1 && myRead["needAu"].ToString() != "1")
                    {
                        continue;
                    }
                    if (i == 2 && myRead["needTp"].ToString() != "1")
                    {
                        continue;
                    }

                    string tblNm = "";
                    string fldDT = "";
                    switch (i)
                    {
                        case 1:
                            WWErrors.ToConsole(Capt + string.Format(Properties.CommonResource.logReadAutoreadFrom, serial, startDateTime.ToString(MainVar.cDTime)));
                            tblNm = "IBILL";
                            fldDT = "DATETIME";
                            // IBILL is read from the day before the start date because each
                            // record's date is moved one day forward below. For example, with a
                            // start of the 10th at 00:00, the query begins on the 9th, and a
                            // record dated the 9th becomes the 10th and passes the start check.
                            qry = string.Format("select * from {0} where mid={1} and datetime>={2} order by datetime", tblNm, res,
                                MainVar.DateToDateFormat(startDateTime.Date.AddDays(-1), MainVar.UsedDB[dbIdx].dbType));
                            break;
                        case 2:
                            WWErrors.ToConsole(Capt + Properties.CommonResource.logReadCurrent + serial);
                            tblNm = "BILL";
                            fldDT = "CDT";
                            // BILL is read from the start point itself, newest rows first.
                            qry = string.Format("select * from {0} where mid={1} and cdt>={2} order by cdt desc", tblNm, res,
                                MainVar.DateToDateFormat(startDateTime, MainVar.UsedDB[dbIdx].dbType));
                            break;
                    }

                    if (tblNm != "")
                    {
                        if (showSqls)
                        {
                            WWErrors.ToConsole(qry);
                        }
                        IDataReader dbReader = SQLQuery.Select(qry, DBCon, dbType, true);

                        // BILL gets a fixed 20 slots. IBILL gets 32 per day from the start date
                        // through today, so a start three days ago gives (3+1)*32 = 128.
                        int maxQueryResult = 20;
                        if (i != 2)
                        {
                            maxQueryResult = (DateTime.Today.Subtract(startDateTime.Date).Days + 1) * 4 * 4 * 2;
                            // The result can only be 4 or less when days+1 is zero or negative,
                            // that is, when the start date is after today. In that case it falls
                            // back to 20.
                            if (maxQueryResult <= 4)
                            {
                                maxQueryResult = 20;
                            }
                        }

                        queryResult = new string[maxQueryResult];

                        int queryResultIndex = 0;

                        int selectCount = 0;
                        while (dbReader.Read())
                        {
                            // Each k reads one numbered group of four columns; k is also passed as
                            // a parameter in every statement.
                            for (int k = 1; k <= 4; k++)
                            {
                                DateTime dT;
                                object dataA, dataP, dataR, dataC;

                                try
                                {
                                    // A read or parse error logs a message and leaves the k loop
                                    // for this row only; the next row is still read.
                                    dT = DateTime.Parse(dbReader[fldDT].ToString());
                                    if (i == 1)
                                    {
                                        // IBILL dates are moved to the next day's midnight, which
                                        // pairs with the earlier query start of one day back.
                                        dT = dT.Date.AddDays(1);
                                    }
                                    dataP = dbReader["s" + k.ToString() + "_k_h"];
                                    dataA = dbReader["a" + k.ToString() + "_k_h"];
                                    dataR = dbReader["b" + k.ToString() + "_k_h"];
                                    dataC = dbReader["c" + k.ToString() + "_k_h"];
                                    if (i == 2)
                                    {
                                        // For BILL, the s value read above is replaced by the sum
                                        // of a, b and c for the same k.
                                        dataP = (double.Parse(dataA.ToString()) + double.Parse(dataR.ToString()) + double.Parse(dataC.ToString()));
                                    }
                                }
                                catch (Exception ex)
                                {
                                    WWErrors.ToConsole(Properties.CommonResource.logReadDataError + ex.Message);
                                    break;
                                }

                                // Only points from the start up to three hours past the current
                                // time are written.
                                if (dT >= startDateTime && dT < DateTime.Now.AddHours(3))
                                {
                                    // A group is written only while at least five slots are free,
                                    // so up to four statements always fit.
                                    if (queryResultIndex + 4 >= maxQueryResult)
                                    {
                                        break;
                                    }

                                    // Each of the four values is written only when present and
                                    // non-empty. The four calls differ only in the parameter after
                                    // 8: 0 for s, 1 for a, 2 for b and 3 for c.
                                    if (dataP != null && dataP.ToString() != string.Empty)
                                    {
                                        queryResult[queryResultIndex++] = MainVar.MakeExecSQL("AddToData",
                                            idMes + ", '" + dT.ToString(MainVar.cDTime) + "', " + MainVar.ToDot(dataP) + ", 1, 1, " + k.ToString() + ", 8, 0, 255,1,0");
                                    }
                                    if (dataA != null && dataA.ToString() != string.Empty)
                                    {
                                        queryResult[queryResultIndex++] = MainVar.MakeExecSQL("AddToData",
                                            idMes + ", '" + dT.ToString(MainVar.cDTime) + "', " + MainVar.ToDot(dataA) + ", 1, 1, " + k.ToString() + ", 8, 1, 255,1,0");
                                    }
                                    if (dataR != null && dataR.ToString() != string.Empty)
                                    {
                                        queryResult[queryResultIndex++] = MainVar.MakeExecSQL("AddToData",
                                            idMes + ", '" + dT.ToString(MainVar.cDTime) + "', " + MainVar.ToDot(dataR) + ", 1, 1, " + k.ToString() + ", 8, 2, 255,1,0");
                                    }
                                    if (dataC != null && dataC.ToString() != string.Empty)
                                    {
                                        queryResult[queryResultIndex++] = MainVar.MakeExecSQL("AddToData",
                                            idMes + ", '" + dT.ToString(MainVar.cDTime) + "', " + MainVar.ToDot(dataC) + ", 1, 1, " + k.ToString() + ", 8, 3, 255,1,0");
                                    }
                                }
                                // selectCount counts k groups, not rows, which is why the log
                                // divides it by 4.
                                selectCount++;
                                // This break leaves only the k loop. Later rows are still read,
                                // but the check at the top stops them before any write or count.
                                if (queryResultIndex + 4 >= maxQueryResult)
                                {
                                    break;
                                }
                            }
                        }
                        dbReader.Close();

                        if (selectCount > 0)
                        {
                            // Integer division, so for example 7 counted groups are logged as 1.
                            WWErrors.ToConsole(Properties.CommonResource.logSelectedForAdd, selectCount / 4);
                        }
                        else
                        {
                            WWErrors.ToConsole(Properties.CommonResource.logNoDataSelected);
                        }

                        try
                        {
                            // Execution errors are ignored so the second pass and later meters
                            // still run.
                            ExecSqls();
                        }
                        catch (Exception)
                        {
                        }
                        if (queryResultIndex > 0)
                        {
                            // Set when either pass queued at least one statement for any meter; it
                            // is never cleared here.
                            GetAuOK = true;
                        }
                    }
                }
            }
            myRead.Close();
        }

        /// <summary>
        /// Reads half-hour profile rows from the external profile table and queues four AddToData
        /// calls per row, for channels 1 to 4 holding P1, P2, Q1 and Q2. Each call carries the
        /// mapped event code and the half-hour index.
        /// </summary>
        private void GetProfileData()
        {

            HandShakeRemoute(Repeat);
            if (!handshake)
            {
                return;
            }

            double kp = 1;
            // Never changed below, so kp is read for each meter and every value is divided by it.
            bool dbCommonKp = true;

            string qry = "select l.*,m.idSchet,m.serial,coalesce(p.active,1) as needRead from t_FiderLink l, t_schet m " +
                          " left join t_schetextparam p on m.idschet=p.idschet and p.idtable=2 and p.idport= " + PortID.ToString() +
                          " where l.idSlave=m.idFiders and m.dt_end is null and l.idMaster=" + idFider;

            if (SubDevices != null && SubDevices.Count > 0)
            {
                qry += " and l.idslave in (select idfiders from t_schet where idschet in (" + SubDevicesString + "))";
            }

            IDbConnection con = DBToolKit.OpenConnection(DBToolKit.sqlConn);

            IDataReader myRead = SQLQuery.Select(qry, con, true);
            while (myRead.Read())
            {
                if (myRead["needRead"].ToString() != "1")
                {
                    continue;
                }
                string serial = myRead["serial"].ToString();
                if (serial == "")
                {
                    continue;
                }

                int idMes = int.Parse(myRead["idSlave"].ToString());
                int schetID = int.Parse(myRead["idSchet"].ToString());

                object res;

                res = SQLQuery.SelectScalar("select id from meters where mtsrn=" + serial, DBCon, dbType);
                if (res == null)
                {
                    WWErrors.ToConsole(Properties.CommonResource.cMeterNotFoundIntera, serial);
                    continue;
                }

                if (dbCommonKp)
                {
                    try
                    {
                        // Any failure, including a missing or unparsable kp, leaves kp at 1.
                        if (!double.TryParse(SQLQuery.SelectScalar("select kp from meters where id=" + res, DBCon, dbType).ToString(), out kp))
                        {
                            kp = 1;
                        }
                    }
                    catch
                    {
                        kp = 1;
                    }
                }

                DateTime startDateTime = GetLastPointProfil(schetID, PortID);

                WWErrors.ToConsole(Capt + string.Format(Properties.CommonResource.logReadProfileDbFrom, serial, startDateTime.ToString(MainVar.cDTime)));

                // Rows are ordered by the first four columns, and the half-hour handling below
                // relies on reading a date's rows in that order.
                qry = string.Format("select * from profile where mid={0} and datetime>={1} order by 1,2,3,4", res,
                    MainVar.DateToDateFormat(startDateTime, MainVar.UsedDB[dbIdx].dbType));

                if (useDump)
                {
                    WWErrors.ToConsole(Capt + ": " + qry);
                }

                IDataReader dbReader = SQLQuery.Select(qry, DBCon, dbType, true);

                TimeSpan dRaz = DateTime.Today.Subtract(startDateTime.Date);
                // Four statements per row and 20 rows per hour for each day through today. For
                // example, a start of today gives 4*1*24*20 = 1920 slots.
                int maxQueryResult = 4 * (dRaz.Days + 1) * 24 * 20;

                queryResult = new string[maxQueryResult];

                int queryResultIndex = 0;

                DateTime dT;
                int chennel;
                double P1, P2, Q1, Q2;
                int eventCode;
                int STEP;
                int NHalf;
                // Reset for each row. It becomes 1 only for the repeated hour handled below.
                int dwhalf = 0;

                // Declared inside the meter loop, so it starts false for each meter and then stays
                // set across that meter's rows.
                bool firstSummer = false;

                int selectCount = 0;
                while (dbReader.Read())
                {
                    dwhalf = 0;
                    try
                    {
                        dT = DateTime.Parse(dbReader["datetime"].ToString());
                        // On a date where SummerToWinter is true, seeing half-hour 50 sets
                        // firstSummer. After that, every later index of 9 or more on that date
                        // moves down by two. Indexes that land on 7 or 8 after the move are
                        // flagged with dwhalf = 1, which keeps the repeated hour apart from the
                        // first pass.
                        bool is50 = MainVar.SummerToWinter(dT.Date);
                        // The stored index is 0-based, and adding 1 makes NHalf start at 1.
                        NHalf = int.Parse(dbReader["NHALF"].ToString()) + 1;
                        if (is50)
                        {
                            if (NHalf == 50)
                            {
                                firstSummer = true;
                            }
                        }
                        if (firstSummer && is50)
                        {
                            if (NHalf >= 9)
                            {
                                NHalf -= 2;
                                if (NHalf == 7 || NHalf == 8)
                                {
                                    dwhalf = 1;
                                }
                            }
                        }
                        STEP = int.Parse(dbReader["STEP"].ToString());
                        // The time is rebuilt from the date and the index. For example, a stored
                        // NHALF of 2 with STEP 30 gives NHalf 3 and 00:00 + 60 minutes = 01:00.
                        dT = dT.Date.AddMinutes((NHalf - 1) * STEP);
                        eventCode = int.Parse(dbReader["EVENT"].ToString());
                        // Source codes 0, 1 and 2 become 100, 201 and 202; any other code becomes
                        // 100.
                        switch (eventCode)
                        {
                            case 0:
                                eventCode = 100;
                                break;
                            case 1:
                                eventCode = 201;
                                break;
                            case 2:
                                eventCode = 202;
                                break;
                            default:
                                eventCode = 100;
                                break;
                        }
                        // A value that cannot be parsed is written as 0 and marks the whole row
                        // with code 202; the other channels do the same.
                        if (!double.TryParse(dbReader["P1"].ToString(), out P1))
                        {
                            P1 = 0;
                            eventCode = 202;
                        }
                        if (!double.TryParse(dbReader["P2"].ToString(), out P2))
                        {
                            P2 = 0; eventCode = 202;
                        }
                        if (!double.TryParse(dbReader["Q1"].ToString(), out Q1))
                        {
                            Q1 = 0; eventCode = 202;
                        }
                        if (!double.TryParse(dbReader["Q2"].ToString(), out Q2))
                        {
                            Q2 = 0; eventCode = 202;
                        }
                        if (dbCommonKp)
                        {
                            P1 = P1 / kp;
                            P2 = P2 / kp;
                            Q1 = Q1 / kp;
                            Q2 = Q2 / kp;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A row that cannot be read ends the reading for this meter, but
                        // statements already queued are still executed below.
                        WWErrors.ToConsole(Properties.CommonResource.logReadDataError, ex);
                        break;
                    }
                    // Writes come in fours and the capacity is a multiple of 4, so the index stays
                    // a multiple of 4 and passing this check means all four writes fit.
                    if (queryResultIndex >= maxQueryResult)
                    {
                        break;
                    }
                    // Rows before the start are counted below but not written.
                    if (dT >= startDateTime)
                    {
                        chennel = 1;
                        queryResult[queryResultIndex++] = MainVar.MakeExecSQL("AddToData",
                            idMes + ", '" + dT.ToString(MainVar.cDTime) + "', " + MainVar.ToDot(P1) + ", 1, 1, " + chennel.ToString() + ", 29, " + dwhalf.ToString() + ", 255, " + eventCode.ToString() + " , " + NHalf.ToString());
                        chennel = 2;
                        queryResult[queryResultIndex++] = MainVar.MakeExecSQL("AddToData",
                            idMes + ", '" + dT.ToString(MainVar.cDTime) + "', " + MainVar.ToDot(P2) + ", 1, 1, " + chennel.ToString() + ", 29, " + dwhalf.ToString() + ", 255, " + eventCode.ToString() + " , " + NHalf.ToString());
                        chennel = 3;
                        queryResult[queryResultIndex++] = MainVar.MakeExecSQL("AddToData",
                            idMes + ", '" + dT.ToString(MainVar.cDTime) + "', " + MainVar.ToDot(Q1) + ", 1, 1, " + chennel.ToString() + ", 29, " + dwhalf.ToString() + ", 255, " + eventCode.ToString() + " , " + NHalf.ToString());
                        chennel = 4;
                        queryResult[queryResultIndex++] = MainVar.MakeExecSQL("AddToData",
                            idMes + ", '" + dT.ToString(MainVar.cDTime) + "', " + MainVar.ToDot(Q2) + ", 1, 1, " + chennel.ToString() + ", 29, " + dwhalf.ToString() + ", 255, " + eventCode.ToString() + " , " + NHalf.ToString());
                    }
                    // Counts rows read, including those before the start that were not written.
                    selectCount++;
                }
                dbReader.Close();

                if (selectCount > 0)
                {
                    WWErrors.ToConsole(Properties.CommonResource.logSelectedForAdd, selectCount);
                }
                else
                {
                    WWErrors.ToConsole(Properties.CommonResource.logNoDataSelected);
                }

                try
                {
                    // Execution errors are ignored so the next meter is still read.
                    ExecSqls();
                }
                catch
                {
                }
                if (queryResultIndex > 0)
                {
                    // Set when any meter had at least one row queued; it is never cleared here.
                    GetGrOK = true;
                }
            }
            myRead.Close();
        }

        private void GetLogEventData()
        {
            //Заглушка
        }

        /// <summary>
        /// Logs and runs the profile reader with no catch, so handshake or query errors reach the
        /// caller.
        /// </summary>
        public override void LoadProfileData()
        {
            
                WWErrors.ToConsole(Properties.CommonResource.logLoadProfileDataDb, this);

                GetProfileData();

        }

        /// <summary>
        /// Logs and runs the billing reader; as with profiles, its exceptions reach the caller.
        /// </summary>
        public override void LoadArchiveData()
        {
            
                WWErrors.ToConsole(Properties.CommonResource.logLoadArchiveDataDb, this);

                GetArhiveData();
            
        }

        /// <summary>
        /// Unlike the other entry points, this one swallows every exception, including a failed
        /// handshake.
        /// </summary>
        public override void LoadEnergyParam()
        {
            try
            {
                WWErrors.ToConsole(Properties.CommonResource.logLoadEnergyParamDb, this);
                GetMeashurement();
            }
            catch
            { }
        }

        //получение журнала событий
        public override void LoadLogEventData()
        {
            GetLogEventData();
        }
    }
}
