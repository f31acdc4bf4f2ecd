/*
 * Builds the feeder dialogs and a list of the system time zones. TimeZoneInformation builds that
 * list once and caches it in a static field, and CurrentTimeZone finds this computer's zone in it,
 * first by id and then by standard bias. InputRest edits a date and four values and reports
 * through its properties which of them differ from the values it was opened with. FidersKoefList
 * loads a feeder's ratio periods, lets the user add a period that closes the latest one, and on
 * save rewrites all of the feeder's rows in one transaction; ReplaceHistory only lists the
 * feeder's meters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using ARM.Properties;
using ComponentFactory.Krypton.Toolkit;

namespace WorldClock
{
    /// <summary>A time zone for a feeder: its name and its standard bias in minutes (UTC = local time + bias).</summary>
    public class TimeZoneInformation
    {
        /// <summary>
        /// Holds the system zone id, which CurrentTimeZone compares with the local zone's id.
        /// </summary>
        public string Name { get; private set; }
        public string DisplayName { get; private set; }
        /// <summary>
        /// The base UTC offset in minutes with its sign flipped: UTC+03:00 gives -180 and UTC-05:00
        /// gives 300; daylight saving is not included.
        /// </summary>
        public int StandardBias { get; private set; }

        public override string ToString() { return DisplayName; }

        /// <summary>
        /// Filled on the first read of TimeZones and then kept, so later changes to the system
        /// zones are not seen.
        /// </summary>
        private static List<TimeZoneInformation> zones;

        /// <summary>The time zones of this system.</summary>
        public static List<TimeZoneInformation> TimeZones
        {
            get
            {
                // The sign is written separately because the hh:mm format of a TimeSpan shows
                // none: an offset of -05:00 becomes "(UTC-05:00) " plus the id. Ordering by
                // -StandardBias sorts by offset from the most western zone, then by id.
                return zones ?? (zones = TimeZoneInfo.GetSystemTimeZones().Select(z => new TimeZoneInformation
                {
                    Name = z.Id,
                    DisplayName = string.Format("(UTC{0}{1:hh\\:mm}) {2}", z.BaseUtcOffset < TimeSpan.Zero ? "-" : "+", z.BaseUtcOffset, z.Id),
                    StandardBias = -(int)z.BaseUtcOffset.TotalMinutes
                }).OrderBy(z => -z.StandardBias).ThenBy(z => z.Name).ToList());
            }
        }

        /// <summary>The zone of this computer.</summary>
        public static TimeZoneInformation CurrentTimeZone
        {
            // When the local id is not in the list, the first zone with the same bias is taken;
            // the result is null when neither matches.
            get { return TimeZones.FirstOrDefault(z => z.Name == TimeZoneInfo.Local.Id) ?? TimeZones.FirstOrDefault(z => z.StandardBias == -(int)TimeZoneInfo.Local.BaseUtcOffset.TotalMinutes); }
        }
    }
}

namespace ARM
{
    /// <summary>A period whose transformer ratios changed.</summary>
    public class PeriodKT
    {
        public DateTime start;
        public DateTime end;
    }

    /// <summary>The opening balance of a feeder: its date and the four directions' values (TAIL_IN_*).</summary>
    public class InputRest : KryptonForm
    {
        private readonly DateTimePicker dtDate = new DateTimePicker { Format = DateTimePickerFormat.Short, Width = 120 };
        private readonly KryptonNumericUpDown[] values = new KryptonNumericUpDown[4];
        private readonly DateTime date0;
        private readonly double[] dr0;

        public InputRest(DateTime date, double dr1, double dr2, double dr3, double dr4, bool readOnly)
        {
            Text = CommonResource.cRestore;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(300, 210);
            // DateTime.MinValue opens the dialog on today, and DateChanged compares against this
            // substituted date, so an unset date left as today counts as unchanged.
            date0 = date == DateTime.MinValue ? DateTime.Today : date;
            dr0 = new[] { dr1, dr2, dr3, dr4 };
            dtDate.Value = date0;
            dtDate.Location = new Point(110, 8);
            Controls.Add(new KryptonLabel { Text = CommonResource.cDate, Location = new Point(8, 10) });
            Controls.Add(dtDate);
            string[] names = { "A+", "A-", "R+", "R-" };
            for (int i = 0; i < 4; i++)
            {
                // A start value outside ±1 000 000 000 makes setting Value throw, because it lies
                // outside Minimum and Maximum.
                values[i] = new KryptonNumericUpDown { DecimalPlaces = 4, Minimum = -1000000000, Maximum = 1000000000, Value = (decimal)dr0[i], Location = new Point(110, 40 + i * 30), Width = 160, Enabled = !readOnly };
                Controls.Add(new KryptonLabel { Text = names[i], Location = new Point(8, 42 + i * 30) });
                Controls.Add(values[i]);
            }
            dtDate.Enabled = !readOnly;
            // With readOnly the OK button is disabled, so the dialog cannot end with OK.
            var ok = new KryptonButton { Text = CommonResource.btOk, DialogResult = DialogResult.OK, Location = new Point(110, 170), Enabled = !readOnly };
            var cancel = new KryptonButton { Text = CommonResource.btCancel, DialogResult = DialogResult.Cancel, Location = new Point(200, 170) };
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// Returns only the date part of the picker's value.
        /// </summary>
        public DateTime Date { get { return dtDate.Value.Date; } }
        public double Dr1 { get { return (double)values[0].Value; } }
        public double Dr2 { get { return (double)values[1].Value; } }
        public double Dr3 { get { return (double)values[2].Value; } }
        public double Dr4 { get { return (double)values[3].Value; } }
        public bool DateChanged { get { return Date != date0.Date; } }
        public bool Dr1Changed { get { return Dr1 != dr0[0]; } }
        public bool Dr2Changed { get { return Dr2 != dr0[1]; } }
        public bool Dr3Changed { get { return Dr3 != dr0[2]; } }
        public bool Dr4Changed { get { return Dr4 != dr0[3]; } }
    }

    /// <summary>
    /// The history of a feeder's transformer ratios (t_fiderskoef): a new period closes the open one;
    /// saving tells the periods that changed (ChPeriodArr).
    /// </summary>
    public class FidersKoefList : KryptonForm
    {
        private readonly int idFider;
        private readonly DM dm = MainVar.localDM;
        private readonly KryptonDataGridView grid = new KryptonDataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, RowHeadersVisible = false };
        private DataTable table;

        /// <summary>
        /// Set only after a save that actually wrote changes.
        /// </summary>
        public bool isChange;
        public List<PeriodKT> ChPeriodArr;

        public FidersKoefList(bool readOnly, int idFider)
        {
            this.idFider = idFider;
            Text = CommonResource.pKT;
            StartPosition = FormStartPosition.CenterParent;
            Size = new Size(700, 360);
            var bar = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            var close = new KryptonButton { Text = CommonResource.btnClose, DialogResult = DialogResult.Cancel };
            var save = new KryptonButton { Text = CommonResource.btOk, Enabled = !readOnly };
            var add = new KryptonButton { Text = CommonResource.lblAdd, Enabled = !readOnly };
            bar.Controls.AddRange(new Control[] { close, save, add });
            Controls.Add(grid);
            Controls.Add(bar);
            grid.ReadOnly = readOnly;
            add.Click += (s, e) => AddPeriod(DateTime.Today);
            save.Click += (s, e) => { if (Save()) Close(); };
            Load += (s, e) =>
            {
                table = dm.ExecQryNE("select dtstart, dtend, ki_h, ki_l, ku_h, ku_l, koef from t_fiderskoef where idfiders = {0} order by dtstart", idFider);
                grid.DataSource = table;
            };
        }

        /// <summary>A new period from the date with the ratios of the open one, which it closes.</summary>
        public void AddPeriod(DateTime start)
        {
            // Takes the latest row by dtstart, skipping deleted rows because reading their values
            // throws.
            DataRow last = table.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted).OrderBy(r => (DateTime)r["dtstart"]).LastOrDefault();
            DataRow row = table.NewRow();
            row["dtstart"] = start;
            foreach (string c in new[] { "ki_h", "ki_l", "ku_h", "ku_l", "koef" })
                row[c] = last == null ? 1 : last[c];
            if (last != null)
                last["dtend"] = start;
            table.Rows.Add(row);
        }

        /// <summary>Writes the ratios; the added or changed periods go to ChPeriodArr.</summary>
        public bool Save()
        {
            grid.EndEdit();
            // Only added or modified rows become entries; an open period gets a fixed far-future
            // end.
            ChPeriodArr = table.Rows.Cast<DataRow>().Where(r => r.RowState == DataRowState.Added || r.RowState == DataRowState.Modified)
                .Select(r => new PeriodKT { start = (DateTime)r["dtstart"], end = r["dtend"] == DBNull.Value ? new DateTime(2099, 12, 31) : (DateTime)r["dtend"] }).ToList();
            // With nothing added or changed, nothing is written and true is returned, which leaves
            // isChange as it was.
            if (ChPeriodArr.Count == 0)
                return true;
            dm.StartTransaction();
            try
            {
                // Deleting every row of the feeder and then inserting each remaining table row
                // makes the stored rows match the grid exactly.
                dm.ExecCommand("delete from t_fiderskoef where idfiders = {0}", idFider);
                foreach (DataRow r in table.Rows)
                    if (r.RowState != DataRowState.Deleted)
                        dm.ExecCommand("insert into t_fiderskoef (idfiders, dtstart, dtend, ki_h, ki_l, ku_h, ku_l, koef) values ({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7})",
                            idFider, MainVar.DateToDateTimeFormat((DateTime)r["dtstart"]), r["dtend"] == DBNull.Value ? "null" : MainVar.DateToDateTimeFormat((DateTime)r["dtend"]),
                            Num(r["ki_h"]), Num(r["ki_l"]), Num(r["ku_h"]), Num(r["ku_l"]), Num(r["koef"]));
                dm.CommitTransaction();
            }
            catch (Exception ex)
            {
                // After the rollback and the message, false keeps the form open, because the save
                // click closes it only on true, and the table keeps its pending changes so the
                // save can be tried again.
                dm.RollbackTransaction();
                Err.ShowError(CommonResource.cError, CommonResource.mSavingError, ex.ToString());
                return false;
            }
            // Accepting after the commit makes the next Save see only later edits.
            table.AcceptChanges();
            isChange = true;
            return true;
        }

        private static string Num(object value)
        {
            return Convert.ToDouble(value).ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>The meters a feeder has had, one after another (t_schet by installation date).</summary>
    public class ReplaceHistory : KryptonForm
    {
        public ReplaceHistory(DM dm, int idFider, bool readOnly)
        {
            Text = CommonResource.cMeter;
            StartPosition = FormStartPosition.CenterParent;
            Size = new Size(600, 300);
            var grid = new KryptonDataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, RowHeadersVisible = false };
            Controls.Add(grid);
            // The left join still lists a meter whose type is not in sp_typeschet, with an empty
            // type name; the data is read once, when the form is built.
            grid.DataSource = dm.ExecQryNE(@"select s.serial, t.nametype, s.dt_start, s.dt_end from t_schet s
 left join sp_typeschet t on t.idtypeschet = s.idtypeschet where s.idfiders = {0} order by s.dt_start", idFider);
        }
    }
}
