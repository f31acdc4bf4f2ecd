using System;

namespace ARM
{
    /// <summary>
    /// The messages of the concentrator client (015's ClientAPI) in the workplace, written to the
    /// program's log (MainVar.Logger). The Requester builds 015's WWErrors, which writes to the logs of
    /// its ports.
    /// </summary>
    public sealed class WWErrors
    {
        public static void ToConsole(string message, params object[] args)
        {
            MainVar.Logger?.ToLog(args.Length == 0 ? message : string.Format(message, args), MsgType.DEBUG);
        }

        public static void ToConsole(string message, Exception e)
        {
            MainVar.Logger?.ToLog(message, e, MsgType.ERROR);
        }
    }
}
