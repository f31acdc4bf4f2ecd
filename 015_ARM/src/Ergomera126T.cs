/*
 * Reads one value per configured channel from an eight-channel device over Modbus and stores it as
 * a profile point. The constructor works out the call number. HandShake turns it into slaveId and
 * checks the link by reading the serial number; LoadProfileData needs slaveId and so depends on
 * HandShake having run first. LoadProfileData loads the channel list from the database and reads
 * each channel's lower and upper limits and its measured current. It scales the current linearly
 * into those limits and writes one AddToData call per channel. The time, archive, energy, quality
 * and event methods only return the local clock, log, or do nothing.
 */
using System;
using System.Collections;
using System.Data;

namespace ARM
{
    /// <summary>
    /// Счетчик активной энергии ведущий учет по 8 каналам ЭРГОМЕРА-126В
    /// </summary>
    public class Ergomera126T : MeterDevice
    {
        #region Public components

        /// <summary>
        /// Конструктор для лабораторного стенда.
        /// </summary>
        public Ergomera126T(IDataReader myRead, Connect con)
            : base(myRead, con)
        {
            // The Modbus helper is built first because it is handed this device.
            mb = new modbus(this);
            try
            {
                nCall = ((IDataRecord)myRead)["CallNum"].ToString();
                int intNCall;
                // A numeric CallNum above 256 is reduced modulo 256, so 300 becomes 44. 256 itself
                // is kept and HandShake turns it into 0.
                if (int.TryParse(nCall, out intNCall))
                {
                    if (intNCall > 256)
                    {
                        nCall = (intNCall % 256).ToString();
                    }
                }
            }
            catch { nCall = ""; }
            // With no call number, nMeter modulo 256 is used. int.Parse throws if nMeter is not a
            // whole number, and that error is not caught here.
            if (nCall == "")
            {
                nCall = (int.Parse(nMeter) % 256).ToString();
            }
        }

        #endregion Public components

        #region Privat components

        /// <summary>
        /// ModBus протокол
        /// </summary>
        private readonly modbus mb;

        /// <summary>
        /// Идентификатор назначения
        /// </summary>
        private byte slaveId;

        /// <summary>
        /// Расчет каналов
        /// </summary>
        private ArrayList channels;

        /// <summary>
        /// Канал
        /// </summary>
        private struct Channel
        {
            /// <summary>
            /// Feeder id of the linked meter, written as the first AddToData argument.
            /// </summary>
            public int idSlaveFider;
            /// <summary>
            /// Channel number counted from 1. It is used as Ch - 1 into the eight-entry address and
            /// range arrays, so it must be 1 to 8.
            /// </summary>
            public int Ch;
            /// <summary>
            /// Value from the Dr column, logged as the direction and written into the stored
            /// record.
            /// </summary>
            public int Dr;
        }

        /// <summary>
        /// Получить каналы
        /// </summary>
        /// <returns></returns>
        private bool loadChannels()
        {
            // Rows are ordered by channel, so requests and records follow channel order.
            string query = "select l.*, m.idSchet, m.serial from t_FiderLink l, t_schet m where l.idSlave=m.idFiders and m.dt_end is null and l.idMaster=" +
            idFider.ToString() + " order by channel";

            if (useDump) WWErrors.ToConsole("Формирование списка счетчиков", this);
            IDataReader values = null;
            try
            {
                values = SQLQuery.Select(query, DBToolKit.sqlConn, true);
                channels = new ArrayList();

                while (values.Read())
                {
                    var ch = new Channel()
                    {
                        idSlaveFider = int.Parse(values["idSlave"].ToString()),
                        Ch = int.Parse(values["Channel"].ToString()),
                        Dr = int.Parse(values["Dr"].ToString())
                    };
                    channels.Add(ch);
                    if (useDump) WWErrors.ToConsole("Счетчик " + values["serial"]?.ToString() + ", канал " + ch.Ch.ToString() +
                            ", направление " + ch.Dr.ToString(), this);
                }
                values.Close();
            }
            finally
            {
                // This closes the reader if an exception skipped the Close inside the try.
                if (values != null && !values.IsClosed)
                    values.Close();
            }

            // Returns false when no channel rows exist, and LoadProfileData then writes nothing.
            if (channels == null) return false;
            return (channels.Count > 0);
        }

        #endregion Privat components

        #region Implements interface IDevice

        /// <summary>
        /// Процесс установки соединения с устройством.
        /// </summary>
        /// <param name="repeat">В случае отказа, сколько попыток повторить</param>
        public override void HandShake(int repeat)
        {
            int inCall;
            // The call number must be an integer; it is reduced to one byte for the slave id.
            if (!int.TryParse(nCall, out inCall))
                throw new Exception("Не введен вызывной номер");
            slaveId = (byte)(inCall % 256);
            handshake = true;
            try
            {
                byte[] buffer;
                buffer = mb.sendRequest(slaveId,
                    405,
                    1,
                    3,
                    7);
                // A null buffer means the request failed, and the helper's status text goes into
                // the error.
                if (buffer == null)
                    throw new Exception("Ошибка чтения серийного номера: " + mb.modbusStatus);

                var snum = modbus.GetValueUInt16(buffer, 3); // Серийный номер
                WWErrors.ToConsole("Серийный номер устройства: " + snum.ToString(), this);
                handshake = true;

            }
            catch (Exception ex)
            {
                string cep = Capt + ": Ошибка подключения к устройству";
                throw WWErrors.CatchException(ex, true, true, cep);
            }
        }


        /// <summary>
        /// Загрузка времени (чтение).
        /// </summary>
        /// <returns>Дата</returns>
        public override DateTime GetTime()
        {
            // No device clock is read; the local time of this computer is returned.
            return DateTime.Now;
        }

        /// <summary>
        /// Синхронизация времени (запись).
        /// </summary>
        /// <param name="newTime">Дата</param>
        public override void SetTime(DateTime newTime)
        {
            WWErrors.ToConsole("Установка времени не поддерживается", this);
        }

        /// <summary>
        /// Загрузка данных профиля
        /// </summary>
        public override void LoadProfileData()
        {
            try
            {
                // Channels are reloaded on every call, so changes to the links take effect on the
                // next read.
                if (!loadChannels()) return;

                WWErrors.ToConsole("Чтение данных с устройства", this);

                if (useDump) WWErrors.ToConsole("Чтение диапазонов", this);

                byte[] buffer;

                // Every channel maps a 4 to 20 input range; these are the ends the scaling below
                // maps from.
                var iMin = new int[8] { 4, 4, 4, 4, 4, 4, 4, 4 };
                var iMax = new int[8] { 20, 20, 20, 20, 20, 20, 20, 20 };
                if (useDump) WWErrors.ToConsole("Чтение нижних пределов", this);
                var rng1 = new float[8];
                // Address of the lower-limit value for channels 1 to 8, spaced 7 apart.
                var inAddress = new ushort[8] { 145, 152, 159, 166, 173, 180, 187, 194 };
                foreach (Channel ch in channels)
                {
                    buffer = mb.sendRequest(slaveId,
                                inAddress[ch.Ch - 1],
                                2,
                                3,
                                9);

                    // A failed read leaves that channel's limit at 0.
                    if (buffer != null && buffer.Length != 0)
                        rng1[ch.Ch - 1] = modbus.GetValueFloat32Ext(buffer, 3); // нижний предел
                }
                if (useDump) WWErrors.ToConsole("Чтение верхних пределов", this);
                var rng2 = new float[8];
                var inAddress2 = new ushort[8] { 147, 154, 161, 168, 175, 182, 189, 196 };
                foreach (Channel ch in channels)
                {
                    buffer = mb.sendRequest(slaveId,
                            inAddress2[ch.Ch - 1],
                            2,
                            3,
                            9);
                    if (buffer != null && buffer.Length != 0)
                        rng2[ch.Ch - 1] = modbus.GetValueFloat32Ext(buffer, 3); // верхний предел
                }

                // The current time is rounded through RoundToNearest with a span of meterInterval
                // minutes. iTm is its 1-based interval number; with a 30-minute interval, 13:30
                // gives 810 / 30 + 1 = 28.
                DateTime dDate = DateTime.Now.RoundToNearest(new TimeSpan(0, meterInterval, 0));
                int iTm = (dDate.Hour * 60 + dDate.Minute) / meterInterval + 1;

                int iDT = 0;
                // Room for one record per channel; channels whose read fails leave their entry
                // empty.
                queryResult = new string[channels.Count];

                var inAddress1 = new ushort[8] { 128, 130, 132, 134, 136, 138, 140, 142 };
                foreach (Channel ch in channels)
                {
                    buffer = mb.sendRequest(slaveId
                            , inAddress1[ch.Ch - 1]
                            , 2,
                            3,
                            9);
                    if (buffer != null && buffer.Length != 0)
                    {
                        double i = modbus.GetValueFloat32Ext(buffer, 3);
                        // Linear scaling from the 4 to 20 range to the limits. For example, limits
                        // 0 and 100 with a reading of 12 give kf = 100 / 16 = 6.25 and v = 0 + (12
                        // − 4) × 6.25 = 50.
                        double kf = (rng2[ch.Ch - 1] - rng1[ch.Ch - 1]) / (iMax[ch.Ch - 1] - iMin[ch.Ch - 1]);
                        double v = rng1[ch.Ch - 1] + (i - iMin[ch.Ch - 1]) * kf;

                        if (useDump) WWErrors.ToConsole($"Канал: {ch.Ch} н.граница: {iMin[ch.Ch - 1]} в.граница {iMax[ch.Ch - 1]} н.предел: {rng1[ch.Ch - 1]} в.предел: {rng2[ch.Ch - 1]} ток: {i} значение: {v}");

                        // The value is written with five decimals, iq 100 and the interval number
                        // iTm.
                        queryResult[iDT++] = MainVar.MakeExecSQL("AddToData",
                        ch.idSlaveFider +
                        ", '" + dDate.ToString(MainVar.cDTime) +
                        "', " + v.ToString("F5") + ", 1, 1, " +
                        ch.Dr + ", 29, 0, 255" +
                        " ,100," + iTm);
                    }
                }

                // Errors from ExecSqls are caught below and rethrown with the read-error message.
                ExecSqls();

            }
            catch (Exception ex)
            {
                string cep = Capt + ": Ошибка чтения данных";
                throw WWErrors.CatchException(ex, true, true, cep);
            }
        }

        /// <summary>
        /// Загрузка данных архива. - Нет
        /// </summary>
        public override void LoadArchiveData()
        { }

        /// <summary>
        /// Загрузка текущих данных - Нет
        /// </summary>
        public override void LoadEnergyParam()
        { }

        /// <summary>
        /// Загрузка данных о качестве параметров электроэнергии - Нет
        /// </summary>
        public override void LoadQualityParams()
        { }

        /// <summary>
        /// Загрузка журнала помещения, полаживания и пр. - Нет
        /// </summary>
        public override void LoadLogEventData()
        { }

        #endregion
    }
}
