using System;
using System.Data;
using System.Globalization;

namespace ARM
{
    /// <summary>
    /// The members of the polling programs (Requester): database switches read from t_sysparam
    /// after login (LoadRequesterParams), the SQL that writes values through the stored
    /// procedures, the work-event log and the daylight-saving days.
    /// </summary>
    public static partial class MainVar
    {
        /// <summary>Bytes of the USPD modem receive buffer.</summary>
        public const int LengthRequesterBuf = 65536;
        /// <summary>Days read back when a meter has no data yet.</summary>
        public static int DefaulReqDeep = 31;

        /// <summary>USE_CHANNELS: data channels from channels_get instead of t_schet.drmeter.</summary>
        public static bool UseNewChannels;
        public static bool UseScriptSubtype;
        public static bool UseScriptAndRPSector;
        /// <summary>The meter clock is set after the data are read (true) or before (false).</summary>
        public static bool SetTimeNewPosition;
        public static bool UseMeterTimeZone;
        /// <summary>A meter whose serial differs from t_schet.serial is not read.</summary>
        public static bool NeedCheckSerial;
        public static bool CalcUseFillData;
        public static bool CalcAutoreadWithoutGr;

        /// <summary>A connection of its own for the state the program writes (StateWritter, SaveState).</summary>
        public static DM stateDM;

        public enum UsedDBs { PostgreSQL = 0, MSSQL = 1, Oracle = 2, MySQL = 3 }

        /// <summary>A kind of database the importers read: its connection string format, provider and type.</summary>
        public struct UsedDBInfo
        {
            public string ConStr;
            public string dbProvider;
            public string dbType;
        }

        public static readonly UsedDBInfo[] UsedDB =
        {
            new UsedDBInfo { ConStr = GetConStr("PG"), dbProvider = GetProviderName("PG"), dbType = "PG" },
            new UsedDBInfo { ConStr = GetConStr("MS"), dbProvider = GetProviderName("MS"), dbType = "MS" },
            new UsedDBInfo { ConStr = GetConStr("ORA"), dbProvider = GetProviderName("ORA"), dbType = "ORA" },
            new UsedDBInfo { ConStr = GetConStr("MYSQL"), dbProvider = GetProviderName("MYSQL"), dbType = "MYSQL" }
        };

        /// <summary>The kind of resource an IRKA meter measures.</summary>
        public enum eTYPE { Unknown, Water, Warm, Gas, Steam, Pressure }

        public enum TypeSchet { UROV = 61, PSA = 62 }

        public enum EnergyParameters { ldsl = 5 }

        public enum QualityCode { PowerSfase = 40 }

        public enum RepType { Unknown = 0, Graphic = 1, Events = 2, Features = 3 }

        /// <summary>Channels (dr) of the energy: 1 A+, 2 A-, 3 R+, 4 R-.</summary>
        public enum EnergyDirection { p = 1, p_ = 2, r = 3, r_ = 4, R = 3, V_ = 2 }

        /// <summary>d_workevent.idtype.</summary>
        public enum WorkEventType
        {
            ReqPointConect = 1, ReqPointConectError = 2, ReqPointConectClosed = 3, ReqPointFinished = 4,
            MeterHandShake = 5, MeterHandShakeError = 6, MeterReadDataOK = 7, MeterReadDataError = 8,
            MeterReadBaseDataOK = 9, MeterTimeError = 10, MeterSerialError = 11
        }

        /// <summary>Reads the switches above from t_sysparam (1 = on).</summary>
        public static void LoadRequesterParams()
        {
            UseNewChannels = GetParamStr("USE_CHANNELS", false) == "1";
            UseScriptSubtype = GetParamStr("USE_SCRIPT_SUBTYPE", false) == "1";
            UseScriptAndRPSector = GetParamStr("USE_SCRIPT_RP_SECTOR", false) == "1";
            SetTimeNewPosition = GetParamStr("SET_TIME_NEW_POSITION", false) == "1";
            UseMeterTimeZone = GetParamStr("USE_METER_TIMEZONE", false) == "1";
            NeedCheckSerial = GetParamStr("NEED_CHECK_SERIAL", false) == "1";
            CalcUseFillData = GetParamStr("CALC_USE_FILL_DATA", false) == "1";
            CalcAutoreadWithoutGr = GetParamStr("CALC_AUTOREAD_WITHOUT_GR", false) == "1";
            int deep;
            if (int.TryParse(GetParamStr("DEFAULT_REQ_DEEP", false), out deep) && deep > 0)
                DefaulReqDeep = deep;
        }

        /// <summary>A date literal for a database of another type (the importers' sources).</summary>
        public static string DateToDateFormat(DateTime dt, string dbType)
        {
            string current = cDB_TYPE;
            cDB_TYPE = dbType;
            try { return DateToDateFormat(dt); }
            finally { cDB_TYPE = current; }
        }

        public static string GetParamStrV2(string name)
        {
            return GetParamStrV2(name, "");
        }

        /// <summary>A number written with a decimal point, as SQL reads it.</summary>
        public static string ToDot(double value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        public static string ToDot(object value)
        {
            if (value is IFormattable)
                return ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
            return ToDot(Convert.ToString(value));
        }

        /// <summary>The date-time with milliseconds; withoutZone gives a timestamp without time zone on PostgreSQL.</summary>
        public static string DateToDateTimeFormatMiSec(DateTime dt, bool withoutZone)
        {
            string s = DateToDateTimeFormatMiSec(dt);
            return withoutZone && cDB_TYPE == "PG" ? s + "::timestamp" : s;
        }

        /// <summary>The last Sunday of March: the clock goes from winter to summer time.</summary>
        public static bool WinterToSummer(DateTime dt)
        {
            return dt.isWinterToSummer();
        }

        /// <summary>The last Sunday of October: the day has 25 hours.</summary>
        public static bool SummerToWinter(DateTime dt)
        {
            return dt.isSummerToWinter();
        }

        /// <summary>
        /// The statements that store one value of a parameter at a moment: toGr as the interval's
        /// value (d_gr), toGrPokaz as the reading at the interval, toAutoread as the day's reading
        /// (d_autoread); h25 marks the repeated hour of the 25-hour day.
        /// </summary>
        public static string GetQualityGrSQL(int idFider, DateTime dt, int param, object val, int toGr = 1, int toGrPokaz = 0, int toAutoread = 0, int h25 = 0)
        {
            string args = idFider + ",'" + dt.ToString(cDTime, CultureInfo.InvariantCulture) + "'," + (val == null ? "null" : ToDot(val)) + ",1,1," + param;
            string sql = "";
            if (toGr != 0)
                sql += MakeExecSQL("AddToData", args + ",29," + (h25 > 0 ? 1 : 0) + ",255,100,null");
            if (toGrPokaz != 0)
                sql += (sql.Length > 0 ? ";" : "") + MakeExecSQL("AddToData", args + ",29," + (h25 > 0 ? 1 : 0) + ",255,101,null");
            if (toAutoread != 0)
                sql += (sql.Length > 0 ? ";" : "") + MakeExecSQL("AddToData", args + ",8,0,255,1,0");
            return sql;
        }

        /// <summary>The statement that stores a forecast value of a half-hour (d_forecast).</summary>
        public static string MakeForecastSQL(int idFider, DateTime dt, double val, int paramId, int timePos, int h25)
        {
            return MakeExecSQL("AddToForecast", idFider + ",'" + dt.ToString(cDT, CultureInfo.InvariantCulture) + "'," + timePos + "," + paramId + "," + ToDot(val) + "," + h25);
        }

        public static string MakeForecastSQL(int idFider, DateTime dt, double val, int paramId, int timePos, bool h25)
        {
            return MakeForecastSQL(idFider, dt, val, paramId, timePos, h25 ? 1 : 0);
        }

        /// <summary>A row of d_workevent: what happened to a port or metering point, when, with two values.</summary>
        public static void WriteWorkEvent(DM dm, DateTime dt, WorkEventType type, int port, int fider, string val1 = "", string val2 = "")
        {
            try
            {
                IDbCommand cmd = dm.DBCon.CreateCommand();
                cmd.CommandText = "insert into d_workevent (dt, idtype, idports, idfiders, val1, val2, idapp) values ("
                    + DateToDateTimeFormat(dt) + ", " + (int)type + ", " + port + ", " + fider + ", @v1, @v2, " + (int)CurrentAppName + ")";
                foreach (var p in new[] { new { n = "v1", v = val1 }, new { n = "v2", v = val2 } })
                {
                    IDbDataParameter par = cmd.CreateParameter();
                    par.ParameterName = cDB_TYPE == "ORA" ? p.n : "@" + p.n;
                    par.Value = p.v ?? "";
                    cmd.Parameters.Add(par);
                }
                if (cDB_TYPE == "ORA")
                    cmd.CommandText = cmd.CommandText.Replace("@", ":");
                lock (dm)
                    cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                if (Logger != null)
                    Logger.ToLog("WriteWorkEvent: " + ex.Message, MsgType.ERROR);
            }
        }

        /// <summary>Keeps a state value of the program in t_sysparam (one row per name, key in paramdescr).</summary>
        public static void SaveState(string name, string value, string keyData)
        {
            DM dm = stateDM ?? localDM;
            lock (dm)
            {
                IDbCommand cmd = dm.DBCon.CreateCommand();
                cmd.CommandText = "delete from t_sysparam where paramname = @n";
                IDbDataParameter p = cmd.CreateParameter();
                p.ParameterName = "@n";
                p.Value = name;
                cmd.Parameters.Add(p);
                cmd.ExecuteNonQuery();
                cmd.CommandText = "insert into t_sysparam (idparam, paramtype, paramname, val, paramdescr) values (0, 0, @n, @v, @k)";
                foreach (var a in new[] { new { n = "@v", v = value }, new { n = "@k", v = keyData } })
                {
                    IDbDataParameter par = cmd.CreateParameter();
                    par.ParameterName = a.n;
                    par.Value = a.v ?? "";
                    cmd.Parameters.Add(par);
                }
                cmd.ExecuteNonQuery();
            }
        }
    }
}
