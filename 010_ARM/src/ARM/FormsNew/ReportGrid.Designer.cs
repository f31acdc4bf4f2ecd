namespace ARM.FormsNew
{
    partial class ReportGrid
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReportGrid));
            this.mainPanel = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.reportDataGridView = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.kryptonPanel2 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.kryptonPanel3 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.btnExec = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.kryptonPanel1 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.btnTimeDown = new System.Windows.Forms.Button();
            this.btnTimeUp = new System.Windows.Forms.Button();
            this.txtTime = new ComponentFactory.Krypton.Toolkit.KryptonMaskedTextBox();
            this.lTime = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.btnTimeDownE = new System.Windows.Forms.Button();
            this.btnTimeUpE = new System.Windows.Forms.Button();
            this.txtTimeE = new ComponentFactory.Krypton.Toolkit.KryptonMaskedTextBox();
            this.btnTimeDownB = new System.Windows.Forms.Button();
            this.btnTimeUpB = new System.Windows.Forms.Button();
            this.txtTimeB = new ComponentFactory.Krypton.Toolkit.KryptonMaskedTextBox();
            this.dtpDateE = new System.Windows.Forms.DateTimePicker();
            this.dtpDateB = new System.Windows.Forms.DateTimePicker();
            this.cbDateType = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            ((System.ComponentModel.ISupportInitialize)(this.mainPanel)).BeginInit();
            this.mainPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.reportDataGridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel2)).BeginInit();
            this.kryptonPanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel3)).BeginInit();
            this.kryptonPanel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel1)).BeginInit();
            this.kryptonPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbDateType)).BeginInit();
            this.SuspendLayout();
            // 
            // mainPanel
            // 
            this.mainPanel.Controls.Add(this.reportDataGridView);
            this.mainPanel.Controls.Add(this.kryptonPanel2);
            this.mainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainPanel.Location = new System.Drawing.Point(0, 0);
            this.mainPanel.Name = "mainPanel";
            this.mainPanel.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Inherit;
            this.mainPanel.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.ControlClient;
            this.mainPanel.Size = new System.Drawing.Size(709, 369);
            this.mainPanel.TabIndex = 0;
            // 
            // reportDataGridView
            // 
            this.reportDataGridView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.reportDataGridView.GridStyles.Style = ComponentFactory.Krypton.Toolkit.DataGridViewStyle.List;
            this.reportDataGridView.GridStyles.StyleBackground = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
            this.reportDataGridView.GridStyles.StyleColumn = ComponentFactory.Krypton.Toolkit.GridStyle.List;
            this.reportDataGridView.GridStyles.StyleDataCells = ComponentFactory.Krypton.Toolkit.GridStyle.List;
            this.reportDataGridView.GridStyles.StyleRow = ComponentFactory.Krypton.Toolkit.GridStyle.List;
            this.reportDataGridView.Location = new System.Drawing.Point(3, 33);
            this.reportDataGridView.Name = "reportDataGridView";
            this.reportDataGridView.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Inherit;
            this.reportDataGridView.Size = new System.Drawing.Size(703, 333);
            this.reportDataGridView.StateCommon.BackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
            this.reportDataGridView.TabIndex = 7;
            // 
            // kryptonPanel2
            // 
            this.kryptonPanel2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.kryptonPanel2.Controls.Add(this.kryptonPanel3);
            this.kryptonPanel2.Controls.Add(this.kryptonPanel1);
            this.kryptonPanel2.Location = new System.Drawing.Point(3, 3);
            this.kryptonPanel2.Name = "kryptonPanel2";
            this.kryptonPanel2.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Inherit;
            this.kryptonPanel2.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.ControlClient;
            this.kryptonPanel2.Size = new System.Drawing.Size(703, 26);
            this.kryptonPanel2.TabIndex = 6;
            // 
            // kryptonPanel3
            // 
            this.kryptonPanel3.Controls.Add(this.btnExec);
            this.kryptonPanel3.Dock = System.Windows.Forms.DockStyle.Left;
            this.kryptonPanel3.Location = new System.Drawing.Point(664, 0);
            this.kryptonPanel3.Name = "kryptonPanel3";
            this.kryptonPanel3.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Inherit;
            this.kryptonPanel3.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.ControlClient;
            this.kryptonPanel3.Size = new System.Drawing.Size(30, 26);
            this.kryptonPanel3.TabIndex = 1;
            // 
            // btnExec
            // 
            this.btnExec.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.Standalone;
            this.btnExec.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnExec.Location = new System.Drawing.Point(0, 0);
            this.btnExec.Name = "btnExec";
            this.btnExec.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Inherit;
            this.btnExec.Size = new System.Drawing.Size(30, 26);
            this.btnExec.TabIndex = 6;
            this.btnExec.Values.ExtraText = "";
            this.btnExec.Values.Image = ((System.Drawing.Image)(resources.GetObject("btnExec.Values.Image")));
            this.btnExec.Values.ImageStates.ImageCheckedNormal = null;
            this.btnExec.Values.ImageStates.ImageCheckedPressed = null;
            this.btnExec.Values.ImageStates.ImageCheckedTracking = null;
            this.btnExec.Values.ImageStates.ImageNormal = ((System.Drawing.Image)(resources.GetObject("btnExec.Values.ImageStates.ImageNormal")));
            this.btnExec.Values.Text = "";
            this.btnExec.Click += new System.EventHandler(this.btnExec_Click);
            // 
            // kryptonPanel1
            // 
            this.kryptonPanel1.AutoSize = true;
            this.kryptonPanel1.Controls.Add(this.btnTimeDown);
            this.kryptonPanel1.Controls.Add(this.btnTimeUp);
            this.kryptonPanel1.Controls.Add(this.txtTime);
            this.kryptonPanel1.Controls.Add(this.lTime);
            this.kryptonPanel1.Controls.Add(this.btnTimeDownE);
            this.kryptonPanel1.Controls.Add(this.btnTimeUpE);
            this.kryptonPanel1.Controls.Add(this.txtTimeE);
            this.kryptonPanel1.Controls.Add(this.btnTimeDownB);
            this.kryptonPanel1.Controls.Add(this.btnTimeUpB);
            this.kryptonPanel1.Controls.Add(this.txtTimeB);
            this.kryptonPanel1.Controls.Add(this.dtpDateE);
            this.kryptonPanel1.Controls.Add(this.dtpDateB);
            this.kryptonPanel1.Controls.Add(this.cbDateType);
            this.kryptonPanel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.kryptonPanel1.Location = new System.Drawing.Point(0, 0);
            this.kryptonPanel1.Name = "kryptonPanel1";
            this.kryptonPanel1.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Inherit;
            this.kryptonPanel1.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.ControlClient;
            this.kryptonPanel1.Size = new System.Drawing.Size(664, 26);
            this.kryptonPanel1.TabIndex = 0;
            // 
            // btnTimeDown
            // 
            this.btnTimeDown.Image = global::ARM.Properties.Resources.BtnDown;
            this.btnTimeDown.Location = new System.Drawing.Point(640, 12);
            this.btnTimeDown.Name = "btnTimeDown";
            this.btnTimeDown.Size = new System.Drawing.Size(21, 12);
            this.btnTimeDown.TabIndex = 14;
            this.btnTimeDown.UseVisualStyleBackColor = true;
            this.btnTimeDown.Click += new System.EventHandler(this.btnTimeDownB_Click);
            // 
            // btnTimeUp
            // 
            this.btnTimeUp.Image = global::ARM.Properties.Resources.BtnUp;
            this.btnTimeUp.Location = new System.Drawing.Point(640, 4);
            this.btnTimeUp.Name = "btnTimeUp";
            this.btnTimeUp.Size = new System.Drawing.Size(21, 13);
            this.btnTimeUp.TabIndex = 13;
            this.btnTimeUp.UseVisualStyleBackColor = true;
            this.btnTimeUp.Click += new System.EventHandler(this.btnTimeUpB_Click);
            // 
            // txtTime
            // 
            this.txtTime.Culture = new System.Globalization.CultureInfo("uk-UA");
            this.txtTime.InputControlStyle = ComponentFactory.Krypton.Toolkit.InputControlStyle.Standalone;
            this.txtTime.Location = new System.Drawing.Point(601, 4);
            this.txtTime.Mask = "00:00";
            this.txtTime.Name = "txtTime";
            this.txtTime.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Inherit;
            this.txtTime.Size = new System.Drawing.Size(39, 20);
            this.txtTime.TabIndex = 12;
            this.txtTime.Text = "00:00";
            // 
            // lTime
            // 
            this.lTime.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.NormalControl;
            this.lTime.Location = new System.Drawing.Point(558, 4);
            this.lTime.Name = "lTime";
            this.lTime.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Inherit;
            this.lTime.Size = new System.Drawing.Size(43, 20);
            this.lTime.TabIndex = 11;
            this.lTime.Text = "Сдвиг";
            this.lTime.Values.ExtraText = "";
            this.lTime.Values.Image = null;
            this.lTime.Values.Text = "Сдвиг";
            // 
            // btnTimeDownE
            // 
            this.btnTimeDownE.Image = global::ARM.Properties.Resources.BtnDown;
            this.btnTimeDownE.Location = new System.Drawing.Point(534, 12);
            this.btnTimeDownE.Name = "btnTimeDownE";
            this.btnTimeDownE.Size = new System.Drawing.Size(21, 12);
            this.btnTimeDownE.TabIndex = 10;
            this.btnTimeDownE.UseVisualStyleBackColor = true;
            this.btnTimeDownE.Click += new System.EventHandler(this.btnTimeDownB_Click);
            // 
            // btnTimeUpE
            // 
            this.btnTimeUpE.Image = global::ARM.Properties.Resources.BtnUp;
            this.btnTimeUpE.Location = new System.Drawing.Point(534, 4);
            this.btnTimeUpE.Name = "btnTimeUpE";
            this.btnTimeUpE.Size = new System.Drawing.Size(21, 13);
            this.btnTimeUpE.TabIndex = 9;
            this.btnTimeUpE.UseVisualStyleBackColor = true;
            this.btnTimeUpE.Click += new System.EventHandler(this.btnTimeUpB_Click);
            // 
            // txtTimeE
            // 
            this.txtTimeE.Culture = new System.Globalization.CultureInfo("uk-UA");
            this.txtTimeE.InputControlStyle = ComponentFactory.Krypton.Toolkit.InputControlStyle.Standalone;
            this.txtTimeE.Location = new System.Drawing.Point(495, 4);
            this.txtTimeE.Mask = "00:00";
            this.txtTimeE.Name = "txtTimeE";
            this.txtTimeE.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Inherit;
            this.txtTimeE.Size = new System.Drawing.Size(39, 20);
            this.txtTimeE.TabIndex = 8;
            this.txtTimeE.Text = "00:00";
            // 
            // btnTimeDownB
            // 
            this.btnTimeDownB.Image = global::ARM.Properties.Resources.BtnDown;
            this.btnTimeDownB.Location = new System.Drawing.Point(317, 12);
            this.btnTimeDownB.Name = "btnTimeDownB";
            this.btnTimeDownB.Size = new System.Drawing.Size(21, 12);
            this.btnTimeDownB.TabIndex = 7;
            this.btnTimeDownB.UseVisualStyleBackColor = true;
            this.btnTimeDownB.Click += new System.EventHandler(this.btnTimeDownB_Click);
            // 
            // btnTimeUpB
            // 
            this.btnTimeUpB.Image = global::ARM.Properties.Resources.BtnUp;
            this.btnTimeUpB.Location = new System.Drawing.Point(317, 4);
            this.btnTimeUpB.Name = "btnTimeUpB";
            this.btnTimeUpB.Size = new System.Drawing.Size(21, 13);
            this.btnTimeUpB.TabIndex = 6;
            this.btnTimeUpB.UseVisualStyleBackColor = true;
            this.btnTimeUpB.Click += new System.EventHandler(this.btnTimeUpB_Click);
            // 
            // txtTimeB
            // 
            this.txtTimeB.Culture = new System.Globalization.CultureInfo("uk-UA");
            this.txtTimeB.InputControlStyle = ComponentFactory.Krypton.Toolkit.InputControlStyle.Standalone;
            this.txtTimeB.Location = new System.Drawing.Point(279, 4);
            this.txtTimeB.Mask = "00:00";
            this.txtTimeB.Name = "txtTimeB";
            this.txtTimeB.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Inherit;
            this.txtTimeB.Size = new System.Drawing.Size(39, 20);
            this.txtTimeB.TabIndex = 4;
            this.txtTimeB.Text = "00:00";
            // 
            // dtpDateE
            // 
            this.dtpDateE.Location = new System.Drawing.Point(343, 4);
            this.dtpDateE.Name = "dtpDateE";
            this.dtpDateE.Size = new System.Drawing.Size(147, 20);
            this.dtpDateE.TabIndex = 2;
            // 
            // dtpDateB
            // 
            this.dtpDateB.Location = new System.Drawing.Point(125, 4);
            this.dtpDateB.Name = "dtpDateB";
            this.dtpDateB.Size = new System.Drawing.Size(146, 20);
            this.dtpDateB.TabIndex = 1;
            this.dtpDateB.ValueChanged += new System.EventHandler(this.dtpDateB_ValueChanged_1);
            // 
            // cbDateType
            // 
            this.cbDateType.DropBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.InputControlStandalone;
            this.cbDateType.DropButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.ListItem;
            this.cbDateType.DropDownWidth = 76;
            this.cbDateType.InputControlStyle = ComponentFactory.Krypton.Toolkit.InputControlStyle.Standalone;
            this.cbDateType.Items.AddRange(new object[] {
            "Дата",
            "Месяц",
            "Период",
            "Период со сдвигом",
            "Период со временем"});
            this.cbDateType.ItemStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.ButtonSpec;
            this.cbDateType.Location = new System.Drawing.Point(3, 3);
            this.cbDateType.Name = "cbDateType";
            this.cbDateType.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Inherit;
            this.cbDateType.Size = new System.Drawing.Size(116, 21);
            this.cbDateType.TabIndex = 0;
            this.cbDateType.SelectedIndexChanged += new System.EventHandler(this.cbDateType_SelectedIndexChanged);
            // 
            // ReportGrid
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(709, 369);
            this.Controls.Add(this.mainPanel);
            this.Name = "ReportGrid";
            this.Text = "Табличный отчет";
            this.Load += new System.EventHandler(this.ReportGrid_Load);
            ((System.ComponentModel.ISupportInitialize)(this.mainPanel)).EndInit();
            this.mainPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.reportDataGridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel2)).EndInit();
            this.kryptonPanel2.ResumeLayout(false);
            this.kryptonPanel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel3)).EndInit();
            this.kryptonPanel3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel1)).EndInit();
            this.kryptonPanel1.ResumeLayout(false);
            this.kryptonPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbDateType)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private ComponentFactory.Krypton.Toolkit.KryptonPanel mainPanel;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel1;
        private ComponentFactory.Krypton.Toolkit.KryptonComboBox cbDateType;
        private System.Windows.Forms.DateTimePicker dtpDateE;
        private System.Windows.Forms.DateTimePicker dtpDateB;
        private ComponentFactory.Krypton.Toolkit.KryptonMaskedTextBox txtTimeB;
        private System.Windows.Forms.Button btnTimeDownB;
        private System.Windows.Forms.Button btnTimeUpB;
        private System.Windows.Forms.Button btnTimeDownE;
        private System.Windows.Forms.Button btnTimeUpE;
        private ComponentFactory.Krypton.Toolkit.KryptonMaskedTextBox txtTimeE;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lTime;
        private System.Windows.Forms.Button btnTimeDown;
        private System.Windows.Forms.Button btnTimeUp;
        private ComponentFactory.Krypton.Toolkit.KryptonMaskedTextBox txtTime;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel2;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel3;
        public ComponentFactory.Krypton.Toolkit.KryptonDataGridView reportDataGridView;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnExec;
    }
}
