/*
 * Handles the buttons, context menus, tree selections and grid clicks of the analysis form. Most
 * clicks open a modal dialog, such as a legend, column options, the daily view, the log or
 * statistics, and then refresh the grid or reload data when the dialog returns OK. The composition
 * drill-down handlers replace listFiders with the ids of member feeders, push the previous set
 * onto listFidersHistory and fill listFiderDR, which the show-data menu reads later; btBack pops
 * that history. Handlers share the showBt flag and toggle btBack and btRemoteReq before calling
 * RefreshData or LoadTree. Grid cells carry an object array in Tag: item 0 is an id and item 1 is
 * a DateTime.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using ICSharpCode.SharpZipLib.Zip;
using MWControls;
using ARM.Common;
using ARM.ViewForms;
using ARM.Properties;
using System.Drawing.Imaging;

namespace ARM
{
    public partial class DataAnalysis2 : Form
    {
        /// <summary>
        /// Opens the color legend modally with the checkLocal dictionary; the grid is redrawn only
        /// when the legend closes with OK.
        /// </summary>
        private void btLegend_Click(object sender, EventArgs e) {
            Form f = new ARM.ViewForms.ColorLegend2(checkLocal,this);
            f.Owner = this;
            f.ShowDialog();
            if (f.DialogResult == DialogResult.OK) {
                RefreshGrid();
            }
        }

        /// <summary>
        /// Stores the caller's dictionary reference instead of copying its entries, so later
        /// changes the caller makes to it are visible to this form.
        /// </summary>
        public void InitCheckLocal(Dictionary<Color, bool> checkLocal) {
            this.checkLocal = checkLocal;
        }

        private void btnLegendMain_Click(object sender, EventArgs e)
        {
            // Works like btLegend_Click, but uses the analysis dictionary and passes the current
            // pictureBox1 image as a one-element array.
            Form f = new ARM.AnalysisColorLegend2(checkAnalysisLocal, this, new Image[1] { pictureBox1.Image });
            f.Owner = this;
            f.ShowDialog();
            if (f.DialogResult == DialogResult.OK)
            {
                RefreshGrid();
            }
        }
        
        public void InitCheckAnalysisLocal(Dictionary<Color, bool> checkAnalysisLocal)
        {
            this.checkAnalysisLocal = checkAnalysisLocal;
        }


        private void btnConf_Click(object sender, EventArgs e)
        {
            // The options dialog gets dm and the shared config instance; on OK the data are
            // reloaded through RefreshData, not just regridded.
            var conf = new ColumnOptions(dm, ARM.Config.Instance);
            if (conf.ShowDialog(this) == DialogResult.OK)
                RefreshData();
        }

        private void GrdGr30_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // Clicks on the header row or header column give an index of -1 and are ignored.
            if (e.RowIndex < 0 || e.ColumnIndex < 0) return;
            DataGridViewCell dC = GrdGr30.Rows[e.RowIndex].Cells[e.ColumnIndex];
            if (dC.Tag is Object[])
            {
                Object[] tg = dC.Tag as Object[];
                // The "1,2,3,4" default is overwritten at once by Tag item 2, so a double-click
                // needs a Tag with at least three items; a shorter array throws
                // IndexOutOfRangeException.
                string dr = "1,2,3,4";
                dr = tg[2].ToString();
                // The same date is passed as both start and end, so the daily view covers that
                // single day.
                ViewDailyGr_Lite v = new ViewDailyGr_Lite(dm,Convert.ToInt32(tg[0]), (DateTime)tg[1],(DateTime)tg[1], dr, useDataSources);
                v.ShowDialog(this);
            }
        }

        /// <summary>
        /// Builds two filters for LogForm from the current cell's Tag date and the current row's
        /// serial and idports cells; it does nothing when there is no current cell or the cell has
        /// no Tag array.
        /// </summary>
        void ShowLog(KryptonDataGridView grd)
        {
            DataGridViewCell dC = grd.CurrentCell;

            if(dC!=null && dC.Tag is Object[])
            {
                Object[] tg = dC.Tag as Object[];

                string serial = grd.CurrentRow.Cells["serial"].Value.ToString();
                string iports = grd.CurrentRow.Cells["idports"].Value.ToString();

                string appFilter = "";
                // An application condition with the constant 103 is added only when the row has a
                // non-empty port id.
                if (iports != "")
                    appFilter = string.Format("and l.idapp={0} ", 103);

                // The window runs from the Tag date to the same moment one day later. The serial
                // is matched anywhere in the message through LIKE with % on both sides, and its
                // single quotes are doubled so they stay inside the literal: O'1 becomes O''1.
                string query = string.Format(" DT>={0} and DT<={1} and l.Mes like '%{2}%' {3}", MainVar.DateToDateTimeFormat((DateTime)tg[1]), MainVar.DateToDateTimeFormat(((DateTime)tg[1]).AddDays(1)), serial.Replace("'", "''"), appFilter);
                // The port filter stays empty when the row has no port id; otherwise it uses the
                // same one-day window.
                string portQuery = iports == "" ? "" : string.Format(" DT>={0} and DT<={1} and l.idports={2}", MainVar.DateToDateTimeFormat((DateTime)tg[1]), MainVar.DateToDateTimeFormat(((DateTime)tg[1]).AddDays(1)), iports);

                LogForm lf = new LogForm(dm, query, portQuery);
                // The finally block disposes the log form even if ShowDialog throws.
                try
                {
                    lf.ShowDialog(this);
                }
                finally { lf.Dispose(); }
            }
        }

        /// <summary>
        /// Builds the Gr30 cell menu: the menu is cancelled when there is no current cell, and
        /// otherwise each item is shown or hidden to suit the cell.
        /// </summary>
        private void pmnGr30Cell_Opening(object sender, CancelEventArgs e)
        {
            DataGridViewCell dC = GrdGr30.CurrentCell;
            if (dC == null)
            {
                e.Cancel = true;
                return;
            }

            bool isRouteNode = false;
            // A row whose idTypeFider is "-2" is treated as a route node; a missing column or null
            // value throws here, is swallowed, and leaves the flag false.
            try
            {
                isRouteNode = GrdGr30.Rows[dC.RowIndex].Cells["idTypeFider"].Value.ToString() == "-2";
            }
            catch (Exception) { }

            bool containsRouteNode = false;
            try
            {
                // Scans every row for a route node; an exception on any row ends the scan and
                // keeps whatever was found before it.
                for (int i = 0; i < GrdGr30.RowCount; i++)
                {
                    if (GrdGr30.Rows[i].Cells["idTypeFider"].Value.ToString() == "-2")
                    {
                        containsRouteNode = true;
                        break;
                    }
                }
            }
            catch (Exception) { }

            // Composition items depend on route nodes. Data needs a tagged cell. Log, meter and
            // request-point items need a tagged cell that is not itself a route node.
            pmnGr30ShowSostav.Visible = isRouteNode;
            pmnGr30ShowAllSostav.Visible = containsRouteNode;
            pmnGr30ShowData.Visible = dC.Tag is Object[];
            pmnGr30ShowLog.Visible = (dC.Tag is Object[]) && !isRouteNode ;
            pmnGr30EditMeter.Visible = (dC.Tag is Object[]) && !isRouteNode;
            pmnGr30EditRequestPoint.Visible = (dC.Tag is Object[]) && !isRouteNode;
        }

        private void pmnGr30ShowData_Click(object sender, EventArgs e)
        {
            DataGridViewCell dC = GrdGr30.CurrentCell;
            if(dC != null && dC.Tag is Object[])
            {
                Object[] tg = dC.Tag as Object[];
                // All four dr values are the default; if a drill-down filled listFiderDR for this
                // id, the stored list replaces them, for example ["1","3"] gives "1,3".
                string dr = "1,2,3,4";

                if (listFiderDR.ContainsKey(tg[0].ToString()))
                {
                    try
                    {
                        dr = string.Join(",", listFiderDR[tg[0].ToString()].ToArray());
                    }
                    catch (Exception) {}
                }
                ViewDailyGr_Lite v = new ViewDailyGr_Lite(dm, Convert.ToInt32(tg[0]), (DateTime)tg[1],(DateTime)tg[1], dr, useDataSources);
                v.ShowDialog(this);
            }
        }

        private void pmnGr30ShowLog_Click(object sender, EventArgs e)
        {
            ShowLog(GrdGr30);
        }

        /// <summary>
        /// The autoread menu opens only on a cell whose Tag is an object array, because ShowLog
        /// depends on that Tag.
        /// </summary>
        private void pmnAutoreadCell_Opening(object sender, CancelEventArgs e)
        {
            DataGridViewCell dC = GrdAutoread.CurrentCell;
            if(dC == null || !(dC.Tag is Object[]))
                e.Cancel = true;
        }

        private void pmnAutoreadShowLog_Click(object sender, EventArgs e)
        {
            ShowLog(GrdAutoread);
        }

        private void chbOnlyActive_CheckedChanged(object sender, EventArgs e)
        {
            LoadTree();
        }

        private void sortBtn_BtnSortClickEvent(object sender, EventArgs e)
        {
            LoadTree();
        }

        private void nodeTypeSelect_CbbChangeIndexEvent(object sender, EventArgs e)
        {
            // PreparePanel runs before LoadTree so the panel matches the newly chosen node type
            // before the tree is rebuilt.
            PreparePanel();
            LoadTree();
        }

        private void TCTree_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Switching tabs hides the remote-request button and sets showBt before the tree is
            // reloaded.
            btRemoteReq.Visible = false;
            showBt = true;
            LoadTree();
        }

        private void ShowPortForm(string idPorts)
        {
        }

        private void ShowRegisterForm(string idPorts)
        {
        }

        private void pmnGr30Edit_Click(object sender, EventArgs e) {
        }

        private void pmnGr30EditMeter_Click(object sender, EventArgs e) {
        }

        /// <summary>
        /// Follows formula membership down through every level until it reaches feeders that have
        /// no formula, then shows those leaves in place of the current rows.
        /// </summary>
        private void pmnGr30ShowAllSostav_Click(object sender, EventArgs e)
        {
            int[] selRows = (from sc in GrdGr30.SelectedCells.Cast<DataGridViewCell>() select sc.RowIndex).Distinct().ToArray();

            string fidersIds = "";

            // Every grid row adds its id, not only the selected ones, giving a list such as "5,7".
            for (int r = 0; r < GrdGr30.RowCount; r++)
            {
                if (fidersIds != "")
                {
                    fidersIds += ",";
                }
                fidersIds += GrdGr30.Rows[r].Cells["idFiders"].Value.ToString();
            }

            if (fidersIds == "")
            {
                return;
            }

            listFiderDR.Clear();

            string sql = fidersIds;
            bool anyRoute = true;

            DataTable dtSubFiders;
            string newFiders;

            // Each pass takes the members of the current set's formulas, excluding the set itself,
            // plus those ids of the set that have no formula, grouped by (idfiders, dr) to drop
            // duplicates. If any new id still has a formula, the new ids become the next set and
            // the loop repeats. Otherwise it stops, leaving dtSubFiders with the last level.
            do
            {
                dtSubFiders = dm.ExecQry(@"select* from(select idfiders, dr from t_formula_member where idformula in (select idformula from t_fiders where idFiders in ({0})) and not idfiders in ({0}) union all select idfiders, dr from t_formula_member where idfiders in (select idfiders from t_fiders where idFiders in ({0}) and idformula is null)) as foo group by 1,2", sql);
                newFiders = String.Join(",", (from DataRow r in dtSubFiders.Rows select r["idfiders"].ToString()).ToArray().Distinct().ToArray());

                // With no members this returns with listFiderDR already cleared while listFiders,
                // the history and the buttons stay unchanged.
                if(newFiders == "")
                {
                    return;
                }
                if (dm.ExecQry(@"select idfiders from t_fiders where idFiders in ({0}) and idformula is not null", newFiders).Rows.Count > 0)
                {
                    sql = newFiders;
                }
                else
                {
                    anyRoute = false;
                }
            } while (anyRoute);
            // Collects the distinct dr values for each id; for example, rows (5,1), (5,2), (5,1)
            // give 5 → [1,2].
            foreach (DataRow dr in dtSubFiders.Rows)
            {
                List<String> l = new List<string>();
                if (!listFiderDR.ContainsKey(dr["idfiders"].ToString()))
                {
                    l.Add(dr["dr"].ToString());
                    listFiderDR.Add(dr["idfiders"].ToString(), l);
                }
                else
                {
                    l = listFiderDR[dr["idfiders"].ToString()];
                    if (!l.Contains(dr["dr"].ToString()))
                    {
                        l.Add(dr["dr"].ToString());
                    }
                }
            }

            // The current feeder set is pushed before listFiders is replaced, so btBack can
            // restore it.
            listFidersHistory.Add(GetFiders());

            btBack.Visible = true;
            btRemoteReq.Visible = true;
            showBt = true;
            listFiders = newFiders;
            RefreshData();
        }

        /// <summary>
        /// Goes down one level only: it takes the members of the formulas of the selected rows'
        /// feeders and excludes those feeders themselves.
        /// </summary>
        private void pmnGr30ShowSostav_Click(object sender, EventArgs e)
        {
            // Several selected cells in one row count once, because Distinct is applied to the row
            // indexes.
            int[] selRows = (from sc in GrdGr30.SelectedCells.Cast<DataGridViewCell>() select sc.RowIndex).Distinct().ToArray();

            string fidersIds = "";

            foreach (var r in selRows)
            {
                if (fidersIds != "")
                {
                    fidersIds += ",";
                }
                fidersIds += GrdGr30.Rows[r].Cells["idFiders"].Value.ToString();
            }

            if (fidersIds == "")
            {
                return;
            }

            listFiderDR.Clear();

            string sql = fidersIds;

            DataTable dtSubFiders = dm.ExecQry(@"select idfiders, dr from t_formula_member where idformula in (select idformula from t_fiders where idFiders in ({0})) and not idfiders in ({0})", sql);
            string newFiders = String.Join(",", (from DataRow r in dtSubFiders.Rows select r["idfiders"].ToString()).ToArray().Distinct().ToArray());

            if (newFiders == "")
            {
                return;
            }

            foreach (DataRow dr in dtSubFiders.Rows)
            {
                List<String> l = new List<string>();
                if (!listFiderDR.ContainsKey(dr["idfiders"].ToString()))
                {
                    l.Add(dr["dr"].ToString());
                    listFiderDR.Add(dr["idfiders"].ToString(), l);
                }
                else
                {
                    l = listFiderDR[dr["idfiders"].ToString()];
                    if (!l.Contains(dr["dr"].ToString()))
                    {
                        l.Add(dr["dr"].ToString());
                    }
                }

            }

            listFidersHistory.Add(GetFiders());

            btBack.Visible = true;
            btRemoteReq.Visible = true;
            showBt = true;
            listFiders = newFiders;
            RefreshData();
        }

        private void btBack_Click(object sender, EventArgs e)
        {
            // Does nothing when there is no history. Otherwise it restores the last pushed set and
            // removes it, so repeated clicks walk back one level each.
            if (listFidersHistory.Count == 0)
            {
                return;
            }

            listFiders = listFidersHistory[listFidersHistory.Count - 1];
            listFidersHistory.RemoveAt(listFidersHistory.Count - 1);

            // Back and remote-request buttons stay visible only while older levels remain; showBt
            // is false after going back.
            btBack.Visible = listFidersHistory.Count > 0;
            btRemoteReq.Visible = btBack.Visible;
            showBt = false;
            RefreshData();
        }

        private void cbScript_CheckedChanged(object sender, EventArgs e)
        {
            // The event-detail rows are rebuilt only while needFilterRefresh is set.
            if (needFilterRefresh)
            {
                ShowEventDetRows();
            }
        }

        private void btRemoteReq_Click(object sender, EventArgs e)
        {
            // Выполняем запрос данных по удаленному сбору
            try
            {
                // Without a main form there is no MDI parent for the requester, so the method
                // returns.
                if (MainVar.mainForm == null){
                    return;
                }

                List<Int32> lstPorts = new List<Int32>();
                List<Int32> lstFiders = new List<Int32>();
                lstPort.Clear();
                lstFider.Clear();

                KryptonDataGridView grd = null;

                // The grid is chosen by the current tab; any other tab leaves grd null, and the
                // exception on the next line is reported by the catch below.
                switch (GetTabIndex)
                {
                    case TabType.Gr:
                        grd = GrdGr;
                        break;
                    case TabType.Gr30:
                        grd = GrdGr30;
                        break;
                    case TabType.Autoread:
                        grd = GrdAutoread;
                        break;
                    case TabType.LastAutoread:
                        grd = GrdLastAutoread;
                        break;
                }

                int portIndex = grd.Columns["idports"].Index;
                int fiderIndex = grd.Columns["idfiders"].Index;

                // Only visible rows count, so rows hidden by filters are not requested. Ids are
                // parsed as integers and each is added once; a null or non-numeric value throws to
                // the catch.
                for (int r = 0; r < grd.RowCount; r++)
                {
                    if (grd.Rows[r].Visible)
                    {
                        if (!lstPort.Contains(int.Parse(grd.Rows[r].Cells[portIndex].Value.ToString())))
                        {
                            lstPort.Add(int.Parse(grd.Rows[r].Cells[portIndex].Value.ToString()));
                        }
                        if (!lstFider.Contains(int.Parse(grd.Rows[r].Cells[fiderIndex].Value.ToString())))
                        {
                            lstFider.Add(int.Parse(grd.Rows[r].Cells[fiderIndex].Value.ToString()));
                        }
                    }
                }

                // The local lists become references to the lstPort and lstFider fields, which the
                // next click clears and refills.
                lstPorts = lstPort;
                lstFiders = lstFider;

                // The requester opens without blocking, as an MDI child of the main form, tagged
                // "RR".
                RemoteRequester ch2 = new RemoteRequester(lstPorts, lstFiders)
                {
                    MdiParent = MainVar.mainForm,
                    Tag = "RR"
                };
                ch2.Show();
            }
            catch (Exception ex)
            {
                Err.ShowError(CommonResource.cError, CommonResource.mErrRemoteReqInit, ex.ToString());
            }
        }

        private void TreePorts_AfterSelect(object sender, TreeViewEventArgs e)
        {
            btRemoteReq.Visible = false;
        }

        private void SortingColumns(object sender, DataGridViewCellMouseEventArgs e)
        {
            // Custom sorting applies only on the Gr30 and Autoread tabs, and only to the five
            // columns named below.
            if (GetTabIndex == TabType.Gr30 || GetTabIndex == TabType.Autoread)
            {
                KryptonDataGridView grv = (KryptonDataGridView)sender;

                bool sorted = false;

                string colname = grv.Columns[e.ColumnIndex].Name;
                if (colname == "Res" || colname == "objectGroup" || colname == "object" || colname == "shina" || colname == "nameobject") { sorted = true; }

                if (sorted)
                {
                    grv.Columns[e.ColumnIndex].SortMode = DataGridViewColumnSortMode.Automatic;

                    // Clicking the same column again flips the direction; a different column keeps
                    // the current direction. For example, clicking column 3 when newSortColumn is
                    // 3 and the direction is Ascending sorts it Descending.
                    if (e.ColumnIndex == newSortColumn)
                    {
                        if (newColumnDirection == ListSortDirection.Ascending) { newColumnDirection = ListSortDirection.Descending; }
                        else { newColumnDirection = ListSortDirection.Ascending; }
                    }

                    newSortColumn = e.ColumnIndex;

                    switch (newColumnDirection)
                    {
                        case ListSortDirection.Ascending:
                            grv.Sort(grv.Columns[newSortColumn], ListSortDirection.Ascending);
                            break;
                        case ListSortDirection.Descending:
                            grv.Sort(grv.Columns[newSortColumn], ListSortDirection.Descending);
                            break;
                    }
                }
            }
        }

        private void btnStat_Click(object sender, EventArgs e)
        {
            KryptonDataGridView grd = null;

            switch (GetTabIndex)
            {
                case TabType.Gr:
                    grd = GrdGr;
                    break;
                case TabType.Gr30:
                    grd = GrdGr30;
                    break;
                case TabType.Autoread:
                    grd = GrdAutoread;
                    break;
                case TabType.LastAutoread:
                    grd = GrdLastAutoread;
                    break;
            }

            // Statistics get the current tab's grid, the tab as an integer and the filter dates; a
            // tab not listed above passes a null grid.
            Form f = new ARM.Common.Statistic(grd, (int)GetTabIndex, dtStartfilt, dtEndfilt);
            f.Owner = this;
            f.ShowDialog();
        }

        private void TreeFiders_AfterSelect(object sender, EventArgs e)
        {
            // Selecting a tree node resets the drill-down: listFiders is emptied, the history is
            // cleared and the back and remote-request buttons are hidden.
            ViewTreeNode selectedTreeNode = (ViewTreeNode)TreeFiders.SelectedNode;
            if (selectedTreeNode != null)
            {
                listFiders = "";
                listFidersHistory.Clear();
                btBack.Visible = false;
                btRemoteReq.Visible = false;
                // CALCDATA and CDDIR nodes turn showBt off; every other node type turns it on.
                if(selectedTreeNode.TypeDenom == "CALCDATA" || selectedTreeNode.TypeDenom == "CDDIR")
                {
                    showBt = false;
                }
                else
                {
                    showBt = true;
                }

                // Nodes other than FIDER, CALCDATA or SHINA cannot stay in a multi-selection: the
                // selection is cleared, only this node is selected again, and the method returns.
                if (selectedTreeNode.TypeDenom != "FIDER" && selectedTreeNode.TypeDenom != "CALCDATA" && selectedTreeNode.TypeDenom != "SHINA")
                {
                    TreeFiders.ClearSelNodes();
                    TreeFiders.SelectNode(TreeFiders.SelectedNode, false);
                    return;
                }
                if (TreeFiders.SelNodes != null)
                {
                    // The count is read once before the loop, and each removal breaks out of the
                    // foreach, so the SelNodes dictionary is not changed while it is being
                    // enumerated.
                    for (int i = TreeFiders.SelNodes.Count, j = 0; j < i; j++)
                    {
                        foreach (MWTreeNodeWrapper n in TreeFiders.SelNodes.Values)
                        {
                            if (selectedTreeNode.TypeDenom != "FIDER" && selectedTreeNode.TypeDenom != "CALCDATA" && selectedTreeNode.TypeDenom != "SHINA")
                            {
                                MWTreeNodeWrapper.Deselect(n);
                                TreeFiders.LowlightNode(n.Node);
                                TreeFiders.SelNodes.Remove(n.Node.GetHashCode());
                                break;
                            }
                        }
                    }
                }
            }
        }

        private void TreePorts_AfterSelect(object sender, EventArgs e)
        {
            // This overload takes plain EventArgs and, like the TreeViewEventArgs overload, only
            // hides the remote-request button.
            btRemoteReq.Visible = false;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Designer components are disposed only on an explicit Dispose and not during
            // finalization; the base form is disposed in both cases.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
