using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ARM;
using ARM.GUI;
using ARM.Properties;
using Common;
using ComponentFactory.Krypton.Toolkit;

namespace Mailer
{
    /// <summary>A file (or a session of the archive) a run made, and whether it went.</summary>
    public class TResultList
    {
        public string FileName;
        public bool IsOk;

        public TResultList(string fileName, bool isOk)
        {
            FileName = fileName;
            IsOk = isOk;
        }
    }

    /// <summary>The dialogs of the Mailer window, built the same way.</summary>
    internal static class DialogLayout
    {
        public static void Setup(Form f, string text, Size size)
        {
            f.Text = text;
            f.ClientSize = size;
            f.StartPosition = FormStartPosition.CenterParent;
            f.MinimizeBox = false;
        }

        public static FlowLayoutPanel Buttons(Form f, bool withCancel = true)
        {
            var bar = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            if (withCancel)
            {
                var cancel = new KryptonButton { Text = CommonResource.btCancel, DialogResult = DialogResult.Cancel };
                bar.Controls.Add(cancel);
                f.CancelButton = cancel;
            }
            var ok = new KryptonButton { Text = CommonResource.btOk, DialogResult = DialogResult.OK };
            bar.Controls.Add(ok);
            f.AcceptButton = ok;
            f.Controls.Add(bar);
            return bar;
        }
    }

    /// <summary>The date (or days) of a manual run and how it goes: through the transport, showing the layouts, changing the data first, fixing it.</summary>
    public static class QDateF
    {
        public static ManualDateSelection SelectDate(DateTime date, bool useTransport, bool showMaket, bool canModify, bool single)
        {
            var res = new ManualDateSelection { Dt = DateTime.MinValue };
            using (var f = new KryptonForm())
            {
                DialogLayout.Setup(f, CommonResource.lblPeriodFrom, new Size(320, 200));
                var from = new KryptonDateTimePicker { Value = date, Location = new Point(12, 12), Width = 140 };
                var to = new KryptonDateTimePicker { Value = date, Location = new Point(164, 12), Width = 140 };
                var transport = new KryptonCheckBox { Text = "Send through the transport", Checked = useTransport, Location = new Point(12, 44), AutoSize = true };
                var show = new KryptonCheckBox { Text = "Show the layouts", Checked = showMaket, Location = new Point(12, 68), AutoSize = true };
                var modify = new KryptonCheckBox { Text = "Change the data first", Location = new Point(12, 92), AutoSize = true, Visible = canModify && single };
                var fix = new KryptonCheckBox { Text = "Fix the data", Location = new Point(12, 116), AutoSize = true };
                f.Controls.AddRange(new Control[] { from, to, transport, show, modify, fix });
                DialogLayout.Buttons(f);
                if (f.ShowDialog() != DialogResult.OK)
                    return res;
                res.Dt = from.Value.Date;
                res.DtEnd = to.Value.Date < from.Value.Date ? from.Value.Date : to.Value.Date;
                res.UseTransport = transport.Checked;
                res.ShowMaket = show.Checked;
                res.IsModify = modify.Checked;
                res.DataFix = fix.Checked;
            }
            return res;
        }
    }

    /// <summary>
    /// The log of requests queued for the mail server: its messages (d_log of the request) as they
    /// come, until every request is done; OK when all went.
    /// </summary>
    public class RunLog : KryptonForm
    {
        private readonly List<int> requests;
        private readonly bool closeWhenDone;
        private readonly KryptonRichTextBox log = new KryptonRichTextBox { Dock = DockStyle.Fill, ReadOnly = true };
        private readonly Timer timer = new Timer { Interval = 1000 };
        private readonly Button ok;
        private int shown;

        public RunLog(List<int> requests, bool closeWhenDone)
        {
            this.requests = requests;
            this.closeWhenDone = closeWhenDone;
            DialogLayout.Setup(this, CommonResource.logReceiveMaket, new Size(640, 400));
            Controls.Add(log);
            DialogLayout.Buttons(this);
            ok = (Button)AcceptButton;
            ok.Enabled = false;
            timer.Tick += (s, e) => Poll();
            Shown += (s, e) => { Poll(); timer.Start(); };
            FormClosed += (s, e) => timer.Stop();
        }

        private void Poll()
        {
            if (requests.Count == 0)
                return;
            string ids = string.Join(", ", requests);
            DataTable t = MainVar.localDM.ExecQryNE("SELECT l.dt, l.mes FROM d_log l, ms_remoterequest r WHERE r.idrequest = l.val AND (l.idports = -13 OR l.idapp = {0}) AND l.dt >= r.dtrequest AND r.idrequest in ({1}) ORDER BY l.dt",
                (int)AppList.MAILSERV, ids);
            if (t != null)
                for (; shown < t.Rows.Count; shown++)
                    log.AppendText(Convert.ToDateTime(t.Rows[shown]["dt"]).ToString(MainVar.cDTime) + " " + t.Rows[shown]["mes"] + Environment.NewLine);
            int notDone = MainVar.localDM.GetNumberNE("SELECT count(*) FROM ms_remoterequest WHERE isdone not in (1, 2) AND idrequest in ({0})", ids);
            if (notDone == 0)
            {
                timer.Stop();
                ok.Enabled = true;
                if (closeWhenDone && MainVar.localDM.GetNumberNE("SELECT count(*) FROM ms_remoterequest WHERE isdone <> 1 AND idrequest in ({0})", ids) == 0)
                    log.AppendText(CommonResource.txtSendOk + Environment.NewLine);
            }
        }
    }

    /// <summary>The layouts a run made: each file (or archived session) with its text.</summary>
    public class WShowMaket : KryptonForm
    {
        public WShowMaket(List<TResultList> results)
        {
            DialogLayout.Setup(this, CommonResource.cMakets, new Size(760, 480));
            var list = new KryptonListBox { Dock = DockStyle.Left, Width = 220 };
            var text = new KryptonRichTextBox { Dock = DockStyle.Fill, ReadOnly = true, Font = new Font(FontFamily.GenericMonospace, 9) };
            list.Items.AddRange(results.Select(r => (object)((r.IsOk ? "+ " : "- ") + r.FileName)).ToArray());
            list.SelectedIndexChanged += (s, e) =>
            {
                var r = results[list.SelectedIndex];
                int session;
                text.Text = File.Exists(r.FileName) ? File.ReadAllText(r.FileName, System.Text.Encoding.GetEncoding(1251))
                    : int.TryParse(r.FileName, out session) ? MainVar.localDM.GetStringNE("SELECT maketbody FROM ms_archive WHERE idarc = {0}", session) : string.Empty;
            };
            Controls.Add(text);
            Controls.Add(list);
            DialogLayout.Buttons(this, false);
            if (results.Count > 0)
                list.SelectedIndex = 0;
        }
    }

    /// <summary>The values the mail server kept for a manual send (ms_datamanual), to change before it sends them.</summary>
    public class ModifyTask : KryptonForm
    {
        private readonly DM dm;
        private readonly DataTable table;

        public ModifyTask(DM dm, int taskId)
        {
            this.dm = dm;
            DialogLayout.Setup(this, CommonResource.btEdit, new Size(640, 480));
            table = dm.ExecQryNE("SELECT idfiders, dr, ind, codeinmaket, value FROM ms_datamanual WHERE fullmaket is null ORDER BY idfiders, dr, ind") ?? new DataTable();
            var grid = new KryptonDataGridView { Dock = DockStyle.Fill, DataSource = table, AllowUserToAddRows = false, AllowUserToDeleteRows = false };
            grid.DataBindingComplete += (s, e) => { foreach (DataGridViewColumn c in grid.Columns) c.ReadOnly = c.Name != "value"; };
            Controls.Add(grid);
            DialogLayout.Buttons(this);
            FormClosing += (s, e) =>
            {
                if (DialogResult != DialogResult.OK)
                    return;
                foreach (DataRow r in table.Rows)
                    if (r.RowState == DataRowState.Modified)
                        dm.ExecCommand("UPDATE ms_datamanual SET value = {0} WHERE idfiders = {1} AND dr = {2} AND ind = {3}",
                            Convert.ToDouble(r["value"]).ToString(System.Globalization.CultureInfo.InvariantCulture), r["idfiders"], r["dr"], r["ind"]);
            };
        }
    }

    /// <summary>The tasks that can join a composite layout (not in it, not ignored): the ones checked.</summary>
    public class AddSlaveMaket : KryptonForm
    {
        private readonly CheckedListBox list = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
        private readonly List<int> ids = new List<int>();

        public string checkList => string.Join(",", list.CheckedIndices.Cast<int>().Select(i => ids[i]));

        public AddSlaveMaket(DM dm, string present, string ignoreList)
        {
            DialogLayout.Setup(this, CommonResource.cMakets, new Size(420, 360));
            string except = string.Join(", ", new[] { present, ignoreList }.Where(s => !string.IsNullOrEmpty(s)));
            DataTable t = dm.ExecQryNE("SELECT idtask, taskname FROM ms_tasks" + (except.Length > 0 ? " WHERE idtask not in (" + except + ")" : string.Empty) + " ORDER BY taskname");
            if (t != null)
                foreach (DataRow r in t.Rows)
                {
                    ids.Add(Convert.ToInt32(r["idtask"]));
                    list.Items.Add(r["taskname"].ToString());
                }
            Controls.Add(list);
            DialogLayout.Buttons(this);
        }
    }

    /// <summary>A folder of the tree of tasks (t_mailertree): a new one under a folder, or a new name.</summary>
    public class AddDir : KryptonForm
    {
        private readonly KryptonTextBox txtName = new KryptonTextBox { Location = new Point(12, 12), Width = 296 };

        public int Id { get; private set; }

        public string DirName { get { return txtName.Text; } set { txtName.Text = value; } }

        public AddDir(DM dm, int id, int parentId)
        {
            Id = id;
            DialogLayout.Setup(this, "Folder", new Size(320, 80));
            Controls.Add(txtName);
            DialogLayout.Buttons(this);
            FormClosing += (s, e) =>
            {
                if (DialogResult != DialogResult.OK)
                    return;
                if (string.IsNullOrEmpty(txtName.Text.Trim()))
                {
                    e.Cancel = true;
                    return;
                }
                if (Id > 0)
                    dm.ExecCommand("UPDATE t_mailertree SET namenode = '{0}' WHERE idnode = {1}", txtName.Text.Replace("'", "''"), Id);
                else
                    Id = MailerTreeNode.Add(dm.GetMaxInt("idnode", "t_mailertree"), txtName.Text, "0", parentId,
                        dm.GetNumber("SELECT coalesce(max(sortnum), 0) + 1 FROM t_mailertree WHERE parentref = {0}", parentId));
            };
        }
    }

    /// <summary>
    /// The filter of a grid: the rows whose cells (of the columns given, or all visible ones, or the
    /// one chosen in its list) hold the text typed.
    /// </summary>
    public class GridFilter : UserControl
    {
        private readonly KryptonTextBox txt = new KryptonTextBox { Dock = DockStyle.Fill };
        private readonly KryptonComboBox cbb = new KryptonComboBox { Dock = DockStyle.Left, Width = 90, DropDownStyle = ComboBoxStyle.DropDownList, Visible = false };
        private DataGridView grid;
        private DataGridViewColumn[] columns = new DataGridViewColumn[0];
        private Action afterFilter;

        public GridFilter()
        {
            Height = 24;
            Controls.Add(txt);
            Controls.Add(cbb);
            txt.TextChanged += (s, e) => Apply();
            cbb.SelectedIndexChanged += (s, e) => Apply();
        }

        public void CreateFilter(DataGridView grid, bool byAllColumns, bool keepSelection, Action afterFilter, EventHandler selectionChanged, DataGridViewColumn[] columns)
        {
            this.grid = grid;
            this.afterFilter = afterFilter;
            this.columns = byAllColumns ? new DataGridViewColumn[0] : columns;
        }

        public void SetCbbColumns(DataGridViewColumn[] cols)
        {
            cbb.Items.Clear();
            cbb.Items.AddRange(cols.Select(c => (object)c.HeaderText).ToArray());
            cbb.Tag = cols;
            cbb.Visible = cols.Length > 0;
            if (cols.Length > 0)
                cbb.SelectedIndex = 0;
        }

        private void Apply()
        {
            if (grid == null)
                return;
            string f = txt.Text.Trim().ToLower();
            var cols = cbb.Visible && cbb.SelectedIndex >= 0 ? new[] { ((DataGridViewColumn[])cbb.Tag)[cbb.SelectedIndex] }
                : columns.Length > 0 ? columns : grid.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).ToArray();
            grid.CurrentCell = null;
            foreach (DataGridViewRow r in grid.Rows)
                r.Visible = f.Length == 0 || cols.Any(c => (r.Cells[c.Index].Value?.ToString() ?? string.Empty).ToLower().Contains(f));
            afterFilter?.Invoke();
        }
    }
}

namespace Common
{
    /// <summary>The log lines of a task type's session (d_speclog), cleared before the session runs again.</summary>
    public static class SpecLog
    {
        public static void DeleteOldFromDB(TaskType taskType, int session)
        {
            MainVar.localDM.ExecCommandNE("DELETE FROM d_speclog WHERE tasktype = {0} AND idsession = {1}", (int)taskType, session);
        }
    }

    /// <summary>A text template (a mail body) to edit; its tags &lt;...&gt; stay as they are.</summary>
    public class EditMaketTemplate : KryptonForm
    {
        private readonly KryptonRichTextBox txt = new KryptonRichTextBox { Dock = DockStyle.Fill, Font = new Font(FontFamily.GenericMonospace, 9) };

        public string Template => txt.Text;

        public EditMaketTemplate(string template, bool canMakeMask, bool useSummaryDescription, string description)
        {
            Mailer.DialogLayout.Setup(this, description, new Size(560, 360));
            txt.Text = template;
            Controls.Add(txt);
            Mailer.DialogLayout.Buttons(this);
        }
    }
}

namespace ARM
{
    /// <summary>The keys of the e-signature (sp_esign: name, key file, its password): to add, change, delete and choose one.</summary>
    public class VocESign : KryptonForm
    {
        private readonly DM dm;
        private readonly DataTable table;
        private readonly KryptonDataGridView grid;

        public int? SelectedId { get; private set; }
        public string SelectedName { get; private set; }

        public VocESign(DM dm, bool readOnly, bool select)
        {
            this.dm = dm;
            Mailer.DialogLayout.Setup(this, "E-signature keys", new Size(560, 320));
            table = dm.ExecQryNE("SELECT idsign, namesign, keypath FROM sp_esign ORDER BY idsign") ?? new DataTable();
            grid = new KryptonDataGridView { Dock = DockStyle.Fill, DataSource = table, ReadOnly = readOnly, AllowUserToAddRows = !readOnly, SelectionMode = DataGridViewSelectionMode.FullRowSelect };
            grid.DataBindingComplete += (s, e) => { if (grid.Columns.Contains("idsign")) grid.Columns["idsign"].ReadOnly = true; };
            Controls.Add(grid);
            var bar = Mailer.DialogLayout.Buttons(this);
            var pwd = new KryptonButton { Text = "Password...", Enabled = !readOnly };
            pwd.Click += (s, e) => SetPassword();
            bar.Controls.Add(pwd);
            FormClosing += (s, e) =>
            {
                if (DialogResult != DialogResult.OK)
                    return;
                if (!readOnly)
                    Save();
                if (select && grid.CurrentRow != null && grid.CurrentRow.DataBoundItem is DataRowView row && !(row["idsign"] is DBNull))
                {
                    SelectedId = Convert.ToInt32(row["idsign"]);
                    SelectedName = row["namesign"].ToString();
                }
            };
        }

        private void Save()
        {
            grid.EndEdit();
            foreach (DataRow r in table.Rows.Cast<DataRow>().ToList())
            {
                if (r.RowState == DataRowState.Added)
                {
                    r["idsign"] = dm.GetMaxInt("idsign", "sp_esign");
                    dm.ExecCommand("INSERT INTO sp_esign (idsign, namesign, keypath) VALUES ({0}, '{1}', '{2}')", r["idsign"], r["namesign"].ToString().Replace("'", "''"), r["keypath"].ToString().Replace("'", "''"));
                }
                else if (r.RowState == DataRowState.Modified)
                    dm.ExecCommand("UPDATE sp_esign SET namesign = '{1}', keypath = '{2}' WHERE idsign = {0}", r["idsign"], r["namesign"].ToString().Replace("'", "''"), r["keypath"].ToString().Replace("'", "''"));
            }
        }

        private void SetPassword()
        {
            if (grid.CurrentRow == null || !(grid.CurrentRow.DataBoundItem is DataRowView row) || row["idsign"] is DBNull)
                return;
            using (var f = new KryptonForm())
            {
                Mailer.DialogLayout.Setup(f, "Password", new Size(300, 80));
                var txt = new KryptonTextBox { Location = new Point(12, 12), Width = 276, PasswordChar = '*' };
                f.Controls.Add(txt);
                Mailer.DialogLayout.Buttons(f);
                if (f.ShowDialog(this) == DialogResult.OK)
                    dm.ExecCommand("UPDATE sp_esign SET keypwd = '{0}' WHERE idsign = {1}", Cryptor_AES.Enc(txt.Text), row["idsign"]);
            }
        }
    }
}
