/*
 * Talks to an electricity meter over a serial port using a binary frame protocol. It reads the
 * meter's clock, load profile, energy totals, event logs and instantaneous values, and turns them
 * into SQL rows built by MainVar.MakeExecSQL. Every request is built by SendCommand: a length
 * byte, a six-byte BCD address, a sequence byte, the command bytes and a CRC-16. Every reply goes
 * through ReadData, which checks the CRC, address and sequence byte before the caller reads fields
 * at fixed offsets. HandShake must run first because it allocates SendStr, whose size depends on
 * the IEC setting. In non-IEC mode, GetTime also detects whether the line echoes sent bytes and
 * reads the kU, kI and Ee scale factors that profile reading uses, while each loader fills
 * queryResult before ExecSqls writes it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.Data;
using System.Data.SqlClient;
using System.IO.Ports;
using Npgsql;

namespace ARM {
    public class LZQM : MeterDevice {

		/// <summary>
		/// Lookup table for the reflected CRC-16 with polynomial 0xA001, filled by gen in the
		/// constructor and used by GetCRC16 for every frame sent or checked.
		/// </summary>
		private ushort[] fcstab = new ushort[256];
		/// <summary>
		/// Outgoing request frame, reused by every SendCommand call; it stays null until HandShake
		/// allocates it with 14 bytes (13 in IEC mode), and ReadData uses its length and contents
		/// to recognise an echo.
		/// </summary>
		private byte[] SendStr;
        /// <summary>
        /// Equals DateTime.MinValue; DecodeIntToDateTime returns it for empty or invalid
        /// timestamps, and callers compare against it to reject a reading.
        /// </summary>
        private DateTime NullDate = new DateTime(1, 1, 1, 0, 0, 0);
        /// <summary>
        /// Set once in the constructor; it changes the frame size, the clock command used by
        /// GetTime and whether a 0x0A reply is treated as "no data".
        /// </summary>
        private bool useIEC;
        /// <summary>
        /// Set by ReadData when the bytes after the first reply byte repeat the frame just sent;
        /// while true, every write is followed by ReadEcho to discard the repeated bytes.
        /// </summary>
        private bool useEcho;

        private byte Ee = 0; // Порядок коэффициентов для контроллера Гама 
        /// <summary>
        /// Multiplier byte taken from each profile reply (stored byte 8) and folded into meterKoef.
        /// </summary>
        private byte Mac = 0;
        /// <summary>
        /// Recomputed for every profile reply, and set back to 1 when the scale factors in the
        /// clock reply cannot be parsed.
        /// </summary>
        private double meterKoef = 1.0;//просто коэф для ГамаГАЗ
        /// <summary>
        /// Backing value for ADP, a plain decimal count kept in 0..99.
        /// </summary>
        private byte _adp = 0;

        /// <summary>
        /// Scale factors read as BCD from the non-IEC clock reply; they stay 1 until GetTime
        /// succeeds, and they enter meterKoef for the profile.
        /// </summary>
        private ushort kU = 1, kI = 1;

        /// <summary>
        /// Each read advances the count and returns it as BCD: the decimal text is reparsed as hex,
        /// so a count of 12 becomes byte 0x12. After 99 the count wraps to 1, so the getter never
        /// yields 0x00, and the first request after construction carries 0x01.
        /// </summary>
        private byte ADP {
            get {
                _adp++;
                if (_adp > 99)
                    _adp = 1;
                return Byte.Parse(_adp.ToString(), NumberStyles.HexNumber); ;
            }
            set { _adp = value; }
        }

        private void SetADP(int adp) {
            if (adp <= 0) {
                _adp = 0;
                return;
            }
            _adp = (byte)(adp);
        }

        /// <summary>
        /// Number of tariffs summed per energy level in the archive; it defaults to 4, and only a
        /// LZQM_TAR_CNT value from 1 to 4 replaces it.
        /// </summary>
        private int tariffCount = 4;

        /// <summary>
        /// The six address bytes every reply must start with, in the same least-significant-first
        /// BCD order that StrToBCD writes into outgoing frames.
        /// </summary>
        private byte[] callBytes = new byte[6];

        public LZQM(IDataReader myRead, Connect con) : base(myRead, con) {
            // The CRC table must be filled before any frame is built or checked.
            gen();
            // StrToBCD writes from index 1 onward and callBytes copies tmp[1..6], so tmp needs at
            // least 7 bytes even for a short meter number.
            byte[] tmp = new byte[Math.Max(7, Nmeter.Length)];
            StrToBCD(Nmeter, Nmeter.Length, ref tmp);
            Array.Copy(tmp, 1, callBytes, 0, callBytes.Length);

            //Проверяем используется ли протокол IEC
            useIEC = false;
            // Only the exact string 1 enables the IEC variant; any other value, or a missing key,
            // leaves it off.
            if (MeterParam.ContainsKey("LZQM_IEC") && MeterParam["LZQM_IEC"].ToString() == "1")
                useIEC = true;

            //Количество тарифов
            int tc;
            // A value that does not parse, or lies outside 1..4, is ignored and the default of 4
            // is kept.
            if (MeterParam.ContainsKey("LZQM_TAR_CNT") &&
                int.TryParse(MeterParam["LZQM_TAR_CNT"].ToString(), out tc) &&
                tc >= 1 && tc <= 4)
                tariffCount = tc;
        }

        /// <summary>
        /// Reads and discards need_len echoed bytes one at a time, each with half the read timeout;
        /// a timeout ends reading silently, and the dump then shows unfilled bytes as zeros.
        /// </summary>
        private void ReadEcho(int need_len) {
            byte[] buffer = new byte[need_len];
            try {
                byte[] b = new byte[1];
                for (int i = 0; i < need_len; i++) {
                    comPort.Read(ReadTimeout / 2, b, 1);
                    buffer[i] = b[0];
                }
            }
            catch { }
            if (useDump)
                WWErrors.ToConsole("R<-  echo " + BitConverter.ToString(buffer, 0, need_len));
        }

        /// <summary>
        /// Fills buf byte by byte, with half the read timeout per byte, and returns how many bytes
        /// arrived before the first failure; a short count means the line went quiet.
        /// </summary>
        private int ReadEcho(ref byte[] buf) {
            int i = 0;
            try {
                byte[] b = new byte[1];
                for (i = 0; i < buf.Length; i++) {
                    comPort.Read(ReadTimeout / 2, b, 1);
                    buf[i] = b[0];
                }
            }
            catch { }
            return i;
        }

        /// <summary>
        /// The first echoed byte was already consumed by ReadData as a reply length, so tmp[i-1] is
        /// matched against SendStr[i] rather than SendStr[i-1].
        /// </summary>
        private bool isEcho(byte[] tmp) {
            for (int i = 1; i < tmp.Length; i++)
                if (tmp[i - 1] != SendStr[i])
                    return false;

            return true;
        }

        /// <summary>
        /// Reads one reply frame. The length byte is not stored; the other len-1 bytes go into
        /// buffer from index 0, so buffer[0..5] hold the address, buffer[6] the sequence byte and
        /// buffer[7] onward the payload, ending in two CRC bytes. Returns the number of stored
        /// bytes, 0 on a zero length byte or a read failure, and -2 on a CRC mismatch. It throws
        /// when the address or sequence byte does not match.
        /// </summary>
        private int ReadData(uint tim, ref byte[] buffer, bool checkEcho, byte adp) {
            // A null buffer gets a 5000-byte default; the read loop stops one byte short of the
            // buffer end, so a longer frame is cut off.
            if (buffer == null)
                buffer = new byte[5000];

            int i = 0;
            int len = 0;
            byte[] b = new byte[1];
            try {
                comPort.Read(tim, b, 1);
				if (b[0] == 0) return 0;
                len = b[0];
                // Echo detection reads as many bytes as the request had after its length byte. If
                // they repeat the request, useEcho is set and the real reply length byte is read
                // next. Otherwise those bytes are the start of the reply body and are kept, with i
                // advanced past them. For example, after a 14-byte request, 13 bytes are read
                // here.
                if (checkEcho) {
                    byte[] tmp = new byte[SendStr.Length - 1];
                    int rb = ReadEcho(ref tmp);
                    if (rb == SendStr.Length - 1 && isEcho(tmp)) {
                        useEcho = true;
                        if (useDump)
                            WWErrors.ToConsole("R<-  echo " + BitConverter.ToString(tmp, 0, rb));
                        comPort.Read(tim, b, 1);
                        if (b[0] == 0) return 0;
                        len = b[0];
                    }
                    else {
                        for (int idx = 0; idx < rb; idx++, i++)
                            buffer[i] = tmp[idx];
                    }
                }
                // The length byte counts in len, so a length byte of 14 yields 13 stored bytes.
                while (i < len - 1) {
                    comPort.Read(tim / 2, b, 1);
                    buffer[i] = b[0];
                    i++;
                    if (i >= buffer.Length - 1) break;
                }
            }
            catch {
                if (useDump) WWErrors.ToConsole("R<- " + BitConverter.ToString(buffer, 0, i));
                return 0;
            }
			
			// The CRC check below covers the length byte plus the stored bytes; a mismatch is
			// logged and returns -2 before the address or sequence byte is examined.
			if (useDump) WWErrors.ToConsole("R<- " + BitConverter.ToString(buffer, 0, i));
			
			//Проверяем CRC
			if (!CheckCRC(buffer, i, (byte)len))
			{
			    WWErrors.ToConsole(Properties.CommonResource.cWrongCrc);
				return -2;
			}            
			
			
            // Frames with more than six stored bytes must begin with this meter's address; a reply
            // carrying another address throws instead of being parsed.
            if (i > 6) {
                for (int idx = 0; idx < 6; idx++)
                    if (buffer[idx] != callBytes[idx])
                        throw new Exception(Properties.CommonResource.cAnotherMeterAns);
            }


            // The sequence check is skipped when adp is 0, which SetTime passes for its frames
            // that are not built by SendCommand.
            if (adp > 0 && i > 7 && buffer[6] != adp)
                throw new Exception("ADP error (invalid response number)");

            return i;
        }

        /// <summary>
        /// Builds the 256-entry table: each byte value is shifted right eight times, with the
        /// polynomial XORed in whenever the low bit is 1. With GetCRC16 starting from 0, this is
        /// the common CRC-16/ARC calculation.
        /// </summary>
        private void gen() {
			ushort x;
            ushort r1 = 0xA001;
            for (ushort i = 0; i <= 255; i++) {
                x = i;
                for (int j = 8; j >= 1; j--) {
                    if (((byte)x & 1) == 1) x = ((ushort)((ushort)(x >> 1) ^ r1));
                    else x >>= 1;
                }
                fcstab[i] = ((ushort)(x & 0xFFFF));
            }
        }

        /// <summary>
        /// Packs a decimal string into BCD bytes from outStr[1] on, least significant digit pair
        /// first, leaving outStr[0] for the frame length. The string is left-padded with zeros to
        /// CountBCD*2 digits, and pairs are taken from the right end; the leftmost pair is never
        /// written, so CountBCD-1 bytes are produced. For example, "12345678" with CountBCD 8
        /// writes 0x78, 0x56, 0x34, 0x12, 0x00, 0x00, 0x00 into outStr[1..7]. Pairs are parsed as
        /// hex, so letters A–F pass and other non-digits throw FormatException.
        /// </summary>
        public static void StrToBCD(string Value, int CountBCD, ref byte[] outStr) {
            string tmp = Value;
            int strLenght = tmp.Length;
            int i = 0;
            for (i = strLenght; i < CountBCD * 2; i++)
                tmp = "0" + tmp;
            int pos = 1;
            for (i = tmp.Length; i > 2; i--, i--) {
                string item = tmp.Substring(i - 2, 2);
                outStr[pos] = Byte.Parse(item, NumberStyles.HexNumber);
                pos++;
            }
        }

        /// <summary>
        /// Table-driven CRC update over len bytes starting at buf[start]. Callers start from 0 and
        /// append the result with BitConverter.GetBytes, which puts the low byte first on
        /// little-endian machines.
        /// </summary>
        private ushort GetCRC16(ref byte[] buf, ushort fcs, int start, int len) {
            byte b;
            int p = start;
            while ((len--)>0) {
                b = buf[p];
                fcs = ((ushort)((ushort)(fcs >> 8) ^ fcstab[((ushort)(fcs ^ b) & 0xff)]));
                p++;
            }
            return fcs;
        }

		/// <summary>
        /// Проверка контрольной суммы для пакета данных
        /// </summary>
        /// <param name="buf">Буфер с данными</param>
        /// <param name="len">Размер пакета данных</param>
        /// <param name="fb">Байт блины пакета</param>
		private bool CheckCRC(byte[] buf, int len, byte fb)
        {
		
	    	// Two or fewer stored bytes cannot hold data plus a CRC, so they never pass.
	    	if (len <=2) return false;

			// Rebuilds the whole frame by putting the length byte back in front. With 13 stored
			// bytes, outBuf has 14; the CRC covers outBuf[0..11] and is compared with the
			// little-endian value in outBuf[12..13].
			byte[] outBuf = new byte[len+1];
		    outBuf[0] = fb;
			for(int i=1; i<= len; i++)
			    outBuf[i] = buf[i-1];
			
			ushort c_crc = GetCRC16(ref outBuf,0,0,len-1);
			ushort sent_crc = BitConverter.ToUInt16(outBuf,len-1);
			
			return (c_crc == sent_crc);
		}

		/// <summary>
		/// Unpacks a 32-bit timestamp: bits 0–4 hold seconds divided by two, 5–10 minutes, 11–15
		/// hours, 16–20 day, 21–24 month and 25–31 years after 2000. A seconds field of 12 gives 24
		/// seconds, and a year field of 9 gives 2009. Zero, a negative value (a year field of 64 or
		/// more sets the sign bit) and fields DateTime rejects, such as month 0, all give NullDate.
		/// </summary>
		private DateTime DecodeIntToDateTime(int dt) {
		   try {
				   if (dt > 0) {
                        int day  =  (dt >> 16) & 0x1F;
                        int Month = (dt >> 21) & 0x0F; 
						int Year = (dt >> 25) & 0x7F; 
						int Hour = (dt >> 11) & 0x1F; 
						int Min =  (dt >> 5) & 0x3F; 
						int Sec = (dt & 0x1F) << 1; 
						Year = 2000 + Year;

						return new DateTime(Year, Month, day, Hour, Min, Sec, 0);
					}

				return NullDate;
			}	catch {return NullDate;} 
		}
		
		
        public override void SetConnectParameters() { }

        /// <summary>
        /// Fills SendStr with the address, a fresh ADP sequence number (returned through adp so
        /// ReadData can check it), prefix 0x01, the command prm and its index. The non-IEC frame
        /// adds h25, making 14 bytes instead of 13. The CRC covers everything but the last two
        /// bytes. Returns false only if building or writing throws, and the sequence number
        /// advances even then. With useEcho on, the echoed copy is consumed here so that the next
        /// ReadData sees the reply.
        /// </summary>
        private bool SendCommand(byte prm, byte index0, byte h25, out byte adp) {
            adp = ADP;
            try {
                // For meter numbers of eight or more digits, StrToBCD also writes zero bytes
                // beyond index 6, which the assignments below overwrite.
                StrToBCD(Nmeter, Nmeter.Length, ref SendStr);
                if (useIEC)
                {
                    SendStr[0] = 0x0d;// длина кадра
                    SendStr[7] = adp;
                    SendStr[8] = 0x01; //префикс
                    SendStr[9] = prm;//параметр запроса
                    SendStr[10] = index0;
                    ushort i = GetCRC16(ref SendStr,0,0,11);
                    SendStr[11] = BitConverter.GetBytes(i)[0];
                    SendStr[12] = BitConverter.GetBytes(i)[1];
                }
                else
                {
                    SendStr[0] = 0x0e;// длина кадра
                    SendStr[7] = adp;
                    SendStr[8] = 0x01; //префикс
                    SendStr[9] = prm;//параметр запроса
                    SendStr[10] = index0;
                    SendStr[11] = h25;
                    ushort i =  GetCRC16(ref SendStr, 0, 0, 12);
                    SendStr[12] = BitConverter.GetBytes(i)[0];
                    SendStr[13] = BitConverter.GetBytes(i)[1];
                }
                comPort.Write(WriteTimeout, DelayHD, SendStr);
            }
            catch {
                return false;
            }
            if (useEcho)
                ReadEcho(SendStr.Length);
            return true;
        }

        /// <summary>
        /// Reads two BCD bytes as four decimal digits, high byte first. For 0x01, 0x50,
        /// BitConverter.ToString gives "01-50", removing the hyphen leaves "0150", and that parses
        /// as 150; any nibble above 9 makes the parse throw.
        /// </summary>
        private static ushort ShortFromBCD(byte[] buf, int start) {
            return UInt16.Parse(BitConverter.ToString(buf,start,2).Remove(2,1),NumberStyles.None,CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads the meter clock, records TimeDiff and returns the meter time. A zero or invalid
        /// timestamp counts as no reply, and every failure is logged and rethrown.
        /// </summary>
        public override DateTime GetTime() {
            try {
				byte adp;
                if (useIEC)
                { 
					// The IEC clock request is command 0x00 with index 0x01, and it relies on
					// whatever echo state was found earlier.
					if (SendCommand(0x00, 0x01, 0x00, out adp))
                    {
                        byte[] buffer = new byte[70];
                        if (ReadData(ReadTimeout, ref buffer, useEcho, adp) <= 0)
                            throw new NoMessageException();
                        // The packed timestamp follows the address, sequence byte and reply code,
                        // at stored bytes 8..11, little-endian.
                        int dt = BitConverter.ToInt32(buffer, 8);

                        DateTime meterTime = DecodeIntToDateTime(dt);
                        if (meterTime == NullDate)
                            throw new NoMessageException();
                        // TimeDiff is local time minus meter time in whole seconds; SetTime
                        // subtracts it from DateTime.Now to estimate the meter clock.
                        TimeDiff = Math.Round((DateTime.Now - meterTime).TotalSeconds);
                        return meterTime;
                    }
                    else
                        throw new NoMessageException();
                }
                else
                {
                    // The non-IEC path clears the input, resets useEcho and lets ReadData detect
                    // the echo afresh, so this call decides the echo mode for later requests.
                    ClearInputDataExt(true, true);
                    byte adp2;
                    useEcho = false;
                    if (SendCommand(0x90, 0x00, 0x00, out adp2)) {
                        byte[] buffer = new byte[70];
                        if (ReadData(ReadTimeout, ref buffer, true, adp2) <= 0)
                            throw new NoMessageException();
                        int dt = BitConverter.ToInt32(buffer, 8);

                        DateTime meterTime = DecodeIntToDateTime(dt);
                        if (meterTime == NullDate)
                            throw new NoMessageException();

                        // A malformed BCD field leaves the scale factors not yet assigned
                        // unchanged and resets meterKoef to 1, rather than failing the clock read.
                        try {
                            kU = ShortFromBCD(buffer, 17);
                            kI = ShortFromBCD(buffer, 19);
                            Ee = buffer[21];
                        } catch { meterKoef = 1; }
                        
                        TimeDiff = Math.Round((DateTime.Now - meterTime).TotalSeconds);
                        return meterTime;
                    }
                    else
                        throw new NoMessageException();
                }
            }
            catch
            {
                WWErrors.ToConsole(Properties.CommonResource.cReadDateTimeError, this);
                throw;
            }                
        }

        /// <summary>
        /// Builds the 8-byte DES key from the password. An empty string or "0000" gives all zeros;
        /// a shorter password is padded with '0' characters, so "1234" becomes the character codes
        /// of "12340000"; only the first eight characters are used, each cast to a byte.
        /// </summary>
        private byte[] PwdToArray(string pwd) {
            byte[] res = new byte[8];
            for (int i = 0; i < 8; i++)
                res[i] = 0;
            if (pwd != "" && pwd != "0000") {
                if (pwd.Length < 8)
                    for (; pwd.Length != 8; pwd += "0") ;
                for (int i = 0; i < 8; i++)
                    res[i] = (byte)pwd[i];
            }
            return res;
        }

        public override void SetTime(DateTime newTime) {
            WWErrors.ToConsole(Properties.CommonResource.logSetTime2, this);
            try
            {
                // Estimates the current meter time from the last GetTime difference; a year before
                // 2000 aborts the correction through the logging handler at the end.
                DateTime time = DateTime.Now.AddSeconds(-TimeDiff);
                if (time.Year < 2000)
                    throw new Exception(Properties.CommonResource.cReadDateTimeError);

                // The manual branch sets an absolute time after a DES-checked exchange; the other
                // branch sends a signed shift in seconds.
                if (isManualSetTime)
                {
                    // Корекція за протоколом 2      
                    byte[] sendbuffer;
                    byte[] data = new byte[27];

                    //Запрос Р2                      
                    sendbuffer = new byte[35];
                    sendbuffer[0] = 35;
                    // StrToBCD leaves byte 0 alone, so the length set above survives.
                    StrToBCD(Nmeter, Nmeter.Length, ref sendbuffer);
                    sendbuffer[7] = 1;
                    sendbuffer[8] = 3;
                    sendbuffer[9] = new byte(); sendbuffer[9] = 0x4D;
                    sendbuffer[10] = new byte(); sendbuffer[10] = 0x2F;
                    sendbuffer[11] = new byte(); sendbuffer[11] = 0x08;
                    sendbuffer[12] = new byte(); sendbuffer[12] = 0x22;
                    sendbuffer[13] = new byte(); sendbuffer[13] = 0x3C;
                    sendbuffer[14] = new byte(); sendbuffer[14] = 0x60;
                    sendbuffer[15] = new byte(); sendbuffer[15] = 0x4D;
                    sendbuffer[16] = new byte(); sendbuffer[16] = 0xFA;
                    sendbuffer[17] = 0x00;
                    sendbuffer[18] = 0x00;
                    sendbuffer[19] = 0x00;
                    sendbuffer[20] = 0x00;
                    sendbuffer[21] = 0x00;
                    sendbuffer[22] = 0x00;
                    sendbuffer[23] = 0x00;
                    sendbuffer[24] = 0x00;
                    sendbuffer[25] = 0x10;
                    //время которое будет установлено
                    DateTime setTime = newTime.AddSeconds(2);
                    // Each time field becomes BCD by reparsing its decimal text as hex, so minute
                    // 45 becomes 0x45. The time sent is two seconds ahead of newTime, and
                    // DayOfWeek counts Sunday as 0.
                    sendbuffer[26] = Byte.Parse(setTime.Second.ToString(), NumberStyles.AllowHexSpecifier);
                    sendbuffer[27] = Byte.Parse(setTime.Minute.ToString(), NumberStyles.AllowHexSpecifier);
                    sendbuffer[28] = Byte.Parse(setTime.Hour.ToString(), NumberStyles.AllowHexSpecifier);
                    sendbuffer[29] = Byte.Parse(setTime.Day.ToString(), NumberStyles.AllowHexSpecifier);
                    sendbuffer[30] = Byte.Parse(setTime.Month.ToString(), NumberStyles.AllowHexSpecifier);
                    // A year of 2000+n is sent as n in BCD.
                    sendbuffer[31] = Byte.Parse(((byte)(setTime.Year - 2000)).ToString(), NumberStyles.AllowHexSpecifier);
                    sendbuffer[32] = Byte.Parse(((int)setTime.DayOfWeek).ToString(), NumberStyles.AllowHexSpecifier);
                    ushort crc = GetCRC16(ref sendbuffer, 0, 0, 33);
                    sendbuffer[33] = BitConverter.GetBytes(crc)[0];
                    sendbuffer[34] = BitConverter.GetBytes(crc)[1];
                    comPort.Write(WriteTimeout, DelayHD, sendbuffer);
                    if (useEcho)
                        ReadEcho(sendbuffer.Length);

                    byte[] buff = new byte[70];
                    // The reply must have at least 30 stored bytes; there is no sequence check
                    // because this frame was not built by SendCommand.
                    if (ReadData(ReadTimeout, ref buff, false, 0) < 30)
                        throw new Exception(Properties.CommonResource.cReadP2Error);

                    // Stored bytes 8..15 are run through DES with the password key in mode 0 and
                    // must equal the eight fixed bytes sent; any difference is reported as a wrong
                    // password.
                    byte[] sd = CryptDES.ToBinaryArray(new byte[] { buff[8], buff[9], buff[10], buff[11], buff[12], buff[13], buff[14], buff[15] });
                    CryptDES.des(CryptDES.ToBinaryArray(PwdToArray(password)), sd, 0);
                    byte[] sresult = CryptDES.BinaryToArray(sd);
                    if (sresult[0] != 0x4D || sresult[1] != 0x2F || sresult[2] != 0x08 || sresult[3] != 0x22 ||
                        sresult[4] != 0x3C || sresult[5] != 0x60 || sresult[6] != 0x4D || sresult[7] != 0xFA)
                        throw new Exception(Properties.CommonResource.cSyncWrongPass);
                    // Stored bytes 16..23 go through DES in mode 1, and the result is returned to
                    // the meter in the next frame.
                    byte[] rd = CryptDES.ToBinaryArray(new byte[] { buff[16], buff[17], buff[18], buff[19], buff[20], buff[21], buff[22], buff[23] });
                    CryptDES.des(CryptDES.ToBinaryArray(PwdToArray(password)), rd, 1);
                    byte[] rresult = CryptDES.BinaryToArray(rd);

                    // The confirmation frame has 27 bytes: command 5 at byte 8, eight zero bytes,
                    // the DES result at 17..24, then the CRC.
                    data[0] = 27;
                    StrToBCD(Nmeter, Nmeter.Length, ref data);
                    data[7] = 1;
                    data[8] = 5;
                    data[9] = new byte(); data[9] = 0x00;
                    data[10] = new byte(); data[10] = 0x00;
                    data[11] = new byte(); data[11] = 0x00;
                    data[12] = new byte(); data[12] = 0x00;
                    data[13] = new byte(); data[13] = 0x00;
                    data[14] = new byte(); data[14] = 0x00;
                    data[15] = new byte(); data[15] = 0x00;
                    data[16] = new byte(); data[16] = 0x00;
                    data[17] = rresult[0];
                    data[18] = rresult[1];
                    data[19] = rresult[2];
                    data[20] = rresult[3];
                    data[21] = rresult[4];
                    data[22] = rresult[5];
                    data[23] = rresult[6];
                    data[24] = rresult[7];
                    crc = GetCRC16(ref data, 0, 0, 25);
                    data[25] = BitConverter.GetBytes(crc)[0];
                    data[26] = BitConverter.GetBytes(crc)[1];
                    comPort.Write(WriteTimeout, DelayHD, data);
                    if (useEcho)
                        ReadEcho(data.Length);

                    if (ReadData(ReadTimeout, ref buff, false, 0) < 10)
                        throw new Exception(Properties.CommonResource.cReadP4Error);
                    // Stored byte 7 is the reply code: 0x0B means wrong password, 0x0A wrong data
                    // and 0x06 success. Any other code throws an exception with an empty message,
                    // which the handler at the end logs as a sync error.
                    if (buff[7] == 0x0B) throw new Exception(Properties.CommonResource.cSyncWrongPass);
                    if (buff[7] == 0x0A) throw new Exception(Properties.CommonResource.cSyncWrongData);
                    if (buff[7] == 0x06) WWErrors.ToConsole(Properties.CommonResource.cSyncSuccess, this);
                    else { throw new Exception(""); };
                }
                else
                {
                    // Корекція за протоколом 3 
                    byte Kdorkor = 0;
                    // The shift is computed against the estimated meter time, not a fresh clock
                    // read.
                    DateTime timebeforeKdorkor = DateTime.Now.AddSeconds(-TimeDiff);
                    int tempKdorkor = 0;
                    if (newTime > timebeforeKdorkor)
                        tempKdorkor = (int)(newTime - timebeforeKdorkor).TotalSeconds;
                    else
                        tempKdorkor = -(int)(timebeforeKdorkor - newTime).TotalSeconds;

                    // Seconds are truncated to whole numbers, so a difference under one second
                    // counts as zero and nothing is sent; positive shifts are capped at 127
                    // seconds below.
                    if (tempKdorkor == 0)
                    {
                        WWErrors.ToConsole(Properties.CommonResource.logSetTimeNotNeed, this);
                        return;
                    }
                    //Работа с отрицательными целыми значениями
                    if (tempKdorkor > 0)
                        Kdorkor = (byte)Math.Min(tempKdorkor, 0x7F);
                    else
                    {
                        // A negative shift is sent as its two's complement in one byte: -5 takes
                        // magnitude 5, then ~(5-1) gives 0xFB.
                        Kdorkor = (byte)(-tempKdorkor & 0x7F);
                        Kdorkor = (byte)(~(Kdorkor - 1));

                    }
                    if (Config.Instance.activeLanguage == "uk")
                        WWErrors.ToConsole("Спроба корегування часу на " + tempKdorkor + " сек.", this);
                    else if (Config.Instance.activeLanguage == "ru")
                        WWErrors.ToConsole("Попытка корректировки на " + tempKdorkor + " сек.", this);
                    else
                        WWErrors.ToConsole("An attempt to time adjust for " + tempKdorkor + " sec.", this);


                    // The correction frame has 29 bytes: command 3 at byte 8, sixteen 0xFF bytes
                    // at 9..24, 0x21 at 25 and the signed shift at 26.
                    byte[] data = new byte[29];
                    ushort crc = 0;

                    data[0] = 29;
                    StrToBCD(Nmeter, Nmeter.Length, ref data);
                    data[7] = 1;
                    data[8] = 3;
                    data[9] = new byte(); data[9] = 0xFF;
                    data[10] = new byte(); data[10] = 0xFF;
                    data[11] = new byte(); data[11] = 0xFF;
                    data[12] = new byte(); data[12] = 0xFF;
                    data[13] = new byte(); data[13] = 0xFF;
                    data[14] = new byte(); data[14] = 0xFF;
                    data[15] = new byte(); data[15] = 0xFF;
                    data[16] = new byte(); data[16] = 0xFF;
                    data[17] = new byte(); data[17] = 0xFF;
                    data[18] = new byte(); data[18] = 0xFF;
                    data[19] = new byte(); data[19] = 0xFF;
                    data[20] = new byte(); data[20] = 0xFF;
                    data[21] = new byte(); data[21] = 0xFF;
                    data[22] = new byte(); data[22] = 0xFF;
                    data[23] = new byte(); data[23] = 0xFF;
                    data[24] = new byte(); data[24] = 0xFF;
                    data[25] = new byte(); data[25] = 0x21;
                    data[26] = Kdorkor;
                    crc = GetCRC16(ref data, 0, 0, 27);
                    data[27] = BitConverter.GetBytes(crc)[0];
                    data[28] = BitConverter.GetBytes(crc)[1];

                    comPort.Write(WriteTimeout, DelayHD, data);

                    byte[] buff = new byte[70];
                    if (useEcho)
                        ReadEcho(data.Length);

                    // Reply codes 0x03, 0x04 and 0x06 count as success. Anything else is logged
                    // with its hex value and ends in NoMessageException, which the handler below
                    // swallows without a second log line.
                    if (ReadData(ReadTimeout, ref buff, false, 0) < 10)
                        throw new Exception(Properties.CommonResource.cReadP4Error);
                    if (buff[7] == 0x03 || buff[7] == 0x04 || buff[7] == 0x06)
                        WWErrors.ToConsole(Properties.CommonResource.cSyncSuccess, this);
                    else
                    {
                        WWErrors.ToConsole(Properties.CommonResource.cSyncError2 + " = " + buff[7].ToString("X2"));
                        throw new NoMessageException();
                    }
                }
            }
            catch (NoMessageException) { }
            catch (Exception e)
			{ WWErrors.ToConsole(Properties.CommonResource.cSyncError2, e); }
        }

        /// <summary>
        /// Integer power by repeated multiplication or division: pow(10, 3) = 1000, pow(10, -2) =
        /// 0.01, and step 0 gives 1.
        /// </summary>
        private double pow(int value, int step) {
            double res = 1.0;
            if (step > 0)
                for (int i = 1; i <= step; i++)
                    res *= value;
            else
                for (int i = 1; i <= -1 * step; i++)
                    res /= value;
            return res;
        }

        /// <summary>
        /// Reads six BCD bytes, least significant pair first, into a number of up to twelve digits:
        /// 0x34, 0x12, 0, 0, 0, 0 gives 34 + 12 × 100 = 1234.
        /// </summary>
        private double MakeValueFromBCD_6(byte[] buf, int start) {
            long i = 1;
            double res = 0;
            for (int j = 1; j <= 6; j++) {
                int temp = 0;
                byte b = buf[start + j - 1];
                temp = (b & 0x0f);
                temp = ((((b & 0xf0) >> 4) * 10) + temp);
                res += (temp * i);
                i *= 100;
            }
            return res;
        }

        /// <summary>
        /// Requests the interval profile for each day from the last stored point up to today, for
        /// four levels. Each reading is turned into a row keyed by slot number, and the rows are
        /// written day by day.
        /// </summary>
        private void GetProfileData() {
            DateTime ldt = MeterDevice.GetLastPointProfil(IdDevice, PortID);
			
			DBToolKit.sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
            // Koef is read from the group the device belongs to and is used below as a number of
            // minutes.
            int Koef = (int)SQLQuery.SelectScalar("select g.value from t_schet t, sp_grcom g "
                + "where idschet=" + idDevice.ToString() + " and t.idgrcom=g.idgrcom", DBToolKit.sqlConn);
			
			// If the last stored point is the final slot of a day (for Koef 30, 23:30), it moves
			// to the next midnight so that day is not requested again.
			if ((ldt.Hour == 23) && (ldt.Minute == (60 - Koef))) 
			  ldt = ldt.AddMinutes(Koef);
			 
            ldt = ldt.Date;
			DateTime dtn = DateTime.Today;
            DateTime HourAgo = GetTimeSmart().AddMinutes(-5);
            TimeSpan ts = dtn - ldt;
            // The day offset is sent as one byte, hence the 255-day limit; a larger gap throws
            // before any request is made.
            if (ts.TotalDays > 255)
                throw new Exception("Помилка: Занадто велика глибина опитування " + ts.TotalDays.ToString());
            // Days run from the oldest to today; day is how many days back from today the request
            // asks for.
            for (short day = (short)ts.TotalDays; day >= 0; day--) {
                if (day == 0)
                    WWErrors.ToConsole(Capt + ": " + Properties.CommonResource.logLoadProfileDataDays + " " + dtn.ToString(MainVar.cDT));
                else
                    WWErrors.ToConsole(Capt + ": " + Properties.CommonResource.logLoadProfileDataDays + " " + dtn.AddDays(-day).ToString(MainVar.cDT));
                queryResult = null;
                int queryCount = 0;

                // Levels 1–4 map to commands 0x02–0x05, and all four share one queryResult array
                // per day.
                for (byte level = 1; level <= 4; level++) {
                    byte ttt = (byte)day;
                    DateTime date = dtn.Date.AddDays(-day);
                    byte cmd = 0x02;
                    switch (level) {
                        case 1: cmd = 0x02; break;
                        case 2: cmd = 0x03; break;
                        case 3: cmd = 0x04; break;
                        case 4: cmd = 0x05; break;
                        default: cmd = 0x02; break;
                    }
                    byte Par = 0;
                    byte pr = 0;
                    byte adp;
                    if (SendCommand(cmd, ttt, pr, out adp)) {
                        byte[] buffer = new byte[250];
                        int rb = ReadData(ReadTimeout, ref buffer, false, adp);
                        if (rb <= 0)
                            throw new Exception(Properties.CommonResource.cError + " " + Properties.CommonResource.logRequestNoData);
                        // In IEC mode, a 10-byte reply with code 0x0A means no data, and the
                        // remaining levels of that day are skipped.
                        if (useIEC && rb == 10 && buffer[7] == 0x0A) {
                            WWErrors.ToConsole(Capt + " Код відповіді 0x0A – дані відсутні?");
                            break;
                        }
                        Mac = buffer[8];
                        // meterKoef = Mac × kU × kI × 10^Ee / 10, so Mac 10 with kU 1, kI 1 and Ee
                        // 0 gives 1; a zero result, for example from Mac 0, falls back to 1.
                        meterKoef = ((double)(Mac * kU * kI * pow(10, Ee)) / 10.0);
						if (meterKoef == 0) meterKoef = 1;

                        if (useDump && meterKoef!=1)
                            WWErrors.ToConsole(Capt+": meterKoef для ГН = " + meterKoef.ToString());

                        // Removing the 9 header bytes (address, sequence, code, Mac) and 2 CRC
                        // bytes leaves 16-bit readings. 48 readings mean a 30-minute interval,
                        // which must equal meterInterval or the read fails.
                        int cnt = (rb - 11) / 2;
                        if (cnt != 0) {
                            int interval = 1440 / cnt;
                            if (interval != meterInterval) {
                                WWErrors.ToConsole(string.Format(Properties.CommonResource.cWrongIterval, interval, meterInterval));
                                throw new Exception(Properties.CommonResource.cWrongIntervalInRequest);
                            }
                            UInt16 eData;
                            byte[] tmp = new byte[2];
                            // Allocated once per day with room for four levels of slots; later
                            // levels append after earlier ones.
                            if (queryResult == null) queryResult = new string[24 * (60 / interval) * 4];
                            double[] col = new double[24 * (60 / interval)];
                            // Each reading is a little-endian 16-bit value, divided by 1000 and
                            // scaled by meterKoef.
                            for (int i = 1; i <= 60 / interval * 24; i++) {
                                tmp[0] = buffer[9 + 2 * (i - 1)];
                                tmp[1] = buffer[9 + 2 * (i - 1) + 1];
                                eData = BitConverter.ToUInt16(tmp, 0);
                                col[i - 1] = (double)((double)eData / (double)1000);
                                col[i - 1] = col[i - 1] * meterKoef;

                                // Slots that end less than five minutes before the meter's current
                                // time are skipped, as are slots before the last stored point.
                                if (date.Date.AddMinutes(i * interval) >= HourAgo) continue;
                                date = date.Date.AddMinutes((i - 1) * interval);
                                if (date < ldt) continue;
                                // On a day Functions.WinterToSummer reports, slots from 23:00 end
                                // the day and slots from 03:00 move one hour later.
                                if (Functions.WinterToSummer(date)) {
                                    if (date.Hour >= 23) break;
                                    if (date.Hour >= 3) date = date.AddHours(1);
                                }
                                // J is the 1-based slot number within the day: with 30-minute
                                // slots, 10:30 gives 630/30 + 1 = 22.
                                int J = (date.Hour * 60 + date.Minute) / interval + 1;
                                queryResult[queryCount++] = MainVar.MakeExecSQL("AddToData",
                                       idFider + "," + "'" + date.ToString(MainVar.cDTime) + "'" + "," + col[i - 1].ToString() + ",1,1," + level + ",29," + Par + ",255,100," + J.ToString());
                            }
                        }
                    }
                }
                // Rows are written after each day, so a failure on a later day leaves earlier days
                // written.
                ExecSqls();
                if (queryCount > 0) GetGrOK = true;

            }
        }

        private int getCountFirstDay(DateTime bDate, DateTime eDate) {
            int year, months, count = 0;
            if (eDate < bDate) return count;
            bDate = bDate.AddDays(-1);
            year = eDate.Year - bDate.Year;
            months = (year * 12) + eDate.Month - bDate.Month;
            return months;
        }

        /// <summary>
        /// Reads the current energy totals and, when the last billing record is older than today,
        /// the amount consumed since a second stored reading. Both are written with the current
        /// time.
        /// </summary>
        private void GetArhiveData() {
            DateTime ldt = MeterDevice.GetLastDataBilling(IdDevice, PortID);
            DateTime dtn = DateTime.Now;
            int countMonth = 0;//раньше было 1 метод TO-750 
            int queryCount = 0;
            // countMonth 0 means one pass and room for 48 statements; one pass writes at most 32.
            queryResult = new string[((countMonth + 1) + 2) * 16];

            for (int i = countMonth; i >= 0; i--) {
                WWErrors.ToConsole(Capt + " " + Properties.CommonResource.logLoadCurrentData);
                byte adp;
                if (SendCommand(0x08, 0x00, 0x00, out adp)) {
                    byte[] buffer = new byte[250];
                    int rb = ReadData(ReadTimeout, ref buffer, false, adp);
                    // An IEC "no data" reply ends archive reading without writing anything.
                    if (useIEC && rb == 10 && buffer[7] == 0x0A) {
                        WWErrors.ToConsole(Capt + " Код відповіді 0x0A – дані відсутні?");
                        return;
                    }

                    if (rb <= 24)
                        throw new Exception(Properties.CommonResource.logReadDataError);

                    byte[] buf = new byte[250];
                    // The second reading (command 0x06) is requested only when the last billing
                    // record is older than today; it is the base the current totals are compared
                    // with.
                    if (ldt.Date < dtn.Date && SendCommand(0x06, 0x00, 0x00, out adp)) {
                        if (ReadData(ReadTimeout, ref buf, false, adp) <= 23)
                            throw new Exception(Properties.CommonResource.logReadDataError);
                    }

                    // buffer[8] is a decimal exponent, followed by 6-byte BCD values in
                    // thousandths, four tariffs per level; level 2 tariff 3 starts at 9 + 6 × (4 +
                    // 2) = 45.
                    double[,] EnergyNow = new double[4, 5];
                    for (int lev = 1; lev <= 4; lev++) {
                        byte Division = buffer[8];
                        double Koeff = pow(10, Division);
                        EnergyNow[lev - 1, 0] = (double)0;
                        for (int tar = 1; tar <= tariffCount; tar++) {
                            EnergyNow[lev - 1, tar] = ((double)(MakeValueFromBCD_6(buffer, 9 + 6 * ((4 * (lev - 1)) + tar - 1))) / 1000) * Koeff;
                            EnergyNow[lev - 1, 0] = EnergyNow[lev - 1, 0] + EnergyNow[lev - 1, tar];
                            // Only tariffs 1–3 get their own rows; a fourth counted tariff only
                            // enters the total written with tariff 0.
                            if (tar <= 3) {
                                queryResult[queryCount++] = MainVar.MakeExecSQL("AddToData",
                                        idFider + ", " + "'" + dtn.ToString(MainVar.cDTime) + "' ," + EnergyNow[lev - 1, tar].ToString() + ",1,1," + lev + ",8," + tar + ",255,1,0");
                            }
                        }
                        queryResult[queryCount++] = MainVar.MakeExecSQL("AddToData",
                                   idFider + ", " + "'" + dtn.ToString(MainVar.cDTime) + "' ," + EnergyNow[lev - 1, 0].ToString() + ",1,1," + lev + ",8,0,255,1,0");
                    }

                    // The second reply holds 3-byte little-endian integers in the same level and
                    // tariff order, scaled by its own exponent. Each tariff's value is the current
                    // total minus that reading, clamped at 0, and it is written with MainVar.cDT
                    // instead of cDTime.
                    if (ldt.Date < dtn.Date) {
                        for (int lev = 1; lev <= 4; lev++) {
                            byte Division = buf[8];
                            double Koeff = pow(10, Division);
                            double[] Energy = new double[5] { 0, 0, 0, 0, 0 };
                            Energy[0] = 0;
                            for (int tar = 1; tar <= tariffCount; tar++) {
                                byte[] tmp = new byte[4];
                                tmp[0] = buf[9 + 3 * ((4 * (lev - 1)) + tar - 1)];
                                tmp[1] = buf[9 + 3 * ((4 * (lev - 1)) + tar - 1) + 1];
                                tmp[2] = buf[9 + 3 * ((4 * (lev - 1)) + tar - 1) + 2];
                                tmp[3] = 0;
                                int en = BitConverter.ToInt32(tmp, 0);

                                Energy[tar] = EnergyNow[lev - 1, tar] - ((double)en / 1000) * Koeff;
                                if (Energy[tar] < 0) Energy[tar] = 0;
                                Energy[0] = Energy[0] + Energy[tar];
                                if (tar <= 3) {
                                    queryResult[queryCount++] = MainVar.MakeExecSQL("AddToData",
                                            idFider + ", " + "'" + dtn.ToString(MainVar.cDT) + "' ," + Energy[tar].ToString() + ",1,1," + lev + ",8," + tar + ",255,1,0");
                                }

                            }
                            queryResult[queryCount++] = MainVar.MakeExecSQL("AddToData",
                                                             idFider + ", " + "'" + dtn.ToString(MainVar.cDT) + "' ," + Energy[0].ToString() + ",1,1," + lev + ",8,0,255,1,0");
                        }
                    }
                }
                // GetAuOK is set as soon as one statement was prepared.
                ExecSqls();
                if (queryCount > 0) GetAuOK = true;
            }
        }

        /// <summary>
        /// Rejects a timestamp later than the meter's current time, logging it to the console and
        /// to the database log.
        /// </summary>
        private bool CheckLogDt(DateTime dt) {
            if (dt > GetTimeSmart()) {
                string msg = string.Format(Properties.CommonResource.logMeterEventAttention, dt.ToString(MainVar.cDTime));
                WWErrors.ToConsole(msg, this);
                MainVar.ToDbLog(DBToolKit.sqlConn, MainVar.DbLogMessageType.Error, 0, msg, logSession, PortID);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads three event lists and writes each timestamp with an event code. ldt stays
        /// DateTime.MinValue, which equals NullDate, so the curdt &gt; ldt tests only drop entries
        /// that decoded as empty or invalid.
        /// </summary>
        private void GetLogEventData() {
            DateTime ldt = DateTime.MinValue;
            queryResult = new string[60];
            int queryCount = 0;

            byte adp;
            if (SendCommand(0x0A, 0x00, 0x00, out adp)) {
                byte[] buffer = new byte[250];
                if (ReadData(ReadTimeout, ref buffer, false, adp) <= 0)
                    throw new Exception(Properties.CommonResource.logReadDataError);
                // The first timestamp of each pair becomes event 301 and the second event 300; the
                // second is considered only when the first passes CheckLogDt.
                for (int i = 1; i <= 10; i++) //!Вкл/Выкл питания
                {
                    // Ten pairs of timestamps. Each entry starts at the stride of 8 and its
                    // partner is the next 4-byte value.
                    int dt = BitConverter.ToInt32(buffer, 8 + 8 * (i - 1));
                    DateTime curdt = DecodeIntToDateTime(dt);
                    if (CheckLogDt(curdt)) {
                        if (curdt > ldt)
                            queryResult[queryCount++] = MainVar.MakeExecSQL("AddToLog", idFider + ", '" + curdt.ToString(MainVar.cDTimeMiSec) + "', 301");

                        dt = BitConverter.ToInt32(buffer, 8 + 8 * (i - 1) + 4);
                        DateTime curdt2 = DecodeIntToDateTime(dt);
                        if (CheckLogDt(curdt2)) {
                            if (curdt2 > ldt)
                                queryResult[queryCount++] = MainVar.MakeExecSQL("AddToLog", idFider + ", '" + curdt2.ToString(MainVar.cDTimeMiSec) + "', 300");
                        }
                    }
                }
            }

            // Command 0x0B with index 0 returns five 5-byte records, each a timestamp followed by
            // a code byte; codes above 7 are stored as 0xFF.
            if (SendCommand(0x0B, 0x00, 0x00, out adp))//!Ошибка Ф1
            {
                byte[] buffer = new byte[250];
                if (ReadData(ReadTimeout, ref buffer, false, adp) <= 0)
                    throw new Exception(Properties.CommonResource.logReadDataError);
                for (int i = 1; i <= 5; i++) {
                    int dt = BitConverter.ToInt32(buffer, 8 + 5 * (i - 1));
                    DateTime curdt = DecodeIntToDateTime(dt);
                    if (CheckLogDt(curdt))
                        if (curdt > ldt) {
                            byte pr = buffer[8 + 5 * (i - 1) + 4];
                            if (pr > 7) pr = 0xFF;
                            queryResult[queryCount++] = MainVar.MakeExecSQL("AddToLog", idFider + ", '" + curdt.ToString(MainVar.cDTimeMiSec) + "'," + pr.ToString());
                        }
                }
            }
            //-----------------------------------------------------------------
            if (SendCommand(0x0B, 0x01, 0x00, out adp))   // Время НЕ Корректировалось 
            {
                // Command 0x0B with index 1 returns ten 4-byte timestamps, each stored as event
                // 302.
                byte[] buffer = new byte[250];
                if (ReadData(ReadTimeout, ref buffer, false, adp) <= 0)
                    throw new Exception(Properties.CommonResource.logReadDataError);
                for (int i = 1; i <= 10; i++) {
                    int dt = BitConverter.ToInt32(buffer, 8 + 4 * (i - 1));
                    DateTime curdt = DecodeIntToDateTime(dt);
                    if (CheckLogDt(curdt))
                        if (curdt > ldt)
                            queryResult[queryCount++] = MainVar.MakeExecSQL("AddToLog", idFider + ", '" + curdt.ToString(MainVar.cDTimeMiSec) + "', 302");
                }
            }
            //-----------------------------------------------------------------
            try { ExecSqls(); } catch (Exception ex) {
                // Database failures are rethrown through WWErrors.CatchException with the device
                // caption attached.
                string str = Capt + ": " + Properties.CommonResource.cBdWriteError;
                throw WWErrors.CatchException(ex, false, true, str);
            }
        }

        /// <summary>
        /// Rebuilds an IEEE single from the meter's layout, where byte 3 holds the whole exponent
        /// and the sign comes separately. The exponent's low bit moves into bit 7 of byte 2, the
        /// rest shifts into byte 3, and znak sets the sign bit. Bytes 00 00 00 7F become 00 00 80
        /// 3F, which is 1.0; bit 7 of the meter's byte 2 is dropped.
        /// </summary>
        private float GetFloatFromBuf(byte[] buf, int startIdx, byte znak) {
            byte[] tmp = new byte[4];
            tmp[0] = buf[startIdx];
            tmp[1] = buf[1 + startIdx];
            tmp[2] = (byte)(buf[2 + startIdx] & 0x7F);
            if ((buf[3 + startIdx] & 0x01) == 0x01)
                tmp[2] = (byte)(tmp[2] | 0x80);

            tmp[3] = (byte)(buf[3 + startIdx] >> 1);
            if (znak != 0)
                tmp[3] = (byte)(tmp[3] | (byte)0x80);
            return BitConverter.ToSingle(tmp, 0);
        }

        /// <summary>
        /// Считывание текущих показлаий ПКЭ 
        /// </summary>
        private void GetMeashurement() {
            // Maps each col index to the parameter code written with it; a zero entry means that
            // column is never written.
            byte[] ss = new byte[] {  0x0E,0x20,0x34, 
					0x48,0x1F,0x33, 
					0x47,0x15,0x29, 
					0x3D, 0,0,0,0x1D,0x31, 
					0x45, 
					0x51, 0x51, 0x51};
            queryResult = new string[20];
            double[] col = new double[19];
            int queryCount;
            DateTime dt;
            for (int i = 0; i < 19; i++) col[i] = (double)0;
            queryCount = 0;
            dt = DateTime.Now;
            try {
                byte adp;
                if (SendCommand(0x09, 0x00, 0x00, out adp)) {
                    byte[] buffer = new byte[200];
                    if (ReadData(ReadTimeout, ref buffer, false, adp) <= 0)
                        throw new Exception(Properties.CommonResource.logReadDataError);

                    // buffer[61] holds sign flags for the six values at offsets 10..30, and
                    // buffer[8] and buffer[9] are the decimal exponents for Koeff1 and Koeff2.
                    byte Znaki = buffer[61];
                    byte zlev = buffer[8];
                    byte ztar = buffer[9];
                    double Koeff1 = pow(10, zlev);
                    double Koeff2 = pow(10, ztar);
                    // Values at 10..30 are scaled by both exponents; col[13..15] each combine one
                    // of col[7..9] with the matching later value as the square root of the sum of
                    // squares.
                    col[7] = (double)((double)GetFloatFromBuf(buffer, 10, (byte)(Znaki & 0x80)) * Koeff1 * Koeff2);
                    col[8] = (double)((double)GetFloatFromBuf(buffer, 14, (byte)(Znaki & 0x40)) * Koeff1 * Koeff2);
                    col[9] = (double)((double)GetFloatFromBuf(buffer, 18, (byte)(Znaki & 0x20)) * Koeff1 * Koeff2);
                    double temp1Q = (double)((double)GetFloatFromBuf(buffer, 22, (byte)(Znaki & 0x08)) * Koeff1 * Koeff2);
                    double temp1I = (double)((double)GetFloatFromBuf(buffer, 26, (byte)(Znaki & 0x04)) * Koeff1 * Koeff2);
                    double temp1U = (double)((double)GetFloatFromBuf(buffer, 30, (byte)(Znaki & 0x02)) * Koeff1 * Koeff2);
                    col[13] = (double)Math.Sqrt(col[7] * col[7] + temp1Q * temp1Q);
                    col[14] = (double)Math.Sqrt(col[8] * col[8] + temp1I * temp1I);
                    col[15] = (double)Math.Sqrt(col[9] * col[9] + temp1U * temp1U);
                    // Offsets 34..42 use Koeff1 only and 46..54 use Koeff2 only; all six are read
                    // without a sign.
                    col[1] = (double)((double)GetFloatFromBuf(buffer, 34, 0) * Koeff1);//U
                    col[2] = (double)((double)GetFloatFromBuf(buffer, 38, 0) * Koeff1);//U
                    col[3] = (double)((double)GetFloatFromBuf(buffer, 42, 0) * Koeff1);//U
                    col[4] = (double)((double)GetFloatFromBuf(buffer, 46, 0) * Koeff2);//I
                    col[5] = (double)((double)GetFloatFromBuf(buffer, 50, 0) * Koeff2);//I
                    col[6] = (double)((double)GetFloatFromBuf(buffer, 54, 0) * Koeff2);//I

                    // A little-endian 16-bit value in hundredths, so 5000 gives 50.00.
                    col[0] = (double)((double)BitConverter.ToUInt16(buffer, 58) / 100);
                    // Angles in degrees from acos(col[7..9] × 1000 / (col[1..3] × col[4..6])),
                    // computed only when the product is nonzero; a ratio outside −1..1 yields NaN.
                    if (col[1] * col[4] != 0)
                        col[16] = (double)((double)Math.Acos((double)(col[7] * 1000) / (double)(col[1] * col[4])) * 180 / Math.PI);
                    if (col[2] * col[5] != 0)
                        col[17] = (double)((double)Math.Acos((double)(col[8] * 1000) / (double)(col[2] * col[5])) * 180 / Math.PI);
                    if (col[3] * col[6] != 0)
                        col[18] = (double)((double)Math.Acos((double)(col[9] * 1000) / (double)(col[3] * col[6])) * 180 / Math.PI);

                    // A column is written when it is nonzero and has a code. The three angle
                    // columns are the ones coded 81; they get index 40, 51 or 62 and have NaN
                    // replaced by 0, while NaN in any other column is dropped.
                    for (int i2 = 0; i2 < 19; i2++) {
                        if ((col[i2] != 0) && (ss[i2] != 0)) {
                            int jj = 0;
                            if (ss[i2] == 81) {
                                if (i2 == 16) jj = 40;
                                else if (i2 == 17) jj = 51;
                                else if (i2 == 18) jj = 62;
                            }
                            if (double.IsNaN(col[i2]))
                                if (ss[i2] == 81) col[i2] = (double)0;
                            if (!double.IsNaN(col[i2]))
                                queryResult[queryCount++] = MainVar.MakeExecSQL("AddToData",
                                        idFider + ", " + "'" + dt.ToString(MainVar.cDTime) + "' ," + col[i2].ToString("F5") + ",1,1," + ss[i2] + ",7," + jj + ",255,0,0");
                        }
                    }
                }
            } catch (Exception e1) {
                // Any failure, including a missing reply, is rethrown with the database-write
                // message.
                string str = Capt + ": " + Properties.CommonResource.cBdWriteError;
                throw WWErrors.CatchException(e1, false, true, str);                                
            }
            // ExecSqls runs outside the try, so its errors propagate without that wrapping.
            ExecSqls();
        }

		private byte[] Convert7to8(params byte[] buf)
        {
			if (!useIEC) return buf;
			//IEC 61107 использует проверку на четность, поэтому символы должны быть преставлены в 8-битном формате
			byte[] parity = new byte[] {1,0,0,1,0,1,1,0,0,1,1,0,1,0,0,1};
			byte[] outBuf = new byte[buf.Length];
            for (int i=0; i< buf.Length; i++)
			{
			   if ((parity[buf[i] & 0x0f] ^ parity[buf[i] >> 4]) == 1)
                  outBuf[i] = (byte)(buf[i] | 0x80);
			   else
                  outBuf[i] = buf[i];
			}
            return outBuf;
		}
		

        /// <summary>
        /// Makes no exchange with the meter. It sizes SendStr for the selected frame layout, which
        /// SendCommand and ReadData need before any request, and sets MeterSerial from Nmeter,
        /// leaving 0 when Nmeter is not a number.
        /// </summary>
        public override void HandShake(int repeat) {
            if (!useIEC) SendStr = new byte[14];
			else SendStr = new byte[13];
            ulong temp;
            UInt64.TryParse(Nmeter, out temp);
            MeterSerial = temp;
            handshake = true;
        }

        public override void LoadProfileData() {
            WWErrors.ToConsole(Properties.CommonResource.logLoadProfileData, this);
            GetProfileData();
        }

        public override void LoadArchiveData() {
            WWErrors.ToConsole(Properties.CommonResource.logLoadArchiveData, this);
            GetArhiveData();
        }

        public override void LoadEnergyParam() {
            try {
                WWErrors.ToConsole(Properties.CommonResource.logLoadEnergyParam, this);
                // Measurement failures, including database errors, never reach the caller.
                GetMeashurement();
            } catch { }
        }

        public override void LoadLogEventData() {
            WWErrors.ToConsole(Properties.CommonResource.logLoadLogEventData, this);
            GetLogEventData();
        }
    }
}
