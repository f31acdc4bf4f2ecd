using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using ARM;
using ARM.Common;
using ComponentFactory.Krypton.Navigator;
using ComponentFactory.Krypton.Toolkit;
using Tests.Shared;
using Xunit;
using ZedGraph;
using static Tests.Shared.Reflect;

namespace ecScheme.Tests
{
    /// <summary>
    /// The mnemoschemes' jobs on a fresh database with two feeders and their meters: schemes made in
    /// their dialogs, elements coloured by their values against the limits, the image cache, the
    /// options file, the dispatcher's polling request and vector diagram, plan versus fact.
    /// </summary>
    public class SchemeTests : IDisposable
    {
        private readonly DM dm;

        public SchemeTests()
        {
            MainVar.isService = true;
            dm = TestDb.Create("ectest_scheme");
            SchemeDataModule.SetDM(dm);
            MainVar.SetDecSeparator(".");
            dm.ExecCommand("insert into t_conftree (idnode, typedenom, nodename, objref, parentref, sortnum, etype) values (100, 'OBJECT', 'Substation', 0, 0, 1, 1), (101, 'FIDER', 'Feeder 1', 1, 100, 1, 1), (102, 'FIDER', 'Feeder 2', 2, 100, 2, 1), (103, 'FIDER', 'Feeder 3', 3, 100, 3, 1)");
            dm.ExecCommand("insert into t_fiders (idfiders, idtypefider, namefider, etype) values (1, 10, 'Feeder 1', 1), (2, 10, 'Feeder 2', 1), (3, 10, 'Feeder 3', 1)");
            dm.ExecCommand("insert into t_schet (idschet, idfiders, idgrcom, serial, dt_start) values (11, 1, 1, 1001, '2020-01-01'), (12, 2, 1, 1002, '2020-01-01'), (13, 3, 1, 1003, '2020-01-01')");
            // Limit 100 on every day of zone set 2001; POWER30AP alarms above 80 % and 100 % of it.
            dm.ExecCommand("insert into t_seasons (idseason, idstree, nameseason) values (2101, 2001, 'All year')");
            dm.ExecCommand("insert into t_seasonsmonth (idseason, idmonth) select 2101, m from generate_series(1, 12) m");
            dm.ExecCommand("insert into t_zoneswork (idseason, idzone, startw, endw) values (2101, 1, 1, 49)");
            dm.ExecCommand("insert into t_limits (idseason, idzone, idfiders, dayofmonth, pm, val) select 2101, 1, f, d, 1, 100 from generate_series(1, 3) f, generate_series(1, 31) d");
            dm.ExecCommand("insert into t_fidersparam (idfiders, paramname, val) select f, p, v from generate_series(1, 3) f, (values ('POWER30AP', '1'), ('POWER30AP_LIMIT', '80'), ('POWER30AP_MAX', '100')) x(p, v)");
        }

        public void Dispose()
        {
            dm.Disconnect();
        }

        private string MakeImage()
        {
            string path = Path.Combine(Path.GetTempPath(), "ecscheme_test.png");
            using (var bmp = new Bitmap(40, 30))
                bmp.Save(path, System.Drawing.Imaging.ImageFormat.Png);
            return path;
        }

        /// <summary>A scheme with one element showing the last 30 minutes of A+ of the meter.</summary>
        private string MakeScheme(params int[] meters)
        {
            dm.ExecCommand("insert into sh_groups (gr_id, gr_gid, gr_name) values (1, -1, 'Substations')");
            string id = "";
            SchemeDataModule.InsertScheme("Substation", "1", MakeImage(), ref id);
            foreach (int meter in meters)
            {
                int el = SchemeDataModule.InsertElement(id, meter, (int)ElmType.etMeter, 10, 50, 10, 40);
                SchemeDataModule.InsertDatas(el, new ArrayList { 4 }, new ArrayList { "A+" }, new ArrayList { "112" });
            }
            return id;
        }

        [Fact]
        public void GroupSchemeAndElementMadeInTheirDialogsShowInTheTree()
        {
            var group = new GroupEditor("-1", "");
            Field<TextBox>(group, "edName").Text = "Substations";
            Assert.True(group.Save());
            var scheme = new SchemeEditor("1", "Substations") { ImagePath = MakeImage() };
            Field<TextBox>(scheme, "edName").Text = "Substation 1";
            Assert.True(scheme.Save());

            var tv = new TreeView();
            Funcs.CreateTree(tv, Funcs.NodeType2ImageIndex(NodeType.ntScheme), "1");
            Assert.Equal("Substation 1", tv.SelectedNode.Text);
            // A rectangle drawn at 200 % is kept in the image's own coordinates.
            Funcs.NewElem(tv, ElmType.etMeter, 11, new ArrayList { "112" }, new ArrayList { 4 }, new ArrayList { "A+" }, new Point(100, 60), new Point(200, 120), 2f);
            DataRow el = SchemeDataModule.GetSchemeElements("1").Rows[0];
            Assert.Equal(new[] { 50, 100, 30, 60 }, new[] { "el_x1", "el_x2", "el_y1", "el_y2" }.Select(c => Convert.ToInt32(el[c])).ToArray());

            Funcs.CreateTree(tv, -1, "");
            TreeNode groupNode = tv.Nodes[0];
            Assert.Equal("Substations", groupNode.Text);
            Assert.Equal("Substation 1", groupNode.Nodes[0].Text);
            Assert.Equal(NodeType.ntElem, Funcs.ImageIndex2NodeType(groupNode.Nodes[0].Nodes[0].ImageIndex));
        }

        [Fact]
        public void AGroupWithSubgroupsIsKeptElseItGoesWithItsSchemes()
        {
            string id = MakeScheme(11);
            dm.ExecCommand("insert into sh_groups (gr_id, gr_gid, gr_name) values (2, 1, 'Inner')");
            Assert.False(SchemeDataModule.DeleteGroup("1"));
            Assert.True(SchemeDataModule.DeleteGroup("2"));
            Assert.True(SchemeDataModule.DeleteGroup("1"));
            Assert.Equal(0, dm.GetNumber("select count(*) from sh_schema"));
            Assert.Equal(0, dm.GetNumber("select count(*) from sh_datas"));
        }

        [Fact]
        public void ElementStateFollowsTheLatestValueAgainstItsFeederLimit()
        {
            string id = MakeScheme(11, 12, 13);
            // Power (twice the 30-minute energy): 80 is not above 80 % of 100, 90 is, 120 is above 100 %.
            dm.ExecCommand("insert into d_gr30 (val, real_val, rcode, idfiders, dt, ind, dr, h25) values (40, 40, 0, 1, current_date, 20, 1, 0), (45, 45, 0, 2, current_date, 20, 1, 0), (60, 60, 0, 3, current_date, 20, 1, 0)");
            var states = SchemeDataModule.GetSchemeElements(id).Rows.Cast<DataRow>().ToDictionary(r => Convert.ToInt32(r["el_realid"]), r => new DrawElement(r));
            Assert.Equal(ElemState.Normal, states[11].State);
            Assert.Equal(ElemState.Limit1, states[12].State);
            Assert.Equal(ElemState.Maximum, states[13].State);
            Assert.Equal("A+:\r\n45.0000\r\n", states[12].Hint[0]);

            // A user colour overrides the state; the highest state of an element's values wins.
            states[13].Color = Color.Blue;
            states[13].CommitColor();
            DrawElement coloured = new DrawElement(SchemeDataModule.GetSchemeElements(id).Rows.Cast<DataRow>().First(r => Convert.ToInt32(r["el_realid"]) == 13));
            Assert.Equal(ElemState.UserColored, coloured.State);
            Assert.Equal(Color.Blue.ToArgb(), coloured.Color.ToArgb());
            Assert.Equal(ElemState.Maximum, Funcs.GetState(new ArrayList { "a", "0", ElemState.Maximum, "b", "1", ElemState.Off }));
        }

        [Fact]
        public void ElementNamesShowTheSerialOfTheirMeter()
        {
            Assert.Equal(ARM.Properties.CommonResource.cMeter + " sn-1001", SchemeDataModule.GetElemName((int)ElmType.etMeter, "11"));
            Assert.Equal(ARM.Properties.CommonResource.cMeasurer + " sn-1002", SchemeDataModule.GetElemName((int)ElmType.etMeasurer, "12"));
        }

        /// <summary>A group element showing the summed instant active power (83) of group 7.</summary>
        private ArrayList GroupPowerHint(params int[] feeders)
        {
            string id = MakeScheme();
            dm.ExecCommand("insert into gr_descr (idgr, namegr) values (7, 'Group')");
            foreach (int f in feeders)
                dm.ExecCommand("insert into gr_sostav (idgr, idfiders, dr, znak) values (7, {0}, 1, 1)", f);
            int el = SchemeDataModule.InsertElement(id, 7, (int)ElmType.etGroup, 10, 50, 10, 40);
            SchemeDataModule.InsertDatas(el, new ArrayList { 4 }, new ArrayList { "P" }, new ArrayList { "83" });
            return SchemeDataModule.GetElemData(el, 7);
        }

        [Fact]
        public void GroupPowerSumsItsMembersEachWithItsOwnRatio()
        {
            dm.ExecCommand("insert into t_fiderskoef (idfiders, dtstart, koef) values (1, '2024-01-01', 10)");
            dm.ExecCommand("insert into d_multim (idfiders, dt, wa, wb, wc) values (1, '2024-05-01 10:00', 1, 2, 3), (2, '2024-05-01 10:00', 1, 1, 1)");
            Assert.Contains(" 63.0000\r\n", (string)GroupPowerHint(1, 2)[0]);
        }

        [Fact]
        public void GroupPowerWithAMemberWithoutInstantValuesShowsNoValue()
        {
            dm.ExecCommand("insert into d_multim (idfiders, dt, wa, wb, wc) values (1, '2024-05-01 10:00', 1, 2, 3)");
            Assert.Equal("P:\r\n", GroupPowerHint(1, 3)[0]);
        }

        [Fact]
        public void ZoomScalesAndPanStaysWithinTheScrollBounds()
        {
            Assert.Equal(new[] { 0.5f, 1f, 2f, 4f, 1f }, new[] { 0, 1, 2, 3, 7 }.Select(Funcs.GetScale).ToArray());
            MakeScheme(11);
            using (var form = new Schemes(Funcs.NodeType2ImageIndex(NodeType.ntScheme), "1"))
            {
                form.Show();
                var panel = Field<Panel>(form, "panelImage");
                Field<PictureBox>(form, "pbScheme").Size = new Size(3000, 3000);
                panel.PerformLayout();
                Field<ToolStripButton>(form, "tsbtnMove").Checked = true;
                Action<int, int> move = (x, y) => Call(form, "pbScheme_MouseMove", form, new MouseEventArgs(MouseButtons.Left, 0, x, y, 0));
                move(100, 100);
                move(150, 130);
                Assert.Equal(50, panel.HorizontalScroll.Value);
                Assert.Equal(30, panel.VerticalScroll.Value);
                // A drag past the start of the range is not taken.
                move(0, 130);
                Assert.Equal(50, panel.HorizontalScroll.Value);
            }
        }

        [Fact]
        public void SchemeImageIsReadIntoTheCacheOnceAndKeptThere()
        {
            string id = MakeScheme();
            string cache = Path.Combine(Path.GetTempPath(), "ecscheme_cache", "scheme.png");
            if (File.Exists(cache))
                File.Delete(cache);
            string sql = "select s_image from sh_schema where s_id=" + id;
            Assert.Equal(0, SchemeDataModule.Blob2Image(cache, sql, true));
            byte[] first = File.ReadAllBytes(cache);
            Assert.Equal(File.ReadAllBytes(MakeImage()), first);

            dm.ExecCommand("update sh_schema set s_image = decode('00', 'hex') where s_id = {0}", id);
            Assert.Equal(0, SchemeDataModule.Blob2Image(cache, sql, true));
            Assert.Equal(first, File.ReadAllBytes(cache));
            Assert.Equal(0, SchemeDataModule.Blob2Image(cache, sql, false));
            Assert.Equal(new byte[] { 0 }, File.ReadAllBytes(cache));
        }

        [Fact]
        public void OptionsAndOpenWindowsSurviveTheConfigFile()
        {
            var config = new Config { stateLimit1Color = Color.Orange, sfRefreshInterval = 15, soundFile = "/tmp/a.wav" };
            config.mfWindowsList.AddRange(new object[] { "Scheme 1", new Size(400, 300), 10, 20, FormWindowState.Maximized, 1, true, 4, "7" });
            var serializer = new XmlSerializer(typeof(Config));
            var stream = new MemoryStream();
            serializer.Serialize(stream, config);
            stream.Position = 0;
            var read = (Config)serializer.Deserialize(stream);
            Assert.Equal(Color.Orange.ToArgb(), read.stateLimit1Color.ToArgb());
            Assert.Equal(15, read.sfRefreshInterval);
            Assert.Equal("/tmp/a.wav", read.soundFile);
            Assert.Equal(config.mfWindowsList.Cast<object>(), read.mfWindowsList.Cast<object>());
        }

        [Fact]
        public void DispatcherQueuesAPollingRequestPerMonitoringPortAndDropsItOnStop()
        {
            dm.ExecCommand("insert into t_ports (idports, nameports, idtypeport, period) values (5, 'MON_1', 1, 0), (6, 'Port 2', 1, 0)");
            dm.ExecCommand("insert into t_portdescr (idports, idfiders) values (5, 1), (5, 2), (6, 3)");
            using (var form = new DispControlForm())
            {
                SetField(form, "selFiders", "3");
                Assert.False((bool)Call(form, "FillAskedStruc"));
                SetField(form, "selFiders", "1,2");
                Assert.True((bool)Call(form, "FillAskedStruc"));
                Call(form, "SendListPortToBD");
                DataTable tasks = dm.ExecQry("select idport, devlist, isdone from remotetasks");
                Assert.Single(tasks.Rows.Cast<DataRow>());
                Assert.Equal(5, Convert.ToInt32(tasks.Rows[0]["idport"]));
                Assert.Equal("11 #34,12 #34", tasks.Rows[0]["devlist"]);
                Assert.Equal(15, Convert.ToInt32(tasks.Rows[0]["isdone"]));

                Call(form, "StopRequestTimer");
                Assert.Equal(0, dm.GetNumber("select count(*) from remotetasks"));
            }
        }

        [Fact]
        public void DispatcherBuildsOneItemPerPortWithItsOwnNamePeriodAndMeters()
        {
            dm.ExecCommand("insert into t_ports (idports, nameports, idtypeport, period) values (41, 'MON_North', 1, 2), (43, 'MON_South', 1, 5)");
            dm.ExecCommand("insert into t_portdescr (idports, idfiders) values (41, 1), (43, 2), (43, 3)");
            using (var form = new DispControlForm())
            {
                SetField(form, "selFiders", "1,2,3");
                Assert.True((bool)Call(form, "FillAskedStruc"));
                var ports = Field<List<DispControlForm.SPortItem>>(form, "PortList");
                Assert.Equal(new[] { "41 MON_North 2 11", "43 MON_South 5 12,13" },
                    ports.Select(p => p.idPort + " " + p.nameport + " " + p.Period + " " + string.Join(",", p.FidersId.OrderBy(m => m))).ToArray());
                Call(form, "SendListPortToBD");
                Assert.Equal(new[] { 41, 43 }, dm.ExecQry("select idport from remotetasks order by idport").Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["idport"])).ToArray());

                // Each port is started again after its own period once its task is done.
                dm.ExecCommand("update remotetasks set isdone = 1");
                int[] periods = { 2, 5 };
                for (int i = 0; i < ports.Count; i++)
                {
                    DateTime before = DateTime.Now;
                    Assert.True(form.ReadFromBd(i));
                    Assert.InRange(ports[i].NewStart, before.AddMinutes(periods[i]), DateTime.Now.AddMinutes(periods[i]));
                }
                Call(form, "StopRequestTimer");
            }
        }

        [Fact]
        public void DispatcherStopDropsEveryTaskTheSessionQueuedAndNoOtherTask()
        {
            dm.ExecCommand("insert into t_ports (idports, nameports, idtypeport, period) values (41, 'MON_North', 1, 1), (43, 'MON_South', 1, 3)");
            dm.ExecCommand("insert into t_portdescr (idports, idfiders) values (41, 1), (43, 2), (43, 3)");
            dm.ExecCommand("insert into remotetasks (idtask, idport, nametask, devlist, dtstart) values (900, 41, 'clock', '11 #19', now())");
            using (var form = new DispControlForm())
            {
                SetField(form, "selFiders", "1,2,3");
                Assert.True((bool)Call(form, "FillAskedStruc"));
                var ports = Field<List<DispControlForm.SPortItem>>(form, "PortList");
                Call(form, "SendListPortToBD");

                // The Requester closes North's task and fails South's (isdone 2), which then times
                // out; both ports are due again and the tick queues each a second task.
                dm.ExecCommand("update remotetasks set isdone = 1 where idport = 41 and idtask <> 900");
                dm.ExecCommand("update remotetasks set isdone = 2 where idport = 43");
                ports[1].StartDT = DateTime.Now.AddHours(-1);
                Assert.True(form.ReadFromBd(0));
                Assert.False(form.ReadFromBd(1));
                ports.ForEach(p => p.NewStart = DateTime.Now.AddSeconds(-1));
                Call(form, "RefreshTimer_Tick", null, EventArgs.Empty);
                Assert.Equal(5, dm.GetNumber("select count(*) from remotetasks"));

                Call(form, "StopRequestTimer");
                Assert.Equal(new[] { 900 }, dm.ExecQry("select idtask from remotetasks").Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["idtask"])).ToArray());
            }
        }

        [Fact]
        public void DispatcherTakesTheTickedFeedersElseTheHighlightedSubtree()
        {
            using (var form = new DispControlForm())
            {
                Call(form, "FillTree");
                var tree = Field<TreeControl>(form, "Tree");
                tree.SelectedNode = tree.SchemeTree.Nodes.Find("100", true)[0];
                Assert.Equal("1,2,3", LoadSelectFidersTree2.GetSelectedFiders(tree, false));
                tree.SchemeTree.Nodes.Find("102", true)[0].Checked = true;
                Assert.Equal("2", LoadSelectFidersTree2.GetSelectedFiders(tree, false));
            }
        }

        [Fact]
        public void VectorDiagramShowsInstantValuesWithRatiosAndLineVoltage()
        {
            var dt = new DateTime(2024, 5, 1, 10, 0, 0);
            dm.ExecCommand("insert into t_fiderskoef (idfiders, dtstart, ku_h, ku_l, ki_h, ki_l, koef) values (1, '2024-01-01', 100, 1, 20, 1, 2000)");
            dm.ExecCommand("insert into d_multim (idfiders, dt, ua, ub, uc, ia, ib, ic, pfanga, pfangb, pfangc, phangb, phangc, freq) values (1, '2024-05-01 10:00', 1, 1, 1, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 2.0944, 4.1888, 50)");
            Hashtable data = dm.ReadDataForVector("1", dt, true, false);
            var values = (Dictionary<string, double>)data[1];
            Assert.Equal(100, values["UA"]);
            Assert.Equal(10, values["IA"], 6);
            Assert.Equal(173.21, ((Dictionary<string, double>)dm.ReadDataForVector("1", dt, true, true)[1])["UB"]);
            Assert.Empty(dm.ReadDataForVector("1", dt.AddMinutes(1), true, false));

            data["_selecedLinks"] = new Dictionary<int, string> { { 1, "" } };
            var diagram = new GraphPane();
            new VectorDiagramPainter().DrawVectorDiagram(dm, new GraphPane(), diagram, data);
            var arrows = diagram.GraphObjList.OfType<ArrowObj>().ToList();
            Assert.Equal(6, arrows.Count);
            // Ub lags Ua by 120 degrees; Ia lags Ua by its angle U^I.
            Assert.Equal(Math.Cos(-2.0944), arrows[2].Location.X2, 3);
            Assert.Equal(0.7 * Math.Sin(-0.5), arrows[1].Location.Y2, 3);
        }

        [Fact]
        public void TrendCurvesOfAChosenSubsetOfFeedersBearTheirOwnNames()
        {
            DateTime end = DateTime.Now;
            dm.ExecCommand("insert into sp_quality (idparam, txt, usekoef, dr) values (7, 'P sum', 3, 7)");
            dm.ExecCommand("insert into d_quality (idfiders, dt, idparam, dr, val) values (2, {0}, 7, 0, 20), (3, {0}, 7, 0, 30)", MainVar.DateToDateTimeFormat(end.AddMinutes(-10)));
            using (var form = new DispControlForm())
            {
                Field<List<int>>(form, "SelFidersList").AddRange(new[] { 1, 2, 3 });
                Field<List<string>>(form, "SelFidersNameList").AddRange(new[] { "Feeder 1", "Feeder 2", "Feeder 3" });
                Field<List<int>>(form, "SelQualityParamsGr").Clear();
                Field<List<int>>(form, "SelQualityParamsGr").Add(7);
                // The user keeps only the second and third feeders on the chart.
                Field<List<int>>(form, "SelQualityGrFiders").AddRange(new[] { 2, 3 });
                var chart = Field<ZedGraphControl>(form, "zedGrParam");
                form.CreateGraphMulti(chart, end.AddHours(-1), end);
                Assert.Equal(new[] { "Feeder 2 (P sum)", "Feeder 3 (P sum)" }, chart.GraphPane.CurveList.Select(c => c.Label.Text).ToArray());
                Assert.Equal(20, chart.GraphPane.CurveList[0].Points[0].Y);
            }
        }

        [Fact]
        public void VectorDiagramsOfAChosenSubsetOfFeedersNameTheirOwnFeeders()
        {
            using (var form = new DispControlForm())
            {
                Field<List<int>>(form, "SelFidersList").AddRange(new[] { 1, 2, 3, 4 });
                Field<List<string>>(form, "SelFidersPathList").AddRange(new[] { "Path 1", "Path 2", "Path 3", "Path 4" });
                Field<List<string>>(form, "SelFidersNameList").AddRange(new[] { "Feeder 1", "Feeder 2", "Feeder 3", "Feeder 4" });
                var chosen = Field<List<int>>(form, "SelQualityDiagFiders");
                chosen.AddRange(new[] { 2, 3, 4 });
                Call(form, "PrepareVectorPanel");
                Assert.Equal(new[] { "Feeder 2 / Feeder 3", "Feeder 4" }, Field<KryptonNavigator>(form, "VectorViewBar").Pages.Select(p => p.Text).ToArray());

                // Neither feeder has instant values, so each diagram gives way to its feeder's path and name.
                chosen.Remove(4);
                Call(form, "PrepareVectorPanel");
                Call(form, "RefreshMultiVector");
                Func<string, string> named = list => string.Join("|", Field<KryptonListBox>(form, list).Items.Cast<object>().Take(2));
                Assert.Equal("Path 2|Feeder 2", named("lbZed1"));
                Assert.Equal("Path 3|Feeder 3", named("lbZed3"));
            }
        }

        [Fact]
        public void VectorTabsOfAnOddCountShowTheSecondDiagramAgainOnTheFirstTab()
        {
            using (var form = new DispControlForm())
            {
                Field<List<int>>(form, "SelFidersList").AddRange(new[] { 1, 2, 3 });
                Field<List<string>>(form, "SelFidersPathList").AddRange(new[] { "Path 1", "Path 2", "Path 3" });
                Field<List<string>>(form, "SelFidersNameList").AddRange(new[] { "Feeder 1", "Feeder 2", "Feeder 3" });
                Field<List<int>>(form, "SelQualityDiagFiders").AddRange(new[] { 1, 2, 3 });
                form.Show();
                Field<KryptonNavigator>(form, "pgDataControl").SelectedIndex = 1;
                Field<KryptonNavigator>(form, "pgTypeViewMulti").SelectedIndex = 1;
                Call(form, "PrepareVectorPanel");
                var tabs = Field<KryptonNavigator>(form, "VectorViewBar");
                var right = Field<Control>(form, "pnVector3");
                Assert.True(right.Visible);
                // The last tab holds the third feeder alone; the first tab holds two again.
                tabs.SelectedIndex = 1;
                Assert.False(right.Visible);
                tabs.SelectedIndex = 0;
                Assert.True(right.Visible);
                Assert.Equal("Feeder 2", Field<KryptonListBox>(form, "lbZed3").Items[1]);
                form.Close();
            }
        }

        [Fact]
        public void ForecastGridReadsBackItsOwnNumbersOnADecimalCommaSystem()
        {
            DateTime now = DateTime.Now, half = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute >= 30 ? 30 : 0, 0);
            dm.ExecCommand("update t_schet set idgrcom = 5 where idfiders = 1");
            dm.ExecCommand("insert into d_gr30 (idfiders, dt, ind, dr, pr_val) values (1, {0}, 1, 1, 20.5)", MainVar.DateToDateTimeFormat(half));
            dm.ExecCommand("insert into d_gr (idfiders, dt, ind, val, dr) values (1, {0}, 1, 1.5, 1)", MainVar.DateToDateTimeFormat(now.AddMinutes(-1)));
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("uk-UA");
            try
            {
                using (var form = new DispControlForm())
                {
                    SetField(form, "selFiders", "1");
                    Field<List<int>>(form, "SelFidersList").Add(1);
                    Field<List<string>>(form, "SelFidersPathList").Add("Substation");
                    Field<List<string>>(form, "SelFidersNameList").Add("Feeder 1");
                    Call(form, "PrepareFidersListPrognoz");
                    Call(form, "RefreshPrognozGrid");
                    var grid = Field<DataGridView>(form, "grdPrognoz");
                    Func<int, int, double> cell = (c, r) => double.Parse((string)grid[c, r].Value, CultureInfo.InvariantCulture);
                    // The deviation is the forecast less the plan read back from its cell; the total row sums the cells.
                    Assert.Equal(cell(6, 0) - 20.5, cell(7, 0), 6);
                    Assert.Equal(new[] { 1.5, 20.5 }, new[] { cell(3, 1), cell(5, 1) });
                    Call(form, "grdPrognoz_RowPrePaint", grid, new DataGridViewRowPrePaintEventArgs(grid, null, Rectangle.Empty, Rectangle.Empty, 0, DataGridViewElementStates.None, "", null, true, true));
                    Assert.Equal(Color.Green, grid[8, 0].Style.BackColor);
                }
            }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
        }

        [Fact]
        public void PlanAndFactGridComparesTheHours()
        {
            dm.ExecCommand("insert into d_gr30 (val, real_val, rcode, idfiders, dt, ind, dr, h25) values (25, 25, 0, 1, current_date, 1, 1, 0), (25, 25, 0, 1, current_date, 2, 1, 0), (20, 20, 0, 2, current_date, 1, 1, 0), (25, 25, 0, 2, current_date, 2, 1, 0), (30, 30, 0, 1, current_date, 3, 1, 0)");
            using (var form = new MonControlForm())
            {
                Call(form, "LoadParamGr");
                SetField(form, "isDemo", false);
                SetField(form, "fPlan", 1);
                SetField(form, "fFact", 2);
                Call(form, "DrawGrGrd");
                double[] plan = Field<double[]>(form, "plangr"), fact = Field<double[]>(form, "factgr"), percent = Field<double[]>(form, "percentgr");
                Assert.Equal(new[] { 80.0, 50, 30 }, new[] { plan[0], plan[1], plan[2] });
                Assert.Equal(new[] { 45.0, 45, -1 }, new[] { fact[0], fact[1], fact[2] });
                Assert.Equal(10, percent[1], 6);
                // An hour without a fact value has no difference.
                Assert.Equal(-1, percent[2]);
            }
        }

        [Fact]
        public void PlanAndFactGridLeavesThePercentOfAnHourWithoutPlanEmpty()
        {
            dm.ExecCommand("insert into d_gr30 (val, real_val, rcode, idfiders, dt, ind, dr, h25) values (0, 0, 0, 1, current_date, 1, 1, 0), (0, 0, 0, 1, current_date, 2, 1, 0), (20, 20, 0, 1, current_date, 3, 1, 0), (20, 20, 0, 1, current_date, 4, 1, 0), (5, 5, 0, 2, current_date, 1, 1, 0), (5, 5, 0, 2, current_date, 2, 1, 0), (10, 10, 0, 2, current_date, 3, 1, 0), (10, 10, 0, 2, current_date, 4, 1, 0)");
            using (var form = new MonControlForm())
            {
                Call(form, "LoadParamGr");
                SetField(form, "isDemo", false);
                SetField(form, "fPlan", 1);
                SetField(form, "fFact", 2);
                Call(form, "DrawGrGrd");
                double[] percent = Field<double[]>(form, "percentgr");
                Assert.Equal(-1, percent[1]);
                Assert.Equal(50, percent[2], 6);
            }
        }

        [Fact]
        public void ElementDataChoicesFollowTheElementKind()
        {
            Func<ElmType, int[]> types = t => SchemeDataModule.GetDatas(t).Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["idparam"])).ToArray();
            Assert.Contains(112, types(ElmType.etMeter));
            Assert.DoesNotContain(79, types(ElmType.etMeter));
            Assert.Contains(79, types(ElmType.etSwitch));
            Assert.Contains(83, types(ElmType.etGroup));
            Assert.Contains(213, types(ElmType.etGroup));
        }
    }
}
