using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ARM;
using Tests.Shared;
using Xunit;
using static Tests.Shared.Reflect;

namespace ARM.Tests
{
    /// <summary>
    /// A database made by the install scripts with a counterparty (node 101, FIRMA) whose two points
    /// hang on a concentrator (point 203, port on localhost) with their smart meters (LN7001, LN7002).
    /// </summary>
    public class CardDb : IDisposable
    {
        public readonly DM Dm;
        public readonly string Name = "ectest_card_" + Process.GetCurrentProcess().Id;
        public readonly int Port;

        public CardDb()
        {
            MainVar.isService = true;
            Dm = TestDb.Create(Name);
            var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            l.Start();
            Port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            TestDb.Execute(Name, @"
INSERT INTO sp_typenode (typedenom, typename, parenttype) SELECT 'OBJECT', 'Object', '0' WHERE NOT EXISTS (SELECT 1 FROM sp_typenode WHERE typedenom = 'OBJECT');
INSERT INTO t_conftree (idnode, typedenom, nodename, objref, parentref, sortnum, etype) VALUES
 (100, 'OBJECT', 'District 1', 0, 0, 1, 1), (101, 'FIRMA', 'Sunny Bakery', 0, 100, 1, 1),
 (102, 'FIDER', 'Bakery shop', 201, 101, 1, 1), (103, 'FIDER', 'Bakery workshop', 202, 101, 2, 1), (104, 'FIDER', 'Concentrator 1', 203, 100, 2, 1);
INSERT INTO t_fiders (idfiders, idobjects, idtypefider, namefider, etype, idtypecalc, eiccode) VALUES
 (201, 100, 10, 'Bakery shop', 1, 10, '62Z0000000000201'), (202, 100, 10, 'Bakery workshop', 1, 10, '62Z0000000000202'), (203, 100, 10, 'Concentrator 1', 1, 10, NULL);
INSERT INTO t_schet (idschet, idfiders, idtypeschet, idgrcom, serial, dt_start, isactive) VALUES (301, 201, 1, 1, 7001, '2026-01-01', 1), (302, 202, 1, 1, 7002, '2026-01-01', 1), (303, 203, 143, 1, 5001, '2026-01-01', 1);
INSERT INTO t_schetparam (idschet, paramname, val) VALUES (301, 'LN', 'LN7001'), (302, 'LN', 'LN7002');
INSERT INTO t_ports (idports, nameports, idtypeport, ipadres, ipport, active, readtm) VALUES (10, 'Concentrator 1', 2, 'localhost', " + Port + @", 1, 30000);
INSERT INTO t_portdescr (idports, idfiders) VALUES (10, 203);
INSERT INTO t_fiderlink (idmaster, idslave) VALUES (203, 201), (203, 202);
INSERT INTO ibs_company (idcomp, namecomp, descr, typecomp) VALUES (2, 'Regional Grid Operator', 'Distribution system operator', 2);
INSERT INTO ms_maket (idmaket, maketname) VALUES (901, 'Advance bill');
INSERT INTO t_nodeparam (idnode, paramdenom, paramval, dateval) VALUES
 (101, 'IBS_FULL_NAME', 'Sunny Bakery LLC', '2026-01-01'), (101, 'IBS_FULL_NAME', 'Sunny Bakery Limited', '2026-06-01'),
 (101, 'IBS_EDRPOU', '12345678', '2026-01-01'), (101, 'IBS_NDOG', 'SB-2026', '2026-01-01'), (101, 'IBS_DDOG', '15.01.2026', '2026-01-01'),
 (101, 'IBS_DBEG_DOG', '01.03.2026', '2026-01-01'), (101, 'IBS_DEND_DOG', '31.12.2026', '2026-01-01'), (101, 'IBS_OPERATOR', '2', '2026-01-01'),
 (101, 'IBS_ONPOST', '1', '2026-01-01');");
            MainVar.SetDecSeparator(".");
            Config.Instance.saveWins = false;
        }

        public void Dispose()
        {
            Dm.Disconnect();
            TestDb.Drop(Name);
        }
    }

    /// <summary>
    /// The counterparty card (shown, edited and saved as dated rows, its pickers, flags, spreadsheet,
    /// contract and sections) and the bulk meter operations (tasks with their meters, a run against the
    /// concentrator stand-in with the results and thresholds written back, the re-check of a failed
    /// task, the right to confirm).
    /// </summary>
    public class CardAndMassTests : IClassFixture<CardDb>
    {
        private readonly CardDb db;
        private readonly DM dm;

        public CardAndMassTests(CardDb db)
        {
            this.db = db;
            dm = db.Dm;
            MainVar.UserInfo = new sUserInfo { userId = 1, FuncList = "10,11,20,21,22" };
        }

        private static void Handle(object target, string handler)
        {
            Call(target, handler, null, EventArgs.Empty);
        }

        /// <summary>Runs open; the modal window it shows (a question, a picker) gets answer.</summary>
        private static void Answer(Action open, Action<Form> answer)
        {
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form f = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Modal);
                if (f == null)
                    return;
                timer.Stop();
                answer(f);
            };
            timer.Start();
            try
            {
                open();
            }
            finally
            {
                timer.Dispose();
            }
        }

        /// <summary>The question is answered (a modal window closes with its result).</summary>
        private static void Click(Form dialog, DialogResult result)
        {
            dialog.DialogResult = result;
        }

        private string Param(string denom)
        {
            return dm.GetStringNE("select paramval from t_nodeparam np where idnode = 101 and paramdenom = '{0}' and dateval = (select max(dateval) from t_nodeparam where idnode = 101 and paramdenom = np.paramdenom)", denom);
        }

        /// <summary>The view window with the counterparty selected: its card.</summary>
        private fViewVocFirm OpenCard(out fView view)
        {
            view = new fView(dm, null);
            fViewVocFirm card = Field<fViewVocFirm>(view, "card");
            view.selNode = new ViewTreeNode { Name = "101", Text = "Sunny Bakery", TypeDenom = "FIRMA" };
            view.selNodeType = "FIRMA";
            view.isFirma = true;
            card.RefreshTextData();
            return card;
        }

        [Fact]
        public void TheCardShowsTheNewestValuesAndSavesAChangeFromTheContractStart()
        {
            fView view;
            fViewVocFirm card = OpenCard(out view);
            using (view)
            {
                Assert.Equal("Sunny Bakery Limited", Field<TextBox>(card, "tbF1").Text);
                Assert.Equal("Regional Grid Operator", Field<TextBox>(card, "tbF15").Text);
                Handle(card, "btEdit_Click");
                var name = Field<TextBox>(card, "tbF1");
                Handle(card, "tbF1_Enter");
                name.Text = "Sunny Bakery Ltd.";
                Handle(card, "tbF1_Leave");
                Answer(() => Handle(card, "btSave_Click"), f => Click(f, DialogResult.Yes));
            }
            // Saved from the contract start (1 March): the June value after it goes, January's stays.
            Assert.Equal(new[] { "2026-01-01 Sunny Bakery LLC", "2026-03-01 Sunny Bakery Ltd." },
                dm.ExecQry("select to_char(dateval, 'YYYY-MM-DD') || ' ' || paramval from t_nodeparam where idnode = 101 and paramdenom = 'IBS_FULL_NAME' order by dateval")
                    .Rows.Cast<System.Data.DataRow>().Select(r => r[0].ToString()));
        }

        [Fact]
        public void CancelDropsTheChangesAndThePostFlagOffIsStoredAsTwo()
        {
            fView view;
            fViewVocFirm card = OpenCard(out view);
            using (view)
            {
                Handle(card, "btEdit_Click");
                Field<TextBox>(card, "tbF2").Text = "changed";
                Handle(card, "tbF2_Leave");
                Handle(card, "btCancel_Click");
                Assert.Equal("", Field<TextBox>(card, "tbF2").Text);

                Handle(card, "btEdit_Click");
                Field<CheckBox>(card, "cbPost").Checked = false;
                Field<CheckBox>(card, "cbSend").Checked = true;
                Answer(() => Handle(card, "btSave_Click"), f => Click(f, DialogResult.Yes));
            }
            Assert.Equal("", Param("IBS_POST_ADR"));
            Assert.Equal("2", Param("IBS_ONPOST"));
            Assert.Equal("1", Param("IBS_SENDMES"));
        }

        [Fact]
        public void ATemplateIsPickedFromTheLayouts()
        {
            fView view;
            fViewVocFirm card = OpenCard(out view);
            using (view)
            {
                Handle(card, "btEdit_Click");
                Answer(() => Handle(card, "btS1_Click"), f =>
                {
                    var voc = (Vocab)f;
                    voc.VocGrd.CurrentCell = voc.VocGrd.Rows.Cast<DataGridViewRow>().First(r => r.Cells[1].Value.ToString() == "Advance bill").Cells[1];
                    voc.ChooseRow();
                });
                Assert.Equal("Advance bill", Field<TextBox>(card, "tbS1").Text);
                Assert.Equal("901", Field<Dictionary<string, string>>(card, "changeParam")["IBS_BA1"]);
                Handle(card, "btCancel_Click");
            }
        }

        [Fact]
        public void TheCardGoesToASpreadsheetAndAContractIsMadeFromTheTemplate()
        {
            string dir = Path.Combine(Path.GetTempPath(), db.Name);
            Directory.CreateDirectory(dir);
            Config.Instance.pathXLS_FIRMA = dir;
            string template = Path.Combine(TestDb.OutDir, "Reports", "Templates", "Договор.doc");
            dm.ExecCommand("insert into t_nodeparam (idnode, paramdenom, paramval, dateval) values (101, 'IBS_D', '{0}', '2026-01-01')", template);
            string contract = Path.Combine(Path.GetTempPath(), "Договор.docx");
            File.Delete(contract);
            fView view;
            fViewVocFirm card = OpenCard(out view);
            using (view)
            {
                Answer(() => Handle(card, "btExcel_Click"), f => Click(f, DialogResult.OK));
                Assert.True(File.Exists(Path.Combine(dir, "SB-2026.xls")));
                Handle(card, "btDog_Click");
            }
            string text;
            using (FileStream fs = File.OpenRead(contract))
                text = string.Join("\n", new NPOI.XWPF.UserModel.XWPFDocument(fs).Paragraphs.Select(p => p.Text));
            Assert.Contains("SUPPLY CONTRACT No SB-2026", text);
            Assert.Contains("from 01.03.2026 to 31.12.2026 inclusive", text);
            Assert.Contains("Regional Grid Operator (Distribution system operator)", text);
        }

        [Fact]
        public void ACollapsedSectionIsKeptInTheConfig()
        {
            fView view;
            fViewVocFirm card = OpenCard(out view);
            using (view)
            {
                var bank = Field<ComponentFactory.Krypton.Toolkit.KryptonHeaderGroup>(card, "hgBank");
                bank.Collapsed = true;
                Call(card, "btUpPidp_Click", Field<object>(card, "btUpBank"), null);
                Assert.Equal(22, bank.Height);
                Assert.True(Config.Instance.hgBankCollaps);
                bank.Collapsed = false;
                Call(card, "btUpPidp_Click", Field<object>(card, "btUpBank"), null);
                Assert.False(Config.Instance.hgBankCollaps);
            }
        }

        /// <summary>A task made in its window (TaskF) from EIC codes.</summary>
        private cMassTask NewTask(eTaskType type, string codes, Action<TaskF> set = null)
        {
            using (var f = new TaskF(dm, -1, null, false))
            {
                Field<TextBox>(f, "tbName").Text = type + " task";
                Field<ComboBox>(f, "cbType").SelectedValue = type;
                Field<TextBox>(f, "tbEic").Text = codes;
                set?.Invoke(f);
                Call(f, "Save");
                return f.GetTask();
            }
        }

        [Fact]
        public void ATaskTakesTheMetersOfItsCodesUnderTheirConcentratorAndEditingDropsACode()
        {
            cMassTask task = NewTask(eTaskType.GetRelay, "62Z0000000000201\r\n62Z0000000000202 62Z9999999999999");
            Assert.Equal("201 203,202 203", dm.GetStrObjectList("select idf || ' ' || iddcu from t_MassFiders where idTask = {0} order by idf", task.id));
            Assert.Equal("203", dm.GetStrObjectList("select iddcu from t_MassDCU where idTask = {0}", task.id));
            using (var f = new TaskF(dm, task.id, task, false))
            {
                Field<TextBox>(f, "tbEic").Text = "62Z0000000000202";
                Call(f, "Save");
            }
            Assert.Equal("202", dm.GetStrObjectList("select idf from t_MassFiders where idTask = {0}", task.id));
            // A point picked in the tree joins the task under its concentrator, once.
            TaskF.AddMeters(dm, task.id, new[] { "201", "201" });
            Assert.Equal("201 203,202 203", dm.GetStrObjectList("select idf || ' ' || iddcu from t_MassFiders where idTask = {0} order by idf", task.id));
            // The meter picked in the bulk operations window is deleted from the task.
            using (var form = new MassOperationsF(dm))
            {
                form.Show();
                var tasks = Field<DataGridView>(form, "grTasks");
                tasks.CurrentCell = tasks.Rows.Cast<DataGridViewRow>().First(r => Convert.ToInt32(r.Cells[0].Value) == task.id).Cells["fNameTask"];
                var meters = Field<DataGridView>(form, "grMeters");
                meters.CurrentCell = meters.Rows.Cast<DataGridViewRow>().First(r => Convert.ToInt32(r.Cells["fidF"].Value) == 201).Cells["fSerial"];
                Answer(() => Handle(form, "btDelMeter_Click"), f => Click(f, DialogResult.Yes));
            }
            Assert.Equal("202 203", dm.GetStrObjectList("select idf || ' ' || iddcu from t_MassFiders where idTask = {0} order by idf", task.id));
        }

        /// <summary>The concentrator stand-in on the port of the check data, with its meters.</summary>
        private Process StartDcu(params string[] meters)
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs")))
                dir = dir.Parent;
            var p = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(dir.FullName, "stubs", "WelberoDcu", "bin", "Debug", "WelberoDcu.exe") + "\" " + db.Port + " " + string.Join(" ", meters))
            { UseShellExecute = false, RedirectStandardOutput = true });
            p.StandardOutput.ReadLine();
            return p;
        }

        private static void Stop(Process p)
        {
            p.Kill();
            p.WaitForExit();
        }

        /// <summary>Runs the task on the bulk operations window's thread, as its confirmation does.</summary>
        private void Run(MassOperationsF form, cMassTask task)
        {
            task.dm = dm;
            task.dcuList = (List<cMassDCU>)Call(form, "getDCUList", task.id);
            Call(form, "ThreadFunc", task);
        }

        [Fact]
        public void ARelayTaskSwitchesTheMetersOnTheConcentratorAndWritesTheirResults()
        {
            cMassTask task = NewTask(eTaskType.SetRelay, "62Z0000000000201 62Z0000000000202",
                f => Field<ComboBox>(f, "cbRelayState").SelectedValue = ClientAPI.cDisconnected);
            Process dcu = StartDcu("LN7001", "LN7002=noanswer");
            try
            {
                using (var form = new MassOperationsF(dm))
                    Run(form, task);
            }
            finally
            {
                Stop(dcu);
            }
            Assert.Equal((int)eTaskState.Done, dm.GetNumber("select state from t_MassTasks where idTask = {0}", task.id));
            Assert.Equal("completed;ln=LN7001;state=completed;ostate=disconnected;cstate=disconnected;cmode=4;bostate=connected;bcstate=connected;bcmode=4",
                dm.GetStringNE("select status || ';' || data from t_MassFiders where idTask = {0} and idF = 201", task.id));
            Assert.Equal("finished with error;meter does not answer", dm.GetStringNE("select status || ';' || error from t_MassFiders where idTask = {0} and idF = 202", task.id));
        }

        [Fact]
        public void AReadThresholdIsWrittenToTheMetersNode()
        {
            cMassTask task = NewTask(eTaskType.GetThreshold, "62Z0000000000202");
            Process dcu = StartDcu("LN7001", "LN7002");
            try
            {
                using (var form = new MassOperationsF(dm))
                    Run(form, task);
            }
            finally
            {
                Stop(dcu);
            }
            Assert.Equal("completed", dm.GetStringNE("select status from t_MassFiders where idTask = {0}", task.id));
            Assert.Equal("10000", dm.GetStringNE("select paramval from t_nodeparam where idnode = 103 and paramdenom = 'Threshold'"));
        }

        [Fact]
        public void ATaskThatFailedOnTheConcentratorRunsAgainOnTheTimer()
        {
            cMassTask task = NewTask(eTaskType.GetRelay, "62Z0000000000201");
            using (var form = new MassOperationsF(dm))
            {
                task.dm = dm;
                task.dcuList = (List<cMassDCU>)Call(form, "getDCUList", task.id);
                task.autoCheckInterval = 0;
                Config.Instance.AutoCheckIntervalForFailTasksMin = 0;
                // No concentrator answers: the run ends with its error and waits for the re-check.
                Call(form, "RunMassTask", task);
                Action tick = () => Call(form, "taskTimer_Tick", null, EventArgs.Empty);
                Action wait = () => { while (task.thread != null && task.thread.IsAlive) System.Threading.Thread.Sleep(100); };
                tick();
                wait();
                tick();
                Assert.Equal((int)eTaskState.DoneWithError, dm.GetNumber("select state from t_MassTasks where idTask = {0}", task.id));
                Assert.Contains(task, Field<List<cMassTask>>(form, "autoTasksList"));
                Process dcu = StartDcu("LN7001");
                try
                {
                    tick();
                    wait();
                }
                finally
                {
                    Stop(dcu);
                }
                Field<List<cMassTask>>(form, "autoTasksList").Clear();
                Field<List<cMassTask>>(form, "tasksList").Clear();
            }
            // Done, and no error told.
            Assert.Equal((int)eTaskState.Done + " ", dm.GetStringNE("select state || ' ' || coalesce(info, '') from t_MassTasks where idTask = {0}", task.id));
            Assert.Equal("completed", dm.GetStringNE("select status from t_MassFiders where idTask = {0}", task.id));
        }

        /// <summary>The bulk operations window of a user of these rights: the task's confirmation is open to him.</summary>
        private bool ConfirmEnabled(cMassTask task, string funcList)
        {
            MainVar.UserInfo = new sUserInfo { userId = 2, FuncList = funcList };
            using (var form = new MassOperationsF(dm))
            {
                form.Show();
                Application.DoEvents();
                var grid = Field<DataGridView>(form, "grTasks");
                DataGridViewRow row = grid.Rows.Cast<DataGridViewRow>().First(r => Convert.ToInt32(r.Cells[0].Value) == task.id);
                grid.CurrentCell = row.Cells["fNameTask"];
                Application.DoEvents();
                Call(form, "refreshButtons", (int?)row.Index);
                return Field<ToolStripButton>(form, "btConfirm").Enabled;
            }
        }

        [Fact]
        public void TheRightToConfirmIsTheRolesFunction()
        {
            string name;
            Assert.True(new sUserInfo { FuncList = "21,22" }.IsFuncAllowed(dm, UserFunctions.MassTaskConfirm, out name));
            Assert.Equal("Confirm and run bulk tasks", name);
            Assert.False(new sUserInfo { FuncList = "21" }.IsFuncAllowed(dm, UserFunctions.MassTaskConfirm, out name));

            cMassTask task = NewTask(eTaskType.SetRelay, "62Z0000000000201");
            Assert.False(ConfirmEnabled(task, "21"));
            Assert.True(ConfirmEnabled(task, "21,22"));
        }
    }
}
