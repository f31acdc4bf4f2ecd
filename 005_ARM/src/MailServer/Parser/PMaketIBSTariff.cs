/*
 * Reads a monthly tariff table and writes 24 hourly values per day into ibs_tarif. DoParsing takes
 * the month and year from the first field of the header line, then adds each data row to one flat
 * ParamList as the day's DateTime followed by its 24 values. AddToDataBase groups the values that
 * follow each date, and InsertVals writes one row per hour for company 1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using ARM;
using ARM.Properties;
using Common;

namespace MailServer.Parser
{
    class PMaketIBSTariff : IPMaket
    {
        public PMaketIBSTariff()
        {
            maket = MaketTypes.Maket_IBS_Tariffs;
        }

        public override IPMaket DoParsing(FileStream fin, ref SMaketProcessingResult outDataResult, int inTransport)
        {
            StreamReader SReader = new StreamReader(fin);
            string strRead;
            while ((strRead = SReader.ReadLine()) != null)
            {
                // Both '.' and ',' in values are replaced by the current culture's separator
                // before double.TryParse, so '0.5' and '0,5' read alike.
                string decimalSeparator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                string[] splittedStr = strRead.Split(';');
                // The header must have exactly 25 fields, a title and 24 hour columns; anything
                // else throws.
                if (splittedStr.Length != 25)
                {
                    throw new Exception();
                }
                ParamList = new ArrayList();
                // Month names in calendar order and lower case, matching the lower-cased title; a
                // name's index + 1 is its month number.
                string[] monthList = new string[] { "січень", "лютий", "березень", "квітень", "травень", "червень", "липень", "серпень", "вересень", "жовтень", "листопад", "грудень" };
                // Looks in the title for a month name, a space, four digits and 'р'. With exactly
                // one match the table's month is that month and year; otherwise it stays the first
                // day of the current month.
                MatchCollection matches = new Regex(String.Format(@"({0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}|{8}|{9}|{10}|{11}) (\d{{4,4}})р", monthList[0], monthList[1], monthList[2], monthList[3], monthList[4],
                                                                         monthList[5], monthList[6], monthList[7], monthList[8], monthList[9], monthList[10], monthList[11]))
                                                        .Matches(splittedStr[0].ToLower());
                DateTime currDt = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                if (matches.Count == 1)
                {
                    int yr = DateTime.Now.Year;
                    if (matches[0].Groups.Count >= 3 && monthList.Contains(matches[0].Groups[1].Value) && int.TryParse(matches[0].Groups[2].Value.TrimEnd('р'), out yr))
                    {
                        currDt = new DateTime(yr, Array.IndexOf(monthList, matches[0].Groups[1].Value) + 1, 1);
                    }
                }
                try
                {
                    while ((strRead = SReader.ReadLine()) != null)
                    {
                        splittedStr = strRead.Split(';');
                        byte day;
                        // Rows with fewer than 25 fields, or whose first field is not a number
                        // from 0 to 255, are skipped. A day that doesn't exist in the month makes
                        // the DateTime constructor throw. Each of the 24 values must parse, or the
                        // whole file fails.
                        if (splittedStr.Length >= 25 && byte.TryParse(splittedStr[0].Trim(), out day))
                        {
                            ParamList.Add(new DateTime(currDt.Year, currDt.Month, day));
                            for (int i = 1; i <= 24; i++)
                            {
                                double val;
                                if (!double.TryParse(splittedStr[i].Trim().Replace(".", decimalSeparator).Replace(",", decimalSeparator), out val))
                                {
                                    throw new Exception();
                                }
                                ParamList.Add(val);
                            }
                        }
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
                return new PMaketIBSTariff().Clone(this);
            }
            return null;
        }

        /// <summary>
        /// Each DateTime in ParamList closes the previous group and starts a new one. Each group
        /// must hold exactly 24 values, or an exception is thrown before its rows are written.
        /// </summary>
        public override SMaketProcessingResult AddToDataBase(int inTaskID, IPMaket.SMaketItem myIMaket)
        {
            int mTransportID = Program.dbManager.GetTransportByTaskId(inTaskID);

            // Every row is written for company reference 1.
            int companyId = 1;
            DateTime companyTariffDt = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            List<double> vals = null;
            foreach (object o in myIMaket.Maket.ParamList)
            {
                if (o is DateTime)
                {
                    if (vals != null)
                    {
                        if (vals.Count != 24)
                        {
                            throw new Exception();
                        }
                        InsertVals(companyId, companyTariffDt, vals);
                    }
                    companyTariffDt = (DateTime)o;
                    vals = new List<double>();
                }
                else if (o is double)
                {
                    vals.Add((double)o);
                }
            }
            if (vals.Count != 24)
            {
                throw new Exception();
            }
            InsertVals(companyId, companyTariffDt, vals);

            return new SMaketProcessingResult()
            {
                DataPercentage = 100,
                ReturnCode = eMaketReturnCode.DataOk
            };
        }

        /// <summary>
        /// Writes one ibs_tarif row per hour, with value i at dt plus i hours, class_ref 0, ish25 0
        /// and typetarif 1.
        /// </summary>
        private void InsertVals(int companyId, DateTime dt, List<double> vals)
        {
            for (int i = 0; i < 24; i++)
            {
                MainVar.localDM.ExecCommandNE("INSERT INTO ibs_tarif (comp_ref, class_ref, dt, val, ish25, typetarif) VALUES ({0}, {1}, {2}, {3}, 0, {4})", 
                                                    companyId, 0, MainVar.DateToDateTimeFormat(dt.AddHours(i)), vals[i], 1);
            }
        }
    }
}
