using System;
using System.Windows.Forms;

namespace ARM
{
    static class Program
    {
        /// <summary>
        /// The Requester: reads its Requester.cfg, logs in to the database (automatically with the
        /// stored account when autoLogin), then shows the main window, which starts the polling
        /// when the licence allows it.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            MainVar.CurrentAppName = AppList.REQUESTER;
            MainVar.cConfFileName = "Requester.cfg";
            Config.Reload();
            MainVar.SetLanguage(Config.Instance.activeLanguage ?? "en");
            MainVar.Logger = WWErrors.Logger;
            int res = Pwd.CheckPwd(Application.ProductName, Config.Instance.UserName, true, 3, true,
                Config.Instance.autoLogin ? Math.Max(Config.Instance.autoLoginTimeout, 0) : -1, null, WWErrors.Logger);
            if (res != 0)
                return;
            DBToolKit.strCon = MainVar.ConStr;
            MainVar.LoadRequesterParams();
            Application.Run(new MainForm());
        }
    }
}
