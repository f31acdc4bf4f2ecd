/*
 * Reads and writes the data behind the mail exchange. It reads a task's feeder readings for a day
 * and filters them through direction and quadrant masks. It lists the feeder rows a received
 * layout should hold, and turns received values into batches of AddToData or AddToForecast calls,
 * joined by semicolons, for the caller to run. Feeders are found within a task by their layout
 * code or, for Paradox, by their meter's serial, and a feeder's own masks take precedence over the
 * task's. The ms_datamanual table holds one saved set at a time: every save empties it first and
 * every restore empties it after reading, so a restore only sees the latest save.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using ARM;
using ARM.Properties;
using MailServer.Parser;

namespace Common
{
    /// <summary>
    /// The mail data layer: the readings (autoread) of a task's feeders, the values kept between the
    /// steps of a manual send (ms_datamanual), and the writing of a received layout's values into
    /// the data tables (the SQL of AddToData, run as one request by IPMaket.AddToDataBaseCommon).
    /// Taken from the older MailServer.DB.dbManager, under the newer names.
    /// </summary>
    internal partial class dbManager
    {
        /// <summary>
        /// Rounds half away from zero to the configured precision and formats with the invariant
        /// culture, so the SQL text always uses a dot; with precision 2, 0.125 becomes "0.13".
        /// </summary>
        private static string Num(double v)
        {
            return Math.Round(v, Config.Instance.MaxDecimalPrecision, MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture);
        }

        #region Readings of the feeders
        /// <summary>
        /// Uses no additional parameters and no rcode filter, and reads the day after the given
        /// date.
        /// </summary>
        public List<fiders_AUTOREAD_info> GetFiderDataAUTOREAD(DateTime date, MailTaskRecord task, bool showEmptyDailyData)
        {
            return GetFiderDataAUTOREAD(date, task, showEmptyDailyData, new List<string>(), null);
        }

        /// <summary>
        /// The readings at the end of the day (d_autoread of the next day) of each feeder of the
        /// task: the directions 1..4 and the quadrants -1..-4 the masks let through, ordered by the
        /// feeders' numbers. rCodes limits the result codes read; shiftDays reads that many days
        /// further (fromDayStart reads the day's own date).
        /// </summary>
        public List<fiders_AUTOREAD_info> GetFiderDataAUTOREAD(DateTime date, MailTaskRecord task, bool showEmptyDailyData, List<string> addParams, List<int> rCodes, bool fromDayStart = false, int shiftDays = 0)
        {
            var fid = new List<fiders_AUTOREAD_info>();
            // A task id of 0 returns an empty list without querying.
            if (task.TaskId == 0)
                return fid;
            // With default flags, a day D is read at D+1. With fromDayStart and shiftDays 2 it is
            // read at D+2.
            DateTime dtRead = (fromDayStart ? date : date.AddDays(1)).AddDays(shiftDays).Date;
            foreach (var f in GetFidersInfoByTask(task.TaskId, date))
            {
                // The rcode filter is added only for a non-empty list; null or empty reads every
                // rcode.
                DataTable rows = dm.ExecQryNE("SELECT dr, zn1, zn2, zn3, zn4, rcode FROM d_autoread WHERE idfiders = {0} AND dt = {1}{2} ORDER BY dr",
                    f.FiderId, MainVar.DateToDateFormat(dtRead), rCodes == null || rCodes.Count == 0 ? string.Empty : " AND rcode in (" + string.Join(", ", rCodes) + ")");
                // Rows are keyed by dr, keeping the first row returned for each. A null table
                // gives an empty map, so every direction is reported absent.
                var byDr = rows == null ? new Dictionary<int, DataRow>() : rows.Rows.Cast<DataRow>().GroupBy(r => Convert.ToInt32(r["dr"])).ToDictionary(g => g.Key, g => g.First());
                // Calculated feeders walk their own Drs. Others walk 1..8, where 5..8 become
                // quadrants -1..-4 through 4 - drDir (5 gives -1, 8 gives -4).
                foreach (int drDir in f.FiderType == MainVar.FiderAccTypes.Calculated ? (IEnumerable<int>)f.Drs : new[] { 1, 2, 3, 4, 5, 6, 7, 8 })
                {
                    var info = new fiders_AUTOREAD_info(-1)
                    {
                        idFider = f.CodeInMaket,
                        FiderName = f.FiderName,
                        idFid = f.FiderId,
                        DT = dtRead,
                        SerialNumber = f.Serial,
                        SerialBilNumber = f.SerialBil,
                        EICcode = f.EICcode,
                        MeterTypeName = f.MeterTypeName,
                        dr = drDir < 5 ? drDir : 4 - drDir,
                        sortNum = f.sortNum,
                        UseSufix = f.UseSufix,
                        Koef = f.Koef
                    };
                    DataRow row;
                    // Positive directions are looked up offset by the task's SourceType, and
                    // quadrants as they are; with SourceType 10, direction 2 looks for dr 12. A
                    // row with a null zn1 counts as absent, while null zn2..zn4 and rcode become
                    // 0.
                    if (byDr.TryGetValue(info.dr + (info.dr > 0 ? task.SourceType : 0), out row) && !(row["zn1"] is DBNull))
                    {
                        info.Zn1 = Convert.ToDouble(row["zn1"]);
                        info.Zn2 = row["zn2"] is DBNull ? 0 : Convert.ToDouble(row["zn2"]);
                        info.Zn3 = row["zn3"] is DBNull ? 0 : Convert.ToDouble(row["zn3"]);
                        info.Zn4 = row["zn4"] is DBNull ? 0 : Convert.ToDouble(row["zn4"]);
                        info.RCode = row["rcode"] is DBNull ? 0 : Convert.ToInt32(row["rcode"]);
                        info.DataIntegrity.ReturnCode = eMaketReturnCode.DataOk;
                        info.DataIntegrity.DataPercentage = 100.0;
                    }
                    else
                    {
                        info.DataIntegrity.ReturnCode = eMaketReturnCode.DataAbsent;
                        info.DataIntegrity.DataPercentage = 0;
                    }
                    // The feeder's Grouping must not already hold "Dr" or "body", since the
                    // initializer adds them and a duplicate key throws.
                    info.Grouping = new Dictionary<string, int>(f.Grouping) { { "Dr", info.dr }, { "body", 0 } };
                    info.AddParams = GetAddFiderParams(f.Grouping.Keys, addParams ?? new List<string>(), f.Grouping.Values, date);

                    // A calculated feeder keeps only its direction 1 entry.
                    if (f.FiderType == MainVar.FiderAccTypes.Calculated && info.dr != 1)
                        continue;
                    // The feeder's own masks are used when set, otherwise the task's.
                    var drMask = IsSet(f.DrMask) ? f.DrMask : task.DrMask;
                    var quadrant = IsSet(f.Quadrant) ? f.Quadrant : task.QuadrantMask;
                    // Calculated feeders skip the mask checks. Others must pass IsDrQdUsed and
                    // then the mask matching the sign of dr, which takes dr by ref, so the stored
                    // dr is whatever that call leaves.
                    if (f.FiderType == MainVar.FiderAccTypes.Calculated)
                        fid.Add(info);
                    else if (IsDrQdUsed(f.FiderId, date, drMask, quadrant, info.dr) && (info.dr > 0 ? MaskDirection(drMask, ref info.dr) : MaskQuadrant(quadrant, ref info.dr)))
                        fid.Add(info);
                }
            }
            // Sorts by sortNum, then feeder code, then direction, so quadrants (negative) come
            // before directions within a feeder.
            return fid.OrderBy(a => a.sortNum).ThenBy(b => b.idFider).ThenBy(c => c.dr).ToList();
        }

        /// <summary>The quadrant masks of a task's feeders (their own where set, else the task's).</summary>
        public Dictionary<int, SQuadrant> GetFiderSQuadrantByTaskId(int taskId, DateTime date)
        {
            var task = GetTaskById(taskId, date);
            // Grouping by FiderId gives one entry per feeder, taken from its first record.
            return GetFidersInfoByTask(taskId, date).GroupBy(f => f.FiderId).ToDictionary(g => g.Key, g =>
                IsSet(g.First().Quadrant) ? g.First().Quadrant : task.QuadrantMask);
        }
        #endregion

        #region The objects a received layout is awaited for
        /// <summary>
        /// The rows a received layout is expected to hold: each feeder of the task by its code
        /// (for Paradox its meter's serial) and each direction its masks let through (direction 0
        /// of a feeder is all four and the four quadrants).
        /// </summary>
        public List<sWaitingFiderList> GetWaitingFidersList(int taskId, DirectionMask mask, SQuadrant quadrants, IPMaket.DBProcessTypeEnum updateType, DateTime date)
        {
            // LEFT JOIN keeps feeders that have no meter on the date; their serial comes back
            // empty.
            DataTable t = dm.ExecQryNE(@"
SELECT mf.codeinmaket, sc.serial, mf.direction, mf.draplus, mf.draminus, mf.drrplus, mf.drrminus, mf.qrone, mf.qrtwo, mf.qrthree, mf.qrfour, tf.idtypefider
FROM ms_mailfiders mf
JOIN t_fiders tf ON tf.idfiders = mf.subelement_id
LEFT JOIN t_schet sc ON sc.idschet = {0}fgetidschet(mf.subelement_id, {1})
WHERE mf.idtask = {2} AND mf.subelement_type = 'F'", MainVar.FuncPrefix, MainVar.DateToDateFormat(date), taskId);
            // No rows gives null rather than an empty list, so callers must check for it.
            if (t == null || t.Rows.Count == 0)
                return null;
            var list = new List<sWaitingFiderList>();
            bool isParadox = updateType == IPMaket.DBProcessTypeEnum.Paradox;
            foreach (DataRow r in t.Rows)
            {
                long serial;
                // An empty or non-numeric serial leaves 0.
                long.TryParse(r["serial"].ToString(), out serial);
                string code = isParadox ? r["serial"].ToString() : r["codeinmaket"].ToString();
                int typeFider = GetInt(r["idtypefider"], 0);
                int direction = GetInt(r["direction"], 0);
                var ownMask = DrMaskOf(r);
                var ownQuadrants = QuadrantOf(r);
                // A feeder's own masks are used when set, otherwise the masks passed in.
                var drMask = IsSet(ownMask) ? ownMask : mask;
                var qMask = IsSet(ownQuadrants) ? ownQuadrants : quadrants;
                // Direction 0 expands to at most eight entries: 1..4 through the direction mask
                // and -1..-4 through the quadrant mask. d is a fresh copy for each because the
                // mask calls take it by ref.
                if (direction == 0)
                {
                    for (int i = 1; i < 5; i++)
                    {
                        int d = i;
                        if (MaskDirection(drMask, ref d))
                            list.Add(new sWaitingFiderList(code, d, typeFider, serial));
                        d = -i;
                        if (MaskQuadrant(qMask, ref d))
                            list.Add(new sWaitingFiderList(code, d, typeFider, serial));
                    }
                }
                else if (MaskDirection(drMask, ref direction))
                    list.Add(new sWaitingFiderList(code, direction, typeFider, serial));
            }
            return list;
        }

        /// <summary>The direction masks of the feeders by their code (serial for Paradox); null when a code stands twice (badCodes).</summary>
        public Dictionary<string, DirectionMask> GetFiderDrMaskByCodeInMaket(int taskId, DateTime date, List<string> codes, bool isParadox, out string badCodes)
        {
            var rows = MaskRows(taskId, date, isParadox);
            // Duplicates count only for codes in the given list. With codes {"A"} and two rows
            // coded "A", badCodes is "A" and null is returned. Duplicates of other codes pass, and
            // their first row is used.
            var dup = rows.GroupBy(r => r.Item1).Where(g => g.Count() > 1 && codes.Contains(g.Key)).Select(g => g.Key).ToList();
            badCodes = string.Join(", ", dup);
            if (dup.Count > 0)
                return null;
            // Codes whose first row has no set mask are left out, so callers fall back to the
            // task's mask.
            return rows.GroupBy(r => r.Item1).Where(g => IsSet(g.First().Item2))
                .ToDictionary(g => g.Key, g => g.First().Item2);
        }

        /// <summary>
        /// Unlike the direction masks, this does no duplicate check: the first row of each code
        /// wins and unset quadrants are left out.
        /// </summary>
        public Dictionary<string, SQuadrant> GetFiderSQuadrantByCodeInMaket(int taskId, DateTime date, List<string> codes, bool isParadox)
        {
            return MaskRows(taskId, date, isParadox).GroupBy(r => r.Item1)
                .Where(g => IsSet(g.First().Item3))
                .ToDictionary(g => g.Key, g => g.First().Item3);
        }

        /// <summary>
        /// A null table gives an empty list; each tuple holds the code (serial for Paradox), the
        /// direction mask and the quadrant mask.
        /// </summary>
        private List<Tuple<string, DirectionMask, SQuadrant>> MaskRows(int taskId, DateTime date, bool isParadox)
        {
            DataTable t = dm.ExecQryNE(@"
SELECT mf.codeinmaket, sc.serial, mf.draplus, mf.draminus, mf.drrplus, mf.drrminus, mf.qrone, mf.qrtwo, mf.qrthree, mf.qrfour
FROM ms_mailfiders mf LEFT JOIN t_schet sc ON sc.idschet = {0}fgetidschet(mf.subelement_id, {1})
WHERE mf.idtask = {2} AND mf.subelement_type = 'F'", MainVar.FuncPrefix, MainVar.DateToDateFormat(date), taskId);
            return t == null ? new List<Tuple<string, DirectionMask, SQuadrant>>() : t.Rows.Cast<DataRow>().Select(r => Tuple.Create(
                isParadox ? r["serial"].ToString() : r["codeinmaket"].ToString(), DrMaskOf(r), QuadrantOf(r))).ToList();
        }

        /// <summary>The meter of the feeder with this code on the date, or -1.</summary>
        public int GetIdSchetByCodeinmaket(int taskId, string code, DateTime date, bool isParadox)
        {
            // The code is escaped with SqlText. For Paradox it is matched against the serial of
            // the feeder's meter on the date. Zero or less becomes -1.
            int id = dm.GetNumberNE("select {0}fgetidschet(subelement_id, {1}) from ms_mailfiders where idtask = {2} and " + (isParadox ? "{0}fgetidschet(subelement_id, {1}) in (select idschet from t_schet where serial = '{3}')" : "codeinmaket = '{3}'") + " and subelement_type = 'F'",
                MainVar.FuncPrefix, MainVar.DateToDateFormat(date), taskId, SqlText(code));
            return id > 0 ? id : -1;
        }

        /// <summary>The type of the feeder with this code (and this meter serial, when given), or -3 when there is none.</summary>
        public int GetIdTypeFiderByCodeinmaket(int taskId, string code, DateTime date, long serial)
        {
            // The serial filter is added only when it is positive; the type comes from the first
            // row.
            DataTable t = dm.ExecQryNE(@"select tf.idtypefider from t_fiders tf join ms_mailfiders mf on tf.idfiders = mf.subelement_id
left join t_schet sc on sc.idschet = {0}fgetidschet(mf.subelement_id, {1})
where mf.idtask = {2} and mf.codeinmaket = '{3}' and mf.subelement_type = 'F'" + (serial > 0 ? " and sc.serial = " + serial : string.Empty),
                MainVar.FuncPrefix, MainVar.DateToDateFormat(date), taskId, SqlText(code));
            return t == null || t.Rows.Count == 0 ? -3 : GetInt(t.Rows[0][0], 0);
        }
        #endregion

        #region Writing the values of a received layout
        /// <summary>
        /// The SQL that stores a feeder's interval values of a day (d_gr through AddToData, kind
        /// 29): its feeder by code (a group when no feeder has it), checked against its meter's
        /// integration period (sp_grcom.value); an empty string when it can't be stored.
        /// </summary>
        public string AddToD_GR(int taskId, string code, IPMaket.AcceptibleValues[] data, int dr, DateTime date, int periodsPerDay, out int realIdFider, int rcode)
        {
            return IntervalValues(taskId, code, data, dr, date, periodsPerDay, out realIdFider, rcode, false);
        }

        /// <summary>As AddToD_GR, into the forecast (AddToForecast).</summary>
        public string AddForecast(int taskId, string code, IPMaket.AcceptibleValues[] data, int dr, DateTime date, int periodsPerDay, out int realIdFider, int rcode)
        {
            return IntervalValues(taskId, code, data, dr, date, periodsPerDay, out realIdFider, rcode, true);
        }

        /// <summary>
        /// Shared by AddToD_GR and AddForecast. The forecast flag only changes which call is
        /// emitted and its arguments.
        /// </summary>
        private string IntervalValues(int taskId, string code, IPMaket.AcceptibleValues[] data, int dr, DateTime date, int periodsPerDay, out int realIdFider, int rcode, bool forecast)
        {
            // The layout gives its periods a day (24 hourly, 48 half-hourly values).
            int integrationPeriod = 24 * 60 / Math.Max(periodsPerDay, 1);
            // Set first so that every early return reports no feeder.
            realIdFider = -1;
            int transport = GetTransportByTaskId(taskId);
            int idFider = GetFiderIDFromTaskByFiderByCodeinmaket(taskId, code, true, true);
            if (idFider <= 0)
            {
                WWErrors.ToConsole(1, transport, CommonResource.errDataMaket, code, dr);
                return string.Empty;
            }
            // A null sp_grcom value counts as 30 minutes. A result of zero or less skips the
            // period check.
            int meterPeriod = dm.GetNumberNE("select coalesce(g.value, 30) from t_schet s, sp_grcom g where s.idschet = {2}fgetidschet({0}, {1}) and s.idgrcom = g.idgrcom", idFider, MainVar.DateToDateFormat(date), MainVar.FuncPrefix);
            // 48 periods give 30 minutes and match a 30-minute meter. 24 periods give 60 minutes,
            // so that meter is logged and nothing is stored.
            if (meterPeriod > 0 && meterPeriod != integrationPeriod)
            {
                WWErrors.ToConsole(1, transport, CommonResource.errIncomingMaketDataIntegration, integrationPeriod, meterPeriod, dm.GetFiderName(idFider));
                return string.Empty;
            }
            realIdFider = idFider;
            int rc = rcode <= 0 ? 102 : rcode;
            // With 48 periods a day this is 48 again; the values beyond it are the extra slots.
            int perDay = 24 * 60 / integrationPeriod;
            var q = new StringBuilder();
            for (int i = 0; i < data.Length; i++)
            {
                // Absent values produce no statement, and their slots stay as they are.
                if (!data[i].IsDataPresent)
                    continue;
                // The slots past the day are the repeated (25th) hour: its intervals again, flagged h25.
                bool h25 = i >= perDay;
                // Ordinary slot i gets index i+1. With 48 per day, extra slot i=48 gets the shift
                // cell's index plus 1.
                int ind = h25 ? ARM.UI.DayLightSavingTime.GetWTSShiftCell(integrationPeriod) + (i - perDay) + 1 : i + 1;
                // The time is the interval's start: index 1 is midnight and index 3 at 30 minutes
                // is 01:00.
                DateTime t = date.Date.AddMinutes((ind - 1) * integrationPeriod);
                // The forecast call takes the day's date and the index instead of the interval
                // timestamp.
                if (forecast)
                    q.Append(MainVar.MakeExecSQL("AddToForecast", idFider + ", '" + date.ToString(MainVar.cDT) + "', " + ind + ", " + dr + ", " + Num(data[i].Val) + ", " + (h25 ? 1 : 0))).Append(";");
                else
                    q.Append(MainVar.MakeExecSQL("AddToData", idFider + ", '" + t.ToString(MainVar.cDTime) + "', " + Num(data[i].Val) + ", 1, 1, " + dr + ", 29, " + (h25 ? 1 : 0) + ", 255, " + rc + ", " + ind)).Append(";");
            }
            // With no value present the result is empty, the same as a failure, but realIdFider is
            // still set.
            return q.ToString();
        }

        /// <summary>The SQL that stores a feeder's readings (total and three zones) at the end of the day (kind 8).</summary>
        public string addFidersData(int taskId, string code, DateTime date, IPMaket.AcceptibleValues[] data, int dr, int rcode, out IPMaket.sReFillMeterData refill)
        {
            // Assigned first so the out value exists on the early return, where it stays default.
            refill = new IPMaket.sReFillMeterData();
            int idFider = GetFiderIDFromTaskByFiderByCodeinmaket(taskId, code, true, true);
            if (idFider <= 0)
            {
                WWErrors.ToConsole(1, GetTransportByTaskId(taskId), CommonResource.errProcessGetData + CommonResource.errFiderNotExist, code);
                return string.Empty;
            }
            int rc = rcode <= 0 ? 102 : rcode;
            // Readings are stamped with the next day's date, the end of the given day.
            string dt = date.AddDays(1).Date.ToString(MainVar.cDT);
            var q = new StringBuilder();
            // At most four values are written, with the position passed as the zone (0 the total,
            // 1..3 the zones); any more are ignored.
            for (int zn = 0; zn < 4 && zn < data.Length; zn++)
                if (data[zn].IsDataPresent)
                    q.Append(MainVar.MakeExecSQL("AddToData", idFider + ", '" + dt + "', " + Num(data[zn].Val) + ", 1, 1, " + dr + ", 8, " + zn + ", 255, " + rc + ", 0")).Append(";");
            refill.IdFider = idFider;
            // The meter is looked up on the same next-day date that the readings carry.
            refill.IdMeter = dm.GetNumberNE("select {0}fgetidschet({1}, {2})", MainVar.FuncPrefix, idFider, MainVar.DateToDateFormat(date.AddDays(1)));
            refill.Dr = dr;
            refill.dtVal = date.AddDays(1).Date;
            return q.ToString();
        }

        /// <summary>
        /// The SQL of a Paradox row: the feeder by its meter's serial; values 0..3 the readings at
        /// the end of the day, the rest half-hour values from the day's start.
        /// </summary>
        public string addParadoxData(int taskId, string serial, DateTime date, IPMaket.AcceptibleValues[] data, int dr, out DateTime startDate, out int realIdFider)
        {
            startDate = date;
            // The serial is read as an integer through GetInt, 0 when not numeric, and the feeder
            // is taken from the meter row.
            realIdFider = dm.GetNumberNE(@"select sc.idfiders from ms_mailfiders mf, t_schet sc where mf.idtask = {0} and mf.subelement_type = 'F'
and sc.idschet = {1}fgetidschet(mf.subelement_id, {2}) and sc.serial = {3}", taskId, MainVar.FuncPrefix, MainVar.DateToDateFormat(date), GetInt(serial, 0));
            if (realIdFider <= 0)
            {
                realIdFider = -1;
                return string.Empty;
            }
            var q = new StringBuilder();
            string dt = date.AddDays(1).Date.ToString(MainVar.cDT);
            for (int i = 0; i < data.Length; i++)
            {
                if (!data[i].IsDataPresent)
                    continue;
                // Values 4 onward are half-hour slots: i=4 is midnight with index 1, and i=51 is
                // 23:30 with index 48.
                if (i < 4)
                    q.Append(MainVar.MakeExecSQL("AddToData", realIdFider + ", '" + dt + "', " + Num(data[i].Val) + ", 1, 1, " + dr + ", 8, " + i + ", 255, 102, 0")).Append(";");
                else
                    q.Append(MainVar.MakeExecSQL("AddToData", realIdFider + ", '" + date.Date.AddMinutes((i - 4) * 30).ToString(MainVar.cDTime) + "', " + Num(data[i].Val) + ", 1, 1, " + dr + ", 29, 0, 255, 102, " + (i - 3))).Append(";");
            }
            // If d_gr30 already holds an earlier latest date for this feeder and direction,
            // startDate moves back to it so later processing covers the gap. MinValue means
            // nothing is stored yet.
            DateTime maxDate = dm.GetDateTimeNE("select max(dt) from d_gr30 where idfiders = {0} and dr = {1}", realIdFider, dr);
            if (maxDate != DateTime.MinValue && maxDate < startDate)
                startDate = maxDate;
            return q.ToString();
        }

        /// <summary>The SQL of a heat meter's value at the end of the day (a reading, kind 8).</summary>
        public string AddHeat(int taskId, string code, IPMaket.AcceptibleValues value, int dr, DateTime date, int rcode)
        {
            // The single value is written as zone 0 of the next day, and the refill data is
            // discarded.
            IPMaket.sReFillMeterData refill;
            return addFidersData(taskId, code, date, new[] { value }, dr, rcode, out refill);
        }

        /// <summary>
        /// After the values of a received layout are stored: each feeder's intervals go to d_gr30
        /// (fupdate_gr30) and its scripts run.
        /// </summary>
        public void ProcessAcceptedData(List<int> fiders, DateTime startDate, DateTime finishDate, int transport, IPMaket.DBProcessTypeEnum updateType, bool disablePokazRecalc)
        {
            // Each feeder is handled on its own. The copy runs before the scripts, and a failure
            // in either is logged without stopping the next step or feeder.
            foreach (int idFider in fiders)
            {
                try
                {
                    dm.CopyGrToGr30(idFider, startDate, finishDate);
                }
                catch (Exception ex)
                {
                    WWErrors.ToConsole(1, transport, "CopyGrToGr30() runtime error! Fider:" + idFider + " Error: " + ex.Message);
                }
                try
                {
                    Recalc.ExecuteScripts(dm, null, idFider, false);
                }
                catch (Exception e)
                {
                    WWErrors.ToConsole(1, transport, CommonResource.logScriptCalcError + e.Message);
                }
            }
        }
        #endregion

        #region Values kept between the steps of a manual send
        public void SaveManualData(List<fiders_GR_info> graphData, int size, int lastElement)
        {
            // Clearing first keeps a single saved set in the table.
            dm.ExecCommand("DELETE FROM ms_datamanual");
            // Slots up to lastElement are always saved, and later ones only when present. With
            // size 48 and lastElement 10, slots 0..10 are all written and 11..47 only where
            // present. Direction 0 is stored as -1.
            foreach (fiders_GR_info g in graphData)
                for (int i = 0; i < size && i < g.val.Length; i++)
                    if (i <= lastElement || g.val[i].DataPresent)
                        dm.ExecCommand("INSERT INTO ms_datamanual (idfiders, dr, ind, value, rcode, codeinmaket, datapercentage) VALUES ({0}, {1}, {2}, {3}, {4}, '{5}', {6})",
                            g.IdFiders, g.dr > 0 ? g.dr : -1, i, Num(g.val[i].val), g.val[i].rcode, SqlText(g.CodeInMaket), g.val[i].DataPresent ? 100 : 0);
        }

        public void RestoreManualData(fiders_GR_info[] originalGraphData, ref List<fiders_GR_info> graphData)
        {
            // Only rows with a null fullmaket are read, so a saved ready layout is not taken for
            // values.
            DataTable t = dm.ExecQryNE("select * from ms_datamanual where fullmaket is null order by idfiders, dr, ind");
            if (t != null && t.Rows.Count > 0)
            {
                // The list is replaced only when saved rows exist; otherwise the caller's data
                // stays.
                graphData.Clear();
                foreach (var grp in t.Rows.Cast<DataRow>().GroupBy(r => new { Id = Convert.ToInt32(r["idfiders"]), Dr = Convert.ToInt32(r["dr"]) }))
                {
                    // A stored -1 maps back to direction 0, as saved by SaveManualData.
                    var g = new fiders_GR_info(0) { IdFiders = grp.Key.Id, dr = grp.Key.Dr == -1 ? 0 : grp.Key.Dr, CodeInMaket = grp.First()["codeinmaket"].ToString() };
                    // Type fields come from the first matching original entry, if any.
                    foreach (var o in originalGraphData.Where(o => o.IdFiders == g.IdFiders && o.dr == g.dr).Take(1))
                    {
                        g.FiderType = o.FiderType;
                        g.FiderTypeCalc = o.FiderTypeCalc;
                    }
                    int recovered = 0;
                    foreach (DataRow r in grp)
                    {
                        int ind = Convert.ToInt32(r["ind"]);
                        g.val[ind].val = g.val[ind].real_val = Convert.ToDouble(r["value"]);
                        g.val[ind].rcode = GetInt(r["rcode"], 0);
                        g.val[ind].DataPresent = Convert.ToDouble(r["datapercentage"]) > 0;
                        recovered += g.val[ind].DataPresent ? 1 : 0;
                        g.val_summ += g.val[ind].val;
                    }
                    // The percentage is present rows over saved rows, so 12 present of 48 gives
                    // 25. val_summ also adds values that were saved as absent.
                    g.DataIntegrity.DataPercentage = recovered * 100.0 / grp.Count();
                    g.DataIntegrity.ReturnCodeParse();
                    graphData.Add(g);
                }
            }
            // Deleted even when nothing was restored, so a saved set can be restored only once.
            dm.ExecCommand("DELETE FROM ms_datamanual");
        }

        public void SaveUPPDManualData(ArrayList graphData)
        {
            dm.ExecCommand("DELETE FROM ms_datamanual");
            // Up to 25 slots are written per entry. The channel goes into codeinmaket, and the
            // entry's whole data percentage is repeated on each slot.
            foreach (fiders_GR_UPPD_info g in graphData)
                for (int i = 0; i < 25 && i < g.val.Length; i++)
                    dm.ExecCommand("INSERT INTO ms_datamanual (idfiders, codeinmaket, dr, ind, value, rcode, datapercentage) VALUES ({0}, '{1}', {2}, {3}, {4}, {5}, {6})",
                        g.IdFiders, g.Channel, g.Dr < 0 ? -1 : g.Dr, i, Num(g.val[i]), g.rcs[i], g.DataIntegrity.DataPercentage.ToString(CultureInfo.InvariantCulture));
        }

        public void SaveReadyMaket(string fullMaket)
        {
            dm.ExecCommand("DELETE FROM ms_datamanual");
            // The ready layout is one row with zeroed keys, told apart from value rows by its
            // non-null fullmaket.
            dm.ExecCommand("INSERT INTO ms_datamanual (idfiders, dr, ind, codeinmaket, fullmaket) VALUES (0, 0, 0, '', '{0}')", SqlText(fullMaket));
        }

        public string RestoreReadyMaket()
        {
            // Returns an empty string when nothing is saved, and clears the table either way.
            string res = dm.GetStringNE("SELECT fullmaket FROM ms_datamanual WHERE fullmaket is not null");
            dm.ExecCommand("DELETE FROM ms_datamanual");
            return res ?? string.Empty;
        }
        #endregion
    }
}
