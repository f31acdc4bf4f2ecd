using static ARM.ClientAPI;
using Office;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using static ARM.OverClagControl;

namespace ARM
{
    public partial class MassOperationsF : ComponentFactory.Krypton.Toolkit.KryptonForm
    {
        /// <summary>
        /// Database access object given by the owner. Every query of the form, the tree, and each
        /// task started here (through task.dm) go through it.
        /// </summary>
        private readonly DM dm;
        /// <summary>
        /// Holds the tables tblResources, Tasks, TaskOnDCU and Meters. Each refresh refills its
        /// named table and the grids are bound straight to these tables, so a grid shows whatever
        /// the last successful query put there.
        /// </summary>
        private readonly DataSet ds = new DataSet();
        /// <summary>
        /// Resource type used to filter the tree. It starts at 1, is overwritten from cbbResource,
        /// and LoadTreeView copies it into Tree.Param before each load.
        /// </summary>
        private int eType = 1;
        private int curFider = -1;
        /// <summary>
        /// Set once in Load. When true the user may confirm and delete any task; without it confirm
        /// is only offered for relay and threshold read tasks, and delete only for the user's own
        /// tasks.
        /// </summary>
        private bool haveConfirmGrant = false;

        /// <summary>
        /// Словарь описания типов задач
        /// </summary>
        private readonly Dictionary<eTaskType, string> taskTypeDescr = EnumExt.GetDescriptionsMap<eTaskType>();

        /// <summary>
        /// Словарь описания состояний задач
        /// </summary>
        private readonly Dictionary<eTaskState, string> taskStateDescr = EnumExt.GetDescriptionsMap<eTaskState>();

        //все потоки выполнения задач
        private static List<cMassTask> tasksList = null;
        //список задач с указанным периодом времени для автопроверки их статуса
        private static List<cMassTask> autoTasksList = null;
        /// <summary>
        /// Static, so it is shared by all instances. It guards tasksList, autoTasksList, the
        /// timer's bookkeeping and the per-task dcuError dictionary that parallel concentrator
        /// workers write into.
        /// </summary>
        private static readonly object lockObj = new object();
        /// <summary>
        /// Computed once, when the class is first used, in the language active at that moment. Both
        /// grids show it for a task that the database lists as Confirmed or InProcess while no live
        /// thread for it exists in this process.
        /// </summary>
        private static readonly string needRestartStr = MainVar.ToLang(Config.Instance.activeLanguage, "Не запущено", "Not running", "Не запущено");
        /// <summary>
        /// Counts timer ticks since the last periodic reload of the watched task, so that the
        /// reload happens only every sixth tick.
        /// </summary>
        private int timerCnt = 0;
        /// <summary>
        /// Static id of the task whose row the timer keeps reloading. RunMassTask and a click on a
        /// confirmed or running task set it; it is cleared when that task's thread is seen to have
        /// ended.
        /// </summary>
        private static int? refreshTaskId = null;
        private int? idTask = null;
        /// <summary>
        /// Column positions start from designer defaults and are replaced in Load by looking the
        /// columns up. The CellFormatting handlers compare e.ColumnIndex against them.
        /// </summary>
        private int taskTypeIdx = 2;
        private int taskStateIdx = 3;
        private int mRelayStateIdx = 10;
        private int mDataIdx = 11;
        private int mStatusIdx = 8;
        /// <summary>
        /// Index of the column holding the raw meter status. Its value decides the text and color
        /// drawn in the column at mStatusIdx.
        /// </summary>
        private int mStatusIdx2 = -1;
        private int taskProcIdx = 10;
        private int mDcuStateIdx = 6;
        private int mDcuStatusIdx = 9;

        /// <summary>
        /// Leaves dm null, yet Load and every query go through dm.
        /// </summary>
        public MassOperationsF()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stores the database object that all queries and started tasks use.
        /// </summary>
        public MassOperationsF(DM _dm)
        {
            InitializeComponent();
            dm = _dm;
        }

        /// <summary>
        /// Sets every caption, header and tooltip from resources or from MainVar.ToLang, which
        /// receives the active language and three texts. Column headers are looked up by name, so
        /// renaming a designer column breaks this method.
        /// </summary>
        private void SetLang()
        {
            Text = MainVar.ToLang(Config.Instance.activeLanguage, "Масові операції з лічильниками", "Bulk operations with meters", "Массовые операции со счетчиками");
            hgrResource.ValuesPrimary.Heading = Properties.CommonResource.lblRes;
            hgrFinder.ValuesPrimary.Heading = Properties.CommonResource.lblFind;
            btnFind.Text = Properties.CommonResource.btSearch;

            btNewTask.Text = MainVar.ToLang(Config.Instance.activeLanguage, "Створити завдання", "Create task", "Создать задание");
            btEditTask.Text = Properties.CommonResource.btEdit;
            btDelTask.Text = Properties.CommonResource.btDelete;
            btConfirm.Text = MainVar.ToLang(Config.Instance.activeLanguage, "Підтвердити та виконати", "Confirm and execute", "Подтвердить и выполнить");
            btRefresh.Text = Properties.CommonResource.btRefresh;
            btExcel.Text = Properties.CommonResource.mnExcelExport;
            // The tooltip includes the configured re-check interval in minutes, read when the form
            // loads.
            btCheckIfFail.ToolTipText = MainVar.ToLang(Config.Instance.activeLanguage, "Автоперевірка кожні " + Config.Instance.AutoCheckIntervalForFailTasksMin + " хвилин, якщо завдання ще не виконалось на DCU", "Auto-check every " + Config.Instance.AutoCheckIntervalForFailTasksMin + " minutes if the task has not yet been completed on the DCU", "Автопроверка каждые " + Config.Instance.AutoCheckIntervalForFailTasksMin + " минут, если задание еще не выполнилось на DCU");

            ldBeg.Text = Properties.CommonResource.lblDateFrom;
            ldEnd.Text = Properties.CommonResource.lblTo;
            // Both pickers are reset to today, so the first RefreshTasks in Load lists only tasks
            // created today, whatever was picked before.
            dtBeg.Value = DateTime.Today;
            dtEnd.Value = DateTime.Today;

            gbTasks.Text = MainVar.ToLang(Config.Instance.activeLanguage, "Завдання", "Tasks", "Задания");
            grTasks.Columns["fNameTask"].HeaderText = Properties.CommonResource.cName;
            grTasks.Columns["fType"].HeaderText = Properties.CommonResource.fType;
            grTasks.Columns["fTaskState"].HeaderText = Properties.CommonResource.lblState;
            grTasks.Columns["fCreateDate"].HeaderText = MainVar.ToLang(Config.Instance.activeLanguage, "Дата створення", "Create date", "Дата создания");
            grTasks.Columns["fuser"].HeaderText = Properties.CommonResource.cUser;
            grTasks.Columns["fdtConfirm"].HeaderText = MainVar.ToLang(Config.Instance.activeLanguage, "Дата підтвердження", "Confirm date", "Дата подтверждения");
            grTasks.Columns["fuadmin"].HeaderText = MainVar.ToLang(Config.Instance.activeLanguage, "Адмін", "Admin", "Админ");
            grTasks.Columns["fdtDone"].HeaderText = MainVar.ToLang(Config.Instance.activeLanguage, "Дата виконання", "Done date", "Дата выполнения");
            grTasks.Columns["fInfo"].HeaderText = Properties.CommonResource.cDopInfo;
            grTasks.Columns["fProc"].HeaderText = MainVar.ToLang(Config.Instance.activeLanguage, "% Успішного виконання", "% of Success", "% Успешного выполнения");

            gbTaskOnDCU.Text = MainVar.ToLang(Config.Instance.activeLanguage, "Завдання на ДЦУ", "Task on DCU", "Задание на ДЦУ");
            grTaskOnDCU.Columns["fdcuidOnDCU"].HeaderText = MainVar.ToLang(Config.Instance.activeLanguage, "ID на ДЦУ", "ID on DCU", "ID на ДЦУ");
            grTaskOnDCU.Columns["fdcuDCUInfo"].HeaderText = "DCU";
            grTaskOnDCU.Columns["fdcuSerial"].HeaderText = Properties.CommonResource.LSer;
            grTaskOnDCU.Columns["fdcudcuvers"].HeaderText = MainVar.ToLang(Config.Instance.activeLanguage, "Версія", "Vers", "Версия");
            grTaskOnDCU.Columns["fdcuState"].HeaderText = Properties.CommonResource.lblState;
            grTaskOnDCU.Columns["fdcuError"].HeaderText = MainVar.ToLang(Config.Instance.activeLanguage, "Опис помилки", "Error", "Ошибка");
            grTaskOnDCU.Columns["fdcuProc"].HeaderText = MainVar.ToLang(Config.Instance.activeLanguage, "Виконано (%)", "Completed (%)", "Выполнено (%)");

            gbMeters.Text = Properties.CommonResource.cPoint;
            grMeters.Columns["fEicCode"].HeaderText = Properties.CommonResource.lEICCode;
            grMeters.Columns["fDCUInfo"].HeaderText = "DCU";
            grMeters.Columns["fSerial"].HeaderText = Properties.CommonResource.LSer;
            grMeters.Columns["fdcuvers"].HeaderText = MainVar.ToLang(Config.Instance.activeLanguage, "Версія", "Vers", "Версия");
            grMeters.Columns["fPoint"].HeaderText = Properties.CommonResource.cPoint;
            grMeters.Columns["fPath"].HeaderText = Properties.CommonResource.cPath;
            grMeters.Columns["fMetState"].HeaderText = Properties.CommonResource.lblState;
            grMeters.Columns["fRelay"].HeaderText = MainVar.ToLang(Config.Instance.activeLanguage, "Ліміт/Стан реле", "Limit/Relay state", "Лимит/Состояние реле");
            grMeters.Columns["fError"].HeaderText = MainVar.ToLang(Config.Instance.activeLanguage, "Опис помилки", "Error", "Ошибка");

            mnCreateTaskByPart.Text = MainVar.ToLang(Config.Instance.activeLanguage, "Створити завдання по списку EIC, що не виконались", "Create a task based on the list of EICs that have not been completed", "Создать задание списку EIC, которые не выполнились");
        }

        /// <summary>
        /// Collapses the side panels, restores the saved layout, sets up and loads the tree, then
        /// reads the grant and column indexes before the first task load, because refreshButtons
        /// and the formatting handlers depend on them.
        /// </summary>
        private void MassOperationsF_Load(object sender, EventArgs e)
        {
            cpDCU.Visible = false;
            cpMeters.Visible = false;
            split1.Panel1Collapsed = true;
            // Saved geometry is used only when its size is positive and its position isn't
            // negative, so an unset or off-screen value leaves the designer layout in place.
            if (Config.Instance.wSizeMass.Height > 0 && Config.Instance.wSizeMass.Width > 0
                && Config.Instance.wPointMass.X >= 0 && Config.Instance.wPointMass.Y >= 0)
            {
                Size = Config.Instance.wSizeMass;
                Location = Config.Instance.wPointMass;
                tasksPan.SplitterDistance = Config.Instance.massSplitter1;
                spDev.SplitterDistance = Config.Instance.massSplitter2;
            }

            if (cbbResource.Items.Count > 0)
            {
                // Applied only when the combo already has items. LoadResources fills it later in
                // this method.
                cbbResource.SelectedValue = eType;
            }

            Tree.SchemeTree.ImageList = MainVar.ilConfTree;
            Tree.Type = TreeControl.eTreeType.ARMTree;

            // Single selection without meters, feeders, calculated data or deletion. The tree
            // serves for browsing and searching; it doesn't filter the task list.
            Tree.UseMultiSelect = false;
            Tree.TreeDM = dm;
            Tree.Param.dm = dm;
            Tree.Param.useSerial = false;
            Tree.Param.eType = eType;
            Tree.Param.schetMode = "0";
            Tree.Param.useLink = true;
            Tree.Param.showMeters = false;
            Tree.Param.showFiders = false;
            Tree.Param.useCalcData = false;
            Tree.Param.multiSelect = false;
            Tree.Param.useDel = false;
            Tree.Param.delEmpty = true;
            Tree.OldFinderPanel = hgrFinder;
            Tree.OldTreeFinder = null;
            Tree.OldSortBtn = null;

            // Resources must be bound before the tree loads, because binding can raise
            // cbbResource_SelectedIndexChanged, which reloads the tree with the chosen type.
            LoadResources();
            LoadTreeView();

            // With generation off, only the designer columns appear and each picks up its field
            // through DataPropertyName, so the SQL column names must match those properties.
            grTasks.AutoGenerateColumns = false;
            grTaskOnDCU.AutoGenerateColumns = false;
            grMeters.AutoGenerateColumns = false;
            SetLang();
            // The re-check of the tasks that failed on a concentrator follows the setting.
            btCheckIfFail.Checked = Config.Instance.AutoCheckFailTasks;
            // A userId of -1 counts as full rights; otherwise the MassTaskConfirm function right
            // decides.
            haveConfirmGrant = MainVar.UserInfo.userId == -1 || MainVar.UserInfo.IsFuncAllowed(dm, UserFunctions.MassTaskConfirm, out _);
            // Columns are found by bound field or by name, not by position. When one is missing,
            // the fallback number is used, and -1 (which no cell index equals) turns that piece of
            // formatting off.
            taskTypeIdx = grTasks.Columns.Cast<DataGridViewColumn>().FirstOrDefault(c => c.DataPropertyName.ToLower() == "type")?.Index ?? 2;
            taskStateIdx = grTasks.Columns.Cast<DataGridViewColumn>().FirstOrDefault(c => c.DataPropertyName.ToLower() == "state")?.Index ?? 3;
            taskProcIdx = grTasks.Columns.Cast<DataGridViewColumn>().FirstOrDefault(c => c.Name.ToLower() == "fproc")?.Index ?? -1;
            mRelayStateIdx = grMeters.Columns.Cast<DataGridViewColumn>().FirstOrDefault(c => c.DataPropertyName.ToLower() == "relaystate")?.Index ?? 10;
            mDataIdx = grMeters.Columns.Cast<DataGridViewColumn>().FirstOrDefault(c => c.DataPropertyName.ToLower() == "data")?.Index ?? 11;
            mStatusIdx2 = grMeters.Columns.Cast<DataGridViewColumn>().FirstOrDefault(c => c.DataPropertyName.ToLower() == "status")?.Index ?? 8;
            mStatusIdx = grMeters.Columns.Cast<DataGridViewColumn>().FirstOrDefault(c => c.Name == "fMetState")?.Index ?? -1;
            mDcuStateIdx = grTaskOnDCU.Columns.Cast<DataGridViewColumn>().FirstOrDefault(c => c.Name == "fdcuState")?.Index ?? -1;
            mDcuStatusIdx = grTaskOnDCU.Columns.Cast<DataGridViewColumn>().FirstOrDefault(c => c.Name == "fdcustatus")?.Index ?? -1;

            // Loads the tasks for the date range; selecting the first row then fires RowEnter,
            // which loads its concentrators and meters.
            RefreshTasks();
        }

        /// <summary>
        /// Fills cbbResource with the resource types configured as ETYPE parameters that at least
        /// one feeder actually uses.
        /// </summary>
        private void LoadResources()
        {
            // Keeps only positive values, ordered by the first column (the value as text), so the
            // combo id is the string form of the type number.
            dm.ExecQry(ds, "tblResources", @"
SELECT val as idres, paramdescr as nameres
FROM t_sysparam
WHERE paramname = 'ETYPE' AND cast(val as int) > 0 AND cast(val as int) IN (SELECT distinct etype FROM t_fiders) order by 1");

            cbbResource.ValueMember = "idres";
            cbbResource.DisplayMember = "nameres";
            cbbResource.DataSource = ds.Tables["tblResources"];
        }

        /// <summary>
        /// Reloads the tree from its root for the current eType.
        /// </summary>
        private void LoadTreeView()
        {
            Tree.Param.eType = eType;
            // A partial refresh is used only when the speed-tree option is on and the database is
            // PostgreSQL; in every other case the tree is rebuilt fully.
            Tree.Param.fullRefresh = !(Config.Instance.UseSpeedTree && Config.Instance.DB_TYPE == "PG");
            Tree.LoadTree("0", Tree.Param.fullRefresh, null);
        }

        /// <summary>
        /// Reloads the task table for the date range and, when an id is given, makes that task
        /// current. Worker threads call it when they finish, so it re-posts itself to the UI
        /// thread.
        /// </summary>
        private void RefreshTasks(int? id = null)
        {
            // The grid's table is read anew on the UI thread (a task's thread asks for it at its end).
            if (grTasks.InvokeRequired)
            {
                grTasks.BeginInvoke((Action)(() => RefreshTasks(id)));
                return;
            }
            // proc_done is the share of the task's meter rows whose status is 'completed', rounded
            // to two places. Example: 3 completed out of 4 rows gives 75.00, and a task with no
            // meter rows gives 0. The range takes dtCreate from the start of dtBeg up to, but not
            // including, the day after dtEnd, so the whole end day counts. A user id with no
            // matching web_users row is shown as the database's default admin login.
            string sql = string.Format(@"select t.*, 
case (t.userid is null) when true then '' else coalesce(u1.un,'{0}') end as username, 
case (t.adminid is null) when true then '' else coalesce(u2.un,'{0}') end as admname,
(select round(CASE 
        WHEN COUNT(idTask) = 0 THEN 0
        ELSE 100.0 * SUM(CASE WHEN status IN ({3}) THEN 1 ELSE 0 END) 
                  / COUNT(idTask) END, 2)  
   from t_MassFiders where idTask=t.idTask) as proc_done
FROM t_MassTasks t 
left join web_users u1 ON u1.id=t.userid 
left join web_users u2 ON u2.id=t.adminid
where t.dtCreate>={1} and t.dtCreate<{2}
order by 1", MainVar.cDB_TYPE == "MS" ? "sa" : "postgres", MainVar.DateToDateFormat(dtBeg.Value), MainVar.DateToDateFormat(dtEnd.Value.AddDays(1)), "'completed'");

            // If the query fails, the grid keeps its previous table, but the buttons are still
            // re-evaluated below.
            if (dm.ExecQry(ds, "Tasks", sql, false, true))
            {
                grTasks.DataSource = ds.Tables["Tasks"];
                // The task id is read from cell 0. The first row with that id becomes current and
                // is scrolled to the top. Errors while positioning are ignored, so the list still
                // shows even if the row can't be selected.
                if (id != null)
                {
                    try
                    {
                        foreach (DataGridViewRow row in grTasks.Rows)
                        {
                            if ((row.Cells[0].Value != null) && Convert.ToInt32(row.Cells[0].Value) == id)
                            {
                                grTasks.ClearSelection();
                                // Moving the current cell to another row raises RowEnter, which
                                // reloads the concentrator and meter grids for that task.
                                grTasks.CurrentCell = row.Cells["fNameTask"];
                                grTasks.FirstDisplayedScrollingRowIndex = row.Index;
                                break;
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            // Always runs, so the buttons match the reloaded data even when no row changed.
            refreshButtons();
        }

        /// <summary>
        /// RowEnter fires before the row becomes current, so CurrentRow still points at the old
        /// row. That is why the new row index is passed to refreshButtons here.
        /// </summary>
        private void grTasks_RowEnter(object sender, DataGridViewCellEventArgs e)
        {
            int? idTask = null;
            if (e.RowIndex >= 0)
            {
                if (int.TryParse(grTasks.Rows[e.RowIndex].Cells[0].Value?.ToString(), out int val))
                {
                    idTask = val;
                }
            }
            // Both grids skip their own button refresh; one refreshButtons call with the entered
            // row follows once both grids hold the new task.
            RefreshDCUs(idTask, false);
            RefreshMeters(idTask, false);
            refreshButtons(e.RowIndex >= 0 ? (int?)e.RowIndex : null);
        }

        /// <summary>
        /// Starts or stops the periodic reload depending on the clicked task's state. Only
        /// Confirmed and InProcess tasks are watched; clicking any other task clears the watched
        /// id. A state cell that doesn't parse leaves the watch unchanged.
        /// </summary>
        private void grTasks_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0)
                return;
            //включаем показ состояния задачи
            if (int.TryParse(grTasks.Rows[e.RowIndex].Cells["fTaskState"].Value?.ToString(), out int val))
            {
                if (val == (int)eTaskState.Confirmed || val == (int)eTaskState.InProcess)
                {
                    if (int.TryParse(grTasks.Rows[e.RowIndex].Cells[0].Value?.ToString(), out int valId))
                    {
                        refreshTaskId = valId;
                    }
                }
                else
                {
                    refreshTaskId = null;
                }
            }
        }

        private void grMeters_RowEnter(object sender, DataGridViewCellEventArgs e)
        {

        }

        /// <summary>
        /// True only when tasksList holds an entry with this id whose done flag is false. The first
        /// entry with the id decides. It sees threads of this process only, so a task that another
        /// program runs counts as not running here.
        /// </summary>
        private bool isTaskRunning(object taskId)
        {
            if (taskId == null || taskId is DBNull || tasksList == null)
                return false;

            if (int.TryParse(taskId.ToString(), out int val))
            {
                // tasksList is changed by the timer and read from formatting handlers, so the
                // search runs under the shared lock.
                lock (lockObj)
                {
                    foreach (cMassTask task in tasksList)
                    {
                        if (task.id == val)
                        {
                            if (!task.done)
                                return true;
                            else
                                break;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Bound cells hold DBNull for database NULLs, while unbound or missing values are null;
        /// both count as empty here.
        /// </summary>
        private bool isNullorDBNull(object x)
        {
            return x == null || x is DBNull;
        }

        /// <summary>
        /// Works out which buttons are enabled, and whether Confirm means "confirm and execute" or
        /// "check again", from the current task row, the concentrator grid and the running threads.
        /// refreshTimer calls it as well as the refresh methods.
        /// </summary>
        private void refreshButtons(int? rowIdx = null)
        {
            // Re-posts itself when called from a worker thread, since it touches controls.
            if (grTasks.InvokeRequired)
            {
                grTasks.BeginInvoke((Action)(() =>
                {
                    refreshButtons(rowIdx);
                }));

                return;
            }

            btNewTask.Enabled = true;
            // An explicit row index takes precedence because during RowEnter CurrentRow still
            // refers to the previous row.
            var currRow = rowIdx != null ? grTasks.Rows[rowIdx.Value] : grTasks.CurrentRow;
            // True for the two read task types (relay state and threshold). These may be confirmed
            // without the confirm right.
            var dcuEdit = currRow != null && (Convert.ToInt32(currRow.Cells["fType"]?.Value ?? 0) == (int)eTaskType.GetRelay || Convert.ToInt32(currRow.Cells["fType"]?.Value ?? 0) == (int)eTaskType.GetThreshold);
            // Without the confirm right, the user may still delete their own task. Ownership is
            // judged by the userid cell, which matches the logged-in userId.
            bool allowConfirm = !haveConfirmGrant && currRow != null ? Convert.ToInt32(currRow.Cells["userid"]?.Value ?? 0) == MainVar.UserInfo.userId : false;
            // Confirm needs the right (or a read task), a row, and one of three states: not yet
            // confirmed; confirmed but not done; or done in state DoneWithError. In addition the
            // task mustn't be running here and at least one concentrator row must be loaded.
            btConfirm.Enabled = (haveConfirmGrant || dcuEdit) && currRow != null && (isNullorDBNull(currRow.Cells["fdtConfirm"]?.Value) || (!isNullorDBNull(currRow.Cells["fdtConfirm"]?.Value) && isNullorDBNull(currRow.Cells["fdtDone"]?.Value)
                || !isNullorDBNull(currRow.Cells["fdtDone"]?.Value) && currRow.Cells["fTaskState"]?.Value.ToString() == ((int)eTaskState.DoneWithError).ToString()))
                && !isTaskRunning(currRow.Cells["fIdTask"]?.Value) && grTaskOnDCU.Rows != null && grTaskOnDCU.Rows.Count > 0;
            // Edit is allowed only while the task is neither confirmed nor done, and only when no
            // concentrator row has a null id-on-concentrator cell value.
            btEditTask.Enabled = currRow != null && isNullorDBNull(currRow.Cells["fdtDone"]?.Value) && isNullorDBNull(currRow.Cells["fdtConfirm"]?.Value) && grTaskOnDCU.Rows != null
                && grTaskOnDCU.Rows.Cast<DataGridViewRow>().Count(r => r.Cells["fdcuidOnDCU"]?.Value == null) == 0;
            // Delete needs the confirm right or ownership of the task.
            btDelTask.Enabled = (haveConfirmGrant || allowConfirm) && currRow != null;
            // When editing is blocked but deleting is allowed, the edit button becomes View. Its
            // Tag of 1 is what btEditTask_Click passes on to TaskF as a flag.
            if (!btEditTask.Enabled && btDelTask.Enabled)
            {
                //действует только на админа, если задачи выполнены
                btEditTask.Text = MainVar.ToLang(Config.Instance.activeLanguage, "Перегляд", "View", "Просмотр");
                btEditTask.Enabled = true;
                btEditTask.Tag = 1;
            }
            else
            {
                btEditTask.Text = Properties.CommonResource.btEdit;
                btEditTask.Tag = null;
            }
            // Decides between "Confirm and execute" and "Check again". Tag 1 marks the check mode,
            // which btConfirm_Click reads through "Tag is int".
            if (btConfirm.Enabled && (haveConfirmGrant || dcuEdit) && currRow != null && grTaskOnDCU.Rows.Count > 0 && !isTaskRunning(currRow.Cells["fIdTask"]?.Value))
            {
                bool fConfirm = false;
                bool failedDone = false;
                //проверяем ошибки на ДЦУ
                foreach (DataGridViewRow row in grTaskOnDCU.Rows)
                {
                    // A concentrator row is skipped when it has no id on the concentrator and no
                    // percent, or when its percent is 100 or more. Any other row sets fConfirm.
                    // Example: rows (id 5, 100) and (id 6, 40): the first is skipped, the second
                    // sets fConfirm, so the button reads "Check again". A row with an id but no
                    // percent also sets it.
                    if (isNullorDBNull(row.Cells["fdcuidOnDCU"]?.Value) || !isNullorDBNull(row.Cells["fdcuProc"]?.Value))
                    {
                        if (!int.TryParse(row.Cells["fdcuProc"]?.Value?.ToString(), out int percentDone) || percentDone >= 100)
                        {
                            continue;
                        }
                    }
                    fConfirm = true;
                    break;
                }

                // When nothing is pending but the task is DoneWithError and no concentrator row
                // has an id on the concentrator, the task may also be checked again.
                if (!fConfirm && currRow != null)
                {
                    //если задание выполнилось "с ошибками" или "выполнено с ошибками", но на DCU ничего не выполнилось (значит была ошибка на старой версии ПО АРМ, 
                    //когда отсутствовал код инкремента idTaskOnDCU в пакетах)
                    //то разрешаем переподтвердить задание
                    if (currRow.Cells["fTaskState"]?.Value?.ToString() == ((int)eTaskState.DoneWithError).ToString())
                    {
                        failedDone = true;
                        foreach (DataGridViewRow row in grTaskOnDCU.Rows)
                        {
                            if (!isNullorDBNull(row.Cells["fdcuidOnDCU"]?.Value))
                            {
                                failedDone = false;
                                break;
                            }
                        }
                    }
                }
                // Both cases mark check mode. In check mode the confirm click resets the results
                // of the meters that already reached a concentrator, instead of doing a plain
                // confirm.
                if (fConfirm || failedDone)
                {
                    btConfirm.Text = MainVar.ToLang(Config.Instance.activeLanguage, "Перевірити повторно", "Check again", "Проверить повторно");
                    btConfirm.Enabled = true;
                    btConfirm.Tag = 1;
                }
                else
                {
                    btConfirm.Text = MainVar.ToLang(Config.Instance.activeLanguage, "Підтвердити та виконати", "Confirm and execute", "Подтвердить и выполнить");
                    btConfirm.Tag = null;
                }
            }
            else
            {
                btConfirm.Text = MainVar.ToLang(Config.Instance.activeLanguage, "Підтвердити та виконати", "Confirm and execute", "Подтвердить и выполнить");
                btConfirm.Tag = null;
            }
            // Meters can be added only while the task can be edited, and removed only when a meter
            // row is also current.
            btAddMeter.Enabled = btEditTask.Enabled;
            btDelMeter.Enabled = btEditTask.Enabled && grMeters.CurrentRow != null;
            btExcel.Enabled = grTasks.CurrentRow != null;
        }

        /// <summary>
        /// Loads the t_MassDCU rows of a task; a null id empties the grid. The grid rows are read
        /// elsewhere by position: cell 0 as the task id, cell 1 as the concentrator id and cell 2
        /// as its id on the concentrator.
        /// </summary>
        private void RefreshDCUs(int? idTask = null, bool reshButtons = true)
        {
            if (idTask == null)
            {
                grTaskOnDCU.DataSource = null;
                grTaskOnDCU.Rows.Clear();
                refreshButtons();
                return;
            }

            // Adds the feeder name, its path from the database path function, a dcuinfo text built
            // from the concentrator id, ' - ' and its description (joined with MainVar.DbPlus),
            // the SW_VERSION parameter and the serial. The joins use the t_schet row with
            // idtypeschet=143 at that concentrator.
            string sql = string.Format("select m.*,f.namefider,{0}fgetfiderpath(m.idDCU, 0) path, cast(iddcu as varchar) {2}' - '{2} s.descr as dcuinfo, p.val as dcuvers, s.serial " +
                        "from t_MassDCU m \r\nLEFT JOIN t_fiders f ON f.idfiders=m.idDCU \r\nLEFT JOIN t_schet s ON s.idfiders=m.idDCU and idtypeschet=143\r\n" +
                        "LEFT JOIN t_schetparam p ON p.idschet=s.idschet and p.paramname='SW_VERSION'\r\nWHERE idTask={1} order by 1,2", MainVar.FuncPrefix, idTask, MainVar.DbPlus);
            if (dm.ExecQry(ds, "TaskOnDCU", sql, false))
            {
                grTaskOnDCU.DataSource = ds.Tables["TaskOnDCU"];
                // Clearing the current cell means no concentrator is selected, so the meter grid
                // isn't filtered by a concentrator until the user clicks one.
                grTaskOnDCU.CurrentCell = null;
            }
            // grTasks_RowEnter passes false and refreshes the buttons once after both grids are
            // loaded.
            if (reshButtons)
                refreshButtons();
        }

        /// <summary>
        /// Loads the t_MassFiders rows of a task, with the same extras as the concentrator grid
        /// plus the meter's own path. Other methods read these rows by position: cell 0 as the task
        /// id, cell 1 as the concentrator id and cell 2 as the meter's feeder id.
        /// </summary>
        private void RefreshMeters(int? idTask = null, bool reshButtons = true)
        {
            if (idTask == null)
            {
                grMeters.DataSource = null;
                grMeters.Rows.Clear();
                refreshButtons();
                return;
            }

            string sql = string.Format("select m.*,f.namefider,{0}fgetfiderpath(m.idF, 0) path, cast(iddcu as varchar) {2}' - '{2} s.descr as dcuinfo, p.val as dcuvers, s.serial from t_MassFiders m \r\n" +
                "LEFT JOIN t_fiders f ON f.idfiders=m.idF \r\nLEFT JOIN t_schet s ON s.idfiders=m.idDCU and idtypeschet=143\r\n" +
                "LEFT JOIN t_schetparam p ON p.idschet=s.idschet and p.paramname='SW_VERSION'\r\nWHERE idTask={1} order by 1,2", MainVar.FuncPrefix, idTask, MainVar.DbPlus);
            if (dm.ExecQry(ds, "Meters", sql, false))
            {
                grMeters.DataSource = ds.Tables["Meters"];
                grMeters.CurrentCell = null;
            }
            if (reshButtons)
                refreshButtons();
        }

        /// <summary>
        /// Hides every meter row that doesn't belong to the given concentrator. The rows stay in
        /// the grid and come back with the next RefreshMeters.
        /// </summary>
        private void ShowOnlyDCUMeters(int idDCU)
        {
            if (grMeters.Rows.Count > 0)
            {
                try
                {
                    // A DataGridView refuses to hide its current row, so the current cell is
                    // cleared before changing visibility.
                    grMeters.CurrentCell = null;
                    foreach (DataGridViewRow row in grMeters.Rows)
                    {
                        // Cell 1 must hold a boxed int. Any other value throws, and the catch
                        // below stops the filtering at that row.
                        row.Visible = (int)row.Cells[1].Value == idDCU;
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Asks the database function fGetIdSchet for the meter id of a feeder. Any failure,
        /// including a result that isn't a number, gives -1.
        /// </summary>
        public int GetMeterId(int fiderId)
        {
            try
            {
                string sql = string.Format(" select {0}fGetIdSchet({1}, null){2}", MainVar.FuncPrefix, fiderId.ToString(), MainVar.OraDual);
                return int.Parse(dm.GetStringNE(sql));
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Reads idFiders from the data row behind the current task row, or -1 when no row is
        /// current.
        /// </summary>
        private int getCurrentFiderId()
        {
            if (grTasks.CurrentRow != null)
            {
                return int.Parse(((DataRowView)grTasks.CurrentRow.DataBoundItem).Row["idFiders"].ToString());
            }
            return -1;
        }

        /// <summary>
        /// Queues a request in remotetasks for a meter and polls until it is marked done or waitTm
        /// seconds pass. Returns true with the text of the result (or of sqlToGetResult), or false
        /// with an error byte in result. Any exception gives false.
        /// </summary>
        private bool CreateRemoteTaskAndWaitResults(int idFider, ecRemote.RequestType rt, object rp, string sqlToGetResult, int waitTm, out object result)
        {
            result = null;
            try
            {
                // The meter id must be found (0 or more) before anything is written.
                int meterId = GetMeterId(idFider);

                if (meterId >= 0)
                {
                    int portId = 0;

                    if (portId >= 0)
                    {
                        int dcuId = 0;
                        int mInDcuId = 0;

                        //если связь до ЦУ напрямую, то будет иметь место соеднинение /fiders/{id}(=0)
                        if (dm.GetNumber("select count(*) from t_portdescr where idfiders={0} and idports={1}", idFider, portId) == 0)
                        {
                            //т.е. счетчик для получения информации по интерфейсу расположен напрямую за ЦУ
                            //поэтому находим ЦУ через таблицу t_fiderlink
                            dcuId = dm.GetNumber("select max(idfiders) from t_portdescr join t_fiderlink on idfiders=idmaster where idports={1} and idslave={0}", idFider, portId);
                            // When the feeder has no t_portdescr row for the port, the largest
                            // master feeder linked to it on that port is taken, and that master's
                            // meter id leads the device list.
                            mInDcuId = GetMeterId(dcuId);
                        }
                        // Example: meter 42 behind a master whose meter id is 7 gives "7 42"; with
                        // no master it is just "42".
                        string tasklist = mInDcuId == 0 ? meterId.ToString() : mInDcuId.ToString() + " " + meterId.ToString();

                        // The next id is the largest existing one plus 1, or 1 for an empty table.
                        string idtask = dm.GetString("select coalesce(max(idtask),0)+1 from remotetasks");
                        // Example: device list "7 42", request type 3 and parameter "x" give "7 42
                        // #3@x". With no parameter the "@..." part is left out.
                        string devlist = tasklist + " #" + ((int)rt).ToString() + (rp == null ? "" : "@" + rp.ToString());
                        string sql = string.Format("insert into remotetasks (idtask,idport,nametask,devlist,dtstart) values({0},{1},'','{2}',{3})",
                            idtask, portId, devlist.Replace("'", "''"), MainVar.SqlNow());
                        // The row is written first and then polled; it is read only by its idtask.
                        dm.ExecCommand(sql);
                        DateTime dtStart = DateTime.Now;
                        // Polls every 500 ms. The loop ends when isdone is non-zero or waitTm
                        // seconds have passed, whichever comes first.
                        while ((DateTime.Now - dtStart).TotalSeconds <= waitTm)
                        {
                            string done = dm.GetString("select isdone from remotetasks where idtask={0}", idtask);
                            if (done != null && Convert.ToInt32(done) != 0)
                                break;
                            System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(500));
                        }
                        // A missing result is turned into "error4", so it is reported as error
                        // byte 4.
                        result = dm.GetString("select result from remotetasks where idtask={0}", idtask);
                        if (result == null || result is DBNull)
                        {
                            result = "error4";
                        }
                        // "errorN" is parsed into byte N and the method returns false. A suffix
                        // that isn't a byte throws, and the catch also returns false.
                        if (result.ToString().StartsWith("error"))
                        {
                            result = byte.Parse(result.ToString().Replace("error", ""));
                            return false;
                        }
                        else
                        {
                            // On success the caller's query, when given, replaces the raw result
                            // text.
                            if (!string.IsNullOrEmpty(sqlToGetResult))
                            {
                                result = dm.GetString(sqlToGetResult);
                            }
                        }
                        return true;

                    }
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        #region Событирования

        /// <summary>
        /// The toggle buttons show or hide the resource and search panels.
        /// </summary>
        private void btnResource_Click(object sender, EventArgs e)
        {
            hgrResource.Visible = btnResource.Checked;
        }

        private void btnFinder_Click(object sender, EventArgs e)
        {
            hgrFinder.Visible = btnFinder.Checked;
        }


        /// <summary>
        /// TryParse writes straight into eType. On failure it sets eType to 0, and the tree isn't
        /// reloaded.
        /// </summary>
        private void cbbResource_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cbbResource.SelectedValue == null)
                return;
            if (int.TryParse(cbbResource.SelectedValue.ToString(), out eType))
            {
                LoadTreeView();
            }
        }

        /// <summary>
        /// Depth-first, case-insensitive search below a node. The first child whose text contains
        /// findText is selected, and the search stops at once.
        /// </summary>
        private bool FindNode(TreeView tree, TreeNode node, string findText)
        {
            if (node == null)
                return false;
            foreach (TreeNode tn in node.Nodes)
            {
                if (tn.Text.ToUpper().Contains(findText.ToUpper()))
                {
                    tree.SelectedNode = tn;
                    return true;
                }
                else
                {
                    if (FindNode(tree, tn, findText))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Each top-level node is checked first, then its subtree, so matches are found in tree
        /// order. Empty text does nothing, and when nothing matches a message is shown.
        /// </summary>
        private void btnFind_Click(object sender, EventArgs e)
        {
            if (txtFinder.Text == string.Empty)
                return;
            foreach (TreeNode node in Tree.Nodes)
            {
                if (node.Text.ToUpper().Contains(txtFinder.Text.ToUpper()))
                {
                    Tree.SelectedNode = node;
                    return;
                }
                else
                {
                    if (FindNode(Tree.SchemeTree, node, txtFinder.Text))
                        return;
                }
            }
            MessageBox.Show(Properties.CommonResource.mNoResults, Properties.CommonResource.cMessage, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Reloads the task list. The task query uses only the date range, so the selected node
        /// doesn't narrow it.
        /// </summary>
        private void Tree_AfterSelect(object sender, EventArgs e)
        {
            RefreshTasks();
        }


        /// <summary>
        /// Opens the task editor with id -1 and no task object. On OK the list is reloaded and the
        /// saved task, when the editor returns one, becomes current.
        /// </summary>
        private void btNewTask_Click(object sender, EventArgs e)
        {
            using (var frm = new TaskF(dm, -1, null, false))
            {
                if (frm.ShowDialog() == DialogResult.OK)
                {
                    RefreshTasks(frm.GetTask()?.id);
                }
            }
        }

        /// <summary>
        /// Opens the current task in the editor, in View mode when the button's Tag is set.
        /// </summary>
        private void btEditTask_Click(object sender, EventArgs e)
        {
            // Refreshing first re-evaluates the buttons against the database, so the Enabled check
            // below reflects the task's current state and not what was shown before.
            btRefresh_Click(sender, e);

            if (btEditTask.Enabled && grTasks.CurrentRow != null)
            {
                if (int.TryParse(grTasks.CurrentRow.Cells[0].Value?.ToString(), out int taskId))
                {
                    // The fourth argument is true only when the click came from the toolbar button
                    // and its Tag was set by refreshButtons (View mode).
                    using (var frm = new TaskF(dm, taskId, getTaskClass(grTasks.CurrentRow), sender is ToolStripButton tb ? tb.Tag != null : false))
                    {
                        if (frm.ShowDialog() == DialogResult.OK)
                        {
                            RefreshTasks(frm.GetTask()?.id);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a cMassTask from a task grid row: id, type, name and data from the cells, the EIC
        /// list from the database, and a parsed settings object for the relay or limiter types.
        /// Returns null for a null row, a type that doesn't parse, or any exception.
        /// </summary>
        private cMassTask getTaskClass(DataGridViewRow row)
        {
            if (row == null)
                return null;
            try
            {
                if (int.TryParse(row.Cells["fType"].Value.ToString(), out int ttask))
                {
                    // useDump is always switched on for tasks built here; ProcessDCU passes it to
                    // ClientAPI.
                    cMassTask mtask = new cMassTask()
                    {
                        id = int.Parse(row.Cells[0].Value?.ToString()),
                        tp = (eTaskType)ttask,
                        name = row.Cells["fNameTask"].Value?.ToString(),
                        data = row.Cells["fData"].Value?.ToString(),
                        useDump = true
                    };
                    if (mtask.id > 0)
                    {
                        // The EIC list is read from the database rather than from the grid,
                        // because the task query doesn't use it as a column.
                        mtask.eicList = dm.GetStringNE(string.Format("select listEIC from t_MassTasks where idTask={0}", mtask.id));
                    }
                    // Only the relay and threshold types get a settings object. Other types keep
                    // viewObj null and skip the parsing below.
                    switch (mtask.tp)
                    {
                        case eTaskType.GetRelay:
                        case eTaskType.SetRelay:
                            mtask.viewObj = new cApiDisconnectControl();
                            break;

                        case eTaskType.GetThreshold:
                        case eTaskType.SetThreshold:
                            mtask.viewObj = new cApiLimiter();
                            break;
                    }
                    if (mtask.viewObj != null)
                    {
                        // The stored task data string fills the settings object, which
                        // SetRelayState and SetLimiter later receive as the values to write.
                        mtask.viewObj.LoadFromString(mtask.data);
                    }
                    return mtask;
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Lets the user pick several meters from a tree of all resource types, with the last meter
        /// added anywhere preselected, and adds them to the current task.
        /// </summary>
        private void btAddMeter_Click(object sender, EventArgs e)
        {
            if (grTasks.CurrentRow != null)
            {
                if (int.TryParse(grTasks.CurrentRow.Cells[0].Value?.ToString(), out int taskId))
                {
                    try
                    {
                        // eType 0 and schetMode "1,2,4" are the tree filters used here;
                        // multiSelect returns a comma-separated list of feeder ids.
                        using (TreeFidersSelect frm = new TreeFidersSelect(new LoadTreeParams()
                                                                                {
                                                                                    dm = dm,
                                                                                    eType = 0,
                                                                                    showMeters = true,
                                                                                    schetMode = "1,2,4",
                                                                                    useCalcData = false,
                                                                                    multiSelect = true,
                                                                                    selectedFiders = MainVar.IdFiderLastMeterAdded > 0 ? MainVar.IdFiderLastMeterAdded.ToString() : ""
                                                                                       }
                                                                          ))
                        {
                            frm.Icon = Properties.Resources.ConfIcon;
                            if (frm.ShowDialog(this) == DialogResult.OK)
                            {
                                // Empty entries are dropped, so trailing or doubled commas don't
                                // produce empty ids.
                                string[] fids = frm.SelectedFiders.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                                // Each meter goes under the concentrator it hangs on, which the task then has.
                                TaskF.AddMeters(dm, taskId, fids);
                                // The concentrator grid is reloaded without a button refresh; the
                                // meter reload that follows refreshes the buttons once.
                                RefreshDCUs(taskId, false);
                                RefreshMeters(taskId);
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the current task after asking, provided the refreshed button state still allows
        /// it.
        /// </summary>
        private void btDelTask_Click(object sender, EventArgs e)
        {
            btRefresh_Click(sender, e);

            if (btDelTask.Enabled && grTasks.CurrentRow != null)
            {
                if (int.TryParse(grTasks.CurrentRow.Cells[0].Value?.ToString(), out int taskId))
                {
                    try
                    {
                        string msg = MainVar.ToLang(Config.Instance.activeLanguage, "Видалити поточне завдання?", "Delete selected task?", "Удалить задание?");
                        if (MessageBox.Show(this, msg, Properties.CommonResource.cDelete, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                            return;
                        // Meter rows and concentrator rows go before the task row, and all three
                        // statements are sent together in one ExecSQL call.
                        List<string> lstSql = new List<string>
                        {
                            $"delete from t_MassFiders where idTask={taskId};",
                            $"delete from t_MassDCU where idTask={taskId};",
                            $"delete from t_MassTasks where idTask={taskId};"
                        };
                        dm.ExecSQL(lstSql.ToArray());
                        // The first reload drops the deleted row; the refresh after it reloads the
                        // detail grids for whatever row is current now.
                        RefreshTasks();
                        btRefresh_Click(sender, e);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Removes meters from a task. The current row must carry a task id and a concentrator id
        /// to start.
        /// </summary>
        private void btDelMeter_Click(object sender, EventArgs e)
        {
            if (grMeters.CurrentRow != null
                && int.TryParse(grMeters.CurrentRow.Cells[0].Value?.ToString(), out int taskId)
                && int.TryParse(grMeters.CurrentRow.Cells[1].Value?.ToString(), out int DCUId))
            {
                try
                {
                    if (MessageBox.Show(this, Properties.CommonResource.btDisconnMeter + "?", Properties.CommonResource.cDelete, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                        return;
                    // Rows to remove are taken from the selected rows. If none are selected, the
                    // rows of the selected cells are used; if there are none of those, the current
                    // row. Each row appears only once.
                    List<DataGridViewRow> lst = new List<DataGridViewRow>();
                    foreach (DataGridViewRow row in grMeters.SelectedRows)
                    {
                        lst.Add(row);
                    }
                    if (lst.Count == 0)
                    {
                        foreach (DataGridViewCell cell in grMeters.SelectedCells)
                        {
                            if (!lst.Contains(grMeters.Rows[cell.RowIndex]))
                                lst.Add(grMeters.Rows[cell.RowIndex]);
                        }
                    }
                    if (lst.Count == 0 && grMeters.CurrentRow != null)
                    {
                        lst.Add(grMeters.CurrentRow);
                    }
                    if (lst.Count == 0)
                        return;

                    List<string> lstSql = new List<string>();
                    foreach (DataGridViewRow row in lst)
                    {
                        // Each row is deleted by its own task id (cell 0) and feeder id (cell 2).
                        // Rows whose ids don't parse are skipped.
                        if (int.TryParse(row.Cells[0].Value?.ToString(), out taskId))
                        {
                            if (int.TryParse(row.Cells[2].Value?.ToString(), out int idF))
                            {
                                lstSql.Add($"delete from t_MassFiders where idTask={taskId} and idF={idF}");
                            }
                        }
                    }
                    // taskId holds the id from the last parsed row, and that task's meters are
                    // reloaded.
                    dm.ExecSQL(lstSql.ToArray());
                    RefreshMeters(taskId);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Confirms and starts the current task, or in check mode resets its results and runs it
        /// again. Both end in RunMassTask with a task object built from the refreshed row.
        /// </summary>
        private void btConfirm_Click(object sender, EventArgs e)
        {
            // The refresh re-reads Enabled and Tag from the database state, so a task that another
            // user has just confirmed or run is treated accordingly.
            btRefresh_Click(sender, e);

            if (btConfirm.Enabled && grTasks.CurrentRow != null)
            {
                if (int.TryParse(grTasks.CurrentRow.Cells[0].Value?.ToString(), out int taskId))
                {
                    string taskName = grTasks.CurrentRow.Cells["fNameTask"].Value?.ToString();
                    // Check mode holds only when the click came from btConfirm and refreshButtons
                    // put an int into its Tag.
                    bool isCheck = sender == btConfirm && btConfirm.Tag is int;
                    string checkMsg;
                    if (isCheck)
                        checkMsg = MainVar.ToLang(Config.Instance.activeLanguage, "Перевірити виконання завдання на DCU\r\n" + taskName + "?", "Check task completion on DCU\r\n" + taskName + "?", "Проверить выполнение задания на DCU\r\n" + taskName + "?");
                    else
                        checkMsg = MainVar.ToLang(Config.Instance.activeLanguage, "Підтвердити та виконати поточне завдання\r\n" + taskName + "?", "Confirm and run selected task\r\n" + taskName + "?", "Подтвердить и запустить задание\r\n" + taskName + "?");
                    if (MessageBox.Show(null, checkMsg, Properties.CommonResource.mConfirm, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                        return;
                    try
                    {
                        if (isCheck)
                        {
                            // A re-check confirms the task again, clears its done date and info,
                            // resets every concentrator row, and clears the results only of meters
                            // that already have a concentrator and an id on it.
                            dm.ExecCommand(string.Format("UPDATE t_MassTasks set adminId={0}, dtConfirm={1},state={2}, dtDone=null, info=null WHERE idTask={3}", MainVar.UserInfo.userId, MainVar.SqlNow(), (int)eTaskState.Confirmed, taskId));
                            dm.ExecCommand(string.Format("UPDATE t_MassDCU set state={0},error=null,data=null WHERE idTask={1}", (int)eTaskState.Confirmed, taskId));
                            dm.ExecCommand(string.Format("UPDATE t_MassFiders set status=null,error=null,data=null WHERE idTask={0} AND iddcu is not null AND idondcu is not null", taskId));
                        }
                        else
                        {
                            // A plain confirm records the confirming user and time and resets
                            // every concentrator row to Confirmed; meter results are left as they
                            // are.
                            dm.ExecCommand(string.Format("UPDATE t_MassTasks set adminId={0}, dtConfirm={1},state={2} WHERE idTask={3}", MainVar.UserInfo.userId, MainVar.SqlNow(), (int)eTaskState.Confirmed, taskId));
                            dm.ExecCommand(string.Format("UPDATE t_MassDCU set state={0},error=null,data=null WHERE idTask={1}", (int)eTaskState.Confirmed, taskId));
                        }
                        // Reloading makes the confirmed task the current row, so getTaskClass
                        // reads the state just written.
                        RefreshTasks(taskId);
                        cMassTask task = getTaskClass(grTasks.CurrentRow);
                        task.dm = dm;
                        // Concentrators and their meter logical names come from the database, not
                        // from the grid.
                        task.dcuList = getDCUList(taskId);
                        task.updateProgressFunc = UpdateProgressGrid;
                        // Automatic re-runs need both the saved setting and the toolbar toggle.
                        // Without them, autoCheckInterval stays as set by getTaskClass.
                        if (Config.Instance.AutoCheckFailTasks && btCheckIfFail.Checked)
                        {
                            task.autoCheckInterval = Config.Instance.AutoCheckIntervalForFailTasksMin;
                        }
                        // Only queues the task; the thread starts on the next timer tick.
                        RunMassTask(task);
                    }
                    catch (Exception ex)
                    {
                        // When a confirm fails, the task goes back to New and the confirmation
                        // is dropped so it can be confirmed again. When a re-check fails, only the
                        // error text is stored.
                        if (!isCheck)
                        {
                            dm.ExecCommand(string.Format("UPDATE t_MassTasks set state={0}, adminId=null, dtConfirm=null, info='{1} {2}' WHERE idTask={3}", (int)eTaskState.New, Properties.CommonResource.cError, ex.Message.Replace("'", "''"), taskId));
                            dm.ExecCommand(string.Format("UPDATE t_MassDCU set state={0},error=null,data=null WHERE idTask={1}", (int)eTaskState.New, taskId));
                        }
                        else
                        {
                            dm.ExecCommand(string.Format("UPDATE t_MassTasks set info='{0} {1}' WHERE idTask={2}", Properties.CommonResource.cError, ex.Message.Replace("'", "''"), taskId));
                        }
                        RefreshTasks(taskId);
                        Err.ShowError(ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Reads, for every meter of the task, its concentrator and its LN parameter, and groups
        /// the names by concentrator. Rows with a NULL concentrator or name are skipped, so a
        /// concentrator whose meters have no LN is absent from the result.
        /// </summary>
        private Dictionary<int, List<string>> getMetersLogicalNames(int idTask)
        {
            List<KeyValuePair<int, string>> lst = new List<KeyValuePair<int, string>>();

            //ключ - DCU ID, значение - список LN
            var ret = dm.SelectNE(string.Format("select f.iddcu, p.val from t_MassFiders f, t_schet m, t_schetparam p WHERE f.idTask={0} and m.idfiders = f.idf and p.idschet=m.idschet and p.paramname='LN'", idTask));
            if (ret != null)
            {
                while (ret.Read())
                {
                    if (!(ret[0] is DBNull) && !(ret[1] is DBNull))
                    {
                        lst.Add(new KeyValuePair<int, string>(Convert.ToInt32(ret[0]), ret[1].ToString()));
                    }
                }
                ret.Close();
            }
            // Example: rows (7,"A"), (7,"B"), (9,"C") give {7: [A, B], 9: [C]}.
            return lst.GroupBy(x => x.Key).ToDictionary(g => g.Key, g => g.Select(v => v.Value).ToList());
        }

        /// <summary>
        /// Turns the grouped names into one cMassDCU per concentrator. ThreadFunc starts one worker
        /// for each entry in this list.
        /// </summary>
        private List<cMassDCU> getDCUList(int idTask)
        {
            var dcuDict = getMetersLogicalNames(idTask);
            List<cMassDCU> lst = new List<cMassDCU>();
            foreach (var item in dcuDict)
            {
                cMassDCU md = new cMassDCU
                {
                    idDCU = item.Key,
                    metersList = item.Value
                };
                lst.Add(md);
            }
            return lst;
        }

        /// <summary>
        /// Adds the task to the shared list (once per object), marks it for the periodic row
        /// reload, and makes sure the timer runs. The thread itself is started by taskTimer_Tick.
        /// </summary>
        private void RunMassTask(cMassTask task)
        {
            lock (lockObj)
            {
                if (tasksList == null)
                    tasksList = new List<cMassTask>();

                // Contains compares references, so a new object with the same id is added as a
                // separate entry.
                if (!tasksList.Contains(task))
                    tasksList.Add(task);
            }
            refreshTaskId = task.id;
            Cursor.Current = Cursors.WaitCursor;
            // Starting an already running timer changes nothing, so repeated confirms are harmless
            // here.
            taskTimer.Start();
        }

        /// <summary>
        /// Drives every mass task: brings due auto-checks back into tasksList, notices ended
        /// threads, starts threads for waiting tasks, queues failed tasks for a re-check, drops
        /// finished tasks, and every sixth tick reloads the watched task.
        /// </summary>
        private void taskTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // With both lists null it returns before Stop, so the timer keeps ticking idle
                // until RunMassTask fills a list.
                if (tasksList == null && autoTasksList == null)
                    return;

                // Stopped for the duration of the tick so that a slow tick can't overlap the next
                // one; it is started again at the end, also after an exception.
                taskTimer.Stop();

                lock (lockObj)
                {
                    if (autoTasksList != null)
                    {
                        // RemoveAt shifts the later entries down, so i is stepped back to avoid
                        // skipping the next one.
                        for (int i = 0; i < autoTasksList.Count; i++)
                        {
                            if (DateTime.Now >= autoTasksList[i].nextStart)
                            {
                                if (tasksList == null)
                                {
                                    tasksList = new List<cMassTask>();
                                }
                                // Clearing done lets the loop below start a new thread for the
                                // task in this same tick.
                                autoTasksList[i].done = false;
                                tasksList.Add(autoTasksList[i]);
                                autoTasksList.RemoveAt(i);
                                i--;
                            }
                        }
                    }
                    if (tasksList != null)
                    {
                        foreach (cMassTask task in tasksList)
                        {
                            // A thread that ended, also one that died without setting done (for
                            // example after an abort), leaves its task finished and threadless.
                            if (task.thread != null && task.thread.IsAlive == false)
                            {
                                task.done = true;
                                task.thread = null;
                                if (task.id == refreshTaskId)
                                {
                                    RefreshTasks(refreshTaskId);
                                    refreshTaskId = null;

                                    Cursor.Current = Cursors.Default;
                                }
                            }
                            // A task that isn't done and has no thread gets a fresh start time and
                            // thread. This covers new tasks and tasks just brought back from
                            // autoTasksList.
                            if (!task.done && task.thread == null)
                            {
                                task.startDate = DateTime.Now;
                                task.thread = createTaskThread(task);
                            }
                        }

                        foreach (cMassTask task in tasksList)
                        {
                            // A finished task with auto-check on and an error recorded, either its
                            // own text or any concentrator error, is queued for another run. Its
                            // start time is set once, when it first enters autoTasksList.
                            if (task.done && task.thread == null && task.autoCheckInterval != null)
                            {
                                //поток отработал, включен автоперезапуск по завершению и есть ошибки - добавляем задачу в очередь на повторный прогон
                                if (!string.IsNullOrEmpty(task.error) || (task.dcuError != null && task.dcuError.Count > 0))
                                {
                                    if (autoTasksList == null)
                                    {
                                        autoTasksList = new List<cMassTask>();
                                    }
                                    if (!autoTasksList.Contains(task))
                                    {
                                        // The delay is read from the configuration each time, not
                                        // from task.autoCheckInterval. Example: an interval of 30
                                        // schedules the next run 30 minutes from now.
                                        task.nextStart = DateTime.Now.AddMinutes(Config.Instance.AutoCheckIntervalForFailTasksMin);
                                        autoTasksList.Add(task);
                                    }
                                }
                            }
                        }
                        // Finished tasks leave tasksList. A task waiting for re-check lives only
                        // in autoTasksList until it is due.
                        tasksList.RemoveAll(x => x.done);
                    }
                    // While a task is watched, its row is reloaded on every sixth tick: timerCnt
                    // climbs 0 to 5 over five ticks, and the sixth tick reloads and resets it to
                    // 0. The wait cursor is kept on throughout.
                    if (refreshTaskId != null)
                    {
                        if (timerCnt >= 5)
                        {
                            timerCnt = 0;
                            RefreshTasks(refreshTaskId);
                            if (Cursor.Current != Cursors.WaitCursor)
                                Cursor.Current = Cursors.WaitCursor;
                        }
                        else
                            timerCnt++;
                    }
                }

            }
            catch
            {
            }
            // Runs on every path after the early return, so an exception inside the tick doesn't
            // stop scheduling.
            taskTimer.Start();
        }

        /// <summary>
        /// Creates a new Thread with default settings, which makes it a foreground thread that
        /// keeps the process alive until it ends. CloseAllThread ends such threads when the form
        /// closes.
        /// </summary>
        private Thread createTaskThread(cMassTask t)
        {
            Thread th = new Thread(ThreadFunc);
            th.Start(t);
            return th;
        }

        /// <summary>
        /// Runs one mass task on its own thread. It marks the task and its concentrators InProcess,
        /// starts a parallel worker per concentrator that isn't finished yet, waits for all of
        /// them, then writes the final states and errors in one batch and marks the task done.
        /// </summary>
        private void ThreadFunc(object t)
        {
            if (t == null || !(t is cMassTask))
                return;

            cMassTask task = t as cMassTask;
            // A run (also a re-check) reports the errors of its own concentrators only.
            task.dcuError = null;

            try
            {
                // The task is marked InProcess both in the database and in the grid before any
                // check, so even an invalid task shows that it ran.
                task.dm.ExecCommandNE(string.Format("Update t_MassTasks set state={0} where idTask={1}", (int)eTaskState.InProcess, task.id));
                UpdateDataInTaskGrid(task, eTaskState.InProcess);
                // Clearing procdone resets every concentrator's progress for this run.
                task.dm.ExecCommand(string.Format("UPDATE t_MassDCU set state={0}, procdone=null where idTask={1}", (int)eTaskState.InProcess, task.id));
                UpdateDataInDCUGrid(task, 0, eTaskState.InProcess, null, false, true);
                // Type 0 and an empty concentrator list throw, and the catch below records the
                // message as the task's error.
                if (task.tp == 0)
                    throw new Exception("Empty task type");

                if (task.dcuList == null || task.dcuList.Count <= 0)
                    throw new Exception("Empty DCU list");

                // One token source per run. Only ProcessDCU checks it, and only between its
                // connection steps.
                task.dcuTaskList = new List<Task>();
                task.cts = new CancellationTokenSource();
                foreach (cMassDCU item in task.dcuList)
                {
                    int? idOnDCU = null;
                    int dcuId = item.idDCU;
                    // A concentrator is skipped when its state, id on the concentrator and
                    // progress are all set and the progress doesn't parse as a number below 100.
                    // Example: progress 100 is skipped, while progress 40, or no progress yet, is
                    // run again.
                    var reader = task.dm.SelectNE(string.Format("select state,idondcu,procdone from t_MassDCU where idtask={0} and iddcu={1}", task.id, dcuId));
                    if (reader != null)
                    {
                        if (reader.Read())
                        {
                            var s = reader[0];
                            var id = reader[1];
                            var proc = reader[2];
                            if (!(s is DBNull) && !(id is DBNull) && !(proc is DBNull))
                            {
                                if (proc is DBNull || !float.TryParse(proc.ToString(), out float ip) || !(ip < 100))
                                {
                                    reader.Close();
                                    continue;
                                }
                            }
                            // A known id on the concentrator is passed to the worker and stored on
                            // the item, so the relay calls carry on with the same job on the
                            // concentrator.
                            if (!(id is DBNull) && int.TryParse(id.ToString(), out int idInt))
                            {
                                idOnDCU = idInt;
                                item.idOnDCU = idOnDCU;
                            }
                        }
                        reader.Close();
                    }
                    // dcuId and idOnDCU are locals declared inside the loop body, so each lambda
                    // keeps its own values.
                    var dcuTask = Task.Run(() => ProcessDCU(task, dcuId, idOnDCU, Config.Instance.UseLogDetail));
                    task.dcuTaskList.Add(dcuTask);
                }

                // Blocks this thread until every concentrator worker ends. Workers report failures
                // through task.dcuError and don't throw.
                Task.WaitAll(task.dcuTaskList.ToArray());

                List<string> upd = new List<string>();
                string error = "";
                // All concentrators are first set to Done; the loop below sets DoneWithError on
                // the failed ones, so the later statements in the batch win for those.
                upd.Add(string.Format("UPDATE t_MassDCU set state={0}, error=null where idTask={1}", (int)eTaskState.Done, task.id));
                UpdateDataInDCUGrid(task, 0, eTaskState.Done, "");

                // Failed concentrators get their error text, and all their meters are set to
                // 'error' with error and data cleared. The text builds up task info such as "Error
                // on DCU 12: Connect error: ...".
                if (task.dcuError != null)
                {
                    foreach (var dcuError in task.dcuError)
                    {
                        upd.Add(string.Format("Update t_MassDCU set state={0}, error='{1}', data=null where idTask={2} and idDCU={3}", (int)eTaskState.DoneWithError, dcuError.Value?.Replace("'", "''"), task.id, dcuError.Key));
                        UpdateDataInDCUGrid(task, dcuError.Key, eTaskState.DoneWithError, dcuError.Value);
                        //обновляем ошибки для счетчиков на ДЦУ
                        upd.Add(string.Format("Update t_MassFiders set status='error', error=null, data=null where idTask={0} and idDCU={1}", task.id, dcuError.Key));
                        UpdateMassFidersGrid(task.id, dcuError.Key, 0, "error", "", "", null);
                        error += $"Error on DCU {dcuError.Key}: {dcuError.Value}\r\n";
                    }
                }
                // The task is Done when no concentrator failed and DoneWithError otherwise. Its
                // info is NULL when no error text was collected.
                upd.Add(string.Format("Update t_MassTasks set dtDone={0},state={1}, info={2} where idTask={3}",
                    MainVar.SqlNow(), (task.dcuError == null ? (int)eTaskState.Done : (int)eTaskState.DoneWithError),
                    (error == "" ? "null" : "'" + error.Replace("'", "''") + "'"),
                    task.id));
                task.dm.ExecSQL(upd.ToArray());

                // done is set only after the database batch. From here the timer sees the thread
                // as ended and may queue an auto-check.
                task.done = true;
                UpdateDataInTaskGrid(task, task.dcuError == null ? eTaskState.Done : eTaskState.DoneWithError, error, true);
            }
            catch (Exception ex)
            {
                // Any exception in the setup or the final batch marks the task and all its
                // concentrators DoneWithError, with the message stored in the task info.
                task.dm.ExecCommandNE(string.Format("Update t_MassTasks set dtDone={0}, state={1}, info='{2} {3}' where idTask={4}",
                    MainVar.SqlNow(), (int)eTaskState.DoneWithError, Properties.CommonResource.cError1, ex.Message.Replace("'", "''"), task.id));
                UpdateDataInTaskGrid(task, eTaskState.DoneWithError, Properties.CommonResource.cError1 + " " + ex.Message, true);
                task.dm.ExecCommandNE(string.Format("UPDATE t_MassDCU set state={0} where idTask={1}", (int)eTaskState.DoneWithError, task.id));
                task.done = true;
                UpdateDataInDCUGrid(task, 0, eTaskState.DoneWithError);
            }
            // Called on the worker thread: RefreshTasks switches to the UI thread.
            RefreshTasks(task.id);
        }

        /// <summary>
        /// Talks to one concentrator: reads its address, port, timeout and password, opens a
        /// ClientAPI session over HTTPS, runs the task's operation for that concentrator's meters
        /// and writes each meter's result. A closed connection is retried; any other failure
        /// becomes this concentrator's entry in task.dcuError.
        /// </summary>
        private void ProcessDCU(cMassTask task, int dcuId, int? idOnDCU, bool useLog)
        {
            ecLogger msgLogger = null;
            if (useLog)
            {
                // With detailed logging on, each task and concentrator pair gets its own trace
                // file, e.g. MassTask_15_DCU_3.log in the log folder.
                msgLogger = new ecLogger(".\\log", string.Format("MassTask_{0}_DCU_{1}.log", task.id, dcuId), MsgType.TRACE, IntPtr.Zero, null);
            }

            int tryCounter = 0;

            // The loop repeats only through the continue in the closed-connection branch; success
            // and every other outcome break out.
            while (true)
            {
                try
                {
                    // The names come from the list built by getDCUList for this concentrator.
                    List<string> metersList = task.dcuList.FirstOrDefault(x => x.idDCU == dcuId).metersList;
                    string dcuIP = null;
                    int dcuPort = 0, readTm = 0;
                    string passw = null;
                    // Address, port and read timeout come from the concentrator's port
                    // description; the password is read from the same query and a NULL one is kept
                    // as null.
                    var dr = task.dm.SelectNE(string.Format("select ipadres,ipport,readtm,passw from t_portdescr d, t_ports p, t_schet m where d.idfiders={0} and p.idports=d.idports and m.idfiders=d.idfiders", dcuId));
                    if (dr == null)
                    {
                        throw new Exception(string.Format("Port is not found for DCU={0}", dcuId));
                    }
                    if (dr.Read())
                    {
                        dcuIP = dr[0].ToString();
                        dcuPort = Convert.ToInt32(dr[1]);
                        readTm = Convert.ToInt32(dr[2]);
                        passw = dr[3] is DBNull ? null : dr[3].ToString();
                    }
                    dr.Close();
                    // Finding no row leaves the address empty, so a missing port description fails
                    // here with the "not defined" message.
                    if (string.IsNullOrEmpty(dcuIP) || dcuPort <= 0)
                    {
                        throw new Exception(string.Format("DCU IP address or port is not defined (for DCU={0})", dcuId));
                    }
                    // Cancellation (from CloseAllThread) ends the loop quietly, with no error
                    // recorded and no results written.
                    if (task.cts.IsCancellationRequested)
                        break;

                    ClientAPI api = new ClientAPI($"https://{dcuIP}:{dcuPort}", task.useDump, readTm, msgLogger);
                    // The stored password text is sent as the login; when none is stored a fixed
                    // default login is used. A failed login throws "Connect error", which is not
                    // retried.
                    if (!api.GetToken(string.IsNullOrEmpty(passw) ? $"{"admin"};{"admin"}" : passw, out string err))
                    {
                        throw new Exception("Connect error: " + err);
                    }
                    if (task.cts.IsCancellationRequested)
                        break;

                    // The configuration value ApiWaitTimeoutSec, when present and numeric,
                    // replaces the API's total wait time.
                    var timeout = MainVar.GetConfigValue("ApiWaitTimeoutSec", api.TotalWaitSec);
                    if (timeout != null && int.TryParse(timeout.ToString(), out int intValue))
                    {
                        api.TotalWaitSec = intValue;
                    }

                    // Result statements are gathered and run in one batch after the operation, so
                    // a failure in the middle writes none of this concentrator's meter rows.
                    List<string> updSql = new List<string>();
                    switch (task.tp)
                    {
                        case eTaskType.GetRelay:
                        case eTaskType.SetRelay:
                            List<cApiDisconnectControl> dcList = null;
                            if (task.tp == eTaskType.GetRelay)
                            {
                                // The callback stores the concentrator's job id in the database
                                // and grid as soon as it is known. The known id is passed so an
                                // interrupted job can be continued.
                                dcList = api.GetRelayState(metersList, UpdateTaskIdOnDCU, task, dcuId, idOnDCU);
                            }
                            else
                            {
                                dcList = api.SetRelayState(task.viewObj as cApiDisconnectControl, metersList, UpdateTaskIdOnDCU, task, dcuId, idOnDCU);
                            }
                            if (dcList != null)
                            {
                                foreach (var dc in dcList)
                                {
                                    // Each value becomes a quoted SQL literal with doubled single
                                    // quotes, or the bare word null. UpdateMassFidersGrid later
                                    // strips the quotes and treats the text "null" as "leave
                                    // unchanged".
                                    string s = string.IsNullOrEmpty(dc.state) ? "null" : "'" + dc.state.Replace("'", "''") + "'";
                                    string e = string.IsNullOrEmpty(dc.error) ? "null" : "'" + dc.error.Replace("'", "''") + "'";
                                    string d = dc.GetDataString();
                                    d = string.IsNullOrEmpty(d) ? "null" : "'" + d.Replace("'", "''") + "'";
                                    // Finds the meter's feeder by its LN value. A result that
                                    // isn't positive (no match) skips the meter in both the
                                    // database and the grid.
                                    int idF = dm.GetNumberNE("select m.idfiders from t_schetparam p, t_schet m where p.paramname='LN' and p.val='" + dc.ln?.Replace("'", "''") + "' and m.idschet=p.idschet");
                                    if (idF > 0)
                                    {
                                        updSql.Add(string.Format("update t_MassFiders set status={0}, error={1}, data={2} where idTask={3} and idDcu={4} and idF={5}", s, e, d, task.id, dcuId, idF));
                                        UpdateMassFidersGrid(task.id, dcuId, idF, s, e, d, idOnDCU);
                                    }
                                }
                            }
                            break;

                        case eTaskType.GetThreshold:
                        case eTaskType.SetThreshold:
                            List<cApiLimiter> lsList = null;
                            if (task.tp == eTaskType.GetThreshold)
                            {
                                // The limiter calls get no id on the concentrator, so a reconnect
                                // starts them afresh.
                                lsList = api.GetLimiter(metersList, UpdateTaskIdOnDCU, task, dcuId);
                            }
                            else
                            {
                                lsList = api.SetLimiter(task.viewObj as cApiLimiter, metersList, UpdateTaskIdOnDCU, task, dcuId);
                            }
                            if (lsList != null)
                            {
                                // Taken once, so every threshold saved in this run carries the
                                // same time.
                                DateTime dt = DateTime.Now;
                                foreach (var dc in lsList)
                                {
                                    string s = string.IsNullOrEmpty(dc.state) ? "null" : "'" + dc.state.Replace("'", "''") + "'";
                                    string e = string.IsNullOrEmpty(dc.error) ? "null" : "'" + dc.error.Replace("'", "''") + "'";
                                    string d = dc.GetDataString();
                                    d = string.IsNullOrEmpty(d) ? "null" : "'" + d.Replace("'", "''") + "'";
                                    int idF = dm.GetNumberNE("select m.idfiders from t_schetparam p, t_schet m where p.paramname='LN' and p.val='" + dc.ln?.Replace("'", "''") + "' and m.idschet=p.idschet");
                                    if (idF > 0)
                                    {
                                        updSql.Add(string.Format("update t_MassFiders set status={0}, error={1}, data={2} where idTask={3} and idDcu={4} and idF={5}", s, e, d, task.id, dcuId, idF));
                                        UpdateMassFidersGrid(task.id, dcuId, idF, s, e, d, idOnDCU);
                                        //если информация о пороге активной мощности получена
                                        //то также сохрняем ее в базе данных в ветке счетчика        
                                        if (dc.state == "completed")
                                        {
                                            // For a completed meter the threshold is also saved to
                                            // its tree node (FIDER or CALCDATA) in t_nodeparam,
                                            // when such a node exists.
                                            int idNode = dm.GetNumberNE(string.Format("select idnode from t_conftree where typedenom in ('FIDER','CALCDATA') and objref={0}", idF));
                                            if (idNode > 0)
                                            {
                                                double? thr = null;
                                                // A read saves the threshold that the meter
                                                // reported; a write saves the threshold that the
                                                // task asked for.
                                                if (task.tp == eTaskType.GetThreshold)
                                                {
                                                    thr = dc.threshold_normal;
                                                }
                                                else
                                                {
                                                    thr = (task.viewObj as cApiLimiter)?.threshold_normal;
                                                }
                                                if (thr != null)
                                                {
                                                    // On PostgreSQL a row that conflicts with an
                                                    // existing one is skipped, so the batch isn't
                                                    // aborted by a duplicate.
                                                    updSql.Add($"insert into t_nodeparam (idnode,paramdenom,paramval,dateval,iduser) values ({idNode},'Threshold','{thr}',{MainVar.DateToDateTimeFormat(dt)},{MainVar.UserInfo.userId}){(MainVar.cDB_TYPE == "PG" ? " ON CONFLICT DO NOTHING" : "")}");
                                                }
                                            }

                                        }
                                    }
                                }
                            }
                            break;

                        default:
                            throw new Exception($"Unknown task type {task.tp}");
                    }
                    // Falls back to the application's local database object when the task carries
                    // none.
                    if (task.dm != null)
                    {
                        task.dm.ExecSQL(updSql.ToArray());
                    }
                    else
                    {
                        MainVar.localDM.ExecSQL(updSql.ToArray());
                    }
                    //успешно отработали цикл - выходим
                    break;
                }
                catch (Exception e)
                {
                    // Taken so that the parallel workers of one task don't write task.dcuError at
                    // the same time.
                    lock (lockObj)
                    {
                        msgLogger?.ToLogError($"ProcessDCU exception: taskId={task.id} dcuId={dcuId} {e.Message}");

                        //проверяем на разрыв соединения
                        if (e.Message.Contains("connection was closed") || (e.InnerException != null && e.InnerException.Message.Contains("connection was closed")))
                        {
                            //если не удалось переподключится 4 раза - выдаем ошибку
                            if (tryCounter <= 3)
                            {
                                // A closed connection is retried while tryCounter is 3 or less, so
                                // four retries in all: the fifth failure reaches the error branch.
                                tryCounter++;

                                if (!idOnDCU.HasValue)
                                {
                                    // When the id wasn't known yet, the id that the callback may
                                    // already have stored is read back. A result of int.MinValue
                                    // means none was found.
                                    var val = task.dm.GetNumberNE($"select max(idondcu) from t_MassDCU where idtask={task.id} and iddcu={dcuId}");
                                    if (val != int.MinValue)
                                        idOnDCU = val;

                                    //обновляем idOnDCU в БД и в гриде ДЦУ
                                    if (idOnDCU != null)
                                        UpdateTaskIdOnDCU(task, dcuId, idOnDCU.Value);
                                }
                                // A retry happens only with a known id, so the repeated call
                                // continues the same job; without one the error is recorded.
                                if (idOnDCU.HasValue)
                                {
                                    msgLogger?.ToLogError($"ProcessDCU error: connection was closed for dcuId={dcuId} taskId={task.id} - try to reconnect (attempt={tryCounter})");
                                    continue;
                                }
                                msgLogger?.ToLogError($"ProcessDCU error: connection was closed for dcuId={dcuId} taskId={task.id} - Also Id on DCU cannot received");
                            }
                            else
                            {
                                msgLogger?.ToLogError($"ProcessDCU error: connection was closed for dcuId={dcuId} taskId={task.id} after {tryCounter} retries");
                            }
                        }
                        // Any older entry for this concentrator is replaced, so the dictionary
                        // holds only its latest error, i.e. the message plus the inner message.
                        if (task.dcuError == null)
                        {
                            task.dcuError = new Dictionary<int, string>();
                        }
                        if (task.dcuError.ContainsKey(dcuId))
                        {
                            task.dcuError.Remove(dcuId);
                        }
                        if (!task.dcuError.ContainsKey(dcuId))
                        {
                            task.dcuError.Add(dcuId, e.Message + " " + e.InnerException?.Message);
                        }
                    }
                    // Every failure that isn't retried ends this worker; the task thread then sees
                    // it through dcuError.
                    break;
                }
            }
        }

        /// <summary>
        /// Reloads the tasks while keeping the current task selected, then reloads its
        /// concentrators and meters. Each detail reload also refreshes the buttons.
        /// </summary>
        private void btRefresh_Click(object sender, EventArgs e)
        {
            // Despite its name this holds the task id from cell 0, which RefreshTasks uses to find
            // the row again.
            int? rowIdx = grTasks.CurrentRow != null ? Convert.ToInt32(grTasks.CurrentRow.Cells[0].Value.ToString()) : (int?)null;
            RefreshTasks(rowIdx);
            // Read again after the reload, because the current row may have changed.
            int? taskId = grTasks.CurrentRow != null ? Convert.ToInt32(grTasks.CurrentRow.Cells[0].Value.ToString()) : (int?)null;
            RefreshDCUs(taskId);
            RefreshMeters(taskId);
        }
        /// <summary>
        /// Draws the relay column from the meter's stored result data, decoded by the current
        /// task's type, and colors the status column from the raw status.
        /// </summary>
        private void grMeters_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (e.RowIndex >= 0 && e.ColumnIndex == mRelayStateIdx)
            {
                //поле Реле - получаем найстройки в зависимости от типа задачи (Реле/Лимиты), десериализуем и смотрим улучшенный статус
                try
                {
                    // The task type comes from the current task row. A row that can't be read
                    // shows "?", and any exception leaves the cell unformatted.
                    if (int.TryParse(grTasks.CurrentRow?.Cells["fType"].Value.ToString(), out int ttask))
                    {
                        cApiObj viewobj = null;
                        switch ((eTaskType)ttask)
                        {
                            case eTaskType.GetRelay:
                            case eTaskType.SetRelay:
                                viewobj = new cApiDisconnectControl();
                                break;

                            case eTaskType.GetThreshold:
                            case eTaskType.SetThreshold:
                                viewobj = new cApiLimiter();
                                break;
                        }
                        if (viewobj != null)
                        {
                            // The meter's data cell holds the serialized API answer;
                            // LoadFromString fills the object from it.
                            viewobj.LoadFromString(grMeters.Rows[e.RowIndex].Cells[mDataIdx].Value?.ToString());
                            if (viewobj is cApiDisconnectControl dc)
                            {
                                if (ttask == (int)eTaskType.GetRelay)
                                {
                                    // A relay read shows ON or OFF, green for connected and pink
                                    // for disconnected.
                                    e.Value = relayStateToStr(dc);
                                    if (dc.output_state == "connected")
                                    {
                                        e.CellStyle.BackColor = Color.LightGreen;
                                    }
                                    else if (dc.output_state == "disconnected")
                                    {
                                        e.CellStyle.BackColor = Color.LightPink;
                                    }
                                }
                                else if (ttask == (int)eTaskType.SetRelay)
                                {
                                    // A relay write shows the new state with the transition, e.g.
                                    // "ON (OFF -> ON)".
                                    e.Value = relayStateToStr(dc, true);
                                    if (dc.output_state == "connected")
                                    {
                                        e.CellStyle.BackColor = Color.LightGreen;
                                    }
                                    else if (dc.output_state == "disconnected")
                                    {
                                        e.CellStyle.BackColor = Color.LightPink;
                                    }
                                }
                                else
                                {
                                    e.Value = "?";
                                }
                            }
                            else if (viewobj is cApiLimiter lim)
                            {
                                // Only a threshold read is formatted; for a threshold write the
                                // cell keeps its raw value.
                                if (ttask == (int)eTaskType.GetThreshold)
                                {
                                    e.Value = limiterStateToStr(lim);
                                    if (lim.output_state == "connected")
                                    {
                                        e.CellStyle.BackColor = Color.LightGreen;
                                    }
                                    else if (lim.output_state == "disconnected")
                                    {
                                        e.CellStyle.BackColor = Color.LightPink;
                                    }
                                }
                            }
                        }
                        else
                        {
                            e.Value = "?";
                        }
                    }
                    else
                    {
                        e.Value = "?";
                    }
                }
                catch { }
            }
            else
            if (e.RowIndex >= 0 && e.ColumnIndex == mStatusIdx)
            {
                // The text shown in the status column comes from the raw status column, so the two
                // columns must both exist.
                var val = grMeters.Rows[e.RowIndex].Cells[mStatusIdx2].Value;
                if (val != null && val.ToString() == "completed")
                {
                    e.CellStyle.BackColor = Color.LightGreen;
                }
                else
                if (val != null && val.ToString() == "error")
                {
                    e.CellStyle.BackColor = Color.LightCoral;
                }
                else
                if (val != null && val.ToString() == "finished with error")
                {
                    e.CellStyle.BackColor = Color.LightPink;
                }
                else
                if (val != null && val.ToString() == "excluded")
                {
                    e.CellStyle.BackColor = Color.LightGray;
                }
                // Known statuses are translated; any other status is shown as it stands, and null
                // stays empty.
                e.Value = statusToStr(val);
            }
        }

        /// <summary>
        /// Shows the task type and state as text. The state also sets the row color, which takes
        /// the live thread list and the success percent into account.
        /// </summary>
        private void grTasks_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (e.RowIndex >= 0)
            {
                if (e.ColumnIndex == taskTypeIdx)
                {
                    // The stored number is turned into the enum's description; an unknown value
                    // shows as empty.
                    e.Value = taskTypeToStr(grTasks.Rows[e.RowIndex].Cells[e.ColumnIndex].Value);
                    return;
                }
                // A stored Confirmed or InProcess state without a live thread in this process is
                // shown as "not running" in gray, e.g. after the program was restarted mid-run.
                if (e.ColumnIndex == taskStateIdx && int.TryParse(grTasks.Rows[e.RowIndex].Cells[e.ColumnIndex].Value?.ToString(), out int vTaskState))
                {
                    //статус выполнения
                    bool needRestart = false;
                    eTaskState val = (eTaskState)vTaskState;
                    //если статус "выполняется", а поток в oбъекте уже отработал - выводим состояние "Не запущено"
                    if ((val == eTaskState.Confirmed || val == eTaskState.InProcess) && !isTaskRunning(grTasks.Rows[e.RowIndex].Cells[0].Value))
                    {
                        needRestart = true;
                        e.Value = needRestartStr;
                    }
                    else
                    {
                        e.Value = taskStateToStr(val);
                    }
                    // Done is green when the success percent is 100 or more, or when the percent
                    // is missing, and light yellow below 100. Example: 75.00 gives yellow.
                    if (val == eTaskState.Done)
                    {
                        if (float.TryParse(grTasks.Rows[e.RowIndex].Cells["fProc"].Value?.ToString(), out float proc))
                        {
                            if (proc >= 100)
                            {
                                grTasks.Rows[e.RowIndex].DefaultCellStyle.BackColor = Color.LightGreen;
                            }
                            else
                            {
                                grTasks.Rows[e.RowIndex].DefaultCellStyle.BackColor = Color.LightGoldenrodYellow;
                            }
                        }
                        else
                            grTasks.Rows[e.RowIndex].DefaultCellStyle.BackColor = Color.LightGreen;
                    }
                    else if (val == eTaskState.DoneWithError)
                    {
                        grTasks.Rows[e.RowIndex].DefaultCellStyle.BackColor = Color.LightCoral;
                    }
                    else if (val == eTaskState.InProcess && !needRestart)
                    {
                        grTasks.Rows[e.RowIndex].DefaultCellStyle.BackColor = Color.LightYellow;
                    }
                    else if (needRestart)
                    {
                        grTasks.Rows[e.RowIndex].DefaultCellStyle.BackColor = Color.LightGray;
                    }
                }
            }
        }

        /// <summary>
        /// Writes state, info and a done time into the grid row of a task without reloading it.
        /// None and null mean "leave unchanged", and dtDone puts the local current time.
        /// </summary>
        private void UpdateDataInTaskGrid(cMassTask task, eTaskState state = eTaskState.None, string info = null, bool dtDone = false)
        {
            if (grTasks.InvokeRequired)
            {
                grTasks.BeginInvoke((Action)(() =>
                {
                    UpdateDataInTaskGrid(task, state, info, dtDone);
                }));

                return;
            }

            foreach (DataGridViewRow row in grTasks.Rows)
            {
                // Cell 0 must hold a boxed int. The first row with the task id is changed and the
                // loop stops.
                if ((int)row.Cells[0].Value == task.id)
                {
                    if (state != eTaskState.None)
                        row.Cells["fTaskState"].Value = (int)state;
                    if (info != null)
                        row.Cells["fInfo"].Value = info;
                    if (dtDone)
                        row.Cells["fdtDone"].Value = DateTime.Now;
                    grTasks.Refresh();
                    break;
                }
            }
        }

        /// <summary>
        /// Writes a state, an error text or an empty percent into the concentrator grid. Only rows
        /// of the given task are touched, and idDcu 0 accepts any concentrator of it. In every case
        /// only the first matching row is changed, since the loop stops there.
        /// </summary>
        private void UpdateDataInDCUGrid(cMassTask task, int idDcu, eTaskState state = eTaskState.None, string info = null, bool dtDone = false, bool clearProc = false)
        {
            if (grTaskOnDCU.InvokeRequired)
            {
                grTaskOnDCU.BeginInvoke((Action)(() =>
                {
                    UpdateDataInDCUGrid(task, idDcu, state, info, dtDone, clearProc);
                }));

                return;
            }

            foreach (DataGridViewRow row in grTaskOnDCU.Rows)
            {
                if (int.TryParse(row.Cells[0].Value?.ToString(), out int tskId) && tskId == task.id)
                {
                    if (idDcu != 0)
                    {
                        if (!int.TryParse(row.Cells[1].Value?.ToString(), out int dcuId) || dcuId != idDcu)
                            continue;
                    }
                    // The state goes into the fdcustatus column; grTaskOnDCU_CellFormatting reads
                    // that column to draw the state.
                    if (state != eTaskState.None)
                        row.Cells["fdcustatus"].Value = (int)state;
                    if (info != null)
                        row.Cells["fdcuError"].Value = info;
                    if (clearProc)
                        row.Cells["fdcuProc"].Value = DBNull.Value;
                    grTaskOnDCU.Refresh();
                    break;
                }
            }
        }

        /// <summary>
        /// Callback for ClientAPI: stores the concentrator's job id for the task in t_MassDCU and
        /// t_MassFiders and shows it in cell 2 of the concentrator grid. It runs on the UI thread,
        /// so the database writes are made there too.
        /// </summary>
        private void UpdateTaskIdOnDCU(cMassTask task, int idDcu, int idTaskOnDcu)
        {
            if (grTaskOnDCU.InvokeRequired)
            {
                grTaskOnDCU.BeginInvoke((Action)(() =>
                {
                    UpdateTaskIdOnDCU(task, idDcu, idTaskOnDcu);
                }));

                return;
            }

            if (task?.dm != null)
            {
                // Both tables get the same id. The meter rows need it for the re-check query,
                // which clears only rows with an id on the concentrator.
                task.dm.ExecCommandNE(string.Format("Update t_MassDCU set idOnDCU={0} where idTask={1} and idDCU={2}", idTaskOnDcu, task.id, idDcu));
                task.dm.ExecCommand(string.Format("Update t_MassFiders set idOnDCU={0} where idTask={1} and idDCU={2}", idTaskOnDcu, task.id, idDcu));

                foreach (DataGridViewRow row in grTaskOnDCU.Rows)
                {
                    if ((int)row.Cells[0].Value == task.id && (int)row.Cells[1].Value == idDcu)
                    {
                        row.Cells[2].Value = idTaskOnDcu;
                        grTaskOnDCU.Refresh();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Progress callback set on the task as updateProgressFunc. It stores a concentrator's
        /// percent in the database, sets the task's summary cell, and updates the concentrator row
        /// when that task is the one displayed.
        /// </summary>
        private void UpdateProgressGrid(cMassTask task, int? dcuId, int? idOnDCU, float progres)
        {
            if (grTasks.InvokeRequired)
            {
                grTasks.BeginInvoke((Action)(() =>
                {
                    UpdateProgressGrid(task, dcuId, idOnDCU, progres);
                }));

                return;
            }

            foreach (DataGridViewRow row in grTasks.Rows)
            {
                if ((int)row.Cells[0].Value == task.id)
                {
                    // Only tasks that are still in tasksList are handled here; otherwise only the
                    // concentrator grid is updated.
                    var tl = tasksList?.FindAll(x => x.id == task.id);
                    if (tl != null)
                    {
                        // The database is written only when both ids are known. At 100 or more the
                        // concentrator row is also set to Done.
                        if (dcuId != null && idOnDCU != null)
                        {
                            if (progres >= 100)
                            {
                                task.dm.ExecCommandNE(string.Format("Update t_MassDCU set procDone={0}, state={1} where idTask={2} and idDCU={3} and idOnDCU={4}", MainVar.ToDot(progres.ToString("F2")), (int)eTaskState.Done, task.id, dcuId, idOnDCU));
                            }
                            else
                            {
                                task.dm.ExecCommandNE(string.Format("Update t_MassDCU set procDone={0} where idTask={1} and idDCU={2} and idOnDCU={3}", MainVar.ToDot(progres.ToString("F2")), task.id, dcuId, idOnDCU));
                            }
                        }
                        int tasksCnt = tl.Count;
                        // The summary adds the progress of all concentrators of every list entry
                        // with this id and divides by the number of entries. Example: one entry
                        // with concentrators at 30 and 50 gives 80.00.
                        int progresSum = tl.Sum(x => x.dcuList.Sum(d => d.progress));
                        row.Cells[taskProcIdx].Value = (progresSum / (double)tasksCnt).ToString("F2");
                        grTasks.Refresh();
                    }
                    // The concentrator grid is touched only when its first row belongs to this
                    // task, i.e. when the user is viewing it.
                    if (grTaskOnDCU.Rows.Count > 0 && (int)grTaskOnDCU.Rows[0].Cells[0].Value == task.id)
                    {
                        foreach (DataGridViewRow row2 in grTaskOnDCU.Rows)
                        {
                            var rowDcuId = (int)row2.Cells[1].Value;
                            if (rowDcuId == dcuId)
                            {
                                row2.Cells["fdcuProc"].Value = progres.ToString("F2");
                                if (progres >= 100)
                                {
                                    row2.Cells["fdcustatus"].Value = (int)eTaskState.Done;
                                }
                                break;
                            }
                        }

                        grTaskOnDCU.Refresh();
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Writes one meter's result into the meter grid. st, dcerr and data are SQL literals:
        /// surrounding quotes are trimmed and the text "null" leaves the cell unchanged. idF 0
        /// accepts any meter of the concentrator, and the first matching row is updated.
        /// </summary>
        private void UpdateMassFidersGrid(int taskId, int dcuId, int idF, string st, string dcerr, string data, int? idOnDcu)
        {
            if (grMeters.InvokeRequired)
            {
                grMeters.BeginInvoke((Action)(() =>
                {
                    UpdateMassFidersGrid(taskId, dcuId, idF, st, dcerr, data, idOnDcu);
                }));

                return;
            }

            foreach (DataGridViewRow row in grMeters.Rows)
            {
                try
                {
                    // The grid holds one task's meters, so a row of another task ends the whole
                    // update.
                    if ((int)row.Cells[0].Value != taskId)
                        return;
                    if ((int)row.Cells[0].Value == taskId && (int)row.Cells[1].Value == dcuId)
                    {
                        if (idF == 0 || (int)row.Cells[2].Value == idF)
                        {
                            if (st != "null")
                                row.Cells["fState2"].Value = st.Trim(new char[] { '\'' });
                            if (dcerr != "null")
                                row.Cells["fError"].Value = dcerr.Trim(new char[] { '\'' });
                            if (data != "null")
                                row.Cells["fData1"].Value = data.Trim(new char[] { '\'' });
                            if (idOnDcu != null)
                                row.Cells["idOnDCU"].Value = idOnDcu;
                            grMeters.Refresh();
                            break;
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Возвращает текстовое описание статуса реле отключения в зависимости от того, запрос это для получения статуса или для установки (формат строки - Текущий стаус реле (Предыдущий статус))
        /// </summary>
        /// <param name="dc">сериализованный класс ответа по статусу реле отключения</param>
        /// <param name="isSet">если true, то добавляется информация о предыдущем статусе</param>
        /// <returns></returns>
        private string relayStateToStr(cApiDisconnectControl dc, bool isSet = false)
        {
            if (dc == null)
                return null;
            if (!isSet)
            {
                if (dc.output_state == "connected")
                    return "ON";
                else
                if (dc.output_state == "disconnected")
                    return "OFF";
            }
            else
            {
                // The set form reuses the read form for the current state; without a known current
                // state it returns null.
                string currState = relayStateToStr(dc);
                if (string.IsNullOrEmpty(currState))
                    return null;
                string prevStatus = "";
                if (dc.before_output_state == "connected")
                    prevStatus = "ON";
                else
                if (dc.before_output_state == "disconnected")
                    prevStatus = "OFF";
                // Example: before disconnected, now connected gives "ON (OFF -> ON)". An unknown
                // previous state leaves the part before the arrow empty.
                return currState + " (" + prevStatus + " -> " + currState + ")";
            }
            return null;
        }

        /// <summary>
        /// Возвращает текстовое описание статуса лимитера (формат строки - Лимит=Установленный порог мощности Статус реле=Состояние)
        /// </summary>
        /// <param name="lim">сериализованный класс ответа по статусу лимита мощности</param>
        /// <returns></returns>
        private string limiterStateToStr(cApiLimiter lim, bool isSet = false)
        {
            if (lim == null)
                return null;
            // Only a completed answer is described; any other state returns null, which leaves the
            // cell empty.
            if (lim.state.ToLower() == TaskDoneState.completed.ToString())
            {
                string currState = "";
                if (lim.output_state == "connected")
                    currState = "ON";
                else
                if (lim.output_state == "disconnected")
                    currState = "OFF";
                // Example: a limit of 5000 with a connected relay gives "<limit>=5000W <relay
                // state>=ON", with both labels taken from resources.
                return string.Format("{0}={1}W {2}={3}", Properties.CommonResource.cLimit, lim.threshold_active, Properties.CommonResource.txtRelayState, currState);
            }
            return null;
        }

        /// <summary>
        /// Accepts either the enum itself or any value whose text parses as an int. Null or an
        /// unknown type gives an empty string.
        /// </summary>
        private string taskTypeToStr(object ttype)
        {
            if (ttype == null)
                return "";
            if (ttype is eTaskType val)
            {
                if (taskTypeDescr.ContainsKey(val))
                    return taskTypeDescr[val];
            }
            else
            {
                if (int.TryParse(ttype.ToString(), out int taskType))
                {
                    eTaskType val2 = (eTaskType)taskType;
                    if (taskTypeDescr.ContainsKey(val2))
                        return taskTypeDescr[val2];
                }
            }
            return "";
        }

        /// <summary>
        /// Same rules as taskTypeToStr, for task states.
        /// </summary>
        private string taskStateToStr(object tstate)
        {
            if (tstate == null)
                return "";
            if (tstate is eTaskState val)
            {
                if (taskStateDescr.ContainsKey(val))
                    return taskStateDescr[val];
            }
            else
            {
                if (int.TryParse(tstate.ToString(), out int taskType))
                {
                    eTaskState val2 = (eTaskState)taskType;
                    if (taskStateDescr.ContainsKey(val2))
                        return taskStateDescr[val2];
                }
            }
            return "";
        }

        /// <summary>
        /// Matches case-insensitively. Null stays null, and an unknown status is returned as it
        /// stands.
        /// </summary>
        private string statusToStr(object val)
        {
            if (val == null)
                return null;
            switch (val.ToString().ToLower())
            {
                case "completed":
                    return MainVar.ToLang(Config.Instance.activeLanguage, "Завершено", "Completed", "Завершено");

                case "excluded":
                    return MainVar.ToLang(Config.Instance.activeLanguage, "Вилучений", "Excluded", "Исключен");

                case "error":
                    return MainVar.ToLang(Config.Instance.activeLanguage, "Помилка", "Error", "Ошибка");

                case "finished with error":
                    return MainVar.ToLang(Config.Instance.activeLanguage, "Завершено з помилкою", "Finished with error", "Завершено с ошибкой");

                default:
                    return val.ToString();
            }
        }

        /// <summary>
        /// Stops the timer first so that no tick starts new threads, then saves the window layout
        /// and ends the running work.
        /// </summary>
        private void MassOperationsF_FormClosing(object sender, FormClosingEventArgs e)
        {
            taskTimer?.Stop();
            Config.Instance.wSizeMass = Size;
            Config.Instance.wPointMass = Location;
            Config.Instance.massSplitter1 = tasksPan.SplitterDistance;
            Config.Instance.massSplitter2 = spDev.SplitterDistance;
            Config.Instance.Save();
            // Runs on every close. The task lists are static, so this also ends work started from
            // other open instances of the form.
            CloseAllThread();
        }

        /// <summary>
        /// Cancels and waits up to 2 s for each unfinished concentrator worker, aborts each task
        /// thread and waits up to 5 s for it, marks every task done and empties tasksList. Errors
        /// on one task don't stop the others.
        /// </summary>
        private void CloseAllThread()
        {
            if (tasksList != null)
            {
                foreach (cMassTask task in tasksList)
                {
                    try
                    {
                        if (task.dcuTaskList != null)
                        {
                            foreach (var tk in task.dcuTaskList)
                            {
                                try
                                {
                                    if (tk != null && !tk.IsCompleted)
                                    {
                                        // The token is checked by ProcessDCU only between its
                                        // setup steps, so a worker already inside an API call can
                                        // run past the 2 s wait.
                                        task.cts.Cancel();
                                        tk.Wait(2000);
                                    }
                                }
                                catch
                                {
                                }
                            }
                            task.dcuTaskList.Clear();
                            task.dcuTaskList = null;
                        }
                        if (task.thread != null && task.thread.IsAlive)
                        {
                            // Thread.Abort raises ThreadAbortException in the thread; the loop
                            // then polls every 100 ms for at most 5 s before moving on.
                            task.thread.Abort();
                            DateTime dtStart = DateTime.Now;
                            while (task.thread.IsAlive)
                            {
                                System.Threading.Thread.Sleep(100);
                                if ((DateTime.Now - dtStart).TotalSeconds > 5)
                                    break;
                            }
                            task.thread = null;
                        }
                        task.done = true;
                    }
                    catch
                    {
                    }
                }
                tasksList.Clear();
            }
        }

        /// <summary>
        /// Exports the current task row and the visible meter rows into a new table document and
        /// shows it.
        /// </summary>
        private void btExcel_Click(object sender, EventArgs e)
        {
            if (grTasks.CurrentRow == null)
            {
                return;
            }

            bool isFirstColumnDisplayed = false;
            bool useDisplayIndex = false;
            ATableDocument Doc = ATableDocument.GetInstance();
            try
            {
                if (Doc == null)
                {
                    Err.ShowError(Properties.CommonResource.cError + "!", Properties.CommonResource.mTableEditorErr);
                    return;
                }
                Doc.Create();

                // Pass 0 writes the task grid (headers on row 1, data from row 2); pass 1 writes
                // the meter grid (headers on row 4, data from row 5).
                for (int x = 0; x <= 1; x++)
                {
                    var grd = x == 0 ? grTasks : grMeters;
                    int visibleColsCount = grd.Columns.Cast<DataGridViewColumn>().Count(c => c.Visible);
                    int visibleRowsCount = grd.Rows.Cast<DataGridViewRow>().Count(c => c.Visible);

                    var sortedColumns = grd.Columns.OfType<DataGridViewColumn>().OrderBy(col => useDisplayIndex ? col.DisplayIndex : col.Index);
                    if (!isFirstColumnDisplayed)
                    {
                        int j = 1;
                        // Both flags are false here, so headers are always written and columns
                        // follow their index order, not their display order.
                        int rowId = x == 0 ? 1 : 4;
                        foreach (DataGridViewColumn column in sortedColumns)
                        {
                            if (column.Visible)
                            {
                                Doc.SetCellTextFormat(rowId, j);
                                Doc.SetCellValue(rowId, j, column.HeaderText);
                                j++;
                            }
                        }
                    }

                    int n = 1;
                    int l = x == 0 ? 2 : 5;
                    var rows = new string[visibleRowsCount, visibleColsCount];
                    int r = 0;
                    foreach (DataGridViewRow row in grd.Rows)
                    {
                        // From the task grid only the current row is taken; from the meter grid
                        // every visible row, so rows hidden by a concentrator filter are left out.
                        if (x != 0 || row == grd.CurrentRow)
                        {
                            if (row.Visible)
                            {
                                int c = 0;
                                foreach (DataGridViewColumn column in sortedColumns)
                                {
                                    try
                                    {
                                        if (column.Visible)
                                        {
                                            if (grd[column.Index, row.Index].Value == null)
                                                rows[r, c] = "";
                                            else
                                                rows[r, c] = (grd[column.Index, row.Index].FormattedValue.ToString());
                                            // A null cell value becomes an empty string, so the
                                            // value array holds no nulls in the ods-template case.
                                            if (Doc.GetDefaultTemplateExt() == "ots" && rows[r, c] == null)
                                                rows[r, c] = string.Empty;
                                            c++;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                                r++;
                            }
                        }
                    }
                    // The whole block is written in one call. Its height is the number of visible
                    // rows, so the task block reserves room for every visible task even though
                    // only the current one is filled.
                    Doc.SetRangeValue(l, n, l + visibleRowsCount - 1, n + visibleColsCount - 1, rows);
                }
                if (Doc != null)
                {
                    Doc.Show();
                    Doc.Release();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("{0}: {1}", Properties.CommonResource.cError, ex.Message), Properties.CommonResource.cError);
            }
        }

        /// <summary>
        /// Enables "create task from failed EICs" only when a meter row shows no status or an
        /// error, finished-with-error or excluded status, and the task editor's helper finds EICs
        /// that weren't processed.
        /// </summary>
        private void taskMenu_Opening(object sender, CancelEventArgs e)
        {
            bool haveErrors = false;
            foreach (DataGridViewRow row in grMeters.Rows)
            {
                if (!(row.Cells["fState2"].Value is DBNull)
                    && row.Cells["fState2"].Value?.ToString().ToLower() != "error"
                    && row.Cells["fState2"].Value?.ToString().ToLower() != "finished with error"
                    && row.Cells["fState2"].Value?.ToString().ToLower() != "excluded")
                    continue;
                // The helper is asked once, at the first such row; any later rows aren't looked
                // at.
                haveErrors = !string.IsNullOrEmpty(TaskF.getNotProcessedEicList(dm, (int)grTasks.CurrentRow.Cells[0].Value, true));
                break;
            }
            mnCreateTaskByPart.Enabled = grTasks.CurrentRow != null && haveErrors;
        }

        /// <summary>
        /// Opens the editor as a new task (id -1), seeded from the current task; the fifth argument
        /// is true only here.
        /// </summary>
        private void mnCreateTaskByPart_Click(object sender, EventArgs e)
        {
            using (var frm = new TaskF(dm, -1, getTaskClass(grTasks.CurrentRow), false, true))
            {
                if (frm.ShowDialog() == DialogResult.OK)
                {
                    RefreshTasks(frm.GetTask()?.id);
                }
            }
        }

        /// <summary>
        /// The periodic timer keeps the buttons in step with thread state and changes made by other
        /// users.
        /// </summary>
        private void refreshTimer_Tick(object sender, EventArgs e)
        {
            refreshButtons();
        }

        /// <summary>
        /// Handling the event keeps the grid's default error dialog from appearing for values that
        /// don't fit a column. Cancel is set on the event.
        /// </summary>
        private void grTasks_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            e.Cancel = true;
        }

        /// <summary>
        /// Saves the toggle at once, so new confirms and the next session use it.
        /// </summary>
        private void btCheckIfFail_Click(object sender, EventArgs e)
        {
            Config.Instance.AutoCheckFailTasks = btCheckIfFail.Checked;
        }

        /// <summary>
        /// Draws the concentrator state from the fdcustatus column like the task grid does, then
        /// overrides it from the live thread list when this task is in tasksList.
        /// </summary>
        private void grTaskOnDCU_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (e.RowIndex >= 0 && e.ColumnIndex == mDcuStateIdx)
            {
                try
                {
                    if (int.TryParse(grTaskOnDCU.Rows[e.RowIndex].Cells[mDcuStatusIdx].Value?.ToString(), out int vTaskState))
                    {
                        //статус выполнения
                        bool needRestart = false;
                        // Confirmed or InProcess without a live thread for the current task shows
                        // "not running" in gray.
                        eTaskState val = (eTaskState)vTaskState;
                        //если статус "выполняется", а поток в oбъекте уже отработал - выводим состояние "Не запущено"
                        if ((val == eTaskState.Confirmed || val == eTaskState.InProcess) && grTasks.CurrentRow != null && !isTaskRunning(grTasks.CurrentRow.Cells[0].Value))
                        {
                            needRestart = true;
                            e.Value = needRestartStr;
                        }
                        else
                        {
                            e.Value = taskStateToStr(val);
                        }
                        if (val == eTaskState.Done)
                        {
                            grTaskOnDCU.Rows[e.RowIndex].DefaultCellStyle.BackColor = Color.LightGreen;
                        }
                        else if (val == eTaskState.DoneWithError)
                        {
                            grTaskOnDCU.Rows[e.RowIndex].DefaultCellStyle.BackColor = Color.LightCoral;
                        }
                        else if (val == eTaskState.InProcess && !needRestart)
                        {
                            grTaskOnDCU.Rows[e.RowIndex].DefaultCellStyle.BackColor = Color.LightYellow;
                        }
                        else if (needRestart)
                        {
                            grTaskOnDCU.Rows[e.RowIndex].DefaultCellStyle.BackColor = Color.LightGray;
                        }
                    }
                    // A live entry wins: a running thread shows InProcess in yellow, and a
                    // finished one shows Done or DoneWithError depending on the task's own error
                    // text. When several entries share the id, the last one decides.
                    if (tasksList != null)
                    {
                        //Проверяем фоновый запуск задачи
                        int idtask = (int)grTaskOnDCU.Rows[e.RowIndex].Cells[0].Value;
                        var l = tasksList.FindAll(x => x.id == idtask);
                        if (l != null && l.Count > 0)
                        {
                            foreach (var tsk in l)
                            {
                                if (tsk != null)
                                {
                                    if (tsk.thread != null && !tsk.done) //идет выполнение задачи
                                    {
                                        e.Value = taskStateToStr(eTaskState.InProcess);
                                        grTaskOnDCU.Rows[e.RowIndex].DefaultCellStyle.BackColor = Color.LightYellow;
                                    }
                                    else if (tsk.thread == null &&  tsk.done) //задача отработала
                                    {
                                        if (string.IsNullOrEmpty(tsk.error))
                                        {
                                            e.Value = taskStateToStr(eTaskState.Done);
                                            grTaskOnDCU.Rows[e.RowIndex].DefaultCellStyle.BackColor = Color.LightGreen;
                                        }
                                        else
                                        {
                                            e.Value = taskStateToStr(eTaskState.DoneWithError);
                                            grTaskOnDCU.Rows[e.RowIndex].DefaultCellStyle.BackColor = Color.LightCoral;
                                        }                                        
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
            }
        }

        private void grTaskOnDCU_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            e.Cancel = true;
        }

        /// <summary>
        /// Clicking a concentrator row filters the meter grid to that concentrator; reloading the
        /// meters shows them all again.
        /// </summary>
        private void grTaskOnDCU_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.RowIndex >= 0 && grTaskOnDCU.Rows[e.RowIndex].Cells[1].Value != null)
            {
                if (int.TryParse(grTaskOnDCU.Rows[e.RowIndex].Cells[1].Value?.ToString(), out int idDCU))
                {
                    ShowOnlyDCUMeters(idDCU);
                }
            }
        }

        /// <summary>
        /// Same as the other grids: data errors in the meter grid are handled here instead of
        /// producing the default dialog.
        /// </summary>
        private void grMeters_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            e.Cancel = true;
        }
    }

    #endregion События
}
