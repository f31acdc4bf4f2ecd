// Stand-in for OpenOffice Calc driven by COM automation ("com.sun.star.ServiceManager"), which these
// machines lack. No served package writes OpenDocument sheets, so the .ots/.ods files the callers name are
// written by the same NPOI workbook as MsExcel, in the .xlsx format (Calc opens them by their content).
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace Office
{
    /// <summary>
    /// Электронная таблица OpenOffice Calc (.ots, .ods).
    /// </summary>
    public class OOoCalc : MsExcel
    {
        public new static bool IsCorrectExt(string fileName)
        {
            return Regex.IsMatch(Path.GetExtension(fileName ?? ""), @"^\.o[td]s$", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Installed when its COM program is registered (ATableDocument.GetInstance prefers MsExcel).
        /// </summary>
        public override bool IsInstalled()
        {
            try
            {
                LastException = null;
                return Type.GetTypeFromProgID(GetAppId(), true) != null;
            }
            catch (Exception exception)
            {
                LastException = exception;
                return false;
            }
        }

        protected override string GetAppId() { return "com.sun.star.ServiceManager"; }
        public override string GetDefaultTemplateExt() { return "ots"; }
        public override string GetDefaultTemplateExtX() { return "ots"; }
        public override string GetDefaultDocumentExt() { return "ods"; }
    }
}
