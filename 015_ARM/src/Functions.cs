/*
 * Static helpers for device and meter communication. They reversibly encode a password as digit
 * text using a fixed-seed random sequence, and convert between bytes, BCD digits and integers.
 * They also compute two CRC-16 checksums, scramble a 4-byte password with an 8-byte key, and
 * detect local daylight-saving changeover days. The only shared state is the seed. The text
 * encoder and decoder both build a `Random` from it, which is what lets the decoder regenerate the
 * mask bytes the encoder used.
 */
namespace ARM
{
    using System;
    using System.Collections;

    public class Functions
    {
        /// <summary>
        /// Seed for both password text routines; changing it changes every encoded string and stops
        /// previously encoded text from decoding.
        /// </summary>
        private static int seed = 0x1f;

        public static string EncryptPasword(string pasw)
        {
            // UTF-16LE gives two bytes per character; only the even (low) bytes are masked and
            // written, so for "ab" the array has 4 bytes and the loop runs for i = 0 and 2.
            byte[] bytes = (new System.Text.UnicodeEncoding()).GetBytes(pasw);
            Random random = new Random(seed);
            // One byte shorter than the UTF-16 data: its first half masks the low bytes and its
            // second half supplies filler numbers. For "ab" it holds 3 bytes, masks at 0 and 1,
            // filler from index 2. An empty password gives a length of -1 here, which throws.
            byte[] buffer2 = new byte[bytes.Length - 1];
            random.NextBytes(buffer2);
            int num = 0;
            string str = null;
            string templet = null;
            for (int i = 0; i < bytes.Length; i += 2)
            {
                // Masking is addition modulo 256, e.g. 200 + 100 = 300, minus 256 gives 44.
                num = bytes[i] + buffer2[i >> 1];
                if (num > 0xff)
                {
                    num -= 0x100;
                }
                bytes[i] = (byte) num;
                // Each masked byte is zero-padded to exactly three digits (7 becomes "007"), which
                // is what lets the decoder read the output in fixed three-character groups.
                templet = bytes[i].ToString();
                if (bytes[i] < 10)
                {
                    templet = "00" + templet;
                }
                else if (bytes[i] < 100)
                {
                    templet = "0" + templet;
                }
                // After every masked byte except the last, a filler number from the second half of
                // the mask buffer is appended.
                if (i < (bytes.Length - 2))
                {
                    // Only the first filler is padded to three digits; later fillers are appended
                    // in plain decimal and so take one to three characters.
                    if (i == 0)
                    {
                        string templet2 = null;
                        // Filler index is the middle of the mask buffer plus the character number;
                        // for a 3-byte buffer and i = 0 it is 2.
                        templet2 = buffer2[((buffer2.Length + 1) / 2) + (i >> 1)].ToString();
                        if (buffer2[((buffer2.Length + 1) / 2) + (i >> 1)] < 10)
                        {
                            templet2 = "00" + templet2;
                        }
                        else if (buffer2[((buffer2.Length + 1) / 2) + (i >> 1)] < 100)
                        {
                            templet2 = "0" + templet2;
                        }
                        str = str + templet + templet2;
                    }
                    else
                    {
                        str = str + templet + buffer2[((buffer2.Length + 1) / 2) + (i >> 1)].ToString();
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
        /// Strips filler groups from the digit text by regenerating random values from the shared
        /// seed. It then reads the remaining three-digit groups and subtracts the mask bytes.
        /// Returns null when the first search finds no match.
        /// </summary>
        public static string DecryptPasword(string encryptpasw)
        {
            string templet = encryptpasw;
            int num2 = 0;
            Random random = new Random(seed);
            byte[] buffer = new byte[1];
            // The limit is the text length divided by 3 and rounded, roughly the number of
            // three-digit groups.
            while (num2 < Math.Round((double) (((double) templet.Length) / 3.0)))
            {
                random.NextBytes(buffer);
                string str2 = null;
                // Always inspects characters 3 to 5, the group right after the first masked byte,
                // after stripping up to two leading zeros so "007" compares as "7".
                str2 = templet.Substring(3, 3);
                if (str2[0] == '0')
                {
                    str2 = str2.Remove(0, 1);
                }
                if (str2[0] == '0')
                {
                    str2 = str2.Remove(0, 1);
                }
                // Each pass draws the next random byte and compares its decimal text with that
                // group; on the first match the group is removed and num2 holds how many draws
                // were needed.
                if (buffer[0].ToString() == str2)
                {
                    templet = templet.Remove(3, 3);
                    break;
                }
                num2++;
            }
            if (num2 < Math.Round((double) (((double) templet.Length) / 3.0)))
            {
                // Draws further random bytes for i from 1 to num2 - 2. When the text at position 3
                // + 3i starts with that byte's decimal digits, those characters are removed.
                for (int i = 1; i < (num2 - 1); i++)
                {
                    random.NextBytes(buffer);
                    string str3 = null;
                    if (buffer[0] < 10)
                    {
                        str3 = templet.Substring(3 + (3 * i), 1);
                    }
                    else if (buffer[0] < 100)
                    {
                        str3 = templet.Substring(3 + (3 * i), 2);
                    }
                    else
                    {
                        str3 = templet.Substring(3 + (3 * i), 3);
                    }
                    if (buffer[0].ToString() == str3)
                    {
                        templet = templet.Remove(3 + (3 * i), str3.Length);
                    }
                }
                // The remaining text is read as three-digit groups, one per character, so the
                // output holds two UTF-16 bytes per group.
                byte[] buffer2 = new byte[(templet.Length * 2) / 3];
                // Reseeding restarts the sequence so the first bytes drawn equal the masks used by
                // EncryptPasword.
                random = new Random(seed);
                byte[] buffer3 = new byte[buffer2.Length / 2];
                random.NextBytes(buffer3);
                int num4 = 0;
                for (num2 = 0; num2 < buffer2.Length; num2 += 2)
                {
                    num4 = 0;
                    buffer2[num2] = Convert.ToByte(templet.Substring((num2 >> 1) * 3, 3));
                    // Unmasking subtracts modulo 256, e.g. 44 - 100 becomes 44 + 256 - 100 = 200.
                    if (buffer2[num2] >= buffer3[num2 >> 1])
                    {
                        num4 = buffer2[num2] - buffer3[num2 >> 1];
                    }
                    else
                    {
                        num4 = (buffer2[num2] + 0x100) - buffer3[num2 >> 1];
                    }
                    buffer2[num2] = (byte) num4;
                }
                // High bytes are all zero, so only characters up to U+00FF come back.
                num2 = 1;
                while (num2 < buffer2.Length)
                {
                    buffer2[num2] = 0;
                    num2 += 2;
                }
                templet = new System.Text.UnicodeEncoding().GetString(buffer2, 0, buffer2.Length);
                return templet;
            }
            return null;
        }

        /// <summary>
        /// The bytes before the last two form the integer part, big-endian with the first byte at
        /// shift 24. The last two form a 16-bit fraction over 65535. For {0,0,0,5,0x80,0x00} the
        /// result is 5 + 32768/65535, about 5.50001.
        /// </summary>
        public static double arByteToNumber(byte[] hexByte)
        {
            double num = 0.0;
            int num2 = 3;
            for (int i = 0; i < (hexByte.Length - 2); i++)
            {
                num += hexByte[i] << (8 * num2);
                num2--;
            }
            return (num + (((double) (hexByte[hexByte.Length - 1] + (hexByte[hexByte.Length - 2] * 0x100))) / 65535.0));
        }

        /// <summary>
        /// Writes each byte with the given numeric format, or as a char when format is "char",
        /// followed by blank spaces. {0x0A,0xFF} with "X2" and 1 gives "0A FF ", trailing space
        /// included.
        /// </summary>
        public static string BytesToString(byte[] bytes, string format, byte blank)
        {
            string str = "";
            string str2 = "";
            for (int i = 1; i <= blank; i++)
            {
                str2 = str2 + " ";
            }
            foreach (byte num2 in bytes)
            {
                if (format == "char")
                {
                    str = str + ((char) num2) + str2;
                }
                else
                {
                    str = str + num2.ToString(format) + str2;
                }
            }
            return str;
        }

        /// <summary>
        /// Each byte's two hex digits are read back as decimal digits, so 0x12,0x34 gives "1234"
        /// and then 1234. A nibble above 9 or an empty input makes Convert.ToInt32 throw
        /// FormatException.
        /// </summary>
        public static int BCDtoInt(params byte[] bytesBCD)
        {
            string str = "";
            foreach (byte num2 in bytesBCD)
            {
                str = str + num2.ToString("X2");
            }
            return Convert.ToInt32(str);
        }

        public static int BCDtoInt(int index, int length, params byte[] inBytes)
        {
            byte[] sourceArray = new byte[length];
            // Array.Copy throws when index + length runs past the input.
            Array.Copy(inBytes, index, sourceArray, 0, length);
            string str = "";
            foreach (byte num in sourceArray)
            {
                str = str + num.ToString("X2");
            }
            return Convert.ToInt32(str);
        }

        public static int BCDtoIntReverse(int index, int length, params byte[] inBytes)
        {
            byte[] sourceArray = new byte[length];
            Array.Copy(inBytes, index, sourceArray, 0, length);
            // Reversing puts the last byte first, so stored bytes 0x34,0x12 read as 1234.
            Array.Reverse(sourceArray);
            string str = "";
            foreach (byte num in sourceArray)
            {
                str = str + num.ToString("X2");
            }
            return Convert.ToInt32(str);
        }

        public static double BCDtoFloat(int point, params byte[] bytesBCD)
        {
            double num = 0.0;
            foreach (byte num2 in bytesBCD)
            {
                // Each byte adds two decimal digits, high nibble first; nibbles above 9 are not
                // rejected here.
                num = ((num * 100.0) + ((num2 >> 4) * 10)) + (num2 & 15);
            }
            // Divides by 10 point times: {0x12,0x34} with point 2 gives 1234 and then 12.34.
            for (int i = 0; i < point; i++)
            {
                num /= 10.0;
            }
            return num;
        }

        public static decimal BCDtoFloat(int point, int index, int length, params byte[] inBytes)
        {
            decimal num = 0M;
            byte[] sourceArray = new byte[length];
            Array.Copy(inBytes, index, sourceArray, 0, length);
            foreach (byte num2 in sourceArray)
            {
                // Uses decimal so the divisions by 10 stay exact, e.g. 1234 with point 3 is
                // exactly 1.234.
                num = (((num * 100M) + ((num2 >> 4) * 10)) + (num2 & 15));
            }
            for (int i = 0; i < point; i++)
            {
                num /= 10M;
            }
            return num;
        }

        public static byte ByteToBCD(int b)
        {
            // Packs tens into the high nibble and units into the low one: 45 becomes 0x45. Values
            // outside 0–99 are truncated to a byte.
            return (byte) ((byte) ((b / 10) << 4) + ((byte) (b % 10)));
        }

        /// <summary>
        /// Produces 12 BCD digits, least significant pair first: 123456 gives
        /// {0x56,0x34,0x12,0,0,0}. Digits beyond the twelfth are dropped.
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
        /// Reads bytes big-endian: {0x01,0x02} gives 258.
        /// </summary>
        public static int aBToInt(byte[] bytes)
        {
            int num = 0;
            int num2 = 0;
            for (int i = bytes.Length - 1; i >= 0; i--)
            {
                num += bytes[i] << (8 * num2);
                num2++;
            }
            return num;
        }

        /// <summary>
        /// Returns a mask with bits ofset to ofset + size - 1 set, limited to lengthField * 8 bits;
        /// the BitArray only drives the walk. With ofset 2, size 3 and lengthField 1 the result is
        /// 4 + 8 + 16 = 28.
        /// </summary>
        public static int GetLogInt(int ofset, int size, int lengthField)
        {
            int num = 0;
            BitArray array = new BitArray(lengthField * 8, false);
            int exponent = 0;
            for (int i = array.Length - 1; i >= 0; i--)
            {
                if ((exponent >= ofset) && (exponent < (ofset + size)))
                {
                    array[i] = true;
                }
                if (array[i])
                {
                    num += ((int) Math.Pow(2.0, (double) exponent));
                }
                exponent++;
            }
            return num;
        }

        /// <summary>
        /// BufferLen is used as the exclusive end index, not as a count from StartIndex. The
        /// register starts at 0 and is updated per byte by shifts and XORs with no table.
        /// </summary>
        public static ushort CRC16(byte[] DataBuffer, int StartIndex, int BufferLen)
        {
            ushort num2;
            ushort num3 = 0;
            for (int i = StartIndex; i < BufferLen; i++)
            {
                num3 = (ushort) (num3 ^ DataBuffer[i]);
                num2 = (ushort) (((ushort) (num3 ^ (num3 << 4))) & 0xff);
                num3 = (ushort) (((ushort) (((ushort) ((num3 >> 8) ^ (num2 << 8))) ^ (num2 << 3))) ^ ((ushort) (num2 >> 4)));
            }
            return num3;
        }

        /// <summary>
        /// Pads the digit string to eight characters with leading zeros and packs each digit pair
        /// into one BCD byte, last pair first. "1234" gives {0x34,0x12,0x00,0x00}. Only the first
        /// eight characters are used, and a non-digit throws FormatException.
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
        /// One byte of an MSB-first CRC-16: the byte is XORed into the high half and shifted out
        /// bit by bit, XORing in 0x1021 whenever the top bit was set.
        /// </summary>
        private static ushort Crc(ushort aCrc, byte newByte)
        {
            ushort num = aCrc;
            num = (ushort) (num ^ ((ushort) (newByte << 8)));
            for (int i = 1; i <= 8; i++)
            {
                if ((num & 0x8000) == 0)
                {
                    num = (ushort) (num << 1);
                }
                else
                {
                    num = (ushort) ((num & 0x7fff) << 1);
                    num = (ushort) (num ^ 0x1021);
                }
            }
            return num;
        }

        /// <summary>
        /// Returns a copy of the input with the CRC appended high byte first; the CRC starts from 0
        /// and the input array is left unchanged.
        /// </summary>
        public static byte[] AbbCrcBuf(params byte[] aBuffer)
        {
            ushort aCrc = 0;
            byte[] destinationArray = new byte[aBuffer.Length + 2];
            Array.Copy(aBuffer, destinationArray, aBuffer.Length);
            foreach (byte num2 in aBuffer)
            {
                aCrc = Crc(aCrc, num2);
            }
            destinationArray[destinationArray.Length - 2] = (byte) (aCrc >> 8);
            destinationArray[destinationArray.Length - 1] = (byte) aCrc;
            return destinationArray;
        }

        public static byte[] EncryptedPassword(params byte[] pswkey)
        {
            byte num3;
            byte num = 0;
            byte num4;
            // The first four bytes form the value to scramble and the next four the key, both
            // big-endian, so at least eight bytes are required.
            int num5 = (pswkey[0] << 0x18) + (pswkey[1] << 0x10) + (pswkey[2] << 8) + pswkey[3];
            int num6 = (pswkey[4] << 0x18) + (pswkey[5] << 0x10) + (pswkey[6] << 8) + pswkey[7];
            num6 += 0xab41;
            // The low nibble of the sum of the offset key's four bytes, plus one, sets the round
            // count from 1 to 16.
            num4 = (byte) ((((num6 >> 0x18) + (num6 >> 0x10)) + (num6 >> 8)) + num6);
            num4 = (byte) (num4 & 15);
            num4 = (byte) (num4 + 1);
            while (num4 > 0)
            {
                // Together with the next lines this rotates the key left through a one-bit carry:
                // the bit shifted out in one round enters the bottom in the next, and each rotated
                // key is XORed into the value.
                if ((num6 & -2147483648) != 0)
                {
                    num3 = 1;
                }
                else
                {
                    num3 = 0;
                }
                num6 = num6 << 1;
                num6 = num6 + num;
                num = num3;
                num5 = num5 ^ num6;
                num4 = (byte) (num4 - 1);
            }
            return new byte[] { (byte) (num5 >> 0x18), (byte) (num5 >> 0x10), (byte) (num5 >> 8), (byte) num5 };
        }

        /// <summary>
        /// True when midnight of the given day is in daylight saving time and the next midnight is
        /// not, using the machine's local time zone; in zones without DST it is always false.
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
        /// Mirror of SummerToWinter: true when the day starts outside DST and the next day starts
        /// inside it.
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
