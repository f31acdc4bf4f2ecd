/*
 * Holds a small immutable record nested in the form class, and adds two lookups to Krypton grids:
 * finding a row by the integer stored in its Tag, and collecting columns whose names match a
 * formatted pattern.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using DataGridViewColumn = System.Windows.Forms.DataGridViewColumn;
using DateTimePicker = System.Windows.Forms.DateTimePicker;

namespace ARM
{
    public partial class fBaseViewForm
    {
        /// <summary>
        /// Every field is readonly and set only by the constructor, so an instance cannot change
        /// after creation.
        /// </summary>
        protected class FiderNameSortNum
        {
            public readonly int id;
            public readonly string name;
            public readonly long sortNum;
            public readonly byte eType;
            public readonly int idnode;

            public FiderNameSortNum(int id, string name, long sortNum, byte eType, int idnode)
            {
                this.id = id;
                this.name = name;
                this.sortNum = sortNum;
                this.eType = eType;
                this.idnode = idnode;
            }
        }
    }

    public static class GrdExtensions
    {
        public static DataGridViewRow RowByInd(this KryptonDataGridView grd, int ind)
        {
            // Tags go through Convert.ToInt32, so a row with a null Tag matches index 0; returns
            // null when no row matches.
            return grd.Rows.Cast<DataGridViewRow>().FirstOrDefault(r => r != null && Convert.ToInt32(r.Tag) == ind);
        }

        public static List<DataGridViewColumn> GetColumns(this KryptonDataGridView grd, bool startsWith, string colName, params object[] args)
        {
            // colName is a composite format, e.g. "val{0}_" with args 3 gives "val3_".
            string val = string.Format(colName, args);
            // Returns an empty list, not null, when no column name matches.
            return grd.Columns.Cast<DataGridViewColumn>().Where(c => startsWith ? c.Name.StartsWith(val) : c.Name.Contains(val)).ToList();
        }
    }
}
