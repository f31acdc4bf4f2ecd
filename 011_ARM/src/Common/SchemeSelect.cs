/*
 * A drop-down of schemes under a caption: LoadSchemes builds an id/name table from the distinct
 * tree ids in t_treemembers, limited to the user's allowed ones, and binds it to the combo.
 * SelectedIndex and SelectedValue wrap the combo, and a user's pick is passed on as
 * CbbChangeIndexEvent. LoadSchemes has to run before a SelectedValue set takes effect.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;

namespace ARM.Common
{
    /// <summary>
    /// Picks a scheme of metering points (t_treemembers.idtree; 0: all), as the user's rights allow
    /// them (sUserInfo.getAllowedSchemas).
    /// </summary>
    public class SchemeSelect : UserControl
    {
        private readonly KryptonLabel header = new KryptonLabel { Dock = DockStyle.Top };
        private readonly KryptonComboBox cbb = new KryptonComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };

        public SchemeSelect()
        {
            Size = new Size(300, 52);
            // The combo is added before the header so that the header ends up above it, because
            // docking is laid out from the last-added control. Swapping these two lines would put
            // the list above its caption.
            Controls.Add(cbb);
            Controls.Add(header);
            header.Text = Properties.CommonResource.txtScheme;
            // SelectionChangeCommitted fires only on a choice made by the user, so setting
            // SelectedIndex or SelectedValue in code does not raise CbbChangeIndexEvent.
            cbb.SelectionChangeCommitted += (s, e) => CbbChangeIndexEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Raised when the user picks another scheme.</summary>
        public event EventHandler CbbChangeIndexEvent;

        /// <summary>Kept for the layout that shows only the header when collapsed.</summary>
        public bool Collapsed { get; set; }

        public int SelectedIndex
        {
            get { return cbb.SelectedIndex; }
            // Indexes at or past the item count are dropped without notice, while -1 still reaches
            // the combo and clears the selection.
            set { if (value < cbb.Items.Count) cbb.SelectedIndex = value; }
        }

        /// <summary>The chosen scheme (0: all).</summary>
        public int SelectedValue
        {
            // With nothing selected or no data bound, this reads 0, the same value as the "all"
            // row.
            get { return cbb.SelectedValue == null ? 0 : Convert.ToInt32(cbb.SelectedValue); }
            // Before LoadSchemes binds its table, a value set here is lost.
            set { if (cbb.DataSource != null) cbb.SelectedValue = value; }
        }

        /// <summary>Loads the schemes; withAll 1 puts "all" (0) first.</summary>
        public void LoadSchemes(int withAll)
        {
            var table = new DataTable();
            table.Columns.Add("id", typeof(int));
            table.Columns.Add("name", typeof(string));
            if (withAll == 1)
                table.Rows.Add(0, Properties.CommonResource.cAll);
            DM dm = MainVar.localDM;
            // Without a local data module, both the filter and the query are skipped, so the list
            // holds at most the "all" row.
            string allowed = dm == null ? "" : MainVar.UserInfo.getAllowedSchemas(dm);
            // An empty allowed list, or one that contains 0, means no limit. Otherwise the ids go
            // into the in-clause as they are, so "3,5" gives "where idtree in (3,5)".
            DataTable trees = dm == null ? null : dm.ExecQryNE("select distinct idtree from t_treemembers" +
                (string.IsNullOrEmpty(allowed) || MainVar.FindInList(allowed, "0") ? "" : " where idtree in (" + allowed + ")") + " order by idtree");
            if (trees != null)
                foreach (DataRow row in trees.Rows)
                    table.Rows.Add(Convert.ToInt32(row["idtree"]), Properties.CommonResource.txtScheme + " " + row["idtree"]);
            cbb.DisplayMember = "name";
            cbb.ValueMember = "id";
            cbb.DataSource = table;
        }
    }
}
