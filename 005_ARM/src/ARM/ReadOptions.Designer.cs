namespace ARM
{
    partial class ReadOptions
    {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        ///  Clean up any resources being used.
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
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReadOptions));
            this.kryptonPanel1 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.BtCancel = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.BtOK = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.groupBoxForParams = new System.Windows.Forms.GroupBox();
            this.CBJurnalOneTime = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.kryptonLabel14 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.EDQParamDepth = new ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown();
            this.CBReadQParam = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.LReadQParam = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.LQParamDepth = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.EdGRPDepth = new ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown();
            this.CBReadGRP = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.kryptonLabel6 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonLabel7 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.CBReadMultim = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.EdAutoreadDepth = new ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown();
            this.LReadMultim = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonLabel15 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.CBReadAutoread = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.CBReadJurnal = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.EdGRDepth = new ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown();
            this.LReadJurnal = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonLabel18 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.EdJurnalDepth = new ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown();
            this.CBReadGR = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.kryptonLabel16 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonLabel17 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.LJurnalDepth = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel1)).BeginInit();
            this.kryptonPanel1.SuspendLayout();
            this.groupBoxForParams.SuspendLayout();
            this.SuspendLayout();
            // 
            // kryptonPanel1
            // 
            this.kryptonPanel1.Controls.Add(this.BtCancel);
            this.kryptonPanel1.Controls.Add(this.BtOK);
            this.kryptonPanel1.Controls.Add(this.groupBoxForParams);
            this.kryptonPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.kryptonPanel1.Location = new System.Drawing.Point(0, 0);
            this.kryptonPanel1.Name = "kryptonPanel1";
            this.kryptonPanel1.Padding = new System.Windows.Forms.Padding(3);
            this.kryptonPanel1.Size = new System.Drawing.Size(401, 257);
            this.kryptonPanel1.TabIndex = 2;
            // 
            // BtCancel
            // 
            this.BtCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.BtCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.BtCancel.Location = new System.Drawing.Point(219, 220);
            this.BtCancel.Name = "BtCancel";
            this.BtCancel.Size = new System.Drawing.Size(109, 24);
            this.BtCancel.TabIndex = 1;
            this.BtCancel.Values.Image = ((System.Drawing.Image)(resources.GetObject("BtCancel.Values.Image")));
            this.BtCancel.Values.Text = "Отмена";
            this.BtCancel.Click += new System.EventHandler(this.BtCancel_Click);
            // 
            // BtOK
            // 
            this.BtOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.BtOK.Location = new System.Drawing.Point(71, 220);
            this.BtOK.Name = "BtOK";
            this.BtOK.Size = new System.Drawing.Size(109, 24);
            this.BtOK.TabIndex = 0;
            this.BtOK.Values.Image = ((System.Drawing.Image)(resources.GetObject("BtOK.Values.Image")));
            this.BtOK.Values.Text = "Ок";
            this.BtOK.Click += new System.EventHandler(this.BtOK_Click);
            // 
            // groupBoxForParams
            // 
            this.groupBoxForParams.BackColor = System.Drawing.Color.Transparent;
            this.groupBoxForParams.Controls.Add(this.CBJurnalOneTime);
            this.groupBoxForParams.Controls.Add(this.kryptonLabel14);
            this.groupBoxForParams.Controls.Add(this.EDQParamDepth);
            this.groupBoxForParams.Controls.Add(this.CBReadQParam);
            this.groupBoxForParams.Controls.Add(this.LReadQParam);
            this.groupBoxForParams.Controls.Add(this.LQParamDepth);
            this.groupBoxForParams.Controls.Add(this.EdGRPDepth);
            this.groupBoxForParams.Controls.Add(this.CBReadGRP);
            this.groupBoxForParams.Controls.Add(this.kryptonLabel6);
            this.groupBoxForParams.Controls.Add(this.kryptonLabel7);
            this.groupBoxForParams.Controls.Add(this.CBReadMultim);
            this.groupBoxForParams.Controls.Add(this.EdAutoreadDepth);
            this.groupBoxForParams.Controls.Add(this.LReadMultim);
            this.groupBoxForParams.Controls.Add(this.kryptonLabel15);
            this.groupBoxForParams.Controls.Add(this.CBReadAutoread);
            this.groupBoxForParams.Controls.Add(this.CBReadJurnal);
            this.groupBoxForParams.Controls.Add(this.EdGRDepth);
            this.groupBoxForParams.Controls.Add(this.LReadJurnal);
            this.groupBoxForParams.Controls.Add(this.kryptonLabel18);
            this.groupBoxForParams.Controls.Add(this.EdJurnalDepth);
            this.groupBoxForParams.Controls.Add(this.CBReadGR);
            this.groupBoxForParams.Controls.Add(this.kryptonLabel16);
            this.groupBoxForParams.Controls.Add(this.kryptonLabel17);
            this.groupBoxForParams.Controls.Add(this.LJurnalDepth);
            this.groupBoxForParams.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBoxForParams.ForeColor = System.Drawing.SystemColors.ActiveCaption;
            this.groupBoxForParams.Location = new System.Drawing.Point(3, 3);
            this.groupBoxForParams.Name = "groupBoxForParams";
            this.groupBoxForParams.Size = new System.Drawing.Size(395, 205);
            this.groupBoxForParams.TabIndex = 1;
            this.groupBoxForParams.TabStop = false;
            this.groupBoxForParams.Text = "Считываемые данные";
            // 
            // CBJurnalOneTime
            // 
            this.CBJurnalOneTime.Location = new System.Drawing.Point(221, 174);
            this.CBJurnalOneTime.Name = "CBJurnalOneTime";
            this.CBJurnalOneTime.Size = new System.Drawing.Size(19, 13);
            this.CBJurnalOneTime.TabIndex = 13;
            this.CBJurnalOneTime.Tag = "8";
            this.CBJurnalOneTime.Values.Text = " ";
            // 
            // kryptonLabel14
            // 
            this.kryptonLabel14.Location = new System.Drawing.Point(8, 170);
            this.kryptonLabel14.Name = "kryptonLabel14";
            this.kryptonLabel14.Size = new System.Drawing.Size(212, 20);
            this.kryptonLabel14.TabIndex = 100;
            this.kryptonLabel14.Values.Text = "Читать журнал событий раз в сутки";
            // 
            // EDQParamDepth
            // 
            this.EDQParamDepth.BackColor = System.Drawing.SystemColors.Window;
            this.EDQParamDepth.Location = new System.Drawing.Point(336, 119);
            this.EDQParamDepth.Maximum = new decimal(new int[] {
            999,
            0,
            0,
            0});
            this.EDQParamDepth.Name = "EDQParamDepth";
            this.EDQParamDepth.Size = new System.Drawing.Size(44, 22);
            this.EDQParamDepth.TabIndex = 9;
            this.EDQParamDepth.Tag = "7";
            this.EDQParamDepth.Value = new decimal(new int[] {
            30,
            0,
            0,
            0});
            // 
            // CBReadQParam
            // 
            this.CBReadQParam.Location = new System.Drawing.Point(221, 124);
            this.CBReadQParam.Name = "CBReadQParam";
            this.CBReadQParam.Size = new System.Drawing.Size(19, 13);
            this.CBReadQParam.TabIndex = 8;
            this.CBReadQParam.Tag = "7";
            this.CBReadQParam.Values.Text = " ";
            // 
            // LReadQParam
            // 
            this.LReadQParam.Location = new System.Drawing.Point(8, 120);
            this.LReadQParam.Name = "LReadQParam";
            this.LReadQParam.Size = new System.Drawing.Size(176, 20);
            this.LReadQParam.TabIndex = 96;
            this.LReadQParam.Values.Text = "График параметров качества";
            // 
            // LQParamDepth
            // 
            this.LQParamDepth.Location = new System.Drawing.Point(242, 120);
            this.LQParamDepth.Name = "LQParamDepth";
            this.LQParamDepth.Size = new System.Drawing.Size(93, 20);
            this.LQParamDepth.TabIndex = 8;
            this.LQParamDepth.Values.Text = "глубина(сутки)";
            // 
            // EdGRPDepth
            // 
            this.EdGRPDepth.BackColor = System.Drawing.SystemColors.Window;
            this.EdGRPDepth.Location = new System.Drawing.Point(336, 144);
            this.EdGRPDepth.Maximum = new decimal(new int[] {
            999,
            0,
            0,
            0});
            this.EdGRPDepth.Name = "EdGRPDepth";
            this.EdGRPDepth.Size = new System.Drawing.Size(44, 22);
            this.EdGRPDepth.TabIndex = 11;
            this.EdGRPDepth.Tag = "6";
            this.EdGRPDepth.Value = new decimal(new int[] {
            30,
            0,
            0,
            0});
            // 
            // CBReadGRP
            // 
            this.CBReadGRP.Checked = true;
            this.CBReadGRP.CheckState = System.Windows.Forms.CheckState.Checked;
            this.CBReadGRP.Location = new System.Drawing.Point(221, 149);
            this.CBReadGRP.Name = "CBReadGRP";
            this.CBReadGRP.Size = new System.Drawing.Size(19, 13);
            this.CBReadGRP.TabIndex = 10;
            this.CBReadGRP.Tag = "6";
            this.CBReadGRP.Values.Text = " ";
            // 
            // kryptonLabel6
            // 
            this.kryptonLabel6.Location = new System.Drawing.Point(8, 145);
            this.kryptonLabel6.Name = "kryptonLabel6";
            this.kryptonLabel6.Size = new System.Drawing.Size(115, 20);
            this.kryptonLabel6.TabIndex = 92;
            this.kryptonLabel6.Values.Text = "График показаний";
            // 
            // kryptonLabel7
            // 
            this.kryptonLabel7.Location = new System.Drawing.Point(242, 145);
            this.kryptonLabel7.Name = "kryptonLabel7";
            this.kryptonLabel7.Size = new System.Drawing.Size(93, 20);
            this.kryptonLabel7.TabIndex = 10;
            this.kryptonLabel7.Values.Text = "глубина(сутки)";
            // 
            // CBReadMultim
            // 
            this.CBReadMultim.Checked = true;
            this.CBReadMultim.CheckState = System.Windows.Forms.CheckState.Checked;
            this.CBReadMultim.Location = new System.Drawing.Point(221, 99);
            this.CBReadMultim.Name = "CBReadMultim";
            this.CBReadMultim.Size = new System.Drawing.Size(19, 13);
            this.CBReadMultim.TabIndex = 6;
            this.CBReadMultim.Tag = "4";
            this.CBReadMultim.Values.Text = " ";
            // 
            // EdAutoreadDepth
            // 
            this.EdAutoreadDepth.BackColor = System.Drawing.SystemColors.Window;
            this.EdAutoreadDepth.Location = new System.Drawing.Point(336, 19);
            this.EdAutoreadDepth.Maximum = new decimal(new int[] {
            999,
            0,
            0,
            0});
            this.EdAutoreadDepth.Name = "EdAutoreadDepth";
            this.EdAutoreadDepth.Size = new System.Drawing.Size(44, 22);
            this.EdAutoreadDepth.TabIndex = 1;
            this.EdAutoreadDepth.Tag = "1";
            this.EdAutoreadDepth.Value = new decimal(new int[] {
            30,
            0,
            0,
            0});
            // 
            // LReadMultim
            // 
            this.LReadMultim.Location = new System.Drawing.Point(8, 95);
            this.LReadMultim.Name = "LReadMultim";
            this.LReadMultim.Size = new System.Drawing.Size(103, 20);
            this.LReadMultim.TabIndex = 83;
            this.LReadMultim.Values.Text = "Параметры сети";
            // 
            // kryptonLabel15
            // 
            this.kryptonLabel15.Location = new System.Drawing.Point(8, 45);
            this.kryptonLabel15.Name = "kryptonLabel15";
            this.kryptonLabel15.Size = new System.Drawing.Size(116, 20);
            this.kryptonLabel15.TabIndex = 71;
            this.kryptonLabel15.Values.Text = "Профиль нагрузки";
            // 
            // CBReadAutoread
            // 
            this.CBReadAutoread.Checked = true;
            this.CBReadAutoread.CheckState = System.Windows.Forms.CheckState.Checked;
            this.CBReadAutoread.Location = new System.Drawing.Point(221, 24);
            this.CBReadAutoread.Name = "CBReadAutoread";
            this.CBReadAutoread.Size = new System.Drawing.Size(19, 13);
            this.CBReadAutoread.TabIndex = 0;
            this.CBReadAutoread.Tag = "1";
            this.CBReadAutoread.Values.Text = " ";
            // 
            // CBReadJurnal
            // 
            this.CBReadJurnal.Checked = true;
            this.CBReadJurnal.CheckState = System.Windows.Forms.CheckState.Checked;
            this.CBReadJurnal.Location = new System.Drawing.Point(221, 74);
            this.CBReadJurnal.Name = "CBReadJurnal";
            this.CBReadJurnal.Size = new System.Drawing.Size(19, 13);
            this.CBReadJurnal.TabIndex = 4;
            this.CBReadJurnal.Tag = "3";
            this.CBReadJurnal.Values.Text = " ";
            // 
            // EdGRDepth
            // 
            this.EdGRDepth.BackColor = System.Drawing.SystemColors.Window;
            this.EdGRDepth.Location = new System.Drawing.Point(336, 44);
            this.EdGRDepth.Maximum = new decimal(new int[] {
            999,
            0,
            0,
            0});
            this.EdGRDepth.Name = "EdGRDepth";
            this.EdGRDepth.Size = new System.Drawing.Size(44, 22);
            this.EdGRDepth.TabIndex = 3;
            this.EdGRDepth.Tag = "2";
            this.EdGRDepth.Value = new decimal(new int[] {
            30,
            0,
            0,
            0});
            // 
            // LReadJurnal
            // 
            this.LReadJurnal.Location = new System.Drawing.Point(8, 70);
            this.LReadJurnal.Name = "LReadJurnal";
            this.LReadJurnal.Size = new System.Drawing.Size(160, 20);
            this.LReadJurnal.TabIndex = 79;
            this.LReadJurnal.Values.Text = "Журнал событий счетчика";
            // 
            // kryptonLabel18
            // 
            this.kryptonLabel18.Location = new System.Drawing.Point(8, 20);
            this.kryptonLabel18.Name = "kryptonLabel18";
            this.kryptonLabel18.Size = new System.Drawing.Size(126, 20);
            this.kryptonLabel18.TabIndex = 75;
            this.kryptonLabel18.Values.Text = "Показания счетчика";
            // 
            // EdJurnalDepth
            // 
            this.EdJurnalDepth.BackColor = System.Drawing.SystemColors.Window;
            this.EdJurnalDepth.Location = new System.Drawing.Point(336, 69);
            this.EdJurnalDepth.Maximum = new decimal(new int[] {
            999,
            0,
            0,
            0});
            this.EdJurnalDepth.Name = "EdJurnalDepth";
            this.EdJurnalDepth.Size = new System.Drawing.Size(44, 22);
            this.EdJurnalDepth.TabIndex = 5;
            this.EdJurnalDepth.Tag = "3";
            this.EdJurnalDepth.Value = new decimal(new int[] {
            30,
            0,
            0,
            0});
            // 
            // CBReadGR
            // 
            this.CBReadGR.Checked = true;
            this.CBReadGR.CheckState = System.Windows.Forms.CheckState.Checked;
            this.CBReadGR.Location = new System.Drawing.Point(221, 49);
            this.CBReadGR.Name = "CBReadGR";
            this.CBReadGR.Size = new System.Drawing.Size(19, 13);
            this.CBReadGR.TabIndex = 2;
            this.CBReadGR.Tag = "2";
            this.CBReadGR.Values.Text = " ";
            // 
            // kryptonLabel16
            // 
            this.kryptonLabel16.Location = new System.Drawing.Point(242, 20);
            this.kryptonLabel16.Name = "kryptonLabel16";
            this.kryptonLabel16.Size = new System.Drawing.Size(93, 20);
            this.kryptonLabel16.TabIndex = 0;
            this.kryptonLabel16.Values.Text = "глубина(сутки)";
            // 
            // kryptonLabel17
            // 
            this.kryptonLabel17.Location = new System.Drawing.Point(242, 45);
            this.kryptonLabel17.Name = "kryptonLabel17";
            this.kryptonLabel17.Size = new System.Drawing.Size(93, 20);
            this.kryptonLabel17.TabIndex = 2;
            this.kryptonLabel17.Values.Text = "глубина(сутки)";
            // 
            // LJurnalDepth
            // 
            this.LJurnalDepth.Location = new System.Drawing.Point(242, 70);
            this.LJurnalDepth.Name = "LJurnalDepth";
            this.LJurnalDepth.Size = new System.Drawing.Size(93, 20);
            this.LJurnalDepth.TabIndex = 4;
            this.LJurnalDepth.Values.Text = "глубина(сутки)";
            // 
            // ReadOptions
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(401, 257);
            this.Controls.Add(this.kryptonPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "ReadOptions";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Настройки чтения";
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel1)).EndInit();
            this.kryptonPanel1.ResumeLayout(false);
            this.groupBoxForParams.ResumeLayout(false);
            this.groupBoxForParams.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel1;
        private System.Windows.Forms.GroupBox groupBoxForParams;
        private ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown EDQParamDepth;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox CBReadQParam;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel LReadQParam;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel LQParamDepth;
        private ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown EdGRPDepth;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox CBReadGRP;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel6;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel7;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox CBReadMultim;
        private ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown EdAutoreadDepth;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel LReadMultim;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel15;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox CBReadAutoread;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox CBReadJurnal;
        private ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown EdGRDepth;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel LReadJurnal;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel18;
        private ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown EdJurnalDepth;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox CBReadGR;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel16;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel17;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel LJurnalDepth;
        private ComponentFactory.Krypton.Toolkit.KryptonButton BtCancel;
        private ComponentFactory.Krypton.Toolkit.KryptonButton BtOK;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox CBJurnalOneTime;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel14;
    }
}
