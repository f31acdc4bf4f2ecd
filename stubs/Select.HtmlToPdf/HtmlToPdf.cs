// Stand-in for the HTML-to-PDF converter Select.HtmlToPdf (not served). It keeps the text of the
// HTML (tags dropped, block elements and <br> as line breaks, entities decoded) and lays it out in
// a monospaced standard font on A4 pages of a plain PDF; characters outside Latin-1 print as '?'.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Select.HtmlToPdf
{
    public class HtmlToPdf
    {
        /// <summary>
        /// This stub keeps only the text of the HTML and prints it in Courier at 9 points, 60 lines
        /// to an A4 page, with characters beyond Latin-1 as '?'. The Select.HtmlToPdf converter
        /// instead renders the page with its layout, styles, images and fonts.
        /// </summary>
        public PdfDocument ConvertHtmlString(string html)
        {
            string text = Regex.Replace(html ?? string.Empty, @"<(script|style)[^>]*>.*?</\1>", string.Empty, RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<\s*(br|/p|/div|/tr|/h\d|/li|/table)[^>]*>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<\s*/t[dh]\s*>", "\t", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<[^>]*>", string.Empty);
            text = System.Web.HttpUtility.HtmlDecode(text).Replace("\r", string.Empty);
            return new PdfDocument(text.Split('\n'));
        }
    }

    public class PdfDocument
    {
        private const int LinesPerPage = 60;
        private readonly string[] lines;

        internal PdfDocument(string[] lines)
        {
            this.lines = lines;
        }

        public void Save(string fileName)
        {
            File.WriteAllBytes(fileName, Build());
        }

        private byte[] Build()
        {
            var pages = new List<string>();
            for (int i = 0; i < Math.Max(lines.Length, 1); i += LinesPerPage)
            {
                var sb = new StringBuilder("BT /F1 9 Tf 11 TL 36 806 Td\n");
                for (int j = i; j < Math.Min(i + LinesPerPage, lines.Length); j++)
                    sb.Append('(').Append(Escape(lines[j].Replace("\t", "  "))).Append(") '\n");
                sb.Append("ET");
                pages.Add(sb.ToString());
            }

            var objects = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", null, "<< /Type /Font /Subtype /Type1 /BaseFont /Courier /Encoding /WinAnsiEncoding >>" };
            var kids = new StringBuilder();
            foreach (string content in pages)
            {
                int pageNo = objects.Count + 1;
                kids.Append(pageNo).Append(" 0 R ");
                objects.Add(string.Format("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents {0} 0 R >>", pageNo + 1));
                objects.Add(string.Format("<< /Length {0} >>\nstream\n{1}\nendstream", Latin1.GetByteCount(content), content));
            }
            objects[1] = string.Format("<< /Type /Pages /Kids [{0}] /Count {1} >>", kids.ToString().Trim(), pages.Count);

            var ms = new MemoryStream();
            var offsets = new List<long>();
            Write(ms, "%PDF-1.4\n");
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(ms.Position);
                Write(ms, string.Format("{0} 0 obj\n{1}\nendobj\n", i + 1, objects[i]));
            }
            long xref = ms.Position;
            var sbx = new StringBuilder(string.Format("xref\n0 {0}\n0000000000 65535 f \n", objects.Count + 1));
            foreach (long o in offsets)
                sbx.Append(o.ToString("D10")).Append(" 00000 n \n");
            sbx.AppendFormat("trailer\n<< /Size {0} /Root 1 0 R >>\nstartxref\n{1}\n%%EOF\n", objects.Count + 1, xref);
            Write(ms, sbx.ToString());
            return ms.ToArray();
        }

        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        private static string Escape(string s)
        {
            var sb = new StringBuilder();
            foreach (char c in s)
            {
                if (c == '(' || c == ')' || c == '\\')
                    sb.Append('\\').Append(c);
                else
                    sb.Append(c < 256 ? c : '?');
            }
            return sb.ToString();
        }

        private static void Write(Stream s, string text)
        {
            byte[] b = Latin1.GetBytes(text);
            s.Write(b, 0, b.Length);
        }
    }
}
