namespace ARM
{
    partial class ReportOptions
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

        #region Код, автоматически созданный конструктором форм Windows

        /// <summary>
        /// Обязательный метод для поддержки конструктора - не изменяйте
        /// содержимое данного метода при помощи редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ARM.ReportOptions));
            this.kryptonPanel = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.kryptonPanel1 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.kryptonLabel7 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.pnlCol = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.kryptonLabel4 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.edColEnd = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.edColStart = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.kryptonLabel5 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.cbColCountType = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.kryptonLabel6 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.cbCopyCol = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.pnlRow = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.kryptonLabel3 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.edRowEnd = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.edRowStart = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.kryptonLabel1 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.cbRowCountType = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.kryptonLabel2 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.cbCopyRow = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.kryptonPanel2 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.BtnApply = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btnClose = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel)).BeginInit();
            this.kryptonPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel1)).BeginInit();
            this.kryptonPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pnlCol)).BeginInit();
            this.pnlCol.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbColCountType)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pnlRow)).BeginInit();
            this.pnlRow.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbRowCountType)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel2)).BeginInit();
            this.kryptonPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // kryptonPanel
            // 
            this.kryptonPanel.Controls.Add(this.kryptonPanel1);
            this.kryptonPanel.Controls.Add(this.kryptonPanel2);
            this.kryptonPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.kryptonPanel.Location = new System.Drawing.Point(0, 0);
            this.kryptonPanel.Name = "kryptonPanel";
            this.kryptonPanel.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonPanel.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.ButtonForm;
            this.kryptonPanel.Size = new System.Drawing.Size(634, 370);
            this.kryptonPanel.TabIndex = 0;
            // 
            // kryptonPanel1
            // 
            this.kryptonPanel1.Controls.Add(this.kryptonLabel7);
            this.kryptonPanel1.Controls.Add(this.pnlCol);
            this.kryptonPanel1.Controls.Add(this.cbCopyCol);
            this.kryptonPanel1.Controls.Add(this.pnlRow);
            this.kryptonPanel1.Controls.Add(this.cbCopyRow);
            this.kryptonPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.kryptonPanel1.Location = new System.Drawing.Point(0, 0);
            this.kryptonPanel1.Name = "kryptonPanel1";
            this.kryptonPanel1.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonPanel1.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.HeaderForm;
            this.kryptonPanel1.Size = new System.Drawing.Size(634, 265);
            this.kryptonPanel1.TabIndex = 5;
            // 
            // kryptonLabel7
            // 
            this.kryptonLabel7.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
            this.kryptonLabel7.Location = new System.Drawing.Point(331, 32);
            this.kryptonLabel7.Name = "kryptonLabel7";
            this.kryptonLabel7.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonLabel7.Size = new System.Drawing.Size(289, 227);
            this.kryptonLabel7.TabIndex = 16;
            this.kryptonLabel7.Text = resources.GetString("kryptonLabel7.Text");
            this.kryptonLabel7.Values.ExtraText = "";
            this.kryptonLabel7.Values.Image = null;
            this.kryptonLabel7.Values.Text = resources.GetString("kryptonLabel7.Values.Text");
            // 
            // pnlCol
            // 
            this.pnlCol.Controls.Add(this.kryptonLabel4);
            this.pnlCol.Controls.Add(this.edColEnd);
            this.pnlCol.Controls.Add(this.edColStart);
            this.pnlCol.Controls.Add(this.kryptonLabel5);
            this.pnlCol.Controls.Add(this.cbColCountType);
            this.pnlCol.Controls.Add(this.kryptonLabel6);
            this.pnlCol.Location = new System.Drawing.Point(9, 148);
            this.pnlCol.Name = "pnlCol";
            this.pnlCol.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.pnlCol.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.InputControlHeaderForm;
            this.pnlCol.Size = new System.Drawing.Size(316, 85);
            this.pnlCol.TabIndex = 15;
            // 
            // kryptonLabel4
            // 
            this.kryptonLabel4.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
            this.kryptonLabel4.Location = new System.Drawing.Point(5, 62);
            this.kryptonLabel4.Name = "kryptonLabel4";
            this.kryptonLabel4.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonLabel4.Size = new System.Drawing.Size(103, 20);
            this.kryptonLabel4.TabIndex = 11;
            this.kryptonLabel4.Text = "Число повторов";
            this.kryptonLabel4.Values.ExtraText = "";
            this.kryptonLabel4.Values.Image = null;
            this.kryptonLabel4.Values.Text = "Число повторов";
            // 
            // edColEnd
            // 
            this.edColEnd.InputControlStyle = ComponentFactory.Krypton.Toolkit.InputControlStyle.Standalone;
            this.edColEnd.Location = new System.Drawing.Point(132, 31);
            this.edColEnd.Name = "edColEnd";
            this.edColEnd.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.edColEnd.Size = new System.Drawing.Size(100, 20);
            this.edColEnd.TabIndex = 10;
            // 
            // edColStart
            // 
            this.edColStart.InputControlStyle = ComponentFactory.Krypton.Toolkit.InputControlStyle.Standalone;
            this.edColStart.Location = new System.Drawing.Point(132, 3);
            this.edColStart.Name = "edColStart";
            this.edColStart.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.edColStart.Size = new System.Drawing.Size(100, 20);
            this.edColStart.TabIndex = 9;
            // 
            // kryptonLabel5
            // 
            this.kryptonLabel5.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
            this.kryptonLabel5.Location = new System.Drawing.Point(5, 34);
            this.kryptonLabel5.Name = "kryptonLabel5";
            this.kryptonLabel5.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonLabel5.Size = new System.Drawing.Size(132, 20);
            this.kryptonLabel5.TabIndex = 8;
            this.kryptonLabel5.Text = "Нижний правый угол";
            this.kryptonLabel5.Values.ExtraText = "";
            this.kryptonLabel5.Values.Image = null;
            this.kryptonLabel5.Values.Text = "Нижний правый угол";
            // 
            // cbColCountType
            // 
            this.cbColCountType.DropBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.InputControlStandalone;
            this.cbColCountType.DropButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.BreadCrumbDrop;
            this.cbColCountType.DropDownHeight = 100;
            this.cbColCountType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbColCountType.DropDownWidth = 20;
            this.cbColCountType.InputControlStyle = ComponentFactory.Krypton.Toolkit.InputControlStyle.Standalone;
            this.cbColCountType.Items.AddRange(new object[] {
            "по количеству суток в периоде",
            "по количеству фидеров",
            "по количеству групп"});
            this.cbColCountType.ItemStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.ListItem;
            this.cbColCountType.Location = new System.Drawing.Point(132, 59);
            this.cbColCountType.Name = "cbColCountType";
            this.cbColCountType.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.cbColCountType.Size = new System.Drawing.Size(181, 21);
            this.cbColCountType.TabIndex = 6;
            // 
            // kryptonLabel6
            // 
            this.kryptonLabel6.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
            this.kryptonLabel6.Location = new System.Drawing.Point(5, 6);
            this.kryptonLabel6.Name = "kryptonLabel6";
            this.kryptonLabel6.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonLabel6.Size = new System.Drawing.Size(126, 20);
            this.kryptonLabel6.TabIndex = 7;
            this.kryptonLabel6.Text = "Левый верхний угол";
            this.kryptonLabel6.Values.ExtraText = "";
            this.kryptonLabel6.Values.Image = null;
            this.kryptonLabel6.Values.Text = "Левый верхний угол";
            // 
            // cbCopyCol
            // 
            this.cbCopyCol.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
            this.cbCopyCol.Location = new System.Drawing.Point(14, 123);
            this.cbCopyCol.Name = "cbCopyCol";
            this.cbCopyCol.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.cbCopyCol.Size = new System.Drawing.Size(142, 20);
            this.cbCopyCol.TabIndex = 14;
            this.cbCopyCol.Text = "Копировать столбцы";
            this.cbCopyCol.Values.ExtraText = "";
            this.cbCopyCol.Values.Image = null;
            this.cbCopyCol.Values.Text = "Копировать столбцы";
            this.cbCopyCol.CheckedChanged += new System.EventHandler(this.cbCopyCol_CheckedChanged);
            // 
            // pnlRow
            // 
            this.pnlRow.Controls.Add(this.kryptonLabel3);
            this.pnlRow.Controls.Add(this.edRowEnd);
            this.pnlRow.Controls.Add(this.edRowStart);
            this.pnlRow.Controls.Add(this.kryptonLabel1);
            this.pnlRow.Controls.Add(this.cbRowCountType);
            this.pnlRow.Controls.Add(this.kryptonLabel2);
            this.pnlRow.Location = new System.Drawing.Point(9, 32);
            this.pnlRow.Name = "pnlRow";
            this.pnlRow.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.pnlRow.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.InputControlHeaderForm;
            this.pnlRow.Size = new System.Drawing.Size(316, 85);
            this.pnlRow.TabIndex = 13;
            // 
            // kryptonLabel3
            // 
            this.kryptonLabel3.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
            this.kryptonLabel3.Location = new System.Drawing.Point(5, 62);
            this.kryptonLabel3.Name = "kryptonLabel3";
            this.kryptonLabel3.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonLabel3.Size = new System.Drawing.Size(103, 20);
            this.kryptonLabel3.TabIndex = 11;
            this.kryptonLabel3.Text = "Число повторов";
            this.kryptonLabel3.Values.ExtraText = "";
            this.kryptonLabel3.Values.Image = null;
            this.kryptonLabel3.Values.Text = "Число повторов";
            // 
            // edRowEnd
            // 
            this.edRowEnd.InputControlStyle = ComponentFactory.Krypton.Toolkit.InputControlStyle.Standalone;
            this.edRowEnd.Location = new System.Drawing.Point(132, 31);
            this.edRowEnd.Name = "edRowEnd";
            this.edRowEnd.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.edRowEnd.Size = new System.Drawing.Size(100, 20);
            this.edRowEnd.TabIndex = 10;
            // 
            // edRowStart
            // 
            this.edRowStart.InputControlStyle = ComponentFactory.Krypton.Toolkit.InputControlStyle.Standalone;
            this.edRowStart.Location = new System.Drawing.Point(132, 3);
            this.edRowStart.Name = "edRowStart";
            this.edRowStart.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.edRowStart.Size = new System.Drawing.Size(100, 20);
            this.edRowStart.TabIndex = 9;
            // 
            // kryptonLabel1
            // 
            this.kryptonLabel1.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
            this.kryptonLabel1.Location = new System.Drawing.Point(5, 34);
            this.kryptonLabel1.Name = "kryptonLabel1";
            this.kryptonLabel1.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonLabel1.Size = new System.Drawing.Size(132, 20);
            this.kryptonLabel1.TabIndex = 8;
            this.kryptonLabel1.Text = "Нижний правый угол";
            this.kryptonLabel1.Values.ExtraText = "";
            this.kryptonLabel1.Values.Image = null;
            this.kryptonLabel1.Values.Text = "Нижний правый угол";
            // 
            // cbRowCountType
            // 
            this.cbRowCountType.DropBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.InputControlStandalone;
            this.cbRowCountType.DropButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.BreadCrumbDrop;
            this.cbRowCountType.DropDownHeight = 100;
            this.cbRowCountType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbRowCountType.DropDownWidth = 20;
            this.cbRowCountType.InputControlStyle = ComponentFactory.Krypton.Toolkit.InputControlStyle.Standalone;
            this.cbRowCountType.Items.AddRange(new object[] {
            "по количеству суток в периоде",
            "по количеству фидеров",
            "по количеству групп"});
            this.cbRowCountType.ItemStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.ListItem;
            this.cbRowCountType.Location = new System.Drawing.Point(132, 59);
            this.cbRowCountType.Name = "cbRowCountType";
            this.cbRowCountType.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.cbRowCountType.Size = new System.Drawing.Size(181, 21);
            this.cbRowCountType.TabIndex = 6;
            // 
            // kryptonLabel2
            // 
            this.kryptonLabel2.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
            this.kryptonLabel2.Location = new System.Drawing.Point(5, 6);
            this.kryptonLabel2.Name = "kryptonLabel2";
            this.kryptonLabel2.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonLabel2.Size = new System.Drawing.Size(126, 20);
            this.kryptonLabel2.TabIndex = 7;
            this.kryptonLabel2.Text = "Левый верхний угол";
            this.kryptonLabel2.Values.ExtraText = "";
            this.kryptonLabel2.Values.Image = null;
            this.kryptonLabel2.Values.Text = "Левый верхний угол";
            // 
            // cbCopyRow
            // 
            this.cbCopyRow.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
            this.cbCopyRow.Location = new System.Drawing.Point(14, 7);
            this.cbCopyRow.Name = "cbCopyRow";
            this.cbCopyRow.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.cbCopyRow.Size = new System.Drawing.Size(133, 20);
            this.cbCopyRow.TabIndex = 12;
            this.cbCopyRow.Text = "Копировать строки";
            this.cbCopyRow.Values.ExtraText = "";
            this.cbCopyRow.Values.Image = null;
            this.cbCopyRow.Values.Text = "Копировать строки";
            this.cbCopyRow.CheckedChanged += new System.EventHandler(this.cbCopyRow_CheckedChanged);
            // 
            // kryptonPanel2
            // 
            this.kryptonPanel2.Controls.Add(this.BtnApply);
            this.kryptonPanel2.Controls.Add(this.btnClose);
            this.kryptonPanel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.kryptonPanel2.Location = new System.Drawing.Point(0, 334);
            this.kryptonPanel2.Name = "kryptonPanel2";
            this.kryptonPanel2.Padding = new System.Windows.Forms.Padding(5);
            this.kryptonPanel2.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonPanel2.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.ButtonForm;
            this.kryptonPanel2.Size = new System.Drawing.Size(634, 36);
            this.kryptonPanel2.TabIndex = 4;
            // 
            // BtnApply
            // 
            this.BtnApply.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.Standalone;
            this.BtnApply.Dock = System.Windows.Forms.DockStyle.Right;
            this.BtnApply.Location = new System.Drawing.Point(449, 5);
            this.BtnApply.Name = "BtnApply";
            this.BtnApply.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.BtnApply.Size = new System.Drawing.Size(90, 26);
            this.BtnApply.TabIndex = 1;
            this.BtnApply.Text = "Применить";
            this.BtnApply.Values.ExtraText = "";
            this.BtnApply.Values.Image = null;
            this.BtnApply.Values.ImageStates.ImageCheckedNormal = null;
            this.BtnApply.Values.ImageStates.ImageCheckedPressed = null;
            this.BtnApply.Values.ImageStates.ImageCheckedTracking = null;
            this.BtnApply.Values.Text = "Применить";
            this.BtnApply.Click += new System.EventHandler(this.BtnApply_Click);
            // 
            // btnClose
            // 
            this.btnClose.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.Standalone;
            this.btnClose.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnClose.Location = new System.Drawing.Point(539, 5);
            this.btnClose.Name = "btnClose";
            this.btnClose.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.btnClose.Size = new System.Drawing.Size(90, 26);
            this.btnClose.TabIndex = 0;
            this.btnClose.Text = "Закрыть";
            this.btnClose.Values.ExtraText = "";
            this.btnClose.Values.Image = null;
            this.btnClose.Values.ImageStates.ImageCheckedNormal = null;
            this.btnClose.Values.ImageStates.ImageCheckedPressed = null;
            this.btnClose.Values.ImageStates.ImageCheckedTracking = null;
            this.btnClose.Values.Text = "Закрыть";
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // ReportOptions
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(634, 370);
            this.Controls.Add(this.kryptonPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ReportOptions";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Дополнительные параметры";
            this.Load += new System.EventHandler(this.ReportOptions_Load);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel)).EndInit();
            this.kryptonPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel1)).EndInit();
            this.kryptonPanel1.ResumeLayout(false);
            this.kryptonPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pnlCol)).EndInit();
            this.pnlCol.ResumeLayout(false);
            this.pnlCol.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbColCountType)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pnlRow)).EndInit();
            this.pnlRow.ResumeLayout(false);
            this.pnlRow.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbRowCountType)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel2)).EndInit();
            this.kryptonPanel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
