/*
 * Builds SQL text for a task's feeders on one day, runs it through dm and turns the rows into
 * fiders_GR_info records for reporting. GetFiderDataTech returns interval values per energy
 * direction, GetFiderEventsInfo returns journal events or paired on/off durations, and
 * GetScriptResults returns script check results over several days. Each of these three methods
 * first loads the feeder list with GetFidersInfoByTask, fills each record's Grouping dictionary
 * and builds AddParams through GetAddFiderParams. The static helpers return the rounding function
 * names, rounding arguments and value column expressions that are pasted into SQL strings.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using Npgsql;
using Oracle.DataAccess.Client;
using ARM;
using ARM.UI;
using MySql.Data.MySqlClient;
using System.Windows.Forms;
using System.Data.SqlClient;
using NpgsqlTypes;
using System.Security.Cryptography.X509Certificates;
using ESignLib;
using System.Security.Cryptography;
using SettingsObject = ARM.UI.SettingsObject;

namespace Common
{
    #region dbManager

    internal partial class dbManager
    {
        public List<fiders_GR_info> GetFiderDataTech(MailTaskRecord task, DateTime date, bool h25, int integration, int dataKoef = 1, List<string> addParams = null) {
            if (addParams == null) addParams = new List<string>();

            // integration is the interval length in minutes and must divide an hour evenly. For
            // example, 15 gives 4 slots per hour, while 7 is logged and aborts with an exception.
            // A value of 0 makes the modulo itself throw DivideByZeroException.
            if (60 % integration != 0) {
                WWErrors.ToConsole(1, task.TransportId, ARM.Properties.CommonResource.logProcFiderData, integration.ToString(), string.Empty);
                throw new Exception(ARM.Properties.CommonResource.logProcFiderDataAbort);
            }

            // A zero TaskId returns null rather than an empty list, so callers must test for null.
            if (task.TaskId == 0) {
                return null;
            }

            var fiders = GetFidersInfoByTask(task.TaskId, date);

            List<fiders_GR_info> fiders_DR = new List<fiders_GR_info>();
            // When the task has no feeders this list is empty, and the query below substitutes "0"
            // so that the IN clause stays valid SQL.
            string idfiders = string.Join(", ", fiders.Select(f => f.FiderId.ToString()));
            // Slots are reserved for 25 hours so that the repeated hour on the clock-back day
            // fits. For example, integration 30 gives 60/30*25 = 50 slots.
            int maxDataCount = 60 / integration * 25;

            // This is the first slot after the regular 24 hours, where the repeated-hour (h25)
            // rows are stored. For example, integration 30 gives 48.
            int maxInd = 60 / integration * 24;

            // The day range is [date, date+1). The raw dr column is filtered to Drs1_4, but the
            // returned dr is shifted down by task.SourceType. val is divided by 1000 for MWt, cast
            // to numeric except on MS, wrapped as StartRounding(val, FinishRounding) and cast to
            // float. It is multiplied by the feeder coefficient when UseKoef is set, and rows
            // whose rcode is in NotAcceptableRcodeList are dropped.
            string query =
    $@"
SELECT idfiders, ind, dr - {task.SourceType} as dr{(h25 ? ", h25" : string.Empty)}, cast({StartRounding(task.RoundingType)}({(ARM.Config.Instance.DB_TYPE == "MS" ? "" : "cast(")}val{(task.EnergyUnit == EnergyUnits.MWt ? " / 1000" : string.Empty)}{(
    ARM.Config.Instance.DB_TYPE == "MS" ? string.Empty : " as numeric)"
)}, {FinishRounding(task.RoundingType, task.RoundingPlace)}) as float){
    (task.UseKoef ? string.Format(" * {0}fgetfiderkoef(idfiders, {1})", ARM.MainVar.FuncPrefix, ARM.MainVar.DateToDateFormat(date)) : string.Empty)
} as val, rcode
FROM d_gr
WHERE idfiders in ({(string.IsNullOrEmpty(idfiders) ? "0" : idfiders)}) AND dt >= {ARM.MainVar.DateToDateFormat(date)} AND dt < {
    ARM.MainVar.DateToDateFormat(date.AddDays(1))} AND rcode not in ({NotAcceptableRcodeList}) AND dr in ({string.Join(", ", Drs1_4.Select(dr => dr.ToString()))})
ORDER BY idfiders, dr, ind";

DataTable dt = dm.ExecQry(query);

// This projection is deferred, so each Where over TCSData below enumerates the rows again. H25 is
// read only when h25 was requested, because otherwise the column is not selected. The &&
// short-circuit keeps r["h25"] from being touched in that case.
var TCSData = dt?.Rows.Cast<DataRow>().Select(r => new {
    idfiders = Convert.ToInt32(r["idfiders"]),
    dr = Convert.ToInt32(r["dr"]),
    Val = r["val"] is DBNull ? default(double?) : Convert.ToDouble(r["val"]),
    Ind = Convert.ToInt32(r["ind"]),
    RCode = Convert.ToInt32(r["rcode"]),
    H25 = h25 && !(r["h25"] is DBNull) && Convert.ToInt32(r["h25"]) != 0
});

foreach (var fider in fiders) {
    // Only feeders whose meter integration matches the requested one produce records.
    if (fider.SchetIntegration != integration) {
        continue;
    }
    // Calculated feeders use their own direction list, and all other feeders use all of Drs1_4.
    foreach (int dr in fider.FiderType == ARM.MainVar.FiderAccTypes.Calculated ? fider.Drs : Drs1_4.ToList()) {
        var newVal = new fiders_GR_info(0, maxDataCount) {
            CodeInMaket = fider.CodeInMaket,
            IdFiders = fider.FiderId,
            dr = dr,
            val_summ = 0,
            Object = task.ObjectId,
            FiderName = fider.FiderName,
            SerialNumber = fider.Serial,
            SerialBilNumber = fider.SerialBil,
            EICcode = fider.EICcode,
            MeterTypeName = fider.MeterTypeName,
            FiderType = fider.FiderType,
            FiderTypeCalc = fider.FiderTypeCalc,
            sortNum = fider.sortNum,
            UseSufix = fider.UseSufix,
            Koef = fider.Koef
        };
        double rawSum = 0;
        // For tailed rounding types, FiderTailsCalculation supplies the starting rawSum carried
        // into RoundProcessing. When it returns false, this direction gets no record at all.
        if (new[]{ ERoundType.TAILED_TRUNC, ERoundType.TAILED_MATH, ERoundType.TAILED_MATH_TRANSIT, ERoundType.INVERTED_TMT }.Contains(task.RoundingType)) {
            if (!FiderTailsCalculation(task, fider.FiderId, dr, date, out rawSum)) {
                continue;
            }
        }
        // The feeder's own direction mask is used only if at least one of its four flags is
        // non-zero; otherwise the task mask applies. The quadrant mask on the next line follows
        // the same rule.
        DirectionMask dmsk = new[] { fider.DrMask.DrAPlus, fider.DrMask.DrAMinus, fider.DrMask.DrRPlus, fider.DrMask.DrRMinus }.Any(d => d != 0) ? fider.DrMask : task.DrMask;
        SQuadrant dqrt = new[] { fider.Quadrant.ROne, fider.Quadrant.RTwo, fider.Quadrant.RThree, fider.Quadrant.RFour }.Any(q => q != 0) ? fider.Quadrant : task.QuadrantMask;
        // This is a copy of dr passed by ref so that MaskDirection can change it without affecting
        // the dr used for row lookup and the record.
        int ndr = dr;
        // Calculated feeders skip the mask test. For other feeders, MaskDirection runs only when
        // IsDrQdUsed is true, because && short-circuits.
        if (fider.FiderType == ARM.MainVar.FiderAccTypes.Calculated || (ARM.Program.dbManager.IsDrQdUsed(fider.FiderId, date, dmsk, dqrt, dr) && MaskDirection(dmsk, ref ndr))) {
            // DonDr is cleared only when the feeder names a specific direction (DonDr > 0) and it
            // is not this one.
            if(fider.DonDr>0 && fider.DonDr != dr)
            {
                newVal.DonDr = false;
            }

            // These rows are matched on the shifted dr from the query against the loop's dr.
            var values = TCSData.Where(tc => tc.idfiders == fider.FiderId && tc.dr == dr);
            
// Rows are processed in Ind order because RoundProcessing carries rawSum from slot to slot. A row
// with a null value leaves its slot as the constructor made it.
foreach (var e in values.Where(tc => !tc.H25).OrderBy(tc => tc.Ind))
{
    if (!e.Val.HasValue) continue;
    double tmpRaw = e.Val.Value;
    int inVal = e.RCode;
    // ind is 1-based, so ind 1 goes into slot 0 and ind 48 into slot 47.
    int inInd = e.Ind - 1;
    // Return codes -2 and -3 mark the slot as corrected.
    newVal.val[inInd] = new Sval(inVal, tmpRaw) { wasCorrected = inVal == -2 || inVal == -3 };

    RoundProcessing(task.RoundingType, task.RoundingPlace, ref rawSum, ref newVal.val[inInd].val);
}
int curInd = maxInd;

// Repeated-hour rows are placed one after another from maxInd, whatever their own ind. A null row
// still consumes a slot so that the later rows keep their positions. For example, with integration
// 30 the first h25 row goes to 48 and the second to 49.
foreach (var e in values.Where(tc => tc.H25).OrderBy(tc => tc.Ind)) {
    if (!e.Val.HasValue) { curInd++; continue; }
    double tmpRaw = e.Val.Value;
    int inVal = e.RCode;

    int inInd = curInd++;
    newVal.val[inInd] = new Sval(inVal, tmpRaw) { wasCorrected = inVal == -2 || inVal == -3 };

    RoundProcessing(task.RoundingType, task.RoundingPlace, ref rawSum, ref newVal.val[inInd].val);
}

// The sum runs over every slot, including slots that no row filled.
newVal.val_summ = newVal.val.Sum(v => v.val);
// This fills newVal.DataIntegrity by ref with the completeness result for this feeder, direction
// and day.
DataConsistencyCheckFider(ref newVal.DataIntegrity, task.SendFullDataOnly, date, fider.FiderId, newVal.CodeInMaket, dr, task.IdSession, integration, task.TransportId, fider.FiderType == ARM.MainVar.FiderAccTypes.Calculated, false, task.SourceType);

// Collection-initializer entries use Add, so the feeder's Grouping must not already contain Dr,
// body, Dt or EIC, or an ArgumentException is thrown. Dt and EIC are stored as hash codes.
newVal.Grouping = new Dictionary<string, int>(fider.Grouping){
    {"Dr", newVal.dr }
    ,{"body", 0 }
    ,{"Dt", date.GetHashCode() }
    ,{"EIC", newVal.EICcode.GetHashCode() }
};
// EnergyType is added only for the four base directions 1 to 4.
if (newVal.dr >= 1 && newVal.dr <= 4) {
    newVal.Grouping.Add("EnergyType", (int)TemplateParser.GetEnergyType(newVal.dr));
}

// Only grouping values whose keys are not in NotGetGroupings are passed on. The POSTACH grouping
// value is used when present and 0 otherwise.
newVal.AddParams = GetAddFiderParams(fider.Grouping.Keys, addParams, newVal.Grouping
    .Where(g => NotGetGroupings.ContainsEx(g.Key)?false:true)
    .Select(g => g.Value), date, fider.Grouping.TryGetValue("POSTACH", out int prz) ? prz : 0
    , 0);

// On the winter-to-summer switch day, one hour's worth of slots is set to zero through SetValue
// with indices counting down from -30. For example, integration 15 gives -30, -31, -32 and -33.
if (DayLightSavingTime.GetDayLightSavingTime(date, ARM.Config.Instance.IsUseDaylightSavingTime) == ARM.UI.EDayLightSavingType.WinterToSummer) {
    Enumerable.Range(0, 60 / integration).Select(i => -30 - i).ToList().ForEach(c => newVal.SetValue(c, 0, 0));
}

fiders_DR.Add(newVal);
}
}
}

// Records are sorted by sortNum, then feeder id, then direction.
return fiders_DR.OrderBy(a => a.sortNum).ThenBy(b => b.IdFiders).ThenBy(c => c.dr).ToList();
        }
        public List<fiders_GR_info> GetFiderEventsInfo(MailTaskRecord task, DateTime date, List<int> idEvents, bool onOff, List<string> addParams) {
            if (task.TaskId == 0) {
                return null;
            }

            var fiders = GetFidersInfoByTask(task.TaskId, date);

            string query = $"SELECT calceventsduration({{0}}, {ARM.MainVar.DateToDateFormat(date)}, {ARM.MainVar.DateToDateFormat(date.AddDays(1))}){ARM.MainVar.OraDual}";
            fiders.ToList().ForEach(f => query = string.Format(query, f.FiderId));

            // This returns journal rows of the day for the task's feeders whose event id is in
            // idEvents. info is split at ';' into info1 and event2, with event2 set to -1 when
            // there is no ';'. The description comes from fgetsobdescr, and tpsob is a constant 1.
            query = $@"
SELECT idfiders, dt, idsob, duration, split_part(info, ';', 1) as info1, CASE WHEN info LIKE '%;%' THEN cast(split_part(info, ';', 2) as integer) ELSE -1 END as event2,
	info, {ARM.MainVar.FuncPrefix}fgetsobdescr(idfiders, idsob, dt) as descr, 1 as tpsob
FROM d_jurnal WHERE idfiders in ({string.Join(", ", fiders.Select(f => f.FiderId.ToString()))}) AND dt >= {ARM.MainVar.DateToDateFormat(date
        )} AND dt < {ARM.MainVar.DateToDateFormat(date.AddDays(1))} AND idsob in ({string.Join(", ", idEvents.Select(id => id.ToString()))})";
            
    // In on/off mode the query is replaced and idEvents is not used. End events are paired with
    // start events through sp_events_pair, matching event2 to evstart and idsob to evend for the
    // meter type current at the event time. The first part sums duration and info1 per feeder and
    // event for tpsob = 0 and grsob = 0. The second part regroups the non-zero tpsob/grsob pairs
    // per feeder and tpsob, keeping the minimum event id, maximum duration and maximum info1.
    if (onOff)
    {
        query = $@"
SELECT j.idfiders, j.idsob, sum(j.duration) as duration, sum(j.info1) as info1, '' as descr, p.tpsob
FROM
(
	SELECT j.idfiders, j.idsob, duration, cast(split_part(info, ';', 1) as integer) as info1, CASE WHEN info LIKE '%;%' THEN cast(split_part(info, ';', 2) as integer) ELSE -1 END as event2, info, s.idtypeschet
	FROM d_jurnal j, t_fiders f, t_schet s
	WHERE j.idfiders = f.idfiders AND s.idschet = {ARM.MainVar.FuncPrefix}fgetidschet(j.idfiders, j.dt) AND j.idfiders in ({string.Join(", ", fiders.Select(f => f.FiderId.ToString()))})
		AND j.dt >= {ARM.MainVar.DateToDateFormat(date)} AND j.dt < {ARM.MainVar.DateToDateFormat(date.AddDays(1))} AND duration > 0
) j, sp_events_pair p
WHERE j.idtypeschet = p.idtypeschet AND tpsob = 0 AND grsob = 0 AND idsob in (SELECT DISTINCT evend FROM sp_events_pair ep WHERE ep.idtypeschet = j.idtypeschet)
	AND j.event2 = p.evstart AND j.idsob = p.evend
GROUP BY j.idfiders, j.idsob, p.tpsob
UNION ALL
SELECT idfiders, min(idsob), max(duration), max(info1), '' as descr, tpsob
FROM
(
	SELECT j.idfiders, j.idsob, sum(j.duration) as duration, sum(j.info1) as info1, p.tpsob
	FROM
	(
		SELECT j.idfiders, j.idsob, duration, cast(split_part(info, ';', 1) as integer) as info1, CASE WHEN info LIKE '%;%' THEN cast(split_part(info, ';', 2) as integer) ELSE -1 END as event2, info, s.idtypeschet
		FROM d_jurnal j, t_fiders f, t_schet s
		WHERE j.idfiders = f.idfiders AND s.idschet = {ARM.MainVar.FuncPrefix}fgetidschet(j.idfiders, j.dt) AND j.idfiders in ({string.Join(", ", fiders.Select(f => f.FiderId.ToString()))})
			AND j.dt >= {ARM.MainVar.DateToDateFormat(date)} AND j.dt < {ARM.MainVar.DateToDateFormat(date.AddDays(1))} AND duration > 0
	) j, sp_events_pair p
	WHERE j.idtypeschet = p.idtypeschet AND tpsob <> 0 AND grsob <> 0 AND idsob in (SELECT DISTINCT evend FROM sp_events_pair ep WHERE ep.idtypeschet = j.idtypeschet)
		AND j.event2 = p.evstart AND j.idsob = p.evend
	GROUP BY j.idfiders, j.idsob, p.tpsob
) a
GROUP BY idfiders, tpsob";
    }

    return dm.ExecQryNE(query).Rows.Cast<DataRow>().Select(row => {
                    int schedule = Convert.ToInt32(row["tpsob"]);

                    int fDur = Convert.ToInt32(row["duration"]);
                    int fInfo1 = Convert.ToInt32(row["info1"]);
                    int fInfo2 = int.MinValue;
                    // fInfo2 stays int.MinValue unless the info column exists, which is the case
                    // only in the non-on/off query, and the event id is 72. In that case it is
                    // parsed from the text after the first ';'.
                    if (row.Table.Columns.Contains("info") && new[] { 72 }.Contains(Convert.ToInt32(row["idsob"]))) {
                        int.TryParse(Convert.ToString(row["info"]).Split(';')[1], out fInfo2);
                    }

                    // The object settings are looked up again for every row.
                    SettingsObject settings = ARM.Program.dbManager.GetSettingObjectById(task.ObjectId);
                    // val_summ uses integer division. It divides by 60 in on/off mode, and
                    // otherwise by 60/integration*3, where integration is read from
                    // ARM.Program.dbManager. For example, with integration 30 the divisor is 6, so
                    // a duration of 125 gives 20. event_info entries 2 and 3 are filled only when
                    // tpsob is non-zero.
                    fiders_GR_info res = new fiders_GR_info(0, 100) {
                        forGUID = date.GetHashCode() + Convert.ToInt32(row["idsob"]) + Convert.ToInt32(row["idfiders"]),
                        val_summ = fDur / Convert.ToInt32((onOff ? 60d : (60d / ARM.Program.dbManager.integration * 3))),
                        Object = task.ObjectId,
                        event_ind = Convert.ToInt32(row["idsob"]),
                        event_val = (row["idsob"] is DBNull) ? null : new int?(Convert.ToInt32(row["idsob"])),
                        event_info = new Dictionary<int, int>{
                            {1, fInfo1 },
                            {2, Convert.ToBoolean(row["tpsob"]) ? fInfo2 : 0 },
                            {3, Convert.ToBoolean(row["tpsob"]) ? fDur : 0 }
                        },
                        event_info_f = new int[]{ int.MinValue, fInfo1, fInfo2, fDur },
                        EventType = ARM.Program.dbManager.GetEventTypeById(Convert.ToInt32(row["idsob"])),
                        val_descr = row["descr"].ToString()
                    };
                    // First throws InvalidOperationException if a returned feeder id is not in the
                    // loaded feeder list.
                    var fider = fiders.First(f => f.FiderId == Convert.ToInt32(row["idfiders"]));

                    res.Grouping = new Dictionary<string, int>(fider.Grouping){
                        {"Dt", date.GetHashCode() },
                        {"EIC", fider.EICcode.GetHashCode() },
                        {"FiderType", (int)fider.FiderType },
                        {"EventType", res.EventType?.GetHashCode() ?? 0 }
                    };
                    // The indexer overwrites rather than adds, so a feeder grouping that already
                    // holds InfoEventType causes no duplicate-key error. The value is int.MinValue
                    // when the key is absent.
                    res.Grouping["InfoEventType"] = (fider.Grouping.ContainsKey("InfoEventType") ? Convert.ToInt32(fider.Grouping["InfoEventType"]) : int.MinValue);

                    res.AddParams = GetAddFiderParams(fider.Grouping.Keys, addParams, res.Grouping
                      .Where(g => NotGetGroupings.ContainsEx(g.Key) ? false : true)
                      .Select(g => g.Value), date, fider.Grouping.TryGetValue("POSTACH", out int prz) ? prz : 0
                      , 0);

                    res.ObjectSettings = settings;

                    res.EICcode = fider.EICcode;
                    res.MeterTypeName = fider.MeterTypeName;
                    res.FiderType = fider.FiderType;
                    res.FiderTypeCalc = fider.FiderTypeCalc;
                    res.SerialNumber = fider.Serial;
                    res.SerialBilNumber = fider.SerialBil;

                    return res;
                }).ToList();
        }

        public List<fiders_GR_info> GetScriptResults(MailTaskRecord task, DateTime date, int shiftDays, List<int> codes, List<int> priority, List<string> addParams) {
            if (task.TaskId == 0) {
                return null;
            }

            // An empty priority list means priorities 0, 1 and 2.
            if (priority.Count == 0) {
                priority = new List<int> { 0, 1, 2 };
            }

            // One feeder list is loaded per day from date-shiftDays up to date. For example,
            // shiftDays 2 loads three days.
            DateTime fi = date.Date.AddDays(-shiftDays);
            Dictionary<DateTime, FiderInfo[]> ft = new Dictionary<DateTime, FiderInfo[]>();
            for (DateTime ind = fi; ind <= date; ind = ind.AddDays(1)) {
                ft.Add(ind, GetFidersInfoByTask(task.TaskId, ind));
            }

            // Results are joined to the feeder's meter row whose dt_end is null. The -1 united
            // into the priority and code lists keeps both IN lists non-empty, and Union also
            // removes duplicates.
            string query = $@"SELECT r.fider_ref, sc.s_name, r.dt, r.res, {ARM.MainVar.FuncPrefix}fgetscripterr(r.s_ref, r.res) as descr, {ARM.MainVar.FuncPrefix}fgetscriptpriority(r.s_ref, r.res) as priority
FROM t_script_result r, t_fiders f, t_schet s, sp_typeschet t, t_script sc
WHERE r.fider_ref = f.idfiders AND r.s_ref = sc.s_id AND f.idfiders = s.idfiders and s.dt_end is null AND s.idtypeschet = t.idtypeschet
	AND r.fider_ref in ({string.Join(", ", ft.Values.SelectMany(v => v.Select(f => f.FiderId.ToString())).Distinct())}) AND r.dt >= {
    ARM.MainVar.DateToDateFormat(date.Date.AddDays(-shiftDays))} AND r.dt < {ARM.MainVar.DateToDateFormat(date.AddDays(1))} AND {ARM.MainVar.FuncPrefix}fgetscriptpriority(r.s_ref, r.res) in ({string.Join(", ", new[] { -1 }.Union(priority).Select(p => p.ToString()))}) AND r.res in ({string.Join(", ", new[] { -1 }.Union(codes).Select(c => c.ToString()))})";

            return dm.ExecQryNE(query).Rows.Cast<DataRow>().Select(r => {
                DateTime dt = Convert.ToDateTime(r["dt"]);
                // This uses the feeder list of the result's own day and falls back to any loaded
                // day that holds the feeder.
                var fider = (ft.ContainsKey(dt.Date) ? ft[dt.Date] : ft.Values.FirstOrDefault())
                    .Concat(ft.Values.SelectMany(v => v)).FirstOrDefault(f => f.FiderId == Convert.ToInt32(r["fider_ref"]));
                // If no loaded day holds the feeder, fider is null and these property reads throw
                // NullReferenceException. Each record carries a single value: the priority as val,
                // and the script name and description on two lines as str_val. dr holds the result
                // code, and the data integrity is fixed at 100% DataOk.
                fiders_GR_info res = new fiders_GR_info(0, 50) {
                    CodeInMaket = fider.CodeInMaket,
                    dr = Convert.ToInt32(r["res"]),
                    EICcode = fider.EICcode,
                    FiderName = fider.FiderName,
                    FiderType = fider.FiderType,
                    FiderTypeCalc = fider.FiderTypeCalc,
                    IdFiders = fider.FiderId,
                    Object = task.ObjectId,
                    SerialNumber = fider.Serial,
                    SerialBilNumber = fider.SerialBil,
                    sortNum = fider.sortNum,
                    Koef = fider.Koef,
                    DataIntegrity = new SMaketProcessingResult() {
                        DataPercentage = 100,
                        ReturnCode = eMaketReturnCode.DataOk
                    },
                    val = new Sval[]{
                        new Sval{ DataPresent = true, val = Convert.ToDouble(r["priority"]),
                            str_val = $"{r["s_name"]}{Environment.NewLine}{r["descr"]}"
                        }
                    }
                };
                res.Grouping = new Dictionary<string, int>(fider.Grouping){
                    {"Dr", res.dr},
                    {"body", 0},
                    {"Dt", dt.GetHashCode() },
                    {"EIC", res.EICcode.GetHashCode() },
                    {"FiderType", (int)res.FiderType }
                };
                int prz = 0;

                // AddParams is built for the result's own timestamp dt, not for the requested
                // date.
                res.AddParams = GetAddFiderParams(fider.Grouping.Keys, addParams, res.Grouping
                        .Where(g => !NotGetGroupings.Contains(g.Key))
                        .Select(g => g.Value), dt, fider.Grouping.TryGetValue("POSTACH", out prz) ? prz : 0, 0);

                return res;
            }).ToList();
        }

        /// <summary>
        /// Together with FinishRounding, this produces the SQL call function(value, arguments).
        /// TRUNC uses trunc only on PG. Elsewhere it uses round, which FinishRounding then gives a
        /// third argument.
        /// </summary>
        public static string StartRounding(ERoundType TmpRoundtype) {
            switch (TmpRoundtype) {
                case ERoundType.MATH: {
                        return "round";
                    }
                case ERoundType.TRUNC: {
                        if (ARM.Config.Instance.DB_TYPE == "PG") {
                            return "trunc";
                        }
                        else {
                            return "round";
                        }
                    }
                default: {
                        return "round";
                    }
            }
        }
        /// <summary>
        /// NOTHING and unknown types round to MaxDecimalPrecision places. For TRUNC with two
        /// places, PG gets trunc(x, 2), while other databases get round(x, 2, 1), which in SQL
        /// Server truncates instead of rounding.
        /// </summary>
        public static string FinishRounding(ERoundType TmpRoundtype, int TmpRoundPlace) {
            switch (TmpRoundtype) {
                case ERoundType.NOTHING: {
                        return ARM.Config.Instance.MaxDecimalPrecision.ToString();
                    }
                case ERoundType.MATH: {
                        return TmpRoundPlace.ToString();
                    }
                case ERoundType.TRUNC: {
                        if (ARM.Config.Instance.DB_TYPE == "PG") {
                            return TmpRoundPlace.ToString();
                        }
                        else {
                            return TmpRoundPlace.ToString() + ", 1";
                        }
                    }
                default: {
                        return ARM.Config.Instance.MaxDecimalPrecision.ToString();
                    }
            }
        }
        /// <summary>
        /// inAlias is prepended verbatim, so it must carry its own separator; for example, "d."
        /// gives d.real_val. The checks run in order, and each later one overrides the earlier
        /// result: loss and coefficient flags first, then loss-only, then readings or forecast.
        /// </summary>
        public static string GetDataField(bool inUseLoss, bool inLossOnly, bool inUseKoef, string inAlias, bool isPokaz = false, bool isForecast = false) {
            // выбираем поле данных с учетом РСК, потерь и прочего
            string tmpField;
            // This expression divides a coefficient-applied column back to a value without the
            // coefficient.
            string tmpKoef = string.Format("{0}fgetfiderkoef({1}idfiders, {1}dt)", ARM.MainVar.FuncPrefix, inAlias);
            if (inUseLoss) {
                if (inUseKoef) {
                    tmpField = inAlias + "real_val";
                } else {
                    tmpField = inAlias + "real_val/" + tmpKoef;
                }
            } else {
                if (inUseKoef) {
                    tmpField = inAlias + "real_val2";
                } else {
                    tmpField = inAlias + "val";
                }
            }

            // выбираем только поле потерь
            if (inLossOnly) {
                if (inUseKoef) {
                    tmpField = "abs(" + inAlias + "real_val - " + inAlias + "real_val2)";
                } else {
                    // Without the coefficient, the loss is the coefficient-free real value minus
                    // the plain val, taken as an absolute value.
                    tmpField = "abs((" + inAlias + "real_val/" + tmpKoef + ") - " + inAlias + "val)";
                }
            }

            // показания или корректировка
            if (isPokaz) {
                // Readings take precedence over every other choice, including the forecast.
                tmpField = inAlias + "val_pokaz";
            } else {
                if (isForecast) {
                    tmpField = inAlias + "pr_val";
                }
            }

            return tmpField;
        }
    }

    #endregion
}
