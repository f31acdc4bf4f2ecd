using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace ARM
{
    /// <summary>
    /// Record of an archive header: variable id, value length and value type.
    /// </summary>
    public struct GraphTyepRec
    {
        public ushort id;
        public byte len;
        public byte type;
    }

    /// <summary>
    /// Base of the heat computers read over their binary protocol (Svtu10M5MX, Svtu10M5MXRP,
    /// Svtu10MMXRP, Svtu11TRP). A request is 0x44, the length of what follows the counter (low byte
    /// first), the answer number, the packet counter, the command, its parameters and a CRC-16 (low
    /// byte first); the answer is a 5-byte header of the same kind, the data and the CRC. Current
    /// values come in pages of entries, each a 16-bit header (type in the top 5 bits, variable id in
    /// the low 11 bits) and the value; archive records are the values of the archive header's
    /// variables in order, variable 1 being the record time.
    /// </summary>
    public abstract class HeatSvtu : MeterDevice
    {
        /// <summary>Current values by variable id, read by ReadCurrentVal.</summary>
        protected Hashtable HTCurent = new Hashtable();
        /// <summary>When the current values were read.</summary>
        protected DateTime LoadCurTime = DateTime.MinValue;
        /// <summary>Packet counter of the requests.</summary>
        protected byte PCnt;
        /// <summary>The meter stands behind an RS-485 adapter (meter parameter RS485 = 1).</summary>
        protected bool useRS485;
        /// <summary>Command of the current values.</summary>
        protected const byte CurrentCmd = 19;
        /// <summary>Value lengths of the type codes; 0: a zero-terminated string.</summary>
        static readonly byte[] TypeLength = { 1, 2, 4, 2, 4, 4, 8, 0, 1, 4, 8, 2, 2, 8, 8, 4, 2, 2, 4 };
        static readonly DateTime Epoch = new DateTime(2000, 1, 1);

        protected HeatSvtu(IDataReader myRead, Connect con) : base(myRead, con)
        {
            useRS485 = GetMeterParam("RS485") == "1";
        }

        /// <summary>Variable id of the current values to the parameter code of the database; -1: not stored.</summary>
        protected virtual int ConvertCurCode(ushort code)
        {
            return -1;
        }

        /// <summary>A value in the unit the database keeps (heat in Gcal, …).</summary>
        protected virtual double ConvertUnit(int code, double val)
        {
            return val;
        }

        /// <summary>
        /// Decodes a value (little-endian) of the given type code: 0 byte, 1 ushort, 2 uint, 3 short,
        /// 4 int, 5 float, 6 double, 7 string, 8 sbyte, 9 time (seconds since 2000-01-01), 10 ulong;
        /// the other codes as an unsigned number of their length. Floating values come as double.
        /// </summary>
        public static object GetValue(byte type, byte[] buf, int pos, int len)
        {
            switch (type)
            {
                case 0: return buf[pos];
                case 1: return BitConverter.ToUInt16(buf, pos);
                case 2: return BitConverter.ToUInt32(buf, pos);
                case 3: return BitConverter.ToInt16(buf, pos);
                case 4: return BitConverter.ToInt32(buf, pos);
                case 5: return (double)BitConverter.ToSingle(buf, pos);
                case 6: return BitConverter.ToDouble(buf, pos);
                case 7: return Encoding.ASCII.GetString(buf, pos, len).TrimEnd('\0');
                case 8: return (sbyte)buf[pos];
                case 9:
                    uint secs = BitConverter.ToUInt32(buf, pos);
                    // An empty archive slot holds 0 or all ones: no time.
                    if (secs == 0 || secs == uint.MaxValue)
                        return null;
                    return Epoch.AddSeconds(secs);
                case 10: return BitConverter.ToUInt64(buf, pos);
            }
            switch (len)
            {
                case 1: return buf[pos];
                case 2: return BitConverter.ToUInt16(buf, pos);
                case 4: return BitConverter.ToUInt32(buf, pos);
                case 8: return BitConverter.ToUInt64(buf, pos);
            }
            return null;
        }

        /// <summary>A time as the meter takes it in requests: seconds since 2000-01-01, low byte first.</summary>
        protected static byte[] DateToDateArr(DateTime dt)
        {
            return BitConverter.GetBytes((uint)(dt - Epoch).TotalSeconds);
        }

        /// <summary>CRC-16 (init 0xFFFF, polynomial 0xA001) of len bytes from start.</summary>
        protected static ushort GetCRC16(byte[] buf, int start, int len)
        {
            ushort crc = 0xFFFF;
            for (int i = start; i < start + len; i++)
            {
                crc ^= buf[i];
                for (int j = 0; j < 8; j++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }

        protected byte[] ReadData(byte cmd, byte[] param, bool useDump_)
        {
            return ReadData(cmd, param, useDump_, false);
        }

        /// <summary>
        /// One request: the data of the answer (without header and CRC), or null when the meter did
        /// not answer or had nothing. isHT: the request is repeated so that it runs while the meter
        /// serves its other ports.
        /// </summary>
        protected virtual byte[] ReadData(byte cmd, byte[] param, bool useDump_, bool isHT)
        {
            try
            {
                int paramLen = 1 + (param != null ? param.Length : 0);
                byte[] b = new byte[7 + paramLen];
                b[0] = 0x44;
                b[1] = (byte)paramLen;
                b[2] = (byte)(paramLen >> 8);
                b[3] = 0;
                b[4] = ++PCnt;
                b[5] = cmd;
                if (param != null)
                    Array.Copy(param, 0, b, 6, param.Length);
                ushort cs = GetCRC16(b, 0, paramLen + 5);
                b[paramLen + 5] = (byte)cs;
                b[paramLen + 6] = (byte)(cs >> 8);
                comPort.Write(WriteTimeout, DelayHD, b);
                for (int i = 0; isHT && i < 3; i++)
                    comPort.Write(WriteTimeout, DelayHD, b);

                byte[] head = new byte[5];
                comPort.Read(ReadTimeout, head, head.Length, useDump_);
                int len = head[1] + (head[2] << 8);
                byte[] r = new byte[len + 2];
                comPort.Read(ReadTimeout, r, r.Length, useDump_);
                if (len == 0)
                    return null;
                byte[] res = new byte[len];
                Array.Copy(r, res, len);
                return res;
            }
            catch (Exception e)
            {
                WWErrors.ToConsole(Properties.CommonResource.logReadDataError.TrimEnd() + " " + e.Message, this);
            }
            return null;
        }

        /// <summary>
        /// Reads the current values of command cmd into HTCurent, page by page: a page starts after
        /// the last variable of the one before; an empty answer ends.
        /// </summary>
        protected virtual void ReadCurrentVal(byte cmd)
        {
            HTCurent.Clear();
            LoadCurTime = DateTime.Now;
            ushort page = 0;
            while (true)
            {
                byte[] b = ReadData(cmd, new byte[] { 0x02, (byte)page, (byte)(page >> 8) }, useDump, false);
                if (b == null)
                    break;
                int pos = 0;
                ushort last = page;
                while (pos + 2 <= b.Length)
                {
                    ushort h = BitConverter.ToUInt16(b, pos);
                    byte t = (byte)(h >> 11);
                    ushort id = (ushort)(h & 0x7FF);
                    int dl = t < TypeLength.Length ? TypeLength[t] : 0;
                    if (t == 7)
                        while (pos + 2 + dl < b.Length && b[pos + 2 + dl] != 0)
                            dl++;
                    if (dl == 0 || pos + 2 + dl > b.Length)
                        break;
                    object val = GetValue(t, b, pos + 2, dl);
                    if (!HTCurent.Contains(id))
                        HTCurent.Add(id, val);
                    pos += dl + 2 + (t == 7 ? 1 : 0);
                    last = id;
                }
                if (last < page)
                    break;
                page = (ushort)(last + 1);
            }
        }

        /// <summary>Reads the meter's identity: its serial comes first in the answer to command 17.</summary>
        public override void HandShake(int repeat)
        {
            handshake = false;
            ClearInputData();
            for (int i = 0; i < Math.Max(1, repeat) && !handshake; i++)
            {
                byte[] res = ReadData(17, new byte[] { 0 }, useDump, false);
                if (res == null || res.Length < 4)
                    continue;
                MeterSerial = (uint)GetValue(2, res, 0, 4);
                WWErrors.ToConsole(Properties.CommonResource.logMeterSerial + MeterSerial.ToString(), this);
                handshake = true;
            }
        }

        /// <summary>Current values with a parameter code of the database, at the time they were read.</summary>
        public override void LoadCurrent()
        {
            WWErrors.ToConsole(Properties.CommonResource.logLoadCurrentData, this);
            try
            {
                ReadCurrentVal(CurrentCmd);
                var sqls = new List<string>();
                foreach (DictionaryEntry de in HTCurent)
                {
                    int code = ConvertCurCode((ushort)de.Key);
                    if (code <= 0 || de.Value == null || de.Value is DateTime || de.Value is string)
                        continue;
                    double val = ConvertUnit(code, Convert.ToDouble(de.Value));
                    sqls.Add(MainVar.MakeExecSQL("AddToData", idFider + ",'" + LoadCurTime.ToString(MainVar.cDTime) + "'," +
                        MainVar.ToDot(val) + ",1,1," + code + ",7,0,255,100,0"));
                }
                queryResult = sqls.ToArray();
                ExecSqls();
            }
            catch (Exception er)
            {
                throw WWErrors.CatchException(er, true, true, Capt + ": " + Properties.CommonResource.logErrorReadCurrData);
            }
        }

        /// <summary>Drivers that read the daily archive override this.</summary>
        public override void LoadArchiveData()
        {
        }

        public override void LoadEnergyParam()
        {
        }

        public override void LoadLogEventData()
        {
        }
    }
}
