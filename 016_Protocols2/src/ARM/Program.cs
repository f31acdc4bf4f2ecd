/*
 * Starts the program either as a service or as a single-instance desktop app. Main loads the
 * config and picks the UI language, falling back to "en". It then tries StartService, and only if
 * the process was not launched by a service host does it take a global named mutex, check the
 * hardware key through HaspPresent and run MainForm. Each failed check in HaspPresent logs out of
 * the key, calls Application.Exit and returns false. A desktop run reports the failure in a
 * message box, while a run with MainVar.isService set writes it to the logger.
 */
using ARM.Properties;
using ecHaspManager;
using ecHaspManager.Languages;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;

namespace ARM
{
    static class Program
    {
        public const string MIN_DB_VERSION = "3.4.3";

        /// <summary>
        /// StartServiceCtrlDispatcher takes a pointer to a table of service entries ended by an
        /// all-zero entry. It fails when the process was not started by the service control
        /// manager.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "StartServiceCtrlDispatcher", CharSet = CharSet.Unicode)]
        private static extern bool StartServiceCtrlDispatcher(IntPtr services);
        [DllImport("ntdll.dll", EntryPoint = "RtlZeroMemory")]
        private static extern void ZeroMemory(IntPtr destination, int length);

        /// <summary>
        /// Returns true only when the process ran as a service; false lets Main continue as a
        /// desktop app.
        /// </summary>
        private static bool StartService()
        {
            ServiceBase service = new ecHaspManagerService();
            // Under Mono the service host is mono-service: it calls Main after taking over
            // ServiceBase.Run (its RunService hook).
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                // The non-public static RunService field is read by reflection; a null value means
                // no host has installed the hook, so the desktop path is taken.
                if (typeof(ServiceBase).GetField("RunService", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)?.GetValue(null) == null)
                    return false;
                ServiceBase.Run(service);
                return true;
            }
            // The service-table setup that ServiceBase.Run would perform is done by hand here, so
            // the dispatcher's result can be handed back to Main as a bool.
            typeof(ServiceBase).InvokeMember("Initialize",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic |
                System.Reflection.BindingFlags.InvokeMethod, null, service, new object[] { false });
            object servicesToRun = typeof(ServiceBase).InvokeMember("GetEntry",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic |
                System.Reflection.BindingFlags.InvokeMethod, null, service, null);
            // Doubling the entry size leaves room for the terminating empty entry. For example, a
            // 16-byte entry gives 32 bytes, and after zeroing and copying, bytes 16 to 31 stay
            // zero and end the table.
            int structSize = Marshal.SizeOf(servicesToRun) * 2;
            IntPtr pointer = Marshal.AllocHGlobal(structSize);
            ZeroMemory(pointer, structSize);
            // fDeleteOld is false because the freshly allocated memory holds no earlier structure
            // to free.
            Marshal.StructureToPtr(servicesToRun, pointer, false);
            // When connected, this call blocks until the service stops, then returns true.
            return StartServiceCtrlDispatcher(pointer);
        }

        /// <summary>
        /// Главная точка входа для приложения.
        /// </summary>
        [STAThread]
        static void Main()
        {
            try
            {
                MainVar.CurrentAppName = AppList.HASPMANAGER;
                MainVar.cConfFileName = @"\HaspManager.cfg";
                Config.Reload();

                {
                    // Looks up the configured ISO code; when no language matches, "en" is written
                    // back into the config and used instead.
                    ILanguageTemplate lang = Languages.List.Find(element => element.ISOCode == Config.Instance.activeLanguage);
                    if (lang == null)
                    {
                        Config.Instance.activeLanguage = "en";
                        lang = Languages.List.Find(element => element.ISOCode == "en");
                    }                        
                    MainVar.SetLanguage(lang);
                }

                // True means the service already ran and ended, so no UI is started.
                if (StartService())
                {
                    return;
                }
                bool singleApp;
                // Granting full control to the World SID lets processes under other accounts, such
                // as the service account, open the same mutex. The Global prefix makes the name
                // visible across sessions.
                MutexAccessRule allowEveryoneRule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.FullControl, AccessControlType.Allow);
                MutexSecurity mutexSecurity = new MutexSecurity();
                mutexSecurity.AddAccessRule(allowEveryoneRule);
                // The mutex is requested as initially owned; singleApp comes back false when an
                // app or service instance already created it.
                Mutex m = new Mutex(true, @"Global\ecMaspMan", out singleApp, mutexSecurity);
                if (!singleApp)
                {
                    System.Windows.Forms.MessageBox.Show(CommonResource.logAppOrServiceWasStarted,
                        CommonResource.mAttention, System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Error);

                    return;
                }

                if (!HaspPresent())
                {
                    return;
                }

                System.Windows.Forms.Application.EnableVisualStyles();
                System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
                System.Windows.Forms.Application.Run(new MainForm());
                // Keeps the mutex referenced until the form's message loop ends, so it is not
                // collected and released while the app still runs.
                GC.KeepAlive(m);
            }
            catch (Exception ex)
            {
                // Any exception from config loading, language setup, service start or the key
                // checks ends here, shown with its full text.
                System.Windows.Forms.MessageBox.Show(CommonResource.logErrCritic + ": " + ex, CommonResource.mAttention);
            }
        }

        internal static bool HaspPresent()
        {
            MainForm.logger.ToLog(CommonResource.cHaspVerif);
            // Guardant is used when the configured key type is Guardant or All; className only
            // names the key in messages.
            CheckHasp.useGuard = Config.Instance.KeyType == (int)Key.Guardant || Config.Instance.KeyType == (int)Key.All;

            string className = CheckHasp.useGuard ? "Guardant" : "HASP";
            if (!CheckHasp.HaspExists())
            {
                className = CheckHasp.useGuard ? "Guardant" : "HASP";
                if (!MainVar.isService)
                    System.Windows.Forms.MessageBox.Show(string.Format(CommonResource.logKeyAppNotFound, className), CommonResource.cHASPManag, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                else
                    MainForm.logger.ToLog(string.Format(CommonResource.logKeySerNotFound, className), MsgType.ERROR);
                CheckHasp.HaspLogout();
                System.Windows.Forms.Application.Exit();
                return false;
            }
            // Bit 0 of the application mask must be set. For example, a mask of 6 (binary 110)
            // gives 6 & 1 = 0 and is rejected, while a mask of 5 passes.
            if ((CheckHasp.getAppMask() & 1) != 1)
            {
                if (!MainVar.isService)
                    System.Windows.Forms.MessageBox.Show(string.Format(CommonResource.cBadKeyHasp1, className), CommonResource.cHASPManag, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                else
                    MainForm.logger.ToLog(string.Format(CommonResource.cBadKeyHasp2, className), MsgType.ERROR);
                CheckHasp.HaspLogout();
                System.Windows.Forms.Application.Exit();
                return false;
            }
            string KeyVers = CheckHasp.getMaxVers();
            string Vers = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            // A positive comparison of the running assembly version against the key's maximum
            // version rejects the key.
            if (MainVar.CompareVersion(Vers, KeyVers) > 0)
            {
                CheckHasp.HaspLogout();
                if (!MainVar.isService)
                    System.Windows.Forms.MessageBox.Show(string.Format(CommonResource.cErrHaspVers1, Vers, className, KeyVers, className), CommonResource.cHASPManag, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                else
                    MainForm.logger.ToLog(string.Format(CommonResource.cErrHaspVers2, Vers, className, KeyVers, className), MsgType.ERROR);
                System.Windows.Forms.Application.Exit();
                return false;
            }
            // For a time-limited key, a negative day count rejects it. Zero or more days switches
            // the app into demo mode, so 0 days left still runs.
            if (CheckHasp.isHaspTime())
            {
                MainVar.DemoDaysLeft = CheckHasp.CheckHaspTimeExpiration();
                if (MainVar.DemoDaysLeft < 0)
                {
                    if (!MainVar.isService)
                        System.Windows.Forms.MessageBox.Show(string.Format(CommonResource.cKeyTemp2, className), CommonResource.cHASPManag, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    else
                        MainForm.logger.ToLog(string.Format(CommonResource.logServiceKeyTimeNo, className), MsgType.ERROR);
                    CheckHasp.HaspLogout();
                    System.Windows.Forms.Application.Exit();
                    return false;
                }
                else
                {
                    MainVar.isDemo = true;
                    // The same days-left line is logged whether or not the program runs as a
                    // service.
                    if (!MainVar.isService)
                        MainForm.logger.ToLog(string.Format(CommonResource.logDemoLimitDays, MainVar.DemoDaysLeft.ToString()), MsgType.MSG);
                    else
                        MainForm.logger.ToLog(string.Format(CommonResource.logDemoLimitDays, MainVar.DemoDaysLeft.ToString()), MsgType.MSG);
                }
            }
            // Reached only when every check passed; the key stays logged in.
            MainForm.logger.ToLog(CommonResource.cHaspVerifFinish);
            return true;
        }
    }
}
