namespace ARM
{
    partial class EditServiceF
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EditServiceF));
            this.lServName = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.edSName = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.edFileName = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.lFilePath = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.btSelFile = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.edDescr = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.lDescr = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.cbActive = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.lbServices = new System.Windows.Forms.ListBox();
            this.buttonsMenu = new System.Windows.Forms.ToolStrip();
            this.btNew = new System.Windows.Forms.ToolStripButton();
            this.btEdit = new System.Windows.Forms.ToolStripButton();
            this.btSave = new System.Windows.Forms.ToolStripButton();
            this.btCancel = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btDelete = new System.Windows.Forms.ToolStripButton();
            this.gbServ = new ComponentFactory.Krypton.Toolkit.KryptonGroupBox();
            this.lPathErorr = new System.Windows.Forms.Label();
            this.panel1 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.buttonsMenu.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gbServ)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gbServ.Panel)).BeginInit();
            this.gbServ.Panel.SuspendLayout();
            this.gbServ.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panel1)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lServName
            // 
            this.lServName.Location = new System.Drawing.Point(13, 12);
            this.lServName.Name = "lServName";
            this.lServName.Size = new System.Drawing.Size(85, 20);
            this.lServName.TabIndex = 0;
            this.lServName.Values.Text = "Service Name";
            // 
            // edSName
            // 
            this.edSName.Location = new System.Drawing.Point(16, 30);
            this.edSName.Name = "edSName";
            this.edSName.Size = new System.Drawing.Size(239, 23);
            this.edSName.TabIndex = 1;
            // 
            // edFileName
            // 
            this.edFileName.Location = new System.Drawing.Point(16, 84);
            this.edFileName.Name = "edFileName";
            this.edFileName.ReadOnly = true;
            this.edFileName.Size = new System.Drawing.Size(475, 23);
            this.edFileName.TabIndex = 3;
            this.edFileName.TextChanged += new System.EventHandler(this.edFileName_TextChanged);
            // 
            // lFilePath
            // 
            this.lFilePath.Location = new System.Drawing.Point(13, 66);
            this.lFilePath.Name = "lFilePath";
            this.lFilePath.Size = new System.Drawing.Size(57, 20);
            this.lFilePath.TabIndex = 2;
            this.lFilePath.Values.Text = "File Path";
            // 
            // btSelFile
            // 
            this.btSelFile.Location = new System.Drawing.Point(490, 83);
            this.btSelFile.Name = "btSelFile";
            this.btSelFile.Size = new System.Drawing.Size(26, 25);
            this.btSelFile.TabIndex = 4;
            this.btSelFile.Values.Text = "...";
            this.btSelFile.Click += new System.EventHandler(this.btSelFile_Click);
            // 
            // edDescr
            // 
            this.edDescr.Location = new System.Drawing.Point(16, 148);
            this.edDescr.Name = "edDescr";
            this.edDescr.Size = new System.Drawing.Size(500, 23);
            this.edDescr.TabIndex = 6;
            // 
            // lDescr
            // 
            this.lDescr.Location = new System.Drawing.Point(13, 130);
            this.lDescr.Name = "lDescr";
            this.lDescr.Size = new System.Drawing.Size(114, 20);
            this.lDescr.TabIndex = 5;
            this.lDescr.Values.Text = "Service Description";
            // 
            // cbActive
            // 
            this.cbActive.Location = new System.Drawing.Point(16, 191);
            this.cbActive.Name = "cbActive";
            this.cbActive.Size = new System.Drawing.Size(128, 20);
            this.cbActive.TabIndex = 7;
            this.cbActive.Values.Text = "Active (show in list)";
            // 
            // lbServices
            // 
            this.lbServices.FormattingEnabled = true;
            this.lbServices.Location = new System.Drawing.Point(17, 20);
            this.lbServices.Name = "lbServices";
            this.lbServices.Size = new System.Drawing.Size(217, 264);
            this.lbServices.TabIndex = 8;
            this.lbServices.SelectedIndexChanged += new System.EventHandler(this.lbServices_SelectedIndexChanged);
            // 
            // buttonsMenu
            // 
            this.buttonsMenu.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.buttonsMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btNew,
            this.btEdit,
            this.btSave,
            this.btCancel,
            this.toolStripSeparator1,
            this.btDelete});
            this.buttonsMenu.Location = new System.Drawing.Point(0, 0);
            this.buttonsMenu.Name = "buttonsMenu";
            this.buttonsMenu.Size = new System.Drawing.Size(795, 25);
            this.buttonsMenu.TabIndex = 9;
            this.buttonsMenu.Text = "toolStrip1";
            // 
            // btNew
            // 
            this.btNew.Image = ((System.Drawing.Image)(resources.GetObject("btNew.Image")));
            this.btNew.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btNew.Name = "btNew";
            this.btNew.Size = new System.Drawing.Size(90, 22);
            this.btNew.Text = "New service";
            this.btNew.Click += new System.EventHandler(this.btNew_Click);
            // 
            // btEdit
            // 
            this.btEdit.Image = ((System.Drawing.Image)(resources.GetObject("btEdit.Image")));
            this.btEdit.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btEdit.Name = "btEdit";
            this.btEdit.Size = new System.Drawing.Size(86, 22);
            this.btEdit.Text = "Edit service";
            this.btEdit.Click += new System.EventHandler(this.btEdit_Click);
            // 
            // btSave
            // 
            this.btSave.Image = ((System.Drawing.Image)(resources.GetObject("btSave.Image")));
            this.btSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btSave.Name = "btSave";
            this.btSave.Size = new System.Drawing.Size(83, 22);
            this.btSave.Text = "Save to list";
            this.btSave.Click += new System.EventHandler(this.btSave_Click);
            // 
            // btCancel
            // 
            this.btCancel.Image = ((System.Drawing.Image)(resources.GetObject("btCancel.Image")));
            this.btCancel.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(63, 22);
            this.btCancel.Text = "Cancel";
            this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.AutoSize = false;
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(30, 25);
            // 
            // btDelete
            // 
            this.btDelete.Image = ((System.Drawing.Image)(resources.GetObject("btDelete.Image")));
            this.btDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btDelete.Name = "btDelete";
            this.btDelete.Size = new System.Drawing.Size(107, 22);
            this.btDelete.Text = "Delete from list";
            this.btDelete.Click += new System.EventHandler(this.btDelete_Click);
            // 
            // gbServ
            // 
            this.gbServ.Location = new System.Drawing.Point(244, 15);
            this.gbServ.Name = "gbServ";
            // 
            // gbServ.Panel
            // 
            this.gbServ.Panel.Controls.Add(this.lPathErorr);
            this.gbServ.Panel.Controls.Add(this.edFileName);
            this.gbServ.Panel.Controls.Add(this.lDescr);
            this.gbServ.Panel.Controls.Add(this.btSelFile);
            this.gbServ.Panel.Controls.Add(this.lFilePath);
            this.gbServ.Panel.Controls.Add(this.edSName);
            this.gbServ.Panel.Controls.Add(this.lServName);
            this.gbServ.Panel.Controls.Add(this.edDescr);
            this.gbServ.Panel.Controls.Add(this.cbActive);
            this.gbServ.Size = new System.Drawing.Size(535, 272);
            this.gbServ.TabIndex = 10;
            this.gbServ.Values.Heading = "";
            // 
            // lPathErorr
            // 
            this.lPathErorr.BackColor = System.Drawing.Color.Transparent;
            this.lPathErorr.ForeColor = System.Drawing.Color.Red;
            this.lPathErorr.Location = new System.Drawing.Point(13, 108);
            this.lPathErorr.Name = "lPathErorr";
            this.lPathErorr.Size = new System.Drawing.Size(95, 20);
            this.lPathErorr.TabIndex = 8;
            this.lPathErorr.Text = "File not found...";
            this.lPathErorr.Visible = false;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.lbServices);
            this.panel1.Controls.Add(this.gbServ);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 25);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(795, 306);
            this.panel1.TabIndex = 11;
            // 
            // EditServiceF
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(795, 331);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.buttonsMenu);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EditServiceF";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Services List Edit";
            this.Load += new System.EventHandler(this.EditServiceF_Load);
            this.buttonsMenu.ResumeLayout(false);
            this.buttonsMenu.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gbServ.Panel)).EndInit();
            this.gbServ.Panel.ResumeLayout(false);
            this.gbServ.Panel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gbServ)).EndInit();
            this.gbServ.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panel1)).EndInit();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private ComponentFactory.Krypton.Toolkit.KryptonLabel lServName;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox edSName;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox edFileName;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lFilePath;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btSelFile;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox edDescr;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lDescr;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbActive;
        private System.Windows.Forms.ListBox lbServices;
        private System.Windows.Forms.ToolStrip buttonsMenu;
        private System.Windows.Forms.ToolStripButton btNew;
        private System.Windows.Forms.ToolStripButton btEdit;
        private System.Windows.Forms.ToolStripButton btSave;
        private System.Windows.Forms.ToolStripButton btCancel;
        private System.Windows.Forms.ToolStripButton btDelete;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private ComponentFactory.Krypton.Toolkit.KryptonGroupBox gbServ;
        private System.Windows.Forms.Label lPathErorr;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel panel1;
    }
}
