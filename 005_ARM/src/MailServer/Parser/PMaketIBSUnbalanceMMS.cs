/*
 * Reads a semicolon-separated tariff file into a list of TariffValue records, then writes each
 * record to the ibs_tarif table as two rows. DoParsing treats the first line as a header that must
 * have at least 12 columns. It turns every later line into either a TariffValue or a null
 * placeholder, stored in ParamList, and returns a clone of the parser. AddToDataBase reads that
 * ParamList back from the SMaketItem. It logs the date range and zone names, runs a
 * delete-then-insert pair for each record, and reports the share of the two writes per line that
 * succeeded.
 */
using System;
using System.Linq;
using System.IO;
using ARM.Dispatcher;
using Common;
using ARM;
using ARM.Properties;

namespace MailServer.Parser
{
    internal class PMaketIBSUnbalanceMMS : IPMaket
    {
        /// <summary>
        /// Position matters: a row's zone number is its index here plus one, so "CA_UA_IPS" becomes
        /// 1 and "CA_UA_BEI" becomes 2.
        /// </summary>
        private readonly string[] Zones = new string[] { "CA_UA_IPS", "CA_UA_BEI" };

        public PMaketIBSUnbalanceMMS()
        {
            maket = MaketTypes.Meket_IBS_Unbalance_MMS;
        }

        public override IPMaket DoParsing(FileStream fin, ref SMaketProcessingResult outDataResult, int inTransport)
        {
            // Direction words compared case-insensitively against column 5; a match on the first
            // entry sets DirDown to true.
            var strUpDown = new[] { "Вниз", "Вгору" };

            StreamReader sr = new StreamReader(fin, System.Text.Encoding.Default);
            String line;

            while ((line = sr.ReadLine()) != null)
            {
                // The first line read here is the header and is only checked for width; the inner
                // loop consumes every remaining line, so the outer loop runs at most once and an
                // empty file returns null.
                String[] words7 = line.Split(';');
                if (words7.Length < 12)
                    throw new Exception(CommonResource.errWrongColumnsNumber);

                // Every data line adds exactly one entry, either a value or null, so AddToDataBase
                // can use the list count as the number of lines.
                ParamList = new System.Collections.ArrayList();

                try
                {
                    while ((line = sr.ReadLine()) != null)
                    {
                        words7 = line.Split(';');
                        var tv = new TariffValue();

                        // Columns 2 to 6 and 9 are read below, so a line with fewer than 10
                        // columns becomes a null placeholder.
                        if (words7.Length < 10)
                        {
                            ParamList.Add(null);
                            continue;
                        }

                        if (!Zones.Contains(words7[2]))
                        {
                            ParamList.Add(null);
                            continue;
                        }
                        tv.Zone = Array.IndexOf(Zones,words7[2])+1; // 1 - ИПС, 2 - БЕИ

                        DateTime dtHour = DateTime.MinValue;
                        DateTime dtDay;

                        if (!DateTime.TryParseExact(words7[3], MainVar.cDT, null, System.Globalization.DateTimeStyles.None, out dtDay) || // parse date of profile
                            !DateTime.TryParseExact(words7[4].SplitRemoveEmpty('-')[0], MainVar.cTime, null, System.Globalization.DateTimeStyles.None, out dtHour) ) // get hour from given by file period of time
                        {
                            ParamList.Add(null);
                            continue;
                        }

                        // Only the hour and minute of the start of the column-4 period are added
                        // to the column-3 day; the end of the period is ignored.
                        tv.Dt = dtDay.AddHours(dtHour.Hour).AddMinutes(dtHour.Minute);

                        if (!strUpDown.Select(d => d.ToLower()).Contains(words7[5].ToLower()))
                        {
                            ParamList.Add(null);
                            continue;
                        }
                        tv.DirDown = words7[5].ToLower() == strUpDown[0].ToLower(); // напрвление: true - вниз, false - вверх

                        // Keeps only digits, commas and dots, so "1 234,5 грн" becomes "1234,5";
                        // an empty result parses as 0.
                        string sVal = string.Join(string.Empty, words7[6].ToCharArray().Where(ch => (Char.IsDigit(ch) || ch == ',' || ch == '.')).Select(ch => ch.ToString()).ToArray()); // Величина обмана: 'IBS Провер'
                        double ivTst;
                        if (!double.TryParse(string.IsNullOrEmpty(sVal) ? "0" : sVal.ReplaceDecSeparator(""), out ivTst))
                        {
                            ParamList.Add(null);
                            continue;
                        }
                        tv.Val = ivTst;

                        sVal = string.Join(string.Empty, words7[9].ToCharArray().Where(ch => (Char.IsDigit(ch) || ch == ',' || ch == '.')).Select(ch => ch.ToString()).ToArray()); // Стоимость 1 кВт.: 'Стоимость IBS Провер 1 кВт'
                        double dlTst;
                        if (!double.TryParse(string.IsNullOrEmpty(sVal) ? "0" : sVal.ReplaceDecSeparator(""), out dlTst))
                        {
                            ParamList.Add(null);
                            continue;
                        }
                        tv.Price = dlTst;

                        ParamList.Add(tv);
                    }
                }
                catch (OverflowException)
                {
                    throw new OverflowException();
                }
                catch (ArgumentException)
                {
                    throw new ArgumentException();
                }
                catch (FormatException)
                {
                    throw new FormatException();
                }
                catch (Exception)
                {
                    throw new Exception();
                }
                // Entire work that can be done by parsing - has finished
                return new PMaketIBSUnbalanceMMS().Clone(this);
            }

            return null;
        }

        public override SMaketProcessingResult AddToDataBase(int inTaskID, SMaketItem myIMaket)
        {
            int problem_count = 0;

            // Null placeholders pass through Cast, so tvPro still has one entry per data line
            // while tvPop holds only the parsed records.
            var tvPro = myIMaket.Maket.ParamList.Cast<TariffValue>().ToList();
            var tvPop = tvPro.Where(t => t != null).ToList();

            string logDetails =
                    string.Format(CommonResource.logIBSUnbalanceMMSMaketStarted,
                    string.Format("{0:dd.MM.yyyy} - {1:dd.MM.yyyy}", tvPop.Min(t => t.Dt), tvPop.Max(t => t.Dt)),
                    MainVar.localDM.GetStrObjectList("SELECT name_param FROM sp_list WHERE denom = 'IBS_AREA' AND cast(val as integer) in ({0})",
                        string.Join(",", tvPop.Select(t => t.Zone).Distinct().Select(z => z.ToString()).ToArray())));

            WWErrors.ToConsole(1, myIMaket.SessionId, inTaskID, false, logDetails);
            
            // {0} is comp_ref, {1} the date, {2} typetarif and {3} the value. Deleting first makes
            // a re-run replace the row for the same key instead of adding a second one.
            const string sqlCmd = @"
DELETE FROM ibs_tarif WHERE comp_ref = {0} AND class_ref = 0 AND dt = {1} AND ish25 = 0 AND typetarif = {2};
INSERT INTO ibs_tarif (comp_ref, class_ref, dt, val, ish25, typetarif) VALUES ({0}, 0, {1}, {3}, 0, {2});";
            
            foreach (var value in tvPro)
            {
                if (value == null)
                {
                    // A null line counts as two failures, because a parsed line would have issued
                    // two commands.
                    problem_count += 2;
                    continue;
                }

                // Direction picks the comp_ref of each of the two rows, and zone picks their
                // typetarif.
                int command_val = value.DirDown ? 35 : 36;
                int command_pro = value.DirDown ? 42 : 41;

                int pro = value.Zone == 1 ? 1 : 3;
                int val = value.Zone == 1 ? 8 : 9;
                
                // The first row stores Price and the second stores Val, each under its own
                // comp_ref and typetarif pair.
                if (!MainVar.localDM.ExecCommandNE(sqlCmd, command_val, MainVar.DateToDateTimeFormat(value.Dt) , pro, value.Price))
                {
                    problem_count++;
                }

                if (!MainVar.localDM.ExecCommandNE(sqlCmd, command_pro, MainVar.DateToDateTimeFormat(value.Dt), val, value.Val))
                {
                    problem_count++;
                }
            }

            return new SMaketProcessingResult()
            {
                DataPercentage = (myIMaket.Maket.ParamList.Count == 0 ? 0 : (100 - problem_count * 100.0 / (myIMaket.Maket.ParamList.Count * 2))),
                ReturnCode = problem_count > 0 ? eMaketReturnCode.DataError : eMaketReturnCode.DataOk
            };
        }

        private class TariffValue
        {
            public int Zone { get; set; }
            public DateTime Dt { get; set; }
            public bool DirDown { get; set; }
            public double Val { get; set; }
            public double Price { get; set; }
        }
    }
}
