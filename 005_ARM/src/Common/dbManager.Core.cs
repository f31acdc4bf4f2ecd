/*
 * Runs the mail server's data access through one shared object: the first newInstance call opens a
 * main connection in dm and a second one in dmStatus, and every later query goes through them. dm
 * is set only by the constructor, so newInstance must run before any other call, the static
 * dmExecQry included. Transports, task feeders and groups, and archive rows are read into or
 * written from the program's record types. Values are rebuilt from combine_bitmap flags and
 * optional columns, which IsFieldExists checks once and caches. Tails, direction masks and
 * completeness feed SaveToArchive, whose optional ms_archivedata inserts the setArchivData methods
 * build as one SQL string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using ARM;
using ARM.Properties;
using ARM.UI;
using MailServer.Parser;

namespace Common
{
    /// <summary>
    /// The core of the mail data layer: its connections (a main one, and one for the status
    /// line), the queries through them, the flags of the schema, the transports, the feeders of a
    /// task with their masks and tails, the archive, and the writing of received layouts into the
    /// data tables. Taken from the older MailServer.DB.dbManager, under the newer names.
    /// </summary>
    internal partial class dbManager
    {
        /// <summary>
        /// Static and shared by every caller, including the static dmExecQry; assigned only in the
        /// constructor.
        /// </summary>
        public static DM dm;
        /// <summary>
        /// A second connection used only by the remote request and status line methods, so those
        /// queries do not run through dm.
        /// </summary>
        private static DM dmStatus;
        /// <summary>
        /// The single object newInstance hands out; it stays null until a constructor call finishes
        /// without throwing.
        /// </summary>
        private static dbManager instance;

        /// <summary>A row of ms_archivedata: session, row code, data code, value, rcode, feeder, direction.</summary>
        public readonly string DataArchReq = "insert into ms_archivedata (idarc_ref, row_code, data_code, data_val, rcode, fidersid, dr) values ({0},'{1}',{2},{3},{4},{5},{6});";

        /// <summary>The integration period (minutes) of the events layouts.</summary>
        public int integration = 30;

        /// <summary>The directions of a metered feeder: A+, A-, R+, R-.</summary>
        private static readonly int[] Drs1_4 = { 1, 2, 3, 4 };

        /// <summary>Groupings that are no node of the configuration tree, so no node parameters are read for them.</summary>
        private static readonly string[] NotGetGroupings = { "Dr", "Gr", "body", "Dt", "EIC", "EnergyType", "NEK_Dr", "FiderType", "EventType", "InfoEventType", "Gr30", "Gr60", "Read30", "Read60", "Ind" };

        /// <summary>
        /// Both connections are created here, but only a failed main connection stops construction:
        /// it is logged and thrown, while the result of dmStatus.Connect is not looked at.
        /// </summary>
        private dbManager()
        {
            dm = new DM();
            dmStatus = new DM();
            if (!dm.Connect())
            {
                WWErrors.ToConsole(1, 0, CommonResource.logNotConnectBD);
                throw new Exception(CommonResource.logNotConnectBD);
            }
            dmStatus.Connect();
        }

        /// <summary>
        /// The first call builds and connects the object, and later calls return the same one. If
        /// the constructor throws, instance stays null, so the next call tries to connect again.
        /// </summary>
        public static dbManager newInstance()
        {
            if (instance == null)
                instance = new dbManager();
            return instance;
        }

        /// <summary>
        /// Errors are not passed on: the SQL text and the message go to the console log and the
        /// caller gets false, so a false result can mean a failed statement.
        /// </summary>
        public static bool dmExecQry(DataSet DS, string Alias, string SqlStr, params object[] args)
        {
            try
            {
                // Locking on the DataSet makes calls that fill the same DataSet run one at a time;
                // calls with different DataSets do not wait for each other.
                lock (DS)
                    return dm.ExecQryCommon(DS, Alias, SqlStr, false, DM.ExceptionAction.ThrowException, args);
            }
            catch (Exception e)
            {
                WWErrors.ToConsole(1, 0, "Error in sql: " + SqlStr + " Error: " + e.Message);
                return false;
            }
        }

        /// <summary>Runs a query and throws its error, for the queries of a template.</summary>
        public DataTable ExecQryException(string sql, params object[] args)
        {
            // The result goes into a fresh DataSet under the alias "t", and that table is
            // returned. Because ThrowException is passed and nothing is caught, a failing query
            // reaches the caller.
            var ds = new DataSet();
            dm.ExecQryCommon(ds, "t", sql, false, DM.ExceptionAction.ThrowException, args);
            return ds.Tables["t"];
        }

        public void UseRequest(string inReq)
        {
            // The outcome of ExecCommand is dropped, so the caller cannot tell whether the
            // statement succeeded.
            dm.ExecCommand(inReq);
        }

        #region Values of a row
        /// <summary>
        /// Parses the text form of the value, so the string "12" and the number 12 both give 12.
        /// Null, DBNull and text such as "1.5" or "True" give defValue.
        /// </summary>
        private static int GetInt(object value, int defValue)
        {
            int res;
            return value == null || value is DBNull || !int.TryParse(value.ToString(), out res) ? defValue : res;
        }

        private static bool GetBool(object value)
        {
            // The second test is needed because a boxed true has the text "True", which GetInt
            // cannot parse; a numeric 1 is caught by the first test.
            return GetInt(value, 0) == 1 || (value is bool && (bool)value);
        }

        private static bool GetCBValue(int combineBitmap, int field)
        {
            // Any shared bit counts as set: bitmap 10 (binary 1010) with field 2 gives true, and
            // with field 4 gives false.
            return (combineBitmap & field) > 0;
        }

        private static int SetCBValue(int combineBitmap, int field, bool value)
        {
            // Sets or clears only the field's bits: bitmap 8 with field 2 and true gives 10, and
            // bitmap 10 with field 2 and false gives 8.
            return value ? combineBitmap | field : combineBitmap & ~field;
        }

        /// <summary>
        /// A null or unparsable mask column becomes 0, which the masking methods treat as the
        /// direction not being used.
        /// </summary>
        private static DirectionMask DrMaskOf(DataRow r) => new DirectionMask { DrAPlus = GetInt(r["draplus"], 0), DrAMinus = GetInt(r["draminus"], 0), DrRPlus = GetInt(r["drrplus"], 0), DrRMinus = GetInt(r["drrminus"], 0) };

        private static SQuadrant QuadrantOf(DataRow r) => new SQuadrant { ROne = GetInt(r["qrone"], 0), RTwo = GetInt(r["qrtwo"], 0), RThree = GetInt(r["qrthree"], 0), RFour = GetInt(r["qrfour"], 0) };

        /// <summary>Whether a feeder sets a mask of its own (else the task's holds).</summary>
        private static bool IsSet(DirectionMask m) => m.DrAPlus != 0 || m.DrAMinus != 0 || m.DrRPlus != 0 || m.DrRMinus != 0;

        /// <summary>
        /// A quadrant mask counts as set when any of its four codes is non-zero.
        /// </summary>
        private static bool IsSet(SQuadrant q) => q.ROne != 0 || q.RTwo != 0 || q.RThree != 0 || q.RFour != 0;
        #endregion

        #region The schema
        /// <summary>
        /// Keyed by the lowercased "table.field" and shared by every caller for the life of the
        /// process; an entry is never removed once it is stored.
        /// </summary>
        private static readonly Dictionary<string, bool> fieldExists = new Dictionary<string, bool>();

        /// <summary>
        /// The first check of a key hits the database and later checks read the cache. The lock
        /// covers the query too, so two threads asking at once never both query for the same key.
        /// </summary>
        public bool IsFieldExists(string table, string field)
        {
            string key = (table + "." + field).ToLower();
            lock (fieldExists)
            {
                bool res;
                if (!fieldExists.TryGetValue(key, out res))
                {
                    // PostgreSQL is asked through information_schema using lowercased names. Any
                    // other database runs a select of the column that returns no rows, and a
                    // non-null table counts as the column existing.
                    res = MainVar.cDB_TYPE == "PG"
                        ? dm.GetNumberNE("SELECT count(*) FROM information_schema.columns WHERE table_name = '{0}' AND column_name = '{1}'", SqlText(table.ToLower()), SqlText(field.ToLower())) > 0
                        : dm.ExecQryNE("SELECT " + field + " FROM " + table + " WHERE 1 = 0") != null;
                    fieldExists[key] = res;
                }
                return res;
            }
        }

        /// <summary>The task columns of the report wizard (convert_to_pdf, use_template_parser, …).</summary>
        public bool IsNewFields => IsFieldExists("ms_tasks", "use_template_parser");

        /// <summary>ms_tasks.disable_pokaz_recalc and ms_maket.is_sql.</summary>
        public bool IsDisablePokazIsSQLFields => IsFieldExists("ms_tasks", "disable_pokaz_recalc") && IsFieldExists("ms_maket", "is_sql");

        /// <summary>The signing columns of a web transport.</summary>
        public bool IsSignTrFields => IsFieldExists("ms_transport", "web_use_sign");

        /// <summary>The secure options of a mail transport's connections.</summary>
        public bool IsSecureOptions => IsFieldExists("ms_transport", "email_pop3_secure");

        /// <summary>Excel layouts are written as .xlsx (the spreadsheet library is at hand).</summary>
        public bool IsEPPlusLib => true;

        /// <summary>
        /// Runs its query on every call, and true means a value above zero; SaveToArchive and each
        /// setArchivData method call it.
        /// </summary>
        public bool IsUseMsArchiveData()
        {
            return 0 < dm.GetNumberNE("select val from t_sysparam where paramname = 'USE_MS_ARCHIVEDATA'");
        }

        /// <summary>
        /// ContractId below calls this too, so every read of the property runs the query again.
        /// </summary>
        public int getFirmCode()
        {
            return dm.GetNumberNE("SELECT contractid FROM sp_descfirma");
        }

        public int ContractId => getFirmCode();
        #endregion

        #region Transports
        public int GetTransportByTaskId(int inTaskId)
        {
            return dm.GetNumberNE("select idtransport from ms_tasks where idtask = {0}", inTaskId);
        }

        /// <summary>
        /// Never returns null: when no transport has this id, it returns a fresh STransportInfo(0).
        /// </summary>
        public STransportInfo GetTransportRecord(int transportId)
        {
            return GetTransportNullable(transportId) ?? new STransportInfo(0);
        }

        /// <summary>
        /// Goes through GetTransportBy, so the user's transport restriction applies here too; a
        /// transport the user may not see comes back as null.
        /// </summary>
        public STransportInfo? GetTransportNullable(int transportId)
        {
            var list = GetTransportBy(string.Format("idtransport = {0}", transportId));
            return list.Count > 0 ? list[0] : (STransportInfo?)null;
        }

        /// <summary>
        /// The criterion is put into the where clause unchanged. An empty one selects every
        /// transport, and rows come back ordered by id.
        /// </summary>
        public List<STransportInfo> GetTransportBy(string criterion)
        {
            var result = new List<STransportInfo>();
            string where = string.IsNullOrEmpty(criterion) ? "1 = 1" : criterion;
            // Users with the role flag and a non-empty transport list see only the transports in
            // that list. A "0" in the list, or an empty list, leaves them all visible.
            if (MainVar.UserInfo.useEcRole && !string.IsNullOrEmpty(MainVar.UserInfo.TransportList) && !MainVar.FindInList(MainVar.UserInfo.TransportList, "0"))
                where = "idtransport in (" + MainVar.UserInfo.TransportList + ") and " + where;
            DataTable t = dm.ExecQryNE("select * from ms_transport where " + where + " order by idtransport");
            if (t == null)
                return result;
            foreach (DataRow r in t.Rows)
            {
                int cb = GetInt(r["combine_bitmap"], 0);
                var tr = new STransportInfo(0);
                tr.TransportId = GetInt(r["idtransport"], 0);
                tr.TransportName = r["transportname"].ToString();
                string dir = r["direction"].ToString().ToUpper();
                // Only "I" in any case means receiving; every other value, an empty one included,
                // gives sending.
                tr.Direction = dir == "I" ? TransferDirections.RECEIVING : TransferDirections.SENDING;
                // A null or non-numeric type falls back to ByFile.
                tr.TransportType = (TransportType)GetInt(r["transport_type"], (int)TransportType.ByFile);
                tr.EmailSender = r["email_sender"].ToString();
                tr.UPPDServerAddress = r["uppd_server_addr"].ToString();
                tr.UPPDServerPort = GetInt(r["uppd_server_port"], 0);
                tr.UPPDUser = r["uppd_user"].ToString();
                tr.UPPDPassword = r["uppd_password"].ToString();
                tr.FTPConnectionString = r["savefile_path"].ToString();
                tr.FTPType = (FTPType)GetInt(r["savefile_typeftp"], 0);
                tr.EmailPOP3Address = r["email_pop3_addres"].ToString();
                // "type:host" carries the protocol letter (P - POP3, I - IMAP).
                if (tr.EmailPOP3Address.IndexOf(':') > 0)
                {
                    // With "P:mailhost", the type becomes 'P' and the address "mailhost". A colon
                    // at the first position is not split, because the index must be above zero.
                    tr.EmailPOP3Type = tr.EmailPOP3Address[0];
                    tr.EmailPOP3Address = tr.EmailPOP3Address.Substring(tr.EmailPOP3Address.IndexOf(':') + 1);
                }
                tr.EmailPOP3Port = GetInt(r["email_pop3_port"], 0);
                tr.EmailPOP3Login = r["email_pop3_login"].ToString();
                tr.EmailPOP3Password = r["email_pop3_passwd"].ToString();
                tr.EmailPOP3SMTPSamePassword = GetCBValue(cb, (int)TransportCombineMasks.email_pop3_smtp_same_password);
                tr.EmailSMTPAddress = r["email_smtp_addres"].ToString();
                tr.EmailSMTPPort = GetInt(r["email_smtp_port"], 0);
                tr.EmailSMTPLogin = r["email_smtp_login"].ToString();
                tr.EmailSMTPPassword = r["email_smtp_passwd"].ToString();
                tr.EmailSMTPADDomen = r["email_smtp_ad_domen"].ToString();
                tr.EmailSMTPAuthType = GetInt(r["email_smtp_auth_type"], 0);
                tr.EmailProxyEnable = GetCBValue(cb, (int)TransportCombineMasks.email_proxy_enable);
                tr.EmailProxyAddress = r["email_proxy_addr"].ToString();
                tr.EmailProxyPort = GetInt(r["email_proxy_port"], 0);
                tr.EmailProxyLogin = r["email_proxy_login"].ToString();
                tr.EmailProxyPassword = r["email_proxy_passwd"].ToString();
                tr.EmailUUEncode = GetCBValue(cb, (int)TransportCombineMasks.email_UUEncode);
                tr.EmailCodepage = GetInt(r["email_codepage"], 0);
                tr.EmailInBody = GetCBValue(cb, (int)TransportCombineMasks.email_inbody);
                tr.EmailOldSendingType = GetCBValue(cb, (int)TransportCombineMasks.email_old_sending_type);
                tr.EmailDelAfterRead = GetCBValue(cb, (int)TransportCombineMasks.email_del_afteread);
                // Without the secure options the SSL flags choose SSL (1) or none (0).
                tr.EmailPOP3SecureOptions = IsSecureOptions ? GetInt(r["email_pop3_secure"], 0) : GetCBValue(cb, (int)TransportCombineMasks.email_pop3_ssl) ? 1 : 0;
                // Same choice as for POP3: the secure column when it exists, otherwise the legacy
                // SSL bit read as 1 or 0.
                tr.EmailSMTPSecureOptions = IsSecureOptions ? GetInt(r["email_smtp_secure"], 0) : GetCBValue(cb, (int)TransportCombineMasks.email_smtp_ssl) ? 1 : 0;
                tr.InboxPath = r["inbox"].ToString();
                tr.OutboxPath = r["outbox"].ToString();
                tr.Periodity = GetInt(r["periodity"], 0);
                tr.WeekSchedule = GetInt(r["week_schedule"], 0);
                tr.RetryNumber = GetInt(r["retry_number"], 0);
                tr.IntervalStart = r["connection_start"].ToString();
                tr.IntervalFinish = r["connection_finish"].ToString();
                tr.Continuously = GetCBValue(cb, (int)TransportCombineMasks.continuously);
                tr.SendToFirstSuccess = GetCBValue(cb, (int)TransportCombineMasks.send_permanently);
                // A missing sector defaults to 1, unlike the other numbers, which default to 0.
                tr.MailerSector = GetInt(r["mailer_sector"], 1);
                // An empty method is replaced by WebMethodType.Get, so the record never holds an
                // empty method.
                tr.WebMethod = string.IsNullOrEmpty(r["web_method"].ToString()) ? WebMethodType.Get : r["web_method"].ToString();
                tr.WebContentType = r["web_content_type"].ToString();
                tr.WebUrl = r["web_url"].ToString();
                tr.WebAuthType = (WebAuthorizationType)GetInt(r["web_auth_type"], 0);
                tr.WebUser = r["web_user"].ToString();
                tr.WebPassword = r["web_password"].ToString();
                tr.WebResponseOk = r["web_response_ok"].ToString();
                tr.WebResponseFail = r["web_response_fail"].ToString();
                tr.WebErrorTag = r["web_error_tag"].ToString();
                // The signing columns are read only when they exist; otherwise WebUseSign and
                // WebSignId keep the values that STransportInfo(0) gave them.
                if (IsSignTrFields)
                {
                    tr.WebUseSign = GetBool(r["web_use_sign"]);
                    tr.WebSignId = GetInt(r["web_sign_id"], 0);
                }
                result.Add(tr);
            }
            return result;
        }

        /// <summary>A new empty transport; its id, or 0.</summary>
        public int TranspportAccept()
        {
            // The id comes from dm.GetMaxInt over idtransport. The new row is a receiving
            // transport with an empty name and an all-day window from 00:00 to 23:59. An id of
            // zero or less, or a failed insert, returns 0.
            int id = dm.GetMaxInt("idtransport", "ms_transport");
            return id > 0 && dm.ExecCommand("insert into ms_transport (idtransport, transportname, direction, connection_start, connection_finish) values ({0}, '', 'I', '00:00', '23:59')", id) ? id : 0;
        }

        public bool TransportRemove(int transportId)
        {
            // The warning only tells the user that tasks still use this transport; the delete
            // below runs anyway, and no box is shown when running as a service.
            if (dm.GetNumberNE("select count(idtransport) from ms_tasks where idtransport = {0}", transportId) > 0 && !MainVar.isService)
                System.Windows.Forms.MessageBox.Show(CommonResource.msgAttTaskStop, CommonResource.mAttention, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
            return dm.ExecCommand("delete from ms_transport where idtransport = {0}", transportId);
        }

        public bool TranspportUpdate(STransportInfo tr)
        {
            // The bitmap is built from zero, so any stored bit not set below is cleared on save.
            // At most one of the five type bits is set, matching TransportType, and ByFile sets
            // none.
            int cb = 0;
            cb = SetCBValue(cb, (int)TransportCombineMasks.email_enable, tr.TransportType == TransportType.ByEmail);
            cb = SetCBValue(cb, (int)TransportCombineMasks.uppd_enable, tr.TransportType == TransportType.ByUPPD);
            cb = SetCBValue(cb, (int)TransportCombineMasks.savefile_enable, tr.TransportType == TransportType.ByFTP);
            cb = SetCBValue(cb, (int)TransportCombineMasks.webapi_enabled, tr.TransportType == TransportType.ByWebAPI);
            cb = SetCBValue(cb, (int)TransportCombineMasks.garpok_enabled, tr.TransportType == TransportType.GarPok);
            cb = SetCBValue(cb, (int)TransportCombineMasks.email_pop3_smtp_same_password, tr.EmailPOP3SMTPSamePassword);
            // The legacy SSL bits are kept in step with the secure options: any option above 0
            // sets the bit, so readers without the secure columns still see SSL.
            cb = SetCBValue(cb, (int)TransportCombineMasks.email_smtp_ssl, tr.EmailSMTPSecureOptions > 0);
            cb = SetCBValue(cb, (int)TransportCombineMasks.email_proxy_enable, tr.EmailProxyEnable);
            cb = SetCBValue(cb, (int)TransportCombineMasks.email_inbody, tr.EmailInBody);
            cb = SetCBValue(cb, (int)TransportCombineMasks.continuously, tr.Continuously);
            cb = SetCBValue(cb, (int)TransportCombineMasks.email_pop3_ssl, tr.EmailPOP3SecureOptions > 0);
            cb = SetCBValue(cb, (int)TransportCombineMasks.email_old_sending_type, tr.EmailOldSendingType);
            cb = SetCBValue(cb, (int)TransportCombineMasks.email_UUEncode, tr.EmailUUEncode);
            cb = SetCBValue(cb, (int)TransportCombineMasks.send_permanently, tr.SendToFirstSuccess);
            cb = SetCBValue(cb, (int)TransportCombineMasks.email_del_afteread, tr.EmailDelAfterRead);

            // The placeholders run from {0} to {47}, with the row id at {43}. Clauses for
            // {44}–{47} are added only when their columns exist, and the argument list below
            // always carries all 48 values in that order.
            string sql = "update ms_transport set transportname = '{0}', email_sender = '{1}', uppd_server_addr = '{2}', uppd_server_port = {3}, " +
                "uppd_user = '{4}', uppd_password = '{5}', savefile_path = '{6}', savefile_typeftp = {7}, email_pop3_addres = '{8}', email_pop3_port = {9}, " +
                "email_pop3_login = '{10}', email_pop3_passwd = '{11}', email_smtp_addres = '{12}', email_smtp_port = {13}, email_smtp_login = '{14}', " +
                "email_smtp_passwd = '{15}', email_smtp_ad_domen = '{16}', email_proxy_addr = '{17}', email_proxy_port = {18}, email_proxy_login = '{19}', " +
                "email_proxy_passwd = '{20}', inbox = '{21}', outbox = '{22}', periodity = {23}, week_schedule = {24}, retry_number = {25}, " +
                "connection_start = '{26}', connection_finish = '{27}', direction = '{28}', email_smtp_auth_type = {29}, combine_bitmap = {30}, " +
                "email_codepage = {31}, transport_type = {32}, mailer_sector = {33}, web_method = '{34}', web_content_type = '{35}', web_url = '{36}', " +
                "web_auth_type = {37}, web_user = '{38}', web_password = '{39}', web_response_ok = '{40}', web_response_fail = '{41}', web_error_tag = '{42}'" +
                (IsSecureOptions ? ", email_pop3_secure = {44}, email_smtp_secure = {45}" : string.Empty) +
                (IsSignTrFields ? ", web_use_sign = {46}, web_sign_id = {47}" : string.Empty) +
                " where idtransport = {43}";
            // Text values pass through SqlText. The POP3 address is joined back as "type:address",
            // the form GetTransportBy splits, and direction is written as 'I' or 'O'.
            return dm.ExecCommand(sql,
                SqlText(tr.TransportName), SqlText(tr.EmailSender), SqlText(tr.UPPDServerAddress), tr.UPPDServerPort,
                SqlText(tr.UPPDUser), SqlText(tr.UPPDPassword), SqlText(tr.FTPConnectionString), (int)tr.FTPType,
                SqlText(tr.EmailPOP3Type + ":" + tr.EmailPOP3Address), tr.EmailPOP3Port, SqlText(tr.EmailPOP3Login), SqlText(tr.EmailPOP3Password),
                SqlText(tr.EmailSMTPAddress), tr.EmailSMTPPort, SqlText(tr.EmailSMTPLogin), SqlText(tr.EmailSMTPPassword), SqlText(tr.EmailSMTPADDomen),
                SqlText(tr.EmailProxyAddress), tr.EmailProxyPort, SqlText(tr.EmailProxyLogin), SqlText(tr.EmailProxyPassword),
                SqlText(tr.InboxPath), SqlText(tr.OutboxPath), tr.Periodity, tr.WeekSchedule, tr.RetryNumber,
                SqlText(tr.IntervalStart), SqlText(tr.IntervalFinish), tr.Direction == TransferDirections.RECEIVING ? 'I' : 'O',
                tr.EmailSMTPAuthType, cb, tr.EmailCodepage, (int)tr.TransportType, tr.MailerSector,
                SqlText(tr.WebMethod), SqlText(tr.WebContentType), SqlText(tr.WebUrl), (int)tr.WebAuthType, SqlText(tr.WebUser),
                SqlText(tr.WebPassword), SqlText(tr.WebResponseOk), SqlText(tr.WebResponseFail), SqlText(tr.WebErrorTag),
                tr.TransportId, tr.EmailPOP3SecureOptions, tr.EmailSMTPSecureOptions, tr.WebUseSign ? 1 : 0, tr.WebSignId);
        }

        /// <summary>The schedules of the transports, the sending ones first.</summary>
        public List<STransportPeriodity> GetTransportPeriodity()
        {
            var result = new List<STransportPeriodity>();
            // Sorting direction descending puts 'O' before 'I', so sending transports come first,
            // each group ordered by id.
            DataTable t = dm.ExecQryNE("select idtransport, periodity, week_schedule, retry_number, connection_start, connection_finish, combine_bitmap, direction from ms_transport order by direction desc, idtransport");
            if (t == null)
                return result;
            foreach (DataRow r in t.Rows)
            {
                int cb = GetInt(r["combine_bitmap"], 0);
                result.Add(new STransportPeriodity
                {
                    TransportId = GetInt(r["idtransport"], 0),
                    Periodity = GetInt(r["periodity"], 0),
                    WeekSchedule = GetInt(r["week_schedule"], 0),
                    RetryNumber = GetInt(r["retry_number"], 0),
                    IntervalStart = r["connection_start"].ToString(),
                    IntervalFinish = r["connection_finish"].ToString(),
                    Continuously = GetCBValue(cb, (int)TransportCombineMasks.continuously),
                    SendToFirstSuccess = GetCBValue(cb, (int)TransportCombineMasks.send_permanently),
                    Direction = r["direction"].ToString().ToUpper() == "I" ? TransferDirections.RECEIVING : TransferDirections.SENDING
                });
            }
            return result;
        }

        public DateTime ReadLST_Transport(int transportId)
        {
            return dm.GetDateTimeNE("select lastsuccesstransfer from ms_transport where idtransport = {0}", transportId);
        }

        /// <summary>
        /// The time is written through MainVar.DateToDateTimeFormat, so it is put into the
        /// statement as that formatted value.
        /// </summary>
        public void WriteLST_Transport(int transportId, DateTime lastSuccessTransfer)
        {
            dm.ExecCommand("update ms_transport set lastsuccesstransfer = {0} where idtransport = {1}", MainVar.DateToDateTimeFormat(lastSuccessTransfer), transportId);
        }
        #endregion

        #region Tasks and their objects
        /// <summary>The feeders of a task with their meters, masks and tree nodes on a date.</summary>
        private FiderInfo[] GetFidersInfoByTask(int taskId, DateTime date)
        {
            // Task 0 returns an empty array without asking the database.
            if (taskId == 0)
                return new FiderInfo[0];
            // The meter is the one that fgetidschet picks for the feeder on the date, and
            // FuncPrefix goes in front of the function name. Left joins keep feeders with no
            // meter, type or billing serial, with those fields left empty.
            DataTable t = dm.ExecQryNE(@"
SELECT mm.subelement_id, tf.namefider, tf.idtypefider, tf.idtypecalc, tf.eiccode, ts.serial, ts.idtypeschet, mm.codeinmaket, tsp.val, mm.direction, mm.sortnum,
	mm.draplus, mm.draminus, mm.drrplus, mm.drrminus, mm.qrone, mm.qrtwo, mm.qrthree, mm.qrfour, mm.usesufix, st.nametypeschet
FROM ms_mailfiders mm
JOIN t_fiders tf ON mm.subelement_id = tf.idfiders
LEFT JOIN t_schet ts ON ts.idschet = {2}fgetidschet(mm.subelement_id, {0})
LEFT JOIN sp_typeschet st ON st.idtypeschet = ts.idtypeschet
LEFT JOIN t_schetparam tsp ON tsp.paramname = 'BILLING_SERIAL' AND tsp.idschet = ts.idschet
WHERE mm.subelement_type = 'F' AND mm.idtask = {1}
ORDER BY mm.sortnum, mm.subelement_id", MainVar.DateToDateFormat(date), taskId, MainVar.FuncPrefix);
            if (t == null)
                return new FiderInfo[0];
            var result = new List<FiderInfo>();
            foreach (DataRow row in t.Rows)
            {
                // Koef is always 1 here. The masks come from the task's row in ms_mailfiders, and
                // a row without its own mask has all zeros.
                var f = new FiderInfo
                {
                    FiderId = GetInt(row["subelement_id"], 0),
                    FiderName = row["namefider"].ToString(),
                    FiderType = MainVar.ToFiderAccTypes(GetInt(row["idtypefider"], 0)),
                    FiderTypeCalc = MainVar.ToFiderAccCalcTypes(GetInt(row["idtypecalc"], 0)),
                    Serial = row["serial"].ToString(),
                    SerialBil = row["val"].ToString(),
                    EICcode = row["eiccode"].ToString(),
                    MeterTypeName = row["nametypeschet"].ToString(),
                    CodeInMaket = row["codeinmaket"].ToString(),
                    DonDr = GetInt(row["direction"], 0),
                    sortNum = GetInt(row["sortnum"], 0),
                    UseSufix = GetInt(row["usesufix"], 0) == 1,
                    Koef = 1,
                    DrMask = DrMaskOf(row),
                    Quadrant = QuadrantOf(row)
                };
                // Only calculated feeders list their channels: each dr that channels_get returns
                // for the feeder goes into Drs.
                if (f.FiderType == MainVar.FiderAccTypes.Calculated)
                {
                    DataTable drs = dm.ExecQryNE("SELECT dr FROM {0}channels_get({1})", MainVar.FuncPrefix, f.FiderId);
                    if (drs != null)
                        f.Drs.AddRange(drs.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["dr"])));
                }
                // The nodes above the feeder in the configuration tree, by their type (CALCDATA counts as FIDER).
                DataTable path = dm.ExecQryNE(@"WITH RECURSIVE tree(typedenom, idnode, parentref) AS (
SELECT typedenom, idnode, parentref FROM t_conftree WHERE objref = {0} AND (typedenom = 'FIDER' OR typedenom = 'CALCDATA')
UNION ALL
SELECT c.typedenom, c.idnode, c.parentref FROM t_conftree c INNER JOIN tree ON tree.parentref = c.idnode)
SELECT typedenom, idnode FROM tree", f.FiderId);
                // Each node type keeps one id. If the path holds two nodes of the same type, the
                // one read last replaces the earlier one.
                if (path != null)
                    foreach (DataRow r in path.Rows)
                        f.Grouping[r["typedenom"].ToString() == "CALCDATA" ? "FIDER" : r["typedenom"].ToString()] = Convert.ToInt32(r["idnode"]);
                result.Add(f);
            }
            return result.ToArray();
        }

        /// <summary>The ids of the feeders (isFider) or groups of a task.</summary>
        public int[] GetFidersGroupsByTask(int idTask, bool isFider)
        {
            // 'F' selects feeders and 'G' selects groups, ordered the same way as
            // GetFidersInfoByTask orders them.
            DataTable t = dm.ExecQryNE("SELECT subelement_id FROM ms_mailfiders WHERE subelement_type = '{1}' and idtask = {0} ORDER BY sortnum, subelement_id", idTask, isFider ? 'F' : 'G');
            return t == null ? new int[0] : t.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r[0])).ToArray();
        }

        private string GetFiderNameFromTask(int idTask, int idFider, bool isFider)
        {
            return dm.GetStringNE("SELECT codeinmaket FROM ms_mailfiders WHERE idtask = {0} and subelement_id = {1} and subelement_type = '{2}'", idTask, idFider, isFider ? 'F' : 'G');
        }

        /// <summary>The feeder (or group) of a task by its code in the layout; a feeder first when both are asked for.</summary>
        private int GetFiderIDFromTaskByFiderByCodeinmaket(int idTask, string code, bool isFider, bool orGroup)
        {
            // With code "12" and both flags set, a feeder coded "12" is returned if there is one;
            // otherwise a group coded "12" is looked up, and its id, or the 0-or-less miss, is
            // returned.
            int id = dm.GetNumberNE("SELECT subelement_id FROM ms_mailfiders WHERE idtask = {0} and codeinmaket = '{1}' and subelement_type = '{2}'", idTask, SqlText(code), isFider ? 'F' : 'G');
            if (id <= 0 && orGroup && isFider)
                id = GetFiderIDFromTaskByFiderByCodeinmaket(idTask, code, false, false);
            return id;
        }

        /// <summary>A feeder joins a task; its code in the layout is its number in the configuration's tree.</summary>
        public bool FiderAccept(int taskId, string fiderId, int sortNum, bool useSufix)
        {
            // The inserted code is the tree node's sortnum as text. On ORA the cast becomes
            // varchar2(20), elsewhere plain varchar. A feeder with no FIDER or CALCDATA node
            // inserts no row, and one with several nodes inserts one row per node.
            return dm.ExecCommand(@"
INSERT INTO ms_mailfiders (idtask, subelement_id, codeinmaket, subelement_type, usesufix, sortnum)
SELECT {0}, {1}, CAST(tct.sortnum as varchar{2}) as sortnum, 'F', {3}, {4}
FROM t_fiders tf, t_conftree tct
WHERE tf.idfiders = {1} AND tf.idfiders = tct.objref AND (typedenom = 'FIDER' OR typedenom = 'CALCDATA')",
                taskId, GetInt(fiderId, 0), MainVar.cDB_TYPE == "ORA" ? "2(20)" : string.Empty, useSufix ? 1 : 0, sortNum);
        }

        public bool FiderReject(int taskId, string fiderId)
        {
            // The id text goes through GetInt, so text that does not parse becomes 0 and matches
            // no feeder.
            return dm.ExecCommand("delete from ms_mailfiders where idtask = {0} and subelement_id = {1} and subelement_type = 'F'", taskId, GetInt(fiderId, 0));
        }

        public bool GroupReject(int taskId, string groupId)
        {
            // Every type other than 'F' counts as a group here, while GroupCodeinmaketChange below
            // matches only 'G'.
            return dm.ExecCommand("delete from ms_mailfiders where idtask = {0} and subelement_id = {1} and subelement_type <> 'F'", taskId, GetInt(groupId, 0));
        }

        public bool FiderCodeinmaketChange(int taskId, string fiderId, string newCode)
        {
            return dm.ExecCommand("update ms_mailfiders set codeinmaket = '{0}' where idtask = {1} and subelement_id = {2} and subelement_type = 'F'", SqlText(newCode), taskId, fiderId);
        }

        public bool GroupCodeinmaketChange(int taskId, string groupId, string newCode)
        {
            return dm.ExecCommand("update ms_mailfiders set codeinmaket = '{0}' where idtask = {1} and subelement_id = {2} and subelement_type = 'G'", SqlText(newCode), taskId, groupId);
        }

        public bool CopyFidersGroups(int fromTaskId, int toTaskId)
        {
            // Copies every feeder and group of the source task with its codes, masks, sort numbers
            // and suffix flags. Rows the target already has are not removed.
            return dm.ExecCommand(@"
INSERT INTO ms_mailfiders (idtask, subelement_id, codeinmaket, subelement_type, direction, draplus, draminus, drrplus, drrminus, qrone, qrtwo, qrthree, qrfour, usesufix, sortnum)
SELECT {0}, subelement_id, codeinmaket, subelement_type, direction, draplus, draminus, drrplus, drrminus, qrone, qrtwo, qrthree, qrfour, usesufix, sortnum
FROM ms_mailfiders WHERE idtask = {1}", toTaskId, fromTaskId);
        }

        /// <summary>Whether another object of the task already has this code.</summary>
        public bool CodeinmaketDuplicationCheck(int taskId, string objId, string newCode)
        {
            // Only the id is excluded, so a feeder and a group with the same id never clash with
            // each other, but any other object with this code counts.
            return dm.GetNumberNE("select count(*) from ms_mailfiders where idtask = {0} and subelement_id <> {1} and codeinmaket = '{2}'", taskId, objId, SqlText(newCode)) > 0;
        }

        public bool ObjectSortnumChange(int taskId, string objId, char elemType, string sortNum)
        {
            // A sort number that does not parse is stored as 0.
            return dm.ExecCommand("update ms_mailfiders set sortnum = {0} where idtask = {1} and subelement_id = {2} and subelement_type = '{3}'", GetInt(sortNum, 0), taskId, objId, elemType);
        }

        public bool setSelectedDirection(int taskId, int fiderId, int direction)
        {
            // Matches on the id alone, so a feeder and a group with the same id in the task both
            // get this direction.
            return dm.ExecCommand("update ms_mailfiders set direction = {0} where idtask = {1} and subelement_id = {2}", direction, taskId, fiderId);
        }

        /// <summary>A task in the list of the tasks run on a user's request.</summary>
        public void AddURMaketListElement(int taskId)
        {
            // Inserts only when the task is not listed yet, so a repeated call leaves one row.
            if (dm.GetNumberNE("select count(*) from ms_urmaketlist where idtask = {0}", taskId) == 0)
                dm.ExecCommand("insert into ms_urmaketlist (idtask) values ({0})", taskId);
        }

        public void RemoveURMaketListElement(int taskId)
        {
            dm.ExecCommand("delete from ms_urmaketlist where idtask = {0}", taskId);
        }

        public bool IsTemplatedMaket(int maketId)
        {
            return dm.GetNumberNE("select count(*) from ms_template where idmaket = {0}", maketId) > 0;
        }

        public string GetMaketTemplate(int maketId)
        {
            return dm.GetStringNE("select templatemaket from ms_template where idmaket = {0}", maketId);
        }

        public string GetMaketName(int maketId)
        {
            // A null name becomes an empty string.
            return dm.GetStringNE("select maketname from ms_maket where idmaket = {0}", maketId) ?? string.Empty;
        }

        /// <summary>The object (company) a task's layout is made for: its ObjectId when it is a number.</summary>
        public int GetCompanyId(int taskId)
        {
            // An objectid that is not a number gives 0.
            return GetInt(dm.GetStringNE("select objectid from ms_tasks where idtask = {0}", taskId), 0);
        }

        /// <summary>The act type of an IBS act layout (IBS_ACT_TYPE of the task), or null.</summary>
        public string GetIbsActType(MailTaskRecord task)
        {
            return dm.GetStringNE("select val from ms_tasksparam where paramname = 'IBS_ACT_TYPE' and idtask = {0}", task.TaskId);
        }

        /// <summary>Whether the task's layout is an IBS bill (its class in ms_maket is 5).</summary>
        public bool IsIbsBillMaket(MailTaskRecord task)
        {
            // A layout with no class counts as class 0, so it is not a bill.
            return dm.GetNumberNE("select coalesce(idclass, 0) from ms_maket where idmaket = {0}", task.MaketId) == 5;
        }

        /// <summary>Whether the layout is mailed to the companies (its class in ms_maket is 6).</summary>
        public bool IsIbsCompanyMailingMaket(int maketId)
        {
            return dm.GetNumberNE("select coalesce(idclass, 0) from ms_maket where idmaket = {0}", maketId) == 6;
        }

        public SettingsObject GetSettingObjectById(string objectId)
        {
            // A NodeId of zero or less, from text that does not parse, skips the query and returns
            // a settings object with no parameters.
            var res = new SettingsObject { NodeId = GetInt(objectId, 0) };
            DataTable t = res.NodeId > 0 ? dm.ExecQryNE("select paramdenom, paramval from t_nodeparam where idnode = {0}", res.NodeId) : null;
            if (t != null)
                foreach (DataRow r in t.Rows)
                    res.Params[r["paramdenom"].ToString()] = r["paramval"].ToString();
            return res;
        }

        public string GetEventTypeById(int eventId)
        {
            return dm.GetStringNE("select namesob from sp_sob where idsob = {0}", eventId);
        }

        /// <summary>The node parameters of a tree node (and its node type's statements) as extra parameters.</summary>
        private List<AddParam> GetTreeNodeParams(int nodeId, int typeComp, string grouping)
        {
            // Each parameter is tagged with the grouping name. A Name entry holding the node's
            // name is always added at the end, even when the node has no parameters.
            DataTable t = dm.ExecQryNE("select paramdenom, paramval from t_nodeparam where idnode = {0}", nodeId);
            var res = t == null ? new List<AddParam>() : t.Rows.Cast<DataRow>().Select(r => new AddParam(grouping, r["paramdenom"].ToString(), r["paramval"].ToString())).ToList();
            res.Add(new AddParam(grouping, "Name", dm.GetStringNE("select nodename from t_conftree where idnode = {0}", nodeId)));
            return res;
        }
        #endregion

        #region Masks of directions and quadrants
        /// <summary>Directions 1..4 to the mask's codes (0 - not used); quadrants -1..-4 pass.</summary>
        public bool MaskDirection(DirectionMask mask, ref int dr)
        {
            // Mask {DrAPlus = 5} and dr = 1 turns dr into 5 and returns true. With DrAMinus = 0,
            // dr = 2 becomes 0 and returns false. Quadrants -1..-4 pass unchanged with true, and
            // any other value returns false with dr unchanged.
            int res;
            switch (dr)
            {
                case 1: res = mask.DrAPlus; break;
                case 2: res = mask.DrAMinus; break;
                case 3: res = mask.DrRPlus; break;
                case 4: res = mask.DrRMinus; break;
                case -1:
                case -2:
                case -3:
                case -4: res = dr; break;
                default: return false;
            }
            dr = res;
            return res != 0;
        }

        /// <summary>
        /// Only quadrants -1..-4 are mapped, through ROne..RFour. A code of 0 means the quadrant is
        /// not used and returns false, and any other dr returns false with dr unchanged.
        /// </summary>
        public bool MaskQuadrant(SQuadrant quadrant, ref int dr)
        {
            int res;
            switch (dr)
            {
                case -1: res = quadrant.ROne; break;
                case -2: res = quadrant.RTwo; break;
                case -3: res = quadrant.RThree; break;
                case -4: res = quadrant.RFour; break;
                default: return false;
            }
            dr = res;
            return res != 0;
        }

        /// <summary>A code of the layout back to its direction 1..4 of the data source.</summary>
        public bool UnMaskDirection(DirectionMask mask, int sourceType, ref int dr)
        {
            // Mask {5, 6, 0, 0}, sourceType 0 and code 6 give slot 1, so dr becomes 2. Code 0 is
            // refused because unused slots are 0. If two slots share a code, the first slot wins,
            // and sourceType is added to the result.
            int code = dr;
            int[] codes = { mask.DrAPlus, mask.DrAMinus, mask.DrRPlus, mask.DrRMinus };
            int i = Array.IndexOf(codes, code);
            if (code == 0 || i < 0)
                return false;
            dr = i + 1 + sourceType;
            return true;
        }

        /// <summary>A code of the layout back to its quadrant -1..-4.</summary>
        public bool UnMaskQuadrant(SQuadrant quadrant, int sourceType, ref int dr)
        {
            // Quadrant mask {0, 0, 9, 0} and code 9 give slot 2, so dr becomes -3. Code 0 and
            // codes not in the mask return false with dr unchanged.
            int code = dr;
            int[] codes = { quadrant.ROne, quadrant.RTwo, quadrant.RThree, quadrant.RFour };
            int i = Array.IndexOf(codes, code);
            if (code == 0 || i < 0)
                return false;
            dr = -(i + 1);
            return true;
        }

        /// <summary>
        /// Whether a direction (1..4) is in the mask and measured by the feeder's meter (drmeter:
        /// bit 1 A+, 2 A-, 4 R+, 8 R-); a quadrant only by the quadrant mask.
        /// </summary>
        public bool IsDrQdUsed(int fiderId, DateTime date, DirectionMask mask, SQuadrant quadrant, int drQd)
        {
            // Values of 0 or less are checked only against the quadrant mask, and 0 itself always
            // fails. A direction must first map to a non-zero code, and then the meter is asked.
            int dr = drQd;
            if (drQd <= 0)
                return MaskQuadrant(quadrant, ref dr);
            if (!MaskDirection(mask, ref dr))
                return false;
            int available = dm.GetNumberNE("select drmeter from t_schet where idschet = {2}fgetidschet({0}, {1})", fiderId, MainVar.DateToDateFormat(date), MainVar.FuncPrefix);
            // For drQd = 3 the bit is 1 << 2 = 4; a drmeter of 5 (A+ and R+) gives 5 & 4 ≠ 0, so
            // the direction is used.
            return drQd >= 1 && drQd <= 4 && (available & (1 << (drQd - 1))) != 0;
        }
        #endregion

        #region Rounding tails
        /// <summary>
        /// The tail is read from TAIL_IN_VAL followed by the direction number, with a comma taken
        /// as the decimal point; a missing or unparsable value gives 0. The start date comes from
        /// TAIL_IN_DATE, or else from the feeder's data_set.
        /// </summary>
        private static void GetTailDateNInputValue(int id, int dr, out double inputTail, out DateTime startingDate)
        {
            string tail = dm.GetStringNE("select val from t_fidersparam where idfiders = {0} and paramname = 'TAIL_IN_VAL" + dr + "'", id);
            if (!double.TryParse((tail ?? "").Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out inputTail))
                inputTail = 0;
            DateTime d;
            if (!DateTime.TryParse(dm.GetStringNE("select val from t_fidersparam where idfiders = {0} and paramname = 'TAIL_IN_DATE'", id), out d))
                d = dm.GetDateTimeNE("select data_set from t_fiders where idfiders = {0}", id);
            // A year before 1970 is moved up to 1970, keeping month and day; AddYears turns 29
            // February into 28 February.
            startingDate = d.Year < 1970 ? d.AddYears(1970 - d.Year) : d;
        }

        /// <summary>
        /// The tail carried into a day by tailed rounding: the remainder of the rounded sum of the
        /// month (TAILED_TRUNC: from the tail the operator entered) up to the day.
        /// </summary>
        public bool FiderTailsCalculation(MailTaskRecord task, int fiderId, int dr, DateTime date, out double stepTailValue)
        {
            // By default the sum covers the month up to date. TAILED_TRUNC starts at the feeder's
            // tail date and adds the entered tail. TAILED_MT_DAY starts at midnight of date, so at
            // exactly midnight the range is empty and the sum is 0.
            stepTailValue = 0;
            double originTail = 0;
            DateTime startDate = new DateTime(date.Year, date.Month, 1);
            if (task.RoundingType == ERoundType.TAILED_TRUNC)
                GetTailDateNInputValue(fiderId, dr, out originTail, out startDate);
            else if (task.RoundingType == ERoundType.TAILED_MT_DAY)
                startDate = date.Date;

            // GetDataField gives the value expression for the task's loss and coefficient flags
            // with the prefix gr., and the query sums it as real_val.
            string val = GetDataField(task.UseLoss, task.LossOnly, task.UseKoef, "gr.");
            // Rows with rcode 202 are left out, the direction is shifted by the task's SourceType,
            // and MWt values are divided by 1000.
            DataTable t = dm.ExecQryNE("select coalesce(sum(real_val), 0) as total_tail from (select " + val + (task.EnergyUnit == EnergyUnits.MWt ? "/1000" : "") +
                " as real_val FROM t_fiders fid, d_gr30 gr WHERE gr.idfiders = {0} and gr.dr = {1} and gr.dt >= {2} and gr.dt < {3} and fid.idfiders = gr.idfiders and gr.rcode <> 202) sq",
                fiderId, dr + task.SourceType, MainVar.DateToDateFormat(startDate), MainVar.DateToDateFormat(date));
            if (t == null || t.Rows.Count == 0)
                return false;
            stepTailValue = Convert.ToDouble(t.Rows[0]["total_tail"]) + originTail;
            // With a total of 12.3456 and 2 places, truncating gives 12.34 and a tail of 0.0056,
            // while rounding gives 12.35 and a tail of -0.0044.
            stepTailValue = task.RoundingType == ERoundType.TAILED_TRUNC
                ? stepTailValue - MainVar.TruncTo(stepTailValue, task.RoundingPlace)
                : stepTailValue - Math.Round(stepTailValue, task.RoundingPlace, MidpointRounding.AwayFromZero);
            // The last rounding to 6 places removes floating-point noise from the subtraction.
            stepTailValue = Math.Round(stepTailValue, 6, MidpointRounding.AwayFromZero);
            return true;
        }

        /// <summary>
        /// Groups do not support TAILED_TRUNC and throw. Member values are summed with their sign
        /// from gr_sostav.znak, starting at the day for TAILED_MT_DAY and at the month otherwise.
        /// </summary>
        private bool GroupsTailsCalculation(MailTaskRecord task, int groupId, DateTime date, int integrationMin, out double stepTailValue)
        {
            stepTailValue = 0;
            if (task.RoundingType == ERoundType.TAILED_TRUNC)
                throw new Exception(CommonResource.logRoundGroup);
            string val = GetDataField(task.UseLoss, task.LossOnly, task.UseKoef, "d.");
            DataTable t = dm.ExecQryNE("select coalesce(sum(" + val + " * g.znak), 0) as sum_val from d_gr30 d, gr_sostav g where g.idgr = {0} and d.dt >= {1} and d.dt < {2} and d.idfiders = g.idfiders and d.dr = g.dr",
                groupId, MainVar.DateToDateFormat(task.RoundingType == ERoundType.TAILED_MT_DAY ? date.Date : new DateTime(date.Year, date.Month, 1)), MainVar.DateToDateFormat(date));
            if (t == null || t.Rows.Count == 0)
                return false;
            double total = Convert.ToDouble(t.Rows[0]["sum_val"]) / (task.EnergyUnit == EnergyUnits.MWt ? 1000 : 1);
            // Members +10.004 and -2.001 give 8.003, which rounds to 8.00 at 2 places, so the tail
            // is 0.003.
            stepTailValue = Math.Round(total - Math.Round(total, task.RoundingPlace, MidpointRounding.AwayFromZero), 6, MidpointRounding.AwayFromZero);
            return true;
        }
        #endregion

        #region Completeness
        /// <summary>
        /// The completeness of a layout's values: real against awaited (24 hourly, else
        /// half-hourly values), on the 25-hour day one hour more, on the 23-hour day one less.
        /// </summary>
        public SMaketProcessingResult DataIntegrutyCheck(int awaitingDataLength, int realDataLength, DateTime date)
        {
            // On the day the clocks go back the expected count grows by 1 hourly or 2 half-hourly
            // values; on the day they go forward it shrinks by the same.
            EDayLightSavingType dss = DayLightSavingTime.GetDayLightSavingTime(date, Config.Instance.IsUseDaylightSavingTime);
            int addData = awaitingDataLength;
            var r = new SMaketProcessingResult(0);
            bool dailyMaket = awaitingDataLength == 24;
            if (dss == EDayLightSavingType.SummerToWinter)
                addData += dailyMaket ? 1 : 2;
            if (dss == EDayLightSavingType.WinterToSummer)
                addData -= dailyMaket ? 1 : 2;
            // With 48 expected on the 25-hour day, 50 are expected, so 50 real values give 100%.
            // If the expected count is 0, the double division gives infinity, or NaN when nothing
            // was received.
            r.DataPercentage = (double)realDataLength / addData * 100.0;
            r.ReturnCodeParse();
            return r;
        }

        /// <summary>The mean completeness of several results; a data error in any is an error of all.</summary>
        public SMaketProcessingResult MPRConsolidation(SMaketProcessingResult[] results)
        {
            // Null or empty input returns a fresh result(0). The mean is unweighted, so 100% and
            // 50% give 75%, and the archive requests are joined in the order of the results.
            var r = new SMaketProcessingResult(0);
            if (results == null || results.Length == 0)
                return r;
            r.DataPercentage = results.Average(d => d.DataPercentage);
            r.DataArchiveRequest = string.Concat(results.Select(d => d.DataArchiveRequest));
            if (results.Any(d => d.ReturnCode == eMaketReturnCode.DataError))
                r.ReturnCode = eMaketReturnCode.DataError;
            else
                r.ReturnCodeParse();
            return r;
        }
        #endregion

        #region The archive
        public bool SaveToArchive(int idTask, int idMaket, int sessionId, string fileName, DateTime dtData, bool isManual, SMaketProcessingResult maketResult, bool isTransportOk, ref string archFileName)
        {
            int transportId = GetTransportByTaskId(idTask);
            // The caller gets the original name back unless a binary file is copied below.
            archFileName = fileName;
            string fileContent = string.Empty;
            if (File.Exists(fileName))
            {
                try
                {
                    // The file is read as code page 1251. A read error is logged and leaves the
                    // content empty, so the row is still written with an empty body.
                    fileContent = File.ReadAllText(fileName, Encoding.GetEncoding(1251));
                }
                catch (Exception e)
                {
                    WWErrors.ToConsole(1, transportId, CommonResource.errReadFile, fileName, e.Message);
                }
                // A binary file is copied to the archive folder; the table keeps a text one.
                if (fileContent.Any(ch => ch < ' ' && ch != '\t' && ch != '\n' && ch != '\r'))
                {
                    string arcDir = Path.Combine(Config.Instance.logDir, "Arc");
                    // The copy's name is the file's name, a dot and a yyMMddHHmmss stamp.
                    // archFileName holds this path even if the copy below fails.
                    archFileName = Path.Combine(arcDir, Path.GetFileName(fileName) + "." + DateTime.Now.ToString("yyMMddHHmmss"));
                    try
                    {
                        Directory.CreateDirectory(arcDir);
                        File.Copy(fileName, archFileName, true);
                    }
                    catch (Exception e)
                    {
                        WWErrors.ToConsole(1, transportId, CommonResource.errMoveFile, fileName, archFileName, e.Message);
                    }
                    fileContent = CommonResource.errFormatFile;
                }
            }

            // "Data:completeness%:code", which SendedAnalisysInfo reads back.
            string result = string.Format("Data:{0:0.##}%:{1} ", maketResult.DataPercentage, (int)maketResult.ReturnCode) + CommonResource.colTrans + " :" + (isTransportOk ? "Ok" : CommonResource.cError);
            // The result column holds at most 50 characters, so longer text is cut.
            if (result.Length > 50)
                result = result.Substring(0, 50);
            // A session id already in the archive is refused with a log entry and false, before
            // anything is inserted.
            if (dm.GetNumberNE("select count(*) from ms_archive where idarc = {0}", sessionId) > 0)
            {
                WWErrors.ToConsole(1, transportId, CommonResource.errArcRecAdd, sessionId);
                return false;
            }
            bool b = dm.ExecCommand("INSERT INTO ms_archive (idarc, dt, idtask, filelink, dtdata, ismanual, result, maketbody, transportref, idmaket) values ({0}, {1}, {2}, '{3}', {4}, {5}, '{6}', '{7}', {8}, {9})",
                sessionId, MainVar.DateToDateTimeFormat(DateTime.Now), idTask, SqlText(archFileName), MainVar.DateToDateFormat(dtData), isManual ? 1 : 0,
                SqlText(result), SqlText(fileContent), transportId, idMaket);
            // The value rows are written only after the archive row was inserted, and only when a
            // request exists and USE_MS_ARCHIVEDATA is on. Their failure is logged but does not
            // change the returned result.
            if (b && !string.IsNullOrEmpty(maketResult.DataArchiveRequest) && IsUseMsArchiveData() && !dm.ExecCommand(maketResult.DataArchiveRequest))
                WWErrors.ToConsole(1, transportId, CommonResource.errArcRecSave + " " + maketResult.DataArchiveRequest);
            return b;
        }

        private bool DelFromArchiveByTaskID(int idTask)
        {
            // Rows are only marked with isdel = 1 and stay in the table; SaveCurrentStatus skips
            // them.
            return dm.ExecCommand("update ms_archive set isdel = 1 where idtask = {0}", idTask);
        }

        /// <summary>The request that keeps the day's values of the layout in ms_archivedata.</summary>
        public string setArchivDataGPRequest(List<fiders_GR_info> fidersList, MailTaskRecord task, int dataCnt)
        {
            // Each feeder gets one sum row with data code 0 and rcode 0, then one row per value
            // with code i + dataCnt - 24. With 48 values the codes run from 24 to 71, and with 24
            // values from 0 to 23.
            if (!IsUseMsArchiveData() || fidersList == null)
                return string.Empty;
            var q = new StringBuilder();
            foreach (var f in fidersList)
            {
                // The row code is the layout code with the direction appended, so "A1" and
                // direction 1 give "A11". Invariant culture writes values with a dot as the
                // decimal point.
                q.Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, DataArchReq, task.IdSession, SqlText(f.CodeInMaket + f.dr), 0, f.val_summ, 0, f.IdFiders, f.dr));
                for (int i = 0; i < dataCnt && i < f.val.Length; i++)
                    q.Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, DataArchReq, task.IdSession, SqlText(f.CodeInMaket + f.dr), i + dataCnt - 24, f.val[i].val, f.val[i].rcode, f.IdFiders, f.dr));
            }
            return q.ToString();
        }

        /// <summary>
        /// Each element must be a fiders_GR_UPPD_info, or the foreach cast throws. The direction is
        /// taken as its absolute value, so quadrant -3 is stored as 3.
        /// </summary>
        public string setArchivDataGPRequest(ArrayList fidersList, MailTaskRecord task, int dataCnt)
        {
            if (!IsUseMsArchiveData() || fidersList == null)
                return string.Empty;
            var q = new StringBuilder();
            foreach (fiders_GR_UPPD_info f in fidersList)
            {
                int dr = Math.Abs(f.Dr);
                q.Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, DataArchReq, task.IdSession, f.Channel + dr.ToString(), 0, f.summ_val, 0, f.IdFiders, dr));
                // Feeders with id 0 or less still get their sum row but no per-value rows.
                for (int i = 0; i < dataCnt && i < f.val.Length && f.IdFiders > 0; i++)
                    q.Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, DataArchReq, task.IdSession, f.Channel + dr.ToString(), i + dataCnt - 24, f.val[i], f.rcs[i], f.IdFiders, dr));
            }
            return q.ToString();
        }

        public string setArchivDataAutoreadRequest(List<fiders_AUTOREAD_info> fidersList, MailTaskRecord task)
        {
            if (!IsUseMsArchiveData() || fidersList == null)
                return string.Empty;
            var q = new StringBuilder();
            foreach (var f in fidersList)
            {
                // Each feeder gives four rows, with its readings Zn1–Zn4 under data codes 76–79
                // and rcode 0, keyed by serial number plus direction.
                double[] zn = { f.Zn1, f.Zn2, f.Zn3, f.Zn4 };
                for (int i = 0; i < 4; i++)
                    q.Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, DataArchReq, task.IdSession, SqlText(f.SerialNumber + f.dr), 76 + i, zn[i], 0, f.idFid, f.dr));
            }
            return q.ToString();
        }
        #endregion

        #region Remote requests and the status line
        /// <summary>The requests Conf queued that are not done yet.</summary>
        public DataRowCollection chkRemoteRequest()
        {
            // Runs on the status connection and returns pending requests oldest id first. A failed
            // query returns the rows of a new empty table, never null.
            DataTable t = dmStatus.ExecQryNE("select * from ms_remoterequest where isdone = 0 order by idrequest");
            return t == null ? new DataTable().Rows : t.Rows;
        }

        public void SetDoneFlag(int idRequest, int isDone)
        {
            dmStatus.ExecCommand("UPDATE ms_remoterequest SET isdone = {0} WHERE idrequest = {1}", isDone, idRequest);
        }

        /// <summary>Keeps the files of a finished request (its addinfo) for Conf's run log.</summary>
        public void SetRequestResult(int idRequest, int isDone, string files)
        {
            // The file list passes through SqlText before it is stored in addinfo, together with
            // the done flag.
            dmStatus.ExecCommand("UPDATE ms_remoterequest SET isdone = {0}, addinfo = '{2}' WHERE idrequest = {1}", isDone, idRequest, SqlText(files));
        }

        /// <summary>Writes the mail server's status line (t_sysparam MAILERSTATE, read by the services' monitors).</summary>
        public void SaveCurrentStatus()
        {
            // The last task result is taken from the archive row with the highest idarc among the
            // rows not marked deleted. With no such row, the state carries only the auto-send and
            // auto-start flags.
            var state = new CMailerState();
            DataTable t = dmStatus.ExecQryNE("select dt, result from ms_archive where idarc in (select max(idarc) from ms_archive where isdel = 0)");
            if (t != null && t.Rows.Count > 0)
                state.SetTaskResult(Convert.ToDateTime(t.Rows[0]["dt"]).ToString(MainVar.cDTime), t.Rows[0]["result"].ToString());
            state.SetAutosend(Config.Instance.IsPressedBt_StartAuto);
            state.SetAutostart(Config.Instance.autoStart);
            // The state is stamped with the database's clock, read through dmStatus, rather than
            // the local one.
            string val = SqlText(state.Get(dmStatus.GetDBDateTime()));
            // Inserts the row when it is absent and updates it otherwise, so there is one
            // MAILERSTATE row with these idparam and paramtype values.
            if (dmStatus.GetNumberNE("select count(*) from t_sysparam where idparam = 1501 and paramtype = 15 and paramname = 'MAILERSTATE'") == 0)
                dmStatus.ExecCommand("insert into t_sysparam (idparam, paramtype, paramname, val) values (1501, 15, 'MAILERSTATE', '{0}')", val);
            else
                dmStatus.ExecCommand("update t_sysparam set val = '{0}' where idparam = 1501 and paramtype = 15 and paramname = 'MAILERSTATE'", val);
        }
        #endregion
    }
}
