using System;
using System.IO;
using System.Text;
using Common;
using MailServer.Parser;

namespace MailServer.Dispatcher
{
    /// <summary>
    /// Builds the file of one layout: it picks the parser of the layout's format (CMaketTypes),
    /// writes its output to FileName in the task's code page (1251 when none is set) and hands on
    /// the file the parser chose instead (a ready file for "Sending", a PDF beside a template) and
    /// the special mail subject the parser set.
    /// </summary>
    public class DeParser
    {
        private readonly MaketTypes maketType;
        private MailTaskRecord task;
        private readonly DateTime date;

        /// <summary>The file to send: the one written, or the one the parser named.</summary>
        public string FileName;

        /// <summary>The id of this run (ms_archive.idarc, d_log.idsession).</summary>
        public int SessionId;

        /// <summary>The mail subject the parser set, if any.</summary>
        public string SpecialEmailSubject = string.Empty;

        public DeParser(string fileName, MaketTypes maketType, MailTaskRecord task, DateTime date)
        {
            FileName = fileName;
            this.maketType = maketType;
            this.task = task;
            this.date = date;
        }

        public SMaketProcessingResult Start()
        {
            task.IdSession = SessionId;
            string maketName = string.Empty;
            IPMaket maket = CMaketTypes.MaketTypesAnalyze(maketType, task, ref maketName);
            if (maket == null)
            {
                WWErrors.ToConsole(1, SessionId, task.TransportId, true, ARM.Properties.CommonResource.errProcessMaketName + " ({0})", (int)maketType);
                throw new Exception(ARM.Properties.CommonResource.errProcessMaketName);
            }
            WWErrors.ToConsole(1, SessionId, task.TransportId, false, ARM.Properties.CommonResource.logFormMaket + ": {0} \"{1}\" ({2:d}) -> {3}", maketName, task.TaskName, date, FileName);

            string specialFileName = string.Empty;
            SMaketProcessingResult result;
            var encoding = Encoding.GetEncoding(task.TextEncoding > 0 ? task.TextEncoding : 1251);
            using (var newFile = new StreamWriter(new FileStream(FileName, FileMode.Create, FileAccess.Write), encoding))
                result = maket.DoDeParsing(task, date, newFile, ref specialFileName, ref SpecialEmailSubject);

            if (!string.IsNullOrEmpty(specialFileName) && specialFileName != FileName)
            {
                // The parser named another file to send: the one written here stays only when it
                // holds something.
                if (new FileInfo(FileName).Length == 0)
                    File.Delete(FileName);
                FileName = specialFileName;
            }
            return result;
        }
    }
}
