/*
 * Shows, for each distinct positive point id it is given, the point's name and its current meters
 * in a grid, and when the button is clicked writes one remotetasks row per point that has meters.
 * It remembers which grid row each new task id belongs to. A two-second timer then reads each
 * task's isdone and result back into the state column. The timer stops once no task is left
 * waiting or when the form closes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ARM.Properties;
using ComponentFactory.Krypton.Toolkit;

namespace ARM
{
    /// <summary>
    /// Asks the polling service (the Requester) to read the given points now: one remote task
    /// (remotetasks, devlist the current meters of the points on the port) per request point, and
    /// the tasks' state as the service marks them (isdone 0 waiting, 1 done, 2 error).
    /// </summary>
    public class RemoteRequester : KryptonForm
    {
        private readonly DM dm = MainVar.localDM;
        /// <summary>
        /// Kept in the same order as the grid rows, so row i always belongs to ports[i]; Start and
        /// ShowState rely on this.
        /// </summary>
        private readonly List<int> ports;
        private readonly List<int> fiders;
        private readonly KryptonDataGridView grid = new KryptonDataGridView
        {
            Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
        };
        private readonly Timer timer = new Timer { Interval = 2000 };
        /// <summary>
        /// Grid row index to idtask; a row is added only when its INSERT succeeded, so rows without
        /// meters or with a failed insert are never polled.
        /// </summary>
        private readonly Dictionary<int, int> tasks = new Dictionary<int, int>();

        public RemoteRequester(List<int> ports, List<int> fiders)
        {
            // Drops zero and negative ids and duplicates, keeping first order: [3, 0, 3, 5] gives
            // [3, 5].
            this.ports = ports.Where(p => p > 0).Distinct().ToList();
            this.fiders = fiders;
            Text = CommonResource.cRequest;
            Size = new Size(700, 400);
            var start = new KryptonButton { Text = CommonResource.cRequest, Dock = DockStyle.Top };
            Controls.Add(grid);
            Controls.Add(start);
            grid.Columns.Add("port", CommonResource.lblPointName);
            grid.Columns.Add("meters", CommonResource.cCounter);
            grid.Columns.Add("state", CommonResource.cTaskState);
            // Rows are added in this.ports order, which keeps the row-to-port pairing.
            foreach (int port in this.ports)
                grid.Rows.Add(dm.GetStringNE("SELECT nameports FROM t_ports WHERE idports = {0}", port), string.Join(",", Meters(port)), "");
            start.Click += (s, e) => Start();
            timer.Tick += (s, e) => ShowState();
            // Stopping the timer here keeps ShowState from querying after the form has closed.
            FormClosed += (s, e) => timer.Stop();
        }

        /// <summary>The current meters of the given points that are read on the port.</summary>
        private List<string> Meters(int port)
        {
            // An empty fiders list becomes "-1" so the IN list is never empty SQL.
            DataTable t = dm.ExecQryNE("SELECT s.idschet FROM t_schet s, t_portdescr d WHERE d.idports = {0} AND d.idfiders = s.idfiders AND s.dt_end IS NULL AND s.idfiders IN ({1}) ORDER BY 1",
                port, fiders.Count == 0 ? "-1" : string.Join(",", fiders));
            // A null table gives an empty list, which leaves the meters cell empty and Start skips
            // that row.
            return t == null ? new List<string>() : t.Rows.Cast<DataRow>().Select(r => r[0].ToString()).ToList();
        }

        private void Start()
        {
            for (int i = 0; i < ports.Count; i++)
            {
                // The meters cell holds the comma-joined ids from Meters and becomes the task's
                // devlist as is.
                string devList = grid.Rows[i].Cells["meters"].Value.ToString();
                if (devList == "")
                    continue;
                // The next id is one past the largest, or 1 when remotetasks is empty.
                int id = dm.GetNumber("SELECT coalesce(max(idtask), 0) + 1 FROM remotetasks");
                // Single quotes in the window title are doubled so it stays a valid SQL literal.
                if (dm.ExecCommand("INSERT INTO remotetasks (idtask, idport, nametask, devlist, dtstart) VALUES ({0}, {1}, '{2}', '{3}', {4})",
                    id, ports[i], Text.Replace("'", "''"), devList, MainVar.SqlNow()))
                    tasks[i] = id;
            }
            // Showing the state at once fills the column before the first two-second tick.
            ShowState();
            timer.Start();
        }

        private void ShowState()
        {
            // With no tasks this starts false, so the check below leaves the timer running.
            bool all = tasks.Count > 0;
            foreach (var task in tasks)
            {
                int done = dm.GetNumberNE("SELECT isdone FROM remotetasks WHERE idtask = {0}", task.Value);
                string result = dm.GetStringNE("SELECT result FROM remotetasks WHERE idtask = {0}", task.Value);
                // isdone 1 shows cOk, 2 shows cError, anything else "..."; the result text follows
                // after a space.
                grid.Rows[task.Key].Cells["state"].Value = (done == 1 ? CommonResource.cOk : done == 2 ? CommonResource.cError : "...") + " " + result;
                // This stays true only while every task read so far is no longer 0 (waiting).
                all &= done != 0;
            }
            if (all)
                timer.Stop();
        }
    }
}
