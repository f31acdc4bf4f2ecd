/*
 * Builds, in the constructor, one point's half-hour values for the days from dtBeg to dtEnd, read
 * from d_gr30 for the channels in dr. The rows are spread into a grid with one row per interval
 * end and one column per channel that has data. Each cell is coloured from its rcode. The same
 * values feed one chart curve per channel on a date axis spanning the whole days. The window's
 * size and place are restored from Config on load and saved on closing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ARM.Properties;
using ComponentFactory.Krypton.Toolkit;
using ZedGraph;

namespace ARM
{
    /// <summary>
    /// One point's 30-minute values (d_gr30) of the days, by channel, as a table coloured by the
    /// values' result codes and as a chart.
    /// </summary>
    public class ViewDailyGr_Lite : KryptonForm
    {
        private readonly KryptonDataGridView grid = new KryptonDataGridView
        {
            Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells
        };
        private readonly ZedGraphControl chart = new ZedGraphControl { Dock = DockStyle.Fill };

        public ViewDailyGr_Lite(DM dm, int idFider, DateTime dtBeg, DateTime dtEnd, string dr, bool sources)
        {
            string name = dm.GetStringNE("SELECT namefider FROM t_fiders WHERE idfiders = {0}", idFider);
            // The end date is added only when it falls on another day than the start.
            Text = name + " " + dtBeg.ToString(MainVar.cDT) + (dtEnd.Date != dtBeg.Date ? " - " + dtEnd.ToString(MainVar.cDT) : "");
            Size = new Size(900, 650);
            StartPosition = FormStartPosition.CenterParent;
            KeyPreview = true;
            // KeyPreview lets the form see Escape before the focused grid does.
            KeyDown += (s, e) => { if (e.KeyCode == Keys.Escape) Close(); };
            var sc = new KryptonSplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
            sc.Panel1.Controls.Add(chart);
            sc.Panel2.Controls.Add(grid);
            Controls.Add(sc);

            int eType = dm.GetNumberNE("SELECT coalesce(etype, 0) FROM t_fiders WHERE idfiders = {0}", idFider);
            // An empty dr reads channel 1; the upper bound is midnight after dtEnd, exclusive, so
            // dtBeg 01.03 and dtEnd 02.03 read from 01.03 00:00 up to 03.03 00:00.
            DataTable t = dm.ExecQryNE(@"SELECT dt, ind, dr, real_val2, rcode FROM d_gr30 WHERE idfiders = {0} AND dr IN ({1}) AND dt >= {2} AND dt < {3} ORDER BY dt, ind, dr",
                idFider, string.IsNullOrEmpty(dr) ? "1" : dr, MainVar.DateToDateFormat(dtBeg.Date), MainVar.DateToDateFormat(dtEnd.Date.AddDays(1)));
            // Only channels that actually have rows get a column and a curve; a null table gives
            // none.
            List<int> drs = t == null ? new List<int>() : t.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["dr"])).Distinct().OrderBy(d => d).ToList();

            grid.Columns.Add("tm", CommonResource.lblTime);
            // Columns are named "dr" plus the channel so the loop below can find a row's cell by
            // name.
            foreach (int d in drs)
                grid.Columns.Add("dr" + d, MainVar.DirectionToStr(d, eType, sources));
            GraphPane pane = chart.GraphPane;
            pane.Title.Text = Text;
            pane.XAxis.Type = AxisType.Date;
            pane.XAxis.Scale.Min = new XDate(dtBeg.Date);
            pane.XAxis.Scale.Max = new XDate(dtEnd.Date.AddDays(1));
            pane.XAxis.Title.Text = CommonResource.lblTime;
            pane.YAxis.Title.Text = MainVar.DirectionToLabelEType(eType, false);
            // One point list per channel, with the same keys as the columns.
            var curves = drs.ToDictionary(d => d, d => new PointPairList());
            // Keyed by interval end, so all channels of one interval share a row; the query's
            // order makes rows appear in time order.
            var rows = new Dictionary<DateTime, DataGridViewRow>();
            if (t != null)
                foreach (DataRow r in t.Rows)
                {
                    // An interval is shown at its end: interval 1 of a day ends at 00:30.
                    DateTime end = Convert.ToDateTime(r["dt"]).Date.AddMinutes(Convert.ToInt32(r["ind"]) * 30);
                    DataGridViewRow row;
                    if (!rows.TryGetValue(end, out row))
                    {
                        row = grid.Rows[grid.Rows.Add(end.ToString(MainVar.cDTimeWithoutSec))];
                        rows.Add(end, row);
                    }
                    int d = Convert.ToInt32(r["dr"]);
                    DataGridViewCell cell = row.Cells["dr" + d];
                    cell.Value = r["real_val2"];
                    // A null rcode keeps the default cell colour.
                    if (r["rcode"] != DBNull.Value)
                        cell.Style.BackColor = MainVar.Rcode2Color((MainVar.Rcode)Convert.ToInt32(r["rcode"]));
                    // A null value adds no chart point, though the cell still takes the null.
                    if (r["real_val2"] != DBNull.Value)
                        curves[d].Add(new XDate(end), Convert.ToDouble(r["real_val2"]));
                }
            int k = 0;
            foreach (var c in curves)
                pane.AddCurve(MainVar.DirectionToStr(c.Key, eType, sources), c.Value, new[] { Color.Blue, Color.Red, Color.Green, Color.DarkOrange }[k++ % 4], SymbolType.Circle);
            // Recomputes the axes after all curves are added.
            chart.AxisChange();

            Load += (s, e) =>
            {
                if (!Config.Instance.ViewDailyGrLiteSize.IsEmpty)
                {
                    // Manual is needed here, or the CenterParent start would ignore the saved
                    // Location.
                    StartPosition = FormStartPosition.Manual;
                    Size = Config.Instance.ViewDailyGrLiteSize;
                    Location = Config.Instance.ViewDailyGrLiteLocation;
                }
                // Done on load so the halving uses the final client height.
                sc.SplitterDistance = ClientSize.Height / 2;
            };
            FormClosing += (s, e) =>
            {
                // Saved on every close, so the next window opens with the same size and place.
                Config.Instance.ViewDailyGrLiteSize = Size;
                Config.Instance.ViewDailyGrLiteLocation = Location;
            };
        }
    }
}
