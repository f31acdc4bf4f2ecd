using System;
using System.Collections.Generic;
using System.Text;

namespace ARM
{
    /// <summary>
    /// A calculated feeder (CALCDATA) as the configuration import makes it: its node under a folder,
    /// the feeder row, its formula with the channel it keeps its data in (idmission 2), the member
    /// feeders with their sign and priority, the factor of the sum (CALC_FACE) and its channel; the
    /// same rows as the calculated data window (AddCalcData) writes.
    /// </summary>
    public class DBCalcFider
    {
        private const string cCALC_FACE = "CALC_FACE";
        private readonly DM dm;
        private readonly int parentRef;

        /// <summary>The feeder id of the calculated data (0 until it is found or made).</summary>
        public int IdFider { get; private set; }

        public DBCalcFider(DM dm, int idFider, int parentRef)
        {
            this.dm = dm;
            IdFider = idFider;
            this.parentRef = parentRef;
        }

        private static string SqlText(string value)
        {
            return (value ?? "").Replace("'", "''");
        }

        /// <summary>Makes the calculated feeder, or replaces the members of the one of that name: 1 made, 2 updated.</summary>
        public int CreateOrUpdateCalcFiderByName(string name, int calcFace, List<string[]> fiders, long sortNum, string dr)
        {
            IdFider = dm.GetNumberNE("SELECT coalesce(max(objref), 0) FROM t_conftree WHERE typedenom = 'CALCDATA' AND nodename = '{0}'", SqlText(name));
            return CreateOrUpdate(name, calcFace, fiders, sortNum, dr);
        }

        /// <summary>Makes the calculated feeder, or renames and replaces the members of the one with that sort number: 1 made, 2 updated.</summary>
        public int CreateOrUpdateCalcFiderBySortNum(string name, int calcFace, List<string[]> fiders, long sortNum, string dr)
        {
            IdFider = dm.GetNumberNE("SELECT coalesce(max(objref), 0) FROM t_conftree WHERE typedenom = 'CALCDATA' AND sortnum = {0}", sortNum);
            return CreateOrUpdate(name, calcFace, fiders, sortNum, dr);
        }

        private int CreateOrUpdate(string name, int calcFace, List<string[]> fiders, long sortNum, string dr)
        {
            int channel;
            if (!int.TryParse(dr, out channel) || channel < 1 || channel > 4)
                channel = 1;
            var sql = new StringBuilder();
            int result;
            int idFormula;
            if (IdFider > 0)
            {
                idFormula = dm.GetNumberNE("SELECT coalesce(idformula, 0) FROM t_fiders WHERE idfiders = {0}", IdFider);
                sql.AppendFormat("UPDATE t_fiders SET namefider = '{0}', calcdatadr = {1}, modify_date = {2} WHERE idfiders = {3}; ", SqlText(name), channel, MainVar.DateToDateFormat(DateTime.Now), IdFider);
                sql.AppendFormat("UPDATE t_conftree SET nodename = '{0}', sortnum = {1}, parentref = {2} WHERE objref = {3} AND typedenom = 'CALCDATA'; ", SqlText(name), sortNum, parentRef, IdFider);
                sql.AppendFormat("UPDATE t_formula SET nameformula = '{0}' WHERE idformula = {1}; ", SqlText(name), idFormula);
                sql.AppendFormat("DELETE FROM t_formula_member WHERE idformula = {0}; ", idFormula);
                sql.AppendFormat("DELETE FROM t_fidersparam WHERE idfiders = {0} AND paramname = '{1}'; ", IdFider, cCALC_FACE);
                result = 2;
            }
            else
            {
                IdFider = dm.GetMaxInt("idfiders", "t_fiders");
                idFormula = dm.GetMaxInt("idformula", "t_formula");
                int idNode = dm.GetMaxInt("idnode", "t_conftree");
                int idChannelNode = dm.GetMaxInt("idnode", "t_channels_tree");
                sql.AppendFormat(@"INSERT INTO t_fiders (idobjects, idfiders, idtypefider, namefider, data_set, modify_date, etype, ismanual, idformula, calcdatadr, idtypecalc, eiccode)
VALUES (0, {0}, -2, '{1}', {2}, {2}, 0, 0, {3}, {4}, 10, ''); ", IdFider, SqlText(name), MainVar.DateToDateFormat(DateTime.Now), idFormula, channel);
                sql.AppendFormat("INSERT INTO t_conftree (idnode, typedenom, nodename, objref, parentref, sortnum, etype) VALUES ({0}, 'CALCDATA', '{1}', {2}, {3}, {4}, 0); ",
                    idNode, SqlText(name), IdFider, parentRef, sortNum);
                sql.AppendFormat("INSERT INTO t_formula (idformula, nameformula, txt, pic, noderef, period) VALUES ({0}, '{1}', '', '', 0, 10); ", idFormula, SqlText(name));
                sql.AppendFormat("INSERT INTO t_schet VALUES ({0}, {1}, -1, 40, 0, {2}, null, null, null, {2}, null, '', 0, 5, 600, '', 0, 1, 1, 15, '', -1); ",
                    dm.GetMaxInt("idschet", "t_schet"), IdFider, MainVar.DateToDateFormat(new DateTime(2010, 1, 1)));
                string cname = new[] { "A+", "A-", "R+", "R-" }[channel - 1];
                sql.AppendFormat(@"INSERT INTO t_channels_tree (idnode, typedenom, nodename, descrnode, parentref, sortnum)
(SELECT {0}, 'CHANNELS', '{1}', '', -1, coalesce(max(sortnum), 0) + 1 FROM t_channels_tree WHERE parentref = -1); ", idChannelNode, SqlText(name));
                sql.AppendFormat("INSERT INTO t_channels_fiders (noderef, fiderref) VALUES ({0}, {1}); ", idChannelNode, IdFider);
                sql.AppendFormat("INSERT INTO t_channels (noderef, paramref, cname, integration, unitref) VALUES ({0}, {1}, '{2}', {3}, 7); ",
                    idChannelNode, 336 + channel, cname, (int)MainVar.Integration.Sum);
                result = 1;
            }
            sql.AppendFormat("INSERT INTO t_formula_member (idformula, idfiders, idmission, dr) VALUES ({0}, {1}, 2, {2}); ", idFormula, IdFider, channel);
            foreach (string[] f in fiders)
                sql.AppendFormat("INSERT INTO t_formula_member (idformula, idfiders, idmission, dr, sign, priority) VALUES ({0}, {1}, 1, {2}, '{3}', {4}); ",
                    idFormula, int.Parse(f[0]), channel, f[2] == "-" ? "-" : "+", int.Parse(f[1]));
            sql.AppendFormat("INSERT INTO t_fidersparam (idfiders, paramname, val) VALUES ({0}, '{1}', '{2}'); ", IdFider, cCALC_FACE, calcFace);
            return dm.ExecCommand(MainVar.OraBegin + sql + MainVar.OraEnd) ? result : 0;
        }
    }
}
