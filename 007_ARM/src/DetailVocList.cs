/*
 * Shows the value lists of sp_list as a two-pane dictionary. The left ListBox holds the distinct
 * denom names and is filled once, on the first refresh. Picking a name sets denom, rebuilds the
 * query for that list's rows, and refreshes the base Vocab grid and menu. Inserts, updates and
 * deletes are written row by row under the chosen denom. The oldval column carries the code a row
 * had when read, so an edited code can still find its stored row. A list added by name exists only
 * in the ListBox until its first value is inserted.
 */
using System.Data;
using System.Windows.Forms;
using ARM.Properties;
using ComponentFactory.Krypton.Toolkit;

namespace ARM.DetailVocListForms
{
    /// <summary>
    /// The catalog of the value lists (sp_list): the lists by their name (denom) on the left, the
    /// codes and names of the chosen one on the right, edited as a dictionary. With EditLists a new
    /// list is named and takes its first value.
    /// </summary>
    public class DetailVocList : Vocab
    {
        /// <summary>
        /// IntegralHeight off lets the box fill the docked panel instead of snapping to a whole
        /// number of items.
        /// </summary>
        private readonly ListBox lists = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
        /// <summary>
        /// Empty while no list is chosen; MenuRefresh then keeps New disabled.
        /// </summary>
        private string denom = "";

        public DetailVocList(bool ReadOnly, bool EditLists, bool Choose) : base(ReadOnly, Choose)
        {
            Text = CommonResource.titleVocabList;
            TblName = "sp_list";
            // The key is the code as last stored, not the editable val, so UpdateRecord and
            // DeleteRecord can still locate a row whose code was changed in the grid.
            KeyField = "oldval";
            Fields = new[] { CommonResource.cNumber, CommonResource.cName };
            var left = new Panel { Dock = DockStyle.Left, Width = 200 };
            left.Controls.Add(lists);
            Controls.Add(left);
            // The list-adding panel is built only when lists may be edited and the form is not
            // read-only.
            if (EditLists && !ReadOnly)
            {
                var panel = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 30 };
                var edList = new KryptonTextBox { Width = 120 };
                var btList = new KryptonButton { Text = CommonResource.lblAdd, AutoSize = true };
                btList.Click += (s, e) =>
                {
                    // Names are trimmed and upper-cased, so "abc " and "ABC" name the same list; a
                    // name already present is only selected.
                    string name = edList.Text.Trim().ToUpper();
                    if (name == "")
                        return;
                    if (!lists.Items.Contains(name))
                        lists.Items.Add(name);
                    // Selecting the name raises SelectedIndexChanged below, unless it was already
                    // selected; that loads its rows and enables New.
                    lists.SelectedItem = name;
                    edList.Clear();
                };
                panel.Controls.AddRange(new Control[] { edList, btList });
                left.Controls.Add(panel);
            }
            lists.SelectedIndexChanged += (s, e) =>
            {
                denom = lists.SelectedItem == null ? "" : lists.SelectedItem.ToString();
                RefreshQry();
                SetFields();
                MenuRefresh();
            };
        }

        public override void RefreshQry()
        {
            // Names are read only while the box is empty, so later refreshes keep names added by
            // hand that have no rows yet.
            if (lists.Items.Count == 0)
            {
                DataTable t = VocDM.ExecQry("select distinct denom from sp_list order by denom");
                if (t != null)
                    foreach (DataRow r in t.Rows)
                        lists.Items.Add(r[0].ToString());
            }
            // val is selected twice: as oldval, the key kept from reading, and as val, the code
            // the user edits.
            SelectStr = "select val as oldval, val, name_param from sp_list where denom = '" + Esc(denom) + "' order by val";
            base.RefreshQry();
        }

        public override void MenuRefresh()
        {
            base.MenuRefresh();
            // Whatever the base allows, New stays off while no list is chosen, so no value is
            // inserted under an unchosen list.
            btNew.Enabled &= denom != "";
        }

        public override bool InsertRecord(DataRow Row)
        {
            // Keep runs only after the insert succeeds, through the short-circuit &&, and makes
            // the new code the row's key.
            return VocDM.ExecCommand("insert into sp_list (denom, val, name_param) values ('{0}', '{1}', '{2}')", Esc(denom), Esc(Row["val"]), Esc(Row["name_param"])) && Keep(Row);
        }

        public override bool UpdateRecord(DataRow Row)
        {
            // The where clause uses oldval, so changing a code from 5 to 7 updates the row stored
            // as 5; Keep then makes 7 the key for the next edit.
            return VocDM.ExecCommand("update sp_list set val = '{1}', name_param = '{2}' where denom = '{0}' and val = '{3}'", Esc(denom), Esc(Row["val"]), Esc(Row["name_param"]), Esc(Row["oldval"])) && Keep(Row);
        }

        /// <summary>The row's code is its key from now on.</summary>
        private static bool Keep(DataRow Row)
        {
            Row["oldval"] = Row["val"];
            return true;
        }

        public override bool DeleteRecord(DataRow Row)
        {
            // The row leaves the grid's table only when the database delete succeeds; on failure
            // it stays.
            bool ok = VocDM.ExecCommand("delete from sp_list where denom = '{0}' and val = '{1}'", Esc(denom), Esc(Row["oldval"]));
            if (ok)
                Row.Delete();
            return ok;
        }

        private static string Esc(object value)
        {
            // Single quotes are doubled for the SQL literal, so 1'2 is written as 1''2.
            return value.ToString().Replace("'", "''");
        }
    }
}
