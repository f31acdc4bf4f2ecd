/*
 * Builds the per-interval value records for one mail task and one day. It reads the rows of each
 * task fider from d_GR30 through SQL text assembled by GetDataField, StartRounding and
 * FinishRounding, then rounds the values with the task's rounding mode and checks how complete the
 * data are. After the fiders it appends one record per fider group. A fider's rows are consumed
 * with a single cursor across its accounting directions, and a rounding tail is carried from slot
 * to slot inside each record. The completeness checks compare the stored Ind sequence with an
 * expected slot count that GetStandardIntegretyCnt adjusts for clock-change days, and turn the
 * failures into a percentage. When the task asks for auto-compensation, pending compensation rows
 * are linked to the current session before any data are read.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System;
using ARM.UI;

namespace MailServer.DB
{
    /// <summary>
    /// Класс для взаимодействия с БД
    /// </summary>
    partial class dbManager
    {
        /// <summary>
        /// Получение почасовых данных из каких-то двух таблиц
        /// </summary>
        /// <param name="Task">Задание</param>
        /// <param name="date">Дата, за которую нужны получить данные (время не важно)</param>
        /// <param name="UseHour25">Использовать 25й час?</param>
        /// <param name="ShowEmptyDailyData">Отображать группы без данных за сутки?</param>
        /// <param name="IntegratedMinutes">Интегрированность данных (30 или 60 мин.)</param>
        /// <param name="DataPreroundKoef">На что домножать данные перед округлением</param>
        /// <param name="addParams">Список дополнительных параметров для фидеров</param>
        public List<fiders_GR_info> getFiderDataGR(MailTaskRecord Task, DateTime date, bool UseHour25, bool ShowEmptyDailyData, int IntegratedMinutes, int DataPreroundKoef, List<string> addParams)
        {
            // A task id of 0 skips all reading, and the method then returns null instead of a
            // list, so callers must handle both outcomes.
            var IdTask = Task.IDTask;
            List<fiders_GR_info> rezult = new List<fiders_GR_info>();
            // Rounding tail passed by ref to RoundProcessing for every slot; it is reset before
            // each direction and each group so no remainder crosses from one record to another.
            double TmpTailsPart = 0;

            // поле, в котором хранятся значения
            string fld = GetDataField(Task.useLoss, Task.LossOnly, Task.useKoef, "gr.");

            // поле, по которому ведётся группировка
            string indFld;
            int listSize;   // количество интервалов в сутках
            // Only 30 and 60 minute intervals are accepted. The choice sets both the SQL
            // expression the data are grouped by and the number of ordinary slots, after which
            // 25th-hour values are placed.
            switch(IntegratedMinutes)
            {
                case 30:
                    indFld = " Ind ";
                    listSize = 48;
                    break;
                case 60:
                    // Maps half-hour Ind 1..48 to hour 1..24: Ind 3 gives ((3-1)/2)+1 = 2 and Ind
                    // 4 gives 2.5, truncated to 2, so both halves are summed into hour 2 by the
                    // outer group by.
                    indFld = " trunc(((Ind-1)/2)+1) ";
                    if (ARM.Config.Instance.DB_TYPE == "MS")
                    {
                        // For DB_TYPE "MS" the same truncation is written as round(x, 0, 1), the
                        // three-argument form whose nonzero last argument truncates instead of
                        // rounding.
                        indFld = " round(((Ind-1)/2)+1, 0, 1) ";
                    }
                    listSize = 24;
                    break;
                default:
                    // Any other interval is logged and aborts the whole call with an exception
                    // before any query runs.
                    ARM.WWErrors.ToConsole(1, Task.IDTransport, ARM.Properties.CommonResource.logProcFiderData, IntegratedMinutes.ToString(), "");
                    throw new Exception(ARM.Properties.CommonResource.logProcFiderDataAbort);
            }

            // автокомпенсация фидеров задания
            if (Task.autoCompensation)
            {
                var hReal = date.Date;
                // First day of the date's month: for the 17th, AddDays(1 - 17) goes back 16 days
                // to the 1st. On the 1st itself the range below is empty, so nothing gets linked.
                DateTime firstydayofmonth = hReal.AddDays(1 - date.Day);

                DataSet dummyDS = new DataSet();
                string qrysel1 = @"
select comp.* from ms_compensation comp, ms_archive arch 
where comp.src_idarc_ref = arch.idarc and arch.idtask = {0} and arch.dtdata >= {1} and arch.dtdata < {2} and comp.dst_idarc_ref is null
";
                // Selects compensation rows of this task's archives dated from the month start up
                // to, but not including, the requested day that have no destination archive yet.
                dmExecQry(dummyDS, "tblActualCompensation", qrysel1, Task.IDTask, ARM.MainVar.DateToDateFormat(firstydayofmonth), ARM.MainVar.DateToDateFormat(date.Date));
                DataTable aDT = dummyDS.Tables["tblActualCompensation"];

                // The current session id becomes the destination archive reference of every
                // pending row found.
                var idarc_ref = Task.IDSession;

                DataRow[] compRows = aDT.Select();
                string qryparam = "";
                // Each pending compensation row of the task is linked to this run's archive with
                // one batched update; an empty selection sends nothing.
                for (int rr = 0; rr < compRows.Length; rr++)
                {
                    Console.WriteLine(compRows[rr][0]);
                    var v = double.Parse(compRows[rr][4].ToString());
                    // The row's first column supplies the source archive value, and fider and
                    // direction narrow each update to that one compensation entry.
                    qryparam += string.Format("update ms_compensation set dst_idarc_ref = {0} where src_idarc_ref = {1} and fidersid = {2} and directionid = {3}; ", 
                        idarc_ref, compRows[rr][0], compRows[rr]["fidersid"], compRows[rr]["directionid"]); 
                }
                if (qryparam != "")
                    dm.ExecCommand(qryparam);
            }


            // запрашиваем данные
            string qry = @"
SELECT namefider, serial, " + indFld + " as Ind, dr, sum(real_val) as real_val, zn1, zn2, zn3, zn4" + (UseHour25? ", h25 ": " ") + // 25ый час - по умолчанию не используем
", max(rcode) as rcode from (" // #770, добавили макс. rcode
+ @"SELECT fid.namefider, schet.serial, gr.Ind, gr.Dr, cast(" + StartRounding(Task.roundtype) + "(" + (ARM.Config.Instance.DB_TYPE == "MS" ? "" : "cast(") + fld + (Task.energyUnit == EnergyUnits.MWt ? "/1000" : "") + (ARM.Config.Instance.DB_TYPE == "MS" ? "" : " as numeric)") + ", " + FinishRounding(Task.roundtype, Task.roundplace) + ") as float) as real_val, "
+ "auto.zn1 " + (Task.energyUnit == EnergyUnits.MWt ? "/1000" : "") + " as zn1" // ZnX из d_autoread
+ ", auto.zn2 " + (Task.energyUnit == EnergyUnits.MWt ? "/1000" : "") + " as zn2"
+ ", auto.zn3 " + (Task.energyUnit == EnergyUnits.MWt ? "/1000" : "") + " as zn3"
+ ", auto.zn4 " + (Task.energyUnit == EnergyUnits.MWt ? "/1000" : "") + " as zn4"
+ ", h25" + // 25ый час
", gr.rcode as rcode"
+ @" FROM t_fiders fid, t_schet schet, d_GR30 gr " // #770, добавили rcode
+ "left join d_autoread auto on auto.idFiders = gr.idFiders " // #559, выборка Zn за текущие данные
                + "and auto.DT = {2} and auto.dr = gr.dr " // #559, выборка Zn за текущие данные
+ "WHERE gr.idFiders = {0} and gr.DT >= {1} and gr.DT < {2} and fid.idfiders = gr.idFiders and schet.idSchet = " + ARM.MainVar.FuncPrefix + "fGetidSchet(gr.idFiders, gr.DT) and schet.idFiders=gr.idFiders"
                 + " and (gr.rcode not in (" + NotAcceptableRcodeList + "))"
+ @") a group by Dr, serial, namefider, " + indFld + ", dr, zn1, zn2, zn3, zn4" + (UseHour25 ? ", h25 " : " ") +
@"ORDER BY Dr, Ind";

            // выборка данных по фидерам

            if (IdTask != 0)
            {
                // получаем фидеры(Id и собственно они сами) прикрепленные к заданию
                var fidersInfo = getFidersInfoByTask(IdTask, date);

                // Each task fider is queried and processed on its own; its rows feed one record
                // per accounting direction that survives the checks below.
                foreach (var fidersInfoItem in fidersInfo)
                {
                    FiderInfo cfi = fidersInfoItem;
                    // Runs the query over [date, date + 1 day): values come from the field
                    // GetDataField chose, rounded in SQL and divided by 1000 for MWt, rows with an
                    // rcode in NotAcceptableRcodeList are dropped, and the rest are summed per Dr
                    // and interval index keeping the highest rcode, ordered by Dr then Ind. The zn
                    // columns come from the left-joined d_autoread row stamped at the day's end
                    // bound {2}.
                    dmExecQry(dbSet, "getFiderDataGR", qry, cfi.FiderId, ARM.MainVar.StrToDateFormat(date.ToString(ARM.MainVar.cDT)), ARM.MainVar.StrToDateFormat(date.AddDays(1).ToString(ARM.MainVar.cDT)));
                    DataTable dt = dbSet.Tables["getFiderDataGR"];
                    DataRowCollection rcls = dt.Rows;

                    // Row cursor shared by all directions of this fider: each direction consumes
                    // its own contiguous block of the Dr-ordered rows, so drList has to follow the
                    // same ascending Dr order as the query result.
                    int curRow = 0;
                    int ind = -1;

                    // перебираем Dr, для каждого направления отдельная группа данных
                    List<int> drList = cfi.FiderType == ARM.MainVar.FiderAccTypes.Calculated
                                           ? cfi.Drs
                                           : new List<int> {1, 2, 3, 4};
                    // Calculated fiders use their own direction list; every other fider walks
                    // directions 1 to 4, so a direction with no rows still yields a record with
                    // empty slots.
                    foreach (int iDr in drList)
                    {
                        // Each direction starts from a zero tail, which the tails calculation
                        // below may replace for the tailed rounding modes.
                        TmpTailsPart = 0;

                        // проверка факта считали ли остаток
                        if (Task.roundtype == ERoundType.TAILED_TRUNC ||
                            Task.roundtype == ERoundType.TAILED_MATH ||
                            Task.roundtype == ERoundType.TAILED_MATH_TRANSIT ||
                            Task.roundtype == ERoundType.INVERTED_TMT)
                        {
                            // When the stored tail for this fider and direction cannot be
                            // obtained, the whole direction is skipped.
                            if (!FiderTailsCalculation(Task, cfi.FiderId, iDr, date, out TmpTailsPart))
                            {
                                // Steps past this direction's rows so the shared cursor lands on
                                // the first row of the next direction.
                                while (curRow < rcls.Count && iDr == Convert.ToInt32(rcls[curRow]["Dr"].ToString()))
                                {
                                    curRow++;
                                }
                                continue; // если не получилось обсчитать фидера
                            }
                        }

                        fiders_GR_info tmpResult = new fiders_GR_info(0);

                        // для двунаправленных фидеров ставим маркер, что в дальнейшем это не будет автоматом фильтроваться
                        if (cfi.DonDr > 0 && cfi.DonDr != iDr)
                        {
                            // Only a direction different from a set DonDr is marked here; other
                            // directions keep the value the constructor gave.
                            tmpResult.DonDr = false;
                        } 

                        // Identity and display fields are copied from the fider info; val_summ
                        // starts at 0 and grows with each rounded slot.
                        tmpResult.CodeInMaket = cfi.CodeInMaket;
                        tmpResult.IdFiders = cfi.FiderId;
                        tmpResult.dr = iDr;
                        tmpResult.val_summ = 0;
                        tmpResult.Object = Task.objectid;
                        tmpResult.FiderName = cfi.FiderName;
                        tmpResult.SerialNumber = cfi.Serial;
                        tmpResult.SerialBilNumber = cfi.SerialBil;
                        tmpResult.FiderType = cfi.FiderType;
                        tmpResult.FiderTypeCalc = cfi.FiderTypeCalc;
                        tmpResult.sortNum = cfi.sortNum;
                        tmpResult.UseSufix = cfi.UseSufix;

                        // 25th-hour rows go into slots from listSize upward: 48 and 49 for
                        // half-hour data, 24 through 49 for hourly data.
                        int hour25Ind = listSize;

                        // цикл по строкам данных
                        for (; curRow < rcls.Count; curRow++)
                        {
                            // если Dr не совпадает - выход
                            if (iDr != Convert.ToInt32(rcls[curRow]["Dr"].ToString()))
                            {
                                // Stops at the first row of another direction and leaves curRow on
                                // it for the next pass.
                                break;
                            }

                            // #559, выборка Zn за текущие данные
                            if (!(rcls[curRow]["zn1"] is DBNull))
                            {
                                // The zn values are overwritten row by row, so the record keeps
                                // the last non-null value seen in this direction.
                                tmpResult.zn1 = double.Parse(rcls[curRow]["zn1"].ToString());
                            }
                            if (!(rcls[curRow]["zn2"] is DBNull))
                            {
                                tmpResult.zn2 = double.Parse(rcls[curRow]["zn2"].ToString());
                            }
                            if (!(rcls[curRow]["zn3"] is DBNull))
                            {
                                tmpResult.zn3 = double.Parse(rcls[curRow]["zn3"].ToString());
                            }
                            if (!(rcls[curRow]["zn4"] is DBNull))
                            {
                                tmpResult.zn4 = double.Parse(rcls[curRow]["zn4"].ToString());
                            }

                            // Ind is one-based in the data; Ind 1 goes to slot 0.
                            ind = int.Parse(rcls[curRow]["Ind"].ToString()) - 1;
                            // With UseHour25, a row flagged h25 takes the next overflow slot
                            // instead of its Ind slot, as long as a slot below 50 is left.
                            if (UseHour25 && int.Parse(rcls[curRow]["h25"].ToString()) == 1 && hour25Ind < 50) // 25ый час - по умолчанию не используем
                            {
                                ind = hour25Ind++;
                            }
                            // Rows with a null value or a slot outside 0..49 leave their slot
                            // unset and not present.
                            if (ind >= 0 && ind < 50 && !(rcls[curRow]["real_val"] is DBNull))
                            {
                                tmpResult.val[ind].val = double.Parse(rcls[curRow]["real_val"].ToString());
                                // real_val keeps the value as read, before scaling and
                                // RoundProcessing, while val goes on to be changed.
                                tmpResult.val[ind].real_val = tmpResult.val[ind].val;

                                if (DataPreroundKoef != 1) // если нам указали домножить данные перед округлением
                                {
                                    // Example: with DataPreroundKoef 1000, a read value of 1.2345
                                    // becomes 1234.5 before rounding.
                                    tmpResult.val[ind].val = tmpResult.val[ind].val * DataPreroundKoef;
                                }

                                // The tail passes between slots in row order, so each rounded
                                // value can depend on the slots before it.
                                RoundProcessing(Task.roundtype, Task.roundplace, ref TmpTailsPart, ref tmpResult.val[ind].val);
                                
                                // val_summ adds the rounded values, so it agrees with the sum of
                                // the slots as sent.
                                tmpResult.val_summ = tmpResult.val_summ + tmpResult.val[ind].val;
                                tmpResult.val[ind].DataPresent = true;
                                // rcode is the highest return code among the rows summed into this
                                // slot.
                                tmpResult.val[ind].rcode = int.Parse(rcls[curRow]["rcode"].ToString());
                            }
                        }

                        // тестирование цельности данных
                        if (cfi.FiderType != ARM.MainVar.FiderAccTypes.Calculated || tmpResult.dr == 1)
                        {
                            // Completeness is checked only for a direction that IsDrQdUsed accepts
                            // under the task's mask and quadrants; otherwise DataIntegrity keeps
                            // its initial state.
                            if (IsDrQdUsed(cfi.FiderId, date, Task.DrMask, Task.Quadrant, tmpResult.dr))
                            {
                                DataConsistencyCheckFider(ref tmpResult.DataIntegrity, Task.sendFullDataOnly, date,
                                cfi.FiderId, tmpResult.CodeInMaket, tmpResult.dr, Task.IDSession, IntegratedMinutes, Task.IDTransport);
                            }

                            // Grouping is a new dictionary copied from the fider's, so the keys
                            // added below do not change cfi; the fider's own grouping must not
                            // already hold Dr, body or Dt, since Dictionary.Add throws on a
                            // duplicate key.
                            tmpResult.Grouping = new Dictionary<string, int>(cfi.Grouping);

                            // то, по чему будет группироваться отчёт (направление учёта)
                            tmpResult.Grouping.Add("Dr", iDr);

                            tmpResult.Grouping.Add("body", 0);

                            // Dt holds the date's hash code, so records of different days land in
                            // different groups.
                            tmpResult.Grouping.Add("Dt", date.GetHashCode());

                            // обработка данных указанных групп дополнительных параметров фидера
                            tmpResult.AddParams = GetAddFiderParams(cfi.Grouping.Keys, addParams, tmpResult.Grouping.Where(g => g.Key != "Dr" && g.Key != "Gr" && g.Key != "body" && g.Key != "Dt").Select(g => g.Value), date);

                            // если сутки перехода с зимнего времени на летнее (ставим, что данные за выпавший час есть)
                            if (DayLightSavingTime.GetDayLightSavingTime(date, ARM.Config.Instance.IsUseDaylightSavingTime) ==
                                EDayLightSavingType.WinterToSummer)
                            {
                                // Only presence flags are set here; the slot values stay as read.
                                // With half-hour data slots 6 and 7 are flagged, with hourly data
                                // slot 3.
                                switch (IntegratedMinutes)
                                {
                                    case 30:
                                        tmpResult.val[6].DataPresent = true; // зимнее время 2:00-2:30 = летнее 2:00-3:00
                                        tmpResult.val[7].DataPresent = true; // зимнее время 2:30-3:00 = летнее 2:00-3:00
                                        break;
                                    case 60:
                                        tmpResult.val[3].DataPresent = true; // зимнее время 2:00-3:00 = летнее 2:00-3:00
                                        break;
                                    default:
                                        ARM.WWErrors.ToConsole(1, Task.IDTransport, ARM.Properties.CommonResource.logProcFiderData + "(1)", IntegratedMinutes.ToString(), "");
                                        throw new Exception(ARM.Properties.CommonResource.logProcFiderDataAbort);
                                }
                            }

                            // маска направлений и квадранты фидера, если не заданы - берутся из задания
                            int[] drMaskValues = { cfi.DrMask.DrAPlus, cfi.DrMask.DrAMinus, cfi.DrMask.DrRPlus, cfi.DrMask.DrRMinus };
                            // The fider's own mask is used when any of its four direction flags is
                            // nonzero; an all-zero mask falls back to the task's, and quadrants on
                            // the next lines follow the same rule.
                            DirectionMask drMask = drMaskValues.Any(d => d != 0) ? cfi.DrMask : Task.DrMask;
                            int[] quadrantValues = { cfi.Quadrant.ROne, cfi.Quadrant.RTwo, cfi.Quadrant.RThree, cfi.Quadrant.RFour };
                            SQuadrant quadrant = quadrantValues.Any(q => q != 0) ? cfi.Quadrant : Task.Quadrant;

                            // Calculated fiders reach this point only for direction 1 and are then
                            // always added. Others are added only if the chosen mask and quadrants
                            // use the direction and MaskDirection accepts it; MaskDirection may
                            // rewrite tmpResult.dr through its ref argument. && binds tighter than
                            // ||.
                            if (cfi.FiderType == ARM.MainVar.FiderAccTypes.Calculated ||
                                IsDrQdUsed(cfi.FiderId, date, drMask, quadrant, tmpResult.dr) && MaskDirection(drMask, ref tmpResult.dr))
                            {
                                rezult.Add(tmpResult);
                            }
                        }
                    }
                }

                // выборка данных по группам фидеров
                // получаем группы прикрепленные к заданию
                var fidersGroups = getFidersGroupsByTask(IdTask, false);

                // In INVERTED_TMT mode the group totals come from InvertedGrpCalculation instead
                // of the per-group queries below, and the method returns right after adding them.
                if (Task.roundtype == ERoundType.INVERTED_TMT)
                {
                    ArrayList upd = new ArrayList();
                    // получение и округление итогов групп фидеров
                    InvertedGrpCalculation(Task, date, 25, ref upd, true);

                    foreach (var upd_rec in upd)
                    {
                        int idfiders = ((fiders_GR_UPPD_info)upd_rec).IdFiders;

                        // Each total becomes a record with only channel code, id, sum and slot
                        // values set; names and sortNum are not filled here.
                        fiders_GR_info temp = new fiders_GR_info(0) {CodeInMaket = ((fiders_GR_UPPD_info)upd_rec).ChannelStr,
                            IdFiders = ((fiders_GR_UPPD_info)upd_rec).IdFiders,
                            };

                        // получаем Id фидера в задании по коду в макете
                        int maxfider = getFiderIDFromTaskByFiderByCodeinmaket(Task.IDTask, ((fiders_GR_UPPD_info)upd_rec).ChannelStr, false);

                        // dr 0 marks a group record, the same marker the regular group loop uses.
                        temp.dr = 0; temp.val_summ = ((fiders_GR_UPPD_info)upd_rec).summ_val;

                        for (int i = 0; i < ((fiders_GR_UPPD_info)upd_rec).val.Length; i++)
                        {
                            // A slot counts as present only when its return code is exactly 100.
                            temp.val[i].DataPresent = ((fiders_GR_UPPD_info) upd_rec).rcs[i] == 100;
                            temp.val[i].val = ((fiders_GR_UPPD_info)upd_rec).val[i];
                        }

                        // Completeness is checked against the fider id found from the channel code
                        // in the task, not against the total's own IdFiders.
                        DataConsistencyCheckGr(ref temp.DataIntegrity, Task.sendFullDataOnly, date, maxfider, Task.IDSession, Task.IDTransport);
                        rezult.Add(temp);
                    }
                    // Records are ordered by sortNum, then IdFiders, then dr; LINQ OrderBy is
                    // stable, so equal keys keep their insertion order.
                    return rezult.OrderBy(a => a.sortNum).ThenBy(b => b.IdFiders).ThenBy(c => c.dr).ToList();
                }
 
                // Regular path: one record per group of the task, filled from the query
                // getGrSelect builds for the day and interval.
                foreach (var fidergr in fidersGroups)
                {
                    TmpTailsPart = 0;
                    
                    // проверка факта считали ли остаток
                    if (Task.roundtype == ERoundType.TAILED_TRUNC ||
                        Task.roundtype == ERoundType.TAILED_MATH || 
                        Task.roundtype == ERoundType.TAILED_MATH_TRANSIT ||
                        Task.roundtype == ERoundType.INVERTED_TMT)
                    {
                        // A group whose tail cannot be obtained produces no record at all, whereas
                        // a fider still yields its other directions.
                        if (!GroupsTailsCalculation(Task, fidergr, date, IntegratedMinutes, out TmpTailsPart))
                        {
                            continue; // если не получилось обсчитать группу
                        }
                    }

                    string qryGr = getGrSelect(Task, true, true, ARM.MainVar.DateToDateFormat(date), ARM.MainVar.DateToDateFormat(date.AddDays(1)), fidergr, IntegratedMinutes);

                    dmExecQry(dbSet, "d_GRg", qryGr);
                    DataTable dt = dbSet.Tables["d_GRg"];

                    fiders_GR_info tmpResult = new fiders_GR_info(0);

                    DataRowCollection rcls = dt.Rows;
                    // A group record's CodeInMaket is the name getFiderNameFromTask returns for
                    // the group id.
                    tmpResult.CodeInMaket = getFiderNameFromTask(IdTask, fidergr, false);
                    tmpResult.IdFiders = fidergr;
                    tmpResult.dr = 0; // признак групп фидеров
                    tmpResult.val_summ = 0;

                    // Same overflow scheme as for fiders: 25th-hour rows fill slots from listSize
                    // up, below 50.
                    int hour25Ind = listSize;
                    int ind;

                    foreach (DataRow drw in rcls)
                    {
                        ind = int.Parse(drw["Ind"].ToString()) - 1;
                        if (UseHour25 && int.Parse(drw["h25"].ToString()) == 1 && hour25Ind < 50)
                        {
                            ind = hour25Ind++;
                        }

                        if (ind >= 0 && ind < 50)
                        {
                            // ValAcceptible 0 puts a zero in the slot, but that zero still passes
                            // through RoundProcessing with the current tail and is added to the
                            // sum.
                            if (int.Parse(drw["ValAcceptible"].ToString()) == 0)
                            {
                                tmpResult.val[ind].val = 0;

                                RoundProcessing(Task.roundtype, Task.roundplace, ref TmpTailsPart,
                                    ref tmpResult.val[ind].val);

                                tmpResult.val_summ = tmpResult.val_summ + tmpResult.val[ind].val;
                                // A slot is present when dip is exactly 100; when the task does
                                // not require full data, every read slot is present.
                                tmpResult.val[ind].DataPresent = double.Parse(drw["dip"].ToString()) == 100 || Task.sendFullDataOnly == false;
                            }
                            else if (!(drw["real_val"] is DBNull))
                            {
                                tmpResult.val[ind].val = double.Parse(drw["real_val"].ToString());
                                tmpResult.val[ind].real_val = tmpResult.val[ind].val;
                                if (DataPreroundKoef != 1) // если нам указали домножить данные перед округлением
                                {
                                    tmpResult.val[ind].val = tmpResult.val[ind].val * DataPreroundKoef;
                                }
                                // NegativeToZero 1 clamps negative values to 0 after scaling and
                                // before rounding.
                                if (int.Parse(drw["NegativeToZero"].ToString()) == 1 && tmpResult.val[ind].val < 0)
                                {
                                    tmpResult.val[ind].val = 0;
                                }

                                RoundProcessing(Task.roundtype, Task.roundplace, ref TmpTailsPart,
                                    ref tmpResult.val[ind].val);

                                tmpResult.val_summ = tmpResult.val_summ + tmpResult.val[ind].val;
                                tmpResult.val[ind].DataPresent = double.Parse(drw["dip"].ToString()) == 100 || Task.sendFullDataOnly == false;
                            }
                        }
                    }

                    // тестирование цельности данных
                    DataConsistencyCheckGr(ref tmpResult.DataIntegrity, Task.sendFullDataOnly, date,
                        fidergr, Task.IDSession, Task.IDTransport);

                    // A group record is added even when the query returned no rows.
                    rezult.Add(tmpResult);
                }

                // Fider and group records are sorted together; groups carry dr 0, so they precede
                // fider records with the same sortNum and IdFiders.
                return rezult.OrderBy(a => a.sortNum).ThenBy(b => b.IdFiders).ThenBy(c => c.dr).ToList();
            }
            
            return null;
        }

        /// <summary>
        /// Picks the SQL function name: trunc only for TRUNC when DB_TYPE is "PG", round for every
        /// other mode and database, with FinishRounding supplying a truncating argument where
        /// needed.
        /// </summary>
        private static string StartRounding(ERoundType TmpRoundtype)
        {
            switch(TmpRoundtype)
            {
                case ERoundType.TRUNC:
                    if (ARM.Config.Instance.DB_TYPE == "PG")
                    {
                        return "trunc";
                    }
                    break;
            }
            return "round";
        }

        /// <summary>
        /// Supplies the arguments after the value in that call. NOTHING and every unlisted mode,
        /// the tailed ones included, use MaxDecimalPrecision. MATH uses the task's place. TRUNC
        /// uses the place, plus ", 1" outside "PG" so round truncates. Example: TRUNC, place 2,
        /// "MS", MWt gives round(gr.val/1000, 2, 1); MATH, place 2, "PG" gives round(cast(gr.val as
        /// numeric), 2).
        /// </summary>
        private static string FinishRounding(ERoundType TmpRoundtype, int TmpRoundPlace)
        {
            switch(TmpRoundtype)
            {
                case ERoundType.NOTHING:
                    return ARM.Config.Instance.MaxDecimalPrecision.ToString();
                case ERoundType.MATH:
                    return TmpRoundPlace.ToString();
                case ERoundType.TRUNC:
                    {
                        if (ARM.Config.Instance.DB_TYPE == "PG")
                        {
                            return TmpRoundPlace.ToString();
                        }
                        else
                        {
                            return TmpRoundPlace.ToString() + ", 1";
                        }
                    }
            }
            return ARM.Config.Instance.MaxDecimalPrecision.ToString();
        }

        /// <summary>
        /// Returns an SQL expression for the value column, each column prefixed with inAlias.
        /// Example: alias "gr.", loss shown, coefficient not applied gives gr.real_val/ followed by
        /// FuncPrefix and fgetfiderkoef(gr.idfiders, dt).
        /// </summary>
        private static string GetDataField(bool inUseLoss, bool inLossOnly, bool inUseKoef, string inAlias)
        {
            string fld;
            string KoefField = ARM.MainVar.FuncPrefix + "fgetfiderkoef(" + inAlias + "idfiders, dt)";
            if (inUseLoss)                   //Показывать ли потери
            {
                if (inUseKoef)               //Учитывать коэффициент трансформации?
                {
                    fld = inAlias + "real_val";
                }
                else
                {
                    fld = inAlias + "real_val/" + KoefField;
                }
            }
            else
            {
                if (inUseKoef)
                {
                    fld = inAlias + "real_val2";
                }
                else                          //Величина фидера из таблицы d_GR30 без какой-либо обработки
                {
                    fld = inAlias + "val";
                }
            }
            // Loss-only replaces whatever the branch above chose: |real_val - real_val2| with the
            // coefficient applied, otherwise the absolute difference between the divided real_val
            // and the raw val.
            if (inLossOnly)               //Только потери
            {
                if (inUseKoef)
                {
                    fld = "abs(" + inAlias + "real_val - " + inAlias + "real_val2)";
                }
                else
                {
                    fld = "abs((" + inAlias + "real_val/" + KoefField + ") - " + inAlias + "val)";
                }
            }
            return fld;
        }

        /// <summary>
        /// Проверка цельности данных по группе и занесение их в результирующую запись
        /// </summary>
        /// <param name="TmpResult">Результирующая запись</param>
        /// <param name="inTaskSendFullDataOnly">Требование полный данных</param>
        /// <param name="inDate">такая дата</param>
        /// <param name="inGroup">группа фидеров</param>
        /// <param name="inSessionID">Такой Id сессии</param>
        /// <param name="inTransport">Такой Id транспорта</param>
        /// <returns>Флаг успешной корректировки</returns>
        private bool DataConsistencyCheckGr(ref SMaketProcessingResult TmpResult, bool inTaskSendFullDataOnly, DateTime inDate, Int32 inGroup, Int32 inSessionID, Int32 inTransport)
        {
            //сразу приведем переменные к подходящему формату
            string tDate     = ARM.MainVar.StrToDateFormat(inDate.ToString(ARM.MainVar.cDT));          //Start Date in right format
            string tDatenext = ARM.MainVar.StrToDateFormat(inDate.AddDays(1).ToString(ARM.MainVar.cDT));//End Date in right format

            //Переменные для хранения результатов запросов
            Int32 FstStExpectedAmount = dm.GetNumber("select count(*) as Cnt from gr_sostav gs, t_fiders tf where idgr = {0} and gs.idfiders = tf.idfiders and tf.idtypefider != {1}", inGroup, 40);
            // Slots per member use the half-hour day length, 48 adjusted for clock changes,
            // whatever interval the task uses; the expected member count above counts membership
            // rows whose fider type is not 40.
            Int32 SideFstStExpAmount = GetStandardIntegretyCnt(inDate, 48);
            Int32 IntegrityFailures = 0;

            try
            {
                // First stage counts the day's integrity-100 rows per member fider, direction and
                // znak; a member with no such row produces no result row.
                string qry = "select sostav.idfiders, sostav.dr, count(*) as Cnt " +
                             "from gr_sostav sostav, d_gr30 dgr, t_fiders tf " +
                             "where sostav.idgr = " + inGroup +
                             " and dgr.idfiders = sostav.idfiders and dgr.dr = sostav.dr and " +
                             "      dgr.dt >= " + tDate + " and dgr.dt < " + tDatenext +
                             " and   dgr.integrity = 100 and tf.idfiders = sostav.idfiders and tf.idtypefider != " + 40 + //#736, ускоренный удаленный, коэф 0
                             " group by sostav.idfiders, sostav.dr, sostav.znak";
                dmExecQry(dbSet, "FistStageAnalize", qry);
                DataRowCollection FstStRows = dbSet.Tables["FistStageAnalize"].Rows;
                // Fewer result rows than membership rows means some members have no full-integrity
                // data for the day at all.
                if (FstStRows.Count < FstStExpectedAmount) //Фидеры были пропущены. 1й этап: фидер отсутствует полностью (даже если все данные зафейлены - они будут в БД)
                {
                    // Left-joins the membership to the first-stage set and keeps the members with
                    // no match, in fider and direction order.
                    string qry1 = 
                                "select aa.idfiders, aa.dr " +
                                "from ( " +
                                    "select sostav1.idfiders, sostav1.dr, orig.idfiders as prs " +
                                    "from t_fiders tf1, gr_sostav sostav1 " +
                                    "     left join (  " +
                                        "select sostav.idfiders, sostav.dr " +
                                        "from gr_sostav sostav, d_gr30 dgr, t_fiders tf " +
                                        "where sostav.idgr = " + inGroup +
                                        " and dgr.idfiders = sostav.idfiders and dgr.dr = sostav.dr and " +
                                        "      dgr.dt >= " + tDate + " and dgr.dt < " + tDatenext +
                                        " and   dgr.integrity = 100 and tf.idfiders = sostav.idfiders and tf.idtypefider != " + 40 + //#736, ускоренный удаленный, коэф 0
                                        " group by sostav.idfiders, sostav.dr, sostav.znak " +
                                    ") orig on sostav1.idfiders = orig.idfiders and sostav1.dr = orig.dr " +
                                "where sostav1.idgr = " + inGroup + " and sostav1.idfiders = tf1.idfiders " +
                                " and tf1.idtypefider != " + 40 +
                                ") aa " +
                                "where aa.prs is null " +
                                "order by aa.idfiders, aa.dr ";
                    dmExecQry(dbSet, "SecondStageAnalize", qry1);
                    DataRowCollection SecStRows = dbSet.Tables["SecondStageAnalize"].Rows;

                    foreach (DataRow dRow in SecStRows)
                    {
                        int cIdfider = int.Parse(dRow["idfiders"].ToString());
                        int cDrCode =  int.Parse(dRow["dr"].ToString());
                        ARM.WWErrors.ToConsole(1, inSessionID, inTransport, true, ARM.Properties.CommonResource.logElementGroupFind,
                                                inGroup, dm.GetString("select namegr from gr_descr where idgr = {0}", inGroup),
                                                cIdfider, dm.GetString("select namefider from t_fiders where idfiders = {0}", cIdfider), ARM.MainVar.DirectionToStr(cDrCode), 
                                                inDate.ToString("d"));
                        // Each wholly missing member counts as a full day of failures, for example
                        // 48 on an ordinary day.
                        IntegrityFailures += SideFstStExpAmount;
                    }
                }
                foreach (DataRow dRow in FstStRows) //первый этап: проверка на точное соответствие числа записей по фидеру в группе от эпохи с их числом в таблице абс.значений
                {
                    int curCnt = int.Parse(dRow["Cnt"].ToString());
                    // A member whose full-integrity count equals the expected day length passes
                    // without further reads; any other count triggers a scan of all its rows,
                    // whatever their integrity.
                    if (curCnt != SideFstStExpAmount)
                    {
                        string qSub_Idfiders = dRow["Idfiders"].ToString();
                        string qSub_Dr = dRow["Dr"].ToString();
                        DataSet ds = new DataSet();
                        string qrysig = "select * from d_gr30 dgr where " + //Будем искать ошибки или неверно удаленные данные
                                        " dgr.dt >= " + tDate + " and dgr.dt < " + tDatenext +
                                        " and dgr.idfiders = " + qSub_Idfiders +
                                        " and dgr.dr = " + qSub_Dr +
                                        " order by ind";
                        dmExecQry(ds, "WrongFiderFinder", qrysig);
                        DataRowCollection drcls = ds.Tables["WrongFiderFinder"].Rows;

                        //Проход 1: на наличие плавающих ошибок (есть запись, но затесалась) или на неверно поставленный признак удаления
                        int TpExpIndex = 1;
                        // Walks rows in Ind order with TpExpIndex as the next Ind expected.
                        // Example: Ind 1, 2, 5, 6: after 2 it expects 3, row 5 adds 5 - 3 = 2
                        // failures and moves the expectation to 6, and row 6 moves it to 7. A
                        // repeated or lower Ind adds 1 failure and does not move it back.
                        foreach (DataRow subRow in drcls)
                        {
                            //2) Собственно поиск
                            int subInst = int.Parse(subRow["Ind"].ToString());
                            // On a gap the expected index moves past the row found, so each
                            // missing slot counts once as a failure.
                            if (TpExpIndex != subInst) //Один из фидеров отсутствует. Мы ожидаем, что будут идти по порядку
                            {
                                int drcode1 = int.Parse(qSub_Dr);
                                ARM.WWErrors.ToConsole(1, inSessionID, inTransport, true, ARM.Properties.CommonResource.logEGRecordNotFound,
                                    inGroup, dm.GetString("select namegr from gr_descr where idgr = {0}", inGroup),
                                    qSub_Idfiders, dm.GetString("select namefider from t_fiders where idfiders = {0}", qSub_Idfiders),
                                     ARM.MainVar.DirectionToStr(drcode1), inDate.ToString("d"), subInst);

                                IntegrityFailures += Math.Max(1, subInst - TpExpIndex);
                                TpExpIndex = Math.Max(TpExpIndex, subInst + 1);
                            }
                            else
                            {
                                TpExpIndex++; //Если запись нормальная
                            }
                            //3а) Если же запись осталась, а интегрированность была выставлена неверно
                            int curIntegrity = int.Parse(subRow["Integrity"].ToString());
                            // A row below full integrity is counted as a failure on top of any gap
                            // already counted for it.
                            if (curIntegrity < 100)
                            {
                                int drcode = int.Parse(qSub_Dr);
                                ARM.WWErrors.ToConsole(1, inSessionID, inTransport, true,
                                                        ARM.Properties.CommonResource.logEGDataError,
                                                        inGroup, dm.GetString("select namegr from gr_descr where idgr = {0}", inGroup),
                                                        qSub_Idfiders, dm.GetString("select namefider from t_fiders where idfiders = {0}", qSub_Idfiders),
                                                        ARM.MainVar.DirectionToStr(drcode), inDate.ToString("d"), subInst, "", curIntegrity);
                                IntegrityFailures++;
                            }
                        }
                        // Проход 2: Он - самый простой. Смотрим последний прочитанный регистр - его порядковый номер должен совпадать с ожидаемым;
                        // Если не совпадает - значит какие-то регистры просто отсутствует
                        if (TpExpIndex <= SideFstStExpAmount)
                        {
                            // The remaining slots after the last expected Ind are missing: with 48
                            // expected and TpExpIndex 7 as in the example above, 48 - 7 + 1 = 42
                            // more failures.
                            IntegrityFailures += SideFstStExpAmount - TpExpIndex + 1;
                            ARM.WWErrors.ToConsole(1, inSessionID, inTransport, true, ARM.Properties.CommonResource.logEGNotEnoughData, inGroup,
                                    dm.GetString("select namegr from gr_descr where idgr = {0}", inGroup), qSub_Idfiders, dm.GetString("select namefider from t_fiders where idfiders = {0}", qSub_Idfiders),
                                    SideFstStExpAmount - TpExpIndex + 1, int.Parse(qSub_Dr));
                        }
                
                    }
                }
                // Share of good slots over all members: with 4 membership rows, 48 slots each and
                // 6 failures, (1 - 6/192) * 100 = 96.875. ReturnCodeParse is called after the
                // percentage is set, and the return value below reads the ReturnCode it leaves.
                TmpResult.DataPercentage = (1 - ((double)IntegrityFailures) / ((double)(FstStExpectedAmount * SideFstStExpAmount))) * 100;
                TmpResult.ReturnCodeParse();
            }
            catch (Exception ex)
            {
                // Any exception while querying or parsing is logged, and the method returns false
                // without reaching the final check.
                ARM.WWErrors.ToConsole(1, inTransport, ARM.Properties.CommonResource.logErrCheckData,  ex.Message);
                return false;
            }
            // Without the full-data requirement the result is true; with it, true only when
            // ReturnCode is DataOk.
            return (inTaskSendFullDataOnly? (TmpResult.ReturnCode == eMaketReturnCode.DataOk): true);
        }

        /// <summary>
        /// Проверяет цельно объема данных по отдельному фидеру и заполняет результирующую запись (указываем только Id фидера)
        /// </summary>
        /// <param name="TmpResult">Результирующая запись</param>
        /// <param name="inTaskSendFullDataOnly">требование полных данных</param>
        /// <param name="inDate">такая дата</param>
        /// <param name="inFiderId">Id требуемого фидера</param>
        /// <param name="inTestingFiderId">Код фидера в макете</param>
        /// <param name="inTestingFiderDr">требуемое Dr</param>
        /// <param name="inSessionID">Id сессии</param>
        /// <param name="inIntegrityCnt">Интегрированность в минутах</param>
        /// <returns>Флаг успешного завершения</returns>
        public bool DataConsistencyCheckFider(ref SMaketProcessingResult TmpResult, bool inTaskSendFullDataOnly, 
            DateTime inDate, Int32 inFiderId, 
                                    string inTestingFiderId, Int32 inTestingFiderDr, 
                                    Int32 inSessionID, Int32 inIntegrityCnt, Int32 inTransport)
        {
            //Обычно обрабатываемый фидер присылает данные целиком за сутки. У нас интегрированность может быть 30 минут (т.е 48 измерений) или 60 минут (24 измерения)
            //Все автоматически корректируется в зависимости от переходов на летнее время (-1 час) и на зимнее время (+1 час)
            Int32 SideFstStExpAmount = 0;
            // The interval picks the base day length, 48 or 24, which GetStandardIntegretyCnt
            // adjusts for clock-change days; other intervals throw after logging.
            switch (inIntegrityCnt)
            {
                case 30:
                    SideFstStExpAmount = GetStandardIntegretyCnt(inDate, 48);
                    break;
                case 60:
                    SideFstStExpAmount = GetStandardIntegretyCnt(inDate, 24);
                    break;
                default:
                    ARM.WWErrors.ToConsole(1, inTransport, ARM.Properties.CommonResource.logProcFiderData, inIntegrityCnt.ToString(), "(DataConsistencyCheckFider)");
                    throw new Exception(ARM.Properties.CommonResource.logProcFiderDataAbort + " (DataConsistencyCheckFider)");
            }
            Int32 IntegrityFailures = 0;

            string tDate = ARM.MainVar.StrToDateFormat(inDate.ToString(ARM.MainVar.cDT));          //Start Date in right format
            string tDatenext = ARM.MainVar.StrToDateFormat(inDate.AddDays(1).ToString(ARM.MainVar.cDT));//End Date in right format
            string inFD = inTestingFiderDr.ToString();

            DataSet ds = new DataSet();
            // Reads every row of this fider and direction for the day, whatever its integrity, in
            // Ind order for the scan below.
            string qrysig = "select * from d_gr30 dgr where " + //Будем искать ошибки или неверно удаленные данные
                            " dgr.dt >= " + tDate + " and dgr.dt < " + tDatenext +
                            " and dgr.idfiders = " + inFiderId +
                            " and dgr.dr = " + inFD +
                            " order by ind";
            dmExecQry(ds, "WrongFiderFinder", qrysig);
            DataRowCollection drcls = ds.Tables["WrongFiderFinder"].Rows;

            //Проход 1: на наличие плавающих ошибок (есть запись, но затесалась) или на неверно поставленный признак удаления
            Int32 TpExpIndex = 1;
            // Counts rows flagged as 25th hour; such rows are exempt from the gap check and never
            // advance TpExpIndex.
            Int32 hour25DataExistanceCase = 0;
            foreach (DataRow subRow in drcls)
            {
                //2) Собственно поиск
                int subInst = int.Parse(subRow["Ind"].ToString());
                bool hour25case = int.Parse(subRow["h25"].ToString()) == 1; // 25й час

                // Same gap counting as in the group check, except that 25th-hour rows are never
                // treated as out of place.
                if (TpExpIndex != subInst && !hour25case) //Один из фидеров отсутствует. Мы ожидаем, что будут идти по порядку
                {
                    int drcode1 = inTestingFiderDr;
                    ARM.WWErrors.ToConsole(1, inSessionID, inTransport, true,ARM.Properties.CommonResource.logDataNotFoundFider,
                        inTestingFiderId, 
                        dm.GetString("select namefider from t_fiders where idfiders = {0}", inFiderId),
                        ARM.MainVar.DirectionToStr(drcode1), inDate.ToString("d"), subInst);
                    // Example: rows Ind 1, 2, 5 add 5 - 3 = 2 failures at Ind 5, and the next
                    // expected Ind becomes 6.
                    IntegrityFailures += Math.Max(1, subInst - TpExpIndex);
                    TpExpIndex = Math.Max(TpExpIndex, subInst + 1);
                }
                else
                {
                    if (!hour25case)
                    {
                        TpExpIndex ++; //Если запись нормальная
                    }
                    else
                    {
                        hour25DataExistanceCase++;
                    }
                }
                //3) Если же запись осталась, а интегрированность была выставлена неверно
                int curIntegrity = int.Parse(subRow["Integrity"].ToString());
                // A partial-integrity row is a failure even when its Ind is in place, and
                // 25th-hour rows are checked here too.
                if (curIntegrity < 100)
                {
                    int drcode = inTestingFiderDr;
                    ARM.WWErrors.ToConsole(1, inSessionID, inTransport, true,
                        ARM.Properties.CommonResource.logErrDataFider, 
                        curIntegrity, inTestingFiderId, 
                        dm.GetString("select namefider from t_fiders where idfiders = {0}", inFiderId),
                        ARM.MainVar.DirectionToStr(drcode), inDate.ToString("d"), 
                        subInst);
                    IntegrityFailures++;
                }
            }

            //Проход 2: проверяем, что записей (с учётом 25го часа) не меньше ожидаемого количества

            if (TpExpIndex + hour25DataExistanceCase <= SideFstStExpAmount)
            {
                // The shortage test includes the 25th-hour rows, but the amount added uses only
                // the ordinary position. Example: on a 50-slot day with 48 ordinary rows and two
                // 25th-hour rows, 49 + 2 > 50 adds nothing; with one 25th-hour row, 49 + 1 <= 50
                // adds 50 - 49 + 1 = 2.
                IntegrityFailures += SideFstStExpAmount - TpExpIndex + 1;
                ARM.WWErrors.ToConsole(1, inSessionID, inTransport, true,
                    ARM.Properties.CommonResource.logNotEnoughDataFider, 
                    inTestingFiderId, dm.GetString("select namefider from t_fiders where idfiders = {0}", inFiderId),
                    SideFstStExpAmount - TpExpIndex + 1, inTestingFiderDr);
            }

            // Example: 3 failures against 48 expected slots give (1 - 3/48) * 100 = 93.75.
            TmpResult.DataPercentage = (1 - ((double)IntegrityFailures) / ((double)(SideFstStExpAmount))) * 100;
            TmpResult.ReturnCodeParse();
            // True when full data are not required, otherwise only when ReturnCode is DataOk.
            return (!inTaskSendFullDataOnly || TmpResult.ReturnCode == eMaketReturnCode.DataOk);
        }


        /// <summary>
        /// Посчитать ожидаемое количество записей min
        /// </summary>
        /// <param name="inDate">Дата</param>
        /// <param name="inAwaitingDataLength">ожидаемая длина данных за обычные сутки</param>
        private int GetStandardIntegretyCnt(DateTime inDate, Int32 inAwaitingDataLength)
        {
            //Определяем, есть ли в эти сутки переход на летнее/зимнее время
            var dlsType = DayLightSavingTime.GetDayLightSavingTime(inDate, ARM.Config.Instance.IsUseDaylightSavingTime);
            // On an ordinary day the given length comes back unchanged, whatever it is.
            Int32 SideFstStExpAmount = inAwaitingDataLength;
            // On clock-change days any length other than 24 is treated as the 48-slot series.
            bool AwaitingDataLengthIs24 = inAwaitingDataLength == 24; //Иначе это 48
            if (dlsType == EDayLightSavingType.SummerToWinter)     //Переход на зимнее время: в сутках добавляется час
            {
                // Example: 48 becomes 50 and 24 becomes 25.
                SideFstStExpAmount = AwaitingDataLengthIs24 ? 25 : 50;
            }

            if (dlsType == EDayLightSavingType.WinterToSummer) //Последний час убирается - зимой 2:00, потом сразу же 3:00 
            {
                //В сутках 23 часа, т.е. вместо 48 получасовых записей должно быть 46
                SideFstStExpAmount = AwaitingDataLengthIs24 ? 23 : 46;
            }
            
            // The possible results are 23, 24 or 25 for hourly data and 46, 48 or 50 for half-hour
            // data.
            return SideFstStExpAmount;
        }
    }

}
