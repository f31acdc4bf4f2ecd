/*
 * Runs the main form as a Windows service. OnStart marks service mode and moves the work to a
 * background thread. That thread rereads the configuration, forces automatic login and, when
 * Program.HaspPresent reports true, runs MainForm's message loop. OnStop closes and disposes that
 * form and aborts the thread, and it logs any failure instead of throwing.
 */
using System;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;

namespace ARM
{
    internal class ecHaspManagerService : ServiceBase
    {
        /// <summary>
        /// Поток сервиса
        /// </summary>
        private Thread mythread = null;

        /// <summary>
        /// Set only after the presence check passes, so it stays null when the worker thread
        /// returns early, and OnStop checks for that.
        /// </summary>
        private MainForm frm;

        public ecHaspManagerService()
        {
            InitializeComponent();
        }

        private System.ComponentModel.IContainer components = null;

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
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "ecHaspManagerService";
        }

        /// <summary>
        /// Старт службы
        /// </summary>
        protected override void OnStart(string[] args)
        {
            // Set before the worker thread starts, so it already holds when ExecHaspManager runs.
            MainVar.isService = true;
            mythread = new Thread(new ThreadStart(ExecHaspManager));
            // A background thread does not keep the process alive on its own.
            mythread.IsBackground = true;
            mythread.Start();
        }

        private void ExecHaspManager()
        {
            // AutoLogin is forced on in memory after Reload and is not saved to the file.
            try
            {
                //чтобы конфиг перечитался
                Config.Reload();
                //и включить автологин
                Config.Instance.AutoLogin = true;
                // When this check fails, the thread ends and the service keeps running with no
                // form.
                if (!Program.HaspPresent())
                    return;
                var f = frm = new MainForm();
                // Reading Handle creates the window handle before the message loop starts, so
                // CheckHasp receives a valid handle.
                CheckHasp.winPtr = f.Handle;
                // Blocks this thread until the form closes.
                Application.Run(f);
            }
            catch (Exception ex)
            {
                MainForm.logger.ToLog("Возникла критическая ошибка, служба Hasp менеджера будет остановлена. ", ex, MsgType.ERROR);
            }
        }

        /// <summary>
        /// Остановка службы
        /// </summary>
        protected override void OnStop()
        {
            MainForm.logger.ToLog("Остановка службы Hasp менеджера", MsgType.MSG);
            try
            {
                if (frm != null)
                {
                    frm.Close();
                    frm.Dispose();
                    frm = null;
                }
                // Runs even when no form was created, so it ends the worker whether it is still in
                // the message loop or has already returned.
                mythread.Abort();
            }
            catch (Exception ex)
            {
                MainForm.logger.ToLog("Ошибка остановки службы: ", ex, MsgType.ERROR);
            }
        }
    }
}
