/*
 * A Krypton dialog for creating or editing a mailing task. Its tabs hold the main settings, maket
 * format, number rounding, directions, e-mail, complicated-maket, e-signature and additional
 * options. Each constructor runs InitializeComponent, then SetLang, and records one of three
 * starting modes: a new task under a parent, an existing task by id, or a new task with a preset
 * maket and transport. Several read-only properties work from the combo boxes: the transport is
 * loaded from the database on first use and cached, and the transfer direction and the maket-type
 * checks are derived from it and from the selected maket type. SetMaketClassNType selects a
 * maket's class and then its type through the class combo's own handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using ARM.MailService;
using Common;
using ComponentFactory.Krypton.Toolkit;
using ComponentFactory.Krypton.Navigator;
using ARM.Properties;

namespace Mailer {
  public partial class AddTask:KryptonForm
  {
    /// <summary>
    /// Set by the constructors: addNew for both "new task" overloads and changeCur for the overload
    /// that takes an existing taskId.
    /// </summary>
    private readonly ARM.addMode mode;
    /// <summary>
    /// Data access used for direct SQL lookups, such as the class query in SetMaketClassNType.
    /// </summary>
    private readonly ARM.DM dm;

    /// <summary>
    /// Default text for the file-name mask.
    /// </summary>
    private const string maketDefaultMask = "Maket_<K>_<ddMMyyyy>";

    /// <summary>
    /// maketId and transportId are assigned only by the (dm, maketId, transportId) constructor; the
    /// other constructors leave them at 0.
    /// </summary>
    private int maketId;
    private int transportId;
    /// <summary>
    /// The first constructor sets this to its parentRef argument, and the preset constructor sets
    /// it to 0.
    /// </summary>
    private int parentRef;

    /// <summary>
    /// Public so callers can read it after the dialog closes; the edit constructor sets it, and the
    /// "new" constructors leave it at 0 here.
    /// </summary>
    public int taskId;
    /// <summary>
    /// Created only by the edit constructor, from taskId and an empty string; it stays null in both
    /// "new" modes.
    /// </summary>
    private ARM.MailService.ComplicatedMaket lComplicatedMaket;

    /// <summary>
    /// Cache behind CurrTr; it stays null until CurrTr is first read.
    /// </summary>
    private STransportInfo? currTransport = null;

    private IContainer components;
    private KryptonButton kryptonButton1;
    private KryptonLabel kryptonLabel8;
    private KryptonLabel kryptonLabel7;
    private KryptonLabel kryptonLabel6;
    private KryptonLabel kryptonLabel5;
    private KryptonLabel kryptonLabel4;
    private KryptonLabel kryptonLabel3;
    private KryptonLabel kryptonLabel2;
    private KryptonLabel kryptonLabel1;
    private KryptonPanel panForm;
    private KryptonButton btnCancel;
    private KryptonButton btnOK;
    /// <summary>
    /// Navigator that hosts the tab pages (tsMain, tsMaket, tsRound, tsDirections, tsEmail,
    /// tsComplicatedMaket, tsESign, tsAdditional).
    /// </summary>
    private KryptonNavigator TC;
    private KryptonPage tsMain;
    private KryptonPage tsMaket;
    private KryptonPanel panMaket;
    private KryptonPage tsRound;
    private KryptonPanel panNumbers;
    private KryptonPage tsDirections;
    private KryptonPanel panDir;
    private KryptonPanel panMain;
    private KryptonLabel lblDirection;
    private KryptonTextBox txtObjectID;
    private KryptonLabel lblObjectID;
    private KryptonButton btMakeMask;
    private KryptonTextBox txtFileMask;
    private KryptonLabel lblFileMask;
    private KryptonCheckBox chbIsActive;
    private KryptonTextBox txtTaskName;
    private KryptonComboBox cbbMaketTypes;
    private KryptonComboBox cbbTransportType;
    private KryptonLabel lblMaketType;
    private KryptonLabel lblTaskName;
    private KryptonLabel lblTransportType;
    private KryptonCheckBox chbWithout49_50HalfHour;
    private KryptonCheckBox chbFullDataSending;
    private GroupBox grbEnergyUnit;
    private KryptonRadioButton rbtMWt;
    private KryptonRadioButton rbtKWt;
    private GroupBox grbFinal;
    private KryptonCheckBox chbFinalColon;
    private KryptonCheckBox chbFinalCR;
    private KryptonTextBox txtDateMask;
    private KryptonTextBox txtZeroValue;
    private KryptonTextBox txtDecimalSeparator;
    private KryptonLabel lblZeroValue;
    private KryptonLabel lblDateMask;
    private KryptonLabel lblDecimalSeparator;
    private KryptonCheckBox chbRevertDr;
    private KryptonCheckBox chbKoef;
    private GroupBox grbRounding;
    private KryptonLabel lblRoundPlace;
    private KryptonNumericUpDown nudRoundPlace;
    private KryptonLabel lblRoundType;
    private KryptonComboBox cbbRoundType;
    private KryptonTextBox txtNumberMask;
    private KryptonLabel lblNumberMask;
    private GroupBox grbDrMask;
    private KryptonNumericUpDown nudDirRMinus;
    private KryptonNumericUpDown nudDirRPlus;
    private KryptonNumericUpDown nudDirAMinus;
    private KryptonNumericUpDown nudDirAPlus;
    private KryptonCheckBox chbDirRMinus;
    private KryptonCheckBox chbDirRPlus;
    private KryptonCheckBox chbDirAMinus;
    private KryptonCheckBox chbDirAPlus;
    private KryptonPage tsEmail;
    private KryptonPanel panEmail;
    private GroupBox grbEmails;
    private KryptonButton btnRemoveEmail;
    private KryptonListBox lstEmailReceivers;
    private KryptonButton btnAddEmail;
    private KryptonTextBox txtEmailReceiver;
    private KryptonTextBox txtEmailSubject;
    private KryptonLabel label6;
    private KryptonButton btnCopyAddresses;
    private KryptonButton btnPasteAddresses;
    private KryptonComboBox cbbLossesUseType;
    private KryptonButton btnTestEmail;
    private GroupBox grbQMask;
    private KryptonNumericUpDown nudRFour;
    private KryptonNumericUpDown nudRThree;
    private KryptonNumericUpDown nudRTwo;
    private KryptonNumericUpDown nudROne;
    private KryptonCheckBox chbRFour;
    private KryptonCheckBox chbRThree;
    private KryptonCheckBox chbRTwo;
    private KryptonCheckBox chbROne;
    private KryptonCheckBox chbNonUseRawIDasGroupID;
    private KryptonComboBox cbbMaketClass;
    private KryptonLabel lblMaketClass;
    private KryptonCheckBox chbAutoCompensation;
    private KryptonTextBox txtNullValue;
    private KryptonLabel lblNullValue;
    private KryptonButton btnSubjectMask;
    private KryptonButton btnTextInbody;
    private KryptonTextBox textEmailInbody;
    private KryptonLabel lblEmailInbodyText;
    private KryptonPage tsComplicatedMaket;
    private KryptonPanel panComplicated;
    private GroupBox grbComplicatedMakets;
    private KryptonButton kbCMDel;
    private KryptonButton kbCMAdd;
    private KryptonCheckBox kcbComplicatedMaketLeader;
    private KryptonPanel panSlaveList;
    /// <summary>
    /// SetLang finds this grid's columns by the names "cId" and "cTaskName", so those column names
    /// must stay unchanged.
    /// </summary>
    private KryptonDataGridView grdSlaveList;
    private DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
    private DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
    private DataGridViewTextBoxColumn dataGridViewTextBoxColumn3;
    private DataGridViewCheckBoxColumn cMark;
    private DataGridViewTextBoxColumn cId;
    private DataGridViewTextBoxColumn cNumInList;
    private DataGridViewTextBoxColumn cTaskName;
    private ToolTip ttNumberMask;
    private KryptonTextBox txtSortNum;
    private KryptonLabel lblSortNum;
    private GroupBox grbSourceType;
    private KryptonComboBox cbbSourceType;
    private KryptonPage tsESign;
    private KryptonPanel panEcp;
    private KryptonButton btSelESign;
    private KryptonTextBox edESign;
    private KryptonCheckBox cbUseESign;
    private KryptonLabel lUsedSign;
    private KryptonComboBox cbbTextEncoding;
    private KryptonLabel lblTextEncoding;
    private KryptonCheckBox chbForecast;
    private KryptonPage tsAdditional;
    private KryptonPanel panAdditional;
    private KryptonCheckBox chbConvertToPDF;
    private KryptonCheckBox chbUseTemplateParser;
    private KryptonLabel lblEmailParamDenom;
    private KryptonTextBox txtEmailParamDenom;
    private GroupBox grbMaketMaking;
    private PictureBox imgDirection;
    private GroupBox grbNumberMask;
    private GroupBox grbNodes;
    private KryptonLabel lblSelectNodeDenom;
    private KryptonLabel lblSendingNodeDenom;
    private KryptonComboBox cbbSelectNodeDenom;
    private KryptonComboBox cbbSendingNodeDenom;
    private KryptonCheckBox chbDisablePokazRecalc;
    
    /// <summary>
    /// Lazily loads the transport for the selected transport type. Nothing in this getter clears
    /// the cache, so a later change of cbbTransportType is not seen unless currTransport is reset.
    /// If the lookup returns null, HasValue stays false and the next read queries again.
    /// </summary>
    private STransportInfo? CurrTr
    {
      get {
        if(!currTransport.HasValue)
          currTransport = ARM.Program.dbManager.GetTransportNullable(Convert.ToInt32(cbbTransportType.SelectedValue));
        return currTransport;
      }
    }
    /// <summary>
    /// With no transport resolved, the direction falls back to SENDING.
    /// </summary>
    private TransferDirections CurrDir { get { return CurrTr.HasValue ? CurrTr.Value.Direction : TransferDirections.SENDING; } }
    /// <summary>
    /// Reads the selected maket-type id as an int; a null selection reads as 0. The setter selects
    /// by value, so it works only if a combo item carries that id.
    /// </summary>
    private int CurrMaket
    {
      get {
        return Convert.ToInt32(cbbMaketTypes.SelectedValue);
      }
      set {
        cbbMaketTypes.SelectedValue = value;
      }
    }
    /// <summary>
    /// True when the current maket type is one of nonGrMakets; a selection of 0 matches none of
    /// them only if no MaketTypes value in the list equals 0.
    /// </summary>
    private bool IsHideDisablePokazRecalc { get { return nonGrMakets.Contains(CurrMaket); } }

    private readonly DataSet ds = new DataSet();
    /// <summary>
    /// Key 0 with "--" is the "no code page" entry; 1251 and 1252 are the Windows code page numbers
    /// shown with their labels.
    /// </summary>
    private readonly Dictionary<int, string> CodePages = new Dictionary<int, string> { { 0, "--" }, { 1251, "1251 - Windows Cyrillic" }, { 1252, "1252 - Windows Western" } };

    private bool hasBeenChangedManually;

    /// <summary>
    /// Cast&lt;int&gt; turns the MaketTypes values into integer codes, so CurrMaket (an int taken
    /// from the combo) can be tested with Contains.
    /// </summary>
    private List<int> nonGrMakets = new List<int>((new MaketTypes[] {
                               MaketTypes.Maket_30818,
                               MaketTypes.Maket_4024,
                               MaketTypes.Maket_30818T,
                               MaketTypes.Maket_30818Z,
                               MaketTypes.Maket_DES,
                               MaketTypes.Maket_XML,
                               MaketTypes.Maket_Excel,
                               MaketTypes.Maket_EvreVik,
                               MaketTypes.Maket_UPPD,
                               MaketTypes.Maket_Sending,
                               MaketTypes.Maket_IBS_Payments,
                               MaketTypes.Maket_IBS_Tariffs,
                               MaketTypes.Meket_IBS_Unbalance_MMS,
                               MaketTypes.Maket_IBS_SupplierData_MMS,
                               MaketTypes.BillingParadox,
                               MaketTypes.Maket_DataHub,
                               MaketTypes.Maket_30818
                            }).Cast<int>());
    
    /// <summary>
    /// New task under a parent. SetLang must run after InitializeComponent because it writes into
    /// controls that method creates.
    /// </summary>
    public AddTask(int parentRef, ARM.DM dm) {
      InitializeComponent();
      SetLang();
      this.mode = ARM.addMode.addNew;
      this.dm = dm;
      this.parentRef = parentRef;
    }
    /// <summary>
    /// Edit mode for an existing task. It prepares lComplicatedMaket for that taskId, which the
    /// other constructors do not do.
    /// </summary>
    public AddTask(ARM.DM dm, int taskId) {
      InitializeComponent();
      SetLang();
      this.mode = ARM.addMode.changeCur;
      this.dm = dm;
      this.taskId = taskId;
      this.lComplicatedMaket = new ARM.MailService.ComplicatedMaket(taskId, string.Empty);
    }
    /// <summary>
    /// New task with a preset maket and transport. parentRef is forced to 0, so there is no parent
    /// link.
    /// </summary>
    public AddTask(ARM.DM dm, int maketId, int transportId) {
      InitializeComponent();
      SetLang();
      this.mode = ARM.addMode.addNew;
      this.dm = dm;
      this.maketId = maketId;
      this.transportId = transportId;
      this.parentRef = 0;
    }

    /// <summary>
    /// Fills every caption from CommonResource. It relies on the designer layout: cbbLossesUseType
    /// needs at least 3 items and cbbRoundType at least 8, or the indexed assignments throw
    /// ArgumentOutOfRangeException. Grid columns missing under "cId" or "cTaskName" make
    /// Columns[...] return null and cause a NullReferenceException.
    /// </summary>
    public void SetLang() {
      Text = CommonResource.cSetMaket;
      btnOK.Text = CommonResource.btSave;
      btnCancel.Text = CommonResource.btCancel;

      tsMain.Text = CommonResource.cMain;
      lblTaskName.Text = CommonResource.lblName + ":";
      lblMaketClass.Text = CommonResource.lblTypeClass + ":";
      lblMaketType.Text = CommonResource.lblTypeMaket + ":";
      lblTransportType.Text = CommonResource.colTrans + ":";
      lblFileMask.Text = CommonResource.lblMaskFile + ":";
      lblObjectID.Text = CommonResource.lblCodObj + ":";
      lblDirection.Text = CommonResource.cDispatch;
      chbIsActive.Text = CommonResource.cActiveTask;

      tsMaket.Text = CommonResource.cMaket;
      chbKoef.Text = CommonResource.cbTakeKoefMeter;
      chbRevertDr.Text = CommonResource.cbRevertDir;
      chbFullDataSending.Text = CommonResource.cbFullDataSend;
      chbWithout49_50HalfHour.Text = CommonResource.cbWithout4950;

      // Items are replaced in place by index, so the count and order stay the same and any
      // index-based mapping of selections keeps its meaning.
      cbbLossesUseType.Items[0] = CommonResource.itWithoutLoss;
      cbbLossesUseType.Items[1] = CommonResource.itWithLoss;
      cbbLossesUseType.Items[2] = CommonResource.itOnlyLoss;
      
      lblDateMask.Text = CommonResource.lblMaskDate + ":";
      lblDecimalSeparator.Text = CommonResource.lblDecimal + ":";
      lblZeroValue.Text = CommonResource.lblNullValue + ":";
      lblNullValue.Text = CommonResource.lblNulValue + ":";
      chbAutoCompensation.Text = CommonResource.cbAutocompens;

      grbFinal.Text = CommonResource.grpStrEnd;
      chbFinalColon.Text = CommonResource.lblColon;
      chbFinalCR.Text = CommonResource.lblLineTrans;
            
      grbEnergyUnit.Text = CommonResource.grpUnits;
      rbtKWt.Text = CommonResource.kVt;
      rbtMWt.Text = CommonResource.MVt;

      tsRound.Text = CommonResource.cNumber;
      grbRounding.Text = CommonResource.lblRound;

      lblRoundType.Text = CommonResource.lblRoundType + ":";
      // The eight rounding entries are localized by position: index 0 gets itRound1 and index 7
      // gets itRoundDay, so reordering the designer items changes which text goes with which slot.
      cbbRoundType.Items[0] = CommonResource.itRound1;
      cbbRoundType.Items[1] = CommonResource.itRoundInt;
      cbbRoundType.Items[2] = CommonResource.itRoundLess;
      cbbRoundType.Items[3] = CommonResource.itRoundLess2;
      cbbRoundType.Items[4] = CommonResource.itRoundTransf;
      cbbRoundType.Items[5] = CommonResource.itRoundTransf2;
      cbbRoundType.Items[6] = CommonResource.itRoundInvert;
      cbbRoundType.Items[7] = CommonResource.itRoundDay;

      lblRoundPlace.Text = CommonResource.lblRoundDigit + ":";
      
      grbNumberMask.Text = CommonResource.lblMask;
      lblNumberMask.Text = CommonResource.lblMaskNum + ":";
      
      tsDirections.Text = CommonResource.cDrs;
      grbDrMask.Text = CommonResource.grpActiv1;
      grbQMask.Text = CommonResource.grpActiv2;
      chbNonUseRawIDasGroupID.Text = CommonResource.cbLastSimb;
      
      grbSourceType.Text = CommonResource.txtDataSource;

      tsEmail.Text = CommonResource.tabScriptErrorEmail;
      grbEmails.Text = CommonResource.grpRecip;
      label6.Text = CommonResource.cSubject + ":";
      lblEmailInbodyText.Text = CommonResource.lblInbodyEmailText + ":";
      // The arrow prefixes are fixed text in front of the localized word and are not translated.
      btnAddEmail.Text = "<<  " + CommonResource.lblAdd;
      btnRemoveEmail.Text = ">>  " + CommonResource.btDelete;
      btnCopyAddresses.Text = "->  " + CommonResource.btCopyAdr;
      btnPasteAddresses.Text = "<-  " + CommonResource.btPastAdr;
      btnTestEmail.Text = CommonResource.btTestEmail;
      
      tsComplicatedMaket.Text = CommonResource.cmTabMsg;
      kcbComplicatedMaketLeader.Text = CommonResource.cmMaketLeader;
      grbComplicatedMakets.Text = CommonResource.cmGBMsg;
      kbCMAdd.Text = CommonResource.lblAdd;
      kbCMDel.Text = CommonResource.btDelete;

      // Only the cId and cTaskName headers are localized here; the other grid columns keep their
      // designer headers.
      grdSlaveList.Columns["cId"].HeaderText = CommonResource.lblNum;
      grdSlaveList.Columns["cTaskName"].HeaderText = CommonResource.cName;

      lblSortNum.Text = CommonResource.lblNum;

      tsESign.Text = CommonResource.cmTabESign;
      cbUseESign.Text = CommonResource.cbUseESign;
      lUsedSign.Text = CommonResource.lblUsedESign;

      chbDisablePokazRecalc.Text = CommonResource.chbDisablePokazRecalc;

      tsAdditional.Text = CommonResource.tsDop;
      grbMaketMaking.Text = CommonResource.grbMaketMaking;
      chbUseTemplateParser.Text = CommonResource.chbUseTemplateParser;
      chbConvertToPDF.Text = CommonResource.chbConvertToPDF;

      grbNodes.Text = CommonResource.grbNodes;
      lblSelectNodeDenom.Text = CommonResource.lblSelectNodeDenom + ":";
      lblSendingNodeDenom.Text = CommonResource.lblSendingNodeDenom + ":";

      lblEmailParamDenom.Text = CommonResource.lblEmailParamDenom + ":";
    }

    /// <summary>
    /// Looks up the maket's class, selects it, and runs the class handler once by hand with null
    /// sender and args, so that handler must tolerate nulls. The type is selected last, after the
    /// handler has run, so anything the handler does to cbbMaketTypes happens before that
    /// selection.
    /// </summary>
    private void SetMaketClassNType(int maketType) {
      // maketType is formatted into the query as the {0} argument of GetNumber.
      var classId = dm.GetNumber("SELECT idclass FROM ms_maket WHERE idmaket = {0}", maketType);
      // The handler is detached while SelectedValue is assigned and attached again right after the
      // manual call. This keeps it attached exactly once, so repeated calls do not stack
      // subscriptions.
      cbbMaketClass.SelectionChangeCommitted -= cbbMaketClass_SelectionChangeCommitted;
      cbbMaketClass.SelectedValue = classId;
      cbbMaketClass_SelectionChangeCommitted(null, null);
      cbbMaketClass.SelectionChangeCommitted += cbbMaketClass_SelectionChangeCommitted;
      cbbMaketTypes.SelectedValue = maketType;
    }
  }
}
