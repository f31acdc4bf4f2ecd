/*
 * Polls one meter over a serial link and turns what it reads into "AddToData" and "AddToLog"
 * calls. The calls are collected in queryResult and flushed by ExecSqls. GetData picks billing
 * totals, load profile, event log or instant measurements by the configured parameter type. Every
 * path first calls InitStruct over a list of class numbers, which reads raw classes with ReadClass
 * and keeps them in HTABBClasses or in the clas11/12/13/16/17/53 fields. GetValue then takes named
 * values by class number, so a class must be read before its values are used. Nested structs split
 * the raw byte blocks at fixed offsets.
 */
using System;
using System.Collections;
using System.Data;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using ARM.Properties;

namespace ARM
{
	/// <summary>
	/// State kept between calls includes the parsed class structs, the handshake flag and the
	/// DTChangeProgram pair. Because of this, a class read by one method can be served from cache
	/// to the next method without another exchange.
	/// </summary>
	public class ABBEAlpha1_1 : ABBMeters
    {
        #region Описание структур 

        /// <summary>
        /// получ. на момент тек. показ. эн.
        /// </summary>
        private Class11 clas11;

        /// <summary>
        /// получ. на момент показ. при публ. эн.
        /// </summary>
        private Class11 clas13;
        /// <summary>
        /// получ. данные журнала "итоги за все сутки"
        /// </summary>
        private Class12 clas12;
        /// <summary>
        /// Профиль мощности
        /// </summary>
        private Class17 clas17;

        /// <summary>
        /// Журнал событий
        /// </summary>
        private Class16 clas16;

        /// <summary>
        /// Parsed phase-outage class 53. It is rebuilt on each GetLogEventData call, and that
        /// method is the only place it is read.
        /// </summary>
        private Class53 clas53;

		#endregion

		#region Конструкторы
		
		/// <summary>
		/// Prepares one empty ABBClass slot per configured class before any exchange. InitStruct
		/// and InitABBClass later fill these slots by class number.
		/// </summary>
		public ABBEAlpha1_1(IDataReader myRead, Connect con) : base(myRead, con)
		{
			try
            {
				HTABBClasses = new Hashtable(Lists.HTXmlABBEA1_1Class.Count);

				foreach (string key in Lists.HTXmlABBEA1_1Class.Keys)
                {
					ABBXmlClass tempXmlClass = (ABBXmlClass)Lists.HTXmlABBEA1_1Class[key];
					// The key is IdName, while InitStruct looks slots up with nClass.ToString(),
					// so the two must match as text for the cache to be found. A repeated IdName
					// makes Hashtable.Add throw, which lands in the catch below.
					HTABBClasses.Add(tempXmlClass.IdName, new ABBClass());
				}

                // Joins the keys into one comma list for the debug log only. This makes a mismatch
                // between configured names and class numbers visible.
                string events = String.Join(",", HTABBClasses.Keys.Cast<object>().Select(x => x.ToString()).ToArray());
                logger.ToLogDebug("hashtable={0}", events);
            }
			catch (Exception ex)
            {
				string fact = Capt + CommonResource.cCreateAbbError + " ABBEAlpha1_1";
				// The exception built by WWErrors.CatchException is what gets thrown, with Capt
				// and the creation-error text as its description.
				throw WWErrors.CatchException(ex, false, true, fact);
			}
		}
		#endregion

		#region Методы протоколов

		/// <summary>
		/// Returns how many days of profile to request from the meter, or -1 when no new interval
		/// can exist yet. It does this by counting calendar days between the last stored point and
		/// curDT and then adding a 25% margin.
		/// </summary>
		public static short GetCountsDays(DateTime dtLPP, int delta, byte lPLen, DateTime curDT, int iDMeter)
        {
			// A default DateTime means no point is stored yet, so a single day is requested.
			if (dtLPP.Ticks == 0)
            {
				return 1;
			}
			// The next interval after dtLPP ends at dtLPP + lPLen minutes. If that moment has not
			// been reached, nothing new exists. Example: with lPLen 30, dtLPP 10:00 and curDT
			// 10:20, the method returns -1 and GetProfileData stops.
			if (curDT < dtLPP.AddMinutes(lPLen))
            {
				return -1;
			}

			// A TimeSpan built from Ticks has Days equal to whole days since 0001-01-01, so
			// subtracting the two gives a calendar-day difference with the time of day ignored.
			// Shifting dtLPP back by delta hours makes a point just after midnight with delta 1
			// count from the previous day.
			TimeSpan ts = new TimeSpan(curDT.Ticks);
			TimeSpan ts1 = new TimeSpan(dtLPP.AddHours( -1 * delta).Ticks);

			// Example: dtLPP 10 Jan 12:00, delta 0, curDT 14 Jan 08:00. The day numbers differ by
			// 4, and adding 1 gives 5.
			short days = (short)(ts.Days - ts1.Days + 1);
            // Continuing the example, 5 × 0.25 = 1.25, which truncates to 1, so 6 days are
            // requested. The cast back to short drops the fraction.
            days += (short)(((double)days) *0.25);
			return days;
        }

        /// <summary>
        /// Считывание класса с устройства
        /// </summary>
        /// <param name="nClass">номер класса</param>
        protected override void InitStruct(byte nClass, bool read)
        {
            // The slot for this class number. A missing slot is only logged here, with the key
            // list, so the lookup mismatch shows up in the debug log.
            ABBClass par = (ABBClass)HTABBClasses[nClass.ToString()];
            if (par == null)
            {
                string events = String.Join(",", HTABBClasses.Keys.Cast<object>().Select(x => x.ToString()).ToArray());
                logger.ToLogDebug("hashtable={0} nclass={1}", events, nClass);
            }

            // Class numbers not listed fall to default, and no read happens for them.
            switch (nClass)
            {
                // These configuration classes are cached in HTABBClasses through InitABBClass.
                case 0:
                case 2:
                case 8:
                case 10:
                case 14:
                case 15:
                    // A class is re-read when read is forced, when its slot was never initialized,
                    // or when class 9's DATREP differs from DTChangeProgram. When read is false,
                    // `|` evaluates both sides, so the DATREP lookup on class 9 runs every time.
                    // Callers therefore read class 9 before the other classes.
                    if (read || !par.isInitialize | (Convert.ToDateTime(GetValue("DATREP", 9)) != DTChangeProgram))
                    {
                        // The two type checks are separate ifs. A null unit casts cleanly and goes
                        // to the DeviceConverter overload, while a unit of neither type reads
                        // nothing.
                        if (unit is DeviceLink)
                            InitABBClass(nClass.ToString(), ReadClass(nClass, 0, 0, (DeviceLink)unit));
                        if (unit is DeviceConverter || unit == null)
                            InitABBClass(nClass.ToString(), ReadClass(nClass, 0, 0, (DeviceConverter)unit));
                    }
                    break;
                case 11:
                    // Class 11 is read only when forced. Otherwise the previous clas11 stays in
                    // place, and it is a default struct with null arrays if it was never read.
                    if (read)
                    {
                        if (unit is DeviceLink)
                            clas11 = new Class11(ReadClass(nClass, 0, 0, (DeviceLink)unit), TouBlocks);
                        if (unit is DeviceConverter || unit == null)
                            clas11 = new Class11(ReadClass(nClass, 0, 0, (DeviceConverter)unit), TouBlocks);
                    }
                    break;
                case 12:
                    // When the condition holds, clas12 is rebuilt from a fresh read. Class12 sets
                    // DTReadBillingData to DateTime.Now in its constructor, and that stamp is what
                    // the day and tick tests check.
                    if ((clas12.DTReadBillingData.Day != DateTime.Today.Day) || (clas12.DTReadBillingData.Ticks != 0) || read)
                    {
                        if (unit is DeviceLink)
                            clas12 = new Class12(ReadClass(nClass, 0, 0, (DeviceLink)unit), TouBlocks);
                        if (unit is DeviceConverter || unit == null)
                            clas12 = new Class12(ReadClass(nClass, 0, 0, (DeviceConverter)unit), TouBlocks);
                    }
                    break;
                case 13:
                    // Class 13 is read at most once per calendar month unless forced. Example:
                    // after a read on 31 March, a call on 1 April sees a different month and reads
                    // again. A zero stamp means the class was never read.
                    if ((clas13.DTReadBillingData.Month != DateTime.Today.Month) || (clas13.DTReadBillingData.Ticks == 0) || read)
                    {
                        if (unit is DeviceLink)
                            clas13 = new Class11(ReadClass(nClass, 0, 0, (DeviceLink)unit), TouBlocks);
                        if (unit is DeviceConverter || unit == null)
                            clas13 = new Class11(ReadClass(nClass, 0, 0, (DeviceConverter)unit), TouBlocks);
                    }
                    break;
                case 9:
                    // When class 9 is already cached, its stored DATREP is taken as the current
                    // change mark before deciding whether to read.
                    if (par.isInitialize)
                    {
                        curDTChangeProgramm = Convert.ToDateTime(GetValue("DATREP", 9));
                    }
                        
                    // The read happens when the mark differs from DTChangeProgram, or always when
                    // forced.
                    if ((curDTChangeProgramm != DTChangeProgram) || read)
                    {
                        logger.ToLogDebug("class9 unit={0}", unit);

                        if (unit is DeviceLink)
                            InitABBClass(nClass.ToString(), ReadClass(nClass, 0, 0, (DeviceLink)unit));
                        //в оборудовании хранятся конвертеры и модемы, аналог. для linkdevice
                        if (unit is DeviceConverter || unit == null)
                            InitABBClass(nClass.ToString(), ReadClass(nClass, 0, 0, (DeviceConverter)unit));
                        // After the read, the fresh DATREP is copied into both fields. A later
                        // unforced InitStruct(9) then skips the exchange until the value differs
                        // again.
                        curDTChangeProgramm = Convert.ToDateTime(GetValue("DATREP", 9));
                        DTChangeProgram = curDTChangeProgramm;
                    }
                    break;
                default:
                    break;
            }
		}

		/// <summary>
		/// Получение данных
		/// </summary>
		/// <param name="idParam">идентификатор параметра</param>
		public override void GetData(int idParam)
        {
			// Parameter descriptions are keyed by the decimal text of idParam. An id missing from
			// the list raises cIdentificationParamError before any exchange.
			ABBXmlParamClass tempParamClass = (ABBXmlParamClass)Lists.HTXmlParamEAlpha1_1Class[idParam.ToString()];
			if (tempParamClass == null)
            {
				throw new Exception(CommonResource.cIdentificationParamError);
			}
			

			// Type picks the reader. Only ReadMeash passes the parameter description through, and
			// ReadBilling passes its Num as the class to read.
			switch (tempParamClass.Type)
            {
				case "ReadMeash":
					GetQuantity(tempParamClass);
					break;
				case "ReadProfil":
					GetProfileData();
					break;
				case "ReadBilling":
					GetBillingData(tempParamClass.Num);
					break;
				case "ReadLogEvent":
					GetLogEventData();
					break;
				// Recognised, but no data is read and queryResult is left as it was.
				case "FuncWithoutData":
					break;
				default:
					// Any other type raises cNotSupported.
					throw new Exception(CommonResource.cNotSupported);
			}
		}

		/// <summary>
		/// Получение итоговых данных
		/// </summary>
		public override void GetBillingData(byte typeData)
        {
			// Read order is: class 9 forced (for the meter time), then configuration classes 2, 10
			// and 0 from cache, then class 9 again unforced, then the requested billing class
			// forced. typeData is 11, 12 or 13 in the switch below.
			byte[] nClass = { 9, 2, 10, 0, 9, (byte)typeData };
			bool[] dataParam = { true, false, false, false, false, true };
			DateTime curT = DateTime.Now;
			DateTime lastData = curT;

            // Defaults for the daily case. Only typeData 12 replaces them with values from class
            // 2, and eatrvflg 1 switches the class 12 logic to monthly records.
            int eatrvflg = 0;
            int eatrday0 = 1;
            int eatrday1 = 1;
            int mss = 15;
            
			for (int j = 0; j < nClass.Length; j++)
            {
				// Runs only just before the final billing-class read. This allows the method to
				// stop before that exchange when nothing new is due.
				if (j == nClass.Length - 1)
                {
					// Meter time TD from class 9, which was read by the first list entry. It
					// becomes the timestamp for current readings and the end point for the day
					// count.
					curT = (DateTime)this.GetValue("TD", 9);
                
                    if (typeData == 12)
                    {
                        eatrvflg = (int)GetValue("eatrvflg", 2);
                        eatrday0 = (int)GetValue("eatrday0", 2);
                        eatrday1 = (int)GetValue("eatrday1", 2);
                        // A zero day would make the DateTime built from eatrday1 below invalid, so
                        // it is raised to 1.
                        if (eatrday1 == 0)
                            eatrday1 = 1;
                        mss = (int)GetValue("mss", 2);
                        // Date of the newest stored billing record for this device and port, with
                        // the time part removed.
                        lastData = MeterDevice.GetLastDataBilling(IdDevice, PortID).Date;
                        // A lastData equal to SetDate is moved back one day. Any other value is
                        // only written to the console.
                        if (lastData == SetDate)
                            lastData = lastData.AddDays(-1);
                        else
                            WWErrors.ToConsole(CommonResource.logLoadArchiveDataLastData + lastData.ToString() + "]",this);

                        // Daily mode stops when the meter date is not a whole day past lastData.
                        // Example: curT 5 May 10:00 and lastData 5 May give 0.42 days, which casts
                        // to 0, so the method returns without reading class 12.
                        if (eatrvflg == 0)
                        {
                            TimeSpan ts = curT.Subtract(lastData.Date);
                            if ((int)ts.TotalDays <= 0)
                                return;
                        }
                        else
                        if ((DateTime)GetValue("DATATR", 9) <= lastData)
                            return;
                    }
                }
				this.InitStruct(nClass[j], dataParam[j]);
			}
			GetLogEvent();

			// dploce feeds both the rollover limit and every BCDtoFloat call below, so all
			// converted values share the same decimal setting.
			int dploce = (int)this.GetValue("dploce", 0);
			int dplocd = (int)this.GetValue("dplocd", 0);

			// The limit at which the three-rate sum wraps. Example: dploce 2 gives d = 10^6.
			double d = Math.Pow(10.0, (double)(8 - dploce));
			// A fixed 500 slots, with kol counting those filled. Slots after kol stay null.
			queryResult = new string[500];

			int kol = 0;
			int blockCfg = 0;
			double mntA;
			// st1 is the first day of the meter's month. Class 13 rows and monthly class 12 rows
			// are dated from it.
			DateTime st = new DateTime(curT.Year, curT.Month, curT.Day);
			DateTime st1 = new DateTime(curT.Year, curT.Month, 1);

            if ((typeData == 12) && (eatrvflg == 1))
            {
                logger.ToLogDebug(String.Format("eatrday1 = {0}",eatrday1));
                // Monthly mode dates records from the billing day instead, clamped to the month
                // length and moved back a month if it has not come yet. Example: eatrday1 31 on 15
                // Feb 2023 gives Min(31, 28) = 28, so 28 Feb, and since 15 < 31 the date becomes
                // 28 Jan.
                st1 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, Math.Min(eatrday1, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month)));
                if (DateTime.Now.Day < eatrday1)
                    st1 = st1.AddMonths(-1);
            }

            // These meterConfig values are set the same way for every billing type, before any row
            // is built.
            meterConfig.KoefTransBD = 1000;
            meterConfig.UnitBD = 30;

            // Up to four tariff blocks, each numbered by its EBLKCFn value in class 2. Block i
            // reads arrayTOU_block[i - 1].
            for (int i = 1; i <= 4; i++)
            {
                try
                {
                    // A missing or failing value is treated as 0, which means the block is not
                    // configured.
                    blockCfg = (int)GetValue("EBLKCF" + i.ToString(), 2);
                }
                catch
                {
                    blockCfg = 0;
                }

                if (blockCfg == 0)
                    continue;

                // Maps the block configuration to the parameter code written in each row. An empty
                // code means the block is skipped.
                string kodA = Get_C_ParameterTOU(blockCfg);

                if (kodA == string.Empty)
                    continue;

                double unitRazr;
                int z, dayIdx, maxInd;

                mntA = 0;

                // Any other typeData builds no rows, but ExecSqls still runs.
                switch (typeData)
                {
                    // Writes the A, B and C registers of this block as rates 1, 2 and 3 at meter
                    // time curT. Their sum goes in as rate 0.
                    case 11: //Текущие показания 
				        unitRazr = Functions.BCDtoFloat(dploce + 6, clas11.arrayTOU_block[i-1].akwh);
                        mntA += unitRazr;
                        queryResult[kol++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + curT.ToString(MainVar.cDTime) + "', " + unitRazr + ", 1, 1, " + kodA + ", 8, 1, 255,1,0");

                        unitRazr = Functions.BCDtoFloat(dploce + 6, clas11.arrayTOU_block[i-1].bkwh);
                        mntA += unitRazr;
                        queryResult[kol++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + curT.ToString(MainVar.cDTime) + "', " + unitRazr + ", 1, 1, " + kodA + ", 8, 2, 255,1,0");

                        unitRazr = Functions.BCDtoFloat(dploce + 6, clas11.arrayTOU_block[i-1].ckwh);
                        mntA += unitRazr;
                        queryResult[kol++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + curT.ToString(MainVar.cDTime) + "', " + unitRazr + ", 1, 1, " + kodA + ", 8, 3, 255,1,0");

				        // Folds the sum below d by repeated subtraction. Example: with d = 10^6, a
				        // sum of 1,200,000.5 becomes 200,000.5.
				        while (mntA >= d) 
					        mntA -= d;

                        queryResult[kol++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + curT.ToString(MainVar.cDTime) + "', " + mntA + ", 1, 1, " + kodA + ", 8, 0, 255,1,0");
                        // With four tariff blocks, only block 1 writes the reactive rows.
                        // Otherwise each configured block writes them again from the same clas11
                        // fields.
                        if ((i != 1) && (TouBlocks == 4)) //для EA05
                            continue;

                        // The reactive registers belong to the whole class, not to a block, so the
                        // block index plays no part here.
                        double pmint = Functions.BCDtoFloat(dploce + 6, clas11.ekvarh1);
                        double pmint1 = Functions.BCDtoFloat(dploce + 6, clas11.ekvarh2);
                        double pmint2 = Functions.BCDtoFloat(dploce + 6, clas11.ekvarh3);
                        double pmint3 = Functions.BCDtoFloat(dploce + 6, clas11.ekvarh4);
                        // Code 3 gets ekvarh1 + ekvarh2 and code 4 gets ekvarh3 + ekvarh4. Codes
                        // -1 to -4 then carry ekvarh1 to ekvarh4 one by one.
                        queryResult[kol++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + curT.ToString(MainVar.cDTime) + "', " + (pmint + pmint1) + ", 1, 1, " + 3 + ", 8, 0, 255,1,0"); 
                        queryResult[kol++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + curT.ToString(MainVar.cDTime) + "', " + (pmint2 + pmint3) + ", 1, 1, " + 4 + ", 8, 0, 255,1,0"); 
                        queryResult[kol++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + curT.ToString(MainVar.cDTime) + "', " + pmint + ", 1, 1, " + -1 + ", 8, 0, 255,1,0"); 
                        queryResult[kol++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + curT.ToString(MainVar.cDTime) + "', " + pmint1 + ", 1, 1, " + -2 + ", 8, 0, 255,1,0"); 
                        queryResult[kol++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + curT.ToString(MainVar.cDTime) + "', " + pmint2 + ", 1, 1, " + -3 + ", 8, 0, 255,1,0"); 
                        queryResult[kol++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + curT.ToString(MainVar.cDTime) + "', " + pmint3 + ", 1, 1, " + -4 + ", 8, 0, 255,1,0");
				        
                        break;
                    case 13:
                        // Same three rates and folded sum as class 11, but taken from clas13,
                        // dated st1 and without reactive rows.
                        unitRazr = Functions.BCDtoFloat(dploce + 6, clas13.arrayTOU_block[i - 1].akwh);
                        mntA += unitRazr;
                        queryResult[kol++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + st1.ToString(MainVar.cDTime) + "', " + unitRazr + ", 1, 1, " + kodA.ToString() + ", 8, 1, 255,0,0");

                        unitRazr = Functions.BCDtoFloat(dploce + 6, clas13.arrayTOU_block[i - 1].bkwh);
                        mntA += unitRazr;
                        queryResult[kol++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + st1.ToString(MainVar.cDTime) + "', " + unitRazr + ", 1, 1, " + kodA.ToString() + ", 8, 2, 255,0,0");

                        unitRazr = Functions.BCDtoFloat(dploce + 6, clas13.arrayTOU_block[i - 1].ckwh);
                        mntA += unitRazr;
                        queryResult[kol++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + st1.ToString(MainVar.cDTime) + "', " + unitRazr + ", 1, 1, " + kodA.ToString() + ", 8, 3, 255,0,0");

                        while (mntA >= d)
                            mntA -= d;

                        queryResult[kol++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + st1.ToString(MainVar.cDTime) + "', " + mntA + ", 1, 1, " + kodA.ToString() + ", 8, 0, 255,0,0");

                        break;
                    case 12: //Итоги за сутки
                        // Class 12 holds a ring of stored Class11 records. The high nibble of
                        // msstat gives how many are filled, and the high nibble of msndx gives the
                        // ring position the start index is counted back from.
                        int msstat = clas12.msstat >> 4;

                        // Several records but none marked as filled means this block writes
                        // nothing.
                        if ((msstat == 0) && (clas12.AClass11.Length > 1))
                            continue;

                        // A reply holding a single record is treated as one filled record.
                        if (clas12.AClass11.Length == 1)
                            msstat = 1;

                        maxInd = clas12.msndx >> 4;

                        // dayIdx is the highest ring index, so the ring holds dayIdx + 1 records.
                        // Daily mode allows at most 15 entries and caps this at msstat - 1.
                        // Monthly mode starts from mss - 1 but never goes below msstat - 1. For
                        // one MeterSerial value, msstat itself is used instead.
                        dayIdx = 14;

                        if (eatrvflg == 1)
                        {
                            dayIdx = mss - 1;
                            if (dayIdx < (msstat - 1))
                            {
                                dayIdx = (msstat - 1);
                                if (MeterSerial == 1038415)
                                    dayIdx = msstat;
                            }
                        }
                        else
                        if (dayIdx >= msstat)
                            dayIdx = msstat - 1;//истор мес.

                        // A position past the parsed records would index outside AClass11, so the
                        // block is skipped.
                        if (clas12.AClass11.Length <= maxInd)
                            continue;

                        // z starts as the number of whole days between lastData and the meter
                        // time.
                        TimeSpan deltaD = curT.Subtract(lastData.AddDays(0));

                        z = deltaD.Days;

                        // In monthly mode the days become a month count. Example: 45 days give 45
                        // / 30 + 1 = 2 records.
                        if (eatrvflg == 1)
                            z = z / 30 + 1;

                        // z is capped by both the filled count and the ring size, so no record is
                        // written twice.
                        if (z > msstat)
                            z = msstat;
                        if (z > (dayIdx + 1))
                            z = dayIdx + 1;

                        DateTime recDate;
                        // The oldest record to write is dated z - 1 days (or months) before the
                        // newest one.
                        if (eatrvflg == 0)
                            recDate = curT.AddDays(-z + 1);
                        else
                            recDate = st1.AddMonths(-z + 1);

                        // The start index is z steps behind maxInd and wraps around a ring of
                        // dayIdx + 1. Example: daily, dayIdx 14, maxInd 5, z 3 gives start 2. With
                        // maxInd 1 it gives 14 + 1 + (1 - 3) = 13, so records 13, 14, 0 are
                        // written.
                        if (msstat > 1)
                        {
                            if (maxInd >= z)
                                maxInd = maxInd - z;
                            else
                                maxInd = dayIdx + 1 + (maxInd - z);
                        }

                        WWErrors.ToConsole(string.Format("msstat={0} eatrvflg={1} mss={2} rec_count={3} DayIdx={4} maxInd={5}", clas12.msstat, eatrvflg, mss, z, maxInd, dayIdx),useDump);
                        // Writes one record per pass: three rates plus their sum, without the
                        // rollover fold used for classes 11 and 13.
                        while (z > 0)
                        {
                            // Each record starts its own sum, so rates from earlier records are
                            // not carried over.
                            mntA = 0;
                            unitRazr = Functions.BCDtoFloat(dploce + 6, clas12.AClass11[maxInd].arrayTOU_block[i - 1].akwh);
                            mntA += unitRazr;
                            queryResult[kol++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + recDate.Date.ToString(MainVar.cDT) + "', " + unitRazr + ", 1, 1, " + kodA.ToString() + ", 8, 1, 255,0,0");

                            unitRazr = Functions.BCDtoFloat(dploce + 6, clas12.AClass11[maxInd].arrayTOU_block[i - 1].bkwh);
                            mntA += unitRazr;
                            queryResult[kol++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + recDate.Date.ToString(MainVar.cDT) + "', " + unitRazr + ", 1, 1, " + kodA.ToString() + ", 8, 2, 255,0,0");

                            unitRazr = Functions.BCDtoFloat(dploce + 6, clas12.AClass11[maxInd].arrayTOU_block[i - 1].ckwh);
                            mntA += unitRazr;
                            queryResult[kol++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + recDate.Date.ToString(MainVar.cDT) + "', " + unitRazr + ", 1, 1, " + kodA.ToString() + ", 8, 3, 255,0,0");

                            queryResult[kol++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + recDate.Date.ToString(MainVar.cDT) + "', " + mntA + ", 1, 1, " + kodA.ToString() + ", 8, 0, 255,0,0");

                            // Reactive rows follow the same one-block rule as class 11, but they
                            // use the cDTime format while active rows use cDT.
                            if ((i == 1) || (TouBlocks != 4))
                            {
                                double pmintD = Functions.BCDtoFloat(dploce + 6, clas12.AClass11[maxInd].ekvarh1);
                                double pmintD1 = Functions.BCDtoFloat(dploce + 6, clas12.AClass11[maxInd].ekvarh2);
                                double pmintD2 = Functions.BCDtoFloat(dploce + 6, clas12.AClass11[maxInd].ekvarh3);
                                double pmintD3 = Functions.BCDtoFloat(dploce + 6, clas12.AClass11[maxInd].ekvarh4);
                                queryResult[kol++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + recDate.Date.ToString(MainVar.cDTime) + "', " + (pmintD + pmintD1) + ", 1, 1, " + 3 + ", 8, 0, 255,1,0");
                                queryResult[kol++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + recDate.Date.ToString(MainVar.cDTime) + "', " + (pmintD2 + pmintD3) + ", 1, 1, " + 4 + ", 8, 0, 255,1,0");
                                queryResult[kol++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + recDate.Date.ToString(MainVar.cDTime) + "', " + pmintD + ", 1, 1, " + -1 + ", 8, 0, 255,1,0");
                                queryResult[kol++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + recDate.Date.ToString(MainVar.cDTime) + "', " + pmintD1 + ", 1, 1, " + -2 + ", 8, 0, 255,1,0");
                                queryResult[kol++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + recDate.Date.ToString(MainVar.cDTime) + "', " + pmintD2 + ", 1, 1, " + -3 + ", 8, 0, 255,1,0");
                                queryResult[kol++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + recDate.Date.ToString(MainVar.cDTime) + "', " + pmintD3 + ", 1, 1, " + -4 + ", 8, 0, 255,1,0");
                            }

                            // The date and the ring index move forward together, so each record is
                            // stamped with its own day or month.
                            if (eatrvflg == 0)
                                recDate = recDate.AddDays(1);
                            else
                                recDate = recDate.AddMonths(1);

                            z--;
                            maxInd++;
                            // Wraps at the ring size, so index dayIdx is followed by 0.
                            if (maxInd == (dayIdx + 1))
                                maxInd = 0;
                        }
                        break;
                }
            }
            
			// Flushes every statement built for all blocks in a single batch.
			ExecSqls();

			// GetAuOK is set only when at least one statement was built. An early return or fully
			// skipped blocks leave it untouched.
			if (kol > 0)
				GetAuOK = true;
        }

		/// <summary>
		/// Квитирование
		/// </summary>
		public override void HandShake(int repeat)
        {
			// A DeviceLink needs no exchange, so only the flag is set.
			if (unit is DeviceLink)
            {
				handshake = true;
				return;
			}
            // The handshake flag persists, so after a successful remote handshake later calls skip
            // the exchange until something clears it.
            if (!handshake)
                HandShakeRemoute(repeat);
		}

		/// <summary>
		/// Получение конфигурации счетчика
		/// </summary>
		public override void GetConfig()
        {
			// Class 14 is last in this list, and the loop reads every entry, class 14 included.
			byte[] nClass = { 10, 0, 2, 14 };
			// With reads not forced, classes already cached are reused under InitStruct's refresh
			// rule.
			bool dataParam = false;

			try
            {
				string kodIO;
				for (int j = 0; j < nClass.Length; j++)
					InitStruct(nClass[j], dataParam);

				GetLogEvent();

				// Cleared first so that keys from an earlier poll, such as io slots no longer
				// configured, do not survive.
				HTConfig.Clear();
				HTConfig.Add("1", GetValue("lplen", 14).ToString());
				HTConfig.Add("2", GetValue("rplscal", 14).ToString());
				HTConfig.Add("3", GetValue("kdadj", 10).ToString());
				HTConfig.Add("4", "Wt");

				// Slots 5 to 8 follow io01flg to io04flg from class 14. A slot is added only when
				// the flag maps to a non-empty code, in the form "1.1.<code>.29.0.255".
				for (int i = 5; i <= 8; i++)
                {
					// The flag value goes through its text form and int.Parse, so a non-numeric
					// value throws and is wrapped by the catch below.
					kodIO = Get_C_Parameter(int.Parse(GetValue("io0" + (i - 4).ToString() + "flg", 14).ToString()));
					if (kodIO != "")
						HTConfig.Add(i.ToString(), "1.1." + kodIO + ".29.0.255");
				}

				// Keys 100 and 101 are the mtrsn value from class 10 and ACCTID from class 2.
				HTConfig.Add("100", GetValue("mtrsn", 10).ToString());
				HTConfig.Add("101", GetValue("ACCTID", 2).ToString());
			}
			catch (Exception ex)
            {
				// Any failure in reading or building becomes an exception with Capt and the
				// config-error text.
				string fact = Capt + CommonResource.cReadConfigError;
				throw WWErrors.CatchException(ex, false, true, fact);
			}
		}

		/// <summary>
		/// Получение данных профиля нагрузок
		/// </summary>
		public override void GetProfileData()
        {
			// Set when at least one profile point is written, which later sets GetGrOK.
			bool flagData = false;
			// Class 9 is forced first and last. The loop below stops before the final 17, because
			// class 17 needs a day count and is read separately.
			byte[] nClass = { 9, 8, 0, 10, 14, 9, 17 };
			bool[] dataParam = { true, false, false, false, false, false, true };
			// The upper bound for accepted intervals. Intervals ending after this moment are not
			// stored.
			DateTime curDT = GetTimeSmart();
			

			try
            {
				short originalDays;
				short countsDays;
                DateTime dtLastData;

                // The newest stored profile point. Intervals are only written from here on, so
                // re-polling does not duplicate older points.
                dtLastData = MeterDevice.GetLastPointProfilV2(IdDevice, PortID);
                WWErrors.ToConsole(CommonResource.logLoadProfileDataFromDate + dtLastData.ToString(), this);


				for (int j = 0; j < nClass.Length - 1; j++)
					InitStruct(nClass[j], dataParam[j]);

				int dst = (int)GetValue("dst", 9);
				DateTime curT = (DateTime)GetValue("TD", 9);


                int plp = (int)GetValue("plp", 8);

				// A zero plp means the meter keeps no profile, and the method fails with
				// cNoProfileInMeter.
				if ( plp == 0)
                {
					throw new Exception(CommonResource.cNoProfileInMeter);
				}
			
				int lplen = (int)GetValue("lplen", 14);
				int rplscal = (int)GetValue("RPLSCAL", 14);

              // An interval length rejected by CheckInterval ends the poll quietly, with no rows
              // written.
              if (!CheckInterval(lplen))
                    return;

				double upr = double.Parse(GetValue("UPR", 0).ToString());
				double ukh = double.Parse(GetValue("UKH", 0).ToString());
				// The per-unit factor from class 0 is multiplied by the profile scale from class
				// 14. Each raw interval value is multiplied by this uke.
				double uke = double.Parse(GetValue("UKE", 0).ToString()) * rplscal;

			    meterConfig.KoefTransLP = uke;
                meterConfig.LpLen = lplen;
                meterConfig.UnitLP = 27;

				// The day count is based on meter time curT and uses class 9's dst value as the
				// hour shift.
				countsDays = GetCountsDays(dtLastData, dst, (byte)lplen, curT, IdDevice);

				if (countsDays == -1)
					return;

              // A last point inside daylight-saving time and before 01:00 asks for one more day.
              if (dtLastData.IsDaylightSavingTime() && dtLastData.TimeOfDay < new TimeSpan(1, 0, 0))
              {
                 countsDays++;
              }

				// Kept so the size of the request can decide whether to Close at the end.
				originalDays = countsDays;


				byte nClass17 = 17;
				
				// countsDays is passed to ReadClass for class 17. The day records are then split
				// using lplen, dasize and chans from class 14.
				if (unit is DeviceLink)
					clas17 = new Class17(ReadClass(nClass17, countsDays, 0, (DeviceLink) unit),
										(int)GetValue("lplen", 14), 
										(int)GetValue("dasize", 14), 
										(int)GetValue("chans", 14));
				if (unit is DeviceConverter || unit == null)
					clas17 = new Class17(ReadClass(nClass17, countsDays, 0, (DeviceConverter) unit),
											(int)GetValue("lplen", 14),
											(int)GetValue("dasize", 14),
											(int)GetValue("chans", 14));

				int chans = (int)GetValue("chans", 14);
				int io;
				string tmpS = "";

                #region №11709 преобразую направления в формат правильной записи мощностей для OBIS-кода
                //Начало создания списка каналов внутри результатов опроса по строчно
                var strList = new List<string>();
                //Выстраиваю Transfer-константу
                double tmpF = 0;

                // One code per channel from io01flg upward. A zero flag leaves the entry null, and
                // an unknown flag leaves it empty and is logged.
                List<string> listIO = new List<string>(new string[chans]);
                //Заполняю поля 
                for (int ioIndex = 0; ioIndex < chans; ioIndex++)
                {
                    io = (int)this.GetValue("io0" + (ioIndex + 1).ToString() + "flg", 14);
                    if (io != 0)
                    {
                        listIO[ioIndex] = Get_C_Parameter(io);
                        if (String.IsNullOrEmpty(listIO[ioIndex]))
                        {
                            WWErrors.ToConsole("Принято неизвестное направление в графике: " + io.ToString(), this);
                        }
                    }
                }

                // Channels are handled in turn, and each one scans every parsed interval.
                for (int ioIndex = 0; ioIndex < chans; ioIndex++)
                {
                    tmpS = listIO[ioIndex];

                    for (int i = 0; i < clas17.AInterval.Length; i++)
                    {
                        // An interval is accepted when it has a timestamp, starts at or after
                        // dtLastData, and ends no later than curDT. A start is its end minus
                        // meterInterval.
                        if ((clas17.AInterval[i].DTInterval != DateTime.MinValue) && 
                            (clas17.AInterval[i].DTInterval.AddMinutes(-meterInterval) >= dtLastData) &&
                            (clas17.AInterval[i].DTInterval <= curDT))
                        {
                            try
                            {
                                // The raw 15-bit count is scaled by uke.
                                tmpF = clas17.AInterval[i].valueInterval[ioIndex] * uke;
                                
                                // Rows are stamped with the interval start, not the end time the
                                // profile stores.
                                DateTime dtGG = clas17.AInterval[i].DTInterval.AddMinutes(-meterInterval);
                                // 1-based slot of the interval within its day. Example:
                                // meterInterval 30 and a start of 13:30 give (13×60 + 30) / 30 + 1
                                // = 28.
                                Int32 periodMinutes = ((dtGG.Hour*60 + dtGG.Minute) / meterInterval) + 1;
                                
                                strList.Add(MainVar.MakeExecSQL("AddToData", 
                                    idFider + ", '" + 
                                    dtGG.ToString(MainVar.cDTime) + "', " 
                                    + tmpF + ", 1, 1, " 
                                    + tmpS + ", 29, " 
                                    + clas17.AInterval[i].h25.ToString() + ", 255, " 
                                    + clas17.AInterval[i].Quality.ToString() + ", " 
                                    + periodMinutes.ToString())
                                    );

                                flagData = true;

                                // Channels -1 and -2 also feed a combined row under code 3. It
                                // holds this channel's value plus the partner channel's value for
                                // the same interval when that channel is present.
                                if (tmpS == "-1")
                                {
                                    if (listIO.Contains("-2"))
                                    {
                                        tmpF += clas17.AInterval[i].valueInterval[listIO.IndexOf("-2")] * uke;
                                    }

                                    strList.Add(MainVar.MakeExecSQL("AddToData",
                                        idFider + ", '" +
                                        dtGG.ToString(MainVar.cDTime) + "', "
                                        + tmpF + ", 1, 1, "
                                        + 3 + ", 29, "
                                        + clas17.AInterval[i].h25.ToString() + ", 255, "
                                        + clas17.AInterval[i].Quality.ToString() + ", "
                                        + periodMinutes.ToString())
                                        );
                                }
                                
                                if (tmpS == "-2")
                                {
                                    if (listIO.Contains("-1"))
                                    {
                                        tmpF += clas17.AInterval[i].valueInterval[listIO.IndexOf("-1")] * uke;
                                    }

                                    strList.Add(MainVar.MakeExecSQL("AddToData",
                                        idFider + ", '" +
                                        dtGG.ToString(MainVar.cDTime) + "', "
                                        + tmpF + ", 1, 1, "
                                        + 3 + ", 29, "
                                        + clas17.AInterval[i].h25.ToString() + ", 255, "
                                        + clas17.AInterval[i].Quality.ToString() + ", "
                                        + periodMinutes.ToString())
                                        );
                                }

                                // Channels -3 and -4 do the same into code 4.
                                if (tmpS == "-3")
                                {
                                    if (listIO.Contains("-4"))
                                    {
                                        tmpF += clas17.AInterval[i].valueInterval[listIO.IndexOf("-4")] * uke;
                                    }

                                    strList.Add(MainVar.MakeExecSQL("AddToData",
                                        idFider + ", '" +
                                        dtGG.ToString(MainVar.cDTime) + "', "
                                        + tmpF + ", 1, 1, "
                                        + 4 + ", 29, "
                                        + clas17.AInterval[i].h25.ToString() + ", 255, "
                                        + clas17.AInterval[i].Quality.ToString() + ", "
                                        + periodMinutes.ToString())
                                        );
                                }

                                if (tmpS == "-4")
                                {
                                    if (listIO.Contains("-3"))
                                    {
                                        tmpF += clas17.AInterval[i].valueInterval[listIO.IndexOf("-3")] * uke;
                                    }

                                    strList.Add(MainVar.MakeExecSQL("AddToData",
                                        idFider + ", '" +
                                        dtGG.ToString(MainVar.cDTime) + "', "
                                        + tmpF + ", 1, 1, "
                                        + 4 + ", 29, "
                                        + clas17.AInterval[i].h25.ToString() + ", 255, "
                                        + clas17.AInterval[i].Quality.ToString() + ", "
                                        + periodMinutes.ToString())
                                        );
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failing point is logged and skipped, so one bad interval does
                                // not stop the others.
                                WWErrors.ToConsole(CommonResource.logReadProfileError, ex);
                            }
                        }
                    }
                }
                //Добавление в результат опроса   
                queryResult = strList.ToArray();
                #endregion

                // All channels' rows are written together once the scan is finished.
                ExecSqls();

				if (flagData)
					GetGrOK = true;

				// More than 15 requested days makes the method close the connection after writing.
				if (originalDays > 15)
					Close();
            }
			catch (Exception ex)
            {
				// Any failure outside the per-point handler is wrapped with its full text and
				// thrown.
				throw WWErrors.CatchException(ex, false, true, ex.ToString());
			}

		}

		/// <summary>
		/// Получение журнала событий
		/// </summary>
		public void GetLogEventData()
        {
			// Only class 9 goes through InitStruct here, because the loop stops before 16. Class
			// 16 is read directly below.
			byte[] nClass = { 9, 16 };
			bool[] dataParam = { true, true };
			// The handshake runs before any class is read, because this method can be reached
			// straight from LoadLogEventData.
			HandShake(Repeat);

			WWErrors.ToConsole(CommonResource.logLoadLogEventData, this);
			// The newest stored journal time. Older events are skipped.
			DateTime dLog = MeterDevice.GetLastDataJurnal(IdDevice, PortID);

			try
            {
				for (int j = 0; j < nClass.Length - 1; j++)
					InitStruct(nClass[j], dataParam[j]);

				short nClass16 = 16;
				if (unit is DeviceLink)
					clas16 = new Class16(ReadClass(nClass16, 0, 0, (DeviceLink) unit));
					
				if (unit is DeviceConverter || unit == null)
					clas16 = new Class16(ReadClass(nClass16, 0, 0, (DeviceConverter) unit));

				// One slot per event. Slots after ctr stay null when events are skipped.
				queryResult = new string[clas16.EventRec.Length];

				int ctr = 0;
				for (int i = 0; i < clas16.EventRec.Length; i++)
                {
					DateTime tmp_DT = clas16.EventRec[i].DTEvent;

					// Events earlier than dLog are skipped. An event exactly at dLog is written
					// again.
					if (tmp_DT < dLog) continue;

					queryResult[ctr++] = MainVar.MakeExecSQL("AddToLog", idFider + ", '" + tmp_DT.ToString(MainVar.cDTimeMiSec) + "'," + clas16.EventRec[i].EvType);
				}

				ExecSqls();
				// Журнал фаз
				try
				{
					// Phase outages come from class 53 as a single entry. Any failure in this
					// block, including the read, is swallowed so the event log already written is
					// kept.
					if (unit is DeviceLink)
					{
						clas53 = new Class53(ReadClass(53, 0, 0, (DeviceLink) unit));
					}
						
					if (unit is DeviceConverter || unit == null)
					{
						clas53 = new Class53(ReadClass(53, 0, 0, (DeviceConverter) unit));
					}

					// Only a last outage newer than dLog is logged. Its id starts at 1000 and adds
					// 100, 10 and 1 for each of phases A, B and C whose flag is clear. Example: A
					// set, B clear, C set gives 1010.
					if (clas53.PHOUT > dLog)
					{
						int eventId = 1000;
						eventId += (clas53.SysA) ? 0 : 100;
						eventId += (clas53.SysB) ? 0 : 10;
						eventId += (clas53.SysC) ? 0 : 1;
						queryResult = new string[1];
						queryResult[0] = MainVar.MakeExecSQL("AddToLog",
							idFider + ", '" + clas53.PHOUT.ToString(MainVar.cDTimeMiSec) + "'," + eventId);
						ExecSqls();
					}
				}
				catch
				{
				}
			}
			catch (Exception ex)
            {
				// Failures in the event read are logged with Capt and then rethrown unchanged.
				WWErrors.ToConsole(Capt +": " + CommonResource.logReadDataError, ex);
				throw;
			}

		}

		/// <summary>
		/// чтение журнала событий
		/// </summary>
		public override void LoadLogEventData()
        {
			// Delegates to GetLogEventData, which does its own handshake.
			GetLogEventData();
		}

		/// <summary>
		/// Получение получасовых измерений
		/// </summary>
		/// <param name="tempParamClass">параметр</param>
		public void GetQuantity(ABBXmlParamClass tempParamClass)
        {
			// Picks the overload by the runtime type of unit. A null unit goes to the
			// DeviceConverter path, as in InitStruct.
			if (unit is DeviceLink)
				GetMeashurement((DeviceLink) unit,  tempParamClass);
			if (unit is DeviceConverter || unit == null)
				GetMeashurement((DeviceConverter) unit, tempParamClass);
		}

		private void GetMeashurement(DeviceLink unit, ABBXmlParamClass paramClass)
		{
            // Instant measurements over a DeviceLink are not supported and always raise
            // cLinkNotSupported.
            throw new Exception(CommonResource.cLinkNotSupported);
		}

		private void GetMeashurement(DeviceConverter unit, ABBXmlParamClass tempClass)
		{
			try
            {
                // A few parameter ids read several quantities through helper methods. Every other
                // id, including 14, runs a single request/reply exchange.
                switch (tempClass.IdParameter)
                {
                    case 14:
                        HandShake(Repeat);
                        byte[] buf0 = new byte[8];
                        // An 8-byte request: STX, length byte, addresses, command 3, then NUM and
                        // PHASE taken from the parameter description. AbbCrcBuf builds the frame
                        // that is written.
                        buf0[0] = 0x02;    //STX
                        buf0[1] = 0x1c;    //ДлИнф
                        buf0[2] = 0x01;    //AdrTx
                        buf0[3] = 0x00;    //AdrRx
                        buf0[4] = 0x03;    //CMD
                        buf0[5] = tempClass.Num; //NUM - уставка тока саомохода
                        buf0[6] = (byte)tempClass.Phase;    //PHASE  1й  байт параметра
                        buf0[7] = 0;    //PHASE_EXTENSION 2й  байт параметра

                        byte[] buf01 = new byte[20];
                        byte[] buf11 = new byte[3];
                        byte[] data01 = new byte[17];
                        bool repeat1 = true;
                        // Repeats the request while the meter answers busy. There is no retry
                        // limit, so only a different status, an exception or a valid reply ends
                        // the loop.
                        while (repeat1)
                        {
                            comPort.Write(WriteTimeout, DelayHD, AbbCrcBuf(buf0));
                            //Читаю заголовок и анализирую - есть ли что-то еще
                            comPort.Read(ReadTimeout, buf11, 2, buf11.Length);
                            // The status byte at index 2 of the reply header decides the case. 0
                            // is data, 12 is busy, 11 is failure, and anything else returns
                            // without a row.
                            switch (buf11[2])
                            {
                                case 0:
                                    comPort.Read(ReadTimeout, data01, data01.Length); //поле данных+CRC
                                    // Rebuilds the 20-byte reply (3 header bytes plus 17 data and
                                    // CRC bytes) so CheckCRCABB can check the whole reply in one
                                    // buffer.
                                    Array.Copy(buf11, buf01, buf11.Length);
                                    Array.Copy(data01, 0, buf01, buf11.Length, data01.Length);
                                    if (!CheckCRCABB(buf01))
                                    {
                                        throw new Exception(CommonResource.cWrongCrc);
                                    }
                                    repeat1 = false;
                                    break;

                                case 12: //Модуль измерения занят, повторите запрос
                                    Thread.Sleep(500);
                                    break;

                                case 11: //Модуль измерения не смог выполнить запрос
                                    throw new Exception(CommonResource.cCannotMesure);
                                default: return;
                            }
                        }

                        byte[] btemp1 = new byte[6];
                        int direction = 1;
                        // Byte 17 carries the sign flags. Bit 1 applies to the value at Offset 6,
                        // and bit 0 to any other offset.
                        if (tempClass.Offset == 6)
                        {
                            if ((buf01[17] & 2) != 0)
                            {
                                direction = -1;
                            }
                        }
                        else
                        {
                            if ((buf01[17] & 1) != 0)
                            {
                                direction = -1;
                            }
                        }

                        // Six value bytes start at 5 + Offset in the rebuilt reply.
                        Array.Copy(buf01, 5 + tempClass.Offset, btemp1, 0, btemp1.Length);

                        string dataStr = (direction * Functions.arByteToNumber(btemp1)).ToString("F4");
                        // One instant row is stamped with the local clock, not meter time, and
                        // written with four decimals into queryResult[0].
                        queryResult[0] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + DateTime.Now.ToString(MainVar.cDTime) + "', " + dataStr + ", 1, 1, " + tempClass.IdParameter + ", 7, 0, 255,0,0");
                        break;
                    case 981284: /* I фазные мгновенные трехфазных 3-х и 4-х проводных сетей */
                        // The three arrays run in step: request i uses NUM nums[i] and PHASE
                        // phases[i], and its row is stored under idparams[i].
                        GetMeashList(unit, new byte[] { 5, 5, 5, 6, 6, 6 }, new byte[] { 0, 2, 4, 0, 2, 4 }, new byte[] { 31, 51, 71, 32, 52, 72 });
                        break;
                    case 981283: /* Фазные мощности */
                        GetMeashPhasePowers(unit, tempClass);
                        break;
                    case 9812831:
                        GetMeashTotalPowers(unit, tempClass);
                        break;
                    case 981285: /* Напряжения/фазные мгновенные двухфазных 3-х проводных сетей */
                        GetMeashList(unit, new byte[] { 8, 8, 8 }, new byte[] { 0, 2, 4}, new byte[] { 10, 20, 21});
                        break;
                    case 981281: /* Углы фазы весов Квт фаз */
                        GetMeashAngles(unit, tempClass);
                        break;
                    default:
                        // The same exchange as case 14, written under the parameter's own id.
                        HandShake(Repeat);
                        byte[] buf = new byte[8];
                        buf[0] = 0x02;    //STX
                        buf[1] = 0x1c;    //ДлИнф
                        buf[2] = 0x01;    //AdrTx
                        buf[3] = 0x00;    //AdrRx
                        buf[4] = 0x03;    //CMD
                        buf[5] = tempClass.Num; //NUM - уставка тока саомохода
                        buf[6] = (byte)tempClass.Phase;    //PHASE  1й  байт параметра
                        buf[7] = 0;    //PHASE_EXTENSION 2й  байт параметра

                        byte[] buf1 = new byte[20];
                        byte[] buf2 = new byte[3];
                        byte[] data = new byte[17];
                        bool repeat = true;
                        while (repeat)
                        {
                            comPort.Write(WriteTimeout, DelayHD, AbbCrcBuf(buf));
                            //Читаю заголовок и анализирую - есть ли что-то еще
                            comPort.Read(ReadTimeout, buf2, 2, buf2.Length);
                            switch (buf2[2])
                            {
                                case 0:
                                    comPort.Read(ReadTimeout, data, data.Length); //поле данных+CRC
                                    Array.Copy(buf2, buf1, buf2.Length);
                                    Array.Copy(data, 0, buf1, buf2.Length, data.Length);
                                    if (!CheckCRCABB(buf1))
                                    {
                                        throw new Exception(CommonResource.cWrongCrc);
                                    }
                                    repeat = false;
                                    break;

                                case 12: //Модуль измерения занят, повторите запрос
                                    Thread.Sleep(500);
                                    break;
                                case 11: //Модуль измерения не смог выполнить запрос
                                    throw new Exception(CommonResource.cCannotMesure);
                                default: return;
                            }
                        }

                        byte[] btemp = new byte[6];
                        int direction2 = 1;
                        if (tempClass.Offset == 6)
                        {
                            if ((buf1[17] & 2) != 0)
                            {
                                direction2 = -1;
                            }
                        }
                        else
                        {
                            if ((buf1[17] & 1) != 0)
                            {
                                direction2 = -1;
                            }
                        }

                        Array.Copy(buf1, 5 + tempClass.Offset, btemp, 0, btemp.Length);

                        string dataStr1 = (direction2 * Functions.arByteToNumber(btemp)).ToString("F4");
                        queryResult[0] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + DateTime.Now.ToString(MainVar.cDTime) + "', " + dataStr1 + ", 1, 1, " + tempClass.IdParameter + ", 7, 0, 255,0,0");
                        break;
                }
            }
			catch (Exception ex)
            {
				WWErrors.ToConsole(Capt +": " + CommonResource.logReadDataError, ex);
				throw;
			}
		}

        /// <summary>
        /// Метод возвращает выделенную из запроса часть фаз Pa+, Pb+, Pc+, Pa-,  Pb-, Pc- 
        /// </summary>
        private void GetMeashPhasePowers(DeviceConverter unit, ABBXmlParamClass tempClass)
        {
            // Reads active and reactive power for three phases with message 4. PHASE is 0, 2 and 4
            // for phases A, B and C.
            try
            {
                HandShake(Repeat);
                queryResult = new string[20];
                string dataStr = "";
                byte[] buf0 = new byte[8];
                bool repeat1 = true;
                int tmp_ctr = 0;
                byte MESSNUM = 4;
                for (int i = 0; i < 3; i++)
                {
                    buf0[0] = 0x02;    //STX
                    buf0[1] = 0x1c;    //ДлИнф
                    buf0[2] = 0x01;    //AdrTx
                    buf0[3] = 0x00;    //AdrRx
                    buf0[4] = 0x03;    //CMD
                    buf0[5] = MESSNUM; //NUM - уставка тока саомохода
                    buf0[6] = (byte)(i * 2);    //PHASE  1й  байт параметра
                    buf0[7] = 0x00;    //PHASE_EXTENSION 2й  байт параметра

                    byte[] buf = new byte[20];
                    byte[] buf1 = new byte[17];
                    byte[] buf2 = new byte[3];
                    bool skip = false;
                    // repeat1 is shared across phases. It is set back to true at the end of each
                    // pass (and on skip), because otherwise the next phase would send nothing and
                    // reuse old buffers.
                    while (repeat1)
                    {
                        comPort.Write(WriteTimeout, DelayHD, AbbCrcBuf(buf0));
                        //Читаю заголовок и анализирую - есть ли что-то еще
                        comPort.Read(ReadTimeout, buf2, 2, buf2.Length);
                        switch (buf2[2])
                        {
                            case 0:
                                {
                                    comPort.Read(ReadTimeout, buf1, buf1.Length); //поле данных+CRC
                                    Array.Copy(buf2, buf, buf2.Length);
                                    Array.Copy(buf1, 0, buf, buf2.Length, buf1.Length);
                                    if (!CheckCRCABB(buf))
                                    {
                                        throw new Exception(CommonResource.cWrongCrc);
                                    }
                                    repeat1 = false;
                                    break;
                                }
                            case 11: //Токовая цепь выключена
                                {
                                    // Status 11 skips this phase only, with no rows for it. The
                                    // other phases are still read.
                                    skip = true;
                                    repeat1 = false;
                                    break;
                                }
                            case 12: //Модуль измерения занят, повторите запрос
                                {
                                    Thread.Sleep(500);
                                    break;
                                }
                            default: return;
                        }
                    }

                    if (skip)
                    {
                        repeat1 = true;
                        continue;
                    }

                    byte[] btemp = new byte[6];
                    byte[] btemp1 = new byte[6];
                    int dir_sum = 1;
                    int dir_reactive = 1;
                    // The bits only pick the parameter number. The written value stays unsigned.
                    if ((buf[17] & 1) != 0)
                    {
                        dir_sum = -1;
                    }
                    if ((buf[17] & 2) != 0)
                    {
                        dir_reactive = -1;
                    }
                    
                    // Bytes 5 to 10 hold the first value and bytes 11 to 16 the second, both in
                    // the rebuilt 20-byte reply.
                    Array.Copy(buf, 5, btemp, 0, btemp.Length); //Полная мощность фаза А/B/C
                    Array.Copy(buf, 11, btemp1, 0, btemp1.Length); //Реактивная мощность фазы А/B/C

                    dataStr = Functions.arByteToNumber(btemp).ToString("F4");
                    int numpar;
                    // The first value goes to 29 + 20·i, or to 30 + 20·i when bit 0 is set.
                    // Example: phase B (i = 1) with bit 0 set is stored under 50.
                    if (dir_sum == 1)
                    {
                        numpar = 29 + i * 20;
                    }
                    else
                    {
                        numpar = 30 + i * 20;
                    }
                    queryResult[tmp_ctr++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + DateTime.Now.ToString(MainVar.cDTime) + "', " + dataStr + ", 1, 1, " + numpar + ", 7, 0, 255,0,0");
                    
                    dataStr = Functions.arByteToNumber(btemp1).ToString("F4");
                    if (dir_reactive == 1)
                    {
                        numpar = 21 + i * 20;
                    }
                    else
                    {
                        numpar = 21 + i * 20;
                    }
                    queryResult[tmp_ctr++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + DateTime.Now.ToString(MainVar.cDTime) + "', " + dataStr + ", 1, 1, " + numpar + ", 7, 0, 255,0,0");
                    repeat1 = true;
                }
            }
            catch (Exception ex)
            {
                WWErrors.ToConsole(Capt + ": " + CommonResource.logReadDataError, ex);
                throw;
            }
        }
        
        /// <summary>
        /// Получаем полные мощности
        /// </summary>
        private void GetMeashTotalPowers(DeviceConverter unit, ABBXmlParamClass tempClass)
        {
            try
            {
                HandShake(Repeat);
                // Nine slots for at most three rows, one per message 14, 15 and 16.
                queryResult = new string[9];
                string dataStr = "";
                byte[] buf0 = new byte[8];
                bool repeat1 = true;
                int tmpCtr = 0;
                
                // CountMess is both the NUM sent and the key that picks the parameter number
                // below.
                byte CountMess = 14;
                int parnum = 0;
                for (int i = 0; i < 3; i++)
                {
                    buf0[0] = 0x02;    //STX
                    buf0[1] = 0x1c;    //ДлИнф
                    buf0[2] = 0x01;    //AdrTx
                    buf0[3] = 0x00;    //AdrRx
                    buf0[4] = 0x03;    //CMD
                    buf0[5] = CountMess; //NUM - уставка тока саомохода
                    buf0[6] = (byte)(0);    //PHASE  1й  байт параметра
                    buf0[7] = (byte)(0);    //PHASE_EXTENSION 2й  байт параметра

                    byte[] buf = new byte[20];
                    byte[] buf1 = new byte[17];
                    byte[] buf2 = new byte[3];
                    bool skip = false;
                    while (repeat1)
                    {
                        comPort.Write(WriteTimeout, DelayHD, AbbCrcBuf(buf0));
                        //Читаю заголовок и анализирую - есть ли что-то еще
                        comPort.Read(ReadTimeout, buf2, 2, buf2.Length);
                        switch (buf2[2])
                        {
                            case 0:
                                {
                                    comPort.Read(ReadTimeout, buf1, buf1.Length); //поле данных+CRC
                                    Array.Copy(buf2, buf, buf2.Length);
                                    Array.Copy(buf1, 0, buf, buf2.Length, buf1.Length);
                                    if (!CheckCRCABB(buf))
                                    {
                                        throw new Exception(CommonResource.cWrongCrc);
                                    }
                                    repeat1 = false;
                                    break;
                                }
                            case 11: //Модуль измерения не смог выполнить запрос
                                {
                                    skip = true;
                                    repeat1 = false;
                                    break;
                                }
                            case 12: //Модуль измерения занят, повторите запрос
                                {
                                    Thread.Sleep(500);
                                    break;
                                }
                            default: return;
                        }
                    }

                    if (skip)
                    {
                        // A skipped message still advances CountMess, so the next pass asks for
                        // the next message and the mapping stays in step.
                        repeat1 = true;
                        CountMess++;
                        continue;
                    }

                    byte[] btemp = new byte[6]; //байты содержащие значение
                    int dir_sum = 1;
                    if ((buf[17] & 1) != 0) //1 байт показывает знак значения
                    {
                        dir_sum = -1;
                    }

                    Array.Copy(buf, 5, btemp, 0, btemp.Length); //Полная мощность фаза А/B/C активная
                    dataStr = Functions.arByteToNumber(btemp).ToString("F4");

                    // Each message maps to a pair of parameter numbers, and the sign bit picks one
                    // of them: 14 gives 3 or 4, 15 gives 1 or 2, 16 gives 9 or 10.
                    switch (CountMess)
                    {
                        case 14: if (dir_sum == 1) { parnum = 3; } else { parnum = 4; } break;
                        case 15: if (dir_sum == 1) { parnum = 1; } else { parnum = 2; } break;
                        case 16: if (dir_sum == 1) { parnum = 9; } else { parnum = 10; } break;
                    }
                    queryResult[tmpCtr++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + DateTime.Now.ToString(MainVar.cDTime) + "', " + dataStr + ", 1, 1, " + parnum + ", 7, 0, 255,0,0");

                    repeat1 = true;
                    CountMess++;
                }
            }
            catch (Exception ex)
            {
                WWErrors.ToConsole(Capt + ": " + CommonResource.logReadDataError, ex);
                throw;
            }
        }
        
        /// <summary>
        /// Считываем углы, входящие в общую команду
        /// </summary>
        private void GetMeashAngles(DeviceConverter unit, ABBXmlParamClass tempClass)
        {
            try
            {
                HandShake(Repeat);
                queryResult = new string[6];
                string dataStr = "";
                double tmpVal;
                
                byte[] buf0 = new byte[8];
                bool repeat1 = true;
                int tmp_ctr = 0;
                // The three tables run in step: request i sends MESSNUM[i] and PHASE[i], and its
                // row goes under parameter 81 with IDPARAM[i] in the following field.
                byte[] MESSNUM = { 8, 8, 8, 11, 11};
                byte[] PHASE = { 0, 2, 4, 2, 4 };
                byte[] IDPARAM = { 40, 51, 62, 10, 20 };
                for (int i = 0; i < MESSNUM.Length; i++)
                {
                    buf0[0] = 0x02;    //STX
                    buf0[1] = 0x1c;    //ДлИнф
                    buf0[2] = 0x01;    //AdrTx
                    buf0[3] = 0x00;    //AdrRx
                    buf0[4] = 0x03;    //CMD
                    buf0[5] = MESSNUM[i]; //NUM - режим изм-я получаса
                    buf0[6] = (byte)PHASE[i];    //PHASE  1й  байт параметра
                    buf0[7] = 0x00;    //PHASE_EXTENSION 2й  байт параметра

                    byte[] buf = new byte[20];
                    byte[] buf1 = new byte[17];
                    byte[] buf2 = new byte[3];
                    bool skip = false;
                    while (repeat1)
                    {
                        comPort.Write(WriteTimeout, DelayHD, AbbCrcBuf(buf0));
                        //Читаю заголовок и анализирую - есть ли что-то еще
                        comPort.Read(ReadTimeout, buf2, 2, buf2.Length);
                        switch (buf2[2])
                        {
                            case 0:
                                {
                                    comPort.Read(ReadTimeout, buf1, buf1.Length); //поле данных+CRC
                                    Array.Copy(buf2, buf, buf2.Length);
                                    Array.Copy(buf1, 0, buf, buf2.Length, buf1.Length);
                                    if (!CheckCRCABB(buf))
                                    {
                                        throw new Exception(CommonResource.cWrongCrc);
                                    }
                                    repeat1 = false;
                                    break;
                                }
                            case 11: //Модуль измерения не смог выполнить запрос
                                {
                                    skip = true;
                                    repeat1 = false;
                                    break;
                                }
                            case 12: //Модуль измерения занят, повторите запрос
                                {
                                    Thread.Sleep(500);
                                    break;
                                }
                            default: return;
                        }
                    }

                    if (skip)
                    {
                        repeat1 = true;
                        continue;
                    }

                    byte[] btemp = new byte[6];
                    int direction = 1;
                    if ((buf[17] & 1) != 0)
                    {
                        direction = -1;
                    }
                    
                    Array.Copy(buf, 5, btemp, 0, btemp.Length);
                    
                    tmpVal = direction * Functions.arByteToNumber(btemp);
                   
                    // Values stored under 10 and 20 are written as magnitudes. The others keep the
                    // sign from bit 0.
                    if ((IDPARAM[i] == 10) || (IDPARAM[i] == 20))
                    {
                        tmpVal = Math.Abs(tmpVal);
                    }
                   
                    dataStr = tmpVal.ToString("F4");
                    queryResult[tmp_ctr++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" + DateTime.Now.ToString(MainVar.cDTime) + "', " + dataStr + ", 1, 1, " + 81 + ", 7, " + IDPARAM[i] + ", 255,0,0");
                    repeat1 = true;
                }
            }
            catch (Exception ex)
            {
                WWErrors.ToConsole(Capt + ": " + CommonResource.logReadDataError, ex);
                throw;
            }
        }

        /// <summary>
        /// Получаем токи,угол CosPhi, вошедшие в общую команду
        /// </summary>
        private void GetMeashList(DeviceConverter unit, byte[] nums, byte[] phases, byte[] idparams)
        {
            try
            {
                HandShake(Repeat);
                queryResult = new string[20];
                string dataStr = "";

                var buf0 = new byte[8];
                bool repeat1 = true;
                int tmp_ctr = 0;
                
                // phases and idparams must be at least as long as nums, since each is indexed with
                // the same i. queryResult has 20 slots.
                for (int i = 0; i < nums.Length; ++i)
                {
                    buf0[0] = 0x02;    //STX
                    buf0[1] = 0x1c;    //ДлИнф
                    buf0[2] = 0x01;    //AdrTx
                    buf0[3] = 0x00;    //AdrRx
                    buf0[4] = 0x03;    //CMD
                    buf0[5] = nums[i]; //NUM - режим изм-я получаса
                    buf0[6] = (byte) phases[i]; //PHASE  1й  байт параметра
                    buf0[7] = 0x00;    //PHASE_EXTENSION 2й  байт параметра

                    byte[] buf = new byte[20];
                    byte[] buf1 = new byte[17];
                    byte[] buf2 = new byte[3];
                    bool skip = false;
                    while (repeat1)
                    {
                        comPort.Write(WriteTimeout, DelayHD, AbbCrcBuf(buf0));
                        //Читаю заголовок и анализирую - есть ли что-то еще
                        comPort.Read(ReadTimeout, buf2, 2, buf2.Length);
                        switch (buf2[2])
                        {
                            case 0:
                            {
                                comPort.Read(ReadTimeout, buf1, buf1.Length); //поле данных+CRC
                                Array.Copy(buf2, buf, buf2.Length);
                                Array.Copy(buf1, 0, buf, buf2.Length, buf1.Length);
                                if (!CheckCRCABB(buf))
                                {
                                    throw new Exception(CommonResource.cWrongCrc);
                                }
                                repeat1 = false;
                                break;
                            }
                            case 11: //Модуль измерения не смог выполнить запрос
                            {
                                skip = true;
                                repeat1 = false;
                                break;
                            }
                            case 12: //Модуль измерения занят, повторите запрос
                            {
                                Thread.Sleep(500);
                                break;
                            }
                            default: return;
                        }
                    }

                    if (skip)
                    {
                        repeat1 = true;
                        continue;
                    }

                    byte[] btemp = new byte[6];
                    int direction = 1;
                    if ((buf[17] & 1) != 0)
                    {
                        direction = -1;
                    }

                    Array.Copy(buf, 5, btemp, 0, btemp.Length);
                    // The sign comes from bit 0 of byte 17 and is applied to the six value bytes
                    // at offset 5.
                    dataStr = (direction*Functions.arByteToNumber(btemp)).ToString("F4");
                    queryResult[tmp_ctr++] = MainVar.MakeExecSQL("AddToData", idFider + ", '" +
                                                            DateTime.Now.ToString(MainVar.cDTime) +
                                                            "', " + dataStr + ", 1, 1, " + idparams[i] + ", 7, 0, 255,0,0");
                    repeat1 = true;
                }
            }
            catch (Exception ex)
            {
                WWErrors.ToConsole(Capt + ": " + CommonResource.logReadDataError, ex);
                throw;
            }
        }

			public void MyReadClass(byte nClass)
			{
				// Forces a fresh read of any class through InitStruct's read path. For classes 11
				// to 13 this rebuilds the matching field.
				this.InitStruct(nClass, true);
			}


        #region ABB
        private class dgr
        {
            private double val;
            private int dr;
        }

        /// <summary>
        /// One 84-byte tariff block made of four 21-byte groups at offsets 0, 21, 42 and 63. Each
        /// group holds a 7-byte energy register, a 3-byte maximum, a 5-byte timestamp and two
        /// 3-byte counters.
        /// </summary>
        private struct TOU_Block
        {
            public byte[] akwh;
            public byte[] akw;
            public byte[] atd;
            public byte[] akwcum;
            public byte[] akwc;
            public byte[] bkwh;
            public byte[] bkw;
            public byte[] btd;
            public byte[] bkwcum;
            public byte[] bkwc;
            public byte[] ckwh;
            public byte[] ckw;
            public byte[] ctd;
            public byte[] ckwcum;
            public byte[] ckwc;
            public byte[] dkwh;
            public byte[] dkw;
            public byte[] dtd;
            public byte[] dkwcum;
            public byte[] dkwc;

            /// <summary>
            /// Констуктор класса 
            /// </summary>
            /// <param name="aBytes">Массив данных (84 байта)</param>
            public TOU_Block(byte[] aBytes)
            {
                /*Активная энергия для ResetIndexsA А*/
                this.akwh = new byte[7];
                // Each field gets its own new array, so the caller's buffer can be reused for the
                // next block.
                Array.Copy(aBytes, 0, this.akwh, 0, this.akwh.Length);

                /*Максимальная получасовая активная мощность для ResetIndexsA А*/
                this.akw = new byte[3];
                Array.Copy(aBytes, 7, this.akw, 0, this.akw.Length);

                /*ДатаВремя дифицита мощности для ResetIndexsA А*/
                this.atd = new byte[5];
                Array.Copy(aBytes, 10, this.atd, 0, this.atd.Length);

                /*Накопление превыш-х без макс. за тек. мес. ResetIndexsA А*/
                this.akwcum = new byte[3];
                Array.Copy(aBytes, 15, this.akwcum, 0, this.akwcum.Length);

                /*Накопленное число превышений для ResetIndexsA А*/
                this.akwc = new byte[3];
                Array.Copy(aBytes, 18, this.akwc, 0, this.akwc.Length);


                /*Активная энергия для ResetIndexsA B*/
                this.bkwh = new byte[7];
                Array.Copy(aBytes, 21, this.bkwh, 0, this.bkwh.Length);

                /*Максимальная получасовая активная мощность для ResetIndexsA B*/
                this.bkw = new byte[3];
                Array.Copy(aBytes, 28, this.bkw, 0, this.bkw.Length);

                /*ДатаВремя дифицита мощности для ResetIndexsA B*/
                this.btd = new byte[5];
                Array.Copy(aBytes, 31, this.btd, 0, this.btd.Length);

                /*Накопление превыш-х без макс. за тек. мес. ResetIndexsA B*/
                this.bkwcum = new byte[3];
                Array.Copy(aBytes, 36, this.bkwcum, 0, this.bkwcum.Length);

                /*Накопленное число превышений для ResetIndexsA B*/
                this.bkwc = new byte[3];
                Array.Copy(aBytes, 39, this.bkwc, 0, this.bkwc.Length);


                /*Активная энергия для ResetIndexsA C*/
                this.ckwh = new byte[7];
                Array.Copy(aBytes, 42, this.ckwh, 0, this.ckwh.Length);

                /*Максимальная получасовая активная мощность для ResetIndexsA C*/
                this.ckw = new byte[3];
                Array.Copy(aBytes, 49, this.ckw, 0, this.ckw.Length);

                /*ДатаВремя дифицита мощности для ResetIndexsA C*/
                this.ctd = new byte[5];
                Array.Copy(aBytes, 52, this.ctd, 0, this.ctd.Length);

                /*Накопление превыш-х без макс. за тек. мес. ResetIndexsA C*/
                this.ckwcum = new byte[3];
                Array.Copy(aBytes, 57, this.ckwcum, 0, this.ckwcum.Length);

                /*Накопленное число превышений для ResetIndexsA C*/
                this.ckwc = new byte[3];
                Array.Copy(aBytes, 60, this.ckwc, 0, this.ckwc.Length);

                /*Активная энергия для ResetIndexsA D*/
                this.dkwh = new byte[7];
                // The fourth group starts at 63 and ends at byte 83, which fills the 84 bytes
                // exactly.
                Array.Copy(aBytes, 63, this.dkwh, 0, this.dkwh.Length);

                /*Максимальная получасовая активная мощность для ResetIndexsA D*/
                this.dkw = new byte[3];
                Array.Copy(aBytes, 70, this.dkw, 0, this.dkw.Length);

                /*ДатаВремя дифицита мощности для ResetIndexsA D*/
                this.dtd = new byte[5];
                Array.Copy(aBytes, 73, this.dtd, 0, this.dtd.Length);

                /*Накопление превыш-х без макс. за тек. мес. ResetIndexsA D*/
                this.dkwcum = new byte[3];
                Array.Copy(aBytes, 78, this.dkwcum, 0, this.dkwcum.Length);

                /*Накопленное число превышений для ResetIndexsA D*/
                this.dkwc = new byte[3];
                Array.Copy(aBytes, 81, this.dkwc, 0, this.dkwc.Length);
            }
        }

        /// <summary>
        ///IdParameter Итоги за все сутки(класс 12) 
        /// </summary>
        private struct Class12
        {
		    /// <summary>
		    /// Raw index and status bytes. Their high nibbles give the ring position and filled
		    /// count used by GetBillingData.
		    /// </summary>
		    public byte msndx;
            public byte msstat;
            public DateTime DTReadBillingData;
		    public Class11 [] AClass11;
            public bool isInitialize;

            /// <summary>
            /// Констуктор класса 
            /// </summary>
            /// <param name="aBytes">Массив данных (196 байт)</param>
            public Class12(byte[] aBytes, int touBlocks)
            {
				DTReadBillingData = DateTime.Now;

			    // Record size depends on the block count. Two blocks need 2×84 + 4×7 = 196 bytes,
			    // and four blocks need 364 of the 366.
			    int SizeClass11 = (touBlocks < 4) ? 196 : 366;
			    msndx = aBytes[0];
			    msstat = aBytes[1];
				
				// The count truncates, and the division uses the full length including the 2
				// header bytes.
				AClass11 = new Class11[aBytes.Length / SizeClass11];
				if (AClass11.Length > 1) // 2005г выпуска?
					new Exception(CommonResource.cClass12Error);

				byte[] tmp = new byte[SizeClass11];
				for (int ctr = 0; ctr < AClass11.Length; ctr++)
				{
					// Records start after the 2 header bytes. tmp is reused, and Class11 copies
					// each block out of it.
					Array.Copy(aBytes, ctr * SizeClass11 + 2, tmp, 0, tmp.Length);
					AClass11[ctr] = new Class11(tmp, touBlocks);
				}
                // Set only after every record has been parsed, so an exception during parsing
                // leaves the struct unset.
                isInitialize = true;
            }
        }

        /// <summary>
        /// IdParameter Текущие показания(класс 11) и
        /// IdParameter Показания прибора при публикации(класс 13) 
        /// </summary>
        private struct Class11
        {
            /// <summary>
            /// The size each TOU_Block expects. The blocks sit back to back from offset 0.
            /// </summary>
            private const int SizeTOU_Block = 84;

			public DateTime DTReadBillingData; 
			public TOU_Block[] arrayTOU_block;
			public byte[] ekvarh4;
			public byte[] ekvarh3;
			public byte[] ekvarh2;
			public byte[] ekvarh1;
			public byte[] eavgpf;
			public bool isInitialize; 
           
			/// <summary>
			/// Needs at least blockCount × 84 + 28 bytes. A shorter array makes Array.Copy throw.
			/// </summary>
			public Class11(byte[] aBytes, int blockCount)
            {
                int ctr = 0; 
				DTReadBillingData = DateTime.Now;
				arrayTOU_block = new TOU_Block[blockCount];

				byte[] tmp = new byte[SizeTOU_Block];
				for (int i = 0; i < arrayTOU_block.Length; i++)
                {
					Array.Copy(aBytes, i * SizeTOU_Block, tmp, 0, SizeTOU_Block);
					arrayTOU_block[i] = new TOU_Block(tmp);
					ctr += SizeTOU_Block;
				}
                
                /*Накопленная реактивная энергия.(4-й квадрант)*/
			    ekvarh4 = new byte[7];
                // After the blocks come four 7-byte reactive registers in the order fourth, third,
                // second, first quadrant, so ctr advances by 7 after each.
                Array.Copy(aBytes, ctr, ekvarh4, 0, ekvarh4.Length);
                ctr += ekvarh4.Length;
                
                /*Накопленная реактивная энергия.(3-й квадрант)*/
                ekvarh3 = new byte[7];
                Array.Copy(aBytes, ctr, ekvarh3, 0, ekvarh3.Length);
                ctr += ekvarh3.Length;

                /*Накопленная реактивная энергия.(2-й квадрант)*/
                ekvarh2 = new byte[7];
                Array.Copy(aBytes, ctr, ekvarh2, 0, ekvarh2.Length);
                ctr += ekvarh2.Length;

                /*Накопленная реактивная энергия.(1-й квадрант)*/
                ekvarh1 = new byte[7];
                Array.Copy(aBytes, ctr, ekvarh1, 0, ekvarh1.Length);
                ctr += ekvarh1.Length;
                
                /*Средний коэффициент мощности за текущий месяц*/
                eavgpf = null;
                // Marks the struct as built, as against the default value held by the caller's
                // field.
                isInitialize = true;
            }
        }
		
		/// <summary>
		/// One 7-byte journal entry: the type byte, then six date bytes passed to DCBToDateTime.
		/// </summary>
		private struct eventrec
		{
			public DateTime DTEvent;
			public byte EvType;
			/// <summary>
			/// Констуктор класса 
			/// </summary>
			/// <param name="aBytes">Массив данных (7 байт)</param>
			public eventrec(params byte[] aBytes)
			{
				
					EvType = aBytes[0];
                    // A date that fails to convert is replaced by the conversion of six zero
                    // bytes, so one bad entry does not stop the whole class.
                    try {DTEvent = DCBToDateTime(new byte[] { aBytes[1], aBytes[2], aBytes[3], aBytes[4], aBytes[5], aBytes[6] });}
                    catch {DTEvent = DCBToDateTime(new byte[6]);}
			}
		}

		private struct Class16
		{
			public eventrec[] EventRec;

			public Class16(byte[] aBytes)
			{
				// Seven bytes per entry. Trailing bytes that do not make a full entry are ignored.
				int count = aBytes.Length/7;
				EventRec = new eventrec[count];

				byte[] tmp = new byte[7];
				for (int i=0; i<count; ++i)
				{
					// tmp is reused for every entry. eventrec copies the bytes it needs into new
					// arrays, so earlier entries are not overwritten.
					Array.Copy(aBytes, i*7, tmp, 0, 7);
					EventRec[i] = new eventrec(tmp);
				}

			}
		} 

		private struct Class53
		{
			public int PHAOUTAGE;
			public int PHBOUTAGE;
			public int PHCOUTAGE;
			public bool SysA;
			public bool SysB;
			public bool SysC;
			public DateTime PHOUT;
			/// <summary>
			/// Needs at least 19 bytes: three 4-byte BCD counters at 0, 4 and 8, a flags byte at
			/// 12, and six date bytes at 13 to 18.
			/// </summary>
			public Class53(byte[] aBytes)
            {
				PHAOUTAGE = Functions.BCDtoInt(0, 4, aBytes);
				PHBOUTAGE = Functions.BCDtoInt(4, 4, aBytes);
				PHCOUTAGE = Functions.BCDtoInt(8, 4, aBytes);
				var flags = aBytes[12];
				// Bits 7, 6 and 5 of the flags byte belong to phases A, B and C. GetLogEventData
				// adds to the event id for each flag that is clear.
				SysA = (flags & 0x80) > 0;
				SysB = (flags & 0x40) > 0;
				SysC = (flags & 0x20) > 0;
				PHOUT = DCBToDateTime(new[] { aBytes[13], aBytes[14], aBytes[15], aBytes[16], aBytes[17], aBytes[18] });
			}
		}

        /// <summary>
		///IdParameter Профиль мощности(класс 17)
		/// </summary>
		private struct Class17
		{
			/// <summary>
			/// Every interval of every day record, in reply order.
			/// </summary>
			public interval[] AInterval;

            /// <summary>
            /// Констуктор класса 
            /// </summary>
            /// <param name="aBytes">Массив данных</param>
            /// <param name="lplen">Длина буфера (30 или 60 мин.)</param>
            /// <param name="dasize">Размер буфера в байтах</param>
            /// <param name="chans">Кол-во входов</param>
            public Class17(byte[] aBytes, int lplen, int dasize, int chans)
            {
                // A zero dasize is rejected before it is used as a divisor below.
                if (dasize == 0)
                {
                    throw new Exception("Error - Параметр dasize = 0");
                }
              
				// Each day record has a 6-byte header, then 2 bytes per channel per interval.
				// Example: lplen 30 with 2 channels gives 48 intervals, so dasize 198 yields count
				// (198 - 6) / 4 = 48.
				int count = (dasize - 6) / ( 2 * chans);
                int countrec = aBytes.Length / dasize;
                
				this.AInterval = new interval[countrec * count];
                interval[] tmp1;
				byte[] tmp = new byte[dasize];

				// Cuts the reply into whole dasize records. Trailing bytes shorter than a record
				// are ignored.
				for (int i=0; i < aBytes.Length / dasize; ++i)
				{
                    Array.Copy(aBytes, i * dasize, tmp, 0, dasize);
                    tmp1 = this.DayRec(tmp, lplen, dasize, chans);
					// A record that parses to another length, such as the empty array DayRec
					// returns on error, leaves its slots unfilled.
					if (tmp1.Length == count)
					{
						Array.Copy(tmp1, 0, this.AInterval, i * count, count);
					}
                }
            }

            /// <summary>
            /// Метод, разбирающий полученные данные по дням
            /// </summary>
            /// <param name="aBytes">Массив байт</param>
            /// <param name="lplen">Длина буфера (30 или 60 мин.)</param>
            /// <param name="dasize">Размер буфера в байтах</param>
            /// <param name="chans">Кол-во входов</param>
            /// <returns></returns>
            private interval[] DayRec(byte[] aBytes, int lplen, int dasize, int chans)
            {
                // Turns one day record into intervals stamped with their end times, with
                // daylight-saving days adjusted.
                try
                {
                TimeSpan lplentime = new TimeSpan(0, lplen, 0);
                DateTime t;
                byte dst;
					int M = DateTime.Now.Month;
                // Bit 0 of header byte 3 becomes the starting hour, 0 or 1.
                dst = (byte)(aBytes[3] & 0x01);
                M = Convert.ToInt32(aBytes[1].ToString("X2"));
					// Year, month and day are BCD. Each byte is printed as two hex digits and read
					// back as decimal, so 0x24 becomes 24. The year gets Scale added. An invalid
					// date throws into the catch below.
					t = new DateTime(Convert.ToInt32(aBytes[0].ToString("X2")) + Scale, M, Convert.ToInt32(aBytes[2].ToString("X2")), (int)dst, 0, 0);
                // The day start plus one interval is the end of the first interval.
                t = t.AddMinutes(lplen);
                interval[] nRes;
                bool summerToWinter = MainVar.SummerToWinter(t.Date);
                bool winterToSummer = MainVar.WinterToSummer(t.Date);

                // Interval data starts after the 6-byte header.
                byte[] tmp = new byte[dasize - 6];
                Array.Copy(aBytes, 6, tmp, 0, (dasize - 6));
                nRes = new interval[(dasize - 6) / (2 * chans)];

                ushort[] intns = new ushort[chans];
                int[] bytes = new int[(chans * 2)];
                int val;
                byte quality = 100;
                byte pr = 0;
                for (int i = 0; i < nRes.Length; i++)
                {

                    quality = 100;
                    // Array.Copy widens the bytes into the int array. Each pass takes 2 × chans
                    // bytes for one interval.
                    Array.Copy(tmp, i*bytes.Length, bytes, 0, bytes.Length);
                    for (int k = 0; k < intns.Length; k++)
                    {
                        // Each channel value is big-endian.
                        val = (bytes[k*2] << 8) + bytes[k*2 + 1];
                        // The values 0x7FFE and 0x7FFF are stored as 0 with quality 201. Quality
                        // is shared by the interval, so one such channel marks the whole interval.
                        if ((val == 0x7FFE) || (val == 0x7FFF))
                        {
                            val = 0;
                            quality = 201;
                            }

                        // Only the low 15 bits are kept.
                        intns[k] = (ushort)(val & 0x7fff);
                        }

                    DateTime t1;

						// End time of interval i is the first end time plus i intervals.
						t1 = t.AddMinutes(lplen * i);
                    // On the SummerToWinter day, an interval starting in 03:00–03:59 gets pr = 1,
                    // and intervals starting at 04:00 or later are moved back an hour. Example
                    // with lplen 30: ends of 03:30 and 04:30 both become 03:30, told apart by pr 1
                    // and 0.
                    if (summerToWinter) // если 30.03.2014г. перешли на зимнее
                    {
                        DateTime tst = t1 - lplentime;

                        if ((tst.TimeOfDay >= new TimeSpan(3, 0, 0)) && (tst.TimeOfDay < new TimeSpan(4, 0, 0)))
                            pr = 1;
                        else
                            pr = 0;

                        if (tst >= t.Date.AddHours(4))
                            t1 = t1.AddHours(-1);
                    }
                    if (winterToSummer) // если 27.10.2013г.
                    {
                        // On the WinterToSummer day, end times after 03:00 are moved forward one
                        // hour.
                        if (t1 > t.Date.AddHours(3))
                            t1 = t1.AddHours(1);
                    }

                    nRes[i] = new interval(t1, quality, pr, intns);
                }

                return nRes;
                }
                catch (Exception ex)
                {
                    // A broken record is logged and an empty array returned, so Class17 leaves
                    // that day's slots unfilled.
                    WWErrors.ToConsole("Ошибка разбора данных графика нагрзузки", ex);
                    return new interval[0];
                }
			}
		}

		#endregion

		#endregion
	}
}
