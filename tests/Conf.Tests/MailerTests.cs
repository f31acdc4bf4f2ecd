using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ARM;
using Mailer;
using Tests.Shared;
using Xunit;

namespace Conf.Tests
{
    /// <summary>The Mailer window of Conf: its trees of tasks and transports, a transport made and a test mail sent through it, a task copied and deleted.</summary>
    [Collection("db")]
    public class MailerTests : IDisposable
    {
        private readonly DM dm;
        private readonly Makets form;

        public MailerTests()
        {
            MainVar.isService = true;
            dm = TestDb.Create("ectest_mailer");
            MainVar.SetDecSeparator(".");
            dm.ExecCommand("insert into t_fiders (idfiders, namefider, idtypefider) values (1, 'Feeder 1', 10)");
            dm.ExecCommand("insert into t_conftree values (2, 'FIDER', 'Feeder 1', 1, 0, 1, 1)");
            dm.ExecCommand("insert into ms_transport (idtransport, transportname, direction, transport_type) values (1, 'Folder out', 'O', 3)");
            dm.ExecCommand("insert into t_mailertree (idnode, namenode, objref, parentref, sortnum) values (1, 'Daily', 0, 0, 1)");
            dm.ExecCommand("insert into ms_tasks (idtask, idmaket, idtransport, taskname, filemask, combine_bitmap, date_mask, number_mask, decimal_separator, zero_value) values (1, 30817, 1, 'Balance 30817', '30817_<yyyyMMdd>.txt', 1, 'yyMMdd', '0.000', '.', '0')");
            dm.ExecCommand("insert into t_mailertree (idnode, namenode, objref, parentref, sortnum) values (2, 'Balance 30817', 1, 1, 1)");
            dm.ExecCommand("insert into ms_mailfiders (idtask, subelement_id, subelement_type, codeinmaket, sortnum) values (1, 1, 'F', '101', 1)");
            form = new Makets(dm);
            form.Show();
            Application.DoEvents();
        }

        public void Dispose()
        {
            form.Close();
            dm.Disconnect();
        }

        private T Field<T>(string name)
        {
            return (T)typeof(Makets).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(form);
        }

        private object Call(string method, params object[] args)
        {
            return typeof(Makets).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, args);
        }

        [Fact]
        public void TaskTree_FoldersHoldTheirTasks_CopyAndDelete()
        {
            var tree = Field<TreeView>("tvMakets");
            var folder = tree.Nodes.Find("1", true).Cast<MaketTreeNode>().Single(n => n.IsDir);
            Assert.Equal("Daily", folder.Text);
            Assert.Equal(new[] { "Balance 30817" }, folder.Nodes.Cast<TreeNode>().Select(n => n.Text));

            tree.SelectedNode = folder;
            var grid = Field<DataGridView>("GrdMakets");
            Assert.Equal(1, grid.Rows.Count);
            grid.CurrentCell = grid.Rows[0].Cells["taskname"];
            int copy = (int)Call("CopyTask", false);
            Assert.Equal(2, dm.GetNumber("select count(*) from ms_tasks where taskname = 'Balance 30817'"));
            Assert.Equal(1, dm.GetNumber("select count(*) from ms_mailfiders where idtask = {0} and codeinmaket = '101'", copy));
            Assert.Equal(1, dm.GetNumber("select parentref from t_mailertree where objref = {0}", copy));

            Assert.True((bool)Call("DeleteTask", copy));
            Assert.Equal(0, dm.GetNumber("select count(*) from ms_tasks where idtask = {0}", copy));
            Assert.Equal(0, dm.GetNumber("select count(*) from t_mailertree where objref = {0}", copy));
        }

        [Fact]
        public void CodeInLayout_TakenByAnotherObject_IsRejectedAndTheCellKeepsTheOldCode()
        {
            dm.ExecCommand("insert into t_fiders (idfiders, namefider, idtypefider) values (2, 'Feeder 2', 10)");
            dm.ExecCommand("insert into ms_mailfiders (idtask, subelement_id, subelement_type, codeinmaket, sortnum) values (1, 2, 'F', '102', 2)");
            // A receiving task refuses the code without a question.
            dm.ExecCommand("update ms_transport set direction = 'I' where idtransport = 1");
            var tree = Field<TreeView>("tvMakets");
            tree.SelectedNode = tree.Nodes.Find("1", true).Cast<MaketTreeNode>().Single(n => n.IsDir);
            var makets = Field<DataGridView>("GrdMakets");
            makets.CurrentCell = makets.Rows[0].Cells["taskname"];
            Assert.Equal("I", makets.Rows[0].Cells["direction"].Value);
            Call("LoadObjectsGrid");
            var grid = Field<DataGridView>("GrdObjects");
            DataGridViewCell cell = grid.Rows[0].Cells["colCodeInMaket"];
            grid.CurrentCell = cell;
            // The mail data layer keeps the connection of the test that made it first.
            DM mailDm = Common.dbManager.dm;
            Common.dbManager.dm = dm;
            try
            {
                grid.BeginEdit(true);
                grid.EditingControl.Text = "102";

                grid.EndEdit();
            }
            finally
            {
                Common.dbManager.dm = mailDm;
            }

            Assert.Equal("101", cell.Value.ToString());
            Assert.Equal("101", dm.GetString("select codeinmaket from ms_mailfiders where idtask = 1 and subelement_id = 1"));
        }

        [Fact]
        public void Task_OpenedForEditing_ShowsItsClassAndType()
        {
            using (var frm = new AddTask(dm, 1))
            {
                frm.Show();
                Application.DoEvents();
                Assert.Equal("1", Reflect.Field<ComboBox>(frm, "cbbMaketClass").SelectedValue);
                Assert.Equal(30817, Convert.ToInt32(Reflect.Field<ComboBox>(frm, "cbbMaketTypes").SelectedValue));
            }
        }

        [Fact]
        public void Task_OpenedForEditing_KeepsItsReversedDirections()
        {
            dm.ExecCommand("update ms_tasks set combine_bitmap = 17 where idtask = 1");
            using (var frm = new AddTask(dm, 1))
            {
                frm.Show();
                Application.DoEvents();
                Assert.True(Reflect.Field<CheckBox>(frm, "chbRevertDr").Checked);
            }
        }

        [Fact]
        public void Transport_SelectedInTheTree_FillsTheForm_AndKeepsDeleteAfterReadForPop3()
        {
            dm.ExecCommand("insert into ms_transport (idtransport, transportname, direction, transport_type, email_pop3_addres) values (2, 'Mail in', 'I', 0, 'P:127.0.0.1')");
            ((TabControl)Field<Control>("TCTree")).SelectedIndex = 1;
            Call("LoadTreeTransports");
            var trees = Field<TreeView>("tvTransports");
            trees.SelectedNode = trees.Nodes.Find("1", true).Single();
            trees.SelectedNode = trees.Nodes.Find("2", true).Single();
            Application.DoEvents();
            Assert.Equal("Mail in", Field<TextBox>("txtTransportName").Text);

            Field<CheckBox>("chbDelAfterRead").Checked = true;
            Call("btnAddEdit_Click", null, EventArgs.Empty);
            Assert.Equal(1, dm.GetNumber("select count(*) from ms_transport where idtransport = 2 and transportname = 'Mail in' and combine_bitmap & 8192 <> 0"));
            Assert.Equal("Folder out", dm.GetString("select transportname from ms_transport where idtransport = 1"));
        }

        [Fact]
        public void RunLog_ShowsEachLineOfTheRunOnce_ThoughLinesShareASecond()
        {
            dm.ExecCommand("insert into ms_remoterequest (idrequest, dtrequest, command, addinfo, dtdata, isdone) values (1, '2026-12-15 10:00:00', 0, '1|0', '2026-12-15', 0)");
            string line = "insert into d_log (dt, idtypemes, val, mes, idapp) values ('2026-12-15 10:00:01.{0}', 0, 1, '{1}', {2})";
            dm.ExecCommand(line, 2, "First", (int)AppList.MAILSERV);
            dm.ExecCommand(line, 5, "Second", (int)AppList.MAILSERV);
            using (var run = new RunLog(new List<int> { 1 }, true))
            {
                MethodInfo poll = typeof(RunLog).GetMethod("Poll", BindingFlags.Instance | BindingFlags.NonPublic);
                poll.Invoke(run, null);
                dm.ExecCommand(line, 8, "Third", (int)AppList.MAILSERV);
                dm.ExecCommand("update ms_remoterequest set isdone = 1 where idrequest = 1");
                poll.Invoke(run, null);
                var log = (Control)typeof(RunLog).GetField("log", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(run);
                Assert.Equal(new[] { "15.12.2026 10:00:01 First", "15.12.2026 10:00:01 Second", "15.12.2026 10:00:01 Third", ARM.Properties.CommonResource.txtSendOk },
                    log.Text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
            }
        }

        [Fact]
        public void Transport_MadeInTheForm_SendsATestMail()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int smtp = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            string root = Path.Combine(Path.GetTempPath(), "mailer-test-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            using (var server = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" \"{1}\" {2} 0", Path.Combine(TestDb.OutDir, "LoopbackMail.exe"), root, smtp)) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                try
                {
                    server.StandardOutput.ReadLine();
                    ((TabControl)Field<Control>("TCTree")).SelectedIndex = 1;
                    Application.DoEvents();
                    var trees = Field<TreeView>("tvTransports");
                    trees.SelectedNode = trees.Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Name == "O");
                    Call("btnAddTransport_Click", null, EventArgs.Empty);
                    Field<TextBox>("txtTransportName").Text = "Mail out";
                    Field<ComboBox>("cbbTransportType").SelectedIndex = 0;
                    Field<RadioButton>("rbtOutcom").Checked = true;
                    Field<TextBox>("txtEmailSender").Text = "ops@localhost";
                    Field<TextBox>("txtSmtpServer").Text = "127.0.0.1";
                    Field<TextBox>("txtSmtpPort").Text = smtp.ToString();
                    Field<ComboBox>("cbbPeriodity").SelectedIndex = 2;
                    Call("btnAddEdit_Click", null, EventArgs.Empty);

                    Assert.Equal(1, dm.GetNumber("select count(*) from ms_transport where transportname = 'Mail out' and direction = 'O' and transport_type = 0 and email_smtp_port = {0} and periodity = 2", smtp));

                    Call("btnTestEmail_Click", null, EventArgs.Empty);
                    Assert.Equal(ARM.Properties.CommonResource.logCheckEmailOK, Field<Label>("lblTestEmail").Text);
                    Assert.Single(Directory.GetFiles(Path.Combine(root, "ops"), "*.eml"));
                }
                finally
                {
                    server.Kill();
                    try { Directory.Delete(root, true); } catch { }
                }
            }
        }
    }
}
