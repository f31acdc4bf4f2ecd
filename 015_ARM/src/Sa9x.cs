/*
 * Drives a meter over a serial link that uses short binary commands, and turns its replies into
 * SQL calls for the database. Each request is a Command subclass: it builds its request bytes,
 * states how many reply bytes to expect and decodes them into Value. SendCommands writes and reads
 * a sequence of commands in order. The Load methods choose what to read: CurrentParameters for
 * instant values, and Statistics or StatisticsExt blocks for the hourly, daily and event archives,
 * which ReadSegments walks block by block. Each command's ToSql maps the decoded values to
 * database codes through Param2DBcode and ConvertUnit, and ExecSqls runs the resulting statements.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO.Ports;
using System.Linq;
using System.Text;
using ARM.Properties;

namespace ARM
{
    /// <summary>
    /// Meter driver built on MeterDevice. The constructor fixes the address, the archive command
    /// type and the extra-column settings, and every exchange with the meter goes through
    /// SendCommands.
    /// </summary>
    internal class Sa9x : MeterDevice
    {
        /// <summary>
        /// Multiplier used by ConvertUnit and by the extra-column output in SegmentCommand.ToSql.
        /// dQh values are multiplied by it directly, while dQd values and extra-column E values are
        /// multiplied by 1000 first.
        /// </summary>
        public static double kWToGcal = 0.0008598452278589854;
        #region Датаграмма
        /// <summary>
        /// Base of every request. A subclass supplies the request bytes and the fixed reply length,
        /// and SetData turns the reply into Value, which callers read after SendCommands succeeds.
        /// </summary>
        public abstract class Command
        {
            /// <summary>
            /// Holds a copy of the first ResponseLength() bytes of the last reply, so later reads
            /// into the shared buffer do not change it.
            /// </summary>
            protected byte[] Data { get; set; }
            /// <summary>
            /// Decoded reply. Its runtime type depends on the subclass: a byte, float, TimeSpan,
            /// DateTime or a dictionary of records. It is null until SetData runs, and also after
            /// an empty segment block.
            /// </summary>
            public object Value { get; protected set; }
            public abstract string GetDescription();
            public abstract byte[] ToRequestBytes();
            public abstract int ResponseLength();

            public virtual void SetData(byte[] data)
            {
                // The buffer passed in is longer than most replies, so only the expected number of
                // bytes is kept.
                Data = data.Take(ResponseLength()).ToArray();
            }
            /// <summary>
            /// Produces no SQL by default; subclasses with values to store override it.
            /// </summary>
            public virtual string[] ToSql(int fider, DateTime? dt, object extParam)
            {
                return null;
            }
            /// <summary>
            /// Used in the dump log messages, and falls back to the type name when the description
            /// is empty.
            /// </summary>
            public override string ToString()
            {
                var description = GetDescription();
                if (string.IsNullOrEmpty(description))
                    return base.ToString();
                var result = new StringBuilder();
                result.Append(description);
                return result.ToString();
            }
            /// <summary>
            /// Decodes the meter's 4-byte float into an IEEE single. The first byte is an exponent
            /// 2 higher than the IEEE biased exponent, and a byte whose low 7 bits are zero gives
            /// exponent 0. The top bit of the second byte is the sign, and the remaining 23 bits
            /// are the mantissa. For example, 0x81 0x00 0x00 0x00 gives exponent 127 and bits
            /// 0x3F800000, which is 1.0.
            /// </summary>
            protected static float GetFloat(byte[] data, int offset)
            {
                // rr is the IEEE biased exponent. It is split between the top bit of bits[2] and
                // the low 7 bits of bits[3].
                var rr = (data[offset] & 0x7F) == 0 ? 0 : data[offset] - 2;
                // All bits are set except the top one, which is taken from the second byte. Only
                // that top bit is carried into the result as the sign.
                var a = (byte)(data[offset + 1] | 0x7F);
                var b = (byte)(rr << 7);
                // The bytes are reversed so the most significant byte comes last, the order
                // BitConverter reads on a little-endian machine.
                var bits = data.Skip(offset).Take(4).Reverse().ToArray();
                // Bit 7 of the third mantissa byte is replaced by the lowest exponent bit.
                bits[2] &= 0x7F;
                bits[2] |= b;
                // The upper seven exponent bits go into the top byte, and its sign bit is then
                // taken from a.
                bits[3] = (byte)(rr >> 1);
                bits[3] = (byte)((bits[3] & 0x7F) | (a & 0x80));
                return BitConverter.ToSingle(bits, 0);
            }
            /// <summary>
            /// Reads the three packed-decimal bytes after offset as hours, minutes and seconds.
            /// Each byte is printed in hex and parsed as a decimal number, so 0x12 0x34 0x56 gives
            /// 12:34:56. The byte at offset itself is not used, and a byte with a hex digit above 9
            /// makes int.Parse throw.
            /// </summary>
            protected static TimeSpan GetTime(byte[] data, int offset)
            {
                return new TimeSpan(int.Parse(data[offset + 1].ToString("x2")), int.Parse(data[offset + 2].ToString("x2")), int.Parse(data[offset + 3].ToString("x2")));
            }
            /// <summary>
            /// Uses the same packed-decimal reading as GetTime. The byte after offset is the day,
            /// the next is the month and the third is the year after 2000, and DateTime throws when
            /// the day or month is out of range.
            /// </summary>
            protected static DateTime GetDate(byte[] data, int offset)
            {
                return new DateTime(int.Parse(data[offset + 3].ToString("x2")) + 2000, int.Parse(data[offset + 2].ToString("x2")), int.Parse(data[offset + 1].ToString("x2")));
            }

            /// <summary>
            /// Maps a key of group times 100 plus the ValueType number to a database parameter
            /// code. Group 0 is used for current values, 100 for hourly segments 2 and 3, and 200
            /// for daily segments 4 and 5. Some types share a code within a group, such as V1h and
            /// V1d in group 0.
            /// </summary>
            public static Dictionary<int, int> DbCodesForValueTypes = new Dictionary<int, int>()
            {
                {0 + (int)ValueType.V1h, 4710},
                {0 + (int)ValueType.V2h, 4711},
                {0 + (int)ValueType.T1, 4701},
                {0 + (int)ValueType.T2, 4702},
                {0 + (int)ValueType.T3, 4716},
                {0 + (int)ValueType.dT, 4703},
                {0 + (int)ValueType.P, 4230},
                {0 + (int)ValueType.E, 4231},
                {0 + (int)ValueType.V1d, 4710},
                {0 + (int)ValueType.V2d, 4711},
                {0 + (int)ValueType.WorkTime, 4208},
                {0 + (int)ValueType.P1, 4707},
                {0 + (int)ValueType.P2, 4708},
                {100 + (int)ValueType.V1h, 4740},
                {100 + (int)ValueType.V2h, 4741},
                {100 + (int)ValueType.T1, 4731},
                {100 + (int)ValueType.T2, 4732},
                {100 + (int)ValueType.T3, 4746},
                {100 + (int)ValueType.dT, 4733},
                {100 + (int)ValueType.P, 4237},
                {100 + (int)ValueType.E, 4238},
                {100 + (int)ValueType.V1d, 4740},
                {100 + (int)ValueType.V2d, 4741},
                {100 + (int)ValueType.WorkTime, 464},
                {100 + (int)ValueType.P1, 4737},
                {100 + (int)ValueType.P2, 4738},
                {100 + (int)ValueType.dQh, 4745},
                {200 + (int)ValueType.V1h, 4740},
                {200 + (int)ValueType.V2h, 4741},
                {200 + (int)ValueType.T1, 4761},
                {200 + (int)ValueType.T2, 4762},
                {200 + (int)ValueType.T3, 4776},
                {200 + (int)ValueType.dT, 4763},
                {200 + (int)ValueType.P, 4246},
                {200 + (int)ValueType.E, 4247},
                {200 + (int)ValueType.V1d, 4770},
                {200 + (int)ValueType.V2d, 4771},
                {200 + (int)ValueType.WorkTime, 4252},
                {200 + (int)ValueType.P1, 4767},
                {200 + (int)ValueType.P2, 4768},
                {200 + (int)ValueType.dQh, 4775},
                {200 + (int)ValueType.dQd, 4775}
            };
            /// <summary>
            /// Picks the group from the segment: 2 or 3 gives 1, 4 or 5 gives 2, and anything else,
            /// including 0, gives 0. It then looks up group*100 plus the type number, so P1 (14) in
            /// segment 4 gives key 214 and code 4767. A pair with no entry, such as Event or Time,
            /// makes the lookup throw KeyNotFoundException.
            /// </summary>
            public static int Param2DBcode(ValueType param, byte segment)
            {
                var key = 0;
                if (segment == 0x02 || segment == 0x03)
                    key = 1;
                else if (segment == 0x04 || segment == 0x05)
                    key = 2;
                key = key * 100 + (byte) param;
                return DbCodesForValueTypes[key];
            }
        }

        /// <summary>
        /// Addresses the meter by its number. HandShake sends it, and the single reply byte is kept
        /// as Value.
        /// </summary>
        public class SelectDevice : Command
        {
            private readonly int _id;

            public SelectDevice(int id)
            {
                _id = id;
            }

            public override string GetDescription()
            {
                return "Вибір пристрою";
            }

            public override byte[] ToRequestBytes()
            {
                // Splits the address into 7-bit groups and flags the first one with 0xC0, so
                // address 300 gives 0xC0 0x02 0x2C.
                return new byte[] { (byte)(0xC0 | (_id >> 14)), (byte)(0x7F & (_id >> 7)), (byte)(0x7F & _id) };
            }

            public override int ResponseLength()
            {
                return 1;
            }

            public override void SetData(byte[] data)
            {
                base.SetData(data);
                Value = data[0];
            }
        }

        /// <summary>
        /// Releases the meter. No reply is expected, so Read returns at once for this type.
        /// </summary>
        public class UnselectDevice : Command
        {
            public override string GetDescription()
            {
                return "Скасування вибору";
            }

            public override byte[] ToRequestBytes()
            {
                return new byte[] { 0xFF };
            }

            public override int ResponseLength()
            {
                return 0;
            }
        }

        /// <summary>
        /// Reads one instant value chosen by its ValueType. Date and Time replies are decoded as a
        /// packed-decimal date or time, and every other type as a meter float.
        /// </summary>
        public class CurrentParameters : Command
        {
            private ValueType _type { get; set; }

            public CurrentParameters(ValueType type)
            {
                _type = type;
            }

            public override string GetDescription()
            {
                return "Поточні параметри[" + _type + "]";
            }

            public override byte[] ToRequestBytes()
            {
                // The request is 0x80 plus the low four bits of the type number, so T1 (2) sends
                // 0x82 and P1 (14) sends 0x8E.
                return new byte[] { (byte)(((byte)_type & 0x0F) | 0x80) };
            }

            public override int ResponseLength()
            {
                return 4;
            }

            public override void SetData(byte[] data)
            {
                base.SetData(data);
                switch (_type)
                {
                    case ValueType.Time:
                        Value = GetTime(data, 0);
                        break;
                    case ValueType.Date:
                        Value = GetDate(data, 0);
                        break;
                    default:
                        Value = GetFloat(data, 0);
                        break;
                }
            }

            /// <summary>
            /// Produces one AddToData call with the timestamp dt, the value after ConvertUnit and
            /// the group-0 code from Param2DBcode, or nothing when dt is missing. The cast to float
            /// means Value must hold a float, so Date and Time commands are not passed here.
            /// </summary>
            public override string[] ToSql(int fider, DateTime? dt, object extParam)
            {
                if (!dt.HasValue)
                    return null;
                // WorkTime is divided by 3600 before it is stored, so 7200 becomes 2. Other types
                // pass through unchanged.
                object val = _type != ValueType.WorkTime ? Value : (float)Value / 3600;
                return
                    new[]
                    {
                        MainVar.MakeExecSQL("AddToData",
                            fider + ",'" + dt.Value.ToString(MainVar.cDTime) + "'," + ConvertUnit(_type, (float)val) + ", 1, 1, " 
                            + Param2DBcode(_type, 0)
                            + ", 7, 0, 255,0,0")
                    };
            }
        }

        /// <summary>
        /// Scales only dQh and dQd, rounding both to 5 decimals with midpoints away from zero. A
        /// dQh of 100 gives 100 × 0.000859845… = 0.08598, and a dQd of 1 gives 1000 × 0.000859845…
        /// = 0.85985. Every other type is returned unchanged.
        /// </summary>
        public static double ConvertUnit(ValueType _type, double val)
        {
            if (_type == ValueType.dQd)
            {
                return Math.Round(((val * 1000) * kWToGcal), 5, MidpointRounding.AwayFromZero);
                
            }
            else if (_type == ValueType.dQh)
            {
                return Math.Round((val * kWToGcal), 5, MidpointRounding.AwayFromZero);
            }

            return val;
        }

        /// <summary>
        /// Reads one 128-byte block of an archive segment, so Segment and Block must be set before
        /// it is sent. SetData splits the block into fixed-size records through ItemsInBlock and
        /// ParseValues. Value becomes a dictionary from record time to that record's values, and
        /// MinDate and MaxDate give the time range that ReadSegments uses to move between blocks.
        /// </summary>
        public abstract class SegmentCommand : Command
        {
            /// <summary>
            /// Segments 2 and 3 are hourly, 4 and 5 are daily, and 6 and 7 hold event records, as
            /// used by ParseValues, MinutesInBlock and ToSql.
            /// </summary>
            public byte Segment;
            public ushort Block;
            public DateTime MinDate { get; set; }
            public DateTime MaxDate { get; set; }

            public override int ResponseLength()
            {
                return 128;
            }

            /// <summary>
            /// Last block that ReadSegments may request in this segment. It is the current block
            /// when the block just read was only partly filled.
            /// </summary>
            public abstract ushort MaxBlock();
            public abstract int ItemsInBlock();
            public abstract KeyValuePair<DateTime, Dictionary<ValueType, float>> ParseValues(byte[] data, int offset);

            public override void SetData(byte[] data)
            {
                base.SetData(data);
                var result = new Dictionary<DateTime, Dictionary<ValueType, float>>();
                var count = ItemsInBlock();
                var step = 128 / count;
                // Records are step bytes apart: 128/4 = 32 bytes for Statistics archives, 128/2 =
                // 64 for StatisticsExt archives, and 128/16 = 8 for event records.
                for (var x = 0; x < count; ++x)
                {
                    // A record that starts with 0xFF is unfilled and parsing stops there, so any
                    // records after the first unfilled one are ignored.
                    if (data[x * step] == 255)
                        break;
                    var item = ParseValues(data, x*step);
                    // Add throws when two records have the same time. ParseValues adds each event
                    // record's offset as milliseconds, which keeps event keys distinct.
                    result.Add(item.Key, item.Value);
                }
                if (result.Count > 0)
                {
                    MinDate = result.Keys.Min();
                    MaxDate = result.Keys.Max();
                    Value = result;
                }
                else
                {
                    // An empty block leaves Value null and both dates at MinValue. ReadSegments
                    // takes the null Value as the end of the segment.
                    MinDate = DateTime.MinValue;
                    MaxDate = DateTime.MinValue;
                    Value = null;
                }
                    
            }

            /// <summary>
            /// Time span covered by one block, which ReadSegments uses to estimate how many blocks
            /// to skip. Four hourly records give 240 minutes, two give 120, and four daily records
            /// give 5760. Event segments return Int32.MaxValue, so the skip estimate is 0 and one
            /// block is still skipped.
            /// </summary>
            public int MinutesInBlock()
            {
                if (Segment == 0x02 || Segment == 0x03) // часове архівне зображення
                    return ItemsInBlock() * 60;
                else if (Segment == 0x04 || Segment == 0x05) // добове архівне зображення
                    return ItemsInBlock() * 60 * 24;
                return Int32.MaxValue;
            }
            /// <summary>
            /// Builds statements for every record at or after dt, using MinValue when dt is null,
            /// and returns null when the block was empty.
            /// </summary>
            public override string[] ToSql(int fider, DateTime? dt, object extParam)
            {
                if (Value == null)
                    return null;
                var dateFrom = dt ?? DateTime.MinValue;
                var values = Value as Dictionary<DateTime, Dictionary<ValueType, float>>;
                // Segments below 6 produce one GetQualityGrSQL call per value, with its code from
                // Param2DBcode. The flag argument is 1 for hourly values other than P and E, and 0
                // otherwise. Event segments instead produce one AddToLog call per record, with the
                // time to the millisecond and the event number.
                var result =
                    Segment < 0x06
                        ? values.Where(kvp => kvp.Key >= dateFrom)
                            .SelectMany(kvp => kvp.Value.Select(
                                v =>
                                    MainVar.GetQualityGrSQL(fider, kvp.Key, Param2DBcode(v.Key, Segment),
                                        ConvertUnit(v.Key, v.Value), (Segment <= 0x03 && v.Key != ValueType.P && v.Key != ValueType.E) ? (byte)1 : (byte)0,
                                        0, 0, 0))).ToList()
                        : values.Where(kvp => kvp.Key >= dateFrom)
                            .SelectMany(kvp=> kvp.Value.Select(v=>
                                MainVar.MakeExecSQL("AddToLog", fider + ", '"
                                                          + kvp.Key.ToString(MainVar.cDTimeMiSec) + "', " + v.Value))).ToList();
                // Hourly data also stores each P value a second time as dQh, scaled by
                // ConvertUnit.
                if (Segment <= 0x03) // часове архівне зображення
                {
                    result.AddRange(values.Where(kvp => kvp.Key >= dateFrom)
                        .SelectMany(kvp => kvp.Value.Where(v => v.Key == ValueType.P).Select(v =>
                            MainVar.GetQualityGrSQL(fider, kvp.Key, Param2DBcode(ValueType.dQh, Segment),
                                ConvertUnit(ValueType.dQh, v.Value),
                                1, 0, 0, 0))).ToList());
                }
                // Daily records add AddToData rows dated one day after the record: E scaled as
                // dQd, plus V1d and V2d, which only StatisticsExt records contain.
                if (Segment == 0x04 || Segment == 0x05) // добове архівне зображення
                {
                    result.AddRange(values.Where(kvp => kvp.Key >= dateFrom)
                        .SelectMany(kvp => kvp.Value.Where(v => v.Key == ValueType.E).Select(v =>
                            MainVar.MakeExecSQL("AddToData", fider + ",'" + kvp.Key.AddDays(1).ToString(MainVar.cDTime) + "',"
                                                            + ConvertUnit(ValueType.dQd, v.Value) + ",1,1," + Param2DBcode( ValueType.dQh, Segment)
                                                            +",8,0,255,0,0")).ToList()));

                    result.AddRange(values.Where(kvp => kvp.Key >= dateFrom)
                        .SelectMany(kvp => kvp.Value.Where(v => v.Key == ValueType.V1d).Select(v =>
                            MainVar.MakeExecSQL("AddToData", fider + ",'" + kvp.Key.AddDays(1).ToString(MainVar.cDTime) + "',"
                                                            + ConvertUnit(ValueType.V1d, v.Value) + ",1,1," + Param2DBcode(ValueType.V1h, Segment)
                                                            +",8,0,255,0,0")).ToList()));

                    result.AddRange(values.Where(kvp => kvp.Key >= dateFrom)
                        .SelectMany(kvp => kvp.Value.Where(v => v.Key == ValueType.V2d).Select(v =>
                            MainVar.MakeExecSQL("AddToData", fider + ",'" + kvp.Key.AddDays(1).ToString(MainVar.cDTime) + "',"
                                                            + ConvertUnit(ValueType.V2d, v.Value) + ",1,1," + Param2DBcode(ValueType.V2h, Segment)
                                                            +",8,0,255,0,0")).ToList()));
                }
                // When extParam is given, it is the list of ValueType columns from the meter
                // settings. Each listed value is stored with column number index+1 and the record
                // hour plus one, and E is first multiplied by 1000 and by kWToGcal. A record at
                // 13:00 with E in the second list position gives column 2 and hour value 14.
                if (extParam != null)
                {
                    var grColumns = (List<ValueType>) extParam;
                    result.AddRange(values.Where(kvp => kvp.Key >= dateFrom)
                        .SelectMany(kvp => kvp.Value.Where(x=> grColumns.Contains(x.Key)).Select(v =>
                            MainVar.MakeExecSQL("AddToData", fider + ",'" + kvp.Key.ToString(MainVar.cDTime) + "',"
                                                            + (v.Key == ValueType.E ? Math.Round((v.Value*1000)*kWToGcal, 5, MidpointRounding.AwayFromZero) : v.Value) + ", 1, 1, " + (grColumns.IndexOf(v.Key)+1)
                                                            +", 29, " + 0 +", 255, 100 , " + (kvp.Key.Hour+1))).ToList()));
                }
                return result.ToArray();
            }
        }

        //statistics data
        public class Statistics : SegmentCommand
        {
            public override string GetDescription()
            {
                return "Статистичні дані[S" + Segment + "B" + Block + "]";
            }

            /// <summary>
            /// Basic request: 0xA0 combined with the segment number, then the block as a single
            /// byte, so segment 2 block 5 sends 0xA2 0x05.
            /// </summary>
            public override byte[] ToRequestBytes()
            {
                return new[] { (byte)((byte)0xA0 | Segment), (byte)Block };
            }

            /// <summary>
            /// Archive blocks hold 4 records of 32 bytes, and event blocks hold 16 records of 8
            /// bytes.
            /// </summary>
            public override int ItemsInBlock()
            {
                return Segment >= 0x06 ? 16 : 4;
            }

            public override ushort MaxBlock()
            {
                // A partly filled block is the last one written, so its own number becomes the
                // limit. Otherwise the limit is 127.
                return Value != null && ((Dictionary<DateTime, Dictionary<ValueType, float>>)Value).Count != ItemsInBlock() ? Block : (ushort)127;
            }

            /// <summary>
            /// Each archive record starts with a packed-decimal date in its first four bytes.
            /// Hourly records add the time in the next four bytes, and daily records have no time.
            /// Floats follow at 4-byte steps from offset 8, and daily records also carry E at
            /// offset 4.
            /// </summary>
            public override KeyValuePair<DateTime, Dictionary<ValueType, float>> ParseValues(byte[] data, int offset)
            {
                switch (Segment)
                {
                    case 0x02:
                    case 0x03:
                        return new KeyValuePair<DateTime, Dictionary<ValueType, float>>((GetDate(data, offset) + GetTime(data, offset + 4)), new Dictionary<ValueType, float>
                        {
                            {ValueType.V1h, GetFloat(data, offset + 8)},
                            {ValueType.V2h, GetFloat(data, offset + 12)},
                            {ValueType.T1, GetFloat(data, offset + 16)},
                            {ValueType.T2, GetFloat(data, offset + 20)},
                            {ValueType.T3, GetFloat(data, offset + 24)},
                            {ValueType.P, GetFloat(data, offset + 28)}
                        });
                    case 0x04:
                    case 0x05:
                        return new KeyValuePair<DateTime, Dictionary<ValueType, float>>((GetDate(data, offset)), new Dictionary<ValueType, float>
                        {
                            {ValueType.E, GetFloat(data, offset + 4)},
                            {ValueType.V1h, GetFloat(data, offset + 8)},
                            {ValueType.V2h, GetFloat(data, offset + 12)},
                            {ValueType.T1, GetFloat(data, offset + 16)},
                            {ValueType.T2, GetFloat(data, offset + 20)},
                            {ValueType.T3, GetFloat(data, offset + 24)},
                            {ValueType.P, GetFloat(data, offset + 28)}
                        });
                    case 0x06:
                    // The event code is the first record byte. Its low seven bits are read as
                    // packed decimal, and 128 is added when the top bit is set, so 0x95 gives 15 +
                    // 128 = 143.
                    case 0x07: //event records
                        // The record's byte offset is added to the timestamp as milliseconds (0,
                        // 8, … 120), so records with the same time still get distinct keys.
                        return new KeyValuePair<DateTime, Dictionary<ValueType, float>>((GetDate(data, offset) + GetTime(data, offset + 4) + new TimeSpan(0, 0, 0, 0, offset)), new Dictionary<ValueType, float>
                        {
                            {ValueType.Event, (float)(((byte)int.Parse((data[offset] & 0x7F).ToString("x2"))) + ((data[offset] >> 7)>0 ? 128:0))},
                        });
                    default:
                        // Any other segment number, such as 0 or 8, ends the read with an
                        // exception.
                        throw new Exception("Unknown segment!");
                }
            }
        }

        /// <summary>
        /// Extended statistics: archive records are 64 bytes long and block numbers have 9 bits.
        /// </summary>
        public class StatisticsExt : SegmentCommand
        {
            public override string GetDescription()
            {
                return "Розширені статистичні дані[S" + Segment + "B" + Block + "]";
            }

            public override byte[] ToRequestBytes()
            {
                // The request is 0xB7, then 0x40 with the segment in bits 3-5 and block bits 6-8,
                // then block bits 0-5. Segment 2, block 100 gives 0xB7 0x51 0x24.
                return new[] { (byte)0xB7, (byte)((byte)0x40 | (Segment << 3) | ((Block >> 6) & 0x07) ), (byte)(Block & 0x3F)};
            }

            public override int ItemsInBlock()
            {
                // Archive blocks hold 2 records of 64 bytes, and event blocks hold 16 records of 8
                // bytes.
                return Segment >= 0x06 ? 16 : 2;
            }

            public override ushort MaxBlock()
            {
                // Same rule as Statistics.MaxBlock, with an upper limit of 0x1FF, the largest
                // 9-bit block number.
                return Value != null && ((Dictionary<DateTime, Dictionary<ValueType, float>>)Value).Count != ItemsInBlock() ? Block : (ushort)0x1FF;
            }

            /// <summary>
            /// Records keep the Statistics layout up to offset 28 and add more floats. Both kinds
            /// add P1 and P2 at 32 and 36 and WorkTime at 56. Daily records also add V1d and V2d at
            /// 40 and 44, and hourly records add E at 60.
            /// </summary>
            public override KeyValuePair<DateTime, Dictionary<ValueType, float>> ParseValues(byte[] data, int offset)
            {
                switch (Segment)
                {
                    case 0x02:
                    case 0x03:
                        return new KeyValuePair<DateTime, Dictionary<ValueType, float>>((GetDate(data, offset) + GetTime(data, offset + 4)), new Dictionary<ValueType, float>
                        {
                            {ValueType.V1h, GetFloat(data, offset + 8)},
                            {ValueType.V2h, GetFloat(data, offset + 12)},
                            {ValueType.T1, GetFloat(data, offset + 16)},
                            {ValueType.T2, GetFloat(data, offset + 20)},
                            {ValueType.T3, GetFloat(data, offset + 24)},
                            {ValueType.P, GetFloat(data, offset + 28)},
                            {ValueType.P1, GetFloat(data, offset + 32)},
                            {ValueType.P2, GetFloat(data, offset + 36)},
                            {ValueType.WorkTime, GetFloat(data, offset + 56)},
							{ValueType.E, GetFloat(data, offset + 60)},
                        });
                    case 0x04:
                    case 0x05:
                        return
                            new KeyValuePair<DateTime, Dictionary<ValueType, float>>((GetDate(data, offset)),
                                new Dictionary<ValueType, float>
                                {
                                    {ValueType.E, GetFloat(data, offset + 4)},
                                    {ValueType.T1, GetFloat(data, offset + 16)},
                                    {ValueType.T2, GetFloat(data, offset + 20)},
                                    {ValueType.T3, GetFloat(data, offset + 24)},
                                    {ValueType.P, GetFloat(data, offset + 28)},
                                    {ValueType.P1, GetFloat(data, offset + 32)},
                                    {ValueType.P2, GetFloat(data, offset + 36)},
                                    {ValueType.V1d, GetFloat(data, offset + 40)},
                                    {ValueType.V2d, GetFloat(data, offset + 44)},
                                    {ValueType.WorkTime, GetFloat(data, offset + 56)},
                                }
                            );
                    case 0x06:
                    case 0x07: //event records
                        // Event records are decoded exactly as in Statistics.ParseValues.
                        return
                            new KeyValuePair<DateTime, Dictionary<ValueType, float>>(
                                (GetDate(data, offset) + GetTime(data, offset + 4) +
                                 new TimeSpan(0, 0, 0, 0, offset)),
                                new Dictionary<ValueType, float>
                                {
                                {
                                    ValueType.Event,
                                    (float)
                                        (((byte) int.Parse((data[offset] & 0x7F).ToString("x2"))) +
                                         ((data[offset]>>7) > 0 ? 128:0))
                                }
                                });
                    default:
                        throw new Exception("Unknown segment!");
                }
            }
        }
		
		/// <summary>
		/// The numbers serve three roles: CurrentParameters sends their low four bits, Param2DBcode
		/// adds them to the group key, and ASWEGA_GR_COLUMNS lists them as integers. 13 is unused
		/// and Event is 255.
		/// </summary>
		public enum ValueType : int {
            V1h = 0, V2h, T1, T2, T3, dT, P, E, V1d, V2d, Time, Date, WorkTime, P1 = 14, P2, dQh, dQd, Event = 255
        }
        #endregion Датаграмма
        #region Local Var
        /// <summary>
        /// Receive buffer shared by all replies. Its 255 bytes cover the 128-byte blocks, and each
        /// SetData decodes it before the next read overwrites it.
        /// </summary>
        private readonly byte[] _localBuf = new byte[255];
        /// <summary>
        /// Built once from the meter address and sent again on each handshake attempt.
        /// </summary>
        private readonly Sa9x.Command _selectCommand;
        /// <summary>
        /// Extra profile columns from ASWEGA_GR_COLUMNS, passed to SegmentCommand.ToSql as
        /// extParam. It is null when the setting is missing or empty.
        /// </summary>
        private readonly List<Sa9x.ValueType> _grColumns;
        /// <summary>
        /// When set, archive reads start from the first block instead of skipping ahead to the last
        /// stored time.
        /// </summary>
        private readonly bool _readAllInSegment;
        /// <summary>
        /// Statistics or StatisticsExt, chosen by ASWEGA_STATISTIC and created by ReadSegments
        /// through Activator.CreateInstance.
        /// </summary>
        private readonly Type _statisticType;
        #endregion Local Var
        #region Связь
        /// <summary>
        /// Takes the address from CallNum, or from Nmeter when CallNum is empty. int.Parse throws
        /// when the chosen value is not a number.
        /// </summary>
        public Sa9x(IDataReader myRead, Connect con)
            : base(myRead, con)
        {
            var callNum = myRead["CallNum"].ToString();
            var id = int.Parse(!string.IsNullOrEmpty(callNum) ? callNum : Nmeter);
            _selectCommand = new SelectDevice(id);
            if (MeterParam.ContainsKey("ASWEGA_GR_COLUMNS") && !string.IsNullOrEmpty(MeterParam["ASWEGA_GR_COLUMNS"].ToString()))
            {
                // The setting is a comma-separated list of ValueType numbers, such as "2,3,7" for
                // T1, T2 and E. An entry that is not an integer makes the constructor throw.
                _grColumns =
                    new List<ValueType>(MeterParam["ASWEGA_GR_COLUMNS"].ToString().Split(new[] {','}).Select(x=>(ValueType)Int32.Parse(x)));
            }
            else _grColumns = null;
            _readAllInSegment = MeterParam.ContainsKey("ASWEGA_READALL") && MeterParam["ASWEGA_READALL"].ToString() == "1";
	        // Any value other than "0" selects extended statistics, and a missing key selects the
	        // basic form.
	        _statisticType = MeterParam.ContainsKey("ASWEGA_STATISTIC") && MeterParam["ASWEGA_STATISTIC"].ToString() != "0"
								? typeof(StatisticsExt)
								: typeof(Statistics);
			// Even parity is set only when the port is a SerialPort2. Other port types are left as
			// they are.
			var seport = comPort as SerialPort2;
			if (seport != null)
			{
			    seport.sp.Parity = Parity.Even;
			}
        }
        /// <summary>
        /// Reads exactly the reply length into the shared buffer and decodes it. UnselectDevice has
        /// no reply and counts as read. Any exception, from the port or from decoding, is logged
        /// and reported as false.
        /// </summary>
        private bool Read(Command command)
        {
            try
            {
                if (command is UnselectDevice) return true;

                comPort.Read(ReadTimeout, _localBuf, command.ResponseLength(), useDump);
                command.SetData(_localBuf);
                if (useDump)
                    WWErrors.ToConsole("Отримано команду. " + command, this);
                return true;
            }
            catch (Exception e)
            {
                WWErrors.ToConsole("Помилка читання", e);
            }
            return false;
        }

        /// <summary>
        /// Succeeds only when the port reports that all request bytes were written.
        /// </summary>
        private bool Write(Command command)
        {
            if (useDump)
                WWErrors.ToConsole("Запит команди. " + command, this);
            var buffer = command.ToRequestBytes();
            return comPort.Write(buffer, 0, buffer.Length) == buffer.Length;
        }

        /// <summary>
        /// Sends each command and reads its reply in turn. All stops at the first failure, so later
        /// commands are not sent and their Value stays unset. The loop makes a single attempt.
        /// </summary>
        private bool SendCommands(params Command[] commands)
        {
            for (var i = 0; i < 1; i++)
                if (commands.All(command => Write(command) && Read(command)))
                    return true;
            return false;
        }
        #endregion Связь

        #region Методы Общие
        /// <summary>
        /// Retries selection up to repeat times, clearing input before each try, until a select
        /// reply arrives. Nothing is sent when handshake is already set.
        /// </summary>
        public override void HandShake(int repeat)
        {
            while (!handshake && repeat-- > 0)
            {
                ClearInputDataExt(true, true);
                handshake = SendCommands(_selectCommand);
            }
        }

        /// <summary>
        /// Unselects the meter before closing the port, without checking the result.
        /// </summary>
        public override void Close()
        {
            SendCommands(new UnselectDevice());
            base.Close();
        }
        /// <summary>
        /// Both requests go in one SendCommands call, and the clock reading is the date plus the
        /// time of day. A failed read throws with the resource message.
        /// </summary>
        public override DateTime GetTime()
        {
            WWErrors.ToConsole("Читання часу з лічильника", this);
            var commands = new Command[]
            {
                new CurrentParameters(ValueType.Date),
                new CurrentParameters(ValueType.Time)
            };
            if (SendCommands(commands))
                return (DateTime)commands[0].Value + (TimeSpan)commands[1].Value;
            throw new Exception(CommonResource.cReadDateTimeError);
        }

        /// <summary>
        /// The meter clock is never written; the method only logs a message.
        /// </summary>
        public override void SetTime(DateTime newTime)
        {
            WWErrors.ToConsole("Встановлення часу не підтримується!", this);
        }
        #endregion Методы Общие

        #region Методы 01.
        /// <summary>
        /// Reads eleven current values in one exchange and stores each with the time from
        /// GetTimeSmart. If any read fails, nothing is stored.
        /// </summary>
        public override void LoadCurrent()
        {
            WWErrors.ToConsole("Читання миттєвих значень лічильника", this);
            var commands = new Command[]
            {
                new CurrentParameters(ValueType.T1),
                new CurrentParameters(ValueType.T2),
                new CurrentParameters(ValueType.T3),
                new CurrentParameters(ValueType.dT),
                new CurrentParameters(ValueType.P),
                new CurrentParameters(ValueType.E),
                new CurrentParameters(ValueType.V1d),
                new CurrentParameters(ValueType.V2d),
                new CurrentParameters(ValueType.WorkTime),
                new CurrentParameters(ValueType.P1),
                new CurrentParameters(ValueType.P2),
            };
            if (SendCommands(commands))
            {
                var dt = GetTimeSmart();
                queryResult = commands.SelectMany(c => c.ToSql(idFider, dt, null)).ToArray();
                ExecSqls();
            }
            else WWErrors.ToConsole("Помилка читання миттєвих значень", this);
        }
        #endregion Методы 01.

        #region Методы 04.
        /// <summary>
        /// Walks the hourly archive (segments 2 and 3) forward from the last stored profile point
        /// in windows. Each window ends at the next midnight, or at the current time when that is
        /// less than a day away or ASWEGA_READALL is set. A last point at 10:00 two days ago gives
        /// windows to the next midnight, to the following midnight and then to now. The loop stops
        /// once less than 60 minutes remain.
        /// </summary>
        public override void LoadProfileData()
        {
            var dtLastGr = GetLastPointProfilV2(idDevice, PortID);
			WWErrors.ToConsole("Читання графіка з " + dtLastGr, this);
            if (GetTimeSmart() - dtLastGr < new TimeSpan(0, 60, 0))
            {
                WWErrors.ToConsole("Читання не потрібно", this);
                return;
            }
			while (GetTimeSmart() - dtLastGr > new TimeSpan(0, 60, 0))
			{
				var to = _readAllInSegment || dtLastGr.AddDays(1) > GetTimeSmart() ? GetTimeSmart() : dtLastGr.AddDays(1).Date;
                WWErrors.ToConsole("Запит даних з " + dtLastGr + " по " + to, this);
				var readCommands = ReadSegments(_statisticType, 2, _readAllInSegment ? DateTime.MinValue : dtLastGr, to);
				// Only records at or after the window start become SQL, and the extra columns are
				// included.
				queryResult = readCommands.Values.SelectMany(x => x.ToSql(idFider, dtLastGr, _grColumns)).ToArray();
				// GetGrOK is set only when a window produced statements.
				if (queryResult.Length > 0)
				{
					ExecSqls();
					GetGrOK = true;
				}
				dtLastGr = to;
			}
        }
        #endregion Методы 04.

        #region Методы 05.
        /// <summary>
        /// Reads daily segments 4 and 5 from the last stored daily value up to today. Nothing is
        /// read when that value is already today or later, and GetAuOK is set even when no rows
        /// result.
        /// </summary>
        public override void LoadArchiveData()
        {
            var dtLastDayStat = GetLastDataQualityParam(idDevice, PortID, 5);
            WWErrors.ToConsole("Читання подобового графіку з " + dtLastDayStat, this);
            if (dtLastDayStat >= DateTime.Today)
            {
                WWErrors.ToConsole("Читання не потрібно", this);
                return;
            }
            var readCommands = ReadSegments(_statisticType, 4, _readAllInSegment ? DateTime.MinValue : dtLastDayStat, DateTime.Today);
            queryResult =
                readCommands.Values.SelectMany(x => x.ToSql(idFider, dtLastDayStat, null)).ToArray();
            ExecSqls();
            GetAuOK = true;
        }
        #endregion Методы 05.

        #region Методы 06.
        public override void LoadLogEventData()
        {
            var dtLastLog = GetLastDataJurnal(idDevice, PortID);
            WWErrors.ToConsole("Читання журналу подій з " + dtLastLog, this);
            // Event records are always read with the basic Statistics command, from segments 6 and
            // 7 up to the current time, whatever ASWEGA_STATISTIC says.
            var readCommands = ReadSegments(typeof(Statistics), 6, _readAllInSegment ? DateTime.MinValue : dtLastLog, DateTime.Now);
            queryResult =
                readCommands.Values.SelectMany(x => x.ToSql(idFider, dtLastLog, null)).ToArray();
            ExecSqls();
        }
        #endregion Методы 06.
        #region Методы 08.,
        /// <summary>
        /// Energy parameters are not read for this meter; the override returns without doing
        /// anything.
        /// </summary>
        public override void LoadEnergyParam()
        {
           return;
        }
        
        #endregion Методы 08.,
        /// <summary>
        /// Reads blocks of startSegment and the segment after it, keyed by each block's earliest
        /// record time. It stops when a block reaches dtTo or both segments run out. A failed
        /// exchange throws, and a commandType that is not a SegmentCommand gives an empty result.
        /// </summary>
        public Dictionary<DateTime, SegmentCommand> ReadSegments(Type commandType, byte startSegment, DateTime dtFrom, DateTime dtTo)
        {
            var result = new Dictionary<DateTime, SegmentCommand>();
            byte segment = startSegment;
            // Archive segments start at block 0, and event segments start at block 2. The second
            // segment is always entered at block 0.
            ushort block = (byte)(startSegment < 6 ? 0 : 2);
            while (segment < (startSegment + 2))
            {
                var command = Activator.CreateInstance(commandType) as SegmentCommand;
                if (command == null)
                    break;
                command.Segment = segment;
                command.Block = block;
                if (!SendCommands(command))
                {
                    throw new Exception("Помилка читання блоку!");
                }
                // An empty block ends the current segment. The next segment is read from block 0.
                if (command.Value == null)
                {
                    block = 0;
                    segment++;
                    continue;
                }
                if (command.MinDate < dtFrom && command.MaxDate < dtFrom)
                {
                    // A block lying wholly before dtFrom is not kept. The skip is the gap in
                    // minutes divided by the block span, and at least 1. With basic hourly blocks
                    // of 240 minutes, a block starting 2880 minutes before dtFrom moves the block
                    // number on by 12.
                    block = (ushort) (block + Math.Max((ushort) (((dtFrom - command.MinDate).TotalMinutes)/command.MinutesInBlock()), (ushort)1));
                }
                else
                {
                    result.Add(command.MinDate, command);
                    block++;
                }
                // Reaching dtTo ends the whole read, even in the first segment. The block that
                // reached it has already been kept unless it lay before dtFrom.
                if (command.MaxDate >= dtTo)
                {
                    break;
                }
                // Past the last block, reading moves on to the next segment at block 0.
                if (block > command.MaxBlock())
                {
                    block = 0;
                    segment++;
                }
            }
            return result;
        }
    }
}
