/*
 * A modal dialog that collects where and how one report is exported: a .rep path, whether the
 * parameters' objects go with it, and whether the template goes with it. The constructor builds a
 * default path from the report name and the remembered export folder. The "..." button lets the
 * user pick another path. OK accepts only a non-blank path and remembers its folder for the next
 * export. Callers read FileName, useObj and useTemplate after ShowDialog returns OK.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ARM.Properties;
using ComponentFactory.Krypton.Toolkit;

namespace ARM
{
    /// <summary>
    /// The options of a report export: the file (*.rep, in the folder of the last export, Config exportDir),
    /// whether the parameters' objects go with it, and the template file (offered when the report has one).
    /// </summary>
    public class ExportReportOptions : KryptonForm
    {
        private readonly KryptonTextBox tbFile = new KryptonTextBox { Location = new Point(10, 30), Width = 330 };
        private readonly KryptonButton btnFile = new KryptonButton { Text = "...", Location = new Point(345, 29), Width = 30 };
        private readonly KryptonCheckBox cbObj = new KryptonCheckBox { Text = CommonResource.cObjects, Location = new Point(10, 62), Checked = true };
        private readonly KryptonCheckBox cbTemplate = new KryptonCheckBox { Text = CommonResource.cTemplPath, Location = new Point(10, 87) };
        private readonly KryptonButton btnOk = new KryptonButton { Text = CommonResource.btOk, Location = new Point(195, 120) };
        /// <summary>
        /// Cancel closes the dialog through its DialogResult with no handler, while OK has no
        /// DialogResult of its own, so only btnOk_Click can end the dialog with OK.
        /// </summary>
        private readonly KryptonButton btnClose = new KryptonButton { Text = CommonResource.btCancel, Location = new Point(285, 120), DialogResult = DialogResult.Cancel };

        public string FileName { get { return tbFile.Text; } }
        public bool useObj { get { return cbObj.Checked; } }
        public bool useTemplate { get { return cbTemplate.Checked; } }

        public ExportReportOptions(string reportName, bool templateFound)
        {
            Text = CommonResource.cExpTempl + " - " + reportName;
            ClientSize = new Size(385, 155);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            var panel = new KryptonPanel { Dock = DockStyle.Fill };
            panel.Controls.Add(new KryptonLabel { Text = CommonResource.cFileName, Location = new Point(10, 5), AutoSize = true });
            panel.Controls.AddRange(new Control[] { tbFile, btnFile, cbObj, cbTemplate, btnOk, btnClose });
            Controls.Add(panel);
            AcceptButton = btnOk;
            CancelButton = btnClose;
            // When no template is found the box is both unticked and locked, so useTemplate is
            // then always false.
            cbTemplate.Enabled = cbTemplate.Checked = templateFound;
            // Each character that is invalid in a file name becomes one underscore, so "A/B:C"
            // gives "A_B_C" and "A//B" gives "A__B".
            string name = string.Join("_", reportName.Split(Path.GetInvalidFileNameChars()));
            // The ?? "" keeps null away from Directory.Exists. A folder that is unset or no longer
            // exists falls back to Reports under the startup folder.
            string dir = Directory.Exists(Config.Instance.exportDir ?? "") ? Config.Instance.exportDir : Path.Combine(Application.StartupPath, "Reports");
            tbFile.Text = Path.Combine(dir, name + ".rep");
            btnFile.Click += btnFile_Click;
            btnOk.Click += btnOk_Click;
        }

        private void btnFile_Click(object sender, EventArgs e)
        {
            var dlg = new SaveFileDialog { Filter = "fensaVel files|*.rep", DefaultExt = "rep", Title = CommonResource.cDlgExport, FileName = Path.GetFileName(tbFile.Text) };
            // The starting folder is set only when the folder of the current text exists,
            // otherwise the dialog opens in its own default place.
            if (Directory.Exists(Path.GetDirectoryName(tbFile.Text)))
                dlg.InitialDirectory = Path.GetDirectoryName(tbFile.Text);
            if (dlg.ShowDialog(this) == DialogResult.OK)
                tbFile.Text = dlg.FileName;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // A blank path leaves the dialog open without a message.
            if (tbFile.Text.Trim().Length == 0)
                return;
            // GetFullPath resolves a relative entry against the current directory before its
            // folder is stored, so the next export starts from an absolute folder.
            Config.Instance.exportDir = Path.GetDirectoryName(Path.GetFullPath(tbFile.Text));
            DialogResult = DialogResult.OK;
        }
    }
}
