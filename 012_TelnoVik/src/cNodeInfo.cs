/*
 * Wraps the raw bytes of a node record and decodes them on demand. Address takes bytes 0–4,
 * Status, Qk and Qs take bytes 5–7, and the static helpers split the address into type, year and
 * serial. Each property returns 0 while data is null.
 */
using System;

namespace TelnoVik
{
    [System.Serializable]
    public class cNodeInfo
    {
        public DateTime? DateOfAdd;
        public DateTime? LastDataDate;
        public string MeterName = "";
        public bool added = false;
        public byte[] data = null;

        /// <summary>
        /// Адрес счетчика
        /// </summary>
        public ulong Address
        {
            get
            {
                if (this.data == null) return 0;
                // data[0..4] go into positions 3..7, and reversing the buffer puts data[4] first,
                // so on a little-endian host the five bytes read as a big-endian number: 01 02 03
                // 04 05 gives 0x0102030405. Fewer than five bytes makes Array.Copy throw.
                var tmpAddr = new byte[8];
                Array.Copy(this.data, 0, tmpAddr, 3, 5);
                Array.Reverse(tmpAddr);
                return BitConverter.ToUInt64(tmpAddr, 0);
            }
        }

        /// <summary>
        /// Серийный номер счетчика
        /// </summary>
        public ulong MeterSerial
        {
            get
            {
                if (this.data == null) return 0;
                return GetMeterSerial(this.Address);
            }
        }

        /// <summary>
        /// Год выпуска счетчика
        /// </summary>
        public int MeterYear
        {
            get
            {
                if (this.data == null) return 0;
                return GetMeterYear(this.Address);
            }
        }

        /// <summary>
        /// Модель счетчика
        /// </summary>
        public int MeterType
        {
            get
            {
                if (this.data == null) return 0;
                return GetMeterType(this.Address);
            }
        }


        /// <summary>
        /// Статус
        /// </summary>
        public byte Status
        {
            get
            {
                if (this.data == null)
                    return 0;
                // Needs at least six bytes, or the index throws.
                return this.data[5];
            }
        }

        public byte Qk
        {
            get
            {
                if (this.data == null)
                    return 0;
                return this.data[6];
            }
        }

        public byte Qs
        {
            get
            {
                if (this.data == null)
                    return 0;
                return this.data[7];
            }
        }

        public static ulong GetMeterSerial(ulong iCall)
        {
            // The type digits are followed by the low 20 bits padded to five digits: address
            // 0x0115000064 gives type 1 and 100, so "1" + "00100" = 100100; values above 99999 are
            // not trimmed.
            return ulong.Parse(GetMeterType(iCall).ToString() + (iCall & 0x000FFFFF).ToString().PadLeft(5, '0'));
        }

        public static int GetMeterYear(ulong iCall)
        {
            // Bits 24–31 are added to 2000, so 0x15 gives 2021; bits 20–23 are not read by any of
            // these helpers.
            return (int)(2000 + ((iCall & 0xFF000000) >> 24));
        }

        public static int GetMeterType(ulong iCall)
        {
            // Keeps the low six bits of the byte at bits 32–39.
            return (int)((iCall & 0x3F00000000) >> 32);
        }
    }
}
