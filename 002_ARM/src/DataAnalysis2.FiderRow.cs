/*
 * Fills one feeder's row in the DataAnalysis2 grid with the feeder's identification and with one
 * colour-coded cell per day or month of the chosen date range. A first query reads the feeder's
 * counter, port and activity data. Linked device or master records can then change the port label
 * and the activity flag. Next, a direction code is chosen and cached in listFiderDR. A second
 * query, chosen by the current tab (Gr, Gr30, Autoread or LastAutoread), counts the stored values
 * per period, and each period cell is coloured by how complete its data is. The counters kolFull
 * and endMonth, shared across rows, grow as complete periods are found.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using ARM.Properties;
using ComponentFactory.Krypton.Toolkit;

namespace ARM
{
    public partial class DataAnalysis2 : Form
    {
        /// <summary>
        /// Expects the row to already hold values in the idTypeFider, drds and nameobject cells,
        /// and period columns named in dd.MM.yyyy form. count and period are used only when the tab
        /// index is not 0; at tab index 0 both come from the database.
        /// </summary>
        private void FillFiderRow(DataGridViewRow row, string idFiders, int count, int period, int cellsWidth)
        {
            var ds = new DataSet();

            // At tab index 0, cnt is the number of intervals per day, 1440 / sp.value, so a value
            // of 30 gives 48. The isactive CASE keeps the counter's own flag when an active port
            // is linked. If the counter flag is 0, it stays 0; otherwise the port's flag is used,
            // or 1 when there is no port. On PG, the column dr adds the feeder's lowest positive
            // channel value from channels_get_all.
            var query = $@"
SELECT f.idfiders, s.drmeter, {((int)GetTabIndex == 0 ? "1440 / sp.value" : count.ToString())} as cnt, {((int)GetTabIndex == 0 ? "sp.value" : period.ToString())} as period, t.nametypeschet, t.etype, f.namefider, s.serial, f.eiccode,
	CASE WHEN idports is not null and pr.active=1 THEN s.isactive ELSE (CASE WHEN s.isactive = 0 THEN s.isactive ELSE coalesce(pr.active, 1) END) END as isactive,
	coalesce(nameports, 'нет порта') as nameports, coalesce(idports, 0) as idports, c.sortnum, 0 as portsortnum, {MainVar.FuncPrefix}fgetfiderpath(f.idfiders, 0) as fiderpath, 
    c.typedenom{(MainVar.cDB_TYPE == "PG" ? ", sdr.dr " : "")}
FROM (t_fiders f
	LEFT JOIN (SELECT idfiders, p.active, p.nameports, p.idports
		FROM t_portdescr pd JOIN t_ports p ON pd.idports = p.idports
		WHERE portmode = 0 OR (portmode = 6 AND active = 0)) pr
	ON f.idfiders = pr.idfiders)
    {(MainVar.cDB_TYPE == "PG" ? $"left join (select * from channels_get_all() ch where dr > 0 and idfiders = {idFiders} order by dr limit 1) sdr on f.idfiders = sdr.idfiders" : "")}, 
	t_schet s, sp_grcom sp, sp_typeschet t, t_conftree c
WHERE f.idfiders = s.idfiders AND s.idgrcom = sp.idgrcom AND s.idtypeschet = t.idtypeschet AND s.dt_end is null AND idtypefider <> 0 AND idtypecalc <> 0
	AND (c.typedenom = 'FIDER' OR c.typedenom = 'CALCDATA') AND c.objref = f.idfiders AND f.idfiders = {idFiders}
ORDER BY c.sortnum asc, isactive desc";

            // Later lines read the first row of table "data" in ds. Because of the ORDER BY, that
            // row has the lowest sortnum and, among equal sortnums, the active record first.
            dm.ExecQry(ds, "data", query);

            var idports = ds.Tables["data"].Rows[0]["idports"].ToString();
            var nametypeschet = ds.Tables["data"].Rows[0]["nametypeschet"].ToString();
            var eiccode = ds.Tables["data"].Rows[0]["eiccode"].ToString();
            var serial = ds.Tables["data"].Rows[0]["serial"].ToString();
            var nameports = ds.Tables["data"].Rows[0]["namePorts"].ToString();
            var sortnum = ds.Tables["data"].Rows[0]["sortnum"].ToString();
            var fiderpath = ds.Tables["data"].Rows[0]["fiderpath"].ToString();
            var portsortnum = "0";
            // etype must be an integer string, or int.Parse throws. It is passed later to
            // MainVar.DirectionToStr.
            var typefider = int.Parse(ds.Tables["data"].Rows[0]["etype"].ToString());
            var idTypeFider = row.Cells["idTypeFider"].Value.ToString();

            row.Cells["isactive"].Value = ds.Tables["data"].Rows[0]["isactive"].ToString();
            row.Cells["nametypeschet"].Value = nametypeschet;
            row.Cells["eiccode"].Value = eiccode;
            row.Cells["serial"].Value = serial;
            row.Cells["nameports"].Value = nameports;
            row.Cells["idports"].Value = idports;

            // A serial of "0" clears the counter fields shown in the grid, but the local serial
            // and nametypeschet keep "0" for the tooltip.
            if (serial == "0")
            {
                row.Cells["serial"].Value = string.Empty;
                row.Cells["nametypeschet"].Value = string.Empty;
                row.Cells["nameports"].Value = string.Empty;
            }

            // idports "0" comes from the coalesce in the query, so the feeder has no qualifying
            // port of its own. The branches below look for another source to show instead.
            if (idports == "0")
            {
                if (idTypeFider == "-2")
                {
                    // Writing -1 to both the grid and the data table matters: the colouring loop
                    // treats any idports other than "0" as having a port. Missing periods then
                    // turn red instead of violet.
                    row.Cells["idports"].Value = "-1";
                    ds.Tables["data"].Rows[0]["idports"] = -1;
                }
                else
                {
                    // Looks for a system the feeder belongs to through t_sostavuspd and, if one is
                    // found, labels the port cell with its name.
                    var nameuspd = dm.GetStringNE(@"SELECT nameuspd FROM t_systemuspd u, t_sostavuspd s WHERE u.iduspd = s.iduspd AND s.idfiders = {0}", idFiders);

                    if (!string.IsNullOrEmpty(nameuspd))
                    {
                        row.Cells["nameports"].Value = $"УСПД: {nameuspd}";

                        row.Cells["idports"].Value = "-1";
                        ds.Tables["data"].Rows[0]["idports"] = -1;

                        if (ds.Tables["data"].Rows[0]["isactive"].ToString() == "1")
                        {
                            // Only refines an active feeder. The system's own flag wins when it is
                            // 0; otherwise its port's active flag decides, and a system without a
                            // port counts as inactive (coalesce 0).
                            var isactive = dm.GetStringNE(@"
SELECT CASE WHEN u.isactive = 0 THEN u.isactive ELSE coalesce(p.active, 0) END as isactive
FROM t_systemuspd u
LEFT JOIN t_ports p ON u.idports = p.idports, t_sostavuspd s 
WHERE u.iduspd = s.iduspd AND s.idfiders = {0}", idFiders);
                            if (!string.IsNullOrEmpty(isactive))
                            {
                                row.Cells["isactive"].Value = isactive;
                                ds.Tables["data"].Rows[0]["isactive"] = isactive;
                            }
                        }
                    }
                    else
                    {
                        // Fallback when no system is found: it takes the counter type name of the
                        // master feeder that t_fiderlink links to this one as slave.
                        nameuspd = dm.GetStringNE(@"
SELECT nametype FROM t_fiderlink l, t_fiders f, t_schet s, sp_typeschet sp 
WHERE sp.idtypeschet = s.idtypeschet AND s.idfiders = f.idfiders AND f.idfiders = l.idmaster AND idslave = {0}", idFiders);

                        if (!string.IsNullOrEmpty(nameuspd))
                        {
                            row.Cells["nameports"].Value = $"УО: {nameuspd}";

                            row.Cells["idports"].Value = "-1";
                            ds.Tables["data"].Rows[0]["idports"] = -1;

                            if (ds.Tables["data"].Rows[0]["isactive"].ToString() == "1")
                            {
                                // Same refinement for the master: the master's current counter
                                // (dt_end is null) flag wins when it is 0; otherwise the highest
                                // active flag among the master's qualifying ports decides, and a
                                // master with no port counts as inactive.
                                var isactive = dm.GetStringNE(@"
SELECT CASE WHEN s.isactive = 0 THEN s.isactive ELSE coalesce(pr.active, 0) END as isactive
FROM (t_fiderlink l LEFT JOIN (SELECT idfiders, max(p.active) as active, max(nameports) as nameports, max(p.idports) as idports
	FROM t_portdescr pd JOIN t_ports p ON pd.idports = p.idports WHERE portmode = 0 OR (portmode = 6 AND active = 0) GROUP BY idfiders) pr ON l.idmaster = pr.idfiders), t_schet s
WHERE l.idmaster = s.idfiders AND s.dt_end is null AND idslave = {0}", idFiders);

                                if (!string.IsNullOrEmpty(isactive))
                                {
                                    ds.Tables["data"].Rows[0]["isactive"] = isactive;
                                    row.Cells["isactive"].Value = isactive;
                                }

                            }
                        }
                    }
                }
            }
            else
                portsortnum = dm.GetStringNE("SELECT sortnum FROM t_reqtree WHERE typenode = 'PORT' AND objref = {0}", idports);

            row.Cells["nameobject"].ToolTipText = $"{sortnum}, {row.Cells["nameobject"].Value}, {serial}, {nametypeschet}\r\n{fiderpath}\r\n{portsortnum}, {nameports}";

            int dr;

            // listFiderDR caches the chosen direction per feeder id, so later calls for the same
            // feeder reuse the first stored value without deriving it again.
            if (listFiderDR.ContainsKey(idFiders))
            {
                var lst = listFiderDR[idFiders];

                // An empty cached list falls back to the dr column, which the first query adds
                // only on PG.
                dr = lst.Count > 0 ? Convert.ToInt32(lst[0].ToString()) : Convert.ToInt32(ds.Tables["data"].Rows[0]["dr"].ToString());
            }
            else
            {
                if (idTypeFider == "-2" || MainVar.cDB_TYPE != "PG") // УСПД
                {
                    // drmeter is read as a bit set; the lowest of its four low bits decides the
                    // direction.
                    dr = Convert.ToInt32(ds.Tables["data"].Rows[0]["drmeter"].ToString());

                    // Example: drmeter 6 has bit 2 set but not bit 1, so dr becomes 2; drmeter 0
                    // gives 1. A value with none of the four low bits set, such as 16, is kept
                    // unchanged.
                    if (dr == 0)
                        dr = 1;
                    else if ((dr & 1) != 0) // A+
                        dr = 1;
                    else if ((dr & 2) != 0) // A-
                        dr = 2;
                    else if ((dr & 4) != 0) // R+
                        dr = 3;
                    else if ((dr & 8) != 0) // R-
                        dr = 4;

                    var lst = new List<String>();
                    lst.Add(dr.ToString());
                    // Add would throw on a duplicate key, but the ContainsKey check above rules
                    // out a duplicate here.
                    listFiderDR.Add(idFiders, lst);
                }
                else // счетчик
                {
                    dr = Convert.ToInt32(ds.Tables["data"].Rows[0]["dr"].ToString());

                    var lst = new List<String>();
                    lst.Add(dr.ToString());
                    listFiderDR.Add(idFiders, lst);
                }
            }

            // The row's drds cell is an offset added to dr; with drds 0 and dr 2 the result is
            // "2". This value filters the data queries and is stored in each cell's Tag.
            var drds = (int.Parse(row.Cells["drds"].Value.ToString()) + dr).ToString();
            row.Cells["namedr"].Value = MainVar.DirectionToStr(Convert.ToInt32(drds), typefider, isCheckSource, " ");

            // Truncates dt to the start of its month or day in the dialect of the configured
            // database (MS, ORA, otherwise PG date_trunc). Query rows can then be matched to the
            // grid's period columns.
            var sDtField = Config.Instance.DataAnalysis2Monthly
                ? MainVar.cDB_TYPE == "MS" ? "DATEADD(m, DATEDIFF(m, 0, dt), 0)" : MainVar.cDB_TYPE == "ORA" ? "trunc(dt,'MM')" : "date_trunc('month', dt)"
                : MainVar.cDB_TYPE == "MS" ? "DATEADD(d, DATEDIFF(d, 0, dt), 0)" : MainVar.cDB_TYPE == "ORA" ? "trunc(dt)" : "date_trunc('day', dt)";

            switch (GetTabIndex)
            {
                case TabType.Gr:
                    // Counts non-null values per period and, as maket, the rows whose rcode is
                    // 107. The end bound is exclusive: the day after EdDtEnd at midnight.
                    query = $@"
                    SELECT {sDtField} as dts, dr, count(*) as cnt, SUM(CASE rcode WHEN 107 THEN 1 ELSE 0 END) as maket
                    FROM d_gr
                    WHERE idfiders = {idFiders} AND dr = {drds} AND dt >= {MainVar.DateToDateFormat(EdDtStart.Value)} AND dt < {MainVar.DateToDateFormat(EdDtEnd.Value.AddDays(1))} AND val is not null
                    GROUP BY {sDtField}, dr 
                    ORDER BY {sDtField}, dr";
                    break;
                case TabType.Gr30:
                    // With DataAnalysis2Rcodes on, each period also gets a rcode_stat string from
                    // the database function; otherwise it is an empty string, and the loop below
                    // ignores it.
                    var sRcodeGr = Config.Instance.DataAnalysis2Rcodes ? $"{MainVar.FuncPrefix}rcode_gr_stat({idFiders},'{dr}',{sDtField},{MainVar.SqlAddDays(sDtField, 1)}) rcode_stat" : "'' rcode_stat";
                    // Unlike Gr, rows with rcode 202 are counted even without a value, and the end
                    // bound uses <=, so a row at midnight after EdDtEnd falls into that extra day.
                    query = $@"
                    SELECT {sDtField} as dts, dr, count(*) as cnt, SUM(CASE rcode WHEN 107 THEN 1 ELSE 0 END) as maket , {sRcodeGr}
                    FROM d_gr30
                    WHERE idfiders = {idFiders} AND dr = {drds} AND dt >= {MainVar.DateToDateFormat(EdDtStart.Value )} AND dt <= {MainVar.DateToDateFormat(EdDtEnd.Value.AddDays(1))} AND (val is not null OR rcode = 202)
                    GROUP BY {sDtField}, dr 
                    ORDER BY {sDtField}, dr";
                    break;
                case TabType.LastAutoread:
                    // Returns one aggregate row. cnt is fixed at 3, so any row found counts as
                    // full in the loop below.
                    query = $@"select max(dt) as dts, 3 as cnt FROM d_autoread WHERE idfiders={idFiders} AND dt>={MainVar.DateToDateFormat(EdDtStart.Value)} AND dt<={MainVar.DateToDateFormat(EdDtEnd.Value.AddDays(1))}";
                    break;
                case TabType.Autoread:
                    var sRcodeAu = Config.Instance.DataAnalysis2RcodesAu ? $"{MainVar.FuncPrefix}rcode_au_stat({idFiders},'{dr}',{"dts"},{MainVar.SqlAddDays("dts", 1)}) rcode_stat" : "'' rcode_stat";

                    // Each reading scores 1 if zn1 is present and 2 more if zn2, zn3 and zn4 are
                    // all present, so a complete reading scores 3. The rcode is 'C' when every row
                    // has rcode 100, 'P' when none has, and '%' when mixed. Unless chbCurrent is
                    // checked, only readings stamped exactly 00:00:00 are used.
                    query = $@"
                    SELECT dts, dr, CASE WHEN SUM(r) = 0 THEN 'C' WHEN SUM(c) = 0 THEN 'P' ELSE '%' END as rcode, SUM(cnt) as cnt, SUM(CASE rcode WHEN 107 THEN 1 ELSE 0 END) as maket, {sRcodeAu}
                    FROM (
	                SELECT {sDtField} as dts, CASE WHEN rcode = 100 THEN 1 ELSE 0 END as c, CASE WHEN rcode = 100 THEN 0 ELSE 1 END as r,
		            (CASE WHEN zn1 is not null THEN 1 ELSE 0 END) + (CASE WHEN zn2 is not null AND zn3 is not null AND zn4 is not null THEN 2 ELSE 0 END) as cnt, rcode, dr
	                FROM d_autoread
	                WHERE idfiders = {idFiders} and dr = {drds} AND dt >= {MainVar.DateToDateFormat(EdDtStart.Value)} AND dt <= {MainVar.DateToDateFormat(EdDtEnd.Value.AddDays(1))} {(!chbCurrent.Checked ? $"AND {MainVar.DbDateToDbTimeStr("dt")} = '00:00:00'" : string.Empty)}
                    ) s
                    GROUP BY dts, dr 
                    ORDER BY dts, dr";
                    break;
            }

            // The result goes into a separate table per feeder id, next to table "data" in the
            // same ds.
            var nameTable = $"tmp_{idFiders}";
            dm.ExecQry(ds, nameTable, query);
            // The feeder cell starts green and is set to red or gold below when some period is
            // missing or incomplete.
            row.Cells["idfiders"].Style.BackColor = Color.LightGreen;
            var lastDt = DateTime.MinValue;
            var endDate = EdDtEnd.Value.Date;

            var taken = false;
            // In monthly mode the loop steps one month at a time, except on LastAutoread, which
            // steps by days but breaks after the first pass.
            for (var dt = EdDtStart.Value.Date; dt <= EdDtEnd.Value.Date; dt = Config.Instance.DataAnalysis2Monthly && GetTabIndex != TabType.LastAutoread ? dt.AddMonths(1) : dt.AddDays(1))
            {
                // Each period column is named by its date in dd.MM.yyyy form; in monthly mode,
                // that is the date reached by adding whole months to the start date.
                var stringDay = dt.ToString("dd.MM.yyyy");
                // Days in the period's month, used to scale monthly targets: a 31-day month
                // expects 93 for Autoread and 31 × cnt for Gr and Gr30.
                var countDate = DateTime.DaysInMonth(dt.Year, dt.Month);
                DataRow[] dr_found;
                // LastAutoread takes the single aggregate row; the other tabs match dts to this
                // period's date through a DataTable date literal.
                if (GetTabIndex == TabType.LastAutoread)
                    dr_found = ds.Tables[nameTable].Select();
                else
                    dr_found = ds.Tables[nameTable].Select($"dts = #{dt:yyyy/MM/dd}#");

                var rcode = "0";
                var sRcodeStat = string.Empty;

                switch (GetTabIndex)
                {
                    case TabType.Gr30:
                        rcode = "0";
                        break;
                    case TabType.Autoread:
                        rcode = CommonResource.cNotPresent;
                        break;
                    case TabType.Gr:
                        break;
                }

                // No data for this period.
                if (dr_found.Length == 0)
                {
                    // With DataAnalysis2CbGridChecked, the cell shows "-" on Autoread and "0"
                    // otherwise.
                    if (GetTabIndex != TabType.LastAutoread && Config.Instance.DataAnalysis2CbGridChecked)
                        row.Cells[stringDay].Value = GetTabIndex == TabType.Autoread ? "-" : "0";

                    // An active feeder with a port or a linked source is expected to have data, so
                    // the gap is red. On the non-Autoread tabs, the feeder cell is not marked red
                    // when the only gap is today's period at the end of the range, since that
                    // period can still be filling.
                    if (ds.Tables["data"].Rows[0]["isactive"].ToString() == "1" && ds.Tables["data"].Rows[0]["idports"].ToString() != "0")
                    {
                        if (GetTabIndex == TabType.LastAutoread)
                            row.Cells["last"].Style.BackColor = Color.OrangeRed;
                        else
                            row.Cells[stringDay].Style.BackColor = Color.OrangeRed;

                        if (GetTabIndex == TabType.Autoread || !(dt == EdDtEnd.Value.Date && EdDtEnd.Value.Date == DateTime.Today))
                            row.Cells["idfiders"].Style.BackColor = Color.OrangeRed;
                    }
                    else if (GetTabIndex != TabType.LastAutoread)
                    {
                        // An inactive feeder with a port gets gray; no port at all gives violet.
                        if (ds.Tables["data"].Rows[0]["isactive"].ToString() == "0" && ds.Tables["data"].Rows[0]["idports"].ToString() != "0")
                            row.Cells[stringDay].Style.BackColor = Color.LightGray;
                        else
                            row.Cells[stringDay].Style.BackColor = Color.Violet;
                    }
                }
                else
                {
                    // Shows the rcode letter on Autoread and the count on the other tabs.
                    if (GetTabIndex != TabType.LastAutoread && Config.Instance.DataAnalysis2CbGridChecked)
                        row.Cells[stringDay].Value = GetTabIndex == TabType.Autoread ? dr_found[0]["rcode"] : dr_found[0]["cnt"];

                    if (GetTabIndex == TabType.Autoread || GetTabIndex == TabType.LastAutoread)
                    {
                        // A full reading scores 3 per day, so daily mode expects "3" and monthly
                        // mode expects three times the days in the month. The comparison is of
                        // strings.
                        if (dr_found[0]["cnt"].ToString() == (Config.Instance.DataAnalysis2Monthly && GetTabIndex != TabType.LastAutoread ? (countDate * 3).ToString() : "3"))
                        {
                            lastDt = dt;
                            // LastAutoread keeps the parsed maximum date; a null maximum leaves
                            // lastDt at MinValue, which later shows as "-" and as red.
                            if (GetTabIndex == TabType.LastAutoread)
                                if (!string.IsNullOrEmpty(dr_found[0]["dts"].ToString()))
                                    lastDt = DateTime.Parse(dr_found[0]["dts"].ToString());
                                else
                                    lastDt = DateTime.MinValue;

                            rcode = CommonResource.cFull;
                        }
                        else if (dr_found[0]["cnt"].ToString() != "0")
                        {
                            rcode = CommonResource.cFullNo;
                        }
                    }

                    // The colouring applies only to period columns, since LastAutoread uses the
                    // "last" cell instead.
                    if (GetTabIndex != TabType.LastAutoread && ds.Tables["data"].Rows[0]["isactive"].ToString() == "0" && ds.Tables["data"].Rows[0]["idports"].ToString() != "0")
                    {
                        row.Cells[stringDay].Style.BackColor = Color.LightGray;
                    }
                    else if (GetTabIndex != TabType.LastAutoread)
                    {
                        // A feeder without any port source is violet, unless some of its rows have
                        // rcode 107 (maket above 0); then it goes on to the completeness check.
                        if (ds.Tables["data"].Rows[0]["idports"].ToString() == "0" && dr_found[0]["maket"].ToString() == "0")
                        {
                            row.Cells[stringDay].Style.BackColor = Color.Violet;
                        }
                        else
                        {
                            // Complete when Autoread reaches the reading target, or Gr or Gr30
                            // reaches cnt per day (times days when monthly). In daily mode with
                            // period 30, a summer-to-winter day also counts as complete at 50
                            // values (48 + 2) on tab index 0 or Gr30, and a winter-to-summer day
                            // at 46 on tab index 0 only.
                            if ((GetTabIndex == TabType.Autoread && dr_found[0]["cnt"].ToString() == (Config.Instance.DataAnalysis2Monthly ? (countDate * 3).ToString() : "3"))
                                || (((int)GetTabIndex == 0 || GetTabIndex == TabType.Gr30) && dr_found[0]["cnt"].ToString() == (Convert.ToInt32(ds.Tables["data"].Rows[0]["cnt"]) * (Config.Instance.DataAnalysis2Monthly ? countDate : 1)).ToString()
                                || (((int)GetTabIndex == 0 || GetTabIndex == TabType.Gr30) && (!Config.Instance.DataAnalysis2Monthly && period == 30 && dt.isSummerToWinter() && dr_found[0]["cnt"].ToString() == "50"))
                                || ((int)GetTabIndex == 0 && !Config.Instance.DataAnalysis2Monthly && period == 30 && dt.isWinterToSummer() && dr_found[0]["cnt"].ToString() == "46"))
                            )
                            {
                                row.Cells[stringDay].Style.BackColor = Color.LightGreen;
                                // taken makes kolFull grow at most once per feeder row, however
                                // many complete periods it has.
                                if (!taken)
                                {
                                    kolFull++;
                                    taken = true;
                                }
                                // endMonth counts the feeders that are complete on the period
                                // equal to the end date.
                                if (dt == endDate)
                                    endMonth++;
                            }
                            else
                            {
                                if (GetTabIndex == TabType.Autoread)
                                {
                                    // On Autoread a score of 0 means readings exist but none carry
                                    // values, which is treated like missing data.
                                    if (dr_found[0]["cnt"].ToString() == "0")
                                    {
                                        row.Cells[stringDay].Style.BackColor = Color.OrangeRed;
                                        row.Cells["idfiders"].Style.BackColor = Color.OrangeRed;
                                    }
                                    else
                                    {
                                        row.Cells[stringDay].Style.BackColor = Color.Gold;
                                        row.Cells["idfiders"].Style.BackColor = Color.Gold;
                                    }
                                }
                                else
                                {
                                    row.Cells[stringDay].Style.BackColor = Color.Gold;
                                    // mask is true unless this period is the one still running:
                                    // the end date's month while that is the current month
                                    // (monthly), or the end date when it is today (daily). Only
                                    // the running period is checked against the progress so far.
                                    var mask = Config.Instance.DataAnalysis2Monthly
                                        ? dt.Month != EdDtEnd.Value.Date.Month || dt.Year != EdDtEnd.Value.Date.Year || EdDtEnd.Value.Date.Month != DateTime.Today.Month || EdDtEnd.Value.Date.Year != DateTime.Now.Year
                                        : dt != EdDtEnd.Value.Date || EdDtEnd.Value.Date != DateTime.Today;

                                    if (mask)
                                        row.Cells["idfiders"].Style.BackColor = Color.Gold;
                                    else
                                    {
                                        // Expected count so far is the minutes elapsed divided by
                                        // the period length. Example, daily, at 10:15 with period
                                        // 30: 615 / 30 = 20. Monthly on the 5th at 10:15 adds 1440
                                        // × 4, giving 6375 / 30 = 212.
                                        var period2 = Convert.ToInt32(ds.Tables["data"].Rows[0]["period"].ToString());
                                        var mins = DateTime.Now.Hour * 60 + DateTime.Now.Minute;
                                        var minsm = Config.Instance.DataAnalysis2Monthly ? 1440 * (DateTime.Now.Date.AddDays(-1).Day) : 0;
                                        var periodQty = (mins + minsm) / period2;
                                        // Exact equality is required; a count above or below the
                                        // expected number leaves the cell gold and marks the
                                        // feeder gold.
                                        if (Convert.ToInt32(dr_found[0]["cnt"].ToString()) == periodQty)
                                        {
                                            row.Cells[stringDay].Style.BackColor = Color.LightGreen;
                                            if (!taken)
                                            {
                                                kolFull++;
                                                taken = true;
                                            }
                                            if (dt == endDate)
                                                endMonth++;
                                        }
                                        else
                                            row.Cells["idfiders"].Style.BackColor = Color.Gold;
                                    }
                                }
                            }
                        }
                    }

                    // For the tooltip, Autoread keeps its status text and the other tabs show the
                    // period's count.
                    rcode = GetTabIndex == TabType.Autoread ? rcode : dr_found[0]["cnt"].ToString();

                    if (GetTabIndex != TabType.LastAutoread)
                    {
                        // Runs only when the query included a non-empty rcode_stat, which comes
                        // only from Gr30 or Autoread with their setting switched on.
                        if ((Config.Instance.DataAnalysis2Rcodes || Config.Instance.DataAnalysis2RcodesAu) && dr_found[0].Table.Columns.Contains("rcode_stat") && !string.IsNullOrEmpty(dr_found[0]["rcode_stat"].ToString()))
                        {
                            // rcode_stat is a comma-separated list of items joined by '_'. The
                            // integer before the first '_' of the first item picks the cell
                            // background through MainVar.Rcode2Color.
                            var strings = dr_found[0]["rcode_stat"].ToString().Split(',');
                            var rcode2 = (MainVar.Rcode)int.Parse(strings[0].Split('_')[0]);
                            var cell = row.Cells[stringDay] as TextAndImageCell;

                            // More than one item shows the pictureBox1 image in the cell; a single
                            // item clears it.
                            cell.Image = strings.Length > 1 ? pictureBox1.Image : null;
                            try
                            {
                                // Also shows the image on a summer-to-winter day with period 30
                                // when the row's second column reads 48. Any exception from the
                                // cast or the checks is swallowed, and the image stays as set
                                // above.
                                if (cell.Image == null && ((DateTime) dr_found[0][0]).isSummerToWinter() && period == 30 && dr_found[0][1].ToString() == "48")
                                    cell.Image = pictureBox1.Image;
                            }
                            catch
                            {
                            }

                            cell.BackgroundExt = MainVar.Rcode2Color(rcode2);

                            // Example: "1_3,2_45" becomes "1 - 3, 2 - 45" on a new line of the
                            // tooltip.
                            sRcodeStat = "\r\n" + dr_found[0]["rcode_stat"].ToString().Replace("_", " - ").Replace(",", ", ");
                        }
                    }
                }

                // LastAutoread fills only the "last" cell after the loop, so a single pass is
                // enough.
                if (GetTabIndex == TabType.LastAutoread)
                    break;
                else
                {
                    row.Cells[stringDay].ToolTipText = $"{row.Cells["nameobject"].Value} ({sortnum}) / {stringDay} / {rcode}{sRcodeStat}";
                    // The Tag keeps the feeder id, period date and direction for later use of the
                    // cell.
                    row.Cells[stringDay].Tag = new object[] { idFiders, dt, drds };
                }
            }

            if (GetTabIndex == TabType.LastAutoread)
            {
                if (lastDt != DateTime.MinValue)
                    row.Cells["last"].Value = lastDt.ToString();
                else
                    row.Cells["last"].Value = "-";

                string date_text;
                // With lastDt at MinValue the age is very large, so a feeder never read falls into
                // the red band.
                var lastRead = (DateTime.Now - lastDt).TotalDays;

                // A read within five days counts the feeder as complete in kolFull, once per row.
                if (lastRead <= 5)
                {
                    date_text = CommonResource.less5daysAgo;
                    row.Cells["last"].Style.BackColor = Color.LightGreen;
                    if (!taken)
                    {
                        kolFull++;
                        taken = true;
                    }
                }
                else if (lastRead > 5 && lastRead <= 30)
                {
                    date_text = CommonResource.from5to30daysAgo;
                    row.Cells["last"].Style.BackColor = Color.Gold;
                }
                else
                {
                    date_text = CommonResource.more30daysAgo;
                    row.Cells["last"].Style.BackColor = Color.Red;
                }
                var lastReadCell = lastDt != DateTime.MinValue ? lastDt.ToString() : "-";
                row.Cells["last"].ToolTipText = $"{row.Cells["nameobject"].Value} ({sortnum}) / {lastReadCell} / {date_text}";
                row.Cells["last"].Tag = new object[] { idFiders, lastDt, drds };
            }

            // The remote request button's visibility follows showBt after each row is filled.
            if (showBt)
                btRemoteReq.Visible = true;
            else
                btRemoteReq.Visible = false;
        }
    }
}
