/*
 * Builds and sends one mail message through an SMTP server using MimeKit and MailKit. Sending
 * picks a sender address, either the transport's configured one or one from MakeFrom, which builds
 * login@domain from a DNS lookup done by GetNameServerSender. It then parses the recipient list
 * and builds a plain text body, or a body with the file attached. It may log in to POP3 first,
 * then connects with the chosen security, authenticates and sends. Failures go to
 * Common.WWErrors.ToConsole, tagged with the transport number given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using MimeKit;
using System.Net.Mail;
using ARM;
using MimeKit.Text;
using System.Net.Sockets;
using System.Linq;

namespace MailServ
{
    public class Sender
    {
        public byte cws;
        /// <summary>
        /// Transport number, passed as the second argument to every WWErrors.ToConsole call in this
        /// class.
        /// </summary>
        int Transport;

        public Sender(int inTranspoert)
        {
            Transport = inTranspoert;
        }

        /// <summary>
        /// Resolves the host through DNS and keeps only the text after the first dot of its name,
        /// so "mail.example.org" gives "example.org". It returns "" when the name has no dot,
        /// starts with a dot, or the lookup throws; a failed lookup is logged.
        /// </summary>
        private string GetNameServerSender(string smtpserver)
        {
            string res = "";
            try
            {
                string name = System.Net.Dns.GetHostEntry(smtpserver).HostName;
                if ((name.IndexOf(".") != -1) && (name.IndexOf(".") != 0))
                {
                    int i = name.IndexOf(".");
                    res = name.Remove(0, i + 1);
                }
            }
            catch (Exception ex)
            {
                Common.WWErrors.ToConsole(1, Transport, String.Format(ARM.Properties.CommonResource.errHostName, smtpserver, ex.Message));
            }

            return res;
        }

        /// <summary>
        /// Builds the sender as the login plus "@" plus a domain. The domain is resolved from
        /// smtpDomain when smtpDomainTrue is set, otherwise from smtpServer. It returns "" on an
        /// unresolved domain or any exception, and Sending then runs the result through
        /// CheckAddress.
        /// </summary>
        private string MakeFrom()
        {
            string ress = "";
            try
            {
                if (Config.Instance.smtpDomainTrue)
                {
                    ress = Config.Instance.smtpLogin + "@" + GetNameServerSender(Config.Instance.smtpDomain);
                    // An address no longer than the login plus "@" means no domain resolved.
                    if (ress.Length == Config.Instance.smtpLogin.Length + 1)  
                    {
                        return "";
                    }
                }
                else
                {
                    ress = Config.Instance.smtpLogin + "@" + GetNameServerSender(Config.Instance.smtpServer);
                    // An address no longer than the login plus "@" means no domain resolved.
                    if (ress.Length == Config.Instance.smtpLogin.Length + 1)  
                    {
                        return "";
                    }
                }
            }
            catch (Exception)
            {
                Common.WWErrors.ToConsole(1, Transport, ARM.Properties.CommonResource.errFormAdress);
                return "";
            }
            return ress;
        }

        /// <summary>
        /// Returns the first resolved IP address when returnIp is set, otherwise the host name. DNS
        /// errors are not caught here and go to the caller.
        /// </summary>
        private string GetNameServer(string smtpserver, bool returnIp)
        {
            IPHostEntry Host = Dns.GetHostEntry(smtpserver);
            string GetHostName = Host.HostName;
            string Getipadress = Host.AddressList[0].ToString();
            if (returnIp)
                return Getipadress;
            return GetHostName;
        }

        public static bool CheckAddress(string email, out MailboxAddress addr)
        {
            return MailboxAddress.TryParse(new ParserOptions() { AllowAddressesWithoutDomain = false }, email, out addr);
        }

        /// <summary>
        /// Sends a layout by mail through the transport's SMTP server: the text in the body, or the
        /// file attached (UUEncode when the transport says so), to the task's addresses, under the
        /// task's subject, in the transport's code page.
        /// </summary>
        public bool Sending(Common.STransportInfo transport, Common.MailTaskRecord task, string strBody, string fileName)
        {
            try
            {
                var message = new MimeMessage();
                MailboxAddress from;
                // A configured EmailSender is used when it is non-empty; null or empty falls back
                // to MakeFrom.
                string sender = string.IsNullOrEmpty(transport.EmailSender) ? MakeFrom() : transport.EmailSender;
                if (!CheckAddress(sender, out from))
                {
                    Common.WWErrors.ToConsole(1, Transport, ARM.Properties.CommonResource.errFormAdress + ": " + sender);
                    return false;
                }
                message.From.Add(from);
                foreach (string address in (task.EmailAddressList ?? string.Empty).Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    MailboxAddress to;
                    if (CheckAddress(address.Trim(), out to))
                        message.To.Add(to);
                    else
                        Common.WWErrors.ToConsole(1, Transport, ARM.Properties.CommonResource.errEmail + ": " + address);
                }
                // The send is abandoned only when no recipient parsed.
                if (message.To.Count == 0)
                {
                    Common.WWErrors.ToConsole(1, Transport, ARM.Properties.CommonResource.errEmail);
                    return false;
                }
                message.Subject = task.EmailSubject ?? string.Empty;
                // A code page of zero or less means UTF-8. An unknown positive code page makes
                // GetEncoding throw, and the outer catch turns that into false.
                var encoding = transport.EmailCodepage > 0 ? System.Text.Encoding.GetEncoding(transport.EmailCodepage) : System.Text.Encoding.UTF8;
                var body = new TextPart(TextFormat.Plain);
                // The body is strBody when it is non-empty, otherwise the task's own body text,
                // otherwise "".
                body.SetText(encoding, string.IsNullOrEmpty(strBody) ? task.EmailBodyText ?? string.Empty : strBody);
                // A file is attached only when strBody is empty and fileName names an existing
                // file. A missing file leaves the message as text alone, with no error.
                if (!string.IsNullOrEmpty(strBody) || string.IsNullOrEmpty(fileName) || !System.IO.File.Exists(fileName))
                    message.Body = body;
                else
                {
                    // The whole file is read into memory. It is encoded as Base64 unless the
                    // transport asks for UUEncode.
                    var attachment = new MimePart
                    {
                        Content = new MimeContent(new System.IO.MemoryStream(System.IO.File.ReadAllBytes(fileName))),
                        ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
                        ContentTransferEncoding = transport.EmailUUEncode ? ContentEncoding.UUEncode : ContentEncoding.Base64,
                        FileName = System.IO.Path.GetFileName(fileName)
                    };
                    message.Body = new Multipart("mixed") { body, attachment };
                }

                string login = transport.EmailSMTPLogin;
                // When the POP3 and SMTP passwords are marked as the same, the POP3 password is
                // used for SMTP login.
                string password = transport.EmailPOP3SMTPSamePassword ? transport.EmailPOP3Password : transport.EmailSMTPPassword;
                // POP3 before SMTP: the server lets a mailbox that just logged in send.
                if (transport.EmailSMTPAuthType == 2)
                    using (var pop = new Pop3(transport.EmailPOP3Address))
                    {
                        pop.Connect(transport.EmailPOP3Address, transport.EmailPOP3Port > 0 ? transport.EmailPOP3Port : 110, transport.EmailPOP3Login, transport.EmailPOP3Password, transport.EmailPOP3SecureOptions > 0);
                        pop.Disconnect();
                    }
                using (var client = new MailKit.Net.Smtp.SmtpClient())
                {
                    // MailKit's timeout is in milliseconds, so each network operation may take up
                    // to 60 seconds.
                    client.Timeout = 60000;
                    // The proxy gets credentials only when a proxy login is set.
                    if (transport.EmailProxyEnable && !string.IsNullOrEmpty(transport.EmailProxyAddress))
                        client.ProxyClient = new MailKit.Net.Proxy.HttpProxyClient(transport.EmailProxyAddress, transport.EmailProxyPort,
                            string.IsNullOrEmpty(transport.EmailProxyLogin) ? null : new NetworkCredential(transport.EmailProxyLogin, transport.EmailProxyPassword));
                    // 0 - as the server offers (STARTTLS when it can), 1..3 - SSL from the start,
                    // 4 - SSL, else plain, 5 - TLS when offered, else plain.
                    MailKit.Security.SecureSocketOptions options;
                    switch (transport.EmailSMTPSecureOptions)
                    {
                        case 1:
                        case 2:
                        case 3:
                        case 4: options = MailKit.Security.SecureSocketOptions.SslOnConnect; break;
                        case 5: options = MailKit.Security.SecureSocketOptions.StartTlsWhenAvailable; break;
                        default: options = MailKit.Security.SecureSocketOptions.Auto; break;
                    }
                    // Only option 4 retries: if the SSL connect throws, it connects once more with
                    // no encryption. For every other option the exception reaches the outer catch.
                    try
                    {
                        // A port of zero or less falls back to the port in the shared Config.
                        client.Connect(transport.EmailSMTPAddress, transport.EmailSMTPPort > 0 ? transport.EmailSMTPPort : Config.Instance.smtpPort, options);
                    }
                    catch (Exception) when (transport.EmailSMTPSecureOptions == 4)
                    {
                        client.Connect(transport.EmailSMTPAddress, transport.EmailSMTPPort > 0 ? transport.EmailSMTPPort : Config.Instance.smtpPort, MailKit.Security.SecureSocketOptions.None);
                    }
                    // Login happens only for auth type 1 with a non-empty login. Type 2 relied on
                    // the POP3 login above, and any other type sends without logging in.
                    if (transport.EmailSMTPAuthType == 1 && !string.IsNullOrEmpty(login))
                        client.Authenticate(login, password ?? string.Empty);
                    client.Send(message);
                    client.Disconnect(true);
                }
                // On success it logs at level 1 the server, port, recipient addresses and subject.
                // Note that the port logged is the transport's own value, not the Config fallback.
                Common.WWErrors.ToConsole(2, Transport, "SMTP {0}:{1} -> {2}: {3}", transport.EmailSMTPAddress, transport.EmailSMTPPort, string.Join(", ", message.To.Mailboxes.Select(m => m.Address)), message.Subject);
                return true;
            }
            catch (Exception ex)
            {
                // Every exception in the method ends here, so callers get false and a logged
                // message instead of an exception.
                Common.WWErrors.ToConsole(1, Transport, "SMTP {0}:{1}: {2}", transport.EmailSMTPAddress, transport.EmailSMTPPort, ex.Message);
                return false;
            }
        }
    }
}
