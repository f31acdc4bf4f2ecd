/*
 * Builds one day's interval values for a task's fiders and fider groups and scores how complete
 * their stored data is. getFiderDataGR is the entry point. It may first link pending compensation
 * rows to the current session. It then queries d_GR30 once per fider using a column expression
 * from GetDataField, wrapped in the SQL rounding calls from StartRounding and FinishRounding. Each
 * dr's rows fill 48 half-hour or 24 hourly slots, plus extra slots for 25th-hour rows, and are
 * rounded by RoundProcessing with a tail carried from slot to slot. Group records come next,
 * either from InvertedGrpCalculation or from getGrSelect. DataConsistencyCheckFider and
 * DataConsistencyCheckGr count missing or imperfect intervals against the DST-adjusted total from
 * GetStandardIntegretyCnt and store a percentage in the result struct.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows.Forms;

using ARM;
using ARM.Properties;
using ARM.UI;

namespace MailServer.DB
{
    internal partial class dbManager
    {
        /// <summary>
        /// Формирование данных по сечениям для ГР 
        /// полученных из метода передачи измерительных данных
        /// </summary>
        /// <returns></returns>
        public List<fiders_GR_info> getFiderDataGR(MailTaskRecord Task, DateTime date, bool UseHour25, bool ShowEmptyDailyData, int IntegratedMinutes, int DataPreroundKoef, List<string> addParams)
        {
            // A zero TaskID skips all fider and group work and the method returns null, but the
            // compensation step below still runs for the task.
            int TaskID = Task.IDTask; 

            //Список значений по ГР
            List<fiders_GR_info> fimbal = new List<fiders_GR_info>();

            //Инструмент округления
            double dTail = 0;

            //Получаем поле данных по коэффициенту трансофрматции
            string koefdatafield = GetDataField(Task.useLoss, Task.LossOnly, Task.useKoef, "gr.");

            //Группируемая колонка
            string GROUPED;

            //Тип интегрирования      
            int AwaitingDataLength;
            // Only 30 and 60 minute integration are handled; any other value is logged and aborts
            // the whole call with an exception. GROUPED is the SQL expression that becomes the
            // output slot number Ind, and AwaitingDataLength is the count of regular slots per day
            // that the 25th-hour slots are placed after.
            switch (IntegratedMinutes)
            {
                case 30:
                    // Half-hour data keeps its own Ind, so the 48 half-hours map to slots 1..48.
                    GROUPED = " Ind ";
                    AwaitingDataLength = 48;
                    break;
                case 60:
                    // Folds pairs of half-hour indexes into one hour: Ind 1 and 2 give ((0 or
                    // 1)/2)+1 = 1, and Ind 47 and 48 give 24, so the outer GROUP BY sums each pair
                    // into one hourly value.
                    GROUPED = " trunc(((Ind-1)/2)+1) ";
                    // On SQL Server the three-argument round with a non-zero last argument
                    // truncates, which gives the same result as trunc on the other database.
                    if (Config.Instance.DB_TYPE == "MS") GROUPED = " round(((Ind-1)/2)+1, 0, 1) ";
                    AwaitingDataLength = 24;
                    break;
                default:
                    WWErrors.ToConsole(1, Task.IDTransport, CommonResource.logProcFiderData, IntegratedMinutes.ToString(), "");
                    throw new Exception(CommonResource.logProcFiderDataAbort);
            }

            // With auto compensation, every compensation row whose source archive belongs to this
            // task, is dated from the first day of the month up to (but not including) the
            // processed day, and has no destination archive yet, is pointed at the current
            // session.
            if (Task.autoCompensation)
            {
                // Example: a date on day 15 gives AddDays(-14), the first of the month. For a date
                // on day 1 the range [monthStart, date) is empty, so nothing is updated.
                DateTime monthStart = date.Date.AddDays(1 - date.Day);
                var ds = new DataSet();
                var qry = @"
select comp.* from ms_compensation comp, ms_archive arch 
where comp.src_idarc_ref = arch.idarc and arch.idtask = {0} and arch.dtdata >= {1} and arch.dtdata < {2} and comp.dst_idarc_ref is null
";
                // The upper bound is the processed date itself, so compensations recorded on that
                // day are not picked up.
                dmExecQry(ds, "tblActualCompensation", qry, Task.IDTask, MainVar.DateToDateFormat(monthStart), MainVar.DateToDateFormat(date.Date));

                var compensations = ds.Tables["tblActualCompensation"];
                var archId = Task.IDSession;
                var fcompensations = compensations.Select();
                // All updates are joined into one batch of semicolon-separated statements and sent
                // in a single ExecCommand, and only when at least one row matched.
                var updates = string.Empty;
                for (var i = 0; i < fcompensations.Length; i++)
                {
                    Console.WriteLine(fcompensations[i][0]);

                    var row = fcompensations[i];
                    var koef = double.Parse(row[4].ToString());
                    // Each update is keyed by the source archive, fider and direction of the
                    // compensation row and stores Task.IDSession as its destination archive.
                    updates += string.Format("update ms_compensation set dst_idarc_ref = {3} where src_idarc_ref = {0} and fidersid = {1} and directionid = {2}; ", row[0], row["fidersid"], row["directionid"], archId);
                }
                if (updates != string.Empty)
                    dm.ExecCommand(updates);
            }

            // The inner select converts each stored half-hour. It takes the data field chosen by
            // GetDataField, divides by 1000 for MWt output, casts to numeric on non-MS databases
            // and rounds in SQL before the cast to float. It also joins d_autoread values dated at
            // the day's end bound {2}. Rows whose rcode is in NotAcceptableRcodeList are dropped.
            // The outer select sums real_val per dr and GROUPED slot and keeps the largest rcode.
            // {0} is the fider id, and {1} and {2} are the start of the day and of the next day.
            string sqlSelect =
                "SELECT namefider, serial, " + GROUPED + " as Ind, dr, sum(real_val) as real_val, zn1, zn2, zn3, zn4" + (UseHour25 ? ", h25 " : " ") +
                ", max(rcode) as rcode from (SELECT fid.namefider, schet.serial, gr.Ind, gr.Dr, cast(" + StartRounding(Task.roundtype) + "(" +
                (Config.Instance.DB_TYPE == "MS" ? "" : "cast(") + koefdatafield + (Task.energyUnit == EnergyUnits.MWt ? "/1000" : "") +
                (Config.Instance.DB_TYPE == "MS" ? "" : " as numeric)") + ", " + FinishRounding(Task.roundtype, Task.roundplace) + ") as float) as real_val, " +
                "auto.zn1 " + (Task.energyUnit == EnergyUnits.MWt ? "/1000" : "") + " as zn1, " +
                "auto.zn2 " + (Task.energyUnit == EnergyUnits.MWt ? "/1000" : "") + " as zn2, " +
                "auto.zn3 " + (Task.energyUnit == EnergyUnits.MWt ? "/1000" : "") + " as zn3, " +
                "auto.zn4 " + (Task.energyUnit == EnergyUnits.MWt ? "/1000" : "") + " as zn4, h25,  gr.rcode as rcode " +
                "FROM t_fiders fid, t_schet schet, d_GR30 gr left join d_autoread auto on auto.idFiders = gr.idFiders and auto.DT = {2} and auto.dr = gr.dr " +
                "WHERE gr.idFiders = {0} and gr.DT >= {1} and gr.DT < {2} and fid.idfiders = gr.idFiders and schet.idSchet = " + MainVar.FuncPrefix +
                "fGetidSchet(gr.idFiders, gr.DT) and schet.idFiders=gr.idFiders and (gr.rcode not in (" + NotAcceptableRcodeList + "))) a " +
                "group by Dr, serial, namefider, " + GROUPED + ", dr, zn1, zn2, zn3, zn4" + (UseHour25 ? ", h25 " : " ") +
                "ORDER BY Dr, Ind";

            // The whole fider and group pass needs a task id; a zero id falls through to return
            // null.
            if (TaskID != 0)
            {
                // Each FiderInfo supplies the fider's type, dr list, masks, grouping keys and the
                // codes copied into the output record.
                FiderInfo[] Fiders = getFidersInfoByTask(TaskID, date);
                foreach (FiderInfo fider in Fiders)
                {
                    // The same table name is queried for every fider, and the rows are read
                    // straight after the call.
                    dmExecQry(dbSet, "getFiderDataGR", sqlSelect,
                    fider.FiderId, MainVar.StrToDateFormat(date.ToString(MainVar.cDT)), MainVar.StrToDateFormat(date.AddDays(1).ToString(MainVar.cDT)));

                    DataTable tbl = dbSet.Tables["getFiderDataGR"];
                    DataRowCollection rows = tbl.Rows;
                    // rind is a cursor into the fider's rows that is shared across all its dr
                    // values. Because the query orders by Dr and then Ind, each dr takes a
                    // contiguous run of rows starting where the previous dr stopped.
                    int rind = 0;
                    // Calculated fiders walk their own Drs list; every other fider walks dr 1 to
                    // 4.
                    foreach (int dr in fider.FiderType == MainVar.FiderAccTypes.Calculated
                                        ? fider.Drs
                                        : new List<int> { 1, 2, 3, 4 })
                    {
                        // The rounding tail is reset for each dr, so carry from one dr never
                        // affects the next.
                        dTail = 0;
                        // For the tailed round types, FiderTailsCalculation supplies the starting
                        // tail. If it returns false, this dr is skipped and the else branch moves
                        // rind past its rows. For any other round type the condition
                        // short-circuits and the tail stays 0.
                        if (!(
                                (
                                    Task.roundtype == ERoundType.TAILED_TRUNC || 
                                    Task.roundtype == ERoundType.TAILED_MATH || 
                                    Task.roundtype == ERoundType.TAILED_MATH_TRANSIT ||
                                    Task.roundtype == ERoundType.INVERTED_TMT) 
                                && 
                                (FiderTailsCalculation(Task, fider.FiderId, dr, date, out dTail) == false))
                                )
                        {

                            //Необходимые структуры
                            fiders_GR_info tmpfider = new fiders_GR_info(0);

                            //Коррекция направленности (принимает значение счетчика всегда только первый)
                            if (fider.DonDr > 0 && fider.DonDr != dr) tmpfider.DonDr = false;

                            //Код в маркете, Id Сечения, Направление
                            tmpfider.CodeInMaket = fider.CodeInMaket;
                            tmpfider.IdFiders = fider.FiderId;
                            tmpfider.dr = dr;

                            //Сумма значений
                            tmpfider.val_summ = 0;

                            //Id точки учета
                            tmpfider.Object = Task.objectid;

                            //Имя Сечения
                            tmpfider.FiderName = fider.FiderName;
                            tmpfider.SerialNumber = fider.Serial;
                            tmpfider.SerialBilNumber = fider.SerialBil;

                            //Тип счетчика
                            tmpfider.FiderType = fider.FiderType;
                            tmpfider.FiderTypeCalc = fider.FiderTypeCalc;

                            //Порядковый номер сечения при формировании ГР
                            tmpfider.sortNum = fider.sortNum;

                            tmpfider.UseSufix = fider.UseSufix;

                            // rcug is the next free slot for 25th-hour rows. It starts right after
                            // the regular slots (48 or 24) and may not pass 49.
                            int rcug = AwaitingDataLength;

                            int rcid = 0;

                            // rind and rsqdr advance together, so when the loop breaks on the
                            // first row of another dr, rind already points at that row for the
                            // next dr.
                            int rsqdr = rind;
                            //Выборка полученных значений
                            for (; rsqdr < rows.Count; rsqdr++)
                            {
                                if (dr != Convert.ToInt32(rows[rsqdr]["Dr"].ToString())) break;

                                //Диагностические данные
                                if (!(rows[rsqdr]["zn1"] is DBNull)) tmpfider.zn1 = double.Parse(rows[rsqdr]["zn1"].ToString());
                                // zn values are overwritten by every row of the dr, so the last
                                // non-null value read is kept.
                                if (!(rows[rsqdr]["zn2"] is DBNull)) tmpfider.zn2 = double.Parse(rows[rsqdr]["zn2"].ToString());
                                if (!(rows[rsqdr]["zn3"] is DBNull)) tmpfider.zn3 = double.Parse(rows[rsqdr]["zn3"].ToString());
                                if (!(rows[rsqdr]["zn4"] is DBNull)) tmpfider.zn4 = double.Parse(rows[rsqdr]["zn4"].ToString());

                                //Получение индекса данных для передачи в сводные (-1)
                                rcid = int.Parse(rows[rsqdr]["Ind"].ToString()) - 1;

                                // 25th-hour rows are redirected to the extra slots. Example at 30
                                // minutes: the first h25 row goes to slot 48 and the second to
                                // slot 49, after which rcug is 50 and any further h25 row keeps
                                // its Ind-based slot.
                                if (UseHour25 && int.Parse(rows[rsqdr]["h25"].ToString()) == 1 && rcug < 50) rcid = rcug++;

                                //Заполнение прочитанные данные
                                if (rcid >= 0 && rcid < 50 && !(rows[rsqdr]["real_val"] is DBNull))
                                {
                                    // A slot is filled only when its index is in 0..49 and the
                                    // summed value is not null; other rows are consumed without
                                    // storing anything.
                                    tmpfider.val[rcid].val = double.Parse(rows[rsqdr]["real_val"].ToString());

                                    //Получаем реальное значение без предварительного округления
                                    tmpfider.val[rcid].real_val = tmpfider.val[rcid].val;

                                    //Если есть необходимость производим предварительное округление значений
                                    if (DataPreroundKoef != 1)
                                        tmpfider.val[rcid].val = tmpfider.val[rcid].val * DataPreroundKoef;

                                    //Округление
                                    RoundProcessing(Task.roundtype, Task.roundplace, ref dTail, ref tmpfider.val[rcid].val);

                                    //Суммарное значение
                                    tmpfider.val_summ = tmpfider.val_summ + tmpfider.val[rcid].val;

                                    //Данные наличствуют
                                    tmpfider.val[rcid].DataPresent = true;

                                    tmpfider.val[rcid].rcode = int.Parse(rows[rsqdr]["rcode"].ToString());
                                }
                                // rind counts every row of this dr, including rows whose slot was
                                // out of range or whose value was null.
                                rind++;
                            }

                            // For calculated fiders, only dr 1 goes on to the integrity check and
                            // is added. The other drs only read their rows here so that the cursor
                            // moves past them.
                            if (fider.FiderType == MainVar.FiderAccTypes.Calculated && tmpfider.dr != 1)
                            {
                                continue;
                            }
                            //Проверка целостности данных для Сечения
                            if (IsDrQdUsed(fider.FiderId, date, Task.DrMask, Task.Quadrant, tmpfider.dr))
                            {
                                // IntegratedMinutes is passed in the inIntegrityCnt position,
                                // which DataConsistencyCheckFider reads as 30 or 60 minutes.
                                DataConsistencyCheckFider(ref tmpfider.DataIntegrity, Task.sendFullDataOnly, date, fider.FiderId, tmpfider.CodeInMaket, tmpfider.dr, Task.IDSession, IntegratedMinutes, Task.IDTransport);
                            }

                            //Coздаем группировку
                            tmpfider.Grouping = new Dictionary<string, int>(fider.Grouping);
                            // Dictionary.Add throws if the fider's grouping already has a "Dr",
                            // "body" or "Dt" key.
                            tmpfider.Grouping.Add("Dr", dr);
                            tmpfider.Grouping.Add("body", 0);
                            // The Dt key stores the date's hash code rather than the date itself.
                            tmpfider.Grouping.Add("Dt", date.GetHashCode());

                            //Добавляем параметры комплектов
                            tmpfider.AddParams = GetAddFiderParams(fider.Grouping.Keys, addParams, tmpfider.Grouping.Where(g => g.Key != "Dr" && g.Key != "Gr" && g.Key != "body" && g.Key != "Dt").Select(g => g.Value), date);

                            //Коррекция временной последовательности
                            if (ARM.UI.DayLightSavingTime.GetDayLightSavingTime(date, Config.Instance.IsUseDaylightSavingTime) == EDayLightSavingType.WinterToSummer)
                            {
                                // On a WinterToSummer day, fixed slots are flagged present even
                                // though no value is read for them: slots 6 and 7 for half-hours
                                // and slot 3 for hours, which is the same hour in both grids. Any
                                // other interval length aborts here as it does at the top of the
                                // method.
                                switch (IntegratedMinutes)
                                {
                                    case 30:
                                        tmpfider.val[6].DataPresent = true;
                                        tmpfider.val[7].DataPresent = true;
                                        break;
                                    case 60:
                                        tmpfider.val[3].DataPresent = true;
                                        break;
                                    default:
                                        WWErrors.ToConsole(1, Task.IDTransport, CommonResource.logProcFiderData + "(1)", IntegratedMinutes.ToString(), "");
                                        throw new Exception(CommonResource.logProcFiderDataAbort);
                                }
                            }
                            // The fider's own dr mask is used if any of its four entries is
                            // non-zero; otherwise the task's mask applies.
                            int[] fiderDrs = { fider.DrMask.DrAPlus, fider.DrMask.DrAMinus, fider.DrMask.DrRPlus, fider.DrMask.DrRMinus };
                            DirectionMask tskDrMask = fiderDrs.Any(d => d != 0) ? fider.DrMask : Task.DrMask;
                            int[] fiderQs = { fider.Quadrant.ROne, fider.Quadrant.RTwo, fider.Quadrant.RThree, fider.Quadrant.RFour };
                            // Quadrants follow the same rule: the fider's own values if any is
                            // non-zero, otherwise the task's.
                            SQuadrant quadrant = fiderQs.Any(q => q != 0) ? fider.Quadrant : Task.Quadrant;

                            //Добавляем сечение в результирующую коллекцию если оно необходимо
                            if (fider.FiderType == MainVar.FiderAccTypes.Calculated || (IsDrQdUsed(fider.FiderId, date, tskDrMask, quadrant, tmpfider.dr) && MaskDirection(tskDrMask, ref tmpfider.dr)))
                            {
                                fimbal.Add(tmpfider);
                            }
                        }
                        else
                        {
                            while (rind < rows.Count && dr == Convert.ToInt32(rows[rind]["Dr"].ToString())) rind++;
                        }
                    }
                }
                // Group ids are read before the inverted branch, but only the group loop below
                // uses them.
                int[] Groups = getFidersGroupsByTask(TaskID, false);

                //------------Если выбран инвертированный округление гр - переход к методу, возвращающему полные списки УППД-------------//
                if (Task.roundtype == ERoundType.INVERTED_TMT)
                {
                    ArrayList upddlist = new ArrayList();
                    // InvertedGrpCalculation fills upddlist by reference with fiders_GR_UPPD_info
                    // items, which replace the per-group pass entirely in this branch.
                    InvertedGrpCalculation(Task, date, 25, ref upddlist, true);                    

                    // Each item becomes a record with dr 0. Its total is taken from summ_val
                    // rather than summed here, and a slot counts as present only when its rcs
                    // entry equals 100.
                    foreach (fiders_GR_UPPD_info currentupd in upddlist)
                    {
                        fiders_GR_info tmpfider = new fiders_GR_info(0);

                        tmpfider.CodeInMaket = currentupd.ChannelStr;                        
                        tmpfider.IdFiders = currentupd.IdFiders;

                        // The fider id looked up by the item's channel code is used only for the
                        // integrity check of that record.
                        int FiderIDByCodeinmaket = getFiderIDFromTaskByFiderByCodeinmaket(Task.IDTask, currentupd.ChannelStr, false);
                        tmpfider.dr = 0;
                        tmpfider.val_summ = currentupd.summ_val;
                        
                        for (int j=0; j< currentupd.val.Length; j++)
                        {
                            tmpfider.val[j].DataPresent = currentupd.rcs[j] == 100;
                            tmpfider.val[j].val = currentupd.val[j];
                        }

                        DataConsistencyCheckGr(ref tmpfider.DataIntegrity, Task.sendFullDataOnly, date, FiderIDByCodeinmaket, Task.IDSession, Task.IDTransport);
                        // The fider records built above and these items are returned together,
                        // sorted, and the per-group loop below never runs.
                        fimbal.Add(tmpfider);
                    }
                    //сортируем список УППД согласно заданию
                    return fimbal.OrderBy(a => a.sortNum).ThenBy(b => b.IdFiders).ThenBy(c => c.dr).ToList();

                }

                //Обработка конкретных группировок сечений
                foreach (int gid in Groups)
                {
                    // Each group starts with a fresh rounding tail.
                    dTail = 0;
                    // For tailed round types, GroupsTailsCalculation gives the group's starting
                    // tail; when it returns false the group gets no record at all.
                    if ((Task.roundtype == ERoundType.TAILED_TRUNC || 
                        Task.roundtype == ERoundType.TAILED_MATH || 
                        Task.roundtype == ERoundType.TAILED_MATH_TRANSIT ||
                        Task.roundtype == ERoundType.INVERTED_TMT) 
                        && 
                        GroupsTailsCalculation(Task, gid, date, IntegratedMinutes, out dTail) == false)
                        continue;

                    // getGrSelect builds the group's query for the same day range and interval
                    // length; its rows must provide Ind, h25, ValAcceptible, real_val,
                    // NegativeToZero and dip.
                    string commSelect = getGrSelect(Task, true, true,
                        MainVar.DateToDateFormat(date), MainVar.DateToDateFormat(date.AddDays(1)), gid, IntegratedMinutes);

                    dmExecQry(dbSet, "d_GRg", commSelect);

                    DataTable tbl = dbSet.Tables["d_GRg"];
                    DataRowCollection rows = tbl.Rows;

                    //Необходимые структуры
                    fiders_GR_info tmpfider = new fiders_GR_info(0);

                    //Код в маркете, Id Сечения, Направление
                    tmpfider.CodeInMaket = getFiderNameFromTask(TaskID, gid, false);
                    // A group record carries the group id in IdFiders, dr 0, and the name looked
                    // up from the task as its code.
                    tmpfider.IdFiders = gid;
                    tmpfider.dr = 0;

                    //Сумма значений
                    tmpfider.val_summ = 0;


                    // 25th-hour rows use the same extra-slot scheme as for fiders, starting at
                    // AwaitingDataLength and stopping before 50.
                    int rcuo = AwaitingDataLength;
                    foreach (DataRow rrr in rows)
                    {
                        //Получение индекса данных для передачи в сводные (-1)
                        int row_ind = int.Parse(rrr["Ind"].ToString()) - 1;

                        if (UseHour25 && int.Parse(rrr["h25"].ToString()) == 1 && rcuo < 50) row_ind = rcuo++;

                        if (row_ind >= 0 && row_ind < 50)
                        {
                            // When ValAcceptible is 0, the slot is forced to 0 but still passes
                            // through RoundProcessing, so the tail keeps moving in slot order.
                            // Presence then follows the same dip rule as real values.
                            if (int.Parse(rrr["ValAcceptible"].ToString()) == 0)
                            {
                                tmpfider.val[row_ind].val = 0;

                                //Округление
                                RoundProcessing(Task.roundtype, Task.roundplace, ref dTail, ref tmpfider.val[row_ind].val);

                                //Суммарное значение
                                tmpfider.val_summ = tmpfider.val_summ + tmpfider.val[row_ind].val;

                                //Данные наличствуют, если обладают полнотой
                                tmpfider.val[row_ind].DataPresent = (double.Parse(rrr["dip"].ToString()) == 100) || !(Task.sendFullDataOnly);

                            }
                            else
                            {
                                //Заполнение прочитанные данные
                                if (!(rrr["real_val"] is DBNull))
                                {
                                    // Here the value is scaled, negative values are clamped to 0
                                    // when the row asks for it, and only then is it rounded, so a
                                    // clamped slot enters the tail as 0.
                                    tmpfider.val[row_ind].val = double.Parse(rrr["real_val"].ToString());

                                    //Получаем реальное значение без предварительного округления
                                    tmpfider.val[row_ind].real_val = tmpfider.val[row_ind].val;

                                    //Если есть необходимость производим предварительное округление значений
                                    if (DataPreroundKoef != 1)
                                        tmpfider.val[row_ind].val = tmpfider.val[row_ind].val * DataPreroundKoef;

                                    //Округляем до ноля, если значение меньше ноля, а способ округления для ГР требует этого
                                    if (int.Parse(rrr["NegativeToZero"].ToString()) == 1 && tmpfider.val[row_ind].val < 0)
                                        tmpfider.val[row_ind].val = 0;

                                    //Округление
                                    RoundProcessing(Task.roundtype, Task.roundplace, ref dTail, ref tmpfider.val[row_ind].val);

                                    //Суммарное значение
                                    tmpfider.val_summ = tmpfider.val_summ + tmpfider.val[row_ind].val;

                                    //Данные наличствуют, если обладают полнотой
                                    tmpfider.val[row_ind].DataPresent = (double.Parse(rrr["dip"].ToString()) == 100) || !(Task.sendFullDataOnly);
                                }
                            }
                        }
                    }

                    //Проверка целостности данных для Группировки
                    DataConsistencyCheckGr(ref tmpfider.DataIntegrity, Task.sendFullDataOnly, date, gid, Task.IDSession, Task.IDTransport);

                    // The group is added whatever its integrity result; the result only travels
                    // inside DataIntegrity.
                    fimbal.Add(tmpfider);

                }

                // Fider and group records are returned in one list, ordered by sortNum, then
                // IdFiders, then dr.
                return fimbal.OrderBy(a => a.sortNum).ThenBy(b => b.IdFiders).ThenBy(c => c.dr).ToList();

            }
            // Reached only when TaskID is 0.
            return null;
        }
        
        /// <summary>
        /// Returns the SQL function name that wraps the data field. It is "trunc" only for TRUNC on
        /// a PG database; every other case, including TRUNC elsewhere, uses "round" and relies on
        /// FinishRounding for the truncation.
        /// </summary>
        private static string StartRounding(ERoundType TmpRoundtype)
        {
            switch (TmpRoundtype)
            {
                case ERoundType.NOTHING:
                case ERoundType.MATH:
                    return "round";
                case ERoundType.TRUNC:
                    if (Config.Instance.DB_TYPE == "PG") return "trunc";
                    break;
            }

            return "round";
        }
        /// <summary>
        /// Returns the argument text after the value in the SQL rounding call. NOTHING and any type
        /// not listed (the tailed ones included) keep MaxDecimalPrecision digits, MATH rounds to
        /// roundplace, and TRUNC gives "roundplace" on PG and "roundplace, 1" elsewhere. Example:
        /// TRUNC with roundplace 3 on MS yields round(x, 3, 1).
        /// </summary>
        private static string FinishRounding(ERoundType TmpRoundtype, int TmpRoundPlace)
        {
            switch (TmpRoundtype)
            {
                case ERoundType.NOTHING:
                    return Config.Instance.MaxDecimalPrecision.ToString();
                case ERoundType.MATH:
                    return TmpRoundPlace.ToString();
                case ERoundType.TRUNC:
                    if (Config.Instance.DB_TYPE == "PG") return TmpRoundPlace.ToString();
                    return TmpRoundPlace.ToString() + ", 1";
            }

            return Config.Instance.MaxDecimalPrecision.ToString();
        }
        /// <summary>
        /// Builds the SQL expression for the value column, with every column prefixed by inAlias.
        /// Loss plus koef reads real_val; loss alone reads real_val divided by fgetfiderkoef; koef
        /// alone reads real_val2; neither reads val. LossOnly replaces the result with an absolute
        /// difference: abs(real_val - real_val2) with koef, or abs(real_val/koef - val) without.
        /// </summary>
        private static string GetDataField(bool inUseLoss, bool inLossOnly, bool inUseKoef, string inAlias)
        {
            //Базовое поле данных
            string fdatafield;
            // The fider id in the function call is alias-qualified while dt is left bare, so the
            // enclosing query must resolve dt unambiguously.
            string accessKoefQuery = MainVar.FuncPrefix + "fgetfiderkoef(" + inAlias + "idfiders, dt)";

            //Если надо - корректируем от потерь
            if (inUseLoss)
                if (inUseKoef)
                {
                    fdatafield = inAlias + "real_val";
                }
                else
                {
                    fdatafield = inAlias + "real_val/" + accessKoefQuery;
                }
            else
                if (inUseKoef)
                fdatafield = inAlias + "real_val2";
            else
                fdatafield = inAlias + "val";

            //Если надо - получаем только значения потерь
            if (inLossOnly)
                if (inUseKoef)
                    fdatafield = "abs(" + inAlias + "real_val - " + inAlias + "real_val2)";
                else
                    fdatafield = "abs((" + inAlias + "real_val/" + accessKoefQuery + ") - " + inAlias + "val)";

            // Example: alias "gr." with loss on and koef off returns "gr.real_val/" followed by
            // the prefixed fgetfiderkoef(gr.idfiders, dt).
            return fdatafield;
        }

        //Функция проверки указанной группировки
        private bool DataConsistencyCheckGr(ref SMaketProcessingResult TmpResult,
            bool inTaskSendFullDataOnly, DateTime inDate, int inGroup, int inSessionID, int inTransport)
        {

            // Day bounds are the processed date and the following date, used as a half-open range
            // in every query below.
            string sDate = MainVar.StrToDateFormat(inDate.ToString(MainVar.cDT));
            string sDateEnd = MainVar.StrToDateFormat(inDate.AddDays(1).ToString(MainVar.cDT));

            // FidersCnt counts the group's composition rows whose fider type is not 40; it is the
            // number of members that the percentage is spread over.
            int FidersCnt = dm.GetNumber("select count(*) as Cnt from gr_sostav gs, t_fiders tf where idgr = {0} and gs.idfiders = tf.idfiders and tf.idtypefider != {1}", inGroup, 40);

            // Each member is expected to have the half-hour count for the day, e.g. 48, or 50 and
            // 46 on DST change days; the group check always uses 48 as its base.
            int IntegrityCnt = GetStandardIntegretyCnt(inDate, 48);
            int IncorrectCnt = 0;
            try
            {
                // First stage: for each member fider, dr and znak, it counts the day's d_gr30 rows
                // with integrity 100. A member with no such row does not appear here at all.
                string sqlSelect =
                    "select sostav.idfiders, sostav.dr, count(*) as Cnt " +
                    " from gr_sostav sostav, d_gr30 dgr, t_fiders tf " +
                    "  where sostav.idgr = " + inGroup + " and dgr.idfiders = sostav.idfiders and dgr.dr = sostav.dr and " +
                    "       dgr.dt >= " + sDate + " and dgr.dt < " + sDateEnd + " and " +
                    "       dgr.integrity = 100 and tf.idfiders = sostav.idfiders and tf.idtypefider != " + 40 + " group by sostav.idfiders, sostav.dr, sostav.znak";

                dmExecQry(dbSet, "FistStageAnalize", sqlSelect);

                DataRowCollection rows = dbSet.Tables["FistStageAnalize"].Rows;

                //Если количество Сечений меньше чем в группировке - значит там слишком много данных - определяем вредителей
                if (rows.Count < FidersCnt)
                {
                    // The second query left-joins every qualifying member against the first-stage
                    // result and returns those with no match, i.e. members with no row of
                    // integrity 100 that day.
                    string sqlSelect2 =
                        "select aa.idfiders, aa.dr from " +
                        "	( " +
                        "		select sostav1.idfiders, sostav1.dr, orig.idfiders as prs " +
                        "		from t_fiders tf1, gr_sostav sostav1 " +
                        "		left join " +
                        "		( " +
                        "			select sostav.idfiders, sostav.dr " +
                        "			from gr_sostav sostav, d_gr30 dgr, t_fiders tf  " +
                        "			where sostav.idgr = " + inGroup + " and dgr.idfiders = sostav.idfiders and dgr.dr = sostav.dr and " +
                        "				dgr.dt >=  " + sDate + " and dgr.dt < " + sDateEnd + " and " +
                        "				dgr.integrity = 100 and tf.idfiders = sostav.idfiders and tf.idtypefider != " + 40 + " " +
                        "			group by sostav.idfiders, sostav.dr, sostav.znak " +
                        "		) orig on sostav1.idfiders = orig.idfiders and sostav1.dr = orig.dr " +
                        "		where sostav1.idgr = " + inGroup + " and sostav1.idfiders = tf1.idfiders " +
                        " 		and tf1.idtypefider != " + 40 + " " +
                        "	) aa " +
                        "where aa.prs is null " +
                        "order by aa.idfiders, aa.dr ";

                    dmExecQry(dbSet, "SecondStageAnalize", sqlSelect2);

                    DataRowCollection rows2 = dbSet.Tables["SecondStageAnalize"].Rows;

                    foreach (DataRow rr in rows2)
                    {
                        //Непосредственный вывод в лог проблемного сечения
                        int iFiderID = int.Parse((rr["idfiders"].ToString()));
                        int iFiderDr = int.Parse((rr["dr"].ToString()));
                        WWErrors.ToConsole(1, inSessionID, inTransport, true, CommonResource.logElementGroupFind,
                            inGroup, dm.GetString("select namegr from gr_descr where idgr = {0}", inGroup), iFiderID,
                            dm.GetString("select namefider from t_fiders where idfiders = {0}", iFiderID),
                            MainVar.DirectionToStr(iFiderDr), inDate.ToString("d"));

                        // Each such member is charged the full expected count, as if every
                        // interval were missing.
                        IncorrectCnt = IncorrectCnt + IntegrityCnt;
                    }

                }
                // Members found in the first stage are examined further only when their
                // integrity-100 count differs from the expected count.
                foreach (DataRow rr in rows)
                {
                    int CntHoursData = int.Parse(rr["Cnt"].ToString());
                    if (CntHoursData != IntegrityCnt)
                    {
                        string FidersID = rr["Idfiders"].ToString();
                        string DRDirection = rr["Dr"].ToString();

                        DataSet dds = new DataSet();
                        // The detailed walk reads all of the member's rows for the day, whatever
                        // their integrity, ordered by ind.
                        string sqlSelect2 = "select * from d_gr30 dgr where  dgr.dt >= " + sDate + " and dgr.dt < " + sDateEnd + " and dgr.idfiders = " + FidersID + " and dgr.dr = " + DRDirection + " order by ind";

                        dmExecQry(dds, "WrongFiderFinder", sqlSelect2);

                        DataRowCollection rows2 = dds.Tables["WrongFiderFinder"].Rows;

                        int excpectedInd = 1;
                        //Определяем, где именно появилась недостача данных
                        foreach (DataRow rr2 in rows2)
                        {
                            int row_ind = int.Parse(rr2["Ind"].ToString());
                            // On a gap, the skipped intervals are counted and expectedInd moves
                            // past the current row.
                            if (excpectedInd != row_ind)
                            {
                                //Непосредственный вывод в лог проблемного сечения
                                int iFiderDr = int.Parse(DRDirection);
                                WWErrors.ToConsole(1, inSessionID, inTransport, true, CommonResource.logEGRecordNotFound,
                                    inGroup, dm.GetString("select namegr from gr_descr where idgr = {0}", inGroup), FidersID,
                                    dm.GetString("select namefider from t_fiders where idfiders = {0}", FidersID),
                                    MainVar.DirectionToStr(iFiderDr), inDate.ToString("d"), row_ind);
                                // Example: expected 5 and row 8 counts 3 missing (5, 6 and 7) and
                                // moves expected to 9. A row below expected, such as a repeated
                                // index, counts 1 and leaves expected unchanged.
                                IncorrectCnt += Math.Max(1, row_ind - excpectedInd);
                                excpectedInd = Math.Max(excpectedInd, row_ind + 1);
                            }
                            else
                                excpectedInd++;

                            //И в какой степени (Для вывода сообщения)
                            int integvalue = int.Parse(rr2["Integrity"].ToString());
                            // Every row with integrity below 100 is logged and counted once, in
                            // addition to any gap counted for the same row.
                            if (integvalue < 100)
                            {
                                //Непосредственный вывод в лог проблемного сечения
                                int iFiderDr = int.Parse(DRDirection);
                                WWErrors.ToConsole(1, inSessionID, inTransport, true, CommonResource.logEGDataError,
                                    inGroup, dm.GetString("select namegr from gr_descr where idgr = {0}", inGroup), FidersID,
                                    dm.GetString("select namefider from t_fiders where idfiders = {0}", FidersID),
                                    MainVar.DirectionToStr(iFiderDr), inDate.ToString("d"), row_ind, "", integvalue);
                                IncorrectCnt++;
                            }
                        }
                        // Intervals after the last row are also missing. Example: expected count
                        // 48 and last index 45 leave excpectedInd at 46, so 3 more are counted.
                        if (excpectedInd <= IntegrityCnt)
                        {
                            IncorrectCnt = IncorrectCnt + (IntegrityCnt - excpectedInd + 1);
                            WWErrors.ToConsole(1, inSessionID, inTransport, true, CommonResource.logEGNotEnoughData,
                                 inGroup, dm.GetString("select namegr from gr_descr where idgr = {0}", inGroup), FidersID,
                                dm.GetString("select namefider from t_fiders where idfiders = {0}", FidersID), IntegrityCnt - excpectedInd + 1, int.Parse(DRDirection));
                        }
                    }
                }
                // The percentage is spread over all members. Example: 2 members at 48 intervals
                // with 12 incorrect gives (1 - 12/96) * 100 = 87.5. ReturnCodeParse then sets the
                // ReturnCode that the result below checks.
                TmpResult.DataPercentage = (1 - ((double)IncorrectCnt / (FidersCnt * (double)IntegrityCnt))) * 100;
                TmpResult.ReturnCodeParse();
            }
            catch (Exception err)
            {
                // Any failure, including a parse error, is logged and returns false, leaving
                // TmpResult as far as it got.
                WWErrors.ToConsole(1, inTransport, CommonResource.logErrCheckData, err.Message);
                return false;
            }

            // Returns true when the task does not require full data; otherwise true only for
            // DataOk.
            return (!inTaskSendFullDataOnly || (TmpResult.ReturnCode == eMaketReturnCode.DataOk));
        }
        /// <summary>
        /// Checks one fider and dr for the day. inIntegrityCnt holds the interval length in
        /// minutes, mapped to 48 or 24 expected values; any other value is logged and throws.
        /// </summary>
        public bool DataConsistencyCheckFider(ref SMaketProcessingResult TmpResult,
            bool inTaskSendFullDataOnly, DateTime inDate, int inFiderId, string inTestingFiderId, int inTestingFiderDr, int inSessionID,
            int inIntegrityCnt, int inTransport)
        {
            int awaitingDataLength;
            switch (inIntegrityCnt)
            {
                case 30:
                    awaitingDataLength = 48;
                    break;
                case 60:
                    awaitingDataLength = 24;
                    break;
                default:
                    WWErrors.ToConsole(1, inTransport, CommonResource.logProcFiderData, inIntegrityCnt.ToString(), "(DataConsistencyCheckFider)");
                    throw new Exception(CommonResource.logProcFiderDataAbort + " (DataConsistencyCheckFider)");
            }
            //Количество интегрированных значений ожидаемое в день
            int InegrityCnt = GetStandardIntegretyCnt(inDate, awaitingDataLength);
            int IncorrectCnt = 0;


            string sDate = MainVar.StrToDateFormat(inDate.ToString(MainVar.cDT));
            string sDateEnd = MainVar.StrToDateFormat(inDate.AddDays(1).ToString(MainVar.cDT));
            string sFider = inTestingFiderDr.ToString();

            DataSet dds = new DataSet();
            // Reads all of the fider's rows for this dr and day in index order; their integrity
            // values are checked one by one below.
            string sqlSelect = "select * from d_gr30 dgr where  dgr.dt >= " + sDate + " and dgr.dt < " + sDateEnd + " and dgr.idfiders = " + inFiderId + " and dgr.dr = " + sFider + " order by ind";
            dmExecQry(dds, "WrongFiderFinder", sqlSelect);

            DataRowCollection rows = dds.Tables["WrongFiderFinder"].Rows;

            int excpectedInd = 1;
            // hour25Plus counts 25th-hour rows. Those rows neither advance the expected index nor
            // count as gaps.
            int hour25Plus = 0;

            //Определяем, где именно появилась недостача данных
            foreach (DataRow rr in rows)
            {
                int row_ind = int.Parse(rr["Ind"].ToString());
                bool h25 = int.Parse(rr["h25"].ToString()) == 1;
                if (excpectedInd != row_ind && !h25)
                {
                    //Непосредственный вывод в лог проблемного сечения
                    int iFiderDr = inTestingFiderDr;
                    WWErrors.ToConsole(1, inSessionID, inTransport, true, CommonResource.logDataNotFoundFider,
                        inTestingFiderId, dm.GetString("select namefider from t_fiders where idfiders = {0}", inFiderId),
                        MainVar.DirectionToStr(iFiderDr), inDate.ToString("d"), row_ind);
                    // Gap arithmetic matches the group check: expected 3 and row 6 count 3 missing
                    // and move expected to 7.
                    IncorrectCnt += Math.Max(1, row_ind - excpectedInd);
                    excpectedInd = Math.Max(excpectedInd, row_ind + 1);
                }
                else if (!h25)
                {
                    excpectedInd++;
                }
                else
                {
                    hour25Plus++;
                }

                //И в какой степени (Для вывода сообщения)
                int integvalue = int.Parse(rr["Integrity"].ToString());
                // A row below integrity 100 is logged and counted once, including 25th-hour rows.
                if (integvalue < 100)
                {
                    //Непосредственный вывод в лог проблемного сечения
                    int iFiderDr = inTestingFiderDr;
                    WWErrors.ToConsole(1, inSessionID, inTransport, true, CommonResource.logErrDataFider,
                        integvalue, inTestingFiderId, dm.GetString("select namefider from t_fiders where idfiders = {0}", inFiderId),
                        MainVar.DirectionToStr(iFiderDr), inDate.ToString("d"), row_ind);
                    IncorrectCnt++;
                }
            }
            // The condition adds hour25Plus, but the shortfall added is InegrityCnt - excpectedInd
            // + 1. Example at 30 minutes on a SummerToWinter day: expected 50, Ind 1..48 plus two
            // h25 rows leave excpectedInd 49 and hour25Plus 2, so 51 > 50 and nothing is added.
            if (excpectedInd + hour25Plus <= InegrityCnt)
            {
                IncorrectCnt = IncorrectCnt + (InegrityCnt - excpectedInd + 1);
                WWErrors.ToConsole(1, inSessionID, inTransport, true, CommonResource.logNotEnoughDataFider,
                    inTestingFiderId, dm.GetString("select namefider from t_fiders where idfiders = {0}", inFiderId),
                    InegrityCnt - excpectedInd + 1, int.Parse(sFider));
            }

            // Example: 48 expected with 6 incorrect gives (1 - 6/48) * 100 = 87.5. ReturnCodeParse
            // then sets the ReturnCode read by the return below.
            TmpResult.DataPercentage = (1 - ((double)IncorrectCnt / InegrityCnt)) * 100;
            TmpResult.ReturnCodeParse();

            return (!inTaskSendFullDataOnly || (TmpResult.ReturnCode == eMaketReturnCode.DataOk));
        }


        /// <summary>
        /// Returns the number of intervals expected on a day. The base length is adjusted by one
        /// hour on DST change days: 48 becomes 50 or 46, and 24 becomes 25 or 23. Any length other
        /// than 24 is adjusted in half-hour steps.
        /// </summary>
        private int GetStandardIntegretyCnt(DateTime inDate, int inAwaitingDataLength)
        {
            EDayLightSavingType DST = DayLightSavingTime.GetDayLightSavingTime(inDate, Config.Instance.IsUseDaylightSavingTime);
            int IntegrityCnt = inAwaitingDataLength;
            // True only for the hourly length 24; every other length takes the two-interval
            // adjustment.
            bool FiftyMinutes2559 = (inAwaitingDataLength == 24);
            if (DST == EDayLightSavingType.SummerToWinter)
            {
                if (FiftyMinutes2559)
                    IntegrityCnt = IntegrityCnt + 1;
                else
                    IntegrityCnt = IntegrityCnt + 2;
            }
            if (DST == EDayLightSavingType.WinterToSummer)
            {
                if (FiftyMinutes2559)
                    IntegrityCnt = IntegrityCnt - 1;
                else
                    IntegrityCnt = IntegrityCnt - 2;
            }

            return IntegrityCnt;
        }
    }
}
