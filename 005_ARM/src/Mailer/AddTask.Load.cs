/*
 * Backs the add/edit dialog for a mailer task: the form's load handler fills the lookup combos,
 * then either copies an existing task record into the controls (change mode) or applies
 * configuration defaults (add mode), and GetFromForm reads the controls back into a new record.
 * RefreshDictionaries must run before any SelectedValue is set, because the combos only accept
 * values once their data sources are bound. ShowHideControls and ShowAdditionalControls store each
 * optional control's applicability in its Tag as well as in Visible. Loading and GetFromForm check
 * that Tag through IsTag, so a hidden option is neither filled nor saved. SetBtnOkEnable treats
 * index 0 of the transport and maket combos as the "--" placeholder row inserted by the refresh
 * methods.
 */
using System;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using ARM;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;
using ComponentFactory.Krypton.Navigator;

namespace Mailer
{
  public partial class AddTask : KryptonForm
  {
    #region form
    private void AddTask_Load(object sender, EventArgs e)
    {
      // The e-signature tab is enabled only when the database version compares greater than the
      // shown threshold; the signature fields below are read only in that case.
      tsESign.Enabled = MainVar.CompareVersion(ARM.MainVar.DB_VERS, "3.4.3") > 0;

      MainVar.AdjustDropDownWidth(cbbRoundType.ComboBox, string.Empty);
      RefreshDictionaries();

      // These preset ids are applied first; in change mode the stored record overwrites the
      // transport selection.
      if (maketId != 0)
        cbbMaketTypes.SelectedValue = maketId;

      if (transportId != 0)
        cbbTransportType.SelectedValue = transportId;

      if (mode == addMode.changeCur)
      {
        Common.MailTaskRecord rec = ARM.Program.dbManager.GetTaskById(taskId, DateTime.MinValue);
        txtTaskName.Text = rec.TaskName;
        cbbTransportType.SelectedValue = rec.TransportId;
        SetMaketClassNType(rec.MaketId);
        chbIsActive.Checked = rec.IsActive;
        SetMaketDirection(rec.Direct);

        txtFileMask.Text = rec.FileMask;
        txtDateMask.Text = rec.DateMask;
        txtNumberMask.Text = rec.NumberMask;
        txtDecimalSeparator.Text = rec.DecimalSeparator.ToString();
        txtZeroValue.Text = rec.ZeroValue;
        txtNullValue.Text = rec.NullValue;
        if (rec.MaketId == 6)
          chbFinalColon.Text = ARM.Properties.CommonResource.txtBillingSN;

        chbFinalColon.Checked = rec.FinalColon;
        chbFinalCR.Checked = rec.FinalCR;

        txtObjectID.Text = rec.ObjectId;
        chbKoef.Checked = rec.UseKoef;
        chbRevertDr.Checked = rec.RevertDr;

        SetLossesUseType(rec.Direct);
        // Maps two flags onto one combo: LossOnly with SENDING gives 2, LossOnly otherwise 0,
        // UseLoss alone 1, neither 0. GetFromForm reverses it: index 1 sets UseLoss and index 2 or
        // higher sets LossOnly.
        cbbLossesUseType.SelectedIndex = !rec.LossOnly ? (rec.UseLoss ? 1 : 0) : (rec.Direct == Common.TransferDirections.SENDING ? 2 : 0);

        rbtKWt.Checked = rec.EnergyUnit == Common.EnergyUnits.kWt;
        rbtMWt.Checked = !rbtKWt.Checked;
        chbFullDataSending.Checked = rec.SendFullDataOnly;
        chbWithout49_50HalfHour.Checked = rec.Without4950HH;
        chbWithout49_50HalfHour.Enabled = (rec.Direct == Common.TransferDirections.SENDING);

        // The checkbox is worded negatively, so it shows the inverse of RawIdAsGroupId, and
        // GetFromForm inverts it back.
        chbNonUseRawIDasGroupID.Checked = !rec.RawIdAsGroupId;
        chbAutoCompensation.Checked = rec.AutoCompensation;

        chbDirAPlus.Checked = rec.DrMask.DrAPlus != 0;
        chbDirAMinus.Checked = rec.DrMask.DrAMinus != 0;
        chbDirRPlus.Checked = rec.DrMask.DrRPlus != 0;
        chbDirRMinus.Checked = rec.DrMask.DrRMinus != 0;

        // A zero in the mask means the direction is off, so the box is unchecked and the number
        // falls back to a default (1 to 4 here, 5 to 8 for quadrants). GetFromForm writes 0 for
        // any unchecked box, so for example DrAMinus = 0 reloads as unchecked with 2 shown and
        // saves again as 0.
        nudDirAPlus.Value = rec.DrMask.DrAPlus != 0 ? rec.DrMask.DrAPlus : 1;
        nudDirAMinus.Value = rec.DrMask.DrAMinus != 0 ? rec.DrMask.DrAMinus : 2;
        nudDirRPlus.Value = rec.DrMask.DrRPlus != 0 ? rec.DrMask.DrRPlus : 3;
        nudDirRMinus.Value = rec.DrMask.DrRMinus != 0 ? rec.DrMask.DrRMinus : 4;

        chbROne.Checked = rec.QuadrantMask.ROne != 0;
        chbRTwo.Checked = rec.QuadrantMask.RTwo != 0;
        chbRThree.Checked = rec.QuadrantMask.RThree != 0;
        chbRFour.Checked = rec.QuadrantMask.RFour != 0;

        nudROne.Value = rec.QuadrantMask.ROne != 0 ? rec.QuadrantMask.ROne : 5;
        nudRTwo.Value = rec.QuadrantMask.RTwo != 0 ? rec.QuadrantMask.RTwo : 6;
        nudRThree.Value = rec.QuadrantMask.RThree != 0 ? rec.QuadrantMask.RThree : 7;
        nudRFour.Value = rec.QuadrantMask.RFour != 0 ? rec.QuadrantMask.RFour : 8;

        // Called directly so each numeric box's Enabled state matches the checkboxes just set
        // above.
        SetDirQuadrEnebility(null, null);

        // The combo's item order must match the ERoundType values, because the enum is cast to and
        // from the index.
        cbbRoundType.SelectedIndex = (int)rec.RoundingType;
        nudRoundPlace.Value = rec.RoundingPlace;
        txtEmailSubject.Text = rec.EmailSubject;
        textEmailInbody.Text = rec.EmailBodyText;
        StrToEmailList(rec.EmailAddressList);

        //	Составной макет	
        kcbComplicatedMaketLeader.Checked = (lComplicatedMaket.MasterTaskId != null);
        // Each slave task becomes one grid row whose first cell starts unchecked.
        if ((lComplicatedMaket.SlavesList != null) && (lComplicatedMaket.SlavesList.Count > 0))
        {
          foreach (ARM.MailService.ComplicatedMaket.ComplicatedMaketRecord cmr in lComplicatedMaket.SlavesList)
            grdSlaveList.Rows.Add(false, cmr.IdTask, cmr.NumberInList, cmr.TaskName);
        }
        txtSortNum.Text = rec.SortNum.ToString();

        // An exception from an unmatched source value is swallowed, leaving the combo as it was.
        try { cbbSourceType.SelectedValue = rec.SourceType; } catch { };

        //Подпись
        if (tsESign.Enabled)
        {
          cbUseESign.Checked = rec.UseESign;
          if (rec.ESignId > 0)
          {
            edESign.Tag = rec.ESignId;
            // The signature's display name is looked up by id; the id itself is kept in Tag, which
            // GetFromForm reads back.
            edESign.Text = dm.GetStringNE("SELECT nameSign FROM sp_eSign WHERE idSign = {0}", rec.ESignId);
          }
        }

        try { cbbTextEncoding.SelectedValue = rec.TextEncoding; }
        catch { cbbTextEncoding.SelectedIndex = 0; } //Windows-1251

        // Must run before the additional parameters below, because it sets the Tags that IsTag
        // checks. Without it those fields would be read against stale applicability.
        ShowHideControls();
        //Дополнительные параметры
        chbForecast.Checked = chbForecast.IsTag() && rec.IsForecast;
        chbDisablePokazRecalc.Checked = chbDisablePokazRecalc.IsTag() && rec.DisablePokazRecalc;
        chbUseTemplateParser.Checked = chbUseTemplateParser.IsTag() && rec.UseTemplateParser;
        chbConvertToPDF.Checked = chbConvertToPDF.IsTag() && rec.ConvertToPDF;
        if (cbbSelectNodeDenom.IsTag())
          cbbSelectNodeDenom.SelectedValue = rec.SelectNodeDenom;
        if (cbbSendingNodeDenom.IsTag())
          cbbSendingNodeDenom.SelectedValue = rec.SendingNodeDenom;
        if (txtEmailParamDenom.IsTag())
          txtEmailParamDenom.Text = rec.EmailParamDenom;
      }
      else //add new task
      {
        // Add mode: format masks and separators come from the shared configuration, not from a
        // record.
        cbbMaketClass.SelectedIndex = 0;
        SetMaketDirection();
        txtDateMask.Text = Config.Instance.CommonMaket_dm;
        txtNumberMask.Text = Config.Instance.CommonMaket_nm;
        txtDecimalSeparator.Text = Config.Instance.CommonMaket_ds.ToString();
        txtZeroValue.Text = Config.Instance.CommonMaket_0;
        txtNullValue.Text = "";
        chbFinalColon.Checked = Config.Instance.CommonMaket_CR;
        chbFinalCR.Checked = Config.Instance.CommonMaket_ld;

        chbFullDataSending.Checked = true;
        SetLossesUseType(Common.TransferDirections.RECEIVING);
        cbbLossesUseType.SelectedIndex = 0;
        rbtKWt.Checked = true;

        cbbRoundType.SelectedIndex = 0;
        // The chained assignment checks all four direction boxes; only three numbers are set, so
        // the A-plus value keeps whatever the control already holds.
        chbDirRPlus.Checked = chbDirRMinus.Checked = chbDirAMinus.Checked = chbDirAPlus.Checked = true;
        nudDirAMinus.Value = 2;
        nudDirRPlus.Value = 3;
        nudDirRMinus.Value = 4;

        cbbMaketClass.SelectedValue = (int)Common.MaketTypeClasse.Base;
        // Called by hand because setting SelectedValue in code does not raise
        // SelectionChangeCommitted, which fires only on user changes.
        cbbMaketClass_SelectionChangeCommitted(null, null);
        // Built after the class handler so CurrMaket reflects the selected maket.
        txtFileMask.Text = FileNameGenerate(CurrMaket);

        // Next sort number among siblings under parentRef: maximum plus one, or 1 when the parent
        // has no children, since coalesce turns an empty maximum into 0.
        txtSortNum.Text = dm.GetNumber("SELECT coalesce(max(sortnum), 0) + 1 FROM t_mailertree WHERE parentref = {0}", parentRef).ToString();
        try { cbbSourceType.SelectedValue = 0; } catch { };
        cbbTextEncoding.SelectedIndex = 0; //Windows-1251
        cbbSelectNodeDenom.SelectedIndex = 0;
        cbbSendingNodeDenom.SelectedIndex = 0;
        ShowHideControls();
      }

      // Probe query: if reading ms_tasksparam throws, the compound-maket leader flag is cleared
      // and locked for both modes.
      try
      {
        dm.ExecCommandNE("select * from ms_tasksparam");
      }
      catch (Exception)
      {
        //Если раздел БД, используемый в составных макетах не существует, то убираем флаг и запрещаем пользователю трогать флаг
        kcbComplicatedMaketLeader.Checked = false;
        kcbComplicatedMaketLeader.Enabled = false;
      }

      // Runs last so the OK button reflects everything loaded above.
      SetBtnOkEnable();
    }

    string FileNameGenerate(int inMaketType)
    {
      // Only the maket number varies and the date pattern is kept literally, so 12 gives
      // "12_<yyyy_MM_dd>.txt".
      return inMaketType.ToString() + "_<yyyy_MM_dd>.txt";
    }

    private void SetDirQuadrEnebility(object sender, EventArgs e)
    {
      // Each numeric box is editable only while its paired checkbox is checked.
      nudDirAPlus.Enabled = chbDirAPlus.Checked;
      nudDirAMinus.Enabled = chbDirAMinus.Checked;
      nudDirRPlus.Enabled = chbDirRPlus.Checked;
      nudDirRMinus.Enabled = chbDirRMinus.Checked;
      nudROne.Enabled = chbROne.Checked;
      nudRTwo.Enabled = chbRTwo.Checked;
      nudRThree.Enabled = chbRThree.Checked;
      nudRFour.Enabled = chbRFour.Checked;
    }

    private void addTask_Shown(object sender, EventArgs e)
    {
      txtTaskName.Focus();
    }
    #endregion

    #region private method
    /// <summary>
    /// Any value other than SENDING or RECEIVING yields the undefined-direction text.
    /// </summary>
    string DirectionToString(Common.TransferDirections inDirect)
    {
      if (inDirect == Common.TransferDirections.SENDING)
        return (ARM.Properties.CommonResource.cDispatch);
      if (inDirect == Common.TransferDirections.RECEIVING)
        return (ARM.Properties.CommonResource.cReception);
      return (ARM.Properties.CommonResource.txtIndefin);
    }

    string EmailListToString()
    {
      // Recipients are stored as one semicolon-joined string, the format StrToEmailList parses.
      return (string.Join(";", lstEmailReceivers.Items.Cast<string>()));
    }

    void StrToEmailList(string emailList)
    {
      lstEmailReceivers.Items.Clear();
      // Empty pieces are dropped, so "a;;b" loads as two entries and saves back as "a;b".
      lstEmailReceivers.Items.AddRange(emailList.SplitRemoveEmpty(";"));
    }

    void RefreshDictionaries()
    {
      // Clears before rebinding to the class list read from t_sysparam; the value member is val,
      // which RefreshMaketTypes uses in its filter.
      cbbMaketClass.Items.Clear();

      string sql = "select val, paramdescr from t_sysparam where paramname = 'MAKET_CLASS' order by val";
      if (dm.ExecQry(ds, "tblClass", sql))
      {
        cbbMaketClass.DisplayMember = "paramdescr";
        cbbMaketClass.ValueMember = "val";
        cbbMaketClass.DataSource = ds.Tables["tblClass"];
      }
      cbbTransportType.Items.Clear();
      // The transport query is restricted to the user's list unless that list is empty or contains
      // "0", in which case every transport is shown.
      var tClause = !string.IsNullOrEmpty(MainVar.UserInfo.TransportList) && !MainVar.FindInList(MainVar.UserInfo.TransportList, "0") ?
        $"where idtransport in ({MainVar.UserInfo.TransportList}) " : string.Empty;

      sql = $"SELECT idtransport, transportname FROM ms_transport {tClause}ORDER BY idtransport";
      if (dm.ExecQry(ds, "tblTransport", sql))
      {
        // A "--" row with id 0 is put first; SetBtnOkEnable requires an index above 0, so this
        // placeholder never counts as a choice.
        var row = ds.Tables["tblTransport"].NewRow();
        row["idtransport"] = 0;
        row["transportname"] = "--";
        ds.Tables["tblTransport"].Rows.InsertAt(row, 0);
        cbbTransportType.DisplayMember = "transportname";
        cbbTransportType.ValueMember = "idtransport";
        cbbTransportType.DataSource = ds.Tables["tblTransport"];
        MainVar.AdjustDropDownWidth(cbbTransportType.ComboBox, "transportname");
      }

      // Loads maket source types into cbbSourceType, passing grbSourceType as well.
      MainVar.LoadSourceTypes(false, cbbSourceType, ARM.MainVar.SourceGroup.MaketSources, true, grbSourceType);

      //Вывод кодировок
      cbbTextEncoding.DataSource = new BindingSource(CodePages, null);
      MainVar.AdjustDropDownWidth(cbbTextEncoding.ComboBox, "Value");

      // First row is an empty key shown as "--"; the rest are node types whose parenttype is not
      // '-1', minus three excluded types. The trim expression is chosen by database type.
      sql = $@"
SELECT '' as typedenom, '--' as typename
UNION ALL
SELECT typedenom, typename FROM sp_typenode WHERE {(MainVar.cDB_TYPE == "MS" ? "RTRIM(LTRIM(parenttype))" : "trim(parenttype)")} <> '-1' AND typedenom not in ('METER', 'CALCDATA', 'LINK')";

      // ToDictionary throws if two rows share a typedenom.
      var lTypes = dm.ExecQryNE(sql).Rows.Cast<DataRow>().ToDictionary((r) => r["typedenom"].ToString(), (r) => r["typename"].ToString());
      cbbSendingNodeDenom.DataSource = new BindingSource(lTypes, null);
      MainVar.AdjustDropDownWidth(cbbSendingNodeDenom.ComboBox, "Value");
      // FIDER is removed from the dictionary before it is bound to the select-node combo, so that
      // combo's list has no FIDER entry.
      lTypes.Remove("FIDER");
      cbbSelectNodeDenom.DataSource = new BindingSource(lTypes, null);
      MainVar.AdjustDropDownWidth(cbbSelectNodeDenom.ComboBox, "Value");
    }

    void RefreshMaketTypes(int selectId = int.MinValue)
    {
      // DataSource is cleared first because WinForms does not allow Items.Clear on a data-bound
      // combo.
      cbbMaketTypes.DataSource = null;
      cbbMaketTypes.Items.Clear();
      // For receiving tasks, when the database flag is set, makets with is_sql of 1 or more are
      // left out.
      var isSql = ARM.Program.dbManager.IsDisablePokazIsSQLFields && CurrDir == Common.TransferDirections.RECEIVING ? " AND is_sql < 1" : string.Empty;
      string sql = $"SELECT idmaket, maketname FROM ms_maket WHERE cast(idclass as integer) = {cbbMaketClass.SelectedValue}{isSql} ORDER BY idmaket";
      var dt = dm.ExecQryNE(sql);
      if (dt != null)
      {
        // Same "--" placeholder with id 0 as the transport list.
        var row = dt.NewRow();
        row["maketname"] = "--";
        row["idmaket"] = 0;
        dt.Rows.InsertAt(row, 0);
        cbbMaketTypes.DisplayMember = "maketname";
        cbbMaketTypes.ValueMember = "idmaket";
        cbbMaketTypes.DataSource = dt;
        MainVar.AdjustDropDownWidth(cbbMaketTypes.ComboBox, "maketname");
        // selectId is used only if a row with that id exists. Otherwise, when the placeholder is
        // selected and real rows exist, the first real maket is chosen: for ids 0, 3, 7 and an
        // unmatched selectId of 9, index 1 (id 3) is selected.
        if (selectId != int.MinValue)
        {
          if ((dt.Select($"idmaket = {selectId}")?.Length ?? 0) > 0)
          {
            cbbMaketTypes.SelectedValue = selectId;
            return;
          }
        }
        if ((cbbMaketTypes.SelectedIndex == 0) && (cbbMaketTypes.Items.Count > 1))
          cbbMaketTypes.SelectedIndex = 1;
      }
    }

    /// <summary>
    /// Builds a fresh record from the current control state. Owner must be a Makets form for the
    /// cast to succeed.
    /// </summary>
    Common.MailTaskRecord GetFromForm()
    {
      // Unparsable sort numbers become 0, an empty decimal separator becomes '\0', and a null
      // selected value or empty signature Tag converts to 0. Options gated by IsTag are saved as
      // false when their Tag marks them unused.
      Common.MailTaskRecord result = new Common.MailTaskRecord
      {
        ReportTime = ((Makets)Owner).immediatelyReportTime,
        TaskName = txtTaskName.Text,
        MaketId = CurrMaket,
        TransportId = Convert.ToInt32(cbbTransportType.SelectedValue),
        IsActive = chbIsActive.Checked,
        FileMask = txtFileMask.Text,
        ObjectId = txtObjectID.Text,
        SortNum = int.TryParse(txtSortNum.Text, out int i) ? i : 0,
        UseKoef = chbKoef.Checked,
        SendFullDataOnly = chbFullDataSending.Checked,
        Without4950HH = chbWithout49_50HalfHour.Checked,
        FinalColon = chbFinalColon.Checked,
        FinalCR = chbFinalCR.Checked,
        EnergyUnit = rbtKWt.Checked ? Common.EnergyUnits.kWt : Common.EnergyUnits.MWt,
        UseLoss = cbbLossesUseType.SelectedIndex == 1,
        LossOnly = cbbLossesUseType.SelectedIndex >= 2,
        DateMask = txtDateMask.Text,
        DecimalSeparator = txtDecimalSeparator.Text.FirstOrDefault(),
        ZeroValue = txtZeroValue.Text,
        NullValue = txtNullValue.Text,
        IsForecast = chbForecast.IsTag() && chbForecast.Checked,
        DisablePokazRecalc = chbDisablePokazRecalc.IsTag() && chbDisablePokazRecalc.Checked,
        TextEncoding = Convert.ToInt32(cbbTextEncoding.SelectedValue),
        RoundingType = (Common.ERoundType)cbbRoundType.SelectedIndex,
        RoundingPlace = Convert.ToInt32(nudRoundPlace.Value),
        NumberMask = txtNumberMask.Text,
        DrMask = new Common.DirectionMask
        {
          DrAPlus = chbDirAPlus.Checked ? Convert.ToInt32(nudDirAPlus.Value) : 0,
          DrAMinus = chbDirAMinus.Checked ? Convert.ToInt32(nudDirAMinus.Value) : 0,
          DrRPlus = chbDirRPlus.Checked ? Convert.ToInt32(nudDirRPlus.Value) : 0,
          DrRMinus = chbDirRMinus.Checked ? Convert.ToInt32(nudDirRMinus.Value) : 0
        },
        QuadrantMask = new Common.SQuadrant
        {
          ROne = chbROne.Checked ? Convert.ToInt32(nudROne.Value) : 0,
          RTwo = chbRTwo.Checked ? Convert.ToInt32(nudRTwo.Value) : 0,
          RThree = chbRThree.Checked ? Convert.ToInt32(nudRThree.Value) : 0,
          RFour = chbRFour.Checked ? Convert.ToInt32(nudRFour.Value) : 0,
        },
        SourceType = Convert.ToInt32(cbbSourceType.SelectedValue),
        RawIdAsGroupId = !chbNonUseRawIDasGroupID.Checked,
        EmailSubject = txtEmailSubject.Text,
        EmailBodyText = textEmailInbody.Text,
        EmailAddressList = EmailListToString(),
        UseESign = cbUseESign.Checked,
        ESignId = Convert.ToInt32(edESign.Tag?.ToString()),
        ConvertToPDF = chbConvertToPDF.IsTag() && chbConvertToPDF.Checked,
        UseTemplateParser = chbUseTemplateParser.IsTag() && chbUseTemplateParser.Checked,
        SelectNodeDenom = cbbSelectNodeDenom.SelectedValue?.ToString(),
        SendingNodeDenom = cbbSendingNodeDenom.SelectedValue?.ToString(),
        RevertDr = chbRevertDr.Checked,
        AutoCompensation = chbAutoCompensation.Checked

      };
      // The "--" node entry has an empty key, so the e-mail parameter is saved only when a real
      // sending node type is chosen.
      if (!string.IsNullOrEmpty(result.SendingNodeDenom))
        result.EmailParamDenom = txtEmailParamDenom.Text;
      return result;
    }

    private void ShowAdditionalControls(bool isTemplate, bool isSending, bool isEmail, bool nonGrMaket)
    {
      // The recalculation option applies only to receiving tasks, when the database has the needed
      // fields and nonGrMaket is false.
      var IsShowDisablePokazRecalc = !nonGrMaket && ARM.Program.dbManager.IsDisablePokazIsSQLFields && !isSending;
      // Each assignment writes the same flag to Visible and Tag; the Tag is what loading and
      // GetFromForm test.
      chbDisablePokazRecalc.Tag = chbDisablePokazRecalc.Visible = IsShowDisablePokazRecalc;

      chbUseTemplateParser.Tag = chbUseTemplateParser.Visible = isTemplate && isSending;
      // These depend on the template-parser box's current Checked state, so this must be re-run
      // when that box changes.
      chbConvertToPDF.Tag = chbConvertToPDF.Visible = isSending && chbUseTemplateParser.Checked;
      cbbSelectNodeDenom.Tag = cbbSelectNodeDenom.Visible = lblSelectNodeDenom.Visible = isSending && chbUseTemplateParser.Checked;
      cbbSendingNodeDenom.Tag = cbbSendingNodeDenom.Visible = lblSendingNodeDenom.Visible = (isSending && isEmail && chbUseTemplateParser.Checked);
      ShowEmailParamDenom();
      var showMaketMaking = chbUseTemplateParser.IsTag() || chbConvertToPDF.IsTag();
      var showNodes = cbbSelectNodeDenom.IsTag() || cbbSendingNodeDenom.IsTag() || txtEmailParamDenom.IsTag();
      grbMaketMaking.Visible = showMaketMaking;
      grbNodes.Visible = showNodes;
      // The additional tab is added only when at least one of its groups or options applies, and
      // removed otherwise; the Contains checks avoid adding it twice.
      if (showMaketMaking || showNodes || IsShowDisablePokazRecalc)
      {
        if (!TC.Pages.Contains(tsAdditional))
          TC.Pages.Add(tsAdditional);
      }
      else if (TC.Pages.Contains(tsAdditional))
        TC.Pages.Remove(tsAdditional);
    }

    private void ShowHideControls()
    {
      bool isSending = CurrDir == Common.TransferDirections.SENDING;
      // A maket counts as a template when a template record exists for it.
      var isTemplate = ARM.Program.dbManager.GetMaketTemplate(CurrMaket) != null;

      // The raw-id option shows only for the two 30817 maket types on receiving tasks, once both
      // transport and maket have a selection.
      chbNonUseRawIDasGroupID.Visible = cbbTransportType.SelectedValue != null && cbbMaketTypes.SelectedValue != null &&
        (CurrMaket == (int)Common.MaketTypes.Maket_30817 || CurrMaket == (int)Common.MaketTypes.Maket_30817P) && !isSending;

      lblTextEncoding.Visible = cbbTextEncoding.Visible = CurrMaket == (int)Common.MaketTypes.Paradox && !isSending;

      // Forecast applies to template makets in either direction and to any receiving task.
      chbForecast.Tag = chbForecast.Visible = isTemplate || !isSending;

      // Without the newer database fields the additional tab is removed entirely. A missing
      // transport is treated as e-mail.
      if (ARM.Program.dbManager.IsNewFields)
        ShowAdditionalControls(isTemplate, isSending, (CurrTr?.TransportType ?? Common.TransportType.ByEmail) == Common.TransportType.ByEmail, IsHideDisablePokazRecalc);
      else if (TC.Pages.Contains(tsAdditional))
        TC.Pages.Remove(tsAdditional);
    }

    private void SetBtnOkEnable()
    {
      // OK requires a non-blank task name and object id plus a real, non-placeholder maket and
      // transport.
      btnOK.Enabled = !string.IsNullOrEmpty(txtTaskName.Text.Trim()) && !string.IsNullOrEmpty(txtObjectID.Text.Trim()) &&
        (cbbMaketTypes.SelectedIndex > 0) && (cbbTransportType.SelectedIndex > 0);
    }
    #endregion
  }
}
