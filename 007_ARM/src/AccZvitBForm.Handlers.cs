/*
 * Event handlers for the accounting report form. Switching tabs sets which panels, date controls
 * and tree multi-select apply, then reruns the date and type handlers so the new tab reloads. Each
 * data grid has header grids above it whose horizontal offset and column widths follow the data
 * grid; a header cell that spans several data columns gets their summed width. Double-clicking a
 * col611 cell edits that node's value history and rewrites it in t_nodeparam. The load button
 * stores two billing values per node under the selected tree node for the chosen month.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using ICSharpCode.SharpZipLib.Zip;
using System.IO.Compression;

namespace ARM
{
    public partial class AccZvitBForm : Form
    {
        /// <summary>
        /// Each tab fixes panel visibility, whether cbTypeDt can be changed, whether btLoad is
        /// enabled and whether the tree allows multi-select; only tabZvitI enables btLoad. Tabs are
        /// compared one after another, so an unknown page changes nothing but still reaches the
        /// final reload block.
        /// </summary>
        private void TCZ_SelectedPageChanged(object sender, EventArgs e)
        {
            if (TCZ.SelectedPage == tabZvitI)
            {
                panDeep.Visible = false;
                panDoc.Visible = false;

                panTypeDt.Visible = true;
                panDt.Visible = true;
                panDetail.Visible = false;

                cbTypeDt.Enabled = false;
                btLoad.Enabled = true;
                // The index is forced while the combo is disabled, so tabZvitI and tabZvitP always
                // report with type 1 and the user cannot change it there.
                cbTypeDt.SelectedIndex = 1;

                this.Tree.UseMultiSelect = true;
            }
            if (TCZ.SelectedPage == tabZvitB)
            {
                panDeep.Visible = true;
                panDoc.Visible = false;
                panDetail.Visible = false;

                panTypeDt.Visible = true;
                panDt.Visible = true;

                cbTypeDt.Enabled = true;
                btLoad.Enabled = false;
                cbTypeDt.SelectedIndex = 0;

                this.Tree.UseMultiSelect = false;
            }
            if (TCZ.SelectedPage == tabZvitP)
            {
                panDeep.Visible = false;
                panDoc.Visible = true;
                panDetail.Visible = false;

                panTypeDt.Visible = true;
                panDt.Visible = true;

                cbTypeDt.Enabled = false;
                btLoad.Enabled = false;
                cbTypeDt.SelectedIndex = 1;

                this.Tree.UseMultiSelect = false;
            }
            if (TCZ.SelectedPage == tabZvitND)
            {
                panDeep.Visible = false;
                panDoc.Visible = false;
                panDetail.Visible = true;

                panTypeDt.Visible = false;
                panDt.Visible = false;

                btLoad.Enabled = false;

                this.Tree.UseMultiSelect = true;
                // The ND tab hides the date and type panels, so instead of reloading by date it
                // reuses the detail checkbox handler to pick its visible panel.
                cbDetail_CheckedChanged(this.cbDetail, null);
            }

            // Every tab except ND is reloaded by calling the type and date handlers directly, so
            // the reload runs even if neither control's value changed.
            if (TCZ.SelectedPage != tabZvitND)
            {
                cbTypeDt_SelectedIndexChanged(cbTypeDt, null);
                dtBeg_ValueChanged(dtBeg, null);
            }
        }

        /// <summary>
        /// Only horizontal scrolling is mirrored; the header grids have no rows to scroll
        /// vertically in step with.
        /// </summary>
        private void grdInput_Scroll(object sender, ScrollEventArgs e)
        {
            if (e.ScrollOrientation == ScrollOrientation.HorizontalScroll)
            {
                grdInputH.HorizontalScrollingOffset = grdInput.HorizontalScrollingOffset;
                grdInputH2.HorizontalScrollingOffset = grdInput.HorizontalScrollingOffset;
                grdInputH3.HorizontalScrollingOffset = grdInput.HorizontalScrollingOffset;
            }
        }

        /// <summary>
        /// grdInputH matches grdInput column for column, while grdInputH2 and grdInputH3 are
        /// grouped header rows. Data columns 0 to 2 map straight through; 3 maps to H2[3]; 4 and 5
        /// together to H2[4]; 3, 4 and 5 to H3[3]; 6 and 7 to H2[5]; 8 and 9 to H2[6]; 6 to 9 to
        /// H3[4]; 10 to H2[7] and H3[5]. Columns above 10 update only grdInputH.
        /// </summary>
        private void grdInput_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {
            try
            {
                // If grdInputH lacks this index, the exception skips every grouped update below,
                // and the empty catch leaves the headers unchanged.
                grdInputH.Columns[e.Column.Index].Width =
                            grdInput.Columns[e.Column.Index].Width;
                // задам ширину колонок первого и второго 
                if (e.Column.Index < 3)
                {
                    grdInputH3.Columns[e.Column.Index].Width =
                        grdInputH.Columns[e.Column.Index].Width;
                    grdInputH2.Columns[e.Column.Index].Width =
                        grdInputH.Columns[e.Column.Index].Width;
                    grdInputH.HorizontalScrollingOffset = grdInput.HorizontalScrollingOffset;
                    grdInputH2.HorizontalScrollingOffset = grdInput.HorizontalScrollingOffset;
                    grdInputH3.HorizontalScrollingOffset = grdInput.HorizontalScrollingOffset;
                }
                else if (e.Column.Index == 3)
                {
                    // Example: data widths 60, 50 and 40 for columns 3, 4 and 5 give H3[3] = 150,
                    // H2[3] = 60 and H2[4] = 90.
                    grdInputH3.Columns[3].Width =
                        grdInput.Columns[3].Width + grdInput.Columns[4].Width + grdInput.Columns[5].Width;
                    grdInputH2.Columns[3].Width =
                        grdInput.Columns[3].Width;
                    grdInputH2.Columns[4].Width =
                        grdInput.Columns[4].Width + grdInput.Columns[5].Width;
                    // Offsets are copied again after resizing because a width change can move the
                    // data grid's scroll position.
                    grdInputH.HorizontalScrollingOffset = grdInput.HorizontalScrollingOffset;
                    grdInputH2.HorizontalScrollingOffset = grdInput.HorizontalScrollingOffset;
                    grdInputH3.HorizontalScrollingOffset = grdInput.HorizontalScrollingOffset;
                }

                else if (e.Column.Index == 4 || e.Column.Index == 5)
                {
                    grdInputH3.Columns[3].Width =
                        grdInput.Columns[3].Width + grdInput.Columns[4].Width + grdInput.Columns[5].Width;
                    grdInputH2.Columns[4].Width =
                        grdInput.Columns[4].Width + grdInput.Columns[5].Width;
                    grdInputH.HorizontalScrollingOffset = grdInput.HorizontalScrollingOffset;
                    grdInputH2.HorizontalScrollingOffset = grdInput.HorizontalScrollingOffset;
                    grdInputH3.HorizontalScrollingOffset = grdInput.HorizontalScrollingOffset;
                }
                else if (e.Column.Index == 6 || e.Column.Index == 7 || e.Column.Index == 8 || e.Column.Index == 9)
                {
                    grdInputH3.Columns[4].Width =
                        grdInput.Columns[6].Width + grdInput.Columns[7].Width + grdInput.Columns[8].Width + grdInput.Columns[9].Width;

                    grdInputH2.Columns[5].Width =
                       grdInput.Columns[6].Width + grdInput.Columns[7].Width;

                    grdInputH2.Columns[6].Width =
                       grdInput.Columns[8].Width + grdInput.Columns[9].Width;

                    grdInputH.HorizontalScrollingOffset = grdInput.HorizontalScrollingOffset;
                    grdInputH2.HorizontalScrollingOffset = grdInput.HorizontalScrollingOffset;
                    grdInputH3.HorizontalScrollingOffset = grdInput.HorizontalScrollingOffset;
                }
                else if (e.Column.Index == 10)
                {
                    grdInputH3.Columns[5].Width =
                        grdInput.Columns[e.Column.Index].Width;
                    grdInputH2.Columns[7].Width =
                        grdInput.Columns[e.Column.Index].Width;
                    grdInputH.HorizontalScrollingOffset = grdInput.HorizontalScrollingOffset;
                    grdInputH2.HorizontalScrollingOffset = grdInput.HorizontalScrollingOffset;
                    grdInputH3.HorizontalScrollingOffset = grdInput.HorizontalScrollingOffset;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// RowIndex -1 is the column header row, so only real data rows in col611 open the history
        /// editor.
        /// </summary>
        private void grdInput_CellMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.RowIndex != -1)
            {
                if (grdInput.Columns[e.ColumnIndex] == col611)
                {

                    #region 611
                    // The node id comes from the Tag of the col601 cell in the clicked row, not
                    // from the tree selection.
                    string nodeid = grdInput.Rows[e.RowIndex].Cells["col601"].Tag.ToString();
                    if (string.IsNullOrEmpty(nodeid)) return;
                    string paramdenom = "ACC_PRIM_INPUT";
                    DateTime dt = dtBeg.Value;
                    string strqry = "";

                    // The LEFT JOIN starts from sp_typenodeparam, so a parameter with no stored
                    // values still returns one row with its default value, dated with dtBeg. With
                    // boolUser, a join to web_users adds the user id and fio; otherwise constant
                    // placeholders keep the column set the same.
                    strqry = string.Format(@"
SELECT COALESCE(dateval, {2}) as dateval, COALESCE(COALESCE(NULLIF(np.paramval,''), NULLIF(tp.defval,'')),'') as paramval, {3}
FROM sp_typenodeparam tp 
LEFT JOIN t_nodeparam np ON tp.paramdenom=np.paramdenom AND idnode = '{0}' AND np.paramdenom = '{1}' 
{4}  
WHERE tp.paramdenom = '{1}'
ORDER BY dateval"
                    , nodeid
                    , paramdenom
                    , MainVar.DateToDateFormat(dt)
                    , boolUser ? "np.idUser, w.fio " : "0 as idUser, '' as fio"
                    , boolUser ? "left join web_users w on np.idUser = w.id " : " ");

                    // The query result is loaded into the ds table NB, which the history dialog
                    // receives for editing.
                    TreeDM.ExecQry(ds, "NB", strqry, false);

                    AddParamHistoryForm dinput = new AddParamHistoryForm(ds.Tables["NB"], paramdenom);
                    if (dinput.ShowDialog(this) == DialogResult.OK)
                    {
                        DataTable history = dinput.getDataTable();
                        // The grid row is updated from the edited history before anything is
                        // written to the database.
                        FillHistoryNebalansParam(grdInput.CurrentRow, history, e.ColumnIndex);

                        StringBuilder sql = new StringBuilder();
                        // Each history row is stored under the first day of its month, so a value
                        // dated the 17th replaces whatever that month held. A parse failure
                        // anywhere in the row skips that row completely, its delete included.
                        foreach (DataRow dr in history.Rows)
                        {

                            try
                            {
                                DateTime dateVal = DateTime.Parse(dr["dateval"].ToString());
                                DateTime monthStart = new DateTime(dateVal.Year, dateVal.Month, 1);

                                // dateval2 keeps the far-future default when the column is missing
                                // or unparseable; DateTime.MinValue (year 1) is also replaced by
                                // it, and seconds are cut so the stored end time falls on a whole
                                // minute.
                                DateTime dateVal2 = new DateTime(2099, 1, 1);
                                try
                                {
                                    dateVal2 = DateTime.Parse(dr["dateval2"].ToString());
                                    DateTime min = new DateTime(1, 1, 1);
                                    DateTime max = new DateTime(2099, 1, 1);
                                    if (dateVal2 == min)
                                    {
                                        dateVal2 = max;
                                    }
                                    dateVal2 = dateVal2.AddSeconds(-dateVal2.Second);
                                }
                                catch (Exception) { }

                                // Deletes run at once for each row, while inserts are collected
                                // and sent in one batch after the loop, so every edited month is
                                // cleared before any new value is written.
                                TreeDM.ExecCommand("DELETE FROM t_nodeparam WHERE idnode = {0} and paramdenom = '{1}' and dateval={2} ; ", nodeid, paramdenom, MainVar.DateToDateFormat(monthStart));

                                if (boolUser)
                                {
                                    sql.AppendFormat("INSERT INTO t_nodeparam (idnode, paramdenom, paramval, dateval, idUser, dateval2) VALUES ({0}, '{5}', '{1}', {2}, {3}, {4}); "
                                        , nodeid
                                        , dr["paramval"] == null || dr["paramval"] == DBNull.Value ? string.Empty : MainVar.ToDot(dr["paramval"].ToString().Replace("'", "''"))
                                        , MainVar.DateToDateFormat(monthStart)
                                        , dr["idUser"] == null || dr["iduser"] == DBNull.Value ? MainVar.UserInfo.userId.ToString() : dr["idUser"].ToString()
                                        , MainVar.DateToDateTimeFormat(dateVal2)
                                        , paramdenom);
                                }
                                else
                                {
                                    sql.AppendFormat("INSERT INTO t_nodeparam (idnode, paramdenom, paramval, dateval) VALUES ({0}, '{3}', '{1}', {2}); "
                                    , nodeid
                                    , dr["paramval"] == null || dr["paramval"] == DBNull.Value ? string.Empty : MainVar.ToDot(dr["paramval"].ToString().Replace("'", "''"))
                                    , MainVar.DateToDateTimeFormat(monthStart)
                                    , paramdenom);
                                }

                                // When the edited month is the month shown by dtBeg, the visible
                                // col611 cell is refreshed so the grid matches what was saved.
                                if ((monthStart.Year == dtBeg.Value.Year) && (monthStart.Month == dtBeg.Value.Month) && (grdInput.Columns[e.ColumnIndex] == col611))
                                {
                                    grdInput.Rows[e.RowIndex].Cells["col611"].Value = dr["paramval"].ToString();
                                }
                            }
                            catch { }
                        }
                        // The batch is sent only if at least one insert was built, wrapped in
                        // MainVar.OraBegin and OraEnd.
                        if (sql.Length > 0)
                        {
                            TreeDM.ExecCommand("{0}{1}{2}", MainVar.OraBegin, sql.ToString(), MainVar.OraEnd);
                        }
                    }
                    #endregion
                }
            }
        }
        /// <summary>
        /// Returns the same fixed date on every call and reads no control.
        /// </summary>
        private DateTime getMinDt()
        {
            DateTime dt = new DateTime(2000, 1, 1);
            return dt;
        }

        /// <summary>
        /// Builds a yyyyMM month key, e.g. month 3 gives the year followed by 03, and a date value
        /// at midnight of dtBeg's day. It looks for the nearest REM ancestor of the selected node,
        /// falling back to RES, and stops if neither exists.
        /// </summary>
        private void btLoad_Click(object sender, EventArgs e)
        {

            #region ValTo61
            StringBuilder strQ = new StringBuilder();
            string mon = dtBeg.Value.Year.ToString() + (dtBeg.Value.Month < 10 ? "0" + dtBeg.Value.Month.ToString() : dtBeg.Value.Month.ToString());
            string dt = MainVar.DateToDateTimeFormatNoZone(dtBeg.Value.Date);
            ConfTreeNode resNode = GetResOBJNode((ConfTreeNode)Tree.SelectedNode, "REM");
            if (resNode == null) resNode = GetResOBJNode((ConfTreeNode)Tree.SelectedNode, "RES");
            if (resNode == null) return;
            numRES = TreeDM.GetStringNE("select paramval from t_nodeparam where idnode = {0} and paramdenom = 'ACC_RES_NUM' ", resNode.Name);
            // An empty ACC_RES_NUM is sent to billing as "0" rather than as an empty string.
            numRES = numRES == "" ? "0" : numRES;
            // Nodes of type nodeKTP under the selection come back as a comma-separated id list; an
            // empty list means nothing is loaded.
            string lstNodeTo = GetNodeListDown((ConfTreeNode)this.Tree.SelectedNode, nodeKTP);
            if (lstNodeTo == "") return;
            foreach (string nodeKUDT in lstNodeTo.Split(',').ToList())
            {
                strQ.Clear();
                double ev = 0;
                // The node's name is the key passed to billing for this node.
                string tar = TreeDM.GetStringNE("select nodename from t_conftree where idnode = {0} ", nodeKUDT);
                // Billing is queried with flag 0 for ACC_CONSUMP_F and 1 for ACC_CONSUMP_U. A
                // failed call leaves ev at 0, and that 0 is still written, replacing any earlier
                // value for the date.
                try { ev = GetValFromBilling(numRES, "0", tar, mon); }
                catch (Exception) { }
                // Delete then insert keeps exactly one value per node, parameter and date when
                // this is run again for the same month.
                TreeDM.ExecCommand("DELETE FROM t_nodeparam WHERE idnode = {0} and paramdenom = '{1}' and dateval={2} ; ", nodeKUDT, "ACC_CONSUMP_F", dt);
                TreeDM.ExecCommand("INSERT INTO t_nodeparam (idnode, paramdenom, paramval, dateval) VALUES ({0}, '{1}', '{2}', {3}); ", nodeKUDT, "ACC_CONSUMP_F", MainVar.ToDot(ev.ToString()), dt);

                ev = 0;
                try { ev = GetValFromBilling(numRES, "1", tar, mon); }
                catch (Exception) { }
                TreeDM.ExecCommand("DELETE FROM t_nodeparam WHERE idnode = {0} and paramdenom = '{1}' and dateval={2} ; ", nodeKUDT, "ACC_CONSUMP_U", dt);
                TreeDM.ExecCommand("INSERT INTO t_nodeparam (idnode, paramdenom, paramval, dateval) VALUES ({0}, '{1}', '{2}', {3}); ", nodeKUDT, "ACC_CONSUMP_U", MainVar.ToDot(ev.ToString()), dt);
            }

            #endregion
        }


        /// <summary>
        /// Like grdInput_Scroll, only horizontal offsets are copied to the two header grids.
        /// </summary>
        private void grdP_Scroll(object sender, ScrollEventArgs e)
        {
            if (e.ScrollOrientation == ScrollOrientation.HorizontalScroll)
            {
                grdPH.HorizontalScrollingOffset = grdP.HorizontalScrollingOffset;
                grdPH2.HorizontalScrollingOffset = grdP.HorizontalScrollingOffset;
            }
        }

        /// <summary>
        /// col700 and col800 are shown only when the grid's preferred width, less the vertical
        /// scrollbar width, reaches the visible width, that is when the columns overflow. This
        /// block does not read e, so it still runs when called with null arguments.
        /// </summary>
        private void grdP_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {
            try
            {
                grdPH.Columns["col700"].Visible = (grdP.PreferredSize.Width - SystemInformation.VerticalScrollBarWidth) >= grdP.Width;
                grdPH2.Columns["col800"].Visible = grdPH.Columns["col700"].Visible;
            }
            catch { }

            try
            {
                // grdPH2 matches grdP column for column; grdPH groups columns 0 to 3 one to one, 4
                // to 6 into PH[4], 7 and 8 into PH[5], and 9 to 12 into PH[6].
                grdPH2.Columns[e.Column.Index].Width =
                grdP.Columns[e.Column.Index].Width;
                // задам ширину колонок первого и второго 
                if (e.Column.Index < 4)
                {
                    grdPH.Columns[e.Column.Index].Width =
                        grdP.Columns[e.Column.Index].Width;
                    grdPH.HorizontalScrollingOffset = grdP.HorizontalScrollingOffset;
                    grdPH2.HorizontalScrollingOffset = grdP.HorizontalScrollingOffset;
                }
                else if (e.Column.Index == 4 || e.Column.Index == 5 || e.Column.Index == 6)
                {
                    grdPH.Columns[4].Width =
                        grdP.Columns[4].Width + grdP.Columns[5].Width + grdP.Columns[6].Width;
                    grdPH.HorizontalScrollingOffset = grdP.HorizontalScrollingOffset;
                    grdPH2.HorizontalScrollingOffset = grdP.HorizontalScrollingOffset;
                }
                else if (e.Column.Index == 7 || e.Column.Index == 8)
                {
                    grdPH.Columns[5].Width =
                        grdP.Columns[7].Width + grdP.Columns[8].Width;
                    grdPH.HorizontalScrollingOffset = grdP.HorizontalScrollingOffset;
                    grdPH2.HorizontalScrollingOffset = grdP.HorizontalScrollingOffset;
                }
                else if (e.Column.Index > 8)
                {
                    grdPH.Columns[6].Width =
                        grdP.Columns[9].Width + grdP.Columns[10].Width + grdP.Columns[11].Width + grdP.Columns[12].Width;
                    grdPH.HorizontalScrollingOffset = grdP.HorizontalScrollingOffset;
                    grdPH2.HorizontalScrollingOffset = grdP.HorizontalScrollingOffset;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Passing null makes e.Column throw in the second try of grdP_ColumnWidthChanged, so a
        /// resize only rechecks col700 and col800 visibility.
        /// </summary>
        private void tabZvitP_ClientSizeChanged(object sender, EventArgs e)
        {
            grdP_ColumnWidthChanged(null, null);
        }

        /// <summary>
        /// grdNDH matches grdND column for column; an index it lacks is ignored.
        /// </summary>
        private void grdND_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {
            try
            {
                grdNDH.Columns[e.Column.Index].Width = grdND.Columns[e.Column.Index].Width;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// grdNDH2 follows grdND2 the same way, and failures are ignored as well.
        /// </summary>
        private void grdND2_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {
            try
            {
                grdNDH2.Columns[e.Column.Index].Width = grdND2.Columns[e.Column.Index].Width;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Checked shows the detail panel panND, unchecked shows the summary panel panNDItog; only
        /// one of them is visible and it fills the space.
        /// </summary>
        private void cbDetail_CheckedChanged(object sender, EventArgs e)
        {
            if (cbDetail.Checked)
            {
                panNDItog.Visible = false;
                // Dock is set before the panel is shown, so it appears already filling the area.
                panND.Dock = DockStyle.Fill;
                panND.Visible = true;
            }
            else
            {
                panND.Visible = false;
                panNDItog.Dock = DockStyle.Fill;
                panNDItog.Visible = true;
            }

            // RefreshMenu runs after every switch, including the call made when the ND tab is
            // opened.
            RefreshMenu();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Managed components are released only on an explicit dispose, not from the finalizer
            // path; base.Dispose runs in both cases.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
