/*
 * A dialog that creates or edits one report parameter: it chooses a parameter group and parameter,
 * coordinates and directions, per-element output settings and a set of checked objects in a tree.
 * On load it fills the lists from ReportDataModule. In edit mode it restores the saved parameter,
 * elements and object checks. Choosing a group reloads the parameter list, and choosing a
 * parameter reads its mode and rebuilds the element rows. Apply validates, then writes the
 * parameter, elements and objects. Form size, location and splitter position are kept in
 * ARM.Config between openings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace fensaVel
{
	public partial class ParamForm : ComponentFactory.Krypton.Toolkit.KryptonForm
	{
		public Common.FormMode fMode;
		private readonly int reportId;
		/// <summary>
		/// -1 means a new parameter; InsertParam assigns the real id through ref, and later element
		/// and object writes use it.
		/// </summary>
		private int paramId = -1;
		/// <summary>
		/// Read from rep_sql.sql_mode in cbParam_SelectedIndexChanged; 0 shows the group field and
		/// adds two extra output choices. It keeps its previous value when sql_mode comes back
		/// empty.
		/// </summary>
		private int paramMode;
		/// <summary>
		/// One entry per element row built by CreateElements; Check and Commit read the row
		/// controls through it.
		/// </summary>
		private List<ParamElement> ParamElementList;
		/// <summary>
		/// Set true only after Commit finishes every write, so BtnApply_Click keeps the form open
		/// on failure.
		/// </summary>
		private bool committed;

		public ParamForm(int reportId_, int paramId_)
		{
			reportId = reportId_;
			paramId = paramId_;
			InitializeComponent();
		}

		private void ParamEditor_Load(object sender, EventArgs e)
		{
			InitForm();

			// размер формы параметра
			if (ARM.Config.Instance.paramFormSize.Height + ARM.Config.Instance.paramFormSize.Width != 0)
			{
				Size = ARM.Config.Instance.paramFormSize;
				Location = ARM.Config.Instance.paramFormLoc;
				kryptonSplitContainer1.SplitterDistance = ARM.Config.Instance.paramFormMainSplitterDistanse;
			}
		}

		private void InitForm()
		{
			ParamElementList = new List<ParamElement>();
			GetVocGroups();
			LoadTreeView();
			// Defaults for a new parameter; edit mode overwrites them below.
			lbDirect.SelectedIndex = 0;
			lbGroupDirect.SelectedIndex = 0;

			if (paramId == -1)
			{
				fMode = Common.FormMode.fmNew;
			}
			else
			{
				fMode = Common.FormMode.fmEdit;
				var paramRow = ReportDataModule.GetParam(paramId);
				if (paramRow != null)
				{
					cbParamGroup.SelectedValue = paramRow["p_gid"].ToString();
					// The handlers are called directly so the lists fill in order: group gives
					// cbParam, parameter gives cbGroupField and the element rows the loop below
					// relies on.
					cbParamGroup_SelectedIndexChanged(null, null);
					cbParam.SelectedValue = paramRow["p_id"].ToString();
					cbParam_SelectedIndexChanged(null, null);
					cbGroupField.SelectedValue = paramRow["groupFieldName"].ToString();
					cbParamGroup.Enabled = false;
					cbParam.Enabled = false;
					edRegion.Text = paramRow["paramcoord"].ToString();
					edDataRegion.Text = paramRow["datacoord"].ToString();
					// The stored direction values are used as list indexes.
					lbDirect.SelectedIndex = int.Parse(paramRow["datadirect"].ToString());
					lbGroupDirect.SelectedIndex = int.Parse(paramRow["objdirect"].ToString());
					useInsert.Checked = paramRow["useinsert"].ToString() == "1";

					// Элементы
					var dsElements = ReportDataModule.GetElementList("ElementList", paramId);
					// Only elements whose FieldName has a saved row are restored; the rest keep
					// the defaults from CreateElements.
					foreach (var e in ParamElementList)
					{
						var rows = dsElements.Tables["ElementList"].Select("FieldName='" + e.FieldName + "'");
						if (rows.Length == 0)
							continue;
						e.isShowComp.SelectedIndex = (int)rows[0]["isShow"];
						e.colNumComp.Value = (int)rows[0]["colNum"];
						e.rowNumComp.Value = (int)rows[0]["rowNum"];
						e.sortIndComp.Value = (int)rows[0]["sortInd"];
					}
				}
			}
			
			try
			{
				// Any exception while restoring object checks is ignored, so the form still opens.
				GetObjects();
			}
			catch
			{
			}
		}

		private void GetVocGroups()
		{
			// Получим информацию о группах параметров
			var dsGroups = ReportDataModule.GetVocGroup("voc_grups", 1);

			// Отобразим информацию
			cbParamGroup.ValueMember = "voc_id";
			cbParamGroup.DisplayMember = "voc_txt";
			cbParamGroup.DataSource = dsGroups.Tables["voc_grups"];
		}

		private void GetVocParams(int groupId)
		{
			// Получим информацию о параметрах
			var dsGroupParams = ReportDataModule.GetGroupParams("voc_params", groupId);

			// Отобразим список их
			cbParam.ValueMember = "p_id";
			cbParam.DisplayMember = "p_name";
			cbParam.DataSource = dsGroupParams.Tables["voc_params"];
		}

		private void GetParamElements(int pId)
		{
			// получим информацию о словаре
			var dsElements = ReportDataModule.GetParamElements("voc_elements", pId);

			// отобразим информацию об элементах
			cbGroupField.ValueMember = "FieldName";
			cbGroupField.DisplayMember = "ElementName";
			cbGroupField.DataSource = dsElements.Tables["voc_elements"];

			CreateElements(dsElements);
		}

		/// <summary>
		/// Rebuilds the element panel from scratch and skips the "nogroup" row. Rows start at y=5
		/// and step 28 px, so the third shown row sits at y=61. Each row has a label, an output
		/// choice, column, row and sort fields.
		/// </summary>
		private void CreateElements(DataSet dsElements)
		{
			panelElementList.Controls.Clear();
			ParamElementList.Clear();

			var locY = 5;
			foreach (DataRow dr in dsElements.Tables["voc_elements"].Rows)
			{
				if (dr["FieldName"].ToString() == "nogroup")
					continue;
				var el = new ParamElement();
				el.ElementName = dr["ElementName"].ToString();
				el.FieldName = dr["FieldName"].ToString();
				var lb = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
				lb.Text = el.ElementName;
				lb.Location = new Point(10, locY);
				panelElementList.Controls.Add(lb);

				el.isShowComp = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
				el.isShowComp.Items.Add("Не выводить");
				el.isShowComp.Items.Add("В заголовок");
					
				// In mode 0 there are four output choices, otherwise two. The saved SelectedIndex
				// is the stored isShow value.
				if (paramMode == 0)
				{
					el.isShowComp.Items.Add("В данные");
					el.isShowComp.Items.Add("В данные один раз");
				}
				el.isShowComp.DropDownStyle = ComboBoxStyle.DropDownList;
				el.isShowComp.Name = "cbShow_" + el.FieldName;
				el.isShowComp.SelectedIndex = 0;
				el.isShowComp.Size = new Size(135, 0);
				el.isShowComp.Location = new Point(255, locY);
				panelElementList.Controls.Add(el.isShowComp);
				
				el.colNumComp = new ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown();
				el.colNumComp.Maximum = 255;
				el.colNumComp.Minimum = 1;
				el.colNumComp.Value = 1;
				el.colNumComp.Name = "colNum_" + el.FieldName;
				el.colNumComp.Size = new Size(60, 0);
				el.colNumComp.Location = new Point(405, locY);
				panelElementList.Controls.Add(el.colNumComp);
				
				el.rowNumComp = new ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown();
				el.rowNumComp.Maximum = 500;
				el.rowNumComp.Minimum = 1;
				el.rowNumComp.Value = 1;
				el.rowNumComp.Name = "rowNum_" + el.FieldName;
				el.rowNumComp.Size = new Size(60, 0);
				el.rowNumComp.Location = new Point(515, locY);
				panelElementList.Controls.Add(el.rowNumComp);
				
				el.sortIndComp = new ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown();
				// The upper limit counts all rows, including a skipped "nogroup" row.
				el.sortIndComp.Maximum = dsElements.Tables["voc_elements"].Rows.Count;
				el.sortIndComp.Minimum = 0;
				el.sortIndComp.Value = 0;
				el.sortIndComp.Name = "sortInd_" + el.FieldName;
				el.sortIndComp.Size = new Size(60, 0);
				el.sortIndComp.Location = new Point(615, locY);
				panelElementList.Controls.Add(el.sortIndComp);

				ParamElementList.Add(el);
				locY += 28;
			}
		}

		private void GetObjects()
		{
			try
			{
				// Only edit mode has saved objects to re-check.
				if (fMode == Common.FormMode.fmEdit)
					SetSelectedNodes();
			}
			catch
			{
			}
		}

		private void SetSelectedNodes()
		{
			ARM.LoadSelectFidersTree.SetCheckedFiders(tvObjects, ReportDataModule.GetObjectList(paramId));
		}

		private void btnSelectAll_Click(object sender, EventArgs e)
		{
			foreach (TreeNode tn in tvObjects.Nodes)
				tn.Checked = true;
		}

		private void btnDeSelectAll_Click(object sender, EventArgs e)
		{
			foreach (TreeNode tn in tvObjects.Nodes)
				tn.Checked = false;
		}

		private void BtnApply_Click(object sender, EventArgs e)
		{
			// Validation runs first. The form closes only when Commit reports success, and
			// DialogResult is set after Close.
			if (!Check()) return;
			Commit();
			if (!committed) return;
			Close();
			DialogResult = DialogResult.OK;
		}

		private void btnClose_Click(object sender, EventArgs e)
		{
			Close();
		}

		private bool Check()
		{
			// Check if minimum one is selected
			var valid = false;
			// Index 0 is "Не выводить". At least one element must go to the report; an empty list
			// also fails.
			foreach (var el in ParamElementList)
			{
				if (el.isShowComp.SelectedIndex != 0)
					valid = true;
			}

			// If not, show error and return
			if (!valid)
			{
				var frm = new ARM.ErrForm("Ошибка", "Ни один элемент не выбран для вывода в отчет", "");
				frm.ShowDialog();
				return false;
			}
			return true;
		}

		private void Commit()
		{
			committed = false;
			try
			{
				// добавим/изменим параметр
				if (fMode == Common.FormMode.fmNew)
				{
					// paramId is passed by ref so the id created here is used for the element and
					// object rows below.
					ReportDataModule.InsertParam(
						ref paramId, // 0. paramId
						reportId, // 1. reportId
                        int.Parse(cbParam.SelectedValue.ToString()), // 2. p_id
						edRegion.Text, // 3. paramcoord
						edDataRegion.Text, // 4. datacoord
						lbDirect.SelectedIndex, // 5. datadirect
						lbGroupDirect.SelectedIndex, // 6. objdirect
                        cbGroupField.SelectedValue.ToString(), // 7. groupFieldName
						(useInsert.Checked ? 1 : 0)); // 8. useinsert
				}
				else
				{
					ReportDataModule.EditParam(
						paramId, // 0. paramId
						reportId, // 1. reportId
                        int.Parse(cbParam.SelectedValue.ToString()), // 2. p_id
						edRegion.Text, // 3. paramcoord
						edDataRegion.Text, // 4. datacoord
						lbDirect.SelectedIndex, // 5. datadirect
						lbGroupDirect.SelectedIndex, // 6. objdirect
                        cbGroupField.SelectedValue.ToString(), // 7. groupFieldName
						(useInsert.Checked ? 1 : 0)); // 8. useinsert
				}

				// элементы
				ReportDataModule.RemoveElements(paramId);
				// Elements are replaced wholesale: all old rows for the parameter are removed,
				// then every row in the list is inserted.
				foreach (var el in ParamElementList)
					ReportDataModule.InsertElement(paramId, el.FieldName, el.isShowComp.SelectedIndex, (int)el.rowNumComp.Value, (int)el.colNumComp.Value, (int)el.sortIndComp.Value);

				// объекты
				ReportDataModule.RemoveObjects(paramId);
				// The checked object list comes back as one string; leading and trailing commas
				// and spaces are trimmed before it is stored.
				var clist = ARM.LoadSelectFidersTree.GetCheckedFiders(tvObjects);
				ReportDataModule.InsertObjects(paramId, clist.Trim(',', ' '));
				committed = true;
			}
			catch (Exception ex)
			{
				// On any failure the error is shown and committed stays false, so the dialog
				// remains open.
				var frm = new ARM.ErrForm("Ошибка", "Невозможно добавить параметры в базу данных", ex.ToString());
				frm.ShowDialog();
			}
		}

		private void ParamEditor_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Escape)
				Close();
			// Enter runs the same path as the Apply button, including validation.
			if (e.KeyCode == Keys.Return)
				BtnApply_Click(this, null);
		}

		// Tree-point
		private void LoadTreeView()
		{
            // The tree is loaded first, then checks come from the stored object list. For a new
            // parameter paramId is -1 here.
            ARM.LoadSelectFidersTree.LoadTree(tvObjects, ReportDataModule.localDM, ARM.MainVar.ilConfTree, 0, true);
            var clist = ReportDataModule.GetObjectList(paramId);
            ARM.LoadSelectFidersTree.SetCheckedFiders(tvObjects, clist);
        }

		private void ParamEditor_FormClosing(object sender, FormClosingEventArgs e)
		{
			// размер формы параметра
			ARM.Config.Instance.paramFormSize = Size;
			ARM.Config.Instance.paramFormLoc = Location;
			ARM.Config.Instance.paramFormMainSplitterDistanse = kryptonSplitContainer1.SplitterDistance;
		}

		private void cbParamGroup_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Parsing happens outside the try, so a non-numeric group value throws out of the
			// handler. Errors from loading the parameter list are ignored.
			var selectgroupid = int.Parse(cbParamGroup.SelectedValue.ToString());
			try
			{
				GetVocParams(selectgroupid);
			}
			catch
			{
			}
		}

		private void cbParam_SelectedIndexChanged(object sender, EventArgs e)
		{
			var pId = int.Parse(cbParam.SelectedValue.ToString());
			try
			{
				// The parameter id is inserted through the {0} placeholder.
				var pm = ReportDataModule.localDM.GetStringNE("select sql_mode from rep_sql where sql_pid={0}", pId);
				if (pm != "")
					paramMode = int.Parse(pm);
				if (paramMode == 0)
				{
					lGroupField.Visible = true;
					cbGroupField.Visible = true;
				}
				else
				{
					lGroupField.Visible = false;
					cbGroupField.Visible = false;
				}
				// Runs after paramMode is set because CreateElements uses it to choose the output
				// options.
				GetParamElements(pId);
			}
			catch
			{
			}
		}
	}
}
