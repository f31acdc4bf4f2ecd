/*
 * Polls an electricity meter over a port with a binary frame protocol and stores the results as
 * SQL calls. Each request frame carries a length byte, the serial number as BCD, a sequence byte,
 * a function code, a parameter code, two index bytes and a CRC-16. SendCommand builds and writes
 * the frame, and ReadData reads the reply, checking its CRC, the serial echoed at bytes 1..6 and
 * the sequence byte. The load methods decode the packed timestamp at byte 9 with
 * DecodeIntToDateTime and scaled values with MakeValueFromBCD_6 and MakeVal, fill queryResult and
 * flush it with ExecSqls. HandShake has to succeed first: it settles echo mode, reads the meter
 * time and sets handshake, and the next GetTime hands that time back once.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ARM.Properties;

namespace ARM
{
    /// <summary>
    /// Every request method draws its sequence byte from the one _adp counter and builds frames in
    /// shared buffers, so all calls on an instance advance a single sequence.
    /// </summary>
    public class EPQS : MeterDevice
    {
        /// <summary>
        /// Decimal counter behind ADP; it runs 1..99 and becomes a BCD byte each time ADP is read.
        /// </summary>
        private byte _adp;
        /// <summary>
        /// Reading ADP has a side effect: each get advances the counter, wraps 100 back to 1 and
        /// returns the decimal digits reinterpreted as hex. A counter of 9 becomes 10 and yields
        /// 0x10, and 99 wraps to 1 and yields 0x01. SendCommand reads it exactly once per request.
        /// </summary>
        private byte ADP
        {
            get
            {
                _adp++;
                if (_adp > 99) { _adp = 1; }
                return byte.Parse(_adp.ToString(), System.Globalization.NumberStyles.HexNumber);
            }
            set { _adp = value; }
        }

        /// <summary>
        /// Rewinds the counter so the next ADP read repeats a sequence byte. Callers pass the BCD
        /// byte turned back into decimal, minus one: 0x10 gives "10", then 9, and the next read
        /// yields 0x10 again. 0x01 gives 0, so the next read yields 0x01. Zero or negative input
        /// resets the counter to 0.
        /// </summary>
        private void SetADP(int adp)
        {
            if (adp <= 0) { _adp = 0; return; }            
            _adp = (byte)adp;
        }


        /// <summary>
        /// Reusable 14-byte request frame; StrToBCD writes the serial from index 1, and bytes 0 and
        /// 7..13 are rewritten on every SendCommand.
        /// </summary>
        private byte[] SendStr = new byte[14];
        /// <summary>
        /// CRC-16 lookup table indexed by the low byte of CRC xor data; gen fills it in the
        /// constructor, and GetCRC16 gives wrong results until then.
        /// </summary>
        private readonly ushort[] fcstab = new ushort[256];
        /// <summary>
        /// Marks "no valid date": DecodeIntToDateTime returns it for non-positive or impossible
        /// packed values, and callers compare against it.
        /// </summary>
        private readonly DateTime NullDate = new DateTime(1, 1, 1, 0, 0, 0);
        /// <summary>
        /// Extra attempts allowed after an empty reply. When the HANDHSAKE_REPEAT key is absent it
        /// keeps the default 0, so the first empty reply already throws.
        /// </summary>
        private readonly byte _repeatOnError;
        /// <summary>
        /// The six BCD serial bytes that every reply longer than 6 bytes must carry at positions
        /// 1..6.
        /// </summary>
        private byte[] callBytes = new byte[6];
        /// <summary>
        /// Time read by HandShake; GetTime returns it once while timeGot is set.
        /// </summary>
        DateTime mTime = DateTime.MaxValue;
        /// <summary>
        /// Set after a successful time read; cleared when a new handshake starts or GetTime hands
        /// out the cached time.
        /// </summary>
        bool timeGot;

        /// <summary>
        /// Builds the CRC table before any frame can be checked, then derives callBytes. StrToBCD
        /// is asked for 7 BCD bytes, so the serial is padded to 14 digits and b[1..6] receive the
        /// digit pairs from the right. b[0] stays 0 and is dropped by the copy from index 1. A
        /// non-empty CallNum that differs from the serial only causes a console warning.
        /// </summary>
        public EPQS(IDataReader myRead, Connect con)
            : base(myRead, con)
        {
            gen();

            var b = new byte[7];
            StrToBCD(Nmeter, b.Length, ref b);
            Array.Copy(b, 1, callBytes, 0, callBytes.Length);
            if (!string.IsNullOrEmpty(myRead["CallNum"].ToString()) && (nCall != nMeter))
                WWErrors.ToConsole("Увага! Введений номер лічильника відрізняється від серійного номера. Логічний номер під час опитування не використовується, використовується лише серійний!", this);

            // TryParse overwrites _repeatOnError when the value parses; only a present but
            // non-numeric value falls back to 3.
            if (MeterParam.ContainsKey("HANDHSAKE_REPEAT") && !byte.TryParse(MeterParam["HANDHSAKE_REPEAT"].ToString(), out _repeatOnError))
                _repeatOnError = 3;
        }
        /// <summary>
        /// Reads one reply frame into buffer, allocating 5000 bytes when it is null, and returns
        /// its byte count, or 0 when nothing usable arrived. The first byte is the frame length,
        /// and the remaining bytes are read one at a time with a fifth of the timeout each. A read
        /// exception such as a timeout is swallowed and yields 0. A wrong CRC, a foreign serial or
        /// a wrong sequence byte throws. An adp of 0 disables the sequence check, which SetTime and
        /// the HandShake drain use.
        /// </summary>
        private int ReadData(uint tim, ref byte[] buffer, byte adp)
        {
            if (buffer == null) buffer = new byte[5000];
            int count = 0;
            byte[] byteReq = new byte[1];
            try
            {
                comPort.Read(tim, byteReq, 1, false);

                // A zero length byte ends the read at once with 0, which callers treat like no
                // answer.
                if (byteReq[0] == 0) return 0;

                int len = (int)byteReq[0];
                buffer[0] = byteReq[0];
                count++;
                while (count < len)
                {
                    comPort.Read(tim / 5, byteReq, 1, false);
                    buffer[count] = byteReq[0]; count++;

                    // Stops one short of the buffer end so an oversized length byte cannot index
                    // past the array.
                    if (count >= buffer.Length - 1) break;
                }

            }
            catch
            {
                if (count > 0 && useDump)
                {
                    WWErrors.ToConsole("Error data!");
                    WWErrors.ToConsole("R<- " + BitConverter.ToString(buffer, 0, count));
                }
                // A failed read discards any partial frame; the 0 result makes callers retry or
                // give up.
                count = 0;
            }
            if (useDump) WWErrors.ToConsole("R<- " + BitConverter.ToString(buffer, 0, count));

            if (count > 2)
            {
                // The CRC covers every byte but the last two and is stored low byte first. For a
                // 14-byte frame, the CRC of bytes 0..11 must equal buffer[13] * 256 + buffer[12].
                if (GetCRC16(buffer, 0, 0, count - 2) != ((((int)buffer[count - 1]) << 8) + (int)buffer[count - 2]))
                    throw new Exception(ARM.Properties.CommonResource.cCrcError);
            }
            // Frames longer than 6 bytes must echo this meter's serial, so a reply from another
            // device on the line is rejected.
            if (count > 6)
            {
                for (int i = 0; i < 6; i++)
                    if (buffer[i + 1] != callBytes[i])
                        throw new Exception(ARM.Properties.CommonResource.cAnotherMeterAns);
            }
            // Byte 7 must equal the sequence byte that was sent; replies read from a FilePort skip
            // this check.
            if (adp > 0 && count > 7 && buffer[7] != adp && !(comPort is FilePort))
            {
                throw new Exception("ADP error (invalid response number)");
            }
            return count;
        }
        /// <summary>
        /// Fills fcstab for a bit-reflected CRC-16 with polynomial 0xA001. Each entry is its index
        /// shifted right eight times, xoring in 0xA001 whenever the bit shifted out is 1. With a
        /// zero start value in GetCRC16, this gives the common CRC-16/ARC.
        /// </summary>
        private void gen()
        {
            ushort pattern = (ushort)0xA001, currec;
            int i;
            int j;

            for (i = 0; i <= 255; i++)
            {
                currec = (ushort)i;

                for (j = 8; j >= 1; j--)
                {
                    if ((currec & 1) == 1)
                    {
                        currec = (ushort)((currec >> 1) ^ pattern);
                    }
                    else
                    {
                        currec = (ushort)(currec >> 1);
                    }
                }
                fcstab[i] = (ushort)(((uint)currec) & 0xffff);
            }
        }
        /// <summary>
        /// Writes a decimal string into outStr as packed BCD, least significant pair first, parsing
        /// each pair as hex so "56" becomes 0x56. The string is left-padded with '0' to CountBCD*2
        /// digits. Pairs are then taken from the right into outStr[1], outStr[2] and so on,
        /// stopping before the leftmost pair, so CountBCD-1 bytes are written and outStr[0] is
        /// untouched. For example, "123456" with CountBCD 7 becomes "00000000123456" and yields
        /// 0x56, 0x34, 0x12, 0x00, 0x00, 0x00 at indexes 1..6.
        /// </summary>
        private static void StrToBCD(string Value, int CountBCD, ref byte[] outStr)
        {
            string s = Value;

            int i = s.Length;
            for (; i < CountBCD * 2; i++)
                s = "0" + s;

            i = s.Length;
            int j = 1;
            for (; i > 2; i--, i--)
            {
                string ss = s.Substring(i - 2, 2);
                outStr[j] = byte.Parse(ss, System.Globalization.NumberStyles.HexNumber);
                j++;
            }
        }
        /// <summary>
        /// Runs the table-driven CRC over len bytes of buf from start, beginning with fcs. Every
        /// caller passes fcs 0 and start 0 and stores the result low byte first in the frame.
        /// </summary>
        private ushort GetCRC16(byte[] buf, ushort fcs, int start, int len)
        {
            int i = start;
            for (; len > 0; len--)
            {
                byte b = buf[i];
                fcs = (ushort)((fcs >> 8) ^ fcstab[(fcs ^ b) & 0xff]);
                i++;
            }
            return fcs;

        }
        /// <summary>
        /// Unpacks a 32-bit timestamp. Bits 0..4 hold seconds halved, 5..10 minutes, 11..15 hours,
        /// 16..20 day, 21..24 month and 25..31 years after 2000. A seconds field of 10 means 20
        /// seconds, so odd seconds cannot occur. Zero or negative input, including any value with
        /// the top year bit set, returns NullDate. Impossible fields such as month 0 make the
        /// DateTime constructor throw, and that is mapped to NullDate too.
        /// </summary>
        private DateTime DecodeIntToDateTime(int dt)
        {
            try
            {
                if (dt > 0)
                {
                    int d = (dt >> 16) & 0x1f;
                    int mn = (dt >> 21) & 0xf;
                    int yr = (dt >> 25) & 0x7f;
                    int h = (dt >> 11) & 0x1f;
                    int m = (dt >> 5) & 0x3f;
                    int s = (dt & 0x1f) << 1;
                    yr += 2000;
                    return new DateTime(yr, mn, d, h, m, s, 0);
                }
                return NullDate;
            }
            catch
            {
                return NullDate;
            }
        }
        /// <summary>
        /// Writes one request frame and reports whether the write succeeded; the reply is left for
        /// ReadData. adp is taken from ADP first, so it is set even when the write fails, and
        /// callers pass it to ReadData for the sequence check. A write exception is logged only in
        /// dump mode and becomes false.
        /// </summary>
        private bool SendCommand(byte prm, byte index0, byte index1, out byte adp)
        {
            adp = ADP;

            try
            {
                // Uses the serial's own length as the BCD count, so Nmeter.Length-1 bytes are
                // written from index 1; a 7-digit serial fills indexes 1..6.
                StrToBCD(Nmeter, Nmeter.Length, ref SendStr);

                SendStr[0] = 14;    //общая длина пакета в байтах, включая CRC, в шестнадцатиричном формате
                SendStr[7] = adp;
                SendStr[8] = 1;     // функция: 1 запрос, 3 ответ, 5 сообщение
                SendStr[9] = prm;  //код параметра в шестнадцатиричном формате
                SendStr[10] = index0; //номер блока данных часовой поясности или сутки
                SendStr[11] = index1; //номер четверти или месяц 
                // The CRC covers the 12 header and index bytes and goes to bytes 12..13 in the
                // same low-byte-first order that ReadData checks on replies.
                ushort crc16 = GetCRC16(SendStr, 0, 0, 12);
                SendStr[12] = BitConverter.GetBytes(crc16)[0];
                SendStr[13] = BitConverter.GetBytes(crc16)[1];

                comPort.Write(WriteTimeout, DelayHD, SendStr);
                return true;
            }
            catch (Exception e)
            {
                if (useDump) WWErrors.ToConsole("SendCommand error: " + e.Message);
                return false;
            }
        }
        /// <summary>
        /// Returns the meter clock. Right after a handshake, the time read there is returned once
        /// without traffic, and timeGot is cleared. Otherwise parameter 0x50 is requested, a reply
        /// of 10 bytes or fewer counts as no answer, and the packed time is decoded.
        /// NoMessageException is rethrown unchanged, with a log line only when a handshake exists.
        /// Any other exception is rethrown with a "GetTime: " prefix.
        /// </summary>
        public override DateTime GetTime()
        {
            if (handshake && timeGot)
            {
                timeGot = false;
                return mTime;
            }
            try
            {
                byte adp;
                if (SendCommand(0x50, 0, 0, out adp))
                {
                    byte[] buffer = new byte[256];
                    if (ReadData(ReadTimeout, ref buffer, adp) <= 10)
                        throw new NoMessageException();
                    // The packed timestamp occupies bytes 9..12, right after the function byte at
                    // 8; the other readers take it from the same place.
                    int dt = BitConverter.ToInt32(buffer, 9);
                    DateTime ldt = DecodeIntToDateTime(dt);
                    if (ldt == NullDate)
                        throw new NoMessageException();
                    timeGot = true;
                    return ldt;
                }
                else
                    throw new NoMessageException();
            }
            catch (NoMessageException)
            {
                if (handshake)
                    WWErrors.ToConsole(ARM.Properties.CommonResource.cGetTimeNoData);
                throw;
            }
            catch (Exception e)
            {
                throw new Exception("GetTime: " + e.Message);
            }
        }

        /// <summary>
        /// Builds the 8-byte password block for the DES step. An empty password or "0000" leaves
        /// all eight bytes 0xFF. Any other password is right-padded with '0' to 8 characters, and
        /// each of its first 8 characters is stored as its char code cut to a byte, so "1234"
        /// becomes the bytes of "12340000".
        /// </summary>
        static byte[] PwdToArray(string pwd)
        {
            byte[] buffPwd = new byte[8];
            for (int i = 0; i < 8; i++)
                buffPwd[i] = 0xff;
            if (pwd != "" && pwd != "0000")
            {
                if (pwd.Length < 8)
                    for (; pwd.Length != 8; pwd += "0") ;

                for (int i = 0; i < 8; i++)
                    buffPwd[i] = (byte)pwd[i];
            }
            return buffPwd;
        }
        /// <summary>
        /// Moves the meter clock towards newTime through a two-frame exchange and logs the outcome.
        /// Every exception, including those from GetTime, is caught and logged, so callers never
        /// see a failure. The first frame carries a signed offset of up to ±50 s, or the full
        /// target time when forced. The meter answers with an 8-byte block, which goes through
        /// CryptDES.des with the password and is sent back in a function-5 frame.
        /// </summary>
        public override void SetTime(DateTime newTime)
        {
            WWErrors.ToConsole(ARM.Properties.CommonResource.logSetTime2, this);

            try
            {
                // TimeDiff holds host-minus-meter seconds; it is measured here only while it is
                // NaN, and otherwise the earlier value is reused.
                if (double.IsNaN(TimeDiff))
                {
                    DateTime ldt = GetTime();
                    DateTime m_Time = MeterDateToDate(ldt);
                    TimeDiff = (DateTime.Now - m_Time).TotalSeconds;
                }

                // Estimates the meter's current time from the host clock, so a TimeDiff of 30
                // means the meter is taken to run 30 s behind.
                DateTime time = DateTime.Now.AddSeconds(-TimeDiff);
                if (time.Year < 2000) throw new Exception(ARM.Properties.CommonResource.cReadDateTimeError);

                DateTime m_newTime = newTime;

                TimeSpan ts = m_newTime - time;
                // Whole seconds between the target and the estimated meter time, with fractions
                // dropped, so a gap under one second counts as 0 and skips the correction unless
                // forced.
                int diff = (int)Math.Abs(ts.TotalSeconds);
                bool forceSetTime = false;
                // The full-time form is used only for a manual set when the meter is off by 50 s
                // or more; automatic runs always use the offset form.
                if (isManualSetTime)
                    forceSetTime = (int)Math.Abs(TimeDiff) >= 50;
                if (!forceSetTime && diff == 0)
                {
                    WWErrors.ToConsole(ARM.Properties.CommonResource.logSetTimeNotNeed, this);
                    return;
                }
                byte[] setTime = new byte[27];
                byte maxDiff;

                // The offset form allows at most 50 s, so larger gaps are clamped and corrected by
                // 50 s per call. The warning is skipped in the forced case, which ignores maxDiff.
                if (diff > 50)
                {
                    maxDiff = 50;
                    diff = 50;
                    if (!forceSetTime)
                        WWErrors.ToConsole("Час відрізняється більше ніж на 50 с, за протоколом дозволено коригування не більше +-50 с. (використовуємо 50 сек)", this);
                }
                else
                    maxDiff = (byte)diff;

                // A target earlier than the meter time is sent as a negative two's-complement
                // byte, since ~(diff - 1) equals -diff. A diff of 20 gives ~19 = 0xEC, which is
                // -20 as a signed byte, and the clamped 50 gives 0xCE.
                if (m_newTime < time)
                {
                    maxDiff = (byte)~((byte)diff - 1);
                }
                // First frame: 37 bytes for a forced set and 30 for an offset. Byte 0 holds the
                // length, bytes 1..6 the serial, byte 7 a fixed sequence value of 1 instead of
                // ADP, and byte 8 function 3.
                byte[] massagePar2;
                if (forceSetTime)
                {
                    massagePar2 = new byte[37];
                    massagePar2[0] = 37;
                }
                else
                {
                    massagePar2 = new byte[30];
                    massagePar2[0] = 30;
                }
                StrToBCD(Nmeter, Nmeter.Length, ref massagePar2);

                massagePar2[7] = 1;
                massagePar2[8] = 3;
                massagePar2[9] = 0x4D;
                massagePar2[10] = 0x2f;
                massagePar2[11] = 0x08;
                massagePar2[12] = 0x22;
                massagePar2[13] = 0x3c;
                massagePar2[14] = 0x60;
                massagePar2[15] = 0x4D;
                massagePar2[16] = 0xFA;
                massagePar2[17] = 0;
                massagePar2[18] = 0;
                massagePar2[19] = 0;
                massagePar2[20] = 0;
                massagePar2[21] = 0;
                massagePar2[22] = 0;
                massagePar2[23] = 0;
                massagePar2[24] = 0;
                // Forced set: the target time plus 2 s goes to bytes 28..34 as second, minute,
                // hour, 0, day, month and year-2000. Each field's decimal digits are parsed as hex
                // so it lands in BCD, e.g. 45 minutes becomes 0x45. The CRC covers the first 35
                // bytes.
                if (forceSetTime)
                {
                    massagePar2[25] = 0x80;
                    massagePar2[26] = 0x1F;
                    var sbMsg = newTime.AddSeconds(2);

                    massagePar2[27] = 0;
                    massagePar2[28] = byte.Parse(sbMsg.Second.ToString(), System.Globalization.NumberStyles.AllowHexSpecifier);
                    massagePar2[29] = byte.Parse(sbMsg.Minute.ToString(), System.Globalization.NumberStyles.AllowHexSpecifier);

                    massagePar2[30] = byte.Parse(sbMsg.Hour.ToString(), System.Globalization.NumberStyles.AllowHexSpecifier);
                    massagePar2[31] = 0;
                    massagePar2[32] = byte.Parse(sbMsg.Day.ToString(), System.Globalization.NumberStyles.AllowHexSpecifier);
                    massagePar2[33] = byte.Parse(sbMsg.Month.ToString(), System.Globalization.NumberStyles.AllowHexSpecifier);
                    massagePar2[34] = byte.Parse(((byte)(sbMsg.Year - 2000)).ToString(), System.Globalization.NumberStyles.AllowHexSpecifier);

                    var crc16Msg = GetCRC16(massagePar2, 0, 0, 35);
                    massagePar2[35] = BitConverter.GetBytes(crc16Msg)[0];
                    massagePar2[36] = BitConverter.GetBytes(crc16Msg)[1];
                }
                else
                {
                    // Offset form: the signed maxDiff goes in byte 27, and the CRC over bytes
                    // 0..27 follows.
                    massagePar2[25] = 0xA0;
                    massagePar2[26] = 0x00;
                    massagePar2[27] = maxDiff;
                    var crc16Msg = GetCRC16(massagePar2, 0, 0, 28);
                    massagePar2[28] = BitConverter.GetBytes(crc16Msg)[0];
                    massagePar2[29] = BitConverter.GetBytes(crc16Msg)[1];
                }

                comPort.Write(WriteTimeout, DelayHD, massagePar2);
                byte[] buffer = new byte[70];
                // The challenge reply is read with adp 0, since these frames do not use ADP, and
                // must be at least 30 bytes; its bytes 17..24 are the block to process.
                if (ReadData(ReadTimeout, ref buffer, 0) < 30)
                    throw new Exception(ARM.Properties.CommonResource.cReadP2Error);
                // CryptDES works on bit arrays: the block and the password are converted with
                // ToBinaryArray, des is called with mode 1, and the code then reads p1key back as
                // the 8 bytes to return.
                byte[] p1key = CryptDES.ToBinaryArray(new byte[] { buffer[17], buffer[18], buffer[19], buffer[20], buffer[21], buffer[22], buffer[23], buffer[24] });
                CryptDES.des(CryptDES.ToBinaryArray(PwdToArray(password)), p1key, 1);
                byte[] pOut = CryptDES.BinaryToArray(p1key);

                // Second frame: 27 bytes with function 5, zeros at 9..16, the processed block at
                // 17..24 and the CRC over the first 25 bytes.
                setTime[0] = 27;    //общая длина пакета в байтах, включая CRC, в шестнадцатиричном формате
                StrToBCD(Nmeter, Nmeter.Length, ref setTime);
                setTime[7] = 1;     // номер пакета
                setTime[8] = 5;    // функция: 1 запрос, 3 ответ, 5 сообщение
                setTime[9] = 0x00;  //код параметра в шестнадцатиричном формате
                setTime[10] = 0x00; //номер блока данных часовой поясности или сутки
                setTime[11] = 0x00; //номер четверти или месяц 
                setTime[12] = 0x00;
                setTime[13] = 0x00;
                setTime[14] = 0x00;
                setTime[15] = 0x00;
                setTime[16] = 0x00;
                setTime[17] = pOut[0];
                setTime[18] = pOut[1];
                setTime[19] = pOut[2];
                setTime[20] = pOut[3];
                setTime[21] = pOut[4];
                setTime[22] = pOut[5];
                setTime[23] = pOut[6];
                setTime[24] = pOut[7];
                ushort crc16 = GetCRC16(setTime, 0, 0, 25);
                setTime[25] = BitConverter.GetBytes(crc16)[0];
                setTime[26] = BitConverter.GetBytes(crc16)[1];
                comPort.Write(WriteTimeout, DelayHD, setTime);
                // The final reply must have at least 11 bytes so that its status byte at 8 exists.
                if (ReadData(ReadTimeout, ref buffer, 0) < 11)
                    throw new Exception(ARM.Properties.CommonResource.cReadP4Error);
                // Status 6 means success, 11 and 10 are reported as a wrong password and wrong
                // data, and any other value throws an empty message that the catch below logs.
                if (buffer[8] == 11)
                    throw new Exception(ARM.Properties.CommonResource.cSyncWrongPass);
                else if (buffer[8] == 10)
                    throw new Exception(ARM.Properties.CommonResource.cSyncWrongData);
                else if (buffer[8] == 6)
                    WWErrors.ToConsole(ARM.Properties.CommonResource.cSyncSuccess, this);
                else
                    throw new Exception("");
            }
            catch (Exception e)
            {
                WWErrors.ToConsole(ARM.Properties.CommonResource.cSyncError2, e);
            }
        }
        /// <summary>
        /// Integer power as a double, by repeated multiplication or, for a negative step, division.
        /// Step 0 returns 1, pow(10, 3) is 1000 and pow(10, -2) is 0.01.
        /// </summary>
        private static double pow(int value, int step)
        {
            double result = 1;
            if (step > 0)
            {
                for (int i = 1; i <= step; i++)
                    result *= value;
            }
            else
            {
                for (int i = 1; i <= -1 * step; i++)
                    result /= value;
            }
            return result;
        }
        /// <summary>
        /// Assembles six bytes from start into a 48-bit little-endian number and keeps only bits
        /// 32..47. The result is the 16-bit value of bytes start+4 and start+5, and the first four
        /// bytes have no effect; 00 00 00 00 0A 00 gives 10.
        /// </summary>
        private static double MakeValueFromBCD_6(ref byte[] MNCC, int start)
        {
            long value, part;
            value = MNCC[start];
            part = ((long)MNCC[1 + start]) << 8;
            value += part;
            part = ((long)MNCC[2 + start]) << 16;
            value += part;
            part = ((long)MNCC[3 + start]) << 24;
            value += part;
            part = ((long)MNCC[4 + start]) << 32;
            value += part;
            part = ((long)MNCC[5 + start]) << 40;
            value += part;
            return (double)(value >> 32);
        }
        /// <summary>
        /// Scales a raw reading: val times koef, divided by 10^afpoint, times a unit factor chosen
        /// by ed. The factor is 1000 for 'k' (0x6b), 1000000 for 'M' (0x4d), 1000000000 for 'G' and
        /// 1 otherwise. For example, val 1234, koef 1, afpoint 2 and 'k' give 1234 / 100 * 1000 =
        /// 12340.
        /// </summary>
        private static double MakeVal(double val, double koef, byte afpoint, byte ed)
        {
            int val_ed = 1;
            if (ed == 0x6b) val_ed = 1000;
            else if (ed == 0x4d) val_ed = 1000000;
            else if (ed == 'G') val_ed = 1000000000;

            return val * koef / pow(10, afpoint) * val_ed;
        }
        /// <summary>
        /// Reads load-profile intervals from the day of the last stored point up to now and stores
        /// them as AddToData rows. Days are walked from oldest to today, each in one or more parts
        /// of 48 intervals. For every part, parameters 0x18..0x1D are requested in order, and the
        /// rows are executed once the part is done. A day that switches from summer to winter time
        /// is requested a second time to get the repeated hour.
        /// </summary>
        private void GetProfileData()
        {
            DateTime LastPoint = MeterDevice.GetLastPointProfilV2(IdDevice, PortID);
            DateTime LastD = MeterDevice.GetLastPointProfil(IdDevice, PortID).Date;
            DateTime Now = GetTimeSmart();

            TimeSpan ts = Now - LastD;
            // A gap of more than 255 days aborts the read before any request is sent.
            if (ts.TotalDays > 255) throw new Exception("Помилка: занадто велика глибина опитування " + ts.TotalDays.ToString());

            // nDay k stands for Now minus k+1 days and -1 for today, so deph is the oldest day to
            // fetch. A last date 3.5 days back truncates to 3 and gives deph 2, so nDay 2, 1, 0
            // and -1 are polled. When less than a day has passed but the date has changed, deph
            // becomes 0 so yesterday is included.
            short deph = (short)(((short)ts.TotalDays) - 1);
            if (deph == -1 && Now.Date > LastD.Date)
                deph = 0;

            for (short nDay = deph; nDay >= -1; nDay--)
            {
                if (nDay == -1)
                    WWErrors.ToConsole(Capt + " " + ARM.Properties.CommonResource.logLoadProfileDataDays.Trim() + " " + Now.ToString(MainVar.cDT));
                else
                    WWErrors.ToConsole(Capt + " " + ARM.Properties.CommonResource.logLoadProfileDataDays.Trim() + " " + Now.AddDays(-(nDay + 1)).ToString(MainVar.cDT));


                // Each request returns 48 intervals. A day therefore needs one part at intervals
                // of 30 minutes or more, and 30/meterInterval parts otherwise: two 12-hour parts
                // at 15 minutes, six at 5 minutes.
                int numberQ = meterInterval >= 30 ? 1 : (30 / meterInterval);
                for (byte quarter = 0; quarter < numberQ; quarter++)//опрашиваем части квартала
                {
                    queryResult = null;
                    int count = 0;
                    DateTime fDT;
                    double prevV = 0;
                    double[] RevPrfValues = null;
                    bool noData = false;
                    for (byte Acsept = 1; Acsept <= 6; Acsept++)
                    {
                        // The day offset d = nDay + 1 is split into a block number d / 2 sent as
                        // index0, plus a high bit 0x80 for odd d in index1, whose low bits carry
                        // the part number. nDay 2 gives d 3, block 1 and index1 0x80 | quarter.
                        byte msPart = (byte)(((nDay + 1) / 2));
                        if (nDay == -1) msPart = 0;
                        byte hour = 0x00;

                        if (((nDay + 1) % 2) == 1)
                            hour = 0x80;
                        hour = (byte)(hour | quarter);
                        byte param;
                        switch (Acsept)
                        {
                            case 1:
                                param = 0x18;
                                break;
                            case 2:
                                param = 0x19;
                                break;
                            case 3:
                                param = 0x1A;
                                break;
                            case 4:
                                param = 0x1B;
                                break;
                            case 5:
                                param = 0x1C;
                                break;
                            case 6:
                                param = 0x1D;
                                break;
                            default:
                                param = 0x18;
                                break;
                        }
                        // reqCounter ends up as the row's repeat flag, dataCounter counts empty
                        // replies, and isSummer marks the second pass of a summer-to-winter day.
                        int reqCounter = 0;
                        bool isSummer = false;
                        int dataCounter = 0;
                        do
                        {
                            byte adp;
                            if (SendCommand(param/*тип параметра*/, msPart/*блок часового пояса*/, hour/*полчаса*/, out adp))
                            {
                                byte[] answer = new byte[250];
                                var leng = ReadData(ReadTimeout, ref answer, adp);

                                // An empty reply is retried after clearing the port and rewinding
                                // the counter, so the same sequence byte is sent again; continue
                                // falls to the while(true) test and repeats the request. It throws
                                // once _repeatOnError retries are used up.
                                if (leng <= 1)
                                {
                                    if (dataCounter >= _repeatOnError) throw new Exception(ARM.Properties.CommonResource.cNoDataCommand);
                                    dataCounter++;
                                    ClearInputDataExt(true, true);

                                    SetADP(int.Parse(adp.ToString("X2")) - 1);
                                    continue;
                                }
                                int dt = BitConverter.ToInt32(answer, 9);
                                fDT = DecodeIntToDateTime(dt);

                                // An undated 11-byte reply with byte 8 equal to 10 counts as "no
                                // data" and ends the remaining parameters of this part; any other
                                // undated reply aborts the read.
                                if (fDT == NullDate)
                                {
                                    if (leng == 11 && answer[8] == 10)
                                    {
                                        WWErrors.ToConsole("Warning: " + CommonResource.logNoData);
                                        noData = true;
                                        break;
                                    }
                                    else
                                        throw new Exception("Помилка: дата не вірна ");

                                }

                                // Bytes 13..14 carry the interval length in seconds. A mismatch
                                // with meterInterval logs and returns from the whole profile read,
                                // leaving the rows of the current part unexecuted.
                                byte[] buff = new byte[2];
                                buff[0] = answer[13];
                                buff[1] = answer[14];
                                ushort ut = BitConverter.ToUInt16(buff, 0);
                                int nInterval = ut / 60;
                                if (nInterval != meterInterval)
                                {
                                    WWErrors.ToConsole(string.Format(ARM.Properties.CommonResource.cWrongInterval2, nInterval, meterInterval), this);
                                    return;
                                }

                                fDT = Now.Date;
                                fDT = fDT.AddDays(-(nDay + 1));
                                fDT = fDT.AddMinutes((quarter * 48 * nInterval));

                                // Sized once per part: intervals per day times four stored
                                // parameters, doubled for the extra summer-to-winter pass, e.g. 48
                                // * 4 * 2 = 384 at 30 minutes.
                                if (queryResult == null)
                                    queryResult = new string[((24 * (60 / nInterval)) * 4) * 2];
                                if (RevPrfValues == null)
                                    RevPrfValues = new double[24 * (60 / nInterval)];

                                // Parameters 4 and 6 keep the values buffered by 3 and 5; for
                                // every other parameter the array is zeroed first.
                                switch (Acsept)
                                {
                                    case 4:
                                    case 6:
                                        break;
                                    default:
                                        for (int ii = 0; ii < RevPrfValues.Length; ii++)
                                            RevPrfValues[ii] = 0;
                                        break;
                                }

                                // The multiplier sits at 19..24, the decimal point at 25 and the
                                // unit at 26, followed by 48 two-byte raw values from byte 27.
                                double F = MakeValueFromBCD_6(ref answer, 19);
                                byte point = answer[25];
                                byte FF = answer[26];
                                for (int i = 1; i <= 48; i++)
                                {
                                    byte[] b = new byte[2];
                                    int start32 = 27 + (2 * (i - 1));
                                    b[0] = answer[start32];
                                    b[1] = answer[start32 + 1];
                                    ut = BitConverter.ToUInt16(b, 0);
                                    int bitField;
                                    double nV;
                                    //Пустое значение появляется при незафиксированом отключении электроэнергии.
                                    if (ut == 0xFFFF)
                                    {
                                        // A gap value is stored as 0 with status 202; real
                                        // readings carry status 100.
                                        nV = 0;
                                        bitField = 202;
                                    }
                                    else
                                    {
                                        nV = MakeVal(ut, F, point, FF);
                                        bitField = 100;
                                    }

                                    // Parameters 3 and 5 are only buffered. The others are
                                    // written, and 4 and 6 first add the buffered value of the
                                    // same interval.
                                    if (Acsept == 3 || Acsept == 5)
                                        RevPrfValues[i - 1] = nV;
                                    else
                                    {
                                        if (Acsept == 4 || Acsept == 6)
                                            nV += RevPrfValues[i - 1];

                                        // Rebuilds the interval start from the day, the part
                                        // offset and the interval index. Part 1 at 15 minutes
                                        // starts at 12:00, and i = 3 gives 12:30.
                                        fDT = fDT.Date;
                                        fDT = fDT.AddMinutes((quarter * 48 * nInterval));
                                        fDT = fDT.AddMinutes((i - 1) * nInterval);
                                        // An interval not yet finished at Now ends the part.
                                        // Intervals before LastPoint are skipped because they are
                                        // already stored.
                                        if (fDT.AddMinutes(nInterval) >= Now) break;
                                        if (fDT < LastPoint) continue;

                                        // 1-based interval number within the day; 10:30 at
                                        // 30-minute intervals gives 630 / 30 + 1 = 22.
                                        int retPoint = ((fDT.Hour * 60) + fDT.Minute) / nInterval + 1;
                                        nV = nV / 1000;
                                        // Parameter 4 is stored as channel 3 and parameter 6 as
                                        // channel 4; 1 and 2 keep their numbers.
                                        int retCanal = Acsept;
                                        if (retCanal == 4)
                                            retCanal = 3;//ак.эксп
                                        else if (retCanal == 6 || retCanal == 5)
                                            retCanal = 4;

                                        // On the repeated pass, intervals in the 3 o'clock hour
                                        // get flag 1 so they are stored apart from the first
                                        // pass's rows.
                                        if (isSummer && fDT.Hour == 3)
                                            reqCounter = 1;
                                        else
                                            reqCounter = 0;

                                        queryResult[count] = MainVar.MakeExecSQL("AddToData", idFider.ToString() + "," +
                                            "'" + fDT.ToString(MainVar.cDTime) + "'," + nV + ",1,1," + retCanal.ToString() + "," + 29 + "," + reqCounter.ToString() + ",255," + bitField + "," + retPoint + "");
                                        count++;
                                    }
                                }
                            }
                            else
                                throw new Exception(CommonResource.logRequestNoData);
                            // The second pass, with bit 0x40 in index1, runs only once and only
                            // when Functions.SummerToWinter reports the day. For today it also
                            // requires a time after 4 o'clock; cDay keeps Now's time of day, so
                            // that test looks at the current hour.
                            var cDay = Now.AddDays(-(nDay + 1));
                            if (isSummer || !Functions.SummerToWinter(cDay) || (nDay < 0 && !(nDay == -1 && cDay.Hour > 4)))
                                break;
                            hour |= 0x40;
                            isSummer = true;
                        } while (true);
                        // Skips the remaining parameters of this part after a "no data" reply.
                        if (noData) break;
                    }
                    // Each part's rows are executed before the next part starts, and GetGrOK
                    // records that something was stored.
                    ExecSqls();
                    if (count > 0) GetGrOK = true;
                }
            }
        }

        /// <summary>
        /// Counts whole months from the day before bDate to eDate, or 0 when eDate is earlier. A
        /// bDate on the 1st of a month with an eDate later in that month gives 1, because the day
        /// before falls in the previous month; a bDate on the 15th gives 0.
        /// </summary>
        private static int getCountFirstDay(DateTime bDate, DateTime eDate)
        {
            int ret = 0;
            if (eDate < bDate)
                return ret;
            bDate = bDate.AddDays(-1);
            ret = (eDate.Year - bDate.Year) * 12 + eDate.Month - bDate.Month;
            return ret;
        }
        /// <summary>
        /// Reads monthly billing totals for up to 31 past months plus the current values and stores
        /// them as AddToData rows. Parameter 0x20 is walked from the oldest missing month down to
        /// nDay 0, which is current consumption. Parameter 0x31 is then read once if the last
        /// billing date is before today. Its values are stored as the current 0x20 totals minus
        /// what 0x31 returns, so the loop order matters.
        /// </summary>
        private void GetArhiveData()
        {
            DateTime lastDate = MeterDevice.GetLastDataBilling(IdDevice, PortID);
            int countD = getCountFirstDay(lastDate, DateTime.Now);
            if (countD > 31) countD = 31;
            if (countD < 0) countD = 0;
            if (countD > 0)
                WWErrors.ToConsole(Capt + ": " + ARM.Properties.CommonResource.logRequestArchiveForDate.Trim() + " " + countD + " месяцев");

            DateTime Now = GetTimeSmart();
            var chTypeA = new byte[] { 0x20, 0x31 };
            double[,] diffValues = new double[10, 10];
            foreach (byte typeA in chTypeA)
            {
                // 0x31 gets a single pass at nDay 0, or none when bCount is -1.
                int bCount;
                if (typeA == 0x20)
                    bCount = countD;
                else
                {
                    if (lastDate < DateTime.Today)
                        bCount = 0;
                    else
                        bCount = -1;
                }
                for (int nDay = bCount; nDay >= 0; nDay--)
                {
                    DateTime fDt;
                    if (typeA == 0x20)
                    {
                        // Month nDay is stamped with the first day of the month nDay-1 months
                        // back, so nDay 1 gives the first of the current month. nDay 0 is
                        // restamped with the full Now timestamp before storing.
                        fDt = Now.AddMonths(-nDay + 1);
                        fDt = new DateTime(fDt.Year, fDt.Month, 1);
                        if (nDay == 0)
                            WWErrors.ToConsole(Capt + ": " + CommonResource.logRequestCurrentConsumption);
                        else
                            WWErrors.ToConsole(Capt + ": " + CommonResource.logRequestArchiveForDate + fDt.ToString(MainVar.cDT));
                    }
                    else
                    {
                        fDt = DateTime.Today;
                        WWErrors.ToConsole(Capt + ": " + CommonResource.logRequestCurrentConsumption.Trim());
                    }
                    double[,] V = new double[10, 10];
                    byte[] iter = new byte[10];
                    // Six data groups are requested per month, with index1 packing month and group
                    // as nDay * 8 + idx - 1; nDay 2 and idx 3 give 18.
                    for (int idx = 1; idx <= 6; idx++)
                    {
                        int reqCounter = 0;
                        byte adp;
                        byte[] answer;
                        do
                        {
                            if (SendCommand(typeA/*тип параметра*/, 0, (byte)((nDay * 8) + (idx - 1)), out adp))
                            {
                                answer = new byte[250];
                                var lg = ReadData(ReadTimeout, ref answer, adp);
                                if (lg > 1)
                                    break;
                                // Same retry rule as the profile read: an empty reply is repeated
                                // with a rewound sequence until _repeatOnError retries are used.
                                if (reqCounter >= _repeatOnError) throw new Exception(ARM.Properties.CommonResource.cNoDataCommand);

                                reqCounter++;
                                ClearInputDataExt(true, true);
                                SetADP(int.Parse(adp.ToString("X2")) - 1);
                                continue;
                            }
                            else
                                throw new Exception(ARM.Properties.CommonResource.logRequestNoData);
                        } while (true);
                        int dt = BitConverter.ToInt32(answer, 9);
                        DateTime m_Date = DecodeIntToDateTime(dt);
                        if (m_Date == NullDate)
                            throw new Exception("Помилка: дата не вірна ");

                        // Byte 13 is the tariff count, which must fit the 10 columns of V with
                        // column 0 kept for the total.
                        if (answer[13] >= V.GetLength(1))
                            throw new Exception("Помилка: невірна кількість тарифів " + answer[13]);
                        iter[idx - 1] = answer[13];
                        // The multiplier is at 16..21, the point at 22 and the unit at 23, then
                        // one 4-byte raw value per tariff from byte 24. Each value is scaled and
                        // divided by 1000, and column 0 accumulates their sum.
                        double F = MakeValueFromBCD_6(ref answer, 16);
                        byte point = answer[22];
                        byte FF = answer[23];

                        V[idx - 1, 0] = 0;
                        int Start = 0;
                        for (int i = 1; i <= iter[idx - 1]; i++)
                        {
                            uint T = BitConverter.ToUInt32(answer, 24 + Start);
                            V[idx - 1, i] = MakeVal(T, F, point, FF) / 1000;
                            if (i != 0)
                                V[idx - 1, 0] += V[idx - 1, i];
                            Start += 4;
                        }

                        // The current 0x20 totals are kept in diffValues. Each 0x31 value is
                        // replaced by the matching total minus the returned value, tariff by
                        // tariff.
                        for (int t = 0; t <= iter[idx - 1]; t++)
                        {
                            if ((typeA == 0x20) && (nDay == 0))
                                diffValues[idx - 1, t] = V[idx - 1, t];
                            if (typeA == 0x31)
                                V[idx - 1, t] = diffValues[idx - 1, t] - V[idx - 1, t];
                        }
                    }

                    //здесь складываем все хар. в одну строку, с указанным типом и записываем в таблицу

                    {
                        var sDT = fDt.ToString(MainVar.cDT);
                        if (typeA == 0x20 && nDay == 0)
                            sDT = Now.ToString(MainVar.cDTime);

                        // 32 slots cover the largest case: four columns for each of six groups,
                        // plus four sum rows each for groups 4 and 6.
                        queryResult = new string[32];
                        int count = 0;
                        for (int i = 1; i <= 6; i++)
                        {
                            // Groups with fewer than 3 tariffs store only the total; at most the
                            // total and tariffs 1..3 are stored.
                            int max = iter[i - 1];
                            if (max < 3)
                                max = 0;
                            for (int j = 0; j <= max; j++)
                            {
                                if (j > 3) break;

                                // With 3 tariffs, the total must match their sum within 0.1;
                                // otherwise the group is logged and skipped.
                                if (j == 0 && max == 3 && Math.Abs(V[i - 1, 0] - (V[i - 1, 1] + V[i - 1, 2] + V[i - 1, 3])) > 0.1)
                                {
                                    WWErrors.ToConsole(Capt + ": Error sum of tariff");
                                    break;
                                }
                                // Groups 1 and 2 go to channels 1 and 2, and groups 3..6 to
                                // channels -1..-4. Groups 4 and 6 also store their sum with the
                                // preceding group on channels 3 and 4. j becomes the tariff
                                // column.
                                if (i <= 2)
                                    queryResult[count++] = MainVar.MakeExecSQL("AddToData", idFider.ToString() + ", '" + sDT + "', " + string.Format("{0}", V[i - 1, j]) + ", 1, 1, " + (i) + ", 8, " + j.ToString() + ", 255,1,0");
                                else
                                {
                                    queryResult[count++] = MainVar.MakeExecSQL("AddToData", idFider.ToString() + ", '" + sDT + "', " + string.Format("{0}", V[i - 1, j]) + ", 1, 1, " + (2 - i) + ", 8, " + j.ToString() + ", 255,1,0");
                                    if (i == 4 || i == 6)
                                    {
                                        queryResult[count++] = MainVar.MakeExecSQL("AddToData", idFider.ToString() + ", '" + sDT + "', " + string.Format("{0:F5}", V[i - 2, j] + V[i - 1, j]) + ", 1, 1, " + (i / 2 + 1) + ", 8, " + j.ToString() + ", 255,1,0");
                                    }
                                }

                            }
                        }
                        // Rows are executed once per month, and GetAuOK marks that at least one
                        // row was built.
                        ExecSqls();
                        if (count > 0)
                            GetAuOK = true;
                    }
                }
            }
        }

        /// <summary>
        /// Reads event-journal records newer than the last stored one and stores them as AddToLog
        /// rows, executed together at the end. Each request for parameter 0x50 asks for block
        /// numberB through index1 = 12 * (numberB + 1). Each reply holds twelve 8-byte records,
        /// each a packed time followed by a 32-bit value. Records are walked from last to first,
        /// and the first one at or before lastDate ends the whole read.
        /// </summary>
        private void GetLogEventData()
        {
            DateTime lastDate = MeterDevice.GetLastDataJurnal(idDevice, PortID);
            // 372 slots hold 31 blocks of 12 records, matching the 31-block cap below.
            queryResult = new string[372];
            int count = 0;
            int numberB = 0, reqCounter, globalBlock;
            do
            {
                byte adp;
                byte[] answer;
                reqCounter = 0;
                do
                {
                    if (SendCommand(0x50/*тип параметра*/, 0, (byte)(12 * (numberB + 1)), out adp))
                    {
                        answer = new byte[250];
                        var lg = ReadData(ReadTimeout, ref answer, adp);
                        if (lg > 0)
                            break;
                        if (reqCounter >= _repeatOnError) throw new Exception(ARM.Properties.CommonResource.cNoDataCommand);
                        reqCounter++;
                        ClearInputData();
                        SetADP(int.Parse(adp.ToString("X2")) - 1);
                        continue;
                    }
                    else
                        throw new Exception(ARM.Properties.CommonResource.logRequestNoData);

                } while (true);

                int dt = BitConverter.ToInt32(answer, 9);
                DateTime m_Date = DecodeIntToDateTime(dt);
                if (m_Date == NullDate)
                    throw new Exception("Помилка: дата не вірна ");

                byte[] buff = new byte[4];
                buff[0] = answer[13];
                buff[1] = answer[14];
                // Bytes 13..14 give the number of available blocks, which bounds the outer loop.
                globalBlock = BitConverter.ToUInt16(buff, 0);
                for (int i = 11; i >= 0; i--)
                {
                    var tim2 = BitConverter.ToInt32(answer, 15 + (8 * i));
                    m_Date = DecodeIntToDateTime(tim2);
                    if (m_Date == NullDate)
                        continue;
                    // Setting numberB to globalBlock lets the increment below push it past
                    // globalBlock, which ends the outer loop.
                    if (m_Date <= lastDate)
                    {
                        numberB = globalBlock;
                        break;
                    }
                    // The record's value is the four bytes after its time, read as an unsigned
                    // integer; only its low 31 bits are stored.
                    buff[0] = answer[19 + (8 * i)];
                    buff[1] = answer[20 + (8 * i)];
                    buff[2] = answer[21 + (8 * i)];
                    buff[3] = answer[22 + (8 * i)];
                    var intEl = BitConverter.ToUInt32(buff, 0);
                    intEl = intEl & 0x7FFFFFFF;
                    queryResult[count++] = MainVar.MakeExecSQL("AddToLog", idFider.ToString() + ", '" + m_Date.ToString(MainVar.cDTimeMiSec) + "', " + intEl.ToString() + "");
                }
                numberB++;
                // At most 31 blocks, numberB 0..30, are read per call.
                if (numberB > 30) break;
            } while (numberB < globalBlock);
            ExecSqls();
        }

        /// <summary>
        /// Reads one snapshot of 19 instantaneous quantities and stores them as AddToQuality rows
        /// under the codes in chQuality. The reply holds the packed time, six scaling groups, and
        /// then 19 signed 16-bit raw values, each scaled with the group chosen by its position. The
        /// rows go to Calculate_PQS_Params before they are executed.
        /// </summary>
        private void GetMeashurement()
        {
            // Quality code for each raw-value position. The order also places codes 19, 20 and 21
            // before 14, 15 and 16, which take their signs from them.
            byte[] chQuality = new byte[] { 7, 11, 12, 13, 8, 9, 10, 1, 2, 3, 19, 20, 21, 4, 5, 6, 14, 15, 16 };
            List<string> resultsQ = new List<string>();

            var reqCounter = 0;
            DateTime dateTime = NullDate;
            byte adp;
            byte[] answer;
            do
            {
                if (SendCommand(0x70/*тип параметра*/, 2/*блок данных*/, 0/*группы параметров*/, out adp))
                {
                    answer = new byte[200];
                    var lg = ReadData(ReadTimeout, ref answer, adp);
                    if (lg > 0)
                        break;
                    if (reqCounter >= _repeatOnError) throw new Exception(ARM.Properties.CommonResource.cNoDataCommand);
                    reqCounter++;
                    ClearInputData();
                    SetADP(int.Parse(adp.ToString("X2")) - 1);
                    continue;
                }
                else
                    throw new Exception(CommonResource.logRequestNoData);
            } while (true);

            int dt = BitConverter.ToInt32(answer, 9);
            dateTime = DecodeIntToDateTime(dt);
            if (dateTime == NullDate)
                throw new Exception("Помилка: дата не вірна ");

            // Each scaling group holds a 6-byte multiplier, a decimal-point byte and a unit byte,
            // so indexPart ends at 13 + 6 * 8 = 61, where the raw values begin.
            int indexPart = 13;
            double[] F = new double[6];
            byte[] point = new byte[6];
            byte[] FF = new byte[6];
            //считали все множители
            for (byte n = 0; n < 6; n++)
            {
                F[n] = MakeValueFromBCD_6(ref answer, indexPart);
                point[n] = answer[indexPart + 6];
                FF[n] = answer[indexPart + 7];
                indexPart += 8;
            }
            //считали шагаем по форматам и считаем и сразу записываем
            byte[] buff = new byte[2];
            byte coefN = 0;
            int Pul = 1, Qul = 1, Sul = 1;
            double value;
            for (byte i = 0; i < 19; i++)
            {
                buff[0] = answer[indexPart];
                buff[1] = answer[indexPart + 1];
                Int16 u = BitConverter.ToInt16(buff, 0);
                // Position 0 keeps group 0, 1..3 use group 1, 4..6 group 2, 7..15 group 3 and
                // 16..18 group 4; positions 7..15 are further divided by 1000.
                if (i >= 1 && i <= 3)
                    coefN = 1;
                else if (i >= 4 && i <= 6)
                    coefN = 2; //меняем не активную энергию на реактивную, беря коэффициенты от 2 канала
                else if (i >= 7 && i <= 15)
                    coefN = 3;
                else if (i >= 16 && i <= 18)
                    coefN = 4;

                value = MakeVal(u, F[coefN], point[coefN], FF[coefN]);
                if (i >= 7 && i <= 15)
                    value = value / 1000;
                indexPart += 2;
                // A negative value for code 19, 20 or 21 sets the sign used for code 14, 15 or 16
                // respectively.
                if (chQuality[i] == 19 && value < 0) Pul = -1;
                if (chQuality[i] == 20 && value < 0) Qul = -1;
                if (chQuality[i] == 21 && value < 0) Sul = -1;
                // Codes 14..16 arrive as a cosine and are stored as an angle in degrees rounded to
                // two places, with the sign taken from the matching flag. A value of 0.5 gives
                // 60.00, or -60.00 for code 14 if code 19 was negative.
                if (chQuality[i] == 14 || chQuality[i] == 15 || chQuality[i] == 16) //считаем угол фи в градусах
                {
                    value = Math.Acos(value);
                    value = Math.Round(value / (2 * Math.PI / 360), 2);
                    //определяем знак
                    value = chQuality[i] == 14 ? value * Pul : chQuality[i] == 15 ? value * Qul : chQuality[i] == 16 ? (value * Sul) : value;
                }
                resultsQ.Add(MainVar.MakeExecSQL("AddToQuality", string.Format("{0},'{1}',{2},{3}", idFider, dateTime.ToString(MainVar.cDTime), chQuality[i], value)));
            }
            if (resultsQ.Count > 0)
            {
                if (dateTime != NullDate) Calculate_PQS_Params(resultsQ, dateTime, false);
                queryResult = resultsQ.ToArray();
                ExecSqls();
                resultsQ.Clear();
            }
        }
        /// <summary>
        /// Opens a session once; later calls return at once while handshake is set. NetworkPort and
        /// FilePort only run the echo check when the port asks for it, followed by a drain read
        /// with timeout 500 whose errors are ignored. Other ports always check echo and send
        /// parameter 0x80 with index0 12, returning without a handshake if that write fails. After
        /// that the meter time is read, and handshake is set only if that read succeeds.
        /// </summary>
        public override void HandShake(int repeat)
        {
            if (handshake) return;
            timeGot = false;
            
            ClearInputData();

            if ((comPort is NetworkPort) || (comPort is FilePort))
            {
                if (comPort.NeedCheckEcho)
                {
                    comPort.UseEcho = CheckEcho();
                    byte[] data = new byte[100];
                    try
                    {
                        ReadData(500, ref data, 0);
                    }
                    catch
                    { }
                }
            }
            else
            {
                comPort.UseEcho = CheckEcho();

                byte adp;
                if (SendCommand(0x80, 12, 0, out adp))
                {
                    byte[] data = new byte[100];
                    ReadData(ReadTimeout, ref data, adp);
                }
                else
                    return;
            }
            // A non-numeric serial leaves MeterSerial at 0, since TryParse sets its output to 0 on
            // failure.
            UInt64.TryParse(Nmeter, out MeterSerial);
            // Each failed GetTime uses up one attempt. handshake is still false here, so GetTime
            // really queries the meter, and its result is cached in mTime for the next GetTime.
            // With repeat 3, two failures and then a success leave repeat at 1.
            if (!timeGot)
                while (repeat > 0)
                {
                    try
                    {
                        mTime = GetTime();
                        timeGot = true;
                    }
                    catch
                    {
                        repeat -= 1;
                        continue;
                    }
                    break;
                }

            // repeat stays positive only when the loop ended with a successful read, so only then
            // is the handshake set; a repeat of 0 or less on entry always throws.
            if (repeat > 0)
            {
                handshake = true;
            }
            else
            {
                if (!timeGot)
                    throw new Exception(ARM.Properties.CommonResource.cHandshakeNoAnswer);
            }
        }
        public override void LoadProfileData()
        {
            WWErrors.ToConsole(ARM.Properties.CommonResource.logLoadProfileData, this);
            // Exceptions from the profile read reach the caller.
            GetProfileData();
        }
        //чтение данных для архива
        public override void LoadArchiveData()
        {
            // Exceptions from the archive read reach the caller.
            WWErrors.ToConsole(ARM.Properties.CommonResource.logLoadArchiveData, this);
            GetArhiveData();
        }
        public override void LoadEnergyParam()
        {
            // Unlike the other loaders, this one swallows any exception from the measurement read,
            // so callers are never told of a failed snapshot.
            try
            {
                WWErrors.ToConsole(ARM.Properties.CommonResource.logLoadEnergyParam, this);
                GetMeashurement();
            }
            catch { }
        }

        public override void LoadLogEventData()
        {
            // Exceptions from the journal read reach the caller.
            WWErrors.ToConsole(ARM.Properties.CommonResource.logLoadLogEventData, this);
            GetLogEventData();
        }
    }
}
