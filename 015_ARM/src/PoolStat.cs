/*
 * Shows per-port statistics for each pool in a list view, grouped by pool key with one row per
 * port. A timer polls PoolController every ten seconds and appends each batch to a static history
 * list that persists across form instances. It then marshals the batch to the UI thread to update
 * the rows. The fill percentage is computed from that accumulated history.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Timers;

namespace ARM
{
    public partial class PoolStat : Form
    {
        private System.Timers.Timer timer;

        static List<PoolHistory> history = new List<PoolHistory>();

        /// <summary>
        /// Static guard that lets a tick be skipped while the previous one is still running.
        /// </summary>
        private static bool _inTick = false;

        public PoolStat()
        {
            InitializeComponent();

            lv.Groups.AddRange(
                PoolController.Pools.Select(x => new ListViewGroup(x.Key.ToString(), "Пул " + x.Key.ToString())).ToArray());
            lv.Items.AddRange(
                PoolController.Pools.SelectMany(pool => pool.Value.Select(port =>
                {
                    var item = new ListViewItem() { Name = port, Text = port };
                    // Five empty subitems plus the item text give the column indexes 0 to 5 that
                    // UpdateStat writes.
                    item.SubItems.AddRange(new string[] { "" , "", "", "", "" });
                    item.Group = lv.Groups.Cast<ListViewGroup>().FirstOrDefault(g => g.Name == pool.Key.ToString());
                    return (item);
                })).ToArray());
            timer = new System.Timers.Timer(1 * 10 * 1000);
            // The handler is static, so the lambda passes this form in explicitly.
            timer.Elapsed += (sender, e) => timer_Tick(sender, e, this);
            timer.Start();
        }

        private static void timer_Tick(object sender, ElapsedEventArgs elapsedEventArgs, PoolStat form)
        {
            if (
                _inTick)
            {
                return;
            }

            _inTick = true;

            try
            {
                var newItems = PoolController.GetStat();
                history.AddRange(newItems);
                // Elapsed runs on a thread-pool thread, so list view changes go through Invoke; it
                // blocks, keeping _inTick set until the UI update finishes.
                form.Invoke(new MethodInvoker(() =>
                {
                    form.UpdateStat(newItems);
                }));
            }
            finally
            {
                _inTick = false;
            }
        }

        public void UpdateStat(List<PoolHistory> items)
        {
            items.ForEach(x =>
            {
                var foundItem = lv.Items.Find(x.PortName, false).FirstOrDefault();
                // Example: three history entries for a port, two with a nonzero Owner, give
                // 100*2/3 = 66 by integer division, shown as "66 %".
                int all = history.Count(p => p.PortName == x.PortName && p.Owner != 0);
                int full = history.Count(p => p.PortName == x.PortName);
                var filled = (100 * all / full).ToString() + " %";
                var queryAddress = string.Join(",", x.Query.Select(y => y.ToString()).ToArray());
                if (x.Owner == PoolController.CONST_BANNED)
                {
                    foundItem.SubItems[1].Text = "Забанен!";
                    foundItem.BackColor = System.Drawing.Color.Coral;
                }
                else
                {
                    foundItem.SubItems[1].Text = x.Owner.ToString();
                    foundItem.BackColor = System.Drawing.Color.White;
                }
                foundItem.SubItems[2].Text = queryAddress;
                foundItem.SubItems[3].Text = x.Query.Count.ToString();
                foundItem.SubItems[4].Text = filled;
                foundItem.SubItems[5].Text = x.Errors.ToString();
            });
        }

        private void PoolStat_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Stops further ticks from invoking onto the closing form.
            timer.Stop();
        }

        private void btnResetBans_Click(object sender, EventArgs e)
        {
            PoolController.UnbanAll();
        }
    }
}
