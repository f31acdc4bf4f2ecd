/*
 * Drives a meter over a serial link using framed requests. Each frame is DLE SOH, two optional
 * address bytes, DLE ISI with a function code (usually followed by a decimal request number), then
 * DLE STX with tab-separated ASCII fields whose records end in FF, then DLE ETX and a CRC-16.
 * Every request builder sends through comPort, reads the reply with ReadData into the shared
 * Buf/Len pair and checks its CRC; ParseAnswer then splits the CP866 text into records in the
 * shared Data field. HandShake has to run first: it marks the link as up and fills ChannelsConfig,
 * which ReadChannelsList uses to drop database channels the device has not configured. Archive and
 * profile loading walk the cached channel list, request dated archives per channel and write each
 * parsed value to the database as AddToData calls through ExecSqls, while a request that gets no
 * reply clears handshake and stops those loops.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace ARM
{
    /// <summary>
    /// Per-instance state is shared by all requests: Buf and Len hold the last reply, Data the last
    /// parse and Req_Id the running request number, so each reply is overwritten by the next
    /// request.
    /// </summary>
    public class SPE542 : MeterDevice
    {
        /// <summary>
        /// Byte count of the last frame ReadData stored in Buf; zero or less means no reply was
        /// received.
        /// </summary>
        private int Len;
        private sData Data;
        /// <summary>
        /// Receive buffer reused by every request; ReadData logs an overflow and reports zero bytes
        /// once a frame fills it.
        /// </summary>
        private byte[] Buf = new byte[4096];
        /// <summary>
        /// One 16-character string per group of 16 channels, filled by HandShake from parameter 40;
        /// character k of entry g describes channel g*16+k+1, and ReadChannelsList accepts only '1'
        /// or '2' there.
        /// </summary>
        private List<string> ChannelsConfig = new List<string>();

        // структура данных канала
        struct Channel
        {
            /// <summary>
            /// One database link between this device's feeder and a meter: Ch is the device
            /// channel, checked to lie in 1..128, Dr and Koef come from the link row, and
            /// ReadChannelsList always sets ModulNum to 0.
            /// </summary>
            public int idSlaveFider;
            public int idSlaveMeter;
            public int Ch;
            public int Dr;
            public double Koef;
            public string Serial;
            public int ModulNum;
        }

        /// <summary>
        /// Result of ParseAnswer: the reply's channel and parameter plus its records in order;
        /// ldata is replaced on every parse, while channel and param keep earlier values when a
        /// parse does not set them.
        /// </summary>
        struct sData
        {
            public byte channel;
            public int param;
            public List<sDataEmb> ldata; // массив данных прочитанных параметров  - структура
        }

        /// <summary>
        /// One reply record: val is always set, ed holds the following field when present, and a
        /// third field becomes either dt when it parses as a date-time or the integer pair p1, p2.
        /// </summary>
        struct sDataEmb
        {
            public string val;
            public string ed;
            public DateTime? dt;
            public int? p1;
            public int? p2;
        }

        /// <summary>
        /// Cache of accepted channels; ReadChannelsList fills it once and resets it to null when
        /// reading fails, so the next call queries again.
        /// </summary>
        private ArrayList channels;
        /// <summary>
        /// Host address sent after DevAddr; the constructor sets the top bit over the low five bits
        /// of DevAddr, e.g. DevAddr 5 gives 0x85.
        /// </summary>
        byte PCAddr = 0x80;
        /// <summary>
        /// The value 255 means no address: the request builders then leave both address bytes out
        /// of the frame.
        /// </summary>
        byte DevAddr;
        /// <summary>
        /// DLE starts each control pair; SOH, ISI, STX and ETX open the header, function, data and
        /// end sections, HT separates fields and FF ends a record.
        /// </summary>
        const byte SOH = 0x01;
        const byte STX = 0x02;
        const byte ETX = 0x03;
        const byte ISI = 0x1F;
        const byte DLE = 0x10;
        const byte FNC_RD_PAR = 0x1D;
        const byte HT = 0x09;
        const byte FF = 0x0C;
        const bool Use207 = true;
        /// <summary>
        /// Reply text is decoded with code page 866 in ParseAnswer.
        /// </summary>
        System.Text.Encoding Cp866 = System.Text.Encoding.GetEncoding(866);
        /// <summary>
        /// Request number sent as decimal ASCII right after the function code; each builder that
        /// writes it increments it, but the indexed form of ReadParam neither sends nor increments
        /// it.
        /// </summary>
        int Req_Id = 1;

        /// <summary>
        /// Reads the device address from the CallNum column; an empty value, or one byte.Parse
        /// rejects (non-numeric or above 255), leaves DevAddr at 255 and frames then go out without
        /// address bytes.
        /// </summary>
        public SPE542(IDataReader myRead, Connect con)
            : base(myRead, con)
        {
            try
            {
                DevAddr = ((IDataRecord)myRead)["CallNum"].ToString() != String.Empty ?
                    byte.Parse(((IDataRecord)myRead)["CallNum"].ToString()) : (byte)255;
                // With an empty CallNum this gives 0x9F, which is never sent because DevAddr is
                // 255.
                PCAddr = (byte)(0x80 | (DevAddr & 0x1F));
            }
            catch
            {
                DevAddr = 255;
            }
        }

        /// <summary>
        /// проверка BCC (CRC16) пакета
        /// </summary>
        private static bool isCorrectBCC(byte[] buf, int len)
        {
            // Running the CRC from byte 2 through the two received CRC bytes leaves zero for an
            // intact frame, because the CRC is appended high byte first and this CRC has no final
            // XOR.
            return (Crc16(buf, len) == 0);
        }

        /// <summary>
        /// Bitwise CRC-16 step, polynomial 0x1021, most significant bit first: the byte is XORed
        /// into the high half, then eight shifts follow, each XORing in the polynomial when the bit
        /// shifted out was set.
        /// </summary>
        private static ushort updateCrc16(ushort crc, byte b)
        {
            crc ^= (ushort)(b << 8);
            for (int i = 0; i < 8; ++i)
            {
                if ((crc & 0x8000) > 0)
                    crc = (ushort)((crc << 1) ^ 0x1021);
                else
                    crc = (ushort)(crc << 1);
            }
            return crc;
        }

        /// <summary>
        /// List form used when building a request; it starts at 0 and skips the leading DLE SOH, so
        /// everything from the address bytes up to len is covered.
        /// </summary>
        private static ushort Crc16(List<byte> data, int len)
        {
            ushort crc = 0;
            for (int i = 2; i < len; ++i)
                crc = updateCrc16(crc, data[i]);

            return crc;
        }

        /// <summary>
        /// Array form used on replies; like the list form it starts at 0 and skips the first two
        /// bytes.
        /// </summary>
        private static ushort Crc16(byte[] data, int len)
        {
            ushort crc = 0;
            for (int i = 2; i < len; ++i)
                crc = updateCrc16(crc, data[i]);

            return crc;
        }

        private static bool isCorrectCrc16(byte[] buf, int len)
        {
            ushort calcCrc = Crc16(buf, len);
            ushort Crc = (ushort)((buf[len - 3] << 8) + buf[len - 2]);
            return (calcCrc == Crc);
        }

        /// <summary>
        /// Принять пакет от прибора
        /// </summary>
        /// <param name="tim">
        /// таймаут на чтение первого байта
        /// внутрисимвольные таймауты = tim /2
        /// </param>
        private int ReadData(UInt32 tim, ref byte[] buffer)
        {
            // A null buffer is replaced by a new 4096-byte one, which the caller gets back through
            // ref.
            if (buffer == null) { buffer = new byte[4096]; }
            int iRead = 0;
            byte[] byte_rcvd = new byte[1];

            // Any exception from comPort.Read ends reading silently, and the count of bytes stored
            // so far is returned.
            try
            {
                // Bytes are discarded until a DLE arrives and the next byte is SOH; any other pair
                // restarts the search.
                do
                {
                    comPort.Read(tim, byte_rcvd, 1, false);
                    while (byte_rcvd[0] != DLE) { comPort.Read(tim / 2, byte_rcvd, 1, false); }//ждем до начала пакета
                    comPort.Read(tim, byte_rcvd, 1, false);
                } while (byte_rcvd[0] != SOH);

                // The start pair is written back so the buffer holds the whole frame, which the
                // CRC routines expect since they begin at index 2.
                buffer[0] = DLE;
                buffer[1] = SOH;
                iRead = 2;
                // Every byte is stored, control pairs such as DLE STX included; only DLE followed
                // by ETX ends the frame, after two more bytes carrying the CRC.
                do
                {
                    comPort.Read(tim / 2, byte_rcvd, 1, false);
                    buffer[iRead] = byte_rcvd[0];
                    iRead++;
                    if (byte_rcvd[0] == DLE)
                    {
                        comPort.Read(tim / 2, byte_rcvd, 1, false);
                        buffer[iRead] = byte_rcvd[0];
                        iRead++;
                        if (byte_rcvd[0] == ETX)
                        {
                            comPort.Read(tim / 2, byte_rcvd, 1, false);
                            buffer[iRead] = byte_rcvd[0];
                            iRead++;   // prich
                            comPort.Read(tim / 2, byte_rcvd, 1, false);
                            buffer[iRead] = byte_rcvd[0];
                            iRead++;   // bss
                            break;
                        }
                    }
                    // Near a full buffer the length is reset to 0, so callers treat the reply as
                    // missing.
                    if (iRead >= buffer.Length - 1) { WWErrors.ToConsole(Properties.CommonResource.logReadDataOverflow, buffer.Length); iRead = 0; break; }

                } while (true);
            }
            catch { }

            // The dump shows the received bytes, or none after an overflow.
            if (useDump) { WWErrors.ToConsole("R<- " + BitConverter.ToString(buffer, 0, iRead)); }

            return iRead;
        }

        /// <summary>
        /// подготовка пакета к передаче
        /// </summary>
        /// <param name="buf">буфер</param>
        private byte[] CreateBufToSend(List<byte> buf)
        {
            // The CRC is taken before the two bytes are added; BitConverter gives the low byte
            // first on little-endian hosts, so adding res[1] then res[0] appends the high byte
            // first, which is what isCorrectBCC expects on replies.
            byte[] res = BitConverter.GetBytes(Crc16(buf, buf.Count));
            buf.Add(res[1]);
            buf.Add(res[0]);
            return buf.ToArray();
        }

        /// <summary>
        /// Отправка запроса на прибор
        /// </summary>
        private bool ReadParam(byte channel, byte param, ref byte[] buf, ref int len, bool useExcept)
        {
            // Plain read: startIdx and deep of 0 select function FNC_RD_PAR with a request number.
            return ReadParam(channel, new byte[] {param}, 0, 0, ref buf, ref len, useExcept);
        }

        /// <summary>
        /// Отправка запроса на прибор
        /// </summary>
        private bool ReadParamIdx(byte channel, byte param, byte startIdx, byte deep, ref byte[] buf, ref int len, bool useExcept)
        {
            // A non-zero startIdx or deep switches the request to function 0x0C with index fields.
            return ReadParam(channel, new byte[] { param }, startIdx, deep, ref buf, ref len, useExcept);
        }

        /// <summary>
        /// Отправка запроса на прибор
        /// </summary>
        private bool ReadParam(byte channel, byte[] pars, byte startIdx, byte deep, ref byte[] buf, ref int len, bool useExcept)
        {
            List<byte> st = new List<byte>();
            st.Add(DLE);
            st.Add(SOH);
            // Address bytes go out only for a real device address.
            if (DevAddr != 255)
            {
                st.Add(DevAddr);
                st.Add(PCAddr);
            }
            st.Add(DLE);
            st.Add(ISI);
            // The indexed form uses function 0x0C without a request number, so Req_Id stays
            // unchanged.
            if ((startIdx > 0) || (deep > 0))
            {
                st.Add(0x0C);
            }
            else
            {
                st.Add(FNC_RD_PAR);
                st.AddRange(System.Text.Encoding.ASCII.GetBytes(Req_Id.ToString()));
                Req_Id++;
            }
            st.Add(DLE);
            st.Add(STX);

            // Plain form sends each parameter as its own record, HT channel HT parameter FF, both
            // padded to three digits; e.g. channel 0 with parameters 60 and 61 gives
            // \t000\t060\f\t000\t061\f.
            if ((startIdx == 0) && (deep == 0))
            {
                foreach (byte p in pars)
                {
                    st.Add(HT);
                    st.AddRange(System.Text.Encoding.ASCII.GetBytes(channel.ToString().PadLeft(3, '0')));
                    st.Add(HT);
                    st.AddRange(System.Text.Encoding.ASCII.GetBytes(p.ToString().PadLeft(3, '0')));
                    st.Add(FF);
                }
            }
            else
            {
                // Indexed form sends only the first parameter, followed by the unpadded start
                // index and depth; e.g. channel 0, parameter 40, index 0, depth 8 gives
                // \t000\t040\t0\t8\f.
                st.Add(HT);
                st.AddRange(System.Text.Encoding.ASCII.GetBytes(channel.ToString().PadLeft(3, '0')));
                st.Add(HT);
                st.AddRange(System.Text.Encoding.ASCII.GetBytes(pars[0].ToString().PadLeft(3, '0')));
                if ((startIdx > 0) || (deep > 0))
                {
                    st.Add(HT);
                    st.AddRange(System.Text.Encoding.ASCII.GetBytes(startIdx.ToString()));
                    st.Add(HT);
                    st.AddRange(System.Text.Encoding.ASCII.GetBytes(deep.ToString()));
                }
                st.Add(FF);
            }
            st.Add(DLE);
            st.Add(ETX);

            // Writes the framed request with its CRC, then waits up to ReadTimeout for the first
            // reply byte.
            comPort.Write(WriteTimeout, DelayHD, CreateBufToSend(st));
            len = ReadData(ReadTimeout, ref buf);
            // No reply marks the link as down, which stops the channel loops in the archive and
            // profile readers.
            if (len <= 0)
            {
                handshake = false;
                if (useExcept) throw new Exception(Properties.CommonResource.cNoDataCommand + channel.ToString() + "." + pars[0].ToString() + ")");
                return false;
            }

            // A reply with a bad CRC leaves handshake set; only the result and the optional
            // exception report it.
            if (isCorrectBCC(buf, len)) { return true; }
            if (useExcept) throw new Exception(Properties.CommonResource.cWrongCrc);
            return false;
        }

        /// <summary>
        /// Отправка запроса на прибор
        /// </summary>
        private bool ReadArchiveCnt(byte channel, int n_mass, int m_begin, int cnt, ref byte[] buf, ref int len, bool useExcept)
        {
            // Same framing as ReadParam with function 0x0C and a request number; channel, n_mass,
            // m_begin and cnt go out as four three-digit fields in one record.
            List<byte> st = new List<byte>();
            st.Add(DLE);
            st.Add(SOH);
            if (DevAddr != 255)
            {
                st.Add(DevAddr);
                st.Add(PCAddr);
            }
            st.Add(DLE);
            st.Add(ISI);
            st.Add(0x0C);
            st.AddRange(System.Text.Encoding.ASCII.GetBytes(Req_Id.ToString()));
            Req_Id++;
            st.Add(DLE);
            st.Add(STX);

            st.Add(HT);
            st.AddRange(System.Text.Encoding.ASCII.GetBytes(channel.ToString().PadLeft(3, '0')));
            st.Add(HT);
            st.AddRange(System.Text.Encoding.ASCII.GetBytes(n_mass.ToString().PadLeft(3, '0')));
            st.Add(HT);
            st.AddRange(System.Text.Encoding.ASCII.GetBytes(m_begin.ToString().PadLeft(3, '0')));
            st.Add(HT);
            st.AddRange(System.Text.Encoding.ASCII.GetBytes(cnt.ToString().PadLeft(3, '0')));
            st.Add(FF);

            st.Add(DLE);
            st.Add(ETX);

            comPort.Write(WriteTimeout, DelayHD, CreateBufToSend(st));
            len = ReadData(ReadTimeout, ref buf);
            if (len <= 0)
            {
                handshake = false;
                if (useExcept) throw new Exception(Properties.CommonResource.cNoDataCommand + channel.ToString() + "." + n_mass.ToString() 
                    + "." + m_begin.ToString() + "." + cnt.ToString() + ")");
                return false;
            }

            if (isCorrectBCC(buf, len)) { return true; }
            if (useExcept) throw new Exception(Properties.CommonResource.cWrongCrc);
            return false;
        }

        /// <summary>
        /// Отправка запроса на прибор
        /// </summary>
        private bool ReadArchiveDate(byte channel, int arc_num, DateTime dtStart, DateTime dtEnd, ref byte[] buf, ref int len, bool useExcept)
        {
            List<byte> st = new List<byte>();
            st.Add(DLE);
            st.Add(SOH);
            if (DevAddr != 255)
            {
                st.Add(DevAddr);
                st.Add(PCAddr);
            }
            st.Add(DLE);
            st.Add(ISI);
            // Function 0x0E asks for archive arc_num of a channel between two moments.
            st.Add(0x0E);
            st.AddRange(System.Text.Encoding.ASCII.GetBytes(Req_Id.ToString()));
            Req_Id++;
            st.Add(DLE);
            st.Add(STX);

            st.Add(HT); // ТАБ
            st.AddRange(System.Text.Encoding.ASCII.GetBytes(channel.ToString().PadLeft(3, '0')));
            st.Add(HT); // ТАБ
            st.AddRange(System.Text.Encoding.ASCII.GetBytes(arc_num.ToString().PadLeft(3, '0')));

            // An empty field closes the channel and archive record; the end moment is then sent
            // before the start, each as day, month, year, hour, minute and second, all padded to
            // two digits except the year, which goes out with all its digits.
            st.Add(HT); // ТАБ
            st.Add(FF); // ФФ
            st.Add(HT); // ТАБ
            st.AddRange(System.Text.Encoding.ASCII.GetBytes(dtEnd.Day.ToString().PadLeft(2, '0')));  // dd
            st.Add(HT); // ТАБ
            st.AddRange(System.Text.Encoding.ASCII.GetBytes(dtEnd.Month.ToString().PadLeft(2, '0'))); // mm
            st.Add(HT); // ТАБ
            st.AddRange(System.Text.Encoding.ASCII.GetBytes(dtEnd.Year.ToString()));                  // yy
            st.Add(HT); // ТАБ
            st.AddRange(System.Text.Encoding.ASCII.GetBytes(dtEnd.Hour.ToString().PadLeft(2, '0'))); // hh
            st.Add(HT); // ТАБ
            st.AddRange(System.Text.Encoding.ASCII.GetBytes(dtEnd.Minute.ToString().PadLeft(2, '0'))); // mm
            st.Add(HT); // ТАБ
            st.AddRange(System.Text.Encoding.ASCII.GetBytes(dtEnd.Second.ToString().PadLeft(2, '0'))); // ss

            st.Add(FF); // ФФ
            st.Add(HT); // ТАБ
            st.AddRange(System.Text.Encoding.ASCII.GetBytes(dtStart.Day.ToString().PadLeft(2, '0')));  // dd
            st.Add(HT); // ТАБ
            st.AddRange(System.Text.Encoding.ASCII.GetBytes(dtStart.Month.ToString().PadLeft(2, '0'))); // mm
            st.Add(HT); // ТАБ
            st.AddRange(System.Text.Encoding.ASCII.GetBytes(dtStart.Year.ToString()));                  // yy
            st.Add(HT); // ТАБ
            st.AddRange(System.Text.Encoding.ASCII.GetBytes(dtStart.Hour.ToString().PadLeft(2, '0'))); // hh
            st.Add(HT); // ТАБ
            st.AddRange(System.Text.Encoding.ASCII.GetBytes(dtStart.Minute.ToString().PadLeft(2, '0'))); // mm
            st.Add(HT); // ТАБ
            st.AddRange(System.Text.Encoding.ASCII.GetBytes(dtStart.Second.ToString().PadLeft(2, '0'))); // ss

            st.Add(FF); // ФФ

            st.Add(DLE);
            st.Add(ETX);

            comPort.Write(WriteTimeout, DelayHD, CreateBufToSend(st));
            len = ReadData(ReadTimeout, ref buf);
            if (len <= 0)
            {
                handshake = false;
                if (useExcept) throw new Exception(Properties.CommonResource.cNoDataCommand.TrimEnd() + " " + channel.ToString() + "." + arc_num.ToString() + "." + dtStart.ToString() + ")");
                return false;
            }

            if (isCorrectBCC(buf, len)) { return true; }
            if (useExcept) throw new Exception(Properties.CommonResource.cWrongCrc);
            return false;

        }

        /// <summary>
        /// Отправка запроса на прибор
        /// </summary>
        private bool ReadArchiveDate2(byte channel, int arc_num, DateTime dtStart, ref byte[] buf, ref int len, bool useExcept)
        {
            List<byte> st = new List<byte>();
            st.Add(DLE);
            st.Add(SOH);
            if (DevAddr != 255)
            {
                st.Add(DevAddr);
                st.Add(PCAddr);
            }
            st.Add(DLE);
            st.Add(ISI);
            // Function 0x18 carries the channel and archive unpadded and only the start day, month
            // and year, closed by an empty field and FF.
            st.Add(0x18);
            st.AddRange(System.Text.Encoding.ASCII.GetBytes(Req_Id.ToString()));
            Req_Id++;
            st.Add(DLE);
            st.Add(STX);

            st.Add(HT); // ТАБ
            st.AddRange(System.Text.Encoding.ASCII.GetBytes(channel.ToString()));
            st.Add(HT); // ТАБ
            st.AddRange(System.Text.Encoding.ASCII.GetBytes(arc_num.ToString()));

            st.Add(HT); // ТАБ
            st.AddRange(System.Text.Encoding.ASCII.GetBytes(dtStart.Day.ToString().PadLeft(2, '0')));  // dd
            st.Add(HT); // ТАБ
            st.AddRange(System.Text.Encoding.ASCII.GetBytes(dtStart.Month.ToString().PadLeft(2, '0'))); // mm
            st.Add(HT); // ТАБ
            st.AddRange(System.Text.Encoding.ASCII.GetBytes(dtStart.Year.ToString()));                  // yy

            st.Add(HT); // ТАБ
            st.Add(FF); // ФФ

            st.Add(DLE);
            st.Add(ETX);

            comPort.Write(WriteTimeout, DelayHD, CreateBufToSend(st));
            len = ReadData(ReadTimeout, ref buf);
            if (len <= 0)
            {
                handshake = false;
                if (useExcept) throw new Exception(Properties.CommonResource.cNoDataCommand.TrimEnd() + " " + channel.ToString() + "." + arc_num.ToString() + "." + dtStart.ToString() + ")");
                return false;
            }

            if (isCorrectBCC(buf, len)) { return true; }
            if (useExcept) throw new Exception(Properties.CommonResource.cWrongCrc);
            return false;
        }

        /// <summary>
        /// Отправка запроса на прибор
        /// </summary>
        private bool ReadArcStructure(byte channel, int n_param, ref byte[] buf, ref int len, bool useExcept)
        {
            List<byte> st = new List<byte>();
            st.Add(DLE);
            st.Add(SOH);
            if (DevAddr != 255)
            {
                st.Add(DevAddr);
                st.Add(PCAddr);
            }
            st.Add(DLE);
            st.Add(ISI);
            // Function 0x19 carries the unpadded channel and n_param in one record.
            st.Add(0x19);
            st.AddRange(System.Text.Encoding.ASCII.GetBytes(Req_Id.ToString()));
            Req_Id++;
            st.Add(DLE);
            st.Add(STX);

            st.Add(HT); // ТАБ
            st.AddRange(System.Text.Encoding.ASCII.GetBytes(channel.ToString()));
            st.Add(HT); // ТАБ
            st.AddRange(System.Text.Encoding.ASCII.GetBytes(n_param.ToString()));
            st.Add(FF); // ФФ

            st.Add(DLE);
            st.Add(ETX);

            comPort.Write(WriteTimeout, DelayHD, CreateBufToSend(st));
            len = ReadData(ReadTimeout, ref buf);
            if (len <= 0)
            {
                handshake = false;
                if (useExcept) throw new Exception(Properties.CommonResource.cNoDataCommand + channel.ToString() + "." + n_param.ToString() + ")");
                return false;
            }

            if (isCorrectBCC(buf, len)) { return true; }
            if (useExcept) throw new Exception(Properties.CommonResource.cWrongCrc);
            return false;
        }

        /// <summary>
        /// Returns true only when at least one record was read; an exception anywhere, such as a
        /// non-numeric channel field, makes it return false, leaving in data.ldata whatever records
        /// were added before.
        /// </summary>
        private bool ParseAnswer(byte[] buf, int len, ref sData data)
        {
            try
            {
                // The function code is the byte right after the first ISI in the frame.
                byte func = buf[Array.IndexOf(buf, ISI, 0, len)+1]; // получаем код функции
                // разбираем данные
                int idx = Array.IndexOf(buf, HT, 0, len) + 1;
                // Text runs from after the first HT to before the last FF found by searching back
                // from len, so the final record's FF is dropped and that record ends at the string
                // end; a doubled HT at the start is skipped.
                int lastIdx = Array.LastIndexOf(buf, FF, len, len - idx);
                if (buf[idx] == HT) idx++;
                // Fields are split on tab only, so a field that ends a record keeps its trailing
                // FF (0x0C), which the loop below uses to find record ends.
                string[] spl = Cp866.GetString(buf, idx, lastIdx - idx).Split('\x09');
                data.ldata = new List<sDataEmb>();
                bool parsed = false;
                int c = 0;

                // For function 0x14 only the channel is taken from the reply; param is always 40
                // and fields 1 to 3 are not read.
                if (func == 0x14) // ответ на запрос архивного массива
                {
                    parsed = true;
                    data.channel = byte.Parse(spl[0].TrimEnd('\x0C'));
                    data.param = 40;
                    c = 4;       // в позиции 4 начинаются собственно данные
                }
                else if (func == 0x16) // ответ на запрос массива протокола
                {
                    // For function 0x16 channel and param come from fields 0 and 1, and fields 2
                    // to 14 are not read.
                    parsed = true;
                    data.channel = byte.Parse(spl[0].TrimEnd('\x0C'));
                    data.param = int.Parse(spl[1].TrimEnd('\x0C'));
                    c = 15;       // в позиции 15 начинаются собственно данные
                }

                // Each pass consumes one record: an optional channel and parameter header, a
                // value, then optionally a unit and a third field; a record ends at a field
                // carrying FF or at the last field.
                while (c < spl.Length)
                {
                    // While parsed is false, every record starts with its own channel and
                    // parameter; once it is set, the remaining records are read as bare values.
                    if (!parsed)
                    {
                        // A header that fails to parse after the first record is taken as a value
                        // instead; on the first record the error propagates and the whole parse
                        // returns false.
                        try
                        {
                            data.channel = byte.Parse(spl[c].TrimEnd('\x0C'));
                            c++;
                            data.param = int.Parse(spl[c].TrimEnd('\x0C'));
                            c++;
                        }
                        catch
                        {
                            // в ответе на чтение периода - нет канала и параметра
                            if (c > 1)
                                parsed = true;
                            else
                                throw;
                        }
                    }
                    sDataEmb val = new sDataEmb();
                    val.val = "";
                    val.ed = "";
                    val.dt = null;
                    // One-field record: e.g. a field "12.5\f" stores val 12.5 with an empty unit
                    // and no date.
                    bool end = spl[c].EndsWith("\x0C") || (!((c + 1) < spl.Length));
                    val.val = spl[c].TrimEnd('\x0C');
                    if (end)
                    {
                        data.ldata.Add(val);
                        if (useDump) WWErrors.ToConsole("<{0}.{1}> - {2}", data.channel, data.param, val.val);
                    }
                    else
                    {
                        // The second field is stored as the unit; if it ends the record, the
                        // record has no date.
                        c++;
                        end = spl[c].EndsWith("\x0C") || (!((c + 1) < spl.Length));
                        val.ed = spl[c].TrimEnd('\x0C');
                        if (end)
                        {
                            data.ldata.Add(val);
                            if (useDump) WWErrors.ToConsole("<{0}.{1}> - {2} {3}", data.channel, data.param, val.val, val.ed);
                        }
                        else
                        {
                            // For the third field, a slash between date and time is turned into a
                            // space so the dd-MM-yy HH:mm:ss pattern can match.
                            c++;
                            try
                            {
                                val.dt = DateTime.ParseExact(spl[c].TrimEnd('\x0C').Replace('/', ' '), "dd-MM-yy HH:mm:ss", null, System.Globalization.DateTimeStyles.None);
                            }
                            catch
                            {
                                // Otherwise the third and fourth fields are read as integers p1
                                // and p2, which also switches off per-record headers; a
                                // non-integer here fails the whole parse.
                                val.dt = null;
                                val.p1 = int.Parse(spl[c].TrimEnd('\x0C'));
                                c++;
                                val.p2 = int.Parse(spl[c].TrimEnd('\x0C'));
                                parsed = true;
                            }
                            data.ldata.Add(val);
                        }
                    }
                    // Steps past the record's last field so the next pass starts on a new record.
                    c++;
                }
                return (data.ldata.Count > 0);
            }
            catch (Exception)
            {
            }

            return false;
        }

        public override void HandShake(int repeat)
        {
            try
            {
                // Returns at once while the link is marked up; otherwise it tries up to repeat
                // times, sleeping handHTimeOut milliseconds between tries but not before the
                // first.
                if (handshake) return;
                bool first = true;
                int rp = repeat;
                while ((!handshake) && (rp > 0))
                {
                    if (!first) System.Threading.Thread.Sleep((int)handHTimeOut);
                    // запрашиваем инфо по версии прибора
                    if (ReadParam(0, 99, ref Buf, ref Len, false))
                    {
                        if (ParseAnswer(Buf, Len, ref Data))
                        {
                            WWErrors.ToConsole((Properties.CommonResource.cMeterVersion.Trim()) + " " + Data.ldata[0].val);
                        }
                        // The link counts as up once the version request gets a CRC-valid reply,
                        // even when its text does not parse.
                        handshake = true;
                    }
                    if (handshake)
                    {
                        // запрашиваем конфигурацию каналов
                        if (ReadParamIdx(0, 40, 0, 8, ref Buf, ref Len, false))
                        {
                            // Requests 8 entries of parameter 40, matching 8 groups of 16
                            // channels; each record's position becomes its index in
                            // ChannelsConfig.
                            if (ParseAnswer(Buf, Len, ref Data))
                            {
                                foreach (sDataEmb ddd in Data.ldata)
                                {
                                    // A record whose unit is not "б/р" is stored as sixteen '0'
                                    // characters, so ReadChannelsList rejects every channel of
                                    // that group; otherwise its value string is stored as the
                                    // group's map.
                                    if (ddd.ed != "б/р")
                                        ChannelsConfig.Add("".PadRight(16, '0'));
                                    else
                                    {
                                        ChannelsConfig.Add(ddd.val);
                                        WWErrors.ToConsole((Properties.CommonResource.lblCanals.Trim()) + "(" + ChannelsConfig.Count + ") :" + ddd.val);
                                    }
                                }
                            }
                        }
                    }
                    // After the configuration request the loop ends because handshake is true, so
                    // a failed configuration read is not retried here.
                    rp--;
                    first = false;
                }
            }
            catch (Exception ex)
            {
                // Any error is wrapped with the device caption and rethrown.
                string msgBase = Capt + Properties.CommonResource.cConnectionError;
                throw WWErrors.CatchException(ex, true, true, msgBase);
            }
        }

        public override DateTime GetTime()
        {
            try
            {
                // Parameters 60 and 61 of channel 0 are read in one frame; the first record is
                // taken as the date and the second as the time, joined with a space and parsed as
                // dd-MM-yy HH:mm:ss.
                if (ReadParam(0, new byte[] { 60, 61 }, 0, 0, ref Buf, ref Len, false))
                {
                    // A local sData is used here, so the shared Data field keeps its contents.
                    sData Data = new sData();
                    if (!ParseAnswer(Buf, Len, ref Data)) { throw new NoMessageException(); }
                    return DateTime.ParseExact(Data.ldata[0].val + " " +Data.ldata[1].val, "dd-MM-yy HH:mm:ss", null, System.Globalization.DateTimeStyles.None);
                }
                // A missing or unparsable reply becomes NoMessageException, wrapped like any other
                // error.
                throw new NoMessageException();
            }
            catch (Exception ex)
            {
                throw WWErrors.CatchException(ex, true, true, Capt + Properties.CommonResource.cReadDateTimeError2);
            }
        }

        public override void SetTime(DateTime newTime)
        {
            DateTime dtn = newTime.AddSeconds(1);
            if (!dtn.IsDaylightSavingTime())
            {
                dtn.AddHours(-2).IsDaylightSavingTime();
                return;    // здесь проверяем: попало ли время, которое мы вычли - в переход
            }
        }

        public override void LoadCurrent() { }

        /// <summary>
        /// чтение из базы припиятых каналов прибора
        /// </summary>
        private ArrayList ReadChannelsList()
        {
            // After one successful call the cache is returned as is, so ChannelsConfig must
            // already hold the device map when this first runs, or no channel is checked against
            // it.
            if (channels != null) return channels;
            // Selects links whose master is this feeder (idFider) to meters with a null dt_end,
            // optionally limited to the meters in SubDevicesString.
            string Sql = "select l.*, m.idSchet, m.serial from t_FiderLink l, t_schet m " +
                "where l.idSlave=m.idFiders and m.dt_end is null and l.idMaster=" + idFider;
            if (SubDevices != null) Sql += " and l.idslave in (select idfiders from t_schet where idschet in (" + SubDevicesString + "))";

            if (useDump) { WWErrors.ToConsole(Properties.CommonResource.logReadChannelConfig, this); }

            IDataReader myRead = null;
            channels = new ArrayList();
            try
            {
                // The shared connection is opened again through DBToolKit before the query.
                DBToolKit.sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
                myRead = SQLQuery.Select(Sql, DBToolKit.sqlConn, true);

                while (myRead.Read())
                {
                    Channel chan = new Channel();
                    chan.idSlaveFider = int.Parse(((IDataRecord)myRead)["idSlave"].ToString());
                    chan.idSlaveMeter = int.Parse(((IDataRecord)myRead)["idSchet"].ToString());
                    chan.Ch = int.Parse(((IDataRecord)myRead)["Channel"].ToString());
                    chan.Koef = double.Parse(((IDataRecord)myRead)["Koef"].ToString());
                    chan.Serial = ((IDataRecord)myRead)["Serial"].ToString();
                    chan.ModulNum = 0;
                    // Channels outside 1..128 are logged and skipped.
                    if (chan.Ch > 128 || chan.Ch <= 0)
                    {
                        WWErrors.ToConsole("Внимание! Задан неверный номер канала для счетчика SN=" + chan.Serial + ", счетчик пропущен. Номер канала должен быть 1..128");
                        continue;
                    }
                    else
                    {
                        // Example: channel 35 gives group (35-1)/16 = 2 and position (35-1)%16 =
                        // 2, so ChannelsConfig[2][2] must be '1' or '2'.
                        int cfgIdx = (chan.Ch - 1) / 16;
                        string cfg = cfgIdx < ChannelsConfig.Count ? ChannelsConfig[cfgIdx] : null;
                        // With no map for the group, or one shorter than 16 characters, the
                        // channel is accepted unchecked.
                        if (!String.IsNullOrEmpty(cfg) && cfg.Length >= 16)
                        {
                            int i = (chan.Ch - 1) % 16;
                            if (cfg[i] != '1' && cfg[i] != '2')
                            {
                                WWErrors.ToConsole("Внимание! Канал {0} не сконфигурирован на устройстве (установлен тип канала '{1}'), счетчик SN={2} пропущен.", chan.Ch, cfg[i], chan.Serial);
                                continue;
                            }
                        }
                    }
                    chan.Dr = int.Parse(((IDataRecord)myRead)["Dr"].ToString());
                    chan.Koef = double.Parse(((IDataRecord)myRead)["Koef"].ToString());
                    channels.Add(chan);
                    if (useDump) { WWErrors.ToConsole(Properties.CommonResource.cCounter+" " + ((IDataRecord)myRead)["serial"]?.ToString() + ", "+ Properties.CommonResource.lblDr.ToLower () + " " + chan.Dr.ToString() + ", "+ Properties.CommonResource.lblCanal.ToLower () + " " + chan.Ch.ToString(), this); }
                }
            }
            catch
            {
                // On any error the cache is cleared and the reader closed before rethrowing.
                channels = null;
                if (myRead != null) myRead.Close();
                throw;
            }
            if (myRead != null) myRead.Close();
            return channels;
        }

        /// <summary>
        /// чтение архивных данных
        /// </summary>
        public override void LoadArchiveData()
        {
            // Handshake comes first because it fills ChannelsConfig for ReadChannelsList; a failed
            // handshake ends the call without an exception.
            HandShake(Repeat);
            if (!handshake) { return; }

            try
            {
                WWErrors.ToConsole(Properties.CommonResource.logLoadArchiveData, this);
                // The list ends up in the channels field, which is what GetArcDataAll receives.
                ReadChannelsList();
                GetArcDataAll(channels);
            }
            catch (Exception ex)
            {
                string Msg = Capt + Properties.CommonResource.cLoadAcrhiveError;
                throw WWErrors.CatchException(ex,true,true,Msg);
            }
        }

        /// <summary>
        /// Получение архивных данных всех приборов 
        /// </summary>
        private void GetArcDataAll(ArrayList channels)
        {
            try
            {
                // Midnight of the current day; it bounds both the request range and the records
                // that are kept.
                DateTime today = DateTime.Today;
                foreach (Channel chan in channels)
                {
                    // A request that got no reply clears handshake and stops the remaining
                    // channels.
                    if (!handshake) { break; }
                    // дата последних архивных данных прибора
                    DateTime lastDate = GetLastDataBillingV2(chan.idSlaveMeter, PortID);
                    // если данные уже есть за сегодня - пропускаем счетчик
                    if (lastDate.Date >= today) continue;
                    // Statements are collected per channel and written in one batch.
                    List<string> lSql = new List<string>();

                    if (useDump) { WWErrors.ToConsole(Properties.CommonResource.logLoadArchiveDataFromDate.Trim() + " " + lastDate.ToString() + " SN=" + chan.Serial + " Ch=" + chan.Ch.ToString()); }

                    // Archive 213 is requested from the start of lastDate's day to today's
                    // midnight; a failed request skips the channel.
                    bool b = ReadArchiveDate((byte)chan.Ch, 213, lastDate.Date, today, ref Buf, ref Len, false);
                    if (b)
                    {
                        // Parsing fills the shared Data field, so its records are replaced for
                        // each channel.
                        if (ParseAnswer(Buf, Len, ref Data) == false)
                            continue;
                        // Records are walked from last to first and kept only with a date-time and
                        // a value, a date not before lastDate and a time not after today's
                        // midnight; e.g. with lastDate at 12:00 on some day, records of that day
                        // are dropped because their tm.Date is midnight, earlier than 12:00.
                        for (int i = Data.ldata.Count - 1; i >= 0; i--)
                        {
                            sDataEmb ddd = Data.ldata[i];
                            if (ddd.dt == null || String.IsNullOrEmpty(ddd.val)) continue;    // пустой архивный элемент
                            DateTime tm = ddd.dt.Value;
                            if (tm.Date < lastDate) continue;
                            if (tm > today) continue;
                            double val;
                            // Values that do not parse as double are skipped, and archive values
                            // are stored without applying Koef.
                            if (double.TryParse(ddd.val, out val))
                            {
                                // Each kept value becomes one AddToData call with the feeder id,
                                // the timestamp in MainVar.cDTime format, the value, Dr and fixed
                                // flag values.
                                lSql.Add(MainVar.MakeExecSQL("AddToData", chan.idSlaveFider.ToString() + ",'" + tm.ToString(MainVar.cDTime) + "'," + val.ToString() + ",1,1," + chan.Dr.ToString() + ",8,0, 255,1,0"));
                            }
                        }
                        // GetGrOK records that at least one batch was written.
                        if (lSql.Count > 0)
                        {
                            queryResult = lSql.ToArray();
                            ExecSqls();
                            GetGrOK = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string msgBase = Capt + Properties.CommonResource.cReadError;
                throw WWErrors.CatchException(ex, true, true, msgBase);
            }
        }

        /// <summary>
        /// чтение профиля
        /// </summary>
        public override void LoadProfileData()
        {
            // Same order as LoadArchiveData: handshake first, then the channel list, then the
            // per-channel reads.
            HandShake(Repeat);
            if (!handshake) { return; }

            try
            {
                ReadChannelsList();
                GetProfileDataAll(channels);
            }
            catch (Exception ex)
            {
                string Msg = Capt + Properties.CommonResource.cReadProfileError;
                throw WWErrors.CatchException(ex, true, true, Msg);
            }
        }

        /// <summary>
        /// Чтение профиля всех приборов
        /// </summary>
        /// <param name="channels">список каналов</param>
        private void GetProfileDataAll(ArrayList channels)
        {
            try
            {
                foreach (Channel chan in channels)
                {
                    if (!handshake) { break; }

                    // считываем профиль для прибора
                    DateTime begTime = GetLastPointProfilV2(chan.idSlaveMeter, PortID);
                    // begTime is the last stored profile point; lSql is created once per channel
                    // and gathers statements across all of that channel's days.
                    List<string> lSql = new List<string>();
                    WWErrors.ToConsole(Properties.CommonResource.cLoadProfileDataFrom + begTime.ToString() + " SN=" + chan.Serial + " Ch=" + chan.Ch.ToString() + ")");
                    // One day per pass, from begTime to the next midnight, until begTime passes
                    // today; a failed request or parse stops this channel.
                    while (begTime.Date <= DateTime.Today)
                    {
                        if (useDump) { WWErrors.ToConsole(String.Format(Properties.CommonResource.logReadProfileFromTo, begTime, begTime.Date.AddDays(1)) + " SN=" + chan.Serial + " Ch=" + chan.Ch.ToString()); }
                        // Archive 207 holds the profile points.
                        if (!ReadArchiveDate((byte)chan.Ch, 207, begTime, begTime.Date.AddDays(1), ref Buf, ref Len, false)) break;
                        if (!ParseAnswer(Buf, Len, ref Data)) break;

                        for (int i = Data.ldata.Count - 1; i >= 0; i--)
                        {
                            sDataEmb ddd = Data.ldata[i];
                            if (ddd.dt == null || String.IsNullOrEmpty(ddd.val)) continue;    // пустой архивный элемент
                            DateTime tm = ddd.dt.Value;
                            int out_flag = 0;

                            double val;
                            if (double.TryParse(ddd.val, out val))
                            {
                                // Profile values are scaled by Koef, e.g. 1.5 with Koef 40 stores
                                // 60.
                                val = val * chan.Koef;
                                // Interval number within the day, counted from 1: at 13:30 with
                                // meterInterval 30, (13*60+30)/30+1 = 28.
                                int num = (tm.Hour * 60 + tm.Minute) / meterInterval + 1;
                                lSql.Add(MainVar.MakeExecSQL("AddToData", chan.idSlaveFider.ToString() + ",'" + tm.ToString(MainVar.cDTime) + "'," + val.ToString() + ",1,1," + chan.Dr.ToString() + ",29," + out_flag.ToString() + ",255,100," + num.ToString()));
                            }
                        }
                        if (lSql.Count > 0)
                        {
                            queryResult = lSql.ToArray();
                            ExecSqls();
                            GetGrOK = true;
                        }
                        // After the first pass begTime is a midnight, so later passes request
                        // whole days.
                        begTime = begTime.Date.AddDays(1); // если данные за сегодня - закончатся и выйдем
                    }
                }
            }
            catch (Exception ex)
            {
                string msgBase = Capt + Properties.CommonResource.cReadError;
                throw WWErrors.CatchException(ex, true, true, msgBase);
            }
        }

        /// <summary>
        /// чтение параметров
        /// </summary>
        public override void LoadEnergyParam()
        {

        }

        public override void LoadLogEventData()
        {

        }
    }

}
