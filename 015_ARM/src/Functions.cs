/*
 * Static helpers for a device-communication program: a reversible digit-string scrambling of
 * passwords, decoding of big-endian and packed BCD byte fields into numbers, encoding numbers back
 * into BCD, two CRC-16 variants, a 32-bit password/key mixing routine and daylight-saving
 * transition checks. The methods share no state except the fixed seed used by EncryptPasword and
 * DecryptPasword. Those two reseed Random with it on every call, so each call draws the same byte
 * sequence and decryption can rebuild the mask that encryption added.
 */
namespace ARM
{
    using System;
    using System.Collections;

    public class Functions
    {
        /// <summary>
        /// Fixed seed shared by EncryptPasword and DecryptPasword. A Random built with the same
        /// seed on the same runtime yields the same byte sequence, and the two methods rely on that
        /// to produce matching masks.
        /// </summary>
        private static int seed = 0x1f;

        /// <summary>
        /// Turns a password into a string of decimal digits. Only the low byte of each UTF-16 code
        /// unit is used: mask byte k is added to it modulo 256 and written as three digits. Filler
        /// numbers taken from the second half of the mask go after every character except the last.
        /// Example for "ab" (4 bytes, mask of 3): first the padded masked 'a', then mask[2] padded
        /// to three digits, then the padded masked 'b'. This gives 9 digits.
        /// </summary>
        public static string EncryptPasword(string pasw)
        {
            byte[] bytes = (new System.Text.UnicodeEncoding()).GetBytes(pasw);
            Random random = new Random(seed);
            // The mask has one byte fewer than the UTF-16 buffer. An empty password makes this
            // length -1, so creating the array throws.
            byte[] mask = new byte[bytes.Length - 1];
            random.NextBytes(mask);
            int encrypted = 0;
            string str = null;
            string templet = null;
            for (int i = 0; i < bytes.Length; i += 2)
            {
                // i steps over the even (low) bytes, so i >> 1 is the character index. It picks
                // both the additive mask byte and the filler, which starts at (mask.Length + 1) /
                // 2.
                encrypted = bytes[i] + mask[i >> 1];
                if (encrypted > 0xff)
                {
                    encrypted -= 0x100;
                }
                bytes[i] = (byte) encrypted;
                templet = bytes[i].ToString();
                // Pads the masked byte to exactly three digits, so a decoder can split on fixed
                // three-character groups.
                if (bytes[i] < 10)
                {
                    templet = "00" + templet;
                }
                else if (bytes[i] < 100)
                {
                    templet = "0" + templet;
                }
                // Only the first filler is zero-padded to three digits. Later fillers are written
                // with no padding, so they may be 1, 2 or 3 characters long.
                if (i < (bytes.Length - 2))
                {
                    if (i == 0)
                    {
                        string templet2 = null;
                        templet2 = mask[((mask.Length + 1) / 2) + (i >> 1)].ToString();
                        if (mask[((mask.Length + 1) / 2) + (i >> 1)] < 10)
                        {
                            templet2 = "00" + templet2;
                        }
                        else if (mask[((mask.Length + 1) / 2) + (i >> 1)] < 100)
                        {
                            templet2 = "0" + templet2;
                        }
                        str = str + templet + templet2;
                    }
                    else
                    {
                        str = str + templet + mask[((mask.Length + 1) / 2) + (i >> 1)].ToString();
                    }
                }
                else
                {
                    str = str + templet;
                }
            }
            templet = str.Remove(5, 10);
            return str;
        }

        /// <summary>
        /// Reverses EncryptPasword. It reseeds Random and uses the drawn bytes to find and strip
        /// filler numbers. It then splits what is left into three-digit groups, subtracts the
        /// regenerated mask modulo 256, and rebuilds UTF-16 text with zero high bytes. It returns
        /// null when the first search never matches.
        /// </summary>
        public static string DecryptPasword(string encryptpasw)
        {
            string templet = encryptpasw;
            int index = 0;
            Random random = new Random(seed);
            byte[] buffer = new byte[1];
            // Draws one random byte per pass and compares it with characters 3 to 5 after
            // stripping up to two leading zeros. On a match those three characters are removed,
            // and index counts the draws it took.
            while (index < Math.Round(((double) templet.Length) / 3.0))
            {
                random.NextBytes(buffer);
                string triplet = null;
                triplet = templet.Substring(3, 3);
                if (triplet[0] == '0')
                {
                    triplet = triplet.Remove(0, 1);
                }
                if (triplet[0] == '0')
                {
                    triplet = triplet.Remove(0, 1);
                }
                if (buffer[0].ToString() == triplet)
                {
                    templet = templet.Remove(3, 3);
                    break;
                }
                index++;
            }
            // Reached only when the search above broke out on a match. Otherwise the method falls
            // through and returns null.
            if (index < Math.Round(((double) templet.Length) / 3.0))
            {
                for (int i = 1; i < (index - 1); i++)
                {
                    random.NextBytes(buffer);
                    string digits = null;
                    // Later fillers were written without padding, so the number of characters to
                    // compare follows the digit count of the drawn byte: 7 takes 1 character, 42
                    // takes 2, 200 takes 3.
                    if (buffer[0] < 10)
                    {
                        digits = templet.Substring(3 + (3 * i), 1);
                    }
                    else if (buffer[0] < 100)
                    {
                        digits = templet.Substring(3 + (3 * i), 2);
                    }
                    else
                    {
                        digits = templet.Substring(3 + (3 * i), 3);
                    }
                    if (buffer[0].ToString() == digits)
                    {
                        templet = templet.Remove(3 + (3 * i), digits.Length);
                    }
                }
                // Every three digits left become one UTF-16 code unit, that is, two bytes. So 9
                // digits give 6 bytes, and the mask is regenerated from the seed with one byte per
                // character.
                byte[] decoded = new byte[(templet.Length * 2) / 3];
                random = new Random(seed);
                byte[] mask = new byte[decoded.Length / 2];
                random.NextBytes(mask);
                int decrypted = 0;
                for (index = 0; index < decoded.Length; index += 2)
                {
                    decrypted = 0;
                    // Convert.ToByte throws if a group is not numeric or exceeds 255.
                    decoded[index] = Convert.ToByte(templet.Substring((index >> 1) * 3, 3));
                    // Subtracts the mask modulo 256, undoing the wrapped addition in
                    // EncryptPasword. Example: a stored value of 10 with mask 200 gives 10 + 256 -
                    // 200 = 66.
                    if (decoded[index] >= mask[index >> 1])
                    {
                        decrypted = decoded[index] - mask[index >> 1];
                    }
                    else
                    {
                        decrypted = (decoded[index] + 0x100) - mask[index >> 1];
                    }
                    decoded[index] = (byte) decrypted;
                }
                index = 1;
                while (index < decoded.Length)
                {
                    // Clears the high byte of every code unit, because encryption only kept the
                    // low bytes.
                    decoded[index] = 0;
                    index += 2;
                }
                templet = new System.Text.UnicodeEncoding().GetString(decoded, 0, decoded.Length);
                return templet;
            }
            return null;
        }

        /// <summary>
        /// Reads every byte except the last two as a big-endian integer, starting at shift 24. The
        /// last two bytes, big-endian, are read as a fraction of 65535. Example:
        /// {0,0,0,5,0x80,0x00} gives 5 + 32768/65535, about 5.5.
        /// </summary>
        public static double arByteToNumber(byte[] hexByte)
        {
            double number = 0.0;
            int position = 3;
            for (int i = 0; i < (hexByte.Length - 2); i++)
            {
                number += hexByte[i] << (8 * position);
                position--;
            }
            return (number + (((double) (hexByte[hexByte.Length - 1] + (hexByte[hexByte.Length - 2] * 0x100))) / 65535.0));
        }

        /// <summary>
        /// Renders each byte with the given numeric format, such as "X2", or as the char with that
        /// code when the format is "char". Each byte is followed by blank spaces, including the
        /// last one.
        /// </summary>
        public static string BytesToString(byte[] bytes, string format, byte blank)
        {
            string str = "";
            string spaces = "";
            for (int i = 1; i <= blank; i++)
            {
                spaces = spaces + " ";
            }
            foreach (byte b in bytes)
            {
                if (format == "char")
                {
                    str = str + ((char) b) + spaces;
                }
                else
                {
                    str = str + b.ToString(format) + spaces;
                }
            }
            return str;
        }

        /// <summary>
        /// Packed BCD to int. Each byte is written as two hex digits and the string is parsed as
        /// decimal, so {0x12,0x34} gives 1234. A nibble above 9 produces a letter and a
        /// FormatException. An empty array also fails. Digit strings beyond the int range overflow.
        /// </summary>
        public static int BCDtoInt(params byte[] bytesBCD)
        {
            string str = "";
            foreach (byte b in bytesBCD)
            {
                str = str + b.ToString("X2");
            }
            return Convert.ToInt32(str);
        }

        /// <summary>
        /// Same decoding as above, applied to length bytes starting at index in inBytes.
        /// </summary>
        public static int BCDtoInt(int index, int length, params byte[] inBytes)
        {
            byte[] sourceArray = new byte[length];
            Array.Copy(inBytes, index, sourceArray, 0, length);
            string str = "";
            foreach (byte b in sourceArray)
            {
                str = str + b.ToString("X2");
            }
            return Convert.ToInt32(str);
        }

        /// <summary>
        /// Same as BCDtoInt(index, length, ...), but the slice is reversed first, so the least
        /// significant byte comes first: {0x34,0x12} gives 1234.
        /// </summary>
        public static int BCDtoIntReverse(int index, int length, params byte[] inBytes)
        {
            byte[] sourceArray = new byte[length];
            Array.Copy(inBytes, index, sourceArray, 0, length);
            Array.Reverse(sourceArray);
            string str = "";
            foreach (byte b in sourceArray)
            {
                str = str + b.ToString("X2");
            }
            return Convert.ToInt32(str);
        }

        /// <summary>
        /// Accumulates two decimal digits per byte, then moves the decimal point left point times.
        /// Example: {0x01,0x23,0x45} with point 2 gives 12345, then 123.45.
        /// </summary>
        public static double BCDtoFloat(int point, params byte[] bytesBCD)
        {
            double result = 0.0;
            foreach (byte b in bytesBCD)
            {
                result = ((result * 100.0) + ((b >> 4) * 10)) + (b & 15);
            }
            for (int i = 0; i < point; i++)
            {
                result /= 10.0;
            }
            return result;
        }

        /// <summary>
        /// Decimal version over a slice of inBytes. Dividing by 10M keeps the scaled result exact,
        /// with no binary rounding.
        /// </summary>
        public static decimal BCDtoFloat(int point, int index, int length, params byte[] inBytes)
        {
            decimal result = 0M;
            byte[] sourceArray = new byte[length];
            Array.Copy(inBytes, index, sourceArray, 0, length);
            foreach (byte b in sourceArray)
            {
                result = (((result * 100M) + ((b >> 4) * 10)) + (b & 15));
            }
            for (int i = 0; i < point; i++)
            {
                result /= 10M;
            }
            return result;
        }

        /// <summary>
        /// Packs a value from 0 to 99 into one BCD byte: 42 becomes 0x42.
        /// </summary>
        public static byte ByteToBCD(int b)
        {
            return (byte) ((byte) ((b / 10) << 4) + ((byte) (b % 10)));
        }

        /// <summary>
        /// Packs the low 12 decimal digits of value into 6 BCD bytes, least significant pair first.
        /// Within each byte the units digit is the low nibble. Example: 123456 gives
        /// {0x56,0x34,0x12,0,0,0}.
        /// </summary>
        public static byte[] IntToBcd6(int value)
        {
            byte[] buffer = new byte[6];
            for (int i = 0; i < 6; i++)
            {
                buffer[i] = (byte) (value % 10);
                value /= 10;
                buffer[i] = (byte) (buffer[i] | ((byte) ((value % 10) << 4)));
                value /= 10;
            }
            return buffer;
        }

        public static long LongNumber(string ip, byte portnumber)
        {
            string[] strArray = ip.Split(new char[] { '.' });
            return (((((Convert.ToInt64(strArray[0]) << 0x20) + (Convert.ToInt64(strArray[1]) << 0x18)) + (Convert.ToInt64(strArray[2]) << 0x10)) + (Convert.ToInt64(strArray[3]) << 8)) + portnumber);
        }

        /// <summary>
        /// Big-endian bytes to int: {0x01,0x02} gives 258. An empty array gives 0.
        /// </summary>
        public static int aBToInt(byte[] bytes)
        {
            int result = 0;
            int position = 0;
            for (int i = bytes.Length - 1; i >= 0; i--)
            {
                result += bytes[i] << (8 * position);
                position++;
            }
            return result;
        }

        /// <summary>
        /// Builds a bit mask of size ones starting at bit ofset inside a field lengthField bytes
        /// wide. Bits at or beyond lengthField * 8 are never set. Example: ofset 4, size 3,
        /// lengthField 1 sets bits 4 to 6, which gives 112 (0x70).
        /// </summary>
        public static int GetLogInt(int ofset, int size, int lengthField)
        {
            int result = 0;
            BitArray bits = new BitArray(lengthField * 8, false);
            int exponent = 0;
            for (int i = bits.Length - 1; i >= 0; i--)
            {
                if ((exponent >= ofset) && (exponent < (ofset + size)))
                {
                    bits[i] = true;
                }
                if (bits[i])
                {
                    result += ((int) Math.Pow(2.0, exponent));
                }
                exponent++;
            }
            return result;
        }

        /// <summary>
        /// Byte-wise shift-and-xor form of the reflected CCITT polynomial, starting from 0.
        /// BufferLen is the exclusive end index, not a count: bytes StartIndex through BufferLen -
        /// 1 are processed.
        /// </summary>
        public static ushort CRC16(byte[] DataBuffer, int StartIndex, int BufferLen)
        {
            ushort num2;
            ushort crc = 0;
            for (int i = StartIndex; i < BufferLen; i++)
            {
                crc = (ushort) (crc ^ DataBuffer[i]);
                num2 = (ushort) (((ushort) (crc ^ (crc << 4))) & 0xff);
                crc = (ushort) (((ushort) (((ushort) ((crc >> 8) ^ (num2 << 8))) ^ (num2 << 3))) ^ ((ushort) (num2 >> 4)));
            }
            return crc;
        }

        /// <summary>
        /// Left-pads a digit string to 8 characters with zeros and packs it into 4 BCD bytes, with
        /// the last digit pair in byte 0. Example: "1234" becomes "00001234", which gives
        /// {0x34,0x12,0x00,0x00}. Only the first 8 characters of a longer string are used. A
        /// non-digit character throws.
        /// </summary>
        public static byte[] Password(string pass)
        {
            string templet = pass;
            for (int i = 0; i < (8 - pass.Length); i++)
            {
                templet = "0" + templet;
            }
            byte[] buffer = new byte[4];
            buffer[3] = (byte) ((Convert.ToInt32(templet.Substring(0, 1)) << 4) + Convert.ToInt32(templet.Substring(1, 1)));
            buffer[2] = (byte) ((Convert.ToInt32(templet.Substring(2, 1)) << 4) + Convert.ToInt32(templet.Substring(3, 1)));
            buffer[1] = (byte) ((Convert.ToInt32(templet.Substring(4, 1)) << 4) + Convert.ToInt32(templet.Substring(5, 1)));
            buffer[0] = (byte) ((Convert.ToInt32(templet.Substring(6, 1)) << 4) + Convert.ToInt32(templet.Substring(7, 1)));
            return buffer;
        }

        /// <summary>
        /// One byte of an MSB-first CRC-16 with polynomial 0x1021. The byte is xored into the high
        /// half, then eight shift steps run, each xoring the polynomial when the bit shifted out
        /// was set.
        /// </summary>
        private static ushort Crc(ushort aCrc, byte newByte)
        {
            ushort crc = aCrc;
            crc = (ushort) (crc ^ ((ushort) (newByte << 8)));
            for (int i = 1; i <= 8; i++)
            {
                if ((crc & 0x8000) == 0)
                {
                    crc = (ushort) (crc << 1);
                }
                else
                {
                    crc = (ushort) ((crc & 0x7fff) << 1);
                    crc = (ushort) (crc ^ 0x1021);
                }
            }
            return crc;
        }

        /// <summary>
        /// Returns a copy of the buffer with a two-byte CRC appended, high byte first. The CRC
        /// comes from the Crc step above, starting at 0. An empty input gives just the two CRC
        /// bytes.
        /// </summary>
        public static byte[] AbbCrcBuf(params byte[] aBuffer)
        {
            ushort aCrc = 0;
            byte[] destinationArray = new byte[aBuffer.Length + 2];
            Array.Copy(aBuffer, destinationArray, aBuffer.Length);
            foreach (byte b in aBuffer)
            {
                aCrc = Crc(aCrc, b);
            }
            destinationArray[destinationArray.Length - 2] = (byte) (aCrc >> 8);
            destinationArray[destinationArray.Length - 1] = (byte) aCrc;
            return destinationArray;
        }

        /// <summary>
        /// Mixes a 4-byte big-endian password (bytes 0 to 3) with a 4-byte key (bytes 4 to 7), so
        /// at least 8 bytes are required. The result is again big-endian.
        /// </summary>
        public static byte[] EncryptedPassword(params byte[] pswkey)
        {
            byte carryOut;
            byte carryIn = 0;
            byte count;
            int password = (pswkey[0] << 0x18) + (pswkey[1] << 0x10) + (pswkey[2] << 8) + pswkey[3];
            int key = (pswkey[4] << 0x18) + (pswkey[5] << 0x10) + (pswkey[6] << 8) + pswkey[7];
            key += 0xab41;
            // The round count is the low nibble of the byte-sum of the adjusted key, plus one, so
            // it is always between 1 and 16.
            count = (byte) ((((key >> 0x18) + (key >> 0x10)) + (key >> 8)) + key);
            count = (byte) (count & 15);
            count = (byte) (count + 1);
            while (count > 0)
            {
                if ((key & -2147483648) != 0)
                {
                    carryOut = 1;
                }
                else
                {
                    carryOut = 0;
                }
                // Shifts the key left and feeds in the bit that fell out in the previous round,
                // starting from 0. This is a rotate through a one-bit carry. Each round the
                // shifted key is xored into the password.
                key = key << 1;
                key = key + carryIn;
                carryIn = carryOut;
                password = password ^ key;
                count = (byte) (count - 1);
            }
            return new byte[] { (byte) (password >> 0x18), (byte) (password >> 0x10), (byte) (password >> 8), (byte) password };
        }

        /// <summary>
        /// True when local midnight of dt's date is in daylight time and the next midnight is not,
        /// meaning daylight time ends during that day. The check uses the machine's local time zone
        /// rules, and a Utc-kind date never counts as daylight time.
        /// </summary>
        public static bool SummerToWinter(DateTime dt)
        {
            DateTime time = dt.Date;
            if (time.IsDaylightSavingTime() && (time.IsDaylightSavingTime() != time.AddDays(1.0).IsDaylightSavingTime()))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when daylight time starts during dt's date: this midnight is standard time and the
        /// next midnight is daylight time.
        /// </summary>
        public static bool WinterToSummer(DateTime dt)
        {
            DateTime time = dt.Date;
            if (!time.IsDaylightSavingTime() && (time.IsDaylightSavingTime() != time.AddDays(1.0).IsDaylightSavingTime()))
            {
                return true;
            }
            return false;
        }
    }
}
