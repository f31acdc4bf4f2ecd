namespace ARM
{
    partial class delCalcDataF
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(delCalcDataF));
            this.p = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.btClose = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.panel = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.cbPrognosis = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.cbAllData = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.lTo = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.dtEnd = new System.Windows.Forms.DateTimePicker();
            this.dtBeg = new System.Windows.Forms.DateTimePicker();
            this.lInfo = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.btDelAll = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btDelPer = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.lFrom = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.edCalcData = new System.Windows.Forms.TextBox();
            this.lCalcData = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.cbAll = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.p)).BeginInit();
            this.p.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panel)).BeginInit();
            this.panel.SuspendLayout();
            this.SuspendLayout();
            // 
            // p
            // 
            this.p.Controls.Add(this.btClose);
            this.p.Controls.Add(this.panel);
            this.p.Dock = System.Windows.Forms.DockStyle.Fill;
            this.p.Location = new System.Drawing.Point(0, 0);
            this.p.Name = "p";
            this.p.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.GridDataCellSheet;
            this.p.Size = new System.Drawing.Size(373, 295);
            this.p.TabIndex = 0;
            // 
            // btClose
            // 
            this.btClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btClose.Location = new System.Drawing.Point(259, 263);
            this.btClose.Name = "btClose";
            this.btClose.Size = new System.Drawing.Size(100, 25);
            this.btClose.TabIndex = 1;
            this.btClose.Values.Image = ((System.Drawing.Image)(resources.GetObject("btClose.Values.Image")));
            this.btClose.Values.Text = "Закрыть";
            this.btClose.Click += new System.EventHandler(this.kryptonButton1_Click);
            // 
            // panel
            // 
            this.panel.Controls.Add(this.cbPrognosis);
            this.panel.Controls.Add(this.cbAllData);
            this.panel.Controls.Add(this.lTo);
            this.panel.Controls.Add(this.dtEnd);
            this.panel.Controls.Add(this.dtBeg);
            this.panel.Controls.Add(this.lInfo);
            this.panel.Controls.Add(this.btDelAll);
            this.panel.Controls.Add(this.btDelPer);
            this.panel.Controls.Add(this.lFrom);
            this.panel.Controls.Add(this.edCalcData);
            this.panel.Controls.Add(this.lCalcData);
            this.panel.Controls.Add(this.cbAll);
            this.panel.Location = new System.Drawing.Point(12, 12);
            this.panel.Name = "panel";
            this.panel.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.GridHeaderRowSheet;
            this.panel.Size = new System.Drawing.Size(347, 245);
            this.panel.TabIndex = 0;
            // 
            // cbPrognosis
            // 
            this.cbPrognosis.Checked = true;
            this.cbPrognosis.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbPrognosis.Enabled = false;
            this.cbPrognosis.Location = new System.Drawing.Point(13, 124);
            this.cbPrognosis.Name = "cbPrognosis";
            this.cbPrognosis.Size = new System.Drawing.Size(263, 20);
            this.cbPrognosis.TabIndex = 19;
            this.cbPrognosis.Values.Text = "Удалить данные коммерческого прогноза";
            // 
            // cbAllData
            // 
            this.cbAllData.Checked = true;
            this.cbAllData.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbAllData.Location = new System.Drawing.Point(13, 98);
            this.cbAllData.Name = "cbAllData";
            this.cbAllData.Size = new System.Drawing.Size(137, 20);
            this.cbAllData.TabIndex = 14;
            this.cbAllData.Values.Text = "Удалить все данные";
            this.cbAllData.CheckedChanged += new System.EventHandler(this.cbGr_CheckedChanged);
            // 
            // lTo
            // 
            this.lTo.Location = new System.Drawing.Point(143, 150);
            this.lTo.Name = "lTo";
            this.lTo.Size = new System.Drawing.Size(25, 20);
            this.lTo.TabIndex = 13;
            this.lTo.Values.Text = "по";
            // 
            // dtEnd
            // 
            this.dtEnd.CustomFormat = "";
            this.dtEnd.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtEnd.Location = new System.Drawing.Point(174, 150);
            this.dtEnd.MinDate = new System.DateTime(2000, 1, 1, 0, 0, 0, 0);
            this.dtEnd.Name = "dtEnd";
            this.dtEnd.Size = new System.Drawing.Size(100, 20);
            this.dtEnd.TabIndex = 12;
            this.dtEnd.Value = new System.DateTime(2010, 1, 14, 0, 0, 0, 0);
            // 
            // dtBeg
            // 
            this.dtBeg.CustomFormat = "";
            this.dtBeg.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtBeg.Location = new System.Drawing.Point(37, 150);
            this.dtBeg.MinDate = new System.DateTime(2000, 1, 1, 0, 0, 0, 0);
            this.dtBeg.Name = "dtBeg";
            this.dtBeg.Size = new System.Drawing.Size(100, 20);
            this.dtBeg.TabIndex = 4;
            this.dtBeg.Value = new System.DateTime(2010, 1, 14, 0, 0, 0, 0);
            this.dtBeg.ValueChanged += new System.EventHandler(this.dtBeg_ValueChanged);
            // 
            // lInfo
            // 
            this.lInfo.Location = new System.Drawing.Point(13, 72);
            this.lInfo.Name = "lInfo";
            this.lInfo.Size = new System.Drawing.Size(15, 20);
            this.lInfo.TabIndex = 11;
            this.lInfo.Values.Text = "-";
            // 
            // btDelAll
            // 
            this.btDelAll.Enabled = false;
            this.btDelAll.Location = new System.Drawing.Point(205, 207);
            this.btDelAll.Name = "btDelAll";
            this.btDelAll.Size = new System.Drawing.Size(129, 25);
            this.btDelAll.TabIndex = 8;
            this.btDelAll.Values.Image = ((System.Drawing.Image)(resources.GetObject("btDelAll.Values.Image")));
            this.btDelAll.Values.Text = "Удалить все";
            this.btDelAll.Click += new System.EventHandler(this.btDelAll_Click);
            // 
            // btDelPer
            // 
            this.btDelPer.Enabled = false;
            this.btDelPer.Location = new System.Drawing.Point(205, 176);
            this.btDelPer.Name = "btDelPer";
            this.btDelPer.Size = new System.Drawing.Size(129, 25);
            this.btDelPer.TabIndex = 2;
            this.btDelPer.Values.Image = ((System.Drawing.Image)(resources.GetObject("btDelPer.Values.Image")));
            this.btDelPer.Values.Text = "Удалить";
            this.btDelPer.Click += new System.EventHandler(this.btDelPer_Click);
            // 
            // lFrom
            // 
            this.lFrom.Location = new System.Drawing.Point(13, 150);
            this.lFrom.Name = "lFrom";
            this.lFrom.Size = new System.Drawing.Size(18, 20);
            this.lFrom.TabIndex = 7;
            this.lFrom.Values.Text = "С\r\n";
            // 
            // edCalcData
            // 
            this.edCalcData.Location = new System.Drawing.Point(13, 38);
            this.edCalcData.Name = "edCalcData";
            this.edCalcData.ReadOnly = true;
            this.edCalcData.Size = new System.Drawing.Size(321, 20);
            this.edCalcData.TabIndex = 3;
            // 
            // lCalcData
            // 
            this.lCalcData.Location = new System.Drawing.Point(12, 12);
            this.lCalcData.Name = "lCalcData";
            this.lCalcData.Size = new System.Drawing.Size(129, 20);
            this.lCalcData.TabIndex = 0;
            this.lCalcData.Values.Text = "Расчетный параметр";
            // 
            // cbAll
            // 
            this.cbAll.Location = new System.Drawing.Point(13, 212);
            this.cbAll.Name = "cbAll";
            this.cbAll.Size = new System.Drawing.Size(158, 20);
            this.cbAll.TabIndex = 10;
            this.cbAll.Values.Text = "Удалить за весь период";
            this.cbAll.CheckedChanged += new System.EventHandler(this.cbAll_CheckedChanged);
            // 
            // delCalcDataF
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btClose;
            this.ClientSize = new System.Drawing.Size(373, 295);
            this.Controls.Add(this.p);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = global::ARM.Properties.Resources.ConfIcon;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "delCalcDataF";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Удаление данных по расчетному параметру";
            ((System.ComponentModel.ISupportInitialize)(this.p)).EndInit();
            this.p.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panel)).EndInit();
            this.panel.ResumeLayout(false);
            this.panel.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private ComponentFactory.Krypton.Toolkit.KryptonPanel p;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel panel;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btDelPer;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btClose;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lCalcData;
        private System.Windows.Forms.DateTimePicker dtBeg;
        private System.Windows.Forms.TextBox edCalcData;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lFrom;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btDelAll;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbAll;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lInfo;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lTo;
        private System.Windows.Forms.DateTimePicker dtEnd;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbAllData;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbPrognosis;
    }
}
