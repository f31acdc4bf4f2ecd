/*
 * Administers report definitions in a window that shows a tree of report groups and reports, the
 * reports under the selected tree node, the parameters of the selected report, and the elements
 * and object tree of the selected parameter. Selection drives a cascade: the tree's AfterSelect
 * reloads the report grid, its SelectionChanged reloads the parameter grid, and that grid's
 * SelectionChanged reloads the elements grid and the object tree. The programRefresh flag blocks
 * this cascade while the constructor does the first load. Dragging nodes between groups writes the
 * new parent straight to the database. A date panel builds a time range and runs the selected
 * report, and window and splitter layout is kept in Config between sessions.
 */
using ARM;
using ARM.Common;
using ARM.FormsNew;
using ARM.Properties;
using ComponentFactory.Krypton.Toolkit;
using System;
using System.Collections;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace fensaVel
{
    public partial class ReportTree : KryptonForm
    {
        /// <summary>
        /// Name prefix that marks a tree node as a report; nodes without it are groups. Node names
        /// are built as "REPORT_" + id or "GROUP_" + id.
        /// </summary>
        private const string reportDenom = "REPORT";
        private readonly DM dm;
        /// <summary>
        /// Comma-terminated list of report ids found under the selected tree node, e.g. "5,7,".
        /// </summary>
        private string selectedInTreeReports = String.Empty;
        /// <summary>
        /// Starts true so that SelectionChanged events raised while the constructor binds the grids
        /// do not start the reload cascade. The constructor sets it to false once every grid is
        /// loaded.
        /// </summary>
        private bool programRefresh = true;
        /// <summary>
        /// Maps each grid to the first-cell value of its last selected row, so the row can be
        /// selected again after the grid is rebound.
        /// </summary>
        private Hashtable _hashStates = new Hashtable();
        /// <summary>
        /// Node being dragged. ItemDrag sets it, and DragOver and DragDrop read it.
        /// </summary>
        private TreeNode sourceNode;
        /// <summary>
        /// Node that was under the cursor at the last DragOver. It lets the handler act only when
        /// the cursor reaches a different node.
        /// </summary>
        private TreeNode lastNode;

        public ReportTree(DM dataModule)
        {
            InitializeComponent();
            gridReports.AutoGenerateColumns = false;
            dm = dataModule;
            // Order matters: the parameter grid reads the report grid's selection, and the
            // elements grid and object tree read the parameter grid's selection. With no selection
            // each loader falls back to id -1.
            LoadMainTree();
            LoadParamsGrid();
            LoadElementsGrid();
            LoadObjectTree();
            programRefresh = false;
        }

        private void LoadMainTree()
        {
            DbReport.GetTree(MainVar.localDM, treeReports, MainVar.ilConfTree, mnNode);
        }

        private void LoadReportGrid()
        {
            // The current row is saved before the data source is replaced, then selected again by
            // RestoreGridState.
            SaveGridState(gridReports);
            var sb = new StringBuilder();
            FindReportInTree(treeReports.SelectedNode, sb);
            selectedInTreeReports = sb.ToString();
            // The id list ends with a comma, so the 0 after the placeholder closes it. Ids 5 and 7
            // give "in (5,7,0)", and an empty list gives "in (0)".
            var dt = dm.ExecQryNE("select * from rep_report where r_id in ({0}0) order by r_id", selectedInTreeReports);
            gridReports.DataSource = dt;
            RestoreGridState(gridReports);
        }

        private void LoadParamsGrid()
        {
            SaveGridState(gridParams);
            var rId = -1;
            // With no report row selected, -1 is passed to GetParamList.
            if (gridReports.SelectedRows.Count > 0) // если что-то есть в дереве, то загружаем отчёт
                rId = (int)gridReports.SelectedRows[0].Cells["r_id"].Value;
            gridParams.DataSource = ReportDataModule.GetParamList(rId);
            gridParams.Columns["paramListId"].Visible = false;
            gridParams.Columns["p_name"].HeaderText = "Параметр";
            RestoreGridState(gridParams);
        }

        /// <summary>
        /// Unlike the other loaders, this one does not save and restore the grid's selected row.
        /// </summary>
        private void LoadElementsGrid()
        {
            var pId = -1;
            if (gridParams.SelectedRows.Count > 0)
                pId = (int)gridParams.SelectedRows[0].Cells["paramListId"].Value;
            gridElements.DataSource = ReportDataModule.GetElementsList(pId);
            gridElements.Columns["ElementName"].HeaderText = "Элемент";
            gridElements.Columns["isShow"].Visible = false;
            gridElements.Columns["isShowTxt"].HeaderText = "Способ вывода";
        }

        private void LoadObjectTree()
        {
            var pId = -1;
            if (gridParams.SelectedRows.Count > 0)
                pId = (int)gridParams.SelectedRows[0].Cells["paramListId"].Value;
            string ids = ReportDataModule.GetObjectList(pId);
            // An empty object list is replaced by "-1", so LoadTree never gets an empty id list.
            if (ids == "")
                ids = "-1";
            LoadSelectFidersTree.LoadTree(objectTree, ReportDataModule.localDM, MainVar.ilConfTree, 0, ids, false, false, "");
            objectTree.ExpandAll();
        }
        #region Main Tree
        private void treeReports_AfterSelect(object sender, TreeViewEventArgs e)
        {
            LoadReportGrid();
        }

        /// <summary>
        /// Recursively collects report ids. A report node appends its Tag and stops. A group node
        /// descends into all of its children, so selecting a group lists every report below it at
        /// any depth.
        /// </summary>
        private void FindReportInTree(TreeNode node, StringBuilder sb)
        {
            if (node.Name.StartsWith(reportDenom))
            {
                sb.Append(node.Tag + ",");
                return;
            }
            foreach (TreeNode nd in node.Nodes)
                FindReportInTree(nd, sb);
        }
        #endregion Main Tree

        #region Grid Params

        private void gridReports_SelectionChanged(object sender, System.EventArgs e)
        {
            if (!programRefresh)
                LoadParamsGrid();
        }

        /// <summary>
        /// Cells whose column index maps to a column bound to pl_direct show text instead of a
        /// number: 0 becomes "Вертикальное" and any other value becomes "Горизонтальное".
        /// </summary>
        private void gridElements_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (gridParams.Columns[e.ColumnIndex].DataPropertyName == "pl_direct")
            {
                e.Value = (e.Value.Equals(0)) ? "Вертикальное" : "Горизонтальное";
                e.FormattingApplied = true;
            }
        }

        private void gridParams_SelectionChanged(object sender, System.EventArgs e)
        {
            if (programRefresh)
                return;

            LoadElementsGrid();

            LoadObjectTree();
        }
        #endregion Grid Params

        #region GRID REPORT
        /// <summary>
        /// Returns the group that new items go into: the selected node if it is a group, or its
        /// parent if it is a report. It expects a node to be selected.
        /// </summary>
        private TreeNode GetParentNode()
        {
            var _node = treeReports.SelectedNode;
            var grandParent = treeReports.SelectedNode; //хак чтобы не испортить integration

            if (_node.Name.StartsWith(reportDenom))
                grandParent = _node.Parent;

            return grandParent;
        }

        private void mnNewNode_Click(object sender, System.EventArgs e)
        {
            var grandParent = GetParentNode();
            // GroupForm receives the parent group id, -1 as the group id for a new group, and an
            // empty name.
            var frm = new GroupForm((int)grandParent.Tag, -1, String.Empty) { Owner = this };
            if (frm.ShowDialog(this) == DialogResult.OK)
            {
                // The "GROUP_" prefix keeps the node out of the reportDenom checks, so it is
                // handled as a group for editing, deleting and dropping.
                var id = "GROUP_" + frm.GroupId;
                var name = frm.GroupName;
                var image = MainVar.ilConfTree.Images.IndexOfKey("CDDIR");
                var nd = grandParent.Nodes.Add(id, name, image, image);
                nd.Tag = frm.GroupId;
                nd.ContextMenuStrip = mnNode;
                grandParent.Expand();
            }
        }

        private void mnNewReport_Click(object sender, System.EventArgs e)
        {
            var parent = GetParentNode();
            int parentId = (int)parent.Tag;

            var frm = new ReportForm(-1, parentId, parent.Text) { Owner = this };
            if (frm.ShowDialog() == DialogResult.OK)
            {
                var id = "REPORT_" + frm.Report.Id;
                var name = frm.Report.Name;
                var image = MainVar.ilConfTree.Images.IndexOfKey("ReportIco");
                var nd = parent.Nodes.Add(id, name, image, image);
                nd.Tag = frm.Report.Id;
                nd.ContextMenuStrip = mnNode;
                nd.ToolTipText = frm.Report.Info;
                parent.Expand();
                // The new report sits under the selected node's group, so the report grid is
                // reloaded to include it.
                LoadReportGrid();
            }
        }

        private void pmnEdit_Click(object sender, EventArgs e)
        {
            if (treeReports.SelectedNode == null)
                return;

            var node = treeReports.SelectedNode;
            var id = (int)node.Tag;
            var parent = GetParentNode();
            // For a group, GetParentNode returns the node itself, so one more step up reaches the
            // group's real parent. For a report it already returns the containing group.
            if (!node.Name.StartsWith(reportDenom))
                parent = parent.Parent; //хак чтобы не испортить integration
            var parentId = -1;
            // A node with no parent, such as a top-level node, gets parentId -1.
            if (parent != null)
                parentId = (int)parent.Tag;

            // Tag -1 marks a node that cannot be edited. ItemDrag also treats it as the root.
            if (id == -1)
            {
                Err.ShowError("Ошибка!", "Редактирование этого элемента запрещено");
                return;
            }

            if (node.Name.StartsWith(reportDenom)) //report
            {
                var frm = new ReportForm((int)node.Tag, parentId, parent.Text) { Owner = this };
                if (frm.ShowDialog() == DialogResult.OK)
                {
                    node.ToolTipText = frm.Report.Info;
                    node.Text = frm.Report.Name;
                    LoadReportGrid();
                }
            }
            else
            {
                var frm = new GroupForm(parentId, (int)node.Tag, node.Text) { Owner = this };
                if (frm.ShowDialog(this) == DialogResult.OK)
                {
                    node.Text = frm.GroupName;
                }
            }
        }

        #endregion GRID REPORT

        #region Pannel Report
        private void btEditReport_Click(object sender, EventArgs e)
        {
            if (gridReports.SelectedRows.Count == 0)
                return;
            var rId = (int)gridReports.SelectedRows[0].Cells["r_id"].Value;
            // The tree node is found by its "REPORT_" name anywhere in the tree, so its parent
            // group and text can be updated after the edit.
            TreeNode node = treeReports.Nodes.Find("REPORT_" + rId, true)[0];
            TreeNode parent = node.Parent;
            var parentId = (int)parent.Tag;

            ReportForm frm = new ReportForm(rId, parentId, parent.Text) { Owner = this };
            if (frm.ShowDialog() == DialogResult.OK)
            {
                node.ToolTipText = frm.Report.Info;
                node.Text = frm.Report.Name;
                LoadReportGrid();
            }
        }

        private void pmnDel_Click(object sender, EventArgs e)
        {
            var node = treeReports.SelectedNode;
            var id = (int)node.Tag;
            // When called from the toolbar button, the report selected in the grid is deleted
            // instead of the selected tree node. Its node is searched for by name under the
            // current group.
            if (sender is ToolStripButton)
            {
                if (gridReports.SelectedRows.Count == 0)
                    return;
                id = (int)gridReports.SelectedRows[0].Cells["r_id"].Value;
                node = GetParentNode().Nodes.Find("REPORT_" + id, true)[0];
            }
            if (id == -1)
            {
                Err.ShowError("Ошибка!", "Удаление этого элемента запрещено");
                return;
            }

            if (MessageBox.Show(this, "Действительно хотите удалить элемент '" + node.Text + "'?",
                    "Подтверждение удаления", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
            {
                bool rez;
                // The node's name prefix decides whether the id is removed as a report or as a
                // group.
                if (node.Name.StartsWith(reportDenom))
                    rez = ReportDataModule.RemoveReport(id);
                else
                    rez = ReportDataModule.RemoveGroup(id);

                if (rez)
                {
                    // A node that is not the selected tree node came from the grid, so the grid is
                    // reloaded to drop the deleted row.
                    if (treeReports.SelectedNode != node)
                    {
                        LoadReportGrid();
                        node.Remove();
                    }
                    else
                    {
                        node.Remove();
                    }
                }
            }
        }
        #endregion

        #region Pannel Params
        private void btNewParam_Click(object sender, System.EventArgs e)
        {
            if (gridReports.SelectedRows.Count == 0)
            {
                var error = new ErrForm("Ошибка", "Выберите шаблон к которому необходимо дабавить параметры", "");
                error.ShowDialog();
                return;
            }
            // The new parameter is created for the selected report, with -1 as the parameter id.
            Form frm = new ParamForm(int.Parse(gridReports.SelectedRows[0].Cells["r_id"].Value.ToString()), -1)
            {
                Icon = Icon
            };
            if (frm.ShowDialog() == DialogResult.OK)
            {
                LoadParamsGrid();
            }
        }

        private void btEditParam_Click(object sender, System.EventArgs e)
        {
            if (gridParams.SelectedRows.Count == 0)
            {
                var error = new ErrForm("Ошибка", "Выберите редактируемый параметр", "");
                error.ShowDialog();
                return;
            }
            // The parameter check above does not look at the report grid, which is read directly
            // here.
            var rId = (int)gridReports.SelectedRows[0].Cells["r_id"].Value;
            var paramId = (int)gridParams.SelectedRows[0].Cells["paramListId"].Value;

            Form frm = new ParamForm(rId, paramId) { Icon = Icon };
            if (frm.ShowDialog() == DialogResult.OK)
            {
                LoadParamsGrid();
            }
        }

        private void btDeleteParam_Click(object sender, System.EventArgs e)
        {
            if (gridParams.SelectedRows.Count == 0)
            {
                var error = new ErrForm("Ошибка удаления параметра", "Выберите параметр для удаления", "");
                error.ShowDialog();
                return;
            }
            if (MessageBox.Show(this, "Вы действительно хотите удалить параметр <" + gridParams.SelectedRows[0].Cells["p_name"].Value + ">?",
                "Удаление параметра", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.Cancel)
                return;
            var paramId = int.Parse(gridParams.SelectedRows[0].Cells["paramListId"].Value.ToString());
            // The deletion is logged as a warning with the parameter's id and name before it is
            // removed.
            ARM.Program.Logger.ToLog("Удаление параметра, paramListId=" + paramId + " name = " + gridParams.SelectedRows[0].Cells["p_name"].Value, MsgType.WARNING);
            ReportDataModule.RemoveParam(paramId);
            LoadParamsGrid();
        }

        #endregion Panel Params

        #region DataGrid States
        /// <summary>
        /// Selects the first row whose first cell equals the saved value and stops there. A null
        /// saved value matches no row. Other selected rows are not cleared.
        /// </summary>
        private void RestoreGridState(KryptonDataGridView grid)
        {
            if (!_hashStates.ContainsKey(grid))
                return;
            foreach (DataGridViewRow row in grid.Rows)
            {
                if (row.Cells[0].Value.Equals(_hashStates[grid]))
                {
                    row.Selected = true;
                    break;
                }
            }
        }

        /// <summary>
        /// The first call for a grid adds it with null. After that the value is replaced only while
        /// a row is selected, so an empty selection keeps the earlier value.
        /// </summary>
        private void SaveGridState(KryptonDataGridView grid)
        {
            if (!_hashStates.ContainsKey(grid))
                _hashStates.Add(grid, null);
            if (grid.SelectedRows.Count > 0)
                _hashStates[grid] = grid.SelectedRows[0].Cells[0].Value;
        }

        #endregion DataGrid States

        #region Drag and Drop
        private void treeReports_DragDrop(object sender, DragEventArgs e)
        {
            // The drop ends the hover-expand timer so it cannot expand a node after the drop.
            timDrop.Enabled = false;

            if (e.Effect != DragDropEffects.Move)
                return;

            Point p = treeReports.PointToClient(new Point(e.X, e.Y));
            TreeNode tn_target = treeReports.GetNodeAt(p);

            // Id of the dragged node, read before it is moved. It identifies the database row to
            // update.
            var voca = (int)sourceNode.Tag;
            if (tn_target != null)
            {
                // A TreeNode can belong to only one collection, so it is removed before being
                // added to the target.
                sourceNode.Remove();
                var raz = (int)tn_target.Tag;
                // A report moves by changing its r_gid. A group is a rep_vocab row with voc_gid 0,
                // and it moves by changing its voc_param.
                if (sourceNode.Name.StartsWith(reportDenom))
                    dm.ExecCommand("update rep_report set r_gid={0} where r_id={1}", raz, voca);
                else
                    dm.ExecCommand("update rep_vocab set voc_param={0} where voc_gid=0 and voc_id={1}", raz, voca);
                tn_target.Nodes.Add(sourceNode);
                tn_target.Expand();
                treeReports.Invalidate();
            }
            // The dragged node is selected again whether or not it was dropped.
            treeReports.SelectedNode = sourceNode;
        }

        private void treeReports_DragOver(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.None; //т.е. перетащить узел на самого себя не выйдет

            Point p = treeReports.PointToClient(new Point(e.X, e.Y));
            TreeNode tn_target = treeReports.GetNodeAt(p);

            if (tn_target != null)
            {
                // A move is allowed only onto a group that is neither the dragged node nor its
                // current parent. Reports and the existing parent refuse the drop.
                if (tn_target != sourceNode && !tn_target.Name.StartsWith(reportDenom) && tn_target != sourceNode.Parent)
                {
                    e.Effect = DragDropEffects.Move; //перетащить узел можно только на другой ПАПКУ
                }

                // The highlight and the expand timer are reset only when the cursor reaches a
                // different node. Hovering over a group long enough for the timer to tick expands
                // it.
                if (tn_target != lastNode)
                {
                    treeReports.SelectedNode = tn_target; //нарисовать "активную" ноду
                    lastNode = tn_target;

                    timDrop.Enabled = false;

                    if (tn_target != sourceNode)
                        timDrop.Enabled = true; //запустить таймер на "разворачивание" ноды, на которую перетаскиваем
                }
            }
        }

        /// <summary>
        /// Starts the drag of the grabbed node; lastNode is reset so that the first DragOver
        /// treats its target as new.
        /// </summary>
        private void treeReports_ItemDrag(object sender, ItemDragEventArgs e)
        {
            var node = (TreeNode)e.Item;

            if ((int)node.Tag == -1)
                return; //корень перетаскивать нельзя

            lastNode = null;
            sourceNode = node;
            sourceNode.Collapse(); //визуальный эффекта, типа нода уходит "в себя"

            // The drop handler uses sourceNode, not the string passed as drag data.
            DoDragDrop(node.ToString(), DragDropEffects.Move);
        }

        /// <summary>
        /// Событие таймера разворачивания нод
        /// </summary>
        private void timDrop_Tick(object sender, EventArgs e)
        {
            // Each tick turns the timer off, so a node is expanded once per hover.
            timDrop.Enabled = false;
            if (treeReports.SelectedNode != null)
                treeReports.SelectedNode.Expand();
        }
        #endregion Drag and Drop

        private void ReportTree_Load(object sender, EventArgs e)
        {
            // Empty location or size and zero splitter distances mean nothing was stored, so the
            // designer values are kept.
            WindowState = Config.Instance.adminPageState;
            if (Config.Instance.adminPageLoc != Point.Empty)
                Location = Config.Instance.adminPageLoc;
            if (Config.Instance.adminPageSize != Size.Empty)
                Size = Config.Instance.adminPageSize;

            if (Config.Instance.adminSplitCont1Dist != 0)
                kryptonSplitContainer1.SplitterDistance = Config.Instance.adminSplitCont1Dist;
            if (Config.Instance.adminSplitCont2Dist != 0)
                kryptonSplitContainer2.SplitterDistance = Config.Instance.adminSplitCont2Dist;
            if (Config.Instance.adminSplitCont3Dist != 0)
                kryptonSplitContainer3.SplitterDistance = Config.Instance.adminSplitCont3Dist;
            if (Config.Instance.adminSplitCont4Dist != 0)
                kryptonSplitContainer4.SplitterDistance = Config.Instance.adminSplitCont4Dist;

            // Each up or down button carries its MaskedTextBox in Tag, so one pair of click
            // handlers serves all three time fields.
            btnTimeUp.Tag = txtTime;
            btnTimeDown.Tag = txtTime;
            btnTimeUpB.Tag = txtTimeB;
            btnTimeDownB.Tag = txtTimeB;
            btnTimeUpE.Tag = txtTimeE;
            btnTimeDownE.Tag = txtTimeE;

            // Selects the first date mode, a single date, as the starting state.
            cbDateType.SelectedIndex = 0;
        }

        private void ReportTree_FormClosed(object sender, FormClosedEventArgs e)
        {
            Config.Instance.adminPageState = WindowState;
            // Location and size are saved only in the normal state, so maximized or minimized
            // bounds do not replace the stored restore bounds.
            if (WindowState == FormWindowState.Normal)
            {
                Config.Instance.adminPageLoc = Location;
                Config.Instance.adminPageSize = Size;
            }
            Config.Instance.adminSplitCont1Dist = kryptonSplitContainer1.SplitterDistance;
            Config.Instance.adminSplitCont2Dist = kryptonSplitContainer2.SplitterDistance;
            Config.Instance.adminSplitCont3Dist = kryptonSplitContainer3.SplitterDistance;
            Config.Instance.adminSplitCont4Dist = kryptonSplitContainer4.SplitterDistance;
            Config.Instance.Save();
        }
        #region Панель
        private void cbDateType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Modes: 0 single date, 1 month, 2 period, 3 period shifted by one time, 4 period with
            // separate begin and end times. Only modes 2 to 4 show the end date, mode 3 shows one
            // time box, and mode 4 shows two.
            switch (cbDateType.SelectedIndex)
            {
                case 0://Дата
                    dtpDateE.Visible = false;
                    lTime.Visible = txtTime.Visible = btnTimeUp.Visible = btnTimeDown.Visible = false;
                    txtTimeB.Visible = btnTimeUpB.Visible = btnTimeDownB.Visible = false;
                    txtTimeE.Visible = btnTimeUpE.Visible = btnTimeDownE.Visible = false;
                    // Calls dtpDateB_ValueChanged so the hidden end date follows the begin date
                    // right away.
                    dtpDateB_ValueChanged(dtpDateB, new EventArgs());
                    break;
                case 1://Месяц
                    dtpDateE.Visible = false;
                    dtpDateB_ValueChanged(dtpDateB, new EventArgs());
                    lTime.Visible = txtTime.Visible = btnTimeUp.Visible = btnTimeDown.Visible = false;
                    txtTimeB.Visible = btnTimeUpB.Visible = btnTimeDownB.Visible = false;
                    txtTimeE.Visible = btnTimeUpE.Visible = btnTimeDownE.Visible = false;
                    break;
                case 2://Период
                    dtpDateE.Visible = true;
                    lTime.Visible = txtTime.Visible = btnTimeUp.Visible = btnTimeDown.Visible = false;
                    txtTimeB.Visible = btnTimeUpB.Visible = btnTimeDownB.Visible = false;
                    txtTimeE.Visible = btnTimeUpE.Visible = btnTimeDownE.Visible = false;
                    break;
                case 3://Период со сдвигом
                    dtpDateE.Visible = true;
                    lTime.Visible = txtTime.Visible = btnTimeUp.Visible = btnTimeDown.Visible = true;
                    txtTimeB.Visible = btnTimeUpB.Visible = btnTimeDownB.Visible = false;
                    txtTimeE.Visible = btnTimeUpE.Visible = btnTimeDownE.Visible = false;
                    break;
                case 4://Период со временем
                    dtpDateE.Visible = true;
                    lTime.Visible = txtTime.Visible = btnTimeUp.Visible = btnTimeDown.Visible = false;
                    txtTimeB.Visible = btnTimeUpB.Visible = btnTimeDownB.Visible = true;
                    txtTimeE.Visible = btnTimeUpE.Visible = btnTimeDownE.Visible = true;
                    break;
            }
        }

        private void dtpDateB_ValueChanged(object sender, EventArgs e)
        {
            // In single-date mode the end date copies the begin date. In month mode both are
            // snapped to the month's first and last day; in a 30-day month any day becomes day 1
            // to day 30.
            if (cbDateType.SelectedIndex == 0)
                dtpDateE.Value = dtpDateB.Value;
            if (cbDateType.SelectedIndex == 1)
            {
                // Changing dtpDateB here raises ValueChanged again, but the value is already on
                // day 1, so the second pass changes nothing.
                dtpDateB.Value = new DateTime(dtpDateB.Value.Year, dtpDateB.Value.Month, 1);
                dtpDateE.Value = new DateTime(dtpDateB.Value.Year, dtpDateB.Value.Month, DateTime.DaysInMonth(dtpDateB.Value.Year, dtpDateB.Value.Month));
            }
        }

        private void btnTimeUp_Click(object sender, EventArgs e)
        {
            var txt = (MaskedTextBox)((Button)sender).Tag;
            int t = MainVar.TxtToMin(txt.Text);
            // Steps forward by 30 minutes. Going past 1440 wraps to 0, e.g. 1430 + 30 = 1460
            // becomes 0. Exactly 1440 is kept.
            t += 30;
            if (t > 1440) t = 0;
            txt.Text = MainVar.MinToTxt(t);
        }

        private void btnTimeDown_Click(object sender, EventArgs e)
        {
            var txt = (MaskedTextBox)((Button)sender).Tag;
            int t = MainVar.TxtToMin(txt.Text);
            // Steps back by 30 minutes. Going below 0 wraps to 1440, e.g. 0 - 30 = -30 becomes
            // 1440.
            t -= 30;
            if (t < 0) t = 1440;

            txt.Text = MainVar.MinToTxt(t);
        }

        #endregion
        /// <summary>
        /// Runs the selected report for the given range into rg's grid, creating a ReportGrid when
        /// rg is null. The dialog is shown only if the grid is not already visible. It stops
        /// quietly if InitFields fails.
        /// </summary>
        public void refreshReportGrid(DateTime dtBegin, DateTime dtEnd, ReportGrid rg)
        {
            if (gridReports.SelectedRows.Count == 0)
                return;
            int id = (int)gridReports.SelectedRows[0].Cells["r_id"].Value;
            DbReport report = new DbReport(ReportDataModule.localDM) { Id = id };
            if (!report.InitFields())
                return;

            report.Mode = DbReport.ExecMode.Normal;
            report.WinHandle = Handle;
            report.DateFrom = dtBegin;
            report.DateTo = dtEnd;
            if (rg == null)
                rg = new ReportGrid(this);
            report.Execute(rg.reportDataGridView);
            if (!rg.Visible)
                rg.ShowDialog();
        }
        private void btnExec_Click(object sender, EventArgs e)
        {
            if (gridReports.SelectedRows.Count == 0)
                return;

            int id = (int)gridReports.SelectedRows[0].Cells["r_id"].Value;
            DbReport report = new DbReport(ReportDataModule.localDM) { Id = id };
            if (!report.InitFields())
                return;

            // The range starts at midnight of the begin date and ends at midnight after the end
            // date, so the whole last day is included.
            DateTime begin = dtpDateB.Value.Date;
            DateTime end = dtpDateE.Value.Date.AddDays(1);

            if (cbDateType.SelectedIndex == 3)
            {
                // Mode 3 shifts both ends by the same number of minutes. A shift of 480 with begin
                // and end on day D gives D + 480 minutes to D + 1 day + 480 minutes.
                begin = begin.AddMinutes(MainVar.TxtToMin(txtTime.Text));
                end = end.AddMinutes(MainVar.TxtToMin(txtTime.Text));
            }
            if (cbDateType.SelectedIndex == 4)
            {
                begin = begin.AddMinutes(MainVar.TxtToMin(txtTimeB.Text));
                // Mode 4 ends at the end date plus its own time, not at the next day.
                end = dtpDateE.Value.Date.AddMinutes(MainVar.TxtToMin(txtTimeE.Text));
            }
            report.Mode = DbReport.ExecMode.Normal;
            report.WinHandle = Handle;
            report.DateFrom = begin;
            report.DateTo = end;
            // A report with an empty template file shows its rows in a ReportGrid dialog.
            // Otherwise it runs with no grid.
            if (report.TemplateFile.Equals(""))
            {
                ReportGrid rg = new ReportGrid(this);
                report.Execute(rg.reportDataGridView);
                if (!rg.Visible)
                    rg.ShowDialog();
            }
            else
                report.Execute(null);
        }
    }
}
