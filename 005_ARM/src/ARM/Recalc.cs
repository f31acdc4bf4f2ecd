/*
 * Rebuilds and fills metering archives for feeders. It covers daily register readings in
 * d_autoread derived from interval profiles in d_gr or d_gr30, running readings, gap filling by
 * the feeder's configured fill method, prognosis values in pr_val, compensation of fixed days, and
 * follow-up scripts. Most worker methods return an ArrayList of SQL command strings, null, or a
 * string error text. Callers join the list with ";" between MainVar.OraBegin and MainVar.OraEnd
 * and run it as one batch. RecalcFider chains the stored Recalc procedure, tech prognosis, archive
 * recalculation, commercial prognosis and ExecuteScripts in that order.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ARM.Properties;

namespace ARM
{
    /// <summary>
    /// Stateless apart from lockObj. Each method takes the DM instance to query through, except
    /// where noted, and reads its settings from t_fidersparam, t_schetparam and t_fillparams on
    /// every call.
    /// </summary>
    public static class Recalc
    {
        /// <summary>
        /// Mirrors the integer typefill codes stored in t_fill. FillMeterData and
        /// FillMeterCommPrognosisDr map stored codes onto these values with their own switch
        /// statements, and any code a switch does not list falls back to Evenly. CurrentDay is only
        /// ever passed in explicitly as -100. NotFound marks that no active fill was found.
        /// </summary>
        public enum TypeFill
         {
             CurrentDay = -100,
             NotFound = -1,
             Evenly = 0,
             PreviousPeriod = 1,
             ControlDay = 2,
             KoefGraph = 3,
             Prognosis = 4,
             FromPoint = 5,
             EvenlyMonth = 6,
             FromWeather = 7
         }
        /// <summary>
        /// Passed to the stored Recalc procedure as its integer value. Manual also turns on local
        /// script calculation when RecalcFider calls ExecuteScripts afterwards.
        /// </summary>
        public enum RecalcFormulaMode
        {
            Automatic = 0,
            Manual = 1
        }

        /// <summary>
        /// Блокировка для обеспечения технической и расчетной целостности
        /// </summary>
        public static Object lockObj = new Object();

        /// <summary>
        /// Основной класс по формированию суточных данных (заполнение, перерасчет)
        /// </summary>
        /// <param name="idMeter"></param>
        /// <param name="idFider"></param>
        /// <param name="dr"></param>
        /// <param name="dtStart"></param>
        public static void RecalcArchiveData(DM dm, int idMeter, int idFider, int dr, DateTime dtStart, int rcode)
        {
            // Convenience overload with no logger and with modal error dialogs enabled.
            RecalcArchiveData(dm, idMeter , idFider, dr, dtStart, rcode, null, true);
        }

        /// <summary>
        /// Основной класс по формированию суточных данных (заполнение, перерасчет)
        /// </summary>
        /// <param name="idFider"></param>
        /// <param name="dr"></param>
        /// <param name="dtStart"></param>
        public static void RecalcArchiveData(DM dm, int idMeter, int idFider, int dr, DateTime dtStart, int rcode, ecLogger logger, bool showModalWithErrors)
        {
            // Runs the mode 0 calculation and executes the resulting commands. Errors are reported
            // through a dialog and/or the logger and are never rethrown.
            try
            {
                // Mode 0 means the plain zn1..zn4 columns of d_autoread computed from d_gr. The
                // result is null (nothing to do), an ArrayList of AddToData commands, or a string
                // error text.
                object res = RecalcArchiveData(dm, idMeter, idFider, dr, dtStart, rcode, 0);
                // A string result means a per-channel worker caught an exception and turned it
                // into text. No command is run in that case, even for channels that succeeded
                // before the failure.
                if (res is string)
                {
                    if (showModalWithErrors)
                    {                        
                        Err.ShowError(CommonResource.cError, CommonResource.cErrRecCalcBegin, res.ToString());
                    }
                    if (logger != null)
                    {
                        logger.ToLog(CommonResource.cErrRecCalcBegin, new Exception(res.ToString()));
                    }
                    return;
                }
                // Null comes back for reactive meters and for channels with no base reading or
                // profile. A non-empty list is sent as one OraBegin/OraEnd batch so that all days
                // and channels are written together.
                if (res != null && ((ArrayList)res).Count > 0)
                {
                    dm.ExecCommand(false, MainVar.OraBegin + string.Join(";", (string[])((ArrayList)res).ToArray(typeof(string))) + MainVar.OraEnd);
                }
            }
            catch (Exception ex)
            {
                // Reached when a query outside the per-channel worker fails, for example when
                // DateTime.Parse rejects an empty dt_start, or when the batch execution itself
                // throws.
                if (showModalWithErrors)
                {
                    Err.ShowError(CommonResource.cError, CommonResource.cErrRecCalcBegin, ex.ToString());
                }
                if (logger != null)
                {
                    logger.ToLog(CommonResource.cErrRecCalcBegin, ex);
                }
            }
        }
        ///
        public static object RecalcArchiveData(DM dm, int idMeter, int idFider, int dr, DateTime dtStart, int rcode, int mode)
        {
            // modePref is appended to zn1 only in the fallback start-date query below. Mode 1
            // looks at the zn1_tech column. Modes 0 and 2 look at zn1.
            string modePref = "";
            if (mode == 1) modePref = "_tech";
            else if (mode == 2) modePref = "";
            string qs;
            // A missing SchetMode counts as 1. Value 3 stops all work here.
            qs = "select coalesce(SchetMode, 1) from t_Schet s left join sp_TypeSchet t on s.idTypeSchet=t.idTypeSchet where s.idSchet=" + idMeter.ToString();
            // int.Parse throws when the meter row is not found and GetStringNE returns an empty
            // string. The void overload catches this.
            if (int.Parse(dm.GetStringNE(qs)) == 3)
            {
                //Расчет по реактивке, не делаем автоматически расчет по реактивке.
                return null;
            }

            qs = "select dt_start from t_schet where idSchet=" + idMeter.ToString();
            // The meter's own start date is the earliest point any recalculation may begin from.
            // It is also passed on as DTSet to bound the base-reading search.
            DateTime dtSchetStart = DateTime.Parse(dm.GetStringNE(qs));
            DateTime dtStartRecalc = dtStart;
            // if start date = MinValue => calculate start date
            if (dtStart == DateTime.MinValue)
            {
                // RECALC_DAY is the first choice for the start date.
                qs = "select val from t_fidersparam where idFiders="+idFider.ToString()+" and paramname = 'RECALC_DAY'";
                qs = dm.GetStringNE(qs);
                DateTime dtRecalcDay;
                if (qs != "")
                {
                    dtRecalcDay = DateTime.Parse(qs);
                    dtRecalcDay = dtRecalcDay.Date;//Get date only
                    // The configured day is truncated to midnight and moved back one day, so the
                    // day before it serves as the base reading. For example, a RECALC_DAY of day D
                    // at 10:30 gives a start of midnight on day D-1.
                    dtRecalcDay = dtRecalcDay.AddDays(-1);
                }
                else
                {
                    // Without RECALC_DAY, the latest day that has a reading in the chosen column
                    // becomes the start. That day's reading is the base, and only the days after
                    // it are recomputed.
                    qs = "select max(dt) from d_autoread where idFiders=" + idFider.ToString() + " and zn1" + modePref + " is not null";
                    qs = dm.GetStringNE(qs);
                    dtRecalcDay = dtSchetStart;
                    if (qs != "") { dtRecalcDay = DateTime.Parse(qs); }
                }
                dtStartRecalc = dtSchetStart;
                // The start is clamped so it never falls before the meter start. A recalc day from
                // before the meter was installed therefore starts at dt_start.
                if (dtRecalcDay > dtSchetStart)
                {
                    dtStartRecalc = dtRecalcDay;
                }
            }
            // Interval length in minutes. Mode 2 works on d_gr30 and keeps the fixed value of 30.
            int meterInterval = 30;
            if (mode != 2)
            {
                // The sp_grcom value of the meter's command group is the profile step in minutes,
                // for example 30 or 60. int.Parse throws if the meter has no group value.
                meterInterval = int.Parse(dm.GetStringNE(String.Format("select value from t_schet s left join sp_grcom g on s.idgrcom=g.idgrcom where idschet={0}", idMeter)));
            }
            // A non-zero dr recalculates that one channel. Zero walks every channel listed by
            // MeterChannel.LoadChannels for the feeder.
            if (dr != 0)
            {
                return RecalcArchiveDataDr(dm, idFider, idMeter, dr, meterInterval, dtSchetStart, dtStartRecalc, rcode, mode);
            }
            else
            {
                List<MeterChannel> chanlist = MeterChannel.LoadChannels(dm, idFider);
                ArrayList execL = new ArrayList();
                foreach (MeterChannel ch in chanlist)
                {
                    // Each channel's commands are appended to a single list. The first string
                    // error is returned at once, and the commands gathered for earlier channels
                    // are dropped.
                    object res = RecalcArchiveDataDr(dm, idFider, idMeter, ch.dr, meterInterval, dtSchetStart, dtStartRecalc, rcode, mode);
                    if (res is string)
                    {
                        return res;
                    }
                    if (res != null) { execL.AddRange(((ArrayList)res).ToArray()); }
                }
                return execL;
            }
        }

        /// <summary>
        /// Recomputes the daily readings of one channel. It finds a base reading, then walks day by
        /// day, adding each day's profile consumption times the feeder coefficient to the running
        /// totals. It emits AddToData for the total (zn1) and the tariff zones (zn2..zn4) where
        /// d_autoread has no matching stored value.
        /// </summary>
        public static object RecalcArchiveDataDr(DM dm, int idFider, int idMeter, int Dr, int meterInterval, DateTime DTSet, DateTime Dt, int rcode, int mode)
        {
            // Here modePref is the profile table suffix (d_gr or d_gr30) and zn1Suffix is the
            // d_autoread column suffix. Mode 1 reads d_gr into the _tech columns. Mode 2 reads
            // d_gr30 into the plain columns.
            string modePref = "";
            string zn1Suffix = "";
            if (mode == 1)
            {
                modePref = "";
                zn1Suffix = "_tech";
            }
            else if (mode == 2)
            {
                modePref = "30";
                zn1Suffix = "";
            }
            string qs;
            DateTime dt;

            // -1 means "no base known". A tariff whose base stays -1 is never computed in the
            // daily loop.
            double zn1SUT = -1, zn2SUT = -1, zn3SUT = -1, zn4SUT = -1;
            ArrayList execL = new ArrayList();
            try
            {
                //calculate current and previous data
                qs = "Select max(dt)from d_autoread where idFiders={0:G} and Dr={1:G} and {2}='00:00:00' and dt<={3:G} and dt>={4:G} and zn1{5} is not null";
                qs = dm.GetStringNE(qs, idFider, Dr, MainVar.DbDateToDbTimeStr("dt"), MainVar.DateToDateFormat(Dt), MainVar.DateToDateTimeFormat(DTSet), zn1Suffix);
                if (qs != "")
                {
                    // dt holds the base day. Dt later becomes the first day to compute.
                    dt = DateTime.Parse(qs);
                }
                else
                {
                    //Заполняем Vn=0 для начала
                    qs = string.Format("select Val from t_SchetParam where idSchet={0:G} and ParamName='VAL_POKAZ_START{1:G}'", idMeter, Dr);
                    qs = dm.GetStringNE(qs);
                    // "-" and an empty value both mean not configured. If only the total is set,
                    // the three tariff bases default to 0 instead of staying -1.
                    if (qs != "-" && qs != "")
                    {
                        zn1SUT = Double.Parse(qs);
                        qs = string.Format("select Val from t_SchetParam where idSchet={0:G} and ParamName='VAL_POKAZ_START{1:G}_T1'", idMeter, Dr);
                        qs = dm.GetStringNE(qs);
                        if (qs != "-" && qs != "")
                        {
                            zn2SUT = Double.Parse(qs);
                        }
                        else
                        {
                            zn2SUT = 0;
                        }
                        qs = string.Format("select Val from t_SchetParam where idSchet={0:G} and ParamName='VAL_POKAZ_START{1:G}_T2'", idMeter, Dr);
                        qs = dm.GetStringNE(qs);
                        if (qs != "-" && qs != "")
                        {
                            zn3SUT = Double.Parse(qs);
                        }
                        else
                        {
                            zn3SUT = 0;
                        }
                        qs = string.Format("select Val from t_SchetParam where idSchet={0:G} and ParamName='VAL_POKAZ_START{1:G}_T3'", idMeter, Dr);
                        qs = dm.GetStringNE(qs);
                        if (qs != "-" && qs != "")
                        {
                            zn4SUT = Double.Parse(qs);
                        }
                        else
                        {
                            zn4SUT = 0;
                        }
                        // The initial readings are taken as of the meter start date. Dt is left as
                        // passed in.
                        dt = DTSet;
                    }
                    else
                    {
                        // Without initial readings, the first midnight reading on or after Dt
                        // becomes the base, and Dt moves to it.
                        qs = "select min(dt)from d_autoread where idFiders={0} and dr={1}\r\n                                and {2}='00:00:00' and dt>={3} and zn1{4} is not null";
                        qs = dm.GetStringNE(qs, idFider, Dr, MainVar.DbDateToDbTimeStr("dt"), MainVar.DateToDateTimeFormat(Dt), zn1Suffix);
                        if (qs != "")
                        {
                            dt = DateTime.Parse(qs);
                            Dt = dt;
                        }
                        else
                        {
                            // No reading and no initial values means nothing to anchor a running
                            // total on, so the channel is skipped.
                            return null;
                        }
                    }
                }

                // Only the path that found a base date in d_autoread reaches here with zn1SUT
                // still -1. It reads all four values of that base day, and any missing one keeps
                // -1.
                if (zn1SUT == -1)
                {
                    qs = string.Format("select zn1{3} from d_autoread where idFiders={0} and dr={1} and dt={2}", idFider, Dr, MainVar.DateToDateFormat(dt), zn1Suffix);
                    qs = dm.GetStringNE(qs);
                    if (qs != "")
                    {
                        zn1SUT = Double.Parse(qs);
                    }
                    qs = string.Format("select zn2{3} from d_autoread where idFiders={0} and dr={1:G} and dt={2}", idFider, Dr, MainVar.DateToDateFormat(dt), zn1Suffix);
                    qs = dm.GetStringNE(qs);
                    if (qs != "")
                    {
                        zn2SUT = Double.Parse(qs);
                    }

                    qs = string.Format("select zn3{3} from d_autoread where idFiders={0} and dr={1} and dt={2}", idFider, Dr, MainVar.DateToDateFormat(dt), zn1Suffix);
                    qs = dm.GetStringNE(qs);
                    if (qs != "")
                    {
                        zn3SUT = Double.Parse(qs);
                    }

                    qs = string.Format("select zn4{3} from d_autoread where idFiders={0} and dr={1:G} and dt={2}", idFider, Dr, MainVar.DateToDateFormat(dt), zn1Suffix);
                    qs = dm.GetStringNE(qs);
                    if (qs != "")
                    {
                        zn4SUT = Double.Parse(qs);
                    }
                }

                DateTime drCalcDate;
                // End of the available profile. The last filled interval plus one interval length
                // gives the last moment covered. For example, a last stamp of 23:30 with a
                // 30-minute step gives 00:00 of the next day, so that next day's reading can be
                // produced.
                qs = dm.GetStringNE("select max(dt) from d_gr{2} where val is not null and Dr={0} and idFiders={1}", Dr, idFider, modePref);
                if (qs != "")
                {
                    drCalcDate = DateTime.Parse(qs);
                    drCalcDate = drCalcDate.AddMinutes(meterInterval);
                }
                else
                {
                    return null;
                }
                // The profile ends before the base day, so there is no day to compute.
                if (drCalcDate < Dt) { return null; }
                // The first day to compute is the day after the base. From here on dt is the
                // previous day and Dt is the day being computed.
                Dt = Dt.AddDays(1).Date;//calculate next current date

                // 1001 is the fallback zone id for the season lookup when the feeder has no
                // ZONE_SUT parameter.
                int heat_zone = 1001;
                qs = "select val from t_fidersparam where paramname ='ZONE_SUT' and idFiders={0}";
                // int.MinValue is treated as "parameter absent".
                int hzone = dm.GetNumberNE(qs, idFider);
                if (hzone != int.MinValue)
                {
                    heat_zone = hzone;
                }
                // Scales the zone window bounds, which are counted in 30-minute steps, to interval
                // indexes. A 15-minute meter gives m=2, so startw=3 and endw=4 select ind 5 to 8.
                // A 60-minute meter gives 0.5.
                double m = 30.0 / meterInterval;

                // Days whose stored reading has one of these rcodes are not recomputed. Their
                // stored total becomes the new running base instead.
                string rcodes = "100,102";

                // One iteration per day, up to and including the last day the profile fully
                // covers.
                while (Dt <= drCalcDate)
                {
                    // rk multiplies the profile values. It is the fGetfiderKoef value at the
                    // previous day when the meter's AUTOREAD_KOEF parameter is '1', and 1
                    // otherwise, including when the parameter is missing.
                    int rk = dm.GetNumberNE("select coalesce ((select case when val = '1' then {3}fGetfiderKoef({0},{2}) else 1 end from t_schetparam where paramname='AUTOREAD_KOEF' and idSchet={1}) , 1)", 
                        idFider, idMeter, MainVar.StrToDateTimeFormatNoZone(dt.ToString(MainVar.cDTime)), MainVar.FuncPrefix);
                    // A non-positive coefficient, including the int.MinValue that GetNumberNE
                    // yields, ends the channel with null. Commands gathered for earlier days are
                    // then not returned.
                    if (rk <=0 ) {return null;}

                    //Общий расход за сутки
                    qs = string.Format("select zn1{4} from d_autoread where idFiders={0} and dr={1} and dt={2} and rcode{4} in ({3})", idFider, Dr, MainVar.DateToDateFormat(Dt), rcodes, zn1Suffix);
                    qs = dm.GetStringNE(qs);
                    if (qs != "") 
                    {
                        zn1SUT = Double.Parse(qs);
                    }
                    else
                    {
                        // zn1E is the total stored now under any rcode, or -1 if there is none. It
                        // is used to avoid rewriting a value that would not change.
                        double zn1E = -1;
                        qs = string.Format("select zn1{3} from d_autoread where idFiders={0} and dr={1} and dt={2}", idFider, Dr, MainVar.DateToDateFormat(Dt), zn1Suffix);
                        qs = dm.GetStringNE(qs);
                        if (qs != "") { zn1E = Double.Parse(qs); }
                        // Sums the day's profile values times rk over [previous day, current day),
                        // that is from the previous midnight up to this day's midnight.
                        qs = string.Format("select sum(val*{4}) from d_gr{5} where idFiders={0} and dr={1} and dt>={2} and dt<{3}", idFider, Dr, MainVar.DateToDateFormat(dt), MainVar.DateToDateFormat(Dt), rk, modePref);
                        qs = dm.GetStringNE(qs);
                        if (qs == "")
                        {
                            // An empty sum means the day has no profile rows. The running total
                            // carries over unchanged and the day is skipped, tariffs included.
                            dt = Dt; Dt = Dt.AddDays(1); continue;
                        }
                        // Rounded to 6 places with midpoints away from zero. This keeps the later
                        // equality check with the stored value stable.
                        zn1SUT = Math.Round(zn1SUT + Double.Parse(qs), 6, MidpointRounding.AwayFromZero);
                        // A command is emitted only when the computed total differs from the
                        // stored one, or when nothing was stored (zn1E is -1).
                        if (zn1E != zn1SUT)
                        {
                            // AddToData receives feeder, timestamp, value and channel. The
                            // argument after the 8 is 0 here and 1 to 3 in the tariff branches,
                            // the only position that differs between the total and the tariffs.
                            string executeSQL = MainVar.MakeExecSQL("AddToData", idFider.ToString() + ", '" + 
                                Dt.ToString(MainVar.cDTime) + "', " + zn1SUT.ToString("F6") + ", 1, 1, " + Dr.ToString() + ", 8, 0, " + mode.ToString() + "," + rcode.ToString() + ",0");
                            execL.Add(executeSQL);
                        }
                    }

                    // The season comes from the feeder's heat zone and the previous day's month.
                    // Without a season row, no tariff value is computed for this day.
                    qs = string.Format("select s.idseason from t_seasonsmonth m join t_seasons s on m.idseason=s.idseason where idstree={0} and idmonth={1}", heat_zone, dt.Month);
                    qs = dm.GetStringNE(qs);
                    if (qs != "")
                    {
                        int ssn = int.Parse(qs);
                        //Расход по 1-му тарифу
                        qs = string.Format("select zn2{3} from d_autoread where idFiders={0} and dr={1} and dt={2}", idFider, Dr, MainVar.DateToDateFormat(Dt), zn1Suffix);
                        qs = dm.GetStringNE(qs);
                        // A stored tariff reading overrides the running value, whatever its rcode.
                        if (qs != "") { zn2SUT = Double.Parse(qs);}
                        else if (zn2SUT != -1)
                        {
                            // Zone 1 consumption sums only the intervals whose index falls inside
                            // the zone 1 windows of the season. It runs only when a tariff 1 base
                            // is known.
                            qs = string.Format("select sum(val*{5}) from d_gr{6}, t_zoneswork zw, sp_ZoneNames zn where idfiders={0} and dr={1} and dt>={2} and dt<{3} and zw.idseason={4} and zw.idzone=zn.idzone and zn.numzone=1 and ind>=(startw-1)*{7}+1 and ind<=endw*{7} group by zw.idzone", idFider, Dr, MainVar.DateToDateTimeFormat(dt), MainVar.DateToDateFormat(Dt), ssn, rk, modePref, m);
                            qs = dm.GetStringNE(qs);
                            if (qs != "")
                            {
                                // The tariff total is not rounded here. It is written whenever the
                                // windowed sum is not empty, because the branch is reached only
                                // when no value is stored.
                                zn2SUT += Double.Parse(qs);
                                string executeSQL = MainVar.MakeExecSQL("AddToData", idFider.ToString() + ", '" + 
                                    Dt.ToString(MainVar.cDTime) + "', " + zn2SUT.ToString("F6") + ", 1, 1, " + Dr.ToString() + ", 8, 1, " + mode.ToString() + "," + rcode.ToString() + ",0");
                                execL.Add(executeSQL);
                            }
                        }
                        //Расход по 2-му тарифу
                        qs = string.Format("select zn3{3} from d_autoread where idFiders={0} and dr={1} and dt={2}", idFider, Dr, MainVar.DateToDateFormat(Dt), zn1Suffix);
                        qs = dm.GetStringNE(qs);
                        if (qs != "") { zn3SUT = Double.Parse(qs); }
                        else if (zn3SUT != -1)
                        {
                            // Same as tariff 1, for the zone numbered 2.
                            qs = string.Format("select sum(val*{5}) from d_gr{6}, t_zoneswork zw, sp_ZoneNames zn where idfiders={0} and dr={1} and dt>={2} and dt<{3} and zw.idseason={4} and zw.idzone=zn.idzone and zn.numzone=2 and ind>=(startw-1)*{7}+1 and ind<=endw*{7} group by zw.idzone", idFider, Dr, MainVar.DateToDateTimeFormat(dt), MainVar.DateToDateFormat(Dt), ssn, rk, modePref, m);
                            qs = dm.GetStringNE(qs);
                            if (qs != "")
                            {
                                zn3SUT += Double.Parse(qs);
                                string executeSQL = MainVar.MakeExecSQL("AddToData", idFider.ToString() + ", '" + 
                                    Dt.ToString(MainVar.cDTime) + "', " + zn3SUT.ToString("F6") + ", 1, 1, " + Dr.ToString() + ", 8, 2, " + mode.ToString() + "," + rcode.ToString() + ",0");
                                execL.Add(executeSQL);
                            }
                        }
                        //Расход по 3-му тарифу
                        qs = string.Format("select zn4{3} from d_autoread where idFiders={0} and dr={1} and dt={2}", idFider, Dr, MainVar.DateToDateFormat(Dt), zn1Suffix);
                        qs = dm.GetStringNE(qs);
                        if (qs != "") { zn4SUT = Double.Parse(qs); }
                        else if (zn4SUT != -1)
                        {
                            // Same as tariff 1, for the zone numbered 3.
                            qs = string.Format("select sum(val*{5}) from d_gr{6}, t_zoneswork zw, sp_ZoneNames zn where idfiders={0} and dr={1} and dt>={2} and dt<{3} and zw.idseason={4} and zw.idzone=zn.idzone and zn.numzone=3 and ind>=(startw-1)*{7}+1 and ind<=endw*{7} group by zw.idzone", idFider, Dr, MainVar.DateToDateTimeFormat(dt), MainVar.DateToDateFormat(Dt), ssn, rk, modePref, m);
                            qs = dm.GetStringNE(qs);
                            if (qs != "")
                            {
                                zn4SUT += Double.Parse(qs);
                                string executeSQL = MainVar.MakeExecSQL("AddToData", idFider.ToString() + ", '" + Dt.ToString(MainVar.cDTime) + "', " + zn4SUT.ToString("F6") + ", 1, 1, " + Dr.ToString() + ", 8, 3, " + mode.ToString() + "," + rcode.ToString() + ",0");
                                execL.Add(executeSQL);
                            }
                        }
                    }

                    // The day just computed becomes the base for the next one.
                    dt = Dt;
                    Dt = Dt.AddDays(1);//calculate next date
                }
                return execL;
            }
            catch (Exception ex)
            {
                // Exceptions are returned as text prefixed with the generic recalc error, not
                // thrown. Callers test for a string result.
                return CommonResource.cErrRecCalcBegin + " : " + ex.ToString();
            }
        }

        /// <summary>
        /// Recalc only pokaz data in d_gr by channel (realtime). Used in many modules in recalc
        /// </summary>
        /// <param name="idMeter"></param>
        /// <param name="idFid"></param>
        /// <param name="dtStart"></param>
        public static void RecalcPakazGr(DM dm, int idMeter, int idFid, DateTime dtStart)
        {
            // Builds the running-reading update for d_gr in mode 0 and executes it directly when
            // it is not empty.
            string qs=RecalcPakazGr(dm,idMeter,idFid, dtStart,0);
            if (!string.IsNullOrEmpty(qs)) { dm.ExecCommand(qs); }
        }

        /// <summary>
        /// Returns the SQL that recomputes val_pokaz (running readings) from a start date, or an
        /// empty string when there is nothing to do. The statement itself comes from a stored
        /// template, not from this code.
        /// </summary>
        public static string RecalcPakazGr(DM dm, int idMeter, int idFid, DateTime dtStart, int mode)
        {
            string qs;
            qs = "select coalesce(SchetMode, 1) from t_Schet s left join sp_TypeSchet t on s.idTypeSchet=t.idTypeSchet where s.idSchet=" + idMeter.ToString();
            // Reactive-mode meters (SchetMode 3) are skipped here as well, returning "" instead of
            // null.
            if (int.Parse(dm.GetStringNE(qs)) == 3)
            {
                //Расчет по реактивке, не делаем автоматически расчет по реактивке.
                return "";
            }
            // Unlike RecalcArchiveData, a RECALC_DAY value here is used as is, without truncation
            // and without moving back a day.
            DateTime dtStartRecalc = dtStart;
            // if start date=MinValue => calculate start setting date
            if (dtStart == DateTime.MinValue)
            {
                qs = "select dt_start from t_schet where idSchet=" + idMeter.ToString();
                DateTime dtSchetStart = DateTime.Parse(dm.GetStringNE(qs));
                qs = "select val from t_fidersparam where idFiders=" + idFid.ToString() + " and paramname = 'RECALC_DAY'";
                qs = dm.GetStringNE(qs);
                DateTime dtRecalcDay;
                if (qs != "")
                {
                    dtRecalcDay = DateTime.Parse(qs);
                }
                else
                {
                    // The fallback start is the latest interval that already carries a positive
                    // running reading.
                    qs = "select max(dt) from d_gr where val_pokaz > 0 and idFiders=" + idFid.ToString();
                    string ss = dm.GetStringNE(qs);
                    // new DateTime(0) stands for "never", so the meter start date wins the
                    // comparison below.
                    if (ss == "") { dtRecalcDay = new DateTime(0); } else { dtRecalcDay = DateTime.Parse(ss); }
                }
                dtStartRecalc = dtSchetStart;
                if (dtRecalcDay > dtSchetStart)
                {
                    dtStartRecalc = dtRecalcDay;
                }
            }
            // Counts readings in the chosen column from the start date on, plus the meter's
            // VAL_POKAZ_START parameters. Zero means running readings have no anchor, so no SQL is
            // produced.
            qs = string.Format(@"select count(*) + (select count(*) from t_schetparam where idschet = {0} and paramname LIKE 'VAL_POKAZ_START%') from d_autoread where idFiders={1} and dt>={2} and {3} is not null", idMeter, idFid, MainVar.DateToDateFormat(dtStartRecalc.Date), mode==1?"zn1_tech":"zn1" );
            if (dm.GetNumberNE(qs)==0) { return ""; }
            try
            {
                // The feeder coefficient (or 1) is evaluated at the start date and substituted
                // into the template.
                int koef = dm.GetNumberNE("select coalesce ((select case when val = '1' then {3}fGetfiderKoef({0},{2}) else 1 end from t_schetparam where paramname='AUTOREAD_KOEF' and idSchet={1}) , 1)", 
                    idFid, idMeter, MainVar.StrToDateTimeFormatNoZone(dtStartRecalc.ToString(MainVar.cDTime)), MainVar.FuncPrefix);
                // sqlqry row 58 holds the template for the current database type. Its placeholders
                // are {0} start date, {1} feeder, {2} meter and {3} coefficient.
                qs = dm.GetStringNE("select sql_str from sqlqry where sql_id=58 and sql_type='"+MainVar.cDB_TYPE+"'");
                qs = string.Format(qs, dtStartRecalc.ToString(MainVar.cDT), idFid, idMeter, koef);
                // Modes are applied by plain text replacement in the finished SQL. Every "zn1"
                // becomes "zn1_tech" in mode 1, and every "d_gr" becomes "d_gr30" in mode 2.
                if (mode == 1) { qs = qs.Replace("zn1", "zn1_tech"); }
                else if (mode == 2) { qs = qs.Replace("d_gr","d_gr30"); }
                return qs;
            }
            catch (Exception ex)
            {
                // Any failure is rethrown wrapped in the graph-calculation error, with the
                // original as the inner exception.
                throw new Exception(CommonResource.cErrCalcGraph, ex);
            }
        }

        /// <summary>
        ///  Заливка данных из d_gr в d_gr30 (заполненных)
        /// </summary>
        /// <param name="idFider"></param>
        /// <param name="dtBeg"></param>
        /// <param name="dtEnd"></param>
        public static bool CopyGrToGr30(DM dm, int idFider, DateTime dtBeg, DateTime dtEnd)
        {
            // Overload that shows database errors in a dialog.
            return CopyGrToGr30(true, dm, idFider, dtBeg, dtEnd);                        
        }

        public static bool CopyGrToGr30(bool inShowError, DM dm, int idFider, DateTime dtBeg, DateTime dtEnd)
        {
            // DateTime.MinValue on either bound is passed as SQL null. fUpdate_Gr30 then receives
            // an open bound, which RecalcFider uses to copy the whole feeder.
            string dtbeg = dtBeg == DateTime.MinValue ? "null" : "'" + dtBeg.ToString(MainVar.cDTime) + "'";
            string dtend = dtEnd == DateTime.MinValue ? "null" : "'" + dtEnd.ToString(MainVar.cDTime) + "'";
            // Returns false only when ExecCommand reports failure.
            if (!dm.ExecCommand(inShowError, MainVar.MakeExecSQL("fUpdate_Gr30", idFider.ToString() + ", " + dtbeg + ", " + dtend))) { return false; }
            return true;
        }

        /// <summary>
        /// recalc all data (d_gr) and graph by fider
        /// </summary>
        /// <param name="idFider"></param>
        /// <param name="dtStart"></param>
        /// <param name="dtEnd"></param>
        public static bool RecalcFider(DM dm, int idFider, DateTime dtBeg, DateTime dtEnd, RecalcFormulaMode mode)
        {
            // Overload without a logger. Like the logger overload, it runs the feeder's scripts
            // afterwards.
            return RecalcFider(dm, idFider, dtBeg, dtEnd, mode, null);
        }

        /// <summary>
        /// recalc all data (d_gr) and graph by fider
        /// </summary>
        /// <param name="idFider"></param>
        /// <param name="dtStart"></param>
        /// <param name="dtEnd"></param>
        public static bool RecalcFider(DM dm, int idFider, DateTime dtBeg, DateTime dtEnd, RecalcFormulaMode mode, ecLogger logger)
        {
            // The scripts run even when the recalculation returned false. Manual mode enables
            // local script calculation.
            bool res = RecalcFider(dm, idFider, dtBeg, dtEnd, mode, logger, true);
            ExecuteScripts(dm, logger, idFider, (mode== RecalcFormulaMode.Manual));
            return res;
        }

        /// <summary>
        /// recalc all data (d_gr) and graph by fider
        /// </summary>
        /// <param name="idFider"></param>
        /// <param name="dtStart"></param>
        /// <param name="dtEnd"></param>
        public static string RecalcFider_NE(DM dm, int idFider, DateTime dtBeg, DateTime dtEnd, RecalcFormulaMode mode)
        {
            // Non-throwing variant without a logger.
            return RecalcFider_NE(dm, idFider, dtBeg, dtEnd, mode, null);
        }

        /// <summary>
        /// recalc all data (d_gr) and graph by fider
        /// </summary>
        /// <param name="idFider"></param>
        /// <param name="dtStart"></param>
        /// <param name="dtEnd"></param>
        public static string RecalcFider_NE(DM dm, int idFider, DateTime dtBeg, DateTime dtEnd, RecalcFormulaMode mode, ecLogger logger)
        {
            // Returns an empty string on success, "Error" when the recalculation reported failure,
            // or the exception text. Error dialogs are suppressed.
            string result;
            try
            {
                result = (RecalcFider(dm, idFider, dtBeg, dtEnd, mode, logger, false)) ? String.Empty : "Error";
                ExecuteScripts(dm, logger, idFider, (mode == RecalcFormulaMode.Manual));
            }
            catch (Exception ex)
            {
                result = ex.ToString();
            }
            return result;
        }

        /// <summary>
        /// recalc all data (d_gr) and graph by fider
        /// </summary>
        /// <param name="idFider"></param>
        /// <param name="dtStart"></param>
        /// <param name="dtEnd"></param>
        public static bool RecalcFider(DM dm, int idFider, DateTime dtBeg, DateTime dtEnd, RecalcFormulaMode mode, ecLogger logger, bool showModalWithErrors)
        {
            bool ok;
            string executeSQL;

            // A missing start means today. A missing or MaxValue end means tomorrow, so by default
            // only the current day is recalculated.
            string dtStart = dtBeg == DateTime.MinValue ? MainVar.DateTimeToStoredProc(DateTime.Today) : MainVar.DateTimeToStoredProc(dtBeg);
            string dtEnd_ = (dtEnd == DateTime.MinValue || dtEnd == DateTime.MaxValue) ? MainVar.DateTimeToStoredProc(DateTime.Today.AddDays(1)) : MainVar.DateTimeToStoredProc(dtEnd);

            // The stored Recalc procedure does the main profile recalculation. Everything after it
            // runs only if it succeeds.
            executeSQL= MainVar.MakeExecSQL("Recalc", idFider.ToString() + ", " + dtStart + ", " + dtEnd_+", "+((int)mode).ToString());
            ok = dm.ExecCommand(showModalWithErrors, executeSQL);
            if (!ok) { return false; }

            // The feeder's current meter. Without one, there is nothing for the archive and
            // prognosis steps below to work on, and the result is success.
            int idMeter = dm.GetNumberNE("select {0}fgetidschet({1}, null){2}", MainVar.FuncPrefix, idFider, MainVar.OraDual);
            if (idMeter <= 0)
            {
                return true;
            }

            // Tech prognosis runs when the feeder has an active fill of typefill 4, the value
            // TypeFill.Prognosis carries.
            if (dm.GetNumberNE(@"select count(*) from t_Fillfider ff join t_fill f on ff.idfill=f.idfill where isactive=1 and typefill=4 and idFiders={0}", idFider ) > 0)
            {
                if (logger != null) { logger.ToLog(CommonResource.logCalcTechPrognosisScheme); }
                List<MeterChannel> chanlist = MeterChannel.LoadChannels(dm, idFider);
                bool dataFilled = false;
                foreach (MeterChannel ch in chanlist)
                {
                    // Each channel gets its own extrapolation. A failing channel is logged and
                    // skipped, so other channels still receive theirs.
                    object res = FillMeterTechPrognosis(dm, idFider, idMeter, ch.dr, showModalWithErrors);
                    if (res is string)
                    {
                        if (logger != null)
                        {
                            logger.ToLog(String.Format(CommonResource.logFillMeterTechPrognosis, idMeter, ch.dr));
                            logger.ToLog(res.ToString());
                        }
                        continue;
                    }
                    // A channel's commands are executed right away in their own batch, before the
                    // next channel is computed.
                    if (res != null && ((ArrayList)res).Count > 0)
                    {
                        if (logger != null) { logger.ToLog(String.Format(CommonResource.logFillMeterTechPrognosis, idMeter, ch.dr)); }
                        dm.ExecCommand(false, MainVar.OraBegin + string.Join(";", (string[])((ArrayList)res).ToArray(typeof(string))) + MainVar.OraEnd);
                        dataFilled = true;
                    }
                }
                if (dataFilled)
                {
                    if (logger != null) { logger.ToLog(CommonResource.logCopyGrToGr30); }
                    // After any tech prognosis was written, the whole feeder is copied to d_gr30,
                    // because both bounds are MinValue and so open.
                    ok = CopyGrToGr30(dm, idFider, DateTime.MinValue, DateTime.MinValue);
                }
            }

            // Recomputes daily readings for all channels from the derived start. Errors are only
            // reported, so a failure here does not change the return value.
            RecalcArchiveData(dm,idMeter, idFider, 0, DateTime.MinValue, 109, logger, showModalWithErrors);

            // Commercial prognosis runs when the feeder has an active fill whose FILL_TYPE is '1'.
            // A fill without FILL_TYPE counts as '3' and does not qualify.
            if (dm.GetNumberNE(@"select count(*) from t_Fillfider ff join t_fill f on ff.idfill=f.idfill left join t_fillparams fp on f.idfill=fp.idfill and fp.paramname='FILL_TYPE'
                                   where isactive=1 and coalesce(fp.val, '3')='1' and idFiders={0}", idFider) > 0)
            {
                object res = FillMeterCommPrognosis(dm, idFider, idMeter, showModalWithErrors);
                if (res is string)
                {
                    if (logger != null)
                    {
                        logger.ToLog(String.Format(CommonResource.logFillMeterCommPrognosis, ""));
                        logger.ToLog(res.ToString());
                    }
                    // A prognosis error returns false even though the Recalc procedure and the
                    // archive data have already been written.
                    return false;
                }
                if (res != null && ((ArrayList)res).Count > 0)
                {
                    if (logger != null) { logger.ToLog(String.Format(CommonResource.logFillMeterCommPrognosis, "")); }
                    dm.ExecCommand(false, MainVar.OraBegin + string.Join(";", (string[])((ArrayList)res).ToArray(typeof(string))) + MainVar.OraEnd);
                }
            }
 
            return true;
        }

        /// <summary>
        /// Runs the active scripts attached to the feeder's node in the configuration tree. The
        /// subtree is resolved by nodetree at depth 2 from the FIDER or CALCDATA node. Scripts run
        /// in reader order until one reports a result.
        /// </summary>
        public static void ExecuteScripts(DM dm, ecLogger logger, int fiderId, bool calcScriptEnable)
        {
            try
            {
                if (logger != null) logger.ToLog(CommonResource.logRun + " ExecuteScripts idfiders=" + fiderId.ToString(), MsgType.DEBUG);

                string sqls = String.Format(@"SELECT * FROM t_script
WHERE s_active = 1 AND s_id in (SELECT s_ref FROM t_script_nodes WHERE isactive = 1
	AND idnode in (SELECT * FROM {0}nodetree((SELECT idnode FROM t_conftree WHERE objref = {1} AND typedenom in ('FIDER', 'CALCDATA')), 2)))", MainVar.FuncPrefix, fiderId);
                IDataReader reader = dm.Select(sqls);
                if (reader != null)
                {
                    while (reader.Read())
                    {
                        int sId = int.Parse(reader["s_Id"].ToString());
                        short sType = short.Parse(reader["s_type"].ToString());
                        // Only the queued-calculation path of InternalExecScript can return true.
                        // Once a t_calc row is queued, the remaining scripts are not run in this
                        // pass.
                        if (InternalExecScript(dm, logger, fiderId, sId, sType, reader["s_text"].ToString(), calcScriptEnable)) break; // only one result
                    }
                    reader.Close();
                }
            }
            catch (Exception ex)
            {
                // Without a logger the exception propagates to the caller. With one it is only
                // logged.
                if (logger != null) logger.ToLog("Ошибка обработки скрипта!", ex); else throw;
            }
        }

        /// <summary>
        /// Runs ExecuteScripts for every slave feeder linked to the master that has an open meter
        /// (dt_end null). A slave with several open meters appears once per meter, so its scripts
        /// run once per row.
        /// </summary>
        public static void ExecuteScriptsSlaves(DM dm, ecLogger logger, int idMaster, bool calcScriptEnable)
        {
            string sqls = String.Format(@"
SELECT l.idslave, g.value, s.idschet
FROM t_fiderlink l, t_schet s, sp_grcom g
WHERE l.idslave = s.idfiders AND s.dt_end is null AND s.idgrcom = g.idgrcom AND l.idmaster = {0}
GROUP BY l.idslave, g.value, s.idschet", idMaster);
            IDataReader reader = dm.Select(sqls);
            bool canRead = reader.Read();
            if (canRead)
            {
                while (canRead)
                {
                    int idFider = int.Parse(reader["idslave"].ToString());
                    ExecuteScripts(dm, logger, idFider, calcScriptEnable);
                    canRead = reader.Read();
                }
            }
            reader.Close();
        }

        /// <summary>
        /// Runs one script over the archive timestamps added since it last ran. Depending on
        /// version and settings it either queues a server-side t_calc row or evaluates the script
        /// locally through ecCalc. It returns true only when a t_calc row was queued.
        /// </summary>
        private static bool InternalExecScript(DM dm, ecLogger logger, int fiderId, int scriptId, short sType, string script, bool calcScriptEnable)
        {
            try
            {
                // The last processed date is never more than 30 days back. See GetLastScriptDate.
                DateTime lastScriptDate = GetLastScriptDate(dm, fiderId, scriptId);

                string archiveTable  = string.Empty;
                string dtrField = string.Empty;
                string sqls;
                // Type 0 scripts are not tied to archive data. They get a single row with the
                // current time.
                if (sType == 0) sqls = String.Format("select {0} as dt{1}", MainVar.DateToDateTimeFormat(DateTime.Now), MainVar.OraDual);
                else
                {
                    // Script types 1 to 4 select the archive table to scan. Type 3 also returns
                    // the channel, because d_Autoread timestamps repeat per channel.
                    if (sType == 1) archiveTable = "d_Quality";
                    else if (sType == 2) archiveTable = "d_Gr";
                    else if (sType == 3) { archiveTable = "d_Autoread"; dtrField = ",dr"; }
                    else if (sType == 4) archiveTable = "d_jurnal";
                    // Distinct new timestamps after the last processed date, in ascending order. A
                    // type outside 0 to 4 leaves the table name empty.
                    sqls = String.Format("select dt{0} from {1} where idfiders={2} and dt>{3} group by dt{0} order by dt", dtrField, archiveTable, fiderId, MainVar.DateToDateTimeFormat(lastScriptDate));
                }
                IDataReader calcReader = dm.Select(sqls);
                if (calcReader == null) return false;

                List<string> ExecQuery = new List<string>();
                bool hasresult = false;
                // With database version 3.0.9 or later, with local calculation disabled, or with
                // the calc library not loaded, only the earliest new timestamp matters. It becomes
                // a t_calc row and the server does the calculation.
                if (MainVar.CompareVersion(MainVar.DB_VERS, "3.0.9") >= 0 || !calcScriptEnable || !ecCalc.LibLoad)
                {
                    if (calcReader.Read())
                    {
                        DateTime minCalcDate = (DateTime)calcReader["dt"];
                        ExecQuery.Add(string.Format("insert into t_calc (idfiders, dtbegin, dtend, calcmode) values ({0},{1},null,1)", fiderId, MainVar.DateToDateTimeFormat(minCalcDate)));
                    }
                    calcReader.Close();
                    // True only when there was new data to queue.
                    hasresult = (ExecQuery.Count > 0);
                }
                else
                {
                    if (logger != null) logger.ToLog(CommonResource.logScriptCalc);
                    DateTime maxCalcDay = lastScriptDate;
                    int dr = 0;
                    int rn = 1;
                    // Local path: evaluates the script once per new timestamp. For type 3 it
                    // passes that row's channel, and for other types dr stays 0.
                    while (calcReader.Read())
                    {
                        maxCalcDay = (DateTime)calcReader["dt"];
                        if (sType == 3) dr = int.Parse(calcReader["dr"].ToString());
                        int result; string message;
                        // Results are kept only when the call succeeds and reports an empty
                        // message. rn numbers the accepted results from 1 in timestamp order.
                        if (ecCalc.ExecuteScript(script, fiderId, maxCalcDay, dr, out result, out message))
                        {
                            if (message == string.Empty)
                            {
                                ExecQuery.AddRange(ScriptFunc.OnNewScriptResult(scriptId, fiderId, maxCalcDay, result, rn));
                                rn++;
                            }
                        }
                    }
                    calcReader.Close();
                    // OnScriptEnd receives the processed range. maxCalcDay stays equal to
                    // lastScriptDate when there were no new rows.
                    ExecQuery.AddRange(ScriptFunc.OnScriptEnd(scriptId, fiderId, lastScriptDate, maxCalcDay));
                }
                if (ExecQuery.Count > 0)
                {
                    // All queued statements run in one batch.
                    dm.ExecCommand(false, MainVar.OraBegin + string.Join(";", ExecQuery.ToArray()) + MainVar.OraEnd);
                }
                // The statements are logged after execution, at debug level.
                if (logger != null) ExecQuery.ForEach(x => logger.ToLog(" SQLS << " + x, MsgType.DEBUG));
                return hasresult;
            }
            catch (Exception ex)
            {
                // Without a logger the exception propagates. With one, the method returns false.
                if (logger != null) logger.ToLog("Ошибка выполнения скрипта!", ex); else throw;
            }
            return false;
        }

        /// <summary>
        /// Reads the feeder parameter SCR_&lt;scriptId&gt;, which must match MainVar.cDTime
        /// exactly. An unparsable value, a missing value, or one older than 30 days gives today
        /// minus 30 days.
        /// </summary>
        private static DateTime GetLastScriptDate(DM dm, int fiderId, int scriptId)
        {
            DateTime result;
            DateTime defaultresult = DateTime.Today.AddDays(-30);

            string t = dm.GetStringNE("select val from t_fidersparam where idfiders={0} and paramname='SCR_{1}'", fiderId, scriptId);
            DateTime parsedt;
            if (!string.IsNullOrEmpty(t) && DateTime.TryParseExact(t, MainVar.cDTime, null, System.Globalization.DateTimeStyles.None, out parsedt))
            {
                result = (parsedt > defaultresult) ? parsedt : defaultresult;
            }
            else result = defaultresult;
            return result;
        }

        /// <summary>
        /// Fills one channel with the feeder's configured method over the default period, without
        /// dialogs and without editing meter data.
        /// </summary>
        public static object FillMeterData(DM dm, int idFider, int idMeter, int drMeter)
        {
            return FillMeterData(dm, idFider, idMeter, drMeter, -1, "", DateTime.MinValue, DateTime.MinValue, -1, MainVar.Rcode.FillData, false, false);
        }

        /// <summary>
        /// Fills the channel of a data source (its dr offset, 0 the meter's own) by the feeder's fill
        /// method over the period (null: from the last complete day to today).
        /// </summary>
        public static object FillMeterData(DM dm, int idFider, int idMeter, int drMeter, DateTime? dtStart, DateTime? dtEnd, bool allowMeterDataEdit, int source)
        {
            // The channel is drMeter offset by source. A null date becomes MinValue, which
            // FillMeterData treats as "derive it".
            return FillMeterData(dm, idFider, idMeter, drMeter + source, -1, "", dtStart ?? DateTime.MinValue, dtEnd ?? DateTime.MinValue, -1, MainVar.Rcode.FillData, false, allowMeterDataEdit);
        }

        /// <summary>
        /// The saldo (net) profile of a metering point: for each interval of the source's A+ and A-
        /// (dr source+1, source+2) from dtStart (MinValue: after the last saldo interval) to dtEnd
        /// (MinValue: open), A+ - A- goes to dr calcSource+1 when positive, its opposite to
        /// calcSource+2 (rcode 109). mode 1: the profile (d_gr); calcSource 0 deletes nothing and
        /// writes nothing. startCalcDt becomes the first interval written. Returns the commands or
        /// an error text.
        /// </summary>
        public static object CalcSaldo(DM dm, int idFider, int calcSource, int source, DateTime dtStart, DateTime dtEnd, ref DateTime startCalcDt, int mode)
        {
            // Returns the (still empty) command list for calcSource 0 or any mode other than 1.
            ArrayList execL = new ArrayList();
            if (calcSource == 0 || mode != 1)
                return execL;
            try
            {
                // The start resumes one minute after the latest saldo interval, so intervals
                // already computed are not re-queried. With no saldo yet, the whole history is
                // used.
                if (dtStart == DateTime.MinValue)
                {
                    string last = dm.GetStringNE("select max(dt) from d_gr where idfiders = {0} and dr in ({1}, {2})", idFider, calcSource + 1, calcSource + 2);
                    if (last != "")
                        dtStart = DateTime.Parse(last).AddMinutes(1);
                }
                // Pivots the source's A+ and A- channels into one row per interval. The sums take
                // only the matching channel, so a missing side counts as 0.
                DataTable t = dm.ExecQryNE(@"select dt, ind, h25, sum(case when dr = {1} then val else 0 end) as ap, sum(case when dr = {2} then val else 0 end) as am
from d_gr where idfiders = {0} and dr in ({1}, {2}) and val is not null and dt >= {3} and dt < {4} group by dt, ind, h25 order by dt, ind",
                    idFider, source + 1, source + 2, MainVar.DateToDateTimeFormat(dtStart == DateTime.MinValue ? new DateTime(2000, 1, 1) : dtStart),
                    MainVar.DateToDateTimeFormat(dtEnd == DateTime.MinValue ? DateTime.MaxValue.Date : dtEnd));
                // Each interval produces two AddToData commands, one per saldo channel. Both keep
                // the source interval's ind and h25.
                foreach (DataRow r in t.Rows)
                {
                    DateTime dt = (DateTime)r["dt"];
                    // For ap 5 and am 2, net is 3: channel calcSource+1 gets 3 and calcSource+2
                    // gets 0. For ap 1 and am 4, the first gets 0 and the second gets 3.
                    double net = Convert.ToDouble(r["ap"]) - Convert.ToDouble(r["am"]);
                    for (int k = 1; k <= 2; k++)
                        execL.Add(MainVar.MakeExecSQL("AddToData", idFider + ", '" + dt.ToString(MainVar.cDTime) + "', " + MainVar.ToDot(Math.Max(k == 1 ? net : -net, 0)) + ", 1, 1, "
                            + (calcSource + k) + ", 29, " + r["h25"] + ", 255, " + (int)MainVar.Rcode.CalculatedData + ", " + r["ind"]));
                    // startCalcDt only ever moves earlier, to the first interval written, so the
                    // caller knows where dependent recalculation must begin.
                    if (dt < startCalcDt)
                        startCalcDt = dt;
                }
                return execL;
            }
            catch (Exception ex)
            {
                // Only the exception message is returned, without the stack trace.
                return ex.Message;
            }
        }

        /// <summary>
        /// Заполнение данных счетчика   
        /// </summary>
        /// <param name="idFider"></param>
        /// <param name="idMeter"></param>
        /// <param name="drMeter"></param>       
        /// <param name="dtStart"></param> 
        /// <param name="Commentary"></param>  
        /// <returns>Возвращает список команд на внесение данных или текст ошибки</returns>      
        public static object FillMeterData(DM dm, int idFider, int idMeter, int drMeter, int typeFill, string fillParam, DateTime dtStart, DateTime dtEnd, double consumption, MainVar.Rcode rCode, bool showError, bool allowMeterDataEdit)
        {
            // The whole fill runs under lockObj. Deletes are executed directly inside the loop,
            // while the new values are only returned as AddToData commands for the caller to run.
            lock (lockObj)
            {
                ArrayList execL = new ArrayList();
                int idFill = 0;
                int precision = 6;
                #region Определение способа заполнения

                // typeFill -1 means "use the feeder's fill". The first active non-prognosis fill
                // linked to the feeder is taken, with its idfill and FILL_PRECISION.
                if (typeFill == -1)
                {
                    DataSet ds = new DataSet();
                    dm.ExecQry(ds, "fill", "select f.idfill, namefill, typefill from t_fill f, t_fillfider ff where f.isactive=1 and f.idFill=ff.idFill and ff.idfiders = {0} and typefill <> 4", false, showError, idFider);
                    if (ds.Tables["fill"].Rows.Count > 0)
                    {
                        typeFill = int.Parse(ds.Tables["fill"].Rows[0]["typefill"].ToString());
                        idFill = int.Parse(ds.Tables["fill"].Rows[0]["idfill"].ToString());
                        try
                        {
                            // A missing or non-numeric FILL_PRECISION keeps 6 decimal places.
                            if (!int.TryParse(dm.GetStringNE("select val from t_fillparams where paramname='FILL_PRECISION' and idfill={0}", idFill), out precision)) 
                            { precision = 6; }
                        }
                        catch { }
                    }
                }

                // Stored codes absent from the switch, such as 4 or 7, keep the Evenly default.
                Recalc.TypeFill tFill = Recalc.TypeFill.Evenly;
                switch (typeFill)
                {
                    case -100:
                        tFill = Recalc.TypeFill.CurrentDay;
                        break;
                    case -1:
                        tFill = Recalc.TypeFill.NotFound;
                        break;
                    case 0:
                        tFill = Recalc.TypeFill.Evenly;
                        break;
                    case 1:
                        tFill = Recalc.TypeFill.PreviousPeriod;
                        break;
                    case 2:
                        tFill = Recalc.TypeFill.ControlDay;
                        break;
                    case 3:
                        tFill = Recalc.TypeFill.KoefGraph;
                        break;
                    case 5:
                        tFill = Recalc.TypeFill.FromPoint;
                        break;
                    case 6:
                        tFill = Recalc.TypeFill.EvenlyMonth;
                        break;
                }
                if (tFill == Recalc.TypeFill.NotFound)
                {
                    // Reached when typeFill stays -1, that is when no active fill is linked to the
                    // feeder.
                    return CommonResource.errFillNotFound;
                }

                #endregion

                double valEnd = -1;
                #region Нужно ли заполнять данные
                // FILL_VALUE<dr> is a configured daily total, used only for a fill read from the
                // database and only when no explicit consumption was passed. It is divided by the
                // feeder coefficient: a value of 480 with coefficient 40 gives 12.
                if (idFill != 0 && consumption == -1)
                {
                    string ss = dm.GetStringNE("select val from t_fillparams where paramname='FILL_VALUE{0}' and idfill={1}", drMeter , idFill);
                    if (!string.IsNullOrEmpty(ss) && double.TryParse(ss, out valEnd))
                    {
                        int fidercoef = dm.GetNumberNE("select {0}fGetFiderKoef(idFiders, null) from t_Fiders where idFiders={1}", MainVar.FuncPrefix, idFider);
                        valEnd = Math.Round(valEnd / fidercoef, precision, MidpointRounding.AwayFromZero);
                    }
                }
                // Even and monthly-even fills need a total, either an explicit consumption or
                // FILL_VALUE. Without one the fill returns a message instead of guessing. Daily
                // totals from readings are not available at this point.
                if ((tFill == Recalc.TypeFill.Evenly || tFill == Recalc.TypeFill.EvenlyMonth) && consumption == -1 && valEnd == -1)
                {
                    return CommonResource.errNoNeedFill1;
                }
                if (tFill == Recalc.TypeFill.KoefGraph && consumption == -1 && valEnd == -1)
                {
                    return CommonResource.errNoNeedFill2;
                }
                #endregion

                #region Инициализация доп параметров заполнения
                // Method-specific parameters exist only for fills read from the database. An
                // explicit typeFill uses the fillParam passed in.
                if (idFill != 0)
                {
                    switch (tFill)
                    {
                        case Recalc.TypeFill.PreviousPeriod:
                            fillParam = dm.GetString(showError, "select val from t_fillparams where paramname='PERIOD_TYPE' and idfill={0}", idFill);
                            break;
                        case Recalc.TypeFill.ControlDay:
                            fillParam = dm.GetString(showError, "select val from t_fillparams where paramname='DATE_TYPE' and idfill={0}", idFill);
                            break;
                        case Recalc.TypeFill.KoefGraph:
                            fillParam = dm.GetString(showError, "select val from t_fillparams where paramname='KOEF_TYPE' and idfill={0}", idFill);
                            break;
                        case Recalc.TypeFill.FromPoint:
                            fillParam = dm.GetString(showError, "select val from t_fillparams where paramname='SPECIFIED_POINT' and idfill={0}", idFill);
                            // A FromPoint fill must name the source point, which is a feeder id
                            // parsed later.
                            if (fillParam == "")
                            {
                                return CommonResource.errNoSpecifiedPoint;
                            }
                            break;
                    }
                }
                else if (tFill == Recalc.TypeFill.FromPoint)
                {
                    // A FromPoint fill passed in explicitly uses the feeder itself as the source.
                    // Further on, this self-reference skips the deletes and the subtraction of
                    // existing values.
                    fillParam = idFider.ToString();
                }

                #endregion

                // Profile step in minutes for the meter, for example 30 gives 48 intervals a day.
                int hStep = dm.GetNumberNE("select value from t_schet s, sp_grcom sp where s.idGrcom=sp.idGrcom and idSchet={0}", idMeter);
                DateTime lastCalcDate = DateTime.MinValue;

                #region Нахождение последней даты с ненулевыми даннными на интервале обработки, расчет периода заполнения
                string qs;
                if (dtStart != DateTime.MinValue)
                {
                    // Latest non-null interval of the channel before the requested start, or
                    // anywhere if no start was given.
                    qs = dm.GetString(showError, @"select max(dt) from d_Gr where val is not null and idFiders = {0} and dr = {1} and dt<{2}", idFider, drMeter, MainVar.DateToDateFormat(dtStart));
                }
                else
                {
                    qs = dm.GetString(showError, @"select max(dt) from d_Gr where val is not null and idFiders = {0} and dr = {1}", idFider, drMeter);
                }
                if (qs != "")
                {
                    lastCalcDate = DateTime.Parse(qs);
                    // Decides whether the last interval closes its day. With a 30-minute step,
                    // 23:30 plus 30 crosses midnight, so that day is complete. 14:00 does not, so
                    // the previous day is the last complete one.
                    if (lastCalcDate.Date != lastCalcDate.AddMinutes(hStep).Date)
                    {
                        lastCalcDate = lastCalcDate.Date;
                    }
                    else
                    {
                        lastCalcDate = lastCalcDate.Date.AddDays(-1);
                    }
                }
                else
                {
                    // PreviousPeriod copies the shape of an earlier day, so it cannot work without
                    // any filled interval.
                    if (tFill == Recalc.TypeFill.PreviousPeriod)
                    {                        
                        return CommonResource.errNoDataForFill;
                    }
                }
                // With no start given, the fill begins on the day after the last complete day. If
                // there is no data at all, it begins at the meter's start date.
                if (dtStart == DateTime.MinValue)
                {
                    if (lastCalcDate != DateTime.MinValue)
                    {
                        dtStart = lastCalcDate.AddDays(1);
                    }
                    else
                    {
                        qs = dm.GetString(showError, "select dt_start from t_schet where idSchet = {0}", idMeter);
                        if (qs == "")
                        {
                            return CommonResource.errNoDateStartFill;
                        }
                        dtStart = DateTime.Parse(qs).Date;
                    }
                }
                // The period is half-open [dtStart, dtEnd). A missing end means up to, but not
                // including, today.
                if (dtEnd == DateTime.MinValue)
                {
                    dtEnd = DateTime.Today;
                }
                if (dtStart >= dtEnd)
                {
                    return CommonResource.errAllDataExists;
                }
                #endregion

                // The FIXED_DAY parameter limits which d_gr30 rows the deletes below may touch.
                // Without it, a fixed early default allows practically every row.
                DateTime fixedDate = new DateTime(2000, 1, 1);
                qs = dm.GetStringNE("select val from t_fidersParam where idFiders={0} and paramName='FIXED_DAY'", idFider);
                if (!string.IsNullOrEmpty(qs))
                {
                    DateTime.TryParse(qs, out fixedDate);
                }

                // FromPoint with an explicit consumption distributes by the source point. fPart is
                // the source's total over the whole period.
                double fPart = -1;
                if (tFill == Recalc.TypeFill.FromPoint && consumption != -1)
                {
                    int typeFillcalc = int.Parse(fillParam);
                    fPart = dm.GetDoubleNE("select sum(val) from d_gr where idfiders={0} and dt>={1} and dt<{2} and dr={3}", typeFillcalc, MainVar.DateToDateFormat(dtStart), MainVar.DateToDateFormat(dtEnd), drMeter);
                }

                DateTime currDate = dtStart;
                // n is the number of days, used to split an explicit consumption evenly.
                int n = (dtEnd - dtStart).Days;
                // NN is the number of intervals per day: 48 for 30 minutes, 96 for 15 and 24 for
                // 60.
                int NN = 1440 / hStep;
                double valAm = 0;
                // One iteration per day. currDate is advanced by hStep inside the slot loop, so
                // after NN slots it sits on the next midnight.
                while (currDate < dtEnd)
                {
                    // Если не указан саммарный расход - то вычислить
                    if (consumption == -1)
                    {
                        // Without an explicit consumption, the day's total is the difference of
                        // consecutive midnight readings, for example 1262.5 - 1250.5 = 12. If
                        // either reading is missing, valEnd keeps its previous value, either
                        // FILL_VALUE or the previous day's difference.
                        double valAmStart = dm.GetDoubleNEv2("select zn1 from d_autoread where idFiders={0:G} and dr={1:G} and dt={2:G}", idFider, drMeter, MainVar.DateToDateFormat(currDate));
                        double valAmEnd = dm.GetDoubleNEv2("select zn1 from d_autoread where idFiders={0:G} and dr={1:G} and dt={2:G}", idFider, drMeter, MainVar.DateToDateFormat(currDate.AddDays(1)));
                        if (!double.IsNaN(valAmStart) && !double.IsNaN(valAmEnd))
                        {
                            valEnd = valAmEnd - valAmStart;
                        }
                    }

                    #region Алгоритмы определения дизагрегации


                    double val = valEnd;
                    if (tFill == Recalc.TypeFill.EvenlyMonth)
                    {
                        // EvenlyMonth treats the total as monthly. 310 in a 31-day month gives 10
                        // per day.
                        val = Math.Round(valEnd / DateTime.DaysInMonth(currDate.Year, currDate.Month), precision, MidpointRounding.AwayFromZero);
                    }
                    else
                    {
                        // Если указан саммарный расход - то его распределить
                        if (consumption != -1)
                        {
                            if (tFill == Recalc.TypeFill.FromPoint && fPart > 0)
                            {
                                int fider = int.Parse(fillParam);
                                double fPart2 = dm.GetDoubleNE("select sum(val) from d_gr where idfiders={0} and dt>={1} and dt<{2} and dr={3}",
                                    fider, MainVar.DateToDateFormat(currDate), MainVar.DateToDateFormat(currDate.AddDays(1)), drMeter);
                                // The day gets the source's share of the explicit consumption.
                                // With consumption 100, a source period total of 400 and 40 on
                                // this day, it gets 10.
                                val = consumption / fPart * fPart2;
                            }
                            else
                            {
                                // Otherwise the explicit consumption is split equally over the n
                                // days.
                                val = consumption / n;
                            }
                        }
                    }

                    // Manual fills clear the day's old values first, unless they fill a point from
                    // itself. In d_gr30, only rows from the fixed day on are touched.
                    if (rCode == MainVar.Rcode.Manual ||
                    rCode == MainVar.Rcode.ManualFixed)
                    {
                        if (tFill != Recalc.TypeFill.FromPoint || fillParam != idFider.ToString())
                        {
                            //delete old data
                            if (!allowMeterDataEdit)
                            {
                                // Without allowMeterDataEdit, rows carrying rcodes 100, 101, 102
                                // or 201 survive. In d_gr30 only rows without pr_val are removed,
                                // and the remaining ones are blanked with rcode 113 instead of
                                // being deleted.
                                dm.ExecCommand(@"
DELETE FROM d_gr WHERE idfiders = {0} AND dt >= {1} AND dt < {2} AND dr = {3} AND rcode not in ({5},{6},{7},{8});
DELETE FROM d_gr30 WHERE idfiders = {0} AND dt >= {1} AND dt < {2} AND dr = {3} AND rcode not in ({5},{6},{7},{8}) and dt >= {4} and pr_val is null;",
                                idFider, MainVar.DateToDateFormat(currDate), MainVar.DateToDateFormat(currDate.AddDays(1)), drMeter, MainVar.DateToDateFormat(fixedDate), 100, 101, 102, 201);
                                // correct rcode
                                dm.ExecCommand(@"
UPDATE d_gr30 set val=null, real_val=null, real_val2=null, rcode={9} WHERE idfiders = {0} AND dt >= {1} AND dt < {2} AND dr = {3} AND rcode not in ({5},{6},{7},{8}) and dt >= {4};",
                                idFider, MainVar.DateToDateFormat(currDate), MainVar.DateToDateFormat(currDate.AddDays(1)), drMeter, MainVar.DateToDateFormat(fixedDate), 100, 101, 102, 201, 113);
                            }
                            else
                            {
                                // With allowMeterDataEdit every row of the day goes. Rows of
                                // d_gr30 that keep a pr_val are blanked and marked instead.
                                dm.ExecCommand(@"
DELETE FROM d_gr WHERE idfiders = {0} AND dt >= {1} AND dt < {2} AND dr = {3};
DELETE FROM d_gr30 WHERE idfiders = {0} AND dt >= {1} AND dt < {2} AND dr = {3} and dt >= {4} and pr_val is null;",
                                idFider, MainVar.DateToDateFormat(currDate), MainVar.DateToDateFormat(currDate.AddDays(1)), drMeter, MainVar.DateToDateFormat(fixedDate));                                
                                // correct rcode
                                dm.ExecCommand(@"
UPDATE d_gr30 set val=null, real_val=null, real_val2=null, rcode={5} WHERE idfiders = {0} AND dt >= {1} AND dt < {2} AND dr = {3} and dt >= {4};",
                                idFider, MainVar.DateToDateFormat(currDate), MainVar.DateToDateFormat(currDate.AddDays(1)), drMeter, MainVar.DateToDateFormat(fixedDate), 113);
                            }
                        }
                    }

                    // Values already present for the day are subtracted, so the new intervals only
                    // carry the remainder. A total of 12 with 5 present leaves 7. With 15 present,
                    // 0 is left, never a negative value.
                    int beforeCsvCnt = 0;
                    if (tFill != Recalc.TypeFill.CurrentDay)
                    {
                        if (tFill != Recalc.TypeFill.FromPoint || fillParam != idFider.ToString())
                        {
                            beforeCsvCnt = dm.GetNumberNE("select count(*) from d_gr where idfiders={0} and dt>={1} and dt<{2} and dr={3}",
                                        idFider, MainVar.DateToDateFormat(currDate), MainVar.DateToDateFormat(currDate.AddDays(1)), drMeter);
                            if (beforeCsvCnt > 0)
                            {
                                double csv = dm.GetDoubleNE("select sum(val) from d_gr where idfiders={0} and dt>={1} and dt<{2} and dr={3}",
                                    idFider, MainVar.DateToDateFormat(currDate), MainVar.DateToDateFormat(currDate.AddDays(1)), drMeter);
                                if (val > csv) { val -= csv; } else { val = 0; }
                            }
                        }
                    }
                    // -1 marks a slot with no weight. Depending on the method, such a slot is
                    // skipped or clamped to 0 when written.
                    double[] indVals = new double[NN];
                    for (int j = 0; j < NN; j++) { indVals[j] = -1; }
                    // These methods take their shape from one reference day, of the same feeder or
                    // of the FromPoint source.
                    if (tFill == Recalc.TypeFill.CurrentDay || tFill == Recalc.TypeFill.PreviousPeriod || tFill == Recalc.TypeFill.FromPoint)
                    {
                        DateTime curDate = DateTime.MinValue;
                        if (tFill == Recalc.TypeFill.CurrentDay || tFill == Recalc.TypeFill.FromPoint)
                        {
                            curDate = currDate;
                        }
                        else
                        {
                            // PERIOD_TYPE "0" uses the last complete day. "1" steps back whole
                            // weeks from the current day until it is not after that day, keeping
                            // the weekday. "2" steps back whole months. "3" uses SELECTED_DATE.
                            // Any other value leaves the reference at MinValue.
                            switch (fillParam)
                            {
                                case "0":
                                    curDate = lastCalcDate;
                                    break;
                                case "1":
                                    curDate = currDate;
                                    while (curDate > lastCalcDate)
                                    {
                                        curDate = curDate.AddDays(-7);
                                    }
                                    break;
                                case "2":
                                    curDate = currDate;
                                    while (curDate > lastCalcDate)
                                    {
                                        curDate = curDate.AddMonths(-1);
                                    }
                                    break;
                                case "3":
                                    curDate = DateTime.Parse(dm.GetString(showError, "select val from t_fillparams where paramname='SELECTED_DATE' and idfill={0}", idFill));
                                    break;
                            }
                        }
                        int srcFider = idFider;
                        if (tFill == Recalc.TypeFill.FromPoint)
                        {
                            srcFider = int.Parse(fillParam);
                        }
                        DataSet d2 = new DataSet();
                        dm.ExecQry(d2, "gr",
                            "select val, ind from d_gr where idfiders={0} and dt>={1} and dt<{2} and dr={3} order by ind",
                            srcFider, MainVar.DateToDateFormat(curDate), MainVar.DateToDateFormat(curDate.AddDays(1)), drMeter);
                        double sm = dm.GetDoubleNE("select sum(val) from d_gr where idfiders={0} and dt>={1} and dt<{2} and dr={3}",
                            srcFider, MainVar.DateToDateFormat(curDate), MainVar.DateToDateFormat(curDate.AddDays(1)), drMeter);
                        foreach (DataRow dr in d2.Tables["gr"].Rows)
                        {
                            int ind = int.Parse(dr["ind"].ToString());
                            // With no total known, the reference values are copied as absolute
                            // amounts. Otherwise each becomes its share of the reference sum, and
                            // a zero-sum day gets equal shares of 1/rows.
                            if (consumption == -1 && valEnd == -1)
                            {
                                if (dr["val"].ToString() == "") { indVals[ind - 1] = 0; }
                                else { indVals[ind - 1] = double.Parse(dr["val"].ToString().Replace(',', '.')); }
                            }
                            else
                            {
                                if (sm == 0)
                                {
                                    indVals[ind - 1] = 1.0 / d2.Tables["gr"].Rows.Count;
                                }
                                else
                                {
                                    if (dr["val"].ToString() == "") { indVals[ind - 1] = 0; }
                                    else { indVals[ind - 1] = double.Parse(dr["val"].ToString().Replace(',', '.')) / sm; }
                                }
                            }
                        }
                    }
                    else if (tFill == Recalc.TypeFill.Evenly || tFill == Recalc.TypeFill.EvenlyMonth)
                    {
                        // Even weights cover only the slots not already filled. With 48 slots and
                        // 8 present, each gets 1/40, and the present slots are skipped when
                        // writing.
                        for (int j = 0; j < NN; j++) { indVals[j] = 1.0 / (NN - beforeCsvCnt); }
                    }
                    else if (tFill == Recalc.TypeFill.ControlDay)
                    {
                        // ControlDay takes its shape from the latest date of the configured type
                        // that lies before the current day.
                        qs = dm.GetString(showError, "select max(dateval) from t_vocdate where idtypedate={0} and dateval<{1}", fillParam, MainVar.DateToDateFormat(currDate));
                        if (qs == "")
                        {
                            return CommonResource.errControlDateNotFound;
                        }
                        DateTime lastFillDate = DateTime.Parse(qs);

                        DataSet d = new DataSet();
                        dm.ExecQry(d, "gr",
                            "select val, ind from d_gr where idfiders={0} and dt>={1} and dt<{2} and dr={3} order by ind",
                            idFider, MainVar.DateToDateFormat(lastFillDate), MainVar.DateToDateFormat(lastFillDate.AddDays(1)), drMeter);
                        double sm = dm.GetDoubleNE("select sum(val) from d_gr where idfiders={0} and dt>={1} and dt<{2} and dr={3}",
                            idFider, MainVar.DateToDateFormat(lastFillDate), MainVar.DateToDateFormat(lastFillDate.AddDays(1)), drMeter);
                        foreach (DataRow dr in d.Tables["gr"].Rows)
                        {
                            int ind = int.Parse(dr["ind"].ToString());
                            if (consumption == -1 && valEnd == -1)
                            {
                                indVals[ind - 1] = double.Parse(dr["val"].ToString().Replace(',', '.'));
                            }
                            else
                            {
                                indVals[ind - 1] = double.Parse(dr["val"].ToString().Replace(',', '.')) / sm;
                            }
                        }
                    }
                    else if (tFill == Recalc.TypeFill.KoefGraph)
                    {
                        // KoefGraph uses the latest coefficient set on or before the day. Each of
                        // the 24 hourly values is spread equally over the hour's slots, so 0.05
                        // becomes 0.025 twice with 48 slots.
                        qs = dm.GetString(showError, "select max(dt) from t_pntkoef where idTypeKoef={0} and dt<={1}", fillParam, MainVar.DateToDateFormat(currDate));
                        if (qs == "")
                        {
                            return CommonResource.errKoefNotFound;
                        }
                        DateTime lastKoefDate = DateTime.Parse(qs);

                        DataSet d = new DataSet();
                        dm.ExecQry(d, "data", "select val from t_pntkoef where idTypeKoef={0} and dt={1} order by h_num", fillParam, MainVar.DateToDateFormat(lastKoefDate));
                        for (int j = 0; j < 24; j++) { for (int jj = 0; jj < NN / 24; jj++) { indVals[j * (NN / 24) + jj] = double.Parse(d.Tables["data"].Rows[j]["val"].ToString()) / (NN / 24); } }
                    }

                    // With a daily total, the accumulator restarts every day so the day's last
                    // slot can absorb rounding. With an explicit consumption it runs over the
                    // whole period for the final-slot adjustment.
                    if (valEnd != -1) { valAm = 0; }
                    #endregion

                    #region Удаление старых данных

                    // Second delete pass for Manual fills whose method is not an even one. Without
                    // allowMeterDataEdit, the existing-slot count is taken again after the delete
                    // so later skips match what remains.
                    if (rCode == MainVar.Rcode.Manual ||
                        rCode == MainVar.Rcode.Manual)
                    {
                        if (tFill != Recalc.TypeFill.Evenly && tFill != Recalc.TypeFill.EvenlyMonth)
                        {
                            //delete old data

                            if (!allowMeterDataEdit)
                            {
                                dm.ExecCommand(@"
DELETE FROM d_gr WHERE idfiders = {0} AND dt >= {1} AND dt < {2} AND dr = {3} AND rcode not in ({5},{6},{7},{8});
DELETE FROM d_gr30 WHERE idfiders = {0} AND dt >= {1} AND dt < {2} AND dr = {3} AND rcode not in ({5},{6},{7},{8}) and dt >= {4} and pr_val is null;",
            idFider, MainVar.DateToDateFormat(currDate), MainVar.DateToDateFormat(currDate.AddDays(1)), drMeter, MainVar.DateToDateFormat(fixedDate), 100, 101, 102, 201);
                                // correct rcode
                                dm.ExecCommand(@"
UPDATE d_gr30 set val=null, real_val=null, real_val2=null, rcode={9} WHERE idfiders = {0} AND dt >= {1} AND dt < {2} AND dr = {3} AND rcode not in ({5},{6},{7},{8}) and dt >= {4};",
                                idFider, MainVar.DateToDateFormat(currDate), MainVar.DateToDateFormat(currDate.AddDays(1)), drMeter, MainVar.DateToDateFormat(fixedDate), 100, 101, 102, 201, 113);
                                // calc new csv
                                beforeCsvCnt = dm.GetNumberNE(@"select count(*) from d_gr where idfiders={0} and dt>={1} and dt<{2} and dr={3}",
                                    idFider, MainVar.DateToDateFormat(currDate), MainVar.DateToDateFormat(currDate.AddDays(1)), drMeter);
                            }
                            else
                            {
                                dm.ExecCommand(@"
DELETE FROM d_gr WHERE idfiders = {0} AND dt >= {1} AND dt < {2} AND dr = {3};
DELETE FROM d_gr30 WHERE idfiders = {0} AND dt >= {1} AND dt < {2} AND dr = {3} and dt >= {4} and pr_val is null;",
                                idFider, MainVar.DateToDateFormat(currDate), MainVar.DateToDateFormat(currDate.AddDays(1)), drMeter, MainVar.DateToDateFormat(fixedDate));
                                // correct rcode
                                dm.ExecCommand(@"
UPDATE d_gr30 set val=null, real_val=null, real_val2=null, rcode={5} WHERE idfiders = {0} AND dt >= {1} AND dt < {2} AND dr = {3} and dt >= {4};",
                                idFider, MainVar.DateToDateFormat(currDate), MainVar.DateToDateFormat(currDate.AddDays(1)), drMeter, MainVar.DateToDateFormat(fixedDate), 113);                                
                                // calc new csv
                                beforeCsvCnt = 0;
                            }
                        }
                    }
                    #endregion

                    #region Запись новых данных
                    // Writes the day slot by slot. j is the 1-based interval index passed to
                    // AddToData.
                    for (int j = 1; j <= NN; j++)
                    {
                        // CurrentDay and FromPoint leave slots without a reference value empty,
                        // but still advance the clock.
                        if (indVals[j - 1] < 0 && tFill == Recalc.TypeFill.CurrentDay)
                        {
                            currDate = currDate.AddMinutes(hStep);
                            continue;
                        }
                        if (indVals[j - 1] < 0 && tFill == Recalc.TypeFill.FromPoint)
                        {
                            currDate = currDate.AddMinutes(hStep);
                            continue;
                        }
                        // Slot value = day total x weight, rounded to the fill precision.
                        double val30 = Math.Round(val * indVals[j - 1], precision, MidpointRounding.AwayFromZero);
                        // The last slot of a day with a known total takes whatever is left, so the
                        // day adds up exactly. With a total of 12 and 11.75 already written, it
                        // gets 0.25.
                        if (valEnd != -1 && j == NN)
                        {
                            if (tFill == Recalc.TypeFill.EvenlyMonth)
                            {
                                val30 = Math.Round(valEnd / DateTime.DaysInMonth(currDate.Year, currDate.Month) - valAm, precision, MidpointRounding.AwayFromZero);
                            }
                            else
                            {
                                val30 = Math.Round(valEnd - valAm, precision, MidpointRounding.AwayFromZero);
                            }
                        }
                        // The final slot of the whole period takes the explicit consumption minus
                        // everything counted so far. It is clamped at 0.
                        if (consumption != -1 && currDate.AddMinutes(hStep) == dtEnd)
                        {
                            val30 = Math.Round(consumption - valAm, precision, MidpointRounding.AwayFromZero);
                            if (val30 < 0) { val30 = 0; }
                        }

                        // Without any total, the weight itself is the value, an absolute reference
                        // value copied as is.
                        if (valEnd == -1 && consumption == -1)
                        {
                            val30 = indVals[j - 1];
                        }

                        // A slot that already holds data is left untouched. Its value is added to
                        // the running sum so that the remainder logic stays correct.
                        if (beforeCsvCnt > 0 && 
                            dm.GetNumberNE("select count(*) from d_gr where val is not null and idfiders={0} and dt>={1} and dt<{2} and dr={3} and ind={4}",
                                          idFider, MainVar.DateToDateTimeFormat(currDate), MainVar.DateToDateTimeFormat(currDate.AddMinutes(hStep)), drMeter, j) > 0)
                        {
                            double val35 = dm.GetDoubleNE("select sum(val)  from d_gr where val is not null and idfiders={0} and dt>={1} and dt<{2} and dr={3} and ind={4}",
                                          idFider, MainVar.DateToDateTimeFormat(currDate), MainVar.DateToDateTimeFormat(currDate.AddMinutes(hStep)), drMeter, j);
                            valAm = Math.Round(valAm + val35, precision, MidpointRounding.AwayFromZero);
                            currDate = currDate.AddMinutes(hStep);
                            continue;
                        }
                        // Negative values are clamped to 0 before the insert command is built.
                        if (val30 < 0) { val30 = 0; }
                        string executeSQL = MainVar.MakeExecSQL("AddToData", idFider.ToString() + ", '" + 
                        currDate.ToString(MainVar.cDTime) + "', " + val30.ToString("F6") + ", 1, 1, " + drMeter.ToString() + ", 29, 0, 255, " + ((int)rCode).ToString() + ", " + j.ToString());
                        execL.Add(executeSQL);

                        valAm = Math.Round(valAm + val30, precision, MidpointRounding.AwayFromZero);
                        currDate = currDate.AddMinutes(hStep);
                    }
                    #endregion
                }

                return execL;
            }
        }

        /// <summary>
        /// Обновление данных счетчика   
        /// </summary>
        /// <param name="idFider"></param>
        /// <param name="idMeter"></param>
        /// <param name="drMeter"></param>       
        /// <param name="dtVal"></param> 
        /// <returns>Возвращает список команд на внесение данных, строку с ошибкой или null</returns>      
        public static object ReFillMeterData(DM dm, int idFider, int idMeter, int drMeter, DateTime dtVal, ecLogger logger)
        {
            // Redistributes consumption between the previous midnight reading and dtVal into the
            // profile, then rebuilds daily and running readings. It returns null on success or
            // when fills are off, and an error text otherwise.
            int isFillEnable = dm.GetNumberNE("select count(*) from t_Fillfider fd join t_Fill f on fd.idFill=f.idFill where idFiders={0} and isActive=1", idFider);
            if (isFillEnable <= 0)
            { return null; }

            string fiderName = dm.GetStringNE("select nameFider from t_fiders where idFiders={0}", idFider);
            string dbgMsg = string.Format(CommonResource.cErrNoDataRecalc, fiderName, dtVal, drMeter);
            // The previous midnight reading may come from either column, but readings stored with
            // rcode 109 (the code used by the recalculations below) are ignored.
            object prevDt = dm.GetObject(false, @"SELECT max(dt) FROM d_autoread WHERE ((zn1_tech is not null and rcode_tech <> 109) or (zn1 is not null and rcode <> 109))and idfiders = {0} AND dr = {1} AND {3} = '00:00:00' AND dt < {2}",
                idFider, drMeter, MainVar.DateToDateFormat(dtVal), MainVar.DbDateToDbTimeStr("dt"));
            DateTime prevVal;
            if (prevDt != null && !string.IsNullOrEmpty(prevDt.ToString()))
            { prevVal = DateTime.Parse(prevDt.ToString()); }
            else
            {
                return CommonResource.cErrStartReadingNotFound + " " + dbgMsg;
            }

            double valPrev = -1;
            double valEnd = -1;
            try
            {
                // The tech reading is preferred over the plain one for both ends.
                valPrev = dm.GetDoubleNE("SELECT coalesce(zn1_tech, zn1) FROM d_autoread WHERE idfiders = {0} AND dt = {1} AND dr = {2}", idFider, MainVar.DateToDateFormat(prevVal), drMeter);
                valEnd = dm.GetDoubleNE("SELECT coalesce(zn1_tech, zn1) FROM d_autoread WHERE idfiders = {0} AND dt = {1} AND dr = {2}", idFider, MainVar.DateToDateFormat(dtVal), drMeter);
            }
            catch
            { }
            
            // A missing or negative start reading, or a decreasing one, cannot be distributed. The
            // message includes both values and the context.
            if (valPrev < 0 || valEnd < valPrev)
            {
                return CommonResource.cErrReadingAutoCalc + ": PrevVal=" + valPrev.ToString() + " Val=" + valEnd.ToString() + " " + dbgMsg;
            }

            DateTime fixedDate = new DateTime(2000, 1, 1);
            // For fixed feeders, d_gr30 deletes only reach from FIXED_DAY onwards. Without
            // IS_FIXED the fixed early default applies.
            bool isFixed = (dm.GetStringNE("select val from t_fidersParam where idFiders={0} and paramName='IS_FIXED'", idFider) == "1");
            if (isFixed)
            {
                string s = dm.GetStringNE("select val from t_fidersParam where idFiders={0} and paramName='FIXED_DAY'", idFider);
                if (!string.IsNullOrEmpty(s))
                {
                    DateTime.TryParse(s, out fixedDate);
                }
            }

            // remove old date
            dm.ExecCommand(@"DELETE FROM d_gr WHERE idfiders = {0} AND dt >= {1} AND dt < {2} AND dr = {3} and rcode = {5};
                             DELETE FROM d_gr30 WHERE idfiders = {0} AND dt >= {1} AND dt < {2} AND dr = {3} and dt >= {4} and rcode = {5};",
                idFider, MainVar.DateToDateFormat(prevVal), MainVar.DateToDateFormat(dtVal), drMeter, MainVar.DateToDateFormat(fixedDate), 109);

            // Fills [previous reading, dtVal) with the reading difference, for example 1024 - 1000
            // = 24, through the feeder's configured fill and rcode CalculatedData. The "1" is
            // replaced by the fill's own parameter when the method has one.
            object result = FillMeterData(dm,idFider, idMeter, drMeter, -1, "1", prevVal, dtVal, valEnd - valPrev, MainVar.Rcode.CalculatedData, false, false);
            if (result == null)
            {
                return null;
            }
            if (result is string)
            {
                return result + " " + dbgMsg;
            }
            ArrayList res = (ArrayList)result;
            if (res.Count == 0)
            {
                return null;
            }
            // The fill commands run before any recalculation, because the steps below read the new
            // intervals.
            dm.ExecCommand(MainVar.OraBegin + string.Join(";", Enumerable.ToArray(res.Cast<string>())) + MainVar.OraEnd);
            // Fixed feeders keep separate copies. d_gr goes into the _tech columns (mode 1) and
            // d_gr30 into the plain ones (mode 2), and val_pokaz is cleared and rebuilt in both
            // tables.
            if (isFixed)
            {
                CopyGrToGr30(false, dm, idFider, prevVal, dtVal);                
                // Uses the 7-argument overload, which returns the commands instead of executing
                // them.
                result = RecalcArchiveData(dm, idMeter, idFider, drMeter, prevVal, 109, 1);
                if (result != null)
                {
                    if (result is string)
                    {
                        return result + " " + dbgMsg;
                    }
                    ArrayList resA = (ArrayList)result;
                    if (resA.Count > 0)
                    {
                        dm.ExecCommand(MainVar.OraBegin + string.Join(";", Enumerable.ToArray(resA.Cast<string>())) + MainVar.OraEnd);
                    }
                }
                result = RecalcArchiveData(dm, idMeter, idFider, drMeter, prevVal, 109, 2);
                if (result != null)
                {
                    if (result is string)
                    {
                        return result + " " + dbgMsg;
                    }
                    ArrayList resA = (ArrayList)result;
                    if (resA.Count > 0)
                    {
                        dm.ExecCommand(MainVar.OraBegin + string.Join(";", Enumerable.ToArray(resA.Cast<string>())) + MainVar.OraEnd);
                    }
                }
                
                // Running readings from the previous reading on are cleared before the template
                // recomputes them.
                dm.ExecCommand(@"update d_gr set val_pokaz=null WHERE idfiders = {0} AND dt >= {1} AND dr = {2};", 
                    idFider, MainVar.DateToDateFormat(prevVal), drMeter);
                string qs=RecalcPakazGr(dm, idMeter, idFider, prevVal, 1);
                if (!string.IsNullOrEmpty(qs)) { dm.ExecCommand(qs); }

                // The same clearing applies to d_gr30, but only from the fixed day onward.
                dm.ExecCommand(@"update d_gr30 set val_pokaz=null WHERE idfiders = {0} AND dt >= {1} AND dr = {2} and dt >= {3};", 
                    idFider, MainVar.DateToDateFormat(prevVal), drMeter, MainVar.DateToDateFormat(fixedDate));
                qs = RecalcPakazGr(dm, idMeter, idFider, prevVal, 2);
                if (!string.IsNullOrEmpty(qs)) { dm.ExecCommand(qs); }
            }
            else
            {
                // Non-fixed feeders keep a single set of readings in the plain columns (mode 0)
                // and copy the period to d_gr30 at the end.
                result = RecalcArchiveData(dm, idMeter, idFider, drMeter, prevVal, 109, 0);
                if (result != null)
                {
                    if (result is string)
                    {
                        return result + " " + dbgMsg;
                    }
                    ArrayList resA = (ArrayList)result;
                    if (resA.Count > 0)
                    {
                        dm.ExecCommand(MainVar.OraBegin + string.Join(";", Enumerable.ToArray(resA.Cast<string>())) + MainVar.OraEnd);
                    }
                }
                dm.ExecCommand(@"update d_gr set val_pokaz=null WHERE idfiders = {0} AND dt >= {1} AND dr = {2};", 
                    idFider, MainVar.DateToDateFormat(prevVal), drMeter);
                string qs = RecalcPakazGr(dm, idMeter, idFider, prevVal, 0);
                if (!string.IsNullOrEmpty(qs)) { dm.ExecCommand(qs); }
                CopyGrToGr30(false, dm, idFider, prevVal, dtVal);                
            }
            // recalc other stuff
            ExecuteScripts(MainVar.localDM, null, idFider, false);
            // After the post-recalc scripts, the method returns null, which means success.
            return null;
        }

        /// <summary>
        /// Spreads a given consumption over [dtStart, dtEnd] in the shape of the master's d_gr30
        /// real_val. It writes 30-minute rows to d_gr30 and meter-step rows to d_gr, and executes
        /// them directly. It returns null or the exception text.
        /// </summary>
        public static object FillMeterConsumtionToSource(DM dm, int idFider, int idMasterFider, int dr, double valConsumption, int source, int masterSource, DateTime dtStart, DateTime dtEnd, MainVar.Rcode rcode, ecLogger logger)
        {
            lock (lockObj)
            {
                try
                {
                    ArrayList execL = new ArrayList();
                    // A master of 0 means the feeder shapes itself from its masterSource channel.
                    if (idMasterFider == 0) { idMasterFider = idFider; }

                    // The target range in d_gr30 is cleared inside the same batch, ahead of the
                    // inserts.
                    execL.Add(String.Format("DELETE FROM d_gr30 WHERE idfiders = {0} AND dt >= {1} AND dt < {2} AND dr = {3};",
                        idFider, MainVar.DateToDateFormat(dtStart), MainVar.DateToDateFormat(dtEnd.AddDays(1)), source + dr));
                    // Precision 0 rounds every slot to a whole number. The rounding remainder
                    // carries into the next slot: 2.4 gives 2 and carries 0.4, and then 2.4 + 0.4
                    // gives 3 and carries -0.2.
                    int precision = 0;
                    int hStep = dm.GetNumberNE("select value from t_schet s, sp_grcom sp where s.idGrcom=sp.idGrcom and idSchet=fgetidschet({0}, null)", idFider);
                    // Always 48 half-hour slots per day, whatever the meter step.
                    int NN = 48;
                    // amm is the master's total over the whole period. Each day receives
                    // consumption x its share of amm.
                    double amm = dm.GetDoubleNE("select sum(real_val) from d_gr30 where idfiders={0} and dt>={1} and dt<{2} and dr={3}",
                        idMasterFider, MainVar.DateToDateFormat(dtStart), MainVar.DateToDateFormat(dtEnd.AddDays(1)), masterSource + dr);
                    double valAm = 0;
                    double dropPart = 0;

                    DateTime currDate = dtStart;
                    while (currDate < dtEnd.AddDays(1))
                    {
                        double curAm= dm.GetDoubleNE("select sum(real_val) from d_gr30 where idfiders={0} and dt>={1} and dt<{2} and dr={3}",
                        idMasterFider, MainVar.DateToDateFormat(currDate), MainVar.DateToDateFormat(currDate.AddDays(1)), masterSource + dr);
                        // With consumption 300, amm 1500 and a day total of 150, the day gets 30.
                        double val = valConsumption / amm*curAm;
                        double[] indVals = Enumerable.ToArray(Enumerable.Repeat(-1.0, NN));
                        DataSet d2 = new DataSet();
                        dm.ExecQry(d2, "gr",
                            "select real_val, ind from d_gr30 where idfiders={0} and dt>={1} and dt<{2} and dr={3} order by ind",
                        idMasterFider, MainVar.DateToDateFormat(currDate), MainVar.DateToDateFormat(currDate.AddDays(1)), masterSource + dr);
                        foreach (DataRow row in d2.Tables["gr"].Rows)
                        {
                            int ind = int.Parse(row["ind"].ToString());
                            // Each slot's weight is its share of the master's day total.
                            indVals[ind - 1] = double.Parse(row["real_val"].ToString().Replace(',', '.')) / curAm;
                        }
                        double valDay = 0;
                        for (int j = 1; j <= NN; j++)
                        {
                            // Slots without a master value get no row, but time still advances 30
                            // minutes.
                            if (indVals[j - 1] < 0)
                            {
                                currDate = currDate.AddMinutes(30);
                                continue;
                            }
                            double val30 = val * indVals[j - 1]+dropPart;
                            dropPart= val30 - Math.Round(val30, precision, MidpointRounding.AwayFromZero);
                            val30 = Math.Round(val30, precision, MidpointRounding.AwayFromZero);
                            // The last half-hour of the period takes the remainder, so the written
                            // sum equals valConsumption. It is clamped at 0.
                            if (currDate.AddMinutes(30) == dtEnd.AddDays(1))
                            {
                                val30 = valConsumption - valAm;
                                if (val30 < 0) { val30 = 0; }
                            }
                            string executeSQL = string.Format(@"
INSERT INTO d_gr30 (val, real_val, real_val2, val_pokaz, rcode, idfiders, dt, ind, dr, h25, integrity, pr_val)
 values ({0}, {0}, {0}, null, {1}, {2}, {3}, {4}, {5}, 0, 100, null);", val30, (int)rcode, idFider, MainVar.DateToDateTimeFormat(currDate), j, source+dr);
                            execL.Add(executeSQL);
                            // d_gr rows are written only for 30- and 60-minute meters. For 60
                            // minutes, every even half-hour adds its value to the previous one and
                            // writes the sum at the earlier stamp with ind j/2. Slot 2 goes to ind
                            // 1.
                            if (hStep == 30 || (hStep == 60 && (j * 30) % 60 == 0))
                            {
                                valDay += val30;
                                DateTime dtdg30 = currDate;
                                int j30 = j;
                                if (hStep == 60)
                                {
                                    dtdg30 = currDate.AddMinutes(-30);
                                    j30 = j / 2;
                                }
                                executeSQL = string.Format(@" 
INSERT INTO d_gr (idfiders, dt, ind, val, rcode, val_pokaz, dr, h25, rounded)
 values ({0}, {1}, {2}, {3}, {4}, null, {5}, 0, null);",
                                idFider, MainVar.DateToDateTimeFormat(dtdg30), j30, valDay, (int)rcode, source + dr);
                                execL.Add(executeSQL);
                                valDay = 0;
                            }
                            else
                            {
                                // For a 60-minute meter, an odd half-hour only stores its value to
                                // pair with the next one.
                                valDay = val30;
                            }
                            valAm += val30;
                            currDate = currDate.AddMinutes(30);
                        }
                    }

                    // The statements already end with ';', so they are joined without a separator.
                    String executeSQLs = String.Join("", execL.ToArray());
                    dm.ExecCommand(executeSQLs);

                    return null;
                }
                catch (Exception ex)
                {
                    return ex.ToString();
                }
            }
        }

        /// <summary>
        /// For every fixed feeder (IS_FIXED '1'), optionally limited to a comma-separated id list,
        /// fills channels 1 to 4 up to dtEnd. It then recomputes readings from the earliest written
        /// interval. Returns false after logging any exception.
        /// </summary>
        public static bool FillAllMeterData(DM dm, ecLogger logger, DateTime dtEnd, string fiders)
        {
            try
            {
                if (dtEnd == DateTime.MinValue)
                {
                    dtEnd = DateTime.Today.AddDays(1);
                }

                string fidersWhere = "";
                if (fiders != "")
                {
                    // Every id is parsed as an integer before it is put into the IN list. A
                    // non-numeric entry throws and makes the method return false.
                    fidersWhere = String.Format(" where f.idFiders in ({0})", string.Join(",", fiders.Split(',').Select(x => int.Parse(x.Trim()).ToString())));
                }
                DataSet ds = new DataSet();
                dm.ExecQry(ds, "fiders",
                    @"select f.idFiders, nameFider, serial, idSchet
                                            from t_fiders f
                                                join t_fidersParam p on f.idFiders=p.idFiders and paramName='IS_FIXED' and val='1'
                                                join t_schet s on f.idfiders=s.idfiders and {0}fGetIdSchet(f.idFiders, null)=s.idschet {1}", false, true, MainVar.FuncPrefix, fidersWhere);
                foreach (DataRow drF in ds.Tables["fiders"].Rows)
                {
                    int idFider = int.Parse(drF["idFiders"].ToString());
                    int idMeter = int.Parse(drF["idSchet"].ToString());
                    DateTime minInd = DateTime.MaxValue;
                    for (int i = 1; i <= 4; i++)
                    {
                        logger.ToLog(String.Format(CommonResource.cFillMeterData, drF["nameFider"], drF["serial"], i), MsgType.MSG);
                        // Error dialogs are shown here, unlike the other FillMeterData callers.
                        object result = FillMeterData(dm,idFider, idMeter, i, -1, "", DateTime.MinValue, dtEnd, -1, MainVar.Rcode.FillData, true, false);
                        if (result is string)
                        {
                            logger.ToLog((string)result, MsgType.ERROR);
                        }
                        else if (result != null && ((ArrayList)result).Count > 0)
                        {
                            logger.ToLog(String.Format(CommonResource.cWriteMeterData, drF["nameFider"], drF["serial"], i), MsgType.MSG);
                            dm.ExecCommand(true, MainVar.OraBegin + string.Join(";", (string[])((ArrayList)result).ToArray(typeof(string))) + MainVar.OraEnd);
                            // The earliest written timestamp is taken from the first command, as
                            // the text between its first and last apostrophe. In the AddToData
                            // commands FillMeterData builds, the timestamp is the only quoted
                            // argument.
                            string d0 = (string)((ArrayList)result)[0];
                            d0 = d0.Substring(d0.IndexOf("'") + 1, d0.LastIndexOf("'") - d0.IndexOf("'") - 1);
                            DateTime dt0 = DateTime.Parse(d0);
                            if (dt0 < minInd)
                            {
                                minInd = dt0;
                            }
                        }
                    }
                    // MaxValue means no channel wrote anything, so no recalculation is needed.
                    if (minInd != DateTime.MaxValue)
                    {
                        logger.ToLog(String.Format(CommonResource.cProcessingMeterData, drF["nameFider"], drF["serial"]), MsgType.MSG);
                        RecalcArchiveData(dm,idMeter, idFider, 0, minInd, 109);
                        RecalcPakazGr(dm, idMeter, idFider, minInd);
                        dm.CopyGrToGr30(idFider, minInd);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.ToLog(ex.ToString(), MsgType.ERROR);
                return false;
            }
            return true;
        }

        #region Компенсация осн данных
        /// <summary>
        /// Runs CompensationMeterData for each fixed feeder. Exceptions are swallowed, so the
        /// result is always true.
        /// </summary>
        public static bool CompensationAllMeterData(DM dm, ecLogger logger, string fiders)
        {
            try
            {
                string fidersWhere = "";
                if (fiders != "")
                {
                    fidersWhere = String.Format(" where f.idFiders in ({0})", string.Join(",", fiders.Split(',').Select(x => int.Parse(x.Trim()).ToString())));
                }
                DataSet ds = new DataSet();
                dm.ExecQry(ds, "fiders",
                    @"select f.idFiders, f.nameFider, s.serial
                                            from t_fiders f
                                                join t_schet s on f.idfiders=s.idfiders and {0}fGetIdSchet(f.idFiders, null)=s.idschet
                                                join t_fidersParam p on f.idFiders=p.idFiders and p.paramName='IS_FIXED' and val='1' {1}", false, true, MainVar.FuncPrefix, fidersWhere);
                foreach (DataRow drF in ds.Tables["fiders"].Rows)
                {
                    logger.ToLog(String.Format(CommonResource.cAnalysisCompensationMeterData, drF["nameFider"], drF["serial"]), MsgType.MSG);
                    int idFider = int.Parse(drF["idFiders"].ToString());
                    CompensationMeterData(dm, idFider, logger, true);
                }
            }
            catch
            {}
            return true;
        }

        /// <summary>
        /// Per channel, it sums the daily difference between d_gr30 and d_gr before the fixed day,
        /// skipping bypass days. It moves that difference onto the fixed day's total, capped by a
        /// percentage, and refills the fixed day. The fixed day's d_gr rows are then restored and
        /// readings recomputed from the fixed day. Returns false on exception.
        /// </summary>
        public static bool CompensationMeterData(DM dm, int idFider, ecLogger logger, bool showError)
        {
            try
            {
                DataSet ds = new DataSet();
                dm.ExecQry(ds, "fiders",
                    @"select f.idFiders, nameFider, serial, idSchet, pf.val as fixedDay
                                            from t_fiders f
                                                join t_schet s on f.idfiders=s.idfiders and {0}fGetIdSchet(f.idFiders, null)=s.idschet
                                                left join t_fidersParam pf on f.idFiders=pf.idFiders and pf.paramName='FIXED_DAY'
                                              where f.idFiders={1}", false, showError, MainVar.FuncPrefix, idFider);
                // Rows[0] throws for an unknown feeder. The catch below logs it and returns false.
                DataRow drF = ds.Tables["fiders"].Rows[0];
                int idMeter = int.Parse(drF["idSchet"].ToString());
                DateTime dtFix;
                // Without a parseable FIXED_DAY, dtFix stays MinValue and there is nothing to
                // compensate.
                DateTime.TryParse(drF["fixedDay"].ToString(), out dtFix);
                if (dtFix == DateTime.MinValue)
                {
                    return true;
                }
                logger.ToLog(String.Format(CommonResource.cMeterFixedDate, drF["nameFider"], drF["serial"], dtFix), MsgType.MSG);
                String qs = @"
SELECT paramval
 FROM t_nodeparam
  WHERE paramdenom = 'HP_COMP_PERCENT' and idnode = (select idnode from t_conftree where objref={0} and typedenom='FIDER')";
                // The cap percentage comes first from the node parameter HP_COMP_PERCENT. If that
                // is 0 or missing, COMP_PERCENT of the non-prognosis fill is used, defaulting to
                // 10.
                int compPerc = dm.GetNumberNE(qs, idFider);
                if (compPerc == 0 || compPerc==int.MinValue) {
                    qs = @"
SELECT val
 FROM t_fillfider f left join t_fill ff on f.idfill=ff.idfill left join t_fillparams fff on ff.idfill=fff.idfill
  WHERE idfiders = {0} AND paramname = 'COMP_PERCENT' and typefill <> 4";
                    compPerc = dm.GetNumberNE(qs, idFider);
                    compPerc = compPerc == int.MinValue ? 10 : compPerc;
                }
                bool cmpcalc = false;
                bool[] gp = { false, false, false, false};
                for (int i = 1; i <= 4; i++)
                {
                    // The default comparison window starts 35 days back. 90 days back is the
                    // oldest date considered.
                    DateTime dtStart = DateTime.Today.AddDays(-35);
                    DateTime dt3Monthes = DateTime.Today.AddDays(-90);
                    DateTime dtLC;
                    // dtLC is the latest compensated (rcode 112) slot within 90 days, rounded to a
                    // day. A final slot of the day gives the next day, any other slot gives its
                    // own day. If none is found, it stays MinValue and the default window applies.
                    DateTime.TryParse(dm.GetStringNE("select max(dt) from d_gr30 where idFiders={0} and dr={1} and dt>={2} and rcode={3}", idFider, i, MainVar.DateToDateFormat(dt3Monthes), 112), out dtLC);
                    dtLC = dtLC.Date == dtLC.AddMinutes(30).Date ? dtLC.Date : dtLC.Date.AddDays(1);
                    if (dtLC >= dt3Monthes)
                    {
                        DateTime dtMLC;
                        DateTime.TryParse(dm.GetStringNE("select max(dt) from d_gr30 where idFiders={0} and dr={1} and dt>={2} and dt<{3} and rcode<>{4}",
                            idFider, i, MainVar.DateToDateFormat(dt3Monthes), MainVar.DateToDateFormat(dtLC), 112), out dtMLC);
                        dtMLC = dtMLC.Date == dtMLC.AddMinutes(30).Date ? dtMLC.Date : dtMLC.Date.AddDays(1);                        
                        // With no non-112 data before dtLC, the window starts at dtLC. Otherwise
                        // it starts at an older compensated day, or 35 days before dtLC when that
                        // is later than the default start.
                        if (dtMLC < dt3Monthes)
                        {
                            dtStart = dtLC;
                        }
                        else
                        {
                            DateTime.TryParse(dm.GetStringNE(@"select max(dt) from d_gr30 where idFiders={0} and dr={1} and dt>={2} and dt<{3} and rcode={4}",
                                idFider, i, MainVar.DateToDateFormat(dt3Monthes), MainVar.DateToDateFormat(dtMLC), 112), out dtMLC);
                            dtMLC = dtMLC.Date == dtMLC.AddMinutes(30).Date ? dtMLC.Date : dtMLC.Date.AddDays(1);                            
                            if (dtMLC > dt3Monthes)
                            {
                                dtStart = dtMLC;
                            }
                            else
                            {
                                if (dtLC > dtStart)
                                {
                                    dtStart = dtLC.AddDays(-35);
                                }
                            }
                        }
                    }
                    logger.ToLog(String.Format(CommonResource.cAnalysisCompensationMeterDataDr, drF["nameFider"], drF["serial"], i, dtStart), MsgType.MSG);
                    double db = 0;
                    // Accumulates d_gr30 minus d_gr day by day from the window start up to the
                    // fixed day.
                    while (dtStart < dtFix)
                    {
                        // A day is skipped when it overlaps a bypass period. Such a period runs
                        // from a row with state 'ON' to the feeder's next journal entry, or is
                        // open-ended if there is none.
                        if (dm.GetNumberNE(@"select count(*) from
                                                         (SELECT idFider, dt as dtStart, (SELECT min(dt) FROM t_bypassjournal b WHERE b.dt > a.dt AND b.idfider = a.idFider) as dtEnd
                                                           FROM t_bypassjournal a WHERE state = 'ON') bp
                                                         where dtStart<{0} and coalesce(dtEnd, {3})>{1} and idfider={2}", MainVar.DateToDateFormat(dtStart.AddDays(1)), MainVar.DateToDateFormat(dtStart), idFider, MainVar.DateToDateFormat(DateTime.MaxValue)) > 0)
                        {
                            dtStart = dtStart.AddDays(1);
                            continue;
                        }
                        double valGr = dm.GetDoubleNE("select coalesce(sum(val), 0) from d_gr where idFiders={0} and dr={1} and dt>={2} and dt<{3}",
                            idFider, i, MainVar.DateToDateFormat(dtStart), MainVar.DateToDateFormat(dtStart.AddDays(1)));
                        double valGr30 = dm.GetDoubleNE("select coalesce(sum(val), 0) from d_gr30 where idFiders={0} and dr={1} and dt>={2} and dt<{3}",
                            idFider, i, MainVar.DateToDateFormat(dtStart), MainVar.DateToDateFormat(dtStart.AddDays(1)));
                        db += valGr30 - valGr;
                        dtStart = dtStart.AddDays(1);
                    }
                    // With no difference, the channel only records COMP_DAY_DR_<dr> as the day
                    // after the fixed day and is left alone.
                    db = Math.Round(db, 6, MidpointRounding.AwayFromZero);
                    if (db == 0)
                    {
                        dm.ExecCommand(showError, @"DELETE FROM t_fidersparam WHERE idfiders = {0} AND paramname = 'COMP_DAY_DR_{1}';INSERT INTO t_fidersparam(idfiders, paramname, val) VALUES ({0}, 'COMP_DAY_DR_{1}', '{2}');",
                            idFider, i, dtFix.AddDays(1).ToString(MainVar.cDTime));
                        continue;
                    }
                    // The fixed day must have 48 usable half-hours in d_gr30. A slot counts when
                    // it has a value or a non-100 rcode, and rcode 112 slots are excluded.
                    // Otherwise the channel is skipped.
                    int incpl48 = dm.GetNumberNE(@"select count(*) from d_gr30 where (val is not null or rcode<>{0}) and rcode<>{1} and idfiders={2} and dr={3} and dt>={4} and dt<{5}",
                        100, 112, idFider, i, MainVar.DateToDateFormat(dtFix), MainVar.DateToDateFormat(dtFix.AddDays(1)));
                    if (incpl48 < 48)
                    {
                        logger.ToLog(string.Format(CommonResource.cCompensationDataNotFull, dtFix, i));
                        continue;
                    }
                    cmpcalc = true;
                    logger.ToLog(String.Format(CommonResource.cCompensationMeterData, drF["nameFider"], drF["serial"], i, -db), MsgType.MSG);
                    double valEndFix = dm.GetDoubleNE("select coalesce(sum(val), 0) from d_gr30 where idFiders={0} and dr={1} and dt>={2} and dt<{3}",
                        idFider, i, MainVar.DateToDateFormat(dtFix), MainVar.DateToDateFormat(dtFix.AddDays(1)));
                    // The cap is compPerc percent of the fixed day's total. With a total of 200
                    // and 10 percent, a difference of 35 is cut to 20, while -8 stays -8.
                    double valHalf = Math.Round(valEndFix * compPerc / 100.0, 6, MidpointRounding.AwayFromZero);
                    double db0 = db;
                    if (Math.Abs(db) > valHalf)
                    {
                        db = db > 0 ? valHalf : -valHalf;
                    }
                    logger.ToLog(String.Format(CommonResource.cRealCompensationMeterData, valHalf, -db), MsgType.MSG);
                    // A positive difference lowers the fixed day and a negative one raises it. A
                    // positive difference larger than the day's total sets the day to 0.
                    if (db < 0 || valEndFix >= db)
                    {
                        valEndFix -= db;
                        // The channel is marked done only when the difference was applied in full,
                        // without capping.
                        if (db0==db){ gp[i-1] = true; }
                    }
                    else
                    {
                        valEndFix = 0;
                    }
                    // The fixed day's current d_gr rows are saved into table d_gr_<dr> so they can
                    // be restored after the refill.
                    dm.ExecQry(ds, "d_gr_" + i.ToString(), "select * from d_gr where idFiders={0} and dr={1} and dt>={2} and dt<{3}",
                        idFider, i, MainVar.DateToDateFormat(dtFix), MainVar.DateToDateFormat(dtFix.AddDays(1)));
                    // The fixed day is refilled as CurrentDay with the corrected total and rcode
                    // CompensationData, with editing of meter data allowed.
                    object res = FillMeterData(dm,idFider, idMeter, i, -100, "", dtFix, dtFix.AddDays(1), Math.Round(valEndFix, 6, MidpointRounding.AwayFromZero), MainVar.Rcode.CompensationData, showError, true);
                    if (res is string)
                    {
                        logger.ToLog((string)res, MsgType.ERROR);
                    }
                    else
                    {
                        // Before the refill commands run, the fixed day is cleared in both tables
                        // and every daily reading after the fixed day is blanked, so they are
                        // recomputed.
                        dm.ExecCommand(showError, @"
                        DELETE FROM d_gr WHERE idfiders = {0} AND dt >= {1} AND dt < {2} AND dr = {3};
                        DELETE FROM d_gr30 WHERE idfiders = {0} AND dt >= {1} AND dt < {2} AND dr = {3};",
                        idFider, MainVar.DateToDateFormat(dtFix), MainVar.DateToDateFormat(dtFix.AddDays(1)), i);
                        dm.ExecCommand(showError, @"update d_autoread set zn1=null, zn2=null, zn3=null, zn4=null, rcode=null where 
                                         idFiders={0} and dt>{1} and dr={2}", idFider, MainVar.DateToDateFormat(dtFix), i);
                        if (res != null && ((ArrayList)res).Count > 0)
                        {
                            logger.ToLog(String.Format(CommonResource.cWriteMeterData, drF["nameFider"], drF["serial"], i), MsgType.MSG);
                            dm.ExecCommand(showError, MainVar.OraBegin + string.Join(";", (string[])((ArrayList)res).ToArray(typeof(string))) + MainVar.OraEnd);
                        }
                    }
                }
                // When no channel was compensated, no copy, restore or recalculation follows.
                if (!cmpcalc) { return true; }
                dm.CopyGrToGr30(idFider, dtFix);
                ArrayList executeVal = new ArrayList();
                // Re-adds the saved d_gr rows of the fixed day with their original rcode and ind.
                // val goes in with argument 29 and val_pokaz with 30, as in the commands above.
                for (int i = 1; i <= 4; i++)
                {
                    if (ds.Tables.Contains("d_gr_" + i.ToString()))
                    {
                        dm.ExecCommand(showError, "DELETE FROM d_gr WHERE idfiders = {0} AND dt >= {1} AND dt < {2} AND dr = {3};", 
                            idFider, MainVar.DateToDateFormat(dtFix), MainVar.DateToDateFormat(dtFix.AddDays(1)), i);
                        foreach (DataRow drd0 in ds.Tables["d_gr_" + i.ToString()].Rows)
                        {
                            DateTime dt = DateTime.Parse(drd0["dt"].ToString());
                            if (drd0["val"].ToString() != "")
                            {
                                string executeSQL = MainVar.MakeExecSQL("AddToData", idFider.ToString() + ", '" + 
                                dt.ToString(MainVar.cDTime) + "', " + drd0["val"].ToString() + ", 1, 1, " + i.ToString() + ", 29, 0, 255, " + drd0["rcode"].ToString() + ", " + drd0["ind"].ToString());
                                executeVal.Add(executeSQL);
                            }
                            if (drd0["val_pokaz"].ToString() != "")
                            {
                                string executeSQL = MainVar.MakeExecSQL("AddToData", idFider.ToString() + ", '" + 
                                dt.ToString(MainVar.cDTime) + "', " + drd0["val_pokaz"].ToString() + ", 1, 1, " + i.ToString() + ", 30, 0, 255, " + drd0["rcode"].ToString() + ", " + drd0["ind"].ToString());
                                executeVal.Add(executeSQL);
                            }
                        }
                    }
                }
                if (executeVal.Count > 0)
                {
                    dm.ExecCommand(showError, MainVar.OraBegin + string.Join(";", (string[])executeVal.ToArray(typeof(string))) + MainVar.OraEnd);
                }
                //recalc
                object resr = RecalcArchiveData(dm, idMeter, idFider, 0, dtFix, 112, 2);
                // Daily readings are recomputed from the fixed day in mode 2, that is from d_gr30
                // into the plain columns.
                if (resr is string)
                {
                    logger.ToLog((string)resr, MsgType.ERROR);
                }
                if (resr != null && ((ArrayList)resr).Count > 0)
                {
                    dm.ExecCommand(showError, MainVar.OraBegin + string.Join(";", (string[])((ArrayList)resr).ToArray(typeof(string))) + MainVar.OraEnd);
                }
                // Running readings of d_gr30 are rebuilt from the fixed day.
                string qre = RecalcPakazGr(dm, idMeter, idFider, dtFix, 2);
                if (!string.IsNullOrEmpty(qre)) { dm.ExecCommand(showError, qre); }

                for (int i = 1; i <= 4; i++)
                {
                    // COMP_DAY_DR_<dr> is written only for channels whose difference was applied
                    // in full.
                    if (gp[i - 1])
                    {
                        dm.ExecCommand(showError, "DELETE FROM t_fidersparam WHERE idfiders = {0} AND paramname = 'COMP_DAY_DR_{1}';INSERT INTO t_fidersparam(idfiders, paramname, val) VALUES ({0}, 'COMP_DAY_DR_{1}', '{2}');",
                            idFider, i, dtFix.AddDays(1).ToString(MainVar.cDTime));
                    }
                }
            }
            catch (Exception ex)
            {
                logger.ToLog(ex.ToString(), MsgType.ERROR);
                return false;
            }
            return true;
        }

        #endregion
        /// <summary>
        /// Sets FIXED_DAY to dtFix for the selected fixed feeders, replacing any old value with a
        /// delete followed by an insert. Returns false after logging an exception.
        /// </summary>
        public static bool FixAllMeterData(DM dm, ecLogger logger, DateTime dtFix, string fiders)
        {
            try
            {
                string fidersWhere = "";
                if (fiders != "")
                {
                    fidersWhere = String.Format(" where f.idFiders in ({0})", string.Join(",", fiders.Split(',').Select(x => int.Parse(x.Trim()).ToString())));
                }
                DataSet ds = new DataSet();
                dm.ExecQry(ds, "fiders",
                    @"select f.idFiders, nameFider, serial, idSchet
                                            from t_fiders f
                                                join t_fidersParam p on f.idFiders=p.idFiders and p.paramName='IS_FIXED' and val='1'
                                                join t_schet s on f.idfiders=s.idfiders and {0}fGetIdSchet(f.idFiders, null)=s.idschet {1}", false, true, MainVar.FuncPrefix, fidersWhere);
                foreach (DataRow drF in ds.Tables["fiders"].Rows)
                {
                    int idFider = int.Parse(drF["idFiders"].ToString());
                    logger.ToLog(String.Format(CommonResource.cFixMeterData, drF["nameFider"], drF["serial"]), MsgType.MSG);
                    dm.ExecCommand(@"DELETE FROM t_fidersparam WHERE idfiders = {0} AND paramname = 'FIXED_DAY'", idFider);
                    dm.ExecCommand(@"INSERT INTO t_fidersparam(idfiders, paramname, val) VALUES ({0}, 'FIXED_DAY', '{1}')",
                        idFider, dtFix.ToString(MainVar.cDTime));
                }
            }
            catch (Exception ex)
            {
                logger.ToLog(ex.ToString(), MsgType.ERROR);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Collects commercial prognosis commands for the given fill, or for every active fill with
        /// FILL_TYPE '1'. It resolves each fill's channels and merges the per-channel results.
        /// </summary>
        public static object FillMeterCommPrognosis(DM dm, int idFider, int idMeter, bool showError, bool useDel=false, int idFillManual = 0, DateTime dtFrom=default(DateTime))
        {
            ArrayList fills = new ArrayList();
            if (idFillManual != 0)
            {
                fills.Add(idFillManual);
            }
            else
            {
                DataSet ds = new DataSet();
                dm.ExecQry(ds, "fill",
                    @"
                select f.idfill, namefill, typefill from t_Fillfider ff join t_fill f on ff.idfill=f.idfill left join t_fillparams fp on f.idfill=fp.idfill and fp.paramname='FILL_TYPE'
                  where isactive=1 and coalesce(fp.val, '3')='1' and idFiders={0}", false, showError, idFider);
                if (ds.Tables["fill"].Rows.Count == 0) { return CommonResource.errFillPrognosisNotFound; }
                foreach (DataRow drSettings in ds.Tables["fill"].Rows)
                {
                    fills.Add(int.Parse(drSettings["idfill"].ToString()));
                }
            }
            ArrayList result = new ArrayList();
            string resultS = "";

            foreach (int idFill in fills)
            {
                List<int> cdrs = new List<int>();
                // Channel choice: FILL_CHANNEL when positive; for a feeder of type -2 its
                // calcdatadr; otherwise the non-zero CALC_DR_IN and CALC_DR_OUT parameters.
                int calcDr = dm.GetNumberNE("select val from t_fillparams where paramname='FILL_CHANNEL' and idfill={0}", idFill);
                if (calcDr > 0) { cdrs.Add(calcDr); }
                else if (dm.GetNumberNE("select idtypefider from t_fiders where idfiders={0}", idFider) == -2)
                {
                    cdrs.Add(dm.GetNumberNE("select calcdatadr from t_fiders where idfiders={0}", idFider));
                }
                else
                {
                    string inout = dm.GetStringNE("select val from t_fidersparam where paramname='CALC_DR_IN' and idfiders={0}", idFider);
                    if (inout != "" && inout != "0") { cdrs.Add(int.Parse(inout)); }
                    inout = dm.GetStringNE("select val from t_fidersparam where paramname='CALC_DR_OUT' and idfiders={0}", idFider);
                    if (inout != "" && inout != "0") { cdrs.Add(int.Parse(inout)); }
                }
                foreach (int cdr in cdrs)
                {
                    // The per-channel worker receives MainVar.localDM, not the dm passed in.
                    object res = FillMeterCommPrognosisDr(MainVar.localDM,idFider, idMeter, cdr, showError, useDel, idFill, dtFrom);
                    if (res is string) { resultS = string.IsNullOrEmpty(resultS) ? (string)res : resultS + "\r\n" + (string)res; }
                    if (res is ArrayList && ((ArrayList)res).Count > 0)
                    {
                        result.AddRange((ArrayList)res);
                    }
                }
            }
            // Errors are only returned when no channel produced commands. With partial success the
            // error texts are dropped.
            if (result.Count == 0 && !string.IsNullOrEmpty(resultS)) { return resultS; }
            return result;
        }

        /// <summary>
        /// Writes 48 half-hour pr_val values per day into d_gr30 from the last prognosed point to
        /// the configured horizon. It ends with a calclossandparam call over that range.
        /// </summary>
        public static object FillMeterCommPrognosisDr(DM dm, int idFider, int idMeter, int drMeter, bool showError, bool useDel, int idFill, DateTime dtFrom)
        {
            ArrayList execL = new ArrayList();

            DataSet ds = new DataSet();
            dm.ExecQry(ds, "fill", "select idfill, namefill, typefill from t_fill where idfill={0}", false, showError, idFill);
            int precision = 6;
            try
            {
                // An empty or non-numeric FILL_PRECISION makes int.Parse throw, and precision
                // stays 6.
                precision = int.Parse(dm.GetString(showError, "select val from t_fillparams where paramname='FILL_PRECISION' and idfill={0}", idFill));
            }
            catch { }

            // Rows[0] throws when the fill id does not exist. Nothing in this method catches it.
            int typeFill = int.Parse(ds.Tables["fill"].Rows[0]["typefill"].ToString());
            Recalc.TypeFill tFill = Recalc.TypeFill.Evenly;
            switch (typeFill)
            {
                case 0:
                    tFill = Recalc.TypeFill.Evenly;
                    break;
                case 1:
                    tFill = Recalc.TypeFill.PreviousPeriod;
                    break;
                case 2:
                    tFill = Recalc.TypeFill.ControlDay;
                    break;
                case 3:
                    tFill = Recalc.TypeFill.KoefGraph;
                    break;
                case 6:
                    tFill = Recalc.TypeFill.EvenlyMonth;
                    break;
                case 7:
                    tFill = Recalc.TypeFill.FromWeather;
                    break;
            }

            double valEnd = -1;
            string qs = dm.GetStringNE("select val from t_fillparams where paramname='FILL_VALUE{0}' and idfill={1}", drMeter, idFill);
            if (!string.IsNullOrEmpty(qs))
            {
                // TryParse sets valEnd to 0 when the text is not a number, so such a value counts
                // as a zero total instead of "no total".
                double.TryParse(qs, out valEnd);
            }
            if ((tFill == Recalc.TypeFill.Evenly || tFill == Recalc.TypeFill.EvenlyMonth) && valEnd == -1)
            {
                return CommonResource.errNoNeedFill1;
            }
            if (tFill == Recalc.TypeFill.KoefGraph && valEnd == -1)
            {
                return CommonResource.errNoNeedFill2;
            }

            string fillParam = "";
            switch (tFill)
            {
                case Recalc.TypeFill.PreviousPeriod:
                    fillParam = dm.GetString(showError, "select val from t_fillparams where paramname='PERIOD_TYPE' and idfill={0}", idFill);
                    break;
                case Recalc.TypeFill.ControlDay:
                    fillParam = dm.GetString(showError, "select val from t_fillparams where paramname='DATE_TYPE' and idfill={0}", idFill);
                    break;
                case Recalc.TypeFill.KoefGraph:
                    fillParam = dm.GetString(showError, "select val from t_fillparams where paramname='KOEF_TYPE' and idfill={0}", idFill);
                    break;
                case Recalc.TypeFill.FromWeather:
                    fillParam = dm.GetString(showError, "select val from t_fillparams where paramname='SPECIFIED_POINT' and idfill={0}", idFill);
                    break;
            }

            #region Нахождение даты, от которой уже есть прогноз

            // Rewriting starts at dtFrom or today when useDel is set. With USE_REWRITE '1' it
            // starts two hours after the current time rounded by RoundUp to 60 minutes.
            DateTime dtFrom30 = DateTime.MinValue;
            if (useDel)
            {
                if (dtFrom != DateTime.MinValue)
                {
                    dtFrom30 = dtFrom;
                }
                else
                {
                    dtFrom30 = DateTime.Today;
                }
            }
            else if (dm.GetStringNE("select val from t_fillparams where paramname='USE_REWRITE' and idfill={0}", idFill)=="1")
            {
                DateTime dtnow = ClassExtentions.RoundUp(DateTime.Now, new TimeSpan(0, 60, 0));
                dtFrom30 = dtnow.AddHours(2);
            }
            if (dtFrom30 != DateTime.MinValue)
            {
                // Rows holding only a prognosis are deleted. Rows with actual data keep their data
                // and only lose pr_val.
                dm.ExecCommandNE("delete from d_gr30 where idFiders = {0} and dr = {1} and dt>={2} and real_val is null and val_pokaz is null", idFider, drMeter, MainVar.DateToDateTimeFormat(dtFrom30));
                dm.ExecCommandNE("update d_gr30 set pr_val=null where idFiders = {0} and dr = {1} and dt>={2}", idFider, drMeter, MainVar.DateToDateTimeFormat(dtFrom30));
            }
            DateTime lastCalcDate;
            DateTime lastCalcDate30;
            // An explicit dtFrom is the start. Otherwise the start is the last pr_val: a final
            // slot of the day moves to the next midnight. Any other slot restarts that day from
            // midnight, and slots already prognosed are kept.
            if (dtFrom != DateTime.MinValue)
            {
                lastCalcDate = lastCalcDate30 = dtFrom;
            }
            else
            {
                qs = dm.GetString(showError, @"select max(dt) from d_Gr30 where pr_val is not null and idFiders = {0} and dr = {1}", idFider, drMeter);
                if (qs != "")
                {
                    lastCalcDate30 = DateTime.Parse(qs);
                    if (lastCalcDate30.Date != lastCalcDate30.AddMinutes(30).Date)
                    {
                        lastCalcDate = lastCalcDate30.Date.AddDays(1);
                        lastCalcDate30 = lastCalcDate;
                    }
                    else
                    {
                        lastCalcDate = lastCalcDate30.AddMinutes(30);
                        lastCalcDate30 = lastCalcDate30.Date;
                    }
                }
                else
                {
                    lastCalcDate = DateTime.Today;
                    lastCalcDate30 = lastCalcDate;
                }
            }
            #endregion
            #region Нахождение периода прогнозирования
            // PROGNOSIS_DEEP sets the horizon: 1 is tomorrow, 2 two days ahead, 3 the first of
            // next month, 4 eight days ahead, 5 PROGNOSIS_DEEP_NUM days ahead. Other values leave
            // MinValue and end in errAllDataExists.
            int progType = dm.GetNumberNE("select val from t_fillparams where paramname='PROGNOSIS_DEEP' and idfill={0}", idFill);
            DateTime endPD = DateTime.MinValue;

            switch (progType)
            {
                case 1:
                    endPD = DateTime.Today.AddDays(1);
                    break;
                case 2:
                    endPD = DateTime.Today.AddDays(2);
                    break;
                case 3:
                    // For option 3, subtracting Day-1 days gives the first of this month, and
                    // adding a month gives the first of the next.
                    endPD = DateTime.Today.AddDays(-DateTime.Today.Day + 1).AddMonths(1);
                    break;
                case 4:
                    endPD = DateTime.Today.AddDays(8);
                    break;
                case 5:
                    int progTypeDays2 = dm.GetNumberNE("select val from t_fillparams where paramname='PROGNOSIS_DEEP_NUM' and idfill={0}", idFill);
                    endPD = DateTime.Today.AddDays(progTypeDays2);
                    break;
            }
            if (lastCalcDate30 >= endPD)
            {
                return CommonResource.errAllDataExists;
            }
            #endregion

            DateTime dt1 = lastCalcDate30;
            while (dt1 < endPD)
            {
                double val = valEnd;
                if (tFill == Recalc.TypeFill.EvenlyMonth)
                {
                    val = Math.Round(valEnd / DateTime.DaysInMonth(dt1.Year, dt1.Month), precision, MidpointRounding.AwayFromZero);
                }
                // Existing ordinary (h25=0) prognosis values of the day are subtracted from the
                // day total, so only the rest is spread.
                int beforeCsvCnt = dm.GetNumberNE("select count(*) from d_gr30 where pr_val is not null and idfiders={0} and dt>={1} and dt<{2} and dr={3} and h25=0",
                    idFider, MainVar.DateToDateFormat(dt1), MainVar.DateToDateFormat(dt1.AddDays(1)), drMeter);
                if (beforeCsvCnt > 0)
                {
                    double csv = dm.GetDoubleNE("select sum(pr_val) from d_gr30 where idfiders={0} and dt>={1} and dt<{2} and dr={3} and h25=0",
                    idFider, MainVar.DateToDateFormat(dt1), MainVar.DateToDateFormat(dt1.AddDays(1)), drMeter);
                    if (val > csv) { val -= csv; } else { val = 0; }
                }

                #region алгоритмы прогнозирования

                double[] indVals = new double[48];
                for (int j = 0; j < 48; j++) { indVals[j] = -1; }
                double fixedValEnd30 = -1;
                double fixedValBegin30 = -1;
                switch (tFill)
                {
                    case Recalc.TypeFill.Evenly:
                    case Recalc.TypeFill.EvenlyMonth:
                        // Even weights over the slots still missing a prognosis. With 6 present,
                        // each gets 1/42.
                        for (int j = 0; j < 48; j++) { indVals[j] = 1.0 / (48 - beforeCsvCnt); }
                        break;

                    case Recalc.TypeFill.PreviousPeriod:
                        // The reference data ends at the last real value, excluding rcode 110,
                        // before the prognosed day. A final slot of a day makes that day usable,
                        // otherwise the previous one is used.
                        qs = dm.GetString(showError, "select max(dt) from d_Gr30 where real_val is not null and rcode<>{3} and idFiders = {0} and dr = {1} and dt<{2}", idFider, drMeter, MainVar.DateToDateFormat(dt1), 110);
                        DateTime endDataDate;
                        if (qs != "")
                        {
                            endDataDate = DateTime.Parse(qs);
                            if (endDataDate.Date != endDataDate.AddMinutes(30).Date)
                            {
                                endDataDate = endDataDate.Date;
                            }
                            else
                            {
                                endDataDate = endDataDate.Date.AddDays(-1);
                            }
                        }
                        else
                        {
                            return CommonResource.errNoDataForFill;
                        }
                        DateTime curDate = DateTime.MinValue;
                        int days = 1;//for 5
                        // Options "0" to "3" pick a reference day as in FillMeterData. Options "4"
                        // and "5" average DAY_CNT days going back from the last complete day.
                        switch (fillParam)
                        {
                            case "0":
                                curDate = endDataDate;
                                break;
                            case "1":
                                curDate = dt1;
                                while (curDate > endDataDate)
                                {
                                    curDate = curDate.AddDays(-7);
                                }
                                break;
                            case "2":
                                curDate = dt1;
                                while (curDate > endDataDate)
                                {
                                    curDate = curDate.AddMonths(-1);
                                }
                                break;
                            case "3":
                                curDate = DateTime.Parse(dm.GetString(showError, "select val from t_fillparams where paramname='SELECTED_DATE' and idfill={0}", idFill));
                                break;
                            case "4":
                                curDate = endDataDate;
                                days = int.Parse(dm.GetString(showError, "select val from t_fillparams where paramname='DAY_CNT' and idfill={0}", idFill));
                                break;
                            case "5":
                                curDate = endDataDate;
                                days = int.Parse(dm.GetString(showError, "select val from t_fillparams where paramname='DAY_CNT' and idfill={0}", idFill));
                                break;
                        }
                        // Option "5" averages complete days that match dt1 by weekday, or by
                        // calendar day type when CALENDAR_DENOM is set. It steps back one week at
                        // a time within 150 days.
                        if (fillParam == "5")
                        {
                            for (int j = 0; j < 48; j++) { indVals[j] = 0; }
                            int d = days;
                            int ndays = 0;
                            string calendarDenom = dm.GetStringNE(@"select val from t_fillparams where paramname='CALENDAR_DENOM' and idfill={0}", idFill);
                            int daytype = 0;
                            if (string.IsNullOrEmpty(calendarDenom))
                            {
                                calendarDenom = "NO_CALENDAR";
                            }
                            else
                            {
                                // When the calendar has no entry for dt1, the same weekday is
                                // used. A type 1 weekday aligns to Sunday, a type 0 Saturday to
                                // Friday, a type 0 Sunday to Monday, and anything else to the same
                                // weekday.
                                daytype = dm.GetNumberNE(@"select daytype from t_calendar where calendardenom='{0}' and dt={1}", calendarDenom, MainVar.DateToDateFormat(dt1));
                                if (daytype == int.MinValue)
                                {
                                    calendarDenom = "NO_CALENDAR";
                                    while (curDate.DayOfWeek != dt1.DayOfWeek) { curDate = curDate.AddDays(-1); }
                                }
                                else if (daytype == 1 && dt1.DayOfWeek != DayOfWeek.Saturday && dt1.DayOfWeek != DayOfWeek.Sunday)
                                {
                                    while (curDate.DayOfWeek != DayOfWeek.Sunday) { curDate = curDate.AddDays(-1); }
                                }
                                else if (daytype == 0 && dt1.DayOfWeek == DayOfWeek.Saturday)
                                {
                                    while (curDate.DayOfWeek != DayOfWeek.Friday) { curDate = curDate.AddDays(-1); }
                                }
                                else if (daytype == 0 && dt1.DayOfWeek == DayOfWeek.Sunday)
                                {
                                    while (curDate.DayOfWeek != DayOfWeek.Monday) { curDate = curDate.AddDays(-1); }
                                }
                                else
                                {
                                    while (curDate.DayOfWeek != dt1.DayOfWeek) { curDate = curDate.AddDays(-1); }
                                }
                            }
                            while (d > 0 && (dt1 - curDate).TotalDays < 150)
                            {
                                // A week whose calendar day type differs from dt1's is skipped and
                                // still uses up one of the DAY_CNT tries.
                                if (calendarDenom != "NO_CALENDAR" && dm.GetNumberNE(@"select daytype from t_calendar where calendardenom='{0}' and dt={1}", calendarDenom, MainVar.DateToDateFormat(curDate)) != daytype)
                                { curDate = curDate.AddDays(-7); d--; continue; }
                                double sm = dm.GetDoubleNE("select count(real_val) from d_gr30 where idfiders={0} and dt>={1} and dt<{2} and dr={3} and h25=0 and real_val is not null and rcode<>{4}",
                                    idFider, MainVar.DateToDateFormat(curDate), MainVar.DateToDateFormat(curDate.AddDays(1)), drMeter, 110);
                                // Only days with all 48 real values, excluding rcode 110, enter
                                // the average.
                                if (sm == 48)
                                {
                                    sm = dm.GetDoubleNE("select sum(real_val) from d_gr30 where idfiders={0} and dt>={1} and dt<{2} and dr={3} and h25=0 and real_val is not null",
                                        idFider, MainVar.DateToDateFormat(curDate), MainVar.DateToDateFormat(curDate.AddDays(1)), drMeter);

                                    DataSet d2 = new DataSet();
                                    dm.ExecQry(d2, "gr",
                                        "select real_val, ind from d_gr30 where idfiders={0} and dt>={1} and dt<{2} and dr={3} and h25=0 order by ind",
                                        idFider, MainVar.DateToDateFormat(curDate), MainVar.DateToDateFormat(curDate.AddDays(1)), drMeter);
                                    foreach (DataRow dr in d2.Tables["gr"].Rows)
                                    {
                                        int ind = int.Parse(dr["ind"].ToString());
                                        if (valEnd == -1)
                                        {
                                            if (dr["real_val"].ToString() == "") { indVals[ind - 1] += 0; }
                                            else { indVals[ind - 1] += double.Parse(dr["real_val"].ToString().Replace(',', '.')); }
                                        }
                                        else
                                        {
                                            if (sm == 0)
                                            {
                                                indVals[ind - 1] += 1.0 / d2.Tables["gr"].Rows.Count;
                                            }
                                            else
                                            {
                                                if (dr["real_val"].ToString() == "") { indVals[ind - 1] += 0; }
                                                else { indVals[ind - 1] += Math.Round(double.Parse(dr["real_val"].ToString().Replace(',', '.')) / sm, precision, MidpointRounding.AwayFromZero); }
                                            }
                                        }
                                    }
                                    ndays++;
                                    curDate = curDate.AddDays(-7);
                                    d--;
                                }
                                else
                                {
                                    curDate = curDate.AddDays(-7);
                                    d--;
                                }
                            }
                            // Divides the accumulated weights by the number of days used. If no
                            // day qualified, every slot becomes -1 and nothing is written for this
                            // day.
                            for (int j = 0; j < 48; j++) { indVals[j] = ndays == 0 ? -1 : Math.Round(indVals[j] / ndays, precision, MidpointRounding.AwayFromZero); }
                        }

                        else if (fillParam == "4")
                        {
                            // Option "4" averages DAY_CNT consecutive earlier days within 90 days.
                            // Zero-sum days are passed over without using up a try.
                            for (int j = 0; j < 48; j++) { indVals[j] = 0; }
                            int d = days;
                            while (d > 0 && (dt1 - curDate).TotalDays < 90)
                            {
                                double sm = dm.GetDoubleNE("select sum(real_val) from d_gr30 where idfiders={0} and dt>={1} and dt<{2} and dr={3} and h25=0",
                                    idFider, MainVar.DateToDateFormat(curDate), MainVar.DateToDateFormat(curDate.AddDays(1)), drMeter);
                                if (sm == 0)
                                {
                                    curDate = curDate.AddDays(-1);
                                    continue;
                                }

                                DataSet d2 = new DataSet();
                                dm.ExecQry(d2, "gr",
                                    "select real_val, ind from d_gr30 where idfiders={0} and dt>={1} and dt<{2} and dr={3} and h25=0 order by ind",
                                    idFider, MainVar.DateToDateFormat(curDate), MainVar.DateToDateFormat(curDate.AddDays(1)), drMeter);
                                foreach (DataRow dr in d2.Tables["gr"].Rows)
                                {
                                    int ind = int.Parse(dr["ind"].ToString());
                                    if (valEnd == -1)
                                    {
                                        if (dr["real_val"].ToString() == "") { indVals[ind - 1] += 0; }
                                        else { indVals[ind - 1] += double.Parse(dr["real_val"].ToString().Replace(',', '.')); }
                                    }
                                    else
                                    {
                                        if (sm == 0)
                                        {
                                            indVals[ind - 1] += 1.0 / d2.Tables["gr"].Rows.Count;
                                        }
                                        else
                                        {
                                            if (dr["real_val"].ToString() == "") { indVals[ind - 1] += 0; }
                                            else { indVals[ind - 1] += Math.Round(double.Parse(dr["real_val"].ToString().Replace(',', '.')) / sm, precision, MidpointRounding.AwayFromZero); }
                                        }
                                    }
                                }
                                curDate = curDate.AddDays(-1);
                                d--;
                            }
                            // The sum is divided by the number of days actually used, DAY_CNT
                            // minus the tries left.
                            for (int j = 0; j < 48; j++) { if (indVals[j] != -1) { indVals[j] /= days - d; } }
                        }
                        else
                        {
                            // Options "0" to "3" use the single reference day chosen above.
                            DataSet d2 = new DataSet();
                            dm.ExecQry(d2, "gr",
                                "select real_val, ind from d_gr30 where idfiders={0} and dt>={1} and dt<{2} and dr={3} and h25=0 order by ind",
                                idFider, MainVar.DateToDateFormat(curDate), MainVar.DateToDateFormat(curDate.AddDays(1)), drMeter);
                            double sm = 0;
                            sm = dm.GetDoubleNE("select sum(real_val) from d_gr30 where idfiders={0} and dt>={1} and dt<{2} and dr={3} and h25=0",
                                idFider, MainVar.DateToDateFormat(curDate), MainVar.DateToDateFormat(curDate.AddDays(1)), drMeter);
                            foreach (DataRow dr in d2.Tables["gr"].Rows)
                            {
                                int ind = int.Parse(dr["ind"].ToString());
                                if (valEnd == -1)
                                {
                                    if (dr["real_val"].ToString() == "") { indVals[ind - 1] = 0; }
                                    else { indVals[ind - 1] = double.Parse(dr["real_val"].ToString().Replace(',', '.')); }
                                }
                                else
                                {
                                    if (sm == 0)
                                    {
                                        indVals[ind - 1] = 1.0 / d2.Tables["gr"].Rows.Count;
                                    }
                                    else
                                    {
                                        if (dr["real_val"].ToString() == "") { indVals[ind - 1] = 0; }
                                        else { indVals[ind - 1] = Math.Round(double.Parse(dr["real_val"].ToString().Replace(',', '.')) / sm, precision, MidpointRounding.AwayFromZero); }
                                    }
                                }
                            }
                        }
                        break;

                    case Recalc.TypeFill.ControlDay:
                        // Shape of the latest control date of the configured type before the
                        // prognosed day. A zero-sum day gives equal weights.
                        qs = dm.GetString(showError, "select max(dateval) from t_vocdate where idtypedate={0} and dateval<{1}", fillParam, MainVar.DateToDateFormat(dt1));
                        if (qs == "")
                        {
                            return CommonResource.errControlDateNotFound;
                        }
                        DateTime lastFillDate = DateTime.Parse(qs);

                        DataSet d1 = new DataSet();
                        dm.ExecQry(d1, "gr",
                            "select real_val, ind from d_gr30 where idfiders={0} and dt>={1} and dt<{2} and dr={3} and h25=0 order by ind",
                            idFider, MainVar.DateToDateFormat(lastFillDate), MainVar.DateToDateFormat(lastFillDate.AddDays(1)), drMeter);
                        double sm1 = dm.GetDoubleNE("select sum(real_val) from d_gr30 where idfiders={0} and dt>={1} and dt<{2} and dr={3} and h25=0",
                            idFider, MainVar.DateToDateFormat(lastFillDate), MainVar.DateToDateFormat(lastFillDate.AddDays(1)), drMeter);
                        foreach (DataRow dr in d1.Tables["gr"].Rows)
                        {
                            int ind = int.Parse(dr["ind"].ToString());
                            if (valEnd == -1)
                            {
                                if (dr["real_val"].ToString() == "") { indVals[ind - 1] = 0; }
                                else { indVals[ind - 1] = double.Parse(dr["real_val"].ToString().Replace(',', '.')); }
                            }
                            else
                            {
                                if (sm1 == 0)
                                {
                                    indVals[ind - 1] = 1.0 / d1.Tables["gr"].Rows.Count;
                                }
                                else
                                {
                                    if (dr["real_val"].ToString() == "") { indVals[ind - 1] = 0; }
                                    else { indVals[ind - 1] = Math.Round(double.Parse(dr["real_val"].ToString().Replace(',', '.')) / sm1, precision, MidpointRounding.AwayFromZero); }
                                }
                            }
                        }
                        break;

                    case Recalc.TypeFill.KoefGraph:
                        qs = dm.GetString(showError, "select max(dt) from t_pntkoef where idTypeKoef={0} and dt<={1}", fillParam, MainVar.DateToDateFormat(dt1));
                        if (qs == "")
                        {
                            return CommonResource.errKoefNotFound;
                        }
                        DateTime lastKoefDate = DateTime.Parse(qs);

                        DataSet d5 = new DataSet();
                        dm.ExecQry(d5, "data", "select val from t_pntkoef where idTypeKoef={0} and dt={1} order by h_num", fillParam, MainVar.DateToDateFormat(lastKoefDate));
                        // Each of the 24 hourly coefficients is split equally over its two
                        // half-hours.
                        for (int j = 0; j < 24; j++) { for (int jj = 0; jj < 2; jj++) { indVals[j * 2 + jj] = double.Parse(d5.Tables["data"].Rows[j]["val"].ToString()) / 2; } }
                        break;
                    case Recalc.TypeFill.FromWeather:
                        List<Solar.ForecastData> tempRes = null;
                        List<Solar.CloudsData> cloudRes = null;
                        int idmeteo = int.Parse(fillParam);
                        Solar.SolarGeneration sg = new Solar.SolarGeneration();
                        // Forecast from the Solar generator at 30-minute steps, starting from the
                        // later of lastCalcDate and dt1. The UseFactData option is set from how
                        // that start date compares with a fixed threshold.
                        int res = sg.CreateForecast(dm, idFider, idmeteo, (lastCalcDate > dt1 ? lastCalcDate : dt1), 30, ref tempRes, ref cloudRes, new Dictionary<string, string>{
                            { "UseFactData", ((lastCalcDate > dt1 ? lastCalcDate : dt1).Date <= new DateTime(2021, 1, 1)).ToString() } });
                        if (res != 0)
                        {
                            return "Ошибка генерации прогноза по метеоданным! ("+res+")";
                        }
                        // Ordinary points fill the slot of their half-hour, counted from midnight.
                        // Repeated-hour (is25) points are kept apart: the one at half-hour 6 goes
                        // to fixedValBegin30, the others to fixedValEnd30.
                        foreach (Solar.ForecastData data in tempRes)
                        {
                            int halfhourcnt = (data.dt.Hour * 60 + data.dt.Minute) / 30;
                            if (data.is25 == 1)
                            {
                                if (halfhourcnt == 8 - 2)
                                {
                                    fixedValBegin30 = Math.Round(data.val, precision, MidpointRounding.AwayFromZero);
                                }
                                else
                                {
                                    fixedValEnd30 = Math.Round(data.val, precision, MidpointRounding.AwayFromZero);
                                }
                            }
                            else
                            {
                                indVals[halfhourcnt] = Math.Round(data.val, precision, MidpointRounding.AwayFromZero);
                            }
                        }
                        break;
                }
                #endregion

                double valAmmount = 0;
                for (int i = 1; i <= 48; i++)
                {
                    // On a day ClassExtentions.isWinterToSummer reports, slots 7 and 8 are skipped
                    // and get no row.
                    if (ClassExtentions.isWinterToSummer(dt1))
                    {
                        if (i == 8 - 1 || i == 8) { dt1 = dt1.AddMinutes(30); continue; }
                    }
                    
                    if (indVals[i - 1] == -1)
                    {
                        dt1 = dt1.AddMinutes(30); continue;
                    }
                    // With a total, each slot is total x weight. Without one (valEnd -1), the
                    // weight is taken as the value itself.
                    double val30 = Math.Round(val * indVals[i - 1], precision, MidpointRounding.AwayFromZero);
                    if (valEnd == -1)
                    {
                        val30 = Math.Round(indVals[i - 1], precision, MidpointRounding.AwayFromZero);
                    }
                    // Slot 48 takes the remainder of the day's total, so rounding does not change
                    // the day's sum.
                    if (valEnd != -1 && i == 48)
                    {
                        if (tFill == Recalc.TypeFill.EvenlyMonth)
                        {
                            val30 = Math.Round(valEnd / DateTime.DaysInMonth(dt1.Year, dt1.Month) - valAmmount, precision, MidpointRounding.AwayFromZero);
                        }
                        else
                        {
                            val30 = Math.Round(valEnd - valAmmount, precision, MidpointRounding.AwayFromZero);
                        }
                    }
                    // A slot that already has a prognosis is only counted into the running sum.
                    if (beforeCsvCnt > 0 && dm.GetNumberNE("select count(*) from d_gr30 where pr_val is not null and idfiders={0} and dt={1} and dr={2} and ind={3} and h25=0",
                                      idFider, MainVar.DateToDateTimeFormatNoZone(dt1), drMeter, i) > 0)
                    {
                        valAmmount = Math.Round(valAmmount + val30, precision, MidpointRounding.AwayFromZero);
                        dt1 = dt1.AddMinutes(30);
                    }
                    else
                    {
                        if (val30 < 0) { val30 = 0; }
                        // Two commands per slot: the insert adds a placeholder row with rcode 113
                        // only when none exists, and the update then sets pr_val. Existing rows
                        // keep their other columns.
                        string executeSQL = string.Format("insert into d_gr30 select null,null,null,null,{4},{0},{1},{2},{3},0,100,null where not exists (select 1 from d_gr30 where idfiders={0} and dt={1} and ind={2} and dr={3} and h25=0)", idFider, MainVar.DateToDateTimeFormatNoZone(dt1), i, drMeter, 113);
                        execL.Add(executeSQL);
                        executeSQL = string.Format("update d_gr30 set pr_val={0} where idfiders={1} and dt={2} and dr={3} and ind={4} and h25=0", val30, idFider, MainVar.DateToDateTimeFormatNoZone(dt1), drMeter, i);
                        execL.Add(executeSQL);
                        valAmmount = Math.Round(valAmmount + val30, precision, MidpointRounding.AwayFromZero);

                        // On a day isSummerToWinter reports, slots 7 and 8 also get an h25=1 row
                        // carrying the weather forecast's repeated-hour values, when those exist.
                        if (ClassExtentions.isSummerToWinter(dt1))
                        {
                            if ((i == 8-1 && fixedValBegin30 != -1) || (i == 8 && fixedValEnd30 != -1))
                            {
                                double vf30 = (i == 8 - 1 ? fixedValBegin30 : fixedValEnd30);
                                executeSQL = string.Format("insert into d_gr30 select null,null,null,null,{4},{0},{1},{2},{3},1,100,null where not exists (select 1 from d_gr30 where idfiders={0} and dt={1} and ind={2} and dr={3} and h25=1)", idFider, MainVar.DateToDateTimeFormatNoZone(dt1), i, drMeter, 113);
                                execL.Add(executeSQL);
                                executeSQL = string.Format("update d_gr30 set pr_val={0} where idfiders={1} and dt={2} and dr={3} and ind={4} and h25=1", vf30, idFider, MainVar.DateToDateTimeFormatNoZone(dt1), drMeter, i);
                                execL.Add(executeSQL);
                                valAmmount = Math.Round(valAmmount + vf30, precision, MidpointRounding.AwayFromZero);
                            }
                        }
                        dt1 = dt1.AddMinutes(30);
                    }
                }
            }
            // Appended last, so it runs after all pr_val updates of the batch, over the whole
            // prognosed range.
            string qc= string.Format("select calclossandparam({0}, {1} ,{2})", idFider, MainVar.DateToDateTimeFormatNoZone(lastCalcDate30), MainVar.DateToDateTimeFormatNoZone(endPD));
            execL.Add(qc);
            return execL;
        }

        /// <summary>
        /// Extends a channel past its last real interval with the average of its latest intervals.
        /// It replaces every later d_gr row of the channel and writes rcode 111 values up to a
        /// boundary chosen by PROGNOSIS_TYPE.
        /// </summary>
        public static object FillMeterTechPrognosis(DM dm, int idFider, int idMeter, int drMeter, bool showError)
        {
            lock (lockObj)
            {
                ArrayList execL = new ArrayList();

                int idFill;
                int precision = 6;
                DataSet ds = new DataSet();
                dm.ExecQry(ds, "fill",
                    @"select f.idfill, namefill, typefill from t_fill f, t_fillfider ff where f.isactive=1 and f.typefill=4 and f.idFill=ff.idFill and ff.idfiders = {0}", false, showError, idFider);
                if (ds.Tables["fill"].Rows.Count > 0)
                {
                    idFill = int.Parse(ds.Tables["fill"].Rows[0]["idfill"].ToString());
                    try
                    {
                        precision = int.Parse(dm.GetString(showError, "select val from t_fillparams where paramname='FILL_PRECISION' and idfill={0}", idFill));
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    return CommonResource.errFillPrognosisNotFound;
                }

                string progType = dm.GetString(showError, "select val from t_fillparams where paramname='PROGNOSIS_TYPE' and idfill={0}", idFill);
                int progLine = dm.GetNumberNE("select val from t_fillparams where paramname='PROGNOSIS_ANALYSIS' and idfill={0}", idFill);
                int progFillCount = dm.GetNumberNE("select val from t_fillparams where paramname='PROGNOSIS_FILL' and idfill={0}", idFill);
                // A missing PROGNOSIS_FILL counts as 0 intervals for type "3".
                if (progFillCount == int.MinValue) { progFillCount = 0; }

                int hStep = dm.GetNumberNE("select value from t_schet s, sp_grcom sp where s.idGrcom=sp.idGrcom and idSchet={0}", idMeter);
                DateTime lastCalcDate;
                // The anchor is the last non-null interval that is not itself an earlier
                // extrapolation (rcode 111).
                string qs = dm.GetString(showError, "select max(dt) from d_Gr where val is not null and idFiders = {0} and dr = {1} and rcode<>{2}", idFider, drMeter, 111);
                if (qs != "")
                {
                    lastCalcDate = DateTime.Parse(qs);
                }
                else
                {
                    return CommonResource.errNoDataForPrognosis;
                }

                // "0" runs to the next half-hour mark, "1" to the next full hour, "2" to the next
                // midnight, "3" for PROGNOSIS_FILL intervals. With a 5-minute step and a last
                // interval at 10:10, type "0" writes 10:15, 10:20 and 10:25.
                DateTime endPD = lastCalcDate.AddMinutes(hStep);
                switch (progType)
                {
                    case "0":
                        while (endPD.Minute != 30 && endPD.Minute != 0) { endPD = endPD.AddMinutes(hStep); }
                        break;
                    case "1":
                        while (endPD.Minute != 0) { endPD = endPD.AddMinutes(hStep); }
                        break;
                    case "2":
                        while (endPD.Hour != 0) { endPD = endPD.AddMinutes(hStep); }
                        break;
                    case "3":
                        endPD = endPD.AddMinutes(hStep * progFillCount);
                        break;
                }

                // If the first new interval already sits on the boundary, for example a last
                // interval at 10:25 with type "0", there is nothing to add.
                if (lastCalcDate.AddMinutes(hStep) >= endPD)
                {
                    return CommonResource.errAllDataExists;
                }
                // Average of the last PROGNOSIS_ANALYSIS intervals, in the window (last - n*step,
                // last]. Three values 1.2, 1.5 and 1.8 give 1.5.
                double valAm = dm.GetDoubleNE("select sum(val) from d_gr where idfiders={0} and dr={1} and dt>{2} and dt<={3}",
                    idFider, drMeter, MainVar.DateToDateTimeFormat(lastCalcDate.AddMinutes(-hStep * progLine)), MainVar.DateToDateTimeFormat(lastCalcDate));
                valAm = Math.Round(valAm / progLine, precision, MidpointRounding.AwayFromZero);
                DateTime dt = lastCalcDate.AddMinutes(hStep);

                // Every later row of the channel is removed, not only the rows up to the boundary,
                // so older extrapolations do not remain beyond it.
                execL.Add(string.Format("delete from d_gr where  idfiders={0} and dr={1} and dt>={2}", idFider, drMeter, MainVar.DateToDateTimeFormat(dt)));
                while (dt < endPD)
                {
                    // 1-based index of the interval within its day. 10:15 with a 5-minute step is
                    // 615/5+1 = 124.
                    int ind = (dt.Hour * 60 + dt.Minute) / hStep + 1;
                    string executeSQL = MainVar.MakeExecSQL("AddToData", idFider.ToString() + ", '" + dt.ToString(MainVar.cDTime) + "', " + valAm.ToString() + ", 1, 1, " + drMeter.ToString() + ", 29, 0, 255, 111, " + ind.ToString());
                    execL.Add(executeSQL);

                    dt = dt.AddMinutes(hStep);
                }

                return execL;
            }
        }

        /// <summary>
        /// Builds an intelligent prognosis for the feeder's CALC_DR_IN and CALC_DR_OUT channels.
        /// The first error text aborts and is returned.
        /// </summary>
        public static object FillMeterIntelligencePrognosis(DM dm, int idFider, DateTime dtStart, DateTime dtEnd, double consumption, bool showError, bool useDel=false)
        {
            List<int> cdrs = new List<int>();
            string inout = dm.GetStringNE("select val from t_fidersparam where paramname='CALC_DR_IN' and idfiders={0}", idFider);
            if (inout != "" && inout != "0") { cdrs.Add(int.Parse(inout)); }
            inout = dm.GetStringNE("select val from t_fidersparam where paramname='CALC_DR_OUT' and idfiders={0}", idFider);
            if (inout != "" && inout != "0") { cdrs.Add(int.Parse(inout)); }

            ArrayList result = new ArrayList();
            foreach (int cdr in cdrs)
            {
                object res = FillMeterIntelligencePrognosisDr(dm, idFider, cdr, dtStart, dtEnd, consumption, showError, useDel);
                if (res is string) { return res; }
                ArrayList resL = res as ArrayList;
                if (resL != null && resL.Count > 0)
                {
                    result.AddRange(resL);
                }
            }
            return result;
        }

        /// <summary>
        /// Builds a weekday profile from the four weeks before the last real data and spreads
        /// consumption over [dtStart, dtEnd) by weekday weight. It writes 48 pr_val slots per day.
        /// useRequest writes to scratch channel 11111 instead.
        /// </summary>
        public static object FillMeterIntelligencePrognosisDr(DM dm, int idFider, int drMeter, DateTime dtStart, DateTime dtEnd, double consumption, bool showError, bool useDel=false, bool useRequest=false)
        {
            ArrayList execL = new ArrayList();
            #region алгоритмы прогнозирования
            int precision = 2;
            if (useDel)
            {
                // The scratch channel is cleared completely for the range, because its rows carry
                // nothing but the prognosis.
                if (useRequest) { 
                    string executeSQL = string.Format("delete from d_gr30 where idFiders = {0} and dr = 11111 and dt>={1} and dt<{2}", idFider, MainVar.DateToDateFormat(dtStart), MainVar.DateToDateFormat(dtEnd));
                    execL.Add(executeSQL);
                }
                else
                {
                    string executeSQL = string.Format("delete from d_gr30 where idFiders = {0} and dr = {1} and dt>={2} and dt<{3} and real_val is null and val_pokaz is null", idFider, drMeter, MainVar.DateToDateFormat(dtStart), MainVar.DateToDateFormat(dtEnd));
                    execL.Add(executeSQL);
                    executeSQL = string.Format("update d_gr30 set pr_val=null where idFiders = {0} and dr = {1} and dt>={2} and dt<{3}", idFider, drMeter, MainVar.DateToDateFormat(dtStart), MainVar.DateToDateFormat(dtEnd));
                    execL.Add(executeSQL);
                }
            }
            DateTime lastCalcDate;
            // The profile window ends at the last day with real data before dtStart. A final slot
            // makes that day usable, otherwise the window stops at its midnight.
            string qs = dm.GetString(showError, "select max(dt) from d_Gr30 where real_val is not null and idFiders = {0} and dr = {1} and dt<{2}", idFider, drMeter, MainVar.DateToDateFormat(dtStart));
            if (qs != "")
            {
                lastCalcDate = DateTime.Parse(qs);
                if (lastCalcDate.Date != lastCalcDate.AddMinutes(30).Date)
                {
                    lastCalcDate = lastCalcDate.Date.AddDays(1);
                }
                else
                {
                    lastCalcDate = lastCalcDate.Date;
                }
            }
            else
            {                
                return CommonResource.errNoDataForFill;
            }
            // 28 days hold exactly four of each weekday, which is why absolute slot values are
            // divided by 4.
            DateTime dtStart30 = lastCalcDate.AddDays(-28);
            double[,] indVals = new double[7, 49];
            double totalDaysSM = 0;
            for (int i = 0; i < 7; i++)
            {
                for (int j = 0; j < 48; j++) { indVals[i, j] = -1; }
                // EXTRACT(DOW) counts Sunday as 0, like .NET DayOfWeek, so row i matches the day
                // numbers used below.
                double daySM = dm.GetDoubleNE("select sum(real_val) from d_gr30\r\n                                                      where idfiders = {0} and dr = {1} and dt >= {2} and dt < {3} and EXTRACT(DOW FROM dt) = {4} and h25=0",
                                                    idFider, drMeter, MainVar.DateToDateFormat(dtStart30), MainVar.DateToDateFormat(lastCalcDate), i);
                // Column 48 of each row holds that weekday's total over the four weeks.
                indVals[i, 48] = daySM; totalDaysSM += daySM;
                DataSet d2 = new DataSet();
                dm.ExecQry(d2, "gr", "select ind, sum(real_val) val from d_gr30\r\n                        where idfiders = {0} and dr = {1} and dt >= {2} and dt < {3} and EXTRACT(DOW FROM dt) = {4} and h25=0\r\n                            group by ind order by ind",
                    idFider, drMeter, MainVar.DateToDateFormat(dtStart30), MainVar.DateToDateFormat(lastCalcDate), i);
                foreach (DataRow dr in d2.Tables["gr"].Rows)
                {
                    int ind = int.Parse(dr["ind"].ToString());
                    // Without consumption, slots hold the four-week average. With consumption they
                    // hold shares of the weekday total, equal 1/48 shares on a zero-sum weekday.
                    if (consumption == -1)
                    {
                        if (dr["val"].ToString() == "") { indVals[i, ind - 1] = 0; }
                        else { indVals[i, ind - 1] = Math.Round(double.Parse(dr["val"].ToString().Replace(',', '.')) / 4, precision, MidpointRounding.AwayFromZero); }
                    }
                    else
                    {
                        if (daySM == 0)
                        {
                            indVals[i, ind - 1] = 1.0 / 48;
                        }
                        else
                        {
                            if (dr["val"].ToString() == "") { indVals[i, ind - 1] = 0; }
                            else
                            {
                                indVals[i, ind - 1] = (double.Parse(dr["val"].ToString().Replace(',', '.')) / daySM);
                            }
                        }
                    }
                }
            }
            double[] daywiseSM = new double[7];
            // Each weekday's share of the total of all weekdays.
            for (int i = 0; i < 7; i++) { daywiseSM[i] = indVals[i, 48] / totalDaysSM; }
            // find first day
            int firstD = -1;
            for (int i = 0; i < 7; i++) { if (daywiseSM[i] > 0) { firstD = i; break; } }
            // normalize to first day
            if (firstD > -1)
            {
                // Weights are made relative to the first weekday with data. The loop runs downward
                // so that the divisor changes last, when it divides itself to 1.
                for (int i = 6; i >= 0; i--) { daywiseSM[i] = daywiseSM[i] / daywiseSM[firstD]; }
            }
            // calculate max val
            double[] dayCN = new double[7];
            // dayCN counts how often each weekday occurs in the target range.
            for (DateTime dt = dtStart; dt < dtEnd; dt = dt.AddDays(1))
            {
                dayCN[(int)dt.DayOfWeek]++;
            }
            double unfixedSUM = 0;
            for (int i = 0; i < 7; i++)
            {
                unfixedSUM += daywiseSM[i] * dayCN[i];
            }
            // d is the consumption per unit weight. Two days with weights 1 and 1.5 give 2.5, so
            // 100 becomes 40 and 60.
            double d = (consumption == -1 ? -1 : consumption / unfixedSUM);
            #endregion
            DateTime dt1 = dtStart;
            double valAmmount = 0;
            while (dt1 < dtEnd)
            {
                int daynum = (int)dt1.DayOfWeek;
                #region Нахождение приблизительного значения
                double val = -1;
                
                if (consumption != -1)
                {
                    val = Math.Round(d * daywiseSM[daynum], precision, MidpointRounding.AwayFromZero);
                }
                // The last day takes the remainder of the consumption, so the days add up exactly.
                if (consumption != -1 && dt1.AddDays(1) == dtEnd)
                {
                    val = Math.Round(consumption - valAmmount, precision, MidpointRounding.AwayFromZero);
                }
                else
                {
                    valAmmount += val;
                }

                #endregion
                double val30Amm = 0;
                for (int i = 1; i <= 48; i++)
                {
                    double val30 = Math.Round(val * indVals[daynum, i - 1], precision, MidpointRounding.AwayFromZero);
                    if (val == -1)
                    {
                        val30 = indVals[daynum, i - 1];
                    }
                    // Slot 48 takes the day's remainder. Without consumption (val -1), the slots
                    // carry the averaged values unchanged.
                    if (val != -1 && i == 48)
                    {
                        val30 = Math.Round(val - val30Amm, precision, MidpointRounding.AwayFromZero);
                    }
                    if (val30 < 0) { val30 = 0; }
                    if (useRequest)
                    {
                        // In request mode the insert carries pr_val directly, since scratch rows
                        // were cleared and have no other data.
                        string executeSQL = string.Format("insert into d_gr30 select null,null,null,null,{3},{0},{1},{2},11111,0,100,{4} where not exists (select 1 from d_gr30 where idfiders={0} and dt={1} and ind={2} and dr=11111 and h25=0)", idFider, MainVar.DateToDateTimeFormat(dt1), i, 113, val30);
                        execL.Add(executeSQL);
                    }
                    else
                    {
                        string executeSQL = string.Format("insert into d_gr30 select null,null,null,null,{4},{0},{1},{2},{3},0,100,null where not exists (select 1 from d_gr30 where idfiders={0} and dt={1} and ind={2} and dr={3} and h25=0)", idFider, MainVar.DateToDateTimeFormat(dt1), i, drMeter, 113);
                        execL.Add(executeSQL);
                        executeSQL = string.Format("update d_gr30 set pr_val={0} where idfiders={1} and dt={2} and dr={3} and ind={4} and h25=0", val30, idFider, MainVar.DateToDateTimeFormat(dt1), drMeter, i);
                        execL.Add(executeSQL);
                    }
                    val30Amm = Math.Round(val30Amm + val30, precision, MidpointRounding.AwayFromZero);
                    dt1 = dt1.AddMinutes(30);
                }
            }
            // calclossandparam is queued only for the real channel, not for the scratch one.
            if (!useRequest)
            {
                string qc = string.Format("select calclossandparam({0}, {1} ,{2})", idFider, MainVar.DateToDateTimeFormatNoZone(dtStart), MainVar.DateToDateTimeFormatNoZone(dtEnd));
                execL.Add(qc);
            }
            return execL;
        }
        /// <summary>
        /// Rescales the existing real values of the range so their sum becomes the given
        /// consumption, writing the result as pr_val. With an existing total of 200 and consumption
        /// 250 the factor is 1.25, so a value of 4 becomes 5.
        /// </summary>
        public static object FillMeterExistPrognosisDr(DM dm, int idFider, int drMeter, DateTime dtStart, DateTime dtEnd, double consumption, bool showError, bool useDel = false, bool useRequest = false)
        {
            ArrayList execL = new ArrayList();
            #region алгоритмы прогнозирования
            int precision = 2;
            if (useDel)
            {
                if (useRequest)
                {
                    string executeSQL = string.Format("delete from d_gr30 where idFiders = {0} and dr = 11111 and dt>={1} and dt<{2}", idFider, MainVar.DateToDateFormat(dtStart), MainVar.DateToDateFormat(dtEnd));
                    execL.Add(executeSQL);
                }
                else
                {
                    string executeSQL = string.Format("delete from d_gr30 where idFiders = {0} and dr = {1} and dt>={2} and dt<{3} and real_val is null and val_pokaz is null", idFider, drMeter, MainVar.DateToDateFormat(dtStart), MainVar.DateToDateFormat(dtEnd));
                    execL.Add(executeSQL);
                    executeSQL = string.Format("update d_gr30 set pr_val=null where idFiders = {0} and dr = {1} and dt>={2} and dt<{3}", idFider, drMeter, MainVar.DateToDateFormat(dtStart), MainVar.DateToDateFormat(dtEnd));
                    execL.Add(executeSQL);
                }
            }
            double existCnsmption = dm.GetDoubleNE("select sum(real_val) from d_gr30 where idfiders = {0} and dr = {1} and dt >= {2} and dt < {3}",
                idFider, drMeter, MainVar.DateToDateFormat(dtStart), MainVar.DateToDateFormat(dtEnd));
            double d = consumption / existCnsmption;
            double valAmmount = 0;
            for (DateTime dt = dtStart; dt < dtEnd; dt = dt.AddDays(1))
            {
                DataTable t = dm.ExecQry("select dt, ind, h25, real_val from d_gr30 where idfiders = {0} and dr = {1} and dt >= {2} and dt < {3} order by dt",
                    idFider, drMeter, MainVar.DateToDateFormat(dt), MainVar.DateToDateFormat(dt.AddDays(1)));
                int i = 0;
                foreach (DataRow dr in t.Rows)
                {
                    i++;
                    if (dr["real_val"].ToString() == "") { continue; }
                    double val = Math.Round(double.Parse(dr["real_val"].ToString()) * d, precision, MidpointRounding.AwayFromZero);
                    // The last row of the last day takes the remainder, so rounding to 2 places
                    // does not change the total.
                    if (dt.AddDays(1) == dtEnd && i == t.Rows.Count)
                    {
                        val = Math.Round(consumption - valAmmount, precision, MidpointRounding.AwayFromZero);
                    }
                    if (val < 0) { val = 0; }
                    valAmmount += val;
                    DateTime cdt = DateTime.Parse(dr["dt"].ToString());
                    int cind = int.Parse(dr["ind"].ToString());
                    int ch25 = int.Parse(dr["h25"].ToString());
                    // Each prognosis keeps the source row's dt, ind and h25. Request mode goes to
                    // channel 11111 with pr_val in the insert.
                    if (useRequest)
                    {
                        string executeSQL = string.Format("insert into d_gr30 select null,null,null,null,{3},{0},{1},{2},11111,{5},100,{4} where not exists (select 1 from d_gr30 where idfiders={0} and dt={1} and ind={2} and dr=11111 and h25={5})", idFider, MainVar.DateToDateTimeFormat(cdt), cind, 113, val, ch25);
                        execL.Add(executeSQL);
                    }
                    else
                    {
                        string executeSQL = string.Format("insert into d_gr30 select null,null,null,null,{4},{0},{1},{2},{3},{5},100,null where not exists (select 1 from d_gr30 where idfiders={0} and dt={1} and ind={2} and dr={3} and h25={5})", idFider, MainVar.DateToDateTimeFormat(cdt), cind, drMeter, 113, ch25);
                        execL.Add(executeSQL);
                        executeSQL = string.Format("update d_gr30 set pr_val={0} where idfiders={1} and dt={2} and dr={3} and ind={4} and h25={5}", val, idFider, MainVar.DateToDateTimeFormat(cdt), drMeter, cind, ch25);
                        execL.Add(executeSQL);
                    }
                }
            }
            if (!useRequest)
            {
                string qc = string.Format("select calclossandparam({0}, {1} ,{2})", idFider, MainVar.DateToDateTimeFormatNoZone(dtStart), MainVar.DateToDateTimeFormatNoZone(dtEnd));
                execL.Add(qc);
            }
            #endregion
            return execL;
        }
    }
}
