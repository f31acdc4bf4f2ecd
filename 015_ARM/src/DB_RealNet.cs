/*
 * Copies daily archive values and half-hour profile values for meters linked under this device's
 * feeder. The values come from an external database and are written into the local data store as
 * AddToData statements. HandShakeRemoute opens DBCon once from per-device parameters, and the
 * handshake flag makes later calls return early. GetArhiveData and GetProfileData each read the
 * local meter list, map each meter type through ConvertMeterType and ask a RealNet object for
 * records over a date window. They then batch the statements through queryResult and
 * ExecAllSqlsAtOnce. Clock setting, energy parameters and event logs do nothing here.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using ARM;
using ARM.Meters.Schetchic;
using System.Linq;
using ARM.ServerXML;

namespace ARM
{
    /// <summary>
    /// The device reads a database rather than a port, so no port is opened and no time request is
    /// made; GetTime simply returns the local clock.
    /// </summary>
    public class DB_RealNet : MeterDevice
    {
        /// <summary>
        /// Opened by HandShakeRemoute and passed to every RealNet call; it stays in use across
        /// calls for as long as handshake is true.
        /// </summary>
        IDbConnection DBCon;
        string dbType;
        /// <summary>
        /// Index into MainVar.UsedDB for dbType; it stays -1 until a handshake resolves a supported
        /// type.
        /// </summary>
        int dbIdx = -1;

        public DB_RealNet(IDataReader myRead, Connect con)
            : base(myRead, con)
        {
            capt = "DB RealNet";
            deviceType = 3;
            isNeedPortConnect = false;
            useTimeRequest = false;
        }

        public override void HandShake(int repeat)
        {
            // Delegates to HandShakeRemoute, whose body does not use repeat.
            HandShakeRemoute(repeat);
        }

        public void HandShakeRemoute(int repeat)
        {
            try
            {
                // Once connected, the existing DBCon is reused and its state is not checked again.
                if (handshake == true)
                    return;

                // Reset so the catch block only closes a connection created during this attempt.
                DBCon = null;
                dbType = GetDBParam(idDevice, "DBTYPE");
                dbIdx = MainVar.GetDBIndex(dbType);
                // An unsupported type is thrown before any connection exists, then caught below
                // and rethrown with the connection-error message.
                if (dbIdx <= -1)
                {
                    throw new Exception(String.Format(Properties.CommonResource.cDbTypeNotSupported, dbType));
                }
                string usrname = GetDBParam(idDevice, "USRNAME");
                string usrpassword = GetDBParam(idDevice, "USRPWD");
                string sqlserver = GetDBParam(idDevice, "SRVNAME");
                string dbname = GetDBParam(idDevice, "DBNAME");

                // The template placeholders are filled in the order provider, user, password,
                // server, database name, so the UsedDB ConStr entries must use that order.
                string conStr = string.Format(MainVar.UsedDB[dbIdx].ConStr, MainVar.UsedDB[dbIdx].dbProvider, usrname, usrpassword, sqlserver, dbname);
                DBCon = DM.getNewDbConnectionByType(dbType, conStr);
                DBCon.Open();
                // If Open returns without the state being Open, no exception is raised and
                // handshake stays false; both readers check this flag and return early.
                if (DBCon.State == ConnectionState.Open)
                {
                    handshake = true;
                }

            }
            catch (Exception error)
            {
                if (DBCon != null)
                {
                    DBCon.Close();
                }
                string msg = Capt + Properties.CommonResource.cDbConnectionError + error.Message;
                // Throws whatever WWErrors.CatchException returns, with a message that starts with
                // Capt.
                throw WWErrors.CatchException(error, true, true, msg);
            }
        }

        public override DateTime GetTime()
        {
            return DateTime.Now;
        }

        public override void SetTime(DateTime newTime)
        {
            // Not Supported
        }

        /// <summary>
        /// Returns the RealNet type code for a local meter type; -1 marks the type as unsupported,
        /// and callers log it and skip that meter.
        /// </summary>
        private int ConvertMeterType(int ecMeterType)
        {
            switch (ecMeterType)
            {
                case 20: // Energy Control 300 1-ф  RealNet 9
                    return 9;
                case 5: // Энергия ПСЧ  RealNet 13
                    return 13;
                case 24: // Энергия СЕ3022 RealNet 15                            
                    return 15;
                default:
                    return -1;
            }
        }

        private void GetArhiveData()
        {
            // Rebuilt on every call; it collects the idSlave of each meter for which at least one
            // record was prepared.
            SlavesReadAu = new List<int>();
            HandShakeRemoute(Repeat);
            if (handshake == false)
            {
                return;
            }

            // Selects meters that are still active (dt_end null) and linked under this feeder.
            // needAu defaults to 1 when this port has no table-1 row in t_schetextparam. bserial
            // comes from the BILLING_SERIAL parameter.
            String sql = "select l.*,m.idSchet,m.serial,pp.val as bserial,m.drmeter,m.idtypeschet,coalesce(p1.active,1) as needAu,coalesce(p2.active,1) as needTp from t_FiderLink l, t_schet m  left join t_schetextparam p1 on m.idschet=p1.idschet and p1.idtable=1 and p1.idport= " + PortID.ToString() + " left join t_schetextparam p2 on m.idschet=p2.idschet and p2.idtable=5 and p2.idport= " + PortID.ToString() + " left join t_schetparam pp on m.idschet=pp.idschet and paramname='BILLING_SERIAL' where l.idSlave=m.idFiders and m.dt_end is null and l.idMaster=" + idFider.ToString();
            if (SubDevices != null && SubDevices.Count > 0)
            {
                // When sub-devices are set, only the meters in SubDevicesString are read.
                sql += " and l.idslave in (select idfiders from t_schet where idschet in (" + SubDevicesString + "))";
            }

            IDbConnection conn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
            IDataReader SlavesRead = SQLQuery.Select(sql, conn, true);
            DateTime tpStart = DateTime.Today;
            // tpStop is tomorrow's midnight and is the same for every meter; only tpStart is
            // recomputed per meter.
            DateTime tpStop = tpStart.AddDays(1);
            while (SlavesRead.Read())
            {
                if (SlavesRead["needAu"].ToString() != "1")
                {
                    continue;
                }
                // The billing serial takes precedence, and the plain serial is used only when it
                // is empty; a meter with neither is skipped.
                string serial = SlavesRead["bserial"].ToString();
                if (String.IsNullOrEmpty(serial))
                {
                    serial = SlavesRead["serial"].ToString();
                }
                if (serial == "")
                {
                    continue;
                }

                int idSlave = int.Parse(SlavesRead["idSlave"].ToString());
                int idSchet = int.Parse(SlavesRead["idSchet"].ToString());
                int metType = ConvertMeterType(int.Parse(SlavesRead["idTypeSchet"].ToString()));
                if (metType == -1)
                {
                    WWErrors.ToConsole("Тип счетчика {0} не поддерживается в RealNet.dll!", SlavesRead["idTypeSchet"]);
                    continue;
                }
                DateTime lastTpTime = MeterDevice.GetLastDataAutoread(idSchet, PortID);

                lastTpTime = lastTpTime.Date;
                // Reading starts on the day after the last stored autoread. If that autoread is
                // any time today, tpStart becomes tomorrow, equals tpStop, and the meter is
                // skipped.
                tpStart = lastTpTime.AddDays(1);
                if (tpStart >= tpStop || tpStart.Year < 2016)
                {
                    continue;
                }

                RealNet devRealNet = new RealNet();
                WWErrors.ToConsole(Capt + String.Format(Properties.CommonResource.logReadAutoreadFrom, serial, tpStart.ToString(MainVar.cDTime)));
                string reerror = "";
                // A non-empty reerror means the read failed; the meter is skipped and nothing is
                // written for it.
                List<cTransferData> mdata = devRealNet.GetArchiveData(DBCon, serial, metType, tpStart, tpStop, ref reerror);
                if (reerror != "")
                {
                    WWErrors.ToConsole(Properties.CommonResource.cError + " : " + reerror);
                    continue;
                }

                int recCount = 0;
                List<string> tmp = new List<string>();
                foreach (cTransferData mditem in mdata)
                {
                    DateTime dt = mditem.dt;
                    // Records dated before 2016 are dropped.
                    if (dt.Year >= 2016)
                    {
                        tmp.Add(MainVar.MakeExecSQL("AddToData", idSlave + ",'" + mditem.dt.ToString(MainVar.cDT) + "'," + MainVar.ToDot(mditem.val) + ",1,1," + mditem.dr + ",8," + mditem.tar + ",255,1,0"));
                        recCount++;
                    }
                }
                if (recCount > 0)
                {
                    SlavesReadAu.Add(idSlave);
                }
                WWErrors.ToConsole(Properties.CommonResource.logSelectedForAdd, recCount);
                // A write failure is only logged, and the loop moves to the next meter; idSlave
                // has already been added to SlavesReadAu by then.
                try
                {
                    queryResult = tmp.ToArray();
                    ExecAllSqlsAtOnce();
                }
                catch (Exception error)
                {
                    WWErrors.ToConsole("Ошибка записи данных: " + error.Message);
                }

                // GetAuOK depends only on statements having been prepared, not on whether
                // ExecAllSqlsAtOnce succeeded.
                if (tmp.Count > 0)
                {
                    GetAuOK = true;
                }
            }
        }

        /// <summary>
        /// Returns the earliest of the latest stored dates across the dr channels selected by bits
        /// of drMeter, for d_autoread when table is 1 and d_gr otherwise. The result is never
        /// earlier than today minus the depth from GetDeep, and any error returns that floor.
        /// </summary>
        DateTime GetLastTableDateWithDr(IDbConnection db, int idMeter, int idFider, int idPort, int drMeter, int table)
        {
            int maxDayCount = MeterDevice.GetDeep(table, idMeter, idPort);

            string tableName = table == 1 ? "d_autoread" : "d_gr";
            DateTime tpStart = DateTime.Today.AddDays(-maxDayCount);
            try
            {
                if (drMeter == 0)
                {
                    // 0 is treated as 15, meaning all four bits, which selects dr 1 to 4.
                    drMeter = 15;
                }
                bool sel = false;
                string sql = "select min(t.dt) from (";

                // Bits 1, 2, 4 and 8 add subqueries for dr 1, 2, 3 and 4. coalesce turns a channel
                // with no rows into tpStart, so an empty channel pulls the minimum down to the
                // floor.
                if ((drMeter & 1) == 1)
                {
                    sql += "select coalesce(max(dt)," + MainVar.DateToDateFormat(tpStart) + ") as dt from " + tableName + " where idfiders=" + idFider.ToString() + " and dr=1 and rcode in (100,201,202) ";
                    sel = true;
                }
                if ((drMeter & 2) == 2)
                {
                    if (sel)
                    {
                        sql += "union all ";
                    }
                    sql += "select coalesce(max(dt)," + MainVar.DateToDateFormat(tpStart) + ") as dt from " + tableName + " where idfiders=" + idFider.ToString() + " and dr=2 and rcode in (100,201,202) ";
                    sel = true;
                }

                if ((drMeter & 4) == 4)
                {
                    if (sel)
                    {
                        sql += "union all ";
                    }
                    sql += "select coalesce(max(dt)," + MainVar.DateToDateFormat(tpStart) + ") as dt from " + tableName + " where idfiders=" + idFider.ToString() + " and dr=3 and rcode in (100,201,202) ";
                    sel = true;
                }
                if ((drMeter & 8) == 8)
                {
                    if (sel)
                    {
                        sql += "union all ";
                    }
                    sql += "select coalesce(max(dt)," + MainVar.DateToDateFormat(tpStart) + ") as dt from " + tableName + " where idfiders=" + idFider.ToString() + " and dr=4 and rcode in (100,201,202) ";
                    sel = true;
                }
                sql += ") t";

                object result = SQLQuery.SelectScalar(sql, db);

                // Example: with drMeter 3, if dr 1 has data up to a later time and dr 2 has no
                // rows, the minimum is tpStart, and tpStart is returned.
                if (result != DBNull.Value)
                {
                    DateTime startDate = DateTime.Parse(result.ToString());
                    if (startDate < tpStart)
                    {
                        return tpStart;
                    }
                    // For the profile table, a stored point later than the floor is moved forward
                    // 30 minutes to the next interval.
                    if (table == 2 && startDate > tpStart)
                    {
                        startDate = startDate.AddMinutes(30d);
                    }
                    return startDate;
                }
            }
            catch
            {
            }
            // Reached on a DBNull result or when the query or the parse throws.
            return tpStart;
        }

        private void GetProfileData()
        {
            SlavesReadGr = new List<int>();
            HandShakeRemoute(Repeat);
            if (handshake == false)
            {
                return;
            }

            // Same meter selection as the archive read, except that the needRead flag comes from
            // the table-2 row of t_schetextparam for this port.
            String sql = "select l.*,m.idSchet,m.serial,pp.val as bserial,m.drmeter,m.idtypeschet,coalesce(p.active,1) as needRead from t_FiderLink l, t_schet m  left join t_schetextparam p on m.idschet=p.idschet and p.idtable=2 and p.idport= " + PortID.ToString() + " left join t_schetparam pp on m.idschet=pp.idschet and paramname='BILLING_SERIAL' where l.idSlave=m.idFiders and m.dt_end is null and l.idMaster=" + idFider.ToString();
            if (SubDevices != null && SubDevices.Count > 0)
            {
                sql += " and l.idslave in (select idfiders from t_schet where idschet in (" + SubDevicesString + "))";
            }

            IDbConnection conn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
            IDataReader SlavesRead = SQLQuery.Select(sql, conn, true);
            DateTime tpStop = DateTime.Today.AddDays(1);
            DateTime tpStart;
            while (SlavesRead.Read())
            {
                if (SlavesRead["needRead"].ToString() != "1")
                {
                    continue;
                }
                string serial = SlavesRead["bserial"].ToString();
                if (String.IsNullOrEmpty(serial))
                {
                    serial = SlavesRead["serial"].ToString();
                }
                if (serial == "")
                {
                    continue;
                }

                int idSlave = int.Parse(SlavesRead["idSlave"].ToString());
                int idSchet = int.Parse(SlavesRead["idSchet"].ToString());
                int metType = ConvertMeterType(int.Parse(SlavesRead["idTypeSchet"].ToString()));
                if (metType == -1)
                {
                    WWErrors.ToConsole("Тип счетчика {0} не поддерживается в RealNet.dll!", SlavesRead["idTypeSchet"]);
                    continue;
                }
                // Profile reading starts at the last stored point from GetLastPointProfilV2; a
                // meter whose last point is before 2016 is skipped entirely.
                DateTime lastPntTime = MeterDevice.GetLastPointProfilV2(idSchet, PortID);
                if (lastPntTime.Year < 2016)
                {
                    continue;
                }
                RealNet devRealNet = new RealNet();
                WWErrors.ToConsole(Capt + String.Format(Properties.CommonResource.logReadProfileDbFrom, serial, lastPntTime.ToString(MainVar.cDTime)));
                string reerror = "";
                List<cTransferData> mdata = devRealNet.GetProfileData(DBCon, serial, metType, lastPntTime, tpStop, ref reerror);
                if (reerror != "")
                {
                    WWErrors.ToConsole(Properties.CommonResource.cError + " : " + reerror);
                    continue;
                }

                int recCount = 0;
                List<string> tmp = new List<string>();
                byte is25 = 0;
                foreach (cTransferData mditem in mdata)
                {
                    tpStart = mditem.dt;
                    if (tpStart.Year >= 2016)
                    {
                        try
                        {
                            // is25 falls back to 0 if reading it throws.
                            is25 = mditem.is25;
                        }
                        catch
                        {
                            is25 = 0;
                        }
                        // Half-hour block number from 1 to 48. For example, 13:45 gives 825 / 30 =
                        // 27 under integer division, plus 1, so block 28; 00:00 gives 1 and 23:30
                        // gives 48.
                        int blockId = ((tpStart.Hour * 60) + tpStart.Minute) / 30 + 1;
                        // Uses the cDTime timestamp format, and passes is25, rcode and blockId
                        // alongside dr from the record.
                        tmp.Add(MainVar.MakeExecSQL("AddToData", idSlave + ",'" + tpStart.ToString(MainVar.cDTime) + "', " + mditem.val + ",1,1," + mditem.dr + ",29," + is25 + ",255," + mditem.rcode + "," + blockId));
                        recCount++;
                    }
                }
                if (recCount > 0)
                {
                    SlavesReadGr.Add(idSlave);
                }
                WWErrors.ToConsole(Properties.CommonResource.logSelectedForAdd, recCount);
                try
                {
                    queryResult = tmp.ToArray();
                    ExecAllSqlsAtOnce();
                }
                catch (Exception error)
                {
                    WWErrors.ToConsole("Ошибка записи данных: " + error.Message);
                }

                if (tmp.Count > 0)
                {
                    // Set when any statement was prepared, whether or not the batch write
                    // succeeded.
                    GetGrOK = true;
                }
            }
        }


        /// <summary>
        /// Logs, then runs the profile read, which performs its own handshake.
        /// </summary>
        public override void LoadProfileData()
        {
            WWErrors.ToConsole(Properties.CommonResource.logLoadProfileDataDb, this);
            GetProfileData();
        }

        public override void LoadArchiveData()
        {
            WWErrors.ToConsole(Properties.CommonResource.logLoadArchiveDataDb, this);
            GetArhiveData();
        }


        /// <summary>
        /// Energy parameters and event logs are not read from this source.
        /// </summary>
        public override void LoadEnergyParam()
        {
        }

        public override void LoadLogEventData()
        {
        }
    }

}
