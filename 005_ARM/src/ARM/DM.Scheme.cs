using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace ARM
{
    /// <summary>DM: the mnemoschemes (ecScheme, 011).</summary>
    public partial class DM
    {
        /// <summary>The instant values of the vector diagram (d_multim) that ReadDataForVector reads, by key.</summary>
        public static readonly string[] VectorKeys = { "UA", "UB", "UC", "IA", "IB", "IC", "PFANGA", "PFANGB", "PFANGC", "PHANGB", "PHANGC", "FREQ" };

        /// <summary>
        /// The instant values (d_multim) of the feeders (ids, comma separated) at the moment dt, for the
        /// vector diagram: by feeder id a Dictionary of VectorKeys (U and I of the phases, the angles
        /// U^I of the phases and of Ub, Uc to Ua in radians, the frequency). useKoef multiplies U and I
        /// by the feeder's voltage and current ratios at dt; lineVoltage gives line voltages (U * sqrt 3).
        /// A feeder without a row at dt is left out.
        /// </summary>
        public Hashtable ReadDataForVector(string fiders, DateTime dt, bool useKoef, bool lineVoltage)
        {
            Hashtable result = new Hashtable();
            foreach (string id in fiders.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                DataTable table = ExecQryNE("select m.*, {0} as k_u, {1} as k_i from d_multim m where m.idfiders = {2} and m.dt = {3}",
                    useKoef ? MainVar.FuncPrefix + "fgetfiderkoefu(m.idfiders, m.dt)" : "1",
                    useKoef ? MainVar.FuncPrefix + "fgetfiderkoefi(m.idfiders, m.dt)" : "1",
                    id.Trim(), MainVar.DateToDateTimeFormat(dt));
                if (table == null || table.Rows.Count == 0)
                    continue;
                DataRow row = table.Rows[0];
                double ku = Convert.ToDouble(row["k_u"]) * (lineVoltage ? Math.Sqrt(3) : 1);
                double ki = Convert.ToDouble(row["k_i"]);
                Dictionary<string, double> values = new Dictionary<string, double>();
                foreach (string key in VectorKeys)
                {
                    double value = row[key.ToLower()] == DBNull.Value ? 0 : Convert.ToDouble(row[key.ToLower()]);
                    if (key[0] == 'U')
                        value = Math.Round(value * ku, 2, MidpointRounding.AwayFromZero);
                    else if (key[0] == 'I')
                        value *= ki;
                    values[key] = value;
                }
                result[int.Parse(id.Trim())] = values;
            }
            return result;
        }
    }
}
