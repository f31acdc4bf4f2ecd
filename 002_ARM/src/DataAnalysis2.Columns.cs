/*
 * Builds the column layout of the analysis grid for feeder nodes and fills the added columns from
 * the database. The configured column list drives everything: base-table columns already in the
 * grid are shown and renamed, while every other entry adds a new column named TypeDenom_ParamDenom
 * that later queries fill by matching the row's idfiders. Rows whose idtypefider is -2 get
 * calculation-channel values, the other rows get feeder parameters and per-source dates, and
 * configuration-tree node parameters are filled for both. All queries load into one DataSet under
 * separate table names, and nothing runs unless the selected node type is FIDER and GetFiders
 * returns a non-empty list.
 */
using ComponentFactory.Krypton.Toolkit;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace ARM
{
    public partial class DataAnalysis2 : Form
    {
        /// <summary>
        /// Expects grd to hold the idtypefider and idfiders columns, every BASETABLE column named
        /// in the config, and objectpath and nameobject when device rows exist, since all are
        /// accessed by name without checks.
        /// </summary>
        private void FillColumns(KryptonDataGridView grd)
        {
            // A row counts as a source-type feeder unless its idtypefider is -2, and -2 rows are
            // treated as devices, so a mixed grid sets both flags.
            bool hasSources = grd.Rows.Cast<DataGridViewRow>().Any(r => r.Cells["idtypefider"].Value.ToString() != "-2");
            bool hasDevices = grd.Rows.Cast<DataGridViewRow>().Any(r => r.Cells["idtypefider"].Value.ToString() == "-2");
            if (nodeTypeSelect.SelectedValue != "FIDER")
                return;
            // GetFiders yields the text placed inside every IN (...) clause below; an empty result
            // means there is nothing to query, so the grid is left untouched.
            string fiderQry = GetFiders();
            if (fiderQry.Length == 0)
                return;
            DataSet ds = new DataSet();
            string qry = string.Empty;
            List<ColumnSetDataAnalysis> cols = Config.Instance.SetColumnDataAnalysis;
            // Everything is hidden first so that only configured columns, plus the two device
            // columns, end up visible.
            foreach(DataGridViewColumn col in grd.Columns)
                col.Visible = false;
            // With device rows present, objectpath and nameobject are pinned to the first two
            // positions, i shifts every configured column past them, and their own config entries
            // are skipped.
            if (hasDevices)
            {
                grd.Columns["objectpath"].DisplayIndex = 0;
                grd.Columns["objectpath"].Visible = true;
                grd.Columns["nameobject"].DisplayIndex = 1;
                grd.Columns["nameobject"].Visible = true;
            }
            // k offsets later display indexes by the number of per-source columns added; after the
            // loop it also equals the number of source types loaded, which the source-date filling
            // below depends on.
            int k = 0;
            int i = hasDevices ? 2 : 0;
            for (int c = 0; c < cols.Count; c++)
            {
                if (cols[c].TypeDenom == "BASETABLE")
                {
                    if (hasDevices && (cols[c].ParamDenom == "objectpath" || cols[c].ParamDenom == "nameobject"))
                        continue;
                    // E.g. with devices present (i = 2) and three source columns added earlier (k
                    // = 3), the entry at c = 4 goes to display position 9.
                    grd.Columns[cols[c].ParamDenom].DisplayIndex = c + k + i;
                    grd.Columns[cols[c].ParamDenom].Visible = true;
                    grd.Columns[cols[c].ParamDenom].HeaderText = cols[c].NameParam;
                }
                else if (cols[c].TypeDenom == "FIDERSPARAM" && cols[c].ParamDenom == "source")
                {
                    // The single source entry expands into one column per TYPESOURCE value, named
                    // FIDERSPARAM_source plus the dev number, so dev 1 becomes
                    // FIDERSPARAM_source1.
                    qry = "SELECT name_param as source, cast(val as int) as dev FROM sp_list where denom='TYPESOURCE' order by val";
                    if(dm.ExecQry(ds, "source", qry))
                    {
                        for (k = 0; k < ds.Tables["source"].Rows.Count; k++)
                        {
                            DataRow r = ds.Tables["source"].Rows[k];
                            int idx = grd.Columns.Add("FIDERSPARAM" + "_source" + r["dev"].ToString(), r["source"].ToString());
                            grd.Columns[idx].Visible = true;
                            grd.Columns[idx].DisplayIndex = c + k + i;
                        }
                    }
                }
                else
                {
                    // The column name TypeDenom_ParamDenom is the key used when filling values
                    // and, for tree parameters, also the SQL alias.
                    int idx = grd.Columns.Add(cols[c].TypeDenom + "_" + cols[c].ParamDenom, cols[c].NameParam);
                    grd.Columns[idx].Visible = true;
                    grd.Columns[idx].DisplayIndex = c + k + i;
                }
            }
            // Per-source dates are queried only if source columns were created and some row is not
            // a device.
            if(k > 0 & hasSources)
            {
                // For each feeder and dr value in d_gr30 the source type is the highest dev not
                // above dr, and the query keeps the latest dt per feeder and source type. E.g.
                // with source types 1 and 3, a dr of 2 maps to source 1.
                qry = $@"WITH source AS(SELECT name_param as source, cast(val as int) as dev FROM sp_list where denom = 'TYPESOURCE'),
	            gr30 AS(SELECT gr.idfiders, gr.dr, max(gr.dt) as dt, max(s1.dev) as dev FROM d_gr30 gr, source s1
                where idfiders in ({fiderQry}) and s1.dev <= gr.dr group by idfiders, dr) --rcode in (100, 102, 109, 201) and 
                select gr.idfiders,gr.dev,sc.source, max(gr.dt) as maxdt from gr30 gr,source sc
                where gr.dev = sc.dev group by 1,2,3 order by 1,2";
                // On failure k is reset so the filling step skips the source columns instead of
                // reading a missing getsource table.
                if(!dm.ExecQry(ds, "getsource", qry))
                    k = 0;
            }
            if (cols.Any(p => p.TypeDenom == "FIDERSPARAM"))
            {
                List<string> colFidersParam = new List<string> { "kt_i", "kt_u", "typecalc", "eiccode", "name", "source" };
                // Only the coefficient row with a null dtend is joined; ratios are formatted as
                // high / low with a leading apostrophe, or empty when both parts are null.
                qry = $@"SELECT tf.idfiders, tf.namefider as name, tc.nametypecalc as typecalc, tf.eiccode, 
                case when tk.ki_h is not null or tk.ki_l is not null THEN concat('''',tk.ki_h, ' / ', tk.ki_l) else '' end as kt_i, 
                case when tk.ku_h is not null or tk.ku_l is not null THEN concat('''',tk.ku_h, ' / ', tk.ku_l) else '' end as kt_u 
                FROM t_fiders tf left join sp_typecalc tc on tf.idtypecalc = tc.idtypecalc 
                left join t_fiderskoef tk on tf.idfiders = tk.idfiders and tk.dtend is null 
                WHERE tf.idtypefider<>-2 and tf.idfiders in ({fiderQry})";
                if (dm.ExecQry(ds, "fiderparam", qry))
                {
                    foreach(DataGridViewRow r in grd.Rows)
                    {
                        if (r.Cells["idtypefider"].Value.ToString() == "-2") continue;
                        string idfiders = r.Cells["idfiders"].Value.ToString();
                        // Only the first matching row is used, and idfiders is inserted unquoted
                        // into the filter, so it must be numeric.
                        DataRow rr = ds.Tables["fiderparam"].Select($"idfiders = {idfiders}").FirstOrDefault();
                        if(rr != null)
                        {
                            foreach(string s in colFidersParam)
                            {
                                if(s == "source" && k > 0 & hasSources)
                                {
                                    // Each source column receives the latest dt found for this
                                    // feeder and that source type; columns with no match stay
                                    // empty.
                                    foreach (DataRow kr in ds.Tables["source"].Rows)
                                    {
                                        DataRow tmpkr = ds.Tables["getsource"].Select($"idfiders = {idfiders} and dev={kr["dev"].ToString()}").FirstOrDefault();
                                        if (grd.Columns.Contains("FIDERSPARAM" + "_" + s + kr["dev"].ToString()) && tmpkr != null)
                                            r.Cells["FIDERSPARAM" + "_" + s + kr["dev"].ToString()].Value = tmpkr["maxdt"].ToString();
                                    }
                                }
                                if (grd.Columns.Contains("FIDERSPARAM" + "_" + s))
                                    r.Cells["FIDERSPARAM" + "_" + s].Value = rr[s].ToString();
                            }
                        }
                    }
                }
            }
            if (cols.Any(p => p.TypeDenom == "CALCSPARAM"))
            {
                List<string> colCalcPram = new List<string> { "eiccode", "name", "channel" };
                // Channel text joins channel name, quality text, a label for integration codes 0
                // to 4 and the unit with ' | '; a feeder with several channels yields several
                // rows, of which only the first is used below.
                qry = $@"SELECT tf.idfiders, tf.namefider as name, tf.eiccode, concat(ch.cname,' | ',sq.txt,' | ',
                case ch.integration when 0 then 'Сумма' when 1 then 'Минимальное' when 2 then 'Максимальное' when 3 then 'Среднее' when 4 then 'Последнее' end,
                ' | ',su.nameunit) as channel FROM t_fiders tf left join t_channels_fiders cf on cf.fiderref=tf.idfiders
                left join t_channels ch on ch.noderef=cf.noderef left join sp_quality sq on sq.idparam=ch.paramref
                left join sp_unit su on su.idunit=ch.unitref where tf.idtypefider=-2 and tf.idfiders in ({fiderQry})";
                if (dm.ExecQry(ds, "calcparam", qry))
                {
                    foreach (DataGridViewRow r in grd.Rows)
                    {
                        // Channel values apply only to -2 rows.
                        if (r.Cells["idtypefider"].Value.ToString() != "-2") continue;
                        string idfiders = r.Cells["idfiders"].Value.ToString();
                        DataRow rr = ds.Tables["calcparam"].Select($"idfiders = {idfiders}").FirstOrDefault();
                        if (rr != null)
                            foreach (string s in colCalcPram)
                                if (grd.Columns.Contains("CALCSPARAM" + "_" + s))
                                    r.Cells["CALCSPARAM" + "_" + s].Value = rr[s].ToString();
                    }

                }
            }
            // Collects each distinct remaining TypeDenom, treated as a configuration-tree node
            // type whose parameters come from one generated query.
            List<string> colTypeDenom = new List<string>();
            foreach (ColumnSetDataAnalysis col in cols)
                if (col.TypeDenom != "BASETABLE" && col.TypeDenom != "FIDERSPARAM" && col.TypeDenom != "CALCSPARAM" && !colTypeDenom.Any(d=>d==col.TypeDenom))
                    colTypeDenom.Add(col.TypeDenom);
            if (colTypeDenom.Count > 0)
            {
                // fidertree starts at every FIDER or CALCDATA node and climbs through its parents,
                // tagging each ancestor with the starting node's id in idfider, so an ancestor of
                // a given type can be joined back to the feeder.
                qry = @"WITH RECURSIVE fidertree AS(
                SELECT c1.idnode, c1.parentref, c1.typedenom, c1.nodename, c1.sortnum, c1.idnode as idfider
                FROM t_conftree c1 where c1.typedenom = 'FIDER' or c1.typedenom = 'CALCDATA'
                UNION ALL
                SELECT c2.idnode, c2.parentref, c2.typedenom, c2.nodename, c2.sortnum, r.idfider
                FROM t_conftree c2 JOIN fidertree r ON c2.idnode = r.parentref)
                select fd.idfiders";
                qry += "\n";
                // Each configured parameter becomes a select column aliased TypeDenom_ParamDenom,
                // with empty text when no parameter row joins; e.g. FIDER with ParamDenom addr
                // yields FIDER_addr.
                foreach (ColumnSetDataAnalysis col in cols)
                    if (colTypeDenom.Any(d => d == col.TypeDenom))
                        qry += $", coalesce({col.TypeDenom}_{col.ParamDenom}.paramval, '') as {col.TypeDenom}_{col.ParamDenom}" + "\n";
                qry += "from t_fiders fd\n";
                // The feeder's own tree node is joined under the alias FIDER, which the parameter
                // and ancestor joins below refer to.
                qry += "join t_conftree FIDER on fd.idfiders = FIDER.objref and (FIDER.typedenom = 'FIDER' or FIDER.typedenom = 'CALCDATA')\n";
                foreach (ColumnSetDataAnalysis col in cols)
                {
                    // FIDER parameters come straight from the feeder node; values spelling NULL in
                    // any letter case fail the join and so fall back to empty text.
                    if (col.TypeDenom == "FIDER")
                        qry += $@"left join t_nodeparam FIDER_{col.ParamDenom} on FIDER_{col.ParamDenom}.idnode = FIDER.idnode and FIDER_{col.ParamDenom}.paramdenom = '{col.ParamDenom}' and upper(FIDER_{col.ParamDenom}.paramval)<> 'NULL'" + "\n";
                }
                foreach (string t in colTypeDenom)
                {
                    // FIDER is skipped because that alias is already taken by the feeder node
                    // join, and its parameters were joined above.
                    if (t == "FIDER") continue;
                    // Other types join the ancestor of that type under an alias equal to the type
                    // name, followed by one t_nodeparam join per parameter of that type.
                    qry += $"left join fidertree {t} on FIDER.idnode = {t}.idfider and {t}.typedenom = '{t}'" + "\n";
                    foreach (ColumnSetDataAnalysis col in cols)
                    {
                        if(t == col.TypeDenom)
                            qry += $@"left join t_nodeparam {t}_{col.ParamDenom} on {t}_{col.ParamDenom}.idnode = {t}.idnode and {t}_{col.ParamDenom}.paramdenom = '{col.ParamDenom}' and upper({t}_{col.ParamDenom}.paramval)<> 'NULL'" + "\n";
                    }
                }
                qry += $"where fd.idfiders in ({fiderQry})";
                if(dm.ExecQry(ds, "paramdenom", qry))
                {
                    // Both device and non-device rows are filled here, since the tree query covers
                    // FIDER and CALCDATA nodes alike.
                    foreach (DataGridViewRow r in grd.Rows)
                    {
                        string idfider = r.Cells["idfiders"].Value.ToString();
                        DataRow rr = ds.Tables["paramdenom"].Select($"idfiders = {idfider}").FirstOrDefault();
                        if (rr == null) continue;
                        foreach (ColumnSetDataAnalysis col in cols)
                            if (colTypeDenom.Any(d=>d== col.TypeDenom) && grd.Columns.Contains(col.TypeDenom + "_" + col.ParamDenom))
                                r.Cells[col.TypeDenom + "_" + col.ParamDenom].Value = rr[col.TypeDenom + "_" + col.ParamDenom].ToString();
                    }
                }
            }
        }


    }
}
