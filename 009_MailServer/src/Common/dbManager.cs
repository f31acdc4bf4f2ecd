/*
 * Builds SQL text and reads per-interval meter data for mail tasks into FiderGrInfo records. The
 * one-day GetFiderDataGR runs a single query per fider and places the rows into time slots,
 * applying the task's scaling and rounding. It then checks data integrity and attaches groupings
 * and extra parameters from GetAddFiderParams. When the task has groups, it also adds one summed
 * record per group. The shifted overload calls the one-day method for two consecutive days and
 * blanks the slots that fall outside the shifted day. setArchivDataAutoreadRequest separately
 * turns autoread readings into concatenated DataArchReq statements.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using ARM;
using ARM.Properties;
using ARM.UI;


namespace Common
{
    

    internal partial class dbManager
    {
        /// <summary>
        /// Получение запросов для автономных наборов данных.
        /// </summary>
        /// <param name="inFidersList">Список id и кодов счетчиков.</param>
        /// <param name="inTask">Задание на отправку.</param>
        /// <returns></returns>
        public string setArchivDataAutoreadRequest(List<fiders_AUTOREAD_info> inFidersList, MailTaskRecord inTask)
        {

            // When IsUseMsArchiveData returns false, the caller gets an empty string and no
            // statements are built.
            if (!IsUseMsArchiveData())
                return string.Empty;

            var sb = new StringBuilder();
            foreach (var inItem in inFidersList)
            {
                // Each entry adds four DataArchReq statements, one per Zn1..Zn4 value with the
                // codes 76, 77, 78 and 79. Every value is formatted with the task's NumberMask,
                // and the session id, FiderId and Dr are repeated in each statement. An empty list
                // yields an empty string.
                sb.Append
                (
                        string.Format(ARM.Program.dbManager.DataArchReq, inTask.IdSession, inItem.SerialNumber + inItem.Dr, 76, inItem.Zn1.ToString(inTask.NumberMask), 0, inItem.FiderId, inItem.Dr) +
                        string.Format(ARM.Program.dbManager.DataArchReq, inTask.IdSession, inItem.SerialNumber + inItem.Dr, 77, inItem.Zn2.ToString(inTask.NumberMask), 0, inItem.FiderId, inItem.Dr) +
                        string.Format(ARM.Program.dbManager.DataArchReq, inTask.IdSession, inItem.SerialNumber + inItem.Dr, 78, inItem.Zn3.ToString(inTask.NumberMask), 0, inItem.FiderId, inItem.Dr) +
                        string.Format(ARM.Program.dbManager.DataArchReq, inTask.IdSession, inItem.SerialNumber + inItem.Dr, 79, inItem.Zn4.ToString(inTask.NumberMask), 0, inItem.FiderId, inItem.Dr)
                    );

            }

            // No separator is inserted between the statements here, so how they are separated
            // depends entirely on the DataArchReq template.
            return sb.ToString();
        }

        #region Сервис по поиск точек
        /// <summary>
        /// Получение всех параметров, в зависимости от поиска по указанной периодичности.
        /// </summary>
        /// <param name="groupings">Параметры запрашиваемой группировки.</param>
        /// <param name="valueDenoms">Запрашиваемые обозначения параметров группировки.</param>
        /// <param name="nodeIds">Подходящие под поиск узлы.</param>
        /// <param name="date">Запрашиваемая дата.</param>
        /// <param name="postachId">Узел, определяющий ид узла с данными о поставщике.</param>
        /// <param name="companyId">Узел, определяющий ид узла с данными компании потребителя.</param>
        /// <param name="osrId">Узел, определяющий ид узла с данными ОСР.</param>
        /// <returns>Список значений параметров группировки.</returns>
        public List<AddParam> GetAddFiderParams(IEnumerable<string> groupings, IEnumerable<string> valueDenoms,
            IEnumerable<int> nodeIds, DateTime date, int postachId = 0, int companyId = 0, int osrId = 0)
        {
            //Параметры, определяющие дату период актуальности
            var dateVal = new AddParam("Dt", "Dt", date, date, 0);
            // The Dt entry is always first in the result and is what the early return below hands
            // back when there is nothing to look up.
            var addParams = new List<AddParam> { dateVal };

            //Если параметров или подходящих под поиск групп не обнаружено возвращаем основные параметры с датами
            if (groupings == null || groupings.Count() == 0 || valueDenoms == null
                || valueDenoms.Count() == 0 || nodeIds == null || nodeIds.Count() == 0)
                return addParams;

            //Для расчета нетто т.д. необходимо добавить параметр РДД
            if (groupings.Contains("FIDER") && !groupings.Contains("CALCDATA"))
                groupings = groupings.Union(new[] { "CALCDATA" });

            //Получение значний параметров группировки
            string query =
@"
SELECT CASE t.typedenom WHEN 'CALCDATA' THEN 'FIDER' ELSE t.typedenom END as typedenom, 'SortNum' as paramdenom, cast(t.sortnum as varchar) as paramval, 'INT' as type, {0} as dateval
FROM t_conftree t WHERE idnode in ({1})";
            // The first SELECT always returns a SortNum row for each requested node. The Name part
            // is appended only when Name is requested. The relabelling of CALCDATA as FIDER makes
            // the rows of the added CALCDATA grouping appear under FIDER.
            if (valueDenoms.Contains("Name"))
                query += 
@"
UNION ALL
SELECT CASE t.typedenom WHEN 'CALCDATA' THEN 'FIDER' ELSE t.typedenom END as typedenom, 'Name' as paramdenom, cast(t.nodename as varchar) as paramval, 'STR' as type, {0} as dateval
FROM t_conftree t WHERE idnode in ({1})";
            // The nodeparam part runs only when at least one denom other than Name is requested.
            // Placeholder {1} receives the node ids joined with commas (ids 5 and 7 give "5, 7"),
            // {3} and {4} receive the quoted groupings and denoms, and {2} receives the function
            // prefix.
            if (valueDenoms.Any(s => s != "Name")) 
                query += @"
UNION ALL
SELECT CASE t.typedenom WHEN 'CALCDATA' THEN 'FIDER' ELSE t.typedenom END as typedenom, p.paramdenom, {2}nodeparam(t.idnode, p.paramdenom, {0}) as paramval, s.paramtype, p.dateval
FROM t_conftree t, t_nodeparam p, sp_typenodeparam s, sp_typenodeparamset st
WHERE t.typedenom in ({3}) AND t.idnode = p.idnode AND s.paramdenom = p.paramdenom AND t.typedenom = st.typedenom
AND s.paramdenom = st.paramdenom AND p.paramdenom in ({4}) AND p.idnode in ({1})";
        
            //Заполняем необходимые параметры для формирования вопроса к БД
            query = string.Format(query, MainVar.DateToDateFormat(date), string.Join(", ", nodeIds.Select(v => v.ToString()))
                , MainVar.FuncPrefix, string.Join(", ", groupings.Select(k => k.Qt())), string.Join(", ", valueDenoms.Select(d => d.Qt())));
            //Запрашиваем группы с сервера
            addParams.AddRange(dm.ExecQryNE(query).Rows.Cast<DataRow>().Select(row => new AddParam(row["typedenom"] as string, row["paramdenom"] as string
                    , row["paramval"], row["type"] as string, GetDateTimeByDbType(row["dateval"]))));

            //Если заданы узлы для ДТС или КИСТ, то дополнительно запрашиваем параметры с этих узлов
            if (groupings.Contains("POSTACH") && postachId > 0)
                addParams.AddRange(GetNodeParams(postachId, "POSTACH", date));
            // Like POSTACH, the CompanyInfo and OSR nodes are read separately only when their
            // grouping key is present and the id is positive. The default of 0 skips them.
            if (groupings.Contains("CompanyInfo") && companyId > 0)
                addParams.AddRange(GetNodeParams(companyId, "CompanyInfo", date));
            if (groupings.Contains("OSR") && osrId > 0)
                addParams.AddRange(GetNodeParams(osrId, "OSR", date));

            // Result order: the Dt entry, then the query rows, then the POSTACH, CompanyInfo and
            // OSR node parameters in that order.
            return addParams;
        }

        #endregion



        #region Получение данных по точкам
        /// <summary>
        /// Получение отсчетов по точкам учета за сутки, сдвинутые на заданное количество часов.
        /// </summary>
        /// <param name="task">Задание, на основе которог производятся корректировки.</param>
        /// <param name="date">Дата.</param>
        /// <param name="h25">Признак использования 25-го часа.</param>
        /// <param name="showEmptyDailyData">Признак необходимости отображения точек без данных за сутки.</param>
        /// <param name="integration">Интегратор, 30 - получасовки, 15 - получетвертьчасовки.</param>
        /// <param name="dataKoef">Коэффициет корректировки значений.</param>
        /// <param name="isForecast">Признак необходимости корректиовки значений.</param>
        /// <param name="addParams">Дополнительные группы,под которые подходит точка.</param>
        /// <param name="grHoursShift">Сдвиг начала суток в часах.</param>
        /// <param name="toDayEnd">Признак получения данных только до конца текущих суток.</param>
        /// <returns>Список точек учета за сутки.</returns>
        public List<FiderGrInfo> GetFiderDataGR(MailTaskRecord task, DateTime date, bool h25, bool showEmptyDailyData,
            int integration, int dataKoef, bool isForecast, List<string> addParams, double grHoursShift, bool toDayEnd)
        {
            // The unshifted day is fetched first, and a zero shift returns it unchanged.
            var list = GetFiderDataGR(task, date, h25, showEmptyDailyData, integration, dataKoef, isForecast, addParams);
            if (grHoursShift == 0)
                return list;

            //обнуляем значения до начала сдвинутых суток
            foreach (var fiderInfo in list)
            {
                // The number of leading slots to blank depends on integration. With 30 and a
                // 3-hour shift, 6 slots (0..5) are blanked; with 15, 12 slots. Any other
                // integration uses the shift truncated to whole hours.
                for (var i = 0; i < (integration == 30 ? grHoursShift * 2 : integration == 15 ? grHoursShift * 4 : (int)grHoursShift); i++)
                {
                    // Only the slot is blanked. SumVal keeps the value computed by the one-day
                    // call.
                    fiderInfo.Val[i].DataPresent = false;
                    fiderInfo.Val[i].RealVal = fiderInfo.Val[i].Val = 0;
                    fiderInfo.Val[i].StrVal = string.Empty;
                }
            }

            // With toDayEnd set, only the base day's records are returned, with their leading
            // slots blanked.
            if (toDayEnd)
                return list;

            //данные следующих суток до окончания сдвинутых суток
            var nextDayList = GetFiderDataGR(task, date.AddDays(1), h25, showEmptyDailyData, integration, dataKoef, isForecast, addParams);
            // On the next day, every slot from the shift index onward is blanked, so only the
            // first shift hours remain. For integration 30 with a 3-hour shift, slots 0..5 are
            // kept and 6 to the end are cleared.
            foreach (var fiderInfo in nextDayList)
            {
                for (var i = integration == 30 ? (int)(grHoursShift * 2) : integration == 15 ? (int)(grHoursShift * 4) : (int)grHoursShift; i < fiderInfo.Val.Length; i++)
                {
                    fiderInfo.Val[i].DataPresent = false;
                    fiderInfo.Val[i].RealVal = fiderInfo.Val[i].Val = 0;
                    fiderInfo.Val[i].StrVal = string.Empty;
                }
            }

            // Next-day records are appended as separate entries and are not merged or re-sorted,
            // so the same fider and Dr can appear twice: base day first, then next day.
            list.AddRange(nextDayList);
            return list;
        }

        /// <summary>
        /// Получение отсчетов по точкам учета за одни сутки.
        /// </summary>
        /// <param name="task">Задание, на основе которог производятся корректировки.</param>
        /// <param name="date">Дата.</param>
        /// <param name="h25">Признак использования 25-го часа.</param>
        /// <param name="showEmptyDailyData">Признак необходимости отображения точек без данных за сутки.</param>
        /// <param name="integration">Интегратор, 30 - получасовки, 15 - получетвертьчасовки.</param>
        /// <param name="dataKoef">Коэффициет корректировки значений.</param>
        /// <param name="isForecast">Признак необходимости корректиовки значений.</param>
        /// <param name="addParams">Дополнительные группы,под которые подходит точка.</param>
        /// <returns>Список точек учета за сутки.</returns>
        public List<FiderGrInfo> GetFiderDataGR(MailTaskRecord task, DateTime date, bool h25, bool showEmptyDailyData,
            int integration, int dataKoef = 1, bool isForecast = false, List<string> addParams = null)
        {
            // A null addParams is replaced so that GetAddFiderParams always receives a list.
            if (addParams == null)
                addParams = new List<string>();

            // A TaskId of 0 skips all data loading below, so the method returns an empty list
            // (after any compensation update).
            var period = task.TaskId;

            var list = new List<FiderGrInfo>();

            // значение округления, для хвостов и т.п.
            double add = 0;

            // сформируем тип значения
            string type = GetDataField(task.UseLoss, task.LossOnly, task.UseKoef, "gr.", false, isForecast);

            // сформируем номер получеса/получаса в сутках
            string ind;
            // dataIntervalsCountInDay is the slot index where extra-hour rows begin. 48 for 30, 24
            // for 60, 96 for 15.
            int dataIntervalsCountInDay;
            switch (integration)
            {
                case 30:
                    ind = "ind";
                    dataIntervalsCountInDay = 48;
                    break;
                case 60:
                    // Hourly data folds the half-hour index into an hour number in SQL. ind 3
                    // gives ((3-1)/2)+1 = 2, and ind 4 gives 2.5, truncated to 2. The MS form uses
                    // round with a nonzero third argument, which truncates.
                    ind = Config.Instance.DB_TYPE == "MS" ? "round(((ind - 1) / 2) + 1, 0, 1)" : "trunc(((ind - 1) / 2) + 1)";
                    dataIntervalsCountInDay = 24;
                    break;
                case 15:
                    ind = "ind";
                    // With 15 the query still returns half-hour indexes. Each row is later split
                    // into two quarter slots, so the extra-hour cursor below starts at 96/2 = 48.
                    dataIntervalsCountInDay = 96;
                    break;
                default:
                    // Any other integration is logged and aborts the whole call with an exception.
                    WWErrors.ToConsole(1, task.TransportId, CommonResource.logProcFiderData, integration.ToString(), "");

                    throw new Exception(CommonResource.logProcFiderDataAbort);
            }

            //при необходимости компенсации политры
            if(!task.IsFiderListFromRP && task.AutoCompensation){
                //получаем данные из базы по началу месяца
                DateTime monthBegin = date.Date.AddDays(1 - date.Day);
                DataSet archive = new DataSet();
                string compensationreq = @"
select comp.* from ms_compensation comp, ms_archive arch 
where comp.src_idarc_ref = arch.idarc and arch.idtask = {0} and arch.dtdata >= {1} and arch.dtdata < {2} and comp.dst_idarc_ref is null
";
                // Selects compensation rows for this task whose source archive falls from the
                // month's first day up to, but excluding, the requested date and that have no
                // destination yet. For a date on the 1st, the range is empty.
                DataTable tableArch = dm.ExecQryNE(compensationreq, task.TaskId, MainVar.DateToDateFormat(monthBegin), MainVar.DateToDateFormat(date.Date));
                // The current session id becomes the destination written into every matched
                // compensation row.
                int id_arch = task.IdSession;
                DataRow[] res = tableArch.Select();
                
                String req = "";
                // One update per row is built, keyed by source id, fidersid and directionid. The
                // statements are joined with "; " and sent as a single batch only when at least
                // one row was found.
                for (int i =  0; i < res.Length; i++) {
                    Console.WriteLine(res[i][0]);
                    double current_data = double.Parse(res[i][4].ToString());
                    req +=  String.Format("update ms_compensation set dst_idarc_ref = {0} where src_idarc_ref = {1} and fidersid = {2} and directionid = {3}; ",
                                                id_arch, res[i][0], res[i]["fidersid"], res[i]["directionid"]);
                }
                if (req != "")
                    dm.ExecCommand(req);
            }

            //получаем данные для списка точек
            var query = $@"
SELECT namefider, max(serial), {ind} as ind, dr - {task.SourceType} as dr, sum(real_val) as real_val, zn1, zn2, zn3, zn4{(h25 ? ", h25" : string.Empty)}, max(rcode) as rcode
FROM
(
SELECT fid.namefider, schet.serial, gr.ind, gr.dr, cast({StartRounding(task.RoundingType)}({(Config.Instance.DB_TYPE == "MS" ? string.Empty : "cast(")}{type}{(task.EnergyUnit == EnergyUnits.MWt ? " / 1000" : string.Empty)}{(Config.Instance.DB_TYPE == "MS" ? string.Empty : " as numeric)")}, {FinishRounding(task.RoundingType, task.RoundingPlace)}) as float) as real_val,
    auto.zn1{(task.EnergyUnit == EnergyUnits.MWt ? " / 1000" : string.Empty)} as zn1, auto.zn2{(task.EnergyUnit == EnergyUnits.MWt ? " / 1000" : string.Empty)} as zn2, auto.zn3{(task.EnergyUnit == EnergyUnits.MWt ? " / 1000" : string.Empty)} as zn3, auto.zn4{(task.EnergyUnit == EnergyUnits.MWt ? " / 1000" : string.Empty)} as zn4, h25, gr.rcode
FROM t_fiders fid, t_schet schet, d_gr30 gr
LEFT JOIN d_autoread auto ON auto.idfiders = gr.idfiders AND auto.dt = {{2}} AND auto.dr = gr.dr
WHERE gr.idfiders = {{0}} AND gr.dt >= {{1}} AND gr.dt < {{2}} AND fid.idfiders = gr.idfiders AND schet.idschet = {ARM.MainVar.FuncPrefix}fgetidschet(gr.idfiders, gr.dt)
    AND schet.idfiders = gr.idfiders AND gr.rcode not in ({NotAcceptableRcodeList}) AND gr.dr in ({string.Join(", ", Drs1_4.Select(d => (d + task.SourceType).ToString()))})
) a
GROUP BY dr, namefider, {ind}, zn1, zn2, zn3, zn4{(h25 ? ", h25" : string.Empty)}
ORDER BY dr, ind";
            
            // The doubled braces in the query survive interpolation as placeholders {0} fider id,
            // {1} day start and {2} next-day start. Rows are filtered to each Drs1_4 value plus
            // SourceType, and SourceType is subtracted again, so dr comes back in Drs1_4
            // numbering. With MWt units, values are divided by 1000. ORDER BY dr, ind keeps each
            // Dr's rows contiguous, which the cursor below depends on.
            if (period != 0)
            {
                //список периодов из списков точек учета
                var fidersByTask = GetFidersInfoByTask(period, date, task.IsFiderListFromRP);
                foreach (var fider in fidersByTask)
                {
                    var f = fider;
                    // One query per fider returns all its Dr rows for the day.
                    var arr = dm.ExecQryNE(query, f.FiderId, MainVar.DateToDateFormat(date), MainVar.DateToDateFormat(date.AddDays(1))).Rows.Cast<DataRow>().ToList();
                    // arrCounter is shared across the Dr loop and only moves forward while rows
                    // match the current d, so Drs must be visited in the same ascending dr order
                    // as the result. pos keeps its last value between Dr iterations.
                    int arrCounter = 0;
                    int pos = -1;
                    // Calculated fiders iterate their own Drs list; other fiders use the fixed
                    // Drs1_4.
                    foreach (var d in f.FiderType == MainVar.FiderAccTypes.Calculated ? f.Drs : Drs1_4.ToList())
                    {
                        // The fider's own direction mask wins if any of its four parts is nonzero;
                        // otherwise the task mask applies.
                        var dirMask = (new[]
                        {
                            f.DrMask.DrAPlus,
                            f.DrMask.DrAMinus,
                            f.DrMask.DrRPlus,
                            f.DrMask.DrRMinus
                        }.Any(i => i != 0) ? f.DrMask : task.DrMask);

                        // The quadrant mask is resolved the same way: the fider's own mask if any
                        // quadrant is nonzero, else the task's.
                        var qMask = f.Quadrant.ROne != 0 || f.Quadrant.RTwo != 0 || f.Quadrant.RThree != 0 ||
                          f.Quadrant.RFour != 0 ? f.Quadrant : task.QuadrantMask;

                        add = 0;
                        // The tail carry restarts at 0 for each Dr. For the tailed rounding types,
                        // the Dr is processed only if FiderTailsCalculation succeeds, which also
                        // sets the starting carry. Otherwise the cursor just skips that Dr's rows.
                        if (!new[] { ERoundType.TAILED_TRUNC, ERoundType.TAILED_MATH, ERoundType.TAILED_MATH_TRANSIT, ERoundType.INVERTED_TMT }.Contains(task.RoundingType)
                            || FiderTailsCalculation(task, f.FiderId, d, date, out add))
                        {
                            var fiderInfo = integration == 15 ? new FiderGrInfo(0, 100) : new FiderGrInfo(0, 50);
                            // DonDr is cleared only when the fider names a specific DonDr and it
                            // differs from the current d.
                            if (f.DonDr > 0 && f.DonDr != d)
                                fiderInfo.DonDr = false;

                            fiderInfo.CodeInMaket = f.CodeInMaket;
                            fiderInfo.FiderId = f.FiderId;
                            fiderInfo.Dr = d;
                            fiderInfo.SumVal = 0;
                            fiderInfo.Object = task.ObjectId;
                            fiderInfo.FiderName = f.FiderName;
                            fiderInfo.SerialNumber = f.Serial;
                            fiderInfo.SerialBilNumber = f.SerialBil;
                            fiderInfo.EICCode = f.EICcode;
                            fiderInfo.MeterTypeName = f.MeterTypeName;
                            fiderInfo.FiderType = f.FiderType;
                            fiderInfo.FiderTypeCalc = f.FiderTypeCalc;
                            fiderInfo.SortNum = f.sortNum;
                            fiderInfo.UseSufix = f.UseSufix;
                            fiderInfo.Koef = f.Koef;

                            // Rows flagged as the 25th hour are placed from this index on: 48 for
                            // 30 and for 15 (before doubling), 24 for 60.
                            var curInd = integration == 15 ? dataIntervalsCountInDay / 2 : dataIntervalsCountInDay;
                            var curVal = 0;
                            double negativeToZero = 0;
                            bool negativeToZeroFlag = false;
                            int halfHourRCode = 0;
                            for (var i = arrCounter; i < arr.Count; i++, arrCounter++)
                            {
                                // The first row of another dr ends this Dr's rows and leaves the
                                // cursor on that row.
                                if (d != Convert.ToInt32(arr[i]["dr"]))
                                    break;
                                // The Zn columns come from the left join on autoread at the day's
                                // end and are null when no reading exists. A null keeps the
                                // previous value.
                                if (!(arr[i]["zn1"] is DBNull))
                                    fiderInfo.Zn1 = double.Parse(arr[i]["zn1"].ToString());
                                if (!(arr[i]["zn2"] is DBNull))
                                    fiderInfo.Zn2 = double.Parse(arr[i]["zn2"].ToString());
                                if (!(arr[i]["zn3"] is DBNull))
                                    fiderInfo.Zn3 = double.Parse(arr[i]["zn3"].ToString());
                                if (!(arr[i]["zn4"] is DBNull))
                                    fiderInfo.Zn4 = double.Parse(arr[i]["zn4"].ToString());

                                // Two placement modes. In the first (not natural position, or
                                // integration 15), a row goes to slot ind-1, and a 25th-hour row
                                // goes to the next overflow slot at curInd while one fits.
                                if (!task.H25AtNaturalPosition || integration < 30)
                                {
                                    // попытки рассчитать время получасовки
                                    pos = int.Parse(arr[i]["Ind"].ToString()) - 1;
                                    if (h25 && Convert.ToInt32(arr[i]["h25"]) == 1 && curInd < fiderInfo.ValLength)
                                        pos = curInd++;
                                }
                                else
                                {
                                    int addHour;
                                    // In natural-position mode, on a 25-hour day, every row after
                                    // the first 4 hours (ind > 8 for 30, ind > 4 for 60) or
                                    // flagged h25 is pushed one hour later. For 30 with ind 9, pos
                                    // = 8 + 2 = 10. The h25 column is read only when h25 is set,
                                    // because only then is it selected.
                                    if (h25 && (int.Parse(arr[i]["Ind"].ToString()) > (240 / integration) || Convert.ToInt32(arr[i]["h25"]) == 1))
                                        addHour = (60 / integration);
                                    else
                                        addHour = 0;

                                    pos = int.Parse(arr[i]["Ind"].ToString()) - 1 + addHour;
                                }

                                // Rows without a value or outside the slot array are skipped. For
                                // 15, the upper check uses pos*2+1, because each half-hour fills
                                // two quarter slots.
                                if (pos < 0 || (integration == 15 ? pos * 2 + 1 : pos) >= fiderInfo.ValLength || arr[i]["real_val"] == DBNull.Value)
                                    continue;

                                if (integration == 15)
                                {
                                    var value = Convert.ToDouble(arr[i]["real_val"]);

                                    // A half-hour value is split evenly into two quarters: 10
                                    // becomes 5 and 5, each scaled by dataKoef. RealVal keeps the
                                    // unscaled half.
                                    fiderInfo.Val[pos * 2].Val = fiderInfo.Val[pos * 2 + 1].Val = value / 2D * dataKoef;

                                    fiderInfo.Val[pos * 2].RealVal = fiderInfo.Val[pos * 2 + 1].RealVal = value / 2D;

                                    // The two halves are rounded in order with the same carry, so
                                    // tailed rounding passes the remainder from the first quarter
                                    // to the second and on through the day.
                                    RoundProcessing(task.RoundingType, task.RoundingPlace, ref add, ref fiderInfo.Val[pos * 2].Val);
                                    RoundProcessing(task.RoundingType, task.RoundingPlace, ref add, ref fiderInfo.Val[pos * 2 + 1].Val);

                                    // The sum takes the scaled and rounded halves, as the other
                                    // integrations do.
                                    fiderInfo.SumVal += fiderInfo.Val[pos * 2].Val + fiderInfo.Val[pos * 2 + 1].Val;
                                    fiderInfo.Val[pos * 2].DataPresent = fiderInfo.Val[pos * 2 + 1].DataPresent = true;
                                    fiderInfo.Val[pos * 2].RCode = fiderInfo.Val[pos * 2 + 1].RCode = Convert.ToInt32(arr[i]["rcode"]);
                                }
                                else
                                {
                                    // RealVal is captured before dataKoef scaling and rounding, so
                                    // it keeps the value as read.
                                    fiderInfo.Val[pos].Val = Convert.ToDouble(arr[i]["real_val"]);
                                    fiderInfo.Val[pos].RealVal = fiderInfo.Val[pos].Val;
                                    if (dataKoef != 1)
                                        fiderInfo.Val[pos].Val *= dataKoef;
                                    RoundProcessing(task.RoundingType, task.RoundingPlace, ref add, ref fiderInfo.Val[pos].Val);
                                    fiderInfo.SumVal += fiderInfo.Val[pos].Val;
                                    fiderInfo.Val[pos].DataPresent = true;
                                    fiderInfo.Val[pos].RCode = Convert.ToInt32(arr[i]["rcode"]);
                                }
                                
                            }

                            // Integrity is evaluated only when the task masks use this Dr.
                            // TryToAccelerate reports 100% complete without running the check.
                            if (IsDrQdUsed(f.FiderId, date, task.DrMask, task.QuadrantMask, fiderInfo.Dr, 0))
                            {
                                if (task.TryToAccelerate)
                                    fiderInfo.DataIntegrity = new SMaketProcessingResult { ReturnCode = eMaketReturnCode.DataOk, DataPercentage = 100 };
                                else DataConsistencyCheckFider(ref fiderInfo.DataIntegrity, task.SendFullDataOnly, date
                                    , f.FiderId, fiderInfo.CodeInMaket, fiderInfo.Dr, task.IdSession, integration, task.TransportId
                                    , f.FiderType == MainVar.FiderAccTypes.Calculated, isForecast, task.SourceType);
                            }

                            if (negativeToZeroFlag && pos != -1)
                            {
                                fiderInfo.Val[pos].Val -= negativeToZero;
                                fiderInfo.SumVal -= negativeToZero;
                            }

                            // The grouping is a copy of the fider's grouping plus Dr, body, a Dt
                            // hash and an EIC hash. Adding keys this way throws if the fider's
                            // grouping already holds any of them.
                            fiderInfo.Grouping = new Dictionary<string, int>(f.Grouping)
                            {
                                {"Dr", d}, {"body", 0},
                                {"Dt", date.GetHashCode()},
                                {"EIC", fiderInfo.EICCode.GetHashCode()}
                            };
                            // EnergyType is added only for Dr values 1 to 4.
                            if (d >= 1 && d <= 4)
                                fiderInfo.Grouping.Add("EnergyType", (int)TemplateParser.GetEnergyType(d));

                            f.Grouping.TryGetValue("NEK_IN", out var tmpNekIn);
                            f.Grouping.TryGetValue("NEK_OUT", out var tmpNekOut);
                            // NEK_Dr is 1 when d equals the NEK_IN value, 2 when it equals
                            // NEK_OUT, else 0, and a missing key reads as 0. GetAddFiderParams
                            // then takes the fider's grouping keys as groupings and the values of
                            // grouping entries whose key is not in NotGetGroupings as node ids.
                            fiderInfo.Grouping.Add("NEK_Dr", tmpNekIn == d ? 1 : tmpNekOut == d ? 2 : 0);

                            // Доп группы 
                            fiderInfo.AddParams = GetAddFiderParams(f.Grouping.Keys, addParams,
                                fiderInfo.Grouping.Where(g => !NotGetGroupings.Contains(g.Key)).Select(g => g.Value), date,
                                f.Grouping.TryGetValue("POSTACH", out var postachId) ? postachId : 0,
                                f.Grouping.TryGetValue("CompanyInfo", out var companyId) ? companyId : 0,
                                f.Grouping.TryGetValue("OSR", out var osrId) ? osrId : 0);

                            // On the winter-to-summer day, the slots of the fourth hour of the day
                            // are flagged absent: quarters 12-15, half-hours 6-7 or hour 3. Their
                            // values are left as they are.
                            if (DayLightSavingTime.GetDayLightSavingTime(date, Config.Instance.IsUseDaylightSavingTime) == EDayLightSavingType.WinterToSummer)
                            {//каждый отчет свои часы пропуска. необходимо скорректировать часы пропуска
                                switch (integration)
                                {
                                    case 15:
                                        fiderInfo.Val[12].DataPresent = fiderInfo.Val[13].DataPresent = fiderInfo.Val[14].DataPresent = fiderInfo.Val[15].DataPresent = false;
                                        break;
                                    case 30:
                                        fiderInfo.Val[6].DataPresent = fiderInfo.Val[7].DataPresent = false;
                                        break;
                                    case 60:
                                        fiderInfo.Val[3].DataPresent = false;
                                        break;
                                    default:
                                        WWErrors.ToConsole(1, task.TransportId, CommonResource.logProcFiderData + "(1)", integration.ToString(), "");
                                        throw new Exception(CommonResource.logProcFiderDataAbort);
                                }
                            }

                            // Calculated fiders are always kept. Other fiders are kept only when
                            // the resolved masks use this Dr and MaskDirection accepts it;
                            // MaskDirection may also rewrite fiderInfo.Dr, and it is not called
                            // for calculated fiders.
                            if (f.FiderType == MainVar.FiderAccTypes.Calculated || IsDrQdUsed(f.FiderId, date, dirMask, qMask, fiderInfo.Dr, f.drMeter) && MaskDirection(dirMask, ref fiderInfo.Dr))
                                list.Add(fiderInfo);
                        }
                        else
                            while (arrCounter < arr.Count && d == Convert.ToInt32(arr[arrCounter]["dr"]))
                                arrCounter++;
                    }
                }
                var groupsByTask = GetFidersGroupsByTask(period);
                // With INVERTED_TMT, the group sums come from InvertedGrpCalculation instead of
                // the group loop below. The method returns here, so that loop never runs for this
                // rounding type.
                if (task.RoundingType == ERoundType.INVERTED_TMT)
                {
                    var params101 = new ArrayList();

                    InvertedGrpCalculation(task, date, 25, ref params101, true);
                    foreach (FiderGrUPPDInfo c in params101)
                    {
                        var fInfo = new FiderGrInfo(0, 50)
                        {
                            CodeInMaket = c.ChannelStr,
                            FiderId = c.FidersId,
                        };
                        // FiderId keeps the id from the calculated record. The integrity check
                        // instead uses the id found in the task by the record's channel code.
                        int idFider = GetFiderIDFromTaskByFiderByCodeinmaket(task.TaskId, c.ChannelStr);

                        fInfo.Dr = 0;
                        fInfo.SumVal = c.SumVal;

                        for (var s = 0; s < c.Val.Length; s++)
                        {
                            // A slot counts as present only when its RCode is exactly 100.
                            fInfo.Val[s].DataPresent = c.RCode[s] == 100;
                            fInfo.Val[s].Val = (double) (c.Val[s]);
                        }
                        DataConsistencyCheckGr(ref fInfo.DataIntegrity, task.SendFullDataOnly, date, idFider, task.IdSession,
                            task.TransportId);
                        list.Add(fInfo);
                    }
                    // Same ordering as the normal return, by SortNum, FiderId and Dr.
                    return
                        list.OrderBy(a => a.SortNum).ThenBy(b => b.FiderId).ThenBy(c => c.Dr).ToList();
                }
                //Считаем суммы по каждой точки учета
                
                    //Получаем список точек учета
                    foreach (var pval in groupsByTask)
                    {
                        var valPart = pval;

                        add = 0;

                        // As with fiders, a group under a tailed rounding type is summed only when
                        // GroupsTailsCalculation succeeds, and it supplies the starting carry.
                        if (task.RoundingType != ERoundType.TAILED_TRUNC && task.RoundingType != ERoundType.TAILED_MATH
                            && task.RoundingType != ERoundType.TAILED_MATH_TRANSIT && task.RoundingType != ERoundType.INVERTED_TMT
                            || GroupsTailsCalculation(task, valPart, date, integration, out add))
                        {
                            // поиск округления

                            string req = getGrSelect(task, true, true, MainVar.DateToDateFormat(date),
                                MainVar.DateToDateFormat(date.AddDays(1)), valPart, integration);

                            // The group's rows land in the d_GRg table of the shared dbSet and are
                            // read right away, before the next group reuses that table.
                            dmExecQry(dbSet, "d_GRg", req);

                            DataRowCollection rowsGR = dbSet.Tables["d_GRg"].Rows;

                            int pos;
                            var fiderInfo = new FiderGrInfo(0, 50)
                            {
                                CodeInMaket = GetFiderNameFromTask(period, valPart),
                                FiderId = valPart,
                                Dr = 0,
                                SumVal = 0
                            };

                            // Extra-hour rows of a group go from dataIntervalsCountInDay onward,
                            // while that index stays inside the slot array.
                            var curInd = dataIntervalsCountInDay;
                            foreach (DataRow r in rowsGR)
                            {
                                pos = int.Parse(r["Ind"].ToString()) - 1;
                                if (h25 && int.Parse(r["h25"].ToString()) == 1 && curInd < fiderInfo.ValLength)
                                    pos = curInd++;
                                if (pos < 0 || pos >= fiderInfo.ValLength) continue;
                                // A non-acceptable value is set to 0 but still passes through
                                // rounding, so it can take up carried tail. Its presence still
                                // depends on dip being 100 or on full data not being required.
                                if (int.Parse(r["ValAcceptible"].ToString()) == 0)
                                {
                                    fiderInfo.Val[pos].Val = 0;
                                    RoundProcessing(task.RoundingType, task.RoundingPlace, ref add, ref fiderInfo.Val[pos].Val);
                                    fiderInfo.SumVal += fiderInfo.Val[pos].Val;
                                    fiderInfo.Val[pos].DataPresent = double.Parse(r["dip"].ToString()) == 100 || !task.SendFullDataOnly;
                                }
                                else if (!(r["real_val"] is DBNull))
                                {
                                    fiderInfo.Val[pos].Val = double.Parse(r["real_val"].ToString());
                                    fiderInfo.Val[pos].RealVal = fiderInfo.Val[pos].Val;
                                    if (dataKoef != 1)
                                        fiderInfo.Val[pos].Val *= dataKoef;

                                    // The negative clamp is applied after dataKoef scaling and
                                    // before rounding, so a scaled -0.4 becomes 0 before any carry
                                    // is added.
                                    if (int.Parse(r["NegativeToZero"].ToString()) == 1)
                                        if (fiderInfo.Val[pos].Val < 0)
                                            fiderInfo.Val[pos].Val = 0;

                                    RoundProcessing(task.RoundingType, task.RoundingPlace, ref add, ref fiderInfo.Val[pos].Val);

                                    fiderInfo.SumVal += fiderInfo.Val[pos].Val;
                                    fiderInfo.Val[pos].DataPresent = double.Parse(r["dip"].ToString()) == 100 || !task.SendFullDataOnly;
                                }
                            }
                            // The integrity result for the group is based on the group id and the
                            // session.
                            DataConsistencyCheckGr(ref fiderInfo.DataIntegrity, task.SendFullDataOnly, date, valPart, task.IdSession, task.TransportId);

                            list.Add(fiderInfo);
                        }
                    }
                
            }

            // Final order: SortNum, then FiderId, then Dr. Group records never set SortNum, so
            // they sort by FiderId among entries with the default SortNum.
            return
                list.OrderBy(a => a.SortNum).ThenBy(b => b.FiderId).ThenBy(c => c.Dr).ToList();

        }
        #endregion
    }
}
