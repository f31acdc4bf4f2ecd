/*
 * A dialog for adding or editing one document (an act or a photo). It takes a name, number, date,
 * active flag and an image file. A negative id marks a new document. On load, a new document opens
 * the file picker at once. An existing one is filled from the grid row, when given, and its image
 * is read from the database by id. The form saves nothing itself. It only sets its DialogResult,
 * and the caller reads the values through the public properties.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace ARM
{
    public partial class addDocF : Form
    {
        private int id;
        private DM dm;
        private int docType;
        /// <summary>
        /// Path of the file picked in the dialog. It is null after the picker is cancelled, so the
        /// caller can tell that no new file was chosen.
        /// </summary>
        private string picFile;
        private DataGridViewRow row;
        bool isNew = true;

        public int Id { get { return (id); } }
        public string DocName { get { return (edName.Text); } }
        public string DocNum { get { return (edNum.Text); } }
        public DateTime DocDate { get { return (edDate.Value); } }
        public bool DocActive { get { return (cbAct.Checked); } }

        public string PicFile { get { return (picFile); } }
        public bool IsNew { get { return (isNew); } }
        ///////////////////////////////////////////
        public addDocF()
        {
            InitializeComponent();
        }
        ///////////////////////////////////////////
        public addDocF(DM _dm, int _id, int _doctype, DataGridViewRow _row = null)
        {
            InitializeComponent();
            dm = _dm;
            id = _id;
            docType = _doctype;
            row = _row;

            // Any negative id counts as a new document, and Load checks the same rule with id < 0.
            isNew = _id < 0;
        }
        ///////////////////////////////////////////
        string checkNull(object x)
        {
            if (x == null)
                return (string.Empty);
            return (x.ToString());
        }
        ///////////////////////////////////////////
        bool checkNullB(object x)
        {
            if (x == null)
                return (false);
            // Only "1" or "true" (in any letter case) gives true. Anything else gives false, such
            // as "0" or a DBNull (whose text is empty).
            return (x.ToString() == "1" || x.ToString().ToLower() == "true");
        }
        ///////////////////////////////////////////
        DateTime checkNullD(object x)
        {
            if (x == null)
                return (DateTime.Today);
            // The cast throws for a DBNull or any value that is not a DateTime, and such values
            // fall back to today.
            try
            {
                return ((DateTime)x);
            }
            catch
            {
                return (DateTime.Today);
            }
        }
        ///////////////////////////////////////////
        private void addDocF_Load(object sender, EventArgs e)
        {
            if (id < 0) // новый док-нт
            {
                this.Text = "Додавання документу";
                // Clicking the button in code runs btLoadImage_Click, so a new document starts
                // with the file picker.
                btLoadImage.PerformClick();
            }
            else // редактирование
            {
                this.Text = "Редагування документу";

                if (row != null) // есть подробности
                {
                    edName.Text = checkNull(row.Cells["fDocName"].Value);
                    edNum.Text = checkNull(row.Cells["fDocNum"].Value);
                    edDate.Value = checkNullD(row.Cells["fDocDate"].Value);
                    cbAct.Checked = checkNullB(row.Cells["fDocActive"].Value);
                }

                // The stored image is loaded by id even when no row was passed.
                pic.Image = DbFile.DB2Image(dm, id);
            }
        }
        ///////////////////////////////////////////
        private void btLoadImage_Click(object sender, EventArgs e)
        {
            // docType 1 means acts, and any other value means photos. Both filters accept every
            // file type; only the label differs.
            string fltr = docType == 1 ? @"Акти (*.*)|*.*" : @"Фото (*.*)|*.*" ;

            OpenFileDialog dlg = new OpenFileDialog() {Multiselect = false,
                CheckFileExists = true,
                CheckPathExists = true,
                Title = @"Оберіть файл",
                AddExtension = true,
                Filter = fltr
            };

            dlg.InitialDirectory = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);

            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                picFile = dlg.FileName;
                try
                {
                    pic.Image = Image.FromFile(picFile);
                }
                catch
                {
                    // A file that cannot be read as an image still stays in picFile; only the
                    // preview falls back to the initial image.
                    pic.Image = pic.InitialImage;
                }

                if (edName.Text.Length <= 0)
                {
                    // The name is taken from the file only when the field is empty, e.g.
                    // "act_12.pdf" gives "act_12".
                    edName.Text = Path.GetFileNameWithoutExtension(picFile);
                }
            }
            else
            {
                picFile = null;
                // For an existing document, the stored image is shown again.
                pic.Image = id < 0 ? pic.InitialImage : DbFile.DB2Image(dm, id);
            }

        }
        ///////////////////////////////////////////
        bool canSave()
        {
            return (edName.Text.Length > 0);
        }
        ///////////////////////////////////////////
        private void btSaveDoc_Click(object sender, EventArgs e)
        {
            // Setting DialogResult closes a modal dialog and hands OK to the caller.
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
        }
        ///////////////////////////////////////////
        private void btCancelDoc_Click(object sender, EventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        }

        private void edName_TextChanged(object sender, EventArgs e)
        {
            btSaveDoc.Enabled = canSave();
        }

        private void pic_Paint(object sender, PaintEventArgs e)
        {
            // Every repaint of the picture re-checks whether Save may be enabled.
            edName_TextChanged(null, null);
        }
    }
}
