using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using ARM.Properties;
using ComponentFactory.Krypton.Toolkit;

namespace ARM.Common
{
    /// <summary>
    /// The summary of a data analysis grid: for each day (or month, or the last reading) of the
    /// period, how many of the shown points have complete data, incomplete data, no data, are not
    /// requested or have no request point, and the share of complete ones; the whole period last.
    /// </summary>
    public class Statistic : KryptonForm
    {
        private static readonly Color[] colors = { Color.LightGreen, Color.Gold, Color.OrangeRed, Color.LightGray, Color.Violet };

        public Statistic(DataGridView grd, int tab, DateTime dtStart, DateTime dtEnd)
        {
            Text = CommonResource.cFiderSummary;
            Size = new Size(720, 500);
            StartPosition = FormStartPosition.CenterParent;
            var grid = new KryptonDataGridView
            {
                Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
            };
            Controls.Add(grid);
            grid.Columns.Add("dt", CommonResource.cDate);
            string[] names = { CommonResource.cDAfull, CommonResource.cDAnotFull, CommonResource.cDAnoData, CommonResource.lbNoAsk, CommonResource.lbWithoutPort };
            for (int i = 0; i < names.Length; i++)
            {
                grid.Columns.Add("c" + i, names[i]);
                grid.Columns[i + 1].HeaderCell.Style.BackColor = colors[i];
            }
            grid.Columns.Add("pr", "%");
            if (grd == null)
                return;

            // The last-reading tab (4) has the one column "last"; its oldest readings are red.
            var columns = grd.Columns.Cast<DataGridViewColumn>().Where(c =>
            {
                DateTime d;
                return tab == 4 ? c.Name == "last" : DateTime.TryParseExact(c.Name, "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out d) && d >= dtStart.Date && d <= dtEnd.Date;
            }).ToList();
            var rows = grd.Rows.Cast<DataGridViewRow>().Where(r => r.Visible).ToList();
            var total = new int[colors.Length];
            foreach (DataGridViewColumn c in columns)
            {
                var counts = new int[colors.Length];
                foreach (DataGridViewRow r in rows)
                {
                    Color back = r.Cells[c.Index].Style.BackColor;
                    int i = Array.IndexOf(colors, back == Color.Red ? Color.OrangeRed : back);
                    if (i >= 0)
                        counts[i]++;
                }
                for (int i = 0; i < total.Length; i++)
                    total[i] += counts[i];
                AddRow(grid, c.HeaderText, counts, rows.Count);
            }
            AddRow(grid, CommonResource.cSumAll, total, rows.Count * columns.Count);
            grid.Rows[grid.Rows.Count - 1].DefaultCellStyle.BackColor = Color.Khaki;
        }

        private static void AddRow(DataGridView grid, string name, int[] counts, int all)
        {
            var values = new object[counts.Length + 2];
            values[0] = name;
            for (int i = 0; i < counts.Length; i++)
                values[i + 1] = counts[i];
            values[counts.Length + 1] = all == 0 ? 0 : Math.Round(counts[0] * 100.0 / all, 1);
            grid.Rows.Add(values);
        }
    }
}
