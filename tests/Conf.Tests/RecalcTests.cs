using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ARM;
using Common;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Tests.Shared;
using Xunit;

namespace Conf.Tests
{
    /// <summary>
    /// The configurator's calculations on a configuration of two metered feeders under an object:
    /// the recalculation of an archive with the calculated data, the fill of missing intervals, the
    /// compensation of fixed data, the scripts, the imbalance, the fine of late bills, and the
    /// configuration's export to a spreadsheet and its import into an empty database.
    /// </summary>
    [Collection("db")]
    public class RecalcTests : IDisposable
    {
        private static readonly DateTime D = new DateTime(2024, 3, 1);
        private readonly DM dm;
        private readonly ecLogger logger = new ecLogger(Path.Combine(Path.GetTempPath(), "conf-tests"), "Recalc.log", MsgType.TRACE, IntPtr.Zero, null);

        public RecalcTests()
        {
            MainVar.isService = true;
            // The program's culture: dates are read as dd.MM.yyyy.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("ru-RU");
            dm = TestDb.Create("ectest_confrecalc");
            MainVar.SetDecSeparator(".");
            Func.dm = ScriptFunc.dm = dm;
            dm.ExecCommand("insert into sp_typeschet (idtypeschet, nametypeschet, nametype, schetmode, etype) values (1, 'EM', 'E-meter', 1, 1)");
            dm.ExecCommand("insert into t_conftree values (1, 'OBJECT', 'Substation', 0, 0, 1, 1), (2, 'FIDER', 'In', 1, 1, 1, 1), (3, 'FIDER', 'Out', 2, 1, 2, 1), (4, 'METER', '100', 1, 2, 0, 1), (5, 'METER', '200', 2, 3, 0, 1)");
            dm.ExecCommand("insert into t_fiders (idfiders, namefider, idtypefider, idtypecalc, etype) values (1, 'In', 10, 10, 1), (2, 'Out', 10, 20, 1)");
            dm.ExecCommand("insert into t_schet (idschet, idfiders, idtypeschet, idgrcom, serial, dt_start, drmeter, isactive) values (1, 1, 1, 1, 100, {0}, 1, 1), (2, 2, 1, 1, 200, {0}, 1, 1)",
                MainVar.DateToDateFormat(D.AddMonths(-1)));
            dm.ExecCommand("insert into t_fiderskoef (idfiders, dtstart, ki_h, ki_l, ku_h, ku_l, koef) values (1, {0}, 50, 5, 1, 1, 10)", MainVar.DateToDateFormat(D.AddYears(-1)));
        }

        public void Dispose()
        {
            dm.Disconnect();
        }

        /// <summary>A day's profile of a feeder's channel: 48 half-hours of the value.</summary>
        private void Profile(int fider, DateTime day, double val, string table = "d_gr")
        {
            dm.ExecCommand("insert into " + table + " (idfiders, dt, ind, val, rcode, dr, h25) select {0}, {1} + (i - 1) * interval '30 minutes', i, {2}, 100, 1, 0 from generate_series(1, 48) i",
                fider, MainVar.DateToDateFormat(day), MainVar.ToDot(val));
        }

        private double Sum(string sql, params object[] args)
        {
            return Math.Round(dm.GetDouble(sql, args), 6);
        }

        private void Run(object commands)
        {
            Assert.IsType<ArrayList>(commands);
            dm.ExecCommand(string.Join(";", (string[])((ArrayList)commands).ToArray(typeof(string))));
        }

        [Fact]
        public void RecalculatingAFeederRemakesItsArchiveItsReadingAndTheCalculatedDataItIsIn()
        {
            Profile(1, D, 0.5);
            dm.ExecCommand("insert into t_schetparam values (1, 'VAL_POKAZ_START1', '1000')");
            dm.ExecCommand("update t_schet set dt_start = {0} where idschet = 1", MainVar.DateToDateFormat(D));
            var calc = new DBCalcFider(dm, 0, 1);
            Assert.Equal(1, calc.CreateOrUpdateCalcFiderByName("Twice In", 2, new List<string[]> { new[] { "1", "1", "+" } }, 10, "1"));

            Assert.True(Recalc.RecalcFider(dm, 1, D, D.AddDays(1), Recalc.RecalcFormulaMode.Manual, logger, false));

            Assert.Equal(48, dm.GetNumber("select count(*) from d_gr30 where idfiders = 1 and dr = 1"));
            Assert.Equal(240, Sum("select sum(real_val) from d_gr30 where idfiders = 1"));
            Assert.Equal(480, Sum("select sum(real_val) from d_gr30 where idfiders = {0}", calc.IdFider));
            Assert.Equal(109, dm.GetNumber("select max(rcode) from d_gr30 where idfiders = {0}", calc.IdFider));
            Assert.Equal(1024, Sum("select zn1 from d_autoread where idfiders = 1 and dr = 1 and dt = {0}", MainVar.DateToDateFormat(D.AddDays(1))));
            // The calculated data's own meter has the data set whose interval the readings' recalculation reads.
            Assert.IsType<ArrayList>(Recalc.RecalcArchiveData(dm, dm.GetNumber("select idschet from t_schet where idfiders = {0}", calc.IdFider), calc.IdFider, 0, D, 109, 0));

            // The same name updates the calculated feeder: now In minus Out.
            Profile(2, D, 0.25);
            Recalc.CopyGrToGr30(false, dm, 2, D, D.AddDays(1));
            Assert.Equal(2, calc.CreateOrUpdateCalcFiderByName("Twice In", 1, new List<string[]> { new[] { "1", "1", "+" }, new[] { "2", "1", "-" } }, 10, "1"));
            Assert.True(Recalc.RecalcFider(dm, 2, D, D.AddDays(1), Recalc.RecalcFormulaMode.Manual, logger, false));
            Assert.Equal(240 - 12, Sum("select sum(real_val) from d_gr30 where idfiders = {0}", calc.IdFider));
        }

        /// <summary>The feeder's fill method: evenly, 24 a day where no readings tell the day's total.</summary>
        private void EvenFill()
        {
            dm.ExecCommand("insert into t_fill (idfill, namefill, typefill, isactive) values (1, 'Evenly', 0, 1)");
            dm.ExecCommand("insert into t_fillfider values (1, 2)");
            dm.ExecCommand("insert into t_fillparams values (1, 'FILL_VALUE1', '24')");
        }

        [Fact]
        public void QueuedRecalculationIsDoneByTheBackgroundThreadAndLeavesTheQueue()
        {
            Profile(1, D, 0.5);
            dm.ExecCommand("insert into t_calc (idfiders, dtbegin, dtend, calcmode) values (1, {0}, {1}, 0)", MainVar.DateToDateTimeFormat(D), MainVar.DateToDateTimeFormat(D.AddDays(1)));
            var recalc = new DataBaseRecalc(null, logger, 1) { RecalcMode = 0 };
            recalc.Start();
            DateTime until = DateTime.Now.AddSeconds(20);
            while (dm.GetNumber("select count(*) from t_calc") > 0 && DateTime.Now < until)
                System.Threading.Thread.Sleep(200);
            recalc.Stop();
            Assert.Equal(0, dm.GetNumber("select count(*) from t_calc"));
            Assert.Equal(240, Sum("select sum(real_val) from d_gr30 where idfiders = 1"));
        }

        [Fact]
        public void QueuedRecalculationWithoutAStampLeavesTheQueueToo()
        {
            Profile(1, D, 0.5);
            dm.ExecCommand("insert into t_calc (idfiders, dtbegin, dtend, calcmode, modify_date) values (1, {0}, {1}, 0, null)", MainVar.DateToDateTimeFormat(D), MainVar.DateToDateTimeFormat(D.AddDays(1)));
            // The queue's row as the background thread reads it: an empty stamp taken as now.
            var row = dm.ExecQry("select idfiders, dtbegin, dtend, 'In' as path, calcmode, coalesce(max(modify_date), localtimestamp) as modify_date from t_calc group by idfiders, dtbegin, dtend, calcmode").Rows[0];
            Assert.True(new CalcItem(dm, row).Execute(logger));
            Assert.Equal(0, dm.GetNumber("select count(*) from t_calc"));
        }

        /// <summary>A forecast of the meter's channel 1 by the fill method of this type with these parameters.</summary>
        private void Forecast(int typeFill, string total)
        {
            dm.ExecCommand("insert into t_fill (idfill, namefill, typefill, isactive) values (5, 'Forecast', {0}, 1)", typeFill);
            dm.ExecCommand("insert into t_fillparams values (5, 'FILL_VALUE1', '{0}'), (5, 'PROGNOSIS_DEEP', '1')", total);
            object res = Recalc.FillMeterCommPrognosisDr(dm, 1, 1, 1, false, true, 5, DateTime.Today);
            Assert.IsType<ArrayList>(res);
            // The losses' recalculation that closes the list is not part of this database.
            dm.ExecCommand(string.Join(";", ((ArrayList)res).Cast<string>().Where(c => !c.StartsWith("select calclossandparam")).ToArray()));
        }

        [Fact]
        public void MonthlyEvenForecastGivesEachDayItsShareOfTheMonth()
        {
            Forecast(6, "3000");
            double day = Math.Round(3000.0 / DateTime.DaysInMonth(DateTime.Today.Year, DateTime.Today.Month), 6);
            Assert.Equal(day, Sum("select sum(pr_val) from d_gr30 where idfiders = 1 and dt >= {0} and dt < {1}", MainVar.DateToDateFormat(DateTime.Today), MainVar.DateToDateFormat(DateTime.Today.AddDays(1))));
            // No half-hour takes more than a few shares of the day, also on the day the clock moves on.
            Assert.True(Sum("select max(pr_val) from d_gr30 where idfiders = 1") < day / 10);
        }

        [Fact]
        public void FillSpreadsTheReadingsDifferenceEvenlyAndTheLastSlotTakesTheRoundingRemainder()
        {
            dm.ExecCommand("insert into d_autoread (idfiders, dt, dr, zn1, rcode) values (2, {0}, 1, 500, 100), (2, {1}, 1, 510, 100)",
                MainVar.DateToDateFormat(D), MainVar.DateToDateFormat(D.AddDays(1)));
            EvenFill();

            Run(Recalc.FillMeterData(dm, 2, 2, 1, -1, "", D, D.AddDays(1), -1, MainVar.Rcode.FillData, false, false));

            Assert.Equal(48, dm.GetNumber("select count(*) from d_gr where idfiders = 2 and rcode = 102"));
            Assert.Equal(10, Sum("select sum(val) from d_gr where idfiders = 2"));
            Assert.Equal(0.208333, Sum("select val from d_gr where idfiders = 2 and ind = 1"));
            Assert.Equal(0.208349, Sum("select val from d_gr where idfiders = 2 and ind = 48"));
        }

        [Fact]
        public void FillKeepsTheIntervalsThatHaveDataAndSpreadsOnlyWhatIsMissing()
        {
            dm.ExecCommand("insert into d_autoread (idfiders, dt, dr, zn1, rcode) values (2, {0}, 1, 500, 100), (2, {1}, 1, 510, 100)",
                MainVar.DateToDateFormat(D), MainVar.DateToDateFormat(D.AddDays(1)));
            dm.ExecCommand("insert into d_gr (idfiders, dt, ind, val, rcode, dr, h25) select 2, {0} + (i - 1) * interval '30 minutes', i, 1, 100, 1, 0 from generate_series(1, 8) i",
                MainVar.DateToDateFormat(D));
            EvenFill();

            Run(Recalc.FillMeterData(dm, 2, 2, 1, -1, "", D, D.AddDays(1), -1, MainVar.Rcode.FillData, false, false));

            Assert.Equal(8, dm.GetNumber("select count(*) from d_gr where idfiders = 2 and rcode = 100 and val = 1"));
            Assert.Equal(40, dm.GetNumber("select count(*) from d_gr where idfiders = 2 and rcode = 102"));
            Assert.Equal(10, Sum("select sum(val) from d_gr where idfiders = 2"));
        }

        [Fact]
        public void FillWithoutATotalIsRefused()
        {
            Assert.Equal(ARM.Properties.CommonResource.errNoNeedFill1, Recalc.FillMeterData(dm, 2, 2, 1, 0, "", D, D.AddDays(1), -1, MainVar.Rcode.FillData, false, false));
        }

        /// <summary>Fixed data (d_gr30) 5 above the meter's (d_gr) on an earlier day; the fixed day holds 100.</summary>
        private DateTime FixedData(double extra)
        {
            DateTime fix = DateTime.Today.AddDays(-3);
            DateTime before = DateTime.Today.AddDays(-10);
            dm.ExecCommand("insert into t_fidersparam values (2, 'IS_FIXED', '1'), (2, 'FIXED_DAY', '{0}')", fix.ToString(MainVar.cDT));
            dm.ExecCommand("insert into d_gr (idfiders, dt, ind, val, rcode, dr, h25) values (2, {0}, 1, 20, 100, 1, 0)", MainVar.DateToDateFormat(before));
            dm.ExecCommand("insert into d_gr30 (idfiders, dt, ind, val, real_val, rcode, dr, h25) values (2, {0}, 1, {1}, {1}, 108, 1, 0)", MainVar.DateToDateFormat(before), MainVar.ToDot(20 + extra));
            Profile(2, fix, 100.0 / 48);
            Recalc.CopyGrToGr30(false, dm, 2, fix, fix.AddDays(1));
            return fix;
        }

        [Fact]
        public void CompensationTakesTheFixedDataDifferenceOffTheFixedDay()
        {
            DateTime fix = FixedData(5);
            string day = MainVar.DateToDateFormat(fix), next = MainVar.DateToDateFormat(fix.AddDays(1));
            dm.ExecCommand("insert into d_autoread (idfiders, dt, dr, zn1, rcode) values (2, {0}, 1, 1000, 100), (2, {1}, 1, 1100, 100)", day, next);
            Assert.True(Recalc.CompensationMeterData(dm, 2, logger, false));
            // The reading after the fixed day is rebuilt from the compensated day.
            Assert.Equal(1095, Sum("select zn1 from d_autoread where idfiders = 2 and dr = 1 and dt = {0}", next));
            Assert.Equal(95, Sum("select sum(val) from d_gr30 where idfiders = 2 and dt >= {0} and dt < {1}", day, next));
            Assert.Equal(48, dm.GetNumber("select count(*) from d_gr30 where idfiders = 2 and dt >= {0} and dt < {1} and rcode = 112", day, next));
            Assert.Equal(100, Sum("select sum(val) from d_gr where idfiders = 2 and dt >= {0} and dt < {1}", day, next));
            Assert.Equal(fix.AddDays(1).ToString(MainVar.cDTime), dm.GetString("select val from t_fidersparam where idfiders = 2 and paramname = 'COMP_DAY_DR_1'"));
        }

        [Fact]
        public void CompensationIsCappedAtItsPercentOfTheFixedDayAndThenLeavesTheRestForLater()
        {
            DateTime fix = FixedData(35);
            Assert.True(Recalc.CompensationMeterData(dm, 2, logger, false));
            Assert.Equal(90, Sum("select sum(val) from d_gr30 where idfiders = 2 and dt >= {0} and dt < {1}", MainVar.DateToDateFormat(fix), MainVar.DateToDateFormat(fix.AddDays(1))));
            Assert.Equal("", dm.GetStringNE("select val from t_fidersparam where idfiders = 2 and paramname = 'COMP_DAY_DR_1'"));
        }

        [Fact]
        public void FeederScriptWritesItsResultRows()
        {
            Profile(1, D, 0.5);
            Recalc.CopyGrToGr30(false, dm, 1, D, D.AddDays(1));
            dm.ExecCommand("insert into t_script (s_id, s_name, s_text, s_active, s_type) values (1, 'CT ratio', 'if (Func.KT() > 5) R = 2;\nelse R = 1;', 1, 2)");
            dm.ExecCommand("insert into t_script_nodes values (1, 2, 1)");

            Assert.Null(ScriptFunc.ExecuteScripts("1", D, D.AddDays(1), logger));

            // The profile's moments from the given start on: 48 half-hours, each with the result 2.
            Assert.Equal(48, dm.GetNumber("select count(*) from t_script_result where s_ref = 1 and fider_ref = 1 and res = 2"));
        }

        [Fact]
        public void ReadingsRebuildOfAMeterWhoseTypeIsNotInTheDictionaryRuns()
        {
            dm.ExecCommand("update t_schet set idtypeschet = 99 where idschet = 1");
            Assert.Null(Record.Exception(() => Recalc.RecalcPakazGr(dm, 1, 1, D, 0)));
        }

        [Fact]
        public void MeterBuiltInsKeepTheirOwnCacheAndTheNextCheckCountsQuartersOfThreeMonths()
        {
            Func.FiderId = 1;
            Func.Dt = D;
            Assert.Equal(100, Func.MeterSerial(D));
            Assert.Equal(1, Func.MeterType(D));
            Assert.Equal("EM", Func.MeterTypeName(D));
            dm.ExecCommand("insert into t_schetparam values (1, 'CHECK_YEAR', '2020'), (1, 'CHECK_QUARTER', '2'), (1, 'CHECK_INTERVAL', '8')");
            // Checked in the second quarter of 2020: the next check is due from July 2028.
            Assert.Equal(new DateTime(2028, 7, 1, 0, 0, 1), Func.MeterNextCheckDate());
        }

        [Fact]
        public void ScriptWithASyntaxErrorIsReportedWithItsLineAndRunsNothing()
        {
            Assert.Contains("line 2", ScriptWizardForm.CheckScript("a = Func.KT();\nif (a > 0 {\n  R = 1; }"));
            Assert.Equal("", ScriptWizardForm.CheckScript("a = Func.KT();\nif (a > 0) {\n  R = 1; }"));
            int res;
            string err;
            Assert.False(ecCalc.ExecuteScript("R = 1;\nR = (2 + ;", 1, D, 0, out res, out err));
            Assert.Contains("line 2", err);
        }

        [Fact]
        public void GroupImbalanceAndItsAllowedLimitFromTheReadings()
        {
            dm.ExecCommand("insert into t_fidersparam values (1, 'CALC_DR_IN', '1'), (2, 'CALC_DR_OUT', '1')");
            dm.ExecCommand("insert into d_autoread (idfiders, dt, dr, zn1, rcode) values (1, {0}, 1, 100, 100), (1, {1}, 1, 110, 100), (2, {0}, 1, 500, 100), (2, {1}, 1, 597, 100)",
                MainVar.DateToDateFormat(D), MainVar.DateToDateFormat(D.AddDays(1)));
            var group = new ConfTreeNode { Name = "1", Text = "Substation", TypeDenom = "OBJECT" };
            using (var frm = new UnbalanceForm(dm, group))
            {
                Assert.True(frm.Calc(D, D));
                DataGridViewRow parent = frm.Grid.Rows[0];
                Assert.Equal(100.0, parent.Cells["colIn"].Value);
                Assert.Equal(97.0, parent.Cells["colOut"].Value);
                Assert.Equal("3%", parent.Cells["colUnbalance"].Value);
                // Accuracy classes 0.5 (meter), 0.5 (CT), 1 (VT) on both sides: sqrt(1.5 + 1.5).
                Assert.Equal("1.73%", parent.Cells["colAUnbalance"].Value);
                Assert.Equal("4 / 4", parent.Cells["colDataFull"].Value);
            }
        }

        [Fact]
        public void ImbalanceTakesEachRatioOverThePartOfThePeriodItHolds()
        {
            // In's ratio 10 gives way to 20 from the second day.
            dm.ExecCommand("update t_fiderskoef set dtend = {0} where idfiders = 1; insert into t_fiderskoef (idfiders, dtstart, koef) values (1, {0}, 20)", MainVar.DateToDateFormat(D.AddDays(1)));
            dm.ExecCommand("insert into t_fidersparam values (1, 'CALC_DR_IN', '1')");
            dm.ExecCommand("insert into d_autoread (idfiders, dt, dr, zn1, rcode) values (1, {0}, 1, 100, 100), (1, {1}, 1, 110, 100), (1, {2}, 1, 130, 100)",
                MainVar.DateToDateFormat(D), MainVar.DateToDateFormat(D.AddDays(1)), MainVar.DateToDateFormat(D.AddDays(2)));
            using (var frm = new UnbalanceForm(dm, new ConfTreeNode { Name = "1", Text = "Substation", TypeDenom = "OBJECT" }))
            {
                Assert.True(frm.Calc(D, D.AddDays(1)));
                Assert.Equal(10 * 10 + 20 * 20.0, frm.Grid.Rows[0].Cells["colIn"].Value);
            }
        }

        [Fact]
        public void VoltageInKilovoltsIsTakenInVoltsAlsoWithAFraction()
        {
            Assert.Equal(10000, UnbalanceCalc.nx("10 кВ"));
            Assert.Equal(400, UnbalanceCalc.nx("0.4 кВ"));
            Assert.Equal(220, UnbalanceCalc.nx("220"));
        }

        [Fact]
        public void AllowedImbalanceIsUnknownWhenASideHasNoConsumption()
        {
            var recs = new List<UnbalanceCalc.UnbRec>
            {
                new UnbalanceCalc.UnbRec { Cons1 = 100, F1 = 100 * 100 },
                new UnbalanceCalc.UnbRec { Cons2 = 100, F2 = 100 * 100 }
            };
            Assert.Equal(Math.Sqrt(2), UnbalanceCalc.GetAUnbalance(recs), 6);
            Assert.True(double.IsNaN(UnbalanceCalc.GetAUnbalance(recs.Take(1).ToList())));
        }

        [Fact]
        public void FineOfALateBillByItsDaysAndTheBankRate()
        {
            dm.ExecCommand("insert into t_sysparam (idparam, paramtype, paramname, val) values (1700, 17, 'KOEF_NBU', '2')");
            dm.ExecCommand("insert into ibs_tarif (comp_ref, class_ref, dt, val) values (-1, 0, {0}, 10)", MainVar.DateToDateFormat(D.AddYears(-1)));
            dm.ExecCommand("insert into ibs_bill (id, noderef, b_d1, b_d2, b_type, b_num, b_date, d_pay) values (1, 2, {0}, {1}, '1', '7/24', {0}, {2})",
                MainVar.DateToDateFormat(D.AddDays(1)), MainVar.DateToDateFormat(D.AddDays(30)), MainVar.DateToDateFormat(D.AddDays(40)));
            dm.ExecCommand("insert into ibs_bill_sub (id, par, priz, val) values (1, 'ALLPAY', 0, '3650')");
            // Paid 10 days late.
            dm.ExecCommand("insert into ibs_pay (noderef, dt, suma, month_index) values (2, {0}, 3650, '7/24')", MainVar.DateToDateFormat(D.AddDays(50)));
            var table = new DataTable();
            foreach (string c in new[] { "colNR", "colSR", "colDP", "colSP", "colDF", "colDay", "colSD", "colRate", "colFine" })
                table.Columns.Add(c);

            DataTable fine = GetDataClass.GetFine(dm, "2", D, D.AddMonths(3), D.AddMonths(3), table);

            // 3650 * 10% * 2 / 365 per day, 10 days.
            Assert.Equal("10", fine.Rows[0]["colDay"]);
            Assert.Equal("20.00", fine.Rows[0]["colFine"]);
            Assert.Equal("20.00", dm.GetString("select paramval from t_nodeparam where idnode = 2 and paramdenom = 'IBS_FINE_VAL'"));
            Assert.Equal("Двадцять гривень 00 копійок", dm.GetString("select paramval from t_nodeparam where idnode = 2 and paramdenom = 'IBS_FINE_VAL_WORDS'"));
        }

        [Fact]
        public void BillAndBalanceFromTheVolumeTariffAndPayments()
        {
            dm.ExecCommand("insert into t_sysparam (idparam, paramtype, paramname, val) values (1701, 17, 'NDS', '20'), (1702, 17, 'NUM_DAYS', '5')");
            dm.ExecCommand("insert into t_nodeparam (idnode, paramdenom, paramval, dateval) values (2, 'IBS_TARIF_BILL', '2', {0}), (2, 'IBS_VOLUME_1K1A', '1000', {1}), (2, 'IBS_VOLUME_F1A', '1000', {1})",
                MainVar.DateToDateFormat(D.AddMonths(-1)), MainVar.DateToDateFormat(D));
            dm.ExecCommand("insert into ibs_pay (noderef, dt, suma, month_index) values (2, {0}, 2000, '2-1')", MainVar.DateToDateFormat(D.AddDays(14)));

            Assert.Equal(1, GetDataClass.GetBill(dm, "2", D, D.AddMonths(1).AddDays(-1), "1К", "0"));
            Assert.Equal("1000", dm.GetString("select val from ibs_bill_sub where par = 'VAL'"));
            Assert.Equal("2400.00", dm.GetString("select val from ibs_bill_sub where par = 'SUMALL'"));
            // The balance of the month: the payments less the volume at the tariff with VAT.
            Assert.Equal(-400, GetDataClass.getBalansCurrent(dm, 2, D, D.AddMonths(1).AddDays(-1), false));
        }

        [Fact]
        public void FineOfALateBillIsOnWhatTheOnTimePaymentsLeft()
        {
            dm.ExecCommand("insert into t_sysparam (idparam, paramtype, paramname, val) values (1700, 17, 'KOEF_NBU', '2')");
            dm.ExecCommand("insert into ibs_tarif (comp_ref, class_ref, dt, val) values (-1, 0, {0}, 10)", MainVar.DateToDateFormat(D.AddYears(-1)));
            dm.ExecCommand("insert into ibs_bill (id, noderef, b_d1, b_d2, b_type, b_num, b_date, d_pay) values (1, 2, {0}, {1}, '1', '7/24', {0}, {2})",
                MainVar.DateToDateFormat(D.AddDays(1)), MainVar.DateToDateFormat(D.AddDays(30)), MainVar.DateToDateFormat(D.AddDays(40)));
            dm.ExecCommand("insert into ibs_bill_sub (id, par, priz, val) values (1, 'ALLPAY', 0, '3650')");
            // Half paid on time, the other half 10 days late.
            dm.ExecCommand("insert into ibs_pay (noderef, dt, suma, month_index) values (2, {0}, 1825, '7/24'), (2, {1}, 1825, '7/24')",
                MainVar.DateToDateFormat(D.AddDays(35)), MainVar.DateToDateFormat(D.AddDays(50)));
            var table = new DataTable();
            foreach (string c in new[] { "colNR", "colSR", "colDP", "colSP", "colDF", "colDay", "colSD", "colRate", "colFine" })
                table.Columns.Add(c);

            DataTable fine = GetDataClass.GetFine(dm, "2", D, D.AddMonths(3), D.AddMonths(3), table);

            // 1825 * 10% * 2 / 365 per day, 10 days.
            Assert.Equal("1825.00", fine.Rows[0]["colSD"]);
            Assert.Equal("10.00", fine.Rows[0]["colFine"]);
            Assert.Equal("10.00", dm.GetString("select paramval from t_nodeparam where idnode = 2 and paramdenom = 'IBS_FINE_VAL'"));
        }

        [Fact]
        public void BillOfTwoClassesTakesEachClassVolumeAlone()
        {
            dm.ExecCommand("insert into t_sysparam (idparam, paramtype, paramname, val) values (1701, 17, 'NDS', '20')");
            dm.ExecCommand("insert into t_nodeparam (idnode, paramdenom, paramval, dateval) values (2, 'IBS_OPERATOR', '5', {0}), (2, 'IBS_VOLUME_F1A', '100', {1}), (2, 'IBS_VOLUME_F2A', '10', {1})",
                MainVar.DateToDateFormat(D.AddMonths(-1)), MainVar.DateToDateFormat(D));
            dm.ExecCommand("insert into ibs_tarif (comp_ref, class_ref, dt, val) values (5, 1, {0}, 2000), (5, 2, {0}, 3000)", MainVar.DateToDateFormat(D));

            Assert.Equal(1, GetDataClass.GetBill(dm, "2", D, D.AddMonths(1).AddDays(-1), "1РП", "0"));
            Assert.Equal("100", dm.GetString("select val from ibs_bill_sub where par = 'VAL' and priz = 1"));
            Assert.Equal("10", dm.GetString("select val from ibs_bill_sub where par = 'VAL' and priz = 2"));
            // 100 * 2 + 10 * 3, with VAT.
            Assert.Equal("276.00", dm.GetString("select val from ibs_bill_sub where par = 'SUMALL'"));
        }

        [Fact]
        public void BalanceOfTheDistributionPeriodTakesTheOperatorTariffOfEachClass()
        {
            dm.ExecCommand("insert into t_sysparam (idparam, paramtype, paramname, val) values (1701, 17, 'NDS', '20')");
            dm.ExecCommand("insert into t_nodeparam (idnode, paramdenom, paramval, dateval) values (2, 'IBS_OPERATOR', '5', {0}), (2, 'IBS_VOLUME_F1A', '100', {1}), (2, 'IBS_VOLUME_F2A', '10', {1})",
                MainVar.DateToDateFormat(D.AddMonths(-1)), MainVar.DateToDateFormat(D));
            dm.ExecCommand("insert into ibs_tarif (comp_ref, class_ref, dt, val) values (5, 1, {0}, 2000), (5, 2, {0}, 3000)", MainVar.DateToDateFormat(D));

            // No payments; 100 * 2 + 10 * 3, with VAT.
            Assert.Equal(-276, GetDataClass.getBalansCurrent(dm, 2, D, D.AddMonths(1).AddDays(-1), true));
        }

        [Fact]
        public void BalanceOfTwoMonthsTakesEachMonthVolumeAlone()
        {
            dm.ExecCommand("insert into t_sysparam (idparam, paramtype, paramname, val) values (1701, 17, 'NDS', '20')");
            dm.ExecCommand("insert into t_nodeparam (idnode, paramdenom, paramval, dateval) values (2, 'IBS_TARIF_BILL', '2', {0}), (2, 'IBS_VOLUME_F1A', '1000', {1}), (2, 'IBS_VOLUME_F1A', '1000', {2})",
                MainVar.DateToDateFormat(D.AddMonths(-1)), MainVar.DateToDateFormat(D), MainVar.DateToDateFormat(D.AddMonths(1)));

            // No payments; 1000 at 2 in each month, with VAT.
            Assert.Equal(-4800, GetDataClass.getBalansCurrent(dm, 2, D, D.AddMonths(2).AddDays(-1), false));
        }

        [Theory]
        [InlineData(1234.5, "Одна тисяча двісті тридцять чотири гривні 50 копійок")]
        [InlineData(21.01, "Двадцять одна гривня 01 копійка")]
        [InlineData(2000012, "Два мільйони дванадцять гривень 00 копійок")]
        public void SumInWords(double sum, string words)
        {
            Assert.Equal(words, NumByWords.UkrPhrase((decimal)sum));
        }

        /// <summary>The export template where the program looks for it (the test runner's folder).</summary>
        private static void PutTemplate()
        {
            string dir = Path.Combine(Application.StartupPath, "Reports", "Templates");
            Directory.CreateDirectory(dir);
            File.Copy(Path.Combine(TestDb.OutDir, "Reports", "Templates", "ExportConf.xls"), Path.Combine(dir, "ExportConf.xls"), true);
        }

        private void Configuration()
        {
            dm.ExecCommand("insert into t_ports (idports, nameports, idtypeport, ipport, ipadres, period, active) values (1, 'Modem pool', 1, 4001, '127.0.0.1', 30, 1)");
            dm.ExecCommand("insert into t_portdescr values (1, 1), (1, 2)");
            dm.ExecCommand("insert into t_reqtree (idnode, typenode, namenode, objref, parentref, sortnum) values (1, 'PORT', 'Modem pool', 1, 0, 1)");
        }

        [Fact]
        public void ConfigurationExportedToASpreadsheetImportsIntoAnEmptyDatabase()
        {
            PutTemplate();
            Configuration();
            string file = Path.Combine(Path.GetTempPath(), "ExportConf.xls");
            File.Delete(file);
            IEConf.ExportConfToExcel(dm, "1,2");
            Assert.True(File.Exists(file));

            DM empty = TestDb.Create("ectest_confimport");
            try
            {
                empty.ExecCommand("insert into sp_typeschet (idtypeschet, nametypeschet, nametype, schetmode, etype) values (1, 'EM', 'E-meter', 1, 1)");
                Assert.True(IEConf.ImportConfFromExcel(empty, file, D, 1, logger, Office.ATableDocument.GetInstance(), false));
                Assert.Equal("Substation", empty.GetString("select nodename from t_conftree where typedenom = 'OBJECT'"));
                Assert.Equal("In,Out", empty.GetString("select string_agg(namefider, ',' order by namefider) from t_fiders"));
                Assert.Equal("100,200", empty.GetString("select string_agg(cast(serial as varchar), ',' order by serial) from t_schet"));
                Assert.Equal(10, empty.GetDouble("select koef from t_fiderskoef k join t_fiders f on f.idfiders = k.idfiders where namefider = 'In'"));
                Assert.Equal(2, empty.GetNumber("select count(*) from t_portdescr d join t_ports p on p.idports = d.idports where p.nameports = 'Modem pool' and p.ipport = 4001"));
                Assert.Equal(2, empty.GetNumber("select count(*) from t_conftree where typedenom = 'METER'"));
            }
            finally
            {
                empty.Disconnect();
            }
        }

        [Theory]
        [InlineData("Out", "In", "Out")]
        [InlineData("In", "Out", "Out")]
        [InlineData("In", "O`Neil", "O'Neil")]
        public void ImportRefusesARowWithAMalformedNumberAndTakesTheOthers(string refused, string taken, string second)
        {
            PutTemplate();
            Configuration();
            dm.ExecCommand("update t_fiders set namefider = '{0}' where idfiders = 2; update t_conftree set nodename = '{0}' where idnode = 3", second.Replace("'", "''"));
            dm.ExecCommand("insert into t_nodeparam (idnode, paramdenom, paramval, dateval) values (2, 'ACC_TRANS_POWER', '5', '2000-01-01'), (3, 'ACC_TRANS_POWER', '5', '2000-01-01')");
            string file = Path.Combine(Path.GetTempPath(), "ExportConf.xls");
            IEConf.ExportConfToExcel(dm, "1,2");
            IWorkbook book;
            using (var fs = File.OpenRead(file))
                book = new HSSFWorkbook(fs);
            ISheet sheet = book.GetSheetAt(0);
            int numCol = Enumerable.Range(0, sheet.GetRow(0).LastCellNum).First(c => sheet.GetRow(0).GetCell(c).StringCellValue.Contains("\u2116"));
            int row = Enumerable.Range(1, sheet.LastRowNum).First(r => sheet.GetRow(r).Cells.Any(c => c.CellType == CellType.String && c.StringCellValue == refused));
            sheet.GetRow(row).GetCell(numCol).SetCellValue("two");
            using (var fs = File.Create(file))
                book.Write(fs);

            DM empty = TestDb.Create("ectest_confimport");
            try
            {
                empty.ExecCommand("insert into sp_typeschet (idtypeschet, nametypeschet, nametype, schetmode, etype) values (1, 'EM', 'E-meter', 1, 1)");
                var log = new ecLogger(Path.Combine(Path.GetTempPath(), "conf-tests"), "Import.log", MsgType.TRACE, IntPtr.Zero, null);
                IEConf.ImportConfFromExcel(empty, file, D, 1, log, Office.ATableDocument.GetInstance(), false);
                Assert.Equal(taken, empty.GetString("select string_agg(namefider, ',') from t_fiders"));
                // The refused row's parameters on the second sheet are skipped, the others' taken.
                Assert.Equal(taken, empty.GetString("select nodename from t_conftree t join t_nodeparam p on p.idnode = t.idnode where p.paramdenom = 'ACC_TRANS_POWER'"));
            }
            finally
            {
                empty.Disconnect();
            }
        }
    }
}
