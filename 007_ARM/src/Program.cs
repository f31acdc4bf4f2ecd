/*
 * Starts the workplace: names the configuration file before the main form is built, keeps the form
 * and its window handle in static fields, then runs its message loop.
 */
using System;
using System.Windows.Forms;
using Common;

namespace ARM
{
    static class Program
    {
        public static dbManager dbManager;
        public static IntPtr GUIMainWnd;
        public static Main form;

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            MainVar.cConfFileName = "Balance.cfg";
            form = new Main();
            GUIMainWnd = form.Handle;
            Application.Run(form);
        }
    }
}
