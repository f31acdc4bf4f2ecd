using System;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;
using ARM.Properties;
using Common;
using MailServer.Dispatcher;

namespace ARM
{
    /// <summary>
    /// The mail server (AppList.MAILSERV): a window, or a service under mono-service (its window
    /// then runs on a thread of its own). After the login it connects its data layer and its task
    /// queue, restores the tasks saved when it last stopped, and its window does the rest.
    /// </summary>
    static class Program
    {
        public static dbManager dbManager;
        public static IntPtr GUIMainWnd;
        public static MailServerForm form;
        public static TaskDispatcher dispatcher;

        /// <summary>Where the tasks still queued are kept between two runs.</summary>
        public static string TasksDir => Path.Combine(MainVar.APP_Path, "Tasks");

        [STAThread]
        static void Main()
        {
            MainVar.CurrentAppName = AppList.MAILSERV;
            MainVar.cConfFileName = "MailServer.cfg";
            // mono-service sets ServiceBase's runner before it calls Main: the service goes to it.
            if (Type.GetType("Mono.Runtime") != null && typeof(ServiceBase).GetField("RunService", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)?.GetValue(null) != null)
            {
                ServiceBase.Run(new MailServerService());
                return;
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            if (Init())
                Run();
        }

        /// <summary>The login (on its own in the automatic mode and as a service), the data layer and the queue.</summary>
        public static bool Init()
        {
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("ru-RU");
            Config.Reload();
            MainVar.SetLanguage(Config.Instance.activeLanguage);
            if (Pwd.CheckPwd(CommonResource.cUserIdent, "", true, 5, true, MainVar.isService || Config.Instance.autoStart ? 0 : -1) != 0)
                return false;
            MainVar.SetDecSeparator(".");
            if (MainVar.localDM == null)
            {
                MainVar.localDM = new DM();
                MainVar.localDM.Connect();
            }
            dbManager = dbManager.newInstance();
            dispatcher = new TaskDispatcher();
            dispatcher.RestoreTasks(TasksDir);
            return true;
        }

        /// <summary>The window's message loop; the queue stops and keeps its tasks when it closes.</summary>
        public static void Run()
        {
            form = new MailServerForm();
            GUIMainWnd = form.Handle;
            Application.Run(form);
            dispatcher.Stop();
            dispatcher.SaveTasks(TasksDir);
        }
    }

    /// <summary>The mail server as a service: the same window and queue on a thread of their own.</summary>
    public class MailServerService : ServiceBase
    {
        private Thread thread;

        public MailServerService()
        {
            ServiceName = "MailServer";
        }

        protected override void OnStart(string[] args)
        {
            MainVar.isService = true;
            thread = new Thread(() =>
            {
                try
                {
                    if (Program.Init())
                        Program.Run();
                }
                catch (Exception ex)
                {
                    WWErrors.ExceptionToFile(ex, "MailService");
                }
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        protected override void OnStop()
        {
            var f = Program.form;
            if (f != null && f.IsHandleCreated)
                f.Invoke(new Action(f.Close));
            thread?.Join(5000);
        }
    }
}
