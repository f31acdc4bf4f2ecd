/*
 * Measures how complete a day of half-hour readings in d_gr30 is, for a whole group or for one
 * feeder and direction, and builds per-element hourly arrays for a mailing task.
 * GetFiderDataGR_UPPDByTask reads feeder rows and then group rows into fiders_GR_UPPD_info
 * objects, one channel per hour. It rounds each value through RoundProcessing and carries the
 * rounding remainder from hour to hour. It then calls the feeder or group consistency check, which
 * logs gaps and stores a data percentage in the element's SMaketProcessingResult. Query results
 * land in named tables of the shared dbSet, and GetStandardIntegretyCnt supplies the expected
 * record count for daylight-saving days.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using ARM;
using ARM.UI;
using ARM.Properties;

namespace Common
{
    #region Внутренние типы данных и переменные

    partial class dbManager
    {

        //Общая функция проверки целосности данных для группы
        bool DataConsistencyCheckGr(ref SMaketProcessingResult TmpResult, bool inTaskSendFullDataOnly, DateTime inDate, int inGroup, int inSessionID, int inTransport)
        {
            // Scores one group for one day. It counts the slots of each member that are missing or
            // below full integrity, then turns that count into a percentage. The day is the
            // half-open range [inDate, inDate + 1 day), and both bounds are formatted as SQL date
            // literals.
            string lvDate1 = ARM.MainVar.StrToDateFormat(inDate.ToString(ARM.MainVar.cDT));
            string lvDate2 = ARM.MainVar.StrToDateFormat(inDate.AddDays(1d).ToString(ARM.MainVar.cDT));

            // numbExponent is the number of member rows of the group whose feeder type is not 40.
            // It is the number of member series expected, and it is part of the denominator of the
            // final percentage.
            int numbExponent = dm.GetNumberNE("select count(*) as Cnt from gr_sostav gs, t_fiders tf where idgr = {0} and gs.idfiders = tf.idfiders and tf.idtypefider != {1}", inGroup, 40);
            // IntNorm is the expected number of half-hour records per member: 48 on a normal day,
            // 50 on a summer-to-winter day and 46 on a winter-to-summer day.
            int IntNorm = GetStandardIntegretyCnt(inDate, 48);

            int CumDataError = 0;

            try
            {
                // Counts the full-integrity records (integrity = 100) per member. Grouping
                // includes znak, so one feeder and direction listed with two signs yields two
                // rows. A member with no full-integrity record produces no row at all.
                string queryText = "select sostav.idfiders, sostav.dr, count(*) as Cnt " +
                " from gr_sostav sostav, d_gr30 dgr, t_fiders tf" +
                " where sostav.idgr = " + inGroup.ToString() + " and dgr.idfiders = sostav.idfiders and dgr.dr = sostav.dr and " +
                "       dgr.dt >= " + lvDate1 + " and dgr.dt < " + lvDate2 + " and" +
                "       dgr.integrity = 100 and tf.idfiders = sostav.idfiders and tf.idtypefider != " + 40 +
                " group by sostav.idfiders, sostav.dr, sostav.znak";
                dmExecQry(dbSet, "FistStageAnalize", queryText);

                DataRowCollection lvRows = dbSet.Tables["FistStageAnalize"].Rows;

                // Fewer rows than members means at least one member has no full-integrity record
                // that day, so the second query is needed to name those members.
                if (lvRows.Count < numbExponent)
                {
                    // Left-joins every non-type-40 member to the result of the first query. Rows
                    // where the joined idfiders (prs) is null are the members that have no
                    // full-integrity record.
                    queryText = "select aa.idfiders, aa.dr from ( select sostav1.idfiders, sostav1.dr, orig.idfiders as prs from t_fiders tf1, gr_sostav sostav1 " +
                     "     left join ( select sostav.idfiders, sostav.dr from gr_sostav sostav, d_gr30 dgr, t_fiders tf where sostav.idgr = " + inGroup.ToString() +
                     " and dgr.idfiders = sostav.idfiders and dgr.dr = sostav.dr and dgr.dt >=  " + lvDate1 + " and dgr.dt < " + lvDate2 + " and" +
                     "       dgr.integrity = 100 and tf.idfiders = sostav.idfiders and tf.idtypefider != " + 40 + " group by sostav.idfiders, sostav.dr, sostav.znak ) orig " +
                     " on sostav1.idfiders = orig.idfiders and sostav1.dr = orig.dr where sostav1.idgr = " + inGroup.ToString() + " and sostav1.idfiders = tf1.idfiders " +
                     " and tf1.idtypefider != " + 40 + " ) aa where aa.prs is null order by aa.idfiders, aa.dr ";

                    dmExecQry(dbSet, "SecondStageAnalize", queryText);
                    foreach (DataRow lvRow in dbSet.Tables["SecondStageAnalize"].Rows)
                    {
                        int fiderKey = int.Parse(lvRow["idfiders"].ToString());
                        int direction = int.Parse(lvRow["dr"].ToString());

                        WWErrors.ToConsole(1, inSessionID, inTransport, true, CommonResource.logElementGroupFind, 
                            inGroup, dm.GetStringNE("select namegr from gr_descr where idgr = {0}", inGroup),
                            fiderKey, dm.GetStringNE("select namefider from t_fiders where idfiders = {0}", fiderKey), MainVar.DirectionToStr(direction),
                            inDate.ToString("d"));

                        // A member with no full-integrity record is charged a whole day of errors,
                        // IntNorm slots.
                        CumDataError += IntNorm;
                    }
                }

                foreach (DataRow lvRow in lvRows)
                {
                    // Only members whose full-integrity count differs from IntNorm are scanned
                    // record by record. A member that matches the norm adds no errors.
                    if (int.Parse(lvRow["Cnt"].ToString()) != IntNorm)
                    {
                        string IdFiders = lvRow["Idfiders"].ToString();
                        string DrFiders = lvRow["Dr"].ToString();

                        DataSet dsWFF = new DataSet();

                        // Unlike the first query, this one reads every record of the member
                        // whatever its integrity, ordered by ind, so gaps and low-integrity rows
                        // can both be found.
                        string queryWFF = "select * from d_gr30 dgr where  dgr.dt >= " + lvDate1 + " and dgr.dt < " + lvDate2 +
                        " and dgr.idfiders = " + IdFiders + " and dgr.dr = " + DrFiders + " order by ind";

                        dmExecQry(dsWFF, "WrongFiderFinder", queryWFF);

                        DataRowCollection lvRowsWFF = dsWFF.Tables["WrongFiderFinder"].Rows;

                        // nextChannel is the ind expected next. It starts at 1 because half-hour
                        // indexes begin at 1.
                        int nextChannel = 1;

                        foreach (DataRow lvRowWFF in lvRowsWFF)
                        {
                            int curChannel = int.Parse(lvRowWFF["Ind"].ToString());

                            // A row whose ind is past the expected one counts the skipped records
                            // as errors and moves nextChannel past it. Any other mismatch counts
                            // one error and leaves nextChannel as it is.
                            if (nextChannel != curChannel)
                            {
                                int direction = int.Parse(DrFiders);

                                WWErrors.ToConsole(1, inSessionID, inTransport, true, CommonResource.logEGRecordNotFound, 
                                    inGroup, dm.GetStringNE("select namegr from gr_descr where idgr = {0}", inGroup), IdFiders, 
                                    dm.GetStringNE("select namefider from t_fiders where idfiders = {0}", IdFiders),
                                    MainVar.DirectionToStr(direction),
                                    inDate.ToString("d"), curChannel);
                                // Example: with nextChannel 5 and a row at ind 8, slots 5, 6 and 7
                                // are charged (+3) and nextChannel becomes 9.
                                if (curChannel > nextChannel)
                                {
                                    CumDataError += curChannel - nextChannel;
                                    nextChannel = curChannel + 1;
                                }
                                else
                                    CumDataError++;
                            }
                            else
                                nextChannel++;

                                // This integrity check runs for every record, whether or not its
                                // ind matched, because the else above covers only nextChannel++.
                                // Each record below 100 adds one error.
                                int curCompleteness = int.Parse(lvRowWFF["Integrity"].ToString());
                                
                                if(curCompleteness < 100)
                                {
                                    int direction = int.Parse(DrFiders);

                                    WWErrors.ToConsole(1, inSessionID, inTransport, true, CommonResource.logEGDataError, 
                                        inGroup, dm.GetStringNE("select namegr from gr_descr where idgr = {0}", inGroup), IdFiders,
                                        dm.GetStringNE("select namefider from t_fiders where idfiders = {0}", IdFiders),
                                        MainVar.DirectionToStr(direction),
                                        inDate.ToString("d"), curChannel, "", curCompleteness);
                                    CumDataError++;
                                }
                            }
                        

                        // Slots from nextChannel up to IntNorm were never seen. Example: IntNorm
                        // 48 with the last matched ind 45 leaves nextChannel 46, so 3 errors are
                        // added.
                        if (nextChannel <= IntNorm)
                        {
                            CumDataError += IntNorm - nextChannel + 1;

                            WWErrors.ToConsole(1, inSessionID, inTransport, true, CommonResource.logEGNotEnoughData,
                               inGroup, dm.GetStringNE("select namegr from gr_descr where idgr = {0}", inGroup), IdFiders,
                                dm.GetStringNE("select namefider from t_fiders where idfiders = {0}", IdFiders), IntNorm - nextChannel + 1, int.Parse(DrFiders));
                        }
                    }
                }

                // The percentage is the share of error-free slots over members × IntNorm. Example:
                // 4 members × 48 = 192 slots, and 12 errors give 93.75.
                TmpResult.DataPercentage = (1d - ((double)CumDataError / (double)(numbExponent * IntNorm)))*100;
                // The ReturnCode compared below is read only after this call.
                TmpResult.ReturnCodeParse();
            }
            catch (Exception ex)
            {
                // Any failure in a query or a parse is logged and reported as false.
                // DataPercentage is then not updated by this call.
                WWErrors.ToConsole(1, inTransport, CommonResource.logErrCheckData, ex.Message);
                return false;
            }

            // In full-data-only mode, success requires DataOk. Otherwise any check that finished
            // counts as success.
            if (inTaskSendFullDataOnly)
                return (TmpResult.ReturnCode == eMaketReturnCode.DataOk);

            return true;
        }
        /// <summary>
        /// Scores one feeder and direction for one day. It compares the (ind, h25) slots actually
        /// present in d_gr30 with the slots expected for that day, then counts missing slots and
        /// bad rows.
        /// </summary>
        public bool DataConsistencyCheckFider(ref SMaketProcessingResult result, bool isSendFullDataOnly, DateTime date, 
            int fiderId, string codeInMaket, int dr, int sessionId, int integration, int transportId, bool isCalcData,
            bool isForecast, int sourceType)
        {
            string fiderName = dm.GetStringNE("SELECT namefider FROM t_fiders WHERE idfiders = {0}", fiderId);
            string typeSource = sourceType == 0 ? string.Empty : 
                dm.GetStringNE("SELECT * FROM sp_list WHERE denom = 'TYPESOURCE' AND val = {0}", sourceType);

            // The dr filter is dr + sourceType, so a nonzero source type selects a shifted
            // direction value. Forecast checks keep only rows with pr_val set. Convert.ToInt32
            // throws on a DBNull column.
            var data = dm.ExecQryNE("SELECT rcode, ind, integrity, h25 FROM d_gr30 WHERE dt >= {0} AND dt < {1} AND idfiders = {2} AND dr = {3}{4} ORDER BY ind", 
                ARM.MainVar.DateToDateFormat(date), ARM.MainVar.DateToDateFormat(date.AddDays(1)), fiderId, dr + sourceType, !isForecast ? string.Empty : " AND pr_val is not null").Rows.Cast<DataRow>().Select(r => new { RCode = Convert.ToInt32(r["rcode"]), Ind = Convert.ToInt32(r["ind"]), Integrity = Convert.ToInt32(r["integrity"]), H25 = Convert.ToInt32(r["h25"]) }).ToList();

            // The expected slots are ind 1..48 with H25 = 0. They are anonymous-type instances, so
            // Except and Contains compare them by Ind and H25 value.
            var normalList = Enumerable.Range(1, 48).Select(i => new { Ind = i, H25 = 0 }).ToList();
            if (ARM.MainVar.SummerToWinter(date))
            {
                // On a summer-to-winter day, repeated slots (7, 1) and (8, 1) are added, giving
                // 50. Inserting at 8 first keeps position 7 pointing just after Ind 7, so the
                // order ends up as 7, 7', 8, 8'.
                normalList.Insert(8, new { Ind = 8, H25 = 1 });
                normalList.Insert(7, new { Ind = 7, H25 = 1 });
            }
            else if (ARM.MainVar.WinterToSummer(date))
            {
                // On a winter-to-summer day, positions 6 and 7 (Ind 7 and 8) are removed, leaving
                // 46 expected slots.
                normalList.RemoveRange(6, 2);
            }

            // Expected slots with no matching row are missing. Rows outside the expected set, such
            // as an h25 row on a normal day, are not counted here.
            var dataNotFounded = normalList.Except(data.Select(d => new {d.Ind, d.H25})).ToList();
            // Missing slots are logged only at Checking verbosity or above. They are counted
            // whatever the logger level.
            if ((int)ARM.Config.Instance.LoggerLevel >= (int)Verbosity.Checking)
            {
                foreach (var d in dataNotFounded)
                {
                    WWErrors.ToConsole(3, sessionId, transportId, true,
                        CommonResource.logDataNotFoundFider, codeInMaket, fiderName, MainVar.DirectionToStr(dr) + (sourceType == 0 ? string.Empty : string.Format(" ({0})", sourceType)),
                        date.ToString("d"), d.Ind);
                }
            }

            // For calculated, non-forecast data, a row in an expected slot is bad only when RCode
            // is 110. Every other row is bad when integrity is not 100. Example: on a normal day a
            // calculated row (5, 0) with integrity 80 but RCode other than 110 is not an error.
            var dataError =  data.Where(d => (((!isForecast && normalList.Contains(new { Ind = d.Ind, H25 = d.H25 })) & isCalcData) ? d.RCode == 110 : d.Integrity != 100)).ToList();
            if ((int)ARM.Config.Instance.LoggerLevel >= (int) Verbosity.Checking)
            {
                foreach (var d in dataError)
                {
                    WWErrors.ToConsole(1, sessionId, transportId, true, CommonResource.logErrDataFider, 
                        isCalcData ? string.Empty : string.Format(" ({0}: {1})", CommonResource.colComplet, d.Integrity), d.Ind, MainVar.DirectionToStr(dr), codeInMaket, fiderName, date.ToString("d"));
                }
            }

            // The total error count mixes missing slots and bad rows. A bad row outside the
            // expected slots also adds to it.
            var counterErrors = dataNotFounded.Count + dataError.Count;
            if (counterErrors > 0)
            {
                WWErrors.ToConsole(1, sessionId, transportId, true, CommonResource.logNotEnoughDataFider, codeInMaket, fiderName, counterErrors, MainVar.DirectionToStr(dr));
            }

            // The percentage is measured against the size of the expected list (48, 50 or 46).
            // Example: 2 missing and 1 bad on 48 slots gives 93.75.
            result.DataPercentage = (1d - ((double)counterErrors / (double)normalList.Count)) * 100;
            result.ReturnCodeParse();
            // Same success rule as the group check: any finished check passes, unless only full
            // data may be sent.
            return !isSendFullDataOnly || result.ReturnCode == eMaketReturnCode.DataOk;
        }


        //Функция возвращает контрольное количество записей в зависимости от дня
        private int GetStandardIntegretyCnt(DateTime inDate, int inAwaitingDataLength)
        {
            //простые функции для обработки периода перехода
            EDayLightSavingType lvPertType = DayLightSavingTime.GetDayLightSavingTime(inDate, ARM.Config.Instance.IsUseDaylightSavingTime);
            
            // Any length other than 24 is treated as half-hourly and shifted by 2 on transition
            // days. A length of 24 shifts by 1. Example: 48 gives 50 or 46, and 24 gives 25 or 23.
            int IntegrityCnt = inAwaitingDataLength;
            bool is60m = inAwaitingDataLength == 24;

            // The day type comes from DayLightSavingTime and honours the IsUseDaylightSavingTime
            // setting. A day of any other type keeps the awaited length.
            if (lvPertType == EDayLightSavingType.SummerToWinter)
            {
                if (is60m)
                    IntegrityCnt++;
                else
                    IntegrityCnt += 2;
            }

            if (lvPertType == EDayLightSavingType.WinterToSummer)
            {
                if (is60m)
                    IntegrityCnt--;
                else
                    IntegrityCnt -= 2;
            }
            
            return IntegrityCnt;
        }

        #endregion

        #region Функции процедурной обработки данных


        //Функция для расчета округления в процедурной обработке
        public void RoundProcessing(ERoundType inRoundType, int inRoundPlace, ref double refStepTailValue, ref double DataVal)
        {
            // The tailed modes carry the rounding remainder in refStepTailValue into the next
            // call, so the rounded series tracks the raw sum. Example, TAILED_MATH at 0 places:
            // 1.4 gives 1 (tail 0.4), the next 1.4 gives 2 (tail −0.2), and the next 1.4 gives 1
            // (tail 0.2).
            if (inRoundType == ERoundType.TAILED_TRUNC)
            {
                // The new tail is the raw value plus the old tail minus the stored result, held to
                // 6 decimals.
                double lvBuf = MainVar.TruncTo(DataVal + refStepTailValue, inRoundPlace);
                refStepTailValue = Math.Round(DataVal + refStepTailValue - lvBuf, 6, MidpointRounding.AwayFromZero);
                DataVal = lvBuf;
            }

            if (inRoundType == ERoundType.TAILED_MATH)
            {
                double lvBuf = Math.Round(DataVal + refStepTailValue, inRoundPlace, MidpointRounding.AwayFromZero);
                refStepTailValue = Math.Round(DataVal + refStepTailValue - lvBuf, 6, MidpointRounding.AwayFromZero);
                DataVal = lvBuf;
            }

            if (inRoundType == ERoundType.TAILED_MATH_TRANSIT || inRoundType == ERoundType.INVERTED_TMT || inRoundType == ERoundType.TAILED_MT_DAY)
            {
                double lvBuf = Math.Round(DataVal + refStepTailValue, inRoundPlace, MidpointRounding.AwayFromZero);
                // When the raw value is zero and value plus tail rounds into [−1, 1], the zero is
                // kept. The tail then passes on unchanged to the next hour instead of producing a
                // small nonzero value here.
                if (lvBuf >= -1 && lvBuf <= 1 && DataVal.Equals(0.0))
                {
                    lvBuf = Math.Round(DataVal, inRoundPlace, MidpointRounding.AwayFromZero);
                }
                // The transit modes keep the tail at the configured MaxDecimalPrecision instead of
                // a fixed 6 decimals.
                refStepTailValue = Math.Round(DataVal + refStepTailValue - lvBuf, ARM.Config.Instance.MaxDecimalPrecision, MidpointRounding.AwayFromZero);
                DataVal = lvBuf;
            }
            
            // MATH rounds to whole numbers, ignoring inRoundPlace and the tail. A round type
            // matched by none of the branches leaves DataVal unchanged.
            if (inRoundType == ERoundType.MATH)
                DataVal = Math.Round(DataVal, 0, MidpointRounding.AwayFromZero);
        }

        #endregion

        /// <summary>
        /// Returns the feeder type number stored for the given feeder id in t_fiders.
        /// </summary>
        private static int getFiderType(string inIdFider)
        {
            return dm.GetNumberNE("select idtypefider from t_fiders where idfiders = {0}", inIdFider);
        }

        //Возвращает SQL запрос к таблице d_gr30 для получнения данных группы     для рассылки УППД
        #region Формирование данных УППД

        //Функция для wwEGRink формирования групп в виде УППД
        private static string getGrSelect(MailTaskRecord Task, bool NeedOrder, bool UseH25, string inDateStart, string inDateFinish, int inGroup, int inIntegration)
        {
            // indIndex folds half-hour ind into an hourly index: ind 1 and 2 give 1, ind 3 and 4
            // give 2. On SQL Server, round with a nonzero third argument truncates, matching trunc
            // elsewhere.
            string indIndex;
            switch (inIntegration)
            {
                case 30: indIndex = "ind"; break;
                case 60: indIndex = "trunc(((ind-1)/2)+1)";
                    if (ARM.Config.Instance.DB_TYPE == "MS") 
                        indIndex = "round(((ind-1)/2)+1, 0, 1)";
                    break;
                // Only 30- and 60-minute integration is supported. Any other value aborts with an
                // exception.
                default: throw new Exception(string.Format(CommonResource.logProcessGrAbort, inIntegration));
            }

            string curData = GetDataField(Task.UseLoss, Task.LossOnly, Task.UseKoef, "tg.", false, false);
            int groupSize = dm.GetNumberBis("select count(*) as Cnt from gr_sostav where idgr = {0}", Task.IsManual, inGroup);

            // A group with no members is treated as size 1, so the dip division below never
            // divides by zero.
            if (groupSize == 0)
                groupSize = 1;

            // The inner g subquery sums each feeder and direction per index, and the outer query
            // sums member values by sign (znak) per group. dip is the share of member rows
            // present, as a percentage: 3 of 4 members gives 75. ValAcceptible is 0 when a
            // positive bypass feeder has zero-valued records or no joined bypass data (coalesce
            // default 1).
            return "select d.idgr," +
                "cast(" + StartRounding(Task.RoundingType) +
                ((ARM.Config.Instance.DB_TYPE == "MS") ? "(round(sum(g.real_val*znak*1), 6)," : "(cast(sum(g.real_val*znak*1) as numeric),") + FinishRounding(Task.RoundingType, Task.RoundingPlace) +
                ") " +
                " as float) as real_val," +
                "g.dt, max(g.rcode) as rcode, g.ind, " +
                "case when d.idBypassFider > 0 and coalesce(pf.ZeroData, 1) > 0 then 0 else 1 end as ValAcceptible" +
                (UseH25 ? ", h25" : "") +
                ", (count(*)/" + groupSize + ".0)*100.0 as dip, " +
                "case when d.idBypassFider < 0 then 1 else 0 end as NegativeToZero " +
                "from gr_descr d join gr_sostav s on d.idGr=s.idGr" +
                " join(" +
                    "select namefider, sum(val) as val, sum(" + curData + (Task.EnergyUnit == EnergyUnits.MWt ? "/1000" : "") + ") as real_val, max(rcode) as rcode, " +
                    "cast(round(cast(max(val_pokaz) as numeric), 5) as float) as val_pokaz, tg.idfiders, min(dt) as dt, " +
                    indIndex + " as ind, dr" + (UseH25 ? ", h25" : "") +
                    " from d_gr30 tg, t_fiders tf where tg.idfiders=tf.idfiders and dt>= " + inDateStart + " and dt < " + inDateFinish + " group by tg.idfiders, namefider, " + MainVar.DbDateToDbDateStr("dt") + ", dr, " + indIndex + (UseH25 ? ", h25" : "") + ") g" +
                " on g.idFiders=s.idFiders and g.dr=s.dr " +
                "left join (" +
                    "select gd.idbypassfider as idfiders, coalesce (sum(" + curData + "), 0) as val, count(" + curData + ") as recnumb, " + indIndex + " as new_ind, " +
                    " sum(case when tg.real_val2 = 0 then 1 else 0 end) as ZeroData " +
                    " from gr_descr gd left join d_gr30 tg on " +
                    " tg.dt >= " + inDateStart + " and tg.dt < " + inDateFinish + " and tg.idfiders = gd.idbypassfider and tg.dr=gd.bfdirection " +
                    " where gd.idGr = " + inGroup + " group by gd.idbypassfider, " + indIndex + ") as pf on pf.idfiders = d.idBypassFider and pf.new_ind = g.ind " +
                "WHERE s.idGr = " + inGroup + " group by d.idgr, g.dt, g.ind, d.idBypassFider, pf.val, pf.ZeroData, pf.recnumb" + (UseH25 ? ", h25" : "") +
                (NeedOrder ? " order by g.ind" : "");
        }

        //Получение данных по фидерам
        public ArrayList GetFiderDataGR_UPPDByTask(MailTaskRecord Task, DateTime date, int ChannelCount)
        {
            // The rounding tail is shared by all channels of one element and is reset whenever a
            // new element starts.
            double StepTailValue = 0;

            int i_idtask = Task.TaskId;
            EDayLightSavingType lvPertType = DayLightSavingTime.GetDayLightSavingTime(date, ARM.Config.Instance.IsUseDaylightSavingTime);

            string indIndex = "trunc(((ind-1)/2)+1)";
            if (ARM.Config.Instance.DB_TYPE == "MS")
                indIndex = "round(((ind-1)/2)+1, 0, 1)";
            string curData = GetDataField(Task.UseLoss, Task.LossOnly, Task.UseKoef, "dgr.", false, false);

            string dateStart = MainVar.StrToDateFormat(date.ToString(MainVar.cDT));
            string dateFinish = MainVar.StrToDateFormat(date.AddDays(1).ToString(MainVar.cDT));

            ArrayList resultList = new ArrayList();

            // A task id or channel count of zero yields null instead of a list.
            if (i_idtask != 0 && ChannelCount != 0)
            {
                // Feeder hours are summed from half-hours. wrongdata = 2 − count, so an hour with
                // only one accepted half-hour gives 1. Rows with an rcode in
                // NotAcceptableRcodeList are excluded, and so are feeders other than type −2 or
                // positive types in the consumption direction.
                string queryText = "select sum(" + StartRounding(Task.RoundingType) + ((ARM.Config.Instance.DB_TYPE == "MS") ? "(" : "(cast(") + curData + (Task.EnergyUnit == EnergyUnits.MWt ? "/1000" : "") + ((ARM.Config.Instance.DB_TYPE == "MS") ? ", " : " as numeric), ") +
                    FinishRounding(Task.RoundingType, Task.RoundingPlace) + ")) as real_val, max(rcode) as rcode, b.codeinmaket, b.subelement_id as codeindb, " +
                    "min(dt) as dt, " + indIndex + " as ind, dr, 2 - count(*) as wrongdata, h25, max(tf.idtypefider) as idtypefider from d_gr30 dgr, ms_mailfiders b, ms_tasks c, t_fiders tf " +
                    "where dt >= " + dateStart + " and dt < " + dateFinish + " and dgr.idfiders = b.subelement_id and c.idtask = " + i_idtask + " and b.idtask = c.idtask and b.subelement_type = 'F' " +
                    " and (rcode not in (" + NotAcceptableRcodeList + "))" +
                    "and dgr.idfiders = tf.idfiders and ((tf.idtypefider = -2) or (tf.idtypefider > 0 and dr = " + ((int)ESourceType.Consumption).ToString() + "))" +
                    "group by h25, b.subelement_id, b.codeinmaket, b.subelement_id, " + (Task.UseLoss ? " dgr.idfiders, " : "") + MainVar.DbDateToDbDateStr("dt") + ", dr, " + indIndex + " order by codeindb, ind, dt";
                
                dmExecQry(dbSet, "FidData", queryText);

                DataRowCollection lvRows = dbSet.Tables["FidData"].Rows;

                int i_row = 0;
                int i_channel = 1;
                int i_idfiders = 0;
                bool IsH25;
                // The boolean passed is true for feeders and false for groups below.
                fiders_GR_UPPD_info fiderInfo = new fiders_GR_UPPD_info(ChannelCount, true);

                // i_row advances only when a row is consumed, while i_channel advances on every
                // pass. Example: with rows at ind 1, 2 and 4, channel 3 passes without consuming a
                // row, and the row at ind 4 is then taken as channel 4.
                for (i_row = 0; i_row < lvRows.Count; )
                {
                    IsH25 = int.Parse(lvRows[i_row]["h25"].ToString()) == 1;
                    // An h25 row is accepted whatever its ind matches.
                    if ((int.Parse(lvRows[i_row]["ind"].ToString()) == i_channel) | IsH25)
                    {

                        // Channel 1 starts a new element. A codeinmaket that does not parse as an
                        // integer logs two messages and aborts the whole task.
                        if (i_channel == 1)
                        {
                            try
                            {
                                fiderInfo.Channel = int.Parse(lvRows[i_row]["codeinmaket"].ToString().Trim());
                            }
                            catch (Exception)
                            {
                                WWErrors.ToConsole(1, Task.TransportId, CommonResource.logErrCodMaket);
                                WWErrors.ToConsole(1, Task.TransportId, CommonResource.logErrCodMaket2);
                                throw new Exception();
                            }

                            // After the tail is reset, tailed math and transit modes load the
                            // starting tail for this feeder and direction. If that load fails,
                            // processing aborts.
                            StepTailValue = 0;
                            i_idfiders = int.Parse(lvRows[i_row]["codeindb"].ToString());
                            fiderInfo.IdFiders = i_idfiders;
                            fiderInfo.Dr = int.Parse(lvRows[i_row]["dr"].ToString());
                            fiderInfo.rcs[24] = 0;

                            if (Task.RoundingType == ERoundType.TAILED_MATH || Task.RoundingType == ERoundType.TAILED_MATH_TRANSIT || Task.RoundingType == ERoundType.INVERTED_TMT)
                            {
                                if (!FiderTailsCalculation(Task, i_idfiders, fiderInfo.Dr, date, out StepTailValue))
                                {
                                    WWErrors.ToConsole(1, Task.TransportId, CommonResource.logErrGetBalance, i_idfiders);
                                    throw new Exception();
                                }
                            }
                        }

                        // A null hourly sum aborts in full-data-only mode. Otherwise the channel
                        // is marked with rc 100 and its value is left unset.
                        if (lvRows[i_row]["real_val"] is DBNull)
                        {
                            if (Task.SendFullDataOnly)
                                throw new Exception(string.Format(CommonResource.errDataNullFider, fiderInfo.Channel, i_channel));

                            fiderInfo.rcs[i_channel - 1] = 100;
                        }
                        else
                        {
                            fiderInfo.val[i_channel - 1] = double.Parse(lvRows[i_row]["real_val"].ToString());
                            RoundProcessing(Task.RoundingType, Task.RoundingPlace, ref StepTailValue, ref fiderInfo.val[i_channel - 1]);

                            // A positive wrongdata means fewer than two half-hours for the hour,
                            // so the channel gets rc 100 instead of the converted rcode.
                            if (int.Parse(lvRows[i_row]["wrongdata"].ToString()) > 0)
                            {
                                fiderInfo.rcs[i_channel - 1] = 100;
                            }
                            else
                            {
                                fiderInfo.rcs[i_channel - 1] = ConvertToEnergoRink(byte.Parse(lvRows[i_row]["rcode"].ToString()), true);
                            }
                        }

                        // An h25 row is copied into slot 24, the extra hour. Decrementing
                        // i_channel cancels the increment below, so the next row lands in the same
                        // channel slot.
                        if (IsH25)
                        {
                            fiderInfo.val[24] = fiderInfo.val[i_channel - 1];
                            fiderInfo.rcs[24] = fiderInfo.rcs[i_channel - 1];
                            i_channel--;
                        }
                        i_row++;
                    }

                    // On a winter-to-summer day, slot 3 is marked 100 on every pass, so it holds
                    // 100 whatever row was written there.
                    if (lvPertType == EDayLightSavingType.WinterToSummer)
                        fiderInfo.rcs[3] = 100;

                    i_channel++;
                    // An element ends after ChannelCount channels or when the last row has been
                    // consumed. Boundaries come from the channel count, not from changes in
                    // codeindb.
                    if (i_channel > ChannelCount | (i_row + 1 > lvRows.Count))
                    {
                        fiderInfo.SummCalculation();
                        // The feeder check runs at integration 60 and treats data as calculated
                        // when the last consumed row has feeder type −2. Its outcome is kept in
                        // fiderInfo.DataIntegrity.
                        DataConsistencyCheckFider(ref fiderInfo.DataIntegrity, Task.SendFullDataOnly, date, i_idfiders, fiderInfo.Channel.ToString(),
                            fiderInfo.Dr, Task.IdSession, 60, Task.TransportId, Convert.ToInt32(lvRows[i_row > 0 ? i_row - 1 : 0]["idtypefider"]) == -2, false, Task.SourceType);
                        resultList.Add(fiderInfo);
                        i_channel = 1;
                        fiderInfo = new fiders_GR_UPPD_info(ChannelCount, true);
                    }
                }
                // With INVERTED_TMT, groups are produced by InvertedGrpCalculation instead of the
                // group query below, and the list is returned there.
                if (Task.RoundingType == ERoundType.INVERTED_TMT)
                {
                    InvertedGrpCalculation(Task, date, ChannelCount, ref resultList);
                    return resultList;
                }
                //выборка по группам
                string bypassData = GetDataField(Task.UseLoss, Task.LossOnly, Task.UseKoef, "a.", false, false);
                // Group rows follow the same pattern as the feeder query, for every 'G' element of
                // the task. gg carries the bypass feeder data matched by direction and hour, and
                // ValAcceptible and NegativeToZero are derived from it as in getGrSelect.
                queryText = "select " + StartRounding(Task.RoundingType) + ((ARM.Config.Instance.DB_TYPE == "MS") ? "(round(" : "(cast(") + "sum(g.real_val * znak * 1)" + ((ARM.Config.Instance.DB_TYPE == "MS") ? ", 6) " : " as numeric) ") +
                    ", " + FinishRounding(Task.RoundingType, Task.RoundingPlace) + ") as real_val, " +
                    "max(g.rcode) as rcode, mfid.codeinmaket, mfid.subelement_id as codeindb, g.dt, g.ind, max(g.cnt) as wrongdata, " +
                    "case when d.idBypassFider > 0 and coalesce(gg.ZeroData, 1) > 0 then 0 else 1 end as ValAcceptible, g.h25, " +
                    "case when d.idBypassFider < 0 then 1 else 0 end as NegativeToZero " +
                    "from ms_tasks mtsk join ms_mailfiders mfid on mtsk.idtask = mfid.idtask and mfid.subelement_type = 'G' " +
                    "join gr_descr d on d.idGr = mfid.subelement_id join gr_sostav s on s.idGr = mfid.subelement_id " +
                    "join (select h25, sum(val) as val, sum(" + curData + (Task.EnergyUnit == EnergyUnits.MWt ? "/1000" : "") + ") as real_val, max(rcode) as rcode, idfiders, min(dt) as dt, " + indIndex + " as ind, dr, 2-count(*) as cnt " +
                    "from d_gr30 dgr where dt >= " + dateStart + " and dt < " + dateFinish + " " +
                    "group by h25, idfiders, " + MainVar.DbDateToDbDateStr("dt") + ", dr, " + indIndex + ") g on g.idFiders=s.idFiders and g.dr=s.dr " +
                    "left join (select b.idfiders, coalesce (sum(" + bypassData + "), 0) as val, count(" + bypassData + ") as recnumb, a.dr, " + indIndex + " as ind, " +
                    " sum(case when a.real_val2 = 0 then 1 else 0 end) as ZeroData" +
                    " from t_fiders b left join d_gr30 a on " +
                    " a.dt >= " + dateStart + " and a.dt < " + dateFinish + " " +
                    " and a.idfiders = b.idfiders " +
                    " group by b.idfiders, a.dr, " + indIndex + ") as gg on gg.idfiders = d.idBypassFider and gg.dr = d.bfdirection and gg.ind = g.ind " +
                    "where mtsk.idtask = " + i_idtask + " group by mfid.subelement_id, mfid.codeinmaket, mfid.subelement_id, g.ind, g.dt, d.idBypassFider, gg.val, gg.ZeroData, gg.recnumb, h25 order by codeindb, g.ind, g.dt";

                dmExecQry(dbSet, "FidData1", queryText);

                lvRows = dbSet.Tables["FidData1"].Rows;

                i_channel = 1;

                // Groups use the false form of fiders_GR_UPPD_info.
                fiderInfo = new fiders_GR_UPPD_info(ChannelCount, false);
                int idfiders_grp = 0;
                for (i_row = 0; i_row < lvRows.Count; )
                {
                    IsH25 = int.Parse(lvRows[i_row]["h25"].ToString()) == 1;
                    if ((int.Parse(lvRows[i_row]["ind"].ToString()) == i_channel) | IsH25)
                    {

                        if (i_channel == 1)
                        {
                            try
                            {
                                fiderInfo.Channel = int.Parse(lvRows[i_row]["codeinmaket"].ToString().Trim());
                            }
                            catch (Exception)
                            {
                                WWErrors.ToConsole(1, Task.TransportId, CommonResource.logErrCodMaket);
                                WWErrors.ToConsole(1, Task.TransportId, CommonResource.logErrCodMaket2);
                                throw new Exception();
                            }

                            StepTailValue = 0;
                            i_idfiders = int.Parse(lvRows[i_row]["codeindb"].ToString());
                            fiderInfo.IdFiders = i_idfiders;
                            fiderInfo.rcs[24] = 0;
                            idfiders_grp = i_idfiders;

                            // Group tails are loaded only for TAILED_MATH and TAILED_MATH_TRANSIT.
                            // Other modes start each group at tail 0.
                            if (Task.RoundingType == ERoundType.TAILED_MATH || Task.RoundingType == ERoundType.TAILED_MATH_TRANSIT)
                            {
                                if (!GroupsTailsCalculation(Task, i_idfiders, date, 60, out StepTailValue))
                                {
                                    WWErrors.ToConsole(1, Task.TransportId, CommonResource.logErrGetBalanceGroup, i_idfiders);
                                    throw new Exception();
                                }
                            }
                        }

                        bool isNullValue = false;
                        // An unacceptable hour is forced to 0 but still goes through rounding and
                        // gets an rc below.
                        if (int.Parse(lvRows[i_row]["ValAcceptible"].ToString()) == 0)
                        {
                            fiderInfo.val[i_channel - 1] = 0;
                        }
                        else
                        {
                            // A null sum becomes 0 and skips rounding and rc assignment, so that
                            // channel keeps the rc it was given at construction.
                            if (lvRows[i_row]["real_val"] is DBNull)
                            {
                                fiderInfo.val[i_channel - 1] = 0;
                                isNullValue = true;
                            }
                            else
                            {
                                fiderInfo.val[i_channel - 1] = double.Parse(lvRows[i_row]["real_val"].ToString());

                                // Groups flagged NegativeToZero have negative hourly values
                                // clamped to 0 before rounding.
                                if (int.Parse(lvRows[i_row]["NegativeToZero"].ToString()) == 1 && fiderInfo.val[i_channel - 1] < 0.0)
                                {
                                    fiderInfo.val[i_channel - 1] = 0.0;
                                }
                            }
                        }

                        if (!isNullValue)
                        {
                            RoundProcessing(Task.RoundingType, Task.RoundingPlace, ref StepTailValue, ref fiderInfo.val[i_channel - 1]);

                            if (int.Parse(lvRows[i_row]["wrongdata"].ToString()) > 0)
                            {
                                fiderInfo.rcs[i_channel - 1] = 100;
                            }
                            else
                            {
                                fiderInfo.rcs[i_channel - 1] = ConvertToEnergoRink(byte.Parse(lvRows[i_row]["rcode"].ToString()), false);
                            }
                        }

                        if (IsH25)
                        {
                            fiderInfo.val[24] = fiderInfo.val[i_channel - 1];
                            fiderInfo.rcs[24] = fiderInfo.rcs[i_channel - 1];
                            i_channel--;
                        }
                        i_row++;
                    }

                    if (lvPertType == EDayLightSavingType.WinterToSummer)
                        fiderInfo.rcs[3] = 100;

                    i_channel++;
                    if (i_channel > ChannelCount | (i_row + 1 > lvRows.Count))
                    {
                        fiderInfo.SummCalculation();
                        // Each finished group is scored with the group check. The element id is
                        // used as the group id.
                        DataConsistencyCheckGr(ref fiderInfo.DataIntegrity, Task.SendFullDataOnly, date, idfiders_grp, Task.IdSession, Task.TransportId);
                        resultList.Add(fiderInfo);
                        i_channel = 1;
                        fiderInfo = new fiders_GR_UPPD_info(ChannelCount, false);
                    }
                }

            }
            else
                return null;

            return resultList;
        }

        /// <summary>
        /// Shorthand overload that passes false for the extra final argument.
        /// </summary>
        private void InvertedGrpCalculation(MailTaskRecord Task, DateTime date, int ChannelCount, ref ArrayList ResultList)
        {
            InvertedGrpCalculation(Task, date, ChannelCount, ref ResultList, false);
        }
 
        #endregion
    }
}
