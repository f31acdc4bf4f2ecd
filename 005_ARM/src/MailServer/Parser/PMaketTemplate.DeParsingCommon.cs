/*
 * Writes the data rows for a list of fiders to a stream, using a template that is split into
 * header, body and footer sections. DoDeParsingCommon first writes the header. If a C_Group
 * section exists, it passes the whole list to DoDeParsingTemplate. Otherwise it builds, for each
 * fider, an argument array in the order of the body's argument list and formats the body template
 * with it. Numbers are written with ToStringOur using ZeroMask, NumberMask or NullMask, then '.'
 * is replaced by DecSeparator; ZnProcessing applies the same rule to single readings.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.IO;
using System;
using ARM;
using Common;

namespace MailServer.Parser
{
    partial class PMaketTemplate : IPMaket
    {
        /// <summary>
        /// Holds a template piece: its kind, its text and an optional set of attributes.
        /// </summary>
        private struct TemplatePrimitives
        {
            public TemplatePrimitiveTypes Type;

            public string Text;

            public Dictionary<string, string> Attribut;

            public TemplatePrimitives(string inText, Dictionary<string, string> inAttribut, TemplatePrimitiveTypes inType)
            {
                // A struct constructor must assign every field before it returns. Attribut is
                // therefore set to null first, which lets a null inAttribut return early and leave
                // it null.
                this.Attribut = null;
                this.Text = inText;
                this.Type = inType;
                if (inAttribut == null)
                {
                    return;
                }
                // The attributes are copied into a new dictionary, so later changes to the
                // caller's dictionary do not show up here.
                this.Attribut = new Dictionary<string, string>();
                foreach (KeyValuePair<string, string> attribute in inAttribut)
                {
                    this.Attribut.Add(attribute.Key, attribute.Value);
                }
            }
        }

        /// <summary>
        /// Returns an empty string when origin already contains str, and str itself otherwise; for
        /// example, origin "abc" with "b" gives "" and with "x" gives "x".
        /// </summary>
        public string IsThisStrExists(string origin, string str)
        {
            return origin.Contains(str) ? string.Empty : str;
        }

        public void DoDeParsingCommon(List<fiders_GR_info> fidersList, DateTime date, StreamWriter newFile, bool wo4950HalfHour, int inTransport, List<TemplateWorkingArray> inWorkingArray, ERoundType roundType, int roundPlace, bool suppressEmptySummerHour, bool suppressEmptyRows)
        {
            // With no list, only the two log messages are produced; the header, the rows and the
            // footer are not written.
            if (fidersList == null)
            {
                WWErrors.ToConsole(1, inTransport, "Нет данных.");
                WWErrors.ToConsole(1, inTransport, ARM.Properties.CommonResource.logNoData);
                return;
            }

            try
            {
                if (inWorkingArray.Any(x => x.TemplateType == ETemplateType.Header))
                {
                    // Leading and trailing newlines are trimmed off the header, and a header that
                    // is empty after trimming is not written.
                    string txt = inWorkingArray.First(x => x.TemplateType == ETemplateType.Header).Template.Trim('\n');
                    if (!string.IsNullOrEmpty(txt))
                    {
                        newFile.WriteLine(txt);
                    }
                }

                if (inWorkingArray.Any(x => x.TemplateType == ETemplateType.C_Group))
                {
                    newFile.Write(DoDeParsingTemplate(fidersList.Cast<fiders_GR_info>(), inWorkingArray, "body", date, wo4950HalfHour, roundType, roundPlace, suppressEmptySummerHour, suppressEmptyRows));
                }
                else
                {
                    int printedCount = 0;
                    int argsCount = 0;
                    // The same body argument list drives both the slot count and the fill loop
                    // below, so the two must stay in step.
                    var bodyArgs = inWorkingArray.GetWorkingElem(ETemplateType.Body).ArgList;
                    foreach (fiders_GR_info fider in fidersList)
                    {
                        // The count starts at one slot per body argument, and each argument that
                        // expands into a block reserves the extra slots it writes. For example,
                        // DataDateTime plus GR1_50 gives 2 + 49 = 51 slots: one date and 50
                        // values.
                        argsCount = bodyArgs.Count;

                        if (bodyArgs.Any(a => a.Key == "GR1_50") || bodyArgs.Any(a => a.Key == "Capacity1_50"))
                        {
                            argsCount += 49;
                        }

                        if (bodyArgs.Any(a => a.Key == "GR1_25"))
                        {
                            argsCount += 24;
                        }

                        if (bodyArgs.Any(a => a.Key == "GR1_100"))
                        {
                            argsCount += 99;
                        }

                        if (bodyArgs.Any(a => a.Key == "Autoread"))
                        {
                            argsCount += 4;
                        }

                        if (bodyArgs.Any(a => a.Key == "Autoread_all"))
                        {
                            ++argsCount;
                        }

                        if (bodyArgs.Any(a => a.Key == "Autoread_zn1"))
                        {
                            ++argsCount;
                        }

                        if (bodyArgs.Any(a => a.Key == "Autoread_zn2"))
                        {
                            ++argsCount;
                        }

                        if (bodyArgs.Any(a => a.Key == "Autoread_zn3"))
                        {
                            ++argsCount;
                        }

                        if (bodyArgs.Any(a => a.Key == "TechGR"))
                        {
                            // The integration option defaults to 30 minutes. Each hour holds 60 /
                            // integration periods (integer division) over 25 hours, so 30 gives 50
                            // values and 15 gives 100. An integration of 0 throws
                            // DivideByZeroException, which the outer catch rethrows.
                            int integration = bodyArgs.First(a => a.Key == "TechGR").Options.Get<int>("integration", 30);
                            argsCount += 60 / integration * 25 - 1;
                        }

                        argsCount += bodyArgs.Count(arg => arg.Key.StartsWith($"{EConfWords.GRVal}_"));
                        // Slots are filled in body-argument order, so the template's positional
                        // placeholders {0}, {1} and so on must follow that same order. A slot that
                        // is never filled stays null and formats as empty text.
                        object[] align = new object[argsCount];
                        int argIndex = 0;
                        foreach (var item in bodyArgs)
                        {
                            switch (item.Key)
                            {
                                case "DataDateTime":
                                    // A DateTime stored in the fider's AddParams under ValueDenom
                                    // "Dt" takes precedence over the date passed in.
                                    DateTime dataTime = (fider.AddParams.Any(p => p.ValueDenom == "Dt") ? ((DateTime)fider.AddParams.First(p => p.ValueDenom == "Dt").Value) : date);
                                    string format = item.Options?.Get("format", "HH:mm");
                                    // UTC conversion happens before the shift is added; for
                                    // example, 10:00 with shift_minutes 30 and the default format
                                    // gives "10:30".
                                    int shiftMinutes = item.Options.Get("shift_minutes", 0);
                                    if (item.Options.Get("UTC", false))
                                    {
                                        dataTime = dataTime.ToUniversalTime();
                                    }

                                    align[argIndex++] = dataTime.AddMinutes(shiftMinutes).ToString(format);
                                    break;
                                case "FiderGroupID":
                                    align[argIndex++] = fider.CodeInMaket;
                                    break;
                                case "Fider_Name":
                                    align[argIndex++] = (item.Options.Get("transliterate", false) ? TemplateParser.Transliterate(fider.FiderName) : fider.FiderName);
                                    break;
                                case "Dr":
                                    {
                                        bool showDr = true;
                                        string drText = fider.dr.ToString();
                                        if (item.Options != null)
                                        {
                                            // In and Out are comma lists matched by position: with
                                            // In "1,2" and Out "A,B", a dr of 2 is written as "B".
                                            // Values not in In are left unchanged.
                                            if (item.Options.Get("In", out string inValues) && item.Options.Get("Out", out string outValues) && inValues.Split(',').Contains(drText))
                                            {
                                                drText = outValues.Split(',')[Array.IndexOf(inValues.Split(','), drText)];
                                            }

                                            if (item.Options.Get("FromFiderGroupIdDr", false) && !fider.UseSufix)
                                            {
                                                showDr = false;
                                            }
                                        }

                                        // The final text "0", whether mapped or original, prints
                                        // as empty, as does any Dr hidden because the fider has no
                                        // UseSufix.
                                        align[argIndex++] = (showDr && drText != "0") ? drText : string.Empty;
                                        break;
                                    }
                                case "SerialNum":
                                    align[argIndex++] = fider.SerialNumber;
                                    break;
                                case "SerialNum_bil":
                                    align[argIndex++] = fider.SerialBilNumber;
                                    break;
                                case "EIC":
                                    align[argIndex++] = fider.EICcode;
                                    break;
                                case "SumGR":
                                case "SumGR125":
                                case "SumGR1100":
                                    {
                                        // Each value is first formatted with NumberMask and parsed
                                        // back after normalising the decimal separator, so the sum
                                        // adds the values as displayed; anything that fails to
                                        // parse counts as 0.
                                        double sum = fider.val.Select((Sval e) => (double.TryParse(ClassExtentions.ReplaceDecSeparator(e.val.ToStringOur(NumberMask)), out var parsed)) ? parsed : 0.0).Sum((double e) => e);
                                        double roundRest = 0.0;
                                        // roundRest starts at 0 for every sum, so no rounding
                                        // remainder carries over between fiders or arguments.
                                        Program.dbManager.RoundProcessing(roundType, roundPlace, ref roundRest, ref sum);
                                        align[argIndex++] = sum.ToStringOur((sum == 0.0) ? ZeroMask : NumberMask).Replace('.', DecSeparator);
                                        break;
                                    }
                                case "GR1_50":
                                case "Capacity1_50":
                                    // Writes 50 consecutive values. For Capacity1_50 each value is
                                    // doubled, and a period without DataPresent writes NullMask.
                                    for (int halfHour = 0; halfHour < 50; halfHour++)
                                    {
                                        if (fider.val[halfHour].DataPresent)
                                        {
                                            align[argIndex++] = (fider.val[halfHour].val * ((item.Key == "Capacity1_50") ? 2 : 1)).ToStringOur((fider.val[halfHour].val == 0.0) ? ZeroMask : NumberMask).Replace('.', DecSeparator);
                                        }
                                        else
                                        {
                                            align[argIndex++] = NullMask;
                                        }
                                    }
                                    break;
                                case "GR1_25":
                                    // Writes the first 25 entries of val; a period without data
                                    // writes NullMask.
                                    for (int hour = 0; hour < 25; hour++)
                                    {
                                        if (fider.val[hour].DataPresent)
                                        {
                                            align[argIndex++] = fider.val[hour].val.ToStringOur((fider.val[hour].val == 0.0) ? ZeroMask : NumberMask).Replace('.', DecSeparator);
                                        }
                                        else
                                        {
                                            align[argIndex++] = NullMask;
                                        }
                                    }
                                    break;
                                case "GR1_100":
                                    // Writes the first 100 entries with the same present/zero/null
                                    // rule as the other blocks.
                                    for (int quarter = 0; quarter < 100; quarter++)
                                    {
                                        align[argIndex++] = fider.val[quarter].DataPresent ? fider.val[quarter].val.ToStringOur((fider.val[quarter].val == 0.0) ? ZeroMask : NumberMask).Replace('.', DecSeparator) : NullMask;
                                    }
                                    break;
                                case "TechGR":
                                    {
                                        int techIntegration = bodyArgs.First(a => a.Key == "TechGR").Options.Get<int>("integration", 30);
                                        for (int period = 0; period < 60 / techIntegration * 25; period++)
                                        {
                                            align[argIndex++] = fider.val[period].DataPresent ? fider.val[period].val.ToStringOur((fider.val[period].val == 0.0) ? ZeroMask : NumberMask).Replace('.', DecSeparator) : NullMask;
                                        }
                                        break;
                                    }
                                case "Autoread":
                                    // Writes the four zn readings in order zn1 to zn4; the
                                    // single-reading keys below write zn1, zn2, zn3 and zn4
                                    // respectively.
                                    align[argIndex++] = ZnProcessing(fider.zn1);
                                    align[argIndex++] = ZnProcessing(fider.zn2);
                                    align[argIndex++] = ZnProcessing(fider.zn3);
                                    align[argIndex++] = ZnProcessing(fider.zn4);
                                    break;
                                case "Autoread_all":
                                    align[argIndex++] = ZnProcessing(fider.zn1);
                                    break;
                                case "Autoread_zn1":
                                    align[argIndex++] = ZnProcessing(fider.zn2);
                                    break;
                                case "Autoread_zn2":
                                    align[argIndex++] = ZnProcessing(fider.zn3);
                                    break;
                                case "Autoread_zn3":
                                    align[argIndex++] = ZnProcessing(fider.zn4);
                                    break;
                            }

                            // This check sits outside the switch, so it runs for every argument.
                            // Only keys beginning with GRVal and an underscore write a slot here.
                            if (item.Key.StartsWith($"{EConfWords.GRVal}_"))
                            {
                                // The third non-empty '_'-separated part of the key is a 1-based
                                // position in val; for example, a third part of "5" selects
                                // val[4].
                                int valIndex = Convert.ToInt32(item.Key.SplitRemoveEmpty('_')[2]) - 1;
                                // Unless wo4950HalfHour is set, indices 24, 48–49 and 96–99 are
                                // printed from val even when DataPresent is false; every other
                                // missing value writes NullMask.
                                if (fider.val[valIndex].DataPresent || (!wo4950HalfHour && new int[7]
                                {
                                    24,
                                    48,
                                    49,
                                    96,
                                    97,
                                    98,
                                    99
                                }.Contains(valIndex)))
                                {
                                    align[argIndex++] = fider.val[valIndex].val.ToStringOur((fider.val[valIndex].val == 0.0) ? ZeroMask : NumberMask).Replace('.', DecSeparator);
                                }
                                else
                                {
                                    align[argIndex++] = NullMask;
                                }
                            }
                        }

                        // The body template is treated as a composite format string and filled
                        // from align.
                        newFile.Write(inWorkingArray.FirstOrDefault(x => x.TemplateType == ETemplateType.Body).Template, align);
                        // When NeedLastDot is set, every row, including the last, ends with ":".
                        if (NeedLastDot)
                        {
                            newFile.Write(":");
                        }

                        // A line break goes between rows but not after the last one; with three
                        // fiders, breaks follow only the first and second rows.
                        if ((printedCount = printedCount + 1) < fidersList.Count)
                        {
                            newFile.WriteLine("");
                        }
                    }
                }

                // This break comes after the last row and before the footer, whichever rendering
                // path was used.
                if (NeedCRAfterData)
                {
                    newFile.WriteLine("");
                }

                // The footer is written with WriteLine, so the output always ends with a line
                // break.
                newFile.WriteLine(inWorkingArray.FirstOrDefault(x => x.TemplateType == ETemplateType.Footer)
                    .Template);
            }
            catch (Exception e)
            {
                // Any failure is rethrown as a plain Exception that carries only the message, so
                // callers lose the original exception type and stack trace.
                throw new Exception(e.Message);
            }
        }

        public string ZnProcessing(double inZn)
        {
            // Negative readings print as NullMask, zero as ZeroMask and other values with
            // NumberMask; a NaN is not negative and not zero, so it uses NumberMask.
            return (!(inZn < 0.0)) ? inZn.ToStringOur((inZn == 0.0) ? ZeroMask : NumberMask).Replace('.', DecSeparator) : NullMask;
        }

        /// <summary>
        /// A negative zone index returns the whole code. Otherwise the code is split on "__" with
        /// empty parts dropped, and the selected part is returned, or empty if the index is out of
        /// range; for example, "A__B" gives "B" for 1 and "" for 2.
        /// </summary>
        public string FiderGroupIdZoneGet(int inZoneIdx, string inCodeInMaket)
        {
            if (inZoneIdx < 0)
            {
                return inCodeInMaket;
            }
            IEnumerable<string> codeParts = inCodeInMaket.SplitRemoveEmpty("__");
            if (codeParts.Count() <= inZoneIdx)
            {
                return string.Empty;
            }
            return codeParts.ElementAt(inZoneIdx);
        }

        /// <summary>
        /// Stores data through AddToDataBaseCommon, passing the maket's own TypeProcessData as the
        /// processing type.
        /// </summary>
        public override SMaketProcessingResult AddToDataBase(int inTaskID, SMaketItem myIMaket)
        {
            return AddToDataBaseCommon(inTaskID, myIMaket, myIMaket.Maket.TypeProcessData);
        }
    }
}
