/*
 * Edits the shared Config.Instance settings through a dialog. The constructor builds the controls
 * and sets localized captions. Load copies the current Config.Instance values into the controls,
 * and after that each control's change handler writes its value straight back to Config.Instance.
 * Config.Instance.Save runs only when OK is clicked or Return is released, so closing the form any
 * other way leaves the edits in memory but unsaved.
 */
using System;
using System.Windows.Forms;
using ARM.Properties;

namespace ARM
{
    public partial class OptionsForm : ComponentFactory.Krypton.Toolkit.KryptonForm
    {
        public OptionsForm()
        {
            InitializeComponent();
            // Must run after InitializeComponent, because it overwrites captions on controls that
            // exist only after that call.
            SetLang();
        }

        /// <summary>
        /// Установка языка для формы
        /// </summary>
        public void SetLang()
        {
            Text = CommonResource.txtOptions;
            cbAutologin.Text = CommonResource.chbBackupAutologin;
            cbCache.Text = CommonResource.cbCacheRep;
            kryptonLabel3.Text = CommonResource.lblDirSaveRep;
            btPath.Text = CommonResource.btChoose;

            kryptonLabel1.Text = CommonResource.cParamTree;
            cbTreeAutoRefresh.Text = CommonResource.cbAutoRefresh;
            cbTreeAutoExpand.Text = CommonResource.cbAutoExpTree;
            kryptonLabel2.Text = CommonResource.cbMaxLevelTree;

            cbShowSerial.Text = CommonResource.cbShowSerial;
            cbUseLog.Text = CommonResource.cbUseLog;
        }

        private void kryptonButton1_Click(object sender, EventArgs e)
        {
            Config.Instance.Save();
            Close();
        }

        private void OptionsForm_Load(object sender, EventArgs e)
        {
            // Setting these properties fires the change handlers, which write the same values back
            // to Config.Instance.
            cbTreeAutoRefresh.Checked = Config.Instance.treeAutoRefresh;
            cbTreeAutoExpand.Checked = Config.Instance.treeAutoExpand;
            // FindString maps the stored level to an item index: treeMaxLevel 3 gives index 1, and
            // a value not in the list (only 2 and 3 are offered) gives -1, which leaves nothing
            // selected.
            cbTreeLevel.SelectedIndex = cbTreeLevel.FindString(Config.Instance.treeMaxLevel.ToString());
            cbCache.Checked = Config.Instance.useReportCache;
            cbAutologin.Checked = Config.Instance.autoLogin;
            edPath.Text = Config.Instance.repDir;
            cbShowSerial.Checked = Config.Instance.ShowSerial;
            cbUseLog.Checked = Config.Instance.ShowReportSQL;
        }

        private void cbTreeAutoRefresh_CheckedChanged(object sender, EventArgs e)
        {
            Config.Instance.treeAutoRefresh = cbTreeAutoRefresh.Checked;
        }

        private void cbTreeAutoExpand_CheckedChanged(object sender, EventArgs e)
        {
            Config.Instance.treeAutoExpand = cbTreeAutoExpand.Checked;
        }

        private void cbTreeLevel_SelectedIndexChanged(object sender, EventArgs e)
        {
            Config.Instance.treeMaxLevel = int.Parse(cbTreeLevel.Text);
        }

        private void OptionsForm_KeyUp(object sender, KeyEventArgs e)
        {
            // KeyPreview is on, so a Return released in any child control reaches this handler and
            // acts like the OK button.
            if (e.KeyCode == Keys.Return)
            {
                Config.Instance.Save();
                Close();
            }
        }

        private void cbCache_CheckedChanged(object sender, EventArgs e)
        {
            Config.Instance.useReportCache = cbCache.Checked;
        }

        private void cbAutologin_CheckedChanged(object sender, EventArgs e)
        {
            Config.Instance.autoLogin = cbAutologin.Checked;
        }

        private void btPath_Click(object sender, EventArgs e)
        {
            if (dlgPath.ShowDialog() == DialogResult.OK)
            {
                edPath.Text = dlgPath.SelectedPath;
                // repDir changes only here, when a folder is chosen. Cancel leaves it as it was,
                // and text typed directly into edPath is not copied to Config.
                Config.Instance.repDir = edPath.Text;
            }
        }

        private void cbShowSerial_CheckedChanged(object sender, EventArgs e)
        {
            Config.Instance.ShowSerial = cbShowSerial.Checked;
        }

        private void cbUseLog_CheckedChanged(object sender, EventArgs e)
        {
           Config.Instance.ShowReportSQL = cbUseLog.Checked;
        }
    }
}
