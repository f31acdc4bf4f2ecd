namespace ARM
{
    partial class MassOperationsF
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MassOperationsF));
            this.wpan = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.split1 = new ComponentFactory.Krypton.Toolkit.KryptonSplitContainer();
            this.Tree = new TreeControl();
            this.hgrFinder = new ComponentFactory.Krypton.Toolkit.KryptonHeaderGroup();
            this.btnShowFinder = new ComponentFactory.Krypton.Toolkit.ButtonSpecHeaderGroup();
            this.kryptonPanel17 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.kryptonPanel18 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.btnFind = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.kryptonPanel19 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.txtFinder = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.hgrResource = new ComponentFactory.Krypton.Toolkit.KryptonHeaderGroup();
            this.btnShowResource = new ComponentFactory.Krypton.Toolkit.ButtonSpecHeaderGroup();
            this.kryptonPanel21 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.cbbResource = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.kryptonPanel11 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.btnFinder = new ComponentFactory.Krypton.Toolkit.KryptonCheckButton();
            this.btnResource = new ComponentFactory.Krypton.Toolkit.KryptonCheckButton();
            this.spDev = new ComponentFactory.Krypton.Toolkit.KryptonSplitContainer();
            this.tasksPan = new ComponentFactory.Krypton.Toolkit.KryptonSplitContainer();
            this.gbTasks = new System.Windows.Forms.GroupBox();
            this.grTasks = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.fIdTask = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.fNameTask = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.fType = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.fTaskState = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.fCreateDate = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.fuser = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.fdtConfirm = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.fuadmin = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.fdtDone = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.fData = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.fProc = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.fInfo = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.userid = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.taskMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mnCreateTaskByPart = new System.Windows.Forms.ToolStripMenuItem();
            this.gbTaskOnDCU = new System.Windows.Forms.GroupBox();
            this.grTaskOnDCU = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.fdcuIdTask = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.fdcuIdDCU = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.fdcuidOnDCU = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.fdcuDCUInfo = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.fdcuSerial = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.fdcudcuvers = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.fdcuState = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.fdcuProc = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.fdcuError = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.fdcuData = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.fdcustatus = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cpDCU = new System.Windows.Forms.ToolStrip();
            this.panFilter = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.btDelMonthB_Param = new PelleLia.DateChangeButton();
            this.dtBeg = new ComponentFactory.Krypton.Toolkit.KryptonDateTimePicker();
            this.btDelDayB_Param = new PelleLia.DateChangeButton();
            this.btAddDayB_Param = new PelleLia.DateChangeButton();
            this.btAddMonthB_Param = new PelleLia.DateChangeButton();
            this.dtEnd = new ComponentFactory.Krypton.Toolkit.KryptonDateTimePicker();
            this.btDelMonthE_Param = new PelleLia.DateChangeButton();
            this.btDelDayE_Param = new PelleLia.DateChangeButton();
            this.btAddMonthE_Param = new PelleLia.DateChangeButton();
            this.btAddDayE_Param = new PelleLia.DateChangeButton();
            this.ldEnd = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.ldBeg = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonPanel1 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.cpPort = new System.Windows.Forms.ToolStrip();
            this.btNewTask = new System.Windows.Forms.ToolStripButton();
            this.btEditTask = new System.Windows.Forms.ToolStripButton();
            this.toolSep1 = new System.Windows.Forms.ToolStripSeparator();
            this.btDelTask = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btConfirm = new System.Windows.Forms.ToolStripButton();
            this.btCheckIfFail = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.btExcel = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btRefresh = new System.Windows.Forms.ToolStripButton();
            this.gbMeters = new System.Windows.Forms.GroupBox();
            this.grMeters = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.fTaskid1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.fidDCU = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.fidF = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.fEicCode = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.fDCUInfo = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.fSerial = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.fdcuvers = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.fPoint = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.fPath = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.fMetState = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.fRelay = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.fError = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.fData1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.fState2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.idOnDCU = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cpMeters = new System.Windows.Forms.ToolStrip();
            this.btAddMeter = new System.Windows.Forms.ToolStripButton();
            this.btDelMeter = new System.Windows.Forms.ToolStripButton();
            this.taskTimer = new System.Windows.Forms.Timer(this.components);
            this.refreshTimer = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.wpan)).BeginInit();
            this.wpan.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.split1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.split1.Panel1)).BeginInit();
            this.split1.Panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.split1.Panel2)).BeginInit();
            this.split1.Panel2.SuspendLayout();
            this.split1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.hgrFinder)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.hgrFinder.Panel)).BeginInit();
            this.hgrFinder.Panel.SuspendLayout();
            this.hgrFinder.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel17)).BeginInit();
            this.kryptonPanel17.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel18)).BeginInit();
            this.kryptonPanel18.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel19)).BeginInit();
            this.kryptonPanel19.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.hgrResource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.hgrResource.Panel)).BeginInit();
            this.hgrResource.Panel.SuspendLayout();
            this.hgrResource.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel21)).BeginInit();
            this.kryptonPanel21.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbbResource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel11)).BeginInit();
            this.kryptonPanel11.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.spDev)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spDev.Panel1)).BeginInit();
            this.spDev.Panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.spDev.Panel2)).BeginInit();
            this.spDev.Panel2.SuspendLayout();
            this.spDev.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tasksPan)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tasksPan.Panel1)).BeginInit();
            this.tasksPan.Panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tasksPan.Panel2)).BeginInit();
            this.tasksPan.Panel2.SuspendLayout();
            this.tasksPan.SuspendLayout();
            this.gbTasks.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grTasks)).BeginInit();
            this.taskMenu.SuspendLayout();
            this.gbTaskOnDCU.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grTaskOnDCU)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.panFilter)).BeginInit();
            this.panFilter.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel1)).BeginInit();
            this.kryptonPanel1.SuspendLayout();
            this.cpPort.SuspendLayout();
            this.gbMeters.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grMeters)).BeginInit();
            this.cpMeters.SuspendLayout();
            this.SuspendLayout();
            // 
            // wpan
            // 
            this.wpan.Controls.Add(this.split1);
            this.wpan.Dock = System.Windows.Forms.DockStyle.Fill;
            this.wpan.Location = new System.Drawing.Point(0, 0);
            this.wpan.Name = "wpan";
            this.wpan.Size = new System.Drawing.Size(1285, 663);
            this.wpan.TabIndex = 0;
            // 
            // split1
            // 
            this.split1.Cursor = System.Windows.Forms.Cursors.Default;
            this.split1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.split1.Location = new System.Drawing.Point(0, 0);
            this.split1.Name = "split1";
            // 
            // split1.Panel1
            // 
            this.split1.Panel1.Controls.Add(this.Tree);
            this.split1.Panel1.Controls.Add(this.hgrFinder);
            this.split1.Panel1.Controls.Add(this.hgrResource);
            this.split1.Panel1.Controls.Add(this.kryptonPanel11);
            // 
            // split1.Panel2
            // 
            this.split1.Panel2.Controls.Add(this.spDev);
            this.split1.Size = new System.Drawing.Size(1285, 663);
            this.split1.SplitterDistance = 25;
            this.split1.TabIndex = 0;
            // 
            // Tree
            // 
            this.Tree.AllowNodeDragDrop = false;
            this.Tree.BackColor = System.Drawing.Color.Transparent;
            this.Tree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Tree.FilterNodes = null;
            this.Tree.Location = new System.Drawing.Point(0, 136);
            this.Tree.Name = "Tree";
            this.Tree.NodeHintText = "";
            this.Tree.OnFilterMode = false;
            this.Tree.SelectedNode = null;
            this.Tree.SelectType = TreeControl.eSelectType.None;
            this.Tree.ShowFilter = true;
            this.Tree.Size = new System.Drawing.Size(25, 527);
            this.Tree.sortBtn = null;
            this.Tree.TabIndex = 1;
            this.Tree.TreeDM = null;
            this.Tree.Type = TreeControl.eTreeType.ARMTree;
            this.Tree.UseMultiSelect = false;
            this.Tree.AfterSelect += new System.EventHandler(this.Tree_AfterSelect);
            // 
            // hgrFinder
            // 
            this.hgrFinder.ButtonSpecs.AddRange(new ComponentFactory.Krypton.Toolkit.ButtonSpecHeaderGroup[] {
            this.btnShowFinder});
            this.hgrFinder.Dock = System.Windows.Forms.DockStyle.Top;
            this.hgrFinder.HeaderVisibleSecondary = false;
            this.hgrFinder.Location = new System.Drawing.Point(0, 81);
            this.hgrFinder.Name = "hgrFinder";
            // 
            // hgrFinder.Panel
            // 
            this.hgrFinder.Panel.Controls.Add(this.kryptonPanel17);
            this.hgrFinder.Size = new System.Drawing.Size(25, 55);
            this.hgrFinder.StateNormal.HeaderPrimary.Content.ShortText.Font = new System.Drawing.Font("Times New Roman", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.hgrFinder.TabIndex = 17;
            this.hgrFinder.ValuesPrimary.Heading = "Пошук";
            this.hgrFinder.ValuesPrimary.Image = global::ARM.Properties.Resources.Find;
            this.hgrFinder.Visible = false;
            // 
            // btnShowFinder
            // 
            this.btnShowFinder.Type = ComponentFactory.Krypton.Toolkit.PaletteButtonSpecStyle.ArrowUp;
            this.btnShowFinder.UniqueName = "5DA101E852084AD95DA101E852084AD9";
            // 
            // kryptonPanel17
            // 
            this.kryptonPanel17.Controls.Add(this.kryptonPanel18);
            this.kryptonPanel17.Dock = System.Windows.Forms.DockStyle.Fill;
            this.kryptonPanel17.Location = new System.Drawing.Point(0, 0);
            this.kryptonPanel17.Name = "kryptonPanel17";
            this.kryptonPanel17.Size = new System.Drawing.Size(23, 31);
            this.kryptonPanel17.TabIndex = 0;
            // 
            // kryptonPanel18
            // 
            this.kryptonPanel18.Controls.Add(this.btnFind);
            this.kryptonPanel18.Controls.Add(this.kryptonPanel19);
            this.kryptonPanel18.Dock = System.Windows.Forms.DockStyle.Fill;
            this.kryptonPanel18.Location = new System.Drawing.Point(0, 0);
            this.kryptonPanel18.Name = "kryptonPanel18";
            this.kryptonPanel18.Padding = new System.Windows.Forms.Padding(5);
            this.kryptonPanel18.Size = new System.Drawing.Size(23, 31);
            this.kryptonPanel18.TabIndex = 32;
            // 
            // btnFind
            // 
            this.btnFind.Location = new System.Drawing.Point(3, 3);
            this.btnFind.Name = "btnFind";
            this.btnFind.Size = new System.Drawing.Size(59, 25);
            this.btnFind.TabIndex = 33;
            this.btnFind.Values.Text = "Шукати";
            this.btnFind.Click += new System.EventHandler(this.btnFind_Click);
            // 
            // kryptonPanel19
            // 
            this.kryptonPanel19.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.kryptonPanel19.Controls.Add(this.txtFinder);
            this.kryptonPanel19.Location = new System.Drawing.Point(63, 4);
            this.kryptonPanel19.Name = "kryptonPanel19";
            this.kryptonPanel19.Padding = new System.Windows.Forms.Padding(1);
            this.kryptonPanel19.Size = new System.Drawing.Size(0, 24);
            this.kryptonPanel19.TabIndex = 33;
            // 
            // txtFinder
            // 
            this.txtFinder.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtFinder.Location = new System.Drawing.Point(1, 1);
            this.txtFinder.Name = "txtFinder";
            this.txtFinder.Size = new System.Drawing.Size(0, 23);
            this.txtFinder.TabIndex = 0;
            // 
            // hgrResource
            // 
            this.hgrResource.ButtonSpecs.AddRange(new ComponentFactory.Krypton.Toolkit.ButtonSpecHeaderGroup[] {
            this.btnShowResource});
            this.hgrResource.Dock = System.Windows.Forms.DockStyle.Top;
            this.hgrResource.HeaderVisibleSecondary = false;
            this.hgrResource.Location = new System.Drawing.Point(0, 29);
            this.hgrResource.Name = "hgrResource";
            // 
            // hgrResource.Panel
            // 
            this.hgrResource.Panel.Controls.Add(this.kryptonPanel21);
            this.hgrResource.Size = new System.Drawing.Size(25, 52);
            this.hgrResource.StateNormal.HeaderPrimary.Content.ShortText.Font = new System.Drawing.Font("Times New Roman", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.hgrResource.TabIndex = 16;
            this.hgrResource.ValuesPrimary.Heading = "Вид ресурсу";
            this.hgrResource.ValuesPrimary.Image = global::ARM.Properties.Resources.Resource;
            this.hgrResource.Visible = false;
            // 
            // btnShowResource
            // 
            this.btnShowResource.Type = ComponentFactory.Krypton.Toolkit.PaletteButtonSpecStyle.ArrowUp;
            this.btnShowResource.UniqueName = "5DA101E852084AD95DA101E852084AD9";
            // 
            // kryptonPanel21
            // 
            this.kryptonPanel21.Controls.Add(this.cbbResource);
            this.kryptonPanel21.Dock = System.Windows.Forms.DockStyle.Fill;
            this.kryptonPanel21.Location = new System.Drawing.Point(0, 0);
            this.kryptonPanel21.Name = "kryptonPanel21";
            this.kryptonPanel21.Padding = new System.Windows.Forms.Padding(5, 3, 5, 3);
            this.kryptonPanel21.Size = new System.Drawing.Size(23, 28);
            this.kryptonPanel21.TabIndex = 0;
            // 
            // cbbResource
            // 
            this.cbbResource.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cbbResource.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbbResource.DropDownWidth = 73;
            this.cbbResource.Location = new System.Drawing.Point(5, 3);
            this.cbbResource.Name = "cbbResource";
            this.cbbResource.Size = new System.Drawing.Size(13, 21);
            this.cbbResource.TabIndex = 37;
            this.cbbResource.SelectedIndexChanged += new System.EventHandler(this.cbbResource_SelectedIndexChanged);
            // 
            // kryptonPanel11
            // 
            this.kryptonPanel11.Controls.Add(this.btnFinder);
            this.kryptonPanel11.Controls.Add(this.btnResource);
            this.kryptonPanel11.Dock = System.Windows.Forms.DockStyle.Top;
            this.kryptonPanel11.Location = new System.Drawing.Point(0, 0);
            this.kryptonPanel11.Name = "kryptonPanel11";
            this.kryptonPanel11.Padding = new System.Windows.Forms.Padding(5, 3, 5, 3);
            this.kryptonPanel11.Size = new System.Drawing.Size(25, 29);
            this.kryptonPanel11.TabIndex = 15;
            // 
            // btnFinder
            // 
            this.btnFinder.Location = new System.Drawing.Point(41, 2);
            this.btnFinder.Name = "btnFinder";
            this.btnFinder.Size = new System.Drawing.Size(28, 25);
            this.btnFinder.TabIndex = 1;
            this.btnFinder.Values.Image = global::ARM.Properties.Resources.Find;
            this.btnFinder.Values.Text = "";
            this.btnFinder.Click += new System.EventHandler(this.btnFinder_Click);
            // 
            // btnResource
            // 
            this.btnResource.Location = new System.Drawing.Point(7, 2);
            this.btnResource.Name = "btnResource";
            this.btnResource.Size = new System.Drawing.Size(28, 25);
            this.btnResource.TabIndex = 0;
            this.btnResource.Values.Image = global::ARM.Properties.Resources.Resource;
            this.btnResource.Values.Text = "";
            this.btnResource.Click += new System.EventHandler(this.btnResource_Click);
            // 
            // spDev
            // 
            this.spDev.Cursor = System.Windows.Forms.Cursors.Default;
            this.spDev.Dock = System.Windows.Forms.DockStyle.Fill;
            this.spDev.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.spDev.Location = new System.Drawing.Point(0, 0);
            this.spDev.Name = "spDev";
            this.spDev.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // spDev.Panel1
            // 
            this.spDev.Panel1.Controls.Add(this.tasksPan);
            this.spDev.Panel1.Controls.Add(this.panFilter);
            this.spDev.Panel1.Controls.Add(this.kryptonPanel1);
            this.spDev.Panel1MinSize = 20;
            // 
            // spDev.Panel2
            // 
            this.spDev.Panel2.Controls.Add(this.gbMeters);
            this.spDev.Panel2MinSize = 20;
            this.spDev.SeparatorStyle = ComponentFactory.Krypton.Toolkit.SeparatorStyle.HighProfile;
            this.spDev.Size = new System.Drawing.Size(1255, 663);
            this.spDev.SplitterDistance = 378;
            this.spDev.TabIndex = 13;
            // 
            // tasksPan
            // 
            this.tasksPan.Cursor = System.Windows.Forms.Cursors.Default;
            this.tasksPan.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tasksPan.Location = new System.Drawing.Point(0, 80);
            this.tasksPan.Name = "tasksPan";
            this.tasksPan.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // tasksPan.Panel1
            // 
            this.tasksPan.Panel1.Controls.Add(this.gbTasks);
            // 
            // tasksPan.Panel2
            // 
            this.tasksPan.Panel2.Controls.Add(this.gbTaskOnDCU);
            this.tasksPan.SeparatorStyle = ComponentFactory.Krypton.Toolkit.SeparatorStyle.HighProfile;
            this.tasksPan.Size = new System.Drawing.Size(1255, 298);
            this.tasksPan.SplitterDistance = 121;
            this.tasksPan.TabIndex = 86;
            // 
            // gbTasks
            // 
            this.gbTasks.BackColor = System.Drawing.Color.Transparent;
            this.gbTasks.Controls.Add(this.grTasks);
            this.gbTasks.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbTasks.ForeColor = System.Drawing.Color.Navy;
            this.gbTasks.Location = new System.Drawing.Point(0, 0);
            this.gbTasks.Name = "gbTasks";
            this.gbTasks.Size = new System.Drawing.Size(1255, 121);
            this.gbTasks.TabIndex = 10;
            this.gbTasks.TabStop = false;
            this.gbTasks.Text = "Завдання";
            // 
            // grTasks
            // 
            this.grTasks.AllowUserToAddRows = false;
            this.grTasks.AllowUserToDeleteRows = false;
            this.grTasks.AllowUserToOrderColumns = true;
            this.grTasks.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.fIdTask,
            this.fNameTask,
            this.fType,
            this.fTaskState,
            this.fCreateDate,
            this.fuser,
            this.fdtConfirm,
            this.fuadmin,
            this.fdtDone,
            this.fData,
            this.fProc,
            this.fInfo,
            this.userid});
            this.grTasks.ContextMenuStrip = this.taskMenu;
            this.grTasks.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grTasks.Location = new System.Drawing.Point(3, 16);
            this.grTasks.Name = "grTasks";
            this.grTasks.ReadOnly = true;
            this.grTasks.RowHeadersWidth = 20;
            this.grTasks.Size = new System.Drawing.Size(1249, 102);
            this.grTasks.TabIndex = 9;
            this.grTasks.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.grTasks_CellClick);
            this.grTasks.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.grTasks_CellFormatting);
            this.grTasks.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.grTasks_DataError);
            this.grTasks.RowEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.grTasks_RowEnter);
            // 
            // fIdTask
            // 
            this.fIdTask.DataPropertyName = "idTask";
            this.fIdTask.HeaderText = "ID";
            this.fIdTask.Name = "fIdTask";
            this.fIdTask.ReadOnly = true;
            this.fIdTask.Width = 50;
            // 
            // fNameTask
            // 
            this.fNameTask.DataPropertyName = "name";
            this.fNameTask.HeaderText = "Назва";
            this.fNameTask.Name = "fNameTask";
            this.fNameTask.ReadOnly = true;
            this.fNameTask.Width = 180;
            // 
            // fType
            // 
            this.fType.DataPropertyName = "type";
            this.fType.HeaderText = "Тип";
            this.fType.Name = "fType";
            this.fType.ReadOnly = true;
            this.fType.Width = 150;
            // 
            // fTaskState
            // 
            this.fTaskState.DataPropertyName = "state";
            this.fTaskState.HeaderText = "Стан";
            this.fTaskState.Name = "fTaskState";
            this.fTaskState.ReadOnly = true;
            this.fTaskState.Width = 80;
            // 
            // fCreateDate
            // 
            this.fCreateDate.DataPropertyName = "dtCreate";
            this.fCreateDate.HeaderText = "Дата створення";
            this.fCreateDate.Name = "fCreateDate";
            this.fCreateDate.ReadOnly = true;
            this.fCreateDate.Width = 110;
            // 
            // fuser
            // 
            this.fuser.DataPropertyName = "username";
            this.fuser.HeaderText = "Користувач";
            this.fuser.Name = "fuser";
            this.fuser.ReadOnly = true;
            this.fuser.Width = 80;
            // 
            // fdtConfirm
            // 
            this.fdtConfirm.DataPropertyName = "dtConfirm";
            this.fdtConfirm.HeaderText = "Дата підтвердження";
            this.fdtConfirm.Name = "fdtConfirm";
            this.fdtConfirm.ReadOnly = true;
            this.fdtConfirm.Width = 130;
            // 
            // fuadmin
            // 
            this.fuadmin.DataPropertyName = "admname";
            this.fuadmin.HeaderText = "Адмін";
            this.fuadmin.Name = "fuadmin";
            this.fuadmin.ReadOnly = true;
            this.fuadmin.Width = 80;
            // 
            // fdtDone
            // 
            this.fdtDone.DataPropertyName = "dtDone";
            this.fdtDone.HeaderText = "Дата виконання";
            this.fdtDone.Name = "fdtDone";
            this.fdtDone.ReadOnly = true;
            this.fdtDone.Width = 110;
            // 
            // fData
            // 
            this.fData.DataPropertyName = "data";
            this.fData.HeaderText = "Data";
            this.fData.Name = "fData";
            this.fData.ReadOnly = true;
            this.fData.Visible = false;
            this.fData.Width = 150;
            // 
            // fProc
            // 
            this.fProc.DataPropertyName = "proc_done";
            this.fProc.HeaderText = "Виконано (%)";
            this.fProc.Name = "fProc";
            this.fProc.ReadOnly = true;
            this.fProc.Width = 90;
            // 
            // fInfo
            // 
            this.fInfo.DataPropertyName = "info";
            this.fInfo.HeaderText = "Дод.інформація";
            this.fInfo.Name = "fInfo";
            this.fInfo.ReadOnly = true;
            this.fInfo.Width = 150;
            // 
            // userid
            // 
            this.userid.DataPropertyName = "userid";
            this.userid.HeaderText = "userid";
            this.userid.Name = "userid";
            this.userid.ReadOnly = true;
            this.userid.Visible = false;
            // 
            // taskMenu
            // 
            this.taskMenu.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.taskMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnCreateTaskByPart});
            this.taskMenu.Name = "taskMenu";
            this.taskMenu.Size = new System.Drawing.Size(139, 26);
            this.taskMenu.Opening += new System.ComponentModel.CancelEventHandler(this.taskMenu_Opening);
            // 
            // mnCreateTaskByPart
            // 
            this.mnCreateTaskByPart.Enabled = false;
            this.mnCreateTaskByPart.Image = global::ARM.Properties.Resources.colorLegend;
            this.mnCreateTaskByPart.Name = "mnCreateTaskByPart";
            this.mnCreateTaskByPart.Size = new System.Drawing.Size(138, 22);
            this.mnCreateTaskByPart.Text = "CreateNew2";
            this.mnCreateTaskByPart.Click += new System.EventHandler(this.mnCreateTaskByPart_Click);
            // 
            // gbTaskOnDCU
            // 
            this.gbTaskOnDCU.BackColor = System.Drawing.Color.Transparent;
            this.gbTaskOnDCU.Controls.Add(this.grTaskOnDCU);
            this.gbTaskOnDCU.Controls.Add(this.cpDCU);
            this.gbTaskOnDCU.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbTaskOnDCU.ForeColor = System.Drawing.Color.Navy;
            this.gbTaskOnDCU.Location = new System.Drawing.Point(0, 0);
            this.gbTaskOnDCU.Name = "gbTaskOnDCU";
            this.gbTaskOnDCU.Size = new System.Drawing.Size(1255, 172);
            this.gbTaskOnDCU.TabIndex = 12;
            this.gbTaskOnDCU.TabStop = false;
            this.gbTaskOnDCU.Text = "Завдання на DCU";
            // 
            // grTaskOnDCU
            // 
            this.grTaskOnDCU.AllowUserToAddRows = false;
            this.grTaskOnDCU.AllowUserToDeleteRows = false;
            this.grTaskOnDCU.AllowUserToOrderColumns = true;
            this.grTaskOnDCU.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.fdcuIdTask,
            this.fdcuIdDCU,
            this.fdcuidOnDCU,
            this.fdcuDCUInfo,
            this.fdcuSerial,
            this.fdcudcuvers,
            this.fdcuState,
            this.fdcuProc,
            this.fdcuError,
            this.fdcuData,
            this.fdcustatus});
            this.grTaskOnDCU.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grTaskOnDCU.Location = new System.Drawing.Point(3, 41);
            this.grTaskOnDCU.Name = "grTaskOnDCU";
            this.grTaskOnDCU.ReadOnly = true;
            this.grTaskOnDCU.RowHeadersWidth = 20;
            this.grTaskOnDCU.Size = new System.Drawing.Size(1249, 128);
            this.grTaskOnDCU.TabIndex = 9;
            this.grTaskOnDCU.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.grTaskOnDCU_CellFormatting);
            this.grTaskOnDCU.CellMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.grTaskOnDCU_CellMouseClick);
            this.grTaskOnDCU.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.grTaskOnDCU_DataError);
            // 
            // fdcuIdTask
            // 
            this.fdcuIdTask.DataPropertyName = "idTask";
            this.fdcuIdTask.HeaderText = "id";
            this.fdcuIdTask.Name = "fdcuIdTask";
            this.fdcuIdTask.ReadOnly = true;
            this.fdcuIdTask.Visible = false;
            // 
            // fdcuIdDCU
            // 
            this.fdcuIdDCU.DataPropertyName = "idDCU";
            this.fdcuIdDCU.HeaderText = "idDCU";
            this.fdcuIdDCU.Name = "fdcuIdDCU";
            this.fdcuIdDCU.ReadOnly = true;
            this.fdcuIdDCU.Visible = false;
            // 
            // fdcuidOnDCU
            // 
            this.fdcuidOnDCU.DataPropertyName = "idondcu";
            this.fdcuidOnDCU.HeaderText = "idOnDCU";
            this.fdcuidOnDCU.Name = "fdcuidOnDCU";
            this.fdcuidOnDCU.ReadOnly = true;
            this.fdcuidOnDCU.Width = 80;
            // 
            // fdcuDCUInfo
            // 
            this.fdcuDCUInfo.DataPropertyName = "DCUInfo";
            this.fdcuDCUInfo.HeaderText = "DCU";
            this.fdcuDCUInfo.Name = "fdcuDCUInfo";
            this.fdcuDCUInfo.ReadOnly = true;
            this.fdcuDCUInfo.Width = 170;
            // 
            // fdcuSerial
            // 
            this.fdcuSerial.DataPropertyName = "serial";
            this.fdcuSerial.HeaderText = "Serial";
            this.fdcuSerial.Name = "fdcuSerial";
            this.fdcuSerial.ReadOnly = true;
            this.fdcuSerial.Width = 75;
            // 
            // fdcudcuvers
            // 
            this.fdcudcuvers.DataPropertyName = "dcuvers";
            this.fdcudcuvers.HeaderText = "Версія";
            this.fdcudcuvers.Name = "fdcudcuvers";
            this.fdcudcuvers.ReadOnly = true;
            this.fdcudcuvers.Width = 50;
            // 
            // fdcuState
            // 
            this.fdcuState.HeaderText = "Стан";
            this.fdcuState.Name = "fdcuState";
            this.fdcuState.ReadOnly = true;
            this.fdcuState.Width = 90;
            // 
            // fdcuProc
            // 
            this.fdcuProc.DataPropertyName = "procdone";
            this.fdcuProc.HeaderText = "Proc";
            this.fdcuProc.Name = "fdcuProc";
            this.fdcuProc.ReadOnly = true;
            // 
            // fdcuError
            // 
            this.fdcuError.DataPropertyName = "error";
            this.fdcuError.HeaderText = "Помилка";
            this.fdcuError.Name = "fdcuError";
            this.fdcuError.ReadOnly = true;
            this.fdcuError.Width = 600;
            // 
            // fdcuData
            // 
            this.fdcuData.DataPropertyName = "data";
            this.fdcuData.HeaderText = "Data";
            this.fdcuData.Name = "fdcuData";
            this.fdcuData.ReadOnly = true;
            this.fdcuData.Visible = false;
            this.fdcuData.Width = 150;
            // 
            // fdcustatus
            // 
            this.fdcustatus.DataPropertyName = "state";
            this.fdcustatus.HeaderText = "state";
            this.fdcustatus.Name = "fdcustatus";
            this.fdcustatus.ReadOnly = true;
            this.fdcustatus.Visible = false;
            // 
            // cpDCU
            // 
            this.cpDCU.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.cpDCU.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.cpDCU.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.cpDCU.Location = new System.Drawing.Point(3, 16);
            this.cpDCU.Name = "cpDCU";
            this.cpDCU.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.cpDCU.Size = new System.Drawing.Size(1249, 25);
            this.cpDCU.TabIndex = 10;
            // 
            // panFilter
            // 
            this.panFilter.Controls.Add(this.btDelMonthB_Param);
            this.panFilter.Controls.Add(this.btDelDayB_Param);
            this.panFilter.Controls.Add(this.btAddDayB_Param);
            this.panFilter.Controls.Add(this.btAddMonthB_Param);
            this.panFilter.Controls.Add(this.dtEnd);
            this.panFilter.Controls.Add(this.btDelMonthE_Param);
            this.panFilter.Controls.Add(this.dtBeg);
            this.panFilter.Controls.Add(this.btDelDayE_Param);
            this.panFilter.Controls.Add(this.btAddMonthE_Param);
            this.panFilter.Controls.Add(this.btAddDayE_Param);
            this.panFilter.Controls.Add(this.ldEnd);
            this.panFilter.Controls.Add(this.ldBeg);
            this.panFilter.Dock = System.Windows.Forms.DockStyle.Top;
            this.panFilter.Location = new System.Drawing.Point(0, 32);
            this.panFilter.Name = "panFilter";
            this.panFilter.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.HeaderDockActive;
            this.panFilter.Size = new System.Drawing.Size(1255, 48);
            this.panFilter.TabIndex = 85;
            this.panFilter.Tag = "2";
            // 
            // btDelMonthB_Param
            // 
            this.btDelMonthB_Param.DateControl = this.dtBeg;
            this.btDelMonthB_Param.DateOperation = PelleLia.DateOper.DelMonths;
            this.btDelMonthB_Param.Font = new System.Drawing.Font("Microsoft Sans Serif", 6F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.btDelMonthB_Param.Location = new System.Drawing.Point(61, 27);
            this.btDelMonthB_Param.Margin = new System.Windows.Forms.Padding(0);
            this.btDelMonthB_Param.Name = "btDelMonthB_Param";
            this.btDelMonthB_Param.Size = new System.Drawing.Size(25, 17);
            this.btDelMonthB_Param.StateCommon.Content.Padding = new System.Windows.Forms.Padding(-1, -1, -1, -3);
            this.btDelMonthB_Param.StateCommon.Content.ShortText.Font = new System.Drawing.Font("Microsoft Sans Serif", 6F);
            this.btDelMonthB_Param.TabIndex = 50;
            this.btDelMonthB_Param.Values.Text = "-M";
            // 
            // dtBeg
            // 
            this.dtBeg.CalendarTodayDate = new System.DateTime(0L);
            this.dtBeg.CalendarTodayText = "Сегодня:";
            this.dtBeg.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtBeg.Location = new System.Drawing.Point(61, 5);
            this.dtBeg.Name = "dtBeg";
            this.dtBeg.Size = new System.Drawing.Size(103, 21);
            this.dtBeg.TabIndex = 58;
            // 
            // btDelDayB_Param
            // 
            this.btDelDayB_Param.DateControl = this.dtBeg;
            this.btDelDayB_Param.DateOperation = PelleLia.DateOper.DelDay;
            this.btDelDayB_Param.Font = new System.Drawing.Font("Microsoft Sans Serif", 6F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.btDelDayB_Param.Location = new System.Drawing.Point(87, 27);
            this.btDelDayB_Param.Margin = new System.Windows.Forms.Padding(0);
            this.btDelDayB_Param.Name = "btDelDayB_Param";
            this.btDelDayB_Param.Size = new System.Drawing.Size(25, 17);
            this.btDelDayB_Param.StateCommon.Content.Padding = new System.Windows.Forms.Padding(-1, -1, -1, -3);
            this.btDelDayB_Param.StateCommon.Content.ShortText.Font = new System.Drawing.Font("Microsoft Sans Serif", 6F);
            this.btDelDayB_Param.TabIndex = 51;
            this.btDelDayB_Param.Values.Text = "-1";
            // 
            // btAddDayB_Param
            // 
            this.btAddDayB_Param.DateControl = this.dtBeg;
            this.btAddDayB_Param.Font = new System.Drawing.Font("Microsoft Sans Serif", 6F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.btAddDayB_Param.Location = new System.Drawing.Point(113, 27);
            this.btAddDayB_Param.Margin = new System.Windows.Forms.Padding(0);
            this.btAddDayB_Param.Name = "btAddDayB_Param";
            this.btAddDayB_Param.Size = new System.Drawing.Size(25, 17);
            this.btAddDayB_Param.StateCommon.Content.Padding = new System.Windows.Forms.Padding(-1, -1, -1, -3);
            this.btAddDayB_Param.StateCommon.Content.ShortText.Font = new System.Drawing.Font("Microsoft Sans Serif", 6F);
            this.btAddDayB_Param.TabIndex = 52;
            this.btAddDayB_Param.Values.Text = "+1";
            // 
            // btAddMonthB_Param
            // 
            this.btAddMonthB_Param.DateControl = this.dtBeg;
            this.btAddMonthB_Param.DateOperation = PelleLia.DateOper.AddMonth;
            this.btAddMonthB_Param.Font = new System.Drawing.Font("Microsoft Sans Serif", 6F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.btAddMonthB_Param.Location = new System.Drawing.Point(140, 27);
            this.btAddMonthB_Param.Margin = new System.Windows.Forms.Padding(0);
            this.btAddMonthB_Param.Name = "btAddMonthB_Param";
            this.btAddMonthB_Param.Size = new System.Drawing.Size(25, 17);
            this.btAddMonthB_Param.StateCommon.Content.Padding = new System.Windows.Forms.Padding(-1, -1, -1, -3);
            this.btAddMonthB_Param.StateCommon.Content.ShortText.Font = new System.Drawing.Font("Microsoft Sans Serif", 6F);
            this.btAddMonthB_Param.TabIndex = 53;
            this.btAddMonthB_Param.Values.Text = "+M";
            // 
            // dtEnd
            // 
            this.dtEnd.CalendarTodayDate = new System.DateTime(0L);
            this.dtEnd.CalendarTodayText = "Сегодня:";
            this.dtEnd.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtEnd.Location = new System.Drawing.Point(199, 5);
            this.dtEnd.Name = "dtEnd";
            this.dtEnd.Size = new System.Drawing.Size(103, 21);
            this.dtEnd.TabIndex = 59;
            // 
            // btDelMonthE_Param
            // 
            this.btDelMonthE_Param.DateControl = this.dtEnd;
            this.btDelMonthE_Param.DateOperation = PelleLia.DateOper.DelMonths;
            this.btDelMonthE_Param.Font = new System.Drawing.Font("Microsoft Sans Serif", 6F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.btDelMonthE_Param.Location = new System.Drawing.Point(199, 27);
            this.btDelMonthE_Param.Margin = new System.Windows.Forms.Padding(0);
            this.btDelMonthE_Param.Name = "btDelMonthE_Param";
            this.btDelMonthE_Param.Size = new System.Drawing.Size(25, 17);
            this.btDelMonthE_Param.StateCommon.Content.Padding = new System.Windows.Forms.Padding(-1, -1, -1, -3);
            this.btDelMonthE_Param.StateCommon.Content.ShortText.Font = new System.Drawing.Font("Microsoft Sans Serif", 6F);
            this.btDelMonthE_Param.TabIndex = 54;
            this.btDelMonthE_Param.Values.Text = "-M";
            // 
            // btDelDayE_Param
            // 
            this.btDelDayE_Param.DateControl = this.dtEnd;
            this.btDelDayE_Param.DateOperation = PelleLia.DateOper.DelDay;
            this.btDelDayE_Param.Font = new System.Drawing.Font("Microsoft Sans Serif", 6F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.btDelDayE_Param.Location = new System.Drawing.Point(225, 27);
            this.btDelDayE_Param.Margin = new System.Windows.Forms.Padding(0);
            this.btDelDayE_Param.Name = "btDelDayE_Param";
            this.btDelDayE_Param.Size = new System.Drawing.Size(25, 17);
            this.btDelDayE_Param.StateCommon.Content.Padding = new System.Windows.Forms.Padding(-1, -1, -1, -3);
            this.btDelDayE_Param.StateCommon.Content.ShortText.Font = new System.Drawing.Font("Microsoft Sans Serif", 6F);
            this.btDelDayE_Param.TabIndex = 55;
            this.btDelDayE_Param.Values.Text = "-1";
            // 
            // btAddMonthE_Param
            // 
            this.btAddMonthE_Param.DateControl = this.dtEnd;
            this.btAddMonthE_Param.DateOperation = PelleLia.DateOper.AddMonth;
            this.btAddMonthE_Param.Font = new System.Drawing.Font("Microsoft Sans Serif", 6F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.btAddMonthE_Param.Location = new System.Drawing.Point(278, 27);
            this.btAddMonthE_Param.Margin = new System.Windows.Forms.Padding(0);
            this.btAddMonthE_Param.Name = "btAddMonthE_Param";
            this.btAddMonthE_Param.Size = new System.Drawing.Size(25, 17);
            this.btAddMonthE_Param.StateCommon.Content.Padding = new System.Windows.Forms.Padding(-1, -1, -1, -3);
            this.btAddMonthE_Param.StateCommon.Content.ShortText.Font = new System.Drawing.Font("Microsoft Sans Serif", 6F);
            this.btAddMonthE_Param.TabIndex = 57;
            this.btAddMonthE_Param.Values.Text = "+M";
            // 
            // btAddDayE_Param
            // 
            this.btAddDayE_Param.DateControl = this.dtEnd;
            this.btAddDayE_Param.Font = new System.Drawing.Font("Microsoft Sans Serif", 6F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.btAddDayE_Param.Location = new System.Drawing.Point(251, 27);
            this.btAddDayE_Param.Margin = new System.Windows.Forms.Padding(0);
            this.btAddDayE_Param.Name = "btAddDayE_Param";
            this.btAddDayE_Param.Size = new System.Drawing.Size(25, 17);
            this.btAddDayE_Param.StateCommon.Content.Padding = new System.Windows.Forms.Padding(-1, -1, -1, -3);
            this.btAddDayE_Param.StateCommon.Content.ShortText.Font = new System.Drawing.Font("Microsoft Sans Serif", 6F);
            this.btAddDayE_Param.TabIndex = 56;
            this.btAddDayE_Param.Values.Text = "+1";
            // 
            // ldEnd
            // 
            this.ldEnd.AutoSize = false;
            this.ldEnd.Location = new System.Drawing.Point(169, 2);
            this.ldEnd.Name = "ldEnd";
            this.ldEnd.Size = new System.Drawing.Size(29, 43);
            this.ldEnd.TabIndex = 7;
            this.ldEnd.Values.Text = "по";
            // 
            // ldBeg
            // 
            this.ldBeg.AutoSize = false;
            this.ldBeg.Location = new System.Drawing.Point(1, 2);
            this.ldBeg.Name = "ldBeg";
            this.ldBeg.Size = new System.Drawing.Size(59, 43);
            this.ldBeg.TabIndex = 8;
            this.ldBeg.Values.Text = "Дата з";
            // 
            // kryptonPanel1
            // 
            this.kryptonPanel1.Controls.Add(this.cpPort);
            this.kryptonPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.kryptonPanel1.Location = new System.Drawing.Point(0, 0);
            this.kryptonPanel1.Name = "kryptonPanel1";
            this.kryptonPanel1.Size = new System.Drawing.Size(1255, 32);
            this.kryptonPanel1.TabIndex = 11;
            // 
            // cpPort
            // 
            this.cpPort.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.cpPort.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.cpPort.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.cpPort.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btNewTask,
            this.btEditTask,
            this.toolSep1,
            this.btDelTask,
            this.toolStripSeparator1,
            this.btConfirm,
            this.btCheckIfFail,
            this.toolStripSeparator3,
            this.btExcel,
            this.toolStripSeparator2,
            this.btRefresh});
            this.cpPort.Location = new System.Drawing.Point(0, 0);
            this.cpPort.Name = "cpPort";
            this.cpPort.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.cpPort.Size = new System.Drawing.Size(1255, 31);
            this.cpPort.TabIndex = 7;
            // 
            // btNewTask
            // 
            this.btNewTask.Enabled = false;
            this.btNewTask.Image = global::ARM.Properties.Resources.colorLegend;
            this.btNewTask.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btNewTask.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btNewTask.Name = "btNewTask";
            this.btNewTask.Size = new System.Drawing.Size(139, 28);
            this.btNewTask.Text = "Створити завдання";
            this.btNewTask.Click += new System.EventHandler(this.btNewTask_Click);
            // 
            // btEditTask
            // 
            this.btEditTask.Enabled = false;
            this.btEditTask.Image = ((System.Drawing.Image)(resources.GetObject("btEditTask.Image")));
            this.btEditTask.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btEditTask.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btEditTask.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btEditTask.Name = "btEditTask";
            this.btEditTask.Size = new System.Drawing.Size(87, 28);
            this.btEditTask.Text = "Редагувати";
            this.btEditTask.Click += new System.EventHandler(this.btEditTask_Click);
            // 
            // toolSep1
            // 
            this.toolSep1.AutoSize = false;
            this.toolSep1.Name = "toolSep1";
            this.toolSep1.Size = new System.Drawing.Size(20, 31);
            // 
            // btDelTask
            // 
            this.btDelTask.Enabled = false;
            this.btDelTask.Image = ((System.Drawing.Image)(resources.GetObject("btDelTask.Image")));
            this.btDelTask.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btDelTask.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btDelTask.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btDelTask.Name = "btDelTask";
            this.btDelTask.Size = new System.Drawing.Size(87, 28);
            this.btDelTask.Text = "Видалити";
            this.btDelTask.Click += new System.EventHandler(this.btDelTask_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.AutoSize = false;
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(20, 31);
            // 
            // btConfirm
            // 
            this.btConfirm.Enabled = false;
            this.btConfirm.Image = global::ARM.Properties.Resources.ok24;
            this.btConfirm.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btConfirm.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btConfirm.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btConfirm.Name = "btConfirm";
            this.btConfirm.Size = new System.Drawing.Size(170, 28);
            this.btConfirm.Text = "Підтвердити та виконати";
            this.btConfirm.Click += new System.EventHandler(this.btConfirm_Click);
            // 
            // btCheckIfFail
            // 
            this.btCheckIfFail.CheckOnClick = true;
            this.btCheckIfFail.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btCheckIfFail.Image = ((System.Drawing.Image)(resources.GetObject("btCheckIfFail.Image")));
            this.btCheckIfFail.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btCheckIfFail.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btCheckIfFail.Margin = new System.Windows.Forms.Padding(5, 1, 0, 2);
            this.btCheckIfFail.Name = "btCheckIfFail";
            this.btCheckIfFail.Size = new System.Drawing.Size(23, 28);
            this.btCheckIfFail.Visible = false;
            this.btCheckIfFail.Click += new System.EventHandler(this.btCheckIfFail_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.AutoSize = false;
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(20, 31);
            // 
            // btExcel
            // 
            this.btExcel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btExcel.Enabled = false;
            this.btExcel.Image = ((System.Drawing.Image)(resources.GetObject("btExcel.Image")));
            this.btExcel.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.btExcel.Name = "btExcel";
            this.btExcel.Size = new System.Drawing.Size(28, 28);
            this.btExcel.Text = "Excel";
            this.btExcel.Click += new System.EventHandler(this.btExcel_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.AutoSize = false;
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(20, 31);
            // 
            // btRefresh
            // 
            this.btRefresh.Image = ((System.Drawing.Image)(resources.GetObject("btRefresh.Image")));
            this.btRefresh.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btRefresh.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btRefresh.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btRefresh.Name = "btRefresh";
            this.btRefresh.Size = new System.Drawing.Size(83, 28);
            this.btRefresh.Text = "Оновити";
            this.btRefresh.Click += new System.EventHandler(this.btRefresh_Click);
            // 
            // gbMeters
            // 
            this.gbMeters.BackColor = System.Drawing.Color.Transparent;
            this.gbMeters.Controls.Add(this.grMeters);
            this.gbMeters.Controls.Add(this.cpMeters);
            this.gbMeters.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbMeters.ForeColor = System.Drawing.Color.Navy;
            this.gbMeters.Location = new System.Drawing.Point(0, 0);
            this.gbMeters.Name = "gbMeters";
            this.gbMeters.Size = new System.Drawing.Size(1255, 280);
            this.gbMeters.TabIndex = 11;
            this.gbMeters.TabStop = false;
            this.gbMeters.Text = "Точки обліку";
            // 
            // grMeters
            // 
            this.grMeters.AllowUserToAddRows = false;
            this.grMeters.AllowUserToDeleteRows = false;
            this.grMeters.AllowUserToOrderColumns = true;
            this.grMeters.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.fTaskid1,
            this.fidDCU,
            this.fidF,
            this.fEicCode,
            this.fDCUInfo,
            this.fSerial,
            this.fdcuvers,
            this.fPoint,
            this.fPath,
            this.fMetState,
            this.fRelay,
            this.fError,
            this.fData1,
            this.fState2,
            this.idOnDCU});
            this.grMeters.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grMeters.Location = new System.Drawing.Point(3, 41);
            this.grMeters.Name = "grMeters";
            this.grMeters.ReadOnly = true;
            this.grMeters.RowHeadersWidth = 20;
            this.grMeters.Size = new System.Drawing.Size(1249, 236);
            this.grMeters.TabIndex = 9;
            this.grMeters.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.grMeters_CellFormatting);
            this.grMeters.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.grMeters_DataError);
            this.grMeters.RowEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.grMeters_RowEnter);
            // 
            // fTaskid1
            // 
            this.fTaskid1.DataPropertyName = "idTask";
            this.fTaskid1.HeaderText = "id";
            this.fTaskid1.Name = "fTaskid1";
            this.fTaskid1.ReadOnly = true;
            this.fTaskid1.Visible = false;
            // 
            // fidDCU
            // 
            this.fidDCU.DataPropertyName = "idDCU";
            this.fidDCU.HeaderText = "idDCU";
            this.fidDCU.Name = "fidDCU";
            this.fidDCU.ReadOnly = true;
            this.fidDCU.Visible = false;
            // 
            // fidF
            // 
            this.fidF.DataPropertyName = "idF";
            this.fidF.HeaderText = "idF";
            this.fidF.Name = "fidF";
            this.fidF.ReadOnly = true;
            this.fidF.Visible = false;
            // 
            // fEicCode
            // 
            this.fEicCode.DataPropertyName = "eicCode";
            this.fEicCode.HeaderText = "EIC";
            this.fEicCode.Name = "fEicCode";
            this.fEicCode.ReadOnly = true;
            // 
            // fDCUInfo
            // 
            this.fDCUInfo.DataPropertyName = "DCUInfo";
            this.fDCUInfo.HeaderText = "DCU";
            this.fDCUInfo.Name = "fDCUInfo";
            this.fDCUInfo.ReadOnly = true;
            // 
            // fSerial
            // 
            this.fSerial.DataPropertyName = "serial";
            this.fSerial.HeaderText = "Serial";
            this.fSerial.Name = "fSerial";
            this.fSerial.ReadOnly = true;
            this.fSerial.Width = 75;
            // 
            // fdcuvers
            // 
            this.fdcuvers.DataPropertyName = "dcuvers";
            this.fdcuvers.HeaderText = "Версія";
            this.fdcuvers.Name = "fdcuvers";
            this.fdcuvers.ReadOnly = true;
            this.fdcuvers.Width = 50;
            // 
            // fPoint
            // 
            this.fPoint.DataPropertyName = "namefider";
            this.fPoint.HeaderText = "Точка обліку";
            this.fPoint.Name = "fPoint";
            this.fPoint.ReadOnly = true;
            this.fPoint.Width = 150;
            // 
            // fPath
            // 
            this.fPath.DataPropertyName = "path";
            this.fPath.HeaderText = "Розташування";
            this.fPath.Name = "fPath";
            this.fPath.ReadOnly = true;
            this.fPath.Width = 200;
            // 
            // fMetState
            // 
            this.fMetState.HeaderText = "Стан";
            this.fMetState.Name = "fMetState";
            this.fMetState.ReadOnly = true;
            this.fMetState.Width = 90;
            // 
            // fRelay
            // 
            this.fRelay.DataPropertyName = "relaystate";
            this.fRelay.HeaderText = "Ліміт/Стан реле";
            this.fRelay.Name = "fRelay";
            this.fRelay.ReadOnly = true;
            this.fRelay.Width = 150;
            // 
            // fError
            // 
            this.fError.DataPropertyName = "error";
            this.fError.HeaderText = "Помилка";
            this.fError.Name = "fError";
            this.fError.ReadOnly = true;
            this.fError.Width = 300;
            // 
            // fData1
            // 
            this.fData1.DataPropertyName = "data";
            this.fData1.HeaderText = "Data";
            this.fData1.Name = "fData1";
            this.fData1.ReadOnly = true;
            this.fData1.Visible = false;
            this.fData1.Width = 150;
            // 
            // fState2
            // 
            this.fState2.DataPropertyName = "status";
            this.fState2.HeaderText = "state";
            this.fState2.Name = "fState2";
            this.fState2.ReadOnly = true;
            this.fState2.Visible = false;
            // 
            // idOnDCU
            // 
            this.idOnDCU.DataPropertyName = "idondcu";
            this.idOnDCU.HeaderText = "idOnDCU";
            this.idOnDCU.Name = "idOnDCU";
            this.idOnDCU.ReadOnly = true;
            this.idOnDCU.Visible = false;
            // 
            // cpMeters
            // 
            this.cpMeters.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.cpMeters.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.cpMeters.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.cpMeters.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btAddMeter,
            this.btDelMeter});
            this.cpMeters.Location = new System.Drawing.Point(3, 16);
            this.cpMeters.Name = "cpMeters";
            this.cpMeters.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.cpMeters.Size = new System.Drawing.Size(1249, 25);
            this.cpMeters.TabIndex = 10;
            // 
            // btAddMeter
            // 
            this.btAddMeter.Enabled = false;
            this.btAddMeter.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btAddMeter.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btAddMeter.Name = "btAddMeter";
            this.btAddMeter.Size = new System.Drawing.Size(122, 28);
            this.btAddMeter.Text = "Додати лічильник/и";
            this.btAddMeter.Visible = false;
            this.btAddMeter.Click += new System.EventHandler(this.btAddMeter_Click);
            // 
            // btDelMeter
            // 
            this.btDelMeter.Enabled = false;
            this.btDelMeter.Image = ((System.Drawing.Image)(resources.GetObject("btDelMeter.Image")));
            this.btDelMeter.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btDelMeter.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btDelMeter.Name = "btDelMeter";
            this.btDelMeter.Size = new System.Drawing.Size(161, 28);
            this.btDelMeter.Text = "Відв\'язати лічильник/и";
            this.btDelMeter.Visible = false;
            this.btDelMeter.Click += new System.EventHandler(this.btDelMeter_Click);
            // 
            // taskTimer
            // 
            this.taskTimer.Interval = 1000;
            this.taskTimer.Tick += new System.EventHandler(this.taskTimer_Tick);
            // 
            // refreshTimer
            // 
            this.refreshTimer.Interval = 200;
            this.refreshTimer.Tick += new System.EventHandler(this.refreshTimer_Tick);
            // 
            // MassOperationsF
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1285, 663);
            this.Controls.Add(this.wpan);
            this.Name = "MassOperationsF";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "MassOperatiosF";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MassOperationsF_FormClosing);
            this.Load += new System.EventHandler(this.MassOperationsF_Load);
            ((System.ComponentModel.ISupportInitialize)(this.wpan)).EndInit();
            this.wpan.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.split1.Panel1)).EndInit();
            this.split1.Panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.split1.Panel2)).EndInit();
            this.split1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.split1)).EndInit();
            this.split1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.hgrFinder.Panel)).EndInit();
            this.hgrFinder.Panel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.hgrFinder)).EndInit();
            this.hgrFinder.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel17)).EndInit();
            this.kryptonPanel17.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel18)).EndInit();
            this.kryptonPanel18.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel19)).EndInit();
            this.kryptonPanel19.ResumeLayout(false);
            this.kryptonPanel19.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.hgrResource.Panel)).EndInit();
            this.hgrResource.Panel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.hgrResource)).EndInit();
            this.hgrResource.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel21)).EndInit();
            this.kryptonPanel21.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.cbbResource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel11)).EndInit();
            this.kryptonPanel11.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.spDev.Panel1)).EndInit();
            this.spDev.Panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.spDev.Panel2)).EndInit();
            this.spDev.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.spDev)).EndInit();
            this.spDev.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.tasksPan.Panel1)).EndInit();
            this.tasksPan.Panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.tasksPan.Panel2)).EndInit();
            this.tasksPan.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.tasksPan)).EndInit();
            this.tasksPan.ResumeLayout(false);
            this.gbTasks.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.grTasks)).EndInit();
            this.taskMenu.ResumeLayout(false);
            this.gbTaskOnDCU.ResumeLayout(false);
            this.gbTaskOnDCU.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grTaskOnDCU)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.panFilter)).EndInit();
            this.panFilter.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel1)).EndInit();
            this.kryptonPanel1.ResumeLayout(false);
            this.kryptonPanel1.PerformLayout();
            this.cpPort.ResumeLayout(false);
            this.cpPort.PerformLayout();
            this.gbMeters.ResumeLayout(false);
            this.gbMeters.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grMeters)).EndInit();
            this.cpMeters.ResumeLayout(false);
            this.cpMeters.PerformLayout();
            this.ResumeLayout(false);

        }

        private ComponentFactory.Krypton.Toolkit.KryptonPanel wpan;
        private ComponentFactory.Krypton.Toolkit.KryptonSplitContainer split1;
        private TreeControl Tree;
        private System.Windows.Forms.GroupBox gbTasks;
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridView grTasks;
        private ComponentFactory.Krypton.Toolkit.KryptonHeaderGroup hgrFinder;
        private ComponentFactory.Krypton.Toolkit.ButtonSpecHeaderGroup btnShowFinder;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel17;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel18;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnFind;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel19;
        public ComponentFactory.Krypton.Toolkit.KryptonTextBox txtFinder;
        private ComponentFactory.Krypton.Toolkit.KryptonHeaderGroup hgrResource;
        private ComponentFactory.Krypton.Toolkit.ButtonSpecHeaderGroup btnShowResource;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel21;
        public ComponentFactory.Krypton.Toolkit.KryptonComboBox cbbResource;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel11;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckButton btnFinder;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckButton btnResource;
        public ComponentFactory.Krypton.Toolkit.KryptonSplitContainer spDev;
        private System.Windows.Forms.GroupBox gbMeters;
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridView grMeters;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel1;
        public System.Windows.Forms.ToolStrip cpPort;
        public System.Windows.Forms.ToolStripButton btNewTask;
        public System.Windows.Forms.ToolStripButton btEditTask;
        public System.Windows.Forms.ToolStripButton btDelTask;
        private System.Windows.Forms.ToolStripSeparator toolSep1;
        public System.Windows.Forms.ToolStrip cpMeters;
        public System.Windows.Forms.ToolStripButton btAddMeter;
        public System.Windows.Forms.ToolStripButton btDelMeter;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        public System.Windows.Forms.ToolStripButton btConfirm;
        private System.Windows.Forms.Timer taskTimer;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        public System.Windows.Forms.ToolStripButton btRefresh;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel panFilter;
        private PelleLia.DateChangeButton btDelMonthB_Param;
        private ComponentFactory.Krypton.Toolkit.KryptonDateTimePicker dtBeg;
        private PelleLia.DateChangeButton btDelDayB_Param;
        private PelleLia.DateChangeButton btAddDayB_Param;
        private PelleLia.DateChangeButton btAddMonthB_Param;
        private ComponentFactory.Krypton.Toolkit.KryptonDateTimePicker dtEnd;
        private PelleLia.DateChangeButton btDelMonthE_Param;
        private PelleLia.DateChangeButton btDelDayE_Param;
        private PelleLia.DateChangeButton btAddMonthE_Param;
        private PelleLia.DateChangeButton btAddDayE_Param;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel ldEnd;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel ldBeg;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton btExcel;
        private System.Windows.Forms.ContextMenuStrip taskMenu;
        private System.Windows.Forms.ToolStripMenuItem mnCreateTaskByPart;
        private System.Windows.Forms.Timer refreshTimer;
        private System.Windows.Forms.DataGridViewTextBoxColumn fTaskid1;
        private System.Windows.Forms.DataGridViewTextBoxColumn fidDCU;
        private System.Windows.Forms.DataGridViewTextBoxColumn fidF;
        private System.Windows.Forms.DataGridViewTextBoxColumn fEicCode;
        private System.Windows.Forms.DataGridViewTextBoxColumn fDCUInfo;
        private System.Windows.Forms.DataGridViewTextBoxColumn fSerial;
        private System.Windows.Forms.DataGridViewTextBoxColumn fdcuvers;
        private System.Windows.Forms.DataGridViewTextBoxColumn fPoint;
        private System.Windows.Forms.DataGridViewTextBoxColumn fPath;
        private System.Windows.Forms.DataGridViewTextBoxColumn fMetState;
        private System.Windows.Forms.DataGridViewTextBoxColumn fRelay;
        private System.Windows.Forms.DataGridViewTextBoxColumn fError;
        private System.Windows.Forms.DataGridViewTextBoxColumn fData1;
        private System.Windows.Forms.DataGridViewTextBoxColumn fState2;
        private System.Windows.Forms.DataGridViewTextBoxColumn idOnDCU;
        private System.Windows.Forms.ToolStripButton btCheckIfFail;
        private ComponentFactory.Krypton.Toolkit.KryptonSplitContainer tasksPan;
        private System.Windows.Forms.GroupBox gbTaskOnDCU;
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridView grTaskOnDCU;
        public System.Windows.Forms.ToolStrip cpDCU;
        private System.Windows.Forms.DataGridViewTextBoxColumn fIdTask;
        private System.Windows.Forms.DataGridViewTextBoxColumn fNameTask;
        private System.Windows.Forms.DataGridViewTextBoxColumn fType;
        private System.Windows.Forms.DataGridViewTextBoxColumn fTaskState;
        private System.Windows.Forms.DataGridViewTextBoxColumn fCreateDate;
        private System.Windows.Forms.DataGridViewTextBoxColumn fuser;
        private System.Windows.Forms.DataGridViewTextBoxColumn fdtConfirm;
        private System.Windows.Forms.DataGridViewTextBoxColumn fuadmin;
        private System.Windows.Forms.DataGridViewTextBoxColumn fdtDone;
        private System.Windows.Forms.DataGridViewTextBoxColumn fData;
        private System.Windows.Forms.DataGridViewTextBoxColumn fProc;
        private System.Windows.Forms.DataGridViewTextBoxColumn fInfo;
        private System.Windows.Forms.DataGridViewTextBoxColumn userid;
        private System.Windows.Forms.DataGridViewTextBoxColumn fdcuIdTask;
        private System.Windows.Forms.DataGridViewTextBoxColumn fdcuIdDCU;
        private System.Windows.Forms.DataGridViewTextBoxColumn fdcuidOnDCU;
        private System.Windows.Forms.DataGridViewTextBoxColumn fdcuDCUInfo;
        private System.Windows.Forms.DataGridViewTextBoxColumn fdcuSerial;
        private System.Windows.Forms.DataGridViewTextBoxColumn fdcudcuvers;
        private System.Windows.Forms.DataGridViewTextBoxColumn fdcuState;
        private System.Windows.Forms.DataGridViewTextBoxColumn fdcuProc;
        private System.Windows.Forms.DataGridViewTextBoxColumn fdcuError;
        private System.Windows.Forms.DataGridViewTextBoxColumn fdcuData;
        private System.Windows.Forms.DataGridViewTextBoxColumn fdcustatus;
    }
}
