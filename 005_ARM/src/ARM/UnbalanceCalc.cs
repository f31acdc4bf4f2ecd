/*
 * Computes the energy balance discrepancy ("unbalance") for selected tree nodes over a date range
 * and shows it in a DataGridView. GetUnbalance builds one of three SQL shapes: per-leaf feeders
 * when feeders are selected, per-member formulas in manual mode, or summed formula data otherwise.
 * It runs the query, hands the raw table back through the ref parameter and, when a grid is given,
 * groups records by parent and optionally by voltage class into summary and detail rows.
 * GetAUnbalance turns each parent's per-record error terms into an allowed limit, AddRow builds
 * and colours each row, and nx parses voltage text used for grouping.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace ARM
{
    /// <summary>
    /// Holds no instance state; all data flows through method parameters and the database calls.
    /// </summary>
    public class UnbalanceCalc
    {
        /// <summary>
        /// One row of the main result query. Consumption and error fields are nullable so that SQL
        /// NULLs stay distinguishable from zero; Cons1 and Cons2 are the inbound and outbound
        /// sides, and F1 and F2 their squared error terms.
        /// </summary>
        public class UnbRec
        {
            public int ParentRef { get; set; }
            public string ParentName { get; set; }
            public string ParentTypeDenom { get; set; }
            public string ParentReason { get; set; }
            public int IdNode { get; set; }
            public string NodeName { get; set; }
            public string TypeDenom { get; set; }
            /// <summary>
            /// Voltage parsed by nx from sh_volt. It is 0 when voltage grouping is off, so every
            /// record then falls into a single group.
            /// </summary>
            public double ShVolt { get; set; }
            public string Reason { get; set; }
            public double? Cons1 { get; set; }
            public double? Cons2 { get; set; }
            public double? K { get; set; }
            public double? F1 { get; set; }
            public double? F2 { get; set; }
            /// <summary>
            /// Number of start and end readings found (fst + lst), shown against the expected count
            /// as "present / need".
            /// </summary>
            public int Present { get; set; }
            public long SortNum { get; set; }
            /// <summary>
            /// Set to -1 when the column is NULL; these ids are looked up in web_users to show a
            /// name.
            /// </summary>
            public int parentUser { get; set; }
            public int idUser { get; set; }
        }

        /// <summary>
        /// Inserted verbatim into SQL IN lists. The queries treat 10 and 40 as the inbound side and
        /// 20 and 40 as the outbound side, so 40 counts on both sides.
        /// </summary>
        public const String UnbalanceTypeCalc = "10, 20, 40";

        /// <summary>
        /// Allowed unbalance, compared directly with the unbalance percentage: sqrt(ΣF1/(ΣCons1)² +
        /// ΣF2/(ΣCons2)²), where F = cons²·k². Example: one inbound record with cons 100 and k 1
        /// gives 10000/100² = 1; one outbound record with cons 50 and k 2 gives 10000/50² = 4; the
        /// result is sqrt(5) ≈ 2.24.
        /// </summary>
        public static double GetAUnbalance(List<UnbRec> recs)
        {
            // Sum over nullable doubles skips nulls and yields 0, not null, for an empty or
            // all-null list, so the .Value reads below do not throw for that reason.
            double? f1 = recs.Sum(r => r.Cons1);
            double? f2 = recs.Sum(r => r.Cons2);
            double? fsum = recs.Sum(r => r.F1);
            double? fsum2 = recs.Sum(r => r.F2);

            // A side with no records computes 0/0, which is NaN rather than an exception for
            // doubles. NaN carries through the sum and the root, and callers test the result for
            // NaN.
            try
            {
                return Math.Sqrt(fsum.Value / (f1.Value * f1.Value) + fsum2.Value / (f2.Value * f2.Value));
            }
            catch
            {
                // Any exception is also mapped to NaN, which AddRow shows as a grey cell.
                return Double.NaN;
            }
        }

        /// <summary>
        /// Walks the subtree depth-first and joins the feeder strings stored for leaves in
        /// nodeFiders; an inner node contributes only through its leaves. Example: leaves mapped to
        /// "1,2" and "3" under one node give "1,2,3". A leaf missing from the map adds nothing.
        /// </summary>
        private String GetNodeFiders(ViewTreeNode node, Dictionary<TreeNode, string> nodeFiders)
        {
            StringBuilder sr = new StringBuilder();
            string strTmp;
            
            if (node.Nodes.Count == 0)
            {
                if (nodeFiders.TryGetValue(node, out strTmp))
                    return strTmp;
                else
                    return String.Empty;
            }

            foreach (ViewTreeNode curr in node.Nodes)
            {
                strTmp = GetNodeFiders(curr, nodeFiders);
                if (!String.IsNullOrEmpty(strTmp))
                    sr.AppendFormat(",{0}", strTmp);
            }

            // Every piece is prefixed with a comma, so trimming removes the leading one. An inner
            // node with no mapped leaves returns an empty string.
            return sr.ToString().Trim(',');
        }

        /// <summary>
        /// Builds a row without adding it to the grid. It fills fixed column positions 0–13: ids, a
        /// "+" marker, names, in/out/difference values rounded to precisionGR, unbalance and
        /// allowed unbalance as percent text, the present/need text, reason and user. Column order
        /// must match the grid's column layout.
        /// </summary>
        private static DataGridViewRow AddRow(DataGridView grid, String fiders, int parentId, int? nodeId, string denom, 
                                              string parentName, string name, double? valIn, double? valOut, double? val, double? unbalance, double? aunbalance, 
                                              string dataFull, string reason, string userName, int precisionGR, bool isUnbalance, bool isParent)
        {
            // Cloning the template and calling CreateCells gives cells that match the grid's
            // columns while the row is still detached, so the caller can add many rows at once
            // with AddRange.
            DataGridViewRow row = (DataGridViewRow)grid.RowTemplate.Clone();
            row.CreateCells(grid);
            // Tag carries the comma-joined feeder ids that belong to this row.
            row.Tag = fiders;
            row.Cells[0].Value = parentId;
            row.Cells[1].Value = nodeId;
            row.Cells[2].Value = "+";
            row.Cells[3].Value = denom;
            row.Cells[4].Value = parentName;
            row.Cells[5].Value = name;
            row.Cells[11].Value = dataFull;
            row.Cells[12].Value = reason;
            if (valIn != null)
                row.Cells[6].Value = Math.Round(valIn.Value, precisionGR);
            if (valOut != null)
                row.Cells[7].Value = Math.Round(valOut.Value, precisionGR);
            if (val != null)
                row.Cells[8].Value = Math.Round(val.Value, precisionGR);

            // Null comes from lifted nullable arithmetic when a side is missing; NaN or infinity
            // comes from a zero inflow. All three leave the cell empty and grey.
            if (unbalance == null || Double.IsNaN(unbalance.Value) || Double.IsInfinity(unbalance.Value))
                row.Cells[9].Style.SelectionBackColor = row.Cells[9].Style.BackColor = Color.LightGray;
            else
            {
                row.Cells[9].Value = String.Format("{0}%", Math.Round(unbalance.Value, 2));
                // Red marks a summary row whose absolute unbalance exceeds the allowed one, and
                // only outside filter mode. The && chain reads aunbalance.Value only for parent
                // rows, so other rows may pass null.
                if (isParent && !isUnbalance && !Double.IsNaN(aunbalance.Value) && Math.Abs(unbalance.Value) > aunbalance.Value)
                    row.Cells[9].Style.SelectionBackColor = row.Cells[9].Style.BackColor = Color.Red;
            }

            // The allowed value is kept in the cell Tag even on rows that do not display it.
            row.Cells[10].Tag = aunbalance;
            if (isParent)
            {
                // Parent rows must receive a non-null aunbalance, because .Value is read here
                // without a check.
                if (Double.IsNaN(aunbalance.Value))
                    row.Cells[10].Style.SelectionBackColor = row.Cells[10].Style.BackColor = Color.LightGray;
                else
                    row.Cells[10].Value = String.Format("{0}%", Math.Round(aunbalance.Value, 2));
                row.DefaultCellStyle.BackColor = Color.Khaki;
            }
            else
                row.Cells[10].Style.SelectionBackColor = row.Cells[10].Style.BackColor = Color.LightGray;
            // This runs after the Khaki line, so PaleTurquoise wins whenever the parent name is
            // empty. VOLT rows pass an empty parent name and therefore get this colour.
            if (String.IsNullOrEmpty(parentName))
                row.DefaultCellStyle.BackColor = Color.PaleTurquoise;
            row.Cells[13].Value = userName;

            return row;
        }

        /// <summary>
        /// Runs the unbalance query for [dtStart, dtEnd] and, if grid is non-null, rebuilds the
        /// grid. IsFidersSelected takes precedence over IsManualUnbalanceSelected; with neither
        /// set, summed formula data is used. Returns false when the relevant leaf list is empty or
        /// the query yields no rows, and true otherwise. result receives the query table, which may
        /// be null or empty.
        /// </summary>
        public static bool GetUnbalance(List<ViewTreeNode> leafs, Dictionary<TreeNode, string> nodeFiders, string sfiders, List<CalcDataTreeNode> leafsCD, 
                                        string txtLimit, bool IsFidersSelected, bool IsManualUnbalanceSelected, bool isChbUnbalance, int precisionGR, bool groupByVoltageClasses,
                                        DateTime dtStart, DateTime dtEnd, DataSet ds,
                                        ref DataTable result, DataGridView grid, TreeSortOrder sort)
        {

            // Grid setup runs before the early return, so the grid is cleared and its columns
            // reset even when there is nothing to compute.
            if (grid != null)
            {
                grid.AutoGenerateColumns = false;
                grid.Rows.Clear();
                grid.Columns["colAUnbalance"].Visible = grid.Columns["colReasonUnbalance"].Visible = IsFidersSelected;
                grid.Columns["colName"].Visible = IsFidersSelected || IsManualUnbalanceSelected;
                grid.Columns["colPlus"].Visible = !IsManualUnbalanceSelected;
            }

            // Feeder mode checks leafs; both other modes check leafsCD.
            if ((IsFidersSelected ? leafs.Count : leafsCD.Count) == 0)
                return false;

            string strDtStart = String.Format("{0}", dtStart.ToString(MainVar.cDT));
            // The end bound is the start of the day after dtEnd. Queries use it as an exclusive
            // limit for dates and as the moment of the closing meter reading, so the last day is
            // fully included.
            string strDtEnd = String.Format("{0}", (dtEnd.AddDays(1)).ToString(MainVar.cDT));

            string strDtStartQ = MainVar.DateToDateFormat(dtStart);
            string strDtEndQ = MainVar.DateToDateFormat(dtEnd.AddDays(1));

            StringBuilder sb = new StringBuilder();
            DataTable dt;
            // When the database version reported by MainVar is at least "4.1.4", idUser is
            // selected and reasons are looked up by period overlap. Otherwise the latest reason
            // dated on or before the end is used, falling back to the latest reason overall.
            bool boolUser = MainVar.CompareVersion(MainVar.DB_VERS, "4.1.4") >= 0;
            bool boolDt2 = boolUser;

            if (IsFidersSelected)
            {
                // Asks the database, in one UNION query, for the FIDER and LINK nodes under every
                // leaf.
                string strSubQryLeaf = String.Join(String.Format("{0}\t\tUNION{0}", Environment.NewLine),
                    leafs.Select(l =>
                        String.Format("SELECT {0} as leaf_id, {1}fgetnodenodesid({0}, 'FIDER') as node_id{2} UNION SELECT {0}, {1}fgetnodenodesid({0}, 'LINK'){2}",
                            l.Name, MainVar.FuncPrefix, MainVar.OraDual)));

                // Groups the returned node ids per leaf into a comma list. Example: leaf 7 with
                // nodes 11 and 12 becomes {7: "11, 12"}. A leaf with no rows is absent from the
                // map, and "0" is substituted for it below.
                Dictionary<int, string> leafNodes = MainVar.localDM.ExecQryNE(strSubQryLeaf).Rows.Cast<DataRow>()
                    .Select(r => new { LeafId = Convert.ToInt32(r["leaf_id"]), NodeId = r["node_id"].ToString() }).ToLookup(n => n.LeafId)
                    .ToDictionary(gr => gr.Key, gr => String.Join(", ", gr.Select(l => l.NodeId)));

                // One SELECT per leaf returns every feeder under it with its calc type, its in and
                // out registers (drin, drout), and the leaf's reason and user. The SELECTs are
                // UNIONed and become subquery {5} of the main query.
                string strSubQry = String.Join(String.Format("{0}\t\tUNION{0}", Environment.NewLine),
                    leafs.Select(l =>
                    {
                        // fidin and fidout are 0/1 flags that are later multiplied into
                        // consumption, which places each feeder on the inbound side, the outbound
                        // side, or both.
                        string strLeafQry = @"SELECT n.parentref, n.idnode, n.nodename, n.typedenom, n.sortnum, f.idfiders, f.drin, f.drout,
			CASE WHEN f.idtypecalc in (10, 40) THEN 1 ELSE 0 END as fidin, CASE WHEN f.idtypecalc in (20, 40) THEN 1 ELSE 0 END as fidout,";
                        // The newer form picks the latest 'Nebalans' entry whose dateval, dateval2
                        // or the span between them overlaps [start, end + 1 day).
                        strLeafQry += boolDt2 ? String.Format(@"
			(SELECT COALESCE(paramval, '') as paramval FROM t_nodeparam
			WHERE idnode = {0} AND paramdenom = 'Nebalans' AND dateval = (SELECT MAX(dateval) FROM t_nodeparam nph WHERE paramdenom = 'Nebalans' AND nph.idnode = {0}
			AND ((dateval >= {1} AND dateval < {2}) OR (dateval2 >= {1} and dateval2 < {2}) OR (dateval2 >= {1} AND dateval < {2})))) as reason,", l.Name, strDtStartQ, strDtEndQ)
                            : String.Format(@"
			(SELECT paramval FROM t_nodeparam
			WHERE idnode = {0} AND paramdenom = 'Nebalans' and (dateval = COALESCE((SELECT MAX(dateval) FROM t_nodeparam nph WHERE paramdenom = 'Nebalans' AND nph.idnode = {0}
			AND dateval <= {1}), (SELECT MAX(dateval) FROM t_nodeparam nph WHERE paramdenom = 'Nebalans' AND nph.idnode = {0})) OR dateVal is null)) as reason,", l.Name, strDtEndQ);

                        // The user who entered the reason is chosen by the same date rule as the
                        // reason itself.
                        if (boolUser)
                            strLeafQry += boolDt2 ? String.Format(@"
			(SELECT idUser FROM t_nodeparam
			WHERE idnode = {0} AND paramdenom = 'Nebalans' AND dateval = (SELECT max(dateval) FROM t_nodeparam WHERE idnode = {0} AND paramdenom = 'Nebalans'
			AND ((dateval >= {1} AND dateval < {2}) OR (dateval2 >= {1} AND dateval2 < {2}) OR (dateval2 >= {1} AND dateval < {2})))) as idUser", l.Name, strDtStartQ, strDtEndQ)
                                : String.Format(@"
			(SELECT idUser FROM t_nodeparam
			WHERE idnode = {0} AND paramdenom = 'Nebalans' AND (dateval = COALESCE((SELECT MAX(dateval) FROM t_nodeparam nph WHERE paramdenom = 'Nebalans' AND nph.idnode = {0}
			AND dateval <= {1}), (SELECT MAX(dateval) FROM t_nodeparam nph WHERE paramdenom = 'Nebalans' AND nph.idnode = {0})) OR dateVal is null)) as idUser", l.Name, strDtEndQ);
                        else
                            strLeafQry += "\t\t\t0 as idUser";

                        string leafNodeIds;
                        // For LINK nodes whose HP_LINK_SPEC_PARAM equals 1, calc type and
                        // registers come from the node's own HP_* parameters instead of the feeder
                        // settings. The node list is leafNodes when a grid or map is given,
                        // otherwise sfiders. The final filter keeps only UnbalanceTypeCalc types.
                        strLeafQry += String.Format(@"
		FROM t_conftree n,
		(
			SELECT objref as idfiders,
				CASE WHEN f_ct.typedenom = 'LINK' AND coalesce(cast(l_sp.paramval as int), 0) = 1 THEN cast(l_ct.paramval as int) ELSE f.idtypecalc END as idtypecalc,
				CASE WHEN f_ct.typedenom = 'LINK' AND coalesce(cast(l_sp.paramval as int), 0) = 1 THEN cast(l_drin.paramval as int) ELSE f_drin.drin END as drin,
				CASE WHEN f_ct.typedenom = 'LINK' AND coalesce(cast(l_sp.paramval as int), 0) = 1 THEN cast(l_drout.paramval as int) ELSE f_drout.drout END as drout
			FROM t_conftree f_ct
			LEFT JOIN (SELECT idfiders, idtypecalc FROM t_fiders) f ON f.idfiders = f_ct.objref
			LEFT JOIN (SELECT cast(val as integer) as drin, idfiders FROM t_fidersparam WHERE paramname = 'CALC_DR_IN') f_drin ON (f_drin.idfiders = f_ct.objref)
			LEFT JOIN (SELECT cast(val as integer) as drout, idfiders FROM t_fidersparam WHERE paramname = 'CALC_DR_OUT') f_drout ON (f_drout.idfiders = f_ct.objref)
			LEFT JOIN (SELECT idnode, paramval FROM t_nodeparam WHERE paramdenom = 'HP_LINK_SPEC_PARAM') l_sp ON l_sp.idnode = f_ct.idnode
			LEFT JOIN (SELECT idnode, paramval FROM t_nodeparam WHERE paramdenom = 'HP_CALC_TYPE') l_ct ON l_ct.idnode = f_ct.idnode
			LEFT JOIN (SELECT idnode, paramval FROM t_nodeparam WHERE paramdenom = 'HP_CALC_DR_IN') l_drin ON l_drin.idnode = f_ct.idnode
			LEFT JOIN (SELECT idnode, paramval FROM t_nodeparam WHERE paramdenom = 'HP_CALC_DR_OUT') l_drout ON l_drout.idnode = f_ct.idnode
			WHERE f_ct.idnode in ({0})
		) f
		WHERE n.idnode = {1} AND f.idtypecalc in ({2})",
                            (grid != null || nodeFiders != null) ? (leafNodes.TryGetValue(Convert.ToInt32(l.Name), out leafNodeIds) ? leafNodeIds : "0") : sfiders, //0
                            l.Name, //1
                            UnbalanceTypeCalc); //2
                        return strLeafQry;
                    }));

                // For each feeder, consumption on its in and out registers comes from
                // consumptionforunbalance and is zeroed by fidin or fidout. k = sqrt(ac² + ti² +
                // tu²), with defaults of 0.5, 0.5 and 1 when a value is missing or empty; all
                // defaults give sqrt(1.5) ≈ 1.22. f1 and f2 equal cons²·k² for GetAUnbalance.
                // present counts existing d_autoread readings at the start and end times for each
                // active side. Ordering follows sort.
                sb.AppendFormat(@"
SELECT parentref, parentname, parenttypedenom, parentreason, r.idnode, nodename, typedenom, {0} as sh_volt, reason, cons1, cons2, k,
	POWER(cons1, 2) * POWER(k, 2) as f1, POWER(cons2, 2) * POWER(k, 2) as f2, fst + lst as present, sortnum, {1} 
FROM
(
    SELECT f.*,
		{2}consumptionforunbalance(f.idfiders, drin, {3}, {4}) * fidin as cons1,
		{2}consumptionforunbalance(f.idfiders, drout, {3}, {4}) * fidout as cons2,
		SQRT(POWER(coalesce(ac, 0.5), 2) + POWER(coalesce(ti, 0.5), 2) + POWER(coalesce(tu, 1), 2)) as k,
		coalesce(ac, 0.5) as ac, coalesce(ti, 0.5) as ti, coalesce(tu, 1) as tu, drin, drout,
		(CASE WHEN estin.zn1 is null THEN 0 ELSE 1 END * fidin) + (CASE WHEN estout.zn1 is null THEN 0 ELSE 1 END * fidout) as fst,
		(CASE WHEN eendin.zn1 is null THEN 0 ELSE 1 END * fidin) + (CASE WHEN eendout.zn1 is null THEN 0 ELSE 1 END * fidout) as lst
	FROM
	(
		{5}
	) f
	LEFT JOIN (SELECT zn1, idfiders, dr FROM d_autoread WHERE dt = {3}) estin ON (estin.idfiders = f.idfiders AND estin.dr = f.drin)
	LEFT JOIN (SELECT zn1, idfiders, dr FROM d_autoread WHERE dt = {3}) estout ON (estout.idfiders = f.idfiders AND estout.dr = f.drout)
	LEFT JOIN (SELECT zn1, idfiders, dr FROM d_autoread WHERE dt = {4}) eendin ON (eendin.idfiders = f.idfiders AND eendin.dr = f.drin)
	LEFT JOIN (SELECT zn1, idfiders, dr FROM d_autoread WHERE dt = {4}) eendout ON (eendout.idfiders = f.idfiders AND eendout.dr = f.drout)
	LEFT JOIN (SELECT cast(CASE val WHEN '' THEN '0.5' ELSE replace(val, ',', '.') END as float) as ac, idschet FROM t_schetparam WHERE paramname = 'ACCURACY_CLASS') ac
		ON (ac.idschet = {2}fgetidschet(f.idfiders, {3}))
	LEFT JOIN (SELECT cast(CASE val WHEN '' THEN '0.5' ELSE replace(val, ',', '.') END as float) as ti, idfiders FROM t_fidersparam WHERE paramname = 'ACCURACY_CLASS_TI') ti
		ON (ti.idfiders = f.idfiders)
	LEFT JOIN (SELECT cast(CASE val WHEN '' THEN '1' ELSE replace(val, ',', '.') END as float) as tu, idfiders FROM t_fidersparam WHERE paramname = 'ACCURACY_CLASS_TU') tu
		ON (tu.idfiders = f.idfiders)
	--WHERE ti is not null AND tu is not null
) r
LEFT JOIN (SELECT idnode, nodename as parentname, typedenom as parenttypedenom,
	{6}
	{7} 
	FROM t_conftree pc
) c ON (r.parentref = c.idnode)
LEFT JOIN (SELECT idnode, paramval FROM t_nodeparam WHERE paramdenom = 'VOLTAGE') volt ON volt.idnode = r.idnode
ORDER BY {8}",
                    groupByVoltageClasses ? "volt.paramval" : "0", //0
                    boolUser ? " parentuser, r.idUser " : " 0 as parentuser, 0 as idUser", //1
                    MainVar.FuncPrefix, //2
                    MainVar.StrToDateTimeFormatNoZone(strDtStart), //3
                    MainVar.StrToDateTimeFormatNoZone(strDtEnd), //4
                    strSubQry, //5
                    boolDt2 ? string.Format(@"(SELECT COALESCE(paramval, '') as paramval FROM t_nodeparam
		WHERE idnode = pc.idnode AND paramdenom = 'Nebalans' AND dateval = (SELECT max(dateval) FROM t_nodeparam WHERE idnode = pc.idnode AND paramdenom = 'Nebalans'
		AND dateval = (SELECT max(dateval) FROM t_nodeparam WHERE idnode = pc.idnode AND paramdenom = 'Nebalans'
		AND ((dateval >= {0} AND dateval < {1}) OR (dateval2 >= {0} AND dateval2 < {1}) OR (dateval2 >= {0} AND dateval < {1}))))) as parentreason,", strDtStartQ, strDtEndQ) : //6
		String.Format(@"(SELECT paramval FROM t_nodeparam WHERE idnode = pc.idnode AND paramdenom = 'Nebalans'
		AND (dateval = COALESCE((SELECT MAX(dateval) FROM t_nodeparam nph WHERE paramdenom = 'Nebalans' AND nph.idnode = pc.idnode AND dateval <= {0}),
		(SELECT MAX(dateval) FROM t_nodeparam nph WHERE paramdenom = 'Nebalans' AND nph.idnode = pc.idnode)) OR dateVal is null)) as parentreason, ", strDtEndQ), //6
                    boolUser ? boolDt2 ? string.Format(@"(SELECT iduser FROM t_nodeparam WHERE idnode = pc.idnode AND paramdenom = 'Nebalans'
			AND dateval = (SELECT max(dateval) FROM t_nodeparam WHERE idnode = pc.idnode AND paramdenom = 'Nebalans'
			AND ((dateval >= {0} AND dateval < {1}) OR (dateval2 >= {0} AND dateval2 < {1}) OR (dateval2 >= {0} AND dateval < {1})))) as parentuser", strDtStartQ, strDtEndQ) : //7
			string.Format(@"(SELECT iduser FROM t_nodeparam WHERE idnode = pc.idnode AND paramdenom = 'Nebalans'
			AND (dateval = COALESCE((SELECT MAX(dateval) FROM t_nodeparam nph WHERE paramdenom = 'Nebalans' AND nph.idnode = pc.idnode AND dateval <= {0}),
			(SELECT MAX(dateval) FROM t_nodeparam nph WHERE paramdenom = 'Nebalans' AND nph.idnode = pc.idnode)) OR dateVal is null)) as parentuser", strDtEndQ) : "0 as parentuser", //7
                    sort == TreeSortOrder.Alphabet ? "parentname, nodename" : sort == TreeSortOrder.Number ? "sortnum" : "1" //8
                    );
            }
            else if (!IsManualUnbalanceSelected)
            {
                // Sums d_gr30 values over the period for every member of each selected formula:
                // '+' members go to cons1 and '-' members to cons2, grouped by the formula owner
                // (parentref). Members with idmission 2 are excluded. k, f1, f2 and present are
                // constant 0, so this mode has no allowed limit.
                sb.AppendFormat(
@" 
SELECT parentref, f.namefider as parentname, '' as parenttypedenom, '' as parentreason, 0 as idnode, '' as nodename, '' as typedenom, '' as reason, '' as sh_volt,
	sum(cons1) as cons1, sum(cons2) as cons2, 0 as k, 0 as f1, 0 as f2, 0 as present, min(sortnum) as sortnum, null as parentuser, null as iduser
FROM
(
	SELECT (SELECT idfiders FROM t_fiders WHERE idformula = m.idformula) as parentref, d.idfiders,
		real_val * (CASE WHEN sign = '+' THEN 1 ELSE 0 END) as cons1, real_val * (CASE WHEN sign = '-' THEN 1 ELSE 0 END) as cons2
	FROM d_gr30 d, t_formula_member m
	WHERE m.idfiders = d.idfiders AND d.dr = m.dr AND idmission <> 2 AND m.idformula IN (SELECT idformula FROM t_fiders WHERE idfiders IN ({0})) AND dt >= {1} AND dt < {2}
) r
LEFT JOIN (SELECT namefider, idfiders FROM t_fiders) f ON (f.idfiders = r.parentref)
LEFT JOIN (SELECT objref, sortnum FROM t_conftree WHERE typedenom in ('FIDER', 'CALCDATA')) ct ON (ct.objref = r.idfiders)
GROUP BY parentref, parentname",
                    String.Join(", ", leafsCD.Select(l => l.Tag.ToString())),
                    MainVar.StrToDateTimeFormatNoZone(strDtStart),
                    MainVar.StrToDateTimeFormatNoZone(strDtEnd)
                );
            }
            else
            {
                // One SELECT per selected formula feeder (leafsCD Tag) lists its members, each
                // with its register and with a sign flag turned into fidin or fidout.
                string strSubQurCD = String.Join("\r\n\t\tUNION\r\n", leafsCD.Select(l => l.Tag).Select(id =>
                        String.Format(@"
		SELECT {0} as parentref, ct.nodename, ct.typedenom, ct.sortnum, fm.idfiders, fm.dr,
			CASE WHEN fm.sign = '+' THEN 1 ELSE 0 END as fidin, CASE WHEN fm.sign = '-' THEN 1 ELSE 0 END as fidout
		FROM t_formula_member fm
		LEFT JOIN (SELECT idnode, nodename, typedenom, sortnum, objref FROM t_conftree WHERE typedenom = 'FIDER') ct ON ct.objref = fm.idfiders
		WHERE idformula = (SELECT idformula FROM t_fiders WHERE idfiders = {0}) AND idmission <> 2", id)
                ));

                // Uses the same error model as feeder mode, but per formula member with a single
                // register dr. The sign flags send each member's consumption to cons1 or cons2.
                // present counts the start and end readings on that register, so each member needs
                // two.
                sb.AppendFormat(
@"
SELECT parentref, (SELECT namefider FROM t_fiders f1 WHERE f1.idfiders = parentref) as parentname, idfiders as idnode, nodename, typedenom,
	cons1, cons2, k, POWER(cons1, 2) * POWER(k, 2) as f1, POWER(cons2, 2) * POWER(k, 2) as f2, fst + lst as present, sortnum,
	'' as parenttypedenom, '' as parentreason, 0 as sh_volt, '' as reason, 0 as parentuser, 0 as iduser
FROM
(
	SELECT f.*,
		{0}consumptionforunbalance(f.idfiders, f.dr, {1}, {2}) * f.fidin as cons1,
		{0}consumptionforunbalance(f.idfiders, f.dr, {1}, {2}) * f.fidout as cons2,
		SQRT(POWER(coalesce(ac, 0.5), 2) + POWER(coalesce(ti, 0.5), 2) + POWER(coalesce(tu, 1), 2)) as k,
		coalesce(ac, 0.5) as ac, coalesce(ti, 0.5) as ti, coalesce(tu, 1) as tu,
		(CASE WHEN e_st.zn1 is null THEN 0 ELSE 1 END * (fidin + fidout)) as fst, (CASE WHEN e_end.zn1 is null THEN 0 ELSE 1 END * (fidin + fidout)) as lst
	FROM
	(
		{3}
	) f
	LEFT JOIN (SELECT zn1, idfiders, dr FROM d_autoread WHERE dt = {1}) e_st ON (e_st.idfiders = f.idfiders AND e_st.dr = f.dr)
	LEFT JOIN (SELECT zn1, idfiders, dr FROM d_autoread WHERE dt = {2}) e_end ON (e_end.idfiders = f.idfiders AND e_end.dr = f.dr)
	LEFT JOIN (SELECT cast(CASE val WHEN '' THEN '0.5' ELSE replace(val, ',', '.') END as float) as ac, idschet FROM t_schetparam WHERE paramname = 'ACCURACY_CLASS') ac
		ON (ac.idschet = {0}fgetidschet(f.idfiders, {1}))
	LEFT JOIN (SELECT cast(CASE val WHEN '' THEN '0.5' ELSE replace(val, ',', '.') END as float) as ti, idfiders FROM t_fidersparam WHERE paramname = 'ACCURACY_CLASS_TI') ti
		ON (ti.idfiders = f.idfiders)
	LEFT JOIN (SELECT cast(CASE val WHEN '' THEN '1' ELSE replace(val, ',', '.') END as float) as tu, idfiders FROM t_fidersparam WHERE paramname = 'ACCURACY_CLASS_TU') tu
		ON (tu.idfiders = f.idfiders)
	--WHERE ti is not null AND tu is not null
) r",
                    MainVar.FuncPrefix, //0
                    MainVar.StrToDateTimeFormatNoZone(strDtStart), //1
                    MainVar.StrToDateTimeFormatNoZone(strDtEnd), //2
                    strSubQurCD //3
                    );
            }

            // result is assigned before the empty check, so the caller gets the table even when
            // false is returned.
            dt = MainVar.localDM.ExecQry(sb.ToString());
            result = dt;
            if (dt == null || dt.Rows.Count == 0)
                return false;

            if (grid != null)
            {
                // Converts every row into an UnbRec, keeping NULL consumption and error values as
                // null so SumNull can tell missing data from zero.
                List<UnbRec> lstParents = result.Rows.Cast<DataRow>().Select(r =>
                {
                    UnbRec parents = new UnbRec
                    {
                        ParentRef = Convert.ToInt32(r["parentref"]),
                        ParentName = r["parentname"].ToString(),
                        ParentTypeDenom = r["parenttypedenom"].ToString(),
                        ParentReason = r["parentreason"].ToString(),
                        IdNode = Convert.ToInt32(r["idnode"]),
                        NodeName = r["nodename"].ToString(),
                        TypeDenom = r["typedenom"].ToString(),
                        ShVolt = nx(r["sh_volt"].ToString()),
                        Reason = r["reason"].ToString(),
                        Cons1 = r["cons1"] != DBNull.Value ? Convert.ToDouble(r["cons1"]) : (double?)null,
                        Cons2 = r["cons2"] != DBNull.Value ? Convert.ToDouble(r["cons2"]) : (double?)null,
                        K = r["k"] != DBNull.Value ? Convert.ToDouble(r["k"]) : (double?)null,
                        F1 = r["f1"] != DBNull.Value ? Convert.ToDouble(r["f1"]) : (double?)null,
                        F2 = r["f2"] != DBNull.Value ? Convert.ToDouble(r["f2"]) : (double?)null,
                        Present = Convert.ToInt32(r["present"]),
                        SortNum = Convert.ToInt64(r["sortnum"]),
                        parentUser = r["parentUser"] == DBNull.Value ? -1 : Convert.ToInt32(r["parentUser"]),
                        idUser = r["idUser"] == DBNull.Value ? -1 : Convert.ToInt32(r["idUser"])
                    };
                    return parents;
                }).OrderBy(u => u.SortNum).ToList();
                // The builder is cleared and reused for the follow-up queries.
                sb.Remove(0, sb.Length);

                if (IsFidersSelected)
                {
                    // Expected reading count per leaf: each active side needs a start reading and
                    // an end reading. Type 40 counts 2 sides and types 10 and 20 count 1 each, and
                    // the total is doubled. Example: feeders of types 10 and 40 give (1 + 2)·2 =
                    // 6.
                    sb.Append(String.Join("\r\nUNION ALL\r\n",
                        leafs.Select(l => String.Format(@"
SELECT min(parentref) as parentref, {0} as sh_volt, {1} as idnode, sum(CASE idtypecalc WHEN 40 THEN 2 WHEN 10 THEN 1 WHEN 20 THEN 1 ELSE 0 END) * 2 as need
FROM t_fiders, t_conftree
WHERE idfiders IN ({2}) AND idnode = {1} AND idtypecalc in ({3})",
                            groupByVoltageClasses ? String.Format("(SELECT paramval FROM t_nodeparam WHERE paramdenom = 'VOLTAGE' AND idnode = {0})", l.Name) : "'0'", //0
                            l.Name, //1
                            grid != null ? nodeFiders[l] : sfiders, //2
                            UnbalanceTypeCalc)))); //3
                }
                else if (IsManualUnbalanceSelected)
                {
                    // Manual mode expects two readings for every non-excluded formula member of
                    // each MANUNBAL node.
                    sb.AppendFormat(
@"
SELECT objref as parentref, 0 as sh_volt, idnode,
	(SELECT count(*) * 2 FROM t_formula_member WHERE idformula = (SELECT idformula FROM t_fiders WHERE idfiders = objref) AND idmission <> 2) as need
FROM t_conftree ct
WHERE typedenom = 'MANUNBAL' AND objref in ({0})",
                        String.Join(", ", leafsCD.Select(l => l.Tag.ToString()))
                    );
                }

                // Calculated-data mode has no need query, so a SELECT that returns no rows keeps
                // the next call uniform.
                if (sb.Length == 0)
                    sb.AppendFormat(@"SELECT 0 as parentref, 0 as sh_volt, 0 as idnode, 0 as need {0}WHERE 1 = 2", MainVar.OraDual);

                // Tuples are (parentref, voltage, idnode, need). The aggregate returns a row of
                // NULLs when no feeder matches, and such rows are dropped here.
                List<Tuple<int, double, int, int>> lstNeeds = MainVar.localDM.ExecQryNE(sb.ToString()).Rows.Cast<DataRow>().Where(r => !(r["parentref"] == DBNull.Value)).Select(r =>
                    new Tuple<int, double, int, int>(Convert.ToInt32(r["parentref"]), nx(r["sh_volt"].ToString()), Convert.ToInt32(r["idnode"]), Convert.ToInt32(r["need"]))).ToList();
                sb.Remove(0, sb.Length);
                // User ids from all records, including -1 for missing ones, are fetched in one
                // query. Ids not found are later shown as the number itself.
                sb.AppendFormat("SELECT id, fio FROM web_users WHERE id in ({0})", String.Join(", ", lstParents.SelectMany(r => new int[] { r.parentUser, r.idUser }).Distinct()));
                Dictionary<int, string> lstUsers = MainVar.localDM.ExecQryNE(sb.ToString()).Rows.Cast<DataRow>().ToDictionary(r => Convert.ToInt32(r["id"]), r => r["fio"].ToString());

                // Sums the chosen side but returns null when every value is null, unlike Sum on
                // nullables, which would give 0. A null total makes the derived unbalance null,
                // which AddRow greys out.
                Func<List<UnbRec>, bool, double?> SumNull = (values, first) =>
                {
                    var lstVals = values.Where(r => (first ? r.Cons1 : r.Cons2) != null).Select(r => first ? r.Cons1 : r.Cons2);
                    return lstVals.Count() != 0 ? lstVals.Sum() : (double?)null;
                };

                var rows = new List<DataGridViewRow>();

                if (IsFidersSelected || IsManualUnbalanceSelected)
                {
                    // One summary row per distinct parent, in the order parents first appear in
                    // the SortNum-sorted list.
                    foreach (int currParent in lstParents.Select(r => r.ParentRef).Distinct().ToList())
                    {
                        List<UnbRec> records = lstParents.Where(r => r.ParentRef == currParent).OrderBy(u => u.SortNum).ToList();
                        double? cons1 = SumNull(records, true);
                        double? cons2 = SumNull(records, false);
                        // Unbalance as a percentage of inflow: (in − out)/in·100, so in 200 and
                        // out 190 give 5%. The result is null if either side is null; an inflow of
                        // 0 gives NaN or infinity.
                        double? unbalance = (cons1 - cons2) / cons1 * 100;
                        // The allowed limit is computed once from all of the parent's records and
                        // reused for its voltage and leaf rows.
                        double? aUnbalance = GetAUnbalance(records);
                        int present = records.Sum(r => r.Present);
                        var currNeeds = lstNeeds.Where(n => n.Item1 == currParent);
                        int needs = currNeeds.Sum(n => n.Item4);
                        // records is never empty here because currParent was taken from
                        // lstParents, so FirstOrDefault returns a record.
                        int parentUser = records.FirstOrDefault().parentUser;
                        int idUser = records.FirstOrDefault().idUser;
                        // Returns the user's name, or the raw id as text when web_users has no
                        // entry for it.
                        Func<bool, string> getRes = (isParent) =>
                        {
                            int temp = isParent ? parentUser : idUser;
                            string userName;
                            if (!lstUsers.TryGetValue(temp, out userName))
                                return temp.ToString();
                            return userName;
                        };

                        // In feeder mode this joins the map strings of the leaves whose tree
                        // parent name equals currParent; in manual mode the parent id itself is
                        // used.
                        string fiders = IsFidersSelected
                            ? String.Join(",", leafs.Select(l => Convert.ToInt32(l.Parent.Name) == currParent && nodeFiders.TryGetValue(l, out string fider) ? fider : String.Empty).Where(s => !String.IsNullOrEmpty(s)).ToArray()).ToString()
                            : currParent.ToString();
                        rows.Add(AddRow(grid, fiders, currParent, currParent, records.FirstOrDefault()?.ParentTypeDenom, records.FirstOrDefault()?.ParentName, String.Empty, cons1, cons2, cons1 - cons2, unbalance, aUnbalance, String.Format("{0} / {1}", present, needs),
                                        records.FirstOrDefault()?.ParentReason, getRes(true), precisionGR, isChbUnbalance, true));
                        // With voltage grouping there is one subgroup per distinct ShVolt, highest
                        // first. Otherwise there is a single pass with voltage 0, which matches
                        // every record because ShVolt is then 0.
                        foreach (double volt in groupByVoltageClasses ? records.Select(r => r.ShVolt).Distinct().OrderByDescending(v => v).ToList() : new List<double>(new double[] { 0 }))
                        {
                            List<UnbRec> lstVolt = records.Where(r => r.ShVolt == volt).OrderBy(u => u.SortNum).ToList();
                            if (groupByVoltageClasses)
                            {
                                cons1 = SumNull(lstVolt, true);
                                cons2 = SumNull(lstVolt, false);
                                unbalance = (cons1 - cons2) / cons1 * 100;
                                present = lstVolt.Sum(r => r.Present);
                                // Need rows are matched on both parent and voltage; their voltage
                                // was parsed by the same nx as ShVolt.
                                needs = lstNeeds.Where(n => n.Item1 == currParent && n.Item2 == volt).Sum(n => n.Item4);

                                string fi = String.Join(",", leafs.Select(l =>
                                        Convert.ToInt32(l.Parent.Name) == currParent && lstVolt.Select(r => r.IdNode).Contains(Convert.ToInt32(l.Name)) && nodeFiders.TryGetValue(l, out string fider) ? fider : String.Empty).Where(s => !String.IsNullOrEmpty(s)).ToArray()).ToString();
                                // The label divides volts by 1000 with two decimals and adds the
                                // кВ suffix, so 10000 shows as "10.00 кВ" (separator per culture);
                                // voltage 0 shows "--". The row has no node id and is not a parent
                                // row, so it is never marked red.
                                rows.Add(AddRow(grid, fi, currParent, null, "VOLT", String.Empty, volt == 0 ? "--" : String.Format("{0:F} кВ", volt / 1000),
                                                cons1, cons2, cons1 - cons2, unbalance, aUnbalance, String.Format("{0} / {1}", present, needs),
                                                String.Empty, getRes(false), precisionGR, isChbUnbalance, false));
                            }
                            foreach (int leaf in lstVolt.Select(r => r.IdNode).Distinct().ToList())
                            {
                                List<UnbRec> records2 = lstVolt.Where(r => r.IdNode == leaf).OrderBy(u => u.SortNum).ToList();
                                cons1 = SumNull(records2, true);
                                cons2 = SumNull(records2, false);
                                unbalance = (cons1 - cons2) / cons1 * 100;
                                present = records2.Sum(r => r.Present);
                                // Needs are matched on the leaf's node id alone, not on the
                                // parent.
                                needs = lstNeeds.Where(n => n.Item3 == leaf).Sum(n => n.Item4);
                                // Filter mode keeps only leaves whose absolute unbalance exceeds
                                // the parent's allowed limit. Leaves with no unbalance or no
                                // usable limit are skipped, while summary and voltage rows are
                                // still added.
                                if (isChbUnbalance && (!unbalance.HasValue || !aUnbalance.HasValue || Double.IsNaN(aUnbalance.Value) || Math.Abs(unbalance.Value) <= aUnbalance.Value))
                                    continue;

                                string leafFiders = IsFidersSelected
                                                ? String.Join(",", leafs.Select(l => Convert.ToInt32(l.Name) == leaf && nodeFiders.ContainsKey(l) ? nodeFiders[l] : String.Empty).Where(s => !String.IsNullOrEmpty(s)).ToArray()).ToString()
                                                : leaf.ToString();

                                // In manual mode, member rows leave the difference, percentages
                                // and present/need blank, so only the summary row shows them.
                                rows.Add(AddRow(grid, leafFiders, currParent, leaf, records2.FirstOrDefault()?.TypeDenom, records2.FirstOrDefault()?.ParentName, records2.FirstOrDefault()?.NodeName, cons1, cons2,
                                        IsFidersSelected ? cons1 - cons2 : (double?)null, IsFidersSelected ? unbalance : (double?)null, IsFidersSelected ? aUnbalance : (double?)null, IsFidersSelected ? String.Format("{0} / {1}", present, needs) : String.Empty,
                                        records2.FirstOrDefault()?.Reason, getRes(false), precisionGR, isChbUnbalance, false));
                            }
                        }
                    }

                    // This replaces the visibility set at the start: the reason column is shown
                    // only if some parent or node is of type OBJECT.
                    grid.Columns["colReasonUnbalance"].Visible = lstParents.Any(r => r.ParentTypeDenom == "OBJECT" || r.TypeDenom == "OBJECT");
                    grid.Rows.AddRange(rows.ToArray());
                }
                else
                {
                    // Calculated-data mode shows one flat row per formula owner, with no detail
                    // rows.
                    foreach (UnbRec r in lstParents)
                    {
                        double? cons1 = r.Cons1;
                        double? cons2 = r.Cons2;
                        double? unbalance = (cons1 - cons2) / cons1 * 100;

                        // Skips rows whose absolute unbalance is below the txtLimit threshold;
                        // rows with null unbalance pass this test. txtLimit must parse as a double
                        // in the current culture.
                        if (isChbUnbalance && !(!unbalance.HasValue || !(Math.Abs(unbalance.Value) < Convert.ToDouble(txtLimit))))
                            continue;

                        // A non-null unbalance implies both sides are non-null, so the .Value
                        // reads below are valid.
                        if (unbalance.HasValue)
                        {
                            int addidx = grid.Rows.Add();
                            grid["colPlus", addidx].Value = "+";
                            grid["colParentId", addidx].Value = grid.Rows[addidx].Tag = r.ParentRef;
                            grid["colParentName", addidx].Value = r.ParentName;
                            grid["colIn", addidx].Value = Math.Round(r.Cons1.Value, precisionGR);
                            grid["colOut", addidx].Value = Math.Round(r.Cons2.Value, precisionGR);
                            grid["colVal", addidx].Value = Math.Round((cons1 - cons2).Value, precisionGR);
                            if (unbalance != null && !Double.IsNaN(unbalance.Value) && !Double.IsInfinity(unbalance.Value))
                                grid["colUnbalance", addidx].Value = String.Format("{0}%", Math.Round(unbalance.Value, 2));
                            // Any comparison with NaN is false, so a NaN unbalance stays grey.
                            grid["colUnbalance", addidx].Style.BackColor = Math.Abs(unbalance.Value) > Convert.ToDouble(txtLimit) ? Color.Red : Color.LightGray;
                            // This shows the raw id, not a name; the query yields NULL here, which
                            // becomes -1.
                            grid["colUser", addidx].Value = r.idUser;
                        }
                    }
                }

                return true;
            }

            return true;
        }

        /// <summary>
        /// Extracts a number from text such as a voltage label. A value with "кв" is multiplied
        /// by 1000 to turn kilovolts into volts (for example "10кВ" becomes 10000), and every character except
        /// digits, ',' and '.' is dropped. Text that cannot be parsed gives 0.
        /// </summary>
        internal static double nx(string strVal)
        {
            // Lower-casing makes "кВ", "КВ" and "кв" all match the unit check.
            String lower = strVal.ToLower();
            String[] items = lower.Replace("кв", String.Empty).ToCharArray()
                 .Where(ch => Char.IsDigit(ch) || ch == ',' || ch == '.').Select(ch => ch.ToString()).ToArray();

            double count;
            // Double.TryParse uses the current culture, so whether ',' or '.' is read as the
            // decimal separator depends on it. In a comma-decimal culture, "0,4 кВ" becomes
            // 0.4·1000 = 400.
            return Double.TryParse(String.Join(String.Empty, items), out count) ? (lower.Contains("кв") ? count * 1000 : count) : 0;
        }
    }
}
