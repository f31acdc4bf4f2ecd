/*
 * Lets the user edit the caller's list of days in place. The list box starts with the caller's
 * days sorted and stripped of time. Add appends the picker's day unless that day is already
 * listed, and Delete removes the selected entry. OK replaces the caller's list contents with the
 * sorted entries, while Cancel leaves the list untouched.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ARM.Properties;
using ComponentFactory.Krypton.Toolkit;

namespace ARM.ViewForms
{
    /// <summary>Edits a set of days (the view's "set of dates" mode): OK writes it back into the given list.</summary>
    public class SetOfDate : KryptonForm
    {
        /// <summary>
        /// The caller's own list object, changed only by the OK handler.
        /// </summary>
        private readonly List<DateTime> dates;
        private readonly KryptonDateTimePicker calendar = new KryptonDateTimePicker { Dock = DockStyle.Top, Format = DateTimePickerFormat.Short };
        /// <summary>
        /// With formatting enabled, the DateTime items are shown through MainVar.cDT.
        /// </summary>
        private readonly ListBox list = new ListBox { Dock = DockStyle.Fill, FormatString = MainVar.cDT, FormattingEnabled = true };

        public SetOfDate(List<DateTime> dates)
        {
            this.dates = dates;
            Text = CommonResource.cSetOfDate;
            Size = new Size(260, 400);
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            var add = new KryptonButton { Text = CommonResource.lblAdd, Dock = DockStyle.Top };
            var delete = new KryptonButton { Text = CommonResource.cDelete, Dock = DockStyle.Bottom };
            var ok = new KryptonButton { Text = CommonResource.btOk, DialogResult = DialogResult.OK, Dock = DockStyle.Left, Width = 110 };
            var cancel = new KryptonButton { Text = CommonResource.btCancel, DialogResult = DialogResult.Cancel, Dock = DockStyle.Right, Width = 110 };
            var bottom = new Panel { Dock = DockStyle.Bottom, Height = 30 };
            bottom.Controls.Add(ok);
            bottom.Controls.Add(cancel);
            // The Fill list is added first, so it only takes the space the later docked controls
            // leave.
            Controls.Add(list);
            Controls.Add(delete);
            Controls.Add(add);
            Controls.Add(calendar);
            Controls.Add(bottom);
            // Enter and Esc act as OK and Cancel; each button's DialogResult closes the form.
            AcceptButton = ok;
            CancelButton = cancel;

            foreach (DateTime d in dates.OrderBy(d => d))
                list.Items.Add(d.Date);
            add.Click += (s, e) =>
            {
                DateTime d = calendar.Value.Date;
                // A day already listed is ignored, so picking 05.03 twice keeps a single 05.03.
                if (!list.Items.Cast<DateTime>().Contains(d))
                    list.Items.Add(d);
            };
            delete.Click += (s, e) =>
            {
                // With nothing selected the index is -1 and nothing is removed.
                if (list.SelectedIndex >= 0)
                    list.Items.RemoveAt(list.SelectedIndex);
            };
            ok.Click += (s, e) =>
            {
                // Entries 05.03 and 01.03 leave the caller's list as [01.03, 05.03].
                this.dates.Clear();
                this.dates.AddRange(list.Items.Cast<DateTime>().OrderBy(d => d));
            };
        }
    }
}
