/*
 * Builds the list of data channels for a metering point, either from rows returned by a channels
 * query or from a bitmask of enabled channels. The first LoadChannels overload queries the
 * database through dm itself, while the second takes an open reader and a mask from the caller;
 * both hand row parsing to the reader-only overload. Bits 1, 2, 4 and 8 of the mask map to
 * channels 1 to 4. If anything throws, both outer overloads fall back to all four channels with
 * only dr set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace ARM
{
    public class MeterChannel
    {
        /// <summary>
        /// Канал данных (1-4)
        /// </summary>
        public Int32 dr;
        /// <summary>
        /// Ссылка на таблицу параметров паспорта точки учета
        /// </summary>
        public Int32 id;
        /// <summary>
        /// Имя параметра из паспорта точки учета
        /// </summary>
        public string name;
        /// <summary>
        /// интервал интегрирования
        /// </summary>
        public Int32 integration;
        /// <summary>
        /// Размерность интегрирования
        /// </summary>
        public Int32 unit;
        /// <summary>
        /// Умножать на коэффициент трансформации
        /// </summary>
        public Int32 useKoef;

        /// <summary>
        /// Загрузить список каналов
        /// </summary>
        public static List<MeterChannel> LoadChannels(DM dm, Int32 idFider)
        {
            List<MeterChannel> res;
            try
            {
                // The flag picks the source: channel rows from the channels_get function, or the
                // drMeter mask stored for the meter in t_schet.
                if (MainVar.UseNewChannels)
                {
                    IDataReader reader = dm.Select(string.Format("select * from {0}channels_get({1})", MainVar.FuncPrefix, idFider), false);
                    // The reader is closed whether parsing succeeds or throws.
                    try
                    {
                        res = LoadChannels(reader);
                    }
                    finally
                    {
                        reader.Close();
                    }
                }
                else
                {
                    res = new List<MeterChannel>();
                    // The feeder id is first resolved to a meter id by fgetidschet. For example,
                    // drMeter 5 (binary 0101) gives channels 1 and 3.
                    Int32 drMeter = dm.GetNumberNE("select drMeter from t_schet where idschet={0}fgetidschet({1}, null)", MainVar.FuncPrefix, idFider);
                    if ((drMeter & 1) > 0)
                        res.Add(new MeterChannel { dr = 1 });
                    if ((drMeter & 2) > 0)
                        res.Add(new MeterChannel { dr = 2 });
                    if ((drMeter & 4) > 0)
                        res.Add(new MeterChannel { dr = 3 });
                    if ((drMeter & 8) > 0)
                        res.Add(new MeterChannel { dr = 4 });
                }
            }
            catch
            {
                // A failure anywhere, including a parse error partway through the rows, discards
                // any partial list in favour of the four default channels.
                res = new List<MeterChannel>();
                for (Int32 ch = 1; ch <= 4; ch++)
                    res.Add(new MeterChannel { dr = ch});
            }
            return res;
        }
        /// <summary>
        /// The reader is not closed here, so the caller keeps ownership of it.
        /// </summary>
        public static List<MeterChannel> LoadChannels(bool useChannels, IDataReader reader, Int32 drMeter)
        {
            List<MeterChannel> res;
            try
            {
                if (useChannels)
                    res = LoadChannels(reader);
                else
                {
                    res = new List<MeterChannel>();
                    if ((drMeter & 1) > 0)
                        res.Add(new MeterChannel { dr = 1 });
                    if ((drMeter & 2) > 0)
                        res.Add(new MeterChannel { dr = 2 });
                    if ((drMeter & 4) > 0)
                        res.Add(new MeterChannel { dr = 3 });
                    if ((drMeter & 8) > 0)
                        res.Add(new MeterChannel { dr = 4 });
                }
            }
            catch
            {
                res = new List<MeterChannel>();
                for (Int32 ch = 1; ch <= 4; ch++)
                    res.Add(new MeterChannel { dr = ch });
            }
            return res;
        }
        /// <summary>
        /// Reads every remaining row and skips those whose dr is zero or negative. The column
        /// paramref becomes id and cname becomes name. int.Parse throws on a database null, because
        /// DBNull converts to an empty string, and the outer overloads catch that.
        /// </summary>
        public static List<MeterChannel> LoadChannels(IDataReader reader)
        {
            List<MeterChannel> l = new List<MeterChannel>();
            while (reader.Read())
                if (int.Parse(reader["dr"].ToString()) > 0)
                {
                    MeterChannel m = new MeterChannel
                    {
                        dr = int.Parse(reader["dr"].ToString()),
                        id = int.Parse(reader["paramref"].ToString()),
                        name = reader["cname"].ToString(),
                        integration = int.Parse(reader["integration"].ToString()),
                        unit = int.Parse(reader["unit"].ToString()),
                        useKoef = int.Parse(reader["usekoef"].ToString()),
                    };
                    l.Add(m);
                }
            return l;
        }
    }
}
