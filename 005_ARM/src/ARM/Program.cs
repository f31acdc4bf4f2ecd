/*
 * Starts the configuration GUI by setting visual styles, Russian culture and the shared app name
 * and config file name, then creating the main form, recording its window handle and running its
 * message loop.
 */
using System;
using System.Windows.Forms;
using Common;
using Microsoft.Win32;
using System.Collections.Concurrent;
using System.Threading;

namespace ARM
{
    static class Program
    {
        public static dbManager dbManager;
        public static IntPtr GUIMainWnd;
        public static ConfMain form;
        public static bool Aborting = false;

        /// <summary>
        /// Главная точка входа для приложения.
        /// </summary>
        private static void RealMain()
        {
            
            Application.EnableVisualStyles();
            // Must run before any window is created, otherwise WinForms throws.
            Application.SetCompatibleTextRenderingDefault(false);
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("ru-RU");
            MainVar.CurrentAppName = AppList.CONF;
            MainVar.cConfFileName = "Conf.cfg";
            var setup = new AppDomainSetup { PrivateBinPath = "ESignLib" };

            form = new ConfMain();
            // Reading Handle creates the window now, so the stored handle is valid before the
            // message loop starts.
            GUIMainWnd = form.Handle;
            Application.Run(form);
        }

        [STAThread]
        static void Main()
        {
            RealMain();
        }
    }
}
