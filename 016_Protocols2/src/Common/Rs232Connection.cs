/*
 * Wraps a SerialPort as a Connection. The constructors resolve the port name, and Open opens the
 * port and applies the write timeout Wtm. Write pauses WriteDelay ms before each send. Read polls
 * the port's buffer until the requested count arrives or Rtm ms pass. ReadAvailable waits up to
 * Htm ms for any data and then returns only what is already buffered.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;
using ARM;

namespace Common
{
    /// <summary>
    /// RS-232 link. A port given by number is COMn on Windows; elsewhere it is the device named by the
    /// pattern in the EC_COM_PATTERN environment variable ({0} is n - 1), by default /dev/ttyS{0}.
    /// </summary>
    public class Rs232Connection : Connection
    {
        protected SerialPort port;

        public Rs232Connection(string portNum, int baudRate)
        {
            int n;
            // A numeric string such as "3" becomes PortName(3), which is COM3 on Windows and
            // /dev/ttyS2 by default elsewhere; any other string, such as "/dev/ttyUSB0", is used
            // unchanged as the device name.
            string portName = int.TryParse(portNum, out n) ? PortName(n) : portNum;
            port = new SerialPort(portName, baudRate);
            Name = portName;
            active = true;
        }

        /// <summary>The device of serial port n (the Requester's ports too).</summary>
        public static string PortName(int n)
        {
            // A backslash separator marks Windows. The pattern's {0} receives n - 1, so port 1
            // maps to /dev/ttyS0.
            return Path.DirectorySeparatorChar == '\\' ? "COM" + n
                : string.Format(Environment.GetEnvironmentVariable("EC_COM_PATTERN") ?? "/dev/ttyS{0}", n - 1);
        }

        /// <summary>
        /// The timeouts are in milliseconds and are stored in the base class after the port is
        /// built.
        /// </summary>
        public Rs232Connection(string portNum, int baudRate, int writetm, int readtm) : this(portNum, baudRate)
        {
            Wtm = writetm;
            Rtm = readtm;
        }

        /// <summary>
        /// The given port keeps its own baud rate and other settings; only its name is taken as
        /// Name.
        /// </summary>
        public Rs232Connection(SerialPort serialPort)
        {
            port = serialPort;
            Name = port.PortName;
            active = true;
        }

        public override int BaudRate
        {
            get { return port.BaudRate; }
            set { port.BaudRate = value; }
        }

        public override string ToString()
        {
            return Name;
        }

        public override ecErrors Open()
        {
            try
            {
                // Opening only when closed lets Open be called again on an open port, and the
                // write timeout is reapplied each time.
                if (!port.IsOpen)
                    port.Open();
                port.WriteTimeout = Wtm;
                return ecErrors.NO_ERRORS;
            }
            catch (Exception ex)
            {
                LastException = ex;
                Log(ex.Message, MsgType.ERROR);
                // Any failure is reported as PortNotFound, and the exception itself is kept in
                // LastException.
                return ecErrors.PortNotFound;
            }
        }

        public override ecErrors Close()
        {
            try
            {
                if (port.IsOpen)
                    port.Close();
                return ecErrors.NO_ERRORS;
            }
            catch (Exception ex)
            {
                LastException = ex;
                return ecErrors.CloseConnectionFail;
            }
        }

        public override Stream GetStream()
        {
            return port.BaseStream;
        }

        public override int Write(byte[] data, int offset, int size)
        {
            if (WriteDelay > 0)
                Thread.Sleep(WriteDelay);
            port.Write(data, offset, size);
            // Reports the full requested size, since SerialPort.Write either sends everything or
            // throws.
            return size;
        }

        public override int Read(byte[] data, int offset, int size)
        {
            int got = 0;
            // Rtm is one deadline for the whole call, not a per-byte wait. With size 10 and Rtm
            // 500, if only 6 bytes arrive within 500 ms, the method returns 6.
            DateTime end = DateTime.Now.AddMilliseconds(Rtm);
            while (got < size && DateTime.Now < end)
            {
                if (port.BytesToRead > 0)
                    got += port.Read(data, offset + got, Math.Min(size - got, port.BytesToRead));
                else
                    Thread.Sleep(10);
            }
            return got;
        }

        public override int ReadAvailable(byte[] data, int offset, int size)
        {
            // Returns 0 when nothing arrives within Htm; otherwise it returns at most size bytes
            // of what is buffered at that moment.
            DateTime end = DateTime.Now.AddMilliseconds(Htm);
            while (port.BytesToRead == 0 && DateTime.Now < end)
                Thread.Sleep(10);
            return port.BytesToRead > 0 ? port.Read(data, offset, Math.Min(size, port.BytesToRead)) : 0;
        }

        public override int CheckAvailable()
        {
            // Returns immediately with the count in the driver's input buffer, without waiting.
            return port.BytesToRead;
        }
    }
}
