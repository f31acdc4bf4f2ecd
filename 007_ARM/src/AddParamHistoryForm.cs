using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using ARM.Properties;
using ComponentFactory.Krypton.Toolkit;

namespace ARM
{
    /// <summary>
    /// The history of a node parameter: its values by date (dateval, paramval; with the user who set
    /// it, fio, and the end date, dateval2, where the rows have them). Rows are added, changed and
    /// deleted in the grid; getDataTable gives the rows kept after OK (a new row's user is empty: the
    /// caller writes the current one).
    /// </summary>
    public class AddParamHistoryForm : KryptonForm
    {
        private readonly DataTable table;
        private readonly KryptonDataGridView grid = new KryptonDataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = true, AllowUserToDeleteRows = true, RowHeadersWidth = 24 };

        public AddParamHistoryForm(DataTable dt, string paramdenom)
        {
            table = dt.Copy();
            if (table.Columns.Contains("dateval"))
                table.Columns["dateval"].DefaultValue = DateTime.Today;
            string name = MainVar.localDM == null ? "" : MainVar.localDM.GetStringNE("select nameparam from sp_typenodeparam where paramdenom = '{0}'", paramdenom.Replace("'", "''"));
            Text = string.IsNullOrEmpty(name) ? paramdenom : name;
            Size = new Size(600, 350);
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            ShowInTaskbar = false;

            var bar = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
            var btCancel = new KryptonButton { Text = CommonResource.btCancel, DialogResult = DialogResult.Cancel };
            var btOk = new KryptonButton { Text = CommonResource.btOk };
            var btDel = new KryptonButton { Text = CommonResource.btDelete };
            btOk.Click += (s, e) => { grid.EndEdit(); DialogResult = DialogResult.OK; };
            btDel.Click += (s, e) =>
            {
                if (grid.CurrentRow != null && !grid.CurrentRow.IsNewRow)
                    grid.Rows.Remove(grid.CurrentRow);
            };
            bar.Controls.AddRange(new Control[] { btCancel, btOk, btDel });
            Controls.Add(grid);
            Controls.Add(bar);
            CancelButton = btCancel;

            grid.DataBindingComplete += (s, e) => SetColumns();
            grid.DataSource = table;
        }

        private void SetColumns()
        {
            foreach (DataGridViewColumn c in grid.Columns)
            {
                switch (c.Name.ToLower())
                {
                    case "dateval": c.HeaderText = CommonResource.cDate; break;
                    case "paramval": c.HeaderText = CommonResource.cValue; c.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill; break;
                    case "fio": c.HeaderText = CommonResource.cUser; c.ReadOnly = true; break;
                    case "dateval2": c.HeaderText = CommonResource.mnEndDate; break;
                    default: c.Visible = false; break;
                }
            }
        }

        /// <summary>The rows kept (deleted ones left out).</summary>
        public DataTable getDataTable()
        {
            table.AcceptChanges();
            return table;
        }
    }
}
