/*
 * Lets the user browse, add, edit and delete the service descriptors held in
 * Config.Instance.SList, writing changes out through Config.Instance.Save. Selecting a list box
 * entry assigns currentService, whose setter copies that descriptor into the edit controls and
 * refreshes the buttons. The isNew and isEdit flags define the mode: with both false the user
 * browses, and New or Edit unlocks the edit group while locking the list. Save copies the controls
 * back into the descriptor, appends it to SList only if it is new, saves and reloads the list,
 * while Cancel drops an unsaved new entry and reloads. RefreshButtons has to run after each change
 * of mode or selection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Forms;

namespace ARM
{
    public partial class EditServiceF : Form
    {
        /// <summary>
        /// The setter only acts when a different reference is assigned; null clears all four
        /// controls, and a descriptor fills them from its properties.
        /// </summary>
        private ecServicesManager.ecServiceDescr currentService
        {
            get
            {
                return _currServ;
            }
            set
            {
                if (_currServ != value)
                {
                    _currServ = value;

                    if (_currServ == null)
                    {
                        edSName.Text = "";
                        edFileName.Text = "";
                        edDescr.Text = "";
                        cbActive.Checked = false;
                    }
                    else
                    {
                        edSName.Text = _currServ.ServiceName;
                        edFileName.Text = _currServ.FileName;
                        edDescr.Text = _currServ.Description;
                        cbActive.Checked = _currServ.Active;
                    }
                    RefreshButtons();
                }
            }
        }

        /// <summary>
        /// Mode flags; every handler sets both together, so at most one of them is true.
        /// </summary>
        bool isNew;
        bool isEdit;
        ecServicesManager.ecServiceDescr _currServ;

        public EditServiceF()
        {
            InitializeComponent();
            SetLang();
        }

        private void SetLang()
        {
            this.Text = ecServicesManager.ServicesFunc.ToLang("Редагування списку сервісів", "Services List Edit", "Редактирование списку служб");

            lServName.Text = ecServicesManager.ServicesFunc.ToLang("Назва сервісу", "Service Name", "Название службы");
            lFilePath.Text = ecServicesManager.ServicesFunc.ToLang("Шдях до файлу", "File path", "Путь к файлу");
            lDescr.Text = ecServicesManager.ServicesFunc.ToLang("Опис сервісу", "Service Description", "Описание службы");
            cbActive.Text = ecServicesManager.ServicesFunc.ToLang("Активність (показувати у списку)", "Actve (show in list)", "Активность (показывать в списке)");

            btNew.Text = ecServicesManager.ServicesFunc.ToLang("Новий сервіс", "New service", "Новая служба");
            btEdit.Text = ecServicesManager.ServicesFunc.ToLang("Редагувати", "Edit dervice", "Редактировать");
            btSave.Text = ecServicesManager.ServicesFunc.ToLang("Зберегти в списку", "Save in list", "Сохранить в списке");
            btCancel.Text = ecServicesManager.ServicesFunc.ToLang("Відмінити", "Cancel", "Отменить");
            btDelete.Text = ecServicesManager.ServicesFunc.ToLang("Видалити зі списку", "Delete from list", "Удалить со списка");
        }

        private void EditServiceF_Load(object sender, EventArgs e)
        {
            isNew = false;
            isEdit = false;

            SetEnabled(false);
            LoadServicesList();
            RefreshButtons();
        }

        private void LoadServicesList()
        {
            lbServices.Items.Clear();

            foreach (ecServicesManager.ecServiceDescr s in Config.Instance.SList)
            {
                lbServices.Items.Add(s);
            }
        }

        private void RefreshButtons()
        {
            // Browsing with an item selected enables New, Edit and Delete; in New or Edit mode
            // only Save and Cancel are enabled.
            btNew.Enabled = !isNew && !isEdit;
            btEdit.Enabled = !isEdit && !isNew && currentService != null;
            btSave.Enabled = (isNew || isEdit) && currentService != null;
            btCancel.Enabled = isNew || isEdit;
            // Delete follows New's state, so it is available only in browse mode and only with an
            // item selected.
            btDelete.Enabled = btNew.Enabled && currentService != null;
        }

        private void lbServices_SelectedIndexChanged(object sender, EventArgs e)
        {
            // An index of -1 means nothing is selected, so the controls are cleared.
            if (lbServices.SelectedIndex < 0)
            {
                currentService = null;
                return;
            }

            // The as cast yields null for any item that is not a descriptor.
            currentService = (lbServices.SelectedItem as ecServicesManager.ecServiceDescr);
        }

        /// <summary>
        /// The edit group and the list are enabled opposite to each other, so the selection cannot
        /// change while an entry is being edited.
        /// </summary>
        private void SetEnabled(bool en)
        {
            gbServ.Enabled = en;
            lbServices.Enabled = !en;
        }

        private void btNew_Click(object sender, EventArgs e)
        {
            isNew = true;
            isEdit = false;

            // The new descriptor goes only into the list box here; it reaches SList only on Save.
            ecServicesManager.ecServiceDescr d = new ecServicesManager.ecServiceDescr();
            d.ServiceName = "ecNewService";
            d.FileName = "";
            d.Description = "";
            d.Active = true;
            lbServices.Items.Add(d);
            // Selecting it raises SelectedIndexChanged, which loads these defaults into the
            // controls.
            lbServices.SelectedItem = d;
            SetEnabled(true);

            RefreshButtons();
        }

        private void btEdit_Click(object sender, EventArgs e)
        {
            isNew = false;
            isEdit = true;
            SetEnabled(true);

            RefreshButtons();
        }

        private void btSave_Click(object sender, EventArgs e)
        {
            // The list box holds the same objects as SList, so in edit mode these assignments
            // change the stored entry directly.
            currentService.ServiceName = edSName.Text;
            currentService.FileName = edFileName.Text;
            currentService.Description = edDescr.Text;
            currentService.Active = cbActive.Checked;

            // Only a new entry is appended, because an edited entry is already in SList.
            if (isNew)
            {
                Config.Instance.SList.Add(currentService);
            }

            Config.Instance.Save();

            isNew = false;
            isEdit = false;
            SetEnabled(false);
            // The list is rebuilt so it shows the saved values, and then the saved entry is
            // selected again.
            LoadServicesList();
            lbServices.SelectedItem = currentService;

            RefreshButtons();
        }

        private void btCancel_Click(object sender, EventArgs e)
        {
            // An unsaved new entry is removed from the list box; SList never held it.
            if (isNew)
            {
                lbServices.Items.Remove(currentService);
            }
            isNew = false;
            isEdit = false;
            SetEnabled(false);
            LoadServicesList();

            RefreshButtons();
        }

        private void btDelete_Click(object sender, EventArgs e)
        {
            // Button2 makes No the default answer, so pressing Enter does not delete.
            if (MessageBox.Show(
                this,
                ecServicesManager.ServicesFunc.ToLang("Ви бажаєте видалити поточний сервіс зі списку?", "Do you realy want\r\nto delete current item from list?", "Вы желаете удалить текущий сервис со списка?"),
                ecServicesManager.ServicesFunc.ToLang("Видалити зі списку", "Delete from list", "Удалить со списка"),
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question,
                MessageBoxDefaultButton.Button2) == System.Windows.Forms.DialogResult.Yes)
            {
                Config.Instance.SList.Remove(currentService);
                Config.Instance.Save();
                // Setting null clears the controls and refreshes the buttons through the setter.
                currentService = null;
                isNew = false;
                isEdit = false;
                SetEnabled(false);
                LoadServicesList();
            }
        }

        private void btSelFile_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                // The dialog opens in the folder that holds the running executable.
                ofd.InitialDirectory = System.IO.Path.GetDirectoryName(Application.ExecutablePath);
                ofd.Filter = string.Format("{0} (*.exe)|*.exe|{1} (*.*)|*.*", 
                    ecServicesManager.ServicesFunc.ToLang("Exe файли", "Exe files", "Exe файлы"), 
                    ARM.Properties.CommonResource.cAllFiles);
                // The text box is changed only when the user confirms with OK.
                if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    edFileName.Text = ofd.FileName;
                }
            }
        }

        private void edFileName_TextChanged(object sender, EventArgs e)
        {
            // The error label is shown whenever IsFileExist reports that the typed or chosen path
            // does not exist, and this is checked on every text change.
            lPathErorr.Visible = !ecServicesManager.ServicesFunc.IsFileExist(edFileName.Text);
        }
    }
}
