namespace ARM
{
    partial class fViewGr
    {
        private System.ComponentModel.IContainer components = null;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel panSut;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel panDate;
        private ComponentFactory.Krypton.Toolkit.KryptonComboBox cbTypeSutDt;
        private ComponentFactory.Krypton.Toolkit.KryptonDateTimePicker dtSutBeg;
        private ComponentFactory.Krypton.Toolkit.KryptonDateTimePicker dtSutEnd;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btDateSet;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbTime;
        private ARM.SelectTime stmTime;
        private ARM.SelectTime stmTime2;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel panZoneSut;
        private ComponentFactory.Krypton.Toolkit.KryptonComboBox cbZoneSut;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel PDRPokaz;
        private ARM.ChannelListControl clcDr;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel panTime;
        private ComponentFactory.Krypton.Toolkit.KryptonRadioButton rb30min;
        private ComponentFactory.Krypton.Toolkit.KryptonRadioButton rb60min;
        private ComponentFactory.Krypton.Toolkit.KryptonRadioButton rbTech;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel panEd;
        private ComponentFactory.Krypton.Toolkit.KryptonRadioButton rbPotr;
        private ComponentFactory.Krypton.Toolkit.KryptonRadioButton rbPower;
        private ComponentFactory.Krypton.Toolkit.KryptonRadioButton rbPokaz;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel panLim;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbLim;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel panUnits;
        private ComponentFactory.Krypton.Toolkit.KryptonRadioButton rbKW;
        private ComponentFactory.Krypton.Toolkit.KryptonRadioButton rbMW;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel panLoss;
        private ComponentFactory.Krypton.Toolkit.KryptonRadioButton rbWithoutLoss;
        private ComponentFactory.Krypton.Toolkit.KryptonRadioButton rbWithLoss;
        private ComponentFactory.Krypton.Toolkit.KryptonRadioButton rbLoss;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel panPred;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbUsePred;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbShowPrognosisAnalysis;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbPrognosisAnalysisOnlyDiff;
        private ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown edPrognosisAnalysisPercent;
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridView gridSutHeaders;
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridView gridSutHeaders2;
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridView gridSutHeaders3;
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridView gridSut;
        private System.Windows.Forms.ContextMenuStrip cntMenu;
        private System.Windows.Forms.Timer timMaxRefresh;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.panSut = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.panDate = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.cbTypeSutDt = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.dtSutBeg = new ComponentFactory.Krypton.Toolkit.KryptonDateTimePicker();
            this.dtSutEnd = new ComponentFactory.Krypton.Toolkit.KryptonDateTimePicker();
            this.btDateSet = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.cbTime = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.stmTime = new ARM.SelectTime();
            this.stmTime2 = new ARM.SelectTime();
            this.panZoneSut = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.cbZoneSut = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.PDRPokaz = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.clcDr = new ARM.ChannelListControl();
            this.panTime = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.rb30min = new ComponentFactory.Krypton.Toolkit.KryptonRadioButton();
            this.rb60min = new ComponentFactory.Krypton.Toolkit.KryptonRadioButton();
            this.rbTech = new ComponentFactory.Krypton.Toolkit.KryptonRadioButton();
            this.panEd = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.rbPotr = new ComponentFactory.Krypton.Toolkit.KryptonRadioButton();
            this.rbPower = new ComponentFactory.Krypton.Toolkit.KryptonRadioButton();
            this.rbPokaz = new ComponentFactory.Krypton.Toolkit.KryptonRadioButton();
            this.panLim = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.cbLim = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.panUnits = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.rbKW = new ComponentFactory.Krypton.Toolkit.KryptonRadioButton();
            this.rbMW = new ComponentFactory.Krypton.Toolkit.KryptonRadioButton();
            this.panLoss = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.rbWithoutLoss = new ComponentFactory.Krypton.Toolkit.KryptonRadioButton();
            this.rbWithLoss = new ComponentFactory.Krypton.Toolkit.KryptonRadioButton();
            this.rbLoss = new ComponentFactory.Krypton.Toolkit.KryptonRadioButton();
            this.panPred = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.cbUsePred = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.cbShowPrognosisAnalysis = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.cbPrognosisAnalysisOnlyDiff = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.edPrognosisAnalysisPercent = new ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown();
            this.gridSutHeaders = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.gridSutHeaders2 = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.gridSutHeaders3 = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.gridSut = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.cntMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.timMaxRefresh = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.gridSutHeaders)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridSutHeaders2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridSutHeaders3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridSut)).BeginInit();
            this.SuspendLayout();
            // 
            // panSut: the panels of the options, laid out from the left by AdjustControlsEx
            // 
            this.panSut.AutoScroll = true;
            this.panSut.Controls.AddRange(new System.Windows.Forms.Control[] { this.panDate, this.panZoneSut, this.PDRPokaz, this.panTime, this.panEd, this.panLim, this.panUnits, this.panLoss, this.panPred });
            this.panSut.Dock = System.Windows.Forms.DockStyle.Top;
            this.panSut.Name = "panSut";
            this.panSut.Size = new System.Drawing.Size(1000, 108);
            // 
            // panDate
            // 
            this.panDate.Controls.AddRange(new System.Windows.Forms.Control[] { this.cbTypeSutDt, this.dtSutBeg, this.dtSutEnd, this.btDateSet, this.cbTime, this.stmTime, this.stmTime2 });
            this.panDate.Location = new System.Drawing.Point(3, 3);
            this.panDate.Name = "panDate";
            this.panDate.Size = new System.Drawing.Size(345, 84);
            this.cbTypeSutDt.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbTypeSutDt.Items.AddRange(new object[] {
            ARM.Properties.CommonResource.cbDay, ARM.Properties.CommonResource.cbMonth, ARM.Properties.CommonResource.cbPeriod,
            ARM.Properties.CommonResource.cbLastValue, ARM.Properties.CommonResource.cSetOfDate, ARM.Properties.CommonResource.cbSutShift});
            this.cbTypeSutDt.Location = new System.Drawing.Point(3, 3);
            this.cbTypeSutDt.Name = "cbTypeSutDt";
            this.cbTypeSutDt.Size = new System.Drawing.Size(110, 21);
            this.cbTypeSutDt.SelectedIndexChanged += new System.EventHandler(this.Option_Changed);
            this.dtSutBeg.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtSutBeg.Location = new System.Drawing.Point(118, 3);
            this.dtSutBeg.Name = "dtSutBeg";
            this.dtSutBeg.Size = new System.Drawing.Size(108, 21);
            this.dtSutBeg.ValueChanged += new System.EventHandler(this.Date_Changed);
            this.dtSutEnd.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtSutEnd.Location = new System.Drawing.Point(231, 3);
            this.dtSutEnd.Name = "dtSutEnd";
            this.dtSutEnd.Size = new System.Drawing.Size(108, 21);
            this.dtSutEnd.ValueChanged += new System.EventHandler(this.Date_Changed);
            this.btDateSet.Location = new System.Drawing.Point(118, 3);
            this.btDateSet.Name = "btDateSet";
            this.btDateSet.Size = new System.Drawing.Size(108, 22);
            this.btDateSet.Values.Text = ARM.Properties.CommonResource.btChooseDateSet;
            this.btDateSet.Visible = false;
            this.btDateSet.Click += new System.EventHandler(this.btDateSet_Click);
            this.cbTime.Location = new System.Drawing.Point(3, 30);
            this.cbTime.Name = "cbTime";
            this.cbTime.Size = new System.Drawing.Size(110, 20);
            this.cbTime.Values.Text = ARM.Properties.CommonResource.lblTime;
            this.cbTime.CheckedChanged += new System.EventHandler(this.Option_Changed);
            this.stmTime.Interval = System.TimeSpan.FromMinutes(30);
            this.stmTime.Location = new System.Drawing.Point(118, 30);
            this.stmTime.Name = "stmTime";
            this.stmTime.Size = new System.Drawing.Size(108, 22);
            this.stmTime.ValueChanged += new System.EventHandler(this.Option_Changed);
            this.stmTime2.Interval = System.TimeSpan.FromMinutes(30);
            this.stmTime2.Location = new System.Drawing.Point(231, 30);
            this.stmTime2.Name = "stmTime2";
            this.stmTime2.Size = new System.Drawing.Size(108, 22);
            this.stmTime2.ValueChanged += new System.EventHandler(this.Option_Changed);
            // 
            // panZoneSut
            // 
            this.panZoneSut.Controls.Add(this.cbZoneSut);
            this.panZoneSut.Location = new System.Drawing.Point(351, 3);
            this.panZoneSut.Name = "panZoneSut";
            this.panZoneSut.Size = new System.Drawing.Size(146, 84);
            this.cbZoneSut.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbZoneSut.Location = new System.Drawing.Point(3, 3);
            this.cbZoneSut.Name = "cbZoneSut";
            this.cbZoneSut.Size = new System.Drawing.Size(140, 21);
            this.cbZoneSut.SelectedIndexChanged += new System.EventHandler(this.Option_Changed);
            // 
            // PDRPokaz
            // 
            this.PDRPokaz.Controls.Add(this.clcDr);
            this.PDRPokaz.Location = new System.Drawing.Point(500, 3);
            this.PDRPokaz.Name = "PDRPokaz";
            this.PDRPokaz.Size = new System.Drawing.Size(140, 84);
            this.clcDr.Location = new System.Drawing.Point(3, 3);
            this.clcDr.Name = "clcDr";
            this.clcDr.Size = new System.Drawing.Size(132, 78);
            // 
            // panTime
            // 
            this.panTime.Controls.AddRange(new System.Windows.Forms.Control[] { this.rb30min, this.rb60min, this.rbTech });
            this.panTime.Location = new System.Drawing.Point(643, 3);
            this.panTime.Name = "panTime";
            this.panTime.Size = new System.Drawing.Size(100, 84);
            this.rb30min.Checked = true;
            this.rb30min.Location = new System.Drawing.Point(3, 3);
            this.rb30min.Name = "rb30min";
            this.rb30min.Size = new System.Drawing.Size(95, 20);
            this.rb30min.Values.Text = ARM.Properties.CommonResource.rb30min;
            this.rb30min.CheckedChanged += new System.EventHandler(this.Option_Changed);
            this.rb60min.Location = new System.Drawing.Point(3, 23);
            this.rb60min.Name = "rb60min";
            this.rb60min.Size = new System.Drawing.Size(95, 20);
            this.rb60min.Values.Text = ARM.Properties.CommonResource.rb60min;
            this.rb60min.CheckedChanged += new System.EventHandler(this.Option_Changed);
            this.rbTech.Location = new System.Drawing.Point(3, 43);
            this.rbTech.Name = "rbTech";
            this.rbTech.Size = new System.Drawing.Size(95, 20);
            this.rbTech.Values.Text = ARM.Properties.CommonResource.rbTech;
            this.rbTech.CheckedChanged += new System.EventHandler(this.Option_Changed);
            // 
            // panEd
            // 
            this.panEd.Controls.AddRange(new System.Windows.Forms.Control[] { this.rbPotr, this.rbPower, this.rbPokaz });
            this.panEd.Location = new System.Drawing.Point(746, 3);
            this.panEd.Name = "panEd";
            this.panEd.Size = new System.Drawing.Size(110, 84);
            this.rbPotr.Checked = true;
            this.rbPotr.Location = new System.Drawing.Point(3, 3);
            this.rbPotr.Name = "rbPotr";
            this.rbPotr.Size = new System.Drawing.Size(105, 20);
            this.rbPotr.Values.Text = ARM.Properties.CommonResource.tabConsumption;
            this.rbPotr.CheckedChanged += new System.EventHandler(this.Option_Changed);
            this.rbPower.Location = new System.Drawing.Point(3, 23);
            this.rbPower.Name = "rbPower";
            this.rbPower.Size = new System.Drawing.Size(105, 20);
            this.rbPower.Values.Text = ARM.Properties.CommonResource.cPower;
            this.rbPower.CheckedChanged += new System.EventHandler(this.Option_Changed);
            this.rbPokaz.Location = new System.Drawing.Point(3, 43);
            this.rbPokaz.Name = "rbPokaz";
            this.rbPokaz.Size = new System.Drawing.Size(105, 20);
            this.rbPokaz.Values.Text = ARM.Properties.CommonResource.lblMetrages;
            this.rbPokaz.CheckedChanged += new System.EventHandler(this.Option_Changed);
            // 
            // panLim
            // 
            this.panLim.Controls.Add(this.cbLim);
            this.panLim.Location = new System.Drawing.Point(859, 3);
            this.panLim.Name = "panLim";
            this.panLim.Size = new System.Drawing.Size(75, 84);
            this.panLim.Visible = false;
            this.cbLim.Location = new System.Drawing.Point(3, 3);
            this.cbLim.Name = "cbLim";
            this.cbLim.Size = new System.Drawing.Size(70, 20);
            this.cbLim.Values.Text = ARM.Properties.CommonResource.mnLimits;
            this.cbLim.CheckedChanged += new System.EventHandler(this.Option_Changed);
            // 
            // panUnits
            // 
            this.panUnits.Controls.AddRange(new System.Windows.Forms.Control[] { this.rbKW, this.rbMW });
            this.panUnits.Location = new System.Drawing.Point(937, 3);
            this.panUnits.Name = "panUnits";
            this.panUnits.Size = new System.Drawing.Size(55, 84);
            this.rbKW.Checked = true;
            this.rbKW.Location = new System.Drawing.Point(3, 3);
            this.rbKW.Name = "rbKW";
            this.rbKW.Size = new System.Drawing.Size(50, 20);
            this.rbKW.Values.Text = ARM.Properties.CommonResource.kVt;
            this.rbKW.CheckedChanged += new System.EventHandler(this.Option_Changed);
            this.rbMW.Location = new System.Drawing.Point(3, 23);
            this.rbMW.Name = "rbMW";
            this.rbMW.Size = new System.Drawing.Size(50, 20);
            this.rbMW.Values.Text = ARM.Properties.CommonResource.MVt;
            this.rbMW.CheckedChanged += new System.EventHandler(this.Option_Changed);
            // 
            // panLoss
            // 
            this.panLoss.Controls.AddRange(new System.Windows.Forms.Control[] { this.rbWithoutLoss, this.rbWithLoss, this.rbLoss });
            this.panLoss.Location = new System.Drawing.Point(995, 3);
            this.panLoss.Name = "panLoss";
            this.panLoss.Size = new System.Drawing.Size(120, 84);
            this.rbWithoutLoss.Checked = true;
            this.rbWithoutLoss.Location = new System.Drawing.Point(3, 3);
            this.rbWithoutLoss.Name = "rbWithoutLoss";
            this.rbWithoutLoss.Size = new System.Drawing.Size(115, 20);
            this.rbWithoutLoss.Values.Text = ARM.Properties.CommonResource.lblWithoutLoss;
            this.rbWithoutLoss.CheckedChanged += new System.EventHandler(this.Option_Changed);
            this.rbWithLoss.Location = new System.Drawing.Point(3, 23);
            this.rbWithLoss.Name = "rbWithLoss";
            this.rbWithLoss.Size = new System.Drawing.Size(115, 20);
            this.rbWithLoss.Values.Text = ARM.Properties.CommonResource.lblWithLoss;
            this.rbWithLoss.CheckedChanged += new System.EventHandler(this.Option_Changed);
            this.rbLoss.Location = new System.Drawing.Point(3, 43);
            this.rbLoss.Name = "rbLoss";
            this.rbLoss.Size = new System.Drawing.Size(115, 20);
            this.rbLoss.Values.Text = ARM.Properties.CommonResource.tsLoss;
            this.rbLoss.CheckedChanged += new System.EventHandler(this.Option_Changed);
            // 
            // panPred
            // 
            this.panPred.Controls.AddRange(new System.Windows.Forms.Control[] { this.cbUsePred, this.cbShowPrognosisAnalysis, this.cbPrognosisAnalysisOnlyDiff, this.edPrognosisAnalysisPercent });
            this.panPred.Location = new System.Drawing.Point(1118, 3);
            this.panPred.Name = "panPred";
            this.panPred.Size = new System.Drawing.Size(150, 84);
            this.cbUsePred.Location = new System.Drawing.Point(3, 3);
            this.cbUsePred.Name = "cbUsePred";
            this.cbUsePred.Size = new System.Drawing.Size(145, 20);
            this.cbUsePred.Values.Text = ARM.Properties.CommonResource.cForecast;
            this.cbUsePred.CheckedChanged += new System.EventHandler(this.Option_Changed);
            this.cbShowPrognosisAnalysis.Location = new System.Drawing.Point(3, 23);
            this.cbShowPrognosisAnalysis.Name = "cbShowPrognosisAnalysis";
            this.cbShowPrognosisAnalysis.Size = new System.Drawing.Size(145, 20);
            this.cbShowPrognosisAnalysis.Values.Text = ARM.Properties.CommonResource.cDiff;
            this.cbShowPrognosisAnalysis.CheckedChanged += new System.EventHandler(this.Option_Changed);
            this.cbPrognosisAnalysisOnlyDiff.Location = new System.Drawing.Point(3, 43);
            this.cbPrognosisAnalysisOnlyDiff.Name = "cbPrognosisAnalysisOnlyDiff";
            this.cbPrognosisAnalysisOnlyDiff.Size = new System.Drawing.Size(90, 20);
            this.cbPrognosisAnalysisOnlyDiff.Values.Text = "> %";
            this.cbPrognosisAnalysisOnlyDiff.CheckedChanged += new System.EventHandler(this.Option_Changed);
            this.edPrognosisAnalysisPercent.Location = new System.Drawing.Point(95, 43);
            this.edPrognosisAnalysisPercent.Name = "edPrognosisAnalysisPercent";
            this.edPrognosisAnalysisPercent.Size = new System.Drawing.Size(50, 20);
            this.edPrognosisAnalysisPercent.Value = new decimal(new int[] { 10, 0, 0, 0 });
            this.edPrognosisAnalysisPercent.ValueChanged += new System.EventHandler(this.Option_Changed);
            // 
            // gridSutHeaders: the points' paths and names with their channels
            // 
            this.gridSutHeaders.AllowUserToAddRows = false;
            this.gridSutHeaders.AllowUserToDeleteRows = false;
            this.gridSutHeaders.Dock = System.Windows.Forms.DockStyle.Top;
            this.gridSutHeaders.Name = "gridSutHeaders";
            this.gridSutHeaders.ReadOnly = true;
            this.gridSutHeaders.RowHeadersWidth = 15;
            this.gridSutHeaders.RowTemplate.Height = 22;
            this.gridSutHeaders.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.gridSutHeaders.Size = new System.Drawing.Size(1000, 67);
            this.gridSutHeaders.ColumnWidthChanged += new System.Windows.Forms.DataGridViewColumnEventHandler(this.gridSutHeaders_ColumnWidthChanged);
            // 
            // gridSutHeaders2: the days; gridSutHeaders3: the meters' serial numbers
            // 
            this.gridSutHeaders2.AllowUserToAddRows = false;
            this.gridSutHeaders2.ColumnHeadersVisible = false;
            this.gridSutHeaders2.Dock = System.Windows.Forms.DockStyle.Top;
            this.gridSutHeaders2.Name = "gridSutHeaders2";
            this.gridSutHeaders2.ReadOnly = true;
            this.gridSutHeaders2.RowHeadersWidth = 15;
            this.gridSutHeaders2.RowTemplate.Height = 22;
            this.gridSutHeaders2.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.gridSutHeaders2.Size = new System.Drawing.Size(1000, 22);
            this.gridSutHeaders2.Visible = false;
            this.gridSutHeaders3.AllowUserToAddRows = false;
            this.gridSutHeaders3.Dock = System.Windows.Forms.DockStyle.Top;
            this.gridSutHeaders3.Name = "gridSutHeaders3";
            this.gridSutHeaders3.ReadOnly = true;
            this.gridSutHeaders3.RowHeadersWidth = 15;
            this.gridSutHeaders3.RowTemplate.Height = 22;
            this.gridSutHeaders3.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.gridSutHeaders3.Size = new System.Drawing.Size(1000, 22);
            this.gridSutHeaders3.Visible = false;
            // 
            // gridSut: the values by interval
            // 
            this.gridSut.AllowUserToAddRows = false;
            this.gridSut.AllowUserToDeleteRows = false;
            this.gridSut.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridSut.Name = "gridSut";
            this.gridSut.ReadOnly = true;
            this.gridSut.RowHeadersWidth = 15;
            this.gridSut.Scroll += new System.Windows.Forms.ScrollEventHandler(this.gridSut_Scroll);
            this.gridSut.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.gridSut_CellFormatting);
            // 
            // cntMenu: how many levels of the paths the headers show
            // 
            this.cntMenu.Items.Add(ARM.Properties.CommonResource.cObjPath).Tag = 0;
            this.cntMenu.Items.Add("1").Tag = 1;
            this.cntMenu.Items.Add("2").Tag = 2;
            this.cntMenu.Items.Add("3").Tag = 3;
            this.cntMenu.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.cntMenu_ItemClicked);
            // 
            // timMaxRefresh
            // 
            this.timMaxRefresh.Interval = 200;
            this.timMaxRefresh.Tick += new System.EventHandler(this.timMaxRefresh_Tick);
            // 
            // fViewGr
            // 
            this.ClientSize = new System.Drawing.Size(1000, 600);
            this.Controls.Add(this.gridSut);
            this.Controls.Add(this.gridSutHeaders3);
            this.Controls.Add(this.gridSutHeaders2);
            this.Controls.Add(this.gridSutHeaders);
            this.Controls.Add(this.panSut);
            this.Name = "fViewGr";
            this.Text = ARM.Properties.CommonResource.tab30Gr;
            this.Load += new System.EventHandler(this.fViewGr_Load);
            ((System.ComponentModel.ISupportInitialize)(this.gridSutHeaders)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridSutHeaders2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridSutHeaders3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridSut)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
