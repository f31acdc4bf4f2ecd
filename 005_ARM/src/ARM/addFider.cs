/*
 * Saves a Fider record from this form and handles the form's events. add() branches on mode:
 * addNew inserts rows into t_Fiders, t_ConfTree, t_FidersKoef and the parameter tables, while
 * changeCur updates the main rows and replaces each parameter by deleting and re-inserting it.
 * After that, add() saves addNodeParams inside a transaction and writes the NEK direction
 * parameters when eType is 1. The handlers share idFider, idNode, eType, inputRest and the
 * chKT/chBypass flags with add(), which uses those flags to decide how much history to recalculate
 * through CopyGrToGr30. They also enable btnOK when something changes and keep the paired
 * direction radio buttons consistent.
 */
using System;
using System.Windows.Forms;
using ComponentFactory.Krypton.Navigator;

namespace ARM
{
	public partial class addFider : ComponentFactory.Krypton.Toolkit.KryptonForm
	{
		/// <summary>
		/// Returns true only when all three stages succeed: the mode-specific writes, the node
		/// parameter transaction, and the NEK direction parameters. Any exception in a stage shows
		/// an error and returns false, and the later stages are skipped.
		/// </summary>
		private bool add()
		{
			try
			{
				switch (mode)
				{
					case addMode.addNew:
						// idFider comes from dm.GetMaxInt on t_Fiders.idFiders and keys every row
						// written below. If no type or calculation type is selected, the insert
						// stores 20 and 10 respectively.
						idFider = dm.GetMaxInt("idFiders", "t_Fiders");
						// t_Fiders
						if (
							!dm.ExecCommand(
								"insert into t_Fiders " +
								" (idFiders, NameFider, idObjects, data_set, idTypeFider, idtypecalc, EType, modify_date) " +
								"values ({0}, '{1}', {2}, {3}, {4}, {5}, {6}, {7})", idFider, edName.Text.Replace("'", "''"), parentRef, MainVar.DateToDateFormat(edDTStart.Value), cbType.SelectedValue == null ? 20 : cbType.SelectedValue, cbbTypeCalc.SelectedValue == null ? 10 : cbbTypeCalc.SelectedValue, eType, MainVar.DateToDateTimeFormat(DateTime.Now)))
						{
							// When the main insert fails, the method returns before any tree node,
							// coefficient or parameter row is written for this id.
							Err.ShowError(ARM.Properties.CommonResource.cError, ARM.Properties.CommonResource.mFidPastErr, "");
							return false;
						}
						// The tree node gets its own id. objRef points back to idFider, and
						// ParentRef reuses parentRef, the same value stored in t_Fiders.idObjects.
						// int.Parse on the sort number throws on non-numeric text, and the outer
						// catch handles it after the t_Fiders row is already written.
						idNode = dm.GetMaxInt("idNode", "t_ConfTree");
						dm.ExecCommand("INSERT INTO t_ConfTree (idNode, TypeDenom, NodeName, objRef, ParentRef, SortNum, EType) " +
							" VALUES({0},'FIDER','{1}',{2},{3},{4},{5})", idNode, edName.Text.Replace("'", "''"), idFider, parentRef, int.Parse(edSortNum.Text), eType);
						// Writes a single coefficient period with a null dtEnd, so it stays
						// open-ended. Each ratio passes through SqlNum, so "1 000,5" is written as
						// 1000.5.
						dm.ExecCommand(
							"insert into t_FidersKoef (idFiders, dtStart, dtEnd, ki_h, ki_l, ku_h, ku_l, koef) " +
							"values ({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7})",
							idFider, MainVar.DateToDateTimeFormat(DateTime.Parse("01.01.2000")), "null", SqlNum(edKtIH.Text), SqlNum(edKtIL.Text), SqlNum(edKtUH.Text), SqlNum(edKtUL.Text), SqlNum(edKT.Text.Replace(" ", "")));
						// AddParamInserting writes only the values the InputRest dialog marked as
						// changed, and only while the tsDopParam page is on the tab control.
						if (TC.Pages.Contains(tsDopParam))
						{
							AddParamInserting();
						}
						//t_FidersParam
						dm.ExecCommand(sqlInsertParam, idFider, cCALC_DAY, nudCalcDay.Value);
						dm.ExecCommand(sqlInsertParam, idFider, cZONE_SUT, cbbZoneSut.SelectedValue);
						dm.ExecCommand(sqlInsertParam, idFider, cIS_FIXED, (cbIsFixed.Checked ? 1 : 0));
						dm.ExecCommand(sqlInsertNodeParam, idNode, cCOMP_PERCENT, edCompensation.Value);
						InsertOrUpdateBypass();
						// A non-null Parent means the control tab is still attached, so its
						// settings exist and are saved.
						if (tsControl.Parent != null)
						{
							SaveControlParam();
						}
						dm.ExecCommand(sqlInsertParam, idFider, cCON_POWER, tbConPower.Value);
						dm.ExecCommand(sqlInsertParam, idFider, cMAX_POWER, tbMaxPower.Value);
						// The phase count is stored one-based: SelectedIndex 0 is saved as 1.
						dm.ExecCommand(sqlInsertParam, idFider, cPHASE_CNT, cbPhase.SelectedIndex + 1);
						// Any exception in the time zone block is swallowed, so the accuracy
						// classes and direction parameters after it are still written.
						try
						{
							if (cbTimeZone.SelectedItem is WorldClock.TimeZoneInformation)
							{
								dm.ExecCommand(sqlInsertParam, idFider, cZONE_NAME, (cbTimeZone.SelectedItem as WorldClock.TimeZoneInformation).Name);
								// The stored offset is the local zone's StandardBias minus the
								// selected zone's. For example, a local bias of -180 and a
								// selected bias of -120 store -60.
								double timeOffset =
								   WorldClock.TimeZoneInformation.CurrentTimeZone.StandardBias - (cbTimeZone.SelectedItem as WorldClock.TimeZoneInformation).StandardBias;
								dm.ExecCommand(sqlInsertParam, idFider, cZONE_OFFSET, timeOffset);
							}
							// The DST flag is written even when no time zone item is selected.
							dm.ExecCommand(sqlInsertParam, idFider, cZONE_DST, (cbDSLT.Checked ? "1" : "0"));
						}
						catch
						{
						}
						dm.ExecCommand(sqlInsertParam, idFider, cACCURACY_CLASS_TI, cbbAccuracyClassTI.Text);
						dm.ExecCommand(sqlInsertParam, idFider, cACCURACY_CLASS_TU, cbbAccuracyClassTU.Text);

						// When typeCalc is "20", DR_IN is 0; otherwise it is 1 if rbtApIn is
						// checked, else 2. DR_OUT depends on rbtApOut for "20" or "40" and is 0
						// for anything else. Example: "40" with rbtApOut unchecked gives DR_IN 1
						// or 2 and DR_OUT 2.
						string typeCalc = cbbTypeCalc.SelectedValue.ToString();
						int drParamValue = typeCalc == "20" ? 0 : (rbtApIn.Checked ? 1 : 2);
						dm.ExecCommand(sqlInsertParam, idFider, cCALC_DR_IN, drParamValue);
						drParamValue = typeCalc == "20" || typeCalc == "40" ? (rbtApOut.Checked ? 1 : 2) : 0;
						dm.ExecCommand(sqlInsertParam, idFider, cCALC_DR_OUT, drParamValue);

						//Журнал регистрации
						MainVar.ToDbLog(MainVar.DbLogMessageType.FiderAdd, idFider, string.Format(ARM.Properties.CommonResource.logAddFider, edName.Text.Trim()));
						break;
					// Edit path. idFider and idNode must already refer to existing rows. Each
					// parameter is deleted before it is inserted, so a name never ends up with two
					// rows.
					case addMode.changeCur:

						//t_Fiders
						if (!dm.ExecCommand("update t_Fiders set NameFider='{0}', data_set={1}, idTypeFider={2}, idtypecalc = {3}, modify_date={4} where idFiders={5}", edName.Text.Replace("'", "''"), MainVar.DateToDateFormat(edDTStart.Value), cbType.SelectedValue, cbbTypeCalc.SelectedValue, MainVar.DateToDateTimeFormat(DateTime.Now), idFider))
						{
							Err.ShowError(ARM.Properties.CommonResource.cError, ARM.Properties.CommonResource.mFidRefreshErr, "");
							return false;
						}
						// Only the sort order and name of the tree node change; its parent and
						// EType stay as they were.
						dm.ExecCommand("update t_ConfTree set SortNum={0}, NodeName='{1}' where idNode={2}", int.Parse(edSortNum.Text), edName.Text.Replace("'", "''"), idNode);
						//t_FidersParam
						if (TC.Pages.Contains(tsDopParam))
						{
							AddParamUpdating();
						}
						dm.ExecCommand(sqlDeleteParam, idFider, cCALC_DAY);
						dm.ExecCommand(sqlInsertParam, idFider, cCALC_DAY, nudCalcDay.Value);
						#region cbo_start
						dm.ExecCommand(sqlDeleteParam, idFider, cZONE_SUT);
						dm.ExecCommand(sqlInsertParam, idFider, cZONE_SUT, cbbZoneSut.SelectedValue);
						dm.ExecCommand(sqlDeleteParam, idFider, cIS_FIXED);
						dm.ExecCommand(sqlInsertParam, idFider, cIS_FIXED, (cbIsFixed.Checked ? 1 : 0));
						// When the Fider is fixed, zn1..zn4 and rcode are copied into the _tech
						// columns, but only on rows whose rcode_tech is still null, so earlier
						// copies are kept. When unchecked, the fixed-day parameter and every
						// COMP_DAY_DR_ parameter are removed.
						if (cbIsFixed.Checked)
						{
							//t_autoread
							dm.ExecCommand(@"update d_autoread set zn1_tech=zn1, zn2_tech=zn2, zn3_tech=zn3, zn4_tech=zn4, rcode_tech=rcode
                                                where idFiders={0} and rcode_tech is null", idFider);
						}
						else
						{
							dm.ExecCommand(sqlDeleteParam, idFider, cFIXED_DAY);
							dm.ExecCommand("DELETE FROM t_fidersparam WHERE idfiders = {0} AND paramname like 'COMP_DAY_DR_%'", idFider, cFIXED_DAY);
						}
						//controls
						dm.ExecCommand(sqlDeleteNodeParam, idNode, cCOMP_PERCENT);
						dm.ExecCommand(sqlInsertNodeParam, idNode, cCOMP_PERCENT, edCompensation.Value);
						InsertOrUpdateBypass();
						if (tsControl.Parent != null)
						{
							SaveControlParam();
						}
						#endregion
						MainVar.ToDbLog(MainVar.DbLogMessageType.FiderEdit, idFider, string.Format(ARM.Properties.CommonResource.logEditFider, edName.Text.Trim()));
						#region Коэффициенты и обводы
						// chKT and chBypass are set by the coefficient and bypass handlers. A
						// bypass-only change recalculates from 27 days before today through
						// tomorrow. Any coefficient change recalculates the whole fixed range
						// instead. Each flag also writes its own log entry.
						if (chKT || chBypass)
						{
							MessageBox.Show(this, ARM.Properties.CommonResource.mFiderParamsChanged,
								ARM.Properties.CommonResource.cWarning, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
							if (chBypass && !chKT)
							{
								dm.CopyGrToGr30(idFider, DateTime.Today.AddDays(-27), DateTime.Today.AddDays(1));
							}
							else
							{
								dm.CopyGrToGr30(idFider, new DateTime(2000, 1, 1), new DateTime(2099, 12, 31));
							}

							if (chKT)
							{
								MainVar.ToDbLog(MainVar.DbLogMessageType.KTChange, idFider, string.Format(ARM.Properties.CommonResource.logKTCh, dm.GetFiderName(idFider)));
							}
							if (chBypass)
							{
								MainVar.ToDbLog(MainVar.DbLogMessageType.BypassChange, idFider, string.Format(ARM.Properties.CommonResource.logOfCh, dm.GetFiderName(idFider)));
							}
							MessageBox.Show(this, ARM.Properties.CommonResource.mRecalcComplete, ARM.Properties.CommonResource.cMessage, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
						}
						#endregion
						//t_FidersParam
						dm.ExecCommand(sqlDeleteParam, idFider, cCON_POWER);
						dm.ExecCommand(sqlInsertParam, idFider, cCON_POWER, tbConPower.Value);
						dm.ExecCommand(sqlDeleteParam, idFider, cMAX_POWER);
						dm.ExecCommand(sqlInsertParam, idFider, cMAX_POWER, tbMaxPower.Value);
						dm.ExecCommand(sqlDeleteParam, idFider, cPHASE_CNT);
						dm.ExecCommand(sqlInsertParam, idFider, cPHASE_CNT, cbPhase.SelectedIndex + 1);
						try
						{
							if (cbTimeZone.SelectedItem is WorldClock.TimeZoneInformation)
							{
								dm.ExecCommand(sqlDeleteParam, idFider, cZONE_NAME);
								dm.ExecCommand(sqlInsertParam, idFider, cZONE_NAME, (cbTimeZone.SelectedItem as WorldClock.TimeZoneInformation).Name);
								dm.ExecCommand(sqlDeleteParam, idFider, cZONE_OFFSET);
								double timeOffset =
									WorldClock.TimeZoneInformation.CurrentTimeZone.StandardBias - (cbTimeZone.SelectedItem as WorldClock.TimeZoneInformation).StandardBias;
								dm.ExecCommand(sqlInsertParam, idFider, cZONE_OFFSET, timeOffset);
							}
							dm.ExecCommand(sqlDeleteParam, idFider, cZONE_DST);
							dm.ExecCommand(sqlInsertParam, idFider, cZONE_DST, (cbDSLT.Checked ? "1" : "0"));
						}
						catch
						{
						}
						dm.ExecCommand(sqlDeleteParam, idFider, cACCURACY_CLASS_TI);
						dm.ExecCommand(sqlInsertParam, idFider, cACCURACY_CLASS_TI, cbbAccuracyClassTI.Text);
						dm.ExecCommand(sqlDeleteParam, idFider, cACCURACY_CLASS_TU);
						dm.ExecCommand(sqlInsertParam, idFider, cACCURACY_CLASS_TU, cbbAccuracyClassTU.Text);

						typeCalc = cbbTypeCalc.SelectedValue.ToString();
						dm.ExecCommand(sqlDeleteParam, idFider, cCALC_DR_IN);
						drParamValue = typeCalc == "20" ? 0 : (rbtApIn.Checked ? 1 : 2);
						dm.ExecCommand(sqlInsertParam, idFider, cCALC_DR_IN, drParamValue);
						dm.ExecCommand(sqlDeleteParam, idFider, cCALC_DR_OUT);
						drParamValue = typeCalc == "20" || typeCalc == "40" ? (rbtApOut.Checked ? 1 : 2) : 0;
						dm.ExecCommand(sqlInsertParam, idFider, cCALC_DR_OUT, drParamValue);

						break;
				}
				// Runs for both modes once the switch has finished. The EIC code is stored only
				// when isEICCode is set.
				if (isEICCode)
				{
					dm.ExecCommand("update t_Fiders set EICCode='{0}' where idFiders={1}", edEICCode.Text.Replace("'", "''"), idFider);
				}
			}
			catch (Exception e)
			{
				Err.ShowError(ARM.Properties.CommonResource.cError, ARM.Properties.CommonResource.mSavingError, e.ToString());
				return false;
			}
			// NodeId is set here because in addNew mode idNode was only just assigned. The delete
			// and the save share one transaction, so a failed SaveParams also rolls back the
			// delete.
			try
			{
				addNodeParams.NodeId = idNode;
				dm.StartTransaction();
				addNodeParams.DeleteParams();
				if (!addNodeParams.SaveParams())
				{
					dm.RollbackTransaction();
					return false;
				}
				dm.CommitTransaction();
			}
			catch (Exception e)
			{
				dm.RollbackTransaction();
				Err.ShowError(ARM.Properties.CommonResource.cError, ARM.Properties.CommonResource.errSaveFiderParam, e.ToString());
				return false;
			}
			// Only when eType is 1 are the NEK direction parameters replaced: 1 when the In/Out
			// button is checked, otherwise 2.
			try
			{
				if (eType == 1)
				{
					dm.ExecCommand(sqlDeleteNodeParam, idNode, cNEK_DR_IN);
					dm.ExecCommand(sqlInsertNodeParam, idNode, cNEK_DR_IN, (rbtNEKApIn.Checked ? 1 : 2));
					dm.ExecCommand(sqlDeleteNodeParam, idNode, cNEK_DR_OUT);
					dm.ExecCommand(sqlInsertNodeParam, idNode, cNEK_DR_OUT, (rbtNEKApOut.Checked ? 1 : 2));
				}
			}
			catch (Exception e)
			{
				Err.ShowError(ARM.Properties.CommonResource.cError, ARM.Properties.CommonResource.mSavingError, e.ToString());
				return false;
			}
			return true;
		}

		/// <summary>
		/// Removes spaces and turns a comma into a dot, then parses and formats with the invariant
		/// culture so SQL always receives a dot decimal. Example: "1 234,5" becomes "1234.5". Empty
		/// or non-numeric text throws, which add() catches.
		/// </summary>
		private static string SqlNum(string text)
		{
			return double.Parse(text.Replace(" ", "").Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture).ToString(System.Globalization.CultureInfo.InvariantCulture);
		}

		private void TC_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The data source grid loads lazily, the first time its page is selected while
			// DataSource is still null.
			if (TC.SelectedPage == tabDataSource && grdDS.DataSource == null)
			{
				LoadDSInformation();
			}
		}

		/// <summary>
		/// Reads TAIL_IN_DATE and TAIL_IN_VAL1..VAL4 of this Fider into a new InputRest, which
		/// keeps the readOnly flag. Its Changed flags drive AddParamUpdating and AddParamInserting.
		/// </summary>
		private void AddParamFilling()
		{
			DateTime date = dm.GetDateTime("SELECT val FROM t_fidersparam WHERE idfiders = {0} AND paramname = '{1}'", idFider, "TAIL_IN_DATE");
			double dr1 = dm.GetDouble("SELECT val FROM t_fidersparam WHERE idfiders = {0} AND paramname = '{1}'", idFider, "TAIL_IN_VAL1");
			double dr2 = dm.GetDouble("SELECT val FROM t_fidersparam WHERE idfiders = {0} AND paramname = '{1}'", idFider, "TAIL_IN_VAL2");
			double dr3 = dm.GetDouble("SELECT val FROM t_fidersparam WHERE idfiders = {0} AND paramname = '{1}'", idFider, "TAIL_IN_VAL3");
			double dr4 = dm.GetDouble("SELECT val FROM t_fidersparam WHERE idfiders = {0} AND paramname = '{1}'", idFider, "TAIL_IN_VAL4");

			inputRest = new InputRest(date, dr1, dr2, dr3, dr4, readOnly);
		}

		/// <summary>
		/// For each value the dialog marks as changed, updates the existing row, or inserts one
		/// when none exists. The positional insert supplies idfiders, paramname and val in that
		/// order, and the date is formatted with MainVar.cDT.
		/// </summary>
		private void AddParamUpdating()
		{
			if (inputRest.DateChanged)
			{
				if (!AddParamRecordExists("TAIL_IN_DATE"))
				{
					dm.ExecCommand("insert into t_fidersParam values ({0},'{1}','{2}')", idFider, "TAIL_IN_DATE", inputRest.Date.ToString(MainVar.cDT));
				}
				else
				{
					dm.ExecCommand("update t_fidersparam set val = '{1}' where idfiders={0} and paramname='TAIL_IN_DATE'", idFider, inputRest.Date.ToString(MainVar.cDT));
				}
			}
			if (inputRest.Dr1Changed)
			{
				if (!AddParamRecordExists("TAIL_IN_VAL1"))
				{
					dm.ExecCommand("insert into t_fidersParam values ({0},'{1}','{2}')", idFider, "TAIL_IN_VAL1", inputRest.Dr1);
				}
				else
				{
					dm.ExecCommand("update t_fidersparam set val = '{1}' where idfiders={0} and paramname='TAIL_IN_VAL1'", idFider, inputRest.Dr1);
				}
			}
			if (inputRest.Dr2Changed)
			{
				if (!AddParamRecordExists("TAIL_IN_VAL2"))
				{
					dm.ExecCommand("insert into t_fidersParam values ({0},'{1}','{2}')", idFider, "TAIL_IN_VAL2", inputRest.Dr2);
				}
				else
				{
					dm.ExecCommand("update t_fidersparam set val = '{1}' where idfiders={0} and paramname='TAIL_IN_VAL2'", idFider, inputRest.Dr2);
				}
			}
			if (inputRest.Dr3Changed)
			{
				if (!AddParamRecordExists("TAIL_IN_VAL3"))
				{
					dm.ExecCommand("insert into t_fidersParam values ({0},'{1}','{2}')", idFider, "TAIL_IN_VAL3", inputRest.Dr3);
				}
				else
				{
					dm.ExecCommand("update t_fidersparam set val = '{1}' where idfiders={0} and paramname='TAIL_IN_VAL3'", idFider, inputRest.Dr3);
				}
			}
			if (inputRest.Dr4Changed)
			{
				if (!AddParamRecordExists("TAIL_IN_VAL4"))
				{
					dm.ExecCommand("insert into t_fidersParam values ({0},'{1}','{2}')", idFider, "TAIL_IN_VAL4", inputRest.Dr4);
				}
				else
				{
					dm.ExecCommand("update t_fidersparam set val = '{1}' where idfiders={0} and paramname='TAIL_IN_VAL4'", idFider, inputRest.Dr4);
				}
			}
		}

		/// <summary>
		/// A row counts as present when GetStringNE returns anything other than string.Empty.
		/// </summary>
		private bool AddParamRecordExists(string inStr)
		{
			return dm.GetStringNE("select paramname from t_fidersParam where idfiders={0} and paramname='{1}'", idFider, inStr) != string.Empty;
		}

		/// <summary>
		/// Insert-only variant for a new Fider, which cannot have rows yet, so no existence check
		/// is made. It returns at once when inputRest was never created.
		/// </summary>
		private void AddParamInserting()
		{
			if (inputRest == null)
			{
				return;
			}
			if (inputRest.DateChanged)
			{
				dm.ExecCommand("insert into t_fidersParam values ({0},'{1}','{2}')", idFider, "TAIL_IN_DATE", inputRest.Date.ToString(MainVar.cDT));
			}
			if (inputRest.Dr1Changed)
			{
				dm.ExecCommand("insert into t_fidersParam values ({0},'{1}','{2}')", idFider, "TAIL_IN_VAL1", inputRest.Dr1);
			}
			if (inputRest.Dr2Changed)
			{
				dm.ExecCommand("insert into t_fidersParam values ({0},'{1}','{2}')", idFider, "TAIL_IN_VAL2", inputRest.Dr2);
			}
			if (inputRest.Dr3Changed)
			{
				dm.ExecCommand("insert into t_fidersParam values ({0},'{1}','{2}')", idFider, "TAIL_IN_VAL3", inputRest.Dr3);
			}
			if (inputRest.Dr4Changed)
			{
				dm.ExecCommand("insert into t_fidersParam values ({0},'{1}','{2}')", idFider, "TAIL_IN_VAL4", inputRest.Dr4);
			}
		}

		/// <summary>
		/// After confirmation, writes a journal row with nextstate and the bypass Fider id taken
		/// from edBypass.Tag. It then sets chBypass so add() recalculates, enables OK and reloads
		/// the journal. The button is disabled before the insert, and an exception is ignored,
		/// leaving it disabled.
		/// </summary>
		private void btAddJur_Click(object sender, EventArgs e)
		{
			string groupName = nextstate == "ON" ? ARM.Properties.CommonResource.cOn : ARM.Properties.CommonResource.cOff;
			if (MessageBox.Show(this, string.Format(ARM.Properties.CommonResource.mSwitchChange, groupName, dtSwitch.Value.ToString(dtSwitch.CustomFormat)), ARM.Properties.CommonResource.cStateChange, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
			{
				btAddJur.Enabled = false;
				try
				{
					dm.ExecCommand("insert into t_bypassJournal (idFider, dt, state, idbpfider) values ({0},{1},'{2}',{3})", idFider, MainVar.DateToDateTimeFormat(dtSwitch.Value), nextstate, edBypass.Tag.ToString());
					this.chBypass = true;
					btnOK.Enabled = true;
					LoadSwitchJournal();
				}
				catch
				{
				}
			}
		}
		/// <summary>
		/// In edit mode the current Fider's id is passed so the selector can exclude it; a new
		/// Fider passes "0". OK is enabled only when the chosen id differs from the previous Tag.
		/// </summary>
		private void btSelBypass_Click(object sender, EventArgs e)
		{
			string idAvoidFid = mode == addMode.changeCur ? idFider.ToString() : "0";
			TreeFidersSelect frm = new TreeFidersSelect(dm, 0, false, idAvoidFid) { Icon = Properties.Resources.ConfIcon };
			if (frm.ShowDialog(this) == DialogResult.OK)
			{
				object oldIdFid = edBypass.Tag;
				edBypass.Tag = frm.LastCheckedNode.IdReal;
				edBypass.Text = frm.LastCheckedNode.Text;
				if (oldIdFid == null || oldIdFid.ToString() != edBypass.Tag.ToString())
				{
					btnOK.Enabled = true;
				}
			}
		}

		/// <summary>
		/// Tag 0 and empty text mark "no bypass". The resulting TextChanged event disables the
		/// delete and journal buttons.
		/// </summary>
		private void btDelBypass_Click(object sender, EventArgs e)
		{
			if (MessageBox.Show(this, ARM.Properties.CommonResource.mDelSwitch, ARM.Properties.CommonResource.cDelAccept, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
			{
				edBypass.Tag = 0;
				edBypass.Text = "";
				btnOK.Enabled = true;
			}
		}

		/// <summary>
		/// The journal button needs both a selected bypass and an enabled date picker.
		/// </summary>
		private void edBypass_TextChanged(object sender, EventArgs e)
		{
			btDelBypass.Enabled = edBypass.Text.Length > 0;
			btAddJur.Enabled = btDelBypass.Enabled && dtSwitch.Enabled;
		}

		private void dtSwitch_ValueChanged(object sender, EventArgs e)
		{
			// The journal button also needs a date later than the picker's MinDate.
			btAddJur.Enabled = btDelBypass.Enabled && dtSwitch.Value > dtSwitch.MinDate;
		}

		private void dtSwitch_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
		}
		/// <summary>
		/// Only clicks in column index 2 act. After confirmation, the journal rows at the period's
		/// start and end are deleted; an empty end is treated as tomorrow. CopyGrToGr30 then runs
		/// from the start passed through RoundDown to the end passed through RoundUp, using a
		/// 30-minute step.
		/// </summary>
		private void grJournal_CellContentClick(object sender, DataGridViewCellEventArgs e)
		{
			if (e.ColumnIndex == 2)
			{
				if (MessageBox.Show(this, ARM.Properties.CommonResource.mDelSwitchPeriod, ARM.Properties.CommonResource.cQuestion, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				{
					try
					{
						DateTime dt = (DateTime)grJournal.Rows[e.RowIndex].Cells["dtBeg"].Value;
						DateTime dt2 = grJournal.Rows[e.RowIndex].Cells["dtEnd"].Value.ToString() == ""
										? DateTime.Today.AddDays(1)
										: (DateTime)grJournal.Rows[e.RowIndex].Cells["dtEnd"].Value;
						dm.ExecCommand("delete from t_bypassJournal where idFider={0} and dt={1}", idFider, MainVar.DateToDateTimeFormat(dt));
						dm.ExecCommand("delete from t_bypassJournal where idFider={0} and dt={1}", idFider, MainVar.DateToDateTimeFormat(dt2));
						dm.CopyGrToGr30(idFider, dt.RoundDown(new System.TimeSpan(0, 30, 0)), dt2.RoundUp(new System.TimeSpan(0, 30, 0)));
						LoadSwitchJournal();
					}
					catch (Exception exc)
					{
						Err.ShowError(ARM.Properties.CommonResource.cError, ARM.Properties.CommonResource.mDelPeriodErr, exc.Message);
					}
				}
			}
		}
		/// <summary>
		/// Sets eType from cbRes, then reloads addNodeParams for the current node. Dm, NodeId,
		/// TypeDenom and EtypeParam must be set before ClearParams and LoadParams, and setEType
		/// runs last.
		/// </summary>
		private void cbRes_SelectedIndexChanged(object sender, EventArgs e)
		{
			eType = int.Parse(cbRes.SelectedValue.ToString());

			addNodeParams.Dm = dm;
			addNodeParams.NodeId = idNode;
			addNodeParams.TypeDenom = "FIDER";
			addNodeParams.EtypeParam = eType.ToString();
			addNodeParams.ClearParams();
			addNodeParams.LoadParams();

			setEType();
		}
		/// <summary>
		/// If the dialog reports changed periods, the change is logged and the periods are listed
		/// in a warning. For each period, the first and last d_gr times inside it are found and
		/// CopyGrToGr30 runs in chunks of at most a year. Example: a span of two and a half years
		/// gives three calls, the last ending at dtEnd. LoadFiderKoef runs whether or not anything
		/// changed.
		/// </summary>
		private void btKoef_Click(object sender, EventArgs e)
		{
			FidersKoefList frm = new FidersKoefList(false, idFider);
			frm.ShowDialog(this);
			if (frm.isChange && frm.ChPeriodArr != null)
			{
				MainVar.ToDbLog(MainVar.DbLogMessageType.KTChange, idFider, string.Format(ARM.Properties.CommonResource.logKTCh, dm.GetFiderName(idFider)));
				string s = "";
				string k = "";
				foreach (PeriodKT period in frm.ChPeriodArr)
				{
					s += k + string.Format(ARM.Properties.CommonResource.cPeriodFromTo, period.start, period.end);
					k = ", ";
				}
				MessageBox.Show(this, ARM.Properties.CommonResource.mKTchanged + s, ARM.Properties.CommonResource.cWarning, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				foreach (PeriodKT period in frm.ChPeriodArr)
				{
					s = dm.GetStringNE("select min(dt) from d_gr where idFiders={0} and dt>={1}", idFider, MainVar.DateToDateTimeFormat(period.start));
					if (s != "")
					{
						DateTime dtBeg = DateTime.Parse(s);
						s = dm.GetStringNE("select max(dt) from d_gr where idFiders={0} and dt<={1}", idFider, MainVar.DateToDateTimeFormat(period.end));
						if (s != "")
						{
							DateTime dtEnd = DateTime.Parse(s);
							while (dtBeg <= dtEnd)
							{
								dm.CopyGrToGr30(idFider, dtBeg, dtBeg.AddYears(1) > dtEnd ? dtEnd : dtBeg.AddYears(1));
								dtBeg = dtBeg.AddYears(1);
							}
						}
					}
				}
				MessageBox.Show(this, ARM.Properties.CommonResource.mRecalcComplete, ARM.Properties.CommonResource.cMessage, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			}
			LoadFiderKoef();
		}

		/// <summary>
		/// Resets the calendar's today marker each time the picker gets focus, so a form left open
		/// across midnight still shows the current day.
		/// </summary>
		private void edDTStart_Enter(object sender, EventArgs e)
		{
			(sender as ComponentFactory.Krypton.Toolkit.KryptonDateTimePicker).CalendarTodayDate = DateTime.Now;
		}

		/// <summary>
		/// Any change here sets chBypass, so the next save triggers the bypass recalculation.
		/// </summary>
		private void rb_BpSum_CheckedChanged(object sender, EventArgs e)
		{
			chBypass = true;
		}

		private void btnReplaceHistory_Click(object sender, EventArgs e)
		{
			ReplaceHistory frm = new ReplaceHistory(dm, idFider, readOnly);
			frm.ShowDialog(this);
		}

		/// <summary>
		/// Only for a new Fider: remembers the chosen type in Config, which is shared with later
		/// forms.
		/// </summary>
		private void cbType_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (mode == addMode.addNew)
				Config.Instance.AddFiderTypeFider = Convert.ToInt32(cbType.SelectedValue);
		}

		/// <summary>
		/// For calculation type "40", the In buttons are forced opposite to the Out buttons.
		/// rbtApIn's handler is detached meanwhile so it cannot flip the Out buttons back. A new
		/// Fider also remembers the type in Config.
		/// </summary>
		private void cbbTypeCalc_SelectedValueChanged(object sender, EventArgs e)
		{
			setEType();
			if (cbbTypeCalc.SelectedValue.ToString() == "40")          //Для контроля кабеля (точки учета – все точки учета отрасли «Электроснабжение») "направление по мощности" фиксируется как "от ПС" или "на подстанцию", а присваиваемое значение остается прежним. 
			{
				rbtApIn.CheckedChanged -= rbtApIn_CheckedChanged;
				rbtApIn.Checked = !rbtApOut.Checked;
				rbtAmIn.Checked = !rbtAmOut.Checked;
				rbtApIn.CheckedChanged += rbtApIn_CheckedChanged;
			}

			if (mode == addMode.addNew)
				Config.Instance.AddFiderTypeCalc = Convert.ToInt32(cbbTypeCalc.SelectedValue);
		}

		/// <summary>
		/// Mirrors the Out buttons onto the In buttons for type 40. rbtApIn's handler is detached
		/// while setting so the two handlers cannot trigger each other endlessly.
		/// </summary>
		private void rbtApOut_CheckedChanged(object sender, EventArgs e)
		{
			rbtApIn.CheckedChanged -= rbtApIn_CheckedChanged;
			if (cbbTypeCalc.SelectedValue != null && ((int)cbbTypeCalc.SelectedValue) == 40) //Для контроля кабеля (точки учета – все точки учета отрасли «Электроснабжение») "направление по мощности" фиксируется как "от ПС" или "на подстанцию", а присваиваемое значение остается прежним. 
			{
				rbtApIn.Checked = !rbtApOut.Checked;
				rbtAmIn.Checked = !rbtAmOut.Checked;
			}
			rbtApIn.CheckedChanged += rbtApIn_CheckedChanged;
		}

		/// <summary>
		/// Same mirroring in the other direction, with rbtApOut's handler detached during the
		/// change.
		/// </summary>
		private void rbtApIn_CheckedChanged(object sender, EventArgs e)
		{
			rbtApOut.CheckedChanged -= rbtApOut_CheckedChanged;
			if (cbbTypeCalc.SelectedValue != null  && ((int)cbbTypeCalc.SelectedValue) == 40) //Для контроля кабеля (точки учета – все точки учета отрасли «Электроснабжение») "направление по мощности" фиксируется как "от ПС" или "на подстанцию", а присваиваемое значение остается прежним. 
			{
				rbtApOut.Checked = !rbtApIn.Checked;
				rbtAmOut.Checked = !rbtAmIn.Checked;
			}
			rbtApOut.CheckedChanged += rbtApOut_CheckedChanged;
		}

		/// <summary>
		/// OK is enabled only when the dialog returns OK and at least one of its five values
		/// changed.
		/// </summary>
		private void btnInputRest_Click(object sender, EventArgs e)
		{
			if (inputRest.ShowDialog() == DialogResult.OK)
			{
				if (inputRest.DateChanged || inputRest.Dr1Changed || inputRest.Dr2Changed ||
					inputRest.Dr3Changed || inputRest.Dr4Changed)
				{
					btnOK.Enabled = true;
				}
			}
		}

		/// <summary>
		/// The fixed-day label and text box are visible only while cbIsFixed is checked.
		/// </summary>
		private void cbIsFixed_CheckedChanged(object sender, EventArgs e)
		{
			lblFixedDay.Visible = txtFixedDay.Visible = cbIsFixed.Checked;
		}

		private void ShowEICCodeErrorHint()
		{
			tt.Show(ARM.Properties.CommonResource.mEICCodeError, edEICCode, 0, edEICCode.Height);
		}

		/// <summary>
		/// An invalid code paints the border red, disables OK and shows the hint tooltip. A valid
		/// code restores the border by setting Color1 to Color2, hides the tooltip and enables OK,
		/// even when nothing else changed.
		/// </summary>
		private void edEICCode_TextChanged(object sender, EventArgs e)
		{
			bool is_ok = ARM.MainVar.IsEICCodeOK(edEICCode.Text);
			edEICCode.StateCommon.Border.Color1 = is_ok ? edEICCode.StateCommon.Border.Color2 : System.Drawing.Color.Red;
			btnOK.Enabled = is_ok;
			if (is_ok)
				tt.Hide(edEICCode);
			else
				ShowEICCodeErrorHint();
		}
	}
}
