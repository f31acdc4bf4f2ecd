using ComponentFactory.Krypton.Toolkit;

namespace ARM
{
	partial class ElemEditor
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be
		/// disposed; otherwise, false.</param>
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ElemEditor));
			this.kryptonManager = new ComponentFactory.Krypton.Toolkit.KryptonManager(this.components);
			this.kryptonPanel = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
			this.kryptonPanel5 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
			this.kryptonPanel7 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
			this.btnDelDatas = new ComponentFactory.Krypton.Toolkit.KryptonButton();
			this.btnSave = new ComponentFactory.Krypton.Toolkit.KryptonCheckButton();
			this.btnAddData = new ComponentFactory.Krypton.Toolkit.KryptonButton();
			this.lblDescr = new ComponentFactory.Krypton.Toolkit.KryptonWrapLabel();
			this.cbtnCenter = new ComponentFactory.Krypton.Toolkit.KryptonCheckButton();
			this.cbtnLeft = new ComponentFactory.Krypton.Toolkit.KryptonCheckButton();
			this.cbtnDown = new ComponentFactory.Krypton.Toolkit.KryptonCheckButton();
			this.cbtnRight = new ComponentFactory.Krypton.Toolkit.KryptonCheckButton();
			this.cbtnUp = new ComponentFactory.Krypton.Toolkit.KryptonCheckButton();
			this.kryptonBorderEdge1 = new ComponentFactory.Krypton.Toolkit.KryptonBorderEdge();
			this.lbDatas = new ComponentFactory.Krypton.Toolkit.KryptonListBox();
			this.panDataCaption = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
			this.kryptonPanel9 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
			this.tbDataCaption = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
			this.lblDataCaption = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
			this.kryptonPanel3 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
			this.btnApply = new ComponentFactory.Krypton.Toolkit.KryptonButton();
			this.btnClose = new ComponentFactory.Krypton.Toolkit.KryptonButton();
			this.panElemData = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
			this.kryptonPanel2 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
			this.cbTypeData = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
			this.lblTypeData = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
			this.panElem = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
			this.kryptonPanel6 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
			this.tbElem = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
			this.btnSelectElem = new ComponentFactory.Krypton.Toolkit.KryptonButton();
			this.lblElem = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
			this.panType = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
			this.cbType = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
			this.lblType = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
			this.panEType = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
			this.cbEType = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
			this.lblEType = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
			this.csDirect = new ComponentFactory.Krypton.Toolkit.KryptonCheckSet(this.components);
			((System.ComponentModel.ISupportInitialize)(this.kryptonPanel)).BeginInit();
			this.kryptonPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.kryptonPanel5)).BeginInit();
			this.kryptonPanel5.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.kryptonPanel7)).BeginInit();
			this.kryptonPanel7.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.panDataCaption)).BeginInit();
			this.panDataCaption.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.kryptonPanel9)).BeginInit();
			this.kryptonPanel9.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.kryptonPanel3)).BeginInit();
			this.kryptonPanel3.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.panElemData)).BeginInit();
			this.panElemData.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.kryptonPanel2)).BeginInit();
			this.kryptonPanel2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.cbTypeData)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.panElem)).BeginInit();
			this.panElem.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.kryptonPanel6)).BeginInit();
			this.kryptonPanel6.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.panType)).BeginInit();
			this.panType.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.cbType)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.panEType)).BeginInit();
			this.panEType.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.cbEType)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.csDirect)).BeginInit();
			this.SuspendLayout();
			// 
			// kryptonPanel
			// 
			this.kryptonPanel.Controls.Add(this.kryptonPanel5);
			this.kryptonPanel.Controls.Add(this.panDataCaption);
			this.kryptonPanel.Controls.Add(this.kryptonPanel3);
			this.kryptonPanel.Controls.Add(this.panElemData);
			this.kryptonPanel.Controls.Add(this.panElem);
			this.kryptonPanel.Controls.Add(this.panType);
			this.kryptonPanel.Controls.Add(this.panEType);
			this.kryptonPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.kryptonPanel.Location = new System.Drawing.Point(0, 0);
			this.kryptonPanel.Name = "kryptonPanel";
			this.kryptonPanel.Padding = new System.Windows.Forms.Padding(5);
			this.kryptonPanel.Size = new System.Drawing.Size(778, 489);
			this.kryptonPanel.TabIndex = 0;
			// 
			// kryptonPanel5
			// 
			this.kryptonPanel5.Controls.Add(this.kryptonPanel7);
			this.kryptonPanel5.Controls.Add(this.lbDatas);
			this.kryptonPanel5.Dock = System.Windows.Forms.DockStyle.Fill;
			this.kryptonPanel5.Location = new System.Drawing.Point(5, 115);
			this.kryptonPanel5.Margin = new System.Windows.Forms.Padding(100);
			this.kryptonPanel5.Name = "kryptonPanel5";
			this.kryptonPanel5.Padding = new System.Windows.Forms.Padding(5);
			this.kryptonPanel5.Size = new System.Drawing.Size(768, 333);
			this.kryptonPanel5.TabIndex = 13;
			// 
			// kryptonPanel7
			// 
			this.kryptonPanel7.Controls.Add(this.btnDelDatas);
			this.kryptonPanel7.Controls.Add(this.btnSave);
			this.kryptonPanel7.Controls.Add(this.btnAddData);
			this.kryptonPanel7.Controls.Add(this.lblDescr);
			this.kryptonPanel7.Controls.Add(this.cbtnCenter);
			this.kryptonPanel7.Controls.Add(this.cbtnLeft);
			this.kryptonPanel7.Controls.Add(this.cbtnDown);
			this.kryptonPanel7.Controls.Add(this.cbtnRight);
			this.kryptonPanel7.Controls.Add(this.cbtnUp);
			this.kryptonPanel7.Controls.Add(this.kryptonBorderEdge1);
			this.kryptonPanel7.Dock = System.Windows.Forms.DockStyle.Right;
			this.kryptonPanel7.Location = new System.Drawing.Point(565, 5);
			this.kryptonPanel7.Name = "kryptonPanel7";
			this.kryptonPanel7.Size = new System.Drawing.Size(198, 323);
			this.kryptonPanel7.TabIndex = 11;
			// 
			// btnDelDatas
			// 
			this.btnDelDatas.Location = new System.Drawing.Point(10, 221);
			this.btnDelDatas.Name = "btnDelDatas";
			this.btnDelDatas.Size = new System.Drawing.Size(180, 26);
			this.btnDelDatas.TabIndex = 2;
			this.btnDelDatas.Values.Image = ((System.Drawing.Image)(resources.GetObject("btnDelDatas.Values.Image")));
			this.btnDelDatas.Values.Text = "Удалить выбранные";
			this.btnDelDatas.Click += new System.EventHandler(this.btnDelDatasClick_Click);
			// 
			// btnSave
			// 
			this.btnSave.Location = new System.Drawing.Point(10, 253);
			this.btnSave.Name = "btnSave";
			this.btnSave.Size = new System.Drawing.Size(179, 26);
			this.btnSave.TabIndex = 8;
			this.btnSave.Tag = "";
			this.btnSave.Values.Image = global::ARM.Properties.Resources.Xiao_10;
			this.btnSave.Values.Text = "Сохранить изменения";
			this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
			// 
			// btnAddData
			// 
			this.btnAddData.Location = new System.Drawing.Point(10, 189);
			this.btnAddData.Name = "btnAddData";
			this.btnAddData.Size = new System.Drawing.Size(180, 26);
			this.btnAddData.TabIndex = 3;
			this.btnAddData.Values.Image = ((System.Drawing.Image)(resources.GetObject("btnAddData.Values.Image")));
			this.btnAddData.Values.Text = "Добавить данные";
			this.btnAddData.Click += new System.EventHandler(this.btnAddData_Click);
			// 
			// lblDescr
			// 
			this.lblDescr.AutoSize = false;
			this.lblDescr.Font = new System.Drawing.Font("Segoe UI", 9F);
			this.lblDescr.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(30)))), ((int)(((byte)(57)))), ((int)(((byte)(91)))));
			this.lblDescr.Location = new System.Drawing.Point(3, 0);
			this.lblDescr.Name = "lblDescr";
			this.lblDescr.Size = new System.Drawing.Size(190, 73);
			this.lblDescr.Text = "Направление отображения  параметра относительно элемента (сверху, слева, в центре" +
    ", справа, снизу)";
			this.lblDescr.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// cbtnCenter
			// 
			this.cbtnCenter.Checked = true;
			this.cbtnCenter.Location = new System.Drawing.Point(83, 114);
			this.cbtnCenter.Name = "cbtnCenter";
			this.cbtnCenter.Size = new System.Drawing.Size(42, 32);
			this.cbtnCenter.TabIndex = 5;
			this.cbtnCenter.Tag = "В центре";
			this.cbtnCenter.Values.Image = global::ARM.Properties.Resources.Xiao_17;
			this.cbtnCenter.Values.Text = "";
			// 
			// cbtnLeft
			// 
			this.cbtnLeft.Location = new System.Drawing.Point(36, 114);
			this.cbtnLeft.Name = "cbtnLeft";
			this.cbtnLeft.Size = new System.Drawing.Size(41, 32);
			this.cbtnLeft.TabIndex = 4;
			this.cbtnLeft.Tag = "Слева";
			this.cbtnLeft.Values.Image = global::ARM.Properties.Resources.Xiao_6;
			this.cbtnLeft.Values.Text = "";
			// 
			// cbtnDown
			// 
			this.cbtnDown.Location = new System.Drawing.Point(83, 152);
			this.cbtnDown.Name = "cbtnDown";
			this.cbtnDown.Size = new System.Drawing.Size(41, 32);
			this.cbtnDown.TabIndex = 3;
			this.cbtnDown.Tag = "Снизу";
			this.cbtnDown.Values.Image = global::ARM.Properties.Resources.Xiao_8;
			this.cbtnDown.Values.Text = "";
			// 
			// cbtnRight
			// 
			this.cbtnRight.Location = new System.Drawing.Point(130, 114);
			this.cbtnRight.Name = "cbtnRight";
			this.cbtnRight.Size = new System.Drawing.Size(41, 32);
			this.cbtnRight.TabIndex = 2;
			this.cbtnRight.Tag = "Справа";
			this.cbtnRight.Values.Image = global::ARM.Properties.Resources.Xiao_5;
			this.cbtnRight.Values.Text = "";
			// 
			// cbtnUp
			// 
			this.cbtnUp.Location = new System.Drawing.Point(83, 76);
			this.cbtnUp.Name = "cbtnUp";
			this.cbtnUp.Size = new System.Drawing.Size(41, 32);
			this.cbtnUp.TabIndex = 1;
			this.cbtnUp.Tag = "Сверху";
			this.cbtnUp.Values.Image = global::ARM.Properties.Resources.Xiao_7;
			this.cbtnUp.Values.Text = "";
			// 
			// kryptonBorderEdge1
			// 
			this.kryptonBorderEdge1.AutoSize = false;
			this.kryptonBorderEdge1.Location = new System.Drawing.Point(78, 109);
			this.kryptonBorderEdge1.Name = "kryptonBorderEdge1";
			this.kryptonBorderEdge1.Size = new System.Drawing.Size(51, 42);
			this.kryptonBorderEdge1.Text = "kryptonBorderEdge1";
			// 
			// lbDatas
			// 
			this.lbDatas.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lbDatas.Location = new System.Drawing.Point(5, 5);
			this.lbDatas.Name = "lbDatas";
			this.lbDatas.Size = new System.Drawing.Size(758, 323);
			this.lbDatas.TabIndex = 10;
			this.lbDatas.SelectedIndexChanged += new System.EventHandler(this.lbDatas_SelectedIndexChanged);
			// 
			// panDataCaption
			// 
			this.panDataCaption.Controls.Add(this.kryptonPanel9);
			this.panDataCaption.Controls.Add(this.lblDataCaption);
			this.panDataCaption.Dock = System.Windows.Forms.DockStyle.Top;
			this.panDataCaption.Location = new System.Drawing.Point(5, 93);
			this.panDataCaption.Margin = new System.Windows.Forms.Padding(100);
			this.panDataCaption.Name = "panDataCaption";
			this.panDataCaption.Size = new System.Drawing.Size(768, 22);
			this.panDataCaption.TabIndex = 14;
			// 
			// kryptonPanel9
			// 
			this.kryptonPanel9.Controls.Add(this.tbDataCaption);
			this.kryptonPanel9.Dock = System.Windows.Forms.DockStyle.Fill;
			this.kryptonPanel9.Location = new System.Drawing.Point(156, 0);
			this.kryptonPanel9.Name = "kryptonPanel9";
			this.kryptonPanel9.Size = new System.Drawing.Size(612, 22);
			this.kryptonPanel9.TabIndex = 8;
			// 
			// tbDataCaption
			// 
			this.tbDataCaption.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tbDataCaption.Location = new System.Drawing.Point(0, 0);
			this.tbDataCaption.Name = "tbDataCaption";
			this.tbDataCaption.Size = new System.Drawing.Size(612, 23);
			this.tbDataCaption.TabIndex = 0;
			// 
			// lblDataCaption
			// 
			this.lblDataCaption.AutoSize = false;
			this.lblDataCaption.Dock = System.Windows.Forms.DockStyle.Left;
			this.lblDataCaption.Location = new System.Drawing.Point(0, 0);
			this.lblDataCaption.MinimumSize = new System.Drawing.Size(100, 0);
			this.lblDataCaption.Name = "lblDataCaption";
			this.lblDataCaption.Size = new System.Drawing.Size(156, 22);
			this.lblDataCaption.TabIndex = 1;
			this.lblDataCaption.Values.Text = "Надпись";
			// 
			// kryptonPanel3
			// 
			this.kryptonPanel3.Controls.Add(this.btnApply);
			this.kryptonPanel3.Controls.Add(this.btnClose);
			this.kryptonPanel3.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.kryptonPanel3.Location = new System.Drawing.Point(5, 448);
			this.kryptonPanel3.Name = "kryptonPanel3";
			this.kryptonPanel3.Padding = new System.Windows.Forms.Padding(5);
			this.kryptonPanel3.Size = new System.Drawing.Size(768, 36);
			this.kryptonPanel3.TabIndex = 12;
			// 
			// btnApply
			// 
			this.btnApply.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnApply.Dock = System.Windows.Forms.DockStyle.Right;
			this.btnApply.Location = new System.Drawing.Point(583, 5);
			this.btnApply.Name = "btnApply";
			this.btnApply.Size = new System.Drawing.Size(90, 26);
			this.btnApply.TabIndex = 1;
			this.btnApply.Values.Text = "Применить";
			this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
			// 
			// btnClose
			// 
			this.btnClose.Dock = System.Windows.Forms.DockStyle.Right;
			this.btnClose.Location = new System.Drawing.Point(673, 5);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(90, 26);
			this.btnClose.TabIndex = 0;
			this.btnClose.Values.Text = "Закрыть";
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// panElemData
			// 
			this.panElemData.Controls.Add(this.kryptonPanel2);
			this.panElemData.Controls.Add(this.lblTypeData);
			this.panElemData.Dock = System.Windows.Forms.DockStyle.Top;
			this.panElemData.Location = new System.Drawing.Point(5, 71);
			this.panElemData.Margin = new System.Windows.Forms.Padding(100);
			this.panElemData.Name = "panElemData";
			this.panElemData.Size = new System.Drawing.Size(768, 22);
			this.panElemData.TabIndex = 9;
			// 
			// kryptonPanel2
			// 
			this.kryptonPanel2.Controls.Add(this.cbTypeData);
			this.kryptonPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.kryptonPanel2.Location = new System.Drawing.Point(169, 0);
			this.kryptonPanel2.Name = "kryptonPanel2";
			this.kryptonPanel2.Size = new System.Drawing.Size(599, 22);
			this.kryptonPanel2.TabIndex = 8;
			// 
			// cbTypeData
			// 
			this.cbTypeData.Dock = System.Windows.Forms.DockStyle.Fill;
			this.cbTypeData.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbTypeData.DropDownWidth = 304;
			this.cbTypeData.Location = new System.Drawing.Point(0, 0);
			this.cbTypeData.Name = "cbTypeData";
			this.cbTypeData.Size = new System.Drawing.Size(599, 21);
			this.cbTypeData.TabIndex = 4;
			this.cbTypeData.SelectedIndexChanged += new System.EventHandler(this.cbTypeData_SelectedIndexChanged);
			// 
			// lblTypeData
			// 
			this.lblTypeData.Dock = System.Windows.Forms.DockStyle.Left;
			this.lblTypeData.Location = new System.Drawing.Point(0, 0);
			this.lblTypeData.MinimumSize = new System.Drawing.Size(100, 0);
			this.lblTypeData.Name = "lblTypeData";
			this.lblTypeData.Size = new System.Drawing.Size(169, 22);
			this.lblTypeData.TabIndex = 1;
			this.lblTypeData.Values.Text = "Параметр для отображения";
			// 
			// panElem
			// 
			this.panElem.Controls.Add(this.kryptonPanel6);
			this.panElem.Controls.Add(this.lblElem);
			this.panElem.Dock = System.Windows.Forms.DockStyle.Top;
			this.panElem.Location = new System.Drawing.Point(5, 49);
			this.panElem.Margin = new System.Windows.Forms.Padding(100);
			this.panElem.Name = "panElem";
			this.panElem.Size = new System.Drawing.Size(768, 22);
			this.panElem.TabIndex = 8;
			// 
			// kryptonPanel6
			// 
			this.kryptonPanel6.Controls.Add(this.tbElem);
			this.kryptonPanel6.Controls.Add(this.btnSelectElem);
			this.kryptonPanel6.Dock = System.Windows.Forms.DockStyle.Fill;
			this.kryptonPanel6.Location = new System.Drawing.Point(100, 0);
			this.kryptonPanel6.Name = "kryptonPanel6";
			this.kryptonPanel6.Size = new System.Drawing.Size(668, 22);
			this.kryptonPanel6.TabIndex = 8;
			// 
			// tbElem
			// 
			this.tbElem.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tbElem.Location = new System.Drawing.Point(0, 0);
			this.tbElem.Name = "tbElem";
			this.tbElem.ReadOnly = true;
			this.tbElem.Size = new System.Drawing.Size(642, 23);
			this.tbElem.TabIndex = 99;
			this.tbElem.Tag = "0";
			this.tbElem.TextChanged += new System.EventHandler(this.tbElem_TextChanged);
			// 
			// btnSelectElem
			// 
			this.btnSelectElem.Dock = System.Windows.Forms.DockStyle.Right;
			this.btnSelectElem.Location = new System.Drawing.Point(642, 0);
			this.btnSelectElem.Name = "btnSelectElem";
			this.btnSelectElem.Size = new System.Drawing.Size(26, 22);
			this.btnSelectElem.TabIndex = 1;
			this.btnSelectElem.Values.Image = ((System.Drawing.Image)(resources.GetObject("btnSelectElem.Values.Image")));
			this.btnSelectElem.Values.Text = "...";
			this.btnSelectElem.Click += new System.EventHandler(this.btnSelectElem_Click);
			// 
			// lblElem
			// 
			this.lblElem.Dock = System.Windows.Forms.DockStyle.Left;
			this.lblElem.Location = new System.Drawing.Point(0, 0);
			this.lblElem.MinimumSize = new System.Drawing.Size(100, 0);
			this.lblElem.Name = "lblElem";
			this.lblElem.Size = new System.Drawing.Size(100, 22);
			this.lblElem.TabIndex = 1;
			this.lblElem.Values.Text = "Элемент";
			// 
			// panType
			// 
			this.panType.Controls.Add(this.cbType);
			this.panType.Controls.Add(this.lblType);
			this.panType.Dock = System.Windows.Forms.DockStyle.Top;
			this.panType.Location = new System.Drawing.Point(5, 27);
			this.panType.Margin = new System.Windows.Forms.Padding(100);
			this.panType.Name = "panType";
			this.panType.Size = new System.Drawing.Size(768, 22);
			this.panType.TabIndex = 8;
			this.panType.Visible = false;
			// 
			// cbType
			// 
			this.cbType.Dock = System.Windows.Forms.DockStyle.Fill;
			this.cbType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbType.DropDownWidth = 304;
			this.cbType.Items.AddRange(new object[] {
            "Счетчик",
            "Переключатель",
            "Фидер",
            "Группа фидеров",
            "Инвертор",
            "Измеритель"});
			this.cbType.Location = new System.Drawing.Point(100, 0);
			this.cbType.Name = "cbType";
			this.cbType.Size = new System.Drawing.Size(668, 21);
			this.cbType.TabIndex = 2;
			this.cbType.SelectedIndexChanged += new System.EventHandler(this.cbType_SelectedIndexChanged);
			// 
			// lblType
			// 
			this.lblType.Dock = System.Windows.Forms.DockStyle.Left;
			this.lblType.Location = new System.Drawing.Point(0, 0);
			this.lblType.MinimumSize = new System.Drawing.Size(100, 0);
			this.lblType.Name = "lblType";
			this.lblType.Size = new System.Drawing.Size(100, 22);
			this.lblType.TabIndex = 1;
			this.lblType.Values.Text = "Тип элемента";
			// 
			// panEType
			// 
			this.panEType.Controls.Add(this.cbEType);
			this.panEType.Controls.Add(this.lblEType);
			this.panEType.Dock = System.Windows.Forms.DockStyle.Top;
			this.panEType.Location = new System.Drawing.Point(5, 5);
			this.panEType.Name = "panEType";
			this.panEType.Size = new System.Drawing.Size(768, 22);
			this.panEType.TabIndex = 7;
			// 
			// cbEType
			// 
			this.cbEType.Dock = System.Windows.Forms.DockStyle.Fill;
			this.cbEType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbEType.DropDownWidth = 304;
			this.cbEType.Items.AddRange(new object[] {
            "Счетчик",
            "Переключатель",
            "Фидер",
            "Группа фидеров",
            "Инвертор",
            "Измеритель"});
			this.cbEType.Location = new System.Drawing.Point(100, 0);
			this.cbEType.Name = "cbEType";
			this.cbEType.Size = new System.Drawing.Size(668, 21);
			this.cbEType.TabIndex = 4;
			this.cbEType.SelectedIndexChanged += new System.EventHandler(this.cbEType_SelectedIndexChanged);
			// 
			// lblEType
			// 
			this.lblEType.Dock = System.Windows.Forms.DockStyle.Left;
			this.lblEType.Location = new System.Drawing.Point(0, 0);
			this.lblEType.MinimumSize = new System.Drawing.Size(100, 0);
			this.lblEType.Name = "lblEType";
			this.lblEType.Size = new System.Drawing.Size(100, 22);
			this.lblEType.TabIndex = 3;
			this.lblEType.Values.Text = "Вид ресурса";
			// 
			// csDirect
			// 
			this.csDirect.CheckButtons.Add(this.cbtnUp);
			this.csDirect.CheckButtons.Add(this.cbtnRight);
			this.csDirect.CheckButtons.Add(this.cbtnDown);
			this.csDirect.CheckButtons.Add(this.cbtnLeft);
			this.csDirect.CheckButtons.Add(this.cbtnCenter);
			this.csDirect.CheckedButton = this.cbtnCenter;
			// 
			// ElemEditor
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(778, 489);
			this.Controls.Add(this.kryptonPanel);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "ElemEditor";
			this.Text = "Элемент схемы";
			((System.ComponentModel.ISupportInitialize)(this.kryptonPanel)).EndInit();
			this.kryptonPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.kryptonPanel5)).EndInit();
			this.kryptonPanel5.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.kryptonPanel7)).EndInit();
			this.kryptonPanel7.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.panDataCaption)).EndInit();
			this.panDataCaption.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.kryptonPanel9)).EndInit();
			this.kryptonPanel9.ResumeLayout(false);
			this.kryptonPanel9.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.kryptonPanel3)).EndInit();
			this.kryptonPanel3.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.panElemData)).EndInit();
			this.panElemData.ResumeLayout(false);
			this.panElemData.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.kryptonPanel2)).EndInit();
			this.kryptonPanel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.cbTypeData)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.panElem)).EndInit();
			this.panElem.ResumeLayout(false);
			this.panElem.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.kryptonPanel6)).EndInit();
			this.kryptonPanel6.ResumeLayout(false);
			this.kryptonPanel6.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.panType)).EndInit();
			this.panType.ResumeLayout(false);
			this.panType.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.cbType)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.panEType)).EndInit();
			this.panEType.ResumeLayout(false);
			this.panEType.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.cbEType)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.csDirect)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion

		private KryptonManager kryptonManager;
		private KryptonPanel kryptonPanel;
		private KryptonPanel panType;
		private KryptonLabel lblType;
		private KryptonComboBox cbType;
		private KryptonPanel panElem;
		private KryptonPanel kryptonPanel6;
		private KryptonTextBox tbElem;
		private KryptonButton btnSelectElem;
		private KryptonLabel lblElem;
		private KryptonPanel panElemData;
		private KryptonPanel kryptonPanel2;
		private KryptonButton btnAddData;
		private KryptonButton btnDelDatas;
		private KryptonLabel lblTypeData;
		private KryptonPanel panEType;
		private KryptonPanel kryptonPanel3;
		private KryptonButton btnApply;
		private KryptonButton btnClose;
		private KryptonComboBox cbTypeData;
		private KryptonListBox lbDatas;
		private KryptonPanel kryptonPanel5;
		private KryptonPanel kryptonPanel7;
		private KryptonCheckButton cbtnCenter;
		private KryptonCheckButton cbtnLeft;
		private KryptonCheckButton cbtnDown;
		private KryptonCheckButton cbtnRight;
		private KryptonCheckButton cbtnUp;
		private KryptonCheckSet csDirect;
		private KryptonBorderEdge kryptonBorderEdge1;
		private KryptonWrapLabel lblDescr;
		private KryptonCheckButton btnSave;
		private KryptonPanel panDataCaption;
		private KryptonPanel kryptonPanel9;
		private KryptonLabel lblDataCaption;
		private KryptonTextBox tbDataCaption;
		private KryptonComboBox cbEType;
		private KryptonLabel lblEType;
	}
}
