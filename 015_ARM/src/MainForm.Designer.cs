namespace ARM
{
    partial class MainForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.split = new System.Windows.Forms.SplitContainer();
            this.lvPorts = new System.Windows.Forms.ListView();
            this.chId = new System.Windows.Forms.ColumnHeader();
            this.chName = new System.Windows.Forms.ColumnHeader();
            this.chPeriod = new System.Windows.Forms.ColumnHeader();
            this.chActive = new System.Windows.Forms.ColumnHeader();
            this.chState = new System.Windows.Forms.ColumnHeader();
            this.chTime = new System.Windows.Forms.ColumnHeader();
            this.tbLog = new System.Windows.Forms.TextBox();
            this.panelTop = new System.Windows.Forms.FlowLayoutPanel();
            this.btnStart = new System.Windows.Forms.Button();
            this.btnStop = new System.Windows.Forms.Button();
            this.btnRun = new System.Windows.Forms.Button();
            this.btnPool = new System.Windows.Forms.Button();
            this.lblState = new System.Windows.Forms.Label();
            this.blinkTimer = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.split)).BeginInit();
            this.split.Panel1.SuspendLayout();
            this.split.Panel2.SuspendLayout();
            this.split.SuspendLayout();
            this.panelTop.SuspendLayout();
            this.SuspendLayout();
            // split
            this.split.Dock = System.Windows.Forms.DockStyle.Fill;
            this.split.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.split.Panel1.Controls.Add(this.lvPorts);
            this.split.Panel2.Controls.Add(this.tbLog);
            this.split.SplitterDistance = 200;
            // lvPorts
            this.lvPorts.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.chId, this.chName, this.chPeriod, this.chActive, this.chState, this.chTime });
            this.lvPorts.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvPorts.FullRowSelect = true;
            this.lvPorts.View = System.Windows.Forms.View.Details;
            this.chId.Text = "Id";
            this.chId.Width = 50;
            this.chName.Text = ARM.Properties.CommonResource.cName;
            this.chName.Width = 250;
            this.chPeriod.Text = ARM.Properties.CommonResource.cbPeriod;
            this.chActive.Text = "";
            this.chActive.Width = 30;
            this.chState.Text = ARM.Properties.CommonResource.cColorState;
            this.chState.Width = 200;
            this.chTime.Text = ARM.Properties.CommonResource.cDateTime;
            this.chTime.Width = 150;
            // tbLog
            this.tbLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tbLog.Multiline = true;
            this.tbLog.ReadOnly = true;
            this.tbLog.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.tbLog.WordWrap = false;
            this.tbLog.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 9F);
            // panelTop
            this.panelTop.AutoSize = true;
            this.panelTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelTop.Controls.Add(this.btnStart);
            this.panelTop.Controls.Add(this.btnStop);
            this.panelTop.Controls.Add(this.btnRun);
            this.panelTop.Controls.Add(this.btnPool);
            this.panelTop.Controls.Add(this.lblState);
            this.btnStart.Text = ARM.Properties.CommonResource.cStart;
            this.btnStart.AutoSize = true;
            this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
            this.btnStop.Text = ARM.Properties.CommonResource.cReqStop;
            this.btnStop.AutoSize = true;
            this.btnStop.Enabled = false;
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            this.btnRun.Text = ARM.Properties.CommonResource.cRequest;
            this.btnRun.AutoSize = true;
            this.btnRun.Click += new System.EventHandler(this.btnRun_Click);
            this.btnPool.Text = "Pool";
            this.btnPool.AutoSize = true;
            this.btnPool.Click += new System.EventHandler(this.btnPool_Click);
            this.lblState.AutoSize = true;
            this.lblState.Padding = new System.Windows.Forms.Padding(6);
            // blinkTimer
            this.blinkTimer.Interval = 300;
            this.blinkTimer.Tick += new System.EventHandler(this.blinkTimer_Tick);
            // MainForm
            this.ClientSize = new System.Drawing.Size(900, 600);
            this.Controls.Add(this.split);
            this.Controls.Add(this.panelTop);
            this.Name = "MainForm";
            this.Shown += new System.EventHandler(this.MainForm_Shown);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.split.Panel1.ResumeLayout(false);
            this.split.Panel2.ResumeLayout(false);
            this.split.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.split)).EndInit();
            this.split.ResumeLayout(false);
            this.panelTop.ResumeLayout(false);
            this.panelTop.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.SplitContainer split;
        private System.Windows.Forms.ListView lvPorts;
        private System.Windows.Forms.ColumnHeader chId;
        private System.Windows.Forms.ColumnHeader chName;
        private System.Windows.Forms.ColumnHeader chPeriod;
        private System.Windows.Forms.ColumnHeader chActive;
        private System.Windows.Forms.ColumnHeader chState;
        private System.Windows.Forms.ColumnHeader chTime;
        private System.Windows.Forms.TextBox tbLog;
        private System.Windows.Forms.FlowLayoutPanel panelTop;
        private System.Windows.Forms.Button btnStart;
        private System.Windows.Forms.Button btnStop;
        private System.Windows.Forms.Button btnRun;
        private System.Windows.Forms.Button btnPool;
        private System.Windows.Forms.Label lblState;
        private System.Windows.Forms.Timer blinkTimer;
    }
}
