using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using System.Data;
using System.Data.SqlClient;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.Zip;

namespace ARM
{
    /// <summary>
    /// Класс, обеспечивающий работу с сетевым портом
    /// </summary>
    public class NetworkPortUdp : Port
    {
        bool psevdoServer = false;
        public bool UseOldUDP = false;
        private byte[] readData = null;
        public AstelModem UdpModem;
        public uint UdpMeterSerial
        {
            get
            {
                if (UdpModem == null)
                    return 0;
                return UdpModem.MeterSerial;
            }
        }
        public DateTime UdpModemStartDate
        {
            get
            {
                if (UdpModem == null)
                    return DateTime.MinValue;
                return UdpModem.StartDate;
            }
        }
        private bool useAstelModem = false;
        public bool DataSuccess = false;
        private object lockRead = new object();
        private const char LF = '\n';
        private string address = "127.0.0.1";
        public string Address
        {
            get { return address; }
        }
        private int port = 8000;
        public int Port
        {
            get { return port; }
        }
        private IPEndPoint ipEndPointRead;
        private IPEndPoint ipEndPointWrite;
        private UdpClient udpClient;
        private readonly string pppConnectionName;
        private readonly string cdmaConnectionNumber;
        private static readonly List<string> ConNames;
        private static readonly List<List<int>> ConStates;

        static NetworkPortUdp()
        {
            if (NetworkPortUdp.ConNames == null)
            {
                NetworkPortUdp.ConNames = new List<string>();
            }
            if (NetworkPortUdp.ConStates == null)
            {
                NetworkPortUdp.ConStates = new List<List<int>>();
            }
        }

        private class UdpState
        {
            public UdpClient Client;
            public IPEndPoint EndPoint;
        }

        private int reopenCount;
        private bool received = false;
        private byte[] dataR = null;
        private List<ARM.NetworkPortUdp> udpClients;
        private bool waitNextUdp = false;
        public bool HoldGprs { get; set; }
        private byte[] nullBytes = new byte[0];

        private List<byte> memBuff = new List<byte>();
        private void clearOldUdpClients(int minutesCnt)
        {
            try
            {
                udpClients.RemoveAll(x => (DateTime.Now - x.UdpModemStartDate).TotalMinutes > minutesCnt);
            }
            catch { }
        }
        /// <summary>
        /// Hands data to the child port matching endpoint and serial; it returns false with a
        /// reason instead of throwing. A zero serial is refused, so ports with serial zero are
        /// never fed.
        /// </summary>
        public bool sendDataToUdpPoint(byte[] data, uint meterSerial, IPEndPoint endP, out string err)
        {
            try
            {
                if (data == null)
                {
                    err = "Meter data is null";
                    return false;
                }
                if (meterSerial == 0 )
                {
                    err = "meterSerial == 0 || rPointList == null";
                    return false;
                }
                if (udpClients == null || udpClients.Count <= 0)
                {
                    err = "udpClients list is empty";
                    return false;
                }
                NetworkPortUdp np = udpClients.Find(x => x.ipEndPointWrite.Address.Equals(endP.Address) && x.ipEndPointWrite.Port == endP.Port && x.UdpMeterSerial == meterSerial);
                if (np != null)
                {
                    np.SetData(data);
                    err = "";
                    return true;
                }

                err = "No UDP client found";
                return false;
            }
            catch (Exception e)
            {
                err = "exception: " + e.Message;
                return false;
            }
        }
        /// <summary>
        /// Read waits under the same lock, so the buffer is swapped atomically; an unread earlier
        /// packet is overwritten.
        /// </summary>
        public void SetData(byte[] data)
        {
            lock (lockRead)
            {
                readData = data;
            }
        }

        public NetworkPortUdp(IDataReader myRead) :
            base(myRead)
        {
            NeedCheckEcho = false;
            if (!int.TryParse(myRead["ipport"].ToString(), out port))
                port = 0;

            address = myRead["ipadres"].ToString();
            reopenCount = Config.Instance.networkReopenCount;

            string modemStr = myRead["ModemStr"].ToString();
            if (!string.IsNullOrEmpty(modemStr))
            {
                // "ppp" must be followed by the connection name; a trailing "ppp" makes strs[++i]
                // throw. A token containing "@cdma" gives everything after its first 5 characters
                // as the CDMA number.
                string[] strs = modemStr.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < strs.Length; i++)
                {
                    if (strs[i].ToLower() == "ppp")
                        pppConnectionName = strs[++i];
                    if (strs[i].ToLower().IndexOf("@cdma") != -1)
                        cdmaConnectionNumber = strs[i].Substring(5).Trim();
                }
            }
            HoldGprs = false;
        }


        /// <summary>
        /// Creates a per-meter port over an existing socket. With a socket and an endpoint it
        /// becomes a pseudo-server that is already open (Opened true, Active false), and sends and
        /// receives go through the shared endpoint. Without them, port is 0 and Active stays true.
        /// </summary>
        public NetworkPortUdp(System.Net.Sockets.UdpClient udp, IPEndPoint ipWr, uint meterSerial, bool _useAstelModem = false) : base(null)
        {
            NeedCheckEcho = false;
            udpClient = udp;
            HoldGprs = false;
            Active = true;
            if (udp != null && ipWr != null)
            {
                ipEndPointWrite = ipWr;
                address = ipEndPointWrite.Address.ToString();
                port = ipEndPointWrite.Port;

                ipEndPointRead = ipEndPointWrite;
                UdpModem = new AstelModem(meterSerial);
                useAstelModem = _useAstelModem;
                UseDump = Config.Instance.useDump;
                Active = false;
                psevdoServer = true;
                this.Opened = true;
                return;
            }
            port = 0;
        }

        public override string ToString()
        {
            if (Active)
                return ARM.Properties.CommonResource.cUDPClient + " [" + address + ":" + port.ToString() + "]";

            // An empty or loopback address means the server binds on all interfaces, shown as
            // 0.0.0.0.
            if (string.IsNullOrEmpty(address) || address == "127.0.0.1" || address.ToLower() == "localhost")
            {
                if (psevdoServer)
                    return ARM.Properties.CommonResource.cUDPClient + " [0.0.0.0:" + port.ToString() + "]";
                else
                    return ARM.Properties.CommonResource.cUDPServer + " [0.0.0.0:" + port.ToString() + "]";
            }
            else
                if (psevdoServer)
                    return ARM.Properties.CommonResource.cUDPClient + " [" + address + ":" + port.ToString() + "]";
                else
                    return ARM.Properties.CommonResource.cUDPServer + " [" + address + ":" + port.ToString() + "]";
        }
        public override int Write(byte[] buffer, int offset, int len)
        {
            if (offset != 0)
                buffer = buffer.Skip(offset).Take(len).ToArray();
            Write(UseDump, writeTm, writeDelay, buffer, len);
            return len;
        }
        public override void Write(uint timeOut, uint halfDuplex, params byte[] buffer)
        {
            Write(UseDump, timeOut, halfDuplex, buffer);
        }
        public override void Write(bool useDump, uint timeOut, uint halfDuplex, params byte[] buffer)
        {
            if(UseOldUDP)
                WriteOld(useDump, timeOut, halfDuplex, buffer, buffer.Length);
            else
                Write(useDump, timeOut, halfDuplex, buffer, buffer.Length);
        }

      

        public void Write(bool useDump, uint timeOut, uint halfDuplex, byte[] buffer, int len)
        {
            try
            {
                System.Threading.Thread.Sleep((int)halfDuplex);
                if (useDump)
                    WWErrors.ToConsole("S-> " + BitConverter.ToString(buffer, 0, len));
                if (Active)
                {
                    udpClient.Client.SendTimeout = (int)timeOut;                    
                    if (ipEndPointWrite != null && !UseOldUDP)
                        udpClient.Send(buffer, len, ipEndPointWrite);
                    else
                        udpClient.Send(buffer, len);
                }
                else
                {
                    udpClient.Client.SendTimeout = (int)timeOut;
                    udpClient.Send(buffer, len, ipEndPointWrite);
                }
                ReadEcho(len, useDump);
                System.Threading.Thread.Sleep((int)halfDuplex / 2);
                outTrafic += len;
            }
            catch
            {
                // Each failed attempt uses up one reopen. The retry calls the method again, and
                // reopenCount is reset to the configured value only once a retry returns, so
                // nested failures stop when the budget runs out.
                if (!Reopen())
                    throw;
                Write(useDump, timeOut, halfDuplex, buffer, len);
                reopenCount = Config.Instance.networkReopenCount;
            }
        }
        public void WriteOld(bool useDump, uint timeOut, uint halfDuplex, byte[] buffer, int len)
        {
            try
            {
                System.Threading.Thread.Sleep((int)halfDuplex);
                if (useDump)
                    WWErrors.ToConsole("S-> " + BitConverter.ToString(buffer, 0, len));
                if (!Active)
                {
                    udpClient.Close();
                    udpClient = new UdpClient();
                    udpClient.Client.SendTimeout = (int)timeOut;
                    udpClient.Send(buffer, len, ipEndPointWrite);
                }
                else
                {
                    udpClient.Client.SendTimeout = (int)timeOut;
                    udpClient.Send(buffer, len);
                }
                ReadEcho(len, useDump);
                System.Threading.Thread.Sleep((int)halfDuplex / 2);
                outTrafic += len;
            }
            catch
            {
                if (!Reopen())
                    throw;
                // On retry the new Write is used, not WriteOld, even in old mode; Write sends to
                // the stored endpoint when UseOldUDP is off.
                Write(useDump, timeOut, halfDuplex, buffer, len);
                reopenCount = Config.Instance.networkReopenCount;
            }
        }

        public override byte[] Read(uint timeOut, byte firstByte, int length)
        {
            byte[] buffer = new byte[length];
            try
            {
                Read(timeOut, buffer, firstByte, length);
                inTrafic += length;
            }
            catch
            {
                if (!Reopen())
                    throw;
                byte[] retData = Read(timeOut, firstByte, length);
                reopenCount = Config.Instance.networkReopenCount;
                return retData;
            }
            return buffer;
        }
        public override void Read(uint timeOut, byte[] buffer, int count)
        {
            Read(timeOut, buffer, count, UseDump);
        }

        /// <summary>
        /// Stream-style read: one datagram (1 s timeout) is copied, up to the space left in data,
        /// and the rest is discarded.
        /// </summary>
        public override int Read(byte[] data, int offset, int size)
        {
            byte[] retVal = Read(1000, UseDump);
            int copied = Math.Min(retVal.Length, Math.Min(size, data.Length - offset));
            Array.Copy(retVal, 0, data, offset, copied);
            return copied;
        }

        #region Чтение данных

        public override void Read(uint timeOut, byte[] buffer, int count, bool useDump)
        {
            if (UseOldUDP)
            {
                ReadOld(timeOut, buffer, count, useDump);
                return;
            }
            try
            {
                DateTime start = DateTime.Now;
                int received = 0;
                if (!Active)
                {
                    udpClient.Client.ReceiveTimeout = (int)timeOut;
                }
                else
                {
                    udpClient.Client.ReceiveTimeout = (int)timeOut;
                    if (!this.udpClient.Client.Connected)
                        this.udpClient.Connect(this.ipEndPointWrite);
                };

                // memBuff keeps bytes across calls, so a datagram longer than count leaves its
                // tail for the next read. The loop leaves only when count bytes are buffered; a
                // timeout in internalRead is the only other way out.
                while (true)
                {
                    // When count is zero the check passes at once, received stays 0, and the read
                    // throws the zero-bytes error.
                    if (count <= memBuff.Count)
                    {
                        for (int i = 0; i < count; i++)
                        {
                            buffer[i] = memBuff[0];
                            memBuff.RemoveAt(0);
                            received++;
                        }
                        break;
                    }
                    byte[] readBuff = internalRead(timeOut, (byte)0);
                    memBuff.AddRange(readBuff);
                }



                if (received == 0)
                    throw new Exception(ARM.Properties.CommonResource.cZeroBytesError);

                inTrafic += received;
                if (useDump)
                    WWErrors.ToConsole("R<- " + BitConverter.ToString(buffer, 0, received));
                if (received != count)
                    throw new Exception(ARM.Properties.CommonResource.cShortPacketError);
            }
            catch
            {
                if (!Reopen())
                    throw;
                Read(timeOut, buffer, count, useDump);
                reopenCount = Config.Instance.networkReopenCount;

            }
        }

        public void ReadOld(uint timeOut, byte[] buffer, int count, bool useDump)
        {
            try
            {
                DateTime start = DateTime.Now;
                int received = 0;
                if (!Active)
                {
                    udpClient.Close();
                    udpClient = new UdpClient(ipEndPointRead);
                    udpClient.Client.ReceiveTimeout = (int)timeOut;
                }
                else
                {
                    udpClient.Client.ReceiveTimeout = (int)timeOut;
                    if (!this.udpClient.Client.Connected)
                        this.udpClient.Connect(this.ipEndPointWrite);
                };

                // The loop stops at timeOut or count bytes; a datagram longer than the space left
                // is cut.
                while (start.AddMilliseconds(timeOut) > DateTime.Now && received < count)
                {
                    byte[] readBuff = udpClient.Receive(ref ipEndPointWrite);
                    int copied = Math.Min(readBuff.Length, buffer.Length - received);
                    Array.Copy(readBuff, 0, buffer, received, copied);
                    received += copied;
                };
                if (received == 0)
                    throw new Exception(ARM.Properties.CommonResource.cZeroBytesError);
                inTrafic += received;
                if (useDump)
                    WWErrors.ToConsole("R<- " + BitConverter.ToString(buffer, 0, received));
                if (received != count)
                    throw new Exception(ARM.Properties.CommonResource.cShortPacketError);
            }
            catch
            {
                if (!Reopen())
                    throw;
                Read(timeOut, buffer, count, useDump);
                reopenCount = Config.Instance.networkReopenCount;
            }
        }

        public bool Reopen()
        {
            try
            {
                // A post-decrement means a budget of N allows N reopens. When the count is zero or
                // less the method returns false, and the caller rethrows the original exception.
                if (reopenCount-- <= 0)
                    return false;
                WWErrors.ToConsole(ARM.Properties.CommonResource.logReconectTry, UseDump);
                // Close keeps the socket when UdpModem is set, and Open returns at once while
                // udpClient is not null.
                Close();
                Open();
                WWErrors.ToConsole(ARM.Properties.CommonResource.logReconectSuccess, UseDump);
                return true;
            }
            catch { }
            return false;
        }
        public override string Read(uint timeOut)
        {
            return Read(UseDump, timeOut);
           
        }

        public override string Read(bool useDump, uint timeOut)
        {
            return Read(useDump, timeOut, false);
        }

        public override string Read(bool useDump, uint timeOut, bool allChars)
        {
            return Read(useDump, timeOut, allChars, 500);
        }
        /// <summary>
        /// Waits for the next datagram to arrive in readData (through SetData or readCallback),
        /// polling every 50 ms until tm milliseconds pass, then throws. When startByte is non-zero,
        /// bytes before the first startByte are dropped, for example 00 00 7E 01 with startByte 7E
        /// gives 7E 01. If no byte matches, it returns null, which the buffered read
        /// skips.
        /// </summary>
        private byte[] internalRead(uint tm, byte startByte = 0)
        {
            received = false;
            dataR = null;
            DateTime t1 = DateTime.Now;
            // An asynchronous receive is started when there is no modem or its meter serial is
            // zero. For a child port created per meter, data is only delivered through SetData by
            // the listening port.
            if (UdpModem == null || UdpModem.MeterSerial == 0)
            {
                UdpState s = new UdpState();
                s.EndPoint = ipEndPointRead;
                s.Client = udpClient;

                udpClient.BeginReceive(new AsyncCallback(readCallback), s);
            }

            while (!received)
            {

                lock (lockRead)
                {
                    if (readData != null)
                    {
                        int i = 0;
                        if (startByte != 0)
                        {
                            // The loop reads readData[0] before it checks the length, so an empty
                            // datagram with a non-zero startByte throws IndexOutOfRange, and the
                            // caller's retry path handles it.
                            while (readData[i] != startByte)
                            {
                                i++;
                                if (i >= readData.Length)
                                {
                                    readData = null;
                                    received = true;
                                    return null;
                                }
                            }
                        }

                        dataR = new byte[readData.Length - i];
                        Array.Copy(readData, i, dataR, 0, dataR.Length);
                        readData = null;
                        received = true;
                        return dataR;
                    }
                }

                Thread.Sleep(50);
                if (received)
                    return dataR;

                if ((DateTime.Now - t1).TotalMilliseconds > tm)
                {
                    throw new Exception("Timeout " + tm.ToString());
                }
            }
            if (received)
                return dataR;
            throw new Exception("Timeout " + tm.ToString());
        }
        /// <summary>
        /// Completes internalRead's asynchronous receive. It writes dataR and received from the
        /// thread pool, while internalRead checks them between sleeps.
        /// </summary>
        void readCallback(IAsyncResult ar)
        {
            try
            {
                UdpState s = (UdpState)(ar.AsyncState);
                UdpClient u = s.Client;
                IPEndPoint e = s.EndPoint;

                if (u.Client != null)
                {
                    dataR = u.EndReceive(ar, ref e);
                    received = true;
                }
            }
            catch (Exception) { }
            return;
        }
        public override string Read(bool useDump, uint timeOut, bool allChars, int charTimeOut)
        {
            if (UseOldUDP)
                return ReadOld(useDump, timeOut, allChars, charTimeOut);
            try
            {
                if (!Active)
                {
                    udpClient.Client.ReceiveTimeout = (int)timeOut;
                }
                else
                {
                    udpClient.Client.ReceiveTimeout = (int)timeOut;
                    if (!this.udpClient.Client.Connected)
                        this.udpClient.Connect(this.ipEndPointWrite);
                };
                byte[] buffer = internalRead(timeOut);


                string retVal = Encoding.GetEncoding(Device.CodePage).GetString(buffer);
                inTrafic += retVal.Length;
                if (useDump)
                    WWErrors.ToConsole("R<- " + retVal);
                return retVal;
            }
            catch
            {
                if (!Reopen())
                    throw;
                string retVal = Read(useDump, timeOut);
                reopenCount = Config.Instance.networkReopenCount;
                return retVal;
            }
        }
        public string ReadOld(bool useDump, uint timeOut, bool allChars, int charTimeOut)
        {
            try
            {
               if (!Active)
                {
                    udpClient.Close();
                    udpClient = new UdpClient(ipEndPointRead);
                    udpClient.Client.ReceiveTimeout = (int)timeOut;
                }
                else
                {
                    udpClient.Client.ReceiveTimeout = (int)timeOut;
                    if (!this.udpClient.Client.Connected)
                        this.udpClient.Connect(this.ipEndPointWrite);
                };
                byte[] buffer = udpClient.Receive(ref ipEndPointWrite);

                string retVal = Encoding.GetEncoding(Device.CodePage).GetString(buffer);
                inTrafic += retVal.Length;
                if (useDump)
                    WWErrors.ToConsole("R<- " + retVal);
                return retVal;
            }
            catch
            {
                if (!Reopen())
                    throw;
                string retVal = Read(useDump, timeOut);
                reopenCount = Config.Instance.networkReopenCount;
                return retVal;
            }
            
        }

        public override string Read(bool useDump, uint timeOut, bool allChars, int charTimeOut, byte lastByte)
        {
            if (UseOldUDP)
                return ReadOld(useDump, timeOut, allChars, charTimeOut, lastByte);
            try
            {
                if (!Active)
                {
                    udpClient.Client.ReceiveTimeout = (int)timeOut;
                }
                else
                {
                    udpClient.Client.ReceiveTimeout = (int)timeOut;
                    if (!this.udpClient.Client.Connected)
                        this.udpClient.Connect(this.ipEndPointWrite);
                };
                byte[] buffer = internalRead(timeOut);

                string retVal = Encoding.GetEncoding(Device.CodePage).GetString(buffer);
                if (retVal.Length == 0)
                    throw new Exception(ARM.Properties.CommonResource.cZeroBytesError);
                inTrafic += retVal.Length;
                if (useDump)
                    WWErrors.ToConsole("R<- " + retVal);
                return retVal;
            }
            catch
            {
                if (!Reopen())
                    throw;
                string retVal = Read(useDump, timeOut);
                reopenCount = Config.Instance.networkReopenCount;
                return retVal;
            }
        }
        public string ReadOld(bool useDump, uint timeOut, bool allChars, int charTimeOut, byte lastByte)
        {
            try
            {
                if (!Active)
                {
                    udpClient.Close();
                    udpClient = new UdpClient(ipEndPointRead);
                    udpClient.Client.ReceiveTimeout = (int)timeOut;
                }
                else
                {
                    udpClient.Client.ReceiveTimeout = (int)timeOut;
                    if (!this.udpClient.Client.Connected)
                        this.udpClient.Connect(this.ipEndPointWrite);
                };
                byte[] buffer = udpClient.Receive(ref ipEndPointWrite);

                string retVal = Encoding.GetEncoding(Device.CodePage).GetString(buffer);
                if (retVal.Length == 0)
                    throw new Exception(ARM.Properties.CommonResource.cZeroBytesError);
                inTrafic += retVal.Length;
                if (useDump)
                    WWErrors.ToConsole("R<- " + retVal);
                return retVal;
            }
            catch
            {
                if (!Reopen())
                    throw;
                string retVal = Read(useDump, timeOut);
                reopenCount = Config.Instance.networkReopenCount;
                return retVal;
            }
        }

        public override byte[] Read(uint timeOut, bool useDump)
        {
            if (UseOldUDP)
                return ReadOld(timeOut, useDump);
            try
            {
                if (!Active)
                {
                    udpClient.Client.ReceiveTimeout = (int)timeOut;
                }
                else
                {
                    udpClient.Client.ReceiveTimeout = (int)timeOut;
                    if (!this.udpClient.Client.Connected)
                        this.udpClient.Connect(this.ipEndPointWrite);
                };
                byte[] buffer;
                if (this.UseOldUDP)
                    buffer = udpClient.Receive(ref ipEndPointWrite);
                else
                    buffer =internalRead(timeOut);

                if (buffer.Length == 0)
                    throw new Exception(ARM.Properties.CommonResource.cZeroBytesError);

                inTrafic += buffer.Length;
                if (useDump)
                    WWErrors.ToConsole("R<- " + BitConverter.ToString(buffer, 0, buffer.Length));

                return buffer;
            }
            catch
            {
                if (!Reopen())
                    throw;
                byte[] retVal = Read(timeOut, useDump);
                reopenCount = Config.Instance.networkReopenCount;
                return retVal;
            }
        }
        public byte[] ReadOld(uint timeOut, bool useDump)
        {
            try
            {
                if (!Active)
                {
                    udpClient.Close();
                    udpClient = new UdpClient(ipEndPointRead);
                    udpClient.Client.ReceiveTimeout = (int)timeOut;
                }
                else
                {
                    udpClient.Client.ReceiveTimeout = (int)timeOut;
                    if (!this.udpClient.Client.Connected)
                        this.udpClient.Connect(this.ipEndPointWrite);
                };
                byte[] buffer = udpClient.Receive(ref ipEndPointWrite);
                if (buffer.Length == 0)
                    throw new Exception(ARM.Properties.CommonResource.cZeroBytesError);
                inTrafic += buffer.Length;
                if (useDump)
                    WWErrors.ToConsole("R<- " + BitConverter.ToString(buffer, 0, buffer.Length));
                return buffer;
            }
            catch
            {
                if (!Reopen())
                    throw;
                byte[] retVal = Read(timeOut, useDump);
                reopenCount = Config.Instance.networkReopenCount;
                return retVal;
            }

        }

        public override void Read(uint timeOut, byte[] buffer, byte firstByte, int length)
        {
            Read(timeOut, buffer, firstByte, length, UseDump);
        }
        public override void Read(uint timeOut, byte[] buffer, byte firstByte, int length, bool useDump)
        {
            if (UseOldUDP)
            {
                ReadOld(timeOut, buffer, firstByte, length, useDump);
                return;
            }
            try
            {
                if (!Active)
                {
                    udpClient.Client.ReceiveTimeout = (int)timeOut;
                }
                else
                {
                    udpClient.Client.ReceiveTimeout = (int)timeOut;
                    if (!this.udpClient.Client.Connected)
                        this.udpClient.Connect(this.ipEndPointWrite);
                };

                int received= 0;
                while (true)
                {
                    if (firstByte != 0)
                        while (memBuff.Count > 0 && memBuff[0] != firstByte)
                            memBuff.RemoveAt(0);
                    if (length <= memBuff.Count)
                    {
                        bool findFirstByte = false;


                        // The loop index counts both skipped bytes and copied bytes. Every byte
                        // skipped before firstByte is found means one byte fewer is copied, and
                        // received < length then raises the short-packet error.
                        for (int i = 0; i < length; i++)
                        {
                            if (firstByte != 0 && !findFirstByte)
                            {
                                if (memBuff[0] == firstByte)
                                    findFirstByte = true;
                                else
                                {
                                    memBuff.RemoveAt(0);
                                    continue;
                                }

                            }
                            buffer[i] = memBuff[0];
                            memBuff.RemoveAt(0);
                            received++;
                        }
                        break;
                    }
                    // The start byte is also given to internalRead, so each datagram is cut at its
                    // own first firstByte before it is buffered.
                    byte[] readBuff = internalRead(timeOut, firstByte);
                    if (readBuff != null)
                        memBuff.AddRange(readBuff);
                }

                if (received == 0)
                    throw new Exception(ARM.Properties.CommonResource.cZeroBytesError);

                inTrafic += received;
                if (useDump)
                    WWErrors.ToConsole("R<- " + BitConverter.ToString(buffer, 0, received));
                if (received != length)
                    throw new Exception(ARM.Properties.CommonResource.cShortPacketError);
            }
            catch
            {
                if (!Reopen())
                    throw;
                Read(timeOut, buffer, firstByte, length, useDump);
                reopenCount = Config.Instance.networkReopenCount;

            }
        }
        
        public void ReadOld(uint timeOut, byte[] buffer, byte firstByte, int length, bool useDump)
        {
            try
            {
                if (!Active)
                {
                    udpClient.Close();
                    udpClient = new UdpClient(ipEndPointRead);
                    udpClient.Client.ReceiveTimeout = (int)timeOut;
                }
                else
                {
                    udpClient.Client.ReceiveTimeout = (int)timeOut;
                    if (!this.udpClient.Client.Connected)
                        this.udpClient.Connect(this.ipEndPointWrite);
                };

                byte[] readBuff = udpClient.Receive(ref ipEndPointWrite);
                // Only one datagram is read and its length is not checked against length; the dump
                // still prints length bytes of buffer.
                Array.Copy(readBuff, 0, buffer, 0, Math.Min(readBuff.Length, buffer.Length));

                inTrafic += readBuff.Length;
                if (useDump)
                    WWErrors.ToConsole("R<- " + BitConverter.ToString(buffer, 0, length));
            }
            catch
            {
                if (!Reopen())
                    throw;
                Read(timeOut, buffer, firstByte, length, useDump);
                reopenCount = Config.Instance.networkReopenCount;

            }
        }

        #endregion

        #region Open & Close
        /// <summary>
        /// Opens the channel. The value of Active chooses between client mode (Active is true),
        /// which simply creates a socket aimed at Address:port, and server mode, which binds port
        /// and blocks until a datagram arrives. The whole attempt is repeated up to Repeat times
        /// with a RepeatPause gap between tries; the last failure is rethrown.
        /// </summary>
        public override void Open()
        {
            // A socket that already exists means the port is open, and pseudo-server ports created
            // per meter always have one.
            if (udpClient != null)
                return;
            // Opened is set to false here; RequestCallback sets it back to true, and the wait loop
            // below depends on that handshake.
            this.Opened = false;

            this.dtStart = DateTime.MaxValue;
            Exception ex = null;
            int i = 1;
            do
            {
                try
                {
                    if (!OpenNetworkConnection(pppConnectionName, true, 60000, IdPorts))
                        throw new Exception(ARM.Properties.CommonResource.cPPPError + "\"" + pppConnectionName + "\"");
                    ex = null;

                    if (!Active)
                    {
                        // Loopback or empty means listen on any interface.
                        if (string.IsNullOrEmpty(Address) || Address == "127.0.0.1" || Address.ToLower() == "localhost")
                        {
                            ipEndPointRead = new IPEndPoint(System.Net.IPAddress.Any, this.port);
                            ipEndPointWrite = new IPEndPoint(System.Net.IPAddress.Any, this.port);
                            this.udpClient = new UdpClient(this.port);
                        }else
                        {
                            if (!UseOldUDP) 
                            {
                                ipEndPointRead = new IPEndPoint(System.Net.IPAddress.Parse(this.Address), this.port);
                                ipEndPointWrite = new IPEndPoint(System.Net.IPAddress.Parse(this.Address), this.port);
                            }
                            else
                                ipEndPointRead = new IPEndPoint(System.Net.IPAddress.Any, this.port);
                            this.udpClient = new UdpClient(this.port);

                        };
                        //Опрашиваем пока не получим данные    
                        while (true)
                        {
                            UdpState state = new UdpState();
                            state.EndPoint = ipEndPointRead;
                            state.Client = udpClient;
                            udpClient.BeginReceive(new AsyncCallback(RequestCallback), state);
                            // This wait has no timeout, so Open blocks until some datagram arrives
                            // or the receive fails. RequestCallback sets Opened to true even on
                            // error, and then readData may be null.
                            while (Opened != true)
                                Thread.Sleep(200);
                            if (Opened != true || ipEndPointWrite == null)
                                break;
                            if (readData != null)
                                WWErrors.ToConsole(string.Format("UDP client: {0}:{1}", ipEndPointWrite.Address, ipEndPointWrite.Port));
                            if (UseDump)
                                if (readData != null)
                                    WWErrors.ToConsole("R<- " + BitConverter.ToString(readData, 0, readData.Length));
                            parseData(readData);
                            // Listening goes on while parseData reports more traffic expected
                            // (Astel, push or CoAP packets). Before the next receive, Opened and
                            // readData are reset.
                            if (!waitNextUdp)
                                break;
                            Opened = false;
                            readData = null;
                        }                
                    }
                    else
                    {
                        ipEndPointRead = new IPEndPoint(System.Net.IPAddress.Parse(this.Address), this.port);
                        ipEndPointWrite = new IPEndPoint(System.Net.IPAddress.Parse(this.Address), this.port);
                        this.udpClient = new UdpClient();
                    };
                }
                catch (Exception exc)
                {
                    ex = exc;
                    // Any failure drops the modem state, so the Close path for a modem-bound port
                    // is not taken after a failed open.
                    UdpModem = null;
                };
                if (ex != null)
                {
                    if (i != Repeat)
                    {
                        WWErrors.ToConsole(string.Format(ARM.Properties.CommonResource.logConnectErrorPause, this.RepeatPause / 1000), this);
                        //Ожидаем заданное время
                        DateTime dt = DateTime.Now.AddMilliseconds(this.RepeatPause);
                        while (dt > DateTime.Now)
                            Thread.Sleep(1000);
                        WWErrors.ToConsole(ARM.Properties.CommonResource.logReconectTry + (i + 1).ToString() + "...", this);
                    }
                    else throw ex;
                }
            } while (i++ < this.Repeat && ex != null);
            dtStart = DateTime.Now;

            // After connecting, a CDMA link sends "ACK" plus the number and expects a 3-byte reply
            // within 45 s. "NAK" is followed by a 4-byte error code; otherwise one trailing byte
            // is read and ignored if it is missing.
            if (!string.IsNullOrEmpty(cdmaConnectionNumber))
            {
                try
                {
                    string ACK = "ACK" + cdmaConnectionNumber + "\n";
                    this.Write(2000, 180, Encoding.GetEncoding(Device.CodePage).GetBytes(ACK));
                    byte[] buffer = new byte[3];
                    this.Read(45000, buffer, 3, true);
                    if (Encoding.GetEncoding(Device.CodePage).GetString(buffer) == "NAK")
                    {
                        buffer = new byte[4];
                        this.Read(1000, buffer, 4, true);
                        throw new Exception(ARM.Properties.CommonResource.cErrorCode + Encoding.GetEncoding(Device.CodePage).GetString(buffer));
                    }
                    else
                    {
                        try
                        {
                            buffer = new byte[1];
                            this.Read(1000, buffer, 1, true);
                        }
                        catch { }
                    }
                }
                catch (Exception exc) { throw new Exception(ARM.Properties.CommonResource.cCDMAError + exc); }
            }


        }


        /// <summary>
        /// Completes the receive that Open started. It stores the datagram and the sender as the
        /// reply endpoint, then always sets Opened to true so that Open's wait ends even after an
        /// exception.
        /// </summary>
        void RequestCallback(IAsyncResult ar)
        {
            try
            {
                UdpState s = (UdpState)(ar.AsyncState);
                UdpClient u = s.Client;
                IPEndPoint e = s.EndPoint;

                if (u.Client != null)
                {
                    readData = u.EndReceive(ar, ref e);
                    udpClient = u;
                    ipEndPointWrite = e;

                }
            }
            catch (Exception) { }
            Opened = true;
        }
 
        /// <summary>
        /// Dispatches one pushed packet; it sets waitNextUdp, which tells Open whether to keep
        /// listening after this packet. An unrecognised packet sets it to false, so Open stops its
        /// listen loop on the first packet that is neither an Astel command, a push packet handled
        /// by NIK nor CoAP data.
        /// </summary>
        private void parseData(byte[] data)
        {
            if (data == null)
                return;
            try
            {
                if (AstelModem.isAstelCommand(data))
                {
                    waitNextUdp = true;
                    eAstelCommand ac = AstelModem.GetAstelCommand(data);
                    switch (ac)
                    {
                        case eAstelCommand.REQSYN:
                            {

                                uint serial = AstelModem.GetMeterSerial(data);
                                if (UseDump)
                                    WWErrors.ToConsole("REQSYN m={0}", serial);
                                byte[] rep = AstelModem.CreateAstelCommand(eAstelCommand.REPSYN, serial);
                                this.Write(rep, 0, rep.Length);
                                break;
                            }
                        case eAstelCommand.REQREAD:
                            {
                                uint mSerial = AstelModem.GetMeterSerial(data);
                                if (UseDump)
                                    WWErrors.ToConsole("REQREAD m={0}", mSerial);
                                // A modem with serial zero makes this listener's own internalRead
                                // start asynchronous receives.
                                if (UdpModem == null)
                                    UdpModem = new AstelModem(0);
                                if (udpClients == null)
                                    udpClients = new List<NetworkPortUdp>();
                                else
                                    clearOldUdpClients(60);

                                // Ports are keyed by sender address, sender port and meter serial,
                                // so two meters behind one modem endpoint each get their own port.
                                NetworkPortUdp np1 = udpClients.Find(x => x.ipEndPointWrite.Address.Equals(ipEndPointWrite.Address) && x.ipEndPointWrite.Port == ipEndPointWrite.Port && x.UdpMeterSerial == mSerial);
                                if (np1 == null)
                                {
                                    // The child port shares this listener's socket, so replies
                                    // leave from the listening port. The flag true marks it as an
                                    // Astel port, and Close sends SUCCESS for it.
                                    np1 = new NetworkPortUdp(this.udpClient, this.ipEndPointWrite, mSerial, true);
                                    udpClients.Add(np1);
                                }
                                string err;
                                if (!FuncClass.RunPointBySerial(mSerial, np1, out err))
                                    if (UseDump)
                                        WWErrors.ToConsole("RunPointBySerial: " + err);
                                break;
                            }
                        // Meter payload is handed to the port that polls that meter. It is
                        // dropped, with a log line only, when no REQREAD created such a port
                        // first.
                        case eAstelCommand.DATA:
                            {
                                uint mSerial = AstelModem.GetMeterSerial(data);
                                byte[] meterData = AstelModem.GetMeterData(data);
                                string err;
                                if (!sendDataToUdpPoint(meterData, mSerial, this.ipEndPointWrite, out err))
                                {
                                    if(UseDump)
                                        WWErrors.ToConsole("SendDataToUdpPoint error: " + err);
                                }
                                else
                                {
                                    if (UseDump)
                                        WWErrors.ToConsole(string.Format("Sent data to {0}:{1} m={2}", this.ipEndPointWrite.Address, this.ipEndPointWrite.Port, mSerial));
                                }
                                break;
                            }

                        // INFO is the last packet of an Astel session, so the listen loop ends
                        // after it. The serial follows "Meter serial = " (15 characters) and runs
                        // up to the next space.
                        case eAstelCommand.INFO:
                            {
                                waitNextUdp = false;
                                string s = Encoding.GetEncoding(1251).GetString(data);
                                int start = s.IndexOf("Meter serial = ");
                                // A match at index 0 is ignored, because the check is start > 0.
                                if (start > 0)
                                {
                                    start += 15;
                                    int end = s.IndexOf(' ', start);
                                    if (end > start)
                                    {
                                        int mSerial;
                                        if (int.TryParse(s.Substring(start, end - start).Trim(), out mSerial))
                                        {
                                            WriteToMeterParam(mSerial, "AP_AstelInfo", s);
                                        }
                                    }
                                }
                                break;
                            }
                    }
                    return;
                }
#if !NO_NIK
                if (NIK.ReceivingPushData(data))
                {
                    waitNextUdp = true;
                    return;
                }
#endif
                uint mS;
                CoAP.Message message;
                // IsCoAPData also writes waitNextUdp, but the flag is then set to true or false
                // below, which overrides it.
                if(OMNIA_DLMS.IsCoAPData(data, ipEndPointWrite, out mS, out waitNextUdp, out message))
                {
                    waitNextUdp = true;
                    if (mS == 0)
                        return;
                    if (UseDump)
                        WWErrors.ToConsole(string.Format("Get CoAP for m={0}", mS));
                    if (udpClients == null)
                        udpClients = new List<NetworkPortUdp>();
                    else
                        clearOldUdpClients(60);


                    NetworkPortUdp np = udpClients.Find(x => x.ipEndPointWrite.Address.Equals(ipEndPointWrite.Address) && x.ipEndPointWrite.Port == ipEndPointWrite.Port && x.UdpMeterSerial == mS);
                    string err;
                    // Polling starts only when a port is first created; later CoAP packets from
                    // the same meter are just handed to the existing port.
                    if (np == null)
                    {
                        np = new NetworkPortUdp(this.udpClient, this.ipEndPointWrite, mS);
                        udpClients.Add(np);
                        if (!FuncClass.RunPointBySerial(mS, np, out err))
                            if (UseDump)
                                WWErrors.ToConsole("RunPointBySerial: " + err);
                    }

                    // The whole CoAP datagram is forwarded, not only a payload.
                    if (!sendDataToUdpPoint(data, mS, this.ipEndPointWrite, out err))
                    {
                        if (UseDump)
                            WWErrors.ToConsole("SendDataToUdpPoint error: " + err);
                    }
                    else
                    {
                        if (UseDump)
                            WWErrors.ToConsole(string.Format("Sent data to {0}:{1} m={2}", this.ipEndPointWrite.Address, this.ipEndPointWrite.Port, mS));
                    }

                }
                else
                {
                    waitNextUdp = false;
                }
                return;
            }
            catch (Exception e)
            {
                if (UseDump)
                    WWErrors.ToConsole("parseData exception: " + e.Message);
                return;
            }
        }

        /// <summary>
        /// Stores a text parameter for the current meter with this serial. Returns true when it was
        /// inserted, updated or already equal; returns false when no meter is found or on any
        /// error.
        /// </summary>
        private bool WriteToMeterParam(int mSerial, string paramName, string paramVal)
        {
            try
            {
                object idN = SQLQuery.SelectScalar(string.Format("select idnode from t_conftree where typedenom='METER' and objref in (select idschet from t_schet where serial={0} and dt_end is null)", mSerial), DBToolKit.sqlConn);
                if (idN != null && !(idN is DBNull))
                {

                    string ss;
                    object val = SQLQuery.SelectScalar(string.Format("select * from t_nodeparam where idnode={0} and paramdenom='{1}'", idN, paramName), DBToolKit.sqlConn);


                    if (val == null || val is DBNull)
                    {
                        ss = string.Format("insert into t_nodeparam (idnode, paramdenom, paramval, dateval) values({0},'{1}','{2}',{3})", idN, paramName,
                            paramVal.Replace("'", "''").Replace("\r", " "),
                            MainVar.DateToDateTimeFormat(DateTime.Now));
                    }
                    else
                    {
                        // Carriage returns become spaces before the comparison, so equal text with
                        // different line endings causes no update.
                        paramVal = paramVal.Replace("\r", " ");
                        if (val.ToString() == paramVal)
                            return true;
                        ss = string.Format("update t_nodeparam set paramval='{0}',dateval={1} where idnode={2} and paramdenom='{3}'",
                            paramVal.Replace("'", "''").Replace("\r", " "),
                            MainVar.DateToDateTimeFormat(DateTime.Now), idN, paramName);
                    }
                    SQLQuery.ExecNonQuery(ss, DBToolKit.sqlConn);
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }
        /// <summary>
        /// A port bound to a modem sends SUCCESS only after data was marked successful, then
        /// returns without closing the socket shared with the listener. Every path still releases
        /// the PPP link (unless HoldGprs is set) and clears udpClient.
        /// </summary>
        public override void Close()
        {
            try
            {
                if (useAstelModem && UdpModem != null && DataSuccess)
                {
                    try
                    {
                        byte[] ba = AstelModem.CreateAstelCommand(eAstelCommand.SUCCESS, UdpModem.MeterSerial);
                        this.Write(ba, 0, ba.Length);
                    }
                    catch
                    {
                    }
                }
                if (UdpModem != null && psevdoServer)
                    return;
                udpClient.Client.Shutdown(SocketShutdown.Both);
                udpClient.Client.Close();
                udpClient.Close();
            }
            catch { }
            if (!HoldGprs)
                OpenNetworkConnection(pppConnectionName, false, 5000, IdPorts);
            duration = DateTime.Now - dtStart;
            // dtStart is MaxValue while an open has not finished, which makes the difference
            // negative, so it is clamped to zero.
            if (duration.Ticks < 0)
                duration = new TimeSpan(0);
            udpClient = null;
        }
    }
    #endregion
}
