namespace MailServerLib
{
    /// <summary>The log levels of the mail server's console (WWErrors.ToConsole).</summary>
    public static class Common
    {
        public enum WorkLevel { start, error, screen }
    }
}
