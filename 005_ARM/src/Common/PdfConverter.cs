/*
 * Renders HTML to a PDF file. Errors are not thrown: they come back as a false result with the
 * exception message.
 */
using System;
using Select.HtmlToPdf;

namespace Common
{
    /// <summary>Writes the HTML a template made as a PDF file (Select.HtmlToPdf).</summary>
    public static class PdfConverter
    {
        public static bool SaveToFile(string html, string fileName, out string error)
        {
            // Stays empty on success and holds the exception text otherwise.
            error = string.Empty;
            try
            {
                new HtmlToPdf().ConvertHtmlString(html).Save(fileName);
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }
    }
}
