/*
 * Runs an administration window for report templates as a chain of master and detail views. A tree
 * of groups and reports fills the report grid. The selected report fills the folder filter and the
 * parameter-group grid, and the selected parameter group fills the parameter and object grids.
 * RefreshGrids rebuilds this chain from a chosen level, while the AutoRefresh flag stops the
 * selection handlers from reloading in the middle of a rebind. Config.Instance keeps selections,
 * window bounds and splitter positions between sessions. Toolbar buttons open editor dialogs,
 * delete rows, export or import reports, and dragging a tree node writes its new parent to the
 * database.
 */
using System;
using ARM.Common;
using ARM.Properties;
using ComponentFactory.Krypton.Toolkit;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Drawing;
using System.Text;
using Common;

namespace ARM
{
	/// <summary>
	/// The top splitter pairs the group tree with the report grid; the bottom one holds the
	/// parameter-group grid next to the parameter grid, with the object grid below them.
	/// </summary>
	public class AdminPage : KryptonForm
	{
		/// <summary>
		/// Tree node captured in ItemDrag and moved by DragDrop; it is never the root, because
		/// ItemDrag returns early at level 0.
		/// </summary>
		private TreeNode sourceNode;
		/// <summary>
		/// Last group node that DragOver accepted as a drop target; it is not cleared when the
		/// pointer leaves that node, so DragDrop and the expand timer use the most recent valid
		/// target.
		/// </summary>
		private TreeNode overNode;
		/// <summary>
		/// False while the report grid is rebound, so that column-width events raised by binding
		/// and restoring widths are not saved back as user settings.
		/// </summary>
		private bool saveReportGridColWidth;
		/// <summary>
		/// Gates the selection-change handlers; RefreshGrids sets it false while it rebinds grids,
		/// so each level loads once in order instead of through nested handler calls.
		/// </summary>
		private bool AutoRefresh = true;

		private IContainer components;
		private KryptonPanel kryptonPanel;
		private KryptonSplitContainer kryptonSplitContainer1;
		private KryptonSplitContainer kryptonSplitContainer2;
		private KryptonSplitContainer kryptonSplitContainer3;
		private KryptonSplitContainer kryptonSplitContainer4;
		private ToolStrip toolStrip1;
		private ToolStrip toolStrip2;
		private ToolStrip toolStrip3;
		private KryptonHeader kryptonLabel1;
		private KryptonHeader kryptonLabel2;
		private KryptonHeader kryptonLabel5;
		private KryptonHeader kryptonLabel3;
		private KryptonDataGridView gridReports;
		private KryptonDataGridView gridParamGroups;
		private KryptonDataGridView gridParams;
		private KryptonDataGridView gridObjects;
		private ToolStripButton tsBtnNewGroup;
		private ToolStripButton tsBtnEditGroup;
		private ToolStripButton tsBtnRemoveGroup;
		private ToolStripButton tsBtnNewReport;
		private ToolStripButton tsBtnEditReport;
		private ToolStripButton tsBtnRemoveReport;
		private ToolStripButton tsBtnNewParam;
		private ToolStripButton tsBtnEditParam;
		private ToolStripButton tsBtnRemoveParam;
		private KryptonPanel panelFolders;
		private KryptonLabel kryptonLabel4;
		private KryptonComboBox cbFolders;
		private ToolStripButton btExportRep;
		private ToolStripButton btImportRep;
		private ImageList imlTree;
		private System.Windows.Forms.Timer tmrExpand;
		private TreeView tvReports;
		private KryptonHeaderGroup hgrRep;
		private TreeFinder trfRep;
		private SortButton sortButton;

		public AdminPage()
		{
			InitializeComponent();
			// The full refresh runs here, but the constructor then clears AutoRefresh, so
			// selection events raised before the form is shown are ignored until AdminPage_Shown
			// turns it back on.
			RefreshGrids(0);
			AutoRefresh = false;
		}

		/// <summary>
		/// Binds the grid to the reports whose ids are in the comma-separated list and then
		/// reselects the last report stored in Config; a null or empty list unbinds the grid
		/// instead of querying.
		/// </summary>
		private static void GetReportList(KryptonDataGridView grid, string reportIds)
		{
			try
			{
				if (string.IsNullOrEmpty(reportIds))
				{
					grid.DataSource = null;
					return;
				}
				DataSet ds = DataModule.GetReportList("reportList", reportIds, MainVar.UserInfo.RepList);
				grid.DataSource = ds;
				grid.DataMember = "reportList";
				grid.Columns["r_id"].HeaderText = CommonResource.colNum;
				grid.Columns["r_id"].Visible = true;
				grid.Columns["r_name"].HeaderText = CommonResource.lblName;
				grid.Columns["r_name"].MinimumWidth = 150;
				grid.Columns["r_template"].HeaderText = CommonResource.cTemplPath;
				grid.Columns["r_docmode"].HeaderText = CommonResource.colTypeShow;
				// If no row's r_id matches the stored id, the selection the grid chose on binding
				// is kept.
				SetSelected(grid, "r_id", Config.Instance.adminPageSelectedReport.ToString());
			}
			catch (Exception e)
			{
				// Any failure, including a missing column name, is shown to the user as the full
				// exception text.
				MessageBox.Show(e.ToString());
			}
		}

		/// <summary>
		/// Loads the parameter groups of report rid, filtered by folder, where -2 is passed when
		/// the combo box has no selection. It restores the stored pl_gid row, and any exception is
		/// caught with no message.
		/// </summary>
		private static void GetParamGroups(KryptonDataGridView grid, int rid, int folder)
		{
			try
			{
				DataSet ds = DataModule.GetParamGroups("paramGroups", rid, folder);
				grid.DataSource = ds;
				grid.DataMember = "paramGroups";
				grid.Columns["voc_id"].HeaderText = "ID";
				grid.Columns["voc_id"].Visible = false;
				grid.Columns["voc_txt"].HeaderText = CommonResource.cParam;
				grid.Columns["voc_txt"].MinimumWidth = 150;
				grid.Columns["pl_edirect_str"].HeaderText = CommonResource.colChange;
				grid.Columns["pl_direct"].HeaderText = "V";
				grid.Columns["pl_step"].HeaderText = CommonResource.errStep;
				grid.Columns["pl_zone"].Visible = false;
				grid.Columns["voc_param"].Visible = false;
				grid.Columns["pl_gid"].Visible = false;
				grid.Columns["folder_name"].Visible = true;
				grid.Columns["folder_name"].HeaderText = CommonResource.cGroup;
				grid.Columns["folder_name"].MinimumWidth = 200;
				grid.Columns["pl_edirect"].Visible = false;
				SetSelected(grid, "pl_gid", Config.Instance.adminPageSelectedParamGroup.ToString());
			}
			catch
			{
			}
		}

		/// <summary>
		/// Fills the folder combo box for report rid and shows the filter panel only when
		/// DataModule reports at least one user folder for that report.
		/// </summary>
		private void GetFolders(int rid)
		{
			try
			{
				DataSet ds = DataModule.GetParamFoldersForFilter("paramGroups", rid);
				cbFolders.DataSource = ds.Tables["paramGroups"];
				cbFolders.DisplayMember = "voc_txt";
				cbFolders.ValueMember = "voc_id";
				int count = DataModule.GetParamUserFoldersCount(rid);
				panelFolders.Visible = count > 0;
			}
			catch
			{
			}
		}

		/// <summary>
		/// Binds the parameters of one parameter group, identified by the selected group row's
		/// fields; when a grid has no selection those fields arrive as -1 from GetGridColumn.
		/// </summary>
		private static void GetParams(KryptonDataGridView grid, int rid, int gid, int pl_direct, int pl_step, int pl_edirect, int pl_gid)
		{
			try
			{
				DataSet ds = DataModule.GetParamList("paramList", rid, gid, pl_direct, pl_step, pl_edirect, pl_gid);
				grid.DataSource = ds;
				grid.DataMember = "paramList";
				grid.Columns["pl_id"].HeaderText = "ID";
				grid.Columns["pl_id"].Visible = false;
				grid.Columns["p_id"].HeaderText = "ParamID";
				grid.Columns["p_id"].Visible = false;
				grid.Columns["p_name"].HeaderText = CommonResource.cParam;
				grid.Columns["p_name"].MinimumWidth = 150;
				grid.Columns["pl_x"].HeaderText = "X";
				grid.Columns["pl_y"].HeaderText = "Y";
				grid.Columns["pl_insert"].HeaderText = "I";
				grid.Columns["pl_objdirect"].Visible = false;
			}
			catch
			{
			}
		}

		private static void GetObjects(KryptonDataGridView grid, int rid, int gid, int pl_direct, int pl_step, int pl_edirect, int pl_gid)
		{
			try
			{
				// The final -1 is passed unchanged to GetObjectList; exceptions here are ignored
				// as in the other loaders.
				DataSet ds = DataModule.GetObjectList("objectList", rid, gid, pl_direct, pl_step, pl_edirect, pl_gid, -1);
				grid.DataSource = ds;
				grid.DataMember = "objectList";
				grid.Columns["id"].HeaderText = "ID";
				grid.Columns["id"].Visible = false;
				grid.Columns["name"].HeaderText = CommonResource.lblName;
			}
			catch
			{
			}
		}

		/// <summary>
		/// Level picks where the chain starts: 0 reloads the tree and everything below it, 1 starts
		/// at reports, 2 at parameter groups, 3 only params and objects, and 4 or more reloads
		/// nothing. For example, RefreshGrids(2) runs RefreshParamGoups and then
		/// RefreshParamsAndObjects.
		/// </summary>
		public void RefreshGrids(int level)
		{
			AutoRefresh = false;
			if (level < 1)
			{
				RefreshGroups();
			}
			if (level < 2)
			{
				RefreshReports();
			}
			if (level < 3)
			{
				RefreshParamGoups();
			}
			if (level < 4)
			{
				RefreshParamsAndObjects();
			}
			// AutoRefresh is set to true on exit even when a caller had it false, as the
			// constructor did.
			AutoRefresh = true;
		}

		/// <summary>
		/// Рекурсивный метод конструирует список отчетов через запятую, Видимых для текущей ноды и всех ее потомков
		/// </summary>
		/// <param name="curNode">Начальный узел</param>
		string GetSelectedReports(TreeNode curNode)
		{
			// Nodes need a non-null Tag, because it is read with ToString.
			if (curNode == null)
			{
				return string.Empty;
			}
			StringBuilder s = new StringBuilder();
			if (curNode.Tag.ToString() == "REPORT")
			{
				s.AppendFormat(",{0}", curNode.Name);
			}
			else
			{
				foreach (TreeNode n in curNode.Nodes)
				{
					string str = GetSelectedReports(n);
					if (!string.IsNullOrEmpty(str))
					{
						s.AppendFormat(",{0}", str);
					}
				}
			}
			// Each level prefixes its parts with a comma and trims the outer ones. A group holding
			// report node "5" and a subgroup holding "7" yields ",5,7", which is trimmed to "5,7";
			// groups with no reports return "" and are skipped.
			return s.ToString().Trim(new [] { ',' });
		}

		public void RefreshGroups()
		{
			// Rebuilds the tree in the sort order chosen on the sort button, then reselects the
			// node saved in Config. Indexing Nodes[0] assumes the fill left at least one root.
			DataModule.FillGroupTree(tvReports, imlTree, sortButton.SortOrder);
			SetSelected(null, Config.Instance.AdminPageSelectedNodeName, Config.Instance.AdminPageSelectedNodeType);
			tvReports.Nodes[0].Expand();
		}

		private void RefreshReports()
		{
			// Width saving is switched off across rebinding and restoring, so neither one writes
			// widths back to the settings.
			saveReportGridColWidth = false;
			string str = GetSelectedReports(tvReports.SelectedNode);
			GetReportList(gridReports, str);
			MainVar.RestoreGridColumnsWidth("ReportAdminPage_GridReports", gridReports);
			saveReportGridColWidth = true;
		}

		public void RefreshParamGoups()
		{
			int rid = Convert.ToInt32(GetGridColumn(gridReports, "r_id"));
			GetFolders(rid);
			// -2 stands for "no folder selected" in the same way as in
			// cbFolders_SelectionChangeCommitted.
			int folder = cbFolders.SelectedValue == null ? -2 : Convert.ToInt32(cbFolders.SelectedValue);
			GetParamGroups(gridParamGroups, rid, folder);
		}

		/// <summary>
		/// All keys come from the currently selected rows, so the report and parameter-group grids
		/// must already be rebound before this runs, which RefreshGrids ensures by its order.
		/// </summary>
		public void RefreshParamsAndObjects()
		{
			int gid = Convert.ToInt32(GetGridColumn(gridParamGroups, "voc_id"));
			int pl_direct = Convert.ToInt32(GetGridColumn(gridParamGroups, "pl_direct"));
			int pl_step = Convert.ToInt32(GetGridColumn(gridParamGroups, "pl_step"));
			int pl_edirect = Convert.ToInt32(GetGridColumn(gridParamGroups, "pl_edirect"));
			int rid = Convert.ToInt32(GetGridColumn(gridReports, "r_id"));
			int pl_gid = Convert.ToInt32(GetGridColumn(gridParamGroups, "pl_gid"));
			GetParams(gridParams, rid, gid, pl_direct, pl_step, pl_edirect, pl_gid);
			GetObjects(gridObjects, rid, gid, pl_direct, pl_step, pl_edirect, pl_gid);
		}

		/// <summary>
		/// Returns the named cell of the first selected row, or the boxed integer -1 when nothing
		/// is selected, so callers converting with Convert.ToInt32 get -1 as the "none" key.
		/// </summary>
		public object GetGridColumn(KryptonDataGridView dgv, string name)
		{
			DataGridViewSelectedRowCollection rows = dgv.SelectedRows;
			if (rows.Count == 0)
			{
				return -1;
			}
			return rows[0].Cells[name].Value;
		}

		private void tsBtnNewGroup_Click(object sender, EventArgs e)
		{
			int? parent_id;
			// A node named "null" has no numeric id, so the new group is created without a parent.
			if (tvReports.SelectedNode.Name == "null")
			{
				parent_id = null;
			}
			else
			{
				parent_id = Convert.ToInt32(tvReports.SelectedNode.Name);
			}
			var grp = new GroupEditor(parent_id);
			grp.ShowDialog();
			// Creating, editing or removing anything in the tree reloads every level, since the
			// tree structure feeds all later grids.
			RefreshGrids(0);
		}

		private void tsBtnEditGroup_Click(object sender, EventArgs e)
		{
			if (tvReports.SelectedNode == null)
			{
				var err = new ErrForm(CommonResource.cErrEditNode, CommonResource.cChooseNodeEdit, string.Empty);
				err.ShowDialog();
				return;
			}
			var grp = new GroupEditor(Convert.ToInt32(tvReports.SelectedNode.Name), tvReports.SelectedNode.Text);
			grp.ShowDialog();
			RefreshGrids(0);
		}

		private void tsBtnRemoveGroup_Click(object sender, EventArgs e)
		{
			if (tvReports.SelectedNode == null)
			{
				var err = new ErrForm(CommonResource.cErrDelNode, CommonResource.cChooseNodeDel, string.Empty);
				err.ShowDialog();
				return;
			}
			if (MessageBox.Show(this, string.Format(CommonResource.txtDelNode, tvReports.SelectedNode.Text), CommonResource.cDelNode, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
			{
				return;
			}
			int gid = Convert.ToInt32(tvReports.SelectedNode.Name);
			Program.Logger.ToLog(CommonResource.cDelGr + gid, MsgType.WARNING);
			DataModule.RemoveGroup(gid);
			RefreshGrids(0);
		}

		private void tsBtnNewReport_Click(object sender, EventArgs e)
		{
			if (tvReports.SelectedNode == null)
			{
				var err = new ErrForm(CommonResource.cErrCreateTempl, CommonResource.cChooseGr, string.Empty);
				err.ShowDialog();
				return;
			}
			int? gid;
			string path;
			if (tvReports.SelectedNode.Tag.ToString() == "REPORT")
			{
				// For a selected report node, the new report goes into that report's parent group.
				// A parent at level 0 is the root, so no group id is passed, and the parent's text
				// is passed as the path.
				gid = (tvReports.SelectedNode.Parent.Level == 0) ? null : (int?)Convert.ToInt32(tvReports.SelectedNode.Parent.Name);
				path = tvReports.SelectedNode.Parent.Text;
			}
			else
			{
				gid = (tvReports.SelectedNode.Level == 0) ? null : (int?)Convert.ToInt32(tvReports.SelectedNode.Name);
				path = tvReports.SelectedNode.Text;
			}
			var rep = new ReportEditor(-1, gid, path);
			rep.ShowDialog();
			RefreshGrids(0);
		}

		private void tsBtnEditReport_Click(object sender, EventArgs e)
		{
			if (gridReports.SelectedRows.Count == 0)
			{
				var err = new ErrForm(CommonResource.cErrEditTempl, CommonResource.cChooseEditTempl, "");
				err.ShowDialog();
				return;
			}
			int? gid;
			string path;
			if (tvReports.SelectedNode.Tag.ToString() == "REPORT")
			{
				gid = (tvReports.SelectedNode.Parent.Level == 0) ? null : (int?)Convert.ToInt32(tvReports.SelectedNode.Parent.Name);
				path = tvReports.SelectedNode.Parent.Text;
			}
			else
			{
				gid = (tvReports.SelectedNode.Level == 0) ? null : (int?)Convert.ToInt32(tvReports.SelectedNode.Name);
				path = tvReports.SelectedNode.Text;
			}
			var rep = new ReportEditor(Convert.ToInt32(gridReports.SelectedRows[0].Cells["r_id"].Value), gid, path);
			rep.ShowDialog();
			RefreshGrids(0);
		}

		private void tsBtnRemoveReport_Click(object sender, EventArgs e)
		{
			if (gridReports.SelectedRows.Count == 0)
			{
				var err = new ErrForm(CommonResource.cErrDelTempl, CommonResource.cChooseDelTempl, "");
				err.ShowDialog();
				return;
			}
			if (MessageBox.Show(this, string.Format(CommonResource.txtDelTempl, gridReports.SelectedRows[0].Cells["r_name"].Value), CommonResource.cDelTempl, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.Cancel)
			{
				return;
			}
			// The id is read from the cell text, so any cell value whose string form is an integer
			// is accepted.
			int id = int.Parse(gridReports.SelectedRows[0].Cells["r_id"].Value.ToString());
			Program.Logger.ToLog(CommonResource.cDelRep + id,
				MsgType.WARNING);
			DataModule.RemoveReport(id);
			RefreshGrids(0);
		}

		private void tsBtnNewParam_Click(object sender, EventArgs e)
		{
			if (gridReports.SelectedRows.Count == 0)
			{
				var err = new ErrForm(CommonResource.cError, CommonResource.cSelTempl, "");
				err.ShowDialog();
				return;
			}
			// -1 for the parameter id and every key except the report id makes ParamEditor start a
			// new parameter for that report.
			Form frmPE = new ParamEditor(-1, int.Parse(gridReports.SelectedRows[0].Cells["r_id"].Value.ToString()), -1, -1, -1, -1, -1, -1, -1);
			frmPE.Icon = Icon;
			frmPE.ShowDialog();
			// Level 2 keeps the tree and the report grid selection and reloads only the parameter
			// groups and what depends on them.
			RefreshGrids(2);
		}

		private void tsBtnRemoveParam_Click(object sender, EventArgs e)
		{
			if (gridParamGroups.SelectedRows.Count == 0)
			{
				var err = new ErrForm(CommonResource.cErrDelParam, CommonResource.cChooseDelParam, "");
				err.ShowDialog();
				return;
			}
			if (MessageBox.Show(this, string.Format(CommonResource.txtDelParam, gridParamGroups.SelectedRows[0].Cells["voc_txt"].Value), CommonResource.cDelParam, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.Cancel)
			{
				return;
			}
			// The deletion key is built from the same five parameter-group fields plus the report
			// id that RefreshParamsAndObjects uses to load the parameter list.
			int gid = Convert.ToInt32(GetGridColumn(gridParamGroups, "voc_id"));
			int pl_direct = Convert.ToInt32(GetGridColumn(gridParamGroups, "pl_direct"));
			int pl_step = Convert.ToInt32(GetGridColumn(gridParamGroups, "pl_step"));
			int pl_gid = Convert.ToInt32(GetGridColumn(gridParamGroups, "pl_gid"));
			int pl_edirect = Convert.ToInt32(GetGridColumn(gridParamGroups, "pl_edirect"));

			int rid = Convert.ToInt32(GetGridColumn(gridReports, "r_id"));
			Program.Logger.ToLog(CommonResource.cDelParam + ", rid=" + rid +
				" pl_gid = " + pl_gid + " name = " + gridParamGroups.SelectedRows[0].Cells["voc_txt"].Value,
				MsgType.WARNING);
			DataModule.RemoveParam(rid, gid, pl_direct, pl_step, pl_edirect, pl_gid);
			RefreshGrids(2);
		}

		private void tsBtnEditParam_Click(object sender, EventArgs e)
		{
			if (gridParamGroups.SelectedRows.Count == 0)
			{
				var err = new ErrForm(CommonResource.cError, CommonResource.cChooseEditParam, "");
				err.ShowDialog();
				return;
			}
			int gid = Convert.ToInt32(GetGridColumn(gridParamGroups, "voc_id"));
			int pl_direct = Convert.ToInt32(GetGridColumn(gridParamGroups, "pl_direct"));
			// pl_objdirect and pl_id come from the parameter grid, not the group grid; if no
			// parameter row is selected both are -1.
			int pl_objdirect = Convert.ToInt32(GetGridColumn(gridParams, "pl_objdirect"));
			int pl_step = Convert.ToInt32(GetGridColumn(gridParamGroups, "pl_step"));
			int pl_edirect = Convert.ToInt32(GetGridColumn(gridParamGroups, "pl_edirect"));
			int pl_zone = Convert.ToInt32(GetGridColumn(gridParamGroups, "pl_zone"));
			int rid = Convert.ToInt32(GetGridColumn(gridReports, "r_id"));
			int pl_gid = Convert.ToInt32(GetGridColumn(gridParamGroups, "pl_gid"));
			Form frmPE = new ParamEditor(Convert.ToInt32(GetGridColumn(gridParams, "pl_id")), rid, gid, pl_direct, pl_step, pl_edirect, pl_zone, pl_gid, pl_objdirect);
			frmPE.Icon = Icon;
			frmPE.ShowDialog();
			RefreshGrids(2);
		}

		private void AdminPage_KeyUp(object sender, KeyEventArgs e)
		{
			// This key handler sees Escape from any child control because KeyPreview is set to
			// true in InitializeComponent.
			if (e.KeyCode == Keys.Escape)
			{
				Close();
			}
		}

		private void AdminPage_Load(object sender, EventArgs e)
		{
			// An empty point or size, or a splitter distance of 0, is treated as "never saved",
			// and in that case the designer value is kept.
			WindowState = Config.Instance.adminPageState;
			if (Config.Instance.adminPageLoc != Point.Empty)
			{
				Location = Config.Instance.adminPageLoc;
			}
			if (Config.Instance.adminPageSize != Size.Empty)
			{
				Size = Config.Instance.adminPageSize;
			}
			if (Config.Instance.adminSplitCont1Dist != 0)
			{
				kryptonSplitContainer1.SplitterDistance = Config.Instance.adminSplitCont1Dist;
			}
			if (Config.Instance.adminSplitCont2Dist != 0)
			{
				kryptonSplitContainer2.SplitterDistance = Config.Instance.adminSplitCont2Dist;
			}
			if (Config.Instance.adminSplitCont3Dist != 0)
			{
				kryptonSplitContainer3.SplitterDistance = Config.Instance.adminSplitCont3Dist;
			}
			if (Config.Instance.adminSplitCont4Dist != 0)
			{
				kryptonSplitContainer4.SplitterDistance = Config.Instance.adminSplitCont4Dist;
			}
			SetLang();
		}

		/// <summary>
		/// Replaces the designer captions and tooltips with localized strings from CommonResource;
		/// the parameter buttons get only tooltips, so their Text stays as set in the designer.
		/// </summary>
		private void SetLang()
		{
			Text = CommonResource.cAllAboutTempl;
			kryptonLabel2.Text = CommonResource.cNodes;
			kryptonLabel1.Text = CommonResource.cTemplates;
			kryptonLabel3.Text = CommonResource.cContTempl;
			kryptonLabel5.Text = CommonResource.cListParam;
			kryptonLabel4.Text = CommonResource.cFilterGr;
			tsBtnNewGroup.Text = CommonResource.cAddNode;
			tsBtnEditGroup.Text = CommonResource.cEditNode;
			tsBtnRemoveGroup.Text = CommonResource.cRemovNode;
			tsBtnNewGroup.ToolTipText = CommonResource.cAddNode;
			tsBtnEditGroup.ToolTipText = CommonResource.cEditNode;
			tsBtnRemoveGroup.ToolTipText = CommonResource.cRemovNode;
			tsBtnNewReport.ToolTipText = CommonResource.cAddTempl;
			tsBtnEditReport.ToolTipText = CommonResource.cEditTempl;
			tsBtnRemoveReport.ToolTipText = CommonResource.cRemovTempl;
			btExportRep.ToolTipText = CommonResource.cExpTempl;
			btImportRep.ToolTipText = CommonResource.cImpTempl;
			tsBtnNewReport.Text = CommonResource.cAddTempl;
			tsBtnEditReport.Text = CommonResource.cEditTempl;
			tsBtnRemoveReport.Text = CommonResource.cRemovTempl;
			btExportRep.Text = CommonResource.cExpTempl;
			btImportRep.Text = CommonResource.cImpTempl;
			tsBtnNewParam.ToolTipText = CommonResource.cAddParam;
			tsBtnEditParam.ToolTipText = CommonResource.cEditParam;
			tsBtnRemoveParam.ToolTipText = CommonResource.cRemovParam;
		}

		private void AdminPage_FormClosed(object sender, FormClosedEventArgs e)
		{
			Config.Instance.adminPageState = WindowState;
			// Bounds are stored only in the Normal state, so closing while maximized or minimized
			// does not overwrite the restored size and position.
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

		/// <summary>
		/// Moves the grid's current cell to column 1 of the first row whose fName cell text equals
		/// value. In full-row selection mode this selects that row; when nothing matches, the
		/// selection is left as it is.
		/// </summary>
		static void SetSelected(KryptonDataGridView grid, string fName, string value)
		{
			foreach (DataGridViewRow row in grid.Rows)
			{
				if (row.Cells[fName].Value.ToString() != value)
				{
					continue;
				}
				grid.CurrentCell = row.Cells[1];
				return;
			}
		}

		/// <summary>
		/// Searches the tree depth first, starting at the roots when pointNode is null, for a node
		/// whose Name equals id and whose Tag equals type. A match ends only the loop at its own
		/// level.
		/// </summary>
		private void SetSelected(TreeNode pointNode, int id, string type)
		{
			foreach (TreeNode rootNode in (pointNode == null) ? tvReports.Nodes : pointNode.Nodes)
			{
				if (rootNode.Name == id.ToString() && rootNode.Tag.ToString() == type)
				{
					tvReports.SelectedNode = rootNode;
					break;
				}
				SetSelected(rootNode, id, type);
			}
			// If nothing matched, the first root is selected. This fallback runs only at the top
			// call or for root-level children, so deeper recursive calls do not pick it.
			if ((pointNode == null || pointNode.Level == 0) && tvReports.SelectedNode == null && tvReports.Nodes.Count > 0)
			{
				tvReports.SelectedNode = tvReports.Nodes[0];
			}
			if (tvReports.SelectedNode != null)
				tvReports.SelectedNode.Expand();
		}

		private void AdminPage_Shown(object sender, EventArgs e)
		{
			AutoRefresh = true;
		}

		private void tvReports_AfterSelect(object sender, TreeViewEventArgs e)
		{
			if (AutoRefresh)
			{
				// A node named "null" is stored as -1, and SetSelected later compares that -1
				// against node names when it restores the selection.
				Config.Instance.AdminPageSelectedNodeName = (tvReports.SelectedNode != null) && (tvReports.SelectedNode.Name != "null") ? Convert.ToInt32(tvReports.SelectedNode.Name) : -1;
				Config.Instance.AdminPageSelectedNodeType = (tvReports.SelectedNode != null) ? tvReports.SelectedNode.Tag.ToString() : string.Empty;
				RefreshReports();
			}
			// Кнопки редактирования/удаления групп доступны, только если есть выделенный node и
			// Этот node - это группа отчетов
			tsBtnEditGroup.Enabled = tsBtnRemoveGroup.Enabled = (tvReports.SelectedNode != null) && (tvReports.SelectedNode.Level > 0) && (tvReports.SelectedNode.Tag.ToString() != "REPORT");
			tsBtnNewGroup.Enabled = tvReports.SelectedNode.Tag.ToString() != "REPORT";
		}

		private void gridReports_SelectionChanged(object sender, EventArgs e)
		{
			if (AutoRefresh)
			{
				// Reselecting a report rebinds the parameter-group grid, and that grid's own
				// SelectionChanged then reloads params and objects, so one click flows down the
				// whole chain.
				Config.Instance.adminPageSelectedReport = Convert.ToInt32(GetGridColumn(gridReports, "r_id"));
				RefreshParamGoups();
			}
		}

		private void gridParamGroups_SelectionChanged(object sender, EventArgs e)
		{
			if (AutoRefresh)
			{
				Config.Instance.adminPageSelectedParamGroup = Convert.ToInt32(GetGridColumn(gridParamGroups, "pl_gid"));
				RefreshParamsAndObjects();
			}
		}

		private void cbFolders_SelectionChangeCommitted(object sender, EventArgs e)
		{
			if (AutoRefresh)
			{
				// A folder change reloads only the parameter-group grid; params and objects follow
				// through that grid's SelectionChanged handler.
				Config.Instance.adminPageSelectedReport = Convert.ToInt32(GetGridColumn(gridReports, "r_id"));
				int folder = (cbFolders.SelectedValue == null) ? -2 : Convert.ToInt32(cbFolders.SelectedValue);
				GetParamGroups(gridParamGroups, Config.Instance.adminPageSelectedReport, folder);
			}
		}

		private void btExportRep_Click(object sender, EventArgs e)
		{
			if (gridReports.SelectedRows.Count == 0)
			{
				Err.ShowError(CommonResource.cError, CommonResource.cSelRepExport);
				return;
			}
			int r_id = int.Parse(gridReports.SelectedRows[0].Cells["r_id"].Value.ToString());
			try
			{
				// A success message is shown only when ExportReport returns true; on false nothing
				// is shown.
				if (IEReport.ExportReport(r_id))
				{
					Err.ShowError(CommonResource.cExec, CommonResource.cExportOk);
				}
			}
			catch (Exception ex)
			{
				Err.ShowError(CommonResource.cErrExportRep, CommonResource.cErrExport, ex.ToString());
			}
		}

		private void btImportRep_Click(object sender, EventArgs e)
		{
			if (tvReports.SelectedNode == null)
			{
				Err.ShowError(CommonResource.cError, CommonResource.cChooseGrImport);
				return;
			}
			try
			{
				int? g_id = null;
				// The group id stays null for the root and for a report sitting directly under the
				// root. Otherwise it is the selected group's id, or the id of a report's parent
				// group.
				if ((tvReports.SelectedNode.Level != 0)
					&& ((tvReports.SelectedNode.Level != 1) || (tvReports.SelectedNode.Tag.ToString() != "REPORT")))
				{
					g_id = tvReports.SelectedNode.Tag.ToString() == "REPORT"
							   ? Convert.ToInt32(tvReports.SelectedNode.Parent.Name)
							   : Convert.ToInt32(tvReports.SelectedNode.Name);
				}
				string imp_reports = string.Empty;
				if (IEReport.ImportReport(g_id, ref imp_reports))
				{
					RefreshGrids(0);
					Err.ShowError(CommonResource.cExec, CommonResource.cImportFinish, imp_reports);
				}
				else
				{
					// A failed import shows a message only when the importer filled in some text.
					if (imp_reports != "")
						Err.ShowError(CommonResource.cError, CommonResource.cErrImportRep + "!", imp_reports);
				}
			}
			catch (Exception ex)
			{
				Err.ShowError(CommonResource.cErrImportRep, CommonResource.cErrImportRepCritic, ex.ToString());
			}
		}

		private void tvReports_DragDrop(object sender, DragEventArgs e)
		{
			// The hover-expand timer is stopped first so it cannot expand overNode after the drop.
			tmrExpand.Enabled = false;
			if (e.Effect != DragDropEffects.Move)
			{
				return;
			}
			if (overNode != null)
			{
				// The node is detached before the update and then attached under overNode. GROUP
				// nodes get a new voc_param; other nodes get a new r_gid, with 100000 subtracted
				// from the node name to form r_id.
				sourceNode.Remove();
				//Save new node settings to database
				string query = (sourceNode.Tag.ToString() == "GROUP")
								   ? "UPDATE rs_vocab SET voc_param = {0} WHERE voc_id = {1} AND voc_gid = 0"
								   : "UPDATE rt_report SET r_gid = {0} WHERE r_id = {1} - 100000";
				DataModule.localDM.ExecCommand(query, overNode.Name, sourceNode.Name);

				overNode.Nodes.Add(sourceNode);
				overNode.Expand();
				tvReports.Invalidate();
			}
			// The dragged node is reselected even when no target was accepted, which fires
			// AfterSelect and refreshes the report grid.
			tvReports.SelectedNode = sourceNode;
		}

		private void tvReports_DragOver(object sender, DragEventArgs e)
		{
			// A drop is allowed only onto a GROUP node other than the dragged node and its current
			// parent. Hovering the same node on two DragOver events in a row keeps the timer
			// running so tmrExpand_Tick can open it.
			e.Effect = DragDropEffects.None;
			Point pt = tvReports.PointToClient(new Point(e.X, e.Y));
			TreeNode curNode = tvReports.GetNodeAt(pt);
			tmrExpand.Enabled = overNode == curNode;
			if (curNode == null)
			{
				return;
			}
			if (((curNode != sourceNode) && (curNode != sourceNode.Parent)) && (curNode.Tag.ToString() == "GROUP"))
			{
				e.Effect = DragDropEffects.Move;
				overNode = curNode;
			}
		}

		private void tvReports_ItemDrag(object sender, ItemDragEventArgs e)
		{
			// The root cannot be dragged. The node is collapsed before DoDragDrop so its own
			// children are not shown as drop targets during the drag.
			TreeNode selectedNode = tvReports.SelectedNode;
			if (selectedNode == null || selectedNode.Level == 0)
			{
				return;
			}
			sourceNode = selectedNode;
			sourceNode.Collapse();
			DoDragDrop(sourceNode, DragDropEffects.Move);
		}

		private void tvReports_MouseDown(object sender, MouseEventArgs e)
		{
			// Selecting the node under the cursor on mouse down makes ItemDrag, which reads
			// SelectedNode, drag the node that was pressed.
			Point point = new Point(e.X, e.Y);
			TreeNode nodeAt = tvReports.GetNodeAt(point);
			if (nodeAt != null)
			{
				tvReports.SelectedNode = nodeAt;
			}
		}

		private void tvReports_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
			{
				tvReports.SelectedNode = e.Node;
			}
		}

		private void tmrExpand_Tick(object sender, EventArgs e)
		{
			// Runs once per hover: the timer turns itself off before expanding the node.
			tmrExpand.Enabled = false;
			if (overNode != null)
			{
				overNode.Expand();
			}
		}

		private void gridReports_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
		{
			if (saveReportGridColWidth)
			{
				MainVar.SaveGridColumnsWidth("ReportAdminPage_GridReports", gridReports);
			}
		}

		private void gridReports_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
		{
			// A double-click goes through the toolbar handler, so the same "nothing selected"
			// check applies.
			tsBtnEditReport.PerformClick();
		}

		private void gridParamGroups_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
		{
			tsBtnEditParam.PerformClick();
		}

		private void sortButton_BtnSortClickEvent(object sender, EventArgs e)
		{
			RefreshGroups();
		}

		/// <summary>
		/// Disposes the designer container, which owns the image list and the expand timer.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer-built layout and event wiring. The expand timer interval is 1000 ms, the folder
		/// panel lies over the top of the lower area, and the form handles Escape through
		/// KeyPreview.
		/// </summary>
		private void InitializeComponent()
		{
			components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(AdminPage));
			kryptonPanel = new KryptonPanel();
			kryptonSplitContainer1 = new KryptonSplitContainer();
			kryptonSplitContainer2 = new KryptonSplitContainer();
			tvReports = new TreeView();
			hgrRep = new KryptonHeaderGroup();
			trfRep = new TreeFinder();
			sortButton = new SortButton();
			kryptonLabel2 = new KryptonHeader();
			toolStrip1 = new ToolStrip();
			tsBtnNewGroup = new ToolStripButton();
			tsBtnEditGroup = new ToolStripButton();
			tsBtnRemoveGroup = new ToolStripButton();
			gridReports = new KryptonDataGridView();
			kryptonLabel1 = new KryptonHeader();
			toolStrip2 = new ToolStrip();
			tsBtnNewReport = new ToolStripButton();
			tsBtnEditReport = new ToolStripButton();
			tsBtnRemoveReport = new ToolStripButton();
			btExportRep = new ToolStripButton();
			btImportRep = new ToolStripButton();
			panelFolders = new KryptonPanel();
			kryptonLabel4 = new KryptonLabel();
			cbFolders = new KryptonComboBox();
			kryptonSplitContainer3 = new KryptonSplitContainer();
			kryptonSplitContainer4 = new KryptonSplitContainer();
			gridParamGroups = new KryptonDataGridView();
			gridParams = new KryptonDataGridView();
			kryptonLabel3 = new KryptonHeader();
			gridObjects = new KryptonDataGridView();
			kryptonLabel5 = new KryptonHeader();
			toolStrip3 = new ToolStrip();
			tsBtnNewParam = new ToolStripButton();
			tsBtnEditParam = new ToolStripButton();
			tsBtnRemoveParam = new ToolStripButton();
			imlTree = new ImageList(components);
			tmrExpand = new System.Windows.Forms.Timer(components);
			((ISupportInitialize)kryptonPanel).BeginInit();
			((ISupportInitialize)kryptonSplitContainer1).BeginInit();
			((ISupportInitialize)kryptonSplitContainer1.Panel1).BeginInit();
			kryptonSplitContainer1.Panel1.SuspendLayout();
			((ISupportInitialize)kryptonSplitContainer1.Panel2).BeginInit();
			kryptonSplitContainer1.Panel2.SuspendLayout();
			kryptonSplitContainer1.SuspendLayout();
			((ISupportInitialize)kryptonSplitContainer2).BeginInit();
			((ISupportInitialize)kryptonSplitContainer2.Panel1).BeginInit();
			kryptonSplitContainer2.Panel1.SuspendLayout();
			((ISupportInitialize)kryptonSplitContainer2.Panel2).BeginInit();
			kryptonSplitContainer2.Panel2.SuspendLayout();
			kryptonSplitContainer2.SuspendLayout();
			((ISupportInitialize)hgrRep).BeginInit();
			((ISupportInitialize)hgrRep.Panel).BeginInit();
			hgrRep.Panel.SuspendLayout();
			hgrRep.SuspendLayout();
			toolStrip1.SuspendLayout();
			((ISupportInitialize)gridReports).BeginInit();
			toolStrip2.SuspendLayout();
			((ISupportInitialize)panelFolders).BeginInit();
			panelFolders.SuspendLayout();
			((ISupportInitialize)cbFolders).BeginInit();
			((ISupportInitialize)kryptonSplitContainer3).BeginInit();
			((ISupportInitialize)kryptonSplitContainer3.Panel1).BeginInit();
			kryptonSplitContainer3.Panel1.SuspendLayout();
			((ISupportInitialize)kryptonSplitContainer3.Panel2).BeginInit();
			kryptonSplitContainer3.Panel2.SuspendLayout();
			kryptonSplitContainer3.SuspendLayout();
			((ISupportInitialize)kryptonSplitContainer4).BeginInit();
			((ISupportInitialize)kryptonSplitContainer4.Panel1).BeginInit();
			kryptonSplitContainer4.Panel1.SuspendLayout();
			((ISupportInitialize)kryptonSplitContainer4.Panel2).BeginInit();
			kryptonSplitContainer4.Panel2.SuspendLayout();
			kryptonSplitContainer4.SuspendLayout();
			((ISupportInitialize)gridParamGroups).BeginInit();
			((ISupportInitialize)gridParams).BeginInit();
			((ISupportInitialize)gridObjects).BeginInit();
			toolStrip3.SuspendLayout();
			SuspendLayout();
			// 
			// kryptonPanel
			// 
			kryptonPanel.Dock = DockStyle.Fill;
			kryptonPanel.Location = new Point(0, 0);
			kryptonPanel.Name = "kryptonPanel";
			kryptonPanel.Size = new Size(788, 467);
			kryptonPanel.TabIndex = 0;
			// 
			// kryptonSplitContainer1
			// 
			kryptonSplitContainer1.Cursor = Cursors.Default;
			kryptonSplitContainer1.Dock = DockStyle.Fill;
			kryptonSplitContainer1.FixedPanel = FixedPanel.Panel1;
			kryptonSplitContainer1.Location = new Point(0, 0);
			kryptonSplitContainer1.Name = "kryptonSplitContainer1";
			kryptonSplitContainer1.Orientation = Orientation.Horizontal;
			kryptonSplitContainer1.Panel1.Controls.Add(kryptonSplitContainer2);
			kryptonSplitContainer1.Panel2.Controls.Add(panelFolders);
			kryptonSplitContainer1.Panel2.Controls.Add(kryptonSplitContainer3);
			kryptonSplitContainer1.Panel2.Controls.Add(toolStrip3);
			kryptonSplitContainer1.SeparatorStyle = SeparatorStyle.HighProfile;
			kryptonSplitContainer1.Size = new Size(788, 467);
			kryptonSplitContainer1.SplitterDistance = 207;
			kryptonSplitContainer1.TabIndex = 1;
			// 
			// kryptonSplitContainer2
			// 
			kryptonSplitContainer2.Cursor = Cursors.Default;
			kryptonSplitContainer2.Dock = DockStyle.Fill;
			kryptonSplitContainer2.Location = new Point(0, 0);
			kryptonSplitContainer2.Name = "kryptonSplitContainer2";
			kryptonSplitContainer2.Panel1.Controls.Add(tvReports);
			kryptonSplitContainer2.Panel1.Controls.Add(hgrRep);
			kryptonSplitContainer2.Panel1.Controls.Add(kryptonLabel2);
			kryptonSplitContainer2.Panel1.Controls.Add(toolStrip1);
			kryptonSplitContainer2.Panel2.Controls.Add(gridReports);
			kryptonSplitContainer2.Panel2.Controls.Add(kryptonLabel1);
			kryptonSplitContainer2.Panel2.Controls.Add(toolStrip2);
			kryptonSplitContainer2.SeparatorStyle = SeparatorStyle.HighProfile;
			kryptonSplitContainer2.Size = new Size(788, 207);
			kryptonSplitContainer2.SplitterDistance = 218;
			kryptonSplitContainer2.TabIndex = 0;
			// 
			// tvReports
			// 
			tvReports.AllowDrop = true;
			tvReports.Dock = DockStyle.Fill;
			tvReports.HideSelection = false;
			tvReports.Location = new Point(0, 69);
			tvReports.Name = "tvReports";
			tvReports.Size = new Size(218, 138);
			tvReports.TabIndex = 38;
			tvReports.ItemDrag += new ItemDragEventHandler(tvReports_ItemDrag);
			tvReports.AfterSelect += new TreeViewEventHandler(tvReports_AfterSelect);
			tvReports.NodeMouseClick += new TreeNodeMouseClickEventHandler(tvReports_NodeMouseClick);
			tvReports.DragDrop += new DragEventHandler(tvReports_DragDrop);
			tvReports.DragOver += new DragEventHandler(tvReports_DragOver);
			tvReports.MouseDown += new MouseEventHandler(tvReports_MouseDown);
			// 
			// hgrRep
			// 
			hgrRep.AutoSize = true;
			hgrRep.Dock = DockStyle.Top;
			hgrRep.GroupBackStyle = (PaletteBackStyle)55;
			hgrRep.HeaderVisiblePrimary = false;
			hgrRep.HeaderVisibleSecondary = false;
			hgrRep.Location = new Point(0, 43);
			hgrRep.Margin = new Padding(0);
			hgrRep.Name = "hgrRep";
			hgrRep.Panel.Controls.Add(trfRep);
			hgrRep.Panel.Controls.Add(sortButton);
			hgrRep.Size = new Size(218, 26);
			hgrRep.TabIndex = 37;
			hgrRep.ValuesPrimary.Heading = "";
			hgrRep.ValuesPrimary.Image = (Image)resources.GetObject("hgrRep.ValuesPrimary.Image");
			hgrRep.ValuesSecondary.Heading = "";
			// 
			// trfRep
			// 
			trfRep.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			trfRep.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			trfRep.Collapsed = true;
			trfRep.Location = new Point(-1, -1);
			trfRep.Margin = new Padding(4);
			trfRep.Name = "trfRep";
			trfRep.Size = new Size(192, 23);
			trfRep.TabIndex = 31;
			trfRep.Tree = tvReports;
			// 
			// sortButton
			// 
			sortButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			sortButton.Location = new Point(191, 0);
			sortButton.Margin = new Padding(0);
			sortButton.Name = "sortButton";
			sortButton.Size = new Size(26, 22);
			sortButton.SortOrder = TreeSortOrder.Number;
			sortButton.TabIndex = 30;
			sortButton.BtnSortClickEvent += new EventHandler(sortButton_BtnSortClickEvent);
			// 
			// kryptonLabel2
			// 
			kryptonLabel2.Dock = DockStyle.Top;
			kryptonLabel2.HeaderStyle = HeaderStyle.Primary;
			kryptonLabel2.Location = new Point(0, 25);
			kryptonLabel2.Name = "kryptonLabel2";
			kryptonLabel2.Size = new Size(218, 18);
			kryptonLabel2.StateNormal.Content.LongText.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
			kryptonLabel2.StateNormal.Content.LongText.ImageStyle = PaletteImageStyle.Inherit;
			kryptonLabel2.StateNormal.Content.LongText.Trim = PaletteTextTrim.Inherit;
			kryptonLabel2.StateNormal.Content.ShortText.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));
			kryptonLabel2.StateNormal.Content.ShortText.ImageStyle = PaletteImageStyle.Inherit;
			kryptonLabel2.StateNormal.Content.ShortText.Trim = PaletteTextTrim.Inherit;
			kryptonLabel2.TabIndex = 5;
			kryptonLabel2.Values.Description = "";
			kryptonLabel2.Values.Heading = "Узлы";
			kryptonLabel2.Values.Image = null;
			// 
			// toolStrip1
			// 
			toolStrip1.Font = new Font("Segoe UI", 9F);
			toolStrip1.Items.AddRange(new ToolStripItem[] { tsBtnNewGroup, tsBtnEditGroup, tsBtnRemoveGroup });
			toolStrip1.Location = new Point(0, 0);
			toolStrip1.Name = "toolStrip1";
			toolStrip1.Size = new Size(218, 25);
			toolStrip1.TabIndex = 0;
			toolStrip1.Text = "toolStrip1";
			// 
			// tsBtnNewGroup
			// 
			tsBtnNewGroup.DisplayStyle = ToolStripItemDisplayStyle.Image;
			tsBtnNewGroup.Image = (Image)resources.GetObject("tsBtnNewGroup.Image");
			tsBtnNewGroup.ImageTransparentColor = Color.Magenta;
			tsBtnNewGroup.Name = "tsBtnNewGroup";
			tsBtnNewGroup.Size = new Size(23, 22);
			tsBtnNewGroup.Text = "Добавить узел";
			tsBtnNewGroup.Click += new EventHandler(tsBtnNewGroup_Click);
			// 
			// tsBtnEditGroup
			// 
			tsBtnEditGroup.DisplayStyle = ToolStripItemDisplayStyle.Image;
			tsBtnEditGroup.Image = (Image)resources.GetObject("tsBtnEditGroup.Image");
			tsBtnEditGroup.ImageTransparentColor = Color.Magenta;
			tsBtnEditGroup.Name = "tsBtnEditGroup";
			tsBtnEditGroup.Size = new Size(23, 22);
			tsBtnEditGroup.Text = "Редактировать узел";
			tsBtnEditGroup.Click += new EventHandler(tsBtnEditGroup_Click);
			// 
			// tsBtnRemoveGroup
			// 
			tsBtnRemoveGroup.DisplayStyle = ToolStripItemDisplayStyle.Image;
			tsBtnRemoveGroup.Image = (Image)resources.GetObject("tsBtnRemoveGroup.Image");
			tsBtnRemoveGroup.ImageTransparentColor = Color.Magenta;
			tsBtnRemoveGroup.Name = "tsBtnRemoveGroup";
			tsBtnRemoveGroup.Size = new Size(23, 22);
			tsBtnRemoveGroup.Text = "Удалить узел";
			tsBtnRemoveGroup.Click += new EventHandler(tsBtnRemoveGroup_Click);
			// 
			// gridReports
			// 
			gridReports.AllowUserToAddRows = false;
			gridReports.AllowUserToDeleteRows = false;
			gridReports.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
			gridReports.ColumnHeadersHeight = 20;
			gridReports.Dock = DockStyle.Fill;
			gridReports.Location = new Point(0, 43);
			gridReports.MultiSelect = false;
			gridReports.Name = "gridReports";
			gridReports.ReadOnly = true;
			gridReports.RowHeadersVisible = false;
			gridReports.RowHeadersWidth = 51;
			gridReports.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			gridReports.Size = new Size(565, 164);
			gridReports.StateNormal.Background.Color1 = Color.White;
			gridReports.StateNormal.Background.ImageStyle = PaletteImageStyle.Inherit;
			gridReports.TabIndex = 4;
			gridReports.CellDoubleClick += new DataGridViewCellEventHandler(gridReports_CellDoubleClick);
			gridReports.ColumnWidthChanged += new DataGridViewColumnEventHandler(gridReports_ColumnWidthChanged);
			gridReports.SelectionChanged += new EventHandler(gridReports_SelectionChanged);
			// 
			// kryptonLabel1
			// 
			kryptonLabel1.Dock = DockStyle.Top;
			kryptonLabel1.HeaderStyle = HeaderStyle.Primary;
			kryptonLabel1.ImeMode = ImeMode.NoControl;
			kryptonLabel1.Location = new Point(0, 25);
			kryptonLabel1.Name = "kryptonLabel1";
			kryptonLabel1.Size = new Size(565, 18);
			kryptonLabel1.StateNormal.Content.LongText.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
			kryptonLabel1.StateNormal.Content.LongText.ImageStyle = PaletteImageStyle.Inherit;
			kryptonLabel1.StateNormal.Content.LongText.Trim = PaletteTextTrim.Inherit;
			kryptonLabel1.StateNormal.Content.ShortText.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));
			kryptonLabel1.StateNormal.Content.ShortText.ImageStyle = PaletteImageStyle.Inherit;
			kryptonLabel1.StateNormal.Content.ShortText.Trim = PaletteTextTrim.Inherit;
			kryptonLabel1.TabIndex = 3;
			kryptonLabel1.Values.Description = "";
			kryptonLabel1.Values.Heading = "Шаблоны";
			kryptonLabel1.Values.Image = null;
			// 
			// toolStrip2
			// 
			toolStrip2.Font = new Font("Segoe UI", 9F);
			toolStrip2.Items.AddRange(new ToolStripItem[] { tsBtnNewReport, tsBtnEditReport, tsBtnRemoveReport, btExportRep, btImportRep });
			toolStrip2.Location = new Point(0, 0);
			toolStrip2.Name = "toolStrip2";
			toolStrip2.Size = new Size(565, 25);
			toolStrip2.TabIndex = 1;
			toolStrip2.Text = "toolStrip2";
			// 
			// tsBtnNewReport
			// 
			tsBtnNewReport.DisplayStyle = ToolStripItemDisplayStyle.Image;
			tsBtnNewReport.Image = (Image)resources.GetObject("tsBtnNewReport.Image");
			tsBtnNewReport.ImageTransparentColor = Color.Magenta;
			tsBtnNewReport.Name = "tsBtnNewReport";
			tsBtnNewReport.Size = new Size(23, 22);
			tsBtnNewReport.Text = "Добавить шаблон";
			tsBtnNewReport.Click += new EventHandler(tsBtnNewReport_Click);
			// 
			// tsBtnEditReport
			// 
			tsBtnEditReport.DisplayStyle = ToolStripItemDisplayStyle.Image;
			tsBtnEditReport.Image = (Image)resources.GetObject("tsBtnEditReport.Image");
			tsBtnEditReport.ImageTransparentColor = Color.Magenta;
			tsBtnEditReport.Name = "tsBtnEditReport";
			tsBtnEditReport.Size = new Size(23, 22);
			tsBtnEditReport.Text = "Редактировать шаблон";
			tsBtnEditReport.Click += new EventHandler(tsBtnEditReport_Click);
			// 
			// tsBtnRemoveReport
			// 
			tsBtnRemoveReport.DisplayStyle = ToolStripItemDisplayStyle.Image;
			tsBtnRemoveReport.Image = (Image)resources.GetObject("tsBtnRemoveReport.Image");
			tsBtnRemoveReport.ImageTransparentColor = Color.Magenta;
			tsBtnRemoveReport.Name = "tsBtnRemoveReport";
			tsBtnRemoveReport.Size = new Size(23, 22);
			tsBtnRemoveReport.Text = "Удалить шаблон";
			tsBtnRemoveReport.Click += new EventHandler(tsBtnRemoveReport_Click);
			// 
			// btExportRep
			// 
			btExportRep.DisplayStyle = ToolStripItemDisplayStyle.Image;
			btExportRep.Image = Resources.next_page_256x256;
			btExportRep.ImageTransparentColor = Color.Magenta;
			btExportRep.Name = "btExportRep";
			btExportRep.Size = new Size(23, 22);
			btExportRep.Text = "Экспорт отчета";
			btExportRep.Click += new EventHandler(btExportRep_Click);
			// 
			// btImportRep
			// 
			btImportRep.DisplayStyle = ToolStripItemDisplayStyle.Image;
			btImportRep.Image = Resources.back_256x256;
			btImportRep.ImageTransparentColor = Color.Magenta;
			btImportRep.Name = "btImportRep";
			btImportRep.Size = new Size(23, 22);
			btImportRep.Text = "Импорт отчета";
			btImportRep.Click += new EventHandler(btImportRep_Click);
			// 
			// panelFolders
			// 
			panelFolders.Controls.Add(kryptonLabel4);
			panelFolders.Controls.Add(cbFolders);
			panelFolders.Location = new Point(141, 1);
			panelFolders.Name = "panelFolders";
			panelFolders.Size = new Size(292, 22);
			panelFolders.TabIndex = 3;
			// 
			// kryptonLabel4
			// 
			kryptonLabel4.Dock = DockStyle.Left;
			kryptonLabel4.Location = new Point(0, 0);
			kryptonLabel4.Name = "kryptonLabel4";
			kryptonLabel4.Size = new Size(87, 22);
			kryptonLabel4.TabIndex = 3;
			kryptonLabel4.Values.Text = "Фильтр групп";
			// 
			// cbFolders
			// 
			cbFolders.Dock = DockStyle.Right;
			cbFolders.DropDownStyle = ComboBoxStyle.DropDownList;
			cbFolders.DropDownWidth = 205;
			cbFolders.Location = new Point(87, 0);
			cbFolders.Name = "cbFolders";
			cbFolders.Size = new Size(205, 21);
			cbFolders.TabIndex = 2;
			cbFolders.SelectionChangeCommitted += new EventHandler(cbFolders_SelectionChangeCommitted);
			// 
			// kryptonSplitContainer3
			// 
			kryptonSplitContainer3.Cursor = Cursors.Default;
			kryptonSplitContainer3.Dock = DockStyle.Fill;
			kryptonSplitContainer3.Location = new Point(0, 25);
			kryptonSplitContainer3.Name = "kryptonSplitContainer3";
			kryptonSplitContainer3.Orientation = Orientation.Horizontal;
			kryptonSplitContainer3.Panel1.Controls.Add(kryptonSplitContainer4);
			kryptonSplitContainer3.Panel1.Controls.Add(kryptonLabel3);
			kryptonSplitContainer3.Panel2.Controls.Add(gridObjects);
			kryptonSplitContainer3.Panel2.Controls.Add(kryptonLabel5);
			kryptonSplitContainer3.SeparatorStyle = SeparatorStyle.HighProfile;
			kryptonSplitContainer3.Size = new Size(788, 230);
			kryptonSplitContainer3.SplitterDistance = 131;
			kryptonSplitContainer3.TabIndex = 0;
			// 
			// kryptonSplitContainer4
			// 
			kryptonSplitContainer4.Cursor = Cursors.Default;
			kryptonSplitContainer4.Dock = DockStyle.Fill;
			kryptonSplitContainer4.Location = new Point(0, 18);
			kryptonSplitContainer4.Name = "kryptonSplitContainer4";
			kryptonSplitContainer4.Panel1.Controls.Add(gridParamGroups);
			kryptonSplitContainer4.Panel2.Controls.Add(gridParams);
			kryptonSplitContainer4.SeparatorStyle = SeparatorStyle.HighProfile;
			kryptonSplitContainer4.Size = new Size(788, 113);
			kryptonSplitContainer4.SplitterDistance = 532;
			kryptonSplitContainer4.TabIndex = 1;
			// 
			// gridParamGroups
			// 
			gridParamGroups.AllowUserToAddRows = false;
			gridParamGroups.AllowUserToDeleteRows = false;
			gridParamGroups.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
			gridParamGroups.ColumnHeadersHeight = 20;
			gridParamGroups.Dock = DockStyle.Fill;
			gridParamGroups.Location = new Point(0, 0);
			gridParamGroups.MultiSelect = false;
			gridParamGroups.Name = "gridParamGroups";
			gridParamGroups.ReadOnly = true;
			gridParamGroups.RowHeadersVisible = false;
			gridParamGroups.RowHeadersWidth = 51;
			gridParamGroups.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			gridParamGroups.Size = new Size(532, 113);
			gridParamGroups.StateNormal.Background.Color1 = Color.White;
			gridParamGroups.StateNormal.Background.ImageStyle = PaletteImageStyle.Inherit;
			gridParamGroups.TabIndex = 1;
			gridParamGroups.CellDoubleClick += new DataGridViewCellEventHandler(gridParamGroups_CellDoubleClick);
			gridParamGroups.SelectionChanged += new EventHandler(gridParamGroups_SelectionChanged);
			// 
			// gridParams
			// 
			gridParams.AllowUserToAddRows = false;
			gridParams.AllowUserToDeleteRows = false;
			gridParams.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
			gridParams.ColumnHeadersHeight = 20;
			gridParams.Dock = DockStyle.Fill;
			gridParams.Location = new Point(0, 0);
			gridParams.MultiSelect = false;
			gridParams.Name = "gridParams";
			gridParams.ReadOnly = true;
			gridParams.RowHeadersVisible = false;
			gridParams.RowHeadersWidth = 51;
			gridParams.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			gridParams.Size = new Size(251, 113);
			gridParams.StateNormal.Background.Color1 = Color.FromArgb(224, 224, 224);
			gridParams.StateNormal.Background.ImageStyle = PaletteImageStyle.Inherit;
			gridParams.TabIndex = 1;
			// 
			// kryptonLabel3
			// 
			kryptonLabel3.Dock = DockStyle.Top;
			kryptonLabel3.HeaderStyle = HeaderStyle.Primary;
			kryptonLabel3.Location = new Point(0, 0);
			kryptonLabel3.Name = "kryptonLabel3";
			kryptonLabel3.Size = new Size(788, 18);
			kryptonLabel3.StateNormal.Content.LongText.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
			kryptonLabel3.StateNormal.Content.LongText.ImageStyle = PaletteImageStyle.Inherit;
			kryptonLabel3.StateNormal.Content.LongText.Trim = PaletteTextTrim.Inherit;
			kryptonLabel3.StateNormal.Content.ShortText.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));
			kryptonLabel3.StateNormal.Content.ShortText.ImageStyle = PaletteImageStyle.Inherit;
			kryptonLabel3.StateNormal.Content.ShortText.Trim = PaletteTextTrim.Inherit;
			kryptonLabel3.TabIndex = 2;
			kryptonLabel3.Values.Description = "";
			kryptonLabel3.Values.Heading = "Состав шаблона";
			kryptonLabel3.Values.Image = null;
			// 
			// gridObjects
			// 
			gridObjects.AllowUserToAddRows = false;
			gridObjects.AllowUserToDeleteRows = false;
			gridObjects.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
			gridObjects.ColumnHeadersHeight = 20;
			gridObjects.Dock = DockStyle.Fill;
			gridObjects.Location = new Point(0, 18);
			gridObjects.MultiSelect = false;
			gridObjects.Name = "gridObjects";
			gridObjects.ReadOnly = true;
			gridObjects.RowHeadersVisible = false;
			gridObjects.RowHeadersWidth = 51;
			gridObjects.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			gridObjects.Size = new Size(788, 76);
			gridObjects.StateNormal.Background.Color1 = Color.FromArgb(224, 224, 224);
			gridObjects.StateNormal.Background.ImageStyle = PaletteImageStyle.Inherit;
			gridObjects.TabIndex = 6;
			// 
			// kryptonLabel5
			// 
			kryptonLabel5.Dock = DockStyle.Top;
			kryptonLabel5.HeaderStyle = HeaderStyle.Primary;
			kryptonLabel5.Location = new Point(0, 0);
			kryptonLabel5.Name = "kryptonLabel5";
			kryptonLabel5.Size = new Size(788, 18);
			kryptonLabel5.StateNormal.Content.LongText.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
			kryptonLabel5.StateNormal.Content.LongText.ImageStyle = PaletteImageStyle.Inherit;
			kryptonLabel5.StateNormal.Content.LongText.Trim = PaletteTextTrim.Inherit;
			kryptonLabel5.StateNormal.Content.ShortText.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));
			kryptonLabel5.StateNormal.Content.ShortText.ImageStyle = PaletteImageStyle.Inherit;
			kryptonLabel5.StateNormal.Content.ShortText.Trim = PaletteTextTrim.Inherit;
			kryptonLabel5.TabIndex = 5;
			kryptonLabel5.Values.Description = "";
			kryptonLabel5.Values.Heading = "Список точек выбранного параметра";
			kryptonLabel5.Values.Image = null;
			// 
			// toolStrip3
			// 
			toolStrip3.Font = new Font("Segoe UI", 9F);
			toolStrip3.Items.AddRange(new ToolStripItem[] { tsBtnNewParam, tsBtnEditParam, tsBtnRemoveParam });
			toolStrip3.Location = new Point(0, 0);
			toolStrip3.Name = "toolStrip3";
			toolStrip3.Size = new Size(788, 25);
			toolStrip3.TabIndex = 1;
			toolStrip3.Text = "toolStrip3";
			// 
			// tsBtnNewParam
			// 
			tsBtnNewParam.DisplayStyle = ToolStripItemDisplayStyle.Image;
			tsBtnNewParam.Image = (Image)resources.GetObject("tsBtnNewParam.Image");
			tsBtnNewParam.ImageTransparentColor = Color.Magenta;
			tsBtnNewParam.Name = "tsBtnNewParam";
			tsBtnNewParam.Size = new Size(23, 22);
			tsBtnNewParam.Text = "Добавить параметр";
			tsBtnNewParam.Click += new EventHandler(tsBtnNewParam_Click);
			// 
			// tsBtnEditParam
			// 
			tsBtnEditParam.DisplayStyle = ToolStripItemDisplayStyle.Image;
			tsBtnEditParam.Image = (Image)resources.GetObject("tsBtnEditParam.Image");
			tsBtnEditParam.ImageTransparentColor = Color.Magenta;
			tsBtnEditParam.Name = "tsBtnEditParam";
			tsBtnEditParam.Size = new Size(23, 22);
			tsBtnEditParam.Text = "Редактировать параметр";
			tsBtnEditParam.Click += new EventHandler(tsBtnEditParam_Click);
			// 
			// tsBtnRemoveParam
			// 
			tsBtnRemoveParam.DisplayStyle = ToolStripItemDisplayStyle.Image;
			tsBtnRemoveParam.Image = (Image)resources.GetObject("tsBtnRemoveParam.Image");
			tsBtnRemoveParam.ImageTransparentColor = Color.Magenta;
			tsBtnRemoveParam.Name = "tsBtnRemoveParam";
			tsBtnRemoveParam.Size = new Size(23, 22);
			tsBtnRemoveParam.Text = " Удалить параметр";
			tsBtnRemoveParam.Click += new EventHandler(tsBtnRemoveParam_Click);
			// 
			// imlTree
			// 
			imlTree.ImageStream = (ImageListStreamer)resources.GetObject("imlTree.ImageStream");
			imlTree.TransparentColor = Color.Transparent;
			imlTree.Images.SetKeyName(0, "ReportIco");
			imlTree.Images.SetKeyName(1, "MSPACKAGE");
			// 
			// tmrExpand
			// 
			tmrExpand.Interval = 1000;
			tmrExpand.Tick += new EventHandler(tmrExpand_Tick);
			// 
			// AdminPage
			// 
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(788, 467);
			Controls.Add(kryptonSplitContainer1);
			Controls.Add(kryptonPanel);
			Icon = (Icon)resources.GetObject("$this.Icon");
			KeyPreview = true;
			Name = "AdminPage";
			ShowInTaskbar = false;
			Text = "Всё о шаблонах...";
			FormClosed += new FormClosedEventHandler(AdminPage_FormClosed);
			Load += new EventHandler(AdminPage_Load);
			Shown += new EventHandler(AdminPage_Shown);
			KeyUp += new KeyEventHandler(AdminPage_KeyUp);
			((ISupportInitialize)kryptonPanel).EndInit();
			((ISupportInitialize)kryptonSplitContainer1.Panel1).EndInit();
			kryptonSplitContainer1.Panel1.ResumeLayout(false);
			((ISupportInitialize)kryptonSplitContainer1.Panel2).EndInit();
			kryptonSplitContainer1.Panel2.ResumeLayout(false);
			kryptonSplitContainer1.Panel2.PerformLayout();
			((ISupportInitialize)kryptonSplitContainer1).EndInit();
			kryptonSplitContainer1.ResumeLayout(false);
			((ISupportInitialize)kryptonSplitContainer2.Panel1).EndInit();
			kryptonSplitContainer2.Panel1.ResumeLayout(false);
			kryptonSplitContainer2.Panel1.PerformLayout();
			((ISupportInitialize)kryptonSplitContainer2.Panel2).EndInit();
			kryptonSplitContainer2.Panel2.ResumeLayout(false);
			kryptonSplitContainer2.Panel2.PerformLayout();
			((ISupportInitialize)kryptonSplitContainer2).EndInit();
			kryptonSplitContainer2.ResumeLayout(false);
			((ISupportInitialize)hgrRep.Panel).EndInit();
			hgrRep.Panel.ResumeLayout(false);
			((ISupportInitialize)hgrRep).EndInit();
			hgrRep.ResumeLayout(false);
			toolStrip1.ResumeLayout(false);
			toolStrip1.PerformLayout();
			((ISupportInitialize)gridReports).EndInit();
			toolStrip2.ResumeLayout(false);
			toolStrip2.PerformLayout();
			((ISupportInitialize)panelFolders).EndInit();
			panelFolders.ResumeLayout(false);
			panelFolders.PerformLayout();
			((ISupportInitialize)cbFolders).EndInit();
			((ISupportInitialize)kryptonSplitContainer3.Panel1).EndInit();
			kryptonSplitContainer3.Panel1.ResumeLayout(false);
			kryptonSplitContainer3.Panel1.PerformLayout();
			((ISupportInitialize)kryptonSplitContainer3.Panel2).EndInit();
			kryptonSplitContainer3.Panel2.ResumeLayout(false);
			kryptonSplitContainer3.Panel2.PerformLayout();
			((ISupportInitialize)kryptonSplitContainer3).EndInit();
			kryptonSplitContainer3.ResumeLayout(false);
			((ISupportInitialize)kryptonSplitContainer4.Panel1).EndInit();
			kryptonSplitContainer4.Panel1.ResumeLayout(false);
			((ISupportInitialize)kryptonSplitContainer4.Panel2).EndInit();
			kryptonSplitContainer4.Panel2.ResumeLayout(false);
			((ISupportInitialize)kryptonSplitContainer4).EndInit();
			kryptonSplitContainer4.ResumeLayout(false);
			((ISupportInitialize)gridParamGroups).EndInit();
			((ISupportInitialize)gridParams).EndInit();
			((ISupportInitialize)gridObjects).EndInit();
			toolStrip3.ResumeLayout(false);
			toolStrip3.PerformLayout();
			ResumeLayout(false);
		}
	}
}
