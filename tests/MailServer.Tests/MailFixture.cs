/*
 * Builds one shared test environment for the mail server: a temp folder, a database with feeder 1,
 * meter 1 and tree node 101, and the static data layer, dispatcher and form on Program. Tests then
 * seed data through its helpers. Profile and Reading write half-hour values and daily readings for
 * feeder 1. Transport creates a transport row with its own box folder, and Task creates a layout
 * task bound to that transport and returns the record the data layer reads back. The fixture is
 * shared across the "mail" collection, so task ids and transports accumulate over every test in
 * it.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using ARM;
using Common;
using MailServer.Dispatcher;
using Tests.Shared;
using Xunit;

namespace MailServer.Tests
{
    /// <summary>
    /// One database for the mail server's tests, with a metering point (feeder 1, meter 12345, code
    /// 101 in the layouts) and the mail server's data layer, queue and window connected to it.
    /// </summary>
    public class MailFixture : IDisposable
    {
        /// <summary>
        /// Feeder id that matches the t_fiders row the constructor inserts and the ms_mailfiders
        /// row every task gets; Profile and Reading write under it.
        /// </summary>
        public const int Fider = 1;
        /// <summary>
        /// A fresh temp folder per fixture, suffixed with the first 8 hex digits of a GUID; it
        /// holds the log folder and every transport box, and Dispose deletes it.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "mailserver-tests-" + Guid.NewGuid().ToString("N").Substring(0, 8));
        public DM Dm;

        public MailFixture()
        {
            // The thread culture is ru-RU, so Profile and Reading format values with
            // InvariantCulture to keep 1.25 as "1.25" in the SQL text.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("ru-RU");
            MainVar.CurrentAppName = AppList.MAILSERV;
            MainVar.cConfFileName = "MailServer.Tests.cfg";
            Directory.CreateDirectory(Dir);
            Config.Instance.logDir = Path.Combine(Dir, "log");
            Config.Instance.IsUseDaylightSavingTime = true;
            Dm = TestDb.Create("ectest_mailserver");
            MainVar.SetDecSeparator(".");
            // Program's static dbManager, dispatcher and form are set here because Task and the
            // tests reach the data layer and dispatcher through Program.
            Program.dbManager = Common.dbManager.newInstance();
            Program.dispatcher = new TaskDispatcher();
            Program.form = new MailServerForm();
            // Meter 1 sits on feeder 1 with serial 12345 and group 40 (TransportTests updates
            // sp_grcom row 40). The tree node has sortnum 101, the code that each task's
            // ms_mailfiders row uses.
            Dm.ExecCommand("INSERT INTO t_fiders (idfiders, idtypefider, namefider, idtypecalc) VALUES (1, 10, 'Feeder 1', 10)");
            Dm.ExecCommand("INSERT INTO t_schet (idschet, idfiders, serial, dt_start, drmeter, idgrcom) VALUES (1, 1, 12345, '2020-01-01', 15, 40)");
            Dm.ExecCommand("INSERT INTO t_conftree (idnode, typedenom, nodename, objref, parentref, sortnum) VALUES (10, 'FIDER', 'Feeder 1', 1, 0, 101)");
        }

        /// <summary>A half-hour profile of a day for a direction: slot i (1-based) holds f(i), h25 rows for the repeated hour when given.</summary>
        public void Profile(DateTime day, int dr, Func<int, double> f, int slots = 48, int[] h25 = null)
        {
            // Clears the day first so repeated calls replace earlier data. Slot i sits at day +
            // (i-1)*30 minutes, so slot 1 is 00:00 and slot 48 is 23:30.
            Dm.ExecCommand("DELETE FROM d_gr30 WHERE idfiders = {0} AND dr = {1} AND dt >= '{2:yyyy-MM-dd}' AND dt < '{3:yyyy-MM-dd}'", Fider, dr, day, day.AddDays(1));
            for (int i = 1; i <= slots; i++)
                Dm.ExecCommand("INSERT INTO d_gr30 (idfiders, dt, ind, dr, val, real_val, rcode, integrity, h25) VALUES ({0}, '{1:yyyy-MM-dd HH:mm}', {2}, {3}, {4}, {4}, 100, 100, 0)",
                    Fider, day.AddMinutes((i - 1) * 30), i, dr, f(i).ToString(CultureInfo.InvariantCulture));
            // Each h25 entry adds a second row with the same ind and time, flagged h25 = 1 and
            // valued f(i); a null array adds none.
            foreach (int i in h25 ?? new int[0])
                Dm.ExecCommand("INSERT INTO d_gr30 (idfiders, dt, ind, dr, val, real_val, rcode, integrity, h25) VALUES ({0}, '{1:yyyy-MM-dd HH:mm}', {2}, {3}, {4}, {4}, 100, 100, 1)",
                    Fider, day.AddMinutes((i - 1) * 30), i, dr, f(i).ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>The readings (total, three zones) of a direction at the end of a day.</summary>
        public void Reading(DateTime day, int dr, double total)
        {
            // The reading is stored under the next day's date: Reading(June 1) deletes and writes
            // the row dated June 2.
            Dm.ExecCommand("DELETE FROM d_autoread WHERE idfiders = {0} AND dr = {1} AND dt = '{2:yyyy-MM-dd}'", Fider, dr, day.AddDays(1));
            Dm.ExecCommand("INSERT INTO d_autoread (idfiders, dt, dr, zn1, zn2, zn3, zn4, rcode) VALUES ({0}, '{1:yyyy-MM-dd}', {2}, {3}, 0, 0, 0, 100)", Fider, day.AddDays(1), dr, total.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Task ids start at 1 and keep rising across all tests that share this fixture.
        /// </summary>
        private int nextTask = 1;

        /// <summary>A task of a layout format on a transport, with feeder 1 as code 101.</summary>
        public MailTaskRecord Task(MaketTypes format, int transportId, DateTime reportTime, string extra = null)
        {
            int id = nextTask++;
            // The file mask is the layout's numeric value plus the date, e.g. 30817_<yyyyMMdd>.txt
            // in TransportTests. The extra string is pasted into an UPDATE, so it must be a column
            // list such as "a = 1, b = 'x'".
            Dm.ExecCommand("INSERT INTO ms_tasks (idtask, idmaket, idtransport, taskname, filemask, combine_bitmap, date_mask, number_mask, decimal_separator, zero_value, null_value, objectid, roundtype, roundplace) " +
                "VALUES ({0}, {1}, {2}, 'Task {0}', '{1}_<yyyyMMdd>.txt', 1, 'yyMMdd', '0.000', '.', '0', '', '0', 0, 0)", id, (int)format, transportId);
            if (extra != null)
                Dm.ExecCommand("UPDATE ms_tasks SET " + extra + " WHERE idtask = {0}", id);
            Dm.ExecCommand("INSERT INTO ms_mailfiders (idtask, subelement_id, subelement_type, codeinmaket, direction, sortnum) VALUES ({0}, 1, 'F', '101', 0, 1)", id);
            // Reads the task back through the data layer for reportTime, so the record includes
            // the extra columns.
            return Program.dbManager.GetTaskById(id, reportTime);
        }

        /// <summary>A transport: its kind, direction, inbox and outbox folders and further columns.</summary>
        public int Transport(TransportType type, char direction, string extra = null)
        {
            int id = Dm.GetMaxInt("idtransport", "ms_transport");
            string box = Path.Combine(Dir, "tr" + id);
            // The same folder serves as both inbox and outbox.
            Directory.CreateDirectory(box);
            Dm.ExecCommand("INSERT INTO ms_transport (idtransport, transportname, direction, transport_type, inbox, outbox, periodity, retry_number) VALUES ({0}, 'Transport {0}', '{1}', {2}, '{3}', '{3}', 0, 1)",
                id, direction, (int)type, box);
            if (extra != null)
                Dm.ExecCommand("UPDATE ms_transport SET " + extra + " WHERE idtransport = {0}", id);
            return id;
        }

        public void Dispose()
        {
            // Stops the shared dispatcher, then removes Dir; a failed delete is swallowed.
            Program.dispatcher.Stop();
            try { Directory.Delete(Dir, true); } catch { }
        }
    }

    /// <summary>
    /// Test classes marked [Collection("mail")] share one MailFixture, and so one database, for the
    /// whole run.
    /// </summary>
    [CollectionDefinition("mail")]
    public class MailCollection : ICollectionFixture<MailFixture>
    {
    }
}
