/*
 * Exercises the Office wrappers (ATableDocument, AOfficeDocument and their MsExcel, MsWord and
 * OOoCalc kinds) on files built with NPOI. Most tests build a template with NPOI in a temp folder
 * of their own (spreadsheets through Book, Row and Write), open it with a wrapper through Create,
 * edit it, then Save it or Show and Release it. The result is read back with NPOI or with a second
 * wrapper to check values, formulas, merges, styles and shifted rows and columns. Three of the
 * spreadsheet tests run once for .xls and once for .xlsx. The constructor makes the folder and
 * Dispose removes it with all its contents.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.XWPF.UserModel;
using Office;
using Xunit;

namespace Conf.Tests
{
    public class OfficeTests : IDisposable
    {
        /// <summary>
        /// A folder of its own per instance (new GUID); xUnit makes an instance per test, so tests
        /// never share template or output files.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "officetests_" + Guid.NewGuid().ToString("N"));

        public OfficeTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// "xls" gives an HSSF (binary) workbook; any other value gives an XSSF one.
        /// </summary>
        private static IWorkbook Book(string ext)
        {
            return ext == "xls" ? (IWorkbook)new HSSFWorkbook() : new XSSFWorkbook();
        }

        /// <summary>
        /// Writes the workbook to dir/name and returns the full path, with the stream closed first.
        /// </summary>
        private string Write(IWorkbook wb, string name)
        {
            string file = Path.Combine(dir, name);
            using (var fs = File.Create(file))
                wb.Write(fs);
            return file;
        }

        /// <summary>
        /// WorkbookFactory picks HSSF or XSSF from the file's content, not its extension.
        /// </summary>
        private static IWorkbook Read(string file)
        {
            using (var fs = File.OpenRead(file))
                return WorkbookFactory.Create(fs);
        }

        /// <summary>
        /// Fills a row given 1-based, with values from column A on: a double becomes a number, a
        /// string starting with "=" a formula without the sign, null an empty cell, anything else
        /// its text, so an int 2 is stored as "2". An existing row is reused. Example: Row(s, 2,
        /// "Group", 1.0, "=B2*2") sets A2 to text, B2 to the number 1 and C2 to the formula B2*2.
        /// </summary>
        private static void Row(ISheet sheet, int row, params object[] values)
        {
            IRow r = sheet.GetRow(row - 1) ?? sheet.CreateRow(row - 1);
            for (int i = 0; i < values.Length; i++)
            {
                NPOI.SS.UserModel.ICell c = r.CreateCell(i);
                if (values[i] is double d) c.SetCellValue(d);
                else if (values[i] is string s && s.StartsWith("=")) c.SetCellFormula(s.Substring(1));
                else if (values[i] != null) c.SetCellValue(values[i].ToString());
            }
        }

        // The daily profile export (fViewDailyGr.ToExcel): a template filled, shown, and read back.
        [Theory]
        [InlineData("xls")]
        [InlineData("xlsx")]
        public void SpreadsheetFilledFromTemplateReadsBack(string ext)
        {
            IWorkbook wb = Book(ext);
            Row(wb.CreateSheet("Profile"), 1, "Daily load profile");
            string template = Write(wb, "Daily " + ext + "." + ext);

            ATableDocument doc = ATableDocument.GetInstance();
            Assert.True(doc.Create(template, 1));
            // The wrapper takes row then column, 1-based: (2, 2) is B2, and MergeCells(2, 2, 2, 4)
            // gives the region B2:D2 asserted below.
            doc.SetCellValue(2, 2, "Feeder 1");
            doc.MergeCells(2, 2, 2, 4);
            doc.SetCellValue(4, 1, "Time");
            // Format 3 on B5 reads back as "0.000"; the border on row 4, column 3 shows as a thin
            // bottom border on C4, and the colour as a solid fill on B5.
            doc.SetCellNumberFormat(5, 2, 3);
            // Two rows by three columns from A5: null and DBNull leave a cell empty, the int 2
            // comes back as 2.0 and the date as a DateTime.
            doc.SetRangeValue(5, 1, 6, 3, new object[,] { { "00:30", 1.23456, null }, { new DateTime(2024, 3, 1), 2, DBNull.Value } });
            doc.SetRangeBorder(4, 3, 1);
            doc.SetCellColor(5, 2, Color.Yellow);
            // Show leaves a copy under the template's name in the temp folder, which the second
            // instance opens; the test deletes it after reading.
            doc.Show();
            doc.Release();

            string shown = Path.Combine(Path.GetTempPath(), "Daily " + ext + "." + ext);
            ATableDocument back = ATableDocument.GetInstance();
            Assert.True(back.Create(shown, 1));
            // GetRangeValues takes column before row, so (1, 1, 3, 6) covers A1:C6. The array is
            // indexed [row, column] from 1, so v[5, 2] is B5; GetLastUsedCellXY likewise answers
            // column 3, row 6.
            object[,] v = back.GetRangeValues(1, 1, 3, 6);
            Assert.Equal(1, v.GetLowerBound(0));
            Assert.Equal("Daily load profile", v[1, 1]);
            Assert.Equal("Feeder 1", v[2, 2]);
            Assert.Equal(1.23456, v[5, 2]);
            Assert.Equal(new DateTime(2024, 3, 1), v[6, 1]);
            Assert.Equal(2.0, v[6, 2]);
            Assert.Null(v[6, 3]);
            Assert.Equal(new[] { 3, 6 }, back.GetLastUsedCellXY());

            ISheet sheet = Read(shown).GetSheetAt(0);
            File.Delete(shown);
            Assert.Equal("B2:D2", sheet.GetMergedRegion(0).FormatAsString());
            // NPOI counts from 0, so row 4, cell 1 is B5.
            Assert.Equal("0.000", sheet.GetRow(4).GetCell(1).CellStyle.GetDataFormatString());
            Assert.Equal(BorderStyle.Thin, sheet.GetRow(3).GetCell(2).CellStyle.BorderBottom);
            Assert.Equal(FillPattern.SolidForeground, sheet.GetRow(4).GetCell(1).CellStyle.FillPattern);
        }

        // The contract from a document template (fViewVocFirm btDog): markers replaced in runs, tables and headers.
        [Fact]
        public void DocumentTemplateFilledReadsBack()
        {
            var d = new XWPFDocument();
            XWPFParagraph p = d.CreateParagraph();
            // The marker IBS_NDOG is split over two runs, "IBS_N" and "DOG...", so Replace has to
            // find it across runs.
            p.CreateRun().SetText("No IBS_N");
            p.CreateRun().SetText("DOG of IBS_DDOGen and IBS_DDOG ");
            d.CreateTable(1, 1).GetRow(0).GetCell(0).SetText("IBS_SIGNER");
            d.CreateHeader(NPOI.WP.UserModel.HeaderFooterType.DEFAULT).CreateParagraph().CreateRun().SetText("IBS_NDOG");
            string template = Path.Combine(dir, "Contract.docx");
            using (var fs = File.Create(template))
                d.Write(fs);

            AOfficeDocument document = AOfficeDocument.GetInstance(template);
            Assert.IsType<MsWord>(document);
            Assert.True(document.Create(template, 1));
            // The trailing space in "IBS_DDOG " stops it matching inside IBS_DDOGen, and that
            // space is replaced too, so the paragraph ends at 05.03.2024. Each value goes in as a
            // 1×1 array.
            foreach (var pair in new[] { ("IBS_DDOGen", "5 March 2024"), ("IBS_DDOG ", "05.03.2024"), ("IBS_NDOG", "17/24"), ("IBS_SIGNER", "J. Smith") })
                document.Replace(pair.Item1, new object[,] { { pair.Item2 } }, AOfficeDocument.InsertMode.None);
            string outFile = Path.Combine(dir, "out.docx");
            Assert.True(document.Save(outFile));

            XWPFDocument back;
            using (var fs = File.OpenRead(outFile))
                back = new XWPFDocument(fs);
            Assert.Equal("No 17/24 of 5 March 2024 and 05.03.2024", back.Paragraphs[0].Text);
            // Markers in a table cell and in the default header are replaced as well; the header's
            // text is trimmed before comparing.
            Assert.Equal("J. Smith", back.Tables[0].GetRow(0).GetCell(0).GetText());
            Assert.Equal("17/24", back.HeaderList[0].Text.Trim());
        }

        // DbParam: values written with insert 2 push the rows below down; formulas follow what moved.
        [Theory]
        [InlineData("xls")]
        [InlineData("xlsx")]
        public void InsertingRowsKeepsTheRowsBelow(string ext)
        {
            IWorkbook wb = Book(ext);
            ISheet s = wb.CreateSheet("R");
            // Template: A1 "Total" with B1 =B4, B3 with a thin bottom border, A4 "Sum" with B4
            // =SUM(B2:B3).
            Row(s, 1, "Total", "=B4");
            Row(s, 3, "", "");
            ICellStyle boxed = wb.CreateCellStyle();
            boxed.BorderBottom = BorderStyle.Thin;
            s.GetRow(2).GetCell(1).CellStyle = boxed;
            Row(s, 4, "Sum", "=SUM(B2:B3)");
            string template = Write(wb, "rows." + ext);

            ATableDocument doc = ATableDocument.GetInstance();
            doc.Create(template, 1);
            var cell = new object[1, 1];
            for (int i = 0; i < 3; i++)
            {
                cell[0, 0] = 10.0 * (i + 1);
                // The first two writes use mode 2 and each adds a row; the third uses 0. So 10, 20
                // and 30 land in B3:B5, "Sum" moves from row 4 to row 6 and B1's =B4 becomes =B6.
                // The same 1×1 array is refilled on each pass.
                doc.SetCellValue(3 + i, 2, cell, i < 2 ? 2 : 0, true);
            }
            string outFile = Path.Combine(dir, "rows_out." + ext);
            doc.Save(outFile);

            ISheet r = Read(outFile).GetSheetAt(0);
            Assert.Equal(new[] { 10.0, 20.0, 30.0 }, new[] { 2, 3, 4 }.Select(i => r.GetRow(i).GetCell(1).NumericCellValue));
            // B4, one of the written rows, carries the bottom border the template had on B3.
            Assert.Equal(BorderStyle.Thin, r.GetRow(3).GetCell(1).CellStyle.BorderBottom);
            Assert.Equal("Sum", r.GetRow(5).GetCell(0).StringCellValue);
            Assert.Equal("B6", r.GetRow(0).GetCell(1).CellFormula);
        }

        // DbParam.PrepareTemplate: a parameter block copied down per group, its relative formulas with it.
        [Fact]
        public void CopyRangeDownInsertsCopiesOfTheBlock()
        {
            IWorkbook wb = Book("xlsx");
            ISheet s = wb.CreateSheet("R");
            // The block is A2:C2, with C2 =B2*2 referring inside it; "Below" sits in A3.
            Row(s, 2, "Group", 1.0, "=B2*2");
            Row(s, 3, "Below");
            string template = Write(wb, "block.xlsx");

            ATableDocument doc = ATableDocument.GetInstance();
            doc.Create(template, 1);
            // Two copies of the block go in under it, pushing "Below" from row 3 to row 5; each
            // copy's formula follows its row, giving B3*2 and B4*2.
            doc.CopyRange("A2:C2", 2, AOfficeDocument.InsertMode.Down);
            // With B4 set to 5, C4 (B4*2) reads back as 10: NumericCellValue on a formula cell is
            // its cached result, so the saved file holds evaluated results.
            doc.SetCellValue(4, 2, 5.0);
            string outFile = Path.Combine(dir, "block_out.xlsx");
            doc.Save(outFile);

            ISheet r = Read(outFile).GetSheetAt(0);
            Assert.Equal("Group", r.GetRow(2).GetCell(0).StringCellValue);
            Assert.Equal("B3*2", r.GetRow(2).GetCell(2).CellFormula);
            Assert.Equal("B4*2", r.GetRow(3).GetCell(2).CellFormula);
            Assert.Equal(10.0, r.GetRow(3).GetCell(2).NumericCellValue);
            Assert.Equal("Below", r.GetRow(4).GetCell(0).StringCellValue);
        }

        // IEConf.ExportConfToExcel: columns A:F removed, the first column copied right per tree level.
        [Theory]
        [InlineData("xls")]
        [InlineData("xlsx")]
        public void ColumnsRemovedAndCopiedAsTheConfigurationExport(string ext)
        {
            IWorkbook wb = Book(ext);
            ISheet s = wb.CreateSheet("Conf");
            // Six filler columns A:F, then N, FIDER, SERIAL and EIC in G1:J1, and K1 =H1 pointing
            // at FIDER.
            Row(s, 1, "a", "b", "c", "d", "e", "f", "N", "FIDER", "SERIAL", "EIC", "=H1");
            wb.CreateSheet("Params");
            string template = Write(wb, "ExportConf." + ext);

            ATableDocument doc = ATableDocument.GetInstance();
            doc.Create(template);
            // Column 10, row 1 is J1, which holds EIC before any change.
            Assert.Contains("EIC", doc.GetRangeValues(10, 1, 11, 2)[1, 1].ToString());
            // Header trace: removing A:F shifts N into A and turns =H1 into =B1. Each pass then
            // copies column A in to its right and overwrites A1, so after RES_NUM and RES the row
            // reads RES, RES_NUM, N, FIDER, SERIAL, EIC, and the formula, now =D1, shows FIDER.
            doc.RemoveRange("A:F", ATableDocument.DeleteMode.Left);
            foreach (string level in new[] { "RES_NUM", "RES" })
            {
                doc.CopyRange("A:A", 1, AOfficeDocument.InsertMode.Right);
                doc.SetCellValue(1, 1, level);
            }
            // Sheets count from 1, so sheet 2 is Params.
            doc.OpenSheet(2);
            doc.SetCellValue(1, 1, "KT");
            string outFile = Path.Combine(dir, "conf_out." + ext);
            doc.Save(outFile);

            ATableDocument back = ATableDocument.GetInstance();
            back.Create(outFile);
            int[] xy = back.GetLastUsedCellXY();
            // Row 1 across every used column; Cast walks the array row by row, here a single row.
            object[,] head = back.GetRangeValues(1, 1, xy[0], 1);
            Assert.Equal(new object[] { "RES", "RES_NUM", "N", "FIDER", "SERIAL", "EIC", "FIDER" }, head.Cast<object>());
            Assert.Equal("D1", Read(outFile).GetSheetAt(0).GetRow(0).GetCell(6).CellFormula);
            back.OpenSheet(2);
            Assert.Equal("KT", back.GetRangeValues(1, 1, 1, 1)[1, 1]);
        }

        // RemoveRange Up and RemoveRow: rows go and the rows below move up.
        [Fact]
        public void RowsRemovedMoveTheRowsBelowUp()
        {
            IWorkbook wb = Book("xlsx");
            ISheet s = wb.CreateSheet("R");
            for (int i = 1; i <= 5; i++)
                Row(s, i, "row" + i);
            Row(s, 6, "=A5");
            string template = Write(wb, "up.xlsx");

            ATableDocument doc = ATableDocument.GetInstance();
            doc.Create(template, 1);
            // RemoveRow drops the row holding "row2" and moves rows 3 to 6 up, so A3 then holds
            // "row4". Removing A3 upward leaves row1, row3 and row5, and the formula, once =A5,
            // ends as =A3 in A4.
            doc.RemoveRow("row2");
            Assert.True(doc.RemoveRange("A3:A3", ATableDocument.DeleteMode.Up));
            string outFile = Path.Combine(dir, "up_out.xlsx");
            doc.Save(outFile);

            ISheet r = Read(outFile).GetSheetAt(0);
            Assert.Equal(new[] { "row1", "row3", "row5" }, Enumerable.Range(0, 3).Select(i => r.GetRow(i).GetCell(0).StringCellValue));
            Assert.Equal("A3", r.GetRow(3).GetCell(0).CellFormula);
        }

        // ReportEditor's new template: an empty document saved under the chosen name takes that file's format.
        [Fact]
        public void NewDocumentSavedInTheFormatOfItsName()
        {
            string file = Path.Combine(dir, "new.xlsx");
            // The .xlsx name picks MsExcel; Create with a null template starts an empty workbook,
            // and Save writes the XSSF format that the name implies.
            AOfficeDocument doc = AOfficeDocument.GetInstance(file);
            Assert.IsType<MsExcel>(doc);
            doc.Create(null, 1);
            ((ATableDocument)doc).SetCellValue(1, 1, "title");
            Assert.True(doc.Save(file));
            IWorkbook back = Read(file);
            Assert.IsType<XSSFWorkbook>(back);
            Assert.Equal("title", back.GetSheetAt(0).GetRow(0).GetCell(0).StringCellValue);
        }

        // The factory hands back documents that work here; only the COM Calc is not installed.
        [Fact]
        public void FactoryPicksTheDocumentsThatWorkHere()
        {
            // The default table document is MsExcel and reports itself installed. OOoCalc reports
            // it is not, yet the factory still returns one for .ots; a .doc name gives MsWord and
            // .txt gives null.
            Assert.True(ATableDocument.GetInstance() is MsExcel excel && excel.IsInstalled());
            Assert.False(new OOoCalc().IsInstalled());
            Assert.IsType<OOoCalc>(AOfficeDocument.GetInstance("t.ots"));
            Assert.IsType<MsWord>(AOfficeDocument.GetInstance("Dogovor.doc"));
            Assert.Null(AOfficeDocument.GetInstance("t.txt"));
        }
    }
}
