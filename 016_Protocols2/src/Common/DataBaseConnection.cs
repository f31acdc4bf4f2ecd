/*
 * Provides static helpers that keep one process-wide database connection and run SQL text on it.
 * They read meter data (half-hour graphs, autoread counters, multimeter readings, event journals)
 * and update port, platform and USPD records. Every query passes through SQLQuery, which
 * serialises calls with a lock on its type and opens the shared DBToolKit.sqlConn when it is null,
 * closed or broken. It buffers result readers in memory and, after certain connection errors,
 * reconnects and repeats the query until more than 15 consecutive reconnects have occurred.
 * DBToolKit.strCon must be set and the connection opened (Open, Connect or AutoConnectToBase)
 * before any query. Seven-character ioa strings are split into a four-character ASDU, a
 * two-character NP and a one-character direction, which GetNextData uses to find the meter and
 * pick the data for each UserClass.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net;
using ARM;
using Protocols2;
using Protocols2.IEC10x;

namespace Common
{
	#region Коннект к базе данных
	/// <summary>
	/// The byte-stream members of Connection do nothing here; Open and Close only route the
	/// instance's connection string to the shared static DBToolKit state, and every other helper
	/// except GetDictionary is static.
	/// </summary>
	public class DataBaseConnection : Connection
	{
		/// <summary>
		/// Copied into the static DBToolKit.strCon on Open, so the instance opened last sets the
		/// string used for any later new connection in the whole process.
		/// </summary>
		public string connectString;
        /// <summary>
        /// Static and shared by all instances; GetSql filters the sqlqry table by this value, so
        /// changing it changes which stored query text is returned.
        /// </summary>
        public static string baseType = "PG"; //MS, ORA, PG

        public DataBaseConnection(string conectionString)
        {
            connectString = conectionString;
        }

        /// <summary>
        /// OpenConnection(null) reuses sqlConn when it is already open, so a second Open with a
        /// different string keeps the existing live connection; a failed open throws instead of
        /// returning an error code.
        /// </summary>
        public override ecErrors Open()
        {
            DBToolKit.strCon = connectString;
            DBToolKit.sqlConn = DBToolKit.OpenConnection(null);
            return ecErrors.NO_ERRORS;
        }

        /// <summary>
        /// CloseConnection only closes connections that differ from sqlConn, so passing sqlConn
        /// itself leaves the shared connection open; the result is NO_ERRORS either way.
        /// </summary>
        public override ecErrors Close()
        {
            DBToolKit.CloseConnection(DBToolKit.sqlConn);
            return ecErrors.NO_ERRORS;
        }

        /// <summary>
        /// Write, Read, ReadAvailable and CheckAvailable all report zero bytes and never touch the
        /// buffer.
        /// </summary>
        public override int Write(byte[] data, int offset, int size)
        {
            return 0;
        }

        public override int Read(byte[] data, int offset, int size)
        {
            return 0;
        }

        public override int ReadAvailable(byte[] data, int offset, int size)
        {
            return 0;
        }

        public override int CheckAvailable()
        {
            return 0;
        }

        #region Методы для работы с базой
        /// <summary>
        /// {0} is filled by string.Format with an integer port id, so the id lands in the SQL as a
        /// bare number.
        /// </summary>
        private const string sqlSelectPort_Period_Offset = "SELECT period FROM t_Ports WHERE idPorts = {0}";
        private const string sqlGetPortName = " Select NamePorts from t_Ports where idPorts = {0}";
	    /// <summary>Обновление времени LastConn в базе</summary>
        private const string sqlUpdatePORT = " UPDATE t_Ports SET LastConn = {0} WHERE idports = {1}";

	    /// <summary>Построение запроса для таблицы t_Ports и t_systemUSPD</summary>
	    /// <remarks> {0} - критерий выборки портов</remarks>
        private const string sqlSelectPortsAndUspds = "select min(p.timeOffset) as offset, p.nameports, min(p.idports) as idports, p.rsport, min(p.lastConn) as lastConn, min(p.period) as period, p.idtypeport, min(p.repeatcnt) as repeat from t_ports p, t_systemUSPD u  where p.idports = u.idports and p.active = 1 {0} group by p.rsport, p.idtypeport, p.nameports";

        public override string ToString()
		{
			return "З'єднання з базою даних";
		}

		/// <summary>
		/// Sleeps for timeout milliseconds before trying. The connection string comes from the
		/// MainVar template and Config credentials and is stored both in MainVar.ConStr and
		/// DBToolKit.strCon. Any exception yields false, leaving the previous connection state as
		/// it was.
		/// </summary>
		public static bool AutoConnectToBase(string minVers, ref string base_vers, int timeout)
		{
			System.Threading.Thread.Sleep(timeout);
			try
			{
				// Template placeholders are filled in this order: provider name, user name,
				// password, server, database.
				MainVar.ConStr = string.Format(MainVar.GetConStr(null), MainVar.GetProviderName(null), Config.Instance.UserName, Config.Instance.Password, Config.Instance.Server, Config.Instance.DataBase);
				DBToolKit.strCon = MainVar.ConStr;
				DBToolKit.sqlConn = DBToolKit.OpenConnection(null);
				return true;
			}
			catch (Exception)
			{ }
			return false;
		}

		/// <summary>
		/// Same steps as Open, but static, and it reports failure as false instead of letting the
		/// exception escape.
		/// </summary>
		public static bool Connect(string str)
		{
			try
			{
				DBToolKit.strCon = str;
				DBToolKit.sqlConn = DBToolKit.OpenConnection(null);
				return true;
			}
			catch
			{ }
			return false;
		}
		#endregion

		#region Выполнение запросов при работе с базой
		/// <summary>Экранирование строкового значения для вставки в SQL</summary>
		private static string EscapeSql(string value)
		{
			// Doubles each single quote so the value can sit inside a quoted SQL literal, for
			// example ab'c becomes ab''c; null stays null and then concatenates as empty text.
			return value == null ? null : value.Replace("'", "''");
		}

		/// <summary>
		/// Thin wrapper on the shared connection; ADO.NET ExecuteScalar gives null when no row
		/// comes back and DBNull when the first column is null, so callers that call ToString on
		/// the result throw when no row matches.
		/// </summary>
		public static object SelectScalar(string sql)
		{
			return SQLQuery.SelectScalar(sql, DBToolKit.sqlConn);
		}
		public static void ExecNonQuery(string sql)
		{
			SQLQuery.ExecNonQuery(DBToolKit.sqlConn, sql);
		}
		/// <summary>
		/// Runs each statement in order on the shared connection; see SQLQuery.ExecNonQuery for how
		/// a retry re-runs the whole array.
		/// </summary>
		public static void ExecNonQuery(params string[] sqls)
		{
			SQLQuery.ExecNonQuery(DBToolKit.sqlConn, sqls);
		}
		/// <summary>
		/// The returned reader is already detached from the connection, because SQLQuery.Select
		/// buffers all rows into a DataTable first.
		/// </summary>
		public static IDataReader Select(string sql)
		{
			return SQLQuery.Select(sql, DBToolKit.sqlConn);
		}
		public static DataTable SelectTable(string sql)
		{
			// Copies the in-memory reader from SQLQuery.Select into a fresh DataTable, so callers
			// get indexed Rows access.
			DataTable dt = new DataTable();
			dt.Load(SQLQuery.Select(sql, DBToolKit.sqlConn));
			return dt;
		}

        public static string GetSql(int sqlId)
        {
            // Picks the stored query text for the given id and the current baseType; a missing row
            // makes ToString throw a NullReferenceException.
            return SelectScalar("select sql_str from sqlqry where sql_id = " + sqlId + " and sql_type = '" + EscapeSql(baseType) + "'").ToString();
        }

        public static object GetPortPeriodById(int portId)
        {
            return SelectScalar(string.Format(sqlSelectPort_Period_Offset, portId));
        }

        public static object GetPlatformPeriodByAsdu(string asdu)
        {
            // Reaches the platform through the USPD that owns the ASDU; returns the raw scalar,
            // which is null when nothing matches.
            return SelectScalar("select period from t_platform p, t_systemuspd u where u.iduspd=p.iduspd and u.asdu = '" + EscapeSql(asdu) + "'");
        }

        public static void SetPortLastConn(int portId, DateTime dt)
        {
            ExecNonQuery(string.Format(sqlUpdatePORT, MainVar.DateToDateTimeFormat(dt), portId));
        }

        public static void SetPlatformLastConn(string asdu, DateTime dt)
        {
            // Two steps: find the platform id through the USPD with this ASDU, then update its
            // lastConn; int.Parse throws if no platform matches, and the update is then skipped.
            int platformId = int.Parse(SelectScalar("select idplatform from t_platform p, t_systemuspd u where p.iduspd = u.iduspd and u.asdu = '" + EscapeSql(asdu) + "'").ToString());
            ExecNonQuery("update t_platform set lastConn = " + MainVar.DateToDateTimeFormat(dt) + "where idplatform = " + platformId);
        }

        /// <summary>Возвращает текстовое описание порта (Имя+id)</summary>
        public static string GetPortName(int port_id)
        {
            // Null from the query concatenates as empty text, so an unknown port 5 yields "
            // (id=5)"; a name Port A gives "Port A (id=5)".
            return (SelectScalar(string.Format(sqlGetPortName, port_id)) + " (id=" + port_id + ")");
        }
		
        /// <summary>Получение параметров из базы</summary>
        public static IDataReader GetPortsAndUspds(bool onUspd)
        {
            // true selects ports bound to a USPD (iduspd set), false selects ports without one.
            string condition = onUspd ? " AND (p.iduspd is not null) " : " AND (p.iduspd is null) ";
            return Select(string.Format(sqlSelectPortsAndUspds, condition));
        }

        private static List<int> GetDrs(UserClass uc)
        {
            // Maps a user class to the direction digits used as the last ioa character: class 6
            // gives {1}, class 5 gives {0}, class 4 gives {1}, and every other class gives {1, 2,
            // 3, 4}.
            List<int> energyDirs = new List<int>();
            if (uc == UserClass.UserClass6)
                energyDirs.Add(1);
            else if (uc == UserClass.UserClass5)
                energyDirs.Add(0);
            else if (uc == UserClass.UserClass4)
                energyDirs.Add(1);
            else
                energyDirs.AddRange(new int[] { 1, 2, 3, 4 });
            return energyDirs;
        }

        /// <summary>Возвращает ioa для заданного класса ассинхронных событий</summary>
        /// <param name="uc">Класс</param>
        /// <param name="asdu"></param>
        /// <param name="ioa"></param>
        public static GetIoaListMethodObject[] GetIoaList(UserClass uc, string asdu, string ioa)
        {
            // Two paths: with an ioa given, the directions are appended to it and no query runs;
            // without one, every meter NP is combined with the station ASDU and each direction.
            List<GetIoaListMethodObject> ioaList = new List<GetIoaListMethodObject>();
            List<int> drs = GetDrs(uc);
            if (!string.IsNullOrEmpty(ioa))
            {
                // Pads to seven characters, e.g. "12345" becomes "0012345"; its last character is
                // '5', not '0', so that single ioa is returned unchanged.
                ioa = ioa.PadLeft(7, '0');
                if (ioa[6] != '0')//уже указано направление энергии
                    return new GetIoaListMethodObject[] { new GetIoaListMethodObject() { ioa = ioa } };
                // Drops the direction digit and appends each direction from GetDrs; for "1234560"
                // and class 1 this yields "1234561" through "1234564".
                string ioa1 = ioa.Remove(6, 1);
                foreach (int dr in drs)
                {
                    ioaList.Add(new GetIoaListMethodObject { ioa = ioa1 + dr.ToString() });
                }
                return ioaList.ToArray();
            }

				// The group by collapses duplicate np/val/idfiders combinations; only val, np and
				// idfiders are read afterwards.
				IDataReader dataReader = Select(@"
select min(s.idschet), s.idfiders, np, p.val
from t_sysparam p,
     t_schet s
where p.paramname = 'EC_ASDU'
  and np <> ''
group by np, p.val, s.idfiders
order by np
");
				if (dataReader != null)
					while (dataReader.Read())
						foreach (int dr in drs)
						{
							// Each row yields one entry per direction, so the result holds rows
							// times directions entries in np order; idfiders is set only on this
							// path.
							ioaList.Add(new GetIoaListMethodObject
							{
								ioa = dataReader["val"] + dataReader["np"].ToString() + dr,
								idfiders = int.Parse(dataReader["idfiders"].ToString())
							});
						}
            return ioaList.ToArray();
        }

        /// <summary>Возвращает все порты по заданным типам порта</summary>
        public static ArrayList GetPorts(string portModes)
        {
            // portModes is inserted verbatim into the IN list, so it must already be SQL text such
            // as "1,2". A failed query is swallowed and gives an empty list; each row becomes a
            // Hashtable keyed by lower-case column name, and duplicate column names would make
            // Hashtable.Add throw.
            ArrayList list = new ArrayList();

            string sqlPort = "select * from t_ports where active = 1 and portmode in (" + portModes + ")";
            IDataReader ids = null;
            try { ids = Select(sqlPort); }
            catch { }

            while (ids != null && ids.Read())
            {
                Hashtable newRow = new Hashtable();
                for (int j = 0; j < ids.FieldCount; j++)
                {
                    newRow.Add(ids.GetName(j).ToLower(), ids[j]);
                }
                list.Add(newRow);
            }
            if (ids != null)
            {
                ids.Close();
            }
            return list;
        }

        public static bool NextData(string ioa, object value, int valueIndx, UserClass uc, DateTime dt, ASDU dataUnit)
        {
            // After padding, e.g. "1234011" splits into ASDU "1234", NP "01" and direction "1".
            ioa = ioa.PadLeft(7, '0');
            string asdu = ioa.Substring(0, 4), np = ioa.Substring(4, 2), dr = ioa.Substring(6, 1);
            return NextData(asdu, np, dr, value, valueIndx, uc, dt, dataUnit);
        }

        public static bool NextData(string asdu, string np, string dr, object value, int valueIndx, UserClass uc, DateTime dt, ASDU dataUnit)
        {
            // A null value is rejected before any database work.
            if (value == null)
                return false;
            // Only class 8 with NP "01" has an effect: the value becomes the polling period of the
            // GPRS ports, and true is returned only if that update succeeded; every other case
            // returns false.
            if (uc == UserClass.UserClass8 && np == "01")
            {
                if (UpdateGprsPort(value))//обновить период опроса для GPRS по питанию датчика
                {
                    return true;
                }
            }
            return false;
        }

        public static object[][] GetNextData(string asdu, GetIoaListMethodObject ioa_obj, UserClass uc, ref DateTime[] dt)
        {
            string ioa = ioa_obj.ioa;
            // The ASDU is taken from the ioa string itself rather than the asdu argument; an ioa
            // shorter than seven characters makes Substring throw.
            string _asdu = ioa.Substring(0, 4), np = ioa.Substring(4, 2), dr = ioa.Substring(6, 1);
            return GetNextData(_asdu, np, dr, uc, ref dt);
        }

		public static object[][] GetNextData(string asdu, string np, string dr, UserClass uc, ref DateTime[] dt)
        {
            // -1 means no meter matched; only class 0 continues past this check, and it then
            // reaches the default branch and returns null too.
            int IDSchet = GetMetterId(asdu, np);
            if (IDSchet == -1 && uc != UserClass.UserClass0)
                return null;
            switch (uc)
            {
				// dt[0] is both input and output: GetLast30Gr writes the time of the value found.
				// The value is paired with the constant byte 108 as the second element.
				case UserClass.UserClass1:
					object[][] ret = new object[1][];
					ret[0] = new object[2];
					ret[0][0] = GetLast30Gr(IDSchet, dr, ref dt[0]);
					ret[0][1] = (byte)108;
					return ret;
                case UserClass.UserClass2:
                    object[][] ret2 = new object[1][];
                    // Today's date is forced as the request time; a negative result means no
                    // autoread row at or after today, so the whole answer becomes null.
                    dt[0] = DateTime.Now.Date;
                    double last = GetDayBegin(IDSchet, dr, DateTime.Now.Date, ref dt[0], 1);
                    if (last < 0)
                        ret2 = null;
                    else
                    {
                        ret2[0] = new object[1];
                        ret2[0][0] = last;
                    }
                    return ret2;
                case UserClass.UserClass3:
                    object[][] ret3 = new object[1][];
                    // GetGr may return null when the day has no graph rows, leaving ret3[0] null
                    // inside a non-null array.
                    ret3[0] = GetGr(IDSchet, dr, ref dt[0]);
                    return ret3;
                case UserClass.UserClass4:
					// Class 4 and class 9 can replace the dt array with one of a different length,
					// so callers must re-read dt after this call.
					return GetLastMultim(IDSchet, dr, ref dt);
                case UserClass.UserClass6:
                    object[][] ret6 = new object[1][];
                    ret6[0] = new object[1];
                    // Class 6 needs no database: it returns the current time as both value and
                    // timestamp.
                    dt[0] = DateTime.Now;
                    ret6[0][0] = DateTime.Now;
                    return ret6;
                case UserClass.UserClass5:
                    object[][] ret5 = new object[1][];
                    // Event journal of the meter for the day of dt[0], or for all days when dt[0]
                    // is MinValue.
                    ret5[0] = GetJurnal(IDSchet, dt[0]);
                    return ret5;
                case UserClass.UserClass7:
                    object[][] ret7 = new object[1][];
                    ret7[0] = new object[5];
                    // tmpDt keeps the requested day fixed while each GetDayBegin call overwrites
                    // dt[0] with the record time it found.
                    DateTime tmpDt = new DateTime(dt[0].Ticks);
                    for (int i = 1; i < 6; i++)
                    {
                        // Zones 1 to 5 fill slots 0 to 4; zone 5 returns 0 from GetDayBegin
                        // without a query.
                        double val = GetDayBegin(IDSchet, dr, tmpDt, ref dt[0], i);
                        if (val < 0)
                        {
                            // A missing zone 1 record voids the whole answer (null); missing later
                            // zones are reported as 0.
                            if (i > 1)
                                val = 0;
                            else
                            {
                                ret7 = null;
                                break;
						    }
                        }
                        ret7[0][i-1] = val;
					}
					return ret7;
				case UserClass.UserClass9:
					return GetGrPokaz(IDSchet, dr, ref dt);
                default:
                    return null;
            }
        }

		public static bool GetPowerFromAutoread(int idfider, int dr, object[][] result, DateTime[] dt)
		{
			bool ret = false;
			// Takes the two newest autoread rows for the feeder and direction, with zn1 scaled by
			// the feeder coefficient function named with MainVar.FuncPrefix.
			DataTable dataTable = SelectTable(string.Format(@"select dt, zn1*{2}fGetFiderKoef(idfiders, dt) as val, fgetdirectionname(dr) as dname from d_autoread where zn1 is not null and idfiders = {0} and dr = {1} and rcode is not null order by dt desc limit 2", idfider, dr, MainVar.FuncPrefix));
			if (dataTable != null && dataTable.Rows.Count > 1)
			{
				double val0 = (double)dataTable.Rows[0]["val"], val1 = (double)dataTable.Rows[1]["val"];
				DateTime dt0 = (DateTime)dataTable.Rows[0]["dt"], dt1 = (DateTime)dataTable.Rows[1]["dt"];
				// Power is the counter difference per hour: values 1500 and 1000 taken 30 minutes
				// apart give 500*60/30 = 1000. result[0] must have at least two slots; fewer than
				// two rows leaves result and dt untouched and returns false.
				double ret0 = ((val0 - val1)*60/(dt0-dt1).TotalMinutes);
				result[0][0]=ret0;
				result[0][1]=(byte)0;
				dt[0]=dt0;
				ret = true;
			}
			return ret;
		}

		public static bool GetPowerFromAutoread_(int idfider, int datatype, object[][] result, DateTime[] dt)
		{
			// Data type 1014 uses directions 1 and 2; any other value uses directions 3 and 4.
			int[] drs = datatype == 1014 ? new int[] { 1, 2 } :
				new int[] { 3,4 };
			bool ret = false;
			DataTable dataTable = SelectTable(string.Format(@"select dt, zn1*{2}fGetFiderKoef(idfiders, dt) as val, fgetdirectionname(dr) as dname from d_autoread where zn1 is not null and idfiders = {0} and dr = {1} and rcode is not null order by dt desc limit 2", idfider, drs[0], MainVar.FuncPrefix));
			if (dataTable != null && dataTable.Rows.Count > 1)
			{
				double val0 = (double)dataTable.Rows[0]["val"], val1 = (double)dataTable.Rows[1]["val"];
				DateTime dt0 = (DateTime)dataTable.Rows[0]["dt"], dt1 = (DateTime)dataTable.Rows[1]["dt"];
				double ret0 = ((val0 - val1) * 60 / (dt0 - dt1).TotalMinutes);
				result[0][0] = ret0;
				result[0][1] = (byte)0;
				dt[0] = dt0;
				ret = true;
			}
			// The second direction is read only when the first one produced a value, and it is
			// subtracted from it: 1000 minus 200 gives 800. If the second direction has under two
			// rows, the first result stays as it is.
			if (ret)
			{
				dataTable = SelectTable(string.Format(@"select dt, zn1*{2}fGetFiderKoef(idfiders, dt) as val, fgetdirectionname(dr) as dname from d_autoread where zn1 is not null and idfiders = {0} and dr = {1} and rcode is not null order by dt desc limit 2", idfider, drs[1], MainVar.FuncPrefix));
				if (dataTable != null && dataTable.Rows.Count > 1)
				{
					double val0 = (double)dataTable.Rows[0]["val"],
						val1 = (double)dataTable.Rows[1]["val"];
					DateTime dt0 = (DateTime)dataTable.Rows[0]["dt"],
						dt1 = (DateTime)dataTable.Rows[1]["dt"];
					double ret0 = ((val0 - val1) * 60 / (dt0 - dt1).TotalMinutes);
					result[0][0] = (double)(result[0][0]) - ret0;
					// When both directions have data, dt[0] ends up as the second direction's
					// newest time.
					dt[0] = dt0;
				}
			}
			return ret;
		}

        /// <summary>
        /// Instance method, unlike the rest. The first column becomes the key and the second the
        /// value, so the query needs at least two columns; a repeated key makes Dictionary.Add
        /// throw.
        /// </summary>
        public Dictionary<string, string> GetDictionary(string sql)
        {
            Dictionary<string, string> list = new Dictionary<string, string>();

            IDataReader idr = Select(sql);
            if (idr != null)
            {
                while (idr.Read())
                {
                    list.Add(idr[0].ToString(), idr[1].ToString());
                }
                idr.Close();
            }
            return list;
        }

        public static bool UpdateGprsPort(object val)
        {
            try
            {
                // Every port with idtypeport 4 gets the same period.
                string sql = "update t_ports set period = {0} where idtypeport = 4 ";
                // Invariant culture on both conversion and output keeps a dot as decimal
                // separator, e.g. 2.5 is written as 2.5; a value that does not convert returns
                // false with no update.
                decimal period = Convert.ToDecimal(val, CultureInfo.InvariantCulture);
                ExecNonQuery(string.Format(sql, period.ToString(CultureInfo.InvariantCulture)));
				return true;
			}
            catch 
			{ }
			return false;
		}

		public static int CleanData()
		{
			try
			{
				int ret = 0;
				// DATABASE_DEEP is a day count; a missing parameter makes ToString throw, which
				// ends in -1.
				string deep = SelectScalar("select val from t_sysparam where paramname = 'DATABASE_DEEP'").ToString();
				// An empty or zero depth disables cleaning and returns 0 with nothing deleted.
				if (deep == "" || deep == "0")
					return 0;

				// The cutoff is midnight today minus the depth, e.g. depth 90 removes rows older
				// than midnight 90 days ago; double.Parse uses the current culture.
				DateTime dt = DateTime.Today.AddDays(-double.Parse(deep));

				ExecNonQuery("delete from d_gr where dt < '" + dt.ToString("yyyy-MM-dd HH:mm:ss") + "';");
				// The counter counts completed deletes, so a full run returns 5; a failure part
				// way returns -1 while earlier deletions stay done.
				ret++;

				ExecNonQuery("delete from d_quality where dt < '" + dt.ToString("yyyy-MM-dd HH:mm:ss") + "';");
				ret++;

				ExecNonQuery("delete from d_autoread where dt < '" + dt.ToString("yyyy-MM-dd HH:mm:ss") + "';");
				ret++;

				ExecNonQuery("delete from d_jurnal where dt < '" + dt.ToString("yyyy-MM-dd HH:mm:ss") + "';");
				ret++;

				ExecNonQuery("delete from d_log where dt < '" + dt.ToString("yyyy-MM-dd HH:mm:ss") + "';");
				ret++;

				return ret;
			}
			catch
			{ }
			return -1;
		}
		public static DateTime GetLogDeep()
		{
			DateTime dt = DateTime.Today;
			// 30 days is the fallback used when the parameter is missing, empty, zero or not a
			// number, because every failure is swallowed.
			int deep = 30;
			
			try
			{
				string deep_ = SelectScalar("select val from t_sysparam where paramname = 'REPLICATOR_LOGS_DEEP'").ToString();
				if (deep_ != "" && deep_ != "0")
					deep = int.Parse(deep_);
			}
			catch { }
				

			// The result is a date at midnight, e.g. a depth of 7 gives today minus 7 days.
			return dt.AddDays(-deep);
		}

		/// <summary>
		/// Returns a counter reading for the given zone column ×1000, or -1000 when no autoread row
		/// exists (the -1 default is also scaled). Callers only test for a negative value.
		/// </summary>
		public static double GetDayBegin(int sId, string direction, DateTime requestDate, ref DateTime recordTime, int zone)
		{
			// Zone 5 is answered with 0 without any query.
			if (zone == 5)
				return 0;

			double ret = -1;
			string zoneField = "zn" + zone;
			// A non-numeric direction throws FormatException before any query.
			int dirValue = int.Parse(direction, NumberStyles.Integer, CultureInfo.InvariantCulture);

			string order = "asc";
			// MaxValue asks for the newest record: the search starts from a fixed early sentinel
			// date in descending order, and recordTime later takes the found row's time.
			if (requestDate == DateTime.MaxValue)
			{
				order = "desc";
				recordTime = new DateTime(2000, 1, 1);
			}
			else
				recordTime = new DateTime(requestDate.Ticks);
			
			string getStart = "select " + zoneField + ", dt from t_schet s, t_fiders f, d_autoread a where idSchet = " + sId+
			                  " and dt >= '{0}' " +
			                  " and dr = " + dirValue + " and s.idfiders = f.idfiders and f.idfiders = a.idfiders " +
			                  "order by dt " + order;
			// Sums half-hour d_gr values strictly between the requested time and the found
			// autoread time; used only for zone 1.
			string getSumm = "select sum(val) as sumVal from t_schet s, t_fiders f, d_gr g where idSchet = " + sId +
			                  " and dt > '{0}' and dt < '{1}' " +
			                  " and dr = " + dirValue + " and s.idfiders = f.idfiders and f.idfiders = g.idfiders ";

			IDataReader idr = Select(string.Format(getStart, recordTime.ToString("yyyy-MM-dd HH:mm:ss")));
			if (idr != null && idr.Read())
			{
				// A null zone value counts as 0; the column is cast straight to double, so the
				// database type must map to double.
				ret = idr[zoneField] is DBNull ? 0 : (double)idr[zoneField];
				DateTime dt = (DateTime) idr["dt"];
				idr.Close();

				// For the newest-record request the found time replaces the sentinel, so the
				// correction below never runs.
				if (recordTime == new DateTime(2000, 1, 1))
					recordTime = dt;

				// If the first reading falls after the requested time, zone 1 is moved back by
				// subtracting the consumption in between; other zones get 0. Example: request
				// 00:00, reading 100.5 at 02:00, graph sum 0.5, giving 100 and a result of 100000.
				if (dt != recordTime)
				{
					if (zoneField != "zn1")
						ret = 0;
					else
					{
						idr = Select(string.Format(getSumm, recordTime.ToString("yyyy-MM-dd HH:mm:ss"),
							dt.ToString("yyyy-MM-dd HH:mm:ss")));
						if (idr != null)
						{
							if (idr.Read() && !(idr["sumVal"] is DBNull))
								ret -= (double) idr["sumVal"];
							idr.Close();
						}
					}
				}
			}
			return ret*1000;
		}

        /// <summary>Получаем ИТ 30-минутки за конкретные сутки</summary>
		/// <param name="recordTime">максимально ближайшее к заданному времени или MaxValue</param>
		public static object[][] GetLastMultim(int sId, string direction, ref DateTime[] recordTime)
        {
			// recordTime[0] picks the mode: MinValue gives the earliest row only; 00:00:01 gives
			// only the first row after that moment; any other non-midnight time gives all rows
			// after it; midnight gives all rows of that day.
			bool nextDay = recordTime[0].TimeOfDay == new TimeSpan(0, 0, 0, 1);
			string dtwhere=" ";
            if (recordTime[0] != DateTime.MinValue)
				if (recordTime[0].TimeOfDay != new TimeSpan(0))
		            dtwhere = " dt > '" + recordTime[0].ToString("yyyy-MM-dd HH:mm:ss") + "' and ";
				else
					dtwhere = " dt >= '" + recordTime[0].Date.ToString("yyyy-MM-dd HH:mm:ss") + "' and  dt <  '" + recordTime[0].Date.AddDays(1).ToString("yyyy-MM-dd HH:mm:ss") + "' and ";
			// direction is not part of this query; rows are ordered by time, oldest first.
			string sql = "select m.* from t_schet s, t_fiders f, d_multim m where idSchet = " + sId + " and " + dtwhere + "s.idfiders = f.idfiders and f.idfiders = m.idfiders order by dt asc";
			object[][] ret=null;
            IDataReader reader = Select(sql);
			var lret = new List<object[]>();
			var lrecordTime = new List<DateTime>();
			// No row leaves recordTime unchanged and returns null; otherwise recordTime is
			// replaced by one time per returned row, in the same order.
			while (reader.Read())
			{
				object[] ret2 = new object[12];

				// Twelve values in fixed order: IA, IB, IC, UA, UB, UC, PFANGA to PFANGC, PHANGB,
				// PHANGC, FREQ; a null column makes the double cast throw.
				ret2[0] = (double)reader["IA"];
				ret2[1] = (double)reader["IB"];
				ret2[2] = (double)reader["IC"];

				ret2[3] = (double)reader["UA"];
				ret2[4] = (double)reader["UB"];
				ret2[5] = (double)reader["UC"];

				ret2[6] = (double)reader["PFANGA"];
				ret2[7] = (double)reader["PFANGB"];
				ret2[8] = (double)reader["PFANGC"];

				ret2[9] = (double)reader["PHANGB"];
				ret2[10] = (double)reader["PHANGC"];

				ret2[11] = (double)reader["FREQ"];
				lret.Add(ret2);
				lrecordTime.Add((DateTime) reader["dt"]);
				if (recordTime[0] == DateTime.MinValue)
					break;
				if (nextDay)
					break;
			}
			reader.Close();
			if (lret.Count > 0)
			{
				ret = lret.ToArray();
				recordTime = lrecordTime.ToArray();
			}
			return ret;
        }

        public static object[] GetGr(int sId, string direction, ref DateTime recordTime)
        {
            object[] ret = new object[48];
            // IEC_KOEF set to "1" reads real_val instead of val; coalesce turns a missing
            // parameter into "0".
            string doKoef = SelectScalar("select coalesce( (select val from t_sysparam where paramname = 'IEC_KOEF'),'0')").ToString();
            string valCol = doKoef == "1" ? "real_val" : "val";
            int dirValue = int.Parse(direction, NumberStyles.Integer, CultureInfo.InvariantCulture);
            string sql = "select " + valCol + " as val, ind from t_schet s, t_fiders f, d_gr30 g where idSchet = " + sId + "  and dr = " + dirValue + 
                         " and dt >= '" + recordTime.Date.ToString("yyyy-MM-dd HH:mm:ss") + "'  and dt <  '" + recordTime.Date.AddDays(1).ToString("yyyy-MM-dd HH:mm:ss") + 
                         "' and s.idfiders = f.idfiders and f.idfiders = g.idfiders order by ind asc";
            IDataReader reader = Select(sql);
            bool hasValues = false;
			while (reader.Read())
            {
                // ind runs 1 to 48 and maps to slot ind-1; an ind outside that range throws
                // IndexOutOfRangeException.
                int indx = System.Convert.ToInt32(reader["ind"]);
                // A null value is stored as -1, the same marker used below for half-hours that
                // have no row.
                double val = reader["val"] is DBNull ? -1 : (double)reader["val"];
                ret[indx - 1] = val;
                hasValues = true;
            }
            reader.Close();

            // A day without any graph row gives null instead of an array of -1 values; recordTime
            // is read but never changed.
            if (!hasValues)
                return null;

            for (int i = 0; i < 48; i++)
                if (ret[i] == null)
                    ret[i] = -1d;

            return ret;
        }

		public static object[][] GetGrPokaz(int sId, string direction, ref DateTime[] recordTime)
		{
			// Dividing by 1000 undoes GetDayBegin's scaling, so a missing reading becomes -1 and
			// fails the check below. recordTime[0] changes only for the MaxValue request, and
			// GetGr then uses the new day.
			double pokaz = GetDayBegin(sId, direction, recordTime[0], ref recordTime[0], 1)/1000;
			object[] gr= GetGr(sId, direction, ref recordTime[0]);
			object[] grPokaz =new object[48];
			if (pokaz < 0 || gr == null)
				return null;

			// Slot i holds the counter before half-hour i is added; -1 slots add nothing. Example:
			// 100 with graph 0.5, -1, 0.25 gives 100, 100.5, 100.5, then 100.75 for slot 3.
			for (int i = 0; i < 48; i++)
			{
				grPokaz[i] = pokaz;
				if ((double)gr[i] != -1)
					pokaz += (double)gr[i];
			}
			// After accumulation every slot is multiplied by 10000 for the returned values.
			for (int i = 0; i < 48; i++)
				grPokaz[i] = (double)grPokaz[i]*10000;

			DateTime[] ret_recordTime = new DateTime[4];
			object[][] ret = new object[4][];
			ret[0] = new object[16];
			ret[1] = new object[16];
			ret[2] = new object[16];
			ret[3] = new object[1];
			ret[3][0] = -1d;

			// Rows 0 to 2 hold half-hours 0–15, 16–31 and 32–47; row 3 is a single -1 entry.
			for (int i = 0; i < 3; i++)
				for (int j = 0; j < 16; j++)
					ret[i][j] = grPokaz[i * 16 + j];
			// recordTime becomes four times, 0, 8, 16 and 24 hours after the day start, one for
			// each returned row.
			for (int i = 0; i < 4; i++)
				ret_recordTime[i] = recordTime[0].AddMinutes(8 * 60 * i);
			recordTime = ret_recordTime;
			return ret;
		}
       
        public static object[] GetJurnal(int sId, DateTime dt)
        {
            object[] ret = new object[60];
            // MinValue drops the date filter so the newest events of any day are returned.
            string dtwhere = dt == DateTime.MinValue ? " " : " dt >= '" + dt.Date.ToString("yyyy-MM-dd HH:mm:ss") + "'" + 
                             " and  dt <  '" + dt.Date.AddDays(1).ToString("yyyy-MM-dd HH:mm:ss") + "' and ";
            string sql = "select gostcode as IDSOB, dt from t_schet s, t_fiders f, d_jurnal j, sp_sob sob where idSchet = " + sId + " and " + 
                         dtwhere + "s.idfiders = f.idfiders and f.idfiders = j.idfiders  and sob.idtypeschet = s.idtypeschet and j.idsob = sob.idsob and sob.gostcode != -1 order by dt desc";
            IDataReader reader = Select(sql);
            int cnt = 0;
            // Pairs fill slots 2k (event code as byte) and 2k+1 (time), newest first, stopping
            // after 30; the int cast needs an integer gostcode column.
            while (reader.Read() && cnt != 30)
            {
                ret[cnt * 2] = (byte)(int)reader["IDSOB"];
                ret[cnt * 2 + 1] = (DateTime)reader["dt"];
                cnt++;
            }
            reader.Close();
            // Unused pairs get code 0 and the same fixed early sentinel date, so the array always
            // has 60 filled slots.
            for (cnt = 0; cnt < 30; cnt++)
                if (ret[cnt * 2] == null)
                {
                    ret[cnt * 2] = (byte)0;
                    ret[cnt * 2 + 1] = new DateTime(2000, 1, 1);
                }

            return ret;
        }


        public static double GetLast30Gr(int sId, string direction, ref DateTime recordTime)
        {
            // With no rows the result is 0 stamped 30 minutes ago; otherwise only the newest row's
            // value and time are used.
            recordTime = DateTime.Now.AddMinutes(-30);
            double ret = 0;
            int dirValue = int.Parse(direction, NumberStyles.Integer, CultureInfo.InvariantCulture);
            string sql = "select val, dt from t_schet s, t_fiders f, d_gr g where idSchet = " + sId + "  and dr = " + dirValue + " and s.idfiders = f.idfiders and f.idfiders = g.idfiders order by dt desc";
            IDataReader reader = Select(sql);
            while (reader.Read())
            {
                ret = (double)reader["val"];
                recordTime = (DateTime)reader["dt"];
                break;
            }
            reader.Close();

            return ret;
        }
        #endregion

        /// <summary>Обновление или добавление порта для модуля приема по запросу</summary>
        /// <param name="uspdId">Индентификатор USPD</param>
        /// <param name="portId">Индентификатор порта</param>
		/// <param name="serverIP">IP адрес устройства</param>
        /// <param name="lastConnection">Последний сеанс</param>
        /// <param name="isModem">Это модем?</param>
        /// <param name="active">Активный порт?</param>
        /// <param name="redialsMax">Максимальное количество перезвонов</param>
        /// <param name="requestPeriod">Период запроса в минутах</param>
		public static bool SetGprsConnection(int uspdId, int portId, string asdu, IPEndPoint serverIP, DateTime lastConnection, bool isModem, bool active, int redialsMax, TimeSpan requestPeriod)
		{
            // The count decides between insert and update; only type-4 ports of this USPD are
            // counted.
            string sAsdu = "select count(*) from t_ports where idtypeport = 4 and iduspd = " + uspdId;
            string sNew = " insert into t_ports (idPorts, ipport,ipadres,period,lastConn,active,repeatCnt,idUspd,isModem,idtypeport) values ({0},{1},'{2}',{3},'{4}',{5},{6},{7},{8},4)";
            // The two templates take arguments in different orders: sNew has uspdId at {7} and
            // isModem at {8}, while sExist has isModem at {7} and its row id at {0}.
            string sExist = " update t_ports SET ipport = {1}, ipadres = '{2}', period = {3}, lastConn = '{4}', active = {5}, repeatCnt = {6}, isModem = {7} where idports = {0}";
			try
			{
				// The ASDU is written to the USPD first, so it stays stored even if the port step
				// below fails.
				ExecNonQuery("update t_systemuspd set asdu = '" + EscapeSql(asdu) + "' where iduspd = " + uspdId);
				if (SelectScalar(sAsdu).ToString() == "0")//Не существует - вставка
				{
                    // The new port id is the current maximum plus one, read just before the
                    // insert.
                    sNew = string.Format(sNew, SelectScalar("select max(idPorts)+1 from t_ports"), serverIP.Port, serverIP.Address, requestPeriod.TotalMinutes, lastConnection.ToString("yyyy-MM-dd HH:mm:ss"), active ? 1 : 0, redialsMax, uspdId, isModem ? 1 : 0);
                    ExecNonQuery(sNew);
				}
				else//Обновление
				{
                    // Updates the row whose id is portId, not a row found by uspdId.
                    sExist = string.Format(sExist, portId, serverIP.Port, serverIP.Address, requestPeriod.TotalMinutes, lastConnection.ToString("yyyy-MM-dd HH:mm:ss"), active ? 1 : 0, redialsMax, isModem ? 1 : 0);
					ExecNonQuery(sExist);
				}
			}
			catch { return false; }
			// true means every statement ran; any exception along the way gives false without
			// undoing earlier statements.
			return true;
		}

		public static void UpdatePort(DateTime dt)
		{
			// Stamps the same last-connection time on every type-4 port.
			ExecNonQuery("update t_ports set lastconn = '" + dt.ToString("yyyy-MM-dd HH:mm:ss") + "' where idtypeport = 4 ");
		}

		#region Часть для модуля EC_ModemIrz

		/// <summary>Возвращает все возможные варианты, периода запроса</summary>
		public static ArrayList GetPeriods()
		{
			ArrayList periods = new ArrayList();

			// The cast sorts period_op entries by numeric minutes; the list holds their
			// descriptions in that order.
			IDataReader reader = Select("select * from t_sysparam where paramname = 'period_op' order by cast(val as int)");
			while (reader.Read())
				periods.Add(reader["ParamDescr"]);
			reader.Close();
			return periods;
		}

		/// <summary>Возвращает значение в минутах по заданному периоду запроса </summary>
		/// <param name="text">Текст периода</param>
		/// <returns>Количество минут</returns>
		public static int GetPeriodValue(string text)
		{
			// No matching description gives empty text from Convert.ToString, and int.Parse then
			// throws FormatException.
			return int.Parse(Convert.ToString(SelectScalar("select val from t_sysparam where paramname = 'period_op' and paramdescr = '" + EscapeSql(text) + "'")));
		}
		#endregion

		#region Запросы для USPDClient
		#region Функции для разбора ответного пакета (сообщения)

		public static string GetAsdu()
		{
			// A missing EC_ASDU parameter makes ToString throw.
			return SelectScalar("select val from t_sysparam where paramname = 'EC_ASDU'").ToString();
		}

		public static List<ushort> GetAsduList()
		{
			// Each non-empty IEC_ASDU value must parse as ushort; non-numeric text or values above
			// 65535 throw.
			return SelectTable("select paramval from t_nodeparam where paramdenom = 'IEC_ASDU' and paramval<>''").Rows
				.OfType<DataRow>().Select(x => UInt16.Parse(x[0].ToString())).ToList();
		}

		public static string GetPeriodText(int val)
		{
			// Reverse of GetPeriodValue; val is compared as quoted text, and a missing row gives
			// an empty string.
			return Convert.ToString(SelectScalar("select paramdescr from t_sysparam where paramname = 'period_op' and val = '" + val + "'"));
        }

        /// <summary>Получение ID счетчика по ASDU_NP</summary>
        /// <param name="asdu">заданный ASDU</param>
        /// <param name="np">заданный NP</param>
        /// <returns>Возвращает ID счетчика</returns>
        public static int GetMetterId(string asdu, string np)
		{
			// Matches only when the station's EC_ASDU equals the given ASDU, then picks the meter
			// by NP; the first row wins, and the int cast needs an integer idschet column.
			IDataReader idr = Select("select s.idschet from t_sysparam p, t_Schet s where  p.ParamName='EC_ASDU' and p.Val = '" + EscapeSql(asdu) + "' and s.np = '" + EscapeSql(np) + "' ");
			while (idr.Read())
				return (int)idr["idschet"];
			return -1;
        }

        #region USPD FIDER EXCHANGE

        /// <summary>Получение расписания обмена USPD<=>Fider</summary>
        /// <param name="portId">Индефикатор порта</param>
        /// <param name="allTime">Если true то время обмена не задано parameters: allTimeBegin, allTimeEnd</param>
        /// <param name="allTimeBegin">Начало периода если allTime == false</param>
        /// <param name="allTimeEnd">Конец периода если allTime == false</param>
        /// <param name="allWeek">Если true то дни недели не указаны  parameters: allWeekDays</param>
        /// <param name="allWeekDays">Битовая строка если allWeek == true</param>
        /// <param name="allMonth">Если true то дни месяца не указаны parameters: allMonthDays</param>
        /// <param name="allMonthDays">Битовая строка если allMonth == true</param>
        /// <returns>Удачно?</returns>
		public static bool GetSchedule(int portId, ref bool allTime, ref DateTime allTimeBegin, ref DateTime allTimeEnd, ref bool allWeek, ref int allWeekDays, ref bool allMonth, ref int allMonthDays)
		{
			try
			{
				// Defaults are all true, so a port with no schedule row reads as unrestricted and
				// still returns true.
				allTime = true;
				allWeek = true;
				allMonth = true;
				IDataReader reader = Select("select * from t_portschedule where idports = " + portId);
				if (reader.Read())
				{
					// Begin and end times are read only when alltime is not "1"; otherwise the ref
					// values keep what the caller passed.
					allTime = reader["alltime"].ToString() == "1";
					if (!allTime)
					{ 
						allTimeBegin = (DateTime)reader["daytimeb"];
						allTimeEnd = (DateTime)reader["daytimee"];
					} 
					allWeek = reader["allweek"].ToString() == "1";
					// Day-of-week and day-of-month values are parsed only when their all-flag is
					// not "1"; a parse or cast error returns false with the flags possibly half
					// set.
					if (!allWeek)
						allWeekDays = int.Parse(reader["dayofweek"].ToString());
					allMonth = reader["allmonth"].ToString() == "1";
					if (!allMonth)
						allMonthDays = int.Parse(reader["dayofmonth"].ToString());
				}
				return true;
			}
			catch { }

			return false;
        }


        /// <summary>Получние номера фидера по его типу и серийному номеру</summary>
        /// <param name="meterType">Тип устройства</param>
        /// <param name="serialNum">Серийный номер</param>
		public static int GetFiderId(short meterType, int serialNum)
		{
			try
			{
				// Only a meter with no end date (dt_end null) matches; no match or any error gives
				// -1.
				return int.Parse(SelectScalar(string.Format("select idfiders from t_schet where serial = {0} and idtypeschet = {1} and dt_end is null", serialNum, meterType)).ToString());
			}
			catch (Exception)
			{
			}

			return -1;
		}


        /// <summary>Выборка из d_autoread</summary>
        /// <param name="fider">Индефикатор Фидера</param>
        /// <param name="startDt">Начало периода</param>
        /// <param name="endDt">Конец периода</param>
        /// <param name="needAu">0 -только последняя запись об энергии за ночь; 1 - все записи об энергии за ночь </param>
        /// <param name="needCur">0 - записи об энергии за ночь; 1 - все записи об энергии</param>
        /// <returns>Dataset заправшиваемых данных</returns>
		public static IDataReader GetAutoread(int fider, DateTime startDt, DateTime endDt, byte needAu, byte needCur)
		{
			try
			{
				// Rows with dr>0 and a non-null rcode, ordered by time then direction; the bounds
				// come from DateToDateTimeFormat without added quotes.
				string sql = "select * from d_autoread a where idfiders={0} and dt>={1} and dt<={2} {3}and dr>0 and rcode is not null order by dt,dr ";

				string addspes = "";
				// Only needAu 1 together with needCur 0 adds the midnight-only filter; every other
				// pair returns all rows in range.
				if (needAu == 1 && needCur == 0)
				{
					// The filter syntax follows MainVar.cDB_TYPE, not baseType; an unknown type
					// adds no filter.
					switch (MainVar.cDB_TYPE)
					{
						case "PG":
							addspes = "and to_char(dt,'hh24:mi:ss')='00:00:00' ";
							break;
						case "MS":
							addspes = "and convert(varchar,dt,108)='00:00:00' ";
							break;
						case "ORA":
							addspes = "and to_char(dt,'HH24:mi:ss')='00:00:00' ";
							break;
					}
				}

				sql = string.Format(sql, fider, MainVar.DateToDateTimeFormat(startDt), MainVar.DateToDateTimeFormat(endDt), addspes);

				return Select(sql);
			}
			catch (Exception)
			{
		    }
		    return null;
		}

        /// <summary>Выборка из D_GR</summary>
        /// <param name="fider">Индефикатор Фидера</param>
        /// <param name="startDt">Начало периода</param>
        /// <param name="endDt">Конец периода</param>        
        /// <returns>Dataset заправшиваемых данных</returns>
		public static IDataReader GetDGr(int fider, DateTime startDt, DateTime endDt)
		{
			try
			{ 
				// realcode is computed by the database as rcode + h25*20; rows are ordered by
				// direction, then time, and any failure returns null.
				return Select(string.Format(@"select d_gr.*, rcode+h25*20 as realcode from d_gr where idfiders = {0} and dt >= {1}  and dt <= {2} and val is not null order by dr, dt", fider, MainVar.DateToDateTimeFormat(startDt), MainVar.DateToDateTimeFormat(endDt)));
			}
			catch { }
			return null; 
		}

        /// <summary>Выборка из D_Multim</summary>
        /// <param name="fider">Индефикатор Фидера</param>
        /// <param name="startDt">Начало периода</param>
        /// <param name="endDt">Конец периода</param>        
        /// <returns>Dataset заправшиваемых данных</returns>
		public static IDataReader GetDMultim(int fider, DateTime startDt, DateTime endDt)
		{
			try
			{
				// Same pattern as GetDGr for d_multim, ordered by time; errors give null.
				return Select(string.Format(@"select * from d_multim where idfiders = {0} and dt >= {1}  and dt <= {2}order by dt", fider, MainVar.DateToDateTimeFormat(startDt), MainVar.DateToDateTimeFormat(endDt)));
			}
			catch { }
			return null;
		}

        /// <summary>Выборка из D_Jurnal</summary>
        /// <param name="fider">Индефикатор Фидера</param>
        /// <param name="startDt">Начало периода</param>
        /// <param name="endDt">Конец периода</param>        
        /// <returns>Dataset заправшиваемых данных</returns>
		public static IDataReader GetDJurnal(int fider, DateTime startDt, DateTime endDt)
		{
			try
			{
				// Same pattern for d_jurnal; errors give null.
				return Select(string.Format(@"select * from d_jurnal where idfiders = {0} and dt >= {1}  and dt <= {2}order by dt", fider, MainVar.DateToDateTimeFormat(startDt), MainVar.DateToDateTimeFormat(endDt)));
			}
			catch { }
			return null;
		}
        
        /// <summary>Выборка из D_Quality</summary>
        /// <param name="fider">Индефикатор Фидера</param>
        /// <param name="startDt">Начало периода</param>
        /// <param name="endDt">Конец периода</param>        
        /// <returns>Dataset заправшиваемых данных</returns>
		public static IDataReader GetDQuality(int fider, DateTime startDt, DateTime endDt)
		{
			try
			{
				// Same pattern for d_quality; errors give null.
				return Select(string.Format(@"select * from d_quality where idfiders = {0} and dt >= {1}  and dt <= {2}order by dt", fider, MainVar.DateToDateTimeFormat(startDt), MainVar.DateToDateTimeFormat(endDt)));
			}
			catch { }
			return null;
		}
		#endregion
		#endregion


		public static int GetSchetInterval(short meterType, int serialNum)
		{
			try
			{
				// Reads the value of the meter's sp_grcom entry for the active meter with this
				// serial and type; no match or any error gives -1.
				return int.Parse(SelectScalar(string.Format(@"select value from t_schet s, sp_grcom g where s.idgrcom = g.idgrcom and serial = {0} and idtypeschet = {1} and dt_end is null", serialNum, meterType)).ToString());
			}
			catch { }
			return -1;
		}

		public static void GetMinMaxDates(int fider, string tablename, out DateTime min, out DateTime max)
		{
			// Both outputs start at MinValue; max is read first, so a table with no rows for the
			// feeder (DBNull cast failure) leaves both at MinValue.
			min = DateTime.MinValue;
			max = DateTime.MinValue;
			try
			{
				// tablename is concatenated as a bare identifier, so it must be a plain table
				// name.
				max = (DateTime) SelectScalar("select max(dt) from " + tablename + " where idfiders = " + fider);
				min = (DateTime) SelectScalar("select min(dt) from " + tablename + " where idfiders = " + fider);
			}
			catch { }
		}
		#endregion Запросы для USPDClient

		// Класс типа DBToolKit объявляет методы и свойства,
		// которые используются для создания или закрытия соединений
		public class DBToolKit
		{
			/// <summary>
			/// Process-wide state: strCon is read only when OpenConnection has to create a new
			/// connection object.
			/// </summary>
			public static string strCon = ""; //connection string
			/// <summary>
			/// Counts consecutive reconnect attempts; a successful query or open resets it to 0.
			/// </summary>
			public static int reconnects; //число переподключений
			/// <summary>
			/// The single shared connection that all the static query helpers above use.
			/// </summary>
			public static IDbConnection sqlConn; //sql permanent connection

			// Закрыть имеющееся соединение
			public static void CloseConnection(IDbConnection _DbConnection)
			{
				// Если соединение не разорвано, то закрываем соединение
				if ((!BrokenConnection(_DbConnection)) && (_DbConnection != sqlConn))
				{
					// Reached only for an open connection other than sqlConn; null counts as
					// broken and is skipped.
					_DbConnection.Close();
				}
			}

			// Открывает соединение, передаваемое как параметр, либо
			// создаёт новое соединение
			public static IDbConnection OpenConnection(IDbConnection _DbConnection)
			{
				// null stands for the shared connection.
				if (_DbConnection == null) _DbConnection = sqlConn;

				// Если соединение разорвано, то создаётся новое соединение
				// по строке подключения

				if (DBToolKit.BrokenConnection(_DbConnection))
				{
					// A new object is created only when none exists; a closed or broken one is
					// reopened in place, after BrokenConnection has closed a broken one.
					if (_DbConnection == null)
						_DbConnection = DM.getNewDbConnection(strCon);

					//Open the database
					_DbConnection.Open();
					// A successful open clears the reconnect counter.
					reconnects = 0;
				}
				// The caller must store the result when it passed null and no shared connection
				// existed, because the new object is not written back to sqlConn here.
				return _DbConnection;
			}

			// Проверяет, разорвано ли соединение
			public static bool BrokenConnection(IDbConnection con)
			{
				// true for null, Closed and Broken; states such as Open, Connecting, Executing or
				// Fetching count as usable.
				bool tempState = false;
				if (con == null)
				{
					tempState = true;
				}
				else
				{
					switch (con.State)
					{
						case ConnectionState.Closed:
							// Если соединение имеет значение состояния "Closed",
							// нет необходимости в закрытии соединения
							tempState = true;
							break;
						case ConnectionState.Broken:
							// Если соединение имеет значение состояния "Broken",
							// закрыть соединение и объявить состояние как TRUE
							con.Close();
							tempState = true;
							break;
						default:
							break;
					}
				}
				return tempState;
			}
		}

		/**
		* Класс типа SQLQuery содержит методы для работы с SQL выборками из
		* Access и PostgreSQL баз данных
		*/
		public class SQLQuery
		{
			#region Methods
            /// <summary>Переподключение к базе</summary>
            /// <param name="e">Последний Exception при работе с базой</param>
			private static void Reconnect(Exception e)
			{
				// Each call adds one; the 16th consecutive attempt rethrows the exception that
				// triggered it.
				DBToolKit.reconnects++;
				if (DBToolKit.reconnects > 15)
					throw e;
				// Waits a second, then replaces sqlConn with a fresh connection; errors while
				// closing or opening are swallowed, and the retried query surfaces them.
				System.Threading.Thread.Sleep(1000);
				int count = DBToolKit.reconnects;
				try
				{
					DBToolKit.sqlConn.Close();
					DBToolKit.sqlConn = null;
					DBToolKit.sqlConn = DBToolKit.OpenConnection(null);
				}
				catch { };
				// OpenConnection resets the counter on success, so it is restored here, letting
				// attempts keep counting until a query actually succeeds.
				DBToolKit.reconnects = count;
			}


            /// <summary>Выполнить выборку из базы </summary>
            /// <param name="query">SQL запрос</param>
            /// <param name="tcon">Соединение с базой данных</param>
            /// <returns>DataSet запрашиваемых данных</returns>
			public static IDataReader Select(string query, IDbConnection tcon)
			{
				// Serialises all locked SQLQuery methods across threads; C# locks are reentrant,
				// so the recursive retries below do not deadlock.
				lock (typeof(SQLQuery))
				{
					IDbCommand cm;
					DataTable dt;
					DBToolKit.OpenConnection(tcon);
					// Remembers whether the caller used the shared connection, so a retry uses the
					// new sqlConn that Reconnect installs.
					bool shared = tcon == DBToolKit.sqlConn;
					cm = DM.getNewDbCommand(query, tcon);
					// Each command may run for up to 120 seconds.
					cm.CommandTimeout = 120;
					try
					{
						using (IDataReader reader = cm.ExecuteReader())
						{
							dt = new DataTable();
							// All rows are loaded before the live reader is disposed, so the
							// returned reader reads from memory and stays valid after the lock is
							// released.
							dt.Load(reader);
							DBToolKit.reconnects = 0;
							return dt.CreateDataReader();
						}
					}

					catch (AccessViolationException e)
					{
						Reconnect(e);
						// The retry calls Select again inside the held lock; it ends either with a
						// result or with the rethrow from Reconnect.
						return Select(query, shared ? DBToolKit.sqlConn : tcon);
					}
					catch (System.Data.OleDb.OleDbException e)
					{
						Reconnect(e);
						return Select(query, shared ? DBToolKit.sqlConn : tcon);
					}
					catch (InvalidOperationException e)
					{
						// An operation-in-progress error is rethrown at once without reconnecting.
						if (e is Npgsql.NpgsqlOperationInProgressException)
						{
							throw e;
						}
						Reconnect(e);
						return Select(query, shared ? DBToolKit.sqlConn : tcon);
					}
					catch (Npgsql.NpgsqlException e)
					{
						// Only Npgsql errors whose message contains this text trigger a reconnect;
						// others, such as SQL errors, propagate.
						if (e.Message.Contains("The Connection is broken"))
						{
							Reconnect(e);
							return Select(query, shared ? DBToolKit.sqlConn : tcon);
						}
						throw;
					}
				}
			}

			/// <summary>
			/// Same retry scheme as Select, except that every InvalidOperationException leads to a
			/// reconnect.
			/// </summary>
			public static object SelectScalar(string query, IDbConnection tcon)
			{
				lock (typeof(SQLQuery))
				{
					IDbCommand cm;
					object res;
					DBToolKit.OpenConnection(tcon);
					bool shared = tcon == DBToolKit.sqlConn;
					cm = DM.getNewDbCommand(query, tcon);
					cm.CommandTimeout = 120;
					try
					{
						res = cm.ExecuteScalar();
						DBToolKit.reconnects = 0;
						return res;
					}
					catch (AccessViolationException e)
					{
						Reconnect(e);
						return SelectScalar(query, shared ? DBToolKit.sqlConn : tcon);
					}
					catch (System.Data.OleDb.OleDbException e)
					{
						Reconnect(e);
						return SelectScalar(query, shared ? DBToolKit.sqlConn : tcon);
					}
					catch (InvalidOperationException e)
					{
						Reconnect(e);
						return SelectScalar(query, shared ? DBToolKit.sqlConn : tcon);
					}
					catch (Npgsql.NpgsqlException e)
					{
						if (e.Message.Contains("The Connection is broken"))
						{
							Reconnect(e);
							return SelectScalar(query, shared ? DBToolKit.sqlConn : tcon);
						}
						throw;
					}
				}
			}
            
            /// <summary>Выполнить не выбирающий SQL запрос</summary>
            /// <param name="tcon">Соединение с БД</param>
            /// <param name="query">Выполняемые запросы</param>
            /// <returns>Количество затронутых строк</returns>
			public static int ExecNonQuery(IDbConnection tcon, params string[] query)
			{
				// Runs each non-empty text in order on one command and sums the affected row
				// counts. After a retriable error the whole array runs again from the first
				// statement, so statements that had already succeeded run twice.
				lock (typeof(SQLQuery))
				{
					IDbCommand cm;
					DBToolKit.OpenConnection(tcon);
					bool shared = tcon == DBToolKit.sqlConn;
					cm = DM.getNewDbCommand();

					cm.CommandType = CommandType.Text;
					cm.Connection = tcon;
					cm.CommandTimeout = 120;

					int tret = 0;
					for (int i = 0; i <= query.Length - 1; i++)
					{
						cm.CommandText = query[i];
						if (cm.CommandText == "") continue;
						// Polls every 100 ms while the connection reports Executing before sending
						// the next statement.
						while (cm.Connection.State == ConnectionState.Executing)
							System.Threading.Thread.Sleep(100);
						try
						{
							int rec = cm.ExecuteNonQuery();
							DBToolKit.reconnects = 0;
							tret += rec;
							// Writes "1" to the console for each statement that did not affect
							// exactly one row.
							if (rec != 1) Console.Write(1);
						}
						catch (AccessViolationException e)
						{
							Reconnect(e);
							return ExecNonQuery(shared ? DBToolKit.sqlConn : tcon, query);
						}
						catch (System.Data.OleDb.OleDbException e)
						{
							Reconnect(e);
							return ExecNonQuery(shared ? DBToolKit.sqlConn : tcon, query);
						}
						catch (InvalidOperationException e)
						{
							Reconnect(e);
							return ExecNonQuery(shared ? DBToolKit.sqlConn : tcon, query);
						}
						catch (Npgsql.NpgsqlException e)
						{
							if (e.Message.Contains("The Connection is broken"))
							{
								Reconnect(e);
								return ExecNonQuery(shared ? DBToolKit.sqlConn : tcon, query);
							}

							throw;
						}
					}
					return tret;
				}
			}

			/// <summary>
			/// Same loop as ExecNonQuery, but without retry or reconnect; any exception propagates
			/// to the caller.
			/// </summary>
			public static int ExecNonQueryNoDEMO(IDbConnection tcon, params string[] query)
			{
				lock (typeof(SQLQuery))
				{
					IDbCommand cm;
					DBToolKit.OpenConnection(tcon);
					cm = DM.getNewDbCommand();

					cm.CommandType = CommandType.Text;
					cm.Connection = tcon;
					cm.CommandTimeout = 120;

					int tret = 0;
					for (int i = 0; i <= query.Length - 1; i++)
					{
						cm.CommandText = query[i];
						if (cm.CommandText == "") continue;
						while (cm.Connection.State == ConnectionState.Executing)
							System.Threading.Thread.Sleep(100);
						int rec = cm.ExecuteNonQuery();
						tret += rec;
						if (rec != 1) Console.Write(1);
					}
					return tret;
				}
			}

			/// <summary>
			/// Wraps one statement in an ArrayList and uses that overload, so it gets no retry
			/// either.
			/// </summary>
			public static int ExecNonQuery(string sql, IDbConnection tcon)
			{
				ArrayList sqls = new ArrayList();
				sqls.Add(sql);
				return ExecNonQuery(tcon, sqls);
			}           

			/// <summary>
			/// No retry and no console output; each item is cast to string, so a non-string item
			/// throws InvalidCastException.
			/// </summary>
			public static int ExecNonQuery(IDbConnection tcon, ArrayList query)
			{
				lock (typeof(SQLQuery))
				{
					IDbCommand cm;
					DBToolKit.OpenConnection(tcon);
					cm = DM.getNewDbCommand();
					cm.CommandType = CommandType.Text;
					cm.Connection = tcon;
					cm.CommandTimeout = 120;
					int tret = 0;
					for (int i = 0; i <= query.Count - 1; i++)
					{
						cm.CommandText = (string)query[i];
						if (cm.CommandText == "") continue;
						while (cm.Connection.State == ConnectionState.Executing)
							System.Threading.Thread.Sleep(100);
						tret += cm.ExecuteNonQuery();
					}
					return tret;
				}
			}
			#endregion
		}
	}
	#endregion
}
