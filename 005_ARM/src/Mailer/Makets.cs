/*
 * Drives the mailer form's two editing areas: the template tree with its task and object grids,
 * and the transport settings panel. Template tasks are copied or deleted through Program.dbManager
 * and the mailer tree table. ReloadControlsMaket then rebuilds the tree, task grid and object grid
 * down to a chosen level and reselects rows by Id. For transports, ReloadControlsTransport
 * detaches the tree and grid selection handlers, reloads, reselects a row and fills the panel
 * through SetToTransportForm before reattaching them. SetToTransportForm and GetFromTransportForm
 * map in opposite directions between an STransportInfo record and the controls, and
 * ClearTransportForm resets the controls to defaults first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ARM;
using ARM.Properties;
using Common;

namespace Mailer
{
    public partial class Makets: global::System.Windows.Forms.Form
	{
        #region Вспомогательные функции
        /// <summary>
        /// Copies the task of the current task-grid row into a new task and returns the new Id. It
        /// returns 0 when no row is current or saving fails. The copy gets the same name and
        /// settings; when isEmpty is false its feeder groups are copied too, so passing true yields
        /// a settings-only copy.
        /// </summary>
        private int CopyTask(bool isEmpty)
		{
			if (GrdMakets.CurrentRow == null) return 0;

			int oldTask = Convert.ToInt32(GrdMakets.CurrentRow.Cells["idtask"].Value);
            // The source record is loaded in full so that SetTasksByID below can write its
            // settings onto the new task.
            MailTaskRecord TaskRecord = Program.dbManager.GetTaskById(oldTask, DateTime.MinValue);
			// Tree modes below index 3 put the copy in folder 0. In the other modes it goes into
			// the source task's parent folder. When that parentref is null, coalesce falls back to
			// the selected directory, or to the parent of the selected node when a task node is
			// selected.
			int folderId = cbbMaketsTreeMode.SelectedIndex < 3 ?
					0 :
					ConfDM.GetNumber("SELECT coalesce(parentref, {0}) FROM t_mailertree WHERE objref = {1}",
						((MaketTreeNode)tvMakets.SelectedNode).IsDir ? ((MaketTreeNode)tvMakets.SelectedNode).Id : ((MaketTreeNode)tvMakets.SelectedNode.Parent).Id,
						oldTask);

			// Next free sort number in the target folder. For an empty folder coalesce gives -1 +
			// 1 = 0; a folder whose highest sortnum is 4 gives 5, so the copy lands after the
			// existing entries.
			int sortnum = ConfDM.GetNumber("SELECT coalesce(max(sortnum), -1) + 1 FROM t_mailertree WHERE parentref = {0}",
				folderId);

			int newTask = Program.dbManager.AddNewTask(folderId, sortnum, TaskRecord.TaskName);

			// A zero Id or a failed settings copy is reported to the console log and in a message
			// box. Returning 0 tells callers that nothing usable was produced.
			if (newTask == 0 || !Program.dbManager.SetTasksByID(TaskRecord, newTask))
			{ 
				WWErrors.ToConsole(1, 0, CommonResource.mAttention + " " + CommonResource.cDataNotSave);
				Err.ShowError(CommonResource.cWarning + "!", CommonResource.cDataNotSave);
				return 0;
			}

			if (!isEmpty)
			{
                // Groups are copied only after the new task has received its settings.
                Program.dbManager.CopyFidersGroups(oldTask, newTask);
			}

			return newTask;
		}
		/// <summary>
		/// Removes the task record first. Its template-list entry and tree node are removed only
		/// when that succeeds, so a failed delete is logged, returns false and leaves the tree rows
		/// unchanged.
		/// </summary>
		private bool DeleteTask(int taskId)
        {
            if (!Program.dbManager.removeTask(taskId))
            {
                WWErrors.ToConsole(1, 0, CommonResource.txtTaskNotDel);
                return false;
            }
            Program.dbManager.RemoveURMaketListElement(taskId);
            MailerTreeNode.DeleteByObjRef(taskId);
            return true;
        }

		/// <summary>
		/// Recursively deletes the tree rows of a node and all its descendants by Id. It works
		/// children first, so each child row is deleted before the row that parents it. Only
		/// database rows are deleted here; the TreeView nodes themselves are not touched.
		/// </summary>
		private void DeleteEmptyDirs(MaketTreeNode node)
		{
			foreach (MaketTreeNode child in node.Nodes)
			{
				DeleteEmptyDirs(child);
			}
            MailerTreeNode.DeleteById(node.Id);
		}
		#endregion
		#region Перестройка интерфейса

        /// <summary>
        /// Rebuilds the template views down to a depth set by level, then reselects items by Id.
        /// Level 0 reloads the tree, task grid and object grid; level 1 skips the tree; level 2
        /// reloads only the object grid; level 3 or more only reselects. For example, level 1 with
        /// taskId 42 reloads both grids and leaves task 42 current. The task is reselected before
        /// LoadObjectsGrid runs.
        /// </summary>
        private void ReloadControlsMaket(int level, MaketTreeNode node = null, int taskId = 0, int objId = 0)
        {
            if (level < 1)
            {
                LoadTreeMakets();

                // The old node object belongs to the discarded tree, so the matching node is
                // looked up again by Name in the rebuilt one.
                if (node != null)
                {
                    var reNodes = tvMakets.Nodes.Find(node.Name, true).Cast<MaketTreeNode>().ToList();
                    if (reNodes.Count > 0)
                    {
                        // A name can match both a directory node and a task node. With several
                        // matches, the first one of the same IsDir kind is taken; if none matches,
                        // nothing is selected and nothing is expanded.
                        tvMakets.SelectedNode = reNodes.Count > 1 ?
                            reNodes.FirstOrDefault(n => n.IsDir == node.IsDir) : reNodes.First();
                        if (tvMakets.SelectedNode != null && node.IsExpanded)
                            tvMakets.SelectedNode.Expand();
                    }
                }
            }
            if (level < 2)
            {
                LoadMaketsGrid();
            }

            if (taskId != 0)
            {
                // Clearing the old selection throws when there is no current row; that exception
                // is ignored.
                try { GrdMakets.CurrentRow.Selected = false; }
                catch { }
                foreach (DataGridViewRow row in GrdMakets.Rows)
                {
                    if (Convert.ToInt32(row.Cells["idtask"].Value) == taskId)
                    {
                        // The grid scrolls first so the row is visible, then its name cell becomes
                        // current.
                        GrdMakets.FirstDisplayedScrollingRowIndex = row.Index;
                        GrdMakets.CurrentCell = row.Cells["taskname"];
                        row.Selected = true;
                        break;
                    }
                }
            }
            if (level < 3)
            {
                LoadObjectsGrid();
            }
            // Same reselection as for tasks, matched on colCode. The return ends the method
            // because nothing follows the loop.
            if (objId != 0)
            {
                try { GrdObjects.CurrentRow.Selected = false; }
                catch { }
                foreach (DataGridViewRow row in GrdObjects.Rows)
                {
                    if (Convert.ToInt32(row.Cells["colCode"].Value) == objId)
                    {
                        GrdObjects.FirstDisplayedScrollingRowIndex = row.Index;
                        GrdObjects.CurrentCell = row.Cells["colName"];
                        row.Selected = true;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Entering a cell refreshes the object list, except while afterselect is set, which
        /// suppresses the reload.
        /// </summary>
        private void GrdMakets_CellEnter(object sender, DataGridViewCellEventArgs e)
        {
            if (afterselect) return;
            LoadObjectsGrid();
        }
		#endregion

        #region Функции для транспортов

        /// <summary>
        /// Reloads the transport tree and grid, reselects transport trId, and fills or clears the
        /// settings panel. The tree is rebuilt only when node is given. AfterSelect and
        /// SelectionChanged are detached during the reload so the programmatic selection changes
        /// below do not fire them, and they are reattached at the end.
        /// </summary>
        private void ReloadControlsTransport(TreeNode node, int trId)
        {
            tvTransports.AfterSelect -= new TreeViewEventHandler(tvTransports_AfterSelect);
            GrdTransports.SelectionChanged -= new EventHandler(GrdTransports_SelectionChanged);
            if (node != null)
            {
                LoadTreeTransports();
                // The node is looked up by Name in the rebuilt tree, and the first match wins.
                TreeNode[] foundNode = tvTransports.Nodes.Find(node.Name, true);
                if (foundNode.Length > 0)
                {
                    tvTransports.SelectedNode = foundNode[0];
                    if (node.IsExpanded)
                        tvTransports.SelectedNode.Expand();
                }
            }

            LoadTransportsGrid();

            if (trId != 0)
            {
                try { GrdTransports.CurrentRow.Selected = false; }
                catch { }
                foreach (DataGridViewRow row in GrdTransports.Rows)
                {
                    if (Convert.ToInt32(row.Cells["colTrId"].Value) == trId)
                    {
                        GrdTransports.FirstDisplayedScrollingRowIndex = row.Index;
                        row.Selected = true;
                        GrdTransports.CurrentCell = row.Cells["colTrName"];
                        break;
                    }
                }
            }
            // With no current row the panel is cleared. Otherwise it shows the current row's
            // transport; any exception while loading is ignored and leaves the panel partly
            // filled.
            if (GrdTransports.CurrentRow == null)
                ClearTransportForm();
            else
            {
                try { SetToTransportForm(Convert.ToInt32(GrdTransports.CurrentRow.Cells["colTrId"].Value)); }
                catch { }
            }
            tvTransports.AfterSelect += new TreeViewEventHandler(tvTransports_AfterSelect);
            GrdTransports.SelectionChanged += new EventHandler(GrdTransports_SelectionChanged);
        }

        /// <summary>
        /// Loads transport trId and copies its fields into the panel. The panel is cleared first so
        /// that fields of other transport types don't keep values from a transport shown earlier.
        /// </summary>
        private void SetToTransportForm(int trId)
        {
            string emptyStr = string.Empty;
            STransportInfo record = Program.dbManager.GetTransportRecord(trId);

            ClearTransportForm();

            txtTransportName.Text = record.TransportName ?? emptyStr;
            // The TransportType value is used directly as the combo index, so the combo items must
            // follow the enum order. The switch below reads the type back from this index.
            cbbTransportType.SelectedIndex = (int)record.TransportType;
            rbtIncom.Checked = record.Direction == TransferDirections.RECEIVING;
            rbtOutcom.Checked = record.Direction == TransferDirections.SENDING;
            cbbPeriodity.SelectedIndex = record.Periodity;

            // Periodity 3 is the weekday schedule: the days panel is enabled and each checkbox
            // reflects one WeekMask bit of WeekSchedule. All days are unchecked first so that
            // other periodities show none.
            panDays.Enabled = record.Periodity == 3;
            chbMonday.Checked = chbTuesday.Checked = chbWednesday.Checked = chbThursday.Checked = 
                chbFriday.Checked = chbSaturday.Checked = chbSunday.Checked = false;

            if (panDays.Enabled)
            {
                chbMonday.Checked = (record.WeekSchedule & WeekMask[0]) > 0;
                chbTuesday.Checked = (record.WeekSchedule & WeekMask[1]) > 0;
                chbWednesday.Checked = (record.WeekSchedule & WeekMask[2]) > 0;
                chbThursday.Checked = (record.WeekSchedule & WeekMask[3]) > 0;
                chbFriday.Checked = (record.WeekSchedule & WeekMask[4]) > 0;
                chbSaturday.Checked = (record.WeekSchedule & WeekMask[5]) > 0;
                chbSunday.Checked = (record.WeekSchedule & WeekMask[6]) > 0;
            }

            // For monthly schedules, WeekSchedule holds the day of month. Values outside 1..31,
            // such as 0, show as day 1.
            if (record.Periodity == 4)  //ежемесячно
                nudMonthDay.Value = record.WeekSchedule >= 1 && record.WeekSchedule <= 31 ? record.WeekSchedule : 1;

            // Times are stored as "HH:MM", so "08:30" gives hours 8 and minutes 30. A missing
            // value is written back into the record as "00:00" and shown as midnight.
            if (string.IsNullOrEmpty(record.IntervalStart))
                record.IntervalStart = "00:00";

            nudStartHours.Value = Convert.ToInt32(record.IntervalStart.Split(':')[0]);
            nudStartMinutes.Value = Convert.ToInt32(record.IntervalStart.Split(':')[1]);

            if (string.IsNullOrEmpty(record.IntervalFinish))
                record.IntervalFinish = "00:00";

            nudFinishHours.Value = Convert.ToInt32(record.IntervalFinish.Split(':')[0]);
            nudFinishMinutes.Value = Convert.ToInt32(record.IntervalFinish.Split(':')[1]);

            // A retry count of zero or less is shown as the control's minimum.
            nudRetryNumb.Value = record.RetryNumber > 0 ? record.RetryNumber : nudRetryNumb.Minimum;
            chbContinuously.Checked = record.Continuously;
            // The checkbox is the inverse of SendToFirstSuccess. GetFromTransportForm inverts it
            // back, so a load followed by a save keeps the value.
            chbToFirstSuccessSend.Checked = !record.SendToFirstSuccess;
            // Doubled backslashes in stored paths are collapsed to single ones for display.
            txtInBox.Text = record.InboxPath == null ? emptyStr : record.InboxPath.Replace(@"\\", @"\");
            txtOutBox.Text = record.OutboxPath == null ? emptyStr : record.OutboxPath.Replace(@"\\", @"\");
            nudSector.Value = record.MailerSector;

            switch ((TransportType)cbbTransportType.SelectedIndex)
            {
                case TransportType.ByEmail:
                    txtEmailSender.Text = record.EmailSender ?? emptyStr;
                    rbtEmailInBody.Checked = record.EmailInBody;
                    rbtEmailInAttachment.Checked = !record.EmailInBody;
                    cbbEmailCodepage.SelectedValue = record.EmailCodepage;
                    chbUUEncode.Checked = record.EmailUUEncode;
                    // For the POP3 protocol, type 'P' checks the POP radio button and any other
                    // value checks IMAP.
                    txtPop3Server.Text = record.EmailPOP3Address ?? emptyStr;
                    (record.EmailPOP3Type == 'P' ? krbPOP : krbIMAP).Checked = true;
                    txtPop3Port.Text = Convert.ToString(record.EmailPOP3Port);
                    txtPop3Login.Text = record.EmailPOP3Login ?? emptyStr;
                    txtPop3Pass.Text = record.EmailPOP3Password ?? emptyStr;
                    chbOneSmtpPop3Password.Checked = record.EmailPOP3SMTPSamePassword;
                    chbDelAfterRead.Checked = record.EmailDelAfterRead;
                    cbbPop3SecureOptions.SelectedValue = record.EmailPOP3SecureOptions;
                    txtSmtpServer.Text = record.EmailSMTPAddress ?? emptyStr;
                    txtSmtpPort.Text = Convert.ToString(record.EmailSMTPPort);
                    txtSmtpLogin.Text = record.EmailSMTPLogin ?? emptyStr;
                    txtSmtpPassword.Text = record.EmailSMTPPassword ?? emptyStr;
                    cbbSmtpSecureOptions.SelectedValue = record.EmailSMTPSecureOptions;
                    txtSmtpDomain.Text = record.EmailSMTPADDomen ?? emptyStr;
                    cbbSmtpAuthType.SelectedIndex = record.EmailSMTPAuthType;
                    chbOldSendingType.Checked = record.EmailOldSendingType;
                    chbUseProxy.Checked = record.EmailProxyEnable;
                    txtProxyAddress.Text = record.EmailProxyAddress ?? emptyStr;
                    txtProxyPort.Text = Convert.ToString(record.EmailProxyPort);
                    txtProxyLogin.Text = record.EmailProxyLogin ?? emptyStr;
                    txtProxyPassword.Text = record.EmailProxyPassword ?? emptyStr;
                    break;
                case TransportType.ByFTP:
                    if (!string.IsNullOrEmpty(record.FTPConnectionString) && record.FTPConnectionString != "/")
                    {
                        string address = record.FTPConnectionString.Replace(@"\\", @"\");
                        if (address.StartsWith("ftp://")) address = address.Remove(0, 6);
                        int symbolIndex = -1, firstIndex = 0;
                        symbolIndex = address.IndexOf("/@") + 1;
                        if (symbolIndex > 0)
                        {
                            // The password is split off first, at the first ':' after '@'. That
                            // leaves the login as the text between '@' and the end of the trimmed
                            // string.
                            firstIndex = address.IndexOf(':', symbolIndex);
                            txtFtpPassword.Text = address.Substring(firstIndex + 1);
                            address = address.Remove(firstIndex);

                            txtFtpLogin.Text = address.Substring(symbolIndex + 1);
                            address = address.Remove(symbolIndex);
                        }
                        symbolIndex = address.LastIndexOf(':');
                        if (symbolIndex > 0)
                        {
                            firstIndex = address.IndexOf('/', symbolIndex);
                            txtFtpPort.Text = address.Substring(symbolIndex + 1, firstIndex - symbolIndex - 1);
                            txtFtpPath.Text = address.Substring(firstIndex);
                            txtFtpAddress.Text = string.Format("ftp://{0}", address.Substring(0, symbolIndex));
                        }
                        else
                        {
                            firstIndex = address.IndexOf('/');
                            txtFtpPath.Text = address.Substring(firstIndex);
                            txtFtpAddress.Text = string.Format("ftp://{0}", address.Substring(0, firstIndex));
                        }
                        if (!txtFtpPath.Text.EndsWith("/")) txtFtpPath.Text += "/";
                        cbTypeFTP.SelectedIndex = (int)record.FTPType;
                    }
                    break;
                case TransportType.ByUPPD:
                    txtUppdAddress.Text = record.UPPDServerAddress ?? emptyStr;
                    txtUppdPort.Text = Convert.ToString(record.UPPDServerPort);
                    txtUppdUser.Text = record.UPPDUser ?? emptyStr;
                    txtUppdPassword.Text = record.UPPDPassword ?? emptyStr;
                    break;
                case TransportType.ByWebAPI:
                case TransportType.GarPok:
                    // GarPok shares the method, content type, URL, user and password fields; the
                    // authorization, response and signature fields apply only to ByWebAPI. A
                    // missing method shows as Get.
                    cbbWebMethod.SelectedValue = record.WebMethod ?? WebMethodType.Get;
                    txtWebContentType.Text = record.WebContentType;
                    txtWebUrl.Text = record.WebUrl;
                    if (cbbTransportType.SelectedIndex == (int)TransportType.GarPok)
                    {
                        txtWebUser.Text = record.WebUser;
                        txtWebPassword.Text = record.WebPassword;
                    }
                    else
                    {
                        cbbWebAuthType.SelectedIndex = (int)record.WebAuthType;
                        txtWebUser.Text = record.WebUser;
                        txtWebPassword.Text = record.WebPassword;
                        txtWebResponseOk.Text = record.WebResponseOk;
                        txtWebResponseFail.Text = record.WebResponseFail;
                        txtWebErrorTag.Text = record.WebErrorTag;
                        // Signature fields are read only when IsSignTrFields is set. The sign Id
                        // is kept in the text box Tag, and its display name is looked up in
                        // sp_esign.
                        if (Program.dbManager.IsSignTrFields)
                        {
                            cbbWebUseSign.Checked = record.WebUseSign;
                            if (record.WebUseSign)
                            {
                                txtWebUsedSign.Tag = record.WebSignId;
                                txtWebUsedSign.Text = ConfDM.GetStringNE("SELECT namesign FROM sp_esign WHERE idsign = {0}",
                                    record.WebSignId);
                            }
                        }
                    }
                    break;
                case TransportType.ByFile:
                default:
                    break;
            }
        }

        /// <summary>
        /// Builds an STransportInfo from the panel, taking the Id from the current grid row, so a
        /// current row must exist. The email, UPPD, FTP and web fields are all written whatever
        /// type is selected, so the record also carries what the other types' controls hold.
        /// </summary>
        private STransportInfo GetFromTransportForm()
        {
            STransportInfo record = new STransportInfo();

            record.TransportId = Convert.ToInt32(GrdTransports.CurrentRow.Cells["colTrId"].Value);
            record.TransportName = txtTransportName.Text;
            record.Direction = rbtIncom.Checked ? TransferDirections.RECEIVING : TransferDirections.SENDING;
            record.Periodity = cbbPeriodity.SelectedIndex;

            // For periodity 3, WeekSchedule is the OR of the WeekMask bits of the checked days;
            // for periodity 4 it is the day of month. For any other periodity it is left as the
            // new record has it.
            if (record.Periodity == 3)
            {
                record.WeekSchedule = ((chbMonday.Checked ? WeekMask[0] : 0) | (chbTuesday.Checked ? WeekMask[1] : 0) |
                    (chbWednesday.Checked ? WeekMask[2] : 0) | (chbThursday.Checked ? WeekMask[3] : 0) |
                    (chbFriday.Checked ? WeekMask[4] : 0) | (chbSaturday.Checked ? WeekMask[5] : 0) |
                    (chbSunday.Checked ? WeekMask[6] : 0));
            }
            else if (record.Periodity == 4)
            {
                record.WeekSchedule = (int)nudMonthDay.Value;
            }
            record.RetryNumber = Convert.ToInt32(nudRetryNumb.Value);

            // Times are zero-padded, so 8 and 5 become "08:05", the form that SetToTransportForm
            // splits on ':'.
            record.IntervalStart = string.Format("{0:D2}:{1:D2}",
                Convert.ToInt32(nudStartHours.Value), Convert.ToInt32(nudStartMinutes.Value));
            record.IntervalFinish = string.Format("{0:D2}:{1:D2}",
                Convert.ToInt32(nudFinishHours.Value), Convert.ToInt32(nudFinishMinutes.Value));

            record.Continuously = chbContinuously.Checked;
            record.SendToFirstSuccess = !chbToFirstSuccessSend.Checked;

            // A sending transport with no outbox gets <startup folder>\LogMail\Out. The folder is
            // created if missing, and the path is written back to the text box so the user sees
            // it. The inbox is handled the same way for receiving transports; otherwise each box
            // keeps its text as typed.
            if (record.Direction == TransferDirections.SENDING && string.IsNullOrEmpty(txtOutBox.Text))
            {
                record.OutboxPath = string.Format(@"{0}\LogMail\Out", Application.StartupPath);
                if (!Directory.Exists(record.OutboxPath))
                    Directory.CreateDirectory(record.OutboxPath);
                txtOutBox.Text = record.OutboxPath;
            }
            else record.OutboxPath = txtOutBox.Text;

            if (record.Direction == TransferDirections.RECEIVING && string.IsNullOrEmpty(txtInBox.Text))
            {
                record.InboxPath = string.Format(@"{0}\LogMail\In", Application.StartupPath);
                if (!Directory.Exists(record.InboxPath))
                    Directory.CreateDirectory(record.InboxPath);
                txtInBox.Text = record.InboxPath;
            }
            else record.InboxPath = txtInBox.Text;

            record.TransportType = (TransportType)cbbTransportType.SelectedIndex;

            record.EmailSender = txtEmailSender.Text;
            record.EmailInBody = rbtEmailInBody.Checked;
            // The codepage comes from the combo only when the type index is 0 and the value parses
            // as a positive number; for example "1251" gives 1251. Otherwise the first CodePages
            // key is used.
            record.EmailCodepage = cbbTransportType.SelectedIndex == 0 &&
                int.TryParse(cbbEmailCodepage.SelectedValue?.ToString(), out var codepage) && codepage > 0 ?
                codepage : CodePages.First().Key;
            record.EmailUUEncode = chbUUEncode.Checked;

            record.EmailPOP3Address = txtPop3Server.Text;
            record.EmailPOP3Type = krbPOP.Checked ? 'P' : 'I';
            // An empty port field stores 0; non-numeric text makes Convert.ToInt32 throw
            // FormatException.
            record.EmailPOP3Port = string.IsNullOrEmpty(txtPop3Port.Text) ? 0 : Convert.ToInt32(txtPop3Port.Text);
            record.EmailPOP3SecureOptions = Convert.ToInt32(cbbPop3SecureOptions.SelectedValue);
            record.EmailPOP3Login = txtPop3Login.Text;
            record.EmailPOP3Password = txtPop3Pass.Text;
            record.EmailPOP3SMTPSamePassword = chbOneSmtpPop3Password.Checked;
            // Delete-after-read is stored as true only while its checkbox is visible and checked.
            record.EmailDelAfterRead = chbDelAfterRead.Visible && chbDelAfterRead.Checked;

            record.EmailSMTPAddress = txtSmtpServer.Text;
            record.EmailSMTPPort = string.IsNullOrEmpty(txtSmtpPort.Text) ? 0 : Convert.ToInt32(txtSmtpPort.Text);
            record.EmailSMTPLogin = txtSmtpLogin.Text;
            // When the shared-password box is checked, the POP3 password is also stored as the
            // SMTP password.
            record.EmailSMTPPassword = chbOneSmtpPop3Password.Checked ? txtPop3Pass.Text : txtSmtpPassword.Text;
            record.EmailSMTPSecureOptions = Convert.ToInt32(cbbSmtpSecureOptions.SelectedValue);
            record.EmailOldSendingType = chbOldSendingType.Checked;
            record.EmailSMTPADDomen = txtSmtpDomain.Text;
            record.EmailSMTPAuthType = cbbSmtpAuthType.SelectedIndex;
            record.EmailProxyEnable = chbUseProxy.Checked;
            record.EmailProxyAddress = txtProxyAddress.Text;
            record.EmailProxyPort = string.IsNullOrEmpty(txtProxyPort.Text) ? 0 : Convert.ToInt32(txtProxyPort.Text);
            record.EmailProxyLogin = txtProxyLogin.Text;
            record.EmailProxyPassword = txtProxyPassword.Text;

            record.UPPDServerAddress = txtUppdAddress.Text;
            record.UPPDServerPort = string.IsNullOrEmpty(txtUppdPort.Text) ? 0 : Convert.ToInt32(txtUppdPort.Text);
            record.UPPDUser = txtUppdUser.Text;
            record.UPPDPassword = txtUppdPassword.Text;

            StringBuilder connectionString = new StringBuilder(txtFtpAddress.Text.TrimEnd('/'));
            if (!string.IsNullOrEmpty(txtFtpPort.Text))
                connectionString.AppendFormat(":{0}", txtFtpPort.Text);
            if (!string.IsNullOrEmpty(txtFtpPath.Text))
                connectionString.AppendFormat("/{0}/", txtFtpPath.Text.Trim('/'));
            else
                connectionString.Append("/");
            if (!string.IsNullOrEmpty(txtFtpLogin.Text) && !string.IsNullOrEmpty(txtFtpPassword.Text))
                connectionString.AppendFormat("@{0}:{1}", txtFtpLogin.Text, txtFtpPassword.Text);

            record.FTPConnectionString = connectionString.ToString();
            // When no FTP mode is selected (index -1), Active is stored.
            record.FTPType = cbTypeFTP.SelectedIndex < 0 ? FTPType.Active : (FTPType)cbTypeFTP.SelectedIndex;
            record.MailerSector = Convert.ToInt32(nudSector.Value);

            record.WebUrl = txtWebUrl.Text;
            record.WebUser = txtWebUser.Text;
            record.WebPassword = txtWebPassword.Text;

            // GarPok always stores POST, JSON content and no authorization, and empties the
            // response fields whatever the controls hold.
            if (record.TransportType == TransportType.GarPok)
            {
                record.WebMethod = WebMethodType.Post;
                record.WebContentType = "application/json";
                record.WebAuthType = WebAuthorizationType.None;
                record.WebResponseOk = record.WebResponseFail = record.WebErrorTag = string.Empty;
            }
            else
            {
                record.WebMethod = cbbWebMethod.SelectedValue.ToString();
                record.WebContentType = txtWebContentType.Text;
                record.WebAuthType = (WebAuthorizationType)Convert.ToByte(cbbWebAuthType.SelectedIndex);
                record.WebResponseOk = txtWebResponseOk.Text;
                record.WebResponseFail = txtWebResponseFail.Text;
                record.WebErrorTag = txtWebErrorTag.Text;
            }
            // Sign fields are filled only when IsSignTrFields is set. The Id comes from the Tag
            // set at load time, or is 0 when the Tag is empty or not a number.
            if (Program.dbManager.IsSignTrFields)
            {
                record.WebUseSign = cbbWebUseSign.Checked;
                record.WebSignId = int.TryParse(txtWebUsedSign.Tag?.ToString(), out int signId) ? signId : 0;
            }
            return record;
        }

        /// <summary>
        /// Resets the panel to defaults: incoming direction, first type and periodity, no days, day
        /// 1, a window of 00:00 to 23:59, one retry, sector 1 and empty text fields.
        /// </summary>
        private void ClearTransportForm()
        {
            txtTransportName.Text = string.Empty;
            rbtIncom.Checked = true;
            rbtOutcom.Checked = false;
            cbbTransportType.SelectedIndex = 0;
            cbbPeriodity.SelectedIndex = 0;
            panDays.Enabled = false;
            chbMonday.Checked = chbTuesday.Checked = chbWednesday.Checked = chbThursday.Checked = chbFriday.Checked = chbSaturday.Checked = chbSunday.Checked = false;
            nudMonthDay.Value = 1;
            nudStartHours.Value = nudStartMinutes.Value = 0;
            nudFinishHours.Value = 23;
            nudFinishMinutes.Value = 59;
            nudRetryNumb.Value = 1;
            chbContinuously.Checked = false;

            txtInBox.Text = txtOutBox.Text =
            txtEmailSender.Text = string.Empty;
            rbtEmailInBody.Checked = true;
            chbUUEncode.Checked = false;
            txtPop3Server.Text = string.Empty;
            txtPop3Port.Text = string.Empty;
            txtPop3Login.Text = txtPop3Pass.Text = string.Empty;
            chbOneSmtpPop3Password.Checked = false;
            chbDelAfterRead.Checked = false;
            chbPop3SSL.Checked = false;
            // Data-bound combos may have no items, and setting SelectedIndex 0 on an empty
            // ComboBox throws ArgumentOutOfRangeException; the Items.Count guards prevent that.
            if (cbbPop3SecureOptions.Items.Count > 0) cbbPop3SecureOptions.SelectedIndex = 0;
            txtSmtpServer.Text = string.Empty;
            txtSmtpPort.Text = string.Empty;
            txtSmtpLogin.Text = string.Empty;
            txtSmtpPassword.Text = string.Empty;
            chbSmtpSSL.Checked = false;
            txtSmtpDomain.Text = string.Empty;
            cbbSmtpAuthType.SelectedIndex = 0;
            chbOldSendingType.Checked = false;
            if (cbbSmtpSecureOptions.Items.Count > 0) cbbSmtpSecureOptions.SelectedIndex = 0;
            chbUseProxy.Checked = false;
            txtProxyAddress.Text = string.Empty;
            txtProxyPort.Text = string.Empty;
            txtProxyLogin.Text = string.Empty;
            txtProxyPassword.Text = string.Empty;

            txtFtpAddress.Text = string.Empty;
            txtFtpPort.Text = string.Empty;
            txtFtpPath.Text = string.Empty;
            txtFtpLogin.Text = string.Empty;
            txtFtpPassword.Text = string.Empty;

            txtUppdAddress.Text = string.Empty;
            txtUppdPort.Text = string.Empty;
            txtUppdUser.Text = string.Empty;
            txtUppdPassword.Text = string.Empty;
            
            nudSector.Value = 1;

            if (cbbWebMethod.Items.Count > 0) cbbWebMethod.SelectedIndex = 0;
            cbbWebAuthType.SelectedIndex = 0;
            txtWebContentType.Text = string.Empty;
            txtWebUrl.Text = string.Empty;
            txtWebUser.Text = string.Empty;
            txtWebPassword.Text = string.Empty;
            txtWebResponseOk.Text = string.Empty;
            txtWebResponseFail.Text = string.Empty;
            txtWebErrorTag.Text = string.Empty;            
            cbbWebUseSign.Checked = false;    
            txtWebUsedSign.Text = string.Empty;
            // The Tag holds the selected signature Id, so it is cleared along with the text and a
            // previous transport's sign Id can't be read back on save.
            txtWebUsedSign.Tag = null;
        }
        #endregion
    }
}
