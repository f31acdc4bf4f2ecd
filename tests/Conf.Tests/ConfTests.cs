using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ARM;
using Tests.Shared;
using Xunit;
using static Tests.Shared.Reflect;

namespace Conf.Tests
{
    /// <summary>
    /// The configurator's jobs on a fresh database: its login, its tree, the feeder editor, groups,
    /// meter start values and read parameters, node parameters, the deletion of meter data and the
    /// feeder summary; and the rules they rest on.
    /// </summary>
    [Collection("db")]
    public class ConfTests : IDisposable
    {
        private readonly DM dm;

        public ConfTests()
        {
            // Errors are not shown in windows that would wait for a click.
            MainVar.isService = true;
            dm = TestDb.Create("ectest_conf");
            MainVar.SetDecSeparator(".");
            dm.ExecCommand("insert into t_conftree values (1, 'OBJECT', 'Substation', 0, 0, 1, 0)");
            dm.ExecCommand("insert into t_fiders (idfiders, namefider, idtypefider, etype) values (1, 'B feeder', 10, 1), (2, 'A feeder', 10, 1)");
            dm.ExecCommand("insert into t_conftree values (2, 'FIDER', 'B feeder', 1, 1, 1, 1), (3, 'FIDER', 'A feeder', 2, 1, 2, 1)");
            dm.ExecCommand("insert into sp_typeschet (idtypeschet, nametypeschet, nametype, schetmode, etype) values (1, 'EM', 'E-meter', 1, 1)");
            dm.ExecCommand("insert into t_schet (idschet, idfiders, idtypeschet, serial, dt_start) values (1, 1, 1, 100, {0})", MainVar.DateToDateFormat(DateTime.Today.AddMonths(-2)));
            dm.ExecCommand("insert into t_conftree values (4, 'METER', 'E-meter 100', 1, 2, 0, 1)");
        }

        public void Dispose()
        {
            dm.Disconnect();
        }

        private static List<string> Children(TreeNodeCollection nodes, string parent)
        {
            return nodes.Find(parent, true)[0].Nodes.Cast<TreeNode>().Select(n => n.Text).ToList();
        }

        [Fact]
        public void WrongPasswordIsAnsweredWithTheTriesLeftAndTheRightOneLogsIn()
        {
            Config.Instance.Server = TestDb.Host + ":" + TestDb.Port;
            Config.Instance.DataBase = "ectest_conf";
            Config.Instance.DB_TYPE = "PG";
            var passwords = new Queue<string>(new[] { "wrong", "ec" });
            var answers = new List<string>();
            int idle = 0;
            // Answers the login dialog and the error box in their modal loops; a dialog left unanswered 10 s is closed.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
                if (dialog is ErrForm)
                {
                    answers.Add(Field<Control>(dialog, "errMsg").Text);
                    dialog.Close();
                }
                else if (dialog is PasswF login && passwords.Count > 0)
                {
                    Field<Control>(login, "edUser").Text = "ec";
                    Field<Control>(login, "edPassword").Text = passwords.Dequeue();
                    login.btOk_Click(null, null);
                }
                else if (dialog != null && ++idle > 100)
                    dialog.Close();
            };
            sUserInfo user = MainVar.UserInfo;
            MainVar.isService = false;
            timer.Start();
            try
            {
                Assert.Equal(0, Pwd.CheckPwd("", "", true, 3, true));
            }
            finally
            {
                timer.Dispose();
                MainVar.isService = true;
                MainVar.UserInfo = user;
            }
            Assert.Equal(new[] { string.Format(ARM.Properties.CommonResource.mTryOnesMore, ARM.Properties.CommonResource.mPasswordIncorrect, 2) }, answers);
        }

        [Fact]
        public void RefusedLoginLeavesTheConnectionAsItWasAndNamesTheTypedUser()
        {
            Config.Instance.Server = TestDb.Host + ":" + TestDb.Port;
            Config.Instance.DataBase = "ectest_conf";
            Config.Instance.DB_TYPE = "PG";
            dm.ExecCommand("update web_users set blocked = 1 where login = 'ec'");
            string conStr = MainVar.ConStr;
            sUserInfo user = MainVar.UserInfo;
            MainVar.UserInfo = new sUserInfo { userName = "admin" };
            // The login's pooled connections to a database of the same name made by another test are gone.
            Npgsql.NpgsqlConnection.ClearAllPools();
            try
            {
                using (var login = new PasswF("", "", false, true, System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ectest_noschemas_" + Guid.NewGuid().ToString("N")), false, null))
                {
                    // A wrong password, then the right one of a blocked user.
                    foreach (var attempt in new[] { Tuple.Create("wrong", 1), Tuple.Create("ec", 3) })
                    {
                        Field<Control>(login, "edUser").Text = "ec";
                        Field<Control>(login, "edPassword").Text = attempt.Item1;
                        login.btOk_Click(null, null);
                        Assert.Equal(attempt.Item2, login.CheckResult);
                        Assert.Equal(conStr, MainVar.ConStr);
                    }
                }
                Assert.Equal(string.Format(ARM.Properties.CommonResource.mUserWasBlocked, "ec"), Pwd.GetResultStr(3, MainVar.UserInfo.userName));
            }
            finally
            {
                MainVar.UserInfo = user;
                Npgsql.NpgsqlConnection.ClearAllPools();
            }
        }

        [Fact]
        public void ConfigurationTreeShowsFeedersAndMetersInTheChosenOrder()
        {
            var tree = new TreeControl { Type = TreeControl.eTreeType.ConfTree, TreeDM = dm };
            tree.Param.sort = TreeSortOrder.Number;
            tree.LoadTree("0", true, null);
            Assert.Equal(new[] { "B feeder", "A feeder" }, Children(tree.Nodes, "1"));
            Assert.Equal(new[] { "E-meter 100" }, Children(tree.Nodes, "2"));
            Assert.Equal("METER", ((ConfTreeNode)tree.Nodes.Find("4", true)[0]).TypeDenom);

            tree.Param.sort = TreeSortOrder.Alphabet;
            tree.LoadTree("0", true, null);
            Assert.Equal(new[] { "A feeder", "B feeder" }, Children(tree.Nodes, "1"));
        }

        [Fact]
        public void FastTreeKeepsANodeSelectedInCodeWhileTheLevelsAboveItLoad()
        {
            Config.Instance.DB_TYPE = "PG";
            dm.ExecCommand("insert into t_conftree values (5, 'OBJECT', 'Level 2', 0, 1, 3, 0), (6, 'OBJECT', 'Level 3', 0, 5, 1, 0), (7, 'OBJECT', 'Level 4', 0, 6, 1, 0)");
            using (var form = new Form())
            {
                var tree = new TreeControl { Type = TreeControl.eTreeType.ConfTree, TreeDM = dm };
                form.Controls.Add(tree);
                form.Show();
                tree.LoadTree("0", false, null);
                tree.SelectedNode = tree.Nodes.Find("6", true)[0];
                for (int i = 0; i < 20; i++)
                    Application.DoEvents();
                Assert.Equal("6", tree.SelectedNode.Name);
                Assert.Same(tree.SchemeTree, tree.SelectedNode.TreeView);
                Assert.Equal(new[] { "Level 4" }, Children(tree.Nodes, "6"));
            }
        }

        [Fact]
        public void FeederEditorAddsAFeederWithItsParametersAndRefusesAnEmptyName()
        {
            using (var frm = new addFider(dm, addMode.addNew, 0, 1, 1))
            {
                frm.Show();
                Field<TextBox>(frm, "edName").Text = "";
                Call(frm, "btnOK_Click", frm, EventArgs.Empty);
                Assert.Equal(0, dm.GetNumber("select count(*) from t_fiders where namefider = ''"));

                Field<TextBox>(frm, "edName").Text = "New feeder";
                Call(frm, "btnOK_Click", frm, EventArgs.Empty);
                Assert.Equal(DialogResult.OK, frm.DialogResult);
                int id = frm.FiderId;
                Assert.Equal("New feeder", dm.GetString("select namefider from t_fiders where idfiders = {0}", id));
                Assert.Equal(1, dm.GetNumber("select parentref from t_conftree where typedenom = 'FIDER' and objref = {0}", id));
                Assert.Equal("1001", dm.GetString("select val from t_fidersparam where idfiders = {0} and paramname = 'ZONE_SUT'", id));
                Assert.Equal(1, dm.GetNumber("select count(*) from t_fiderskoef where idfiders = {0} and dtend is null", id));
            }
        }

        [Fact]
        public void GroupMemberKeepsDirectionAndSignAndTheSignIsMultipliedIntoParentGroups()
        {
            dm.ExecCommand("insert into gr_descr (idgr, namegr) values (1, 'Parent'), (2, 'Child')");
            dm.ExecCommand("insert into gr_tree (parentref, sonref, znak) values (1, 2, -1)");
            using (var frm = new addGroupFider(dm, 2, 0, 0))
            {
                frm.Show();
                LoadSelectFidersTree2.SetCheckedFiders(frm.Tree.SchemeTree, "1");
                Field<RadioButton>(frm, "rbA_m").Checked = true;
                Field<RadioButton>(frm, "rbM").Checked = true;
                Assert.Equal(2, frm.SelectedDr);
                Assert.Equal('-', frm.SelectedSign);
                Call(frm, "btOK_Click", frm, EventArgs.Empty);
            }
            Assert.Equal("2|-1", dm.GetString("select dr || '|' || znak from gr_sostav where idgr = 2 and idfiders = 1 and parentref = -1"));
            // A "-" member under a "-" link counts "+" in the parent group.
            Assert.Equal("2|1", dm.GetString("select dr || '|' || znak from gr_sostav where idgr = 1 and idfiders = 1 and parentref = 2"));
        }

        [Fact]
        public void EditingAGroupMemberLeavesTheSameFeedersRowThroughASubgroup()
        {
            dm.ExecCommand("insert into gr_descr (idgr, namegr) values (1, 'Parent'), (2, 'Child')");
            dm.ExecCommand("insert into gr_tree (parentref, sonref, znak) values (1, 2, 1)");
            dm.ExecCommand("insert into gr_sostav (idgr, idfiders, dr, znak, parentref) values (1, 1, 1, 1, -1), (1, 1, 1, 1, 2), (2, 1, 1, 1, -1)");
            using (var frm = new editGroupFider(dm, 1, 1, 1, 1, 1, 0))
            {
                frm.Show();
                Field<RadioButton>(frm, "rbA_m").Checked = true;
                Call(frm, "btOK_Click", frm, EventArgs.Empty);
            }
            Assert.Equal("2|1", dm.GetString("select dr || '|' || znak from gr_sostav where idgr = 1 and idfiders = 1 and parentref = -1"));
            Assert.Equal("1|1", dm.GetString("select dr || '|' || znak from gr_sostav where idgr = 1 and idfiders = 1 and parentref = 2"));
        }

        [Fact]
        public void MeterStartValueIsWrittenAsReadingAndMeterParameter()
        {
            var meter = new DBMeter(dm, 1, 1);
            DateTime dt = DateTime.Today.AddDays(-10);
            meter.SetStartValue(dt, DateTime.MinValue, new List<Autoread> { new Autoread { dr = 1, zn = 0, val = "1234.5" } });
            Assert.Equal(1234.5, dm.GetDouble("select zn1 from d_autoread where idfiders = 1 and dr = 1 and rcode = {0}", (int)MainVar.Rcode.StartVal));
            Assert.Equal("1234.5", dm.GetString("select val from t_schetparam where idschet = 1 and paramname = 'VAL_POKAZ_START1'"));
        }

        [Fact]
        public void MeterStartAndEndValuesTypedWithADecimalCommaAreStoredWhole()
        {
            var meter = new DBMeter(dm, 1, 1);
            DateTime dt = DateTime.Today.AddDays(-10);
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("ru-RU");
            try
            {
                meter.SetStartValue(dt, DateTime.MinValue, new List<Autoread> { new Autoread { dr = 1, zn = 0, val = "1234,5" } });
                meter.SetEndValue(dt.AddDays(5), DateTime.MinValue, new List<Autoread> { new Autoread { dr = 1, zn = 0, val = "1300,25" } });
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
            Assert.Equal(1234.5, dm.GetDouble("select zn1 from d_autoread where idfiders = 1 and dr = 1 and rcode = {0}", (int)MainVar.Rcode.StartVal));
            Assert.Equal(1300.25, dm.GetDouble("select zn1 from d_autoread where idfiders = 1 and dr = 1 and rcode = {0}", (int)MainVar.Rcode.EndVal));
        }

        [Fact]
        public void MeterReadParametersAreSavedAndReadBack()
        {
            new ExtMeterParam(dm) { IdSchet = 1, IdPort = 0, IdTable = 2, Active = true, Deep = 10 }.CommitUpdate();
            ExtMeterParam saved = ExtMeterParam.GetParams(dm, 3, 1).Single();
            Assert.Equal(new object[] { 3, 2, true, 10 }, new object[] { saved.IdPort, saved.IdTable, saved.Active, saved.Deep });
        }

        [Fact]
        public void NodeParametersOfTheNodeTypeAreSavedAndReadBack()
        {
            dm.ExecCommand("insert into sp_typenodeparam (idparam, paramdenom, paramtype, nameparam, defval) values (1, 'ADDRESS', 'STR', 'Address', '-')");
            dm.ExecCommand("insert into sp_typenodeparamset values ('FIDER', 'ADDRESS')");
            var p = new AddNodeParams { Dm = dm, NodeId = 2, TypeDenom = "FIDER", EtypeParam = "1" };
            p.LoadParams();
            var grid = (DataGridView)p.Controls[0];
            ((DataTable)grid.DataSource).Rows[0]["paramval"] = "Main street 1";
            p.DeleteParams();
            Assert.True(p.SaveParams());
            var again = new AddNodeParams { Dm = dm, NodeId = 2, TypeDenom = "FIDER", EtypeParam = "1" };
            again.LoadParams();
            Assert.Equal("Main street 1", ((DataTable)((DataGridView)again.Controls[0]).DataSource).Rows[0]["paramval"]);
        }

        [Fact]
        public void NodeParameterTypeStoresItsSqlAsTypedWithAnEmptyStringLiteral()
        {
            const string sql = "select idnode, nodename from t_conftree where nodename <> ''";
            using (var voc = new VocTypeNodeParam(false, false))
            {
                voc.Show();
                voc.NewRow();
                voc.VocGrd.EndEdit();
                DataRow row = ((DataRowView)voc.VocGrd.CurrentRow.DataBoundItem).Row;
                row["paramdenom"] = "KIND";
                row["paramtype"] = "VOC";
                row["nameparam"] = "Kind";
                row["vocsql"] = sql;
                row["valsql"] = "";
                row["defval"] = "";
                row["withhistory"] = false;
                voc.PostEdit();
            }
            Assert.Equal(sql, dm.GetString("select vocsql from sp_typenodeparam where paramdenom = 'KIND'"));
        }

        [Fact]
        public void DeletingAllMeterDataKeepsWhatCameBeforeTheMeterAndItsStartAndEndReadings()
        {
            DateTime start = DateTime.Today.AddMonths(-2);
            dm.ExecCommand("insert into d_gr (idfiders, dt, ind, val, rcode, dr) values (1, {0}, 1, 5, 100, 1), (1, {1}, 1, 6, 100, 1)",
                MainVar.DateToDateFormat(start.AddDays(-1)), MainVar.DateToDateFormat(start.AddDays(3)));
            dm.ExecCommand("insert into d_autoread (idfiders, dt, dr, zn1, rcode) values (1, {0}, 1, 10, 100), (1, {1}, 1, 9, 211)",
                MainVar.DateToDateFormat(start.AddDays(5)), MainVar.DateToDateFormat(start.AddDays(1)));
            using (var frm = new delMeterDataF(dm, 1, 1))
            {
                frm.Show();
                Field<CheckBox>(frm, "cbGr").Checked = true;
                Field<CheckBox>(frm, "cbAutoread").Checked = true;
                frm.DellAllMeterData();
            }
            Assert.Equal(1, dm.GetNumber("select count(*) from d_gr where idfiders = 1"));
            Assert.Equal(1, dm.GetNumber("select count(*) from d_gr where idfiders = 1 and dt < {0}", MainVar.DateToDateFormat(start)));
            Assert.Equal(211, dm.GetNumber("select rcode from d_autoread where idfiders = 1"));
        }

        [Fact]
        public void DeletingAllCalculatedDataDeletesItsReadingsToo()
        {
            DateTime day = DateTime.Today.AddDays(-5);
            dm.ExecCommand("insert into d_gr30 (idfiders, dt, ind, val, real_val, rcode, dr, h25) values (1, {0}, 1, 1, 1, 100, 1, 0)", MainVar.DateToDateFormat(day));
            dm.ExecCommand("insert into d_autoread (idfiders, dt, dr, zn1, rcode) values (1, {0}, 1, 10, 100)", MainVar.DateToDateFormat(day.AddDays(1)));
            using (var frm = new delCalcDataF(dm, 1))
            {
                frm.Show();
                Field<CheckBox>(frm, "cbAllData").Checked = true;
                frm.DellAllMeterData();
            }
            Assert.Equal(0, dm.GetNumber("select count(*) from d_gr30 where idfiders = 1"));
            Assert.Equal(0, dm.GetNumber("select count(*) from d_autoread where idfiders = 1"));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AFailedDeletionOfDataIsShownAsAnError(bool meter)
        {
            dm.ExecCommand("alter table d_log rename to d_log_gone");
            var shown = new List<string>();
            Form frm = meter ? (Form)new delMeterDataF(dm, 1, 1) : new delCalcDataF(dm, 1);
            // Closes the box the deletion shows and keeps its title.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f != frm);
                if (box != null)
                {
                    shown.Add(box.Text);
                    box.Close();
                }
            };
            timer.Start();
            using (timer)
            using (frm)
            {
                frm.Show();
                Call(frm, "DellAllMeterData");
            }
            Assert.Equal(new[] { ARM.Properties.CommonResource.cError }, shown);
        }

        [Fact]
        public void DataDeletionNamesTheMeterByTheSubtypeOfItsTypeInTheInstallData()
        {
            dm.ExecCommand("update t_schet set idtypeschet = 167, idsubtypeschet = 167 where idschet = 1");
            using (var frm = new delMeterDataF(dm, 1, 1))
                Assert.Equal("GAMA_G1M (100)", Field<TextBox>(frm, "txtMeter").Text);
        }

        [Fact]
        public void FeederSummaryShowsTheMeterAndThePathsOfThePortAndTheLayout()
        {
            dm.ExecCommand("insert into t_reqtree values (1, 'FOLDER', 'Polling', 0, 0, 1), (2, 'PORT', 'COM1', 1, 1, 1)");
            dm.ExecCommand("insert into t_ports (idports, nameports) values (1, 'COM1')");
            dm.ExecCommand("insert into t_portdescr values (1, 1)");
            dm.ExecCommand("insert into ms_tasks (idtask, taskname) values (1, 'Daily')");
            dm.ExecCommand("insert into t_mailertree values (1, 'Layouts', 0, 0, 1), (2, 'Daily', 1, 1, 1)");
            dm.ExecCommand("insert into ms_mailfiders (idtask, subelement_id, codeinmaket) values (1, 1, 'A')");
            using (var frm = new Common.FiderSummary(dm, 1))
            {
                frm.Show();
                Assert.Equal("B feeder (100)", Field<Label>(frm, "lblFiderName").Text);
                Assert.Equal("Polling", Field<DataGridView>(frm, "grdReqPoints").Rows[0].Cells["colReqPointPath"].Value);
                Assert.Equal("Layouts", Field<DataGridView>(frm, "grdMakets").Rows[0].Cells["colMaketPath"].Value);
            }
        }

        [Fact]
        public void PeriodWindowScaledMovesAndWidensItsTimePickersAndKeepsTheirHeight()
        {
            using (var frm = new SelectPeriod(DateTime.Today.AddDays(-7), DateTime.Today))
            {
                frm.Show();
                var time = Field<SelectTime>(frm, "selectTimeEnd");
                var date = Field<Control>(frm, "dtEnd");
                int gap = time.Left - date.Left, width = time.Width;

                frm.Scale(new System.Drawing.SizeF(2f, 2f));

                Assert.Equal(2 * gap, time.Left - date.Left);
                Assert.Equal(2 * width, time.Width);
                Assert.Equal(21, time.Height);
            }
        }

        [Fact]
        public void DataModuleGivesZeroForNoFloatReportsAFailedCountAndKeepsItsOwnTimeout()
        {
            Assert.Equal(0, dm.GetFloat("select 1.5 where false"));
            Assert.Throws<Exception>(() => dm.GetNumberBis("select no_such_column from t_fiders", false));
            int timeout = MainVar.CommandTimeout;
            MainVar.CommandTimeout = 1;
            var slow = new DM(10);
            try
            {
                Assert.True(slow.Connect());
                Assert.True(slow.ExecCommandNE("select pg_sleep(2)"));
            }
            finally
            {
                MainVar.CommandTimeout = timeout;
                slow.Disconnect();
            }
        }

        [Theory]
        [InlineData("", true)]
        [InlineData("10YDE-VE-------2", true)]
        [InlineData("10YDE-VE-------3", false)]
        [InlineData("10yde-ve-------2", false)]
        [InlineData("10YDE-VE------2", false)]
        public void EicCodeCheckCharacter(string code, bool ok)
        {
            Assert.Equal(ok, MainVar.IsEICCodeOK(code));
        }

        [Fact]
        public void ModbusScriptPortTakesOddParityAndTwoStopBits()
        {
            var mb = new ScriptModbus();
            // No such port here: the settings are made before the port is opened.
            Assert.False(mb.ScriptModbusOpen("/tmp/no-such-modbus-port:9600:8O2"));
            Assert.Equal(System.IO.Ports.Parity.Odd, mb.sp.Parity);
            Assert.Equal(System.IO.Ports.StopBits.Two, mb.sp.StopBits);
        }
    }
}
