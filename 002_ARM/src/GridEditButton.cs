/*
 * Defines a narrow, fixed button column for a DataGridView. The constructor names it, shows "..."
 * in the header and as every button caption, keeps it 20 pixels wide, read-only and not resizable,
 * and paints its cells light gray even when selected.
 */
using System.Windows.Forms;
using System.Drawing;

namespace ARM
{
    public class GridEditButton: DataGridViewButtonColumn
    {
        /// <summary>
        /// Конструктор кнопки редактирования, отображаемой в Grid
        /// </summary>
        /// <param name="btName">Название кнопки</param>
        public GridEditButton(string btName)
        {
            this.HeaderText = "...";
            this.Name = btName;
            this.ReadOnly = true;
            this.Text = "...";
            this.Width = 20;
            this.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            this.Resizable = DataGridViewTriState.False;
            this.UseColumnTextForButtonValue = true;

            this.DefaultCellStyle.BackColor = Color.LightGray;
            this.DefaultCellStyle.SelectionBackColor = Color.LightGray;
            this.DefaultCellStyle.SelectionForeColor = Color.Black;
        }
    }
}
