/*
 * Recognises, parses and builds the modem's binary frames. Each frame starts with a marker byte,
 * then a 16-bit length stored low byte first, a command byte, a 4-byte meter serial and the
 * payload. The length counts every byte after the length field. An INFO frame is recognised only
 * by its fixed four-byte prefix. The static helpers work on raw byte arrays, and an instance only
 * holds one meter serial and its creation time.
 */
using System;
using System.IO.Ports;
using System.Collections.Generic;

namespace ARM
{
    public class AstelModem
    {
        const byte cMarker = 0x0D;
        uint meterSerial;

        public uint MeterSerial
        {
            get
            {
                return meterSerial;
            }
        }
        public DateTime StartDate { get; private set; }

        public AstelModem(uint _meterSerial)
        {
            meterSerial = _meterSerial;
            StartDate = DateTime.Now;
        }

        /// <summary>
        /// A frame is accepted if it starts with the INFO prefix, or if it starts with the marker
        /// and its length field equals the array length minus 3 (the marker plus two length bytes).
        /// </summary>
        public static bool isAstelCommand(byte[] data)
        {
            if (data == null || data.Length < 4)
            {
                return false;
            }
            if (data[0] == 0x4D && data[1] == 0x4D && data[2] == 0x54 && data[3] == 0x2D)
            {
                return true; //  получена INFO
            }
            if (data[0] == cMarker && dataLen(data) == data.Length - 3)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads the length as data[1] plus data[2] shifted up 8 bits, so bytes 0x08, 0x00 give 8.
        /// </summary>
        static ushort dataLen(byte[] data)
        {
            if (data == null || data.Length < 4)
            {
                return 0;
            }
            return (ushort)((data[2] << 8) + data[1]);
        }

        public static eAstelCommand GetAstelCommand(byte[] data)
        {
            try
            {
                if (data[0] == 0x4D && data[1] == 0x4D && data[2] == 0x54 && data[3] == 0x2D)
                {
                    return eAstelCommand.INFO;
                }
                // Any other frame takes its command from offset 3. An array shorter than 4 bytes
                // throws here and yields NONE.
                return (eAstelCommand)(data[3]);
            }
            catch
            {
                return eAstelCommand.NONE;
            }
        }

        public static uint GetMeterSerial(byte[] data)
        {
            try
            {
                // The serial sits at offsets 4 to 7. A shorter array yields 0.
                return BitConverter.ToUInt32(data, 4);
            }
            catch
            {
                return 0;
            }
        }

        public static byte[] GetMeterData(byte[] data)
        {
            try
            {
                if(GetAstelCommand(data) == eAstelCommand.DATA)
                {
                    // The length minus 5 (command plus serial) leaves the payload size. If this is
                    // negative or the copy overruns, the catch returns null.
                    int l = dataLen(data) - 5;
                    byte[] mData = new byte[l];
                    Array.Copy(data, 8, mData, 0, l);
                    return mData; //  получен DATA
                }
            }
            catch
            { }
            return null;
        }

        public static byte[] CreateAstelCommand(eAstelCommand cmd, uint meterSerial)
        {
            List<byte> cmdList = new List<byte>();
            cmdList.Add(cMarker);
            cmdList.Add((byte)cmd);
            switch (cmd)
            {
                case eAstelCommand.SUCCESS:
                    cmdList.AddRange(BitConverter.GetBytes(meterSerial)); 
                    cmdList.AddRange(new byte[] { 3, 3, 3 });
                    break;
                case eAstelCommand.REQBAT:
                    cmdList.AddRange(new byte[] { 0, 0, 0, 0 });
                    cmdList.AddRange(new byte[] { 60, 60, 60 });
                    break;
                case eAstelCommand.REPNOTREADY:
                    cmdList.AddRange(BitConverter.GetBytes(meterSerial));
                    cmdList.AddRange(new byte[] { 24, 24, 24 });
                    break;
                case eAstelCommand.REPSYN:
                    cmdList.AddRange(new byte[] { 5, 5, 5 });
                    break;
            }
            // For SUCCESS, the marker, command, serial and 3,3,3 make 9 bytes, so length 8 goes in
            // after the marker, giving an 11-byte frame.
            cmdList.InsertRange(1, BitConverter.GetBytes((UInt16)(cmdList.Count - 1)));
            return cmdList.ToArray();
        }
    }
}
