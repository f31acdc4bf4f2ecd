/*
 * Exports report grids to a spreadsheet built from a template, and handles the report form's UI
 * events. Each export method follows the same flow: get the table-document instance, resolve the
 * template path, show the shared waitForm, create the document, write heading cells, copy the
 * grid's visible cells into a 2D array, format and border rows, write the array at a fixed start
 * row, then show and release the document. The event handlers run the refresh that matches the
 * active tab, align the two date pickers to month or year boundaries, and keep the header grids
 * grdZH and grdZH2 in step with grdZ's scroll position and column widths. Double-clicking col113
 * loads a node parameter's dated history, lets the user edit it in a dialog, then deletes that
 * date range and re-inserts the edited rows as one batched command.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using PelleLia;

namespace ARM
{
    public partial class AccZvitBForm : Form
    {
        /// <summary>
        /// Выгрузка в excel дата-грид с шапками - для обычных отчетов
        /// </summary>
        public void ToExcelLocal2(DataGridView grd0, DataGridView grd1, DataGridView grd2, DataGridView grd3, string NameFile)
        {
            // Any exception thrown while building the document is caught below and shown in a
            // message box with its Message and Source.
            try
            {
                // GetInstance returns null when no table editor can be obtained; the method then
                // reports the error and stops before any file lookup.
                Office.ATableDocument sDoc = Office.ATableDocument.GetInstance();
                if (sDoc == null)
                {
                    Err.ShowError(Properties.CommonResource.cError + "!", Properties.CommonResource.mTableEditorErr);
                    return;
                }

                // The template is looked for first with the extension from GetDefaultTemplateExtX,
                // then with the one from GetDefaultTemplateExt. For NameFile "X" that is
                // Reports\Templates\X.<extX>, then X.<ext>. Only the last path tried appears in
                // the not-found message.
                string TempPath = Application.StartupPath + "\\Reports\\Templates\\" + NameFile + "." + sDoc.GetDefaultTemplateExtX();
                if (!File.Exists(TempPath))
                {
                    TempPath = Application.StartupPath + "\\Reports\\Templates\\" + NameFile + "." + sDoc.GetDefaultTemplateExt();
                    if (!File.Exists(TempPath))
                    {
                        MessageBox.Show(Properties.CommonResource.mReportNotFound + TempPath);
                        return;
                    }
                }
                // waitForm is a form-level field shared by every export method; it is created once
                // with marquee style and reused by later exports.
                if (waitForm == null)
                {
                    waitForm = new DoWait(null, null, Properties.CommonResource.lbMessage + "...");
                    waitForm.FormStyle = DoWait.Style.Marquee;
                }
                waitForm.Busy();
                // Every SetCellValue, format and border call that follows writes into the document
                // created here from the template.
                sDoc.Create(TempPath, 1);

                // The visible-column count sets the array width and the right edge of the range
                // written to the sheet.
                int allCells = grd0.Columns.Cast<DataGridViewColumn>().Count(c => c.Visible);

                // The node name is looked up by the id stored in grdInput.Tag and placed in the
                // heading at row 2, column 1.
                string sNameNode = TreeDM.GetStringNE("select nodename from t_conftree where idnode = {0}", grdInput.Tag.ToString());

                sDoc.SetCellValue(2, 1, sNameNode);
                // The period heading names only dtBeg's month and year; dtEnd is not used in this
                // report.
                string sPeriod = Properties.CommonResource.lblOf + " " + MainVar.GetMonthName(dtBeg.Value.Month) + "  " + dtBeg.Value.Year.ToString() + " " + Properties.CommonResource.cYear2;
                sDoc.SetCellValue(3, 1, sPeriod);
                sDoc.SetCellValue(6, 7, grdInputH2.Columns["col206"].HeaderText);

                // The array height is RowCount, which counts hidden rows too, while its width
                // counts only visible columns.
                object[,] aData = new object[grd0.RowCount, allCells];
                for (int i = 0; i < grd0.RowCount; i++)
                {
                    for (int j = 0; j < grd0.Columns.Count; j++)
                    {
                        if ((grd0.Columns[j].Visible))
                        {
                            // k is the number of visible columns before j, which maps a grid
                            // column to a packed array column. With columns 0, 1 and 3 visible and
                            // 2 hidden, j=3 gives k=2.
                            int k = grd0.Columns.Cast<DataGridViewColumn>().Take(j).Count(c => c.Visible);
                            try
                            {
                                // ToString throws on a null cell value; the catch then stores the
                                // raw value, so that array cell stays empty.
                                string s = grd0.Rows[i].Cells[j].Value.ToString();
                                // From grid column index 2 onward every dot becomes a comma, so
                                // "12.5" is written as "12,5"; the first two columns are copied as
                                // they are.
                                if (j > 1)
                                    s = s.Replace('.', ',');
                                aData[i, k] = s;
                            }
                            catch
                            {
                                aData[i, k] = grd0.Rows[i].Cells[j].Value;
                            }
                        }
                    }
                }

                // Sheet rows 1 through RowCount+3 get text format across all grid columns, hidden
                // ones included. Each row then gets a border out to column endj, which ends equal
                // to Columns.Count.
                for (int i = 1; i < grd0.RowCount + 4; i++)
                {
                    int endj = 0;

                    for (int j = 1; j < grd0.Columns.Count + 1; j++)
                    {
                        sDoc.SetCellTextFormat(i, j);
                        endj = j;
                    }
                    //и делаем границы
                    sDoc.SetRangeBorder(i, endj, 1);
                }

                //Добавляем наш массив в положенную ему область..
                sDoc.SetRangeValue(9, 1, 9 + grd0.Rows.GetRowCount(DataGridViewElementStates.Visible) - 1, 1 + allCells - 1, aData);
                // The wait indicator is cleared before the document is shown to the user.
                waitForm.NotBusy();
                sDoc.Show();
                sDoc.Release();
            }
            catch (Exception e)
            {
                waitForm.NotBusy();
                MessageBox.Show(Properties.CommonResource.cError + ": " + e.Message + " " + Properties.CommonResource.cLine + ": " + e.Source, Properties.CommonResource.cError);
            }
        }
        
        /// <summary>
        /// Exports only grd3. Its heading lists the checked content options, the selected node and
        /// the dtBeg–dtEnd period.
        /// </summary>
        public void ToExcelLocal3(DataGridView grd1, DataGridView grd2, DataGridView grd3, string NameFile)
        {
            string AppendTexT = "";
            // Each checked box appends a label that ends with a comma; the TrimEnd below drops the
            // last comma. With cbAct and cbPlomb checked the result is " Актів технічної
            // перевірки, Пломб". With none checked it stays empty.
            if (cbAct.Checked == true)
                AppendTexT = " Актів технічної перевірки,";
            if (cbFoto.Checked == true)
                AppendTexT += " Фото складових вузла,";
            if (cbPlomb.Checked == true)
                AppendTexT += " Пломб,";

            AppendTexT = AppendTexT.TrimEnd(',');

            // The period text uses the short-date form of both pickers in the current culture.
            string sPeriod = Properties.CommonResource.lblOf + " " + Properties.CommonResource.cbPeriod + " " + Properties.CommonResource.lblFrom + " " + dtBeg.Value.ToShortDateString() + " " + Properties.CommonResource.lblTo + " " + dtEnd.Value.ToShortDateString();
            try
            {
                Office.ATableDocument sDoc = Office.ATableDocument.GetInstance();
                if (sDoc == null)
                {
                    Err.ShowError(Properties.CommonResource.cError + "!", Properties.CommonResource.mTableEditorErr);
                    return;
                }

                string TempPath = Application.StartupPath + "\\Reports\\Templates\\" + NameFile + "." + sDoc.GetDefaultTemplateExtX();
                if (!File.Exists(TempPath))
                {
                    TempPath = Application.StartupPath + "\\Reports\\Templates\\" + NameFile + "." + sDoc.GetDefaultTemplateExt();
                    if (!File.Exists(TempPath))
                    {
                        MessageBox.Show(Properties.CommonResource.mReportNotFound + TempPath);
                        return;
                    }
                }
                if (waitForm == null)
                {
                    waitForm = new DoWait(null, null, Properties.CommonResource.lbMessage + "...");
                    waitForm.FormStyle = DoWait.Style.Marquee;
                }
                waitForm.Busy();
                sDoc.Create(TempPath, 1);

                int allCells1 = grd1.Columns.Cast<DataGridViewColumn>().Count(c => c.Visible);

                int allCells2 = grd2.Columns.Cast<DataGridViewColumn>().Count(c => c.Visible);

                int allCells3 = grd3.Columns.Cast<DataGridViewColumn>().Count(c => c.Visible);

                // Rows 2, 3 and 4 of the template receive the option list, the current tree node's
                // text and the period.
                sDoc.SetCellValue(2, 1, AppendTexT);
                sDoc.SetCellValue(3, 1, curNode.Text);
                sDoc.SetCellValue(4, 1, sPeriod);

                object[,] aData = new object[grd3.RowCount, allCells3];
                for (int i = 0; i < grd3.RowCount; i++)
                {
                    for (int j = 0; j < grd3.Columns.Count; j++)
                    {
                        if ((grd3.Columns[j].Visible))
                        {
                            int k = grd3.Columns.Cast<DataGridViewColumn>().Take(j).Count(c => c.Visible);
                            try
                            {
                                string s = grd3.Rows[i].Cells[j].Value.ToString();
                                // Grid columns 6, 8, 11 and 12 are copied unchanged. Every other
                                // column has dots turned into commas, so "3.75" becomes "3,75".
                                switch (j)
                                {
                                    case 6:
                                        break;
                                    case 8:
                                        break;
                                    case 11:
                                        break;
                                    case 12: break;
                                    default:
                                        s = s.Replace('.', ',');
                                        break;
                                }
                                aData[i, k] = s;
                            }
                            catch
                            {
                                aData[i, k] = grd3.Rows[i].Cells[j].Value;
                            }
                        }
                    }
                }

                // The loop runs i from 1 to RowCount+4, and borders go on row i+5, which covers
                // sheet rows 6 through RowCount+9 around the data that starts at row 9.
                for (int i = 1; i < grd3.RowCount + 5; i++)
                {
                    int endj = 0;

                    for (int j = 1; j < grd3.Columns.Count + 1; j++)
                    {
                        sDoc.SetCellTextFormat(i, j);
                        endj = j;
                    }
                    //и делаем границы
                    sDoc.SetRangeBorder(i+5, endj, 1);
                }

                //Добавляем наш массив в положенную ему область..
                sDoc.SetRangeValue(9, 1, 9 + grd3.Rows.GetRowCount(DataGridViewElementStates.Visible) - 1, 1 + allCells3 - 1, aData);

                waitForm.NotBusy();
                sDoc.Show();
                sDoc.Release();
            }
            catch (Exception e)
            {
                waitForm.NotBusy();
                MessageBox.Show(Properties.CommonResource.cError + ": " + e.Message + " " + Properties.CommonResource.cLine + ": " + e.Source, Properties.CommonResource.cError);
            }
        }

        /// <summary>
        /// Exports grd1 with an "as of today" heading in row 3. Rows whose key columns are empty
        /// are highlighted yellow.
        /// </summary>
        public void ToExcelLocal4(DataGridView grd1, string NameFile)
        {
            // The heading carries the current date in the short-date form of the current culture.
            string AppendTexT = "станом на  " + DateTime.Now.ToShortDateString();

            try
            {
                Office.ATableDocument sDoc = Office.ATableDocument.GetInstance();
                if (sDoc == null)
                {
                    Err.ShowError(Properties.CommonResource.cError + "!", Properties.CommonResource.mTableEditorErr);
                    return;
                }

                string TempPath = Application.StartupPath + "\\Reports\\Templates\\" + NameFile + "." + sDoc.GetDefaultTemplateExtX();
                if (!File.Exists(TempPath))
                {
                    TempPath = Application.StartupPath + "\\Reports\\Templates\\" + NameFile + "." + sDoc.GetDefaultTemplateExt();
                    if (!File.Exists(TempPath))
                    {
                        MessageBox.Show(Properties.CommonResource.mReportNotFound + TempPath);
                        return;
                    }
                }
                if (waitForm == null)
                {
                    waitForm = new DoWait(null, null, Properties.CommonResource.lbMessage + "...");
                    waitForm.FormStyle = DoWait.Style.Marquee;
                }
                waitForm.Busy();
                sDoc.Create(TempPath, 1);

                sDoc.SetCellValue(3, 1, AppendTexT);

                int allCells1 = grd1.Columns.Cast<DataGridViewColumn>().Count(c => c.Visible);

                object[,] aData = new object[grd1.RowCount, allCells1];
                for (int i = 0; i < grd1.RowCount; i++)
                {
                    for (int j = 0; j < grd1.Columns.Count; j++)
                    {
                        if ((grd1.Columns[j].Visible))
                        {
                            int k = grd1.Columns.Cast<DataGridViewColumn>().Take(j).Count(c => c.Visible);
                            try
                            {
                                string s = grd1.Rows[i].Cells[j].Value.ToString();

                                aData[i, k] = s;
                            }
                            catch
                            {
                                aData[i, k] = grd1.Rows[i].Cells[j].Value;
                            }
                        }
                    }
                }

                // Formatting runs over sheet rows 1 to RowCount+3, while borders go on row i+4,
                // that is rows 5 through RowCount+7.
                for (int i = 1; i < grd1.RowCount + 4; i++)
                {
                    int endj = 0;
                    for (int j = 1; j < grd1.Columns.Count + 1; j++)
                    {
                        sDoc.SetCellTextFormat(i, j);
                        endj = j;
                    }
                    //и делаем границы
                    sDoc.SetRangeBorder(i + 4, endj, 1);

                    try
                    {
                        // Array row i is written to sheet row 8+i, so when packed columns 1–4 of
                        // that row are all null, the matching sheet row is coloured across all
                        // grid columns. For i at or past the array height, or with fewer than five
                        // visible columns, the index throws and the empty catch skips the
                        // colouring.
                        if (aData[i, 1] == null && aData[i, 2] == null && aData[i, 3] == null && aData[i, 4] == null)
                        {
                            for (int j = 1; j < grd1.Columns.Count + 1; j++)
                            {
                                sDoc.SetCellColor(i+8, j, Color.Yellow);
                            }
                        }
                            
                    }
                    catch (Exception)
                    {

                    }
                    
                }

                //Добавляем наш массив в положенную ему область..
                sDoc.SetRangeValue(8, 1, 8 + grd1.Rows.GetRowCount(DataGridViewElementStates.Visible) - 1, 1 + allCells1 - 1, aData);

                waitForm.NotBusy();
                sDoc.Show();
                sDoc.Release();
            }
            catch (Exception e)
            {
                MessageBox.Show(Properties.CommonResource.cError + ": " + e.Message + " " + Properties.CommonResource.cLine + ": " + e.Source, Properties.CommonResource.cError);
            }
        }

        /// <summary>
        /// Exports grd2 with the same "as of today" heading and row-8 data start as ToExcelLocal4,
        /// but shows no wait indicator.
        /// </summary>
        public void ToExcelLocal4_Itog(DataGridView grd2,  string NameFile)
        {
            string AppendTexT = "станом на  " + DateTime.Now.ToShortDateString();

            try
            {
                Office.ATableDocument sDoc = Office.ATableDocument.GetInstance();
                if (sDoc == null)
                {
                    Err.ShowError(Properties.CommonResource.cError + "!", Properties.CommonResource.mTableEditorErr);
                    return;
                }

                string TempPath = Application.StartupPath + "\\Reports\\Templates\\" + NameFile + "." + sDoc.GetDefaultTemplateExtX();
                if (!File.Exists(TempPath))
                {
                    TempPath = Application.StartupPath + "\\Reports\\Templates\\" + NameFile + "." + sDoc.GetDefaultTemplateExt();
                    if (!File.Exists(TempPath))
                    {
                        MessageBox.Show(Properties.CommonResource.mReportNotFound + TempPath);
                        return;
                    }
                }
                sDoc.Create(TempPath, 1);

                sDoc.SetCellValue(3, 1, AppendTexT);

                int allCells2 = grd2.Columns.Cast<DataGridViewColumn>().Count(c => c.Visible);

                object[,] aData = new object[grd2.RowCount, allCells2];

                sDoc.SetCellValue(3, 1, AppendTexT);

                // Unlike the other exports, each value is stored at the grid column index j itself
                // rather than at a packed visible-column index.
                for (int i = 0; i < grd2.RowCount; i++)
                {
                    for (int j = 0; j < grd2.Columns.Count; j++)
                    {
                        if ((grd2.Columns[j].Visible))
                        {
                            try
                            {
                                string s = grd2.Rows[i].Cells[j].Value.ToString();
                                aData[i, j] = s;
                            }
                            catch
                            {
                                aData[i, j] = grd2.Rows[i].Cells[j].Value;
                            }
                        }
                    }
                }

                // Text format covers sheet rows 1 to RowCount+3; borders go on rows 5 through
                // RowCount+7.
                for (int i = 1; i < grd2.RowCount + 4; i++)
                {
                    int endj = 0;

                    for (int j = 1; j < grd2.Columns.Count + 1; j++)
                    {
                        sDoc.SetCellTextFormat(i, j);
                        endj = j;
                    }
                    //и делаем границы
                    sDoc.SetRangeBorder(i + 4, endj, 1);
                }

                //Добавляем наш массив в положенную ему область..
                sDoc.SetRangeValue(8, 1, 8 + grd2.Rows.GetRowCount(DataGridViewElementStates.Visible) - 1, 1 + allCells2 - 1, aData);
  
                sDoc.Show();
                sDoc.Release();
            }
            catch (Exception e)
            {
                MessageBox.Show(Properties.CommonResource.cError + ": " + e.Message + " " + Properties.CommonResource.cLine + ": " + e.Source, Properties.CommonResource.cError);
            }
        }

        /// <summary>
        /// Opens the history dialog for the selected tree node. With no selection it passes id -1
        /// and type 1.
        /// </summary>
        private void pmnDataHistory_Click(object sender, EventArgs e)
        {
            ConfTreeNode curNode = (ConfTreeNode)Tree.SelectedNode;
            using (HistoryDataF f = new HistoryDataF(TreeDM, (curNode == null ? -1 : curNode.IdReal), (curNode == null ? 1 : curNode.EType)))
            {
                f.ShowDialog();
            }
        }

        /// <summary>
        /// Each tab that has its own refresh is checked in turn; on the ND tab, cbDetail chooses
        /// the detailed or the summary variant. The menu is refreshed afterwards whichever tab is
        /// active.
        /// </summary>
        private void btExec_Click(object sender, EventArgs e)
        {
            if (TCZ.SelectedPage == tabZvitB)
            {
                RefreshGrid();
            }
            if (TCZ.SelectedPage == tabZvitI)
            {
                RefreshGridInput();
            }
            if (TCZ.SelectedPage == tabZvitP)
            {
                RefreshGridPerelik();
            }
            if (TCZ.SelectedPage == tabZvitND)
            {
                if (cbDetail.Checked == true)
                    RefreshGridNoDataDetail();
                else
                    RefreshGridNoData();
            }
            RefreshMenu();
        }

        /// <summary>
        /// After the dates are realigned, the day-shift buttons are enabled only on tabs B and P;
        /// any other tab forces the date-type combo back to index 0. Setting SelectedIndex
        /// re-enters this handler only when the index actually changes, and the second pass finds
        /// it already 0.
        /// </summary>
        private void cbTypeDt_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                localAdjustTD();

                if (TCZ.SelectedPage == tabZvitB || TCZ.SelectedPage == tabZvitP)
                {
                    btDelDayB.Enabled = btAddDayB.Enabled = btDelDayE.Enabled = btAddDayE.Enabled = true;
                }
                else
                {
                    cbTypeDt.SelectedIndex = 0;
                    btDelDayB.Enabled = btAddDayB.Enabled = btDelDayE.Enabled = btAddDayE.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                Err.ShowError(Properties.CommonResource.cError, Properties.CommonResource.cError, ex.ToString());
            }
        }

        /// <summary>
        /// Both pickers share the dtBeg_ValueChanged handler. It is detached here so the
        /// assignments below cannot rewrite dtEnd in between, and it is reattached afterwards.
        /// </summary>
        private void localAdjustTD()
        {
            dtBeg.ValueChanged -= new EventHandler(dtBeg_ValueChanged);
            dtEnd.ValueChanged -= new EventHandler(dtBeg_ValueChanged);
            // On the P tab the range becomes the whole calendar year of dtBeg, so any day in March
            // gives 1 January to 31 December of that year.
            if (TCZ.SelectedPage == tabZvitP)
            {
                dtBeg.Value = new DateTime(dtBeg.Value.Year, 1, 1);
                dtEnd.Value = new DateTime(dtBeg.Value.Year, 1, 1).AddYears(1).AddDays(-1);
            }
            else
            {
                // On other tabs dtBeg moves to the first day of its month and dtEnd to the last
                // day of its own month. For example, any April day in dtEnd becomes the 30th.
                dtBeg.Value = new DateTime(dtBeg.Value.Year, dtBeg.Value.Month, 1);
                dtEnd.Value = new DateTime(dtEnd.Value.Year, dtEnd.Value.Month, 1).AddMonths(1).AddDays(-1);
            }
            dtBeg.ValueChanged += new EventHandler(dtBeg_ValueChanged);
            dtEnd.ValueChanged += new EventHandler(dtBeg_ValueChanged);
        }

        /// <summary>
        /// On the input tab, a change to either picker sets dtEnd to one month after dtBeg minus a
        /// day. dtBeg on the 1st of May gives 31 May; dtBeg on the 10th gives the 9th of the next
        /// month.
        /// </summary>
        private void dtBeg_ValueChanged(object sender, EventArgs e)
        {
            if (TCZ.SelectedPage == tabZvitI)
            {
                dtEnd.Value = dtBeg.Value.AddMonths(1).AddDays(-1);
            }
        }

        /// <summary>
        /// Only horizontal scrolling is mirrored, so the two header grids stay aligned with grdZ's
        /// columns.
        /// </summary>
        private void grdZ_Scroll(object sender, ScrollEventArgs e)
        {
            if (e.ScrollOrientation == ScrollOrientation.HorizontalScroll)
            {
                grdZH.HorizontalScrollingOffset = grdZ.HorizontalScrollingOffset;
                grdZH2.HorizontalScrollingOffset = grdZ.HorizontalScrollingOffset;
            }
        }

        /// <summary>
        /// grdZH2 mirrors grdZ column for column. grdZH has single columns spanning grdZ columns
        /// 5+6 and 10+11, so its indexes shift: 0–4 match, 7–9 map to index minus 1, and 12 and up
        /// map to index minus 2. For example, grdZ column 8 maps to grdZH column 7, and column 13
        /// maps to 11.
        /// </summary>
        private void grdZ_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {
            try
            {
                // This runs before the branches below, so grdZH2 follows every width change; the
                // empty catch ignores any change whose index a header grid does not have.
                grdZH2.Columns[e.Column.Index].Width = grdZ.Columns[e.Column.Index].Width;

                //Получ с 6 и 7 колонок. Внутренняя шапка меньше
                if (e.Column.Index == 5 || e.Column.Index == 6)
                {
                    grdZH.Columns[5].Width = grdZ.Columns[5].Width + grdZ.Columns[6].Width;
                    grdZH.HorizontalScrollingOffset = grdZ.HorizontalScrollingOffset;
                    grdZH2.HorizontalScrollingOffset = grdZ.HorizontalScrollingOffset;
                    return;
                }
                //Получ с 11 и 12 колонок. Внутренняя шапка меньше
                if (e.Column.Index == 10 || e.Column.Index == 11)
                {
                    grdZH.Columns[9].Width = grdZ.Columns[10].Width + grdZ.Columns[11].Width;
                    grdZH.HorizontalScrollingOffset = grdZ.HorizontalScrollingOffset;
                    grdZH2.HorizontalScrollingOffset = grdZ.HorizontalScrollingOffset;
                    return;
                }
                //С 0-5 одинаково
                if (e.Column.Index < 5)
                {
                    grdZH.Columns[e.Column.Index].Width = grdZ.Columns[e.Column.Index].Width;
                    grdZH.HorizontalScrollingOffset = grdZ.HorizontalScrollingOffset;
                    grdZH2.HorizontalScrollingOffset = grdZ.HorizontalScrollingOffset;
                    return;
                }
                //с 13  колонки +2
                if (e.Column.Index > 11)
                {
                    grdZH.Columns[e.Column.Index - 2].Width = grdZ.Columns[e.Column.Index].Width;
                    grdZH.HorizontalScrollingOffset = grdZ.HorizontalScrollingOffset;
                    grdZH2.HorizontalScrollingOffset = grdZ.HorizontalScrollingOffset;
                    return;
                }
                //с 7 до 11 +1
                if (e.Column.Index > 6 && e.Column.Index < 10)
                {
                    // Indexes 7–9 sit after one merged pair, so grdZ column 9 sets grdZH column 8.
                    grdZH.Columns[e.Column.Index - 1].Width = grdZ.Columns[e.Column.Index].Width;
                    grdZH.HorizontalScrollingOffset = grdZ.HorizontalScrollingOffset;
                    grdZH2.HorizontalScrollingOffset = grdZ.HorizontalScrollingOffset;
                    return;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Scans the edited history and keeps the last row, in table order, whose dateval equals
        /// dtBeg.Value exactly and is not later than the current minute. Seconds are dropped from
        /// both sides of that second check. The row's paramval is written to the given cell; with
        /// no match the cell is left unchanged.
        /// </summary>
        public void FillHistoryNebalansParam(DataGridViewRow r, DataTable tbl, int colInd)
        {
            DateTime MaxDate = DateTime.MinValue;
            object VAL = null;
            foreach (DataRow row in tbl.Rows)
            {
                DateTime dtMyRowDate = DateTime.Parse(row["dateval"].ToString());
                dtMyRowDate = dtMyRowDate.AddSeconds(-1 * dtMyRowDate.Second);
                DateTime dtNow = DateTime.Now;
                dtNow = dtNow.AddSeconds(-1 * dtNow.Second);

                if (DateTime.Parse(row["dateval"].ToString()) == dtBeg.Value && DateTime.Compare(dtMyRowDate, dtNow) <= 0)
                {
                    MaxDate = DateTime.Parse(row["dateval"].ToString());
                    VAL = row["paramval"];
                }
            }
            if (VAL != null)
                r.Cells[colInd].Value = VAL;
        }

        private void grdZ_CellMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            // A row opens the history editor only when col113's Tag is "1". A missing Tag, or the
            // header row's index -1, throws, and the catch returns.
            bool bHist = false;
            try
            {
                bHist = (grdZ.Rows[e.RowIndex].Cells["col113"].Tag.ToString() == "1");
            }
            catch (Exception)
            {
                return;
            }
            if (bHist)
            {
                if (e.RowIndex != -1 && grdZ.Columns[e.ColumnIndex] == col113) //работаем при условии что попали в нужную строку и в нужную ячейку
                {
                    //если нет счетчика - то нет и истории по нему
                    if (grdZ.Rows[e.RowIndex].Cells["col103"].Value == null || grdZ.Rows[e.RowIndex].Cells["col103"].Value.ToString() == "")
                        return;
                    // The node id is read from col103's Tag, not from its displayed value.
                    string idnode = grdZ.Rows[e.RowIndex].Cells["col103"].Tag.ToString();
                    string paramdenom = "ACC_PRIM_WORK";

                    if (string.IsNullOrEmpty(idnode)) return;

                    // When col106 or col107 has no Tag, that bound falls back to this minimum
                    // default date, formatted by MainVar.
                    DateTime defDate = new DateTime(1753, 1, 1);
                    string sdt = "";
                    string edt = "";
                    try
                    {
                        sdt = grdZ.Rows[e.RowIndex].Cells["col106"].Tag.ToString();
                    }
                    catch (Exception)
                    {
                        sdt = MainVar.DateToDateFormat(defDate);
                    }
                    try
                    {
                        edt = grdZ.Rows[e.RowIndex].Cells["col107"].Tag.ToString();
                    }
                    catch (Exception)
                    {
                        edt = MainVar.DateToDateFormat(defDate);
                    }

                    string myquery = "";
                    // For the node and ACC_PRIM_WORK, this selects dated rows with sdt ≤ dateval ≤
                    // edt in date order. paramval falls back to the type's default value and then
                    // to an empty string. When boolUser is set, the {3} and {4} slots add the user
                    // id and name through a join with web_users; otherwise they supply 0 and an
                    // empty name.
                    myquery = string.Format(@"
SELECT COALESCE(dateval, {2}) as dateval, COALESCE(COALESCE(NULLIF(np.paramval,''), NULLIF(tp.defval,'')),'') as paramval, {3}, COALESCE(dateval2, {5}) as dateval2
FROM sp_typenodeparam tp 
LEFT JOIN t_nodeparam np ON tp.paramdenom=np.paramdenom AND idnode = '{0}' AND np.paramdenom = '{1}' 
{4}  
WHERE tp.paramdenom = '{1}' and dateval >={2} and dateval <={5} 
ORDER BY dateval"
                    , idnode, paramdenom, sdt, boolUser ? "np.idUser, w.fio " : "0 as idUser, '' as fio", boolUser ? "left join web_users w on np.idUser = w.id " : " ", edt);

                    TreeDM.ExecQry(this.ds, "NB", myquery);
                    DataTable dt = ds.Tables["NB"];
                    // With no history rows, the query is rerun as a placeholder: dateval sdt, an
                    // empty value, idUser -1 and dateval2 edt, giving the dialog a row to edit.
                    if (dt.Rows.Count == 0)
                    {
                        myquery = string.Format(@"select {2} as dateval, '' as paramval, -1 as idUser, '' as fio, {3} as dateval2
from sp_typenodeparam tp where tp.paramdenom = '{1}' ", idnode, paramdenom, sdt, edt);
                        TreeDM.ExecQry(this.ds, "NB", myquery);
                        dt = ds.Tables["NB"];
                    }

                    AddParamHistoryForm f = new AddParamHistoryForm(dt, paramdenom);
                    // On OK, the grid cell is updated first. Then every stored row in the sdt–edt
                    // range is deleted, and the dialog's rows are re-inserted, so the range ends
                    // up holding exactly the edited set.
                    if (f.ShowDialog(this) == DialogResult.OK)
                    {
                        DataTable t = f.getDataTable();
                        FillHistoryNebalansParam(grdZ.CurrentRow, t, e.ColumnIndex);
                        TreeDM.ExecCommand("DELETE FROM t_nodeparam WHERE idnode = {0} and paramdenom = '{1}' and dateval >= {2} and dateval <= {3}; ", idnode, paramdenom, sdt, edt);

                        StringBuilder buffer = new StringBuilder();

                        foreach (DataRow row in t.Rows)
                        {
                            try
                            {
                                DateTime dateVal = DateTime.Parse(row["dateval"].ToString());
                                DateTime dateVal2 = DateTime.Parse(row["dateval2"].ToString());

                                // Seconds are removed so the stored timestamps are whole minutes.
                                dateVal = dateVal.AddSeconds(-dateVal.Second);
                                dateVal2 = dateVal2.AddSeconds(-dateVal2.Second);

                                if (boolUser == true)
                                    buffer.AppendFormat("INSERT INTO t_nodeparam (idnode, paramdenom, paramval, dateval, idUser, dateval2) VALUES ({0}, '{5}', '{1}', {2}, {3}, {4}); ",
                                    idnode,
                                    row["paramval"] == null || row["paramval"] == System.DBNull.Value ? string.Empty : MainVar.ToDot(row["paramval"].ToString().Replace("'", "''")),
                                    MainVar.DateToDateTimeFormat(dateVal),
                                    row["idUser"] == null || row["iduser"] == System.DBNull.Value ? MainVar.UserInfo.userId.ToString() : Convert.ToInt64(row["idUser"]).ToString(),
                                    MainVar.DateToDateTimeFormat(dateVal2),
                                    paramdenom);
                                else
                                    buffer.AppendFormat("INSERT INTO t_nodeparam (idnode, paramdenom, paramval, dateval) VALUES ({0}, '{3}', '{1}', {2}); ",
                                    idnode,
                                    row["paramval"] == null || row["paramval"] == System.DBNull.Value ? string.Empty : row["paramval"].ToString().Replace("'", "''"),
                                    MainVar.DateToDateTimeFormat(dateVal),
                                    paramdenom);

                                // A row dated in dtBeg's month is shown in col113; when several
                                // rows match, the last one processed wins.
                                if (dateVal.Month == dtBeg.Value.Month
                                    && grdZ.Columns[e.ColumnIndex] == col113)
                                {
                                    grdZ.Rows[e.RowIndex].Cells["col113"].Value = row["paramval"].ToString();
                                }
                            }
                            catch
                            {
                            }
                        }
                        // The INSERTs are sent as one command wrapped in OraBegin and OraEnd. If
                        // every row failed to parse, nothing is inserted after the delete.
                        if (buffer.Length > 0)
                            TreeDM.ExecCommand("{0}{1}{2}", MainVar.OraBegin, buffer.ToString(), MainVar.OraEnd);
                    }
                }
            }
        }
    }
}
