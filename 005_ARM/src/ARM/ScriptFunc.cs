using System;
using System.Collections.Generic;
using System.Data;

namespace ARM
{
	/// <summary>
	/// Runs active user scripts over objects' measurement series. Non-zero results go to
	/// t_script_result. Per-object progress is kept in t_fidersparam under the name SCR_&lt;script
	/// id&gt;.
	/// </summary>
	public static class ScriptFunc
	{
		public static DM dm = MainVar.localDM;

		/// <summary>
		/// Максимальная глубина для расчета
		/// </summary>
		public static int MAX_DEEP = 15; 

		/// <summary>
		/// Выполняет Пользовательские скрипты
		/// </summary>
		/// <param name="fiders">Список id объектов</param>
		/// <param name="bDate">Начало выполнения</param>
		/// <param name="eDate">Конец выполнения</param>
		/// <param name="logger">Лог</param>
		/// <returns>null — если не было ошибок</returns>
		public static Exception ExecuteScripts(string fiders, DateTime? bDate, DateTime? eDate, ecLogger logger = null)
		{
			// The static field is read once at type initialization and may still be null then, so
			// it is read again here.
			if (dm == null) dm = MainVar.localDM;
			if (dm == null) throw new Exception(Properties.CommonResource.exDMisnull);

			try
			{
				IDataReader dr = dm.Select("select * from t_script where s_active=1");
				if (dr != null)
				{
					while (dr.Read())
					{
						int scriptId = int.Parse(dr["s_Id"].ToString());
						short wType = short.Parse(dr["s_type"].ToString());
						foreach (string f in fiders.Split(','))
						{
							int id;
							if (!int.TryParse(f.Trim(), out id)) continue;
							string sql = string.Format(@"SELECT count(*) FROM t_script
WHERE s_active = 1 AND s_id = {0} AND s_id in (SELECT s_ref FROM t_script_nodes WHERE isactive = 1
	AND idnode in (SELECT * FROM {1}nodetree((SELECT idnode FROM t_conftree WHERE objref = {2} AND typedenom in ('FIDER', 'CALCDATA')), 2)))",
									scriptId, MainVar.FuncPrefix, id);
							// A script runs for an object only if it is attached to an active node
							// in that object's FIDER or CALCDATA subtree.
							if (dm.GetNumber(sql) > 0)
							{
								if (logger != null) logger.ToLog(string.Format("Exec script fider={0} s_id={1} s_type={2} dt={3}",
                                    id, scriptId, wType, (!bDate.HasValue) ? "-" : bDate.Value.ToString(MainVar.cDTime)));
								internalExecScript(id, scriptId, wType, dr["s_text"].ToString(), bDate, eDate);
							}
						}
					}
					dr.Close();
				}
			}
			catch (Exception ex)
			{
				// The first failure ends the whole run; scripts and objects after it are not
				// processed.
				return ex;
			}
			return null;
		}

		/// <summary>
		/// Выполнить скрипт
		/// </summary>
		/// <param name="fiderId">ID Объекта</param>
		/// <param name="scriptId">ID Скрипта</param>
		/// <param name="sType">Тип скрипта</param>
		/// <param name="script">Текст скрипта</param>
		/// <param name="bDate">Начально время. NULL — автоматически</param>
        /// <param name="eDate">Конечное время. Null — последнее доступное время</param>
		private static void internalExecScript(int fiderId, int scriptId, short sType, string script, DateTime? bDate, DateTime? eDate)
		{
			try
			{
				// Without bDate the run resumes from stored progress, but never earlier than
				// MAX_DEEP days before today. With 15, progress stored 20 days ago gives today
				// minus 15 days.
				DateTime dt = bDate ?? getLastScriptDate(fiderId, scriptId);

				string sql;
				string tn = string.Empty;
				string sch = string.Empty;

				// Time scripts ignore the window and are evaluated once, at the current moment.
				if (sType == 0) // скрипт времени
				{
					dt = DateTime.Now;
					sql = string.Format(@"select {0} as dt{1}", MainVar.DateToDateTimeFormat(dt), MainVar.OraDual);
				}
				else
				{
					switch (sType) // скрипты рядов измерений
					{
						case 1: tn = "d_Quality"; break;
						case 2: tn = "d_Gr30"; break;
						case 3: tn = "d_Autoread"; break;
						case 4: tn = "d_jurnal"; break;
					}

                    // Distinct timestamps after dt (from dt inclusive with an explicit bDate) and
                    // before eDate, oldest first; no eDate means no upper bound.
                    sql = String.Format("select dt{0} from {1} where idfiders={2} and dt>{5}{3} and dt<{4} group by dt{0} order by dt",
                        sch, tn, fiderId, MainVar.DateToDateTimeFormat(dt), MainVar.DateToDateTimeFormat(eDate ?? DateTime.MaxValue), bDate == null ? "" : "=");
				}

				IDataReader dr = dm.Select(sql, false);
				if (dr != null)
				{
					List<string> lstSql = new List<string>();
					// Old results in the window are deleted before new ones are inserted. The
					// lower bound is inclusive with an explicit bDate and exclusive when resuming,
					// so the point at the stored progress stays.
					lstSql.Add(String.Format("delete from t_script_result where fider_ref = {0} and s_ref = {1} and dt>{4}{2} and dt<{3};",
						fiderId, scriptId, MainVar.DateToDateTimeFormat(dt), MainVar.DateToDateTimeFormat(eDate ?? DateTime.MaxValue), bDate == null ? "" : "="));

					// If no rows come back, the stored progress stays at dt.
					DateTime lastDt = dt;

					int dx = 0;
					int i = 1;
					while (dr.Read())
					{
						lastDt = (DateTime)dr["dt"];
						int res;
						string errText;
						// A result is kept only when the call succeeds and reports no error text;
						// other points are skipped without notice.
						if (ecCalc.ExecuteScript(script, fiderId, lastDt, dx, out res, out errText))
						{
							if (errText == String.Empty)
							{
								lstSql.AddRange(OnNewScriptResult(scriptId, fiderId, lastDt, res, i));
								i++;
							}
						}
					}
					dr.Close();
					// Progress is saved only for open-ended runs; a run with eDate leaves it
					// unchanged.
					lstSql.AddRange(OnScriptEnd(scriptId, fiderId, dt, eDate == null ? (DateTime?)lastDt : null));
					// Deletes, inserts and the progress update go to the database as one command.
					dm.ExecCommand(false, MainVar.OraBegin + String.Join("", lstSql.ToArray()) + MainVar.OraEnd);
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Выбирает дату, до которой был произведен последний расчет скрипта
		/// </summary>
		/// <param name="fiderId">Объект</param>
		/// <param name="scriptId">Скрипт</param>
		/// <returns>Дата. Либо системная дата, либо из БД</returns>
		static private DateTime getLastScriptDate(int fiderId, int scriptId)
		{
			DateTime deepDate = DateTime.Today.AddDays(-MAX_DEEP);

			object dt = dm.GetObject("select val from t_fidersparam where idfiders={0} and paramname='SCR_{1}'", fiderId, scriptId);
			DateTime lastDate;
			// Progress is text in MainVar.cDTime format; a missing or unparsable value falls back
			// to the depth limit.
			if (dt is string && DateTime.TryParseExact(dt.ToString(), MainVar.cDTime, null, System.Globalization.DateTimeStyles.None, out lastDate))
			{
				return (lastDate < deepDate) ? deepDate : lastDate;
			}
			return deepDate;
		}

        /// <summary>
        /// создаёт строку для вставки результата выполнения скрипта
        /// </summary>
        /// <param name="scriptId">ID Скрипта</param>
        /// <param name="fiderId">ID Объекта</param>
        /// <param name="dt">дата измерений</param>
        /// <param name="rez">результат расчета скрипта</param>
        /// <param name="dx">плавающая шкала</param>
        /// <returns>строка для вставки результата в БД</returns>
        public static List<string> OnNewScriptResult(int scriptId, int fiderId, DateTime dt, int rez, int dx)
        {
            List<string> strResult = new List<string>();
            // A zero result produces no row.
            if(rez != 0)
            {
                if (dm != null && MainVar.UseSilentModeInAlert())
                {
                    int refSms = -1;
                    int refMail = -1;
                    strResult.Add(String.Format("insert into t_script_result (s_ref, fider_ref, dt, res, refTaskSms, refTaskMail) values ({0},{1},{2},{3},{4},{5});",
                        scriptId, fiderId, MainVar.DateToDateTimeFormat(dt), rez, refSms >= 0 ? refSms.ToString() : "null", refMail >= 0 ? refMail.ToString() : "null"));
                }
                else
                    strResult.Add(String.Format("insert into t_script_result (s_ref, fider_ref, dt, res) values ({0},{1},{2},{3});", 
                        scriptId, fiderId, MainVar.DateToDateTimeFormat(dt), rez));
            }
            return strResult;
        }

        /// <summary>
        /// The text with each tag {name} replaced by the value of that script variable; vals holds
        /// the variables as name=value pairs separated by ';' (a remote task's result). Tags
        /// without a value stay as they are.
        /// </summary>
        public static string ReplaceTags(string text, string vals)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(vals))
                return text;
            foreach (string pair in vals.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0)
                    text = text.Replace("{" + pair.Substring(0, eq).Trim() + "}", pair.Substring(eq + 1).Trim());
            }
            return text;
        }

        /// <summary>
        /// удаляет предыдущую точку и вставляется дата окончания выполнения скрипта
        /// </summary>
        /// <param name="scriptId">ID скрипта</param>
        /// <param name="fiderId">ID объекта</param>
        /// <param name="startDt">дата начала выполнения скрипта</param>
        /// <param name="endDt">дата окончания выполнения скрипта. null — не записывать дату окончания</param>
        /// <returns>список команд для записи в БД</returns>
        public static List<string> OnScriptEnd(int scriptId, int fiderId, DateTime startDt, DateTime? endDt)
        {
            List<string> strResult = new List<string>();
            // Delete then insert leaves a single SCR_ row per object and script, in the format
            // getLastScriptDate parses.
            if (endDt != null)
            {
                string pName = "SCR_" + scriptId.ToString();
                strResult.Add(String.Format("DELETE FROM t_fidersparam WHERE idfiders = {0} AND paramname = '{1}';", fiderId, pName));
                strResult.Add(String.Format("INSERT INTO t_fidersparam VALUES ({0}, '{1}', '{2}');", fiderId, pName, ((DateTime)endDt).ToString(MainVar.cDTime)));
            }
            return strResult;
        }
	}
}
