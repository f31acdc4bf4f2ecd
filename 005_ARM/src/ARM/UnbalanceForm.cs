/*
 * Shows the imbalance for one configuration node over a period the user picks. Calc reads the
 * node's direct children from t_conftree and gets each child's feeder ids from the
 * fgetnodefidersid function. Children without feeders are dropped, and the rest are passed with
 * the combined id list to UnbalanceCalc.GetUnbalance, which fills Grid. The public Calc(start,
 * end) sets both pickers first, so callers can compute without pressing the button.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using ARM.Properties;
using ComponentFactory.Krypton.Toolkit;

namespace ARM
{
    /// <summary>
    /// The imbalance of a node of the configuration tree over a period (UnbalanceCalc.GetUnbalance):
    /// the node is the group, each node below it a part with its metering points; the incoming and
    /// outgoing consumption, their difference, the imbalance in percent and the allowed imbalance of
    /// the points' accuracy classes, red where the imbalance exceeds it.
    /// </summary>
    public class UnbalanceForm : KryptonForm
    {
        private readonly DM dm;
        private readonly ConfTreeNode group;
        private readonly KryptonDateTimePicker dtBeg = new KryptonDateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = MainVar.cDT, Width = 100 };
        private readonly KryptonDateTimePicker dtEnd = new KryptonDateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = MainVar.cDT, Width = 100 };

        /// <summary>The grid of the groups and their parts (its columns as UnbalanceCalc fills them).</summary>
        public readonly KryptonDataGridView Grid = new KryptonDataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, ReadOnly = true, RowHeadersVisible = false };

        public UnbalanceForm(DM dm, ConfTreeNode group)
        {
            this.dm = dm;
            this.group = group;
            Text = CommonResource.mnUnbalance.TrimEnd('.') + " - " + group.Text;
            Size = new Size(980, 420);
            StartPosition = FormStartPosition.CenterParent;
            // The default start is the first day of the previous month. AddDays(1 - Day) gives the
            // first of this month, and AddMonths(-1) steps back one month, so 15 March gives 1
            // February.
            dtBeg.Value = DateTime.Today.AddDays(1 - DateTime.Today.Day).AddMonths(-1);
            // Subtracting the day number gives the last day of the previous month, so 15 March
            // gives the end of February.
            dtEnd.Value = DateTime.Today.AddDays(-DateTime.Today.Day);

            // Each pair holds a column name and a header. Columns with an empty header are hidden;
            // these four carry ids and the type for the calculation.
            foreach (var c in new[] { new[] { "colParentId", "" }, new[] { "colNodeId", "" }, new[] { "colPlus", "" }, new[] { "colTypeDenom", "" },
                new[] { "colParentName", CommonResource.cGroup }, new[] { "colName", CommonResource.cName }, new[] { "colIn", CommonResource.colIncoming },
                new[] { "colOut", CommonResource.colOutgoing }, new[] { "colVal", CommonResource.cDiff }, new[] { "colUnbalance", CommonResource.colUnbalance },
                new[] { "colAUnbalance", CommonResource.colAUnbalance }, new[] { "colDataFull", CommonResource.colDataFull },
                new[] { "colReasonUnbalance", CommonResource.colReason }, new[] { "colUser", CommonResource.cUser } })
                Grid.Columns.Add(new DataGridViewTextBoxColumn { Name = c[0], HeaderText = c[1], Visible = c[1] != "", AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells });

            var top = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 34 };
            var btCalc = new KryptonButton { Text = CommonResource.txtCalc, AutoSize = true };
            btCalc.Click += (s, e) => Calc();
            top.Controls.AddRange(new Control[] { new KryptonLabel { Text = CommonResource.lblPeriodFrom, AutoSize = true }, dtBeg, dtEnd, btCalc });
            Controls.Add(Grid);
            // Docking lays out the later-added top panel first, so Grid fills the space left below
            // it. Swapping the two Add calls would put the panel over the grid.
            Controls.Add(top);
        }

        /// <summary>Fills the grid for the period; false when the group has no parts or no data.</summary>
        public bool Calc(DateTime start, DateTime end)
        {
            dtBeg.Value = start;
            dtEnd.Value = end;
            return Calc();
        }

        private bool Calc()
        {
            var parent = new ViewTreeNode { Name = group.Name, Text = group.Text, TypeDenom = group.TypeDenom };
            var leafs = new List<ViewTreeNode>();
            var nodeFiders = new Dictionary<TreeNode, string>();
            var fiders = new List<string>();
            // group.Name holds the node's idnode, and the children keep the configuration tree's
            // order.
            DataTable parts = dm.ExecQryNE("SELECT idnode, nodename, typedenom FROM t_conftree WHERE parentref = {0} ORDER BY sortnum, idnode", group.Name);
            foreach (DataRow r in parts.Rows)
            {
                var leaf = new ViewTreeNode { Name = r["idnode"].ToString(), Text = r["nodename"].ToString(), TypeDenom = r["typedenom"].ToString() };
                DataTable ids = dm.ExecQryNE("SELECT id FROM {0}fgetnodefidersid({1})", MainVar.FuncPrefix, leaf.Name);
                var list = new List<string>();
                foreach (DataRow i in ids.Rows)
                    list.Add(i["id"].ToString());
                // A child with no feeders is skipped entirely and gets no row in the grid.
                if (list.Count == 0)
                    continue;
                parent.Nodes.Add(leaf);
                leafs.Add(leaf);
                nodeFiders[leaf] = string.Join(",", list);
                fiders.AddRange(list);
            }
            DataTable result = null;
            // The wait cursor is restored in finally, even if GetUnbalance throws.
            Cursor = Cursors.WaitCursor;
            try
            {
                // Only the date part of each picker is passed. The remaining arguments are fixed
                // for this form, and the result is what Calc(start, end) returns.
                return UnbalanceCalc.GetUnbalance(leafs, nodeFiders, string.Join(",", fiders), new List<CalcDataTreeNode>(), "0", true, false, false,
                    3, false, dtBeg.Value.Date, dtEnd.Value.Date, null, ref result, Grid, TreeSortOrder.Number);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }
    }
}
