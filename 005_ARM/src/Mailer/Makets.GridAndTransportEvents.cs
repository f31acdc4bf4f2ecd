/*
 * Event handlers for the maket and transport settings form. Edits in the objects grid of the
 * selected maket are written straight to the database through Program.dbManager. Selecting a
 * transport loads its record into the form with SetToTransportForm. Add, copy, save and cancel
 * read the form back with GetFromTransportForm, write it, and refresh the tree and grid with
 * ReloadControlsTransport. The newTransportId field is set when a transport is added, is cleared
 * on save, and is checked by the type switch. DeleteNewTransport runs before a selection loads and
 * before add and cancel proceed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Mail;
using System.Windows.Forms;
using ARM;
using ARM.Properties;
using ARM.GUI;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using ESignLib;
using Common;
using ComponentFactory.Krypton.Toolkit;
using ComponentFactory.Krypton.Navigator;

namespace Mailer
{
    /// <summary>
    /// Форма настройки макетов и транспортов
    /// </summary>
    public partial class Makets : Form
    {
        /// <summary>
        /// Изменение значений объекта макета (код в макете, направление, порядковый номер)
        /// </summary>
        void GrdObjects_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            // The task comes from the selected maket row. codeInMaket is the object's code from
            // colCode, and value is the edited cell's new text, or an empty string when the cell
            // is null.
            int idTask = Convert.ToInt32(GrdMakets.CurrentRow.Cells["idtask"].Value);
            string codeInMaket = GrdObjects.CurrentRow.Cells[colCode.Name].Value.ToString(), value = GrdObjects[e.ColumnIndex, e.RowIndex].Value == null ? string.Empty : GrdObjects[e.ColumnIndex, e.RowIndex].Value.ToString();
            switch (GrdObjects.Columns[e.ColumnIndex].Name)
            {
                case "colCodeInMaket":
                    #region предупреждение о превышении допустимой длины кода в макете
                    // The allowed length depends on the database version: 255 when it compares
                    // above "4.0.1", otherwise 50. For example, a 60-character code on the older
                    // schema is cut to 50 and written back to the cell with a warning, and the cut
                    // value is what gets saved.
                    int cCodeInMaketLen = MainVar.CompareVersion(MainVar.DB_VERS, "4.0.1") > 0 ? 255 : 50;
                    if (value.Length > cCodeInMaketLen)
                    {
                        value = value.Substring(0, cCodeInMaketLen);
                        GrdObjects[e.ColumnIndex, e.RowIndex].Value = value;
                        Err.ShowError(CommonResource.cWarning + "!", string.Format(CommonResource.txtMaxLength, cCodeInMaketLen));
                    }
                    #endregion
                    int idMaket = Convert.ToInt32(GrdMakets.CurrentRow.Cells["idmaket"].Value);
                    // Only a direction of "O" counts as an outgoing maket.
                    var isOutMaket = GrdMakets.CurrentRow.Cells["direction"].Value?.ToString() == "O";
                    // A duplicate code is refused outright when the maket has no template or is
                    // not outgoing. Otherwise the user may keep it, and "No" is the default
                    // button.
                    if (Program.dbManager.CodeinmaketDuplicationCheck(idTask, codeInMaket, value))
                    {
                        if (Program.dbManager.GetMaketTemplate(idMaket) == null || !isOutMaket) // грузим новые - не создаём
                        {
                            Err.ShowError(CommonResource.cWarning + "!", CommonResource.txtMaketKodExist);
                            // Rejection restores the code the cell had before the edit.
                            GrdObjects[e.ColumnIndex, e.RowIndex].Value = cellValueBeforeEdit;
                            return;
                        }
                        else if (MessageBox.Show(this, CommonResource.txtMaketKodExist + Environment.NewLine + CommonResource.isSaveAnyway, CommonResource.cQuestion, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.No)
                        {
                            GrdObjects[e.ColumnIndex, e.RowIndex].Value = cellValueBeforeEdit;
                            return;
                        }
                    }
                    // A row tagged "FIDER" goes to the fider update, and every other tag goes to
                    // the group update.
                    if (GrdObjects.CurrentRow.Tag.ToString() == "FIDER")
                        Program.dbManager.FiderCodeinmaketChange(idTask, codeInMaket, value);
                    else
                        Program.dbManager.GroupCodeinmaketChange(idTask, codeInMaket, value);
                    break;
                case "colDirection":
                    // Here the object code is parsed as an int, while the code-in-maket branch
                    // passes it as a string.
                    int idh = Convert.ToInt32(GrdObjects.CurrentRow.Cells[colCode.Name].Value);
                    DataGridViewComboBoxCell cb = (DataGridViewComboBoxCell)GrdObjects.CurrentRow.Cells[colDirection.Name];
                    // The direction is saved as the position of the chosen value among the combo
                    // items, not as its text.
                    int index = cb.Items.IndexOf(cb.Value);
                    Program.dbManager.setSelectedDirection(idTask, idh, index);
                    break;
                case "colOrderNum":
                    // Non-numeric input only shows a warning and leaves the cell as typed. On
                    // success the original text is saved, for example "007", and the cell then
                    // shows the parsed 7. Tag "FIDER" maps to 'F', "NODE" to 'N' and any other tag
                    // to 'G'.
                    if (int.TryParse(value, out var npp))
                    {
                        string obType = GrdObjects.CurrentRow.Tag.ToString();
                        Program.dbManager.ObjectSortnumChange(idTask, codeInMaket, obType == "FIDER" ? 'F' : obType == "NODE" ? 'N' : 'G', value);
                        GrdObjects[colOrderNum.Name, e.RowIndex].Value = npp;
                    }
                    else
                        Err.ShowError(CommonResource.cWarning, CommonResource.mEnterNpp);
                    break;
                default:
                    break;
            }
        }
        #region GrdObjects_ColumnHeaderMouseClick
        /// <summary>
        /// Выбрать / снять выбор всех объектов
        /// </summary>
        private void GrdObjects_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            // Only the colChoose header toggles selection. The allObjectsSelected flag decides the
            // direction: the first click checks every row and sets the header to "v", the next
            // click clears every row and the header.
            if (GrdObjects.Columns[e.ColumnIndex].Name == colChoose.Name)
            {
                if (!allObjectsSelected)
                {
                    foreach (DataGridViewRow r in GrdObjects.Rows)
                        r.Cells[colChoose.Name].Value = true;
                    allObjectsSelected = true;
                    GrdObjects.Columns[colChoose.Name].HeaderText = "v";
                    return;
                }
                foreach (DataGridViewRow r in GrdObjects.Rows)
                    r.Cells[colChoose.Name].Value = false;
                allObjectsSelected = false;
                GrdObjects.Columns[colChoose.Name].HeaderText = string.Empty;
            }
        }
        #endregion
        /// <summary>
        /// Изменение параметра фильтра объектов
        /// </summary>
        private void txtFindObjects_TextChanged(object sender, EventArgs e)
        {
            // Every hidden row is shown again first, so each change filters from the full list. An
            // empty filter leaves all rows visible.
            string filter = txtFindObjects.Text.ToLower();
            (from DataGridViewRow r in GrdObjects.Rows where !r.Visible select r).ToList().ForEach((r) => { r.Visible = true; });
            // A row stays visible when its name contains the lowercased filter, or when the filter
            // parses as a long and the serial number starts with it. For example, "12" keeps names
            // containing "12" and serials beginning "12", while "ab" matches names only.
            if (string.IsNullOrEmpty(filter))
                return;
            (from DataGridViewRow r in GrdObjects.Rows where !((r.Cells[colName.Name].Value.ToString().ToLower().Contains(filter))
                | (long.TryParse(filter, out long serial) && r.Cells[colSerialNum.Name].Value.ToString().StartsWith(filter))) select r).ToList().ForEach((r) => { r.Visible = false; });
        }

        #region GrdTransports_CellFormatting
        /// <summary>
        /// Показать направление транспорта
        /// </summary>
        private void GrdTransports_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // Column 2 is the direction icon column. colTrDir "I" shows MSTASKIN, "O" shows
            // MSTASKOUT, and any other value shows MSTASK.
            if (e.ColumnIndex == 2)
                e.Value = GrdTransports[colTrDir.Name, e.RowIndex].Value.ToString() == "I" ? MainVar.ilConfTree.Images["MSTASKIN"] : GrdTransports[colTrDir.Name, e.RowIndex].Value.ToString() == "O" ? MainVar.ilConfTree.Images["MSTASKOUT"] : MainVar.ilConfTree.Images["MSTASK"];
        }
        #endregion

        #region Обработка событий транспорта
        /// <summary>
        /// Выбор транспорта из списка
        /// </summary>
        private void GrdTransports_SelectionChanged(object sender, EventArgs e)
        {
            // Returns when there is no current row or its id cell is empty.
            if (GrdTransports.CurrentRow == null || GrdTransports.CurrentRow.Cells[colTrId.Name].Value == null) return;
            int transId = Convert.ToInt32(GrdTransports.CurrentRow.Cells[colTrId.Name].Value);
            // When DeleteNewTransport returns true, the handler stops before the form is loaded.
            if (DeleteNewTransport(transId, true)) return;
            // The run button is enabled only when at least one ms_tasks row references this
            // transport.
            int num = ConfDM.GetNumberNE("select count(*) from ms_tasks where idtransport = {0}", transId);
            btnRunTransport.Enabled = num > 0;
            SetToTransportForm(transId);
        }

        /// <summary>
        /// Добавить транспорт
        /// </summary>
        private void btnAddTransport_Click(object sender, EventArgs e)
        {
            // DeleteNewTransport runs before a new id is taken from GetMaxInt. The record is
            // created with TranspportAccept and loaded into the form, and the tree node is renamed
            // to the new id before the reload.
            TreeNode curNode = tvTransports.SelectedNode;
            DeleteNewTransport(0, false);
            int transId = ConfDM.GetMaxInt("idtransport", "ms_transport");
            Program.dbManager.TranspportAccept();
            SetToTransportForm(transId);
            curNode.Name = transId.ToString();
            ReloadControlsTransport(curNode, transId);
            STransportInfo transInfo = GetFromTransportForm();
            // The direction follows the tree level. A level 1 node uses its own Tag, and a level 2
            // node uses its parent's Tag; "I" means receiving and anything else means sending. At
            // other levels the direction read from the form is kept.
            switch (curNode.Level)
            {
                case 1:
                    transInfo.Direction = curNode.Tag.ToString() == "I" ? TransferDirections.RECEIVING : TransferDirections.SENDING;
                    break;
                case 2:
                    transInfo.Direction = curNode.Parent.Tag.ToString() == "I" ? TransferDirections.RECEIVING : TransferDirections.SENDING;
                    curNode.Name = transId.ToString();
                    break;
                default:
                    break;
            }
            Program.dbManager.TranspportUpdate(transInfo);
            ReloadControlsTransport(curNode, transId);
            // These defaults are set on the form after the update call, so that call does not
            // carry them. newTransportId is also assigned only after the type index is set.
            rbtEmailInAttachment.Checked = true;
            cbbTransportType.SelectedIndex = 0;
            newTransportId = transId;
            txtTransportName.Focus();
        }

        /// <summary>
        /// Удалить транспорт
        /// </summary>
        private void btnDelTransport_Click(object sender, EventArgs e)
        {
            // Needs a current row and an OK confirmation. After removal, a node deeper than level
            // 1 reloads its parent, with id 0.
            if (GrdTransports.CurrentRow == null) return;
            if (MessageBox.Show(this, CommonResource.isDelTransport, CommonResource.cDelete, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel)
                return;
            TreeNode curNode = tvTransports.SelectedNode;
            int transId = Convert.ToInt32(GrdTransports.CurrentRow.Cells[colTrId.Name].Value);
            string transName = GrdTransports.CurrentRow.Cells[colTrName.Name].Value.ToString();
            Program.dbManager.TransportRemove(transId);
            MainVar.ToDbLog(MainVar.DbLogMessageType.DeleteMaketTransport, transId, string.Format(CommonResource.logDeleteMaketTransport, transName));
            ReloadControlsTransport(curNode.Level > 1 ? curNode.Parent : curNode, 0);
        }
        #endregion

        #region btnRunTransport_Click
        /// <summary>
        /// Обработка нажатия на кнопку "Выполнить транспорт"
        /// </summary>
        private void btnRunTransport_Click(object sender, EventArgs e)
        {
            int transId;
            if (GrdTransports.CurrentRow == null) return;
            transId = Convert.ToInt32(GrdTransports.CurrentRow.Cells[colTrId.Name].Value);
            STransportInfo tranRec = Program.dbManager.GetTransportRecord(transId);
            // The transport's own MailerSector is checked only when MAILERSTATE is "1" and
            // MANUAL_MAIL_1_SECTOR is not "1"; otherwise sector 1 is checked. For example, "1",
            // "0" and sector 3 checks sector 3. A stopped mailer only produces a warning, and the
            // run continues.
            bool mailNeedsOwnSector = MainVar.GetParamStrV2("MAILERSTATE", "0") == "1";
            bool manualMailSector = MainVar.GetParamStrV2("MANUAL_MAIL_1_SECTOR", "1") == "1";
            if (!MainVar.MailerWorking((!mailNeedsOwnSector) || manualMailSector ? 1 : tranRec.MailerSector))
                Err.ShowError(CommonResource.cWarning + "!", CommonResource.logMaketServNotRun);

            bool useTransport = false;
            bool showMaket = false;
            bool dataFix = false;
            DateTime dtEnd = DateTime.MinValue;
            // Only sending transports ask for a date range. A receiving transport keeps no
            // transport use, no maket display and one day. A dialog result with Dt equal to
            // MinValue means cancel. The chosen options are stored in Config for the next run.
            if (tranRec.Direction == TransferDirections.SENDING)
            {
                ManualDateSelection mds = QDateF.SelectDate(immediatelyReportTime, Config.Instance.MaketsRunUseTransportChecked,
                    Config.Instance.MaketsRunShowMaketBodyChecked, false, true);
                if (mds.Dt != DateTime.MinValue)
                {
                    immediatelyReportTime = mds.Dt;
                    Config.Instance.MaketsRunUseTransportChecked = mds.UseTransport;
                    Config.Instance.MaketsRunShowMaketBodyChecked = mds.ShowMaket;
                    Config.Instance.Save();
                }
                else
                    return;

                useTransport = mds.UseTransport;
                showMaket = mds.ShowMaket;
                dtEnd = mds.DtEnd;
                dataFix = mds.DataFix;
            }
            // An unset end falls back to the start, so the loop below runs once.
            if (dtEnd == DateTime.MinValue) dtEnd = immediatelyReportTime;
            var idReqs = new List<int>();
            // One request is made per calendar day, inclusive, each dated at midnight. A start on
            // one day and an end two days later gives three requests.
            for (DateTime dt = immediatelyReportTime.Date; dt <= dtEnd.Date; dt = dt.AddDays(1))
            {
                // Old SpecLog entries for the new id are deleted before the insert. The parameter
                // string is "transport|useTransport|dataFix", so transport 7 with transport use on
                // and fixing off gives '7|1|0'. A failed insert or an id of 0 stops with a
                // warning.
                int idReq = ConfDM.GetMaxInt("idrequest", "ms_remoterequest");
                idReqs.Add(idReq);
                SpecLog.DeleteOldFromDB(TaskType.MAKET, idReq);
                var qry = $"INSERT INTO ms_remoterequest VALUES ({idReq}, {MainVar.SqlNow()}, 1, '{transId}|{(useTransport ? 1 : 0)}|{(dataFix ? 1 : 0)}', {MainVar.DateToDateTimeFormat(dt.Date)}, 0)";
                if (!ConfDM.ExecCommand(qry) || idReq == 0)
                {
                    Err.ShowError(CommonResource.cWarning + "!", CommonResource.lorSendNewTask);
                    return;
                }
            }
            RunLog runLog = new RunLog(idReqs, true);
            // The single & always shows the run log. Sessions are queried only when it returns OK
            // and maket display was chosen.
            if (runLog.ShowDialog(this) == DialogResult.OK & showMaket)
            {
                // Collects each distinct log session for these requests: log rows whose val is the
                // request id, with idports -13 or idapp 106, message types 12 or 13, logged after
                // the request, for requests with isdone 1 or 2. TResultList gets the session and
                // whether isdone is 1.
                string qrySessions = $@"
SELECT l.idsession, r.isdone
FROM ms_remoterequest r, d_log l
WHERE r.idrequest = l.val AND (l.idports = -13 OR l.idapp = 106) AND l.idtypemes in (12,13) AND l.dt > r.dtrequest AND r.isdone in (1,2) AND r.idrequest in ({String.Join(",", idReqs.Select((r) => r.ToString()).ToArray())})
GROUP BY l.idsession, r.isdone";
                var sessions = MainVar.localDM.ExecQryNE(qrySessions).Rows.Cast<DataRow>().Select((r) =>
                    new TResultList(r["idsession"].ToString(), Convert.ToInt32(r["isdone"]) == 1)
                ).ToList();
                if (sessions.Count > 0)
                {
                    WShowMaket wShowMaket = new WShowMaket(sessions);
                    wShowMaket.ShowDialog(this);
                }
            }
            // Every created request is passed to DeleteRequest whatever the dialog result was.
            idReqs.ForEach((r) => DeleteRequest(r, true));
        }
        #endregion

        #region btnCopyTransport_Click
        /// <summary>
        /// Копирование транспорта
        /// </summary>
        private void btnCopyTransport_Click(object sender, EventArgs e)
        {
            // The copy takes the form as it is now, including unsaved edits, under a new id from
            // GetMaxInt. The first reload uses a throwaway node named after the transport. A
            // selected node deeper than level 1 is then renamed to the new id and reloaded.
            if (GrdTransports.CurrentRow == null) return;
            TreeNode curNode = tvTransports.SelectedNode;
            STransportInfo transInfo = GetFromTransportForm();
            transInfo.TransportId = ConfDM.GetMaxInt("idtransport", "ms_transport");
            Program.dbManager.TranspportAccept();
            Program.dbManager.TranspportUpdate(transInfo);
            ReloadControlsTransport(new TreeNode(transInfo.TransportName), transInfo.TransportId);
            if (curNode.Level > 1)
                curNode.Name = transInfo.TransportId.ToString();
            ReloadControlsTransport(curNode, transInfo.TransportId);
            txtTransportName.Focus();
        }
        #endregion


        /// <summary>
        /// Смена типа транспорта
        /// </summary>
        private void cbbTransportType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Every type group box, and the preset box, is hidden first, and direction is
            // re-enabled. Each branch then shows only its own group, docked to fill.
            grbEmail.Visible = grbFtp.Visible = grbUPPD.Visible = grbWebAPI.Visible = false;
            grbDirection.Enabled = true;
            grbWebPreinstalled.Visible = false;
            GroupBox type = null;
            switch ((TransportType)cbbTransportType.SelectedIndex)
            {
                case TransportType.ByEmail:
                    type = grbEmail;
                    break;
                case TransportType.ByFTP:
                    type = grbFtp;
                    break;
                case TransportType.ByUPPD:
                    type = grbUPPD;
                    break;
                case TransportType.ByWebAPI:
                    // For a newly added transport, the first preset menu item is clicked to
                    // prefill the Web API fields. The auth handler is detached and then attached
                    // so it is subscribed exactly once, however often this branch runs. It is then
                    // called directly to set the credential fields. The group title is taken from
                    // item 4.
                    if (newTransportId > 0 && cmsWebPreinstalled.Items.Count > 0)
                        cmsWebPreinstalled.Items[0].PerformClick();

                    grbDirection.Enabled = false;
                    grbWebPreinstalled.Visible = true;
                    lblWebMethod.Visible = cbbWebMethod.Visible = lblWebContentType.Visible = txtWebContentType.Visible = grbWebSign.Visible = grbWebResponse.Visible = lblWebAuthType.Visible = cbbWebAuthType.Visible = grdUrlParams.Visible = true;
                    cbbWebAuthType.SelectedIndexChanged -= cbbWebAuthType_SelectedIndexChanged;
                    cbbWebAuthType.SelectedIndexChanged += cbbWebAuthType_SelectedIndexChanged;
                    cbbWebAuthType_SelectedIndexChanged(cbbWebAuthType, EventArgs.Empty);
                    type = grbWebAPI;
                    type.Text = cbbTransportType.Items[4].ToString();
                    break;
                case TransportType.GarPok:
                    // Shares grbWebAPI with the Web API type but hides its web-specific controls.
                    // The auth handler is detached, so user and password stay enabled whatever the
                    // auth type. The title is taken from item 5.
                    grbDirection.Enabled = false;
                    lblWebMethod.Visible = cbbWebMethod.Visible = lblWebContentType.Visible = txtWebContentType.Visible = grbWebSign.Visible = grbWebResponse.Visible = lblWebAuthType.Visible = cbbWebAuthType.Visible = grdUrlParams.Visible = false;
                    cbbWebAuthType.SelectedIndexChanged -= cbbWebAuthType_SelectedIndexChanged;
                    txtWebUser.Enabled = txtWebPassword.Enabled = true;
                    type = grbWebAPI;
                    type.Text = cbbTransportType.Items[5].ToString();
                    break;
                default:
                    break;
            }
            if (type != null)
            {
                type.Visible = true;
                type.Dock = DockStyle.Fill;
            }
        }
        #region btnInBox_Click / btnOutBox_Click
        /// <summary>
        /// Выбрать папку входящих сообщений
        /// </summary>
        private void btnInBox_Click(object sender, EventArgs e)
        {
            // The dialog opens at the current path when one is set, and the text changes only on
            // OK.
            FolderBrowserDialog fbd = new FolderBrowserDialog();
            if (!string.IsNullOrEmpty(txtInBox.Text)) fbd.SelectedPath = txtInBox.Text;
            if (fbd.ShowDialog(this) == DialogResult.OK)
                txtInBox.Text = fbd.SelectedPath;
        }

        /// <summary>
        /// Выбрать папку исходящих сообщений
        /// </summary>
        private void btnOutBox_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog fbd = new FolderBrowserDialog();
            if (!string.IsNullOrEmpty(txtOutBox.Text)) fbd.SelectedPath = txtOutBox.Text;
            if (fbd.ShowDialog(this) == DialogResult.OK)
                txtOutBox.Text = fbd.SelectedPath;
        }
        #endregion

        /// <summary>
        /// Смена регулярности выполнения транспорта
        /// </summary>
        private void cbbPeriodity_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index 3 enables the weekday panel, and leaving it clears all seven day boxes. Index
            // 4 shows the day-of-month field and its label.
            panDays.Enabled = cbbPeriodity.SelectedIndex == 3;
            if (!panDays.Enabled)
                chbSaturday.Checked = chbSunday.Checked = chbFriday.Checked = chbThursday.Checked = chbWednesday.Checked = chbTuesday.Checked = chbMonday.Checked = false;
            nudMonthDay.Visible = cbbPeriodity.SelectedIndex == 4;
            lblMonthDay.Visible = cbbPeriodity.SelectedIndex == 4;
        }
        /// <summary>
        /// Смена режима выполнения транспорта бесконечно
        /// </summary>
        private void chbContinuously_CheckedChanged(object sender, EventArgs e)
        {
            // Continuous mode disables the retry count and its label.
            nudRetryNumb.Enabled = lblRetryNumb.Enabled = !chbContinuously.Checked;
        }

        #region btnAddEdit_Click
        /// <summary>
        /// Добавить/изменить настройки выбранного транспорта
        /// </summary>
        private void btnAddEdit_Click(object sender, EventArgs e)
        {
            // The name for the log is read from the grid before the update, so a renamed transport
            // is logged under its previous name. Clearing newTransportId ends the new-transport
            // state set by the add handler.
            if (GrdTransports.CurrentRow == null) return;
            TreeNode curNode = tvTransports.SelectedNode;
            int transId = Convert.ToInt32(GrdTransports.CurrentRow.Cells[colTrId.Name].Value);
            string transName = GrdTransports.CurrentRow.Cells[colTrName.Name].Value.ToString();
            Program.dbManager.TranspportUpdate(GetFromTransportForm());
            newTransportId = 0;
            MainVar.ToDbLog(MainVar.DbLogMessageType.EditMaketTransport, transId, string.Format(CommonResource.logEditMaketTransport, transName));
            ReloadControlsTransport(curNode, transId);
        }
        #endregion

        /// <summary>
        /// Отмена добавления транспорта
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            if (GrdTransports.CurrentRow == null) return;
            TreeNode curNode = tvTransports.SelectedNode;
            // The id is read only after DeleteNewTransport runs, so it reflects the grid's current
            // row at that point.
            DeleteNewTransport(0, false);
            int transId = Convert.ToInt32(GrdTransports.CurrentRow.Cells[colTrId.Name].Value);
            ReloadControlsTransport(curNode, transId);
        }

        /// <summary>
        /// Sends a test mail through the transport as the form holds it, to its own sender's
        /// address, and shows beside the button whether it went.
        /// </summary>
        private void btnTestEmail_Click(object sender, EventArgs e)
        {
            // Uses the unsaved form values. The recipient is the trimmed sender address. The body
            // carries the current time in MainVar.cDTime format, and no attachments are passed.
            if (GrdTransports.CurrentRow == null) return;
            string address = txtEmailSender.Text.Trim();
            STransportInfo transport = GetFromTransportForm();
            var task = new MailTaskRecord
            {
                EmailAddressList = address,
                EmailSubject = CommonResource.btTestEmail + " - " + transport.TransportName,
                EmailBodyText = CommonResource.btTestEmail + " " + DateTime.Now.ToString(MainVar.cDTime)
            };
            Cursor = Cursors.WaitCursor;
            bool sent = new MailServ.Sender(transport.TransportId).Sending(transport, task, task.EmailBodyText, null);
            Cursor = Cursors.Default;
            lblTestEmail.Text = sent ? CommonResource.logCheckEmailOK : CommonResource.logCheckEmailBad;
            lblTestEmail.ForeColor = sent ? System.Drawing.Color.DarkGreen : System.Drawing.Color.Red;
        }

        /// <summary>
        /// Запрет ввода нецифровых символов
        /// </summary>
        private void txtNumeric_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Control characters pass so that Backspace still works; every other non-digit key is
            // swallowed.
            if (!Char.IsControl(e.KeyChar) && !Char.IsDigit(e.KeyChar))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// One handler serves both FTP fields and uses sender to show the matching example label
        /// while that field has focus.
        /// </summary>
        private void txtFtp_Enter(object sender, EventArgs e)
        {
            if (sender == txtFtpAddress)
                lblFtpAddressExample.Visible = true;
            else if (sender == txtFtpPath)
                lblFtpPathExample.Visible = true;
        }

        /// <summary>
        /// Hides the example label of whichever FTP field lost focus.
        /// </summary>
        private void txtFtp_Leave(object sender, EventArgs e)
        {
            if (sender == txtFtpAddress)
                lblFtpAddressExample.Visible = false;
            else if (sender == txtFtpPath)
                lblFtpPathExample.Visible = false;
        }

        /// <summary>
        /// Retitles the shared mail-receiving group box as POP3, padded with spaces.
        /// </summary>
        private void krbPOP_CheckedChanged(object sender, EventArgs e)
        {
            grbPOP3.Text = " " + CommonResource.txtPOP3 + " ";
        }
        /// <summary>
        /// Retitles the same group box as IMAP.
        /// </summary>
        private void krbIMAP_CheckedChanged(object sender, EventArgs e)
        {
            grbPOP3.Text = " " + CommonResource.txtIMAP + " ";
        }

        /// <summary>
        /// Times are compared as hours plus minutes/100 in decimal, so 9:30 is 9.30 and 10:05 is
        /// 10.05. When the start passes the finish, the changed control steps back by one. For
        /// example, with a finish of 10:00, raising the start hour to 11 gives 11.00 &gt; 10.00,
        /// and the hour returns to 10.
        /// </summary>
        private void StartTimesCheck(object sender, EventArgs e)
        {
            if (nudStartHours.Value + nudStartMinutes.Value / 100 > nudFinishHours.Value + nudFinishMinutes.Value / 100)
            {
                ((KryptonNumericUpDown)sender).Value--;
            }
        }

        /// <summary>
        /// This is the mirror check for finish controls: a finish that falls below the start is
        /// stepped up by one.
        /// </summary>
        private void FinishTimesCheck(object sender, EventArgs e)
        {
            if (nudStartHours.Value + nudStartMinutes.Value / 100 > nudFinishHours.Value + nudFinishMinutes.Value / 100)
            {
                ((KryptonNumericUpDown)sender).Value++;
            }
        }

        private void nudRetryNumb_ValueChanged(object sender, EventArgs e)
        {
            // Runs once: while Minimum is still at most 0, a value from 1 to 31 raises Minimum to
            // 1, sets the border to Color2 with width -1, and enables the save button. After that
            // the first condition no longer holds.
            if (nudRetryNumb.Minimum <= 0 && nudRetryNumb.Value > 0 && nudRetryNumb.Value <= 31)
            {
                nudRetryNumb.Minimum = 1;
                nudRetryNumb.StateCommon.Border.Color1 = nudRetryNumb.StateCommon.Border.Color2;
                nudRetryNumb.StateCommon.Border.Width = -1;
                btnAddEdit.Enabled = true;
            }
        }

        private void txtWebUrl_TextChanged(object sender, EventArgs e)
        {
            string url = txtWebUrl.Text;
            if (!url.ToLower().Contains("http://") && !url.ToLower().Contains("https://"))
                url = $"http://{url}";
            try
            {
                var uri = new Uri(url);
                var urlParams = System.Web.HttpUtility.ParseQueryString(uri.Query);
                grdUrlParams.DataSource = urlParams.Count == 0 ? null : urlParams.AllKeys.Select(k => new
                {
                    ParamName = k,
                    ParamValue = urlParams[k]
                }).Where(p => !string.IsNullOrEmpty(p.ParamName) && !string.IsNullOrEmpty(p.ParamValue)).ToList();
            }
            catch
            {
                grdUrlParams.DataSource = null;
            }
            // The parameter grid shows only for type index 4 and when it has rows.
            grdUrlParams.Visible = cbbTransportType.SelectedIndex == 4 && grdUrlParams.Rows.Count > 0;
        }

        private void btnWebPreinstalled_Click(object sender, EventArgs e)
        {
            // Opens the button's preset drop-down menu.
            btnWebPreinstalled.PerformDropDown();
        }

        /// <summary>
        /// Предустановленные настройки для транспорта WebApi
        /// </summary>
        private void CmsWebPreistalled_ItemClick(object sender, EventArgs e)
        {
            // The item's Tag is split on "||" and read by position: method, content type, URL,
            // auth type as an int, OK response, fail response and error tag.
            string[] settings = ClassExtentions.SplitRemoveEmpty(((ToolStripItem)sender).Tag.ToString(), new string[] { "||" });
            cbbWebMethod.SelectedValue = settings[0];
            txtWebContentType.Text = settings[1];
            txtWebUrl.Text = settings[2];
            cbbWebAuthType.SelectedValue = Convert.ToInt32(settings[3]);
            txtWebResponseOk.Text = settings[4];
            txtWebResponseFail.Text = settings[5];
            txtWebErrorTag.Text = settings[6];
        }

        private void sortBtnTransports_BtnSortClickEvent(object sender, EventArgs e)
        {
            TreeNode curNode = tvTransports.SelectedNode;
            // With no current row, Convert.ToInt32 of null gives 0.
            int transId = Convert.ToInt32(GrdTransports.CurrentRow?.Cells[colTrId.Name].Value);
            ReloadControlsTransport(curNode, transId);
        }

        private void cbbWebAuthType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Auth index 0 disables user and password, and any other index enables them.
            txtWebUser.Enabled = txtWebPassword.Enabled = cbbWebAuthType.SelectedIndex > 0;
        }

        private void cbbWebUseSign_CheckedChanged(object sender, EventArgs e)
        {
            // The signature field and its select button follow the checkbox.
            txtWebUsedSign.Enabled = btnWebSelectSign.Enabled = cbbWebUseSign.Checked;
        }
    }
}
