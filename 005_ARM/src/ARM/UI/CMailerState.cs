/*
 * Holds the mailer's status and serialises it into one pipe-separated line. The status is the
 * autostart and autosend flags, the assembly version, whether the mailer runs as a service or an
 * executable, and the last send date and result. The setters change parts of this state, and Get
 * reads all of it at once.
 */
using System;
using System.Reflection;
using ARM.Properties;

namespace ARM.UI
{
    public enum EnumAppType
    {
        Exe = 0,
        Service
    }

    public class CMailerState
    {
        private bool IsAutostart;
        private bool IsAutosend;
        private readonly String MailerVersion;
        private readonly EnumAppType ApplicationType;

        //информация о последней отправке
        private String LastMaketSendingDate;
        private String LastMaketSendingResult;

        public CMailerState()
        {
            IsAutostart = false;
            IsAutosend = false;
            MailerVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            ApplicationType = MainVar.isService ? EnumAppType.Service : EnumAppType.Exe;
            LastMaketSendingDate = "";
            // Until a send is recorded, the date is empty and the result is the not-sent resource
            // text, so Get ends with a space and then that text.
            LastMaketSendingResult = CommonResource.txtNotSend;
        }

        public void Set(bool inIsAutostart, bool inIsAutosend, String inLastMaketSendingDate, String inLastMaketSendingResult)
        {
            IsAutostart = inIsAutostart;
            IsAutosend = inIsAutosend;
            LastMaketSendingDate = inLastMaketSendingDate;
            LastMaketSendingResult = inLastMaketSendingResult;
        }
        public void SetAutostart(bool inIsAutostart)
        {
            IsAutostart = inIsAutostart;
        }

        public void SetAutosend(bool inIsAutosend)
        {
            IsAutosend = inIsAutosend;
        }

        public void SetTaskResult(String inLastMaketSendingDate, String inLastMaketSendingResult)
        {
            LastMaketSendingDate = inLastMaketSendingDate;
            LastMaketSendingResult = inLastMaketSendingResult;
        }

        /// <summary>
        /// The first five fields are joined by '|', and the last two share one field separated by a
        /// space. Flags are written as 1 or 0, and the application type as its number: 0 for Exe, 1
        /// for Service.
        /// </summary>
        public String Get(DateTime inUpdateDate)
        {
            return String.Format("{0}|{1}|{2}|{3}|{4}|{5} {6}",
                inUpdateDate.ToString(MainVar.cDTime),
                IsAutostart ? "1" : "0",
                IsAutosend ? "1" : "0",
                MailerVersion,
                ((int)ApplicationType),
                LastMaketSendingDate,
                LastMaketSendingResult);
        }
    }
}
