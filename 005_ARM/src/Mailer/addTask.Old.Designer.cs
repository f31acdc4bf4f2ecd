using ARM;
using ComponentFactory.Krypton.Toolkit;
namespace Mailer
{
    partial class addTask
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private KryptonButton kryptonButton1;
        private KryptonLabel kryptonLabel8;
        private KryptonLabel kryptonLabel7;
        private KryptonLabel kryptonLabel6;
        private KryptonLabel kryptonLabel5;
        private KryptonLabel kryptonLabel4;
        private KryptonLabel kryptonLabel3;
        private KryptonLabel kryptonLabel2;
        private KryptonLabel kryptonLabel1;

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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(addTask));
            this.kryptonButton1 = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.kryptonLabel8 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonLabel7 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonLabel6 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonLabel5 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonLabel4 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonLabel3 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonLabel2 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonLabel1 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonPanel1 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.TC = new System.Windows.Forms.TabControl();
            this.tsMain = new System.Windows.Forms.TabPage();
            this.panMain = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.txtSortNum = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.lblSortNum = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.cbbMaketClass = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.kryptonLabel12 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.lblDirection = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.txtObjectID = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.kryptonLabel9 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.btMakeMask = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.txtFileMask = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.label5 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.chbIsActive = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.txtTaskName = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.cbbMaketTypes = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.cbbTransportType = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.label19 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.label3 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.label1 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.label2 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.tsMaket = new System.Windows.Forms.TabPage();
            this.s = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.chbForecast = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.lblTextEncoding = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.cbbTextEncoding = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.txtNullValue = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.lblNullValue = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.chbAutoCompensation = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.cbbLossesUseType = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.chbWithout49_50HalfHour = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.chbFullDataSending = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.groupBox14 = new System.Windows.Forms.GroupBox();
            this.rbtMWt = new ComponentFactory.Krypton.Toolkit.KryptonRadioButton();
            this.rbtKWt = new ComponentFactory.Krypton.Toolkit.KryptonRadioButton();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.chbFinalColon = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.chbFinalCR = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.txtDateMask = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.txtZeroValue = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.txtDecimalSeparator = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.label40 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.label16 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.label39 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.chbRevertDr = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.chbKoef = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.tsRound = new System.Windows.Forms.TabPage();
            this.panNumbers = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.groupBox15 = new System.Windows.Forms.GroupBox();
            this.kryptonLabel10 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.nudRoundPlace = new ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown();
            this.kryptonLabel11 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.cbbRoundType = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.txtNumberMask = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.label18 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.tsDirections = new System.Windows.Forms.TabPage();
            this.panDir = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.grbSourceType = new System.Windows.Forms.GroupBox();
            this.cbbSourceType = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.kcbNonUseRawIDasGroupID = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.grbQMask = new System.Windows.Forms.GroupBox();
            this.nudRFour = new ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown();
            this.nudRThree = new ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown();
            this.nudRTwo = new ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown();
            this.nudROne = new ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown();
            this.chbRFour = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.chbRThree = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.chbRTwo = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.chbROne = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.grbDrMask = new System.Windows.Forms.GroupBox();
            this.nudDirRMinus = new ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown();
            this.nudDirRPlus = new ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown();
            this.nudDirAMinus = new ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown();
            this.nudDirAPlus = new ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown();
            this.chbDirRMinus = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.chbDirRPlus = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.chbDirAMinus = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.chbDirAPlus = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.tsEmail = new System.Windows.Forms.TabPage();
            this.panEmail = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.btnTextInbody = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.textEmailInbody = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.lblEmailInbodyText = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.btnSubjectMask = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btnTestEmail = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.txtEmailSubject = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.label6 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.btnCopyAddresses = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btnPasteAddresses = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btnRemoveEmail = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.lstEmailReceivers = new ComponentFactory.Krypton.Toolkit.KryptonListBox();
            this.btnAddEmail = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.txtEmailReceiver = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.tsComplicatedMaket = new System.Windows.Forms.TabPage();
            this.kryptonPanel2 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.kcbComplicatedMaketLeader = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.gbComplicatedMakets = new System.Windows.Forms.GroupBox();
            this.kryptonPanel3 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.kdgwSlaveList = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.cMark = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.cId = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cNumInList = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cTaskName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.kbCMDel = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.kbCMAdd = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.tsESign = new System.Windows.Forms.TabPage();
            this.pEcp = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.lUsedSign = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.btSelESign = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.edESign = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.cbUseESign = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.btnCancel = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btnOK = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.ttNumberMask = new System.Windows.Forms.ToolTip(this.components);
            this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel1)).BeginInit();
            this.kryptonPanel1.SuspendLayout();
            this.TC.SuspendLayout();
            this.tsMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panMain)).BeginInit();
            this.panMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbbMaketClass)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbbMaketTypes)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbbTransportType)).BeginInit();
            this.tsMaket.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.s)).BeginInit();
            this.s.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbbTextEncoding)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbbLossesUseType)).BeginInit();
            this.groupBox14.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.tsRound.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panNumbers)).BeginInit();
            this.panNumbers.SuspendLayout();
            this.groupBox15.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbbRoundType)).BeginInit();
            this.tsDirections.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panDir)).BeginInit();
            this.panDir.SuspendLayout();
            this.grbSourceType.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbbSourceType)).BeginInit();
            this.grbQMask.SuspendLayout();
            this.grbDrMask.SuspendLayout();
            this.tsEmail.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panEmail)).BeginInit();
            this.panEmail.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.tsComplicatedMaket.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel2)).BeginInit();
            this.kryptonPanel2.SuspendLayout();
            this.gbComplicatedMakets.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel3)).BeginInit();
            this.kryptonPanel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kdgwSlaveList)).BeginInit();
            this.tsESign.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pEcp)).BeginInit();
            this.pEcp.SuspendLayout();
            this.SuspendLayout();
            // 
            // kryptonButton1
            // 
            this.kryptonButton1.Location = new System.Drawing.Point(282, 68);
            this.kryptonButton1.Name = "kryptonButton1";
            this.kryptonButton1.Size = new System.Drawing.Size(26, 22);
            this.kryptonButton1.TabIndex = 73;
            this.kryptonButton1.Values.Text = "...";
            // 
            // kryptonLabel8
            // 
            this.kryptonLabel8.Location = new System.Drawing.Point(9, 21);
            this.kryptonLabel8.Name = "kryptonLabel8";
            this.kryptonLabel8.Size = new System.Drawing.Size(30, 19);
            this.kryptonLabel8.TabIndex = 72;
            this.kryptonLabel8.Values.Text = "Код";
            // 
            // kryptonLabel7
            // 
            this.kryptonLabel7.Location = new System.Drawing.Point(8, 46);
            this.kryptonLabel7.Name = "kryptonLabel7";
            this.kryptonLabel7.Size = new System.Drawing.Size(60, 19);
            this.kryptonLabel7.TabIndex = 71;
            this.kryptonLabel7.Values.Text = "Название";
            // 
            // kryptonLabel6
            // 
            this.kryptonLabel6.Location = new System.Drawing.Point(8, 71);
            this.kryptonLabel6.Name = "kryptonLabel6";
            this.kryptonLabel6.Size = new System.Drawing.Size(71, 19);
            this.kryptonLabel6.TabIndex = 70;
            this.kryptonLabel6.Values.Text = "Тип учета";
            // 
            // kryptonLabel5
            // 
            this.kryptonLabel5.Location = new System.Drawing.Point(8, 94);
            this.kryptonLabel5.Name = "kryptonLabel5";
            this.kryptonLabel5.Size = new System.Drawing.Size(73, 19);
            this.kryptonLabel5.TabIndex = 69;
            this.kryptonLabel5.Values.Text = "КТ тока выс.";
            // 
            // kryptonLabel4
            // 
            this.kryptonLabel4.Location = new System.Drawing.Point(9, 120);
            this.kryptonLabel4.Name = "kryptonLabel4";
            this.kryptonLabel4.Size = new System.Drawing.Size(72, 19);
            this.kryptonLabel4.TabIndex = 68;
            this.kryptonLabel4.Values.Text = "КТ тока низ.";
            // 
            // kryptonLabel3
            // 
            this.kryptonLabel3.Location = new System.Drawing.Point(9, 146);
            this.kryptonLabel3.Name = "kryptonLabel3";
            this.kryptonLabel3.Size = new System.Drawing.Size(115, 19);
            this.kryptonLabel3.TabIndex = 67;
            this.kryptonLabel3.Values.Text = "КТ напряжения выс.";
            // 
            // kryptonLabel2
            // 
            this.kryptonLabel2.Location = new System.Drawing.Point(9, 172);
            this.kryptonLabel2.Name = "kryptonLabel2";
            this.kryptonLabel2.Size = new System.Drawing.Size(114, 19);
            this.kryptonLabel2.TabIndex = 66;
            this.kryptonLabel2.Values.Text = "КТ напряжения низ.";
            // 
            // kryptonLabel1
            // 
            this.kryptonLabel1.Location = new System.Drawing.Point(9, 198);
            this.kryptonLabel1.Name = "kryptonLabel1";
            this.kryptonLabel1.Size = new System.Drawing.Size(90, 19);
            this.kryptonLabel1.TabIndex = 65;
            this.kryptonLabel1.Values.Text = "Дата установки";
            // 
            // kryptonPanel1
            // 
            this.kryptonPanel1.Controls.Add(this.TC);
            this.kryptonPanel1.Controls.Add(this.btnCancel);
            this.kryptonPanel1.Controls.Add(this.btnOK);
            this.kryptonPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.kryptonPanel1.Location = new System.Drawing.Point(0, 0);
            this.kryptonPanel1.Name = "kryptonPanel1";
            this.kryptonPanel1.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.ControlClient;
            this.kryptonPanel1.Size = new System.Drawing.Size(425, 341);
            this.kryptonPanel1.TabIndex = 1;
            // 
            // TC
            // 
            this.TC.Controls.Add(this.tsMain);
            this.TC.Controls.Add(this.tsMaket);
            this.TC.Controls.Add(this.tsRound);
            this.TC.Controls.Add(this.tsDirections);
            this.TC.Controls.Add(this.tsEmail);
            this.TC.Controls.Add(this.tsComplicatedMaket);
            this.TC.Controls.Add(this.tsESign);
            this.TC.Dock = System.Windows.Forms.DockStyle.Top;
            this.TC.Location = new System.Drawing.Point(0, 0);
            this.TC.Name = "TC";
            this.TC.SelectedIndex = 0;
            this.TC.Size = new System.Drawing.Size(425, 299);
            this.TC.TabIndex = 25;
            // 
            // tsMain
            // 
            this.tsMain.Controls.Add(this.panMain);
            this.tsMain.Location = new System.Drawing.Point(4, 22);
            this.tsMain.Name = "tsMain";
            this.tsMain.Padding = new System.Windows.Forms.Padding(3);
            this.tsMain.Size = new System.Drawing.Size(417, 273);
            this.tsMain.TabIndex = 0;
            this.tsMain.Text = "Главные";
            this.tsMain.UseVisualStyleBackColor = true;
            // 
            // panMain
            // 
            this.panMain.Controls.Add(this.txtSortNum);
            this.panMain.Controls.Add(this.lblSortNum);
            this.panMain.Controls.Add(this.cbbMaketClass);
            this.panMain.Controls.Add(this.kryptonLabel12);
            this.panMain.Controls.Add(this.lblDirection);
            this.panMain.Controls.Add(this.txtObjectID);
            this.panMain.Controls.Add(this.kryptonLabel9);
            this.panMain.Controls.Add(this.btMakeMask);
            this.panMain.Controls.Add(this.txtFileMask);
            this.panMain.Controls.Add(this.label5);
            this.panMain.Controls.Add(this.chbIsActive);
            this.panMain.Controls.Add(this.txtTaskName);
            this.panMain.Controls.Add(this.cbbMaketTypes);
            this.panMain.Controls.Add(this.cbbTransportType);
            this.panMain.Controls.Add(this.label19);
            this.panMain.Controls.Add(this.label3);
            this.panMain.Controls.Add(this.label1);
            this.panMain.Controls.Add(this.label2);
            this.panMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panMain.Location = new System.Drawing.Point(3, 3);
            this.panMain.Name = "panMain";
            this.panMain.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.ControlClient;
            this.panMain.Size = new System.Drawing.Size(411, 267);
            this.panMain.TabIndex = 24;
            // 
            // txtSortNum
            // 
            this.txtSortNum.Location = new System.Drawing.Point(101, 195);
            this.txtSortNum.MaxLength = 50;
            this.txtSortNum.Name = "txtSortNum";
            this.txtSortNum.Size = new System.Drawing.Size(85, 23);
            this.txtSortNum.TabIndex = 63;
            // 
            // lblSortNum
            // 
            this.lblSortNum.Location = new System.Drawing.Point(5, 195);
            this.lblSortNum.Name = "lblSortNum";
            this.lblSortNum.Size = new System.Drawing.Size(47, 20);
            this.lblSortNum.TabIndex = 62;
            this.lblSortNum.Values.Text = "№ п/п";
            // 
            // cbbMaketClass
            // 
            this.cbbMaketClass.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbbMaketClass.DropDownWidth = 67;
            this.cbbMaketClass.FormattingEnabled = true;
            this.cbbMaketClass.Location = new System.Drawing.Point(101, 40);
            this.cbbMaketClass.Name = "cbbMaketClass";
            this.cbbMaketClass.Size = new System.Drawing.Size(177, 21);
            this.cbbMaketClass.TabIndex = 61;
            this.cbbMaketClass.SelectionChangeCommitted += new System.EventHandler(this.cbbMaketClass_SelectionChangeCommitted);
            // 
            // kryptonLabel12
            // 
            this.kryptonLabel12.Location = new System.Drawing.Point(5, 40);
            this.kryptonLabel12.Name = "kryptonLabel12";
            this.kryptonLabel12.Size = new System.Drawing.Size(74, 20);
            this.kryptonLabel12.TabIndex = 60;
            this.kryptonLabel12.Values.Text = "Класс типа:";
            // 
            // lblDirection
            // 
            this.lblDirection.Location = new System.Drawing.Point(330, 102);
            this.lblDirection.Name = "lblDirection";
            this.lblDirection.Size = new System.Drawing.Size(65, 20);
            this.lblDirection.TabIndex = 59;
            this.lblDirection.Values.Text = "Отправка";
            // 
            // txtObjectID
            // 
            this.txtObjectID.Location = new System.Drawing.Point(101, 164);
            this.txtObjectID.MaxLength = 30;
            this.txtObjectID.Name = "txtObjectID";
            this.txtObjectID.Size = new System.Drawing.Size(296, 23);
            this.txtObjectID.TabIndex = 52;
            this.txtObjectID.TextChanged += new System.EventHandler(this.txtFileMaskTaskName_TextChanged);
            this.txtObjectID.KeyUp += new System.Windows.Forms.KeyEventHandler(this.txtObjectID_KeyUp);
            // 
            // kryptonLabel9
            // 
            this.kryptonLabel9.Location = new System.Drawing.Point(5, 164);
            this.kryptonLabel9.Name = "kryptonLabel9";
            this.kryptonLabel9.Size = new System.Drawing.Size(82, 20);
            this.kryptonLabel9.TabIndex = 57;
            this.kryptonLabel9.Values.Text = "Код обьекта:";
            // 
            // btMakeMask
            // 
            this.btMakeMask.Location = new System.Drawing.Point(371, 132);
            this.btMakeMask.Name = "btMakeMask";
            this.btMakeMask.Size = new System.Drawing.Size(26, 24);
            this.btMakeMask.TabIndex = 51;
            this.btMakeMask.Values.Text = "...";
            this.btMakeMask.Click += new System.EventHandler(this.btMakeMask_Click);
            // 
            // txtFileMask
            // 
            this.txtFileMask.Location = new System.Drawing.Point(101, 133);
            this.txtFileMask.MaxLength = 100;
            this.txtFileMask.Name = "txtFileMask";
            this.txtFileMask.Size = new System.Drawing.Size(272, 23);
            this.txtFileMask.TabIndex = 50;
            this.txtFileMask.TextChanged += new System.EventHandler(this.txtFileMaskTaskName_TextChanged);
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(5, 133);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(87, 20);
            this.label5.TabIndex = 53;
            this.label5.Values.Text = "Маска файла:";
            // 
            // chbIsActive
            // 
            this.chbIsActive.Location = new System.Drawing.Point(284, 70);
            this.chbIsActive.Name = "chbIsActive";
            this.chbIsActive.Size = new System.Drawing.Size(111, 20);
            this.chbIsActive.TabIndex = 53;
            this.chbIsActive.Values.Text = "Задача активна";
            // 
            // txtTaskName
            // 
            this.txtTaskName.Location = new System.Drawing.Point(101, 9);
            this.txtTaskName.MaxLength = 50;
            this.txtTaskName.Name = "txtTaskName";
            this.txtTaskName.Size = new System.Drawing.Size(296, 23);
            this.txtTaskName.TabIndex = 47;
            this.txtTaskName.TextChanged += new System.EventHandler(this.txtFileMaskTaskName_TextChanged);
            // 
            // cbbMaketTypes
            // 
            this.cbbMaketTypes.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbbMaketTypes.DropDownWidth = 67;
            this.cbbMaketTypes.FormattingEnabled = true;
            this.cbbMaketTypes.Location = new System.Drawing.Point(101, 70);
            this.cbbMaketTypes.Name = "cbbMaketTypes";
            this.cbbMaketTypes.Size = new System.Drawing.Size(177, 21);
            this.cbbMaketTypes.TabIndex = 48;
            this.cbbMaketTypes.SelectedIndexChanged += new System.EventHandler(this.cbbMaketTypes_SelectedIndexChanged_1);
            this.cbbMaketTypes.SelectionChangeCommitted += new System.EventHandler(this.cbbMaketTypes_SelectionChangeCommitted);
            // 
            // cbbTransportType
            // 
            this.cbbTransportType.DisplayMember = "0";
            this.cbbTransportType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbbTransportType.DropDownWidth = 128;
            this.cbbTransportType.FormattingEnabled = true;
            this.cbbTransportType.Location = new System.Drawing.Point(101, 101);
            this.cbbTransportType.Name = "cbbTransportType";
            this.cbbTransportType.Size = new System.Drawing.Size(142, 21);
            this.cbbTransportType.TabIndex = 49;
            this.cbbTransportType.ValueMember = "0";
            this.cbbTransportType.SelectionChangeCommitted += new System.EventHandler(this.cbbTransportType_SelectionChangeCommitted);
            // 
            // label19
            // 
            this.label19.Location = new System.Drawing.Point(249, 102);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(89, 20);
            this.label19.TabIndex = 55;
            this.label19.Values.Text = "Направление:";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(5, 70);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(76, 20);
            this.label3.TabIndex = 50;
            this.label3.Values.Text = "Тип макета:";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(5, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(67, 20);
            this.label1.TabIndex = 46;
            this.label1.Values.Text = "Название:";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(5, 102);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(73, 20);
            this.label2.TabIndex = 48;
            this.label2.Values.Text = "Транспорт:";
            // 
            // tsMaket
            // 
            this.tsMaket.Controls.Add(this.s);
            this.tsMaket.Location = new System.Drawing.Point(4, 22);
            this.tsMaket.Name = "tsMaket";
            this.tsMaket.Padding = new System.Windows.Forms.Padding(3);
            this.tsMaket.Size = new System.Drawing.Size(417, 273);
            this.tsMaket.TabIndex = 1;
            this.tsMaket.Text = "Макет";
            this.tsMaket.UseVisualStyleBackColor = true;
            // 
            // s
            // 
            this.s.Controls.Add(this.chbForecast);
            this.s.Controls.Add(this.lblTextEncoding);
            this.s.Controls.Add(this.cbbTextEncoding);
            this.s.Controls.Add(this.txtNullValue);
            this.s.Controls.Add(this.lblNullValue);
            this.s.Controls.Add(this.chbAutoCompensation);
            this.s.Controls.Add(this.cbbLossesUseType);
            this.s.Controls.Add(this.chbWithout49_50HalfHour);
            this.s.Controls.Add(this.chbFullDataSending);
            this.s.Controls.Add(this.groupBox14);
            this.s.Controls.Add(this.groupBox5);
            this.s.Controls.Add(this.txtDateMask);
            this.s.Controls.Add(this.txtZeroValue);
            this.s.Controls.Add(this.txtDecimalSeparator);
            this.s.Controls.Add(this.label40);
            this.s.Controls.Add(this.label16);
            this.s.Controls.Add(this.label39);
            this.s.Controls.Add(this.chbRevertDr);
            this.s.Controls.Add(this.chbKoef);
            this.s.Dock = System.Windows.Forms.DockStyle.Fill;
            this.s.Location = new System.Drawing.Point(3, 3);
            this.s.Name = "s";
            this.s.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.ControlClient;
            this.s.Size = new System.Drawing.Size(411, 267);
            this.s.TabIndex = 25;
            // 
            // chbForecast
            // 
            this.chbForecast.Location = new System.Drawing.Point(10, 207);
            this.chbForecast.Name = "chbForecast";
            this.chbForecast.Size = new System.Drawing.Size(71, 20);
            this.chbForecast.TabIndex = 67;
            this.chbForecast.Values.Text = "Прогноз";
            // 
            // lblTextEncoding
            // 
            this.lblTextEncoding.Location = new System.Drawing.Point(10, 246);
            this.lblTextEncoding.Margin = new System.Windows.Forms.Padding(0);
            this.lblTextEncoding.Name = "lblTextEncoding";
            this.lblTextEncoding.Size = new System.Drawing.Size(69, 20);
            this.lblTextEncoding.TabIndex = 66;
            this.lblTextEncoding.Values.Text = "CodePage:";
            // 
            // cbbTextEncoding
            // 
            this.cbbTextEncoding.DisplayMember = "Value";
            this.cbbTextEncoding.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbbTextEncoding.DropDownWidth = 121;
            this.cbbTextEncoding.Items.AddRange(new object[] {
            "1251",
            "1252"});
            this.cbbTextEncoding.Location = new System.Drawing.Point(228, 245);
            this.cbbTextEncoding.Name = "cbbTextEncoding";
            this.cbbTextEncoding.Size = new System.Drawing.Size(143, 21);
            this.cbbTextEncoding.TabIndex = 65;
            this.cbbTextEncoding.ValueMember = "Key";
            this.cbbTextEncoding.Visible = false;
            // 
            // txtNullValue
            // 
            this.txtNullValue.Location = new System.Drawing.Point(228, 184);
            this.txtNullValue.Margin = new System.Windows.Forms.Padding(0);
            this.txtNullValue.Name = "txtNullValue";
            this.txtNullValue.Size = new System.Drawing.Size(143, 23);
            this.txtNullValue.TabIndex = 34;
            // 
            // lblNullValue
            // 
            this.lblNullValue.Location = new System.Drawing.Point(10, 184);
            this.lblNullValue.Margin = new System.Windows.Forms.Padding(0);
            this.lblNullValue.Name = "lblNullValue";
            this.lblNullValue.Size = new System.Drawing.Size(203, 20);
            this.lblNullValue.TabIndex = 35;
            this.lblNullValue.Values.Text = "Представление пустого значения:";
            // 
            // chbAutoCompensation
            // 
            this.chbAutoCompensation.Location = new System.Drawing.Point(10, 227);
            this.chbAutoCompensation.Name = "chbAutoCompensation";
            this.chbAutoCompensation.Size = new System.Drawing.Size(126, 20);
            this.chbAutoCompensation.TabIndex = 33;
            this.chbAutoCompensation.Values.Text = "Автокомпенсация";
            this.chbAutoCompensation.Visible = false;
            // 
            // cbbLossesUseType
            // 
            this.cbbLossesUseType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbbLossesUseType.DropDownWidth = 121;
            this.cbbLossesUseType.Items.AddRange(new object[] {
            "Без учёта потерь",
            "С учётом потерь",
            "Только потери"});
            this.cbbLossesUseType.Location = new System.Drawing.Point(10, 77);
            this.cbbLossesUseType.Name = "cbbLossesUseType";
            this.cbbLossesUseType.Size = new System.Drawing.Size(207, 21);
            this.cbbLossesUseType.TabIndex = 32;
            // 
            // chbWithout49_50HalfHour
            // 
            this.chbWithout49_50HalfHour.Location = new System.Drawing.Point(10, 53);
            this.chbWithout49_50HalfHour.Name = "chbWithout49_50HalfHour";
            this.chbWithout49_50HalfHour.Size = new System.Drawing.Size(152, 20);
            this.chbWithout49_50HalfHour.TabIndex = 31;
            this.chbWithout49_50HalfHour.Values.Text = "Без получасовок 49,50";
            // 
            // chbFullDataSending
            // 
            this.chbFullDataSending.Location = new System.Drawing.Point(10, 29);
            this.chbFullDataSending.Name = "chbFullDataSending";
            this.chbFullDataSending.Size = new System.Drawing.Size(210, 20);
            this.chbFullDataSending.TabIndex = 30;
            this.chbFullDataSending.Values.Text = "Отправка только полных данных";
            // 
            // groupBox14
            // 
            this.groupBox14.Controls.Add(this.rbtMWt);
            this.groupBox14.Controls.Add(this.rbtKWt);
            this.groupBox14.Location = new System.Drawing.Point(228, 64);
            this.groupBox14.Name = "groupBox14";
            this.groupBox14.Size = new System.Drawing.Size(143, 37);
            this.groupBox14.TabIndex = 27;
            this.groupBox14.TabStop = false;
            this.groupBox14.Text = "Единицы измерения";
            // 
            // rbtMWt
            // 
            this.rbtMWt.Location = new System.Drawing.Point(82, 13);
            this.rbtMWt.Name = "rbtMWt";
            this.rbtMWt.Size = new System.Drawing.Size(46, 20);
            this.rbtMWt.TabIndex = 1;
            this.rbtMWt.Values.Text = "МВт";
            // 
            // rbtKWt
            // 
            this.rbtKWt.Location = new System.Drawing.Point(15, 13);
            this.rbtKWt.Name = "rbtKWt";
            this.rbtKWt.Size = new System.Drawing.Size(41, 20);
            this.rbtKWt.TabIndex = 0;
            this.rbtKWt.Values.Text = "кВт";
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.chbFinalColon);
            this.groupBox5.Controls.Add(this.chbFinalCR);
            this.groupBox5.Location = new System.Drawing.Point(228, 3);
            this.groupBox5.Margin = new System.Windows.Forms.Padding(0);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(143, 60);
            this.groupBox5.TabIndex = 25;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "В конце строки";
            // 
            // chbFinalColon
            // 
            this.chbFinalColon.Location = new System.Drawing.Point(11, 19);
            this.chbFinalColon.Name = "chbFinalColon";
            this.chbFinalColon.Size = new System.Drawing.Size(85, 20);
            this.chbFinalColon.TabIndex = 9;
            this.chbFinalColon.Values.Text = "Двоеточие";
            // 
            // chbFinalCR
            // 
            this.chbFinalCR.Location = new System.Drawing.Point(11, 40);
            this.chbFinalCR.Name = "chbFinalCR";
            this.chbFinalCR.Size = new System.Drawing.Size(115, 20);
            this.chbFinalCR.TabIndex = 0;
            this.chbFinalCR.Values.Text = "Перевод строки";
            // 
            // txtDateMask
            // 
            this.txtDateMask.Location = new System.Drawing.Point(228, 103);
            this.txtDateMask.Name = "txtDateMask";
            this.txtDateMask.Size = new System.Drawing.Size(143, 23);
            this.txtDateMask.TabIndex = 19;
            // 
            // txtZeroValue
            // 
            this.txtZeroValue.Location = new System.Drawing.Point(228, 157);
            this.txtZeroValue.Margin = new System.Windows.Forms.Padding(0);
            this.txtZeroValue.Name = "txtZeroValue";
            this.txtZeroValue.Size = new System.Drawing.Size(143, 23);
            this.txtZeroValue.TabIndex = 21;
            // 
            // txtDecimalSeparator
            // 
            this.txtDecimalSeparator.Location = new System.Drawing.Point(228, 130);
            this.txtDecimalSeparator.Margin = new System.Windows.Forms.Padding(0);
            this.txtDecimalSeparator.MaxLength = 1;
            this.txtDecimalSeparator.Name = "txtDecimalSeparator";
            this.txtDecimalSeparator.Size = new System.Drawing.Size(143, 23);
            this.txtDecimalSeparator.TabIndex = 20;
            // 
            // label40
            // 
            this.label40.Location = new System.Drawing.Point(10, 157);
            this.label40.Margin = new System.Windows.Forms.Padding(0);
            this.label40.Name = "label40";
            this.label40.Size = new System.Drawing.Size(211, 20);
            this.label40.TabIndex = 24;
            this.label40.Values.Text = "Представление нулевого значения:";
            // 
            // label16
            // 
            this.label16.Location = new System.Drawing.Point(10, 103);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(79, 20);
            this.label16.TabIndex = 22;
            this.label16.Values.Text = "Маска даты:";
            // 
            // label39
            // 
            this.label39.Location = new System.Drawing.Point(10, 130);
            this.label39.Margin = new System.Windows.Forms.Padding(0);
            this.label39.Name = "label39";
            this.label39.Size = new System.Drawing.Size(156, 20);
            this.label39.TabIndex = 23;
            this.label39.Values.Text = "Десятичный разделитель:";
            // 
            // chbRevertDr
            // 
            this.chbRevertDr.Location = new System.Drawing.Point(139, 226);
            this.chbRevertDr.Name = "chbRevertDr";
            this.chbRevertDr.Size = new System.Drawing.Size(232, 20);
            this.chbRevertDr.TabIndex = 28;
            this.chbRevertDr.Values.Text = "Переворот направления (A+ <-> A-)";
            this.chbRevertDr.Visible = false;
            // 
            // chbKoef
            // 
            this.chbKoef.Location = new System.Drawing.Point(10, 3);
            this.chbKoef.Name = "chbKoef";
            this.chbKoef.Size = new System.Drawing.Size(224, 20);
            this.chbKoef.TabIndex = 26;
            this.chbKoef.Values.Text = "Учитывать коэффициент счетчиков";
            // 
            // tsRound
            // 
            this.tsRound.Controls.Add(this.panNumbers);
            this.tsRound.Location = new System.Drawing.Point(4, 22);
            this.tsRound.Name = "tsRound";
            this.tsRound.Padding = new System.Windows.Forms.Padding(3);
            this.tsRound.Size = new System.Drawing.Size(417, 273);
            this.tsRound.TabIndex = 2;
            this.tsRound.Text = "Числа";
            this.tsRound.UseVisualStyleBackColor = true;
            // 
            // panNumbers
            // 
            this.panNumbers.Controls.Add(this.groupBox15);
            this.panNumbers.Controls.Add(this.txtNumberMask);
            this.panNumbers.Controls.Add(this.label18);
            this.panNumbers.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panNumbers.Location = new System.Drawing.Point(3, 3);
            this.panNumbers.Name = "panNumbers";
            this.panNumbers.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.ControlClient;
            this.panNumbers.Size = new System.Drawing.Size(411, 267);
            this.panNumbers.TabIndex = 26;
            // 
            // groupBox15
            // 
            this.groupBox15.Controls.Add(this.kryptonLabel10);
            this.groupBox15.Controls.Add(this.nudRoundPlace);
            this.groupBox15.Controls.Add(this.kryptonLabel11);
            this.groupBox15.Controls.Add(this.cbbRoundType);
            this.groupBox15.Location = new System.Drawing.Point(16, 10);
            this.groupBox15.Name = "groupBox15";
            this.groupBox15.Size = new System.Drawing.Size(357, 83);
            this.groupBox15.TabIndex = 14;
            this.groupBox15.TabStop = false;
            this.groupBox15.Text = " Округление ";
            // 
            // kryptonLabel10
            // 
            this.kryptonLabel10.Location = new System.Drawing.Point(6, 56);
            this.kryptonLabel10.Name = "kryptonLabel10";
            this.kryptonLabel10.Size = new System.Drawing.Size(120, 20);
            this.kryptonLabel10.TabIndex = 5;
            this.kryptonLabel10.Values.Text = "Разряд округления:";
            // 
            // nudRoundPlace
            // 
            this.nudRoundPlace.AllowButtonSpecToolTips = true;
            this.nudRoundPlace.Location = new System.Drawing.Point(137, 54);
            this.nudRoundPlace.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.nudRoundPlace.Minimum = new decimal(new int[] {
            10,
            0,
            0,
            -2147483648});
            this.nudRoundPlace.Name = "nudRoundPlace";
            this.nudRoundPlace.Size = new System.Drawing.Size(66, 22);
            this.nudRoundPlace.TabIndex = 4;
            // 
            // kryptonLabel11
            // 
            this.kryptonLabel11.Location = new System.Drawing.Point(6, 19);
            this.kryptonLabel11.Name = "kryptonLabel11";
            this.kryptonLabel11.Size = new System.Drawing.Size(102, 20);
            this.kryptonLabel11.TabIndex = 7;
            this.kryptonLabel11.Values.Text = "Тип округления:";
            // 
            // cbbRoundType
            // 
            this.cbbRoundType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbbRoundType.DropDownWidth = 157;
            this.cbbRoundType.Items.AddRange(new object[] {
            "Без округления",
            "К ближайшему целому",
            "К меньшему",
            "К меньшему с переносом",
            "Перенос остатка (мат округ.)",
            "Перенос ост.(транзит.мат.округ.)",
            "Инвертные группы (перенос+мо )",
            "Перенос ост.(т.м.о. в рамках дня)"});
            this.cbbRoundType.Location = new System.Drawing.Point(137, 17);
            this.cbbRoundType.Name = "cbbRoundType";
            this.cbbRoundType.Size = new System.Drawing.Size(200, 21);
            this.cbbRoundType.TabIndex = 8;
            this.cbbRoundType.SelectedIndexChanged += new System.EventHandler(this.cbbRoundType_SelectedIndexChanged);
            // 
            // txtNumberMask
            // 
            this.txtNumberMask.Location = new System.Drawing.Point(153, 108);
            this.txtNumberMask.MaxLength = 20;
            this.txtNumberMask.Name = "txtNumberMask";
            this.txtNumberMask.Size = new System.Drawing.Size(100, 23);
            this.txtNumberMask.TabIndex = 13;
            this.ttNumberMask.SetToolTip(this.txtNumberMask, "ToolTip on ttNumberMask\r\n");
            this.txtNumberMask.MouseHover += new System.EventHandler(this.txtNumberMask_MouseHover);
            // 
            // label18
            // 
            this.label18.Location = new System.Drawing.Point(16, 108);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(85, 20);
            this.label18.TabIndex = 12;
            this.label18.Values.Text = "Маска числа:";
            // 
            // tsDirections
            // 
            this.tsDirections.Controls.Add(this.panDir);
            this.tsDirections.Location = new System.Drawing.Point(4, 22);
            this.tsDirections.Name = "tsDirections";
            this.tsDirections.Size = new System.Drawing.Size(417, 273);
            this.tsDirections.TabIndex = 3;
            this.tsDirections.Text = "Направления";
            this.tsDirections.UseVisualStyleBackColor = true;
            // 
            // panDir
            // 
            this.panDir.Controls.Add(this.grbSourceType);
            this.panDir.Controls.Add(this.kcbNonUseRawIDasGroupID);
            this.panDir.Controls.Add(this.grbQMask);
            this.panDir.Controls.Add(this.grbDrMask);
            this.panDir.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panDir.Location = new System.Drawing.Point(0, 0);
            this.panDir.Name = "panDir";
            this.panDir.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.ControlClient;
            this.panDir.Size = new System.Drawing.Size(417, 273);
            this.panDir.TabIndex = 27;
            // 
            // grbSourceType
            // 
            this.grbSourceType.Controls.Add(this.cbbSourceType);
            this.grbSourceType.Location = new System.Drawing.Point(21, 189);
            this.grbSourceType.Name = "grbSourceType";
            this.grbSourceType.Size = new System.Drawing.Size(354, 46);
            this.grbSourceType.TabIndex = 91;
            this.grbSourceType.TabStop = false;
            this.grbSourceType.Text = "Источник данных";
            // 
            // cbbSourceType
            // 
            this.cbbSourceType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbbSourceType.DropDownWidth = 157;
            this.cbbSourceType.Items.AddRange(new object[] {
            "Без округления",
            "К ближайшему целому",
            "К меньшему",
            "К меньшему с переносом",
            "Перенос остатка (мат округ.)",
            "Перенос ост.(транзит.мат.округ.)",
            "Инвертные группы (перенос+мо )",
            "Перенос ост.(т.м.о. в рамках дня)"});
            this.cbbSourceType.Location = new System.Drawing.Point(57, 18);
            this.cbbSourceType.Name = "cbbSourceType";
            this.cbbSourceType.Size = new System.Drawing.Size(229, 21);
            this.cbbSourceType.TabIndex = 9;
            // 
            // kcbNonUseRawIDasGroupID
            // 
            this.kcbNonUseRawIDasGroupID.Location = new System.Drawing.Point(20, 242);
            this.kcbNonUseRawIDasGroupID.Name = "kcbNonUseRawIDasGroupID";
            this.kcbNonUseRawIDasGroupID.Size = new System.Drawing.Size(355, 20);
            this.kcbNonUseRawIDasGroupID.TabIndex = 91;
            this.kcbNonUseRawIDasGroupID.Values.Text = "Последний символ ID - направлением (для приёма 30817)";
            // 
            // grbQMask
            // 
            this.grbQMask.Controls.Add(this.nudRFour);
            this.grbQMask.Controls.Add(this.nudRThree);
            this.grbQMask.Controls.Add(this.nudRTwo);
            this.grbQMask.Controls.Add(this.nudROne);
            this.grbQMask.Controls.Add(this.chbRFour);
            this.grbQMask.Controls.Add(this.chbRThree);
            this.grbQMask.Controls.Add(this.chbRTwo);
            this.grbQMask.Controls.Add(this.chbROne);
            this.grbQMask.Location = new System.Drawing.Point(21, 96);
            this.grbQMask.Name = "grbQMask";
            this.grbQMask.Size = new System.Drawing.Size(354, 87);
            this.grbQMask.TabIndex = 90;
            this.grbQMask.TabStop = false;
            this.grbQMask.Text = " Активность и интерпритация квадрантов";
            // 
            // nudRFour
            // 
            this.nudRFour.Location = new System.Drawing.Point(242, 48);
            this.nudRFour.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudRFour.Name = "nudRFour";
            this.nudRFour.Size = new System.Drawing.Size(44, 22);
            this.nudRFour.TabIndex = 21;
            this.nudRFour.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // nudRThree
            // 
            this.nudRThree.Location = new System.Drawing.Point(242, 22);
            this.nudRThree.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudRThree.Name = "nudRThree";
            this.nudRThree.Size = new System.Drawing.Size(44, 22);
            this.nudRThree.TabIndex = 20;
            this.nudRThree.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // nudRTwo
            // 
            this.nudRTwo.Location = new System.Drawing.Point(101, 48);
            this.nudRTwo.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudRTwo.Name = "nudRTwo";
            this.nudRTwo.Size = new System.Drawing.Size(44, 22);
            this.nudRTwo.TabIndex = 19;
            this.nudRTwo.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // nudROne
            // 
            this.nudROne.Location = new System.Drawing.Point(101, 22);
            this.nudROne.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudROne.Name = "nudROne";
            this.nudROne.Size = new System.Drawing.Size(44, 22);
            this.nudROne.TabIndex = 18;
            this.nudROne.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // chbRFour
            // 
            this.chbRFour.Location = new System.Drawing.Point(198, 49);
            this.chbRFour.Name = "chbRFour";
            this.chbRFour.Size = new System.Drawing.Size(45, 20);
            this.chbRFour.TabIndex = 17;
            this.chbRFour.Values.Text = "R IV";
            this.chbRFour.Click += new System.EventHandler(this.SetDirQuadrEnebility);
            // 
            // chbRThree
            // 
            this.chbRThree.Location = new System.Drawing.Point(198, 23);
            this.chbRThree.Name = "chbRThree";
            this.chbRThree.Size = new System.Drawing.Size(44, 20);
            this.chbRThree.TabIndex = 15;
            this.chbRThree.Values.Text = "R III";
            this.chbRThree.Click += new System.EventHandler(this.SetDirQuadrEnebility);
            // 
            // chbRTwo
            // 
            this.chbRTwo.Location = new System.Drawing.Point(57, 49);
            this.chbRTwo.Name = "chbRTwo";
            this.chbRTwo.Size = new System.Drawing.Size(41, 20);
            this.chbRTwo.TabIndex = 13;
            this.chbRTwo.Values.Text = "R II";
            this.chbRTwo.Click += new System.EventHandler(this.SetDirQuadrEnebility);
            // 
            // chbROne
            // 
            this.chbROne.Location = new System.Drawing.Point(57, 23);
            this.chbROne.Name = "chbROne";
            this.chbROne.Size = new System.Drawing.Size(38, 20);
            this.chbROne.TabIndex = 11;
            this.chbROne.Values.Text = "R I";
            this.chbROne.Click += new System.EventHandler(this.SetDirQuadrEnebility);
            // 
            // grbDrMask
            // 
            this.grbDrMask.Controls.Add(this.nudDirRMinus);
            this.grbDrMask.Controls.Add(this.nudDirRPlus);
            this.grbDrMask.Controls.Add(this.nudDirAMinus);
            this.grbDrMask.Controls.Add(this.nudDirAPlus);
            this.grbDrMask.Controls.Add(this.chbDirRMinus);
            this.grbDrMask.Controls.Add(this.chbDirRPlus);
            this.grbDrMask.Controls.Add(this.chbDirAMinus);
            this.grbDrMask.Controls.Add(this.chbDirAPlus);
            this.grbDrMask.Location = new System.Drawing.Point(21, 3);
            this.grbDrMask.Name = "grbDrMask";
            this.grbDrMask.Size = new System.Drawing.Size(354, 87);
            this.grbDrMask.TabIndex = 89;
            this.grbDrMask.TabStop = false;
            this.grbDrMask.Text = " Активность и интерпритация направлений (для фидеров) ";
            // 
            // nudDirRMinus
            // 
            this.nudDirRMinus.Location = new System.Drawing.Point(242, 48);
            this.nudDirRMinus.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudDirRMinus.Name = "nudDirRMinus";
            this.nudDirRMinus.Size = new System.Drawing.Size(44, 22);
            this.nudDirRMinus.TabIndex = 21;
            this.nudDirRMinus.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // nudDirRPlus
            // 
            this.nudDirRPlus.Location = new System.Drawing.Point(242, 22);
            this.nudDirRPlus.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudDirRPlus.Name = "nudDirRPlus";
            this.nudDirRPlus.Size = new System.Drawing.Size(44, 22);
            this.nudDirRPlus.TabIndex = 20;
            this.nudDirRPlus.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // nudDirAMinus
            // 
            this.nudDirAMinus.Location = new System.Drawing.Point(101, 48);
            this.nudDirAMinus.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudDirAMinus.Name = "nudDirAMinus";
            this.nudDirAMinus.Size = new System.Drawing.Size(44, 22);
            this.nudDirAMinus.TabIndex = 19;
            this.nudDirAMinus.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // nudDirAPlus
            // 
            this.nudDirAPlus.Location = new System.Drawing.Point(101, 22);
            this.nudDirAPlus.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudDirAPlus.Name = "nudDirAPlus";
            this.nudDirAPlus.Size = new System.Drawing.Size(44, 22);
            this.nudDirAPlus.TabIndex = 18;
            this.nudDirAPlus.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // chbDirRMinus
            // 
            this.chbDirRMinus.Location = new System.Drawing.Point(198, 49);
            this.chbDirRMinus.Name = "chbDirRMinus";
            this.chbDirRMinus.Size = new System.Drawing.Size(36, 20);
            this.chbDirRMinus.TabIndex = 17;
            this.chbDirRMinus.Values.Text = "R-";
            this.chbDirRMinus.Click += new System.EventHandler(this.SetDirQuadrEnebility);
            // 
            // chbDirRPlus
            // 
            this.chbDirRPlus.Location = new System.Drawing.Point(198, 23);
            this.chbDirRPlus.Name = "chbDirRPlus";
            this.chbDirRPlus.Size = new System.Drawing.Size(39, 20);
            this.chbDirRPlus.TabIndex = 15;
            this.chbDirRPlus.Values.Text = "R+";
            this.chbDirRPlus.Click += new System.EventHandler(this.SetDirQuadrEnebility);
            // 
            // chbDirAMinus
            // 
            this.chbDirAMinus.Location = new System.Drawing.Point(57, 49);
            this.chbDirAMinus.Name = "chbDirAMinus";
            this.chbDirAMinus.Size = new System.Drawing.Size(36, 20);
            this.chbDirAMinus.TabIndex = 13;
            this.chbDirAMinus.Values.Text = "А-";
            this.chbDirAMinus.Click += new System.EventHandler(this.SetDirQuadrEnebility);
            // 
            // chbDirAPlus
            // 
            this.chbDirAPlus.Location = new System.Drawing.Point(57, 23);
            this.chbDirAPlus.Name = "chbDirAPlus";
            this.chbDirAPlus.Size = new System.Drawing.Size(40, 20);
            this.chbDirAPlus.TabIndex = 11;
            this.chbDirAPlus.Values.Text = "А+";
            this.chbDirAPlus.Click += new System.EventHandler(this.SetDirQuadrEnebility);
            // 
            // tsEmail
            // 
            this.tsEmail.Controls.Add(this.panEmail);
            this.tsEmail.Location = new System.Drawing.Point(4, 22);
            this.tsEmail.Name = "tsEmail";
            this.tsEmail.Size = new System.Drawing.Size(417, 273);
            this.tsEmail.TabIndex = 4;
            this.tsEmail.Text = "E-mail";
            this.tsEmail.UseVisualStyleBackColor = true;
            // 
            // panEmail
            // 
            this.panEmail.Controls.Add(this.btnTextInbody);
            this.panEmail.Controls.Add(this.textEmailInbody);
            this.panEmail.Controls.Add(this.lblEmailInbodyText);
            this.panEmail.Controls.Add(this.btnSubjectMask);
            this.panEmail.Controls.Add(this.btnTestEmail);
            this.panEmail.Controls.Add(this.txtEmailSubject);
            this.panEmail.Controls.Add(this.label6);
            this.panEmail.Controls.Add(this.groupBox2);
            this.panEmail.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panEmail.Location = new System.Drawing.Point(0, 0);
            this.panEmail.Name = "panEmail";
            this.panEmail.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.ControlClient;
            this.panEmail.Size = new System.Drawing.Size(417, 273);
            this.panEmail.TabIndex = 28;
            // 
            // btnTextInbody
            // 
            this.btnTextInbody.Location = new System.Drawing.Point(374, 241);
            this.btnTextInbody.Name = "btnTextInbody";
            this.btnTextInbody.Size = new System.Drawing.Size(26, 24);
            this.btnTextInbody.TabIndex = 100;
            this.btnTextInbody.Values.Text = "...";
            this.btnTextInbody.Click += new System.EventHandler(this.btnTextInbody_Click);
            // 
            // textEmailInbody
            // 
            this.textEmailInbody.Location = new System.Drawing.Point(139, 242);
            this.textEmailInbody.MaxLength = 200;
            this.textEmailInbody.Name = "textEmailInbody";
            this.textEmailInbody.Size = new System.Drawing.Size(229, 23);
            this.textEmailInbody.TabIndex = 99;
            // 
            // lblEmailInbodyText
            // 
            this.lblEmailInbodyText.Location = new System.Drawing.Point(8, 242);
            this.lblEmailInbodyText.Name = "lblEmailInbodyText";
            this.lblEmailInbodyText.Size = new System.Drawing.Size(125, 20);
            this.lblEmailInbodyText.TabIndex = 98;
            this.lblEmailInbodyText.Values.Text = "Текст в теле письма:";
            // 
            // btnSubjectMask
            // 
            this.btnSubjectMask.Location = new System.Drawing.Point(259, 216);
            this.btnSubjectMask.Name = "btnSubjectMask";
            this.btnSubjectMask.Size = new System.Drawing.Size(26, 24);
            this.btnSubjectMask.TabIndex = 97;
            this.btnSubjectMask.Values.Text = "...";
            this.btnSubjectMask.Click += new System.EventHandler(this.btnSubjectMask_Click);
            // 
            // btnTestEmail
            // 
            this.btnTestEmail.Location = new System.Drawing.Point(290, 216);
            this.btnTestEmail.Name = "btnTestEmail";
            this.btnTestEmail.Size = new System.Drawing.Size(110, 25);
            this.btnTestEmail.TabIndex = 96;
            this.btnTestEmail.Values.Text = "Тест передачи";
            this.btnTestEmail.Click += new System.EventHandler(this.btnTestEmail_Click);
            // 
            // txtEmailSubject
            // 
            this.txtEmailSubject.Location = new System.Drawing.Point(52, 218);
            this.txtEmailSubject.MaxLength = 200;
            this.txtEmailSubject.Name = "txtEmailSubject";
            this.txtEmailSubject.Size = new System.Drawing.Size(207, 23);
            this.txtEmailSubject.TabIndex = 95;
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(8, 221);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(41, 20);
            this.label6.TabIndex = 94;
            this.label6.Values.Text = "Тема:";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.btnCopyAddresses);
            this.groupBox2.Controls.Add(this.btnPasteAddresses);
            this.groupBox2.Controls.Add(this.btnRemoveEmail);
            this.groupBox2.Controls.Add(this.lstEmailReceivers);
            this.groupBox2.Controls.Add(this.btnAddEmail);
            this.groupBox2.Controls.Add(this.txtEmailReceiver);
            this.groupBox2.Location = new System.Drawing.Point(8, 0);
            this.groupBox2.Margin = new System.Windows.Forms.Padding(0);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Padding = new System.Windows.Forms.Padding(0);
            this.groupBox2.Size = new System.Drawing.Size(395, 214);
            this.groupBox2.TabIndex = 93;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Получатели";
            // 
            // btnCopyAddresses
            // 
            this.btnCopyAddresses.Location = new System.Drawing.Point(194, 147);
            this.btnCopyAddresses.Name = "btnCopyAddresses";
            this.btnCopyAddresses.Size = new System.Drawing.Size(198, 27);
            this.btnCopyAddresses.TabIndex = 28;
            this.btnCopyAddresses.Values.Text = "-> Копировать адреса";
            this.btnCopyAddresses.Click += new System.EventHandler(this.btnCopyAddresses_Click);
            // 
            // btnPasteAddresses
            // 
            this.btnPasteAddresses.Location = new System.Drawing.Point(194, 180);
            this.btnPasteAddresses.Name = "btnPasteAddresses";
            this.btnPasteAddresses.Size = new System.Drawing.Size(198, 27);
            this.btnPasteAddresses.TabIndex = 27;
            this.btnPasteAddresses.Values.Text = "<- Вставить адреса";
            this.btnPasteAddresses.Click += new System.EventHandler(this.btnPasteAddresses_Click);
            // 
            // btnRemoveEmail
            // 
            this.btnRemoveEmail.Location = new System.Drawing.Point(194, 80);
            this.btnRemoveEmail.Name = "btnRemoveEmail";
            this.btnRemoveEmail.Size = new System.Drawing.Size(198, 27);
            this.btnRemoveEmail.TabIndex = 26;
            this.btnRemoveEmail.Values.Text = ">> Удалить";
            this.btnRemoveEmail.Click += new System.EventHandler(this.btnRemoveEmail_Click);
            // 
            // lstEmailReceivers
            // 
            this.lstEmailReceivers.FormattingEnabled = true;
            this.lstEmailReceivers.Location = new System.Drawing.Point(6, 19);
            this.lstEmailReceivers.Margin = new System.Windows.Forms.Padding(0);
            this.lstEmailReceivers.Name = "lstEmailReceivers";
            this.lstEmailReceivers.Size = new System.Drawing.Size(185, 188);
            this.lstEmailReceivers.TabIndex = 18;
            // 
            // btnAddEmail
            // 
            this.btnAddEmail.Location = new System.Drawing.Point(194, 47);
            this.btnAddEmail.Name = "btnAddEmail";
            this.btnAddEmail.Size = new System.Drawing.Size(198, 27);
            this.btnAddEmail.TabIndex = 25;
            this.btnAddEmail.Values.Text = "<< Добавить";
            this.btnAddEmail.Click += new System.EventHandler(this.btnAddEmail_Click);
            // 
            // txtEmailReceiver
            // 
            this.txtEmailReceiver.Location = new System.Drawing.Point(194, 19);
            this.txtEmailReceiver.Name = "txtEmailReceiver";
            this.txtEmailReceiver.Size = new System.Drawing.Size(198, 23);
            this.txtEmailReceiver.TabIndex = 24;
            this.txtEmailReceiver.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtEmailReceiver_KeyPress);
            // 
            // tsComplicatedMaket
            // 
            this.tsComplicatedMaket.Controls.Add(this.kryptonPanel2);
            this.tsComplicatedMaket.Location = new System.Drawing.Point(4, 22);
            this.tsComplicatedMaket.Name = "tsComplicatedMaket";
            this.tsComplicatedMaket.Padding = new System.Windows.Forms.Padding(3);
            this.tsComplicatedMaket.Size = new System.Drawing.Size(417, 273);
            this.tsComplicatedMaket.TabIndex = 5;
            this.tsComplicatedMaket.Text = "Подчиненные";
            this.tsComplicatedMaket.UseVisualStyleBackColor = true;
            // 
            // kryptonPanel2
            // 
            this.kryptonPanel2.Controls.Add(this.kcbComplicatedMaketLeader);
            this.kryptonPanel2.Controls.Add(this.gbComplicatedMakets);
            this.kryptonPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.kryptonPanel2.Location = new System.Drawing.Point(3, 3);
            this.kryptonPanel2.Name = "kryptonPanel2";
            this.kryptonPanel2.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.ControlClient;
            this.kryptonPanel2.Size = new System.Drawing.Size(411, 267);
            this.kryptonPanel2.TabIndex = 29;
            // 
            // kcbComplicatedMaketLeader
            // 
            this.kcbComplicatedMaketLeader.Location = new System.Drawing.Point(8, 3);
            this.kcbComplicatedMaketLeader.Name = "kcbComplicatedMaketLeader";
            this.kcbComplicatedMaketLeader.Size = new System.Drawing.Size(312, 20);
            this.kcbComplicatedMaketLeader.TabIndex = 94;
            this.kcbComplicatedMaketLeader.Values.Text = "Режим составного макета (текущий макет - лидер)";
            this.kcbComplicatedMaketLeader.CheckedChanged += new System.EventHandler(this.kcbComplicatedMaketLeader_CheckedChanged);
            // 
            // gbComplicatedMakets
            // 
            this.gbComplicatedMakets.Controls.Add(this.kryptonPanel3);
            this.gbComplicatedMakets.Controls.Add(this.kbCMDel);
            this.gbComplicatedMakets.Controls.Add(this.kbCMAdd);
            this.gbComplicatedMakets.Enabled = false;
            this.gbComplicatedMakets.Location = new System.Drawing.Point(2, 23);
            this.gbComplicatedMakets.Margin = new System.Windows.Forms.Padding(0);
            this.gbComplicatedMakets.Name = "gbComplicatedMakets";
            this.gbComplicatedMakets.Padding = new System.Windows.Forms.Padding(0);
            this.gbComplicatedMakets.Size = new System.Drawing.Size(407, 214);
            this.gbComplicatedMakets.TabIndex = 93;
            this.gbComplicatedMakets.TabStop = false;
            this.gbComplicatedMakets.Text = "Подчиненные макеты (которые составят единый результирующий файл)";
            // 
            // kryptonPanel3
            // 
            this.kryptonPanel3.Controls.Add(this.kdgwSlaveList);
            this.kryptonPanel3.Location = new System.Drawing.Point(6, 16);
            this.kryptonPanel3.Name = "kryptonPanel3";
            this.kryptonPanel3.Size = new System.Drawing.Size(398, 162);
            this.kryptonPanel3.TabIndex = 28;
            // 
            // kdgwSlaveList
            // 
            this.kdgwSlaveList.AllowUserToAddRows = false;
            this.kdgwSlaveList.AllowUserToDeleteRows = false;
            this.kdgwSlaveList.AllowUserToResizeColumns = false;
            this.kdgwSlaveList.AllowUserToResizeRows = false;
            this.kdgwSlaveList.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.cMark,
            this.cId,
            this.cNumInList,
            this.cTaskName});
            this.kdgwSlaveList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.kdgwSlaveList.Location = new System.Drawing.Point(0, 0);
            this.kdgwSlaveList.Name = "kdgwSlaveList";
            this.kdgwSlaveList.RowHeadersVisible = false;
            this.kdgwSlaveList.Size = new System.Drawing.Size(398, 162);
            this.kdgwSlaveList.TabIndex = 0;
            // 
            // cMark
            // 
            this.cMark.FillWeight = 50F;
            this.cMark.HeaderText = " ";
            this.cMark.Name = "cMark";
            this.cMark.Width = 50;
            // 
            // cId
            // 
            this.cId.HeaderText = "Id";
            this.cId.Name = "cId";
            this.cId.ReadOnly = true;
            this.cId.Visible = false;
            // 
            // cNumInList
            // 
            this.cNumInList.HeaderText = "№ п/п";
            this.cNumInList.Name = "cNumInList";
            this.cNumInList.Width = 80;
            // 
            // cTaskName
            // 
            this.cTaskName.HeaderText = "Название";
            this.cTaskName.Name = "cTaskName";
            this.cTaskName.ReadOnly = true;
            this.cTaskName.Width = 260;
            // 
            // kbCMDel
            // 
            this.kbCMDel.Location = new System.Drawing.Point(214, 184);
            this.kbCMDel.Name = "kbCMDel";
            this.kbCMDel.Size = new System.Drawing.Size(178, 27);
            this.kbCMDel.TabIndex = 26;
            this.kbCMDel.Values.Text = "Удалить";
            this.kbCMDel.Click += new System.EventHandler(this.kbCMDel_Click);
            // 
            // kbCMAdd
            // 
            this.kbCMAdd.Location = new System.Drawing.Point(6, 184);
            this.kbCMAdd.Name = "kbCMAdd";
            this.kbCMAdd.Size = new System.Drawing.Size(178, 27);
            this.kbCMAdd.TabIndex = 25;
            this.kbCMAdd.Values.Text = "Добавить";
            this.kbCMAdd.Click += new System.EventHandler(this.kbCMAdd_Click);
            // 
            // tsESign
            // 
            this.tsESign.Controls.Add(this.pEcp);
            this.tsESign.Location = new System.Drawing.Point(4, 22);
            this.tsESign.Name = "tsESign";
            this.tsESign.Padding = new System.Windows.Forms.Padding(3);
            this.tsESign.Size = new System.Drawing.Size(417, 273);
            this.tsESign.TabIndex = 6;
            this.tsESign.Text = "ЭЦП";
            this.tsESign.UseVisualStyleBackColor = true;
            // 
            // pEcp
            // 
            this.pEcp.Controls.Add(this.lUsedSign);
            this.pEcp.Controls.Add(this.btSelESign);
            this.pEcp.Controls.Add(this.edESign);
            this.pEcp.Controls.Add(this.cbUseESign);
            this.pEcp.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pEcp.Location = new System.Drawing.Point(3, 3);
            this.pEcp.Name = "pEcp";
            this.pEcp.Size = new System.Drawing.Size(411, 267);
            this.pEcp.TabIndex = 29;
            // 
            // lUsedSign
            // 
            this.lUsedSign.Location = new System.Drawing.Point(24, 54);
            this.lUsedSign.Name = "lUsedSign";
            this.lUsedSign.Size = new System.Drawing.Size(134, 20);
            this.lUsedSign.TabIndex = 54;
            this.lUsedSign.Values.Text = "Электронная подпись";
            // 
            // btSelESign
            // 
            this.btSelESign.Enabled = false;
            this.btSelESign.Location = new System.Drawing.Point(346, 76);
            this.btSelESign.Name = "btSelESign";
            this.btSelESign.Size = new System.Drawing.Size(26, 24);
            this.btSelESign.TabIndex = 53;
            this.btSelESign.Values.Text = "...";
            this.btSelESign.Click += new System.EventHandler(this.btSelESign_Click);
            // 
            // edESign
            // 
            this.edESign.AcceptsReturn = true;
            this.edESign.Enabled = false;
            this.edESign.Location = new System.Drawing.Point(24, 78);
            this.edESign.MaxLength = 50;
            this.edESign.Name = "edESign";
            this.edESign.ReadOnly = true;
            this.edESign.Size = new System.Drawing.Size(322, 23);
            this.edESign.TabIndex = 52;
            // 
            // cbUseESign
            // 
            this.cbUseESign.Location = new System.Drawing.Point(24, 21);
            this.cbUseESign.Name = "cbUseESign";
            this.cbUseESign.Size = new System.Drawing.Size(131, 20);
            this.cbUseESign.TabIndex = 27;
            this.cbUseESign.Values.Text = "Использовать ЭЦП";
            this.cbUseESign.CheckedChanged += new System.EventHandler(this.cbUseESign_CheckedChanged);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(222, 305);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(109, 27);
            this.btnCancel.TabIndex = 11;
            this.btnCancel.Values.Image = ((System.Drawing.Image)(resources.GetObject("btnCancel.Values.Image")));
            this.btnCancel.Values.Text = "Отмена";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(84, 305);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(109, 27);
            this.btnOK.TabIndex = 10;
            this.btnOK.Values.Image = ((System.Drawing.Image)(resources.GetObject("btnOK.Values.Image")));
            this.btnOK.Values.Text = "Сохранить";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // dataGridViewTextBoxColumn1
            // 
            this.dataGridViewTextBoxColumn1.HeaderText = "#";
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.ReadOnly = true;
            this.dataGridViewTextBoxColumn1.Visible = false;
            this.dataGridViewTextBoxColumn1.Width = 50;
            // 
            // dataGridViewTextBoxColumn2
            // 
            this.dataGridViewTextBoxColumn2.HeaderText = "Название";
            this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            this.dataGridViewTextBoxColumn2.ReadOnly = true;
            this.dataGridViewTextBoxColumn2.Width = 150;
            // 
            // dataGridViewTextBoxColumn3
            // 
            this.dataGridViewTextBoxColumn3.HeaderText = "Название";
            this.dataGridViewTextBoxColumn3.Name = "dataGridViewTextBoxColumn3";
            this.dataGridViewTextBoxColumn3.ReadOnly = true;
            this.dataGridViewTextBoxColumn3.Width = 200;
            // 
            // addTask
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(425, 341);
            this.Controls.Add(this.kryptonPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "addTask";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Настройки макета";
            this.Load += new System.EventHandler(this.addTask_Load);
            this.Shown += new System.EventHandler(this.addTask_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel1)).EndInit();
            this.kryptonPanel1.ResumeLayout(false);
            this.TC.ResumeLayout(false);
            this.tsMain.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panMain)).EndInit();
            this.panMain.ResumeLayout(false);
            this.panMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbbMaketClass)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbbMaketTypes)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbbTransportType)).EndInit();
            this.tsMaket.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.s)).EndInit();
            this.s.ResumeLayout(false);
            this.s.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbbTextEncoding)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbbLossesUseType)).EndInit();
            this.groupBox14.ResumeLayout(false);
            this.groupBox14.PerformLayout();
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            this.tsRound.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panNumbers)).EndInit();
            this.panNumbers.ResumeLayout(false);
            this.panNumbers.PerformLayout();
            this.groupBox15.ResumeLayout(false);
            this.groupBox15.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbbRoundType)).EndInit();
            this.tsDirections.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panDir)).EndInit();
            this.panDir.ResumeLayout(false);
            this.panDir.PerformLayout();
            this.grbSourceType.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.cbbSourceType)).EndInit();
            this.grbQMask.ResumeLayout(false);
            this.grbQMask.PerformLayout();
            this.grbDrMask.ResumeLayout(false);
            this.grbDrMask.PerformLayout();
            this.tsEmail.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panEmail)).EndInit();
            this.panEmail.ResumeLayout(false);
            this.panEmail.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.tsComplicatedMaket.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel2)).EndInit();
            this.kryptonPanel2.ResumeLayout(false);
            this.kryptonPanel2.PerformLayout();
            this.gbComplicatedMakets.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel3)).EndInit();
            this.kryptonPanel3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kdgwSlaveList)).EndInit();
            this.tsESign.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pEcp)).EndInit();
            this.pEcp.ResumeLayout(false);
            this.pEcp.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private KryptonPanel kryptonPanel1;
        private KryptonButton btnCancel;
        private KryptonButton btnOK;
        private System.Windows.Forms.TabControl TC;
        private System.Windows.Forms.TabPage tsMain;
        private System.Windows.Forms.TabPage tsMaket;
        private KryptonPanel s;
        private System.Windows.Forms.TabPage tsRound;
        private KryptonPanel panNumbers;
        private System.Windows.Forms.TabPage tsDirections;
        private KryptonPanel panDir;
        private KryptonPanel panMain;
        private KryptonLabel lblDirection;
        private KryptonTextBox txtObjectID;
        private KryptonLabel kryptonLabel9;
        private KryptonButton btMakeMask;
        private KryptonTextBox txtFileMask;
        private KryptonLabel label5;
        private KryptonCheckBox chbIsActive;
        private KryptonTextBox txtTaskName;
        private KryptonComboBox cbbMaketTypes;
        private KryptonComboBox cbbTransportType;
        private KryptonLabel label19;
        private KryptonLabel label3;
        private KryptonLabel label1;
        private KryptonLabel label2;
        private KryptonCheckBox chbWithout49_50HalfHour;
        private KryptonCheckBox chbFullDataSending;
        private System.Windows.Forms.GroupBox groupBox14;
        private KryptonRadioButton rbtMWt;
        private KryptonRadioButton rbtKWt;
        private System.Windows.Forms.GroupBox groupBox5;
        private KryptonCheckBox chbFinalColon;
        private KryptonCheckBox chbFinalCR;
        private KryptonTextBox txtDateMask;
        private KryptonTextBox txtZeroValue;
        private KryptonTextBox txtDecimalSeparator;
        private KryptonLabel label40;
        private KryptonLabel label16;
        private KryptonLabel label39;
        private KryptonCheckBox chbRevertDr;
        private KryptonCheckBox chbKoef;
        private System.Windows.Forms.GroupBox groupBox15;
        private KryptonLabel kryptonLabel10;
        private KryptonNumericUpDown nudRoundPlace;
        private KryptonLabel kryptonLabel11;
        private KryptonComboBox cbbRoundType;
        private KryptonTextBox txtNumberMask;
        private KryptonLabel label18;
        private System.Windows.Forms.GroupBox grbDrMask;
        private KryptonNumericUpDown nudDirRMinus;
        private KryptonNumericUpDown nudDirRPlus;
        private KryptonNumericUpDown nudDirAMinus;
        private KryptonNumericUpDown nudDirAPlus;
        private KryptonCheckBox chbDirRMinus;
        private KryptonCheckBox chbDirRPlus;
        private KryptonCheckBox chbDirAMinus;
        private KryptonCheckBox chbDirAPlus;
        private System.Windows.Forms.TabPage tsEmail;
        private KryptonPanel panEmail;
        private System.Windows.Forms.GroupBox groupBox2;
        private KryptonButton btnRemoveEmail;
        private KryptonListBox lstEmailReceivers;
        private KryptonButton btnAddEmail;
        private KryptonTextBox txtEmailReceiver;
        private KryptonTextBox txtEmailSubject;
        private KryptonLabel label6;
        private KryptonButton btnCopyAddresses;
        private KryptonButton btnPasteAddresses;
        private KryptonComboBox cbbLossesUseType;
        private KryptonButton btnTestEmail;
        private System.Windows.Forms.GroupBox grbQMask;
        private KryptonNumericUpDown nudRFour;
        private KryptonNumericUpDown nudRThree;
        private KryptonNumericUpDown nudRTwo;
        private KryptonNumericUpDown nudROne;
        private KryptonCheckBox chbRFour;
        private KryptonCheckBox chbRThree;
        private KryptonCheckBox chbRTwo;
        private KryptonCheckBox chbROne;
        private KryptonCheckBox kcbNonUseRawIDasGroupID;
        private KryptonComboBox cbbMaketClass;
        private KryptonLabel kryptonLabel12;
        private KryptonCheckBox chbAutoCompensation;
        private KryptonTextBox txtNullValue;
        private KryptonLabel lblNullValue;
        private KryptonButton btnSubjectMask;
        private KryptonButton btnTextInbody;
        private KryptonTextBox textEmailInbody;
        private KryptonLabel lblEmailInbodyText;
        private System.Windows.Forms.TabPage tsComplicatedMaket;
        private KryptonPanel kryptonPanel2;
        private System.Windows.Forms.GroupBox gbComplicatedMakets;
        private KryptonButton kbCMDel;
        private KryptonButton kbCMAdd;
        private KryptonCheckBox kcbComplicatedMaketLeader;
        private KryptonPanel kryptonPanel3;
        private KryptonDataGridView kdgwSlaveList;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn3;
        private System.Windows.Forms.DataGridViewCheckBoxColumn cMark;
        private System.Windows.Forms.DataGridViewTextBoxColumn cId;
        private System.Windows.Forms.DataGridViewTextBoxColumn cNumInList;
        private System.Windows.Forms.DataGridViewTextBoxColumn cTaskName;
        private System.Windows.Forms.ToolTip ttNumberMask;
        private KryptonTextBox txtSortNum;
        private KryptonLabel lblSortNum;
        private System.Windows.Forms.GroupBox grbSourceType;
        private KryptonComboBox cbbSourceType;
        private System.Windows.Forms.TabPage tsESign;
        private KryptonPanel pEcp;
        private KryptonButton btSelESign;
        private KryptonTextBox edESign;
        private KryptonCheckBox cbUseESign;
        private KryptonLabel lUsedSign;
        private KryptonComboBox cbbTextEncoding;
        private KryptonLabel lblTextEncoding;
        private KryptonCheckBox chbForecast;
    }
}
