/*
 * Turns a wizard template written as XML-like markup into parts whose text carries numbered
 * placeholders, reads feeders' interval values from d_gr30, and fills the parts into the final
 * text. ParseTemplate comes first: the parts it builds, with their ArgList order, are what
 * GetFinalText passes to string.Format. GetFullData turns each archive row into one DataElem,
 * unit-converted and rounded. GetFinalText writes each non-body part once from the first element
 * and the body once per element, with TagValue choosing each placeholder's text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using ARM;

namespace Common
{
    /// <summary>
    /// The templates of the layouts (the report wizard and the older tag parser): the template's
    /// text as sections (header, body, footer, C_GROUP) whose tags are numbered placeholders, the
    /// interval values of the objects, and the text that results.
    /// </summary>
    public static class TemplateParser
    {
        /// <summary>The section tags: their end closes back to the enclosing section.</summary>
        public static readonly List<string> TagsList = new List<string> { Tags.TAG_HEADER, Tags.TAG_BODY, Tags.TAG_FOOTER, Tags.TAG_C_GROUP };

        /// <summary>The tags of the readings at the end of the day.</summary>
        public static readonly List<string> Autoread_Tags = new List<string> { "Autoread", "Autoread_all", "Autoread_zn1", "Autoread_zn2", "Autoread_zn3", "Autoread_diff" };

        /// <summary>Active energy for A+ and A-, reactive for R+ and R-.</summary>
        public static EnergyType GetEnergyType(int dr)
        {
            // Any dr outside 1 to 4, zero included, gives None; GetFullData hands out dr already
            // reduced by the source type.
            switch (dr)
            {
                case 1:
                case 2: return EnergyType.Active;
                case 3:
                case 4: return EnergyType.Reactive;
                default: return EnergyType.None;
            }
        }

        /// <summary>
        /// Indexed by a letter's distance from lowercase 'а', so the 32 entries must stay in
        /// alphabet order; empty entries drop the letter.
        /// </summary>
        private static readonly string[] Latin = { "a", "b", "v", "g", "d", "e", "zh", "z", "i", "y", "k", "l", "m", "n", "o", "p", "r", "s", "t", "u", "f", "kh", "ts", "ch", "sh", "shch", "", "y", "", "e", "yu", "ya" };

        /// <summary>The text in Latin letters (Cyrillic letters by their sound).</summary>
        public static string Transliterate(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            var sb = new StringBuilder();
            foreach (char c in text)
            {
                char l = char.ToLower(c);
                string t;
                // Letters outside the contiguous а..я range, such as ё and the Ukrainian letters,
                // are matched one by one; any other character is copied unchanged.
                if (l >= 'а' && l <= 'я') t = Latin[l - 'а'];
                else if (l == 'ё') t = "yo";
                else if (l == 'є') t = "ye";
                else if (l == 'і') t = "i";
                else if (l == 'ї') t = "yi";
                else if (l == 'ґ') t = "g";
                else { sb.Append(c); continue; }
                // Only the first Latin letter takes the source letter's case, so 'Щука' gives
                // 'Shchuka'; the length check keeps an uppercase letter mapped to empty text from
                // being indexed.
                sb.Append(char.IsUpper(c) && t.Length > 0 ? char.ToUpper(t[0]) + t.Substring(1) : t);
            }
            return sb.ToString();
        }

        /// <summary>Makes a template readable as an XML fragment: a bare '&amp;' becomes an entity.</summary>
        public static void OptimizTemplateText(ref string template)
        {
            // A null template becomes empty; an ampersand not already opening a named or numeric
            // entity is escaped, so 'A & B' becomes 'A &amp; B' while '&lt;' stays.
            template = Regex.Replace(template ?? string.Empty, @"&(?!(amp|lt|gt|quot|apos|#\d+|#x[0-9a-fA-F]+);)", "&amp;");
        }

        /// <summary>
        /// The sections of a wizard template: the text of each with its tags as placeholders {n}
        /// and the tags (their attributes as options) in its ArgList. The body's attributes give
        /// the shift of the day (shift_days), the interval (interval, minutes), the date format
        /// (format) and whether rows without values are left out (suppressemptyrows).
        /// </summary>
        public static List<TemplateWorkingPart> ParseTemplate(string template, bool without4950, string grouping, EnergyUnits energyUnit, bool isDaily, int integration,
            out int dayShift, out byte timeInterval, out int intPeriod, out bool suppressEmptyRows, out string format)
        {
            dayShift = 0;
            // Without an integration period the interval starts at 30 minutes; a body or footer
            // interval attribute overrides it.
            timeInterval = (byte)(integration > 0 ? integration : 30);
            suppressEmptyRows = false;
            format = MainVar.cDT;
            // Text before any section tag lands in this header part, which always stays first in
            // the list.
            var parts = new List<TemplateWorkingPart> { new TemplateWorkingPart(ETemplateType.Header, null) { GroupingType = Tags.TAG_HEADER } };
            TemplateWorkingPart cur = parts[0];
            OptimizTemplateText(ref template);
            // Read as an element fragment, so several top-level elements and bare text are
            // accepted; no external resolver is used.
            var reader = new XmlTextReader(template, XmlNodeType.Element, new XmlParserContext(null, new XmlNamespaceManager(new NameTable()), null, XmlSpace.None)) { XmlResolver = null };
            while (reader.Read())
            {
                // Only element starts and text are handled, so text after a closing tag stays in
                // the current part until the next section start; literal braces in text are
                // doubled so string.Format keeps them.
                if (reader.NodeType == XmlNodeType.Element)
                {
                    var attrs = new Dictionary<string, string>();
                    for (int i = 0; i < reader.AttributeCount; i++)
                    {
                        reader.MoveToAttribute(i);
                        attrs[reader.Name] = reader.Value;
                    }
                    // Attributes are read first, then the reader returns to the element so
                    // LocalName is the tag's name.
                    reader.MoveToElement();
                    string name = reader.LocalName;
                    if (name == Tags.TAG_BODY || name == Tags.TAG_FOOTER)
                    {
                        // Each body or footer start opens a new part; its attributes overwrite
                        // those of earlier sections, and a failed TryParse writes 0.
                        cur = new TemplateWorkingPart(name == Tags.TAG_BODY ? ETemplateType.Body : ETemplateType.Footer, null) { GroupingType = name };
                        parts.Add(cur);
                        string v;
                        if (attrs.TryGetValue("shift_days", out v)) int.TryParse(v, out dayShift);
                        if (attrs.TryGetValue("interval", out v)) byte.TryParse(v, out timeInterval);
                        if (attrs.TryGetValue("format", out v)) format = v;
                        if (attrs.TryGetValue("suppressemptyrows", out v)) suppressEmptyRows = v == "true" || v == "1";
                    }
                    else if (name == Tags.TAG_HEADER)
                        cur = parts[0];
                    else if (name == "CRLF")
                        cur.Template += "\r\n";
                    else
                    {
                        // The placeholder number is the tag's index in ArgList, taken before the
                        // add, so a part's first tag is {0}.
                        cur.Template += "{" + cur.ArgList.Count + "}";
                        cur.ArgList.Add(new TagInfo(name, attrs));
                    }
                }
                else if (reader.NodeType == XmlNodeType.Text || reader.NodeType == XmlNodeType.SignificantWhitespace)
                    cur.Template += reader.Value.Replace("{", "{{").Replace("}", "}}");
            }
            // An interval of 0, from a zero or unparsable attribute, falls back to 30 so the
            // division below cannot fail.
            if (timeInterval == 0)
                timeInterval = 30;
            // Intervals per day: 1440 / 30 gives 48, 1440 / 15 gives 96; an interval not dividing
            // 1440 is truncated.
            intPeriod = 24 * 60 / timeInterval;
            return parts;
        }

        /// <summary>
        /// The interval values of the objects (the feeders fiders of the groups or feeders
        /// objectIds) from the start up to the end, in the template's interval: one element per
        /// feeder, direction and interval.
        /// </summary>
        public static List<DataElem> GetFullData(List<TemplateWorkingPart> parts, List<int> fiders, List<int> objectIds, DateTime dtStart, DateTime dtEnd, bool without4950,
            bool useLoss, bool lossOnly, bool useKoef, ERoundType roundType, int roundPlace, EnergyUnits energyUnit, int sourceType, bool isFiders)
        {
            var result = new List<DataElem>();
            // Group and feeder ids are merged with duplicates and non-positive ids dropped; with
            // none left no query runs.
            var ids = (objectIds ?? new List<int>()).Concat(fiders ?? new List<int>()).Distinct().Where(i => i > 0).ToList();
            if (ids.Count == 0)
                return result;
            // This loss- and ratio-dependent expression becomes {4} in the query; {3} shifts dr by
            // the source type, and the date range includes the start and excludes the end.
            string field = dbManager.GetDataField(useLoss, lossOnly, useKoef, "gr.");
            DataTable t = MainVar.localDM.ExecQryNE(@"SELECT gr.idfiders, gr.dt, gr.ind, gr.dr - {3} as dr, gr.h25, {4} as val, f.namefider, f.idtypefider, f.eiccode, s.serial
FROM d_gr30 gr JOIN t_fiders f ON f.idfiders = gr.idfiders LEFT JOIN t_schet s ON s.idschet = {5}fgetidschet(gr.idfiders, gr.dt)
WHERE gr.idfiders in ({0}) AND gr.dt >= {1} AND gr.dt < {2} ORDER BY gr.idfiders, gr.dr, gr.dt, gr.h25, gr.ind",
                string.Join(", ", ids), MainVar.DateToDateFormat(dtStart), MainVar.DateToDateFormat(dtEnd), sourceType, field, MainVar.FuncPrefix);
            // A query that returns no table is treated as no data.
            if (t == null)
                return result;
            // One tail is shared by all rows, so whatever RoundProcessing leaves in it carries
            // from row to row, across feeders too; with no dbManager values stay unrounded.
            double tail = 0;
            foreach (DataRow r in t.Rows)
            {
                // A null value counts as 0 but keeps DataPresent false, so TagValue prints
                // nullValue for it; for MWt 1500 becomes 1.5.
                double v = r["val"] is DBNull ? 0 : Convert.ToDouble(r["val"]) / (energyUnit == EnergyUnits.MWt ? 1000 : 1);
                ARM.Program.dbManager?.RoundProcessing(roundType, roundPlace, ref tail, ref v);
                // The feeder id also serves as the layout code that the ObjectID and FiderGroupID
                // tags print.
                var e = new DataElem(ElemType.Gr30, Convert.ToInt32(r["idfiders"]).ToString(), Convert.ToInt32(r["idfiders"]), Convert.ToInt32(r["dr"]), Convert.ToDateTime(r["dt"]),
                    r["namefider"].ToString(), r["idtypefider"] is DBNull ? 0 : Convert.ToInt32(r["idtypefider"]), Convert.ToInt32(r["ind"]), r["serial"].ToString(), string.Empty,
                    string.Empty, 1, 0, string.Empty, r["eiccode"].ToString(), true)
                {
                    H25 = Convert.ToInt32(r["h25"]) == 1,
                    Val = new Sval { val = v, real_val = v, DataPresent = !(r["val"] is DBNull) }
                };
                e.SetAddParams(null);
                result.Add(e);
            }
            return result;
        }

        /// <summary>The text: the header and footer once (by the first element), the body once per element.</summary>
        public static string GetFinalText(List<DataElem> data, List<TemplateWorkingPart> parts, bool finalCR, bool finalColon, bool without4950, bool useKoef,
            string zeroValue, string nullValue, string numberMask, char decimalSeparator)
        {
            var sb = new StringBuilder();
            // With no data, first is null and every header and footer tag prints as empty text.
            DataElem first = data.FirstOrDefault();
            foreach (var part in parts)
            {
                if (part.TemplateType == ETemplateType.Body)
                    foreach (var e in data)
                        sb.Append(Format(part, e, zeroValue, nullValue, numberMask, decimalSeparator)).Append(finalCR ? "\r\n" : string.Empty);
                else
                    sb.Append(Format(part, first, zeroValue, nullValue, numberMask, decimalSeparator));
            }
            string text = sb.ToString();
            // The period is added only when the trimmed text lacks one, and then trailing
            // whitespace is cut: 'A;\r\n' gives 'A;.'.
            return finalColon && !text.TrimEnd().EndsWith(".") ? text.TrimEnd() + "." : text;
        }

        private static string Format(TemplateWorkingPart part, DataElem e, string zeroValue, string nullValue, string numberMask, char decimalSeparator)
        {
            // Arguments follow ArgList order, matching the {n} numbers ParseTemplate wrote into
            // the part's text.
            var args = part.ArgList.Select(tag => (object)TagValue(tag, e, zeroValue, nullValue, numberMask, decimalSeparator)).ToArray();
            return string.Format(part.Template, args);
        }

        private static string TagValue(TagInfo tag, DataElem e, string zeroValue, string nullValue, string numberMask, char decimalSeparator)
        {
            if (e == null)
                return string.Empty;
            // Only DataDateTime uses this option, otherwise MainVar.cDTime.
            string format = tag.Options != null && tag.Options.ContainsKey("format") ? tag.Options["format"] : null;
            switch (tag.Key)
            {
                case "Fider_Name": return tag.Options != null && tag.Options.Get("transliterate", false) ? Transliterate(e.FiderName) : e.FiderName;
                case "SerialNum": return e.SerialNumber;
                case "EIC": return e.EICcode;
                case "Dr": return e.Dr.ToString();
                case "ObjectID":
                case "FiderGroupID": return e.CodeInMaket;
                case "DataDateTime": return e.Dt.ToString(format ?? MainVar.cDTime);
                case "Ind": return e.Ind.ToString();
                default:
                    // Every other key is a value tag: missing data prints nullValue, exactly zero
                    // prints zeroValue.
                    if (!e.Val.DataPresent)
                        return nullValue;
                    if (e.Val.val == 0)
                        return zeroValue;
                    // Invariant-culture formatting with the mask, default '0.###', then every '.'
                    // becomes the separator, '\0' keeping it: 1234.5678 with ',' gives '1234,568'.
                    return e.Val.val.ToString(string.IsNullOrEmpty(numberMask) ? "0.###" : numberMask, CultureInfo.InvariantCulture).Replace('.', decimalSeparator == '\0' ? '.' : decimalSeparator);
            }
        }
    }
}
