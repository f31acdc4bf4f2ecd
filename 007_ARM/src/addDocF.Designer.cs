namespace ARM
{
    partial class addDocF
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(addDocF));
            this.toolMenu = new System.Windows.Forms.ToolStrip();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.btSaveDoc = new System.Windows.Forms.ToolStripButton();
            this.btCancelDoc = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.btLoadImage = new System.Windows.Forms.ToolStripButton();
            this.panH = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.cbAct = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.kryptonWrapLabel2 = new ComponentFactory.Krypton.Toolkit.KryptonWrapLabel();
            this.edNum = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.kryptonWrapLabel1 = new ComponentFactory.Krypton.Toolkit.KryptonWrapLabel();
            this.edName = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.lbName = new ComponentFactory.Krypton.Toolkit.KryptonWrapLabel();
            this.pic = new System.Windows.Forms.PictureBox();
            this.edDate = new ComponentFactory.Krypton.Toolkit.KryptonDateTimePicker();
            this.toolMenu.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panH)).BeginInit();
            this.panH.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pic)).BeginInit();
            this.SuspendLayout();
            // 
            // toolMenu
            // 
            this.toolMenu.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.toolMenu.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripSeparator3,
            this.btSaveDoc,
            this.btCancelDoc,
            this.toolStripSeparator4,
            this.btLoadImage});
            this.toolMenu.Location = new System.Drawing.Point(0, 0);
            this.toolMenu.Name = "toolMenu";
            this.toolMenu.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.toolMenu.Size = new System.Drawing.Size(652, 25);
            this.toolMenu.TabIndex = 6;
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.AutoSize = false;
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(20, 22);
            // 
            // btSaveDoc
            // 
            this.btSaveDoc.Enabled = false;
            this.btSaveDoc.Image = ((System.Drawing.Image)(resources.GetObject("btSaveDoc.Image")));
            this.btSaveDoc.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btSaveDoc.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btSaveDoc.Name = "btSaveDoc";
            this.btSaveDoc.Size = new System.Drawing.Size(23, 22);
            this.btSaveDoc.ToolTipText = "Зберегти";
            this.btSaveDoc.Click += new System.EventHandler(this.btSaveDoc_Click);
            // 
            // btCancelDoc
            // 
            this.btCancelDoc.Image = ((System.Drawing.Image)(resources.GetObject("btCancelDoc.Image")));
            this.btCancelDoc.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btCancelDoc.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btCancelDoc.Name = "btCancelDoc";
            this.btCancelDoc.Size = new System.Drawing.Size(23, 22);
            this.btCancelDoc.ToolTipText = "Відмінити";
            this.btCancelDoc.Click += new System.EventHandler(this.btCancelDoc_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.AutoSize = false;
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(20, 22);
            // 
            // btLoadImage
            // 
            this.btLoadImage.Image = global::ARM.Properties.Resources.Prop;
            this.btLoadImage.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btLoadImage.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btLoadImage.Name = "btLoadImage";
            this.btLoadImage.Size = new System.Drawing.Size(23, 22);
            this.btLoadImage.ToolTipText = "Завантажити фото/документ";
            this.btLoadImage.Click += new System.EventHandler(this.btLoadImage_Click);
            // 
            // panH
            // 
            this.panH.Controls.Add(this.edDate);
            this.panH.Controls.Add(this.cbAct);
            this.panH.Controls.Add(this.kryptonWrapLabel2);
            this.panH.Controls.Add(this.edNum);
            this.panH.Controls.Add(this.kryptonWrapLabel1);
            this.panH.Controls.Add(this.edName);
            this.panH.Controls.Add(this.lbName);
            this.panH.Controls.Add(this.pic);
            this.panH.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panH.Location = new System.Drawing.Point(0, 25);
            this.panH.Name = "panH";
            this.panH.Size = new System.Drawing.Size(652, 378);
            this.panH.TabIndex = 7;
            // 
            // cbAct
            // 
            this.cbAct.Location = new System.Drawing.Point(12, 187);
            this.cbAct.Name = "cbAct";
            this.cbAct.Size = new System.Drawing.Size(84, 20);
            this.cbAct.TabIndex = 16;
            this.cbAct.Values.Text = "Активність";
            this.cbAct.TextChanged += new System.EventHandler(this.edName_TextChanged);
            // 
            // kryptonWrapLabel2
            // 
            this.kryptonWrapLabel2.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.kryptonWrapLabel2.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(30)))), ((int)(((byte)(57)))), ((int)(((byte)(91)))));
            this.kryptonWrapLabel2.Location = new System.Drawing.Point(12, 128);
            this.kryptonWrapLabel2.Name = "kryptonWrapLabel2";
            this.kryptonWrapLabel2.Size = new System.Drawing.Size(32, 15);
            this.kryptonWrapLabel2.Text = "Дата";
            // 
            // edNum
            // 
            this.edNum.Location = new System.Drawing.Point(12, 95);
            this.edNum.Name = "edNum";
            this.edNum.Size = new System.Drawing.Size(243, 23);
            this.edNum.TabIndex = 11;
            this.edNum.TextChanged += new System.EventHandler(this.edName_TextChanged);
            // 
            // kryptonWrapLabel1
            // 
            this.kryptonWrapLabel1.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.kryptonWrapLabel1.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(30)))), ((int)(((byte)(57)))), ((int)(((byte)(91)))));
            this.kryptonWrapLabel1.Location = new System.Drawing.Point(12, 75);
            this.kryptonWrapLabel1.Name = "kryptonWrapLabel1";
            this.kryptonWrapLabel1.Size = new System.Drawing.Size(45, 15);
            this.kryptonWrapLabel1.Text = "Номер";
            // 
            // edName
            // 
            this.edName.Location = new System.Drawing.Point(12, 40);
            this.edName.Name = "edName";
            this.edName.Size = new System.Drawing.Size(243, 23);
            this.edName.TabIndex = 8;
            this.edName.TextChanged += new System.EventHandler(this.edName_TextChanged);
            // 
            // lbName
            // 
            this.lbName.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.lbName.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(30)))), ((int)(((byte)(57)))), ((int)(((byte)(91)))));
            this.lbName.Location = new System.Drawing.Point(12, 20);
            this.lbName.Name = "lbName";
            this.lbName.Size = new System.Drawing.Size(39, 15);
            this.lbName.Text = "Назва";
            // 
            // pic
            // 
            this.pic.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pic.BackColor = System.Drawing.Color.Transparent;
            this.pic.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.pic.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pic.ErrorImage = null;
            this.pic.InitialImage = ((System.Drawing.Image)(resources.GetObject("pic.InitialImage")));
            this.pic.Location = new System.Drawing.Point(272, 2);
            this.pic.Name = "pic";
            this.pic.Size = new System.Drawing.Size(378, 373);
            this.pic.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pic.TabIndex = 1;
            this.pic.TabStop = false;
            this.pic.Paint += new System.Windows.Forms.PaintEventHandler(this.pic_Paint);
            // 
            // edDate
            // 
            this.edDate.CalendarTodayDate = new System.DateTime(((long)(0)));
            this.edDate.CalendarTodayText = "Сегодня:";
            this.edDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.edDate.Location = new System.Drawing.Point(12, 146);
            this.edDate.Name = "edDate";
            this.edDate.Size = new System.Drawing.Size(103, 21);
            this.edDate.TabIndex = 64;
            // 
            // addDocF
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(652, 403);
            this.Controls.Add(this.panH);
            this.Controls.Add(this.toolMenu);
            this.MinimumSize = new System.Drawing.Size(340, 280);
            this.Name = "addDocF";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Додати документ";
            this.Load += new System.EventHandler(this.addDocF_Load);
            this.toolMenu.ResumeLayout(false);
            this.toolMenu.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panH)).EndInit();
            this.panH.ResumeLayout(false);
            this.panH.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pic)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public System.Windows.Forms.ToolStrip toolMenu;
        public System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        public System.Windows.Forms.ToolStripButton btSaveDoc;
        public System.Windows.Forms.ToolStripButton btCancelDoc;
        public System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        public System.Windows.Forms.ToolStripButton btLoadImage;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel panH;
        private System.Windows.Forms.PictureBox pic;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox edName;
        private ComponentFactory.Krypton.Toolkit.KryptonWrapLabel lbName;
        private ComponentFactory.Krypton.Toolkit.KryptonWrapLabel kryptonWrapLabel2;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox edNum;
        private ComponentFactory.Krypton.Toolkit.KryptonWrapLabel kryptonWrapLabel1;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbAct;
        private ComponentFactory.Krypton.Toolkit.KryptonDateTimePicker edDate;
    }
}
