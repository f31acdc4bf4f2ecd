/*
 * Carries a device exchange over TCP, either as a client connecting to Address:Number or, when
 * Active is false, as a listener that waits for one incoming connection on that port. The
 * constructor takes the address, port and option flags from a database row. Open sets up the
 * socket, optionally after a PPP dial-up, a ping check or a pool queue wait, and can finish with a
 * CDMA handshake; the Write and Read overloads then share the single NetworkStream ns. With the
 * Iskra header option, writes prepend a 3-byte header and the Iskra-aware reads share
 * IskraNeedReadHead and IskraNeedToRead, so a frame's remaining length carries over from one read
 * call to the next. A failed write triggers Reopen, which spends reopenCount on Close-then-Open
 * cycles.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using QualeTo;

namespace ARM
{
    public class NetworkPort : Port
    {
        /// <summary>
        /// Line feed that ends the CDMA command sent by Open.
        /// </summary>
        private const char LF = (char)10;
        
        /// <summary>
        /// Live connection, or null when closed. Open returns early while it is set, and in
        /// listener mode HandleAsyncConnection fills it on another thread while Open polls it.
        /// </summary>
        private TcpClient netConnect;
        /// <summary>
        /// Used only when Active is false; it is stopped after the first accepted client or when an
        /// open attempt fails.
        /// </summary>
        private TcpListener netListener;
        /// <summary>
        /// Stream of netConnect, set in Open; every Read and Write overload goes through it, so
        /// they need a prior successful Open.
        /// </summary>
        private NetworkStream ns;
        /// <summary>
        /// Taken from the token after 'ppp' in ModemStr and passed to OpenNetworkConnection to dial
        /// on Open and hang up on Close.
        /// </summary>
        private readonly string pppConnectionName;
        private readonly string cdmaConnectionNumber;
        public string Address { get; set; }
        public override string Name { get { return Address + ":" + Number.ToString(); }
                                        set { Address = value.Split(':')[0]; Number = long.Parse(value.Split(':')[1]); }
        }
        public TcpClient tcpClient
        {
            get { return netConnect; }
        }
        /// <summary>
        /// When true, Write prepends a 3-byte header and the framed reads strip headers from
        /// incoming data.
        /// </summary>
        public bool UseIskraHead;
        /// <summary>
        /// True when the next incoming bytes are a header rather than payload. Reads clear it after
        /// taking a header and set it again once that frame's payload is used up.
        /// </summary>
        internal bool IskraNeedReadHead;
        /// <summary>
        /// Payload bytes still left in the current incoming frame, taken from header byte 2; it is
        /// one byte wide, so a frame carries at most 255.
        /// </summary>
        byte IskraNeedToRead;
        /// <summary>
        /// When false, Close also hangs up the PPP connection.
        /// </summary>
        public bool HoldGprs { get; set; }
        public bool IsTcp2Com;

        public bool UsePing;
        /// <summary>
        /// Attempt count and per-attempt timeout in ms for CheckPing before a direct client
        /// connect; 'ping;count;timeout' in ModemStr overrides them.
        /// </summary>
        public int PingCount = 10;
        public int PingTimeout = 5000;
        /// <summary>
        /// Reconnect budget that Reopen decrements; it is reset to the configured
        /// networkReopenCount after a write succeeds on retry.
        /// </summary>
        private int reopenCount;
        /// <summary>
        /// Pause in ms between polls while no data is available.
        /// </summary>
        public int SleepInRead = 200;

       /// <summary>
       /// Reads the port number, address and last connection time from the row. A port number that
       /// fails to parse becomes 0, and a negative one is also copied to PoolNumber.
       /// </summary>
       public NetworkPort(IDataReader myRead)
            :base(myRead)
        {
            int vl = 0;
            Int32.TryParse(myRead["ipport"].ToString(), out vl);
            Number = vl;
            Address = myRead["ipadres"].ToString();
            reopenCount = Config.Instance.networkReopenCount;

            LastConnection = (DateTime)myRead["lastconn"];
            if (Number < 0)
            {
                PoolNumber = Number;
            }

            string modemString = myRead["ModemStr"].ToString();
            if (!(string.IsNullOrEmpty(modemString)))
            {
                // Options are separated by spaces or colons, so 'ppp:MyLink iskrahead ping;3;2000'
                // yields the tokens 'ppp', 'MyLink', 'iskrahead' and 'ping;3;2000'. Matching uses
                // the lowercased token, but the ppp and cdma values come from the original token.
                string[] values = modemString.Split(new char[] { ' ', ':' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < values.Length; i++)
                {
                    string param = values[i].ToLower();
                    if (param == "ppp")
                    {
                        // Consumes the next token as the connection name, so the loop skips over
                        // it.
                        pppConnectionName = values[++i];
                    }
                    else if (param.Contains("@cdma"))
                        cdmaConnectionNumber = values[i].Substring(5).Trim();
                    else if (param == "iskrahead")
                    {
                        UseIskraHead = true;
                        IskraNeedReadHead = true;
                    }
                    else if (param == "tcpcom")
                    {
                        IsTcp2Com = true;
                    }
                    else if(param=="ping" || param.StartsWith("ping;"))
                    {
                        UsePing = true;

                        if (param.StartsWith("ping;"))
                        {
                            // 'ping;3;2000' gives PingCount 3 and PingTimeout 2000; 'ping;3'
                            // changes only the count.
                            string[] s = param.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                            if ((s != null) && (s.Length >= 2))
                                Int32.TryParse(s[1], out PingCount);
                            if ((s != null) && (s.Length > 2))
                                Int32.TryParse(s[2], out PingTimeout);
                        }
                        
                    }
                    else if (param == "noecho")
                    {
                        // Turns off both echo flags of the base port; the 'echo' option turns both
                        // on.
                        UseEcho = false;
                        NeedCheckEcho = false;
                    }
                    else if (param == "echo")
                    {
                        UseEcho = true;
                        NeedCheckEcho = true;
                    }
                  
                }
            }
            HoldGprs = false;
        }

        public override string ToString()
        {
            // Active selects the client label; otherwise the port is shown with the server label.
            if (Active)
                return ARM.Properties.CommonResource.cTcpClient + " [" + Name + "]";
            else
                return ARM.Properties.CommonResource.cTcpServer + " [" + Name + "]";
        }

        /// <summary>
        /// Lets a caller replace the reconnect budget that Write spends through Reopen.
        /// </summary>
        public void SetReopenCount(int cnt)
        {
            reopenCount = cnt;
        }
        public override int Write(byte[] buffer, int offset, int len)

        { 
            // The inner Write sends from index 0, so a non-zero offset is first copied out into a
            // new array of len bytes. With offset 0 the caller's own array is passed on and may be
            // changed in place by the HP code 42 step.
            byte[] data = buffer;
            if (offset != 0)
            {
                data = new byte[len];
                Array.Copy(buffer, offset, data, 0, len);
            }
            // Uses the port's default write timeout and writeDelay as the half-duplex pause. It
            // reports len as written because failures surface as exceptions.
            Write(UseDump, writeTm, writeDelay, data, len);
            return len;
        }

        public override void Write(uint timeOut, uint halfDuplex, params byte[] buffer)
        {
            Write(UseDump, timeOut, halfDuplex, buffer);
        }

        public override void Write(bool useDump, uint timeOut, uint halfDuplex, params byte[] buffer)
        {
            Write(useDump, timeOut, halfDuplex, buffer, buffer.Length);
        }
      
        /// <summary>
        /// Core send: pauses halfDuplex ms, sends, reads back the echo, then pauses half as long,
        /// for example 180 ms before and 90 ms after. Only the first len bytes of buffer are sent.
        /// </summary>
        public void Write(bool useDump, uint timeOut, uint halfDuplex, byte[] buffer, int len)
        {
            // Saved before the HP code 42 change so that the retry in the catch block can restore
            // it.
            byte origSecond = buffer.Length > 1 ? buffer[1] : (byte)0;
            try
            {
                System.Threading.Thread.Sleep((int)halfDuplex);
                if (useDump)
                    WWErrors.ToConsole("S-> " + BitConverter.ToString(buffer, 0, len));
                // Changes the second byte in place by one: 0x10 becomes 0x11, and 0xFF becomes
                // 0xFE so that it never wraps to 0.
                if (HPCode == 42)
                {
                    if (buffer.Length > 1)
                        if (buffer[1] < 255)
                            buffer[1]++;
                        else
                            buffer[1]--;
                }
                // The call's timeout applies only to this send; writeTm is restored right after
                // it.
                ns.WriteTimeout = (int)timeOut;
                if (UseIskraHead)
                {
                    // The frame is 03 00 len followed by the payload, so a 5-byte payload goes out
                    // as 03 00 05 plus those 5 bytes; len is cast to one byte.
                    byte[] newBuffer = new byte[len + 3];
                    Array.Copy(buffer, 0, newBuffer, 3, len);
                    newBuffer[0] = 3;
                    newBuffer[1] = 0;
                    newBuffer[2] = (byte)len;
                    ns.Write(newBuffer, 0, newBuffer.Length);
                }
                else
                {
                    ns.Write(buffer, 0, len );
                }
                ns.WriteTimeout = (int)writeTm;
                // ReadEcho receives the payload length, not the length with the header.
                ReadEcho(len,useDump);
                System.Threading.Thread.Sleep((int)halfDuplex / 2);
                // Counts payload bytes only, without the Iskra header.
                outTrafic = outTrafic + len;
            }
            catch (Exception ex)
            {
                if (useDump)
                    WWErrors.ToConsole(ex.ToString());
                // Reopen returns false once reopenCount is used up or the reconnect fails, and the
                // original exception then propagates.
                if (!Reopen())
                    throw;
                // Retries the same buffer after a reconnect; with HP code 42 the second byte is
                // first restored so it is altered only once.
                if ((HPCode == 42) && (buffer.Length > 1))
                    buffer[1] = origSecond;
                // The recursive call can fail and reopen again, so a chain of failures stops after
                // reopenCount reconnects. Only a successful retry resets the budget.
                Write(useDump, timeOut, halfDuplex, buffer, len);
                reopenCount = Config.Instance.networkReopenCount;
            }


        }

        /// <summary>
        /// Allocates the result, fills it through the read that checks firstByte, and adds length
        /// to inTrafic.
        /// </summary>
        public override byte[] Read(uint timeOut, byte firstByte, int length)
        {
            byte[] buf = new byte[length];
            try
            {
                Read(timeOut, buf, firstByte, length);
                inTrafic = inTrafic + length;
            }
            catch
            {
                throw;
            }
            return (buf);
        }

        public override void Read(uint timeOut, byte[] buffer, int count)
        {
            Read(timeOut, buffer, count, UseDump);
        }

        /// <summary>
        /// Collects exactly count bytes before timeOut ms pass, polling DataAvailable and sleeping
        /// SleepInRead between empty polls. It throws when nothing arrived, when fewer than count
        /// arrived, and when more did.
        /// </summary>
        public override void Read(uint timeOut, byte[] buffer, int count, bool useDump)
        {
            int recvLen = 0;
            // The first read asks for 1 byte and later reads ask for the remainder, so count 10
            // reads 1 byte and then up to 9.
            int needLen = 1;
            DateTime readTime = DateTime.Now;


          
            ns.ReadTimeout = (int) timeOut;
            try
            {
                while ((recvLen < count) && ((DateTime.Now - readTime).TotalMilliseconds < timeOut))
                {
                    int rLen = -1;
                    try
                    {
                        if (ns.CanRead && ns.DataAvailable)
                        {

                            if (UseIskraHead)
                            {
                                // Works on copies so that rLen comes out as the number of bytes
                                // this pass added, even when the pass ends early.
                                int reqTempLength = needLen;
                                int recvTempLength = recvLen;
                                do
                                {
                                    if (IskraNeedReadHead)
                                    {
                                        byte[] Head = new byte[3];
                                        ns.Read(Head, 0, 3);
                                        IskraNeedReadHead = false;
                                        IskraNeedToRead = Head[2];
                                    }
                                    // Reads no more than is left in the current frame, so a header
                                    // is never taken as payload. With 9 bytes wanted and 4 left in
                                    // the frame, it reads 4, and the next iteration reads a new
                                    // header.
                                    int cnt = reqTempLength < IskraNeedToRead ? reqTempLength : IskraNeedToRead;
                                    int rd = ns.Read(buffer, recvTempLength, cnt);
                                    IskraNeedToRead -= (byte)rd;
                                    if (IskraNeedToRead == 0)
                                    {
                                        IskraNeedReadHead = true;
                                    }
                                    reqTempLength -= rd;
                                    recvTempLength += rd;
                                } while ((reqTempLength > 0) && (((DateTime.Now - readTime).TotalMilliseconds < timeOut)));
                                rLen = recvTempLength - recvLen;
                            }
                            else
                            {
                                    rLen = ns.Read(buffer, recvLen, needLen);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any read error counts as no data. The loop retries after timeOut/100 ms,
                        // for example 30 ms for a 3000 ms timeout, until the deadline.
                        rLen = 0;
                        System.Threading.Thread.Sleep((int)timeOut/100);
                    }
                    if (rLen > 0)
                    {
                        recvLen += rLen;
                        needLen = count - recvLen;
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(SleepInRead);
                    }
                }

                // Zero bytes is reported as a timeout with the start and end times; partial or
                // excess data get their own messages.
                if (recvLen == 0)
                    throw new Exception(ARM.Properties.CommonResource.cZeroBytesError + timeOut.ToString() + 
                        " timeBegin=" + readTime.ToShortTimeString() + " now=" +  DateTime.Now.ToShortTimeString());
                if (recvLen < count) throw new Exception(ARM.Properties.CommonResource.cShortPacketError);
                if (recvLen > count) throw new Exception(ARM.Properties.CommonResource.cLongPacketError);
                inTrafic = inTrafic + recvLen;
            }
            catch
            {
                throw;
            }

            if (useDump)
                WWErrors.ToConsole("R<- " + BitConverter.ToString(buffer, 0, count));
        }



        /// <summary>
        /// The post-decrement means a budget of 2 allows two reconnects: 2 and 1 pass the test and
        /// 0 stops. Each attempt is a full Close then Open, so the PPP link and the pool entry are
        /// released and taken again. Any error yields false.
        /// </summary>
        public bool Reopen()
        {
            try
            {
                if (reopenCount-- <= 0)
                    return false;
                WWErrors.ToConsole(ARM.Properties.CommonResource.logReconectTry, UseDump);
                Close();
                Open();
                WWErrors.ToConsole(ARM.Properties.CommonResource.logReconectSuccess, UseDump);
                return true;
            }
            catch (Exception ex)
            {
            }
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
        /// Reads text byte by byte until timeOut ms pass, a line feed arrives with nothing more
        /// pending, or a zero byte arrives. CR and LF are kept only when allChars is true, and each
        /// byte becomes one char by its numeric value, not through an encoding.
        /// </summary>
        public override string Read(bool useDump, uint timeOut, bool allChars, int charTimeOut)
        {
            string res = "";
            int rd = 0;
            int len = 0;
            DateTime readTime = DateTime.Now;
            try
            {
                ns.ReadTimeout = (int) timeOut;
                while ((DateTime.Now - readTime).TotalMilliseconds < timeOut)
                {
                    if (ns.DataAvailable)
                    {
                        if (UseIskraHead)
                        {
                            if (IskraNeedReadHead)
                            {
                                byte[] Head = new byte[3];
                                ns.Read(Head, 0, 3);
                                IskraNeedReadHead = false;
                                IskraNeedToRead = Head[2];
                            }
                            rd = ns.ReadByte();
                            IskraNeedToRead --;
                            if (IskraNeedToRead == 0)
                                IskraNeedReadHead = true;
                        }
                        else
                        {
                            rd = ns.ReadByte();
                        }
                        if (rd >= 0)
                        {
                            len++;
                            if(allChars || (((rd != (int)'\r') && (rd != (int)'\n'))))
                            res = res + (char)rd;
                            // A line feed ends the read only when the stream is idle, so several
                            // lines that are already buffered are read together.
                            if ((rd == (int)'\n') && (!ns.DataAvailable)) break;
                        }
                        // A zero byte ends the read right after being appended, because len is at
                        // least 1 whenever a byte was just read.
                        if ((len != 0) && (rd == 0)) 
                        break;
                    }
                    else
                        System.Threading.Thread.Sleep(SleepInRead);
                }
                // Input made only of CR and LF also counts as empty and throws when allChars is
                // false.
                if (res.Length == 0)
                    throw new Exception(ARM.Properties.CommonResource.cZeroBytesError + timeOut.ToString());

                // Adds the kept characters, so dropped CR and LF are not counted.
                inTrafic = inTrafic + res.Length;
                if (useDump)
                    WWErrors.ToConsole("R<- " + res);
                return res;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Works like the previous overload but also stops right after reading a byte equal to
        /// lastByte. That byte stays in the result unless it is CR or LF and allChars is false.
        /// </summary>
        public override string Read(bool useDump, uint timeOut, bool allChars, int charTimeOut, byte lastByte)
        {
            string res = "";
            int rd = 0;
            int len = 0;
            DateTime readTime = DateTime.Now;
            try
            {
                ns.ReadTimeout = (int)timeOut;
                while ((rd != lastByte) && ((DateTime.Now - readTime).TotalMilliseconds < timeOut))
                {
                    if (ns.DataAvailable)
                    {
                        if (UseIskraHead)
                        {
                            if (IskraNeedReadHead)
                            {
                                byte[] Head = new byte[3];
                                ns.Read(Head, 0, 3);
                                IskraNeedReadHead = false;
                                IskraNeedToRead = Head[2];
                            }
                            rd = ns.ReadByte();
                            IskraNeedToRead--;
                            if (IskraNeedToRead == 0)
                                IskraNeedReadHead = true;
                        }
                        else
                        {
                            rd = ns.ReadByte();
                        }
                        if (rd >= 0)
                        {
                            len ++;
                            if (allChars || (((rd != (int)'\r') && (rd != (int)'\n'))))
                                res = res + (char)rd;
                            if ((rd == (int)'\n') && (!ns.DataAvailable)) break;
                        }
                        if ((len != 0) && (rd == 0))
                            break;
                    }
                    else
                        System.Threading.Thread.Sleep(SleepInRead);
                }
                if (res.Length == 0)
                    throw new Exception(ARM.Properties.CommonResource.cZeroBytesError + timeOut.ToString());

                inTrafic = inTrafic + res.Length;
                if (useDump)
                    WWErrors.ToConsole("R<- " + res);
                return res;
            }
            catch
            {
                throw;
            }
        }

        public override void Read(uint timeOut, byte[] buffer, byte firstByte, int length)
        {
            Read(timeOut, buffer, firstByte, length, UseDump);
        }
        
        /// <summary>
        /// Fills buffer with length bytes that begin with firstByte. Until buffer[0] matches, the
        /// bytes read are not counted and the next read lands at index 0 again, so leading bytes
        /// are skipped one at a time. With firstByte 0x68 and incoming 00 68 01, the 00 is
        /// overwritten and the frame starts at 68.
        /// </summary>
        public override void Read(uint timeOut, byte[] buffer, byte firstByte, int length, bool useDump)
        {
            try
            {
                int recvLen = 0;
                int needLen = 1;
                
                DateTime readTime = DateTime.Now;
              
               // Set false on the first accepted byte; a partly filled buffer is then a short
               // packet, not a timeout.
               bool readTimeout = true;

                ns.ReadTimeout = (int) timeOut;
                while ((recvLen < length) && ((DateTime.Now - readTime).TotalMilliseconds < timeOut))
                {
                    int rLen = -1;
                    if (ns.CanRead && ns.DataAvailable)
                    {
                        try
                        {
                            if (UseIskraHead)
                            {
                                int reqTempLength = needLen;
                                int recvTempLength = recvLen;
                                do
                                {
                                    if (IskraNeedReadHead)
                                    {
                                        byte[] Head = new byte[3];
                                        ns.Read(Head, 0, 3);
                                        IskraNeedReadHead = false;
                                        IskraNeedToRead = Head[2];
                                    }
                                    int cnt = reqTempLength < IskraNeedToRead ? reqTempLength : IskraNeedToRead;
                                    int rd = ns.Read(buffer, recvTempLength, cnt);
                                    IskraNeedToRead -= (byte)rd;
                                    if (IskraNeedToRead == 0)
                                    {
                                        IskraNeedReadHead = true;
                                    }
                                    reqTempLength -= rd;
                                    recvTempLength += rd;
                                } while ((reqTempLength > 0) && (((DateTime.Now - readTime).TotalMilliseconds < timeOut)));
                                rLen = recvTempLength - recvLen;
                            }
                            else
                            {
                                rLen = ns.Read(buffer, recvLen, needLen);
                            }
                        }
                        catch (Exception ex)
                        {
                            rLen = 0;
                            System.Threading.Thread.Sleep((int)timeOut / 100);
                        }
                        // Only the frame's first byte is checked; once it matches, later reads
                        // append at recvLen.
                        if ((rLen > 0) && (buffer[0] == firstByte))
                        {
                            recvLen += rLen;
                            needLen = length - recvLen;
                            readTimeout = false;
                        }
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(SleepInRead);
                    }
                }
                // Counts the requested length, whether or not all of it arrived.
                inTrafic = inTrafic + length;
                if (useDump && !readTimeout)
                    WWErrors.ToConsole("R<- " + BitConverter.ToString(buffer, 0, recvLen));

                // A timeout means no byte with the right first value arrived; a frame that started
                // but did not finish is reported as a short packet.
                if (readTimeout)
                    throw new Exception(ARM.Properties.CommonResource.cReadTimeoutError + " timeOut=" + timeOut.ToString());
                if (recvLen < length) throw new Exception(ARM.Properties.CommonResource.cShortPacketError);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns whatever the peer sent in one burst. It blocks up to timeOut ms for one byte,
        /// then keeps reading single bytes while DataAvailable reports more. A closed stream yields
        /// an empty array, and more than 4096 bytes throws.
        /// </summary>
        public override byte[] Read(uint timeOut, bool useDump)
        {

            List<byte> rec = new List<byte>();

            byte[] buf = new byte[1];
            // Reads the stream directly; the first byte is waited for up to timeOut.
            ns.ReadTimeout = (int)timeOut;
            if (ns.Read(buf, 0, 1)>0)
            {
                rec.Add(buf[0]);
                while (ns.CanRead && ns.DataAvailable)
                {
                    ns.Read(buf, 0, 1);
                    rec.Add(buf[0]);
                    if (rec.Count > 4096)
                        throw new Exception("Big data read...");
                }
            }

            if (useDump)
                WWErrors.ToConsole("R<- " + BitConverter.ToString(rec.ToArray(), 0, rec.Count));
            return (rec.ToArray());
        }

        /// <summary>
        /// Tries to connect up to Repeat times, pausing RepeatPause ms between attempts and
        /// rethrowing the error on the final one. With Repeat 3, attempts 1 and 2 pause and a
        /// failed attempt 3 throws.
        /// </summary>
        public override void Open()
        {
            // An existing connection is kept; Close sets netConnect to null so that the next Open
            // reconnects.
            if (netConnect != null) return;

            // Stays at MaxValue until the open succeeds, so a Close after a failed open computes a
            // negative duration, which Close clamps to zero.
            dtStart = DateTime.MaxValue;

            Exception exp = null;

            int curRepeat = 1;

            do
            {
                exp = null;
                try
                {

                    // Dials the PPP link first, waiting up to 60000 ms; a false result aborts this
                    // attempt.
                    if (!OpenNetworkConnection(pppConnectionName, true, 60000, IdPorts))
                    {
                        throw new Exception(ARM.Properties.CommonResource.cPPPError + pppConnectionName + "\"");
                    }

                    exp = null;

                    if (!Active)
                    {
                        IPAddress addr;

                        // Empty, loopback or unparseable addresses listen on every interface; only
                        // a parseable address other than these binds to that address.
                        if (string.IsNullOrEmpty(Address) || (Address == "127.0.0.1") || (Address.ToLower() == "localhost"))
                            addr = IPAddress.Any;
                        else if (!IPAddress.TryParse(Address, out addr))
                            addr = IPAddress.Any;

                        netListener = new TcpListener(addr, (int)Number);
                        netListener.Start();
                        // The accept callback runs on another thread. The loop below polls
                        // netConnect every second with no deadline, so Open blocks until a client
                        // connects.
                        netListener.BeginAcceptTcpClient(new AsyncCallback(HandleAsyncConnection), netListener);
                        while (netConnect == null)
                            System.Threading.Thread.Sleep(1000);

                        Address = netConnect.Client.RemoteEndPoint.ToString().Remove(netConnect.Client.RemoteEndPoint.ToString().IndexOf(':'));

                    }
                    else
                    {
                        if (UsePool)
                        {
                            // Waits in the pool queue and connects, and throws when no connection
                            // was made.
                            OpenWithPool();
                        }
                        else
                        {
                            // A ping failure throws before any TCP connect is tried and counts as
                            // a failed attempt of the repeat loop.
                            if (UsePing)
                                CheckPing(Address, UseDump, PingCount, PingTimeout);
                            netConnect = new TcpClient(Address, (int)Number);
                        }
                    }
                    // The buffer sizes of 1 and the read and write timeouts apply in every mode;
                    // ns is taken only after netConnect exists.
                    netConnect.ReceiveBufferSize = 1;
                    netConnect.SendBufferSize = 1;
                    netConnect.ReceiveTimeout = (int) readTm;
                    netConnect.SendTimeout = (int)writeTm;
                    ns = netConnect.GetStream();

                    ns.ReadTimeout = (int)readTm;
                    ns.WriteTimeout = (int)writeTm;
                }
                catch (Exception e)
                {
                    exp = e;
                    // Stops the listener so the port is free for the next attempt; a pending
                    // accept then ends with ObjectDisposedException in the callback.
                    if (netListener != null)
                        netListener.Stop();
                }

                if (exp != null)
                {
                    if (curRepeat != Repeat)
                    {
                        WWErrors.ToConsole(string.Format(ARM.Properties.CommonResource.logConnectErrorPause, RepeatPause / 1000), this);
                        
                        // Waits in steps of 1 s until RepeatPause ms have passed.
                        DateTime dtStop = DateTime.Now.AddMilliseconds(RepeatPause);

                        while (dtStop > DateTime.Now)
                        {
                            Thread.Sleep(1000);
                        }
                        WWErrors.ToConsole(ARM.Properties.CommonResource.logReconectTry + (curRepeat + 1).ToString() + "...", this);
                    }
                else 
                   throw exp;
                }
            }
            while (curRepeat++ < Repeat && exp != null);
            dtStart = DateTime.Now;

            // CDMA handshake: sends 'ACK' plus the configured number and LF with a 2000 ms timeout
            // and a 180 ms half-duplex pause. It then waits up to 45 s for a 3-byte reply decoded
            // with the device code page.
            if (!string.IsNullOrEmpty(cdmaConnectionNumber))
            {
                try
                {
                    string command = "ACK" + cdmaConnectionNumber + LF;

                    Write(2000, 180, Encoding.GetEncoding(Device.CodePage).GetBytes(command));
                    byte[] actCon = new byte[3];
                    Read((45000), actCon, 3, true);

                    // On 'NAK' the next 4 bytes are read as an error code and raised. Any other
                    // reply is followed by one more byte read for up to 1 s, and a missing byte is
                    // ignored.
                    if (Encoding.GetEncoding(Device.CodePage).GetString(actCon) == "NAK")
                    {
                        actCon = new byte[4];
                        Read(1000, actCon, 4, true);
                        throw new Exception(ARM.Properties.CommonResource.cErrorCode + Encoding.GetEncoding(Device.CodePage).GetString(actCon));
                    }
                    else
                    {
                        try
                        {
                            actCon = new byte[1];
                            Read(1000, actCon, 1, true);
                        }
                        catch
                        {
                        }
                    }
                }
                catch (Exception ex) 
                {
                    // Every handshake error, including the NAK code, is wrapped in a CDMA error,
                    // while the TCP connection is left open.
                    throw new Exception(ARM.Properties.CommonResource.cCDMAError + ex);                  
                }
          
            }

        }

        /// <summary>
        /// Returns true only for IPStatus.Success; PingException gives false, and the Ping is
        /// disposed either way.
        /// </summary>
        public static bool PingHost(string nameOrAddress, int timeout = 5000)
        {
            bool pingable = false;
            Ping pinger = null;

            try
            {
                pinger = new Ping();
                PingReply reply = pinger.Send(nameOrAddress, timeout);
                pingable = reply.Status == IPStatus.Success;
            }
            catch (PingException)
            
            {
                // Discard PingExceptions and return false;
            }
            finally
            {
                if (pinger != null)
                {
                    pinger.Dispose();
                }
            }
            return pingable;
        }

        /// <summary>
        /// Pings up to maxCnt times, 30 ms apart, and throws when none succeed. With the defaults
        /// the worst case is about 10 × (5000 + 30) ms, roughly 50 s. Failed attempts are logged
        /// only when useDump is set.
        /// </summary>
        public static void CheckPing(string pingAddr,  bool useDump,  int maxCnt = 10, int timeout = 5000)
        {
            int j = 0; ;
            while (j < maxCnt)
            {
                if (PingHost(pingAddr, timeout))
                {
                    WWErrors.ToConsole("Ping {0} is ok ", pingAddr);
                    break; ;
                }
                else
                {
                    j++;
                    if (useDump)
                        WWErrors.ToConsole(string.Format("Try {0}: ping {1} failed ", j, pingAddr));
                    System.Threading.Thread.Sleep(30);
                }
            }
            if (j >= maxCnt)
            {
                throw new Exception("No ping " + pingAddr);
            }
        }

        /// <summary>
        /// Accepts a single client: the listener is stopped right after, and setting netConnect
        /// releases the polling loop in Open. ObjectDisposedException arises when the listener was
        /// stopped before a client came, and it is ignored.
        /// </summary>
        private void HandleAsyncConnection(IAsyncResult res)
        {
            try
            {
                netConnect = netListener.EndAcceptTcpClient(res);
                netListener.Stop();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// Repeats the queue-and-connect step until NetWaitOpenTime seconds have passed. A busy
        /// port sleeps NetReopenTimeout seconds before the next check, and only the first busy
        /// check sends a notice and logs. A connect error is logged and retried at once, without a
        /// pause.
        /// </summary>
        private void OpenWithPool()
        {
            try
            {
                bool firstCheck = true;

                int tryes = 1;
                
                DateTime waitStart = DateTime.Now;
                do
                {
                    // Registers this port with the pool controller on every pass before asking
                    // whether it is busy.
                    PoolController.PoolPort(this);
                    try // Блокирует порт. 
                    {
                        if (PoolController.QueryPortBusy(this))
                        {
                            if (firstCheck)
                            {
                                WWErrors.SendState(WWErrors.WM_USER_WAITPORT, IdPorts);
                                WWErrors.ToConsole(MainVar.ToLang(Config.Instance.activeLanguage, "Мережевий порт зайнятий", "The network port is busy", "Сетевой порт занят"));
                            }
                           System.Threading.Thread.Sleep(Config.Instance.NetReopenTimeout * 1000);
                           continue;
                        }
                        WWErrors.ToConsole(ARM.Properties.CommonResource.logComportOpen.TrimEnd() + " " + this);

                        netConnect = new TcpClient(Address, (int)Number);
                        // Marks success. A busy port skips this through continue and a failed
                        // connect leaves tryes at 1, so only a success breaks out of the loop.
                        tryes = 0;
                    }
                    catch (ThreadAbortException)
                    {
                        throw;
                    }
                    catch (Exception exp)
                    {
                        WWErrors.ToConsole(MainVar.ToLang(Config.Instance.activeLanguage, "Помилка відкритття", "Open error", "Ошибка открытия"), exp);
                    }
                    finally
                    {
                        firstCheck = false;
                    }
                    if (tryes != 1) break;
                } while ((DateTime.Now - waitStart).TotalSeconds < Config.Instance.NetWaitOpenTime);

                if (netConnect == null) throw new Exception(MainVar.ToLang(Config.Instance.activeLanguage, "Підключення до мережі не було відкрито", "Network connection was not open", "Сетевое подключение не было открыто"));

                dtStart = DateTime.Now;

                WWErrors.SendState(WWErrors.WM_USER_STARTPORT, IdPorts);
            }
            catch (Exception)
            {
                // Any failure, including the final 'not open' error, takes the port out of the
                // pool queue before rethrowing.
                PoolController.RemovePortFromQuery(this);
                throw;
            }
        }

        /// <summary>
        /// Tears down the socket and stops the listener in server mode, swallowing any error from
        /// that. It then always leaves the pool queue and, unless HoldGprs is set, hangs up the PPP
        /// link.
        /// </summary>
        public override void Close()
        {
            try
            {
                if (netConnect != null)
                {
                    netConnect.Client.Shutdown(SocketShutdown.Both);
                    netConnect.Client.Close();
                    netConnect.Close();
                }
                if (!Active) netListener.Stop();
            }
            catch { }
          
            PoolController.RemovePortFromQuery(this);

            if (!HoldGprs)
            {
                OpenNetworkConnection(pppConnectionName, false, 5000, IdPorts);
            }
            // Length of the session since dtStart.
            duration = DateTime.Now - dtStart;

            if (duration.Ticks < 0) duration = TimeSpan.Zero;

            // Cleared so that the next Open connects again.
            netConnect = null;
                // A true result from PortClose marks the port as banned, which is only logged
                // here.
                if (PoolController.PortClose(this))
                    WWErrors.ToConsole(MainVar.ToLang(Config.Instance.activeLanguage, "Порт заборонений (banned)!", "The port is banned!", "Порт забанен!")
                    + " " + Name);
 
        }

        /// <summary>
        /// A single read of at most count bytes at offset. It returns the number of bytes actually
        /// read, which may be fewer than count, or 0 once the peer has closed. Iskra headers are
        /// not stripped here.
        /// </summary>
        public override int ReadOffset(uint timeOut, byte[] buffer, int offset, int count)
        {
            int rl = 0;                        
            ns.ReadTimeout = (int)timeOut;
            try
            {
                rl = ns.Read(buffer, offset, count);
                inTrafic = inTrafic + rl;
            }
            catch
            {
                throw;
            }
            if (UseDump)
                WWErrors.ToConsole("R<- " + BitConverter.ToString(buffer, offset, count));
            return rl;
        }
    }
}
