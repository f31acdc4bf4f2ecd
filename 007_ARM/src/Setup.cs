/*
 * Edits a few workplace settings held in Config.Instance. The text boxes and check boxes are
 * filled from it when the form is built. The Save button copies them back, saves the config and
 * closes the form. Window size and place are restored on Load and stored on closing, under the key
 * Setup.
 */
using System.Drawing;
using System.Windows.Forms;
using ARM.Properties;
using ComponentFactory.Krypton.Toolkit;

namespace ARM
{
    /// <summary>
    /// The settings of the balance workplace kept in its Config: the billing server's address and
    /// request, the default depths (days) the balance report looks back for readings, the tab bar of
    /// the open windows and the question on exit.
    /// </summary>
    public class Setup : KryptonForm
    {
        private readonly KryptonTextBox edBillingUrl = new KryptonTextBox { Width = 420 };
        private readonly KryptonTextBox edBillingParam = new KryptonTextBox { Width = 420 };
        /// <summary>
        /// The two depths are stored as trimmed text in DeepVal and DeepVal2; no number is parsed
        /// here.
        /// </summary>
        private readonly KryptonTextBox edDeep = new KryptonTextBox { Width = 60 };
        private readonly KryptonTextBox edDeep2 = new KryptonTextBox { Width = 60 };
        private readonly KryptonCheckBox cbShowPan = new KryptonCheckBox { Text = CommonResource.lblShowPanForm, AutoSize = true };
        private readonly KryptonCheckBox cbAskExit = new KryptonCheckBox { Text = CommonResource.lblAskExit, AutoSize = true };

        public Setup(DM dm)
        {
            Text = CommonResource.mnConfig;
            Size = new Size(470, 330);
            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, Padding = new Padding(8) };
            table.Controls.Add(new KryptonLabel { Text = CommonResource.lblBillingUrl });
            table.Controls.Add(edBillingUrl);
            table.Controls.Add(new KryptonLabel { Text = CommonResource.lblBillingParam });
            table.Controls.Add(edBillingParam);
            table.Controls.Add(new KryptonLabel { Text = CommonResource.lblDepthDay });
            var deeps = new FlowLayoutPanel { AutoSize = true };
            deeps.Controls.AddRange(new Control[] { edDeep, edDeep2 });
            table.Controls.Add(deeps);
            table.Controls.Add(cbShowPan);
            table.Controls.Add(cbAskExit);
            var btSave = new KryptonButton { Text = CommonResource.btSave };
            btSave.Click += (s, e) => SaveSetup();
            table.Controls.Add(btSave);
            Controls.Add(table);

            // Controls are filled after the layout is built, so they open showing the current
            // config values.
            edBillingUrl.Text = Config.Instance.BillingServerRequestUrl;
            edBillingParam.Text = Config.Instance.BillingServerRequestParam;
            edDeep.Text = Config.Instance.DeepVal;
            edDeep2.Text = Config.Instance.DeepVal2;
            cbShowPan.Checked = Config.Instance.ShowPanForm;
            cbAskExit.Checked = Config.Instance.AskExit;
            Load += (s, e) => MainVar.SetFormConfigParam(this, "Setup");
            FormClosing += (s, e) => MainVar.SaveFormParamInConfig(this, "Setup");
        }

        /// <summary>
        /// Config.Instance changes only here; closing the form any other way leaves every setting
        /// as it was.
        /// </summary>
        private void SaveSetup()
        {
            Config.Instance.BillingServerRequestUrl = edBillingUrl.Text.Trim();
            Config.Instance.BillingServerRequestParam = edBillingParam.Text.Trim();
            Config.Instance.DeepVal = edDeep.Text.Trim();
            Config.Instance.DeepVal2 = edDeep2.Text.Trim();
            // The tab-bar choice is also written to Main.isShowPan, so the main window sees it
            // without rereading the config.
            Config.Instance.ShowPanForm = Main.isShowPan = cbShowPan.Checked;
            Config.Instance.AskExit = cbAskExit.Checked;
            // All values are saved in one call; Close then raises FormClosing, which records the
            // window's own settings.
            Config.Instance.Save();
            Close();
        }
    }
}
