/*
 * Decides when one parameter, configured by XML attributes, is next due to be read. The
 * constructor parses the schedule and sets the first due time. Run only checks whether that time
 * has come and whether the current time falls inside today's begin/end window. After each read the
 * caller advances the schedule with SetDTNextRead, or with SetDTNextReadError when the read
 * failed; nothing else moves dTNextRead except the DTNextRead setter.
 */
using System;
using System.Data.SqlClient;
using System.Xml;

using System.IO.Ports;
using System.Data.Common;



namespace ARM
{
    public class SettingOneParam
    {
	    /// <summary>
	    /// Any current time is at or after this value, so a parameter left at initDT is due on its
	    /// first Run.
	    /// </summary>
	    public static DateTime initDT = new DateTime(1, 1, 1); 
	    private bool RunImmediately;
        public int IdParameter;
        public string Capt;
        /// <summary>
        /// Interval between reads in seconds; 0 selects the daily or monthly schedule given by
        /// DTStart.
        /// </summary>
        private int interval;
        private DateTime dTNextRead;
        private string[] dTBegin;
        private string[] dTEnd;
        /// <summary>
        /// Split start time: "HH:mm", "dd:HH:mm" or, for periodic reads, "mm"; ["-"] means no start
        /// time was given.
        /// </summary>
        private string[] dTStart;
        public bool Enable;
        public byte errors;
        public bool Failure;
        private byte maxErrors = 5;
        private int intervalError = 60 * 60; // 1 час
        private int idnode, idmeter;

        public SettingOneParam(XmlReader xmlread)
        {
            this.IdParameter = Convert.ToInt32(xmlread.GetAttribute("IdParameter"));
            this.idnode = Convert.ToInt32(xmlread.GetAttribute("IdNode"));
            this.idmeter = Convert.ToInt32(xmlread.GetAttribute("IdMeter"));
            this.Capt = xmlread.GetAttribute("Capt");
            // Convert.ToInt32 of a missing attribute gives 0, so a missing IntervalRead also
            // selects the daily/monthly mode.
            this.interval = Convert.ToInt32(xmlread.GetAttribute("IntervalRead"));
            // A missing DTBegin or DTEnd leaves [""], which fails to parse in the getters below
            // and falls back to the whole day.
            dTBegin = (xmlread.GetAttribute("DTBegin") ?? "").Split(':');
            dTEnd = (xmlread.GetAttribute("DTEnd") ?? "").Split(':');
            dTStart = (xmlread.GetAttribute("DTStart") ?? "-").Split(':');
            // The attribute is expected as "0" or "1"; a missing one reads as 0, i.e. false.
            this.Enable = Convert.ToBoolean(Convert.ToByte(xmlread.GetAttribute("Enable")));
            this.dTNextRead = initDT;
            this.RunImmediately = Convert.ToBoolean(Convert.ToByte(xmlread.GetAttribute("RunImmed")));
            // With RunImmed set, dTNextRead stays at initDT, so the first Run is due at once.
            if (!RunImmediately)
                SetInitDTNextRead(true);
        }
        

        /// <summary>
        /// Устанавливает DTNextRead при ошибках чтения
        /// первый раз берется DTNextRead, потом текущее время, за тем DTNextRead
        /// </summary>
        public void SetDTNextReadError()
        {
            // While errors is 0 to 5, the read is retried at once, giving six immediate retries;
            // from the seventh failure on, each call pushes the due time one hour past its
            // previous value and flags Failure.
            if (errors <= maxErrors)
                dTNextRead = DateTime.Now;
            else
            {
                dTNextRead = dTNextRead.AddSeconds(intervalError);
                Failure = true;
            }

            errors++;
        }
                       
        /// <summary>
        /// Today's date with the DTBegin hour and minute, or midnight if those cannot be parsed.
        /// </summary>
        private DateTime DTBegin
        {
            get
            {
                DateTime dt;
                try
                {
                    dt = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, Convert.ToInt32(dTBegin[0]), Convert.ToInt32(dTBegin[1]), 0, 0);
                }
                catch
                {
                    dt = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, 0, 0, 0, 0);
                }
                return dt;
            }
        }

        /// <summary>
        /// Today's date with the DTEnd hour and minute, or 23:59:59.999 if those cannot be parsed.
        /// </summary>
        private DateTime DTEnd
        {
            get
            {
                DateTime dt;
                try
                {
                        dt = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, Convert.ToInt32(dTEnd[0]), Convert.ToInt32(dTEnd[1]), 0, 0);
                }
                catch
                {
                    dt = new DateTime(DateTime.Today.Year,DateTime.Today.Month,DateTime.Today.Day,23,59,59,999);
                }
                return dt;
            }
        }

        /// <summary>
        /// firstTime only matters when no DTStart is given: it chooses between now and the old due
        /// time plus interval.
        /// </summary>
        private void SetInitDTNextRead(bool firstTime)
        {
            DateTime dt = DateTime.Now;
            if (this.interval == 0)
            {
                switch (dTStart.Length)
                {
                    case 2:
                        // Daily: if the start time has already passed today, use the same time
                        // tomorrow, e.g. "10:30" at 11:00 gives tomorrow 10:30.
                        dt = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, Convert.ToInt32(dTStart[0]), Convert.ToInt32(dTStart[1]), 0, 0);
                        if (dt < DateTime.Now)
                        {
                            dTNextRead = dt.AddDays(1);
                            return;
                        }
                        else
                        {
                            dTNextRead = dt;
                            return;
                        }
                    case 3:
                        // Monthly: the day is clamped to the month's length, so "31:08:00" in a
                        // 28-day month gives day 28. Any other DTStart shape with interval 0
                        // leaves dTNextRead unchanged.
                        dt = new DateTime(DateTime.Today.Year, DateTime.Today.Month, Math.Min(Convert.ToInt32(dTStart[0]), DateTime.DaysInMonth(DateTime.Today.Year, DateTime.Today.Month)), Convert.ToInt32(dTStart[1]), Convert.ToInt32(dTStart[2]), 0, 0);
                        if (dt < DateTime.Now)
                        {
                            dTNextRead = dt.AddMonths(1);
                            return;
                        }
                        else
                        {
                            dTNextRead = dt;
                            return;
                        }
                }
            }
            else
            { //периодически
                if (dTStart[0] != "-")
                {
                    switch (dTStart.Length)
                    {
                        case 1:
                            // One part is a minute within the current hour.
                            dt = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, DateTime.Now.Hour, Convert.ToInt32(dTStart[0]), 0, 0);
                            break;
                        case 2:
                            dt = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, Convert.ToInt32(dTStart[0]), Convert.ToInt32(dTStart[1]), 0, 0);
                            break;
                    }
                    if (DateTime.Now < dt)
                    {
                        dTNextRead = dt;
                        return;
                    }
                    else
                    {
                        // Steps forward on the interval grid from the start time, e.g. interval
                        // 900, start "05" at 10:12 gives 10:05 and then 10:20.
                        dTNextRead = dt;
                        while (dTNextRead < DateTime.Now)
                            dTNextRead = dTNextRead.AddSeconds(this.interval);
                        return;
                    }
                }
                else
                { // если ничего не указано DTStart=
                    if (firstTime)
                        dTNextRead = DateTime.Now;
                    else
                        dTNextRead = dTNextRead.AddSeconds(this.interval);
                    return;
                }
            }
        }

        /// <summary>
        /// Called after a successful read. After an immediate run or earlier errors it rebuilds the
        /// schedule from the configuration and clears the error state.
        /// </summary>
        public void SetDTNextRead()
        {
            if (this.RunImmediately | errors != 0)
            {
                this.SetInitDTNextRead(false);
                this.RunImmediately = false;
                this.errors = 0;
                this.Failure = false;
            }
            else
            {
                if (this.interval == 0)
                {
                    switch (dTStart.Length)
                    {
                        case 2:
                            // Adds a day or a month to the previous due time, so the configured
                            // time of day is kept.
                            this.dTNextRead = this.dTNextRead.AddDays(1);
                            break;
                        case 3:
                            this.dTNextRead = this.dTNextRead.AddMonths(1);
                            break;
                    }  
                    return;
                }
                else
                { //периодически
                    // With a start time, the interval is added to the previous due time to stay on
                    // its grid; without one, it counts from now.
                    if (dTStart[0] != "-")
                        this.dTNextRead = this.dTNextRead.AddSeconds(this.interval);
                    else
                        this.dTNextRead = DateTime.Now.AddSeconds(this.interval);
                }
                return;
            }

        }
 
        private bool InUse(DbConnection sqlCon)
        {
             return true;
        }

        public bool Run(DbConnection sqlCon)
        {
            if (!Enable || !InUse(sqlCon))
                return false;

            if (DateTime.Now >= dTNextRead)
            {
                // Both window checks are always evaluated; a due read outside [DTBegin, DTEnd]
                // waits until Run is called inside the window.
                if (DateTime.Now >= this.DTBegin & DateTime.Now <= this.DTEnd)
                    return true;
                else
                    return false;
            }
            else
                return false;
        }


        public DateTime DTNextRead
        {
            set
            {
                this.dTNextRead = value;
            }
            get
            {
                return dTNextRead;
            }
        }
    }
}
