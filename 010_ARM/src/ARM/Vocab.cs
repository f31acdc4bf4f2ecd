/*
 * Dictionary editors built on the Vocab grid form. Each class sets the query, table, key column,
 * column captions and action numbers, and most override insert, update and delete. VocVocab and
 * ParamVocab send changes through VocDM.ExecProc with those action numbers and count only the
 * reply "OK" as success. The three VocVocab subclasses differ only in group id and captions.
 * ObjectsVocab turns the grid into a check list of t_fiders rows and collects the ticked ids, and
 * XlsVocab stores chosen template files as blobs through DataModule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Data;
using Common;
using ARM.Properties;

namespace ARM
{
  public class VocVocab : Vocab
  {
    /// <summary>
    /// Group id that scopes the query and every procedure call to rows with this voc_gid.
    /// </summary>
    private int idVocab;

    public VocVocab(int idVoc, bool ReadOnly, bool Choose) : base(ReadOnly, Choose)
    {
      idVocab = idVoc;
      SelectStr = string.Format("select voc_id, voc_txt, voc_param from rs_vocab where voc_gid={0:G}", idVocab);
      TblName = "rs_Vocab";
      KeyField = "voc_id";
      InsNum = (int)ActionsEnum.VocabInsert;
      UpdNum = (int)ActionsEnum.VocabModify;
      DelNum = (int)ActionsEnum.VocabDelete;
    }

    public override bool InsertRecord(DataRow Row)
    {
      // The new key is one more than the largest voc_id in this group, or 1 when the lookup
      // returns an empty string, so keys are numbered per group.
      string Str = VocDM.GetString("select max(voc_id) from rs_vocab where voc_gid={0:G}", idVocab);
      if (Str == "")
        Row[KeyField] = 1;
      else
        Row[KeyField] = int.Parse(Str) + 1;

      // Argument order differs by action: insert sends group, key, text; update sends text, group,
      // key; delete sends group, key.
      if (VocDM.ExecProc(InsNum, idVocab.ToString(), Row[KeyField].ToString(), Row["voc_txt"].ToString()) == "OK")
        return true;
      return false;
    }

    public override bool UpdateRecord(DataRow Row)
    {
      if (VocDM.ExecProc(UpdNum, Row["voc_txt"].ToString(), idVocab.ToString(), Row[KeyField].ToString()) == "OK")
        return true;
      return false;
    }

    public override bool DeleteRecord(DataRow Row)
    {
      // Pending edits are rolled back first, so the original key is sent and a failed delete
      // leaves the row as loaded; the row is marked deleted locally only after the reply is OK.
      Row.RejectChanges();
      if (VocDM.ExecProc(DelNum, idVocab.ToString(), Row[KeyField].ToString()) == "OK")
      {
        Row.Delete();
        return true;
      }
      return false;
    }
  }

  /// <summary>
  /// Параметр отчета
  /// </summary>
  public class ParamVocab : Vocab
  {
    private int groupId;
    public ParamVocab(bool ReadOnly, bool Choose, int gid)
      : base(ReadOnly, Choose)
    {
      groupId = gid;
      SelectStr = string.Format("select p_id, p_name from rs_param where p_gid={0:G}", groupId);
      TblName = "rs_param";
      KeyField = "p_id";
      InsNum = (int) ActionsEnum.rsParamInsert;
      UpdNum = (int)ActionsEnum.rsParamUpdate;
      DelNum = (int)ActionsEnum.rsParamDelete;
      this.Text = CommonResource.cVocParam;
      Fields = new string[1];
      Fields[0] = CommonResource.lblParamName;
    }

    public override bool InsertRecord(DataRow Row)
    {
      // Unlike VocVocab, the key is the table-wide largest p_id plus one, not a per-group number.
      string Str = VocDM.GetString("select max(p_id) from rs_param ");
      if (Str == "")
        Row[KeyField] = 1;
      else
        Row[KeyField] = int.Parse(Str) + 1;
      if (VocDM.ExecProc(InsNum, groupId.ToString(), Row[KeyField].ToString(), Row["p_name"].ToString()) == "OK")
        return true;
      return false;
    }

    public override bool UpdateRecord(DataRow Row)
    {
      if (VocDM.ExecProc(UpdNum, Row["p_name"].ToString(), groupId.ToString(), Row[KeyField].ToString()) == "OK")
        return true;
      return false;
    }

    public override bool DeleteRecord(DataRow Row)
    {
      Row.RejectChanges();
      if (VocDM.ExecProc(DelNum, groupId.ToString(), Row[KeyField].ToString()) == "OK")
      {
        Row.Delete();
        return true;
      }
      return false;
    }
  }

  /// <summary>
  /// Группа отчетов
  /// </summary>
  public class VocReportGroup : VocVocab
  {
    /// <summary>
    /// Report groups are the rs_vocab rows with group id 0.
    /// </summary>
    public VocReportGroup(bool ReadOnly, bool Choose)
      : base(0, ReadOnly, Choose)
    {
      this.Text = CommonResource.cVocGrRep;
      Fields = new string[1];
      Fields[0] = CommonResource.lblNameGrRep;
    }
  }

  /// <summary>
  /// Группа параметров - папки
  /// </summary>
  public class VocParamFolder : VocVocab
  {
    /// <summary>
    /// Folders are the rs_vocab rows whose group id is VocType.voc_section.
    /// </summary>
    public VocParamFolder(bool ReadOnly, bool Choose)
      : base((int)CommonLink.VocType.voc_section, ReadOnly, Choose)
    {
      this.Text = CommonResource.cVocUserGr;
      Fields = new string[1];
      Fields[0] = CommonResource.lblGroupName;
    }
  }

  /// <summary>
  /// Группа параметров
  /// </summary>
  public class VocParamGroup : VocVocab
  {
    /// <summary>
    /// The caller chooses which rs_vocab group is edited.
    /// </summary>
    public VocParamGroup(int gid, bool ReadOnly, bool Choose)
      : base(gid, ReadOnly, Choose)
    {
      this.Text = CommonResource.cVocGrParam;
      Fields = new string[1];
      Fields[0] = CommonResource.lblNameGrParam;
    }
  }

  /// <summary>
  /// Список объектов
  /// </summary>
  public class ObjectsVocab : Vocab
  {

    /// <summary>
    /// Comma-separated ids of the ticked rows, filled by ChooseRow; ticks on ids 3 and 7 give "3,
    /// 7", and no ticks give an empty string.
    /// </summary>
    public string fiders;


    public ObjectsVocab()
      : base(false, true)
    {
      // The constant ch column starts every row unticked and becomes the check-box column in
      // SetFields.
      SelectStr = string.Format("select idfiders, 0 as ch, namefider from t_fiders ");
      TblName = "t_fiders";
      KeyField = "idfiders";
      this.Text = CommonResource.cObjects;
      Fields = new string[2];
      Fields[0] = " ";
      Fields[1] = CommonResource.lblNameObj;
      // The standard edit buttons are hidden; Edit and Delete are reused as select all and
      // unselect all through the EditRow and DeletelRow overrides, and Close acts as Cancel.
      btNew.Visible = false;
      btEdit.Visible = false;
      btPost.Visible = false;
      btCancel.Visible = false;
      btDelete.Visible = false;
      btClose.Text = CommonResource.btCancel;

      btEdit.Visible = true;
      btEdit.Text = CommonResource.lblChooseAll;
      btEdit.Enabled = true;
      btEdit.Image = null;

      btDelete.Visible = true;
      btDelete.Text = CommonResource.btnUnSelectAll;
      btDelete.Enabled = true;
      btDelete.Image = null;
    }

    public override void ChooseRow()
    {
      base.ChooseRow();

      fiders = "";
      // A row counts as ticked when its ch cell reads "1", the check box's true value.
      foreach (DataGridViewRow row in VocGrd.Rows)
        if (row.Cells["ch"].Value.ToString() == "1")
          fiders = fiders + row.Cells["idfiders"].Value + ", ";

      fiders = fiders.TrimEnd(',', ' ');
    }

    public override void SetFields()
    {
      base.SetFields();
      DataGridViewCheckBoxColumn cbCol = new DataGridViewCheckBoxColumn();
      cbCol.FalseValue = 0;
      cbCol.TrueValue = 1;
      cbCol.Name = "ch";
      cbCol.HeaderText = CommonResource.cChoose;
      cbCol.DataPropertyName = "ch";
      // The generated ch column is swapped for a check box at index 1, whose true 1 and false 0
      // match the query constant; only that column stays editable, and the id column at index 0 is
      // hidden.
      VocGrd.Columns.Remove(VocGrd.Columns["ch"]);
      VocGrd.Columns.Insert(1, cbCol);
      VocGrd.ReadOnly = false;
      VocGrd.Columns["ch"].ReadOnly = false;
      VocGrd.Columns["idfiders"].ReadOnly = true;
      VocGrd.Columns["namefider"].ReadOnly = true;
      VocGrd.Columns[0].Visible = false;
      VocGrd.Columns[1].Width = 60;
    }

    public override void EditRow()
    {
      // Select all reloads the table with ch = 1 on every row, replacing any manual ticks.
      SelectStr = string.Format("select idfiders, 1 as ch, namefider from t_fiders ");
      RefreshQry();
    }

    public override void DeletelRow()
    {
      // Unselect all reloads with ch = 0 on every row.
      SelectStr = string.Format("select idfiders, 0 as ch, namefider from t_fiders ");
      RefreshQry();
    }

    public override void MenuRefresh()
    {
      btNew.Enabled = (State == "VIEW" && !isReadOnly);
      // Select all and unselect all stay enabled in every state.
      btEdit.Enabled = true;
      btPost.Enabled = (State == "NEW" || State == "EDIT");
      btCancel.Enabled = btPost.Enabled;
      btDelete.Enabled = btEdit.Enabled;
      btChoose.Enabled = isChoose;
    }
  }

  /// <summary>
  /// Шаблон отчета
  /// </summary>
  public class XlsVocab : Vocab
  {
    public XlsVocab(bool ReadOnly, bool Choose)
      : base(ReadOnly, Choose)
    {
      SelectStr = string.Format("select x_id, x_name from rt_xls");
      TblName = "rt_xls";
      KeyField = "x_id";
      this.Text = CommonResource.cVocDoc;
      Fields = new string[1];
      Fields[0] = CommonResource.lblNameDoc;
    }


    public override bool InsertRecord(DataRow Row)
    {
      // открыть диалог на чтение
      OpenFileDialog diag = new OpenFileDialog();
      diag.Title = CommonResource.cChooseFileImp;
      diag.Filter = CommonResource.cStrFilter;
      if (diag.ShowDialog() == DialogResult.OK)
      {
        // The chosen file is stored as a new blob under the typed name, and the id File2Blob
        // returns becomes the row key; cancelling the dialog reports failure.
        Row[KeyField] = DataModule.File2Blob(diag.FileName, Row["x_name"].ToString());
        return true;
      }
      return false;
    }

    public override bool UpdateRecord(DataRow Row)
    {
      // Choosing a file replaces the stored blob and name; cancelling only renames, with single
      // quotes doubled for the SQL literal. Either way the method reports success.
      int Id = int.Parse(Row[KeyField].ToString());
      // открыть диалог на чтение
      OpenFileDialog diag = new OpenFileDialog();
      diag.Title = CommonResource.cChooseFileImp;
      diag.Filter = CommonResource.cStrFilter;
      // Если пользователь выберет файл, то обновляем
      if (diag.ShowDialog() == DialogResult.OK)
      {
        DataModule.UpdateBlob(diag.FileName, Row["x_name"].ToString(), Id);
      }
      else // Иначе изменяем только название
        DataModule.localDM.ExecCommand("update rt_xls set x_name = '" + Row["x_name"].ToString().Replace("'", "''") + "' where x_id = " + Id.ToString());
      return true;
    }

    public override bool DeleteRecord(DataRow Row)
    {
      // Edits are rolled back so the original id is used; the row is removed locally only if
      // DeleteBlob succeeds.
      Row.RejectChanges();
      if (DataModule.DeleteBlob(int.Parse(Row[KeyField].ToString())))
      {
        Row.Delete();
        return true;
      }
      return false;
    }
  }
}
