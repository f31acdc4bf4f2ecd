/*
 * Describes one transport through which data is exchanged: its id, name, kind and direction, then
 * settings groups for e-mail (POP3, SMTP and proxy), FTP, the UPPD server, web requests,
 * scheduling and inbox/outbox folders. All groups sit side by side in one value. The int
 * constructor puts every field into a known default, and Clone builds a new value by copying the
 * fields one at a time.
 */
using ARM;
namespace Common
{
    /// <summary>
    /// Структура описывает транспорт
    /// </summary>
    public struct STransportInfo
    {
        /// <summary>
        /// Set to 0 by the constructor. Clone copies it unchanged, so a clone carries the same id
        /// as its source.
        /// </summary>
        public int TransportId;
        public string TransportName;
        public TransportType TransportType;
        public TransferDirections Direction;
        public string EmailSender;
        public bool EmailInBody;
        public int EmailCodepage;
        public bool EmailUUEncode;
        /// <summary>
        /// Starts as the character 'P' in the constructor, and Clone copies it as is.
        /// </summary>
        public char EmailPOP3Type;
        public string EmailPOP3Address;
        public int EmailPOP3Port;
        /// <summary>
        /// Варианты взаимодействия при установлении соединения
        /// 0 – Автоматически
        /// 1 – SSLv2
        /// 2 – SSLv3
        /// 3 – TLSv1
        /// 4 – сначала SSL, затем - простое соединение.
        /// 5 – сначала TLS, затем - простое соединение
        /// При этом выбор нового сервера (из списка предлагаемых пользователю) приводит к переинициализации
        /// параметров соединения.
        /// </summary>
        public int EmailPOP3SecureOptions;
        public string EmailPOP3Login;
        public string EmailPOP3Password;
        public bool EmailPOP3SMTPSamePassword;
        /// <summary>
        /// The constructor sets this flag to true, while every other Email flag starts false.
        /// </summary>
        public bool EmailDelAfterRead;
        public string EmailSMTPAddress;
        public int EmailSMTPPort;
        /// <summary>
        /// Вариант взаимодействия при установлении соединения
        /// Аналогично пред. пункту
        /// </summary>
        public int EmailSMTPSecureOptions;
        public string EmailSMTPLogin;
        public string EmailSMTPPassword;
        public string EmailSMTPADDomen;
        public bool EmailOldSendingType;
        /// <summary>
        /// Вариант авторизации 
        /// 0 - без авторизации; 1 - AUTH; 2 - POP3 before SMTP;
        /// </summary>
        public int EmailSMTPAuthType;
        public bool EmailProxyEnable;
        public string EmailProxyAddress;
        public int EmailProxyPort;
        public string EmailProxyLogin;
        public string EmailProxyPassword;

        /// <summary>
        /// Kept as a single string. The constructor leaves it empty and pairs it with FTPType
        /// Windows.
        /// </summary>
        public string FTPConnectionString;
        public FTPType FTPType;

        /// <summary>
        /// The UPPD server settings start as an empty address, port 0 and empty user and password.
        /// </summary>
        public string UPPDServerAddress;
        public int UPPDServerPort;
        public string UPPDUser;
        public string UPPDPassword;

        /// <summary>
        /// This is a string rather than an enum. The constructor assigns WebMethodType.Get to it,
        /// so that member must be a string constant. WebAuthType is the enum-typed field beside it
        /// and starts as Basic.
        /// </summary>
        public string WebMethod;
        public string WebContentType;
        public string WebUrl;
        public WebAuthorizationType WebAuthType;
        public string WebUser;
        public string WebPassword;
        public bool WebUseSign;
        public int WebSignId;
        public string WebResponseOk;
        public string WebResponseFail;
        public string WebErrorTag;

        /// <summary>
        /// The scheduling fields start at zero, empty or false. IntervalStart and IntervalFinish
        /// are stored as strings and are not parsed or checked in this struct.
        /// </summary>
        public int Periodity;
        public int WeekSchedule;
        public string IntervalStart;
        public string IntervalFinish;
        public int RetryNumber;
        public bool Continuously;

        public bool SendToFirstSuccess;

        /// <summary>
        /// The folder paths start empty and are only stored here, with no checks on them.
        /// </summary>
        public string InboxPath;
        public string OutboxPath;

        public int MailerSector; //1 - Mailer.Sector_Commission; 2-Mailer.Sector_RES

        /// <summary>
        /// The parameter i is never read. C# does not run this constructor for new STransportInfo()
        /// with no argument; that call yields the zeroed struct, with null strings, MailerSector 0
        /// and EmailPOP3Type '\0'. To get the defaults below, pass an argument, for example new
        /// STransportInfo(0).
        /// </summary>
        public STransportInfo(int i = 0)
        {
            this.TransportId = 0;
            this.TransportName = string.Empty;
            this.TransportType = TransportType.ByEmail;
            this.Direction = Common.TransferDirections.SENDING;
            this.EmailSender = string.Empty;
            this.EmailInBody = false;
            this.EmailCodepage = 0;
            this.EmailUUEncode = false;
            this.EmailPOP3Type = 'P';
            this.EmailPOP3Address = string.Empty;
            this.EmailPOP3Port = 0;
            this.EmailPOP3SecureOptions = 0;
            this.EmailPOP3Login = string.Empty;
            this.EmailPOP3Password = string.Empty;
            this.EmailPOP3SMTPSamePassword = false;
            this.EmailDelAfterRead = true;
            this.EmailSMTPAddress = string.Empty;
            this.EmailSMTPPort = 0;
            this.EmailSMTPSecureOptions = 0;
            this.EmailSMTPLogin = string.Empty;
            this.EmailSMTPPassword = string.Empty;
            this.EmailSMTPADDomen = string.Empty;
            this.EmailOldSendingType = false;
            this.EmailSMTPAuthType = 0;
            this.EmailProxyEnable = false;
            this.EmailProxyAddress = string.Empty;
            this.EmailProxyPort = 0;
            this.EmailProxyLogin = string.Empty;
            this.EmailProxyPassword = string.Empty;

            this.FTPConnectionString = string.Empty;
            this.FTPType = Common.FTPType.Windows;

            this.UPPDServerAddress = string.Empty;
            this.UPPDServerPort = 0;
            this.UPPDUser = string.Empty;
            this.UPPDPassword = string.Empty;

            // Assigning WebMethodType.Get here is what makes WebMethod default to a GET request
            // name rather than an empty string.
            this.WebMethod = WebMethodType.Get;
            this.WebContentType = string.Empty;
            this.WebUrl = string.Empty;
            this.WebAuthType = WebAuthorizationType.Basic;
            this.WebUser = string.Empty;
            this.WebPassword = string.Empty;
            this.WebUseSign = false;
            this.WebSignId = 0;
            this.WebResponseOk = string.Empty;
            this.WebResponseFail = string.Empty;
            this.WebErrorTag = string.Empty;

            this.Periodity = 0;
            this.WeekSchedule = 0;
            this.IntervalStart = string.Empty;
            this.IntervalFinish = string.Empty;
            this.RetryNumber = 0;
            this.Continuously = false;

            this.SendToFirstSuccess = false;

            this.InboxPath = string.Empty;
            this.OutboxPath = string.Empty;
            // MailerSector is the only int field given a non-zero default. Its value, 1, is the
            // first option listed in the comment beside the field.
            this.MailerSector = 1;
        }

        /// <summary>
        /// Returns a new value whose fields equal this one's. The reference fields are all strings,
        /// which are immutable, so changes to the clone never show in the source. Plain struct
        /// assignment would copy the same fields. A field added to the struct must also be added
        /// below, or the clone will hold its zero value instead.
        /// </summary>
        public STransportInfo Clone()
        {
            // With no argument this is the zeroed struct, not the constructor above. That does not
            // matter here, because every field is then overwritten from this instance.
            STransportInfo res = new STransportInfo();
            res.TransportId = this.TransportId;
            res.TransportName = this.TransportName;
            res.TransportType = this.TransportType;
            res.Direction = this.Direction;
            res.EmailSender = this.EmailSender;
            res.EmailInBody = this.EmailInBody;
            res.EmailCodepage = this.EmailCodepage;
            res.EmailUUEncode = this.EmailUUEncode;
            res.EmailPOP3Type = this.EmailPOP3Type;
            res.EmailPOP3Address = this.EmailPOP3Address;
            res.EmailPOP3Port = this.EmailPOP3Port;
            res.EmailPOP3SecureOptions = this.EmailPOP3SecureOptions;
            res.EmailPOP3Login = this.EmailPOP3Login;
            res.EmailPOP3Password = this.EmailPOP3Password;
            res.EmailPOP3SMTPSamePassword = this.EmailPOP3SMTPSamePassword;
            res.EmailDelAfterRead = this.EmailDelAfterRead;
            res.EmailSMTPAddress = this.EmailSMTPAddress;
            res.EmailSMTPPort = this.EmailSMTPPort;
            res.EmailSMTPSecureOptions = this.EmailSMTPSecureOptions;
            res.EmailSMTPLogin = this.EmailSMTPLogin;
            res.EmailSMTPPassword = this.EmailSMTPPassword;
            res.EmailSMTPADDomen = this.EmailSMTPADDomen;
            res.EmailOldSendingType = this.EmailOldSendingType;
            res.EmailSMTPAuthType = this.EmailSMTPAuthType;
            res.EmailProxyEnable = this.EmailProxyEnable;
            res.EmailProxyAddress = this.EmailProxyAddress;
            res.EmailProxyPort = this.EmailProxyPort;
            res.EmailProxyLogin = this.EmailProxyLogin;
            res.EmailProxyPassword = this.EmailProxyPassword;

            res.FTPConnectionString = this.FTPConnectionString;
            res.FTPType = this.FTPType;

            res.UPPDServerAddress = this.UPPDServerAddress;
            res.UPPDServerPort = this.UPPDServerPort;
            res.UPPDUser = this.UPPDUser;
            res.UPPDPassword = this.UPPDPassword;

            res.WebMethod = this.WebMethod;
            res.WebContentType = this.WebContentType;
            res.WebUrl = this.WebUrl;
            res.WebAuthType = this.WebAuthType;
            res.WebUser = this.WebUser;
            res.WebPassword = this.WebPassword;
            res.WebUseSign = this.WebUseSign;
            res.WebSignId = this.WebSignId;
            res.WebResponseOk = this.WebResponseOk;
            res.WebResponseFail = this.WebResponseFail;
            res.WebErrorTag = this.WebErrorTag;

            res.Periodity = this.Periodity;
            res.WeekSchedule = this.WeekSchedule;
            res.IntervalStart = this.IntervalStart;
            res.IntervalFinish = this.IntervalFinish;
            res.RetryNumber = this.RetryNumber;
            res.Continuously = this.Continuously;

            res.SendToFirstSuccess = this.SendToFirstSuccess;

            res.InboxPath = this.InboxPath;
            res.OutboxPath = this.OutboxPath;
            res.MailerSector = this.MailerSector;

            return res;
        }
    }
	}
