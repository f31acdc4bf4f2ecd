/*
 * Turns the half-hour energy readings stored in d_gr30 into hourly per-channel arrays for a mail
 * task, and adds lookups for makets and tasks. getFiderDataGR_UPPDByTask first reads the task's
 * feeders. It then reads the groups, either summing their components in SQL or, for the
 * INVERTED_TMT round type, passing them to InvertedGrpCalculation, which rounds each component
 * feeder before summing. Every value passes through RoundProcessing, which keeps one running tail
 * per feeder or group, so that tail must be reset or loaded from FiderTailsCalculation or
 * GroupsTailsCalculation before the first hour of each element. Query results land in named tables
 * of dbSet, and each finished element becomes a fiders_GR_UPPD_info added to a single ArrayList.
 */
using System;
using System.Data;
using ARM;
using System.Collections;
using ARM.UI;
using ARM.Properties;
using System.Windows.Forms;
using System.Linq;
using ARM.BIS;
using MailServer.MailTask;
using System.Xml.Serialization;
using MailServer.XmlObjects;
using ARM.LVTU;

namespace MailServer.DB
{
    internal partial class dbManager
    {
        #region Обработчики округления

        /// <summary>
        /// Обработчик округления с переносом хвостов между точками
        /// </summary>
        /// <param name="inRoundType"></param>
        /// <param name="inRoundPlace"></param>
        /// <param name="refStepTailValue"></param>
        /// <param name="DataVal"></param>
        void RoundProcessing(ERoundType inRoundType, int inRoundPlace, ref double refStepTailValue, ref double DataVal)
        {
            // округление с хвостами через трункейт 
            if (inRoundType == ERoundType.TAILED_TRUNC)
            {
                // Adds the tail carried from the previous hour, then truncates to inRoundPlace
                // digits with MainVar.TruncTo. Round types that match none of the three branches
                // leave both DataVal and the tail unchanged.
                double LocDataVal = MainVar.TruncTo(DataVal + refStepTailValue, inRoundPlace);

                // The new tail is the part the kept value lost, rounded to 6 decimals so that
                // float noise does not build up as the tail passes through 24 or 25 hours. Callers
                // pass the same StepTail for every hour of one element, so what one hour drops is
                // added to the next.
                refStepTailValue = Math.Round(DataVal + refStepTailValue - LocDataVal, 6, MidpointRounding.AwayFromZero);

                DataVal = LocDataVal;
            }

            // округление с хвостами  
            if (inRoundType == ERoundType.TAILED_MATH)
            {
                // Same scheme, with away-from-zero rounding instead of truncation. Example with
                // inRoundPlace 1 and tail 0: 1.26 gives 1.3 and tail -0.04. A next value of 1.26
                // becomes 1.22, gives 1.2 and tail 0.02, so the rounded sum 2.5 stays close to the
                // true 2.52.
                double LocDataVal = Math.Round(DataVal + refStepTailValue, inRoundPlace, MidpointRounding.AwayFromZero);

                refStepTailValue = Math.Round(DataVal + refStepTailValue - LocDataVal, 6, MidpointRounding.AwayFromZero);

                DataVal = LocDataVal;
            }

            // округление с хвостами и переносом показаний из -1 в 1
            if (inRoundType == ERoundType.TAILED_MATH_TRANSIT || inRoundType == ERoundType.INVERTED_TMT || inRoundType == ERoundType.TAILED_MT_DAY)
            {
                double LocDataVal = Math.Round(DataVal + refStepTailValue, inRoundPlace, MidpointRounding.AwayFromZero);

                // A point whose raw value is exactly 0 must stay 0 even when the tail would push
                // it to -1, 0 or 1, so it is rounded without the tail. Example with inRoundPlace
                // 0: DataVal 0 and tail 0.6 would round to 1, but the result stays 0.
                if (LocDataVal >= -1 && LocDataVal <= 1 && DataVal.Equals(0))
                {
                    LocDataVal = Math.Round(DataVal, inRoundPlace, MidpointRounding.AwayFromZero);
                }
                // For such a zero point the kept value is 0, so the whole tail (0.6 in the
                // example) moves unchanged to the next hour.
                refStepTailValue = Math.Round(DataVal + refStepTailValue - LocDataVal, 6, MidpointRounding.AwayFromZero);

                DataVal = LocDataVal;
            }
        }

        #endregion

        #region Механизмы работы с фидерами выполнения мотивированных запросов

        
        /// <summary>
        /// Возвращает тип фидера по его коду
        /// </summary>
        /// <param name="inIdFider"></param>
        /// <returns></returns>
        static int getFiderType(string inIdFider)
        {
            // Puts inIdFider into the {0} placeholder and returns the idtypefider read for that
            // feeder.
            int model = dm.GetNumber("select idtypefider from t_fiders where idfiders = {0}", inIdFider);
            return model;
        }


        #endregion

        #region Механизмы работы с группами выполнения мотивированных запросов

        /// <summary>
        /// Формирует sql запрос выборки товарного баланса по заданной группе за выбреный день
        /// </summary>
        private static string getGrSelect(MailTaskRecord Task, bool NeedOrder, bool UseH25, string inDateStart, string inDateFinish, int inGroup, int inIntegration)
        {
            // sIdx is the SQL expression that becomes the ind column, and so sets the interval
            // size of the result.
            string sIdx = "";
            string dataField;
            int CountFiders;
            string sqlTxt;
            // так как для МССС нету мзера добавленно понятие интеграция, 
            // где обозначается интегрированное или мгновенное профиля
            // 30 мгн, а 60 интег    для УПД  сделанно через инд
            int i1 = inIntegration;
            // 30 keeps the half-hour index as is. 60 maps two half-hours to one hour: (ind-1)/2
            // truncated plus 1 turns ind 1 and 2 into 1, 3 and 4 into 2, and so on up to 47 and 48
            // into 24. On SQL Server the third argument of round makes it truncate; other servers
            // use trunc.
            switch (i1)
            {
                case 30: sIdx = "ind"; break;
                case 60: sIdx = ARM.Config.Instance.DB_TYPE == "MS" ? "round(((ind-1)/2)+1, 0, 1)" : "trunc(((ind-1)/2)+1)"; break;
                default:
                    // Any other interval aborts, with the message filled in with the rejected
                    // value.
                    throw new Exception(string.Format(CommonResource.logProcessGrAbort, inIntegration));
            }
            
            // The tg. prefix matches the alias of d_gr30 in the inner select below.
            dataField = GetDataField(Task.useLoss, Task.LossOnly, Task.useKoef, "tg.");
            // Number of component feeders in the group, used as the denominator of dip.
            CountFiders = dm.GetNumberBis("select count(*) as Cnt from gr_sostav where idgr = {0}", Task.isManual, inGroup);

            if (CountFiders == 0)
            {
                // An empty group would divide by zero in dip; using 1 keeps the query valid.
                CountFiders = 1;
            }

            // Sums each component's value times znak per group and interval, wrapped by
            // StartRounding and FinishRounding. dip is the share of component rows found: 3 of 4
            // feeders give (3/4.0)*100 = 75, and the .0 keeps the division non-integer.
            // ValAcceptible is 0 when the group has a positive bypass feeder whose interval has
            // any zero real_val2, or no bypass rows at all, since coalesce then yields 1.
            // NegativeToZero flags a negative bypass id. The division by 1000 applies when the
            // task asks for MWt.
            sqlTxt = "select d.idgr,cast(" + StartRounding(Task.roundtype)
                        + (ARM.Config.Instance.DB_TYPE == "MS" ? "(round(sum(g.real_val" + "*znak*" + 1 + "), 6)," :
                                                                   "(cast(sum(g.real_val" + "*znak*" + 1 + ") as numeric),")
                        + FinishRounding(Task.roundtype, Task.roundplace) + ") as float) as real_val,"
                        + "g.dt, max(g.rcode) as rcode, g.ind, "
                        + "case when d.idBypassFider > 0 and coalesce(pf.ZeroData, 1) > 0 then 0 else 1 end "
                        + "as ValAcceptible"
                        + (UseH25 ? ", h25" : "")
                        + ", (count(*)/" + CountFiders + ".0)*100.0 as dip"
                        + ", case when d.idBypassFider < 0 then 1 else 0 end as NegativeToZero "
                        + "from gr_descr d join gr_sostav s on d.idGr=s.idGr join"
                        + "(select namefider, sum(val) as val, sum(" + dataField + (Task.energyUnit == EnergyUnits.MWt ? "/1000" : "") 
                        + ") as real_val, max(rcode) as rcode, cast(round(cast(max(val_pokaz) as numeric), 5) as float) as val_pokaz, "
                        + "tg.idfiders, "
                        + "min(dt) as dt, " + sIdx + " as ind, dr" + (UseH25 ? ", h25" : "") + " from d_gr30 tg, t_fiders tf where "
                        + "tg.idfiders=tf.idfiders and dt>= " + inDateStart + " and dt < " + inDateFinish + " group by "
                        + "tg.idfiders, namefider, " + MainVar.DbDateToDbDateStr("dt") + ", dr, " + sIdx + (UseH25 ? ", h25" : "") + ") "
                        + "g on g.idFiders=s.idFiders and g.dr=s.dr left join("
                        + "select gd.idbypassfider as idfiders, coalesce (sum(" + dataField + "), 0) as val, count("
                        + dataField + ") as recnumb, " + sIdx + " as new_ind, "
                        + " sum(case when tg.real_val2 = 0 then 1 else 0 end) as ZeroData "
                        + " from gr_descr gd "
                        + "left join d_gr30 tg on "
                        + " tg.dt >= " + inDateStart + " and tg.dt < " + inDateFinish + " and "
                        + "tg.idfiders = gd.idbypassfider and tg.dr=gd.bfdirection "
                        + " where gd.idGr = " + inGroup
                        + " group by gd.idbypassfider, " + sIdx + ") as pf "
                        + "on pf.idfiders = d.idBypassFider and pf.new_ind = g.ind "
                        + "WHERE s.idGr = " + inGroup
                        + " group by d.idgr, g.dt, g.ind, d.idBypassFider, pf.val, pf.ZeroData, pf.recnumb" + (UseH25 ? ", h25" : "")
                        + (NeedOrder ? " order by g.ind" : "");
            
            // The string is returned without being run. UseH25 adds the h25 column to both the
            // select and the grouping, and NeedOrder sorts by interval.
            return sqlTxt;
        }

        #endregion

        

        #region Механизмы работы с фидерами выполнения мотивированных запросов

        /// <summary>
        /// Возвращает массив данных для фидеров отобранныз из бд СУБД
        /// </summary>
        /// <param name="Task"></param>
        /// <param name="date"></param>
        /// <param name="ChannelCount"></param>
        /// <returns></returns>
        public ArrayList getFiderDataGR_UPPDByTask(MailTaskRecord Task, DateTime date, int ChannelCount)
        {
            // код задачи
            int InputValue = Task.IDTask;
            // Running rounding tail; it is reset or reloaded at the first hour of each feeder and
            // group.
            double StepTail = 0;

            // определим тип дня с учетом перехода на декретное время

            EDayLightSavingType DayLightSavingType = DayLightSavingTime.GetDayLightSavingTime(date, Config.Instance.IsUseDaylightSavingTime);

            //запрашиваемы вариент для выборки в зависимости от типа БД  
            string StrBase30Minuts = ARM.Config.Instance.DB_TYPE == "MS" ? "round(((ind-1)/2)+1, 0, 1)" : "trunc(((ind-1)/2)+1)";

            // The dgr. prefix matches the d_gr30 alias in the feeder query. StrBase30Minuts above
            // folds pairs of half-hour ind values into hours, as in getGrSelect.
            string dataField = GetDataField(Task.useLoss, Task.LossOnly, Task.useKoef, "dgr.");

            // границы дня
            string date_start = MainVar.StrToDateFormat(date.ToString(MainVar.cDT));
            // The day is the half-open range from date up to, but not including, the next day.
            string date_finish = MainVar.StrToDateFormat(date.AddDays(1).ToString(MainVar.cDT));

            // список для хранения и вывода
            ArrayList FidersDataList = new ArrayList();
            string sqlTxt;
            DataTable DT;
            DataRowCollection DRC;
            int tDirection;
            // Index is the 1-based hour slot being filled. FiderId is kept so the flush step can
            // still use it after the row loop moves on.
            int Index = 1;
            int FiderId = 0;
            fiders_GR_UPPD_info FiderInfo = null;
            bool ReadH25;


            // With no task id or no channels nothing is queried, and the caller gets null instead
            // of a list.
            if (InputValue != 0 && ChannelCount != 0)
            {
                // запрос на все НЕ коммерческие фидеры с учётом их направления
                sqlTxt = "select sum(" + StartRounding(Task.roundtype)
                            + (ARM.Config.Instance.DB_TYPE == "MS" ? "(" : "(cast(")
                            + dataField + (Task.energyUnit == EnergyUnits.MWt ? "/1000" : "")
                            + (ARM.Config.Instance.DB_TYPE == "MS" ? ", " : " as numeric), ")
                            + FinishRounding(Task.roundtype, Task.roundplace) + ")) as real_val,"
                            + " max(rcode) as rcode, b.codeinmaket, "
                            + "b.subelement_id as codeindb, "
                            + "min(dt) as dt, " + StrBase30Minuts + " as ind, dr, 2 - count(*) as wrongdata, h25 from d_gr30 dgr, ms_mailfiders b, "
                            + "ms_tasks c, t_fiders tf where dt >= " + date_start + " and dt < " + date_finish
                            + " and dgr.idfiders = b.subelement_id "
                            + "and c.idtask = " + InputValue + " and b.idtask = c.idtask "
                            + "and b.subelement_type = 'F' "
                            + " and (rcode not in (" + NotAcceptableRcodeList + "))"
                            + "and dgr.idfiders = tf.idfiders " +
                            "and ((tf.idtypefider = -2) or (tf.idtypefider > 0 and dr = " + 1 + "))"
                            + "group by h25, b.subelement_id, b.codeinmaket, b.subelement_id, "
                            + (Task.useLoss ? " dgr.idfiders, " : "")
                            + MainVar.DbDateToDbDateStr("dt") + ", dr, " + StrBase30Minuts
                            + " order by codeindb, ind, dt";


                // Reads hourly sums of the task's 'F' feeders: type -2 in both directions and
                // positive types only in direction 1, skipping codes in NotAcceptableRcodeList.
                // wrongdata = 2 - count(*) is 0 when both half-hours of the hour exist and 1 when
                // one is missing. Ordering by codeindb and ind is what lets the loop below treat
                // consecutive rows as one feeder's hours.
                dmExecQry(dbSet, "FidData", sqlTxt);

                DT = dbSet.Tables["FidData"];
                DRC = DT.Rows;

                Index = 1;
                FiderId = 0;

                // карта по каналам классом

                FiderInfo = new fiders_GR_UPPD_info(ChannelCount, true);

                #region обработка полученого dbreader 

                // k moves only when a row is consumed, while Index moves on every pass, so a
                // missing hour leaves its slot untouched. For example, rows with ind 1, 2 and 4
                // fill slots 0, 1 and 3 and skip slot 2.
                for (int k = 0; k < DRC.Count; )
                {
                    // h25 = 1 marks the row for the repeated hour of the autumn clock change.
                    ReadH25 = (int.Parse(DRC[k]["h25"].ToString()) == 1);
                    // A row is taken when its hour equals the current slot, or whenever it is the
                    // extra autumn hour. The next feeder's hour-1 row does not match a later
                    // Index, so Index runs up to ChannelCount and the current feeder is flushed
                    // first.
                    if (int.Parse(DRC[k]["ind"].ToString()) == Index || ReadH25)
                    {
                        // The first slot of a feeder sets its channel, ids, direction and starting
                        // tail from the row.
                        if (Index == 1)
                        {
                            try
                            {
                                // codeinmaket must parse as an integer; otherwise two log lines
                                // are written and the whole read aborts.
                                FiderInfo.Channel = int.Parse(DRC[k]["codeinmaket"].ToString().Trim());
                            }
                            catch (Exception)
                            {
                                WWErrors.ToConsole(1, Task.IDTransport, CommonResource.logErrCodMaket);
                                WWErrors.ToConsole(1, Task.IDTransport, CommonResource.logErrCodMaket2);

                                throw new Exception();
                            }

                            // Each feeder starts with no tail unless one is loaded just below.
                            StepTail = 0;

                            FiderId = int.Parse(DRC[k]["codeindb"].ToString());
                            FiderInfo.IdFiders = FiderId;

                            tDirection = int.Parse(DRC[k]["dr"].ToString());
                            FiderInfo.Dr = tDirection;

                            // Slot 24 holds the extra autumn hour. It starts at 0 and is set only
                            // when such a row appears.
                            FiderInfo.rcs[24] = 0;

                            // Only these three types load a starting tail from earlier data.
                            // TAILED_TRUNC and TAILED_MT_DAY start every feeder at 0.
                            if (Task.roundtype == ERoundType.TAILED_MATH
                                || Task.roundtype == ERoundType.TAILED_MATH_TRANSIT
                                || Task.roundtype == ERoundType.INVERTED_TMT)
                            {
                                // A failed tail lookup is logged with the feeder id and stops the
                                // read.
                                if (!FiderTailsCalculation(Task, FiderId, FiderInfo.Dr, date,  out StepTail))
                                {
                                    WWErrors.ToConsole(1, Task.IDTransport, CommonResource.logErrGetBalance, FiderId);
                                    throw new Exception();
                                }
                            }
                        }

                        // A null sum means no usable reading for the hour. With sendFullDataOnly
                        // the read aborts, naming the channel and hour; otherwise the hour gets
                        // status 100 and its value is left as it was.
                        if (DRC[k]["real_val"] is DBNull)
                        {
                            if (Task.sendFullDataOnly)
                            {
                                throw new Exception(string.Format(CommonResource.errDataNullFider, FiderInfo.Channel, Index));
                            }
                            else
                            {
                                FiderInfo.rcs[(Index - 1)] = 100;
                            }
                        }
                        else
                        {
                            FiderInfo.val[(Index - 1)] = double.Parse(DRC[k]["real_val"].ToString());
                            // The value is rounded in place in the array, and StepTail carries the
                            // remainder to the feeder's next hour.
                            RoundProcessing(Task.roundtype, Task.roundplace, ref StepTail, ref FiderInfo.val[(Index - 1)]);

                            // A half-hour missing from the sum forces status 100 for the hour.
                            if (int.Parse(DRC[k]["wrongdata"].ToString()) > 0)
                            {
                                FiderInfo.rcs[(Index - 1)] = 100;
                            }
                            else
                            {
                                FiderInfo.rcs[(Index - 1)] = ConvertToEnergoRink(byte.Parse(DRC[k]["rcode"].ToString()), true);
                            }
                        }

                        // The extra-hour row was written to the current slot. It is copied to slot
                        // 24, and Index is stepped back so that, after Index++, the following row
                        // of the same hour overwrites that slot.
                        if (ReadH25)
                        {
                            FiderInfo.val[24] = FiderInfo.val[(Index - 1)];
                            FiderInfo.rcs[24] = FiderInfo.rcs[(Index - 1)];
                            Index--;
                        }

                        k++; //сдвиг указателя чтение на след строку данных
                    }

                    // On the spring clock change slot 3, the fourth hour, is marked 100. This runs
                    // on every pass, so it comes after any status written there.
                    if (DayLightSavingType == EDayLightSavingType.WinterToSummer)
                    {
                        FiderInfo.rcs[3] = 100;
                    }

                    Index++;

                    // доходим до конца и смотрим
                    if (Index > ChannelCount || (k + 1) > DRC.Count)
                    {
                        // A feeder is finished when every slot has been visited or the last row
                        // was consumed (k equals DRC.Count). Totals are then computed, integrity
                        // data is added with interval 60, and a fresh holder is started.
                        FiderInfo.SummCalculation();

                        //добавление данных целостности
                        DataConsistencyCheckFider(ref FiderInfo.DataIntegrity,
                                                   Task.sendFullDataOnly,
                                                    date, FiderId, FiderInfo.Channel.ToString(), FiderInfo.Dr,
                                                    Task.IDSession, 60,
                                                    Task.IDTransport);

                        FidersDataList.Add(FiderInfo);

                        Index = 1;
                        FiderInfo = new fiders_GR_UPPD_info(ChannelCount, true);
                    }
                }

                #endregion

                // расчет групп через обратную группу
                if (Task.roundtype == ERoundType.INVERTED_TMT)
                {
                    // With INVERTED_TMT the groups are built by InvertedGrpCalculation from their
                    // rounded components, and the SQL group pass below is skipped.
                    InvertedGrpCalculation(Task, date, ChannelCount, ref FidersDataList);

                    return FidersDataList;
                }

                // The a. prefix matches the d_gr30 alias in the bypass feeder subquery.
                string dataFieldReg = GetDataField(Task.useLoss, Task.LossOnly, Task.useKoef, "a.");

                // запрос на все КОММЕРЧЕСКИЕ фидеры
                sqlTxt = "select " + StartRounding(Task.roundtype) + (ARM.Config.Instance.DB_TYPE == "MS" ? "(round(" : "(cast(")
                            + "sum(g.real_val * znak * 1)" + (ARM.Config.Instance.DB_TYPE == "MS" ? ", 6) " : " as numeric) ")
                            + ", " + FinishRounding(Task.roundtype, Task.roundplace) + ") as real_val,"
                            + " max(g.rcode) as rcode, mfid.codeinmaket, mfid.subelement_id as codeindb, g.dt, g.ind, max(g.cnt) as wrongdata, "
                            + "case when d.idBypassFider > 0 and coalesce(gg.ZeroData, 1) > 0 then 0 else 1 end "
                            + "as ValAcceptible, g.h25, "
                            + "case when d.idBypassFider < 0 then 1 else 0 end as NegativeToZero "
                            + "from "
                            + "ms_tasks mtsk join ms_mailfiders mfid on "
                            + "mtsk.idtask = mfid.idtask and mfid.subelement_type = 'G' join "
                            + "gr_descr d on d.idGr = mfid.subelement_id join "
                            + "gr_sostav s on s.idGr = mfid.subelement_id join "
                            + "(select h25, sum(val) as val, sum(" + dataField + (Task.energyUnit == EnergyUnits.MWt ? "/1000" : "") 
                            + ") as real_val, max(rcode) as rcode, "
                            + "idfiders, "
                            + "min(dt) as dt, " + StrBase30Minuts + " as ind, dr, 2-count(*) as cnt from d_gr30 dgr "
                            + "where dt >= " + date_start + " and dt < " + date_finish + " group by "
                            + "h25, idfiders, " + MainVar.DbDateToDbDateStr("dt") + ", dr, " + StrBase30Minuts + ") g on "
                            + "g.idFiders=s.idFiders and g.dr=s.dr left join "
                            + "(select b.idfiders, coalesce (sum(" + dataFieldReg + "), 0) as val, "
                            + "count(" + dataFieldReg + ") as recnumb, a.dr, "
                            + StrBase30Minuts + " as ind, "
                            + " sum(case when a.real_val2 = 0 then 1 else 0 end) as ZeroData"
                            + " from "
                            + "t_fiders b left join d_gr30 a on "
                            + " a.dt >= " + date_start
                            + " and a.dt < " + date_finish
                            + "  and a.idfiders = b.idfiders "
                            + " group by b.idfiders, a.dr, " + StrBase30Minuts + ") as gg on "
                            + "gg.idfiders = d.idBypassFider "
                            + "and gg.dr = d.bfdirection "
                            + "and gg.ind = g.ind "
                            + "where mtsk.idtask = " + InputValue + " group by "
                            + "mfid.subelement_id, mfid.codeinmaket, mfid.subelement_id, g.ind, g.dt"
                            + ", d.idBypassFider, gg.val, gg.ZeroData, gg.recnumb, h25 order by codeindb, g.ind, g.dt";


                // Reads the task's 'G' groups. Components are summed per hour in SQL with their
                // znak, and wrongdata is the largest 2 - count(*) among the components, so one
                // missing half-hour in any component marks the hour. gg joins the bypass feeder's
                // hourly data in direction bfdirection, and ValAcceptible and NegativeToZero
                // follow the same rules as in getGrSelect.
                dmExecQry(dbSet, "FidData1", sqlTxt);

                DT = dbSet.Tables["FidData1"];
                DRC = DT.Rows;

                // каунтер прохода
                Index = 1;

                // карта по каналам классом
                FiderInfo = new fiders_GR_UPPD_info(ChannelCount, false);

                FiderId = 0;
                int k1 = 0;

                #region обработка полученого dbreader 

                // Same slot-walking scheme as the feeder loop above, with groups in place of
                // feeders.
                for (k1 = 0; k1 < DRC.Count; )
                {
                    ReadH25 = (int.Parse(DRC[k1]["h25"].ToString()) == 1);
                    if (int.Parse(DRC[k1]["ind"].ToString()) == Index || ReadH25)
                    {

                        if (Index == 1)
                        {
                            try
                            {
                                FiderInfo.Channel = int.Parse(DRC[k1]["codeinmaket"].ToString().Trim());
                            }
                            catch (Exception)
                            {
                                WWErrors.ToConsole(1, Task.IDTransport, CommonResource.logErrCodMaket);
                                WWErrors.ToConsole(1, Task.IDTransport, CommonResource.logErrCodMaket2);

                                throw new Exception();
                            }

                            StepTail = 0;

                            FiderId = int.Parse(DRC[k1]["codeindb"].ToString());
                            FiderInfo.IdFiders = FiderId;

                            FiderInfo.rcs[24] = 0;

                            // Groups load a starting tail only for these two types, through
                            // GroupsTailsCalculation with interval 60.
                            if (Task.roundtype == ERoundType.TAILED_MATH || Task.roundtype == ERoundType.TAILED_MATH_TRANSIT)
                            {
                                if (!GroupsTailsCalculation(Task, FiderId, date, 60,  out StepTail))
                                {
                                    WWErrors.ToConsole(1, Task.IDTransport, CommonResource.logErrGetBalanceGroup, FiderId);
                                    throw new Exception();
                                }
                            }
                        }

                        bool IsNullValue = false;

                        // An hour blocked by the bypass feeder gets value 0, and that 0 still goes
                        // through rounding so the tail moves on.
                        if (int.Parse(DRC[k1]["ValAcceptible"].ToString()) == 0)
                        {
                            FiderInfo.val[(Index - 1)] = 0;
                        }
                        else
                        {
                            // A null sum becomes 0 and skips both rounding and the status update,
                            // so the tail and the hour's status stay as they were.
                            if (DRC[k1]["real_val"] is DBNull)
                            {
                                FiderInfo.val[(Index - 1)] = 0;
                                IsNullValue = true;
                            }
                            else
                            {
                                FiderInfo.val[(Index - 1)] = double.Parse(DRC[k1]["real_val"].ToString());

                                // With a negative bypass id, a negative hourly sum is clamped to 0
                                // before rounding.
                                if (int.Parse(DRC[k1]["NegativeToZero"].ToString()) == 1 && FiderInfo.val[(Index - 1)] < 0)
                                {
                                    FiderInfo.val[(Index - 1)] = 0;
                                }
                            }
                        }

                        if (!IsNullValue)
                        {
                            RoundProcessing(Task.roundtype, Task.roundplace, ref StepTail, ref FiderInfo.val[(Index - 1)]);

                            if (int.Parse(DRC[k1]["wrongdata"].ToString()) > 0)
                            {
                                FiderInfo.rcs[(Index - 1)] = 100;
                            }
                            else
                            {
                                FiderInfo.rcs[(Index - 1)] =
                                    ConvertToEnergoRink(byte.Parse(DRC[k1]["rcode"].ToString()), false);
                            }
                        }

                        if (ReadH25)
                        {
                            FiderInfo.val[24] = FiderInfo.val[(Index - 1)];
                            FiderInfo.rcs[24] = FiderInfo.rcs[(Index - 1)];
                            Index--;
                        }

                        k1++; //сдвиг указателя чтение на след строку данных
                    }

                    if (DayLightSavingType == EDayLightSavingType.WinterToSummer)
                    {
                        FiderInfo.rcs[3] = 100;
                    }

                    Index++;

                    // доходим до конца и смотрим
                    if (Index > ChannelCount || (k1 + 1) > DRC.Count)
                    {
                        // Groups are closed the same way as feeders, but the integrity check gets
                        // no channel or direction.
                        FiderInfo.SummCalculation();

                        // добавление данных целостности
                        DataConsistencyCheckGr(ref FiderInfo.DataIntegrity,
                                                   Task.sendFullDataOnly,
                                                   date,
                                                    FiderId,
                                                    Task.IDSession, Task.IDTransport);

                        FidersDataList.Add(FiderInfo);

                        Index = 1;
                        FiderInfo = new fiders_GR_UPPD_info(ChannelCount, false);
                    }
                }

                #endregion

                return FidersDataList;
            }

            return null;
        }


        /// <summary>
        /// Производит расчет с обратной группой
        /// </summary>
        /// <param name="Task"></param>
        /// <param name="date"></param>
        /// <param name="ChannelCount"></param>
        /// <param name="ResultList"></param>
        void InvertedGrpCalculation(MailTaskRecord Task, DateTime date, int ChannelCount, ref ArrayList ResultList)
        {
            // The short form treats codeinmaket as an integer channel.
            InvertedGrpCalculation(Task, date, ChannelCount, ref ResultList, false);
        }

        void InvertedGrpCalculation(MailTaskRecord Task, DateTime date, int ChannelCount, ref ArrayList ResultList, bool IsLongChannel)
        {
            string dataFieldReg = GetDataField(Task.useLoss, Task.LossOnly, Task.useKoef, "a.");


            // Lists every 'G' group of the task with its bypass feeder and direction. One result
            // holder is built per row.
            string sqlTxt = "select mfid.subelement_id, mfid.codeinmaket, mfid.direction, d.idBypassFider, d.bfdirection from "
                + "ms_tasks mtsk join ms_mailfiders mfid on "
                + "mtsk.idtask = mfid.idtask and mfid.subelement_type = 'G' join "
                + "gr_descr d on d.idGr = mfid.subelement_id "
                + "where " +
                " mtsk.idtask = " + Task.IDTask;


            // The list lands in the GrpList table, while the per-group queries below use other
            // table names, so this row collection is what the outer loop walks.
            dmExecQry(dbSet, "GrpList", sqlTxt);

            DataTable DT = dbSet.Tables["GrpList"];
            DataRowCollection DRC = DT.Rows;

            // каунтер прохода
            int GroupIndex = 0;

            // карта по каналам классом
            fiders_GR_UPPD_info FiderInfo = new fiders_GR_UPPD_info(ChannelCount);

            string tGrpId;
            int BypassFiderId = 0, BypassDr = 0;

            #region получение списка групп

            // получение состава по выбранной группе
            for (; GroupIndex < DRC.Count; GroupIndex++)
            {
                // With IsLongChannel the code is kept as trimmed text in ChannelStr. Otherwise it
                // must parse as an integer, or the calculation aborts.
                if (IsLongChannel)
                {
                    FiderInfo.ChannelStr = DRC[GroupIndex]["codeinmaket"].ToString().Trim();

                }
                else
                {
                    try
                    {
                        FiderInfo.Channel = int.Parse(DRC[GroupIndex]["codeinmaket"].ToString().Trim());
                    }
                    catch (Exception)
                    {
                        WWErrors.ToConsole(1, Task.IDTransport, CommonResource.logErrCodMaket);
                        WWErrors.ToConsole(1, Task.IDTransport, CommonResource.logErrCodMaket2);

                        throw new Exception();
                    }
                }

                // The group id from the list is used both as IdFiders and as the gr_sostav filter
                // of the next query.
                tGrpId = DRC[GroupIndex]["subelement_id"].ToString();
                FiderInfo.IdFiders = int.Parse(tGrpId);

                // A zero bypass id means no bypass check for this group. The direction is read
                // only when a bypass feeder exists.
                BypassFiderId = int.Parse(DRC[GroupIndex]["idBypassFider"].ToString());
                if (BypassFiderId != 0)
                {
                    BypassDr = int.Parse(DRC[GroupIndex]["bfdirection"].ToString());
                }

                // The day bounds and the hour-folding expression are rebuilt for each group,
                // always with the same values.
                string date_str = MainVar.StrToDateFormat(date.ToString(MainVar.cDT));
                DateTime TT = date.AddDays(1);
                string date_str_next = MainVar.StrToDateFormat(TT.ToString(MainVar.cDT));
                string StrBase30Minuts = ARM.Config.Instance.DB_TYPE == "MS" ? "round(((ind-1)/2)+1, 0, 1)" : "trunc(((ind-1)/2)+1)";

                //запрашиваемы вариент для высборки в зависимости от типа БД  
                sqlTxt = "select a.idfiders,sum(" + StartRounding(Task.roundtype)
                                + (ARM.Config.Instance.DB_TYPE == "MS" ? "(" : "(cast(")
                                + dataFieldReg + (Task.energyUnit == EnergyUnits.MWt ? "/1000" : "")
                                + (ARM.Config.Instance.DB_TYPE == "MS" ? ", " : " as numeric), ")
                                + FinishRounding(Task.roundtype, Task.roundplace) + ")) as real_val,"
                                + " max(rcode) as rcode, min(dt) as dt, "
                                + StrBase30Minuts + " as ind, a.dr, 2 - count(*) as wrongdata,"
                                + " h25, znak"
                                + " from gr_sostav gs, d_gr30 a where "
                                + "gs.idgr = " + tGrpId
                                + " and a.idfiders = gs.idfiders and a.dr = gs.dr"
                                + " and dt >= " + date_str + " and dt < " + date_str_next
                                + "group by a.idfiders, a.dr, h25, " + MainVar.DbDateToDbDateStr("dt")
                                + ", " + StrBase30Minuts + ", znak"
                                + " order by a.idfiders, a.dr, ind, h25 desc";

                // Reads each component feeder's hourly sums together with its znak. Ordering by
                // feeder and direction keeps each component's rows together. h25 desc puts the
                // extra-hour row ahead of the normal row of the same hour, so slot 24 takes the
                // first row and the normal slot is then overwritten by the second.
                dmExecQry(dbSet, "GrpsFiderList", sqlTxt);

                DataTable DT2 = dbSet.Tables["GrpsFiderList"];
                DataRowCollection DRC2 = DT2.Rows;

                // LastIdFiders and LastDr start at 0, so the first row is always treated as a new
                // component.
                int k = 0;
                int LastIdFiders = 0;
                int LastDr = 0;
                int i = 0;
                int znak = 0;
                double StepTail1 = 0;

                // ToSum and rcc collect the rounded values and statuses of one component feeder
                // before they are merged into the group.
                double[] ToSum = new double[ChannelCount];
                byte[] rcc = new byte[ChannelCount];
                for (int j = 0; j < ChannelCount; j++)
                {
                    ToSum[j] = 0;
                    rcc[j] = 0;
                }
                while (k < DRC2.Count)
                {
                    // i is the 0-based hour slot taken from the row.
                    i = int.Parse(DRC2[k]["ind"].ToString()) - 1;

                    // A new feeder or direction flushes the previous component: its values times
                    // znak are added to the group, and each status keeps the larger of the two. On
                    // the first row znak is still 0 and both arrays are zero, so this flush
                    // changes nothing.
                    if (LastIdFiders != int.Parse(DRC2[k]["idfiders"].ToString()) ||
                        LastDr != int.Parse(DRC2[k]["dr"].ToString()))
                    {
                        for (int j = 0; j < ChannelCount; j++)
                        {
                            FiderInfo.val[j] += ToSum[j] * znak;
                            ToSum[j] = 0;
                            FiderInfo.rcs[j] = Math.Max(rcc[j], FiderInfo.rcs[j]);
                            rcc[j] = 0;
                        }

                        LastIdFiders = int.Parse(DRC2[k]["idfiders"].ToString());
                        LastDr = int.Parse(DRC2[k]["dr"].ToString());
                        znak = int.Parse(DRC2[k]["znak"].ToString());

                        // Each component gets its own starting tail, loaded for every round type
                        // on this path; a failed lookup is logged and aborts.
                        if (!FiderTailsCalculation(Task, LastIdFiders, LastDr, date,  out StepTail1))
                        {
                            WWErrors.ToConsole(1, Task.IDTransport, CommonResource.logErrGetBalance, LastIdFiders);
                            throw new Exception();
                        }
                    }

                    // Unlike the feeder pass, a null hour never aborts here. With sendFullDataOnly
                    // it is only logged, and its status becomes 100.
                    if (DRC2[k]["real_val"] is DBNull)
                    {
                        if (Task.sendFullDataOnly)
                        {
                            WWErrors.ToConsole(1, Task.IDTransport, CommonResource.logDataNullFider, LastIdFiders, LastDr, k);
                        }

                        rcc[i] = 100;
                    }
                    else
                    {
                        ToSum[i] = double.Parse(DRC2[k]["real_val"].ToString());
                        // Each component is rounded with its own tail before the signed sum, so
                        // the group equals the sum of already rounded feeders. Example with one
                        // decimal and zero tails: components 1.26 (znak 1) and 0.24 (znak -1) give
                        // 1.3 - 0.2 = 1.1, whereas rounding the difference 1.02 would give 1.0.
                        RoundProcessing(Task.roundtype, Task.roundplace, ref StepTail1, ref ToSum[i]);

                        if (int.Parse(DRC2[k]["wrongdata"].ToString()) > 0)
                        {
                            rcc[i] = 100;
                        }
                        else
                        {
                            rcc[i] = ConvertToEnergoRink(byte.Parse(DRC2[k]["rcode"].ToString()), true);
                        }
                    }

                    if (int.Parse(DRC2[k]["h25"].ToString()) == 1)
                    {
                        // The extra-hour value is copied to slot 24. The normal row for that hour
                        // comes next and overwrites slot i.
                        ToSum[24] = ToSum[i];
                        rcc[24] = rcc[i];
                        i--;
                    }

                    k++;
                    i++;

                    // After the last row the final component is flushed the same way. With no rows
                    // at all, the group keeps the holder's initial values.
                    if (k >= DRC2.Count)
                    {
                        for (int j = 0; j < ChannelCount; j++)
                        {
                            FiderInfo.val[j] += ToSum[j] * znak;
                            ToSum[j] = 0;
                            FiderInfo.rcs[j] = Math.Max(rcc[j], FiderInfo.rcs[j]);
                            rcc[j] = 0;
                        }
                    }

                }

                // On the spring clock change, hour slot 3 is marked 100 for the group.
                if (DayLightSavingTime.GetDayLightSavingTime(date, Config.Instance.IsUseDaylightSavingTime) == EDayLightSavingType.WinterToSummer)
                {
                    FiderInfo.rcs[3] = 100;
                }

                // The bypass feeder's own hourly sum, in its direction, can zero the group's
                // hours.
                if (BypassFiderId != 0)
                {
                    string sqlTxt2 = "select b.idfiders, coalesce (sum(" + dataFieldReg + "), 0) as val, "
                                                    + "count(" + dataFieldReg + ") as recnumb, a.dr, "
                                                    + StrBase30Minuts + " as ind, "
                                                    + " sum(case when a.real_val2 = 0 then 1 else 0 end) as ZeroData"
                                                    + " from "
                                                    + "t_fiders b left join d_gr30 a on "
                                                    + " a.dt >= " + date_str
                                                    + " and a.dt < " + date_str_next
                                                    + " and a.idfiders = b.idfiders "
                                                    + " where b.idfiders = " + BypassFiderId
                                                    + " and a.dr = " + BypassDr
                                                    + " group by b.idfiders, a.dr, " + StrBase30Minuts + " order by ind";

                    dmExecQry(dbSet, "BPFData", sqlTxt2);
                    var DT3 = dbSet.Tables["BPFData"];
                    var DRC3 = DT3.Rows;

                    foreach (DataRow dr in DRC3)
                    {
                        var bind = int.Parse(dr["ind"].ToString());
                        var bval = double.Parse(dr["val"].ToString());
                        // A positive bypass id zeroes group hours where the bypass sum is 0; a
                        // negative id zeroes hours where it is negative. Hours with no bypass rows
                        // keep their value.
                        if (BypassFiderId > 0 && bval == 0)
                        {
                            FiderInfo.val[bind - 1] = 0;
                        }
                        if (BypassFiderId < 0 && bval < 0)
                        {
                            FiderInfo.val[bind - 1] = 0;
                        }
                    }
                }

                // Totals are computed only after the bypass step, so they include the zeroed
                // hours.
                FiderInfo.SummCalculation();

                //добавление данных целостности
                DataConsistencyCheckGr(ref FiderInfo.DataIntegrity, Task.sendFullDataOnly, date, int.Parse(tGrpId), Task.IDSession, Task.IDTransport);

                ResultList.Add(FiderInfo);
                // A new holder for each group keeps results already in ResultList from being
                // changed.
                FiderInfo = new fiders_GR_UPPD_info(ChannelCount);
            }

            #endregion
        }

        /// <summary>
        /// Погасовка квитанций
        /// </summary>
        /// <param name="rcs"></param>
        /// <returns></returns>
        static byte ConvertToEnergoRink(byte inRCS, bool IsFider)
        {
            // Returns 100 for any inRCS and IsFider, so every status set through this method in
            // the loops above is 100.
            return 100;
        }

        #endregion

        #region Механизмы управления записями о маршрутах

        /// <summary>
        /// Возвращает список ID всех доступных макетов
        /// </summary>
        /// <returns>Список ID всех доступных макетов.</returns>
        public ArrayList getMaketsID()
        {
            ArrayList list = new ArrayList();

            // строка запроса для СУБД
            const string ms_MaketName = "SELECT idmaket FROM ms_Maket";


            dmExecQry(dbSet, "ms_MaketID", ms_MaketName);

            DataTable DT = dbSet.Tables["ms_MaketID"];
            DataRowCollection DRC = DT.Rows;


            if (DRC.Count != 0)
            {
                //проходим по всей выдаче
                foreach (DataRow tmpDataRow in DRC)
                {
                    // The value is unboxed with a cast to int, so idmaket must come back as a
                    // 32-bit integer or the cast throws.
                    list.Add((int)tmpDataRow.ItemArray[0]);
                }
                return list;
            }
            // No makets gives null, not an empty list.
            return null;
        }

        /// <summary>
        /// Возвращает список названий всех доступных макетов
        /// </summary>
        /// <returns>Список названий всех доступных макетов.</returns>
        public ArrayList getMaketsName()
        {
            ArrayList list = new ArrayList();
            // строка запроса для СУБД
            const string ms_MaketName = "SELECT maketname FROM ms_Maket";


            dmExecQry(dbSet, "ms_MaketName", ms_MaketName);

            DataTable DT = dbSet.Tables["ms_MaketName"];
            DataRowCollection DRC = DT.Rows;


            if (DRC.Count != 0)
            {
                //проходим по всей выдаче
                foreach (DataRow tmpDataRow in DRC)
                {
                    // Names are added as the objects returned, without conversion.
                    list.Add(tmpDataRow.ItemArray[0]);
                }
                return list;
            }
            // No makets gives null, not an empty list.
            return null;
        }

        /// <summary>
        /// Возвращает список всех заданий принадлежащих выбранному макету.
        /// </summary>
        /// <param name="inMaketID">ID макета.</param>
        /// <returns>Список всех заданий принадлежащих выбранному макету.</returns>
        public ArrayList getTasksByMakets(int inMaketID)
        {
            // The criterion is a SQL condition on the tsk alias. DateTime.MinValue and transport 0
            // are passed as the report time and transport.
            return getTasksBy(String.Format("tsk.idmaket = {0}", inMaketID), DateTime.MinValue, 0);
        }

        /// <summary>
        /// Возвращает список всех заданий принадлежащих выбранному маршруту.
        /// </summary>
        /// <param name="inTransportID">ID маршрута.</param>
        /// <returns>Список всех заданий принадлежащих выбранному маршруту.</returns>
        public ArrayList getTasksByTransport(int inTransportID, DateTime inReportTime)
        {
            // Defaults the manual step to NONE.
            return getTasksByTransport(inTransportID, inReportTime, UPPDManualStep.NONE);
        }

        /// <summary>
        /// Возвращает список всех заданий принадлежащих выбранному маршруту.
        /// </summary>
        /// <param name="inTransportID">ID маршрута.</param>
        /// <returns>Список всех заданий принадлежащих выбранному маршруту.</returns>
        public ArrayList getTasksByTransport(int inTransportID, DateTime inReportTime, UPPDManualStep inUPPDManualStep)
        {
            // Defaults the end date to DateTime.MinValue.
            return getTasksByTransport(inTransportID, inReportTime, DateTime.MinValue, inUPPDManualStep);
        }

        /// <summary>
        /// Возвращает список всех заданий принадлежащих выбранному маршруту.
        /// </summary>
        /// <param name="inTransportID">ID маршрута.</param>
        /// <returns>Список всех заданий принадлежащих выбранному маршруту.</returns>
        public ArrayList getTasksByTransport(int inTransportID, DateTime inReportTime, DateTime inEndDate, UPPDManualStep inUPPDManualStep)
        {
            // возвращаем результат выборки всех заданий принадлежащих выбранному маршруту.
            return getTasksBy(String.Format("tsk.idtransport = {0}", inTransportID), inReportTime, inEndDate, inUPPDManualStep, inTransportID);
        }

        /// <summary>
        /// Возвращает информацию по заданию по ID.
        /// </summary>
        ///<param name="inTaskID">ID задачи.</param>
        ///<returns>Информация по заданию по ID.</returns>
        public MailTaskRecord getTasksByID(int inTaskID, DateTime inReportTime)
        {
            // Defaults the manual step to NONE.
            return getTasksByID(inTaskID, inReportTime, UPPDManualStep.NONE);
        }
        /// <summary>
        /// Возвращает информацию по заданию по ID.
        /// </summary>
        ///<param name="inTaskID">ID задачи.</param>
        ///<returns>Информация по заданию по ID.</returns>
        public MailTaskRecord getTasksByID(int inTaskID, DateTime inReportTime, UPPDManualStep inUPPDManualStep)
        {
            // The transport is first looked up from the task id, then passed along with the
            // criterion.
            ArrayList tmpArrayList = getTasksBy(String.Format("tsk.idtask = {0}", inTaskID),
                                                                                            inReportTime,
                                                                                            inUPPDManualStep,
                                                                                            getTransportByTaskId(inTaskID));
            //return the result.
            if (tmpArrayList != null)
            {
                // Only the first matching record is used.
                return (MailTaskRecord)tmpArrayList[0];
            }
            
            // No match yields a new, empty MailTaskRecord rather than null.
            return new MailTaskRecord();
        }

        /// <summary>
        /// Возвращает список всех заданий, выбранных по заданному критерию.
        /// </summary>
        /// <param name="inCriterion">Критерий выбора.</param>
        /// <returns>Список всех заданий, выбранных по заданному критерию.</returns>
        public ArrayList getTasksBy(string inCriterion, DateTime inReportTime, int inTransport)
        {
            // Uses DateTime.MinValue as the end date and NONE as the manual step.
            return getTasksBy(inCriterion, inReportTime, DateTime.MinValue, UPPDManualStep.NONE, inTransport);
        }

        #endregion
   
    }
}
