// Stand-in for the CoAP library (CoAP.NET, not served) that the Requester's UDP port (NetworkPortUdp)
// and the OMNIA_DLMS driver call: a message (type, code, message id, token, options, payload), a
// request, the options with their uint values and the Block1 option, and the message format of
// RFC 7252 section 3 (4-byte header, token, options in delta form with 13/14 extensions, 0xFF
// before the payload), decoded and encoded.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CoAP
{
    public enum MessageType { CON = 0 }

    /// <summary>Request codes (class 0).</summary>
    public enum Method { POST = 2 }

    /// <summary>Response codes, as the code byte (class &lt;&lt; 5 | detail): 2.01 Created, 2.31 Continue.</summary>
    public enum StatusCode { Created = 65, Continue = 95 }

    /// <summary>Option numbers (RFC 7252 section 12.2, RFC 7959); others are cast from their number.</summary>
    public enum OptionType { ContentFormat = 12, Block1 = 27 }

    public class Option
    {
        public OptionType Type { get; private set; }
        public byte[] RawValue { get; private set; }

        public Option(OptionType type, byte[] value)
        {
            Type = type;
            RawValue = value ?? new byte[0];
        }

        /// <summary>The value as a uint (network byte order, leading zeros left out).</summary>
        public int IntValue
        {
            get { return (int)RawValue.Aggregate(0u, (v, b) => (v << 8) | b); }
        }

        public static Option Create(OptionType type, int value)
        {
            List<byte> bytes = new List<byte>();
            for (uint v = (uint)value; v != 0; v >>= 8)
                bytes.Insert(0, (byte)v);
            return new Option(type, bytes.ToArray());
        }
    }

    /// <summary>The Block1 option (RFC 7959): block number, more flag and size 2^(SZX+4).</summary>
    public class BlockOption
    {
        public int NUM;
        public bool M;
        public int Size;

        public BlockOption(int value)
        {
            NUM = value >> 4;
            M = (value & 8) != 0;
            Size = 1 << ((value & 7) + 4);
        }
    }

    public class Message
    {
        private readonly List<Option> options = new List<Option>();

        public MessageType Type { get; set; }
        public int Code { get; set; }
        public int ID { get; set; }
        public byte[] Token { get; set; }
        public byte[] Payload { get; set; }

        public BlockOption Block1
        {
            get
            {
                Option o = options.FirstOrDefault(x => x.Type == OptionType.Block1);
                return o == null ? null : new BlockOption(o.IntValue);
            }
        }

        public IEnumerable<Option> GetOptions()
        {
            return options;
        }

        public void AddOption(Option option)
        {
            options.Add(option);
        }

        /// <summary>The payload and its Content-Format option.</summary>
        public void SetPayload(byte[] payload, int contentType)
        {
            Payload = payload;
            options.RemoveAll(x => x.Type == OptionType.ContentFormat);
            AddOption(Option.Create(OptionType.ContentFormat, contentType));
        }
    }

    public class Request : Message
    {
        public Request(Method method)
        {
            Type = MessageType.CON;
            Code = (int)method;
        }
    }

    namespace Spec
    {
        /// <summary>The message format of RFC 7252.</summary>
        public static class RFC7252
        {
            public const int Version = 1;

            public static MessageDecoder NewMessageDecoder(byte[] data)
            {
                return new MessageDecoder(data);
            }

            public static MessageEncoder NewMessageEncoder()
            {
                return new MessageEncoder();
            }
        }

        public class MessageDecoder
        {
            private readonly byte[] data;

            public MessageDecoder(byte[] data)
            {
                this.data = data;
            }

            /// <summary>The message, or null when the datagram is not a CoAP version 1 message.</summary>
            public Message Decode()
            {
                if (data == null || data.Length < 4 || data[0] >> 6 != RFC7252.Version || (data[0] & 0x0F) > 8)
                    return null;
                int tkl = data[0] & 0x0F;
                Message m = new Message { Type = (MessageType)((data[0] >> 4) & 3), Code = data[1], ID = (data[2] << 8) | data[3] };
                int pos = 4;
                if (pos + tkl > data.Length)
                    return null;
                m.Token = data.Skip(pos).Take(tkl).ToArray();
                pos += tkl;
                int number = 0;
                while (pos < data.Length && data[pos] != 0xFF)
                {
                    int delta = data[pos] >> 4, length = data[pos] & 0x0F;
                    pos++;
                    if (!Extend(ref delta, ref pos) || !Extend(ref length, ref pos) || pos + length > data.Length)
                        return null;
                    number += delta;
                    m.AddOption(new Option((OptionType)number, data.Skip(pos).Take(length).ToArray()));
                    pos += length;
                }
                if (pos < data.Length)
                {
                    if (pos + 1 == data.Length)
                        return null;    // a payload marker with no payload
                    m.Payload = data.Skip(pos + 1).ToArray();
                }
                return m;
            }

            /// <summary>A nibble of 13 or 14 takes one or two more bytes; 15 is reserved.</summary>
            private bool Extend(ref int value, ref int pos)
            {
                if (value == 13 && pos < data.Length)
                    value = 13 + data[pos++];
                else if (value == 14 && pos + 1 < data.Length)
                {
                    value = 269 + ((data[pos] << 8) | data[pos + 1]);
                    pos += 2;
                }
                else if (value >= 13)
                    return false;
                return true;
            }
        }

        public class MessageEncoder
        {
            public byte[] Encode(Message m)
            {
                byte[] token = m.Token ?? new byte[0];
                if (token.Length > 8)
                    throw new ArgumentException("Token longer than 8 bytes");
                MemoryStream s = new MemoryStream();
                s.WriteByte((byte)((RFC7252.Version << 6) | ((int)m.Type << 4) | token.Length));
                s.WriteByte((byte)m.Code);
                s.WriteByte((byte)(m.ID >> 8));
                s.WriteByte((byte)m.ID);
                s.Write(token, 0, token.Length);
                int number = 0;
                foreach (Option o in m.GetOptions().OrderBy(x => (int)x.Type))
                {
                    int delta = (int)o.Type - number;
                    number = (int)o.Type;
                    byte[] ext = Nibble(delta, out int dn).Concat(Nibble(o.RawValue.Length, out int ln)).ToArray();
                    s.WriteByte((byte)((dn << 4) | ln));
                    s.Write(ext, 0, ext.Length);
                    s.Write(o.RawValue, 0, o.RawValue.Length);
                }
                if (m.Payload != null && m.Payload.Length > 0)
                {
                    s.WriteByte(0xFF);
                    s.Write(m.Payload, 0, m.Payload.Length);
                }
                return s.ToArray();
            }

            private static byte[] Nibble(int value, out int nibble)
            {
                if (value < 13)
                {
                    nibble = value;
                    return new byte[0];
                }
                if (value < 269)
                {
                    nibble = 13;
                    return new[] { (byte)(value - 13) };
                }
                nibble = 14;
                return new[] { (byte)((value - 269) >> 8), (byte)(value - 269) };
            }
        }
    }
}
