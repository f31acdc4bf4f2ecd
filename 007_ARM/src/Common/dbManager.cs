/*
 * Builds one day of interval meter data for a data-transfer task as a list of FiderGrInfo records.
 * Each record holds one feeder and one direction, or one feeder group. For each feeder of the
 * task, a single formatted SQL query returns rows ordered by direction and interval index. A
 * shared row cursor walks these rows in one pass, filling each direction's value array with
 * scaled, rounded values and a running sum. Group totals are added afterwards, either from
 * InvertedGrpCalculation or from per-group queries. Rounding tails carry over between successive
 * RoundProcessing calls through the shared curTails variable, and are reset per direction and per
 * group.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using ComponentFactory.Krypton.Toolkit;
using System.Windows.Forms;

using Oracle.DataAccess.Client;
using Npgsql;

using ARM.Properties;

namespace Common
{
    // Класс-обработчик запросов к ORACLE-серверу
    partial class dbManager
    {
        #region Вспомогательные методы

        /// <summary>
        /// Возвращает массив фидеров c данными по групповым и суточным измерениям, отвечающим заданным параметрам задания на фоновый сбор данных. 
        /// </summary>
        /// <param name="task">Задание на передачу данных.</param>
        /// <param name="date">Дата.</param>
        /// <param name="h25">Использовать H25.</param>
        /// <param name="showEmptyDailyData">Выводить пустые сутки.</param>
        /// <param name="integration">Интегрирование, мин.</param>
        /// <param name="isForecast">Значения - это величины из прогноза.</param>
        /// <param name="dataKoef">Корректирующий коэффициент.</param>
        /// <param name="addParams">Доп. параметры.</param> 
        /// <returns></returns>
        public List<FiderGrInfo> GetFiderDataGR(MailTaskRecord task, DateTime date, bool h25, bool showEmptyDailyData, int integration, int dataKoef = 1, bool isForecast = false, List<String> addParams = null)
        {
            // A missing list of additional parameters becomes an empty one, so GetAddFiderParams
            // further down always receives a list.
            if (addParams == null) addParams = new List<String>();

            // A task id of 0 skips all feeder and group processing, and the method then returns
            // null instead of a list.
            var taskId = task.TaskId;
            var result = new List<FiderGrInfo>();
            // Running rounding remainder, passed by ref into every RoundProcessing call of the
            // current direction or group. Its starting value comes from the tails calculation when
            // a tailed rounding type is used.
            var curTails = 0.0;

            // Column expression for the measured value, prefixed with the "gr." alias of d_gr30.
            // It is inserted into the SQL template as argument {5}.
            var dCol = GetDataField(task.UseLoss, task.LossOnly, task.UseKoef, "gr.", false, isForecast);
            var ind = string.Empty;
            var firstInd = 0;
            // Picks the SQL index expression and the first extra slot used for h25 values. For 60
            // minutes, half-hour indices are folded into hours: ind 3 gives trunc(2/2+1)=2 and ind
            // 4 gives trunc(3/2+1)=2. GROUP BY then sums the two halves into one hour. Any
            // integration other than 15, 30 or 60 is logged and aborts with an exception.
            switch (integration)
            {
                case 30:
                    ind = "ind";
                    firstInd = 48;
                    break;
                case 60:
                    // SQL Server gets round with a third argument, which truncates; other
                    // databases use trunc. Both produce the same hour number.
                    ind = ARM.Config.Instance.DB_TYPE == "MS" ? "round(((ind - 1) / 2) + 1, 0, 1)" : "trunc(((ind - 1) / 2) + 1)";
                    firstInd = 24;
                    break;
                case 15:
                    ind = "ind";
                    firstInd = 96;
                    break;
                default:
                    WWErrors.ToConsole(1, task.TransportId, CommonResource.logProcFiderData, integration.ToString(), "");
                    throw new Exception(CommonResource.logProcFiderDataAbort);
            }

            // For auto-compensation with a feeder list not taken from the RP, compensation rows
            // for this task's archives of the day that have no destination yet are bound to the
            // current session id.
            if (!task.IsFiderListFromRP && task.AutoCompensation)
            {
                string SQLFinal =
                    "\r\nselect comp.* from ms_compensation comp, ms_archive arch" +
                    " \r\nwhere comp.src_idarc_ref = arch.idarc and arch.idtask = {0} and arch.dtdata >= {1} and arch.dtdata < {2} and comp.dst_idarc_ref is null\r\n";

                // The day is the half-open range from date (inclusive) to date plus one day
                // (exclusive). This matches the bounds used by the measurement query below.
                DataTable dt = dm.ExecQryNE(SQLFinal, taskId, ARM.MainVar.DateToDateFormat(date), ARM.MainVar.DateToDateFormat(date.AddDays(1)));

                int idarc = task.IdSession;
                DataRow[] foundRows = dt.Select();
                string update = "";

                // Builds one update statement per found row and joins them with semicolons. The
                // batch is then sent as a single command.
                for (var r = 0; r < foundRows.Length; r++)
                {
                    Console.WriteLine(foundRows[r][0]);
                    // Converts column 4 of each row to double and does not keep the result.
                    double.Parse(foundRows[r][4].ToString());
                    update +=
                        string.Format(
                            "update ms_compensation set dst_idarc_ref = {0} where src_idarc_ref = {1} and"
                            + " fidersid = {2} and directionid = {3}; ", idarc, foundRows[r][0], foundRows[r]["fidersid"], foundRows[r]["directionid"]);
                }

                // With no matching rows, nothing is sent to the database.
                if (update != "")
                    dm.ExecCommand(update);
            }

            // Two-stage formatting: {0}..{11} are filled here, while the doubled braces survive as
            // {0}, {1} and {2} for ExecQryNE (feeder id and day bounds). Directions are filtered
            // as Drs1_4 shifted by SourceType and shifted back by "dr - SourceType", so rows come
            // out with base direction numbers. ORDER BY dr, ind is required by the sequential row
            // walk below.
            string SQL = string.Format(
                        "\r\nSELECT namefider, max(serial), {0} as ind, dr - {1} as dr, sum(real_val) as real_val, zn1, zn2, zn3, zn4" +
                        "{2}, max(rcode) as rcode\r\nFROM\r\n(\r\nSELECT fid.namefider, schet.serial, gr.ind, gr.dr, " +
                        "cast({3}({4}{5}{6}{7}, {8}) as float) as real_val," +
                        "\r\n    auto.zn1{6} as zn1, auto.zn2{6} as zn2, auto.zn3{6} as zn3, auto.zn4{6} as zn4, h25, gr.rcode" +
                        "\r\nFROM t_fiders fid, t_schet schet, d_gr30 gr" +
                        "\r\nLEFT JOIN d_autoread auto ON auto.idfiders = gr.idfiders AND auto.dt = {{2}} AND auto.dr = gr.dr" +
                        "\r\nWHERE gr.idfiders = {{0}} AND gr.dt >= {{1}} AND gr.dt < {{2}} AND fid.idfiders = gr.idfiders AND" +
                        " schet.idschet = {9}fgetidschet(gr.idfiders, gr.dt)" +
                        "\r\n    AND schet.idfiders = gr.idfiders AND gr.rcode not in ({10}) AND gr.dr in ({11})" +
                        "\r\n) a" +
                        "\r\nGROUP BY dr, namefider, {0}, zn1, zn2, zn3, zn4{2}" +
                        "\r\nORDER BY dr, ind",
                        ind,
                        task.SourceType,
                        h25 ? ", h25" : string.Empty,
                        StartRounding(task.RoundingType),
                        ARM.Config.Instance.DB_TYPE == "MS" ? "" : "cast(",
                        dCol,
                        task.EnergyUnit == EnergyUnits.MWt ? " / 1000" : string.Empty,
                        ARM.Config.Instance.DB_TYPE == "MS" ? string.Empty : " as numeric)",
                        FinishRounding(task.RoundingType, task.RoundingPlace),
                        ARM.MainVar.FuncPrefix,
                        NotAcceptableRcodeList,
                        string.Join(", ", Drs1_4.Select(d => (d + task.SourceType).ToString())));

            // Если идентификатор задания на передачу имеется, то построим отчёт по пунктам
            if (taskId != 0)
            {
                // Per-feeder metadata (masks, names, serials, grouping keys, direction list) for
                // the task on this date.
                var fidersInfo = GetFidersInfoByTask(taskId, date, task.IsFiderListFromRP);

                foreach (var fpart in fidersInfo)
                {
                    // The measurement query runs once per feeder. All directions of that feeder
                    // are then read from this single row list.
                    var fInfo = fpart;

                    // Получим из БД часовые измерения для заведённых для сбора данных трансп. путей
                    // с указанием имени фидера, серийного номера, часа, направления (тарифа), значения, тригов, r, rcode
                    var measurementRows = dm.ExecQryNE(SQL, fInfo.FiderId, ARM.MainVar.DateToDateFormat(date), ARM.MainVar.DateToDateFormat(date.AddDays(1)))
                        .Rows.Cast<DataRow>().ToList();

                    // tmpIndRow is the shared cursor into measurementRows; each direction starts
                    // reading where the previous one stopped.
                    var tmpIndRow = 0;
                    var tmpIndGr = -1;
                    int i;
                    // Для вычисляемых фидеров выберем имеющиеся в БД направления,
                    // для остальных - все тарифы, вырб. и потр. энергии, опред. в Drs1_4, - значения с возможными 0
                    var drs = fInfo.FiderType == ARM.MainVar.FiderAccTypes.Calculated ? fInfo.Drs : Drs1_4.ToList();
                    foreach (var dri in drs)
                    {
                        // The feeder's own direction and quadrant masks take priority if any of
                        // their parts is non-zero; otherwise the task-wide masks are used. These
                        // masks only affect the final decision to add the record.
                        var fDirectionMask = new[] { fInfo.DrMask.DrAPlus, fInfo.DrMask.DrAMinus, fInfo.DrMask.DrRPlus, fInfo.DrMask.DrRMinus }.Any(d => d != 0) ? fInfo.DrMask : task.DrMask;
                        var fQuadrantMask = new[] { fInfo.Quadrant.ROne, fInfo.Quadrant.RTwo, fInfo.Quadrant.RThree, fInfo.Quadrant.RFour }.Any(d => d != 0) ? fInfo.Quadrant : task.QuadrantMask;

                        // Each direction starts its rounding tail from zero. For tailed rounding
                        // types, FiderTailsCalculation overwrites this value.
                        curTails = 0.0;

                        // Non-tailed rounding types always proceed. For tailed types the direction
                        // is processed only if the tails calculation succeeds; otherwise its rows
                        // are skipped so the cursor stays aligned.
                        if (!new[] { ERoundType.TAILED_TRUNC, ERoundType.TAILED_MATH, ERoundType.TAILED_MATH_TRANSIT, ERoundType.INVERTED_TMT }.Contains(task.RoundingType) 
                            || FiderTailsCalculation(task, fInfo.FiderId, dri, date, out curTails))
                        {
                            // Fifteen-minute integration gets the larger array, because each
                            // half-hour row fills two adjacent slots.
                            var fiderInfo = integration != 15 ? new FiderGrInfo(0, 50) : new FiderGrInfo(0, 100); 

                            // Добавим информацию и id фидера, направление (тариф)и дату
                            if (fInfo.DonDr > 0 && fInfo.DonDr != dri) fiderInfo.DonDr = false;

                            fiderInfo.CodeInMaket = fInfo.CodeInMaket;
                            fiderInfo.FiderId = fInfo.FiderId;
                            fiderInfo.Dr = dri;
                            fiderInfo.SumVal = 0;
                            fiderInfo.Object = task.ObjectId;
                            fiderInfo.FiderName = fInfo.FiderName;
                            fiderInfo.SerialNumber = fInfo.Serial;
                            fiderInfo.SerialBilNumber = fInfo.SerialBil;
                            fiderInfo.EICCode = fInfo.EICcode;
                            fiderInfo.MeterTypeName = fInfo.MeterTypeName;
                            fiderInfo.FiderType = fInfo.FiderType;
                            fiderInfo.FiderTypeCalc = fInfo.FiderTypeCalc;
                            fiderInfo.SortNum = fInfo.sortNum;
                            fiderInfo.UseSufix = fInfo.UseSufix;
                            fiderInfo.Koef = fInfo.Koef;

                            // First slot for rows flagged h25. For 15 minutes it is halved,
                            // because slot indices here are half-hour positions that are later
                            // doubled: firstInd 96 gives 48, which fills slots 96 and 97.
                            var h25Ind = integration == 15 ? firstInd / 2 : firstInd;
                            var ktt = 0;
                            // Запомним номер текущей записи в результирующей выборке, чтобы можно было вернуться к началу
                            i = tmpIndRow;

                            // Пройдёмся по текущей выборке, пока она не кончится или пока не изменится
                            // напавление (считано очередное направление (тариф)).
                            while (i < measurementRows.Count && dri == Convert.ToInt32(measurementRows[i]["dr"]))
                            {
                                // Rows of the current direction are consumed until the dr value
                                // changes or the list ends.
                                var filtered = measurementRows[i];

                                // The zn fields are overwritten by each row that has a value, so
                                // the last non-null value of the direction is kept. Null values
                                // leave the previous one in place.
                                if (filtered["zn1"] is System.DBNull)
                                {
                                }
                                else
                                {
                                    fiderInfo.Zn1 = Double.Parse(filtered["zn1"].ToString());
                                }

                                if (filtered["zn2"] is System.DBNull)
                                {
                                }
                                else
                                {
                                    fiderInfo.Zn2 = Double.Parse(filtered["zn2"].ToString());
                                }

                                if (filtered["zn3"] is System.DBNull)
                                {
                                }
                                else
                                {
                                    fiderInfo.Zn3 = Double.Parse(filtered["zn3"].ToString());
                                }

                                if (filtered["zn4"] is System.DBNull)
                                {
                                }
                                else
                                {
                                    fiderInfo.Zn4 = Double.Parse(filtered["zn4"].ToString());
                                }

                                // Определение позиции данных по индексу тек. значения.
                                // Может требоваться для определения позиции h25
                                if (!task.H25AtNaturalPosition || integration < 30)
                                {
                                    // Normal position is ind minus 1. A row flagged h25 is instead
                                    // placed at the next extra slot after the regular ones: with
                                    // 30 minutes, the first such row goes to 48 and the next to
                                    // 49, while slots remain.
                                    tmpIndGr = Int32.Parse(filtered["Ind"].ToString()) - 1;
                                    if (h25 && Convert.ToInt32(filtered["h25"]) == 1 && h25Ind < fiderInfo.ValLength)
                                        tmpIndGr = h25Ind++;
                                }
                                else
                                {
                                    // Natural h25 position: once the index passes the fourth hour
                                    // (240/integration, i.e. 8 for 30 minutes and 4 for 60), or
                                    // the row is flagged h25, the slot moves one hour later. For
                                    // 30 minutes, ind 9 lands in slot 8+2=10, which leaves room
                                    // for the repeated hour.
                                    if (h25 && (Int32.Parse(filtered["Ind"].ToString()) > 240 / integration ||
                                        Convert.ToInt32(filtered["h25"]) == 1)) ktt = 60 / integration;
                                    else ktt = 0;
                                    tmpIndGr = Int32.Parse(filtered["Ind"].ToString()) - 1 + ktt;
                                }

                                // Out-of-range positions and null values are skipped. The slot
                                // then keeps its defaults and counts for nothing in SumVal.
                                if (tmpIndGr >= 0 && tmpIndGr < (integration == 15 ? fiderInfo.ValLength / 2 : fiderInfo.ValLength) &&
                                    !(filtered["real_val"] is System.DBNull))
                                {
                                    if (integration == 15)
                                    {
                                        var filsum = Convert.ToDouble(filtered["real_val"]);
                                        // With 15-minute integration each row's value is split
                                        // evenly across two adjacent slots, so 10 goes into slots
                                        // 2k and 2k+1 as 5 each. SumVal gets the sum of the two
                                        // scaled and rounded slots.
                                        fiderInfo.Val[tmpIndGr * 2].Val = fiderInfo.Val[tmpIndGr * 2 + 1].Val =
                                            filsum / 2.0 * dataKoef;
                                        
                                        // RealVal keeps the unscaled half. Val holds the value
                                        // after dataKoef and rounding.
                                        fiderInfo.Val[tmpIndGr * 2].RealVal = fiderInfo.Val[tmpIndGr * 2 + 1].RealVal =
                                            filsum / 2.0;

                                        // Both halves are rounded in order through the same
                                        // curTails, so the remainder from the first slot carries
                                        // into the second.
                                        RoundProcessing(task.RoundingType, task.RoundingPlace, ref curTails,
                                            ref fiderInfo.Val[tmpIndGr * 2].Val);
                                        RoundProcessing(task.RoundingType, task.RoundingPlace, ref curTails,
                                            ref fiderInfo.Val[tmpIndGr * 2 + 1].Val);

                                        fiderInfo.SumVal += fiderInfo.Val[tmpIndGr * 2].Val + fiderInfo.Val[tmpIndGr * 2 + 1].Val;
                                       
                                        fiderInfo.Val[tmpIndGr * 2].DataPresent = fiderInfo.Val[tmpIndGr * 2 + 1].DataPresent = true;
                                        fiderInfo.Val[tmpIndGr * 2].RCode = fiderInfo.Val[tmpIndGr * 2 + 1].RCode =
                                            Convert.ToInt32(filtered["rcode"]);
                                    }
                                    else
                                    {
                                        // Without 15-minute splitting, the whole row value fills
                                        // one slot. RealVal is captured before dataKoef scaling
                                        // and rounding.
                                        fiderInfo.Val[tmpIndGr].Val = Convert.ToDouble(filtered["real_val"]);
                                        fiderInfo.Val[tmpIndGr].RealVal = fiderInfo.Val[tmpIndGr].Val;
                                        if (dataKoef != 1) fiderInfo.Val[tmpIndGr].Val = fiderInfo.Val[tmpIndGr].Val * dataKoef;
                                        // Rounding happens after scaling, so SumVal adds up
                                        // exactly the rounded values that are stored.
                                        RoundProcessing(task.RoundingType, task.RoundingPlace, ref curTails, ref fiderInfo.Val[tmpIndGr].Val);
                                        fiderInfo.SumVal += fiderInfo.Val[tmpIndGr].Val;
                                        
                                        fiderInfo.Val[tmpIndGr].DataPresent = true;
                                        fiderInfo.Val[tmpIndGr].RCode = Convert.ToInt32(filtered["rcode"]);
                                    }
                                }
                                i++;
                            }
                            // Saves the cursor so the next direction continues after the rows
                            // consumed here.
                            tmpIndRow = i;

                            // Проверим корректность входных данных
                            if (IsDrQdUsed(fInfo.FiderId, date, task.DrMask, task.QuadrantMask, fiderInfo.Dr, 0))
                            {
                                // Accelerated mode skips the database consistency check and
                                // reports the direction as fully present (DataOk, 100 percent).
                                if (task.TryToAccelerate)
                                {
                                    fiderInfo.DataIntegrity = new SMaketProcessingResult
                                    {
                                        ReturnCode = eMaketReturnCode.DataOk,
                                        DataPercentage = 100.0
                                    };
                                }
                                else
                                    DataConsistencyCheckFider(ref fiderInfo.DataIntegrity, task.SendFullDataOnly, date, fInfo.FiderId,
                                        fiderInfo.CodeInMaket, fiderInfo.Dr, task.IdSession, integration,
                                        task.TransportId, fInfo.FiderType == ARM.MainVar.FiderAccTypes.Calculated, isForecast, task.SourceType);
                            }

                            // Copies the feeder's grouping keys and adds Dr, body, date hash and
                            // EIC hash. The feeder grouping must not already contain these keys,
                            // because the initializer uses Add, which throws on a duplicate.
                            fiderInfo.Grouping = new Dictionary<string, int>(fInfo.Grouping) { { "Dr", dri }, { "body", 0 }, { "Dt", date.GetHashCode() }, { "EIC", fiderInfo.EICCode.GetHashCode() } };
                            // EnergyType is only added for the base directions 1 to 4.
                            if (dri >= 1 && dri <= 4)
                                fiderInfo.Grouping.Add("EnergyType", (int)TemplateParser.GetEnergyType(dri));

                            // Направления приёма и отдачи
                            int drIn, drOut;
                            // A missing NEK_IN or NEK_OUT key leaves 0. NEK_Dr becomes 1 for the
                            // incoming direction, 2 for the outgoing one and 0 for any other.
                            fInfo.Grouping.TryGetValue("NEK_IN", out drIn);
                            fInfo.Grouping.TryGetValue("NEK_OUT", out drOut);
                            fiderInfo.Grouping.Add("NEK_Dr", drIn == dri ? 1 : drOut == dri ? 2 : 0);

                            // Extra parameters are looked up using the feeder's grouping keys and
                            // the new record's grouping values, minus those in NotGetGroupings.
                            // POSTACH, CompanyInfo and OSR default to 0 when absent.
                            fiderInfo.AddParams = GetAddFiderParams(fInfo.Grouping.Keys, addParams, fiderInfo.Grouping.Where(g => !NotGetGroupings.Contains(g.Key)).Select(g => g.Value), date, fInfo.Grouping.TryGetValue("POSTACH", out var pt) ? pt : 0, fInfo.Grouping.TryGetValue("CompanyInfo", out var cmp) ? cmp : 0, fInfo.Grouping.TryGetValue("OSR", out var osr) ? osr : 0);

                            // При переходе на летнее время пропущенный час помечается как не имеющий данных.
                            if (ARM.UI.DayLightSavingTime.GetDayLightSavingTime(date, ARM.Config.Instance.IsUseDaylightSavingTime) == ARM.UI.EDayLightSavingType.WinterToSummer)
                                switch (integration)
                                {
                                    // On the switch to summer time, the same clock hour is marked
                                    // as missing in every resolution: four 15-minute slots 12–15,
                                    // two 30-minute slots 6–7, or 60-minute slot 3.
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
                                        // Unreachable for valid input, because the integration was
                                        // already checked at the start; kept as the same abort
                                        // path.
                                        WWErrors.ToConsole(1, task.TransportId, CommonResource.logProcFiderData + "(1)", integration.ToString(), "");
                                        throw new Exception(CommonResource.logProcFiderDataAbort);
                                }

                            // Занесём в выборку данных только те фидеры, направления которых правильные.
                            // Для вычисляемых фидеров выборки содержали перечень реально используемых направлений, поэтому все они сразу занесены в выборку.
                            if (fInfo.FiderType == ARM.MainVar.FiderAccTypes.Calculated ||
                                IsDrQdUsed(fInfo.FiderId, date, fDirectionMask, fQuadrantMask, fiderInfo.Dr, fInfo.drMeter) &&
                                MaskDirection(fDirectionMask, ref fiderInfo.Dr))
                                result.Add(fiderInfo);
                        }
                        else
                            while (tmpIndRow < measurementRows.Count && dri == Convert.ToInt32(measurementRows[tmpIndRow]["dr"]))
                                tmpIndRow++;
                    }
                }

                // Group ids of the task, used by both group branches below.
                int[] fidersGroups = GetFidersGroupsByTask(taskId, false);

                // With INVERTED_TMT, group records come from InvertedGrpCalculation and the method
                // returns right after them, so the per-group query loop below is not used for this
                // rounding type.
                if (task.RoundingType == ERoundType.INVERTED_TMT)
                {
                    var asmas = new ArrayList();
                    InvertedGrpCalculation(task, date, 25, ref asmas, true);
                    foreach (FiderGrUPPDInfo aasma in asmas)
                    {
                        FiderGrInfo fiderInfo = new FiderGrInfo(0, 50);

                        fiderInfo.CodeInMaket = aasma.ChannelStr;
                        fiderInfo.FiderId = aasma.FidersId;

                        // Looks up the id matching this group's code in the task; it is used only
                        // for the consistency check.
                        int taskId2 = GetFiderIDFromTaskByFiderByCodeinmaket(task.TaskId, aasma.ChannelStr, false, false);

                        fiderInfo.Dr = 0;

                        fiderInfo.SumVal = aasma.SumVal;

                        for (int ivv = 0; ivv < aasma.Val.Length; ivv++)
                        {
                            // Only intervals with RCode 100 are flagged as present. Values are
                            // copied unchanged, and SumVal comes straight from the calculated
                            // record.
                            fiderInfo.Val[ivv].DataPresent = aasma.RCode[ivv] == 100;
                            fiderInfo.Val[ivv].Val = aasma.Val[ivv];
                        }

                        DataConsistencyCheckGr(ref fiderInfo.DataIntegrity, task.SendFullDataOnly, date, taskId2, task.IdSession, task.TransportId);

                        result.Add(fiderInfo);
                    }
                    // Feeders and groups are ordered by SortNum, then FiderId, then Dr.
                    return result.OrderBy(a => a.SortNum).ThenBy(b => b.FiderId).ThenBy(c => c.Dr).ToList();
                }

                foreach (var groupId in fidersGroups)
                {
                    // Each group starts with a zero tail; for tailed rounding types,
                    // GroupsTailsCalculation supplies the starting value instead.
                    curTails = 0.0;

                    if (task.RoundingType != ERoundType.TAILED_TRUNC && task.RoundingType != ERoundType.TAILED_MATH && task.RoundingType != ERoundType.TAILED_MATH_TRANSIT && task.RoundingType != ERoundType.INVERTED_TMT
                        || GroupsTailsCalculation(task, groupId, date, integration, out curTails))
                    {
                        // The group query result is loaded into the shared dbSet table d_GRg. Its
                        // rows are read fully before the next group replaces them.
                        var tempSqlSel = getGrSelect(task, true, true, ARM.MainVar.DateToDateFormat(date), ARM.MainVar.DateToDateFormat(date.AddDays(1)), groupId, integration);
                        dmExecQry(dbSet, "d_GRg", tempSqlSel);
                        DataRowCollection groupMeasurementData  = dbSet.Tables["d_GRg"].Rows;
                        
                        int currInd;
                        var fiderInfo = new FiderGrInfo(0, 50);

                        // The group record takes its display code from the task's name for that
                        // group id and always uses direction 0.
                        fiderInfo.CodeInMaket = GetFiderNameFromTask(taskId, groupId, false);
                        fiderInfo.FiderId = groupId;
                        fiderInfo.Dr = 0;
                        fiderInfo.SumVal = 0.0;
                        
                        // Extra h25 slots for groups start at firstInd and increase by one for
                        // each flagged row.
                        var tmpIndGr = firstInd;
                        foreach (DataRow row in groupMeasurementData)
                        {
                            // Определение позиции данных по индексу тек. значения.
                            // Может требоваться для определения позиции h25
                            currInd = Int32.Parse(row["Ind"].ToString()) - 1;
                            if (h25 && Int32.Parse(row["h25"].ToString()) == 1 && tmpIndGr < fiderInfo.ValLength) currInd = tmpIndGr++;

                            if (currInd >= 0 && currInd < fiderInfo.ValLength)
                            {
                                // A row with ValAcceptible 0 becomes an explicit rounded zero. Its
                                // presence flag still follows the dip column.
                                if ((Int32.Parse(row["ValAcceptible"].ToString()) == 0))
                                {
                                    fiderInfo.Val[currInd].Val = 0;
                                    RoundProcessing(task.RoundingType, task.RoundingPlace, ref curTails, ref fiderInfo.Val[currInd].Val);
                                    fiderInfo.SumVal += fiderInfo.Val[currInd].Val;
                                    
                                    // Presence requires dip equal to 100 only when the task
                                    // demands full data; otherwise every accepted row counts as
                                    // present.
                                    fiderInfo.Val[currInd].DataPresent = Double.Parse(row["dip"].ToString()) == 100.0 || !task.SendFullDataOnly; // Если задание не на полную СД, то искуственных отсутствующих ИДЗ не создаётся
                                }
                                else
                                {
                                    // A null real_val leaves the slot unset and adds nothing to
                                    // SumVal.
                                    if (!(row["real_val"] is System.DBNull))
                                    {
                                        fiderInfo.Val[currInd].Val = Double.Parse(row["real_val"].ToString());
                                        fiderInfo.Val[currInd].RealVal = fiderInfo.Val[currInd].Val;
                                        if (dataKoef != 1) fiderInfo.Val[currInd].Val = fiderInfo.Val[currInd].Val * dataKoef;
                                        // When NegativeToZero is 1, a negative value is clamped to
                                        // zero after scaling and before rounding. For example,
                                        // -0.4 becomes 0 and then adds 0 to SumVal.
                                        if (Int32.Parse(row["NegativeToZero"].ToString()) == 1 && fiderInfo.Val[currInd].Val < 0) fiderInfo.Val[currInd].Val = 0;
                                        RoundProcessing(task.RoundingType, task.RoundingPlace, ref curTails, ref fiderInfo.Val[currInd].Val);
                                        fiderInfo.SumVal += fiderInfo.Val[currInd].Val;
                                        
                                        fiderInfo.Val[currInd].DataPresent = Double.Parse(row["dip"].ToString()) == 100.0 || !task.SendFullDataOnly; // Если задание не на полную СД, то искуственных отсутствующих ИДЗ не создаётся
                                    }
                                }
                            }
                        }

                        // The consistency result is computed for the group as a whole, using the
                        // group id.
                        DataConsistencyCheckGr(ref fiderInfo.DataIntegrity, task.SendFullDataOnly, date, groupId, task.IdSession, task.TransportId);

                        result.Add(fiderInfo);
                    }
                }
                // Same final ordering as the INVERTED_TMT branch, so both paths return records in
                // a consistent order.
                return result.OrderBy(a => a.SortNum).ThenBy(b => b.FiderId).ThenBy(c => c.Dr).ToList();
            }
            // Reached only when the task id is 0.
            return null;
        }
        #endregion
    }
}
