// Stand-in for a Modbus energy meter (the Requester's Modbus drivers: Eastron_SDM120, ModbusMeter …)
// behind a network converter or on a serial line: Modbus TCP (MBAP header) or RTU (CRC-16) frames.
// It answers read holding (3) and input (4) registers and write multiple registers (16) from its
// own register state, and replies with an exception: 01 to an unknown function, 02 to a register it
// does not hold; a frame with a wrong CRC gets no answer. Its default map is that of a one-phase
// meter (SDM120): serial at holding 0xFC00; voltage, current, power, power factor, frequency and
// the energy counters (import, export, total, reactive) as floats in input registers, the counters
// growing with its power over the time since it started.
//   ModbusSlave.exe <device, e.g. /tmp/vcomB | tcp:PORT> [tcp|rtu] [slave] [serial]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;

namespace Stubs
{
    public class ModbusSlave
    {
        public byte Slave = 1;
        /// <summary>Frames with the MBAP header (Modbus TCP) instead of RTU.</summary>
        public bool Tcp;
        public readonly Dictionary<ushort, ushort> Holding = new Dictionary<ushort, ushort>();
        public readonly Dictionary<ushort, ushort> Input = new Dictionary<ushort, ushort>();
        /// <summary>Active power (W) of the meter; the energy counters grow with it.</summary>
        public double Power = 1150;
        public double Voltage = 230.5, PowerFactor = 0.95, Frequency = 50;
        /// <summary>The import counter (kWh) when the meter started.</summary>
        public double StartEnergy = 1234.5;
        public readonly DateTime Started = DateTime.Now;
        /// <summary>Requests served, as "function:start:count".</summary>
        public readonly List<string> Received = new List<string>();

        public ModbusSlave(uint serial = 12345678)
        {
            SetUInt32(Holding, 0xFC00, serial);
        }

        public static void SetUInt32(Dictionary<ushort, ushort> map, ushort addr, uint v)
        {
            map[addr] = (ushort)(v >> 16);
            map[(ushort)(addr + 1)] = (ushort)v;
        }

        public static void SetFloat(Dictionary<ushort, ushort> map, ushort addr, float v)
        {
            byte[] b = BitConverter.GetBytes(v);
            map[addr] = (ushort)((b[3] << 8) | b[2]);
            map[(ushort)(addr + 1)] = (ushort)((b[1] << 8) | b[0]);
        }

        /// <summary>The measured values and counters at this moment into the input registers.</summary>
        public void Update()
        {
            double hours = (DateTime.Now - Started).TotalHours;
            double import = StartEnergy + Power / 1000 * hours;
            SetFloat(Input, 0x0000, (float)Voltage);
            SetFloat(Input, 0x0006, (float)(Power / Voltage / PowerFactor));
            SetFloat(Input, 0x000C, (float)Power);
            SetFloat(Input, 0x0012, (float)(Power / PowerFactor));
            SetFloat(Input, 0x0018, (float)(Power * Math.Tan(Math.Acos(PowerFactor))));
            SetFloat(Input, 0x001E, (float)PowerFactor);
            SetFloat(Input, 0x0046, (float)Frequency);
            SetFloat(Input, 0x0048, (float)import);
            SetFloat(Input, 0x004A, 0.5f);
            SetFloat(Input, 0x004C, (float)(import * Math.Tan(Math.Acos(PowerFactor))));
            SetFloat(Input, 0x004E, 0.1f);
        }

        public static ushort Crc(byte[] buf, int len)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < len; i++)
            {
                crc ^= buf[i];
                for (int j = 0; j < 8; j++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }

        /// <summary>The answer PDU to a request PDU (function and data).</summary>
        public byte[] Answer(byte[] pdu)
        {
            byte f = pdu[0];
            ushort start = (ushort)((pdu[1] << 8) | pdu[2]);
            ushort count = (ushort)((pdu[3] << 8) | pdu[4]);
            lock (Received)
                Received.Add(f + ":" + start + ":" + count);
            if (f == 3 || f == 4)
            {
                Update();
                var map = f == 3 ? Holding : Input;
                if (count < 1 || count > 125)
                    return new byte[] { (byte)(f | 0x80), 3 };
                byte[] res = new byte[2 + count * 2];
                res[0] = f;
                res[1] = (byte)(count * 2);
                for (int i = 0; i < count; i++)
                {
                    ushort v;
                    if (!map.TryGetValue((ushort)(start + i), out v))
                        return new byte[] { (byte)(f | 0x80), 2 };
                    res[2 + i * 2] = (byte)(v >> 8);
                    res[3 + i * 2] = (byte)v;
                }
                return res;
            }
            if (f == 16)
            {
                for (int i = 0; i < count; i++)
                {
                    if (!Holding.ContainsKey((ushort)(start + i)))
                        return new byte[] { (byte)(f | 0x80), 2 };
                    Holding[(ushort)(start + i)] = (ushort)((pdu[6 + i * 2] << 8) | pdu[7 + i * 2]);
                }
                return new byte[] { f, pdu[1], pdu[2], pdu[3], pdu[4] };
            }
            return new byte[] { (byte)(f | 0x80), 1 };
        }

        /// <summary>Answers the requests on a line until it closes; requests to other slaves stay unanswered.</summary>
        public void Serve(Stream s)
        {
            while (true)
            {
                if (Tcp)
                {
                    byte[] head = DeviceLine.ReadExact(s, 7);
                    int len = (head[4] << 8) | head[5];
                    byte[] pdu = DeviceLine.ReadExact(s, len - 1);
                    if (head[6] != Slave)
                        continue;
                    byte[] ans = Answer(pdu);
                    byte[] frame = new byte[7 + ans.Length];
                    Array.Copy(head, frame, 4);
                    frame[4] = (byte)((ans.Length + 1) >> 8);
                    frame[5] = (byte)(ans.Length + 1);
                    frame[6] = Slave;
                    Array.Copy(ans, 0, frame, 7, ans.Length);
                    s.Write(frame, 0, frame.Length);
                }
                else
                {
                    byte[] head = DeviceLine.ReadExact(s, 2);
                    byte f = head[1];
                    int rest = f == 15 || f == 16 ? 5 : 4;
                    byte[] body = DeviceLine.ReadExact(s, rest);
                    if (f == 15 || f == 16)
                    {
                        byte[] more = DeviceLine.ReadExact(s, body[4]);
                        byte[] all = new byte[body.Length + more.Length];
                        body.CopyTo(all, 0);
                        more.CopyTo(all, body.Length);
                        body = all;
                    }
                    byte[] crc = DeviceLine.ReadExact(s, 2);
                    byte[] req = new byte[2 + body.Length];
                    head.CopyTo(req, 0);
                    body.CopyTo(req, 2);
                    ushort c = Crc(req, req.Length);
                    if (crc[0] != (byte)c || crc[1] != (byte)(c >> 8) || head[0] != Slave)
                        continue;
                    byte[] pdu = new byte[1 + body.Length];
                    pdu[0] = f;
                    body.CopyTo(pdu, 1);
                    byte[] ans = Answer(pdu);
                    byte[] frame = new byte[ans.Length + 3];
                    frame[0] = Slave;
                    ans.CopyTo(frame, 1);
                    c = Crc(frame, frame.Length - 2);
                    frame[frame.Length - 2] = (byte)c;
                    frame[frame.Length - 1] = (byte)(c >> 8);
                    s.Write(frame, 0, frame.Length);
                }
                s.Flush();
            }
        }

        /// <summary>Serves the meter on TCP connections to 127.0.0.1:port (0: any free port).</summary>
        public TcpListener Listen(int port)
        {
            return DeviceLine.Listen(port, Serve);
        }

        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("ModbusSlave <device|tcp:port> [tcp|rtu] [slave] [serial]");
                return;
            }
            ModbusSlave m = new ModbusSlave(args.Length > 3 ? uint.Parse(args[3]) : 12345678)
            {
                Tcp = args.Length > 1 && args[1] == "tcp",
                Slave = args.Length > 2 ? byte.Parse(args[2]) : (byte)1
            };
            DeviceLine.Run(args[0], m.Serve);
        }
    }
}
