using System.Collections.Generic;

namespace ARM
{
    /// <summary>
    /// The OBIS-to-quality mapping of the KCM meters, which the KCM concentrator drivers use for
    /// the quality columns of their profiles.
    /// </summary>
    public static class KCM_MIPA
    {
        /// <summary>
        /// The quality parameter code of an OBIS code (A.B.C.D.E.F parts; the value group C gives the
        /// quantity and phase: 21/41/61 active power, 23/43/63 reactive power, 31/51/71 current,
        /// 32/52/72 voltage, 14 frequency), 0 when it is not kept. The phase powers are also kept in
        /// paramVals (Pa, Qa, …) for the apparent power of the record; addVal is left as it is.
        /// </summary>
        public static int getParamCode(string[] obisParts, ref double val, ref double? addVal, ref Dictionary<string, double> paramVals)
        {
            int c;
            if (obisParts == null || obisParts.Length < 3 || !int.TryParse(obisParts[2].Trim(), out c))
                return 0;
            string[] phase = { "a", "b", "c" };
            switch (c)
            {
                case 21: case 41: case 61:
                    if (paramVals != null) paramVals["P" + phase[(c - 21) / 20]] = val;
                    return 1 + (c - 21) / 20;
                case 23: case 43: case 63:
                    if (paramVals != null) paramVals["Q" + phase[(c - 23) / 20]] = val;
                    return 19 + (c - 23) / 20;
                case 31: case 51: case 71:
                    return 8 + (c - 31) / 20;
                case 32: case 52: case 72:
                    return 11 + (c - 32) / 20;
                case 14:
                    return 7;
            }
            return 0;
        }
    }
}
