/*
 * Reads the feeders a daily mailing task uses, computes the rounding "tails" for feeders and
 * groups, and builds archive request text from prepared feeder data. getFidersInfoByTask fills one
 * FiderInfo per task feeder, including its meter, direction masks, channel list and the
 * configuration-tree nodes above it. FiderTailsCalculation and GroupsTailsCalculation sum
 * half-hour values from d_GR30 over a date range and return what rounding would drop. The
 * setArchiv* methods append one DataArchReq record per value into a single string, and
 * GetAddFiderParams gathers tree-node parameters keyed by node type. Most results go through dbSet
 * tables named per query, so a later query with the same table name reuses that table.
 */
using ARM;
using ARM.Properties;
using Npgsql;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.Linq;

namespace MailServer.DB
{
    partial class dbManager
    {
        #region ФИДЕРЫ И ГРУППЫ С ТОЧКАМИ УЧЕТА
        /// <summary>
        /// Чтение информации о фидерах группы с точками учета, которые задействованы в автоматической рассылке
        /// </summary>
        /// <param name="inTaskId">Идентификатор ежедневной задачи</param>
        /// <returns></returns>
        private FiderInfo[] getFidersInfoByTask(int inTaskId, DateTime inDate)
        {
            // A task id of 0 means no task, and the method returns null instead of an empty array,
            // so callers must check for null.
            if (inTaskId != 0)
            {
                // Arguments map as {0} the formatted date for fGetidSchet, {1} the task id and {2}
                // the function prefix. The LEFT JOIN keeps feeders whose meter has no
                // BILLING_SERIAL parameter; for them "val" is DBNull and SerialBil becomes an
                // empty string.
                dmExecQry(dbSet, "ms_mailFiders", "\r\n" +
                                             "SELECT mm.subelement_id, tf.namefider, tf.idtypefider, tf.idtypecalc, ts.serial, mm.codeinmaket, tsp.val, mm.direction, mm.sortnum,\r\n" +
                                             "\tmm.draplus, mm.draminus, mm.drrplus, mm.drrminus, mm.qrone, mm.qrtwo, mm.qrthree, mm.qrfour, mm.usesufix\r\n" +
                                             "FROM ms_mailfiders mm, t_fiders tf, t_schet ts\r\n" +
                                             "LEFT JOIN t_schetparam tsp on tsp.paramname = 'BILLING_SERIAL' AND tsp.idschet = ts.idschet\r\nWHERE subelement_type = 'F' AND idtask = {1} AND mm.subelement_id = tf.idfiders AND ts.idschet = {2}fGetidSchet(mm.subelement_id, {0})",
                                                                 MainVar.StrToDateFormat(inDate.ToString(MainVar.cDT)), inTaskId, MainVar.FuncPrefix);
                
                DataTable tbl = dbSet.Tables["ms_mailFiders"];
                DataRowCollection rows = tbl.Rows;
                int i = 0;
                // The array is sized from the row count, and i moves forward once per row, so each
                // slot gets filled in query order.
                FiderInfo[] _FidersInfo = new FiderInfo[rows.Count];
                foreach (DataRow row in rows)
                {
                    _FidersInfo[i].FiderId = Int32.Parse(row["subelement_id"].ToString());
                    _FidersInfo[i].FiderName = row["namefider"].ToString();
                    _FidersInfo[i].FiderType = MainVar.ToFiderAccTypes(Int32.Parse(row["idtypefider"].ToString()));
                    _FidersInfo[i].FiderTypeCalc = MainVar.ToFiderAccCalcTypes(Int32.Parse(row["idtypecalc"].ToString()));
                    _FidersInfo[i].Serial = row["serial"].ToString();
                    _FidersInfo[i].CodeInMaket = row["codeinmaket"].ToString();
                    _FidersInfo[i].SerialBil = row["val"].ToString();
                    _FidersInfo[i].DonDr = Int32.Parse(row["direction"].ToString());
                    _FidersInfo[i].sortNum = Int32.Parse(row["sortnum"].ToString());
                    _FidersInfo[i].UseSufix = Convert.ToInt32(row["usesufix"]) == 1;

                    _FidersInfo[i].DrMask.DrAPlus = GetInt(row["draplus"].ToString());
                    _FidersInfo[i].DrMask.DrAMinus = GetInt(row["draminus"].ToString());
                    _FidersInfo[i].DrMask.DrRPlus = GetInt(row["drrplus"].ToString());
                    _FidersInfo[i].DrMask.DrRMinus = GetInt(row["drrminus"].ToString());

                    _FidersInfo[i].Quadrant.ROne = GetInt(row["qrone"].ToString());
                    _FidersInfo[i].Quadrant.RTwo = GetInt(row["qrtwo"].ToString());
                    _FidersInfo[i].Quadrant.RThree = GetInt(row["qrthree"].ToString());
                    _FidersInfo[i].Quadrant.RFour = GetInt(row["qrfour"].ToString());

                    // Only Calculated feeders get a channel list; channels_get returns one "dr"
                    // per row, and a null or empty result leaves Drs as it was.
                    if (_FidersInfo[i].FiderType == MainVar.FiderAccTypes.Calculated)
                    {
                        DataTable dr = dm.ExecQryNE("SELECT dr FROM {0}channels_get({1})", MainVar.FuncPrefix, _FidersInfo[i].FiderId);
                        if (dr != null && dr.Rows.Count > 0)
                            _FidersInfo[i].Drs.AddRange(dr.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["dr"])).ToList());
                    }

                    string q = string.Empty;

                    // The same recursive query is written per database type. It starts from the
                    // tree node whose objref is this feeder and that has type FIDER or CALCDATA,
                    // then follows parentref up to the root, so each row is one ancestor on the
                    // feeder's path.
                    if (MainVar.cDB_TYPE == "PG")
                    {
                        q = "WITH RECURSIVE tree(typedenom, idnode, parentref, lvl) as \r\n" +
                            "(\r\n" +
                            "SELECT typedenom, idnode, parentref, 0 FROM t_conftree WHERE objref = {0} AND (typedenom = 'FIDER' OR typedenom = 'CALCDATA')\r\n" +
                            "UNION ALL\r\n" +
                            "SELECT t_conftree.typedenom, t_conftree.idnode, t_conftree.parentref, tree.lvl FROM t_conftree \r\n" +
                            "INNER JOIN tree ON tree.parentref = t_conftree.idnode\r\n" +
                            ")\r\n" +
                            "SELECT typedenom, idnode, lvl FROM tree";
                    }
                    else if (MainVar.cDB_TYPE == "MS")
                    {
                        // The leading semicolon ends any earlier statement, because T-SQL requires
                        // that before a WITH clause.
                        q = ";WITH FiderIds (typedenom, idnode, parentref, lvl)\r\n" +
                            "AS\r\n" +
                            "(\r\n" +
                            "\tSELECT typedenom, idnode, parentref, 0 FROM t_conftree WHERE objref = {0} AND (typedenom = 'FIDER' OR typedenom = 'CALCDATA')\r\n" +
                            "\tUNION ALL\r\n" +
                            "\tSELECT t_conftree.typedenom, t_conftree.idnode, t_conftree.parentref, FiderIds.lvl FROM t_conftree\r\n" +
                            "\tINNER JOIN FiderIds ON FiderIds.parentref = t_conftree.idnode\r\n" +
                            ")\r\n" +
                            "SELECT typedenom, idnode, lvl FROM FiderIds";
                    }
                    else if (MainVar.cDB_TYPE == "ORA")
                    {
                        q = "WITH tree(typedenom, idnode, parentref, lvl) AS \r\n" +
                            "(\r\n" +
                            "SELECT typedenom, idnode, parentref, 0 FROM t_conftree WHERE objref = {0} AND (typedenom = 'FIDER' OR typedenom = 'CALCDATA')\r\n" +
                            "UNION ALL\r\n" +
                            "SELECT t_conftree.typedenom, t_conftree.idnode, t_conftree.parentref, tree.lvl FROM t_conftree \r\n" +
                            "INNER JOIN tree ON tree.parentref = t_conftree.idnode\r\n" +
                            ")\r\n" +
                            "SELECT typedenom, idnode, lvl FROM tree";
                    }

                    // The shared table "tblFidersPathNodes" is refilled for every feeder, so its
                    // rows only describe the current feeder while this loop runs.
                    dmExecQry(dbSet, "tblFidersPathNodes", q, _FidersInfo[i].FiderId);
                    foreach (DataRow r in dbSet.Tables["tblFidersPathNodes"].Rows)
                    {
                        // CALCDATA nodes are stored under the FIDER key, so calculated and
                        // ordinary feeders look the same to code that reads Grouping.
                        string key = r["typedenom"].ToString() == "CALCDATA" ? "FIDER" : r["typedenom"].ToString();
                        // Grouping keeps one node id per node type. When the path holds the same
                        // type twice, the row read later overwrites the earlier one.
                        if (_FidersInfo[i].Grouping.ContainsKey(key))
                            _FidersInfo[i].Grouping[key] = Convert.ToInt32(r["idnode"]);
                        else
                            _FidersInfo[i].Grouping.Add(key, Convert.ToInt32(r["idnode"]));
                    }

                    i++;
                }

                return _FidersInfo;
            }

            return null;
        }
        #endregion

        #region ОБЩИЕ ПРОЦЕДУРЫ
        public bool isUseMsArchiveData()
        {
            // The flag is read from t_sysparam on every call. Any value above zero turns archive
            // data on.
            return 0 < dm.GetNumberNE("select val from t_sysparam where paramname = 'USE_MS_ARCHIVEDATA'");
        }
        /// <summary>
        /// Процедура получения входных значений и начальной даты для расчета хвоста
        /// </summary>
        /// <param name="inID">код фидера или группы ТУ</param>
        /// <param name="inDr">направление для фидера. для групп ТУ не указывается</param>
        /// <param name="inIsFider">отображает, является ли inID фидером. Если false, то - группа ТУ</param>
        /// <param name="outInputTail">значение хвоста, введенного оператором</param>
        /// <param name="outStartingDate">Т.к. хвост может быть введен не для всего учетного периода, необходимо знать дату в пределах которой необходимо использовать значение хвоста, введенному оператором</param>
        private static void GetTailDateNInputValue(int inID, int inDr, bool inIsFider, out double outInputTail, out DateTime outStartingDate)
        {
            try
            {
                // Feeders use a per-direction parameter name, so direction 1 reads 'TAIL_IN_VAL1'.
                // Groups read plain 'TAIL_IN_VAL'. Any failure, including a missing row, gives an
                // input tail of 0.
                outInputTail = dm.GetFloat(
                    "select val from " + 
                    (inIsFider ? "t_fidersparam where idfiders" : "gr_groupparam where idgr") + 
                    " = {0} and paramname = 'TAIL_IN_VAL" + 
                    (inIsFider ? inDr.ToString() : "") + "'", inID);
            }
            catch (Exception)
            {
                outInputTail = 0;
            }


            try
            {
                // Both feeders and groups read 'TAIL_IN_DATE' with no direction suffix, so one
                // start date is shared by all directions of a feeder.
                outStartingDate = dm.GetDateTime(
                    "select val from " +
                    (inIsFider ? "t_fidersparam where idfiders" : "gr_groupparam where idgr") +
                    " = {0} and paramname = 'TAIL_IN_DATE'", inID);
            }
            catch (Exception)
            {
                try
                {
                    // If no tail date is stored, a feeder falls back to its data_set date from
                    // t_fiders. A group, or a feeder whose lookup also fails, gets
                    // DateTime.MinValue.
                    outStartingDate = inIsFider ? dm.GetDateTime("select data_set from t_fiders where idfiders = {0} ", inID) : DateTime.MinValue;
                }
                catch (Exception)
                {
                    outStartingDate = DateTime.MinValue;
                }
            }

            // Years before 1970 are shifted forward. DateTime.MinValue (year 1) gains 1969 years
            // and becomes 1970-01-01, which keeps the value usable as a lower bound in the SQL
            // range.
            if (outStartingDate.Year < 1970)
                outStartingDate = outStartingDate.AddYears(1970 - outStartingDate.Year);
        }

        /// <summary>
        /// Расчет конечных значений хвоста для фидера и направления
        /// </summary>
        /// <param name="Task">Задача, для которой делается расчет</param>
        /// <param name="inFider">Идентификатор фидера</param>
        /// <param name="inDr">Направление</param>
        /// <param name="inDate">Расчетная дата (если график, то 1-ое число месяца; если суточная ведомость - текущая дата)</param>
        /// <param name="outStepTailValue">Почасовое значение хвоста</param>
        /// <returns>Удалось ли рассчитать хвост</returns>
        public bool FiderTailsCalculation(MailTaskRecord Task, int inFider, int inDr, DateTime inDate, out double outStepTailValue)
        {
            outStepTailValue = 0;
            double originTail;
            DateTime startDate;

            // With TAILED_TRUNC, the sum starts at the operator's stored tail and its start date.
            // Every other rounding type starts from zero at the first day of inDate's month.
            if (Task.roundtype == ERoundType.TAILED_TRUNC)
            {
                GetTailDateNInputValue(inFider, inDr, true, out originTail, out startDate);
            }
            else
            {
                originTail = 0;
                startDate = new DateTime(inDate.Year, inDate.Month, 1);
            }

            DataSet tblDS = new DataSet();

            // GetDataField picks the value column from the task's loss and coefficient settings,
            // prefixed with the "gr." alias used below.
            string Val = GetDataField(Task.useLoss, Task.LossOnly, Task.useKoef, "gr.");

            // Rows with DT from startDate up to but not including inDate are summed for this
            // feeder and direction, and rows with rcode 202 are skipped. When the unit is MWt each
            // value is divided by 1000. coalesce turns an empty range into a total of 0.
            dmExecQry(tblDS, "getTailValue",
                "select coalesce(sum(real_val), 0) as total_tail from (select " +
                Val + (Task.energyUnit == EnergyUnits.MWt ? "/1000" : "") +
                " as real_val FROM t_fiders fid, d_GR30 gr WHERE gr.idFiders = {0} and gr.Dr = {1} and gr.DT >= {2} and gr.DT < {3} and fid.idfiders = gr.idFiders and gr.rcode <> 202) sq ",
                inFider, inDr, MainVar.StrToDateFormat(startDate.ToString(MainVar.cDT)), MainVar.StrToDateFormat(inDate.ToString(MainVar.cDT)));

            DataTable tbl = tblDS.Tables["getTailValue"];
            DataRowCollection rows = tbl.Rows;
            // A missing result row counts as failure; outStepTailValue stays 0 from the start of
            // the method.
            if (rows.Count == 0)
                return false;
            // The tail is measured on the database total plus the operator's input tail. That
            // input tail is 0 unless the task uses TAILED_TRUNC.
            outStepTailValue = (Double.Parse(rows[0]["total_tail"].ToString()) + originTail);
            if (Task.roundtype == ERoundType.TAILED_TRUNC)
            {
                // For truncation, the tail is the part MainVar.TruncTo removes at roundplace
                // digits, which keeps the sign of the total.
                outStepTailValue = outStepTailValue - MainVar.TruncTo(outStepTailValue, Task.roundplace);
            }
            else
            {
                // For normal rounding the tail is value minus its rounded form. With roundplace 2,
                // 12.3456 rounds to 12.35, giving a tail of -0.0044; a value exactly on the
                // midpoint rounds away from zero.
                outStepTailValue = outStepTailValue - Math.Round(outStepTailValue, Task.roundplace, MidpointRounding.AwayFromZero);
            }
            // Rounding the difference to six places removes binary floating-point noise from the
            // subtraction, so -0.0044 does not come back as -0.00439999….
            outStepTailValue = Math.Round(outStepTailValue, 6, MidpointRounding.AwayFromZero);
            return true;
        }

        /// <summary>
        /// Расчет конечных значений хвоста для группы
        /// </summary>
        /// <param name="inTask">Задача, для которой производится расчет</param>
        /// <param name="inGroup">Группа, для которой производится расчет</param>
        /// <param name="inDate">Расчетная дата (если график, то 1-ое число месяца; если с/в, то текущая дата)</param>
        /// <param name="inIntegration">Интегрирование для группы. для графика значение 60</param>
        /// <param name="outStepTailValue">Почасовое значение хвоста</param>
        /// <returns>Удалось ли рассчитать хвост</returns>
        private bool GroupsTailsCalculation(MailTaskRecord inTask, int inGroup, DateTime inDate, int inIntegration, out double outStepTailValue)
        {
            outStepTailValue = 0;

            // Groups do not support truncating tails, so a TAILED_TRUNC task is stopped with an
            // exception before any query runs.
            if (inTask.roundtype == ERoundType.TAILED_TRUNC)
            {
                throw new Exception(CommonResource.logRoundGroup);
            }

            double originTail = 0;
            // Group tails always run from the first day of inDate's month up to inDate, with no
            // stored operator input.
            string startDateStr = MainVar.DateToDateFormat(new DateTime(inDate.Year, inDate.Month, 1));
            string inDateStr = MainVar.DateToDateFormat(inDate);

            DataSet tblDS = new DataSet();

            string indTransformQuery;
            // new_ind is the slot index used to group half-hour rows. At 30 minutes each half-hour
            // index is its own slot; any value other than 30 or 60 throws.
            switch (inIntegration)
            {
                case 30:
                    indTransformQuery = "ind";
                    break;
                case 60:
                    // At 60 minutes two half-hours merge into one hour. Index 1 gives 1 and 2
                    // gives 1.5, both truncated to 1; 3 gives 2 and 4 gives 2.5, both truncated to
                    // 2.
                    indTransformQuery = "trunc(((ind-1)/2)+1)";
                    if (Config.Instance.DB_TYPE == "MS")
                    {
                        // On SQL Server, round with a nonzero third argument truncates, which
                        // matches trunc on the other databases.
                        indTransformQuery = "round(((ind-1)/2)+1, 0, 1)";
                    }
                    break;
                default:
                    throw new Exception(string.Format(CommonResource.logRoundGrAbort, inIntegration));
            }

            // Two value expressions are built because member feeders use alias "d." and bypass
            // feeders use alias "d2.".
            string Val = GetDataField(inTask.useLoss, inTask.LossOnly, inTask.useKoef, "d.");
            string BypassVal = GetDataField(inTask.useLoss, inTask.LossOnly, inTask.useKoef, "d2.");

            // Subquery bb sums the group members per day and slot, with each value multiplied by
            // its znak sign from gr_sostav. Subquery bf sums the bypass feeder from gr_descr per
            // day and slot and counts its zero readings. A slot adds 0 when a bypass feeder exists
            // and has any zero reading. Otherwise its value, converted to MWt if needed, is
            // rounded to 5 places and summed. When a slot has no bypass row, the left join leaves
            // idBypassFider null, the condition is not true, and the member value is used.
            string query = "select sum(case when bf.idBypassFider != 0 and bf.ZeroData > 0 then 0.0 else cast(round(" +
                (Config.Instance.DB_TYPE == "MS" ? "" : "cast(") + "bb.real_val" + (inTask.energyUnit == EnergyUnits.MWt ? "/1000" : "") +
                (Config.Instance.DB_TYPE == "MS" ? "" : " as numeric)") + ",5) as float)  end) as sum_val from (" +
                " select " + (Config.Instance.DB_TYPE == "MS" ? "dateadd(day,datediff(day,0,dt),0)" : "cast(dt as date)") + " as ddt, " +
                "sum(" + Val + "*g.znak) as real_val, " + indTransformQuery + " as new_ind from d_gr30 d, gr_sostav g where g.idgr=" +
                inGroup + " and d.dt>=" + startDateStr + " and d.dt<" + inDateStr + " and d.idFiders=g.idfiders and d.dr=g.dr "+
                "group by " + (Config.Instance.DB_TYPE == "MS" ? "dateadd(day,datediff(day,0,dt),0), " + indTransformQuery : "ddt, new_ind ") + ") bb " +
                "left join (" +
                " select " + (Config.Instance.DB_TYPE == "MS" ? "dateadd(day,datediff(day,0,dt),0)" : "cast(dt as date)") + " as ddt, sum(" + BypassVal + ") as real_val, " +
                indTransformQuery + " as new_ind, g2.idBypassFider," +
                "sum(case when d2.real_val = 0 then 1 else 0 end) as ZeroData" +
                " from d_gr30 d2, gr_descr g2 where g2.idgr=" + inGroup + " and d2.dt>=" + startDateStr + " and d2.dt<" + inDateStr + " and d2.idFiders=g2.idbypassfider " +
                "and d2.dr=g2.bfdirection " +
                " group by " + (Config.Instance.DB_TYPE == "MS" ? "dateadd(day,datediff(day,0,dt),0), " + indTransformQuery : "ddt, new_ind") + ", g2.idBypassFider" +
                " ) as bf" +
                " on bb.ddt=bf.ddt and bb.new_ind=bf.new_ind "
                ;

            dmExecQry(tblDS, "getTailValue", query, inGroup, MainVar.StrToDateFormat(inDate.ToString(MainVar.cDT)), MainVar.StrToDateFormat("tf_date.val"));

            DataTable tbl = tblDS.Tables["getTailValue"];
            DataRowCollection rows = tbl.Rows;
            if (rows.Count == 0)
                return false;
            // If no rows fall in the range, SUM returns NULL, which is read as a total of 0.
            double total = rows[0]["sum_val"] is DBNull ? 0 : Double.Parse(rows[0]["sum_val"].ToString());
            outStepTailValue = total + originTail;
            if (inTask.roundtype == ERoundType.TAILED_TRUNC)
            {
                outStepTailValue = outStepTailValue - MainVar.TruncTo(total + originTail, inTask.roundplace);
            }
            else
            {
                outStepTailValue = outStepTailValue - Math.Round(total + originTail, inTask.roundplace, MidpointRounding.AwayFromZero);
            }
            // As for feeders, six-place rounding removes floating-point noise left by the
            // subtraction.
            outStepTailValue = Math.Round(outStepTailValue, 6, MidpointRounding.AwayFromZero);
            return true;
        }

        #endregion
    
        #region ФОРМИРОВАНИЕ ДАННЫХ ДЛЯ АРХИВА
        /// <summary>
        /// Builds request text from List&lt;fiders_GR_info&gt;. When archive data is turned off in
        /// t_sysparam, the result is an empty string; only 25 or 50 values per feeder are accepted.
        /// </summary>
        public string setArchivDataGPRequest(List<fiders_GR_info> inFidersList, MailTaskRecord inTask, int inDataCnt)
        {
            StringBuilder query = new StringBuilder();
            if (!isUseMsArchiveData()) return "";
            switch (inDataCnt)
            {
                // Each feeder adds one total record with data_mask 0 and status 0, then one record
                // per value.
                case 25:
                case 50:
                    foreach (fiders_GR_info fiderInfo in inFidersList)
                    {
                        //Общее
                        query.Append(string.Format(Program.dbManager.DataArchReq,
                                                     inTask.IDSession,//session_key
                                                     fiderInfo.CodeInMaket.ToString() + fiderInfo.dr,//measurement_kind
                                                     0,//data_mask,
                                                     fiderInfo.val_summ,//data_value
                                                     0,//status
                                                     fiderInfo.IdFiders,
                                                     fiderInfo.dr));
                        //Неравномерно суточные
                        for (int i = 0; i < inDataCnt; i++)
                        {
                            // data_mask is i + inDataCnt - 24. With 25 values the masks run 1..25,
                            // and with 50 values they run 26..75, so the two layouts never share a
                            // mask. measurement_kind is CodeInMaket joined to dr as text, so code
                            // "12" with dr 1 gives "121".
                            query.Append(string.Format(Program.dbManager.DataArchReq,
                                                   inTask.IDSession,//session_key
                                                   fiderInfo.CodeInMaket.ToString() + fiderInfo.dr,//measurement_kind
                                                   i + inDataCnt - 24,//data_mask,
                                                   fiderInfo.val[i].val,//data_value
                                                   fiderInfo.val[i].rcode,//status
                                                   fiderInfo.IdFiders,
                                                   fiderInfo.dr));
                        }
                    }
                    return query.ToString();
                default:
                    // Any other count returns a formatted message from CommonResource instead of
                    // request text. Callers get a string in both cases.
                    return string.Format(CommonResource.logErrParam, "inDataCnt", "setArchivDataRequest");
            }
        }

        /// <summary>
        /// The same layout is built from an ArrayList whose items must be fiders_GR_UPPD_info,
        /// since the foreach cast throws for any other type. Values come from val and rcs, and
        /// Channel is used in place of CodeInMaket.
        /// </summary>
        public string setArchivDataGPRequest(ArrayList inFidersList, MailTaskRecord inTask, int inDataCnt)
        {
            StringBuilder query = new StringBuilder();

            if (!isUseMsArchiveData()) return "";

            switch (inDataCnt)
            {
                case 25:
                case 50:
                    foreach (fiders_GR_UPPD_info fiderInfo in inFidersList)
                    {
                        // The direction sign is dropped, so Dr -2 and 2 both give measurement_kind
                        // suffix "2" and the same direction argument.
                        int Dr = Math.Abs(fiderInfo.Dr);

                        query.Append(string.Format(Program.dbManager.DataArchReq,
                                                       inTask.IDSession,//session_key
                                                       fiderInfo.Channel.ToString() + Dr.ToString(),//measurement_kind
                                                       0,//data_mask,
                                                       fiderInfo.summ_val.ToString(),//data_value
                                                       0,//status
                                                       fiderInfo.IdFiders,
                                                       Dr));
                        // Mask numbering matches the other overload: 1..25 for 25 values and
                        // 26..75 for 50.
                        for (int ii = 0; ii < inDataCnt; ii++)
                        {
                            // Per-value records are appended only for feeders with a positive id.
                            // The total record above is appended whatever the id is.
                            if (fiderInfo.IdFiders > 0)
                            {
                                query.Append(string.Format(Program.dbManager.DataArchReq,
                                                           inTask.IDSession,//session_key
                                                           fiderInfo.Channel.ToString() + Dr.ToString(),//measurement_kind
                                                           ii + inDataCnt - 24,//data_mask,
                                                           fiderInfo.val[ii].ToString(),//data_value
                                                           fiderInfo.rcs[ii],//status
                                                           fiderInfo.IdFiders,
                                                           Dr));
                            }
                            else
                            {
                                // For a feeder id of 0 or less, each would-be record is written to
                                // the console log under the task's transport id and is left out of
                                // the result.
                                WWErrors.ToConsole(1,
                                                   inTask.IDTransport,
                                                   CommonResource.logAddArchiveDataError,
                                                   string.Format(Program.dbManager.DataArchReq,
                                                                 inTask.IDSession,//session_key
                                                                 fiderInfo.Channel.ToString() + Dr.ToString(),//measurement_kind
                                                                 ii + inDataCnt - 24,//data_mask,
                                                                 fiderInfo.val[ii].ToString(),//data_value
                                                                 fiderInfo.rcs[ii],//status
                                                                 fiderInfo.IdFiders,
                                                                 Dr));

                            }
                        }
                    }
                    return query.ToString();
                default:
                    return string.Format(CommonResource.logErrParam, "inDataCnt", "setArchivDataRequest");
            }
        }

        /// <summary>
        /// Each autoread feeder gives exactly four records, with data_masks 76..79 carrying
        /// Zn1..Zn4 formatted by the task's number_mask. This method does not check
        /// isUseMsArchiveData, so it builds text even when archive data is turned off.
        /// </summary>
        public string setArchivDataAutoreadRequest(List<fiders_AUTOREAD_info> inFidersList, MailTaskRecord inTask)
        {
            StringBuilder query = new StringBuilder();
            foreach (fiders_AUTOREAD_info fiderInfo in inFidersList)
            {
                query.Append(string.Format(Program.dbManager.DataArchReq,
                                                   inTask.IDSession,//session_key
                                                   fiderInfo.SerialNumber + fiderInfo.dr,//measurement_kind
                                                   76,//data_mask,
                                                   fiderInfo.Zn1.ToString(inTask.number_mask),//data_value
                                                   0,//status
                                                   fiderInfo.idFider,
                                                   fiderInfo.dr));
                query.Append(string.Format(Program.dbManager.DataArchReq,
                                                   inTask.IDSession,//session_key
                                                   fiderInfo.SerialNumber + fiderInfo.dr,//measurement_kind
                                                   77,//data_mask,
                                                   fiderInfo.Zn2.ToString(inTask.number_mask),//data_value
                                                   0,//status
                                                   fiderInfo.idFider,
                                                   fiderInfo.dr));
                query.Append(string.Format(Program.dbManager.DataArchReq,
                                                   inTask.IDSession,//session_key
                                                   fiderInfo.SerialNumber + fiderInfo.dr,//measurement_kind
                                                   78,//data_mask,
                                                   fiderInfo.Zn3.ToString(inTask.number_mask),//data_value
                                                   0,//status
                                                   fiderInfo.idFider,
                                                   fiderInfo.dr));
                query.Append(string.Format(Program.dbManager.DataArchReq,
                                                   inTask.IDSession,//session_key
                                                   fiderInfo.SerialNumber + fiderInfo.dr,//measurement_kind
                                                   79,//data_mask,
                                                   fiderInfo.Zn4.ToString(inTask.number_mask),//data_value
                                                   0,//status
                                                   fiderInfo.idFider,
                                                   fiderInfo.dr));
            }
            return query.ToString();
        }
        #endregion
        /// <summary>
        /// Returns typed parameter values for the given tree nodes as (node type, parameter name,
        /// value) entries, always ending with a "Dt" entry when any query runs.
        /// </summary>
        private List<AddFiderParam> GetAddFiderParams(IEnumerable<string> groupings, IEnumerable<string> valueDenoms, IEnumerable<int> nodeIds, DateTime date)
        {
            List<AddFiderParam> result = new List<AddFiderParam>();

            // With no node types or no node ids, the method returns an empty list at once, and
            // that list does not contain the "Dt" entry.
            if (groupings.Count() == 0 || nodeIds.Count() == 0)
                return result;

            // Placeholders are {0} the quoted node types, {1} the quoted parameter names and {2}
            // the node ids. The first part always returns each node's sortnum as an INT "SortNum"
            // entry.
            string query = "SELECT CASE t.typedenom WHEN 'CALCDATA' THEN 'FIDER' ELSE t.typedenom END as typedenom, 'SortNum' as paramdenom, cast(t.sortnum as varchar) as paramval, 'INT' as type FROM t_conftree t WHERE idnode in ({2})";
            // "Name" is read from t_conftree.nodename and not from t_nodeparam. This part keeps
            // the raw typedenom and does not map CALCDATA to FIDER.
            if (valueDenoms.Contains("Name"))
            {
                query += "\r\nUNION ALL\r\nSELECT t.typedenom, 'Name' as paramdenom, cast(t.nodename as varchar) as paramval, 'STR' as type FROM t_conftree t WHERE idnode in ({2})";
            }
            // The t_nodeparam part is added only when some requested name is not "Name". It keeps
            // rows whose node type is in groupings and whose parameter is declared for that type
            // in sp_typenodeparamset.
            if (valueDenoms.Any(s => s != "Name"))
            {
                query +=
                    "\r\nUNION ALL\r\n" +
                    "SELECT CASE t.typedenom WHEN 'CALCDATA' THEN 'FIDER' ELSE t.typedenom END as typedenom, p.paramdenom, p.paramval, paramtype as type\r\n" +
                    "FROM t_conftree t, t_nodeparam p, sp_typenodeparam s, sp_typenodeparamset st\r\n" +
                    "WHERE t.typedenom in ({0}) AND t.idnode = p.idnode AND s.paramdenom = p.paramdenom AND t.typedenom = st.typedenom\r\n" +
                    "\tAND s.paramdenom = st.paramdenom AND p.paramdenom in ({1}) AND p.idnode in ({2})";
            }

            // Text values are wrapped in single quotes, embedded quotes are doubled, and a null
            // becomes ''. Node ids are plain integers, so they go in unquoted.
            dmExecQry(dbSet, "tblAddFiderParams", query,
                String.Join(",", groupings.Select(k => "'" + (k ?? "").Replace("'", "''") + "'").ToArray()),
                String.Join(",", valueDenoms.Select(d => "'" + (d ?? "").Replace("'", "''") + "'").ToArray()),
                String.Join(",", nodeIds.Select(v => v.ToString()).ToArray())
                );

            dbSet.Tables["tblAddFiderParams"].Rows.Cast<DataRow>().ToList().ForEach(r =>
            {
                object val;
                // The parameter type picks the conversion: INT and VOC become int, NUM becomes
                // double, and a failed conversion gives 0. STR and any unknown type stay text.
                switch (r["type"].ToString())
                {
                    case "INT":
                        try { val = Convert.ToInt32(r["paramval"]); } catch { val = 0; }
                        break;
                    case "NUM":
                        try { val = Convert.ToDouble(r["paramval"]); } catch { val = 0; }
                        break;
                    case "VOC":
                        try { val = Convert.ToInt32(r["paramval"]); } catch { val = 0; }
                        break;
                    case "STR":
                        val = r["paramval"].ToString();
                        break;
                    default:
                        val = r["paramval"].ToString();
                        break;
                }
                result.Add(new AddFiderParam(r["typedenom"].ToString(), r["paramdenom"].ToString(), val));
            });

            // The report date, with its time part removed, is added as a last pseudo-parameter so
            // it can be looked up like any other value.
            result.Add(new AddFiderParam("Dt", "Dt", date.Date));

            return result;
        }
        /// <summary>
        /// Same as the full overload, with DataPreroundKoef 1 and an empty string list.
        /// </summary>
        public List<fiders_GR_info> getFiderDataGR(MailTaskRecord Task, DateTime date, bool UseHour25, bool ShowEmptyDailyData, int IntegratedMinutes)
        {
            return getFiderDataGR(Task, date, UseHour25, ShowEmptyDailyData, IntegratedMinutes, 1, new List<string>());
        }
        /// <summary>
        /// Same as the full overload, with an empty string list.
        /// </summary>
        public List<fiders_GR_info> getFiderDataGR(MailTaskRecord Task, DateTime date, bool UseHour25, bool ShowEmptyDailyData, int IntegratedMinutes, int DataPreroundKoef)
        {
            return getFiderDataGR(Task, date, UseHour25, ShowEmptyDailyData, IntegratedMinutes, DataPreroundKoef, new List<string>());
        }
    }
}
