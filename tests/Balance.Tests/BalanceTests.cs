using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using ARM;
using ARM.DetailVocListForms;
using ComponentFactory.Krypton.Navigator;
using ComponentFactory.Krypton.Toolkit;
using Tests.Shared;
using Xunit;
using static Tests.Shared.Reflect;

namespace Balance.Tests
{
    /// <summary>
    /// The balance meters' jobs on a database made by the install scripts with the check data
    /// (CheckData.sql, March 2024), and the rules they rest on.
    /// </summary>
    [Collection("db")]
    public class BalanceTests : IDisposable
    {
        private readonly DM dm;

        public BalanceTests()
        {
            // Errors are not shown in windows that would wait for a click.
            MainVar.isService = true;
            dm = TestDb.Create("ectest_balance");
            TestDb.Execute("ectest_balance", File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CheckData.sql")));
            MainVar.SetDecSeparator(".");
            MainVar.UserInfo = new sUserInfo { userId = 1, userName = "ec" };
        }

        public void Dispose()
        {
            dm.Disconnect();
        }

        private static void Select(object form, string idnode)
        {
            TreeControl tree = Field<TreeControl>(form, "Tree");
            tree.SelectedNode = tree.Nodes.Find(idnode, true)[0];
        }

        /// <summary>The report for March 2024 on a tab of the report window, from the node.</summary>
        private static AccZvitBForm Report(DM dm, string tab, string idnode, Action<AccZvitBForm> before = null)
        {
            var f = new AccZvitBForm(dm);
            f.Show();
            Field<KryptonNavigator>(f, "TCZ").SelectedPage = Field<KryptonPage>(f, tab);
            Field<KryptonDateTimePicker>(f, "dtBeg").Value = new DateTime(2024, 3, 1);
            Field<KryptonDateTimePicker>(f, "dtEnd").Value = new DateTime(2024, 3, 31);
            Select(f, idnode);
            before?.Invoke(f);
            Call(f, "btExec_Click", null, EventArgs.Empty);
            return f;
        }

        private static DataGridViewRow Row(DataGridView grid, string column, string text)
        {
            return grid.Rows.Cast<DataGridViewRow>().First(r => Convert.ToString(r.Cells[column].Value) == text);
        }

        /// <summary>Answers the first dialog of the type that opens (in its modal loop) with what the action does.</summary>
        private static void OnDialog<T>(Action<T> answer) where T : Form
        {
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                T dialog = Application.OpenForms.OfType<T>().FirstOrDefault();
                if (dialog == null || !dialog.Visible)
                    return;
                timer.Stop();
                answer(dialog);
            };
            timer.Start();
        }

        [Fact]
        public void LoginIsRefusedBelowTheDatabaseVersionMainAsksFor()
        {
            string min = (string)typeof(Main).GetField("MIN_DB_VERSION", BindingFlags.NonPublic | BindingFlags.Static).GetRawConstantValue();
            MainVar.DB_VERS = "4.9.0";
            Assert.False(MainVar.CheckVersion("MIN_VERS_BALANCE", min));
            MainVar.DB_VERS = dm.GetParamStr("DB_VERSION");
            Assert.True(MainVar.CheckVersion("MIN_VERS_BALANCE", min));
            // The database may ask for a newer program.
            dm.ExecCommand("insert into t_sysparam (idparam, paramtype, paramname, val) values (7500, 0, 'MIN_VERS_BALANCE', '99.0.0')");
            Assert.False(MainVar.CheckVersion("MIN_VERS_BALANCE", min));
        }

        [Fact]
        public void MailPasswordIsKeptEncryptedInTheSettingsFile()
        {
            Config.Instance.smtpPass = "mail-secret";
            Config.Instance.Save();
            Assert.DoesNotContain("mail-secret", File.ReadAllText(MainVar.GetConfPath(null)));
            Config.Reload();
            Assert.Equal("mail-secret", Config.Instance.smtpPass);
        }

        [Fact]
        public void BalanceOfTheLinesTakesASwitchedSubstationForItsTimeOnEachFeeder()
        {
            using (var acc = new AccForm(dm))
            {
                acc.Show();
                Select(acc, "7");
                var fider = Field<KryptonComboBox>(acc, "cbFider");
                fider.SelectedValue = 1;
                Call(acc, "SwitchKtp");
                Field<KryptonDateTimePicker>(acc, "dtSwitch").Value = new DateTime(2024, 3, 16, 0, 0, 42);
                fider.SelectedValue = 4;
                Call(acc, "SwitchKtp");
            }
            // The first connection stands from the start; the switch from its minute.
            DataTable sw = dm.ExecQry("select idfider, dt from t_switchktp where idktp = 7 order by dt");
            Assert.Equal(new DateTime(2000, 1, 1), sw.Rows[0]["dt"]);
            Assert.Equal(new DateTime(2024, 3, 16), sw.Rows[1]["dt"]);

            using (AccZvitBForm f = Report(dm, "tabZvitB", "2"))
            {
                var grid = Field<KryptonDataGridView>(f, "grdZ");
                // L-10: (1003 - 1000) * 2000 in, (50.05 - 50) * 2000 out (its own CALC_DR_OUT), KTP-101 2000 and KTP-102 1500 until the switch.
                DataGridViewRow l10 = Row(grid, "col102", "L-10 head");
                Assert.Equal("2400", l10.Cells["col112"].Value);
                Assert.Equal("40", l10.Cells["col111"].Value);
                DataGridViewRow l11 = Row(grid, "col102", "L-11 head");
                Assert.Equal("200", l11.Cells["col112"].Value);
                Assert.Equal("11", l11.Cells["col111"].Value);
                Assert.Equal(new[] { "1500", "1600" }, grid.Rows.Cast<DataGridViewRow>().Where(r => Convert.ToString(r.Cells["col103"].Value) == "KTP-102")
                    .Select(r => r.Cells["col109"].Value).ToArray());
                Assert.Equal("TM-250/10", Row(grid, "col103", "KTP-101").Cells["col104"].Value);
            }
        }

        [Fact]
        public void BalanceOfALineWithTwoFeedersTakesEachFeedersOwnMetersAndSubstations()
        {
            // Line L-10 holds a second feeder (meter 1005, A+ in) that feeds KTP-102.
            dm.ExecCommand(@"insert into t_fiders (idfiders, namefider, data_set, idtypefider, idtypecalc, etype) values (5, 'L-10 second', '2024-01-01', 10, 40, 1);
insert into t_conftree (idnode, typedenom, nodename, objref, parentref, sortnum, etype) values (13, 'FIDER', 'L-10 second', 5, 3, 2, 1), (14, 'FIDER', 'L-10 second meter', 5, 13, 1, 1);
insert into t_schet (idschet, idfiders, serial, dt_start, drmeter) values (5, 5, 1005, '2024-01-01', 3);
insert into t_fidersparam (idfiders, paramname, val) values (5, 'CALC_DR_IN', '1');
insert into d_autoread (idfiders, dt, dr, zn1) values (5, '2024-03-01', 1, 300), (5, '2024-04-01', 1, 4000);
insert into t_switchktp (idktp, idfider, dt) values (7, 5, '2000-01-01')");
            using (AccZvitBForm f = Report(dm, "tabZvitB", "2"))
            {
                var grid = Field<KryptonDataGridView>(f, "grdZ");
                // L-10 head: 6000 in, 100 out, KTP-101 2000; L-10 second: 3700 in, KTP-102 3100.
                DataGridViewRow head = Row(grid, "col102", "L-10 head");
                Assert.Equal(new object[] { "3900", "65" }, new[] { "col112", "col111" }.Select(c => head.Cells[c].Value).ToArray());
                DataGridViewRow second = Row(grid, "col102", "L-10 second");
                Assert.Equal(new object[] { "600", "16" }, new[] { "col112", "col111" }.Select(c => second.Cells[c].Value).ToArray());
                // Its meter is listed once, in both directions.
                Assert.Equal(2, grid.Rows.Cast<DataGridViewRow>().Count(r => Convert.ToString(r.Cells["col105"].Value) == "1005"));
                // KTP-101 is on the feeder it stands under: no switching is shown.
                Assert.Null(Row(grid, "col103", "KTP-101").Cells["col102"].Value);
            }
        }

        [Fact]
        public void InputReportComparesTheSubstationsWithTheConsumptionLoadedFromTheBilling()
        {
            int port;
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            string data = Path.GetTempFileName();
            File.WriteAllLines(data, new[] { "12;0;KTP-101;202403;1200", "12;1;KTP-101;202403;500", "12;0;KTP-102;202403;2000", "12;1;KTP-102;202403;800.5" });
            string server = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BillingServer.exe");
            using (Process billing = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" http://127.0.0.1:{1}/ \"{2}\"", server, port, data)) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                try
                {
                    Config.Instance.BillingServerRequestUrl = string.Format("http://127.0.0.1:{0}/promcalccab/api/NodeConsumption", port);
                    for (int i = 0; i < 50 && !Listening(port); i++)
                        System.Threading.Thread.Sleep(100);
                    using (AccZvitBForm f = Report(dm, "tabZvitI", "1", r => Call(r, "btLoad_Click", null, EventArgs.Empty)))
                    {
                        Assert.Equal("800.5", dm.GetString("select paramval from t_nodeparam where idnode = 7 and paramdenom = 'ACC_CONSUMP_U' and dateval = '2024-03-01'"));
                        var grid = Field<KryptonDataGridView>(f, "grdInput");
                        DataGridViewRow ktp101 = Row(grid, "col602", "1002");
                        Assert.Equal(new object[] { "2000", "1700", "300", "15" }, new[] { "col603", "col604", "col607", "col608" }.Select(c => ktp101.Cells[c].Value).ToArray());
                        // Billed values are rounded half away from zero before they are summed.
                        DataGridViewRow ktp102 = Row(grid, "col602", "1003");
                        Assert.Equal(new object[] { "3100", "2801", "299", "10" }, new[] { "col603", "col604", "col607", "col608" }.Select(c => ktp102.Cells[c].Value).ToArray());
                    }
                }
                finally
                {
                    billing.Kill();
                    File.Delete(data);
                }
            }
        }

        private static bool Listening(int port)
        {
            try
            {
                using (var c = new TcpClient("127.0.0.1", port))
                    return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        [Fact]
        public void ParameterHistoryEditedFromTheInputReportIsKeptWithItsUser()
        {
            using (AccZvitBForm f = Report(dm, "tabZvitI", "1"))
            {
                var grid = Field<KryptonDataGridView>(f, "grdInput");
                DataGridViewRow row = Row(grid, "col602", "1002");
                OnDialog<AddParamHistoryForm>(h =>
                {
                    DataTable t = Field<DataTable>(h, "table");
                    t.Rows[0]["paramval"] = "Meter replaced";
                    h.DialogResult = DialogResult.OK;
                });
                grid.CurrentCell = row.Cells["col611"];
                Call(f, "grdInput_CellMouseDoubleClick", grid, new DataGridViewCellMouseEventArgs(grid.Columns["col611"].Index, row.Index, 0, 0, new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0)));
                Assert.Equal("Meter replaced", row.Cells["col611"].Value);
            }
            DataTable p = dm.ExecQry("select paramval, dateval, iduser from t_nodeparam where idnode = 5 and paramdenom = 'ACC_PRIM_INPUT'");
            Assert.Equal(1, p.Rows.Count);
            Assert.Equal(new DateTime(2024, 3, 1), p.Rows[0]["dateval"]);
            Assert.Equal(1, Convert.ToInt32(p.Rows[0]["iduser"]));
        }

        [Fact]
        public void SwitchingNoteHistoryEditedFromTheBalanceIsKeptOnce()
        {
            // KTP-102 on L-10 from the start, on L-11 from 16 March.
            dm.ExecCommand("insert into t_switchktp (idktp, idfider, dt) values (7, 1, '2000-01-01'), (7, 4, '2024-03-16')");
            dm.ExecCommand("insert into t_nodeparam (idnode, paramdenom, paramval, dateval) values (7, 'ACC_PRIM_WORK', 'first', '2024-03-01'), (7, 'ACC_PRIM_WORK', 'second', '2024-03-10')");
            using (AccZvitBForm f = Report(dm, "tabZvitB", "2"))
            {
                var grid = Field<KryptonDataGridView>(f, "grdZ");
                DataGridViewRow row = grid.Rows.Cast<DataGridViewRow>().First(r => Convert.ToString(r.Cells["col103"].Value) == "KTP-102" && Convert.ToString(r.Cells["col113"].Tag) == "1");
                int shown = -1;
                OnDialog<AddParamHistoryForm>(h =>
                {
                    shown = Field<DataTable>(h, "table").Rows.Count;
                    h.DialogResult = DialogResult.OK;
                });
                grid.CurrentCell = row.Cells["col113"];
                Call(f, "grdZ_CellMouseDoubleClick", grid, new DataGridViewCellMouseEventArgs(grid.Columns["col113"].Index, row.Index, 0, 0, new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0)));
                Assert.Equal(2, shown);
            }
            Assert.Equal(2, dm.GetNumber("select count(*) from t_nodeparam where idnode = 7 and paramdenom = 'ACC_PRIM_WORK'"));
        }

        [Fact]
        public void DocumentFilesAreKeptOnceAndLeaveWithTheirLastDocument()
        {
            string a = Path.GetTempFileName(), b = Path.GetTempFileName();
            using (var bmp = new System.Drawing.Bitmap(4, 3))
                bmp.Save(a, System.Drawing.Imaging.ImageFormat.Png);
            File.Copy(a, b, true);
            try
            {
                int fid = DbFile.File2DB(dm, a, "act.png");
                Assert.Equal(fid, DbFile.File2DB(dm, b, "photo.png"));
                Assert.Equal(DbFile.GetFileMD5(a), dm.GetString("select fmd5 from d_files where fid = {0}", fid));
                Assert.Equal(3, DbFile.DB2Image(dm, fid).Height);
                File.AppendAllText(b, "x");
                Assert.NotEqual(fid, DbFile.File2DB(dm, b, "other.png"));

                dm.ExecCommand("insert into t_schetdoc (iddoc, idschet, doctype, docname, docdate, active, idfile) values (1, 2, 1, 'Act', '2024-03-10', 1, {0}), (2, 2, 2, 'Photo', '2024-03-20', 1, {0})", fid);
                using (var acc = new AccForm(dm))
                {
                    dm.ExecCommand("delete from t_schetdoc where iddoc = 1");
                    Call(acc, "DeleteUnusedFile", fid);
                    Assert.Equal(1, dm.GetNumber("select count(*) from d_files where fid = {0}", fid));
                    dm.ExecCommand("delete from t_schetdoc where iddoc = 2");
                    Call(acc, "DeleteUnusedFile", fid);
                    Assert.Equal(0, dm.GetNumber("select count(*) from d_files where fid = {0}", fid));
                }
            }
            finally
            {
                File.Delete(a);
                File.Delete(b);
            }
        }

        [Fact]
        public void DocumentShownWithItsImageIsChangedAndListedForItsSubstation()
        {
            string a = Path.GetTempFileName();
            using (var bmp = new System.Drawing.Bitmap(4, 3))
                bmp.Save(a, System.Drawing.Imaging.ImageFormat.Png);
            int fid = DbFile.File2DB(dm, a, "act.png");
            File.Delete(a);
            dm.ExecCommand("insert into t_schetdoc (iddoc, idschet, doctype, docname, docnum, docdate, active, idfile) values (1, 2, 1, 'act', 'A-17', '2026-12-01', 1, {0})", fid);
            using (var acc = new AccForm(dm))
            {
                acc.Show();
                Select(acc, "6");
                bool image = false;
                OnDialog<addDocF>(d =>
                {
                    image = Field<PictureBox>(d, "pic").Image != null;
                    Field<KryptonDateTimePicker>(d, "edDate").Value = new DateTime(2024, 3, 10);
                    d.DialogResult = DialogResult.OK;
                });
                Call(acc, "ShowDoc");
                Assert.True(image);
            }
            Assert.Equal(new DateTime(2024, 3, 10), dm.ExecQry("select docdate from t_schetdoc where iddoc = 1").Rows[0][0]);

            using (AccZvitBForm f = Report(dm, "tabZvitP", "2", r => Field<KryptonCheckBox>(r, "cbPlomb").Checked = true))
            {
                DataGridViewRow ktp = Row(Field<KryptonDataGridView>(f, "grdP"), "col904", "KTP-101");
                Assert.Equal(new object[] { "act", "A-17", "Meter seal", "S-555" }, new[] { "col905", "col906", "col910", "col911" }.Select(c => ktp.Cells[c].Value).ToArray());
            }
        }

        [Fact]
        public void NoDataReportCountsTheMetersWithoutAReadingToday()
        {
            dm.ExecCommand("insert into d_autoread (idfiders, dt, dr, zn1) values (2, current_date, 1, 2600)");
            using (AccZvitBForm f = Report(dm, "tabZvitND", "1"))
            {
                DataGridViewRow total = Field<KryptonDataGridView>(f, "grdND2").Rows.Cast<DataGridViewRow>().Last();
                Assert.Equal(new object[] { 4, 3, "75" }, new[] { 1, 2, 3 }.Select(i => total.Cells[i].Value).ToArray());
                Field<KryptonCheckBox>(f, "cbDetail").Checked = true;
                Call(f, "btExec_Click", null, EventArgs.Empty);
                Assert.Equal(new[] { "District 1", "KTP-102 meter", "L-10 head", "L-11 head" },
                    Field<KryptonDataGridView>(f, "grdND").Rows.Cast<DataGridViewRow>().Select(r => r.Cells["col1001"].Value).ToArray());
            }
        }

        [Fact]
        public void TransformerAndListDictionariesAreEdited()
        {
            using (var voc = new VocTrans(dm, 2))
            {
                voc.Show();
                voc.NewRow();
                voc.VocGrd.EndEdit();
                DataRow row = ((DataRowView)voc.VocGrd.CurrentRow.DataBoundItem).Row;
                row["nametrans"] = "NTMI-10";
                row["sh"] = "NTMI-10-66";
                row["nom"] = "10000/100";
                voc.PostEdit();
                voc.EditRow();
                voc.VocGrd.EndEdit();
                row["sh"] = "NTMI-10-66U3";
                voc.PostEdit();
            }
            Assert.Equal("NTMI-10-66U3", dm.GetString("select paramval from sp_transparam p join sp_trans t on t.idtrans = p.idtrans where t.transtype = 2 and p.paramdenom = 'SH'"));
            Assert.Equal("10000/100", dm.GetString("select paramval from sp_transparam p join sp_trans t on t.idtrans = p.idtrans where t.transtype = 2 and p.paramdenom = 'NOM'"));

            using (var voc = new DetailVocList(false, true, false))
            {
                voc.Show();
                Field<ListBox>(voc, "lists").SelectedItem = "TYPE_PLOMBA";
                voc.NewRow();
                voc.VocGrd.EndEdit();
                DataRow row = ((DataRowView)voc.VocGrd.CurrentRow.DataBoundItem).Row;
                row["val"] = "3";
                row["name_param"] = "Transformer seal";
                voc.PostEdit();
                voc.EditRow();
                voc.VocGrd.EndEdit();
                row["name_param"] = "Transformer cover seal";
                voc.PostEdit();
            }
            Assert.Equal("Transformer cover seal", dm.GetString("select name_param from sp_list where denom = 'TYPE_PLOMBA' and val = '3'"));
        }
    }
}
