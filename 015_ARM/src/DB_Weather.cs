/*
 * Reads weather observations and forecasts from a separate weather database and turns them into
 * parameter records for the meters linked to a feeder. HandShake opens DBCon from device
 * parameters, and both loaders call it first and stop if it did not succeed. LoadProfileData and
 * LoadForecastData (the latter reached through LoadArchiveData) follow the same path: list meters
 * from the main database with MeterSql, find the nearest weather point within maxDist kilometres
 * of each meter's coordinates, and read one day of rows at a time. Each of twelve columns per row
 * becomes statements through addSqlGr or addSqlForecast. Statements collect in a list and are sent
 * in batches through queryResult and ExecSqls, and the previous row kept in a DataTable lets an
 * hourly reading be spread over two half-hours.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace ARM

{
    /// <summary>
    /// Device with no clock and no port of its own: every value it produces comes from queries
    /// against the weather database opened in HandShake.
    /// </summary>
    public class DB_Weather : MeterDevice
    {
        /// <summary>
        /// Index into MainVar.UsedDB for the configured DBTYPE; it stays -1 until HandShake
        /// resolves it, and HandShake throws if the lookup returns -1 or less.
        /// </summary>
        private int dbIdx = -1;

        /// <summary>
        /// Connection to the weather database, separate from the main-database connection the
        /// loaders open through DBToolKit; HandShake closes and replaces it on each new handshake.
        /// </summary>
        private System.Data.IDbConnection DBCon;

        /// <summary>
        /// Cut-over date between the two observation tables: a meter whose last profile point is
        /// earlier uses wNameOld, located by lat/lon only, and anything from this date on uses
        /// wName, located by city id.
        /// </summary>
        private DateTime CurrentTableStartDate = new DateTime(2000, 1, 1);

        private string dbType;

        /// <summary>
        /// Observation table searched by coordinates when useOldtable is set.
        /// </summary>
        private const string wNameOld = "weather_bit";

        /// <summary>
        /// Observation table queried by city_id for dates from CurrentTableStartDate on.
        /// </summary>
        private const string wName = "weatherbit_current";

        /// <summary>
        /// Forecast table read when the source index is 0.
        /// </summary>
        private const string wForecastName = "weathebit_48hourly";

        /// <summary>
        /// Forecast table read, filtered by sourceID, when the source index is above 0.
        /// </summary>
        private const string wForecastSourceName = "additional_sources_forecast";

        /// <summary>
        /// Table searched for the nearest lat/lon/city_id when a city id is needed.
        /// </summary>
        private const string wCityId = "weatherbit_city_id";

        /// <summary>
        /// Meter list for one feeder: {0} is IdFider, {1} is PortID for the two t_schetextparam
        /// joins, {2} is MainVar.FuncPrefix before the fiderparam call. needAu and needGr default
        /// to 1 when no extended-parameter row exists, so meters are included unless explicitly
        /// switched off.
        /// </summary>
        private const string MeterSql = "select l.*,m.idSchet,m.serial,m.idtypeschet,g.value as meterinterval,{2}fiderparam(m.idfiders, 'COORD', '01.01.2021') as coord,coalesce(p1.active, 1) as needAu,coalesce(p2.active, 1) as needGr from t_FiderLink l, t_schet m\r\nleft join t_schetextparam p1 on m.idschet = p1.idschet and p1.idtable = 1 and p1.idport={1}\r\nleft join t_schetextparam p2 on m.idschet = p2.idschet and p2.idtable = 2 and p2.idport={1}\r\nleft join t_conftree c on c.typedenom = 'FIDER' and c.objref = m.idfiders\r\nleft join sp_grcom g on m.idgrcom=g.idgrcom\r\nwhere l.idSlave=m.idFiders and m.dt_end is null and l.idMaster={0}";

        private string checkPort(string serverAddress)
        {
            int p = serverAddress.IndexOf(':');
            if (p < 0) return serverAddress;
            return serverAddress.Substring(0, p) + $"; Port={serverAddress.Substring(p + 1)}";
        }

        /// <summary>
        /// Host part of "host:port", or the whole address when there is no colon; used with
        /// getPgPort for the dbIdx 2 connection-string format.
        /// </summary>
        private string getPgServ(string serverAddress)
        {
            int p = serverAddress.IndexOf(':');
            if (p < 0) return serverAddress;
            return serverAddress.Substring(0, p);
        }

        /// <summary>
        /// Port part of "host:port", trimmed; "5432" when the address has no colon, so "srv" yields
        /// "5432" and "srv: 6000" yields "6000".
        /// </summary>
        private string getPgPort(string serverAddress)
        {
            int p = serverAddress.IndexOf(':');
            if (p < 0) return "5432";
            return serverAddress.Substring(p + 1).Trim();
        }



        /// <summary>
        /// Fixes the device traits: caption, non-resident type, no port connection and no time
        /// request before polling.
        /// </summary>
        public DB_Weather(IDataReader myRead, Connect con) :
            base(myRead, con)
        {
            capt = "DB Weather";
            deviceType = DeviceType.NON_RESIDENT;
            isNeedPortConnect = false;
            useTimeRequest = false;
        }

        /// <summary>
        /// Opens the weather database connection once; while handshake is true it returns at once,
        /// so repeated calls from both loaders cost nothing. Device parameters DBTYPE, USRNAME,
        /// USRPWD, SRVNAME and DBNAME fill the ConStr template of the matching UsedDB entry. Any
        /// failure closes the half-open connection and is rethrown through WWErrors.CatchException
        /// with the caption prefixed, leaving handshake false.
        /// </summary>
        public override void HandShake(int repeat)
        {
            try
            {
                if (handshake) return;
                // An earlier connection is closed before being dropped so a new handshake does not
                // leave it open.
                if (DBCon != null && DBCon.State == System.Data.ConnectionState.Open)
                    DBCon.Close();
                DBCon = null;
                dbType = GetDBParam(idDevice, "DBTYPE");
                dbIdx = MainVar.GetDBIndex(dbType);
                if (dbIdx <= -1) throw new Exception(string.Format(ARM.Properties.CommonResource.cDbTypeNotSupported, dbType));
                string dbLogin = GetDBParam(idDevice, "USRNAME");
                string dbPass = GetDBParam(idDevice, "USRPWD");
                string dbIP = GetDBParam(idDevice, "SRVNAME");
                string dbName = GetDBParam(idDevice, "DBNAME");
                string strConnection;
                // The dbIdx 2 template takes host and port as separate arguments (fifth and
                // sixth); every other template gets a single server string built by checkPort.
                if (dbIdx == 2)
                    strConnection = string.Format(MainVar.UsedDB[dbIdx].ConStr, MainVar.UsedDB[dbIdx].dbProvider, dbLogin, dbPass, getPgServ(dbIP), dbName, getPgPort(dbIP));
                else
                    strConnection = string.Format(MainVar.UsedDB[dbIdx].ConStr, MainVar.UsedDB[dbIdx].dbProvider, dbLogin, dbPass, checkPort(dbIP), dbName);
                DBCon = DM.getNewDbConnectionByType(dbType, strConnection);
                if (DBCon == null) throw new Exception("Can not create DB connection dbType=" + dbType);
                try
                {
                    DBCon.Open();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                // handshake is set only when the state is actually Open, which is what the loaders
                // test after calling HandShake.
                if (DBCon.State == System.Data.ConnectionState.Open) handshake = true;
            }
            catch (Exception ex)
            {
                if (DBCon != null)
                {
                    DBCon.Close();
                }
                string mess = Capt + ARM.Properties.CommonResource.cDbConnectionError + ex.Message;
                throw WWErrors.CatchException(ex, true, true, mess);
            }
        }

        /// <summary>
        /// No device clock exists, so the local time of this machine is reported.
        /// </summary>
        public override DateTime GetTime()
        {
            return DateTime.Now;
        }

        /// <summary>
        /// Intentionally has no effect: there is no clock to set.
        /// </summary>
        public override void SetTime(DateTime newTime)
        {
        }


        /// <summary>
        /// Runs only the forecast load; its exceptions are logged and not passed to the caller.
        /// </summary>
        public override void LoadArchiveData()
        {
            try
            {
                LoadForecastData();
            }
            catch (Exception ex)
            {
                WWErrors.ToConsole("LoadForecastData exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Search radius in kilometres for the nearest weather point; the same constant also
        /// divides the previous pressure value in both loaders.
        /// </summary>
        private const int maxDist = 10;

        /// <summary>
        /// Loads observed weather for each meter of the feeder from the day after its last stored
        /// profile point up to now. Meters are skipped with a console message when needGr is not
        /// "1", serial is empty, or coord is missing or not two invariant-culture numbers separated
        /// by one space. Statements for one meter are sent in batches of at least 5040 and then
        /// once more at the end.
        /// </summary>
        public override void LoadProfileData()
        {
            WWErrors.ToConsole(ARM.Properties.CommonResource.cFactReq, this);
            HandShake(Repeat);
            if (!handshake) return;
            string meterSql = string.Format(MeterSql, IdFider, PortID, MainVar.FuncPrefix);
            // When sub-devices are given, only feeders of those meters (ids from SubDevicesString)
            // are kept.
            if (SubDevices != null && SubDevices.Count > 0)
                meterSql += " and l.idslave in (select idfiders from t_schet where idschet in (" + SubDevicesString + "))";
            System.Data.IDbConnection sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
            System.Data.IDataReader meters = SQLQuery.Select(meterSql, sqlConn, true);
            List<string> querys = new List<string>();
            while (meters.Read())
            {
                if (meters["needGr"].ToString() != "1") continue;
                string meter = meters["serial"].ToString();
                if (meter == "") continue;
                if (meters["coord"].ToString() == String.Empty)
                {
                    WWErrors.ToConsole(ARM.Properties.CommonResource.cError + " " + ARM.Properties.CommonResource.cErrCoordSet +meter);
                    continue;
                }
                // coord must be "lat lon"; the two text parts are later placed into the locate SQL
                // as they are, which is why both are first checked to parse as numbers.
                string[] coords = meters["coord"].ToString().Split(' ');
                double cLat, cLon;
                if (coords.Length != 2
                    || !double.TryParse(coords[0], NumberStyles.Float, CultureInfo.InvariantCulture, out cLat)
                    || !double.TryParse(coords[1], NumberStyles.Float, CultureInfo.InvariantCulture, out cLon))
                {
                    WWErrors.ToConsole(ARM.Properties.CommonResource.cError + " " + string.Format(ARM.Properties.CommonResource.cErrCoordIncorrect, meters["coord"], meter));
                    continue;
                }
                int idSlaveFider = int.Parse(meters["idSlave"].ToString());
                int idMeter = int.Parse(meters["idSchet"].ToString());
                // The meter's interval becomes meterPeriod in addSqlGr, which writes only for 30
                // or 60; any other value produces no statements for this meter.
                int idgrcom = int.Parse(meters["MeterInterval"].ToString());
                // Starting point for this meter; it also decides which observation table is used
                // first.
                DateTime dt = GetLastPointProfilV2(idMeter, PortID);
                querys.Clear();
                useOldtable = dt < CurrentTableStartDate;
                string sql;
                double lat = 0, lon = 0;
                string cityId = "";
                bool needLocate = true;
                bool located = true;
                // One pass per calendar day; locating runs on the first pass and again after
                // switching from the old to the new table, whose points are keyed differently.
                while (true)
                {
                    if (needLocate)
                    {
                        needLocate = false;
                        if (!useOldtable)
                        {
                            // Distance in km by the spherical law of cosines with an Earth radius
                            // of 6371; the nearest point under maxDist wins. The query uses
                            // UNIX_TIMESTAMP-style SQL elsewhere and here relies on the distance
                            // alias in HAVING without GROUP BY.
                            sql = "SELECT w.*, \r\n   (6371 * acos(cos(radians({0})) * cos(radians(lat))\r\n   * cos(radians(lon) - radians({1})) + sin(radians({0}))\r\n   * sin(radians(lat)))) AS distance\r\n    FROM(select lat, lon, city_id from {3} group by lat, lon, city_id) w \r\n    HAVING distance < {2} ORDER BY distance limit 1";
                        }
                        else
                            sql = "SELECT w.*, \r\n   (6371 * acos(cos(radians({0})) * cos(radians(lat))\r\n   * cos(radians(lon) - radians({1})) + sin(radians({0}))\r\n   * sin(radians(lat)))) AS distance\r\n    FROM(select lat, lon from {3} group by lat, lon) w \r\n    HAVING distance < {2} ORDER BY distance limit 1";
                        cityId = "";
                        // {3} selects wNameOld for the old table and wCityId for the new one; the
                        // old-table result has no city_id column, so r[2] is read only in the
                        // new-table case.
                        System.Data.IDataReader r = SQLQuery.Select(string.Format(sql, coords[0], coords[1], maxDist, useOldtable ? wNameOld : wCityId), DBCon, dbType, true);
                        if (r.Read())
                        {
                            lat = Convert.ToDouble(r[0]);
                            lon = Convert.ToDouble(r[1]);
                            if (!useOldtable) cityId = r[2].ToString();
                            r.Close();
                            if (useDump)
                                WWErrors.ToConsole(string.Format(ARM.Properties.CommonResource.cCoordFound, MainVar.ToDot(lat), MainVar.ToDot(lon), useOldtable ? "" : cityId));
                        }
                        else
                        {
                            r.Close();
                            WWErrors.ToConsole(ARM.Properties.CommonResource.cError + " " + string.Format(ARM.Properties.CommonResource.cCoordNotFound, meters["coord"], maxDist));
                            // No point within maxDist: located is cleared so the meter is skipped
                            // after the loop without submitting its statements.
                            located = false;
                            break;
                        }
                    }
                    // Stops once the day start reaches the current time; after the first day dt is
                    // always a midnight.
                    if (dt >= DateTime.Now) break;
                    // A midnight start prints as a date only, a mid-day start (first pass) with
                    // its time.
                    WWErrors.ToConsole(string.Format(ARM.Properties.CommonResource.cWeatherReq, meter, dt.ToString(dt.Hour == 0 ? MainVar.cDT : MainVar.cDTime)));
                    // Old-table query matches exact lat/lon and starts one hour before dt; the
                    // new-table query matches city_id from dt. Both end at the next midnight and
                    // sort by ts,id so the previous-row logic sees rows in time order.
                    if (useOldtable)
                        sql = string.Format(
        "select * from {4} where lat={0} and lon={1} and ts >= UNIX_TIMESTAMP('{2}') and ts< UNIX_TIMESTAMP('{3}') and city_id!=''" +
            " order by ts,id", MainVar.ToDot(lat), MainVar.ToDot(lon), dt.AddHours(-1).ToString("yyyy-MM-dd HH:mm:ss"), dt.Date.AddDays(1).ToString("yyyy-MM-dd"), wNameOld);
                    else
                        sql = string.Format(
        "select * from {3} where city_id='{0}' and ts >= UNIX_TIMESTAMP('{1}') and ts< UNIX_TIMESTAMP('{2}') order by ts,id", cityId.Replace("'", "''"), 
        dt.ToString("yyyy-MM-dd HH:mm:ss"), dt.Date.AddDays(1).ToString("yyyy-MM-dd"), wName);

                    if (showSqls) WWErrors.ToConsole(sql);
                    System.Data.IDataReader reader2 = SQLQuery.Select(sql, DBCon, dbType, true);
                    DateTime dt1;
                    double value;
                    // prev_val is overwritten by every isNull call; the initial null only matters
                    // for the compiler.
                    double? prev_val = null;
                    // Reset for each day, so the first row of a day has no previous value and its
                    // first half-hour gets its own value.
                    DataTable fieldMeta = null;

                    while (reader2.Read())
                    {
                        try
                        {
                            // ts is Unix seconds turned into local time; a value that cannot be
                            // converted ends the reading of this day, keeping rows already added.
                            dt1 = Unix2Date(Convert.ToInt32(reader2["ts"]), true);
                        }
                        catch (Exception e) 
                        {
                            WWErrors.ToConsole(ARM.Properties.CommonResource.logReadDataError + e.Message);
                            break;
                        }
                        // Rows before dt, including the extra hour the old-table query fetches,
                        // and rows three or more hours past now are skipped without updating
                        // fieldMeta.
                        if (dt1 >= dt && dt1 < DateTime.Now.AddHours(3))
                        {
                            // Each of the twelve columns goes to its own parameter id; a null,
                            // empty or unparsable value is NaN and addSqlGr writes nothing for it.
                            isNull(reader2["temp"], out value, fieldMeta, "temp", out prev_val);
                            addSqlGr(querys, idSlaveFider, dt1, value, 8600, prev_val, idgrcom);

                            isNull(reader2["pres"], out value, fieldMeta, "pres", out prev_val);
                            // Pressure is divided by ten; for example 10132 becomes 1013.2. The
                            // previous value is divided by maxDist, which is also ten, so both
                            // halves of the average use the same scale.
                            if (!double.IsNaN(value)) value /= 10;
                            if (prev_val.HasValue && !double.IsNaN((double)prev_val.Value)) prev_val = prev_val.Value / maxDist;
                            addSqlGr(querys, idSlaveFider, dt1, value, 8601, prev_val, idgrcom);

                            isNull(reader2["rh"], out value, fieldMeta, "rh", out prev_val);
                            addSqlGr(querys, idSlaveFider, dt1, value, 8602, prev_val, idgrcom);

                            isNull(reader2["wind_spd"], out value, fieldMeta, "wind_spd", out prev_val);
                            addSqlGr(querys, idSlaveFider, dt1, value, 8603, prev_val, idgrcom);

                            isNull(reader2["wind_dir"], out value, fieldMeta, "wind_dir", out prev_val);
                            addSqlGr(querys, idSlaveFider, dt1, value, 8604, prev_val, idgrcom);

                            isNull(reader2["clouds"], out value, fieldMeta, "clouds", out prev_val);
                            addSqlGr(querys, idSlaveFider, dt1, value, 8605, prev_val, idgrcom);

                            isNull(reader2["dhi"], out value, fieldMeta, "dhi", out prev_val);
                            addSqlGr(querys, idSlaveFider, dt1, value, 8606, prev_val, idgrcom);

                            isNull(reader2["dni"], out value, fieldMeta, "dni", out prev_val);
                            addSqlGr(querys, idSlaveFider, dt1, value, 8607, prev_val, idgrcom);

                            isNull(reader2["ghi"], out value, fieldMeta, "ghi", out prev_val);
                            addSqlGr(querys, idSlaveFider, dt1, value, 8608, prev_val, idgrcom);

                            isNull(reader2["solar_rad"], out value, fieldMeta, "solar_rad", out prev_val);
                            addSqlGr(querys, idSlaveFider, dt1, value, 8609, prev_val, idgrcom);

                            isNull(reader2["code"], out value, fieldMeta, "code", out prev_val);
                            addSqlGr(querys, idSlaveFider, dt1, value, 8610, prev_val, idgrcom);

                            isNull(reader2["vis"], out value, fieldMeta, "vis", out prev_val);
                            addSqlGr(querys, idSlaveFider, dt1, value, 8611, prev_val, idgrcom);

                            // Columns of the snapshot table are built once per day query from the
                            // reader's schema, after the first accepted row has been processed.
                            if (fieldMeta == null)
                            {
                                // таблица, описывающая формат полей
                                DataTable schemaTable = reader2.GetSchemaTable();
                                fieldMeta = new DataTable();
                                foreach (DataRow r1 in schemaTable.Rows)
                                {
                                    // Populate the column attributes from the 
                                    // DataReader schema
                                    string columnName = r1["ColumnName"].ToString();
                                    Type columnType = (Type)r1["DataType"];
                                    fieldMeta.Columns.Add(columnName, columnType);
                                }
                            }
                            
                            // The current row is copied into the single snapshot row so the next
                            // row's isNull calls return it as prev_val.
                            if (fieldMeta != null)
                            {
                                fieldMeta.Rows.Clear();
                                var newRow = fieldMeta.Rows.Add();
                                foreach (DataColumn column in fieldMeta.Columns)
                                {
                                    newRow[column.ColumnName] = reader2[column.ColumnName];
                                }
                            }
                        }
                    }
                    reader2.Close();
                    // Moves to the next midnight even if the day had no rows.
                    dt = dt.Date.AddDays(1);
                    // Flushes large batches to bound memory; on failure the day loop stops, the
                    // list is kept and the final submission below tries those statements again.
                    if (querys.Count >= 5040)
                    {
                        try
                        {
                            queryResult = querys.ToArray();
                            ExecSqls();
                            querys.Clear();
                            GetGrOK = true;
                        }
                        catch (Exception ex)
                        {
                            WWErrors.ToConsole(ARM.Properties.CommonResource.cException + " " + ex.Message);
                            break;
                        }
                    }
                    // Once an old-table meter reaches CurrentTableStartDate, later days come from
                    // wName and the point is located again to obtain a city_id.
                    if (useOldtable && dt >= CurrentTableStartDate)
                    {
                        useOldtable = false;
                        needLocate = true;
                    }
                }
                // An unlocated meter skips logging and submission; its list is cleared when the
                // next meter starts.
                if (!located) continue;
                if (querys.Count > 0)
                {
                    WWErrors.ToConsole(ARM.Properties.CommonResource.logSelectedForAdd, querys.Count);
                }
                else
                {
                    WWErrors.ToConsole(ARM.Properties.CommonResource.logNoDataSelected);
                }
                if (querys.Count > 0)
                {
                    try
                    {
                        queryResult = querys.ToArray();
                        ExecSqls();
                        GetGrOK = true;
                    }
                    catch (System.Exception ex)
                    {
                        WWErrors.ToConsole(ARM.Properties.CommonResource.cException + " " + ex.Message);
                    }
                }
            }
            meters.Close();
        }

        /// <summary>
        /// Shared between the locate and query steps of LoadProfileData; set per meter from its
        /// last point and cleared on the switch to the new table.
        /// </summary>
        bool useOldtable;

        /// <summary>
        /// Loads forecast values for each meter with needAu "1" from a start date up to eleven days
        /// ahead. Meter filtering and coordinate checks match LoadProfileData, but the nearest
        /// point always comes from wCityId because the forecast table is keyed by city_id. Rows
        /// become half-hour forecast statements through addSqlForecast and are sent in batches like
        /// the profile load.
        /// </summary>
        private void LoadForecastData()
        {
            WWErrors.ToConsole(ARM.Properties.CommonResource.cForecastReq, this);
            HandShake(Repeat);
            if (!handshake) return;
            string meterSql = string.Format(MeterSql, IdFider, PortID, MainVar.FuncPrefix);
            if (SubDevices != null && SubDevices.Count > 0)
                meterSql += " and l.idslave in (select idfiders from t_schet where idschet in (" + SubDevicesString + "))";
            System.Data.IDbConnection sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
            System.Data.IDataReader meters = SQLQuery.Select(meterSql, sqlConn, true);
            List<string> querys = new List<string>();
            while (meters.Read())
            {
                if (meters["needAu"].ToString() != "1") continue;
                string meter = meters["serial"].ToString();
                if (meter == "") continue;
                if (meters["coord"].ToString() == String.Empty)
                {
                    WWErrors.ToConsole(ARM.Properties.CommonResource.cError + " " + ARM.Properties.CommonResource.cErrCoordSet + " " + meter);
                    continue;
                }
                string[] coords = meters["coord"].ToString().Split(' ');
                double cLat, cLon;
                if (coords.Length != 2
                    || !double.TryParse(coords[0], NumberStyles.Float, CultureInfo.InvariantCulture, out cLat)
                    || !double.TryParse(coords[1], NumberStyles.Float, CultureInfo.InvariantCulture, out cLon))
                {
                    WWErrors.ToConsole(ARM.Properties.CommonResource.cError + " " + string.Format(ARM.Properties.CommonResource.cErrCoordIncorrect, meters["coord"], meter));
                    continue;
                }
                var sql = "SELECT w.*, \r\n   (6371 * acos(cos(radians({0})) * cos(radians(lat))\r\n   * cos(radians(lon) - radians({1})) + sin(radians({0}))\r\n   * sin(radians(lat)))) AS distance\r\n    FROM(select lat, lon, city_id from {3} group by lat, lon, city_id) w \r\n    HAVING distance < {2} ORDER BY distance limit 1";
                double lat, lon;
                string cityId = "";
                System.Data.IDataReader r = SQLQuery.Select(string.Format(sql, coords[0], coords[1], maxDist, wCityId), DBCon, dbType, true);
                if (r.Read())
                {
                    lat = Convert.ToDouble(r[0]);
                    lon = Convert.ToDouble(r[1]);
                    cityId = r[2].ToString();
                    r.Close();
                    if (useDump)
                        WWErrors.ToConsole(string.Format(ARM.Properties.CommonResource.cCoordFound, MainVar.ToDot(lat), MainVar.ToDot(lon), cityId));
                }
                else
                {
                    r.Close();
                    WWErrors.ToConsole(ARM.Properties.CommonResource.cError + " " + string.Format(ARM.Properties.CommonResource.cCoordNotFound, meters["coord"], maxDist));
                    // No forecast point within maxDist: the meter is skipped before anything is
                    // queued.
                    continue;
                }

                int idSlaveFider = int.Parse(meters["idSlave"].ToString());
                DateTime dt = DateTime.Today;
                // Start date comes from the last d_gr30 row with a forecast value for the feeder.
                // None gives 2021-01-01; a date before yesterday restarts at that date's midnight;
                // yesterday or later starts today. Example: last value three days ago at 14:30
                // gives a start at that day's 00:00.
                object obj = SQLQuery.SelectScalar($"select max(dt) from d_gr30 where idfiders = {idSlaveFider} and pr_val is not null", sqlConn);
                if (obj == DBNull.Value) dt = new DateTime(2021, 1, 1);
                else if ((DateTime)obj < DateTime.Today.AddDays(-1)) dt = ((DateTime)obj).Date;
                // Window end is midnight eleven days after today, and rows at or after it are
                // ignored.
                DateTime end = DateTime.Today.AddDays(11);
                var stm = dt;
                // Runs once, with source 0, so wForecastName is queried without a sourceID filter
                // and offset is 0.
                for (int source = 0; source <= 0; source++) // для каждого источника
                {
                    dt = stm;
                    // Progress message chosen by Config.Instance.activeLanguage, with English for
                    // any other language; only {0} and {1} are used, so the extra source argument
                    // is not printed.
                    var lm = Config.Instance.activeLanguage == "uk" ? "Запит прогнозу погоди (лічільник {0}) за {1}" : (Config.Instance.activeLanguage == "ru" ? "Запрос прогноза погоды (счетчик {0}) за {1}" :
                        "Request for weather forecast (meter {0}) for {1}");
                    querys.Clear();
                    while (dt < end)
                    {
                        WWErrors.ToConsole(string.Format(lm, meter, dt.ToString(dt.Hour == 0 ? MainVar.cDT : MainVar.cDTime), source));
                        // One day per query from midnight to midnight; {4} adds a sourceID
                        // condition only for sources above 0.
                        sql = string.Format(
"select * from {3} where city_id='{0}' {4}and ts >= UNIX_TIMESTAMP('{1}') and ts< UNIX_TIMESTAMP('{2}') order by ts,id", cityId.Replace("'", "''"),
dt.Date.ToString("yyyy-MM-dd"), dt.Date.AddDays(1).ToString("yyyy-MM-dd"), source == 0 ? wForecastName : wForecastSourceName, 
                            source == 0 ? "" : "and sourceID=" + source.ToString() + " ");
                        if (showSqls) WWErrors.ToConsole(sql);
                        System.Data.IDataReader reader3 = SQLQuery.Select(sql, DBCon, dbType, true);
                        DateTime dt1;
                        double value;
                        double? prev_val = null;
                        // Forecast rows are handled as hourly, so addSqlForecast splits each into
                        // two half-hours.
                        int interval = 60;
                        DataTable fieldMeta = null;
                        // Shifts parameter ids by 100 per source; source 0 writes the same ids as
                        // the observed data, with the values passed to MakeForecastSQL.
                        int offset = source * 100;

                        while (reader3.Read())
                        {
                            try
                            {
                                // Same Unix-seconds conversion as the profile load; an unreadable
                                // ts ends the current day's rows.
                                dt1 = Unix2Date(Convert.ToInt32(reader3["ts"]), true);
                            }
                            catch (Exception e)
                            {
                                WWErrors.ToConsole(ARM.Properties.CommonResource.logReadDataError + e.Message);
                                break;
                            }
                            // Only rows inside [dt, end) are written and remembered as the
                            // previous row.
                            if (dt1 >= dt && dt1 < end)
                            {
                                // Always 0 here; it is passed through unchanged to
                                // MakeForecastSQL.
                                byte h25 = 0;
                                isNull(reader3["temp"], out value, fieldMeta, "temp", out prev_val);
                                addSqlForecast(querys, idSlaveFider, dt1, value,
                                        8600 + offset, prev_val, h25, interval);
                                
                                isNull(reader3["pres"], out value, fieldMeta, "pres", out prev_val);
                                // Same scaling as the profile load: the value is divided by ten
                                // and the previous value by maxDist.
                                if (!double.IsNaN(value)) value /= 10;
                                if (prev_val.HasValue && !double.IsNaN((double)prev_val.Value)) prev_val = prev_val.Value / maxDist;
                                addSqlForecast(querys, idSlaveFider, dt1, value,
                                        8601 + offset, prev_val, h25, interval);

                                isNull(reader3["rh"], out value, fieldMeta, "rh", out prev_val);
                                addSqlForecast(querys, idSlaveFider, dt1, value,
                                        8602 + offset, prev_val, h25, interval);

                                isNull(reader3["wind_spd"], out value, fieldMeta, "wind_spd", out prev_val);
                                addSqlForecast(querys, idSlaveFider, dt1, value,
                                        8603 + offset, prev_val, h25, interval);

                                isNull(reader3["wind_dir"], out value, fieldMeta, "wind_dir", out prev_val);
                                addSqlForecast(querys, idSlaveFider, dt1, value,
                                        8604 + offset, prev_val, h25, interval);

                                isNull(reader3["clouds"], out value, fieldMeta, "clouds", out prev_val);
                                addSqlForecast(querys, idSlaveFider, dt1, value,
                                        8605 + offset, prev_val, h25, interval);

                                isNull(reader3["dhi"], out value, fieldMeta, "dhi", out prev_val);
                                addSqlForecast(querys, idSlaveFider, dt1, value,
                                        8606 + offset, prev_val, h25, interval);

                                isNull(reader3["dni"], out value, fieldMeta, "dni", out prev_val);
                                addSqlForecast(querys, idSlaveFider, dt1, value,
                                        8607 + offset, prev_val, h25, interval);

                                isNull(reader3["ghi"], out value, fieldMeta, "ghi", out prev_val);
                                addSqlForecast(querys, idSlaveFider, dt1, value,
                                        8608 + offset, prev_val, h25, interval);

                                isNull(reader3["solar_rad"], out value, fieldMeta, "solar_rad", out prev_val);
                                addSqlForecast(querys, idSlaveFider, dt1, value,
                                        8609 + offset, prev_val, h25, interval);

                                isNull(reader3["code"], out value, fieldMeta, "code", out prev_val);
                                addSqlForecast(querys, idSlaveFider, dt1, value,
                                        8610 + offset, prev_val, h25, interval);

                                isNull(reader3["vis"], out value, fieldMeta, "vis", out prev_val);
                                addSqlForecast(querys, idSlaveFider, dt1, value,
                                        8611 + offset, prev_val, h25, interval);

                                // Built once per day query from the reader's schema so later rows
                                // can read the previous row by column name.
                                if (fieldMeta == null)
                                {
                                    // таблица, описывающая формат полей
                                    DataTable schemaTable = reader3.GetSchemaTable();
                                    fieldMeta = new DataTable();
                                    foreach (DataRow r1 in schemaTable.Rows)
                                    {
                                        // Populate the column attributes from the 
                                        // DataReader schema
                                        string columnName = r1["ColumnName"].ToString();
                                        Type columnType = (Type)r1["DataType"];
                                        // Add the column to the DataColumnCollection.
                                        fieldMeta.Columns.Add(columnName, columnType);
                                    }
                                }

                                if (fieldMeta != null)
                                {
                                    fieldMeta.Rows.Clear();
                                    var newRow = fieldMeta.Rows.Add();
                                    foreach (DataColumn column in fieldMeta.Columns)
                                    {
                                        newRow[column.ColumnName] = reader3[column.ColumnName];                                            
                                    }
                                }
                            }
                        }
                        reader3.Close();
                        // Next pass starts at the following midnight whether or not rows were
                        // found.
                        dt = dt.Date.AddDays(1);
                        // Batch flush as in LoadProfileData; on failure the day loop ends and the
                        // kept statements are retried below.
                        if (querys.Count >= 5040)
                        {
                            try
                            {
                                queryResult = querys.ToArray();
                                ExecSqls();
                                querys.Clear();
                                GetGrOK = true;
                            }
                            catch (Exception ex)
                            {
                                WWErrors.ToConsole(ARM.Properties.CommonResource.cException + " " + ex.Message);
                                break;
                            }
                        }
                    }
                    if (querys.Count > 0)
                    {
                        WWErrors.ToConsole(ARM.Properties.CommonResource.logSelectedForAdd, querys.Count);
                    }
                    else
                    {
                        WWErrors.ToConsole(ARM.Properties.CommonResource.logNoDataSelected);
                    }
                    if (querys.Count > 0)
                    {
                        try
                        {
                            queryResult = querys.ToArray();
                            ExecSqls();
                            GetGrOK = true;
                        }
                        catch (System.Exception ex)
                        {
                            WWErrors.ToConsole(ARM.Properties.CommonResource.cException + " " + ex.Message);
                        }
                    }
                }
            }
            meters.Close();
        }

        public override void LoadEnergyParam()
        {
        }

        public override void LoadLogEventData()
        {
        }

        /// <summary>
        /// Queues AddToData statements for one value unless it is NaN. With meterPeriod 60 it
        /// writes one hourly slot, timePos = minutes/60 + 1, so 14:00 gives 15. With 30 the hour is
        /// split: the half-hour ending 30 minutes earlier gets the average of prev_val and val (or
        /// val when prev_val is null), and the slot at dti gets val. Example at 14:00: slot 13:30
        /// with timePos 810/30+1 = 28, slot 14:00 with timePos 29. Other period pairs write
        /// nothing.
        /// </summary>
        private void addSqlGr(List<string> querys, int idSlaveFider, DateTime dti, double val, int paramId, double? prev_val = null, int meterPeriod = 30, int weatherPeriod = 60)
        {
            if (!double.IsNaN(val))
            {
                int timePos;
                if (weatherPeriod == 60 && meterPeriod == 60)
                {
                    timePos = (dti.Hour * 60 + dti.Minute) / 60 + 1;
                    querys.Add(MainVar.MakeExecSQL("AddToData", idSlaveFider.ToString() + ",'" + dti.ToString(MainVar.cDTime) + "'," + val.ToString() + ",1,1," + paramId.ToString() + ",29,0,255,100," + timePos.ToString()));
                }
                else if (weatherPeriod == 60 && meterPeriod == 30)
                {
                    dti = dti.AddMinutes(-30);
                    timePos = (dti.Hour * 60 + dti.Minute) / 30 + 1;
                    if (!prev_val.HasValue)
                        prev_val = val;
                    else
                        prev_val = (prev_val.Value + val) / 2;
                    querys.Add(MainVar.MakeExecSQL("AddToData", idSlaveFider.ToString() + ",'" + dti.ToString(MainVar.cDTime) + "'," + prev_val.ToString() + ",1,1," + paramId.ToString() + ",29,0,255,100," + timePos.ToString())); // first half-hour
                    dti = dti.AddMinutes(30);
                    timePos = (dti.Hour * 60 + dti.Minute) / 30 + 1;
                    querys.Add(MainVar.MakeExecSQL("AddToData", idSlaveFider.ToString() + ",'" + dti.ToString(MainVar.cDTime) + "'," + val.ToString() + ",1,1," + paramId.ToString() + ",29,0,255,100," + timePos.ToString()));   // second
                }
            }
        }

        /// <summary>
        /// Forecast counterpart of addSqlGr: NaN values are skipped; for hourly data the earlier
        /// half-hour gets the average with prev_val and the later gets pr_val, each with timePos =
        /// minutes/30 + 1. For any other weatherPeriod dti itself is written once in a 30-minute
        /// slot.
        /// </summary>
        private void addSqlForecast(List<string> querys, int idSlaveFider, DateTime dti, double pr_val, int paramId, double? prev_val, byte h25 = 0, int weatherPeriod = 60)
        {
            if (!double.IsNaN(pr_val))
            {
                int timePos;
                if (weatherPeriod == 60)
                {
                    dti = dti.AddMinutes(-30);
                    timePos = (dti.Hour * 60 + dti.Minute) / 30 + 1;
                    if (!prev_val.HasValue) prev_val = pr_val;
                    else prev_val = (prev_val.Value + pr_val) / 2;
                    querys.Add(MainVar.MakeForecastSQL(idSlaveFider, dti, prev_val.Value, paramId, timePos, h25)); // first half-hour
                    dti = dti.AddMinutes(30);
                    timePos = (dti.Hour * 60 + dti.Minute) / 30 + 1;
                    querys.Add(MainVar.MakeForecastSQL(idSlaveFider, dti, pr_val, paramId, timePos, h25));   // second
                }
                else
                {
                    timePos = (dti.Hour * 60 + dti.Minute) / 30 + 1;
                    querys.Add(MainVar.MakeForecastSQL(idSlaveFider, dti, pr_val, paramId, timePos, h25));
                }
            }
        }

        /// <summary>
        /// Converts a field to double, returning true and NaN for null, empty text or text that
        /// double.Parse rejects.
        /// </summary>
        bool isNull(object x, out double val)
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

        /// <summary>
        /// Same conversion, and also reads fName from the first row of tab as the previous value.
        /// prev_val is null when tab is null or empty, when the stored value cannot be converted,
        /// and in every case where the current value is missing.
        /// </summary>
        bool isNull(object x, out double val, DataTable tab, string fName, out double? prev_val)
        {
            try
            {
                if (x == null || x.ToString() == "")
                {
                    val = double.NaN;
                    prev_val = null;
                    return true;
                }
                else
                {
                    val = double.Parse(x.ToString());
                    if (tab != null && tab.Rows.Count > 0)
                    {
                        try
                        {
                            prev_val = Convert.ToDouble(tab.Rows[0][fName]);
                        }
                        catch
                        {
                            prev_val = null;
                        }
                    }
                    else
                        prev_val = null;
                    return false;
                }
            }
            catch
            {
                val = double.NaN;
                prev_val = null;
                return true;
            }
        }

        /// <summary>
        /// Seconds since 1970-01-01, optionally converting to UTC first; MaxValue and MinValue map
        /// to the int limits instead of overflowing.
        /// </summary>
        private int Date2Unix(DateTime dt, bool toUniversal)
        {
            if (dt == DateTime.MaxValue) return int.MaxValue;
            if (dt == DateTime.MinValue) return int.MinValue;
            TimeSpan ts = (toUniversal ? dt.ToUniversalTime() : dt) - new DateTime(1970, 1, 1);
            return (int)ts.TotalSeconds;
        }

        /// <summary>
        /// Adds the seconds to 1970-01-01; that date has unspecified kind, which ToLocalTime treats
        /// as UTC, so toLocaltime gives local time.
        /// </summary>
        private DateTime Unix2Date(int dt, bool toLocaltime)
        {
            DateTime ret = new DateTime(1970, 1, 1).AddSeconds(dt);
            if (toLocaltime) ret = ret.ToLocalTime();
            return ret;
        }


    }

}
