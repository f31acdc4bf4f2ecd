using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;

namespace ARM
{
    /// <summary>
    /// The loading of the tabs: each builds its grid (PrepareGrid) and fills a row per point
    /// (FillFiderRow) or per object, counting the rows (kolAll); FillFiderRow counts those with data
    /// in full (kolFull) and those full on the last day (endMonth).
    /// </summary>
    public partial class DataAnalysis2 : Form
    {
        /// <summary>The intervals of the meters' own periods (d_gr): the expected count is the day over the meter's interval.</summary>
        private void RefreshGr()
        {
            FillGrid(GrdGr, pbGr, 0, 0);
        }

        /// <summary>The 30-minute data (d_gr30): 48 intervals a day.</summary>
        private void RefreshGr30()
        {
            FillGrid(GrdGr30, pbGr30, 48, 30);
        }

        /// <summary>The daily readings (d_autoread): full at 3 (the total and the zones); the last reading on its own tab.</summary>
        private void RefreshAutoread()
        {
            if (GetTabIndex == TabType.LastAutoread)
                FillGrid(GrdLastAutoread, pbAutoreadLast, 3, 1440);
            else
                FillGrid(GrdAutoread, pbAutoread, 3, 1440);
        }

        private void FillGrid(KryptonDataGridView grd, ToolStripProgressBar pb, int count, int period)
        {
            isRefresh = true;
            Cursor = Cursors.WaitCursor;
            dtStartfilt = EdDtStart.Value.Date;
            dtEndfilt = EdDtEnd.Value.Date;
            try
            {
                PrepareGrid(grd);
                pb.Maximum = Math.Max(1, grd.Rows.Count);
                pb.Value = 0;
                pb.Visible = true;
                foreach (DataGridViewRow row in grd.Rows)
                {
                    // The meters' own intervals: the count and length of the point's meter.
                    if (GetTabIndex == TabType.Gr && nodeTypeSelect.SelectedValue == "FIDER")
                    {
                        period = dm.GetNumberNE("SELECT coalesce(max(c.value), 30) FROM t_schet s LEFT JOIN sp_grcom c ON c.idgrcom = s.idgrcom WHERE s.idfiders = {0} AND s.dt_end IS NULL", row.Cells["idfiders"].Value);
                        count = 1440 / Math.Max(1, period);
                    }
                    if (nodeTypeSelect.SelectedValue == "FIDER")
                        FillFiderRow(row, row.Cells["idfiders"].Value.ToString(), count, period, colWidth);
                    else
                        FillObjectRow(row, row.Cells["idfiders"].Value.ToString(), count);
                    kolAll++;
                    ik++;
                    pb.PerformStep();
                }
            }
            finally
            {
                pb.Visible = false;
                Cursor = Cursors.Default;
                isRefresh = false;
            }
        }

        /// <summary>
        /// A row of an object (its points in idfiders): a day is complete when every point has all its
        /// data of the day (the points' own count of intervals, 48 half hours, or 3 readings),
        /// incomplete when some have, else without data.
        /// </summary>
        private void FillObjectRow(DataGridViewRow row, string fiders, int count)
        {
            if (string.IsNullOrEmpty(fiders))
                return;
            int kol = fiders.Split(',').Length;
            string dr = (int.Parse(row.Cells["drds"].Value.ToString()) + 1).ToString();
            string day = Config.Instance.DataAnalysis2Monthly
                ? MainVar.cDB_TYPE == "MS" ? "DATEADD(m, DATEDIFF(m, 0, dt), 0)" : MainVar.cDB_TYPE == "ORA" ? "trunc(dt,'MM')" : "date_trunc('month', dt)"
                : MainVar.cDB_TYPE == "MS" ? "DATEADD(d, DATEDIFF(d, 0, dt), 0)" : MainVar.cDB_TYPE == "ORA" ? "trunc(dt)" : "date_trunc('day', dt)";
            string query;
            switch (GetTabIndex)
            {
                case TabType.Gr:
                    query = "SELECT dts, count(*) as cnt FROM (SELECT g.idfiders, {0} as dts FROM d_gr g, t_schet s, sp_grcom c WHERE g.idfiders IN ({1}) AND g.dr = {2} AND g.val IS NOT NULL"
                        + " AND s.idfiders = g.idfiders AND s.dt_end IS NULL AND c.idgrcom = s.idgrcom AND g.dt >= {3} AND g.dt < {4} GROUP BY g.idfiders, {0}, c.value HAVING count(*) >= 1440 / c.value) t GROUP BY dts";
                    break;
                case TabType.Gr30:
                    query = "SELECT dts, count(*) as cnt FROM (SELECT idfiders, {0} as dts FROM d_gr30 WHERE idfiders IN ({1}) AND dr = {2} AND val IS NOT NULL AND dt >= {3} AND dt < {4}"
                        + " GROUP BY idfiders, {0} HAVING count(*) >= 48) t GROUP BY dts";
                    break;
                default:
                    query = "SELECT dts, count(*) as cnt FROM (SELECT idfiders, {0} as dts FROM d_autoread WHERE idfiders IN ({1}) AND dr = {2} AND zn1 IS NOT NULL AND dt >= {3} AND dt < {4}"
                        + " GROUP BY idfiders, {0}) t GROUP BY dts";
                    break;
            }
            DataTable t = dm.ExecQry(query, day, fiders, dr, MainVar.DateToDateFormat(EdDtStart.Value.Date), MainVar.DateToDateFormat(EdDtEnd.Value.Date.AddDays(1)));
            bool taken = false;
            row.Cells["idfiders"].Style.BackColor = Color.LightGreen;
            foreach (DataGridViewColumn column in row.DataGridView.Columns.OfType<TextAndImageColumn>())
            {
                DateTime dt;
                if (!DateTime.TryParseExact(column.Name, "dd.MM.yyyy", null, System.Globalization.DateTimeStyles.None, out dt))
                    continue;
                DataRow found = t == null ? null : t.Rows.Cast<DataRow>().FirstOrDefault(r => Convert.ToDateTime(r["dts"]).Date == dt);
                int full = found == null ? 0 : Convert.ToInt32(found["cnt"]);
                Color color = full == kol ? Color.LightGreen : full > 0 ? Color.Gold : Color.OrangeRed;
                row.Cells[column.Index].Style.BackColor = color;
                row.Cells[column.Index].ToolTipText = $"{row.Cells["nameobject"].Value} / {column.Name} / {full} / {kol}";
                if (color != Color.LightGreen)
                    row.Cells["idfiders"].Style.BackColor = color == Color.OrangeRed || row.Cells["idfiders"].Style.BackColor == Color.OrangeRed ? Color.OrangeRed : Color.Gold;
                else
                {
                    if (!taken)
                    {
                        kolFull++;
                        taken = true;
                    }
                    if (dt == EdDtEnd.Value.Date || (Config.Instance.DataAnalysis2Monthly && dt.AddMonths(1) > EdDtEnd.Value.Date))
                        endMonth++;
                }
            }
        }

        /// <summary>
        /// The events of the meters (d_jurnal, named by sp_sob for the meter's type) per point and day:
        /// a day with events is gold, with a critical one (CodeArr, script events too) red, and so is the point; the cell
        /// keeps its events (date, path, point, description, code) for the detail grid; a point with
        /// script events (code -100) is marked in haveScript.
        /// </summary>
        private void RefreshEvent()
        {
            isRefresh = true;
            Cursor = Cursors.WaitCursor;
            dtStartfilt = EdDtStart.Value.Date;
            dtEndfilt = EdDtEnd.Value.Date;
            GrdDetail.Rows.Clear();
            try
            {
                PrepareGrid(GrdEvent);
                pbEvent.Maximum = Math.Max(1, GrdEvent.Rows.Count);
                pbEvent.Value = 0;
                pbEvent.Visible = true;
                foreach (DataGridViewRow row in GrdEvent.Rows)
                {
                    string fiders = row.Cells["idfiders"].Value.ToString();
                    DataTable t = string.IsNullOrEmpty(fiders) ? null : dm.ExecQry(@"SELECT j.dt, j.idfiders, coalesce(s.namesob, cast(j.idsob as varchar)) as namesob, coalesce(s.gostcode, j.idsob) as gostcode,
 {0}fgetfiderpath(j.idfiders, 0) as path, f.namefider
FROM d_jurnal j JOIN t_fiders f ON f.idfiders = j.idfiders
 LEFT JOIN t_schet m ON m.idschet = {0}fgetidschet(j.idfiders, j.dt)
 LEFT JOIN sp_sob s ON s.idsob = j.idsob AND s.idtypeschet = m.idtypeschet
WHERE j.idfiders IN ({1}) AND j.dt >= {2} AND j.dt < {3} ORDER BY j.dt",
                        MainVar.FuncPrefix, fiders, MainVar.DateToDateFormat(EdDtStart.Value.Date), MainVar.DateToDateFormat(EdDtEnd.Value.Date.AddDays(1)));
                    var days = new Dictionary<string, List<string[]>>();
                    bool critical = false, script = false;
                    if (t != null)
                        foreach (DataRow r in t.Rows)
                        {
                            DateTime dt = Convert.ToDateTime(r["dt"]);
                            string key = (Config.Instance.DataAnalysis2Monthly ? new DateTime(dt.Year, dt.Month, 1) : dt.Date).ToString("dd.MM.yyyy");
                            int code = Convert.ToInt32(r["gostcode"]);
                            critical |= Array.IndexOf(CodeArr, code) >= 0;
                            script |= code == CodeArr[0];
                            if (!days.ContainsKey(key))
                                days.Add(key, new List<string[]>());
                            days[key].Add(new[] { dt.ToString(MainVar.cDTime), r["path"].ToString(), r["namefider"].ToString(), r["namesob"].ToString(), code.ToString() });
                        }
                    foreach (var day in days)
                    {
                        if (!GrdEvent.Columns.Contains(day.Key))
                            continue;
                        DataGridViewCell cell = row.Cells[day.Key];
                        cell.Value = day.Value.Count;
                        cell.Tag = day.Value.Cast<object>().ToArray();
                        cell.Style.BackColor = day.Value.Any(e => Array.IndexOf(CodeArr, int.Parse(e[4])) >= 0) ? Color.OrangeRed : Color.Gold;
                        cell.ToolTipText = $"{row.Cells["nameobject"].Value} / {day.Key} / {day.Value.Count}";
                    }
                    if (days.Count > 0)
                        row.Cells["idfiders"].Style.BackColor = critical ? Color.OrangeRed : Color.Gold;
                    row.Cells["haveScript"].Value = script ? "1" : "0";
                    kolAll++;
                    pbEvent.PerformStep();
                }
            }
            finally
            {
                pbEvent.Visible = false;
                Cursor = Cursors.Default;
                isRefresh = false;
            }
            UpdateEventFilter();
        }
    }
}
