using System.Drawing;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;

namespace ARM
{
    /// <summary>
    /// About window: the program's title, its version, the database version and the licence key.
    /// LangTitle is the program's title in the current language, which other windows put in
    /// their captions.
    /// </summary>
    public class AboutW : KryptonForm
    {
        public static string LangTitle = "";

        public AboutW()
        {
            string title = string.IsNullOrEmpty(LangTitle) ? System.AppDomain.CurrentDomain.FriendlyName : LangTitle;
            Text = title;
            KryptonLabel info = new KryptonLabel { Location = new Point(12, 12), AutoSize = true };
            info.Values.Text = title + "\r\nv." + Application.ProductVersion + "\r\nDB v." + MainVar.DB_VERS + "\r\n" + MainVar.HaspInfo;
            KryptonButton btOk = new KryptonButton { Location = new Point(200, 100), DialogResult = DialogResult.OK };
            btOk.Values.Text = Properties.CommonResource.btOk;
            KryptonPanel panel = new KryptonPanel { Dock = DockStyle.Fill };
            panel.Controls.AddRange(new Control[] { info, btOk });
            Controls.Add(panel);
            ClientSize = new Size(300, 140);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            AcceptButton = btOk;
        }
    }
}
