using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace ARM
{
    /// <summary>
    /// Shared state and helpers of every program of the suite: the program and its config file, the
    /// database connection, date and SQL literals per database type, language, user and the log.
    /// Other areas add their members in their own MainVar.*.cs pieces.
    /// </summary>
    public static partial class MainVar
    {
        public static AppList CurrentAppName = AppList.NONE;
        /// <summary>Config file name beside the program (a leading separator is allowed).</summary>
        public static string cConfFileName = "ARM.cfg";

        /// <summary>PG, ORA, MS or MYSQL.</summary>
        public static string cDB_TYPE = "PG";
        public static int DbPort = 5432;
        /// <summary>The connection string; before login it holds the format of GetConStr.</summary>
        public static string ConStr = GetConStr(null);
        public static int CommandTimeout = 30;
        /// <summary>DB_VERSION of the connected database.</summary>
        public static string DB_VERS = "";
        public static DM localDM;

        public static ecLogger Logger;
        public static sUserInfo UserInfo = new sUserInfo();
        public static Form mainForm;
        public static bool isService;
        /// <summary>Fields of the licence key text (Pwd.UpdateKeyParams) and its display form.</summary>
        public static string[] KeyParams = new string[0];
        public static string HaspInfo = "";

        public const string cDT = "dd.MM.yyyy";
        public const string cTime = "HH:mm:ss";
        public const string cDTime = "dd.MM.yyyy HH:mm:ss";
        public const string cDTimeMiSec = "dd.MM.yyyy HH:mm:ss.fff";
        public const string cDTimeWithoutSec = "dd.MM.yyyy HH:mm";
        /// <summary>The format the connected database reads date-time text in.</summary>
        public static string cBaseDTime = cDTime;

        /// <summary>First web_UserLink/web_GroupLink type of a function right; types from 100 below it are programs.</summary>
        public const int FUNC_CODE = 1000;

        /// <summary>Kinds of the d_log rows written by ToDbLog (d_log.idtypemes).</summary>
        public enum DbLogMessageType
        {
            Message = 0, Error = 1, StartRequestPort = 2, EndRequestPort = 3, DATA = 4, StartRequestUsdp = 5,
            EndRequestUspd = 6, StartRequestMeter = 7, EndrequestMeter = 8, EndrequestUspdMeter = 9, UserInfo = 10,
            UpdateAuto = 11, DATA_TRANSFER_INFO = 12, DATA_TRANSFER_ERROR = 13, Sms = 14, eltDebug = 15, eltErrorUser = 16,
            LinkMeterToDCU = 17, RequestTime = 18, RequestSize = 19, MeterTimeDiff = 20, SerialOStat = 21, SerialQStat = 22,
            DeleteData = 23, FiderAdd = 24, FiderEdit = 25, KTChange = 26, BypassChange = 27, AddConfTreeNode = 28,
            EditCalculatedDataParam = 29, EditMaketTransport = 30, DeleteMaketTransport = 31, eltDebug13 = 13
        }

        #region Connection
        /// <summary>
        /// Connection string format of a database type: {0} provider, {1} user, {2} password,
        /// {3} server, {4} database, {5} port.
        /// </summary>
        public static string GetConStr(string dbType = null)
        {
            switch (dbType ?? cDB_TYPE)
            {
                case "PG": return "Server={3};Port={5};User Id={1};Password={2};Database={4};Timeout=15;";
                case "ORA": return "Data Source={3}/{4};User Id={1};Password={2};";
                case "MYSQL": return "Server={3};Port={5};Database={4};Uid={1};Pwd={2};";
                default: return "Provider={0};Data Source={3};Initial Catalog={4};User Id={1};Password={2};";
            }
        }

        public static string GetProviderName(string dbType = null)
        {
            return (dbType ?? cDB_TYPE) == "MS" ? "SQLOLEDB" : "";
        }

        /// <summary>Index of a database type in the database type lists: PG, MS, ORA, MYSQL.</summary>
        public static int GetDBIndex(string dbType)
        {
            return Math.Max(0, Array.IndexOf(new[] { "PG", "MS", "ORA", "MYSQL" }, dbType));
        }

        /// <summary>Val of a t_sysparam row by name through localDM; null when there is none.</summary>
        public static string GetParamStr(string name, bool showError = true)
        {
            try
            {
                return localDM.GetParamStr(name);
            }
            catch (Exception ex)
            {
                if (showError)
                    Err.ShowError(Properties.CommonResource.cError, ex.Message);
                return null;
            }
        }

        public static string GetParamStrV2(string name, string defaultValue)
        {
            return GetParamStr(name, false) ?? defaultValue;
        }

        /// <summary>Compares dotted versions part by part: negative when a is older than b.</summary>
        public static int CompareVersion(string a, string b)
        {
            string[] pa = (a ?? "").Split('.'), pb = (b ?? "").Split('.');
            for (int i = 0; i < Math.Max(pa.Length, pb.Length); i++)
            {
                int x, y;
                int.TryParse(i < pa.Length ? pa[i] : "0", out x);
                int.TryParse(i < pb.Length ? pb[i] : "0", out y);
                if (x != y)
                    return x.CompareTo(y);
            }
            return 0;
        }

        public static int CompareVersionDB(string version)
        {
            return CompareVersion(DB_VERS, version);
        }

        public static string GetBaseDTime()
        {
            return cDB_TYPE == "MS" ? "yyyy-MM-dd HH:mm:ss" : cDTime;
        }

        /// <summary>Writes a d_log row through localDM.</summary>
        public static void ToDbLog(DbLogMessageType type, int value, string mes)
        {
            if (localDM != null)
                ToDbLog(localDM.DBCon, type, value, mes, -1, -1);
        }

        public static void ToDbLog(IDbConnection con, DbLogMessageType type, int value, string mes, int session, int port)
        {
            IDbCommand cmd = con.CreateCommand();
            cmd.CommandText = "insert into d_log (dt, idtypemes, val, mes, idapp, idsession, idports) values (" + SqlNow() + ", "
                + (int)type + ", " + value + ", @mes, " + (int)CurrentAppName + ", " + session + ", " + port + ")";
            if (cDB_TYPE == "ORA")
                cmd.CommandText = cmd.CommandText.Replace("@mes", ":mes");
            IDbDataParameter p = cmd.CreateParameter();
            p.ParameterName = cDB_TYPE == "ORA" ? "mes" : "@mes";
            p.Value = mes ?? "";
            cmd.Parameters.Add(p);
            cmd.ExecuteNonQuery();
        }

        /// <summary>After a login: the program updates itself when the update server offers a new version.</summary>
        public static void CriticalUpdate()
        {
            if (!isService)
                Updater.Check();
        }
        #endregion

        #region Config and language
        /// <summary>Full path of a config file (the program's own when null): beside the program, or in the user profile when MultiUser.</summary>
        public static string GetConfPath(string fileName)
        {
            string dir = GlobalConfig.Instance.MultiUser ? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) : AppDomain.CurrentDomain.BaseDirectory;
            return Path.Combine(dir, (fileName ?? cConfFileName).TrimStart('\\', '/'));
        }

        /// <summary>A field or property of the program's Config by name, or the default where it has none or it is null.</summary>
        public static object GetConfigValue(string name, object defaultValue)
        {
            try
            {
                Type config = typeof(MainVar).Assembly.GetType("ARM.Config");
                object instance = config.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static).GetValue(null, null);
                FieldInfo field = config.GetField(name);
                if (field != null)
                    return field.GetValue(instance) ?? defaultValue;
                PropertyInfo prop = config.GetProperty(name);
                if (prop != null)
                    return prop.GetValue(instance, null) ?? defaultValue;
            }
            catch { }
            return defaultValue;
        }

        public static void SetLanguage(ILanguageTemplate language)
        {
            CultureInfo culture = new CultureInfo(language.Culture);
            Thread.CurrentThread.CurrentUICulture = culture;
            Properties.CommonResource.Culture = culture;
        }

        public static void SetLanguage(string isoCode)
        {
            SetLanguage(Languages.List.Find(l => l.ISOCode == isoCode) ?? Languages.List.Find(l => l.ISOCode == "en"));
        }

        /// <summary>The text of the language with this ISO code: uk (also ua), en, else ru.</summary>
        public static string ToLang(string lang, string uk, string en, string ru)
        {
            switch (lang)
            {
                case "uk":
                case "ua": return uk;
                case "en": return en;
                default: return ru;
            }
        }

        public static bool FindInList(string list, string item)
        {
            return Array.IndexOf((list ?? "").Split(','), item) >= 0;
        }
        #endregion

        #region Date and SQL literals
        public static string StrToDateFormat(string date)
        {
            return FieldNameToDateFormat("'" + date + "'");
        }

        /// <summary>SQL that reads a text expression in dd.MM.yyyy as a date.</summary>
        public static string FieldNameToDateFormat(string field)
        {
            switch (cDB_TYPE)
            {
                case "MS": return "convert(datetime," + field + ",104)";
                case "MYSQL": return "str_to_date(" + field + ",'%d.%m.%Y')";
                default: return "to_date(" + field + ",'DD.MM.YYYY')";
            }
        }

        public static string StrToDateTimeFormat(string dateTime)
        {
            switch (cDB_TYPE)
            {
                case "ORA": return "to_date('" + dateTime + "','DD.MM.YYYY HH24:MI:SS')";
                case "MS": return "convert(datetime,'" + dateTime + "',104)";
                case "MYSQL": return "str_to_date('" + dateTime + "','%d.%m.%Y %H:%i:%s')";
                default: return "to_timestamp('" + dateTime + "','DD.MM.YYYY HH24:MI:SS')";
            }
        }

        /// <summary>A timestamp without time zone on PostgreSQL; the plain date-time elsewhere.</summary>
        public static string StrToDateTimeFormatNoZone(string dateTime)
        {
            return cDB_TYPE == "PG" ? StrToDateTimeFormat(dateTime) + "::timestamp" : StrToDateTimeFormat(dateTime);
        }

        public static string DateToDateFormat(DateTime dt)
        {
            return StrToDateFormat(dt.ToString(cDT, CultureInfo.InvariantCulture));
        }

        public static string DateToDateTimeFormat(DateTime dt)
        {
            return StrToDateTimeFormat(dt.ToString(cDTime, CultureInfo.InvariantCulture));
        }

        public static string DateToDateTimeFormat(DateTime dt, string dbType)
        {
            string current = cDB_TYPE;
            cDB_TYPE = dbType;
            try { return DateToDateTimeFormat(dt); }
            finally { cDB_TYPE = current; }
        }

        public static string DateToDateTimeFormatNoZone(DateTime dt)
        {
            return StrToDateTimeFormatNoZone(dt.ToString(cDTime, CultureInfo.InvariantCulture));
        }

        public static string DateToDateTimeFormatMiSec(DateTime dt)
        {
            string s = dt.ToString(cDTimeMiSec, CultureInfo.InvariantCulture);
            switch (cDB_TYPE)
            {
                case "ORA": return "to_timestamp('" + s + "','DD.MM.YYYY HH24:MI:SS.FF3')";
                case "MS": return "convert(datetime,'" + s + "',104)";
                case "MYSQL": return "str_to_date('" + s + "','%d.%m.%Y %H:%i:%s.%f')";
                default: return "to_timestamp('" + s + "','DD.MM.YYYY HH24:MI:SS.MS')";
            }
        }

        /// <summary>SQL text of a date column as dd.MM.yyyy.</summary>
        public static string DbDateToDbDateStr(string field)
        {
            return cDB_TYPE == "MS" ? "convert(varchar(10), " + field + ", 104)" : "to_char(" + field + ",'DD.MM.YYYY')";
        }

        /// <summary>SQL text of the time of a date column as HH:mm:ss.</summary>
        public static string DbDateToDbTimeStr(string field)
        {
            return cDB_TYPE == "MS" ? "convert(varchar(8), " + field + ", 108)" : "to_char(" + field + ",'HH24:MI:SS')";
        }

        public static string SqlAddDays(string field, int days)
        {
            switch (cDB_TYPE)
            {
                case "MS": return "dateadd(day, " + days + ", " + field + ")";
                case "ORA": return "(" + field + " + " + days + ")";
                default: return "(" + field + " + interval '" + days + " day')";
            }
        }

        public static string SqlNow()
        {
            switch (cDB_TYPE)
            {
                case "ORA": return "sysdate";
                case "MS": return "getdate()";
                default: return "now()";
            }
        }

        public static string SqlNowWithoutTimeZone()
        {
            return cDB_TYPE == "PG" ? "localtimestamp" : SqlNow();
        }

        /// <summary>The statement that runs a stored procedure of the suite with its argument list.</summary>
        public static string MakeExecSQL(string procName, string args)
        {
            switch (cDB_TYPE)
            {
                case "ORA": return "begin " + procName + "(" + args + "); end;";
                case "MS": return "exec " + FuncPrefix + procName + " " + args;
                default: return "select " + procName + "(" + args + ")";
            }
        }

        /// <summary>The select that returns the value of a function of the suite.</summary>
        public static string MakeFuncSQL(string funcName, string args)
        {
            return "select " + FuncPrefix + funcName + "(" + args + ")" + OraDual;
        }

        /// <summary>Prefix of the suite's database functions.</summary>
        public static string FuncPrefix
        {
            get { return cDB_TYPE == "MS" ? "dbo." : ""; }
        }

        public static string GetDbPrefix()
        {
            return FuncPrefix;
        }

        /// <summary>The string concatenation operator.</summary>
        public static string DbPlus
        {
            get { return cDB_TYPE == "MS" ? "+" : "||"; }
        }

        /// <summary>An Oracle script block around several statements; empty elsewhere.</summary>
        public static string OraBegin
        {
            get { return cDB_TYPE == "ORA" ? "begin " : ""; }
        }

        public static string OraEnd
        {
            get { return cDB_TYPE == "ORA" ? "; end;" : ""; }
        }

        /// <summary>The FROM of a select with no table.</summary>
        public static string OraDual
        {
            get { return cDB_TYPE == "ORA" ? " from dual" : ""; }
        }

        /// <summary>A number written with a decimal point, as SQL reads it.</summary>
        public static string ToDot(string value)
        {
            return value.Replace(',', '.');
        }
        #endregion
    }
}
