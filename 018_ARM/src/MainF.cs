/*
 * A Krypton form for picking a service description and managing it. It inspects whether the
 * service is installed, its path, status, version and start type. It can install or uninstall it,
 * start or stop it, change its start type, run its executable and open its log or config. Each
 * action calls an SW method and then UpdateButtons, which re-queries SW and repaints every label
 * and button. Log text arrives as a custom window message carrying a BSTR. The database checkbox
 * stores the setting and starts or stops a DBCommandManager, and the remote tab lazily embeds a
 * second form.
 */
using ComponentFactory.Krypton.Toolkit;
using MySql.Data.MySqlClient;
using Npgsql;
using Oracle.DataAccess.Client;
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;
using SW = ecServicesManager.ServicesFunc;

namespace ARM
{
    public partial class MainF : KryptonForm
    {
        /// <summary>
        /// The selected service descriptor. Assigning a different object clears the cached
        /// _isInstalled and _state; assigning the same instance does nothing.
        /// </summary>
        private ecServicesManager.ecServiceDescr currentService { 
            get 
            { 
                return _currServ; 
            }
            set
            {
                if (_currServ != value)
                {
                    _currServ = value;
                    _isInstalled = null;
                    _state = null;
                }
            }
        }
        /// <summary>
        /// Created in StartStopDBCommandManager only when the database version allows it. It is set
        /// back to null on stop, so a later start builds a new one.
        /// </summary>
        private DBCommandManager dbComMan;
        private ecServicesManager.ecServiceDescr _currServ;
        private bool? _isInstalled = null;
        /// <summary>
        /// Calls SW.IsServiceInstall on every read rather than returning _isInstalled, so each
        /// access reflects the current system state.
        /// </summary>
        private bool isInstalled
        {
            get
            {
                return SW.IsServiceInstall(currentService);
            }
        }
        /// <summary>
        /// Shared out-parameter buffer for SW calls; each call that takes it overwrites the
        /// previous message.
        /// </summary>
        private string err;
        private ServiceControllerStatus? _state = null;
        /// <summary>
        /// Each read calls SW.GetServiceStatus again and overwrites err, so two reads in one method
        /// can see different states.
        /// </summary>
        private ServiceControllerStatus state 
        {
            get
            {
                    return SW.GetServiceStatus(currentService, out err);
            }
        }
        
        /// <summary>
        /// Becomes true only at the end of MainF_Load, so cbUseDB_CheckedChanged ignores the
        /// programmatic Checked assignment made during loading.
        /// </summary>
        private bool loaded = false;
        /// <summary>
        /// True only when the connected database version compares at or above 4.2.1; gates creation
        /// and start of dbComMan.
        /// </summary>
        private bool useServManager = false;

        public MainF()
        {
            InitializeComponent();
            SetLang();
            // Reading Handle forces creation of the window handle; the logger gets it as the
            // target for the WM_UPDATE_UI messages handled in WndProc.
            Program.Logger.WinPtr = this.Handle;
        }

        private void SetLang()
        {
            // ToLang receives three variants of each caption and returns the one for the current
            // language.
            this.Text = SW.ToLang("Редагування списку сервісів","RalroLor Services Manager","Редактирование списку служб");
            lServName.Text = SW.ToLang("Оберіть сервіс", "Select service", "Выберите службу");
            btCheckService.Text = SW.ToLang("Оновити статус", "Check service (status)", "Проверить состояние");
            btInstallUninstall.Text = needInstall;
            btStartStop.Text = SW.ToLang("Старт сервісу", "Start service", "Старт службы");
            btSetStartType.Text = SW.ToLang("Встановити тип старту", "Set Start Type", "Установить тип старта");
            gbCheckApp.Text = SW.ToLang("Перевірка сервісу/застосунку", "Check service/app", "Проверка службы/приложения");
            tabService.Text = SW.ToLang("Сервіс", "Service", "Служба");
            tabSettings.Text = SW.ToLang("Налаштування та лог", "Settings and Log", "Настройки и лог");
            tabRemote.Text = SW.ToLang("Віддалене налаштування", "Remote Manager", "Удаленная настройка");
        }

        /// <summary>
        /// The order matters: form parameters are restored, the list is filled, and buttons are set
        /// before the checkbox is assigned. The checkbox assignment happens while loaded is still
        /// false, so its change handler returns early.
        /// </summary>
        private void MainF_Load(object sender, EventArgs e)
        {
            MainVar.SetFormConfigParam(this, "MainF");
            LoadServicesList();
            UpdateButtons();
            cbUseDB.Checked = Config.Instance.UseDataBase;
            UpdateDbStatus();
            StartStopDBCommandManager(Config.Instance.UseDataBase);
            loaded = true;
        }

        private void UpdateDbStatus()
        {
            // Connection details are shown only when a connection exists and the checkbox is on;
            // otherwise the no-database text is shown.
            if (Program.dbConnected && cbUseDB.Checked)
                statusLab.Text = Properties.CommonResource.cDB + " : " + Properties.CommonResource.cUser + "-" + Config.Instance.UserName +
                    " " + Properties.CommonResource.cServer + "-" + Config.Instance.Server + "  " + Properties.CommonResource.cDB2 + "-" + Config.Instance.DataBase +
                    " (" + Config.Instance.DB_TYPE + ", " + Properties.CommonResource.cDBvers + "-" + MainVar.GetParamStr("DB_VERSION") + ")";
            else
                statusLab.Text = SW.ToLang("Режим 'без БД'", "No database used", "Режим 'без БД'");
        }

        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        protected override void WndProc(ref Message msg)
        {
            // The logger posts WM_UPDATE_UI with a BSTR in WParam. Past 10000 lines the box is
            // cleared before appending, which bounds its size.
            if (msg.Msg == Program.Logger.WM_UPDATE_UI)
            {
                if (tbLog.Lines.Length > 10000)
                {
                    tbLog.Clear();
                    GC.Collect();
                }
                // The string is copied out first and the BSTR is freed only after appending, so
                // this form releases the memory the sender allocated.
                string buf = Marshal.PtrToStringBSTR(msg.WParam);
                tbLog.AppendText(buf);
                this.tbLog.Refresh();
                Marshal.FreeBSTR(msg.WParam);
            }
            base.WndProc(ref msg);
        }

        /// <summary>
        /// Only descriptors with Active set are listed. A null result leaves the combo empty, and
        /// the message in mess is not shown.
        /// </summary>
        private void LoadServicesList()
        {
            cbService.Items.Clear();
            string mess;
            var servDescr = DBCommandManager.GetServicesList(out mess);
            if (servDescr != null)
            {
                foreach (var item in servDescr)
                {
                    if(item.Active)
                        cbService.Items.Add(item);
                }
            }
        }

        /// <summary>
        /// Updates currentService and the info label from the combo, then repaints through
        /// UpdateButtons.
        /// </summary>
        private void cbService_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cbService.SelectedIndex >= 0)
            {
                currentService = cbService.SelectedItem as ecServicesManager.ecServiceDescr;
                if(currentService != null)
                    lServInfo.Text = currentService.ServiceName + " - " + currentService.Description + "\r\n" + currentService.FileName;
                else
                    lServInfo.Text = "";
            }
            else
            {
                currentService = null;
                lServInfo.Text = "";
            }
            UpdateButtons();
        }

        private string notInstalled { get { return SW.ToLang("Сервіс не встановлено", "Not installed", "Служба не установлена"); } }
        private string needInstall { get { return SW.ToLang("Встановити сервіс", "Install service", "Установить службу"); } }
        /// <summary>
        /// Rebuilds all button states and labels from scratch in three cases: no descriptor,
        /// installed, or not installed. The status labels lInstallUn and lStartStop are cleared on
        /// every call.
        /// </summary>
        private void UpdateButtons()
        {
            lInstallUn.Text = "";
            lStartStop.Text = "";
            lState.ForeColor = lServName.ForeColor;
            // currentService can be null with an index of 0 or more when the selected item is not
            // an ecServiceDescr; check buttons stay enabled but install and start are disabled.
            if (currentService == null)
            {
                if (cbService.SelectedIndex < 0)
                {
                    btCheckService.Enabled = false;
                    gbCheckApp.Enabled = false;
                    lState.Text = "-";
                }
                else
                {
                    btCheckService.Enabled = true;
                    gbCheckApp.Enabled = true;
                    lState.Text = notInstalled;
                }
                btInstallUninstall.Enabled = false;
                btInstallUninstall.Text = needInstall;
                btStartStop.Enabled = false; 
                btStartStop.Text = notInstalled;
                return;
            }
            // Read once so every branch below works from the same installed value instead of
            // re-querying.
            bool installed = isInstalled;
            
            // A path mismatch paints the label red and keeps the check buttons disabled; the
            // status text below is then not written over the warning.
            bool pathOk = !installed || SW.CheckPath(currentService, out err);
            if (!pathOk)
            {
                btCheckService.Enabled = false;
                gbCheckApp.Enabled = false;
                lState.ForeColor = Color.Red;
                lState.Text = SW.ToLang("Шлях до встановленого сервісу та шлях, що в опису не співпадають!", "Path in installed service and path in description are different!", "Путь к установленной службе и путь в описании не совпадают!");
            }
            else
            {
                btCheckService.Enabled = true;
                gbCheckApp.Enabled = true;
            }
            // btSetStartType_EnabledChanged also copies the button's Enabled value to the combo.
            cbStartType.Enabled = installed;
            btSetStartType.Enabled = installed;

            if (installed)
            {
                // The text is the status name followed by the version in parentheses, for example
                // a running service shows "Running (" + cVers2 + "=" + version + ")".
                if (pathOk)
                    lState.Text = SW.GetServiceStatus(currentService, out err).ToString() + " (" + Properties.CommonResource.cVers2 + "=" +  SW.GetServiceVersion(currentService, out err) + ")";
                var type = SW.GetServiceStartType(currentService, out err);
                if (pathOk && type == SW.eServiceStartType.Disabled)
                    lState.Text += " DISABLED";
                // Index order 0 delayed, 1 automatic, 2 manual, 3 disabled must match the reverse
                // mapping in btSetStartType_Click; any other type clears the selection with -1.
                switch (type)
                {
                    case SW.eServiceStartType.AutomaticDelayed: cbStartType.SelectedIndex = 0; break;
                    case SW.eServiceStartType.Automatic: cbStartType.SelectedIndex = 1; break;
                    case SW.eServiceStartType.Manual: cbStartType.SelectedIndex = 2; break;
                    case SW.eServiceStartType.Disabled: cbStartType.SelectedIndex = 3; break;
                    default: cbStartType.SelectedIndex = -1; break;
                }
            }
            else
            {
                lState.Text = notInstalled;
                // A service that is not installed still shows the version when its file exists.
                if(SW.IsFileExist(currentService.FileName))
                    lState.Text += " (" + Properties.CommonResource.cVers2 + "=" + SW.GetServiceVersion(currentService, out err) + ")";
            }
            btInstallUninstall.Enabled = true;
            if (!installed)
            {
                // A missing file replaces the label with a red message and disables install, since
                // there is nothing to register.
                if (currentService != null && !SW.IsFileExist(currentService.FileName))
                {
                    btInstallUninstall.Text = needInstall;
                    lState.ForeColor = Color.Red;
                    lState.Text = Properties.CommonResource.msgNotFoundFile + " (" + currentService.FileName + ")";
                    btInstallUninstall.Enabled = false;
                }
                else
                    btInstallUninstall.Text = needInstall;
            }
            else
                btInstallUninstall.Text = SW.ToLang("Видалити сервіс", "UnInstall service", "Удалить службу");

            btStartStop.Enabled = installed;
            if (installed)
            {
                _state = SW.GetServiceStatus(currentService, out err);
                // Each comparison reads state, which queries SW again rather than using the _state
                // just assigned.
                if (state == ServiceControllerStatus.Running)
                    btStartStop.Text = SW.ToLang("Зупинити сервіс", "Stop service", "Остановить службу");
                else if (state == ServiceControllerStatus.Stopped)
                    btStartStop.Text = SW.ToLang("Запустити сервіс", "Start service", "Запустить службу");
                else
                {
                    // Any status other than Running or Stopped, such as a pending transition,
                    // disables the button and shows the status name.
                    btStartStop.Enabled = false;
                    btStartStop.Text = state.ToString();
                }
            }
            else
                btStartStop.Text = notInstalled;
        }

        /// <summary>
        /// Re-queries installation and repaints without changing anything.
        /// </summary>
        private void btCheckService_Click(object sender, EventArgs e)
        {
            _isInstalled = SW.IsServiceInstall(currentService);
            UpdateButtons();
        }

        /// <summary>
        /// Toggles between Running and Stopped. In any other state suc stays false and "Fail" is
        /// shown. After 100 ms the form repaints, and any exception text goes into lStartStop.
        /// </summary>
        private void btStartStop_Click(object sender, EventArgs e)
        {
            try
            {
            if (isInstalled)
            {
                bool suc = false;
                if (state == ServiceControllerStatus.Stopped)
                    suc = SW.SetServiceStatus(currentService, ServiceControllerStatus.Running, out err);
                else if (state == ServiceControllerStatus.Running)
                    suc = SW.SetServiceStatus(currentService, ServiceControllerStatus.Stopped, out err);
                _state = null;
                if (suc)
                {
                    lStartStop.ForeColor = lServName.ForeColor;
                    lStartStop.Text = "OK";
                }
                else
                {
                    lStartStop.ForeColor = Color.Red;
                    lStartStop.Text = "Fail";
                }
            }
            System.Threading.Thread.Sleep(100);
            UpdateButtons();
            }
            catch(Exception ex)
            {
                lStartStop.ForeColor = Color.Red;
                // Removes the substring '.' from the message and appends the inner exception
                // message when there is one.
                lStartStop.Text = ex.Message.Replace("'.'", "") + "\r\n" + (ex.InnerException != null ? ex.InnerException.Message : "");
            }
        }

        /// <summary>
        /// Installs with the "auto" argument when the service is absent, otherwise asks before
        /// uninstalling. The local err shadows the field.
        /// </summary>
        private void btInstallUninstall_Click(object sender, EventArgs e)
        {
            try
            {
            if (!isInstalled)
            {
                var fileName = currentService.FileName;
                string err;
                if (SW.Install(currentService.ServiceName, currentService.FileName, currentService.Description, "auto", out err))
                {
                    lInstallUn.ForeColor = lServName.ForeColor;
                    // On success the SW message is shown in normal color. SetConfDBParams then
                    // writes the current connection settings, with the password encrypted by
                    // Cryptor_AES.Enc; a failure appends its message in red.
                    lInstallUn.Text = err;
                    if (!SW.SetConfDBParams(currentService, Config.Instance.UserName, Config.Instance.isStorePwd, Cryptor_AES.Enc(Config.Instance.Password),
                        Config.Instance.Server, Config.Instance.DataBase, Config.Instance.DB_TYPE, out err))
                    {
                        lInstallUn.ForeColor = Color.Red;
                        lInstallUn.Text += "\r\n" + err;
                    }
                }
                else
                {
                    lInstallUn.ForeColor = Color.Red;
                    lInstallUn.Text = err;
                }
                // The form waits one second after installing before re-reading the state.
                System.Threading.Thread.Sleep(1000);
                UpdateButtons();
            }
            else
            {
                // The confirmation defaults to the second button, No, so pressing Enter does not
                // uninstall.
                if (MessageBox.Show(this, SW.ToLang("Ви бажаєте видалити поточний сервіс?", "Do you realy want\r\nto delete current service?", "Вы желаете удалить текущую службу?"),
                                    SW.ToLang("Видалити сервіс", "Delete service", "Удалить службу"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2)
                    == DialogResult.Yes)
                {
                    string err;
                    SW.Uninstall(currentService, out err);
                    System.Threading.Thread.Sleep(1000);
                    // UpdateButtons runs before the label is set because it clears
                    // lInstallUn.Text.
                    UpdateButtons();
                    lInstallUn.ForeColor = lServName.ForeColor;
                    lInstallUn.Text = err;
                }
            }
            } 
            catch(Exception ex)
            {
                lInstallUn.ForeColor = Color.Red;
                lInstallUn.Text = "Install/uninstall service error:\r\n" + ex.Message;
            }
        }

        /// <summary>
        /// Maps combo index to start type in the reverse order of UpdateButtons and applies it only
        /// when the service is installed. An index outside 0..3 stays Unknown and is skipped.
        /// </summary>
        private void btSetStartType_Click(object sender, EventArgs e)
        {
            if (isInstalled)
            {
                if (cbStartType.SelectedIndex >= 0)
                {
                    SW.eServiceStartType type = SW.eServiceStartType.Unknown;
                    switch (cbStartType.SelectedIndex)
                    {
                        case 0: type = SW.eServiceStartType.AutomaticDelayed; break;
                        case 1: type = SW.eServiceStartType.Automatic; break;
                        case 2: type = SW.eServiceStartType.Manual; break;
                        case 3: type = SW.eServiceStartType.Disabled; break;
                    }
                    if (type != SW.eServiceStartType.Unknown)
                    {
                        SW.SetServiceStartType(currentService, type, out err);
                        UpdateButtons();
                    }
                }
            }
        }

        /// <summary>
        /// Saves window and config settings, stops the command manager, then logs one of two
        /// closing messages depending on MainVar.isService.
        /// </summary>
        private void MainF_FormClosed(object sender, FormClosedEventArgs e)
        {
            MainVar.SaveFormParamInConfig(this, "MainF");
            Config.Instance.Save();
            StartStopDBCommandManager(false);
            if (MainVar.isService)
                Program.Logger.ToLog(Properties.CommonResource.logServiceStop);
            else
                Program.Logger.ToLog(Properties.CommonResource.cCloseProgram);
        }

        /// <summary>
        /// After the edit dialog the list is rebuilt and the previously selected object is assigned
        /// back to the combo.
        /// </summary>
        private void btEditServices_Click(object sender, EventArgs e)
        {
            using (EditServiceF editF = new EditServiceF())
            {
                editF.ShowDialog();
                var curr = currentService;
                LoadServicesList();
                cbService.SelectedItem = curr;
            }
        }

        /// <summary>
        /// Runs the descriptor's file with empty arguments and reports either the run error or a
        /// missing file in a message box.
        /// </summary>
        private void btStartApp_Click(object sender, EventArgs e)
        {
            if (currentService != null)
            {
                if (SW.IsFileExist(currentService.FileName))
                {
                    string s;
                    if (!SW.RunApplication(currentService.FileName, "", out s))
                        MessageBox.Show(this, s, "Start app error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                    MessageBox.Show(this, Properties.CommonResource.msgNotFoundFile + " (" + currentService.FileName + ")", "Start app error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Opens the log viewer with the full path that SW.GetFullPath derives from the service
        /// file name.
        /// </summary>
        private void btGetLog_Click(object sender, EventArgs e)
        {
            using (ShowLogF logF = new ShowLogF(SW.GetFullPath(currentService.FileName)))
            {
                logF.ShowDialog();
            }
        }

        /// <summary>
        /// Opens the config editor with the full path of the service file.
        /// </summary>
        private void btEditConf_Click(object sender, EventArgs e)
        {
            using (EditConfF confF = new EditConfF(SW.GetFullPath(currentService.FileName)))
            {
                confF.ShowDialog();
            }
        }

        /// <summary>
        /// When the box is turned on without a connection, Pwd.CheckPwd must return 0 to connect.
        /// Otherwise the code sets Checked to false, which re-enters this handler, saves
        /// UseDataBase false and stops the manager. The outer call then passes that false value to
        /// StartStopDBCommandManager again.
        /// </summary>
        private void cbUseDB_CheckedChanged(object sender, EventArgs e)
        {
            if(!loaded)
                return;
            Program.Logger.ToLog(cbUseDB.Text + "=" + cbUseDB.Checked.ToString());
            Config.Instance.UseDataBase = cbUseDB.Checked;
            Config.Instance.Save();
            cbUseDB.Refresh();
            if (!Program.dbConnected && cbUseDB.Checked)
            {
                if (Pwd.CheckPwd("", "", true, 5, true, -1, null, null) == 0)
                    Program.dbConnected = true;
                else
                {
                    Program.dbConnected = false;
                    statusLab.Text = "No database";
                    cbUseDB.Checked = false;
                }
            }
            UpdateDbStatus();
            StartStopDBCommandManager(Config.Instance.UseDataBase);
        }

        /// <summary>
        /// Starting needs Program.dbConnected; without it the call turns into a stop. An existing
        /// manager is reused on start, while stop disposes of nothing beyond calling Stop and
        /// dropping the reference.
        /// </summary>
        private void StartStopDBCommandManager(bool start)
        {
            if (start)
            {
                if (Program.dbConnected == false)
                {
                    StartStopDBCommandManager(false);
                    return;
                }
                // For example, a DB_VERS of "4.2.0" compares below "4.2.1", so the warning is
                // logged and no manager starts; "4.2.1" or "4.3" enable it.
                useServManager = MainVar.CompareVersion(MainVar.DB_VERS, "4.2.1") >= 0;
                if (!useServManager)
                    Program.Logger.ToLog(true, "Warning! DB version is {0} but need 4.2.1 or above. DBCommandManager will not able to work.", MainVar.DB_VERS);
                if (useServManager)
                {
                    if (dbComMan == null)
                        dbComMan = new DBCommandManager(MainVar.localDM, Program.Logger, 1, 0, eCmdModuleType.ServicesManager, false, null);
                    dbComMan.Start();
                }
            }
            else if(dbComMan != null)
            {
                dbComMan.Stop();
                dbComMan = null;
            }
        }

        /// <summary>
        /// Created the first time the remote tab is selected and kept for the life of this form.
        /// </summary>
        private RemoteServicesManagerF remoteF;

        /// <summary>
        /// The remote form is made a borderless child control that fills the tab page, and it is
        /// stored in the page's Tag. The null check keeps a second instance from being created on
        /// later tab switches.
        /// </summary>
        private void TC_SelectedIndexChanged(object sender, EventArgs e)
        {
            if(TC.SelectedPage == tabRemote)
            {
                if(remoteF == null)
                {
                    remoteF = new ARM.RemoteServicesManagerF();
                    remoteF.TopLevel = false;
                    remoteF.FormBorderStyle = FormBorderStyle.None;
                    remoteF.WindowState = FormWindowState.Normal;
                    remoteF.Dock = DockStyle.Fill;
                    remoteF.Parent = TC.SelectedPage;
                    TC.SelectedPage.Tag = remoteF;
                    remoteF.Show();
                }
            }
        }

        /// <summary>
        /// Keeps the start-type combo enabled exactly when its apply button is.
        /// </summary>
        private void btSetStartType_EnabledChanged(object sender, EventArgs e)
        {
            cbStartType.Enabled = btSetStartType.Enabled;
        }
    }
}
