using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;
using ARM.Properties;
using ComponentFactory.Krypton.Toolkit;
using ZedGraph;

namespace ARM
{
    /// <summary>The resource types of the tree's nodes (t_conftree.etype, t_sysparam ETYPE).</summary>
    public static class eParamType
    {
        public const int ENERGY = 1;
    }

    public enum GraphType { None, Lines, Bars, Pie }

    /// <summary>
    /// The base of the views the view window (fView) hosts beside its object tree: the view reads the
    /// selection of the tree (points, groups, links) on each refresh and shows it as a table
    /// (RefreshTextData) or as a chart (RefreshGraphData); the helpers of the zones, limits and charts
    /// the views share.
    /// </summary>
    public partial class fBaseViewForm : KryptonForm
    {
        /// <summary>The date modes the view window keeps in fixType.</summary>
        protected enum dtType { day, month, period, year, lastval, dayshift, periodshift }

        /// <summary>The data getLastDataDate looks at: the intervals of d_gr.</summary>
        protected enum DataType { Gr }

        protected DM gn;
        protected DM mz;
        protected DataSet ds = new DataSet();
        protected MainW mainW;
        protected fView viewF;
        /// <summary>The resource type of the selection (eParamType).</summary>
        protected int eType = eParamType.ENERGY;
        /// <summary>The selected points, groups and the points of the groups: ids, comma separated, "-1" for none.</summary>
        protected string selFiders = "-1";
        protected string selGroups = "-1";
        protected string selGroupFiders = "-1";
        /// <summary>The points selected through links: point id, the link's path in the tree.</summary>
        protected Dictionary<int, string> selLinks = new Dictionary<int, string>();
        protected bool noRefresh;
        protected bool needRedrawGraph;
        /// <summary>The day whose zones colour the table.</summary>
        protected DateTime curSutDate = DateTime.Today;
        /// <summary>The zones of curSutDate's month (getZoneWorkDataSet with the cache); null reads them anew.</summary>
        protected DataSet zoneDS;
        protected string Sql = "";
        protected string Sql1 = "";
        /// <summary>The view follows the clock (a timed refresh): the dates are not edited by hand.</summary>
        protected bool TimeRefreshChecked;
        /// <summary>How many of the last levels of a point's path its table header shows (0: all).</summary>
        protected int PathLevelVisible;

        private static readonly Color[] palette =
        {
            Color.Blue, Color.Red, Color.Green, Color.DarkOrange, Color.Purple, Color.Brown, Color.DarkCyan,
            Color.Magenta, Color.Olive, Color.Navy, Color.Maroon, Color.Teal, Color.Gray, Color.DeepPink
        };

        public fBaseViewForm(DM dm, object mainW, object viewF)
        {
            gn = mz = dm;
            this.mainW = mainW as MainW;
            this.viewF = viewF as fView;
        }

        #region Virtuals
        public virtual void RefreshTextData() { }
        public virtual void RefreshGraphData() { }
        public virtual void CreateGraph(ZedGraphControl zgc) { }
        public virtual bool isTxtMode() { return true; }
        public virtual void doPrintPreview() { }
        /// <summary>The tree the selection comes from changed (objects or groups).</summary>
        public virtual void TCTreeChanged() { }
        public virtual void SetGridFont() { }
        /// <summary>The resource type of the selection changed.</summary>
        public virtual void OnETypeChange() { }
        public virtual void AdjustControlsEx() { }
        /// <summary>The dates as the settings or the timed refresh want them.</summary>
        public virtual void AdjustDt() { }
        protected virtual int GetZoneType() { return -1; }
        protected virtual string GetPrintTitle() { return Text; }
        protected virtual GraphType GetGraphType() { return GraphType.None; }
        protected virtual DateTime GetDtBeg() { return DateTime.Today; }
        protected virtual DateTime GetDtEnd() { return DateTime.Today; }
        protected virtual DataGridView GetCurrentGrid() { return null; }
        /// <summary>The grid of headers above the view's grid: its column headers and visible rows name each grid column whose name begins with its column's name.</summary>
        protected virtual DataGridView GetHeaderGrid() { return null; }
        protected virtual void DrawZoneWork(ZedGraphControl zgc, DateTime begDate, DateTime endDate, int zonetype) { }

        /// <summary>The grid the spreadsheet export takes, the names of its reports and whether its first column stays fixed.</summary>
        public virtual void GetDataToExcel(out DataGridView dataView, out List<string> reportNames, out bool useFixedColumn)
        {
            string reportName;
            GetDataToExcel(out dataView, out reportName, out useFixedColumn);
            reportNames = reportName == null ? null : new List<string> { reportName };
        }

        public virtual void GetDataToExcel(out DataGridView dataView, out string reportName, out bool useFixedColumn)
        {
            dataView = GetCurrentGrid();
            reportName = null;
            useFixedColumn = false;
        }
        #endregion

        protected bool isGroupSelected()
        {
            return viewF != null && viewF.IsGroupSelected;
        }

        /// <summary>Reads the selection's resource type and lays the view's controls out for it.</summary>
        public void AdjustControls()
        {
            if (viewF != null)
                eType = viewF.EType;
            AdjustControlsEx();
        }

        /// <summary>
        /// Reads the selection of the view window's trees and shows it: the table in text mode, else
        /// the chart. Nothing happens while noRefresh is set.
        /// </summary>
        public void RefreshData()
        {
            if (noRefresh || viewF == null)
                return;
            noRefresh = true;
            Cursor = Cursors.WaitCursor;
            try
            {
                ReadSelection();
                if (isTxtMode())
                    RefreshTextData();
                else
                    RefreshGraphData();
            }
            catch (Exception ex)
            {
                Err.ShowError(CommonResource.cError, ex.Message, ex.ToString());
            }
            finally
            {
                Cursor = Cursors.Default;
                noRefresh = false;
            }
        }

        private void ReadSelection()
        {
            eType = viewF.EType;
            selLinks = new Dictionary<int, string>();
            var fiders = new List<string>();
            foreach (ecTreeNode node in viewF.GetSelectedTreeNodes())
                foreach (ecTreeNode n in LoadSelectFidersTree2.Subtree(node))
                {
                    if (n.TypeDenom != "FIDER" && n.TypeDenom != "CALCDATA" && n.TypeDenom != "LINK")
                        continue;
                    if (!fiders.Contains(n.IdReal.ToString()))
                        fiders.Add(n.IdReal.ToString());
                    if (n.TypeDenom == "LINK" && !selLinks.ContainsKey(n.IdReal))
                        selLinks.Add(n.IdReal, n.Parent == null ? "" : n.Parent.FullPath.Replace(n.TreeView.PathSeparator, " / "));
                }
            selFiders = fiders.Count == 0 ? "-1" : string.Join(",", fiders);
            selGroups = viewF.GetSelectedGroups();
            selGroupFiders = "-1";
            if (selGroups != "-1")
            {
                DataTable t = gn.ExecQryNE("SELECT DISTINCT idfiders FROM gr_sostav WHERE idgr IN ({0})", selGroups);
                if (t != null && t.Rows.Count > 0)
                    selGroupFiders = string.Join(",", t.Rows.Cast<DataRow>().Select(r => r[0].ToString()));
            }
        }

        /// <summary>
        /// Lays the visible controls of a top panel out from the left in their order, gap apart,
        /// leaving out the named ones (the caller places them): the left of the first free place.
        /// </summary>
        protected int AdjustTopPanel(Control panel, int gap, params string[] placedByCaller)
        {
            int left = gap;
            foreach (Control c in panel.Controls.Cast<Control>().OrderBy(c => c.Left))
            {
                if (!c.Visible || placedByCaller.Contains(c.Name))
                    continue;
                c.Left = left;
                left += c.Width + gap;
            }
            return left;
        }

        #region Zones and limits
        /// <summary>
        /// The zone sets (sp_seasonw) in the combo box, "no zones" (-1) first. Without reload only an
        /// empty box is filled; the selection is kept by its value.
        /// </summary>
        protected void LoadZone(ComboBox cb, bool reload = true)
        {
            if (!reload && cb.Items.Count > 0)
                return;
            bool old = noRefresh;
            noRefresh = true;
            try
            {
                object selected = cb.SelectedValue;
                var table = new DataTable();
                table.Columns.Add("idstree", typeof(int));
                table.Columns.Add("name", typeof(string));
                table.Rows.Add(-1, CommonResource.cNotPresent);
                DataTable zones = gn.ExecQryNE("SELECT idstree, name FROM sp_seasonw ORDER BY idstree");
                if (zones != null)
                    foreach (DataRow r in zones.Rows)
                        table.Rows.Add(Convert.ToInt32(r["idstree"]), r["name"].ToString());
                cb.DisplayMember = "name";
                cb.ValueMember = "idstree";
                cb.DataSource = table;
                if (selected != null && table.Select("idstree = " + selected).Length > 0)
                    cb.SelectedValue = selected;
                else
                    cb.SelectedIndex = 0;
            }
            finally
            {
                noRefresh = old;
            }
        }

        /// <summary>
        /// The zones (t_ZonesWork: idzone, StartW, EndW in half hours of the day, from 1) of the zone
        /// set for the month of the date; with useCache the set read last (zoneDS) is taken.
        /// </summary>
        protected DataSet getZoneWorkDataSet(DateTime date, int zone, bool useCache)
        {
            if (useCache && zoneDS != null)
                return zoneDS;
            var set = new DataSet();
            gn.ExecQry(set, "t_ZonesWork", @"SELECT z.idzone, z.startw as StartW, z.endw as EndW FROM t_zoneswork z, t_seasons s, t_seasonsmonth m
WHERE s.idstree = {0} AND m.idseason = s.idseason AND z.idseason = s.idseason AND m.idmonth = {1} ORDER BY z.startw", zone, date.Month);
            if (set.Tables["t_ZonesWork"] == null)
                set.Tables.Add("t_ZonesWork");
            if (useCache)
                zoneDS = set;
            return set;
        }

        /// <summary>The zones' colours by interval: the views colour their tables and charts from the zones themselves (v_zones, sp_zonenames), so none are kept.</summary>
        protected void fillZoneColorArray(DataTable zones, bool hours)
        {
        }

        /// <summary>The start of an interval of a day: its number of half hours after midnight.</summary>
        protected DateTime IntervalToDateTime(DateTime day, int interval)
        {
            return day.Date.AddMinutes(interval * 30);
        }
        #endregion

        #region Data
        /// <summary>The last day with interval data of the points; today when they have none.</summary>
        protected DateTime getLastDataDate(string fiders, DataType type)
        {
            if (string.IsNullOrEmpty(fiders) || fiders == "-1")
                return DateTime.Today;
            DataTable t = gn.ExecQryNE("SELECT max(dt) FROM d_gr WHERE idfiders IN ({0}) AND val IS NOT NULL", fiders);
            return t == null || t.Rows.Count == 0 || t.Rows[0][0] == DBNull.Value ? DateTime.Today : Convert.ToDateTime(t.Rows[0][0]).Date;
        }

        /// <summary>
        /// The select of a chart's intervals, to be formatted with {0} the interval in minutes, {1} the
        /// conditions ("and ...") and {2} the functions' prefix: per point and channel the interval's
        /// day (dts, dt), time (tms), number (ind) and values (val, with losses real_val, without
        /// real_val2), the share of the interval present (cnt_koef) and the ratio (koef); a
        /// technical chart reads the meters' own intervals (v_tech_gr), a forecast its values (pr_val).
        /// </summary>
        protected string getSQLMaska(bool tech, bool prognoz)
        {
            string v = prognoz ? "tg.pr_val" : "tg.val";
            string dts = MainVar.DbDateToDbDateStr("tg.dt");
            if (tech)
                return "SELECT {2}fIntervalToStr(max(tg.ind - 1) / ({0} / grinterval) + 1, {0}) as tms, " + dts + " as dts, cast(tg.dr as varchar(10)) as drs, tg.idfiders, tg.dr, min(tg.dt) as dt,"
                    + " max(tg.ind - 1) / ({0} / grinterval) + 1 as ind, sum(tg.val) as val, sum(tg.val * tg.koef) as real_val, sum(tg.val * tg.koef) as real_val2, max(tg.rcode) as rcode,"
                    + " ({0} / grinterval) / count(*) as cnt_koef, max(tg.koef) as koef"
                    + " FROM v_tech_gr tg WHERE grinterval <= {0} {1} GROUP BY tg.idfiders, tg.dr, " + dts + ", grinterval, (tg.ind - 1) / ({0} / grinterval)";
            return "SELECT {2}fIntervalToStr(max(tg.ind - 1) / ({0} / 30) + 1, {0}) as tms, " + dts + " as dts, cast(tg.dr as varchar(10)) as drs, tg.idfiders, tg.dr, min(tg.dt) as dt,"
                + " max(tg.ind - 1) / ({0} / 30) + 1 as ind, sum(" + v + ") as val, sum(" + (prognoz ? v : "tg.real_val") + ") as real_val, sum(" + (prognoz ? v : "tg.real_val2") + ") as real_val2,"
                + " max(tg.rcode) as rcode, ({0} / 30) / count(*) as cnt_koef, 1.0 as koef" + (prognoz ? ", sum(tg.pr_val) as pr_val" : "")
                + " FROM d_gr30 tg WHERE 1=1 {1} GROUP BY tg.idfiders, tg.dr, " + dts + ", (tg.ind - 1) / ({0} / 30)";
        }

        /// <summary>The names of the tree nodes above the point, from the top.</summary>
        protected string GetFiderPath(int idFider)
        {
            return gn.GetStringNE("SELECT {0}fgetfiderpath({1}, 0){2}", MainVar.FuncPrefix, idFider, MainVar.OraDual);
        }

        /// <summary>Each header of the grid's first row shows the last levels of its path (the full path is kept in the hidden last row).</summary>
        protected void SetTreePathShortByLevel(DataGridView grid, int levels)
        {
            if (grid.Rows.Count == 0)
                return;
            DataGridViewRow full = grid.Rows[grid.Rows.Count - 1];
            for (int i = 1; i < grid.Columns.Count; i++)
            {
                string path = Convert.ToString(full.Cells[i].Value);
                string[] parts = path.Split(new[] { " / " }, StringSplitOptions.None);
                grid.Columns[i].HeaderText = levels <= 0 || parts.Length <= levels ? path : string.Join(" / ", parts.Skip(parts.Length - levels));
            }
        }

        /// <summary>The grid of the view in a new spreadsheet: its visible columns and rows under the headers shown above them.</summary>
        public void ExportToExcel()
        {
            DataGridView grid;
            List<string> names;
            bool fixedColumn;
            GetDataToExcel(out grid, out names, out fixedColumn);
            if (grid == null || grid.Columns.Count == 0)
                return;
            Office.ATableDocument doc = Office.ATableDocument.GetInstance();
            if (doc == null || !doc.Create())
            {
                Err.ShowError(CommonResource.cError, CommonResource.mTableEditorErr);
                return;
            }
            List<DataGridViewColumn> columns = grid.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).OrderBy(c => c.DisplayIndex).ToList();
            DataGridView heads = GetHeaderGrid();
            List<DataGridViewRow> headRows = heads == null ? new List<DataGridViewRow>() : heads.Rows.Cast<DataGridViewRow>().Where(r => r.Visible).ToList();
            int top = heads != null && heads.ColumnHeadersVisible ? 1 : 0;
            for (int c = 0; c < columns.Count; c++)
            {
                DataGridViewColumn head = heads == null ? null : heads.Columns.Cast<DataGridViewColumn>().FirstOrDefault(h => h.Name == columns[c].Name || columns[c].Name.StartsWith(h.Name + "_"));
                if (head != null && top == 1)
                    doc.SetCellValue(1, c + 1, head.HeaderText);
                for (int h = 0; head != null && h < headRows.Count; h++)
                    doc.SetCellValue(top + h + 1, c + 1, headRows[h].Cells[head.Index].Value);
                doc.SetCellValue(top + headRows.Count + 1, c + 1, columns[c].HeaderText);
            }
            int row = top + headRows.Count + 2;
            foreach (DataGridViewRow r in grid.Rows)
                if (r.Visible)
                {
                    for (int c = 0; c < columns.Count; c++)
                        doc.SetCellValue(row, c + 1, r.Cells[columns[c].Index].Value);
                    row++;
                }
            doc.Show();
            doc.Release();
        }

        /// <summary>The print preview of the view's grid under its title.</summary>
        public void PrintGridPreview()
        {
            DataGridView grid = GetCurrentGrid();
            if (grid == null)
                return;
            string title = GetPrintTitle();
            int next = 0;
            var doc = new PrintDocument();
            doc.BeginPrint += (s, e) => next = 0;
            doc.PrintPage += (s, e) =>
            {
                float y = e.MarginBounds.Top;
                e.Graphics.DrawString(title, Font, Brushes.Black, e.MarginBounds.Left, y);
                y += Font.GetHeight(e.Graphics) * 3;
                List<DataGridViewColumn> columns = grid.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).OrderBy(c => c.DisplayIndex).ToList();
                float width = (float)e.MarginBounds.Width / Math.Max(1, columns.Count);
                for (; next < grid.Rows.Count && y < e.MarginBounds.Bottom; next++)
                {
                    if (!grid.Rows[next].Visible)
                        continue;
                    for (int c = 0; c < columns.Count; c++)
                        e.Graphics.DrawString(Convert.ToString(grid.Rows[next].Cells[columns[c].Index].FormattedValue), Font, Brushes.Black,
                            new RectangleF(e.MarginBounds.Left + c * width, y, width, Font.GetHeight(e.Graphics)));
                    y += Font.GetHeight(e.Graphics) + 2;
                }
                e.HasMorePages = next < grid.Rows.Count;
            };
            using (var preview = new PrintPreviewDialog { Document = doc })
                preview.ShowDialog(this);
        }
        #endregion

        #region Charts
        protected Color GetColor(int index)
        {
            return palette[Math.Abs(index) % palette.Length];
        }

        /// <summary>The colour the share t of the way from a to b.</summary>
        protected Color Lerp(Color a, Color b, float t)
        {
            return Color.FromArgb((int)(a.A + (b.A - a.A) * t), (int)(a.R + (b.R - a.R) * t), (int)(a.G + (b.G - a.G) * t), (int)(a.B + (b.B - a.B) * t));
        }

        protected void SetGraphFonts(ref GraphPane pane)
        {
            pane.Title.FontSpec.Size = 14;
            pane.XAxis.Title.FontSpec.Size = pane.YAxis.Title.FontSpec.Size = 12;
            pane.XAxis.Scale.FontSpec.Size = pane.YAxis.Scale.FontSpec.Size = 10;
            pane.Legend.FontSpec.Size = 10;
        }

        /// <summary>The points' marks of the curves: hidden while the button is checked.</summary>
        protected void CharsTrigger(ZedGraphControl zgc, ToolStripButton button, bool refresh)
        {
            foreach (CurveItem curve in zgc.GraphPane.CurveList)
                if (curve is LineItem)
                    ((LineItem)curve).Symbol.IsVisible = !button.Checked;
            if (refresh)
                zgc.Refresh();
        }

        /// <summary>The curves one pixel wider or narrower (1 to 10): the new width.</summary>
        protected void LineIncreaseDecrease(ZedGraphControl zgc, bool increase, bool refresh, out float width)
        {
            width = 1;
            LineItem first = zgc.GraphPane.CurveList.OfType<LineItem>().FirstOrDefault();
            if (first != null)
                width = Math.Max(1, Math.Min(10, first.Line.Width + (increase ? 1 : -1)));
            foreach (LineItem curve in zgc.GraphPane.CurveList.OfType<LineItem>())
                curve.Line.Width = width;
            if (refresh)
                zgc.Refresh();
        }

        /// <summary>Smooth or stepped curves; their points' marks only on plain lines.</summary>
        protected void CurveSmoothing(ZedGraphControl zgc, bool smooth, bool histo, bool refresh)
        {
            foreach (LineItem curve in zgc.GraphPane.CurveList.OfType<LineItem>())
            {
                curve.Line.IsSmooth = smooth;
                curve.Line.StepType = histo ? StepType.RearwardStep : StepType.NonStep;
                curve.Symbol.IsVisible = !smooth && !histo;
            }
            if (refresh)
                zgc.Refresh();
        }

        /// <summary>
        /// The width of the chart's window on the time axis as the combo box says: the whole period,
        /// a day, 12 hours, then 11 down to 1 hour from the start; the rest scrolls.
        /// </summary>
        protected void ScaleRecalculation(ZedGraphControl zgc, bool refresh, ToolStripComboBox cb, DateTime beg, DateTime end)
        {
            GraphPane pane = zgc.GraphPane;
            if (pane.XAxis.Type != AxisType.Date)
                return;
            int index = Math.Max(0, cb.SelectedIndex);
            double hours = index == 0 ? (end.Date.AddDays(1) - beg.Date).TotalHours : index == 1 ? 24 : index == 2 ? 12 : 14 - index;
            pane.XAxis.Scale.Min = new XDate(beg.Date);
            pane.XAxis.Scale.Max = new XDate(beg.Date.AddHours(hours));
            zgc.IsShowHScrollBar = index != 0;
            if (refresh)
            {
                zgc.AxisChange();
                zgc.Refresh();
            }
        }

        /// <summary>The value axis from zero while the button is checked (the button is switched first when toggle).</summary>
        protected void ScaleFromZero(ZedGraphControl zgc, ToolStripButton button, bool toggle, bool refresh)
        {
            if (toggle)
                button.Checked = !button.Checked;
            GraphPane pane = zgc.GraphPane;
            if (button.Checked && pane.YAxis.Scale.Min > 0)
                pane.YAxis.Scale.Min = 0;
            else if (!button.Checked && toggle)
                pane.YAxis.Scale.MinAuto = true;
            if (refresh)
            {
                zgc.AxisChange();
                zgc.Refresh();
            }
        }

        /// <summary>The tip of a chart's point: the curve, the time and the value.</summary>
        protected string zedGraph_PointValueEvent(ZedGraphControl sender, GraphPane pane, CurveItem curve, int iPt)
        {
            PointPair p = curve[iPt];
            string x = pane.XAxis.Type == AxisType.Date ? XDate.ToString(p.X, "dd.MM.yyyy HH:mm") : p.X.ToString();
            return curve.Label.Text + "\r\n" + x + "\r\n" + p.Y.ToString("0.###");
        }

        /// <summary>The zones are drawn anew for the zoomed range.</summary>
        protected void zedGr_ZoomEvent(ZedGraphControl sender, ZoomState oldState, ZoomState newState)
        {
            DrawZoneWork(sender, GetDtBeg().Date, GetDtEnd().Date, GetZoneType());
        }

        /// <summary>The mouse works as ZedGraph has it.</summary>
        protected bool zedGr_MouseDownEvent(ZedGraphControl sender, MouseEventArgs e)
        {
            return false;
        }
        #endregion
    }
}
