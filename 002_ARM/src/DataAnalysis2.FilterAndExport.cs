/*
 * Filters the rows of the analysis grids by colour marks and event filters, reports counts and
 * percentages for the visible rows, and exports the active tab's grid to a spreadsheet document.
 * RefreshGrid runs ShowRows over the Gr, Gr30, Autoread and Event grids and writes each visible
 * count into its label. When a colour check is on, RowsFilter then adds summary figures for the
 * active tab. The event detail grid is filled from the Tag of an event cell and narrowed by
 * ShowEventDetRows, with needFilterRefresh keeping the combo and check-box handlers from
 * re-filtering while values are changed in code. ToExcel picks an exporter by tab, and the date
 * pickers snap to whole months in monthly mode.
 */
using ARM.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;

 
namespace ARM
{
    public partial class DataAnalysis2 : Form
    {
        /// <summary>
        /// Does nothing while isRefresh is set. Otherwise it refilters every grid from scratch, so
        /// it can be called again after any filter change. btRemoteReq is only ever hidden here,
        /// when the active tab's grid has no visible rows.
        /// </summary>
        private void RefreshGrid()
        {
            if (!isRefresh)
            {
                //gr
                int count = ShowRows(GrdGr);
                // The label reads points for the FIDER node type and objects for any other type,
                // followed by the visible row count.
                lbCountGr.Text = String.Format(CommonResource.txtSelect, nodeTypeSelect.SelectedValue == "FIDER" ? CommonResource.cPoint1 : CommonResource.cObjects1, count);

                if (GetTabIndex == TabType.Gr && count == 0)
                {
                    btRemoteReq.Visible = false;
                }
                //gr30
                count = ShowRows(GrdGr30);
                lbCountGr30.Text = String.Format(CommonResource.txtSelect, nodeTypeSelect.SelectedValue == "FIDER" ? CommonResource.cPoint1 : CommonResource.cObjects1, count);
                if (((TabType)GetTabIndex == TabType.Gr30) && count == 0)
                {
                    btRemoteReq.Visible = false;
                }

                //Autoread
                count = ShowRows(this.GrdAutoread);
                lbCountAutoread.Text = String.Format(CommonResource.txtSelect,
                    nodeTypeSelect.SelectedValue == "FIDER" ? CommonResource.cPoint1 : CommonResource.cObjects1, count);
                if (((TabType)GetTabIndex == TabType.Autoread) && count == 0)
                {
                    btRemoteReq.Visible = false;
                }

                //Event
                count = ShowRows(this.GrdEvent);
                lbCountEvent.Text = String.Format(CommonResource.txtSelect,
                    nodeTypeSelect.SelectedValue == "FIDER" ? CommonResource.cPoint1 : CommonResource.cObjects1, count);
                if (((TabType)GetTabIndex == TabType.Event) && count == 0)
                {
                    btRemoteReq.Visible = false;
                }
                // The summary labels start hidden; only RowsFilter shows them again, so tabs it
                // does not handle keep them hidden.
                textKol4.Visible = textKol5.Visible = textKol6.Visible = false;
                // FirstOrDefault(...).Value is true exactly when some enabled entry has a
                // non-empty colour key. When nothing matches, the default pair's Value is false,
                // so the summary is skipped.
                if (checkLocal.FirstOrDefault(x => x.Value && x.Key != Color.Empty).Value || checkAnalysisLocal.FirstOrDefault(x => x.Value && x.Key != Color.Empty).Value)
                {
                    // Event and LastAutoread have no case, so their summary labels stay hidden.
                    switch ((TabType)GetTabIndex)
                    {
                        case TabType.Gr:
                            RowsFilter(GrdGr);
                            break;
                        case TabType.Gr30:
                            RowsFilter(GrdGr30);
                            break;
                        case TabType.Autoread:
                            RowsFilter(GrdAutoread);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Among the visible rows, counts those with at least one LightGreen date cell in the
        /// filter period, and those whose last column is LightGreen. Each count is also turned into
        /// a percentage of the visible rows. endMonthFiltr and procEndDayFiltr are fields, reset
        /// here on every call.
        /// </summary>
        private void RowsFilter(DataGridView grd)
        {
            int kolPoint = 0;
            endMonthFiltr = 0;
            procEndDayFiltr = 0;
            int kolFilter = 0;
            int procFilter = 0;
            textKol4.Visible = textKol5.Visible = textKol6.Visible = true;
            kolPoint = grd.Rows.GetRowCount(DataGridViewElementStates.Visible);
            // Capitalises only the first letter of the resource text before appending the visible
            // row count.
            textKol4.Text = $"{CommonResource.cPoint1.Substring(0, 1).ToUpper() + CommonResource.cPoint1.Remove(0, 1)} (фильтр): {kolPoint}";
            foreach (DataGridViewRow row in grd.Rows)
            {
                if (row.Visible)
                {
                    // Steps by a month in monthly mode (except on LastAutoread), otherwise by a
                    // day. For example, 01.01 to 31.03 monthly visits 01.01, 01.02 and 01.03.
                    // Every visited date must exist as a column name in dd.MM.yyyy form.
                    for (DateTime timeFiltr = dtStartfilt; timeFiltr <= dtEndfilt; timeFiltr = Config.Instance.DataAnalysis2Monthly && GetTabIndex != TabType.LastAutoread ? timeFiltr.AddMonths(1) : timeFiltr.AddDays(1))
                    {
                        string data = timeFiltr.ToString("dd.MM.yyyy");
                        if (row.Cells[data].Style.BackColor == Color.LightGreen)
                        {
                            kolFilter++;
                            // One green cell is enough; the row is counted once however many of
                            // its dates are green.
                            break;
                        }
                    }
                    // The last column is read as the final day of the period.
                    if (row.Cells[grd.Columns.Count - 1].Style.BackColor == Color.LightGreen)
                    {
                        endMonthFiltr++;
                    }
                }
            }
            // Integer division truncates the percentage: 1 of 3 rows gives 33. When kolColumns is
            // 0, the percentage stays 0.
            if (endMonthFiltr > 0 && kolPoint > 0)
                procEndDayFiltr = kolColumns > 0 && endMonthFiltr > 0 ? endMonthFiltr * 100 / kolPoint : 0;
            if (kolFilter > 0 && kolPoint > 0)
            {
                procFilter = kolColumns > 0 && kolPoint > 0 ? kolFilter * 100 / kolPoint : 0;
            }
            // The invariant culture and the #0 format print whole numbers with no grouping.
            textKol5.Text = String.Format(CultureInfo.InvariantCulture, "На послед. день: {0:#0} шт | {1:#0} %", endMonthFiltr, procEndDayFiltr);
            textKol6.Text = String.Format(CultureInfo.InvariantCulture, "За период: {0:#0} шт | {1:#0} %", kolFilter, procFilter);
        }

        /// <summary>
        /// Makes every row visible and then hides the rows that fail the active filters, counting
        /// down from the total. The result is the number of rows left visible. Rows hidden by a
        /// previous call are restored first.
        /// </summary>
        private int ShowRows(DataGridView grd)
        {
            var count = grd.Rows.Count;
            foreach (DataGridViewRow row in grd.Rows)
                row.Visible = true;
            if (grd == GrdEvent)
            {
                // 0 shows all rows. 1 keeps rows whose idfiders cell is OrangeRed. 2 keeps Gold or
                // OrangeRed rows. 3 keeps rows whose haveScript value prints as "1". Any other
                // index shows all rows.
                switch (cbFltEvent.SelectedIndex)
                {
                    case 0:
                        break;
                    case 1:
                        foreach (DataGridViewRow row in grd.Rows)
                            if (row.Cells["idfiders"].Style.BackColor != Color.OrangeRed)
                            {
                                row.Visible = false;
                                count--;
                            }
                        break;
                    case 2:
                        foreach (DataGridViewRow row in grd.Rows)
                            if (row.Cells["idfiders"].Style.BackColor != Color.Gold && row.Cells["idfiders"].Style.BackColor != Color.OrangeRed)
                            {
                                row.Visible = false;
                                count--;
                            }
                        break;
                    case 3:
                        foreach (DataGridViewRow row in grd.Rows)
                            if (row.Cells["haveScript"].Value.ToString() != "1")
                            {
                                row.Visible = false;
                                count--;
                            }
                        break;

                }
            }
            else
            {
                // The colour filter keeps a row if any date cell in the period has a checked
                // background colour, or has no background while White is checked. Rows with no
                // such cell are hidden.
                if (checkLocal.FirstOrDefault(x => x.Value && x.Key != Color.Empty).Value)
                {
                    bool isFullfilt = true;
                    foreach (DataGridViewRow row in grd.Rows)
                    {
                        for (DateTime timeFiltr = dtStartfilt; timeFiltr <= dtEndfilt; timeFiltr = Config.Instance.DataAnalysis2Monthly && GetTabIndex != TabType.LastAutoread ? timeFiltr.AddMonths(1) : timeFiltr.AddDays(1))
                        {
                            string data = timeFiltr.ToString("dd.MM.yyyy");
                            // Every date cell must be a TextAndImageCell, because its
                            // BackgroundExt is read directly.
                            var cell = row.Cells[data] as TextAndImageCell;
                            // A colour that is absent from checkLocal yields the default pair,
                            // whose Value is false, so that cell does not keep the row.
                            if (checkLocal.Where(x => x.Key == cell.BackgroundExt).FirstOrDefault().Value)
                            {
                                isFullfilt = false;
                                break;
                            }
                            else if (cell.BackgroundExt == Color.Empty && checkLocal.FirstOrDefault(x => x.Value && x.Key == Color.White).Value)
                            {
                                isFullfilt = false;
                                break;
                            }
                        }
                        if (isFullfilt)
                        {
                            row.Visible = false;
                            count--;
                        }
                        // Reset for the next row; a row is hidden only when none of its dates
                        // matched.
                        isFullfilt = true;
                    }
                }
                // Applied after the colour filter. Rows it already hid are skipped, so each hidden
                // row is decremented only once.
                if (checkAnalysisLocal.FirstOrDefault(x => x.Value && x.Key != Color.Empty).Value)
                    foreach (DataGridViewRow row in grd.Rows)
                        if (row.Visible && !checkAnalysisLocal.Where(x => x.Key == row.Cells["idfiders"].Style.BackColor).FirstOrDefault().Value)
                        {
                            row.Visible = false;
                            count--;
                        }
            }
            return count;
        }


        /// <summary>
        /// Rebuilds cbFilter from the distinct non-blank colDescr values of the detail grid, with
        /// the all-events entry first. needFilterRefresh is false meanwhile, so
        /// cbFilter_SelectedIndexChanged does not call ShowEventDetRows, which would call back into
        /// this method.
        /// </summary>
        private void UpdateEventFilter()
        {
            needFilterRefresh = false;
            var lastFilter = cbFilter.SelectedIndex;
            cbFilter.Items.Clear();
            cbFilter.Items.Add(CommonResource.cbAllEv);
            cbFilter.Items.AddRange(((DataGridView)GrdDetail).Rows.Cast<DataGridViewRow>()
                .Where(r => !string.IsNullOrEmpty(r.Cells["colDescr"].Value?.ToString().Trim()))
                .Select(r => r.Cells["colDescr"].Value)
                .Distinct()
                .ToArray());

            // The previous choice is restored by position, not by text, so after the detail rows
            // change the same index may name a different description. An index past the new end
            // falls back to 0.
            if (lastFilter < 0 || lastFilter >= cbFilter.Items.Count)
            {
                cbFilter.SelectedIndex = 0;
            }
            else
            {
                cbFilter.SelectedIndex = lastFilter;
            }
            needFilterRefresh = true;
        }

        /// <summary>
        /// Rebuilds the description list, then decides each detail row's visibility in order:
        /// description filter, duplicate removal, critical codes, then script codes. Each step only
        /// ever hides rows that are still visible.
        /// </summary>
        private void ShowEventDetRows()
        {
            UpdateEventFilter();
            List<string> arrStr = new List<string>();
            foreach (DataGridViewRow row in GrdDetail.Rows)
            {
                // Each detail row must hold a colDescr value; it is trimmed, matching the trimmed
                // combo text.
                string namegostCode = row.Cells["colDescr"].Value.ToString().Trim();
                if (cbFilter.SelectedIndex == 0)
                    row.Visible = true;
                else
                    row.Visible = cbFilter.Text.Trim() == namegostCode;
                if (row.Visible)
                {
                    // Only rows still visible are recorded, so the first visible row for each
                    // description is kept and later ones are hidden.
                    if (cbDelDuplicates.Checked)//убрать дубликаты
                    {
                        if (!arrStr.Contains(namegostCode))
                        {
                            arrStr.Add(namegostCode);
                        }
                        else
                        {
                            row.Visible = false;
                        }
                    }
                }
                // Critical keeps rows whose numeric code appears anywhere in CodeArr. An empty
                // or non-numeric code hides the row.
                if (row.Visible)
                    if (cbCritical.Checked)
                        if (row.Cells["colGostCode"].Value.ToString() == "" || !int.TryParse(row.Cells["colGostCode"].Value.ToString(), out int gostCode) || Array.IndexOf(CodeArr,
                            gostCode) < 0)

                            row.Visible = false;
                // Script keeps only rows whose code is found first at index 0 of CodeArr. With
                // CodeArr {5, 7}, code 5 stays and code 7 is hidden. A code that int.Parse rejects
                // lands in the catch and hides the row.
                try
                {
                    if (row.Visible)
                        if (cbScript.Checked)
                            if (Array.IndexOf(CodeArr, int.Parse(row.Cells["colGostCode"].Value.ToString())) != 0)
                                row.Visible = false;
                }
                catch (Exception)
                {
                    row.Visible = false;
                }
            }
        }

        /// <summary>
        /// Tabs not listed export nothing.
        /// </summary>
        private void ToExcel()
        {
            switch ((TabType)GetTabIndex)
            {
                case TabType.Gr:
                    ExportToExcell(GrdGr);
                    break;
                case TabType.Gr30:
                    ExportToExcell(GrdGr30);
                    break;
                case TabType.Autoread:
                    ExportToExcell(GrdAutoread);
                    break;
                case TabType.LastAutoread:
                    ExportToExcell(GrdLastAutoread);
                    break;
                case TabType.Event:
                    EventsToExcell();
                    break;
            }
        }

        /// <summary>
        /// Writes every event cell's detail rows into one sheet: a header row from the detail
        /// grid's visible columns, then one row per detail line. The event filters are cleared for
        /// the duration, and the critical and duplicate checks are restored in finally.
        /// </summary>
        private void EventsToExcell()
        {
            if (GrdEvent.Columns.Count == 0)
                return;
            // The check states are saved before being cleared, so finally can put them back.
            var critical = cbCritical.Checked;
            var duplicates = cbDelDuplicates.Checked;

            // These assignments come before the handlers are detached, so the detail grid is
            // refiltered once with the filters off. The description filter is not saved and stays
            // at the all-events entry afterwards.
            cbCritical.Checked = false;
            cbDelDuplicates.Checked = false;
            cbFilter.SelectedIndex = 0;
            cbCritical.CheckedChanged -= cbCritical_CheckedChanged;
            cbScript.CheckedChanged -= cbScript_CheckedChanged;
            // Stops the duplicate and description handlers from refiltering while the detail grid
            // is reloaded below.
            needFilterRefresh = false;

            // A null instance shows an error and returns; finally still reattaches the handlers.
            Office.ATableDocument document = Office.ATableDocument.GetInstance();
            try
            {
                if (document == null)
                {
                    Err.ShowError(CommonResource.cError, CommonResource.mTableEditorErr);
                    return;
                }
                document.Create();

                // Row 1 gets one header per visible detail column. The cell indexes used by the
                // document are 1-based.
                int kolCell = GrdDetail.Columns.Cast<DataGridViewColumn>().Count(c => c.Visible);
                int kolCol = 1;
                foreach (DataGridViewColumn col in GrdDetail.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible))
                {
                    document.SetCellValue(1, kolCol++, col.HeaderText);
                }
                var data = new List<object[]>();
                // Every tagged cell in the event grid is exported, not just the selected one.
                // After the loop, the detail grid holds the rows of the last tagged cell.
                foreach (DataGridViewRow row in GrdEvent.Rows)
                {
                    foreach (DataGridViewCell cell in row.Cells.Cast<DataGridViewCell>().Where(c => c.Tag != null))
                    {
                        // The detail rows read below are loaded from this cell's Tag.
                        cell.Selected = true;
                        // The Tag holds an object array of string arrays, one string array per
                        // detail row.
                        GrdDetail.Rows.Clear();
                        foreach (string[] item in (object[])cell.Tag)
                            GrdDetail.Rows.Add(item);
                        if (GrdDetail.Rows.Count != 0)
                        {
                            // All loaded detail rows are taken regardless of visibility, with only
                            // their visible columns. This gives each entry exactly kolCell values.
                            foreach (DataGridViewRow detrow in GrdDetail.Rows)
                                data.Add(detrow.Cells.Cast<DataGridViewCell>().Where(c => c.OwningColumn.Visible).Select(c =>
                                {
                                    // Dates are written as dd.MM.yyyy HH:mm text.
                                    if (c.Value is DateTime)
                                    {
                                        var date = Convert.ToDateTime(c.Value);
                                        return $"{date.Day:D2}.{date.Month:D2}.{date.Year:D4} {date.Hour:D2}:{date.Minute:D2}";
                                    }

                                    return c.Value;
                                }).ToArray());
                        }
                    }
                }
                // Copies the jagged list into a rectangular block for a single range write.
                var str = new object[data.Count, kolCell];
                for (int i = 0; i < data.Count; i++)
                    for (int j = 0; j < kolCell; j++)
                        str[i, j] = data[i][j];

                // Fills rows 2 to data.Count + 1 and columns 1 to kolCell, directly under the
                // header.
                document.SetRangeValue(2, 1, data.Count + 1, kolCell, str);
                document.Show();
                // Release follows Show, after the document has been displayed.
                document.Release();
            }
            catch (Exception e)
            {
                MessageBox.Show($"{CommonResource.cError}: {e.Message}", CommonResource.cError);
            }
            finally
            {
                // The handlers are attached and needFilterRefresh is set first, so the restored
                // values are reapplied to the rows.
                cbCritical.CheckedChanged += cbCritical_CheckedChanged;
                cbScript.CheckedChanged += cbScript_CheckedChanged;
                needFilterRefresh = true;
                cbCritical.Checked = critical;
                cbDelDuplicates.Checked = duplicates;
            }
        }

        /// <summary>
        /// Exports the visible rows and visible columns of one grid. Each date column's cell
        /// colours are also copied, and every cell value is converted to a plain value or text.
        /// </summary>
        private void ExportToExcell(KryptonDataGridView grd)
        {
            if (grd.Columns.Count == 0)
                return;
            Office.ATableDocument document = Office.ATableDocument.GetInstance();
            try
            {
                if (document == null)
                {
                    Err.ShowError(CommonResource.cError + "!", CommonResource.mTableEditorErr);
                    return;
                }
                document.Create();
                // These three columns are normally hidden (named exactly as PrepareGrid names them: Mono's
                // column lookup is case-sensitive). They are shown only for the export and
                // hidden again in finally, even after an error.
                grd.Columns["EICcode"].Visible = grd.Columns["nameports"].Visible = grd.Columns["idports"].Visible = true;

                int kolCell = grd.Columns.Cast<DataGridViewColumn>().Count(c => c.Visible);
                int kolCol = 1;
                foreach (DataGridViewColumn col in grd.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible))
                {
                    // A column's tooltip, when not empty, is used as its header instead of its
                    // header text.
                    document.SetCellValue(1, kolCol, col.ToolTipText == "" ? col.HeaderText : col.ToolTipText);
                    kolCol++;
                }
                var kolRow = grd.Rows.Cast<DataGridViewRow>().Count(c => c.Visible);
                // The header row gets a different border style code from the data rows that
                // follow.
                document.SetRangeBorder(1, kolCell, -4119);
                // Borders one sheet row per visible grid row, from row 2 to kolRow + 1.
                for (int i = 2; i <= kolRow + 1; i++)
                    document.SetRangeBorder(i, kolCell, 1); //xlContinuous

                // Rows are sized by visible grid rows and columns by visible grid columns,
                // matching kolRows and kolCels below.
                var str = new object[grd.Rows.GetRowCount(DataGridViewElementStates.Visible), kolCell];
                int kolRows = 0;
                for (int i = 0; i < grd.RowCount; i++)
                {
                    if (grd.Rows[i].Visible)
                    {
                        int kolCels = 0;
                        for (int j = 0; j < grd.Columns.Count; j++)
                        {
                            // A column whose name parses as a dd.MM.yyyy date has its cell
                            // background copied. The colour goes to the sheet position the next
                            // visible column will occupy.
                            if (DateTime.TryParseExact(grd.Columns[j].Name, "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
                            {
                                var color = grd.Rows[i].Cells[j].Style.BackColor;

                                document.SetCellColor(2 + kolRows, 1 + kolCels, color);
                            }
                            if (grd.Columns[j].Visible)
                            {
                                var cell = grd.Rows[i].Cells[j].Value;

                                // A null value still takes up a column. It is written as an empty
                                // string only for the ots template and otherwise stays null.
                                if (cell == null)
                                {
                                    if (document.GetDefaultTemplateExt() == "ots")
                                        str[kolRows, kolCels] = string.Empty;
                                    kolCels++;
                                    continue;
                                }
                                else if (cell is int)
                                {
                                    if (cell != DBNull.Value)
                                        str[kolRows, kolCels] = Convert.ToInt32(grd[j, i].Value);
                                }
                                else if (cell is double)
                                {
                                    if (cell != DBNull.Value)
                                        str[kolRows, kolCels] = Math.Round(Convert.ToDouble(cell), 5);
                                }
                                else if (cell is DateTime)
                                {
                                    var date = Convert.ToDateTime(cell);
                                    // Dates become dd.MM.yyyy HH:mm text.
                                    str[kolRows, kolCels] = $"{date.Day:D2}.{date.Month:D2}.{date.Year:D4} {date.Hour:D2}:{date.Minute:D2}";
                                }
                                else
                                    str[kolRows, kolCels] = cell;

                                //Опытным путем выяснилось, что при записи новых файлов на пустые ячейки, лист помечается, как непригодный к использованию. Так что пустые нужно заполнять
                                if (document.GetDefaultTemplateExt() == "ots" && str[kolRows, kolCels] == null)
                                    str[kolRows, kolCels] = string.Empty;
                                // Advances only for visible columns, so hidden columns leave no
                                // gap in the row.
                                kolCels++;
                            }
                        }
                        kolRows++;
                    }
                }
                // The range runs from row 2 to visible rows + 1 and from column 1 to kolCell.
                document.SetRangeValue(2, 1, 2 + grd.Rows.GetRowCount(DataGridViewElementStates.Visible) - 1, 1 + kolCell - 1, str);
                document.Show();
                document.Release();
            }
            catch (Exception e)
            {
                MessageBox.Show($"{CommonResource.cError}: {e.Message}", CommonResource.cError);
            }
            finally
            {
                grd.Columns["EICcode"].Visible = grd.Columns["nameports"].Visible = grd.Columns["idports"].Visible = false;
            }
        }

        /// <summary>
        /// Sets the calendar's today marker to the current time each time the picker gets focus.
        /// </summary>
        private void EdDtStart_Enter(object sender, EventArgs e)
        {
            ((KryptonDateTimePicker)sender).CalendarTodayDate = DateTime.Now;
        }

        private void EdDtEnd_Enter(object sender, EventArgs e)
        {
            ((KryptonDateTimePicker)sender).CalendarTodayDate = DateTime.Now;
        }

        /// <summary>
        /// In monthly mode the start snaps to the first of its month. Setting Value raises this
        /// handler again, but Day is then 1, so it stops.
        /// </summary>
        private void EdDtStart_ValueChanged(object sender, EventArgs e)
        {
            if (Config.Instance.DataAnalysis2Monthly)
            {
                if (EdDtStart.Value.Day != 1)
                    EdDtStart.Value = new DateTime(EdDtStart.Value.Year, EdDtStart.Value.Month, 1);
            }
        }

        /// <summary>
        /// In monthly mode the end snaps to the last day of its month, so any date in February 2024
        /// becomes 29.02.2024. The re-raised event finds the day already correct.
        /// </summary>
        private void EdDtEnd_ValueChanged(object sender, EventArgs e)
        {
            if (Config.Instance.DataAnalysis2Monthly)
            {
                if (EdDtEnd.Value.Day != DateTime.DaysInMonth(EdDtEnd.Value.Year, EdDtEnd.Value.Month))
                    EdDtEnd.Value = new DateTime(EdDtEnd.Value.Year, EdDtEnd.Value.Month,
                        DateTime.DaysInMonth(EdDtEnd.Value.Year, EdDtEnd.Value.Month));
            }
        }

        /// <summary>
        /// The detail grid is refilled from the current cell's Tag, one row per string array.
        /// Without a Tag it stays empty, and ShowEventDetRows still runs, leaving only the
        /// all-events entry in the description list.
        /// </summary>
        private void GrdEvent_SelectionChanged(object sender, EventArgs e)
        {
            GrdDetail.Rows.Clear();
            if (GrdEvent.CurrentCell != null && GrdEvent.CurrentCell.Tag != null)
            {
                foreach (string[] item in (object[])GrdEvent.CurrentCell.Tag)
                    GrdDetail.Rows.Add(item);
            }
            ShowEventDetRows();

        }

        /// <summary>
        /// On a tab change the summary labels are hidden, and btnStat is shown only when the new
        /// tab's grid has any rows at all, whether visible or not. The Event tab falls to default
        /// and hides it.
        /// </summary>
        private void TC_SelectedIndexChanged(object sender, EventArgs e)
        {
            PreparePanel();

            textKol.Visible = textKol2.Visible = textKol3.Visible = false;
            textKol4.Visible = textKol5.Visible = textKol6.Visible = false;

            switch ((TabType)GetTabIndex)
            {
                case TabType.Gr:
                    if (GrdGr.RowCount > 0)
                    {
                        btnStat.Visible = true;
                    }
                    else
                    {
                        btnStat.Visible = false;
                    }
                    break;
                case TabType.Gr30:
                    if (GrdGr30.RowCount > 0)
                    {
                        btnStat.Visible = true;
                    }
                    else
                    {
                        btnStat.Visible = false;
                    }
                    break;
                case TabType.Autoread:
                    if (GrdAutoread.RowCount > 0)
                    {
                        btnStat.Visible = true;
                    }
                    else
                    {
                        btnStat.Visible = false;
                    }
                    break;
                case TabType.LastAutoread:
                    if (GrdLastAutoread.RowCount > 0)
                    {
                        btnStat.Visible = true;
                    }
                    else
                    {
                        btnStat.Visible = false;
                    }
                    break;
                default:
                    btnStat.Visible = false;
                    break;
            }
        }

        /// <summary>
        /// Not gated by needFilterRefresh; during export this handler is detached instead.
        /// </summary>
        private void cbCritical_CheckedChanged(object sender, EventArgs e)
        {
            ShowEventDetRows();
        }

        /// <summary>
        /// Skipped while UpdateEventFilter or the export resets the list, so the reset does not
        /// start another refilter.
        /// </summary>
        private void cbFilter_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (needFilterRefresh)
            {
                ShowEventDetRows();
            }
        }

        /// <summary>
        /// Gated like the description filter, because the export changes this check while this
        /// handler stays attached.
        /// </summary>
        private void cbDelDuplicates_CheckedChanged(object sender, EventArgs e)
        {
            if (needFilterRefresh)
            {
                ShowEventDetRows();
            }
        }
    }
}
