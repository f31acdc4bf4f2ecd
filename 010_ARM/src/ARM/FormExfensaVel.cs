using System;
using System.IO;
using System.Windows.Forms;
using ARM.Properties;
using Common;
using ComponentFactory.Krypton.Toolkit;
using fensaVel;

namespace ARM
{
    /// <summary>
    /// The run of one report from the command line (Program): created, it runs the report id for the period
    /// of the given type (deep) from dtStart to dtEnd and saves it into the folder dir as fileName (the
    /// report's name and the period's start when empty; with the template's extension unless it names a document's). The
    /// outcome goes to the log; it is never shown.
    /// </summary>
    public class FormExfensaVel : KryptonForm
    {
        public FormExfensaVel(FormMode mode, int id, int deep, DateTime dtStart, DateTime dtEnd, string dir, string fileName)
        {
            if (mode != FormMode.fmExec)
                return;
            var report = new DbReport(MainVar.localDM) { Id = id, Mode = DbReport.ExecMode.Hidden, WinHandle = IntPtr.Zero };
            if (!report.InitFields())
            {
                MainVar.Logger?.ToLog(CommonResource.mReportNotFound + id, MsgType.ERROR);
                return;
            }
            DateTime from, to;
            GetPeriod((ReportPeriodType)deep, dtStart, dtEnd, out from, out to);
            report.DateFrom = from;
            report.DateTo = to;
            if (string.IsNullOrEmpty(fileName))
                fileName = report.GetFileName(from);
            if (Office.AOfficeDocument.GetInstance(fileName) == null)
                fileName += "." + (report.ReportXls != -1 ? report.Ext : Path.GetExtension(report.TemplateFile).TrimStart('.'));
            string file = Path.Combine(dir, fileName);
            MainVar.Logger?.ToLog(CommonResource.cRun + ": " + report.Name + " " + from.ToString(MainVar.cDTime) + " - " + to.ToString(MainVar.cDTime), MsgType.MSG);
            if (report.Execute(null))
            {
                if (report.CurrentDoc.Save(file))
                    MainVar.Logger?.ToLog(CommonResource.cSaveTempl + ": " + file, MsgType.MSG);
                else
                    MainVar.Logger?.ToLog(CommonResource.logErrSaveFile.Replace("{0}", file), report.CurrentDoc.LastException ?? new IOException(file));
            }
            if (report.CurrentDoc != null)
                report.CurrentDoc.Release();
        }

        /// <summary>
        /// The bounds [from, to) of a report's period from the dates the command line gives: a day (Day), an
        /// hour from dtStart (Hour), the month of dtStart (Month), and from dtStart to the end of the day
        /// dtEnd (Period, dateFromTo).
        /// </summary>
        public static void GetPeriod(ReportPeriodType type, DateTime dtStart, DateTime dtEnd, out DateTime from, out DateTime to)
        {
            from = dtStart;
            switch (type)
            {
                case ReportPeriodType.Day:
                    to = dtStart.AddDays(1);
                    break;
                case ReportPeriodType.Hour:
                    to = dtStart.AddHours(1);
                    break;
                case ReportPeriodType.Month:
                    from = new DateTime(dtStart.Year, dtStart.Month, 1) + dtStart.TimeOfDay;
                    to = from.AddMonths(1);
                    break;
                default:
                    to = dtEnd.AddDays(1);
                    break;
            }
        }
    }
}
