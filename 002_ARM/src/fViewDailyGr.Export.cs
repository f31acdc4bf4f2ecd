/*
 * Keeps three linked grids of the daily-profile view aligned, exports the data grid to a
 * spreadsheet document, and handles the view's toolbar and form events. The two header grids
 * follow gridSut: each gridSutHeaders column spans datesCount data columns, each gridSutHeaders2
 * column spans a pair of them, and both copy gridSut's horizontal scroll offset. ToExcel writes up
 * to three merged header rows, a row of column titles, then the rounded cell values starting at
 * sheet row 5. Most toolbar handlers change a setting and then call RefreshData to rebuild the
 * view.
 */
using System;
using System.Windows.Forms;

using Npgsql;

using ComponentFactory.Krypton.Toolkit;
using ZedGraph;
using ICSharpCode.SharpZipLib.Zip;

using System.IO;
using ARM.Properties;

namespace ARM
{
    public partial class fViewDailyGr : fBaseViewForm
    {
        #region gridSutHeader
        /// <summary>
        /// Spreads a header column's new width over its datesCount data columns, which for header
        /// column b are b*datesCount-(datesCount-1) through b*datesCount; with datesCount 3, header
        /// column 2 maps to data columns 4, 5 and 6. Each failed lookup increments flag, and any
        /// nonzero flag skips resizing gridSutHeaders2.
        /// </summary>
        private void gridSutHeaders_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {
            int flag = 0;
            if (gridSut.Columns.Count > 1)
            {
                // Integer division drops the remainder, which is added to the first column of the
                // group below; a width of 100 over 3 dates gives 33, 33 and 33, then the first
                // becomes 34.
                int columnWidth = e.Column.Width / datesCount;
                for (int c = 0; c < datesCount; c++)
                {
                    try
                    {
                        // For header column 0 the first datesCount-1 indices are negative, so
                        // those attempts throw into the catch and only data column 0 is resized.
                        gridSut.Columns[e.Column.Index * datesCount + c - (datesCount - 1)].Width = columnWidth;
                    }
                    catch
                    {
                        flag++;
                    }
                }
                if (e.Column.Width > columnWidth * datesCount)
                {
                    try
                    {
                        gridSut.Columns[e.Column.Index * datesCount - (datesCount - 1)].Width = gridSut.Columns[e.Column.Index * datesCount - (datesCount - 1)].Width + (e.Column.Width - columnWidth * datesCount);
                    }
                    catch
                    {
                        ++flag;
                    }
                }
                try
                {
                    // The spacer column shows when gridSut's preferred width, less a vertical
                    // scrollbar width, reaches its visible width.
                    gridSutHeaders.Columns["ForScroll"].Visible = (gridSut.PreferredSize.Width - SystemInformation.VerticalScrollBarWidth) >= gridSut.Width;
                }
                catch
                {
                    ++flag;
                }
                gridSutHeaders.HorizontalScrollingOffset = gridSut.HorizontalScrollingOffset;
                if (flag == 0)
                {
                    int intWidth = 0;
                    // Column cnt covers data columns 2*cnt-1 and 2*cnt, so cnt 1 takes the widths
                    // of columns 1 and 2; if a lookup throws, the width from the previous pass is
                    // reused.
                    for (int cnt = 1; cnt < gridSutHeaders2.Columns.Count; cnt++)
                    {
                        try
                        {
                            intWidth = (gridSut.Columns[cnt * 2 - 1].Width + gridSut.Columns[cnt * 2].Width);
                        }
                        catch
                        {
                        }
                        gridSutHeaders2.Columns[cnt].Width = intWidth;
                    }
                }
                try
                {
                    gridSutHeaders2.Columns["ForScroll"].Visible = gridSutHeaders.Columns["ForScroll"].Visible;
                }
                catch
                {
                }
                gridSutHeaders2.HorizontalScrollingOffset = gridSut.HorizontalScrollingOffset;
            }
        }

        /// <summary>
        /// Only horizontal scrolling is mirrored, since the header grids have no rows to scroll in
        /// step with gridSut.
        /// </summary>
        private void gridSut_Scroll(object sender, ScrollEventArgs e)
        {
            if (e.ScrollOrientation == ScrollOrientation.HorizontalScroll)
            {
                gridSutHeaders.HorizontalScrollingOffset = e.NewValue;
                gridSutHeaders2.HorizontalScrollingOffset = e.NewValue;
            }
        }

        /// <summary>
        /// Focus passes straight to the data grid, so the header grids never keep keyboard focus.
        /// </summary>
        private void gridSutHeaders_Enter(object sender, EventArgs e)
        {
            gridSut.Focus();
        }

        /// <summary>
        /// Any change to the header height is set back to 23.
        /// </summary>
        private void gridSutHeaders_ColumnHeadersHeightChanged(object sender, EventArgs e)
        {
            ((KryptonDataGridView)sender).ColumnHeadersHeight = 23;
        }

        /// <summary>
        /// Any change to the row header width is set back to 15.
        /// </summary>
        private void gridSutHeaders_RowHeadersWidthChanged(object sender, EventArgs e)
        {
            ((KryptonDataGridView)sender).RowHeadersWidth = 15;
        }
        #endregion
        public void ToExcel()
        {
            // Export runs only in text mode; otherwise it returns without doing anything.
            if (!isTxtMode()) { return; }
            try
            {
                var doc = Office.ATableDocument.GetInstance();
                if (doc == null)
                {
                    Err.ShowError(CommonResource.cError + "!", CommonResource.mTableEditorErr);
                    return;
                }

                // Three template names are tried in order and the first that exists is used; if
                // none exists, the message shows the path of the last one tried.
                string fileNameTemplate = Path.Combine(Application.StartupPath, "Reports", "Templates", "Cуточный график." + doc.GetDefaultTemplateExt());
                if (!File.Exists(fileNameTemplate))
                {
                    fileNameTemplate = Path.Combine(Application.StartupPath, "Reports", "Templates", "Daily load profile." + doc.GetDefaultTemplateExt());
                    if (!File.Exists(fileNameTemplate))
                    {
                        fileNameTemplate = Path.Combine(Application.StartupPath, "Reports", "Templates", "Добовий графік." + doc.GetDefaultTemplateExt());
                        if (!File.Exists(fileNameTemplate))
                        {
                            MessageBox.Show(CommonResource.mReportNotFound + fileNameTemplate);
                            return;
                        }
                    }
                }

                doc.Create(fileNameTemplate, 1);

                int tblColCount = gridSut.Columns.Count;
                //---------------шапка--------------------------------
                //создание табл.
                for (int b = 0; b < gridSutHeaders.Columns.Count - 1; b++)
                {
                    // Header column 0 fills sheet column 1. Row 1 gets the header text only when
                    // the path is shown and no group is selected, row 2 gets the first header row,
                    // and row 3 gets the second header row when it exists and no group is
                    // selected.
                    if (b == 0)
                    {
                        if (Config.Instance.ShowFiderPath && !isGroupSelected())
                        {
                            doc.SetCellValue(1, 1, gridSutHeaders.Columns[b].HeaderText);
                        }
                        doc.SetCellValue(2, 1, gridSutHeaders.Rows[0].Cells[b].Value);
                        if (!isGroupSelected() && gridSutHeaders.Rows.Count > 1)
                        {
                            doc.SetCellValue(3, 1, gridSutHeaders.Rows[1].Cells[b].Value);
                        }
                    }
                    else
                    {
                        if (Config.Instance.ShowFiderPath && !isGroupSelected())
                        {
                            // Header column b spans sheet columns b*datesCount-datesCount+2
                            // through b*datesCount+1; with 3 dates, b=1 covers columns 2 to 4 and
                            // b=2 covers 5 to 7. This matches data column g landing in sheet
                            // column g+1.
                            doc.SetCellValue(1, b * datesCount - datesCount + 2, gridSutHeaders.Columns[b].HeaderText);
                        }
                        // Row 1 is merged even when no text was written to it.
                        doc.MergeCells(1, b * datesCount - datesCount + 2, 1, b * datesCount + 1);

                        doc.SetCellValue(2, b * datesCount - datesCount + 2, gridSutHeaders.Rows[0].Cells[b].Value);
                        doc.MergeCells(2, b * datesCount - datesCount + 2, 2, b * datesCount + 1);
                        if (!isGroupSelected() && gridSutHeaders.Rows.Count > 1)
                        {
                            doc.SetCellValue(3, b * datesCount - datesCount + 2, gridSutHeaders.Rows[1].Cells[b].Value);
                            doc.MergeCells(3, b * datesCount - datesCount + 2, 3, b * datesCount + 1);
                        }
                    }
                }                
                // заголовки таблицы
                int i = 0, j = 1;
                // Titles of visible columns are packed left into row 4, with j advancing only for
                // visible columns.
                for (i = 0; i < gridSut.Columns.Count; i++)
                {
                    if (gridSut.Columns[i].Visible)
                    {
                        doc.SetCellValue(4, j++, gridSut.Columns[i].HeaderText);
                        if ((i + 1) == gridSut.Columns.Count) break;
                    }
                }
                //------- таблица --------------------
                var outMas = new object[gridSut.RowCount, tblColCount];
                // Values are stored by grid column index, so a hidden column leaves a null cell at
                // its position in outMas.
                for (i = 0; i < gridSut.RowCount; i++)
                {
                    for (int g = 0; g < gridSut.Columns.Count; g++)
                    {
                        if (!gridSut.Columns[g].Visible) continue;
                        if (g == 0)
                        {
                            outMas[i, g] = gridSut.Rows[i].Cells[g].Value;
                        }
                        else
                        {
                            //округление для каждого значения при выводе в Excel
                            if ((gridSut.Rows[i].Cells[g].Value != null) && (gridSut.Rows[i].Cells[g].Value != DBNull.Value))
                                outMas[i, g] = Math.Round(Convert.ToDouble(gridSut.Rows[i].Cells[g].Value), rbBeginInt.Checked ? Config.Instance.PrecisionAutoread : Config.Instance.PrecisionGR);
                            doc.SetCellNumberFormat(5 + i, 1 + g, rbBeginInt.Checked ? Config.Instance.PrecisionAutoread : Config.Instance.PrecisionGR);
                        }

                        // For ots templates, empty cells are written as empty strings rather than
                        // null.
                        if (doc.GetDefaultTemplateExt() == "ots" && outMas[i, g] == null) outMas[i, g] = string.Empty;

                    }
                }
                // The whole array is written in one call, starting at row 5, column 1, with a
                // height equal to the number of visible rows.
                doc.SetRangeValue(5, 1, 5 + gridSut.Rows.GetRowCount(DataGridViewElementStates.Visible) - 1, 1 + tblColCount - 1, outMas);

                doc.Show();
                // The document is shown before it is released.
                doc.Release();
            }
            catch (Exception ex)
            {
                // Any failure during export is reported with the exception message and its source.
                MessageBox.Show(CommonResource.cError + ": " + ex.Message + " " + CommonResource.cLine + ": " + ex.Source, CommonResource.cError);
            }
        }

        /// <summary>
        /// A column's Tag holds the number of decimals to show, and a missing Tag means no
        /// rounding. A Tag of "2" builds rd "00", rounds 1.005 with banker's rounding, and formats
        /// the cell as "0.00", with the thousands prefix when SeparateDigits is set. Values that
        /// fail to parse are displayed unchanged.
        /// </summary>
        private void gridSut_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            var col = (KryptonDataGridView)sender;
            var rndVal = col.Columns[e.ColumnIndex].Tag;
            int roundDecimals = -1;
            if (rndVal != null)
                roundDecimals = Convert.ToInt32(rndVal.ToString());

            if ((roundDecimals > -1) && (e.Value != null) && (e.Value.ToString() != string.Empty))
            {
                var rd = string.Empty;
                for (int i = 0; i < roundDecimals; i++)
                    rd += "0";

                try
                {
                    e.Value = Math.Round(double.Parse(e.Value.ToString()), roundDecimals, MidpointRounding.ToEven);
                    e.CellStyle.Format = string.Format("{0}0.{1}", Config.Instance.SeparateDigits ? MainVar.CellFormatThousands : string.Empty, rd);
                }
                catch
                {
                    // ignored
                }
            }
        }
        // Access the DropDownItemClicked event here.
        // This event will catch all events from all the
        // menu items that are assigned as drop down item
        // of the Toolbar//ToolStripButton
        private void btGraphLineType_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // The three line-style items behave as a radio group: only the clicked item stays
            // checked.
            mnGraphLineStandart.Checked = e.ClickedItem == mnGraphLineStandart;
            mnGraphLineSmoothing.Checked = e.ClickedItem == mnGraphLineSmoothing;
            mnGraphLineHisto.Checked = e.ClickedItem == mnGraphLineHisto;
            CurveSmoothing(zedGrSut, mnGraphLineSmoothing.Checked, mnGraphLineHisto.Checked, true); // меняем отображение точек графика при режиме сплошной линии и гистограммы иначе с точками график нечитабельный
        }

        private void fViewDailyGr_Resize(object sender, EventArgs e)
        {
            // A selected group needs one header row. Otherwise the count is 2 or 3 with the path
            // shown, and 1 or 2 without it, where calculated data takes the smaller value of each
            // pair.
            if (isGroupSelected()) gridSutHeaders.Height = grdHeadersRowHeight; // для группы
            else gridSutHeaders.Height = grdHeadersRowHeight * (Config.Instance.ShowFiderPath ? viewF.IsCalcData ? 2 : 3 : viewF.IsCalcData ? 1 : 2);
            // Time-type view 5 uses its own panel height, and a horizontal scrollbar's height is
            // added when the panel content is at least as wide as the panel.
            panSut.Height = (SutType == 5 ? panSutHeightTime : panSutHeight) + (panSut.PreferredSize.Width - 4 >= panSut.Width ? SystemInformation.HorizontalScrollBarHeight : 0);
        }


        private void btnSum_Click(object sender, EventArgs e)
        {
            // The button's checked state is toggled by hand before the data is reloaded.
            btnSum.Checked = !btnSum.Checked;
            RefreshData();
        }

        private void btDateSet_Click(object sender, EventArgs e)
        {
            using (var sod = new ARM.ViewForms.SetOfDate(dateSet))
            {
                if (sod.ShowDialog() == DialogResult.OK)
                {
                    // if the list is empty then add today
                    if (dateSet.Count == 0) dateSet.Add(DateTime.Today);
                    // Dates are sorted ascending before the data is reloaded.
                    dateSet.Sort();
                    RefreshData();
                }
            }
        }

        private void btLegend_Click(object sender, EventArgs e)
        {
            // The legend opens modeless, owned by the main window.
            var cForm = new ARM.ViewForms.ColorLegend {Owner = mainW};
            cForm.Show();
        }

        private void rb30min_CheckedChanged(object sender, EventArgs e)
        {
            // Technical and begin-interval modes turn off the cbUsePred option before the controls
            // are adjusted and the data is reloaded.
            if (this.rbTech.Checked == true || this.rbBeginInt.Checked == true)
                this.cbUsePred.Checked = false;

            AdjustControls();
            RefreshData();
        }
        

        private void gridSutHeaders2_RowHeadersWidthChanged(object sender, EventArgs e)
        {
            ((KryptonDataGridView)sender).RowHeadersWidth = 15;
        }

        private void gridSutHeaders2_ColumnHeadersHeightChanged(object sender, EventArgs e)
        {
            ((KryptonDataGridView)sender).ColumnHeadersHeight = 23;
        }

        private void gridSutHeaders2_Enter(object sender, EventArgs e)
        {
            gridSut.Focus();
        }

        private void gridSutHeaders2_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {
        }

        /// <summary>
        /// Activation enables the legend menu item; this requires the MDI parent to be MainW.
        /// </summary>
        private void fViewDailyGr_Activated(object sender, EventArgs e)
        {
            // меню - легенда
            (MdiParent as MainW).mnLegend.Enabled = true;
            (MdiParent as MainW).RefreshMenu();
        }

        private void fViewDailyGr_Shown(object sender, EventArgs e)
        {
        }

        
        private void btFromZero_Click(object sender, EventArgs e)
        {
            ScaleFromZero(zedGrSut, sender as ToolStripButton, true, true); // попытаемся отобразить график с нуля по Y если возможно сделать
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
