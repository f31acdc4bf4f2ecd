/*
 * Holds five fixed maps from document codes to short labels and merges any chosen set of them into
 * one map. Two helpers turn that merged map into comma-separated text of single-quoted keys or
 * values.
 */
using System.Collections.Generic;
using System.Linq;

namespace ARM
{
    public class IBSDocs
    {
        public static readonly Dictionary<string, string> Bills = new Dictionary<string, string> { { "IBS_BA1", "1" }, { "IBS_BA2", "2" }, { "IBS_BA3", "3" }, { "IBS_BA4", "4" }, { "IBS_BA5", "5" } };
        public static readonly Dictionary<string, string> DistrBills = new Dictionary<string, string> { { "IBS_BR", "1Р" }, { "IBS_BR2", "2Р" }, { "IBS_BR3", "3Р" }, { "IBS_BR4", "4Р" }, { "IBS_BR5", "5Р" }, { "IBS_BRI", "1РП" } };
        public static readonly Dictionary<string, string> FinalBills = new Dictionary<string, string> { { "IBS_BI", "1П" } };
        public static readonly Dictionary<string, string> AdjBills = new Dictionary<string, string> { { "IBS_BK", "1К" }, { "IBS_BK2", "2К" }, { "IBS_BK3", "3К" }, { "IBS_BK4", "4К" }, { "IBS_BK5", "5К" } };
        public static readonly Dictionary<string, string> Acts = new Dictionary<string, string> { { "IBS_A1", "А1" }, { "IBS_A2", "А2" }, { "IBS_D", "Д" } };

        public static Dictionary<string, string> GetBills(params Dictionary<string, string>[] bills)
        {
            // With no arguments all five maps are merged; passing any maps uses only those.
            // ToDictionary throws if a key appears in two passed maps, so passing the same map
            // twice fails.
            return (bills.Length == 0 ? new Dictionary<string, string>[] { Bills, DistrBills, FinalBills, AdjBills, Acts }: bills).SelectMany(d => d).ToDictionary(d => d.Key, d => d.Value);
        }
        public static string GetBillKeysList(params Dictionary<string, string>[] bills)
        {
            // Each key is wrapped in single quotes and joined with a comma and space, so Acts
            // alone gives the three items 'IBS_A1', 'IBS_A2' and 'IBS_D' in that form.
            return string.Join(", ", GetBills(bills).Select(b => "'" + b.Key + "'").ToArray());
        }
        public static string GetBillValuesList(params Dictionary<string, string>[] bills)
        {
            // Same shape as the key list, but built from the labels; values are inserted as they
            // stand, without escaping.
            return string.Join(", ", GetBills(bills).Select(b => "'" + b.Value + "'").ToArray());
        }
    }
}
