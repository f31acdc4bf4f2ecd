/*
 * Shows a read-only grid of one metering point's daily readings from d_autoread between two picked
 * dates, by default the last month up to today. The constructor reads the point's name and
 * resource label once for the title. RefreshGrid runs on Load, after the saved window settings are
 * applied, and again on each Refresh click. Each run replaces the grid's data and renames its
 * columns by position.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ARM.Properties;
using ComponentFactory.Krypton.Toolkit;

namespace ARM
{
    /// <summary>
    /// The history of a metering point's readings (d_autoread) for a period: the day, the direction,
    /// the readings of the four tariff zones and the reading's code. The title names the point and its
    /// resource (t_sysparam ETYPE).
    /// </summary>
    public class HistoryDataF : KryptonForm
    {
        private readonly DM dm;
        private readonly int idFider;
        private readonly KryptonDateTimePicker dtBeg = new KryptonDateTimePicker { Format = DateTimePickerFormat.Short, Width = 110 };
        private readonly KryptonDateTimePicker dtEnd = new KryptonDateTimePicker { Format = DateTimePickerFormat.Short, Width = 110 };
        private readonly KryptonDataGridView grid = new KryptonDataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false };

        public HistoryDataF(DM _dm, int id, int eType)
        {
            dm = _dm;
            idFider = id;
            Size = new Size(640, 450);
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            // The resource label is looked up by the eType code; when the lookup gives an empty
            // string, the title drops the bracketed part.
            string resource = dm.GetStringNE("select paramdescr from t_sysparam where paramname = 'ETYPE' and val = '{0}'", eType);
            Text = CommonResource.cAutoread + ": " + dm.GetStringNE("select namefider from t_fiders where idfiders = {0}", id) + (resource == "" ? "" : " (" + resource + ")");

            dtEnd.Value = DateTime.Today;
            dtBeg.Value = DateTime.Today.AddMonths(-1);
            var bar = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 30 };
            var btRefresh = new KryptonButton { Text = CommonResource.btRefresh };
            btRefresh.Click += (s, e) => RefreshGrid();
            bar.Controls.AddRange(new Control[] { new KryptonLabel { Text = CommonResource.lblPeriodFrom }, dtBeg, dtEnd, btRefresh });
            Controls.Add(grid);
            Controls.Add(bar);
            // Saved window settings are applied and the grid is first filled only on Load, after
            // the constructor has set the dates; closing stores the settings under the same key.
            Load += (s, e) => { MainVar.SetFormConfigParam(this, "HistoryDataF"); RefreshGrid(); };
            FormClosing += (s, e) => MainVar.SaveFormParamInConfig(this, "HistoryDataF");
        }

        private void RefreshGrid()
        {
            // Both ends are whole days and inclusive: picking the 1st to the 3rd gives those three
            // days' rows, ordered by day, then direction.
            grid.DataSource = dm.ExecQry(@"select dt, fgetdirectionname(dr) as dr, zn1, zn2, zn3, zn4, rcode from d_autoread
where idfiders = {0} and dt >= {1} and dt <= {2} order by dt, dr", idFider, MainVar.DateToDateFormat(dtBeg.Value.Date), MainVar.DateToDateFormat(dtEnd.Value.Date));
            string[] headers = { CommonResource.cDate, CommonResource.cDr, "T1", "T2", "T3", "T4", "rcode" };
            // Headers are matched by column position, so they follow the select's column order;
            // the loop stops at the shorter of the two.
            for (int i = 0; i < headers.Length && i < grid.Columns.Count; i++)
                grid.Columns[i].HeaderText = headers[i];
        }
    }
}
