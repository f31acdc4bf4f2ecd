namespace ARM
{
    partial class OptionsForm
    {
        /// <summary>
        /// Обязательная переменная конструктора.
        /// </summary>
        private System.ComponentModel.IContainer components = null;


        /// <summary> 
        /// Освободить все используемые ресурсы.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Код, автоматически созданный конструктором форм Windows

        /// <summary>
        /// Требуемый метод для поддержки конструктора - не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.kryptonPanel = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.kryptonPanel1 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.kryptonPanel2 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.cbShowSerial = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.kryptonLabel3 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.btPath = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.edPath = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.cbAutologin = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.cbCache = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.kryptonLabel2 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.cbTreeLevel = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.cbTreeAutoExpand = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.cbTreeAutoRefresh = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.kryptonLabel1 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonPanel3 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.kryptonButton1 = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.dlgPath = new System.Windows.Forms.FolderBrowserDialog();
            this.cbUseLog = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel)).BeginInit();
            this.kryptonPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel1)).BeginInit();
            this.kryptonPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel2)).BeginInit();
            this.kryptonPanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbTreeLevel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel3)).BeginInit();
            this.kryptonPanel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // kryptonPanel
            // 
            this.kryptonPanel.Controls.Add(this.kryptonPanel1);
            this.kryptonPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.kryptonPanel.Location = new System.Drawing.Point(0, 0);
            this.kryptonPanel.Name = "kryptonPanel";
            this.kryptonPanel.Size = new System.Drawing.Size(523, 307);
            this.kryptonPanel.TabIndex = 0;
            // 
            // kryptonPanel1
            // 
            this.kryptonPanel1.Controls.Add(this.kryptonPanel2);
            this.kryptonPanel1.Controls.Add(this.kryptonPanel3);
            this.kryptonPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.kryptonPanel1.Location = new System.Drawing.Point(0, 0);
            this.kryptonPanel1.Name = "kryptonPanel1";
            this.kryptonPanel1.Size = new System.Drawing.Size(523, 307);
            this.kryptonPanel1.TabIndex = 0;
            // 
            // kryptonPanel2
            // 
            this.kryptonPanel2.Controls.Add(this.cbUseLog);
            this.kryptonPanel2.Controls.Add(this.cbShowSerial);
            this.kryptonPanel2.Controls.Add(this.kryptonLabel3);
            this.kryptonPanel2.Controls.Add(this.btPath);
            this.kryptonPanel2.Controls.Add(this.edPath);
            this.kryptonPanel2.Controls.Add(this.cbAutologin);
            this.kryptonPanel2.Controls.Add(this.cbCache);
            this.kryptonPanel2.Controls.Add(this.kryptonLabel2);
            this.kryptonPanel2.Controls.Add(this.cbTreeLevel);
            this.kryptonPanel2.Controls.Add(this.cbTreeAutoExpand);
            this.kryptonPanel2.Controls.Add(this.cbTreeAutoRefresh);
            this.kryptonPanel2.Controls.Add(this.kryptonLabel1);
            this.kryptonPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.kryptonPanel2.Location = new System.Drawing.Point(0, 0);
            this.kryptonPanel2.Name = "kryptonPanel2";
            this.kryptonPanel2.Size = new System.Drawing.Size(523, 271);
            this.kryptonPanel2.TabIndex = 2;
            // 
            // cbShowSerial
            // 
            this.cbShowSerial.Location = new System.Drawing.Point(13, 243);
            this.cbShowSerial.Name = "cbShowSerial";
            this.cbShowSerial.Size = new System.Drawing.Size(383, 20);
            this.cbShowSerial.TabIndex = 17;
            this.cbShowSerial.Values.Text = "Отображать серийные номера счетчиков в дереве точек учета";
            this.cbShowSerial.CheckedChanged += new System.EventHandler(this.cbShowSerial_CheckedChanged);
            // 
            // kryptonLabel3
            // 
            this.kryptonLabel3.Location = new System.Drawing.Point(12, 63);
            this.kryptonLabel3.Name = "kryptonLabel3";
            this.kryptonLabel3.Size = new System.Drawing.Size(299, 20);
            this.kryptonLabel3.TabIndex = 9;
            this.kryptonLabel3.Values.Text = "Каталог для сохранения сгенерированных отчетов";
            // 
            // btPath
            // 
            this.btPath.Location = new System.Drawing.Point(449, 86);
            this.btPath.Name = "btPath";
            this.btPath.Size = new System.Drawing.Size(59, 25);
            this.btPath.TabIndex = 8;
            this.btPath.Values.Text = "Выбрать";
            this.btPath.Click += new System.EventHandler(this.btPath_Click);
            // 
            // edPath
            // 
            this.edPath.Location = new System.Drawing.Point(12, 87);
            this.edPath.Name = "edPath";
            this.edPath.Size = new System.Drawing.Size(434, 23);
            this.edPath.TabIndex = 7;
            // 
            // cbAutologin
            // 
            this.cbAutologin.Location = new System.Drawing.Point(13, 12);
            this.cbAutologin.Name = "cbAutologin";
            this.cbAutologin.Size = new System.Drawing.Size(83, 20);
            this.cbAutologin.TabIndex = 6;
            this.cbAutologin.Values.Text = "Автологин";
            this.cbAutologin.CheckedChanged += new System.EventHandler(this.cbAutologin_CheckedChanged);
            // 
            // cbCache
            // 
            this.cbCache.Location = new System.Drawing.Point(13, 37);
            this.cbCache.Name = "cbCache";
            this.cbCache.Size = new System.Drawing.Size(262, 20);
            this.cbCache.TabIndex = 5;
            this.cbCache.Values.Text = "Кэширование отчетов, хранящихся в базе";
            this.cbCache.CheckedChanged += new System.EventHandler(this.cbCache_CheckedChanged);
            // 
            // kryptonLabel2
            // 
            this.kryptonLabel2.Location = new System.Drawing.Point(55, 217);
            this.kryptonLabel2.Name = "kryptonLabel2";
            this.kryptonLabel2.Size = new System.Drawing.Size(191, 20);
            this.kryptonLabel2.TabIndex = 4;
            this.kryptonLabel2.Values.Text = "Максимальный уровень дерева";
            // 
            // cbTreeLevel
            // 
            this.cbTreeLevel.DropDownHeight = 100;
            this.cbTreeLevel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbTreeLevel.DropDownWidth = 20;
            this.cbTreeLevel.Items.AddRange(new object[] {
            "2",
            "3"});
            this.cbTreeLevel.Location = new System.Drawing.Point(13, 215);
            this.cbTreeLevel.Name = "cbTreeLevel";
            this.cbTreeLevel.Size = new System.Drawing.Size(36, 21);
            this.cbTreeLevel.TabIndex = 3;
            this.cbTreeLevel.SelectedIndexChanged += new System.EventHandler(this.cbTreeLevel_SelectedIndexChanged);
            // 
            // cbTreeAutoExpand
            // 
            this.cbTreeAutoExpand.Location = new System.Drawing.Point(13, 189);
            this.cbTreeAutoExpand.Name = "cbTreeAutoExpand";
            this.cbTreeAutoExpand.Size = new System.Drawing.Size(242, 20);
            this.cbTreeAutoExpand.TabIndex = 2;
            this.cbTreeAutoExpand.Values.Text = "Автоматически разворачивать дерево";
            this.cbTreeAutoExpand.CheckedChanged += new System.EventHandler(this.cbTreeAutoExpand_CheckedChanged);
            // 
            // cbTreeAutoRefresh
            // 
            this.cbTreeAutoRefresh.Location = new System.Drawing.Point(13, 164);
            this.cbTreeAutoRefresh.Name = "cbTreeAutoRefresh";
            this.cbTreeAutoRefresh.Size = new System.Drawing.Size(119, 20);
            this.cbTreeAutoRefresh.TabIndex = 1;
            this.cbTreeAutoRefresh.Values.Text = "Автообновление";
            this.cbTreeAutoRefresh.CheckedChanged += new System.EventHandler(this.cbTreeAutoRefresh_CheckedChanged);
            // 
            // kryptonLabel1
            // 
            this.kryptonLabel1.Location = new System.Drawing.Point(13, 142);
            this.kryptonLabel1.Name = "kryptonLabel1";
            this.kryptonLabel1.Size = new System.Drawing.Size(115, 16);
            this.kryptonLabel1.StateNormal.ShortText.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.kryptonLabel1.StateNormal.ShortText.ImageStyle = ComponentFactory.Krypton.Toolkit.PaletteImageStyle.Inherit;
            this.kryptonLabel1.StateNormal.ShortText.Trim = ((ComponentFactory.Krypton.Toolkit.PaletteTextTrim)(-1));
            this.kryptonLabel1.TabIndex = 0;
            this.kryptonLabel1.Values.Text = "Параметры дерева";
            // 
            // kryptonPanel3
            // 
            this.kryptonPanel3.Controls.Add(this.kryptonButton1);
            this.kryptonPanel3.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.kryptonPanel3.Location = new System.Drawing.Point(0, 271);
            this.kryptonPanel3.Name = "kryptonPanel3";
            this.kryptonPanel3.Padding = new System.Windows.Forms.Padding(5);
            this.kryptonPanel3.Size = new System.Drawing.Size(523, 36);
            this.kryptonPanel3.TabIndex = 1;
            // 
            // kryptonButton1
            // 
            this.kryptonButton1.Dock = System.Windows.Forms.DockStyle.Right;
            this.kryptonButton1.Location = new System.Drawing.Point(416, 5);
            this.kryptonButton1.Name = "kryptonButton1";
            this.kryptonButton1.Size = new System.Drawing.Size(102, 26);
            this.kryptonButton1.TabIndex = 0;
            this.kryptonButton1.Values.Text = "ОК";
            this.kryptonButton1.Click += new System.EventHandler(this.kryptonButton1_Click);
            // 
            // dlgPath
            // 
            // 
            // cbUseLog
            // 
            this.cbUseLog.Location = new System.Drawing.Point(12, 116);
            this.cbUseLog.Name = "cbUseLog";
            this.cbUseLog.Size = new System.Drawing.Size(122, 20);
            this.cbUseLog.TabIndex = 18;
            this.cbUseLog.Values.Text = "Вести лог работы";
            this.cbUseLog.CheckedChanged += new System.EventHandler(this.cbUseLog_CheckedChanged);
            // 
            // OptionsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(523, 307);
            this.Controls.Add(this.kryptonPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.KeyPreview = true;
            this.Name = "OptionsForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Настройки";
            this.Load += new System.EventHandler(this.OptionsForm_Load);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OptionsForm_KeyUp);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel)).EndInit();
            this.kryptonPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel1)).EndInit();
            this.kryptonPanel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel2)).EndInit();
            this.kryptonPanel2.ResumeLayout(false);
            this.kryptonPanel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbTreeLevel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel3)).EndInit();
            this.kryptonPanel3.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel1;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel3;
        private ComponentFactory.Krypton.Toolkit.KryptonButton kryptonButton1;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel2;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btPath;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox edPath;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbAutologin;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbCache;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel2;
        private ComponentFactory.Krypton.Toolkit.KryptonComboBox cbTreeLevel;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbTreeAutoExpand;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbTreeAutoRefresh;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel1;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel3;
        public System.Windows.Forms.FolderBrowserDialog dlgPath;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbShowSerial;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbUseLog;
    }
}
