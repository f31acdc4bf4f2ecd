namespace MailServerLib
{
    /// <summary>The log levels of the mail server's console (WWErrors.ToConsole).</summary>
    public static class Common
    {
        public enum WorkLevel { start = 0, error = 1, screen = 2, debug = 3, trace = 4 }
    }
}
