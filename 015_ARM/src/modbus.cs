/*
 * Builds Modbus requests for a MeterDevice, sends them over dev.comPort and checks and decodes the
 * replies. Nearly every request ends in Exchange, which frames the PDU for the chosen transport,
 * reads the reply by its expected length, checks CRC, LRC or transaction id and the function code,
 * and writes the outcome into modbusStatus; sendRequest with a ready RTU or TCP frame is the path
 * around it. The flags useModbusTCP, useModbusASCII and useSlave2 are shared by every call and
 * decide framing and where the data begin, so they must be set before requesting. Typed reads pass
 * the reply through Decode, which turns big-endian registers into values, with useExtFunc swapping
 * the word order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ARM
{
    /// <summary>
    /// Modbus master over a meter's port: RTU (address, PDU, CRC-16), ASCII (':' hex LRC CR LF) or TCP
    /// (7-byte MBAP header). The byte[] requests return the whole reply frame as it stands on the line
    /// (an ASCII reply is given back in RTU form), so the data start at DataOffset; the typed requests
    /// return the decoded values. A failed exchange returns null and leaves its cause in modbusStatus.
    /// </summary>
    public class modbus
    {
        /// <summary>
        /// Function codes; only the holding-register read is public.
        /// </summary>
        public const byte READ_HOLDING_REGISTERS = 0x03;
        const byte READ_INPUT_REGISTERS = 0x04;
        const byte WRITE_MULTIPLE_REGISTERS = 0x10;
        const byte REPORT_SLAVE_ID = 0x11;
        const byte READ_FILE_RECORD = 0x14;

        readonly MeterDevice dev;
        /// <summary>
        /// One-byte address used by the requests that take no address argument, unless useSlave2
        /// selects Slave2.
        /// </summary>
        public byte Slave = 1;
        /// <summary>Two-byte address of the extended protocol (useSlave2).</summary>
        public ushort Slave2;
        /// <summary>
        /// Makes the address two bytes, high first, in RTU and ASCII frames and shifts every reply
        /// offset by one.
        /// </summary>
        public bool useSlave2;
        /// <summary>
        /// In Exchange, TCP takes precedence over ASCII when both flags are set.
        /// </summary>
        public bool useModbusTCP;
        public bool useModbusASCII;
        /// <summary>32- and 64-bit values of the typed requests come low word first.</summary>
        public bool useExtFunc;
        /// <summary>
        /// Outcome of the last exchange: empty while one runs, "Response is OK" after success,
        /// otherwise the error text.
        /// </summary>
        public string modbusStatus = "";
        /// <summary>
        /// MBAP transaction id of the last TCP request; it runs 1..0xFFFE.
        /// </summary>
        ushort transId;

        public modbus(MeterDevice dev)
        {
            this.dev = dev;
        }

        /// <summary>Offset of the first data byte of a read reply.</summary>
        public int DataOffset
        {
            // Header before the data: TCP has the 7-byte MBAP, function and byte count (9); RTU
            // and ASCII have address, function and byte count (3, or 4 with a two-byte address).
            get { return useModbusTCP ? 9 : (useSlave2 ? 4 : 3); }
        }

        #region Typed register reads

        public object[] sendRequest(ushort start, ushort count, params Type[] types)
        {
            return sendRequest(READ_HOLDING_REGISTERS, start, count, types);
        }

        public object[] sendRequestInput(ushort start, ushort count, params Type[] types)
        {
            return sendRequest(READ_INPUT_REGISTERS, start, count, types);
        }

        public object[] sendRequest(byte func, ushort start, ushort count, params Type[] types)
        {
            byte[] res = Request(useSlave2 ? Slave2 : Slave, func, start, count, 0);
            if (res == null)
                return null;
            // The byte count just before the data limits Decode, e.g. 04 for two registers.
            return Decode(res, DataOffset, res[DataOffset - 1], types);
        }

        /// <summary>Function 0x11 (report slave id): the reply's data decoded into types.</summary>
        public object[] SendFc11(ushort count, params Type[] types)
        {
            // The request PDU is only the function byte; the reply's byte count is capped at count
            // registers, so count 4 decodes at most the first 8 data bytes.
            byte[] res = Exchange(useSlave2 ? Slave2 : Slave, new byte[] { REPORT_SLAVE_ID }, 0);
            if (res == null)
                return null;
            return Decode(res, DataOffset, Math.Min(count * 2, (int)res[DataOffset - 1]), types);
        }

        public ushort readValue_UShort(ushort register)
        {
            return (ushort)ReadOne(register, 1, typeof(ushort));
        }

        public short readValue_Short(ushort register)
        {
            return (short)ReadOne(register, 1, typeof(short));
        }

        public uint readValue_Uint(ushort register)
        {
            return (uint)ReadOne(register, 2, typeof(uint));
        }

        object ReadOne(ushort register, ushort count, Type type)
        {
            // The caller's cast unboxes, so type must be exactly the type the caller casts to; a
            // failed request raises with modbusStatus as the message.
            object[] res = sendRequest(register, count, type);
            if (res == null || res.Length == 0)
                throw new Exception(modbusStatus);
            return res[0];
        }

        /// <summary>
        /// Values in the order of types from data bytes: 16-bit types take one register, 32-bit types and
        /// float two, 64-bit types and double four; a string takes the rest of the data.
        /// </summary>
        object[] Decode(byte[] buf, int offset, int length, Type[] types)
        {
            // end is clamped to the buffer, so a byte count larger than the frame cannot read past
            // it.
            int end = Math.Min(buf.Length, offset + length);
            var res = new List<object>();
            foreach (Type t in types)
            {
                if (t == typeof(string))
                {
                    // A string consumes all remaining data, trimmed of NUL and space padding; any
                    // numeric type listed after it then fails as a short answer.
                    res.Add(Encoding.ASCII.GetString(buf, offset, Math.Max(0, end - offset)).Trim('\0', ' '));
                    offset = end;
                    continue;
                }
                // Unknown types also get size 4 here, so they report a short answer when fewer
                // than 4 bytes remain and the unknown-type status otherwise.
                int size = (t == typeof(short) || t == typeof(ushort)) ? 2 :
                    (t == typeof(long) || t == typeof(ulong) || t == typeof(double)) ? 8 : 4;
                if (offset + size > end)
                {
                    modbusStatus = "Short answer";
                    return null;
                }
                // Example: types ushort and float with data 00 01 41 20 00 00 give 1 and 10.0f;
                // with useExtFunc the float words must come as 00 00 41 20. The short cast turns
                // 0xFFFF into -1.
                if (t == typeof(ushort)) res.Add(GetValueUInt16(buf, offset));
                else if (t == typeof(short)) res.Add((short)GetValueUInt16(buf, offset));
                else if (t == typeof(uint)) res.Add(useExtFunc ? GetValueUInt32Ext(buf, offset) : GetValueUInt32(buf, offset));
                else if (t == typeof(int)) res.Add(useExtFunc ? GetValueInt32Ext(buf, offset) : GetValueInt32(buf, offset));
                else if (t == typeof(float)) res.Add(useExtFunc ? GetValueFloat32Ext(buf, offset) : GetValueFloat32(buf, offset));
                else if (t == typeof(ulong)) res.Add(useExtFunc ? GetValueUInt64Ext(buf, offset) : GetValueUInt64(buf, offset));
                else if (t == typeof(long)) res.Add(useExtFunc ? (long)GetValueUInt64Ext(buf, offset) : (long)GetValueUInt64(buf, offset));
                else if (t == typeof(double)) res.Add(useExtFunc ? GetValueDoubleExt(buf, offset) : GetValueDouble(buf, offset));
                else
                {
                    modbusStatus = "Unknown type " + t.Name;
                    return null;
                }
                offset += size;
            }
            return res.ToArray();
        }

        #endregion

        #region Frame requests

        /// <summary>Holding registers of Slave: the reply frame.</summary>
        public byte[] sendRequest(ushort start, ushort count)
        {
            return Request(useSlave2 ? Slave2 : Slave, READ_HOLDING_REGISTERS, start, count, 0);
        }

        public byte[] sendRequest(byte slave, ushort start, ushort count)
        {
            // The byte slave is used even when useSlave2 is set; it is then sent as a two-byte
            // address with a zero high byte.
            return Request(slave, READ_HOLDING_REGISTERS, start, count, 0);
        }

        public byte[] sendRequest(byte slave, ushort start, ushort count, byte func, int needLen = 0)
        {
            // With useSlave2 the configured Slave2 replaces the slave argument.
            return Request(useSlave2 ? Slave2 : slave, func, start, count, needLen);
        }

        /// <summary>A read with a two-byte address (the extended protocol).</summary>
        public byte[] sendRequest2(ushort slave, ushort start, ushort count, byte func, int needLen)
        {
            // The flag is restored in finally, also when Request fails, so later calls keep the
            // caller's addressing.
            bool old = useSlave2;
            useSlave2 = true;
            try
            {
                return Request(slave, func, start, count, needLen);
            }
            finally
            {
                useSlave2 = old;
            }
        }

        /// <summary>A frame the caller built (RTU, CRC included): sends it and reads needLen bytes.</summary>
        public byte[] sendRequest(byte[] frame, int needLen)
        {
            if (useModbusASCII)
            {
                // In ASCII mode the caller's RTU frame is taken apart: the one- or two-byte
                // address and the last two CRC bytes are dropped and the PDU goes through Exchange
                // with an LRC. Example: 01 03 00 00 00 02 plus CRC becomes address 1 and PDU 03 00
                // 00 00 02.
                int a = useSlave2 ? 2 : 1;
                ushort addr = a == 2 ? (ushort)((frame[0] << 8) | frame[1]) : frame[0];
                byte[] pdu = new byte[frame.Length - a - 2];
                Array.Copy(frame, a, pdu, 0, pdu.Length);
                return Exchange(addr, pdu, needLen);
            }
            try
            {
                modbusStatus = "";
                // RTU and TCP frames are sent unchanged, and the reply is checked only for its
                // CRC, without the exception and function tests of Exchange.
                dev.comPort.Write(dev.WriteTimeout, dev.DelayHD, frame);
                byte[] res = waitSlaveAnswer(needLen);
                if (res == null)
                    return null;
                if (!CheckResponse(res, res.Length))
                {
                    modbusStatus = "CRC Error";
                    return null;
                }
                return res;
            }
            catch (Exception ex)
            {
                modbusStatus = ex.Message;
                return null;
            }
        }

        /// <summary>Function 0x10: count registers from start.</summary>
        public byte[] writeRequest10(byte slave, ushort start, ushort count, ushort[] values, int needLen)
        {
            // PDU: function, start, count, byte count, then the values high byte first; count 2
            // gives a 10-byte PDU with byte count 4. values must hold at least count entries.
            byte[] pdu = new byte[6 + count * 2];
            pdu[0] = WRITE_MULTIPLE_REGISTERS;
            PutUInt16(pdu, 1, start);
            PutUInt16(pdu, 3, count);
            pdu[5] = (byte)(count * 2);
            for (int i = 0; i < count; i++)
                PutUInt16(pdu, 6 + i * 2, values[i]);
            return Exchange(useSlave2 ? Slave2 : slave, pdu, needLen);
        }

        /// <summary>Function 15 (or func): count coils from start, packed in values.</summary>
        public byte[] SendMultipleCoil(byte slave, ushort start, ushort count, byte func, byte[] values)
        {
            // The byte count is values.Length, so values must already be packed eight coils to a
            // byte, e.g. 10 coils take 2 bytes; for function 15 the reply is read as the 6-byte
            // echo with CRC.
            byte[] pdu = new byte[6 + values.Length];
            pdu[0] = func;
            PutUInt16(pdu, 1, start);
            PutUInt16(pdu, 3, count);
            pdu[5] = (byte)values.Length;
            Array.Copy(values, 0, pdu, 6, values.Length);
            return Exchange(useSlave2 ? Slave2 : slave, pdu, 0);
        }

        /// <summary>Function 0x14: length registers of record in file (reference type 6).</summary>
        public byte[] ReadFileRecord(byte slave, ushort file, ushort record, ushort length)
        {
            byte[] pdu = new byte[9];
            pdu[0] = READ_FILE_RECORD;
            // Byte count 7 covers one sub-request: the reference type byte, then file, record and
            // length of two bytes each.
            pdu[1] = 7;
            pdu[2] = 6;
            PutUInt16(pdu, 3, file);
            PutUInt16(pdu, 5, record);
            PutUInt16(pdu, 7, length);
            return Exchange(useSlave2 ? Slave2 : slave, pdu, 0);
        }

        /// <summary>
        /// The meter's archive functions (0x41..0x43): archive number, the time to read from (second,
        /// minute, hour, day, month, two-digit year; zeros for the newest record) and the direction flag.
        /// The reply is address, function, a two-byte length, the records and the CRC.
        /// </summary>
        public byte[] ReadExraData(byte slave, byte func, byte arc, DateTime dt, bool forward, int needLen = 0)
        {
            byte[] pdu = new byte[9];
            pdu[0] = func;
            pdu[1] = arc;
            // DateTime.MinValue leaves the six time bytes zero, which asks for the newest record.
            if (dt != DateTime.MinValue)
            {
                pdu[2] = (byte)dt.Second;
                pdu[3] = (byte)dt.Minute;
                pdu[4] = (byte)dt.Hour;
                pdu[5] = (byte)dt.Day;
                pdu[6] = (byte)dt.Month;
                pdu[7] = (byte)(dt.Year % 100);
            }
            pdu[8] = (byte)(forward ? 1 : 0);
            return Exchange(useSlave2 ? Slave2 : slave, pdu, needLen);
        }

        byte[] Request(ushort slave, byte func, ushort start, ushort count, int needLen)
        {
            // Read PDU: function, start address and register count, each 16-bit value high byte
            // first.
            byte[] pdu = new byte[5];
            pdu[0] = func;
            PutUInt16(pdu, 1, start);
            PutUInt16(pdu, 3, count);
            return Exchange(slave, pdu, needLen);
        }

        /// <summary>Sends one PDU to slave and reads its reply; null (and modbusStatus) on a fault or exception reply.</summary>
        byte[] Exchange(ushort slave, byte[] pdu, int needLen)
        {
            try
            {
                modbusStatus = "";
                // Only a missing port object is caught here; failures of the port's own Write or
                // Read land in the catch below.
                if (dev.comPort == null)
                    throw new Exception("Port is not open");
                byte[] res;
                if (useModbusTCP)
                {
                    // Example: 0 becomes 1, 0xFFFD becomes 0xFFFE and 0xFFFE wraps to 1, so 0 is
                    // never sent.
                    transId = (ushort)(transId % 0xFFFE + 1);
                    // MBAP header: transaction id, protocol id left 0, a length counting the unit
                    // id and PDU, then the unit id, which takes only the low byte of slave.
                    byte[] frame = new byte[7 + pdu.Length];
                    PutUInt16(frame, 0, transId);
                    PutUInt16(frame, 4, (ushort)(pdu.Length + 1));
                    frame[6] = (byte)slave;
                    Array.Copy(pdu, 0, frame, 7, pdu.Length);
                    dev.comPort.Write(dev.WriteTimeout, dev.DelayHD, frame);
                    byte[] head = new byte[6];
                    // The first six bytes give the length of the rest; lengths outside 2..260 are
                    // rejected before anything more is read.
                    dev.comPort.Read(dev.ReadTimeout, head, head.Length);
                    int len = GetValueUInt16(head, 4);
                    if (len < 2 || len > 260)
                        throw new Exception("Wrong MBAP header");
                    byte[] rest = new byte[len];
                    dev.comPort.Read(dev.ReadTimeout, rest, rest.Length);
                    res = head.Concat(rest).ToArray();
                    // A reply carrying another transaction id, such as a late answer to an earlier
                    // request, fails the exchange.
                    if (GetValueUInt16(res, 0) != transId)
                        throw new Exception("Answer to another transaction");
                }
                else if (useModbusASCII)
                {
                    res = ExchangeAscii(slave, pdu);
                }
                else
                {
                    int a = useSlave2 ? 2 : 1;
                    // RTU frame: address, PDU and CRC, the CRC low byte first.
                    byte[] frame = new byte[a + pdu.Length + 2];
                    if (a == 2)
                        PutUInt16(frame, 0, slave);
                    else
                        frame[0] = (byte)slave;
                    Array.Copy(pdu, 0, frame, a, pdu.Length);
                    ushort crc = GetCRC(frame, frame.Length - 2);
                    frame[frame.Length - 2] = (byte)crc;
                    frame[frame.Length - 1] = (byte)(crc >> 8);
                    dev.comPort.Write(dev.WriteTimeout, dev.DelayHD, frame);
                    // ReadRtu reads exactly one reply by its length rules instead of waiting for a
                    // pause on the line.
                    res = ReadRtu(a, pdu[0], needLen);
                    if (!CheckResponse(res, res.Length))
                    {
                        modbusStatus = "CRC Error";
                        return null;
                    }
                }
                // Index of the function byte; an ASCII reply is already in RTU form, so the RTU
                // offsets hold for it.
                int f = useModbusTCP ? 7 : (useSlave2 ? 2 : 1);
                // A set high bit marks a Modbus exception reply; the function without that bit and
                // the exception code go into modbusStatus.
                if ((res[f] & 0x80) != 0)
                {
                    modbusStatus = string.Format("Slave device send error: function {0:X2}, exception {1}", res[f] & 0x7F, res[f + 1]);
                    return null;
                }
                if (res[f] != pdu[0])
                {
                    modbusStatus = "Answer to another function " + res[f].ToString("X2");
                    return null;
                }
                modbusStatus = "Response is OK";
                return res;
            }
            catch (Exception ex)
            {
                // Timeouts, short packets and header errors all end here: null, with the exception
                // message in modbusStatus.
                modbusStatus = ex.Message;
                return null;
            }
        }

        /// <summary>An RTU reply: its length follows from the function (needLen for the others).</summary>
        byte[] ReadRtu(int a, byte func, int needLen)
        {
            var res = new List<byte>();
            // Address and function come first; the function decides how much more to read, each
            // part with its own full read timeout.
            res.AddRange(ReadBytes(a + 1));
            byte f = res[a];
            // Exception replies add code and CRC (3 bytes); single and multiple writes (5, 6, 15,
            // 16) add their 4-byte echo and CRC (6); other functions use needLen as the total
            // length when it exceeds the header.
            if ((f & 0x80) != 0)
                res.AddRange(ReadBytes(3));
            else if (f <= 4 || f == REPORT_SLAVE_ID || f == READ_FILE_RECORD)
            {
                // Reads and functions 0x11 and 0x14 carry a byte count; e.g. 01 03 04 is followed
                // by 4 data bytes and the CRC, 9 bytes in all.
                res.AddRange(ReadBytes(1));
                res.AddRange(ReadBytes(res[a + 1] + 2));
            }
            else if (f == 5 || f == 6 || f == 15 || f == 16)
                res.AddRange(ReadBytes(6));
            else if (needLen > a + 1)
                res.AddRange(ReadBytes(needLen - a - 1));
            else
            {
                // Other functions without needLen, such as the archive functions, carry a two-byte
                // length after the function; that many bytes plus the CRC follow.
                res.AddRange(ReadBytes(2));
                res.AddRange(ReadBytes(GetValueUInt16(res.ToArray(), a + 1) + 2));
            }
            return res.ToArray();
        }

        byte[] ReadBytes(int count)
        {
            byte[] buf = new byte[count];
            // A zero count skips the port call entirely.
            if (count > 0)
                dev.comPort.Read(dev.ReadTimeout, buf, count);
            return buf;
        }

        /// <summary>ASCII framing: ':' address PDU LRC in hex, CR LF; the reply comes back in RTU form.</summary>
        byte[] ExchangeAscii(ushort slave, byte[] pdu)
        {
            var bin = new List<byte>();
            if (useSlave2)
                bin.Add((byte)(slave >> 8));
            bin.Add((byte)slave);
            bin.AddRange(pdu);
            // The LRC covers address and PDU; e.g. 01 03 00 00 00 02 sum to 6, so the LRC is FA.
            bin.Add(GetLRC(bin.ToArray(), bin.Count));
            // BitConverter gives upper-case hex pairs; removing the dashes leaves the ASCII body
            // between ':' and CR LF.
            string text = ":" + BitConverter.ToString(bin.ToArray()).Replace("-", "") + "\r\n";
            dev.comPort.Write(dev.WriteTimeout, dev.DelayHD, Encoding.ASCII.GetBytes(text));

            var sb = new StringBuilder();
            byte[] one = new byte[1];
            // Reads one character at a time until LF; a ':' restarts the collection, so anything
            // before the last start mark is dropped, and CR and LF are not kept.
            do
            {
                dev.comPort.Read(dev.ReadTimeout, one, 1);
                if (one[0] == ':')
                    sb.Clear();
                else if (one[0] != '\r' && one[0] != '\n')
                    sb.Append((char)one[0]);
            } while (one[0] != '\n');
            byte[] res = MeterDevice.HexToBytes(sb.ToString());
            // The last decoded byte must equal the LRC of the others, and at least address,
            // function and LRC must be present.
            if (res.Length < 3 || GetLRC(res, res.Length - 1) != res[res.Length - 1])
                throw new Exception("LRC Error");
            // The LRC is replaced by a CRC of the same bytes, low byte first, so the reply has RTU
            // layout and DataOffset and the function index of Exchange apply unchanged.
            ushort crc = GetCRC(res, res.Length - 1);
            res[res.Length - 1] = (byte)crc;
            return res.Concat(new[] { (byte)(crc >> 8) }).ToArray();
        }

        /// <summary>
        /// Reads an answer of len bytes after the caller's own request; without a length, what arrives
        /// within the read timeout. Null when nothing came.
        /// </summary>
        public byte[] waitSlaveAnswer(int len)
        {
            try
            {
                // A known length is read exactly; otherwise comPort's collecting read returns what
                // arrives until the line goes quiet (a 100 ms gap on a serial port).
                if (len > 0)
                    return ReadBytes(len);
                byte[] res = dev.comPort.Read(dev.ReadTimeout, false);
                return res != null && res.Length > 0 ? res : null;
            }
            catch (Exception ex)
            {
                modbusStatus = ex.Message;
                return null;
            }
        }

        #endregion

        #region Checksums

        /// <summary>CRC-16 of a Modbus RTU frame of len bytes whose last two are the CRC slot: CRC[0] low byte.</summary>
        public void GetCRC(byte[] message, int len, ref byte[] CRC)
        {
            // len counts the CRC slot, so the CRC covers len - 2 bytes.
            ushort crc = GetCRC(message, len - 2);
            CRC[0] = (byte)crc;
            CRC[1] = (byte)(crc >> 8);
        }

        /// <summary>CRC-16 (init 0xFFFF, polynomial 0xA001) of the first len bytes; the low byte goes first on the line.</summary>
        public ushort GetCRC(byte[] buf, int len)
        {
            // Each byte is XORed into the low end and shifted out bit by bit with the reflected
            // polynomial 0xA001.
            ushort crc = 0xFFFF;
            for (int i = 0; i < len; i++)
            {
                crc ^= buf[i];
                for (int j = 0; j < 8; j++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }

        /// <summary>True when the last two bytes of the frame are the CRC of the others (TCP frames carry none).</summary>
        public bool CheckResponse(byte[] response, int len)
        {
            // TCP has no CRC, so any frame passes.
            if (useModbusTCP)
                return true;
            // Fewer than three bytes cannot hold data and a CRC.
            if (response == null || len < 3)
                return false;
            ushort crc = GetCRC(response, len - 2);
            return response[len - 2] == (byte)crc && response[len - 1] == (byte)(crc >> 8);
        }

        static byte GetLRC(byte[] buf, int len)
        {
            byte lrc = 0;
            for (int i = 0; i < len; i++)
                lrc += buf[i];
            // Negating the byte sum gives its two's complement, so all bytes plus the LRC sum to 0
            // mod 256.
            return (byte)-lrc;
        }

        #endregion

        #region Value decoders (registers high byte first; Ext: the low word first)

        static void PutUInt16(byte[] buf, int pos, ushort val)
        {
            // Register values go high byte first.
            buf[pos] = (byte)(val >> 8);
            buf[pos + 1] = (byte)val;
        }

        /// <summary>count bytes from start, the words in the given order, as a little-endian array for BitConverter.</summary>
        static byte[] Words(byte[] buf, int start, int count, bool lowWordFirst)
        {
            byte[] res = new byte[count];
            // Example: 41 20 00 00 with lowWordFirst false gives 00 00 20 41, i.e. 0x41200000 or
            // 10.0f; with true the input 00 00 41 20 gives the same array.
            for (int w = 0; w < count / 2; w++)
            {
                int src = start + (lowWordFirst ? w : count / 2 - 1 - w) * 2;
                res[w * 2] = buf[src + 1];
                res[w * 2 + 1] = buf[src];
            }
            return res;
        }

        public static ushort GetValueUInt16(byte[] buf, int start)
        {
            // Also reads the MBAP fields and the two-byte lengths of replies.
            return (ushort)((buf[start] << 8) | buf[start + 1]);
        }

        public static uint GetValueUInt32(byte[] buf, int start)
        {
            return BitConverter.ToUInt32(Words(buf, start, 4, false), 0);
        }

        public static uint GetValueUInt32Ext(byte[] buf, int start)
        {
            return BitConverter.ToUInt32(Words(buf, start, 4, true), 0);
        }

        public static int GetValueInt32(byte[] buf, int start)
        {
            return BitConverter.ToInt32(Words(buf, start, 4, false), 0);
        }

        public static int GetValueInt32Ext(byte[] buf, int start)
        {
            return BitConverter.ToInt32(Words(buf, start, 4, true), 0);
        }

        public static float GetValueFloat32(byte[] buf, int start)
        {
            return BitConverter.ToSingle(Words(buf, start, 4, false), 0);
        }

        public static float GetValueFloat32Ext(byte[] buf, int start)
        {
            return BitConverter.ToSingle(Words(buf, start, 4, true), 0);
        }

        static ulong GetValueUInt64(byte[] buf, int start)
        {
            return BitConverter.ToUInt64(Words(buf, start, 8, false), 0);
        }

        public static ulong GetValueUInt64Ext(byte[] buf, int start)
        {
            return BitConverter.ToUInt64(Words(buf, start, 8, true), 0);
        }

        public static double GetValueDouble(byte[] buf, int start)
        {
            return BitConverter.ToDouble(Words(buf, start, 8, false), 0);
        }

        public static double GetValueDoubleExt(byte[] buf, int start)
        {
            return BitConverter.ToDouble(Words(buf, start, 8, true), 0);
        }

        #endregion
    }
}
