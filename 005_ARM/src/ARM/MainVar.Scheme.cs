using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace ARM
{
    /// <summary>
    /// MainVar: the mnemoschemes (ecScheme, 011): the branded title, the row limit of a select per
    /// database type, the resource types of a combo box and the column widths of the grids.
    /// </summary>
    public static partial class MainVar
    {
        /// <summary>The program runs under its own product name (MainForm's title).</summary>
        public static bool isDias;

        /// <summary>"top n " after SELECT where the database limits rows there (MS SQL); else empty.</summary>
        public static string PrefixTop(int n)
        {
            return cDB_TYPE == "MS" ? "top " + n + " " : "";
        }

        /// <summary>The row limit at the end of a select (PostgreSQL, MySQL, Oracle); empty for MS SQL.</summary>
        public static string SuffixLimit(int n)
        {
            if (cDB_TYPE == "MS")
                return "";
            if (cDB_TYPE == "ORA")
                return " fetch first " + n + " rows only";
            return " limit " + n;
        }

        /// <summary>
        /// Fills a combo box with the resource types (t_sysparam ETYPE: value idres, text nameres),
        /// after an "all" item 0 when addAll.
        /// </summary>
        public static void LoadResComboBox(bool addAll, ComboBox cb)
        {
            DataTable table = localDM == null ? null : localDM.ExecQryNE("select cast(val as int) as idres, paramdescr as nameres from t_sysparam where paramname = 'ETYPE' order by 1");
            if (table == null)
                return;
            if (addAll)
            {
                DataRow all = table.NewRow();
                all["idres"] = 0;
                all["nameres"] = Properties.CommonResource.cAll;
                table.Rows.InsertAt(all, 0);
            }
            cb.DisplayMember = "nameres";
            cb.ValueMember = "idres";
            cb.DataSource = table;
        }

        /// <summary>Keeps a grid's column widths under its name (the user settings' GridColumnsWidth, "name:w1,w2,...").</summary>
        public static void SaveGridColumnsWidth(string name, DataGridView grid)
        {
            StringCollection list = Properties.Settings.Default.GridColumnsWidth ?? new StringCollection();
            string prefix = name + ":";
            foreach (string old in list.Cast<string>().Where(s => s.StartsWith(prefix)).ToList())
                list.Remove(old);
            list.Add(prefix + string.Join(",", grid.Columns.Cast<DataGridViewColumn>().Select(c => c.Width.ToString())));
            Properties.Settings.Default.GridColumnsWidth = list;
            Properties.Settings.Default.Save();
        }

        /// <summary>Sets a grid's column widths as SaveGridColumnsWidth kept them (the columns there are).</summary>
        public static void RestoreGridColumnsWidth(string name, DataGridView grid)
        {
            StringCollection list = Properties.Settings.Default.GridColumnsWidth;
            string saved = list == null ? null : list.Cast<string>().FirstOrDefault(s => s.StartsWith(name + ":"));
            if (saved == null)
                return;
            string[] widths = saved.Substring(name.Length + 1).Split(',');
            for (int i = 0; i < widths.Length && i < grid.Columns.Count; i++)
            {
                int width;
                if (int.TryParse(widths[i], out width) && width > 0)
                    grid.Columns[i].Width = width;
            }
        }
    }
}
