/*
 * Builds and checks serial frames for a link device that passes class-read requests on to ABB
 * meters. QueryClassLink packs a 16-byte request from the meter's channel and password and the
 * class number, length and offset, and keeps the expected identifier in Identif.
 * OutShortFrame_Link and InShortFrame_Link exchange short CRC-checked frames over the port.
 * ErrorFromLink turns a reply's error and NAK bytes into an exception.
 */
using System;
using System.Data;
using System.Data.Common;
using ARM.Properties;

namespace ARM
{
    public class DeviceLink : DeviceConnection
    {
        private int repeat;

        public byte Identif;

        public Port comPort => intUnit;

        public int Repeat => repeat;

        public DeviceLink(IDataReader myRead, Connect con)
            : base(myRead, con)
        {
            repeat = 0;
        }

        public byte[] QueryClassLink(int nClass, int lenClass, int ofsetClass, ABBMeters meter)
        {
            byte[] request = new byte[16];
            byte[] password = meter.Password;
            request[0] = 2;
            // The retry counter is shifted above the zero-based device Number; with repeat 0 and
            // Number 3 the byte is 2.
            request[1] = (byte)((repeat << 5) + (Number - 1));
            // A meter on channel 2 gives (1 << 4) + 1 = 17.
            request[2] = (byte)(((meter.NChannel - 1) << 4) + 1);
            request[3] = (byte)(nClass + (meter.NChannel - 1));
            request[4] = 128;
            request[5] = 1;
            request[6] = 9;                               // DLEN
            // The password must have at least four bytes, and its two halves go out swapped.
            request[7] = password[2];
            request[8] = password[3];
            request[9] = password[0];
            request[10] = password[1];
            request[11] = (byte)nClass;
            // Length and offset are written high byte first; a length of 300 gives bytes 1 and 44.
            request[12] = (byte)(lenClass >> 8);
            request[13] = (byte)lenClass;
            request[14] = (byte)(ofsetClass >> 8);
            request[15] = (byte)ofsetClass;
            // Identif holds the same value as request[3].
            Identif = (byte)(nClass + (meter.NChannel - 1));
            return request;
        }

        public void InShortFrame_Link()
        {
            int length = 5;
            byte[] buffer = new byte[length];
            comPort.Read(timeOutR, buffer, 2, length);
            // The reply must pass the ABB CRC before its status byte is checked; a status of 17 in
            // byte 2 raises a separate link error.
            if (!ABBMeters.CheckCRCABB(buffer))
            {
                throw new Exception(CommonResource.cWrongCrc);
            }

            if (buffer[2] == 17)
            {
                throw new Exception(CommonResource.cWrongCrcLink);
            }
        }

        public void OutShortFrame_Link()
        {
            byte[] buffer = ABBMeters.AbbCrcBuf(new byte[3] { 2, byte.MaxValue, 0 });
            comPort.Write(timeOutW, delayHD, buffer);
        }

        public void ErrorFromLink(byte[] bytes)
        {
            byte errorCode = 0;
            byte nakCode = 0;
            string text = " - ";
            string nakText = "";
            // Byte 6 tells where the error and NAK codes sit. Any other value leaves both codes at
            // 0, which gives the generic link error.
            switch (bytes[6])
            {
                case 1:
                    errorCode = bytes[7];
                    break;
                case 2:
                    errorCode = bytes[8];
                    break;
                case 3:
                    nakCode = bytes[7];
                    errorCode = bytes[9];
                    break;
                case 4:
                    nakCode = bytes[8];
                    errorCode = bytes[10];
                    break;
            }

            switch (errorCode)
            {
                case byte.MaxValue:
                    text += CommonResource.cLinkNoMeter;
                    break;
                case 240:
                    text += CommonResource.cLinkNoLine;
                    break;
                case 1:
                    text += CommonResource.cLinkNoMeterConnect;
                    break;
                case 5:
                    text += CommonResource.cLinkClassError;
                    break;
                default:
                    text += CommonResource.cLinkError;
                    break;
            }

            nakText = ABBMeters.GetNAK(nakCode);
            // This method always throws, even when no error code matches.
            throw new Exception(CommonResource.cError + ": " + text + nakText);
        }
    }
}
