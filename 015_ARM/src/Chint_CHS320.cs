using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace ARM
{
    public class Chint_CHS320 : MeterDevice
    {
        /// <summary>
        /// Server address byte placed in every header and request. The constructor sets it to
        /// CallNum * 2 + 1, so the HDLC default "16" gives 33 and the noHdlc default "11" gives 23.
        /// </summary>
        byte iCall = 0;
        //2022-10-31 Сброс операций
        private int stepNum;
        /// <summary>
        /// Set when the version string read in the first HandShake starts with "ZTY001". CopyFrom
        /// carries it over, and LoadEnergyParam then uses its shorter name list and writes the
        /// extra angle value.
        /// </summary>
        private bool is1F = false;
        byte nRClient = 0;
        /// <summary>
        /// Receive sequence number written into bits 5-7 of every control byte; GetBuffer raises it
        /// once per received information frame. The setter wraps it to 0 at 8 in HDLC mode, where
        /// only three bits fit, so 7 + 1 becomes 0 there. In noHdlc mode it wraps at 100. The limit
        /// reads noHdlc at the moment of each assignment.
        /// </summary>
        private byte NRClient
        {
            get { return nRClient; }
            set
            {
                nRClient = value;
                if (nRClient >= (noHdlc ? 100 : 8))
                    nRClient = 0x00;
            }
        }
        byte nSClient = 0;
        /// <summary>
        /// Send sequence number for bits 1-3 of information frames, wrapping to 0 at 8.
        /// IFrameToServer post-increments it through this setter, so after 7 the next call uses 7
        /// and stores 0.
        /// </summary>
        private byte NSClient
        {
            get { return nSClient; }
            set
            {
                nSClient = value;
                if (nSClient >= 8) nSClient = 0x00;
            }
        }
        /// <summary>
        /// DISC is the control byte Close puts in its HDLC disconnect frame.
        /// </summary>
        const byte DISC = 0x53, UA = 0x73, SNRM = 0x93;
        /// <summary>
        /// Used as the single client address byte, placed right before the control byte, in every
        /// header from CreateHeader.
        /// </summary>
        readonly byte ClientLVL = 0x03;
        /// <summary>
        /// Selects the framing used everywhere. It is true by default and overridden by the NO_HDLC
        /// parameter in the constructor; it also picks the default call number and the wrap limit
        /// of NRClient.
        /// </summary>
        private bool noHdlc = true;
        /// <summary>
        /// GetBuffer gathers each reply's payload as text in this encoding and turns it back into
        /// bytes before returning, so the bytes callers see are the result of that round trip.
        /// </summary>
        readonly Encoding enCode = Encoding.GetEncoding(Device.CodePage);
        /// <summary>
        /// Power of ten applied to energy readings in LoadArchiveData, LoadCurrent and
        /// LoadProfileData; a raw 12345 becomes 123.45.
        /// </summary>
        readonly double scaler = -2;
        /// <summary>
        /// True until the first successful HandShake. While it is true, HandShake may check for
        /// echo and reads the serial number and the version. CopyFrom and UseRemoteCommand clear it
        /// early, so those reads are skipped.
        /// </summary>
        bool first = true;
        /// <summary>
        /// A single table reused by every parse. CreateHT clears it first, so each caller must read
        /// its values before the next CreateHT call.
        /// </summary>
        Hashtable HT = new Hashtable();

        #region Constructor
        /// <summary>
        /// Reads settings from the database row. NO_HDLC "1" keeps noHdlc true, any other non-empty
        /// value clears it, and a missing or empty one keeps the default true. NO_HDLC is read
        /// first because an empty CallNum takes its default, 11 or 16, from the mode. An empty
        /// password column gives a built-in default; otherwise the column is passed through
        /// decryptPassword.
        /// </summary>
        public Chint_CHS320(System.Data.IDataReader myRead, Connect con)
            : base(myRead, con)
        {
            if (MeterParam.ContainsKey("NO_HDLC") && !string.IsNullOrEmpty(MeterParam["NO_HDLC"].ToString()))
                this.noHdlc = (MeterParam["NO_HDLC"].ToString() == "1");
            if (myRead["CallNum"].ToString() == "")
                if (noHdlc)
                    nCall = "11";
                else
                    nCall = "16";
            
            else
                nCall = myRead["CallNum"].ToString();
            if (myRead["passw"].ToString() == "")
                password = "12345678";
            else
                password = decryptPassword(myRead["passw"].ToString());
            // int.Parse throws on a non-numeric CallNum. For "16" this gives 16 * 2 + 1 = 33.
            iCall = (byte)(int.Parse(nCall) * 2 + 1);
        }
        #endregion
        #region Static
        /// <summary>
        /// Reads the 12-byte clock layout: a big-endian year in bytes 0-1, month 2, day 3, hour 5,
        /// minute 6, second 7, and byte 8 passed as milliseconds; byte 4 and bytes 9-11 are
        /// ignored. Fields set to 0xff (0xFFFF for the year) count as unspecified: date parts come
        /// from DTCur and time parts become 0. Example: 07 E7 0C 01 .. 0E 1E 00 00 gives 2023-12-01
        /// 14:30:00. Out-of-range values, such as a day of 0, make the DateTime constructor throw.
        /// </summary>
        private static DateTime BytesToDate(DateTime DTCur, params byte[] bytesDT)
        {
            int year = bytesDT[0] * 0x100 + bytesDT[1];
            if (year == 65535) year = DTCur.Year;
            int month = bytesDT[2];
            if (month == 0xff) month = DTCur.Month;
            int day = bytesDT[3];
            if (day == 0xff) day = DTCur.Day;
            int hour = bytesDT[5];
            if (hour == 0xff) hour = 0;
            int min = bytesDT[6];
            if (min == 0xff) min = 0;
            int sec = bytesDT[7];
            if (sec == 0xff) sec = 0;
            int m100 = bytesDT[8];
            if (m100 == 0xff) m100 = 0;
            return new DateTime(year, month, day, hour, min, sec, m100);
        }
        /// <summary>
        /// This writes the 12-byte clock layout that BytesToDate reads. Example: year 2023 becomes
        /// 0x07, 0xE7. The day of week comes from DayOfWeek, with Sunday written as 7.
        /// </summary>
        private static void DateToBytes(byte[] bt, int off, DateTime dt)
        {
            byte b = (byte)(dt.Year / 256);
            bt[off] = b;
            bt[off + 1] = (byte)(dt.Year - (b * 256));
            bt[off + 2] = (byte)dt.Month;
            bt[off + 3] = (byte)dt.Day;
            bt[off + 4] = (byte)(dt.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)dt.DayOfWeek);
            bt[off + 5] = (byte)dt.Hour;
            bt[off + 6] = (byte)dt.Minute;
            bt[off + 7] = (byte)dt.Second;
            // Bytes 8 and 9 are always zero, so BytesToDate reads a value written here back with 0
            // milliseconds.
            bt[off + 8] = 0;
            bt[off + 9] = 0;
            // IsDST tests this same byte for 60, so it recognises the flag written here.
            bt[off + 10] = (byte)(dt.IsDaylightSavingTime() ? 60 : 128);
            bt[off + 11] = 0;
        }
        /// <summary>
        /// Looks only at byte 10 of a raw 12-byte clock value. LoadProfileData uses it on
        /// summer-to-winter changeover days to tell samples the meter marked as daylight time from
        /// the others.
        /// </summary>
        static bool IsDST(byte[] buf)
        {
            return buf[10] == 60;
        }

        /// <summary>
        /// Joins the first six bytes with commas, so {1, 0, 32, 7, 0, 255} becomes
        /// "1,0,32,7,0,255". The capture lists hold these comma strings, and ObisToQCode and the
        /// IndexOf calls compare against them, while CreateQueryData takes the dotted form.
        /// </summary>
        private static string BytesToLogName(byte[] bytes)
        {
            string s = "";
            for (int i = 0; i < 5; i++) s += bytes[i].ToString() + ",";
            s += bytes[5].ToString();
            return s;
        }

        /// <summary>
        /// Maps a comma-form name from the quality profile's column list to the code stored with
        /// AddToQuality. Any name not listed gives 0, which LoadQualityParams treats as a column to
        /// skip.
        /// </summary>
        private static int ObisToQCode(string lname)
        {
            switch (lname)
            {
                case "1,0,32,7,0,255": return 101;
                case "1,0,52,7,0,255": return 102;
                case "1,0,72,7,0,255": return 103;
                case "1,0,31,7,0,255": return 110;
                case "1,0,51,7,0,255": return 111;
                case "1,0,71,7,0,255": return 112;
                case "1,0,14,7,0,255": return 125;
                case "1,0,33,7,0,255": return 392;
                case "1,0,53,7,0,255": return 393;
                case "1,0,73,7,0,255": return 394;
                case "1,0,13,7,0,255": return 395;
                case "1,0,15,7,0,255": return 330;
                case "1,0,128,7,0,255": return 332;
            }
            return 0;
        }
        /// <summary>
        /// Converts the bytes of one tagged value into an object chosen by its tag. Multi-byte
        /// numbers arrive high byte first and are reversed in place before BitConverter reads them
        /// on a little-endian machine, which also changes the caller's array; tag 18 with 0x01,
        /// 0x2C gives the ushort 300. Tags 4 and 9 return the array itself and tag 10 decodes
        /// UTF-16. A tag not listed returns null.
        /// </summary>
        private static object GetValue(byte type, params byte[] data)
        {
            object value = null;
            switch (type)
            {
                case 3:
                    value = BitConverter.ToBoolean(data, 0);
                    break;
                case 4:
                    value = data;
                    break;
                case 5:
                    Array.Reverse(data);
                    value = BitConverter.ToInt32(data, 0);
                    break;
                case 6:
                    Array.Reverse(data);
                    value = BitConverter.ToUInt32(data, 0);
                    break;
                case 9:
                    value = data;
                    break;
                case 10:
                    value = Encoding.Unicode.GetString(data);
                    break;
                case 15:
                    // Turns the byte into a signed value, so 0xFE becomes -2. LoadEnergyParam
                    // reads its scalers through this path.
                    if (data[0] > 127)
                        value = (sbyte)(data[0] - 0x100);
                    else
                        value = (sbyte)data[0];
                    break;
                case 16:
                    Array.Reverse(data);
                    value = BitConverter.ToInt16(data, 0);
                    break;
                case 0x11:
                // Tags 0x11 and 0x16 both return the raw byte.
                case 0x16:
                    value = data[0];
                    break;
                case 18:
                    Array.Reverse(data);
                    value = BitConverter.ToUInt16(data, 0);
                    break;
                case 21:
                    Array.Reverse(data);
                    value = BitConverter.ToUInt64(data, 0);
                    break;

            }
            return value;
        }
        #endregion
        #region Управление
        /// <summary>
        /// Builds a supervisory control byte from the receive number in bits 5-7, 0x10 as the poll
        /// bit, funk shifted left by one, and 1 in bit 0. With NRClient 2 and funk 0 it gives 0x40
        /// + 0x10 + 0 + 1 = 0x51, the acknowledgement GetBuffer sends between frames.
        /// </summary>
        private byte SFrame(byte funk)
        {
            return (byte)((NRClient << 5) + 0x10 + (funk << 1) + 1);
        }
        /// <summary>
        /// Builds an information control byte from the receive number in bits 5-7, the last flag in
        /// bit 4, the send number in bits 1-3 and 0 in bit 0. It advances NSClient, so every call
        /// uses up a send number, even in noHdlc mode where FunctionWithData drops the byte; call
        /// it once per frame. Example: NRClient 1, NSClient 3 and last true give 0x20 + 0x10 + 0x06
        /// = 0x36 and leave NSClient at 4.
        /// </summary>
        private byte IFrameToServer(bool last)
        {
            return (byte)((NRClient << 5) + (Convert.ToByte(last) << 4) + ((NSClient++) << 1));
        }

        /// <summary>
        /// Reads one complete reply to the last request and returns its payload without protocol
        /// headers. Each pass reads one frame, acknowledges it or asks for the next data block, and
        /// appends the data part to s_ret until the reply is complete. isHS makes it return after
        /// the first frame. A ReadTm of 0 uses ReadTimeout. SendBuffer is the request just written;
        /// in HDLC mode it is sent again when a read fails before any acknowledgement went out.
        /// </summary>
        private byte[] GetBuffer(bool isHS, uint ReadTm, byte[] SendBuffer)
        {
            if (ReadTm == 0) ReadTm = ReadTimeout;

            byte[] buffer, rBuffer;
            byte[] retError = null;
            int reapeat = 0;
            byte conf = 0;
            bool lastBlock = true;
            bool toClient = true;
            bool end = false;
            bool response = false;
            string s_ret = "";
            // The first read takes only the header up to the length field: the 8 bytes of the
            // noHdlc wrapper, or the opening flag and two format bytes of an HDLC frame.
            if (noHdlc)
                buffer = new byte[8];
            else
                buffer = new byte[3];
            while (!end)
            {
                try
                {
                    //4.3.2022 Ждать ответа
                    if (!noHdlc)
                        System.Threading.Thread.Sleep((int)DelayHD);
                    if (!noHdlc)
                    {
                        if (comPort is NetworkPort)
                            comPort.Read(ReadTm, buffer, buffer.Length);
                        else
                            comPort.Read(ReadTm, buffer, 0x7e, buffer.Length);
                        // The HDLC length byte counts the frame from the format field to the frame
                        // check. Two of those bytes are already read and the closing flag adds
                        // one, so length - 1 bytes remain; a length of 0x1F leaves 30 bytes to
                        // read.
                        rBuffer = new byte[(buffer[2] - 1)];
                    }
                    else
                    {
                        comPort.Read(ReadTm, buffer, 0x00, buffer.Length);
                        // Wrapper bytes 6-7 give the payload length high byte first, as
                        // AddStartStopFlag writes it, so 0x00, 0x1A means 26 more bytes.
                        rBuffer = new byte[(0x100 * buffer[6] + buffer[7])];
                    }

                    comPort.Read(ReadTm, rBuffer, rBuffer.Length);
                    // Header and body are joined, so all offsets below count from the start of the
                    // frame as received.
                    byte[] full = new byte[buffer.Length + rBuffer.Length];
                    Array.Copy(buffer, full, buffer.Length);
                    Array.Copy(rBuffer, 0, full, buffer.Length, rBuffer.Length);
                    rBuffer = full;
                }
                catch (Exception ex)
                {
                    //2022-04-02 повторы
                    if (!noHdlc)
                        if ((reapeat < 3) && (!isHS))
                        {
                            // Reached after a failed read in HDLC mode outside a handshake while
                            // fewer than three resends of retError have been made. If an
                            // acknowledgement or next-block request already went out, it is
                            // written again. Otherwise, the supervisory acknowledgement is sent,
                            // its reply is read by a nested GetBuffer, and the original request is
                            // written again, with up to three tries. In noHdlc mode, during a
                            // handshake, or once the tries run out, the error is rethrown with the
                            // original text.
                            if (useDump)
                            {
                                if (retError != null)
                                    WWErrors.ToConsole(Properties.CommonResource.logPacketReadError, this);
                                else
                                    WWErrors.ToConsole(Properties.CommonResource.logReadPacketError, this);
                            }
                            if (retError != null)
                            {
                                comPort.Write(WriteTimeout, DelayHD, retError);
                                reapeat++;
                                continue;
                            }
                            else
                                if (SendBuffer != null)
                            {
                                bool resent = false;
                                for (int i = 0; i < 3; i++)
                                {
                                    comPort.Write(WriteTimeout, DelayHD, AddStartStopFlag(CreateHeader(0x00, iCall, SFrame(0x00))));
                                    try
                                    {
                                        GetBuffer(false, ReadTm, null);
                                        comPort.Write(WriteTimeout, DelayHD, SendBuffer);
                                        resent = true;
                                        break;
                                    }
                                    catch { }
                                }
                                if (!resent)
                                    throw new Exception(ex.ToString());
                                continue;
                            }
                        }
                    throw new Exception(ex.ToString());
                }
                // The resend count starts over after each good frame, so the limit applies per
                // frame rather than per reply.
                reapeat = 0;

                //длина буфера без заголовка
                int indexHsh = noHdlc ? 6 : 0;
                //длина буфера без CRC
                int indexCrc = noHdlc ? 0 : 3;
                // In HDLC mode the whole frame must pass DlmsUtils.CheckCrc, or the reply is
                // abandoned with an exception. From here on, indexCrc drops the last three HDLC
                // bytes, the two-byte frame check and the closing flag, from every copied payload.
                if (!noHdlc && !DlmsUtils.CheckCrc(rBuffer))
                {
                    throw new Exception(Properties.CommonResource.cWrongCrc);
                }
                // An HDLC handshake reply is returned whole, header included, after its first
                // frame; HandShake only checks that at least 20 bytes came back.
                if (!noHdlc && isHS)
                {
                    s_ret += enCode.GetString(rBuffer, 0, rBuffer.Length - indexCrc);
                    break;
                } //Handshake
                // In noHdlc mode, a handshake reply, or a response whose first byte is 0xC4 or
                // 0xC5 followed by 1, is taken as complete. indexHsh is 6 because the wrapper puts
                // the response at offset 8 where HDLC frames put it at 14. For 0xC4 the copy
                // starts 4 bytes in, at offset 12. For 0xC5 and handshakes it starts at 8 with the
                // tag kept, which is the 4-byte form SetTime checks.
                if (noHdlc && (isHS || ((rBuffer[8] == 0xC4 || rBuffer[8] == 0xC5) && (rBuffer[9] == 0x01))))
                {
                    //Handshake
                    int al = isHS ? 0 : (rBuffer[8] == 0xC5 ? 0 : 4);
                    s_ret += enCode.GetString(rBuffer, 8 + al, rBuffer.Length - 8 - al);
                    break;
                }
                // The HDLC frame type comes from the low two bits of the control byte at offset 8:
                // 0 or 2 is an information frame, 1 a supervisory frame and 3 an unnumbered frame.
                // Every noHdlc message is handled as an information frame.
                int frame = noHdlc ? 2 : rBuffer[8] & 3;
                switch (frame)//TYPE FRAME check
                {
                    case 0: //I - frame
                    case 2:
                        // Each received information frame advances the receive number carried by
                        // the next acknowledgement or request.
                        NRClient++;
                        if (toClient)
                        {//First decode
                            // Only the first frame of a reply is checked for the 0xC4 response
                            // tag: at offset 8 in noHdlc mode, and at offset 14 after 0xE6, 0xE7
                            // in HDLC mode.
                            if ((noHdlc && rBuffer[8] == 0xC4) || (!noHdlc && rBuffer[11] == 0xe6 && rBuffer[12] == 0xe7 && rBuffer[14] == 0xC4))
                            {
                                // The byte after the tag chooses between a plain response (1) and
                                // a response in data blocks (2); other values append nothing here.
                                switch (rBuffer[15 - indexHsh])
                                {//Give Response/Request, invokie/proprity
                                    case 0x01://Обычный ответ на запрос get
                                        // Plain response data starts 4 bytes after the tag, at
                                        // offset 18 in HDLC or 12 in noHdlc mode.
                                        int i1 = 18 - indexHsh;
                                        s_ret += enCode.GetString(rBuffer, i1, rBuffer.Length - i1 - indexCrc);
                                        lastBlock = true;
                                        if (noHdlc)
                                        {
                                            response = true;
                                            end = true;
                                        }
                                        break;
                                    case 0x02://С блоками данных
                                        // A non-zero byte 3 bytes after the tag marks the last
                                        // block.
                                        if (rBuffer[17 - indexHsh] != 0x00)
                                            lastBlock = true;
                                        else
                                            lastBlock = false;
                                        int i2 = 0x00;
                                        // The block's data length starts at offset 23 (17 in
                                        // noHdlc mode). A first byte above 0x80 gives, in its low
                                        // two bits, how many length bytes follow. Example: 0x82
                                        // gives i2 = 2, so data starts at 24 + 2 = 26, while a
                                        // one-byte length such as 0x40 leaves the start at 24.
                                        if (rBuffer[23 - indexHsh] > 0x80)
                                            i2 = (rBuffer[23 - indexHsh] & 0x03);
                                        int index = (24 - indexHsh + i2);
                                        s_ret += enCode.GetString(rBuffer, index, rBuffer.Length - index - indexCrc);
                                        // In noHdlc mode the receive number restarts at 0 once the
                                        // last block has arrived.
                                        if (noHdlc && lastBlock)
                                            NRClient = 0;
                                        break;
                                }
                            }
                            else
                            {
                                // Frames without the 0xC4 tag are appended from offset 14 when the
                                // 0xE6, 0xE7 prefix is present, and from offset 11 otherwise. In
                                // noHdlc mode they are appended from offset 8.
                                if (!noHdlc)
                                {
                                    if ((rBuffer[11] == 0xe6) && (rBuffer[12] == 0xe7))//Если определены AARE
                                        s_ret += enCode.GetString(rBuffer, 14, rBuffer.Length - 14 - indexCrc);
                                    else
                                        s_ret += enCode.GetString(rBuffer, 11, rBuffer.Length - 11 - indexCrc);
                                }
                                else
                                    s_ret += enCode.GetString(rBuffer, 8, rBuffer.Length - 8);
                            }
                            // In HDLC mode only the first frame of a reply is inspected for tags.
                            if (!noHdlc)
                                toClient = false;
                        }
                        else
                        {
                            // Later HDLC segments are appended unchanged from offset 11.
                            if (!noHdlc)
                            {
                                s_ret += enCode.GetString(rBuffer, 11 - indexHsh, rBuffer.Length - 11 - indexHsh - indexCrc);
                            }
                        }
                        // The reply counts as fully received when the HDLC format byte is exactly
                        // 0xA0, with no segmentation bit, or, in noHdlc mode, when byte 11 is
                        // non-zero. A noHdlc 0xC4 response with a non-zero byte 9 is also taken as
                        // its last block.
                        if (noHdlc && rBuffer[11] != 0x00 || (!noHdlc && rBuffer[1] == 0xa0))
                        {
                            response = true;
                            if (noHdlc && rBuffer[8] == 0xc4 && rBuffer[9] != 0x00)
                                lastBlock = true;
                        }
                        // While segments are still coming, an acknowledgement carrying NRClient is
                        // sent: a supervisory frame in HDLC mode, a short fixed message in noHdlc
                        // mode. It is kept in retError so that a failed read can send it again.
                        if (!response || isHS)
                        {
                            if (noHdlc)
                                retError = AddStartStopFlag(new byte[] { 0xc0, 0x02, 0x40, 0x00, 0x00, 0x00, NRClient });
                            else
                                retError = AddStartStopFlag(CreateHeader(0x00, iCall, SFrame(0x00)));
                            comPort.Write(WriteTimeout, DelayHD, retError);
                        }
                        else
                            if (!lastBlock)
                        {
                            response = false;
                            toClient = true;
                            byte toSend = IFrameToServer(true);
                            // A complete reply that is not the last block is followed by a request
                            // for the next one. Its last byte is the running block number conf, so
                            // the first such request carries 1 and the next 2. toClient is set
                            // again so that the new block's first frame is decoded by its tags.
                            byte[] tA = new byte[] { 0xe6, 0xe6, 0x00, 0xc0, 0x02, 0x00, 0x00, 0x00, 0x00, 0x00 };
                            tA[9] = conf = (byte)(conf + 1);
                            retError = AddStartStopFlag(FunctionWithData(iCall, toSend, tA));
                            comPort.Write(WriteTimeout, DelayHD, retError);
                        }
                        else
                            end = true;
                        break;
                    // A supervisory frame carries no data. If a block reply is unfinished, the
                    // next block is requested; otherwise the read ends.
                    case 1://S - frame
                        if (!lastBlock)
                        {
                            response = false;
                            byte[] tA = new byte[] { 0xe6, 0xe6, 0x00, 0xc0, 0x02, 0x00, 0x00, 0x00, 0x00, 0x00 };
                            tA[9] = conf = (byte)(conf + 1);
                            retError = AddStartStopFlag(FunctionWithData(iCall, IFrameToServer(true), tA));
                            comPort.Write(WriteTimeout, DelayHD, retError);
                        }
                        else
                            end = true;
                        break;
                    case 3:
                        // For an unnumbered frame, the read starts over through a nested GetBuffer
                        // and its result is returned.
                        if (!isHS)
                        {
                            try
                            {
                                if (useDump)
                                    WWErrors.ToConsole(Properties.CommonResource.logReadRepeat, this);
                                return GetBuffer(false, ReadTm, null);
                            }
                            catch { }
                        }
                        end = true;
                        // If the nested read also failed, the reply is just the control byte at
                        // offset 8.
                        s_ret = enCode.GetString(rBuffer, 8, 1);
                        break;
                }
            }
            // s_ret holds the joined payload as text, so it is turned back into bytes with the
            // same encoding.
            return enCode.GetBytes(s_ret);
        }

        /// <summary>
        /// Builds an 8-byte header: format 0xA0, the length byte, four address bytes ending in
        /// numMeter, the client byte and the control byte. In HDLC mode, DlmsUtils.DLMSCrcBuf adds
        /// the header check, which is why FunctionWithData copies 10 header bytes.
        /// </summary>
        private byte[] CreateHeader(byte length, byte numMeter, byte func)
        {
            if (noHdlc)
            {
                return new byte[] { 0xa0, length, 0x00, 0x00, 0x00, numMeter, ClientLVL, func };
            }
            else
            {
                byte[] buffer = new byte[] { 0xa0, length, 0x00, 0x02, 0x00, numMeter, ClientLVL, func };
                return DlmsUtils.DLMSCrcBuf(buffer);
            }
        }

        /// <summary>
        /// In noHdlc mode, the first three bytes of data are dropped and the rest is returned,
        /// since AddStartStopFlag later adds the 8-byte wrapper; numMeter and funk are then unused.
        /// In HDLC mode, the frame is the 10-byte header, the data and the two-byte frame check
        /// that DLMSCrcBuf adds, and the header's length byte counts all of them. Example: the
        /// 16-byte block from CreateQueryData gives length 26 and a length byte of 28.
        /// </summary>
        private byte[] FunctionWithData(byte numMeter, byte funk, params byte[] data)
        {
            if (noHdlc)
            {//INFO с иечтом 3 начинается буффер класса. Подставляются заголовок[8]
                byte[] retBuffer = new byte[data.Length - 3];
                Array.Copy(data, 3, retBuffer, 0, retBuffer.Length);
                return retBuffer;
            }
            else
            {
                byte length = (byte)(data.Length + 8 + 2);
                byte[] retBuffer = new byte[length];
                byte[] header = CreateHeader((byte)(length + 2), numMeter, funk);
                Array.Copy(header, retBuffer, length - data.Length);
                Array.Copy(data, 0, retBuffer, length - data.Length, data.Length);
                return DlmsUtils.DLMSCrcBuf(retBuffer);
            }
        }

        /// <summary>
        /// In noHdlc mode, adds an 8-byte wrapper whose bytes 6-7 hold the payload length high byte
        /// first. BitConverter gives the low byte first on little-endian machines, hence d[1]
        /// before d[0]; 13 payload bytes give 0x00, 0x0D. In HDLC mode, the frame is enclosed in
        /// 0x7e flags.
        /// </summary>
        private byte[] AddStartStopFlag(params byte[] buffer)
        {
            byte[] retBuffer;
            if (noHdlc)
            {
                retBuffer = new byte[buffer.Length + 8];
                byte[] head = new byte[] { 0x00, 0x01, 0x00, 0x11, 0x00, 0x01, 0x00, 0x00 };//17,1 INFO
                byte[] d = BitConverter.GetBytes((UInt16)buffer.Length);
                head[6] = d[1];
                head[7] = d[0];
                Array.Copy(head, 0, retBuffer, 0, head.Length);
                Array.Copy(buffer, 0, retBuffer, 8, buffer.Length);
            }
            else
            {
                retBuffer = new byte[buffer.Length + 2];
                retBuffer[0] = 0x7e;
                retBuffer[retBuffer.Length - 1] = 0x7e;
                Array.Copy(buffer, 0, retBuffer, 1, buffer.Length);
            }
            return retBuffer;
        }

        #endregion
        #region Данные
        /// <summary>
        /// Builds a request for one attribute of one object. Bytes 7-14 of the block are the class
        /// id, the six parts of the dotted name and the attribute index. A name with fewer than six
        /// parts throws IndexOutOfRangeException, and a part above 255 throws OverflowException.
        /// Each call uses up one send number through IFrameToServer.
        /// </summary>
        private byte[] CreateQueryData(byte Class_id, byte Attr_index, string log_name)
        {
            string[] nameParts = log_name.Split('.');
            return AddStartStopFlag(FunctionWithData(iCall, IFrameToServer(true), new byte[] { 0xe6, 0xe6, 0x00, 0xC0, 0x01, 0x00, 0x00, Class_id,
            Convert.ToByte(nameParts[0]),Convert.ToByte(nameParts[1]),Convert.ToByte(nameParts[2]),Convert.ToByte(nameParts[3]),Convert.ToByte(nameParts[4]),Convert.ToByte(nameParts[5]), 
            Attr_index, 0x00}));
        }
        /// <summary>
        /// Flattens a tagged reply into HT under consecutive integer keys from 0, in the order the
        /// values appear. Array (0x01) and structure (0x02) tags are skipped with their count byte
        /// and get no key, so nested values end up side by side. Example: 02 02 09 02 41 42 12 00
        /// 3C gives key 0 = byte[] {0x41, 0x42} and key 1 = ushort 60. Value types follow GetValue,
        /// and date-time values (0x19) are kept as 12 raw bytes.
        /// </summary>
        public static void CreateHT(byte[] data, bool profile, Hashtable HT)
        {
            HT.Clear();
            try
            {
                int key = 0;
                for (int i = 0; i < data.Length; )
                {
                    byte[] val;
                    int length;
                    switch (data[i])
                    {
                        //Add nulls extra date
                        case 0:
                        case 0xFA:
                            // Null values (0 and 0xFA) get the -123456789 placeholder only when
                            // profile is set. The calls in this class pass false, so nulls take no
                            // key and later values move up.
                            if (profile)
                                HT.Add(key++, (int)-123456789);
                            i++;
                            break;
                        // The count byte after an array or structure tag is skipped unread, so
                        // counts play no part in grouping values.
                        case 0x01://Массив
                            i += 2;
                            break;
                        case 0x02://
                            i += 2;
                            break;
                        case 0x03: //Логическое значение
                            length = 1;
                            val = new byte[length];
                            Array.Copy(data, i + 1, val, 0, val.Length);
                            HT.Add(key++, GetValue(0x03, val));
                            i += (length + 1);
                            break;
                        case 0x04: //строка битов
                            // The bit count is turned into bytes as (bits+7)/8. Example: 16 bits
                            // become 2 bytes.
                            length = (data[i + 1] + 7) / 8;
                            val = new byte[length];
                            Array.Copy(data, i + 2, val, 0, val.Length);
                            HT.Add(key++, GetValue(0x04, val));
                            i += (length + 2);
                            break;
                        case 0x05: //Двоичный интеджер 4 байта
                            length = 4;
                            val = new byte[length];
                            Array.Copy(data, i + 1, val, 0, val.Length);
                            HT.Add(key++, GetValue(0x05, val));
                            i += (length + 1);
                            break;
                        case 0x09://null 0x09
                            length = data[i + 1];
                            val = new byte[length];
                            Array.Copy(data, i + 2, val, 0, val.Length);
                            HT.Add(key++, GetValue(0x09, val));
                            i += (length + 2);
                            break;
                        case 0x0A:
                            length = data[i + 1];
                            val = new byte[length];
                            Array.Copy(data, i + 2, val, 0, val.Length);
                            HT.Add(key++, GetValue(10, val));
                            i += (length + 2);
                            break;
                        case 0x10:
                            length = 2;
                            val = new byte[length];
                            Array.Copy(data, i + 1, val, 0, val.Length);
                            HT.Add(key++, GetValue(16, val));
                            i += 3;
                            break;
                        case 0x11:
                            length = 1;
                            val = new byte[length];
                            Array.Copy(data, i + 1, val, 0, val.Length);
                            HT.Add(key++, GetValue(0x11, val));
                            i += 2;
                            break;
                        case 0x12:
                            length = 2;
                            val = new byte[length];
                            Array.Copy(data, i + 1, val, 0, val.Length);
                            HT.Add(key++, GetValue(18, val));
                            i += 3;
                            break;
                        case 0x0f:
                            length = 1;
                            val = new byte[length];
                            Array.Copy(data, i + 1, val, 0, val.Length);
                            HT.Add(key++, GetValue(0x0F, val));
                            i += 2;
                            break;
                        case 0x15:
                            length = 8;
                            val = new byte[length];
                            Array.Copy(data, i + 1, val, 0, val.Length);
                            HT.Add(key++, GetValue(0x15, val));
                            i += (length + 1);
                            break;
                        case 0x16:
                            length = 1;
                            val = new byte[length];
                            Array.Copy(data, i + 1, val, 0, val.Length);
                            HT.Add(key++, GetValue(0x16, val));
                            i += (length + 1);
                            break;
                        case 0x06:
                            length = 4;
                            val = new byte[length];
                            Array.Copy(data, i + 1, val, 0, val.Length);
                            HT.Add(key++, GetValue(0x06, val));
                            i += (length + 1);
                            break;
                        case 0x19: //Date and time
                            length = 12;
                            val = new byte[length];
                            Array.Copy(data, i + 1, val, 0, val.Length);
                            HT.Add(key++, GetValue(0x09, val));
                            i += (length + 1);
                            break;
                        case 0xFF:
                            i++;
                            break;
                        // Any other tag stops parsing with an exception that names the byte and
                        // its index.
                        default:
                            throw new Exception("Error, incorrect byte=0x" + data[i].ToString("X2") + " curIndex=" + i);
                    }
                }
            }
            catch
            {
                // On any parse error HT is emptied before the error is rethrown, so no half-filled
                // table is left behind.
                HT.Clear();

                // A 6-byte reply starting 0xE6, 0xE7 with 0xD8 at index 3 is also reported through
                // WWErrors as a wrong password before the rethrow.
                if ((data != null) && (data.Length == 6) && (data[0] == 0xe6) && (data[1] == 0xe7) && (data[3] == 0xd8))
                    WWErrors.CatchException(new Exception(), true, true, Properties.CommonResource.cWrongPassword);
                throw;
            }
        }

        #endregion
        #region ОРАС
        /// <summary>
        /// Opens an association once per session. It returns at once while handshake is set;
        /// otherwise it resets both frame counters and sends the password request up to repeat
        /// times until a reply of at least 20 bytes arrives. On the first session it also reads the
        /// serial number and the version. Any failure, including running out of attempts, is
        /// rethrown through WWErrors.CatchException with the connection error text.
        /// </summary>
        public override void HandShake(int repeat)
        {
            try
            {
                if (handshake) return;
                ClearInputDataExt(true, true);
                // Echo detection runs only for the first HDLC session on a non-network port.
                if (first && !noHdlc && !(comPort is NetworkPort))
                    comPort.UseEcho = CheckEcho();
                // With UseRemoteCommand, first is cleared before the loop, so the serial number
                // and version are not read.
                if (UseRemoteCommand)
                    first = false;
                // Both counters restart at 0 for a new association, so the password request goes
                // out with send number 0.
                NSClient = 0;
                NRClient = 0;
                int r = 0;
                byte[] rsp;
                // A repeat of 0 skips the loop and fails at once, since r then equals repeat.
                while (r < repeat)
                {
                    // The encoded password is cut or zero-padded to exactly 8 bytes, so a
                    // 4-character password leaves bytes 4-7 at 0, and it sits at a fixed place in
                    // the request.
                    byte[] pwd = new byte[8];
                    byte[] s = enCode.GetBytes(password);
                    for (int i = 0; i < 8; i++)
                    {
                        if (s.Length > i)
                            pwd[i] = s[i];
                        else
                            pwd[i] = 0;
                    }
                    comPort.Write(
                    this.WriteTimeout, DelayHD,
                    AddStartStopFlag(FunctionWithData(iCall, IFrameToServer(true),
                    0xe6, 0xe6, 0x00, 0x60, 0x36, 0xa1, 0x09, 06, 07, 0x60, 0x85, 0x74, 0x05, 0x08, 0x01, 0x01, 0x8a, 0x02, 0x07, 0x80, 0x8b, 0x07, 0x60, 0x85, 0x74, 0x05, 0x08, 0x02, 0x01, 0xac, 0x0a,
                    0x80, 08, pwd[0], pwd[1], pwd[2], pwd[3], pwd[4], pwd[5], pwd[6], pwd[7],
                    0xbe, 0x10, 0x04, 0x0e, 0x01, 00, 00, 00, 0x06, 0x5f, 0x1f, 0x04, 00, 00, 0x7e, 0x1f, 0x04, 0xb0)));
                    try//Get Handashake ответ - по нему определяется прошел ли Handshake
                    {
                        // A failing, missing or short reply uses up one attempt, and the request
                        // is sent again.
                        rsp = GetBuffer(true, 0, null);
                        if (rsp == null || rsp.Length < 20)
                            throw new NoMessageException();
                    }
                    catch
                    {
                        r++;
                        continue;
                    }

                    // A failed serial number read also uses up an attempt and repeats the whole
                    // association request.
                    if (first)
                        try
                        {//Serial
                            WWErrors.ToConsole(Properties.CommonResource.logGetSerial, this);
                            byte[] buf = CreateQueryData(0x01, 0x02, "0.0.96.1.0.255");
                            comPort.Write(WriteTimeout, DelayHD, buf);
                            rsp = GetBuffer(false, 0, buf);
                            if (rsp.Length > 0x03)
                            {
                                CreateHT(rsp, false, HT);
                                // The first parsed value holds the serial number as ASCII bytes.
                                // ulong.TryParse leaves MeterSerial at 0 if that text is not a
                                // number.
                                ulong.TryParse(Encoding.ASCII.GetString((byte[])HT[0x00]), out MeterSerial);
                                WWErrors.ToConsole(Properties.CommonResource.logMeterSerial + Encoding.ASCII.GetString((byte[])HT[0x00]), this);
                            }
                        }
                        catch
                        {
                            r++;
                            continue;
                        }
                    // The version read ends the loop whether it works or not, so a version error
                    // never fails the handshake.
                    if (first)
                        try
                        {//Version
                            WWErrors.ToConsole(Properties.CommonResource.cSwVerionRequest, this);
                            //Версия
                            byte[] buf = CreateQueryData(0x01, 0x02, "0.0.42.0.0.255");
                            comPort.Write(WriteTimeout, DelayHD, buf);
                            rsp = GetBuffer(false, 0, buf);
                            if (rsp.Length > 0x03)
                            {
                                CreateHT(rsp, false, HT);
                                if (HT.Count >= 0x01)
                                {
                                    string ips = Encoding.ASCII.GetString((byte[])HT[0x00]);
                                    is1F = ips.StartsWith("ZTY001");
                                    WWErrors.ToConsole(Properties.CommonResource.cMeterVersion.Trim() + " " + ips, this);
                                }
                            }
                            break;
                        }
                        catch
                        {
                            break;
                        }
                    // With first already false, a good association reply is enough to leave the
                    // loop.
                    break;
                }//while
                // Every attempt failed, so r has reached repeat.
                if (r == repeat)
                    throw new NoMessageException();
                first = false;
                handshake = true;
            }
            catch (Exception ex)
            {
                string mess = this.Capt + Properties.CommonResource.cConnectionError;
                throw WWErrors.CatchException(ex, true, true, mess);
            }
        }
        /// <summary>
        /// Copies the address, password, mode and is1F result from another Chint_CHS320 and clears
        /// first, so this instance's next HandShake skips the echo check and the serial and version
        /// reads. Any other device type is ignored.
        /// </summary>
        public override void CopyFrom(MeterDevice dev)
        {
            if (dev != null && dev is Chint_CHS320)
            {
                first = false;
                this.nCall = (dev as Chint_CHS320).nCall;
                this.iCall = (dev as Chint_CHS320).iCall;
                this.password = (dev as Chint_CHS320).password;
                this.noHdlc = (dev as Chint_CHS320).noHdlc;
                this.is1F = (dev as Chint_CHS320).is1F;
            }
        }
        /// <summary>
        /// Sends a release message in noHdlc mode or a DISC frame in HDLC mode, reads one reply and
        /// ignores any error. handshake ends up false in every case, so the next HandShake opens a
        /// new association.
        /// </summary>
        public override void Close()
        {
            try
            {
                WWErrors.ToConsole(Properties.CommonResource.logMeterClose + " ", this);
                if (handshake)
                {
                    if (noHdlc)
                        comPort.Write(WriteTimeout, DelayHD, AddStartStopFlag(new byte[] { 0x62, 0x03, 0x80, 0x01, 0x00 }));//Release Request
                    else
                        comPort.Write(WriteTimeout, DelayHD, AddStartStopFlag(CreateHeader(0x0A, iCall, DISC)));
                    // isHS makes GetBuffer return after a single frame.
                    GetBuffer(true, 0, null);
                    handshake = false;
                }
            }
            catch { }
            finally
            {
                handshake = false;
            }
        }
        #endregion

        #region Время/время
        /// <summary>
        /// Reads attribute 2 of class 8, object 0.0.1.0.0.255, after HandShake. The reply must
        /// parse to exactly one value; otherwise the result stays DateTime(0), which is 0001-01-01.
        /// Because that value is also passed to BytesToDate, a wildcard year, month or day becomes
        /// 1.
        /// </summary>
        public override DateTime GetTime()
        {
            DateTime ret = new DateTime(0);
            try
            {
                HandShake(Repeat);
                byte[] dt = CreateQueryData(0x08, 0x02, "0.0.1.0.0.255");
                comPort.Write(WriteTimeout, DelayHD, dt);
                CreateHT(GetBuffer(false, 0, dt), false, HT);
                if (HT.Count == 0x01)
                    ret = BytesToDate(ret, (byte[])HT[0x00]);
            }
            catch (Exception e)
            {
                throw WWErrors.CatchException(e, true, true, this.Capt + ": " + Properties.CommonResource.cReadDateTimeError);
            }
            return ret;
        }
        /// <summary>
        /// Writes newTime as a 12-byte date after a fixed header. It accepts either a single zero
        /// byte or a 4-byte reply starting 0xC5 and ending with 0; any other reply throws and is
        /// wrapped by WWErrors.CatchException. It does not call HandShake itself.
        /// </summary>
        public override void SetTime(DateTime newTime)
        {
            try
            {
                // DateToBytes fills all 12 bytes, including the daylight flag.
                byte[] dateBytes = new byte[12];
                DateToBytes(dateBytes, 0, newTime);
                byte[] data = AddStartStopFlag(FunctionWithData(iCall, IFrameToServer(true), 0xe6, 0xe6, 0x00, 0xc1, 0x01, 0x81, 0x00, 0x08, 0x00, 0x00, 0x01, 0x00, 0x00, 0xff, 0x02, 0x00, 0x09, 0x0c,
                    dateBytes[0], dateBytes[1], dateBytes[2], dateBytes[3], dateBytes[4], dateBytes[5], dateBytes[6], dateBytes[7], dateBytes[8], dateBytes[9], dateBytes[10], dateBytes[11]));
                comPort.Write(WriteTimeout, DelayHD, data);
                byte[] buffers = GetBuffer(false, 0, null);
                if ((buffers.Length == 1 && buffers[0] == 0x00))
                    return;
                if (buffers.Length == 0x04 && buffers[0] == 0xc5 && buffers[3] == 0)
                    return;
                throw new Exception("Error");
            }
            catch (Exception e)
            {
                throw WWErrors.CatchException(e, true, true, this.Capt + " " + Properties.CommonResource.logUspdRequestSyncError.Trim());
            }
        }
        #endregion

        #region Загрузка данных
        /// <summary>
        /// Stores daily values from the day after the last stored billing date up to today, and
        /// reads nothing if that day lies in the future. It does not call HandShake itself. Errors
        /// are logged and not rethrown.
        /// </summary>
        public override void LoadArchiveData()
        {
            DateTime dtFrom = GetLastDataBillingV2(idDevice, PortID);

            dtFrom = dtFrom.AddDays(1);
            if (dtFrom > DateTime.Now)
                return;
            WWErrors.ToConsole(Properties.CommonResource.logLoadArchiveDataFromDate.Trim() + " " + dtFrom.ToString(), this);
            try
            {
                List<string> lastDayProfileCapObis = new List<string>();//список параметров архива на сутки
                // Attribute 3 of this profile lists its columns. Each column parses to four
                // values, and the second one, key i * 4 + 1, is its six-byte name.
                byte[] buf = CreateQueryData(0x07, 0x03, "0.0.98.3.0.255");
                comPort.Write(WriteTimeout, DelayHD, buf);
                byte[] rsp = GetBuffer(false, 0, buf);//Массив параметров архива
                if (rsp.Length > 0x01)
                {
                    CreateHT(rsp, false, HT);
                    if (HT.Count > 0)
                    {
                        for (int i = 0; i < (HT.Count / 0x04); i++)
                            lastDayProfileCapObis.Add(BytesToLogName((byte[])HT[i * 0x04 + 1]));
                    }
                    else
                        throw new Exception();
                }
                else
                    throw new Exception();

                if (useDump)
                    foreach (string m in lastDayProfileCapObis)
                        WWErrors.ToConsole(m);
                // A fixed range request for this profile. The two 12-byte dates after the 0x09,
                // 0x0C pairs at offsets 37 and 51 are overwritten below with the start and end of
                // the range.
                buf = new byte[]{
                0xe6, 0xe6, 0x00, 0xc0, 0x01, 0x41, 0x00, 0x07, 0x00, 0x00, 0x62, 0x03, 0x00, 0xff, 0x02, 0x01,
                0x01, 0x02, 0x04, 0x02, 0x04, 0x12, 0x00, 0x08, 0x09, 0x06, 0x00, 0x00, 0x01, 0x00, 0x00, 0xff,
                0x0f, 0x02, 0x12, 0x00, 0x00, 0x09, 0x0c, 0x07, 0xe7, 0x0c, 0x01, 0x05, 0x00, 0x00, 0x00, 0xff,
                0x80, 0x00, 0xff, 0x09, 0x0c, 0x07, 0xe7, 0x0c, 0x02, 0x06, 0x00, 0x00, 0x00, 0xff, 0x80, 0x00,
                0xff, 0x01, 0x00 };//чтение значений предыдущих суток
                // The range runs from dtFrom to the start of today.
                DateToBytes(buf, 39, dtFrom);
                DateToBytes(buf, 53, DateTime.Today);
                buf = AddStartStopFlag(FunctionWithData(iCall, IFrameToServer(true), buf));
                comPort.Write(WriteTimeout, DelayHD, buf);
                rsp = GetBuffer(false, 0, buf);
                // A reply of one byte or none means there is nothing to store.
                if (rsp.Length <= 0x01)
                    return;

                CreateHT(rsp, false, HT);
                if (HT.Count == 0x00)
                    return;

                List<string> capt = new List<string>(); //наименование каталога параметров архива
                // Rows come back flattened, so row i, column c sits at key i * columns + c, and
                // ind2 is the column of the clock object. Example: with 5 columns, row 2's value
                // in column 0 is key 10.
                int ind2 = lastDayProfileCapObis.IndexOf("0,0,1,0,0,255"); //ананлиз времени
                for (int i = 0; i < (HT.Count / lastDayProfileCapObis.Count); i++)
                {
                    DateTime dt = BytesToDate(DateTime.Today, (byte[])HT[i * lastDayProfileCapObis.Count + ind2]);
                    for (int ic = 0; ic < lastDayProfileCapObis.Count; ic++)
                    {
                        string[] obis = lastDayProfileCapObis[ic].Split(new string[] { "," }, StringSplitOptions.None);//Количество элементов в строке
                        // Only columns whose third part is at most 4, whose fourth part is 8 and
                        // whose fifth part is at most 3 are stored. The third and fifth parts are
                        // written as tariff and direction.
                        if ((int.Parse(obis[2 /* номер тарифа */]) <= 0x04) && (int.Parse(obis[3 /* Код списка параметров */]) == 0x08)
                            && int.Parse(obis[4] /* Код направления */) <= 0x03)
                        {
                            int tariff = int.Parse(obis[2]);
                            // The value must be a UInt32 (tag 6), or the cast throws and the whole
                            // load stops at the catch. Example: 1234567 is written as 12345.67000.
                            double d = (UInt32)HT[i * lastDayProfileCapObis.Count + ic] * Math.Pow(10, scaler);
                            capt.Add(MainVar.MakeExecSQL("AddToData",
                                idFider.ToString() + ", '" + dt.ToString(MainVar.cDTime) + "', " + d.ToString("F5") + ", 1,1," + tariff.ToString() + ",8," + obis[4] + ",255,0,0"));
                        }
                    }
                }
                if (capt.Count > 0)
                {
                    queryResult = capt.ToArray();
                    ExecSqls();
                    // GetAuOK is set only when at least one row was written.
                    GetAuOK = true;
                }
            }
            catch (Exception e)
            {
                WWErrors.ToConsole(Capt + Properties.CommonResource.cLoadAcrhiveError, e);
            }
        }

        /// <summary>
        /// Reads 16 current register values, tariffs 1-4 by directions 0-3, each as attribute 2 of
        /// class 3, and writes them with one shared timestamp. Example: tariff 2, direction 1 reads
        /// 1.0.2.8.1.255. ExecSqls runs only after both loops, so an exception in any request
        /// writes nothing.
        /// </summary>
        public override void LoadCurrent()
        {
            try
            {
                HandShake(Repeat);
                WWErrors.ToConsole(Capt + " " + Properties.CommonResource.logCurrentReadings);
                DateTime dateOfReception = DateTime.Now;
                List<string> capt = new List<string>(); //наименование каталога текущих параметров
                for (int tariff = 1; tariff <= 4; tariff++) //по 4 тарифам
                    for (int direction = 0x00; direction <= 3; direction++)
                    {
                        byte[] buf = CreateQueryData(0x03, 0x02, "1.0." + tariff.ToString() + ".8." + direction.ToString() + ".255");
                        comPort.Write(WriteTimeout, DelayHD, buf);
                        byte[] rsp = GetBuffer(false, 0, buf);
                        if (rsp.Length > 0x01)
                        {
                            CreateHT(rsp, false, HT);
                            if (HT.Count == 0x00)
                                continue;
                            // Each value must be a UInt32 and is scaled by 10^-2, so 4567 becomes
                            // 45.67.
                            double d = (UInt32)HT[0x00] * Math.Pow(10, scaler);
                            capt.Add(MainVar.MakeExecSQL("AddToData", idFider.ToString() + ",'" +
                                dateOfReception.ToString(MainVar.cDTime) + "'," + d.ToString() + ",1,1," + tariff.ToString() + ",8," + direction.ToString() + ",255,1,0"));
                        }
                    }
                if (capt.Count > 0)
                {
                    queryResult = capt.ToArray();
                    ExecSqls();
                }
            }
            catch (Exception e)
            {
                WWErrors.ToConsole(Capt + Properties.CommonResource.cLoadCurrentError, e);
            }
        }

        /// <summary>
        /// Loads interval profile data in 6-hour windows from the last stored point to now. The
        /// meter's capture period must match meterInterval, and its column list is read before any
        /// window is requested. Each row gives values at its end time (group 8, written with code
        /// 30) and at its start time (group 29), each with a slot number within the day. The method
        /// sets stepNum to 1 once the loop reaches now.
        /// </summary>
        public override void LoadProfileData()
        {
            try
            {
                DateTime dtFrom = GetLastPointProfilV2(IdDevice, PortID);

                if (readGrP && !readGr)
                    dtFrom = GetLastDataGrPokazV2(IdDevice, PortID);

                // Nothing is read until at least one full interval has passed since dtFrom.
                if ((DateTime.Now.Subtract(dtFrom).TotalMinutes) < meterInterval)
                    return;
                HandShake(Repeat);
                WWErrors.ToConsole(Properties.CommonResource.logLoadProfileDataFromDate + dtFrom.ToString(), this);

                //Profile Init свериться с настройами интервала
                byte[] buf = CreateQueryData(0x07, 0x04, "1.0.99.1.0.255");//Период профиля
                comPort.Write(WriteTimeout, DelayHD, buf);
                byte[] rsp = GetBuffer(false, 0, buf);
                if (rsp.Length != 0)
                {
                    CreateHT(rsp, false, HT);
                    if (HT.Count > 0)
                    {
                        // Attribute 4 holds the capture period in seconds, turned into minutes
                        // here, so 1800 becomes 30. The value must be a UInt32. A mismatch with
                        // meterInterval is logged, and nothing is loaded.
                        uint minInt = (uint)HT[0x00] / 60;
                        if (minInt != meterInterval)
                        {
                            WWErrors.ToConsole(string.Format(Properties.CommonResource.cWrongInterval2, minInt, meterInterval), this);
                            return;
                        }
                    }
                }
                List<string> lastDayProfileCapObis = new List<string>();//список параметров профиля на сутки 
                // The column list is read the same way as in LoadArchiveData: four values per
                // column, with the name second.
                buf = CreateQueryData(0x07, 0x03, "1.0.99.1.0.255");
                comPort.Write(WriteTimeout, DelayHD, buf);
                rsp = GetBuffer(false, 0, buf);//Массив параметров архива
                if (rsp.Length != 0)
                {
                    CreateHT(rsp, false, HT);
                    if (HT.Count > 0)
                    {
                        for (int i = 0; i < (HT.Count / 0x04); i++)
                            lastDayProfileCapObis.Add(BytesToLogName((byte[])HT[i * 0x04 + 1]));
                    }
                    else
                        throw new Exception();
                }
                else
                    throw new Exception();

                if (useDump)
                    foreach (string m in lastDayProfileCapObis)
                        WWErrors.ToConsole(m);
                // isgr and ispv record whether any column has 29 or 8 as its fourth part. Each
                // kind is written without its own flag when the other kind is absent.
                bool isgr = lastDayProfileCapObis.Count(p => p.Split(new string[] { "," }, StringSplitOptions.None)[3] == "29") > 0;
                bool ispv = lastDayProfileCapObis.Count(p => p.Split(new string[] { "," }, StringSplitOptions.None)[3] == "8") > 0;
                bool gok = false, asok = false;
                byte[] query = new byte[]{
                0xe6, 0xe6, 0x00, 0xc0, 0x01, 0x41, 0x00, 0x07, 0x01, 0x00, 0x63, 0x01, 0x00, 0xff, 0x02, 0x01,
                0x01, 0x02, 0x04, 0x02, 0x04, 0x12, 0x00, 0x08, 0x09, 0x06, 0x00, 0x00, 0x01, 0x00, 0x00, 0xff,
                0x0f, 0x02, 0x12, 0x00, 0x00, 0x09, 0x0c, 0x07, 0xe7, 0x0c, 0x01, 0x05, 0x00, 0x00, 0x00, 0xff,
                0x80, 0x00, 0xff, 0x09, 0x0c, 0x07, 0xe7, 0x0c, 0x02, 0x06, 0x00, 0x00, 0x00, 0xff, 0x80, 0x00,
                0xff, 0x01, 0x00 };
                // Each request spans 6 hours, from dtFrom to dtFrom + 6 h, with both dates patched
                // into the 12-byte fields at offsets 39 and 53.
                int interval = 0x06;
                while (dtFrom <= DateTime.Now)
                {
                    DateToBytes(query, 39, dtFrom);
                    DateToBytes(query, 53, dtFrom.AddHours(interval));
                    buf = AddStartStopFlag(FunctionWithData(iCall, IFrameToServer(true), query));
                    comPort.Write(WriteTimeout, DelayHD, buf);
                    rsp = GetBuffer(false, 0, buf);
                    // A reply of one byte or less ends the whole load early and leaves stepNum
                    // unchanged, while an empty table only moves on to the next window.
                    if (rsp.Length <= 0x01)
                        return;
                    CreateHT(rsp, false, HT);
                    if (HT.Count == 0)//Нет данных
                    {
                        dtFrom = dtFrom.AddHours(interval);
                        continue;
                    }
                    List<string> capt = new List<string>();
                    int ind2 = lastDayProfileCapObis.IndexOf("0,0,1,0,0,255");
                    for (int i = 0; i < (HT.Count / lastDayProfileCapObis.Count); i++)
                    {
                        // The clock column gives each row's end time, and the start is one
                        // interval earlier, so 10:30 with 30-minute intervals starts at 10:00.
                        DateTime dtStop = BytesToDate(DateTime.Today, (byte[])HT[i * lastDayProfileCapObis.Count + ind2]);
                        DateTime dtStart = dtStop.AddMinutes(-meterInterval);
                        int offsetPV = 0, offsetP = 0;
                        // On days where MainVar.SummerToWinter(dtStop) holds, a sample that the
                        // meter did not mark as daylight time and that ends in the 3 o'clock hour
                        // gets offsetPV 1. One ending exactly at 03:00 has its start moved to one
                        // hour later minus the interval, which is 03:30 for 30 minutes.
                        if (MainVar.SummerToWinter(dtStop) && !IsDST((byte[])HT[i * lastDayProfileCapObis.Count + ind2]) && dtStop.Hour == 0x03)
                            offsetPV = 0x01;
                        if (MainVar.SummerToWinter(dtStop) && !IsDST((byte[])HT[i * lastDayProfileCapObis.Count + ind2]) && dtStop.Hour == 0x03 && dtStop.Minute == 0x00)
                            dtStart = dtStop.AddHours(0x01).AddMinutes(-meterInterval);
                        // On such a day, unmarked samples ending after 03:00 whose start hour is
                        // before 4 get offsetP 1.
                        if (MainVar.SummerToWinter(dtStop) && !IsDST((byte[])HT[i * lastDayProfileCapObis.Count + ind2]))
                            if ((dtStop > dtStop.Date.AddHours(0x03) && dtStart.Hour < 0x04))
                                offsetP = 0x01;
                        // Slot number within the day, counted from 1. With 30-minute intervals, an
                        // end time of 00:30 gives 30 / 30 + 1 = 2 and 23:30 gives 48; ind_P does
                        // the same for the start time.
                        int ind = (dtStop.Hour * 60 + dtStop.Minute) / meterInterval + 1;
                        int ind_P = (dtStart.Hour * 60 + dtStart.Minute) / meterInterval + 1;
                        for (int ic = 0; ic < lastDayProfileCapObis.Count; ic++)
                        {
                            string[] obis = lastDayProfileCapObis[ic].Split(new string[] { "," }, StringSplitOptions.None);//Количество элементов в строке
                            if (int.Parse(obis[2 /* номер тарифа */]) <= 4)
                            {
                                if ((int.Parse(obis[3 /* Код списка параметров */]) == 8 || int.Parse(obis[3 /* Код списка параметров */]) == 29))
                                {
                                    if (int.Parse(obis[4]) == 0)
                                    {
                                        int tariff = int.Parse(obis[2]);
                                        double d = 0;
                                        if (HT[i * lastDayProfileCapObis.Count + ic] is uint)
                                            d = (uint)HT[i * lastDayProfileCapObis.Count + ic] * Math.Pow(10, scaler);
                                        if (HT[i * lastDayProfileCapObis.Count + ic] is int)
                                            d = (int)HT[i * lastDayProfileCapObis.Count + ic] * Math.Pow(10, scaler);

                                        // Rows whose start lies before dtFrom are skipped, so
                                        // values from before the stored point are not written
                                        // again.
                                        if (int.Parse(obis[3]) == 8 && dtStart >= dtFrom)
                                        {
                                            // Group 8 values go to the end time with offsetPV and
                                            // slot ind when readGrP is set or no group 29 column
                                            // exists.
                                            if (readGrP || !isgr)
                                            {
                                                capt.Add(MainVar.MakeExecSQL("AddToData",
                                                    idFider.ToString() + ", '" + dtStop.ToString(MainVar.cDTime) + "', " + d.ToString() + ", 1, 1, " + tariff.ToString() + ", 30, " + offsetPV.ToString() + ", 255, 100, " + ind.ToString()));
                                                asok = true;
                                            }
                                        }
                                        if (int.Parse(obis[3]) == 29 && dtStart >= dtFrom)
                                        {
                                            // Group 29 values go to the start time with offsetP
                                            // and slot ind_P when readGr is set or no group 8
                                            // column exists.
                                            if (readGr || !ispv)
                                            {
                                                capt.Add(MainVar.MakeExecSQL("AddToData",
                                                    idFider.ToString() + ", '" + dtStart.ToString(MainVar.cDTime) + "', " + d.ToString("F5") + ", 1, 1, " + tariff.ToString() + ", 29, " + offsetP.ToString() + ", 255, 100, " + ind_P.ToString()));
                                                gok = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (capt.Count > 0)
                    {
                        queryResult = capt.ToArray();
                        ExecSqls();
                        // These flags reflect the last window that wrote any rows.
                        GetGrPOK = asok;
                        GetGrOK = gok;
                    }
                    dtFrom = dtFrom.AddHours(interval);
                } //while 
                // Reached only when the loop ran up to now without an early return or exception.
                stepNum = 0x01;
            }
            catch (Exception e)
            {
                WWErrors.ToConsole(Capt + Properties.CommonResource.cLoadProfileDataError, e);
            }
        }
        public override void LoadAutoreadProfile()
        {
            WWErrors.ToConsole(Properties.CommonResource.logLoadAutoreadProfile, this);
            // Profile data is loaded only until one full LoadProfileData run has set stepNum to 1.
            if (stepNum == 0x00)
                LoadProfileData();


        }

        /// <summary>
        /// Reads instantaneous values. For each name, attribute 3 gives its scaler and attribute 2
        /// its raw value; the result is raw * 10^scaler, divided by 1000 at the positions in
        /// scaler1000. The first 25 positions are written with AddToQuality under codes 1 to 25,
        /// some after adding a matching entry from the rest of the list. HandShake runs outside the
        /// try, so its errors reach the caller, while later errors are only logged.
        /// </summary>
        public override void LoadEnergyParam()
        {
            WWErrors.ToConsole(Properties.CommonResource.logLoadEnergyParam2, this);
            HandShake(Repeat);
            try
            {
                List<string> obis = new List<string>() {
                    "1.0.21.7.0.255","1.0.41.7.0.255","1.0.61.7.0.255","1.0.29.7.0.255","1.0.49.7.0.255","1.0.69.7.0.255",
                    "1.0.14.7.0.255","1.0.31.7.0.255","1.0.51.7.0.255","1.0.71.7.0.255",
                    "1.0.32.7.0.255","1.0.52.7.0.255","1.0.72.7.0.255",
                    "1.0.81.7.40.255","1.0.81.7.51.255","1.0.81.7.62.255","1.0.81.7.1.255","1.0.81.7.2.255",
                    "1.0.23.7.0.255","1.0.43.7.0.255","1.0.63.7.0.255",
                    "1.0.1.7.0.255","1.0.3.7.0.255","1.0.9.7.0.255","1.0.13.7.0.255",
                    "1.0.22.7.0.255","1.0.42.7.0.255","1.0.62.7.0.255",
                    "1.0.30.7.0.255","1.0.50.7.0.255","1.0.70.7.0.255",
                    "1.0.24.7.0.255","1.0.44.7.0.255","1.0.64.7.0.255",
                    "1.0.2.7.0.255","1.0.4.7.0.255","1.0.10.7.0.255","1.0.84.7.0.255"
                };
                // The is1F list keeps the same length and order, with empty strings in unused
                // places, so each position keeps its code number.
                if (is1F)
                {
                    obis = new List<string>() {
                    "1.0.21.7.0.255","","","1.0.29.7.0.255","","",
                    "1.0.14.7.0.255","1.0.31.7.0.255","","",
                    "1.0.32.7.0.255","","",
                    "","","","","",
                    "1.0.23.7.0.255","","",
                    "1.0.1.7.0.255","1.0.3.7.0.255","1.0.9.7.0.255","1.0.13.7.0.255",
                    "1.0.22.7.0.255","","",
                    "1.0.30.7.0.255","","",
                    "1.0.24.7.0.255","","",
                    "1.0.2.7.0.255","1.0.4.7.0.255","1.0.10.7.0.255","1.0.84.7.0.255"
                    };
                }


                // Positions with no reply stay null and are skipped when writing.
                double?[] val = new double?[obis.Count];
                //перегон квтч на квт
                List<int> scaler1000 = new List<int>() { 0, 1, 2, 3, 4, 5, 18, 19, 20, 21, 22, 23, 25, 26, 27, 28, 29, 30, 31, 32, 33, 34, 35, 36 };
                List<string> capt = new List<string>();
                for (int i = 0; i < obis.Count; i++)
                {
                    // Empty names are not queried.
                    if (obis[i] == "") continue;
                    sbyte sc = 0;
                    // The attribute 3 reply parses with the scaler as its first value, a signed
                    // byte, so -1 means tenths. The (sbyte) cast throws for any other type.
                    byte[] buffer = CreateQueryData(0x03, 0x03, obis[i]);
                    comPort.Write(WriteTimeout, DelayHD, buffer);
                    byte[] rsp = GetBuffer(false, 0, buffer);
                    if (rsp.Length > 0x01)
                    {
                        CreateHT(rsp, false, HT);
                        if (HT.Count > 0)
                            sc = (sbyte)HT[0];
                    }
                    buffer = CreateQueryData(0x03, 0x02, obis[i]);
                    comPort.Write(WriteTimeout, DelayHD, buffer);
                    rsp = GetBuffer(false, 0, buffer);
                    if (rsp.Length > 0x01)
                    {
                        CreateHT(rsp, false, HT);
                        if (HT.Count > 0x00)
                        {
                            // uint, int, ushort and short values are scaled, and any other type
                            // leaves the position null. Example: 2301 with scaler -1 gives 230.1.
                            object o = HT[0];
                            if (o is uint)
                            {
                                uint v = (uint)o;
                                val[i] = v * Math.Pow(10.0, sc);
                            }
                            else
                                if (o is int)
                            {
                                int v = (int)o;
                                val[i] = v * Math.Pow(10.0, sc);
                            }
                            else
                                    if (o is UInt16)
                            {
                                UInt16 v = (UInt16)o;
                                val[i] = v * Math.Pow(10.0, sc);
                            }
                            else
                                        if (o is Int16)
                            {
                                Int16 v = (Int16)o;
                                val[i] = v * Math.Pow(10.0, sc);
                            }
                        }

                        if (useDump)
                            WWErrors.ToConsole("OBIS=" + obis[i] + " Scaler=" + sc.ToString() + " Val=" + val[i].ToString());
                        // Positions listed in scaler1000 are divided by 1000, so 15000 becomes 15;
                        // a null stays null.
                        if (scaler1000.Contains(i))
                            val[i] /= 1000;

                    }
                }
                DateTime date = DateTime.Now;
                // Only positions 0-24 are written, with code i = position + 1. Later entries serve
                // only as addends in the pairs below.
                for (int i = 1; i < 0x1a; i++)
                    if (val[i - 1] != null && !double.IsNaN(val[i - 1].Value))
                    {
                        // Each of these pairs adds an entry from the end of the list to an entry
                        // from the written part, when both are present. Example: 1.2 at
                        // 1.0.1.7.0.255 (code 22) and 0.3 at 1.0.2.7.0.255 give 1.5.
                        if (obis[i - 1] == "1.0.1.7.0.255" && val[obis.IndexOf("1.0.2.7.0.255")] != null && !double.IsNaN(val[obis.IndexOf("1.0.2.7.0.255")].Value))
                            val[i - 1] = val[i - 1] + val[obis.IndexOf("1.0.2.7.0.255")];
                        if (obis[i - 1] == "1.0.3.7.0.255" && val[obis.IndexOf("1.0.4.7.0.255")] != null && !double.IsNaN(val[obis.IndexOf("1.0.4.7.0.255")].Value))
                            val[i - 1] = val[i - 1] + val[obis.IndexOf("1.0.4.7.0.255")];
                        if (obis[i - 1] == "1.0.9.7.0.255" && val[obis.IndexOf("1.0.10.7.0.255")] != null && !double.IsNaN(val[obis.IndexOf("1.0.10.7.0.255")].Value))
                            val[i-1] = val[i-1] + val[obis.IndexOf("1.0.10.7.0.255")];
                        if (obis[i - 1] == "1.0.21.7.0.255" && val[obis.IndexOf("1.0.22.7.0.255")] != null && !double.IsNaN(val[obis.IndexOf("1.0.22.7.0.255")].Value))
                            val[i - 1] = val[i - 1] + val[obis.IndexOf("1.0.22.7.0.255")];
                        if (obis[i - 1] == "1.0.41.7.0.255" && val[obis.IndexOf("1.0.42.7.0.255")] != null && !double.IsNaN(val[obis.IndexOf("1.0.42.7.0.255")].Value))
                           val[i-1] = val[i-1] +  val[obis.IndexOf("1.0.42.7.0.255")];
                        if (obis[i - 1] == "1.0.61.7.0.255" && val[obis.IndexOf("1.0.62.7.0.255")] != null && !double.IsNaN(val[obis.IndexOf("1.0.62.7.0.255")].Value))
                            val[i-1] = val[i-1] + val[obis.IndexOf("1.0.62.7.0.255")];
                        if (obis[i - 1] == "1.0.29.7.0.255" && val[obis.IndexOf("1.0.30.7.0.255")] != null && !double.IsNaN(val[obis.IndexOf("1.0.30.7.0.255")].Value))
                            val[i-1] = val[i-1] + val[obis.IndexOf("1.0.30.7.0.255")];
                        if (obis[i - 1] == "1.0.49.7.0.255" && val[obis.IndexOf("1.0.50.7.0.255")] != null && !double.IsNaN(val[obis.IndexOf("1.0.50.7.0.255")].Value))
                            val[i-1] = val[obis.IndexOf("1.0.50.7.0.255")]+ val[i-1] ;
                        if (obis[i - 1] == "1.0.69.7.0.255" && val[obis.IndexOf("1.0.70.7.0.255")] != null && !double.IsNaN(val[obis.IndexOf("1.0.70.7.0.255")].Value))
                           val[i-1] = val[i-1] +  val[obis.IndexOf("1.0.70.7.0.255")];
                        if (obis[i - 1] == "1.0.23.7.0.255" && val[obis.IndexOf("1.0.24.7.0.255")] != null && !double.IsNaN(val[obis.IndexOf("1.0.24.7.0.255")].Value))
                            val[i - 1] = val[i - 1] + val[obis.IndexOf("1.0.24.7.0.255")];
                        if (obis[i - 1] == "1.0.43.7.0.255" && val[obis.IndexOf("1.0.44.7.0.255")] != null && !double.IsNaN(val[obis.IndexOf("1.0.44.7.0.255")].Value))
                            val[i-1] = val[i-1] + val[obis.IndexOf("1.0.44.7.0.255")];
                        if (obis[i - 1] == "1.0.63.7.0.255" && val[obis.IndexOf("1.0.64.7.0.255")] != null && !double.IsNaN(val[obis.IndexOf("1.0.64.7.0.255")].Value))
                            val[i - 1] = val[i - 1] + val[obis.IndexOf("1.0.64.7.0.255")];
                        capt.Add(MainVar.MakeExecSQL("AddToQuality", idFider.ToString() + ",'" + date.ToString(MainVar.cDTime) + "'," + i.ToString() + "," + val[i - 1].Value.ToString("F5")));
                        // In the is1F list, code 14 has no name of its own, so it is filled from
                        // the 1.0.13.7.0.255 value as an arccos in degrees: 0.5 gives 60.
                        if (obis[i - 1] == "1.0.13.7.0.255" && is1F)
                        {
                            double f = Math.Acos((double)val[i - 1].Value) / (Math.PI / 180);
                            capt.Add(MainVar.MakeExecSQL("AddToQuality", idFider.ToString() + ",'" + date.ToString(MainVar.cDTime) + "'," + 14.ToString() + "," + f.ToString("F5")));
                        }
                    }

                if (capt.Count > 0)
                {
                    queryResult = capt.ToArray();
                    ExecSqls();
                }
            }
            catch (Exception e)
            {
                WWErrors.ToConsole(Capt + Properties.CommonResource.cReadError2, e);
            }
        }

        /// <summary>
        /// Reads four event journals from the last stored journal time to now. For each journal,
        /// the column list is read, a range request is sent, and each row's time and event code are
        /// written with AddToLog. A journal that returns nothing, or lacks the event code column,
        /// is skipped. HandShake runs outside the try, so its errors reach the caller.
        /// </summary>
        public override void LoadLogEventData()
        {
            WWErrors.ToConsole(Properties.CommonResource.logLoadLogEventData, this);
            HandShake(Repeat);
            try
            {
                DateTime dtFrom = GetLastDataJurnal(IdDevice, PortID);
                string[] ld = { "0.0.99.98.0.255", "0.0.99.98.1.255", "0.0.99.98.2.255", "0.0.99.98.4.255" };
                // All four journals use the same event code column name.
                string[] lc = { "0,0,96,11,0,255", "0,0,96,11,0,255", "0,0,96,11,0,255", "0,0,96,11,0,255" };
                for (int j = 0; j < ld.Length; j++)
                {
                    string s = ld[j];
                    string sc = lc[j];
                    if (useDump)
                        WWErrors.ToConsole("Read journal " + s + " (" + sc + ")");
                    List<string> lastDayProfileCapObis = new List<string>();//наименование каталога параметров архива
                    byte[] buf = CreateQueryData(0x07, 0x03, s);
                    comPort.Write(WriteTimeout, DelayHD, buf);
                    byte[] rsp = GetBuffer(false, 0, buf);
                    if (rsp.Length == 0)
                        continue;
                    CreateHT(rsp, false, HT);
                    if (HT.Count <= 0)
                        continue;
                    for (int i = 0; i < (HT.Count / 0x04); i++)
                        lastDayProfileCapObis.Add(BytesToLogName((byte[])HT[i * 0x04 + 1]));
                    if (useDump)
                        foreach (string m in lastDayProfileCapObis)
                            WWErrors.ToConsole(m);
                    string[] obis = s.Split(new char[] { '.' });
                    // Bytes 11 and 12 of the request take the fourth and fifth parts of the
                    // journal name, so 0.0.99.98.2.255 gives 98 and 2.
                    buf = new byte[]{0xe6, 0xe6, 0x00, 0xc0, 0x01, 0xc1, 0x00, 0x07, 0x00, 0x00, 0x63, Byte.Parse(obis[3]), Byte.Parse(obis[4]), 0xff, 0x02, 0x01,
                        0x01, 0x02, 0x04, 0x02, 0x04, 0x12, 0x00, 0x08, 0x09, 0x06, 0x00, 0x00, 0x01, 0x00, 0x00, 0xff,
                        0x0f, 0x02, 0x12, 0x00, 0x00, 0x09, 0x0c, 0x07, 0xe7, 0x0c, 0x01, 0x05, 0x00, 0x00, 0x00, 0x00,
                        0xff, 0x88, 0x00, 0x09, 0x0c, 0x07, 0xe7, 0x0c, 0x02, 0x06, 0x00, 0x00, 0x00, 0x00, 0xff, 0x88,
                        0x00, 0x01, 0x00 };
                    // The same dtFrom is used for every journal.
                    DateToBytes(buf, 39, dtFrom);
                    DateToBytes(buf, 53, DateTime.Now);
                    buf = AddStartStopFlag(FunctionWithData(iCall, IFrameToServer(true), buf));
                    comPort.Write(WriteTimeout, DelayHD, buf);
                    rsp = GetBuffer(false, 0, buf);
                    if (rsp.Length <= 0x01)
                        continue;
                    CreateHT(rsp, false, HT);
                    if (HT.Count == 0) //Нет данных
                        continue;
                    List<string> capt = new List<string>();
                    int ind2 = lastDayProfileCapObis.IndexOf("0,0,1,0,0,255");
                    // Without the event code column, the journal is skipped even though its data
                    // was already requested.
                    if (!lastDayProfileCapObis.Contains(sc))
                        continue;
                    int ind = lastDayProfileCapObis.IndexOf(sc);
                    for (int i = 0; i < (HT.Count / lastDayProfileCapObis.Count); i++)
                    {
                        DateTime dtStop = BytesToDate(DateTime.Today, (byte[])HT[i * lastDayProfileCapObis.Count + ind2]);
                        // The event code must be a UInt16 (tag 0x12), or the cast throws and ends
                        // the whole method at the catch.
                        int value = (UInt16)HT[i * lastDayProfileCapObis.Count + ind];
                        capt.Add(MainVar.MakeExecSQL("AddToLog",
                            idFider.ToString() + ", '" + dtStop.ToString(MainVar.cDTimeMiSec) + "'," + value.ToString()));
                    }
                    if (capt.Count > 0)
                    {
                        queryResult = capt.ToArray();
                        ExecSqls();
                    }
                }
            }
            catch (Exception e)
            {
                WWErrors.ToConsole(Capt + Properties.CommonResource.cReadError2, e);
            }
        }

        /// <summary>
        /// Loads quality profile data in 6-hour windows from the last stored quality time to now.
        /// Each column that ObisToQCode knows is stored under that code, with the raw value divided
        /// by 1000. Errors are logged and not rethrown.
        /// </summary>
        public override void LoadQualityParams()
        {
            WWErrors.ToConsole(Properties.CommonResource.logLoadQualityParams, this);
            HandShake(Repeat);
            try
            {
                DateTime dtFrom = GetLastDataQualityParam(IdDevice, PortID, 0x02);
                List<string> lastDayProfileCapObis = new List<string>();
                byte[] buf = CreateQueryData(0x07, 0x03, "1.0.99.1.1.255");
                comPort.Write(WriteTimeout, DelayHD, buf);
                byte[] rsp = GetBuffer(false, 0, buf);
                if (rsp.Length != 0)
                {
                    CreateHT(rsp, false, HT);
                    if (HT.Count > 0)
                    {
                        for (int i = 0; i < (HT.Count / 0x04); i++)
                            lastDayProfileCapObis.Add(BytesToLogName((byte[])HT[i * 0x04 + 1]));
                    }
                    else
                        throw new Exception();
                }
                else
                    throw new Exception();
                if (useDump)
                    foreach (string m in lastDayProfileCapObis)
                        WWErrors.ToConsole(m);
                // Bytes 7-13 select class 7 and the same profile whose columns were just read. The
                // dates at offsets 39 and 53 are overwritten for each window.
                byte[] query = new byte[]{
                0xe6, 0xe6, 0x00, 0xc0, 0x01, 0x41, 0x00, 0x07, 0x01, 0x00, 0x63, 0x01, 0x01, 0xff, 0x02, 0x01,
                0x01, 0x02, 0x04, 0x02, 0x04, 0x12, 0x00, 0x08, 0x09, 0x06, 0x00, 0x00, 0x01, 0x00, 0x00, 0xff,
                0x0f, 0x02, 0x12, 0x00, 0x00, 0x09, 0x0c, 0x07, 0xe7, 0x0c, 0x01, 0x05, 0x00, 0x00, 0x00, 0xff,
                0x80, 0x00, 0xff, 0x09, 0x0c, 0x07, 0xe7, 0x0c, 0x02, 0x06, 0x00, 0x00, 0x00, 0xff, 0x80, 0x00,
                0xff, 0x01, 0x00 };
                int interval = 0x06;

                while (dtFrom <= DateTime.Now)
                {
                    DateToBytes(query, 39, dtFrom);
                    DateToBytes(query, 53, dtFrom.AddHours(interval));
                    buf = AddStartStopFlag(FunctionWithData(iCall, IFrameToServer(true), query));
                    comPort.Write(WriteTimeout, DelayHD, buf);
                    rsp = GetBuffer(false, 0, buf);
                    // A reply of one byte or less ends the load for all later windows.
                    if (rsp.Length <= 0x01)
                        return;
                    CreateHT(rsp, false, HT);
                    if (HT.Count == 0)//Нет данных
                    {
                        dtFrom = dtFrom.AddHours(interval);
                        continue;
                    }
                    List<string> capt = new List<string>();
                    int ind2 = lastDayProfileCapObis.IndexOf("0,0,1,0,0,255");
                    for (int i = 0; i < (HT.Count / lastDayProfileCapObis.Count); i++)
                    {
                        DateTime dt = BytesToDate(DateTime.Today, (byte[])HT[i * lastDayProfileCapObis.Count + ind2]);
                        for (int ic = 0; ic < lastDayProfileCapObis.Count; ic++)
                        {
                            // Columns with code 0, such as the clock column, are not stored.
                            int QCode = ObisToQCode(lastDayProfileCapObis[ic]);
                            if (QCode > 0)
                            {
                                double d = 0;
                                if (HT[i * lastDayProfileCapObis.Count + ic] is uint)
                                {
                                    uint val = (uint)HT[i * lastDayProfileCapObis.Count + ic];
                                    // Example: 230512 becomes 230.512. Values of any type other
                                    // than uint or int are stored as 0.
                                    d = val / 1000.0;
                                }
                                if (HT[i * lastDayProfileCapObis.Count + ic] is int)
                                {
                                    int val = (int)HT[i * lastDayProfileCapObis.Count + ic];
                                    d = val / 1000.0;
                                }
                                capt.Add(MainVar.MakeExecSQL("AddToQuality",
                                    idFider.ToString() + ",'" + dt.ToString(MainVar.cDTime) + "'," + QCode.ToString() + "," + d.ToString()));
                            }
                        }
                    }
                    if (capt.Count > 0)
                    {
                        queryResult = capt.ToArray();
                        ExecSqls();
                    }
                    dtFrom = dtFrom.AddHours(interval);
                }
            }
            catch (Exception e)
            {
                WWErrors.ToConsole(Capt + Properties.CommonResource.cQPReadError, e);
            }
        }
        #endregion
    }
}
