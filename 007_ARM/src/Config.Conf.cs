namespace ARM
{
    /// <summary>Config: the settings of the configurator (Conf).</summary>
    public partial class Config
    {
        /// <summary>Groups nest at most two levels deep (a group with subgroups is not put in another).</summary>
        public bool isGroupLevelLimin;

        /// <summary>Folders the billing cards (IBS) are exported to as spreadsheets: the totals and the company card (default .\XLS).</summary>
        public string pathXLS_ITOG;
        public string pathXLS_FIRMA;
    }
}
