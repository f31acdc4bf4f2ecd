namespace ARM
{
    partial class SelectDate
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectDate));
            this.p = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.btOK = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btCancel = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.kryptonPanel2 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.edDate = new ComponentFactory.Krypton.Toolkit.KryptonDateTimePicker();
            this.lDate = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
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
            this.p.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.p.PanelBackStyle = (ComponentFactory.Krypton.Toolkit.PaletteBackStyle)55;
            this.p.Size = new System.Drawing.Size(230, 125);
            this.p.TabIndex = 0;
            // 
            // btOK
            // 
            this.btOK.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.Standalone;
            this.btOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btOK.Location = new System.Drawing.Point(12, 83);
            this.btOK.Name = "btOK";
            this.btOK.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.btOK.Size = new System.Drawing.Size(100, 25);
            this.btOK.TabIndex = 2;
            this.btOK.Text = "Выбрать";
            this.btOK.Values.ExtraText = "";
            this.btOK.Values.Image = ((System.Drawing.Image)(resources.GetObject("btOK.Values.Image")));
            this.btOK.Values.ImageStates.ImageCheckedNormal = null;
            this.btOK.Values.ImageStates.ImageCheckedPressed = null;
            this.btOK.Values.ImageStates.ImageCheckedTracking = null;
            this.btOK.Values.Text = "Выбрать";
            // 
            // btCancel
            // 
            this.btCancel.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.Standalone;
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.Location = new System.Drawing.Point(118, 83);
            this.btCancel.Name = "btCancel";
            this.btCancel.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.btCancel.Size = new System.Drawing.Size(100, 25);
            this.btCancel.TabIndex = 1;
            this.btCancel.Text = "Закрыть";
            this.btCancel.Values.ExtraText = "";
            this.btCancel.Values.Image = ((System.Drawing.Image)(resources.GetObject("btCancel.Values.Image")));
            this.btCancel.Values.ImageStates.ImageCheckedNormal = null;
            this.btCancel.Values.ImageStates.ImageCheckedPressed = null;
            this.btCancel.Values.ImageStates.ImageCheckedTracking = null;
            this.btCancel.Values.Text = "Закрыть";
            // 
            // kryptonPanel2
            // 
            this.kryptonPanel2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.kryptonPanel2.Controls.Add(this.edDate);
            this.kryptonPanel2.Controls.Add(this.lDate);
            this.kryptonPanel2.Location = new System.Drawing.Point(12, 12);
            this.kryptonPanel2.Name = "kryptonPanel2";
            this.kryptonPanel2.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.kryptonPanel2.PanelBackStyle = (ComponentFactory.Krypton.Toolkit.PaletteBackStyle)50;
            this.kryptonPanel2.Size = new System.Drawing.Size(206, 54);
            this.kryptonPanel2.TabIndex = 0;
            // 
            // edDate
            // 
            this.edDate.CalendarDayOfWeekStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.CalendarDay;
            this.edDate.CalendarDayStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.CalendarDay;
            this.edDate.CalendarHeaderStyle = ComponentFactory.Krypton.Toolkit.HeaderStyle.Calendar;
            this.edDate.CalendarTodayDate = new System.DateTime(2016, 6, 23, 0, 0, 0, 0);
            this.edDate.CustomFormat = "dd.MM.yyyy";
            this.edDate.DropButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.InputControl;
            this.edDate.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.edDate.InputControlStyle = ComponentFactory.Krypton.Toolkit.InputControlStyle.Standalone;
            this.edDate.Location = new System.Drawing.Point(89, 15);
            this.edDate.MinDate = new System.DateTime(2000, 1, 1, 0, 0, 0, 0);
            this.edDate.Name = "edDate";
            this.edDate.Size = new System.Drawing.Size(87, 21);
            this.edDate.TabIndex = 0;
            this.edDate.UpDownButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.InputControl;
            this.edDate.ValueNullable = ((object)(new System.DateTime(2010, 1, 14, 0, 0, 0, 0)));
            // 
            // lDate
            // 
            this.lDate.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
            this.lDate.Location = new System.Drawing.Point(30, 15);
            this.lDate.Name = "lDate";
            this.lDate.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.lDate.Size = new System.Drawing.Size(37, 20);
            this.lDate.TabIndex = 7;
            this.lDate.Text = "Дата";
            this.lDate.Values.ExtraText = "";
            this.lDate.Values.Image = null;
            this.lDate.Values.Text = "Дата";
            // 
            // SelectDate
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btCancel;
            this.ClientSize = new System.Drawing.Size(230, 125);
            this.Controls.Add(this.p);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = global::ARM.Properties.Resources.ConfIcon;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SelectDate";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Выбор даты";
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
        private ComponentFactory.Krypton.Toolkit.KryptonDateTimePicker edDate;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lDate;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btOK;
    }
}
