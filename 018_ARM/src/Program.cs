/*
 * Starts the program once per machine, as either a Windows service or a desktop window. Main loads
 * the config, picks the interface language with an English fallback and opens the shared Logger
 * before anything else, then takes a global named mutex to refuse a second copy. It next tries to
 * hand the process to the service control dispatcher. Only when that fails does it show the
 * WinForms main form, after Init has checked admin rights and, for a service or a database setup,
 * logged in and connected the data module.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Reflection;
using System.Windows.Forms;
using ARM.Properties;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using ecServicesManager;

namespace ARM
{
    static class Program
    {
        /// <summary>
        /// Created in Main before the mutex check, so every later step, Init included, can log
        /// through it.
        /// </summary>
        public static ecLogger Logger;
        /// <summary>
        /// Set only by Init on the database path; it stays false when Init returns early without
        /// trying to connect.
        /// </summary>
        public static bool dbConnected;

        #region Service

        [DllImport("advapi32.dll", EntryPoint = "StartServiceCtrlDispatcher", CharSet = CharSet.Unicode)]
        private static extern bool StartServiceCtrlDispatcher(IntPtr services);

        [DllImport("ntdll.dll", EntryPoint = "RtlZeroMemory")]
        private static extern void ZeroMemory(IntPtr destination, int length);

        /// <summary>
        /// Returns true when the process ran as a service and false when it should carry on as the
        /// desktop application.
        /// </summary>
        private static bool StartService()
        {
            ecServiceInspector ecService = new ecServiceInspector();
            // Mono has no service control dispatcher: there mono-service runs the service through
            // ServiceBase.Run, and any other start is the desktop one.
            if (Type.GetType("Mono.Runtime") != null)
            {
                bool underMonoService = Environment.GetCommandLineArgs()[0].EndsWith("mono-service.exe");
                if (underMonoService)
                    ServiceBase.Run(ecService);
                return underMonoService;
            }
            // Reaches non-public ServiceBase members by reflection to get the native table entry
            // for this one service.
            typeof(ServiceBase).InvokeMember(
                "Initialize",
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.InvokeMethod,
                null,
                ecService,
                new object[] { false });
            object ht = typeof(ServiceBase).InvokeMember(
                "GetEntry",
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.InvokeMethod,
                null,
                ecService,
                null);
            // Twice the entry size leaves room for a second, all-zero entry, which ends the table
            // that StartServiceCtrlDispatcher reads.
            int length = Marshal.SizeOf(ht) * 2;
            IntPtr destination = Marshal.AllocHGlobal(length);
            // Zeroing first keeps that trailing entry empty, since StructureToPtr fills only the
            // first one.
            ZeroMemory(destination, length);
            Marshal.StructureToPtr(ht, destination, false);

            // Blocks until the service stops. It fails at once when the service control manager
            // did not start the process, which sends Main on to the desktop path.
            return StartServiceCtrlDispatcher(destination);
        }
        #endregion Service

        [STAThread]
        static void Main()
        {
            MainVar.CurrentAppName = AppList.ecServicesManager;
            MainVar.cConfFileName = "ecServicesManager.cfg";
            Config.Reload();

            ILanguageTemplate langToActivate = Languages.List.Find(
                (ILanguageTemplate element) => { return element.ISOCode == Config.Instance.activeLanguage; }
                );
            if (langToActivate == null)
            {
                Config.Instance.activeLanguage = "en"; // Если язык по-умолчанию будет удален
                langToActivate = Languages.List.Find(
                    (ILanguageTemplate element) => { return element.ISOCode == "en"; }
                    );
            }
            MainVar.SetLanguage(langToActivate);

            Logger = new ecLogger(Config.Instance.LogDir, Config.Instance.LoggerLevel, IntPtr.Zero, null) { AddPort = false };
            Logger.ToLog("*********************************************************");
            Logger.ToLog(CommonResource.logRunProgramVersion.TrimEnd() + " " + System.Windows.Forms.Application.ProductVersion);

            // Granting Everyone full control lets a service and a desktop session open the same
            // Global mutex.
            IdentityReference SID = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            MutexAccessRule rule = new MutexAccessRule(SID, MutexRights.FullControl, AccessControlType.Allow);
            MutexSecurity Security = new MutexSecurity();
            Security.AddAccessRule(rule);

            // Для уведомлений – проверяем наличие других копий приложения.
            bool createdNew;
            Mutex m = new Mutex(true, "Global\\ecServicesManager", out createdNew, Security);
            // Another copy already holds the mutex, so this one logs, warns a desktop user and
            // quits.
            if (!createdNew)
            {
                try
                {
                    m.Close();
                }
                catch { } // нет дескриптора
                Logger.ToLog(MainVar.isService ? "Service " : CommonResource.logAppOrServiceWasStarted);
                if (!MainVar.isService)
                {
                    System.Windows.Forms.MessageBox.Show(ARM.Properties.CommonResource.logAppOrServiceWasStarted, ARM.Properties.CommonResource.mAttention,
                        System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                }
                return;
            }

            if (StartService())
            {
                // Keeps the mutex object reachable until Main ends, so it is not collected and
                // released while the program still runs.
                GC.KeepAlive(m);
                return;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            if (Init())
                Application.Run(new MainF());

            GC.KeepAlive(m);
        }

        public static bool Init()
        {
            // A non-administrator gets an error box and the process exits with -1, so the code
            // below runs only with admin rights.
            if (ServicesFunc.IsAdmin() == false)
            {
                MessageBox.Show(null, "Need to run ecServiceManager as administrator...", "ecServicesManager",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                Environment.Exit(-1);
            }
            bool retval = true;
            if (MainVar.isService)
                Logger.ToLog(CommonResource.cService + @"...", MsgType.MSG);
            // A desktop run without a database needs nothing more, and dbConnected is left unset.
            if (!(MainVar.isService || Config.Instance.UseDataBase))
                return retval;
            Logger.ToLog(CommonResource.cConnectDB + @"...", MsgType.MSG);
            // -1 is passed unless auto login is on or the program runs as a service.
            int autoTimeout = (Config.Instance.AutoLogin || MainVar.isService) ? Config.Instance.AutoLoginTimeout : -1;
            if (Pwd.CheckPwd(String.Empty, String.Empty, true, 5, true, autoTimeout, null, null) != CErrorCode.NoError)
            {
                Logger.ToLog(CommonResource.cErrConnect, MsgType.MSG);
                retval = false;
            }
            else
            {
                Logger.ToLog(CommonResource.cConnectDbSuccess, MsgType.MSG);
                // Reuses an existing data module and creates one only after the first successful
                // login.
                if (MainVar.localDM == null)
                    MainVar.localDM = new DM();
                MainVar.localDM.Connect(null);
            }
            dbConnected = retval;
            return retval;
        }

        public static void BaseUpdate()
        {
        }
    }
}
