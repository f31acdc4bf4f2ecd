/*
 * Reads a metering device's data classes over a DeviceLink or DeviceConverter unit and turns them
 * into SQL statements for the database. The constructor creates one empty ABBClass per configured
 * class. InitStruct then fills these on demand, or decodes classes 11–13 into Class11 and class 17
 * into Class17. Most refreshes hinge on the programming date DATREP from class 9, which is cached
 * in DTChangeProgram, so class 9 is forced first in each public read. GetBillingData, GetLogEvent
 * and GetProfileData each handshake when needed, refresh the classes they depend on, build
 * statements into queryResult and hand them to ExecSqls or ModuleDB.ExecNonQuery. GetConfig fills
 * HTConfig from classes 10, 0, 2 and 14 without forcing a device read.
 */
using System;
using System.Data;
using System.Collections;
using ARM.Properties;

namespace ARM
{
    /// <summary>
    /// Класс для работы со счетчиком Alpha A1800
    /// </summary>
    public class ABBAlpha : ABBMeters
	{
        /// <summary>
        /// Макрофункция (макрос) представляет собой функциональную структуру, хранящую входные параметры функции.
        /// </summary>
        #region макрос TOU_Block
        private struct TOU_Block
        {
            /// <summary>
            /// The 62 bytes split as 3 leading bytes (kwh), then four 14-byte groups A–D of 3+3+3+5
            /// bytes (…kwh, …kw, …kwcum, …td), then 3 bytes (talte): 3 + 4·14 + 3 = 62.
            /// </summary>
            public byte[] kwh;
            public byte[] akwh;
            public byte[] akw;
            public byte[] akwcum;
            public byte[] atd;
            public byte[] bkwh;
            public byte[] bkw;
            public byte[] bkwcum;
            public byte[] btd;
            public byte[] ckwh;
            public byte[] ckw;
            public byte[] ckwcum;
            public byte[] ctd;
            public byte[] dkwh;
            public byte[] dkw;
            public byte[] dkwcum;
            public byte[] dtd;
            public byte[] talte;

            /// <summary>
            /// Each field gets a fresh array and copies its slice, so the caller may reuse aBytes
            /// afterwards; aBytes must hold at least 62 bytes or Array.Copy throws
            /// ArgumentException.
            /// </summary>
            public TOU_Block(byte[] aBytes)
            {
                kwh = new byte[3];
                Array.Copy(aBytes, 0, kwh, 0, kwh.Length);

                akwh = new byte[3];
                Array.Copy(aBytes, 3, akwh, 0, akwh.Length);


                akw = new byte[3];
                Array.Copy(aBytes, 6, akw, 0, akw.Length);

                akwcum = new byte[3];
                Array.Copy(aBytes, 9, akwcum, 0, akwcum.Length);

                atd = new byte[5];
                Array.Copy(aBytes, 12, atd, 0, atd.Length);

                bkwh = new byte[3];
                Array.Copy(aBytes, 17, bkwh, 0, bkwh.Length);

                bkw = new byte[3];
                Array.Copy(aBytes, 20, bkw, 0, bkw.Length);

                bkwcum = new byte[3];
                Array.Copy(aBytes, 23, bkwcum, 0, bkwcum.Length);

                btd = new byte[5];
                Array.Copy(aBytes, 26, btd, 0, btd.Length);

                ckwh = new byte[3];
                Array.Copy(aBytes, 31, ckwh, 0, ckwh.Length);

                ckw = new byte[3];
                Array.Copy(aBytes, 34, ckw, 0, ckw.Length);

                ckwcum = new byte[3];
                Array.Copy(aBytes, 37, ckwcum, 0, ckwcum.Length);

                ctd = new byte[5];
                Array.Copy(aBytes, 40, ctd, 0, ctd.Length);

                dkwh = new byte[3];
                Array.Copy(aBytes, 45, dkwh, 0, dkwh.Length);

                dkw = new byte[3];
                Array.Copy(aBytes, 48, dkw, 0, dkw.Length);

                dkwcum = new byte[3];
                Array.Copy(aBytes, 51, dkwcum, 0, dkwcum.Length);

                dtd = new byte[5];
                Array.Copy(aBytes, 54, dtd, 0, dtd.Length);

                talte = new byte[3];
                Array.Copy(aBytes, 59, talte, 0, talte.Length);
            }
        }
        #endregion

        /// <summary>
        /// Макрофункция (макрос) представляет собой функциональную структуру, хранящую входные параметры функции.
        /// </summary>
        #region макрос Class11
        private struct Class11
        {
            /// <summary>
            /// Has to match the 62 bytes that TOU_Block's constructor consumes; six blocks
            /// therefore need 372 input bytes.
            /// </summary>
            private const int SizeTOU_Block = 62;

            /// <summary>
            /// Set to the decode time, which InitStruct compares with today's day or month to
            /// decide whether classes 12 and 13 are read again; a never-assigned struct keeps
            /// DateTime.MinValue (Ticks 0).
            /// </summary>
            public DateTime DTReadBillingData;
            //интервалы
            public TOU_Block[] arrayTOU_block;

            /// <summary>
            /// Slices the buffer into six consecutive 62-byte blocks; for example, block 3 (i = 2)
            /// starts at byte 124. Fewer than 372 bytes makes Array.Copy throw.
            /// </summary>
            public Class11(byte[] aBytes)
            {
                DTReadBillingData = DateTime.Now;
                //разбиаем на интервалы профиля нагрузки
                arrayTOU_block = new TOU_Block[6];
                // One scratch buffer is enough because each TOU_Block copies its fields out of it
                // before the next iteration overwrites it.
                byte[] cbuf = new byte[SizeTOU_Block];
                for (int i = 0; i < arrayTOU_block.Length; i++)
                {
                    Array.Copy(aBytes, i * SizeTOU_Block, cbuf, 0, SizeTOU_Block);
                    arrayTOU_block[i] = new TOU_Block(cbuf);
                }
            }
        }
        #endregion

        /// <summary>
        /// Decoded class 17 (load profile), rebuilt in GetProfileData; classes 11, 12 and 13 each
        /// hold six TOU blocks rebuilt by InitStruct and read by GetBillingData.
        /// </summary>
        private Class17 clas17;
        private Class11 clas11;
        private Class11 clas12;
        private Class11 clas13;

        /// <summary>
        /// Макрофункция (макрос) представляет собой функциональную структуру, хранящую входные параметры функции.
        /// </summary>
        #region макрос Class17
        private struct Class17
        {
            /// <summary>
            /// The first interval's timestamp is not read from the buffer; it is derived back from
            /// the last one.
            /// </summary>
            private DateTime DTFirstInterval; //первый интервал
            private DateTime DTLastInterval; //Последний
            /// <summary>
            /// One entry per profile record, timestamped lplen minutes apart starting at
            /// DTFirstInterval.
            /// </summary>
            public interval[] AInterval;  //интервалы

            /// <summary>
            /// The last 8 bytes of aBytes are a trailer; bytes at Length-6…Length-2 are BCD year,
            /// month, day, hour and minute of the last interval. Everything before the trailer is
            /// records of numParams 2-byte values. numParams = 0 makes the divisions below throw
            /// DivideByZeroException.
            /// </summary>
            public Class17(byte[] aBytes, byte numParams, int lplen)
            {
                //восстанавливаем дату последнего интервала
                DTLastInterval =
                    new DateTime(
                        Functions.BCDtoInt(new byte[] { aBytes[aBytes.Length - 6] }) + Scale,
                        Functions.BCDtoInt(new byte[] { aBytes[aBytes.Length - 5] }),
                        Functions.BCDtoInt(new byte[] { aBytes[aBytes.Length - 4] }),
                        Functions.BCDtoInt(new byte[] { aBytes[aBytes.Length - 3] }),
                        Functions.BCDtoInt(new byte[] { aBytes[aBytes.Length - 2] }),
                        0,
                        0
                        );
                //исправление округления минут
                if (DTLastInterval.Minute > 55 & DTLastInterval.Minute <= 59)
                {
                    // Minutes 56–59 roll up to the next full hour, e.g. 14:58 becomes 15:00;
                    // AddMinutes carries across day or month ends.
                    DTLastInterval = DTLastInterval.AddMinutes(60 - DTLastInterval.Minute);
                }
                // Minutes 1–4 drop back to the full hour, e.g. 10:03 becomes 10:00; minutes 5–25
                // and 35–55 are left as read.
                if (DTLastInterval.Minute > 0 & DTLastInterval.Minute < 5)
                {
                    DTLastInterval = DTLastInterval.AddMinutes(0 - DTLastInterval.Minute);
                }
                // Minutes 26–29 move up to :30 and the next check moves 31–34 down to :30, e.g.
                // 10:33 becomes 10:30. The checks run in sequence on the updated value, but none
                // of these results matches a later range.
                if (DTLastInterval.Minute > 25 & DTLastInterval.Minute < 30)
                {
                    DTLastInterval = DTLastInterval.AddMinutes(30 - DTLastInterval.Minute);
                }
                if (DTLastInterval.Minute > 30 & DTLastInterval.Minute < 35)
                {
                    DTLastInterval = DTLastInterval.AddMinutes(30 - DTLastInterval.Minute);
                }

                // With numParams 2 and a 48-byte buffer, (48-8)/4 = 10 records; with lplen 30 and
                // a last interval of 15:00, the first is 15:00 - 30·9 min = 10:30.
                DTFirstInterval =
                    DTLastInterval.AddMinutes(-lplen * ((aBytes.Length - 8) / (2 * numParams) - 1)); //восстанавливаем дату первого интервала


                //записываем в массив интеравлов
                AInterval = new interval[(aBytes.Length - 8) / (2 * numParams)];
                // values and bufBytes are reused for every record; bufBytes is refilled by
                // Array.Copy at the start of each pass.
                ushort[] values = new ushort[numParams];
                byte[] bufBytes = new byte[numParams * 2]; byte quality = 100;

                {
                    int buf;
                    // Record i starts at byte i·2·numParams, so the records run from the start of
                    // the buffer up to the 8-byte trailer.
                    for (int i = 0; i < AInterval.Length; i++)
                    {
                        Array.Copy(aBytes, i * bufBytes.Length, bufBytes, 0, bufBytes.Length);
                        // Quality is reset per record, so a flag seen in one record does not carry
                        // into the next.
                        quality = 100;

                        for (int j = 0; j < values.Length; j++)
                        { 
                            // Each value is 14 bits: the low 6 bits of the high byte shifted by 8,
                            // plus the low byte, giving 0…16383. For example, bytes 0x41 0x10 give
                            // (0x01<<8)+0x10 = 272.
                            buf = (bufBytes[j * 2] & 0x3F) << 8;
                            // Bit 0x40 in any channel's high byte marks the whole record with
                            // quality 101; the 0x80 bit is ignored.
                            if ((bufBytes[j * 2] & 0x40) == 0x40)
                                quality = 101;
                            values[j] = (ushort)(buf + bufBytes[j * 2 + 1]);
                        }

                        // Record i is stamped DTFirstInterval + lplen·i, so the last record lands
                        // on the rounded DTLastInterval.
                        AInterval[i] = new interval(DTFirstInterval.AddMinutes(lplen * i), quality, 0, values);

                    }
                }
            }
        }
        #endregion

        #region Конструкторы

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="myRead">Строка результата выполнения SQL запроса по выборке информации о устройстве из БД</param>
        /// <param name="con">Соединение со БД</param>
        public ABBAlpha(IDataReader myRead, Connect con)
            : base(myRead, con)
        {
            // Any failure while building the table is rethrown through WWErrors.CatchException
            // with the device caption and class name in the message.
            try
            {
                //создание класса параметров
                HTABBClasses = new Hashtable(Lists.HTXmlABBAClass.Count);
                // The table gets one entry per configured class description, keyed by its IdName;
                // InitStruct looks entries up by the class number's string, so those lookups only
                // find what IdName supplies.
                foreach (string sClass in Lists.HTXmlABBAClass.Keys)
                {
                    ABBXmlClass prm = (ABBXmlClass)Lists.HTXmlABBAClass[sClass];
                    // Entries start empty; InitABBClass fills them later and GetValue reads fields
                    // from them by name and class number.
                    HTABBClasses.Add(prm.IdName, new ABBClass());
                }
            }
            catch (Exception ex)
            {
                string sErr = Capt + CommonResource.cCreateAbbError + " ABBAlpha";
                throw WWErrors.CatchException(ex, false, true, sErr);
            }
        }
        #endregion


        #region Вспомогательные функции

        /// <summary>
        /// Функция возвращает количество измеряемых параметров в счетчике Альфа А1800.
        /// </summary>
        private byte NumParams
        {
            // Counts the nonzero flags aioflg…dioflg in class 14, giving 0–4. The value is
            // recomputed with four GetValue calls on every access, so class 14 must already be
            // loaded.
            get
            {
                byte retValu = 0;
                //количество измеряемых параметров
                if ((int)GetValue("aioflg", 14) != 0)
                    retValu++;
                if ((int)GetValue("bioflg", 14) != 0)
                    retValu++;
                if ((int)GetValue("cioflg", 14) != 0)
                    retValu++;
                if ((int)GetValue("dioflg", 14) != 0)
                    retValu++;
                return retValu;
            }
        }

        /// <summary>
        /// Вычисление количества записей в профиле нагрузки
        /// </summary>
        /// <param name="curDT">Текущая дата в счетчике</param>
        /// <param name="dtLPP">Последняя дата, считанная из профиля нагрузки</param>
        /// <param name="lpLen">Интервал времени, на котором идет запись в профиле</param>
        /// <param name="chans">Количество параметров, записываемых в профиле</param>
        /// <param name="fullred">Число записей в профиле</param>
        /// <returns></returns>
        private static short GetLengthLoadProfile(DateTime curDT, DateTime dtLPP, byte lpLen, byte chans, int fullred)
        {
            // Returns -1 when nothing new is due, 0 when more values are due than fullred, and
            // otherwise 2 bytes per pending value.
            short numByteRead = 0; //количество считываемых байт профиля
            // lpLen 0 gives a zero TimeSpan and the tick division below throws
            // DivideByZeroException.
            TimeSpan interval = new TimeSpan(0, lpLen, 0); //интервал времени, на котором ведется профиль в TimeSpan формате

            // Both dates become raw tick counts so their difference can be divided by the interval
            // length in ticks.
            TimeSpan curTime = new TimeSpan(curDT.Ticks);
            TimeSpan lptime = new TimeSpan(dtLPP.Ticks);

            //сколько времени не прочитано нагрузки, с последней записи
            int numInterv = (int)((curTime.Ticks - lptime.Ticks) / interval.Ticks) * chans; //сколько не прочитано

            #region определяем количество считываемой нагрузки
            // Example: meter time 12:00, last stored point 10:00, lpLen 30, chans 2 gives 120/30 =
            // 4 whole intervals × 2 = 8 values. If fullred ≥ 8 the result is 16 bytes; partial
            // intervals are truncated away by the integer division.
            if (numInterv > fullred)
            {//считываем всю		
                numByteRead = 0;
            }
            else
            {
                // A last point in the current unfinished interval yields 0 and hence -1, which
                // GetProfileData treats as nothing to read; a last point later than meter time
                // gives a negative count that reaches the byte-count branch.
                if (numInterv == 0)
                {
                    numByteRead = -1;
                }
                else numByteRead = (short)(numInterv * 2);
            }
            #endregion
            return numByteRead;
        }

        /// <summary>
        /// Чтение класса данных в зависимости от того, в какой из ранее созданных классов мы сохраняем результат.
        /// </summary>
        /// <param name="p">набор параметров <=> n*[класс (byte), выбор чтения с счетчика (bool)]</param>
        protected void InitStructs(params object[] p)
        {
            // Arguments come in pairs of a boxed int class number and a bool force flag, e.g. (9,
            // true, 10, false). A non-int number fails the (int) unboxing, and an odd count throws
            // IndexOutOfRangeException on p[i + 1].
            if (p == null)
                return;

            // Pairs are applied in the given order, which matters because class 9 refreshes
            // DTChangeProgram that later pairs compare against.
            for (int i = 0; i < p.Length; i += 2)
                InitStruct((byte)(int)p[i], (bool)p[i + 1]);
        }
        /// <summary>
        /// Чтение класса данных в зависимости от того, в какой из ранее созданных классов мы сохраняем результат.
        /// </summary>
        /// <param name="nClass">класс данных</param>
        /// <param name="read">отменяет проверку на достоверность данных, принудительно добавляет данные из счетчика</param>
        protected override void InitStruct(byte nClass, bool read)
        {

            // A class number with no table entry gives null here; case 9 then dereferences it and
            // throws NullReferenceException.
            ABBClass clas = (ABBClass)HTABBClasses[nClass.ToString()];
            switch (nClass)
            {
                // Class 9 supplies DATREP; when it differs from the cached DTChangeProgram or a
                // read is forced, the class is fetched again and both dates are updated to the new
                // DATREP.
                case 9:
                    if (clas.isInitialize)
                        curDTChangeProgramm = Convert.ToDateTime(GetValue("DATREP", 9));

                    if (curDTChangeProgramm != DTChangeProgram || read)
                    {
                        // A DeviceLink unit and a DeviceConverter unit go through different
                        // ReadClass overloads; a null unit takes the DeviceConverter path.
                        if (unit is DeviceLink)
                            InitABBClass(nClass.ToString(), ReadClass(nClass, 0, 0, (DeviceLink)unit));
                        if (unit is DeviceConverter || unit == null)
                            InitABBClass(nClass.ToString(), ReadClass(nClass, 0, 0, (DeviceConverter)unit));
                        curDTChangeProgramm = Convert.ToDateTime(GetValue("DATREP", 9));
                        DTChangeProgram = curDTChangeProgramm;
                    }
                    break;

                // These classes are only fetched through a DeviceConverter or null unit; with a
                // DeviceLink unit they keep their previous contents.
                case 0:
                case 2:
                case 10:
                case 14:
                case 15:
                case 16:

                    // Fetches when forced, never initialized, or when DATREP in class 9 differs
                    // from DTChangeProgram; because of short-circuiting, DATREP is only read when
                    // the first two conditions are false.
                    if ((read || !clas.isInitialize || Convert.ToDateTime(GetValue("DATREP", 9)) != DTChangeProgram)
                        && (unit is DeviceConverter || unit == null))
                        InitABBClass(nClass.ToString(), ReadClass(nClass, 0, 0, (DeviceConverter)unit));

                    break;
                // Class 11 is decoded only on a forced read; without one, clas11 keeps its
                // previous blocks.
                case 11:
                    if (!read)
                        break;
                    if (unit is DeviceLink)
                        clas11 = new Class11(ReadClass(nClass, 0, 0, (DeviceLink)unit));
                    if (unit is DeviceConverter || unit == null)
                        clas11 = new Class11(ReadClass(nClass, 0, 0, (DeviceConverter)unit));
                    break;
                // The decoded class is replaced when the stored read date's day differs from
                // today's, when its Ticks are nonzero, or when forced; GetBillingData always
                // forces it.
                case 12:
                    if (clas12.DTReadBillingData.Day != DateTime.Today.Day || clas12.DTReadBillingData.Ticks != 0 || read)
                    {
                        if (unit is DeviceLink)
                            clas12 = new Class11(ReadClass(nClass, 0, 0, (DeviceLink)unit));
                        if (unit is DeviceConverter || unit == null)
                            clas12 = new Class11(ReadClass(nClass, 0, 0, (DeviceConverter)unit));
                    }
                    break;
                // The class is read again when the stored month differs from the current one, when
                // it was never read (Ticks 0) or when forced, so a call without force in the same
                // month keeps the cached blocks.
                case 13:
                    if (clas13.DTReadBillingData.Month != DateTime.Today.Month || clas13.DTReadBillingData.Ticks == 0 || read)
                    {
                        if (unit is DeviceLink)
                            clas13 = new Class11(ReadClass(nClass, 0, 0, (DeviceLink)unit));
                        if (unit is DeviceConverter || unit == null)
                            clas13 = new Class11(ReadClass(nClass, 0, 0, (DeviceConverter)unit));
                    }
                    break;


                #region Списанные классы
                // These class numbers, and any number not listed in the switch, such as 17, do
                // nothing here.
                case 1://только для Энергомер
                case 3:
                case 4://только для Энергомер
                case 5:
                case 6:
                case 7://только для Энергомер
                case 8://только для Энергомер
                    break;
                #endregion

            }
        }

        #endregion

        /// <summary>
        /// Установить конкретное свойство или калибровочный параметр из таблицы параметров класса ABBXmlParamClass
        /// </summary>
        /// <param name="idParam">Номер свойства</param>
        public override void GetData(int idParam)
		{
			// номер записи в справочнике
			ABBXmlParamClass prm = (ABBXmlParamClass)Lists.HTXmlParamAlphaClass[idParam.ToString()];

			// Parameters are looked up by the id's string in Lists.HTXmlParamAlphaClass; an
			// unknown id throws before any device access.
			if(prm == null)
				throw new Exception(CommonResource.cIdentificationParamError);

			// The Type string picks the reader: ReadProfil fills the load profile, ReadBilling
			// passes prm.Num on as the billing class, FuncWithoutData does nothing, and any other
			// type throws.
			switch(prm.Type)
			{
				case "ReadProfil":
					GetProfileData();
					break;
				case "ReadBilling":
					GetBillingData(prm.Num);
					break;
				case "FuncWithoutData":
					break;
				default:
					throw (new Exception(CommonResource.cNotSupported));
			}
		}
		
		/// <summary>
		/// Чтение параметров счетчика
		/// </summary>
		public override void LoadEnergyParam()
		{
		}
		
		/// <summary>
		/// Чтение тарифов
		/// </summary>
		/// <param name="typeData">номер биллинга</param>
		public override void GetBillingData(byte typeData)
		{
			
			DateTime dt;

			// The handshake runs only once per session flag, before any class is read.
			if(!handshake)
				HandShake(Repeat);
			
			// Class 9 is forced first so DTChangeProgram is current; classes 10, 0, 14 and 2 are
			// then fetched only if uninitialized or the programming date changed. The second class
			// 9 entry re-reads only if DATREP differs from DTChangeProgram.
			try
			{
				//чтение дат
				InitStructs(
					9, true,
					10, false,
					0, false,
					14, false,
					9, false,
					2, false
					);

				// TD in class 9 is the meter's current date and time; it becomes the timestamp
				// base for all billing rows.
				dt = (DateTime)GetValue("TD", 9);		
				int q = (int)GetValue("eatrvflg", 2);// показывает месяц или расчетные сутки
				logger.ToLog("eatrvflg=" + q.ToString(), MsgType.DEBUG);
				// When eatrvflg is 1, a request for class 12 is served from class 13 instead, so
				// rows are stamped by month rather than by day.
				if(q == 1)
					if(typeData == 12)
						typeData = 13;

				// TotalDays is truncated by the int cast, so any difference under 24 hours counts
				// as 0 and skips the read. For example, a last stored billing 23 hours before
				// meter time returns early.
				if(typeData == 12)
					if(((int)(dt - MeterDevice.GetLastDataBilling(IdDevice, PortID)).TotalDays) == 0)
						return;
				
				// The chosen billing class is always fetched here. A typeData other than 11, 12 or
				// 13 still triggers InitStruct, but the switch below writes no rows for it.
				InitStruct(typeData, true);
				
		#region принятие значений множителей (внутреннего счетчика) для приведения параметров к правильному вдиу
				//количество цифр до запятой 
				int dploce = (int)GetValue("dploce", 0);

				//количество цифр после запятой
				int dplocd = (int)GetValue("dplocd", 0);
				
				// dLim caps the per-block sum at 6 integer digits less dploce; for example, dploce
				// 2 gives 10^4 = 10000, so a sum of 12345.6 is stored as 2345.6.
				double dLim = Math.Pow(10, 6 - dploce);
		#endregion
				
				//запросы на запись биллинга
				queryResult = new string[36];
				
                #region Чтение
                // cnt counts built statements; 36 slots cover six TOU blocks × four statements
                // (+A, -A, +R, sum).
                int cnt = 0;
				double value, value1;
				string C_Param, extPrm;
				
				int idTau;
				DateTime dprm;
				// Daily billing rows are stamped at midnight of the meter date and monthly rows at
				// the first of its month, e.g. meter time 15.03 14:20 gives 15.03 00:00 and 01.03
				// 00:00.
				DateTime ddprm = new DateTime(dt.Year, dt.Month, dt.Day); //переходим к округленным суткам
				DateTime dmprm = new DateTime(dt.Year, dt.Month, 01); //переходим к округленным месяцам
				
				// These settings are written to meterConfig before the rows are built, overwriting
				// whatever was there.
				meterConfig.KoefTransBD = 1000;
				meterConfig.UnitBD = 30;
				// Block i pairs with TBLKCF1…TBLKCF6 from class 14 and with arrayTOU_block[i-1]. A
				// zero id or an empty mapped C-parameter skips the block and leaves its slots
				// null.
				for(int i = 1; i <= 6; i++)
				{
					idTau = (int)GetValue("TBLKCF" + i.ToString(), 14);
					if(idTau != 0)
					{
						C_Param = Get_C_ParameterTOU(idTau);
                        if (C_Param != "")
                        {
							value1 = 0;
							// The three cases differ only in which decoded class they read and in
							// the timestamp: exact meter time for 11, day start for 12, month
							// start for 13.
							switch (typeData)
							{
								case 11:
									dprm = dt;
									
									#region вычитывание +А
									// The A, B and C groups' kwh fields give the +A, -A and +R
									// values, each decoded with dploce integer digits; the D group
									// and the leading kwh bytes are not used.
									value = Functions.BCDtoFloat(dploce, clas11.arrayTOU_block[i - 1].akwh);
									extPrm = "1, 1, " + C_Param + ", 8, 1, 255,0,0";
									
									value1 += value;
                                    queryResult[cnt++] = MainVar.MakeExecSQL("AddToData",                                                                                                             
                                                                             //номер прибора
                                                                             idFider.ToString() + ", " +
                                                                             //дата среза
                                                                             "'" + dprm.
                                                                                 ToString(MainVar.cDTime) + "', " +
                                                                             //срез
                                                                             value.ToString() + ", " + extPrm
                                        );

									#endregion

									#region вычитывание -А
									value = Functions.BCDtoFloat(dploce, clas11.arrayTOU_block[i - 1].bkwh);
									extPrm = "1, 1, " + C_Param + ", 8, 2, 255,0,0";
									
									value1 += value;
                                    queryResult[cnt++] = MainVar.MakeExecSQL("AddToData",                                                                                                             
                                                                             //номер прибора
                                                                             idFider.ToString() + ", " +
                                                                             //дата среза
                                                                             "'" + dprm.
                                                                                 ToString(MainVar.cDTime) + "', " +
                                                                             //срез
                                                                             value.ToString() + ", " + extPrm
                                        );
									#endregion

									#region вычитывание +R
									value = Functions.BCDtoFloat(dploce, clas11.arrayTOU_block[i - 1].ckwh);
									extPrm = "1, 1, " + C_Param + ", 8, 3, 255,0,0";
									
									value1 += value;
                                    queryResult[cnt++] = MainVar.MakeExecSQL("AddToData",                                                                                                             
                                                                             //номер прибора
                                                                             idFider.ToString() + ", " +
                                                                             //дата среза
                                                                             "'" + dprm.
                                                                                 ToString(MainVar.cDTime) + "', " +
                                                                             //срез
                                                                             value.ToString() + ", " + extPrm
                                        );
									#endregion
									

									#region приведение к нужному диапазону
									// Repeated subtraction keeps only the remainder below dLim, so
									// the sum row never exceeds the display range even if
									// individual values do.
									while(value1 >= dLim)
										value1 -= dLim;
									#endregion

									#region запись суммарного значения
                                    queryResult[cnt++] =
                                        MainVar.MakeExecSQL("AddToData", 
                                        //номер прибора
                                        idFider.ToString() + ", " +
                                        //дата среза
                                        "'" + dprm.ToString(MainVar.cDTime) + "', " +
                                        //срез
                                        value1.ToString() + ", " +
                                        //номер тариффного параметра
                                        "1, 1, " + C_Param + ", 8, 0, 255,0,0"
                                        );
									#endregion
									break;

								case 12:
									// ddprm already has the time cut to midnight of dt.
									dprm = ddprm;//не округляем на одни сутки вперед, т.к. счетчик сделал это за нас
									#region вычитывание +А
									value = Functions.BCDtoFloat(dploce, clas12.arrayTOU_block[i - 1].akwh);
									extPrm = "1, 1, " + C_Param + ", 8, 1, 255,0,0";
									
									value1 += value;
                                    queryResult[cnt++] = MainVar.MakeExecSQL("AddToData",                                                                                                             
                                                                             //номер прибора
                                                                             idFider.ToString() + ", " +
                                                                             //дата среза
                                                                             "'" + dprm.
                                                                                 ToString(MainVar.cDTime) + "', " +
                                                                             //срез
                                                                             value.ToString() + ", " + extPrm
                                        );
									#endregion

									#region вычитывание -А
									value = Functions.BCDtoFloat(dploce, clas12.arrayTOU_block[i - 1].bkwh);
									extPrm = "1, 1, " + C_Param + ", 8, 2, 255,0,0";
									
									value1 += value;
                                    queryResult[cnt++] = MainVar.MakeExecSQL("AddToData",                                                                                                             
                                                                             //номер прибора
                                                                             idFider.ToString() + ", " +
                                                                             //дата среза
                                                                             "'" + dprm.
                                                                                 ToString(MainVar.cDTime) + "', " +
                                                                             //срез
                                                                             value.ToString() + ", " + extPrm
                                        );
									#endregion

									#region вычитывание +R
									value = Functions.BCDtoFloat(dploce, clas12.arrayTOU_block[i - 1].ckwh);
									extPrm = "1, 1, " + C_Param + ", 8, 3, 255,0,0";
									
									value1 += value;
                                    queryResult[cnt++] = MainVar.MakeExecSQL("AddToData",                                                                                                             
                                                                             //номер прибора
                                                                             idFider.ToString() + ", " +
                                                                             //дата среза
                                                                             "'" + dprm.
                                                                                 ToString(MainVar.cDTime) + "', " +
                                                                             //срез
                                                                             value.ToString() + ", " + extPrm
                                        );
									#endregion

									#region приведение к нужному диапазону
									while(value1 >= dLim)
										value1 -= dLim;
									#endregion

									#region запись суммарного значения
                                    queryResult[cnt++] =
                                        MainVar.MakeExecSQL("AddToData",
                                        //номер прибора
                                        idFider.ToString() + ", " +
                                        //дата среза
                                        "'" + dprm.ToString(MainVar.cDTime) + "', " +
                                        //срез
                                        value1.ToString() + ", " +
                                        //номер тариффного параметра
                                        "1, 1, " + C_Param + ", 8, 0, 255,0,0"
                                        );
									#endregion
									break;
								// The monthly case stamps with dmprm and reads clas13, which
								// InitStruct has just refreshed because the read is forced.
								case 13:
									#region вычитывание +А
									value = Functions.BCDtoFloat(dploce, clas13.arrayTOU_block[i - 1].akwh);
									extPrm = "1, 1, " + C_Param.ToString() + ", 8, 1, 255,0,0";
									
									value1 += value;
                                    queryResult[cnt++] = MainVar.MakeExecSQL("AddToData",                                                                                                             
                                                                             //номер прибора
                                                                             idFider.ToString() + ", " +
                                                                             //дата среза
                                                                             "'" + dmprm.
                                                                                 ToString(MainVar.cDTime) + "', " +
                                                                             //срез
                                                                             value.ToString() + ", " + extPrm
                                        );
									#endregion

									#region вычитывание -А
									value = Functions.BCDtoFloat(dploce, clas13.arrayTOU_block[i - 1].bkwh);
									extPrm = "1, 1, " + C_Param.ToString() + ", 8, 2, 255,0,0";
									
									value1 += value;
                                    queryResult[cnt++] = MainVar.MakeExecSQL("AddToData",                                                                                                             
                                                                             //номер прибора
                                                                             idFider.ToString() + ", " +
                                                                             //дата среза
                                                                             "'" + dmprm.
                                                                                 ToString(MainVar.cDTime) + "', " +
                                                                             //срез
                                                                             value.ToString() + ", " + extPrm
                                        );
									#endregion

									#region вычитывание +R
									value = Functions.BCDtoFloat(dploce, clas13.arrayTOU_block[i - 1].ckwh);
									extPrm = "1, 1, " + C_Param.ToString() + ", 8, 3, 255,0,0";
									
									value1 += value;
                                    queryResult[cnt++] = MainVar.MakeExecSQL("AddToData",                                                                                                             
                                                                             //номер прибора
                                                                             idFider.ToString() + ", " +
                                                                             //дата среза
                                                                             "'" + dmprm.
                                                                                 ToString(MainVar.cDTime) + "', " +
                                                                             //срез
                                                                             value.ToString() + ", " + extPrm
                                        );
									#endregion
									

									#region приведение к нужному диапазону
									while(value1 >= dLim)
										value1 -= dLim;
									#endregion

									#region запись суммарного значения
                                    queryResult[cnt++] =
                                        MainVar.MakeExecSQL("AddToData",
                                        //номер прибора
                                        idFider.ToString() + ", " +
                                        //дата среза
                                        "'" + dmprm.ToString(MainVar.cDTime) + "', " +
                                        //срез
                                        value1.ToString() + ", " +
                                        //номер тариффного параметра
                                        "1, 1, " + C_Param.ToString() + ", 8, 0, 255,0,0"
                                        );
                                    #endregion

									break;
							}
						}
					}
				}
                #endregion

				// All statements go to ExecSqls in one pass, including null slots from skipped
				// blocks.
				ExecSqls();
				// The success flag is set whenever at least one statement was built, whether or
				// not typeData matched a case.
				if(cnt > 0)
					GetAuOK = true;
			}
			catch(Exception ex)
			{
				// The error is logged with the caption, then rethrown unchanged so callers still
				// see the original exception.
				WWErrors.ToConsole(Capt + ": " + CommonResource.logReadDataError, ex);
				throw;
			}
		}
		
		/// <summary>
		/// Чтения журнала событий
		/// </summary>
		public override void LoadLogEventData()
		{
			// Event log loading has no logic of its own and delegates entirely.
			GetLogEvent();
		}
		
		/// <summary>
		/// Чтение журнала событий
		/// </summary>
		protected override void GetLogEvent()
		{
			WWErrors.ToConsole(CommonResource.logLoadLogEventData, this);

			// Like the other readers, the handshake runs only when the session flag is not set.
			if(!handshake)
				HandShake(Repeat);
			
			//запросы на вычитывание LogEvent
			queryResult = new string[8];
			// Exactly eight statements fill queryResult: two pairs of power-fail start and stop
			// times from class 16, then four time-correction times from class 15.
			int cnt = 0;
			
			// Both classes are forced, but InitStruct only fetches them through a DeviceConverter
			// or null unit; with a DeviceLink unit the previous contents are used.
			InitStruct(16, true);//чтение нагрузки
			InitStruct(15, true);//чтение тау событий
			DateTime dprm;

			#region Записываем выключение фаз
			// PFSTST values are logged with record type 0 and PFSTP values with type 1, using the
			// millisecond date format.
			dprm = (DateTime)GetValue("PFSTST1", 16);
            queryResult[cnt++] = MainVar.MakeExecSQL("AddToLog", 
				//номер прибора
                idFider.ToString() + ", " + 
                //дата
				"'" + dprm.ToString(MainVar.cDTimeMiSec) + "'," +
				//тип записи
                0.ToString()
				);
			dprm = (DateTime)GetValue("PFSTP1", 16);
            queryResult[cnt++] = MainVar.MakeExecSQL("AddToLog",
				//номер прибора
                idFider.ToString() + ", " +
				//дата
				"'" + dprm.ToString(MainVar.cDTimeMiSec) + "'," +
				//тип записи
                1.ToString()
				);
			dprm = (DateTime)GetValue("PFSTST2", 16);
            queryResult[cnt++] = MainVar.MakeExecSQL("AddToLog",
				//номер прибора
                idFider.ToString() + ", " +
                //дата
                "'" + dprm.ToString(MainVar.cDTimeMiSec) + "'," +
                //тип записи
                0.ToString()
                );

			dprm = (DateTime)GetValue("PFSTP2", 16);
            queryResult[cnt++] = MainVar.MakeExecSQL("AddToLog", 
				//номер прибора
                idFider.ToString() + ", " +
                //дата
                "'" + dprm.ToString(MainVar.cDTimeMiSec) + "'," +
                //тип записи
                1.ToString()
                );
			#endregion

			#region записываем коррекцию времени
			// TDPRI values are logged with record type 3 and TDAFT values with type 4.
			dprm = (DateTime)GetValue("TDPRI1", 15);
            queryResult[cnt++] = MainVar.MakeExecSQL("AddToLog",
				//номер прибора
                idFider.ToString() + ", " +
                //дата
                "'" + dprm.ToString(MainVar.cDTimeMiSec) + "'," +
                //тип записи
                3.ToString()
                );
            
			dprm = (DateTime)GetValue("TDPRI2", 15);
            queryResult[cnt++] = MainVar.MakeExecSQL("AddToLog",
				//номер прибора
                idFider.ToString() + ", " +
                //дата
                "'" + dprm.ToString(MainVar.cDTimeMiSec) + "'," +
                //тип записи
                3.ToString()
                );
            
			dprm = (DateTime)GetValue("TDAFT1", 15);
            queryResult[cnt++] = MainVar.MakeExecSQL("AddToLog",
				//номер прибора
                idFider.ToString() + ", " +
                //дата
                "'" + dprm.ToString(MainVar.cDTimeMiSec) + "'," +
                //тип записи
                4.ToString()
                );
            
			dprm = (DateTime)GetValue("TDAFT2", 15);
            queryResult[cnt++] = MainVar.MakeExecSQL("AddToLog",
				//номер прибора
                idFider.ToString() + ", '" +
                //дата
                dprm.ToString(MainVar.cDTimeMiSec) + "'," +
                //тип записи
                4.ToString()
                );
            #endregion

			// All eight statements are sent together; no success flag is set here.
			ExecSqls();
        }

		#region запись коэффициентов и профиля нагрузки

		/// <summary>
		/// Установка параметров счетчика для ABBAlpha
		/// </summary>
		public override void GetConfig()
		{
			// The loop reads every listed class, class 14 included.
			byte[] p = { 10, 0, 2, 14 }; //адреса классов, из которых берем коэффициенты
			// With false, each class is fetched only if uninitialized or if DATREP no longer
			// matches DTChangeProgram; otherwise cached values are used.
			bool b = false; //выбор выполнять запрос к прибору или нет
			try
			{
				// The classes must be loaded before the GetValue calls below, which read from
				// them.
				for (int c = 0; c < p.Length; c++)
				{
					InitStruct(p[c], b); //заносим данные в классы
				}
				//определение мультипликативных знчений
                HTConfig.Clear();
				// HTConfig is cleared and rebuilt each call. LPSCALE is stored as an int parsed
				// from text, so a non-numeric value throws FormatException, which the catch wraps;
				// the other entries are stored as strings.
				HTConfig.Add("lplen", GetValue("lplen", 14).ToString());
				HTConfig.Add("LPSCALE", (Int32.Parse(GetValue("LPSCALE", 14).ToString())));
				HTConfig.Add("kdadj", GetValue("kdadj", 10).ToString()); //коэффициент трансформации
				HTConfig.Add("val", "Wt"); //считывание значений в Ваттах
				HTConfig.Add("mtrsn", GetValue("mtrsn", 10).ToString()); //серийный номер прибора
				HTConfig.Add("ACCTID", GetValue("ACCTID", 2).ToString()); //номер счетчика (2-ые 4 цифры - серийный номер)
			}
			catch (Exception ex)
			{
				string sErr = Capt + CommonResource.cReadConfigError;
				throw WWErrors.CatchException(ex, false, true, sErr);
			}
		}

		#endregion

		/// <summary>
		/// Чтение профиля нагрузки
		/// </summary>
		public override void GetProfileData()
		{

			// The handshake must precede the class reads below.
			if(!handshake)
				HandShake(Repeat);

			bool dataExist = false;
			
			try
			{
				//задаем адрес класса, из которого будем принимать счетчик
				byte[] Class = { 9, 0, 2, 10, 14, 16, 9, 17 };//которые будут вычитываться в этой и след. функциях
				// ReadMod[k] is the force flag for Class[k]; classes 9, 16, 9 are forced. The loop
				// stops before the last entry, so class 17 is read separately with the computed
				// byte count.
				bool[] ReadMod = { true, false, false, false, false, true, true, true };
				#region чтение данных

				WWErrors.ToConsole(CommonResource.logLoadProfileData, this);


				DateTime dt, dtlpp;
				short i, Num;
				// dtlpp is the last profile point already stored for this device and port; only
				// intervals after it are written.
				dtlpp = MeterDevice.GetLastPointProfil(IdDevice, PortID);

				//считывание
				//читаем структуру
				for(int j = 0; j < Class.Length-1; j++)
				{
					// Order matters: class 9 is read first so the checks for classes 0, 2, 10 and
					// 14 compare against a fresh DTChangeProgram.
					InitStruct(Class[j], ReadMod[j]);
				}
				// Meter time TD, lplen, LPSCALE and fullred come from classes just loaded; a
				// missing or mistyped value fails the unboxing casts and is wrapped by the catch.
				dt = (DateTime)GetValue("TD", 9);
				int lplen = (int)GetValue("lplen", 14);
				int lpscale = (int)GetValue("LPSCALE", 14);
				logger.ToLog("lpscale=" + lpscale, MsgType.DEBUG);
				int fullred = (int)GetValue("fullred", 16);
                //преобразуем квар*ч в кВт
                meterConfig.KoefTransLP = double.Parse(GetValue("UKE", 0).ToString()) * lpscale;
                // KoefTransLP scales raw 14-bit profile values; for example, UKE 0.5 and lpscale 2
                // give a factor of 1.0.
                meterConfig.LpLen = lplen;
                meterConfig.UnitLP = 27;

                // NumParams counts the enabled channels and sizes each record at 2 bytes per
                // channel for the byte count.
                Num = GetLengthLoadProfile(dt, dtlpp, (byte)lplen, NumParams, fullred);

				//без этих проверок может грохнуться, когда не успела обновиться LR из-за ошибочнывх данных	
				if(Num == -1)
					return;

				// i first serves as the class number for ReadClass and is then reused as the
				// interval loop counter.
				i = 17;

				// Class 17 is only fetched through a DeviceConverter or null unit. With a
				// DeviceLink unit clas17 keeps its previous contents; if it was never assigned,
				// AInterval is null and the loop below throws.
				if(unit is DeviceConverter || unit == null)
					clas17 = new Class17(ReadClass(i, Num, 0, (DeviceConverter)unit), NumParams, (int)GetValue("lplen",14));

				string sC_Parameter = "";
				// One slot per channel; each interval's statements reuse the same array and are
				// sent before the next interval.
				queryResult = new string[NumParams];
				for(i = 0; i < clas17.AInterval.Length; i++)
				{
					for(int j = 0; j < NumParams; j++)
					{
						// Clearing the slot ensures a channel that is skipped in this interval
						// does not resend the previous interval's statement.
						queryResult[j] = null;
						// Flag names are built as 'A'+j followed by IOFLG, so j = 0 reads AIOFLG
						// and j = 1 reads BIOFLG.
						int idParamBD = (int)GetValue(((char)(65 + j)).ToString() + "IOFLG", 14);
						if(idParamBD != 0)
						{
							sC_Parameter = Get_C_Parameter(idParamBD);
							// A value is stored only if it is not 32767, lies after dtlpp, is not
							// in the future, and has quality 100; records flagged with bit 0x40
							// (quality 101) are dropped.
							if(clas17.AInterval[i].valueInterval[j] != 32767 && clas17.AInterval[i].DTInterval > dtlpp &&
								clas17.AInterval[i].DTInterval <= DateTime.Now && clas17.AInterval[i].Quality == 100)
							{
								double kwh = (clas17.AInterval[i].valueInterval[j] * meterConfig.KoefTransLP);
								// The row is stamped meterInterval minutes before the interval's
								// own timestamp.
								DateTime date = clas17.AInterval[i].DTInterval.AddMinutes(- meterInterval);
								// The index numbers slots from midnight starting at 1; with
								// meterInterval 30, a stamp of 10:30 becomes 10:00 and gives
								// 600/30 + 1 = 21, while 00:30 gives 1.
								int indx = (date.Hour * 60 + date.Minute) / meterInterval + 1;
								queryResult[j] = MainVar.MakeExecSQL("AddToData",
									//номер прибора
                                    idFider.ToString() + ", " +
									//дата среза
                                    "'" + date.ToString(MainVar.cDTime) + "', " +
									//срез
                                    kwh.ToString() + ", " +
									//тариф
                                    "1, 1, " + sC_Parameter + ", 29, 0, 255, " +
									//Quality
                                    clas17.AInterval[i].Quality + ", " +
									//индекс
                                    indx
                                    );
								dataExist = true;
							}
						}
					}
					// Statements are executed per interval, so rows for earlier intervals are
					// already written if a later one throws.
					ModuleDB.ExecNonQuery(queryResult);//передача в бд
					// dataExist stays true once any row is built, so the success flag is set on
					// that interval and on every later one.
					if(dataExist)
						GetGrOK = true;
				}
				#endregion
			}
			catch(Exception ex)
			{
				string sErr = Capt + CommonResource.cReadError;
				throw WWErrors.CatchException(ex, false, true, sErr);
			}
		}
		
	}
}
