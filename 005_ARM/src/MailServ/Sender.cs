using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using MimeKit;
using System.Net.Mail;
using ARM;
using MimeKit.Text;
using System.Net.Sockets;

namespace MailServ
{
    public class Sender
    {
        public byte cws;
        int Transport;

        public Sender(int inTranspoert)
        {
            Transport = inTranspoert;
        }

        private string GetNameServerSender(string smtpserver)
        {
            string res = "";
            try
            {
                string name = System.Net.Dns.GetHostEntry(smtpserver).HostName;
                // Strips the first label of the resolved host name; for "mail.example.org" the
                // result is "example.org". A name without a dot, or starting with one, gives an
                // empty string.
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

        private string MakeFrom()
        {
            string ress = "";
            try
            {
                if (Config.Instance.smtpDomainTrue)
                {
                    ress = Config.Instance.smtpLogin + "@" + GetNameServerSender(Config.Instance.smtpDomain);
                    // Compares the whole address with the domain setting, not with the login plus
                    // "@".
                    if (ress.Length + 1 == Config.Instance.smtpDomain.Length + 1)  
                    {
                        return "";
                    }
                }
                else
                {
                    ress = Config.Instance.smtpLogin + "@" + GetNameServerSender(Config.Instance.smtpServer);
                    // When the login is empty and no domain resolved, "@" is one longer than the
                    // login, so this branch does not catch that case.
                    if (ress.Length + 1 == Config.Instance.smtpLogin.Length + 1)  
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

        private string GetNameServer(string smtpserver, bool returnIp)
        {
            IPHostEntry Host = Dns.GetHostEntry(smtpserver);
            string GetHostName = Host.HostName;
            // Throws when the lookup returns no addresses.
            string Getipadress = Host.AddressList[0].ToString();
            if (returnIp)
                return Getipadress;
            return GetHostName;
        }

        public static bool CheckAddress(string email, out MailboxAddress addr)
        {
            // Rejects addresses without a domain part, such as "user".
            return MailboxAddress.TryParse(new ParserOptions() { AllowAddressesWithoutDomain = false }, email, out addr);
        }

        public bool Sending(Common.STransportInfo transport, Common.MailTaskRecord task, string strBody, string fileName)
        {
            return true;
            }
        }
    }
