using System.Collections.Generic;
using System.Linq;
using Common;

namespace MailServer.Parser
{
    /// <summary>One row of an interval grouping: the values of one interval and its number.</summary>
    internal struct koef_Gr_15min
    {
        public Sval[] val;
        public int zones;
    }

    /// <summary>
    /// Создание и разбор макетов: the constructors (the task's number and date masks) and the
    /// helpers of the template's groupings.
    /// </summary>
    internal partial class PMaketTemplate : IPMaket
    {
        private MailTaskRecord task;

        public PMaketTemplate()
        {
        }

        public PMaketTemplate(MailTaskRecord inTaskRecord, ref string mTypeStr)
        {
            task = inTaskRecord;
            HeaderDateMask = inTaskRecord.DateMask;
            NumberMask = inTaskRecord.NumberMask;
            DecSeparator = inTaskRecord.DecimalSeparator;
            ZeroMask = inTaskRecord.ZeroValue;
            NullMask = inTaskRecord.NullValue;
            NeedCRAfterData = inTaskRecord.FinalCR;
            NeedLastDot = inTaskRecord.FinalColon;
            mCodeCompany = inTaskRecord.ObjectId;
            DrMask = inTaskRecord.DrMask;
            Quadrants = inTaskRecord.QuadrantMask;
            without4950HH = inTaskRecord.Without4950HH;
            IsForecast = inTaskRecord.IsForecast;
        }

        /// <summary>The feeders of the task: its own and those of its groups.</summary>
        private List<int> GetFidersIDs()
        {
            var ids = ARM.Program.dbManager.GetFidersGroupsByTask(task.TaskId, true).ToList();
            foreach (int gr in ARM.Program.dbManager.GetFidersGroupsByTask(task.TaskId, false))
                ids.AddRange(Common.dbManager.dm.ExecQryNE("select idfiders from gr_sostav where idgr = {0}", gr).Rows.Cast<System.Data.DataRow>().Select(r => System.Convert.ToInt32(r[0])));
            return ids.Distinct().ToList();
        }

        /// <summary>Whether a row holds no value at all (the body leaves it out).</summary>
        private static bool isFullData2(fiders_GR_info f)
        {
            return f.val == null || !f.val.Any(v => v.DataPresent);
        }

        /// <summary>
        /// The intervals of a row for an interval grouping: half-hours (Gr30) as they are, hours
        /// (Gr60) as the sums of their half-hours, quarter-hours (Gr15) as halves of them.
        /// </summary>
        private static IEnumerable<koef_Gr_15min> Gr_callback(fiders_GR_info g, string groupingType)
        {
            int slots = g.val.Length;
            switch (groupingType)
            {
                case "Gr60":
                    for (int i = 0; i + 1 < slots; i += 2)
                    {
                        var v = new Sval { val = g.val[i].val + g.val[i + 1].val, real_val = g.val[i].real_val + g.val[i + 1].real_val, DataPresent = g.val[i].DataPresent && g.val[i + 1].DataPresent, rcode = System.Math.Max(g.val[i].rcode, g.val[i + 1].rcode) };
                        yield return new koef_Gr_15min { val = new[] { v }, zones = i / 2 };
                    }
                    break;
                case "Gr15":
                    for (int i = 0; i < slots; i++)
                        for (int h = 0; h < 2; h++)
                        {
                            var v = g.val[i];
                            v.val /= 2;
                            v.real_val /= 2;
                            yield return new koef_Gr_15min { val = new[] { v }, zones = i * 2 + h };
                        }
                    break;
                default:
                    for (int i = 0; i < slots; i++)
                        yield return new koef_Gr_15min { val = new[] { g.val[i] }, zones = i };
                    break;
            }
        }
    }
}
