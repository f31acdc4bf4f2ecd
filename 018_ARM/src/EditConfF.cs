/*
 * A dialog showing a config as editable text. Without text it loads the config beside fileName,
 * and an error message appears above the box if that read fails. Save writes the text back when
 * fileName is set, then closes with OK; otherwise the caller reads EditText.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using ARM.Properties;
using SW = ecServicesManager.ServicesFunc;

namespace ARM
{
    /// <summary>
    /// Edits a service's config: the config beside the program fileName (saved on Save), or the
    /// text given (a remote config: the caller sends EditText on OK).
    /// </summary>
    public class EditConfF : KryptonForm
    {
        private readonly string fileName;
        private KryptonTextBox tbConf;

        public string EditText { get { return tbConf.Text; } }

        public EditConfF(string fileName, string text = null)
        {
            this.fileName = fileName;
            string err = null;
            // Passing text, even an empty string, skips the local read, so err stays null and the
            // error label stays hidden.
            if (text == null)
                text = SW.GetConfByExeName(fileName, out err);
            tbConf = new KryptonTextBox { Multiline = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill, Text = text ?? "" };
            KryptonButton btSave = new KryptonButton { Size = new Size(100, 27), Anchor = AnchorStyles.Right };
            btSave.Values.Text = CommonResource.btSave;
            btSave.Click += btSave_Click;
            KryptonButton btCancel = new KryptonButton { Size = new Size(100, 27), Anchor = AnchorStyles.Right, DialogResult = DialogResult.Cancel };
            btCancel.Values.Text = CommonResource.btCancel;
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.AddRange(new Control[] { btCancel, btSave });
            // Docked after the text box so it sits above it, shown only when loading failed.
            KryptonLabel lErr = new KryptonLabel { Dock = DockStyle.Top, Text = err ?? "", Visible = err != null, ForeColor = Color.Red };
            Controls.Add(tbConf);
            Controls.Add(lErr);
            Controls.Add(buttons);
            CancelButton = btCancel;
            // With no fileName, the title is just the menu caption.
            Text = CommonResource.mnConfig + (fileName == null ? "" : " - " + SW.GetConfName(fileName));
            ClientSize = new Size(760, 480);
            StartPosition = FormStartPosition.CenterParent;
        }

        private void btSave_Click(object sender, EventArgs e)
        {
            try
            {
                // With a null fileName nothing is written, and OK tells the caller to take
                // EditText.
                if (fileName != null)
                    File.WriteAllText(SW.GetConfName(fileName), tbConf.Text);
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                // A failed write keeps the dialog open with the user's text intact.
                Err.ShowError(CommonResource.cError, ex.Message);
            }
        }
    }
}
