/*
 * Drives the mail task dialog: the user edits the form, and on OK the form is checked, turned into
 * a MailTaskRecord and written through Program.dbManager. The slave task list of a complicated
 * maket is saved as a row in ms_tasksparam. Choosing a transport resets the direction display, the
 * losses options, the half-hour checkbox and the maket type list. The handlers share the form
 * fields taskId, mode, currTransport and hasBeenChangedManually. Other handlers manage the e-mail
 * recipient list and its copy buffer, run a test send, open the mask and template editors, and
 * keep the OK button's state current.
 */
using ARM;
using ARM.Dispatcher;
using ARM.MailService;
using ARM.Properties;
using Common;
using ComponentFactory.Krypton.Toolkit;
using MailServ;
using MimeKit;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows.Forms;

namespace Mailer
{
    public partial class AddTask : KryptonForm
    {
        /// <summary>
        /// Runs the checks in order and stops at the first failure, logging it to the console and
        /// showing an error. Only after all checks pass does it create a task (in add mode) and
        /// write the record. It returns true only when the record and the complicated-maket
        /// parameter step finish without an early return.
        /// </summary>
        private bool Save()
        {
            MailTaskRecord record = GetFromForm();
            if (CurrDir == TransferDirections.RECEIVING)
            {
                // Receiving tasks never keep this flag, which matches the half-hour checkbox being
                // disabled and cleared for non-sending transports.
                record.Without4950HH = false;
            }
            if (!DirectionsQuadrantsCheck())
            {
                Common.WWErrors.ToConsole(1, record.TransportId, CommonResource.mAttention + " " + CommonResource.cWarnDoubleDir);
                Err.ShowError(CommonResource.mAttention, CommonResource.cWarnDoubleDir);
                return false;
            }
            // When no transport is selected, CurrTr?.TransportType is null, which is not equal to
            // ByUPPD, so this maket type is also rejected in that case.
            if (record.MaketId == Convert.ToInt32(MaketTypes.Maket_UPPD) && CurrTr?.TransportType != TransportType.ByUPPD)
            {
                Common.WWErrors.ToConsole(1, record.TransportId, CommonResource.cWatnUPPDOff);
                Err.ShowError(CommonResource.cWarning + "!", CommonResource.cWatnUPPDOff2);
                return false;
            }
            // The pattern ends each alternative with *, so an empty number mask matches and passes
            // this check.
            if (!Regex.IsMatch(txtNumberMask.Text, "(^[+0#$;]*\\.[+-0#]*$)|(^[+-0#$;]*$)"))
            {
                Common.WWErrors.ToConsole(1, record.TransportId, CommonResource.cWarnNumberMask);
                Err.ShowError(CommonResource.cWarning + "!", CommonResource.cWarnNumberMask2);
                return false;
            }
            // A wildcard in the file mask is allowed only for receiving tasks or for maket id 11.
            if (record.FileMask.Contains("*") && CurrDir == TransferDirections.SENDING && record.MaketId != 11)
            {
                Common.WWErrors.ToConsole(1, record.TransportId, CommonResource.cWarnMetaSimb);
                Err.ShowError(CommonResource.cWarning + "!", CommonResource.cWarnMetaSimb2);
                return false;
            }
            // sortNum is used below as the position of a new task. Text such as "abc" or an empty
            // box stops the save here.
            if (!int.TryParse(txtSortNum.Text, out int sortNum))
            {
                Common.WWErrors.ToConsole(1, record.TransportId, CommonResource.mEnterNpp);
                Err.ShowError(CommonResource.cError, CommonResource.mEnterNpp);
                return false;
            }
            if (mode == addMode.addNew)
            {
                // An empty mask in add mode is not an error: after a Yes to the prompt, the record
                // takes the maket's default mask.
                if (string.IsNullOrEmpty(txtFileMask.Text.Trim()))
                {
                    if (MessageBox.Show(this, string.Format(CommonResource.cWarnMaketDefaultMask, maketDefaultMask), CommonResource.cWarning, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes)
                    {
                        return false;
                    }
                    record.FileMask = maketDefaultMask;
                }
                // The new task row must exist before SetTasksByID below, because that call writes
                // the record under this taskId.
                taskId = Program.dbManager.AddNewTask(parentRef, sortNum, "");
                if (taskId > 0)
                {
                    Program.dbManager.AddURMaketListElement(taskId);
                }
            }
            else if (maketDefaultMask == record.FileMask && MessageBox.Show(this, string.Format(CommonResource.cWarnMaketDefaultMask, maketDefaultMask), CommonResource.cWarning, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes)
            {
                // In edit mode a mask left equal to the maket default also asks for confirmation,
                // and a No cancels the whole save.
                return false;
            }

            if (!Program.dbManager.SetTasksByID(record, taskId))
            {
                Common.WWErrors.ToConsole(1, record.TransportId, CommonResource.cWarning + "!" + CommonResource.cDataNotSave);
                Err.ShowError(CommonResource.cWarning + "!", CommonResource.cDataNotSave);
                return false;
            }
            // The parameter is touched only while the leader checkbox is enabled, so a disabled
            // checkbox leaves any stored value as it is.
            if (kcbComplicatedMaketLeader.Enabled)
            {
                if (kcbComplicatedMaketLeader.Checked)
                {
                    // Each slave row becomes "id:position", and the pairs are joined with "|". For
                    // example, rows (5,1) and (9,2) give "5:1|9:2".
                    string attrvalue = string.Join("|", from Row in grdSlaveList.Rows.Cast<DataGridViewRow>() select Row.Cells["cId"].Value + ":" + Row.Cells["cNumInList"].Value);
                    string sql = $"SELECT COUNT(*) FROM ms_tasksparam WHERE idtask = {taskId} and paramname = 'COMPLICATED_MAKET'";
                    // Counts first, then updates or inserts, so the task holds at most one
                    // COMPLICATED_MAKET row written by this code.
                    if (dm.GetNumber(sql) > 0)
                    {
                        sql = $"UPDATE ms_tasksparam SET val = '{attrvalue}' WHERE idtask = {taskId} and paramname = 'COMPLICATED_MAKET'";
                    }
                    else
                    {
                        sql = $"INSERT INTO ms_tasksparam (idtask, paramname, val) VALUES ({taskId}, 'COMPLICATED_MAKET', '{attrvalue}')";
                    }
                    dm.ExecCommand(sql);
                }
                else
                {
                    // Unchecking the leader box removes the stored slave list, if there is one.
                    string sql = $"SELECT COUNT(*) FROM ms_tasksparam WHERE idtask = {taskId} and paramname = 'COMPLICATED_MAKET'";
                    if (dm.GetNumber(sql) > 0)
                    {
                        dm.ExecCommand($"DELETE FROM ms_tasksparam WHERE idtask = {taskId} and paramname = 'COMPLICATED_MAKET'");
                    }
                }
            }
            return true;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // The dialog closes only on a successful save. A failed check keeps the form open with
            // the user's input.
            if (Save())
            {
                base.DialogResult = DialogResult.OK;
                Close();
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            base.DialogResult = DialogResult.Cancel;
            Close();
        }

        private void btMakeMask_Click(object sender, EventArgs e)
        {
            // The editor gets the task name and maket type as context, and applayNetMask is true
            // here.
            var maskEditF = new MaskEditF(txtTaskName.Text, cbbMaketTypes.Text, txtFileMask.Text, applayNetMask: true);
            try
            {
                if (maskEditF.ShowDialog(this) == DialogResult.OK)
                {
                    txtFileMask.Text = maskEditF.Mask;
                    // Setting this flag stops cbbMaketTypes_SelectedIndexChanged from overwriting
                    // the mask the user chose.
                    hasBeenChangedManually = true;
                }
            }
            finally
            {
                maskEditF.Dispose();
            }
        }

        private void cbbTransportType_SelectionChangeCommitted(object sender, EventArgs e)
        {
            if (cbbTransportType.SelectedValue == null)
            {
                return;
            }
            // Reloads the transport record for the selected id. Every step below reads the
            // transport through CurrTr and CurrDir.
            currTransport = Program.dbManager.GetTransportRecord(Convert.ToInt32(cbbTransportType.SelectedValue));
            TransferDirections? currDir = CurrTr?.Direction;
            SetMaketDirection(currDir);
            // With no transport selected, the losses list is set up as for receiving.
            SetLossesUseType(CurrTr?.Direction ?? TransferDirections.RECEIVING);
            if (CurrTr != null)
            {
                if (CurrDir == TransferDirections.SENDING)
                {
                    chbWithout49_50HalfHour.Enabled = true;
                }
                else
                {
                    chbWithout49_50HalfHour.Enabled = false;
                    chbWithout49_50HalfHour.Checked = false;
                }
            }
            // The maket type list, control visibility and OK button state are refreshed last,
            // after direction and transport are known.
            RefreshMaketTypes(CurrMaket);
            ShowHideControls();
            SetBtnOkEnable();
        }

        /// <summary>
        /// With no direction it shows the "indefinite" text and hides the arrow image. SENDING
        /// shows the outgoing icon, and any other value shows the incoming one.
        /// </summary>
        private void SetMaketDirection(TransferDirections? dir = null)
        {
            if (dir.HasValue)
            {
                lblDirection.Text = DirectionToString(dir.Value);
                imgDirection.Image = ((dir == TransferDirections.SENDING) ? MainVar.ilConfTree.Images["MSTASKOUT"] : MainVar.ilConfTree.Images["MSTASKIN"]);
            }
            else
            {
                lblDirection.Text = CommonResource.txtIndefin;
            }
            imgDirection.Visible = dir.HasValue;
        }

        /// <summary>
        /// The third losses option exists only for sending. The count checks make repeated calls
        /// harmless: calling it twice for SENDING still leaves 3 items, and a later RECEIVING call
        /// removes item 2.
        /// </summary>
        private void SetLossesUseType(TransferDirections dir = TransferDirections.RECEIVING)
        {
            if (dir == TransferDirections.SENDING)
            {
                if (cbbLossesUseType.Items.Count < 3)
                {
                    cbbLossesUseType.Items.Add(CommonResource.itOnlyLoss);
                }
                return;
            }
            if (cbbLossesUseType.Items.Count > 2)
            {
                cbbLossesUseType.Items.RemoveAt(2);
            }
        }

        private void btnAddEmail_Click(object sender, EventArgs e)
        {
            string[] mails = txtEmailReceiver.Text.SplitRemoveEmpty(new[] { ";" }).Select((String m) => m.Trim()).ToArray();
            // The check is all or nothing: if any part fails Sender.CheckAddress, nothing is added
            // and the text box keeps its input so the user can correct it.
            if (mails.Any(delegate (string m)
            {
                MailboxAddress result;
                return !Sender.CheckAddress(m, out result);
            }))
            {
                Err.ShowError(CommonResource.cError, CommonResource.errEmail);
                return;
            }
            lstEmailReceivers.Items.AddRange(mails);
            txtEmailReceiver.Clear();
            txtEmailReceiver.Focus();
        }

        private void btnRemoveEmail_Click(object sender, EventArgs e)
        {
            if (lstEmailReceivers.SelectedIndex >= 0)
            {
                lstEmailReceivers.Items.RemoveAt(lstEmailReceivers.SelectedIndex);
            }
        }

        private void btnCopyAddresses_Click(object sender, EventArgs e)
        {
            // The buffer is kept in Config and saved at once, so addresses copied here can be
            // pasted in another task dialog.
            Config.Instance.MaketsAddressesBuffer = string.Join(";", lstEmailReceivers.Items.Cast<string>());
            Config.Instance.Save();
        }

        private void btnPasteAddresses_Click(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(Config.Instance.MaketsAddressesBuffer))
            {
                // Pasting appends to the current list and does not replace it. An empty buffer
                // does nothing.
                lstEmailReceivers.Items.AddRange(Config.Instance.MaketsAddressesBuffer.SplitRemoveEmpty(new[] { ";" }));
            }
        }

        private void txtFileMaskTaskName_TextChanged(object sender, EventArgs e)
        {
            SetBtnOkEnable();
        }

        private void btnTestEmail_Click(object sender, EventArgs e)
        {
            // Index 0 is treated as "no transport": the dialog switches to the first tab and
            // focuses the transport combo.
            if (cbbTransportType.SelectedIndex < 1)
            {
                MessageBox.Show(CommonResource.txtSelTransport);
                TC.SelectedIndex = 0;
                cbbTransportType.Focus();
                return;
            }
            MailTaskRecord record = GetFromForm();
            bool success = true;
            Sender mailSender = new Sender(CurrTr?.TransportId ?? 0);
            // A small test file in the application folder is created if missing and is deleted at
            // the end of this handler.
            string path = Path.Combine(Application.StartupPath, "Test.txt");
            if (!File.Exists(path))
            {
                StreamWriter streamWriter = new StreamWriter(path);
                streamWriter.WriteLine("This is test file for e-mail checking.");
                streamWriter.Close();
            }
            // The transport's connection module must start before sending. If it does not, the
            // handler stops before any send.
            if (!CExternExecModules.ProcessStartConnModule(CurrTr?.TransportId ?? 0))
            {
                Err.ShowError(CommonResource.mAttention, CommonResource.errWorkConnectModule);
                return;
            }
            // For transports that put the message in the body, the file's text is passed as the
            // body. Otherwise an empty body is passed together with the file path.
            if (CurrTr?.EmailInBody ?? false)
            {
                if (File.Exists(path))
                {
                    StreamReader streamReader = new StreamReader(new FileStream(path, FileMode.Open));
                    string data = streamReader.ReadToEnd();
                    streamReader.Close();
                    success = (success && mailSender.Sending(CurrTr.Value, record, data, path));
                }
                else
                {
                    Err.ShowError(CommonResource.mAttention, CommonResource.txtNoSendingData);
                }
            }
            else
            {
                success = (success && mailSender.Sending(CurrTr.Value, record, string.Empty, path));
            }
            // The non-short-circuit & makes sure the connection module is always told to finish,
            // even after a failed send.
            success = (success & CExternExecModules.ProcessFinishConnModule(CurrTr?.TransportId ?? 0));
            if (success)
            {
                MessageBox.Show(CommonResource.logCheckEmailOK, CommonResource.mAttention);
            }
            else
            {
                MessageBox.Show(CommonResource.logCheckEmailBad, CommonResource.mAttention);
            }
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        private void txtEmailReceiver_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == ' ')
            {
                // A space ends the current address: it runs the same add logic as the Add button.
                btnAddEmail_Click(btnAddEmail, new EventArgs());
            }
        }

        /// <summary>
        /// Collects the numbers of the eight checked direction and quadrant boxes, ignoring
        /// unchecked boxes and zeros, and fails if any number is used twice. For example, A+ = 1
        /// and R- = 1 form a group of two, so it returns false. A+ = 1 and R- = 2 pass.
        /// </summary>
        private bool DirectionsQuadrantsCheck()
        {
            var usedValues = new int[8]
            {
                chbDirAPlus.Checked ? Convert.ToInt32(nudDirAPlus.Value) : 0,
                chbDirAMinus.Checked ? Convert.ToInt32(nudDirAMinus.Value) : 0,
                chbDirRPlus.Checked ? Convert.ToInt32(nudDirRPlus.Value) : 0,
                chbDirRMinus.Checked ? Convert.ToInt32(nudDirRMinus.Value) : 0,
                chbROne.Checked ? Convert.ToInt32(nudROne.Value) : 0,
                chbRTwo.Checked ? Convert.ToInt32(nudRTwo.Value) : 0,
                chbRThree.Checked ? Convert.ToInt32(nudRThree.Value) : 0,
                chbRFour.Checked ? Convert.ToInt32(nudRFour.Value) : 0
            }.Where((int v) => v != 0).ToLookup((int v) => v, (int v) => v);
            return usedValues.All((IGrouping<int, int> gr) => gr.Count() < 2);
        }

        private void cbbMaketTypes_SelectionChangeCommitted(object sender, EventArgs e)
        {
            ShowHideControls();
            SetBtnOkEnable();
        }

        private void cbbMaketClass_SelectionChangeCommitted(object sender, EventArgs e)
        {
            if (cbbMaketClass.SelectedValue != null)
            {
                // Reloads the type list for the new class and passes int.MinValue instead of the
                // current maket.
                RefreshMaketTypes(int.MinValue);
            }
        }

        private void txtObjectID_KeyUp(object sender, KeyEventArgs e)
        {
            SetBtnOkEnable();

        }

        private void btnSubjectMask_Click(object sender, EventArgs e)
        {
            // The subject mask is edited without task name or maket type context, and
            // applayNetMask is false.
            MaskEditF maskEditF = new MaskEditF(string.Empty, string.Empty, txtEmailSubject.Text, applayNetMask: false);
            try
            {
                if (maskEditF.ShowDialog(this) == DialogResult.OK)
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
            // The template editor gets this form's icon and opens with the current body text.
            var editMaketTemplate = new Common.EditMaketTemplate(textEmailInbody.Text, canMakeMask: true, useSummaryDescription: false, description: CommonResource.btEdit)
            {
                Icon = Icon
            };
            try
            {
                if (editMaketTemplate.ShowDialog(this) == DialogResult.OK)
                {
                    textEmailInbody.Text = editMaketTemplate.Template;
                }
            }
            finally
            {
                editMaketTemplate.Dispose();
            }
        }

        private void kbCMDel_Click(object sender, EventArgs e)
        {
            // Marked rows are gathered first and removed in a second loop, because removing rows
            // while enumerating grdSlaveList.Rows would change the collection being read. A null
            // mark cell counts as unmarked.
            List<DataGridViewRow> markedRows = new List<DataGridViewRow>();
            foreach (DataGridViewRow row in grdSlaveList.Rows)
            {
                if (row.Cells["cMark"].Value != null && Convert.ToBoolean(row.Cells["cMark"].Value))
                {
                    markedRows.Add(row);
                }
            }
            foreach (DataGridViewRow row in markedRows)
            {
                grdSlaveList.Rows.Remove(row);
            }
        }

        private void kbCMAdd_Click(object sender, EventArgs e)
        {
            List<int> newIds = new List<int>();
            // New rows continue numbering after the highest cNumInList in the grid. For example,
            // with a maximum of 3 and two new ids, they get 4 and 5.
            int lastNumInList = 0;
            foreach (DataGridViewRow row in grdSlaveList.Rows)
            {
                if (lastNumInList < Convert.ToInt32(row.Cells["cNumInList"].Value))
                {
                    lastNumInList = Convert.ToInt32(row.Cells["cNumInList"].Value);
                }
            }
            // The ids already in the grid are passed as a comma-separated string, together with
            // the ignore list of lComplicatedMaket.
            string idstr = grdSlaveList.Rows.Cast<DataGridViewRow>().Aggregate("", (string current, DataGridViewRow rc) => current + ((current.Length == 0) ? "" : ",") + rc.Cells["cId"].Value.ToString());
            AddSlaveMaket addSlaveMaket = new AddSlaveMaket(dm, idstr, lComplicatedMaket.IgnoreList);
            if (addSlaveMaket.ShowDialog(this) == DialogResult.OK)
            {
                string[] ids = addSlaveMaket.checkList.Split(new char[1]
                {
                    ','
                });
                for (int i = 0; i < ids.Length; i++)
                {
                    string taskid = ids[i];
                    // Ids that are already in the grid are skipped, so a task appears at most once
                    // among the rows added here.
                    if (!grdSlaveList.Rows.Cast<DataGridViewRow>().Any((DataGridViewRow record) => taskid == record.Cells["cId"].Value.ToString()))
                    {
                        newIds.Add(int.Parse(taskid));
                    }
                }
            }
            foreach (int id in newIds)
            {
                MailTaskRecord taskById = Program.dbManager.GetTaskById(id, DateTime.Now);
                // Cells are filled in grid order: mark (unchecked), id, position and the task name
                // loaded from the database.
                grdSlaveList.Rows.Add(false, id, ++lastNumInList, taskById.TaskName);
            }
        }

        private void kcbComplicatedMaketLeader_CheckedChanged(object sender, EventArgs e)
        {
            // The slave list group is editable only while this task is marked as the leader.
            grbComplicatedMakets.Enabled = kcbComplicatedMaketLeader.Checked;
        }

        private void txtNumberMask_MouseHover(object sender, EventArgs e)
        {
            // Shows the number mask help below the box for 30000 ms.
            ttNumberMask.Show(CommonResource.msgNumberMask, txtNumberMask, 0, txtNumberMask.Height, 30000);
        }

        private void cbbRoundType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The first rounding type turns off the decimal places input, and every other type
            // turns it on.
            nudRoundPlace.Enabled = (cbbRoundType.SelectedIndex > 0);
        }

        private void cbbMaketTypes_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A file name is generated automatically only for new tasks and only until the user
            // has set the mask through the mask editor.
            if (mode == addMode.addNew && !hasBeenChangedManually && cbbMaketTypes.SelectedValue != null)
            {
                txtFileMask.Text = FileNameGenerate(CurrMaket);
            }
        }

        private void cbUseESign_CheckedChanged(object sender, EventArgs e)
        {
            // The signature selector and its field are turned on and off together with the
            // checkbox.
            btSelESign.Enabled = (edESign.Enabled = cbUseESign.Checked);
        }

        private void btSelESign_Click(object sender, EventArgs e)
        {
            using (VocESign vocESign = new VocESign(MainVar.localDM, false, true))
            {
                // The selected signature id is kept in the field's Tag and its name in Text. A
                // dialog closed without a selection changes nothing.
                if (vocESign.ShowDialog() == DialogResult.OK && vocESign.SelectedId.HasValue)
                {
                    edESign.Tag = vocESign.SelectedId;
                    edESign.Text = vocESign.SelectedName;
                }
            }
        }

        private void ShowEmailParamDenom()
        {
            bool visible;
            // The denomination label and field are shown only when cbbSendingNodeDenom.IsTag()
            // holds and the selected value is non-empty. The same flag is stored in the field's
            // Tag.
            lblEmailParamDenom.Visible = (visible = (txtEmailParamDenom.Visible = (cbbSendingNodeDenom.IsTag() && !string.IsNullOrEmpty(cbbSendingNodeDenom.SelectedValue?.ToString()))));
            txtEmailParamDenom.Tag = visible;
        }

        private void cbbSendingNodeDenom_SelectedIndexChanged(object sender, EventArgs e)
        {
            ShowEmailParamDenom();
        }

        private void chbUseTemplateParser_CheckedChanged(object sender, EventArgs e)
        {
            bool isTemplate = this.CurrDir == TransferDirections.SENDING;
            bool useTemplate = ARM.Program.dbManager.GetMaketTemplate(this.CurrMaket) != null;
            STransportInfo? currTr = this.CurrTr;
            // Recomputes the extra controls from three facts: whether the current maket has a
            // template, whether the direction is sending, and whether the transport sends by
            // e-mail. No transport counts as e-mail.
            this.ShowAdditionalControls(useTemplate, isTemplate, (currTr?.TransportType ?? TransportType.ByEmail) == TransportType.ByEmail, this.IsHideDisablePokazRecalc);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
