/*
 * Static data-access helpers that run SQL through SQLQuery on the shared DBToolKit.sqlConn
 * connection. Most queries are built by string formatting, and string arguments have single quotes
 * doubled before being inserted. The helpers read and update ports, platforms, remote tasks,
 * meters, balance-SMS log entries and system parameters. Many wrap their work in try/catch and
 * return a default such as null, "", false, 30 or -1 instead of throwing, so callers must treat
 * these values as "not found or failed". Readers returned by Select belong to the caller, who must
 * close them.
 */
namespace ARM {
    using ARM.Properties;
    using static RPoint;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Windows.Forms;

    public abstract class ModuleDB
    {
        /// <summary>
        /// {0} is the port id.
        /// </summary>
        private const string sqlSelectPort_Period_Offset = "SELECT period FROM t_Ports WHERE idPorts = {0}";
        private const string sqlGetPortName = " Select NamePorts from t_Ports where idPorts = {0}";
        private const string sqlUpdatePORT = " UPDATE t_Ports SET LastConn = {0} WHERE idports = {1}";
        /// <summary>
        /// {0} takes the extra AND filters built by GetPortsAndUspds. Only ports with portmode 0
        /// that join to t_systemUSPD are returned.
        /// </summary>
        private const string sqlSelectPortsAndUspds = "select p.useevents, p.timeOffset as offset, p.nameports, p.idports as idports, p.rsport, p.lastConn as lastConn, p.period as period, p.idtypeport, p.repeatcnt as repeat, p.active from t_ports p, t_systemUSPD u  where p.idports = u.idports and p.portmode = 0 {0} ";
        /// <summary>
        /// PostgreSQL statement that sets val to the next reading's val_pokaz minus this row's, for
        /// feeder {1} from timestamp {0} (dd.mm.yyyy HH24:mi:ss). Rows with rcode 108 are skipped,
        /// and val is kept when there is no later reading.
        /// </summary>
        public const string sqlUpdateBase_PG_Sqlqry61_Old = "update d_gr ugr set val = coalesce(round(((select val_pokaz from d_gr where idfiders = ugr.idfiders and dr = ugr.dr and dt > ugr.dt order by dt asc limit 1 )  - ugr.val_pokaz) :: numeric, 6), val) where val_pokaz is not null and idfiders = {1} and dt >= to_timestamp('{0}','dd.mm.yyyy HH24:mi:ss') and rcode<>108";
        /// <summary>
        /// Same calculation as the PostgreSQL form, written for SQL Server, with date style 104 for
        /// {0}.
        /// </summary>
        public const string sqlUpdateBase_MS_Sqlqry61_Old = "update d_gr set val = coalesce(((select top 1 gr1.val_pokaz from d_gr gr1 where gr1.idfiders = d_gr.idfiders and gr1.dr = d_gr.dr and gr1.dt > d_gr.dt order by gr1.dt asc ) - d_gr.val_pokaz), val) where val_pokaz is not null and idfiders = {1} and dt >= convert(datetime,'{0}',104) and rcode<>108";
        /// <summary>
        /// Dialect tag matched against sqlqry.sql_type by GetSql.
        /// </summary>
        public static string baseType = "PG";

        public static object SelectScalar(string sql, params object[] param)
        {
            return SelectScalar(string.Format(sql, param));
        }

        /// <summary>
        /// Same as SelectScalar, but any exception, including a format error, yields null.
        /// </summary>
        public static object SelectScalarNE(string sql, params object[] param)
        {
            try
            {
                return SelectScalar(string.Format(sql, param));
            }
            catch
            {
            }
            return null;
        }

        public static object SelectScalar(string sql)
        {
            return SQLQuery.SelectScalar(sql, DBToolKit.sqlConn);
        }

        /// <summary>
        /// Returns "" instead of null when the query gives no value. Query errors still propagate.
        /// </summary>
        public static string SelectString(string sql)
        {
            object value = SQLQuery.SelectScalar(sql, DBToolKit.sqlConn);
            if (value != null)
            {
                return value.ToString();
            }
            return "";
        }

        /// <summary>
        /// Goes through SelectScalarNE, so any failure also gives "".
        /// </summary>
        public static string SelectStringNE(string sql)
        {
            object value = SelectScalarNE(sql, (object)DBToolKit.sqlConn);
            if (value != null)
            {
                return value.ToString();
            }
            return "";
        }

        public static void ExecNonQuery(string sql)
        {
            SQLQuery.ExecNonQuery(DBToolKit.sqlConn, new string[] { sql });
        }

        /// <summary>
        /// Puts arg0 and args into one argument array before formatting.
        /// </summary>
        public static void ExecNonQuery(string sql, object arg0, params object[] args)
        {
            List<object> all = new List<object> { arg0 };
            all.AddRange(args);
            ExecNonQuery(string.Format(sql, all.ToArray()));
        }

        public static void ExecNonQuery(string sql, int timeout)
        {
            SQLQuery.ExecNonQuery(DBToolKit.sqlConn, timeout, false, new string[] { sql });
        }

        /// <summary>
        /// Returns whatever SQLQuery.ExecNonQuery gives back for the statement.
        /// </summary>
        public static int ExecNonQueryCnt(string sql)
        {
            return SQLQuery.ExecNonQuery(DBToolKit.sqlConn, new string[] { sql });
        }

        public static int ExecNonQueryCnt(string sql, int timeout)
        {
            return SQLQuery.ExecNonQuery(DBToolKit.sqlConn, timeout, false, new string[] { sql });
        }

        public static void ExecNonQuery(params string[] sqls)
        {
            SQLQuery.ExecNonQuery(DBToolKit.sqlConn, sqls);
        }

        /// <summary>
        /// The caller must Close and Dispose the reader, as the readers in this class do.
        /// </summary>
        public static IDataReader Select(string sql, bool Preread = true)
        {
            return SQLQuery.Select(sql, DBToolKit.sqlConn, Preread);
        }

        /// <summary>
        /// Loads the text of a stored query for the current baseType. There is no error handling,
        /// so a failed lookup propagates to the caller.
        /// </summary>
        public static string GetSql(int sqlId)
        {
            return SelectScalar("select sql_str from sqlqry where sql_id = " + sqlId.ToString() + " and sql_type = '" + baseType?.Replace("'", "''") + "'").ToString();
        }

        public static object GetPortPeriodById(int portId)
        {
            return SelectScalar(string.Format(sqlSelectPort_Period_Offset, portId));
        }

        public static object GetPlatformPeriodByAsdu(string asdu)
        {
            return SelectScalar("select period from t_platform p, t_systemuspd u where u.iduspd=p.iduspd and u.asdu = '" + asdu?.Replace("'", "''") + "'");
        }

        public static void SetPortLastConn(int portId, DateTime dt)
        {
            ExecNonQuery(string.Format(sqlUpdatePORT, MainVar.DateToDateTimeFormat(dt), portId));
        }

        /// <summary>
        /// Two steps: find the platform id through the USPD with this asdu, then update its
        /// lastConn. int.Parse throws if the lookup yields nothing parseable.
        /// </summary>
        public static void SetPlatformLastConn(string asdu, DateTime dt)
        {
            int idPlatform = int.Parse(SelectScalar("select idplatform from t_platform p, t_systemuspd u where p.iduspd = u.iduspd and u.asdu = '" + asdu?.Replace("'", "''") + "'").ToString());
            ExecNonQuery("update t_platform set lastConn = " + MainVar.DateToDateTimeFormat(dt) + "where idplatform = " + idPlatform);
        }

        public static string GetPortName(int port_id)
        {
            return SelectScalar(string.Format(sqlGetPortName, port_id)).ToString();
        }

        /// <summary>
        /// onUspd picks ports that have or lack an iduspd. The sector convention: a value above 0
        /// filters to that sector, -1 selects sector 0 (ports without a sector), and 0 adds no
        /// filter. Example: sector 5 appends " AND p.idsector=5 ".
        /// </summary>
        public static IDataReader GetPortsAndUspds(bool onUspd)
        {
            string sqlStr = onUspd ? " AND (p.iduspd is not null) " : " AND (p.iduspd is null) ";
            if ((Config.Instance.sector > 0) || (Config.Instance.sector == -1))
            {
                sqlStr += " AND p.idsector=" + ((Config.Instance.sector == -1) ? "0" : Config.Instance.sector.ToString()) + " ";
            }
            return Select(string.Format(sqlSelectPortsAndUspds, sqlStr), true);
        }

        /// <summary>
        /// Lists request-tree port nodes with portmode 0, 4 or 7, ordered by sortnum (null becomes
        /// 0). idSector uses the same convention: 0 means all, -1 means coalesce(idsector,0) = 0,
        /// and any other value is an exact match.
        /// </summary>
        public static IDataReader GetPorts(int idSector, bool Preread = true)
        {
            return Select("select p.idports, p.nameports, st.nametypeport, p.active, coalesce(rt.sortnum,0) as sortnum, " + MainVar.FuncPrefix + "fGetPortPath(rt.idnode,'$$$') as fullPath from t_reqtree rt, t_ports p, sp_typeport st where rt.typenode = 'PORT' and rt.objref = p.idports and p.portmode in (0,4,7) and st.idtypeport = p.idtypeport " + ((idSector == 0) ? "" : ("and coalesce(p.idsector, 0) = " + ((idSector == -1) ? "0" : idSector.ToString()))) + " order by sortnum", Preread);
        }

        /// <summary>
        /// Looks at the newest d_log row of type 14 for this IMSI. The result is true only when its
        /// idsession reads "-14". A missing row or any error gives false.
        /// </summary>
        public static bool isBalanceSmsSend(string imsi)
        {
            try
            {
                return (SelectScalar(string.Format("select idsession from d_log where mes = '{0}' and idtypemes = {1} and dt = (select max(dt) from d_log where mes = '{0}' and idtypemes = {1})", imsi?.Replace("'", "''"), (byte)14)).ToString() == "-14");
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Sets idsession to -1 on that same newest row, so isBalanceSmsSend returns false
        /// afterwards. Errors are ignored.
        /// </summary>
        public static void BalanceRestore(string imsi)
        {
            try
            {
                ExecNonQuery(string.Format("update d_log set idsession = -1 where mes = '{0}' and idtypemes = {1} and dt = (select max(dt) from d_log where mes = '{0}' and idtypemes = {1})", imsi?.Replace("'", "''"), (byte)14));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Commas are replaced with dots before parsing. A missing or unparseable value gives 2.0.
        /// </summary>
        public static double GetMinBalance()
        {
            try
            {
                return double.Parse(SelectScalar("select val from t_sysparam where paramname  = 'MIN_BALANCE'").ToString().Replace(',', '.'));
            }
            catch (Exception)
            {
                return 2.0;
            }
        }

        public static string GetSmsPhone()
        {
            try
            {
                return SelectScalar("select val from t_sysparam where paramname  = 'SMS_PHONE'").ToString();
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Finds unfinished tasks for the port whose dtstart falls within the last day. The ref
        /// outputs and the returned devlist come from the last row read. With no rows the refs are
        /// left untouched and "" is returned. Any error gives null.
        /// </summary>
        public static string ExistRemoteTask(int idPort, ref int idTast, ref int isdone, ref string name, ref string result)
        {
            try
            {
                string sql = string.Format("select idtask, devlist, isdone, nametask, result from remotetasks where isdone <> 1 and idport = {0} and dtstart > {1}", idPort, MainVar.DateToDateTimeFormat(DateTime.Now.AddDays(-1.0)));
                string devList = "";
                IDataReader reader = Select(sql, true);
                while (reader.Read())
                {
                    isdone = int.Parse(reader["isdone"].ToString());
                    idTast = int.Parse(reader["idtask"].ToString());
                    name = reader["nametask"].ToString();
                    devList = reader["devlist"].ToString();
                    result = reader["result"]?.ToString();
                }
                reader.Close();
                reader.Dispose();
                return devList;
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Distinct port ids (via group by) that have unfinished tasks from the last day. On an
        /// error, the ids read so far are returned.
        /// </summary>
        public static List<int> ExistRemoteTasks()
        {
            List<int> list = new List<int>();
            try
            {
                IDataReader reader = Select(string.Format("select idport from remotetasks where isdone <> 1 and dtstart > {0} group by idport", MainVar.DateToDateTimeFormat(DateTime.Now.AddDays(-1.0))), true);
                while (reader.Read())
                {
                    list.Add(int.Parse(reader["idport"].ToString()));
                }
                reader.Close();
                reader.Dispose();
            }
            catch
            {
            }
            return list;
        }

        public static void SetTaskSession(int idtask, string idsession)
        {
            try
            {
                // idsession is inserted without quotes, so it must be numeric SQL text.
                ExecNonQuery($"update remotetasks set idsession = {idsession} where idtask = {idtask}");
            }
            catch (Exception)
            {
            }
        }

        public static void SetTaskDone(int task)
        {
            try
            {
                // isdone = 1 removes the task from both ExistRemoteTask queries, which filter on
                // isdone <> 1.
                ExecNonQuery($"update remotetasks set isdone=1 where idtask={task}");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Failures are ignored when no result text is given, but rethrown when rez is supplied.
        /// rez is quoted, with its quotes doubled.
        /// </summary>
        public static void SetTaskDoneVal(int task, int doneVal, string rez = null)
        {
            try
            {
                ExecNonQuery($"update remotetasks set isdone={doneVal}{((rez == null) ? "" : (",result='" + rez.Replace("'", "''") + "'"))} where idtask={task}");
            }
            catch (Exception)
            {
                if (rez != null)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns an open reader that the caller must close, or null on error.
        /// </summary>
        public static IDataReader GetPort(int portId)
        {
            try
            {
                return Select($"select * from t_ports where idports={portId}", true);
            }
            catch (Exception)
            {
            }
            return null;
        }

        public static bool IsReserv(int id)
        {
            try
            {
                // True only when the port's portmode reads "4". Errors give false.
                return SelectString($"select portmode from t_ports where idports={id}") == "4";
            }
            catch (Exception)
            {
            }
            return false;
        }

        public static bool UseEvents(int id)
        {
            try
            {
                return SelectString($"select useevents from t_ports where idports = {id}") == "1";
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Each type-1 port parameter row goes to PointEvent as the array [active, idparam, val,
        /// val2], so the constructor depends on that order. On an error, the events read so far are
        /// returned.
        /// </summary>
        public static List<PointEvent> GetEvents(int id)
        {
            List<PointEvent> list = new List<PointEvent>();
            try
            {
                IDataReader reader = Select($"select * from t_portparam where idport = {id} and idtype = 1", true);
                while (reader.Read())
                {
                    PointEvent item = new PointEvent(new object[] { reader["active"], reader["idparam"], reader["val"], reader["val2"] });
                    list.Add(item);
                }
                reader.Close();
                reader.Dispose();
            }
            catch
            {
            }
            return list;
        }

        /// <summary>
        /// metersIds is inserted raw into the IN list, so it must be a comma-separated list of
        /// numeric ids. Serials are joined with commas, outer commas are trimmed, and failure or no
        /// rows gives "".
        /// </summary>
        public static string GetMeterSn(string metersIds)
        {
            StringBuilder builder = new StringBuilder();
            try
            {
                IDataReader reader = Select($"select serial from t_schet where idschet in ({metersIds})", true);
                while (reader.Read())
                {
                    builder.Append(reader["serial"]?.ToString() + ",");
                }
                reader.Close();
                reader.Dispose();
            }
            catch
            {
            }
            return builder.ToString().Trim(new char[] { ',' });
        }

        /// <summary>
        /// Reads the interval of the meter's command group. It stays 30 when the lookup fails.
        /// </summary>
        public static int GetMeterInterval(int idMeter)
        {
            int interval = 30;
            try
            {
                interval = int.Parse(SelectScalar($"select value from sp_grcom where idgrcom = (select idgrcom from t_schet where idschet = {idMeter})").ToString());
            }
            catch
            {
            }
            return interval;
        }

        /// <summary>
        /// -1 means the type could not be read.
        /// </summary>
        public static int GetMeterType(int idMeter)
        {
            int meterType = -1;
            try
            {
                meterType = int.Parse(SelectScalar($"select idtypeschet from t_schet where idschet = {idMeter}").ToString());
            }
            catch
            {
            }
            return meterType;
        }

        /// <summary>
        /// Writes an application status record, "dbTime|autoStart 0/1|state|version|type|IPv4",
        /// through MainVar.SaveState. Nothing is written when the database time is unavailable.
        /// </summary>
        public static void UpdateAppState(string dbParamName, string appVersion, StateWritter.EnumAppType type, bool autoStart, StateWritter.EnumAppState state, bool isMasterKey, string keyData)
        {
            string ipAddress;
            try
            {
                // Takes the first IPv4 address of this host. Convert.ToString gives "" when there
                // is none, and a lookup error falls back to loopback.
                ipAddress = Convert.ToString((from address in Dns.GetHostEntry(Dns.GetHostName()).AddressList
                                                          where address.AddressFamily == AddressFamily.InterNetwork
                                                          select address).FirstOrDefault<IPAddress>());
            }
            catch
            {
                ipAddress = "127.0.0.1";
            }
            DateTime dataBaseDateTime = DateTime.MinValue;
            try
            {
                // Lazily creates and connects the shared MainVar.stateDM on first use, so later
                // calls reuse that connection.
                if (MainVar.stateDM == null)
                {
                    MainVar.stateDM = new DM();
                    MainVar.stateDM.Connect(null);
                }
                dataBaseDateTime = MainVar.stateDM.GetDBDateTime();
            }
            catch
            {
            }
            // Year above 1900. This rejects the DateTime.MinValue left behind when the database
            // time could not be read.
            if (dataBaseDateTime.Year > 0x76c)
            {
                string str2 = string.Format("{0}|{1}|{2}|{3}|{4}|{5}", new object[] { dataBaseDateTime.ToString(MainVar.cDTime), autoStart ? 1 : 0, (int)state, appVersion, (int)type, ipAddress });
                // The plain parameter name is written, with keyData, only by the master-key
                // holder. A sector instance also writes a copy under the name with the sector
                // appended, for example "X5" or "X-1", with an empty key.
                if (isMasterKey)
                {
                    MainVar.SaveState(dbParamName, str2, keyData);
                }
                if ((Config.Instance.sector > 0) || (Config.Instance.sector == -1))
                {
                    MainVar.SaveState(dbParamName + Config.Instance.sector, str2, "");
                }
            }
        }

        /// <summary>
        /// Returns the description of system parameter 1500, with the database time as dbDate. err
        /// is empty on success and holds the exception message otherwise.
        /// </summary>
        public static string GetMasterKeyState(out DateTime dbDate, out string err)
        {
            try
            {
                DateTime dataBaseDateTime = GetDataBaseDateTime();
                dbDate = dataBaseDateTime;
                string str = SelectStringNE("select paramdescr from t_sysparam where idparam=1500");
                err = string.Empty;
                return str;
            }
            catch (Exception exception)
            {
                dbDate = DateTime.MinValue;
                err = exception.Message;
                return string.Empty;
            }
        }

        /// <summary>
        /// Picks the current-time query for the configured dialect. PostgreSQL is the default. On
        /// MS, dbo.GETDATE_DB() is used only when DB_VERS is known, is not "0" and compares at
        /// least 5.0.0; otherwise GETDATE() is used. ORA reads sysdate from dual. DateTime.MinValue
        /// signals failure, including a non-DateTime result.
        /// </summary>
        public static DateTime GetDataBaseDateTime()
        {
            try
            {
                string sql = "select now()::timestamp without time zone";
                if (Config.Instance.DB_TYPE == "MS")
                {
                    if ((MainVar.DB_VERS != "0") && ((!string.IsNullOrEmpty(MainVar.DB_VERS)) && (MainVar.CompareVersionDB("5.0.0") >= 0)))
                    {
                        sql = "select dbo.GETDATE_DB()";
                    }
                    else
                    {
                        sql = "select GETDATE()";
                    }
                }
                else if (Config.Instance.DB_TYPE == "ORA")
                {
                    sql = "select sysdate from dual";
                }
                object obj2 = SelectScalarNE(sql, new object[0]);
                if (obj2 != null)
                {
                    return (DateTime)obj2;
                }
                return DateTime.MinValue;
            }
            catch (Exception)
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// "0" on error.
        /// </summary>
        public static string GetPortSortNum(int portId)
        {
            try
            {
                return SelectString("select coalesce(SortNum,0) from t_ReqTree where TypeNode='PORT' and objref = " + portId.ToString());
            }
            catch
            {
                return "0";
            }
        }

        /// <summary>
        /// Follows the same sector convention as GetPorts: 0 gives the "all" label, -1 gives the
        /// "without sector" label, and other ids are looked up in the VOC_SECTOR parameters. Errors
        /// give "".
        /// </summary>
        public static string GetSectorName(int idSecor)
        {
            try
            {
                if (idSecor == 0)
                {
                    return CommonResource.cAll;
                }
                if (idSecor == -1)
                {
                    return CommonResource.cWithoutSector;
                }
                return SelectString($"select paramdescr from t_sysparam where paramname='VOC_SECTOR' and val = '{idSecor}'");
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Id generation goes through MainVar.localDM rather than DBToolKit.sqlConn.
        /// </summary>
        public static int GetNextIdFromSequence(string seqName, string tabName, string fName)
        {
            return MainVar.localDM.GetNextIdFromSequence(seqName, tabName, fName);
        }

        public static int GetNextIdFromSequence(string tabName)
        {
            return MainVar.localDM.GetNextIdFromSequence(tabName);
        }
    }
}
