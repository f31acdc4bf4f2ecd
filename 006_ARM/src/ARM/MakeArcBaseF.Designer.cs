namespace ARM
{
   partial class MakeArcBaseF {
      private System.ComponentModel.IContainer components = null;

      protected override void Dispose(bool disposing) {
         if (disposing && (components != null))
            components.Dispose();
         base.Dispose(disposing);
      }

      private void InitializeComponent() {
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MakeArcBaseF));
         this.btCreateUpdate = new ComponentFactory.Krypton.Toolkit.KryptonButton();
         this.panLog = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
         this.txtLog = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
         this.panCreateUpdate = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
         this.lServer = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
         this.edServer = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
         this.lBase = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
         this.edBase = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
         this.lUser = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
         this.edUser = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
         this.lPassw = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
         this.edPassw = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
         this.edArcDate = new ComponentFactory.Krypton.Toolkit.KryptonDateTimePicker();
         this.lStart = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
         this.pLeft = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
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
         this.btCreateUpdate.Location = new System.Drawing.Point(22, 257);
         this.btCreateUpdate.Name = "btCreateUpdate";
         this.btCreateUpdate.Size = new System.Drawing.Size(233, 30);
         this.btCreateUpdate.TabIndex = 30;
         this.btCreateUpdate.Values.Text = "Створити архівну БД";
         this.btCreateUpdate.Click += new System.EventHandler(this.btCreateUpdate_Click);
         // 
         // panLog
         // 
         this.panLog.Controls.Add(this.txtLog);
         this.panLog.Dock = System.Windows.Forms.DockStyle.Fill;
         this.panLog.Location = new System.Drawing.Point(279, 0);
         this.panLog.Name = "panLog";
         this.panLog.Size = new System.Drawing.Size(521, 320);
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
         this.txtLog.Size = new System.Drawing.Size(521, 320);
         this.txtLog.TabIndex = 0;
         // 
         // panCreateUpdate
         // 
         this.panCreateUpdate.Controls.Add(this.lServer);
         this.panCreateUpdate.Controls.Add(this.edServer);
         this.panCreateUpdate.Controls.Add(this.lBase);
         this.panCreateUpdate.Controls.Add(this.edBase);
         this.panCreateUpdate.Controls.Add(this.lUser);
         this.panCreateUpdate.Controls.Add(this.edUser);
         this.panCreateUpdate.Controls.Add(this.lPassw);
         this.panCreateUpdate.Controls.Add(this.edPassw);
         this.panCreateUpdate.Controls.Add(this.btCreateUpdate);
         this.panCreateUpdate.Controls.Add(this.edArcDate);
         this.panCreateUpdate.Controls.Add(this.lStart);
         this.panCreateUpdate.Dock = System.Windows.Forms.DockStyle.Fill;
         this.panCreateUpdate.Location = new System.Drawing.Point(0, 0);
         this.panCreateUpdate.Name = "panCreateUpdate";
         this.panCreateUpdate.Size = new System.Drawing.Size(279, 320);
         this.panCreateUpdate.TabIndex = 31;
         // 
         // lServer
         // 
         this.lServer.Location = new System.Drawing.Point(22, 10);
         this.lServer.Name = "lServer";
         this.lServer.Size = new System.Drawing.Size(233, 20);
         this.lServer.TabIndex = 35;
         // 
         // edServer
         // 
         this.edServer.Location = new System.Drawing.Point(22, 30);
         this.edServer.Name = "edServer";
         this.edServer.Size = new System.Drawing.Size(233, 20);
         this.edServer.TabIndex = 36;
         // 
         // lBase
         // 
         this.lBase.Location = new System.Drawing.Point(22, 56);
         this.lBase.Name = "lBase";
         this.lBase.Size = new System.Drawing.Size(233, 20);
         this.lBase.TabIndex = 37;
         // 
         // edBase
         // 
         this.edBase.Location = new System.Drawing.Point(22, 76);
         this.edBase.Name = "edBase";
         this.edBase.Size = new System.Drawing.Size(233, 20);
         this.edBase.TabIndex = 38;
         // 
         // lUser
         // 
         this.lUser.Location = new System.Drawing.Point(22, 102);
         this.lUser.Name = "lUser";
         this.lUser.Size = new System.Drawing.Size(110, 20);
         this.lUser.TabIndex = 39;
         // 
         // edUser
         // 
         this.edUser.Location = new System.Drawing.Point(22, 122);
         this.edUser.Name = "edUser";
         this.edUser.Size = new System.Drawing.Size(110, 20);
         this.edUser.TabIndex = 40;
         // 
         // lPassw
         // 
         this.lPassw.Location = new System.Drawing.Point(145, 102);
         this.lPassw.Name = "lPassw";
         this.lPassw.Size = new System.Drawing.Size(110, 20);
         this.lPassw.TabIndex = 41;
         // 
         // edPassw
         // 
         this.edPassw.Location = new System.Drawing.Point(145, 122);
         this.edPassw.Name = "edPassw";
         this.edPassw.PasswordChar = '*';
         this.edPassw.Size = new System.Drawing.Size(110, 20);
         this.edPassw.TabIndex = 42;
         // 
         // edArcDate
         // 
         this.edArcDate.CustomFormat = "dd.MM.yyyy";
         this.edArcDate.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
         this.edArcDate.Location = new System.Drawing.Point(22, 200);
         this.edArcDate.Name = "edArcDate";
         this.edArcDate.Size = new System.Drawing.Size(110, 21);
         this.edArcDate.TabIndex = 33;
         // 
         // lStart
         // 
         this.lStart.AutoSize = false;
         this.lStart.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.BoldControl;
         this.lStart.Location = new System.Drawing.Point(22, 160);
         this.lStart.Name = "lStart";
         this.lStart.Size = new System.Drawing.Size(233, 36);
         this.lStart.TabIndex = 34;
         this.lStart.Values.Text = "Дата розподілу";
         // 
         // pLeft
         // 
         this.pLeft.Controls.Add(this.panCreateUpdate);
         this.pLeft.Dock = System.Windows.Forms.DockStyle.Left;
         this.pLeft.Location = new System.Drawing.Point(0, 0);
         this.pLeft.Name = "pLeft";
         this.pLeft.Size = new System.Drawing.Size(279, 320);
         this.pLeft.TabIndex = 32;
         // 
         // MakeArcBaseF
         // 
         this.ClientSize = new System.Drawing.Size(800, 320);
         this.Controls.Add(this.panLog);
         this.Controls.Add(this.pLeft);
         this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
         this.MaximizeBox = false;
         this.MinimizeBox = false;
         this.MinimumSize = new System.Drawing.Size(500, 300);
         this.Name = "MakeArcBaseF";
         this.ShowInTaskbar = false;
         this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
         this.Text = "Архівна БД";
         this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MakeArcBaseF_FormClosing);
         this.Load += new System.EventHandler(this.MakeArcBaseF_Load);
         ((System.ComponentModel.ISupportInitialize)(this.panLog)).EndInit();
         this.panLog.ResumeLayout(false);
         this.panLog.PerformLayout();
         ((System.ComponentModel.ISupportInitialize)(this.panCreateUpdate)).EndInit();
         this.panCreateUpdate.ResumeLayout(false);
         this.panCreateUpdate.PerformLayout();
         ((System.ComponentModel.ISupportInitialize)(this.pLeft)).EndInit();
         this.pLeft.ResumeLayout(false);
         this.ResumeLayout(false);
      }

      private ComponentFactory.Krypton.Toolkit.KryptonPanel panLog;
      private ComponentFactory.Krypton.Toolkit.KryptonButton btCreateUpdate;
      private ComponentFactory.Krypton.Toolkit.KryptonTextBox txtLog;
      private ComponentFactory.Krypton.Toolkit.KryptonPanel panCreateUpdate;
      private ComponentFactory.Krypton.Toolkit.KryptonPanel pLeft;
      private ComponentFactory.Krypton.Toolkit.KryptonLabel lServer;
      private ComponentFactory.Krypton.Toolkit.KryptonTextBox edServer;
      private ComponentFactory.Krypton.Toolkit.KryptonLabel lBase;
      private ComponentFactory.Krypton.Toolkit.KryptonTextBox edBase;
      private ComponentFactory.Krypton.Toolkit.KryptonLabel lUser;
      private ComponentFactory.Krypton.Toolkit.KryptonTextBox edUser;
      private ComponentFactory.Krypton.Toolkit.KryptonLabel lPassw;
      private ComponentFactory.Krypton.Toolkit.KryptonTextBox edPassw;
      private ComponentFactory.Krypton.Toolkit.KryptonDateTimePicker edArcDate;
      private ComponentFactory.Krypton.Toolkit.KryptonLabel lStart;
   }
}
