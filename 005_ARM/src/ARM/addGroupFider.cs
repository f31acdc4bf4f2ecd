/*
 * Lets the user pick fiders from a checkbox tree, or an existing group from a second tree, for the
 * group `id`. The result is either returned to the caller or written straight into `gr_sostav` and
 * `gr_tree`. When `calcDataMode` is 0, OK inserts the rows itself. Otherwise OK only closes with
 * `DialogResult.OK`, and the caller reads `SelectedFiders`, `SelectedDr` and `SelectedSign`. The
 * `cbTypeCalc` value drives two things: `LoadTree` uses it to filter the fider tree, and
 * `SelectedFiders` uses it to decide where each fider's dr comes from. `onLoad` mutes the combo's
 * change event until `addGroupFider_Load` has wired up the tree controls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace ARM
{
	public partial class addGroupFider : ComponentFactory.Krypton.Toolkit.KryptonForm
	{
		private readonly DM dm;
		/// <summary>
		/// Group being edited: target `idGr` of every insert, and, when `calcDataMode` &gt; 0, the
		/// id hidden from the fider tree.
		/// </summary>
		private readonly int id;
		private readonly int eType;
		/// <summary>
		/// 0 keeps the groups tab and writes to the database on OK; any value above 0 removes that
		/// tab and leaves writing to the caller.
		/// </summary>
		private readonly int calcDataMode;

		/// <summary>
		/// Returns one `[idfiders, dr]` pair per checked fider. How the dr is found depends on the
		/// `cbTypeCalc` value; unlisted values give an empty list.
		/// </summary>
		public List<int[]> SelectedFiders
		{
			get
			{
				var result = new List<int[]>();
				string str = LoadSelectFidersTree2.GetCheckedFiders(this.Tree.SchemeTree);
				int typeCalc = Convert.ToInt32(this.cbTypeCalc.SelectedValue);
				switch (typeCalc)
				{
					case 0: // все ТУ
						// Every checked id gets the radio-button dr, e.g. checked "5,7" with
						// `rbA_m` set gives [5,2] and [7,2].
						foreach (string f in str.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
						{
							result.Add(new int[] { Convert.ToInt32(f), this.SelectedDr });
						}
						break;
					case 10:
						DataSet dsF = new DataSet();
						// Keeps only checked fiders with `idTypeCalc` 10 or 40. The dr is read
						// from their `CALC_DR_IN` parameter, or 0 when the parameter row is
						// missing.
						if (dm.ExecQry(dsF, "fiders", @"select f.idfiders, coalesce(p1.val, '0') as dr_in, coalesce(p2.val, '0') as dr_out
                            from t_fiders f left join t_fidersparam p1 on p1.idfiders=f.idfiders and p1.paramname='CALC_DR_IN'
                                    left join t_fidersparam p2 on p2.idfiders=f.idfiders and p2.paramname='CALC_DR_OUT'
                                where idTypeCalc in (10,40) and f.idfiders in ({0})", str))
						{
							foreach (DataRow dr in dsF.Tables["fiders"].Rows)
							{
								result.Add(new int[] { Convert.ToInt32(dr["idfiders"]), Convert.ToInt32(dr["dr_in"]) });
							}
						}
						break;
					case 20:
						DataSet dsF1 = new DataSet();
						// Same as case 10, but for `idTypeCalc` 20 or 40 and using `CALC_DR_OUT`.
						if (dm.ExecQry(dsF1, "fiders", @"select f.idfiders, coalesce(p1.val, '0') as dr_in, coalesce(p2.val, '0') as dr_out
                            from t_fiders f left join t_fidersparam p1 on p1.idfiders=f.idfiders and p1.paramname='CALC_DR_IN'
                                    left join t_fidersparam p2 on p2.idfiders=f.idfiders and p2.paramname='CALC_DR_OUT'
                                where idTypeCalc in (20,40) and f.idfiders in ({0})", str))
						{
							foreach (DataRow dr in dsF1.Tables["fiders"].Rows)
							{
								result.Add(new int[] { Convert.ToInt32(dr["idfiders"]), Convert.ToInt32(dr["dr_out"]) });
							}
						}
						break;
					case 60:
						// Only fiders with `idtypefider` -2 are kept, paired with their
						// `calcdatadr` column. A null table leaves the result empty.
						var table = dm.ExecQryNE("SELECT idfiders, calcdatadr FROM t_fiders WHERE idtypefider = -2 AND idfiders in ({0})", str);
						if (table != null)
							result.AddRange(table.Rows.Cast<DataRow>().Select(r => new int[] { Convert.ToInt32(r["idfiders"]), Convert.ToInt32(r["calcdatadr"]) }));
						break;
				}

				return result;
			}
		}

		/// <summary>
		/// Maps the checked radio to 1–3, and to 4 when none of the first three is checked.
		/// </summary>
		public int SelectedDr
		{
			get
			{
				if (this.rbA_p.Checked) return 1;
				if (this.rbA_m.Checked) return 2;
				if (this.rbR_p.Checked) return 3;
				return 4;
			}
		}

		public char SelectedSign
		{
			get
			{
				if (this.rbP.Checked) return '+';
				return '-';
			}
		}

		/// <param name="id_">ID группы</param>
		/// <param name="calcDataMode">0 - обычный, 1 - ТУ, 2 - группа</param>
		public addGroupFider(DM dm_, int id_, int eType_, int calcDataMode)
		{
			InitializeComponent();
			SetLang();
			dm = dm_;
			this.id = id_;
			this.eType = eType_;
			this.calcDataMode = calcDataMode;
			if (calcDataMode > 0)
			{
				// Setting `Parent` to null removes the tab page from the tab control.
				this.tabPageGroups.Parent = null;
			}

			// At this point `cbTypeCalc` has no data source yet, so `SelectedValue` is null,
			// `Convert.ToInt32` gives 0, and the tree loads unfiltered.
			LoadTree();
			CbbTypeCalcFilling();
			// The change event this raises is ignored, because `onLoad` is still true.
			cbTypeCalc.SelectedIndex = 0;
			// Only mode 1 leaves the type selector visible.
			if (calcDataMode == 0 || calcDataMode == 2)
			{
				cbTypeCalc.Visible = false;
			}
		}

		/// <summary>
		/// With `subtype` &gt; 0, the calculation type is fixed to `idTypeCalc` and the dr box is
		/// hidden. `rbM` is moved beside `rbP` on one row, so the sign box shrinks by one radio
		/// height. The dr radio is preset from `dr`, with values outside 1–4 falling back to
		/// `rbA_p`.
		/// </summary>
		public addGroupFider(DM dm_, int id_, int eType_, int calcDataMode, int subtype, int dr, int idTypeCalc = 0) : this(dm_, id_, eType_, calcDataMode)
		{
			if (subtype > 0)
			{
				this.cbTypeCalc.Visible = false;
				this.cbTypeCalc.SelectedValue = idTypeCalc;
				this.hrgDr.Visible = false;
				this.rbM.Top = this.rbP.Top;
				this.rbM.Left = this.rbP.Left + this.rbP.Width + 10;
				this.hgrSign.Height = this.hgrSign.Height - this.rbP.Height - 5;
				this.hgrSign.Dock = DockStyle.Top;
				this.panDrSign.Height = this.hgrSign.Height;
				if (dr == 1)
					this.rbA_p.Checked = true;
				else if (dr == 2)
					this.rbA_m.Checked = true;
				else if (dr == 3)
					this.rbR_p.Checked = true;
				else if (dr == 4)
					this.rbR_m.Checked = true;
				else
					this.rbA_p.Checked = true;
			}
		}

		public void SetLang()
		{
			this.Text = Properties.CommonResource.cAddElement;
			this.hrgDr.ValuesPrimary.Heading = Properties.CommonResource.cDr;
			this.hgrSign.ValuesPrimary.Heading = Properties.CommonResource.cSign;
			this.tabPageFiders.Text = Properties.CommonResource.tabTreeFider;
			this.tabPageGroups.Text = Properties.CommonResource.tabTreeGroup;
			this.btOK.Text = Properties.CommonResource.lblAdd;
			this.btCancel.Text = Properties.CommonResource.btCancel;
		}

		private void LoadTree()
		{
			// Holds a query whose fider ids the tree loader receives as `sqlFiders`. Type 0 and
			// unknown types pass an empty string.
			string sqlFidersToIgnore;
			int typeCalc = Convert.ToInt32(cbTypeCalc.SelectedValue);
			switch (typeCalc)
			{
				case 10:
					sqlFidersToIgnore = "SELECT idfiders FROM t_fiders WHERE idtypecalc in (10, 40)";
					break;
				case 20:
					sqlFidersToIgnore = "SELECT idfiders FROM t_fiders WHERE idtypecalc in (20, 40)";
					break;
				case 60:
					sqlFidersToIgnore = "SELECT idfiders FROM t_fiders WHERE idtypefider = -2";
					break;
				default:
					sqlFidersToIgnore = string.Empty;
					break;
			}
			LoadTreeParams loadParam = new LoadTreeParams
			{
				fullRefresh = true,
				dm = this.dm,
				treeView = this.Tree.SchemeTree,
				ilTree = MainVar.ilConfTree,
				eType = this.eType,
				useSerial = Config.Instance.ShowSerial,
				sort = this.sortBtn.SortOrder,
				useLink = false,
				useBillingNum = Config.Instance.ShowBillingNum,
				schetMode = "",
				useDel = false,
				showMeters = false,
				useCalcData = true,
				fidersToIgnore = calcDataMode > 0 ? id.ToString() : string.Empty,
				sqlFiders = sqlFidersToIgnore
			};
			LoadSelectFidersTree2.LoadTree(loadParam);
			// The group tree is loaded only in mode 0, since in any other mode its tab is removed.
			if (this.calcDataMode == 0)
			{
				LoadGroupTree.LoadTree(
					this.TreeGroups, this.dm, MainVar.ilConfTree, null, false, "0", ""
				);
			}
		}

		private void CbbTypeCalcFilling()
		{
			// Prepends a synthetic row with id 0, labelled from resources, to types 10, 20 and 60.
			// This 0 matches case 0 in `SelectedFiders` and the default branch in `LoadTree`.
			// `MainVar.OraDual` fills `{1}`.
			DataTable table = dm.ExecQryNE(@"
SELECT 0 as idtypecalc, '{0}' as nametypecalc{1}
UNION ALL
SELECT idtypecalc, nametypecalc FROM sp_typecalc WHERE idtypecalc in (10, 20, 60)", Properties.CommonResource.mnCountDir, MainVar.OraDual);
			this.cbTypeCalc.ValueMember = "idtypecalc";
			this.cbTypeCalc.DisplayMember = "nametypecalc";
			this.cbTypeCalc.DataSource = table;
			// The handler is attached only after `DataSource` is set, so the binding itself does
			// not trigger a tree reload.
			this.cbTypeCalc.SelectedValueChanged += new EventHandler(this.cbTypeCalc_SelectedValueChanged);
		}

		private void btClose_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		private void btOK_Click(object sender, EventArgs e)
		{
			// In calculation modes nothing is written here; the caller reads the selection
			// properties.
			if (this.calcDataMode > 0)
			{
				this.DialogResult = DialogResult.OK;
				this.Close();
				return;
			}

			List<string> langList = new List<string>();

			// Index 1 is the groups tab.
			bool isGroup = this.tabControl.SelectedIndex == 1;

			int group = -1;
			int znak = 1;
			if (rbM.Checked)
				znak = -1;
			// Same 1–4 mapping as `SelectedDr`, with `znak` being 1 or -1 from the sign radios.
			int dr = 4;
			if (rbA_p.Checked)
				dr = 1;
			else if (rbA_m.Checked)
				dr = 2;
			else if (rbR_p.Checked)
				dr = 3;

			if (isGroup)
			{
				if (!CheckSelectedGroup(out group))
					return;

				// Copies the chosen group's top-level members (`parentref` -1) with their own dr,
				// and multiplies their sign by the form's sign, e.g. a member with `znak` -1 added
				// with `rbM` becomes 1. Each row is encoded as "id,dr,znak".
				foreach (DataRow dRow in dm.ExecQryNE("select idfiders, dr, znak*{1} as znak from gr_sostav where idgr = {0} and parentref = -1", group, znak).Rows)
				{
					langList.Add(dRow["idfiders"]?.ToString() + "," + dRow["dr"]?.ToString() + "," + dRow["znak"]?.ToString());
				}
			}
			else
			{
				string checkedFiders = LoadSelectFidersTree2.GetCheckedFiders(this.Tree.SchemeTree);
				if (string.IsNullOrEmpty(checkedFiders))
				{
					Err.ShowError(Properties.CommonResource.cError, Properties.CommonResource.cErrFider1);
					return;
				}

				// Direct fiders all share the form's dr and sign.
				string[] text = checkedFiders.Split(new string[] { "," }, StringSplitOptions.None);
				foreach (string t in text)
				{
					langList.Add(t + "," + dr.ToString() + "," + znak.ToString());
				}
			}

			try
			{
				foreach (var key in langList)
				{
					string[] tmp = key.Split(new string[] { "," }, StringSplitOptions.None);
					int idf = Int32.Parse(tmp[0]);
					string dr_ = tmp[1];
					string znak_ = tmp[2];

					// Checks for an identical row first. For a duplicate fider an error is shown;
					// for a duplicate group member it is skipped silently. `parentRef` is `group`,
					// which is -1 for direct fiders.
					if (dm.GetNumber("select count(*) from gr_sostav where idGr={0} and idFiders={1} and dr={2} and znak={3} and parentRef = {4}", new object[] { id, idf, dr_, znak_, group}) > 0)
					{
						if (!isGroup)
						{
							string fName = dm.GetString("select NameFider from t_fiders where idFiders={0}", new object[] { idf });
							Err.ShowError(Properties.CommonResource.cError, String.Format(Properties.CommonResource.cErrFider2, fName));
						}
					}
					else
					{
						// Group members are stored with `parentRef` set to the source group id,
						// and direct fiders with -1.
						dm.ExecCommand("Insert into gr_sostav (idGR, idFiders, dr, znak, parentRef) values ('{0}', '{1}', '{2}', '{3}', {4})", id, idf, dr_, znak_, group);
						if (!isGroup)
						{
							// Also adds the fider to every parent of `id` found in `gr_tree`. Its
							// sign is multiplied by that link's `znak`, and `parentRef` is set to
							// `id`.
							dm.ExecCommand(@"insert into gr_sostav select t.parentref, {1}, {2}, t.znak*{3}, t.sonref from gr_tree t where sonref = {0}", id, idf, dr_, znak_);
						}
					}
				}

				if (isGroup)
				{
					// Records the group as a child of `id`, so later fider additions to `id`
					// propagate through the query above.
					dm.ExecCommand("Insert into gr_tree (parentref, sonref, znak) values ({0}, {1}, {2})", this.id, group, znak);
				}
			}
			catch (Exception ex)
			{
				// After the message the dialog still closes with OK.
				Err.ShowError(Properties.CommonResource.cError, Properties.CommonResource.cErrFider3, ex.ToString());
			}
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		/// <summary>
		/// Checks in order that a `GROUP` node is selected, that it is not `id` itself, and that it
		/// is not already a child of `id`. With the level limit on, it also checks that the group
		/// has no subgroups of its own. Each failure shows its own message and returns false.
		/// </summary>
		private bool CheckSelectedGroup(out int group)
		{
			group = 0;
			if (this.TreeGroups.SelectedNode != null)
			{
				GroupTreeNode node = this.TreeGroups.SelectedNode as GroupTreeNode;
				if (node.NodeType != "GROUP")
				{
					Err.ShowError(Properties.CommonResource.cErrSelect, Properties.CommonResource.cErrFider4);
					return false;
				}
				group = node.idGroup;
				if (group == id)
				{
					Err.ShowError(Properties.CommonResource.cErrSelect, Properties.CommonResource.cErrFider5);
					return false;
				}
				if (dm.GetNumber("select count(*) from gr_tree where parentref = {0} and sonref = {1}", id, group) > 0)
				{
					Err.ShowError(Properties.CommonResource.cErrSelect, Properties.CommonResource.cErrFider6);
					return false;
				}
				if (Config.Instance.isGroupLevelLimin && dm.GetNumber("select count(*) from gr_tree where parentRef = {0}", group) > 0)
				{
					Err.ShowError(Properties.CommonResource.cErrSelect, Properties.CommonResource.cErrFider7);
					return false;
				}
			}
			else
			{
				Err.ShowError(Properties.CommonResource.cErrSelect, Properties.CommonResource.cNoSelect);
				return false;
			}

			return true;
		}

		private void tabControl_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Group members bring their own dr, so the dr box is shown only on the fiders tab. The
			// finder is switched to search the visible tree.
			hrgDr.Visible = this.tabControl.SelectedIndex == 0;
			if (this.tabControl.SelectedIndex == 0)
				this.trfFinder.Tree = this.Tree.SchemeTree;
			else
				this.trfFinder.Tree = this.TreeGroups;
		}

		private void cbTypeCalc_SelectedValueChanged(object sender, EventArgs e)
		{
			if (this.onLoad)
				return;

			// The dr box is needed only for type 0, because the other types read dr from the
			// database. The tree is then reloaded with the new filter.
			this.hrgDr.Visible = this.cbTypeCalc.SelectedIndex == 0;
			LoadTree();
		}

		private void sortBtn_BtnSortClickEvent(object sender, EventArgs e)
		{
			if (this.tabControl.SelectedIndex == 0)
			{
				// The `sortChanged` flag is set only for the duration of this reload.
				this.Tree.Param.sortChanged = true;
				this.Tree.LoadTree("0", false, null);
				this.Tree.Param.sortChanged = false;
			}
			else
			{
				this.LoadTree();
			}
		}

		/// <summary>
		/// True until `addGroupFider_Load` finishes; it blocks combo-driven reloads during
		/// construction.
		/// </summary>
		private bool onLoad = true;

		private void addGroupFider_Load(object sender, EventArgs e)
		{
			Tree.Type = TreeControl.eTreeType.NodeSelect;
			Tree.TreeDM = dm;
			Tree.Param.dm = dm;
			trfFinder.Tree = Tree.SchemeTree;
			this.paramFilter.Tree = this.Tree;
			Tree.Param.showMeters = false;
			Tree.Param.useCalcData = true;
			Tree.Param.useLink = false;

			// The filter panel's sort button is used only when the filter tree is on and the old
			// finder is off.
			Tree.sortBtn = MainVar.UseFilterTree && !MainVar.UseOldTreeFinder ? paramFilter.sortButton : this.sortBtn;
			if (MainVar.UseFilterTree)
			{
				this.hgrFidersSelect.Visible = MainVar.UseOldTreeFinder;
				this.paramFilter.Tree = this.Tree;
				this.paramFilter.dm = this.dm;
			}
			else
			{
				this.paramFilter.Visible = false;
				this.split.Visible = false;
			}
			this.onLoad = false;
		}
	}
}
