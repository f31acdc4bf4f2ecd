/*
 * Parses one data record from a received buffer. The constructor reads the type byte, skips any
 * extension bytes, reads the unit byte, then decodes and scales the value that follows. The type
 * property maps tp's low nibble (and unit 0x6D) to an MBus.DataType, and koef maps the unit to a
 * scale factor. GetValue uses both, storing the raw value bytes in valBuf and setting isValid from
 * IsValidValue. Length gives the number of bytes the constructor consumes for the record's type.
 */
using System;
using System.Linq;

namespace ARM {
    public class ParamDescr {
        /// <summary>
        /// Bit 7 marks a following extension byte; the low nibble selects the data type.
        /// </summary>
        public byte tp;
        /// <summary>
        /// Extra bytes beyond the first extension byte and the unit: 1 for a second extension byte,
        /// plus one more for unit 0xFB.
        /// </summary>
        public byte dx;
        /// <summary>
        /// Stays 0 when tp is 0x0F, which has no unit byte.
        /// </summary>
        public byte unit;
        /// <summary>
        /// After scaling this holds a double; otherwise an int, uint, short, DateTime or byte
        /// array, or null for type none.
        /// </summary>
        public object value;
        public int idParamInDB;
        public byte[] valBuf;
        public int Length {
            get {
                // L1 counts the first extension byte present when bit 7 of tp is set.
                byte L1 = (byte)((tp & 0x80) == 0x80 ? 1 : 0);
                switch (type) {
                    case MBus.DataType.bcd2:
                        return 3 + dx + L1;
                    case MBus.DataType.bcd4:
                        return 4 + dx + L1;
                    case MBus.DataType.bcd6:
                        return 5 + dx + L1;
                    case MBus.DataType.bcd8:
                    case MBus.DataType.dtF:
                        return 6 + dx + L1;
                    case MBus.DataType.int2:
                        return 4 + dx + L1;
                    case MBus.DataType.int4:
                    case MBus.DataType.float4:
                        return 6 + dx + L1;
                    case MBus.DataType.word:
                        return 3 + dx + L1;
                    case MBus.DataType.word2:
                        return 4 + dx + L1;
                    case MBus.DataType.word3:
                        return 5 + dx + L1;
                    // fw has no unit byte: type byte plus four value bytes.
                    case MBus.DataType.fw:
                        return 5;
                    default:
                        return 6 + dx + L1;
                }
            }
        }
        public bool isValid = true;
        /// <summary>
        /// start must index the type byte; extension bytes are skipped, not stored. The unit is
        /// read before GetValue because type and koef both depend on it.
        /// </summary>
        public ParamDescr(byte[] buf, int start, int idParam = 0) {
            tp = buf[start++];
            if ((tp & 0x80) == 0x80) {
                // Only one further extension byte is handled: if the first has bit 7 set, exactly
                // one more is skipped and counted in dx.
                if ((buf[start] & 0x80) == 0x80) {
                    start += 2;
                    dx = 1;
                }
                else {
                    start++;
                }
            }
            if (tp != 0xF) {
                unit = buf[start++];
            }
            // Unit 0xFB is followed by one more byte, skipped and counted in dx.
            if (unit == 0xFB) {
                dx++;
                start++;
            }
            value = GetValue(type, buf, start, koef, unit);
            idParamInDB = idParam;
        }

        public MBus.DataType type {
            get {
                // Only the low nibble counts, so 0x0C and 0x8C both give bcd8; unlisted nibbles
                // give none, for which GetValue decodes nothing.
                switch (tp & 0xF) {
                    case 0x04: {
                            if (unit == 0x6D) {
                                return MBus.DataType.dtF;
                            }
                            return MBus.DataType.int4;
                        }
                    case 0x09: {
                            return MBus.DataType.bcd2;
                        }
                    case 0x0A: {
                            return MBus.DataType.bcd4;
                        }
                    case 0x0B: {
                            return MBus.DataType.bcd6;
                        }
                    case 0x0C: {
                            return MBus.DataType.bcd8;
                        }
                    case 0x02: {
                            return MBus.DataType.word2;
                        }
                    case 0x0F: {
                            return MBus.DataType.fw;
                        }
                    default: {
                            return MBus.DataType.none;
                        }
                }
            }
        }
        /// <summary>
        /// Units not listed, and several listed ones, give 1, which GetValue treats as no scaling.
        /// </summary>
        public double koef {
            get {
                switch (unit) {
                    case 0x04: return 10;
                    case 0x06: return 1;
                    case 0x07: return 0.01;
                    case 0x09: return 1;
                    case 0x0E: return 1;
                    case 0x0F: return 0.01;
                    case 0xFB: return 1;
                    case 0x14: return 0.01;
                    case 0x15: return 0.1;
                    case 0x16: return 1;
                    case 0x2B: return 0.001;
                    case 0x2D: return 0.1;
                    case 0x2E: return 1;
                    case 0x3B: return 0.001;
                    case 0x3C: return 0.01;
                    case 0x5A: return 0.1;
                    case 0x5B: return 1;
                    case 0x5E: return 0.1;
                    case 0x5F: return 1;
                    case 0x62: return 0.1;
                    case 0x63: return 1;
                    case 0x78: return 1;
                    case 0x22: return 1;
                    case 0x6D: return 1;
                    case 0x71: return 1;
                    case 0x72: return 1;
                }
                return 1;
            }
        }

        public static bool IsBCD(MBus.DataType type) {
            return type == MBus.DataType.bcd2 || type == MBus.DataType.bcd4 || type == MBus.DataType.bcd6 || type == MBus.DataType.bcd8;
        }

        /// <summary>
        /// Fails empty input, buffers of one repeated 0xFF, 0xDD or 0xEE, and BCD bytes with a
        /// nibble above 9. For non-BCD types it also fails two-byte 0xFFFF or 0x8000 and four-byte
        /// 0xFFFFFFFF, read in platform byte order; an all-zero non-BCD buffer passes early. E.g.
        /// BCD 12 3A fails on the A nibble.
        /// </summary>
        public static bool IsValidValue(byte[] valBuf, MBus.DataType type) {
            if (valBuf == null || valBuf.Length == 0)
                return false;
            byte[] bytes = valBuf;
            bool bcd = IsBCD(type);
            bool allBytesEqual = true;
            // Check if all bytes are equal
            for (int i = 1; i < bytes.Length; i++) {
                if (bytes[i] != bytes[0]) {
                    allBytesEqual = false;
                    break;
                }
            }
            if (allBytesEqual) {
                byte b = bytes[0];
                // Check for special invalid byte patterns
                if (b == 0xFF || b == 0xDD || b == 0xEE)
                    return false;

                // If not BCD and all bytes are 0, it's valid
                if (!bcd && b == 0)
                    return true;
            }
            // Validate BCD bytes
            if (bcd) {
                foreach (var b in bytes) {
                    int low = b & 0xF;
                    int high = (b >> 4) & 0xF;

                    if (low > 9 || high > 9)
                        return false;
                }
            }

            // Validate non-BCD values
            if (!bcd) {
                if (bytes.Length == 2) {
                    var val16 = BitConverter.ToUInt16(bytes, 0);
                    if (val16 == 0xFFFF || val16 == 0x8000)
                        return false;
                }
                if (bytes.Length == 4) {
                    var val32 = BitConverter.ToUInt32(bytes, 0);
                    if (val32 == 0xFFFFFFFF)
                        return false;
                }
            }
            return true;
        }

        private object GetValue(MBus.DataType type, byte[] data, int start, double koef, byte vif) {
            object val = null;
            int readedBytes = 0;
            // Dates and raw fw bytes skip both the validity check and scaling.
            bool needValVerification = type != MBus.DataType.dtF && type != MBus.DataType.fw;
            switch (type) {
                case MBus.DataType.dtF: {
                        val = MBus.DtF2DateTime(data, start, false);
                        readedBytes = 4;
                        break;
                    }
                case MBus.DataType.bcd2: {
                        // BCD is read least significant byte first; an invalid nibble gives
                        // int.MinValue, which IsValidValue also rejects.
                        val = MBus.IntFromBCD(data, start, 1, false);
                        readedBytes = 1;
                        break;
                    }
                case MBus.DataType.bcd4: {
                        val = MBus.IntFromBCD(data, start, 2, false);
                        readedBytes = 2;
                        break;
                    }
                case MBus.DataType.bcd6: {
                        val = MBus.IntFromBCD(data, start, 3, false);
                        readedBytes = 3;
                        break;
                    }
                case MBus.DataType.bcd8: {
                        val = MBus.IntFromBCD(data, start, 4, false);
                        readedBytes = 4;
                        break;
                    }
                case MBus.DataType.int2: {
                        val = BitConverter.ToUInt16(data, start);
                        readedBytes = 2;
                        break;
                    }
                case MBus.DataType.int4: {
                        val = BitConverter.ToUInt32(data, start);
                        readedBytes = 4;
                        break;
                    }
                case MBus.DataType.word2: {
                        val = BitConverter.ToInt16(data, start);
                        readedBytes = 2;
                        break;
                    }
                case MBus.DataType.word3: {
                        // The three bytes are zero-extended to four, so word3 is never negative.
                        val = BitConverter.ToInt32(new byte[] { data[start], data[start + 1], data[start + 2], 0 }, 0);
                        readedBytes = 3;
                        break;
                    }
                case MBus.DataType.float4: {
                        val = BitConverter.ToSingle(data, start);
                        readedBytes = 4;
                        break;
                    }
                case MBus.DataType.fw: {
                        val = GetBytes(data, start, 4);
                        readedBytes = 4;
                        break;
                    }
            }
            // For type none readedBytes stays 0, leaving valBuf null and isValid true.
            if (readedBytes > 0) {
                valBuf = data.Skip(start).Take(readedBytes).ToArray();
                if (needValVerification) {
                    isValid = IsValidValue(valBuf, type);
                }
                start = start + readedBytes;
            }

            // An invalid value is returned unscaled, with isValid false.
            if (isValid) {
                // E.g. bcd4 bytes 56 34 with unit 0x2B give 3456 * 0.001 = 3.456 as a double.
                if (type != MBus.DataType.dtF && type != MBus.DataType.fw && koef != 1) {
                    if (val is int) {
                        val = (int)val * koef;
                    }
                    else if (val is uint) {
                        val = (uint)val * koef;
                    }
                    else if (val is short) {
                        val = (short)val * koef;
                    }
                    else if (val is ushort) {
                        val = (ushort)val * koef;
                    }
                    else if (val is float) {
                        val = (float)val * koef;
                    }
                    else if (val != null) {
                        double dval = Double.Parse(val.ToString());
                        val = dval * koef;
                    }
                }
            }
            return val;
        }


        /// <summary>
        /// Copies len bytes from start into a new array; GetValue uses it for fw values.
        /// </summary>
        public static byte[] GetBytes(byte[] buf, int start, int len) {
            var bytes = new byte[len];
            Array.Copy(buf, start, bytes, 0, len);
            return bytes;
        }
    }
}
