namespace ARM.Conf
{
	partial class ScriptErrorF
	{
		/// <summary>
		/// Требуется переменная конструктора.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Освободить все используемые ресурсы.
		/// </summary>
		/// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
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
		/// Обязательный метод для поддержки конструктора - не изменяйте
		/// содержимое данного метода при помощи редактора кода.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScriptErrorF));
			this.kryptonPanel = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
			this.tabCtrl = new System.Windows.Forms.TabControl();
			this.tabMain = new System.Windows.Forms.TabPage();
			this.kryptonPanel3 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
			this.edError = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
			this.edName = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
			this.cbbPriority = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
			this.lblErrorCode = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
			this.lblPriority = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
			this.lblDescr = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
			this.lblScriptName = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
			this.edRes = new ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown();
			this.tabEmail = new System.Windows.Forms.TabPage();
			this.panEmail = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
			this.chbMail = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
			this.grbMail = new System.Windows.Forms.GroupBox();
			this.cbRepeatMail = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
			this.edTmMail = new ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown();
			this.lTmMail = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
			this.txtEmail = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
			this.txtBody = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
			this.lblBody = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
			this.txtSubject = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
			this.lblSubject = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
			this.btnDelEmail = new ComponentFactory.Krypton.Toolkit.KryptonButton();
			this.btnAddEmail = new ComponentFactory.Krypton.Toolkit.KryptonButton();
			this.lstEmails = new ComponentFactory.Krypton.Toolkit.KryptonListBox();
			this.tabSMS = new System.Windows.Forms.TabPage();
			this.panSMS = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
			this.chbSMS = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
			this.grbSMS = new System.Windows.Forms.GroupBox();
			this.edTmSms = new ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown();
			this.lTmSms = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
			this.cbSmsPoint = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
			this.lblSmsMessage = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
			this.tbSmsMessage = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
			this.labelSmsRs = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
			this.btOK = new ComponentFactory.Krypton.Toolkit.KryptonButton();
			this.btCancel = new ComponentFactory.Krypton.Toolkit.KryptonButton();
			this.cbRepeatSms = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
			((System.ComponentModel.ISupportInitialize)(this.kryptonPanel)).BeginInit();
			this.kryptonPanel.SuspendLayout();
			this.tabCtrl.SuspendLayout();
			this.tabMain.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.kryptonPanel3)).BeginInit();
			this.kryptonPanel3.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.edName)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.cbbPriority)).BeginInit();
			this.tabEmail.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.panEmail)).BeginInit();
			this.panEmail.SuspendLayout();
			this.grbMail.SuspendLayout();
			this.tabSMS.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.panSMS)).BeginInit();
			this.panSMS.SuspendLayout();
			this.grbSMS.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.cbSmsPoint)).BeginInit();
			this.SuspendLayout();
			// 
			// kryptonPanel
			// 
			this.kryptonPanel.Controls.Add(this.tabCtrl);
			this.kryptonPanel.Controls.Add(this.btOK);
			this.kryptonPanel.Controls.Add(this.btCancel);
			this.kryptonPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.kryptonPanel.Location = new System.Drawing.Point(0, 0);
			this.kryptonPanel.Name = "kryptonPanel";
			this.kryptonPanel.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.kryptonPanel.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.ControlRibbon;
			this.kryptonPanel.Size = new System.Drawing.Size(393, 402);
			this.kryptonPanel.TabIndex = 0;
			// 
			// tabCtrl
			// 
			this.tabCtrl.Controls.Add(this.tabMain);
			this.tabCtrl.Controls.Add(this.tabEmail);
			this.tabCtrl.Controls.Add(this.tabSMS);
			this.tabCtrl.Dock = System.Windows.Forms.DockStyle.Top;
			this.tabCtrl.Location = new System.Drawing.Point(0, 0);
			this.tabCtrl.Name = "tabCtrl";
			this.tabCtrl.SelectedIndex = 0;
			this.tabCtrl.Size = new System.Drawing.Size(393, 355);
			this.tabCtrl.TabIndex = 95;
			// 
			// tabMain
			// 
			this.tabMain.Controls.Add(this.kryptonPanel3);
			this.tabMain.Location = new System.Drawing.Point(4, 22);
			this.tabMain.Name = "tabMain";
			this.tabMain.Size = new System.Drawing.Size(385, 329);
			this.tabMain.TabIndex = 0;
			this.tabMain.Text = "Основные";
			this.tabMain.UseVisualStyleBackColor = true;
			// 
			// kryptonPanel3
			// 
			this.kryptonPanel3.Controls.Add(this.edError);
			this.kryptonPanel3.Controls.Add(this.edName);
			this.kryptonPanel3.Controls.Add(this.cbbPriority);
			this.kryptonPanel3.Controls.Add(this.lblErrorCode);
			this.kryptonPanel3.Controls.Add(this.lblPriority);
			this.kryptonPanel3.Controls.Add(this.lblDescr);
			this.kryptonPanel3.Controls.Add(this.lblScriptName);
			this.kryptonPanel3.Controls.Add(this.edRes);
			this.kryptonPanel3.Dock = System.Windows.Forms.DockStyle.Fill;
			this.kryptonPanel3.Location = new System.Drawing.Point(0, 0);
			this.kryptonPanel3.Name = "kryptonPanel3";
			this.kryptonPanel3.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.kryptonPanel3.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
			this.kryptonPanel3.Size = new System.Drawing.Size(385, 329);
			this.kryptonPanel3.TabIndex = 1;
			// 
			// edError
			// 
			this.edError.InputControlStyle = ComponentFactory.Krypton.Toolkit.InputControlStyle.Standalone;
			this.edError.Location = new System.Drawing.Point(128, 70);
			this.edError.Name = "edError";
			this.edError.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.edError.Size = new System.Drawing.Size(240, 20);
			this.edError.TabIndex = 2;
			this.edError.TextChanged += new System.EventHandler(this.edError_TextChanged);
			// 
			// edName
			// 
			this.edName.DropBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.ControlClient;
			this.edName.DropButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.InputControl;
			this.edName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.edName.DropDownWidth = 297;
			this.edName.InputControlStyle = ComponentFactory.Krypton.Toolkit.InputControlStyle.Standalone;
			this.edName.ItemStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.ListItem;
			this.edName.Location = new System.Drawing.Point(128, 15);
			this.edName.Name = "edName";
			this.edName.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.edName.Size = new System.Drawing.Size(240, 21);
			this.edName.TabIndex = 0;
			this.edName.SelectedIndexChanged += new System.EventHandler(this.edName_SelectedIndexChanged);
			// 
			// cbbPriority
			// 
			this.cbbPriority.DropBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.ControlClient;
			this.cbbPriority.DropButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.InputControl;
			this.cbbPriority.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbbPriority.DropDownWidth = 297;
			this.cbbPriority.InputControlStyle = ComponentFactory.Krypton.Toolkit.InputControlStyle.Standalone;
			this.cbbPriority.ItemStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.ListItem;
			this.cbbPriority.Location = new System.Drawing.Point(128, 96);
			this.cbbPriority.Name = "cbbPriority";
			this.cbbPriority.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.cbbPriority.Size = new System.Drawing.Size(240, 21);
			this.cbbPriority.TabIndex = 3;
			this.cbbPriority.SelectedIndexChanged += new System.EventHandler(this.cbbPriority_SelectedIndexChanged);
			// 
			// lblErrorCode
			// 
			this.lblErrorCode.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
			this.lblErrorCode.Location = new System.Drawing.Point(7, 44);
			this.lblErrorCode.Name = "lblErrorCode";
			this.lblErrorCode.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.lblErrorCode.Size = new System.Drawing.Size(80, 20);
			this.lblErrorCode.TabIndex = 90;
			this.lblErrorCode.Text = "Код ошибки";
			this.lblErrorCode.Values.Image = null;
			this.lblErrorCode.Values.Text = "Код ошибки";
			// 
			// lblPriority
			// 
			this.lblPriority.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
			this.lblPriority.Location = new System.Drawing.Point(7, 97);
			this.lblPriority.Name = "lblPriority";
			this.lblPriority.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.lblPriority.Size = new System.Drawing.Size(72, 20);
			this.lblPriority.TabIndex = 94;
			this.lblPriority.Text = "Приоритет";
			this.lblPriority.Values.Image = null;
			this.lblPriority.Values.Text = "Приоритет";
			// 
			// lblDescr
			// 
			this.lblDescr.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
			this.lblDescr.Location = new System.Drawing.Point(7, 70);
			this.lblDescr.Name = "lblDescr";
			this.lblDescr.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.lblDescr.Size = new System.Drawing.Size(115, 20);
			this.lblDescr.TabIndex = 91;
			this.lblDescr.Text = "Описание ошибки";
			this.lblDescr.Values.Image = null;
			this.lblDescr.Values.Text = "Описание ошибки";
			// 
			// lblScriptName
			// 
			this.lblScriptName.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
			this.lblScriptName.Location = new System.Drawing.Point(7, 16);
			this.lblScriptName.Name = "lblScriptName";
			this.lblScriptName.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.lblScriptName.Size = new System.Drawing.Size(113, 20);
			this.lblScriptName.TabIndex = 92;
			this.lblScriptName.Text = "Название скрипта";
			this.lblScriptName.Values.Image = null;
			this.lblScriptName.Values.Text = "Название скрипта";
			// 
			// edRes
			// 
			this.edRes.InputControlStyle = ComponentFactory.Krypton.Toolkit.InputControlStyle.Standalone;
			this.edRes.Location = new System.Drawing.Point(128, 42);
			this.edRes.Maximum = new decimal(new int[] {
            100000000,
            0,
            0,
            0});
			this.edRes.Name = "edRes";
			this.edRes.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.edRes.Size = new System.Drawing.Size(67, 22);
			this.edRes.TabIndex = 1;
			this.edRes.UpDownButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.InputControl;
			this.edRes.ValueChanged += new System.EventHandler(this.edRes_ValueChanged);
			// 
			// tabEmail
			// 
			this.tabEmail.Controls.Add(this.panEmail);
			this.tabEmail.Location = new System.Drawing.Point(4, 22);
			this.tabEmail.Name = "tabEmail";
			this.tabEmail.Size = new System.Drawing.Size(385, 329);
			this.tabEmail.TabIndex = 1;
			this.tabEmail.Text = "E-mail";
			this.tabEmail.UseVisualStyleBackColor = true;
			// 
			// panEmail
			// 
			this.panEmail.Controls.Add(this.chbMail);
			this.panEmail.Controls.Add(this.grbMail);
			this.panEmail.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panEmail.Location = new System.Drawing.Point(0, 0);
			this.panEmail.Name = "panEmail";
			this.panEmail.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.panEmail.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
			this.panEmail.Size = new System.Drawing.Size(385, 329);
			this.panEmail.TabIndex = 1;
			// 
			// chbMail
			// 
			this.chbMail.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
			this.chbMail.Location = new System.Drawing.Point(15, 3);
			this.chbMail.Name = "chbMail";
			this.chbMail.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.chbMail.Size = new System.Drawing.Size(153, 20);
			this.chbMail.TabIndex = 0;
			this.chbMail.Text = "Уведомление на почту";
			this.chbMail.Values.Image = null;
			this.chbMail.Values.Text = "Уведомление на почту";
			this.chbMail.CheckedChanged += new System.EventHandler(this.chbMail_CheckedChanged);
			// 
			// grbMail
			// 
			this.grbMail.Controls.Add(this.cbRepeatMail);
			this.grbMail.Controls.Add(this.edTmMail);
			this.grbMail.Controls.Add(this.lTmMail);
			this.grbMail.Controls.Add(this.txtEmail);
			this.grbMail.Controls.Add(this.txtBody);
			this.grbMail.Controls.Add(this.lblBody);
			this.grbMail.Controls.Add(this.txtSubject);
			this.grbMail.Controls.Add(this.lblSubject);
			this.grbMail.Controls.Add(this.btnDelEmail);
			this.grbMail.Controls.Add(this.btnAddEmail);
			this.grbMail.Controls.Add(this.lstEmails);
			this.grbMail.Location = new System.Drawing.Point(15, 26);
			this.grbMail.Margin = new System.Windows.Forms.Padding(0);
			this.grbMail.Name = "grbMail";
			this.grbMail.Padding = new System.Windows.Forms.Padding(0);
			this.grbMail.Size = new System.Drawing.Size(344, 292);
			this.grbMail.TabIndex = 56;
			this.grbMail.TabStop = false;
			this.grbMail.Text = "Настройки почты";
			// 
			// cbRepeatMail
			// 
			this.cbRepeatMail.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
			this.cbRepeatMail.Location = new System.Drawing.Point(12, 268);
			this.cbRepeatMail.Name = "cbRepeatMail";
			this.cbRepeatMail.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.cbRepeatMail.Size = new System.Drawing.Size(264, 20);
			this.cbRepeatMail.TabIndex = 10;
			this.cbRepeatMail.Text = "Отправлять повторно в режиме \"тишины\"";
			this.cbRepeatMail.Values.Image = null;
			this.cbRepeatMail.Values.Text = "Отправлять повторно в режиме \"тишины\"";
			// 
			// edTmMail
			// 
			this.edTmMail.InputControlStyle = ComponentFactory.Krypton.Toolkit.InputControlStyle.Standalone;
			this.edTmMail.Location = new System.Drawing.Point(160, 241);
			this.edTmMail.Maximum = new decimal(new int[] {
            100000000,
            0,
            0,
            0});
			this.edTmMail.Name = "edTmMail";
			this.edTmMail.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.edTmMail.Size = new System.Drawing.Size(67, 22);
			this.edTmMail.TabIndex = 9;
			this.edTmMail.UpDownButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.InputControl;
			this.edTmMail.ValueChanged += new System.EventHandler(this.edTmMail_ValueChanged);
			// 
			// lTmMail
			// 
			this.lTmMail.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
			this.lTmMail.Location = new System.Drawing.Point(12, 243);
			this.lTmMail.Name = "lTmMail";
			this.lTmMail.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.lTmMail.Size = new System.Drawing.Size(138, 20);
			this.lTmMail.TabIndex = 8;
			this.lTmMail.Text = "Время \"тишины\" (мин)";
			this.lTmMail.Values.Image = null;
			this.lTmMail.Values.Text = "Время \"тишины\" (мин)";
			// 
			// txtEmail
			// 
			this.txtEmail.InputControlStyle = ComponentFactory.Krypton.Toolkit.InputControlStyle.Standalone;
			this.txtEmail.Location = new System.Drawing.Point(112, 16);
			this.txtEmail.Name = "txtEmail";
			this.txtEmail.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.txtEmail.Size = new System.Drawing.Size(225, 20);
			this.txtEmail.TabIndex = 1;
			this.txtEmail.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtEmail_KeyPress);
			// 
			// txtBody
			// 
			this.txtBody.InputControlStyle = ComponentFactory.Krypton.Toolkit.InputControlStyle.Standalone;
			this.txtBody.Location = new System.Drawing.Point(112, 162);
			this.txtBody.Multiline = true;
			this.txtBody.Name = "txtBody";
			this.txtBody.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.txtBody.Size = new System.Drawing.Size(225, 75);
			this.txtBody.TabIndex = 7;
			this.txtBody.TextChanged += new System.EventHandler(this.txtBody_TextChanged);
			// 
			// lblBody
			// 
			this.lblBody.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
			this.lblBody.Location = new System.Drawing.Point(12, 162);
			this.lblBody.Name = "lblBody";
			this.lblBody.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.lblBody.Size = new System.Drawing.Size(80, 20);
			this.lblBody.TabIndex = 6;
			this.lblBody.Text = "Сообщение:";
			this.lblBody.Values.Image = null;
			this.lblBody.Values.Text = "Сообщение:";
			// 
			// txtSubject
			// 
			this.txtSubject.InputControlStyle = ComponentFactory.Krypton.Toolkit.InputControlStyle.Standalone;
			this.txtSubject.Location = new System.Drawing.Point(112, 136);
			this.txtSubject.Name = "txtSubject";
			this.txtSubject.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.txtSubject.Size = new System.Drawing.Size(225, 20);
			this.txtSubject.TabIndex = 5;
			this.txtSubject.TextChanged += new System.EventHandler(this.txtSubject_TextChanged);
			// 
			// lblSubject
			// 
			this.lblSubject.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
			this.lblSubject.Location = new System.Drawing.Point(12, 136);
			this.lblSubject.Name = "lblSubject";
			this.lblSubject.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.lblSubject.Size = new System.Drawing.Size(41, 20);
			this.lblSubject.TabIndex = 4;
			this.lblSubject.Text = "Тема:";
			this.lblSubject.Values.Image = null;
			this.lblSubject.Values.Text = "Тема:";
			// 
			// btnDelEmail
			// 
			this.btnDelEmail.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.Standalone;
			this.btnDelEmail.Location = new System.Drawing.Point(12, 45);
			this.btnDelEmail.Name = "btnDelEmail";
			this.btnDelEmail.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.btnDelEmail.Size = new System.Drawing.Size(89, 25);
			this.btnDelEmail.TabIndex = 2;
			this.btnDelEmail.Text = "Удалить";
			this.btnDelEmail.Values.Image = null;
			this.btnDelEmail.Values.ImageStates.ImageCheckedNormal = null;
			this.btnDelEmail.Values.ImageStates.ImageCheckedPressed = null;
			this.btnDelEmail.Values.ImageStates.ImageCheckedTracking = null;
			this.btnDelEmail.Values.Text = "Удалить";
			this.btnDelEmail.Click += new System.EventHandler(this.btnDelEmail_Click);
			// 
			// btnAddEmail
			// 
			this.btnAddEmail.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.Standalone;
			this.btnAddEmail.Location = new System.Drawing.Point(12, 16);
			this.btnAddEmail.Name = "btnAddEmail";
			this.btnAddEmail.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.btnAddEmail.Size = new System.Drawing.Size(89, 25);
			this.btnAddEmail.TabIndex = 0;
			this.btnAddEmail.Text = "Добавить";
			this.btnAddEmail.Values.Image = null;
			this.btnAddEmail.Values.ImageStates.ImageCheckedNormal = null;
			this.btnAddEmail.Values.ImageStates.ImageCheckedPressed = null;
			this.btnAddEmail.Values.ImageStates.ImageCheckedTracking = null;
			this.btnAddEmail.Values.Text = "Добавить";
			this.btnAddEmail.Click += new System.EventHandler(this.btnAddEmail_Click);
			// 
			// lstEmails
			// 
			this.lstEmails.BackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.InputControlStandalone;
			this.lstEmails.BorderStyle = ComponentFactory.Krypton.Toolkit.PaletteBorderStyle.InputControlStandalone;
			this.lstEmails.ItemStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.ListItem;
			this.lstEmails.Location = new System.Drawing.Point(112, 45);
			this.lstEmails.Name = "lstEmails";
			this.lstEmails.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.lstEmails.Size = new System.Drawing.Size(225, 85);
			this.lstEmails.TabIndex = 3;
			this.lstEmails.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.lstEmails_KeyPress);
			// 
			// tabSMS
			// 
			this.tabSMS.Controls.Add(this.panSMS);
			this.tabSMS.Location = new System.Drawing.Point(4, 22);
			this.tabSMS.Name = "tabSMS";
			this.tabSMS.Size = new System.Drawing.Size(385, 329);
			this.tabSMS.TabIndex = 2;
			this.tabSMS.Text = "SMS";
			this.tabSMS.UseVisualStyleBackColor = true;
			// 
			// panSMS
			// 
			this.panSMS.Controls.Add(this.chbSMS);
			this.panSMS.Controls.Add(this.grbSMS);
			this.panSMS.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panSMS.Location = new System.Drawing.Point(0, 0);
			this.panSMS.Name = "panSMS";
			this.panSMS.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.panSMS.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
			this.panSMS.Size = new System.Drawing.Size(385, 329);
			this.panSMS.TabIndex = 2;
			// 
			// chbSMS
			// 
			this.chbSMS.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
			this.chbSMS.Location = new System.Drawing.Point(15, 3);
			this.chbSMS.Name = "chbSMS";
			this.chbSMS.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.chbSMS.Size = new System.Drawing.Size(145, 20);
			this.chbSMS.TabIndex = 0;
			this.chbSMS.Text = "Уведомление по SMS";
			this.chbSMS.Values.Image = null;
			this.chbSMS.Values.Text = "Уведомление по SMS";
			this.chbSMS.CheckedChanged += new System.EventHandler(this.chbSMS_CheckedChanged);
			// 
			// grbSMS
			// 
			this.grbSMS.Controls.Add(this.cbRepeatSms);
			this.grbSMS.Controls.Add(this.edTmSms);
			this.grbSMS.Controls.Add(this.lTmSms);
			this.grbSMS.Controls.Add(this.cbSmsPoint);
			this.grbSMS.Controls.Add(this.lblSmsMessage);
			this.grbSMS.Controls.Add(this.tbSmsMessage);
			this.grbSMS.Controls.Add(this.labelSmsRs);
			this.grbSMS.Enabled = false;
			this.grbSMS.Location = new System.Drawing.Point(15, 26);
			this.grbSMS.Margin = new System.Windows.Forms.Padding(0);
			this.grbSMS.Name = "grbSMS";
			this.grbSMS.Padding = new System.Windows.Forms.Padding(0);
			this.grbSMS.Size = new System.Drawing.Size(357, 292);
			this.grbSMS.TabIndex = 56;
			this.grbSMS.TabStop = false;
			this.grbSMS.Text = "Настройки SMS";
			// 
			// edTmSms
			// 
			this.edTmSms.InputControlStyle = ComponentFactory.Krypton.Toolkit.InputControlStyle.Standalone;
			this.edTmSms.Location = new System.Drawing.Point(151, 154);
			this.edTmSms.Maximum = new decimal(new int[] {
            100000000,
            0,
            0,
            0});
			this.edTmSms.Name = "edTmSms";
			this.edTmSms.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.edTmSms.Size = new System.Drawing.Size(67, 22);
			this.edTmSms.TabIndex = 2;
			this.edTmSms.UpDownButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.InputControl;
			this.edTmSms.ValueChanged += new System.EventHandler(this.edTmSms_ValueChanged);
			// 
			// lTmSms
			// 
			this.lTmSms.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
			this.lTmSms.Location = new System.Drawing.Point(3, 156);
			this.lTmSms.Name = "lTmSms";
			this.lTmSms.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.lTmSms.Size = new System.Drawing.Size(138, 20);
			this.lTmSms.TabIndex = 71;
			this.lTmSms.Text = "Время \"тишины\" (мин)";
			this.lTmSms.Values.Image = null;
			this.lTmSms.Values.Text = "Время \"тишины\" (мин)";
			// 
			// cbSmsPoint
			// 
			this.cbSmsPoint.DropBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.ControlClient;
			this.cbSmsPoint.DropButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.InputControl;
			this.cbSmsPoint.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbSmsPoint.DropDownWidth = 297;
			this.cbSmsPoint.InputControlStyle = ComponentFactory.Krypton.Toolkit.InputControlStyle.Standalone;
			this.cbSmsPoint.ItemStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.ListItem;
			this.cbSmsPoint.Location = new System.Drawing.Point(151, 28);
			this.cbSmsPoint.Name = "cbSmsPoint";
			this.cbSmsPoint.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.cbSmsPoint.Size = new System.Drawing.Size(194, 21);
			this.cbSmsPoint.TabIndex = 0;
			// 
			// lblSmsMessage
			// 
			this.lblSmsMessage.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
			this.lblSmsMessage.Location = new System.Drawing.Point(3, 55);
			this.lblSmsMessage.Name = "lblSmsMessage";
			this.lblSmsMessage.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.lblSmsMessage.Size = new System.Drawing.Size(77, 20);
			this.lblSmsMessage.TabIndex = 69;
			this.lblSmsMessage.Text = "Сообщение";
			this.lblSmsMessage.Values.Image = null;
			this.lblSmsMessage.Values.Text = "Сообщение";
			// 
			// tbSmsMessage
			// 
			this.tbSmsMessage.BackColor = System.Drawing.SystemColors.Window;
			this.tbSmsMessage.InputControlStyle = ComponentFactory.Krypton.Toolkit.InputControlStyle.Standalone;
			this.tbSmsMessage.Location = new System.Drawing.Point(151, 55);
			this.tbSmsMessage.Multiline = true;
			this.tbSmsMessage.Name = "tbSmsMessage";
			this.tbSmsMessage.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.tbSmsMessage.Size = new System.Drawing.Size(194, 93);
			this.tbSmsMessage.TabIndex = 1;
			this.tbSmsMessage.TextChanged += new System.EventHandler(this.edError_TextChanged);
			// 
			// labelSmsRs
			// 
			this.labelSmsRs.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
			this.labelSmsRs.Location = new System.Drawing.Point(3, 29);
			this.labelSmsRs.Name = "labelSmsRs";
			this.labelSmsRs.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.labelSmsRs.Size = new System.Drawing.Size(127, 20);
			this.labelSmsRs.TabIndex = 65;
			this.labelSmsRs.Text = "Используемая точка";
			this.labelSmsRs.Values.Image = null;
			this.labelSmsRs.Values.Text = "Используемая точка";
			// 
			// btOK
			// 
			this.btOK.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.Standalone;
			this.btOK.Location = new System.Drawing.Point(139, 366);
			this.btOK.Name = "btOK";
			this.btOK.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.btOK.Size = new System.Drawing.Size(115, 25);
			this.btOK.TabIndex = 3;
			this.btOK.Text = "Применить";
			this.btOK.Values.Image = ((System.Drawing.Image)(resources.GetObject("btOK.Values.Image")));
			this.btOK.Values.ImageStates.ImageCheckedNormal = null;
			this.btOK.Values.ImageStates.ImageCheckedPressed = null;
			this.btOK.Values.ImageStates.ImageCheckedTracking = null;
			this.btOK.Values.Text = "Применить";
			this.btOK.Click += new System.EventHandler(this.btOK_Click);
			// 
			// btCancel
			// 
			this.btCancel.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.Standalone;
			this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btCancel.Location = new System.Drawing.Point(271, 366);
			this.btCancel.Name = "btCancel";
			this.btCancel.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.btCancel.Size = new System.Drawing.Size(115, 25);
			this.btCancel.TabIndex = 4;
			this.btCancel.Text = "Отмена";
			this.btCancel.Values.Image = ((System.Drawing.Image)(resources.GetObject("btCancel.Values.Image")));
			this.btCancel.Values.ImageStates.ImageCheckedNormal = null;
			this.btCancel.Values.ImageStates.ImageCheckedPressed = null;
			this.btCancel.Values.ImageStates.ImageCheckedTracking = null;
			this.btCancel.Values.Text = "Отмена";
			// 
			// cbRepeatSms
			// 
			this.cbRepeatSms.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
			this.cbRepeatSms.Location = new System.Drawing.Point(3, 182);
			this.cbRepeatSms.Name = "cbRepeatSms";
			this.cbRepeatSms.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
			this.cbRepeatSms.Size = new System.Drawing.Size(264, 20);
			this.cbRepeatSms.TabIndex = 72;
			this.cbRepeatSms.Text = "Отправлять повторно в режиме \"тишины\"";
			this.cbRepeatSms.Values.Image = null;
			this.cbRepeatSms.Values.Text = "Отправлять повторно в режиме \"тишины\"";
			// 
			// ScriptErrorF
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(393, 402);
			this.Controls.Add(this.kryptonPanel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ScriptErrorF";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Ошибка скрипта";
			this.Load += new System.EventHandler(this.ScriptErrorF_Load);
			((System.ComponentModel.ISupportInitialize)(this.kryptonPanel)).EndInit();
			this.kryptonPanel.ResumeLayout(false);
			this.tabCtrl.ResumeLayout(false);
			this.tabMain.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.kryptonPanel3)).EndInit();
			this.kryptonPanel3.ResumeLayout(false);
			this.kryptonPanel3.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.edName)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.cbbPriority)).EndInit();
			this.tabEmail.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.panEmail)).EndInit();
			this.panEmail.ResumeLayout(false);
			this.panEmail.PerformLayout();
			this.grbMail.ResumeLayout(false);
			this.grbMail.PerformLayout();
			this.tabSMS.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.panSMS)).EndInit();
			this.panSMS.ResumeLayout(false);
			this.panSMS.PerformLayout();
			this.grbSMS.ResumeLayout(false);
			this.grbSMS.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.cbSmsPoint)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion

		private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel;
		private ComponentFactory.Krypton.Toolkit.KryptonLabel lblDescr;
		private ComponentFactory.Krypton.Toolkit.KryptonLabel lblErrorCode;
		private ComponentFactory.Krypton.Toolkit.KryptonLabel lblScriptName;
		private ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown edRes;
		private ComponentFactory.Krypton.Toolkit.KryptonButton btOK;
		private ComponentFactory.Krypton.Toolkit.KryptonButton btCancel;
		private ComponentFactory.Krypton.Toolkit.KryptonComboBox edName;
		private ComponentFactory.Krypton.Toolkit.KryptonComboBox cbbPriority;
		private ComponentFactory.Krypton.Toolkit.KryptonLabel lblPriority;
		private System.Windows.Forms.TabControl tabCtrl;
		private System.Windows.Forms.TabPage tabMain;
		private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel3;
		private System.Windows.Forms.TabPage tabEmail;
		private ComponentFactory.Krypton.Toolkit.KryptonPanel panEmail;
		private System.Windows.Forms.GroupBox grbMail;
		private ComponentFactory.Krypton.Toolkit.KryptonCheckBox chbMail;
		private ComponentFactory.Krypton.Toolkit.KryptonListBox lstEmails;
		private ComponentFactory.Krypton.Toolkit.KryptonButton btnDelEmail;
		private ComponentFactory.Krypton.Toolkit.KryptonButton btnAddEmail;
		private ComponentFactory.Krypton.Toolkit.KryptonLabel lblSubject;
		private ComponentFactory.Krypton.Toolkit.KryptonTextBox txtSubject;
		private ComponentFactory.Krypton.Toolkit.KryptonTextBox txtBody;
		private ComponentFactory.Krypton.Toolkit.KryptonLabel lblBody;
		private ComponentFactory.Krypton.Toolkit.KryptonTextBox txtEmail;
		private System.Windows.Forms.TabPage tabSMS;
		private ComponentFactory.Krypton.Toolkit.KryptonPanel panSMS;
		private ComponentFactory.Krypton.Toolkit.KryptonCheckBox chbSMS;
		private System.Windows.Forms.GroupBox grbSMS;
		private ComponentFactory.Krypton.Toolkit.KryptonLabel labelSmsRs;
		private ComponentFactory.Krypton.Toolkit.KryptonLabel lblSmsMessage;
		private ComponentFactory.Krypton.Toolkit.KryptonTextBox tbSmsMessage;
		private ComponentFactory.Krypton.Toolkit.KryptonComboBox cbSmsPoint;
		private ComponentFactory.Krypton.Toolkit.KryptonTextBox edError;
		private ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown edTmSms;
		private ComponentFactory.Krypton.Toolkit.KryptonLabel lTmSms;
		private ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown edTmMail;
		private ComponentFactory.Krypton.Toolkit.KryptonLabel lTmMail;
		private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbRepeatMail;
		private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbRepeatSms;
	}
}
