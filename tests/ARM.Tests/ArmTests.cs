using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ARM;
using ARM.Properties;
using Tests.Shared;
using Xunit;
using static Tests.Shared.Reflect;

namespace ARM.Tests
{
    /// <summary>A database made by the install scripts with the check data (CheckData.sql: October 2026).</summary>
    public class ArmDb : IDisposable
    {
        public readonly DM Dm;
        // A database of this run's own: runs at the same time do not drop each other's.
        private readonly string name = "ectest_arm_" + System.Diagnostics.Process.GetCurrentProcess().Id;

        public ArmDb()
        {
            // Errors are not shown in windows that would wait for a click.
            MainVar.isService = true;
            Dm = TestDb.Create(name);
            TestDb.Execute(name, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CheckData.sql")));
            MainVar.SetDecSeparator(".");
            Config.Instance.saveWins = false;
            // As the login's cfg has it: a reload of a tree node keeps the rest of the tree.
            Config.Instance.DB_TYPE = "PG";
            Config.Instance.ShowGrInAnalysis = false;
        }

        public void Dispose()
        {
            Dm.Disconnect();
            TestDb.Drop(name);
        }
    }

    /// <summary>
    /// The workplace's jobs on the check data: the object tree, the data analysis of a month with its
    /// drill-downs, the daily load profile as table and chart in other units and intervals, the
    /// 30-minute table; and the rules they rest on (the colours by completeness and result code, the
    /// days of 23 and 25 hours, the totals, the zones and the limits).
    /// </summary>
    public class ArmTests : IClassFixture<ArmDb>
    {
        private static readonly DateTime Oct1 = new DateTime(2026, 10, 1), Oct5 = new DateTime(2026, 10, 5), Oct13 = new DateTime(2026, 10, 13), Oct31 = new DateTime(2026, 10, 31);
        private readonly DM dm;

        public ArmTests(ArmDb db)
        {
            dm = db.Dm;
            MainVar.useMW = false;
        }

        private static void Pump()
        {
            for (int i = 0; i < 5; i++)
                Application.DoEvents();
        }

        /// <summary>The view window, shown, with the node of the point selected in its tree.</summary>
        private fView OpenView(string idnode)
        {
            var view = new fView(dm, null);
            view.Show();
            Pump();
            view.TreeFider.SelectNode(view.TreeFider.Nodes.Find(idnode, true)[0], false);
            Pump();
            return view;
        }

        private static DataGridViewRow Row(DataGridView grid, string idfiders)
        {
            return grid.Rows.Cast<DataGridViewRow>().First(r => r.Cells["idfiders"].Value.ToString() == idfiders);
        }

        private DataAnalysis2 Analysis(string fiders, DateTime beg, DateTime end, int tab)
        {
            var da = new DataAnalysis2(dm, fiders, beg, end, tab);
            // The rows are points (the type list of the hidden tree panel is not read).
            Field<ARM.Common.NodeTypeSelect>(da, "nodeTypeSelect").SelectedValue = "FIDER";
            da.Show();
            Pump();
            return da;
        }

        [Fact]
        public void TheViewWindowShowsTheObjectTree()
        {
            using (var view = new fView(dm, null))
            {
                view.Show();
                Pump();
                TreeNode root = view.TreeFider.Nodes.Cast<TreeNode>().Single();
                Assert.Equal("Substation 1", root.Text);
                Assert.Equal(new[] { "Feeder 1", "Feeder 2", "Feeder 3" }, root.Nodes.Cast<TreeNode>().Select(n => n.Text));
            }
        }

        [Fact]
        public void TheAnalysisOfAMonthColoursEachPointAndDayByItsCompleteness()
        {
            // 50 values on a day of 24 hours are too many.
            dm.ExecCommand("insert into d_gr30 (val, real_val, real_val2, rcode, idfiders, dt, ind, dr, h25) select 40, 40, 40, 100, 1, '2026-10-24', i, 1, 1 from generate_series(5, 6) as i");
            try
            {
            using (DataAnalysis2 da = Analysis("1,2,3", Oct1, Oct31, 1))
            {
                var grid = Field<DataGridView>(da, "GrdGr30");
                DataGridViewRow f1 = Row(grid, "1"), f2 = Row(grid, "2"), f3 = Row(grid, "3");
                Assert.Equal(Color.LightGreen, f1.Cells["13.10.2026"].Style.BackColor);
                Assert.Equal(Color.OrangeRed, f2.Cells["10.10.2026"].Style.BackColor);
                Assert.Equal(Color.Gold, f2.Cells["20.10.2026"].Style.BackColor);
                // Without a request point the days are violet, not missing.
                Assert.Equal(Color.Violet, f3.Cells["13.10.2026"].Style.BackColor);
                // The 25th has 25 hours: its 50 values are complete, on the 24th they are not.
                Assert.Equal(Color.LightGreen, f1.Cells["25.10.2026"].Style.BackColor);
                Assert.Equal(Color.Gold, f1.Cells["24.10.2026"].Style.BackColor);
                // The counters: three points, two with a complete day, two complete on the last day.
                Assert.Equal(3, Field<int>(da, "kolAll"));
                Assert.Equal(2, Field<int>(da, "kolFull"));
                Assert.Equal(2, Field<int>(da, "endMonth"));
            }
            }
            finally
            {
                dm.ExecCommand("delete from d_gr30 where idfiders = 1 and dt = '2026-10-24' and h25 = 1");
            }
        }

        [Fact]
        public void ACellTakesTheColourOfItsDataResultCodeOtherThanTheMetersOwn()
        {
            using (DataAnalysis2 da = Analysis("1", Oct1, Oct31, 1))
            {
                DataGridViewRow f1 = Row(Field<DataGridView>(da, "GrdGr30"), "1");
                Assert.Equal(MainVar.Rcode2Color(MainVar.Rcode.Manual), ((TextAndImageCell)f1.Cells["05.10.2026"]).BackgroundExt);
                Assert.Equal(Color.Empty, ((TextAndImageCell)f1.Cells["06.10.2026"]).BackgroundExt);
                Assert.Contains("107 - 2", f1.Cells["05.10.2026"].ToolTipText);
            }
        }

        [Fact]
        public void TheReadingsAndEventsTabsShowWhatIsMissingAndWhatHappened()
        {
            using (DataAnalysis2 da = Analysis("1,2,3", Oct1, Oct31, 2))
            {
                var grid = Field<DataGridView>(da, "GrdAutoread");
                Assert.Equal(Color.LightGreen, Row(grid, "1").Cells["05.10.2026"].Style.BackColor);
                Assert.Equal(Color.Gold, Row(grid, "2").Cells["05.10.2026"].Style.BackColor);
            }
            using (DataAnalysis2 da = Analysis("1,2,3", Oct1, Oct31, 3))
            {
                DataGridViewRow f1 = Row(Field<DataGridView>(da, "GrdEvent"), "1");
                Assert.Equal(Color.OrangeRed, f1.Cells["03.10.2026"].Style.BackColor);
                Assert.Equal(2, ((object[])f1.Cells["03.10.2026"].Tag).Length);
                Assert.Equal(Color.Gold, f1.Cells["07.10.2026"].Style.BackColor);
                Assert.Equal(Color.OrangeRed, f1.Cells["idfiders"].Style.BackColor);
                Assert.Null(f1.Cells["04.10.2026"].Tag);
            }
        }

        [Fact]
        public void TheLastReadingIsFoundInTheMonthlyAnalysisToo()
        {
            Config.Instance.DataAnalysis2Monthly = true;
            try
            {
                using (DataAnalysis2 da = Analysis("1,2,3", Oct1, Oct31, 4))
                    Assert.Equal(Oct31.ToString(), Row(Field<DataGridView>(da, "GrdLastAutoread"), "1").Cells["last"].Value);
            }
            finally
            {
                Config.Instance.DataAnalysis2Monthly = false;
            }
        }

        [Fact]
        public void OnlyActiveLeavesInTheAnalysisTreeThePointsOfActivePorts()
        {
            try
            {
                using (var da = new DataAnalysis2(dm, "", Oct1, Oct31, 1))
                {
                    da.Show();
                    Pump();
                    // Feeder 3 has no request point on the active port.
                    Field<ComponentFactory.Krypton.Toolkit.KryptonCheckBox>(da, "chbOnlyActive").Checked = true;
                    Pump();
                    TreeNode root = Field<TreeControl>(da, "TreeFiders").Nodes.Cast<TreeNode>().Single();
                    Assert.Equal(new[] { "Feeder 1", "Feeder 2" }, root.Nodes.Cast<TreeNode>().Select(n => n.Text));
                }
            }
            finally
            {
                Config.Instance.DataAnalysis2OnlyActive = false;
            }
        }

        [Fact]
        public void TheDayOf23HoursIsCompleteWith46IntervalsOnTheMetersTab()
        {
            dm.ExecCommand("insert into d_gr (idfiders, dt, ind, val, rcode, dr, h25) select 2, d, i, 1, 100, 1, 0 from generate_series(1, 46) as i, (values (date '2026-03-28'), (date '2026-03-29')) as t(d)");
            try
            {
                using (DataAnalysis2 da = Analysis("2", new DateTime(2026, 3, 28), new DateTime(2026, 3, 29), 0))
                {
                    DataGridViewRow f2 = Row(Field<DataGridView>(da, "GrdGr"), "2");
                    Assert.Equal(Color.LightGreen, f2.Cells["29.03.2026"].Style.BackColor);
                    Assert.Equal(Color.Gold, f2.Cells["28.03.2026"].Style.BackColor);
                }
            }
            finally
            {
                dm.ExecCommand("delete from d_gr where idfiders = 2 and dt < date '2026-04-01'");
            }
        }

        [Fact]
        public void ADayDrillsDownToItsChartAndTheMetersLog()
        {
            using (var lite = new ViewDailyGr_Lite(dm, 1, Oct5, Oct5, "1", false))
            {
                var grid = Field<DataGridView>(lite, "grid");
                Assert.Equal(48, grid.Rows.Count);
                Assert.Equal(MainVar.Rcode2Color(MainVar.Rcode.Manual), grid.Rows[19].Cells["dr1"].Style.BackColor);
                Assert.Equal(48, Field<ZedGraph.ZedGraphControl>(lite, "chart").GraphPane.CurveList[0].Points.Count);
            }
            string day = string.Format(" DT>={0} and DT<={1}", MainVar.DateToDateTimeFormat(Oct5), MainVar.DateToDateTimeFormat(Oct5.AddDays(1)));
            using (var log = new LogForm(dm, day + " and l.Mes like '%1001%' and l.idapp=103 ", day + " and l.idports=1"))
            {
                Assert.Equal(2, Field<DataGridView>(log, "grdLog").Rows.Count);
                Assert.Equal(3, Field<DataGridView>(log, "grdPort").Rows.Count);
            }
        }

        [Fact]
        public void TheDailyProfileShowsATableAndAChartInTheChosenUnitsAndIntervals()
        {
            using (fView view = OpenView("1"))
            {
                fViewDailyGr daily = view.Views.OfType<fViewDailyGr>().Single();
                Field<DateTimePicker>(daily, "dtSutBeg").Value = Oct13;
                Pump();
                var grid = Field<ComponentFactory.Krypton.Toolkit.KryptonDataGridView>(daily, "gridSut");
                const string col = "2_1_13.10.2026";
                Assert.Equal(53.916, Convert.ToDouble(grid.RowByInd(1).Cells[col].Value), 3);
                double sum = dm.GetDoubleNE("select sum(real_val2) from d_gr30 where idfiders = 1 and dr = 1 and dt = '2026-10-13'");
                Assert.Equal(CommonResource.cOverall, grid.Rows[grid.Rows.Count - 2].Cells[0].Value);
                Assert.Equal(sum, Convert.ToDouble(grid.Rows[grid.Rows.Count - 2].Cells[col].Value), 2);

                // Power of the hours in MW: the hour's two half hours of energy.
                Field<RadioButton>(daily, "rbM").Checked = true;
                Field<RadioButton>(daily, "rb60min").Checked = true;
                Field<RadioButton>(daily, "rbMW").Checked = true;
                Pump();
                Assert.Equal(24, grid.Rows.Cast<DataGridViewRow>().Count(r => r.Tag is int));
                Assert.Equal((53.916 + 57.765) / 1000, Convert.ToDouble(grid.RowByInd(1).Cells[col].Value), 6);

                var tabs = Field<TabControl>(daily, "TCSut");
                tabs.SelectedTab = Field<TabPage>(daily, "tabSutGr");
                Pump();
                ZedGraph.GraphPane pane = Field<ZedGraph.ZedGraphControl>(daily, "zedGrSut").GraphPane;
                Assert.Equal(2, pane.CurveList.Count);
                ZedGraph.CurveItem feeder1 = pane.CurveList.Single(c => c.Label.Text.Contains("Feeder 1"));
                Assert.Equal(24, feeder1.Points.Count);
                Assert.Equal(0.111681, feeder1.Points[0].Y, 6);

                // A day without data: an empty axis from 0 to 1.
                Field<DateTimePicker>(daily, "dtSutBeg").Value = Oct13.AddMonths(1);
                Pump();
                Assert.Equal(0, pane.CurveList.Count);
                Assert.Equal(new[] { 0.0, 1.0 }, new[] { pane.YAxis.Scale.Min, pane.YAxis.Scale.Max });
            }
            MainVar.useMW = false;
        }

        [Fact]
        public void TheShareOfAGroupDoesNotDependOnTheUnits()
        {
            dm.ExecCommand("insert into gr_descr (idgr, namegr) values (1, 'Group 1')");
            dm.ExecCommand("insert into gr_sostav (idgr, idfiders, dr, znak, parentref) values (1, 1, 1, 1, -1)");
            try
            {
                using (fView view = OpenView("1"))
                {
                    fViewDailyGr daily = view.Views.OfType<fViewDailyGr>().Single();
                    Field<DateTimePicker>(daily, "dtSutBeg").Value = Oct13;
                    Field<ComponentFactory.Krypton.Navigator.KryptonNavigator>(view, "TCTree").SelectedPage = Field<ComponentFactory.Krypton.Navigator.KryptonPage>(view, "tabGroups");
                    var groups = Field<TreeView>(view, "TreeGroups");
                    groups.SelectedNode = groups.Nodes[0];
                    Field<RadioButton>(daily, "rbPercent").Checked = true;
                    Field<RadioButton>(daily, "rbMW").Checked = true;
                    Pump();
                    // The energy without losses over the energy of the positive members (with their losses of 2 %).
                    var grid = Field<ComponentFactory.Krypton.Toolkit.KryptonDataGridView>(daily, "gridSut");
                    Assert.Equal((100 / 1.02).ToString("#0.00") + " %", grid.RowByInd(1).Cells["1_13.10.2026"].Value);
                }
            }
            finally
            {
                MainVar.useMW = false;
                dm.ExecCommand("delete from gr_sostav");
                dm.ExecCommand("delete from gr_descr");
            }
        }

        [Fact]
        public void TheLineChartOfAGroupDrawsTheGroupsPoints()
        {
            dm.ExecCommand("insert into gr_descr (idgr, namegr) values (1, 'Group 1')");
            dm.ExecCommand("insert into gr_sostav (idgr, idfiders, dr, znak, parentref) values (1, 1, 1, 1, -1)");
            try
            {
                using (fView view = OpenView("1"))
                {
                    fViewDailyGr daily = view.Views.OfType<fViewDailyGr>().Single();
                    Field<DateTimePicker>(daily, "dtSutBeg").Value = Oct13;
                    Field<ComponentFactory.Krypton.Navigator.KryptonNavigator>(view, "TCTree").SelectedPage = Field<ComponentFactory.Krypton.Navigator.KryptonPage>(view, "tabGroups");
                    var groups = Field<TreeView>(view, "TreeGroups");
                    groups.SelectedNode = groups.Nodes[0];
                    Field<TabControl>(daily, "TCSut").SelectedTab = Field<TabPage>(daily, "tabSutGr");
                    Pump();
                    ZedGraph.CurveItem group = Field<ZedGraph.ZedGraphControl>(daily, "zedGrSut").GraphPane.CurveList.Single();
                    Assert.Equal(48, group.Points.Count);
                    Assert.Equal(53.916, group.Points[0].Y, 3);
                }
            }
            finally
            {
                dm.ExecCommand("delete from gr_sostav");
                dm.ExecCommand("delete from gr_descr");
            }
        }

        [Fact]
        public void ZonesColourTheTableAndLimitsHoldForTheZoneOfTheMoment()
        {
            using (fView view = OpenView("1"))
            {
                fViewDailyGr daily = view.Views.OfType<fViewDailyGr>().Single();
                Field<DateTimePicker>(daily, "dtSutBeg").Value = Oct13;
                Field<ComboBox>(daily, "cbZoneSut").SelectedValue = 1001;
                Pump();
                var grid = Field<ComponentFactory.Krypton.Toolkit.KryptonDataGridView>(daily, "gridSut");
                // Intervals 1..14 are the night, 15..46 the day (sp_zonenames colours).
                Assert.Equal(Color.FromArgb(-3355393).ToArgb(), grid.RowByInd(14).Cells["2_1_13.10.2026"].Style.BackColor.ToArgb());
                Assert.Equal(Color.FromArgb(-13447).ToArgb(), grid.RowByInd(15).Cells["2_1_13.10.2026"].Style.BackColor.ToArgb());
            }
            Assert.Equal(150, dm.GetDoubleNE("select fgetlimit(2, 1001, 1, '2026-10-13 07:00')"));
            // The night zone has no limit.
            Assert.Equal("True", dm.GetStringNE("select fgetlimit(2, 1001, 1, '2026-10-13 06:30') is null"));
        }

        [Fact]
        public void TheHalfHourTableShowsThePointsOfTheSelection()
        {
            using (fView view = OpenView("1"))
            {
                Field<TabControl>(view, "TCView").SelectedIndex = 1;
                Pump();
                fViewGr gr = view.Views.OfType<fViewGr>().Single();
                Field<DateTimePicker>(gr, "dtSutBeg").Value = Oct13;
                Pump();
                var grid = Field<ComponentFactory.Krypton.Toolkit.KryptonDataGridView>(gr, "gridSut");
                Assert.Equal(53.916, Convert.ToDouble(grid.RowByInd(1).Cells["2_1_13.10.2026"].Value), 3);
                Assert.Equal(21.0, Convert.ToDouble(grid.RowByInd(1).Cells["3_1_13.10.2026"].Value), 3);
                // Feeder 3 has no data: it gets no column rather than an error.
                Assert.False(grid.Columns.Contains("4_1_13.10.2026"));
            }
        }

        [Fact]
        public void TheForecastAnalysisMarksTheDeviationsOfPointsWithOtherChannels()
        {
            // Feeder 1's meter has channel 1 only, Feeder 2's both; the forecast of the 13th is a tenth below the values.
            dm.ExecCommand("update t_schet set drmeter = 1 where idschet = 1");
            dm.ExecCommand("insert into d_gr30 (val, real_val, real_val2, rcode, idfiders, dt, ind, dr, h25) select 10, 10, 10, 100, 2, '2026-10-13', i, 2, 0 from generate_series(1, 48) as i");
            dm.ExecCommand("update d_gr30 set pr_val = real_val2 / 1.1 where dt = '2026-10-13'");
            try
            {
                using (fView view = OpenView("1"))
                {
                    Field<TabControl>(view, "TCView").SelectedIndex = 1;
                    Pump();
                    fViewGr gr = view.Views.OfType<fViewGr>().Single();
                    Field<ChannelListControl>(gr, "clcDr").SetChannelsStr = "1,2";
                    Field<DateTimePicker>(gr, "dtSutBeg").Value = Oct13;
                    Field<ComponentFactory.Krypton.Toolkit.KryptonCheckBox>(gr, "cbUsePred").Checked = true;
                    Field<ComponentFactory.Krypton.Toolkit.KryptonCheckBox>(gr, "cbShowPrognosisAnalysis").Checked = true;
                    Field<ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown>(gr, "edPrognosisAnalysisPercent").Value = 5;
                    Field<ComponentFactory.Krypton.Toolkit.KryptonCheckBox>(gr, "cbPrognosisAnalysisOnlyDiff").Checked = true;
                    Pump();
                    var grid = Field<ComponentFactory.Krypton.Toolkit.KryptonDataGridView>(gr, "gridSut");
                    Assert.False(grid.Columns.Contains("2_2_13.10.2026_v"));
                    foreach (string col in new[] { "2_1", "3_1", "3_2" })
                        Assert.Equal(Color.Red, grid.RowByInd(1).Cells[col + "_13.10.2026_dif_p"].Style.BackColor);
                    // The total row holds each point's own difference; the overall row of channel 2 is Feeder 2's.
                    DataGridViewRow total = grid.Rows[grid.Rows.Count - 2];
                    Assert.Equal(Convert.ToDouble(total.Cells["3_1_13.10.2026_v"].Value) - Convert.ToDouble(total.Cells["3_1_13.10.2026_p"].Value), Convert.ToDouble(total.Cells["3_1_13.10.2026_dif"].Value), 3);
                    Assert.Equal(480.0, Convert.ToDouble(grid.Rows[grid.Rows.Count - 1].Cells["3_2_13.10.2026_v"].Value), 3);
                }
            }
            finally
            {
                dm.ExecCommand("update t_schet set drmeter = 3 where idschet = 1");
                dm.ExecCommand("delete from d_gr30 where idfiders = 2 and dr = 2");
                dm.ExecCommand("update d_gr30 set pr_val = null where dt = '2026-10-13'");
            }
        }

        [Fact]
        public void TheForecastAnalysisOfTheRepeatedHourGoesIntoItsOwnRow()
        {
            // The 25th has 25 hours; the forecast is a tenth below the values.
            dm.ExecCommand("update d_gr30 set pr_val = real_val2 / 1.1 where dt = '2026-10-25'");
            Config.Instance.Show25h = true;
            try
            {
                using (fView view = OpenView("1"))
                {
                    Field<TabControl>(view, "TCView").SelectedIndex = 1;
                    Pump();
                    fViewGr gr = view.Views.OfType<fViewGr>().Single();
                    Field<DateTimePicker>(gr, "dtSutBeg").Value = new DateTime(2026, 10, 25);
                    Field<ComponentFactory.Krypton.Toolkit.KryptonCheckBox>(gr, "cbUsePred").Checked = true;
                    Field<ComponentFactory.Krypton.Toolkit.KryptonCheckBox>(gr, "cbShowPrognosisAnalysis").Checked = true;
                    Pump();
                    var grid = Field<ComponentFactory.Krypton.Toolkit.KryptonDataGridView>(gr, "gridSut");
                    // The repeated half hours 5 and 6 of Feeder 1 have rows of their own, with their own difference.
                    Assert.Equal(2, grid.Rows.Cast<DataGridViewRow>().Count(r => r.Tag is int && (int)r.Tag == 5));
                    foreach (DataGridViewRow row in grid.Rows.Cast<DataGridViewRow>().Where(r => r.Tag is int))
                        foreach (string col in new[] { "2_1_25.10.2026", "3_1_25.10.2026" })
                            Assert.Equal(Convert.ToDouble(row.Cells[col + "_v"].Value) - Convert.ToDouble(row.Cells[col + "_p"].Value), Convert.ToDouble(row.Cells[col + "_dif"].Value), 3);
                }
            }
            finally
            {
                Config.Instance.Show25h = false;
                dm.ExecCommand("update d_gr30 set pr_val = null where dt = '2026-10-25'");
            }
        }

        [Fact]
        public void TheForecastOverallTotalOfAChannelTakesItsIntegration()
        {
            // Every channel's integration is 2, the maximum.
            dm.ExecCommand("alter function channels_get(integer) rename to channels_get_0");
            dm.ExecCommand("create function channels_get(p integer) returns table (idfiders integer, dr integer, paramref integer, cname varchar, integration integer, unit integer, usekoef integer) as $$ select c.idfiders, c.dr, c.paramref, c.cname, 2, c.unit, c.usekoef from channels_get_0(p) c $$ language sql");
            try
            {
                using (fView view = OpenView("1"))
                {
                    Field<TabControl>(view, "TCView").SelectedIndex = 1;
                    Pump();
                    fViewGr gr = view.Views.OfType<fViewGr>().Single();
                    Field<DateTimePicker>(gr, "dtSutBeg").Value = Oct13;
                    Field<ComponentFactory.Krypton.Toolkit.KryptonCheckBox>(gr, "cbUsePred").Checked = true;
                    Pump();
                    var grid = Field<ComponentFactory.Krypton.Toolkit.KryptonDataGridView>(gr, "gridSut");
                    Assert.Equal(80.0, Convert.ToDouble(grid.Rows[grid.Rows.Count - 1].Cells["2_1_13.10.2026_v"].Value), 3);
                }
            }
            finally
            {
                dm.ExecCommand("drop function channels_get(integer)");
                dm.ExecCommand("alter function channels_get_0(integer) rename to channels_get");
            }
        }

        [Fact]
        public void TheForecastOfAnHourTakesTheMaximumOfAChannelWithIntegrationMaximum()
        {
            // Every channel's integration is 2, the maximum; the forecast is a tenth below the rising values of the morning.
            dm.ExecCommand("alter function channels_get(integer) rename to channels_get_0");
            dm.ExecCommand("create function channels_get(p integer) returns table (idfiders integer, dr integer, paramref integer, cname varchar, integration integer, unit integer, usekoef integer) as $$ select c.idfiders, c.dr, c.paramref, c.cname, 2, c.unit, c.usekoef from channels_get_0(p) c $$ language sql");
            dm.ExecCommand("update d_gr30 set pr_val = real_val2 / 1.1 where dt in ('2026-10-13', '2026-10-25')");
            dm.ExecCommand("update d_gr30 set pr_val = ind where dt = '2026-10-25' and h25 = 1");
            try
            {
                using (fView view = OpenView("1"))
                {
                    Field<TabControl>(view, "TCView").SelectedIndex = 1;
                    Pump();
                    fViewGr gr = view.Views.OfType<fViewGr>().Single();
                    Field<DateTimePicker>(gr, "dtSutBeg").Value = Oct13;
                    Field<ComponentFactory.Krypton.Toolkit.KryptonRadioButton>(gr, "rb60min").Checked = true;
                    Field<ComponentFactory.Krypton.Toolkit.KryptonCheckBox>(gr, "cbUsePred").Checked = true;
                    Pump();
                    var grid = Field<ComponentFactory.Krypton.Toolkit.KryptonDataGridView>(gr, "gridSut");
                    // The first hour's forecast is that of its second half hour.
                    Assert.Equal(Math.Round(57.765 / 1.1, 2), Convert.ToDouble(grid.RowByInd(1).Cells["2_1_13.10.2026_p"].Value), 3);

                    // And so is the forecast of the repeated hour, of the half hours 5 and 6.
                    Config.Instance.Show25h = true;
                    Field<DateTimePicker>(gr, "dtSutBeg").Value = new DateTime(2026, 10, 25);
                    Pump();
                    DataGridViewRow repeated = grid.Rows.Cast<DataGridViewRow>().Last(r => r.Tag is int && (int)r.Tag == 3);
                    Assert.Equal(6.0, Convert.ToDouble(repeated.Cells["2_1_25.10.2026_p"].Value), 3);
                }
            }
            finally
            {
                Config.Instance.Show25h = false;
                dm.ExecCommand("drop function channels_get(integer)");
                dm.ExecCommand("alter function channels_get_0(integer) rename to channels_get");
                dm.ExecCommand("update d_gr30 set pr_val = null where dt in ('2026-10-13', '2026-10-25')");
            }
        }

        [Fact]
        public void AFeederSelectedAloneOrWithAnotherIsShown()
        {
            using (fView view = OpenView("2"))
            {
                fViewDailyGr daily = view.Views.OfType<fViewDailyGr>().Single();
                Field<DateTimePicker>(daily, "dtSutBeg").Value = Oct13;
                Pump();
                var grid = Field<ComponentFactory.Krypton.Toolkit.KryptonDataGridView>(daily, "gridSut");
                Assert.Equal(53.916, Convert.ToDouble(grid.RowByInd(1).Cells["2_1_13.10.2026"].Value), 3);
                view.TreeFider.SelectNode(view.TreeFider.Nodes.Find("3", true)[0], true);
                Pump();
                Assert.Equal(53.916, Convert.ToDouble(grid.RowByInd(1).Cells["2_1_13.10.2026"].Value), 3);
                Assert.Equal(21.0, Convert.ToDouble(grid.RowByInd(1).Cells["3_1_13.10.2026"].Value), 3);
            }
        }

        [Fact]
        public void AnEmptyFolderSelectedAloneOrWithAFeederLeavesTheFeedersValuesShown()
        {
            dm.ExecCommand("insert into t_conftree (idnode, typedenom, nodename, objref, parentref, sortnum, etype) values (5, 'OBJECT', 'Empty Bay', 0, 1, 4, 1)");
            try
            {
            // The fast tree shows a folder with no point below it once the level is read again after the first load.
            using (fView view = OpenView("2"))
            {
                view.TreeFider.SelectNode(view.TreeFider.Nodes.Find("5", true)[0], false);
                Pump();
                fViewDailyGr daily = view.Views.OfType<fViewDailyGr>().Single();
                Field<DateTimePicker>(daily, "dtSutBeg").Value = Oct13;
                Pump();
                var grid = Field<ComponentFactory.Krypton.Toolkit.KryptonDataGridView>(daily, "gridSut");
                Assert.DoesNotContain(grid.Columns.Cast<DataGridViewColumn>(), c => c.Name.EndsWith("_13.10.2026"));
                view.TreeFider.SelectNode(view.TreeFider.Nodes.Find("3", true)[0], true);
                Pump();
                Assert.Equal(21.0, Convert.ToDouble(grid.RowByInd(1).Cells["3_1_13.10.2026"].Value), 3);
            }
            }
            finally
            {
                dm.ExecCommand("delete from t_conftree where idnode = 5");
            }
        }

        [Fact]
        public void TheHalfHourTablesExportNamesThePointsAboveTheirColumns()
        {
            using (fView view = OpenView("1"))
            {
                Field<TabControl>(view, "TCView").SelectedIndex = 1;
                Pump();
                Field<DateTimePicker>(view.Views.OfType<fViewGr>().Single(), "dtSutBeg").Value = Oct13;
                Pump();
                view.ExportActiveView();
            }
            string file = Path.Combine(Path.GetTempPath(), CommonResource.txtTable + ".xls");
            Office.ATableDocument doc = Office.ATableDocument.GetInstance();
            Assert.True(doc.Create(file, 1));
            object[,] v = doc.GetRangeValues(1, 1, 3, 5);
            doc.Release();
            File.Delete(file);
            // The path, point and channel rows above the dates, then the first interval.
            Assert.Equal("Feeder 1", v[2, 2]);
            Assert.Equal("Feeder 2", v[2, 3]);
            Assert.Equal(53.916, Convert.ToDouble(v[5, 2]), 3);
        }

        [Fact]
        public void TotalsJoinTheIntervalRowsOnlyByTheChannelsIntegration()
        {
            var grid = new DataGridView { AllowUserToAddRows = false };
            grid.Columns.Add("a", "a");
            grid.Columns.Add("b", "b");
            grid.Rows.Add(1.5, 4);
            grid.Rows.Add(2.25, null);
            grid.Rows.Add(100, 100);
            grid.Rows[0].Tag = 1;
            grid.Rows[1].Tag = 2;
            var both = grid.Columns.Cast<DataGridViewColumn>().ToList();
            Assert.Equal(7.75, MainVar.Compute(both, MainVar.Operations.Plus, 3));
            Assert.Equal(1.5, MainVar.Compute(both, MainVar.Operations.Min, 3));
            Assert.Equal(2.583, MainVar.Compute(both, MainVar.Operations.Avg, 3));
            Assert.Equal(2.25, MainVar.Compute(new List<DataGridViewColumn> { grid.Columns["a"] }, MainVar.Operations.Max, 2));
            // Integration 4 (the last value) is taken as the maximum, as the queries take it.
            Assert.Equal(4, MainVar.Compute(both, (MainVar.Operations)4, 3));
            grid.Rows[0].Tag = grid.Rows[1].Tag = null;
            Assert.Null(MainVar.Compute(both, MainVar.Operations.Plus, 3));
        }
    }
}
