/*
 * Shows system log messages in a window split into two read-only grids, each filled once at
 * construction by a d_log query with a caller-supplied condition, ordered by time. The lower grid
 * is collapsed and left empty when no request-point condition is given. The splitter distance is
 * read from Config on Load and written back with Config.Save on closing, while the form's own
 * settings go through MainVar under the key LogForm.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using ARM.Properties;
using ComponentFactory.Krypton.Toolkit;

namespace ARM
{
    /// <summary>
    /// The system log (d_log, alias l) by the conditions the caller gives: the messages about a meter
    /// above, those of its request point below (when a condition for it is given).
    /// </summary>
    public class LogForm : KryptonForm
    {
        private readonly KryptonSplitContainer sc = new KryptonSplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
        private readonly KryptonDataGridView grdLog = Grid();
        private readonly KryptonDataGridView grdPort = Grid();

        public LogForm(DM dm, string where, string portWhere)
        {
            Text = CommonResource.pmnShowLog;
            Size = new Size(800, 600);
            StartPosition = FormStartPosition.CenterParent;
            // KeyPreview lets the form see Escape before the focused grid does, so Escape closes
            // the window from any control.
            KeyPreview = true;
            KeyDown += (s, e) => { if (e.KeyCode == Keys.Escape) Close(); };
            sc.Panel1.Controls.Add(grdLog);
            sc.Panel2.Controls.Add(grdPort);
            Controls.Add(sc);
            sc.Panel2Collapsed = string.IsNullOrEmpty(portWhere);

            Fill(dm, grdLog, where);
            if (!string.IsNullOrEmpty(portWhere))
                Fill(dm, grdPort, portWhere);

            Load += (s, e) =>
            {
                MainVar.SetFormConfigParam(this, "LogForm");
                // A stored distance of 0 or less means none was saved, so the splitter starts
                // halfway; a client height of 560 gives 280.
                sc.SplitterDistance = Config.Instance.LogFormSpliterDist > 0 ? Config.Instance.LogFormSpliterDist : ClientSize.Height / 2;
            };
            FormClosing += (s, e) =>
            {
                MainVar.SaveFormParamInConfig(this, "LogForm");
                Config.Instance.LogFormSpliterDist = sc.SplitterDistance;
                Config.Instance.Save();
            };
        }

        private static KryptonDataGridView Grid()
        {
            return new KryptonDataGridView
            {
                Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
            };
        }

        private static void Fill(DM dm, KryptonDataGridView grid, string where)
        {
            DataTable t = dm.ExecQryNE("SELECT l.dt, l.mes FROM d_log l WHERE " + where + " ORDER BY l.dt");
            // Columns are added before the null check, so a failed query still leaves an empty
            // grid with its headers.
            grid.Columns.Add("dt", CommonResource.cDateTime);
            grid.Columns.Add("mes", CommonResource.cMessage);
            // In fill mode widths follow the weights; against the default 100 of mes, 25 gives the
            // time column a fifth of the width.
            grid.Columns["dt"].FillWeight = 25;
            grid.Columns["dt"].DefaultCellStyle.Format = MainVar.cDTime;
            if (t == null)
                return;
            foreach (DataRow r in t.Rows)
                grid.Rows.Add(r["dt"], r["mes"]);
        }
    }
}
