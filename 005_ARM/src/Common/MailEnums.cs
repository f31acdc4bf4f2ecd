namespace Common
{
    /// <summary>The log levels the parsers write with (WWErrors.ToConsole).</summary>
    public enum TError { start = 0, error = 1, screen = 2, debug = 3 }

    /// <summary>The logger levels (ARM.MsgType); at Checking each missing or faulty slot is logged.</summary>
    public enum Verbosity { Errors = 1, Warnings = 2, Messages = 3, Checking = 4, Trace = 5 }

    /// <summary>The direction of the data source the consumption is read from.</summary>
    public enum ESourceType { Consumption = 1 }

    /// <summary>The key words of a template's tags.</summary>
    public enum EConfWords { GRVal }

    /// <summary>The HTTP methods of a web transport (STransportInfo.WebMethod).</summary>
    public static class WebMethodType
    {
        public const string Get = "GET";
        public const string Post = "POST";
        public const string Put = "PUT";
    }
}
