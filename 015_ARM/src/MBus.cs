/*
 * Builds request frames for a meter, sends them over the meter's serial port, and reads back
 * either a single 0xE5 acknowledge byte or a variable-length frame starting with 0x68; it also
 * supplies static helpers that convert between bytes and BCD integers, big-endian integers and
 * packed date formats. ReadData does the exchange. It can set or clear bit 0x20 of the control
 * byte from the FCBbit field, lays out one of three frame shapes, writes it, then reads the reply
 * in steps. ReadOk wraps ReadData to test for the acknowledge byte. FCBbit persists across calls
 * and flips only after a 0x68 or 0xE5 reply. CheckCRC recomputes a received frame's checksum with
 * the same GetCRC8 used when building requests.
 */
using System;
using System.Linq;

namespace ARM {
    public class MBus {
        public string modbusStatus;
        /// <summary>
        /// Address byte placed right after the control byte in 0x10 and 0x68 frames.
        /// </summary>
        public byte Slave;
        private readonly MeterDevice meter;
        /// <summary>
        /// Starts true, so the first request with useFCBbit set carries bit 0x20.
        /// </summary>
        private bool FCBbit = true;

        /// <summary>
        /// Value encodings decoded by ParamDescr; bcd2 to bcd8 span one to four bytes, int4 and
        /// float4 four, word3 three.
        /// </summary>
        public enum DataType {
            none = 0,
            int2 = 1,
            int4 = 2,
            bcd2 = 3,
            bcd4 = 4,
            bcd6 = 5,
            bcd8 = 6,
            word = 7,
            word2 = 8,
            word3 = 9,
            float4 = 10,
            dtF = 11,
            fw = 12
        }
        public MBus(MeterDevice meter_) {
            meter = meter_;
        }

        /// <summary>
        /// Plain 8-bit sum of len bytes from start, wrapping modulo 256; e.g. 0x5B + 0xFE = 0x159
        /// leaves 0x59.
        /// </summary>
        private static byte GetCRC8(byte[] bytes, int start, int len) {
            byte crc = 0;
            for (int i = 0; i < len; i++) {
                crc = (byte)(crc + bytes[start + i]);
            }
            return crc;
        }

        /// <summary>
        /// Returns the single byte 0xE5, a whole frame starting 0x68, or null for an unknown first
        /// byte, a zero length byte, or when the last attempt throws. tryCnt is the total number of
        /// attempts, so 1 means no retry; any exception thrown in the loop uses up one attempt.
        /// </summary>
        public byte[] ReadData(byte type, byte cmd, byte[] param, bool useFCBbit = false, int tryCnt = 1) {
            while (true) {
                try {
                    byte[] txBuf = null;
                    // The bit is recomputed from FCBbit on each attempt, and FCBbit only changes
                    // on success, so a retry resends the same FCB value.
                    if (useFCBbit) {
                        if (FCBbit) {
                            cmd = (byte)(cmd | 0x20); //FCB
                        } else {
                            cmd = (byte)(cmd & 0xDF);
                        }
                    }
                    switch (type) {
                        case 0x10: {
                            // Five-byte frame: start byte, control, address, checksum of those
                            // two, stop byte 0x16.
                            txBuf = new byte[5];
                            txBuf[0] = type;
                            txBuf[1] = cmd;
                            txBuf[2] = Slave;
                            txBuf[3] = GetCRC8(txBuf, 1, 2);
                            txBuf[4] = 0x16;
                            break;
                        }
                        case 0x68: {
                            // len counts control, address and params and is written twice. With 3
                            // params len is 5 and the frame is 11 bytes: 68 05 05 68, control,
                            // address, three params, checksum, 16. The checksum sum also covers
                            // its own slot and the stop slot, but both are still zero then.
                            byte len = 2;
                            if (param != null) {
                                len = (byte)(len + param.Length);
                            }
                            txBuf = new byte[6 + len];
                            txBuf[0] = type;
                            txBuf[1] = len;
                            txBuf[2] = len;
                            txBuf[3] = type;
                            txBuf[4] = cmd;
                            txBuf[5] = Slave;
                            for (int i = 1; i < len - 1; i++) {
                                txBuf[5 + i] = param[i - 1];
                            }
                            txBuf[len + 4] = GetCRC8(txBuf, 4, len + 2);
                            txBuf[len + 5] = 0x16;
                            break;
                        }
                        case 0x00: {
                                // Type 0x00 sends param unchanged as a prebuilt frame; with no
                                // param nothing is sent.
                                if (param == null) {
                                    return null;
                                }
                                txBuf = new byte[param.Length];
                                Array.Copy(param, txBuf, txBuf.Length);
                                break;
                            }
                    }
                    meter.comPort.Write(meter.WriteTimeout, meter.DelayHD, txBuf);
                    var rxBuf = new byte[1];
                    // Only the first reply byte is read here; it decides how much more to read.
                    meter.comPort.Read(meter.ReadTimeout, rxBuf, rxBuf.Length);

                    switch (rxBuf[0]) {
                        case 0x68: {
                                byte b1 = rxBuf[0];
                                // Zeroing first means a length byte left unfilled counts as zero
                                // and the method returns null.
                                rxBuf[0] = 0x00;
                                meter.comPort.Read(meter.ReadTimeout, rxBuf, rxBuf.Length);
                                if (rxBuf[0] == 0x00) return null;
                                // After length L, the rest of the frame is L+4 bytes: repeated
                                // length, second 0x68, L data bytes, checksum and stop. E.g. L=3
                                // reads 7 more bytes and rx2 totals 9.
                                var rx1 = new byte[rxBuf[0] + 4];
                                meter.comPort.Read(meter.ReadTimeout, rx1, rx1.Length);
                                var rx2 = new byte[rx1.Length + 2];
                                rx2[0] = b1;
                                rx2[1] = rxBuf[0];
                                Array.Copy(rx1, 0, rx2, 2, rx1.Length);
                                if (meter.comPort.UseDump) {
                                    WWErrors.ToConsole("R<- " + BitConverter.ToString(rx2, 0, rx2.Length));
                                }
                                // Toggling only on a recognised reply makes the next FCB request
                                // use the other bit value.
                                if (useFCBbit) {
                                    FCBbit = !FCBbit;
                                }
                                return rx2;
                            }
                        case 0xE5: {
                                if (meter.comPort.UseDump) {
                                    WWErrors.ToConsole("R<- " + BitConverter.ToString(rxBuf, 0, rxBuf.Length));
                                }
                                if (useFCBbit) {
                                    FCBbit = !FCBbit;
                                }
                                return rxBuf;
                            }
                        default: {
                                if (meter.comPort.UseDump) {
                                    WWErrors.ToConsole("R<- " + BitConverter.ToString(rxBuf, 0, rxBuf.Length));
                                }
                                // Any other first byte returns null without retrying, after
                                // ClearInputData is called on the meter.
                                meter.ClearInputData();
                                return null;
                            }
                    }
                }
                catch {
                    // Retries rebuild and resend the whole request.
                    if (tryCnt > 1) {
                        tryCnt--;
                        continue;
                    }
                    if (meter.comPort.UseDump) {
                        WWErrors.ToConsole("R<- ");
                    }
                    return null;
                }
            }
        }

        public bool ReadOk(byte type, byte cmd, byte[] param = null, bool useFCBbit = false, int tryCnt = 1) {
            var rx = ReadData(type, cmd, param, useFCBbit, tryCnt);
            // True only for the one-byte 0xE5 reply; a received long frame still gives false.
            return rx != null && rx.Length == 1 && rx[0] == 0xE5;
        }

        /// <summary>
        /// A five-byte buffer is checked as a short frame (sum of bytes 1 and 2). Anything longer
        /// is checked as a long frame, summing from byte 4 up to the checksum at Length-2; e.g. a
        /// 9-byte frame sums bytes 4 to 6.
        /// </summary>
        public bool CheckCRC(byte[] buf) {
            if (buf == null) return false;
            if (buf.Length < 5) return false;
            byte crc;
            if (buf.Length == 5) {
                crc = GetCRC8(buf, 1, 2);
            }
            else {
                crc = GetCRC8(buf, 4, buf.Length - 6);
            }
            return crc == buf[buf.Length - 2];
        }

        /// <summary>
        /// Each byte becomes two hex digits and the string is parsed as decimal, so 0x34 0x12 gives
        /// 1234 (first byte least significant unless reverse). A nibble above 9 makes parsing fail
        /// and returns int.MinValue.
        /// </summary>
        public static int IntFromBCD(byte[] buf, int start, int len, bool reverse = false) {
            string str = "";
            if (!reverse) {
                for (int i = len - 1; i >= 0; i--) {
                    str += buf[start + i].ToString("X2");
                }
            }
            else {
                for (int i = 0; i < len; i++) {
                    str += buf[start + i].ToString("X2");
                }
            }
            int val;
            if (int.TryParse(str, out val)) {
                return val;
            }
            return int.MinValue;
        }

        public static int IntFromHex(byte[] buf, int start, int len) {
            // Always reads four bytes from start, first byte most significant; e.g. 00 00 01 02
            // gives 258.
            return BitConverter.ToInt32(new byte[] { buf[start + 3], buf[start + 2], buf[start + 1], buf[start] }, 0);
        }

        /// <summary>
        /// Left-pads the decimal text to 2*countBCD digits, then parses each digit pair as hex so
        /// the nibbles hold the digits, filling from the last byte backwards. E.g. 1234 with
        /// countBCD 3 becomes "001234", giving bytes 34 12 00.
        /// </summary>
        public static byte[] IntToBCD(int value, int countBCD) {
            string sval = value.ToString();
            for (int i = sval.Length; i < countBCD * 2; i++) {
                sval = "0" + sval;
            }
            int idx = 0;
            int dx = countBCD - 1;
            var buf = new byte[countBCD];
            while (idx < sval.Length) {
                string str = sval.Substring(idx, 2);
                buf[dx] = byte.Parse(str, System.Globalization.NumberStyles.HexNumber);
                dx--;
                idx = idx + 2;
            }
            return buf;
        }

        /// <summary>
        /// Minute, hour, day and month fill the four bytes. The year offset from 2000 is spread
        /// over the top bits: its low three bits go in bits 5-7 of byte 2, the rest in bits 4-7 of
        /// byte 3. E.g. 2023 gives 23, leaving 0xE0 in byte 2 and 0x20 in byte 3. Bit 7 of the hour
        /// byte flags daylight saving time; useHandreds puts (year-1900)/100 in bits 5-6 of the
        /// hour byte.
        /// </summary>
        public static byte[] DateTimeToDtF(DateTime dt, bool useHandreds = false) {
            var buf = new byte[4];
            buf[0] = (byte)dt.Minute;
            buf[1] = (byte)dt.Hour;
            buf[2] = (byte)dt.Day;
            buf[3] = (byte)dt.Month;
            if (dt.IsDaylightSavingTime()) {
                buf[1] |= 0x80;
            }
            int y = dt.Year - 2000;
            if (useHandreds) {
                int h = (dt.Year - 1900) / 100;
                buf[1] |= (byte)((h & 0x3) << 5);
            }
            byte yl = (byte)y;
            buf[2] |= (byte)(yl << 5);
            buf[3] |= (byte)((yl >> 3) << 4);
            return buf;
        }

        /// <summary>
        /// Day sits in bits 0-4 of the first byte with the offset's low three bits above it, and
        /// month in the low nibble of the second with the next four offset bits above; e.g. 15
        /// March 2023 gives 0xEF, 0x23.
        /// </summary>
        public static byte[] DateToDtG(DateTime dt) {
             return new byte[] {
                (byte)((dt.Day & 0x1F) | ((dt.Year - 2000 & 0x07) << 5)),
                (byte)((dt.Month & 0xF) | ((dt.Year - 2000 >> 3 & 0x0F) << 4))
            };
        }

        /// <summary>
        /// Copies four bytes from start, reversing them if asked, and returns DateTime.MinValue
        /// when bit 7 of the first byte is set. Fields outside the DateTime constructor's ranges
        /// make it throw.
        /// </summary>
        public static DateTime DtF2DateTime(byte[] _data, int start, bool revers = false)
        {
          byte[] _data1 = new byte[4];
          for (var i = 0; i < 4; i++)
          {
            _data1[i] = _data[start + i];
          }
          if (revers) Array.Reverse(_data1, 0, _data1.Length);
          // start is reset because the fields are now read from the copy.
          start = 0;
          if ((_data1[start] & 0x80) == 0)
          {
            int sec = _data1[start] & 0x3F;
            int min = _data1[start + 1] & 0x1F;
            int hour = _data1[start + 2] & 0x1F;
            int day = _data1[start + 3] & 0x0F;
            int mes = (_data1[start + 1] & 0x50) >> 5;
                        // A century field of 0 is read as 1, making the year base 2000.
                        if (mes == 0) mes = 1;
                        int year = 1900 + 100 * mes + (((_data1[start + 3] & 0xF0) >> 1) | (_data1[start + 2] >> 5));
            return new DateTime(year, day, hour, min, sec, 0);
          }
          else
          {
            return DateTime.MinValue;
          }
        }

        /// <summary>
        /// Returns MinValue when either byte is 0x00 or 0xFF. Otherwise it decodes the DateToDtG
        /// layout, with revers taking the second byte as the day byte; e.g. 0xEF, 0x23 gives 15
        /// March 2023. Days or months outside the calendar make the constructor throw.
        /// </summary>
        public static DateTime DtG2Date(byte[] data, int start, bool revers = false) {
            if (data[start] == 0 || data[start + 1] == 0 || data[start] == 0xFF || data[start + 1] == 0xFF) {
                return DateTime.MinValue;
            }
            int day;
            int mes;
            int year;
            if (!revers) {
                day = data[start] & 0x1F;
                mes = data[start + 1] & 0x0F;
                year = 2000 + ((data[start + 1] >> 4 << 3) | (data[start] >> 5));
            }
            else {
                day = data[start + 1] & 0x1F;
                mes = data[start] & 0x0F;
                year = 2000 + ((data[start] >> 4 << 3) | (data[start + 1] >> 5));
            }
            return new DateTime(year, mes, day);
        }

        /// <summary>
        /// Same decoding as DtG2Date without the 0x00/0xFF check; a zero day or month makes the
        /// constructor throw.
        /// </summary>
        public static DateTime DecodeDateG(byte b1, byte b2) {
            int day = b1 & 0x1F;
            int mes = b2 & 0x0F;
            int year = 2000 + ((b2 >> 4 << 3) | (b1 >> 5));
            return new DateTime(year, mes, day);
        }

        /// <summary>
        /// Checks only day 1-31 and month 1-12, not the month's length, so a pass does not ensure
        /// DecodeDateG succeeds for day 31 in month 2.
        /// </summary>
        public static bool IsValidDateG(byte b1, byte b2) {
            int day = b1 & 0x1F;
            int mes = b2 & 0x0F;
            return day >= 1 && day <= 31 && mes >= 1 && mes <= 12;
        }
    }
}
