namespace ARM
{
   partial class MakePartitionF {
      private System.ComponentModel.IContainer components = null;

      protected override void Dispose(bool disposing) {
         if (disposing && (components != null))
            components.Dispose();
         base.Dispose(disposing);
      }

      private void InitializeComponent() {
         this.components = new System.ComponentModel.Container();
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MakePartitionF));
         this.btCreateUpdate = new ComponentFactory.Krypton.Toolkit.KryptonButton();
         this.errorProv = new System.Windows.Forms.ErrorProvider(this.components);
         this.panLog = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
         this.txtLog = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
         this.panCreateUpdate = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
         this.edStartPartition = new ComponentFactory.Krypton.Toolkit.KryptonDateTimePicker();
         this.lStart = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
         this.pLeft = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
         ((System.ComponentModel.ISupportInitialize)(this.errorProv)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.panLog)).BeginInit();
         this.panLog.SuspendLayout();
         ((System.ComponentModel.ISupportInitialize)(this.panCreateUpdate)).BeginInit();
         this.panCreateUpdate.SuspendLayout();
         ((System.ComponentModel.ISupportInitialize)(this.pLeft)).BeginInit();
         this.pLeft.SuspendLayout();
         this.SuspendLayout();
         // 
         // btCreateUpdate
         // 
         this.btCreateUpdate.Enabled = false;
         this.btCreateUpdate.Location = new System.Drawing.Point(22, 257);
         this.btCreateUpdate.Name = "btCreateUpdate";
         this.btCreateUpdate.Size = new System.Drawing.Size(233, 30);
         this.btCreateUpdate.TabIndex = 30;
         this.btCreateUpdate.Values.Text = "Створити розділення";
         this.btCreateUpdate.Click += new System.EventHandler(this.btCreateUpdate_Click);
         // 
         // errorProv
         // 
         this.errorProv.ContainerControl = this;
         // 
         // panLog
         // 
         this.panLog.Controls.Add(this.txtLog);
         this.panLog.Dock = System.Windows.Forms.DockStyle.Fill;
         this.panLog.Location = new System.Drawing.Point(279, 0);
         this.panLog.Name = "panLog";
         this.panLog.Size = new System.Drawing.Size(732, 560);
         this.panLog.TabIndex = 6;
         // 
         // txtLog
         // 
         this.txtLog.Dock = System.Windows.Forms.DockStyle.Fill;
         this.txtLog.Location = new System.Drawing.Point(0, 0);
         this.txtLog.Multiline = true;
         this.txtLog.Name = "txtLog";
         this.txtLog.ReadOnly = true;
         this.txtLog.ScrollBars = System.Windows.Forms.ScrollBars.Both;
         this.txtLog.Size = new System.Drawing.Size(732, 560);
         this.txtLog.TabIndex = 0;
         // 
         // panCreateUpdate
         // 
         this.panCreateUpdate.Controls.Add(this.btCreateUpdate);
         this.panCreateUpdate.Controls.Add(this.edStartPartition);
         this.panCreateUpdate.Controls.Add(this.lStart);
         this.panCreateUpdate.Dock = System.Windows.Forms.DockStyle.Fill;
         this.panCreateUpdate.Enabled = false;
         this.panCreateUpdate.Location = new System.Drawing.Point(0, 0);
         this.panCreateUpdate.Name = "panCreateUpdate";
         this.panCreateUpdate.Size = new System.Drawing.Size(279, 560);
         this.panCreateUpdate.TabIndex = 31;
         // 
         // edStartPartition
         // 
         this.edStartPartition.CalendarTodayDate = new System.DateTime(2000, 1, 1, 0, 0, 0, 0);
         this.edStartPartition.CustomFormat = "dd.MM.yyyy";
         this.edStartPartition.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
         this.edStartPartition.Location = new System.Drawing.Point(22, 40);
         this.edStartPartition.Name = "edStartPartition";
         this.edStartPartition.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
         this.edStartPartition.Size = new System.Drawing.Size(95, 21);
         this.edStartPartition.TabIndex = 33;
         this.edStartPartition.ValueNullable = new System.DateTime(2025, 1, 1, 0, 0, 0, 0);
         this.edStartPartition.ValueChanged += new System.EventHandler(this.edArcDate_ValueChanged);
         // 
         // lStart
         // 
         this.lStart.AutoSize = false;
         this.lStart.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.BoldControl;
         this.lStart.Location = new System.Drawing.Point(22, 8);
         this.lStart.Name = "lStart";
         this.lStart.Size = new System.Drawing.Size(187, 35);
         this.lStart.TabIndex = 34;
         this.lStart.Values.Text = "Дата старту розподілу";
         // 
         // pLeft
         // 
         this.pLeft.Controls.Add(this.panCreateUpdate);
         this.pLeft.Dock = System.Windows.Forms.DockStyle.Left;
         this.pLeft.Location = new System.Drawing.Point(0, 0);
         this.pLeft.Name = "pLeft";
         this.pLeft.Size = new System.Drawing.Size(279, 560);
         this.pLeft.TabIndex = 32;
         // 
         // MakePartitionF
         // 
         this.ClientSize = new System.Drawing.Size(1011, 560);
         this.Controls.Add(this.panLog);
         this.Controls.Add(this.pLeft);
         this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
         this.MaximizeBox = false;
         this.MinimizeBox = false;
         this.MinimumSize = new System.Drawing.Size(500, 400);
         this.Name = "MakePartitionF";
         this.ShowInTaskbar = false;
         this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
         this.Text = "Розподіл таблиць з даними на частини";
         this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MakeArcBaseF_FormClosing);
         this.Load += new System.EventHandler(this.ArcBaseConnectF_Load);
         ((System.ComponentModel.ISupportInitialize)(this.errorProv)).EndInit();
         ((System.ComponentModel.ISupportInitialize)(this.panLog)).EndInit();
         this.panLog.ResumeLayout(false);
         this.panLog.PerformLayout();
         ((System.ComponentModel.ISupportInitialize)(this.panCreateUpdate)).EndInit();
         this.panCreateUpdate.ResumeLayout(false);
         ((System.ComponentModel.ISupportInitialize)(this.pLeft)).EndInit();
         this.pLeft.ResumeLayout(false);
         this.ResumeLayout(false);
      }

      private System.Windows.Forms.ErrorProvider errorProv;
      private ComponentFactory.Krypton.Toolkit.KryptonPanel panLog;
      private ComponentFactory.Krypton.Toolkit.KryptonButton btCreateUpdate;
      private ComponentFactory.Krypton.Toolkit.KryptonTextBox txtLog;
      private ComponentFactory.Krypton.Toolkit.KryptonPanel panCreateUpdate;
      private ComponentFactory.Krypton.Toolkit.KryptonPanel pLeft;
      private ComponentFactory.Krypton.Toolkit.KryptonDateTimePicker edStartPartition;
      private ComponentFactory.Krypton.Toolkit.KryptonLabel lStart;
   }
}
