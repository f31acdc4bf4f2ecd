using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Data;
using ARM.GUI;
using ARM.Properties;
using System.Net;
using ComponentFactory.Krypton.Toolkit;
using Common;
using ARM;
using PelleLia;
using TransportType = Common.TransportType;

namespace Mailer
{
    public partial class Makets : Form
    {
		/// <summary>
		/// Тоглит выч колонки направладения
		/// </summary>
		/// <param name="isDonbass"></param>
		private void CheckDirectionColumn(bool isDonbass)
		{
			this.GrdObjects.Columns["colDirection"].Visible = isDonbass;
		}

		/// <summary>
        /// Сохранение положения разделителей экрана
        /// </summary>
        private void SaveFormParams()
        {
            Config.Instance.MaketsSpliterDist = spMainCont.SplitterDistance;
            Config.Instance.MaketsRightMaketsSpliterDist = spRightMakets.SplitterDistance;
            MainVar.SaveGridColumnsWidth("Makets_GrdMaket", GrdMakets);
            MainVar.SaveGridColumnsWidth("Makets_GrdObject", GrdObjects);
            MainVar.SaveGridColumnsWidth("Makets_GrdTransport", GrdTransports);
            Config.Instance.MaketsTreeModeIndex = cbbMaketsTreeMode.SelectedIndex;
            Config.Instance.MaketsTreeSortOrder = (int)sortBtn.SortOrder;
            Config.Instance.TransportsTreeSortOrder = (int)sortBtnTransports.SortOrder;
            Config.Instance.Save();
        }

        private void LoadFormParams()
        {
            // A saved distance of 0 means none was stored, and the designer value stays.
            if (Config.Instance.MaketsSpliterDist != 0)
                spMainCont.SplitterDistance = Config.Instance.MaketsSpliterDist;

            if (Config.Instance.MaketsRightMaketsSpliterDist != 0)
                spRightMakets.SplitterDistance = Config.Instance.MaketsRightMaketsSpliterDist;

            MainVar.RestoreGridColumnsWidth("Makets_GrdMaket", GrdMakets);
            MainVar.RestoreGridColumnsWidth("Makets_GrdObject", GrdObjects);
            MainVar.RestoreGridColumnsWidth("Makets_GrdTransport", GrdTransports);

            sortBtn.SortOrder = (TreeSortOrder)Config.Instance.MaketsTreeSortOrder;

            sortBtnTransports.SortOrder = (TreeSortOrder)Config.Instance.TransportsTreeSortOrder;
            // A stored index of -1 means no mode was saved, and mode 3 is used, the folder view
            // that allows folder editing.
            cbbMaketsTreeMode.SelectedIndex = Config.Instance.MaketsTreeModeIndex == -1 ? 3 : Config.Instance.MaketsTreeModeIndex;
        }

        private string GetFiderPath(int fiderId)
        {
            string sql = string.Format("SELECT {0}fgetfiderpath({1}, 0) as pathfider{2}", MainVar.FuncPrefix, fiderId, MainVar.OraDual);
            return ConfDM.GetString(sql);
        }

        /// <summary>
        /// Загрузка кодовых страниц
        /// </summary>
        private void LoadCodepages()
        {
            cbbEmailCodepage.ValueMember = "Key";
            cbbEmailCodepage.DisplayMember = "Value";
            cbbEmailCodepage.DataSource = new BindingSource(this.CodePages, null);
        }

        /// <summary>
        /// Загрузка опций защищенности
        /// </summary>
        /// <param name="cbb"></param>
        private void LoadSecureOptions(KryptonComboBox cbb)
        {
            cbb.ValueMember = "Key";
            cbb.DisplayMember = "Value";
            // Without secure options enabled, only the options with keys 0 and 2 are offered.
            cbb.DataSource = new BindingSource(MainVar.SecureOptionsList
                .Where(o => Program.dbManager.IsSecureOptions || o.Key == 0 || o.Key == 2).ToList(), null);
        }

        /// <summary>
        /// Загрузка списка методов доступа к веб-серверу
        /// </summary>
        private void LoadWebMethods()
        {
            var fieldInfos = typeof(WebMethodType).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
            cbbWebMethod.DisplayMember = "Key";
            cbbWebMethod.ValueMember = "Value";
            // The list is built from the enum's public static fields, so the shown name is the
            // member name and the value is its text form.
            cbbWebMethod.DataSource = new BindingSource(fieldInfos.ToDictionary(f => f.Name, f => f.GetValue(null).ToString()), null);
        }

        private void LoadWebPreinstalled()
        {
            var sql = "SELECT val, name_param FROM sp_list WHERE denom LIKE 'WEB_TRANSPORT_%'";
            foreach (DataRow r in ConfDM.ExecQryNE(sql).Rows)
            {
                var item = cmsWebPreinstalled.Items.Add(r["name_param"].ToString());
                item.Tag = r["val"].ToString();
                item.Click += CmsWebPreistalled_ItemClick;
            }
        }

        /// <summary>
        /// Проверка разрешен ли запуск макета выборочно по датам
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private bool IsAutoreadMaket(int id)
        {
            string sql = @"
SELECT count(*)
FROM ms_tasks
WHERE (idmaket IN (SELECT idmaket FROM ms_template WHERE templatemaket like '%<Autoread%') OR idmaket IN (1, 6, 7, 30818)) AND idtask = {0}";

            // Returns true when the task's template contains an Autoread tag or its template id is
            // in the fixed list.
            return ConfDM.GetNumberNE(sql, id) > 0;
        }

        /// <summary>
        /// Запуск на отпарвку или прием макета или группы макетов
        /// </summary>
        /// <param name="ids">Идентификаторы задач</param>
        /// <param name="groupSend">Признак группового запуска</param>
        private void RunMakets(List<int> ids, bool groupSend)
        {
            // Tasks are loaded as of the current moment; in a group run only the sending tasks are
            // kept, so receiving tasks in a selected folder are skipped without notice.
            var tasks = ids.Select(id => Program.dbManager.GetTaskById(id, DateTime.Now))
                .Where(t => groupSend ? t.Direct == TransferDirections.SENDING : true).ToList();
            if (tasks.Count == 0)
                return;
            // The transport filter is built from the kept tasks' transport ids joined by ", ", for
            // example tasks on transports 5 and 9 give "idtransport in (5, 9)".
            var transports = Program.dbManager.GetTransportBy(string.Format("idtransport in ({0})", string.Join(", ", tasks.Select(t => t.TransportId.ToString()))));
            List<STransportInfo> trList = transports == null ? null : transports.Cast<STransportInfo>().ToList();
            bool useSectors = MainVar.GetParamStrV2("USE_MAILER_SECTORS", "0") == "1";
            bool manualFirstSector = MainVar.GetParamStrV2("MANUAL_MAIL_1_SECTOR", "1") == "1";

            //1.	Проверка, что «Сервер макетов» запущен (для всех используемых секторов)
            if (!useSectors | manualFirstSector || trList == null || trList.All(t => t.MailerSector <= 1))
            {
                if (!(MainVar.MailerWorking(1)))
                {
                    Err.ShowError(CommonResource.cWarning + "!", CommonResource.logMaketServNotRun);
                    return;
                }
            }
            else if (trList != null)
            {
                // Each distinct sector used by the chosen transports must have a running service;
                // one stopped sector cancels the whole run.
                if (trList.Select(tr => tr.MailerSector).Distinct().ToList().Any(s => !MainVar.MailerWorking(s)))
                {
                    Err.ShowError(CommonResource.cWarning + "!", string.Format(CommonResource.logManualMaketNotFirstSector, CommonResource.cMakets.ToLower()));
                    return;
                }
            }

            // A task record with no name and all ids at zero is treated as not found, and the run
            // stops quietly.
            if (tasks.Count == 0 || String.IsNullOrEmpty(tasks.First().TaskName) && tasks.First().TaskId == 0 && tasks.First().MaketId == 0 && tasks.First().TransportId == 0)
                return;

            //2.	При ручном запуске отправляемого или получаемого макета осуществляется запрос подтверждения запуска (ссылка) 
            if (!groupSend && tasks.FirstOrDefault().Direct == TransferDirections.RECEIVING && MessageBox.Show(this, CommonResource.isRunMaket, CommonResource.logReceiveMaket, MessageBoxButtons.OKCancel) != DialogResult.OK)
                return;

            //3.	При ручном запуске отправляемого макета осуществляется запрос даты отправки (окно 2-й ряд).
            bool useTransport = false,
                 showMaket = false,
                 dataFix = false;
            int idClassMaket = 0;
            DateTime dtEnd = DateTime.MinValue;
            bool isModify = false;
            bool maket768= false;
            if (!groupSend && tasks.FirstOrDefault().Direct == TransferDirections.SENDING)
            {
                var task = tasks.FirstOrDefault();
                var maketName = tasks.First().MaketName;
                idClassMaket = ConfDM.GetNumber("SELECT idclass FROM ms_maket WHERE idmaket = {0}", task.MaketId);

                // This flag is worked out only for a single sending task and is passed on to the
                // date dialog; group runs always pass false.
                maket768 = task.MaketId == 30817 || task.MaketId == 30917 || Program.dbManager.GetTransportRecord(task.TransportId).TransportType == TransportType.ByUPPD || idClassMaket == 4 ||
                    (idClassMaket == 1 && (maketName.Contains("30817") || maketName.Contains("30917")));
            }

            // Sending tasks and group runs need a start date; cancelling the dialog (a minimum
            // date) stops the run before any request is written.
            if (groupSend || tasks.FirstOrDefault().Direct == TransferDirections.SENDING)
            {
                ManualDateSelection mds =
                 QDateF.SelectDate(immediatelyReportTime, Config.Instance.MaketsRunUseTransportChecked, Config.Instance.MaketsRunShowMaketBodyChecked, maket768, !groupSend);
                if (mds.Dt != DateTime.MinValue)
                {
                    // The chosen date is kept in the form field, so the next run opens the dialog
                    // on the same date.
                    immediatelyReportTime = mds.Dt;
                    useTransport = mds.UseTransport;
                    showMaket = mds.ShowMaket;
                    isModify = mds.IsModify;
                    dataFix = mds.DataFix;
                    dtEnd = mds.DtEnd;

                    // Only the transport and show-body checkboxes are remembered in the config;
                    // the modify and fix choices reset each time.
                    Config.Instance.MaketsRunUseTransportChecked = mds.UseTransport;
                    Config.Instance.MaketsRunShowMaketBodyChecked = mds.ShowMaket;
                    Config.Instance.Save();
                }
                else
                    return;
            }

            // With no end date the range is a single day, the start date.
            if (dtEnd == DateTime.MinValue)
                dtEnd = immediatelyReportTime;

            var reqIds = new List<int>();
            foreach (MailTaskRecord task in tasks)
            {
                // The class is read again for every task, since a group run can mix templates of
                // different classes.
                idClassMaket = ConfDM.GetNumber("SELECT idclass FROM ms_maket WHERE idmaket = {0}", task.MaketId);

                if (isModify)
                {
                    // Modify mode clears the whole manual-data table before each task, so data
                    // left from an earlier task or run is not reused.
                    ConfDM.ExecCommand("DELETE FROM ms_datamanual");
                    var reqId = ConfDM.GetMaxInt("idrequest", "ms_remoterequest");
                    // The preparing request uses command 7 for class 4 and 5 otherwise; its
                    // addinfo is "task|transport|fix", for example "42|1|0".
                    string sql = string.Format("INSERT INTO ms_remoterequest (idrequest, dtrequest, command, addinfo, dtdata, isdone) VALUES ({0}, {1}, {2}, '{3}', {4}, 0)",
                        reqId, MainVar.SqlNow(), idClassMaket == 4 ? 7 : 5, task.TaskId + "|" + (useTransport ? 1 : 0) + "|" + (dataFix ? 1 : 0), MainVar.DateToDateTimeFormat(immediatelyReportTime.Date));
                    if (!ConfDM.ExecCommand(sql) || reqId == 0)
                        Err.ShowError(CommonResource.cWarning + "!", CommonResource.logSendTask);
                    
                    RunLog frm = new RunLog(new List<int> { reqId }, true);
                    var res = frm.ShowDialog(this);
                    // The preparing request is removed after its log window closes, before the
                    // user's answer is checked, so a cancel leaves no request behind.
                    DeleteRequest(reqId);
                    if (res != DialogResult.OK)
                        return;

                    ModifyTask mod = new ModifyTask(ConfDM, task.TaskId);
                    if (mod.ShowDialog(this) != DialogResult.OK)
                        return;
                }

                // One request is queued per calendar day, both ends included; 3 to 5 of a month
                // gives three requests.
                for (var d = immediatelyReportTime.Date; d <= dtEnd.Date; d = d.AddDays(1))
                {
                    var reqId = ConfDM.GetMaxInt("idrequest", "ms_remoterequest");
                    reqIds.Add(reqId);

                    // Old service log entries tied to this request id are cleared first, so the
                    // run log shows only this run.
                    Common.SpecLog.DeleteOldFromDB(TaskType.RemoteRequest, reqId); // Очистить записи журнала работы п/с для заданий по запросу пользователя
                    
                    // The row is inserted without column names, so the value order must match the
                    // table's column order. The command is 8 for class 4 and 6 otherwise in modify
                    // mode, 0 for a plain run.
                    string sql = string.Format("INSERT INTO ms_remoterequest VALUES ({0}, {1}, {2}, '{3}', {4}, 0)",
                        reqId, MainVar.cDB_TYPE == "MS" ? "getdate()" : "current_timestamp",
                        isModify ? idClassMaket == 4 ? 8 : 6 : 0,
                        task.TaskId + "|" + (useTransport ? 1 : 0),
                        MainVar.DateToDateTimeFormat(d.Date));

                    // A failed insert only warns; the id is already in the list and is still shown
                    // in the run log and deleted at the end.
                    if (!ConfDM.ExecCommand(sql) || reqId == 0)
                        Err.ShowError(CommonResource.cWarning + "!", CommonResource.logNewSendTask);
                }
            }

            RunLog runLogFrm = new RunLog(reqIds, true);
            // The non-short-circuit "&" means the dialog is always shown; the results are then
            // read only when it returns OK and the body was asked for.
            if (runLogFrm.ShowDialog(this) == DialogResult.OK & showMaket)
            {
                string sql = string.Format(@"SELECT addinfo, isdone FROM ms_remoterequest WHERE isdone in (1, 2) AND idrequest in ({0})", String.Join(", ", reqIds.Select(r => r.ToString())));
                // Only finished requests (state 1 or 2) are read; addinfo holds a comma list of
                // files, and state 1 marks each entry's flag as true.
                var res = ARM.MainVar.localDM.ExecQryNE(sql).Rows.Cast<DataRow>().Select(r => new { AddInfo = r["addinfo"].ToString(), idrequest = Convert.ToInt32(r["isdone"]) }).
                    SelectMany(r => r.AddInfo.SplitRemoveEmpty(",").Select(row => new TResultList(row, r.idrequest == 1))).ToList();

                // When any entry holds "|", the results are taken from the log session ids instead
                // of the file names.
                if (res.Any(r => r.FileName.Contains("|")))
                {
                    sql = string.Format(@"
SELECT l.idsession, r.isdone
FROM ms_remoterequest r, d_log l
WHERE r.idrequest = l.val AND (l.idports = -13 OR l.idapp = {0}) AND l.idtypemes in (12, 13) AND l.dt > r.dtrequest AND r.isdone in (1, 2) AND r.idrequest in ({1})
GROUP BY l.idsession, r.isdone", 106, string.Join(",", reqIds.Select(r => r.ToString()).ToArray()));
                    res = ARM.MainVar.localDM.ExecQryNE(sql).Rows.Cast<DataRow>().Select(r => new TResultList(r["idsession"].ToString(), Convert.ToInt32(r["isdone"]) == 1)).ToList();
                }

                if (res.Count > 0)
                {
                    WShowMaket frm = new WShowMaket(res);
                    frm.ShowDialog(this);
                }
            }

            // Every queued request is deleted after the run, whatever the dialog result was.
            reqIds.ForEach(r => DeleteRequest(r, true));
        }

        /// <summary>
        /// Удаление ТС
        /// </summary>
        /// <param name="trId"></param>
        /// <returns></returns>
        private bool DeleteNewTransport(int trId, bool clearForm)
        {
            // Only a transport created on this screen and not yet saved, tracked by its positive
            // id, is removed; otherwise nothing changes and false is returned.
            if (newTransportId > 0)
            {
                Program.dbManager.TransportRemove(newTransportId);
                if (clearForm)
                    ClearTransportForm();
                // The id is reset to 0 before the tree reloads, so a second call does nothing.
                newTransportId = 0;
                ReloadControlsTransport(tvTransports.SelectedNode, trId);
                return true;
            }
            return false;
        }
        #region EventHandlers

        /// <summary>
        /// Form Load
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Makets_Load(object sender, EventArgs e)
        {
            this.colDirection.Items[0] = CommonResource.cDirectionAll;

            // The filter index is set before the handler is attached, so setting the default does
            // not fire a reload.
            cbbMaketsFilter.SelectedIndex = 0;
            cbbMaketsFilter.SelectedIndexChanged += this.cbbMaketsFilter_SelectedIndexChanged;

            // Called directly so that the right-hand panel matches the selected tab before the
            // layout is restored.
            TCTree_SelectedIndexChanged(this, null);

            // The layout must load before the trees and filters are built; the mode index it
            // restores triggers the tree reload.
            LoadFormParams();
            LoadCodepages();
            LoadTreeTransports();
            LoadSecureOptions(cbbPop3SecureOptions);
            LoadSecureOptions(cbbSmtpSecureOptions);
            LoadWebMethods();
            LoadWebPreinstalled();
            SetAccess();
            MainVar.UserInfo.SetAllowedFunctions(this);
            if (tvMakets.Nodes.Count > 0 && !MainVar.UseSpeedTree)
                tvMakets.SelectedNode = tvMakets.Nodes[0];

            // Если фильтр по всем столбцам, передаем пустой массив, иначе передаем DataGridViewColumn[] для фильтрации
            cpMakets.CreateFilter(GrdMakets, Config.Instance.MaketsFilterByAllVisibleColumns, true, () => { // Фильтр для макетов
                ReloadControlsMaket(2); lblMaket.Text = CommonResource.cMakets + " (" + GrdMakets.Rows.GetRowCount(DataGridViewElementStates.Visible) + ")"; }, this.GrdMakets_SelectionChanged,
                Config.Instance.MaketsFilterByAllVisibleColumns ? new DataGridViewColumn[0] { } : new DataGridViewColumn[] { this.taskname, this.serials, this.eics });
            cpFider.CreateFilter(GrdObjects, Config.Instance.MaketsObjectsFilterByAllVisibleColumns, false, () => { // Фильтр для объектов
                lblObjects.Text = CommonResource.lblMaketObj + " (" + GrdObjects.Rows.GetRowCount(DataGridViewElementStates.Visible) + ")"; },
                null, Config.Instance.MaketsObjectsFilterByAllVisibleColumns || Config.Instance.MaketsObjectsShowCbbFilter ? new DataGridViewColumn[0] { } : new DataGridViewColumn[]
                { this.colName, this.colSerialNum, this.colEIC, this.colCallNum});

            if (Config.Instance.MaketsObjectsShowCbbFilter)
                cpFider.SetCbbColumns(this.GrdObjects.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).ToArray());
        }

        /// <summary>
        /// Form FormClosing
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Makets_FormClosing(object sender, FormClosingEventArgs e)
        {
            SaveFormParams();
        }

        private void spRightTransports_SplitterMoved(object sender, SplitterEventArgs e)
        {
        }

        private void TCTree_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (TCTree.SelectedIndex == 0)
            {
                spRightMakets.Visible = true;
                spRightTransports.Visible = false;
                spRightMakets.Dock = DockStyle.Fill;
            }
            else
            {
                spRightTransports.Visible = true;
                spRightMakets.Visible = false;
                spRightTransports.Dock = DockStyle.Fill;
            }
        }

        /// <summary>
        /// Переключение высоты заголовка дерева макетов
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BTShowMaketTreeMode_Click(object sender, EventArgs e)
        {
            HGMakets.Height = HGMakets.Collapsed ? 23 : 51;
        }

        /// <summary>
        /// Выбрать режим отображения групп дерева
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbbMaketsTreeMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            ReloadControlsMaket(0, (MaketTreeNode)tvMakets.SelectedNode);
        }


        /// <summary>
        /// Select node
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tvMakets_AfterSelect(object sender, TreeViewEventArgs e)
        {
            afterselect = true;
            ReloadControlsMaket(1);
            afterselect = false;
        }

        /// <summary>
        /// Right click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tvMakets_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
                tvMakets.SelectedNode = e.Node;
        }

		/// <summary>
		/// Right click
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void tvMakets_MouseDown(object sender, MouseEventArgs e)
		{
            Point p = new Point(e.X, e.Y);
            var node = (MaketTreeNode)tvMakets.GetNodeAt(p);
			if (node != null)
				tvMakets.SelectedNode = node;
        }

        /// <summary>
        /// Show context menu for maket grid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mnMakets_Opening(object sender, CancelEventArgs e)
        {
            MaketTreeNode node = (MaketTreeNode)tvMakets.SelectedNode;

            // Modes below 3 group by date, so folder items are hidden and task items appear only
            // on the leaf level 2.
            if (cbbMaketsTreeMode.SelectedIndex< 3)
            {
                mnAddDir.Visible = mnDelDir.Visible = false; // При выбранном годе/месяце/дне удалять, создавать, редактировать папки запрещено
                switch (node.Level)
                {
                    case 0:
                        mnCopyTask.Visible = mnDelTask.Visible = mnRunTask.Visible = mnEditTask.Visible = false;
                            break;
                        case 1:
                        mnCopyTask.Visible = mnDelTask.Visible = mnRunTask.Visible = mnEditTask.Visible = false;
                        break;
                        case 2:
                        mnCopyTask.Visible = mnDelTask.Visible = mnRunTask.Visible = mnEditTask.Visible = true;
                        break;
                        default:
                        break;
                }
                return;
            }

            mnAddDir.Visible = node.IsDir;
            mnDelDir.Visible = mnRenameDir.Visible = node.IsDir && node.Level > 0;
            mnDelTask.Visible = mnCopyTask.Visible = mnEditTask.Visible = !node.IsDir;
            mnRunTask.Visible = true;
        }

        /// <summary>
        /// Show context menu for transport grid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mnTransport_Opening(object sender, CancelEventArgs e)
        {
            // This assumes a node is selected; with none, Level would throw.
            int level = tvTransports.SelectedNode.Level;

            // При выбранном ТС - запрещать создавать и удалять
            switch (level)
            {
                case 0:
                    mnCopyTr.Visible=mnDelTr.Visible=mnRunTr.Visible = false;
                    break;
                case 1:
                    mnCopyTr.Visible=mnDelTr.Visible=mnRunTr.Visible = false;
                    break;
                case 2:
                    mnCopyTr.Visible=mnDelTr.Visible=mnRunTr.Visible = true;
                    break;
            }
        }

        /// <summary>
        /// Создать макет
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mnAddTask_Click(object sender, EventArgs e)
        {
            btNewMaket_Click(this.btnNewMaket, new EventArgs());
        }

        /// <summary>
        /// Редактировать макет
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mnEditTask_Click(object sender, EventArgs e)
        {
            btEditMaket_Click(sender, null);
        }

        private void mnCopyFull_Click(object sender, EventArgs e)
        {
            tsmiFull_Click(sender, null);
        }

        private void mnCopyEmpty_Click(object sender, EventArgs e)
        {
            tsmiEmpty_Click(sender, null);
        }

        private void mnDelTask_Click(object sender, EventArgs e)
        {
            btDelMaket_Click(sender, null);
        }

        private void mnRunTask_Click(object sender, EventArgs e)
        {
            // Запуск всех макетов из выделенного каталога или одного макета
            var node = (MaketTreeNode)tvMakets.SelectedNode;

            if (node.IsDir)
            {
                var ids = GetTasksIds().SplitRemoveEmpty(',').Select(id => Convert.ToInt32(id)).ToList();
                RunMakets(ids, true);
            }
            else
                RunMakets(new List<int> { node.Id }, false);
        }


        /// <summary>
        /// Транспорты, новое дерево, выбор ветки
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tvTransports_AfterSelect(object sender, TreeViewEventArgs e)
        {
            LoadTransportsGrid();
        }

        private void mnAddTr_Click(object sender, EventArgs e)
        {
            btnAddTransport_Click(sender, null);
        }

        private void mnCopyTr_Click(object sender, EventArgs e)
        {
            btnCopyTransport_Click(sender, null);
        }

        private void mnDelTr_Click(object sender, EventArgs e)
        {
            btnDelTransport_Click(sender, null);
        }

		private void mnRunTr_Click(object sender, EventArgs e)
		{
			btnRunTransport_Click(sender, null);
		}

		/// <summary>
		/// Создать папку в дереве макетов
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void mnAddDir_Click(object sender, EventArgs e)
		{
            var node = (MaketTreeNode)tvMakets.SelectedNode;
			var frm = new AddDir(ConfDM, 0, node.Id);
            if (frm.ShowDialog(this) == DialogResult.OK)
            {
                // The node's Name holds the id as text; setting it to the new folder id makes the
                // reload select that folder.
                node.Name = frm.Id.ToString();
                ReloadControlsMaket(0, node);
            }
        }
        #endregion
    }
}
