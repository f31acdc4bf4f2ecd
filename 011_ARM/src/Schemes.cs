/*
 * Shows a tree of scheme groups, schemes and elements next to the selected scheme's image. The
 * tree is built by Funcs.CreateTree, and element drawing is done by Funcs.ReDraw at the current
 * zoom. Selecting a node loads that scheme's image from the database through a cache file and sets
 * it as the picture box background, with a blank overlay bitmap of the same unscaled size in front
 * of it. In edit mode, dragging a rectangle opens ElemEditor and passes the rectangle and scale to
 * Funcs.NewElem; in move mode, dragging scrolls the image panel. Window size, splitter, refresh
 * interval and tree visibility are read from Config.Instance at start and written back on toggle
 * or close.
 */
using ComponentFactory.Krypton.Toolkit;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ARM
{
    public partial class Schemes : KryptonForm
    {
        /// <summary>
        /// Compared with the node resolved in AfterSelect, so the image is reloaded only when that
        /// node changes.
        /// </summary>
        TreeNode selectedScheme; // текущая выбранная схема
        /// <summary>
        /// The unscaled background bitmap owned by the form; it is disposed when AfterSelect
        /// replaces it, and its size times scale gives the picture box size.
        /// </summary>
        Bitmap currentImage;
        /// <summary>
        /// Mirrors the edit toolbar button; the two CheckedChanged handlers uncheck the other
        /// button, so edit and move are not both requested.
        /// </summary>
        bool editMode = false; // режим редактирования
        bool moveMode = false;
        /// <summary>
        /// Picture box coordinates, already scaled, so NewElem also receives scale.
        /// </summary>
        Point selectStart; // позиция начала выделения
        Point selectEnd; // позиция конца выделения
        // коэф масштабирования изображения схемы
        float scale = 1;
        /// <summary>
        /// Captured on the first switch to full screen so Escape can reattach the form to the same
        /// MDI parent.
        /// </summary>
        Form _parent = null;   // родительское окно для возврата из полноэкранного режима 

        /// <summary>
        /// Mouse position from the previous move event during a move drag; -1 means no previous
        /// position, so the first event of a drag only records the position and does not scroll.
        /// </summary>
        int _lastX = -1;
        int _lastY = -1;

        /// <summary>
        /// InitForm must run before CreateTree. showTree is applied after InitForm, so it overrides
        /// the tree visibility read from the config. Captions are set last.
        /// </summary>
        public Schemes(bool showTree, int selImgIndx, string selName)
        {
            InitializeComponent();
            InitForm();
            Funcs.CreateTree(tvSchems, selImgIndx, selName);
            tsbtnShowTree.Checked = showTree;
            SetLang();
        }
        /// <summary>
        /// Установка языка окна
        /// </summary>
        public void SetLang()
        {
            this.Text = Properties.CommonResource.cMainSchemes;
            tsbtnRefreshTree.Text = Properties.CommonResource.btRefresh;
            tsbtnRefreshTree.ToolTipText = Properties.CommonResource.btRefresh;
            tsbtnRefreshTreeAuto.Text = Properties.CommonResource.btAutoRefresh;
            tsbtnRefreshTreeAuto.ToolTipText = Properties.CommonResource.btAutoRefresh;
            tsbtnShowTree.Text = Properties.CommonResource.btShowTree;
            tsbtnShowTree.ToolTipText = Properties.CommonResource.btShowTree;
            tsbtnAddSomething.Text = Properties.CommonResource.lblAdd;
            tsbtnAddSomething.ToolTipText = Properties.CommonResource.lblAdd;
            tsbtnEditSomething.Text = Properties.CommonResource.btEdit;
            tsbtnEditSomething.ToolTipText = Properties.CommonResource.btEdit;
            tsbtnDelSomething.Text = Properties.CommonResource.btDelete;
            tsbtnDelSomething.ToolTipText = Properties.CommonResource.btDelete;
            tsbtnEdit.Text = Properties.CommonResource.btAddNewElenSch;
            tsbtnEdit.ToolTipText = Properties.CommonResource.btAddNewElenSch;
            tsbtnLoadImg.Text = Properties.CommonResource.btChooseNewImg;
            tsbtnLoadImg.ToolTipText = Properties.CommonResource.btChooseNewImg;
            // The open-image dialog filter also comes from the resources, so the file type names
            // follow the language.
            openImageDialog.Filter = Properties.CommonResource.strFilterImg;
            // Контекстное меню
            tsmiGroupNew.Text = Properties.CommonResource.mnAddGroup;
            tsmiGroupEdit.Text = Properties.CommonResource.mnEditGroup;
            tsmiGroupDel.Text = Properties.CommonResource.mnDelGroup;
            tsmiAddScheme.Text = Properties.CommonResource.cAddSchNew;
            tsmiEditScheme.Text = Properties.CommonResource.cEditScheme;
            tsmiDelScheme.Text = Properties.CommonResource.cDelSchemes;
            tsmiEditElem.Text = Properties.CommonResource.cEditElem;
            tsmiDelElem.Text = Properties.CommonResource.cDelElem;
        }
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="selImgIndx">Индекс устанавливаемой картинки по умолчанию</param>
        /// <param name="selName">Имя устанавливаемой картинки по умолчанию</param>
        public Schemes(int selImgIndx, string selName)
        {
            // Same order as the other constructor, but tree visibility stays as read from the
            // config.
            InitializeComponent();
            InitForm();
            Funcs.CreateTree(tvSchems, selImgIndx, selName);
            SetLang();
        }
        /// <summary>
        /// Инициализация объектов формы схем
        /// Вызывается перед генерацией дерева синхроннх элементов
        /// (т.е. код выполняющийся до построения дерева выполнять нельзя!)
        /// </summary>
        private void InitForm()
        {
            // Starts on zoom index 1. If this raises SelectedIndexChanged, currentImage is still
            // null, so scale stays 1 until the user changes the zoom.
            tscbScope.SelectedIndex = 1;
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            // Задаем позицию сплиттера
            if (Config.Instance.sfSplitter > 0)
                kscMain.SplitterDistance = Config.Instance.sfSplitter;
            // The config holds seconds and the timer wants milliseconds: 5 becomes 5000.
            refreshTimer.Interval = Config.Instance.sfRefreshInterval * 1000;
            tsbtnShowTree.Checked = Config.Instance.sfShowTree;
            tsbtnRefreshTreeAuto.Checked = Config.Instance.sfAutoRefresh;
            // A zero size means no size has been stored yet, so the designer size is kept.
            if (Config.Instance.sfSize != new Size(0, 0))
                this.Size = Config.Instance.sfSize;
            this.WindowState = Config.Instance.sfState;
        }
        /// <summary>
        /// Перемещение на изображении схемы при зажатой левой кнопке
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pbScheme_MouseMove(object sender, MouseEventArgs e)
        {
            // During an edit drag, Refresh repaints at once so Paint redraws the dashed selection
            // up to the new point.
            if (editMode && e.Button == MouseButtons.Left)
            {
                selectEnd = e.Location;
                pbScheme.Refresh();
            }
            if (moveMode && e.Button == MouseButtons.Left)
            {
                // The scroll moves by the mouse delta since the last event: last (100,50), now
                // (110,45) gives dx 10 and dy -5, so horizontal scroll +10 and vertical -5.
                int dx = e.X - _lastX;
                int dy = e.Y - _lastY;
                // An axis scrolls only when a previous position exists and the new value stays
                // within Minimum..Maximum; otherwise that axis is left as is for this event.
                if (_lastX != -1 && panelImage.HorizontalScroll.Value + dx <= panelImage.HorizontalScroll.Maximum && panelImage.HorizontalScroll.Value + dx >= panelImage.HorizontalScroll.Minimum)
                    panelImage.HorizontalScroll.Value = (panelImage.HorizontalScroll.Value + dx);

                if (_lastY != -1 && panelImage.VerticalScroll.Value + dy <= panelImage.VerticalScroll.Maximum && panelImage.VerticalScroll.Value + dy >= panelImage.VerticalScroll.Minimum)
                    panelImage.VerticalScroll.Value = (panelImage.VerticalScroll.Value + dy);

                // Stored even when no scroll was applied, so the next delta is measured from here.
                _lastX = e.X;
                _lastY = e.Y;

            }
        }
        /// <summary>
        /// нажатие кнопки мыши
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pbScheme_MouseDown(object sender, MouseEventArgs e)
        {
            // The start is recorded only in edit mode; MouseMove then extends the selection from
            // this point.
            if (editMode)
            {
                selectStart = e.Location;
            }
        }
        /// <summary>
        /// Отпускание кнопки мыши
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pbScheme_MouseUp(object sender, MouseEventArgs e)
        {
            if (editMode)
            {
                selectEnd = e.Location;
                // A click without a drag has equal start and end points and creates nothing.
                if (selectStart != selectEnd)
                {
                    ElemEditor f = new ElemEditor();
                    if (f.ShowDialog() == DialogResult.OK)
                    {
                        // The points go in as dragged and may be in any order; for example,
                        // dragging up-left gives a start below and right of the end.
                        Funcs.NewElem(tvSchems, f.elmType, f.realid, f.datas, f.hdirect, f.captions, selectStart, selectEnd, scale);                       
                        // On OK, the full redraw shows the new element. On cancel, Refresh
                        // repaints without the dashed rectangle, because the button is no longer
                        // held.
                        RefreshScheme();
                    }
                    else
                        pbScheme.Refresh();
                }
            }           
            // Reset in every mode, so the next move drag begins without a stale position.
            _lastY = -1;
            _lastX = -1;
        }
        /// <summary>
        /// Выбор картинки, на которой будут строиться схемы
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tsbtnLoadImg_Click(object sender, EventArgs e)
        {            
            // The picture box is sized to the image's unscaled size, and the overlay is a new
            // blank bitmap. The scheme record is then updated with the file name, using the
            // selected node's name and text and its parent's name, so a selected node with a
            // parent is required.
            if (openImageDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                currentImage = new System.Drawing.Bitmap(openImageDialog.OpenFile());
                pbScheme.Size = currentImage.Size;
                pbScheme.BackgroundImage = currentImage;
                pbScheme.Image = new Bitmap(currentImage.Size.Width, currentImage.Size.Height);
                SchemeDataModule.UpdateScheme(tvSchems.SelectedNode.Name, tvSchems.SelectedNode.Text, tvSchems.SelectedNode.Parent.Name, openImageDialog.FileName);
            }            
        }
        /// <summary>
        /// Zoom changes are ignored until an image is loaded.
        /// </summary>
        private void tscbScope_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (currentImage != null)
            {
                scale = Funcs.GetScale(tscbScope.SelectedIndex);
                // Sizes are truncated to int: an 800x600 image at scale 1.5 gives 1200x900.
                pbScheme.Size = new Size((int)(currentImage.Size.Width * scale), (int)(currentImage.Size.Height * scale));
                RefreshScheme();
            }
        }
        private void tvSchems_AfterSelect(object sender, TreeViewEventArgs e)
        {
            TreeNode nParent;
            // The image is tied to the node returned by Funcs.GetCurrentSNode, not directly to the
            // clicked node.
            TreeNode nCurrent = Funcs.GetCurrentSNode(tvSchems, out nParent);
            if (selectedScheme != nCurrent)
            {
                // The old bitmaps are kept until the new ones are assigned to the picture box, and
                // only then disposed, so the control never holds a disposed image.
                Bitmap oldImage = currentImage;
                Image oldLayer = pbScheme.Image;
                // The node's Tag carries the cached file name; an empty tag means the scheme has
                // no image.
                if( nCurrent != null && nCurrent.Tag.ToString().Length > 0)
                {
                    // The cache file path is the cache folder plus the tag. The node's Name is
                    // used as s_id in the query that fetches the image, and the bitmap is then
                    // read from the cache file.
                    string fileName = Config.Instance.imageCachePath + nCurrent.Tag?.ToString();

                    // Из базы данных в кеш (если не нашли запишем)
                    SchemeDataModule.Blob2Image(fileName,
                    $"select s_image from sh_schema where s_id={nCurrent.Name}", Config.Instance.useImageCache);
                    
                    // Изображение из кэша
                    currentImage = new System.Drawing.Bitmap(fileName);
                    tsImage.Enabled = true;// Инструменты

                    // Определние фоновой картинки
                    pbScheme.BackColor = currentImage.GetPixel(1, 1);
                }
                else
                {
                    // A 1x1 placeholder lets the size and overlay code below run the same way; the
                    // image tools are disabled.
                    currentImage = new System.Drawing.Bitmap(1, 1);
                    tsImage.Enabled = false;// Инструменты
                }
                // The background is shown at the scaled size, while the overlay stays at the
                // unscaled size.
                pbScheme.Size = new Size((int)(currentImage.Size.Width * scale), (int)(currentImage.Size.Height * scale));
                pbScheme.BackgroundImage = currentImage;
                pbScheme.Image = new Bitmap(currentImage.Size.Width, currentImage.Size.Height);
                oldImage?.Dispose();
                oldLayer?.Dispose();
            }
            // Assigned even when unchanged, and the redraw always runs, so reselecting a node
            // refreshes its elements.
            selectedScheme = nCurrent;
            RefreshScheme();
        }
        /// <summary>
        /// Context menu and toolbar handlers only forward to Funcs.DoAction, differing in the
        /// ActionType byte and the optional trailing flag.
        /// </summary>
        private void tsmiGroupEditor_Click(object sender, EventArgs e)
        {
            Funcs.DoAction(this, tvSchems, (byte)ActionType.Edit, true);
        }
        private void tsmiAddScheme_Click(object sender, EventArgs e)
        {
            Funcs.DoAction(this, tvSchems, (byte)ActionType.Add, false);
        }
        private void tsmiDelScheme_Click(object sender, EventArgs e)
        {
            Funcs.DoAction(this, tvSchems, (byte)ActionType.Delete);
        }
        private void tsmiEditScheme_Click(object sender, EventArgs e)
        {
            Funcs.DoAction(this, tvSchems, (byte)ActionType.Edit);
        }
        private void tsmiDelElem_Click(object sender, EventArgs e)
        {
            // Makes the same call as deleting a scheme; Funcs.DoAction receives only the tree and
            // the action.
            Funcs.DoAction(this, tvSchems, (byte)ActionType.Delete);
        }
        private void tsbtnRefreshTree_Click_1(object sender, EventArgs e)
        {
            RefreshScheme();
        }
        /// <summary>
        /// Сохранение настроек окна при закрытии
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImageEdit_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The splitter and window state are always saved; the size is saved only in Normal
            // state, so a maximized size does not replace the restored one.
            Config.Instance.sfSplitter = kscMain.SplitterDistance;
            if (this.WindowState == FormWindowState.Normal)
                Config.Instance.sfSize = this.Size;
            Config.Instance.sfState = this.WindowState;                
        }

        private void cmsTreeActions_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Defaults for no selection or an unknown node type: only "new group" is shown.
            tsmiGroupNew.Visible = true;
            tsmiGroupEdit.Visible = false;
            tsmiGroupDel.Visible = false;

            tsmiAddScheme.Visible = false;
            tsmiEditScheme.Visible = false;
            tsmiDelScheme.Visible = false;

            tsmiDelElem.Visible = false;
            tsmiEditElem.Visible = false;

            TreeNode trCurrent = tvSchems.SelectedNode;

            if (trCurrent != null)
            {
                // The node's icon index decides its type, so menu items depend on how CreateTree
                // assigned icons.
                switch (Funcs.ImageIndex2NodeType(trCurrent.ImageIndex))
                {
                    case NodeType.ntGroup:
                        tsmiGroupNew.Visible = true;
                        tsmiGroupEdit.Visible = true;
                        tsmiGroupDel.Visible = true;

                        tsmiAddScheme.Visible = true;
                        tsmiEditScheme.Visible = false;
                        tsmiDelScheme.Visible = false;

                        tsmiDelElem.Visible = false;
                        tsmiEditElem.Visible = false;

                        break;
                    case NodeType.ntScheme:
                        tsmiGroupNew.Visible = false;
                        tsmiGroupEdit.Visible = false;
                        tsmiGroupDel.Visible = false;

                        tsmiAddScheme.Visible = true;
                        tsmiEditScheme.Visible = true;
                        tsmiDelScheme.Visible = true;

                        tsmiDelElem.Visible = false;
                        tsmiEditElem.Visible = false;
                        break;
                    case NodeType.ntElem:
                        tsmiGroupNew.Visible = false;
                        tsmiGroupEdit.Visible = false;
                        tsmiGroupDel.Visible = false;

                        tsmiAddScheme.Visible = false;
                        tsmiEditScheme.Visible = false;
                        tsmiDelScheme.Visible = false;

                        tsmiDelElem.Visible = true;
                        tsmiEditElem.Visible = true;
                        break;

                }
            }
        }

        private void tsbtnAddSomething_Click(object sender, EventArgs e)
        {
            Funcs.DoAction(this, tvSchems, (byte)ActionType.Add);
        }

        private void tsbtnEditSomething_Click(object sender, EventArgs e)
        {
            Funcs.DoAction(this, tvSchems, (byte)ActionType.Edit);
        }

        private void tsbtnDelSomething_Click(object sender, EventArgs e)
        {
            Funcs.DoAction(this, tvSchems, (byte)ActionType.Delete);
        }

        private void tsbtnEdit_CheckedChanged(object sender, EventArgs e)
        {
            // Unchecking the move button here raises its own handler, which updates moveMode
            // before the cursor is chosen below.
            if (tsbtnMove.Checked && tsbtnEdit.Checked)
                tsbtnMove.Checked = false;

            editMode = tsbtnEdit.Checked;

            if (moveMode)
                pbScheme.Cursor = Cursors.SizeAll;

            // Cross is set after SizeAll, so edit mode's cursor wins if both flags are set.
            if (editMode)
                pbScheme.Cursor = Cursors.Cross;

            if (!editMode && !moveMode)
                pbScheme.Cursor = Cursors.Default;
        }

        private void tsbtnMove_CheckedChanged(object sender, EventArgs e)
        {
            // The mirror of the edit handler: checking move unchecks edit.
            if (tsbtnMove.Checked && tsbtnEdit.Checked)
                tsbtnEdit.Checked = false;

            moveMode = tsbtnMove.Checked;
            if (moveMode)
                pbScheme.Cursor = Cursors.SizeAll;

            if (editMode)
                pbScheme.Cursor = Cursors.Cross;

            if (!editMode && !moveMode)
                pbScheme.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Runs at the interval from InitForm only while auto refresh is on.
        /// </summary>
        private void refreshTimer_Tick(object sender, EventArgs e)
        {
            RefreshScheme();
        }

        private void tsbtnShowTree_CheckStateChanged(object sender, EventArgs e)
        {
            // Showing the tree restores the saved width. Hiding it first saves the current width,
            // then collapses the panel to 0 and fixes the splitter so it can't be dragged open.
            if (tsbtnShowTree.Checked) {
                kscMain.SplitterDistance = Config.Instance.sfSplitter;
            }
            else {
                Config.Instance.sfSplitter = kscMain.SplitterDistance;
                kscMain.SplitterDistance = 0;
            }
            kscMain.IsSplitterFixed = !tsbtnShowTree.Checked;
            Config.Instance.sfShowTree = tsbtnShowTree.Checked;
        }

        private void tsmiGroupNew_Click(object sender, EventArgs e)
        {
            Funcs.DoAction(this, tvSchems, (byte)ActionType.Add, true);
        }

        private void tsmiGroupDel_Click(object sender, EventArgs e)
        {
            Funcs.DoAction(this, tvSchems, (byte)ActionType.Delete, true);
        }

        private void tsmiEditElem_Click(object sender, EventArgs e)
        {
            Funcs.DoAction(this, tvSchems, (byte)ActionType.Edit, true);
        }

        private void pbScheme_Paint(object sender, PaintEventArgs e)
        {
            // The dashed rectangle is drawn only while the left button is held in edit mode, so
            // any repaint after release clears it.
            if (editMode && Control.MouseButtons == MouseButtons.Left)
            {
                Pen dash = new Pen(Color.Gray);
                dash.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                // The size is end minus start, so a drag up or left gives a negative width or
                // height.
                Rectangle rect = new Rectangle(selectStart, new System.Drawing.Size(selectEnd.X - selectStart.X, selectEnd.Y - selectStart.Y));
                e.Graphics.DrawRectangle(dash, rect);
            }
        }

        private void tsbtnRefreshTreeAuto_CheckStateChanged(object sender, EventArgs e)
        {
            // The timer runs exactly while the button is checked, and the choice is saved to the
            // config.
            Config.Instance.sfAutoRefresh = tsbtnRefreshTreeAuto.Checked;
            refreshTimer.Enabled = (tsbtnRefreshTreeAuto.Checked);
        }
        public void RefreshScheme()
        {
            // A single redraw entry point for the timer, the refresh button, tree selection, zoom
            // and new elements, always at the current scale.
            Funcs.ReDraw(this, tvSchems, panelImage, pbScheme, scale);
        }


        /// <summary>
        /// Выбранной схемы на полный экран
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tsbtnFullscreen_Click(object sender, EventArgs e)
        {
            // Set only once, so repeated full-screen switches keep the original MDI parent.
            if (_parent == null)
                _parent = this.MdiParent;
            this.TopMost = false;
            // The form is detached from MonoMdi before its MdiParent is cleared.
            MonoMdi.DetachManager(this);
            this.MdiParent = null;
            // Unchecking the tree button collapses the tree and saves its width, as in its
            // handler.
            tsbtnShowTree.Checked = false;

            tsMain.Visible = false;
            toolStripContainer1.TopToolStripPanelVisible = false;
            this.TopMost = true;
            this.FormBorderStyle = FormBorderStyle.None;
            // Switching to Normal first lets the primary screen bounds apply before the form is
            // maximized again.
            this.WindowState = FormWindowState.Normal;
            this.Bounds = Screen.PrimaryScreen.Bounds;
            this.WindowState = FormWindowState.Maximized;

        }
        /// <summary>
        /// Возвращение из полноэкранного режима
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Schemes_KeyUp(object sender, KeyEventArgs e)
        {
            // Escape acts only while the form is detached, that is, in full screen. It reattaches
            // the form to the saved parent and restores the tree, border and toolbars.
            if (e.KeyCode == Keys.Escape && this.MdiParent == null)
            {
                this.MdiParent = _parent;
                tsbtnShowTree.Checked = true;
                this.FormBorderStyle = FormBorderStyle.Sizable;
                this.WindowState = FormWindowState.Maximized;
                tsMain.Visible = true;
                toolStripContainer1.TopToolStripPanelVisible = true;
            }
        }


        private void toolStripContainer1_ContentPanel_Load(object sender, EventArgs e)
        {

        }

        private void toolStripContainer1_ContentPanel_Click(object sender, EventArgs e)
        {

        }

        private void tsImage_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
           
        }

        private void tsImage_MouseClick(object sender, MouseEventArgs e)
        {
          
        }

        private void toolStripContainer1_ContentPanel_MouseClick(object sender, MouseEventArgs e)
        {

        }
    }
}
