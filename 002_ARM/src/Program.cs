using System;
using System.Windows.Forms;

namespace ARM
{
    /// <summary>The operator's workplace: its main window logs in and opens the view window.</summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            MainVar.CurrentAppName = AppList.ARM;
            MainVar.cConfFileName = "ARM.cfg";
            MainVar.Logger = new ecLogger(System.IO.Path.Combine(Application.StartupPath, "log"), "ARM.log", MsgType.MSG, IntPtr.Zero, null);
            Application.Run(new MainW());
        }
    }
}
