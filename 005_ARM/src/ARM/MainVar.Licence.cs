namespace ARM
{
    public static partial class MainVar
    {
        /// <summary>Runs on a time-limited key (demo mode), with DemoDaysLeft days left.</summary>
        public static bool isDemo;
        public static int DemoDaysLeft;
    }
}
