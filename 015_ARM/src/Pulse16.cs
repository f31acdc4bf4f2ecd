/*
 * Drives a meter over a serial port with a binary frame protocol, reading its clock, configuration
 * and interval profile. SendCommand builds each request (BCD address, rolling packet number,
 * operation and data-type bytes, payload, CRC-16), writes it, reads the length-prefixed reply and
 * returns only its payload. HandShake must succeed before LoadProfileData, because it checks the
 * meter's interval against meterInterval and fills Channels2 and each channel's drMeter.
 * LoadProfileData steps through interval slots from the earliest stored point up to now and runs
 * the collected AddToData calls as one batch. Failures are rethrown through
 * WWErrors.CatchException with the device caption.
 */
using ARM.Properties;
using System;
using System.Collections.Generic;
using System.Data;

namespace ARM
{
    public class Pulse16 : MeterDevice
    {
        /// <summary>
        /// Device address sent in every frame as six BCD bytes.
        /// </summary>
        private readonly int CallNum;
        private byte packNum = 1;
        /// <summary>
        /// Rolling frame counter; the setter maps 0xFF to 1, so values cycle 1..254 and never reach
        /// 0 or 0xFF.
        /// </summary>
        private byte PackNum
        {
            get { return packNum; }
            set
            {
                packNum = value;
                if (packNum == 0xFF)
                    packNum = 1;
            }
        }

        public Pulse16(IDataReader myRead, Connect con)
            : base(myRead, con)
        {
            // A blank CallNum column falls back to nMeter; either text must parse as an int or the
            // constructor throws.
            if (myRead["CallNum"].ToString() == "")
                CallNum = int.Parse(nMeter);
            else
                CallNum = int.Parse(myRead["CallNum"].ToString());
        }

        /// <summary>
        /// Reads the 7-byte layout written by DateToBytes; byte 3 (weekday) is skipped and the year
        /// is stored as an offset from 2000.
        /// </summary>
        static DateTime ByteToDate(byte[] bytesDT)
        {
            int year = bytesDT[0] + 2000;
            int month = bytesDT[1];
            int day = bytesDT[2];
            int hour = bytesDT[4];
            int minute = bytesDT[5];
            int second = bytesDT[6];

            return new DateTime(year, month, day, hour, minute, second);
        }

        /// <summary>
        /// Layout: year-2000, month, day, weekday 1..7 with Monday as 1, hour, minute, second.
        /// </summary>
        static byte[] DateToBytes(DateTime dt)
        {
            byte[] bytes = new byte[7];

            bytes[0] = (byte)(dt.Year - 2000);
            bytes[1] = (byte)(dt.Month);
            bytes[2] = (byte)(dt.Day);
            bytes[3] = (byte)(dt.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)dt.DayOfWeek); //заместо 0 на 7
            bytes[4] = (byte)dt.Hour;
            bytes[5] = (byte)dt.Minute;
            bytes[6] = (byte)dt.Second;

            return bytes;
        }

        /// <summary>
        /// Date-only form used to address a day of profile data.
        /// </summary>
        static byte[] DateToBytesShort(DateTime dt)
        {
            return new byte[] { (byte)(dt.Year - 2000), (byte)(dt.Month), (byte)(dt.Day) };
        }

        /// <summary>
        /// Reflected CRC-16 with zero initial value and polynomial 0xA001, processed low bit first;
        /// size 0 means the whole buffer.
        /// </summary>
        static ushort Crc(int size, byte[] buffer)
        {
            ushort crc = 0;
            if (size == 0)
                size = buffer.Length;
            for (int i = 0; i < size; ++i)
            {
                crc = (ushort)(crc ^ buffer[i]);
                for (int j = 1; j <= 8; ++j)
                {
                    int k = crc & 1;
                    crc >>= 1;
                    if (k != 0)  //= 1 !!!
                        crc ^= 0xA001;
                }
            }
            return crc;
        }

        //Отправка команды в Пульс-16
        private byte[] SendCommand(byte typeOper, byte typeData, byte[] data)
        {
            //заполняем заголовок
            byte[] adr = Functions.IntToBcd6(CallNum);
            // A frame is 11 header bytes, the payload and 2 CRC bytes; callers here send at most 7
            // payload bytes, so the length fits in a byte.
            byte packLen = 13;
            if (data != null) packLen = (byte)(data.Length + 13);

            byte[] outBytes = new byte[packLen];
            outBytes[0] = packLen;                      //размер всего пакета
            outBytes[1] = adr[0];                       //адрес в БКД
            outBytes[2] = adr[1];
            outBytes[3] = adr[2];
            outBytes[4] = adr[3];
            outBytes[5] = adr[4];
            outBytes[6] = adr[5];
            outBytes[7] = PackNum;                      //номер пакета
            outBytes[8] = typeOper;                     //тип операции - читаем/записываем
            outBytes[9] = typeData;                     //тип данных - время/профиль и т.д.
            outBytes[10] = 0x01;                        //типа запроса от сервера

            if (data != null)                           //если данные есть дописываем
                Array.Copy(data, 0, outBytes, 11, data.Length);

            //и контрольную сумму вычисляем
            Array.Copy(BitConverter.GetBytes(Crc(packLen - 2, outBytes)), 0, outBytes, packLen - 2, 2);

            //отправляем команду
            comPort.Write(WriteTimeout, DelayHD, outBytes);

            // Extra wait of DelayHD after writing, before the reply is read.
            System.Threading.Thread.Sleep((int)DelayHD);

            // The reply's first byte is its total length, so the remaining length-1 bytes are read
            // next.
            byte[] buffer = new byte[1];             //вычитываем размер
            comPort.Read(ReadTimeout, buffer, 1);    //приема ответа

            byte[] inBytes = new byte[buffer[0] - 1];//остальные байты ответа
            comPort.Read(ReadTimeout, inBytes, inBytes.Length);

            // Advanced once per exchange through the setter, so the wrap rule applies.
            PackNum++;

            // inBytes starts at frame byte 1, so index 7 is the reply's frame byte 8.
            if (inBytes[7] != 0x02 && inBytes[7] != 0x03 && inBytes[7] != 0x0B) // ответ сервера
                throw new Exception(CommonResource.cReadError);
            else if (inBytes[7] == 0x0B) // нет данных
                return null;

            //получаем массив данных
            byte[] outBuffer = new byte[inBytes.Length - 12];                       //отделяем данные
            // Payload starts at frame byte 11; its length, total minus 13, leaves out the 11
            // header bytes and the trailing 2 CRC bytes.
            Array.Copy(inBytes, 10, outBuffer, 0, outBuffer.Length);                //от заголовка

            return outBuffer;
        }

        //Запрос интервала профилей и поиск каналов привязанный к счетчику по номеру счетчика - Отправка команды в Пульс-16
        public override void HandShake(int repeat)
        {
            try
            {
                // Runs only until handshake is set; later calls do nothing.
                if (!handshake)
                {
                    //получаем конфигурацию счетчика
                    byte[] outBytes = SendCommand(0x01, 0x01, null);

                    // First configuration byte is the meter's profile interval in minutes.
                    byte meterTimeout = outBytes[0];

                    if (meterInterval != meterTimeout)
                    {
                        WWErrors.ToConsole(String.Format(CommonResource.cWrongInterval2, meterTimeout, meterInterval), this);
                        throw new Exception("Ошибка параметров счетчика");
                    }

                    WWErrors.ToConsole("Интервал счетчика, мин: " + meterTimeout, this);

                    LoadChannels2();

                    // With no channels, handshake stays false, so the next call retries the whole
                    // check.
                    if (Channels2.Count == 0)
                    {
                        WWErrors.ToConsole(CommonResource.logNoMeterForReq);
                        handshake = false;
                        return;
                    }

                    foreach (Channel2 ch in Channels2)
                    {
                        // drMeter comes from the first matching MeterChannel when the new channel
                        // tables are in use, otherwise 1.
                        if (MainVar.UseNewChannels)
                        {
                            List<MeterChannel> mch = MeterChannel.LoadChannels(MainVar.localDM, ch.idSlaveFider);

                            if (mch.Count > 0)
                                ch.drMeter = mch[0].dr;
                            else
                                ch.drMeter = 1;
                        }
                        else
                            ch.drMeter = 1;
                    }

                    handshake = true;
                }
            }
            catch (Exception ex)
            {
                string msg = Capt + CommonResource.cConnectionError;
                throw WWErrors.CatchException(ex, true, true, msg);
            }
        }

        public override DateTime GetTime()
        {
            try
            {
                //получаем время счетчика
                byte[] outBytes = SendCommand(0x01, 0x00, null);
                // Expects the same 7-byte layout that SetTime sends.
                return ByteToDate(outBytes); // дата/время
            }
            catch (Exception ex) { throw WWErrors.CatchException(ex, true, true, Capt + CommonResource.cReadDateTimeError2); }
        }

        public override void SetTime(DateTime newTime)
        {
            try
            {
                byte[] data = DateToBytes(newTime); //дата/время
                SendCommand(0x00, 0x00, data);
            }
            catch (Exception ex) { throw WWErrors.CatchException(ex, true, true, Capt + CommonResource.cMeterSyncError); }
        }

        //Загружает профиль нагрузки с самой ранней последней точки каналов
        public override void LoadProfileData()
        {
            // Starts at now and is pulled back to the earliest last stored point of any channel,
            // so every channel catches up from one shared start.
            DateTime startTime = DateTime.Now;

            List<string> lsql = new List<string>();

            try
            {
                //Узнали с какого момента начинать считывание со счетчика-------------------------
                for (int i = 0; i < Channels2.Count; i++)
                {
                    DateTime dt = GetLastPointProfilV3(Channels2[i].idSlaveFider, Channels2[i].idSlaveMeter, PortID);
                    if (dt < startTime)
                        startTime = dt;
                }

                if (useDump) WWErrors.ToConsole("Чтение данных графика нагрузки с " + startTime.ToString(), this);

                //Начитываем данные начиная с startTime пока не достигли текущее время
                while (startTime.AddMinutes(meterInterval) <= DateTime.Now)
                {
                    byte[] dt = DateToBytesShort(startTime);
                    // 1-based slot number within the day, sent low byte first; with a 30-minute
                    // interval at 13:30, (810/30)+1 = 28. Integer division maps an unaligned start
                    // to the slot containing it.
                    ushort adr = (ushort)(((startTime.Hour * 60 + startTime.Minute) / meterInterval) + 1);

                    int timeGr = 0;

                    byte[] outBytes = SendCommand(0x01, 0x0A, new byte[]
                    {
                        dt[0], dt[1], dt[2],                             // дата/время
                        (byte)(adr & 0xFF), (byte)((adr >> 8) & 0xFF)    // адрес получаемых данных на момент времени
                    });

                    // A no-data reply still advances one interval, so empty slots are skipped
                    // rather than retried.
                    if (outBytes == null)
                        startTime = startTime.AddMinutes(meterInterval);
                    else
                    {
                        foreach (Channel2 ch in Channels2)
                        {
                            // Only channels whose callnum names a meter channel from 1 to 16 take
                            // a value; Int32.Parse throws on non-numeric text.
                            if (!String.IsNullOrEmpty(ch.callnum))
                            {
                                //Парсим номер канала учета счетчика
                                int meterChannel = Int32.Parse(ch.callnum);

                                if (meterChannel > 0 && meterChannel <= 16)
                                {
                                    int koef = 100; // регул. коэф. передачи счетчика
                                    // Each channel is a 16-bit word starting at payload offset 6;
                                    // channel 3 reads offsets 10 and 11.
                                    double value = BitConverter.ToUInt16(outBytes, 6 + (meterChannel - 1) * 2);

                                    if (value != 65535) // нет данных - значение
                                    {
                                        //Добавляем в релизуемый запрос данные
                                        lsql.Add(MainVar.MakeExecSQL("AddToData",
                                            ch.idSlaveFider + ", '" + startTime.ToString(MainVar.cDTime) + "', " +
                                            value.ToString("F5") + ", 1, 1, " + ch.drMeter + ", 29, " + timeGr + ", 255, " + koef + ", " + adr));
                                    }
                                }
                            }
                        }
                        startTime = startTime.AddMinutes(meterInterval);
                    }
                }

                //Если есть что добавить в БД, то делаем это
                if (lsql.Count > 0)
                {
                    // Rows are written only when at least one value was collected, and GetGrOK is
                    // set only then.
                    queryResult = lsql.ToArray();
                    ExecSqls();
                    GetGrOK = true;
                }
            }
            catch (Exception ex)
            {
                string msg = Capt + CommonResource.cReadError;
                throw WWErrors.CatchException(ex, true, true, msg);
            }
        }

        /// <summary>
        /// Archive, energy-parameter and event-log reads do nothing for this device.
        /// </summary>
        public override void LoadArchiveData()
        { }
        public override void LoadEnergyParam()
        { }
        public override void LoadLogEventData()
        { }
    }
}
