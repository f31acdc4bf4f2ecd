// Stand-in for MS Word driven by COM automation ("Word.Application"), which these machines lack: the text
// document works on the file itself through NPOI, which reads and writes .docx (a template named .doc must
// hold .docx content). Show opens no program: it saves the document into the temp folder and logs the name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ARM;
using ARM.Properties;
using NPOI.XWPF.UserModel;

namespace Office
{
    /// <summary>
    /// Текстовый документ MS Word.
    /// </summary>
    public class MsWord : ATextDocument
    {
        private XWPFDocument document;

        public static bool IsCorrectExt(string fileName)
        {
            return Regex.IsMatch(Path.GetExtension(fileName ?? ""), @"^\.do[ct][xm]?$", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// The document is read and written by the program itself, so it is always there.
        /// </summary>
        public override bool IsInstalled()
        {
            LastException = null;
            return true;
        }

        protected override string GetAppId() { return "Word.Application"; }
        public override string GetDefaultTemplateExt() { return "docx"; }
        public override string GetDefaultDocumentExt() { return "docx"; }

        public override bool Create(string template, int page)
        {
            if (!base.Create(template, page))
                return false;
            try
            {
                if (!string.IsNullOrEmpty(template) && File.Exists(template))
                {
                    using (var fs = new FileStream(template, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        document = new XWPFDocument(fs);
                }
                else
                    document = new XWPFDocument();
                Opened = true;
                return true;
            }
            catch (Exception exception)
            {
                LastException = exception;
                return false;
            }
        }

        private static IEnumerable<XWPFParagraph> Paragraphs(IBody body)
        {
            foreach (IBodyElement element in body.BodyElements.ToList())
            {
                if (element is XWPFParagraph paragraph)
                    yield return paragraph;
                else if (element is XWPFTable table)
                    foreach (XWPFTableRow row in table.Rows)
                        foreach (XWPFTableCell cell in row.GetTableCells())
                            foreach (XWPFParagraph inner in Paragraphs(cell))
                                yield return inner;
            }
        }

        /// <summary>
        /// Replaces every <paramref name="findStr"/> in the text, tables, headers and footers by the first
        /// value of <paramref name="objects"/>.
        /// </summary>
        public override void Replace(string findStr, object[,] objects, InsertMode mode)
        {
            if (document == null)
                return;
            string text = Convert.ToString(objects[objects.GetLowerBound(0), objects.GetLowerBound(1)]);
            var bodies = new List<IBody> { document };
            bodies.AddRange(document.HeaderList);
            bodies.AddRange(document.FooterList);
            foreach (XWPFParagraph paragraph in bodies.SelectMany(Paragraphs))
                if (paragraph.Text.Contains(findStr))
                    paragraph.ReplaceText(findStr, text);
        }

        public override bool Save(string outFile)
        {
            if (document == null || !base.Save(outFile))
                return false;
            try
            {
                using (var fs = new FileStream(outFile, FileMode.Create, FileAccess.Write))
                    document.Write(fs);
                return true;
            }
            catch (Exception exception)
            {
                LastException = exception;
                return false;
            }
        }

        public override void Show()
        {
            if (document == null)
                return;
            string file = Path.Combine(Path.GetTempPath(), Name + "." + GetDefaultDocumentExt());
            if (Save(file))
                MainVar.Logger?.ToLog(CommonResource.cSaveTempl + ": " + file);
        }

        public override void Release() { Close(); }

        public override void Close()
        {
            document = null;
            Opened = false;
        }

        public override void Quit() { Close(); }

        /// <summary>
        /// Table cells of a text are not merged by the callers.
        /// </summary>
        public override void MergeCells(int topLeftRow, int topLeftCol, int bottomRightRow, int bottomRightCol) { }

        public override void Merge() { }
    }
}
