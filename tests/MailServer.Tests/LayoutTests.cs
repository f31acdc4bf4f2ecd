using System;
using System.Globalization;
using System.IO;
using System.Linq;
using ARM;
using Common;
using MailServer.Dispatcher;
using Xunit;

namespace MailServer.Tests
{
    /// <summary>The layout formats built by the mail server's DeParser for a task and a day, and the rules of their values.</summary>
    [Collection("mail")]
    public class LayoutTests
    {
        private readonly MailFixture fx;

        public LayoutTests(MailFixture fx)
        {
            this.fx = fx;
        }

        private string Build(MaketTypes format, DateTime day, out SMaketProcessingResult result, string extra = "drrplus = 0, drrminus = 0")
        {
            int tr = fx.Transport(TransportType.ByFile, 'O');
            var task = fx.Task(format, tr, day, extra);
            string file = Path.Combine(fx.Dir, format + "_" + Guid.NewGuid().ToString("N") + ".txt");
            var parser = new DeParser(file, format, task, day) { SessionId = fx.Dm.GetMaxInt("idarc", "ms_archive") };
            result = parser.Start();
            return File.ReadAllText(parser.FileName, System.Text.Encoding.GetEncoding(1251));
        }

        /// <summary>Quarter q of a 15-minute meter's day as polling writes it: that of hour h holds h/4.</summary>
        private void PollQuarter(DateTime day, int q)
        {
            fx.Dm.ExecCommand("SELECT addtodata(1, '" + day.AddMinutes((q - 1) * 15).ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture) + "', " + ((q + 3) / 4 / 4.0).ToString(CultureInfo.InvariantCulture) + ", 1, 1, 1, 29, 0, 255, 100, 0)");
        }

        /// <summary>Feeder 1's meter as a 15-minute one (idgrcom 3) while poll runs, then back to 30 minutes.</summary>
        private void AsQuarterHourMeter(Action poll)
        {
            fx.Dm.ExecCommand("UPDATE t_schet SET idgrcom = 3 WHERE idschet = 1");
            try
            {
                poll();
            }
            finally
            {
                fx.Dm.ExecCommand("UPDATE t_schet SET idgrcom = 40 WHERE idschet = 1");
            }
        }

        [Theory]
        [InlineData(MaketTypes.Maket_30817, "((//30817:230510:0001:++", "(1011):60.000:2.500:2.500:")]
        [InlineData(MaketTypes.Maket_30917, "((//30917:230510:1:++", "(1011):60.000:1.250:1.250:")]
        [InlineData(MaketTypes.Maket_30900, "((//30900:230510:0001:1:++", "(3.1.N):60.000:2.500:")]
        [InlineData(MaketTypes.Maket_4024, "((//4024:230510:0++", "(101:01:30):000120.000:5.000:")]
        [InlineData(MaketTypes.Maket_DES, "< DATE=100523; FORMAT=KWT.H >", "< ID=101; E=60.000:2.500,2.500,")]
        [InlineData(MaketTypes.Maket_EvreVik, "230510", "101   60.000")]
        [InlineData(MaketTypes.Maket_UPPD, "((//UPPD:230510:1:++", "(101):60.000:2.500_100:")]
        [InlineData(MaketTypes.Maket_XML, "<Package", "<Scale IsActive=\"true\" IsBackward=\"true\" Value=\"1000.500\" />")]
        [InlineData(MaketTypes.Maket_Excel, "", "101;00;01;1001.000;")]
        public void Format_OfTheDay(MaketTypes format, string header, string row)
        {
            var day = new DateTime(2023, 5, 10);
            fx.Profile(day, 1, i => 1.25);
            fx.Profile(day, 2, i => 0.5);
            fx.Reading(day, 1, 1000.5);
            fx.Reading(day.AddDays(-1), 1, 1000.5);
            fx.Reading(day, 2, 10);
            fx.Reading(day.AddDays(-1), 2, 10);
            SMaketProcessingResult res;
            string text = Build(format, day, out res);
            Assert.Contains(header, text);
            Assert.Contains(row, text);
            Assert.Equal(eMaketReturnCode.DataOk, res.ReturnCode);
        }

        [Fact]
        public void Template_TagsFilledPerRow()
        {
            var day = new DateTime(2023, 5, 12);
            fx.Profile(day, 1, i => 1.25);
            fx.Profile(day, 2, i => 0.5);
            fx.Dm.ExecCommand("INSERT INTO ms_maket (idmaket, maketname, idclass) VALUES (50, 'Template', 4)");
            fx.Dm.ExecCommand("INSERT INTO ms_template (idmaket, templatemaket) VALUES (50, '<header>HDR <ReportDateTime format=\"dd.MM.yyyy\"/><CRLF/></header><body><Fider_Name/>;<Dr/>;<SumGR/><CRLF/></body><footer>END</footer>')");
            SMaketProcessingResult res;
            string text = Build((MaketTypes)50, day, out res);
            string[] lines = text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(new[] { "HDR 12.05.2023", "Feeder 1;1;60.000", "Feeder 1;2;24.000", "END" }, lines);
        }

        [Fact]
        public void Template_TagsWithoutOptionsKeepTheirDefaults()
        {
            // CurrentDateTime without format is written as yyMMddHHmmss; Autoread without devider parts its zones by a space.
            var day = new DateTime(2023, 5, 20);
            fx.Reading(day, 1, 1000.5);
            fx.Dm.ExecCommand("INSERT INTO ms_maket (idmaket, maketname, idclass) VALUES (51, 'Template readings', 4)");
            fx.Dm.ExecCommand("INSERT INTO ms_template (idmaket, templatemaket) VALUES (51, '<header><CurrentDateTime/><CRLF/></header><body><Fider_Name/>;<Autoread/><CRLF/></body>')");
            SMaketProcessingResult res;
            string[] lines = Build((MaketTypes)51, day, out res, "draminus = 0, drrplus = 0, drrminus = 0").Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Matches("^[0-9]{12}$", lines[0]);
            Assert.Equal(4, lines.First(l => l.StartsWith("Feeder 1;")).Substring("Feeder 1;".Length).Split(' ').Length);
        }

        [Fact]
        public void Uppd_TheManualSendingStepWritesTheDay()
        {
            // Conf's second step of a manual send (command 6) builds the layout to send, as a plain run does.
            var day = new DateTime(2023, 5, 21);
            fx.Profile(day, 1, i => 1.25);
            int tr = fx.Transport(TransportType.ByFile, 'O');
            var task = fx.Task(MaketTypes.Maket_UPPD, tr, day, "drrplus = 0, drrminus = 0");
            task.UPPDManualStep = UPPDManualStep.UPPD_DATA_SENDING;
            var parser = new DeParser(Path.Combine(fx.Dir, "uppd_sending.txt"), MaketTypes.Maket_UPPD, task, day) { SessionId = fx.Dm.GetMaxInt("idarc", "ms_archive") };
            parser.Start();
            Assert.Contains("(101):60.000:2.500_100:", File.ReadAllText(parser.FileName, System.Text.Encoding.GetEncoding(1251)));
        }

        private static FileStream Received(string dir, string name, string text)
        {
            string file = Path.Combine(dir, name);
            File.WriteAllText(file, text);
            return new FileStream(file, FileMode.Open, FileAccess.Read);
        }

        [Fact]
        public void Received30900_FractionsThatAddUpToTheControlSumAreKept()
        {
            // 0.1 + 0.2 is the control sum 0.3, though not in binary fractions.
            int tr = fx.Transport(TransportType.ByFile, 'I');
            var task = fx.Task(MaketTypes.Maket_30900, tr, new DateTime(2023, 5, 22), "objectid = '0001'");
            string text = "((//30900:230522:0001:1:++\r\n(3.1):0.3:0.1:0.2:" + string.Join(":", Enumerable.Repeat("0", 22)) + ":==\r\n))\r\n";
            var res = new SMaketProcessingResult();
            using (var fin = Received(fx.Dir, "30900_fractions.txt", text))
            {
                var maket = new MailServer.Parser.PMaket30900(task).DoParsing(fin, ref res, tr);
                Assert.Single(maket.ParamList);
            }
        }

        [Fact]
        public void ReceivedTariffTable_IsKeptAsATariffTable()
        {
            // The parsed table goes on to the tariff table's own storing, not to that of payments.
            string text = "Тарифи березень 2023р" + new string(';', 24) + "\r\n1;" + string.Join(";", Enumerable.Range(1, 24)) + "\r\n";
            var res = new SMaketProcessingResult();
            using (var fin = Received(fx.Dir, "tariffs.csv", text))
            {
                var maket = new MailServer.Parser.PMaketIBSTariff().DoParsing(fin, ref res, 0);
                Assert.IsType<MailServer.Parser.PMaketIBSTariff>(maket);
                Assert.Equal(25, maket.ParamList.Count);
            }
        }

        [Fact]
        public void ReceivedSupplierData_TheRepeatedHourIsKeptAfterTheDay()
        {
            // On the last Sunday of October 03:00 comes twice; the second (given by its other clock) goes to the slot after hour 24.
            var task = fx.Task(MaketTypes.Maket_IBS_SupplierData_MMS, fx.Transport(TransportType.ByFile, 'I'), new DateTime(2023, 10, 29), "objectid = '5'");
            string text = "Period;F1\r\n-\r\nVersion;5_1\r\n29.10.2023 02:00:00 - 02:00:00;1\r\n29.10.2023 03:00:00 - 03:00:00;2\r\n29.10.2023 03:00:00 - 02:00:00;3\r\n29.10.2023 04:00:00 - 04:00:00;4\r\n";
            var res = new SMaketProcessingResult();
            using (var fin = Received(fx.Dir, "supplier.csv", text))
            {
                var maket = new MailServer.Parser.PMaketIBSSupplierDataMMS(task).DoParsing(fin, ref res, 0);
                var day = ((System.Collections.Generic.Dictionary<DateTime, System.Collections.Generic.List<MailServer.Parser.IPMaket.MaketData>>)maket.ParamList[0])[new DateTime(2023, 10, 29)].Single();
                Assert.Equal(25, day.mParam.Length);
                Assert.Equal(new double[] { 1, 2, 4, 3 }, new[] { 2, 3, 4, 24 }.Select(h => day.mParam[h].Val));
            }
        }

        [Fact]
        public void Sending_TakesTheNewestFileOfTheMask()
        {
            var day = new DateTime(2023, 5, 13);
            int tr = fx.Transport(TransportType.ByFile, 'O');
            var task = fx.Task(MaketTypes.Maket_Sending, tr, day, "filemask = 'ready_<yyyyMMdd>.csv'");
            string outbox = Program.dbManager.GetTransportRecord(tr).OutboxPath;
            File.WriteAllText(Path.Combine(outbox, "ready_20230512.csv"), "old");
            File.SetCreationTime(Path.Combine(outbox, "ready_20230512.csv"), DateTime.Now.AddHours(-1));
            File.WriteAllText(Path.Combine(outbox, "ready_20230513.csv"), "new");
            var parser = new DeParser(Path.Combine(fx.Dir, "sending.txt"), MaketTypes.Maket_Sending, task, day);
            parser.Start();
            Assert.Equal("new", File.ReadAllText(parser.FileName));
        }

        [Fact]
        public void Completeness_MissingHalfHoursLowerIt()
        {
            var day = new DateTime(2023, 5, 14);
            fx.Profile(day, 1, i => 1, 46);
            SMaketProcessingResult res;
            Build(MaketTypes.Maket_30817, day, out res, "draminus = 0, drrplus = 0, drrminus = 0");
            Assert.Equal(eMaketReturnCode.DataNotFull, res.ReturnCode);
            Assert.Equal((1 - 2 / 48.0) * 100, res.DataPercentage, 6);
        }

        [Fact]
        public void Day25Hours_TheRepeatedHourIsTheTwentyFifthValue()
        {
            // The last Sunday of October: 03:00 - 04:00 comes twice (ind 7 and 8 again, h25).
            var day = new DateTime(2023, 10, 29);
            fx.Profile(day, 1, i => i == 7 || i == 8 ? 2 : 1, 48, new[] { 7, 8 });
            SMaketProcessingResult res;
            string text = Build(MaketTypes.Maket_30817, day, out res, "draminus = 0, drrplus = 0, drrminus = 0");
            string row = text.Split('\n').First(l => l.StartsWith("(1011)")).TrimEnd();
            string[] values = row.Split(':');
            Assert.Equal(1 + 1 + 25, values.Length);
            Assert.Equal("54.000", values[1]);
            Assert.Equal("4.000", values[2 + 3]);
            Assert.Equal("4.000", values[2 + 24]);
            Assert.Equal(eMaketReturnCode.DataOk, res.ReturnCode);
        }

        [Fact]
        public void Day25Hours_InQuarterHoursTheRepeatedHourTakesTheLastFourSlots()
        {
            // The last Sunday of October, its half-hours split into quarters: 96 slots and the repeated hour's four.
            var day = new DateTime(2024, 10, 27);
            fx.Profile(day, 1, i => i == 7 || i == 8 ? 2 : 1, 48, new[] { 7, 8 });
            int tr = fx.Transport(TransportType.ByFile, 'O');
            var task = fx.Task(MaketTypes.Maket_30817, tr, day, "draminus = 0, drrplus = 0, drrminus = 0");
            var data = Program.dbManager.GetFiderDataGR(task, day, true, false, MainVar.IntegrPeriodQuarterHour).First(f => f.dr == 1);
            Assert.Equal(100, data.val.Length);
            Assert.Equal(0.5, data.val[0].val, 6);
            Assert.Equal(new[] { 1.0, 1.0, 1.0, 1.0 }, data.val.Skip(96).Select(v => v.val));
            Assert.Equal(54, data.val_summ, 6);
        }

        [Fact]
        public void QuarterHours_TheDayTotalIsTheSumOfTheRoundedSlots()
        {
            // Half-hours of 0.35 split into quarters of 0.175, rounded to integers with the tail carried: the day is 17, not 16.8.
            var day = new DateTime(2023, 7, 11);
            fx.Profile(day, 1, i => 0.35);
            int tr = fx.Transport(TransportType.ByFile, 'O');
            var task = fx.Task(MaketTypes.Maket_30817, tr, day, "draminus = 0, drrplus = 0, drrminus = 0, roundtype = 4, roundplace = 0");
            var data = Program.dbManager.GetFiderDataGR(task, day, true, false, MainVar.IntegrPeriodQuarterHour).First(f => f.dr == 1);
            Assert.Equal(17, data.val.Sum(v => v.val), 6);
            Assert.Equal(17, data.val_summ, 6);
        }

        [Fact]
        public void AutoCompensation_TheTaskOwnCompensationsOfTheDayGoToItsArchive()
        {
            // A compensation of feeder 1 from the task's earlier archive of the day, and one from another task's archive.
            var day = new DateTime(2023, 6, 5);
            int tr = fx.Transport(TransportType.ByFile, 'O');
            var task = fx.Task(MaketTypes.Maket_30817, tr, day, "combine_bitmap = 1025, draminus = 0, drrplus = 0, drrminus = 0");
            var other = fx.Task(MaketTypes.Maket_30817, tr, day, "combine_bitmap = 1025");
            int arc = fx.Dm.GetMaxInt("idarc", "ms_archive");
            fx.Dm.ExecCommand("INSERT INTO ms_archive (idarc, idtask, dtdata) VALUES ({0}, {1}, '2023-06-05'), ({2}, {3}, '2023-06-05')", arc, task.TaskId, arc + 1, other.TaskId);
            fx.Dm.ExecCommand("INSERT INTO ms_compensation (src_idarc_ref, fidersid, directionid, val) VALUES ({0}, 1, 1, 0.5), ({1}, 1, 1, 0.5)", arc, arc + 1);
            task.IdSession = arc + 2;
            Program.dbManager.GetFiderDataGR(task, day, true, false, MainVar.IntegrPeriodHalfHour);
            Assert.Equal(arc + 2, fx.Dm.GetNumber("select coalesce(dst_idarc_ref, 0) from ms_compensation where src_idarc_ref = {0}", arc));
            Assert.Equal(0, fx.Dm.GetNumber("select count(*) from ms_compensation where src_idarc_ref = {0} and dst_idarc_ref is not null", arc + 1));
        }

        [Fact]
        public void FiderFilter_APollFilterThatFindsNoFeederLetsNoneThrough()
        {
            // Feeder 1's meter of type 102 on no port, concentrator or master: no poll filter finds it until it is on an active port.
            fx.Dm.ExecCommand("UPDATE t_schet SET idtypeschet = 102, idsubtypeschet = 102 WHERE idschet = 1");
            try
            {
                Assert.Equal("-1,1", Program.dbManager.GetFilterFiders("102", -1));
                Assert.Equal("-2", Program.dbManager.GetFilterFiders("102", 0));
                Assert.Equal("-2", Program.dbManager.GetFilterFiders("-1", 0));
                Assert.Equal("-2", Program.dbManager.GetFilterFiders("-1", 1));
                fx.Dm.ExecCommand("INSERT INTO t_ports (idports, nameports, active) VALUES (901, 'Port 901', 1)");
                fx.Dm.ExecCommand("INSERT INTO t_portdescr (idports, idfiders) VALUES (901, 1)");
                Assert.Equal("-1,1", Program.dbManager.GetFilterFiders("102", 0));
                Assert.Equal("-1,1", Program.dbManager.GetFilterFiders("-1", 0));
            }
            finally
            {
                fx.Dm.ExecCommand("DELETE FROM t_portdescr WHERE idports = 901");
                fx.Dm.ExecCommand("DELETE FROM t_ports WHERE idports = 901");
                fx.Dm.ExecCommand("UPDATE t_schet SET idtypeschet = NULL, idsubtypeschet = NULL WHERE idschet = 1");
            }
        }

        [Fact]
        public void Day23Hours_IsCompleteWithoutTheSkippedHour()
        {
            // The last Sunday of March: 03:00 - 04:00 does not exist (ind 7 and 8).
            var day = new DateTime(2023, 3, 26);
            fx.Profile(day, 1, i => 1);
            fx.Dm.ExecCommand("DELETE FROM d_gr30 WHERE idfiders = 1 AND dr = 1 AND dt >= '2023-03-26' AND dt < '2023-03-27' AND ind in (7, 8)");
            SMaketProcessingResult res;
            Build(MaketTypes.Maket_30817, day, out res, "draminus = 0, drrplus = 0, drrminus = 0");
            Assert.Equal(100, res.DataPercentage, 6);
            Assert.Equal(100, Program.dbManager.DataIntegrutyCheck(24, 23, day).DataPercentage, 6);
            Assert.Equal(100, Program.dbManager.DataIntegrutyCheck(48, 50, new DateTime(2023, 10, 29)).DataPercentage, 6);
        }

        [Fact]
        public void QuarterHourMeter_AnUpdateFromInsideAHalfHourRemakesItWhole()
        {
            // Polled to 07:15 and updated, then the rest updated from the first new quarter's time, as the Requester does: half-hour 15 gets both its quarters.
            var day = new DateTime(2023, 5, 18);
            AsQuarterHourMeter(() =>
            {
                for (int q = 1; q <= 96; q++)
                {
                    PollQuarter(day, q);
                    if (q == 29)
                        fx.Dm.ExecCommand("SELECT fupdate_gr30(1, '18.05.2023 00:00:00', '19.05.2023')");
                }
                fx.Dm.ExecCommand("SELECT fupdate_gr30(1, '18.05.2023 07:15:00', '19.05.2023')");
            });

            SMaketProcessingResult res;
            string text = Build(MaketTypes.Maket_30917, day, out res, "draminus = 0, drrplus = 0, drrminus = 0");
            Assert.Contains("(1011):300.000:" + string.Join(":", Enumerable.Range(1, 48).Select(k => ((k + 1) / 2 / 2.0).ToString("0.000", CultureInfo.InvariantCulture))) + "::", text);
        }

        [Fact]
        public void QuarterHourMeter_ItsPolledDayIsSentInHalfHours()
        {
            // A 15-minute meter's day as polling stores it (quarter of hour h holds h/4): quarters 2k - 1 and 2k make half-hour k.
            var day = new DateTime(2023, 5, 17);
            AsQuarterHourMeter(() =>
            {
                for (int q = 1; q <= 96; q++)
                    PollQuarter(day, q);
                fx.Dm.ExecCommand("SELECT fupdate_gr30(1, '17.05.2023', '18.05.2023')");
            });
            Assert.Equal(48, fx.Dm.GetNumber("select count(*) from d_gr30 where idfiders = 1 and dr = 1 and dt >= '2023-05-17' and dt < '2023-05-18'"));

            SMaketProcessingResult res;
            string text = Build(MaketTypes.Maket_30817, day, out res, "draminus = 0, drrplus = 0, drrminus = 0");
            Assert.Contains("(1011):300.000:" + string.Join(":", Enumerable.Range(1, 24).Select(h => h + ".000")) + "\n", text);
            Assert.Equal(eMaketReturnCode.DataOk, res.ReturnCode);
            text = Build(MaketTypes.Maket_30917, day, out res, "draminus = 0, drrplus = 0, drrminus = 0");
            Assert.Contains("(1011):300.000:" + string.Join(":", Enumerable.Range(1, 48).Select(k => ((k + 1) / 2 / 2.0).ToString("0.000", CultureInfo.InvariantCulture))) + "::", text);
            Assert.Equal(eMaketReturnCode.DataOk, res.ReturnCode);
        }

        [Fact]
        public void QuarterHourMeter_AHalfHourLackingAQuarterIsIncomplete()
        {
            // The polled day without quarter 29 (07:00 - 07:15): half-hour 15 stands at 07:00 with its one quarter, half of it covered.
            var day = new DateTime(2023, 5, 19);
            AsQuarterHourMeter(() =>
            {
                for (int q = 1; q <= 96; q++)
                    if (q != 29)
                        PollQuarter(day, q);
                fx.Dm.ExecCommand("SELECT fupdate_gr30(1, '19.05.2023', '20.05.2023')");
            });
            Assert.Equal(50, fx.Dm.GetNumber("select integrity from d_gr30 where idfiders = 1 and dr = 1 and dt = '2023-05-19 07:00' and ind = 15"));

            SMaketProcessingResult res;
            Build(MaketTypes.Maket_30817, day, out res, "draminus = 0, drrplus = 0, drrminus = 0");
            Assert.Equal(eMaketReturnCode.DataNotFull, res.ReturnCode);
            Assert.Equal((1 - 1 / 48.0) * 100, res.DataPercentage, 6);
        }

        [Fact]
        public void TailedRounding_CarriesTheRemainderToTheNextValue()
        {
            double tail = 0;
            var rounded = new[] { 1.4, 1.4, 1.4 }.Select(v => { Program.dbManager.RoundProcessing(ERoundType.TAILED_MATH, 0, ref tail, ref v); return v; }).ToArray();
            Assert.Equal(new double[] { 1, 2, 1 }, rounded);
            Assert.Equal(0.2, tail, 6);

            // Through a layout: hours of 0.7 rounded to integers keep the day's total (16.8 -> 17): 1, 0, 1, ...
            var day = new DateTime(2023, 5, 15);
            fx.Profile(day, 1, i => 0.35);
            SMaketProcessingResult res;
            string text = Build(MaketTypes.Maket_30817, day, out res, "draminus = 0, drrplus = 0, drrminus = 0, roundtype = 4, roundplace = 0, number_mask = '0'");
            string[] values = text.Split('\n').First(l => l.StartsWith("(1011)")).TrimEnd().Split(':');
            Assert.Equal(17, values.Skip(2).Sum(v => int.Parse(v)));
            Assert.Equal(new[] { "1", "0", "1" }, values.Skip(2).Take(3));
        }

        [Fact]
        public void NumberMask_CutsTheFractionWithoutCarryIntoTheWholePartAndKeepsTheSign()
        {
            Assert.Equal("2.99", 2.999.ToStringOur("0.00"));
            Assert.Equal("-2.99", (-2.999).ToStringOur("0.00"));
            Assert.Equal("-0.50", (-0.5).ToStringOur("0.00"));
        }

        [Fact]
        public void NoData_EndsWithItsCode()
        {
            var day = new DateTime(2023, 5, 16);
            int tr = fx.Transport(TransportType.ByFile, 'O');
            var task = fx.Task(MaketTypes.Maket_30817, tr, day, "draminus = 0, drrplus = 0, drrminus = 0");
            var t = new DeParsingTask(MaketTypes.Maket_30817, task, Program.dbManager.GetTransportRecord(tr));
            Assert.Equal(ETaskResult.DataError, t.TaskRealization(true, true));
            Assert.EndsWith(":2 " + ARM.Properties.CommonResource.colTrans + " :Ok", fx.Dm.GetString("select result from ms_archive where idtask = {0}", task.TaskId));
        }
    }
}
