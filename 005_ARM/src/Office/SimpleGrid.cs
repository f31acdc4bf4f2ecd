/*
 * Shows report output on a DataGridView as a table document whose rows and columns count from 1.
 * Every writer first goes through Cell, which grows the grid to the address it needs, so callers
 * can write anywhere without sizing the grid first. Create empties the grid and marks it opened.
 * The value, copy and remove methods then fill and reshape it, and Save copies headers and cells
 * into an MsExcel document and saves that. Borders, merging, sheets, macros and window control do
 * nothing here.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Office
{
    /// <summary>
    /// Таблица на экранной сетке DataGridView (отчет в окне программы). Строки и столбцы нумеруются с 1;
    /// сетка растет по мере записи значений. Save сохраняет сетку электронной таблицей (MsExcel).
    /// </summary>
    public class SimpleGrid : ATableDocument
    {
        /// <summary>
        /// Supplied by the caller; this class never creates or disposes the control.
        /// </summary>
        private readonly DataGridView grid;

        public SimpleGrid(DataGridView dg)
        {
            grid = dg;
        }

        /// <summary>
        /// The grid is part of the program.
        /// </summary>
        public override bool IsInstalled()
        {
            LastException = null;
            return true;
        }

        /// <summary>
        /// No COM program stands behind the grid, so the id is empty.
        /// </summary>
        protected override string GetAppId() { return ""; }
        public override string GetDefaultTemplateExt() { return "xls"; }
        public override string GetDefaultDocumentExt() { return "xls"; }

        public override bool Create(string template, int page)
        {
            if (!base.Create(template, page))
                return false;
            // DataGridView refuses to add rows to a bound grid, so any DataSource is dropped
            // first; turning off AllowUserToAddRows keeps the blank new-row line out of RowCount
            // and out of searches.
            grid.DataSource = null;
            grid.AllowUserToAddRows = false;
            grid.Columns.Clear();
            Opened = true;
            return true;
        }

        /// <summary>
        /// Adds columns named c1, c2 and so on, headed by Number2CollumnName, until col exists,
        /// then adds all missing rows in one call. Columns come first because rows can only be
        /// added once columns exist. For example, on an empty grid Cell(3, 2) adds two columns and
        /// three rows and returns grid[1, 2].
        /// </summary>
        private DataGridViewCell Cell(int row, int col)
        {
            while (grid.ColumnCount < col)
                grid.Columns.Add("c" + (grid.ColumnCount + 1), Number2CollumnName(grid.ColumnCount + 1));
            if (grid.RowCount < row)
                grid.Rows.Add(row - grid.RowCount);
            return grid[col - 1, row - 1];
        }

        /// <summary>
        /// Makes sure column at - 1 exists so that index at - 1 is valid, then inserts count blank
        /// text columns there, before 1-based column at.
        /// </summary>
        private void InsertColumns(int at, int count)
        {
            Cell(1, at - 1);
            for (int i = 0; i < count; i++)
                grid.Columns.Insert(at - 1, new DataGridViewTextBoxColumn());
        }

        /// <summary>
        /// insert 2 adds as many rows below <paramref name="row"/> as the block has, insert 3 as many columns.
        /// </summary>
        public override void SetCellValue(int row, int col, object[,] objects, int insert, bool setVal)
        {
            Cell(row, col);
            // Rows.Insert takes a 0-based index, so index row lands just below 1-based row. With
            // row 3 and a block of 2 rows, rows 4 and 5 are inserted and the block is written to
            // rows 3 and 4.
            if (insert == 2)
                grid.Rows.Insert(row, objects.GetLength(0));
            else if (insert == 3)
                InsertColumns(col + 1, objects.GetLength(1));
            if (setVal)
                SetRangeValue(row, col, row + objects.GetLength(0) - 1, col + objects.GetLength(1) - 1, objects);
        }

        public override void SetCellValue(int row, int col, object[,] objects, int insert)
        {
            SetCellValue(row, col, objects, insert, true);
        }

        public override void SetRangeValue(int topleftrow, int topleftcol, int bottomrightrow, int bottomrightrowcol, object[,] vals)
        {
            // Offsets from the array's own lower bounds, so both 0-based and 1-based arrays work.
            // The loops stop at whichever ends first, the rectangle or the array.
            int lb0 = vals.GetLowerBound(0), lb1 = vals.GetLowerBound(1);
            for (int i = 0; i <= bottomrightrow - topleftrow && i < vals.GetLength(0); i++)
                for (int j = 0; j <= bottomrightrowcol - topleftcol && j < vals.GetLength(1); j++)
                    Cell(topleftrow + i, topleftcol + j).Value = vals[lb0 + i, lb1 + j];
        }

        public override object[,] GetRangeValues(int topleftcol, int topleftrow, int bottomrightcol, int bottomrightrow)
        {
            // Takes columns before rows and returns a 1-based array. Cells beyond the grid's
            // current size stay null.
            var values = (object[,])Array.CreateInstance(typeof(object), new[] { bottomrightrow - topleftrow + 1, bottomrightcol - topleftcol + 1 }, new[] { 1, 1 });
            for (int i = topleftrow; i <= Math.Min(bottomrightrow, grid.RowCount); i++)
                for (int j = topleftcol; j <= Math.Min(bottomrightcol, grid.ColumnCount); j++)
                    values[i - topleftrow + 1, j - topleftcol + 1] = grid[j - 1, i - 1].Value;
            return values;
        }

        public override int[] GetLastUsedCellXY()
        {
            // Returns { columns, rows }, and at least { 1, 1 } for an empty grid.
            return new[] { Math.Max(grid.ColumnCount, 1), Math.Max(grid.RowCount, 1) };
        }

        public override void SetColumnHeader(string header, int col)
        {
            // Cell(1, col) creates the column (and a first row) if the header names one that is
            // not there yet.
            Cell(1, col);
            grid.Columns[col - 1].HeaderText = header;
        }

        public override void SetCellNumberFormat(int row, int col, int decPlaces)
        {
            // Standard .NET numeric format; for example, N2 shows 1234.5 with group separators and
            // two decimals.
            Cell(row, col).Style.Format = "N" + decPlaces;
        }

        public override void SetCellColor(int row, int col, Color color)
        {
            Cell(row, col).Style.BackColor = color;
        }

        public override int[] SearchCell(string searchString)
        {
            // Scans row by row and returns { column, row }, 1-based, of the first cell whose text
            // contains the string. Null values convert to an empty string.
            foreach (DataGridViewRow row in grid.Rows)
                foreach (DataGridViewCell cell in row.Cells)
                    if (Convert.ToString(cell.Value).Contains(searchString))
                        return new[] { cell.ColumnIndex + 1, row.Index + 1 };
            return null;
        }

        public override void Replace(string findStr, object[,] objects, InsertMode mode)
        {
            int[] found;
            // Repeats the search after each change. A cell that holds exactly findStr gets the
            // whole block, inserted downward (insert 2) or rightward (insert 3) as mode asks. Any
            // other match has findStr replaced by the block's first value.
            while ((found = SearchCell(findStr)) != null)
            {
                DataGridViewCell cell = grid[found[0] - 1, found[1] - 1];
                if (Convert.ToString(cell.Value) == findStr)
                    SetCellValue(found[1], found[0], objects, mode == InsertMode.Down ? 2 : mode == InsertMode.Right ? 3 : 0, true);
                else
                    cell.Value = Convert.ToString(cell.Value).Replace(findStr, Convert.ToString(objects[objects.GetLowerBound(0), objects.GetLowerBound(1)]));
            }
        }

        public override bool RemoveRange(string range, DeleteMode mode)
        {
            // The parsed range is { column, row, column, row }, clamped to the grid. Removal runs
            // from the far end so earlier indices stay valid. Left removes columns, Up removes
            // rows, and any other mode removes nothing.
            int[] r = ParseRange(range);
            for (int c = Math.Min(r[2], grid.ColumnCount); c >= r[0] && mode == DeleteMode.Left; c--)
                grid.Columns.RemoveAt(c - 1);
            for (int i = Math.Min(r[3], grid.RowCount); i >= r[1] && mode == DeleteMode.Up; i--)
                grid.Rows.RemoveAt(i - 1);
            return true;
        }

        public override void CopyRange(string range, int cnt, InsertMode mode)
        {
            CopyRange(ParseRange(range), cnt, mode);
        }

        /// <summary>
        /// Inserts <paramref name="cnt"/> copies of the values of the range { column, row, column, row } below
        /// it (Down) or right of it (Right).
        /// </summary>
        public override void CopyRange(int[] range, int cnt, InsertMode mode)
        {
            // Creates the range's bottom-right cell so the source exists. For range { 1, 2, 2, 3 }
            // with cnt 2 and Down, h is 2: pass 1 inserts rows at index 3 and copies rows 2–3 into
            // rows 4–5, and pass 2 inserts at index 5 and fills rows 6–7.
            Cell(range[3], range[2]);
            int h = range[3] - range[1] + 1, w = range[2] - range[0] + 1;
            for (int k = 1; k <= cnt; k++)
            {
                if (mode == InsertMode.Down)
                    grid.Rows.Insert(range[3] + (k - 1) * h, h);
                else if (mode == InsertMode.Right)
                    InsertColumns(range[2] + 1 + (k - 1) * w, w);
                for (int i = range[1]; i <= range[3]; i++)
                    for (int j = range[0]; j <= range[2]; j++)
                        Cell(mode == InsertMode.Down ? i + k * h : i, mode == InsertMode.Right ? j + k * w : j).Value = grid[j - 1, i - 1].Value;
            }
        }

        public override void CopyCol(int index)
        {
            // Duplicates every row of one column into a new column placed right after it.
            CopyRange(new[] { index, 1, index, Math.Max(grid.RowCount, 1) }, 1, InsertMode.Right);
        }

        public override void RemoveColumn(string findMarker)
        {
            // Gathers the indices of columns with a cell exactly equal to the marker, each index
            // once, and deletes from the highest down so the remaining indices do not shift.
            foreach (int c in grid.Rows.Cast<DataGridViewRow>().SelectMany(r => r.Cells.Cast<DataGridViewCell>())
                .Where(c => Convert.ToString(c.Value) == findMarker).Select(c => c.ColumnIndex).Distinct().OrderByDescending(c => c).ToList())
                grid.Columns.RemoveAt(c);
        }

        public override void RemoveRow(string findMarker)
        {
            // ToList takes a snapshot first, because removing rows while enumerating the live
            // collection would change it mid-loop.
            foreach (DataGridViewRow r in grid.Rows.Cast<DataGridViewRow>().Where(r => r.Cells.Cast<DataGridViewCell>()
                .Any(c => Convert.ToString(c.Value) == findMarker)).ToList())
                grid.Rows.Remove(r);
        }

        public override void ClearSelection()
        {
            grid.ClearSelection();
        }

        /// <summary>
        /// Saves the column headers and the cells as a spreadsheet.
        /// </summary>
        public override bool Save(string outFile)
        {
            var table = new MsExcel();
            // Headers go to row 1 of the spreadsheet and cell values to the rows below, so grid
            // row n becomes sheet row n + 1.
            table.Create(outFile, 1);
            for (int j = 1; j <= grid.ColumnCount; j++)
                table.SetCellValue(1, j, grid.Columns[j - 1].HeaderText);
            if (grid.RowCount > 0)
                table.SetRangeValue(2, 1, grid.RowCount + 1, grid.ColumnCount, GetRangeValues(1, 1, grid.ColumnCount, grid.RowCount));
            bool saved = table.Save(outFile);
            // The spreadsheet's error is copied so callers of this grid see why saving failed.
            LastException = table.LastException;
            return saved;
        }

        // A grid on screen has one page, no borders, merged cells, text formats, backup or macros, and is
        // shown and closed with its window.
        public override void SetCellTextFormat(int row, int col) { }
        public override void SetRangeBorder(int row, int colCount, int lineStyle) { }
        public override void MergeCells(int topLeftRow, int topLeftCol, int bottomRightRow, int bottomRightCol) { }
        public override void Merge() { }
        public override void BackupRange(string range) { }
        public override void RestoreRange(string ragne) { }
        public override object CreateSheet(string name, bool hidden) { return null; }
        public override void OpenSheet(int page) { }
        public override void ExecMacro(string makroName) { }
        public override void Show() { }
        public override void Release() { }
        public override void Close() { }
        public override void Quit() { }
    }
}
