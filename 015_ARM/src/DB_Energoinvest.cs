/*
 * Copies meter readings from an external database into this program's storage. HandShake opens a
 * connection to that database from the device's parameters and sets handshake. LoadProfileData
 * then walks the meters linked to this feeder and port. It finds each one in the external objects
 * table by serial through DB_objects, reads its archive rows once and then its instant rows in
 * six-hour windows. Each read fills a list of Data entries, which MakeSql_InsertInQuality turns
 * into statements that ExecSqls runs as one batch per read. The remaining load and time methods do
 * nothing, and GetTime returns the local clock.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using ARM.Properties;

namespace ARM
{
    /// <summary>
    /// No port connection is used: all readings come from the database reached through DBCon, while
    /// the list of meters to read comes from ModuleDB.
    /// </summary>
    public class DB_Energoinvest : MeterDevice
    {
        // Класс описывает работу с объектом
        protected class DB_objects
        {
            /// <summary>
            /// Stays false when the lookup finds no row or throws, and Id is then 0, so callers
            /// must check it before reading.
            /// </summary>
            public bool ExistsInBase; //Признак того, что счетчик зарегистрирован в БД
            /// <summary>
            /// Row id of the matched object, used as the oid filter in both the archive and the
            /// instant query.
            /// </summary>
            public int Id;
            public string Of0;
            public int Of1;           // серийный номер счетчика!
            public string Of2;
            public string Of3;
            public string Of4;
            public string Of5;
            public string Of6;
            public string Of7;
            public string Of8;
            public string Of9;
            public string Of10;
            public string Of11;
            public string Of12;
            public string Published;

            public DB_Energoinvest Parent;

            /// <summary>
            /// Replaced with a new list on every ReadArchive call, so it holds only the range read
            /// last.
            /// </summary>
            public List<Data> ArchiveData;
            /// <summary>
            /// Replaced with a new list on every ReadInstant call, so it holds only the last
            /// six-hour window.
            /// </summary>
            public List<Data> InstantData;

            /// <summary>
            /// Looks up the first objects row whose of1 equals the serial, using the parent's
            /// connection and database type. A null reader leaves the object unmatched, and any
            /// exception, including a failed parse, is caught and leaves ExistsInBase false.
            /// </summary>
            public DB_objects(DB_Energoinvest parent, int serial)
            {
                try
                {
                    Parent = parent;
                    var objects = SQLQuery.Select(string.Format("select id, of1 from objects where of1='{0}' limit 1", serial), Parent.DBCon, Parent.dbType, true);
                    if (objects != null)
                    {
                        if (objects.Read())
                        {
                            Id = int.Parse(objects["id"].ToString());
                            Of1 = int.Parse(objects["of1"].ToString());
                            ExistsInBase = true;
                        }
                        objects.Close();
                    }
                }
                catch (Exception)
                {
                }
            }

            /// <summary>
            /// Перевод даты времени в UnixTime время и обратно из UnixTime в DateTime, в зависимости от флага toUniversal, конвертируем .Net-время в UTC и наоборот
            /// </summary>
            private int Date2Unix(DateTime dt, bool toUniversal = false)
            {
                // MaxValue and MinValue map to the int bounds so they can act as open ends of a
                // range; ReadArchive passes MaxValue as its upper limit, which gives adf1 <
                // int.MaxValue.
                if (dt == DateTime.MaxValue)
                    return int.MaxValue;
                if (dt == DateTime.MinValue)
                    return int.MinValue;
                // Seconds since the epoch, with no time zone shift unless toUniversal; one day
                // after the epoch gives 86400, and the cast drops fractional seconds.
                return (int)(toUniversal ? dt.ToUniversalTime() : dt).Subtract(new DateTime(1970, 01, 01)).TotalSeconds;
            }

            private DateTime Unix2Date(int dt, bool toLocaltime = true)
            {
                // Inverse of Date2Unix: 86400 gives one day after the epoch. Because the result's
                // Kind is Unspecified, ToLocalTime treats it as UTC before shifting it.
                var rez = new DateTime(1970, 01, 01).AddSeconds(dt);
                if (toLocaltime)
                    rez = rez.ToLocalTime();
                return rez;
            }


            /// <summary>
            /// Maps each code stored with an instant value to the SQL expression that yields it
            /// from the data table. GetFieldsForSql aliases each as field_&lt;code&gt;, and
            /// ReadInstant reads them back by that alias. Code 4200 uses a subquery on the previous
            /// row of the same oid, with main as the outer alias, giving current df2 minus previous
            /// df2 rounded to six places.
            /// </summary>
            private static readonly Dictionary<int, string> qualityCodes = new Dictionary<int, string>
            {
                { 4199, "df2" },
                { 4200, "(select  round(main.df2-df2,6) from data where df1 < main.df1 and oid = main.oid order by df1 desc limit 1)" },
                { 4201, "df16" },
                { 4202, "df17" },
                { 4203, "df18" },
                { 4204, "df19" },
                { 4205, "df5-df6" },
                { 4207, "df14-df15" },
                { 4208, "df24" },
                { 4209, "df23" },
                { 4210, "df7" },
                { 4211, "df8" },
            };

            /// <summary>
            /// Same scheme for the arch_data table read by ReadArchive; each key becomes the Code
            /// of the Data entries built from its column.
            /// </summary>
            private static readonly Dictionary<int, string> qualityCodes_Archive = new Dictionary<int, string>
            {
                {4220, "adf3"},
                {4221, "adf20"},
                {4222, "adf21"},
                {4223, "adf22"},
                {4224, "adf9 - adf11"},
                {4226, "adf27"},
                {4227, "adf13"},
                {4228, "adf15"},
            };

            /// <summary>
            /// Builds the select list: {4201, "df16"} and {4202, "df17"} give "df16 as
            /// field_4201,df17 as field_4202", and the trailing comma is trimmed.
            /// </summary>
            private string GetFieldsForSql(Dictionary<int, string> codes)
            {
                StringBuilder sb = new StringBuilder();
                foreach (var q in codes)
                {
                    sb.Append(q.Value + " as field_" + q.Key.ToString() + ",");
                }

                return sb.ToString().TrimEnd(',');
            }

            /// <summary>
            /// Reads the archive rows for Id strictly between the two bounds, ordered by adf1.
            /// Unlike ReadInstant, it uses the bounds and the row times without time zone
            /// conversion. Each row yields one Data per code whose column parses as a double, so
            /// null or non-numeric columns are left out rather than stored as zero.
            /// </summary>
            public void ReadArchive(DateTime dt_from, DateTime dt_to)
            {
                ArchiveData = new List<Data>();
                var q = GetFieldsForSql(qualityCodes_Archive);

                var data = SQLQuery.Select(string.Format("select adf1, {0} from arch_data main where oid='{1}' and adf1 > {2} and adf1 < {3} order by adf1", q, Id, Date2Unix(dt_from.AddDays(0)), Date2Unix(dt_to)), Parent.DBCon, Parent.dbType, true);
                if (data != null)
                {
                    while (data.Read())
                    {
                        double rezValue;
                        int _dateTimeUnix = int.Parse(data["adf1"].ToString());
                        DateTime _dateTime = Unix2Date(_dateTimeUnix, false).AddDays(0);

                        foreach (var code in qualityCodes_Archive)
                        {
                            if (Double.TryParse(data["field_" + code.Key.ToString()].ToString(), out rezValue))
                            {
                                ArchiveData.Add(new Data() { Value = rezValue, Date = _dateTime, Code = code.Key });
                            }
                        }
                    }
                    data.Close();
                }
            }

            /// <summary>
            /// Reads the instant rows for Id in the window. The bounds are converted to UTC for the
            /// query, and each row time is converted back to local time, so stored times match the
            /// local window LoadProfileData passes in.
            /// </summary>
            public void ReadInstant(DateTime dt_from, DateTime dt_to)
            {
                InstantData = new List<Data>();
                string q = GetFieldsForSql(qualityCodes);

                var data = SQLQuery.Select(string.Format("select df1, {0} from data main where oid='{1}' and df1 > {2} and df1 <= {3} order by df1", q, Id, Date2Unix(dt_from, true), Date2Unix(dt_to, true)), Parent.DBCon, Parent.dbType, true);
                if (data != null)
                {
                    while (data.Read())
                    {
                        double rezValue;
                        int _dateTimeUnix = int.Parse(data["df1"].ToString());
                        DateTime _dateTime = Unix2Date(_dateTimeUnix, true);

                        foreach (var code in qualityCodes)
                        {
                            // TryParse uses the current culture, and a row with no parsable
                            // columns adds nothing.
                            if (Double.TryParse(data["field_" + code.Key.ToString()].ToString(), out rezValue))
                            {
                                InstantData.Add(new Data() { Value = rezValue, Date = _dateTime, Code = code.Key });
                            }
                        }
                    }
                    data.Close();
                }
            }
        }

        /// <summary>
        /// One value with its time and code, handed to MakeSql_InsertInQuality.
        /// </summary>
        protected class Data
        {
            public DateTime Date;
            public double Value;
            public int Code;
        }

        /// <summary>
        /// Opened by HandShake and shared by every DB_objects created in LoadProfileData; set to
        /// null at the start of each connect attempt.
        /// </summary>
        private IDbConnection DBCon;
        /// <summary>
        /// Read from the DBTYPE device parameter and passed to SQLQuery.Select with every query.
        /// </summary>
        private string dbType;

        /// <summary>
        /// Returns the meters linked below this feeder that are not closed (dt_end null) and have a
        /// positive serial. Meters switched off for this table and port are excluded, while a meter
        /// with no extended-parameter row counts as active through coalesce. When SubDevices is
        /// set, the list is narrowed to those meters.
        /// </summary>
        private IDataReader GetMetersToRead(int table)
        {
            // table - таблица главных измерений
            // ищем приборы в таблице для порта

            var meters = "select l.*,m.idSchet,m.serial,coalesce(p.active,1) as needRead " +
                "from t_FiderLink l, t_schet m " +
                "left join t_schetextparam p on m.idschet=p.idschet and p.idtable=" + table + " and p.idport= " + base.PortID + " " +
                "where l.idSlave=m.idFiders " +
                    "and m.dt_end is null and l.idMaster=" + base.idFider + " and coalesce(p.active,1) = 1 and coalesce(serial,0) > 0";

            if (SubDevices != null && SubDevices.Count > 0)
                meters += " and l.idslave in (select idfiders from t_schet where idschet in (" + SubDevicesString + "))";

            return ModuleDB.Select(meters, true);
        }


        /// <summary>
        /// Neither a port connection nor a device time request is needed; the data source is the
        /// database opened in HandShake.
        /// </summary>
        public DB_Energoinvest(IDataReader myRead, Connect con)
            : base(myRead, con)
        {
            capt = "DB Energo-Invest";
            deviceType = 3;
            isNeedPortConnect = false;
            useTimeRequest = false;
        }

        /// <summary>
        /// Index into MainVar.UsedDB for dbType; -1 or below means the type is not supported and
        /// HandShake throws.
        /// </summary>
        int dbIdx = -1;

        /// <summary>
        /// Returns at once if already connected. Otherwise it fills the UsedDB connection string
        /// template in order with provider, user, password, server and database name, opens the
        /// connection and sets handshake from its state. On any failure it closes a connection it
        /// created and rethrows through WWErrors with the device caption.
        /// </summary>
        public override void HandShake(int repeat)
        {
            try
            {
                if (handshake)
                    return;

                // Cleared first so the catch block closes only a connection created in this
                // attempt.
                DBCon = null;

                dbType = GetDBParam(idDevice, "DBTYPE");
                dbIdx = MainVar.GetDBIndex(dbType);
                if (dbIdx <= -1)
                    throw new Exception(string.Format(CommonResource.cDbTypeNotSupported, dbType));

                var imyName = GetDBParam(idDevice, "USRNAME");
                var imyPassword = GetDBParam(idDevice, "USRPWD");
                var imyServer = GetDBParam(idDevice, "SRVNAME");
                var myAletheiaDB = GetDBParam(idDevice, "DBNAME");

                var connStr = string.Format(MainVar.UsedDB[dbIdx].ConStr,
                    MainVar.UsedDB[dbIdx].dbProvider, imyName, imyPassword, imyServer, myAletheiaDB);

                DBCon = DM.getNewDbConnectionByType(dbType, connStr);
                DBCon.Open();

                handshake = (DBCon.State == ConnectionState.Open);

            }
            catch (Exception ex2)
            {
                if (DBCon != null)
                    DBCon.Close();

                var exStr = Capt + CommonResource.cDbConnectionError + ex2.Message;
                throw WWErrors.CatchException(ex2, true, true,
                                exStr);
            }
        }


        public override void LoadProfileData()
        {
            WWErrors.ToConsole(CommonResource.logReadData, this);

            // A failed connect throws from HandShake; this check covers a connection that opened
            // without reaching the Open state.
            HandShake(Repeat);
            if (!handshake)
                return;

            //получаем список счётчиков и вычисляем время последнего считанного профиля

            var tb_meters = GetMetersToRead(2);
            // Meters are handled one by one; one missing from the external database is logged and
            // skipped without stopping the others.
            while (tb_meters.Read())
            {
                var serial = int.Parse(tb_meters["serial"].ToString());

                var db_meter = new DB_objects(this, serial);
                if (!db_meter.ExistsInBase)
                {
                    WWErrors.ToConsole(Capt + CommonResource.cMeterNotFoundEi, serial);
                    continue;
                }

                var idSlave = int.Parse(tb_meters["idSlave"].ToString());
                var idSchet = int.Parse(tb_meters["idSchet"].ToString());

                // Last stored time for parameter 5 of this meter and port; the archive read starts
                // after it.
                var lastDate = GetLastDataQualityParam(idSchet, base.PortID, 5);

                // Archive is read at most once a day: once the last stored archive point falls on
                // today, the read is skipped.
                if (lastDate.Date >= DateTime.Today)
                {
                    WWErrors.ToConsole(Capt + CommonResource.logReadArchiveNotNeed, serial);
                }
                else
                {
                    WWErrors.ToConsole(Capt + CommonResource.logReadArchiveFrom, serial, lastDate);
                    // initialize sql
                    var query = new List<string>();

                    // MaxValue as the upper bound takes every archive row after lastDate.
                    db_meter.ReadArchive(lastDate, DateTime.MaxValue);

                    foreach (var v in db_meter.ArchiveData)
                    {
                        MakeSql_InsertInQuality(query, idSlave, v.Date, v.Value, v.Code);
                    }

                    // insert into sql
                    queryResult = query.ToArray();
                    ExecSqls();
                }

                // мгновенное, берём по 6-ть часов и вперёд - пока не достигнем сегодняшних значений

                lastDate = GetLastDataQualityParam(idSchet, base.PortID, 0);

                var step = new TimeSpan(6, 0, 0); // base optimal time

                // Instant data is fetched in 6-hour windows until now, one insert batch per
                // window. The lower bound is exclusive and the upper inclusive, so a row that falls
                // exactly on a window boundary is read by the window that ends there.
                while (lastDate < DateTime.Now)
                {
                    WWErrors.ToConsole(Capt + CommonResource.logReadInstantFromTo, serial, lastDate, (lastDate + step));
                    // initialize sql
                    var query = new List<string>();

                    // With lastDate at 00:00 this reads (00:00, 06:00], then (06:00, 12:00], and
                    // so on. The loop stops once lastDate passes the current time, so the last
                    // window may reach into the future.
                    db_meter.ReadInstant(lastDate, lastDate + step);

                    foreach (var v in db_meter.InstantData)
                    {
                        MakeSql_InsertInQuality(query, idSlave, v.Date, v.Value, v.Code);
                    }

                    // insert into sql
                    queryResult = query.ToArray();
                    ExecSqls();
                    // Advances by the full step even when the window was empty, so gaps in the
                    // source do not stall the loop.
                    lastDate = lastDate + step;
                }
            }
        }

        /// <summary>
        /// Not used for this source; this method and the next two do nothing.
        /// </summary>
        public override void LoadArchiveData()
        {
        }

        public override void LoadEnergyParam()
        {
        }

        public override void LoadLogEventData()
        {
        }

        /// <summary>
        /// Returns the local clock instead of reading a device; SetTime below does nothing.
        /// </summary>
        public override DateTime GetTime()
        {
            return DateTime.Now;
        }

        public override void SetTime(DateTime newTime)
        {
        }
    }

}
