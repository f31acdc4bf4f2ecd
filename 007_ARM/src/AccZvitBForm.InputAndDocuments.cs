/*
 * Fills two grids of the form from the configuration tree and the database. RefreshGridInput
 * starts from the node GetResOBJNode returns for REM (or RES when that is null). It keeps the
 * nodes below it that are neither OBJECT nor PL and that also lie under the multi-selected tree
 * nodes, and collects their feeder ids. One query then gets each feeder's consumption over the
 * dtBeg–dtEnd period, and the rows are grouped by substation, with entered consumption, loss and
 * loss percent written on each group's head row. RefreshGridPerelik walks objects, lines and their
 * child nodes under the selected node and lays out acts, photos and seals for each child side by
 * side in grdP. Both methods share waitForm, curNode, ds and the date pickers, and both split
 * GetNodeListDown's result on commas.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using ComponentFactory.Krypton.Navigator;
using ARM.Properties;

namespace ARM
{
    public partial class AccZvitBForm : Form
    {
        /// <summary>
        /// Rebuilds grdInput on every call. Each exit after waitForm.Busy() first calls
        /// waitForm.NotBusy(), and every early exit leaves the grid empty.
        /// </summary>
        private void RefreshGridInput()
        {
            grdInput.Rows.Clear();
            if (Tree.SelectedNode == null)
                return;
            // curNode is a form field, so the node found here stays set after the method ends. REM
            // is tried first, and RES only when REM gives null.
            curNode = GetResOBJNode((ConfTreeNode)Tree.SelectedNode, "REM");
            if (curNode == null)
                curNode = GetResOBJNode((ConfTreeNode)Tree.SelectedNode, "RES");
            if (curNode == null)
                return;
            // The wait form is created on first use and reused by later refreshes. Busy and
            // NotBusy bracket the database work below.
            if (waitForm == null)
                waitForm = new DoWait(null, null, CommonResource.lbMessage + "...", null)
                {
                    FormStyle = DoWait.Style.Marquee
                };
            waitForm.Busy();
            // Three comma-separated id lists under curNode: OBJECT nodes, all nodes (empty type)
            // and PL nodes.
            string objectListDown = GetNodeListDown(curNode, "OBJECT");
            string nodeListDown = GetNodeListDown(curNode, "");
            string plListDown = GetNodeListDown(curNode, "PL");
            // An empty object list becomes "0", so Split yields a real id rather than a single
            // empty entry.
            if (objectListDown == "")
                objectListDown = "0";
            string sqlFiders = "";
            string fiderList = "";
            List<string> objectIds = objectListDown.Split(',').ToList();
            List<string> nodeIds = nodeListDown.Split(',').ToList();
            List<string> plIds = plListDown.Split(',').ToList();
            // otherIds keeps the nodes below curNode that are neither OBJECT nor PL, and Except
            // also removes duplicates. Example: nodes 5,7,9,12 with object 5 and PL 7 leave 9,12.
            List<string> otherIds = nodeIds.Except(objectIds).ToList().Except(plIds).ToList();
            List<string> selectedIds = new List<string>();
            // Each multi-selected node contributes the ids GetNodeListDown returns for it, and
            // Union merges them without duplicates.
            foreach (MWControls.MWTreeNodeWrapper selNodeW in Tree.SelNodes.Values)
            {
                List<string> selNodeIds = GetNodeListDown((ConfTreeNode)selNodeW.Node, "").Split(',').ToList();
                selectedIds = selectedIds.Union(selNodeIds).ToList();
            }
            // Only ids that are both in otherIds and under the selection go on. For example,
            // otherIds 9,12 and selection 12,30 give 12.
            List<string> chosenIds = otherIds.Intersect(selectedIds).ToList();
            List<string> fiderIds = new List<string>();
            List<string> nodeFiderIds = new List<string>();
            // One fgetnodefidersid query runs per chosen node, and its feeder ids are merged into
            // fiderIds without duplicates.
            foreach (string nodeId in chosenIds)
            {
                sqlFiders = string.Format("select id as idfiders from fgetnodefidersid({0})", new object[1]
                {
          nodeId
                });
                // When a node's query throws, that node is skipped and its feeders are left out,
                // while the loop goes on with the next node.
                try
                {
                    // nodeFiderIds is cleared for each node, so before the merge it holds only the
                    // current node's feeders.
                    nodeFiderIds.Clear();
                    List<DataRow> fiderRows = MainVar.localDM.ExecQryNE(sqlFiders).Rows.Cast<DataRow>().ToList();
                    List<string> rowFiderIds = fiderRows.Select(r => r["idfiders"].ToString()).ToList();
                    nodeFiderIds = nodeFiderIds.Union(rowFiderIds).ToList();
                    fiderIds = fiderIds.Union(nodeFiderIds).ToList();
                }
                catch
                {
                }
            }
            if (fiderIds.Count > 0)
                fiderList = string.Join(",", fiderIds);
            // With no feeders there is nothing to show, so the wait form is released and the grid
            // stays empty.
            if (fiderList == "")
            {
                waitForm.NotBusy();
                return;
            }
            // drList feeds the outer WHERE dr in (...), so only rows whose dr is 1 are kept.
            string drList = "1";
            // cs is the distinct list of chosen nodes. The main query uses it in parentref in
            // (...), which limits FIDER and LINK nodes to children of those nodes.
            string cs = string.Join(",", chosenIds);
            List<string> distinctIds = cs.Split(',').Select(x => x).Distinct().ToList();
            cs = string.Join(",", distinctIds.ToArray());
            if (cs == "")
            {
                waitForm.NotBusy();
                return;
            }
            string dateBeg = MainVar.DateToDateFormat(dtBeg.Value.Date);
            // dateEnd is the day after dtEnd, so the interval passed to the query ends at the
            // start of the following day and includes dtEnd's whole day.
            string dateEnd = MainVar.DateToDateFormat(dtEnd.Value.Date.AddDays(1.0));
            string tableName = "tblInput";
            // With divider 1, real_potr equals potr times koef.
            int divider = 1;
            // On MS databases channels are attached per feeder with CROSS APPLY. On other
            // databases they come through a join on channels_get_all by idfiders. Each channel
            // gives its own row, carrying its dr.
            string channelsJoin = MainVar.cDB_TYPE == "MS" ? " Cross apply dbo.channels_get(f.idfiders) tdr " : " join channels_get_all() tdr on f.idfiders=tdr.idfiders ";
            // {1} is always false, so the CASE always appends the meter serial in parentheses,
            // using DbPlus ({2}) for concatenation. {3} is eval - bval rounded to 5 decimals in
            // each dialect. {5} and {6} are the period bounds for the start and end values, and
            // {7} is the feeder list. {16} to {19} join t_schet and keep meters whose
            // dt_start–dt_end span overlaps the period. {20} nodeKTP selects the substation-level
            // parent.
            string sql = string.Format("\r\nSELECT {0}fgetfiderpath(idfiders, 0) as fiderpath,\r\n\tCASE WHEN {1} THEN namefider ELSE namefider {2} ' (' {2} (SELECT cast(serial as {10}) FROM t_schet WHERE idschet = {0}fgetidschet(v.idfiders,null)) {2} ')' END as namefider{17},\r\n\tdr as drs, bval, eval, {3} as potr, koef, {3} * koef / {4} as real_potr, idfiders, 1 as zn, dr, '' as vt, '' as nb1, '' as nb2, '' as prim1, '' as prim2,\r\n   idnode, fgetparentnodeid(idnode, 'OBJECT') as parOBJ, fgetparentnodeid(idnode, '{20}') as parKTP, fgetparentnodeid(idnode, 'REM') as parRES\r\nFROM\r\n(\tSELECT f.idfiders, case when (ct.typedenom = 'LINK') then ct.nodename else f.namefider end as namefider{18}, tdr.dr as dr, \r\n       {0}fgetpokaz{12}(f.idfiders, {5}, tdr.dr,1) as bval, {0}fgetpokaz{12}(f.idfiders, {6}, tdr.dr, 1) as eval, koef, ct.idnode\r\n\tFROM\r\n\t( SELECT tf.idfiders, namefider, {0}fgetfiderkoefau(tf.idfiders, {5}) as koef FROM t_fiders tf) f {13} {16}\r\n    (SELECT sortnum, objref, idnode, typedenom, nodename \tFROM t_conftree\r\n      WHERE idnode in (select idnode from t_conftree where parentref in ({15}) and (typedenom = 'FIDER' OR typedenom = 'LINK')) ) as ct\r\n\tWHERE f.idfiders in ({7})  and f.idfiders = ct.objref  {19}\r\n) v\r\nWHERE dr in ({8}) \r\nORDER BY parOBJ, parKTP, idfiders ", MainVar.FuncPrefix, "1 <> 1", MainVar.DbPlus, MainVar.cDB_TYPE == "MS" ? "cast(str(eval - bval, 15, 5) as float)" : "cast(round(cast(eval - bval as numeric), 5) as double precision)", divider, dateBeg, dateEnd, fiderList, drList, strTarif, (MainVar.cDB_TYPE == "ORA" ? "varchar2(20)" : "varchar"), MainVar.OraDual, string.Empty, channelsJoin, ", dr", cs, ", t_schet s, ", ", serial", ", s.serial", string.Format(" and f.idfiders=s.idfiders  and ((s.dt_end is null  or s.dt_end >= {0}) and  s.dt_start <={1} )", dateBeg, dateEnd), nodeKTP);
            // A failed query only releases the wait form, and the grid stays cleared.
            if (string.IsNullOrEmpty(sql) || !TreeDM.ExecQry(ds, tableName, sql))
            {
                waitForm.NotBusy();
            }
            else
            {
                grdInputH.ColumnHeadersDefaultCellStyle.Alignment = grdInputH2.ColumnHeadersDefaultCellStyle.Alignment = grdInputH3.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                grdInput.DefaultCellStyle.BackColor = grdInput.DefaultCellStyle.SelectionBackColor = Color.AliceBlue;
                // The month header is taken from dtBeg alone, even when the period covers several
                // months.
                grdInputH2.Columns["col206"].HeaderText = MainVar.GetMonthName(dtBeg.Value.Month);
                int headRow = -1;
                // consF, consU and enteredCons hold the current substation's entered values, and
                // groupCons is reset at each group start.
                double consF = 0.0;
                double consU = 0.0;
                double fiderCons = 0.0;
                double lossPercent = 0.0;
                double enteredCons = 0.0;
                double loss = 0.0;
                double groupCons = 0.0;
                string prevKtp = "0";
                // The query orders rows by parOBJ, parKTP, idfiders, so all feeders of one
                // substation arrive together. Totals rely on that grouping. headRow is the grid row
                // where the current substation's group starts, and groupCons is the running sum of its
                // metered consumption.
                foreach (DataRow row in ds.Tables[tableName].Rows)
                {
                    // grdInput.Tag takes the parRES of the first result row only.
                    int rowInd = grdInput.Rows.Add();
                    if (rowInd == 0)
                        grdInput.Tag = row["parRES"].ToString();
                    // Substation and object names are read by node id from t_conftree.
                    string ktpName = TreeDM.GetStringNE("select nodename from t_conftree where idnode = {0}", new object[1]
                    {
            row["parKTP"].ToString()
                    });
                    string objName = TreeDM.GetStringNE("select nodename from t_conftree where idnode = {0}", new object[1]
                    {
            row["parOBJ"].ToString()
                    });
                    string fiderName = row["namefider"].ToString();
                    // col601 shows "substation (object)" when the substation lookup returns a
                    // name, and otherwise the feeder name. Its Tag holds parKTP, which the
                    // parameter lookups below use as the node id.
                    grdInput.Rows[rowInd].Cells["col601"].Value = (ktpName == "" ? fiderName : ktpName + " (" + TreeDM.GetStringNE("select nodename from t_conftree where idnode = {0}", new object[1]
                    {
            row["parOBJ"].ToString()
                    }) + ")");
                    grdInput.Rows[rowInd].Cells["col601"].Tag = row["parKTP"].ToString();
                    grdInput.Rows[rowInd].Cells["col602"].Value = row["serial"].ToString();
                    grdInput.Rows[rowInd].Cells["col602"].Tag = row["idfiders"].ToString();
                    // An empty real_potr counts as 0. The value is rounded through decimal to a
                    // whole number, with halves away from zero, so 12.5 becomes 13 and -12.5
                    // becomes -13.
                    fiderCons = Convert.ToDouble(row["real_potr"].ToString() == "" ? "0" : row["real_potr"].ToString());
                    fiderCons = (double)Math.Round((decimal)fiderCons, 0, MidpointRounding.AwayFromZero);
                    // A change of parKTP opens a new group: this row becomes the head row, and
                    // groupCons restarts at this feeder's value. Otherwise the feeder adds to the
                    // running sum. Example: feeders of 300 and 200 under one substation give
                    // groupCons 300, then 500.
                    if (prevKtp != row["parKTP"].ToString())
                    {
                        groupCons = fiderCons;
                        headRow = rowInd;
                    }
                    else
                        groupCons += fiderCons;
                    grdInput.Rows[rowInd].Cells["col603"].Value = fiderCons.ToString("F0");
                    // Entered consumption for the substation comes from two t_nodeparam values
                    // dated dtBeg. A missing value counts as 0, and each value is rounded to a
                    // whole number.
                    string consFParam = TreeDM.GetStringNE("select paramval FROM t_nodeparam WHERE idnode = {0} and paramdenom = '{1}' and dateval = {2} ", new object[3]
                    {
            grdInput.Rows[rowInd].Cells["col601"].Tag.ToString(),
            "ACC_CONSUMP_F",
            MainVar.DateToDateFormat(dtBeg.Value)
                    });
                    string consUParam = TreeDM.GetStringNE("select paramval FROM t_nodeparam WHERE idnode = {0} and paramdenom = '{1}' and dateval = {2} ", new object[3]
                    {
            grdInput.Rows[rowInd].Cells["col601"].Tag.ToString(),
            "ACC_CONSUMP_U",
            MainVar.DateToDateFormat(dtBeg.Value)
                    });
                    string consFText = consFParam == "" ? "0" : consFParam;
                    string consUText = consUParam == "" ? "0" : consUParam;
                    consF = Convert.ToDouble(consFText);
                    consF = (double)Math.Round((decimal)consF, 0, MidpointRounding.AwayFromZero);
                    consU = Convert.ToDouble(consUText);
                    consU = (double)Math.Round((decimal)consU, 0, MidpointRounding.AwayFromZero);
                    enteredCons = consF + consU;
                    // The head row's totals are rewritten on every row of the group, so after the
                    // group's last feeder they match the full groupCons.
                    grdInput.Rows[headRow].Cells["col605"].Value = consF.ToString("F0");
                    grdInput.Rows[headRow].Cells["col606"].Value = consU.ToString("F0");
                    grdInput.Rows[headRow].Cells["col604"].Value = enteredCons.ToString("F0");
                    // loss is metered minus entered. When groupCons is 0, the percent is set to
                    // 100 instead of dividing. Example: groupCons 500 and entered 470 give a loss
                    // of 30, which is 6%.
                    loss = groupCons - enteredCons;
                    lossPercent = groupCons != 0.0 ? loss / groupCons * 100.0 : 100.0;
                    lossPercent = (double)Math.Round((decimal)lossPercent, 0, MidpointRounding.AwayFromZero);
                    grdInput.Rows[headRow].Cells["col607"].Value = loss.ToString("F0");
                    grdInput.Rows[headRow].Cells["col608"].Value = lossPercent.ToString("F0");
                    // col611 on the head row is cleared. For a substation other than "-1", the
                    // ACC_PRIM_INPUT note dated dateBeg goes on the current row.
                    grdInput.Rows[headRow].Cells["col611"].Value = "";
                    if (row["parKTP"].ToString() == "-1")
                        grdInput.Rows[headRow].Cells["col611"].Value = "";
                    else
                        grdInput.Rows[rowInd].Cells["col611"].Value = TreeDM.GetStringNE("select paramval FROM t_nodeparam WHERE idnode = {0} and paramdenom = '{1}' and dateval = {2} ", new object[3]
                        {
              row["parKTP"].ToString(),
              "ACC_PRIM_INPUT",
              dateBeg
                        });
                    // prevKtp is updated last, so the next row compares against this row's
                    // substation.
                    prevKtp = row["parKTP"].ToString();
                }
                waitForm.NotBusy();
            }
        }

        /// <summary>
        /// Rebuilds grdP, the document listing, for the selected node. Nothing is listed unless at
        /// least one of the act, photo or seal boxes is checked.
        /// </summary>
        private void RefreshGridPerelik()
        {
            grdP.Rows.Clear();
            if (!cbAct.Checked && !cbFoto.Checked && !cbPlomb.Checked)
                return;
            if (Tree.SelectedNode == null)
                return;
            if (waitForm == null)
                waitForm = new DoWait(null, null, CommonResource.lbMessage + "...", null)
                {
                    FormStyle = DoWait.Style.Marquee
                };
            waitForm.Busy();
            // resObjNode only supplies the col901 text. curNode is looked up with an empty type
            // and bounds the node list.
            ConfTreeNode resObjNode = GetResOBJNode((ConfTreeNode)Tree.SelectedNode, "REM");
            if (resObjNode == null)
                resObjNode = GetResOBJNode((ConfTreeNode)Tree.SelectedNode, "RES");
            curNode = GetResOBJNode((ConfTreeNode)Tree.SelectedNode, "");
            if (curNode == null)
                return;
            string nodeListDown = GetNodeListDown(curNode, "");
            // An empty list becomes "0", so the feeder loop and the SQL in (...) lists always get
            // at least one id.
            if (nodeListDown == "")
                nodeListDown = "0";
            string sqlFiders = "";
            string fiderList = "";
            List<string> nodeIds = nodeListDown.Split(',').ToList();
            List<string> fiderIds = new List<string>();
            List<string> nodeFiderIds = new List<string>();
            // As in RefreshGridInput, feeder ids are collected per node, and queries that throw
            // are skipped. Here they only decide whether anything is shown, because the queries
            // below filter by node ids.
            foreach (string nodeId in nodeIds)
            {
                sqlFiders = string.Format("select id as idfiders from fgetnodefidersid({0})", new object[1]
                {
          nodeId
                });
                try
                {
                    nodeFiderIds.Clear();
                    List<DataRow> fiderRows = MainVar.localDM.ExecQryNE(sqlFiders).Rows.Cast<DataRow>().ToList();
                    List<string> rowFiderIds = fiderRows.Select(r => r["idfiders"].ToString()).ToList();
                    nodeFiderIds = nodeFiderIds.Union(rowFiderIds).ToList();
                    fiderIds = fiderIds.Union(nodeFiderIds).ToList();
                }
                catch
                {
                }
            }
            if (fiderIds.Count > 0)
                fiderList = string.Join(",", fiderIds);
            if (fiderList == "")
            {
                waitForm.NotBusy();
            }
            else
            {
                // cs is the distinct node list that keeps objects and lines inside curNode's
                // subtree.
                string cs = nodeListDown;
                List<string> distinctIds = cs.Split(',').Select(x => x).Distinct().ToList();
                cs = string.Join(",", distinctIds.ToArray());
                if (cs == "")
                {
                    waitForm.NotBusy();
                }
                else
                {
                    string dateBeg = MainVar.DateToDateFormat(dtBeg.Value.Date);
                    string dateEnd = MainVar.DateToDateFormat(dtEnd.Value.Date.AddDays(1.0));
                    grdPH.ColumnHeadersDefaultCellStyle.Alignment = grdPH2.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                    grdP.DefaultCellStyle.BackColor = grdP.DefaultCellStyle.SelectionBackColor = Color.AliceBlue;
                    // OBJECT nodes of the subtree, in sortnum order, form the outer level of the
                    // listing.
                    string sqlObjects = string.Format("select idnode, nodename from t_conftree where typedenom = 'OBJECT' and idnode in ({0}) order by sortnum ", cs);
                    if (string.IsNullOrEmpty(sqlObjects) || !TreeDM.ExecQry(ds, "dsPS", sqlObjects))
                        return;
                    foreach (DataRow objRow in ds.Tables["dsPS"].Rows)
                    {
                        // Lines are FIDER or LINK nodes in the subtree whose parent is a PL
                        // directly under the current object, sorted by sortnum.
                        string sqlLines = string.Format("select cn.idnode, cn.nodename, cn.typedenom, cn.objref from t_conftree cn inner join \r\n(select idnode, nodename from t_conftree where typedenom = 'PL' and parentref = {1} ) pl  on cn.parentref = pl.idnode\r\nwhere (cn.typedenom = 'FIDER' or cn.typedenom = 'LINK') and cn.idnode in ({0}) \r\norder by cn.sortnum  ", cs, objRow["idnode"].ToString());
                        if (!string.IsNullOrEmpty(sqlLines) && TreeDM.ExecQry(ds, "dsPL", sqlLines))
                        {
                            foreach (DataRow plRow in ds.Tables["dsPL"].Rows)
                            {
                                // These are the child nodes of the feeder, excluding LINK nodes;
                                // each one is listed as a substation row.
                                string sqlKtp = string.Format(" select idnode, nodename, *  from t_conftree where parentref = {0} and typedenom <>'LINK' ", plRow["idnode"].ToString());
                                if (!string.IsNullOrEmpty(sqlKtp) && TreeDM.ExecQry(ds, "dsKTP", sqlKtp))
                                {
                                    foreach (DataRow ktpRow in ds.Tables["dsKTP"].Rows)
                                    {
                                        // docTypeFilter chooses the document rows. Acts only gives
                                        // doctype 1, photos only gives 2, and neither gives '111'.
                                        // With both checked the filter stays empty, so both kinds
                                        // are returned.
                                        string docTypeFilter = "";
                                        string sealsUnion = "";
                                        string derivedEnd = " ) b ";
                                        if (cbAct.Checked && !cbFoto.Checked)
                                            docTypeFilter = " and doctype = '1' ";
                                        if (!cbAct.Checked && cbFoto.Checked)
                                            docTypeFilter = " and doctype = '2' ";
                                        if (!cbAct.Checked && !cbFoto.Checked)
                                            docTypeFilter = " and doctype = '111' ";
                                        // When seals are checked, t_plomba rows of this substation
                                        // node whose dt_start falls in the period are added as
                                        // doctype 3. They take the seal type name from sp_list and
                                        // dt_end as docdate2.
                                        if (cbPlomb.Checked)
                                            sealsUnion = string.Format(" union\r\nselect 3 as doctype, b.name_param as docname, a.plombanumber as docnum,a.dt_start as docdate, a.dt_end as docdate2, idplomba\r\nfrom t_plomba a, sp_list b\r\nwhere a.idType = b.val and b.denom = 'TYPE_PLOMBA' and a.idNode = {0}  and a.dt_start >= {1} and a.dt_start < {2} \r\norder by idplomba ", ktpRow["idnode"].ToString(), dateBeg, dateEnd);
                                        // derivedEnd closes the derived table opened after FROM. Rows
                                        // are sorted by doctype, and within each type by newest
                                        // date first; the layout below depends on the doctype
                                        // order.
                                        string sqlDocs = string.Format("select doctype, docname, docnum, docdate, docdate2, idplomba \r\nfrom (select doctype, docname, docnum, docdate, docdate as docdate2, idfile as idplomba \r\nfrom t_schetdoc\r\nwhere idschet in (select idschet from t_schet s inner join t_fiders f on s.idfiders = f.idfiders \r\nwhere f.idfiders in (select objref from t_conftree where typedenom in ('FIDER','LINK') and parentref={0}) ) \r\nand active = 1 and docdate >= {1} and docdate < {2} {3}\r\n{4} {5}\r\norder by doctype, docdate desc", ktpRow["idnode"].ToString(), dateBeg, dateEnd, docTypeFilter, sealsUnion, derivedEnd);
                                        if (!string.IsNullOrEmpty(sqlDocs) && TreeDM.ExecQry(ds, "dsFider", sqlDocs))
                                        {
                                            // A substation with no documents still gets one
                                            // light-blue row naming the resObjNode text, the
                                            // object, the line and the substation.
                                            if (ds.Tables["dsFider"].Rows.Count == 0)
                                            {
                                                int rowInd = grdP.Rows.Add();
                                                grdP.Rows[rowInd].DefaultCellStyle.BackColor = Color.LightBlue;
                                                grdP.Rows[rowInd].Cells["col901"].Value = resObjNode.Text;
                                                grdP.Rows[rowInd].DefaultCellStyle.BackColor = Color.LightBlue;
                                                grdP.Rows[rowInd].Cells["col902"].Value = objRow["nodename"].ToString();
                                                grdP.Rows[rowInd].DefaultCellStyle.BackColor = Color.LightBlue;
                                                grdP.Rows[rowInd].Cells["col903"].Value = plRow["nodename"].ToString();
                                                grdP.Rows[rowInd].DefaultCellStyle.BackColor = Color.LightBlue;
                                                grdP.Rows[rowInd].Cells["col904"].Value = ktpRow["nodename"].ToString();
                                            }
                                            else
                                            {
                                                // The three document kinds share rows side by side.
                                                // headRow is the substation's head row, and actRow, photoRow
                                                // and sealRow are the last rows used by acts, photos
                                                // and seals. The first document of each kind goes on
                                                // the head row. A later one moves down into an
                                                // existing row when one is free, and otherwise a new
                                                // row is added. For example, with 2 acts and 3
                                                // photos, the acts take rows h and h+1, and the
                                                // photos take h, h+1 and a new row h+2.
                                                string headName = "";
                                                string prevDocType = "";
                                                int rowInd = 0;
                                                int headRow = rowInd;
                                                int actRow = rowInd;
                                                int photoRow = rowInd;
                                                int sealRow = rowInd;
                                                int lastRow = rowInd;
                                                foreach (DataRow docRow in ds.Tables["dsFider"].Rows)
                                                {
                                                    if (headName != ktpRow["nodename"].ToString())
                                                    {
                                                        rowInd = grdP.Rows.Add();
                                                        headRow = rowInd;
                                                        headName = ktpRow["nodename"].ToString();
                                                        grdP.Rows[rowInd].DefaultCellStyle.BackColor = Color.LightBlue;
                                                        grdP.Rows[rowInd].Cells["col901"].Value = resObjNode.Text;
                                                        grdP.Rows[rowInd].DefaultCellStyle.BackColor = Color.LightBlue;
                                                        grdP.Rows[rowInd].Cells["col902"].Value = objRow["nodename"].ToString();
                                                        grdP.Rows[rowInd].DefaultCellStyle.BackColor = Color.LightBlue;
                                                        grdP.Rows[rowInd].Cells["col903"].Value = plRow["nodename"].ToString();
                                                        grdP.Rows[rowInd].DefaultCellStyle.BackColor = Color.LightBlue;
                                                        grdP.Rows[rowInd].Cells["col904"].Value = ktpRow["nodename"].ToString();
                                                        actRow = rowInd;
                                                        photoRow = rowInd;
                                                        sealRow = rowInd;
                                                    }
                                                    // lastRow is the grid's last index at this document,
                                                    // so moving a pointer down one row stays within
                                                    // existing rows.
                                                    lastRow = grdP.Rows.Count - 1;
                                                    // Documents arrive sorted by doctype, so each kind
                                                    // comes in one run, and prevDocType marks the run's
                                                    // first row. After that, an act gets a new row when
                                                    // actRow is already at or below both other pointers.
                                                    // It moves down one row when a lower row exists, and
                                                    // otherwise gets a new row.
                                                    if (docRow["doctype"].ToString() == "1")
                                                    {
                                                        if (prevDocType != docRow["doctype"].ToString())
                                                        {
                                                            actRow = headRow;
                                                            prevDocType = docRow["doctype"].ToString();
                                                        }
                                                        else if (actRow >= photoRow && actRow >= sealRow)
                                                        {
                                                            rowInd = grdP.Rows.Add();
                                                            actRow = rowInd;
                                                        }
                                                        else if (lastRow > actRow)
                                                        {
                                                            ++actRow;
                                                        }
                                                        else
                                                        {
                                                            rowInd = grdP.Rows.Add();
                                                            actRow = rowInd;
                                                        }
                                                        grdP.Rows[actRow].Cells["col905"].Value = docRow["docname"].ToString();
                                                        grdP.Rows[actRow].Cells["col906"].Value = docRow["docnum"].ToString();
                                                        // Only the text before the first space of docdate is
                                                        // shown, which drops the time part.
                                                        grdP.Rows[actRow].Cells["col907"].Value = docRow["docdate"].ToString().Substring(0, docRow["docdate"].ToString().IndexOf(' '));
                                                    }
                                                    // Photos follow the same rules with photoRow.
                                                    // Example with 1 act, 3 photos and 2 seals: the act
                                                    // and the first photo share head row h, and the next
                                                    // two photos add rows h+1 and h+2. The first seal
                                                    // then goes on h, and the second moves down to h+1.
                                                    if (docRow["doctype"].ToString() == "2")
                                                    {
                                                        if (prevDocType != docRow["doctype"].ToString())
                                                        {
                                                            photoRow = headRow;
                                                            prevDocType = docRow["doctype"].ToString();
                                                        }
                                                        else if (photoRow >= actRow && photoRow >= sealRow)
                                                        {
                                                            rowInd = grdP.Rows.Add();
                                                            photoRow = rowInd;
                                                        }
                                                        else if (lastRow > photoRow)
                                                        {
                                                            ++photoRow;
                                                        }
                                                        else
                                                        {
                                                            rowInd = grdP.Rows.Add();
                                                            photoRow = rowInd;
                                                        }
                                                        grdP.Rows[photoRow].Cells["col908"].Value = docRow["docname"].ToString();
                                                        grdP.Rows[photoRow].Cells["col909"].Value = docRow["docdate"].ToString().Substring(0, docRow["docdate"].ToString().IndexOf(' '));
                                                    }
                                                    // Seals use the same rules with sealRow. They also
                                                    // show docdate2, the seal's end date, which stays
                                                    // blank when the value is empty.
                                                    if (docRow["doctype"].ToString() == "3")
                                                    {
                                                        if (prevDocType != docRow["doctype"].ToString())
                                                        {
                                                            sealRow = headRow;
                                                            prevDocType = docRow["doctype"].ToString();
                                                        }
                                                        else if (sealRow >= actRow && sealRow >= photoRow)
                                                        {
                                                            rowInd = grdP.Rows.Add();
                                                            sealRow = rowInd;
                                                        }
                                                        else if (lastRow > sealRow)
                                                        {
                                                            ++sealRow;
                                                        }
                                                        else
                                                        {
                                                            rowInd = grdP.Rows.Add();
                                                            sealRow = rowInd;
                                                        }
                                                        grdP.Rows[sealRow].Cells["col910"].Value = docRow["docname"].ToString();
                                                        grdP.Rows[sealRow].Cells["col911"].Value = docRow["docnum"].ToString();
                                                        grdP.Rows[sealRow].Cells["col912"].Value = docRow["docdate"].ToString().Substring(0, docRow["docdate"].ToString().IndexOf(' '));
                                                        grdP.Rows[sealRow].Cells["col913"].Value = (docRow["docdate2"].ToString().Length > 0 ? docRow["docdate2"].ToString().Substring(0, docRow["docdate2"].ToString().IndexOf(' ')) : "");
                                                    }
                                                    prevDocType = docRow["doctype"].ToString();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Once all rows are added, the column-width handler is called directly with a
                    // null sender and null arguments, so it must not depend on them.
                    grdP_ColumnWidthChanged(null, null);
                    waitForm.NotBusy();
                }
            }
        }
    }
}
