using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ARM;
using ARM.Properties;
using ComponentFactory.Krypton.Toolkit;

namespace CheckUpdate
{
    /// <summary>
    /// The update check of the program folder (CheckUpdate lives in its Utils folder): the login,
    /// whose critical update (MainVar.CriticalUpdate) runs Updater.Check() with its progress
    /// window; then the window closes.
    /// </summary>
    public class mainF : KryptonForm
    {
        public mainF()
        {
            MainVar.cConfFileName = "CheckUpdate.cfg";
            Config.Reload();
            MainVar.SetLanguage(Config.Instance.activeLanguage);

            Text = CommonResource.mECUpdate;
            KryptonLabel lbState = new KryptonLabel { Dock = DockStyle.Fill };
            lbState.Values.Text = CommonResource.logCheckUpdates;
            KryptonPanel panel = new KryptonPanel { Dock = DockStyle.Fill, Padding = new Padding(10) };
            panel.Controls.Add(lbState);
            Controls.Add(panel);
            ClientSize = new Size(320, 50);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = MinimizeBox = false;
            Shown += mainF_Shown;
        }

        private void mainF_Shown(object sender, EventArgs e)
        {
            MainVar.mainForm = this;
            // The connection list of the program folder.
            Pwd.SchemaPath = Path.GetFullPath(Path.Combine(Application.StartupPath, "..")) + Path.DirectorySeparatorChar;
            if (Pwd.CheckPwd(CommonResource.cUserIdent, "", false, 3, true) == 0)
                Config.Instance.Save();
            Close();
        }
    }
}
