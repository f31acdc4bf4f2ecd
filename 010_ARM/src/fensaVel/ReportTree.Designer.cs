namespace fensaVel
{
    partial class ReportTree
    {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReportTree));
            this.panelAlarms = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.kryptonSplitContainer1 = new ComponentFactory.Krypton.Toolkit.KryptonSplitContainer();
            this.treeReports = new System.Windows.Forms.TreeView();
            this.treeFinderControl1 = new ARM.Common.TreeFinder();
            this.kryptonSplitContainer2 = new ComponentFactory.Krypton.Toolkit.KryptonSplitContainer();
            this.gridReports = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.r_id = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.r_name = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.r_template = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.toolStripReports = new System.Windows.Forms.ToolStrip();
            this.btNewReport = new System.Windows.Forms.ToolStripButton();
            this.btEditReport = new System.Windows.Forms.ToolStripButton();
            this.btDeleteReport = new System.Windows.Forms.ToolStripButton();
            this.kryptonPanel5 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.kryptonPanel6 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.btnExec = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.kryptonPanel7 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.btnTimeDownE = new System.Windows.Forms.Button();
            this.btnTimeUpE = new System.Windows.Forms.Button();
            this.txtTimeE = new System.Windows.Forms.MaskedTextBox();
            this.btnTimeDownB = new System.Windows.Forms.Button();
            this.btnTimeUpB = new System.Windows.Forms.Button();
            this.txtTimeB = new System.Windows.Forms.MaskedTextBox();
            this.lTime = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.btnTimeDown = new System.Windows.Forms.Button();
            this.btnTimeUp = new System.Windows.Forms.Button();
            this.txtTime = new System.Windows.Forms.MaskedTextBox();
            this.cbDateType = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.dtpDateB = new System.Windows.Forms.DateTimePicker();
            this.dtpDateE = new System.Windows.Forms.DateTimePicker();
            this.devPanel = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.Jnxtns = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonSplitContainer3 = new ComponentFactory.Krypton.Toolkit.KryptonSplitContainer();
            this.gridParams = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.toolStripParamGroups = new System.Windows.Forms.ToolStrip();
            this.btNewParam = new System.Windows.Forms.ToolStripButton();
            this.btEditParam = new System.Windows.Forms.ToolStripButton();
            this.btDeleteParam = new System.Windows.Forms.ToolStripButton();
            this.kryptonPanel2 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.kryptonLabel1 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonSplitContainer4 = new ComponentFactory.Krypton.Toolkit.KryptonSplitContainer();
            this.kryptonPanel1 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.objectTree = new System.Windows.Forms.TreeView();
            this.kryptonPanel4 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.lbObj = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.gridElements = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.kryptonPanel3 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.kryptonLabel2 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.mnNode = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.pmnNew = new System.Windows.Forms.ToolStripMenuItem();
            this.mnNewNode = new System.Windows.Forms.ToolStripMenuItem();
            this.mnNewReport = new System.Windows.Forms.ToolStripMenuItem();
            this.pmnEdit = new System.Windows.Forms.ToolStripMenuItem();
            this.pmnDel = new System.Windows.Forms.ToolStripMenuItem();
            this.timDrop = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.panelAlarms)).BeginInit();
            this.panelAlarms.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonSplitContainer1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonSplitContainer1.Panel1)).BeginInit();
            this.kryptonSplitContainer1.Panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonSplitContainer1.Panel2)).BeginInit();
            this.kryptonSplitContainer1.Panel2.SuspendLayout();
            this.kryptonSplitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonSplitContainer2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonSplitContainer2.Panel1)).BeginInit();
            this.kryptonSplitContainer2.Panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonSplitContainer2.Panel2)).BeginInit();
            this.kryptonSplitContainer2.Panel2.SuspendLayout();
            this.kryptonSplitContainer2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridReports)).BeginInit();
            this.toolStripReports.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel5)).BeginInit();
            this.kryptonPanel5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel6)).BeginInit();
            this.kryptonPanel6.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel7)).BeginInit();
            this.kryptonPanel7.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbDateType)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.devPanel)).BeginInit();
            this.devPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonSplitContainer3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonSplitContainer3.Panel1)).BeginInit();
            this.kryptonSplitContainer3.Panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonSplitContainer3.Panel2)).BeginInit();
            this.kryptonSplitContainer3.Panel2.SuspendLayout();
            this.kryptonSplitContainer3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridParams)).BeginInit();
            this.toolStripParamGroups.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel2)).BeginInit();
            this.kryptonPanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonSplitContainer4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonSplitContainer4.Panel1)).BeginInit();
            this.kryptonSplitContainer4.Panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonSplitContainer4.Panel2)).BeginInit();
            this.kryptonSplitContainer4.Panel2.SuspendLayout();
            this.kryptonSplitContainer4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel1)).BeginInit();
            this.kryptonPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel4)).BeginInit();
            this.kryptonPanel4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridElements)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel3)).BeginInit();
            this.kryptonPanel3.SuspendLayout();
            this.mnNode.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelAlarms
            // 
            this.panelAlarms.Controls.Add(this.kryptonSplitContainer1);
            this.panelAlarms.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelAlarms.Location = new System.Drawing.Point(0, 0);
            this.panelAlarms.Name = "panelAlarms";
            this.panelAlarms.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.panelAlarms.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
            this.panelAlarms.Size = new System.Drawing.Size(1028, 522);
            this.panelAlarms.TabIndex = 1;
            // 
            // kryptonSplitContainer1
            // 
            this.kryptonSplitContainer1.ContainerBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
            this.kryptonSplitContainer1.Cursor = System.Windows.Forms.Cursors.Default;
            this.kryptonSplitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.kryptonSplitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.kryptonSplitContainer1.Location = new System.Drawing.Point(0, 0);
            this.kryptonSplitContainer1.Name = "kryptonSplitContainer1";
            this.kryptonSplitContainer1.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            // 
            // kryptonSplitContainer1.Panel1
            // 
            this.kryptonSplitContainer1.Panel1.Controls.Add(this.treeReports);
            this.kryptonSplitContainer1.Panel1.Controls.Add(this.treeFinderControl1);
            this.kryptonSplitContainer1.Panel1.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonSplitContainer1.Panel1.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
            // 
            // kryptonSplitContainer1.Panel2
            // 
            this.kryptonSplitContainer1.Panel2.Controls.Add(this.kryptonSplitContainer2);
            this.kryptonSplitContainer1.Panel2.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonSplitContainer1.Panel2.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
            this.kryptonSplitContainer1.SeparatorStyle = ComponentFactory.Krypton.Toolkit.SeparatorStyle.HighProfile;
            this.kryptonSplitContainer1.Size = new System.Drawing.Size(1028, 522);
            this.kryptonSplitContainer1.SplitterDistance = 300;
            this.kryptonSplitContainer1.TabIndex = 1;
            // 
            // treeReports
            // 
            this.treeReports.AllowDrop = true;
            this.treeReports.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeReports.HideSelection = false;
            this.treeReports.Location = new System.Drawing.Point(0, 22);
            this.treeReports.Name = "treeReports";
            this.treeReports.Size = new System.Drawing.Size(300, 500);
            this.treeReports.TabIndex = 0;
            this.treeReports.DragDrop += new System.Windows.Forms.DragEventHandler(this.treeReports_DragDrop);
            this.treeReports.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeReports_AfterSelect);
            this.treeReports.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.treeReports_ItemDrag);
            this.treeReports.DragOver += new System.Windows.Forms.DragEventHandler(this.treeReports_DragOver);
            // 
            // treeFinderControl1
            // 
            this.treeFinderControl1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.treeFinderControl1.Dock = System.Windows.Forms.DockStyle.Top;
            this.treeFinderControl1.Location = new System.Drawing.Point(0, 0);
            this.treeFinderControl1.Name = "treeFinderControl1";
            this.treeFinderControl1.Size = new System.Drawing.Size(300, 22);
            this.treeFinderControl1.TabIndex = 1;
            this.treeFinderControl1.Tree = this.treeReports;
            // 
            // kryptonSplitContainer2
            // 
            this.kryptonSplitContainer2.ContainerBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
            this.kryptonSplitContainer2.Cursor = System.Windows.Forms.Cursors.Default;
            this.kryptonSplitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.kryptonSplitContainer2.Location = new System.Drawing.Point(0, 0);
            this.kryptonSplitContainer2.Name = "kryptonSplitContainer2";
            this.kryptonSplitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.kryptonSplitContainer2.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            // 
            // kryptonSplitContainer2.Panel1
            // 
            this.kryptonSplitContainer2.Panel1.Controls.Add(this.gridReports);
            this.kryptonSplitContainer2.Panel1.Controls.Add(this.toolStripReports);
            this.kryptonSplitContainer2.Panel1.Controls.Add(this.kryptonPanel5);
            this.kryptonSplitContainer2.Panel1.Controls.Add(this.devPanel);
            this.kryptonSplitContainer2.Panel1.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonSplitContainer2.Panel1.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
            // 
            // kryptonSplitContainer2.Panel2
            // 
            this.kryptonSplitContainer2.Panel2.Controls.Add(this.kryptonSplitContainer3);
            this.kryptonSplitContainer2.Panel2.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonSplitContainer2.Panel2.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
            this.kryptonSplitContainer2.SeparatorStyle = ComponentFactory.Krypton.Toolkit.SeparatorStyle.HighProfile;
            this.kryptonSplitContainer2.Size = new System.Drawing.Size(723, 522);
            this.kryptonSplitContainer2.SplitterDistance = 153;
            this.kryptonSplitContainer2.TabIndex = 0;
            // 
            // gridReports
            // 
            this.gridReports.AllowUserToAddRows = false;
            this.gridReports.AllowUserToDeleteRows = false;
            this.gridReports.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.r_id,
            this.r_name,
            this.r_template});
            this.gridReports.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridReports.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.gridReports.GridStyles.Style = ComponentFactory.Krypton.Toolkit.DataGridViewStyle.List;
            this.gridReports.GridStyles.StyleBackground = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.GridBackgroundList;
            this.gridReports.GridStyles.StyleColumn = ComponentFactory.Krypton.Toolkit.GridStyle.List;
            this.gridReports.GridStyles.StyleDataCells = ComponentFactory.Krypton.Toolkit.GridStyle.List;
            this.gridReports.GridStyles.StyleRow = ComponentFactory.Krypton.Toolkit.GridStyle.List;
            this.gridReports.Location = new System.Drawing.Point(0, 72);
            this.gridReports.MultiSelect = false;
            this.gridReports.Name = "gridReports";
            this.gridReports.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.gridReports.RowHeadersVisible = false;
            this.gridReports.RowHeadersWidth = 23;
            this.gridReports.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.gridReports.Size = new System.Drawing.Size(723, 81);
            this.gridReports.StateCommon.BackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.GridBackgroundList;
            this.gridReports.TabIndex = 0;
            this.gridReports.SelectionChanged += new System.EventHandler(this.gridReports_SelectionChanged);
            // 
            // r_id
            // 
            this.r_id.DataPropertyName = "r_id";
            this.r_id.HeaderText = "r_id";
            this.r_id.Name = "r_id";
            this.r_id.Visible = false;
            // 
            // r_name
            // 
            this.r_name.DataPropertyName = "r_name";
            this.r_name.HeaderText = "Название отчёта";
            this.r_name.MinimumWidth = 200;
            this.r_name.Name = "r_name";
            this.r_name.Width = 200;
            // 
            // r_template
            // 
            this.r_template.DataPropertyName = "r_template";
            this.r_template.HeaderText = "Путь к шаблону";
            this.r_template.MinimumWidth = 200;
            this.r_template.Name = "r_template";
            this.r_template.Width = 200;
            // 
            // toolStripReports
            // 
            this.toolStripReports.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.toolStripReports.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStripReports.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btNewReport,
            this.btEditReport,
            this.btDeleteReport});
            this.toolStripReports.Location = new System.Drawing.Point(0, 47);
            this.toolStripReports.Name = "toolStripReports";
            this.toolStripReports.Size = new System.Drawing.Size(723, 25);
            this.toolStripReports.TabIndex = 9;
            this.toolStripReports.Text = "-";
            // 
            // btNewReport
            // 
            this.btNewReport.BackColor = System.Drawing.SystemColors.Control;
            this.btNewReport.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btNewReport.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.btNewReport.Image = ((System.Drawing.Image)(resources.GetObject("btNewReport.Image")));
            this.btNewReport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btNewReport.Name = "btNewReport";
            this.btNewReport.Size = new System.Drawing.Size(23, 22);
            this.btNewReport.Text = "Новая запись";
            this.btNewReport.Click += new System.EventHandler(this.mnNewReport_Click);
            // 
            // btEditReport
            // 
            this.btEditReport.BackColor = System.Drawing.SystemColors.Control;
            this.btEditReport.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btEditReport.Image = ((System.Drawing.Image)(resources.GetObject("btEditReport.Image")));
            this.btEditReport.ImageTransparentColor = System.Drawing.Color.White;
            this.btEditReport.Name = "btEditReport";
            this.btEditReport.Size = new System.Drawing.Size(23, 22);
            this.btEditReport.Text = "Редактировать";
            this.btEditReport.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btEditReport.Click += new System.EventHandler(this.btEditReport_Click);
            // 
            // btDeleteReport
            // 
            this.btDeleteReport.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btDeleteReport.Image = ((System.Drawing.Image)(resources.GetObject("btDeleteReport.Image")));
            this.btDeleteReport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btDeleteReport.Name = "btDeleteReport";
            this.btDeleteReport.Size = new System.Drawing.Size(23, 22);
            this.btDeleteReport.Text = "Удалить";
            this.btDeleteReport.Click += new System.EventHandler(this.pmnDel_Click);
            // 
            // kryptonPanel5
            // 
            this.kryptonPanel5.Controls.Add(this.kryptonPanel6);
            this.kryptonPanel5.Controls.Add(this.kryptonPanel7);
            this.kryptonPanel5.Dock = System.Windows.Forms.DockStyle.Top;
            this.kryptonPanel5.Location = new System.Drawing.Point(0, 20);
            this.kryptonPanel5.Name = "kryptonPanel5";
            this.kryptonPanel5.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonPanel5.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
            this.kryptonPanel5.Size = new System.Drawing.Size(723, 27);
            this.kryptonPanel5.TabIndex = 10;
            // 
            // kryptonPanel6
            // 
            this.kryptonPanel6.Controls.Add(this.btnExec);
            this.kryptonPanel6.Dock = System.Windows.Forms.DockStyle.Left;
            this.kryptonPanel6.Location = new System.Drawing.Point(631, 0);
            this.kryptonPanel6.Name = "kryptonPanel6";
            this.kryptonPanel6.Padding = new System.Windows.Forms.Padding(2);
            this.kryptonPanel6.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonPanel6.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
            this.kryptonPanel6.Size = new System.Drawing.Size(31, 27);
            this.kryptonPanel6.TabIndex = 6;
            // 
            // btnExec
            // 
            this.btnExec.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.Standalone;
            this.btnExec.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnExec.Location = new System.Drawing.Point(2, 2);
            this.btnExec.Name = "btnExec";
            this.btnExec.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.btnExec.Size = new System.Drawing.Size(27, 23);
            this.btnExec.TabIndex = 5;
            this.btnExec.Text = "Button";
            this.btnExec.Values.ExtraText = "";
            this.btnExec.Values.Image = ((System.Drawing.Image)(resources.GetObject("btnExec.Values.Image")));
            this.btnExec.Values.ImageStates.ImageCheckedNormal = null;
            this.btnExec.Values.ImageStates.ImageCheckedPressed = null;
            this.btnExec.Values.ImageStates.ImageCheckedTracking = null;
            this.btnExec.Values.ImageStates.ImageNormal = ((System.Drawing.Image)(resources.GetObject("btnExec.Values.ImageStates.ImageNormal")));
            this.btnExec.Values.Text = "Button";
            this.btnExec.Click += new System.EventHandler(this.btnExec_Click);
            // 
            // kryptonPanel7
            // 
            this.kryptonPanel7.AutoSize = true;
            this.kryptonPanel7.Controls.Add(this.btnTimeDownE);
            this.kryptonPanel7.Controls.Add(this.btnTimeUpE);
            this.kryptonPanel7.Controls.Add(this.txtTimeE);
            this.kryptonPanel7.Controls.Add(this.btnTimeDownB);
            this.kryptonPanel7.Controls.Add(this.btnTimeUpB);
            this.kryptonPanel7.Controls.Add(this.txtTimeB);
            this.kryptonPanel7.Controls.Add(this.lTime);
            this.kryptonPanel7.Controls.Add(this.btnTimeDown);
            this.kryptonPanel7.Controls.Add(this.btnTimeUp);
            this.kryptonPanel7.Controls.Add(this.txtTime);
            this.kryptonPanel7.Controls.Add(this.cbDateType);
            this.kryptonPanel7.Controls.Add(this.dtpDateB);
            this.kryptonPanel7.Controls.Add(this.dtpDateE);
            this.kryptonPanel7.Dock = System.Windows.Forms.DockStyle.Left;
            this.kryptonPanel7.Location = new System.Drawing.Point(0, 0);
            this.kryptonPanel7.Name = "kryptonPanel7";
            this.kryptonPanel7.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonPanel7.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
            this.kryptonPanel7.Size = new System.Drawing.Size(631, 27);
            this.kryptonPanel7.TabIndex = 4;
            // 
            // btnTimeDownE
            // 
            this.btnTimeDownE.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.btnTimeDownE.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnTimeDownE.Image = ((System.Drawing.Image)(resources.GetObject("btnTimeDownE.Image")));
            this.btnTimeDownE.Location = new System.Drawing.Point(507, 14);
            this.btnTimeDownE.Name = "btnTimeDownE";
            this.btnTimeDownE.Size = new System.Drawing.Size(18, 10);
            this.btnTimeDownE.TabIndex = 77;
            this.btnTimeDownE.UseVisualStyleBackColor = false;
            this.btnTimeDownE.Visible = false;
            this.btnTimeDownE.Click += new System.EventHandler(this.btnTimeDown_Click);
            // 
            // btnTimeUpE
            // 
            this.btnTimeUpE.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.btnTimeUpE.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnTimeUpE.Image = ((System.Drawing.Image)(resources.GetObject("btnTimeUpE.Image")));
            this.btnTimeUpE.Location = new System.Drawing.Point(507, 4);
            this.btnTimeUpE.Name = "btnTimeUpE";
            this.btnTimeUpE.Size = new System.Drawing.Size(18, 10);
            this.btnTimeUpE.TabIndex = 76;
            this.btnTimeUpE.UseVisualStyleBackColor = false;
            this.btnTimeUpE.Visible = false;
            this.btnTimeUpE.Click += new System.EventHandler(this.btnTimeUp_Click);
            // 
            // txtTimeE
            // 
            this.txtTimeE.Location = new System.Drawing.Point(473, 4);
            this.txtTimeE.Mask = "00:00";
            this.txtTimeE.Name = "txtTimeE";
            this.txtTimeE.Size = new System.Drawing.Size(35, 20);
            this.txtTimeE.TabIndex = 75;
            this.txtTimeE.Text = "0000";
            this.txtTimeE.ValidatingType = typeof(System.DateTime);
            this.txtTimeE.Visible = false;
            // 
            // btnTimeDownB
            // 
            this.btnTimeDownB.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.btnTimeDownB.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnTimeDownB.Image = ((System.Drawing.Image)(resources.GetObject("btnTimeDownB.Image")));
            this.btnTimeDownB.Location = new System.Drawing.Point(317, 14);
            this.btnTimeDownB.Name = "btnTimeDownB";
            this.btnTimeDownB.Size = new System.Drawing.Size(18, 10);
            this.btnTimeDownB.TabIndex = 74;
            this.btnTimeDownB.UseVisualStyleBackColor = false;
            this.btnTimeDownB.Visible = false;
            this.btnTimeDownB.Click += new System.EventHandler(this.btnTimeDown_Click);
            // 
            // btnTimeUpB
            // 
            this.btnTimeUpB.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.btnTimeUpB.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnTimeUpB.Image = ((System.Drawing.Image)(resources.GetObject("btnTimeUpB.Image")));
            this.btnTimeUpB.Location = new System.Drawing.Point(317, 4);
            this.btnTimeUpB.Name = "btnTimeUpB";
            this.btnTimeUpB.Size = new System.Drawing.Size(18, 10);
            this.btnTimeUpB.TabIndex = 73;
            this.btnTimeUpB.UseVisualStyleBackColor = false;
            this.btnTimeUpB.Visible = false;
            this.btnTimeUpB.Click += new System.EventHandler(this.btnTimeUp_Click);
            // 
            // txtTimeB
            // 
            this.txtTimeB.Location = new System.Drawing.Point(283, 4);
            this.txtTimeB.Mask = "00:00";
            this.txtTimeB.Name = "txtTimeB";
            this.txtTimeB.Size = new System.Drawing.Size(35, 20);
            this.txtTimeB.TabIndex = 70;
            this.txtTimeB.Text = "0000";
            this.txtTimeB.ValidatingType = typeof(System.DateTime);
            this.txtTimeB.Visible = false;
            // 
            // lTime
            // 
            this.lTime.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
            this.lTime.Location = new System.Drawing.Point(527, 4);
            this.lTime.Name = "lTime";
            this.lTime.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.lTime.Size = new System.Drawing.Size(43, 20);
            this.lTime.TabIndex = 72;
            this.lTime.Text = "Сдвиг";
            this.lTime.Values.ExtraText = "";
            this.lTime.Values.Image = null;
            this.lTime.Values.Text = "Сдвиг";
            // 
            // btnTimeDown
            // 
            this.btnTimeDown.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.btnTimeDown.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnTimeDown.Image = ((System.Drawing.Image)(resources.GetObject("btnTimeDown.Image")));
            this.btnTimeDown.Location = new System.Drawing.Point(610, 14);
            this.btnTimeDown.Name = "btnTimeDown";
            this.btnTimeDown.Size = new System.Drawing.Size(18, 10);
            this.btnTimeDown.TabIndex = 71;
            this.btnTimeDown.UseVisualStyleBackColor = false;
            this.btnTimeDown.Visible = false;
            this.btnTimeDown.Click += new System.EventHandler(this.btnTimeDown_Click);
            // 
            // btnTimeUp
            // 
            this.btnTimeUp.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.btnTimeUp.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnTimeUp.Image = ((System.Drawing.Image)(resources.GetObject("btnTimeUp.Image")));
            this.btnTimeUp.Location = new System.Drawing.Point(610, 4);
            this.btnTimeUp.Name = "btnTimeUp";
            this.btnTimeUp.Size = new System.Drawing.Size(18, 10);
            this.btnTimeUp.TabIndex = 70;
            this.btnTimeUp.UseVisualStyleBackColor = false;
            this.btnTimeUp.Visible = false;
            this.btnTimeUp.Click += new System.EventHandler(this.btnTimeUp_Click);
            // 
            // txtTime
            // 
            this.txtTime.Location = new System.Drawing.Point(576, 4);
            this.txtTime.Mask = "00:00";
            this.txtTime.Name = "txtTime";
            this.txtTime.Size = new System.Drawing.Size(35, 20);
            this.txtTime.TabIndex = 69;
            this.txtTime.Text = "0000";
            this.txtTime.ValidatingType = typeof(System.DateTime);
            this.txtTime.Visible = false;
            // 
            // cbDateType
            // 
            this.cbDateType.DropBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.ControlClient;
            this.cbDateType.DropButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.InputControl;
            this.cbDateType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbDateType.DropDownWidth = 137;
            this.cbDateType.InputControlStyle = ComponentFactory.Krypton.Toolkit.InputControlStyle.Standalone;
            this.cbDateType.Items.AddRange(new object[] {
            ARM.Properties.CommonResource.cDate,
            "Месяц",
            "Период",
            "Период со сдвигом",
            "Период со временем"});
            this.cbDateType.ItemStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.ListItem;
            this.cbDateType.Location = new System.Drawing.Point(3, 3);
            this.cbDateType.Name = "cbDateType";
            this.cbDateType.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.cbDateType.Size = new System.Drawing.Size(142, 21);
            this.cbDateType.TabIndex = 0;
            this.cbDateType.SelectedIndexChanged += new System.EventHandler(this.cbDateType_SelectedIndexChanged);
            // 
            // dtpDateB
            // 
            this.dtpDateB.Location = new System.Drawing.Point(151, 4);
            this.dtpDateB.Name = "dtpDateB";
            this.dtpDateB.Size = new System.Drawing.Size(130, 20);
            this.dtpDateB.TabIndex = 1;
            this.dtpDateB.ValueChanged += new System.EventHandler(this.dtpDateB_ValueChanged);
            // 
            // dtpDateE
            // 
            this.dtpDateE.Location = new System.Drawing.Point(343, 4);
            this.dtpDateE.Name = "dtpDateE";
            this.dtpDateE.Size = new System.Drawing.Size(128, 20);
            this.dtpDateE.TabIndex = 2;
            this.dtpDateE.Visible = false;
            // 
            // devPanel
            // 
            this.devPanel.Controls.Add(this.Jnxtns);
            this.devPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.devPanel.Location = new System.Drawing.Point(0, 0);
            this.devPanel.Name = "devPanel";
            this.devPanel.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.devPanel.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
            this.devPanel.Size = new System.Drawing.Size(723, 20);
            this.devPanel.StateNormal.Color1 = System.Drawing.Color.PaleGoldenrod;
            this.devPanel.StateNormal.Color2 = System.Drawing.Color.LightBlue;
            this.devPanel.TabIndex = 8;
            // 
            // Jnxtns
            // 
            this.Jnxtns.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Jnxtns.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.Jnxtns.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.KeyTip;
            this.Jnxtns.Location = new System.Drawing.Point(0, 0);
            this.Jnxtns.Name = "Jnxtns";
            this.Jnxtns.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.Jnxtns.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.Jnxtns.Size = new System.Drawing.Size(723, 20);
            this.Jnxtns.StateNormal.ShortText.Font = new System.Drawing.Font("MS Reference Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.Jnxtns.StateNormal.ShortText.TextH = ComponentFactory.Krypton.Toolkit.PaletteRelativeAlign.Center;
            this.Jnxtns.TabIndex = 1;
            this.Jnxtns.Text = "Отчёты";
            this.Jnxtns.Values.ExtraText = "";
            this.Jnxtns.Values.Image = null;
            this.Jnxtns.Values.Text = "Отчёты";
            // 
            // kryptonSplitContainer3
            // 
            this.kryptonSplitContainer3.ContainerBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
            this.kryptonSplitContainer3.Cursor = System.Windows.Forms.Cursors.Default;
            this.kryptonSplitContainer3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.kryptonSplitContainer3.Location = new System.Drawing.Point(0, 0);
            this.kryptonSplitContainer3.Name = "kryptonSplitContainer3";
            this.kryptonSplitContainer3.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.kryptonSplitContainer3.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            // 
            // kryptonSplitContainer3.Panel1
            // 
            this.kryptonSplitContainer3.Panel1.Controls.Add(this.gridParams);
            this.kryptonSplitContainer3.Panel1.Controls.Add(this.toolStripParamGroups);
            this.kryptonSplitContainer3.Panel1.Controls.Add(this.kryptonPanel2);
            this.kryptonSplitContainer3.Panel1.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonSplitContainer3.Panel1.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
            // 
            // kryptonSplitContainer3.Panel2
            // 
            this.kryptonSplitContainer3.Panel2.Controls.Add(this.kryptonSplitContainer4);
            this.kryptonSplitContainer3.Panel2.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonSplitContainer3.Panel2.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
            this.kryptonSplitContainer3.SeparatorStyle = ComponentFactory.Krypton.Toolkit.SeparatorStyle.HighProfile;
            this.kryptonSplitContainer3.Size = new System.Drawing.Size(723, 364);
            this.kryptonSplitContainer3.SplitterDistance = 149;
            this.kryptonSplitContainer3.TabIndex = 15;
            // 
            // gridParams
            // 
            this.gridParams.AllowUserToAddRows = false;
            this.gridParams.AllowUserToDeleteRows = false;
            this.gridParams.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.gridParams.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridParams.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.gridParams.GridStyles.Style = ComponentFactory.Krypton.Toolkit.DataGridViewStyle.List;
            this.gridParams.GridStyles.StyleBackground = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.GridBackgroundList;
            this.gridParams.GridStyles.StyleColumn = ComponentFactory.Krypton.Toolkit.GridStyle.List;
            this.gridParams.GridStyles.StyleDataCells = ComponentFactory.Krypton.Toolkit.GridStyle.List;
            this.gridParams.GridStyles.StyleRow = ComponentFactory.Krypton.Toolkit.GridStyle.List;
            this.gridParams.Location = new System.Drawing.Point(0, 45);
            this.gridParams.MultiSelect = false;
            this.gridParams.Name = "gridParams";
            this.gridParams.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.gridParams.RowHeadersVisible = false;
            this.gridParams.RowHeadersWidth = 23;
            this.gridParams.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.gridParams.Size = new System.Drawing.Size(723, 104);
            this.gridParams.StateCommon.BackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.GridBackgroundList;
            this.gridParams.TabIndex = 10;
            this.gridParams.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.gridElements_CellFormatting);
            this.gridParams.SelectionChanged += new System.EventHandler(this.gridParams_SelectionChanged);
            // 
            // toolStripParamGroups
            // 
            this.toolStripParamGroups.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.toolStripParamGroups.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStripParamGroups.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btNewParam,
            this.btEditParam,
            this.btDeleteParam});
            this.toolStripParamGroups.Location = new System.Drawing.Point(0, 20);
            this.toolStripParamGroups.Name = "toolStripParamGroups";
            this.toolStripParamGroups.Size = new System.Drawing.Size(723, 25);
            this.toolStripParamGroups.TabIndex = 12;
            this.toolStripParamGroups.Text = "-";
            // 
            // btNewParam
            // 
            this.btNewParam.BackColor = System.Drawing.SystemColors.Control;
            this.btNewParam.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btNewParam.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.btNewParam.Image = ((System.Drawing.Image)(resources.GetObject("btNewParam.Image")));
            this.btNewParam.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btNewParam.Name = "btNewParam";
            this.btNewParam.Size = new System.Drawing.Size(23, 22);
            this.btNewParam.Text = "Новая запись";
            this.btNewParam.Click += new System.EventHandler(this.btNewParam_Click);
            // 
            // btEditParam
            // 
            this.btEditParam.BackColor = System.Drawing.SystemColors.Control;
            this.btEditParam.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btEditParam.Image = ((System.Drawing.Image)(resources.GetObject("btEditParam.Image")));
            this.btEditParam.ImageTransparentColor = System.Drawing.Color.White;
            this.btEditParam.Name = "btEditParam";
            this.btEditParam.Size = new System.Drawing.Size(23, 22);
            this.btEditParam.Text = "Редактировать";
            this.btEditParam.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btEditParam.Click += new System.EventHandler(this.btEditParam_Click);
            // 
            // btDeleteParam
            // 
            this.btDeleteParam.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btDeleteParam.Image = ((System.Drawing.Image)(resources.GetObject("btDeleteParam.Image")));
            this.btDeleteParam.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btDeleteParam.Name = "btDeleteParam";
            this.btDeleteParam.Size = new System.Drawing.Size(23, 22);
            this.btDeleteParam.Text = "Удалить";
            this.btDeleteParam.Click += new System.EventHandler(this.btDeleteParam_Click);
            // 
            // kryptonPanel2
            // 
            this.kryptonPanel2.Controls.Add(this.kryptonLabel1);
            this.kryptonPanel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.kryptonPanel2.Location = new System.Drawing.Point(0, 0);
            this.kryptonPanel2.Name = "kryptonPanel2";
            this.kryptonPanel2.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonPanel2.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
            this.kryptonPanel2.Size = new System.Drawing.Size(723, 20);
            this.kryptonPanel2.StateNormal.Color1 = System.Drawing.Color.PaleGoldenrod;
            this.kryptonPanel2.StateNormal.Color2 = System.Drawing.Color.LightBlue;
            this.kryptonPanel2.TabIndex = 11;
            // 
            // kryptonLabel1
            // 
            this.kryptonLabel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.kryptonLabel1.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.kryptonLabel1.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.KeyTip;
            this.kryptonLabel1.Location = new System.Drawing.Point(0, 0);
            this.kryptonLabel1.Name = "kryptonLabel1";
            this.kryptonLabel1.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonLabel1.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.kryptonLabel1.Size = new System.Drawing.Size(723, 20);
            this.kryptonLabel1.StateNormal.ShortText.Font = new System.Drawing.Font("MS Reference Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.kryptonLabel1.StateNormal.ShortText.TextH = ComponentFactory.Krypton.Toolkit.PaletteRelativeAlign.Center;
            this.kryptonLabel1.TabIndex = 1;
            this.kryptonLabel1.Text = "Параметры";
            this.kryptonLabel1.Values.ExtraText = "";
            this.kryptonLabel1.Values.Image = null;
            this.kryptonLabel1.Values.Text = "Параметры";
            // 
            // kryptonSplitContainer4
            // 
            this.kryptonSplitContainer4.ContainerBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
            this.kryptonSplitContainer4.Cursor = System.Windows.Forms.Cursors.Default;
            this.kryptonSplitContainer4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.kryptonSplitContainer4.Location = new System.Drawing.Point(0, 0);
            this.kryptonSplitContainer4.Name = "kryptonSplitContainer4";
            this.kryptonSplitContainer4.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            // 
            // kryptonSplitContainer4.Panel1
            // 
            this.kryptonSplitContainer4.Panel1.Controls.Add(this.kryptonPanel1);
            this.kryptonSplitContainer4.Panel1.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonSplitContainer4.Panel1.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
            // 
            // kryptonSplitContainer4.Panel2
            // 
            this.kryptonSplitContainer4.Panel2.Controls.Add(this.gridElements);
            this.kryptonSplitContainer4.Panel2.Controls.Add(this.kryptonPanel3);
            this.kryptonSplitContainer4.Panel2.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonSplitContainer4.Panel2.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
            this.kryptonSplitContainer4.SeparatorStyle = ComponentFactory.Krypton.Toolkit.SeparatorStyle.HighProfile;
            this.kryptonSplitContainer4.Size = new System.Drawing.Size(723, 210);
            this.kryptonSplitContainer4.SplitterDistance = 359;
            this.kryptonSplitContainer4.TabIndex = 17;
            // 
            // kryptonPanel1
            // 
            this.kryptonPanel1.Controls.Add(this.objectTree);
            this.kryptonPanel1.Controls.Add(this.kryptonPanel4);
            this.kryptonPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.kryptonPanel1.Location = new System.Drawing.Point(0, 0);
            this.kryptonPanel1.Name = "kryptonPanel1";
            this.kryptonPanel1.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonPanel1.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
            this.kryptonPanel1.Size = new System.Drawing.Size(359, 210);
            this.kryptonPanel1.TabIndex = 16;
            // 
            // objectTree
            // 
            this.objectTree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.objectTree.HideSelection = false;
            this.objectTree.Indent = 27;
            this.objectTree.Location = new System.Drawing.Point(0, 20);
            this.objectTree.Name = "objectTree";
            this.objectTree.Size = new System.Drawing.Size(359, 190);
            this.objectTree.TabIndex = 11;
            // 
            // kryptonPanel4
            // 
            this.kryptonPanel4.Controls.Add(this.lbObj);
            this.kryptonPanel4.Dock = System.Windows.Forms.DockStyle.Top;
            this.kryptonPanel4.Location = new System.Drawing.Point(0, 0);
            this.kryptonPanel4.Name = "kryptonPanel4";
            this.kryptonPanel4.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonPanel4.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
            this.kryptonPanel4.Size = new System.Drawing.Size(359, 20);
            this.kryptonPanel4.StateNormal.Color1 = System.Drawing.Color.PaleGoldenrod;
            this.kryptonPanel4.StateNormal.Color2 = System.Drawing.Color.LightBlue;
            this.kryptonPanel4.TabIndex = 14;
            // 
            // lbObj
            // 
            this.lbObj.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lbObj.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lbObj.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.KeyTip;
            this.lbObj.Location = new System.Drawing.Point(0, 0);
            this.lbObj.Name = "lbObj";
            this.lbObj.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.lbObj.Size = new System.Drawing.Size(359, 20);
            this.lbObj.StateNormal.ShortText.Font = new System.Drawing.Font("MS Reference Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lbObj.StateNormal.ShortText.TextH = ComponentFactory.Krypton.Toolkit.PaletteRelativeAlign.Center;
            this.lbObj.TabIndex = 1;
            this.lbObj.Text = "Объекты";
            this.lbObj.Values.ExtraText = "";
            this.lbObj.Values.Image = null;
            this.lbObj.Values.Text = "Объекты";
            // 
            // gridElements
            // 
            this.gridElements.AllowUserToAddRows = false;
            this.gridElements.AllowUserToDeleteRows = false;
            this.gridElements.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridElements.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.gridElements.GridStyles.Style = ComponentFactory.Krypton.Toolkit.DataGridViewStyle.List;
            this.gridElements.GridStyles.StyleBackground = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.GridBackgroundList;
            this.gridElements.GridStyles.StyleColumn = ComponentFactory.Krypton.Toolkit.GridStyle.List;
            this.gridElements.GridStyles.StyleDataCells = ComponentFactory.Krypton.Toolkit.GridStyle.List;
            this.gridElements.GridStyles.StyleRow = ComponentFactory.Krypton.Toolkit.GridStyle.List;
            this.gridElements.Location = new System.Drawing.Point(0, 20);
            this.gridElements.Name = "gridElements";
            this.gridElements.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.gridElements.ReadOnly = true;
            this.gridElements.RowHeadersVisible = false;
            this.gridElements.RowHeadersWidth = 23;
            this.gridElements.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.gridElements.Size = new System.Drawing.Size(359, 190);
            this.gridElements.StateCommon.BackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.GridBackgroundList;
            this.gridElements.TabIndex = 10;
            // 
            // kryptonPanel3
            // 
            this.kryptonPanel3.Controls.Add(this.kryptonLabel2);
            this.kryptonPanel3.Dock = System.Windows.Forms.DockStyle.Top;
            this.kryptonPanel3.Location = new System.Drawing.Point(0, 0);
            this.kryptonPanel3.Name = "kryptonPanel3";
            this.kryptonPanel3.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonPanel3.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
            this.kryptonPanel3.Size = new System.Drawing.Size(359, 20);
            this.kryptonPanel3.StateNormal.Color1 = System.Drawing.Color.PaleGoldenrod;
            this.kryptonPanel3.StateNormal.Color2 = System.Drawing.Color.LightBlue;
            this.kryptonPanel3.TabIndex = 11;
            // 
            // kryptonLabel2
            // 
            this.kryptonLabel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.kryptonLabel2.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.kryptonLabel2.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.KeyTip;
            this.kryptonLabel2.Location = new System.Drawing.Point(0, 0);
            this.kryptonLabel2.Name = "kryptonLabel2";
            this.kryptonLabel2.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonLabel2.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.kryptonLabel2.Size = new System.Drawing.Size(359, 20);
            this.kryptonLabel2.StateNormal.ShortText.Font = new System.Drawing.Font("MS Reference Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.kryptonLabel2.StateNormal.ShortText.TextH = ComponentFactory.Krypton.Toolkit.PaletteRelativeAlign.Center;
            this.kryptonLabel2.TabIndex = 1;
            this.kryptonLabel2.Text = "Элементы";
            this.kryptonLabel2.Values.ExtraText = "";
            this.kryptonLabel2.Values.Image = null;
            this.kryptonLabel2.Values.Text = "Элементы";
            // 
            // mnNode
            // 
            this.mnNode.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.mnNode.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.pmnNew,
            this.pmnEdit,
            this.pmnDel});
            this.mnNode.Name = "shinaMenu";
            this.mnNode.Size = new System.Drawing.Size(129, 70);
            // 
            // pmnNew
            // 
            this.pmnNew.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnNewNode,
            this.mnNewReport});
            this.pmnNew.Image = ((System.Drawing.Image)(resources.GetObject("pmnNew.Image")));
            this.pmnNew.Name = "pmnNew";
            this.pmnNew.Size = new System.Drawing.Size(128, 22);
            this.pmnNew.Text = "Добавить";
            // 
            // mnNewNode
            // 
            this.mnNewNode.Image = ((System.Drawing.Image)(resources.GetObject("mnNewNode.Image")));
            this.mnNewNode.Name = "mnNewNode";
            this.mnNewNode.Size = new System.Drawing.Size(113, 22);
            this.mnNewNode.Text = "Группу";
            this.mnNewNode.Click += new System.EventHandler(this.mnNewNode_Click);
            // 
            // mnNewReport
            // 
            this.mnNewReport.Image = ((System.Drawing.Image)(resources.GetObject("mnNewReport.Image")));
            this.mnNewReport.Name = "mnNewReport";
            this.mnNewReport.Size = new System.Drawing.Size(113, 22);
            this.mnNewReport.Text = "Отчёт";
            this.mnNewReport.Click += new System.EventHandler(this.mnNewReport_Click);
            // 
            // pmnEdit
            // 
            this.pmnEdit.Image = ((System.Drawing.Image)(resources.GetObject("pmnEdit.Image")));
            this.pmnEdit.Name = "pmnEdit";
            this.pmnEdit.Size = new System.Drawing.Size(128, 22);
            this.pmnEdit.Text = "Изменить";
            this.pmnEdit.Click += new System.EventHandler(this.pmnEdit_Click);
            // 
            // pmnDel
            // 
            this.pmnDel.Image = ((System.Drawing.Image)(resources.GetObject("pmnDel.Image")));
            this.pmnDel.Name = "pmnDel";
            this.pmnDel.Size = new System.Drawing.Size(128, 22);
            this.pmnDel.Text = "Удалить";
            this.pmnDel.Click += new System.EventHandler(this.pmnDel_Click);
            // 
            // timDrop
            // 
            this.timDrop.Interval = 1000;
            this.timDrop.Tick += new System.EventHandler(this.timDrop_Tick);
            // 
            // ReportTree
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1028, 522);
            this.Controls.Add(this.panelAlarms);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ReportTree";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Новые отчеты";
            this.Load += new System.EventHandler(this.ReportTree_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ReportTree_FormClosed);
            ((System.ComponentModel.ISupportInitialize)(this.panelAlarms)).EndInit();
            this.panelAlarms.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonSplitContainer1.Panel1)).EndInit();
            this.kryptonSplitContainer1.Panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonSplitContainer1.Panel2)).EndInit();
            this.kryptonSplitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonSplitContainer1)).EndInit();
            this.kryptonSplitContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonSplitContainer2.Panel1)).EndInit();
            this.kryptonSplitContainer2.Panel1.ResumeLayout(false);
            this.kryptonSplitContainer2.Panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonSplitContainer2.Panel2)).EndInit();
            this.kryptonSplitContainer2.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonSplitContainer2)).EndInit();
            this.kryptonSplitContainer2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridReports)).EndInit();
            this.toolStripReports.ResumeLayout(false);
            this.toolStripReports.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel5)).EndInit();
            this.kryptonPanel5.ResumeLayout(false);
            this.kryptonPanel5.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel6)).EndInit();
            this.kryptonPanel6.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel7)).EndInit();
            this.kryptonPanel7.ResumeLayout(false);
            this.kryptonPanel7.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbDateType)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.devPanel)).EndInit();
            this.devPanel.ResumeLayout(false);
            this.devPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonSplitContainer3.Panel1)).EndInit();
            this.kryptonSplitContainer3.Panel1.ResumeLayout(false);
            this.kryptonSplitContainer3.Panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonSplitContainer3.Panel2)).EndInit();
            this.kryptonSplitContainer3.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonSplitContainer3)).EndInit();
            this.kryptonSplitContainer3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridParams)).EndInit();
            this.toolStripParamGroups.ResumeLayout(false);
            this.toolStripParamGroups.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel2)).EndInit();
            this.kryptonPanel2.ResumeLayout(false);
            this.kryptonPanel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonSplitContainer4.Panel1)).EndInit();
            this.kryptonSplitContainer4.Panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonSplitContainer4.Panel2)).EndInit();
            this.kryptonSplitContainer4.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonSplitContainer4)).EndInit();
            this.kryptonSplitContainer4.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel1)).EndInit();
            this.kryptonPanel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel4)).EndInit();
            this.kryptonPanel4.ResumeLayout(false);
            this.kryptonPanel4.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridElements)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel3)).EndInit();
            this.kryptonPanel3.ResumeLayout(false);
            this.kryptonPanel3.PerformLayout();
            this.mnNode.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private ComponentFactory.Krypton.Toolkit.KryptonPanel panelAlarms;
        private ComponentFactory.Krypton.Toolkit.KryptonSplitContainer kryptonSplitContainer1;
        private System.Windows.Forms.TreeView treeReports;
        private ComponentFactory.Krypton.Toolkit.KryptonSplitContainer kryptonSplitContainer2;
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridView gridReports;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel devPanel;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel Jnxtns;
        private System.Windows.Forms.TreeView objectTree;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel4;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lbObj;
        private ARM.Common.TreeFinder treeFinderControl1;
        private System.Windows.Forms.ToolStrip toolStripReports;
        private System.Windows.Forms.ToolStripButton btNewReport;
        private System.Windows.Forms.ToolStripButton btEditReport;
        private System.Windows.Forms.ToolStripButton btDeleteReport;
        private ComponentFactory.Krypton.Toolkit.KryptonSplitContainer kryptonSplitContainer3;
        private System.Windows.Forms.ToolStrip toolStripParamGroups;
        private System.Windows.Forms.ToolStripButton btNewParam;
        private System.Windows.Forms.ToolStripButton btEditParam;
        private System.Windows.Forms.ToolStripButton btDeleteParam;
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridView gridParams;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel2;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel1;
        private ComponentFactory.Krypton.Toolkit.KryptonSplitContainer kryptonSplitContainer4;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel1;
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridView gridElements;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel3;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel2;
        private System.Windows.Forms.DataGridViewTextBoxColumn r_id;
        private System.Windows.Forms.DataGridViewTextBoxColumn r_name;
        private System.Windows.Forms.DataGridViewTextBoxColumn r_template;
        private System.Windows.Forms.ContextMenuStrip mnNode;
        private System.Windows.Forms.ToolStripMenuItem pmnNew;
        private System.Windows.Forms.ToolStripMenuItem mnNewNode;
        private System.Windows.Forms.ToolStripMenuItem mnNewReport;
        private System.Windows.Forms.ToolStripMenuItem pmnEdit;
        private System.Windows.Forms.ToolStripMenuItem pmnDel;
        private System.Windows.Forms.Timer timDrop;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel5;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel6;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnExec;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel7;
        private System.Windows.Forms.Button btnTimeDownE;
        private System.Windows.Forms.Button btnTimeUpE;
        private System.Windows.Forms.Button btnTimeDownB;
        private System.Windows.Forms.Button btnTimeUpB;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lTime;
        private System.Windows.Forms.Button btnTimeDown;
        private System.Windows.Forms.Button btnTimeUp;
        public System.Windows.Forms.MaskedTextBox txtTimeE;
        public System.Windows.Forms.MaskedTextBox txtTimeB;
        public System.Windows.Forms.MaskedTextBox txtTime;
        public ComponentFactory.Krypton.Toolkit.KryptonComboBox cbDateType;
        public System.Windows.Forms.DateTimePicker dtpDateB;
        public System.Windows.Forms.DateTimePicker dtpDateE;
    }
}
