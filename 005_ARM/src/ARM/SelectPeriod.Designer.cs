namespace ARM
{
    partial class SelectPeriod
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectPeriod));
            this.p = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.btOK = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btCancel = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.kryptonPanel2 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.lTo = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.dtEnd = new ComponentFactory.Krypton.Toolkit.KryptonDateTimePicker();
            this.dtBeg = new ComponentFactory.Krypton.Toolkit.KryptonDateTimePicker();
            this.lFrom = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.selectTimeBeg = new SelectTime();
            this.selectTimeEnd = new SelectTime();
            ((System.ComponentModel.ISupportInitialize)(this.p)).BeginInit();
            this.p.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel2)).BeginInit();
            this.kryptonPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // p
            // 
            this.p.Controls.Add(this.btOK);
            this.p.Controls.Add(this.btCancel);
            this.p.Controls.Add(this.kryptonPanel2);
            this.p.Dock = System.Windows.Forms.DockStyle.Fill;
            this.p.Location = new System.Drawing.Point(0, 0);
            this.p.Name = "p";
            this.p.PanelBackStyle = (ComponentFactory.Krypton.Toolkit.PaletteBackStyle)55;
            this.p.Size = new System.Drawing.Size(414, 125);
            this.p.TabIndex = 0;
            // 
            // btOK
            // 
            this.btOK.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btOK.Location = new System.Drawing.Point(114, 83);
            this.btOK.Name = "btOK";
            this.btOK.Size = new System.Drawing.Size(100, 25);
            this.btOK.TabIndex = 2;
            this.btOK.Values.Image = ((System.Drawing.Image)(resources.GetObject("btOK.Values.Image")));
            this.btOK.Values.Text = "Выбрать";
            // 
            // btCancel
            // 
            this.btCancel.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.Location = new System.Drawing.Point(220, 83);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(100, 25);
            this.btCancel.TabIndex = 1;
            this.btCancel.Values.Image = ((System.Drawing.Image)(resources.GetObject("btCancel.Values.Image")));
            this.btCancel.Values.Text = "Закрыть";
            // 
            // kryptonPanel2
            // 
            this.kryptonPanel2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.kryptonPanel2.Controls.Add(this.selectTimeBeg);
            this.kryptonPanel2.Controls.Add(this.selectTimeEnd);
            this.kryptonPanel2.Controls.Add(this.lTo);
            this.kryptonPanel2.Controls.Add(this.dtEnd);
            this.kryptonPanel2.Controls.Add(this.dtBeg);
            this.kryptonPanel2.Controls.Add(this.lFrom);
            this.kryptonPanel2.Location = new System.Drawing.Point(12, 12);
            this.kryptonPanel2.Name = "kryptonPanel2";
            this.kryptonPanel2.PanelBackStyle = (ComponentFactory.Krypton.Toolkit.PaletteBackStyle)50;
            this.kryptonPanel2.Size = new System.Drawing.Size(392, 54);
            this.kryptonPanel2.TabIndex = 0;
            // 
            // lTo
            // 
            this.lTo.Location = new System.Drawing.Point(206, 16);
            this.lTo.Name = "lTo";
            this.lTo.Size = new System.Drawing.Size(25, 20);
            this.lTo.TabIndex = 13;
            this.lTo.Values.Text = "по";
            // 
            // dtEnd
            // 
            this.dtEnd.CalendarTodayDate = new System.DateTime(2016, 6, 23, 0, 0, 0, 0);
            this.dtEnd.CustomFormat = "dd.MM.yyyy";
            this.dtEnd.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtEnd.Location = new System.Drawing.Point(233, 16);
            this.dtEnd.MinDate = new System.DateTime(2000, 1, 1, 0, 0, 0, 0);
            this.dtEnd.Name = "dtEnd";
            this.dtEnd.Size = new System.Drawing.Size(86, 21);
            this.dtEnd.TabIndex = 2;
            this.dtEnd.ValueNullable = ((object)(new System.DateTime(2010, 1, 14, 0, 0, 0, 0)));
            // 
            // dtBeg
            // 
            this.dtBeg.CalendarTodayDate = new System.DateTime(2016, 6, 23, 0, 0, 0, 0);
            this.dtBeg.CustomFormat = "dd.MM.yyyy";
            this.dtBeg.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtBeg.Location = new System.Drawing.Point(25, 16);
            this.dtBeg.MinDate = new System.DateTime(2000, 1, 1, 0, 0, 0, 0);
            this.dtBeg.Name = "dtBeg";
            this.dtBeg.Size = new System.Drawing.Size(87, 21);
            this.dtBeg.TabIndex = 0;
            this.dtBeg.ValueNullable = ((object)(new System.DateTime(2010, 1, 14, 0, 0, 0, 0)));
            this.dtBeg.ValueChanged += new System.EventHandler(this.dtBeg_ValueChanged);
            // 
            // lFrom
            // 
            this.lFrom.Location = new System.Drawing.Point(3, 16);
            this.lFrom.Name = "lFrom";
            this.lFrom.Size = new System.Drawing.Size(16, 20);
            this.lFrom.TabIndex = 7;
            this.lFrom.Values.Text = "c";
            // 
            // selectTimeBeg
            // 
            this.selectTimeBeg.Interval = System.TimeSpan.Parse("00:30:00");
            this.selectTimeBeg.Location = new System.Drawing.Point(118, 16);
            this.selectTimeBeg.Name = "selectTimeBeg";
            this.selectTimeBeg.Size = new System.Drawing.Size(55, 21);
            this.selectTimeBeg.TabIndex = 1;
            this.selectTimeBeg.Value = System.TimeSpan.Parse("00:00:00");
            // 
            // selectTimeEnd
            // 
            this.selectTimeEnd.Interval = System.TimeSpan.Parse("00:30:00");
            this.selectTimeEnd.Location = new System.Drawing.Point(325, 16);
            this.selectTimeEnd.Name = "selectTimeEnd";
            this.selectTimeEnd.Size = new System.Drawing.Size(55, 21);
            this.selectTimeEnd.TabIndex = 3;
            this.selectTimeEnd.Value = System.TimeSpan.Parse("00:00:00");
            // 
            // SelectPeriod
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btCancel;
            this.ClientSize = new System.Drawing.Size(414, 125);
            this.Controls.Add(this.p);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = global::ARM.Properties.Resources.ConfIcon;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SelectPeriod";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Выбор периода";
            ((System.ComponentModel.ISupportInitialize)(this.p)).EndInit();
            this.p.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel2)).EndInit();
            this.kryptonPanel2.ResumeLayout(false);
            this.kryptonPanel2.PerformLayout();
            this.ResumeLayout(false);
        }

        private ComponentFactory.Krypton.Toolkit.KryptonPanel p;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel2;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btCancel;
        private ComponentFactory.Krypton.Toolkit.KryptonDateTimePicker dtBeg;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lFrom;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lTo;
        private ComponentFactory.Krypton.Toolkit.KryptonDateTimePicker dtEnd;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btOK;
        private SelectTime selectTimeBeg;
        private SelectTime selectTimeEnd;
    }
}
