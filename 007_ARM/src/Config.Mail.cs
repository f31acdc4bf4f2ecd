namespace ARM
{
    /// <summary>Config: the settings of the mail server and of Conf's Mailer windows.</summary>
    public partial class Config
    {
        /// <summary>The sort orders of the Mailer window's trees of tasks and of transports.</summary>
        public int MaketsTreeSortOrder;
        public int TransportsTreeSortOrder;

        /// <summary>The OleDb connection of the Paradox layouts; "Data Source=&lt;folder&gt;;" follows.</summary>
        public string ParadoxConnectionStr = "Provider=Microsoft.Jet.OLEDB.4.0;Extended Properties=Paradox 5.x;";

        /// <summary>Incoming Paradox readings are rounded to the task's places / doubled (kW per 15 minutes to kWh).</summary>
        public bool SyriToRounding;
        public bool SyriToDoubling;

        /// <summary>The 30900 layout of the edition of 29.12.2018 (a column more per row).</summary>
        public bool V29122018OfMaket30900;

        /// <summary>The cloud (GarPok) upload: its JSON body ({0} user, {1} password, {2} upload type, {3} the file in base64) and the polling of its status.</summary>
        public string GarPokJsonBodyTemplate = "{{\"login\":\"{0}\",\"password\":\"{1}\",\"type\":\"{2}\",\"file\":\"{3}\"}}";
        public int GarPokGetStatusAttemptsCount = 5;
        public int GarPokGetStatusPauseSec = 10;

        /// <summary>The mail server's check of its schedule and of the requests Conf queues, in seconds.</summary>
        public int MailServerCheckPeriodSec = 20;
    }
}
