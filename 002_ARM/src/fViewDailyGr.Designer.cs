namespace ARM
{
    partial class fViewDailyGr
    {
        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.panSut = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.panDate = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.kryptonLabel14 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.cbTypeSutDt = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.labdtSut1 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.dtSutBeg = new ComponentFactory.Krypton.Toolkit.KryptonDateTimePicker();
            this.btDelMonthB_GR = new PelleLia.DateChangeButton();
            this.btDelDayB_GR = new PelleLia.DateChangeButton();
            this.btAddDayB_GR = new PelleLia.DateChangeButton();
            this.btAddMonthB_GR = new PelleLia.DateChangeButton();
            this.labdtSut2 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.dtSutEnd = new ComponentFactory.Krypton.Toolkit.KryptonDateTimePicker();
            this.btDelMonthE_GR = new PelleLia.DateChangeButton();
            this.btDelDayE_GR = new PelleLia.DateChangeButton();
            this.btAddDayE_GR = new PelleLia.DateChangeButton();
            this.btAddMonthE_GR = new PelleLia.DateChangeButton();
            this.btDateSet = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.stmTime = new ARM.SelectTime();
            this.lblTime = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.panZoneSut = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.label1 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.cbZoneSut = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.PDRPokaz = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.lblDr = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.clcDr = new ARM.ChannelListControl();
            this.panTime = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.rb30min = new ComponentFactory.Krypton.Toolkit.KryptonRadioButton();
            this.rb60min = new ComponentFactory.Krypton.Toolkit.KryptonRadioButton();
            this.rbTech = new ComponentFactory.Krypton.Toolkit.KryptonRadioButton();
            this.panEd = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.rbPotr = new ComponentFactory.Krypton.Toolkit.KryptonRadioButton();
            this.rbM = new ComponentFactory.Krypton.Toolkit.KryptonRadioButton();
            this.rbBeginInt = new ComponentFactory.Krypton.Toolkit.KryptonRadioButton();
            this.rbPercent = new ComponentFactory.Krypton.Toolkit.KryptonRadioButton();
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
            this.cbAllDS = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.panLegend = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.btLegend = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.TCSut = new System.Windows.Forms.TabControl();
            this.tabSutTxt = new System.Windows.Forms.TabPage();
            this.gridSut = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.gridSutHeaders2 = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.gridSutHeaders = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.tabSutGr = new System.Windows.Forms.TabPage();
            this.zedGrSut = new ZedGraph.ZedGraphControl();
            this.toolGr = new System.Windows.Forms.ToolStrip();
            this.btGr1 = new System.Windows.Forms.ToolStripButton();
            this.btGr2 = new System.Windows.Forms.ToolStripButton();
            this.btGr3 = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btLineIncreaseSut = new System.Windows.Forms.ToolStripButton();
            this.btLineDecreaseSut = new System.Windows.Forms.ToolStripButton();
            this.btGraphLineType = new System.Windows.Forms.ToolStripSplitButton();
            this.mnGraphLineStandart = new System.Windows.Forms.ToolStripMenuItem();
            this.mnGraphLineSmoothing = new System.Windows.Forms.ToolStripMenuItem();
            this.mnGraphLineHisto = new System.Windows.Forms.ToolStripMenuItem();
            this.btnNodes = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.cbbGraphWidth = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbLegend = new System.Windows.Forms.ToolStripButton();
            this.btnSum = new System.Windows.Forms.ToolStripButton();
            this.btFromZero = new System.Windows.Forms.ToolStripButton();
            this.timMaxRefresh = new System.Windows.Forms.Timer(this.components);
            this.panSut.SuspendLayout();
            this.panDate.SuspendLayout();
            this.panZoneSut.SuspendLayout();
            this.PDRPokaz.SuspendLayout();
            this.panTime.SuspendLayout();
            this.panEd.SuspendLayout();
            this.panLim.SuspendLayout();
            this.panUnits.SuspendLayout();
            this.panLoss.SuspendLayout();
            this.panPred.SuspendLayout();
            this.panLegend.SuspendLayout();
            this.TCSut.SuspendLayout();
            this.tabSutTxt.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridSut)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridSutHeaders2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridSutHeaders)).BeginInit();
            this.tabSutGr.SuspendLayout();
            this.toolGr.SuspendLayout();
            this.SuspendLayout();
            // 
            // panSut
            // 
            this.panSut.AutoScroll = true;
            this.panSut.Controls.Add(this.panDate);
            this.panSut.Controls.Add(this.panZoneSut);
            this.panSut.Controls.Add(this.PDRPokaz);
            this.panSut.Controls.Add(this.panTime);
            this.panSut.Controls.Add(this.panEd);
            this.panSut.Controls.Add(this.panLim);
            this.panSut.Controls.Add(this.panUnits);
            this.panSut.Controls.Add(this.panLoss);
            this.panSut.Controls.Add(this.panPred);
            this.panSut.Controls.Add(this.panLegend);
            this.panSut.Dock = System.Windows.Forms.DockStyle.Top;
            this.panSut.Location = new System.Drawing.Point(0, 0);
            this.panSut.Name = "panSut";
            this.panSut.Size = new System.Drawing.Size(1000, 112);
            this.panSut.TabIndex = 0;
            // 
            // panDate
            // 
            this.panDate.Controls.Add(this.kryptonLabel14);
            this.panDate.Controls.Add(this.cbTypeSutDt);
            this.panDate.Controls.Add(this.labdtSut1);
            this.panDate.Controls.Add(this.dtSutBeg);
            this.panDate.Controls.Add(this.btDelMonthB_GR);
            this.panDate.Controls.Add(this.btDelDayB_GR);
            this.panDate.Controls.Add(this.btAddDayB_GR);
            this.panDate.Controls.Add(this.btAddMonthB_GR);
            this.panDate.Controls.Add(this.labdtSut2);
            this.panDate.Controls.Add(this.dtSutEnd);
            this.panDate.Controls.Add(this.btDelMonthE_GR);
            this.panDate.Controls.Add(this.btDelDayE_GR);
            this.panDate.Controls.Add(this.btAddDayE_GR);
            this.panDate.Controls.Add(this.btAddMonthE_GR);
            this.panDate.Controls.Add(this.btDateSet);
            this.panDate.Controls.Add(this.stmTime);
            this.panDate.Controls.Add(this.lblTime);
            this.panDate.Location = new System.Drawing.Point(3, 3);
            this.panDate.Name = "panDate";
            this.panDate.Size = new System.Drawing.Size(360, 82);
            this.panDate.TabIndex = 0;
            // 
            // kryptonLabel14
            // 
            this.kryptonLabel14.Location = new System.Drawing.Point(3, 2);
            this.kryptonLabel14.Name = "kryptonLabel14";
            this.kryptonLabel14.Size = new System.Drawing.Size(120, 18);
            this.kryptonLabel14.Values.Text = "Date type";
            // 
            // cbTypeSutDt
            // 
            this.cbTypeSutDt.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbTypeSutDt.Items.AddRange(new object[] { "Day", "Month", "Period", "Last value", "Set of dates", "Day with shift" });
            this.cbTypeSutDt.Location = new System.Drawing.Point(3, 21);
            this.cbTypeSutDt.Name = "cbTypeSutDt";
            this.cbTypeSutDt.Size = new System.Drawing.Size(118, 21);
            this.cbTypeSutDt.TabIndex = 0;
            this.cbTypeSutDt.SelectedIndexChanged += new System.EventHandler(this.cbTypeSutDt_SelectedIndexChanged);
            // 
            // labdtSut1
            // 
            this.labdtSut1.Location = new System.Drawing.Point(127, 2);
            this.labdtSut1.Name = "labdtSut1";
            this.labdtSut1.Size = new System.Drawing.Size(110, 18);
            this.labdtSut1.Values.Text = "From";
            // 
            // dtSutBeg
            // 
            this.dtSutBeg.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtSutBeg.Location = new System.Drawing.Point(127, 21);
            this.dtSutBeg.Name = "dtSutBeg";
            this.dtSutBeg.Size = new System.Drawing.Size(108, 21);
            this.dtSutBeg.TabIndex = 1;
            this.dtSutBeg.ValueChanged += new System.EventHandler(this.dtSut1_ValueChanged);
            // 
            // btDelMonthB_GR .. btAddMonthB_GR: move the start date by a month or a day
            // 
            this.btDelMonthB_GR.DateControl = this.dtSutBeg;
            this.btDelMonthB_GR.DateOperation = PelleLia.DateOper.DelMonths;
            this.btDelMonthB_GR.Name = "btDelMonthB_GR";
            this.btDelMonthB_GR.Size = new System.Drawing.Size(27, 22);
            this.btDelMonthB_GR.Values.Text = "<<";
            this.btDelMonthB_GR.Click += new System.EventHandler(this.btDt2Ch_Click);
            this.btDelDayB_GR.DateControl = this.dtSutBeg;
            this.btDelDayB_GR.DateOperation = PelleLia.DateOper.DelDay;
            this.btDelDayB_GR.Name = "btDelDayB_GR";
            this.btDelDayB_GR.Size = new System.Drawing.Size(27, 22);
            this.btDelDayB_GR.Values.Text = "<";
            this.btDelDayB_GR.Click += new System.EventHandler(this.btDt2Ch_Click);
            this.btAddDayB_GR.DateControl = this.dtSutBeg;
            this.btAddDayB_GR.DateOperation = PelleLia.DateOper.AddDay;
            this.btAddDayB_GR.Name = "btAddDayB_GR";
            this.btAddDayB_GR.Size = new System.Drawing.Size(27, 22);
            this.btAddDayB_GR.Values.Text = ">";
            this.btAddDayB_GR.Click += new System.EventHandler(this.btDt2Ch_Click);
            this.btAddMonthB_GR.DateControl = this.dtSutBeg;
            this.btAddMonthB_GR.DateOperation = PelleLia.DateOper.AddMonth;
            this.btAddMonthB_GR.Name = "btAddMonthB_GR";
            this.btAddMonthB_GR.Size = new System.Drawing.Size(27, 22);
            this.btAddMonthB_GR.Values.Text = ">>";
            this.btAddMonthB_GR.Click += new System.EventHandler(this.btDt2Ch_Click);
            // 
            // labdtSut2
            // 
            this.labdtSut2.Location = new System.Drawing.Point(241, 2);
            this.labdtSut2.Name = "labdtSut2";
            this.labdtSut2.Size = new System.Drawing.Size(110, 18);
            this.labdtSut2.Values.Text = "To";
            // 
            // dtSutEnd
            // 
            this.dtSutEnd.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtSutEnd.Location = new System.Drawing.Point(241, 21);
            this.dtSutEnd.Name = "dtSutEnd";
            this.dtSutEnd.Size = new System.Drawing.Size(108, 21);
            this.dtSutEnd.TabIndex = 2;
            this.dtSutEnd.ValueChanged += new System.EventHandler(this.dtSut1_ValueChanged);
            // 
            // btDelMonthE_GR .. btAddMonthE_GR: move the end date by a month or a day
            // 
            this.btDelMonthE_GR.DateControl = this.dtSutEnd;
            this.btDelMonthE_GR.DateOperation = PelleLia.DateOper.DelMonths;
            this.btDelMonthE_GR.Name = "btDelMonthE_GR";
            this.btDelMonthE_GR.Size = new System.Drawing.Size(27, 22);
            this.btDelMonthE_GR.Values.Text = "<<";
            this.btDelMonthE_GR.Click += new System.EventHandler(this.btDt2Ch_Click);
            this.btDelDayE_GR.DateControl = this.dtSutEnd;
            this.btDelDayE_GR.DateOperation = PelleLia.DateOper.DelDay;
            this.btDelDayE_GR.Name = "btDelDayE_GR";
            this.btDelDayE_GR.Size = new System.Drawing.Size(27, 22);
            this.btDelDayE_GR.Values.Text = "<";
            this.btDelDayE_GR.Click += new System.EventHandler(this.btDt2Ch_Click);
            this.btAddDayE_GR.DateControl = this.dtSutEnd;
            this.btAddDayE_GR.DateOperation = PelleLia.DateOper.AddDay;
            this.btAddDayE_GR.Name = "btAddDayE_GR";
            this.btAddDayE_GR.Size = new System.Drawing.Size(27, 22);
            this.btAddDayE_GR.Values.Text = ">";
            this.btAddDayE_GR.Click += new System.EventHandler(this.btDt2Ch_Click);
            this.btAddMonthE_GR.DateControl = this.dtSutEnd;
            this.btAddMonthE_GR.DateOperation = PelleLia.DateOper.AddMonth;
            this.btAddMonthE_GR.Name = "btAddMonthE_GR";
            this.btAddMonthE_GR.Size = new System.Drawing.Size(27, 22);
            this.btAddMonthE_GR.Values.Text = ">>";
            this.btAddMonthE_GR.Click += new System.EventHandler(this.btDt2Ch_Click);
            // 
            // btDateSet
            // 
            this.btDateSet.Location = new System.Drawing.Point(127, 21);
            this.btDateSet.Name = "btDateSet";
            this.btDateSet.Size = new System.Drawing.Size(108, 22);
            this.btDateSet.Values.Text = "Dates...";
            this.btDateSet.Visible = false;
            this.btDateSet.Click += new System.EventHandler(this.btDateSet_Click);
            // 
            // stmTime
            // 
            this.stmTime.Name = "stmTime";
            this.stmTime.Size = new System.Drawing.Size(108, 22);
            this.stmTime.Interval = System.TimeSpan.FromMinutes(30);
            this.stmTime.Visible = false;
            this.stmTime.ValueChanged += new System.EventHandler(this.dtSut1_ValueChanged);
            this.stmTime.VisibleChanged += (s, e) => this.lblTime.Visible = this.stmTime.Visible;
            // 
            // lblTime
            // 
            this.lblTime.Name = "lblTime";
            this.lblTime.Size = new System.Drawing.Size(60, 18);
            this.lblTime.Values.Text = "Shift";
            this.lblTime.Visible = false;
            // 
            // panZoneSut
            // 
            this.panZoneSut.Controls.Add(this.label1);
            this.panZoneSut.Controls.Add(this.cbZoneSut);
            this.panZoneSut.Location = new System.Drawing.Point(366, 3);
            this.panZoneSut.Name = "panZoneSut";
            this.panZoneSut.Size = new System.Drawing.Size(150, 84);
            this.panZoneSut.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(3, 2);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(140, 18);
            this.label1.Values.Text = "Zones";
            // 
            // cbZoneSut
            // 
            this.cbZoneSut.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbZoneSut.Location = new System.Drawing.Point(3, 21);
            this.cbZoneSut.Name = "cbZoneSut";
            this.cbZoneSut.Size = new System.Drawing.Size(140, 21);
            this.cbZoneSut.TabIndex = 0;
            this.cbZoneSut.SelectedIndexChanged += new System.EventHandler(this.cbZoneSut_SelectedIndexChanged);
            // 
            // PDRPokaz
            // 
            this.PDRPokaz.Controls.Add(this.lblDr);
            this.PDRPokaz.Controls.Add(this.clcDr);
            this.PDRPokaz.Location = new System.Drawing.Point(519, 3);
            this.PDRPokaz.Name = "PDRPokaz";
            this.PDRPokaz.Size = new System.Drawing.Size(140, 84);
            this.PDRPokaz.TabIndex = 2;
            // 
            // lblDr
            // 
            this.lblDr.Location = new System.Drawing.Point(3, 2);
            this.lblDr.Name = "lblDr";
            this.lblDr.Size = new System.Drawing.Size(130, 18);
            this.lblDr.Values.Text = "Channels";
            // 
            // clcDr
            // 
            this.clcDr.Location = new System.Drawing.Point(3, 21);
            this.clcDr.Name = "clcDr";
            this.clcDr.Size = new System.Drawing.Size(132, 60);
            this.clcDr.TabIndex = 0;
            // 
            // panTime
            // 
            this.panTime.Controls.Add(this.rb30min);
            this.panTime.Controls.Add(this.rb60min);
            this.panTime.Controls.Add(this.rbTech);
            this.panTime.Location = new System.Drawing.Point(662, 3);
            this.panTime.Name = "panTime";
            this.panTime.Size = new System.Drawing.Size(100, 84);
            this.panTime.TabIndex = 3;
            // 
            // rb30min
            // 
            this.rb30min.Checked = true;
            this.rb30min.Location = new System.Drawing.Point(3, 3);
            this.rb30min.Name = "rb30min";
            this.rb30min.Size = new System.Drawing.Size(95, 20);
            this.rb30min.Values.Text = "30 min";
            this.rb30min.CheckedChanged += new System.EventHandler(this.clcDr_SelectChanged);
            // 
            // rb60min
            // 
            this.rb60min.Location = new System.Drawing.Point(3, 23);
            this.rb60min.Name = "rb60min";
            this.rb60min.Size = new System.Drawing.Size(95, 20);
            this.rb60min.Values.Text = "60 min";
            this.rb60min.CheckedChanged += new System.EventHandler(this.clcDr_SelectChanged);
            // 
            // rbTech
            // 
            this.rbTech.Location = new System.Drawing.Point(3, 43);
            this.rbTech.Name = "rbTech";
            this.rbTech.Size = new System.Drawing.Size(95, 20);
            this.rbTech.Values.Text = "Technical";
            this.rbTech.CheckedChanged += new System.EventHandler(this.rb30min_CheckedChanged);
            // 
            // panEd
            // 
            this.panEd.Controls.Add(this.rbPotr);
            this.panEd.Controls.Add(this.rbM);
            this.panEd.Controls.Add(this.rbBeginInt);
            this.panEd.Controls.Add(this.rbPercent);
            this.panEd.Location = new System.Drawing.Point(765, 3);
            this.panEd.Name = "panEd";
            this.panEd.Size = new System.Drawing.Size(110, 84);
            this.panEd.TabIndex = 4;
            // 
            // rbPotr
            // 
            this.rbPotr.Checked = true;
            this.rbPotr.Location = new System.Drawing.Point(5, 3);
            this.rbPotr.Name = "rbPotr";
            this.rbPotr.Size = new System.Drawing.Size(100, 20);
            this.rbPotr.Values.Text = "Consumption";
            this.rbPotr.CheckedChanged += new System.EventHandler(this.clcDr_SelectChanged);
            // 
            // rbM
            // 
            this.rbM.Location = new System.Drawing.Point(5, 23);
            this.rbM.Name = "rbM";
            this.rbM.Size = new System.Drawing.Size(100, 20);
            this.rbM.Values.Text = "Power";
            this.rbM.CheckedChanged += new System.EventHandler(this.clcDr_SelectChanged);
            // 
            // rbBeginInt
            // 
            this.rbBeginInt.Location = new System.Drawing.Point(5, 43);
            this.rbBeginInt.Name = "rbBeginInt";
            this.rbBeginInt.Size = new System.Drawing.Size(100, 20);
            this.rbBeginInt.Values.Text = "Readings";
            this.rbBeginInt.CheckedChanged += new System.EventHandler(this.rb30min_CheckedChanged);
            // 
            // rbPercent
            // 
            this.rbPercent.Location = new System.Drawing.Point(5, 63);
            this.rbPercent.Name = "rbPercent";
            this.rbPercent.Size = new System.Drawing.Size(100, 20);
            this.rbPercent.Values.Text = "%";
            this.rbPercent.Visible = false;
            this.rbPercent.CheckedChanged += new System.EventHandler(this.clcDr_SelectChanged);
            // 
            // panLim
            // 
            this.panLim.Controls.Add(this.cbLim);
            this.panLim.Location = new System.Drawing.Point(878, 3);
            this.panLim.Name = "panLim";
            this.panLim.Size = new System.Drawing.Size(65, 84);
            this.panLim.TabIndex = 5;
            this.panLim.Visible = false;
            // 
            // cbLim
            // 
            this.cbLim.Location = new System.Drawing.Point(3, 3);
            this.cbLim.Name = "cbLim";
            this.cbLim.Size = new System.Drawing.Size(60, 20);
            this.cbLim.Values.Text = "Limits";
            this.cbLim.CheckedChanged += new System.EventHandler(this.clcDr_SelectChanged);
            // 
            // panUnits
            // 
            this.panUnits.Controls.Add(this.rbKW);
            this.panUnits.Controls.Add(this.rbMW);
            this.panUnits.Location = new System.Drawing.Point(946, 3);
            this.panUnits.Name = "panUnits";
            this.panUnits.Size = new System.Drawing.Size(55, 84);
            this.panUnits.TabIndex = 6;
            // 
            // rbKW
            // 
            this.rbKW.Checked = true;
            this.rbKW.Location = new System.Drawing.Point(3, 3);
            this.rbKW.Name = "rbKW";
            this.rbKW.Size = new System.Drawing.Size(50, 20);
            this.rbKW.Values.Text = "kW";
            this.rbKW.CheckedChanged += new System.EventHandler(this.rbM_CheckedChanged);
            this.rbKW.CheckedChanged += new System.EventHandler(this.clcDr_SelectChanged);
            // 
            // rbMW
            // 
            this.rbMW.Location = new System.Drawing.Point(3, 23);
            this.rbMW.Name = "rbMW";
            this.rbMW.Size = new System.Drawing.Size(50, 20);
            this.rbMW.Values.Text = "MW";
            this.rbMW.CheckedChanged += new System.EventHandler(this.rbM_CheckedChanged);
            this.rbMW.CheckedChanged += new System.EventHandler(this.clcDr_SelectChanged);
            // 
            // panLoss
            // 
            this.panLoss.Controls.Add(this.rbWithoutLoss);
            this.panLoss.Controls.Add(this.rbWithLoss);
            this.panLoss.Controls.Add(this.rbLoss);
            this.panLoss.Location = new System.Drawing.Point(1004, 3);
            this.panLoss.Name = "panLoss";
            this.panLoss.Size = new System.Drawing.Size(120, 84);
            this.panLoss.TabIndex = 7;
            // 
            // rbWithoutLoss
            // 
            this.rbWithoutLoss.Checked = true;
            this.rbWithoutLoss.Location = new System.Drawing.Point(3, 3);
            this.rbWithoutLoss.Name = "rbWithoutLoss";
            this.rbWithoutLoss.Size = new System.Drawing.Size(115, 20);
            this.rbWithoutLoss.Values.Text = "Without loss";
            this.rbWithoutLoss.CheckedChanged += new System.EventHandler(this.clcDr_SelectChanged);
            // 
            // rbWithLoss
            // 
            this.rbWithLoss.Location = new System.Drawing.Point(3, 23);
            this.rbWithLoss.Name = "rbWithLoss";
            this.rbWithLoss.Size = new System.Drawing.Size(115, 20);
            this.rbWithLoss.Values.Text = "With loss";
            this.rbWithLoss.CheckedChanged += new System.EventHandler(this.clcDr_SelectChanged);
            // 
            // rbLoss
            // 
            this.rbLoss.Location = new System.Drawing.Point(3, 43);
            this.rbLoss.Name = "rbLoss";
            this.rbLoss.Size = new System.Drawing.Size(115, 20);
            this.rbLoss.Values.Text = "Loss";
            this.rbLoss.CheckedChanged += new System.EventHandler(this.clcDr_SelectChanged);
            // 
            // panPred
            // 
            this.panPred.Controls.Add(this.cbUsePred);
            this.panPred.Controls.Add(this.cbAllDS);
            this.panPred.Location = new System.Drawing.Point(1127, 3);
            this.panPred.Name = "panPred";
            this.panPred.Size = new System.Drawing.Size(120, 84);
            this.panPred.TabIndex = 8;
            // 
            // cbUsePred
            // 
            this.cbUsePred.Location = new System.Drawing.Point(3, 3);
            this.cbUsePred.Name = "cbUsePred";
            this.cbUsePred.Size = new System.Drawing.Size(115, 20);
            this.cbUsePred.Values.Text = "Forecast";
            this.cbUsePred.CheckedChanged += new System.EventHandler(this.rb30min_CheckedChanged);
            // 
            // cbAllDS
            // 
            this.cbAllDS.Location = new System.Drawing.Point(3, 23);
            this.cbAllDS.Name = "cbAllDS";
            this.cbAllDS.Size = new System.Drawing.Size(115, 20);
            this.cbAllDS.Values.Text = "All sources";
            this.cbAllDS.CheckedChanged += new System.EventHandler(this.clcDr_SelectChanged);
            // 
            // panLegend
            // 
            this.panLegend.Controls.Add(this.btLegend);
            this.panLegend.Location = new System.Drawing.Point(1250, 3);
            this.panLegend.Name = "panLegend";
            this.panLegend.Size = new System.Drawing.Size(34, 84);
            this.panLegend.TabIndex = 9;
            // 
            // btLegend
            // 
            this.btLegend.Location = new System.Drawing.Point(3, 3);
            this.btLegend.Name = "btLegend";
            this.btLegend.Size = new System.Drawing.Size(28, 26);
            this.btLegend.Values.Image = global::ARM.Properties.Resources.colorLegend;
            this.btLegend.Values.Text = "?";
            this.btLegend.Click += new System.EventHandler(this.btLegend_Click);
            // 
            // TCSut
            // 
            this.TCSut.Controls.Add(this.tabSutTxt);
            this.TCSut.Controls.Add(this.tabSutGr);
            this.TCSut.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TCSut.Location = new System.Drawing.Point(0, 112);
            this.TCSut.Name = "TCSut";
            this.TCSut.SelectedIndex = 0;
            this.TCSut.Size = new System.Drawing.Size(1000, 488);
            this.TCSut.TabIndex = 1;
            this.TCSut.SelectedIndexChanged += new System.EventHandler(this.TCSut_SelectedIndexChanged);
            // 
            // tabSutTxt
            // 
            this.tabSutTxt.Controls.Add(this.gridSut);
            this.tabSutTxt.Controls.Add(this.gridSutHeaders2);
            this.tabSutTxt.Controls.Add(this.gridSutHeaders);
            this.tabSutTxt.Name = "tabSutTxt";
            this.tabSutTxt.Text = "Table";
            // 
            // gridSut
            // 
            this.gridSut.AllowUserToAddRows = false;
            this.gridSut.AllowUserToDeleteRows = false;
            this.gridSut.ColumnHeadersHeight = 23;
            this.gridSut.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridSut.Name = "gridSut";
            this.gridSut.ReadOnly = true;
            this.gridSut.RowHeadersWidth = 15;
            this.gridSut.TabIndex = 0;
            this.gridSut.Scroll += new System.Windows.Forms.ScrollEventHandler(this.gridSut_Scroll);
            this.gridSut.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.gridSut_CellFormatting);
            // 
            // gridSutHeaders2
            // 
            this.gridSutHeaders2.AllowUserToAddRows = false;
            this.gridSutHeaders2.AllowUserToDeleteRows = false;
            this.gridSutHeaders2.ColumnHeadersVisible = false;
            this.gridSutHeaders2.Dock = System.Windows.Forms.DockStyle.Top;
            this.gridSutHeaders2.Name = "gridSutHeaders2";
            this.gridSutHeaders2.ReadOnly = true;
            this.gridSutHeaders2.RowHeadersWidth = 15;
            this.gridSutHeaders2.RowTemplate.Height = 22;
            this.gridSutHeaders2.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.gridSutHeaders2.Size = new System.Drawing.Size(992, 22);
            this.gridSutHeaders2.TabIndex = 1;
            this.gridSutHeaders2.Visible = false;
            this.gridSutHeaders2.ColumnWidthChanged += new System.Windows.Forms.DataGridViewColumnEventHandler(this.gridSutHeaders2_ColumnWidthChanged);
            this.gridSutHeaders2.Enter += new System.EventHandler(this.gridSutHeaders2_Enter);
            this.gridSutHeaders2.ColumnHeadersHeightChanged += new System.EventHandler(this.gridSutHeaders2_ColumnHeadersHeightChanged);
            this.gridSutHeaders2.RowHeadersWidthChanged += new System.EventHandler(this.gridSutHeaders2_RowHeadersWidthChanged);
            // 
            // gridSutHeaders
            // 
            this.gridSutHeaders.AllowUserToAddRows = false;
            this.gridSutHeaders.AllowUserToDeleteRows = false;
            this.gridSutHeaders.ColumnHeadersHeight = 23;
            this.gridSutHeaders.Dock = System.Windows.Forms.DockStyle.Top;
            this.gridSutHeaders.Name = "gridSutHeaders";
            this.gridSutHeaders.ReadOnly = true;
            this.gridSutHeaders.RowHeadersWidth = 15;
            this.gridSutHeaders.RowTemplate.Height = 22;
            this.gridSutHeaders.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.gridSutHeaders.Size = new System.Drawing.Size(992, 67);
            this.gridSutHeaders.TabIndex = 2;
            this.gridSutHeaders.ColumnWidthChanged += new System.Windows.Forms.DataGridViewColumnEventHandler(this.gridSutHeaders_ColumnWidthChanged);
            this.gridSutHeaders.Enter += new System.EventHandler(this.gridSutHeaders_Enter);
            this.gridSutHeaders.ColumnHeadersHeightChanged += new System.EventHandler(this.gridSutHeaders_ColumnHeadersHeightChanged);
            this.gridSutHeaders.RowHeadersWidthChanged += new System.EventHandler(this.gridSutHeaders_RowHeadersWidthChanged);
            // 
            // tabSutGr
            // 
            this.tabSutGr.Controls.Add(this.zedGrSut);
            this.tabSutGr.Controls.Add(this.toolGr);
            this.tabSutGr.Name = "tabSutGr";
            this.tabSutGr.Text = "Chart";
            this.tabSutGr.Resize += new System.EventHandler(this.tabSutGr_Resize);
            // 
            // zedGrSut
            // 
            this.zedGrSut.IsShowPointValues = true;
            this.zedGrSut.Name = "zedGrSut";
            this.zedGrSut.ScrollGrace = 0D;
            this.zedGrSut.ScrollMaxX = 0D;
            this.zedGrSut.ScrollMaxY = 0D;
            this.zedGrSut.ScrollMaxY2 = 0D;
            this.zedGrSut.ScrollMinX = 0D;
            this.zedGrSut.ScrollMinY = 0D;
            this.zedGrSut.ScrollMinY2 = 0D;
            this.zedGrSut.TabIndex = 0;
            // 
            // toolGr
            // 
            this.toolGr.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.toolGr.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btGr1, this.btGr2, this.btGr3, this.toolStripSeparator2, this.btLineIncreaseSut, this.btLineDecreaseSut,
            this.btGraphLineType, this.btnNodes, this.toolStripSeparator3, this.cbbGraphWidth, this.toolStripSeparator1,
            this.tsbLegend, this.btnSum, this.btFromZero});
            this.toolGr.Name = "toolGr";
            this.toolGr.TabIndex = 1;
            // 
            // btGr1 .. btGr3: lines, bars, pie
            // 
            this.btGr1.Checked = true;
            this.btGr1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btGr1.Name = "btGr1";
            this.btGr1.Text = "/\\/";
            this.btGr1.Click += new System.EventHandler(this.btGr1_Click);
            this.btGr2.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btGr2.Name = "btGr2";
            this.btGr2.Text = "|||";
            this.btGr2.Click += new System.EventHandler(this.btGr2_Click);
            this.btGr3.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btGr3.Name = "btGr3";
            this.btGr3.Text = "( )";
            this.btGr3.Click += new System.EventHandler(this.btGr3_Click);
            // 
            // btLineIncreaseSut, btLineDecreaseSut: the width of the lines (kept in the Tag)
            // 
            this.btLineIncreaseSut.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btLineIncreaseSut.Name = "btLineIncreaseSut";
            this.btLineIncreaseSut.Tag = "1";
            this.btLineIncreaseSut.Text = "+";
            this.btLineIncreaseSut.Click += new System.EventHandler(this.btLineIncreaseSut_Click);
            this.btLineDecreaseSut.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btLineDecreaseSut.Name = "btLineDecreaseSut";
            this.btLineDecreaseSut.Text = "-";
            this.btLineDecreaseSut.Click += new System.EventHandler(this.btLineDecreaseSut_Click);
            // 
            // btGraphLineType
            // 
            this.btGraphLineType.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btGraphLineType.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnGraphLineStandart, this.mnGraphLineSmoothing, this.mnGraphLineHisto});
            this.btGraphLineType.Name = "btGraphLineType";
            this.btGraphLineType.Text = "~";
            this.btGraphLineType.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.btGraphLineType_DropDownItemClicked);
            this.mnGraphLineStandart.Checked = true;
            this.mnGraphLineStandart.Name = "mnGraphLineStandart";
            this.mnGraphLineStandart.Text = "Plain";
            this.mnGraphLineSmoothing.Name = "mnGraphLineSmoothing";
            this.mnGraphLineSmoothing.Text = "Smoothing";
            this.mnGraphLineHisto.Name = "mnGraphLineHisto";
            this.mnGraphLineHisto.Text = "Histogram";
            // 
            // btnNodes
            // 
            this.btnNodes.CheckOnClick = true;
            this.btnNodes.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btnNodes.Name = "btnNodes";
            this.btnNodes.Text = "o";
            this.btnNodes.Click += new System.EventHandler(this.btCharsTriggerSut_Click);
            // 
            // cbbGraphWidth
            // 
            this.cbbGraphWidth.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbbGraphWidth.Items.AddRange(new object[] { "All period", "Day", "12 h", "11 h", "10 h", "9 h", "8 h", "7 h", "6 h", "5 h", "4 h", "3 h", "2 h", "1 h" });
            this.cbbGraphWidth.Name = "cbbGraphWidth";
            this.cbbGraphWidth.Size = new System.Drawing.Size(100, 25);
            this.cbbGraphWidth.SelectedIndexChanged += new System.EventHandler(this.cbbGraphWidth_SelectedIndexChanged);
            // 
            // tsbLegend, btnSum, btFromZero
            // 
            this.tsbLegend.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbLegend.Name = "tsbLegend";
            this.tsbLegend.Text = "Legend";
            this.tsbLegend.Click += new System.EventHandler(this.tsbLegend_Click);
            this.btnSum.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btnSum.Name = "btnSum";
            this.btnSum.Text = "Sum";
            this.btnSum.Visible = false;
            this.btnSum.Click += new System.EventHandler(this.btnSum_Click);
            this.btFromZero.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btFromZero.Name = "btFromZero";
            this.btFromZero.Text = "0";
            this.btFromZero.Click += new System.EventHandler(this.btFromZero_Click);
            // 
            // timMaxRefresh
            // 
            this.timMaxRefresh.Interval = 200;
            this.timMaxRefresh.Tick += new System.EventHandler(this.timMaxRefresh_Tick);
            // 
            // fViewDailyGr
            // 
            this.ClientSize = new System.Drawing.Size(1000, 600);
            this.Controls.Add(this.TCSut);
            this.Controls.Add(this.panSut);
            this.Name = "fViewDailyGr";
            this.Text = "Daily load profile";
            this.Load += new System.EventHandler(this.fViewDailyGr_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.fViewDailyGr_FormClosed);
            this.Activated += new System.EventHandler(this.fViewDailyGr_Activated);
            this.Shown += new System.EventHandler(this.fViewDailyGr_Shown);
            this.panSut.ResumeLayout(false);
            this.panDate.ResumeLayout(false);
            this.panZoneSut.ResumeLayout(false);
            this.PDRPokaz.ResumeLayout(false);
            this.panTime.ResumeLayout(false);
            this.panEd.ResumeLayout(false);
            this.panLim.ResumeLayout(false);
            this.panUnits.ResumeLayout(false);
            this.panLoss.ResumeLayout(false);
            this.panPred.ResumeLayout(false);
            this.panLegend.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridSut)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridSutHeaders2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridSutHeaders)).EndInit();
            this.tabSutTxt.ResumeLayout(false);
            this.toolGr.ResumeLayout(false);
            this.toolGr.PerformLayout();
            this.tabSutGr.ResumeLayout(false);
            this.tabSutGr.PerformLayout();
            this.TCSut.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
