/*
 * Runs the program either as a Windows service or as a desktop window, and installs or removes the
 * service from the command line. Main sends any argument to OnInputArgs. Otherwise RealMain takes
 * a machine-wide mutex, sets up config, language and logging, and tries StartService, which only
 * returns true when a service host launched the process. Failing that, Init connects to the
 * database, clears t_update_b and starts the state writer before MainForm runs. As a service,
 * OnStart runs Init and the form on a background thread, and OnStop restores the autoLogin value
 * it overrode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;
using ARM.Properties;

namespace ARM
{
    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
    }

    class FileService : ServiceBase
    {
        #region variables

        private Thread mythread;
        private MainForm frm;
        private readonly ecLogger logger;
        /// <summary>
        /// Holds the autoLogin value from before the service forced it on, so OnStop can put it
        /// back.
        /// </summary>
        private static bool oldAutoLogin;
        private static bool oldAutoBackup;
        private IContainer components;

        #endregion

        #region service function

        public FileService()
        {
            InitializeComponent();
            logger = new ecLogger(MsgType.TRACE, IntPtr.Zero);
        }

        /// <summary>
        /// A background thread lets OnStart return to the service controller while the form loop
        /// runs, and it does not keep the process alive by itself.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            
            MainVar.isService = true;

            // We can also run main function as background thread
            mythread = new Thread(ExaldaRo);
            mythread.IsBackground = true;
            mythread.Start();
            logger.ToLog("Start jaldefen", MsgType.MSG);

        }
        /// <summary>
        /// Forces autoLogin on before Init and keeps the earlier value for OnStop. Application.Run
        /// then holds this thread in the form's message loop until the form closes. Exceptions are
        /// logged only when Program.Logger exists.
        /// </summary>
        private static void ExaldaRo()
        {
            try
            {
                Config.Reload();
                oldAutoLogin = Config.Instance.autoLogin;
                Config.Instance.autoLogin = true;
                if (!Program.Init())
                    return;

                Application.Run(new MainForm());

            }
            catch (Exception ex)
            {
                if (Program.Logger != null)
                    Program.Logger.ToLog("Ошибка: " + ex);
            }
        }

        /// <summary>
        /// Restores and saves autoLogin, then aborts the worker thread. Exceptions there are
        /// swallowed, so the state writer is still told to stop and the stop is still logged.
        /// </summary>
        protected override void OnStop()
        {
            // This method runs when service is stopped in service controller
            try
            {
                Config.Instance.autoLogin = oldAutoLogin;
                Config.Instance.Save();

                if (frm != null)
                {
                    frm.Close();
                    frm.Dispose();
                    frm = null;
                }
                mythread.Abort();
            }
            catch (Exception)
            {
            }

            Program.StopStateWritter();
            logger.ToLog("Stop jaldefen", MsgType.MSG);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.ServiceName = "RalroLor JaldeFen";
        }

        #endregion
    }

    static class Program
    {
        public static ecLogger Logger;
        private static StateWritter _writter;

        private const string serviceName = "EC_FileService";

        // The following.... runs the service
        [DllImport("advapi32.dll", EntryPoint = "StartServiceCtrlDispatcher", CharSet = CharSet.Unicode)]
        private static extern bool StartServiceCtrlDispatcher(IntPtr services);
        [DllImport("ntdll.dll", EntryPoint = "RtlZeroMemory")]
        private static extern void ZeroMemory(IntPtr destination, int length);

        /// <summary>
        /// Returns true once the process has run as a service, and false when no service host
        /// started it, so that RealMain can open the window instead.
        /// </summary>
        private static bool StartService()

        {
            FileService ds = new FileService();

            // Mono has no service manager: mono-service sets ServiceBase's runner (RunService)
            // before it calls Main, and ServiceBase.Run hands the service to it.
            if (Type.GetType("Mono.Runtime") != null)
            {
                // Under Mono, a null runner means mono-service did not launch the process.
                if (typeof(ServiceBase).GetField("RunService", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null) == null)
                    return false;
                ServiceBase.Run(ds);
                return true;
            }

            // On .NET, the private Initialize and GetEntry members of ServiceBase build the native
            // service table entry that the dispatcher needs.
            typeof(ServiceBase).InvokeMember("Initialize", System.Reflection.BindingFlags.Instance
                | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.InvokeMethod, null, ds, new object[] { false });
            object scheduledServicesEntry = typeof(ServiceBase).InvokeMember("GetEntry", System.Reflection.BindingFlags.Instance
                | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.InvokeMethod, null, ds, null);
                
            // The table must end with an all-null entry, so twice the entry size is allocated and
            // zeroed, and only the first entry is filled in.
            int structSize = Marshal.SizeOf(scheduledServicesEntry) * 2;
            IntPtr pScheduledServicesEntry = Marshal.AllocHGlobal(structSize);

            ZeroMemory(pScheduledServicesEntry, structSize);

            Marshal.StructureToPtr(scheduledServicesEntry, pScheduledServicesEntry, false);
            // Blocks while the service runs, and returns false at once when the service control
            // manager did not start the process.
            return StartServiceCtrlDispatcher(pScheduledServicesEntry);
        }

        /// <summary>
        /// Reports the version, the service or exe mode and GetState's value through the local DM
        /// at the configured interval.
        /// </summary>
        public static void StartStateWritter()
        {
            _writter = new StateWritter(MainVar.localDM, "UPSERVERSTATE",
                Application.ProductVersion, MainVar.isService ? StateWritter.EnumAppType.Service : StateWritter.EnumAppType.Exe,
                false, GetState, Config.Instance.WriteStateInterval, 1504);
            _writter.Start();
        }

        private static StateWritter.EnumAppState GetState()
        {
            return StateWritter.EnumAppState.Running;
        }

        #region Методы для остановки основного потока

        /// <summary>
        /// Only raises the stop flag, and does nothing if the writer was never started.
        /// </summary>
        public static void StopStateWritter()
        {
            if (_writter != null)
            {
                _writter.TimeToStop = true;
            }
        }

        #endregion

        [STAThread]
        static void RealMain()
        {
            //Synchronize run on one PC. 
            bool isFirstInstance;

            // A Global\ mutex with full rights for the Everyone SID is visible across sessions and
            // accounts, so the service and a desktop copy see each other and only one runs per
            // machine.
            MutexAccessRule allowEveryoneRule = new MutexAccessRule(
                    new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null),
                    MutexRights.FullControl, AccessControlType.Allow);
            MutexSecurity mSec = new MutexSecurity();
            mSec.AddAccessRule(allowEveryoneRule);
            
            Mutex instanceCheckMutex = new Mutex(true, @"Global\EC_FileService", out isFirstInstance, mSec);


            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            MainVar.CurrentAppName = AppList.ecFileService;
            Config.Reload();

            // A second instance exits, showing a warning only when isService is not set.
            if (!isFirstInstance)
            {
                if (!MainVar.isService)
                {
                    MessageBox.Show(CommonResource.logAppOrServiceWasStarted, CommonResource.mAttention, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                return;
            }

            // An unknown language code falls back to English, and the fallback is written into the
            // config.
            ILanguageTemplate language = Languages.List.Find(element => element.ISOCode == Config.Instance.activeLanguage);
            if (language == null)
            {
                Config.Instance.activeLanguage = "en";
                language = Languages.List.Find(element => element.ISOCode == "en");
            }
            MainVar.SetLanguage(language);

            Logger = new ecLogger(Config.Instance.LogDir, Config.Instance.LoggerLevel, IntPtr.Zero);
            Logger.ToLog("*********************************************************");
            Logger.ToLog(CommonResource.logRunProgramVersion.Trim() + " " + Application.ProductVersion);
            

            // When it ran as a service, the dispatcher has returned by now and the process ends.
            // KeepAlive stops the mutex from being collected and released before that.
            if (StartService())
            {
                GC.KeepAlive(instanceCheckMutex);
                return;
            }

            // The window is shown only if Init succeeds, so a failed database connection ends the
            // program.
            if (Init())
            {
                Application.Run(new MainForm());

                //гарантируем что данный объект переживет вызов Application.Run, 
                //иначе он будет собран GC и освободит мьютекс 
                GC.KeepAlive(instanceCheckMutex);

                StopStateWritter();
            }
        }

        /// <summary>
        /// Инициализация требуемого для работы программы.
        /// </summary>
        public static bool Init()
        {
            // When the connection through MainForm.ConnectToDB fails, Init returns false and the
            // state writer is not started.
            bool bRes = true;
            Logger.ToLog(CommonResource.cConnectDB + "...", MsgType.MSG);

            if (!MainForm.ConnectToDB())
            {
                Logger.ToLog(CommonResource.cErrConnect, MsgType.MSG);
                bRes = false;
            }
            else
            {
                Logger.ToLog(CommonResource.cConnectDbSuccess, MsgType.MSG);

                // localDM is created on first use and then connected. All t_update_b rows are then
                // deleted, which drops leftover requests from an earlier run and makes ReqUpdater
                // ids start again at 1.
                if (MainVar.localDM == null)
                    MainVar.localDM = new DM();
                MainVar.localDM.Connect();
                // На всякий случай, если клиент сломался, то уборка.
                MainVar.localDM.ExecCommandNE("delete from t_update_b");
            }


            if (bRes)
            {
                StartStateWritter();
            }

            return bRes;
        }

        [STAThread]
        static void Main(string[] args)
        {
            // Any argument goes to the install handler and the program itself never runs.
            if (args.Length > 0)
            {
                OnInputArgs(args);
                return;
            }

            RealMain();
        }

        /// <summary>
        /// Only /i and /u do anything. Both first stop the service named by serviceName, waiting up
        /// to 30 seconds, then uninstall the assembly's installers; errors are printed and the next
        /// step still runs.
        /// </summary>
        private static void OnInputArgs(string[] args)
        {
            if (args[0] == "/i" || args[0] == "/u")
            {
                try
                {
                    try
                    {
                        Console.WriteLine("Остановка службы");
                        ServiceController s = new ServiceController(serviceName);
                        s.Stop();
                        s.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                    }

                    catch (Exception e)
                    {
                        Console.WriteLine("Ошибка: " + e);
                    }

                    Console.WriteLine("Удаление службы");
                    ManagedInstallerClass.InstallHelper(new string[] { "/LogToConsole=false", "/u", System.Reflection.Assembly.GetExecutingAssembly().Location });

                }

                catch (Exception ex)
                {
                    Console.WriteLine("Ошибка: " + ex);
                }

                // For /i, a fresh install follows the uninstall, so an existing service is
                // replaced, and the new service is then started.
                if (args[0] == "/i")
                {
                    try
                    {
                        Console.WriteLine("Установка службы");
                        // New service Installer code
                        ManagedInstallerClass.InstallHelper(new string[] { "/LogToConsole=false", System.Reflection.Assembly.GetExecutingAssembly().Location });

                        Console.WriteLine("Запуск службы");
                        ServiceController service = new ServiceController(serviceName);
                        service.Start();
                    }

                    catch (Exception ex)
                    {
                        Console.WriteLine("Ошибка: " + ex);
                    }
                }
            }
        }
    }
}
