/*
 * Implements a Modbus master that sends requests and reads replies over either a serial port (RTU
 * framing with CRC) or a TCP socket (7-byte MBAP header, no CRC). ScriptModbusOpen parses a
 * connection string and calls Open or OpenTcp, which keep at most one of sp and tcp alive; Write
 * and Read then dispatch to whichever object is non-null. Each request method builds a frame with
 * BuildMessage or BuildMessage2, writes it, waits 10 ms, collects the reply with waitSlaveAnswer
 * and validates it with CheckResponse. Every outcome is reported through the shared ModbusStatus
 * string, and only the ReadRegisters, WriteSingleRegister, WriteMultiRegisters and WriteCoil paths
 * serialize access through mb_Lock.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Net;


namespace ARM
{
    /// <summary>
    /// Holds one connection (serial or TCP) and the per-connection transaction counter; callers
    /// check ModbusStatus after each call for a readable result.
    /// </summary>
    public class ScriptModbus
    {
        /// <summary>
        /// Serial port used for RTU; set to null by OpenTcp so that Write and Read fall through to
        /// the TCP client.
        /// </summary>
        public SerialPort sp;
        /// <summary>
        /// Guards a full request/response exchange so that replies from different threads are not
        /// interleaved on the same connection.
        /// </summary>
        readonly object mb_Lock = new object();
        public String ModbusStatus;
        public bool WaitResponse;
        bool overTcp;
        /// <summary>
        /// TCP client; when non-null it takes precedence over sp in Write and Read.
        /// </summary>
        TcpClient tcp;
        /// <summary>
        /// True once the TCP connect has succeeded; IsOpen returns this value when OverTcp is set.
        /// </summary>
        bool tcpConnect;
        public bool terminated;
        public bool isData;
        public byte data1;
        /// <summary>
        /// The setter also updates the static dx offset used by Arr2Short (9 for TCP, 3 for RTU);
        /// assigning the overTcp field directly, as Open and OpenTcp do, leaves dx unchanged.
        /// </summary>
        public bool OverTcp
        {
            get
            {
                return overTcp;
            }
            set
            {
                overTcp = value;
                if (value)
                    dx = 9;
                else dx = 3;
            }
        }
        /// <summary>
        /// MBAP transaction id, incremented by CreateTcpHeader for every TCP request.
        /// </summary>
        ushort tr_id;
        /// <summary>
        /// Accepts "address[:port]" for TCP (port 502 by default) or "port[:baud[:format]]" for
        /// serial, where format is data bits, parity letter and stop bits, e.g. "COM3:19200:8E1"
        /// gives 19200 baud, 8 data bits, even parity, one stop bit. Any parse failure closes the
        /// connection and returns false.
        /// </summary>
        public bool ScriptModbusOpen(String connectParams)
        {
            bool result;
            try
            {
                // Upper-casing lets parity letters and port names be given in either case.
                string[] parts = connectParams.ToUpper().Split(new char[] { ':' });
                if (parts.Length > 0)
                {
                    // Only a string that parses as an IP address selects TCP; a host name would be
                    // treated as a serial port name.
                    if (IsIpAddress(parts[0]))
                        result = OpenTcp(parts[0], parts.Length > 1 ? Int32.Parse(parts[1]) : 502);
                    else
                    {

                        int baud = parts.Length > 1 ? Int32.Parse(parts[1]) : 9600;
                        int data_bits = parts.Length > 2 ? Int32.Parse(parts[2].Substring(0, 1)) : 8;
                        // 'N' maps to Parity.None, 'O' to Parity.Odd; any other letter becomes 2,
                        // which is Parity.Even.
                        Parity parity = (Parity)(parts.Length > 2 ? (parts[2][1] == 'N' ? 0 : (parts[2][1] == 'O' ? 1 : 2)) : 0);
                        // '1' maps to StopBits.One; any other character becomes 2, which is
                        // StopBits.Two.
                        StopBits stopbits =
                            (StopBits)(parts.Length > 2 ? (parts[2][2] == '1' ? 1 : 2) : 1);
                        result = Open(parts[0], baud, data_bits, parity, stopbits);
                    }
                }
                else
                    result = Open("COM1", 9600, 8, Parity.None, StopBits.One);
            }
            catch
            {
                Close();
                result = false;
            }
            return result;
        }
        private bool IsIpAddress(string s)
        {
            IPAddress Ip;
            if (IPAddress.TryParse(s, out Ip))
                return true;
            return false;
        }
        /// <summary>
        /// Switches to serial mode; if the port is already open its settings are left as they are
        /// and true is returned with an empty status.
        /// </summary>
        public bool Open(String portName, int baudRate, int databits, Parity parity,
            StopBits stopBits)
        {

            // Drops any TCP client first so that Write and Read use the serial port.
            if (tcp != null)
            {
                Close();
                tcp = null;
            }
            if (sp == null)
                sp = new SerialPort();
            if (!sp.IsOpen)
            {
                sp.PortName = portName;
                sp.BaudRate = baudRate;
                sp.DataBits = databits;
                sp.Parity = parity;
                sp.StopBits = stopBits;
                // Read timeouts matter: waitSlaveAnswer and GetResponse detect the end of an RTU
                // reply only when a read times out after this 1000 ms.
                sp.ReadTimeout = 1000;
                sp.WriteTimeout = 1000;
                try
                {
                    sp.Open();
                    overTcp = false;
                }
                catch (Exception ex)
                {
                    ModbusStatus = "Error opening " + portName + ": " + ex.Message;
                    return false;
                }
                ModbusStatus = portName + " opened successfully";
                return true;
            }
            else
            {
                ModbusStatus = "";
                return true;
            }
        }


        /// <summary>
        /// Switches to TCP mode, discarding any serial port, and connects with a 2-second limit. If
        /// already connected it returns true without checking Addr or port.
        /// </summary>
        public bool OpenTcp(String Addr, int port)
        {
            if (sp != null)
            {
                sp.Close();
                sp = null;
            }
            if (tcp == null)
            {
                tcp = new TcpClient();
                // These 500 ms socket timeouts are set only when the client is created, and they
                // bound each blocking Receive in Read.
                tcp.ReceiveTimeout = 500;
                tcp.SendTimeout = 500;
                overTcp = true;
            }


            if (!tcpConnect)
            {
                try
                {

                    // BeginConnect is waited on for at most 2 seconds; a timeout is turned into an
                    // exception so that the catch below cleans up and reports it.
                    if (!tcp.BeginConnect(Addr, port, null, null).AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(2)))
                        throw new Exception("Failed to connect.");

                    tcpConnect = tcp.Connected;
                }
                catch (Exception ex)
                {
                    ModbusStatus = "Error opening " + Addr + ":" + port + " " + ex.Message;
                    tcp.Close();
                    tcp = null;
                    return false;
                }
                if (tcpConnect)
                    ModbusStatus = Addr + ":" + port + " opened successfully";
                else
                {
                    ModbusStatus = Addr + ":" + port + " open error";
                    tcp.Close();
                    tcp = null;
                }
                return tcpConnect;
            }
            else
                return true;
        }

        /// <summary>
        /// Returns true only when an open serial port closes without error; the TCP branch always
        /// returns false even after closing. The serial port object is kept, so Open can reopen it.
        /// </summary>
        public bool Close()
        {
            if (sp != null)
            {
                if (sp.IsOpen)
                {
                    try
                    {
                        sp.Close();
                    }
                    catch (Exception ex)
                    {
                        ModbusStatus = "Error closing " + sp.PortName + ": " + ex.Message;
                        return false;
                    }
                    ModbusStatus = sp.PortName + " closed successfully";
                    return true;
                }
                else
                {
                    ModbusStatus = sp.PortName + " is not open";
                    return false;
                }
            }
            else if (tcp != null)
            {
                try
                {
                    // Errors from closing an already broken connection are ignored so that the
                    // state is always reset.
                    tcp.GetStream().Close();
                    tcp.Close();
                }
                catch
                { }
                tcpConnect = false;
                tcp = null;
                return false;
            }
            else
                return false;
        }
        /// <summary>
        /// Relies on the OverTcp flag rather than on which of sp or tcp is non-null.
        /// </summary>
        public Boolean IsOpen()
        {
            if (OverTcp)
                return tcpConnect;
            return sp != null && sp.IsOpen;
        }
        /// <summary>
        /// Computes the Modbus RTU CRC-16 (start 0xFFFF, reflected polynomial 0xA001) over the
        /// first len-2 bytes, leaving the last two positions for the CRC itself; e.g. for an 8-byte
        /// request bytes 0..5 are covered. The low byte goes to CRC[0], which is sent first.
        /// </summary>
        public void GetCRC(byte[] message, int len, ref byte[] CRC)
        {
            //Function expects a modbus message of any length as well as a 2 byte CRC array in which to 
            //return the CRC values:

            ushort CRCFull = 0xFFFF;
            // CRCHigh and CRCLow only mirror the values written into CRC.
            byte CRCHigh = 0xFF, CRCLow = 0xFF;
            ushort Lsb;

            for (int i = 0; i < len - 2; i++)
            {
                CRCFull = (ushort)(CRCFull ^ message[i]);

                for (int j = 0; j < 8; j++)
                {
                    Lsb = (ushort)(CRCFull & 0x0001);
                    // The & 0x7FFF clears the top bit after the right shift, as required for the
                    // reflected algorithm.
                    CRCFull = (ushort)((CRCFull >> 1) & 0x7FFF);

                    if (Lsb == 1)
                        CRCFull = (ushort)(CRCFull ^ 0xA001);
                }
            }
            CRC[1] = CRCHigh = (byte)((CRCFull >> 8) & 0xFF);
            CRC[0] = CRCLow = (byte)(CRCFull & 0xFF);
        }

        /// <summary>
        /// Writes the 7-byte MBAP header; len is the number of bytes that follow the length field,
        /// i.e. unit id plus PDU.
        /// </summary>
        void CreateTcpHeader(ref byte[] message, byte addr, ushort len)
        {
            tr_id++;
            // Wraps after 0xFFFE back to 1, so the id stays in 1..0xFFFE.
            if (tr_id >= 0xFFFF)
                tr_id = 0x01;
            message[0] = (byte)(tr_id >> 8);
            message[1] = (byte)tr_id; // TransID  LO
            message[2] = 0x00; // Proto  HI
            message[3] = 0x00; // Proto  LO
            message[4] = (byte)(len >> 8); // Size   HI
            message[5] = (byte)len; // Size   LO
            message[6] = addr; // Unit - ID
        }

        /// <summary>
        /// Builds a fixed 5-byte PDU (function, 16-bit start, 16-bit count or value), big-endian.
        /// The caller must size message as 12 bytes for TCP (7 header + 5) or 8 bytes for RTU (6 +
        /// CRC); the registers argument is also used to carry the value for write-single and coil
        /// requests.
        /// </summary>
        private void BuildMessage(byte address, byte type, ushort start, ushort registers, ref byte[] message)
        {
            if (OverTcp)
            {
                // 6 = unit id (1) + function (1) + start (2) + count (2).
                CreateTcpHeader(ref message, address, 6);
                message[7] = type;
                message[8] = (byte)(start >> 8);
                message[9] = (byte)start;
                message[10] = (byte)(registers >> 8);
                message[11] = (byte)registers;
            }
            else
            {
                byte[] CRC = new byte[2];

                message[0] = address;
                message[1] = type;
                message[2] = (byte)(start >> 8);
                message[3] = (byte)start;
                message[4] = (byte)(registers >> 8);
                message[5] = (byte)registers;

                // Passing the full length makes GetCRC cover all but the last two bytes, which
                // receive the CRC.
                GetCRC(message, message.Length, ref CRC);
                message[message.Length - 2] = CRC[0];
                message[message.Length - 1] = CRC[1];
            }
        }

        //10   01 10 00 00 00 08 10 00 0C DC 00 0E 00 FF 00 FF 38 38 00 FF 00 FF 00 FF
        private void BuildMessage2(byte address, byte type, ushort start, ushort registers, ushort[] data, ref byte[] message)
        {
            if (OverTcp)
            {
                // Length covers unit id, function, start, count, byte count and data: for 8
                // registers 7 + 16 = 23.
                CreateTcpHeader(ref message, address, (ushort)(7 + registers * 2));

                message[7] = type;
                message[8] = (byte)(start >> 8);
                message[9] = (byte)start;
                message[10] = (byte)(registers >> 8);
                message[11] = (byte)registers;
                // The byte count is cast to byte, so it is correct only up to 127 registers.
                message[12] = (byte)(registers * 2);
                for (int i = 0; i < registers; i++)
                {
                    message[13 + i * 2] = (byte)((data[i]) >> 8);
                    message[14 + i * 2] = (byte)data[i];
                }
            }
            else
            {
                byte[] CRC = new byte[2];

                message[0] = address;
                message[1] = type;
                message[2] = (byte)(start >> 8);
                message[3] = (byte)start;
                message[4] = (byte)(registers >> 8);
                message[5] = (byte)registers;
                message[6] = (byte)(registers * 2);
                for (int i = 0; i < registers; i++)
                {
                    message[7 + i * 2] = (byte)((data[i]) >> 8);
                    message[8 + i * 2] = (byte)data[i];
                }

                GetCRC(message, message.Length, ref CRC);
                message[message.Length - 2] = CRC[0];
                message[message.Length - 1] = CRC[1];
            }

        }
        /// <summary>
        /// Over TCP there is no CRC, so any reply passes. For RTU, the CRC of the first len-2 bytes
        /// must match the last two bytes (low byte first); replies shorter than 3 bytes fail.
        /// </summary>
        public bool CheckResponse(byte[] response, int len)
        {
            if (OverTcp)
                return true;
            //Perform a basic CRC check:
            byte[] CRC = new byte[2];
            if (len < 3)
                return false;
            GetCRC(response, len, ref CRC);
            if ((CRC[0] == response[len - 2]) && (CRC[1] == response[len - 1]))
                return true;
            else
                return false;
        }
        /// <summary>
        /// Fills resp one byte at a time until readEx returns null (read timeout or error) or 256
        /// bytes are collected; len is 0 when nothing arrives. resp must hold at least 256 bytes.
        /// </summary>
        private void GetResponse(ref byte[] resp, out int len)
        {
            //Get slave response
            byte[] dd = readEx();
            len = 0;
            if (dd != null)
            {
                resp[0] = dd[0];
                len++;
                do
                {
                    dd = readEx();

                    if (dd == null) break;
                    resp[len] = dd[0];
                    len++;
                } while (len < 256);
                String ss = "";
                for (int i = 0; i < len; i++)
                    ss += resp[i].ToString("X2") + " ";
            }
        }
        /// <summary>
        /// Reads holding registers (function 3) into values as signed 16-bit words; values must
        /// have room for every word in the reply. Returns false on a send or receive exception, a
        /// CRC mismatch or a closed connection.
        /// </summary>
        public bool SendFc3(byte address, ushort start, ushort registers, ref short[] values)
        {


            if (IsOpen())
            {


                if (sp != null)
                {
                    // Discards stale serial bytes so that the reply parsed below is the one for
                    // this request.
                    sp.DiscardOutBuffer();
                    sp.DiscardInBuffer();
                }
                byte[] message = new byte[8 + (OverTcp ? 4 : 0)];
                //Function 3 response buffer:

                byte[] response = new byte[256];
                BuildMessage(address, 0x03, start, registers, ref message);
                int len;
                {
                    //Send and Receive Data

                    try
                    {
                        Write(message, 0, message.Length);
                        {
                            String ss = "-> ";
                            for (int m = 0; m < message.Length; m++)
                                ss += message[m].ToString("X2") + " ";
                        }


                        GetResponse(ref response, out len);


                    }
                    catch (Exception er)
                    {
                        ModbusStatus = "Error in read event: " + er.Message;
                        return false;
                    }
                    if (CheckResponse(response, len))
                    {
                        // Data starts at offset 3 after address, function and byte count (9 over
                        // TCP after the header); the trailing 2 CRC bytes are excluded for RTU.
                        int off = OverTcp ? 9 : 3;
                        // Example RTU reply 01 03 04 00 0A 00 14 c1 c2 has len 9: (9 - (3 + 2)) /
                        // 2 = 2 words, 0x000A = 10 and 0x0014 = 20. Over TCP the word count is
                        // (len - 9) / 2.
                        for (int i = 0; i < (len - (off + (OverTcp ? 0 : 2))) / 2; i++)
                        {
                            values[i] = response[2 * i + off];
                            values[i] <<= 8;
                            values[i] += response[2 * i + off + 1];
                        }
                        ModbusStatus = "Read successful";
                        return true;
                    }
                    else
                    {
                        ModbusStatus = "CRC error";
                        return false;
                    }
                }
            }
            else
            {
                ModbusStatus = "Serial port not open";
                return false;
            }
        }

        /// <summary>
        /// Returns a one-byte array, or null when the read throws (e.g. a timeout) or returns no
        /// byte; callers treat null as the end of the reply.
        /// </summary>
        public byte[] readEx()
        {
            try
            {
                byte[] b = new byte[1];
                int n = Read(b, 0, 1);
                if (n == 1)
                    return b;
            }
            catch
            {

            }
            return null;
        }
        /// <summary>
        /// Drains pending input by reading until a read returns 0 or throws. For serial the timeout
        /// is lowered to 100 ms so draining ends quickly, then restored; over TCP the 500 ms socket
        /// timeout applies.
        /// </summary>
        public void ClearInBuffer()
        {
            byte[] dd = new byte[1];
            int t0 = 1000;
            if (sp != null)
            {
                t0 = sp.ReadTimeout;
                sp.ReadTimeout = 100;
            }

            try
            {
                while (Read(dd, 0, 1) > 0) { }
            }
            catch (Exception)
            {
            }
            if (sp != null)
                sp.ReadTimeout = t0;
        }
        /// <summary>
        /// Formats a frame as hex with an arrow showing direction ("-&gt;" to the slave, "&lt;-"
        /// from it).
        /// </summary>
        void BufToLog(byte[] message, bool toSlave)
        {
            String ss = toSlave ? "-> " : "<- ";
            for (int m = 0; m < message.Length; m++)
                ss += message[m].ToString("X2") + " ";
        }
        /// <summary>
        /// Send errors are not thrown; they are stored in ModbusStatus and the caller continues to
        /// wait for an answer, which then normally ends as "No answer" or a timeout.
        /// </summary>
        void Write(byte[] buf, int offset, int len)
        {
            try
            {
                if (tcp != null)
                    tcp.Client.Send(buf, offset, len, SocketFlags.None);
                else if (sp != null) sp.Write(buf, offset, len);
            }
            catch (Exception ex)
            { ModbusStatus = "write error: " + ex.Message; }
        }
        /// <summary>
        /// Unlike Write, exceptions (including timeouts) propagate to the caller; returns 0 when
        /// neither transport exists.
        /// </summary>
        int Read(byte[] buf, int offset, int len)
        {
            if (tcp != null)
                return tcp.Client.Receive(buf, offset, len, SocketFlags.None);
            else if (sp != null)
                return sp.Read(buf, offset, len);
            else
                return 0;
        }
        /// <summary>
        /// Maps standard Modbus function codes to short labels; unknown codes are shown in hex.
        /// </summary>
        string funcToName(byte func)
        {
            switch (func)
            {
                case 0x01:
                    return "Read Coils";
                case 0x02:
                    return "Read DI";
                case 0x03:
                    return "Read Holding";
                case 0x04:
                    return "Read Input";
                case 0x05:
                    return "Write Single Coil";
                case 0x06:
                    return "Write Holding";
                case 0x0f:
                    return "Write Multi Coils";
                case 0x10:
                    return "Write Multi Holding";
                default:
                    return "Unknown func=" + func.ToString("X2");
            }
        }
        /// <summary>
        /// Sends a read request for function func and returns the raw reply frame, header and CRC
        /// included. The address sent is ModulNum * 100 + register, e.g. module 2, register 5 gives
        /// 205 (the ushort cast wraps past 65535). Returns an empty array on CRC error, exception
        /// response or no answer, and null if an exception escapes.
        /// </summary>
        public byte[] ReadRegisters(byte func, byte slaveId, UInt16 register, UInt16 count, int ModulNum)
        {
            lock (mb_Lock)
            {
                byte[] message = new byte[8 + (OverTcp ? 4 : 0)];
                register = (ushort)(ModulNum * 100 + register);
                // A count of 0 is sent as 1 so the request always asks for at least one item.
                if (count == 0)
                    count = 1;
                BuildMessage(slaveId, func, register, count, ref message);
                try
                {
                    BufToLog(message, true);
                    ModbusStatus = "";
                    Write(message, 0, message.Length);
                    // A short pause before reading gives the slave time to start answering.
                    System.Threading.Thread.Sleep(10);
                    byte[] buf = waitSlaveAnswer();
                    if (buf != null)
                    {
                        BufToLog(buf, false);
                        if (!OverTcp)
                        {
                            // On a half-duplex line the transmitted 8-byte request may be received
                            // back ahead of the reply; a reply at least 12 bytes long whose first
                            // 8 bytes equal the request has them removed before the CRC check.
                            if (buf.Length >= 12) // есть эхо
                            {
                                bool echo = true;
                                for (int i = 0; i < 8; i++)
                                    if (buf[i] != message[i])
                                    {
                                        echo = false;
                                        break;
                                    }
                                if (echo)
                                {
                                    int len = buf.Length - 8;
                                    byte[] dest = new byte[len];
                                    for (int i = 0; i < len; i++)
                                        dest[i] = buf[i + 8];
                                    buf = dest;
                                }
                            }
                            if (!CheckResponse(buf, buf.Length))
                            {
                                ModbusStatus = "CRC Error";
                                return new byte[0];
                            }
                            // A Modbus exception reply is 5 bytes: address, function with bit 0x80
                            // set, exception code and CRC.
                            if (buf.Length == 5 && buf[1] == (func | 0x80)) // авария устройства
                            {
                                ModbusStatus = "Slave device send error " + buf[1].ToString("x2");
                                return new byte[0];
                            }
                        }
                        ModbusStatus = "Response is OK";
                        return buf;
                    }
                    else
                    {
                        ModbusStatus = "No answer";
                        return new byte[0];
                    }
                }
                catch (Exception er)
                {
                    ModbusStatus = er.Message;
                    return null;
                }
            }
        }
        /// <summary>
        /// Sends a single-value write using the caller's function code, with data placed in the
        /// count field. Unlike ReadRegisters, an exception reply is returned as-is rather than as
        /// an empty array; the caller can tell it apart by the high bit of byte 1.
        /// </summary>
        public byte[] WriteSingleRegister(byte func, byte slaveId, UInt16 register, UInt16 data)
        {
            lock (mb_Lock)
            {
                byte[] message = new byte[8 + (OverTcp ? 4 : 0)];
                BuildMessage(slaveId, func, register, data, ref message);
                try
                {
                    BufToLog(message, true);
                    ModbusStatus = "";
                    Write(message, 0, message.Length);
                    System.Threading.Thread.Sleep(10);
                    byte[] buf = waitSlaveAnswer();
                    if (buf != null)
                    {
                        BufToLog(buf, false);
                        if (!OverTcp)
                        {
                            if (!CheckResponse(buf, buf.Length))
                            {
                                ModbusStatus = "CRC Error";
                                return new byte[0];
                            }
                            // Any function byte with bit 0x80 set counts as an exception here, not
                            // only the one matching func.
                            if (buf.Length == 5 && (buf[1] & 0x80) == 0x80) // авария устройства
                            {
                                ModbusStatus = "Write error " + buf[1].ToString("X2");
                                return buf; ;
                            }
                        }
                        ModbusStatus = "Write is OK";
                        return buf;
                    }
                    else
                    {
                        ModbusStatus = "No answer";
                        return new byte[0];
                    }
                }
                catch (Exception er)
                {
                    ModbusStatus = er.Message;
                    return null;
                }
            }
        }

        /// <summary>
        /// Writes count registers from data via BuildMessage2 and returns the raw reply. Only the
        /// CRC is checked; exception replies are returned as ordinary frames.
        /// </summary>
        public byte[] WriteMultiRegisters(byte func, byte slaveId, UInt16 register, UInt16 count, UInt16[] data)
        {
            lock (mb_Lock)
            {
                byte[] message = new byte[9 + count * 2 + (OverTcp ? 4 : 0)];
                BuildMessage2(slaveId, func, register, count, data, ref message);
                try
                {
                    BufToLog(message, true);
                    ModbusStatus = "";
                    Write(message, 0, message.Length);
                    System.Threading.Thread.Sleep(10);
                    byte[] buf = waitSlaveAnswer();
                    if (buf != null)
                    {
                        BufToLog(buf, false);
                        if (!CheckResponse(buf, buf.Length))
                        {
                            ModbusStatus = "CRC Error";
                            return new byte[0];
                        }
                        ModbusStatus = "Write is OK";
                        return buf;
                    }
                    else
                    {
                        ModbusStatus = "No answer";
                        return new byte[0];
                    }
                }
                catch (Exception er)
                {
                    ModbusStatus = er.Message;
                    return null;
                }
            }
        }
        /// <summary>
        /// Writes one coil with function 5, using the Modbus on value 0xFF00 or off value 0x0000 in
        /// the value field.
        /// </summary>
        public byte[] WriteCoil(byte slaveId, UInt16 register, bool isON)
        {
            lock (mb_Lock)
            {
                byte[] message = new byte[8 + (OverTcp ? 4 : 0)];
                UInt16 val = 0x0000;
                if (isON)
                    val = 0xff00;
                else
                    val = 0x0000;
                BuildMessage(slaveId, 0x05, register, val, ref message);
                try
                {
                    BufToLog(message, true);
                    ModbusStatus = "";
                    Write(message, 0, message.Length);
                    System.Threading.Thread.Sleep(10);
                    byte[] buf = waitSlaveAnswer();
                    if (buf != null)
                    {
                        BufToLog(buf, false);
                        if (!CheckResponse(buf, buf.Length))
                        {
                            ModbusStatus = "CRC Error";
                            return new byte[0];
                        }
                        ModbusStatus = "Write is OK";
                        return buf;
                    }
                    else
                    {
                        ModbusStatus = "No answer";
                        return new byte[0];
                    }
                }
                catch (Exception er)
                {
                    ModbusStatus = er.Message;
                    return null;
                }
            }
        }
        /// <summary>
        /// Collects one reply. Over TCP it reads the 6-byte MBAP prefix, takes the low byte of the
        /// length field and reads that many more bytes. For RTU it reads single bytes until the
        /// 262-byte buffer is full or a read throws, so a reply ends with the serial read timeout.
        /// Exceptions are swallowed; null means nothing arrived, otherwise a copy trimmed to the
        /// bytes read is returned.
        /// </summary>
        byte[] waitSlaveAnswer()
        {
            if (!IsOpen())
            {
                ModbusStatus = "Port is not open";
                return null;
            }
            byte[] readBuffer = new byte[262];
            byte[] buf = new byte[1];
            int bytesRead = 0, bytesToRead = 1;

            try
            {
                if (OverTcp)
                {
                    bytesRead += Read(readBuffer, 0, 6);
                    // Only the low length byte is used, which covers frames up to 255 bytes after
                    // the prefix.
                    int mod_len = readBuffer[5];
                    bytesRead += Read(readBuffer, 6, mod_len);
                }
                else
                    while (bytesRead < readBuffer.Length)
                    {
                        bytesRead += Read(buf, 0, bytesToRead);
                        readBuffer[bytesRead - 1] = buf[0];
                    }
            }
            catch
            {
            }
            if (bytesRead <= 0)
                return null;
            byte[] Buffer = new byte[bytesRead];
            for (int i = 0; i < bytesRead; i++)
                Buffer[i] = readBuffer[i];
            return Buffer;
        }
        /// <summary>
        /// Same exchange as ReadRegisters but with no lock, no module offset and no echo removal;
        /// the register address is sent unchanged.
        /// </summary>
        public byte[] sendRequest(byte slaveId, UInt16 register, UInt16 count, byte func)
        {
            byte[] message = new byte[8 + (OverTcp ? 4 : 0)];
            if (count == 0)
                count = 1;
            BuildMessage(slaveId, func, register, count, ref message);
            try
            {
                BufToLog(message, true);
                ModbusStatus = "";
                Write(message, 0, message.Length);
                System.Threading.Thread.Sleep(10);
                byte[] buf = waitSlaveAnswer();
                if (buf != null)
                {
                    BufToLog(buf, false);
                    if (!CheckResponse(buf, buf.Length))
                    {
                        ModbusStatus = "CRC Error";
                        return new byte[0];
                    }
                    if (!OverTcp)
                    {
                        // Only an exception reply for the same function code is recognized.
                        if (buf.Length == 5 && buf[1] == (func | 0x80)) // авария устройства
                        {
                            ModbusStatus = "Slave device send error " + buf[1].ToString("x2");
                            return new byte[0];
                        }
                    }
                    ModbusStatus = "Response is OK";
                    return buf;
                }
                else
                {
                    ModbusStatus = "No answer";
                    return new byte[0];
                }
            }
            catch (Exception er)
            {
                ModbusStatus = er.Message;
                return null;
            }
        }
        /// <summary>
        /// Writes one holding register with function 6, without taking mb_Lock; an exception reply
        /// yields an empty array.
        /// </summary>
        public byte[] writeRequest6(byte slaveId, UInt16 register, UInt16 data)
        {
            byte[] message = new byte[8 + (OverTcp ? 4 : 0)];
            BuildMessage(slaveId, 0x6, register, data, ref message);
            try
            {
                BufToLog(message, true);
                ModbusStatus = "";
                Write(message, 0, message.Length);
                System.Threading.Thread.Sleep(10);
                byte[] buf = waitSlaveAnswer();
                if (buf != null)
                {
                    BufToLog(buf, false);
                    if (!CheckResponse(buf, buf.Length))
                    {
                        ModbusStatus = "CRC Error";
                        return new byte[0];
                    }
                    if (!OverTcp)
                    {
                        if (buf.Length == 5 && buf[1] == (0x6 | 0x80)) // авария устройства
                        {
                            ModbusStatus = "Slave device send error " + buf[1].ToString("x2");
                            return new byte[0];
                        }
                    }
                    ModbusStatus = "Write is OK";
                    return buf;
                }
                else
                {
                    ModbusStatus = "No answer";
                    return new byte[0];
                }
            }
            catch (Exception er)
            {
                ModbusStatus = er.Message;
                return null;
            }
        }
        /// <summary>
        /// Offset of the first data byte in a reply: 3 skips RTU address, function and byte count;
        /// 9 skips the 7-byte MBAP header plus function and byte count. Being static, it is shared
        /// by all instances.
        /// </summary>
        private static int dx = 3;
        /// <summary>
        /// Reads a big-endian 16-bit word at start + dx, returning 0 if the array is too short.
        /// Example RTU reply 01 03 02 01 2C c1 c2 with start 0 gives (0x01 &lt;&lt; 8) + 0x2C =
        /// 300.
        /// </summary>
        public static UInt16 Arr2Short(byte[] arr, int start)
        {
            if (arr.Length <= start + dx + 1)
                return 0;
            return (UInt16)((arr[start + dx] << 8) + arr[start + dx + 1]);
        }
    }
}
