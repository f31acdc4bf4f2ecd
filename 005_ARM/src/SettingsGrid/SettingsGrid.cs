/*
 * Shows application settings as rows of name, description and editable value, and writes each
 * accepted edit back into the settings object. InitColumns must run first: it creates the three
 * columns, the hidden date picker and the template row that every AddSettingsField overload clones
 * before tagging the row with its value type. When a value cell is edited, CellBeginEdit remembers
 * the old typed value (or places the date picker over the cell). CellEndEdit then parses the new
 * text according to the row tag and puts the old value back if the text is rejected. Otherwise it
 * sets the field of ARM.Config.Instance named by the row's first cell through reflection and saves
 * the config. SaveDataToDictionary reads the rows back as name-to-text pairs, and
 * MemberInfoGetting returns a member's name from a lambda.
 */
#region Using
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using System.Linq.Expressions;
#endregion

namespace SettingsGrid
{
    public class SettingsDataGrid : ComponentFactory.Krypton.Toolkit.KryptonDataGridView
    {
        #region Fields
        /// <summary>
        /// These indexes are read back from the columns in InitColumns, so they hold usable values
        /// only after it has run, and every AddSettingsField overload and edit handler depends on
        /// them.
        /// </summary>
        public int columnNameIndex { get; set; }
        public int columnValueIndex { get; set; }
        public int columnNoteIndex { get; set; }

        /// <summary>
        /// One shared picker is moved over whichever DateTime value cell is being edited and is
        /// hidden the rest of the time.
        /// </summary>
        private DateTimePicker dtp;
        /// <summary>
        /// Shown when edited text fails to parse or is out of range; it stays empty unless a caller
        /// sets it.
        /// </summary>
        public string editMessage = "";
        /// <summary>
        /// Old values are captured by CellBeginEdit and written back by CellEndEdit when the new
        /// text is rejected; there is one field per type because the row tag decides which one is
        /// used.
        /// </summary>
        private decimal checkDecimal;
        private int checkInt;
        private double checkDouble;
        private byte checkByte;

        private DataGridViewTextBoxColumn ColumnValue;
        private DataGridViewTextBoxColumn ColumnNote;
        private DataGridViewTextBoxColumn ColumnName;
        /// <summary>
        /// Row captured from the new-row placeholder; cloning it gives rows whose cells already
        /// match the three columns.
        /// </summary>
        private DataGridViewRow CloneRow;
        private System.ComponentModel.IContainer components;
        #endregion

        #region Constructor
        public SettingsDataGrid()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        public void InitColumns()
        {
            ColumnValue = new DataGridViewTextBoxColumn();
            ColumnNote = new DataGridViewTextBoxColumn();
            ColumnName = new DataGridViewTextBoxColumn();

            this.SuspendLayout();
            this.TabIndex = 0;
            this.Columns.AddRange(
            new DataGridViewColumn[] {
            ColumnName,
            ColumnNote,
            ColumnValue});


            this.Name = "SettingsDataGrid";
            this.ResumeLayout(false);

            // Keeps a bound data source from adding columns beyond the three defined here.
            this.AutoGenerateColumns = false;

            // The edit handlers do the type checking and the config write-back, so values typed by
            // the user reach the config only through them.
            CellBeginEdit += DataGridView_CellBeginEdit;
            CellEndEdit += DataGridView_CellEndEdit;

            //ColumnValue
            //Заголовок
            ColumnValue.HeaderText = "Значение";
            //Имя столбца
            ColumnValue.Name = "ColumnValue";
            //Ширина
            ColumnValue.Width = ColumnValue.Width * 2;
            //Выравнивание содержимого ячейки
            ColumnValue.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            //Выравнивание заголовка столбца таблицы
            ColumnValue.SortMode = DataGridViewColumnSortMode.NotSortable;
            ColumnValue.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            // Value and note columns share the leftover width; with the note column at the default
            // fill weight of 100, the value column gets 30 of 130 parts, about 23 percent, while
            // the name column sizes to its content.
            ColumnValue.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            ColumnValue.FillWeight = 30;

            //ColumnNote
            //Заголовок
            ColumnNote.HeaderText = "Описание";
            //Имя столбца
            ColumnNote.Name = "ColumnNote";
            //Ширина
            ColumnNote.Width = ColumnNote.Width * 4;            
            //Выравнивание заголовка столбца таблицы
            ColumnNote.SortMode = DataGridViewColumnSortMode.Automatic;
            ColumnNote.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            ColumnNote.ReadOnly = true;
            ColumnNote.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

            //ColumnName
            //Заголовок
            ColumnName.HeaderText = "Название";
            //Имя столбца
            ColumnName.Name = "ColumnName";
            //Ширина
            ColumnName.Width = ColumnName.Width * 2;
            //Выравнивание заголовка столбца таблицы
            ColumnName.SortMode = DataGridViewColumnSortMode.Automatic;
            ColumnName.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            ColumnName.ReadOnly = true;
            ColumnName.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;            

            // The picker is added as a child control of the grid, so cell rectangles from
            // GetCellDisplayRectangle can be used directly as its location.
            dtp = new DateTimePicker();
            dtp.ValueChanged += new EventHandler(DateTimePicker_ValueChanged);
            dtp.Visible = false;
            this.Controls.Add(dtp);


            columnNameIndex = Columns["ColumnName"].Index;
            columnNoteIndex = Columns["ColumnNote"].Index;
            columnValueIndex = Columns["ColumnValue"].Index;

            // Turning row adding on briefly makes the new-row placeholder exist, so Rows[0] can be
            // cloned when the grid has no rows yet; it is turned off again so users cannot add
            // rows.
            AllowUserToAddRows = true;
            CloneRow = (DataGridViewRow)Rows[0].Clone();
            //Перенос текст ячейки таблицы
            DefaultCellStyle.WrapMode = DataGridViewTriState.True;
            AllowUserToAddRows = false;
        }

        public bool AddSettingsField(string name, bool value, string description)
        {
            bool bValue = value;

            try
            {
                // Booleans get a checkbox cell in place of the template's text cell; the edit
                // handlers have no branch for the bool tag, so a toggle goes straight to the
                // reflection step.
                DataGridViewCheckBoxCell cell = new DataGridViewCheckBoxCell();
                cell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                cell.Value = bValue;

                DataGridViewRow dgRow = (DataGridViewRow)CloneRow.Clone();
                dgRow.Cells[columnNameIndex].Value = name;
                dgRow.Cells[columnNoteIndex].Value = description;
                dgRow.Cells[columnValueIndex] = cell;
                // The tag is the type key that both edit handlers compare by exact string: "bool",
                // "string", "decimal", "int", "double", "byte" or "DateTime".
                dgRow.Tag = "bool";

                Rows.Add(dgRow);

                return true;
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
                return false;
            }
        }

        public bool AddSettingsField(string name, string value, string description)
        {
            string strValue = value;

            try
            {
                DataGridViewRow dgRow = (DataGridViewRow)CloneRow.Clone();
                dgRow.Cells[columnNameIndex].Value = name;
                dgRow.Cells[columnNoteIndex].Value = description;
                // String rows are not parsed on edit; whatever text is entered goes straight to
                // the config field.
                dgRow.Cells[columnValueIndex].Value = strValue;
                dgRow.Tag = "string";

                Rows.Add(dgRow);

                return true;
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
                return false;
            }
        }

        public bool AddSettingsField(string name, decimal value, string description)
        {
            decimal decValue = value;

            try
            {
                DataGridViewRow dgRow = (DataGridViewRow)CloneRow.Clone();
                dgRow.Cells[columnNameIndex].Value = name;
                dgRow.Cells[columnNoteIndex].Value = description;
                dgRow.Cells[columnValueIndex].Value = decValue;
                dgRow.Tag = "decimal";

                Rows.Add(dgRow);

                return true;
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
                return false;
            }
        }

        public bool AddSettingsField(string name, int value, string description)
        {
            int intValue = value;

            try
            {
                DataGridViewRow dgRow = (DataGridViewRow)CloneRow.Clone();
                dgRow.Cells[columnNameIndex].Value = name;
                dgRow.Cells[columnNoteIndex].Value = description;
                dgRow.Cells[columnValueIndex].Value = intValue;
                dgRow.Tag = "int";

                Rows.Add(dgRow);

                return true;
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
                return false;
            }
        }

        public bool AddSettingsField(string name, double value, string description)
        {
            double doubleValue = value;

            try
            {
                DataGridViewRow dgRow = (DataGridViewRow)CloneRow.Clone();
                dgRow.Cells[columnNameIndex].Value = name;
                dgRow.Cells[columnNoteIndex].Value = description;
                dgRow.Cells[columnValueIndex].Value = doubleValue;
                dgRow.Tag = "double";

                Rows.Add(dgRow);

                return true;
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
                return false;
            }
        }

        public bool AddSettingsField(string name, byte value, string description)
        {
            byte byteValue = value;

            try
            {
                DataGridViewRow dgRow = (DataGridViewRow)CloneRow.Clone();

                dgRow.Cells[columnNameIndex].Value = name;
                dgRow.Cells[columnNoteIndex].Value = description;
                dgRow.Cells[columnValueIndex].Value = byteValue;
                dgRow.Tag = "byte";

                Rows.Add(dgRow);

                return true;
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
                return false;
            }
        }

        public bool AddSettingsField(string name, DateTime value, string description)
        {
            DateTime dtTimeValue = value;

            try
            {
                DataGridViewRow dgRow = (DataGridViewRow)CloneRow.Clone();
                dgRow.Cells[columnNameIndex].Value = name;
                dgRow.Cells[columnNoteIndex].Value = description;
                dgRow.Cells[columnValueIndex].Value = dtTimeValue;
                // The format affects only how the cell is shown; the cell still holds a DateTime,
                // which CellBeginEdit converts back from its string form.
                dgRow.Cells[columnValueIndex].Style.Format = "yyyy/MM/dd hh:mm:ss";
                dgRow.Tag = "DateTime";

                Rows.Add(dgRow);

                return true;
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
                return false;
            }
        }

        private void DataGridView_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            try
            {
                // Each branch needs the grid to have focus, the edited cell to be in the value
                // column and a matching row tag; the picker takes the size and position of the
                // cell being edited.
                if (Focused && CurrentCell.ColumnIndex == columnValueIndex && (string)CurrentRow.Tag == "DateTime")
                {
                    dtp.Location = GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false).Location;
                    dtp.Size = GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false).Size;
                    dtp.Visible = true;

                    if (CurrentCell.Value != null)
                    {
                        dtp.Value = Convert.ToDateTime(CurrentCell.Value.ToString());
                    }
                    else
                    {
                        dtp.Value = DateTime.Now;
                    }

                }

                else if (Focused && CurrentCell.ColumnIndex == columnValueIndex && (string)CurrentRow.Tag == "decimal")
                {
                    // The unboxing casts succeed only when the cell holds exactly the boxed type
                    // stored by the matching AddSettingsField overload; any exception is shown in
                    // a message box rather than passed on.
                    checkDecimal = (decimal)CurrentCell.Value;
                }

                else if (Focused && CurrentCell.ColumnIndex == columnValueIndex && (string)CurrentRow.Tag == "int")
                {
                    checkInt = (int)CurrentCell.Value;
                }

                else if (Focused && CurrentCell.ColumnIndex == columnValueIndex && (string)CurrentRow.Tag == "double")
                {
                    checkDouble = (double)CurrentCell.Value;
                }

                else if (Focused && CurrentCell.ColumnIndex == columnValueIndex && (string)CurrentRow.Tag == "byte")
                {
                    checkByte = (byte)CurrentCell.Value;
                }

                else
                {
                    // Editing any other cell hides the picker left over from an earlier DateTime
                    // edit.
                    dtp.Visible = false;
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.ToString());
            }
        }

        private void DataGridView_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                if (Focused && CurrentCell.ColumnIndex == columnValueIndex && (string)CurrentRow.Tag == "DateTime")
                {
                    // For DateTime rows the picker's value wins over anything typed into the cell.
                    CurrentCell.Value = dtp.Value;
                    dtp.Visible = false;
                }

                else if (Focused && CurrentCell.ColumnIndex == columnValueIndex && (string)CurrentRow.Tag == "decimal")
                {
                    decimal dcm;

                    // Parsing uses the current culture; for example "abc" fails, so the message is
                    // shown, the remembered value is put back and the return skips the config
                    // write, leaving the config unchanged.
                    if (decimal.TryParse(CurrentCell.Value.ToString(), out dcm))
                    {
                        CurrentCell.Value = dcm;
                    }
                    else
                    {
                        MessageBox.Show(editMessage);
                        CurrentCell.Value = checkDecimal;
                        return;                        
                    }
                }

                else if (Focused && CurrentCell.ColumnIndex == columnValueIndex && (string)CurrentRow.Tag == "int")
                {
                    int input;

                    if (int.TryParse(CurrentCell.Value.ToString(), out input))
                    {
                        CurrentCell.Value = input;
                    }
                    else
                    {
                        MessageBox.Show(editMessage);
                        CurrentCell.Value = checkInt;
                        return;
                    }
                }

                else if (Focused && CurrentCell.ColumnIndex == columnValueIndex && (string)CurrentRow.Tag == "double")
                {
                    double input;

                    if (double.TryParse(CurrentCell.Value.ToString(), out input))
                    {
                        CurrentCell.Value = input;
                    }
                    else
                    {
                        MessageBox.Show(editMessage);
                        CurrentCell.Value = checkDouble;
                        return;
                    }
                }

                else if (Focused && CurrentCell.ColumnIndex == columnValueIndex && (string)CurrentRow.Tag == "byte")
                {
                    byte input;

                    if (byte.TryParse(CurrentCell.Value.ToString(), out input))
                    {
                        // The row whose first cell reads "KeyType" takes only 0, 1 or 2: for
                        // example 3 parses as a byte but is rejected and the old value restored.
                        if(Rows[CurrentCell.RowIndex].Cells[0].Value.ToString().Equals("KeyType"))
                         {
                             if(input >= 3 || input < 0)
                             {
                                 MessageBox.Show(editMessage);
                                 CurrentCell.Value = checkByte;
                                 return;
                             }                             
                         }

                        CurrentCell.Value = input;
                    }
                    else
                    {
                        MessageBox.Show(editMessage);
                        CurrentCell.Value = checkByte;
                        return;
                    }
                }

                // The first cell's text must be the exact name of a public field on the config
                // object; Convert.ChangeType turns the cell value into that field's type (a bool
                // from a checkbox, an int, a string and so on). If no field matches, fInfo is
                // null, the exception is caught and shown, and nothing is saved.
                FieldInfo fInfo = ARM.Config.Instance.GetType().GetField(Rows[CurrentCell.RowIndex].Cells[0].Value.ToString());
                fInfo.SetValue(ARM.Config.Instance, Convert.ChangeType(CurrentCell.Value, fInfo.FieldType));

                // The whole config is saved after every accepted edit, not in a batch.
                ARM.Config.Instance.Save();
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.ToString());
            }
        }

        private void DateTimePicker_ValueChanged(object sender, EventArgs e)
        {
            // Copies each picker change into the cell while it is open, so the cell shows the
            // chosen date before the edit ends.
            CurrentCell.Value = dtp.Value;
        }

        public Dictionary<string, string> SaveDataToDictionary()
        {
            try
            {               
                Dictionary<string, string> settingsToSave = new Dictionary<string, string>();

                foreach (DataGridViewRow row in Rows)
                {
                    // Rows missing a name or value are skipped; values are turned into text with
                    // ToString, so DateTime values use the default culture format, not the cell's
                    // display format.
                    if (row.Cells[columnNameIndex].Value != null && row.Cells[columnValueIndex].Value != null)
                    {
                        // Two rows with the same name make Add throw; the exception is caught and
                        // the method returns null after showing a message.
                        settingsToSave.Add(row.Cells[columnNameIndex].Value.ToString(), row.Cells[columnValueIndex].Value.ToString());
                    }                    
                }
                
                    
                return settingsToSave;                           
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
                return null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
        }
        #endregion
    }

    public static class MemberInfoGetting
    {
        public static string GetMemberName<T>(Expression<Func<T>> memberExpression)
        {
            // For example, GetMemberName(() => settings.Port) returns "Port"; a body that is not a
            // plain member access, such as a method call, makes this cast throw
            // InvalidCastException.
            MemberExpression expressionBody = (MemberExpression)memberExpression.Body;
            return expressionBody.Member.Name;
        }
    }
}
