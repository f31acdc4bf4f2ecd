using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using ARM;
using ARM.Properties;
using Common;

namespace Mailer
{
    /// <summary>
    /// The Mailer window's loading of its trees and grids and its task buttons: the tree of tasks
    /// (by transport, format or direction, or in the folders of t_mailertree), the tasks of the
    /// selected node with the objects of the selected task, and the tree of transports.
    /// </summary>
    public partial class Makets
    {
        private readonly DM ConfDM;

        /// <summary>The bits of the days Monday..Sunday in a transport's weekly schedule.</summary>
        private static readonly int[] WeekMask = { 1, 2, 4, 8, 16, 32, 64 };

        /// <summary>The report date of the last manual run (the previous day at first).</summary>
        public DateTime immediatelyReportTime = DateTime.Today.AddDays(-1);

        private readonly Dictionary<int, string> CodePages = new Dictionary<int, string> { { 0, "--" }, { 1251, "1251 - Windows Cyrillic" }, { 1252, "1252 - Windows Western" }, { 20866, "20866 - KOI8-R" }, { 65001, "65001 - UTF-8" } };

        /// <summary>A transport added here and not saved yet (it goes when the user leaves it).</summary>
        private int newTransportId;
        private bool afterselect;
        private bool allObjectsSelected;
        /// <summary>The value of the objects grid's cell when its edit began.</summary>
        private object cellValueBeforeEdit;

        public Makets(DM dm)
        {
            ConfDM = dm;
            MailerTreeNode.dm = dm;
            if (Program.dbManager == null)
                Program.dbManager = Common.dbManager.newInstance();
            InitializeComponent();
            Icon = Resources.ConfIcon;
        }

        #region Tasks
        private const string TaskQuery = @"
SELECT t.idtask, t.taskname, t.idmaket, m.maketname, t.idtransport, tr.transportname, tr.direction, mt.parentref
FROM ms_tasks t
LEFT JOIN ms_maket m ON m.idmaket = t.idmaket
LEFT JOIN ms_transport tr ON tr.idtransport = t.idtransport
LEFT JOIN t_mailertree mt ON mt.objref = t.idtask
ORDER BY mt.sortnum, t.taskname";

        private DataTable ReadTasks()
        {
            return ConfDM.ExecQryNE(TaskQuery) ?? new DataTable();
        }

        /// <summary>The tree of tasks in the view chosen: their groups, or the folders, with the tasks under them.</summary>
        private void LoadTreeMakets()
        {
            tvMakets.BeginUpdate();
            tvMakets.Nodes.Clear();
            var root = new MaketTreeNode("0", CommonResource.cMakets, 0, true);
            tvMakets.Nodes.Add(root);
            DataTable tasks = ReadTasks();
            if (cbbMaketsTreeMode.SelectedIndex < 3)
            {
                string key = cbbMaketsTreeMode.SelectedIndex == 0 ? "idtransport" : cbbMaketsTreeMode.SelectedIndex == 1 ? "idmaket" : "direction";
                foreach (var grp in tasks.Rows.Cast<DataRow>().GroupBy(r => r[key].ToString()).OrderBy(g => g.Key))
                {
                    string id = key == "direction" ? (grp.Key == "I" ? "1" : "-1") : (string.IsNullOrEmpty(grp.Key) ? "0" : grp.Key);
                    string text = key == "idtransport" ? grp.First()["transportname"].ToString() : key == "idmaket" ? grp.First()["maketname"].ToString() : (grp.Key == "I" ? "Incoming" : "Outgoing");
                    var g = new MaketTreeNode(id, string.IsNullOrEmpty(text) ? "--" : text, 0, false);
                    root.Nodes.Add(g);
                    foreach (DataRow r in Sorted(grp))
                        g.Nodes.Add(TaskNode(r));
                }
            }
            else
            {
                DataTable dirs = ConfDM.ExecQryNE("SELECT idnode, namenode, parentref FROM t_mailertree WHERE objref is null OR objref = 0 ORDER BY sortnum, namenode") ?? new DataTable();
                AddFolder(root, 0, dirs, tasks);
            }
            root.Expand();
            tvMakets.EndUpdate();
        }

        private void AddFolder(MaketTreeNode node, int id, DataTable dirs, DataTable tasks)
        {
            foreach (DataRow d in dirs.Rows.Cast<DataRow>().Where(r => (r["parentref"] is DBNull ? 0 : Convert.ToInt32(r["parentref"])) == id))
            {
                var dir = new MaketTreeNode(d["idnode"].ToString(), d["namenode"].ToString(), 0, true);
                node.Nodes.Add(dir);
                AddFolder(dir, Convert.ToInt32(d["idnode"]), dirs, tasks);
            }
            foreach (DataRow t in Sorted(tasks.Rows.Cast<DataRow>().Where(r => (r["parentref"] is DBNull ? 0 : Convert.ToInt32(r["parentref"])) == id)))
                node.Nodes.Add(TaskNode(t));
        }

        private IEnumerable<DataRow> Sorted(IEnumerable<DataRow> rows)
        {
            return sortBtn.SortOrder == TreeSortOrder.Alphabet ? rows.OrderBy(r => r["taskname"].ToString()) : rows;
        }

        private static MaketTreeNode TaskNode(DataRow r)
        {
            string dir = r["direction"].ToString();
            return new MaketTreeNode(r["idtask"].ToString(), r["taskname"].ToString(), 0, false)
            {
                Direction = dir == "I" ? TrDirs.RECEIVING : TrDirs.SENDING,
                IdTransport = r["idtransport"] is DBNull ? 0 : Convert.ToInt32(r["idtransport"]),
                ImageKey = dir == "I" ? "MSTASKIN" : "MSTASKOUT",
                SelectedImageKey = dir == "I" ? "MSTASKIN" : "MSTASKOUT"
            };
        }

        /// <summary>The ids of the tasks under the selected node, comma separated.</summary>
        private string GetTasksIds()
        {
            var ids = new List<string>();
            Action<TreeNode> walk = null;
            walk = n =>
            {
                var m = (MaketTreeNode)n;
                if (!m.IsDir && n.Level > 0 && (cbbMaketsTreeMode.SelectedIndex == 3 || n.Level == 2))
                    ids.Add(m.Name);
                foreach (TreeNode c in n.Nodes)
                    walk(c);
            };
            if (tvMakets.SelectedNode != null)
                walk(tvMakets.SelectedNode);
            return string.Join(",", ids);
        }

        /// <summary>The tasks of the selected node, as the filter (all, sending, receiving) lets them through.</summary>
        private void LoadMaketsGrid()
        {
            GrdMakets.SelectionChanged -= GrdMakets_SelectionChanged;
            GrdMakets.Rows.Clear();
            var node = (MaketTreeNode)tvMakets.SelectedNode;
            var ids = new HashSet<string>(node == null || node.Level == 0 ? new string[0] : node.IsDir || (cbbMaketsTreeMode.SelectedIndex < 3 && node.Level == 1) ? GetTasksIds().Split(',') : new[] { node.Name });
            foreach (DataRow r in ReadTasks().Rows)
            {
                string dir = r["direction"].ToString();
                if (node != null && node.Level > 0 && !ids.Contains(r["idtask"].ToString()))
                    continue;
                if (cbbMaketsFilter.SelectedIndex == 1 && dir == "I" || cbbMaketsFilter.SelectedIndex == 2 && dir != "I")
                    continue;
                int id = Convert.ToInt32(r["idtask"]);
                var meters = ConfDM.ExecQryNE("SELECT s.serial, f.eiccode FROM ms_mailfiders mf JOIN t_fiders f ON f.idfiders = mf.subelement_id LEFT JOIN t_schet s ON s.idfiders = f.idfiders AND s.dt_end is null WHERE mf.idtask = {0} AND mf.subelement_type = 'F'", id);
                string serialList = meters == null ? string.Empty : string.Join(" ", meters.Rows.Cast<DataRow>().Select(m => m["serial"].ToString()));
                string eicList = meters == null ? string.Empty : string.Join(" ", meters.Rows.Cast<DataRow>().Select(m => m["eiccode"].ToString()));
                GrdMakets.Rows.Add(id, r["taskname"], r["maketname"], r["transportname"], string.IsNullOrEmpty(dir) ? "O" : dir, r["idmaket"], serialList, eicList);
            }
            lblMaket.Text = CommonResource.cMakets + " (" + GrdMakets.Rows.Count + ")";
            GrdMakets.SelectionChanged += GrdMakets_SelectionChanged;
        }

        /// <summary>The feeders and groups of the current task with their codes in the layout.</summary>
        private void LoadObjectsGrid()
        {
            GrdObjects.Rows.Clear();
            allObjectsSelected = false;
            colChoose.HeaderText = string.Empty;
            if (GrdMakets.CurrentRow == null)
                return;
            int idTask = Convert.ToInt32(GrdMakets.CurrentRow.Cells["idtask"].Value);
            DataTable t = ConfDM.ExecQryNE(@"
SELECT mf.subelement_id, mf.subelement_type, mf.codeinmaket, mf.direction, mf.sortnum, coalesce(f.namefider, g.namegr) as name, s.serial, f.eiccode, s.callnum
FROM ms_mailfiders mf
LEFT JOIN t_fiders f ON mf.subelement_type = 'F' AND f.idfiders = mf.subelement_id
LEFT JOIN gr_descr g ON mf.subelement_type = 'G' AND g.idgr = mf.subelement_id
LEFT JOIN t_schet s ON s.idfiders = f.idfiders AND s.dt_end is null
WHERE mf.idtask = {0}
ORDER BY mf.sortnum, mf.subelement_id", idTask);
            if (t == null)
                return;
            foreach (DataRow r in t.Rows)
            {
                int dr = r["direction"] is DBNull ? 0 : Convert.ToInt32(r["direction"]);
                int i = GrdObjects.Rows.Add(false, r["subelement_id"], r["codeinmaket"], r["name"], r["serial"], r["eiccode"], r["callnum"], colDirection.Items[Math.Max(0, Math.Min(dr, 4))], r["sortnum"]);
                GrdObjects.Rows[i].Tag = r["subelement_type"].ToString() == "F" ? "FIDER" : r["subelement_type"].ToString() == "N" ? "NODE" : "GROUP";
            }
            lblObjects.Text = CommonResource.lblMaketObj + " (" + GrdObjects.Rows.Count + ")";
        }

        private void GrdMakets_SelectionChanged(object sender, EventArgs e)
        {
            if (!afterselect && !Disposing && !IsDisposed)
                LoadObjectsGrid();
        }

        private void cbbMaketsFilter_SelectedIndexChanged(object sender, EventArgs e)
        {
            ReloadControlsMaket(1);
        }

        /// <summary>The folder a new task goes to: the selected one (folder view), the one of the selected task, or none.</summary>
        private int SelectedFolder()
        {
            var node = (MaketTreeNode)tvMakets.SelectedNode;
            if (cbbMaketsTreeMode.SelectedIndex < 3 || node == null)
                return 0;
            return node.IsDir ? node.Id : node.Parent == null ? 0 : ((MaketTreeNode)node.Parent).Id;
        }

        private void btNewMaket_Click(object sender, EventArgs e)
        {
            using (var frm = new AddTask(SelectedFolder(), ConfDM))
                if (frm.ShowDialog(this) == DialogResult.OK)
                    ReloadControlsMaket(0, (MaketTreeNode)tvMakets.SelectedNode, frm.taskId, 0);
        }

        private void btEditMaket_Click(object sender, EventArgs e)
        {
            if (GrdMakets.CurrentRow == null)
                return;
            int id = Convert.ToInt32(GrdMakets.CurrentRow.Cells["idtask"].Value);
            using (var frm = new AddTask(ConfDM, id))
            {
                if (frm.ShowDialog(this) == DialogResult.OK)
                    ReloadControlsMaket(0, (MaketTreeNode)tvMakets.SelectedNode, id, 0);
            }
        }

        private void btDelMaket_Click(object sender, EventArgs e)
        {
            if (GrdMakets.CurrentRow == null)
                return;
            int id = Convert.ToInt32(GrdMakets.CurrentRow.Cells["idtask"].Value);
            if (MessageBox.Show(this, CommonResource.btDelete + " \"" + GrdMakets.CurrentRow.Cells["taskname"].Value + "\"?", CommonResource.cDelete, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.OK)
                return;
            if (DeleteTask(id))
                ReloadControlsMaket(0, (MaketTreeNode)tvMakets.SelectedNode);
        }

        private void tsmiFull_Click(object sender, EventArgs e)
        {
            int id = CopyTask(false);
            if (id > 0)
                ReloadControlsMaket(0, (MaketTreeNode)tvMakets.SelectedNode, id, 0);
        }

        private void tsmiEmpty_Click(object sender, EventArgs e)
        {
            int id = CopyTask(true);
            if (id > 0)
                ReloadControlsMaket(0, (MaketTreeNode)tvMakets.SelectedNode, id, 0);
        }

        /// <summary>Adds feeders chosen in the configuration's tree to the current task (code: the feeder's number in the tree).</summary>
        private void btnAddObjects_Click(object sender, EventArgs e)
        {
            if (GrdMakets.CurrentRow == null)
                return;
            int idTask = Convert.ToInt32(GrdMakets.CurrentRow.Cells["idtask"].Value);
            string have = string.Join(",", GrdObjects.Rows.Cast<DataGridViewRow>().Where(r => (string)r.Tag == "FIDER").Select(r => r.Cells[colCode.Name].Value.ToString()));
            using (var frm = new TreeFidersSelect(ConfDM, 0, true, have))
            {
                if (frm.ShowDialog(this) != DialogResult.OK || string.IsNullOrEmpty(frm.SelectedFiders))
                    return;
                int sortNum = GrdObjects.Rows.Count;
                foreach (string id in frm.SelectedFiders.SplitRemoveEmpty(','))
                    Program.dbManager.FiderAccept(idTask, id.Trim(), ++sortNum, true);
            }
            LoadObjectsGrid();
        }

        /// <summary>Takes the checked objects off the current task.</summary>
        private void btnDelObjects_Click(object sender, EventArgs e)
        {
            if (GrdMakets.CurrentRow == null)
                return;
            int idTask = Convert.ToInt32(GrdMakets.CurrentRow.Cells["idtask"].Value);
            foreach (DataGridViewRow r in GrdObjects.Rows)
                if (Convert.ToBoolean(r.Cells[colChoose.Name].Value))
                {
                    if ((string)r.Tag == "FIDER")
                        Program.dbManager.FiderReject(idTask, r.Cells[colCode.Name].Value.ToString());
                    else
                        Program.dbManager.GroupReject(idTask, r.Cells[colCode.Name].Value.ToString());
                }
            LoadObjectsGrid();
        }
        #endregion

        #region Folders
        private void mnDelDir_Click(object sender, EventArgs e)
        {
            var node = (MaketTreeNode)tvMakets.SelectedNode;
            if (node == null || !node.IsDir || node.Level == 0)
                return;
            if (node.Nodes.Cast<MaketTreeNode>().Any(n => !n.IsDir) || MessageBox.Show(this, CommonResource.btDelete + " \"" + node.Text + "\"?", CommonResource.cDelete, MessageBoxButtons.OKCancel) != DialogResult.OK)
                return;
            DeleteEmptyDirs(node);
            ReloadControlsMaket(0, (MaketTreeNode)node.Parent);
        }

        private void mnRenameDir_Click(object sender, EventArgs e)
        {
            var node = (MaketTreeNode)tvMakets.SelectedNode;
            if (node == null || !node.IsDir || node.Level == 0)
                return;
            var frm = new AddDir(ConfDM, node.Id, ((MaketTreeNode)node.Parent).Id) { DirName = node.Text };
            if (frm.ShowDialog(this) == DialogResult.OK)
                ReloadControlsMaket(0, node);
        }
        #endregion

        #region Transports
        /// <summary>The tree of transports: incoming and outgoing, with the transports under them.</summary>
        private void LoadTreeTransports()
        {
            tvTransports.BeginUpdate();
            tvTransports.Nodes.Clear();
            var root = new TreeNode("Transports") { Name = "root" };
            var nodeIn = new TreeNode("Incoming") { Name = "I", Tag = "I" };
            var nodeOut = new TreeNode("Outgoing") { Name = "O", Tag = "O" };
            root.Nodes.AddRange(new[] { nodeIn, nodeOut });
            DataTable t = ConfDM.ExecQryNE("SELECT idtransport, transportname, direction FROM ms_transport ORDER BY " + (sortBtnTransports.SortOrder == TreeSortOrder.Alphabet ? "transportname" : "idtransport"));
            if (t != null)
                foreach (DataRow r in t.Rows)
                    (r["direction"].ToString() == "I" ? nodeIn : nodeOut).Nodes.Add(new TransportTreeNode { Name = r["idtransport"].ToString(), Text = r["transportname"].ToString() });
            tvTransports.Nodes.Add(root);
            root.ExpandAll();
            if (tvTransports.SelectedNode == null)
                tvTransports.SelectedNode = root;
            tvTransports.EndUpdate();
        }

        /// <summary>
        /// The transports of the selected node, added at once: where the grid's SelectionChanged is
        /// attached (a node selected in the tree), it fills the form with the first of them.
        /// </summary>
        private void LoadTransportsGrid()
        {
            GrdTransports.Rows.Clear();
            TreeNode node = tvTransports.SelectedNode;
            var rows = new List<DataGridViewRow>();
            DataTable t = ConfDM.ExecQryNE("SELECT idtransport, transportname, direction FROM ms_transport ORDER BY idtransport");
            if (t != null)
                foreach (DataRow r in t.Rows)
                {
                    string dir = r["direction"].ToString();
                    // A transport just added shows wherever it was added, until it is saved.
                    bool isNew = Convert.ToInt32(r["idtransport"]) == newTransportId || r["idtransport"].ToString() == node?.Name;
                    if (node != null && !isNew && (node.Level == 1 && dir != node.Tag.ToString() || node.Level == 2 && node.Name != r["idtransport"].ToString()))
                        continue;
                    rows.Add(new DataGridViewRow());
                    rows[rows.Count - 1].CreateCells(GrdTransports, r["idtransport"], r["transportname"], null, dir);
                }
            GrdTransports.Rows.AddRange(rows.ToArray());
        }
        #endregion

        /// <summary>A request done: it goes from the queue of the mail server (and its log with it).</summary>
        private void DeleteRequest(int idRequest, bool withLog = false)
        {
            ConfDM.ExecCommand("DELETE FROM ms_remoterequest WHERE idrequest = {0}", idRequest);
            if (withLog)
                SpecLog.DeleteOldFromDB(TaskType.RemoteRequest, idRequest);
        }

        /// <summary>A read-only user sees the tasks and transports and changes nothing.</summary>
        private void SetAccess()
        {
            bool edit = !MainVar.ConfReadOnly;
            foreach (Control c in new Control[] { btnNewMaket, btnCopyMaket, btnDelMaket, btnAddObjects, btnDelObjects, btnAddTransport, btnCopyTransport, btnDelTransport, btnAddEdit })
                c.Enabled = edit;
            mnAddDir.Enabled = mnDelDir.Enabled = mnRenameDir.Enabled = mnAddTask.Enabled = mnCopyTask.Enabled = mnDelTask.Enabled = edit;
            mnAddTr.Enabled = mnCopyTr.Enabled = mnDelTr.Enabled = edit;
            GrdObjects.ReadOnly = !edit;
        }
    }
}
