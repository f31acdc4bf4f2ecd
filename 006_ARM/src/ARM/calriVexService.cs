/*
 * Runs the application's main form as a Windows service. OnStart marks the program as a service
 * and starts a background thread that reloads the config, saves and then forces the auto-login and
 * auto-backup settings on, and runs the form's message loop if the database connects. OnStop puts
 * the two saved settings back, saves the config and aborts that thread.
 */
using System;
using System.Windows.Forms;
using System.ServiceProcess;

namespace ARM
{
    class calriVexService : ServiceBase
    {
        private System.Threading.Thread mythread;
        MainForm frm;
        /// <summary>
        /// These are static because the static thread method fills them and OnStop reads them back.
        /// </summary>
        static bool oldAutoLogin;
        static bool oldAutoBackup;
        private System.ComponentModel.IContainer components;

        public calriVexService()
        {
            this.InitializeComponent();
        }
        protected override void OnStart(string[] args)
        {
            MainVar.isService = true;
            mythread = new System.Threading.Thread(ExcalriVexService);
            // As a background thread it does not keep the process alive once the service stops.
            mythread.IsBackground = true;
            mythread.Start();
        }
        private static void ExcalriVexService()
        {
            try
            {
                Config.Reload();
                oldAutoLogin = Config.Instance.autoLogin;
                oldAutoBackup = Config.Instance.autoBackup;

                // These are forced on only for the service run, from the values saved just above.
                Config.Instance.autoLogin = true;
                Config.Instance.autoBackup = true;
                if (MainForm.ConnectToDB())
                {
                    // Application.Run blocks this thread until the form's message loop ends.
                    Application.Run(new MainForm());
                }
                else
                {
                    calriVex.Program.Logger.ToLog("Error connecting to DB!");
                }
            }
            catch (Exception)
            {
            }
        }
        protected override void OnStop()
        {
            try
            {
                Config.Instance.autoLogin = oldAutoLogin;
                Config.Instance.autoBackup = oldAutoBackup;
                // The save comes after the restore, so the forced values are not written to the
                // stored config.
                Config.Instance.Save();
                if (frm != null) { frm.Close(); frm.Dispose(); frm = null; }
                mythread.Abort();
            }
            catch (Exception)
            {
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "calriVexService";
        }
    }
}
