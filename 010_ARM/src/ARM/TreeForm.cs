/*
 * The main window that lists reports in a tree, shows the chosen report's parameters, and runs a
 * report for a period picked in the toolbar. The tree comes from DbReport.GetTree, and selecting a
 * node updates the header, the info text and the parameter grid. Run turns the period type and the
 * pickers into start and end dates through FormExfensaVel.GetPeriod, then executes the report. The
 * editors and dictionaries open as modal windows through OpenEditor, which can reload the tree
 * afterwards. The window's state is read from Config.Instance in Load and written back when the
 * window closes.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using ARM.Properties;
using ComponentFactory.Krypton.Toolkit;
using fensaVel;

namespace ARM
{
    /// <summary>
    /// The main window of the report generator: the tree of the reports (rep_*) with the parameters of the
    /// chosen one, the run of a report for a day, a month, an hour, a period or chosen dates, and the way
    /// to the report editor (ReportTree), the administration of the report definitions (AdminPage), the
    /// dictionaries and the options. Its place, the splitter, the chosen node and the parameters panel are
    /// kept in fensaVel.cfg.
    /// </summary>
    public class TreeForm : KryptonForm
    {
        private readonly KryptonManager manager = new KryptonManager();
        private readonly MenuStrip menu = new MenuStrip();
        private readonly ToolStrip toolStrip = new ToolStrip();
        private readonly ToolStripComboBox cbPeriod = new ToolStripComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 130 };
        private readonly DateTimePicker dtpFrom = new DateTimePicker { Format = DateTimePickerFormat.Short, Width = 110 };
        private readonly DateTimePicker dtpTo = new DateTimePicker { Format = DateTimePickerFormat.Short, Width = 110 };
        private readonly DateTimePicker dtpTime = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "HH:mm", ShowUpDown = true, Width = 70 };
        /// <summary>
        /// These hosts are kept so the end-date and time pickers can be shown or hidden when the
        /// period type changes.
        /// </summary>
        private ToolStripItem hostTo, hostTime;
        private readonly ToolStripButton btnRun = new ToolStripButton(CommonResource.cExec1);
        private readonly ToolStripMenuItem mnShowParams = new ToolStripMenuItem(CommonResource.tsDopParam) { CheckOnClick = true };
        private readonly KryptonSplitContainer split = new KryptonSplitContainer { Dock = DockStyle.Fill };
        private readonly TreeView tree = new TreeView { Dock = DockStyle.Fill, HideSelection = false, ShowNodeToolTips = true };
        private readonly KryptonHeader header = new KryptonHeader { Dock = DockStyle.Top };
        private readonly KryptonLabel lblInfo = new KryptonLabel { Dock = DockStyle.Top, AutoSize = false, Height = 40 };
        private readonly KryptonDataGridView gridParams = new KryptonDataGridView
        {
            Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false
        };

        public TreeForm()
        {
            // The window registers itself as the application's main form before anything else is
            // built.
            MainVar.mainForm = this;
            manager.GlobalPaletteMode = Config.Instance.treeFormMode;
            Text = Application.ProductName + " " + Application.ProductVersion;
            Size = new Size(900, 600);

            var file = new ToolStripMenuItem(CommonResource.mnFile1);
            file.DropDownItems.Add(CommonResource.cEditTempl, null, (s, e) => OpenEditor(new ReportTree(MainVar.localDM)));
            file.DropDownItems.Add(CommonResource.cAllAboutTempl, null, (s, e) => OpenEditor(new AdminPage()));
            file.DropDownItems.Add(new ToolStripSeparator());
            file.DropDownItems.Add(CommonResource.mnExit, null, (s, e) => Close());
            var voc = new ToolStripMenuItem(CommonResource.mnSP);
            voc.DropDownItems.Add(CommonResource.cVocGrRep, null, (s, e) => OpenEditor(new VocReportGroup(false, false)));
            voc.DropDownItems.Add(CommonResource.cVocGrParam, null, (s, e) => OpenEditor(new VocParamGroup(1, false, false)));
            voc.DropDownItems.Add(CommonResource.cVocParam, null, mnParams_Click);
            voc.DropDownItems.Add(CommonResource.cVocUserGr, null, (s, e) => OpenEditor(new VocParamFolder(false, false)));
            voc.DropDownItems.Add(CommonResource.cVocDoc, null, (s, e) => OpenEditor(new XlsVocab(false, false)));
            var settings = new ToolStripMenuItem(CommonResource.mnConfig);
            settings.DropDownItems.Add(CommonResource.txtOptions, null, (s, e) => OpenEditor(new OptionsForm()));
            settings.DropDownItems.Add(mnShowParams);
            var help = new ToolStripMenuItem(CommonResource.mnHelp);
            help.DropDownItems.Add(CommonResource.mnAbout, null, (s, e) => new AboutW().ShowDialog(this));
            menu.Items.AddRange(new ToolStripItem[] { file, voc, settings, help });

            // Items are added in enum order, so SelectedIndex is used as the ReportPeriodType
            // value when visibility is set and when a report runs.
            foreach (ReportPeriodType type in Enum.GetValues(typeof(ReportPeriodType)))
                cbPeriod.Items.Add(PeriodName(type));
            toolStrip.Items.Add(new ToolStripLabel(CommonResource.lblDateType));
            toolStrip.Items.Add(cbPeriod);
            toolStrip.Items.Add(new ToolStripControlHost(dtpFrom));
            toolStrip.Items.Add(hostTo = new ToolStripControlHost(dtpTo));
            toolStrip.Items.Add(hostTime = new ToolStripControlHost(dtpTime));
            toolStrip.Items.Add(btnRun);

            split.Panel1.Controls.Add(tree);
            split.Panel2.Controls.Add(gridParams);
            split.Panel2.Controls.Add(lblInfo);
            split.Panel2.Controls.Add(header);
            Controls.Add(split);
            Controls.Add(toolStrip);
            Controls.Add(menu);
            MainMenuStrip = menu;

            // The end-date picker shows only for dateFromTo and the time picker only for Hour.
            // Other types hide both. The assignment to hostTo.Visible happens inside the
            // expression.
            cbPeriod.SelectedIndexChanged += (s, e) => hostTime.Visible = !(hostTo.Visible = cbPeriod.SelectedIndex == (int)ReportPeriodType.dateFromTo)
                && cbPeriod.SelectedIndex == (int)ReportPeriodType.Hour;
            // The index is set after the handler is attached, so the pickers' visibility is right
            // from the start.
            cbPeriod.SelectedIndex = 0;
            btnRun.Click += (s, e) => Run();
            tree.AfterSelect += (s, e) => ShowReport();
            // Only report nodes, whose names start with REPORT, run on a double-click. A group
            // node just expands or collapses.
            tree.NodeMouseDoubleClick += (s, e) => { if (e.Node.Name.StartsWith("REPORT")) Run(); };
            gridParams.CellDoubleClick += gridParams_CellDoubleClick;
            // Hiding or showing the grid also stores the choice in the configuration.
            mnShowParams.CheckedChanged += (s, e) => gridParams.Visible = Config.Instance.showParams = mnShowParams.Checked;
            Load += TreeForm_Load;
            FormClosed += TreeForm_FormClosed;
        }

        private static string PeriodName(ReportPeriodType type)
        {
            switch (type)
            {
                case ReportPeriodType.Day: return CommonResource.cbDay;
                case ReportPeriodType.Month: return CommonResource.cbMonth;
                case ReportPeriodType.Hour: return CommonResource.lblHourReport;
                case ReportPeriodType.Period: return CommonResource.cbPeriod;
                default: return CommonResource.txtSelectInterval;
            }
        }

        private void TreeForm_Load(object sender, EventArgs e)
        {
            // An empty saved size means the window has never been closed before, so the default
            // size and location stay. The location is restored only together with the size.
            if (Config.Instance.treeFormSize != Size.Empty)
            {
                Size = Config.Instance.treeFormSize;
                Location = Config.Instance.treeFormLoc;
            }
            // A window that was saved as minimized opens in the normal state instead.
            WindowState = Config.Instance.treeFormState == FormWindowState.Minimized ? FormWindowState.Normal : Config.Instance.treeFormState;
            if (Config.Instance.MainSplitterDistanse > 0)
                split.SplitterDistance = Config.Instance.MainSplitterDistanse;
            // Setting Checked raises CheckedChanged, which writes the same value back to the
            // configuration.
            mnShowParams.Checked = gridParams.Visible = Config.Instance.showParams;
            LoadTree();
        }

        private void LoadTree()
        {
            DbReport.GetTree(MainVar.localDM, tree, MainVar.ilConfTree, null);
            if (Config.Instance.treeAutoExpand)
                Expand(tree.Nodes, Config.Instance.treeMaxLevel);
            // The saved node name is searched at every level, with "" used when none is saved. If
            // nothing matches, the first top-level node is chosen.
            TreeNode[] found = tree.Nodes.Find(Config.Instance.treeSelected ?? "", true);
            tree.SelectedNode = found.Length > 0 ? found[0] : tree.Nodes[0];
        }

        private static void Expand(TreeNodeCollection nodes, int levels)
        {
            // levels counts depths. For example, a maximum of 2 expands the top nodes and their
            // children, but not the grandchildren.
            if (levels <= 0)
                return;
            foreach (TreeNode node in nodes)
            {
                node.Expand();
                Expand(node.Nodes, levels - 1);
            }
        }

        /// <summary>The chosen report's id, -1 when a group is chosen.</summary>
        private int ReportId
        {
            // Report nodes keep the report id in Tag; group nodes give -1.
            get { return tree.SelectedNode != null && tree.SelectedNode.Name.StartsWith("REPORT") ? (int)tree.SelectedNode.Tag : -1; }
        }

        private void ShowReport()
        {
            // "-1" is stored when no node is selected.
            Config.Instance.treeSelected = tree.SelectedNode == null ? "-1" : tree.SelectedNode.Name;
            header.Values.Heading = tree.SelectedNode == null ? "" : tree.SelectedNode.Text;
            lblInfo.Text = tree.SelectedNode == null ? "" : tree.SelectedNode.ToolTipText;
            btnRun.Enabled = ReportId != -1;
            // The grid is filled even for a group, with the list for id -1. Columns are set up
            // only when the result has a paramListId column.
            gridParams.DataSource = ReportDataModule.GetParamList(ReportId);
            if (gridParams.Columns.Contains("paramListId"))
            {
                gridParams.Columns["paramListId"].Visible = false;
                gridParams.Columns["p_name"].HeaderText = CommonResource.cParam;
                gridParams.Columns["p_name"].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            }
        }

        /// <summary>Opens a window over this one, then reads the tree anew when it is to refresh itself.</summary>
        private void OpenEditor(Form form)
        {
            form.Icon = Icon;
            form.ShowDialog(this);
            // Without the auto-refresh option, changes made in the editor appear in the tree only
            // when it is next loaded.
            if (Config.Instance.treeAutoRefresh)
            {
                LoadTree();
                ShowReport();
            }
        }

        private void mnParams_Click(object sender, EventArgs e)
        {
            // A parameter group is picked first. The parameter dictionary then opens for that
            // group's voc_id.
            var groups = new VocParamGroup(1, true, true) { Icon = Icon };
            if (groups.ShowDialog(this) == DialogResult.OK)
                OpenEditor(new ParamVocab(false, false, Convert.ToInt32(groups.CurRow["voc_id"])));
        }

        private void gridParams_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // Editing from the grid needs the option turned on, a data row (the header row has
            // index -1) and a chosen report.
            if (!Config.Instance.showParamEditor || e.RowIndex < 0 || ReportId == -1)
                return;
            // A parameter is identified by its paramListId, a column that stays hidden in the
            // grid.
            var frm = new ParamForm(ReportId, Convert.ToInt32(gridParams.Rows[e.RowIndex].Cells["paramListId"].Value)) { Icon = Icon };
            if (frm.ShowDialog(this) == DialogResult.OK)
                ShowReport();
        }

        /// <summary>Runs the chosen report for the chosen period into its template.</summary>
        private void Run()
        {
            if (ReportId == -1)
                return;
            var report = new DbReport(MainVar.localDM) { Id = ReportId, Mode = DbReport.ExecMode.Normal, WinHandle = Handle };
            if (!report.InitFields())
                return;
            var type = (ReportPeriodType)cbPeriod.SelectedIndex;
            // Only the picked day is used, not its time. Hour starts at the hour chosen in the
            // time picker, so 14:35 runs from 14:00 to 15:00. Period starts on the first of the
            // month and runs to the end of the picked day. Month covers the whole calendar month.
            // Day covers the picked day. dateFromTo runs from the picked day to the end of the To
            // day.
            DateTime date = dtpFrom.Value.Date, dtStart = date, dtEnd = date, from, to;
            if (type == ReportPeriodType.Hour)
                dtStart = date.AddHours(dtpTime.Value.Hour);
            else if (type == ReportPeriodType.Period)
                dtStart = new DateTime(date.Year, date.Month, 1);
            else if (type == ReportPeriodType.dateFromTo)
                dtEnd = dtpTo.Value.Date;
            FormExfensaVel.GetPeriod(type, dtStart, dtEnd, out from, out to);
            report.DateFrom = from;
            report.DateTo = to;
            // The finally block restores the cursor and releases the document even when Execute
            // throws.
            Cursor = Cursors.WaitCursor;
            try
            {
                report.Execute(null);
            }
            finally
            {
                Cursor = Cursors.Default;
                if (report.CurrentDoc != null)
                    report.CurrentDoc.Release();
            }
        }

        private void TreeForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Size and location are saved only in the normal state, so a maximized window does not
            // overwrite the restored bounds.
            Config.Instance.treeFormState = WindowState;
            if (WindowState == FormWindowState.Normal)
            {
                Config.Instance.treeFormSize = Size;
                Config.Instance.treeFormLoc = Location;
            }
            Config.Instance.MainSplitterDistanse = split.SplitterDistance;
            // Save writes everything changed during the session, including the selected node and
            // the grid setting.
            Config.Instance.Save();
        }
    }
}
