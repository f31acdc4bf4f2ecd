namespace ARM
{
    partial class ReportEditor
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReportEditor));
            this.kryptonPanel = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.pReportSettings = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.panelDescr = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.tbInfo = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.lDescr = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.cbChooseFiders = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.panelExtProp = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.btReportOptions = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.nudPageNum = new ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown();
            this.kryptonLabel13 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.lbDocMode = new ComponentFactory.Krypton.Toolkit.KryptonListBox();
            this.kryptonLabel4 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.panelSelectTemplate = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.kryptonPanel7 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.tbTemplateFile = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.btnBlobs = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.kryptonButton1 = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btnSelectTemplate = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btnEditTemplate = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btnNewTemplate = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.kryptonLabel2 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.panelName = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.tbName = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.kryptonLabel1 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.panelGroup = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.kryptonPanel6 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.tbGroup = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.btnSelectGroup = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.label = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonPanel2 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.BtnApply = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btnClose = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel)).BeginInit();
            this.kryptonPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pReportSettings)).BeginInit();
            this.pReportSettings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelDescr)).BeginInit();
            this.panelDescr.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelExtProp)).BeginInit();
            this.panelExtProp.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelSelectTemplate)).BeginInit();
            this.panelSelectTemplate.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel7)).BeginInit();
            this.kryptonPanel7.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelName)).BeginInit();
            this.panelName.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelGroup)).BeginInit();
            this.panelGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel6)).BeginInit();
            this.kryptonPanel6.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel2)).BeginInit();
            this.kryptonPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // kryptonPanel
            // 
            this.kryptonPanel.Controls.Add(this.pReportSettings);
            this.kryptonPanel.Controls.Add(this.kryptonPanel2);
            this.kryptonPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.kryptonPanel.Location = new System.Drawing.Point(0, 0);
            this.kryptonPanel.Name = "kryptonPanel";
            this.kryptonPanel.Size = new System.Drawing.Size(569, 369);
            this.kryptonPanel.TabIndex = 0;
            // 
            // pReportSettings
            // 
            this.pReportSettings.Controls.Add(this.panelDescr);
            this.pReportSettings.Controls.Add(this.cbChooseFiders);
            this.pReportSettings.Controls.Add(this.panelExtProp);
            this.pReportSettings.Controls.Add(this.panelSelectTemplate);
            this.pReportSettings.Controls.Add(this.panelName);
            this.pReportSettings.Controls.Add(this.panelGroup);
            this.pReportSettings.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pReportSettings.Location = new System.Drawing.Point(0, 0);
            this.pReportSettings.Name = "pReportSettings";
            this.pReportSettings.Padding = new System.Windows.Forms.Padding(10);
            this.pReportSettings.Size = new System.Drawing.Size(569, 333);
            this.pReportSettings.TabIndex = 5;
            // 
            // panelDescr
            // 
            this.panelDescr.Controls.Add(this.tbInfo);
            this.panelDescr.Controls.Add(this.lDescr);
            this.panelDescr.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelDescr.Location = new System.Drawing.Point(10, 157);
            this.panelDescr.Margin = new System.Windows.Forms.Padding(0);
            this.panelDescr.Name = "panelDescr";
            this.panelDescr.Size = new System.Drawing.Size(549, 166);
            this.panelDescr.TabIndex = 7;
            // 
            // tbInfo
            // 
            this.tbInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tbInfo.Location = new System.Drawing.Point(110, 0);
            this.tbInfo.Multiline = true;
            this.tbInfo.Name = "tbInfo";
            this.tbInfo.Size = new System.Drawing.Size(439, 166);
            this.tbInfo.TabIndex = 4;
            // 
            // lDescr
            // 
            this.lDescr.Dock = System.Windows.Forms.DockStyle.Left;
            this.lDescr.Location = new System.Drawing.Point(0, 0);
            this.lDescr.MinimumSize = new System.Drawing.Size(110, 0);
            this.lDescr.Name = "lDescr";
            this.lDescr.Size = new System.Drawing.Size(110, 166);
            this.lDescr.TabIndex = 1;
            this.lDescr.Values.Text = "Описание";
            // 
            // cbChooseFiders
            // 
            this.cbChooseFiders.Dock = System.Windows.Forms.DockStyle.Top;
            this.cbChooseFiders.Location = new System.Drawing.Point(10, 137);
            this.cbChooseFiders.Name = "cbChooseFiders";
            this.cbChooseFiders.Size = new System.Drawing.Size(549, 20);
            this.cbChooseFiders.TabIndex = 1;
            this.cbChooseFiders.Values.Text = "Выбирать точки учета при выполнении отчета";
            // 
            // panelExtProp
            // 
            this.panelExtProp.Controls.Add(this.btReportOptions);
            this.panelExtProp.Controls.Add(this.nudPageNum);
            this.panelExtProp.Controls.Add(this.kryptonLabel13);
            this.panelExtProp.Controls.Add(this.lbDocMode);
            this.panelExtProp.Controls.Add(this.kryptonLabel4);
            this.panelExtProp.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelExtProp.Location = new System.Drawing.Point(10, 78);
            this.panelExtProp.Margin = new System.Windows.Forms.Padding(5);
            this.panelExtProp.Name = "panelExtProp";
            this.panelExtProp.Padding = new System.Windows.Forms.Padding(2);
            this.panelExtProp.Size = new System.Drawing.Size(549, 59);
            this.panelExtProp.TabIndex = 8;
            // 
            // btReportOptions
            // 
            this.btReportOptions.Location = new System.Drawing.Point(338, 28);
            this.btReportOptions.Name = "btReportOptions";
            this.btReportOptions.Size = new System.Drawing.Size(205, 24);
            this.btReportOptions.TabIndex = 14;
            this.btReportOptions.Values.Text = "Доп. параметры (копирование)";
            this.btReportOptions.Click += new System.EventHandler(this.btReportOptions_Click);
            // 
            // nudPageNum
            // 
            this.nudPageNum.Location = new System.Drawing.Point(470, 5);
            this.nudPageNum.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudPageNum.Name = "nudPageNum";
            this.nudPageNum.Size = new System.Drawing.Size(73, 22);
            this.nudPageNum.TabIndex = 13;
            this.nudPageNum.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // kryptonLabel13
            // 
            this.kryptonLabel13.Location = new System.Drawing.Point(333, 6);
            this.kryptonLabel13.Name = "kryptonLabel13";
            this.kryptonLabel13.Size = new System.Drawing.Size(129, 20);
            this.kryptonLabel13.TabIndex = 12;
            this.kryptonLabel13.Values.Text = "Номер листа вывода";
            // 
            // lbDocMode
            // 
            this.lbDocMode.BackStyle = (ComponentFactory.Krypton.Toolkit.PaletteBackStyle)60;
            this.lbDocMode.BorderStyle = (ComponentFactory.Krypton.Toolkit.PaletteBorderStyle)60;
            this.lbDocMode.Dock = System.Windows.Forms.DockStyle.Left;
            this.lbDocMode.Items.AddRange(new object[] {
            "Создавать отчет в  новом файле",
            "Использовать существующий файл"});
            this.lbDocMode.ItemStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.Alternate;
            this.lbDocMode.Location = new System.Drawing.Point(107, 2);
            this.lbDocMode.Name = "lbDocMode";
            this.lbDocMode.Size = new System.Drawing.Size(221, 55);
            this.lbDocMode.TabIndex = 11;
            // 
            // kryptonLabel4
            // 
            this.kryptonLabel4.Dock = System.Windows.Forms.DockStyle.Left;
            this.kryptonLabel4.Location = new System.Drawing.Point(2, 2);
            this.kryptonLabel4.MinimumSize = new System.Drawing.Size(105, 0);
            this.kryptonLabel4.Name = "kryptonLabel4";
            this.kryptonLabel4.Size = new System.Drawing.Size(105, 55);
            this.kryptonLabel4.TabIndex = 2;
            this.kryptonLabel4.Values.Text = "Параметры \r\nшаблона";
            // 
            // panelSelectTemplate
            // 
            this.panelSelectTemplate.Controls.Add(this.kryptonPanel7);
            this.panelSelectTemplate.Controls.Add(this.kryptonLabel2);
            this.panelSelectTemplate.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelSelectTemplate.Location = new System.Drawing.Point(10, 54);
            this.panelSelectTemplate.Margin = new System.Windows.Forms.Padding(100);
            this.panelSelectTemplate.Name = "panelSelectTemplate";
            this.panelSelectTemplate.Size = new System.Drawing.Size(549, 24);
            this.panelSelectTemplate.TabIndex = 6;
            // 
            // kryptonPanel7
            // 
            this.kryptonPanel7.Controls.Add(this.tbTemplateFile);
            this.kryptonPanel7.Controls.Add(this.btnBlobs);
            this.kryptonPanel7.Controls.Add(this.kryptonButton1);
            this.kryptonPanel7.Controls.Add(this.btnSelectTemplate);
            this.kryptonPanel7.Controls.Add(this.btnEditTemplate);
            this.kryptonPanel7.Controls.Add(this.btnNewTemplate);
            this.kryptonPanel7.Dock = System.Windows.Forms.DockStyle.Fill;
            this.kryptonPanel7.Location = new System.Drawing.Point(110, 0);
            this.kryptonPanel7.Name = "kryptonPanel7";
            this.kryptonPanel7.Padding = new System.Windows.Forms.Padding(1);
            this.kryptonPanel7.Size = new System.Drawing.Size(439, 24);
            this.kryptonPanel7.TabIndex = 8;
            // 
            // tbTemplateFile
            // 
            this.tbTemplateFile.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tbTemplateFile.Location = new System.Drawing.Point(1, 1);
            this.tbTemplateFile.Name = "tbTemplateFile";
            this.tbTemplateFile.ReadOnly = true;
            this.tbTemplateFile.Size = new System.Drawing.Size(307, 23);
            this.tbTemplateFile.TabIndex = 99;
            // 
            // btnBlobs
            // 
            this.btnBlobs.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnBlobs.Location = new System.Drawing.Point(308, 1);
            this.btnBlobs.Name = "btnBlobs";
            this.btnBlobs.Size = new System.Drawing.Size(26, 22);
            this.btnBlobs.TabIndex = 102;
            this.btnBlobs.Values.Image = ((System.Drawing.Image)(resources.GetObject("btnBlobs.Values.Image")));
            this.btnBlobs.Values.Text = "";
            this.btnBlobs.Click += new System.EventHandler(this.btnBlobs_Click);
            // 
            // kryptonButton1
            // 
            this.kryptonButton1.Dock = System.Windows.Forms.DockStyle.Right;
            this.kryptonButton1.Location = new System.Drawing.Point(334, 1);
            this.kryptonButton1.Name = "kryptonButton1";
            this.kryptonButton1.Size = new System.Drawing.Size(26, 22);
            this.kryptonButton1.TabIndex = 103;
            this.kryptonButton1.Values.Image = ((System.Drawing.Image)(resources.GetObject("kryptonButton1.Values.Image")));
            this.kryptonButton1.Values.Text = "";
            this.kryptonButton1.Visible = false;
            // 
            // btnSelectTemplate
            // 
            this.btnSelectTemplate.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnSelectTemplate.Location = new System.Drawing.Point(360, 1);
            this.btnSelectTemplate.Name = "btnSelectTemplate";
            this.btnSelectTemplate.Size = new System.Drawing.Size(26, 22);
            this.btnSelectTemplate.TabIndex = 3;
            this.btnSelectTemplate.Values.ExtraText = "123456";
            this.btnSelectTemplate.Values.Image = ((System.Drawing.Image)(resources.GetObject("btnSelectTemplate.Values.Image")));
            this.btnSelectTemplate.Values.Text = "";
            this.btnSelectTemplate.Click += new System.EventHandler(this.btnSelectTemplate_Click);
            // 
            // btnEditTemplate
            // 
            this.btnEditTemplate.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnEditTemplate.Location = new System.Drawing.Point(386, 1);
            this.btnEditTemplate.Name = "btnEditTemplate";
            this.btnEditTemplate.Size = new System.Drawing.Size(26, 22);
            this.btnEditTemplate.TabIndex = 100;
            this.btnEditTemplate.Values.Image = ((System.Drawing.Image)(resources.GetObject("btnEditTemplate.Values.Image")));
            this.btnEditTemplate.Values.Text = "";
            this.btnEditTemplate.Click += new System.EventHandler(this.btnEditTemplate_Click);
            // 
            // btnNewTemplate
            // 
            this.btnNewTemplate.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnNewTemplate.Location = new System.Drawing.Point(412, 1);
            this.btnNewTemplate.Name = "btnNewTemplate";
            this.btnNewTemplate.Size = new System.Drawing.Size(26, 22);
            this.btnNewTemplate.TabIndex = 101;
            this.btnNewTemplate.Values.Image = ((System.Drawing.Image)(resources.GetObject("btnNewTemplate.Values.Image")));
            this.btnNewTemplate.Values.Text = "";
            this.btnNewTemplate.Visible = false;
            this.btnNewTemplate.Click += new System.EventHandler(this.btnNewTemplate_Click);
            // 
            // kryptonLabel2
            // 
            this.kryptonLabel2.Dock = System.Windows.Forms.DockStyle.Left;
            this.kryptonLabel2.Location = new System.Drawing.Point(0, 0);
            this.kryptonLabel2.MinimumSize = new System.Drawing.Size(110, 0);
            this.kryptonLabel2.Name = "kryptonLabel2";
            this.kryptonLabel2.Size = new System.Drawing.Size(110, 24);
            this.kryptonLabel2.TabIndex = 1;
            this.kryptonLabel2.Values.Text = "Путь к шаблону";
            // 
            // panelName
            // 
            this.panelName.Controls.Add(this.tbName);
            this.panelName.Controls.Add(this.kryptonLabel1);
            this.panelName.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelName.Location = new System.Drawing.Point(10, 32);
            this.panelName.Margin = new System.Windows.Forms.Padding(100);
            this.panelName.Name = "panelName";
            this.panelName.Size = new System.Drawing.Size(549, 22);
            this.panelName.TabIndex = 5;
            // 
            // tbName
            // 
            this.tbName.AcceptsReturn = true;
            this.tbName.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tbName.Location = new System.Drawing.Point(110, 0);
            this.tbName.Name = "tbName";
            this.tbName.Size = new System.Drawing.Size(439, 23);
            this.tbName.TabIndex = 2;
            this.tbName.TextChanged += new System.EventHandler(this.tbName_TextChanged);
            // 
            // kryptonLabel1
            // 
            this.kryptonLabel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.kryptonLabel1.Location = new System.Drawing.Point(0, 0);
            this.kryptonLabel1.MinimumSize = new System.Drawing.Size(110, 0);
            this.kryptonLabel1.Name = "kryptonLabel1";
            this.kryptonLabel1.Size = new System.Drawing.Size(110, 22);
            this.kryptonLabel1.TabIndex = 1;
            this.kryptonLabel1.Values.Text = "Название отчета  ";
            // 
            // panelGroup
            // 
            this.panelGroup.Controls.Add(this.kryptonPanel6);
            this.panelGroup.Controls.Add(this.label);
            this.panelGroup.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelGroup.Location = new System.Drawing.Point(10, 10);
            this.panelGroup.Margin = new System.Windows.Forms.Padding(100);
            this.panelGroup.Name = "panelGroup";
            this.panelGroup.Size = new System.Drawing.Size(549, 22);
            this.panelGroup.TabIndex = 1;
            // 
            // kryptonPanel6
            // 
            this.kryptonPanel6.Controls.Add(this.tbGroup);
            this.kryptonPanel6.Controls.Add(this.btnSelectGroup);
            this.kryptonPanel6.Dock = System.Windows.Forms.DockStyle.Fill;
            this.kryptonPanel6.Location = new System.Drawing.Point(110, 0);
            this.kryptonPanel6.Name = "kryptonPanel6";
            this.kryptonPanel6.Size = new System.Drawing.Size(439, 22);
            this.kryptonPanel6.TabIndex = 8;
            // 
            // tbGroup
            // 
            this.tbGroup.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tbGroup.Location = new System.Drawing.Point(0, 0);
            this.tbGroup.Name = "tbGroup";
            this.tbGroup.ReadOnly = true;
            this.tbGroup.Size = new System.Drawing.Size(413, 23);
            this.tbGroup.TabIndex = 99;
            this.tbGroup.Tag = "0";
            // 
            // btnSelectGroup
            // 
            this.btnSelectGroup.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnSelectGroup.Location = new System.Drawing.Point(413, 0);
            this.btnSelectGroup.Name = "btnSelectGroup";
            this.btnSelectGroup.Size = new System.Drawing.Size(26, 22);
            this.btnSelectGroup.TabIndex = 1;
            this.btnSelectGroup.Values.Image = ((System.Drawing.Image)(resources.GetObject("btnSelectGroup.Values.Image")));
            this.btnSelectGroup.Values.Text = "...";
            this.btnSelectGroup.Visible = false;
            this.btnSelectGroup.Click += new System.EventHandler(this.btnSelectGroup_Click);
            // 
            // label
            // 
            this.label.Dock = System.Windows.Forms.DockStyle.Left;
            this.label.Location = new System.Drawing.Point(0, 0);
            this.label.MinimumSize = new System.Drawing.Size(110, 0);
            this.label.Name = "label";
            this.label.Size = new System.Drawing.Size(110, 22);
            this.label.TabIndex = 1;
            this.label.Values.Text = "Группа";
            // 
            // kryptonPanel2
            // 
            this.kryptonPanel2.Controls.Add(this.progressBar);
            this.kryptonPanel2.Controls.Add(this.BtnApply);
            this.kryptonPanel2.Controls.Add(this.btnClose);
            this.kryptonPanel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.kryptonPanel2.Location = new System.Drawing.Point(0, 333);
            this.kryptonPanel2.Name = "kryptonPanel2";
            this.kryptonPanel2.Padding = new System.Windows.Forms.Padding(5);
            this.kryptonPanel2.Size = new System.Drawing.Size(569, 36);
            this.kryptonPanel2.TabIndex = 4;
            // 
            // progressBar
            // 
            this.progressBar.Dock = System.Windows.Forms.DockStyle.Fill;
            this.progressBar.Location = new System.Drawing.Point(5, 5);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(379, 26);
            this.progressBar.TabIndex = 2;
            this.progressBar.Visible = false;
            // 
            // BtnApply
            // 
            this.BtnApply.Dock = System.Windows.Forms.DockStyle.Right;
            this.BtnApply.Location = new System.Drawing.Point(384, 5);
            this.BtnApply.Name = "BtnApply";
            this.BtnApply.Size = new System.Drawing.Size(90, 26);
            this.BtnApply.TabIndex = 1;
            this.BtnApply.Values.Text = "Применить";
            this.BtnApply.Click += new System.EventHandler(this.BtnApply_Click);
            // 
            // btnClose
            // 
            this.btnClose.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnClose.Location = new System.Drawing.Point(474, 5);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(90, 26);
            this.btnClose.TabIndex = 0;
            this.btnClose.Values.Text = "Закрыть";
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // openFileDialog
            // 
            this.openFileDialog.Filter = "Файлы MS Excel (*.xls)|*.xls|Файлы MS Excel 2007 (*.xlsx)|*.xlsx|Шаблоны OpenOffice (*.ots) | *.ots|MS Excel с поддержкой макросов (*.xlsm)|*.xlsm";
            this.openFileDialog.Title = "Выберите файл шаблона";
            // 
            // saveFileDialog
            // 
            this.saveFileDialog.CheckPathExists = false;
            this.saveFileDialog.Filter = "Файлы MS Excel (*.xls)|*.xls|Файлы MS Excel 2007 (*.xlsx)|*.xlsx| Шаблоны OpenOffice (*.ots) | *.ots|MS Excel с поддержкой макросов (*.xlsm)|*.xlsm";
            this.saveFileDialog.Title = "Укажите название создаваемого файл шаблона";
            // 
            // ReportEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(569, 369);
            this.Controls.Add(this.kryptonPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.KeyPreview = true;
            this.Name = "ReportEditor";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Описание шаблона";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ReportEditor_FormClosing);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.ReportEditor_KeyUp);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel)).EndInit();
            this.kryptonPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pReportSettings)).EndInit();
            this.pReportSettings.ResumeLayout(false);
            this.pReportSettings.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelDescr)).EndInit();
            this.panelDescr.ResumeLayout(false);
            this.panelDescr.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelExtProp)).EndInit();
            this.panelExtProp.ResumeLayout(false);
            this.panelExtProp.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelSelectTemplate)).EndInit();
            this.panelSelectTemplate.ResumeLayout(false);
            this.panelSelectTemplate.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel7)).EndInit();
            this.kryptonPanel7.ResumeLayout(false);
            this.kryptonPanel7.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelName)).EndInit();
            this.panelName.ResumeLayout(false);
            this.panelName.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelGroup)).EndInit();
            this.panelGroup.ResumeLayout(false);
            this.panelGroup.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel6)).EndInit();
            this.kryptonPanel6.ResumeLayout(false);
            this.kryptonPanel6.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel2)).EndInit();
            this.kryptonPanel2.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel pReportSettings;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel panelDescr;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox tbInfo;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel lDescr;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel panelExtProp;
        private ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown nudPageNum;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel13;
        private ComponentFactory.Krypton.Toolkit.KryptonListBox lbDocMode;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel4;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel panelSelectTemplate;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel7;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox tbTemplateFile;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnSelectTemplate;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel2;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel panelName;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox tbName;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel1;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel panelGroup;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel6;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox tbGroup;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnSelectGroup;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel label;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel2;
        private ComponentFactory.Krypton.Toolkit.KryptonButton BtnApply;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnClose;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnNewTemplate;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnEditTemplate;
        private System.Windows.Forms.SaveFileDialog saveFileDialog;
        private System.Windows.Forms.OpenFileDialog openFileDialog;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnBlobs;
        private System.Windows.Forms.ProgressBar progressBar;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btReportOptions;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbChooseFiders;
        private ComponentFactory.Krypton.Toolkit.KryptonButton kryptonButton1;
    }
}
