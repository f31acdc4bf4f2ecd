namespace ARM
{
    partial class AddCalcData
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddCalcData));
            this.panMain = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.gbSelector = new System.Windows.Forms.GroupBox();
            this.gbChannels = new System.Windows.Forms.Panel();
            this.cbRm = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.cbRp = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.cbAm = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.cbAp = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.lblChanells = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.rbAllChannels = new ComponentFactory.Krypton.Toolkit.KryptonRadioButton();
            this.gbAllChannels = new System.Windows.Forms.Panel();
            this.txtChannel = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.lblChannel = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.btnChooseChannel = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.rbDirection = new ComponentFactory.Krypton.Toolkit.KryptonRadioButton();
            this.rbChannels = new ComponentFactory.Krypton.Toolkit.KryptonRadioButton();
            this.gbDirection = new System.Windows.Forms.Panel();
            this.grbDrIn = new System.Windows.Forms.GroupBox();
            this.rbtAmIn = new ComponentFactory.Krypton.Toolkit.KryptonRadioButton();
            this.rbtApIn = new ComponentFactory.Krypton.Toolkit.KryptonRadioButton();
            this.grbDrOut = new System.Windows.Forms.GroupBox();
            this.rbtApOut = new ComponentFactory.Krypton.Toolkit.KryptonRadioButton();
            this.rbtAmOut = new ComponentFactory.Krypton.Toolkit.KryptonRadioButton();
            this.cbbTypeCalc = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.lblDr = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.lEICCode = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.edEICCode = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.cbbGraphType = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.lblGraphType = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.txtSortNum = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.lblSortNum = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.txtName = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.lName = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.btnOK = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btnCancel = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.TC = new ComponentFactory.Krypton.Navigator.KryptonNavigator();
            this.tabMain = new ComponentFactory.Krypton.Navigator.KryptonPage();
            this.tabOptions = new ComponentFactory.Krypton.Navigator.KryptonPage();
            this.kryptonPanel5 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.grbNEK = new System.Windows.Forms.GroupBox();
            this.grbNEKDrIn = new System.Windows.Forms.GroupBox();
            this.rbtNEKAmIn = new ComponentFactory.Krypton.Toolkit.KryptonRadioButton();
            this.rbtNEKApIn = new ComponentFactory.Krypton.Toolkit.KryptonRadioButton();
            this.grbNEKDrOut = new System.Windows.Forms.GroupBox();
            this.rbtNEKApOut = new ComponentFactory.Krypton.Toolkit.KryptonRadioButton();
            this.rbtNEKAmOut = new ComponentFactory.Krypton.Toolkit.KryptonRadioButton();
            this.lblFixedDay = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.txtFixedDay = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.chbIsFixed = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.btDelData = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.cbFMode = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.lFMode = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.edRoundKoef = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.lRoundKoef = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.lRoundMode = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.cbRoundMode = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.lPeriod = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.cbPeriod = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.tabParams = new ComponentFactory.Krypton.Navigator.KryptonPage();
            this.addNodeParams = new AddNodeParams();
            this.panForm = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.bPanel = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            ((System.ComponentModel.ISupportInitialize)(this.panMain)).BeginInit();
            this.panMain.SuspendLayout();
            this.gbSelector.SuspendLayout();
            this.gbChannels.SuspendLayout();
            this.gbAllChannels.SuspendLayout();
            this.gbDirection.SuspendLayout();
            this.grbDrIn.SuspendLayout();
            this.grbDrOut.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbbTypeCalc)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbbGraphType)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.TC)).BeginInit();
            this.TC.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tabMain)).BeginInit();
            this.tabMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tabOptions)).BeginInit();
            this.tabOptions.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel5)).BeginInit();
            this.kryptonPanel5.SuspendLayout();
            this.grbNEK.SuspendLayout();
            this.grbNEKDrIn.SuspendLayout();
            this.grbNEKDrOut.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbFMode)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbRoundMode)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbPeriod)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tabParams)).BeginInit();
            this.tabParams.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panForm)).BeginInit();
            this.panForm.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.bPanel)).BeginInit();
            this.bPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // panMain
            // 
            this.panMain.Controls.Add(this.gbSelector);
            this.panMain.Controls.Add(this.lEICCode);
            this.panMain.Controls.Add(this.edEICCode);
            this.panMain.Controls.Add(this.cbbGraphType);
            this.panMain.Controls.Add(this.lblGraphType);
            this.panMain.Controls.Add(this.txtSortNum);
            this.panMain.Controls.Add(this.lblSortNum);
            this.panMain.Controls.Add(this.txtName);
            this.panMain.Controls.Add(this.lName);
            this.panMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panMain.Location = new System.Drawing.Point(0, 0);
            this.panMain.Name = "panMain";
            this.panMain.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.GridClassic;
            this.panMain.Size = new System.Drawing.Size(539, 297);
            this.panMain.TabIndex = 0;
            // 
            // gbSelector
            // 
            this.gbSelector.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | (System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right))));
            this.gbSelector.BackColor = System.Drawing.Color.Transparent;
            this.gbSelector.Controls.Add(this.gbChannels);
            this.gbSelector.Controls.Add(this.rbAllChannels);
            this.gbSelector.Controls.Add(this.gbAllChannels);
            this.gbSelector.Controls.Add(this.rbDirection);
            this.gbSelector.Controls.Add(this.rbChannels);
            this.gbSelector.Controls.Add(this.gbDirection);
            this.gbSelector.Location = new System.Drawing.Point(7, 115);
            this.gbSelector.Name = "gbSelector";
            this.gbSelector.Size = new System.Drawing.Size(523, 176);
            this.gbSelector.TabIndex = 103;
            this.gbSelector.TabStop = false;
            // 
            // gbChannels
            // 
            this.gbChannels.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gbChannels.Controls.Add(this.cbRm);
            this.gbChannels.Controls.Add(this.cbRp);
            this.gbChannels.Controls.Add(this.cbAm);
            this.gbChannels.Controls.Add(this.cbAp);
            this.gbChannels.Controls.Add(this.lblChanells);
            this.gbChannels.Location = new System.Drawing.Point(239, 128);
            this.gbChannels.Name = "gbChannels";
            this.gbChannels.Size = new System.Drawing.Size(290, 52);
            this.gbChannels.TabIndex = 105;
            this.gbChannels.Visible = false;
            // 
            // cbRm
            // 
            this.cbRm.Location = new System.Drawing.Point(208, 19);
            this.cbRm.Name = "cbRm";
            this.cbRm.Size = new System.Drawing.Size(36, 20);
            this.cbRm.TabIndex = 9;
            this.cbRm.Values.Text = "R-";
            // 
            // cbRp
            // 
            this.cbRp.Location = new System.Drawing.Point(163, 20);
            this.cbRp.Name = "cbRp";
            this.cbRp.Size = new System.Drawing.Size(39, 20);
            this.cbRp.TabIndex = 8;
            this.cbRp.Values.Text = "R+";
            // 
            // cbAm
            // 
            this.cbAm.Location = new System.Drawing.Point(121, 20);
            this.cbAm.Name = "cbAm";
            this.cbAm.Size = new System.Drawing.Size(36, 20);
            this.cbAm.TabIndex = 7;
            this.cbAm.Values.Text = "A-";
            // 
            // cbAp
            // 
            this.cbAp.Location = new System.Drawing.Point(75, 20);
            this.cbAp.Name = "cbAp";
            this.cbAp.Size = new System.Drawing.Size(40, 20);
            this.cbAp.TabIndex = 6;
            this.cbAp.Values.Text = "A+";
            // 
            // lblChanells
            // 
            this.lblChanells.Location = new System.Drawing.Point(14, 19);
            this.lblChanells.Name = "lblChanells";
            this.lblChanells.Size = new System.Drawing.Size(55, 20);
            this.lblChanells.TabIndex = 5;
            this.lblChanells.Values.Text = "Каналы:";
            // 
            // rbAllChannels
            // 
            this.rbAllChannels.Location = new System.Drawing.Point(213, 15);
            this.rbAllChannels.Name = "rbAllChannels";
            this.rbAllChannels.Size = new System.Drawing.Size(86, 20);
            this.rbAllChannels.TabIndex = 101;
            this.rbAllChannels.Values.Text = "Все каналы";
            this.rbAllChannels.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
            // 
            // gbAllChannels
            // 
            this.gbAllChannels.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gbAllChannels.Controls.Add(this.txtChannel);
            this.gbAllChannels.Controls.Add(this.lblChannel);
            this.gbAllChannels.Controls.Add(this.btnChooseChannel);
            this.gbAllChannels.Location = new System.Drawing.Point(6, 129);
            this.gbAllChannels.Name = "gbAllChannels";
            this.gbAllChannels.Size = new System.Drawing.Size(228, 52);
            this.gbAllChannels.TabIndex = 104;
            this.gbAllChannels.Visible = false;
            // 
            // txtChannel
            // 
            this.txtChannel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtChannel.Location = new System.Drawing.Point(101, 16);
            this.txtChannel.Name = "txtChannel";
            this.txtChannel.ReadOnly = true;
            this.txtChannel.Size = new System.Drawing.Size(82, 23);
            this.txtChannel.TabIndex = 4;
            // 
            // lblChannel
            // 
            this.lblChannel.Location = new System.Drawing.Point(14, 16);
            this.lblChannel.Name = "lblChannel";
            this.lblChannel.Size = new System.Drawing.Size(47, 20);
            this.lblChannel.TabIndex = 5;
            this.lblChannel.Values.Text = "Канал:";
            // 
            // btnChooseChannel
            // 
            this.btnChooseChannel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnChooseChannel.Location = new System.Drawing.Point(184, 14);
            this.btnChooseChannel.Name = "btnChooseChannel";
            this.btnChooseChannel.Size = new System.Drawing.Size(25, 24);
            this.btnChooseChannel.TabIndex = 5;
            this.btnChooseChannel.Values.Text = ". . .";
            this.btnChooseChannel.Click += new System.EventHandler(this.btnChooseChannel_Click);
            // 
            // rbDirection
            // 
            this.rbDirection.Checked = true;
            this.rbDirection.Location = new System.Drawing.Point(9, 15);
            this.rbDirection.Name = "rbDirection";
            this.rbDirection.Size = new System.Drawing.Size(99, 20);
            this.rbDirection.TabIndex = 99;
            this.rbDirection.Values.Text = "Направление";
            this.rbDirection.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
            // 
            // rbChannels
            // 
            this.rbChannels.Location = new System.Drawing.Point(123, 15);
            this.rbChannels.Name = "rbChannels";
            this.rbChannels.Size = new System.Drawing.Size(65, 20);
            this.rbChannels.TabIndex = 100;
            this.rbChannels.Values.Text = "Каналы";
            this.rbChannels.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
            // 
            // gbDirection
            // 
            this.gbDirection.Controls.Add(this.grbDrIn);
            this.gbDirection.Controls.Add(this.grbDrOut);
            this.gbDirection.Controls.Add(this.cbbTypeCalc);
            this.gbDirection.Controls.Add(this.lblDr);
            this.gbDirection.Location = new System.Drawing.Point(3, 43);
            this.gbDirection.Name = "gbDirection";
            this.gbDirection.Size = new System.Drawing.Size(516, 79);
            this.gbDirection.TabIndex = 102;
            // 
            // grbDrIn
            // 
            this.grbDrIn.Controls.Add(this.rbtAmIn);
            this.grbDrIn.Controls.Add(this.rbtApIn);
            this.grbDrIn.Location = new System.Drawing.Point(100, 41);
            this.grbDrIn.Name = "grbDrIn";
            this.grbDrIn.Size = new System.Drawing.Size(85, 33);
            this.grbDrIn.TabIndex = 101;
            this.grbDrIn.TabStop = false;
            this.grbDrIn.Text = "Прием";
            // 
            // rbtAmIn
            // 
            this.rbtAmIn.Location = new System.Drawing.Point(45, 11);
            this.rbtAmIn.Name = "rbtAmIn";
            this.rbtAmIn.Size = new System.Drawing.Size(35, 20);
            this.rbtAmIn.TabIndex = 97;
            this.rbtAmIn.Values.Text = "A-";
            this.rbtAmIn.CheckedChanged += new System.EventHandler(this.rbtApIn_CheckedChanged);
            // 
            // rbtApIn
            // 
            this.rbtApIn.Checked = true;
            this.rbtApIn.Location = new System.Drawing.Point(6, 11);
            this.rbtApIn.Name = "rbtApIn";
            this.rbtApIn.Size = new System.Drawing.Size(39, 20);
            this.rbtApIn.TabIndex = 96;
            this.rbtApIn.Values.Text = "A+";
            this.rbtApIn.CheckedChanged += new System.EventHandler(this.rbtApIn_CheckedChanged);
            // 
            // grbDrOut
            // 
            this.grbDrOut.Controls.Add(this.rbtApOut);
            this.grbDrOut.Controls.Add(this.rbtAmOut);
            this.grbDrOut.Location = new System.Drawing.Point(196, 41);
            this.grbDrOut.Name = "grbDrOut";
            this.grbDrOut.Size = new System.Drawing.Size(85, 33);
            this.grbDrOut.TabIndex = 100;
            this.grbDrOut.TabStop = false;
            this.grbDrOut.Text = "Отпуск";
            this.grbDrOut.Visible = false;
            // 
            // rbtApOut
            // 
            this.rbtApOut.Location = new System.Drawing.Point(6, 11);
            this.rbtApOut.Name = "rbtApOut";
            this.rbtApOut.Size = new System.Drawing.Size(39, 20);
            this.rbtApOut.TabIndex = 94;
            this.rbtApOut.Values.Text = "A+";
            this.rbtApOut.CheckedChanged += new System.EventHandler(this.rbtApIn_CheckedChanged);
            // 
            // rbtAmOut
            // 
            this.rbtAmOut.Checked = true;
            this.rbtAmOut.Location = new System.Drawing.Point(45, 11);
            this.rbtAmOut.Name = "rbtAmOut";
            this.rbtAmOut.Size = new System.Drawing.Size(35, 20);
            this.rbtAmOut.TabIndex = 95;
            this.rbtAmOut.Values.Text = "A-";
            this.rbtAmOut.CheckedChanged += new System.EventHandler(this.rbtApIn_CheckedChanged);
            // 
            // cbbTypeCalc
            // 
            this.cbbTypeCalc.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbbTypeCalc.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbbTypeCalc.DropDownWidth = 72;
            this.cbbTypeCalc.Location = new System.Drawing.Point(105, 15);
            this.cbbTypeCalc.Name = "cbbTypeCalc";
            this.cbbTypeCalc.Size = new System.Drawing.Size(397, 21);
            this.cbbTypeCalc.TabIndex = 99;
            this.cbbTypeCalc.SelectedIndexChanged += new System.EventHandler(this.cbbTypeCalc_SelectedIndexChanged);
            // 
            // lblDr
            // 
            this.lblDr.Location = new System.Drawing.Point(10, 15);
            this.lblDr.Name = "lblDr";
            this.lblDr.Size = new System.Drawing.Size(87, 20);
            this.lblDr.TabIndex = 98;
            this.lblDr.Values.Text = "Направление";
            // 
            // lEICCode
            // 
            this.lEICCode.Location = new System.Drawing.Point(12, 65);
            this.lEICCode.Name = "lEICCode";
            this.lEICCode.Size = new System.Drawing.Size(53, 20);
            this.lEICCode.TabIndex = 81;
            this.lEICCode.Values.Text = "EIC-код";
            // 
            // edEICCode
            // 
            this.edEICCode.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.edEICCode.BackColor = System.Drawing.SystemColors.Window;
            this.edEICCode.Location = new System.Drawing.Point(99, 65);
            this.edEICCode.MaxLength = 16;
            this.edEICCode.Name = "edEICCode";
            this.edEICCode.Size = new System.Drawing.Size(431, 23);
            this.edEICCode.TabIndex = 2;
            this.edEICCode.TextChanged += new System.EventHandler(this.edEICCode_TextChanged);
            this.edEICCode.Enter += new System.EventHandler(this.edEICCode_Enter);
            this.edEICCode.Leave += new System.EventHandler(this.edEICCode_Leave);
            // 
            // cbbGraphType
            // 
            this.cbbGraphType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbbGraphType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbbGraphType.DropDownWidth = 115;
            this.cbbGraphType.FormattingEnabled = true;
            this.cbbGraphType.Location = new System.Drawing.Point(99, 91);
            this.cbbGraphType.Name = "cbbGraphType";
            this.cbbGraphType.Size = new System.Drawing.Size(431, 21);
            this.cbbGraphType.TabIndex = 3;
            // 
            // lblGraphType
            // 
            this.lblGraphType.Location = new System.Drawing.Point(12, 91);
            this.lblGraphType.Name = "lblGraphType";
            this.lblGraphType.Size = new System.Drawing.Size(81, 20);
            this.lblGraphType.TabIndex = 58;
            this.lblGraphType.Values.Text = "Вид графика";
            // 
            // txtSortNum
            // 
            this.txtSortNum.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtSortNum.Location = new System.Drawing.Point(99, 13);
            this.txtSortNum.Name = "txtSortNum";
            this.txtSortNum.Size = new System.Drawing.Size(431, 23);
            this.txtSortNum.TabIndex = 0;
            // 
            // lblSortNum
            // 
            this.lblSortNum.Location = new System.Drawing.Point(12, 13);
            this.lblSortNum.Name = "lblSortNum";
            this.lblSortNum.Size = new System.Drawing.Size(47, 20);
            this.lblSortNum.TabIndex = 12;
            this.lblSortNum.Values.Text = "№ п/п";
            // 
            // txtName
            // 
            this.txtName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtName.Location = new System.Drawing.Point(99, 39);
            this.txtName.Name = "txtName";
            this.txtName.Size = new System.Drawing.Size(431, 23);
            this.txtName.TabIndex = 1;
            // 
            // lName
            // 
            this.lName.Location = new System.Drawing.Point(12, 39);
            this.lName.Name = "lName";
            this.lName.Size = new System.Drawing.Size(65, 20);
            this.lName.TabIndex = 4;
            this.lName.Values.Text = "Название";
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(139, 8);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(109, 25);
            this.btnOK.TabIndex = 2;
            this.btnOK.Values.Image = ((System.Drawing.Image)(resources.GetObject("btnOK.Values.Image")));
            this.btnOK.Values.Text = "Добавить";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(268, 8);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(109, 25);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Values.Image = ((System.Drawing.Image)(resources.GetObject("btnCancel.Values.Image")));
            this.btnCancel.Values.Text = "Отмена";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // TC
            // 
            this.TC.Button.CloseButtonDisplay = ComponentFactory.Krypton.Navigator.ButtonDisplay.Hide;
            this.TC.Button.ContextButtonDisplay = ComponentFactory.Krypton.Navigator.ButtonDisplay.Hide;
            this.TC.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TC.Location = new System.Drawing.Point(0, 0);
            this.TC.Margin = new System.Windows.Forms.Padding(0);
            this.TC.Name = "TC";
            this.TC.Pages.AddRange(new ComponentFactory.Krypton.Navigator.KryptonPage[] {
            this.tabMain,
            this.tabOptions,
            this.tabParams});
            this.TC.SelectedIndex = 0;
            this.TC.Size = new System.Drawing.Size(541, 324);
            this.TC.TabIndex = 1;
            // 
            // tabMain
            // 
            this.tabMain.AutoHiddenSlideSize = new System.Drawing.Size(200, 200);
            this.tabMain.Controls.Add(this.panMain);
            this.tabMain.Flags = 65534;
            this.tabMain.LastVisibleSet = true;
            this.tabMain.Margin = new System.Windows.Forms.Padding(0);
            this.tabMain.MinimumSize = new System.Drawing.Size(50, 50);
            this.tabMain.Name = "tabMain";
            this.tabMain.Size = new System.Drawing.Size(539, 297);
            this.tabMain.Text = "Основные";
            this.tabMain.ToolTipTitle = "Page ToolTip";
            this.tabMain.UniqueName = "51D2A32DF7DE4C456194EB1D3CCDF3EB";
            // 
            // tabOptions
            // 
            this.tabOptions.AutoHiddenSlideSize = new System.Drawing.Size(200, 200);
            this.tabOptions.Controls.Add(this.kryptonPanel5);
            this.tabOptions.Flags = 65534;
            this.tabOptions.LastVisibleSet = true;
            this.tabOptions.MinimumSize = new System.Drawing.Size(50, 50);
            this.tabOptions.Name = "tabOptions";
            this.tabOptions.Padding = new System.Windows.Forms.Padding(3);
            this.tabOptions.Size = new System.Drawing.Size(539, 297);
            this.tabOptions.Text = "Настройки";
            this.tabOptions.ToolTipTitle = "Page ToolTip";
            this.tabOptions.UniqueName = "6E89C1B36BB34157F0B06E0453D9D025";
            // 
            // kryptonPanel5
            // 
            this.kryptonPanel5.Controls.Add(this.grbNEK);
            this.kryptonPanel5.Controls.Add(this.lblFixedDay);
            this.kryptonPanel5.Controls.Add(this.txtFixedDay);
            this.kryptonPanel5.Controls.Add(this.chbIsFixed);
            this.kryptonPanel5.Controls.Add(this.btDelData);
            this.kryptonPanel5.Controls.Add(this.cbFMode);
            this.kryptonPanel5.Controls.Add(this.lFMode);
            this.kryptonPanel5.Controls.Add(this.edRoundKoef);
            this.kryptonPanel5.Controls.Add(this.lRoundKoef);
            this.kryptonPanel5.Controls.Add(this.lRoundMode);
            this.kryptonPanel5.Controls.Add(this.cbRoundMode);
            this.kryptonPanel5.Controls.Add(this.lPeriod);
            this.kryptonPanel5.Controls.Add(this.cbPeriod);
            this.kryptonPanel5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.kryptonPanel5.Location = new System.Drawing.Point(3, 3);
            this.kryptonPanel5.Name = "kryptonPanel5";
            this.kryptonPanel5.Size = new System.Drawing.Size(533, 291);
            this.kryptonPanel5.TabIndex = 1;
            // 
            // grbNEK
            // 
            this.grbNEK.BackColor = System.Drawing.Color.Transparent;
            this.grbNEK.Controls.Add(this.grbNEKDrIn);
            this.grbNEK.Controls.Add(this.grbNEKDrOut);
            this.grbNEK.Location = new System.Drawing.Point(12, 145);
            this.grbNEK.Name = "grbNEK";
            this.grbNEK.Size = new System.Drawing.Size(390, 50);
            this.grbNEK.TabIndex = 102;
            this.grbNEK.TabStop = false;
            this.grbNEK.Text = "Направления НЕК";
            // 
            // grbNEKDrIn
            // 
            this.grbNEKDrIn.Controls.Add(this.rbtNEKAmIn);
            this.grbNEKDrIn.Controls.Add(this.rbtNEKApIn);
            this.grbNEKDrIn.Location = new System.Drawing.Point(184, 9);
            this.grbNEKDrIn.Name = "grbNEKDrIn";
            this.grbNEKDrIn.Size = new System.Drawing.Size(85, 33);
            this.grbNEKDrIn.TabIndex = 99;
            this.grbNEKDrIn.TabStop = false;
            this.grbNEKDrIn.Text = "IN";
            // 
            // rbtNEKAmIn
            // 
            this.rbtNEKAmIn.Checked = true;
            this.rbtNEKAmIn.Location = new System.Drawing.Point(45, 11);
            this.rbtNEKAmIn.Name = "rbtNEKAmIn";
            this.rbtNEKAmIn.Size = new System.Drawing.Size(35, 20);
            this.rbtNEKAmIn.TabIndex = 97;
            this.rbtNEKAmIn.Values.Text = "A-";
            // 
            // rbtNEKApIn
            // 
            this.rbtNEKApIn.Location = new System.Drawing.Point(6, 11);
            this.rbtNEKApIn.Name = "rbtNEKApIn";
            this.rbtNEKApIn.Size = new System.Drawing.Size(39, 20);
            this.rbtNEKApIn.TabIndex = 96;
            this.rbtNEKApIn.Values.Text = "A+";
            this.rbtNEKApIn.CheckedChanged += new System.EventHandler(this.rbtNEKApIn_CheckedChanged);
            // 
            // grbNEKDrOut
            // 
            this.grbNEKDrOut.Controls.Add(this.rbtNEKApOut);
            this.grbNEKDrOut.Controls.Add(this.rbtNEKAmOut);
            this.grbNEKDrOut.Location = new System.Drawing.Point(289, 9);
            this.grbNEKDrOut.Name = "grbNEKDrOut";
            this.grbNEKDrOut.Size = new System.Drawing.Size(85, 33);
            this.grbNEKDrOut.TabIndex = 98;
            this.grbNEKDrOut.TabStop = false;
            this.grbNEKDrOut.Text = "OUT";
            // 
            // rbtNEKApOut
            // 
            this.rbtNEKApOut.Checked = true;
            this.rbtNEKApOut.Location = new System.Drawing.Point(6, 11);
            this.rbtNEKApOut.Name = "rbtNEKApOut";
            this.rbtNEKApOut.Size = new System.Drawing.Size(39, 20);
            this.rbtNEKApOut.TabIndex = 94;
            this.rbtNEKApOut.Values.Text = "A+";
            this.rbtNEKApOut.CheckedChanged += new System.EventHandler(this.rbtNEKApOut_CheckedChanged);
            // 
            // rbtNEKAmOut
            // 
            this.rbtNEKAmOut.Location = new System.Drawing.Point(45, 11);
            this.rbtNEKAmOut.Name = "rbtNEKAmOut";
            this.rbtNEKAmOut.Size = new System.Drawing.Size(35, 20);
            this.rbtNEKAmOut.TabIndex = 95;
            this.rbtNEKAmOut.Values.Text = "A-";
            // 
            // lblFixedDay
            // 
            this.lblFixedDay.Location = new System.Drawing.Point(208, 119);
            this.lblFixedDay.Name = "lblFixedDay";
            this.lblFixedDay.Size = new System.Drawing.Size(165, 20);
            this.lblFixedDay.TabIndex = 101;
            this.lblFixedDay.Values.Text = "Данные зафиксированы до";
            this.lblFixedDay.Visible = false;
            // 
            // txtFixedDay
            // 
            this.txtFixedDay.BackColor = System.Drawing.SystemColors.Window;
            this.txtFixedDay.Enabled = false;
            this.txtFixedDay.Location = new System.Drawing.Point(379, 116);
            this.txtFixedDay.Name = "txtFixedDay";
            this.txtFixedDay.Size = new System.Drawing.Size(136, 23);
            this.txtFixedDay.TabIndex = 100;
            this.txtFixedDay.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.txtFixedDay.Visible = false;
            // 
            // chbIsFixed
            // 
            this.chbIsFixed.Location = new System.Drawing.Point(6, 119);
            this.chbIsFixed.Name = "chbIsFixed";
            this.chbIsFixed.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.chbIsFixed.Size = new System.Drawing.Size(193, 20);
            this.chbIsFixed.TabIndex = 52;
            this.chbIsFixed.Values.Text = "Проводить фиксацию данных";
            this.chbIsFixed.CheckedChanged += new System.EventHandler(this.chbIsFixed_CheckedChanged);
            // 
            // btDelData
            // 
            this.btDelData.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.StackItem;
            this.btDelData.Enabled = false;
            this.btDelData.Location = new System.Drawing.Point(12, 201);
            this.btDelData.Name = "btDelData";
            this.btDelData.Size = new System.Drawing.Size(145, 24);
            this.btDelData.StateCommon.Back.Color1 = System.Drawing.Color.Gold;
            this.btDelData.StateNormal.Content.ShortText.TextH = ComponentFactory.Krypton.Toolkit.PaletteRelativeAlign.Near;
            this.btDelData.TabIndex = 51;
            this.btDelData.Values.Text = "Удаление данных ...";
            this.btDelData.Visible = false;
            // 
            // cbFMode
            // 
            this.cbFMode.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbFMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbFMode.DropDownWidth = 57;
            this.cbFMode.Items.AddRange(new object[] {
            "0 авт",
            "1 ручн",
            "2 до текущих суток"});
            this.cbFMode.Location = new System.Drawing.Point(190, 89);
            this.cbFMode.Name = "cbFMode";
            this.cbFMode.Size = new System.Drawing.Size(331, 21);
            this.cbFMode.TabIndex = 50;
            // 
            // lFMode
            // 
            this.lFMode.Location = new System.Drawing.Point(6, 89);
            this.lFMode.Name = "lFMode";
            this.lFMode.Size = new System.Drawing.Size(104, 20);
            this.lFMode.TabIndex = 49;
            this.lFMode.Values.Text = "Режим расчетов";
            // 
            // edRoundKoef
            // 
            this.edRoundKoef.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.edRoundKoef.Location = new System.Drawing.Point(191, 60);
            this.edRoundKoef.Name = "edRoundKoef";
            this.edRoundKoef.Size = new System.Drawing.Size(330, 23);
            this.edRoundKoef.TabIndex = 48;
            this.edRoundKoef.Text = "1";
            // 
            // lRoundKoef
            // 
            this.lRoundKoef.Location = new System.Drawing.Point(6, 63);
            this.lRoundKoef.Name = "lRoundKoef";
            this.lRoundKoef.Size = new System.Drawing.Size(156, 20);
            this.lRoundKoef.TabIndex = 47;
            this.lRoundKoef.Values.Text = "Коэффициент округления";
            // 
            // lRoundMode
            // 
            this.lRoundMode.Location = new System.Drawing.Point(6, 33);
            this.lRoundMode.Name = "lRoundMode";
            this.lRoundMode.Size = new System.Drawing.Size(78, 20);
            this.lRoundMode.TabIndex = 46;
            this.lRoundMode.Values.Text = "Округление";
            // 
            // cbRoundMode
            // 
            this.cbRoundMode.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbRoundMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbRoundMode.DropDownWidth = 250;
            this.cbRoundMode.Items.AddRange(new object[] {
            "Без округления",
            "Округление с переносом",
            "Перенос в рамках дня",
            "Округление с переносом (только день)",
            "Перенос в рамках дня (не превышающий)",
            "Перенос в рамках дня (банковский)",
            "Перенос в рамках дня с отрицательными (не превышающий)"});
            this.cbRoundMode.Location = new System.Drawing.Point(90, 33);
            this.cbRoundMode.Name = "cbRoundMode";
            this.cbRoundMode.Size = new System.Drawing.Size(431, 21);
            this.cbRoundMode.TabIndex = 45;
            // 
            // lPeriod
            // 
            this.lPeriod.Location = new System.Drawing.Point(6, 6);
            this.lPeriod.Name = "lPeriod";
            this.lPeriod.Size = new System.Drawing.Size(180, 20);
            this.lPeriod.TabIndex = 44;
            this.lPeriod.Values.Text = "Период интеграции формулы";
            // 
            // cbPeriod
            // 
            this.cbPeriod.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbPeriod.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbPeriod.DropDownWidth = 57;
            this.cbPeriod.Location = new System.Drawing.Point(190, 6);
            this.cbPeriod.Name = "cbPeriod";
            this.cbPeriod.Size = new System.Drawing.Size(331, 21);
            this.cbPeriod.TabIndex = 43;
            // 
            // tabParams
            // 
            this.tabParams.AutoHiddenSlideSize = new System.Drawing.Size(200, 200);
            this.tabParams.Controls.Add(this.addNodeParams);
            this.tabParams.Flags = 65534;
            this.tabParams.LastVisibleSet = true;
            this.tabParams.Margin = new System.Windows.Forms.Padding(0);
            this.tabParams.MinimumSize = new System.Drawing.Size(50, 50);
            this.tabParams.Name = "tabParams";
            this.tabParams.Size = new System.Drawing.Size(539, 297);
            this.tabParams.Text = "Доп. параметры";
            this.tabParams.ToolTipTitle = "Page ToolTip";
            this.tabParams.UniqueName = "38435ABC4E3643CE2BB100FCCADA5321";
            // 
            // addNodeParams
            // 
            this.addNodeParams.Dm = null;
            this.addNodeParams.Dock = System.Windows.Forms.DockStyle.Fill;
            this.addNodeParams.EtypeParam = null;
            this.addNodeParams.Location = new System.Drawing.Point(0, 0);
            this.addNodeParams.Name = "addNodeParams";
            this.addNodeParams.NodeId = 0;
            this.addNodeParams.Size = new System.Drawing.Size(539, 297);
            this.addNodeParams.TabIndex = 0;
            this.addNodeParams.TypeDenom = null;
            // 
            // panForm
            // 
            this.panForm.Controls.Add(this.TC);
            this.panForm.Controls.Add(this.bPanel);
            this.panForm.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panForm.Location = new System.Drawing.Point(0, 0);
            this.panForm.Name = "panForm";
            this.panForm.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.GridClassic;
            this.panForm.Size = new System.Drawing.Size(541, 367);
            this.panForm.TabIndex = 2;
            // 
            // bPanel
            // 
            this.bPanel.Controls.Add(this.btnOK);
            this.bPanel.Controls.Add(this.btnCancel);
            this.bPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.bPanel.Location = new System.Drawing.Point(0, 324);
            this.bPanel.Name = "bPanel";
            this.bPanel.Size = new System.Drawing.Size(541, 43);
            this.bPanel.TabIndex = 3;
            // 
            // AddCalcData
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(541, 367);
            this.Controls.Add(this.panForm);
            this.Icon = global::ARM.Properties.Resources.ConfIcon;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(340, 330);
            this.Name = "AddCalcData";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Новый расчетный параметр";
            this.Load += new System.EventHandler(this.AddCalcData_Load);
            this.Shown += new System.EventHandler(this.AddCalcData_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.panMain)).EndInit();
            this.panMain.ResumeLayout(false);
            this.panMain.PerformLayout();
            this.gbSelector.ResumeLayout(false);
            this.gbSelector.PerformLayout();
            this.gbChannels.ResumeLayout(false);
            this.gbChannels.PerformLayout();
            this.gbAllChannels.ResumeLayout(false);
            this.gbAllChannels.PerformLayout();
            this.gbDirection.ResumeLayout(false);
            this.gbDirection.PerformLayout();
            this.grbDrIn.ResumeLayout(false);
            this.grbDrIn.PerformLayout();
            this.grbDrOut.ResumeLayout(false);
            this.grbDrOut.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbbTypeCalc)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbbGraphType)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.TC)).EndInit();
            this.TC.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.tabMain)).EndInit();
            this.tabMain.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.tabOptions)).EndInit();
            this.tabOptions.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel5)).EndInit();
            this.kryptonPanel5.ResumeLayout(false);
            this.kryptonPanel5.PerformLayout();
            this.grbNEK.ResumeLayout(false);
            this.grbNEKDrIn.ResumeLayout(false);
            this.grbNEKDrIn.PerformLayout();
            this.grbNEKDrOut.ResumeLayout(false);
            this.grbNEKDrOut.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbFMode)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbRoundMode)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbPeriod)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tabParams)).EndInit();
            this.tabParams.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panForm)).EndInit();
            this.panForm.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.bPanel)).EndInit();
            this.bPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private ComponentFactory.Krypton.Toolkit.KryptonPanel panMain;

        private ComponentFactory.Krypton.Toolkit.KryptonButton btnOK;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnCancel;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lName;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lblChannel;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox txtName;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox txtChannel;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnChooseChannel;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox txtSortNum;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lblSortNum;
        private ComponentFactory.Krypton.Navigator.KryptonNavigator TC;
        private ComponentFactory.Krypton.Navigator.KryptonPage tabMain;
        private ComponentFactory.Krypton.Navigator.KryptonPage tabParams;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel panForm;
        private AddNodeParams addNodeParams;
        private ComponentFactory.Krypton.Toolkit.KryptonComboBox cbbGraphType;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lblGraphType;
        private ComponentFactory.Krypton.Navigator.KryptonPage tabOptions;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel5;
        private ComponentFactory.Krypton.Toolkit.KryptonComboBox cbFMode;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lFMode;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox edRoundKoef;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lRoundKoef;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lRoundMode;
        private ComponentFactory.Krypton.Toolkit.KryptonComboBox cbRoundMode;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lPeriod;
        private ComponentFactory.Krypton.Toolkit.KryptonComboBox cbPeriod;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lEICCode;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox edEICCode;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btDelData;
        private ComponentFactory.Krypton.Toolkit.KryptonRadioButton rbChannels;
        private ComponentFactory.Krypton.Toolkit.KryptonRadioButton rbDirection;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lblDr;
        private ComponentFactory.Krypton.Toolkit.KryptonRadioButton rbAllChannels;
        private System.Windows.Forms.GroupBox gbSelector;
        private System.Windows.Forms.Panel gbDirection;
        private System.Windows.Forms.Panel gbAllChannels;
        private System.Windows.Forms.Panel gbChannels;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lblChanells;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbRm;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbRp;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbAm;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbAp;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel bPanel;
        private ComponentFactory.Krypton.Toolkit.KryptonComboBox cbbTypeCalc;
        private System.Windows.Forms.GroupBox grbDrIn;
        private ComponentFactory.Krypton.Toolkit.KryptonRadioButton rbtAmIn;
        private ComponentFactory.Krypton.Toolkit.KryptonRadioButton rbtApIn;
        private System.Windows.Forms.GroupBox grbDrOut;
        private ComponentFactory.Krypton.Toolkit.KryptonRadioButton rbtApOut;
        private ComponentFactory.Krypton.Toolkit.KryptonRadioButton rbtAmOut;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox chbIsFixed;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox txtFixedDay;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lblFixedDay;
        private System.Windows.Forms.GroupBox grbNEK;
        private System.Windows.Forms.GroupBox grbNEKDrIn;
        private ComponentFactory.Krypton.Toolkit.KryptonRadioButton rbtNEKAmIn;
        private ComponentFactory.Krypton.Toolkit.KryptonRadioButton rbtNEKApIn;
        private System.Windows.Forms.GroupBox grbNEKDrOut;
        private ComponentFactory.Krypton.Toolkit.KryptonRadioButton rbtNEKApOut;
        private ComponentFactory.Krypton.Toolkit.KryptonRadioButton rbtNEKAmOut;
    }
}
