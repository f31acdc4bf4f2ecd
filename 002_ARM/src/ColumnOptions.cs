/*
 * Lets the user pick and order the columns of the data analysis grid and choose monthly mode. The
 * constructor lists the saved columns first, checked and in their saved order, then every other
 * column from Available, unchecked. The up and down buttons move the selected item one place and
 * keep its check. OK writes the checked items, in list order, and the monthly flag into config and
 * saves it; Cancel leaves config as it was.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ARM.Properties;
using ComponentFactory.Krypton.Toolkit;

namespace ARM
{
    /// <summary>
    /// A column of the data analysis grid (Config.SetColumnDataAnalysis): a column of the grid itself
    /// (BASETABLE), of the point (FIDERSPARAM) or calculated data (CALCSPARAM), or a parameter
    /// (t_nodeparam) of the point's node or of a node of that type above it.
    /// </summary>
    public class ColumnSetDataAnalysis
    {
        /// <summary>
        /// TypeDenom with ParamDenom identifies a column; NameParam is only its caption.
        /// </summary>
        public string TypeDenom;
        public string ParamDenom;
        public string NameParam;

        /// <summary>
        /// The checked list box shows each item through ToString, so this is the text the user
        /// sees.
        /// </summary>
        public override string ToString()
        {
            return NameParam;
        }
    }

    /// <summary>
    /// The options of the data analysis: which columns its grid shows and in which order (the checked
    /// ones, top down), and whether a column is a month.
    /// </summary>
    public class ColumnOptions : KryptonForm
    {
        private readonly Config config;
        /// <summary>
        /// CheckOnClick lets a single click toggle an item instead of first selecting it.
        /// </summary>
        private readonly CheckedListBox list = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
        private readonly KryptonCheckBox cbMonthly = new KryptonCheckBox { Dock = DockStyle.Bottom };

        public ColumnOptions(DM dm, Config config)
        {
            this.config = config;
            Text = CommonResource.btAnalysisOptions;
            Size = new Size(420, 480);
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;

            var up = new KryptonButton { Text = "\u2191", Width = 30, Dock = DockStyle.Top };
            var down = new KryptonButton { Text = "\u2193", Width = 30, Dock = DockStyle.Top };
            var side = new Panel { Dock = DockStyle.Right, Width = 34 };
            side.Controls.Add(down);
            side.Controls.Add(up);
            var ok = new KryptonButton { Text = CommonResource.btOk, DialogResult = DialogResult.OK, Dock = DockStyle.Right };
            var cancel = new KryptonButton { Text = CommonResource.btCancel, DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
            var bottom = new Panel { Dock = DockStyle.Bottom, Height = 30 };
            bottom.Controls.Add(ok);
            bottom.Controls.Add(cancel);
            cbMonthly.Text = CommonResource.cbMonth;
            // The list, added first, is docked last, so it fills whatever the side panel, the
            // monthly box and the button panel leave.
            Controls.Add(list);
            Controls.Add(side);
            Controls.Add(cbMonthly);
            Controls.Add(bottom);
            AcceptButton = ok;
            CancelButton = cancel;

            up.Click += (s, e) => Move(-1);
            down.Click += (s, e) => Move(1);
            // Save runs on the click; the button's DialogResult then ends the dialog when it is
            // shown modally.
            ok.Click += (s, e) => Save();

            foreach (ColumnSetDataAnalysis c in config.SetColumnDataAnalysis)
                list.Items.Add(c, true);
            // Available runs lazily, so its node query executes during this loop.
            foreach (ColumnSetDataAnalysis c in Available(dm))
                if (!config.SetColumnDataAnalysis.Any(x => x.TypeDenom == c.TypeDenom && x.ParamDenom == c.ParamDenom))
                    list.Items.Add(c, false);
            cbMonthly.Checked = config.DataAnalysis2Monthly;
        }

        /// <summary>The columns there are: the grid's own, the point's and the node parameters of the node types.</summary>
        private static IEnumerable<ColumnSetDataAnalysis> Available(DM dm)
        {
            // Pairs of grid column name and caption; "Res" keeps its fixed caption.
            var own = new[]
            {
                new[] { "Res", "RES" }, new[] { "objectGroup", CommonResource.cTypeGroup }, new[] { "object", CommonResource.cObject },
                new[] { "shina", CommonResource.lblShina }, new[] { "objectpath", CommonResource.cObjPath }, new[] { "nameobject", CommonResource.cPoint },
                new[] { "namedr", CommonResource.txtDataSource }, new[] { "nametypeschet", CommonResource.lblMeterType }, new[] { "EICcode", CommonResource.lEICCode },
                new[] { "serial", CommonResource.lblSerial }, new[] { "nameports", CommonResource.lblPointName }
            };
            foreach (string[] c in own)
                yield return new ColumnSetDataAnalysis { TypeDenom = "BASETABLE", ParamDenom = c[0], NameParam = c[1] };
            // Point columns are captioned with the point label and the raw field name, e.g.
            // "Point: kt_i".
            foreach (string p in new[] { "kt_i", "kt_u", "typecalc", "eiccode", "name", "source" })
                yield return new ColumnSetDataAnalysis { TypeDenom = "FIDERSPARAM", ParamDenom = p, NameParam = CommonResource.cPoint + ": " + p };
            foreach (string p in new[] { "eiccode", "name", "channel" })
                yield return new ColumnSetDataAnalysis { TypeDenom = "CALCSPARAM", ParamDenom = p, NameParam = CommonResource.lbCalcC + ": " + p };
            // Each parameter set for a node type, captioned with the type name and the parameter
            // name. Missing names fall back to the denoms, and the rows are ordered by type name,
            // then parameter name.
            DataTable t = dm.ExecQryNE(@"SELECT s.typedenom, s.paramdenom, coalesce(p.nameparam, s.paramdenom) as nameparam, coalesce(n.typename, s.typedenom) as typename
FROM sp_typenodeparamset s LEFT JOIN sp_typenodeparam p ON p.paramdenom = s.paramdenom LEFT JOIN sp_typenode n ON n.typedenom = s.typedenom ORDER BY 4, 3");
            // When the query gives no table, only the built-in columns are offered.
            if (t != null)
                foreach (DataRow r in t.Rows)
                    yield return new ColumnSetDataAnalysis { TypeDenom = r["typedenom"].ToString(), ParamDenom = r["paramdenom"].ToString(), NameParam = r["typename"] + ": " + r["nameparam"] };
        }

        private void Move(int step)
        {
            int i = list.SelectedIndex;
            // Nothing happens with no selection or when the move would pass either end, e.g. up
            // from index 0.
            if (i < 0 || i + step < 0 || i + step >= list.Items.Count)
                return;
            object item = list.Items[i];
            // The check state is read first because the item re-inserted below starts unchecked.
            bool check = list.GetItemChecked(i);
            list.Items.RemoveAt(i);
            list.Items.Insert(i + step, item);
            list.SetItemChecked(i + step, check);
            // Reselecting the moved item lets repeated clicks keep moving it.
            list.SelectedIndex = i + step;
        }

        private void Save()
        {
            // CheckedItems follow list order, so the order set with the arrows becomes the column
            // order; unchecked columns are dropped.
            config.SetColumnDataAnalysis = list.CheckedItems.Cast<ColumnSetDataAnalysis>().ToList();
            config.DataAnalysis2Monthly = cbMonthly.Checked;
            config.Save();
        }
    }
}
