/*
 * Creates or edits a report description: the constructor takes a report id (-1 means a new one), a
 * group id and a group name, and InitForm fills the controls from the database in edit mode. The
 * template is either a file path on disk or a stored entry, and the shared report.reportXls tells
 * which: -1 for a path, otherwise the id of the stored template. Apply copies the controls back
 * into report through Commit, which inserts or updates it, and then closes the form. The thread
 * culture is switched to en-US in the constructor and restored only in FormClosing.
 */
using Common;
using ComponentFactory.Krypton.Toolkit;
using System;
using System.Data;
using System.IO;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ARM.Properties;

namespace ARM
{
    public partial class ReportEditor : KryptonForm
    {
        /// <summary>
        /// Chosen in the constructor from the report id, and switched to edit after a successful
        /// save.
        /// </summary>
        public FormMode fMode;
        /// <summary>
        /// Holds the values loaded from and saved to the database; it is also handed to the
        /// extra-options dialog.
        /// </summary>
        private readonly ReportParams report = new ReportParams();
        /// <summary>
        /// The culture in force before the form opened, so that FormClosing can put it back.
        /// </summary>
        private CultureInfo oldCI;

        public ReportEditor(int rid, int? gid, string gn)
        {
            InitializeComponent();
            SetLang();
            report.reportId = rid;
            report.groupId = gid;
            report.groupName = gn;
            fMode = rid == -1 ? FormMode.fmAdd : FormMode.fmEdit;
            InitForm();
            // The old culture is saved before the switch; the form must be closed for it to be
            // restored.
            oldCI = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
        }

        /// <summary>
        /// Overwrites the designer texts with resource strings. The list items are replaced by
        /// position, so index 0 stays "new file" and index 1 stays "existing file", matching the
        /// docMode value that is stored.
        /// </summary>
        private void SetLang()
        {
            Text = CommonResource.lblDescTempl;
            label.Text = CommonResource.cGroup;
            kryptonLabel1.Text = CommonResource.lblNameRep;
            kryptonLabel2.Text = CommonResource.cTemplPath;
            kryptonLabel4.Text = CommonResource.lblParamTempl;
            kryptonLabel13.Text = CommonResource.lblNumList;
            lDescr.Text = CommonResource.lblDescr;
            cbChooseFiders.Text = CommonResource.cbSelectPoint;
            lbDocMode.Items[0] = CommonResource.lbDocMode0;
            lbDocMode.Items[1] = CommonResource.lbDocMode1;
            btReportOptions.Text = CommonResource.btDopParamCopy;
            openFileDialog.Title = CommonResource.cChooseTemplFile;
            openFileDialog.Filter = CommonResource.cStrFilterMore;
            saveFileDialog.Title = CommonResource.cStrNameFileTempl;
            saveFileDialog.Filter = CommonResource.cStrFilterMore;
            BtnApply.Text = CommonResource.btApply;
            btnClose.Text = CommonResource.btnClose;
        }

        private void InitForm()
        {
            if (fMode == FormMode.fmEdit)
            {
                // Fills report from the database using the reportId set in the constructor.
                DataModule.GetReportParams(report);
                tbName.Text = report.reportName;
                // A report with no group name is shown under the root node label.
                tbGroup.Text = String.IsNullOrEmpty(report.groupName) ? CommonResource.cReportRootNode : report.groupName;
                tbTemplateFile.Text = report.templateFile;
                tbInfo.Text = report.info;
                tbGroup.Tag = report.groupId;
                // pageNum must be at least 1, because the control's minimum is 1.
                nudPageNum.Value = report.pageNum;
                lbDocMode.SelectedIndex = report.docMode;
                cbChooseFiders.Checked = report.chooseFiders != 0;
                // A stored template is shown by its name from rt_xls instead of the file path.
                if (report.reportXls != -1) //новый отчет, полученный из базы
                    tbTemplateFile.Text = DataModule.localDM.GetString("select x_name from rt_xls where x_id = {0}", report.reportXls);
            }
            else if (fMode == FormMode.fmAdd)
            {
                // A new report without a group name shows "--".
                tbGroup.Text = String.IsNullOrEmpty(report.groupName) ? "--" : report.groupName;
                tbGroup.Tag = report.groupId;
                lbDocMode.SelectedIndex = 0;
            }
            ToolTip hint = new ToolTip();
            hint.SetToolTip(btnSelectTemplate, CommonResource.cChooseTempl);
            hint.SetToolTip(btnNewTemplate, CommonResource.cCreateTempl);
            hint.SetToolTip(btnEditTemplate, CommonResource.cEditTempl);
            hint.SetToolTip(btnSelectGroup, CommonResource.cChooseGroup);
            hint.SetToolTip(btnBlobs, CommonResource.cChooseDataFile);
        }

        /// <summary>
        /// Returns true only when the insert or update reports success; exceptions are shown as a
        /// message and give false.
        /// </summary>
        private bool Commit()
        {
            // The group id lives in tbGroup.Tag: an int from the constructor or the group dialog,
            // the designer's "0", or null when there is no group.
            if (tbGroup.Tag != null)
                report.groupId = Convert.ToInt32(tbGroup.Tag);
            else report.groupId = null;
            report.reportName = tbName.Text;
            report.templateFile = tbTemplateFile.Text;
            report.pageNum = Convert.ToInt32(nudPageNum.Value);
            report.docMode = lbDocMode.SelectedIndex;
            report.info = tbInfo.Text;
            report.chooseFiders = cbChooseFiders.Checked ? 1 : 0;
            if (fMode == FormMode.fmAdd)
            {
                // If the insert throws, fMode is still add, so the edit branch below is skipped
                // and false is returned.
                try { return DataModule.InsertReport(report); }
                catch (Exception ex) { MessageBox.Show(ex.ToString()); }
            }
            if (fMode == FormMode.fmEdit)
            {
                try { return DataModule.EditReport(report); }
                catch (Exception ex) { MessageBox.Show(ex.ToString()); }
            }
            return false;
        }

        private void BtnApply_Click(object sender, EventArgs e)
        {
            // A blank or whitespace-only name keeps the form open with an error and saves nothing.
            if (tbName.Text.Trim().Length == 0)
            {
                var err = new ErrForm(CommonResource.cErrSaveTempl, CommonResource.cInputTempl, "");
                err.ShowDialog();
                return;
            }
            if (Commit())
                fMode = FormMode.fmEdit;
            // The form closes whether or not Commit succeeded.
            Close();
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btnSelectTemplate_Click(object sender, EventArgs e)
        {
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                tbTemplateFile.Text = openFileDialog.FileName;
                // Picking a file from disk drops any stored-template link.
                report.reportXls = -1;
            }
        }

        private void btnSelectGroup_Click(object sender, EventArgs e)
        {
            VocReportGroup vc = new VocReportGroup(true, true);
            if (vc.ShowDialog() == DialogResult.OK)
            {
                // The chosen group's voc_id is kept in the Tag, which Commit reads back as the
                // group id.
                tbGroup.Tag = int.Parse(vc.CurRow["voc_id"].ToString());
                tbGroup.Text = vc.CurRow["voc_txt"].ToString();
            }
        }

        private void tbName_TextChanged(object sender, EventArgs e)
        {
            Text = CommonResource.cReportSingle + " - " + tbName.Text;
        }

        /// <summary>
        /// KeyPreview is on, so these keys reach the form even when a child control has focus.
        /// </summary>
        private void ReportEditor_KeyUp(object sender, KeyEventArgs e)
        {
            // Закрываем форму нажатием Esc
            if (e.KeyCode == Keys.Escape)
                Close();
            // При нажатии на Enter - Сохранить данные отчета
            if (e.KeyCode == Keys.Return)
                BtnApply_Click(this, null);
        }

        /// <summary>
        /// Makes an empty document at the chosen path and links the report to that file, advancing
        /// the progress bar once for each of its four steps (the bar's maximum is 4).
        /// </summary>
        private void btnNewTemplate_Click(object sender, EventArgs e)
        {
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                progressBar.Maximum = 4;
                progressBar.Visible = true;
                progressBar.Value = 0;
                Office.AOfficeDocument doc = Office.AOfficeDocument.GetInstance(saveFileDialog.FileName);
                doc.Create(null, 1);
                progressBar.Value++;
                // Any existing file is deleted first, so the save writes a fresh file at that
                // path.
                if (File.Exists(saveFileDialog.FileName))
                    File.Delete(saveFileDialog.FileName);
                progressBar.Value++;
                doc.Save(saveFileDialog.FileName);
                progressBar.Value++;
                doc.Close();
                doc.Release();
                progressBar.Value++;
                tbTemplateFile.Text = saveFileDialog.FileName;
                // The report now points to a file on disk, not a stored template.
                report.reportXls = -1;
                progressBar.Visible = false;
            }
        }

        private void btnEditTemplate_Click(object sender, EventArgs e)
        {
            if (tbTemplateFile.Text != "")
            {
                string file = tbTemplateFile.Text;
                // A stored template is first written to xls\<id>.<ext> under the program folder,
                // passing the stored sha1, and that copy is opened.
                if (report.reportXls != -1) //новый отчет, полученный из базы
                {
                    file = Application.StartupPath + "\\xls\\" + report.reportXls.ToString() + "." + report.ext;
                    DataModule.Blob2File(file, report.reportXls, true, report.sha1);
                }
                Office.AOfficeDocument doc = Office.AOfficeDocument.GetInstance(file);
                doc.Create(file, 1);
                doc.Show();
                doc.Release();
            }
            else
            {
                var err = new ErrForm(CommonResource.cWarning, CommonResource.cNoChooseTempl, CommonResource.cChooseCreateDoc);
                err.ShowDialog();
            }
        }

        private void btnBlobs_Click(object sender, EventArgs e)
        {
            // Column 0 of the chosen row is the stored template id and column 1 is the name shown
            // in the text box.
            var blobs = new XlsVocab(false, true);
            if (blobs.ShowDialog() == DialogResult.OK)
            {
                report.reportXls = int.Parse(blobs.CurRow[0].ToString());
                tbTemplateFile.Text = blobs.CurRow[1].ToString();
            }
        }

        private void ReportEditor_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Restores the culture saved in the constructor, for any way the form is closed.
            Thread.CurrentThread.CurrentCulture = oldCI;
        }

        private void btReportOptions_Click(object sender, EventArgs e)
        {
            // The dialog gets the same report instance that Commit later fills and saves.
            ReportOptions dlg = new ReportOptions(report);
            dlg.ShowDialog();
        }

    }
}
