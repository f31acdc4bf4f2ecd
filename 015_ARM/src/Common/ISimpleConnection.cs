/*
 * Declares a connection contract for byte and text traffic: callers Open it, move data through
 * Write, Read or the ReadLine variants, and Close it. Reopen takes the ecErrors value that
 * prompted it. Timing, retry, state and logging settings are exposed as properties;
 * implementations decide how to use them.
 */
using System.IO;

namespace Common
{
    public interface ISimpleConnection
    {
        int BaudRate { get; set; }
        string ToString();

        int Write(byte[] data, int offset, int size);

        int Read(byte[] data, int offset, int size);

        ARM.ecErrors Open();

        ARM.ecErrors Close();

        string ReadLine();

        string ReadLine_trimRN();

        string ReadLine_Null();

        Stream GetStream();

        int Wtm { get; set; }

        int Rtm { get; set; }

        int Htm { get; set; }

        int ReadDelay { get; set; }

        int WriteDelay { get; set; }

        int ReOpenTm { get; set; }

        string Name { get; set; }

        int TTL { get; set; }

        int State { get; }

        bool Active { get; set; }

        int ConnectTryMax { get; set; }

        ARM.ecLogger Logger { get; set; }

        bool CloseWhenReopen { get; set; }

        void Log(byte[] message, ARM.MsgType type, int direction);
        void Log(string message, ARM.MsgType type, int direction);

        ARM.ecErrors Reopen(ARM.ecErrors error);
        /// <summary>
        /// Writes from a char buffer and, unlike the byte-array Write, returns no count.
        /// </summary>
        void Write(char[] buf, int offset, int size);
        void WriteLine(string line);
    }
}
