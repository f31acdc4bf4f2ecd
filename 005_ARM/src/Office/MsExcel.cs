// Stand-in for MS Excel driven by COM automation ("Excel.Application"), which these machines lack:
// the table document works on the file itself through NPOI, which reads and writes .xls and .xlsx.
// Show opens no program: it saves the document into the temp folder and logs the file name.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using ARM;
using ARM.Properties;
using NPOI.HSSF.UserModel;
using NPOI.SS;
using NPOI.SS.Formula;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

namespace Office
{
    /// <summary>
    /// Электронная таблица MS Excel (.xls, .xlsx). Строки и столбцы нумеруются с 1.
    /// </summary>
    public class MsExcel : ATableDocument
    {
        /// <summary>
        /// The open workbook: null until Create succeeds and after Close, and replaced by CarryOver
        /// when a save changes the format.
        /// </summary>
        protected IWorkbook book;
        /// <summary>
        /// The current sheet that every cell, row and column method works on.
        /// </summary>
        protected ISheet sheet;
        /// <summary>
        /// Style copies made by Restyle, keyed by "source style index|change key", so the same
        /// change on the same style reuses one copy instead of adding a new style per cell.
        /// </summary>
        private readonly Dictionary<string, ICellStyle> styles = new Dictionary<string, ICellStyle>();
        /// <summary>
        /// The next .xls palette index a new colour takes; it counts down from 63 and is reset
        /// whenever the workbook changes.
        /// </summary>
        private short paletteSlot = 63;

        public static bool IsCorrectExt(string fileName)
        {
            // Matches .xls, .xlt, .xlsx, .xlsm, .xltx and .xltm in any letter case; a null name
            // gives "" and does not match.
            return Regex.IsMatch(Path.GetExtension(fileName ?? ""), @"^\.xl[st][xm]?$", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// The workbook is read and written by the program itself, so it is always there.
        /// </summary>
        public override bool IsInstalled()
        {
            // Clears any earlier error; the check itself needs nothing installed.
            LastException = null;
            return true;
        }

        protected override string GetAppId() { return "Excel.Application"; }
        public override string GetDefaultTemplateExt() { return "xls"; }
        public override string GetDefaultTemplateExtX() { return "xlsx"; }
        /// <summary>
        /// Follows the loaded workbook's type, so an .xlsx template gives "xlsx" and anything else
        /// "xls".
        /// </summary>
        public override string GetDefaultDocumentExt() { return book is XSSFWorkbook ? "xlsx" : "xls"; }

        public override bool Create(string template, int page)
        {
            // base.Create runs first, and its failure ends the call.
            if (!base.Create(template, page))
                return false;
            try
            {
                // The style cache and palette slot belong to the previous workbook, so they are
                // reset.
                styles.Clear();
                paletteSlot = 63;
                if (!string.IsNullOrEmpty(template) && File.Exists(template))
                {
                    // FileShare.ReadWrite lets a template that another process holds open still be
                    // read, and WorkbookFactory picks the format from the file's content.
                    using (var fs = new FileStream(template, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        book = WorkbookFactory.Create(fs);
                }
                else
                {
                    // Without a template file, the format follows the Template name: .xls/.xlt
                    // give the old format, and anything else, including no name, gives .xlsx.
                    book = NewBook(Template);
                    // At least one sheet is made; for example, page 0 or 1 gives just "Sheet1",
                    // and page 3 gives Sheet1 to Sheet3.
                    for (int i = 1; i <= Math.Max(page, 1); i++)
                        book.CreateSheet("Sheet" + i);
                }
                // The first sheet becomes current, whether the book was loaded or made.
                sheet = book.GetSheetAt(0);
                Opened = true;
                return true;
            }
            catch (Exception exception)
            {
                LastException = exception;
                return false;
            }
        }

        private static IWorkbook NewBook(string fileName)
        {
            // Only .xls and .xlt give HSSFWorkbook; any other extension, or none, gives
            // XSSFWorkbook.
            return Regex.IsMatch(Path.GetExtension(fileName ?? ""), @"^\.xl[st]$", RegexOptions.IgnoreCase) ? (IWorkbook)new HSSFWorkbook() : new XSSFWorkbook();
        }

        /// <summary>
        /// Saves in the format of the file name's extension (.xls or .xlsx/.xlsm); a workbook of the other
        /// format is carried over by its values, formulas, merged cells and column widths.
        /// </summary>
        public override bool Save(string outFile)
        {
            if (book == null || !base.Save(outFile))
                return false;
            try
            {
                string ext = Path.GetExtension(outFile);
                // When the extension and the workbook's format disagree, the content is copied
                // into a workbook of the right type. For example, an HSSF book saved as "out.xlsx"
                // is carried over into XSSF first.
                if (Regex.IsMatch(ext, @"^\.xl[st]$", RegexOptions.IgnoreCase) && book is XSSFWorkbook
                    || Regex.IsMatch(ext, @"^\.xl[st][xm]$", RegexOptions.IgnoreCase) && book is HSSFWorkbook)
                    CarryOver(NewBook(outFile));
                // Evaluating stores the formula results in the file; a failure is ignored, as the
                // comment says.
                try { book.GetCreationHelper().CreateFormulaEvaluator().EvaluateAll(); }
                catch (Exception) { } // a function NPOI cannot compute is computed when the file is opened
                // Each sheet is flagged so that Excel recalculates its formulas when the file is
                // opened.
                for (int i = 0; i < book.NumberOfSheets; i++)
                    book.GetSheetAt(i).ForceFormulaRecalculation = true;
                // FileMode.Create overwrites an existing file.
                using (var fs = new FileStream(outFile, FileMode.Create, FileAccess.Write))
                    book.Write(fs, true);
                return true;
            }
            catch (Exception exception)
            {
                LastException = exception;
                return false;
            }
        }

        /// <summary>
        /// Styles are not carried over (sameBook false), because a style belongs to the workbook
        /// that made it.
        /// </summary>
        private void CarryOver(IWorkbook to)
        {
            for (int s = 0; s < book.NumberOfSheets; s++)
            {
                ISheet from = book.GetSheetAt(s), dest = to.CreateSheet(from.SheetName);
                int cols = 0;
                foreach (IRow row in from)
                {
                    IRow r = dest.CreateRow(row.RowNum);
                    r.Height = row.Height;
                    foreach (ICell cell in row)
                        CopyCell(cell, r.CreateCell(cell.ColumnIndex), null, false);
                    // LastCellNum is one past the last cell's index, so cols ends as the column
                    // count of the widest row.
                    cols = Math.Max(cols, row.LastCellNum);
                }
                for (int c = 0; c < cols; c++)
                    dest.SetColumnWidth(c, from.GetColumnWidth(c));
                foreach (CellRangeAddress region in from.MergedRegions)
                    dest.AddMergedRegion(region);
            }
            // The current sheet's index is taken before the swap, so the same position stays
            // current in the new book.
            int index = book.GetSheetIndex(sheet);
            book = to;
            sheet = book.GetSheetAt(index);
            styles.Clear();
            paletteSlot = 63;
        }

        public override void Show()
        {
            if (book == null)
                return;
            // The file is named after the document's Name in the temp folder, with the current
            // format's extension; when Save fails, its LastException remains.
            string file = Path.Combine(Path.GetTempPath(), Name + "." + GetDefaultDocumentExt());
            if (Save(file))
                MainVar.Logger?.ToLog(CommonResource.cSaveTempl + ": " + file);
        }

        /// <summary>
        /// Close only drops the references, so releasing needs nothing more.
        /// </summary>
        public override void Release() { Close(); }

        public override void Close()
        {
            // Nothing is written; unsaved changes are lost.
            book = null;
            sheet = null;
            Opened = false;
        }

        public override void Quit() { Close(); }

        #region Cells

        /// <summary>
        /// Turns 1-based coordinates into NPOI's 0-based ones and creates the row and cell when
        /// they are missing; for example, (1, 1) is row 0, column 0.
        /// </summary>
        private ICell Cell(int row, int col)
        {
            IRow r = sheet.GetRow(row - 1) ?? sheet.CreateRow(row - 1);
            return r.GetCell(col - 1) ?? r.CreateCell(col - 1);
        }

        /// <summary>
        /// A formula reports its cached result type; a date-formatted number becomes a DateTime and
        /// any other number a double. Blank, error and other cells give null.
        /// </summary>
        private static object CellValue(ICell cell)
        {
            if (cell == null)
                return null;
            switch (cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType)
            {
                case CellType.Numeric:
                    return DateUtil.IsCellDateFormatted(cell) ? (object)cell.DateCellValue : cell.NumericCellValue;
                case CellType.String:
                    return cell.StringCellValue;
                case CellType.Boolean:
                    return cell.BooleanCellValue;
                default:
                    return null;
            }
        }

        private void Put(int row, int col, object value)
        {
            ICell cell = Cell(row, col);
            // A formula cell is blanked first, so the new value replaces the formula.
            if (cell.CellType == CellType.Formula)
                cell.SetBlank();
            // A null value gives TypeCode.Empty, so null and DBNull both blank the cell.
            TypeCode code = value == null ? TypeCode.Empty : Type.GetTypeCode(value.GetType());
            if (code == TypeCode.Empty || code == TypeCode.DBNull)
                cell.SetBlank();
            else if (code == TypeCode.Boolean)
                cell.SetCellValue((bool)value);
            else if (code >= TypeCode.SByte && code <= TypeCode.Decimal)
                cell.SetCellValue(System.Convert.ToDouble(value));
            else if (code == TypeCode.DateTime)
            {
                var date = (DateTime)value;
                cell.SetCellValue(date);
                // A cell that already has a date format keeps it; otherwise midnight values get a
                // date-only format, and others, such as a time of 10:30, also show hours and
                // minutes.
                if (!DateUtil.IsCellDateFormatted(cell))
                    SetFormat(cell, date.TimeOfDay == TimeSpan.Zero ? "dd.mm.yyyy" : "dd.mm.yyyy hh:mm");
            }
            else
                cell.SetCellValue(value.ToString());
        }

        /// <summary>
        /// Gives the cell a copy of its style changed by <paramref name="change"/>; copies are shared by key.
        /// </summary>
        private void Restyle(ICell cell, string key, Action<ICellStyle> change)
        {
            ICellStyle style;
            // The lookup is by the cell's current style index plus the change key.
            if (!styles.TryGetValue(cell.CellStyle.Index + "|" + key, out style))
            {
                style = book.CreateCellStyle();
                style.CloneStyleFrom(cell.CellStyle);
                change(style);
                styles[cell.CellStyle.Index + "|" + key] = style;
                // The copy is stored under its own index as well, so restyling a cell that already
                // has it with the same key reuses it. For example, style 5 with key k creates
                // style 20, and both "5|k" and "20|k" map to 20.
                styles[style.Index + "|" + key] = style;
            }
            cell.CellStyle = style;
        }

        private void SetFormat(ICell cell, string format)
        {
            // The format string is part of the key, so each format gets its own copy of a style.
            Restyle(cell, "f" + format, s => s.DataFormat = book.CreateDataFormat().GetFormat(format));
        }

        public override void SetCellValue(int row, int col, object[,] objects, int insert)
        {
            // The values are always written in this overload.
            SetCellValue(row, col, objects, insert, true);
        }

        /// <summary>
        /// Writes the block at (row, col). insert 2 first adds as many rows below <paramref name="row"/> as
        /// the block has (formatted as that row), insert 3 as many columns right of <paramref name="col"/>,
        /// so the block is followed by a fresh copy of the row (column) it was written into.
        /// </summary>
        public override void SetCellValue(int row, int col, object[,] objects, int insert, bool setVal)
        {
            // The block is h rows by w columns. insert 2 opens h rows below row, styled as row;
            // insert 3 opens w columns right of col; any other value writes in place.
            int h = objects.GetLength(0), w = objects.GetLength(1);
            // For example, at row 5 with a 3-row block, rows 6–8 are inserted styled as row 5, the
            // block fills rows 5–7, and row 8 is left as a fresh copy of row 5.
            if (insert == 2)
                InsertRows(row + 1, h, row);
            else if (insert == 3)
                InsertColumns(col + 1, w, col);
            if (setVal)
                SetRangeValue(row, col, row + h - 1, col + w - 1, objects);
        }

        public override void SetRangeValue(int topleftrow, int topleftcol, int bottomrightrow, int bottomrightrowcol, object[,] vals)
        {
            int lb0 = vals.GetLowerBound(0), lb1 = vals.GetLowerBound(1);
            // Writing stops at whichever ends first, the range or the array, and the array's lower
            // bounds are honoured, so a 1-based array from GetRangeValues can be written back.
            for (int i = 0; i <= bottomrightrow - topleftrow && i < vals.GetLength(0); i++)
                for (int j = 0; j <= bottomrightrowcol - topleftcol && j < vals.GetLength(1); j++)
                    Put(topleftrow + i, topleftcol + j, vals[lb0 + i, lb1 + j]);
        }

        /// <summary>
        /// Values of the range as an array indexed [row, column] from 1, as the COM Range gives them.
        /// </summary>
        public override object[,] GetRangeValues(int topleftcol, int topleftrow, int bottomrightcol, int bottomrightrow)
        {
            // The array is built with lower bounds 1 and 1; note the parameter order here is
            // column, row, column, row.
            var values = (object[,])Array.CreateInstance(typeof(object), new[] { bottomrightrow - topleftrow + 1, bottomrightcol - topleftcol + 1 }, new[] { 1, 1 });
            for (int i = topleftrow; i <= bottomrightrow; i++)
            {
                IRow r = sheet.GetRow(i - 1);
                // A missing row leaves its entries null, and cells are read without being created.
                for (int j = topleftcol; j <= bottomrightcol && r != null; j++)
                    values[i - topleftrow + 1, j - topleftcol + 1] = CellValue(r.GetCell(j - 1));
            }
            return values;
        }

        /// <summary>
        /// The last used cell as { column, row }.
        /// </summary>
        public override int[] GetLastUsedCellXY()
        {
            // Starting at 1 means an empty sheet reports { 1, 1 }.
            int rows = 1, cols = 1;
            foreach (IRow r in sheet)
                if (r.LastCellNum > 0)
                {
                    rows = Math.Max(rows, r.RowNum + 1);
                    cols = Math.Max(cols, r.LastCellNum);
                }
            return new[] { cols, rows };
        }

        public override int[] SearchCell(string searchString)
        {
            // Cells are compared by their values' text in row order, and the first match is
            // returned as 1-based { column, row }; null when none matches.
            foreach (IRow r in sheet)
                foreach (ICell c in r)
                    if (Convert.ToString(CellValue(c)).Contains(searchString))
                        return new[] { c.ColumnIndex + 1, r.RowNum + 1 };
            return null;
        }

        private List<ICell> FindCells(string text, bool whole)
        {
            var found = new List<ICell>();
            foreach (IRow r in sheet)
                foreach (ICell c in r)
                    if (c.CellType == CellType.String && (whole ? c.StringCellValue == text : c.StringCellValue.Contains(text)))
                        found.Add(c);
            return found;
        }

        /// <summary>
        /// A cell holding just <paramref name="findStr"/> takes the block (inserting rows or columns by
        /// <paramref name="mode"/>); inside a longer text the marker is replaced by the first value.
        /// </summary>
        public override void Replace(string findStr, object[,] objects, InsertMode mode)
        {
            List<ICell> found = FindCells(findStr, false);
            // Markers are handled from the last one back, so rows or columns inserted for a marker
            // do not shift markers still waiting.
            for (int i = found.Count - 1; i >= 0; i--)
            {
                ICell c = found[i];
                // Down maps to insert 2, Right to insert 3, and any other mode writes in place.
                if (c.StringCellValue == findStr)
                    SetCellValue(c.RowIndex + 1, c.ColumnIndex + 1, objects, mode == InsertMode.Down ? 2 : mode == InsertMode.Right ? 3 : 0, true);
                else
                    c.SetCellValue(c.StringCellValue.Replace(findStr, Convert.ToString(objects[objects.GetLowerBound(0), objects.GetLowerBound(1)])));
            }
        }

        public override void SetCellNumberFormat(int row, int col, int decPlaces)
        {
            // For example, 2 gives "0.00", and 0 or a negative count gives "0".
            SetFormat(Cell(row, col), decPlaces > 0 ? "0." + new string('0', decPlaces) : "0");
        }

        public override void SetCellTextFormat(int row, int col)
        {
            // "@" is the text format.
            SetFormat(Cell(row, col), "@");
        }

        public override void SetRangeBorder(int row, int colCount, int lineStyle)
        {
            // Only -4119 gives a double border; every other value gives a thin one.
            BorderStyle border = lineStyle == -4119 ? BorderStyle.Double : BorderStyle.Thin;
            // All four sides of columns 1..colCount of the row are set.
            for (int col = 1; col <= colCount; col++)
                Restyle(Cell(row, col), "b" + border, s => s.BorderTop = s.BorderBottom = s.BorderLeft = s.BorderRight = border);
        }

        public override void SetCellColor(int row, int col, Color color)
        {
            // An empty colour leaves the cell unchanged.
            if (color.IsEmpty)
                return;
            // The ARGB value is part of the key, so each colour gets its own style copy.
            Restyle(Cell(row, col), "c" + color.ToArgb(), s =>
            {
                s.FillPattern = FillPattern.SolidForeground;
                // An .xlsx style takes the RGB colour directly.
                if (s is XSSFCellStyle x)
                    x.SetFillForegroundColor(new XSSFColor(new[] { color.R, color.G, color.B }));
                else
                {
                    // an .xls file has a palette of 56 colours: a colour it lacks takes a slot from the end
                    HSSFPalette palette = ((HSSFWorkbook)book).GetCustomPalette();
                    // A colour missing from the palette overwrites slot 63 first, then 62, and so
                    // on.
                    if (palette.FindColor(color.R, color.G, color.B) == null)
                        palette.SetColorAtIndex(paletteSlot--, color.R, color.G, color.B);
                    s.FillForegroundColor = palette.FindColor(color.R, color.G, color.B).Indexed;
                }
            });
        }

        public override void MergeCells(int topLeftRow, int topLeftCol, int bottomRightRow, int bottomRightCol)
        {
            // The 1-based corners become a 0-based region.
            var region = new CellRangeAddress(topLeftRow - 1, bottomRightRow - 1, topLeftCol - 1, bottomRightCol - 1);
            // A single cell is not merged.
            if (region.NumberOfCells < 2)
                return;
            // Regions that overlap the new one are removed from the last index back, so the
            // indices still to check stay valid.
            for (int i = sheet.NumMergedRegions - 1; i >= 0; i--)
                if (sheet.GetMergedRegion(i).Intersects(region))
                    sheet.RemoveMergedRegion(i);
            sheet.AddMergedRegion(region);
        }

        /// <summary>
        /// Splits the merged cells of the current sheet.
        /// </summary>
        public override void Merge()
        {
            // Every region is removed, from the last back, so the indices stay valid.
            for (int i = sheet.NumMergedRegions - 1; i >= 0; i--)
                sheet.RemoveMergedRegion(i);
        }

        #endregion

        #region Ranges, rows and columns

        public override bool RemoveRange(string range, DeleteMode mode)
        {
            try
            {
                // ParseRange gives { column, row, column, row }; Left deletes the columns, Up the
                // rows, and other modes change nothing but still return true.
                int[] r = ParseRange(range);
                if (mode == DeleteMode.Left)
                    DeleteColumns(r[0], r[2] - r[0] + 1);
                else if (mode == DeleteMode.Up)
                    DeleteRows(r[1], r[3] - r[1] + 1);
                return true;
            }
            catch (Exception exception)
            {
                LastException = exception;
                return false;
            }
        }

        public override void CopyRange(string range, int cnt, InsertMode mode)
        {
            CopyRange(ParseRange(range), cnt, mode);
        }

        /// <summary>
        /// Inserts <paramref name="cnt"/> copies of the range { column, row, column, row } right below it
        /// (Down, whole rows are inserted) or right of it (Right, whole columns are inserted).
        /// </summary>
        public override void CopyRange(int[] range, int cnt, InsertMode mode)
        {
            // For example, rows 2–3 (h = 2) copied twice Down: k = 1 inserts 2 rows at 4 and
            // copies the block by 2 (rows 4–5), and k = 2 inserts at 6 and copies by 4 (rows 6–7).
            // The inserted rows get no style of their own; CopyBlock brings the styles.
            int h = range[3] - range[1] + 1, w = range[2] - range[0] + 1;
            for (int k = 1; k <= cnt; k++)
            {
                if (mode == InsertMode.Down)
                {
                    InsertRows(range[3] + 1 + (k - 1) * h, h, 0);
                    CopyBlock(range, k * h, 0);
                }
                else if (mode == InsertMode.Right)
                {
                    InsertColumns(range[2] + 1 + (k - 1) * w, w, 0);
                    CopyBlock(range, 0, k * w);
                }
            }
        }

        public override void CopyCol(int index)
        {
            // Column index from row 1 down to the last used row is copied once, to its right.
            CopyRange(new[] { index, 1, index, GetLastUsedCellXY()[1] }, 1, InsertMode.Right);
        }

        public override void RemoveColumn(string findMarker)
        {
            // The set drops duplicate columns, and deleting from the highest down keeps lower
            // column numbers valid.
            var cols = new SortedSet<int>();
            foreach (ICell c in FindCells(findMarker, true))
                cols.Add(c.ColumnIndex + 1);
            foreach (int col in cols.Reverse())
                DeleteColumns(col, 1);
        }

        public override void RemoveRow(string findMarker)
        {
            // Same as RemoveColumn, for rows.
            var rows = new SortedSet<int>();
            foreach (ICell c in FindCells(findMarker, true))
                rows.Add(c.RowIndex + 1);
            foreach (int row in rows.Reverse())
                DeleteRows(row, 1);
        }

        public override void BackupRange(string range)
        {
            // The hidden backup sheet is created on first use, and the range is copied to the same
            // addresses on it.
            ISheet backup = book.GetSheet(defaultBackupSheetName) ?? (ISheet)CreateSheet(defaultBackupSheetName, true);
            CopyBetween(sheet, backup, ParseRange(range));
        }

        public override void RestoreRange(string ragne)
        {
            // Without a backup sheet nothing is restored.
            ISheet backup = book.GetSheet(defaultBackupSheetName);
            if (backup != null)
                CopyBetween(backup, sheet, ParseRange(ragne));
        }

        private void CopyBetween(ISheet from, ISheet to, int[] range)
        {
            // The inclusive 1-based range is walked in 0-based indices; destination rows are
            // created as needed, and a source with no cell removes the destination cell.
            for (int i = range[1] - 1; i < range[3]; i++)
            {
                IRow r = from.GetRow(i);
                for (int j = range[0] - 1; j < range[2]; j++)
                {
                    ICell c = r?.GetCell(j);
                    IRow dest = to.GetRow(i) ?? to.CreateRow(i);
                    if (c != null)
                        CopyCell(c, dest.GetCell(j) ?? dest.CreateCell(j), null, true);
                    else if (dest.GetCell(j) != null)
                        dest.RemoveCell(dest.GetCell(j));
                }
            }
        }

        public override object CreateSheet(string name, bool hidden)
        {
            ISheet created = book.CreateSheet(name);
            // The new sheet is hidden through its index, when asked.
            if (hidden)
                book.SetSheetHidden(book.GetSheetIndex(created), SheetState.Hidden);
            return created;
        }

        public override void OpenSheet(int page)
        {
            // page is 1-based; the sheet becomes both current and the workbook's active sheet.
            sheet = book.GetSheetAt(page - 1);
            book.SetActiveSheet(page - 1);
        }

        /// <summary>
        /// A file has no selection.
        /// </summary>
        public override void ClearSelection() { }

        /// <summary>
        /// No macro engine reads the file here, so a macro is not run.
        /// </summary>
        public override void ExecMacro(string makroName) { }

        /// <summary>
        /// A sheet has no column headers of its own (the grid document has).
        /// </summary>
        public override void SetColumnHeader(string header, int col) { }

        private SpreadsheetVersion Version
        {
            // The format's row and column limits, which the formula shifters need.
            get { return book is XSSFWorkbook ? SpreadsheetVersion.EXCEL2007 : SpreadsheetVersion.EXCEL97; }
        }

        private int ExternIndex(ISheet s)
        {
            int index = book.GetSheetIndex(s);
            // HSSF formulas refer to sheets through the workbook's extern sheet table, while XSSF
            // uses the sheet index directly.
            return book is HSSFWorkbook h ? h.Workbook.CheckExternSheet(index) : index;
        }

        private string Shift(string formula, FormulaShifter shifter, ISheet s)
        {
            var parsing = book is XSSFWorkbook x ? (IFormulaParsingWorkbook)XSSFEvaluationWorkbook.Create(x) : HSSFEvaluationWorkbook.Create((HSSFWorkbook)book);
            var ptgs = FormulaParser.Parse(formula, parsing, FormulaType.Cell, book.GetSheetIndex(s));
            // The formula is parsed into tokens, adjusted and rendered again; when nothing
            // changed, the original text is returned.
            return shifter.AdjustFormula(ptgs, ExternIndex(s)) ? FormulaRenderer.ToFormulaString((IFormulaRenderingWorkbook)parsing, ptgs) : formula;
        }

        /// <summary>
        /// Adjusts the references of every formula of the workbook (after columns have moved).
        /// </summary>
        private void ShiftFormulas(FormulaShifter shifter)
        {
            // Every sheet is checked, since a formula on another sheet can refer to the moved
            // columns.
            for (int s = 0; s < book.NumberOfSheets; s++)
                foreach (IRow r in book.GetSheetAt(s))
                    foreach (ICell c in r)
                        if (c.CellType == CellType.Formula)
                            c.SetCellFormula(Shift(c.CellFormula, shifter, book.GetSheetAt(s)));
        }

        private void CopyCell(ICell from, ICell to, FormulaShifter shifter, bool sameBook)
        {
            // Styles are shared only within the same workbook.
            if (sameBook)
                to.CellStyle = from.CellStyle;
            switch (from.CellType)
            {
                case CellType.Formula:
                    // A formula is copied as is, or with its references moved by the shifter;
                    // error codes are kept, and blank or other types become blank.
                    to.SetCellFormula(shifter == null ? from.CellFormula : Shift(from.CellFormula, shifter, from.Sheet));
                    break;
                case CellType.Numeric:
                    to.SetCellValue(from.NumericCellValue);
                    break;
                case CellType.String:
                    to.SetCellValue(from.StringCellValue);
                    break;
                case CellType.Boolean:
                    to.SetCellValue(from.BooleanCellValue);
                    break;
                case CellType.Error:
                    to.SetCellErrorValue(from.ErrorCellValue);
                    break;
                default:
                    to.SetBlank();
                    break;
            }
        }

        /// <summary>
        /// Copies the cells, merged cells and row heights (column widths) of the range
        /// { column, row, column, row } by <paramref name="rows"/> down and <paramref name="cols"/> right.
        /// </summary>
        private void CopyBlock(int[] range, int rows, int cols)
        {
            // A non-zero rows offset makes a row-copy shifter, and otherwise a column-copy
            // shifter, so relative references move with the block.
            FormulaShifter shifter = rows != 0
                ? FormulaShifter.CreateForRowCopy(ExternIndex(sheet), sheet.SheetName, range[1] - 1, range[3] - 1, rows, Version)
                : FormulaShifter.CreateForColumnCopy(ExternIndex(sheet), sheet.SheetName, range[0] - 1, range[2] - 1, cols, Version);
            for (int i = range[1] - 1; i < range[3]; i++)
            {
                IRow r = sheet.GetRow(i);
                // A missing source row is skipped, and its destination row is left untouched.
                if (r == null)
                    continue;
                IRow dest = sheet.GetRow(i + rows) ?? sheet.CreateRow(i + rows);
                // Row heights are copied only for downward copies, and column widths only for
                // copies to the right.
                if (rows != 0)
                    dest.Height = r.Height;
                for (int j = range[0] - 1; j < range[2]; j++)
                    if (r.GetCell(j) != null)
                        CopyCell(r.GetCell(j), dest.GetCell(j + cols) ?? dest.CreateCell(j + cols), shifter, true);
            }
            for (int j = range[0] - 1; j < range[2] && cols != 0; j++)
                sheet.SetColumnWidth(j + cols, sheet.GetColumnWidth(j));
            // Only merged regions lying wholly inside the block are repeated at the offset;
            // regions that only overlap it are not.
            var block = new CellRangeAddress(range[1] - 1, range[3] - 1, range[0] - 1, range[2] - 1);
            foreach (CellRangeAddress m in sheet.MergedRegions)
                if (block.IsInRange(m.FirstRow, m.FirstColumn) && block.IsInRange(m.LastRow, m.LastColumn))
                    sheet.AddMergedRegion(new CellRangeAddress(m.FirstRow + rows, m.LastRow + rows, m.FirstColumn + cols, m.LastColumn + cols));
        }

        /// <summary>
        /// Inserts <paramref name="count"/> empty rows at <paramref name="at"/>; with <paramref name="styleRow"/>
        /// above 0 they are formatted as that row (after the shift).
        /// </summary>
        private void InsertRows(int at, int count, int styleRow)
        {
            // Rows from at on are moved down when any exist, keeping their heights.
            if (at - 1 <= sheet.LastRowNum)
                sheet.ShiftRows(at - 1, sheet.LastRowNum, count, true, false);
            // styleRow is 1-based and read after the shift. For example, InsertRows(6, 3, 5) moves
            // rows 6.. down by 3, and rows 6–8 take row 5's height and cell styles; 0 leaves them
            // unformatted.
            IRow model = styleRow > 0 ? sheet.GetRow(styleRow - 1) : null;
            for (int i = at - 1; i < at - 1 + count && model != null; i++)
            {
                IRow r = sheet.GetRow(i) ?? sheet.CreateRow(i);
                r.Height = model.Height;
                foreach (ICell c in model)
                    (r.GetCell(c.ColumnIndex) ?? r.CreateCell(c.ColumnIndex)).CellStyle = c.CellStyle;
            }
        }

        private void DeleteRows(int at, int count)
        {
            // Merged regions wholly inside the deleted rows are removed first, then the rows, and
            // then the rows below move up by count.
            for (int i = sheet.NumMergedRegions - 1; i >= 0; i--)
                if (sheet.GetMergedRegion(i).FirstRow >= at - 1 && sheet.GetMergedRegion(i).LastRow < at - 1 + count)
                    sheet.RemoveMergedRegion(i);
            for (int i = at - 1; i < at - 1 + count; i++)
                if (sheet.GetRow(i) != null)
                    sheet.RemoveRow(sheet.GetRow(i));
            if (at - 1 + count <= sheet.LastRowNum)
                sheet.ShiftRows(at - 1 + count, sheet.LastRowNum, -count, true, false);
        }

        /// <summary>
        /// Inserts <paramref name="count"/> empty columns at <paramref name="at"/>; with <paramref name="styleCol"/>
        /// above 0 they are formatted as that column.
        /// </summary>
        private void InsertColumns(int at, int count, int styleCol)
        {
            // The columns from at on are moved right to open the gap before it is styled.
            MoveColumns(at, count);
            foreach (IRow r in sheet)
            {
                // styleCol is read after the move, per row; 0 leaves the new cells unstyled, and
                // widths are copied only when styleCol is above 0.
                ICell model = styleCol > 0 ? r.GetCell(styleCol - 1) : null;
                for (int j = at - 1; j < at - 1 + count && model != null; j++)
                    (r.GetCell(j) ?? r.CreateCell(j)).CellStyle = model.CellStyle;
            }
            for (int j = at - 1; j < at - 1 + count && styleCol > 0; j++)
                sheet.SetColumnWidth(j, sheet.GetColumnWidth(styleCol - 1));
        }

        private void DeleteColumns(int at, int count)
        {
            // Merged regions wholly inside the deleted columns are removed first, then the cells,
            // and then the columns to the right move left by count.
            for (int i = sheet.NumMergedRegions - 1; i >= 0; i--)
                if (sheet.GetMergedRegion(i).FirstColumn >= at - 1 && sheet.GetMergedRegion(i).LastColumn < at - 1 + count)
                    sheet.RemoveMergedRegion(i);
            foreach (IRow r in sheet)
                for (int j = at - 1; j < at - 1 + count; j++)
                    if (r.GetCell(j) != null)
                        r.RemoveCell(r.GetCell(j));
            MoveColumns(at + count, -count);
        }

        /// <summary>
        /// Moves the columns from <paramref name="from"/> on by <paramref name="by"/> (the place they leave
        /// must be empty), with their widths, merged cells and the formulas that refer to them.
        /// </summary>
        private void MoveColumns(int from, int by)
        {
            // The last used column is 1-based, and nothing lies to move when from is beyond it.
            int last = GetLastUsedCellXY()[0];
            if (from > last)
                return;
            foreach (IRow r in sheet)
            {
                // The cells are collected first, because the row is changed while they are moved.
                var cells = new List<ICell>();
                foreach (ICell c in r)
                    if (c.ColumnIndex >= from - 1)
                        cells.Add(c);
                // A move right starts from the rightmost cell, so no cell is overwritten before it
                // has moved; for example, with by = 2, column E goes to G before C goes to E.
                if (by > 0)
                    cells.Reverse();
                foreach (ICell c in cells)
                {
                    // Each cell is copied to its new column with its style, and then the original
                    // is removed.
                    CopyCell(c, r.CreateCell(c.ColumnIndex + by), null, true);
                    r.RemoveCell(c);
                }
            }
            // Widths are copied in the same order as the cells, for the same reason.
            if (by > 0)
                for (int j = last - 1; j >= from - 1; j--)
                    sheet.SetColumnWidth(j + by, sheet.GetColumnWidth(j));
            else
                for (int j = from - 1; j < last; j++)
                    sheet.SetColumnWidth(j + by, sheet.GetColumnWidth(j));
            var moved = new List<CellRangeAddress>();
            // Merged regions starting at or right of from are removed, from the last back, and
            // added again shifted by by.
            for (int i = sheet.NumMergedRegions - 1; i >= 0; i--)
                if (sheet.GetMergedRegion(i).FirstColumn >= from - 1)
                {
                    moved.Add(sheet.GetMergedRegion(i));
                    sheet.RemoveMergedRegion(i);
                }
            foreach (CellRangeAddress m in moved)
                sheet.AddMergedRegion(new CellRangeAddress(m.FirstRow, m.LastRow, m.FirstColumn + by, m.LastColumn + by));
            // References to columns from..last in every formula are shifted by the same amount.
            ShiftFormulas(FormulaShifter.CreateForColumnShift(ExternIndex(sheet), sheet.SheetName, from - 1, last - 1, by, Version));
        }

        #endregion
    }
}
