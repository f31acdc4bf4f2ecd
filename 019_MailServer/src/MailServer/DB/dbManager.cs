/*
 * Builds, for one task and one day, the list of per-feeder and per-group interval series, each
 * scored for completeness. getFiderDataGR may first link the month's pending compensation records
 * to the current session. It then runs one SQL query per feeder against the half-hour table and
 * walks the rows direction by direction into 48 or 24 slots plus hour-25 slots. Each value is
 * rounded with a remainder carried from slot to slot, and the series is scored by
 * DataConsistencyCheckFider. Groups follow a similar path through getGrSelect and
 * DataConsistencyCheckGr, or through InvertedGrpCalculation for the inverted round type.
 * StartRounding, FinishRounding and GetDataField assemble the SQL text by database type and task
 * flags, and GetStandardIntegretyCnt adjusts the expected interval count on daylight-saving change
 * days.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ARM;
using ARM.Properties;
using ARM.UI;

namespace MailServer.DB{
    internal partial class dbManager
    {
        /// <summary>
        /// Returns null when Task.IDTask is 0; otherwise feeders and groups sorted by sortNum, then
        /// IdFiders, then dr. IntegratedMinutes must be 30 or 60, or the call throws before any
        /// query runs. DataPreroundKoef scales the stored val before rounding, while real_val keeps
        /// the unscaled database value. addParams is only handed on to GetAddFiderParams.
        /// </summary>
        public List<fiders_GR_info> getFiderDataGR(
            MailTaskRecord Task,
            DateTime date,
            bool UseHour25,
            bool ShowEmptyDailyData,
            int IntegratedMinutes,
            int DataPreroundKoef,
            List<string> addParams
        )
        {
            // идентификатор задания, по которому будут выбираться данные  для телеметрии (ИАСКУЭ)
            int idtask = Task.IDTask;
            List<fiders_GR_info> FidersInfo = new List<fiders_GR_info>();

            // Rounding remainder that RoundProcessing carries from one slot to the next. It is
            // reset to 0 for every direction and every group, and the tail calculations may seed
            // it with a starting remainder for the tailed round types.
            double DataPreroundingError = 0;

            // Picks the value column or expression (consumption, loss, or loss only, with or
            // without the feeder coefficient) under the "gr." alias used in the query below.
            string strFieldSelect = GetDataField(Task.useLoss, Task.LossOnly, Task.useKoef, "gr.");

            string indCalc;
            int columns;

            // indCalc is the SQL expression that becomes the output Ind, and columns is the count
            // of regular slots; hour-25 values are placed after those slots.
            switch (IntegratedMinutes)
            {
                case 30:
                    indCalc = " Ind ";
                    columns = 48;
                    break;
                case 60:
                    // Maps half-hour indices to hours: Ind 1 and 2 give 1, Ind 3 and 4 give 2, and
                    // so on up to 48 giving 24.
                    indCalc = " trunc(((Ind-1)/2)+1) ";
                    if (ARM.Config.Instance.DB_TYPE == "MS")
                    {
                        // On SQL Server, round with a nonzero third argument truncates instead of
                        // rounding, which matches the trunc used on the other database.
                        indCalc = " round(((Ind-1)/2)+1, 0, 1) ";
                    }
                    columns = 24;
                    break;
                default:
                    // Any other interval length is logged and aborts the call.
                    ARM.WWErrors.ToConsole(1, Task.IDTransport, CommonResource.logProcFiderData, IntegratedMinutes.ToString(), "");
                    throw new Exception(CommonResource.logProcFiderDataAbort);
            }

            if (Task.autoCompensation)
            {
                // First day of the date's month: the 15th gives AddDays(-14), so the 1st. The
                // window [1st, date) excludes the day itself, and on the 1st it is empty.
                DateTime prevMonth = date.Date.AddDays(1 - date.Day);
                DataSet ds = new DataSet();
                // Selects compensations whose source archive belongs to this task and month window
                // and that are not yet linked to a destination archive.
                string query = @"
select comp.* from ms_compensation comp, ms_archive arch 
where comp.src_idarc_ref = arch.idarc and arch.idtask = {0} and arch.dtdata >= {1} and arch.dtdata < {2} and comp.dst_idarc_ref is null
";
                // The {0}..{2} placeholders are filled from the arguments after the query text.
                dmExecQry(
                    ds,
                    "tblActualCompensation",
                    query,
                    Task.IDTask, 
                    MainVar.DateToDateFormat(prevMonth),
                    MainVar.DateToDateFormat(date.Date)
                );
                DataTable tblActualCompensation = ds.Tables["tblActualCompensation"];
                var idNotArchiveDataRecord = Task.IDSession;

                // Each pending compensation row of the task is linked, by its own feeder and
                // direction, to this run's archive. The update statements are concatenated and
                // then sent as one command.
                var tmpCompensations = tblActualCompensation.Select();
                string updateCompQuery = "";
                for (int i = 0; i < tmpCompensations.Length; i++)
                {
                    Console.WriteLine(tmpCompensations[i][0]);
                    var val = Double.Parse(tmpCompensations[i][4].ToString());

                    updateCompQuery += $"update ms_compensation set dst_idarc_ref = {idNotArchiveDataRecord} where src_idarc_ref = {tmpCompensations[i][0]} and fidersid = {tmpCompensations[i]["fidersid"]} and directionid = {tmpCompensations[i]["directionid"]}; ";
                }
                // No command is sent when no pending compensation was found.
                if (updateCompQuery != "")
                    dm.ExecCommand(updateCompQuery);
            }


			//получить тело запроса для данных ИАСКУЭ
			string strSelect =  "SELECT namefider, serial, " + indCalc + " as Ind, " +
									"dr, sum(real_val) as real_val, zn1, zn2, zn3, zn4" +
									(UseHour25 ? ", h25 " : " ") +
                                    ", max(rcode) as rcode" +
                " from (" +
                "SELECT fid.namefider, schet.serial, gr.Ind, gr.Dr, " + 
                "cast(" + StartRounding(Task.roundtype) + "(" +
                                (ARM.Config.Instance.DB_TYPE == "MS" ?
                                    "" : "cast(") +
                                    strFieldSelect + (Task.energyUnit == EnergyUnits.MWt ? "/1000" : "") +
                                (ARM.Config.Instance.DB_TYPE == "MS" ?
                                    "" : " as numeric)") +
                                ", " + FinishRounding(Task.roundtype, Task.roundplace) + ") as float) as real_val, auto.zn1 " + (Task.energyUnit == EnergyUnits.MWt ? "/1000" : "") + " as zn1, auto.zn2 " + (Task.energyUnit == EnergyUnits.MWt ? "/1000" : "") + " as zn2, auto.zn3 " + (Task.energyUnit == EnergyUnits.MWt ? "/1000" : "") + " as zn3, auto.zn4 " + (Task.energyUnit == EnergyUnits.MWt ? "/1000" : "") + " as zn4, h25,  gr.rcode as rcode" +
                                " FROM t_fiders fid, t_schet schet, d_GR30 gr left join d_autoread auto on auto.idFiders = gr.idFiders and auto.DT = {2} and auto.dr = gr.dr" +
                                " WHERE gr.idFiders = {0} and gr.DT >= {1} and gr.DT < {2} and fid.idfiders = gr.idFiders and schet.idSchet = " + MainVar.FuncPrefix + "fGetidSchet(gr.idFiders, gr.DT) and schet.idFiders=gr.idFiders and (gr.rcode not in (" + NotAcceptableRcodeList + "))) a" +
                                " group by Dr, serial, namefider, " + indCalc + ", dr, zn1, zn2, zn3, zn4" + (UseHour25 ? ", h25" : "") +
                                " ORDER BY Dr, Ind";

			//определяем данные какого ТУ надо передать
			if (idtask != 0)
			{
                // Each feeder of the task gets its own run of the query built above, with {0} the
                // feeder id, {1} the day's start and {2} the next day's start.
                FiderInfo[] fidersByTask = getFidersInfoByTask(idtask, date);

                foreach (FiderInfo FiderInfoItem in fidersByTask)
                {
                    // The inner query reads every half-hour row of the feeder for the day, except
                    // those whose rcode is in the rejected list. It joins the feeder name, the
                    // meter serial valid at each row's time and the auto-read values stamped at
                    // the next day's start for the same direction. The value is rounded in SQL and
                    // divided by 1000 for MWh. The outer query groups by the computed Ind, so in
                    // hourly mode two half-hours are summed into one row with the larger rcode. It
                    // orders by Dr and Ind.
                    dmExecQry(
                        dbSet,
                        "getFiderDataGR",
                        strSelect,
                        FiderInfoItem.FiderId,
                        MainVar.StrToDateFormat(date.ToString(MainVar.cDT)),
                        MainVar.StrToDateFormat(date.AddDays(1).ToString(MainVar.cDT))
                    );
                    // Because the rows come sorted by Dr, the direction loop below consumes them
                    // in one forward pass.
                    DataRowCollection rows = dbSet.Tables["getFiderDataGR"].Rows;

                    // rawDataOffset is shared by all directions of this feeder: each direction
                    // starts where the previous one stopped reading.
                    int rawDataOffset = 0;
                    int curRawDataInd = -1;

                    // Calculated feeders use their own direction list; the others try the four
                    // directions 1..4 in ascending order, which matches the Dr order of the rows.
                    foreach (int dr in FiderInfoItem.FiderType == ARM.MainVar.FiderAccTypes.Calculated ? FiderInfoItem.Drs : new List<int>(new int[] { 1, 2, 3, 4 }))
                    {
                        DataPreroundingError = 0;

                        // Non-tailed round types always build the series. For tailed types,
                        // FiderTailsCalculation must return true and supplies the starting
                        // remainder; otherwise the else branch skips this direction's rows.
                        if (((Task.roundtype != ERoundType.TAILED_TRUNC)
                            && (Task.roundtype != ERoundType.TAILED_MATH)
                            && (Task.roundtype != ERoundType.TAILED_MATH_TRANSIT)
                            && (Task.roundtype != ERoundType.INVERTED_TMT))
                            || FiderTailsCalculation(Task, FiderInfoItem.FiderId, dr, date, out DataPreroundingError))
                        {
                            var fider = new fiders_GR_info(0);
                            // DonDr stays as the constructor set it unless the feeder names a
                            // different direction as its donor direction.
                            if (FiderInfoItem.DonDr > 0 && FiderInfoItem.DonDr != dr)
                            {
                                fider.DonDr = false;
                            }
                            fider.CodeInMaket = FiderInfoItem.CodeInMaket;
                            fider.IdFiders = FiderInfoItem.FiderId;
                            fider.dr = dr;
                            fider.val_summ = 0;

                            fider.Object = Task.objectid;
                            fider.FiderName = FiderInfoItem.FiderName;
                            fider.SerialNumber = FiderInfoItem.Serial;
                            fider.SerialBilNumber = FiderInfoItem.SerialBil;
                            fider.FiderType = FiderInfoItem.FiderType;
                            fider.FiderTypeCalc = FiderInfoItem.FiderTypeCalc;
                            fider.sortNum = FiderInfoItem.sortNum;
                            fider.UseSufix = FiderInfoItem.UseSufix;

                            // Hour-25 rows are written after the regular slots: 48, then 49 for
                            // half-hours, or 24 and up for hours, but never at 50 or beyond.
                            int val25 = columns;

                            // Stops at the first row of another direction, leaving it for the next
                            // pass of the outer loop.
                            while (rawDataOffset < rows.Count)
                            {
                                //проверяем, что запись относится к текущему направлению
                                if (dr != Convert.ToInt32(rows[rawDataOffset]["Dr"].ToString()))
                                {
                                    break;
                                }

                                // Each row of one direction carries the auto-read values joined
                                // for that direction, and a non-null value from a later row
                                // overwrites an earlier one.
                                if (!(rows[rawDataOffset]["zn1"] is DBNull))
                                {
                                    fider.zn1 = double.Parse(rows[rawDataOffset]["zn1"].ToString());
                                }
                                if (!(rows[rawDataOffset]["zn2"] is DBNull))
                                {
                                    fider.zn2 = double.Parse(rows[rawDataOffset]["zn2"].ToString());
                                }
                                if (!(rows[rawDataOffset]["zn3"] is DBNull))
                                {
                                    fider.zn3 = double.Parse(rows[rawDataOffset]["zn3"].ToString());
                                }
                                if (!(rows[rawDataOffset]["zn4"] is DBNull))
                                {
                                    fider.zn4 = double.Parse(rows[rawDataOffset]["zn4"].ToString());
                                }

                                curRawDataInd = int.Parse(rows[rawDataOffset]["Ind"].ToString()) - 1; // смещаем индексы к базе с 0
                                // Example: half-hour mode, first hour-25 row goes to slot 48 and
                                // val25 becomes 49; a second goes to 49; a third keeps its Ind-1
                                // slot.
                                if (UseHour25 && int.Parse(rows[rawDataOffset]["h25"].ToString()) == 1 && val25 < 50)
                                {
                                    curRawDataInd = val25++;
                                }

                                // Slots outside 0..49 and rows with null value are skipped but
                                // still consumed; such slots keep DataPresent unset.
                                if (curRawDataInd >= 0 && curRawDataInd < 50 && !(rows[rawDataOffset]["real_val"] is DBNull))
                                {
                                    fider.val[curRawDataInd].val = double.Parse(rows[rawDataOffset]["real_val"].ToString());//определяем val
                                    fider.val[curRawDataInd].real_val = fider.val[curRawDataInd].val;//определяем real_val
                                    if (DataPreroundKoef != 1)
                                    {
                                        // Scaling happens before rounding, so the rounding place
                                        // applies to the scaled number, while real_val above keeps
                                        // the original.
                                        fider.val[curRawDataInd].val = fider.val[curRawDataInd].val * DataPreroundKoef;
                                    }
                                    // The carried remainder makes the rounded slots add up close
                                    // to the unrounded sum; val_summ adds the rounded values.
                                    RoundProcessing(Task.roundtype, Task.roundplace, ref DataPreroundingError, ref fider.val[curRawDataInd].val);
                                    fider.val_summ = fider.val_summ + fider.val[curRawDataInd].val;
                                    fider.val[curRawDataInd].DataPresent = true;
                                    fider.val[curRawDataInd].rcode = int.Parse(rows[rawDataOffset]["rcode"].ToString());
                                }
                                rawDataOffset++;
                            }

                            // A calculated feeder is checked and kept only for its direction 1;
                            // series built for its other directions are discarded.
                            if ((FiderInfoItem.FiderType != ARM.MainVar.FiderAccTypes.Calculated) || (fider.dr == 1))
                            {
                                // Completeness is scored only for directions and quadrants enabled
                                // by the task masks; otherwise DataIntegrity keeps its initial
                                // state.
                                if (IsDrQdUsed(FiderInfoItem.FiderId, date, Task.DrMask, Task.Quadrant, fider.dr))
                                {
                                    DataConsistencyCheckFider(ref fider.DataIntegrity, Task.sendFullDataOnly, date, FiderInfoItem.FiderId, fider.CodeInMaket, fider.dr, Task.IDSession, IntegratedMinutes, Task.IDTransport);
                                }

                                // Copied so the keys added next do not change the feeder's own
                                // dictionary; Dictionary.Add throws if the feeder's grouping
                                // already has Dr, body or Dt.
                                fider.Grouping = new Dictionary<string, int>(FiderInfoItem.Grouping);

                                fider.Grouping.Add("Dr", dr);
                                fider.Grouping.Add("body", 0);
                                // The date is keyed by its hash code, which is equal for equal
                                // DateTime values.
                                fider.Grouping.Add("Dt", date.GetHashCode());
                                // Only the feeder's own grouping values, without the keys added
                                // here, are passed on.
                                fider.AddParams = GetAddFiderParams(FiderInfoItem.Grouping.Keys, addParams, fider.Grouping.Where(g => g.Key != "Dr" && g.Key != "Gr" && g.Key != "body" && g.Key != "Dt").Select(g => g.Value), date);

                                // On the day clocks move forward, the fixed slots 6 and 7, or slot
                                // 3 in hourly mode, are flagged present even when no row filled
                                // them.
                                if (DayLightSavingTime.GetDayLightSavingTime(date, ARM.Config.Instance.IsUseDaylightSavingTime) == EDayLightSavingType.WinterToSummer)
                                {
                                    switch (IntegratedMinutes)
                                    {
                                        case 30:
                                            fider.val[6].DataPresent = true;
                                            fider.val[7].DataPresent = true;
                                            break;
                                        case 60:
                                            fider.val[3].DataPresent = true;
                                            break;
                                        default:
                                            ARM.WWErrors.ToConsole(1, Task.IDTransport, CommonResource.logProcFiderData + "(1)", IntegratedMinutes.ToString(), "");
                                            throw new Exception(CommonResource.logProcFiderDataAbort);
                                    }
                                }

                                // The feeder's own direction mask wins if any of its four entries
                                // is nonzero; otherwise the task mask applies. The quadrant mask
                                // is chosen the same way.
                                int[] DrMaskChecking = new int[] { FiderInfoItem.DrMask.DrAPlus, FiderInfoItem.DrMask.DrAMinus, FiderInfoItem.DrMask.DrRPlus, FiderInfoItem.DrMask.DrRMinus };
                                DirectionMask DrMaskDirection = DrMaskChecking.Any(d => d != 0) ? FiderInfoItem.DrMask : Task.DrMask;

                                int[] QuadrChecking = new int[] { FiderInfoItem.Quadrant.ROne, FiderInfoItem.Quadrant.RTwo, FiderInfoItem.Quadrant.RThree, FiderInfoItem.Quadrant.RFour };
                                SQuadrant QuadrantDirection = QuadrChecking.Any(q => q != 0) ? FiderInfoItem.Quadrant : Task.Quadrant;
                                // Calculated feeders are always kept. For the others,
                                // MaskDirection runs only if IsDrQdUsed passes, and it may change
                                // fider.dr through the ref argument before the feeder is added.
                                if (FiderInfoItem.FiderType == ARM.MainVar.FiderAccTypes.Calculated
                                    || (IsDrQdUsed(FiderInfoItem.FiderId, date, DrMaskDirection, QuadrantDirection, fider.dr)
                                        && MaskDirection(DrMaskDirection, ref fider.dr)))
                                {
                                    FidersInfo.Add(fider);
                                }
                            }
                        }
                        else
                        {
                            // Skips the rows of a direction whose tail calculation failed, so the
                            // next direction starts at its own rows.
                            while (rawDataOffset < rows.Count && dr == Convert.ToInt32(rows[rawDataOffset]["Dr"].ToString()))
                            {
                                rawDataOffset++;
                            }
                        }
                    }
                }

                // Group ids are fetched before the round-type branch, though the inverted branch
                // below does not use them.
                int[] groupsByTask = getFidersGroupsByTask(idtask, false);

                // With the inverted round type, group series come from InvertedGrpCalculation, and
                // the method returns here without the regular group pass.
                if (Task.roundtype == ERoundType.INVERTED_TMT)
                {
                    ArrayList invertedGroups = new ArrayList();
                    InvertedGrpCalculation(Task, date, 25, ref invertedGroups, true);
                    foreach (fiders_GR_UPPD_info invertedGroup in invertedGroups)
                    {
                        var invertedFider = new fiders_GR_info(0);
                        invertedFider.CodeInMaket = invertedGroup.ChannelStr;
                        invertedFider.IdFiders = invertedGroup.IdFiders;
                        // The group id is looked up from the channel code only for the
                        // completeness check; the added entry keeps the IdFiders reported by the
                        // calculation.
                        int invertedGroupId = getFiderIDFromTaskByFiderByCodeinmaket(Task.IDTask, invertedGroup.ChannelStr, false);
                        invertedFider.dr = 0;
                        invertedFider.val_summ = invertedGroup.summ_val;
                        for (int valIndex = 0; valIndex < invertedGroup.val.Length; valIndex++)
                        {
                            // A slot counts as present only when its result code is exactly 100.
                            invertedFider.val[valIndex].DataPresent = invertedGroup.rcs[valIndex] == 100;
                            invertedFider.val[valIndex].val = invertedGroup.val[valIndex];
                        }
                        DataConsistencyCheckGr(ref invertedFider.DataIntegrity, Task.sendFullDataOnly, date, invertedGroupId, Task.IDSession, Task.IDTransport);
                        FidersInfo.Add(invertedFider);
                    }
                    return FidersInfo.OrderBy(a => a.sortNum).ThenBy(b => b.IdFiders).ThenBy(c => c.dr).ToList();
                }

                foreach (int groupId in groupsByTask)
                {
                    // Each group starts with a fresh remainder, like each feeder direction.
                    DataPreroundingError = 0;

                    if (((Task.roundtype != ERoundType.TAILED_TRUNC)
                        && (Task.roundtype != ERoundType.TAILED_MATH)
                        && (Task.roundtype != ERoundType.TAILED_MATH_TRANSIT)
                        && (Task.roundtype != ERoundType.INVERTED_TMT))
                        || GroupsTailsCalculation(Task, groupId, date, IntegratedMinutes, out DataPreroundingError))
                    {
                        // Builds this group's query for the day in the chosen interval length; its
                        // rows supply Ind, h25, ValAcceptible, real_val, NegativeToZero and dip.
                        string grSelect = getGrSelect(Task, true, true, MainVar.DateToDateFormat(date), MainVar.DateToDateFormat(date.AddDays(1)), groupId, IntegratedMinutes);
                        dmExecQry(dbSet, "d_GRg", grSelect);
                        DataRowCollection grRows = dbSet.Tables["d_GRg"].Rows;

                        var groupFider = new fiders_GR_info(0);
                        groupFider.CodeInMaket = getFiderNameFromTask(idtask, groupId, false);
                        groupFider.IdFiders = groupId;
                        groupFider.dr = 0;
                        groupFider.val_summ = 0;

                        // Same hour-25 placement as for feeders, counted separately for each
                        // group.
                        int groupVal25 = columns;

                        foreach (DataRow grRow in grRows)
                        {
                            int grInd = int.Parse(grRow["Ind"].ToString()) - 1; // смещаем индексы к базе с 0
                            if (UseHour25 && int.Parse(grRow["h25"].ToString()) == 1 && groupVal25 < 50)
                            {
                                grInd = groupVal25++;
                            }

                            if (grInd >= 0 && grInd < 50)
                            {
                                // A row marked not acceptable is sent as 0, still passed through
                                // RoundProcessing, so the carried remainder can change it, and
                                // real_val is left unset.
                                if (int.Parse(grRow["ValAcceptible"].ToString()) == 0)
                                {
                                    groupFider.val[grInd].val = 0;
                                    RoundProcessing(Task.roundtype, Task.roundplace, ref DataPreroundingError, ref groupFider.val[grInd].val);
                                    groupFider.val_summ = groupFider.val_summ + groupFider.val[grInd].val;
                                    // With sendFullDataOnly off, every such slot is flagged
                                    // present; otherwise only slots whose dip equals 100.
                                    groupFider.val[grInd].DataPresent = double.Parse(grRow["dip"].ToString()) == 100 || !Task.sendFullDataOnly;
                                }
                                else if (!(grRow["real_val"] is DBNull))
                                {
                                    groupFider.val[grInd].val = double.Parse(grRow["real_val"].ToString());
                                    groupFider.val[grInd].real_val = groupFider.val[grInd].val;
                                    if (DataPreroundKoef != 1)
                                    {
                                        groupFider.val[grInd].val = groupFider.val[grInd].val * DataPreroundKoef;
                                    }
                                    // Negative values are clamped after scaling and before
                                    // rounding, so a clamped slot enters rounding as exactly 0.
                                    if (int.Parse(grRow["NegativeToZero"].ToString()) == 1 && groupFider.val[grInd].val < 0)
                                    {
                                        groupFider.val[grInd].val = 0;
                                    }
                                    RoundProcessing(Task.roundtype, Task.roundplace, ref DataPreroundingError, ref groupFider.val[grInd].val);
                                    groupFider.val_summ = groupFider.val_summ + groupFider.val[grInd].val;
                                    groupFider.val[grInd].DataPresent = double.Parse(grRow["dip"].ToString()) == 100 || !Task.sendFullDataOnly;
                                }
                            }
                        }

                        // Group completeness is always scored, unlike feeders, where the direction
                        // mask decides.
                        DataConsistencyCheckGr(ref groupFider.DataIntegrity, Task.sendFullDataOnly, date, groupId, Task.IDSession, Task.IDTransport);
                        FidersInfo.Add(groupFider);
                    }
                }

                return FidersInfo.OrderBy(a => a.sortNum).ThenBy(b => b.IdFiders).ThenBy(c => c.dr).ToList();
            }

            return null;
        }



        #region utility

        /// <summary>
        /// Returns the SQL function name opened around the value. Truncation uses trunc only on the
        /// database typed "PG"; elsewhere truncation comes from round with the extra argument added
        /// by FinishRounding. All other types, the tailed ones included, use round.
        /// </summary>
        private static string StartRounding(ERoundType TmpRoundtype)
        {
            switch (TmpRoundtype)
            {
                case ERoundType.NOTHING:
                case ERoundType.MATH:
                    return "round";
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
        /// Returns the arguments after the value inside the rounding call. NOTHING and every type
        /// not listed use the configured maximum precision, which leaves the final rounding to
        /// RoundProcessing. For example, TRUNC with place 3 gives "3" on PG and "3, 1" elsewhere.
        /// </summary>
        private static string FinishRounding(ERoundType TmpRoundtype, int TmpRoundPlace)
        {
            switch (TmpRoundtype)
            {
                case ERoundType.NOTHING:
                    return ARM.Config.Instance.MaxDecimalPrecision.ToString();
                case ERoundType.MATH:
                    return TmpRoundPlace.ToString();
                case ERoundType.TRUNC:
                    if (ARM.Config.Instance.DB_TYPE == "PG")
                    {
                        return TmpRoundPlace.ToString();
                    }
                    else
                    {
                        return TmpRoundPlace.ToString() + ", 1";
                    }
                default:
                    return ARM.Config.Instance.MaxDecimalPrecision.ToString();
            }
        }

        /// <summary>
        /// Builds the SQL value expression. Loss mode uses real_val, divided by the feeder
        /// coefficient when inUseKoef is off; consumption mode uses real_val2 or val. inLossOnly
        /// overrides both with the absolute difference of the loss and consumption forms. The
        /// coefficient call passes dt without the alias.
        /// </summary>
        private static string GetDataField(bool inUseLoss, bool inLossOnly, bool inUseKoef, string inAlias)
        {
            string result;
            string koefexpression = ARM.MainVar.FuncPrefix + "fgetfiderkoef(" + inAlias + "idfiders, dt)";
            if (inUseLoss)
            {//потери
                if (inUseKoef)
                {
                    result = inAlias + "real_val";
                }
                else
                {
                    result = inAlias + "real_val/" + koefexpression;
                }
            }
            else
            {//потребление
                if (inUseKoef)
                {
                    result = inAlias + "real_val2";
                }
                else
                {
                    result = inAlias + "val";
                }
            }
            if (inLossOnly)
            {//потери
                if (inUseKoef)
                {
                    result = "abs(" + inAlias + "real_val - " + inAlias + "real_val2)";
                }
                else
                {
                    result = "abs((" + inAlias + "real_val/" + koefexpression + ") - " + inAlias + "val)";
                }
            }
            return result;
        }

        /// <summary>
        /// Scores a group's day by counting wrong half-hours over all members and stores the
        /// percentage in TmpResult. A member with no full-integrity rows adds the whole expected
        /// count. A member whose full-integrity row count is off is rechecked row by row. Returns
        /// false on any exception, and when sendFullDataOnly is set, returns whether the parsed
        /// code is DataOk.
        /// </summary>
        private bool DataConsistencyCheckGr(ref SMaketProcessingResult TmpResult, bool inTaskSendFullDataOnly, DateTime inDate, int inGroup, int inSessionID, int inTransport)
        {
            string needDt = MainVar.StrToDateFormat( inDate.ToString(MainVar.cDT));
            var tmp = inDate.AddDays(1);
			string needDtet = MainVar.StrToDateFormat( tmp.ToString(MainVar.cDT));

			// Members are counted from the group composition, leaving out feeders of type 40; the
			// denominator of the percentage is this count times the expected intervals.
			int countFiderInGroup = dm.GetNumber("select count(*) as Cnt from gr_sostav gs, t_fiders tf where idgr = {0} and gs.idfiders = tf.idfiders and tf.idtypefider != {1}", inGroup, 40);
            // Always half-hour based: 48 expected, 50 or 46 on daylight-saving change days.
            int integrityCnt = GetStandardIntegretyCnt(inDate, 48);
            int cntWrongFider = 0;

			try
			{
                // Counts, for each member direction, the day's rows with integrity 100; members
                // with no such row produce no row here.
                string query = "select sostav.idfiders, sostav.dr, count(*) as Cnt " +
                                                                                 " from gr_sostav sostav, d_gr30 dgr, t_fiders tf" +
                                                                                 " where sostav.idgr = " + inGroup +
                                                                                 " and dgr.idfiders = sostav.idfiders" +
                                                                                 " and dgr.dr = sostav.dr" +
                                                                                 " and dgr.dt >= " + needDt + " and dgr.dt < " + needDtet +
                                                                                 " and dgr.integrity = 100" +
                                                                                 " and tf.idfiders = sostav.idfiders" +
                                                                                 " and tf.idtypefider != " + 40 +
                                                                                 " group by sostav.idfiders, sostav.dr, sostav.znak";
                dmExecQry(dbSet, "FistStageAnalize", query);
                DataRowCollection rows = dbSet.Tables["FistStageAnalize"].Rows;

                // Fewer count rows than members means some member has no full row at all; the left
                // join lists those members, and each adds a whole day of wrong intervals.
                if (rows.Count < countFiderInGroup)//если есть присоединения, для которых ничего нет в таблице
                {
                    //для таких выбираем их
                    string query1 = "select aa.idfiders, aa.dr " +
                    " from ( select sostav1.idfiders, sostav1.dr, " +
                    " orig.idfiders as prs" +
                    " from t_fiders tf1, gr_sostav sostav1" +
                    " left join ( select sostav.idfiders, sostav.dr" +
                                " from gr_sostav sostav, d_gr30 dgr, t_fiders tf" +
                                " where sostav.idgr = " + inGroup +
                                " and dgr.idfiders = sostav.idfiders" +
                                " and dgr.dr = sostav.dr" +
                                " and dgr.dt >= " + needDt + " and dgr.dt < " + needDtet +
                                " and dgr.integrity = 100" +
                                " and tf.idfiders = sostav.idfiders" +
                                " and tf.idtypefider != " + 40 +
                                " group by sostav.idfiders, sostav.dr, sostav.znak ) orig" +
                    " on sostav1.idfiders = orig.idfiders and sostav1.dr = orig.dr" +
                    " where sostav1.idgr = " + inGroup +
                    " and sostav1.idfiders = tf1.idfiders " +
                    " and tf1.idtypefider != " + 40 +
                    " ) aa" +
                    " where aa.prs is null" +
                    " order by aa.idfiders, aa.dr ";
                    dmExecQry(dbSet, "SecondStageAnalize", query1);
                    DataRowCollection rows1 = dbSet.Tables["SecondStageAnalize"].Rows;
                    foreach (DataRow row in rows1)
                    {
                        int idfiders1 = Int32.Parse(row["idfiders"].ToString());
                        int dr1 = Int32.Parse(row["dr"].ToString());
                        ARM.WWErrors.ToConsole(1, inSessionID, inTransport, true, CommonResource.logElementGroupFind,
                                                inGroup,
                                                dm.GetString("select namegr from gr_descr where idgr = {0}", inGroup),
                                                idfiders1,
                                                dm.GetString("select namefider from t_fiders where idfiders = {0}", idfiders1),
                                                MainVar.DirectionToStr(dr1),
                                                inDate.ToString("d")
                                            );
                        cntWrongFider += integrityCnt;
                    }
                }

                // Members whose full-row count equals the expected count are accepted without a
                // row-by-row check.
                foreach (DataRow row in rows)
                {
                    int realCount = Int32.Parse(row["Cnt"].ToString());
					if (realCount != integrityCnt)
                    {//лишние или недостающие данные
                        string tfiderid = row["Idfiders"].ToString();
						string tdr = row["Dr"].ToString();
                        DataSet DataSet = new DataSet();
                        // Reads all of the member's rows for the day, whatever their integrity, in
                        // Ind order.
                        string query1 = "select * from d_gr30 dgr where  dgr.dt >= " + needDt + " and dgr.dt < " + needDtet + " and dgr.idfiders = " + tfiderid + " and dgr.dr = " + tdr + " order by ind";
                        dmExecQry(DataSet, "WrongFiderFinder", query1);
                        DataRowCollection FirstStage = DataSet.Tables["WrongFiderFinder"].Rows;
                        // delta is the next Ind expected in the sequence 1,2,3… A row whose Ind
                        // breaks the sequence counts the skipped intervals and moves delta past
                        // it. Gaps in the middle are logged at the row found, not at the missing
                        // index.
                        int delta = 1;

                        foreach (DataRow FirstStageRow in FirstStage)
                        {
							int ind = Int32.Parse(FirstStageRow["Ind"].ToString());
							if (delta != ind)
                            {
                                int direction1 = Int32.Parse(tdr);
                                ARM.WWErrors.ToConsole(1, inSessionID, inTransport, true, CommonResource.logEGRecordNotFound,
                                                        inGroup,
                                                        dm.GetString("select namegr from gr_descr where idgr = {0}", inGroup),
                                                        tfiderid,
                                                        dm.GetString("select namefider from t_fiders where idfiders = {0}", tfiderid),
                                                        MainVar.DirectionToStr(direction1),
                                                        inDate.ToString("d"),
                                                        ind
                                                    );
                                // Example: rows 1,2,5 give delta 3 at Ind 5, adding 2 and moving
                                // delta to 6. A repeated Ind 3 when delta is 4 adds 1 and leaves
                                // delta at 4.
                                cntWrongFider += Math.Max(1, ind - delta);
                                delta = Math.Max(delta, ind + 1);
                            }
                            else
                            {
                                delta++;
                            }
							// Rows below full integrity add one wrong interval each, independent
							// of the sequence check above.
							int tintegrity = Int32.Parse(FirstStageRow["Integrity"].ToString());
							if (tintegrity < 100)
							{
                                var drvalue = Int32.Parse(tdr);
								ARM.WWErrors.ToConsole(1, inSessionID, inTransport, true, CommonResource.logEGDataError,
										inGroup,
										dm.GetString("select namegr from gr_descr where idgr = {0}", inGroup),
										tfiderid,
										dm.GetString("select namefider from t_fiders where idfiders = {0}", tfiderid),
                                        MainVar.DirectionToStr(drvalue),
										inDate.ToString("d"),
										ind,
                                        "",
										tintegrity
                                        );
                                cntWrongFider++;
							}
						}
						{
							// Example: 48 expected and rows 1..45 leave delta at 46, so 3 trailing
							// intervals are counted and logged.
							if (delta <= integrityCnt)//точки в конце, которых не хватает
							{
                                cntWrongFider += (integrityCnt - delta + 1);
                                ARM.WWErrors.ToConsole(1, inSessionID, inTransport, true, CommonResource.logEGNotEnoughData, 
                                            inGroup,
                                            dm.GetString("select namegr from gr_descr where idgr = {0}", inGroup),
						                    tfiderid,
                                            dm.GetString("select namefider from t_fiders where idfiders = {0}", tfiderid),
                                            integrityCnt - delta + 1,
						                    Int32.Parse(tdr)
                                            );
                            }
                        }
                    }
                }
                // Example: 2 members, 48 expected each and 3 wrong give 100 × (1 − 3/96) = 96.875.
                // With no counted members the division is 0/0 in double arithmetic.
                TmpResult.DataPercentage = 100 * (1 - ((double)cntWrongFider / (countFiderInGroup * integrityCnt)));
                TmpResult.ReturnCodeParse();
            }
            catch (Exception e)
            {
                // On failure TmpResult keeps whatever was set before the exception.
                ARM.WWErrors.ToConsole(1, inTransport, CommonResource.logErrCheckData, e.Message);
                return false;
            }

			if (inTaskSendFullDataOnly)
			{
                return TmpResult.ReturnCode == eMaketReturnCode.DataOk;
            }
			return true;
        }

        /// <summary>
        /// Scores one feeder direction's day from the half-hour table and stores the percentage in
        /// TmpResult. Returns true unless sendFullDataOnly is set and the parsed code is not
        /// DataOk. Any interval length other than 30 or 60 is logged and throws.
        /// </summary>
        public bool DataConsistencyCheckFider(ref SMaketProcessingResult TmpResult, bool inTaskSendFullDataOnly, DateTime inDate, int inFiderId, string inTestingFiderId, int inTestingFiderDr, int inSessionID, int inIntegrityCnt, int inTransport)
        {
            int integrityCnt;
            // inIntegrityCnt is really the interval length in minutes; the rows are read from the
            // half-hour table, so both 30 and 60 give 48 expected rows.
            switch (inIntegrityCnt)
            {
                case 30:
                    integrityCnt = 48;
                    break;
                case 60:
                    integrityCnt = 48;
                    break;
                default:
                    ARM.WWErrors.ToConsole(1, inTransport, CommonResource.logProcFiderData, inIntegrityCnt.ToString(), "(DataConsistencyCheckFider)");
                    throw new Exception(CommonResource.logProcFiderDataAbort + " (DataConsistencyCheckFider)");
            }
            // 48 becomes 50 or 46 on the days clocks move back or forward.
            int standardIntegrityCnt = GetStandardIntegretyCnt(inDate, integrityCnt);
            int cntWrongFider = 0;

			string needDt = MainVar.StrToDateFormat( inDate.ToString(MainVar.cDT));
			string needDtet = MainVar.StrToDateFormat( inDate.AddDays(1).ToString(MainVar.cDT));
			string direction = inTestingFiderDr.ToString();
			DataSet DataSet = new DataSet();

            // The query's results go into a local DataSet, not the shared dbSet.
            string query = "select * from d_gr30 dgr where  dgr.dt >= " + needDt + " and dgr.dt < " + needDtet + " and dgr.idfiders = " + inFiderId + " and dgr.dr = " + direction + " order by ind";
            //нахождение отсуствий данных в прошедшем получасовом/часовом интервале. если отсуствует 25 час - такая точность не учитывается
            dmExecQry(DataSet, "WrongFiderFinder", query);

            DataRowCollection FirstStage = DataSet.Tables["WrongFiderFinder"].Rows;
            // delta is the next Ind expected in the sequence 1,2,3…; hour-25 rows neither advance
            // it nor count as gaps.
            int delta = 1;
            
            int h25Cnt = 0;//количество записей 25-го часа
            foreach (DataRow FirstStageRow in FirstStage)
            {
                int ind = Int32.Parse(FirstStageRow["Ind"].ToString());
                bool h25value = Int32.Parse(FirstStageRow["h25"].ToString()) == 1;
                if (delta != ind && !h25value)
                {
                    int direction1 = inTestingFiderDr;
                    ARM.WWErrors.ToConsole(1, inSessionID, inTransport, true, CommonResource.logDataNotFoundFider,
                                            inTestingFiderId,
                                            dm.GetString("select namefider from t_fiders where idfiders = {0}", inFiderId),
                                            MainVar.DirectionToStr(direction1),
                                            inDate.ToString("d"),
                                            ind
                                        );
                    // A skipped run adds its length, at least 1; a repeated or lower Ind adds 1
                    // and leaves delta in place.
                    cntWrongFider += Math.Max(1, ind - delta);
                    delta = Math.Max(delta, ind + 1);
                }
                else if(!h25value)
                {
                   delta++;
                }
                else
                {
                   h25Cnt++; 
                }
                // Low integrity is counted for every row, hour-25 rows included.
                int integrity = Int32.Parse(FirstStageRow["Integrity"].ToString());
                if (integrity < 100)
                {
                    int direction1 = inTestingFiderDr;
                    ARM.WWErrors.ToConsole(1, inSessionID, inTransport, true, CommonResource.logErrDataFider,
                                            integrity,
                                            inTestingFiderId,
                                            dm.GetString("select namefider from t_fiders where idfiders = {0}", inFiderId),
                                            MainVar.DirectionToStr(direction1),
                                            inDate.ToString("d"),
                                            ind
                                        );
                    cntWrongFider++;
                }
            }

            // Hour-25 rows count toward reaching the expected total. Example: 50 expected, Ind
            // 1..48 plus two hour-25 rows give 49 + 2 > 50, so no shortage is logged.
            if (delta + h25Cnt <= standardIntegrityCnt)
            {
                cntWrongFider += (standardIntegrityCnt - delta + 1);
                ARM.WWErrors.ToConsole(1, inSessionID, inTransport, true, CommonResource.logNotEnoughDataFider,
                                        inTestingFiderId,
                                        dm.GetString("select namefider from t_fiders where idfiders = {0}", inFiderId),
                                        standardIntegrityCnt - delta + 1,
                                        Int32.Parse(direction)
                                    );
            }
            // Example: 48 expected and 3 wrong give 100 × (1 − 3/48) = 93.75.
            TmpResult.DataPercentage = 100 * (1 - ((double)cntWrongFider / standardIntegrityCnt));
            TmpResult.ReturnCodeParse();

            return ((!inTaskSendFullDataOnly) || (TmpResult.ReturnCode == eMaketReturnCode.DataOk));
        }

        /// <summary>
        /// Returns the expected interval count for the day: for a 24-interval day it adds or
        /// removes 1 on daylight-saving change days, and for any other length it adds or removes 2.
        /// It is called here only with 48.
        /// </summary>
        private int GetStandardIntegretyCnt(DateTime inDate, int inAwaitingDataLength)
        {
            EDayLightSavingType FiderDayLightSavingType = DayLightSavingTime.GetDayLightSavingTime(inDate, ARM.Config.Instance.IsUseDaylightSavingTime); //time korrection

            int standardIntegrityCnt = inAwaitingDataLength;
            bool is24hour = (inAwaitingDataLength == 24);
            if (FiderDayLightSavingType == EDayLightSavingType.SummerToWinter)
            {
                if (is24hour)
                {
                    standardIntegrityCnt += 1; //зимнее время: ожидаем на 1 часовку больше
                }
                else
                {
                    standardIntegrityCnt += 2; //зимнее время: ожидаем на 2 получасовки больше
                }
            }
            if (FiderDayLightSavingType == EDayLightSavingType.WinterToSummer)
            {
                if (is24hour)
                {
                    standardIntegrityCnt -= 1; //летнее время: ожидаем на 1 часовку меньше
                }
                else
                {
                    standardIntegrityCnt -= 2; //летнее время: ожидаем на 2 получасовки меньше
                }
            }
            return standardIntegrityCnt;
        }

        #endregion
    }
}
