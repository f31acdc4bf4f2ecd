/*
 * Renders one template section as text by grouping fider rows into output lines and filling each
 * line's format arguments from per-tag handlers. DoDeParsingTemplate picks the section from the
 * working array by grouping name, then filters and orders the rows and groups them by
 * sortFiderNum. It appends one line per group, using the section's Template as a composite format
 * string. Each tag in the section's ArgList adds zero, one or many arguments in order, so the
 * placeholder indices in Template must follow that order. A tag with a nested Grouping calls the
 * same method again with the inner grouping name, and the rendered text becomes one argument.
 */
using ARM;
using ARM.Properties;
using Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text;
using System.Xml.XPath;

namespace MailServer.Parser
{
    internal partial class PMaketTemplate : IPMaket
    {
        /// <summary>
        /// Returns the joined lines for the section named by grouping. "body" selects the Body
        /// section, and any other name selects an EnergyGroupType section of that name. The
        /// rounding settings and both suppress flags pass unchanged into every nested call. date
        /// changes only when the current grouping is "Dt".
        /// </summary>
        private string DoDeParsingTemplate(IEnumerable<fiders_GR_info> fidersList, List<TemplateWorkingArray> workingArray, string grouping, DateTime date, bool wo4950HalfHour, ERoundType roundType, int roundPlace, bool suppressEmptySummerHour, bool suppressEmptyRows)
        {
            var template = workingArray.GetWorkingElem(grouping == "body" ? ETemplateType.Body : ETemplateType.EnergyGroupType, grouping);
            // A Sort value that starts with "-" sets sortDesc to -1, and the rest of the string
            // names a property of fiders_GR_info, which is read by reflection. With -1 that
            // property is the first ascending key, ahead of sortNum; otherwise it is compared
            // after sortNum. A name that matches no property throws when the rows are ordered.
            var sortDesc = (template.Sort?.StartsWith("-") ?? false) ? (-1) : 1;
            string sort = template.Sort?.TrimStart(new char[1] { '-' });
            StringBuilder stringBuilder = new StringBuilder();
            // rowNum counts lines already written, not groups seen. It grows only after a line is
            // appended, so a skipped group leaves it unchanged.
            int rowNum = 0;
            // In the body section, rows for which isFullData2 returns true are dropped. A key
            // selector that does not apply returns null, which ties every row so the next key
            // decides. ToLookup gathers rows with equal sortFiderNum into one group. Each group
            // yields at most one line, and its first row acts as the group head.
            foreach (IGrouping<int, fiders_GR_info> item in fidersList.Where(f => grouping != "body" || !isFullData2(f))
                                                            .OrderBy(f => (sort != null && sortDesc == -1) ? f.GetType().GetProperty(sort).GetValue(f) : null)
                                                            .ThenBy(f => f.sortNum)
                                                            .ThenBy(f => (sort != null && sortDesc == 1) ? f.GetType().GetProperty(sort).GetValue(f) : null)
                                                            .ThenBy(f => f.dr)
                                                            .ToLookup(f => f.sortFiderNum, f => f))
            {
                // Interval sections skip the rows past the regular count (48 and 49 for
                // half-hours, 24 for hours, 96 to 99 for quarters) when the head's slot 0 has data
                // and wo4950HalfHour is false. rowNum does not advance on a skip, so any later
                // group that meets the same condition is skipped too.
                if (grouping == "Gr30" && (rowNum == 48 || rowNum == 49) && !(!item.First().val[0].DataPresent | wo4950HalfHour))
                    continue;
                if (grouping == "Gr60" && rowNum == 24 && !(!item.First().val[0].DataPresent | wo4950HalfHour))
                    continue;
                if (grouping == "Gr15" && (rowNum == 96 || rowNum == 97 || rowNum == 98 || rowNum == 99) && !(!item.First().val[0].DataPresent | wo4950HalfHour))
                    continue;
                // With suppressEmptyRows, interval sections leave out any group whose head has no
                // data in slot 0. Other sections are not affected.
                if (suppressEmptyRows && (grouping == "Gr30" || grouping == "Gr60" || grouping == "Gr15") && !item.First().val[0].DataPresent)
                    continue;
                // Holds this line's format arguments in tag order. A tag that matches no case
                // below and is not a GRVal_ key adds nothing, which shifts the indices of all
                // later arguments.
                List<object> list = new List<object>();
                foreach (TagInfo tag in template.ArgList)
                {
                    // A tag with a nested Grouping renders a whole sub-section and adds its text
                    // as one argument. It then goes to the next tag without reaching the switch.
                    if (tag.Grouping != null)
                    {
                        // For the interval groupings, each row expands into one row per element
                        // returned by Gr_callback. For any other grouping, the group's rows pass
                        // through unchanged. SelectMany is lazy, so Gr_callback runs again each
                        // time the sequence is enumerated, including by First below and by the
                        // nested call.
                        IEnumerable<fiders_GR_info> groupingFiders = (!(tag.Grouping.GroupingType == "Gr30") && !(tag.Grouping.GroupingType == "Gr60") && !(tag.Grouping.GroupingType == "Gr15")) ? ((IEnumerable<fiders_GR_info>)item) : item.SelectMany((fiders_GR_info g) => Gr_callback(g, tag.Grouping.GroupingType).Select(delegate (koef_Gr_15min k)
                        {
                            // Copies the source row's fields but takes val and zones from the
                            // interval element. ToList puts QualityParamsList and AddParams into
                            // new lists for each expanded row.
                            fiders_GR_info intervalFider = new fiders_GR_info
                            {
                                IdFiders = g.IdFiders,
                                FiderName = g.FiderName,
                                dr = g.dr,
                                EICcode = g.EICcode,
                                sortNum = g.sortNum,
                                SerialNumber = g.SerialNumber,
                                CodeInMaket = g.CodeInMaket,
                                FiderType = g.FiderType,
                                RcodeType = g.RcodeType,
                                MeterModelID = g.MeterModelID,
                                MeterTypeName = g.MeterTypeName,
                                num32_1 = g.num32_1,
                                num32_2 = g.num32_2,
                                Grouping = g.Grouping,
                                Koef = g.Koef,
                                str1 = g.str1,
                                str2 = g.str2,
                                str3 = g.str3,
                                str4 = g.str4,
                                MaxPowerRecordDt = g.MaxPowerRecordDt,
                                MaxPower = g.MaxPower,
                                SumExp = g.SumExp,
                                SumImp = g.SumImp,
                                val = k.val,
                                zones = k.zones,
                                UseSufix = g.UseSufix,
                                QualityParamsList = g.QualityParamsList.ToList(),
                                AddParams = g.AddParams.ToList(),
                                SerialBilNumber = g.SerialBilNumber
                            };
                            // Only the exact text "true" turns on transliteration of the copied
                            // name.
                            if (tag.Options["transliterate"] == "true")
                            {
                                intervalFider.FiderName = TemplateParser.Transliterate(g.FiderName);
                            }
                            return intervalFider;
                        }));

                        // The nested call renders with the inner grouping name. When the current
                        // grouping is "Dt", the date comes from the "Dt" add-parameter of the
                        // first expanded row, cast to DateTime. First throws if there is no row or
                        // no such parameter.
                        object groupingText = DoDeParsingTemplate(groupingFiders, workingArray, tag.Grouping.GroupingType,
                           grouping == "Dt" ? (DateTime)groupingFiders.First().AddParams.First(p => p.ValueDenom == "Dt").Value : date, wo4950HalfHour, roundType,
                            roundPlace, suppressEmptySummerHour, suppressEmptyRows);
                        list.Add(groupingText);
                        continue;
                    }
                    // Each case below reads the group head, except where a case aggregates over
                    // all rows in item.
                    fiders_GR_info fider = item.First();
                    switch (tag.Key)
                    {
                        case "SortNum":
                            // sortNum is zero-based, so the printed number starts at 1.
                            list.Add(fider.sortNum + 1);
                            break;
                        case "Fider_Name":
                            list.Add((tag.Options.Get("transliterate", defValue: false) == false) ? fider.FiderName : TemplateParser.Transliterate(fider.FiderName));
                            break;
                        case "EIC":
                            list.Add(fider.EICcode);
                            break;
                        case "Meter_Type":
                            list.Add(fider.MeterTypeName);
                            break;
                        case "Koef":
                            list.Add(fider.Koef);
                            break;
                        case "Qual_Param":
                            {
                                // idparam must be present and parse as a short. A match needs the
                                // same parameter id and the same calendar day as date; time of day
                                // is ignored.
                                short idParam = Convert.ToInt16(tag.Options["idparam"]);
                                FiderQualityParam param = fider.QualityParamsList.FirstOrDefault((FiderQualityParam p) => p.IdParam == idParam && p.Dt.Date == date.Date);
                                // When nothing matches, the default value is returned, recognised
                                // by IdParam 0 and Dt MinValue, and NullMask is printed.
                                if (param.IdParam == 0 && param.Dt == DateTime.MinValue)
                                {
                                    list.Add(NullMask);
                                    break;
                                }
                                if (tag.Options.Get("paramname", defValue: false))
                                {
                                    list.Add(param.Name);
                                    break;
                                }
                                string textBefore = tag.Options.Get("textbefore", string.Empty);
                                // A value of exactly 0 uses ZeroMask and any other value uses
                                // NumberMask. Every '.' in the result becomes DecSeparator, the
                                // same pattern used by each numeric case below.
                                string str = param.Val.ToStringOur((param.Val == 0.0) ? ZeroMask : NumberMask).Replace('.', DecSeparator);
                                string textAfter = tag.Options.Get("textafter", string.Empty);
                                list.Add(textBefore + str + textAfter);
                                break;
                            }
                        case "Journal":
                            {
                                // eventname prints the head's text. Without onoff, the tag prints
                                // the sum of slot 0 over all rows in the group.
                                if (tag.Options.Get("eventname", defValue: false))
                                {
                                    list.Add(fider.val[0].str_val);
                                    break;
                                }
                                if (!tag.Options.Get("onoff", defValue: false))
                                {
                                    list.Add(item.Sum((fiders_GR_info f) => f.val[0].val));
                                    break;
                                }
                                // A group that mixes fider types counts as NotDefined; otherwise
                                // the head's type is used.
                                var currFiderType = ((item.Max((fiders_GR_info f) => f.FiderType) != item.Min((fiders_GR_info f) => f.FiderType)) ? MainVar.FiderAccTypes.NotDefined : fider.FiderType);
                                string outputType = tag.Options.Get("type", string.Empty);
                                // filter_fidertype is a comma list of integers, and blank entries
                                // are skipped. The same list is matched both against fider types
                                // and against the rcode values 10 and 20.
                                List<int> filterFiderTypes = (tag.Options.ContainsKey("filter_fidertype") ? (from t in tag.Options["filter_fidertype"].SplitRemoveEmpty(new char[1] { 
                                ',' })
                                    where t.Trim() != string.Empty
                                    select Convert.ToInt32(t.Trim())).ToList() : new List<int>());
                                // highSeconds holds the seconds for rcode 10 and lowSeconds for rcode 20. Both
                                // count commercial rows, plus subabonent rows with the same dr as
                                // the group head.
                                double highSeconds = item.Where((fiders_GR_info f) => f.RcodeType == 10 && (f.FiderType == MainVar.FiderAccTypes.Commercial || (f.FiderType == MainVar.FiderAccTypes.Subabonent && f.dr == fider.dr))).Sum((fiders_GR_info f) => f.val[0].val);
                                double lowSeconds = item.Where((fiders_GR_info f) => f.RcodeType == 20 && (f.FiderType == MainVar.FiderAccTypes.Commercial || (f.FiderType == MainVar.FiderAccTypes.Subabonent && f.dr == fider.dr))).Sum((fiders_GR_info f) => f.val[0].val);
                                // For a nonzero type, fiderCount is the number of distinct fider
                                // ids among Commercial or Subabonent rows whose type is in the
                                // filter. Rows with rcode 10 or 20 are dropped unless 10 or 20 is
                                // listed. For type 0 the count comes from the head: val[1].rcode
                                // with no filter, otherwise val[2].rcode when 10 is listed plus
                                // val[3].rcode when 20 is listed.
                                int fiderCount = ((currFiderType != 0) ? item.Where((fiders_GR_info f) => (f.FiderType == MainVar.FiderAccTypes.Commercial || f.FiderType == MainVar.FiderAccTypes.Subabonent) && filterFiderTypes.Contains((int)f.FiderType) && (f.FiderType != 0 || f.dr == fider.dr) && (filterFiderTypes.Contains(10) || f.RcodeType != 10) && (filterFiderTypes.Contains(20) || f.RcodeType != 20)).Select((fiders_GR_info f) => f.IdFiders).Distinct()
                                    .Count() : ((filterFiderTypes.Count == 0) ? fider.val[1].rcode : (((filterFiderTypes.Contains(10) ? fider.val[2].rcode : 0) + (filterFiderTypes.Contains(20) ? fider.val[3].rcode : 0)))));
                                // DateTime arithmetic ignores daylight-saving changes, so each
                                // counted fider adds 86400 seconds; three fiders give 259200.
                                double fullSeconds = fiderCount * (date.AddDays(1.0) - date).TotalSeconds;
                                // Technical groups count only the rcode 20 seconds, while other
                                // groups add both sums.
                                double diffSeconds = lowSeconds + ((currFiderType == MainVar.FiderAccTypes.Technical) ? 0.0 : highSeconds);
                                switch (outputType)
                                {
                                    case "full_time":
                                        {
                                            // TimeSpan keeps whole seconds, and hours print from
                                            // TotalHours, so they can go past 24: 259200 seconds
                                            // print as 72:00:00.
                                            TimeSpan fullTime = new TimeSpan(0, 0, (int)fullSeconds);
                                            list.Add(string.Format("{0:D2}:{1:D2}:{2:D2}", (int)fullTime.TotalHours, fullTime.Minutes, fullTime.Seconds));
                                            break;
                                        }
                                    case "diff_time":
                                        {
                                            TimeSpan diffTime = new TimeSpan(0, 0, (int)diffSeconds);
                                            list.Add(string.Format("{0:D2}:{1:D2}:{2:D2}", (int)diffTime.TotalHours, diffTime.Minutes, diffTime.Seconds));
                                            break;
                                        }
                                    case "diff_percent":
                                        // Percentages divide by fullSeconds. A fullSeconds of 0 yields NaN or
                                        // infinity, not an exception.
                                        list.Add(Math.Round(diffSeconds / fullSeconds * 100.0, 2, MidpointRounding.AwayFromZero));
                                        break;
                                    case "high_time":
                                        {
                                            TimeSpan highTime = new TimeSpan(0, 0, (int)highSeconds);
                                            list.Add(string.Format("{0:D2}:{1:D2}:{2:D2}", (int)highTime.TotalHours, highTime.Minutes, highTime.Seconds));
                                            break;
                                        }
                                    case "high_percent":
                                        // Example: highSeconds 1000 over fullSeconds 86400 is
                                        // 1.1574 percent, which rounds to 1.16.
                                        list.Add(Math.Round(highSeconds / fullSeconds * 100.0, 2, MidpointRounding.AwayFromZero));
                                        break;
                                    case "low_time":
                                        {
                                            TimeSpan lowTime = new TimeSpan(0, 0, (int)lowSeconds);
                                            list.Add(string.Format("{0:D2}:{1:D2}:{2:D2}", (int)lowTime.TotalHours, lowTime.Minutes, lowTime.Seconds));
                                            break;
                                        }
                                    case "low_percent":
                                        list.Add(Math.Round(lowSeconds / fullSeconds * 100.0, 2, MidpointRounding.AwayFromZero));
                                        break;
                                    default:
                                        // An unknown or missing type adds an empty string, which
                                        // keeps later argument positions aligned.
                                        list.Add(string.Empty);
                                        break;
                                }
                                break;
                            }
                        case "ScriptResult":
                            if (tag.Options.Get("script_name", defValue: false))
                            {
                                // str_val holds lines split on Environment.NewLine, with empty
                                // lines removed. The first line is the script name and the second
                                // line, when present, is the error description.
                                list.Add(fider.val[0].str_val.SplitRemoveEmpty(new string[] { Environment.NewLine })[0]);
                                break;
                            }
                            if (tag.Options.Get("error_descr", defValue: false))
                            {
                                string[] lines = fider.val[0].str_val.SplitRemoveEmpty(new string[] { Environment.NewLine });
                                list.Add((lines.Length > 1) ? lines[1] : string.Empty);
                                break;
                            }
                            if (tag.Options.Get("priority_name", defValue: false))
                            {
                                // The priority is the numeric value of slot 0: 0, 1 and 2 map to
                                // the low, middle and high resource texts, and any other value
                                // maps to an empty string.
                                switch (fider.val[0].val)
                                {
                                    case 0.0:
                                        list.Add(CommonResource.cScriptErrorPriorityLow);
                                        break;
                                    case 1.0:
                                        list.Add(CommonResource.cScriptErrorPriorityMiddle);
                                        break;
                                    case 2.0:
                                        list.Add(CommonResource.cScriptErrorPriorityHigh);
                                        break;
                                    default:
                                        list.Add(string.Empty);
                                        break;
                                }
                            }
                            else if (tag.Options.Get("count", defValue: false))
                            {
                                // count prints the number of rows in the group. With none of these
                                // options set, the head's dr is printed.
                                list.Add(item.Count());
                            }
                            else
                            {
                                list.Add(fider.dr);
                            }
                            break;
                        case "Postach":
                        case "CompanyInfo":
                            {
                                // type names the add-parameter to print and is "xeic" when absent.
                                // The first parameter whose ValueDenom matches is used; if none
                                // matches, the default parameter's Value is added.
                                string attrType = tag.Options.Get("type", "xeic");
                                object attrValue = (from p in fider.AddParams
                                                  where p.ValueDenom == attrType
                                                  select p).FirstOrDefault().Value;
                                list.Add(attrValue);
                                break;
                            }
                        case "FiderGroupID":
                            list.Add(fider.CodeInMaket);
                            break;
                        case "Dr":
                            {
                                string drText = fider.dr.ToString();
                                bool showDr = true;
                                if (tag.Options != null)
                                {
                                    string inValues;
                                    string outValues;
                                    // In and Out are parallel comma lists. A dr found in In is
                                    // replaced by the Out entry at the same position, so In "1,2"
                                    // with Out "A,R" turns dr 2 into "R". A dr not in In prints
                                    // unchanged.
                                    if (tag.Options.Get("In", out inValues) && tag.Options.Get("Out", out outValues) && inValues.Split(',').Contains(drText))
                                    {
                                        drText = outValues.Split(',')[Array.IndexOf(inValues.Split(','), drText)];
                                    }
                                    // With FromFiderGroupIdDr set, the dr is left blank for rows
                                    // whose UseSufix is false.
                                    if (tag.Options.Get("FromFiderGroupIdDr", out bool fromFiderGroupIdDr) && fromFiderGroupIdDr && !fider.UseSufix)
                                    {
                                        showDr = false;
                                    }
                                }
                                list.Add(showDr ? drText : string.Empty);
                                break;
                            }
                        case "NEK_InOut":
                            {
                                // The head's Grouping dictionary can override which dr counts as
                                // inbound (default 2) and which as outbound (default 1). The In
                                // option text prints for an inbound dr and Out for an outbound
                                // one. The inbound test runs first, so it wins when both numbers
                                // are equal.
                                int nekInDr = (fider.Grouping.TryGetValue("NEK_IN", out nekInDr) ? nekInDr : 2);
                                int nekOutDr = (fider.Grouping.TryGetValue("NEK_OUT", out nekOutDr) ? nekOutDr : 1);
                                list.Add(tag.Options.Get(fider.dr == nekInDr ? "In" : ((fider.dr != nekOutDr) ? string.Empty : "Out"), string.Empty));
                                break;
                            }
                        case "FiderType":
                            {
                                // Mixed types again collapse to NotDefined. Five types print their
                                // enum name, Commercial and Technical print localized resource
                                // text, and any other type prints nothing.
                                switch (((item.Max((fiders_GR_info f) => f.FiderType) != item.Min((fiders_GR_info f) => f.FiderType)) ? MainVar.FiderAccTypes.NotDefined : fider.FiderType))
                                {
                                    case MainVar.FiderAccTypes.Reception:
                                    case MainVar.FiderAccTypes.NotDefined:
                                    case MainVar.FiderAccTypes.Generation:
                                    case MainVar.FiderAccTypes.Correction:
                                    case MainVar.FiderAccTypes.Subabonent:
                                        {
                                            MainVar.FiderAccTypes fiderAccTypes = (item.Max((fiders_GR_info f) => f.FiderType) != item.Min((fiders_GR_info f) => f.FiderType)) ? MainVar.FiderAccTypes.NotDefined : fider.FiderType;
                                            string typeName = fiderAccTypes.ToString();
                                            list.Add(typeName);
                                            break;
                                        }
                                    case MainVar.FiderAccTypes.Commercial:
                                        list.Add(CommonResource.txtComAcc);
                                        break;
                                    case MainVar.FiderAccTypes.Technical:
                                        list.Add(CommonResource.txtTechAcc);
                                        break;
                                    default:
                                        list.Add(string.Empty);
                                        break;
                                }
                                break;
                            }
                        case "Rcode":
                            {
                                // The rcode comes from the first slot that has data. When In and
                                // Out are given, a value missing from In is replaced by the
                                // default option, which is "01" when absent; this differs from Dr,
                                // where such a value stays unchanged.
                                string text = fider.val.FirstOrDefault((Sval v) => v.DataPresent).rcode.ToString();
                                if (tag.Options.Get("In", out string inValues) && tag.Options.Get("Out", out string outValues))
                                {
                                    text = (inValues.Split(',').Contains(text) ? outValues.Split(',')[Array.IndexOf(inValues.Split(','), text)] : tag.Options.Get("default", "01"));
                                }
                                list.Add(text);
                                break;
                            }
                        case "EnergyType":
                            {
                                int energyType = (int)TemplateParser.GetEnergyType(fider.dr);
                                // An empty entry goes before the Out names so that energy type 1
                                // maps to the first name; Out "A,R" prints "R" for type 2. A type
                                // past the end of the list, or any type when Out is missing,
                                // prints as a number.
                                string[] outNames = (((tag.Options != null && tag.Options.Get("Out", out string outList)) ? (new string[1] { string.Empty }).Concat(outList.Split(',')).ToArray() : new string[0]));
                                list.Add((energyType < outNames.Length) ? outNames[energyType] : energyType.ToString());
                                break;
                            }
                        case "DataDateTime":
                            {
                                string format = tag.Options.Get("format", "HH:mm");
                                int shiftDays = tag.Options.Get("shift_days", 0);
                                int shiftMinutes = tag.Options.Get("shift_minutes", 0);
                                // last_hour "0" or "00" prints an hour that rolled past midnight
                                // as 0 instead of 24.
                                bool lastHourAsZero = new string[2] { "0", "00" }.Contains(tag.Options.Get("last_hour", string.Empty));
                                bool utc = tag.Options.Get("UTC", defValue: false);
                                DateTime dataTime = DateTime.MinValue;
                                // The data time is the first quality parameter's Dt when any row
                                // has quality parameters. Otherwise it is looked up among the
                                // group's add-parameters under "Dt", with date passed as the last
                                // argument.
                                dataTime = ((item.SelectMany((fiders_GR_info p) => p.QualityParamsList).Count() <= 0) ? item.SelectMany((fiders_GR_info p) => p.AddParams).ToList().Get((string)null, "Dt", date) : item.SelectMany((fiders_GR_info p) => p.QualityParamsList).FirstOrDefault().Dt);
                                DateTime shiftedTime = dataTime.AddDays(shiftDays);
                                // If any tag in the whole working array is an autoread tag with
                                // dt_from_db, a time of exactly midnight moves one day forward.
                                // The sum of hour, minute and second is zero only when all three
                                // are zero.
                                shiftedTime = shiftedTime.AddDays((workingArray.SelectMany((TemplateWorkingArray w) => w.ArgList).Any((TagInfo t) => TemplateParser.Autoread_Tags.Contains(t.Key) && t.Options.Get("dt_from_db", defValue: false)) && shiftedTime.Hour + shiftedTime.Minute + shiftedTime.Second == 0) ? 1 : 0);
                                if (utc)
                                {
                                    shiftedTime = shiftedTime.ToUniversalTime();
                                }
                                DateTime printedTime = shiftedTime.AddMinutes(shiftMinutes);
                                // Minutes count from the start of the shifted day, so a
                                // shift_minutes that crosses midnight gives 1440 or more.
                                int minutesFromDay = (int)(printedTime - shiftedTime.Date).TotalMinutes;
                                if (minutesFromDay < 1440)
                                {
                                    list.Add(printedTime.ToString(format));
                                }
                                else if (lastHourAsZero)
                                {
                                    // The rolled-over hour goes into the format as literal digits,
                                    // while the date parts still come from printedTime. Example: a
                                    // shifted time of 23:30 with shift_minutes 30 gives
                                    // printedTime 00:00 of the next day and 1440 minutes, and with
                                    // "HH:mm" this branch prints 00:00.
                                    list.Add(printedTime.ToString(format.Replace("H", "h").Replace("hh", (minutesFromDay / 60 % 24).ToString("D2"))
                                        .Replace("h", (minutesFromDay / 60 % 24).ToString())));
                                }
                                else
                                {
                                    // Without last_hour the hour is printed past 24, so the same
                                    // example prints 24:00, and 1500 minutes print as 25:00.
                                    list.Add(printedTime.ToString(format.Replace("HH", "hh").Replace("H", "h")
                                        .Replace("hh", (minutesFromDay / 60).ToString())
                                        .Replace("h", (minutesFromDay / 60).ToString())));
                                }
                                break;
                            }
                        case "Node_Param":
                            {
                                string nodeDenom = tag.Options.Get("nodedenom", string.Empty);
                                // nodedenom defaults to the current grouping name. A row with a
                                // NODE add-parameter of that denom is preferred. Otherwise a TRGI
                                // add-parameter named by paramname is used, and tag.Value receives
                                // null when neither exists.
                                string denom = (string.IsNullOrEmpty(nodeDenom) ? grouping : nodeDenom);
                                string paramName = tag.Options.Get("paramname", string.Empty);
                                // Casting to the nullable type lets FirstOrDefault report no match
                                // as null instead of a default row.
                                fiders_GR_info? nodeFider = item.Cast<fiders_GR_info?>().FirstOrDefault((fiders_GR_info? g) => g.Value.AddParams.Any((AddParam p) => p.Grouping == "NODE" && p.ValueDenom == denom));
                                if (nodeFider.HasValue)
                                {
                                    list.Add(tag.Value(nodeFider.Value.AddParams.FirstOrDefault((AddParam p) => p.Grouping == "NODE" && p.ValueDenom == denom).Value?.ToString()));
                                }
                                else
                                {
                                    fiders_GR_info? trgiFider = item.Cast<fiders_GR_info?>().FirstOrDefault((fiders_GR_info? g) => g.Value.AddParams.Any((AddParam p) => p.Grouping == "TRGI" && p.ValueDenom == paramName));
                                    list.Add(tag.Value((!trgiFider.HasValue) ? null : trgiFider.Value.AddParams.FirstOrDefault((AddParam p) => p.Grouping == "TRGI" && p.ValueDenom == paramName).Value?.ToString()));
                                }
                                break;
                            }
                        case "EC_CustomerIDL":
                        case "EC_CustomerIDP":
                            {
                                fiders_GR_info? customerFider = item.Cast<fiders_GR_info?>().FirstOrDefault((fiders_GR_info? g) => g.Value.AddParams.Any((AddParam p) => p.Grouping == "FIDER" && p.ValueDenom == "CustomerID"));
                                string text = customerFider?.AddParams.FirstOrDefault((AddParam p) => p.Grouping == "FIDER" && p.ValueDenom == "CustomerID").Value?.ToString();
                                // CustomerID values longer than 8 characters go to EC_CustomerIDP
                                // and all others go to EC_CustomerIDL, and each tag prints an
                                // empty string for the other kind. A missing ID gives null for the
                                // L tag and an empty string for the P tag. Example: "123456789"
                                // prints only under P.
                                list.Add((tag.Key == "EC_CustomerIDL") ? ((text?.Length > 8) ? string.Empty : text) : ((text?.Length > 8) ? text : string.Empty));
                                break;
                            }
                        case "SerialNum":
                            list.Add(fider.SerialNumber);
                            break;
                        case "SerialNum_bil":
                            list.Add(fider.SerialBilNumber);
                            break;
                        case "SumGR":
                        case "SumGR125":
                        case "SumGR1100":
                            {
                                // The sum covers every slot of every row in the group, including
                                // slots without data.
                                double sum = item.Sum((fiders_GR_info f) => f.val.Sum((Sval v) => v.val));
                                double roundRest = 0.0;
                                // Rounding is applied to the sum; roundRest is a placeholder for the
                                // second reference argument.
                                ARM.Program.dbManager.RoundProcessing(roundType, roundPlace, ref roundRest, ref sum);
                                list.Add((sum == 0.0 ? 0.0.ToStringOur(ZeroMask) : sum.ToStringOur(NumberMask)).Replace('.', DecSeparator));
                                break;
                            }
                        case "GRVal":
                            // Only slot 0 of the head is printed, and a slot without data prints
                            // NullMask.
                            if (fider.val[0].DataPresent)
                            {
                                list.Add(fider.val[0].val.ToStringOur((fider.val[0].val == 0.0) ? ZeroMask : NumberMask).Replace('.', DecSeparator));
                            }
                            else
                            {
                                list.Add(NullMask);
                            }
                            break;
                        case "Autoread":
                        case "Autoread_all":
                        case "Autoread_zn1":
                        case "Autoread_zn2":
                        case "Autoread_zn3":
                        case "Autoread_diff":
                            {
                                // int.MinValue means no channel option was given. With a channel,
                                // the first row whose zones equals it is used; if none matches, a
                                // placeholder row with all four readings set to -1 is used
                                // instead. Without a channel the head is used.
                                int channel = tag.Options.Get("channel", int.MinValue);
                                fiders_GR_info val = ((channel != int.MinValue) ? (item.Any((fiders_GR_info g) => g.zones == channel) ? item.First((fiders_GR_info g) => g.zones == channel) : new fiders_GR_info(0, 50)
                                {
                                    zn1 = -1.0,
                                    zn2 = -1.0,
                                    zn3 = -1.0,
                                    zn4 = -1.0
                                }) : fider);
                                // month_end applies only together with func "month". In that case
                                // the printed readings come from the last matching row instead of
                                // the first.
                                bool monthEnd = tag.Options.Get("func", string.Empty) == "month" && tag.Options.Get("month_end", defValue: false);
                                fiders_GR_info lastRow = new fiders_GR_info(0, 50);
                                if (monthEnd || tag.Key == "Autoread_diff")
                                {
                                    // Without a channel, the previous reading is the last row
                                    // whose sortNum is one less than the head's, or the last row
                                    // of the group if there is none.
                                    lastRow = ((channel != int.MinValue) ? (item.Any((fiders_GR_info g) => g.zones == channel) ? item.Last((fiders_GR_info g) => g.zones == channel) : new fiders_GR_info(0, 50)
                                    {
                                        zn1 = -1.0,
                                        zn2 = -1.0,
                                        zn3 = -1.0,
                                        zn4 = -1.0
                                    }) : (item.Any((fiders_GR_info d) => d.sortNum == fider.sortNum - 1) ? item.Last((fiders_GR_info d) => d.sortNum == fider.sortNum - 1) : item.Last()));
                                    if (monthEnd)
                                    {
                                        val = lastRow;
                                    }
                                }
                                if (tag.Key == "Autoread")
                                {
                                    // Autoread adds four arguments, zn1 to zn4, each passed
                                    // through ZnProcessing.
                                    list.Add(ZnProcessing(val.zn1));
                                    list.Add(ZnProcessing(val.zn2));
                                    list.Add(ZnProcessing(val.zn3));
                                    list.Add(ZnProcessing(val.zn4));
                                    break;
                                }
                                if (tag.Key == "Autoread_all")
                                {
                                    list.Add(ZnProcessing(val.zn1));
                                    break;
                                }
                                // Zone tags are offset by one: Autoread_zn1 prints zn2 and so on,
                                // while Autoread_all prints zn1.
                                if (tag.Key == "Autoread_zn1")
                                {
                                    list.Add(ZnProcessing(val.zn2));
                                    break;
                                }
                                if (tag.Key == "Autoread_zn2")
                                {
                                    list.Add(ZnProcessing(val.zn3));
                                    break;
                                }
                                if (tag.Key == "Autoread_zn3")
                                {
                                    list.Add(ZnProcessing(val.zn4));
                                    break;
                                }
                                if (!(tag.Key == "Autoread_diff"))
                                {
                                    break;
                                }
                                bool useKoef = tag.Options.Get("usekoef", defValue: false);
                                // The difference is the later reading minus the earlier one,
                                // multiplied by Koef when usekoef is set. Example: zn1 readings of
                                // 100 and 130 with Koef 2 give 60. When month_end also applies,
                                // both readings come from the same row and the result is 0.
                                double diff = (lastRow.zn1 - val.zn1) * (useKoef ? val.Koef : 1.0);
                                list.Add(diff.ToStringOur((diff == 0.0) ? ZeroMask : NumberMask).Replace('.', DecSeparator));
                                break;
                            }
                        case "GR1_50":
                        case "Capacity1_50":
                            {
                                // Adds 50 arguments from the head's slots. Slots 48 and 49 are
                                // printed even without data when wo4950HalfHour is false, and any
                                // other empty slot prints NullMask. Capacity1_50 doubles each
                                // value.
                                for (int halfHour = 0; halfHour < 50; halfHour++)
                                {
                                    Sval halfHourVal = item.FirstOrDefault().val[halfHour];
                                    if (halfHourVal.DataPresent || (!wo4950HalfHour && (halfHour == 48 || halfHour == 49)))
                                    {
                                        list.Add((halfHourVal.val * (double)((tag.Key == "Capacity1_50") ? 2 : 1)).ToStringOur((halfHourVal.val == 0.0) ? ZeroMask : NumberMask).Replace('.', DecSeparator));
                                    }
                                    else
                                    {
                                        list.Add(NullMask);
                                    }
                                }
                                break;
                            }
                        case "GR1_25":
                            {
                                // Applies the same rule to 25 hourly slots, with slot 24 as the
                                // extra one.
                                for (int hour = 0; hour < 25; hour++)
                                {
                                    Sval hourVal = item.FirstOrDefault().val[hour];
                                    if (hourVal.DataPresent || (!wo4950HalfHour && hour == 24))
                                    {
                                        list.Add(hourVal.val.ToStringOur((hourVal.val == 0.0) ? ZeroMask : NumberMask).Replace('.', DecSeparator));
                                    }
                                    else
                                    {
                                        list.Add(NullMask);
                                    }
                                }
                                break;
                            }
                        case "GR1_100":
                            {
                                // Applies the same rule to 100 quarter slots, with slots 96 to 99
                                // as the extra ones.
                                for (int quarter = 0; quarter < 100; quarter++)
                                {
                                    Sval quarterVal = item.First().val[quarter];
                                    if (quarterVal.DataPresent || (!wo4950HalfHour && quarter >= 96))
                                    {
                                        list.Add(quarterVal.val.ToStringOur((quarterVal.val == 0.0) ? ZeroMask : NumberMask).Replace('.', DecSeparator));
                                    }
                                    else
                                    {
                                        list.Add(NullMask);
                                    }
                                }
                                break;
                            }
                        case "SumGRAll":
                            {
                                // Works like SumGR but without rounding.
                                double d = item.Sum((fiders_GR_info di) => di.val.Sum((Sval v) => v.val));
                                list.Add(d.ToStringOur((d == 0.0) ? ZeroMask : NumberMask).Replace('.', DecSeparator));
                                break;
                            }
                    }
                    // A key of the form GRVal_<interval>_<n> prints slot n of the head, counted
                    // from 1. The plain GRVal key is handled in the switch and does not match this
                    // prefix.
                    if (tag.Key.StartsWith("GRVal" + "_"))
                    {
                        string[] keyParts = tag.Key.SplitRemoveEmpty(new char[] { '_' });
                        int valIndex = Convert.ToInt32(keyParts[2]) - 1;
                        if (suppressEmptySummerHour)
                        {
                            int interval = Convert.ToInt32(keyParts[1]);
                            // With suppressEmptySummerHour, slots after the third hour skip past
                            // the extra slots. The threshold is index 2 for interval 60, 5 for 30
                            // and 11 for any other value, and the shift is 1, 2 or 4. Example:
                            // GRVal_60_4 reads index 4 instead of 3, and GRVal_30_7 reads index 8.
                            valIndex = ((valIndex <= ((interval == 60) ? 2 : ((interval == 30) ? 5 : 11))) ? valIndex : (valIndex + ((interval == 60) ? 1 : ((interval == 30) ? 2 : 4))));
                        }
                        Sval slotVal = item.First().val[valIndex];
                        if (slotVal.DataPresent)
                        {
                            list.Add(slotVal.val.ToStringOur((slotVal.val == 0.0) ? ZeroMask : NumberMask).Replace('.', DecSeparator));
                        }
                        else
                        {
                            list.Add(NullMask);
                        }
                    }
                }
                rowNum++;
                // Template is a composite format string. If it refers to more arguments than the
                // tags added, AppendFormat throws a FormatException.
                stringBuilder.AppendFormat(template.Template, list.ToArray());
            }
            // Lines are joined with no separator of their own, so any line break must be part of
            // Template.
            return stringBuilder.ToString();
        }
    }
}
