/*
 * Builds its whole layout in code. On the left is a configuration tree with a search box; on the
 * right are three tabs for the selected node's parameters, its meter documents and its switchings.
 * Every tree selection and every change runs ShowNode, which reloads all three tabs from the
 * database. ShowNode also enables only the controls that fit the node type: documents for FIDER
 * and LINK nodes, switchings for KTP nodes. A document is a t_schetdoc row tied to a meter of the
 * feeder, with an optional image stored through DbFile; a file is removed only when no document
 * refers to it any more.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ARM.Common;
using ARM.Properties;
using ComponentFactory.Krypton.Navigator;
using ComponentFactory.Krypton.Toolkit;

namespace ARM
{
    /// <summary>
    /// The balance accounting window: the tree of districts (REM), substations (OBJECT), lines (PL),
    /// their feeders and the transformer substations (KTP) with their meters' feeders. For the
    /// selected node it shows its balance parameters (the node parameters of its type), the documents
    /// of a feeder's meters (acts and photos, their files kept once in d_files) and the switchings of a
    /// KTP to other line feeders (t_switchktp; the first connection is dated 2000-01-01). It opens
    /// the balance report.
    /// </summary>
    public class AccForm : KryptonForm
    {
        /// <summary>
        /// Data module for every query and command here; it is also handed to the tree, the
        /// parameter editor, the document dialog and the report form.
        /// </summary>
        private readonly DM dm;
        private readonly TreeControl Tree = new TreeControl { Dock = DockStyle.Fill, Type = TreeControl.eTreeType.ConfTree };
        private readonly TreeFinder finder = new TreeFinder { Dock = DockStyle.Fill };
        private readonly KryptonNavigator tabs = new KryptonNavigator { Dock = DockStyle.Fill };
        private readonly KryptonPage pageParams = new KryptonPage { Text = CommonResource.cVocParam };
        private readonly KryptonPage pageDocs = new KryptonPage { Text = CommonResource.cVocDoc };
        private readonly KryptonPage pageSwitch = new KryptonPage { Text = CommonResource.cSwitch };
        private readonly AddNodeParams nodeParams = new AddNodeParams { Dock = DockStyle.Fill };
        /// <summary>
        /// Both grids are read-only with single full-row selection, so CurrentRow is the row that
        /// the show, delete and delete-switching actions work on.
        /// </summary>
        private readonly KryptonDataGridView grdDocs = Grid();
        private readonly KryptonDataGridView grdSwitch = Grid();
        private readonly KryptonButton btSaveParams = new KryptonButton { Text = CommonResource.btSave };
        private readonly KryptonButton btAddAct = new KryptonButton { Text = CommonResource.lblAddAct, AutoSize = true };
        private readonly KryptonButton btAddFoto = new KryptonButton { Text = CommonResource.lblAddPhoto, AutoSize = true };
        private readonly KryptonButton btShowDoc = new KryptonButton { Text = CommonResource.btShowDoc, AutoSize = true };
        private readonly KryptonButton btDelDoc = new KryptonButton { Text = CommonResource.btDelete, AutoSize = true };
        /// <summary>
        /// Date and time for a new switching; only the hour and minute of the time part are kept
        /// when it is used.
        /// </summary>
        private readonly KryptonDateTimePicker dtSwitch = new KryptonDateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "dd.MM.yyyy HH:mm", Width = 130 };
        /// <summary>
        /// Feeder list filled by LoadTree. Its selected value is the feeder's objref, which is
        /// stored as idfider of a switching.
        /// </summary>
        private readonly KryptonComboBox cbFider = new KryptonComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 220 };
        private readonly KryptonButton btSwitch = new KryptonButton { Text = CommonResource.cSwitch, AutoSize = true };
        private readonly KryptonButton btDelSwitch = new KryptonButton { Text = CommonResource.btDelete, AutoSize = true };

        public AccForm(DM _dm)
        {
            dm = _dm;
            Text = CommonResource.frmBalansMeter;
            Size = new Size(900, 600);

            var tools = new ToolStrip();
            tools.Items.Add(CommonResource.btRefresh, null, (s, e) => LoadTree());
            tools.Items.Add(CommonResource.cReportSingle, null, (s, e) => ShowReport());
            var split = new KryptonSplitContainer { Dock = DockStyle.Fill };
            var finderPanel = new Panel { Dock = DockStyle.Top, Height = 24 };
            finderPanel.Controls.Add(finder);
            split.Panel1.Controls.Add(Tree);
            split.Panel1.Controls.Add(finderPanel);
            split.Panel2.Controls.Add(tabs);
            Controls.Add(split);
            Controls.Add(tools);
            split.SplitterDistance = 300;
            dtSwitch.Value = DateTime.Today;

            pageParams.Controls.Add(nodeParams);
            pageParams.Controls.Add(Bar(DockStyle.Bottom, btSaveParams));
            pageDocs.Controls.Add(grdDocs);
            pageDocs.Controls.Add(Bar(DockStyle.Top, btAddAct, btAddFoto, btShowDoc, btDelDoc));
            pageSwitch.Controls.Add(grdSwitch);
            pageSwitch.Controls.Add(Bar(DockStyle.Top, dtSwitch, cbFider, btSwitch, btDelSwitch));
            tabs.Pages.AddRange(new[] { pageParams, pageDocs, pageSwitch });

            // The search box works on the tree's inner SchemeTree.
            finder.Tree = Tree.SchemeTree;
            // Meters are hidden, so the tree ends at the feeder and KTP level.
            Tree.Param.showMeters = false;
            Tree.AfterSelect += (s, e) => ShowNode();
            // Parameters are saved by calling DeleteParams, then SaveParams, then LoadParams, so
            // afterwards the editor shows what was written.
            btSaveParams.Click += (s, e) => { nodeParams.DeleteParams(); nodeParams.SaveParams(); nodeParams.LoadParams(); };
            btAddAct.Click += (s, e) => AddDoc(1);
            btAddFoto.Click += (s, e) => AddDoc(2);
            btShowDoc.Click += (s, e) => ShowDoc();
            grdDocs.CellDoubleClick += (s, e) => { if (e.RowIndex >= 0) ShowDoc(); };
            btDelDoc.Click += (s, e) => DeleteDoc();
            btSwitch.Click += (s, e) => SwitchKtp();
            btDelSwitch.Click += (s, e) => DeleteSwitch();
            Load += (s, e) => LoadTree();
            grdDocs.DataBindingComplete += (s, e) =>
            {
                // DataBindingComplete also fires when DataSource is set to null, so the headers
                // are set only when the document columns exist.
                if (!grdDocs.Columns.Contains("iddoc"))
                    return;
                // The three id columns come first in the query and are hidden. Columns 3 to 8 get
                // the headers in query order: type name, name, number, date, active and serial.
                grdDocs.Columns["iddoc"].Visible = grdDocs.Columns["idfile"].Visible = grdDocs.Columns["doctype"].Visible = false;
                string[] headers = { CommonResource.fType, CommonResource.cName, CommonResource.cNumber, CommonResource.cDate, CommonResource.fActive, CommonResource.lblSerial };
                for (int i = 0; i < headers.Length; i++)
                    grdDocs.Columns[i + 3].HeaderText = headers[i];
            };
            grdSwitch.DataBindingComplete += (s, e) =>
            {
                // Same guard as for the documents grid: the switching columns are missing after a
                // null binding.
                if (!grdSwitch.Columns.Contains("dt"))
                    return;
                grdSwitch.Columns["dt"].HeaderText = CommonResource.cDate;
                grdSwitch.Columns["namefider"].HeaderText = CommonResource.cName;
                grdSwitch.Columns["idfider"].Visible = false;
            };
        }

        private static KryptonDataGridView Grid()
        {
            return new KryptonDataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false };
        }

        private static FlowLayoutPanel Bar(DockStyle dock, params Control[] controls)
        {
            var bar = new FlowLayoutPanel { Dock = dock, Height = 32 };
            bar.Controls.AddRange(controls);
            return bar;
        }

        /// <summary>
        /// Null when nothing is selected or when the selected node is not a ConfTreeNode.
        /// </summary>
        private ConfTreeNode SelNode { get { return Tree.SelectedNode as ConfTreeNode; } }

        /// <summary>
        /// Documents belong to FIDER and LINK nodes alike.
        /// </summary>
        private bool IsFider { get { return SelNode != null && (SelNode.TypeDenom == "FIDER" || SelNode.TypeDenom == "LINK"); } }

        private bool IsKtp { get { return SelNode != null && SelNode.TypeDenom == "KTP"; } }

        /// <summary>
        /// Reloads the tree from root "0" and then the feeder list, and refreshes the tabs for
        /// whatever node is selected after the reload. Only FIDER and LINK nodes whose parent is a
        /// PL node are offered for switching.
        /// </summary>
        public void LoadTree()
        {
            Tree.TreeDM = dm;
            Tree.SchemeTree.ImageList = Tree.Param.ilTree = MainVar.ilConfTree;
            Tree.LoadTree("0", true, null);
            DataTable fiders = dm.ExecQry(@"select c.objref, c.nodename from t_conftree c join t_conftree p on p.idnode = c.parentref
where p.typedenom = 'PL' and c.typedenom in ('FIDER', 'LINK') order by c.nodename");
            cbFider.DisplayMember = "nodename";
            cbFider.ValueMember = "objref";
            cbFider.DataSource = fiders;
            ShowNode();
        }

        /// <summary>Shows the parameters, documents and switchings of the selected node.</summary>
        private void ShowNode()
        {
            // The editor is cleared first, so with no selection it stays empty.
            nodeParams.ClearParams();
            if (SelNode != null)
            {
                nodeParams.Dm = dm;
                // The node's Name is parsed as the node id. IdReal, not Name, is what the document
                // query below matches against t_schet.idfiders.
                nodeParams.NodeId = int.Parse(SelNode.Name);
                nodeParams.TypeDenom = SelNode.TypeDenom;
                nodeParams.LoadParams();
            }
            btSaveParams.Enabled = SelNode != null;
            // The query is a format string: {0} is the feeder's IdReal, and {1} and {2} are the
            // act and photo captions with quotes doubled. Doctype 1 shows as an act and any other
            // value as a photo, with the newest first within each type.
            grdDocs.DataSource = !IsFider ? null : dm.ExecQry(@"select d.iddoc, d.idfile, d.doctype, case d.doctype when 1 then '{1}' else '{2}' end as doctypename,
 d.docname as ""fDocName"", d.docnum as ""fDocNum"", d.docdate as ""fDocDate"", d.active as ""fDocActive"", s.serial
from t_schetdoc d join t_schet s on s.idschet = d.idschet where s.idfiders = {0} order by d.doctype, d.docdate desc",
                SelNode.IdReal, CommonResource.lblAct.Replace("'", "''"), CommonResource.lblPhoto.Replace("'", "''"));
            btAddAct.Enabled = btAddFoto.Enabled = IsFider;
            // Row counts are read right after binding, so show and delete are only enabled when a
            // document is listed.
            btShowDoc.Enabled = btDelDoc.Enabled = grdDocs.Rows.Count > 0;

            // Switchings are listed oldest first. The left join keeps a switching whose feeder is
            // missing from t_fiders, with an empty name.
            grdSwitch.DataSource = !IsKtp ? null : dm.ExecQry(@"select s.dt, f.namefider, s.idfider from t_switchktp s left join t_fiders f on f.idfiders = s.idfider
where s.idktp = {0} order by s.dt", SelNode.Name);
            btSwitch.Enabled = IsKtp;
            btDelSwitch.Enabled = grdSwitch.Rows.Count > 0;
        }

        private void ShowReport()
        {
            // Reuses an open report window among the MDI parent's children, so repeated clicks
            // bring one instance forward; without an MDI parent a new window is made each time.
            AccZvitBForm f = MdiParent == null ? null : MdiParent.MdiChildren.OfType<AccZvitBForm>().FirstOrDefault();
            if (f == null)
            {
                f = new AccZvitBForm(dm) { MdiParent = MdiParent };
                f.Show();
            }
            f.Activate();
        }

        #region Documents
        /// <summary>
        /// Adds an act (docType 1) or a photo (docType 2) for the meter of the selected feeder. The
        /// meter id comes from the database function fgetidschet with the feeder's IdReal, and a
        /// result of zero or less stops with an error.
        /// </summary>
        private void AddDoc(int docType)
        {
            int idschet = dm.GetNumberNE("select {0}fgetidschet({1}, null)", MainVar.FuncPrefix, SelNode.IdReal);
            if (idschet <= 0)
            {
                Err.ShowError(CommonResource.cError, CommonResource.cNoSerial);
                return;
            }
            using (var f = new addDocF(dm, -1, docType))
            {
                if (f.ShowDialog(this) != DialogResult.OK)
                    return;
                // A picked image is stored first with DbFile.File2DB and its returned id goes into
                // idfile; without an image, idfile is null.
                int fid = f.PicFile == null ? -1 : DbFile.File2DB(dm, f.PicFile, Path.GetFileName(f.PicFile));
                // The new iddoc comes from dm.GetMaxInt on t_schetdoc. The text fields have quotes
                // doubled because they enter the SQL as literals.
                dm.ExecCommand("insert into t_schetdoc (iddoc, idschet, doctype, docname, docnum, docdate, active, idfile) values ({0}, {1}, {2}, '{3}', '{4}', {5}, {6}, {7})",
                    dm.GetMaxInt("iddoc", "t_schetdoc"), idschet, docType, f.DocName.Replace("'", "''"), f.DocNum.Replace("'", "''"),
                    MainVar.DateToDateFormat(f.DocDate), f.DocActive ? 1 : 0, fid < 0 ? "null" : fid.ToString());
            }
            ShowNode();
        }

        /// <summary>Shows the document with its image; changes are written, a new file replaces the old one.</summary>
        private void ShowDoc()
        {
            DataGridViewRow row = grdDocs.CurrentRow;
            if (row == null)
                return;
            // A null idfile becomes 0, which the comparison below and DeleteUnusedFile treat as no
            // file.
            int oldFid = row.Cells["idfile"].Value is DBNull ? 0 : Convert.ToInt32(row.Cells["idfile"].Value);
            using (var f = new addDocF(dm, oldFid, Convert.ToInt32(row.Cells["doctype"].Value), row))
            {
                if (f.ShowDialog(this) != DialogResult.OK)
                    return;
                // The old file is kept unless a new image was picked; a new image is stored as a
                // new file, not over the old one.
                int fid = f.PicFile == null ? oldFid : DbFile.File2DB(dm, f.PicFile, Path.GetFileName(f.PicFile));
                // A fid of zero or less is written as null, which covers a document that never had
                // a file.
                dm.ExecCommand("update t_schetdoc set docname = '{1}', docnum = '{2}', docdate = {3}, active = {4}, idfile = {5} where iddoc = {0}",
                    row.Cells["iddoc"].Value, f.DocName.Replace("'", "''"), f.DocNum.Replace("'", "''"), MainVar.DateToDateFormat(f.DocDate),
                    f.DocActive ? 1 : 0, fid <= 0 ? "null" : fid.ToString());
                // For example, with oldFid 12 and the new image stored as 30, the document now
                // points at 30, and file 12 is removed only if no other document still uses it.
                if (fid != oldFid)
                    DeleteUnusedFile(oldFid);
            }
            ShowNode();
        }

        private void DeleteDoc()
        {
            DataGridViewRow row = grdDocs.CurrentRow;
            if (row == null || MessageBox.Show(this, CommonResource.cDelAccept, CommonResource.cDelete, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            // The document row is deleted first, so the count in DeleteUnusedFile no longer
            // includes it.
            dm.ExecCommand("delete from t_schetdoc where iddoc = {0}", row.Cells["iddoc"].Value);
            if (!(row.Cells["idfile"].Value is DBNull))
                DeleteUnusedFile(Convert.ToInt32(row.Cells["idfile"].Value));
            ShowNode();
        }

        /// <summary>A file no document refers to any more leaves d_files (several documents may share one).</summary>
        private void DeleteUnusedFile(int fid)
        {
            // Ids of zero or less mean no file and are skipped.
            if (fid > 0 && dm.GetNumberNE("select count(*) from t_schetdoc where idfile = {0}", fid) == 0)
                DbFile.DeleteFile(dm, fid);
        }
        #endregion

        #region Switchings
        /// <summary>The KTP is fed by the chosen feeder from the date on (from 2000-01-01 when it has no switching yet).</summary>
        private void SwitchKtp()
        {
            // Nothing happens unless a KTP is selected and a feeder is picked.
            if (!IsKtp || cbFider.SelectedValue == null)
                return;
            // The first switching of a KTP gets the fixed early date instead of the picker value.
            // Later ones use the picker's date, hour and minute, so 14:37:52 is stored as 14:37.
            DateTime dt = grdSwitch.Rows.Count == 0 ? new DateTime(2000, 1, 1) : dtSwitch.Value.Date.AddHours(dtSwitch.Value.Hour).AddMinutes(dtSwitch.Value.Minute);
            // The KTP is keyed by its tree node Name, while documents are keyed by IdReal.
            dm.ExecCommand("insert into t_switchktp (idktp, idfider, dt) values ({0}, {1}, {2})", SelNode.Name, cbFider.SelectedValue, MainVar.DateToDateTimeFormat(dt));
            ShowNode();
        }

        private void DeleteSwitch()
        {
            DataGridViewRow row = grdSwitch.CurrentRow;
            if (row == null || MessageBox.Show(this, CommonResource.mDelSwitch, CommonResource.cDelete, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            // A switching is found by KTP and date, so the grid's dt value is turned back into the
            // same datetime literal format used on insert.
            dm.ExecCommand("delete from t_switchktp where idktp = {0} and dt = {1}", SelNode.Name, MainVar.DateToDateTimeFormat((DateTime)row.Cells["dt"].Value));
            ShowNode();
        }
        #endregion
    }
}
