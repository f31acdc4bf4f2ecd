/*
 * Gives the caption of a ScriptResultPriority, read from CommonResource.
 */
namespace ARM.Common
{
    /// <summary>The names of the script result priorities (ScriptResultPriority).</summary>
    public static class PriorityName
    {
        public static string Get(ScriptResultPriority priority)
        {
            switch (priority)
            {
                case ScriptResultPriority.Low: return Properties.CommonResource.cScriptErrorPriorityLow;
                case ScriptResultPriority.Middle: return Properties.CommonResource.cScriptErrorPriorityMiddle;
                case ScriptResultPriority.High: return Properties.CommonResource.cScriptErrorPriorityHigh;
                // Any value outside Low, Middle and High, for example one cast from another
                // integer, gets an empty caption instead of an exception.
                default: return "";
            }
        }
    }
}
