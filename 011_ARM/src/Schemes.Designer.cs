namespace ARM
{
    partial class Schemes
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Schemes));
            this.kryptonPanel = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.kscMain = new ComponentFactory.Krypton.Toolkit.KryptonSplitContainer();
            this.tvSchems = new System.Windows.Forms.TreeView();
            this.cmsTreeActions = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmiGroupNew = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiGroupEdit = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiGroupDel = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiAddScheme = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiEditScheme = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiDelScheme = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiEditElem = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiDelElem = new System.Windows.Forms.ToolStripMenuItem();
            this.icons = new System.Windows.Forms.ImageList(this.components);
            this.kryptonPanel1 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
            this.panelImage = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.pbScheme = new System.Windows.Forms.PictureBox();
            this.tsImage = new System.Windows.Forms.ToolStrip();
            this.tsbtnEdit = new System.Windows.Forms.ToolStripButton();
            this.tsbtnMove = new System.Windows.Forms.ToolStripButton();
            this.tsbtnLoadImg = new System.Windows.Forms.ToolStripButton();
            this.tscbScope = new System.Windows.Forms.ToolStripComboBox();
            this.kryptonPanel3 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.openImageDialog = new System.Windows.Forms.OpenFileDialog();
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.tsMain = new System.Windows.Forms.ToolStrip();
            this.tsbtnRefreshTree = new System.Windows.Forms.ToolStripButton();
            this.tsbtnRefreshTreeAuto = new System.Windows.Forms.ToolStripButton();
            this.tsbtnShowTree = new System.Windows.Forms.ToolStripButton();
            this.tsbtnFullscreen = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbtnAddSomething = new System.Windows.Forms.ToolStripButton();
            this.tsbtnEditSomething = new System.Windows.Forms.ToolStripButton();
            this.tsbtnDelSomething = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.refreshTimer = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel)).BeginInit();
            this.kryptonPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kscMain)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.kscMain.Panel1)).BeginInit();
            this.kscMain.Panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kscMain.Panel2)).BeginInit();
            this.kscMain.Panel2.SuspendLayout();
            this.cmsTreeActions.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel1)).BeginInit();
            this.kryptonPanel1.SuspendLayout();
            this.toolStripContainer1.ContentPanel.SuspendLayout();
            this.toolStripContainer1.TopToolStripPanel.SuspendLayout();
            this.toolStripContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelImage)).BeginInit();
            this.panelImage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbScheme)).BeginInit();
            this.tsImage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel3)).BeginInit();
            this.tsMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // kryptonPanel
            // 
            this.kryptonPanel.Controls.Add(this.kscMain);
            this.kryptonPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.kryptonPanel.Location = new System.Drawing.Point(0, 31);
            this.kryptonPanel.Name = "kryptonPanel";
            this.kryptonPanel.Size = new System.Drawing.Size(839, 439);
            this.kryptonPanel.TabIndex = 0;
            // 
            // kscMain
            // 
            this.kscMain.ContainerBackStyle = (ComponentFactory.Krypton.Toolkit.PaletteBackStyle)44;
            this.kscMain.Cursor = System.Windows.Forms.Cursors.Default;
            this.kscMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.kscMain.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.kscMain.Location = new System.Drawing.Point(0, 0);
            this.kscMain.Name = "kscMain";
            // 
            // kscMain.Panel1
            // 
            this.kscMain.Panel1.Controls.Add(this.tvSchems);
            this.kscMain.Panel1.Padding = new System.Windows.Forms.Padding(5);
            this.kscMain.Panel1MinSize = 0;
            // 
            // kscMain.Panel2
            // 
            this.kscMain.Panel2.Controls.Add(this.kryptonPanel1);
            this.kscMain.SeparatorStyle = (ComponentFactory.Krypton.Toolkit.SeparatorStyle)1;
            this.kscMain.Size = new System.Drawing.Size(839, 439);
            this.kscMain.SplitterDistance = 268;
            this.kscMain.TabIndex = 1;
            // 
            // tvSchems
            // 
            this.tvSchems.ContextMenuStrip = this.cmsTreeActions;
            this.tvSchems.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvSchems.ImageIndex = 0;
            this.tvSchems.ImageList = this.icons;
            this.tvSchems.Location = new System.Drawing.Point(5, 5);
            this.tvSchems.Name = "tvSchems";
            this.tvSchems.SelectedImageIndex = 0;
            this.tvSchems.Size = new System.Drawing.Size(258, 429);
            this.tvSchems.TabIndex = 5;
            this.tvSchems.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvSchems_AfterSelect);
            // 
            // cmsTreeActions
            // 
            this.cmsTreeActions.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.cmsTreeActions.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiGroupNew,
            this.tsmiGroupEdit,
            this.tsmiGroupDel,
            this.tsmiAddScheme,
            this.tsmiEditScheme,
            this.tsmiDelScheme,
            this.tsmiEditElem,
            this.tsmiDelElem});
            this.cmsTreeActions.Name = "contextMenuStrip1";
            this.cmsTreeActions.Size = new System.Drawing.Size(204, 180);
            this.cmsTreeActions.Opening += new System.ComponentModel.CancelEventHandler(this.cmsTreeActions_Opening);
            // 
            // tsmiGroupNew
            // 
            this.tsmiGroupNew.Image = global::ARM.Properties.Resources.folder_add;
            this.tsmiGroupNew.Name = "tsmiGroupNew";
            this.tsmiGroupNew.Size = new System.Drawing.Size(203, 22);
            this.tsmiGroupNew.Text = "Добавить группу";
            this.tsmiGroupNew.Click += new System.EventHandler(this.tsmiGroupNew_Click);
            // 
            // tsmiGroupEdit
            // 
            this.tsmiGroupEdit.Image = ((System.Drawing.Image)(resources.GetObject("tsmiGroupEdit.Image")));
            this.tsmiGroupEdit.Name = "tsmiGroupEdit";
            this.tsmiGroupEdit.Size = new System.Drawing.Size(203, 22);
            this.tsmiGroupEdit.Text = "Редактировать группу";
            this.tsmiGroupEdit.Click += new System.EventHandler(this.tsmiGroupEditor_Click);
            // 
            // tsmiGroupDel
            // 
            this.tsmiGroupDel.Image = global::ARM.Properties.Resources.folder_delete;
            this.tsmiGroupDel.Name = "tsmiGroupDel";
            this.tsmiGroupDel.Size = new System.Drawing.Size(203, 22);
            this.tsmiGroupDel.Text = "Удалить группу";
            this.tsmiGroupDel.Click += new System.EventHandler(this.tsmiGroupDel_Click);
            // 
            // tsmiAddScheme
            // 
            this.tsmiAddScheme.Image = ((System.Drawing.Image)(resources.GetObject("tsmiAddScheme.Image")));
            this.tsmiAddScheme.Name = "tsmiAddScheme";
            this.tsmiAddScheme.Size = new System.Drawing.Size(203, 22);
            this.tsmiAddScheme.Text = "Добавть схему";
            this.tsmiAddScheme.Click += new System.EventHandler(this.tsmiAddScheme_Click);
            // 
            // tsmiEditScheme
            // 
            this.tsmiEditScheme.Image = ((System.Drawing.Image)(resources.GetObject("tsmiEditScheme.Image")));
            this.tsmiEditScheme.Name = "tsmiEditScheme";
            this.tsmiEditScheme.Size = new System.Drawing.Size(203, 22);
            this.tsmiEditScheme.Text = "Редактировать схему";
            this.tsmiEditScheme.Click += new System.EventHandler(this.tsmiEditScheme_Click);
            // 
            // tsmiDelScheme
            // 
            this.tsmiDelScheme.Image = ((System.Drawing.Image)(resources.GetObject("tsmiDelScheme.Image")));
            this.tsmiDelScheme.Name = "tsmiDelScheme";
            this.tsmiDelScheme.Size = new System.Drawing.Size(203, 22);
            this.tsmiDelScheme.Text = "Удалить схему";
            this.tsmiDelScheme.Click += new System.EventHandler(this.tsmiDelScheme_Click);
            // 
            // tsmiEditElem
            // 
            this.tsmiEditElem.Image = global::ARM.Properties.Resources.plugin_edit;
            this.tsmiEditElem.Name = "tsmiEditElem";
            this.tsmiEditElem.Size = new System.Drawing.Size(203, 22);
            this.tsmiEditElem.Text = "Редактировать элемент";
            this.tsmiEditElem.Click += new System.EventHandler(this.tsmiEditElem_Click);
            // 
            // tsmiDelElem
            // 
            this.tsmiDelElem.Image = ((System.Drawing.Image)(resources.GetObject("tsmiDelElem.Image")));
            this.tsmiDelElem.Name = "tsmiDelElem";
            this.tsmiDelElem.Size = new System.Drawing.Size(203, 22);
            this.tsmiDelElem.Text = "Удалить элемент";
            this.tsmiDelElem.Click += new System.EventHandler(this.tsmiDelElem_Click);
            // 
            // icons
            // 
            this.icons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("icons.ImageStream")));
            this.icons.TransparentColor = System.Drawing.Color.Transparent;
            this.icons.Images.SetKeyName(0, "folder.png");
            this.icons.Images.SetKeyName(1, "folder_add.png");
            this.icons.Images.SetKeyName(2, "folder_edit.png");
            this.icons.Images.SetKeyName(3, "folder_delete.png");
            this.icons.Images.SetKeyName(4, "layout.png");
            this.icons.Images.SetKeyName(5, "layout_add.png");
            this.icons.Images.SetKeyName(6, "layout_edit.png");
            this.icons.Images.SetKeyName(7, "layout_delete.png");
            this.icons.Images.SetKeyName(8, "plugin.png");
            this.icons.Images.SetKeyName(9, "plugin_add.png");
            this.icons.Images.SetKeyName(10, "plugin_edit.png");
            this.icons.Images.SetKeyName(11, "plugin_delete.png");
            // 
            // kryptonPanel1
            // 
            this.kryptonPanel1.AutoScroll = true;
            this.kryptonPanel1.Controls.Add(this.toolStripContainer1);
            this.kryptonPanel1.Controls.Add(this.kryptonPanel3);
            this.kryptonPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.kryptonPanel1.Location = new System.Drawing.Point(0, 0);
            this.kryptonPanel1.Name = "kryptonPanel1";
            this.kryptonPanel1.PanelBackStyle = (ComponentFactory.Krypton.Toolkit.PaletteBackStyle)19;
            this.kryptonPanel1.Size = new System.Drawing.Size(566, 439);
            this.kryptonPanel1.TabIndex = 0;
            // 
            // toolStripContainer1
            // 
            // 
            // toolStripContainer1.ContentPanel
            // 
            this.toolStripContainer1.ContentPanel.BackColor = System.Drawing.Color.Transparent;
            this.toolStripContainer1.ContentPanel.Controls.Add(this.panelImage);
            this.toolStripContainer1.ContentPanel.Size = new System.Drawing.Size(566, 414);
            this.toolStripContainer1.ContentPanel.Load += new System.EventHandler(this.toolStripContainer1_ContentPanel_Load);
            this.toolStripContainer1.ContentPanel.Click += new System.EventHandler(this.toolStripContainer1_ContentPanel_Click);
            this.toolStripContainer1.ContentPanel.MouseClick += new System.Windows.Forms.MouseEventHandler(this.toolStripContainer1_ContentPanel_MouseClick);
            this.toolStripContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolStripContainer1.Location = new System.Drawing.Point(0, 0);
            this.toolStripContainer1.Name = "toolStripContainer1";
            this.toolStripContainer1.Size = new System.Drawing.Size(566, 439);
            this.toolStripContainer1.TabIndex = 3;
            this.toolStripContainer1.Text = "toolStripContainer1";
            // 
            // toolStripContainer1.TopToolStripPanel
            // 
            this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.tsImage);
            // 
            // panelImage
            // 
            this.panelImage.AutoScroll = true;
            this.panelImage.Controls.Add(this.pbScheme);
            this.panelImage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelImage.Location = new System.Drawing.Point(0, 0);
            this.panelImage.Name = "panelImage";
            this.panelImage.PanelBackStyle = (ComponentFactory.Krypton.Toolkit.PaletteBackStyle)19;
            this.panelImage.Size = new System.Drawing.Size(566, 414);
            this.panelImage.TabIndex = 1;
            // 
            // pbScheme
            // 
            this.pbScheme.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pbScheme.Location = new System.Drawing.Point(0, 0);
            this.pbScheme.Name = "pbScheme";
            this.pbScheme.Size = new System.Drawing.Size(0, 0);
            this.pbScheme.TabIndex = 0;
            this.pbScheme.TabStop = false;
            this.pbScheme.Paint += new System.Windows.Forms.PaintEventHandler(this.pbScheme_Paint);
            this.pbScheme.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pbScheme_MouseDown);
            this.pbScheme.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pbScheme_MouseMove);
            this.pbScheme.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pbScheme_MouseUp);
            // 
            // tsImage
            // 
            this.tsImage.Dock = System.Windows.Forms.DockStyle.None;
            this.tsImage.Enabled = false;
            this.tsImage.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.tsImage.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbtnEdit,
            this.tsbtnMove,
            this.tsbtnLoadImg,
            this.tscbScope});
            this.tsImage.Location = new System.Drawing.Point(3, 0);
            this.tsImage.Name = "tsImage";
            this.tsImage.Size = new System.Drawing.Size(158, 25);
            this.tsImage.TabIndex = 1;
            this.tsImage.Text = "toolStrip1";
            this.tsImage.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.tsImage_ItemClicked);
            this.tsImage.MouseClick += new System.Windows.Forms.MouseEventHandler(this.tsImage_MouseClick);
            // 
            // tsbtnEdit
            // 
            this.tsbtnEdit.CheckOnClick = true;
            this.tsbtnEdit.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbtnEdit.Image = global::ARM.Properties.Resources.select;
            this.tsbtnEdit.ImageTransparentColor = System.Drawing.Color.White;
            this.tsbtnEdit.Name = "tsbtnEdit";
            this.tsbtnEdit.Size = new System.Drawing.Size(23, 22);
            this.tsbtnEdit.Text = "Создание нового элемента схемы";
            this.tsbtnEdit.CheckedChanged += new System.EventHandler(this.tsbtnEdit_CheckedChanged);
            // 
            // tsbtnMove
            // 
            this.tsbtnMove.CheckOnClick = true;
            this.tsbtnMove.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbtnMove.Image = ((System.Drawing.Image)(resources.GetObject("tsbtnMove.Image")));
            this.tsbtnMove.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbtnMove.Name = "tsbtnMove";
            this.tsbtnMove.Size = new System.Drawing.Size(23, 22);
            this.tsbtnMove.CheckedChanged += new System.EventHandler(this.tsbtnMove_CheckedChanged);
            // 
            // tsbtnLoadImg
            // 
            this.tsbtnLoadImg.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbtnLoadImg.Image = global::ARM.Properties.Resources.fileopen;
            this.tsbtnLoadImg.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbtnLoadImg.Name = "tsbtnLoadImg";
            this.tsbtnLoadImg.Size = new System.Drawing.Size(23, 22);
            this.tsbtnLoadImg.Text = "Выбрать новое изображение для схемы";
            this.tsbtnLoadImg.Click += new System.EventHandler(this.tsbtnLoadImg_Click);
            // 
            // tscbScope
            // 
            this.tscbScope.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.tscbScope.Items.AddRange(new object[] {
            "50%",
            "100%",
            "200%",
            "400%"});
            this.tscbScope.Name = "tscbScope";
            this.tscbScope.Size = new System.Drawing.Size(75, 25);
            this.tscbScope.SelectedIndexChanged += new System.EventHandler(this.tscbScope_SelectedIndexChanged);
            // 
            // kryptonPanel3
            // 
            this.kryptonPanel3.AutoSize = true;
            this.kryptonPanel3.Dock = System.Windows.Forms.DockStyle.Top;
            this.kryptonPanel3.Location = new System.Drawing.Point(0, 0);
            this.kryptonPanel3.Name = "kryptonPanel3";
            this.kryptonPanel3.Size = new System.Drawing.Size(566, 0);
            this.kryptonPanel3.TabIndex = 2;
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // openImageDialog
            // 
            this.openImageDialog.Filter = "Изображения|*.gif;*.jpg;*.jpeg;*.bmp;*.wmf;*.png";
            // 
            // treeView1
            // 
            this.treeView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeView1.LineColor = System.Drawing.Color.Empty;
            this.treeView1.Location = new System.Drawing.Point(10, 10);
            this.treeView1.Name = "treeView1";
            this.treeView1.Size = new System.Drawing.Size(246, 273);
            this.treeView1.TabIndex = 5;
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(16, 17);
            this.toolStripStatusLabel1.Text = "   ";
            // 
            // tsMain
            // 
            this.tsMain.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.tsMain.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.tsMain.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.tsMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbtnRefreshTree,
            this.tsbtnRefreshTreeAuto,
            this.tsbtnShowTree,
            this.tsbtnFullscreen,
            this.toolStripSeparator3,
            this.tsbtnAddSomething,
            this.tsbtnEditSomething,
            this.tsbtnDelSomething,
            this.toolStripSeparator4});
            this.tsMain.Location = new System.Drawing.Point(0, 0);
            this.tsMain.Name = "tsMain";
            this.tsMain.Size = new System.Drawing.Size(839, 31);
            this.tsMain.TabIndex = 4;
            // 
            // tsbtnRefreshTree
            // 
            this.tsbtnRefreshTree.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbtnRefreshTree.Image = ((System.Drawing.Image)(resources.GetObject("tsbtnRefreshTree.Image")));
            this.tsbtnRefreshTree.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbtnRefreshTree.Name = "tsbtnRefreshTree";
            this.tsbtnRefreshTree.Size = new System.Drawing.Size(28, 28);
            this.tsbtnRefreshTree.Text = "Обновить";
            this.tsbtnRefreshTree.Click += new System.EventHandler(this.tsbtnRefreshTree_Click_1);
            // 
            // tsbtnRefreshTreeAuto
            // 
            this.tsbtnRefreshTreeAuto.CheckOnClick = true;
            this.tsbtnRefreshTreeAuto.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbtnRefreshTreeAuto.Image = ((System.Drawing.Image)(resources.GetObject("tsbtnRefreshTreeAuto.Image")));
            this.tsbtnRefreshTreeAuto.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbtnRefreshTreeAuto.Name = "tsbtnRefreshTreeAuto";
            this.tsbtnRefreshTreeAuto.Size = new System.Drawing.Size(28, 28);
            this.tsbtnRefreshTreeAuto.Text = "Автоматически обновлять";
            this.tsbtnRefreshTreeAuto.CheckStateChanged += new System.EventHandler(this.tsbtnRefreshTreeAuto_CheckStateChanged);
            // 
            // tsbtnShowTree
            // 
            this.tsbtnShowTree.Checked = true;
            this.tsbtnShowTree.CheckOnClick = true;
            this.tsbtnShowTree.CheckState = System.Windows.Forms.CheckState.Checked;
            this.tsbtnShowTree.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbtnShowTree.Image = ((System.Drawing.Image)(resources.GetObject("tsbtnShowTree.Image")));
            this.tsbtnShowTree.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbtnShowTree.Name = "tsbtnShowTree";
            this.tsbtnShowTree.Size = new System.Drawing.Size(28, 28);
            this.tsbtnShowTree.Text = "Отображать дерево";
            this.tsbtnShowTree.CheckStateChanged += new System.EventHandler(this.tsbtnShowTree_CheckStateChanged);
            // 
            // tsbtnFullscreen
            // 
            this.tsbtnFullscreen.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbtnFullscreen.Image = global::ARM.Properties.Resources.application_get;
            this.tsbtnFullscreen.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbtnFullscreen.Name = "tsbtnFullscreen";
            this.tsbtnFullscreen.Size = new System.Drawing.Size(28, 28);
            this.tsbtnFullscreen.Text = "На весь экран";
            this.tsbtnFullscreen.Click += new System.EventHandler(this.tsbtnFullscreen_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 31);
            // 
            // tsbtnAddSomething
            // 
            this.tsbtnAddSomething.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbtnAddSomething.Image = ((System.Drawing.Image)(resources.GetObject("tsbtnAddSomething.Image")));
            this.tsbtnAddSomething.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbtnAddSomething.Name = "tsbtnAddSomething";
            this.tsbtnAddSomething.Size = new System.Drawing.Size(28, 28);
            this.tsbtnAddSomething.Text = "Добавить";
            this.tsbtnAddSomething.Click += new System.EventHandler(this.tsbtnAddSomething_Click);
            // 
            // tsbtnEditSomething
            // 
            this.tsbtnEditSomething.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbtnEditSomething.Image = ((System.Drawing.Image)(resources.GetObject("tsbtnEditSomething.Image")));
            this.tsbtnEditSomething.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbtnEditSomething.Name = "tsbtnEditSomething";
            this.tsbtnEditSomething.Size = new System.Drawing.Size(28, 28);
            this.tsbtnEditSomething.Text = "Редактировать";
            this.tsbtnEditSomething.Click += new System.EventHandler(this.tsbtnEditSomething_Click);
            // 
            // tsbtnDelSomething
            // 
            this.tsbtnDelSomething.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbtnDelSomething.Image = ((System.Drawing.Image)(resources.GetObject("tsbtnDelSomething.Image")));
            this.tsbtnDelSomething.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbtnDelSomething.Name = "tsbtnDelSomething";
            this.tsbtnDelSomething.Size = new System.Drawing.Size(28, 28);
            this.tsbtnDelSomething.Text = "Удалить";
            this.tsbtnDelSomething.Click += new System.EventHandler(this.tsbtnDelSomething_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 31);
            // 
            // refreshTimer
            // 
            this.refreshTimer.Interval = 5000;
            this.refreshTimer.Tick += new System.EventHandler(this.refreshTimer_Tick);
            // 
            // Schemes
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(839, 470);
            this.Controls.Add(this.kryptonPanel);
            this.Controls.Add(this.tsMain);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Name = "Schemes";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Диспетчер - Схемы";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ImageEdit_FormClosing);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.Schemes_KeyUp);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel)).EndInit();
            this.kryptonPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kscMain.Panel1)).EndInit();
            this.kscMain.Panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kscMain.Panel2)).EndInit();
            this.kscMain.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kscMain)).EndInit();
            this.cmsTreeActions.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel1)).EndInit();
            this.kryptonPanel1.ResumeLayout(false);
            this.kryptonPanel1.PerformLayout();
            this.toolStripContainer1.ContentPanel.ResumeLayout(false);
            this.toolStripContainer1.TopToolStripPanel.ResumeLayout(false);
            this.toolStripContainer1.TopToolStripPanel.PerformLayout();
            this.toolStripContainer1.ResumeLayout(false);
            this.toolStripContainer1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelImage)).EndInit();
            this.panelImage.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pbScheme)).EndInit();
            this.tsImage.ResumeLayout(false);
            this.tsImage.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel3)).EndInit();
            this.tsMain.ResumeLayout(false);
            this.tsMain.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel1;
        private System.Windows.Forms.OpenFileDialog openImageDialog;
        private System.Windows.Forms.ContextMenuStrip cmsTreeActions;
        private System.Windows.Forms.ToolStripMenuItem tsmiAddScheme;
        private System.Windows.Forms.ToolStripMenuItem tsmiEditScheme;
        private System.Windows.Forms.ToolStripButton tsbtnEdit;
        private System.Windows.Forms.ToolStripButton tsbtnLoadImg;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel3;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripComboBox tscbScope;
        private System.Windows.Forms.TreeView treeView1;
        private System.Windows.Forms.ToolStrip tsImage;
        private ComponentFactory.Krypton.Toolkit.KryptonSplitContainer kscMain;
        private System.Windows.Forms.ToolStripMenuItem tsmiGroupEdit;
        private System.Windows.Forms.ToolStripMenuItem tsmiDelScheme;
        private System.Windows.Forms.ToolStripMenuItem tsmiDelElem;
        private System.Windows.Forms.ImageList icons;
        private System.Windows.Forms.ToolStripContainer toolStripContainer1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.ToolStrip tsMain;
        private System.Windows.Forms.ToolStripButton tsbtnRefreshTree;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton tsbtnAddSomething;
        private System.Windows.Forms.ToolStripButton tsbtnEditSomething;
        private System.Windows.Forms.ToolStripButton tsbtnDelSomething;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel panelImage;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripButton tsbtnMove;
        private System.Windows.Forms.ToolStripButton tsbtnRefreshTreeAuto;
        private System.Windows.Forms.Timer refreshTimer;
        private System.Windows.Forms.ToolStripMenuItem tsmiGroupNew;
        private System.Windows.Forms.ToolStripMenuItem tsmiGroupDel;
        public System.Windows.Forms.TreeView tvSchems;
        public System.Windows.Forms.ToolStripButton tsbtnShowTree;
        private System.Windows.Forms.ToolStripMenuItem tsmiEditElem;
        private System.Windows.Forms.PictureBox pbScheme;
        public System.Windows.Forms.ToolStripButton tsbtnFullscreen;
    }
}
