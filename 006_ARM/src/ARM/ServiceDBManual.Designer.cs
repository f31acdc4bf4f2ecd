namespace ARM
{
    partial class ServiceDBManual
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
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServiceDBManual));
            this.panWork = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.gbSet = new ComponentFactory.Krypton.Toolkit.KryptonGroupBox();
            this.grd = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.dataGridViewTextBoxColumn7 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.fCheckFunc = new ComponentFactory.Krypton.Toolkit.KryptonDataGridViewCheckBoxColumn();
            this.colReindex = new ComponentFactory.Krypton.Toolkit.KryptonDataGridViewCheckBoxColumn();
            this.panAnalyze = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.cbAnalyze = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.pMessage = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.lbMessage = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.panExec = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.btnExec = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            ((System.ComponentModel.ISupportInitialize)(this.panWork)).BeginInit();
            this.panWork.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gbSet)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gbSet.Panel)).BeginInit();
            this.gbSet.Panel.SuspendLayout();
            this.gbSet.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grd)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.panAnalyze)).BeginInit();
            this.panAnalyze.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pMessage)).BeginInit();
            this.pMessage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panExec)).BeginInit();
            this.panExec.SuspendLayout();
            this.SuspendLayout();
            // 
            // panWork
            // 
            this.panWork.Controls.Add(this.gbSet);
            this.panWork.Controls.Add(this.panAnalyze);
            this.panWork.Controls.Add(this.panExec);
            this.panWork.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panWork.Location = new System.Drawing.Point(0, 0);
            this.panWork.Name = "panWork";
            this.panWork.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.panWork.Size = new System.Drawing.Size(563, 372);
            this.panWork.TabIndex = 2;
            // 
            // gbSet
            // 
            this.gbSet.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbSet.Location = new System.Drawing.Point(0, 46);
            this.gbSet.Name = "gbSet";
            // 
            // gbSet.Panel
            // 
            this.gbSet.Panel.Controls.Add(this.pMessage);
            this.gbSet.Panel.Controls.Add(this.grd);
            this.gbSet.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.gbSet.Size = new System.Drawing.Size(563, 281);
            this.gbSet.TabIndex = 30;
            this.gbSet.Values.Heading = "Операції";
            // 
            // grd
            // 
            this.grd.AllowUserToAddRows = false;
            this.grd.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.grd.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dataGridViewTextBoxColumn7,
            this.fCheckFunc,
            this.colReindex});
            this.grd.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grd.GridStyles.Style = ComponentFactory.Krypton.Toolkit.DataGridViewStyle.Mixed;
            this.grd.GridStyles.StyleBackground = (ComponentFactory.Krypton.Toolkit.PaletteBackStyle)46;
            this.grd.GridStyles.StyleColumn = ComponentFactory.Krypton.Toolkit.GridStyle.Custom1;
            this.grd.GridStyles.StyleDataCells = ComponentFactory.Krypton.Toolkit.GridStyle.Custom1;
            this.grd.GridStyles.StyleRow = ComponentFactory.Krypton.Toolkit.GridStyle.Custom1;
            this.grd.Location = new System.Drawing.Point(0, 0);
            this.grd.MultiSelect = false;
            this.grd.Name = "grd";
            this.grd.RowHeadersWidth = 22;
            this.grd.Size = new System.Drawing.Size(559, 257);
            this.grd.TabIndex = 1;
            // 
            // dataGridViewTextBoxColumn7
            // 
            this.dataGridViewTextBoxColumn7.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.dataGridViewTextBoxColumn7.DataPropertyName = "tblName";
            this.dataGridViewTextBoxColumn7.Frozen = true;
            this.dataGridViewTextBoxColumn7.HeaderText = "Таблиця";
            this.dataGridViewTextBoxColumn7.Name = "dataGridViewTextBoxColumn7";
            this.dataGridViewTextBoxColumn7.ReadOnly = true;
            this.dataGridViewTextBoxColumn7.Width = 300;
            // 
            // fCheckFunc
            // 
            this.fCheckFunc.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.fCheckFunc.DataPropertyName = "colVacuum";
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle1.NullValue = false;
            this.fCheckFunc.DefaultCellStyle = dataGridViewCellStyle1;
            this.fCheckFunc.FalseValue = null;
            this.fCheckFunc.FillWeight = 20F;
            this.fCheckFunc.Frozen = true;
            this.fCheckFunc.HeaderText = "VACUUM";
            this.fCheckFunc.IndeterminateValue = null;
            this.fCheckFunc.Name = "fCheckFunc";
            this.fCheckFunc.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            this.fCheckFunc.TrueValue = null;
            this.fCheckFunc.Width = 110;
            // 
            // colReindex
            // 
            this.colReindex.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle2.NullValue = false;
            this.colReindex.DefaultCellStyle = dataGridViewCellStyle2;
            this.colReindex.FalseValue = null;
            this.colReindex.Frozen = true;
            this.colReindex.HeaderText = "REINDEX";
            this.colReindex.IndeterminateValue = null;
            this.colReindex.Name = "colReindex";
            this.colReindex.TrueValue = null;
            this.colReindex.Width = 110;
            // 
            // panAnalyze
            // 
            this.panAnalyze.Controls.Add(this.cbAnalyze);
            this.panAnalyze.Dock = System.Windows.Forms.DockStyle.Top;
            this.panAnalyze.Location = new System.Drawing.Point(0, 0);
            this.panAnalyze.Name = "panAnalyze";
            this.panAnalyze.Size = new System.Drawing.Size(563, 46);
            this.panAnalyze.TabIndex = 29;
            // 
            // cbAnalyze
            // 
            this.cbAnalyze.CheckPosition = ComponentFactory.Krypton.Toolkit.VisualOrientation.Right;
            this.cbAnalyze.Location = new System.Drawing.Point(13, 13);
            this.cbAnalyze.Name = "cbAnalyze";
            this.cbAnalyze.Size = new System.Drawing.Size(74, 20);
            this.cbAnalyze.TabIndex = 2;
            this.cbAnalyze.Values.Text = "ANALYZE";
            // 
            // pMessage
            // 
            this.pMessage.Controls.Add(this.lbMessage);
            this.pMessage.Location = new System.Drawing.Point(107, 46);
            this.pMessage.Name = "pMessage";
            this.pMessage.PanelBackStyle = (ComponentFactory.Krypton.Toolkit.PaletteBackStyle)37;
            this.pMessage.Size = new System.Drawing.Size(350, 98);
            this.pMessage.TabIndex = 28;
            // 
            // lbMessage
            // 
            this.lbMessage.LabelStyle = (ComponentFactory.Krypton.Toolkit.LabelStyle)3;
            this.lbMessage.Location = new System.Drawing.Point(115, 37);
            this.lbMessage.Name = "lbMessage";
            this.lbMessage.Size = new System.Drawing.Size(102, 29);
            this.lbMessage.TabIndex = 0;
            this.lbMessage.Values.Text = "Чекайте...";
            // 
            // panExec
            // 
            this.panExec.AutoScroll = true;
            this.panExec.Controls.Add(this.btnExec);
            this.panExec.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panExec.Location = new System.Drawing.Point(0, 327);
            this.panExec.Name = "panExec";
            this.panExec.PanelBackStyle = (ComponentFactory.Krypton.Toolkit.PaletteBackStyle)55;
            this.panExec.Size = new System.Drawing.Size(563, 45);
            this.panExec.TabIndex = 24;
            // 
            // btnExec
            // 
            this.btnExec.Location = new System.Drawing.Point(224, 14);
            this.btnExec.Name = "btnExec";
            this.btnExec.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.btnExec.Size = new System.Drawing.Size(157, 24);
            this.btnExec.TabIndex = 8;
            this.btnExec.Values.Image = ((System.Drawing.Image)(resources.GetObject("btnExec.Values.Image")));
            this.btnExec.Values.Text = "Виконати зараз";
            this.btnExec.Click += new System.EventHandler(this.btnExec_Click);
            // 
            // ServiceDBManual
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(563, 372);
            this.Controls.Add(this.panWork);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "ServiceDBManual";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Обслуговування бази даних";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ServiceDBManual_FormClosing);
            this.Load += new System.EventHandler(this.ServiceDBManual_Load);
            ((System.ComponentModel.ISupportInitialize)(this.panWork)).EndInit();
            this.panWork.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gbSet.Panel)).EndInit();
            this.gbSet.Panel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gbSet)).EndInit();
            this.gbSet.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.grd)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.panAnalyze)).EndInit();
            this.panAnalyze.ResumeLayout(false);
            this.panAnalyze.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pMessage)).EndInit();
            this.pMessage.ResumeLayout(false);
            this.pMessage.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panExec)).EndInit();
            this.panExec.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private ComponentFactory.Krypton.Toolkit.KryptonPanel panWork;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbAnalyze;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel panExec;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnExec;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel pMessage;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lbMessage;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel panAnalyze;
        private ComponentFactory.Krypton.Toolkit.KryptonGroupBox gbSet;
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridView grd;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn7;
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridViewCheckBoxColumn fCheckFunc;
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridViewCheckBoxColumn colReindex;
    }
}
