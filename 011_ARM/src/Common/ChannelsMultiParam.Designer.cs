namespace ARM.Common
{
    partial class ChannelsMultiParam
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
            this.pgTab = new ComponentFactory.Krypton.Navigator.KryptonNavigator();
            this.kryptonPage1 = new ComponentFactory.Krypton.Navigator.KryptonPage();
            this.lstCheckGrid = new ComponentFactory.Krypton.Toolkit.KryptonCheckedListBox();
            this.lstCheckGr = new ComponentFactory.Krypton.Navigator.KryptonPage();
            this.lstCheckGraph = new ComponentFactory.Krypton.Toolkit.KryptonCheckedListBox();
            this.kryptonPanel1 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.btnCancel = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btnSave = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.cbText = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.pgTab)).BeginInit();
            this.pgTab.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPage1)).BeginInit();
            this.kryptonPage1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lstCheckGr)).BeginInit();
            this.lstCheckGr.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel1)).BeginInit();
            this.kryptonPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // pgTab
            // 
            this.pgTab.Button.CloseButtonDisplay = ComponentFactory.Krypton.Navigator.ButtonDisplay.Hide;
            this.pgTab.Button.ContextButtonDisplay = ComponentFactory.Krypton.Navigator.ButtonDisplay.Hide;
            this.pgTab.Button.NextButtonDisplay = ComponentFactory.Krypton.Navigator.ButtonDisplay.Hide;
            this.pgTab.Button.PreviousButtonDisplay = ComponentFactory.Krypton.Navigator.ButtonDisplay.Hide;
            this.pgTab.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pgTab.Location = new System.Drawing.Point(0, 0);
            this.pgTab.Name = "pgTab";
            this.pgTab.Pages.AddRange(new ComponentFactory.Krypton.Navigator.KryptonPage[] {
            this.kryptonPage1,
            this.lstCheckGr});
            this.pgTab.SelectedIndex = 0;
            this.pgTab.Size = new System.Drawing.Size(438, 450);
            this.pgTab.TabIndex = 0;
            this.pgTab.Text = "kryptonNavigator1";
            // 
            // kryptonPage1
            // 
            this.kryptonPage1.AutoHiddenSlideSize = new System.Drawing.Size(200, 200);
            this.kryptonPage1.Controls.Add(this.lstCheckGrid);
            this.kryptonPage1.Flags = 65534;
            this.kryptonPage1.LastVisibleSet = true;
            this.kryptonPage1.MinimumSize = new System.Drawing.Size(50, 50);
            this.kryptonPage1.Name = "kryptonPage1";
            this.kryptonPage1.Size = new System.Drawing.Size(436, 423);
            this.kryptonPage1.Text = "Текстовий режим";
            this.kryptonPage1.ToolTipTitle = "Page ToolTip";
            this.kryptonPage1.UniqueName = "500D3F80747544D61DA17FD02E1C606B";
            // 
            // lstCheckGrid
            // 
            this.lstCheckGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstCheckGrid.Location = new System.Drawing.Point(0, 0);
            this.lstCheckGrid.Name = "lstCheckGrid";
            this.lstCheckGrid.Size = new System.Drawing.Size(436, 423);
            this.lstCheckGrid.TabIndex = 0;
            // 
            // lstCheckGr
            // 
            this.lstCheckGr.AutoHiddenSlideSize = new System.Drawing.Size(200, 200);
            this.lstCheckGr.Controls.Add(this.lstCheckGraph);
            this.lstCheckGr.Flags = 65534;
            this.lstCheckGr.LastVisibleSet = true;
            this.lstCheckGr.MinimumSize = new System.Drawing.Size(50, 50);
            this.lstCheckGr.Name = "lstCheckGr";
            this.lstCheckGr.Size = new System.Drawing.Size(436, 423);
            this.lstCheckGr.Text = "Графічний режим";
            this.lstCheckGr.ToolTipTitle = "Page ToolTip";
            this.lstCheckGr.UniqueName = "C2991DBE319F401D859ECCF8DE14C7D2";
            // 
            // lstCheckGraph
            // 
            this.lstCheckGraph.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstCheckGraph.Location = new System.Drawing.Point(0, 0);
            this.lstCheckGraph.Name = "lstCheckGraph";
            this.lstCheckGraph.Size = new System.Drawing.Size(436, 423);
            this.lstCheckGraph.TabIndex = 1;
            // 
            // kryptonPanel1
            // 
            this.kryptonPanel1.Controls.Add(this.cbText);
            this.kryptonPanel1.Controls.Add(this.btnCancel);
            this.kryptonPanel1.Controls.Add(this.btnSave);
            this.kryptonPanel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.kryptonPanel1.Location = new System.Drawing.Point(0, 407);
            this.kryptonPanel1.Name = "kryptonPanel1";
            this.kryptonPanel1.Size = new System.Drawing.Size(438, 43);
            this.kryptonPanel1.TabIndex = 1;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(340, 6);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(90, 25);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Values.Text = "Закрити";
            // 
            // btnSave
            // 
            this.btnSave.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnSave.Location = new System.Drawing.Point(235, 6);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(90, 25);
            this.btnSave.TabIndex = 0;
            this.btnSave.Values.Text = "Зберегти";
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // cbText
            // 
            this.cbText.Location = new System.Drawing.Point(12, 6);
            this.cbText.Name = "cbText";
            this.cbText.Size = new System.Drawing.Size(136, 20);
            this.cbText.TabIndex = 2;
            this.cbText.Values.Text = "Графічні як текстові";
            this.cbText.CheckedChanged += new System.EventHandler(this.cbText_CheckedChanged);
            // 
            // ChannelsMultiParam
            // 
            this.AcceptButton = this.btnSave;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(438, 450);
            this.Controls.Add(this.kryptonPanel1);
            this.Controls.Add(this.pgTab);
            this.MinimizeBox = false;
            this.Name = "ChannelsMultiParam";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Вибір параметрів якості мережі для моніторингу";
            this.Load += new System.EventHandler(this.ChannelsMultiParam_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pgTab)).EndInit();
            this.pgTab.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPage1)).EndInit();
            this.kryptonPage1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.lstCheckGr)).EndInit();
            this.lstCheckGr.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel1)).EndInit();
            this.kryptonPanel1.ResumeLayout(false);
            this.kryptonPanel1.PerformLayout();
            this.ResumeLayout(false);

        }

        private ComponentFactory.Krypton.Navigator.KryptonNavigator pgTab;
        private ComponentFactory.Krypton.Navigator.KryptonPage kryptonPage1;
        private ComponentFactory.Krypton.Navigator.KryptonPage lstCheckGr;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel1;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnSave;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnCancel;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckedListBox lstCheckGrid;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckedListBox lstCheckGraph;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbText;
    }
}
