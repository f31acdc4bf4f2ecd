/*
 * Static helpers for MD5 digests, hex conversion, DLMS date-time byte blocks and version
 * comparison. GetMd5Hash turns bytes into lowercase hex. CheckMD5 loads an XML file and checks the
 * checksum of its ParamTemplate element against GetXmlMd5, which decodes each child's hex value
 * with HexStr2Bytes. DLMS2DT and DT2DLMS use the same byte positions. CompareVersion pads short
 * version strings through UpdateVersion before comparing them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace ARM {
    public static class Utils {
        /// <summary>
        /// String2Arr keeps only the low byte of each character, so non-ASCII characters lose their
        /// high bits before hashing.
        /// </summary>
        public static string GetStrMd5(string str) => Utils.GetMd5Hash(Utils.String2Arr(str));

        public static bool IsMd5(string input) {
            // True only for exactly 32 hex digits in either case, which is the length GetMd5Hash
            // produces.
            return !string.IsNullOrEmpty(input) && Regex.IsMatch(input, "^[0-9a-fA-F]{32}$", RegexOptions.Compiled);
        }

        /// <summary>
        /// On success returns true and puts the meterType attribute, not an error, into the out
        /// parameter. Any exception, such as a missing file, element or attribute, gives false with
        /// the exception message.
        /// </summary>
        public static bool CheckMD5(string fileName, bool needCheckMd5, out string error) {
            try {
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.Load(fileName);
                string namespaceUri = xmlDocument.DocumentElement.NamespaceURI;
                // Matching on local-name() finds the element whatever namespace the document uses.
                XmlNode xmlNode = xmlDocument.DocumentElement.SelectSingleNode("/*[local-name()='gamaLink']/*[local-name()='ParamTemplateSet']/*[local-name()='ParamTemplate']");
                if (xmlNode != null) {
                    if (needCheckMd5) {
                        string strA = xmlNode.Attributes["checksum"].Value;
                        // The file is rejected only when the checksum differs, ignoring case, from
                        // all three digests: system default encoding, ASCII and code page 1251.
                        if (!strA.Equals(Utils.GetXmlMd5(xmlNode, Encoding.Default), StringComparison.OrdinalIgnoreCase)
                            && !strA.Equals(Utils.GetXmlMd5(xmlNode, Encoding.ASCII), StringComparison.OrdinalIgnoreCase)
                            && !strA.Equals(Utils.GetXmlMd5(xmlNode, Encoding.GetEncoding(1251)), StringComparison.OrdinalIgnoreCase))
                            throw new Exception("Incorrect MD5");
                    }
                    error = xmlNode.Attributes["meterType"].Value;
                    return true;
                }
                throw new Exception("Incorrect XML");
            }
            catch (Exception ex) {
                error = ex.Message;
            }
            return false;
        }

        /// <summary>
        /// The value bytes are decoded to text with enc and then encoded again with enc, so the
        /// digest depends on the encoding chosen.
        /// </summary>
        public static string GetXmlMd5(XmlNode xmlBlock, Encoding enc) {
            StringBuilder stringBuilder = new StringBuilder();
            string input = xmlBlock.Attributes["Date"].Value;
            // Keeps only the date and time digits and appends Z: a Date of
            // 2018-05-04T14:00:00+03:00 yields 2018-05-04 14:00:00Z.
            stringBuilder.Append(new Regex("\\d{4}\\-\\d{2}-\\d{2}").Match(input) + " " + new Regex("\\d{2}\\:\\d{2}:\\d{2}").Match(input) + "Z");
            foreach (XmlNode childNode in xmlBlock.ChildNodes) {
                stringBuilder.Append(childNode.Attributes["obis"].Value);
                stringBuilder.Append(childNode.Attributes["attribNr"].Value);
                byte[] bytes = HexStr2Bytes(childNode.Attributes["value"].Value);
                stringBuilder.Append(enc.GetString(bytes));
            }
            return Utils.GetMd5Hash(enc.GetBytes(stringBuilder.ToString()));
        }

        private static byte[] String2Arr(string s) {
            if (string.IsNullOrEmpty(s))
                return new byte[0];
            byte[] numArray = new byte[s.Length];
            for (int index = 0; index < s.Length; ++index)
                numArray[index] = (byte)s[index];
            return numArray;
        }

        /// <summary>
        /// Hashes raw bytes: the date as ASCII, obis and attribNr as character low bytes, and the
        /// hex-decoded value unchanged.
        /// </summary>
        public static string GetXmlMd5(XmlNode xmlBlock) {
            List<byte> byteList = new List<byte>();
            string input = xmlBlock.Attributes["Date"].Value;
            byteList.AddRange(Encoding.ASCII.GetBytes(new Regex("\\d{4}\\-\\d{2}-\\d{2}").Match(input) + " " + new Regex("\\d{2}\\:\\d{2}:\\d{2}").Match(input) + "Z"));
            foreach (XmlNode childNode in xmlBlock.ChildNodes) {
                byteList.AddRange(Utils.String2Arr(childNode.Attributes["obis"].Value));
                byteList.AddRange(Utils.String2Arr(childNode.Attributes["attribNr"].Value));
                byteList.AddRange(HexStr2Bytes(childNode.Attributes["value"].Value));
            }
            return Utils.GetMd5Hash(byteList.ToArray());
        }

        public static string GetMd5Hash(byte[] input) {
            byte[] hash = MD5.Create().ComputeHash(input);
            StringBuilder stringBuilder = new StringBuilder();
            for (int index = 0; index < hash.Length; ++index)
                stringBuilder.Append(hash[index].ToString("x2", CultureInfo.InvariantCulture));
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Parses hex pairs that start at even positions, so 0A1B gives 0x0A, 0x1B. An odd length
        /// or a non-hex pair throws.
        /// </summary>
        public static byte[] HexStr2Bytes(string hexStr) {
            return (from x in Enumerable.Range(0, hexStr.Length)
                    where x % 2 == 0
                    select x).Select(x => Convert.ToByte(hexStr.Substring(x, 2), 16)).ToArray();
        }

        /// <summary>
        /// start and count count decoded bytes, so 0A1B2C with start 1 and count 1 gives 0x1B.
        /// </summary>
        public static byte[] HexStr2Bytes(string hexStr, int start, int count) {
            return (from x in Enumerable.Range(0, hexStr.Length)
                    where x % 2 == 0
                    select x).Select(x => Convert.ToByte(hexStr.Substring(x, 2), 16)).Skip(start).Take(count).ToArray();
        }

        public static string ByteArr2OctetStr(byte[] d) {
            // {0x01, 0xAB} gives 090201AB, and null gives 0900.
            return d == null ? "0900" : string.Format("09{0:X2}{1}", d.Length, BitConverter.ToString(d).Replace("-", "").ToUpper());
        }

        /// <summary>
        /// Reads a big-endian year, then month and day. It skips offset+4, then reads hour, minute,
        /// second and a last byte used as milliseconds. 0xFF values take the year, month and day
        /// from DTCur and set time fields to 0. Example: 07 E2 05 04 xx 0E 00 00 00 gives
        /// 2018-05-04 14:00:00.
        /// </summary>
        public static DateTime DLMS2DT(DateTime DTCur, byte[] bytesDT, int offset) {
            int year = bytesDT[offset] * 256 + bytesDT[offset + 1];
            if (year == 65535)
                year = DTCur.Year;
            int month = bytesDT[offset + 2] != byte.MaxValue ? bytesDT[offset + 2] : DTCur.Month;
            int day = bytesDT[offset + 3] != byte.MaxValue ? bytesDT[offset + 3] : DTCur.Day;
            int num1 = bytesDT[offset + 5] != byte.MaxValue ? bytesDT[offset + 5] : 0;
            int num2 = bytesDT[offset + 6] != byte.MaxValue ? bytesDT[offset + 6] : 0;
            int num3 = bytesDT[offset + 7] != byte.MaxValue ? bytesDT[offset + 7] : 0;
            int num4 = bytesDT[offset + 8] != byte.MaxValue ? bytesDT[offset + 8] : 0;
            int hour = num1;
            int minute = num2;
            int second = num3;
            int millisecond = num4;
            return new DateTime(year, month, day, hour, minute, second, millisecond);
        }

        /// <summary>
        /// Writes twelve bytes starting at offset, so bytesDT needs at least offset+12 elements.
        /// </summary>
        public static void DT2DLMS(byte[] bytesDT, int offset, DateTime dt) {
            byte num = (byte)(dt.Year / 256);
            bytesDT[offset] = num;
            bytesDT[offset + 1] = (byte)((uint)dt.Year - (uint)num * 256U);
            bytesDT[offset + 2] = (byte)dt.Month;
            bytesDT[offset + 3] = (byte)dt.Day;
            // Sunday, which is 0 in DayOfWeek, is written as 7, while Monday to Saturday stay 1 to
            // 6.
            bytesDT[offset + 4] = dt.DayOfWeek == DayOfWeek.Sunday ? (byte)7 : (byte)dt.DayOfWeek;
            bytesDT[offset + 5] = (byte)dt.Hour;
            bytesDT[offset + 6] = (byte)dt.Minute;
            bytesDT[offset + 7] = (byte)dt.Second;
            bytesDT[offset + 8] = 0;
            bytesDT[offset + 9] = 128;
            bytesDT[offset + 10] = 0;
            // The daylight-saving flag follows DateTime.Now, not dt.
            bytesDT[offset + 11] = DateTime.Now.IsDaylightSavingTime() ? (byte)128 : (byte)0;
        }
        /// <summary>
        /// Pads two- or three-part versions to four parts, so 1.2 becomes 1.2.0.0. Null becomes
        /// empty, and new Version then throws.
        /// </summary>
        private static void UpdateVersion(ref string vers) {
            if (string.IsNullOrEmpty(vers))
                vers = "";
            else {
                if (vers.Split('.').Length == 2)
                    vers += ".0.0";
                else if (vers.Split('.').Length == 3)
                    vers += ".0";
            }
        }
        public static int CompareVersion(string vProg, string vMin) {
            UpdateVersion(ref vProg);
            UpdateVersion(ref vMin);
            Version verProg = new Version(vProg);
            Version verMin = new Version(vMin);
            return verProg.CompareTo(verMin);
        }
    }
}
