using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using ARM;
using ARM.Properties;
using Common;
using MailServ;
using MailServer.Parser;
using MimeKit;
using TransportType = Common.TransportType;

namespace MailServer.Dispatcher
{
    /// <summary>
    /// The mail server's work: which transports are due by their schedules, the tasks of a due
    /// transport queued in the dispatcher (a sending one builds and sends its layouts of the
    /// previous day, a receiving one fetches its mail and parses the layouts into the database),
    /// and the requests Conf's Mailer window queues (ms_remoterequest).
    /// </summary>
    public class MailWork
    {
        private readonly TaskDispatcher dispatcher;
        private readonly Dictionary<int, DateTime> lastRuns = new Dictionary<int, DateTime>();

        public MailWork(TaskDispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        #region The schedule
        /// <summary>
        /// The moment of a transport's schedule that is due at now, or null: its start time
        /// (IntervalStart) of the day - every day (2), on the days of the week set (3), on the day of
        /// the month (4) - or every hour from the start to the finish (1); continuously, every check
        /// from the start to the finish. 0 is run by hand only.
        /// </summary>
        public static DateTime? DueSlot(STransportPeriodity tr, DateTime now)
        {
            TimeSpan start = ParseTime(tr.IntervalStart, TimeSpan.Zero);
            TimeSpan finish = ParseTime(tr.IntervalFinish, new TimeSpan(23, 59, 0));
            if (finish <= start)
                finish = new TimeSpan(23, 59, 59);
            DateTime day = now.Date;
            bool dayFits;
            switch (tr.Periodity)
            {
                case 1:
                case 2: dayFits = true; break;
                case 3: dayFits = (tr.WeekSchedule & (1 << (((int)day.DayOfWeek + 6) % 7))) != 0; break;
                case 4: dayFits = day.Day == Math.Min(Math.Max(tr.WeekSchedule, 1), DateTime.DaysInMonth(day.Year, day.Month)); break;
                default: return null;
            }
            if (!dayFits || now < day + start)
                return null;
            if (tr.Continuously)
                return now <= day + finish ? now : (DateTime?)null;
            if (tr.Periodity == 1)
            {
                if (now > day + finish)
                    return null;
                return day + start + TimeSpan.FromHours(Math.Floor((now - day - start).TotalHours));
            }
            return now <= day + finish ? day + start : (DateTime?)null;
        }

        private static TimeSpan ParseTime(string s, TimeSpan def)
        {
            TimeSpan t;
            return TimeSpan.TryParse(s, out t) ? t : def;
        }

        /// <summary>Queues the transports whose scheduled moment came since their last run.</summary>
        public void CheckSchedule(DateTime now)
        {
            foreach (var tr in ARM.Program.dbManager.GetTransportPeriodity())
            {
                DateTime? slot = DueSlot(tr, now);
                if (slot == null)
                    continue;
                DateTime last;
                if (!lastRuns.TryGetValue(tr.TransportId, out last))
                    last = lastRuns[tr.TransportId] = ARM.Program.dbManager.ReadLST_Transport(tr.TransportId);
                if (last >= slot.Value && !tr.Continuously)
                    continue;
                lastRuns[tr.TransportId] = now;
                ARM.Program.dbManager.WriteLST_Transport(tr.TransportId, now);
                WWErrors.ToConsole(1, tr.TransportId, "{0} {1}", CommonResource.logFormMaket, tr.TransportId);
                EnqueueTransport(tr.TransportId, now.Date.AddDays(-1), true, false);
            }
        }

        /// <summary>
        /// Queues the work of a transport: the active tasks of a sending one for a report date (each
        /// with the transport's attempts), or the receiving of an incoming one.
        /// </summary>
        public List<abstractTask> EnqueueTransport(int transportId, DateTime reportDate, bool useTransport, bool isManual)
        {
            var queued = new List<abstractTask>();
            STransportInfo transport = ARM.Program.dbManager.GetTransportRecord(transportId);
            if (transport.Direction == TransferDirections.RECEIVING)
            {
                queued.Add(new abstractTask(new ParsingTask(transport), true));
            }
            else
            {
                foreach (var task in ARM.Program.dbManager.GetTasksByTransport(transportId, reportDate).Where(t => t.IsActive || isManual))
                    queued.Add(new abstractTask(new DeParsingTask((MaketTypes)task.MaketId, task, transport), Math.Max(transport.RetryNumber - 1, 0), DateTime.MinValue, false, true));
            }
            queued.ForEach(dispatcher.addTask);
            return queued;
        }
        #endregion

        #region Requests of Conf
        /// <summary>Runs the requests Conf queued, one after another, each under its own id in the log.</summary>
        public void CheckRemoteRequests()
        {
            foreach (DataRow r in ARM.Program.dbManager.chkRemoteRequest())
            {
                int id = Convert.ToInt32(r["idrequest"]);
                // Taken (3) until it is done, so the next check does not queue it again.
                ARM.Program.dbManager.SetDoneFlag(id, 3);
                dispatcher.addTask(new abstractTask(new RequestTask(this, id, Convert.ToInt32(r["command"]), r["addinfo"].ToString(), r["dtdata"] is DBNull ? DateTime.Today.AddDays(-1) : Convert.ToDateTime(r["dtdata"])), true));
            }
        }
        #endregion
    }

    /// <summary>
    /// A request of Conf's Mailer window: command 0 runs a task ("task|useTransport") for a date,
    /// 1 a transport ("transport|useTransport|fix"), 5 and 7 keep a task's data (or its ready
    /// layout) for a change by hand, 6 and 8 send what was kept; 2 and 3 turn the automatic mode on
    /// and off. Done (isdone) 1 when all went, 2 when not; addinfo then holds the sessions made.
    /// </summary>
    public class RequestTask : ITask
    {
        private readonly MailWork work;
        private readonly int idRequest, command;
        private readonly string addInfo;
        private readonly DateTime date;
        private string name;

        public RequestTask(MailWork work, int idRequest, int command, string addInfo, DateTime date)
        {
            this.work = work;
            this.idRequest = idRequest;
            this.command = command;
            this.addInfo = addInfo;
            this.date = date;
            name = CommonResource.txtSending + " #" + idRequest;
        }

        public ETaskResult TaskRealization(bool isManual, bool useTransport)
        {
            string[] p = addInfo.Split('|');
            int id = p.Length > 0 ? Convert.ToInt32(p[0]) : 0;
            bool transport = p.Length > 1 && p[1] == "1";
            var sessions = new List<string>();
            bool ok = true;
            ARM.Program.form.GlobalRequestID = idRequest;
            try
            {
                switch ((ConfigRemoteCmd)command)
                {
                    case ConfigRemoteCmd.TaskReqByIDTask:
                    case ConfigRemoteCmd.UPPDManualDataAsking:
                    case ConfigRemoteCmd.UPPDManualDataSending:
                    case ConfigRemoteCmd.ReadyMaketDataAsking:
                    case ConfigRemoteCmd.ReadyMaketDataSending:
                        var step = command == 5 ? UPPDManualStep.UPPD_DATA_ASKING : command == 6 ? UPPDManualStep.UPPD_DATA_SENDING
                            : command == 7 ? UPPDManualStep.READY_MAKET_ASKING : command == 8 ? UPPDManualStep.READY_MAKET_SENDING : UPPDManualStep.NONE;
                        ok = RunTask(ARM.Program.dbManager.GetTaskById(id, date, step), transport, sessions);
                        break;
                    case ConfigRemoteCmd.TaskReqByIDTransport:
                        STransportInfo tr = ARM.Program.dbManager.GetTransportRecord(id);
                        if (tr.Direction == TransferDirections.RECEIVING)
                            ok = new ParsingTask(tr).TaskRealization(true, true) == ETaskResult.AllOk;
                        else
                            foreach (var task in ARM.Program.dbManager.GetTasksByTransport(id, date))
                                ok &= RunTask(task, transport, sessions);
                        break;
                    case ConfigRemoteCmd.AutoStart:
                    case ConfigRemoteCmd.AutoStop:
                        Config.Instance.IsPressedBt_StartAuto = command == (int)ConfigRemoteCmd.AutoStart;
                        break;
                }
            }
            catch (Exception ex)
            {
                WWErrors.ToConsole(1, idRequest, 0, true, CommonResource.cError + ": {0}", ex.Message);
                ok = false;
            }
            finally
            {
                ARM.Program.form.GlobalRequestID = -1;
            }
            ARM.Program.dbManager.SetRequestResult(idRequest, ok ? 1 : 2, string.Join(",", sessions));
            return ETaskResult.AllOk;
        }

        private static bool RunTask(MailTaskRecord task, bool useTransport, List<string> sessions)
        {
            if (task.TaskId == 0)
                return false;
            var t = new DeParsingTask((MaketTypes)task.MaketId, task, ARM.Program.dbManager.GetTransportRecord(task.TransportId));
            ETaskResult res = t.TaskRealization(true, useTransport);
            sessions.Add(t.GetSessionID().ToString());
            return res == ETaskResult.AllOk;
        }

        public string GetTaskName() => name;

        public string GetSimpleName() => name;

        public void NewName(string name) => this.name = name;
    }

    /// <summary>
    /// The receiving of an incoming transport: its mail (POP3, the attachments) or its FTP folder
    /// into its inbox, then each file of the inbox parsed by the task of the transport whose mask
    /// matches it, its values written into the database and the file moved to "Done" (or "Error").
    /// </summary>
    public class ParsingTask : ITask
    {
        private readonly STransportInfo transport;
        private string name;

        public ParsingTask(STransportInfo transport)
        {
            this.transport = transport;
            name = CommonResource.logReceiveMaket + " " + transport.TransportName;
        }

        private string Inbox => Path.IsPathRooted(transport.InboxPath ?? string.Empty) ? transport.InboxPath : Path.Combine(MainVar.APP_Path, transport.InboxPath ?? "In");

        public ETaskResult TaskRealization(bool isManual, bool useTransport)
        {
            Directory.CreateDirectory(Inbox);
            if (useTransport)
            {
                if (transport.TransportType == TransportType.ByEmail && !ReceiveMail())
                    return ETaskResult.TransportError;
                if (transport.TransportType == TransportType.ByFTP && !ReceiveFtp())
                    return ETaskResult.TransportError;
            }
            var tasks = ARM.Program.dbManager.GetTasksByTransport(transport.TransportId, DateTime.Today);
            bool allOk = true;
            foreach (string file in Directory.GetFiles(Inbox).OrderBy(f => f))
            {
                var task = tasks.FirstOrDefault(t => MaskRegex(t.FileMask).IsMatch(Path.GetFileName(file)));
                if (task.TaskId == 0)
                    continue;
                bool ok = ParseFile(task, file, isManual);
                allOk &= ok;
                string dir = Path.Combine(Inbox, ok ? "Done" : "Error");
                Directory.CreateDirectory(dir);
                string target = Path.Combine(dir, Path.GetFileName(file));
                if (File.Exists(target))
                    File.Delete(target);
                File.Move(file, target);
            }
            return allOk ? ETaskResult.AllOk : ETaskResult.DataError;
        }

        /// <summary>The file names a task's mask matches: its parts in brackets any text, '*' and '?' as wildcards.</summary>
        public static Regex MaskRegex(string mask)
        {
            string pattern = Regex.Escape(Regex.Replace(mask ?? string.Empty, "<[^<>]+>", "\u0001")).Replace("\u0001", ".*").Replace(@"\*", ".*").Replace(@"\?", ".");
            return new Regex("^" + pattern + "$", RegexOptions.IgnoreCase);
        }

        /// <summary>Parses a received file by its task's format, writes its values and archives it; its completeness is logged.</summary>
        public static bool ParseFile(MailTaskRecord task, string file, bool isManual)
        {
            int session = Common.dbManager.dm.GetMaxInt("idarc", "ms_archive");
            string typeName = string.Empty;
            task.IdSession = session;
            IPMaket maket = CMaketTypes.MaketTypesAnalyze((MaketTypes)task.MaketId, task, ref typeName);
            if (maket == null)
                return false;
            var result = new SMaketProcessingResult(0);
            try
            {
                IPMaket parsed;
                using (var fs = new FileStream(file, FileMode.Open, FileAccess.Read))
                    parsed = maket.DoParsing(fs, ref result, task.TransportId);
                if (parsed == null)
                {
                    WWErrors.ToConsole(1, session, task.TransportId, true, CommonResource.errFormatFile + ": {0}", Path.GetFileName(file));
                    result.ReturnCode = eMaketReturnCode.DataError;
                }
                else if (result.ReturnCode != eMaketReturnCode.DontSend)
                {
                    result = parsed.AddToDataBase(task.TaskId, new IPMaket.SMaketItem { Maket = parsed, DstFileNameLnk = file, SessionId = session });
                    WWErrors.ToConsole(1, session, task.TransportId, false, CommonResource.logReceiveMaket + ": {0} ({1}, {2:0.##}%)", Path.GetFileName(file), typeName, result.DataPercentage);
                }
            }
            catch (Exception ex)
            {
                WWErrors.ToConsole(1, session, task.TransportId, true, CommonResource.logErrDataParse + ": {0}: {1}", Path.GetFileName(file), ex.Message);
                result.ReturnCode = eMaketReturnCode.DataError;
            }
            string arch = string.Empty;
            ARM.Program.dbManager.SaveToArchive(task.TaskId, task.MaketId, session, file, task.ReportTime, isManual, result, true, ref arch);
            return result.ReturnCode == eMaketReturnCode.DataOk || result.ReturnCode == eMaketReturnCode.DataNotFull;
        }

        /// <summary>The attachments of the mailbox's messages into the inbox (POP3); read messages go when the transport says so.</summary>
        private bool ReceiveMail()
        {
            try
            {
                using (var pop = new Pop3(transport.EmailPOP3Address))
                {
                    pop.Connect(transport.EmailPOP3Address, transport.EmailPOP3Port > 0 ? transport.EmailPOP3Port : 110, transport.EmailPOP3Login, transport.EmailPOP3Password, transport.EmailPOP3SecureOptions > 0);
                    foreach (Pop3 item in pop.List())
                    {
                        Pop3 msg = pop.Retrieve(item, transport.EmailDelAfterRead);
                        SaveAttachments(msg.message);
                    }
                    pop.Disconnect();
                }
                return true;
            }
            catch (Exception ex)
            {
                WWErrors.ToConsole(1, transport.TransportId, "POP3 {0}:{1}: {2}", transport.EmailPOP3Address, transport.EmailPOP3Port, ex.Message);
                return false;
            }
        }

        private void SaveAttachments(string message)
        {
            using (var ms = new MemoryStream(System.Text.Encoding.GetEncoding(28591).GetBytes(message)))
            {
                var mime = MimeMessage.Load(ms);
                foreach (var att in mime.Attachments.OfType<MimePart>())
                {
                    string fileName = Path.Combine(Inbox, Path.GetFileName(att.FileName ?? "attachment.txt"));
                    using (var fs = File.Create(fileName))
                        att.Content.DecodeTo(fs);
                    WWErrors.ToConsole(2, transport.TransportId, "{0}: {1}", mime.Subject, fileName);
                }
            }
        }

        /// <summary>The files of the transport's FTP folder into the inbox; each one taken is deleted there.</summary>
        private bool ReceiveFtp()
        {
            try
            {
                string[] adr = transport.FTPConnectionString.SplitRemoveEmpty("@");
                string server = adr[0].TrimEnd('/') + "/";
                string[] cred = adr.Length > 1 ? adr[1].Split(':') : new string[0];
                var credentials = new NetworkCredential(cred.Length > 0 ? cred[0] : "anonymous", cred.Length > 1 ? cred[1] : string.Empty);
                var list = (FtpWebRequest)WebRequest.Create(server);
                list.Method = WebRequestMethods.Ftp.ListDirectory;
                list.Credentials = credentials;
                var names = new List<string>();
                using (var resp = list.GetResponse())
                using (var sr = new StreamReader(resp.GetResponseStream()))
                    for (string line; (line = sr.ReadLine()) != null;)
                        if (line.Trim().Length > 0)
                            names.Add(Path.GetFileName(line.Trim()));
                foreach (string n in names)
                {
                    var get = (FtpWebRequest)WebRequest.Create(server + n);
                    get.Method = WebRequestMethods.Ftp.DownloadFile;
                    get.Credentials = credentials;
                    using (var resp = get.GetResponse())
                    using (var fs = File.Create(Path.Combine(Inbox, n)))
                        resp.GetResponseStream().CopyTo(fs);
                    var del = (FtpWebRequest)WebRequest.Create(server + n);
                    del.Method = WebRequestMethods.Ftp.DeleteFile;
                    del.Credentials = credentials;
                    del.GetResponse().Close();
                }
                return true;
            }
            catch (Exception ex)
            {
                WWErrors.ToConsole(1, transport.TransportId, "FTP {0}: {1}", transport.FTPConnectionString, ex.Message);
                return false;
            }
        }

        public string GetTaskName() => name;

        public string GetSimpleName() => name;

        public void NewName(string name) => this.name = name;
    }
}
