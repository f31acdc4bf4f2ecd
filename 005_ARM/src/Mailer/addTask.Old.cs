/*
 * Edits one mailer task (a "maket" export or import job) in a tabbed dialog. A constructor picks
 * add or edit mode. Load binds the dictionary combos from the database, then either fills every
 * control from the stored MailTaskRecord or applies defaults from Config. Event handlers keep
 * dependent controls in step: transport direction, the losses list, visibility flags and the OK
 * button. OK runs Save, which validates the form and writes the record through Program.dbManager.
 * For a new task it first adds a t_mailertree node. It then updates the node's name and sort
 * number and stores the slave list in ms_tasksparam.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Common;
using ARM;
using ARM.Dispatcher;
using ARM.MailService;
using ARM.Properties;

using Config = ARM.Config;
using System.Text.RegularExpressions;
using ComponentFactory.Krypton.Toolkit;
using System.Drawing;

namespace Mailer
{
	public partial class addTask : KryptonForm
	{
		/// <summary>
		/// Fixed by the constructor. It decides which Load branch runs, whether Save inserts a new
		/// task, and whether the file mask is regenerated when the maket type changes.
		/// </summary>
		private readonly addMode mode;
		/// <summary>
		/// Database handle used for the dictionary queries, sort-number lookups, tree-node writes
		/// and ms_tasksparam updates.
		/// </summary>
		private readonly DM dm;
		/// <summary>
		/// Holds the tables bound to the combos (tblClass, tblMakets, tblTransport). Choosing a
		/// maket class queries into tblMakets again, under the same table name.
		/// </summary>
		private readonly DataSet ds = new DataSet();
		/// <summary>
		/// A new task saved with an empty file mask gets this mask after the user confirms. In edit
		/// mode, saving a mask equal to it also asks for confirmation.
		/// </summary>
		private const string maketDefaultMask = "Maket_<K>_<ddMMyyyy>";
		/// <summary>
		/// Non-zero only through the three-argument constructor. Load then preselects this type,
		/// and the add branch uses it to select the matching class as well.
		/// </summary>
		private int maketId;

		/// <summary>
		/// Non-zero only through the three-argument constructor, in which case Load preselects this
		/// transport.
		/// </summary>
		private int transportId;
		/// <summary>
		/// Tree parent of a new task. It is used both for the next free sort number and as the
		/// parent column of the inserted t_mailertree row.
		/// </summary>
		private int parentRef;
		/// <summary>
		/// In edit mode this identifies the record. In add mode Save overwrites it with the id
		/// returned by addNewTask, so the caller can read the new id after OK.
		/// </summary>
		public int taskId;

        /// <summary>
        /// Supplies MasterTaskId and SlavesList when an existing task is loaded, and IgnoreList for
        /// the slave-selection dialog.
        /// </summary>
        private ARM.MailService.ComplicatedMaket lComplicatedMaket;

		/// <summary>
		/// Dictionary of available codepages
		/// </summary>
		private readonly Dictionary<int, string> CodePages = new Dictionary<int, string>
        {
            { 0, "--" },
            { 1251, "1251 - Windows Cyrillic" },
            { 1252, "1252 - Windows Western" }
        };

        /// <summary>
        /// Set only when the user accepts a mask from the mask editor. Once it is true, picking
        /// another maket type no longer replaces the file mask; typing in the box does not set it.
        /// </summary>
        private bool hasBeenChangedManually;

		/// <summary>
		/// Add mode under a tree node. maketId and transportId stay 0, so nothing is preselected,
		/// and lComplicatedMaket stays null until the add-slave button creates it.
		/// </summary>
		public addTask(int parentRef, DM dm)
		{
			InitializeComponent();
			// Must follow InitializeComponent, because SetLang overwrites combo items by index and
			// needs the lists the designer filled.
			SetLang();

			mode = addMode.addNew;
			this.dm = dm;
			this.parentRef = parentRef;
		}


		public addTask(DM dm, int taskId)
		{
			InitializeComponent();
			SetLang();

			mode = addMode.changeCur;
			this.dm = dm;
			this.taskId = taskId;

            // Only edit mode builds lComplicatedMaket. Load reads it only in edit mode, and
            // kbCMAdd builds one for the current task id when it is null.
            this.lComplicatedMaket = new ARM.MailService.ComplicatedMaket(this.taskId, string.Empty);
		}


		/// <summary>
		/// Add mode with a preselected maket type and transport. parentRef is 0, so the new node is
		/// inserted with parent 0.
		/// </summary>
		public addTask(DM dm, int maketId, int transportId)
		{
			InitializeComponent();
			SetLang();

			mode = addMode.addNew;
			this.dm = dm;
			this.maketId = maketId;
			this.transportId = transportId;
			parentRef = 0;
		}


		/// <summary>
		/// Replaces designer captions with CommonResource strings. Combo items are written by
		/// position, so cbbLossesUseType needs at least three items and cbbRoundType eight.
		/// </summary>
		public void SetLang()
		{
			Text = CommonResource.cSetMaket;
			btnOK.Text = CommonResource.btSave;
			btnCancel.Text = CommonResource.btCancel;

			#region Главная вкладка

			tsMain.Text = CommonResource.cMain;
			label1.Text = CommonResource.lblName + ":";
			kryptonLabel12.Text = CommonResource.lblTypeClass + ":";
			label3.Text = CommonResource.lblTypeMaket + ":";
			label2.Text = CommonResource.colTrans + ":";
			label5.Text = CommonResource.lblMaskFile + ":";
			kryptonLabel9.Text = CommonResource.lblCodObj + ":";
			label19.Text = CommonResource.cDr + ":";
			lblDirection.Text = CommonResource.cDispatch;
			chbIsActive.Text = CommonResource.cActiveTask;
			#endregion

			#region "Вкладка макет"
			tsMaket.Text = CommonResource.cMaket;
			chbKoef.Text = CommonResource.cbTakeKoefMeter;
			chbRevertDr.Text = CommonResource.cbRevertDir;
			chbFullDataSending.Text = CommonResource.cbFullDataSend;
			chbWithout49_50HalfHour.Text = CommonResource.cbWithout4950;
			// The losses list is positional: GetFromForm reads index 0 as without losses, 1 as
			// with losses and 2 as losses only.
			cbbLossesUseType.Items[0] = CommonResource.itWithoutLoss;
			cbbLossesUseType.Items[1] = CommonResource.itWithLoss;
			cbbLossesUseType.Items[2] = CommonResource.itOnlyLoss;
			label16.Text = CommonResource.lblMaskDate + ":";
			label39.Text = CommonResource.lblDecimal + ":";
			label40.Text = CommonResource.lblNullValue + ":";
			lblNullValue.Text = CommonResource.lblNulValue + ":";
			chbAutoCompensation.Text = CommonResource.cbAutocompens;
			groupBox5.Text = CommonResource.grpStrEnd;
			chbFinalColon.Text = CommonResource.lblColon;
			chbFinalCR.Text = CommonResource.lblLineTrans;
			groupBox14.Text = CommonResource.grpUnits;
			rbtKWt.Text = CommonResource.kVt;
			rbtMWt.Text = CommonResource.MVt;
			#endregion

			#region "вкладка Числа"
			tsRound.Text = CommonResource.cNumber;
			groupBox15.Text = CommonResource.lblRound;
			kryptonLabel11.Text = CommonResource.lblRoundType + ":";
			// Position matters here. GetFromForm casts SelectedIndex to ERoundType, and Load sets
			// SelectedIndex from the stored roundtype, so item i must match enum value i.
			cbbRoundType.Items[0] = CommonResource.itRound1;
			cbbRoundType.Items[1] = CommonResource.itRoundInt;
			cbbRoundType.Items[2] = CommonResource.itRoundLess;
			cbbRoundType.Items[3] = CommonResource.itRoundLess2;
			cbbRoundType.Items[4] = CommonResource.itRoundTransf;
			cbbRoundType.Items[5] = CommonResource.itRoundTransf2;
			cbbRoundType.Items[6] = CommonResource.itRoundInvert;
			cbbRoundType.Items[7] = CommonResource.itRoundDay;
			kryptonLabel10.Text = CommonResource.lblRoundDigit + ":";
			label18.Text = CommonResource.lblMaskNum + ":";
			#endregion

			#region "вкладка Направления"
			tsDirections.Text = CommonResource.cDrs;
			grbDrMask.Text = CommonResource.grpActiv1;
			grbQMask.Text = CommonResource.grpActiv2;
			kcbNonUseRawIDasGroupID.Text = CommonResource.cbLastSimb;
			grbSourceType.Text = CommonResource.txtDataSource;
			#endregion

			#region "вкладка E-mail"
			tsEmail.Text = CommonResource.tabScriptErrorEmail;
			groupBox2.Text = CommonResource.grpRecip;
			label6.Text = CommonResource.cSubject + ":";
			lblEmailInbodyText.Text = CommonResource.lblInbodyEmailText + ":";
			btnAddEmail.Text = "<<  " + CommonResource.lblAdd;
			btnRemoveEmail.Text = ">>  " + CommonResource.btDelete;
			btnCopyAddresses.Text = "->  " + CommonResource.btCopyAdr;
			btnPasteAddresses.Text = "<-  " + CommonResource.btPastAdr;
			btnTestEmail.Text = CommonResource.btTestEmail;
			#endregion

			#region "вкладка составного макета"

			tsComplicatedMaket.Text = CommonResource.cmTabMsg;
			kcbComplicatedMaketLeader.Text = CommonResource.cmMaketLeader;
			gbComplicatedMakets.Text = CommonResource.cmGBMsg;
			kbCMAdd.Text = CommonResource.lblAdd;
			kbCMDel.Text = CommonResource.btDelete;

            // Columns are found by Name, so renaming cId or cTaskName in the designer would make
            // these lookups fail.
            kdgwSlaveList.Columns["cId"].HeaderText = CommonResource.lblNum;
            kdgwSlaveList.Columns["cTaskName"].HeaderText = CommonResource.cName;

			#endregion
			#region "вкладка ЭЦП"

            lblSortNum.Text = CommonResource.lblNum;
            tsESign.Text = CommonResource.cmTabESign;
            cbUseESign.Text = CommonResource.cbUseESign;
            lUsedSign.Text = CommonResource.lblUsedESign;

			#endregion
		}


		/// <summary>
		/// Set fields values 
		/// </summary>
		private void setMaketClassNType(int inMaketType)
		{
			// Looks up the class of the given maket type so the class combo can be set before the
			// type.
			int clazz_id = dm.GetNumber("SELECT idclass FROM ms_maket WHERE idmaket=" + inMaketType);

			// The handler is detached while the class is set and then called directly once. This
			// refills cbbMaketTypes for that class before the type is chosen; selecting the type
			// first would be lost when the handler replaces the data source.
			cbbMaketClass.SelectionChangeCommitted -= cbbMaketClass_SelectionChangeCommitted;
			cbbMaketClass.SelectedValue = clazz_id;
			cbbMaketClass_SelectionChangeCommitted(null, null);
			cbbMaketClass.SelectionChangeCommitted += cbbMaketClass_SelectionChangeCommitted;

			// Selecting by value works only if the type belongs to the class just loaded.
			cbbMaketTypes.SelectedValue = inMaketType;
		}


		private void addTask_Load(object sender, EventArgs e)
		{
            // The e-sign tab is usable only when the database version compares strictly greater
            // than "3.4.3". The edit branch reads e-sign fields only if this is enabled.
            tsESign.Enabled = MainVar.CompareVersion(MainVar.DB_VERS, "3.4.3") > 0;

            MainVar.AdjustDropDownWidth(cbbRoundType.ComboBox, string.Empty);

			// Must run before any SelectedValue assignment below, since the combos have no data
			// source until then.
			RefreshDictionaries();

			// Preselection only. The add branch below selects the class again and rebinds the type
			// list, then reselects maketId through setMaketClassNType.
			if (maketId != 0)
				cbbMaketTypes.SelectedValue = maketId;

			if (transportId != 0)
				cbbTransportType.SelectedValue = transportId;			

			if (mode == addMode.changeCur)
			{
				// The stored task is read with DateTime.MinValue as the date argument.
				MailTaskRecord taskRec = Program.dbManager.getTasksByID(taskId, DateTime.MinValue);

				txtTaskName.Text = taskRec.TaskName;
				// Sets class then type, which rebinds the type list. It has to come before
				// anything that depends on the selected type.
				setMaketClassNType(taskRec.IDMaket);
				cbbTransportType.SelectedValue = taskRec.IDTransport;
				chbIsActive.Checked = taskRec.IsActive;
				lblDirection.Text = DirectionToString(taskRec.Direct);
				txtFileMask.Text = taskRec.FileMask;
				txtDateMask.Text = taskRec.date_mask;
				txtNumberMask.Text = taskRec.number_mask;
				txtDecimalSeparator.Text = taskRec.decimal_separator.ToString();
				txtZeroValue.Text = taskRec.zero_value;
				txtNullValue.Text = taskRec.null_value;
				// For maket id 6 the first end-of-line checkbox is relabelled with the billing
				// caption.
				if(taskRec.IDMaket == 6) chbFinalColon.Text = CommonResource.txtBillingSN;
				chbFinalColon.Checked = taskRec.final_colon;
				chbFinalCR.Checked = taskRec.final_cr;
				txtObjectID.Text = taskRec.objectid;
				chbKoef.Checked = taskRec.useKoef;
				chbRevertDr.Checked = taskRec.revertDr;
				// Brings the losses list to two items, then adds the third "losses only" item back
				// only for maket id 30817. Index 2 is therefore selectable only for that type.
				if(cbbLossesUseType.Items.Count > 2)
					cbbLossesUseType.Items.RemoveAt(2);
				if(taskRec.IDMaket == 30817)
				{
					cbbLossesUseType.Items.Add(CommonResource.itOnlyLoss);
					if(taskRec.LossOnly) cbbLossesUseType.SelectedIndex = 2;
					else cbbLossesUseType.SelectedIndex = taskRec.useLoss ? 1 : 0;
				}
				else
					cbbLossesUseType.SelectedIndex = taskRec.useLoss ? 1 : 0;
				rbtKWt.Checked = taskRec.energyUnit == Common.EnergyUnits.kWt;
				// The two unit radios are kept exclusive by hand: MWt is exactly the opposite of
				// kWt.
				rbtMWt.Checked = !rbtKWt.Checked;
				chbFullDataSending.Checked = taskRec.sendFullDataOnly;
				chbWithout49_50HalfHour.Checked = taskRec.without4950HH;
				// The 49/50 half-hour option applies only to tasks whose direction is SENDING.
				chbWithout49_50HalfHour.Enabled = taskRec.Direct == Common.TransferDirections.SENDING;

				// The checkbox is the inverse of RawIDasGroupID; GetFromForm inverts it back when
				// saving.
				kcbNonUseRawIDasGroupID.Checked = !taskRec.RawIDasGroupID;
				chbAutoCompensation.Checked = taskRec.autoCompensation;
				
				// A zero in the direction mask means that direction is off.
				chbDirAPlus.Checked = taskRec.DrMask.DrAPlus != 0 ? true : false;
				chbDirAMinus.Checked = taskRec.DrMask.DrAMinus != 0 ? true : false;
				chbDirRPlus.Checked = taskRec.DrMask.DrRPlus != 0 ? true : false;
				chbDirRMinus.Checked = taskRec.DrMask.DrRMinus != 0 ? true : false;
                
                nudDirAPlus.Value = (taskRec.DrMask.DrAPlus != 0) ? taskRec.DrMask.DrAPlus : 1;
                nudDirAMinus.Value = (taskRec.DrMask.DrAMinus != 0) ? taskRec.DrMask.DrAMinus : 2;
                nudDirRPlus.Value = (taskRec.DrMask.DrRPlus != 0) ? taskRec.DrMask.DrRPlus : 3;
                nudDirRMinus.Value = (taskRec.DrMask.DrRMinus != 0) ? taskRec.DrMask.DrRMinus : 4;

				chbROne.Checked = taskRec.Quadrant.ROne != 0 ? true : false;
				chbRTwo.Checked = taskRec.Quadrant.RTwo != 0 ? true : false;
				chbRThree.Checked = taskRec.Quadrant.RThree != 0 ? true : false;
				chbRFour.Checked = taskRec.Quadrant.RFour != 0 ? true : false;
                nudROne.Value = (taskRec.Quadrant.ROne != 0) ? taskRec.Quadrant.ROne : 5;
                nudRTwo.Value = (taskRec.Quadrant.RTwo != 0) ? taskRec.Quadrant.RTwo : 6;
                nudRThree.Value = (taskRec.Quadrant.RThree != 0) ? taskRec.Quadrant.RThree : 7;
                nudRFour.Value = (taskRec.Quadrant.RFour != 0) ? taskRec.Quadrant.RFour : 8;
				// Setting Checked in code raises no Click, so spinner enabling is synchronised
				// here explicitly.
				SetDirQuadrEnebility(null, null);

				cbbRoundType.SelectedIndex = Convert.ToInt32(taskRec.roundtype);
				// Must lie within the designer range of -10 to 10; NumericUpDown throws when Value
				// is outside Minimum and Maximum.
				nudRoundPlace.Value = taskRec.roundplace;

				/* вкладка E-mail */
				txtEmailSubject.Text = taskRec.email_subject;
				textEmailInbody.Text = taskRec.email_inbodytext;

				// Refills the receiver list from the stored ';'-separated string, dropping empty
				// pieces.
				StrToEmailList(taskRec.email_addres_list);

				/* вкладка составного макета */

                kcbComplicatedMaketLeader.Checked = lComplicatedMaket.MasterTaskId != null;

				// Rows follow the column order cMark, cId, cNumInList, cTaskName, and each starts
				// unmarked.
				if(lComplicatedMaket.SlavesList != null && lComplicatedMaket.SlavesList.Count > 0)
				{
					foreach(ARM.MailService.ComplicatedMaket.ComplicatedMaketRecord r in lComplicatedMaket.SlavesList)
                        kdgwSlaveList.Rows.Add(false, r.IdTask, r.NumberInList, r.TaskName);
				}

				// The sort number is read from the tree node whose objref is this task.
				txtSortNum.Text = this.dm.GetNumber(@"SELECT sortnum FROM t_mailertree WHERE objref = {0}", taskId).ToString();

                try // для версии Базы данных до 1.2 вкладки нет
                {
                    // Any failure to select the source type is swallowed, leaving the combo's
                    // current selection.
                    cbbSourceType.SelectedValue = taskRec.SourceType;
                }
                catch { }

                // E-sign settings are loaded only when the tab is enabled. Tag keeps the sign id,
                // which GetFromForm parses back.
                if (tsESign.Enabled)
                {
                    cbUseESign.Checked = taskRec.useESign;
                    if (taskRec.eSignId > 0)
                    {
                        edESign.Tag = taskRec.eSignId;
                        edESign.Text = dm.GetStringNE(@"SELECT nameSign FROM sp_eSign WHERE idSign = {0}", taskRec.eSignId);
                    }
                }


                try
                {
                    // The combo's values are the CodePages keys. If the assignment throws, it
                    // falls back to index 0, the "--" entry keyed 0.
                    cbbTextEncoding.SelectedValue = taskRec.TextEncoding;
                }
                catch
                {
                    cbbTextEncoding.SelectedIndex = 0;
                }
                // Must run before the next line, because it stores the forecast visibility flag in
                // chbForecast.Tag.
                CheckUseRawIDasGroupIDVisibility();
                // The forecast box ends up checked only when forecasting applies to this maket and
                // transport (Tag true) and the record has isForecast.
                chbForecast.Checked = chbForecast.Tag != null && (bool)chbForecast.Tag && taskRec.isForecast;
			}
			else
			{
				// The defaults for a new task come from the common maket settings in Config.
				cbbMaketClass.SelectedIndex = 0;
				txtDateMask.Text = Config.Instance.CommonMaket_dm;;
				txtNumberMask.Text = Config.Instance.CommonMaket_nm;
				txtDecimalSeparator.Text = Config.Instance.CommonMaket_ds.ToString();
				txtZeroValue.Text = Config.Instance.CommonMaket_0;
				txtNullValue.Text = "";
				chbFinalColon.Checked = Config.Instance.CommonMaket_CR;
				chbFinalCR.Checked = Config.Instance.CommonMaket_ld;
				chbFullDataSending.Checked = true;
				cbbLossesUseType.SelectedIndex = 0;
				rbtKWt.Checked = true;

				cbbRoundType.SelectedIndex = 0;

				// All four directions start on, numbered 1 to 4 (A+ keeps its designer value of
				// 1). The quadrants stay unchecked, so their spinner values count as 0 in the
				// duplicate check.
				chbDirAPlus.Checked = chbDirAMinus.Checked =
				chbDirRPlus.Checked = chbDirRMinus.Checked = true;
				nudDirAMinus.Value = 2;
				nudDirRPlus.Value = 3;
				nudDirRMinus.Value = 4;
				// With a preselected type, both class and type are selected. Otherwise class value
				// 1 is chosen and its types are loaded.
				if (maketId != 0)
					setMaketClassNType(maketId);
				else
				{
					cbbMaketClass.SelectedValue = 1;
					cbbMaketClass_SelectionChangeCommitted(null, null);
				}
				// The default mask comes from the selected type id. For the "--" placeholder (id
				// 0) this gives "0_<yyyy_MM_dd>.txt".
				txtFileMask.Text = FileNameGenerate((int)(cbbMaketTypes.SelectedValue));

				// Next sort number among siblings: siblings numbered 1, 2 and 5 give 6, and no
				// siblings give 1.
				txtSortNum.Text = dm.GetNumber("SELECT coalesce(max(sortnum), 0) + 1 FROM t_mailertree WHERE parentref = {0}", parentRef).ToString();

                try
                {
                    cbbSourceType.SelectedValue = 0;
                }
                catch { }
                // Index 0 is the "--" code page keyed 0.
                cbbTextEncoding.SelectedIndex = 0;
                CheckUseRawIDasGroupIDVisibility();
			}

            // The null-value field is shown only when the database version is at least "3.0.4".
            txtNullValue.Visible = MainVar.CompareVersion(MainVar.DB_VERS, "3.0.4") >= 0;
            lblNullValue.Visible = MainVar.CompareVersion(MainVar.DB_VERS, "3.0.4") >= 0;

            // Probes for the ms_tasksparam table. If the query throws, the leader checkbox is
            // cleared and disabled, and Save then skips all ms_tasksparam handling because it
            // tests Enabled.
            try
            {
                dm.ExecCommandNE("select * from ms_tasksparam"); // для версии Базы данных до 1.2 вкладки нет
            }
            catch (Exception)
            {
                kcbComplicatedMaketLeader.Checked = false;
                kcbComplicatedMaketLeader.Enabled = false;
            }
            // Sets the initial OK state now that name, object id and combos are filled.
            SetBtnOkEnable();
		}


		/// <summary>
		/// Generates device readable file name of format: MaketNumb_DATE
		/// </summary>
		/// <returns>Generated filename</returns>
		private string FileNameGenerate(int inMaketType)
		{
            // Prefixes the type id to a date placeholder that is kept literally. For example, type
            // 5 gives "5_<yyyy_MM_dd>.txt".
            return inMaketType + @"_<yyyy_MM_dd>.txt";
		}


		/// <summary>
		/// Wired to Click on all eight direction and quadrant checkboxes. A spinner is enabled only
		/// when its box is checked; its value is kept, but GetFromForm stores 0 for unchecked
		/// boxes.
		/// </summary>
		private void SetDirQuadrEnebility(object sender, EventArgs e)
		{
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
			// Focus goes to the name field once the dialog is visible.
			txtTaskName.Focus();
		}


		#region Вспомогательные функции

		/// <summary>
		/// Конвертирует запись направления обмена в соответствующую строку для
		/// отображения на форме настроек задачи
		/// </summary>
		/// <param name="inDirect">Направление обмена из записи</param>
		/// <returns></returns>
		private string DirectionToString(Common.TransferDirections inDirect)
		{
			// Directions other than SENDING and RECEIVING show the "undefined" text.
			switch(inDirect)
			{
				case Common.TransferDirections.SENDING:
					return CommonResource.cDispatch; 
				case Common.TransferDirections.RECEIVING:
					return CommonResource.cReception;
				default:
					return CommonResource.txtIndefin;
			}
		}

		/// <summary>
		/// Сохраняет список адресов введенных в списке в строку для хранения в БД
		/// в формате: {адрес1;адрес2;адрес3;...;адресN}
		/// </summary>
		/// <returns>Список адресов в строке формата</returns>
		private string EmailListToString() { return String.Join(";", lstEmailReceivers.Items.Cast<string>()); }

		/// <summary>
		/// Разделяет список адресов электронной почты и чистит пустые адреса
		/// Заполняет список адресов на форме
		/// </summary>
		/// <param name="emailList">Строка с адресами эл. почты</param>
		private void StrToEmailList(string emailList)
		{
			// Replaces the whole list rather than appending.
			lstEmailReceivers.Items.Clear();
			lstEmailReceivers.Items.AddRange(emailList.SplitRemoveEmpty(";"));
		}

		#endregion


		#region Функциооальная часть

		private void RefreshDictionaries()
		{
            // класс макета           
            cbbMaketClass.Items.Clear();
            // The maket classes are kept as system parameters named MAKET_CLASS, ordered by value.
            string qry = @"select val, paramdescr from t_sysparam where paramname = 'MAKET_CLASS' order by val";
            // Each combo is bound only if its query succeeds; otherwise it stays empty.
            if (dm.ExecQry(ds, "tblClass", qry))
            {
                cbbMaketClass.DisplayMember = "paramdescr";
                cbbMaketClass.ValueMember = "val";
                cbbMaketClass.DataSource = ds.Tables["tblClass"];
            }

			// Типы макетов
			cbbMaketTypes.Items.Clear();
			qry = "SELECT idmaket, maketname FROM ms_maket ORDER BY idmaket";

			if (dm.ExecQry(ds, "tblMakets", qry))
			{
				// A "--" row with id 0 is put first. SelectedIndex > 0 therefore means a real
				// type, which SetBtnOkEnable relies on.
				DataRow row = ds.Tables["tblMakets"].NewRow();
				row["maketname"] = "--";
				row["idmaket"] = 0;
				ds.Tables["tblMakets"].Rows.InsertAt(row, 0);

				cbbMaketTypes.DisplayMember = "maketname";
				cbbMaketTypes.ValueMember = "idmaket";
				cbbMaketTypes.DataSource = ds.Tables["tblMakets"];
                MainVar.AdjustDropDownWidth(cbbMaketTypes.ComboBox, "maketname");
			}

			// Транспорты
			cbbTransportType.Items.Clear();
			// If the user's TransportList is non-empty and does not contain "0", only those
			// transports are listed. For example, "3,7" gives "where idtransport in (3,7) "; an
			// empty list or one containing "0" lists all.
			string whereClause = !String.IsNullOrEmpty(MainVar.UserInfo.TransportList) &&
				!MainVar.FindInList(MainVar.UserInfo.TransportList, "0") ?
				String.Format("where idtransport in ({0}) ", MainVar.UserInfo.TransportList) : String.Empty;
			// The where clause carries its own trailing space, because the format puts ORDER BY
			// directly after {0}.
			qry = String.Format("SELECT idtransport, transportname FROM ms_transport {0}ORDER BY idtransport", whereClause);

			if (dm.ExecQry(ds, "tblTransport", qry))
			{
				// Same "--" placeholder with id 0 at index 0 as for the maket types.
				DataRow row = ds.Tables["tblTransport"].NewRow();
				row["idtransport"] = 0;
				row["transportname"] = "--";
				ds.Tables["tblTransport"].Rows.InsertAt(row, 0);

				cbbTransportType.DisplayMember = "transportname";
				cbbTransportType.ValueMember = "idtransport";
				cbbTransportType.DataSource = ds.Tables["tblTransport"];
                MainVar.AdjustDropDownWidth(cbbTransportType.ComboBox, "transportname");
			}

            // источник данных для макета

            MainVar.LoadSourceTypes(false, cbbSourceType, MainVar.SourceGroup.MaketSources, true, grbSourceType);

            // Кодировка текста в файле для разбора макетом
            cbbTextEncoding.DataSource = new BindingSource(CodePages, null);
            // The code-page list bound just above yields KeyValuePair items. With the designer's
            // Key/Value members, SelectedValue is the integer code page and the text is the
            // description.
            MainVar.AdjustDropDownWidth(cbbTextEncoding.ComboBox, "Value");
		}

		/// <summary>
		/// Считывает информацию из контролов с формы и передает на сохранение в записи
		/// </summary>
		/// <returns>Запись сформированная из полей на форме</returns>
		private MailTaskRecord GetFromForm()
		{
            // Every field is copied from the controls; nothing is read back from the database
            // here.
            MailTaskRecord record = default(MailTaskRecord);
			record.TaskName = txtTaskName.Text;
			// An unselected combo maps to id 0.
			record.IDMaket = cbbMaketTypes.SelectedValue == null
                    ? 0
                    : Convert.ToInt32((cbbMaketTypes.SelectedValue));
            record.IDTransport = cbbTransportType.SelectedValue == null
                    ? 0
                    : Convert.ToInt32(cbbTransportType.SelectedValue);
			record.IsActive = chbIsActive.Checked;
			record.FileMask = txtFileMask.Text;
			record.objectid = txtObjectID.Text;
			record.useKoef = chbKoef.Checked;
			record.revertDr = chbRevertDr.Checked;
			// Index 0 saves useLoss false, index 1 saves useLoss true, and index 2 sets LossOnly
			// and leaves useLoss at its default.
			if(cbbLossesUseType.SelectedIndex < 2)
			{
				record.LossOnly = false;
				record.useLoss = cbbLossesUseType.SelectedIndex == 1;
			}
			else
				record.LossOnly = true;
			record.sendFullDataOnly = chbFullDataSending.Checked;
			record.without4950HH = chbWithout49_50HalfHour.Checked;
			record.final_colon = chbFinalColon.Checked;
			record.final_cr = chbFinalCR.Checked;
			record.energyUnit = rbtKWt.Checked ? EnergyUnits.kWt : EnergyUnits.MWt;

			record.date_mask = txtDateMask.Text;
			// Only the first character is kept; an empty box stores '\0'.
			record.decimal_separator = txtDecimalSeparator.Text.Length > 0 ? txtDecimalSeparator.Text[0] : '\0';
			record.zero_value = txtZeroValue.Text;
			record.null_value = txtNullValue.Text;

            record.RawIDasGroupID = !kcbNonUseRawIDasGroupID.Checked;
			record.autoCompensation = chbAutoCompensation.Checked;

            // Tag holds the visibility flag stored by CheckUseRawIDasGroupIDVisibility, so
            // forecast is saved only where it applies.
            record.isForecast = (bool)chbForecast.Tag && chbForecast.Checked;

			// The list position is cast directly to the enum.
			record.roundtype = (ERoundType) cbbRoundType.SelectedIndex;
            record.roundplace = Convert.ToInt32(nudRoundPlace.Value);

			record.number_mask = txtNumberMask.Text;
            // An unchecked direction or quadrant is stored as 0, the same "off" value Load
            // decodes.
            record.DrMask.DrAPlus = chbDirAPlus.Checked ? Convert.ToInt32(nudDirAPlus.Value) : 0;
            record.DrMask.DrAMinus = chbDirAMinus.Checked ? Convert.ToInt32(nudDirAMinus.Value) : 0;
            record.DrMask.DrRPlus = chbDirRPlus.Checked ? Convert.ToInt32(nudDirRPlus.Value) : 0;
            record.DrMask.DrRMinus = chbDirRMinus.Checked ? Convert.ToInt32(nudDirRMinus.Value) : 0;
            record.Quadrant.ROne = chbROne.Checked ? Convert.ToInt32(nudROne.Value) : 0;
            record.Quadrant.RTwo = chbRTwo.Checked ? Convert.ToInt32(nudRTwo.Value) : 0;
            record.Quadrant.RThree = chbRThree.Checked ? Convert.ToInt32(nudRThree.Value) : 0;
            record.Quadrant.RFour = chbRFour.Checked ? Convert.ToInt32(nudRFour.Value) : 0;

			// The report time is taken from the owning form, which must be a Makets instance.
			record.ReportTime = ((Makets)Owner).immediatelyReportTime;

			record.email_subject = txtEmailSubject.Text;
			record.email_inbodytext = textEmailInbody.Text;
			record.email_addres_list = EmailListToString();

            // An empty source list saves source type 0.
            record.SourceType = cbbSourceType.Items.Count > 0 
                                  ? Convert.ToInt32(cbbSourceType.SelectedValue)
                                  : 0;

            record.useESign = cbUseESign.Checked;
            record.eSignId = 0;
            // Tag comes from Load or from the sign picker and is parsed through its string form.
            if (edESign.Tag != null)
            {
                record.eSignId = int.Parse(edESign.Tag.ToString());
            }

            // SelectedValue is the CodePages key, for example 1251.
            record.TextEncoding = Convert.ToInt32(cbbTextEncoding.SelectedValue, null);

			return record;
		}

        /// <summary>
        /// Recomputes which receive-only and maket-specific options are shown, from the selected
        /// transport's direction and the maket type id.
        /// </summary>
        private void CheckUseRawIDasGroupIDVisibility()
        {
            // если в диалоге еще не загружены значения (курсы главы)
            if (cbbTransportType.SelectedValue == null || cbbMaketTypes.SelectedValue == null) 
            {
                // Until both combos have values, only the raw-ID option is hidden and nothing else
                // changes.
                kcbNonUseRawIDasGroupID.Visible = false; 
                return;
            }

            STransportInfo transport = Program.dbManager.getTransportRecord(Convert.ToInt32(cbbTransportType.SelectedValue));
            int makertTypeId = Convert.ToInt32(cbbMaketTypes.SelectedValue);

            // Shown only for maket ids 30817 or 9 on a receiving transport.
            kcbNonUseRawIDasGroupID.Visible = (makertTypeId == 30817 || makertTypeId == 9) &&
                                               transport.direction == Common.TransferDirections.RECEIVING;
            grbSourceType.Enabled = transport.direction == Common.TransferDirections.RECEIVING;
            // The code-page choice appears only for maket id 1 on a receiving transport.
            lblTextEncoding.Visible = cbbTextEncoding.Visible = (makertTypeId == 1) && (transport.direction == Common.TransferDirections.RECEIVING);
            // The same boolean sets forecast visibility and is stored in Tag, which Load and
            // GetFromForm read instead of Visible.
            chbForecast.Tag = (chbForecast.Visible = Program.dbManager.IsTemplatedMaket(makertTypeId) ||
                              transport.direction == Common.TransferDirections.RECEIVING);
        }

		private void SetBtnOkEnable()
		{
			// OK needs a non-blank name and object id (after Trim) and a real entry past the "--"
			// placeholder in both the maket and transport combos.
			btnOK.Enabled = !string.IsNullOrEmpty(txtTaskName.Text.Trim()) &&
							!string.IsNullOrEmpty(txtObjectID.Text.Trim()) &&
							cbbMaketTypes.SelectedIndex > 0 && cbbTransportType.SelectedIndex > 0;
		}

		/// <summary>
		/// Сохраняет изменения на форме в текущую или добавляемую запись
		/// </summary>
        private bool Save()
        {
            #region Запись в БД

            // Transport lookups below use the id from the form record, not the combo directly.
            MailTaskRecord record = GetFromForm();
            // The 49/50 half-hour option is forced off for receiving transports regardless of the
            // checkbox.
            if (Program.dbManager.getTransportRecord(record.IDTransport).direction == Common.TransferDirections.RECEIVING)
                record.without4950HH = false;          // при 49/50 для приема - ставим false в любом случае

            #region Проверка корректности сохранения и вывод предупреждений
            // Validation runs in order and stops at the first failure. Each failure is logged,
            // shown to the user, and leaves the database untouched.
            if (!DirectionsQvadrantsCheck())     // проверяем правильность введенных данных
            {
                WWErrors.ToConsole(1, record.IDTransport,
                                   CommonResource.mAttention + ' ' + CommonResource.cWarnDoubleDir);
                Err.ShowError(CommonResource.mAttention, CommonResource.cWarnDoubleDir);
                return false;
            }
            // The UPPD maket type can be saved only with a transport of type ByUPPD.
            if (record.IDMaket == Convert.ToInt32(Common.MaketTypes.Maket_UPPD) &&
                Program.dbManager.getTransportRecord(record.IDTransport).transportType != Common.TransportType.ByUPPD)
            {
                WWErrors.ToConsole(1, record.IDTransport,
                                   CommonResource.cWatnUPPDOff);
                Err.ShowError(CommonResource.cWarning + "!", CommonResource.cWatnUPPDOff2);
                return false;
            }
            // Accepts a part built from + 0 # $ ; followed by '.' and a tail, or a mask with no
            // such split. Inside brackets "+-0" is the character range '+' to '0'. So "#0.00" and
            // "#,##0" both match, and an empty mask matches too.
            if (!Regex.IsMatch(txtNumberMask.Text, @"(^[+0#$;]*\.[+-0#]*$)|(^[+-0#$;]*$)"))
            {
                WWErrors.ToConsole(1, record.IDTransport,
                                   CommonResource.cWarnNumberMask);
                Err.ShowError(CommonResource.cWarning + "!", CommonResource.cWarnNumberMask2);
                return false;
            }
            // A '*' in the file mask is rejected for sending transports unless the maket id is 11.
            if (record.FileMask.Contains("*") &&
                Program.dbManager.getTransportRecord(record.IDTransport).direction == Common.TransferDirections.SENDING &&
                record.IDMaket != 11)
            {
                WWErrors.ToConsole(1, record.IDTransport,
                                   CommonResource.cWarnMetaSimb);
                Err.ShowError(CommonResource.cWarning + "!", CommonResource.cWarnMetaSimb2);
                return false;
            }

            int iSortNum;
            // The sort number must parse as an int; it is written to t_mailertree below.
            if (!int.TryParse(txtSortNum.Text, out iSortNum))
            {
                WWErrors.ToConsole(1, record.IDTransport, CommonResource.mEnterNpp);
                Err.ShowError(CommonResource.cError, CommonResource.mEnterNpp);
                return false;
            }
            #endregion

            string query;
            if (mode == addMode.addNew)     // добавление нового значения в БД
            {
                // An empty mask for a new task is replaced by maketDefaultMask only if the user
                // answers Yes; No cancels the save.
                if (String.IsNullOrEmpty(txtFileMask.Text.Trim()))
                {
                    if (MessageBox.Show(
                      this,
                      String.Format(CommonResource.cWarnMaketDefaultMask, maketDefaultMask),
                      CommonResource.cWarning,
                      MessageBoxButtons.YesNo,
                      MessageBoxIcon.Question,
                      MessageBoxDefaultButton.Button1) != DialogResult.Yes) return false;
                    
                    record.FileMask = maketDefaultMask;
                }

                // Creates the task row first. Only a positive id gets a URMaket list element and a
                // tree node.
                taskId = Program.dbManager.addNewTask();
                if (taskId > 0)
                {
                    Program.dbManager.AddURMaketListElement(taskId);

                    // The node id comes from GetMaxInt. Single quotes in the name are doubled for
                    // the SQL literal, so "it's" is stored from "it''s".
                    query = String.Format("INSERT INTO t_mailertree VALUES ({0}, '{1}', {2}, {3}, {4})",
                                          dm.GetMaxInt("idnode", "t_mailertree"), (record.TaskName ?? string.Empty).Replace("'", "''"),
                                          taskId, parentRef, iSortNum );
                    dm.ExecCommand(query);
                }
            }
            else
            {
                // In edit mode, a mask equal to the default also needs confirmation.
                if (maketDefaultMask == record.FileMask &&
                    MessageBox.Show(
                      this,
                      String.Format(CommonResource.cWarnMaketDefaultMask, maketDefaultMask),
                      CommonResource.cWarning,
                      MessageBoxButtons.YesNo,
                      MessageBoxIcon.Question,
                      MessageBoxDefaultButton.Button1) != DialogResult.Yes) return false;
            }

            // Writes the full record under taskId; a false result stops the save.
            if (!Program.dbManager.setTasksByID(record, taskId)) // обновление тек. записи в БД
            {
                WWErrors.ToConsole(1, record.IDTransport,
                                   CommonResource.cWarning + "!" + CommonResource.cDataNotSave);
                Err.ShowError(CommonResource.cWarning + "!", CommonResource.cDataNotSave);
                return false;
            }

            // Runs in both modes. For a new task it rewrites the name and sort number just
            // inserted.
            query = String.Format("UPDATE t_mailertree SET namenode = '{0}', sortnum = {1} WHERE objref = {2}",
                                  (record.TaskName ?? string.Empty).Replace("'", "''"), iSortNum, taskId);
            dm.ExecCommand(query);
            // обрабатываем составной макет

            if (kcbComplicatedMaketLeader.Enabled)
            {
                if (kcbComplicatedMaketLeader.Checked)
                {
                    // Builds "id:number" pairs joined by '|'. For example, rows (12, 1) and (15,
                    // 2) give "12:1|15:2", and an empty grid gives an empty value.
                    string complexSettingValue = "";
                    foreach (DataGridViewRow row in kdgwSlaveList.Rows)
                        complexSettingValue += (complexSettingValue == string.Empty ? "" : "|") + row.Cells["cId"].Value?.ToString() +
                                               ":" + row.Cells["cNumInList"].Value?.ToString();

                    // Updates the existing COMPLICATED_MAKET row if one exists, otherwise inserts
                    // it.
                    query = String.Format("SELECT COUNT(*) FROM ms_tasksparam WHERE idtask = {0} and paramname = 'COMPLICATED_MAKET'", taskId);
                    if (dm.GetNumber(query) > 0)
                        query = String.Format("UPDATE ms_tasksparam SET val = '{1}' WHERE idtask = {0} and paramname = 'COMPLICATED_MAKET'",
                                              taskId, complexSettingValue.Replace("'", "''"));
                    else
                        query = String.Format("INSERT INTO ms_tasksparam (idtask, paramname, val) VALUES ({0}, 'COMPLICATED_MAKET', '{1}')",
                                              taskId, complexSettingValue.Replace("'", "''"));
                    dm.ExecCommand(query);
                }
                else
                {
                    // When the task is not a leader, any stored slave list is deleted.
                    query = String.Format("SELECT COUNT(*) FROM ms_tasksparam WHERE idtask = {0} and paramname = 'COMPLICATED_MAKET'",
                                          taskId);
                    if (dm.GetNumber(query) > 0)
                        dm.ExecCommand(String.Format("DELETE FROM ms_tasksparam WHERE idtask = {0} and paramname = 'COMPLICATED_MAKET'",
                                                     taskId));
                }
            }

            #endregion

            return  true;
        }

		#endregion

	    #region Кнопки на форме

		private void btnOK_Click(object sender, EventArgs e)
		{
            // The dialog closes with OK only after a successful save; on failure it stays open
            // with the user's input.
            if (!Save()) return;
			DialogResult = DialogResult.OK;
			Close();
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			Close();
		}

		private void btMakeMask_Click(object sender, EventArgs e)
		{
			// The editor gets the task name, the displayed maket type text and the current mask.
			// An accepted mask locks the mask against automatic regeneration.
			MaskEditF maskEditF = new MaskEditF(txtTaskName.Text, cbbMaketTypes.Text, txtFileMask.Text, true);
			try
			{
				if (maskEditF.ShowDialog(this) == DialogResult.OK)
				{
					txtFileMask.Text = maskEditF.Mask;
                    hasBeenChangedManually = true;
				}
			}
			finally
			{
				// The editor is disposed even if ShowDialog throws.
				maskEditF.Dispose();
			}
		}

		#endregion

		#region Обработчики событий

		/* === menu === */
		private void cbbTransportType_SelectionChangeCommitted(object sender, EventArgs e)
		{
            // Ignores commits made before the combo has a value.
            if (cbbTransportType.SelectedValue == null) return;
			STransportInfo transp = Program.dbManager.getTransportRecord(Convert.ToInt32(cbbTransportType.SelectedValue));
			// Id 0 is the "--" placeholder, so it shows the undefined direction.
			if (transp.idtransport > 0)
			{
				lblDirection.Text = DirectionToString(transp.direction);
				if (transp.direction == Common.TransferDirections.SENDING)
				{
					chbWithout49_50HalfHour.Enabled = true;
				}
				else
				{
					// Unchecking as well as disabling keeps a receiving task from saving the
					// half-hour option.
					chbWithout49_50HalfHour.Enabled = false;
					chbWithout49_50HalfHour.Checked = false;
				}
			}
			else
				lblDirection.Text = CommonResource.txtIndefin;

            CheckUseRawIDasGroupIDVisibility();
			SetBtnOkEnable();
		}

		private void btnAddEmail_Click(object sender, EventArgs e)
		{
			// Splits on ';' and trims each piece, so two addresses separated by "; " become two
			// entries.
			string[] emails = txtEmailReceiver.Text.SplitRemoveEmpty(";").Select(m => m.Trim()).ToArray();

			// If any piece fails the data-annotation e-mail check, nothing is added. Empty input
			// passes and just clears the box.
			if (!emails.All(m => new EmailAddressAttribute().IsValid(m)))
			{
				Err.ShowError(CommonResource.cError, CommonResource.errEmail);
				return;
			}

			// Duplicates of addresses already listed are not filtered out.
			lstEmailReceivers.Items.AddRange(emails);
			txtEmailReceiver.Clear();
			txtEmailReceiver.Focus();
		}

		private void btnRemoveEmail_Click(object sender, EventArgs e)
		{
			// Removes only the selected entry; it does nothing when none is selected.
			if (lstEmailReceivers.SelectedIndex >= 0)
				lstEmailReceivers.Items.RemoveAt(lstEmailReceivers.SelectedIndex);
		}

		private void btnCopyAddresses_Click(object sender, EventArgs e)
		{
			// The list is kept in Config and saved, so it can be pasted into another task's form
			// later.
			Config.Instance.MaketsAddressesBuffer = String.Join(";", lstEmailReceivers.Items.Cast<string>());
			Config.Instance.Save();
		}

		private void btnPasteAddresses_Click(object sender, EventArgs e)
		{
			if (!String.IsNullOrEmpty(Config.Instance.MaketsAddressesBuffer))
			{
				// using spliter that allows duplicates
				lstEmailReceivers.Items.AddRange(Config.Instance.MaketsAddressesBuffer.SplitRemoveEmpty(";"));
			}
		}

		private void txtFileMaskTaskName_TextChanged(object sender, EventArgs e)
		{
			SetBtnOkEnable();
		}

		private void cbbMaketTypes_SelectedIndexChanged(object sender, EventArgs e)
		{
			if(cbbLossesUseType.Items.Count > 2)
			{
				if(cbbLossesUseType.SelectedIndex == 2) cbbLossesUseType.SelectedIndex = 0;
				cbbLossesUseType.Items.RemoveAt(2);
			}

			if(Convert.ToInt32((cbbMaketTypes.SelectedValue)) == 30817)
				cbbLossesUseType.Items.Add(CommonResource.itOnlyLoss);

			SetBtnOkEnable();
		}

		private void btnTestEmail_Click(object sender, EventArgs e)
		{
			// Index 0 is the placeholder, so a real transport is required. The user is taken back
			// to the first tab to choose one.
			if(cbbTransportType.SelectedIndex < 1)
			{
				MessageBox.Show(CommonResource.txtSelTransport);
				TC.SelectedIndex = 0;
				cbbTransportType.Focus();
				return;
			}

			STransportInfo transp = Program.dbManager.getTransportRecord(Convert.ToInt32(cbbTransportType.SelectedValue));

			// The test uses the current, unsaved form settings.
			MailTaskRecord mailTask = GetFromForm();

			bool bTestResult = true;

			MailServ.Sender mss = new MailServ.Sender(transp.idtransport);

			// A small test file in the startup folder is created if missing and deleted at the
			// end.
			string TestPath = Path.Combine(Application.StartupPath, "Test.txt");
			if(!File.Exists(TestPath))
			{
				StreamWriter sw = new StreamWriter(TestPath);
				sw.WriteLine("This is test file for e-mail checking.");
				sw.Close();
			}

			// The connection module must start; otherwise the test stops before sending.
			if(!ARM.Dispatcher.CExternExecModules.ProcessStartConnModule(transp.idtransport))
			{
				Err.ShowError(CommonResource.mAttention, CommonResource.errWorkConnectModule);
				return;
			}

			// если тело письма, то читаем текст файла, передаем в метод Sending
			if(transp.email_inbody)
			{
				if(File.Exists(TestPath))
				{
					StreamReader sr = new StreamReader(new FileStream(TestPath, FileMode.Open));
					string sInBodyText = sr.ReadToEnd();
					sr.Close();

					// Results are combined with &=, so one failed step marks the whole test as
					// failed.
					bTestResult &= mss.Sending(transp, mailTask, sInBodyText, TestPath);
				}
				else
					Err.ShowError(CommonResource.mAttention, CommonResource.txtNoSendingData);
			}
			// если приложение, ничего не передаем 
			else
				bTestResult &= mss.Sending(transp, mailTask, string.Empty, TestPath);

			// A failure to finish the connection module also counts as a failed test.
			bTestResult &= CExternExecModules.ProcessFinishConnModule(transp.idtransport);

			if(bTestResult)
				MessageBox.Show(CommonResource.logCheckEmailOK, CommonResource.mAttention);
			else
				MessageBox.Show(CommonResource.logCheckEmailBad, CommonResource.mAttention);

			if(File.Exists(TestPath))
				File.Delete(TestPath);
		}

		private void txtEmailReceiver_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Pressing space in the receiver box acts like the Add button.
			if (e.KeyChar == ' ')
				btnAddEmail_Click(btnAddEmail, new EventArgs());
		}


		/// <summary>
		/// Проверка правильности распределения квадрантов/направлений по R и A
		/// </summary>
		/// <returns></returns>
		private bool DirectionsQvadrantsCheck()
		{
			int[] ints = new int[8];
            ints[0] = (chbDirAPlus.Checked) ? Convert.ToInt32(nudDirAPlus.Value) : 0;
            ints[1] = (chbDirAMinus.Checked) ? Convert.ToInt32(nudDirAMinus.Value) : 0;
            ints[2] = (chbDirRPlus.Checked) ? Convert.ToInt32(nudDirRPlus.Value) : 0;
            ints[3] = (chbDirRMinus.Checked) ? Convert.ToInt32(nudDirRMinus.Value) : 0;

            ints[4] = (chbROne.Checked) ? Convert.ToInt32(nudROne.Value) : 0;
            ints[5] = (chbRTwo.Checked) ? Convert.ToInt32(nudRTwo.Value) : 0;
            ints[6] = (chbRThree.Checked) ? Convert.ToInt32(nudRThree.Value) : 0;
            ints[7] = (chbRFour.Checked) ? Convert.ToInt32(nudRFour.Value) : 0;

			int[] Chk = new int[8];
			ints.CopyTo(Chk, 0); int j, cnt;
			// Each non-zero number may appear only once across all eight slots; zeros are skipped.
			// For example, A+ = 1 with quadrant I = 1 fails, while two unchecked boxes both at 0
			// pass.
			for(int i = 0; i < 8; i++)
			{
				if(Chk[i] != 0)
					for(j = 0, cnt = 0; j < 8; j++)
						if(ints[j] == Chk[i])
							if(++cnt > 1) return false;
			}
			return true;
		}
		#endregion

		private void cbbMaketTypes_SelectionChangeCommitted(object sender, EventArgs e)
		{
            // Runs only on a user choice of maket type; Load calls the visibility check itself.
            CheckUseRawIDasGroupIDVisibility();
		}

		#region Функциооальная часть 

		private void cbbMaketClass_SelectionChangeCommitted(object sender, EventArgs e)
		{
            // Ignores commits made before the class combo has a value.
            if (cbbMaketClass.SelectedValue == null) return;

			// словарь типов макета
			cbbMaketTypes.DataSource = null;
			cbbMaketTypes.Items.Clear();
			// Only types of the selected class are listed, ordered by id.
			string qry = "SELECT * FROM ms_maket WHERE cast(idclass as integer)=" + cbbMaketClass.SelectedValue + " ORDER BY idmaket";

			if (dm.ExecQry(ds, "tblMakets", qry))
			{
				// Adds the same "--" placeholder so index 0 stays "no type".
				DataRow row = ds.Tables["tblMakets"].NewRow();
				row["maketname"] = "--";
				row["idmaket"] = 0;
				ds.Tables["tblMakets"].Rows.InsertAt(row, 0);

				cbbMaketTypes.DisplayMember = "maketname";
				cbbMaketTypes.ValueMember = "idmaket";
				cbbMaketTypes.DataSource = ds.Tables["tblMakets"];
                MainVar.AdjustDropDownWidth(cbbMaketTypes.ComboBox, "maketname");
			}
		}

		#endregion

		private void txtObjectID_KeyUp(object sender, KeyEventArgs e)
		{
			// Re-checks OK after each key released in the object id box.
			SetBtnOkEnable();
		}

		private void btnSubjectMask_Click(object sender, EventArgs e)
		{
			// Reuses the mask editor for the subject with empty name and type and the false flag.
			// Only an OK result changes the subject.
			MaskEditF maskEditF = new MaskEditF(string.Empty, string.Empty, txtEmailSubject.Text, false);
			try
			{
				if(maskEditF.ShowDialog(this) == DialogResult.OK)
				{
					txtEmailSubject.Text = maskEditF.Mask;					
				}
			}
			finally
			{
				maskEditF.Dispose();
			}
		}

		private void btnTextInbody_Click(object sender, EventArgs e)
		{
			// The template editor starts with the current body text. Its result is taken only on
			// OK, and the using block disposes it.
			using (EditMaketTemplate editTemplate = new EditMaketTemplate(this.textEmailInbody.Text, true)
                    { Icon = this.Icon, Text = CommonResource.btEdit})
			{
			    
				if (editTemplate.ShowDialog(this) == DialogResult.OK)
					this.textEmailInbody.Text = editTemplate.Template;
			}
		}

		private void kbCMDel_Click(object sender, EventArgs e)
		{
            // Marked rows are collected first and removed afterwards, because removing rows while
            // enumerating Rows would change the collection mid-loop.
            List<DataGridViewRow> rowRemove = new List<DataGridViewRow>();
            foreach (DataGridViewRow row in kdgwSlaveList.Rows)
            {
                if (row.Cells["cMark"].Value != null && Convert.ToBoolean(row.Cells["cMark"].Value))
                    rowRemove.Add(row);
            }

            foreach (DataGridViewRow row in rowRemove)
                kdgwSlaveList.Rows.Remove(row);
        }

		private void kbCMAdd_Click(object sender, EventArgs e)
		{
            List<int> addList = new List<int>();

            // New rows are numbered after the highest current order number. A maximum of 3 with
            // two tasks added gives 4 and 5.
            int maxNumberInList = 0;
            foreach (DataGridViewRow row in kdgwSlaveList.Rows)
            {
                if (maxNumberInList < Convert.ToInt32(row.Cells["cNumInList"].Value)) 
                    maxNumberInList = Convert.ToInt32(row.Cells["cNumInList"].Value);
            }

		    // The comma-separated ids already in the grid are passed to the picker along with the
		    // ignore list.
		    string checkList = kdgwSlaveList.Rows.Cast<DataGridViewRow>().Aggregate("", (current, rc) => current + (current.Length == 0 ? "" : ",") + rc.Cells["cId"].Value.ToString());

            if (this.lComplicatedMaket == null)
                this.lComplicatedMaket = new ARM.MailService.ComplicatedMaket(this.taskId, string.Empty);
            ARM.Mailer.AddSlaveMaket asm = new ARM.Mailer.AddSlaveMaket(this.dm, checkList, this.lComplicatedMaket.IgnoreList);
            if (asm.ShowDialog(this) == DialogResult.OK)
            {
                // Empty entries are dropped, so an empty checkList adds nothing.
                string[] taskids = asm.checkList.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < taskids.Length; i++)
                {
                    string taskid = taskids[i];
                    // Ids already in the grid are skipped, so a task is never added twice.
                    if (!kdgwSlaveList.Rows.Cast<DataGridViewRow>().Any(record =>taskid == record.Cells["cId"].Value.ToString()))
                        addList.Add(Int32.Parse(taskid));
                }
            }          
            foreach (int elem in addList)
                kdgwSlaveList.Rows.Add(false, elem, ++maxNumberInList, Program.dbManager.getTasksByID(elem, DateTime.Now).TaskName);
		}

		private void kcbComplicatedMaketLeader_CheckedChanged(object sender, EventArgs e)
		{
			// The slave grid and its buttons are usable only while the task is a leader.
			gbComplicatedMakets.Enabled = kcbComplicatedMaketLeader.Checked;
		}

        private void txtNumberMask_MouseHover(object sender, EventArgs e)
        {
            // The help text appears under the box and stays for 30 000 ms.
            ttNumberMask.Show(CommonResource.msgNumberMask, txtNumberMask, 0, 
                              txtNumberMask.Height, 30000);
        }

        /// <summary>
        /// активировать поле Place при выборе типов округления, т.к. они сами не
        /// проверяют
        /// </summary>
		private void cbbRoundType_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Index 0, no rounding, disables the digit field.
			nudRoundPlace.Enabled = cbbRoundType.SelectedIndex > 0;
		}

		private void cbbMaketTypes_SelectedIndexChanged_1(object sender, EventArgs e)
		{
            // In add mode, with no mask accepted from the editor, every type change regenerates
            // the mask. Choosing type 7, for example, gives "7_<yyyy_MM_dd>.txt".
            if (mode == addMode.addNew && !hasBeenChangedManually && cbbMaketTypes.SelectedValue != null)
            {
                txtFileMask.Text = FileNameGenerate((int)(cbbMaketTypes.SelectedValue));
            }
		}

        private void cbUseESign_CheckedChanged(object sender, EventArgs e)
        {
            // Both the picker button and the name box follow the checkbox.
            btSelESign.Enabled = edESign.Enabled = cbUseESign.Checked;
        }

        private void btSelESign_Click(object sender, EventArgs e)
        {
            using(var voc = new VocESign(MainVar.localDM, false, true))
            {
                // Only an OK result with a selected id replaces the sign. The id goes to Tag and
                // is read by GetFromForm.
                if(voc.ShowDialog() == DialogResult.OK && voc.SelectedId.HasValue)
                {
                    edESign.Tag = voc.SelectedId;
                    edESign.Text = voc.SelectedName;
                }                
            }
        }
	}
}
