// Stand-in for the Gurux DLMS library (not served), as far as the Requester's OMNIA_DLMS driver calls
// it: the translator that turns an APDU into XML, deciphering a general-glo-ciphering APDU (DLMS
// Green Book security suite 0: AES-128-GCM, IV = system title + invocation counter, additional data
// = security control + authentication key, 12-byte tag) and giving the plain APDU in the comment
// "Decrypt data"; and the secure client that frames a custom request for the wrapper interface
// (the APDU with its invoke id and priority, ciphered as general-glo-ciphering under the client's
// system title, behind the 8-byte wrapper header).
using System;
using System.IO;
using System.Linq;
using System.Text;
using Gurux.DLMS.Enums;
using Gurux.DLMS.Objects.Enums;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;

namespace Gurux.DLMS.Enums
{
    public enum TranslatorOutputType { SimpleXml }
    public enum Security { None = 0, AuthenticationEncryption = 0x30 }
    public enum Authentication { HighGMAC }
    public enum InterfaceType { WRAPPER }
    public enum Priority { Normal, High }
    public enum ObjectType { Disconnector = 70 }
    public enum DataType { Boolean = 3 }
}

namespace Gurux.DLMS.Objects.Enums
{
    public enum SecuritySuite { Suite0 }
}

namespace Gurux.DLMS
{
    /// <summary>APDU tags.</summary>
    public enum Command : byte
    {
        DataNotification = 0x0F, GetRequest = 0xC0, SetRequest = 0xC1, MethodRequest = 0xC3, GetResponse = 0xC4,
        SetResponse = 0xC5, MethodResponse = 0xC7, GeneralGloCiphering = 0xDB
    }

    public class GXByteBuffer
    {
        public byte[] Data;

        public GXByteBuffer(byte[] data)
        {
            Data = data ?? new byte[0];
        }
    }

    public class GXReplyData
    {
        public object Value;
        public DataType DataType;
    }

    public class GXDLMSSettings
    {
        public byte CommandType;
        public Priority Priority = Priority.High;
        public byte InvokeID = 1;
    }

    /// <summary>Security suite 0: AES-GCM with a 12-byte tag.</summary>
    internal static class Gcm
    {
        public static byte[] Run(bool encrypt, byte sc, byte[] systemTitle, uint ic, byte[] key, byte[] authKey, byte[] data)
        {
            byte[] iv = systemTitle.Concat(BitConverter.GetBytes(ic).Reverse()).ToArray();
            byte[] aad = new[] { sc }.Concat(authKey ?? new byte[0]).ToArray();
            GcmBlockCipher c = new GcmBlockCipher(new AesEngine());
            c.Init(encrypt, new AeadParameters(new KeyParameter(key), 96, iv, aad));
            byte[] res = new byte[c.GetOutputSize(data.Length)];
            int n = c.ProcessBytes(data, 0, data.Length, res, 0);
            c.DoFinal(res, n);     // a tag that does not match throws
            return res;
        }

        public static void WriteLength(Stream s, int len)
        {
            if (len >= 0x80)
                s.WriteByte(len > 0xFF ? (byte)0x82 : (byte)0x81);
            if (len > 0xFF)
                s.WriteByte((byte)(len >> 8));
            s.WriteByte((byte)len);
        }

        public static int ReadLength(byte[] d, ref int pos)
        {
            int len = d[pos++];
            if (len < 0x80)
                return len;
            int n = len & 0x7F;
            len = 0;
            while (n-- > 0)
                len = (len << 8) | d[pos++];
            return len;
        }

        public static string ToHex(byte[] d, int offset = 0)
        {
            return BitConverter.ToString(d, offset).Replace("-", " ");
        }
    }

    public class GXDLMSTranslator
    {
        public SecuritySuite SecuritySuite;
        public Security Security;
        public byte[] SystemTitle;
        public byte[] ServerSystemTitle;
        public byte[] BlockCipherKey;
        public byte[] AuthenticationKey;
        public uint InvocationCounter;
        public bool Comments;
        public bool Hex = true;

        public GXDLMSTranslator(TranslatorOutputType type)
        {
        }

        /// <summary>
        /// The APDU as XML. A general-glo-ciphering APDU gives its system title and ciphered service;
        /// with a block cipher key it is deciphered (a wrong key or a changed APDU fails on the tag)
        /// and, with Comments, the plain APDU follows in "&lt;!-- Decrypt data: ..." with its own XML.
        /// </summary>
        public string PduToXml(byte[] pdu)
        {
            if (pdu == null || pdu.Length == 0)
                throw new ArgumentException("Empty PDU");
            StringBuilder sb = new StringBuilder();
            Command cmd = (Command)pdu[0];
            if (cmd != Command.GeneralGloCiphering)
            {
                sb.AppendFormat("<{0} Value=\"{1}\" />\r\n", Enum.IsDefined(typeof(Command), cmd) ? cmd.ToString() : "Pdu" + pdu[0].ToString("X2"), Gcm.ToHex(pdu, 1));
                return sb.ToString();
            }
            int pos = 1;
            byte[] title = pdu.Skip(pos + 1).Take(pdu[pos]).ToArray();
            pos += 1 + title.Length;
            int len = Gcm.ReadLength(pdu, ref pos);
            if (title.Length != 8 || len < 5 || pos + len > pdu.Length)
                throw new ArgumentException("Invalid general-glo-ciphering APDU");
            byte sc = pdu[pos];
            uint ic = (uint)((pdu[pos + 1] << 24) | (pdu[pos + 2] << 16) | (pdu[pos + 3] << 8) | pdu[pos + 4]);
            byte[] ciphered = pdu.Skip(pos + 5).Take(len - 5).ToArray();
            sb.Append("<GeneralGloCiphering>\r\n");
            sb.AppendFormat("  <SystemTitle Value=\"{0}\" />\r\n", Gcm.ToHex(title));
            sb.AppendFormat("  <CipheredService Value=\"{0}\" />\r\n", Gcm.ToHex(pdu.Skip(pos).Take(len).ToArray()));
            if (BlockCipherKey != null && (sc & 0x30) == 0x30)
            {
                byte[] plain = Gcm.Run(false, sc, title, ic, BlockCipherKey, AuthenticationKey, ciphered);
                if (Comments)
                    sb.AppendFormat("<!-- Decrypt data: {0}\r\n{1}-->\r\n", Gcm.ToHex(plain), PduToXml(plain));
            }
            sb.Append("</GeneralGloCiphering>\r\n");
            return sb.ToString();
        }
    }
}

namespace Gurux.DLMS.Secure
{
    public class GXCiphering
    {
        public SecuritySuite SecuritySuite;
        public Security Security;
        public byte[] BlockCipherKey;
        public byte[] AuthenticationKey;
        public byte[] SystemTitle;
        public uint InvocationCounter;
    }

    public class GXDLMSSecureClient
    {
        public readonly GXCiphering Ciphering = new GXCiphering();
        public readonly GXDLMSSettings Settings = new GXDLMSSettings();
        public InterfaceType InterfaceType;
        public byte[] ServerSystemTitle;
        public int ClientAddress, ServerAddress;

        public GXDLMSSecureClient(bool useLogicalNameReferencing, int clientAddress, int serverAddress, Authentication authentication, string password, InterfaceType interfaceType)
        {
            ClientAddress = clientAddress;
            ServerAddress = serverAddress;
            InterfaceType = interfaceType;
        }

        /// <summary>
        /// The frames of a request: [command][command type][invoke id and priority][data], ciphered when
        /// the ciphering asks for it (the invocation counter then counts on), behind the wrapper header
        /// (version 1, client and server wPort, length).
        /// </summary>
        public byte[][] CustomFrameRequest(Command command, GXByteBuffer data)
        {
            byte invoke = (byte)((Settings.Priority == Priority.High ? 0x80 : 0) | 0x40 | (Settings.InvokeID & 0x0F));
            byte[] apdu = new[] { (byte)command, Settings.CommandType, invoke }.Concat(data.Data).ToArray();
            if (Ciphering.Security != Security.None)
            {
                byte sc = (byte)Ciphering.Security;
                uint ic = Ciphering.InvocationCounter++;
                byte[] enc = Gcm.Run(true, sc, Ciphering.SystemTitle, ic, Ciphering.BlockCipherKey, Ciphering.AuthenticationKey, apdu);
                MemoryStream s = new MemoryStream();
                s.WriteByte((byte)Command.GeneralGloCiphering);
                s.WriteByte((byte)Ciphering.SystemTitle.Length);
                s.Write(Ciphering.SystemTitle, 0, Ciphering.SystemTitle.Length);
                Gcm.WriteLength(s, 5 + enc.Length);
                s.WriteByte(sc);
                s.Write(BitConverter.GetBytes(ic).Reverse().ToArray(), 0, 4);
                s.Write(enc, 0, enc.Length);
                apdu = s.ToArray();
            }
            byte[] frame = new byte[] { 0, 1, (byte)(ClientAddress >> 8), (byte)ClientAddress, (byte)(ServerAddress >> 8), (byte)ServerAddress, (byte)(apdu.Length >> 8), (byte)apdu.Length }
                .Concat(apdu).ToArray();
            return new[] { frame };
        }
    }
}
