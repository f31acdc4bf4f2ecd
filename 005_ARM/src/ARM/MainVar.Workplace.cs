using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace ARM
{
    /// <summary>
    /// MainVar: the operator's workplace (ARM): the units the views show values in, the totals of their
    /// tables and the names of the data channels.
    /// </summary>
    public static partial class MainVar
    {
        /// <summary>Values are shown in MW (else kW).</summary>
        public static bool useMW;

        /// <summary>The thousands part of a grid cell's number format (#,##0.00).</summary>
        public const string CellFormatThousands = "#,##";

        /// <summary>How the values of a channel are joined (t_channels.integration: 0 sum, 1 min, 2 max, 3 average).</summary>
        public enum Operations { Plus = 0, Min = 1, Max = 2, Avg = 3 }

        /// <summary>The prefix of the shown unit: M or k.</summary>
        public static string GetM_or_k()
        {
            return useMW ? "M" : "k";
        }

        public static string GetMonthName(int month)
        {
            CultureInfo culture = Properties.CommonResource.Culture ?? CultureInfo.CurrentUICulture;
            return culture.DateTimeFormat.GetMonthName(month);
        }

        /// <summary>
        /// The values of the data rows (rows tagged with their interval number) of the columns joined
        /// by the operation and rounded to the decimals; null when no cell holds a number. An
        /// integration the enum does not name (4, the last value) is taken as the maximum, as the
        /// queries take it.
        /// </summary>
        public static double? Compute(List<DataGridViewColumn> columns, Operations operation, int decimals)
        {
            var values = new List<double>();
            foreach (DataGridViewColumn column in columns)
                foreach (DataGridViewRow row in column.DataGridView.Rows)
                {
                    int ind;
                    if (row.Tag == null || !int.TryParse(row.Tag.ToString(), out ind))
                        continue;
                    object value = row.Cells[column.Index].Value;
                    double d;
                    if (value != null && value != DBNull.Value && double.TryParse(value.ToString().Trim('%', ' '), out d))
                        values.Add(d);
                }
            if (values.Count == 0)
                return null;
            double result;
            switch (operation)
            {
                case Operations.Plus: result = values.Sum(); break;
                case Operations.Min: result = values.Min(); break;
                case Operations.Avg: result = values.Average(); break;
                default: result = values.Max(); break;
            }
            return Math.Round(result, Math.Max(0, Math.Min(15, decimals)));
        }

        private static Dictionary<int, string> sourceNames;

        /// <summary>
        /// The name of a data channel: for electricity (eType 1 and 0) A+, A-, R+, R-, and the
        /// reactive quadrants Q1..Q4 for -1..-4; another resource's channel by its number. A channel
        /// of another data source is its source's value (sp_list TYPESOURCE, hundreds) plus the
        /// channel; with withSource its source's name follows after the separator (the meter's own
        /// data: CommonResource.cMeter).
        /// </summary>
        public static string DirectionToStr(int dr, int eType, bool withSource, string separator = " ")
        {
            int source = (int)Math.Round(dr / 100.0) * 100;
            int channel = dr - source;
            string name;
            if (eType <= 1)
                name = channel > 0 && channel <= 4 ? new[] { "A+", "A-", "R+", "R-" }[channel - 1] : channel < 0 ? "Q" + (-channel) : channel.ToString();
            else
                name = channel.ToString();
            if (!withSource && source == 0)
                return name;
            if (sourceNames == null && localDM != null)
            {
                sourceNames = new Dictionary<int, string>();
                DataTable table = localDM.ExecQryNE("SELECT cast(val as int) as val, name_param FROM sp_list WHERE denom = 'TYPESOURCE'");
                if (table != null)
                    foreach (DataRow r in table.Rows)
                        sourceNames[Convert.ToInt32(r["val"])] = r["name_param"].ToString();
            }
            string sourceName;
            if (source == 0)
                sourceName = Properties.CommonResource.cMeter;
            else if (sourceNames == null || !sourceNames.TryGetValue(source, out sourceName))
                sourceName = source.ToString();
            return name + separator + "(" + sourceName + ")";
        }

        /// <summary>The unit of a channel's values: power or energy, active or reactive, in k or M.</summary>
        public static string DirectionToUnitEType(int eType, int dr, bool power)
        {
            if (eType > 1)
                return "";
            int channel = dr - (int)Math.Round(dr / 100.0) * 100;
            bool reactive = channel == 3 || channel == 4 || channel < 0;
            return GetM_or_k() + (reactive ? "var" : "W") + (power ? "" : "h");
        }

        /// <summary>The title of a chart's value axis: power (consumption) or energy (volume) with the unit.</summary>
        public static string DirectionToLabelEType(int eType, bool power)
        {
            if (eType > 1)
                return power ? Properties.CommonResource.cConsumption : Properties.CommonResource.cVolume;
            return (power ? Properties.CommonResource.cPower : Properties.CommonResource.tabConsumption) + ", " + DirectionToUnitEType(eType, 1, power);
        }
    }
}
