/*
 * Lets the user edit the row and column expansion settings of a ReportParams object. The
 * constructor builds the controls, swaps in localized texts and keeps the report reference. The
 * Load handler copies the report's values into the controls. The Apply button writes them back
 * into that same object and closes the form, while the Close button closes it without writing
 * anything. Each "copy" checkbox enables or disables its own panel of inputs.
 */
using System;
using System.Windows.Forms;
using Common;

namespace ARM
{
	/// <summary>
	/// Дополнительные параметры отчета (окно)
	/// </summary>
	public partial class ReportOptions : ComponentFactory.Krypton.Toolkit.KryptonForm
    {
        //Отчет
        private readonly ReportParams report;

        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel2;
        private ComponentFactory.Krypton.Toolkit.KryptonButton BtnApply;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnClose;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel1;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel7;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel pnlCol;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel4;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox edColEnd;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox edColStart;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel5;
        private ComponentFactory.Krypton.Toolkit.KryptonComboBox cbColCountType;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel6;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbCopyCol;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel pnlRow;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel3;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox edRowEnd;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox edRowStart;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel1;
        private ComponentFactory.Krypton.Toolkit.KryptonComboBox cbRowCountType;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel2;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox cbCopyRow;
        public ReportOptions(ReportParams report_)
		{
			InitializeComponent();
			// Must run after InitializeComponent, because it overwrites combo items 0 to 2, which
			// only exist once the designer has added them.
			SetLang();

            report = report_;
		}

        //Выбрать список языка 
        private void SetLang()
        {
            Text = ARM.Properties.CommonResource.cExtParams;
            cbCopyRow.Text = ARM.Properties.CommonResource.cbCopyRow;
            cbCopyCol.Text = ARM.Properties.CommonResource.cbCopyCol;
            kryptonLabel2.Text = ARM.Properties.CommonResource.lblLeft;
            kryptonLabel6.Text = ARM.Properties.CommonResource.lblLeft;
            kryptonLabel1.Text = ARM.Properties.CommonResource.lblRight;
            kryptonLabel5.Text = ARM.Properties.CommonResource.lblRight;
            kryptonLabel3.Text = ARM.Properties.CommonResource.lblNumRepeat;
            kryptonLabel4.Text = ARM.Properties.CommonResource.lblNumRepeat;
            cbRowCountType.Items[0] = ARM.Properties.CommonResource.cbCountType0;
            cbRowCountType.Items[1] = ARM.Properties.CommonResource.cbCountType1;
            cbRowCountType.Items[2] = ARM.Properties.CommonResource.cbCountType2;
            cbColCountType.Items[0] = ARM.Properties.CommonResource.cbCountType0;
            cbColCountType.Items[1] = ARM.Properties.CommonResource.cbCountType1;
            cbColCountType.Items[2] = ARM.Properties.CommonResource.cbCountType2;
            kryptonLabel7.Text = ARM.Properties.CommonResource.lblInfoCopy;
            BtnApply.Text = ARM.Properties.CommonResource.btApply;
            btnClose.Text = ARM.Properties.CommonResource.btnClose;
        }

        //Загрузка формы
        private void ReportOptions_Load(object sender, EventArgs e)
        {
            //Загружаем значения из отчета "Параметры для развертывания диапазона строк"          
            cbCopyRow.Checked = report.copyRow == 1;
            // A coordRow without ':' makes index [1] throw after the start box is already filled,
            // and a null coordRow throws before either box is set; both cases are swallowed, so
            // the boxes keep whatever they already held.
            try
            {
                // Only the first two parts are used: "A1:B2" gives "A1" and "B2", and any text
                // after a second ':' is dropped.
                edRowStart.Text = report.coordRow.Split(':')[0];
                edRowEnd.Text = report.coordRow.Split(':')[1];
            }
            catch { }
            // This assignment is outside the try, so the stored type index must fit the three
            // items (0 to 2), or be -1 for no selection.
            cbRowCountType.SelectedIndex = report.cntTypeRow;
            // Setting Checked above may already have fired the toggle handler, so the panel state
            // is set again here to match the checkbox.
            pnlRow.Enabled = cbCopyRow.Checked;

            //Загружаем значения из отчета "Параметры для развертывания диапазона столбцов"
            cbCopyCol.Checked = report.copyCol == 1;
            try
            {
                edColStart.Text = report.coordCol.Split(':')[0];
                edColEnd.Text = report.coordCol.Split(':')[1];
            }
            catch { }
            cbColCountType.SelectedIndex = report.cntTypeCol;
            pnlCol.Enabled = cbCopyCol.Checked;
        }

        //Закрыть окно
        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        //Состояния развертывания строк
        private void cbCopyRow_CheckedChanged(object sender, EventArgs e)
        {
            // Flips the panel state instead of reading Checked, which stays correct only because
            // Load first syncs the panel with the checkbox.
            pnlRow.Enabled = !pnlRow.Enabled;
        }

        //Состояния развертывания столбцов
        private void cbCopyCol_CheckedChanged(object sender, EventArgs e)
        {
            pnlCol.Enabled = !pnlCol.Enabled;
        }

        //Применить редактирование
        private void BtnApply_Click(object sender, EventArgs e)
        {
            //Развертывание строк 
            report.copyRow = cbCopyRow.Checked ? 1 : 0;
            // Empty boxes are saved as ":", which Load later splits back into two empty strings.
            report.coordRow = edRowStart.Text + ":" + edRowEnd.Text;
            // If nothing is selected, this is -1.
            report.cntTypeRow = cbRowCountType.SelectedIndex;
            //Развертывание столбцов 
            report.copyCol = cbCopyCol.Checked ? 1 : 0;
            report.coordCol = edColStart.Text + ":" + edColEnd.Text;
            report.cntTypeCol = cbColCountType.SelectedIndex;

            // The report has already been changed in place, so the caller sees the new values
            // without reading anything back from this form.
            Close();  
        }
    }
}
