using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ARM;
using Common;
using fensaVel;
using Office;
using Tests.Shared;
using Xunit;

namespace fensaVel.Tests
{
    /// <summary>
    /// The report generator's jobs on a fresh database with two points and their data of 10.05.2024: a
    /// report run into its template, the unattended run, the editing of a saved parameter, the export and
    /// import of a report definition; and the rules they rest on (the period of each period type, the
    /// file-name mask, the row and column copies, a parameter whose query fails).
    /// </summary>
    [Collection("db")]
    public class FensaVelTests : IDisposable
    {
        private readonly DM dm;
        private readonly string dir = Path.Combine(Path.GetTempPath(), "fensavel-tests");
        private static readonly DateTime day = new DateTime(2024, 5, 10);

        public FensaVelTests()
        {
            dm = TestDb.Create("ectest_fensavel");
            ReportDataModule.localDM = dm;
            MainVar.isService = true;
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
            Directory.CreateDirectory(dir);
            dm.ExecCommand("insert into t_fiders (idfiders, namefider) values (1, 'Feeder 1'), (2, 'Feeder 2')");
            dm.ExecCommand("insert into d_gr30 (val, idfiders, dt, ind, dr) select 1.5, 1, '10.05.2024', i, 1 from generate_series(1, 48) i");
            dm.ExecCommand("insert into d_gr30 (val, idfiders, dt, ind, dr) select 0.5, 2, '10.05.2024', i, 1 from generate_series(1, 48) i");
        }

        public void Dispose()
        {
            dm.Disconnect();
        }

        /// <summary>A template: a title, the period in B2, the table's head in row 4 and its one data row 5.</summary>
        private string Template()
        {
            string file = Path.Combine(dir, "template.xls");
            var doc = new MsExcel();
            doc.Create(null, 1);
            doc.SetCellValue(1, 1, "Energy");
            doc.SetCellValue(2, 1, "Period");
            doc.SetCellValue(4, 1, "Point");
            doc.SetCellValue(4, 2, "A+");
            doc.SetCellValue(6, 1, "Total");
            Assert.True(doc.Save(file));
            return file;
        }

        /// <summary>A report of the period (heading, B2) and the energy of points 1 and 2 (from row 5, rows inserted).</summary>
        private DbReport MakeReport(string template)
        {
            var report = new DbReport(dm) { Name = "Energy", TemplateFile = template };
            Assert.True(report.CommitInsert());
            int period = 0, energy = 0;
            Assert.True(ReportDataModule.InsertParam(ref period, report.Id, 3, "A2:B2", "", 0, 0, "nogroup", 0));
            Assert.True(ReportDataModule.InsertElement(period, "period", (int)ParamElement.ShowMode.InTitle, 2, 2, 0));
            Assert.True(ReportDataModule.InsertParam(ref energy, report.Id, 1, "A5:B5", "", 0, 0, "nogroup", 1));
            Assert.True(ReportDataModule.InsertElement(energy, "namefider", (int)ParamElement.ShowMode.InData, 5, 1, 1));
            Assert.True(ReportDataModule.InsertElement(energy, "ap", (int)ParamElement.ShowMode.InData, 5, 2, 0));
            Assert.True(ReportDataModule.InsertObjects(energy, "1, 2"));
            return report;
        }

        private static object[,] Cells(string file, int cols, int rows)
        {
            var doc = new MsExcel();
            Assert.True(doc.Create(file, 1));
            return doc.GetRangeValues(1, 1, cols, rows);
        }

        private static void AssertEnergyReport(string file)
        {
            object[,] cells = Cells(file, 2, 7);
            Assert.Equal("10.05.2024 - 10.05.2024", cells[2, 2]);
            Assert.Equal("Feeder 1", cells[5, 1]);
            Assert.Equal(72.0, cells[5, 2]);
            Assert.Equal("Feeder 2", cells[6, 1]);
            Assert.Equal(24.0, cells[6, 2]);
            Assert.Equal("Total", cells[7, 1]);
        }

        [Fact]
        public void ReportWithTwoParametersRunsIntoItsTemplate()
        {
            int id = MakeReport(Template()).Id;
            var report = new DbReport(dm) { Id = id, Mode = DbReport.ExecMode.Hidden, DateFrom = day, DateTo = day.AddDays(1) };
            Assert.True(report.InitFields());
            Assert.True(report.Execute(null), report.LastException?.ToString());
            string file = Path.Combine(dir, "out.xls");
            Assert.True(report.CurrentDoc.Save(file));
            AssertEnergyReport(file);
        }

        [Fact]
        public void UnattendedRunWritesTheReportIntoTheFolder()
        {
            int id = MakeReport(Template()).Id;
            new FormExfensaVel(FormMode.fmExec, id, (int)ReportPeriodType.Day, day, day, dir, "Energy_10.05");
            AssertEnergyReport(Path.Combine(dir, "Energy_10.05.xls"));
        }

        [Theory]
        [InlineData(ReportPeriodType.Day, "10.05.2024 08:00", "10.05.2024 08:00", "10.05.2024 08:00", "11.05.2024 08:00")]
        [InlineData(ReportPeriodType.Hour, "10.05.2024 10:00", "12.05.2024 00:00", "10.05.2024 10:00", "10.05.2024 11:00")]
        [InlineData(ReportPeriodType.Month, "01.02.2024 00:00", "29.02.2024 00:00", "01.02.2024 00:00", "01.03.2024 00:00")]
        [InlineData(ReportPeriodType.Period, "01.05.2024 00:00", "09.05.2024 00:00", "01.05.2024 00:00", "10.05.2024 00:00")]
        [InlineData(ReportPeriodType.dateFromTo, "01.01.2012 00:00", "05.01.2012 00:00", "01.01.2012 00:00", "06.01.2012 00:00")]
        public void PeriodBoundsFollowThePeriodType(ReportPeriodType type, string start, string end, string from, string to)
        {
            Func<string, DateTime> date = s => DateTime.ParseExact(s, "dd.MM.yyyy HH:mm", null);
            DateTime f, t;
            FormExfensaVel.GetPeriod(type, date(start), date(end), out f, out t);
            Assert.Equal(date(from), f);
            Assert.Equal(date(to), t);
        }

        [Fact]
        public void FileNameMaskTakesTheDateInEachPlaceholder()
        {
            MethodInfo mask = typeof(FormExfensaVel).Assembly.GetType("ARM.Program").GetMethod("GetFileNameByMask", BindingFlags.Static | BindingFlags.NonPublic);
            var dt = new DateTime(2024, 5, 9, 10, 5, 0);
            Assert.Equal("Day_10_05_00 09.05", mask.Invoke(null, new object[] { "Day_<:HH_mm_ss:> <:dd.MM:>", dt }));
            Assert.Equal("Rep_2024", mask.Invoke(null, new object[] { "Rep_<yyyy>", dt }));
            Assert.Equal("", mask.Invoke(null, new object[] { "Rep_<yyyy", dt }));
        }

        [Fact]
        public void RowsAreCopiedByTheDaysOfThePeriodAndColumnsByThePoints()
        {
            string template = Path.Combine(dir, "copy.xls");
            var doc = new MsExcel();
            doc.Create(null, 1);
            doc.SetCellValue(1, 1, "head");
            doc.SetCellValue(2, 1, "row");
            doc.SetCellValue(2, 2, "col");
            doc.SetCellValue(3, 1, "end");
            Assert.True(doc.Save(template));
            var report = new DbReport(dm) { Name = "Copies", TemplateFile = template, CopyRow = 1, CoordRow = "A2:A2", CntTypeRow = 0, CopyCol = 1, CoordCol = "B:B", CntTypeCol = 1 };
            Assert.True(report.CommitInsert());
            report.Mode = DbReport.ExecMode.Hidden;
            report.DateFrom = day;
            report.DateTo = day.AddDays(3);
            Assert.True(report.Execute(null), report.LastException?.ToString());
            string file = Path.Combine(dir, "copy-out.xls");
            Assert.True(report.CurrentDoc.Save(file));
            object[,] cells = Cells(file, 3, 5);
            Assert.Equal(new object[] { "head", "row", "row", "row", "end" }, Enumerable.Range(1, 5).Select(r => cells[r, 1]).ToArray());
            Assert.Equal("col", cells[2, 2]);
            Assert.Equal("col", cells[2, 3]);
            Assert.Null(cells[3, 2]);
        }

        [Fact]
        public void GroupsSideBySideInsertTheRowsOfTheLongestGroupAndNoMore()
        {
            // Point 2 has a second day: its group is two rows long, point 1's one.
            dm.ExecCommand("insert into d_gr30 (val, idfiders, dt, ind, dr) select 1, 2, '11.05.2024', i, 1 from generate_series(1, 48) i");
            string template = Path.Combine(dir, "groups.xls");
            var doc = new MsExcel();
            doc.Create(null, 1);
            doc.SetCellValue(4, 1, "A+");
            doc.SetCellValue(6, 1, "Total");
            Assert.True(doc.Save(template));
            var report = new DbReport(dm) { Name = "Groups", TemplateFile = template };
            Assert.True(report.CommitInsert());
            int energy = 0;
            // The days down (rows inserted), the points across, one group a point.
            Assert.True(ReportDataModule.InsertParam(ref energy, report.Id, 1, "A5:A5", "", 0, 1, "namefider", 1));
            Assert.True(ReportDataModule.InsertElement(energy, "ap", (int)ParamElement.ShowMode.InData, 5, 1, 0));
            Assert.True(ReportDataModule.InsertElement(energy, "namefider", (int)ParamElement.ShowMode.NotShow, 5, 1, 1));
            Assert.True(ReportDataModule.InsertElement(energy, "dt", (int)ParamElement.ShowMode.NotShow, 5, 1, 2));
            Assert.True(ReportDataModule.InsertObjects(energy, "1, 2"));
            report = new DbReport(dm) { Id = report.Id, Mode = DbReport.ExecMode.Hidden, DateFrom = day, DateTo = day.AddDays(2) };
            Assert.True(report.InitFields());
            Assert.True(report.Execute(null), report.LastException?.ToString());
            string file = Path.Combine(dir, "groups-out.xls");
            Assert.True(report.CurrentDoc.Save(file));
            object[,] cells = Cells(file, 2, 8);
            Assert.Equal(72.0, cells[5, 1]);
            Assert.Equal(24.0, cells[5, 2]);
            Assert.Equal(48.0, cells[6, 2]);
            Assert.Equal("Total", cells[7, 1]);
        }

        [Fact]
        public void RemovingAReportGroupRemovesTheElementListsOfItsParameters()
        {
            var report = MakeReport(Template());
            int group = ReportDataModule.InsertIntoVocab("Group", 0, -1);
            Assert.True(group >= 0);
            dm.ExecCommand("update rep_report set r_gid = {0} where r_id = {1}", group, report.Id);
            Assert.True(ReportDataModule.RemoveGroup(group));
            Assert.Equal(0, dm.GetNumber("select count(*) from rep_paramlist"));
            Assert.Equal(0, dm.GetNumber("select count(*) from rep_elementlist"));
        }

        [Fact]
        public void ParameterWhoseQueryFailsIsReportedByName()
        {
            var report = MakeReport(Template());
            dm.ExecCommand("update rep_sql set sql_txt = 'select * from no_such_function(''{0}'')' where sql_pid = 1");
            report.Mode = DbReport.ExecMode.Hidden;
            Assert.False(report.Execute(null));
            Assert.Contains("Energy by days", report.LastException.Message);
            Assert.Contains("no_such_function", report.LastException.InnerException.Message);
        }

        [Fact]
        public void SavedParameterOpensWithItsValuesAndIsRewritten()
        {
            var report = MakeReport(Template());
            int energy = dm.GetNumber("select paramlistid from rep_paramlist where paramref = 1");
            using (var form = new ParamForm(report.Id, energy))
            {
                form.Show();
                Assert.Equal(1, Reflect.Field<ComboBox>(form, "cbParamGroup").SelectedValue);
                Assert.Equal(1, Reflect.Field<ComboBox>(form, "cbParam").SelectedValue);
                Assert.Equal("A5:B5", Reflect.Field<TextBox>(form, "edRegion").Text);
                Reflect.Field<TextBox>(form, "edRegion").Text = "A6:B6";
                Reflect.Call(form, "BtnApply_Click", null, null);
            }
            Assert.Equal("A6:B6", dm.GetString("select paramcoord from rep_paramlist where paramlistid = {0}", energy));
            Assert.Equal(2, dm.GetNumber("select count(*) from rep_elementlist where paramlistref = {0} and isshow = 2", energy));
        }

        [Fact]
        public void ReportEditThatFailsToSaveKeepsTheFormOpen()
        {
            var report = MakeReport(Template());
            int group = ReportDataModule.InsertIntoVocab("Group", 0, -1);
            dm.ExecCommand("update rep_report set r_gid = {0} where r_id = {1}", group, report.Id);
            using (var form = new ReportForm(report.Id, group, "Group"))
            {
                form.Show();
                Reflect.Field<Control>(form, "tbName").Text = new string('E', 300);
                InNextDialog(f => f.Close());
                Reflect.Call(form, "BtnApply_Click", null, null);
                Assert.NotEqual(DialogResult.OK, form.DialogResult);
                Assert.True(form.Visible);
                form.Close();
            }
        }

        /// <summary>Does what a user does in the next dialog the program shows (its modal loop runs the timer).</summary>
        private static void InNextDialog(Action<Form> act)
        {
            int before = Application.OpenForms.Count;
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                if (Application.OpenForms.Count <= before)
                    return;
                timer.Stop();
                act(Application.OpenForms[Application.OpenForms.Count - 1]);
            };
            timer.Start();
        }

        private static Control Find(Control parent, Func<Control, bool> match)
        {
            foreach (Control c in parent.Controls)
            {
                if (match(c))
                    return c;
                Control found = Find(c, match);
                if (found != null)
                    return found;
            }
            return null;
        }

        [Theory]
        [InlineData("energy.xls")]
        [InlineData("Day's energy.xls")]
        public void ReportDefinitionIsExportedAndImportedIntoAnotherDatabase(string templateName)
        {
            dm.ExecCommand("insert into rs_param (p_id, p_gid, p_name) values (7, 1, 'A+ by days')");
            var rp = new ReportParams { reportName = "Exported", reportXls = DataModule.File2Blob(Template(), templateName), copyRow = 1, coordRow = "A5:B5" };
            Assert.True(DataModule.InsertReport(rp));
            int pl = 0;
            Assert.True(DataModule.InsertParam(ref pl, rp.reportId, 2, 5, 1, 30, 0, 0, 1, 0, 7, 1, -1, "1, 2"));
            Config.Instance.exportDir = dir;
            InNextDialog(f => ((Button)f.AcceptButton).PerformClick());
            Assert.True(IEReport.ExportReport(rp.reportId));
            string file = Path.Combine(dir, "Exported.rep");
            Assert.True(File.Exists(file));

            DM other = TestDb.Create("ectest_fensavel_import");
            other.ExecCommand("insert into t_fiders (idfiders, namefider) values (2, 'Feeder 2')");
            other.ExecCommand("insert into rs_param (p_id, p_gid, p_name) values (7, 1, 'A+ by days')");
            InNextDialog(f =>
            {
                Find(f, c => c is ComboBox && ((ComboBox)c).DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                ((Button)f.AcceptButton).PerformClick();
            });
            string log = "";
            bool imported = IEReport.ImportReport(null, ref log);
            Assert.True(imported, log);
            var report = new ReportParams { reportId = other.GetNumber("select r_id from rt_report where r_name = 'Exported'") };
            DataModule.GetReportParams(report);
            Assert.Equal(1, report.copyRow);
            Assert.Equal("A5:B5", report.coordRow);
            Assert.Equal(File.ReadAllBytes(Path.Combine(dir, "template.xls")), DataModule.HexToBytes(other.GetString("select x_bytes from rt_xls where x_id = {0}", report.reportXls)));
            Assert.Equal(templateName, other.GetString("select x_name from rt_xls where x_id = {0}", report.reportXls));
            Assert.Equal("2,5,1,30,1", other.GetString("select pl_x || ',' || pl_y || ',' || pl_insert || ',' || pl_step || ',' || pl_edirect from rt_paramlist where pl_rid = {0}", report.reportId));
            Assert.Equal("2", other.GetString("select string_agg(cast(o_fid as varchar), ',') from rt_object"));
            other.Disconnect();
        }
    }
}
