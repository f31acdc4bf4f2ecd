/*
 * Builds an outgoing data file for one mail task, delivers it over the task's transport and
 * records the outcome in the archive. A task is built either from a task record and a transport
 * record, where the constructor resolves the output directory and the dated file name, or from a
 * saved DeParsingTaskInfo, which reloads the task and transport by id. TaskRealization runs
 * DeParser to write the file and may sign it into a .p7s file. It then sends the file by e-mail,
 * by UPPD2 on a worker thread, by FTP or by an HTTP request, and calls SaveToArchive with the
 * combined result. UPPDStart and TaskRealization share the UPPD2Res and DataResult fields, and
 * GetSessionID needs TaskRealization to have run first.
 */
using ARM.MailService.UPPD2;
using ARM;
using Common;
using ESignLib;
using MailServer.Parser;
using MailServ;
using System;
using System.Security.Cryptography.X509Certificates;
using System.Data;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.Text.RegularExpressions;
using System.Xml;
using System.Linq;
using System.Collections.Generic;
using TransportType = Common.TransportType;

namespace MailServer.Dispatcher
{
    public class DeParsingTask : ITask
    {
        #region Fields

        private MaketTypes maketType;

        /// <summary>
        /// The task record drives the whole run; TaskRealization overwrites its IsManual,
        /// EmailSubject and IdSession, and the second constructor changes ReportTime on the
        /// caller's object.
        /// </summary>
        private MailTaskRecord TaskDescription;
        private STransportInfo Transport;

        private string simpleName = ARM.Properties.CommonResource.txtMaketSend;
        private string[] addr;
        private DateTime date;
        private TransportType transportType;
        private bool delAfterSend;
        /// <summary>
        /// Passed by ref to every SaveToArchive call, so that call may set it.
        /// </summary>
        public string ArchFileName;
        private DeParser deParser;
        private string taskName;
        /// <summary>
        /// Written by UPPDStart on the UPPD2 worker thread and read by TaskRealization once the
        /// wait loop ends.
        /// </summary>
        private UPPD2Results UPPD2Res;
        private SMaketProcessingResult DataResult;
        /// <summary>
        /// After construction this holds the output directory plus the masked file name; after a
        /// successful signing it holds the .p7s path instead.
        /// </summary>
        public string fileName;
        #endregion

        #region Ctor

        /// <summary>
        /// Restores a task from a GetInfoClone snapshot; only the ids of the task and transport
        /// were saved, so both records come from the database again.
        /// </summary>
        public DeParsingTask(DeParsingTaskInfo clone)
        {
            maketType = clone.maketType;
            fileName = clone.fileName;
            date = clone.date;
            addr = clone.addr;
            transportType = clone.transportType;
            delAfterSend = clone.delAfterSend;
            taskName = clone.taskName;
            // A saved task is read again from the database, as it is now.
            TaskDescription = ARM.Program.dbManager.GetTaskById(clone.taskId, date);
            Transport = ARM.Program.dbManager.GetTransportRecord(clone.transportId);
        }

        /// <summary>
        /// Resolves the output path and report date from the task and transport; the directory is
        /// created here, so a directory that cannot be created stops construction with an
        /// exception.
        /// </summary>
        public DeParsingTask(MaketTypes maketType, MailTaskRecord task, STransportInfo transport)
        {
            this.taskName = ARM.Properties.CommonResource.txtSending + " " + DateTime.Now.ToString(ARM.MainVar.cDT);
            this.maketType = maketType;
            // Sending transports write to their outbox path, any other direction to the inbox
            // path.
            fileName = transport.Direction == TransferDirections.SENDING ? transport.OutboxPath : transport.InboxPath;

            // Relative paths are taken against the application's startup directory, not the
            // current working directory.
            if (!Path.IsPathRooted(fileName))
                fileName = Path.Combine(Application.StartupPath, fileName);

            // An empty path falls back to a TempDirectory folder under the current working
            // directory, created on demand.
            if (String.IsNullOrEmpty(fileName.Trim()))
            {   
                if (!Directory.Exists(".\\" + "TempDirectory" + "\\"))
                    Directory.CreateDirectory(".\\" + "TempDirectory" + "\\");
                fileName = ".\\" + "TempDirectory" + "\\";
            }

            if (!Directory.Exists(fileName))
            {
                DirectoryInfo di = new DirectoryInfo(fileName);
                try
                {
                    di = Directory.CreateDirectory(fileName);
                }
                catch (Exception)
                {
                    // The log message names the transport, the path and the last part of that
                    // path, then a bare Exception ends construction.
                    WWErrors.ToConsole(1, transport.TransportId, string.Format(ARM.Properties.CommonResource.errConsoleCatalog, transport.TransportName, fileName, di.Name));
                    throw new Exception();
                }
            }

            // Bill and act makets have their report date moved to the first day of a month chosen
            // from the task's ObjectId.
            bool isBillMaket = ARM.Program.dbManager.IsIbsBillMaket(task);
            bool isActMaket = !string.IsNullOrEmpty(ARM.Program.dbManager.GetIbsActType(task));

            if (isBillMaket || isActMaket)
            {
                string[] reportID = task.ObjectId.SplitRemoveEmpty("/");
                // For a bill maket with at least two ObjectId parts, the month offset is the
                // second part; otherwise it is the first part.
                int ibsReportPeriodPos = isBillMaket && (reportID.Length > 1) ? 1 : 0;
                int offsetMonth;
                // A part that is not a number leaves offsetMonth at 0, so the date stays in its
                // base month.
                Int32.TryParse(reportID[ibsReportPeriodPos], out offsetMonth);
                // One day is added first, so a ReportTime on a month's last day rolls into the
                // next month. Example: the 31st with ObjectId "3/2" on a bill maket becomes the
                // 1st of the next month, then the 1st of the month two months after that.
                task.ReportTime = (task.ReportTime.AddDays(1)).Date;
                task.ReportTime = new DateTime(task.ReportTime.Year, task.ReportTime.Month, 1).AddMonths(offsetMonth);
            }

            // This date feeds both the file-name mask and the UPPD2 and GarPok steps later on.
            date = task.ReportTime;
            fileName = Path.Combine(fileName, ARM.MaskEditF.GetFileNameByMask(task.FileMask, date, task.ObjectId));
            // Addresses are separated by ';'; empty entries from doubled or trailing separators
            // are kept.
            addr = task.EmailAddressList.Split(';');
            transportType = transport.TransportType;
            delAfterSend = false;
            TaskDescription = task;
            Transport = transport;
        }
        #endregion

        #region Methods

        /// <summary>
        /// deParser is created only in TaskRealization, so this is only valid after that call.
        /// </summary>
        public int GetSessionID()
        {
            return deParser.SessionId;
        }

        public void NewName(string name)
        {
            this.taskName = name;
        }

        public string GetTaskName()
        {
            return taskName;
        }

        public string GetSimpleName()
        {
            return simpleName;
        }

        /// <summary>
        /// Captures enough state to rebuild the task later through the first constructor; the task
        /// and transport are stored only by id.
        /// </summary>
        public DeParsingTaskInfo GetInfoClone()
        {
            return new DeParsingTaskInfo
                {
                    addr = addr,
                    date = date,
                    delAfterSend = delAfterSend,
                    fileName = fileName,
                    maketType = maketType,
                    transportType = transportType,
                    taskName = taskName,
                    taskId = TaskDescription.TaskId,
                    transportId = Transport.TransportId
                };
        }


        /// <summary>
        /// Produces the file, signs and sends it, archives the result and returns AllOk, DataError
        /// or TransportError. With useTransport false nothing is sent, and the run is archived as
        /// sent successfully.
        /// </summary>
        public ETaskResult TaskRealization(bool isManual, bool useTransport)
        {
            bool sendingResult = true;

            TaskDescription.IsManual = isManual;
            deParser = new DeParser(fileName, maketType, TaskDescription, date);
            // The session id is the value GetMaxInt returns for idArc in ms_Archive; it is set
            // before Start so the parser and the archive entry share it.
            deParser.SessionId = Common.dbManager.dm.GetMaxInt("idArc", "ms_Archive");

            // Any failure while building or signing the file ends the run with a bare Exception;
            // the signing steps log their error text to the console before throwing.
            try
            {
                DataResult = deParser.Start();
                
                // Signing needs UseESign, a positive ESignId and an existing output file;
                // otherwise the unsigned file is sent.
                if (TaskDescription.UseESign && (TaskDescription.ESignId > 0) &&File.Exists(fileName))
                {
                    ESign es = new ESign();
                    if (!es.InitLib(""))
                    {
                        WWErrors.ToConsole(1, TaskDescription.TransportId, es.ErrorStr);
                        throw new Exception();
                    }
                    // The previous private key is cleared before the key for this task's ESignId
                    // is loaded from its path and password.
                    es.ClearPrivKey();
                    if (!es.ReadPrivKeyFromFile(ARM.Program.dbManager.GetESignKeyPath(TaskDescription.ESignId),ARM.Program.dbManager.GetESignKeyPwd(TaskDescription.ESignId)))
                      {
                              WWErrors.ToConsole(1, TaskDescription.TransportId, es.ErrorStr);
                              throw new Exception();
                      }
                        string newFileName = fileName + ".p7s";
                        // A leftover .p7s is removed first, so a .p7s found after SignFile can
                        // only have come from this signing.
                        if (File.Exists(newFileName)) File.Delete(newFileName);

                        if (!es.SignFile(fileName, false))
                        {
                            WWErrors.ToConsole(1, TaskDescription.TransportId, es.ErrorStr);
                            throw new Exception();
                        }

                        // The signed file replaces the unsigned one, and deParser.FileName is
                        // updated so the send, archive and delete steps all use the .p7s path.
                        if (File.Exists(newFileName))
                        {
                            File.Delete(fileName);
                            fileName = newFileName;
                            deParser.FileName = fileName;
                        }
                        else
                        {
                            WWErrors.ToConsole(1, TaskDescription.TransportId, es.ErrorStr);
                            throw new Exception();
                        }

                }
            }
            catch (Exception)
            {
                throw new Exception();
            }

            // DontSend ends the run as AllOk without archiving or sending; for MaketId 11 no
            // console message is written.
            if (DataResult.ReturnCode == eMaketReturnCode.DontSend)
            {
                if (TaskDescription.MaketId != 11)
                    WWErrors.ToConsole(1, TaskDescription.TransportId, ARM.Properties.CommonResource.txtSendingData);
                return ETaskResult.AllOk;
            }                
            else if((DataResult.ReturnCode != eMaketReturnCode.DataOk) && TaskDescription.SendFullDataOnly)
            {
                ARM.Program.dbManager.SaveToArchive(TaskDescription.TaskId, TaskDescription.MaketId, deParser.SessionId, deParser.FileName, TaskDescription.ReportTime, isManual, DataResult, false, ref ArchFileName);
                return ETaskResult.DataError;
            }

            if (useTransport)
            {
                // If the connection module cannot start, the run is archived as failed and
                // ProcessFinishConnModule is not called.
                if (!ARM.Dispatcher.CExternExecModules.ProcessStartConnModule(TaskDescription.TransportId))
                {
                    ARM.Program.dbManager.SaveToArchive(TaskDescription.TaskId, TaskDescription.MaketId, deParser.SessionId, deParser.FileName, TaskDescription.ReportTime, isManual, DataResult, false, ref ArchFileName);
                    return ETaskResult.TransportError;
                }

                // A transport type without a case here leaves sendingResult true.
                switch (transportType)
                {
                    case TransportType.ByEmail:
                        {
                            Sender eml = new Sender(TaskDescription.TransportId);

                            // A subject supplied by the parser wins; otherwise the task's subject
                            // is treated as a mask and expanded with the report date and ObjectId.
                            if (!String.IsNullOrEmpty(deParser.SpecialEmailSubject))
                                TaskDescription.EmailSubject = deParser.SpecialEmailSubject;
                            else
                                TaskDescription.EmailSubject = ARM.MaskEditF.GetFileNameByMask(TaskDescription.EmailSubject, TaskDescription.ReportTime, TaskDescription.ObjectId);

                            if (Transport.EmailInBody)
                            {
                                if (File.Exists(deParser.FileName))
                                {
                                    // With EmailInBody the whole output file is read as
                                    // windows-1251 text and passed as the message body, along with
                                    // the file name.
                                    StreamReader ss = new StreamReader(new FileStream(deParser.FileName, FileMode.Open), Encoding.GetEncoding("windows-1251"));
                                    string body = ss.ReadToEnd();
                                    ss.Close();

                                    // If EmailInBody is set but the file is missing, nothing is
                                    // sent and the attempt is archived as failed.
                                    sendingResult &= eml.Sending(Transport, TaskDescription, body, deParser.FileName);
                                }
                                else
                                {
                                    // A missing file is reported in the console when running as a
                                    // service, or in a message box otherwise.
                                    sendingResult = false;
                                    string errStr = ARM.Properties.CommonResource.txtNoSendingData;
                                    if (ARM.MainVar.isService)
                                        WWErrors.ToConsole(1, 0, errStr);
                                    else
                                        MessageBox.Show(errStr, ARM.Properties.CommonResource.mAttention, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                }
                            }
                            else
                                sendingResult &= eml.Sending(Transport, TaskDescription, string.Empty, deParser.FileName);
                            break;
                        }

                    case TransportType.ByUPPD:
                        {
                            // Reset before the thread starts, so a thread that never finishes
                            // leaves the result as not CompleteOk.
                            UPPD2Res = UPPD2Results.NotReady;
                            TaskDescription.IdSession = deParser.SessionId;
                            Thread th = new Thread(new ThreadStart(UPPDStart));
                            th.Name = "UPPD2";
                            th.Start();
                            
                            // Waits on the UI thread for at most UPPDSessionTimeout minutes,
                            // calling DoEvents so the window keeps handling messages. If the
                            // timeout passes, the worker keeps running and the send counts as
                            // failed unless UPPD2Res already reads CompleteOk.
                            DateTime exitTime = DateTime.Now.AddMinutes(ARM.Config.Instance.UPPDSessionTimeout);
                            while (th.IsAlive)
                            {
                                Application.DoEvents();
                                if (DateTime.Now >= exitTime)
                                    break;
                            }
                            sendingResult &= UPPD2Res == UPPD2Results.CompleteOk;
                            break;
                        }

                    case TransportType.ByFTP:
                        {
                            try
                            {
                                // The connection string has the form server@user:password. For
                                // example, "host/dir@bob:pw" gives server "host/dir", name "bob"
                                // and password "pw", while a string with no '@' gives an empty
                                // name and password.
                                string[] adr = Transport.FTPConnectionString.SplitRemoveEmpty("@");
                                if (adr.Length == 0)
                                {
                                    WWErrors.ToConsole (1, TaskDescription.TransportId, ARM.Properties.CommonResource.errFTPadress);
                                    sendingResult = false;
                                }
                                else
                                {
                                    string server = adr[0];
                                    string name = "";
                                    string pwd = "";
                                    if (adr.Length > 1)
                                    {
                                        adr = adr[1].SplitRemoveEmpty(":");
                                        if (adr.Length != 0) name = adr[0];
                                        if (adr.Length > 1) pwd = adr[1];
                                    }

                                    // The remote target is the server with trailing slashes
                                    // removed, plus one '/' and the local file name.
                                    ARM.MailService.FTPClient ftp = new ARM.MailService.FTPClient(server.TrimEnd('/') + "/" + Path.GetFileName(deParser.FileName), pwd, name, deParser.FileName, TaskDescription.TransportId);
                                    sendingResult &= ftp.CallPoint();
                                }
                            }
                            catch (Exception e)
                            {
                                // An FTP exception is logged and the attempt counts as failed.
                                WWErrors.ToConsole(1, TaskDescription.TransportId, "General exception on FTP-sending. Exception: " + e);
                                sendingResult = false;
                            }

                            break;
                        }

                    case TransportType.ByWebAPI:
                    case TransportType.GarPok:
                        {
                            // Both web paths start as failed and set true only when the response
                            // confirms success.
                            sendingResult = false;
                            // ServicePointManager is process-wide, so this TLS setting also
                            // applies to every later request in the process.
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                            bool isGarPok = transportType == TransportType.GarPok;
                            // GarPok uploads to the "/upload" endpoint under WebUrl; other WebAPI
                            // transports post to WebUrl as it is.
                            string url = isGarPok ? Transport.WebUrl.TrimEnd('/') + "/upload" : Transport.WebUrl;
                            string uploadType = string.Empty;
                            string responseString;
                            List<string> errors;

                            if (isGarPok)
                            {
                                DateTime day = date;
                                string objectId = TaskDescription.ObjectId.Trim().ToLower();
                                // An ObjectId equal to one of the GarPok upload types forces that
                                // type. Otherwise the archive is searched for this task's
                                // successful sends on the report day, counting only ":100" results
                                // when SendFullDataOnly is set. A count of zero gives New and any
                                // other count gives Update.
                                if (objectId == GarPokUploadType.Update || objectId == GarPokUploadType.New)
                                    uploadType = objectId;
                                else
                                    uploadType = ARM.MainVar.localDM.GetNumberNE(
                                        "SELECT count(*) FROM ms_archive WHERE idtask = {0} AND {1} >= {2} AND {1} < {3} AND result like '%:Ok%'{4}",
                                        TaskDescription.TaskId,
                                        ARM.MainVar.cDB_TYPE == "MS" ? ARM.MainVar.FieldNameToDateFormat("CONVERT(varchar(10), dtdata, 104)") : "date(dtdata)",
                                        ARM.MainVar.DateToDateFormat(day),
                                        ARM.MainVar.DateToDateFormat(day.AddDays(1)),
                                        TaskDescription.SendFullDataOnly ? " AND result like '%:100%'" : string.Empty) == 0
                                        ? GarPokUploadType.New
                                        : GarPokUploadType.Update;
                            }

                            WWErrors.ToConsole(1, Transport.TransportId, "Starting request...");
                            // On a failed request each collected error is logged, and
                            // sendingResult stays false.
                            if (!SendWebRequest(isGarPok, url, Transport.WebContentType, Transport.WebMethod, Transport.WebAuthType, Transport.WebUser, Transport.WebPassword, Transport.WebUseSign, Transport.WebSignId, deParser.FileName, Transport.TransportId, uploadType, out responseString, out errors))
                            {
                                WWErrors.ToConsole(1, Transport.TransportId, "Error sending request!");
                                errors.ForEach(er => WWErrors.ToConsole(1, Transport.TransportId, er));
                            }
                            else if (isGarPok)
                            {
                                WWErrors.ToConsole(3, Transport.TransportId, "Server response: " + responseString);
                                GarPokResult result;
                                try
                                {
                                    // An unreadable response leaves the switch at once through
                                    // break, counting as a failed send.
                                    result = new GarPokResult(responseString);
                                }
                                catch (Exception ex)
                                {
                                    WWErrors.ToConsole(1, Transport.TransportId, "Response parsing error: " + ex);
                                    break;
                                }

                                // An upload that is neither OK nor waiting is logged and the
                                // status is never polled.
                                if (!result.IsOk && !result.IsWaiting)
                                    WWErrors.ToConsole(1, Transport.TransportId, "Error posting file: " + result.message);
                                else
                                {
                                    WWErrors.ToConsole(1, Transport.TransportId, "Request sent successfully. Getting status...");
                                    // Status is queried by the operation_id returned from the
                                    // upload, under "/getStatus/" of WebUrl.
                                    url = Transport.WebUrl.TrimEnd('/') + "/getStatus/?id=" + result.operation_id;
                                    // Polls up to GarPokGetStatusAttemptsCount times and stops
                                    // early once the status is no longer waiting. A parse failure
                                    // retries at once without the pause, and every other attempt
                                    // sleeps GarPokGetStatusPauseSec seconds. For example, 3
                                    // attempts with a 10 second pause can block this thread for
                                    // about 30 seconds.
                                    for (int attempt = 0; attempt < ARM.Config.Instance.GarPokGetStatusAttemptsCount; attempt++)
                                    {
                                        WWErrors.ToConsole(3, Transport.TransportId, "Url: " + url);
                                        if (SendWebRequest(true, url, Transport.WebContentType, WebMethodType.Get, WebAuthorizationType.None, string.Empty, string.Empty, false, int.MinValue, string.Empty, Transport.TransportId, string.Empty, out responseString, out errors))
                                        {
                                            WWErrors.ToConsole(3, Transport.TransportId, "Server response: " + responseString);
                                            try
                                            {
                                                result = new GarPokResult(responseString);
                                            }
                                            catch (Exception ex)
                                            {
                                                WWErrors.ToConsole(1, Transport.TransportId, "Response parsing error: " + ex);
                                                continue;
                                            }

                                            if (!result.IsWaiting)
                                                break;

                                            WWErrors.ToConsole(1, Transport.TransportId, "Current status: " + result.message);
                                        }
                                        else
                                        {
                                            WWErrors.ToConsole(1, Transport.TransportId, "Error getting status");
                                            errors.ForEach(er => WWErrors.ToConsole(1, Transport.TransportId, er));
                                        }

                                        WWErrors.ToConsole(1, Transport.TransportId, string.Format("Next try at {0} sec.", ARM.Config.Instance.GarPokGetStatusPauseSec));
                                        Thread.Sleep(ARM.Config.Instance.GarPokGetStatusPauseSec * 1000);
                                    }

                                    // result is the last response that parsed, or the upload
                                    // response if no poll succeeded, so a status still waiting
                                    // after all attempts counts as a failed send.
                                    if (result.IsOk)
                                        sendingResult = true;
                                    else
                                        WWErrors.ToConsole(1, Transport.TransportId, "Final status: " + result.status);
                                }
                            }
                            else
                            {
                                WWErrors.ToConsole(4, Transport.TransportId, string.Format("Server response: {0}", responseString));
                                // Line breaks are removed before the marker search, so a marker
                                // split across lines can still match.
                                responseString = responseString.Replace(Environment.NewLine, string.Empty);

                                // Success needs a non-empty WebResponseOk found in the response;
                                // when neither marker matches, the send fails with no extra log
                                // line.
                                if (!String.IsNullOrEmpty(Transport.WebResponseOk) && responseString.Contains(Transport.WebResponseOk))
                                    sendingResult = true;
                                else if(!String.IsNullOrEmpty(Transport.WebResponseFail) && responseString.Contains(Transport.WebResponseFail))
                                {
                                    // On the fail marker the response is read as XML with no
                                    // resolver; a response that is not XML is logged whole.
                                    var xd = new XmlDocument();
                                    xd.XmlResolver = null;
                                    try
                                    {
                                        xd.LoadXml(responseString);
                                    }
                                    catch (XmlException)
                                    {
                                        WWErrors.ToConsole(1, TaskDescription.TransportId, responseString);
                                        break;
                                    }
                                    
                                    // WebErrorTag may be given with or without angle brackets;
                                    // when no element matches, the whole response is logged.
                                    var tagName = Transport.WebErrorTag.TrimStart('<').TrimEnd('>');
                                    var xndErrNodes = xd.GetElementsByTagName(tagName).Cast<XmlNode>().ToList();
                                    WWErrors.ToConsole(1, TaskDescription.TransportId, xndErrNodes.Count > 0 ? xndErrNodes[0].Value : responseString);
                                }
                            }
                        }
                        break;
                }

                // Reached after every transport case, so the connection module started above is
                // finished even when sending failed.
                ARM.Dispatcher.CExternExecModules.ProcessFinishConnModule(TaskDescription.TransportId);
            }

            // Every run that gets this far is archived with the send result and the final file
            // name, including the .p7s path when the file was signed.
            ARM.Program.dbManager.SaveToArchive(TaskDescription.TaskId, TaskDescription.MaketId, deParser.SessionId, deParser.FileName, TaskDescription.ReportTime, isManual, DataResult, sendingResult, ref ArchFileName);

            // For MaketId 11 the output file is removed, but only after a successful send.
            if ((TaskDescription.MaketId == 11) && File.Exists(deParser.FileName) & sendingResult)
                File.Delete(deParser.FileName);

            // A successful send of incomplete data still returns DataError; this only happens when
            // SendFullDataOnly is off.
            if (sendingResult)
            {
                if (DataResult.ReturnCode != eMaketReturnCode.DataOk)
                    return ETaskResult.DataError;
                else
                    return ETaskResult.AllOk;
            }
            else
                return ETaskResult.TransportError;
        }

        /// <summary>
        /// Sends one HTTP request and returns true only when a response was read. A false result
        /// carries the request summary and the exception text in errors. The body is sent only when
        /// fileName is not empty, so status polls send none.
        /// </summary>
        private static bool SendWebRequest(bool isGarPok, string url, string contentType, string method, WebAuthorizationType authType, string user, string password, bool useSign, int signId, string fileName, int transportId, string garPokUploadType, out string response, out List<string> errors)
        {
            string requestInfo = string.Empty;
            response = string.Empty;
            errors = new List<string>();

            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.ContentType = contentType;
                request.Method = method;
                // requestInfo collects a summary for the error list; the password is masked as ***
                // and is never added to it.
                requestInfo = string.Format(" Url: {0}; ContentType: {1}; Method: {2};", url, contentType, method);
                request.ProtocolVersion = HttpVersion.Version11;
                request.KeepAlive = true;
                requestInfo += string.Format(" Protocol version: {0}; KeepAlive: {1};", request.ProtocolVersion, request.KeepAlive);

                if (authType == WebAuthorizationType.Basic)
                {
                    // The Basic authorization header is added only when a user or a password is
                    // given; the pair is joined with ':' as UTF-8 and Base64-encoded.
                    if (!String.IsNullOrEmpty(user) || !String.IsNullOrEmpty(password))
                    {
                        var authData = Encoding.UTF8.GetBytes(user + ":" + password);
                        request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(authData);
                        requestInfo += " Authorization: Basic ***;";
                    }
                }

                // A client certificate is attached only when signing fields are enabled, the
                // transport asks for it, signId is positive and the key file exists.
                if (ARM.Program.dbManager.IsSignTrFields && useSign && signId > 0)
                {
                    var keyPath = ARM.Program.dbManager.GetESignKeyPath(signId);
                    var keyPassword = ARM.Program.dbManager.GetESignKeyPwd(signId);
                    if (!String.IsNullOrEmpty(keyPath) && File.Exists(keyPath))
                    {
                        X509Certificate2 cert = new X509Certificate2(keyPath, keyPassword);
                        request.ClientCertificates.Add(cert);
                        requestInfo += string.Format(" Sign: {0};", keyPath);
                    }
                }

                if (!String.IsNullOrEmpty(fileName))
                {
                    using (Stream requestStream = request.GetRequestStream())
                    {
                        if (isGarPok)
                        {
                            // The file is sent Base64-encoded inside the configured JSON template,
                            // whose placeholders 0 to 3 are user, password, upload type and file
                            // content.
                            string fileContent = Convert.ToBase64String(File.ReadAllBytes(fileName));
                            string body;
                            try
                            {
                                body = string.Format(ARM.Config.Instance.GarPokJsonBodyTemplate, user, password, garPokUploadType, fileContent);
                            }
                            catch
                            {
                                // A template that string.Format rejects returns false at once,
                                // before any body is written.
                                errors.Add(string.Format("Error formatting request body. Template: {0}", ARM.Config.Instance.GarPokJsonBodyTemplate));
                                return false;
                            }

                            WWErrors.ToConsole(2, transportId, string.Format("Login: {0}; Type: {1}; File name: {2}", user, garPokUploadType, Path.GetFileName(fileName)));
                            WWErrors.ToConsole(4, transportId, string.Format("File content (base64): {0}", fileContent));

                            using (StreamWriter writer = new StreamWriter(requestStream))
                            {
                                writer.Write(body);
                                writer.Flush();
                            }
                        }
                        else
                        {
                            XmlDocument xdPackage = new XmlDocument();
                            xdPackage.XmlResolver = null;
                            using (FileStream file = new FileStream(fileName, FileMode.Open))
                            {
                                using (StreamReader ss = new StreamReader(file, Encoding.GetEncoding("windows-1251")))
                                {
                                    string soapVersion = string.Empty;
                                    // The doubled braces survive this first Format as a single
                                    // {0}, which receives the file content below. With soapVersion
                                    // empty the tags become soap:Envelope and soap:Body under the
                                    // SOAP 1.2 namespace.
                                    string envelope = string.Format("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<soap{0}:Envelope xmlns:soap=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:mes=\"http://iec.ch/TC57/2011/schema/message\">\r\n\t<soap{0}:Body>\r\n\t\t{{0}}\r\n\t</soap{0}:Body>\r\n</soap{0}:Envelope>", soapVersion);
                                    var body = ss.ReadToEnd();
                                    // A file that already holds a SOAP envelope is sent unchanged,
                                    // since the envelope shrinks to just {0}.
                                    if (body.Contains("<soap:Envelope ") || body.Contains("<soap12:Envelope "))
                                        envelope = "{0}";

                                    body = string.Format(envelope, body);
                                    // The body must be well-formed XML; a parse error is caught
                                    // below and the request fails before anything is sent.
                                    xdPackage.LoadXml(body);
                                    WWErrors.ToConsole(3, transportId, body);
                                    requestInfo += string.Format("{0}Request body:{1}", Environment.NewLine, body);
                                }
                            }
                            xdPackage.Save(requestStream);
                        }
                    }
                }

                IAsyncResult responseAsyncResult = request.BeginGetResponse(null, null);
                // Blocks the calling thread until the response arrives or the request's own
                // timeout passes; the request is then aborted.
                if (!responseAsyncResult.AsyncWaitHandle.WaitOne(request.Timeout))
                    request.Abort();
                using (WebResponse webResponse = request.EndGetResponse(responseAsyncResult))
                {
                    using (StreamReader streamReader = new StreamReader(webResponse.GetResponseStream()))
                    {
                        // The response text has regex escapes resolved and HTML entities decoded
                        // before it reaches the caller's marker and status checks.
                        response = WebUtility.HtmlDecode(Regex.Unescape(streamReader.ReadToEnd()));
                    }
                }
            }
            catch (Exception e)
            {
                errors.Add(requestInfo);
                errors.Add("General exception on WebAPI: " + e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs on the UPPD2 worker thread started by TaskRealization and sends the current
        /// fileName, the signed path if signing ran. DataResult is passed by ref, so UPPD2 may
        /// update the result that is archived afterwards.
        /// </summary>
        public void UPPDStart()
        {
            UPPD2 ppd = new UPPD2(Transport.TransportId);
            UPPD2Res= ppd.SendActiveOBJ(TaskDescription, Transport, fileName, ref DataResult);
        }
        #endregion
    }
}
