namespace ARM
{
    /// <summary>
    /// MainVar: backup and maintenance of the database (calriVex): the archive database and the
    /// version of the database server.
    /// </summary>
    public static partial class MainVar
    {
        /// <summary>The archive database was made (MakeArcBaseF).</summary>
        public static bool ExistsArcBase;
        /// <summary>t_sysparam CAN_USE_ARC_BASE = 1: the archive database may be made by hand.</summary>
        public static bool UseArcBaseManual;
        /// <summary>The data tables are split into month partitions (d_gr_future exists).</summary>
        public static bool ExistsMonthPartition;

        static int subdVers = -1;

        /// <summary>Major version of the PostgreSQL server of localDM (0 on other servers).</summary>
        public static int SUBD_VERS
        {
            get
            {
                if (subdVers < 0 && localDM != null)
                    subdVers = cDB_TYPE == "PG" ? localDM.GetNumberNE("select current_setting('server_version_num')::int / 10000") : 0;
                return subdVers < 0 ? 0 : subdVers;
            }
            set { subdVers = value; }
        }

        /// <summary>The date (dd.MM.yyyy) before which the data were moved into the archive database.</summary>
        public static string GetLastArcDate(DM dm)
        {
            return dm.GetParamStr("ARC_BASE_DATE") ?? "";
        }
    }
}
