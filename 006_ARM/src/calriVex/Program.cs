/*
 * Starts the program either as a service or as a desktop window, and allows only one running copy.
 * RealMain claims a session-wide named mutex, plus a locked temp file on Unix, and quits when
 * either is already taken. It then loads the configuration, picks a language and opens the log.
 * Next it offers itself to the service dispatcher through StartService. Only when that returns
 * false does it connect to the database and show MainForm.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;

using ARM;

namespace calriVex
{
    internal static class Program
    {
        /// <summary>
        /// Shared log, created in RealMain after the language is set and before the service or
        /// window starts.
        /// </summary>
        public static ecLogger Logger;
        /// <summary>
        /// Kept in a static field so the file and its byte lock stay open for the whole process.
        /// </summary>
        private static FileStream instanceLock;

        [DllImport("advapi32.dll", EntryPoint = "StartServiceCtrlDispatcher", CharSet = CharSet.Unicode)]
        private static extern bool StartServiceCtrlDispatcher(IntPtr services);

        [DllImport("ntdll.dll", EntryPoint = "RtlZeroMemory")]
        private static extern void ZeroMemory(IntPtr destination, int length);

        /// <summary>
        /// Returns true once the process ran as a service and its dispatcher has returned. Returns
        /// false when no service host launched it, which sends the caller to the window path.
        /// </summary>
        private static bool StartService()
        {
            var service = new calriVexService();

            // Mono has neither the service manager nor these members: mono-service sets
            // ServiceBase.RunService before it runs Main, and ServiceBase.Run hands the service to it.
            if (Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX)
            {
                if (typeof(ServiceBase).GetField("RunService", BindingFlags.NonPublic | BindingFlags.Static)?.GetValue(null) == null)
                    return false;
                ServiceBase.Run(service);
                return true;
            }

            // Reflection builds the same table entry that ServiceBase.Run would build, but here
            // the caller learns whether the dispatcher connected.
            typeof(ServiceBase).InvokeMember("Initialize", BindingFlags.NonPublic | BindingFlags.Instance |
                                                           BindingFlags.InvokeMethod, null, service,
                new object[] { false });
            var entry = typeof(ServiceBase).InvokeMember("GetEntry", BindingFlags.NonPublic | BindingFlags.Instance |
                                                                     BindingFlags.InvokeMethod, null, service, null);

            // Room for two entries: the zeroed second one ends the table that the dispatcher
            // reads.
            var length = Marshal.SizeOf(entry) * 2;
            var pEntry = Marshal.AllocHGlobal(length);
            ZeroMemory(pEntry, length);
            Marshal.StructureToPtr(entry, pEntry, false);
            // Returns false when the service control manager did not start the process.
            return StartServiceCtrlDispatcher(pEntry);
        }

        private static void RealMain()
        {
            // Grants everyone full access, so a service and a desktop user can both open the
            // Global mutex.
            var noControl = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.FullControl,
                AccessControlType.Allow);
            var noControlSec = new MutexSecurity();
            noControlSec.AddAccessRule(noControl);
            var createdNew = false;
            var mutex = new Mutex(true, "Global\\calriVex", out createdNew, noControlSec);
            // Mono's named mutexes stay inside the process; a locked file does the same across them.
            if (createdNew && Environment.OSVersion.Platform == PlatformID.Unix)
                try
                {
                    instanceLock = new FileStream(Path.Combine(Path.GetTempPath(), "calriVex.instance.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                    // Throws IOException when another process already holds byte 0, which is
                    // counted as another running copy.
                    instanceLock.Lock(0, 1);
                }
                catch (IOException)
                {
                    createdNew = false;
                }

            if (!createdNew)
            {
                if (!MainVar.isService)
                    MessageBox.Show(ARM.Properties.CommonResource.logAppOrServiceWasStarted,
                        ARM.Properties.CommonResource.mAttention, MessageBoxButtons.OK, MessageBoxIcon.Warning);

                return;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            MainVar.CurrentAppName = AppList.BACKUP_DB;
            Config.Reload();
            // An unknown ISO code, say "xx", matches nothing, so the setting is reset to "en" and
            // the English template is used.
            ILanguageTemplate language = Languages.List.Find(element => element.ISOCode == Config.Instance.activeLanguage);
            if (language == null)
            {
                Config.Instance.activeLanguage = "en";
                language = Languages.List.Find(element => element.ISOCode == "en");
            }

            MainVar.SetLanguage(language);

            Logger = new ecLogger(Config.Instance.LogDir, Config.Instance.LoggerLevel, IntPtr.Zero, null);
            Logger.ToLog(@"*********************************************************");
            Logger.ToLog(ARM.Properties.CommonResource.logRunProgramVersion.Trim() + @" " + Application.ProductVersion);
            if (StartService())
            {
                // Keeps the mutex alive until the service stops, so garbage collection cannot
                // release it while the service runs.
                GC.KeepAlive(mutex);
                return;
            }
            // A failed database connection ends the program without showing a window.
            if (MainForm.ConnectToDB()) Application.Run(new MainForm());
            GC.KeepAlive(mutex);
        }

        /// <summary>
        ///     The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            // Only passes control to RealMain.
            RealMain();
        }
    }
}
