namespace ARM
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;

    partial class DataAnalysis2
    {
        /// <summary>
        /// Обязательная переменная конструктора.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Код, автоматически созданный конструктором форм Windows

        /// <summary>
        /// Требуемый метод для поддержки конструктора — не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DataAnalysis2));
            this.GrdGr = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.kryptonPanel1 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.cbListS = new ARM.DataSourcesListControl();
            this.textKol3 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.textKol2 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.textKol4 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.textKol5 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.textKol6 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.textKol = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.btRemoteReq = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btBack = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.chbCurrent = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.chbOnlyActive = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.btnConf = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btnStat = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btLegendMain = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btLegend = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.cbFltEvent = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.btToExcel = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.EdDtEnd = new ComponentFactory.Krypton.Toolkit.KryptonDateTimePicker();
            this.EdDtStart = new ComponentFactory.Krypton.Toolkit.KryptonDateTimePicker();
            this.lTo = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.lFrom = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.BtRefresh = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.stsGr = new System.Windows.Forms.StatusStrip();
            this.lbCountGr = new System.Windows.Forms.ToolStripStatusLabel();
            this.pbGr = new System.Windows.Forms.ToolStripProgressBar();
            this.sc = new ComponentFactory.Krypton.Toolkit.KryptonSplitContainer();
            this.TCTree = new ComponentFactory.Krypton.Navigator.KryptonNavigator();
            this.tabTreeFider = new ComponentFactory.Krypton.Navigator.KryptonPage();
            this.TreeFiders = new ARM.TreeControl();
            this.nodeTypeSelect = new ARM.Common.NodeTypeSelect();
            this.hgrFiders = new ComponentFactory.Krypton.Toolkit.KryptonHeaderGroup();
            this.trfFiders = new ARM.Common.TreeFinder();
            this.sortBtnFiders = new ARM.Common.SortButton();
            this.tabTreePort = new ComponentFactory.Krypton.Navigator.KryptonPage();
            this.TreePorts = new ARM.TreeControl();
            this.hgrPorts = new ComponentFactory.Krypton.Toolkit.KryptonHeaderGroup();
            this.trfPorts = new ARM.Common.TreeFinder();
            this.sortButtonPorts = new ARM.Common.SortButton();
            this.TC = new ComponentFactory.Krypton.Navigator.KryptonNavigator();
            this.tabGr = new ComponentFactory.Krypton.Navigator.KryptonPage();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.tabGr30 = new ComponentFactory.Krypton.Navigator.KryptonPage();
            this.GrdGr30 = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.pmnGr30Cell = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.pmnGr30ShowSostav = new System.Windows.Forms.ToolStripMenuItem();
            this.pmnGr30ShowAllSostav = new System.Windows.Forms.ToolStripMenuItem();
            this.pmnGr30ShowData = new System.Windows.Forms.ToolStripMenuItem();
            this.pmnGr30ShowLog = new System.Windows.Forms.ToolStripMenuItem();
            this.pmnGr30EditRequestPoint = new System.Windows.Forms.ToolStripMenuItem();
            this.pmnGr30EditMeter = new System.Windows.Forms.ToolStripMenuItem();
            this.stsGr30 = new System.Windows.Forms.StatusStrip();
            this.lbCountGr30 = new System.Windows.Forms.ToolStripStatusLabel();
            this.pbGr30 = new System.Windows.Forms.ToolStripProgressBar();
            this.tabAutoread = new ComponentFactory.Krypton.Navigator.KryptonPage();
            this.GrdAutoread = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.pmnAutoreadCell = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.pmnAutoreadShowLog = new System.Windows.Forms.ToolStripMenuItem();
            this.pmnAutoreadEdit = new System.Windows.Forms.ToolStripMenuItem();
            this.stsAutoread = new System.Windows.Forms.StatusStrip();
            this.lbCountAutoread = new System.Windows.Forms.ToolStripStatusLabel();
            this.pbAutoread = new System.Windows.Forms.ToolStripProgressBar();
            this.tabEvent = new ComponentFactory.Krypton.Navigator.KryptonPage();
            this.scEvent = new ComponentFactory.Krypton.Toolkit.KryptonSplitContainer();
            this.GrdEvent = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.GrdDetail = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.colDt = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colObjPath = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colPoint = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colDescr = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colGostCode = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.kryptonPanel6 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.cbScript = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.cbDelDuplicates = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.cbFilter = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.lFilter = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.cbCritical = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.lbDevice = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.stsEvent = new System.Windows.Forms.StatusStrip();
            this.lbCountEvent = new System.Windows.Forms.ToolStripStatusLabel();
            this.pbEvent = new System.Windows.Forms.ToolStripProgressBar();
            this.tabLastAutoread = new ComponentFactory.Krypton.Navigator.KryptonPage();
            this.GrdLastAutoread = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.stsAutoreadLast = new System.Windows.Forms.StatusStrip();
            this.lbCountAutoreadLast = new System.Windows.Forms.ToolStripStatusLabel();
            this.pbAutoreadLast = new System.Windows.Forms.ToolStripProgressBar();
            this.kryptonContextMenuItems1 = new ComponentFactory.Krypton.Toolkit.KryptonContextMenuItems();
            this.mnAccPoint = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.pmnEditAccPoint = new System.Windows.Forms.ToolStripMenuItem();
            this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn4 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn5 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.GrdGr)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel1)).BeginInit();
            this.kryptonPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbFltEvent)).BeginInit();
            this.stsGr.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.sc)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.sc.Panel1)).BeginInit();
            this.sc.Panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.sc.Panel2)).BeginInit();
            this.sc.Panel2.SuspendLayout();
            this.sc.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.TCTree)).BeginInit();
            this.TCTree.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tabTreeFider)).BeginInit();
            this.tabTreeFider.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.hgrFiders)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.hgrFiders.Panel)).BeginInit();
            this.hgrFiders.Panel.SuspendLayout();
            this.hgrFiders.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tabTreePort)).BeginInit();
            this.tabTreePort.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.hgrPorts)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.hgrPorts.Panel)).BeginInit();
            this.hgrPorts.Panel.SuspendLayout();
            this.hgrPorts.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.TC)).BeginInit();
            this.TC.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tabGr)).BeginInit();
            this.tabGr.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tabGr30)).BeginInit();
            this.tabGr30.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.GrdGr30)).BeginInit();
            this.pmnGr30Cell.SuspendLayout();
            this.stsGr30.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tabAutoread)).BeginInit();
            this.tabAutoread.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.GrdAutoread)).BeginInit();
            this.pmnAutoreadCell.SuspendLayout();
            this.stsAutoread.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tabEvent)).BeginInit();
            this.tabEvent.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.scEvent)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.scEvent.Panel1)).BeginInit();
            this.scEvent.Panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.scEvent.Panel2)).BeginInit();
            this.scEvent.Panel2.SuspendLayout();
            this.scEvent.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.GrdEvent)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.GrdDetail)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel6)).BeginInit();
            this.kryptonPanel6.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbFilter)).BeginInit();
            this.stsEvent.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tabLastAutoread)).BeginInit();
            this.tabLastAutoread.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.GrdLastAutoread)).BeginInit();
            this.stsAutoreadLast.SuspendLayout();
            this.mnAccPoint.SuspendLayout();
            this.SuspendLayout();
            // 
            // GrdGr
            // 
            this.GrdGr.AllowUserToAddRows = false;
            this.GrdGr.AllowUserToDeleteRows = false;

            this.GrdGr.ColumnHeadersHeight = 29;
            this.GrdGr.Dock = System.Windows.Forms.DockStyle.Fill;
            this.GrdGr.Location = new System.Drawing.Point(0, 0);
            this.GrdGr.Name = "GrdGr";
            this.GrdGr.ReadOnly = true;
            this.GrdGr.RowHeadersWidth = 10;
            this.GrdGr.RowTemplate.Height = 20;
            this.GrdGr.Size = new System.Drawing.Size(864, 401);
            this.GrdGr.TabIndex = 3;
            // 
            // kryptonPanel1
            // 
            this.kryptonPanel1.Controls.Add(this.cbListS);
            this.kryptonPanel1.Controls.Add(this.textKol3);
            this.kryptonPanel1.Controls.Add(this.textKol2);
            this.kryptonPanel1.Controls.Add(this.textKol4);
            this.kryptonPanel1.Controls.Add(this.textKol5);
            this.kryptonPanel1.Controls.Add(this.textKol6);
            this.kryptonPanel1.Controls.Add(this.textKol);
            this.kryptonPanel1.Controls.Add(this.btRemoteReq);
            this.kryptonPanel1.Controls.Add(this.btBack);
            this.kryptonPanel1.Controls.Add(this.chbCurrent);
            this.kryptonPanel1.Controls.Add(this.chbOnlyActive);
            this.kryptonPanel1.Controls.Add(this.btnConf);
            this.kryptonPanel1.Controls.Add(this.btnStat);
            this.kryptonPanel1.Controls.Add(this.btLegendMain);
            this.kryptonPanel1.Controls.Add(this.btLegend);
            this.kryptonPanel1.Controls.Add(this.cbFltEvent);
            this.kryptonPanel1.Controls.Add(this.btToExcel);
            this.kryptonPanel1.Controls.Add(this.EdDtEnd);
            this.kryptonPanel1.Controls.Add(this.EdDtStart);
            this.kryptonPanel1.Controls.Add(this.lTo);
            this.kryptonPanel1.Controls.Add(this.lFrom);
            this.kryptonPanel1.Controls.Add(this.BtRefresh);
            this.kryptonPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.kryptonPanel1.Location = new System.Drawing.Point(0, 0);
            this.kryptonPanel1.Name = "kryptonPanel1";
            this.kryptonPanel1.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
            this.kryptonPanel1.Size = new System.Drawing.Size(866, 73);
            this.kryptonPanel1.TabIndex = 2;
            // 
            // cbListS
            // 
            this.cbListS.DataSourcesList = ((System.Collections.Generic.List<int>)(resources.GetObject("cbListS.DataSourcesList")));
            this.cbListS.DataSourcesListArr = new int[] {
        0};
            this.cbListS.DataSourcesListStr = "0";
            this.cbListS.Location = new System.Drawing.Point(485, 49);
            this.cbListS.Name = "cbListS";
            this.cbListS.Size = new System.Drawing.Size(152, 21);
            this.cbListS.TabIndex = 75;

            // 
            // textKol3
            // 
            this.textKol3.Location = new System.Drawing.Point(485, 30);
            this.textKol3.Name = "textKol3";
            this.textKol3.Size = new System.Drawing.Size(55, 20);
            this.textKol3.TabIndex = 74;
            this.textKol3.TabStop = false;
            this.textKol3.Values.Text = "textKol3";
            // 
            // textKol2
            // 
            this.textKol2.Location = new System.Drawing.Point(485, 14);
            this.textKol2.Name = "textKol2";
            this.textKol2.Size = new System.Drawing.Size(55, 20);
            this.textKol2.TabIndex = 73;
            this.textKol2.TabStop = false;
            this.textKol2.Values.Text = "textKol2";
            // 
            // textKol4
            // 
            this.textKol4.Location = new System.Drawing.Point(685, -2);
            this.textKol4.Name = "textKol4";
            this.textKol4.Size = new System.Drawing.Size(55, 20);
            this.textKol4.TabIndex = 73;
            this.textKol4.TabStop = false;
            this.textKol4.Values.Text = "textKol4";
            // 
            // textKol5
            // 
            this.textKol5.Location = new System.Drawing.Point(685, 14);
            this.textKol5.Name = "textKol5";
            this.textKol5.Size = new System.Drawing.Size(55, 20);
            this.textKol5.TabIndex = 73;
            this.textKol5.TabStop = false;
            this.textKol5.Values.Text = "textKol5";
            // 
            // textKol6
            // 
            this.textKol6.Location = new System.Drawing.Point(685, 30);
            this.textKol6.Name = "textKol6";
            this.textKol6.Size = new System.Drawing.Size(55, 20);
            this.textKol6.TabIndex = 73;
            this.textKol6.TabStop = false;
            this.textKol6.Values.Text = "textKol6";
            // 
            // textKol
            // 
            this.textKol.Location = new System.Drawing.Point(485, -2);
            this.textKol.Name = "textKol";
            this.textKol.Size = new System.Drawing.Size(48, 20);
            this.textKol.TabIndex = 72;
            this.textKol.TabStop = false;
            this.textKol.Values.Text = "textKol";
            // 
            // btRemoteReq
            // 
            this.btRemoteReq.Cursor = System.Windows.Forms.Cursors.Default;
            this.btRemoteReq.Location = new System.Drawing.Point(317, 3);
            this.btRemoteReq.Name = "btRemoteReq";
            this.btRemoteReq.Size = new System.Drawing.Size(40, 40);
            this.btRemoteReq.TabIndex = 71;
            this.btRemoteReq.Values.Image = global::ARM.Properties.Resources.remote;
            this.btRemoteReq.Values.Text = "";
            this.btRemoteReq.Visible = false;
            this.btRemoteReq.Click += new System.EventHandler(this.btRemoteReq_Click);
            // 
            // btBack
            // 
            this.btBack.Location = new System.Drawing.Point(274, 3);
            this.btBack.Name = "btBack";
            this.btBack.Size = new System.Drawing.Size(40, 40);
            this.btBack.TabIndex = 70;
            this.btBack.Values.Image = global::ARM.Properties.Resources.Undo24;
            this.btBack.Values.Text = "";
            this.btBack.Visible = false;
            this.btBack.Click += new System.EventHandler(this.btBack_Click);
            // 
            // chbCurrent
            // 
            this.chbCurrent.Location = new System.Drawing.Point(362, 26);
            this.chbCurrent.Name = "chbCurrent";
            this.chbCurrent.Size = new System.Drawing.Size(125, 20);
            this.chbCurrent.TabIndex = 69;
            this.chbCurrent.Values.Text = "С учетом текущих";
            this.chbCurrent.CheckedChanged += new System.EventHandler(this.chbOnlyActive_CheckedChanged);
            // 
            // chbOnlyActive
            // 
            this.chbOnlyActive.Location = new System.Drawing.Point(362, 3);
            this.chbOnlyActive.Name = "chbOnlyActive";
            this.chbOnlyActive.Size = new System.Drawing.Size(120, 20);
            this.chbOnlyActive.TabIndex = 69;
            this.chbOnlyActive.Values.Text = "Только активные";
            this.chbOnlyActive.CheckedChanged += new System.EventHandler(this.chbOnlyActive_CheckedChanged);
            // 
            // btnConf
            // 
            this.btnConf.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnConf.Location = new System.Drawing.Point(786, 5);
            this.btnConf.Name = "btnConf";
            this.btnConf.Size = new System.Drawing.Size(40, 40);
            this.btnConf.TabIndex = 68;
            this.btnConf.Values.Image = ((System.Drawing.Image)(resources.GetObject("btnConf.Values.Image")));
            this.btnConf.Values.Text = "";
            this.btnConf.Click += new System.EventHandler(this.btnConf_Click);
            // 
            // btnStat
            // 
            this.btnStat.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnStat.Location = new System.Drawing.Point(744, 5);
            this.btnStat.Name = "btnStat";
            this.btnStat.Size = new System.Drawing.Size(40, 40);
            this.btnStat.TabIndex = 68;
            this.btnStat.Values.Image = global::ARM.Properties.Resources.FiderSummary;
            this.btnStat.Values.Text = "";
            this.btnStat.Click += new System.EventHandler(this.btnStat_Click);
            // 
            // btLegendMain
            // 
            this.btLegendMain.Location = new System.Drawing.Point(188, 3);
            this.btLegendMain.Name = "btLegendMain";
            this.btLegendMain.Size = new System.Drawing.Size(40, 40);
            this.btLegendMain.TabIndex = 7;
            this.btLegendMain.Values.Image = ((System.Drawing.Image)(resources.GetObject("btLegendMain.Values.Image")));
            this.btLegendMain.Values.Text = "";
            this.btLegendMain.Click += new System.EventHandler(this.btnLegendMain_Click);
            // 
            // btLegend
            // 
            this.btLegend.Location = new System.Drawing.Point(231, 3);
            this.btLegend.Name = "btLegend";
            this.btLegend.Size = new System.Drawing.Size(40, 40);
            this.btLegend.TabIndex = 6;
            this.btLegend.Values.Image = ((System.Drawing.Image)(resources.GetObject("btLegend.Values.Image")));
            this.btLegend.Values.Text = "";
            this.btLegend.Click += new System.EventHandler(this.btLegend_Click);
            // 
            // cbFltEvent
            // 
            this.cbFltEvent.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbFltEvent.DropDownWidth = 73;
            this.cbFltEvent.Items.AddRange(new object[] {
            "Все точки",
            "Критические события",
            "Все события"});
            this.cbFltEvent.Location = new System.Drawing.Point(487, 6);
            this.cbFltEvent.Name = "cbFltEvent";
            this.cbFltEvent.Size = new System.Drawing.Size(150, 21);
            this.cbFltEvent.TabIndex = 40;
            this.cbFltEvent.SelectedIndexChanged += new System.EventHandler(this.cbFlt_SelectedIndexChanged);
            // 
            // btToExcel
            // 
            this.btToExcel.Location = new System.Drawing.Point(145, 3);
            this.btToExcel.Name = "btToExcel";
            this.btToExcel.Size = new System.Drawing.Size(40, 40);
            this.btToExcel.TabIndex = 28;
            this.btToExcel.Values.Image = ((System.Drawing.Image)(resources.GetObject("btToExcel.Values.Image")));
            this.btToExcel.Values.Text = "";
            this.btToExcel.Click += new System.EventHandler(this.btToExcel_Click);
            // 
            // EdDtEnd
            // 
            this.EdDtEnd.CalendarTodayDate = new System.DateTime(2010, 1, 11, 0, 0, 0, 0);
            this.EdDtEnd.CalendarTodayText = "Сегодня:";
            this.EdDtEnd.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.EdDtEnd.Location = new System.Drawing.Point(23, 28);
            this.EdDtEnd.Name = "EdDtEnd";
            this.EdDtEnd.Size = new System.Drawing.Size(76, 21);
            this.EdDtEnd.TabIndex = 15;
            this.EdDtEnd.ValueChanged += new System.EventHandler(this.EdDtEnd_ValueChanged);
            this.EdDtEnd.Enter += new System.EventHandler(this.EdDtEnd_Enter);
            // 
            // EdDtStart
            // 
            this.EdDtStart.CalendarTodayDate = new System.DateTime(2010, 1, 11, 0, 0, 0, 0);
            this.EdDtStart.CalendarTodayText = "Сегодня:";
            this.EdDtStart.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.EdDtStart.Location = new System.Drawing.Point(23, 3);
            this.EdDtStart.Name = "EdDtStart";
            this.EdDtStart.Size = new System.Drawing.Size(76, 21);
            this.EdDtStart.TabIndex = 14;
            this.EdDtStart.ValueChanged += new System.EventHandler(this.EdDtStart_ValueChanged);
            this.EdDtStart.Enter += new System.EventHandler(this.EdDtStart_Enter);
            // 
            // lTo
            // 
            this.lTo.Location = new System.Drawing.Point(1, 28);
            this.lTo.Name = "lTo";
            this.lTo.Size = new System.Drawing.Size(25, 20);
            this.lTo.TabIndex = 10;
            this.lTo.Values.Text = "по";
            // 
            // lFrom
            // 
            this.lFrom.Location = new System.Drawing.Point(4, 4);
            this.lFrom.Name = "lFrom";
            this.lFrom.Size = new System.Drawing.Size(18, 20);
            this.lFrom.TabIndex = 11;
            this.lFrom.Values.Text = "С";
            // 
            // BtRefresh
            // 
            this.BtRefresh.Location = new System.Drawing.Point(102, 3);
            this.BtRefresh.Name = "BtRefresh";
            this.BtRefresh.Size = new System.Drawing.Size(40, 40);
            this.BtRefresh.TabIndex = 9;
            this.BtRefresh.Values.Image = global::ARM.Properties.Resources.Refresh24;
            this.BtRefresh.Values.Text = "";
            this.BtRefresh.Click += new System.EventHandler(this.BtRefresh_Click);
            // 
            // stsGr
            // 
            this.stsGr.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.stsGr.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.stsGr.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lbCountGr,
            this.pbGr});
            this.stsGr.Location = new System.Drawing.Point(0, 398);
            this.stsGr.Name = "stsGr";
            this.stsGr.Size = new System.Drawing.Size(858, 22);
            this.stsGr.RenderMode = System.Windows.Forms.ToolStripRenderMode.ManagerRenderMode;
            this.stsGr.TabIndex = 4;
            this.stsGr.Text = "StatusStrip";
            this.stsGr.Visible = false;
            // 
            // lbCountGr
            // 
            this.lbCountGr.Font = new System.Drawing.Font("Times New Roman", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lbCountGr.Name = "lbCountGr";
            this.lbCountGr.Size = new System.Drawing.Size(11, 17);
            this.lbCountGr.Text = "-";
            // 
            // pbGr
            // 
            this.pbGr.Name = "pbGr";
            this.pbGr.Size = new System.Drawing.Size(500, 16);
            this.pbGr.Step = 1;
            // 
            // sc
            // 
            this.sc.Cursor = System.Windows.Forms.Cursors.Default;
            this.sc.Dock = System.Windows.Forms.DockStyle.Fill;
            this.sc.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.sc.Location = new System.Drawing.Point(0, 0);
            this.sc.Margin = new System.Windows.Forms.Padding(0);
            this.sc.Name = "sc";
            // 
            // sc.Panel1
            // 
            this.sc.Panel1.Controls.Add(this.TCTree);
            this.sc.Panel1MinSize = 180;
            // 
            // sc.Panel2
            // 
            this.sc.Panel2.Controls.Add(this.TC);
            this.sc.Panel2.Controls.Add(this.kryptonPanel1);
            this.sc.SeparatorStyle = ComponentFactory.Krypton.Toolkit.SeparatorStyle.HighProfile;
            this.sc.Size = new System.Drawing.Size(1182, 501);
            this.sc.SplitterDistance = 311;
            this.sc.TabIndex = 5;
            // 
            // TCTree
            // 
            this.TCTree.Bar.BarOrientation = ComponentFactory.Krypton.Toolkit.VisualOrientation.Bottom;
            this.TCTree.Button.CloseButtonDisplay = ComponentFactory.Krypton.Navigator.ButtonDisplay.Hide;
            this.TCTree.Button.ContextButtonDisplay = ComponentFactory.Krypton.Navigator.ButtonDisplay.Hide;
            this.TCTree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TCTree.Location = new System.Drawing.Point(0, 0);
            this.TCTree.Name = "TCTree";
            this.TCTree.Pages.AddRange(new ComponentFactory.Krypton.Navigator.KryptonPage[] {
            this.tabTreeFider,
            this.tabTreePort});
            this.TCTree.SelectedIndex = 0;
            this.TCTree.Size = new System.Drawing.Size(311, 501);
            this.TCTree.TabIndex = 1;
            this.TCTree.SelectedPageChanged += new System.EventHandler(this.TCTree_SelectedIndexChanged);

            // 
            // tabTreeFider
            // 
            this.tabTreeFider.AutoHiddenSlideSize = new System.Drawing.Size(200, 200);
            this.tabTreeFider.Controls.Add(this.TreeFiders);
            this.tabTreeFider.Controls.Add(this.nodeTypeSelect);
            this.tabTreeFider.Controls.Add(this.hgrFiders);
            this.tabTreeFider.Flags = 65534;
            this.tabTreeFider.LastVisibleSet = true;
            this.tabTreeFider.Margin = new System.Windows.Forms.Padding(0);
            this.tabTreeFider.MinimumSize = new System.Drawing.Size(50, 50);
            this.tabTreeFider.Name = "tabTreeFider";
            this.tabTreeFider.Size = new System.Drawing.Size(309, 474);
            this.tabTreeFider.Text = "Точки учета";
            this.tabTreeFider.ToolTipTitle = "Page ToolTip";
            this.tabTreeFider.UniqueName = "6F223764AF024826B2A4F22ADE1687E0";
            // 
            // TreeFiders
            // 
            this.TreeFiders.AllowNodeDragDrop = false;
            this.TreeFiders.BackColor = System.Drawing.SystemColors.Info;
            this.TreeFiders.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TreeFiders.Location = new System.Drawing.Point(0, 77);
            this.TreeFiders.Name = "TreeFiders";
            this.TreeFiders.NodeHintText = "";
            this.TreeFiders.OnFilterMode = false;
            this.TreeFiders.SelectedNode = null;
            this.TreeFiders.SelectType = ARM.TreeControl.eSelectType.None;
            this.TreeFiders.ShowFilter = false;
            this.TreeFiders.Size = new System.Drawing.Size(309, 397);
            this.TreeFiders.TabIndex = 38;
            this.TreeFiders.TreeDM = null;
            this.TreeFiders.Type = ARM.TreeControl.eTreeType.ConfTree;
            this.TreeFiders.UseMultiSelect = false;
            this.TreeFiders.AfterSelect += new System.EventHandler(this.TreeFiders_AfterSelect);
            // 
            // nodeTypeSelect
            // 
            this.nodeTypeSelect.Collapsed = false;
            this.nodeTypeSelect.Dock = System.Windows.Forms.DockStyle.Top;
            this.nodeTypeSelect.Location = new System.Drawing.Point(0, 25);
            this.nodeTypeSelect.Name = "nodeTypeSelect";
            this.nodeTypeSelect.SelectedValue = "";
            this.nodeTypeSelect.Size = new System.Drawing.Size(309, 52);
            this.nodeTypeSelect.TabIndex = 37;
            this.nodeTypeSelect.CbbChangeIndexEvent += new System.EventHandler(this.nodeTypeSelect_CbbChangeIndexEvent);
            // 
            // hgrFiders
            // 
            this.hgrFiders.AutoSize = true;
            this.hgrFiders.Dock = System.Windows.Forms.DockStyle.Top;
            this.hgrFiders.GroupBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
            this.hgrFiders.HeaderVisiblePrimary = false;
            this.hgrFiders.HeaderVisibleSecondary = false;
            this.hgrFiders.Location = new System.Drawing.Point(0, 0);
            this.hgrFiders.Margin = new System.Windows.Forms.Padding(0);
            this.hgrFiders.Name = "hgrFiders";
            // 
            // hgrFiders.Panel
            // 
            this.hgrFiders.Panel.Controls.Add(this.trfFiders);
            this.hgrFiders.Panel.Controls.Add(this.sortBtnFiders);
            this.hgrFiders.Size = new System.Drawing.Size(309, 25);
            this.hgrFiders.TabIndex = 35;
            this.hgrFiders.ValuesPrimary.Heading = "";
            this.hgrFiders.ValuesSecondary.Heading = "";
            // 
            // trfFiders
            // 
            this.trfFiders.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.trfFiders.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.trfFiders.Collapsed = true;
            this.trfFiders.Location = new System.Drawing.Point(-1, -1);
            this.trfFiders.Name = "trfFiders";
            this.trfFiders.Size = new System.Drawing.Size(283, 23);
            this.trfFiders.TabIndex = 31;
            this.trfFiders.Tree = this.TreeFiders.SchemeTree;
            // 
            // sortBtnFiders
            // 
            this.sortBtnFiders.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.sortBtnFiders.Location = new System.Drawing.Point(282, 0);
            this.sortBtnFiders.Margin = new System.Windows.Forms.Padding(0);
            this.sortBtnFiders.Name = "sortBtnFiders";
            this.sortBtnFiders.Size = new System.Drawing.Size(26, 22);
            this.sortBtnFiders.SortOrder = ARM.TreeSortOrder.Number;
            this.sortBtnFiders.TabIndex = 30;
            this.sortBtnFiders.BtnSortClickEvent += new System.EventHandler(this.sortBtn_BtnSortClickEvent);

            // 
            // tabTreePort
            // 
            this.tabTreePort.AutoHiddenSlideSize = new System.Drawing.Size(200, 200);
            this.tabTreePort.Controls.Add(this.TreePorts);
            this.tabTreePort.Controls.Add(this.hgrPorts);
            this.tabTreePort.Flags = 65534;
            this.tabTreePort.LastVisibleSet = true;
            this.tabTreePort.Margin = new System.Windows.Forms.Padding(0);
            this.tabTreePort.MinimumSize = new System.Drawing.Size(50, 50);
            this.tabTreePort.Name = "tabTreePort";
            this.tabTreePort.Size = new System.Drawing.Size(303, 475);
            this.tabTreePort.Text = "Точки опроса";
            this.tabTreePort.ToolTipTitle = "Page ToolTip";
            this.tabTreePort.UniqueName = "938FCF10303B4754339A7704FD049F31";
            // 
            // TreePorts
            // 
            this.TreePorts.AllowNodeDragDrop = false;
            this.TreePorts.BackColor = System.Drawing.SystemColors.Info;
            this.TreePorts.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TreePorts.Location = new System.Drawing.Point(0, 25);
            this.TreePorts.Name = "TreePorts";
            this.TreePorts.NodeHintText = "";
            this.TreePorts.OnFilterMode = false;
            this.TreePorts.SelectedNode = null;
            this.TreePorts.SelectType = ARM.TreeControl.eSelectType.None;
            this.TreePorts.ShowFilter = false;
            this.TreePorts.Size = new System.Drawing.Size(303, 450);
            this.TreePorts.TabIndex = 37;
            this.TreePorts.TreeDM = null;
            this.TreePorts.Type = ARM.TreeControl.eTreeType.ConfTree;
            this.TreePorts.UseMultiSelect = false;
            this.TreePorts.AfterSelect += new System.EventHandler(this.TreePorts_AfterSelect);
            // 
            // hgrPorts
            // 
            this.hgrPorts.AutoSize = true;
            this.hgrPorts.Dock = System.Windows.Forms.DockStyle.Top;
            this.hgrPorts.GroupBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
            this.hgrPorts.HeaderVisiblePrimary = false;
            this.hgrPorts.HeaderVisibleSecondary = false;
            this.hgrPorts.Location = new System.Drawing.Point(0, 0);
            this.hgrPorts.Margin = new System.Windows.Forms.Padding(0);
            this.hgrPorts.Name = "hgrPorts";
            // 
            // hgrPorts.Panel
            // 
            this.hgrPorts.Panel.Controls.Add(this.trfPorts);
            this.hgrPorts.Panel.Controls.Add(this.sortButtonPorts);
            this.hgrPorts.Size = new System.Drawing.Size(303, 25);
            this.hgrPorts.TabIndex = 36;
            this.hgrPorts.ValuesPrimary.Heading = "";
            this.hgrPorts.ValuesSecondary.Heading = "";
            // 
            // trfPorts
            // 
            this.trfPorts.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.trfPorts.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.trfPorts.Collapsed = true;
            this.trfPorts.Location = new System.Drawing.Point(-1, -1);
            this.trfPorts.Name = "trfPorts";
            this.trfPorts.Size = new System.Drawing.Size(277, 23);
            this.trfPorts.TabIndex = 31;
            this.trfPorts.Tree = this.TreePorts.SchemeTree;
            // 
            // sortButtonPorts
            // 
            this.sortButtonPorts.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.sortButtonPorts.Location = new System.Drawing.Point(276, 0);
            this.sortButtonPorts.Margin = new System.Windows.Forms.Padding(0);
            this.sortButtonPorts.Name = "sortButtonPorts";
            this.sortButtonPorts.Size = new System.Drawing.Size(26, 22);
            this.sortButtonPorts.SortOrder = ARM.TreeSortOrder.Number;
            this.sortButtonPorts.TabIndex = 30;
            this.sortButtonPorts.BtnSortClickEvent += new System.EventHandler(this.sortBtn_BtnSortClickEvent);
            // 
            // TC
            // 
            this.TC.Button.CloseButtonDisplay = ComponentFactory.Krypton.Navigator.ButtonDisplay.Hide;
            this.TC.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TC.Location = new System.Drawing.Point(0, 73);
            this.TC.Name = "TC";
            this.TC.Pages.AddRange(new ComponentFactory.Krypton.Navigator.KryptonPage[] {
            this.tabGr,
            this.tabGr30,
            this.tabAutoread,
            this.tabEvent,
            this.tabLastAutoread});
            this.TC.SelectedIndex = 1;
            this.TC.Size = new System.Drawing.Size(866, 428);
            this.TC.TabIndex = 2;
            this.TC.SelectedPageChanged += new System.EventHandler(this.TC_SelectedIndexChanged);
            // 
            // tabGr
            // 
            this.tabGr.AutoHiddenSlideSize = new System.Drawing.Size(200, 200);
            this.tabGr.Controls.Add(this.pictureBox1);
            this.tabGr.Controls.Add(this.GrdGr);
            this.tabGr.Controls.Add(this.stsGr);
            this.tabGr.Flags = 65534;
            this.tabGr.LastVisibleSet = true;
            this.tabGr.Margin = new System.Windows.Forms.Padding(0);
            this.tabGr.MinimumSize = new System.Drawing.Size(50, 50);
            this.tabGr.Name = "tabGr";
            this.tabGr.Size = new System.Drawing.Size(864, 401);
            this.tabGr.Text = "Технический график";
            this.tabGr.ToolTipTitle = "Page ToolTip";
            this.tabGr.UniqueName = "F70E44D7B6F14ABBC1B14CEF77C9033A";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(17, 351);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(14, 14);
            this.pictureBox1.TabIndex = 5;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Visible = false;
            // 
            // tabGr30
            // 
            this.tabGr30.AutoHiddenSlideSize = new System.Drawing.Size(200, 200);
            this.tabGr30.Controls.Add(this.GrdGr30);
            this.tabGr30.Controls.Add(this.stsGr30);
            this.tabGr30.Flags = 65534;
            this.tabGr30.LastVisibleSet = true;
            this.tabGr30.Margin = new System.Windows.Forms.Padding(0);
            this.tabGr30.MinimumSize = new System.Drawing.Size(50, 50);
            this.tabGr30.Name = "tabGr30";
            this.tabGr30.Size = new System.Drawing.Size(864, 401);
            this.tabGr30.Text = "30ти мин. график";
            this.tabGr30.ToolTipTitle = "Page ToolTip";
            this.tabGr30.UniqueName = "E4A745EECFE74D66BC909A154BD387D8";
            // 
            // GrdGr30
            // 
            this.GrdGr30.AllowUserToAddRows = false;
            this.GrdGr30.AllowUserToDeleteRows = false;
            this.GrdGr30.ColumnHeadersHeight = 29;
            this.GrdGr30.ContextMenuStrip = this.pmnGr30Cell;
            this.GrdGr30.Dock = System.Windows.Forms.DockStyle.Fill;
            this.GrdGr30.Location = new System.Drawing.Point(0, 0);
            this.GrdGr30.Name = "GrdGr30";
            this.GrdGr30.ReadOnly = true;
            this.GrdGr30.RowHeadersWidth = 10;
            this.GrdGr30.RowTemplate.Height = 18;
            this.GrdGr30.Size = new System.Drawing.Size(864, 401);
            this.GrdGr30.TabIndex = 6;
            this.GrdGr30.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.GrdGr30_CellDoubleClick);
            this.GrdGr30.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.SortingColumns);
            // 
            // pmnGr30Cell
            // 
            this.pmnGr30Cell.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.pmnGr30Cell.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.pmnGr30Cell.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.pmnGr30ShowSostav,
            this.pmnGr30ShowAllSostav,
            this.pmnGr30ShowData,
            this.pmnGr30ShowLog,
            this.pmnGr30EditRequestPoint,
            this.pmnGr30EditMeter});
            this.pmnGr30Cell.Name = "pmnCell";
            this.pmnGr30Cell.Size = new System.Drawing.Size(261, 136);
            this.pmnGr30Cell.Opening += new System.ComponentModel.CancelEventHandler(this.pmnGr30Cell_Opening);
            // 
            // pmnGr30ShowSostav
            // 
            this.pmnGr30ShowSostav.Name = "pmnGr30ShowSostav";
            this.pmnGr30ShowSostav.Size = new System.Drawing.Size(260, 22);
            this.pmnGr30ShowSostav.Text = "Показать по составляющим";
            this.pmnGr30ShowSostav.Click += new System.EventHandler(this.pmnGr30ShowSostav_Click);
            // 
            // pmnGr30ShowAllSostav
            // 
            this.pmnGr30ShowAllSostav.Name = "pmnGr30ShowAllSostav";
            this.pmnGr30ShowAllSostav.Size = new System.Drawing.Size(260, 22);
            this.pmnGr30ShowAllSostav.Text = "Показать по всем составляющим";
            this.pmnGr30ShowAllSostav.Click += new System.EventHandler(this.pmnGr30ShowAllSostav_Click);
            // 
            // pmnGr30ShowData
            // 
            this.pmnGr30ShowData.Name = "pmnGr30ShowData";
            this.pmnGr30ShowData.Size = new System.Drawing.Size(260, 22);
            this.pmnGr30ShowData.Text = "Показать данные";
            this.pmnGr30ShowData.Click += new System.EventHandler(this.pmnGr30ShowData_Click);
            // 
            // pmnGr30ShowLog
            // 
            this.pmnGr30ShowLog.Name = "pmnGr30ShowLog";
            this.pmnGr30ShowLog.Size = new System.Drawing.Size(260, 22);
            this.pmnGr30ShowLog.Text = "Показать лог";
            this.pmnGr30ShowLog.Click += new System.EventHandler(this.pmnGr30ShowLog_Click);
            // 
            // pmnGr30EditRequestPoint
            // 
            this.pmnGr30EditRequestPoint.Name = "pmnGr30EditRequestPoint";
            this.pmnGr30EditRequestPoint.Size = new System.Drawing.Size(260, 22);
            this.pmnGr30EditRequestPoint.Text = "Редактировать точку опроса";
            this.pmnGr30EditRequestPoint.Click += new System.EventHandler(this.pmnGr30Edit_Click);
            // 
            // pmnGr30EditMeter
            // 
            this.pmnGr30EditMeter.Name = "pmnGr30EditMeter";
            this.pmnGr30EditMeter.Size = new System.Drawing.Size(260, 22);
            this.pmnGr30EditMeter.Text = "Редактировать счетчик";
            this.pmnGr30EditMeter.Click += new System.EventHandler(this.pmnGr30EditMeter_Click);
            // 
            // stsGr30
            // 
            this.stsGr30.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.stsGr30.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.stsGr30.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lbCountGr30,
            this.pbGr30});
            this.stsGr30.Location = new System.Drawing.Point(0, 398);
            this.stsGr30.Name = "stsGr30";
            this.stsGr30.Size = new System.Drawing.Size(858, 22);
            this.stsGr30.RenderMode = System.Windows.Forms.ToolStripRenderMode.ManagerRenderMode;
            this.stsGr30.TabIndex = 5;
            this.stsGr30.Text = "StatusStrip";
            this.stsGr30.Visible = false;
            // 
            // lbCountGr30
            // 
            this.lbCountGr30.Font = new System.Drawing.Font("Times New Roman", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lbCountGr30.Name = "lbCountGr30";
            this.lbCountGr30.Size = new System.Drawing.Size(11, 17);
            this.lbCountGr30.Text = "-";
            // 
            // pbGr30
            // 
            this.pbGr30.Name = "pbGr30";
            this.pbGr30.Size = new System.Drawing.Size(500, 16);
            this.pbGr30.Step = 1;
            // 
            // tabAutoread
            // 
            this.tabAutoread.AutoHiddenSlideSize = new System.Drawing.Size(200, 200);
            this.tabAutoread.Controls.Add(this.GrdAutoread);
            this.tabAutoread.Controls.Add(this.stsAutoread);
            this.tabAutoread.Flags = 65534;
            this.tabAutoread.LastVisibleSet = true;
            this.tabAutoread.Margin = new System.Windows.Forms.Padding(0);
            this.tabAutoread.MinimumSize = new System.Drawing.Size(50, 50);
            this.tabAutoread.Name = "tabAutoread";
            this.tabAutoread.Size = new System.Drawing.Size(864, 401);
            this.tabAutoread.Text = "Показания на начало суток";
            this.tabAutoread.ToolTipTitle = "Page ToolTip";
            this.tabAutoread.UniqueName = "418E951477FB4E59F985AC8446238D9E";
            // 
            // GrdAutoread
            // 
            this.GrdAutoread.AllowUserToAddRows = false;
            this.GrdAutoread.AllowUserToDeleteRows = false;
            this.GrdAutoread.ColumnHeadersHeight = 29;
            this.GrdAutoread.ContextMenuStrip = this.pmnAutoreadCell;
            this.GrdAutoread.Dock = System.Windows.Forms.DockStyle.Fill;
            this.GrdAutoread.Location = new System.Drawing.Point(0, 0);
            this.GrdAutoread.Name = "GrdAutoread";
            this.GrdAutoread.ReadOnly = true;
            this.GrdAutoread.RowHeadersWidth = 10;
            this.GrdAutoread.RowTemplate.Height = 18;
            this.GrdAutoread.Size = new System.Drawing.Size(864, 401);
            this.GrdAutoread.TabIndex = 6;
            this.GrdAutoread.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.SortingColumns);
            // 
            // pmnAutoreadCell
            // 
            this.pmnAutoreadCell.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.pmnAutoreadCell.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.pmnAutoreadCell.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.pmnAutoreadShowLog,
            this.pmnAutoreadEdit});
            this.pmnAutoreadCell.Name = "pmnCell";
            this.pmnAutoreadCell.Size = new System.Drawing.Size(232, 48);
            this.pmnAutoreadCell.Opening += new System.ComponentModel.CancelEventHandler(this.pmnAutoreadCell_Opening);
            // 
            // pmnAutoreadShowLog
            // 
            this.pmnAutoreadShowLog.Name = "pmnAutoreadShowLog";
            this.pmnAutoreadShowLog.Size = new System.Drawing.Size(231, 22);
            this.pmnAutoreadShowLog.Text = "Показать лог";
            this.pmnAutoreadShowLog.Click += new System.EventHandler(this.pmnAutoreadShowLog_Click);
            // 
            // pmnAutoreadEdit
            // 
            this.pmnAutoreadEdit.Name = "pmnAutoreadEdit";
            this.pmnAutoreadEdit.Size = new System.Drawing.Size(231, 22);
            this.pmnAutoreadEdit.Text = "Редактировать точку опроса";
            this.pmnAutoreadEdit.Click += new System.EventHandler(this.pmnGr30Edit_Click);
            // 
            // stsAutoread
            // 
            this.stsAutoread.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.stsAutoread.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.stsAutoread.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lbCountAutoread,
            this.pbAutoread});
            this.stsAutoread.Location = new System.Drawing.Point(0, 398);
            this.stsAutoread.Name = "stsAutoread";
            this.stsAutoread.Size = new System.Drawing.Size(858, 22);
            this.stsAutoread.RenderMode = System.Windows.Forms.ToolStripRenderMode.ManagerRenderMode;
            this.stsAutoread.TabIndex = 5;
            this.stsAutoread.Text = "StatusStrip";
            this.stsAutoread.Visible = false;
            // 
            // lbCountAutoread
            // 
            this.lbCountAutoread.Font = new System.Drawing.Font("Times New Roman", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lbCountAutoread.Name = "lbCountAutoread";
            this.lbCountAutoread.Size = new System.Drawing.Size(11, 17);
            this.lbCountAutoread.Text = "-";
            // 
            // pbAutoread
            // 
            this.pbAutoread.Name = "pbAutoread";
            this.pbAutoread.Size = new System.Drawing.Size(500, 16);
            this.pbAutoread.Step = 1;
            // 
            // tabEvent
            // 
            this.tabEvent.AutoHiddenSlideSize = new System.Drawing.Size(200, 200);
            this.tabEvent.Controls.Add(this.scEvent);
            this.tabEvent.Controls.Add(this.stsEvent);
            this.tabEvent.Flags = 65534;
            this.tabEvent.LastVisibleSet = true;
            this.tabEvent.Margin = new System.Windows.Forms.Padding(0);
            this.tabEvent.MinimumSize = new System.Drawing.Size(50, 50);
            this.tabEvent.Name = "tabEvent";
            this.tabEvent.Size = new System.Drawing.Size(864, 401);
            this.tabEvent.Text = "События и скрипты";
            this.tabEvent.ToolTipTitle = "Page ToolTip";
            this.tabEvent.UniqueName = "B958E5ED057145AE99B6E7D1C4D07452";
            // 
            // scEvent
            // 
            this.scEvent.Cursor = System.Windows.Forms.Cursors.Default;
            this.scEvent.Dock = System.Windows.Forms.DockStyle.Fill;
            this.scEvent.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.scEvent.Location = new System.Drawing.Point(0, 0);
            this.scEvent.Name = "scEvent";
            this.scEvent.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // scEvent.Panel1
            // 
            this.scEvent.Panel1.Controls.Add(this.GrdEvent);
            // 
            // scEvent.Panel2
            // 
            this.scEvent.Panel2.Controls.Add(this.GrdDetail);
            this.scEvent.Panel2.Controls.Add(this.kryptonPanel6);
            this.scEvent.SeparatorStyle = ComponentFactory.Krypton.Toolkit.SeparatorStyle.HighProfile;
            this.scEvent.Size = new System.Drawing.Size(864, 401);
            this.scEvent.SplitterDistance = 256;
            this.scEvent.TabIndex = 8;
            // 
            // GrdEvent
            // 
            this.GrdEvent.AllowUserToAddRows = false;
            this.GrdEvent.AllowUserToDeleteRows = false;

            this.GrdEvent.ColumnHeadersHeight = 29;
            this.GrdEvent.Dock = System.Windows.Forms.DockStyle.Fill;
            this.GrdEvent.Location = new System.Drawing.Point(0, 0);
            this.GrdEvent.MultiSelect = false;
            this.GrdEvent.Name = "GrdEvent";
            this.GrdEvent.ReadOnly = true;
            this.GrdEvent.RowHeadersWidth = 10;
            this.GrdEvent.RowTemplate.Height = 18;
            this.GrdEvent.Size = new System.Drawing.Size(864, 256);
            this.GrdEvent.TabIndex = 7;
            this.GrdEvent.SelectionChanged += new System.EventHandler(this.GrdEvent_SelectionChanged);
            // 
            // GrdDetail
            // 
            this.GrdDetail.AllowUserToAddRows = false;
            this.GrdDetail.AllowUserToDeleteRows = false;
            this.GrdDetail.AllowUserToOrderColumns = true;
            this.GrdDetail.AllowUserToResizeRows = false;

            this.GrdDetail.ColumnHeadersHeight = 29;
            this.GrdDetail.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colDt,
            this.colObjPath,
            this.colPoint,
            this.colDescr,
            this.colGostCode});
            this.GrdDetail.Dock = System.Windows.Forms.DockStyle.Fill;
            this.GrdDetail.Location = new System.Drawing.Point(0, 36);
            this.GrdDetail.MultiSelect = false;
            this.GrdDetail.Name = "GrdDetail";
            this.GrdDetail.ReadOnly = true;
            this.GrdDetail.RowHeadersVisible = false;
            this.GrdDetail.RowHeadersWidth = colWidth;
            this.GrdDetail.Size = new System.Drawing.Size(864, 104);
            this.GrdDetail.TabIndex = 2;
            // 
            // colDt
            // 
            this.colDt.HeaderText = "Дата-время";
            this.colDt.MinimumWidth = 6;
            this.colDt.Name = "colDt";
            this.colDt.ReadOnly = true;
            this.colDt.Width = 150;
            // 
            // colObjPath
            // 
            this.colObjPath.HeaderText = "Путь";
            this.colObjPath.MinimumWidth = 6;
            this.colObjPath.Name = "colObjPath";
            this.colObjPath.ReadOnly = true;
            this.colObjPath.Width = 200;
            // 
            // colPoint
            // 
            this.colPoint.HeaderText = "Точка учета";
            this.colPoint.MinimumWidth = 6;
            this.colPoint.Name = "colPoint";
            this.colPoint.ReadOnly = true;
            this.colPoint.Width = 200;
            // 
            // colDescr
            // 
            this.colDescr.HeaderText = "Событие/скрипт";
            this.colDescr.MinimumWidth = 6;
            this.colDescr.Name = "colDescr";
            this.colDescr.ReadOnly = true;
            this.colDescr.Width = 400;
            // 
            // colGostCode
            // 
            this.colGostCode.HeaderText = "";
            this.colGostCode.MinimumWidth = 6;
            this.colGostCode.Name = "colGostCode";
            this.colGostCode.ReadOnly = true;
            this.colGostCode.Visible = false;
            this.colGostCode.Width = 125;
            // 
            // kryptonPanel6
            // 
            this.kryptonPanel6.Controls.Add(this.cbScript);
            this.kryptonPanel6.Controls.Add(this.cbDelDuplicates);
            this.kryptonPanel6.Controls.Add(this.cbFilter);
            this.kryptonPanel6.Controls.Add(this.lFilter);
            this.kryptonPanel6.Controls.Add(this.cbCritical);
            this.kryptonPanel6.Controls.Add(this.lbDevice);
            this.kryptonPanel6.Dock = System.Windows.Forms.DockStyle.Top;
            this.kryptonPanel6.Location = new System.Drawing.Point(0, 0);
            this.kryptonPanel6.Name = "kryptonPanel6";
            this.kryptonPanel6.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
            this.kryptonPanel6.Size = new System.Drawing.Size(864, 36);
            this.kryptonPanel6.StateNormal.Color1 = System.Drawing.Color.PaleGoldenrod;
            this.kryptonPanel6.StateNormal.Color2 = System.Drawing.Color.LightBlue;
            this.kryptonPanel6.TabIndex = 8;
            // 
            // cbScript
            // 
            this.cbScript.Location = new System.Drawing.Point(437, 1);
            this.cbScript.Name = "cbScript";
            this.cbScript.Size = new System.Drawing.Size(223, 20);
            this.cbScript.TabIndex = 44;
            this.cbScript.Values.Text = "Показать только события скриптов";
            this.cbScript.CheckedChanged += new System.EventHandler(this.cbScript_CheckedChanged);
            // 
            // cbDelDuplicates
            // 
            this.cbDelDuplicates.Location = new System.Drawing.Point(245, 1);
            this.cbDelDuplicates.Name = "cbDelDuplicates";
            this.cbDelDuplicates.Size = new System.Drawing.Size(126, 20);
            this.cbDelDuplicates.TabIndex = 43;
            this.cbDelDuplicates.Values.Text = "Убрать дубликаты";
            this.cbDelDuplicates.CheckedChanged += new System.EventHandler(this.cbDelDuplicates_CheckedChanged);
            // 
            // cbFilter
            // 
            this.cbFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cbFilter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbFilter.DropDownWidth = 73;
            this.cbFilter.Location = new System.Drawing.Point(657, 1);
            this.cbFilter.Name = "cbFilter";
            this.cbFilter.Size = new System.Drawing.Size(199, 21);
            this.cbFilter.TabIndex = 41;
            this.cbFilter.SelectedIndexChanged += new System.EventHandler(this.cbFilter_SelectedIndexChanged);
            // 
            // lFilter
            // 
            this.lFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lFilter.Location = new System.Drawing.Point(817, 1);
            this.lFilter.Name = "lFilter";
            this.lFilter.Size = new System.Drawing.Size(54, 20);
            this.lFilter.TabIndex = 42;
            this.lFilter.Values.Text = "Фильтр:";
            // 
            // cbCritical
            // 
            this.cbCritical.Location = new System.Drawing.Point(3, 1);
            this.cbCritical.Name = "cbCritical";
            this.cbCritical.Size = new System.Drawing.Size(243, 20);
            this.cbCritical.TabIndex = 3;
            this.cbCritical.Values.Text = "Показать только критические события";
            this.cbCritical.CheckedChanged += new System.EventHandler(this.cbCritical_CheckedChanged);
            // 
            // lbDevice
            // 
            this.lbDevice.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.lbDevice.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lbDevice.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.TitlePanel;
            this.lbDevice.Location = new System.Drawing.Point(0, 17);
            this.lbDevice.Name = "lbDevice";
            this.lbDevice.Size = new System.Drawing.Size(864, 19);
            this.lbDevice.StateNormal.ShortText.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lbDevice.StateNormal.ShortText.TextH = ComponentFactory.Krypton.Toolkit.PaletteRelativeAlign.Center;
            this.lbDevice.TabIndex = 1;
            this.lbDevice.Values.Text = "Описание событий";
            // 
            // stsEvent
            // 
            this.stsEvent.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.stsEvent.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.stsEvent.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lbCountEvent,
            this.pbEvent});
            this.stsEvent.Location = new System.Drawing.Point(0, 398);
            this.stsEvent.Name = "stsEvent";
            this.stsEvent.Size = new System.Drawing.Size(858, 22);
            this.stsEvent.RenderMode = System.Windows.Forms.ToolStripRenderMode.ManagerRenderMode;
            this.stsEvent.TabIndex = 5;
            this.stsEvent.Text = "StatusStrip";
            this.stsEvent.Visible = false;
            // 
            // lbCountEvent
            // 
            this.lbCountEvent.Font = new System.Drawing.Font("Times New Roman", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lbCountEvent.Name = "lbCountEvent";
            this.lbCountEvent.Size = new System.Drawing.Size(11, 17);
            this.lbCountEvent.Text = "-";
            // 
            // pbEvent
            // 
            this.pbEvent.Name = "pbEvent";
            this.pbEvent.Size = new System.Drawing.Size(500, 16);
            this.pbEvent.Step = 1;
            // 
            // tabLastAutoread
            // 
            this.tabLastAutoread.AutoHiddenSlideSize = new System.Drawing.Size(200, 200);
            this.tabLastAutoread.Controls.Add(this.GrdLastAutoread);
            this.tabLastAutoread.Controls.Add(this.stsAutoreadLast);
            this.tabLastAutoread.Flags = 65534;
            this.tabLastAutoread.LastVisibleSet = true;
            this.tabLastAutoread.MinimumSize = new System.Drawing.Size(50, 50);
            this.tabLastAutoread.Name = "tabLastAutoread";
            this.tabLastAutoread.Size = new System.Drawing.Size(1084, 420);
            this.tabLastAutoread.Text = "Быт";
            this.tabLastAutoread.ToolTipTitle = "Page ToolTip";
            this.tabLastAutoread.UniqueName = "521AAF80A2904AA9EF87B83013BFD195";
            // 
            // GrdLastAutoread
            // 
            this.GrdLastAutoread.AllowUserToAddRows = false;
            this.GrdLastAutoread.AllowUserToDeleteRows = false;
            this.GrdLastAutoread.ColumnHeadersHeight = 29;
            this.GrdLastAutoread.ContextMenuStrip = this.pmnAutoreadCell;
            this.GrdLastAutoread.Dock = System.Windows.Forms.DockStyle.Fill;
            this.GrdLastAutoread.Location = new System.Drawing.Point(0, 0);
            this.GrdLastAutoread.Name = "GrdLastAutoread";
            this.GrdLastAutoread.ReadOnly = true;
            this.GrdLastAutoread.RowHeadersWidth = 10;
            this.GrdLastAutoread.RowTemplate.Height = 18;
            this.GrdLastAutoread.Size = new System.Drawing.Size(1084, 420);
            this.GrdLastAutoread.TabIndex = 8;
            // 
            // stsAutoreadLast
            // 
            this.stsAutoreadLast.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.stsAutoreadLast.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.stsAutoreadLast.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lbCountAutoreadLast,
            this.pbAutoreadLast});
            this.stsAutoreadLast.Location = new System.Drawing.Point(0, 398);
            this.stsAutoreadLast.Name = "stsAutoreadLast";
            this.stsAutoreadLast.Size = new System.Drawing.Size(858, 22);
            this.stsAutoreadLast.RenderMode = System.Windows.Forms.ToolStripRenderMode.ManagerRenderMode;
            this.stsAutoreadLast.TabIndex = 7;
            this.stsAutoreadLast.Text = "StatusStrip";
            this.stsAutoreadLast.Visible = false;
            // 
            // lbCountAutoreadLast
            // 
            this.lbCountAutoreadLast.Font = new System.Drawing.Font("Times New Roman", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lbCountAutoreadLast.Name = "lbCountAutoreadLast";
            this.lbCountAutoreadLast.Size = new System.Drawing.Size(11, 17);
            this.lbCountAutoreadLast.Text = "-";
            // 
            // pbAutoreadLast
            // 
            this.pbAutoreadLast.Name = "pbAutoreadLast";
            this.pbAutoreadLast.Size = new System.Drawing.Size(500, 16);
            this.pbAutoreadLast.Step = 1;
            // 
            // mnAccPoint
            // 
            this.mnAccPoint.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.mnAccPoint.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.mnAccPoint.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.pmnEditAccPoint});
            this.mnAccPoint.Name = "mnAccPoint";
            this.mnAccPoint.Size = new System.Drawing.Size(68, 26);
            // 
            // pmnEditAccPoint
            // 
            this.pmnEditAccPoint.Name = "pmnEditAccPoint";
            this.pmnEditAccPoint.Size = new System.Drawing.Size(67, 22);
            // 
            // dataGridViewTextBoxColumn1
            // 
            this.dataGridViewTextBoxColumn1.HeaderText = "Column1";
            this.dataGridViewTextBoxColumn1.MinimumWidth = 6;
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.ReadOnly = true;
            this.dataGridViewTextBoxColumn1.Width = 150;
            // 
            // dataGridViewTextBoxColumn2
            // 
            this.dataGridViewTextBoxColumn2.HeaderText = "Column2";
            this.dataGridViewTextBoxColumn2.MinimumWidth = 6;
            this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            this.dataGridViewTextBoxColumn2.ReadOnly = true;
            this.dataGridViewTextBoxColumn2.Width = 200;
            // 
            // dataGridViewTextBoxColumn3
            // 
            this.dataGridViewTextBoxColumn3.HeaderText = "Точка учета";
            this.dataGridViewTextBoxColumn3.MinimumWidth = 6;
            this.dataGridViewTextBoxColumn3.Name = "dataGridViewTextBoxColumn3";
            this.dataGridViewTextBoxColumn3.ReadOnly = true;
            this.dataGridViewTextBoxColumn3.Width = 200;
            // 
            // dataGridViewTextBoxColumn4
            // 
            this.dataGridViewTextBoxColumn4.HeaderText = "Событие/скрипт";
            this.dataGridViewTextBoxColumn4.MinimumWidth = 6;
            this.dataGridViewTextBoxColumn4.Name = "dataGridViewTextBoxColumn4";
            this.dataGridViewTextBoxColumn4.ReadOnly = true;
            this.dataGridViewTextBoxColumn4.Width = 400;
            // 
            // dataGridViewTextBoxColumn5
            // 
            this.dataGridViewTextBoxColumn5.HeaderText = "";
            this.dataGridViewTextBoxColumn5.MinimumWidth = 6;
            this.dataGridViewTextBoxColumn5.Name = "dataGridViewTextBoxColumn5";
            this.dataGridViewTextBoxColumn5.ReadOnly = true;
            this.dataGridViewTextBoxColumn5.Visible = false;
            this.dataGridViewTextBoxColumn5.Width = 125;
            // 
            // DataAnalysis2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1182, 501);
            this.Controls.Add(this.sc);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "DataAnalysis2";
            this.Text = "Анализ полноты данных";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DataAnalysis2_FormClosing);
            this.Load += new System.EventHandler(this.DataAnalysis2_Load);
            ((System.ComponentModel.ISupportInitialize)(this.GrdGr)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel1)).EndInit();
            this.kryptonPanel1.ResumeLayout(false);
            this.kryptonPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbFltEvent)).EndInit();
            this.stsGr.ResumeLayout(false);
            this.stsGr.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.sc.Panel1)).EndInit();
            this.sc.Panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.sc.Panel2)).EndInit();
            this.sc.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.sc)).EndInit();
            this.sc.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.TCTree)).EndInit();
            this.TCTree.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.tabTreeFider)).EndInit();
            this.tabTreeFider.ResumeLayout(false);
            this.tabTreeFider.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.hgrFiders.Panel)).EndInit();
            this.hgrFiders.Panel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.hgrFiders)).EndInit();
            this.hgrFiders.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.tabTreePort)).EndInit();
            this.tabTreePort.ResumeLayout(false);
            this.tabTreePort.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.hgrPorts.Panel)).EndInit();
            this.hgrPorts.Panel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.hgrPorts)).EndInit();
            this.hgrPorts.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.TC)).EndInit();
            this.TC.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.tabGr)).EndInit();
            this.tabGr.ResumeLayout(false);
            this.tabGr.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tabGr30)).EndInit();
            this.tabGr30.ResumeLayout(false);
            this.tabGr30.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.GrdGr30)).EndInit();
            this.pmnGr30Cell.ResumeLayout(false);
            this.stsGr30.ResumeLayout(false);
            this.stsGr30.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tabAutoread)).EndInit();
            this.tabAutoread.ResumeLayout(false);
            this.tabAutoread.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.GrdAutoread)).EndInit();
            this.pmnAutoreadCell.ResumeLayout(false);
            this.stsAutoread.ResumeLayout(false);
            this.stsAutoread.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tabEvent)).EndInit();
            this.tabEvent.ResumeLayout(false);
            this.tabEvent.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.scEvent.Panel1)).EndInit();
            this.scEvent.Panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.scEvent.Panel2)).EndInit();
            this.scEvent.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.scEvent)).EndInit();
            this.scEvent.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.GrdEvent)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.GrdDetail)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel6)).EndInit();
            this.kryptonPanel6.ResumeLayout(false);
            this.kryptonPanel6.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbFilter)).EndInit();
            this.stsEvent.ResumeLayout(false);
            this.stsEvent.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tabLastAutoread)).EndInit();
            this.tabLastAutoread.ResumeLayout(false);
            this.tabLastAutoread.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.GrdLastAutoread)).EndInit();
            this.stsAutoreadLast.ResumeLayout(false);
            this.stsAutoreadLast.PerformLayout();
            this.mnAccPoint.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
