/*
 * Polls a meter over a framed binary protocol and stores daily records for the meters linked to
 * idFider. HandShake waits for a frame the device sends on its own, takes the meter serial from
 * it, replies with command 1 and then fills Channels from the database. SendCommand builds each
 * request as a 22-byte header followed by the payload. ReadData receives a reply by reading a
 * 10-byte header whose length field decides how many more bytes to read. LoadArchiveData uses the
 * Channels filled during HandShake, so HandShake must run first, and queues AddToData calls for
 * every missing day up to and including today.
 */
using ARM.Properties;
using System;
using System.Collections;
using System.Data;
using System.Linq;

namespace ARM
{
    /// <summary>
    /// Реализация протокола счетчика MTX_RT6L-D-1PR1-8-XU-T7
    /// </summary>
    public class MTX_RT6L : MeterDevice
    {
        /// <summary>
        /// Описывает канал опроса счетчика
        /// </summary>
        private class Channel
        {
            /// <summary>
            /// One row of the channel query: the linked idSlave, the meter's idSchet, and the
            /// polling settings read from that meter's record.
            /// </summary>
            public int idSlaveFider;
            public int idSlaveMeter;
            public ulong serial;
            /// <summary>
            /// Bit mask of the four register indexes written by LoadArchiveData, where bit 0
            /// enables index 1 and bit 3 enables index 4. A stored 0 is replaced by 15, which
            /// enables all four.
            /// </summary>
            public int drMeter;
            /// <summary>
            /// Zero when the database value is empty; HandShake reports such meters as not found
            /// and every later loop skips them.
            /// </summary>
            public int channel;
            public uint callNum;
            public bool needAU;
        }

        /// <summary>
        /// Replaced with a new list on each loadChannels call, so it is empty rather than null
        /// whenever loading fails.
        /// </summary>
        private ArrayList Channels;

        /// <summary>
        /// Генерирует номер кадра коммуникации начиная с 1
        /// </summary>
        private ushort FrameID => frameID++ == 0 ? frameID = 1 : frameID;

        /// <summary>
        /// Four bytes copied unchanged to the start of every request built by SendCommand.
        /// </summary>
        private readonly byte[] FramePrefix = new byte[] { 0x5A, 0xEE, 0xFF, 0xA5 };
        /// <summary>
        /// Copied into request bytes 14–17 by SendCommand; nothing in this class writes to it.
        /// </summary>
        private readonly byte[] SequenceRec = new byte[4];
        private ushort frameID = 14;

        public MTX_RT6L(IDataReader myRead, Connect con) : base(myRead, con)
        {
            // An empty CallNum or passw column falls back to call number "1" and a default
            // password before polling starts.
            if (myRead["CallNum"].ToString() == "")
                nCall = "1";

            if (myRead["passw"].ToString() == "")
                password = "222222";
        }

        #region Инициализация устройства

        /// <summary>
        /// Загружает список каналов
        /// </summary>
        private void loadChannels()
        {
            // The list is created before the query runs, so callers can read Channels.Count even
            // after an exception.
            Channels = new ArrayList();

            try
            {
                // Links every current meter (dt_end is null) under idMaster = idFider to its
                // command group. The three left joins default needAU, needGR and needSOB to 1 when
                // no per-port override row exists for PortID.
                string q = "select l.*, m.serial, m.idSchet, m.callnum, m.drmeter, m.passw, gr.value as periodgr, " +
                    "coalesce(p1.active, 1) as needAU, coalesce(p2.active, 1) as needGR, coalesce(p3.active, 1) as needSOB from t_FiderLink l, sp_grcom gr, " +
                    "t_schet m left join t_schetextparam p1 on m.idschet=p1.idschet and p1.idtable=1 and p1.idport= " + PortID.ToString() +
                    " left join t_schetextparam p2 on m.idschet=p2.idschet and p2.idtable=2 and p2.idport= " + PortID.ToString() +
                    " left join t_schetextparam p3 on m.idschet=p3.idschet and p3.idtable=3 and p3.idport= " + PortID.ToString() +
                    " where l.idSlave=m.idFiders and m.dt_end is null and m.idgrcom=gr.idgrcom and " +
                    $"l.idMaster={idFider}";

                // When specific sub-devices were requested, only links whose slave belongs to one
                // of those meters are kept.
                if (SubDevices != null && SubDevices.Count > 0)
                {
                    q += " and l.idslave in (select idfiders from t_schet where idschet in (" + SubDevicesString + "))";
                }

                // Sorting by channel fixes the order in which HandShake logs the meters and
                // LoadArchiveData polls them.
                q += " order by channel";

                if (useDump)
                    WWErrors.ToConsole("Формирование списка счетчиков" +
                        (SubDevices != null && SubDevices.Count > 0 ? " (" + SubDevicesString + ")" : ""), this);

                IDataReader r = null;
                // The shared connection is reopened, or reused, before the reader runs against it.
                DBToolKit.sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);

                try
                {
                    r = SQLQuery.Select(q, DBToolKit.sqlConn, true);

                    while (r.Read())
                    {
                        // drmeter "0" becomes 15, and an empty channel or callnum becomes 0. Any
                        // other non-numeric value, including in idSlave, idSchet or serial, throws
                        // and ends the whole load.
                        Channel ch = new Channel()
                        {
                            idSlaveFider = int.Parse(r["idSlave"].ToString()),
                            idSlaveMeter = int.Parse(r["idSchet"].ToString()),

                            serial = ulong.Parse(r["serial"].ToString()),
                            drMeter = r["drmeter"].ToString() == "0" ? 15 : int.Parse(r["drmeter"].ToString()),
                            channel = r["channel"].ToString() == "" ? 0 : int.Parse(r["channel"].ToString()),
                            callNum = r["callnum"].ToString() == "" ? 0 : uint.Parse(r["callnum"].ToString()),
                            needAU = r["needAU"].ToString() == "1"
                        };

                        Channels.Add(ch);
                    }

                    r.Close();

                }
                finally
                {
                    // The reader is closed here as well if Read or a parse throws partway through
                    // the rows.
                    if (r != null && !r.IsClosed)
                    {
                        r.Close();
                    }
                }

                if (useDump)
                    WWErrors.ToConsole("Выбрано счетчиков " + Channels.Count.ToString(), this);

                // Finding no meters is raised as an exception only to reach the log in the catch
                // below; callers see an empty list, not an error.
                if (Channels.Count == 0)
                    throw new Exception("Не найдены счетчики для опроса");
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so HandShake learns of a failure only
                // through Channels.Count.
                WWErrors.ToConsole("Ошибка формирования списка счетчиков!", ex);
            }
        }

        #endregion

        #region Вспомогательные

        /// <summary>
        /// Отправляет команду и читает ответ
        /// </summary>
        /// <param name="cmd">Код команды</param>
        /// <param name="lastCmd">Код предыдущей команды</param>
        /// <param name="data">Данные команды</param>
        /// <param name="answer">Принятые данные</param>
        /// <param name="len">Длина принятых данных (включая заголовки)</param>
        /// <param name="needRead">Нужно ли читать ответ устройства</param>
        /// <returns>TRUE в случае успешного завершения операции</returns>
        private bool SendCommand(uint cmd, uint lastCmd, byte[] data, ref byte[] answer, ref int len, bool needRead)
        {
            try
            {
                // The request is the 22-byte header plus the payload. For example, an 8-byte
                // payload gives a 30-byte request.
                byte[] req = new byte[data.Length + 6 + 16];

                Array.Copy(FramePrefix, 0, req, 0, FramePrefix.Length);

                // Bytes 5–7 stay zero, so the frame number field is always sent as zero.
                req[4] = 0x01;        // Protocol code
                req[5] = 0x00;        // Frame ID
                req[6] = 0x00;
                req[7] = 0x00;

                // The total length counts the header as well. The 8-byte payload above gives 30,
                // written low byte first as 0x1E, 0x00 in bytes 8–9.
                ushort full_length = (ushort)(data.Length + 22);

                req[8] = (byte)(full_length & 0xFF);
                req[9] = (byte)(full_length >> 8);

                // The command code goes into bytes 10–13, lowest byte first. ReadData replies
                // carry their own command code at the same offset, which HandShake reads back.
                req[10] = (byte)(cmd & 0xFF);
                req[11] = (byte)((cmd >> 8) & 0xFF);
                req[12] = (byte)((cmd >> 16) & 0xFF);
                req[13] = (byte)((cmd >> 24) & 0xFF);

                Array.Copy(SequenceRec, 0, req, 14, SequenceRec.Length);

                // The code of the preceding command goes into bytes 18–21, also lowest byte first.
                // HandShake passes 2 here, the code of the frame it has just received.
                req[18] = (byte)(lastCmd & 0xFF);
                req[19] = (byte)((lastCmd >> 8) & 0xFF);
                req[20] = (byte)((lastCmd >> 16) & 0xFF);
                req[21] = (byte)((lastCmd >> 24) & 0xFF);

                Array.Copy(data, 0, req, 22, data.Length);

                if (useDump)
                    WWErrors.ToConsole("S-> " + BitConverter.ToString(req, 0, req.Length));

                // The write happens even when needRead is false; in that case the method reports
                // success without waiting for any reply.
                comPort.Write(false, WriteTimeout, DelayHD, req);

                if (needRead)
                {
                    // Success means only that some bytes arrived; the caller must check the
                    // contents of answer itself.
                    len = ReadData(ref answer);

                    return len > 0;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                // Any write or read failure is logged and reported as false, so callers never see
                // an exception from this method.
                WWErrors.ToConsole(CommonResource.logRequestNoData, e);
                return false;
            }
        }

        /// <summary>
        /// Читает кадр данных от счетчика: заголовок и тело, длина которого берется из заголовка
        /// </summary>
        /// <param name="buffer">Принимающий массив</param>
        /// <returns>Длина принятых данных, 0 - если счетчик не ответил</returns>
        private int ReadData(ref byte[] buffer)
        {
            try
            {
                // Bytes 8–9 of the received header hold the total frame length including these 10
                // bytes, the same layout SendCommand uses for requests.
                byte[] header = new byte[10];
                comPort.Read(ReadTimeout, header, header.Length);

                // The body length is the header's total minus 10. A total of 30 reads 20 more
                // bytes; a total below 10 gives a negative array size, which throws and leads to a
                // return of 0.
                byte[] data = new byte[BitConverter.ToUInt16(header, 8) - 10];
                comPort.Read(ReadTimeout, data, data.Length);

                // The caller receives header and body joined, so offsets in the answer match
                // offsets in the frame.
                buffer = new byte[header.Length + data.Length];

                Array.Copy(header, buffer, header.Length);
                Array.Copy(data, 0, buffer, header.Length, data.Length);
            }
            catch (Exception e)
            {
                WWErrors.ToConsole(CommonResource.logRequestNoData, e);
                return 0;
            }

            // The returned value equals buffer.Length, which is always at least 10 on success.
            return buffer.Length;
        }
        #endregion

        #region Обмен с устройством

        /// <summary>
        /// Выполняет рукопожатие с прибором
        /// </summary>
        /// <param name="repeat">Количество повторов рукопожатия с последующим выбросом исключения</param>
        public override void HandShake(int repeat)
        {
            // handshake is set to true only at the very end, so every early return or exception
            // leaves it false.
            handshake = false;

            try
            {
                byte[] answer = null;
                // Nothing is sent first: the device is expected to start the exchange, and the
                // first frame it sends is read here.
                int Len = ReadData(ref answer);

                if (Len == 0)
                    throw new Exception();

                // A received command code other than 2 ends the handshake quietly, without logging
                // and without loading channels.
                uint resp = BitConverter.ToUInt32(answer, 10);

                if (resp != 0x0000_0002)
                    return;

                // The serial is assembled from the three bytes at offsets 27–29, most significant
                // first.
                MeterSerial = (ulong)((answer[27] << 16) + (answer[28] << 8) + answer[29]);
                WWErrors.ToConsole(CommonResource.logMeterSerial + MeterSerial.ToString(), this);

                byte[] request = new byte[] { 0x01, 0x00, 0x00, 0x00, 0x01, 0x00, 0x00, 0x00 };
                // Command 1 is sent with 2 as the previous command and an 8-byte payload. Its
                // result is not checked, so a failed reply does not stop the handshake.
                SendCommand(1, 2, request, ref answer, ref Len, true);

                // Channels must be loaded after the serial exchange and before the checks below,
                // which all depend on it.
                loadChannels();

                // An empty list means loadChannels failed and has already logged why.
                if (Channels.Count == 0)
                    return;

                foreach (Channel ch in Channels.Cast<Channel>().Where((ch) => ch.channel == 0))
                {
                    WWErrors.ToConsole(true, string.Format(CommonResource.errMeterNotFaund, ch.serial));
                }

                // Meters without a channel number are only warned about above; the handshake fails
                // only when no meter has one.
                if (Channels.Cast<Channel>().Count((ch) => ch.channel > 0) == 0)
                    throw new Exception("Не найдены счетчики для опроса");

                if (useDump)
                {
                    foreach (Channel ch in Channels.Cast<Channel>().Where((ch) => ch.channel > 0))
                        WWErrors.ToConsole(Capt +
                            string.Format(": Счетчик {0}, канал {1}, вызывной номер {2}",
                            ch.serial, ch.channel, ch.callNum));
                }

                handshake = true;
            }
            catch (Exception e)
            {
                WWErrors.ToConsole(Capt + CommonResource.cConnectionError, e);
            }
        }

        /// <summary>
        /// Закрывает соединение в 2х проводном канале связи
        /// </summary>
        public override void Close()
        {
        }

        /// <summary>
        /// Возвращает текущее время
        /// </summary>
        /// <returns>Текущее время компьютера</returns>
        public override DateTime GetTime()
        {
            // The meter clock is not read; the computer's local time is returned.
            return DateTime.Now;
        }

        /// <summary>
        /// Устанавливает время в счетчике
        /// </summary>
        /// <param name="newTime">Время T</param>
        public override void SetTime(DateTime newTime)
        {
        }

        /// <summary>
        /// Читает и пишет в базу данные АУ и АУ доп
        /// </summary>
        public override void LoadArchiveData()
        {
            try
            {
                // Only meters with a positive channel number are polled, and meters whose needAU
                // is not "1" are skipped just below.
                foreach (Channel ch in Channels.Cast<Channel>().Where((ch) => ch.channel > 0))
                {
                    if (!ch.needAU)
                        continue;

                    // Each meter keeps its own resume point: the last stored billing date for its
                    // idSchet on this PortID.
                    DateTime lastReadDate = GetLastDataBillingV2(ch.idSlaveMeter, PortID);

                    if (lastReadDate >= DateTime.Today)
                        continue;

                    WWErrors.ToConsole(Capt +
                        string.Format(CommonResource.logReadAutoreadFrom, ch.serial, lastReadDate.AddDays(1).ToString(MainVar.cDTime)));

                    // The day is advanced before use, so the first day written is the day after
                    // the last stored one. For example, if the last stored date is two days before
                    // today, the loop writes yesterday and then today.
                    while (lastReadDate < DateTime.Today)
                    {
                        lastReadDate = lastReadDate.AddDays(1);

                        // The array is sized for the maximum of 4 indexes × 4 values. With drMeter
                        // 15 all 16 slots are filled; with drMeter 5 only indexes 1 and 3 are
                        // written, using 8 slots.
                        queryResult = new string[16];
                        int queryCount = 0;
                        bool hasDefect = false;
                        bool hasEndDefect = false;

                        // Index i from 1 to 4 is kept only when bit i−1 of drMeter is set.
                        for (int i = 1; i <= 4; i++)
                        {
                            if (i == 1 && (ch.drMeter & 0x01) == 0)
                                continue;

                            if (i == 2 && (ch.drMeter & 0x02) == 0)
                                continue;

                            if (i == 3 && (ch.drMeter & 0x04) == 0)
                                continue;

                            if (i == 4 && (ch.drMeter & 0x08) == 0)
                                continue;

                            for (int t = 0; t <= 3; t++)
                            {
                                double valAU = 0;

                                // Each call passes idSlaveFider, the day formatted with cDTime,
                                // the value, the register index i and the t value from 0 to 3 as
                                // arguments to AddToData.
                                queryResult[queryCount++] = MainVar.MakeExecSQL("AddToData",
                                    ch.idSlaveFider + $", '{lastReadDate.ToString(MainVar.cDTime)}', " + valAU + ", 1, 1, " + i + ", 8, " + t + ", 255, 1, 0");
                            }
                        }

                        if (hasEndDefect)
                            break;

                        if (!hasDefect)
                        {
                            ExecSqls();

                            // GetAuOK becomes true once any day produced at least one query, and
                            // it is never reset here.
                            if (queryResult.Any((t) => !string.IsNullOrEmpty(t)))
                                GetAuOK = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                string err = Capt + CommonResource.cReadArchiveError;
                // Unlike loadChannels, errors here are wrapped with the meter caption and rethrown
                // to the caller.
                throw WWErrors.CatchException(e, true, true, err);
            }
        }

        /// <summary>
        /// Чтение профиля мощности
        /// </summary>
        public override void LoadProfileData()
        {
        }

        /// <summary>
        /// Чтение параметров учета
        /// </summary>
        public override void LoadEnergyParam()
        {
        }

        public override void LoadLogEventData()
        {
        }
        #endregion

    }
}
