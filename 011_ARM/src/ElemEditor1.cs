/*
 * A Krypton dialog for creating or editing one scheme element: it picks an element type and a real
 * object, then builds a list of shown data entries, each with a caption and a display direction.
 * The entries live in three lists kept in step by index: the lbDatas rows, hdirect and captions.
 * The list-editing handlers keep those three in step. The id constructor loads an existing
 * element's coordinates, scheme id, real object and entries. On apply, btnApply_Click replaces
 * that element with a new row and leaves the new id in Tag.
 */
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using ARM.Properties;

namespace ARM
{
	public partial class ElemEditor : KryptonForm
	{
		/// <summary>
		/// Reads the combo's SelectedValue as an int. Any exception from setting it is swallowed,
		/// so an unknown value leaves the selection as it was.
		/// </summary>
		public int EType
		{
			get
			{
				return Convert.ToInt32(cbEType.SelectedValue);
			}
			set
			{
				try
				{
					cbEType.SelectedValue = value;
				}
				catch { }
			}
		}

		/// <summary>
		/// elmType, realid and datas are filled only in btnApply_Click, from the type combo, the
		/// tbElem tag and the list.
		/// </summary>
		public ElmType elmType;
		public int realid;
		public ArrayList datas;
		/// <summary>
		/// Holds the index of each entry's checked csDirect button, in the same position as its
		/// lbDatas row.
		/// </summary>
		public ArrayList hdirect = new ArrayList();
		/// <summary>
		/// Holds each entry's caption, in the same position as its lbDatas row.
		/// </summary>
		public ArrayList captions = new ArrayList();
		/// <summary>
		/// The coordinates are read from the loaded row and passed unchanged to InsertElement on
		/// apply.
		/// </summary>
		public int x1;
		public int x2;
		public int y1;
		public int y2;

		/// <summary>
		/// An empty eid means a new element; apply then only fills the public fields and closes.
		/// </summary>
		public string eid = "";
		public string sid = "";

		public ElemEditor(string elemId)
		{
			InitializeComponent();

			SetLang();
			MainVar.LoadResComboBox(false, cbEType);

			eid = elemId;

			cbType.SelectedIndex = 0;
			DataTable dt = SchemeDataModule.GetElem(elemId);

			if (dt != null)
				if (dt.Rows.Count > 0)
				{
					DataRow dr = dt.Rows[0];
					x1 = int.Parse(dr["el_x1"].ToString());
					x2 = int.Parse(dr["el_x2"].ToString());
					y1 = int.Parse(dr["el_y1"].ToString());
					y2 = int.Parse(dr["el_y2"].ToString());

					sid = dr["el_sid"].ToString();

					// el_type is one-based while the combo index is zero-based, so 3 selects index
					// 2. This raises cbType_SelectedIndexChanged, which clears the entry lists and
					// reloads cbTypeData before entries are added below.
					cbType.SelectedIndex = int.Parse(dr["el_type"].ToString()) - 1;

					// This local shadows the realid field and is used only for this lookup and
					// tbElem's tag.
					int realid = int.Parse(dr["el_realid"].ToString());

					string rname = "";
					DataTable realElem = SchemeDataModule.GetRealElem(realid.ToString(), (ElmType)(cbType.SelectedIndex + 1), ref rname);
					if (realElem != null)
						if (realElem.Rows.Count > 0)
						{
							// Setting EType can raise cbEType_SelectedIndexChanged, which clears
							// tbElem and the lists. tbElem is therefore filled and the entries
							// loaded only after this point.
							EType = SchemeDataModule.GetFiderEType(Convert.ToInt32(realElem.Rows[0]["idfiders"]));
							// A returned 0 is stored as 1.
							EType = (EType == 0) ? 1 : EType;
						}
					tbElem.Text = rname;
					tbElem.Tag = realid;

					DataTable sc = SchemeDataModule.GetDatas(eid);
					foreach (DataRow r in sc.Rows)
					{
						// d_hdirect is an index into csDirect.CheckButtons; the button's Tag
						// supplies the direction text shown in the row.
						int dc = int.Parse(r["d_hdirect"].ToString());
						string direct = csDirect.CheckButtons[dc].Tag.ToString();

						// Rows take the form "[type] text :: caption :: direction". Type 10 shows
						// "-" in place of the type.
						lbDatas.Items.Add("[" +
										 ((EType == 10) ? "-" : r["d_type"]) +
										 "] " + r["d_txt"] + " :: " + r["d_caption"] + " :: " + direct);


						hdirect.Add(dc);
						captions.Add(r["d_caption"].ToString());
					}
				}

			SetHints();
		}

		public ElemEditor()
		{
			InitializeComponent();

			SetLang();
			MainVar.LoadResComboBox(false, cbEType);

			cbType.SelectedIndex = 0;

			SetHints();
		}

		public void SetLang()
		{
			Text = CommonResource.cSchemeElement;
			lblType.Text = CommonResource.cTypeElement;
			lblElem.Text = CommonResource.cElement;
			lblTypeData.Text = CommonResource.cShowParam;
			lblDataCaption.Text = CommonResource.cText;
			btnAddData.Text = CommonResource.lblAdd;
			btnDelDatas.Text = CommonResource.lblDelSelected;
			btnSave.Text = CommonResource.btSaveChange;
			btnApply.Text = CommonResource.btApply;
			btnClose.Text = CommonResource.btnClose;
			lblDescr.Text = CommonResource.cDirShow;
		}

		public void SetHints()
		{
			// A new ToolTip is created on every call.
			ToolTip tip = new ToolTip();
			tip.SetToolTip(cbtnCenter, CommonResource.cCenter);
			tip.SetToolTip(cbtnDown, CommonResource.cBottom);
			tip.SetToolTip(cbtnLeft, CommonResource.cLeft);
			tip.SetToolTip(cbtnRight, CommonResource.cRight);
			tip.SetToolTip(cbtnUp, CommonResource.cTop);
			tip.SetToolTip(btnSave, CommonResource.cSaveSelect1);
		}

		/// <summary>
		/// Changing the type resets the chosen object and all entries. Type 10 hides the data
		/// panel.
		/// </summary>
		private void cbEType_SelectedIndexChanged(object sender, EventArgs e)
		{
			tbElem.Text = "";
			tbElem.Tag = null;
			lbDatas.Items.Clear();
			hdirect.Clear();
			captions.Clear();

			if (EType == 10) //Аналог сигнализации
			{
				panElemData.Visible = false;
				return;
			}

			panElemData.Visible = true;
		}

		private void cbType_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Stores the ElmType (index + 1) in the Tag, which the other handlers use to check
			// that a type is chosen.
			cbType.Tag = (ElmType)cbType.SelectedIndex + 1;
			tbElem.Text = "";
			tbElem.Tag = null;
			lbDatas.Items.Clear();
			hdirect.Clear();
			captions.Clear();

			Funcs.GetDatas((ElmType)cbType.Tag, cbTypeData);

			SetApplyEnable();
		}

		private void SetApplyEnable()
		{
			// Apply needs both a selected type and a non-empty object name.
			btnApply.Enabled = (cbType.SelectedIndex != -1) && (!string.IsNullOrEmpty(tbElem.Text));
		}

		private void btnSelectElem_Click(object sender, EventArgs e)
		{
			if (cbType.Tag == null)
			{
				new ErrForm(CommonResource.errSelElement, CommonResource.txtSelElement).ShowDialog();
				return;
			}

			ElmType elemType = (ElmType)cbType.Tag;

			switch (elemType)
			{
				case ElmType.etFider:
				case ElmType.etInvertor:
				case ElmType.etMeter:
				case ElmType.etMeasurer:

					// The invertor and measurer types get a filter list from a query; the other
					// two types get an empty filter.
					string idfilter;
					if (elemType == ElmType.etInvertor)
						idfilter = SchemeDataModule.localDM.GetStrObjectList("SELECT idfiders FROM t_schet WHERE idtypeschet not in (65)");
					else if (elemType == ElmType.etMeasurer)
						idfilter = SchemeDataModule.localDM.GetStrObjectList("SELECT idfiders FROM t_schet WHERE idtypeschet not in (78)");
					else
						idfilter = string.Empty;

					var tsf = new TreeFidersSelect(SchemeDataModule.localDM, EType, string.Empty, idfilter, string.Empty, false, false, true, (elemType != ElmType.etFider), false, true, false);

					if (tsf.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
					{
						if (elemType == ElmType.etMeter)
						{
							// When the checked meter node has children, its first child is used. A
							// "CALCDATA" node with no children is mapped to the idschet of its
							// feeder. Any other node leaves tbElem unchanged.
							if (tsf.LastCheckedNode.Nodes.Count > 0)  //Конкретный вектор для счетчика
							{
								tbElem.Tag = ((ConfTreeNode)tsf.LastCheckedNode.Nodes[0]).IdReal;
								tbElem.Text = ((ConfTreeNode)tsf.LastCheckedNode.Nodes[0]).Text;
							}
							else
								if (tsf.LastCheckedNode.TypeDenom == "CALCDATA")
								{
									tbElem.Tag = SchemeDataModule.localDM.GetStringNE("SELECT idschet FROM t_schet WHERE idfiders = {0}", tsf.LastCheckedNode.IdReal);
									tbElem.Text = tsf.LastCheckedNode.Text;
								}
						}
						else
						{
							tbElem.Tag = tsf.LastCheckedNode.IdReal;
							tbElem.Text = tsf.LastCheckedNode.Text;
						}
					}
					break;

				default:
					Vocab v = Funcs.ElmType2Vocab(elemType);
					v.Icon = Icon;
					if (v.ShowDialog() != DialogResult.OK)
						return;

					if (v.CurRow != null)
					{
						// Column 0 of the chosen row is parsed as the key and column 1 is shown as
						// the name.
						tbElem.Tag = int.Parse(v.CurRow[0].ToString());	//Ключ записи
						tbElem.Text = v.CurRow[1].ToString();		//Наименование
					}
					break;
			}
		}

		private void btnAddData_Click(object sender, EventArgs e)
		{
			// Type 10 allows at most one entry.
			if ((EType == 10) && (lbDatas.Items.Count == 1)) //Аналог сигнализации можно добавить только одно значение
			{
				Err.ShowError(CommonResource.errAddDataShow, CommonResource.mesOneParamAllowed);
				return;
			}

			if (cbType.Tag == null)
			{
				new ErrForm(CommonResource.errAddDataShow, CommonResource.txtAddDataShow).ShowDialog();
				return;
			}

			if ((Convert.ToInt32(cbEType.SelectedValue) != 10) && (cbTypeData.SelectedIndex < 0))
			{
				new ErrForm(CommonResource.errAddDataShow, CommonResource.txtAddDataShow).ShowDialog();
				return;
			}

			// The row, hdirect and captions are appended together to keep the three lists
			// index-aligned.
			lbDatas.Items.Add(((EType == 10) ? "[-]" : cbTypeData.Text) + " :: " + tbDataCaption.Text + " :: " + csDirect.CheckedButton.Tag?.ToString());

			hdirect.Add(csDirect.CheckedIndex);
			captions.Add(tbDataCaption.Text);
		}

		private void btnDelDatasClick_Click(object sender, EventArgs e)
		{
			if (lbDatas.SelectedIndex < 0)
			{
				new ErrForm(CommonResource.errDelDataShow, CommonResource.txtDelDataShow).ShowDialog();
				return;
			}

			// The two parallel lists are trimmed first, because removing the list item changes
			// SelectedIndex.
			hdirect.RemoveAt(lbDatas.SelectedIndex);
			captions.RemoveAt(lbDatas.SelectedIndex);
			lbDatas.Items.RemoveAt(lbDatas.SelectedIndex);
		}

		private void btnApply_Click(object sender, EventArgs e)
		{
			if (cbType.Tag == null)
			{
				new ErrForm(CommonResource.errSaveData, CommonResource.errNoTypeElement).ShowDialog();
				return;
			}

			if (tbElem.Tag == null)
			{
				new ErrForm(CommonResource.errSaveData, CommonResource.errNoElement).ShowDialog();
				return;
			}

			this.elmType = (ElmType)cbType.Tag;
			this.realid = int.Parse(tbElem.Tag.ToString());

			this.datas = Funcs.GetDatasIds(lbDatas);

			// Editing deletes the old element and inserts a new one with the same scheme id and
			// coordinates. The entries are then attached to the new id, which callers read from
			// Tag.
			if (eid != "")
			{
				SchemeDataModule.DeleteElement(eid);
				int iCurElementCreated = SchemeDataModule.InsertElement(sid, realid, (int)elmType, x1, x2, y1, y2);
				SchemeDataModule.InsertDatas(iCurElementCreated, hdirect, captions, datas);
				Tag = iCurElementCreated;
			}

			Close();
		}

		private void btnClose_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void lbDatas_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (lbDatas.SelectedIndex != -1)
			{
				// Loads the selected entry's direction and caption back into the editors.
				csDirect.CheckedIndex = (int)hdirect[lbDatas.SelectedIndex];
				tbDataCaption.Text = captions[lbDatas.SelectedIndex].ToString();
				string item = lbDatas.SelectedItem.ToString();

				// For "[5] Volts :: cap :: Up", splitting on "]" gives "[5", and trimming "["
				// gives the tag "5".
				string tag = item.Split(new string[] { "]" }, StringSplitOptions.RemoveEmptyEntries)[0].TrimStart(new char[] { '[' });

				if (item == "-") //Выбрано мнимое значение - показываем отсутствие значения в комбобоксе
					return;

				// Finds the combo item with the same bracketed tag.
				foreach (var variantCbItem in cbTypeData.Items)
				{
					if (variantCbItem.ToString().Split(new string[] { "]" }, StringSplitOptions.RemoveEmptyEntries)[0].TrimStart(new char[] { '[' }) == tag)
					{
						// The handler is detached so that selecting the item does not overwrite
						// the caption just loaded from captions.
						cbTypeData.SelectedIndexChanged -= cbTypeData_SelectedIndexChanged;
						cbTypeData.SelectedItem = variantCbItem;
						cbTypeData.SelectedIndexChanged += cbTypeData_SelectedIndexChanged;

						break;
					}
				}
			}
		}

		private void btnSave_Click(object sender, EventArgs e)
		{
			// Clears the button's checked state on each click.
			btnSave.Checked = false;
			if (lbDatas.SelectedIndex >= 0)
			{
				hdirect[lbDatas.SelectedIndex] = csDirect.CheckedIndex;
				captions[lbDatas.SelectedIndex] = tbDataCaption.Text;
				string item = lbDatas.SelectedItem.ToString();
				// Keeps only the part before the first " :: ", so "[5] Volts :: old :: Up" keeps
				// "[5] Volts" and joins it to the new caption and direction.
				item = item.Split(new string[] { " :: " }, StringSplitOptions.RemoveEmptyEntries)[0];

				lbDatas.Items[lbDatas.SelectedIndex] = item + " :: " +
					tbDataCaption.Text + " :: " +
					csDirect.CheckedButton.Tag?.ToString();
			}
			else  // Ничего не выбрано для сохранения
				MessageBox.Show(CommonResource.errNothingSelect, CommonResource.errChangeDir);
		}

		private void cbTypeData_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Uses the text after the first "]" as the default caption, so "[5] Volts" gives
			// "Volts".
			tbDataCaption.Text = cbTypeData.Text.Split(']')[1].Trim();
		}

		private void tbElem_TextChanged(object sender, EventArgs e)
		{
			// Re-evaluates Apply each time the object name changes.
			SetApplyEnable();
		}
	}
}
