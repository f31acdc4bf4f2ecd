/*
 * Edits one report record in a dialog. The constructor builds a DbReport for the given id and
 * chooses edit or new mode by whether the record exists. InitForm then copies the record into the
 * controls. The template buttons either point at a file on disk, which resets ReportXls to -1, or
 * at a template stored in the database, which sets ReportXls to its id. Apply checks the group and
 * name, and Commit copies the controls back and inserts or updates according to the mode. The
 * constructor switches the thread culture to en-US and FormClosing restores it, so the two must
 * stay paired.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.Globalization;
using ARM;
using Office;


namespace fensaVel
{
    public partial class ReportForm : ComponentFactory.Krypton.Toolkit.KryptonForm
    {
		
		/// <summary>
		/// Decides both how InitForm fills the controls and whether Commit calls CommitInsert or
		/// CommitUpdate.
		/// </summary>
		public Common.FormMode fMode;
        /// <summary>
        /// The thread culture captured before the constructor switches to en-US;
        /// ReportEditor_FormClosing puts it back.
        /// </summary>
        private readonly CultureInfo oldCI;


        public DbReport Report { get; private set; }

        /// <summary>
        /// конструктор
        /// </summary>
        public ReportForm(int rid, int gid, string gn)
        {
            InitializeComponent();
            this.Report = new DbReport(ReportDataModule.localDM);
			// Id is assigned before InitFields is called and ExistsInBase is read after it, so the
			// mode choice depends on this order.
			this.Report.Id = rid;
            this.Report.ExecuteState = DbReport.ExecState.EditReport;
            this.Report.InitFields();
            if (this.Report.ExistsInBase)
            {
                fMode = Common.FormMode.fmEdit;
            }
            else
            {
                fMode = Common.FormMode.fmNew;
                // For a new report the group comes from the constructor arguments, not from the
                // record.
                this.Report.GroupId = gid;
                this.Report.GroupName = gn;
                
            } 
            // InitForm runs while the previous thread culture is still in effect; the switch to
            // en-US happens afterwards.
            InitForm();
            oldCI = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
        }


        void InitForm()
        {
            if (fMode == Common.FormMode.fmEdit)
            {
                tbName.Text = Report.Name;
                tbGroup.Text = Report.GroupName;
                tbTemplateFile.Text = Report.TemplateFile;
                tbInfo.Text = Report.Info;
                // The Tag carries the group id that Commit parses back with int.Parse;
                // btnSelectGroup_Click replaces it.
                tbGroup.Tag = this.Report.GroupId;
                nudPageNum.Value = Report.PageNum;
                lbDocMode.SelectedIndex = Report.DocMode;
				cbCreateArmTab.Checked = Report.ArmTab;
				// Any nonzero UseSelect checks the box; Commit writes back only 1 or 0.
				cbChooseObjects.Checked = Report.UseSelect == 0 ? false : true;
                
                // A value other than -1 means the template is stored in the database, so the box
                // shows TemplateName instead of the file path, and Commit later saves that text as
                // TemplateFile.
                if (Report.ReportXls != -1)
                {
                    tbTemplateFile.Text = Report.TemplateName;
                }
            }
            
            if (fMode == Common.FormMode.fmNew)
            {
                tbGroup.Text = Report.GroupName;
                tbGroup.Tag = Report.GroupId;
                lbDocMode.SelectedIndex = 0;
            
            }

            ToolTip tt = new ToolTip();
            tt.SetToolTip(btnSelectTemplate, "Выбрать шаблон");
            tt.SetToolTip(btnNewTemplate, "Создать шаблон");
            tt.SetToolTip(btnEditTemplate, "Редактировать шаблон");
            tt.SetToolTip(btnSelectGroup, "Выбрать группу");
            tt.SetToolTip(btnBlobs, "Выбрать файл хранящихся в базе данных");
        }

		

        bool Commit()
        {
            // Both InitForm branches set the Tag before the user can apply, so ToString yields an
            // integer here.
            Report.GroupId = int.Parse(tbGroup.Tag.ToString());
            Report.Name = tbName.Text;
            Report.TemplateFile = tbTemplateFile.Text;
            Report.PageNum = (int)nudPageNum.Value;
            Report.DocMode = lbDocMode.SelectedIndex;
            Report.Info = tbInfo.Text;
            Report.UseSelect = cbChooseObjects.Checked ? 1 : 0;
			Report.ArmTab = cbCreateArmTab.Checked;

            // If the mode's commit call returns false, control falls through to the error message
            // below.
            if (fMode == Common.FormMode.fmNew)
            {
                if (Report.CommitInsert())
                    return true;
            }

            if (fMode == Common.FormMode.fmEdit)
            {
                if (Report.CommitUpdate())
                    return true;
            }
            
            // Reached only when CommitInsert or CommitUpdate returned false; the form stays open.
            System.Windows.Forms.MessageBox.Show(Report.LastException.ToString());
            return false;
            
        }

        private void BtnApply_Click(object sender, EventArgs e)
        {
            // The group is checked before the name; each failed check shows ErrForm and returns
            // without saving.
            if (tbGroup.Text.Trim().Length == 0)
            {
                ErrForm p = new ErrForm("Ошибка сохранения шаблона", "Введите группу шаблона", "");
                p.ShowDialog();
                return;
            }

            if (tbName.Text.Trim().Length == 0)
            {
                ErrForm p = new ErrForm("Ошибка сохранения шаблона", "Введите название шаблона", "");
                p.ShowDialog();
                return;
            }

            // The form closes with OK only when Commit succeeds; after a failure it stays open with
            // the error message shown.
            if (Commit())
            {
                // After a successful insert the record exists, so the mode moves to edit.
                fMode = Common.FormMode.fmEdit;
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }
        
        
        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void btnSelectTemplate_Click(object sender, EventArgs e)
        {
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                tbTemplateFile.Text = openFileDialog.FileName;
                // -1 marks the template as a disk file, so btnEditTemplate_Click opens the path
                // directly.
                Report.ReportXls = -1;
            }
        }

        private void btnSelectGroup_Click(object sender, EventArgs e)
        {
            VocReportGroup dlg = new VocReportGroup(true, true);
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                tbGroup.Tag = int.Parse(dlg.CurRow["voc_id"].ToString());
                tbGroup.Text = dlg.CurRow["voc_txt"].ToString();
            }
        }

        private void tbName_TextChanged(object sender, EventArgs e)
        {
            this.Text = "Отчет - " + tbName.Text;
        }

        private void ReportEditor_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
                this.Close();
            // The event arguments are passed as null; BtnApply_Click does not read them.
            if (e.KeyCode == Keys.Return)
                BtnApply_Click(this, null);
        }

        private void btnNewTemplate_Click(object sender, EventArgs e)
        {
            if (saveFileDialog.ShowDialog() != DialogResult.OK)
                return;

            // Four steps follow, and the bar is advanced once after each.
            progressBar.Maximum = 4;
            progressBar.Visible = true;
            progressBar.Value = 0;

            AOfficeDocument doc = AOfficeDocument.GetInstance(saveFileDialog.FileName);
            doc.Create(null, 1);
            progressBar.Value++;
            // Any existing file at the chosen path is deleted before Save writes the new document.
            if (File.Exists(saveFileDialog.FileName)) 
                File.Delete(saveFileDialog.FileName);
            progressBar.Value++;
            doc.Save(saveFileDialog.FileName);
            progressBar.Value++;

            doc.Close();
            doc.Release();
            progressBar.Value++;

            tbTemplateFile.Text = saveFileDialog.FileName;
            Report.ReportXls = -1;
            progressBar.Visible = false;
        }

        private void btnEditTemplate_Click(object sender, EventArgs e)
        {
            if (tbTemplateFile.Text != "")
            {
                string editFile = tbTemplateFile.Text;
                // For a stored template the blob is first written under the startup folder, e.g.
                // ReportXls 12 with Ext "xls" gives StartupPath\xls\12.xls, and that copy is
                // opened.
                if (Report.ReportXls != -1)
                {
                    editFile = Application.StartupPath + "\\xls\\" + Report.ReportXls.ToString() + "." + Report.Ext;
                    ReportDataModule.Blob2File(editFile, Report.ReportXls, true);
                }
                // Create is given the existing path here, unlike btnNewTemplate_Click which passes
                // null, and Show displays it.
                AOfficeDocument doc = AOfficeDocument.GetInstance(editFile);
                doc.Create(editFile, 1);
                doc.Show();
                doc.Release();
            }
            else
            {
                ErrForm f = new ErrForm("Предупреждение", "Не выбран шаблон для редактирования!", "Выберите или создайте документ для редактирования");
                f.ShowDialog();
            }
        }

        private void btnBlobs_Click(object sender, EventArgs e)
        {
            XlsVocab vb = new XlsVocab(false, true);
            if (vb.ShowDialog() == DialogResult.OK)
            {
                // Column 0 of the selected row is the stored template id and column 1 its display
                // name.
                Report.ReportXls = int.Parse(vb.VocGrd.CurrentRow.Cells[0].Value.ToString());
                tbTemplateFile.Text = vb.VocGrd.CurrentRow.Cells[1].Value.ToString();
            }
        }

        private void ReportEditor_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Restores the culture saved in the constructor, however the form is closed.
            Thread.CurrentThread.CurrentCulture = oldCI;
        }

        private void btReportOptions_Click(object sender, EventArgs e)
        {
            // The options dialog receives the same Report instance this form commits.
            ReportOptionsForm f = new ReportOptionsForm(Report);
            f.ShowDialog();
        }
    }
}
