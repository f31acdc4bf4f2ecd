using System;
using System.ComponentModel;
using ComponentFactory.Krypton.Navigator;
using ComponentFactory.Krypton.Toolkit;
using WinForms = System.Windows.Forms;

namespace Mailer
{
    partial class AddTask
    {
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddTask));
            this.kryptonButton1 = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.kryptonLabel8 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonLabel7 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonLabel6 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonLabel5 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonLabel4 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonLabel3 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonLabel2 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonLabel1 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.panForm = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.TC = new ComponentFactory.Krypton.Navigator.KryptonNavigator();
            this.tsMain = new ComponentFactory.Krypton.Navigator.KryptonPage();
            this.panMain = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.imgDirection = new System.Windows.Forms.PictureBox();
            this.txtSortNum = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.lblSortNum = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.cbbMaketClass = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.lblMaketClass = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.txtObjectID = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.lblObjectID = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.btMakeMask = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.txtFileMask = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.lblFileMask = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.chbIsActive = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.txtTaskName = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.cbbMaketTypes = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.cbbTransportType = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.lblMaketType = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.lblTaskName = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.lblTransportType = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.lblDirection = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.tsMaket = new ComponentFactory.Krypton.Navigator.KryptonPage();
            this.panMaket = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.chbForecast = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.lblTextEncoding = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.txtNullValue = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.lblNullValue = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.cbbLossesUseType = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.chbWithout49_50HalfHour = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.chbFullDataSending = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.grbEnergyUnit = new System.Windows.Forms.GroupBox();
            this.rbtMWt = new ComponentFactory.Krypton.Toolkit.KryptonRadioButton();
            this.rbtKWt = new ComponentFactory.Krypton.Toolkit.KryptonRadioButton();
            this.grbFinal = new System.Windows.Forms.GroupBox();
            this.chbFinalColon = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.chbFinalCR = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.txtDateMask = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.txtZeroValue = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.txtDecimalSeparator = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.lblZeroValue = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.lblDateMask = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.lblDecimalSeparator = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.chbKoef = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.cbbTextEncoding = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.chbAutoCompensation = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.chbRevertDr = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.tsRound = new ComponentFactory.Krypton.Navigator.KryptonPage();
            this.panNumbers = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.grbNumberMask = new System.Windows.Forms.GroupBox();
            this.txtNumberMask = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.lblNumberMask = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.grbRounding = new System.Windows.Forms.GroupBox();
            this.lblRoundPlace = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.nudRoundPlace = new ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown();
            this.lblRoundType = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.cbbRoundType = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.tsDirections = new ComponentFactory.Krypton.Navigator.KryptonPage();
            this.panDir = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.grbSourceType = new System.Windows.Forms.GroupBox();
            this.cbbSourceType = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.chbNonUseRawIDasGroupID = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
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
            this.tsEmail = new ComponentFactory.Krypton.Navigator.KryptonPage();
            this.panEmail = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.btnTextInbody = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.textEmailInbody = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.lblEmailInbodyText = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.btnSubjectMask = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btnTestEmail = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.txtEmailSubject = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.label6 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.grbEmails = new System.Windows.Forms.GroupBox();
            this.btnCopyAddresses = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btnPasteAddresses = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btnRemoveEmail = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.lstEmailReceivers = new ComponentFactory.Krypton.Toolkit.KryptonListBox();
            this.btnAddEmail = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.txtEmailReceiver = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.tsESign = new ComponentFactory.Krypton.Navigator.KryptonPage();
            this.panEcp = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.lUsedSign = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.btSelESign = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.edESign = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.cbUseESign = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.tsComplicatedMaket = new ComponentFactory.Krypton.Navigator.KryptonPage();
            this.panComplicated = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.kcbComplicatedMaketLeader = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.grbComplicatedMakets = new System.Windows.Forms.GroupBox();
            this.panSlaveList = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.grdSlaveList = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.cMark = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.cId = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cNumInList = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cTaskName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.kbCMDel = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.kbCMAdd = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.tsAdditional = new ComponentFactory.Krypton.Navigator.KryptonPage();
            this.panAdditional = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.chbDisablePokazRecalc = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.grbNodes = new System.Windows.Forms.GroupBox();
            this.cbbSendingNodeDenom = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.cbbSelectNodeDenom = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.lblSendingNodeDenom = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.lblSelectNodeDenom = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.lblEmailParamDenom = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.txtEmailParamDenom = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.grbMaketMaking = new System.Windows.Forms.GroupBox();
            this.chbUseTemplateParser = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.chbConvertToPDF = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.btnCancel = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btnOK = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.ttNumberMask = new System.Windows.Forms.ToolTip(this.components);
            this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.panForm)).BeginInit();
            this.panForm.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.TC)).BeginInit();
            this.TC.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tsMain)).BeginInit();
            this.tsMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panMain)).BeginInit();
            this.panMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imgDirection)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbbMaketClass)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbbMaketTypes)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbbTransportType)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tsMaket)).BeginInit();
            this.tsMaket.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panMaket)).BeginInit();
            this.panMaket.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbbLossesUseType)).BeginInit();
            this.grbEnergyUnit.SuspendLayout();
            this.grbFinal.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbbTextEncoding)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tsRound)).BeginInit();
            this.tsRound.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panNumbers)).BeginInit();
            this.panNumbers.SuspendLayout();
            this.grbNumberMask.SuspendLayout();
            this.grbRounding.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbbRoundType)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tsDirections)).BeginInit();
            this.tsDirections.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panDir)).BeginInit();
            this.panDir.SuspendLayout();
            this.grbSourceType.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbbSourceType)).BeginInit();
            this.grbQMask.SuspendLayout();
            this.grbDrMask.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tsEmail)).BeginInit();
            this.tsEmail.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panEmail)).BeginInit();
            this.panEmail.SuspendLayout();
            this.grbEmails.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tsESign)).BeginInit();
            this.tsESign.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panEcp)).BeginInit();
            this.panEcp.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tsComplicatedMaket)).BeginInit();
            this.tsComplicatedMaket.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panComplicated)).BeginInit();
            this.panComplicated.SuspendLayout();
            this.grbComplicatedMakets.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panSlaveList)).BeginInit();
            this.panSlaveList.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grdSlaveList)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tsAdditional)).BeginInit();
            this.tsAdditional.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panAdditional)).BeginInit();
            this.panAdditional.SuspendLayout();
            this.grbNodes.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbbSendingNodeDenom)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbbSelectNodeDenom)).BeginInit();
            this.grbMaketMaking.SuspendLayout();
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
            // panForm
            // 
            this.panForm.Controls.Add(this.TC);
            this.panForm.Controls.Add(this.btnCancel);
            this.panForm.Controls.Add(this.btnOK);
            this.panForm.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panForm.Location = new System.Drawing.Point(0, 0);
            this.panForm.Margin = new System.Windows.Forms.Padding(0);
            this.panForm.Name = "panForm";
            this.panForm.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelAlternate;
            this.panForm.Size = new System.Drawing.Size(505, 341);
            this.panForm.TabIndex = 1;
            // 
            // TC
            // 
            this.TC.AllowPageReorder = false;
            this.TC.Button.CloseButtonDisplay = ComponentFactory.Krypton.Navigator.ButtonDisplay.Hide;
            this.TC.Button.ContextButtonDisplay = ComponentFactory.Krypton.Navigator.ButtonDisplay.Hide;
            this.TC.Dock = System.Windows.Forms.DockStyle.Top;
            this.TC.Location = new System.Drawing.Point(0, 0);
            this.TC.Margin = new System.Windows.Forms.Padding(0);
            this.TC.Name = "TC";
            this.TC.Pages.AddRange(new ComponentFactory.Krypton.Navigator.KryptonPage[] {
            this.tsMain,
            this.tsMaket,
            this.tsRound,
            this.tsDirections,
            this.tsEmail,
            this.tsESign,
            this.tsComplicatedMaket,
            this.tsAdditional});
            this.TC.SelectedIndex = 0;
            this.TC.Size = new System.Drawing.Size(505, 299);
            this.TC.TabIndex = 25;
            // 
            // tsMain
            // 
            this.tsMain.AutoHiddenSlideSize = new System.Drawing.Size(200, 200);
            this.tsMain.Controls.Add(this.panMain);
            this.tsMain.Flags = 65534;
            this.tsMain.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.tsMain.LastVisibleSet = true;
            this.tsMain.Margin = new System.Windows.Forms.Padding(0);
            this.tsMain.MinimumSize = new System.Drawing.Size(50, 50);
            this.tsMain.Name = "tsMain";
            this.tsMain.Size = new System.Drawing.Size(503, 272);
            this.tsMain.Text = "Главные";
            this.tsMain.ToolTipTitle = "Page ToolTip";
            this.tsMain.UniqueName = "B6E912D64DAB4E1469B5736851286345";
            // 
            // panMain
            // 
            this.panMain.Controls.Add(this.imgDirection);
            this.panMain.Controls.Add(this.txtSortNum);
            this.panMain.Controls.Add(this.lblSortNum);
            this.panMain.Controls.Add(this.cbbMaketClass);
            this.panMain.Controls.Add(this.lblMaketClass);
            this.panMain.Controls.Add(this.txtObjectID);
            this.panMain.Controls.Add(this.lblObjectID);
            this.panMain.Controls.Add(this.btMakeMask);
            this.panMain.Controls.Add(this.txtFileMask);
            this.panMain.Controls.Add(this.lblFileMask);
            this.panMain.Controls.Add(this.chbIsActive);
            this.panMain.Controls.Add(this.txtTaskName);
            this.panMain.Controls.Add(this.cbbMaketTypes);
            this.panMain.Controls.Add(this.cbbTransportType);
            this.panMain.Controls.Add(this.lblMaketType);
            this.panMain.Controls.Add(this.lblTaskName);
            this.panMain.Controls.Add(this.lblTransportType);
            this.panMain.Controls.Add(this.lblDirection);
            this.panMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panMain.Location = new System.Drawing.Point(0, 0);
            this.panMain.Margin = new System.Windows.Forms.Padding(0);
            this.panMain.Name = "panMain";
            this.panMain.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelAlternate;
            this.panMain.Size = new System.Drawing.Size(503, 272);
            this.panMain.TabIndex = 24;
            // 
            // imgDirection
            // 
            this.imgDirection.BackColor = System.Drawing.Color.Transparent;
            this.imgDirection.Location = new System.Drawing.Point(403, 100);
            this.imgDirection.Margin = new System.Windows.Forms.Padding(0);
            this.imgDirection.Name = "imgDirection";
            this.imgDirection.Size = new System.Drawing.Size(30, 30);
            this.imgDirection.TabIndex = 64;
            this.imgDirection.TabStop = false;
            // 
            // txtSortNum
            // 
            this.txtSortNum.Location = new System.Drawing.Point(135, 199);
            this.txtSortNum.MaxLength = 50;
            this.txtSortNum.Name = "txtSortNum";
            this.txtSortNum.Size = new System.Drawing.Size(85, 23);
            this.txtSortNum.TabIndex = 63;
            // 
            // lblSortNum
            // 
            this.lblSortNum.Location = new System.Drawing.Point(31, 199);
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
            this.cbbMaketClass.Location = new System.Drawing.Point(135, 42);
            this.cbbMaketClass.Name = "cbbMaketClass";
            this.cbbMaketClass.Size = new System.Drawing.Size(175, 21);
            this.cbbMaketClass.TabIndex = 61;
            this.cbbMaketClass.SelectionChangeCommitted += new System.EventHandler(this.cbbMaketClass_SelectionChangeCommitted);
            // 
            // lblMaketClass
            // 
            this.lblMaketClass.Location = new System.Drawing.Point(31, 42);
            this.lblMaketClass.Name = "lblMaketClass";
            this.lblMaketClass.Size = new System.Drawing.Size(74, 20);
            this.lblMaketClass.TabIndex = 60;
            this.lblMaketClass.Values.Text = "Класс типа:";
            // 
            // txtObjectID
            // 
            this.txtObjectID.Location = new System.Drawing.Point(135, 167);
            this.txtObjectID.MaxLength = 30;
            this.txtObjectID.Name = "txtObjectID";
            this.txtObjectID.Size = new System.Drawing.Size(300, 23);
            this.txtObjectID.TabIndex = 52;
            this.txtObjectID.TextChanged += new System.EventHandler(this.txtFileMaskTaskName_TextChanged);
            this.txtObjectID.KeyUp += new System.Windows.Forms.KeyEventHandler(this.txtObjectID_KeyUp);
            // 
            // lblObjectID
            // 
            this.lblObjectID.Location = new System.Drawing.Point(31, 167);
            this.lblObjectID.Name = "lblObjectID";
            this.lblObjectID.Size = new System.Drawing.Size(82, 20);
            this.lblObjectID.TabIndex = 57;
            this.lblObjectID.Values.Text = "Код обьекта:";
            // 
            // btMakeMask
            // 
            this.btMakeMask.Location = new System.Drawing.Point(409, 133);
            this.btMakeMask.Name = "btMakeMask";
            this.btMakeMask.Size = new System.Drawing.Size(26, 25);
            this.btMakeMask.TabIndex = 51;
            this.btMakeMask.Values.Text = "...";
            this.btMakeMask.Click += new System.EventHandler(this.btMakeMask_Click);
            // 
            // txtFileMask
            // 
            this.txtFileMask.Location = new System.Drawing.Point(135, 135);
            this.txtFileMask.MaxLength = 100;
            this.txtFileMask.Name = "txtFileMask";
            this.txtFileMask.Size = new System.Drawing.Size(275, 23);
            this.txtFileMask.TabIndex = 50;
            this.txtFileMask.TextChanged += new System.EventHandler(this.txtFileMaskTaskName_TextChanged);
            // 
            // lblFileMask
            // 
            this.lblFileMask.Location = new System.Drawing.Point(31, 135);
            this.lblFileMask.Name = "lblFileMask";
            this.lblFileMask.Size = new System.Drawing.Size(87, 20);
            this.lblFileMask.TabIndex = 53;
            this.lblFileMask.Values.Text = "Маска файла:";
            // 
            // chbIsActive
            // 
            this.chbIsActive.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.chbIsActive.Location = new System.Drawing.Point(373, 72);
            this.chbIsActive.Name = "chbIsActive";
            this.chbIsActive.Size = new System.Drawing.Size(111, 20);
            this.chbIsActive.TabIndex = 53;
            this.chbIsActive.Values.Text = "Задача активна";
            // 
            // txtTaskName
            // 
            this.txtTaskName.Location = new System.Drawing.Point(135, 11);
            this.txtTaskName.MaxLength = 40;
            this.txtTaskName.Name = "txtTaskName";
            this.txtTaskName.Size = new System.Drawing.Size(300, 23);
            this.txtTaskName.TabIndex = 47;
            this.txtTaskName.TextChanged += new System.EventHandler(this.txtFileMaskTaskName_TextChanged);
            // 
            // cbbMaketTypes
            // 
            this.cbbMaketTypes.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbbMaketTypes.DropDownWidth = 67;
            this.cbbMaketTypes.FormattingEnabled = true;
            this.cbbMaketTypes.Location = new System.Drawing.Point(135, 72);
            this.cbbMaketTypes.Name = "cbbMaketTypes";
            this.cbbMaketTypes.Size = new System.Drawing.Size(175, 21);
            this.cbbMaketTypes.TabIndex = 48;
            this.cbbMaketTypes.SelectedIndexChanged += new System.EventHandler(this.cbbMaketTypes_SelectedIndexChanged);
            this.cbbMaketTypes.SelectionChangeCommitted += new System.EventHandler(this.cbbMaketTypes_SelectionChangeCommitted);
            // 
            // cbbTransportType
            // 
            this.cbbTransportType.DisplayMember = "0";
            this.cbbTransportType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbbTransportType.DropDownWidth = 128;
            this.cbbTransportType.FormattingEnabled = true;
            this.cbbTransportType.Location = new System.Drawing.Point(135, 103);
            this.cbbTransportType.Name = "cbbTransportType";
            this.cbbTransportType.Size = new System.Drawing.Size(175, 21);
            this.cbbTransportType.TabIndex = 49;
            this.cbbTransportType.ValueMember = "0";
            this.cbbTransportType.SelectionChangeCommitted += new System.EventHandler(this.cbbTransportType_SelectionChangeCommitted);
            // 
            // lblMaketType
            // 
            this.lblMaketType.Location = new System.Drawing.Point(31, 72);
            this.lblMaketType.Name = "lblMaketType";
            this.lblMaketType.Size = new System.Drawing.Size(76, 20);
            this.lblMaketType.TabIndex = 50;
            this.lblMaketType.Values.Text = "Тип макета:";
            // 
            // lblTaskName
            // 
            this.lblTaskName.Location = new System.Drawing.Point(31, 11);
            this.lblTaskName.Name = "lblTaskName";
            this.lblTaskName.Size = new System.Drawing.Size(67, 20);
            this.lblTaskName.TabIndex = 46;
            this.lblTaskName.Values.Text = "Название:";
            // 
            // lblTransportType
            // 
            this.lblTransportType.Location = new System.Drawing.Point(31, 104);
            this.lblTransportType.Name = "lblTransportType";
            this.lblTransportType.Size = new System.Drawing.Size(73, 20);
            this.lblTransportType.TabIndex = 48;
            this.lblTransportType.Values.Text = "Транспорт:";
            // 
            // lblDirection
            // 
            this.lblDirection.Location = new System.Drawing.Point(324, 104);
            this.lblDirection.Name = "lblDirection";
            this.lblDirection.Size = new System.Drawing.Size(65, 20);
            this.lblDirection.TabIndex = 59;
            this.lblDirection.Values.Text = "Отправка";
            // 
            // tsMaket
            // 
            this.tsMaket.AutoHiddenSlideSize = new System.Drawing.Size(200, 200);
            this.tsMaket.Controls.Add(this.panMaket);
            this.tsMaket.Flags = 65534;
            this.tsMaket.LastVisibleSet = true;
            this.tsMaket.Margin = new System.Windows.Forms.Padding(0);
            this.tsMaket.MinimumSize = new System.Drawing.Size(50, 50);
            this.tsMaket.Name = "tsMaket";
            this.tsMaket.Size = new System.Drawing.Size(503, 272);
            this.tsMaket.Text = "Макет";
            this.tsMaket.ToolTipTitle = "Page ToolTip";
            this.tsMaket.UniqueName = "763172D7303D4301A3B9090B615B4CEE";
            // 
            // panMaket
            // 
            this.panMaket.Controls.Add(this.chbForecast);
            this.panMaket.Controls.Add(this.lblTextEncoding);
            this.panMaket.Controls.Add(this.txtNullValue);
            this.panMaket.Controls.Add(this.lblNullValue);
            this.panMaket.Controls.Add(this.cbbLossesUseType);
            this.panMaket.Controls.Add(this.chbWithout49_50HalfHour);
            this.panMaket.Controls.Add(this.chbFullDataSending);
            this.panMaket.Controls.Add(this.grbEnergyUnit);
            this.panMaket.Controls.Add(this.grbFinal);
            this.panMaket.Controls.Add(this.txtDateMask);
            this.panMaket.Controls.Add(this.txtZeroValue);
            this.panMaket.Controls.Add(this.txtDecimalSeparator);
            this.panMaket.Controls.Add(this.lblZeroValue);
            this.panMaket.Controls.Add(this.lblDateMask);
            this.panMaket.Controls.Add(this.lblDecimalSeparator);
            this.panMaket.Controls.Add(this.chbKoef);
            this.panMaket.Controls.Add(this.cbbTextEncoding);
            this.panMaket.Controls.Add(this.chbAutoCompensation);
            this.panMaket.Controls.Add(this.chbRevertDr);
            this.panMaket.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panMaket.Location = new System.Drawing.Point(0, 0);
            this.panMaket.Margin = new System.Windows.Forms.Padding(0);
            this.panMaket.Name = "panMaket";
            this.panMaket.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelAlternate;
            this.panMaket.Size = new System.Drawing.Size(503, 272);
            this.panMaket.TabIndex = 25;
            // 
            // chbForecast
            // 
            this.chbForecast.Location = new System.Drawing.Point(23, 215);
            this.chbForecast.Name = "chbForecast";
            this.chbForecast.Size = new System.Drawing.Size(71, 20);
            this.chbForecast.TabIndex = 67;
            this.chbForecast.Values.Text = "Прогноз";
            // 
            // lblTextEncoding
            // 
            this.lblTextEncoding.Location = new System.Drawing.Point(277, 240);
            this.lblTextEncoding.Margin = new System.Windows.Forms.Padding(0);
            this.lblTextEncoding.Name = "lblTextEncoding";
            this.lblTextEncoding.Size = new System.Drawing.Size(69, 20);
            this.lblTextEncoding.TabIndex = 66;
            this.lblTextEncoding.Values.Text = "CodePage:";
            this.lblTextEncoding.Visible = false;
            // 
            // txtNullValue
            // 
            this.txtNullValue.Location = new System.Drawing.Point(277, 190);
            this.txtNullValue.Margin = new System.Windows.Forms.Padding(0);
            this.txtNullValue.Name = "txtNullValue";
            this.txtNullValue.Size = new System.Drawing.Size(173, 23);
            this.txtNullValue.TabIndex = 34;
            // 
            // lblNullValue
            // 
            this.lblNullValue.Location = new System.Drawing.Point(23, 190);
            this.lblNullValue.Margin = new System.Windows.Forms.Padding(0);
            this.lblNullValue.Name = "lblNullValue";
            this.lblNullValue.Size = new System.Drawing.Size(203, 20);
            this.lblNullValue.TabIndex = 35;
            this.lblNullValue.Values.Text = "Представление пустого значения:";
            // 
            // cbbLossesUseType
            // 
            this.cbbLossesUseType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbbLossesUseType.DropDownWidth = 121;
            this.cbbLossesUseType.Items.AddRange(new object[] {
            "Без учёта потерь",
            "С учётом потерь",
            "Только потери"});
            this.cbbLossesUseType.Location = new System.Drawing.Point(23, 81);
            this.cbbLossesUseType.Name = "cbbLossesUseType";
            this.cbbLossesUseType.Size = new System.Drawing.Size(207, 21);
            this.cbbLossesUseType.TabIndex = 32;
            // 
            // chbWithout49_50HalfHour
            // 
            this.chbWithout49_50HalfHour.Location = new System.Drawing.Point(23, 56);
            this.chbWithout49_50HalfHour.Name = "chbWithout49_50HalfHour";
            this.chbWithout49_50HalfHour.Size = new System.Drawing.Size(152, 20);
            this.chbWithout49_50HalfHour.TabIndex = 31;
            this.chbWithout49_50HalfHour.Values.Text = "Без получасовок 49,50";
            // 
            // chbFullDataSending
            // 
            this.chbFullDataSending.Location = new System.Drawing.Point(23, 30);
            this.chbFullDataSending.Name = "chbFullDataSending";
            this.chbFullDataSending.Size = new System.Drawing.Size(210, 20);
            this.chbFullDataSending.TabIndex = 30;
            this.chbFullDataSending.Values.Text = "Отправка только полных данных";
            // 
            // grbEnergyUnit
            // 
            this.grbEnergyUnit.BackColor = System.Drawing.Color.Transparent;
            this.grbEnergyUnit.Controls.Add(this.rbtMWt);
            this.grbEnergyUnit.Controls.Add(this.rbtKWt);
            this.grbEnergyUnit.Location = new System.Drawing.Point(280, 68);
            this.grbEnergyUnit.Name = "grbEnergyUnit";
            this.grbEnergyUnit.Size = new System.Drawing.Size(170, 37);
            this.grbEnergyUnit.TabIndex = 27;
            this.grbEnergyUnit.TabStop = false;
            this.grbEnergyUnit.Text = "Единицы измерения";
            // 
            // rbtMWt
            // 
            this.rbtMWt.Location = new System.Drawing.Point(91, 13);
            this.rbtMWt.Name = "rbtMWt";
            this.rbtMWt.Size = new System.Drawing.Size(46, 20);
            this.rbtMWt.TabIndex = 1;
            this.rbtMWt.Values.Text = "МВт";
            // 
            // rbtKWt
            // 
            this.rbtKWt.Location = new System.Drawing.Point(24, 13);
            this.rbtKWt.Name = "rbtKWt";
            this.rbtKWt.Size = new System.Drawing.Size(41, 20);
            this.rbtKWt.TabIndex = 0;
            this.rbtKWt.Values.Text = "кВт";
            // 
            // grbFinal
            // 
            this.grbFinal.BackColor = System.Drawing.Color.Transparent;
            this.grbFinal.Controls.Add(this.chbFinalColon);
            this.grbFinal.Controls.Add(this.chbFinalCR);
            this.grbFinal.Location = new System.Drawing.Point(280, 5);
            this.grbFinal.Margin = new System.Windows.Forms.Padding(0);
            this.grbFinal.Name = "grbFinal";
            this.grbFinal.Size = new System.Drawing.Size(170, 61);
            this.grbFinal.TabIndex = 25;
            this.grbFinal.TabStop = false;
            this.grbFinal.Text = "В конце строки";
            // 
            // chbFinalColon
            // 
            this.chbFinalColon.Location = new System.Drawing.Point(13, 17);
            this.chbFinalColon.Name = "chbFinalColon";
            this.chbFinalColon.Size = new System.Drawing.Size(85, 20);
            this.chbFinalColon.TabIndex = 9;
            this.chbFinalColon.Values.Text = "Двоеточие";
            // 
            // chbFinalCR
            // 
            this.chbFinalCR.Location = new System.Drawing.Point(13, 38);
            this.chbFinalCR.Name = "chbFinalCR";
            this.chbFinalCR.Size = new System.Drawing.Size(115, 20);
            this.chbFinalCR.TabIndex = 0;
            this.chbFinalCR.Values.Text = "Перевод строки";
            // 
            // txtDateMask
            // 
            this.txtDateMask.Location = new System.Drawing.Point(277, 109);
            this.txtDateMask.Name = "txtDateMask";
            this.txtDateMask.Size = new System.Drawing.Size(173, 23);
            this.txtDateMask.TabIndex = 19;
            // 
            // txtZeroValue
            // 
            this.txtZeroValue.Location = new System.Drawing.Point(277, 163);
            this.txtZeroValue.Margin = new System.Windows.Forms.Padding(0);
            this.txtZeroValue.Name = "txtZeroValue";
            this.txtZeroValue.Size = new System.Drawing.Size(173, 23);
            this.txtZeroValue.TabIndex = 21;
            // 
            // txtDecimalSeparator
            // 
            this.txtDecimalSeparator.Location = new System.Drawing.Point(277, 136);
            this.txtDecimalSeparator.Margin = new System.Windows.Forms.Padding(0);
            this.txtDecimalSeparator.MaxLength = 1;
            this.txtDecimalSeparator.Name = "txtDecimalSeparator";
            this.txtDecimalSeparator.Size = new System.Drawing.Size(173, 23);
            this.txtDecimalSeparator.TabIndex = 20;
            // 
            // lblZeroValue
            // 
            this.lblZeroValue.Location = new System.Drawing.Point(23, 163);
            this.lblZeroValue.Margin = new System.Windows.Forms.Padding(0);
            this.lblZeroValue.Name = "lblZeroValue";
            this.lblZeroValue.Size = new System.Drawing.Size(211, 20);
            this.lblZeroValue.TabIndex = 24;
            this.lblZeroValue.Values.Text = "Представление нулевого значения:";
            // 
            // lblDateMask
            // 
            this.lblDateMask.Location = new System.Drawing.Point(23, 109);
            this.lblDateMask.Name = "lblDateMask";
            this.lblDateMask.Size = new System.Drawing.Size(79, 20);
            this.lblDateMask.TabIndex = 22;
            this.lblDateMask.Values.Text = "Маска даты:";
            // 
            // lblDecimalSeparator
            // 
            this.lblDecimalSeparator.Location = new System.Drawing.Point(23, 136);
            this.lblDecimalSeparator.Margin = new System.Windows.Forms.Padding(0);
            this.lblDecimalSeparator.Name = "lblDecimalSeparator";
            this.lblDecimalSeparator.Size = new System.Drawing.Size(156, 20);
            this.lblDecimalSeparator.TabIndex = 23;
            this.lblDecimalSeparator.Values.Text = "Десятичный разделитель:";
            // 
            // chbKoef
            // 
            this.chbKoef.Location = new System.Drawing.Point(23, 5);
            this.chbKoef.Name = "chbKoef";
            this.chbKoef.Size = new System.Drawing.Size(224, 20);
            this.chbKoef.TabIndex = 26;
            this.chbKoef.Values.Text = "Учитывать коэффициент счетчиков";
            // 
            // cbbTextEncoding
            // 
            this.cbbTextEncoding.DisplayMember = "Value";
            this.cbbTextEncoding.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbbTextEncoding.DropDownWidth = 121;
            this.cbbTextEncoding.Items.AddRange(new object[] {
            "1251",
            "1252"});
            this.cbbTextEncoding.Location = new System.Drawing.Point(349, 239);
            this.cbbTextEncoding.Name = "cbbTextEncoding";
            this.cbbTextEncoding.Size = new System.Drawing.Size(101, 21);
            this.cbbTextEncoding.TabIndex = 65;
            this.cbbTextEncoding.ValueMember = "Key";
            this.cbbTextEncoding.Visible = false;
            // 
            // chbAutoCompensation
            // 
            this.chbAutoCompensation.Location = new System.Drawing.Point(362, 259);
            this.chbAutoCompensation.Name = "chbAutoCompensation";
            this.chbAutoCompensation.Size = new System.Drawing.Size(126, 20);
            this.chbAutoCompensation.TabIndex = 33;
            this.chbAutoCompensation.Values.Text = "Автокомпенсация";
            this.chbAutoCompensation.Visible = false;
            // 
            // chbRevertDr
            // 
            this.chbRevertDr.Location = new System.Drawing.Point(249, 259);
            this.chbRevertDr.Name = "chbRevertDr";
            this.chbRevertDr.Size = new System.Drawing.Size(232, 20);
            this.chbRevertDr.TabIndex = 28;
            this.chbRevertDr.Values.Text = "Переворот направления (A+ <-> A-)";
            this.chbRevertDr.Visible = false;
            // 
            // tsRound
            // 
            this.tsRound.AutoHiddenSlideSize = new System.Drawing.Size(200, 200);
            this.tsRound.Controls.Add(this.panNumbers);
            this.tsRound.Flags = 65534;
            this.tsRound.LastVisibleSet = true;
            this.tsRound.Margin = new System.Windows.Forms.Padding(0);
            this.tsRound.MinimumSize = new System.Drawing.Size(50, 50);
            this.tsRound.Name = "tsRound";
            this.tsRound.Size = new System.Drawing.Size(503, 272);
            this.tsRound.Text = "Числа";
            this.tsRound.ToolTipTitle = "Page ToolTip";
            this.tsRound.UniqueName = "18ABFF5C0EF14E1E8580D7C409F0BD37";
            // 
            // panNumbers
            // 
            this.panNumbers.Controls.Add(this.grbNumberMask);
            this.panNumbers.Controls.Add(this.grbRounding);
            this.panNumbers.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panNumbers.Location = new System.Drawing.Point(0, 0);
            this.panNumbers.Margin = new System.Windows.Forms.Padding(0);
            this.panNumbers.Name = "panNumbers";
            this.panNumbers.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelAlternate;
            this.panNumbers.Size = new System.Drawing.Size(503, 272);
            this.panNumbers.TabIndex = 26;
            // 
            // grbNumberMask
            // 
            this.grbNumberMask.BackColor = System.Drawing.Color.Transparent;
            this.grbNumberMask.Controls.Add(this.txtNumberMask);
            this.grbNumberMask.Controls.Add(this.lblNumberMask);
            this.grbNumberMask.Location = new System.Drawing.Point(49, 100);
            this.grbNumberMask.Margin = new System.Windows.Forms.Padding(0);
            this.grbNumberMask.Name = "grbNumberMask";
            this.grbNumberMask.Size = new System.Drawing.Size(375, 55);
            this.grbNumberMask.TabIndex = 26;
            this.grbNumberMask.TabStop = false;
            this.grbNumberMask.Text = "Маска";
            // 
            // txtNumberMask
            // 
            this.txtNumberMask.Location = new System.Drawing.Point(152, 19);
            this.txtNumberMask.MaxLength = 20;
            this.txtNumberMask.Name = "txtNumberMask";
            this.txtNumberMask.Size = new System.Drawing.Size(200, 23);
            this.txtNumberMask.TabIndex = 13;
            this.ttNumberMask.SetToolTip(this.txtNumberMask, "ToolTip on ttNumberMask\r\n");
            this.txtNumberMask.MouseHover += new System.EventHandler(this.txtNumberMask_MouseHover);
            // 
            // lblNumberMask
            // 
            this.lblNumberMask.Location = new System.Drawing.Point(21, 22);
            this.lblNumberMask.Name = "lblNumberMask";
            this.lblNumberMask.Size = new System.Drawing.Size(85, 20);
            this.lblNumberMask.TabIndex = 12;
            this.lblNumberMask.Values.Text = "Маска числа:";
            // 
            // grbRounding
            // 
            this.grbRounding.BackColor = System.Drawing.Color.Transparent;
            this.grbRounding.Controls.Add(this.lblRoundPlace);
            this.grbRounding.Controls.Add(this.nudRoundPlace);
            this.grbRounding.Controls.Add(this.lblRoundType);
            this.grbRounding.Controls.Add(this.cbbRoundType);
            this.grbRounding.Location = new System.Drawing.Point(49, 10);
            this.grbRounding.Name = "grbRounding";
            this.grbRounding.Size = new System.Drawing.Size(375, 80);
            this.grbRounding.TabIndex = 14;
            this.grbRounding.TabStop = false;
            this.grbRounding.Text = " Округление ";
            // 
            // lblRoundPlace
            // 
            this.lblRoundPlace.Location = new System.Drawing.Point(21, 50);
            this.lblRoundPlace.Name = "lblRoundPlace";
            this.lblRoundPlace.Size = new System.Drawing.Size(120, 20);
            this.lblRoundPlace.TabIndex = 5;
            this.lblRoundPlace.Values.Text = "Разряд округления:";
            // 
            // nudRoundPlace
            // 
            this.nudRoundPlace.AllowButtonSpecToolTips = true;
            this.nudRoundPlace.Location = new System.Drawing.Point(152, 48);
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
            // lblRoundType
            // 
            this.lblRoundType.Location = new System.Drawing.Point(21, 19);
            this.lblRoundType.Name = "lblRoundType";
            this.lblRoundType.Size = new System.Drawing.Size(102, 20);
            this.lblRoundType.TabIndex = 7;
            this.lblRoundType.Values.Text = "Тип округления:";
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
            this.cbbRoundType.Location = new System.Drawing.Point(152, 18);
            this.cbbRoundType.Name = "cbbRoundType";
            this.cbbRoundType.Size = new System.Drawing.Size(200, 21);
            this.cbbRoundType.TabIndex = 8;
            this.cbbRoundType.SelectedIndexChanged += new System.EventHandler(this.cbbRoundType_SelectedIndexChanged);
            // 
            // tsDirections
            // 
            this.tsDirections.AutoHiddenSlideSize = new System.Drawing.Size(200, 200);
            this.tsDirections.Controls.Add(this.panDir);
            this.tsDirections.Flags = 65534;
            this.tsDirections.LastVisibleSet = true;
            this.tsDirections.Margin = new System.Windows.Forms.Padding(0);
            this.tsDirections.MinimumSize = new System.Drawing.Size(50, 50);
            this.tsDirections.Name = "tsDirections";
            this.tsDirections.Size = new System.Drawing.Size(503, 272);
            this.tsDirections.Text = "Направления";
            this.tsDirections.ToolTipTitle = "Page ToolTip";
            this.tsDirections.UniqueName = "B05AE1148C4E4DC42D96B3CD883944D3";
            // 
            // panDir
            // 
            this.panDir.Controls.Add(this.grbSourceType);
            this.panDir.Controls.Add(this.chbNonUseRawIDasGroupID);
            this.panDir.Controls.Add(this.grbQMask);
            this.panDir.Controls.Add(this.grbDrMask);
            this.panDir.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panDir.Location = new System.Drawing.Point(0, 0);
            this.panDir.Margin = new System.Windows.Forms.Padding(0);
            this.panDir.Name = "panDir";
            this.panDir.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelAlternate;
            this.panDir.Size = new System.Drawing.Size(503, 272);
            this.panDir.TabIndex = 27;
            // 
            // grbSourceType
            // 
            this.grbSourceType.BackColor = System.Drawing.Color.Transparent;
            this.grbSourceType.Controls.Add(this.cbbSourceType);
            this.grbSourceType.Location = new System.Drawing.Point(57, 189);
            this.grbSourceType.Name = "grbSourceType";
            this.grbSourceType.Size = new System.Drawing.Size(354, 50);
            this.grbSourceType.TabIndex = 91;
            this.grbSourceType.TabStop = false;
            this.grbSourceType.Text = "Источник данных";
            // 
            // cbbSourceType
            // 
            this.cbbSourceType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbbSourceType.DropDownWidth = 157;
            this.cbbSourceType.Location = new System.Drawing.Point(57, 18);
            this.cbbSourceType.Name = "cbbSourceType";
            this.cbbSourceType.Size = new System.Drawing.Size(229, 21);
            this.cbbSourceType.TabIndex = 9;
            // 
            // chbNonUseRawIDasGroupID
            // 
            this.chbNonUseRawIDasGroupID.Location = new System.Drawing.Point(56, 242);
            this.chbNonUseRawIDasGroupID.Name = "chbNonUseRawIDasGroupID";
            this.chbNonUseRawIDasGroupID.Size = new System.Drawing.Size(355, 20);
            this.chbNonUseRawIDasGroupID.TabIndex = 91;
            this.chbNonUseRawIDasGroupID.Values.Text = "Последний символ ID - направлением (для приёма 30817)";
            // 
            // grbQMask
            // 
            this.grbQMask.BackColor = System.Drawing.Color.Transparent;
            this.grbQMask.Controls.Add(this.nudRFour);
            this.grbQMask.Controls.Add(this.nudRThree);
            this.grbQMask.Controls.Add(this.nudRTwo);
            this.grbQMask.Controls.Add(this.nudROne);
            this.grbQMask.Controls.Add(this.chbRFour);
            this.grbQMask.Controls.Add(this.chbRThree);
            this.grbQMask.Controls.Add(this.chbRTwo);
            this.grbQMask.Controls.Add(this.chbROne);
            this.grbQMask.Location = new System.Drawing.Point(57, 96);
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
            this.grbDrMask.BackColor = System.Drawing.Color.Transparent;
            this.grbDrMask.Controls.Add(this.nudDirRMinus);
            this.grbDrMask.Controls.Add(this.nudDirRPlus);
            this.grbDrMask.Controls.Add(this.nudDirAMinus);
            this.grbDrMask.Controls.Add(this.nudDirAPlus);
            this.grbDrMask.Controls.Add(this.chbDirRMinus);
            this.grbDrMask.Controls.Add(this.chbDirRPlus);
            this.grbDrMask.Controls.Add(this.chbDirAMinus);
            this.grbDrMask.Controls.Add(this.chbDirAPlus);
            this.grbDrMask.Location = new System.Drawing.Point(57, 3);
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
            this.tsEmail.AutoHiddenSlideSize = new System.Drawing.Size(200, 200);
            this.tsEmail.Controls.Add(this.panEmail);
            this.tsEmail.Flags = 65534;
            this.tsEmail.LastVisibleSet = true;
            this.tsEmail.Margin = new System.Windows.Forms.Padding(0);
            this.tsEmail.MinimumSize = new System.Drawing.Size(50, 50);
            this.tsEmail.Name = "tsEmail";
            this.tsEmail.Size = new System.Drawing.Size(503, 272);
            this.tsEmail.Text = "E-mail";
            this.tsEmail.ToolTipTitle = "Page ToolTip";
            this.tsEmail.UniqueName = "B9EE820CE97E4E6E6681429382A5E6B2";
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
            this.panEmail.Controls.Add(this.grbEmails);
            this.panEmail.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panEmail.Location = new System.Drawing.Point(0, 0);
            this.panEmail.Margin = new System.Windows.Forms.Padding(0);
            this.panEmail.Name = "panEmail";
            this.panEmail.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelAlternate;
            this.panEmail.Size = new System.Drawing.Size(503, 272);
            this.panEmail.TabIndex = 28;
            // 
            // btnTextInbody
            // 
            this.btnTextInbody.Location = new System.Drawing.Point(426, 241);
            this.btnTextInbody.Name = "btnTextInbody";
            this.btnTextInbody.Size = new System.Drawing.Size(26, 25);
            this.btnTextInbody.TabIndex = 100;
            this.btnTextInbody.Values.Text = "...";
            this.btnTextInbody.Click += new System.EventHandler(this.btnTextInbody_Click);
            // 
            // textEmailInbody
            // 
            this.textEmailInbody.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.textEmailInbody.Location = new System.Drawing.Point(175, 242);
            this.textEmailInbody.MaxLength = 200;
            this.textEmailInbody.Name = "textEmailInbody";
            this.textEmailInbody.Size = new System.Drawing.Size(279, 23);
            this.textEmailInbody.TabIndex = 99;
            // 
            // lblEmailInbodyText
            // 
            this.lblEmailInbodyText.Location = new System.Drawing.Point(17, 243);
            this.lblEmailInbodyText.Name = "lblEmailInbodyText";
            this.lblEmailInbodyText.Size = new System.Drawing.Size(125, 20);
            this.lblEmailInbodyText.TabIndex = 98;
            this.lblEmailInbodyText.Values.Text = "Текст в теле письма:";
            // 
            // btnSubjectMask
            // 
            this.btnSubjectMask.Location = new System.Drawing.Point(295, 210);
            this.btnSubjectMask.Name = "btnSubjectMask";
            this.btnSubjectMask.Size = new System.Drawing.Size(26, 25);
            this.btnSubjectMask.TabIndex = 97;
            this.btnSubjectMask.Values.Text = "...";
            this.btnSubjectMask.Click += new System.EventHandler(this.btnSubjectMask_Click);
            // 
            // btnTestEmail
            // 
            this.btnTestEmail.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnTestEmail.Location = new System.Drawing.Point(369, 210);
            this.btnTestEmail.Name = "btnTestEmail";
            this.btnTestEmail.Size = new System.Drawing.Size(110, 25);
            this.btnTestEmail.TabIndex = 96;
            this.btnTestEmail.Values.Text = "Тест передачи";
            this.btnTestEmail.Click += new System.EventHandler(this.btnTestEmail_Click);
            // 
            // txtEmailSubject
            // 
            this.txtEmailSubject.Location = new System.Drawing.Point(61, 211);
            this.txtEmailSubject.MaxLength = 200;
            this.txtEmailSubject.Name = "txtEmailSubject";
            this.txtEmailSubject.Size = new System.Drawing.Size(235, 23);
            this.txtEmailSubject.TabIndex = 95;
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(17, 214);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(41, 20);
            this.label6.TabIndex = 94;
            this.label6.Values.Text = "Тема:";
            // 
            // grbEmails
            // 
            this.grbEmails.BackColor = System.Drawing.Color.Transparent;
            this.grbEmails.Controls.Add(this.btnCopyAddresses);
            this.grbEmails.Controls.Add(this.btnPasteAddresses);
            this.grbEmails.Controls.Add(this.btnRemoveEmail);
            this.grbEmails.Controls.Add(this.lstEmailReceivers);
            this.grbEmails.Controls.Add(this.btnAddEmail);
            this.grbEmails.Controls.Add(this.txtEmailReceiver);
            this.grbEmails.Location = new System.Drawing.Point(17, 0);
            this.grbEmails.Margin = new System.Windows.Forms.Padding(0);
            this.grbEmails.Name = "grbEmails";
            this.grbEmails.Padding = new System.Windows.Forms.Padding(0);
            this.grbEmails.Size = new System.Drawing.Size(435, 206);
            this.grbEmails.TabIndex = 93;
            this.grbEmails.TabStop = false;
            this.grbEmails.Text = "Получатели";
            // 
            // btnCopyAddresses
            // 
            this.btnCopyAddresses.Location = new System.Drawing.Point(225, 139);
            this.btnCopyAddresses.Name = "btnCopyAddresses";
            this.btnCopyAddresses.Size = new System.Drawing.Size(200, 27);
            this.btnCopyAddresses.TabIndex = 28;
            this.btnCopyAddresses.Values.Text = "-> Копировать адреса";
            this.btnCopyAddresses.Click += new System.EventHandler(this.btnCopyAddresses_Click);
            // 
            // btnPasteAddresses
            // 
            this.btnPasteAddresses.Location = new System.Drawing.Point(225, 172);
            this.btnPasteAddresses.Name = "btnPasteAddresses";
            this.btnPasteAddresses.Size = new System.Drawing.Size(200, 27);
            this.btnPasteAddresses.TabIndex = 27;
            this.btnPasteAddresses.Values.Text = "<- Вставить адреса";
            this.btnPasteAddresses.Click += new System.EventHandler(this.btnPasteAddresses_Click);
            // 
            // btnRemoveEmail
            // 
            this.btnRemoveEmail.Location = new System.Drawing.Point(225, 80);
            this.btnRemoveEmail.Name = "btnRemoveEmail";
            this.btnRemoveEmail.Size = new System.Drawing.Size(200, 27);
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
            this.lstEmailReceivers.Size = new System.Drawing.Size(216, 180);
            this.lstEmailReceivers.TabIndex = 18;
            // 
            // btnAddEmail
            // 
            this.btnAddEmail.Location = new System.Drawing.Point(225, 47);
            this.btnAddEmail.Name = "btnAddEmail";
            this.btnAddEmail.Size = new System.Drawing.Size(200, 27);
            this.btnAddEmail.TabIndex = 25;
            this.btnAddEmail.Values.Text = "<< Добавить";
            this.btnAddEmail.Click += new System.EventHandler(this.btnAddEmail_Click);
            // 
            // txtEmailReceiver
            // 
            this.txtEmailReceiver.Location = new System.Drawing.Point(225, 19);
            this.txtEmailReceiver.Name = "txtEmailReceiver";
            this.txtEmailReceiver.Size = new System.Drawing.Size(200, 23);
            this.txtEmailReceiver.TabIndex = 24;
            this.txtEmailReceiver.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtEmailReceiver_KeyPress);
            // 
            // tsESign
            // 
            this.tsESign.AutoHiddenSlideSize = new System.Drawing.Size(200, 200);
            this.tsESign.Controls.Add(this.panEcp);
            this.tsESign.Flags = 65534;
            this.tsESign.LastVisibleSet = true;
            this.tsESign.Margin = new System.Windows.Forms.Padding(0);
            this.tsESign.MinimumSize = new System.Drawing.Size(50, 50);
            this.tsESign.Name = "tsESign";
            this.tsESign.Size = new System.Drawing.Size(503, 272);
            this.tsESign.Text = "ЭЦП";
            this.tsESign.ToolTipTitle = "Page ToolTip";
            this.tsESign.UniqueName = "B9580E4EFB66475A4399870CAC2223B7";
            // 
            // panEcp
            // 
            this.panEcp.Controls.Add(this.lUsedSign);
            this.panEcp.Controls.Add(this.btSelESign);
            this.panEcp.Controls.Add(this.edESign);
            this.panEcp.Controls.Add(this.cbUseESign);
            this.panEcp.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panEcp.Location = new System.Drawing.Point(0, 0);
            this.panEcp.Margin = new System.Windows.Forms.Padding(0);
            this.panEcp.Name = "panEcp";
            this.panEcp.Size = new System.Drawing.Size(503, 272);
            this.panEcp.TabIndex = 29;
            // 
            // lUsedSign
            // 
            this.lUsedSign.Location = new System.Drawing.Point(30, 54);
            this.lUsedSign.Name = "lUsedSign";
            this.lUsedSign.Size = new System.Drawing.Size(134, 20);
            this.lUsedSign.TabIndex = 54;
            this.lUsedSign.Values.Text = "Электронная подпись";
            // 
            // btSelESign
            // 
            this.btSelESign.Enabled = false;
            this.btSelESign.Location = new System.Drawing.Point(352, 77);
            this.btSelESign.Name = "btSelESign";
            this.btSelESign.Size = new System.Drawing.Size(26, 25);
            this.btSelESign.TabIndex = 53;
            this.btSelESign.Values.Text = "...";
            this.btSelESign.Click += new System.EventHandler(this.btSelESign_Click);
            // 
            // edESign
            // 
            this.edESign.AcceptsReturn = true;
            this.edESign.Enabled = false;
            this.edESign.Location = new System.Drawing.Point(30, 78);
            this.edESign.MaxLength = 50;
            this.edESign.Name = "edESign";
            this.edESign.ReadOnly = true;
            this.edESign.Size = new System.Drawing.Size(322, 23);
            this.edESign.TabIndex = 52;
            // 
            // cbUseESign
            // 
            this.cbUseESign.Location = new System.Drawing.Point(30, 21);
            this.cbUseESign.Name = "cbUseESign";
            this.cbUseESign.Size = new System.Drawing.Size(131, 20);
            this.cbUseESign.TabIndex = 27;
            this.cbUseESign.Values.Text = "Использовать ЭЦП";
            this.cbUseESign.CheckedChanged += new System.EventHandler(this.cbUseESign_CheckedChanged);
            // 
            // tsComplicatedMaket
            // 
            this.tsComplicatedMaket.AutoHiddenSlideSize = new System.Drawing.Size(200, 200);
            this.tsComplicatedMaket.Controls.Add(this.panComplicated);
            this.tsComplicatedMaket.Flags = 65534;
            this.tsComplicatedMaket.LastVisibleSet = true;
            this.tsComplicatedMaket.Margin = new System.Windows.Forms.Padding(0);
            this.tsComplicatedMaket.MinimumSize = new System.Drawing.Size(50, 50);
            this.tsComplicatedMaket.Name = "tsComplicatedMaket";
            this.tsComplicatedMaket.Size = new System.Drawing.Size(503, 272);
            this.tsComplicatedMaket.Text = "Составной";
            this.tsComplicatedMaket.ToolTipTitle = "Page ToolTip";
            this.tsComplicatedMaket.UniqueName = "59DA2C35D0EA4F88DB8A3D5D67E076AE";
            // 
            // panComplicated
            // 
            this.panComplicated.Controls.Add(this.kcbComplicatedMaketLeader);
            this.panComplicated.Controls.Add(this.grbComplicatedMakets);
            this.panComplicated.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panComplicated.Location = new System.Drawing.Point(0, 0);
            this.panComplicated.Margin = new System.Windows.Forms.Padding(0);
            this.panComplicated.Name = "panComplicated";
            this.panComplicated.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelAlternate;
            this.panComplicated.Size = new System.Drawing.Size(503, 272);
            this.panComplicated.TabIndex = 29;
            // 
            // kcbComplicatedMaketLeader
            // 
            this.kcbComplicatedMaketLeader.Location = new System.Drawing.Point(35, 7);
            this.kcbComplicatedMaketLeader.Name = "kcbComplicatedMaketLeader";
            this.kcbComplicatedMaketLeader.Size = new System.Drawing.Size(312, 20);
            this.kcbComplicatedMaketLeader.TabIndex = 94;
            this.kcbComplicatedMaketLeader.Values.Text = "Режим составного макета (текущий макет - лидер)";
            this.kcbComplicatedMaketLeader.CheckedChanged += new System.EventHandler(this.kcbComplicatedMaketLeader_CheckedChanged);
            // 
            // grbComplicatedMakets
            // 
            this.grbComplicatedMakets.BackColor = System.Drawing.Color.Transparent;
            this.grbComplicatedMakets.Controls.Add(this.panSlaveList);
            this.grbComplicatedMakets.Controls.Add(this.kbCMDel);
            this.grbComplicatedMakets.Controls.Add(this.kbCMAdd);
            this.grbComplicatedMakets.Enabled = false;
            this.grbComplicatedMakets.Location = new System.Drawing.Point(32, 34);
            this.grbComplicatedMakets.Margin = new System.Windows.Forms.Padding(0);
            this.grbComplicatedMakets.Name = "grbComplicatedMakets";
            this.grbComplicatedMakets.Padding = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.grbComplicatedMakets.Size = new System.Drawing.Size(410, 222);
            this.grbComplicatedMakets.TabIndex = 93;
            this.grbComplicatedMakets.TabStop = false;
            this.grbComplicatedMakets.Text = "Подчиненные макеты (которые составят единый результирующий файл)";
            // 
            // panSlaveList
            // 
            this.panSlaveList.Controls.Add(this.grdSlaveList);
            this.panSlaveList.Dock = System.Windows.Forms.DockStyle.Top;
            this.panSlaveList.Location = new System.Drawing.Point(5, 13);
            this.panSlaveList.Margin = new System.Windows.Forms.Padding(0);
            this.panSlaveList.Name = "panSlaveList";
            this.panSlaveList.Size = new System.Drawing.Size(400, 162);
            this.panSlaveList.TabIndex = 28;
            // 
            // grdSlaveList
            // 
            this.grdSlaveList.AllowUserToAddRows = false;
            this.grdSlaveList.AllowUserToDeleteRows = false;
            this.grdSlaveList.AllowUserToResizeColumns = false;
            this.grdSlaveList.AllowUserToResizeRows = false;
            this.grdSlaveList.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.cMark,
            this.cId,
            this.cNumInList,
            this.cTaskName});
            this.grdSlaveList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grdSlaveList.Location = new System.Drawing.Point(0, 0);
            this.grdSlaveList.Margin = new System.Windows.Forms.Padding(0);
            this.grdSlaveList.Name = "grdSlaveList";
            this.grdSlaveList.RowHeadersVisible = false;
            this.grdSlaveList.Size = new System.Drawing.Size(400, 162);
            this.grdSlaveList.TabIndex = 0;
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
            this.kbCMDel.Location = new System.Drawing.Point(218, 184);
            this.kbCMDel.Name = "kbCMDel";
            this.kbCMDel.Size = new System.Drawing.Size(178, 27);
            this.kbCMDel.TabIndex = 26;
            this.kbCMDel.Values.Text = "Удалить";
            this.kbCMDel.Click += new System.EventHandler(this.kbCMDel_Click);
            // 
            // kbCMAdd
            // 
            this.kbCMAdd.Location = new System.Drawing.Point(14, 184);
            this.kbCMAdd.Name = "kbCMAdd";
            this.kbCMAdd.Size = new System.Drawing.Size(178, 27);
            this.kbCMAdd.TabIndex = 25;
            this.kbCMAdd.Values.Text = "Добавить";
            this.kbCMAdd.Click += new System.EventHandler(this.kbCMAdd_Click);
            // 
            // tsAdditional
            // 
            this.tsAdditional.AutoHiddenSlideSize = new System.Drawing.Size(200, 200);
            this.tsAdditional.Controls.Add(this.panAdditional);
            this.tsAdditional.Flags = 65534;
            this.tsAdditional.LastVisibleSet = true;
            this.tsAdditional.Margin = new System.Windows.Forms.Padding(0);
            this.tsAdditional.MinimumSize = new System.Drawing.Size(50, 50);
            this.tsAdditional.Name = "tsAdditional";
            this.tsAdditional.Size = new System.Drawing.Size(503, 272);
            this.tsAdditional.Text = "Дополнительно";
            this.tsAdditional.ToolTipTitle = "Page ToolTip";
            this.tsAdditional.UniqueName = "88FA8C3F59FC41C856AD14895C14BD46";
            // 
            // panAdditional
            // 
            this.panAdditional.Controls.Add(this.chbDisablePokazRecalc);
            this.panAdditional.Controls.Add(this.grbNodes);
            this.panAdditional.Controls.Add(this.grbMaketMaking);
            this.panAdditional.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panAdditional.Location = new System.Drawing.Point(0, 0);
            this.panAdditional.Margin = new System.Windows.Forms.Padding(0);
            this.panAdditional.Name = "panAdditional";
            this.panAdditional.Size = new System.Drawing.Size(503, 272);
            this.panAdditional.TabIndex = 30;
            // 
            // chbDisablePokazRecalc
            // 
            this.chbDisablePokazRecalc.Location = new System.Drawing.Point(31, 3);
            this.chbDisablePokazRecalc.Name = "chbDisablePokazRecalc";
            this.chbDisablePokazRecalc.Size = new System.Drawing.Size(383, 20);
            this.chbDisablePokazRecalc.TabIndex = 68;
            this.chbDisablePokazRecalc.Values.Text = "Не пересчитывать показания после приема суточного графика";
            // 
            // grbNodes
            // 
            this.grbNodes.BackColor = System.Drawing.Color.Transparent;
            this.grbNodes.Controls.Add(this.cbbSendingNodeDenom);
            this.grbNodes.Controls.Add(this.cbbSelectNodeDenom);
            this.grbNodes.Controls.Add(this.lblSendingNodeDenom);
            this.grbNodes.Controls.Add(this.lblSelectNodeDenom);
            this.grbNodes.Controls.Add(this.lblEmailParamDenom);
            this.grbNodes.Controls.Add(this.txtEmailParamDenom);
            this.grbNodes.Location = new System.Drawing.Point(20, 86);
            this.grbNodes.Margin = new System.Windows.Forms.Padding(0);
            this.grbNodes.Name = "grbNodes";
            this.grbNodes.Padding = new System.Windows.Forms.Padding(0);
            this.grbNodes.Size = new System.Drawing.Size(435, 110);
            this.grbNodes.TabIndex = 79;
            this.grbNodes.TabStop = false;
            this.grbNodes.Text = "Работа с узлами дерева";
            // 
            // cbbSendingNodeDenom
            // 
            this.cbbSendingNodeDenom.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cbbSendingNodeDenom.DisplayMember = "Value";
            this.cbbSendingNodeDenom.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbbSendingNodeDenom.DropDownWidth = 67;
            this.cbbSendingNodeDenom.FormattingEnabled = true;
            this.cbbSendingNodeDenom.Location = new System.Drawing.Point(232, 48);
            this.cbbSendingNodeDenom.Name = "cbbSendingNodeDenom";
            this.cbbSendingNodeDenom.Size = new System.Drawing.Size(196, 21);
            this.cbbSendingNodeDenom.TabIndex = 83;
            this.cbbSendingNodeDenom.ValueMember = "Key";
            this.cbbSendingNodeDenom.SelectedIndexChanged += new System.EventHandler(this.cbbSendingNodeDenom_SelectedIndexChanged);
            // 
            // cbbSelectNodeDenom
            // 
            this.cbbSelectNodeDenom.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cbbSelectNodeDenom.DisplayMember = "Value";
            this.cbbSelectNodeDenom.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbbSelectNodeDenom.DropDownWidth = 67;
            this.cbbSelectNodeDenom.FormattingEnabled = true;
            this.cbbSelectNodeDenom.Location = new System.Drawing.Point(232, 21);
            this.cbbSelectNodeDenom.Name = "cbbSelectNodeDenom";
            this.cbbSelectNodeDenom.Size = new System.Drawing.Size(196, 21);
            this.cbbSelectNodeDenom.TabIndex = 82;
            this.cbbSelectNodeDenom.ValueMember = "Key";
            // 
            // lblSendingNodeDenom
            // 
            this.lblSendingNodeDenom.Location = new System.Drawing.Point(10, 49);
            this.lblSendingNodeDenom.Margin = new System.Windows.Forms.Padding(0);
            this.lblSendingNodeDenom.Name = "lblSendingNodeDenom";
            this.lblSendingNodeDenom.Size = new System.Drawing.Size(191, 20);
            this.lblSendingNodeDenom.TabIndex = 81;
            this.lblSendingNodeDenom.Values.Text = "Идентификатор узла генерации";
            this.lblSendingNodeDenom.Visible = false;
            // 
            // lblSelectNodeDenom
            // 
            this.lblSelectNodeDenom.Location = new System.Drawing.Point(10, 22);
            this.lblSelectNodeDenom.Margin = new System.Windows.Forms.Padding(0);
            this.lblSelectNodeDenom.Name = "lblSelectNodeDenom";
            this.lblSelectNodeDenom.Size = new System.Drawing.Size(174, 20);
            this.lblSelectNodeDenom.TabIndex = 80;
            this.lblSelectNodeDenom.Values.Text = "Идентификатор узла выбора";
            this.lblSelectNodeDenom.Visible = false;
            // 
            // lblEmailParamDenom
            // 
            this.lblEmailParamDenom.Location = new System.Drawing.Point(10, 75);
            this.lblEmailParamDenom.Margin = new System.Windows.Forms.Padding(0);
            this.lblEmailParamDenom.Name = "lblEmailParamDenom";
            this.lblEmailParamDenom.Size = new System.Drawing.Size(206, 20);
            this.lblEmailParamDenom.TabIndex = 76;
            this.lblEmailParamDenom.Values.Text = "Идентификатор параметра адреса";
            this.lblEmailParamDenom.Visible = false;
            // 
            // txtEmailParamDenom
            // 
            this.txtEmailParamDenom.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.txtEmailParamDenom.Location = new System.Drawing.Point(232, 75);
            this.txtEmailParamDenom.Margin = new System.Windows.Forms.Padding(0);
            this.txtEmailParamDenom.MaxLength = 25;
            this.txtEmailParamDenom.Name = "txtEmailParamDenom";
            this.txtEmailParamDenom.Size = new System.Drawing.Size(196, 23);
            this.txtEmailParamDenom.TabIndex = 74;
            this.txtEmailParamDenom.Visible = false;
            // 
            // grbMaketMaking
            // 
            this.grbMaketMaking.BackColor = System.Drawing.Color.Transparent;
            this.grbMaketMaking.Controls.Add(this.chbUseTemplateParser);
            this.grbMaketMaking.Controls.Add(this.chbConvertToPDF);
            this.grbMaketMaking.Location = new System.Drawing.Point(20, 26);
            this.grbMaketMaking.Margin = new System.Windows.Forms.Padding(0);
            this.grbMaketMaking.Name = "grbMaketMaking";
            this.grbMaketMaking.Padding = new System.Windows.Forms.Padding(0);
            this.grbMaketMaking.Size = new System.Drawing.Size(435, 50);
            this.grbMaketMaking.TabIndex = 78;
            this.grbMaketMaking.TabStop = false;
            this.grbMaketMaking.Text = "Формирование";
            // 
            // chbUseTemplateParser
            // 
            this.chbUseTemplateParser.Location = new System.Drawing.Point(11, 20);
            this.chbUseTemplateParser.Name = "chbUseTemplateParser";
            this.chbUseTemplateParser.Size = new System.Drawing.Size(158, 20);
            this.chbUseTemplateParser.TabIndex = 75;
            this.chbUseTemplateParser.Values.Text = "Формировать как отчет";
            this.chbUseTemplateParser.Visible = false;
            this.chbUseTemplateParser.CheckedChanged += new System.EventHandler(this.chbUseTemplateParser_CheckedChanged);
            // 
            // chbConvertToPDF
            // 
            this.chbConvertToPDF.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.chbConvertToPDF.Location = new System.Drawing.Point(282, 20);
            this.chbConvertToPDF.Name = "chbConvertToPDF";
            this.chbConvertToPDF.Size = new System.Drawing.Size(146, 20);
            this.chbConvertToPDF.TabIndex = 77;
            this.chbConvertToPDF.Values.Text = "Преобразовать в PDF";
            this.chbConvertToPDF.Visible = false;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(243, 305);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(109, 27);
            this.btnCancel.TabIndex = 11;
            this.btnCancel.Values.Image = ((System.Drawing.Image)(resources.GetObject("btnCancel.Values.Image")));
            this.btnCancel.Values.Text = "Отмена";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(105, 305);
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
            // AddTask
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(505, 341);
            this.Controls.Add(this.panForm);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddTask";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Настройки макета";
            this.Load += new System.EventHandler(this.AddTask_Load);
            this.Shown += new System.EventHandler(this.addTask_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.panForm)).EndInit();
            this.panForm.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.TC)).EndInit();
            this.TC.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.tsMain)).EndInit();
            this.tsMain.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panMain)).EndInit();
            this.panMain.ResumeLayout(false);
            this.panMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imgDirection)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbbMaketClass)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbbMaketTypes)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbbTransportType)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tsMaket)).EndInit();
            this.tsMaket.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panMaket)).EndInit();
            this.panMaket.ResumeLayout(false);
            this.panMaket.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbbLossesUseType)).EndInit();
            this.grbEnergyUnit.ResumeLayout(false);
            this.grbEnergyUnit.PerformLayout();
            this.grbFinal.ResumeLayout(false);
            this.grbFinal.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbbTextEncoding)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tsRound)).EndInit();
            this.tsRound.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panNumbers)).EndInit();
            this.panNumbers.ResumeLayout(false);
            this.grbNumberMask.ResumeLayout(false);
            this.grbNumberMask.PerformLayout();
            this.grbRounding.ResumeLayout(false);
            this.grbRounding.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbbRoundType)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tsDirections)).EndInit();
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
            ((System.ComponentModel.ISupportInitialize)(this.tsEmail)).EndInit();
            this.tsEmail.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panEmail)).EndInit();
            this.panEmail.ResumeLayout(false);
            this.panEmail.PerformLayout();
            this.grbEmails.ResumeLayout(false);
            this.grbEmails.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tsESign)).EndInit();
            this.tsESign.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panEcp)).EndInit();
            this.panEcp.ResumeLayout(false);
            this.panEcp.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tsComplicatedMaket)).EndInit();
            this.tsComplicatedMaket.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panComplicated)).EndInit();
            this.panComplicated.ResumeLayout(false);
            this.panComplicated.PerformLayout();
            this.grbComplicatedMakets.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panSlaveList)).EndInit();
            this.panSlaveList.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.grdSlaveList)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tsAdditional)).EndInit();
            this.tsAdditional.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panAdditional)).EndInit();
            this.panAdditional.ResumeLayout(false);
            this.panAdditional.PerformLayout();
            this.grbNodes.ResumeLayout(false);
            this.grbNodes.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbbSendingNodeDenom)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbbSelectNodeDenom)).EndInit();
            this.grbMaketMaking.ResumeLayout(false);
            this.grbMaketMaking.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
