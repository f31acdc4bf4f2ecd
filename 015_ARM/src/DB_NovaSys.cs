/*
 * Copies meter readings from an external database into the local tables, for a device that uses no
 * port. HandShake reads the device's DBTYPE, USRNAME, USRPWD, SRVNAME and DBNAME parameters,
 * builds a connection string and opens DBCon. Each Load method calls HandShake, gets the local
 * meters linked to this feeder, finds each meter's external id by serial number, and selects rows
 * newer than the last stored point. Each row becomes an AddToData or AddToLog2 exec statement. One
 * meter's batch is passed through queryResult to ExecSqls, and a success flag is set whenever a
 * batch was built.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ARM
{
    public class DB_NovaSys : MeterDevice
    {
        /// <summary>
        /// External connection shared by HandShake and every Load method; null until HandShake
        /// creates it.
        /// </summary>
        private IDbConnection DBCon = null;
        /// <summary>
        /// Raw DBTYPE parameter, passed along with DBCon to every SQLQuery call so the query runs
        /// against the right kind of database.
        /// </summary>
        private string dbType;
        /// <summary>
        /// Index into MainVar.UsedDB for dbType; -1 until HandShake resolves it, and any value of
        /// -1 or less means the type is not supported.
        /// </summary>
        private int dbIdx = -1;

        /// <summary>
        /// Marks the device as needing no port connection and no time request, since all data comes
        /// over DBCon.
        /// </summary>
        public DB_NovaSys(IDataReader myRead, Connect con) : base(myRead, con)
        {
            capt = "DB NovaSys";
            deviceType = (int)DeviceType.Modem;
            isNeedPortConnect = false;
            useTimeRequest = false;
        }

        /// <summary>
        /// Turns "host:port" into "host; Port=port" for non-PostgreSQL connection strings,
        /// splitting at the first colon only; "srv:1433" becomes "srv; Port=1433", and "srv" is
        /// returned unchanged.
        /// </summary>
        private string checkPort(string serverAddress)
        {
            int i = serverAddress.IndexOf(':');
            if (i < 0)
            {
                return serverAddress;
            }
            else
            {
                return serverAddress.Substring(0, i) + "; Port=" + serverAddress.Substring(i + 1);
            }
        }

        /// <summary>
        /// Host part before the first colon, or the whole string when there is no colon; used only
        /// for PostgreSQL.
        /// </summary>
        private string getPgServ(string serverAddress)
        {
            int i = serverAddress.IndexOf(':');
            if (i < 0)
            {
                return serverAddress;
            }
            else
            {
                return serverAddress.Substring(0, i);
            }
        }
        /// <summary>
        /// Port after the first colon, trimmed; "srv: 5433" gives "5433", and "srv" gives "5432",
        /// the standard PostgreSQL port.
        /// </summary>
        private string getPgPort(string serverAddress)
        {
            int i = serverAddress.IndexOf(':');
            if (i < 0)
            {
                return "5432";
            }
            else
            {
                return serverAddress.Substring(i + 1).Trim();
            }
        }

        /// <summary>
        /// Returns at once once connected, so the Load methods can call it before every read
        /// without reopening the connection.
        /// </summary>
        public override void HandShake(int repeat)
        {
            try
            {
                if (handshake)
                {
                    return;
                }
                // Cleared first so the catch block closes only a connection created in this
                // attempt.
                DBCon = null;
                dbType = GetDBParam(idDevice, "DBTYPE");
                dbIdx = MainVar.GetDBIndex(dbType); ;
                // Thrown inside the try, so it reaches the caller through the catch below with the
                // device caption added.
                if (dbIdx <= -1)
                    throw new Exception(String.Format(Properties.CommonResource.cDbTypeNotSupported, dbType));
                string username = GetDBParam(idDevice, "USRNAME");
                string userPass = GetDBParam(idDevice, "USRPWD");
                string srvName = GetDBParam(idDevice, "SRVNAME");
                string dbName = GetDBParam(idDevice, "DBNAME");
                string constr;
                // The PostgreSQL format string gets host and port as separate arguments ({3} and
                // {5}); other formats get the single checkPort result as {3}. Provider, user,
                // password and database name are {0}, {1}, {2} and {4}.
                if (dbIdx == (int)MainVar.UsedDBs.PostgreSQL)
                {
                    constr = string.Format(MainVar.UsedDB[dbIdx].ConStr, MainVar.UsedDB[dbIdx].dbProvider, username, userPass,
                        getPgServ(srvName), dbName, getPgPort(srvName));
                }
                else
                {
                    constr = string.Format(MainVar.UsedDB[dbIdx].ConStr, MainVar.UsedDB[dbIdx].dbProvider, username, userPass,
                        checkPort(srvName), dbName);
                }

                DBCon = DM.getNewDbConnectionByType(dbType, constr);
                DBCon.Open();
                // handshake turns true only when the connection reports Open; otherwise it stays
                // false and the Load methods return without reading.
                if (DBCon.State == ConnectionState.Open)
                {
                    handshake = true;
                }
            }
            catch (Exception X)
            {
                // Closes a connection that was created but failed, then rethrows whatever
                // WWErrors.CatchException returns, with the caption and message attached.
                if (DBCon != null)
                {
                    DBCon.Close();
                }
                string st = Capt + Properties.CommonResource.cDbConnectionError + X.Message;
                throw WWErrors.CatchException(X, true, true, st);
            }
        }

        /// <summary>
        /// The device has no clock of its own, so the local time is reported.
        /// </summary>
        public override DateTime GetTime()
        {
            return DateTime.Now;
        }

        /// <summary>
        /// Nothing to set on a database source.
        /// </summary>
        public override void SetTime(DateTime newTime)
        {
        }

        /// <summary>
        /// table selects which t_schetextparam row (by idtable and this port) can switch a meter
        /// off: 1 for archive, 2 for profile, 3 for events. A meter with no such row counts as
        /// active. Closed meters (dt_end set) and meters with a null or zero serial are excluded.
        /// When SubDevices is non-empty, only the feeders of those meters are returned.
        /// </summary>
        private IDataReader GetMetersToRead(int table)
        {
            string sql = @"select l.*,m.idSchet,m.serial,coalesce(p.active,1) as needRead, m.idtypeschet from t_FiderLink l, t_schet m"
                + " left join t_schetextparam p on m.idschet=p.idschet and p.idtable=" + table.ToString() + " and p.idport= " + PortID.ToString()
                + " where l.idSlave=m.idFiders and m.dt_end is null and l.idMaster=" + idFider.ToString()
                + " and coalesce(p.active,1) = 1 and coalesce(serial,0) > 0";
            if (SubDevices != null && SubDevices.Count > 0)
            {
                sql = sql + " and l.idslave in (select idfiders from t_schet where idschet in (" + SubDevicesString + "))";
            }
            return ModuleDB.Select(sql, true);
        }

        /// <summary>
        /// Looks up the external meter id by serial, with single quotes doubled so the serial stays
        /// one literal. Callers treat a null result as "not found".
        /// </summary>
        private object GetMeterId(string serial, int meterType)
        {
            object ret = SQLQuery.SelectScalar(string.Format("select id from meter where serialnumber='{0}'", serial.Replace("'", "''")), DBCon, dbType);
            return ret;
        }

        /// <summary>
        /// NaN values add nothing. dr is written as the parameter id and tar as the tariff, in the
        /// slot that addSql fills with 0; tar 0 is the tariff total.
        /// </summary>
        private void addAutoreadSql(List<string> querys, int idSlaveFider, DateTime dti, int dr, int tar, double val)
        {
            if (!double.IsNaN(val))
            {
                querys.Add(MainVar.MakeExecSQL("AddToData", string.Format("{0},'{1}',{2},1,1,{3},8,{4},255,1,0", idSlaveFider, dti.ToString(MainVar.cDT), MainVar.ToDot(val), dr, tar)));
            }
        }

        /// <summary>
        /// Same AddToData layout as addAutoreadSql, with the value before the parameter id and the
        /// tariff slot fixed at 0.
        /// </summary>
        private void addSql(List<string> querys, int idSlaveFider, DateTime dti, double val, int paramId)
        {
            if (!double.IsNaN(val))
            {
                querys.Add(MainVar.MakeExecSQL("AddToData", idSlaveFider.ToString() + ",'" + dti.ToString(MainVar.cDT) + "'," + MainVar.ToDot(val) + ",1,1," + paramId.ToString() + ",8,0,255,1,0"));
            }
        }
        /// <summary>
        /// ndx is the 1-based interval number within the day: 13:30 with a 30-minute interval gives
        /// (13*60+30)/30+1 = 28, and 00:00 gives 1. The timestamp uses cDTime so the time of day is
        /// kept, and rcode is passed as the quality code.
        /// </summary>
        private void addSqlGr(List<string> querys, int idSlaveFider, DateTime dti, double val, int dr, int rcode, int meterInterval)
        {
            if (!double.IsNaN(val))
            {
                int ndx = (dti.Hour * 60 + dti.Minute) / meterInterval + 1;
                querys.Add(MainVar.MakeExecSQL("AddToData", string.Format("{0},'{1}',{2},1,1,{3},29,0,255,{4},{5}", idSlaveFider, dti.ToString(MainVar.cDTime), MainVar.ToDot(val), dr, rcode, ndx)));
            }
        }

        /// <summary>
        /// Daily energy per meter: the energysum row with tzid 0 is the total, and rows with tzid
        /// 1–4 for the same date and channel are joined beside it as t1–t4.
        /// </summary>
        public override void LoadArchiveData()
        {
            WWErrors.ToConsole(Properties.CommonResource.logLoadArchiveDataDb, this);
            this.HandShake(Repeat);
            if (!handshake)
                return;
            IDataReader dr = GetMetersToRead(1);
            List<string> querys = new List<string>();

            while (dr.Read())
            {
                // Skips meters switched off for this port.
                if (dr["needRead"].ToString() != "1")
                    continue;
                string serial = dr["serial"].ToString();
                if (serial == "")
                    continue;
                int mtype = int.Parse(dr["idtypeschet"].ToString());
                object meterid = null;
                // Lookup errors are swallowed and handled the same as a missing meter.
                try
                {
                    meterid = GetMeterId(serial, mtype);
                }
                catch
                {

                }
                if (meterid == null)
                {
                    WWErrors.ToConsole("Meter {0} not found", serial);
                    continue;
                }
                int iSlave = int.Parse(dr["idSlave"].ToString());
                // Last billing date already stored for this meter and port; reading resumes from
                // it.
                DateTime lastDate = MeterDevice.GetLastDataBillingV2(int.Parse(dr["idSchet"].ToString()), PortID);

                // querys is reused for each meter, so it is cleared to keep batches separate.
                querys.Clear();
                WWErrors.ToConsole(Capt + string.Format(Properties.CommonResource.logReadAutoreadFrom, serial, lastDate.ToString(MainVar.cDT)));

                // The window starts at midnight of lastDate, so that whole day is selected again
                // and then trimmed by the row filter below; it ends at tomorrow's midnight.
                DateTime dt_f = lastDate.Date;
                DateTime dt_to = DateTime.Today.AddDays(1);

                // Window bounds are inserted as formatted by MainVar.DateToDateTimeFormat without
                // added quotes, while meterid is quoted.
                string sql = string.Format(@"
SELECT m.id as idfiders, e1.date as dt, e1.chanid as dr, e1.value as t0, e2.value as t1, e3.value as t2, e4.value as t3, e5.value as t4, CASE WHEN e1.value is null THEN 0 ELSE 100 END as rcode, m.code eiccode, coalesce(m.serialnumber,'0') as serial
FROM meter m 
LEFT JOIN energysum e1 ON e1.meterid=m.id AND e1.date >= {0} and  e1.date < {1} AND e1.tzid = 0
LEFT JOIN energysum e2 ON e2.meterid = e1.meterid AND e2.date = e1.date AND e2.chanid = e1.chanid AND e2.tzid = 1
LEFT JOIN energysum e3 ON e3.meterid = e1.meterid AND e3.date = e1.date AND e3.chanid = e1.chanid AND e3.tzid = 2
LEFT JOIN energysum e4 ON e4.meterid = e1.meterid AND e4.date = e1.date AND e4.chanid = e1.chanid AND e4.tzid = 3
LEFT JOIN energysum e5 ON e5.meterid = e1.meterid AND e5.date = e1.date AND e5.chanid = e1.chanid AND e5.tzid = 4
WHERE m.id = '{2}'", MainVar.DateToDateTimeFormat(dt_f), MainVar.DateToDateTimeFormat(dt_to), meterid);
                if (showSqls)
                {
                    WWErrors.ToConsole(sql);
                }

                IDataReader dr2 = SQLQuery.Select(sql, DBCon, dbType, true);
                while (dr2.Read())
                {
                    try
                    {
                        // The LEFT JOIN returns one row with null dates when the meter has no
                        // energy rows in the window; that row is skipped.
                        if (dr2["dt"] is DBNull)
                            continue;
                        DateTime dti = (DateTime)dr2["dt"];
                        // Keeps rows from lastDate up to three hours ahead of the current time.
                        if (!(dti >= lastDate && dti < DateTime.Now.AddHours(3)))
                            continue;

                        double v0 = double.NaN, v1 = double.NaN, v2 = double.NaN, v3 = double.NaN;
                        // A row without a parsable total is dropped whole; tariffs 1–3 are added
                        // only when their own values parse.
                        if (isNull(dr2["t0"], out v0))
                            continue;
                        int drv = Convert.ToInt32(dr2["dr"]);
                        addAutoreadSql(querys, iSlave, dti, drv, 0, v0);
                        if (!isNull(dr2["t1"], out v1))
                            addAutoreadSql(querys, iSlave, dti, drv, 1, v1);
                        if (!isNull(dr2["t2"], out v2))
                            addAutoreadSql(querys, iSlave, dti, drv, 2, v2);
                        if (!isNull(dr2["t3"], out v3))
                            addAutoreadSql(querys, iSlave, dti, drv, 3, v3);
                    }
                    catch (Exception X)
                    {
                        WWErrors.ToConsole(Properties.CommonResource.logReadDataError + X.Message);
                        querys.Clear();
                        break;
                    }
                }
                // Closes the external reader before the next meter is queried.
                dr2.Close();
                if (querys.Count > 0)
                {
                    WWErrors.ToConsole(Properties.CommonResource.logSelectedForAdd, querys.Count);
                }
                else
                {
                    WWErrors.ToConsole(Properties.CommonResource.logNoDataSelected);
                }
                // Errors from ExecSqls are swallowed. querys is not cleared here, so the flag
                // below is still set when statements were built.
                if (querys.Count > 0)
                {
                    try
                    {
                        queryResult = querys.ToArray();
                        ExecSqls();
                    }
                    catch
                    {
                    }
                }

                if (querys.Count > 0)
                {
                    GetAuOK = true;
                }
            }
            dr.Close();
        }


        /// <summary>
        /// 30-minute profile values from res30min, for dates strictly after the last stored profile
        /// point, written through addSqlGr with a 30-minute interval.
        /// </summary>
        public override void LoadProfileData()
        {
            WWErrors.ToConsole(Properties.CommonResource.logLoadProfileDataDb, this);
            this.HandShake(Repeat);
            if (!handshake)
                return;
            IDataReader dr = GetMetersToRead(2);
            List<string> querys = new List<string>();

            while (dr.Read())
            {
                if (dr["needRead"].ToString() != "1")
                    continue;
                string serial = dr["serial"].ToString();
                if (serial == "")
                    continue;
                int mtype = int.Parse(dr["idtypeschet"].ToString());
                object meterid = null;
                try
                {
                    meterid = GetMeterId(serial, mtype);
                }
                catch
                {

                }
                if (meterid == null)
                {
                    WWErrors.ToConsole("Meter {0} not found", serial);
                    continue;
                }
                int iSlave = int.Parse(dr["idSlave"].ToString());
                // Last profile point already stored for this meter and port.
                DateTime lastDate = MeterDevice.GetLastPointProfilV2(int.Parse(dr["idSchet"].ToString()), PortID);

                querys.Clear();
                WWErrors.ToConsole(Capt + string.Format(Properties.CommonResource.logReadProfileDbFrom, serial, lastDate.ToString(MainVar.cDTime)));

                // Here meterid is inserted unquoted, and lastDate is formatted explicitly to
                // second precision.
                string sql = string.Format("select * from res30min where meterid={0} and date>'{1}' order by 1,2", meterid, lastDate.ToString("yyyy-MM-dd HH:mm:ss"));
                if (showSqls)
                {
                    WWErrors.ToConsole(sql);
                }
                IDataReader dr2 = SQLQuery.Select(sql, DBCon, dbType, true);
                while (dr2.Read())
                {
                    try
                    {
                        // Rows with a null date are skipped.
                        if (dr2["date"] is DBNull)
                            continue;
                        DateTime dti = (DateTime)dr2["date"];
                        if (!(dti >= lastDate && dti < DateTime.Now.AddHours(3)))
                            continue;

                        double val = double.NaN;
                        // The value comes from valuefactor; rows where it is missing or unparsable
                        // are skipped.
                        if (isNull(dr2["valuefactor"], out val))
                            continue;
                        int par = Convert.ToInt32(dr2["chanid"]);
                        // Channels 1–4 keep their number, 5–8 become -1 to -4 (for example chanid
                        // 6 gives -2), and any other channel is skipped.
                        if (par == 1 || par == 2 || par == 3 || par == 4)
                        {
                        }
                        else if (par == 5)
                        {
                            par = -1;
                        }
                        else if (par == 6)
                        {
                            par = -2;
                        }
                        else if (par == 7)
                        {
                            par = -3;
                        }
                        else if (par == 8)
                        {
                            par = -4;
                        }
                        else
                            continue;
                        // Quality 7 becomes 100, 10 becomes 202, and every other value becomes
                        // 201.
                        int kachestvo = Convert.ToInt32(dr2["qualitycodeid"]);
                        if (kachestvo == 7)
                        {
                            kachestvo = 100;
                        }
                        else if (kachestvo == 10)
                        {
                            kachestvo = 202;
                        }
                        else
                        {
                            kachestvo = 201;
                        }
                        addSqlGr(querys, iSlave, dti, val, par, kachestvo, 30);
                    }
                    catch (Exception X)
                    {
                        WWErrors.ToConsole(Properties.CommonResource.logReadDataError + X.Message);
                        querys.Clear();
                        break;
                    }
                }
                dr2.Close();
                if (querys.Count > 0)
                {
                    WWErrors.ToConsole(Properties.CommonResource.logSelectedForAdd, querys.Count);
                }
                else
                {
                    WWErrors.ToConsole(Properties.CommonResource.logNoDataSelected);
                }
                // As in the archive read, execution errors are swallowed, and GetGrOK depends only
                // on whether statements were built.
                if (querys.Count > 0)
                {
                    try
                    {
                        queryResult = querys.ToArray();
                        ExecSqls();
                    }
                    catch (Exception)
                    {
                    }
                }

                if (querys.Count > 0)
                {
                    GetGrOK = true;
                }
            }
            dr.Close();
        }

        /// <summary>
        /// No instantaneous parameters are read from this source.
        /// </summary>
        public override void LoadEnergyParam()
        {
        }

        /// <summary>
        /// Event journal rows from metereventjournal whose start time falls in the window, written
        /// with AddToLog2; this method sets GetAuOK, the same flag the archive read sets.
        /// </summary>
        public override void LoadLogEventData()
        {
            WWErrors.ToConsole(Properties.CommonResource.logLoadLogEventDataDb, this);
            this.HandShake(Repeat);
            if (!handshake)
                return;
            IDataReader dr = GetMetersToRead(3);
            List<string> querys = new List<string>();

            while (dr.Read())
            {
                if (dr["needRead"].ToString() != "1")
                    continue;
                string serial = dr["serial"].ToString();
                if (serial == "")
                    continue;
                int mtype = int.Parse(dr["idtypeschet"].ToString());
                object meterid = null;
                try
                {
                    meterid = GetMeterId(serial, mtype);
                }
                catch
                {

                }
                if (meterid == null)
                {
                    WWErrors.ToConsole("Meter {0} not found", serial);
                    continue;
                }
                int iSlave = int.Parse(dr["idSlave"].ToString());
                // One second is added so the last stored event is not inserted again, since rows
                // are kept from lastDate onward.
                DateTime lastDate = MeterDevice.GetLastDataJurnal(int.Parse(dr["idSchet"].ToString()), PortID).AddSeconds(1);
                querys.Clear();
                WWErrors.ToConsole(Capt + string.Format(Properties.CommonResource.logReadEventsAcFrom, serial, lastDate.ToString(MainVar.cDT)));

                DateTime dt_f = lastDate.Date;
                DateTime dt_to = DateTime.Today.AddDays(1);

                // As in the archive read, the window runs from midnight of lastDate to tomorrow;
                // the LEFT JOIN gives one null row when there are no events.
                string sql = string.Format(@"
select e.since, e.till, e.paramid,e.information,m.code eiccode, coalesce(m.serialnumber,'0') as serial  from meter m 
LEFT JOIN metereventjournal e on e.meterid=m.id and e.since >= {0} and  e.since < {1}
where m.id = {2}", MainVar.DateToDateTimeFormat(dt_f), MainVar.DateToDateTimeFormat(dt_to), meterid);
                if (showSqls)
                {
                    WWErrors.ToConsole(sql);
                }

                IDataReader dr2 = SQLQuery.Select(sql, DBCon, dbType, true);
                while (dr2.Read())
                {
                    try
                    {
                        DateTime dti;
                        if (dr2["since"] is DBNull)
                            continue;
                        else
                            dti = (DateTime)dr2["since"];
                        // Events must start between lastDate and three hours ahead of the current
                        // time.
                        if (!(dti >= lastDate && dti < DateTime.Now.AddHours(3)))
                            continue;

                        // Rows with paramid 0 pass this point but are not written, because of the
                        // par != 0 check below.
                        int par = Convert.ToInt32(dr2["paramid"]);
                        // The information text becomes a quoted, quote-escaped SQL literal, or the
                        // bare word null.
                        string descr = (dr2["information"] is DBNull ? "null" : string.Format("'{0}'", dr2["information"].ToString().Replace("'", "''")));
                        if (par != 0)
                        {
                            if (descr == "'0'") // 0 - це стан, а не ошибка
                            {
                                // Example: paramid 12 with information "0" is stored as code 1012
                                // with text '12-0'.
                                descr = string.Format("'{0}-{1}'", par, descr.Trim('\''));
                                par += 1000;
                            }
                            else if (descr != "null")
                            {
                                // Other text gets the code as a prefix, for example paramid 12
                                // with "abc" gives '12-abc' under code 12; null stays null.
                                descr = string.Format("'{0}-{1}'", par, descr.Trim('\''));
                            }
                            querys.Add(MainVar.MakeExecSQL("AddToLog2", string.Format("{0},'{1}',{2},{3}",
                                iSlave, dti.ToString(MainVar.cDTime), par, descr)));
                        }
                    }
                    catch (Exception X)
                    {
                        WWErrors.ToConsole(Properties.CommonResource.logReadDataError + X.Message);
                        querys.Clear();
                        break;
                    }
                }
                dr2.Close();
                if (querys.Count > 0)
                {
                    WWErrors.ToConsole(Properties.CommonResource.logSelectedForAdd, querys.Count);
                }
                else
                {
                    WWErrors.ToConsole(Properties.CommonResource.logNoDataSelected);
                }
                // Execution errors are swallowed, and the flag below is set whenever event
                // statements were built.
                if (querys.Count > 0)
                {
                    try
                    {
                        queryResult = querys.ToArray();
                        ExecSqls();
                    }
                    catch
                    {
                    }
                }

                if (querys.Count > 0)
                {
                    GetAuOK = true;
                }
            }
            dr.Close();
        }

        /// <summary>
        /// Returns true with val set to NaN when x is null, renders as an empty string (as DBNull
        /// does) or fails to parse. Otherwise returns false with the parsed value, using
        /// double.Parse with the current culture.
        /// </summary>
        private bool isNull(object x, out double val)
        {
            try
            {
                if (x == null || x.ToString() == "")
                {
                    val = double.NaN;
                    return true;
                }
                else
                {
                    val = double.Parse(x.ToString());
                    return false;
                }
            }
            catch
            {
                val = double.NaN;
                return true;
            }
        }
    }

}
