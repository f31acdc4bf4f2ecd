/*
 * Holds the format settings and parsed rows of one incoming file ("maket"), and writes those rows
 * to the database through ARM.Program.dbManager. Subclasses are expected to override DoParsing,
 * DoDeParsing and AddToDataBase; here those return empty results. AddToDataBaseCommon does the
 * shared work in a fixed order. It checks each MaketData row in ParamList against the
 * waiting-fider list, resolves the real direction code, and gathers SQL text from the
 * destination-specific dbManager call. It then runs that SQL as one request and finally calls the
 * follow-up routines. ValParsing and ObjectIDCheck are static helpers for parsers that turn raw
 * text into values and compare object identifiers.
 */
using System;
using System.IO;
using System.Collections;
using System.Data;
using Common;
using System.Text;
using System.Globalization;
using ARM;
using System.Linq;
using System.Net.Mail;
using System.Windows.Forms;
using System.Collections.Generic;

namespace MailServer.Parser
{
    /// <summary>
    /// Instances are usually filled in two steps: settings are copied with Clone, then a subclass
    /// parser fills mDate, mCodeCompany and ParamList.
    /// </summary>
    class IPMaket
    {
        /// <summary>
        /// Created fresh on every AddToDataBaseCommon call and handed only to
        /// ARM.Recalc.ReFillMeterData in the Autoread branch.
        /// </summary>
        private ecLogger logger;

        /// <summary>
        /// Returned by getType, copied by Clone, and written into the "no fiders" error text.
        /// </summary>
        public Common.MaketTypes maket;
        /// <summary>
        /// The single day that every row of the file belongs to; AddToDataBaseCommon uses it for
        /// lookups and as the start of the one-day range [mDate, mDate + 1 day) passed on for
        /// recalculation.
        /// </summary>
        public DateTime mDate;
        public String mCodeCompany;
        /// <summary>
        /// AddToDataBaseCommon casts every element to MaketData, so by the time it runs the list
        /// must hold only MaketData values, or Cast throws InvalidCastException.
        /// </summary>
        public ArrayList ParamList; // идентификаторы столбцов, значения которых нужно прочитать; нумерация с 1

        public string HeaderDateMask = "YYMMDD";
        public bool NeedLastDot;
        // признак, что после данных по замеру нужно искать перевод каретки; нет ему же - замер располагается одной строкой
        public bool NeedCRAfterData = false;

        // маска определения действительного направления по коду параметра в макете
        public Common.DirectionMask DrMask;

        // маска определения действительного сквадранта по коду параметра в макете
        public Common.SQuadrant Quadrants;

        /// <summary>
        /// This and the following text masks are not read in this class apart from being copied by
        /// Clone.
        /// </summary>
        public string NumberMask = "0.000";
        public char DecSeparator = '.';
        public string ZeroMask = "0";
        public string NullMask = "";
        public bool without4950HH = true;
        /// <summary>
        /// When empty, the completeness check looks at the first IntPeriod periods of each row;
        /// otherwise it looks at as many periods as there are comma-separated entries in this
        /// string.
        /// </summary>
        public string DataAllocMask = "";
        /// <summary>
        /// Passed through unchanged to AddToD_GR, AddForecast and addFidersData.
        /// </summary>
        public int RCode = -1;
        /// <summary>
        /// Number of integration periods a complete row must carry; a row counts as complete only
        /// when exactly this many periods are present, and it is also the divisor of the logged
        /// fill percentage.
        /// </summary>
        public int IntPeriod;

        /// <summary>
        /// Chooses the branch in both write switches of AddToDataBaseCommon; None has no branch and
        /// is logged as a wrong type.
        /// </summary>
        public enum DBProcessTypeEnum
        {
            None = 0,
            Graph = 1,
            Autoread = 2,
            Paradox = 3,
            Heat = 4
        }

        /// <summary>
        /// Copied by Clone; AddToDataBaseCommon takes the destination as its own parameter and does
        /// not read this field.
        /// </summary>
        public DBProcessTypeEnum TypeProcessData = DBProcessTypeEnum.None;      // Куда будут писаться данные - D_GR / Метеросеть

        /// <summary>
        /// Copied by Clone only; AddToDataBaseCommon decides between forecast and plain writes from
        /// task.IsForecast.
        /// </summary>
        public bool IsForecast = false;

        //---------------------------------------
        public struct AcceptibleValues
        {
            /// <summary>
            /// Separates a missing reading from a real zero: ValParsing leaves it false and returns
            /// -1 when the text does not parse.
            /// </summary>
            public bool IsDataPresent;
            public double Val;
        }

        /// <summary>
        /// One parsed row of the file: the fider code, the raw parameter code, a serial number and
        /// one value per integration period.
        /// </summary>
        public struct MaketData
        {
            public string mCodeFider;
            /// <summary>
            /// Matched against Direction in the waiting list, then unmasked into the final
            /// direction code before writing.
            /// </summary>
            public int mCodeParam;
            /// <summary>
            /// Compared with SerialNum only in Paradox mode, and passed to the fider-type lookup
            /// except in Heat mode, where 0 is passed instead.
            /// </summary>
            public long mSerial;
            public AcceptibleValues[] mParam;
        }

        //---------------------------------------
        public struct AdditionalReactiveRecord   // реактив double импорт - котрольные счетчики
        {
            /// <summary>
            /// Together with mDate and mDr this forms the key under which control-counter rows are
            /// merged.
            /// </summary>
            public string mCodeFider;
            public DateTime mDate;
            public int mDr;
            public AcceptibleValues[] mParam;

            // Конструктор с параметрами 
            public AdditionalReactiveRecord(int inIntegrationPriods)
            {
                mCodeFider = "";
                mDate = DateTime.MinValue;
                mDr = 0;
                // The array length is fixed here; AddExistsData and AddNewData write index i for
                // every i below inData.Length, so inData must not be longer than this.
                mParam = new AcceptibleValues[inIntegrationPriods];
            }
            //----------------------------------
            public void AddExistsData(AcceptibleValues[] inData)
            {
                // Merges a further row into an existing one period by period. Values are added
                // whatever their presence flags say, and a period is present if either side had
                // it. Example: existing 2.5 present plus incoming 1.0 absent gives 3.5 present.
                for (int i = 0; i < inData.Length; i++)
                {
                    mParam[i].Val = mParam[i].Val + inData[i].Val;
                    // Once a period is marked present it stays present.
                    mParam[i].IsDataPresent = mParam[i].IsDataPresent == true ? true : inData[i].IsDataPresent;
                }
            }
            //----------------------------------
            public void AddNewData(string inCodeFider, DateTime inDate, int inFinalDr, AcceptibleValues[] inData)
            {
                // Overwrites the slot wholesale, so it is only used for the first row of a new
                // key.
                mCodeFider = inCodeFider;
                mDate = inDate;
                mDr = inFinalDr;
                for (int i = 0; i < inData.Length; i++)
                {
                    mParam[i].Val = inData[i].Val;
                    mParam[i].IsDataPresent = inData[i].IsDataPresent;
                }
            }
        }
        //---------------------------------------
        public class AdditionalReactiveList   // список контрольных счетчиков
        {
            /// <summary>
            /// Preallocated with a fixed capacity; only the first ListSize slots hold data, and the
            /// accessors below refuse any index at or past ListSize.
            /// </summary>
            private AdditionalReactiveRecord[] AddList;
            public int ListSize;
            private int TransportID;

            // Конструктор с параметрами 
            public AdditionalReactiveList(int inSize, int inTransport)
            {
                // Every slot gets a 50-period record up front, so AddData never allocates.
                ListSize = 0;
                AddList = new AdditionalReactiveRecord[inSize];
                for (int i = 0; i < inSize; i++)
                    AddList[i] = new AdditionalReactiveRecord(50);
                TransportID = inTransport;
            }
            //----------------------------------
            public void AddData(string inCodeFider, DateTime inDate, int inDr, AcceptibleValues[] inParam)
            {
                // Only control codes -1 to -4 are accepted; anything else is logged and dropped.
                // -1 and -2 both map to 3, and -3 and -4 both map to 4. So rows with -1 and -2 for
                // the same fider and day end up summed into one record with direction 3.
                if (inDr < 0 && inDr > -5)
                    {
                        int FinalDr = inDr > -3 ? 3 : 4;
                        bool CurDataInList = false;

                        for (int i = 0; i < ListSize; i++)
                        {
                            // Linear search over the used slots for the same fider, day and mapped
                            // direction.
                            if (AddList[i].mCodeFider == inCodeFider && AddList[i].mDate == inDate && AddList[i].mDr == FinalDr)
                            {
                                CurDataInList = true;
                                AddList[i].AddExistsData(inParam);
                                break;
                            }
                        }
                        // делаем добавление
                        if (CurDataInList == false)
                        {
                            // Appends at the next free slot. AddToDataBaseCommon sizes the list to
                            // ParamList.Count and calls AddData at most once per row, so this
                            // stays within capacity there.
                            AddList[ListSize].AddNewData(inCodeFider, inDate, FinalDr, inParam);
                            ListSize++;
                        }
                    }
                    else
                    {
                        WWErrors.ToConsole(WWErrors.MessageType.Error, TransportID, ARM.Properties.CommonResource.errIPMDir, inDr);
                    }
            }
            //----------------------------------
            public string CodeFider(int inIdx)
            {
                // Out-of-range indexes are logged and give null rather than an exception.
                if (inIdx < 0 || inIdx >= ListSize)
                {
                    WWErrors.ToConsole(WWErrors.MessageType.Error, TransportID, ARM.Properties.CommonResource.errIPMIndex, inIdx);
                    return null;
                }
                return AddList[inIdx].mCodeFider;
            }
            //----------------------------------
            public int Dr(int inIdx)
            {
                // Out-of-range indexes are logged and give 0.
                if (inIdx < 0 || inIdx >= ListSize)
                {
                    WWErrors.ToConsole(WWErrors.MessageType.Error, TransportID, ARM.Properties.CommonResource.errIPMIndex2, inIdx);
                    return 0;
                }
                return AddList[inIdx].mDr;
            }
            //----------------------------------
            public AcceptibleValues[] Param(int inIdx)
            {
                // Out-of-range indexes are logged and give null. On success the stored array
                // itself is returned, not a copy.
                if (inIdx < 0 || inIdx >= ListSize)
                {
                    WWErrors.ToConsole(WWErrors.MessageType.Error, TransportID, ARM.Properties.CommonResource.errIPMIndex3, inIdx);
                    return null;
                }
                return AddList[inIdx].mParam;
            }
        }

        /// <summary>
        /// Bundles a parsed maket with the file link and session id that AddToDataBaseCommon writes
        /// into its error messages.
        /// </summary>
        public struct SMaketItem
        {
            public IPMaket Maket;
            public string DstFileNameLnk;
            public int SessionId;
        }

        /// <summary>
        /// Filled by addFidersData for each Autoread row and replayed through ReFillMeterData after
        /// the collected SQL has been run.
        /// </summary>
        public struct sReFillMeterData
        {
            public int IdFider;
            public int IdMeter;
            public int Dr;
            public DateTime dtVal;
        }

        //---------------------------------------
        public virtual MaketTypes getType()
        {
            // Virtual so a subclass can report a type other than the stored field.
            return maket;
        }

        //---------------------------------------
        public virtual IPMaket DoParsing(FileStream fin, ref Common.SMaketProcessingResult outDataResult, int inTransport)
        {
            // Base version parses nothing and returns null; the result structure is left
            // untouched.
            return null;
        }

        //---------------------------------------
        public virtual Common.SMaketProcessingResult DoDeParsing(Common.MailTaskRecord Task, DateTime date, StreamWriter newFile, ref string SpecialFileName, ref string SpecialEmailSubject)
        {
            // Base version writes nothing and returns a result built with 0.
            return new Common.SMaketProcessingResult(0);
        }

        //---------------------------------------
        public IPMaket Clone(IPMaket inMaket)
        {
            // Copies every setting into this instance and returns this, not a new object, so the
            // caller must create the target first. inMaket.ParamList must not be null.
            this.HeaderDateMask = inMaket.HeaderDateMask;
            this.NumberMask = inMaket.NumberMask;
            this.DecSeparator = inMaket.DecSeparator;
            this.ZeroMask = inMaket.ZeroMask;
            this.NullMask = inMaket.NullMask;
            this.NeedCRAfterData = inMaket.NeedCRAfterData;
            this.without4950HH = inMaket.without4950HH;
            this.NeedLastDot = inMaket.NeedLastDot;
            this.DrMask = inMaket.DrMask;
            this.Quadrants = inMaket.Quadrants;
            this.RCode = inMaket.RCode;
            this.maket = inMaket.maket;
            this.mDate = inMaket.mDate;
            this.mCodeCompany = inMaket.mCodeCompany;
            this.IntPeriod = inMaket.IntPeriod;
            this.DataAllocMask = inMaket.DataAllocMask;
            this.TypeProcessData = inMaket.TypeProcessData;

            // ArrayList.Clone is shallow: the new list is separate, but its elements are the same
            // boxed entries.
            this.ParamList = (System.Collections.ArrayList)inMaket.ParamList.Clone();
            this.IsForecast = inMaket.IsForecast;

            return this;
        }
        //---------------------------------------
        public static string GetKOI8RString(string utf8Str)
        {
            // Получение кодировки UTF-8
            Encoding utf8 = Encoding.UTF8;

            // Получение кодировки KOI8-R
            Encoding koi8r = Encoding.GetEncoding("KOI8-R");

            // Конвертация строки из UTF-8 в KOI8-R
            byte[] utf8Bytes = utf8.GetBytes(utf8Str);
            // Converting UTF-8 bytes to KOI8-R and decoding them back gives a string holding only
            // characters KOI8-R can represent; the encoding's fallback replaces the others.
            byte[] koi8rBytes = Encoding.Convert(utf8, koi8r, utf8Bytes);

            return koi8r.GetString(koi8rBytes);
        }
        //---------------------------------------
        public Common.SMaketProcessingResult AddToDataBaseCommon(int inTaskID, SMaketItem myIMaket, DBProcessTypeEnum inDBUpdateType)
        {
            // Runs in stages: set up the log, build the waiting list, check completeness, write
            // each matched row, write the merged control rows, run the collected SQL, then do the
            // follow-up calls. The result's DataPercentage starts as the count of waiting entries
            // and is reduced for each failure.
            var transport = ARM.Program.dbManager.GetTransportByTaskId(inTaskID);

            // The log file is named by the current day; the "_" + transport suffix is added only
            // when MultiLog is on and the transport is not 0, so transport 3 gives "<day>_3.log".
            var logName = DateTime.Now.ToString("yyyyMMdd") + (transport == 0 || !Config.Instance.MultiLog ? String.Empty : "_" + transport) + ".log";
            logger = new ecLogger(MainVar.APP_Path + Config.Instance.logDir, logName, MsgType.MSG, Program.GUIMainWnd, this) { AddPort = false };

            var isHeat = inDBUpdateType == DBProcessTypeEnum.Heat;
            // Copies the rows into a typed list once; both passes below iterate this list.
            List<MaketData> maketDataList = myIMaket.Maket.ParamList.Cast<MaketData>().ToList();

            WWErrors.ToConsole(WWErrors.MessageType.PInfo, transport, "AddToDataBaseCommon() Start");
            // The waiting list holds the (fider code, direction) pairs the database expects from
            // this task on mDate.
            List<sWaitingFiderList> WaitingFidersList = ARM.Program.dbManager.GetWaitingFidersList(inTaskID, myIMaket.Maket.DrMask, myIMaket.Maket.Quadrants, inDBUpdateType, myIMaket.Maket.mDate);

            if (isHeat)
            {
                // For Heat each waiting fider is replaced by one entry per file row with the same
                // code, taking that row's parameter code and serial. Fiders with no row in the
                // file drop out of the expected set.
                WaitingFidersList = WaitingFidersList.SelectMany(f => maketDataList.Where(d => d.mCodeFider == f.FiderCodeInMaket).Select(d => new sWaitingFiderList(f.FiderCodeInMaket, d.mCodeParam, f.FiderTypeId, d.mSerial))).ToList();
            }


            // No list at all means nothing is expected; the file is rejected with an empty result.
            if (WaitingFidersList == null)
            {
                WWErrors.ToConsole(WWErrors.MessageType.Error, myIMaket.SessionId, transport, true, ARM.Properties.CommonResource.errIPMNoFiders, myIMaket.Maket.maket, myIMaket.DstFileNameLnk);
                return new SMaketProcessingResult(0);
            }

            WWErrors.ToConsole(WWErrors.MessageType.PInfo, transport, "AddToDataBaseCommon() - WaitingFidersList done");

            // One flag per waiting entry; it becomes true once a row for that entry is found with
            // at least one period present.
            bool[] isMaketDataExsist = new bool[WaitingFidersList.Count];
            int itemIdx = -1;

            var isParadox = inDBUpdateType == DBProcessTypeEnum.Paradox;

            SMaketProcessingResult appResult = new SMaketProcessingResult(0);
            foreach (var tempMaket in maketDataList)
            {
                // First pass, check only. A row matches on code and direction, and in Paradox mode
                // also on serial. Rows matching no entry are ignored here and do not affect the
                // count.
                itemIdx = WaitingFidersList.FindIndex(w => w.FiderCodeInMaket == tempMaket.mCodeFider && w.Direction == tempMaket.mCodeParam && (!isParadox || w.SerialNum == tempMaket.mSerial));
                // есть ли в очереди
                if (itemIdx >= 0)
                {
                    // данные уже повторяются
                    if (isMaketDataExsist[itemIdx])
                    {
                        WWErrors.ToConsole(WWErrors.MessageType.Error, myIMaket.SessionId, transport, true, ARM.Properties.CommonResource.errIPMDubleFider,
								myIMaket.DstFileNameLnk, tempMaket.mCodeFider, tempMaket.mCodeParam);
                        return appResult;
                    }
                    else
                    {
                        int FilledCount = 0;
                        // Counts present periods. With an empty mask it checks indexes 0 to
                        // IntPeriod - 1; with a mask such as "1,2,3" it checks indexes 0, 1 and 2.
                        if (myIMaket.Maket.DataAllocMask == string.Empty)
                        {
                            for (int i = 0; i < myIMaket.Maket.IntPeriod; i++)
                            {
                                if (tempMaket.mParam[i].IsDataPresent)
                                    FilledCount = FilledCount + 1;
                            }
                        }
                        else
                        {

                            string[] PeriodList = myIMaket.Maket.DataAllocMask.Split(',');

                            WWErrors.ToConsole(WWErrors.MessageType.Debug, transport, ARM.Properties.CommonResource.errIPMFillField, DataAllocMask);
                            for (int i = 0; i < PeriodList.Length; i++)
                            {
                                if (tempMaket.mParam[i].IsDataPresent)
                                    FilledCount = FilledCount + 1;
                            }

                        }

                        // Partial rows are logged with their fill percentage. Example: 36 of 48
                        // present gives 100 * 36 / 48 = 75. They still count as received when at
                        // least one period is present.
                        if (FilledCount != myIMaket.Maket.IntPeriod)
                        {
                            WWErrors.ToConsole(WWErrors.MessageType.Error, myIMaket.SessionId, transport, true, ARM.Properties.CommonResource.errIPMEmptyString,
								myIMaket.DstFileNameLnk, tempMaket.mCodeFider, tempMaket.mCodeParam, (100 * FilledCount / myIMaket.Maket.IntPeriod));
                            isMaketDataExsist[itemIdx] = FilledCount != 0;
                        }
                        else
                        {
                            isMaketDataExsist[itemIdx] = true;
                        }
                    }
                }
            }

            WWErrors.ToConsole(WWErrors.MessageType.PInfo, transport, "AddToDataBaseCommon() - ItemAccepted done");
            // Example: 10 waiting entries with 2 never received leaves 8 here before writing
            // starts.
            appResult.DataPercentage = isMaketDataExsist.Length;
            for (int i = 0; i < isMaketDataExsist.Length; i++)
            {
                if (!isMaketDataExsist[i])
                {
                    WWErrors.ToConsole(WWErrors.MessageType.Error, myIMaket.SessionId, transport, false, ARM.Properties.CommonResource.errIPMLoadData,
							myIMaket.DstFileNameLnk, WaitingFidersList[i].FiderCodeInMaket, WaitingFidersList[i].Direction);

                    appResult.DataPercentage = appResult.DataPercentage - 1;
                }
            }

            // Capacity equals the number of rows, which covers one AddData call per row.
            AdditionalReactiveList AddList = new AdditionalReactiveList(myIMaket.Maket.ParamList.Count, transport);
            List<int> AcceptedIds = new List<int>();
            List<sReFillMeterData> MeterDataToRefill = new List<sReFillMeterData>();
            object err = null;

            // The task supplies SourceType for unmasking, IsForecast for the Graph branch and
            // DisablePokazRecalc for follow-up processing.
            var task = ARM.Program.dbManager.GetTaskById(inTaskID, myIMaket.Maket.mDate);
            // Start begins at the latest possible date and Finish at the earliest, so the first
            // accepted fider sets both; later ones only widen the range.
            DateTime Dgr2Dgr30StartDate = DateTime.MaxValue;
            DateTime Dgr2Dgr30FinishDate = DateTime.MinValue;

            DateTime outPokPy5DrDate = DateTime.Now;
            int outPokPy5DrIdFider = -1;
            // SQL fragments returned by the dbManager add-methods are concatenated here and sent
            // as one request after both write loops.
            string TmpSQLCollector = "";
            try
            {
                var codes = maketDataList.Select(m => m.mCodeFider).ToList();


                // A null result signals duplicate maket codes among the attached objects (listed
                // in badCodes). The call stops before any SQL has been run.
                var drMaskCollecton = ARM.Program.dbManager.GetFiderDrMaskByCodeInMaket(inTaskID, myIMaket.Maket.mDate, codes, isParadox, out string badCodes);

                if (drMaskCollecton == null)
                {
                    WWErrors.ToConsole(WWErrors.MessageType.Error, myIMaket.SessionId, transport, true, "В прикрепленных объетах обнаружены повторяющиеся коды в макете: {0}. Прием этого макета прерывается.", badCodes);
                    return appResult;
                }

                var quadrantCollection = ARM.Program.dbManager.GetFiderSQuadrantByCodeInMaket(inTaskID, myIMaket.Maket.mDate, codes, isParadox);

                foreach (var tempMaket in maketDataList)
                {
                    // Second pass, writing. Unlike the first pass this match ignores the serial,
                    // even in Paradox mode.
                    itemIdx = WaitingFidersList.FindIndex(w => w.FiderCodeInMaket == tempMaket.mCodeFider && w.Direction == tempMaket.mCodeParam);
                    // есть ли в очереди
                    if (itemIdx >= 0)
                    {

                        // For entries whose FiderTypeId is -2 the meter lookup is skipped.
                        if (WaitingFidersList[itemIdx].FiderTypeId != -2)
                        {
                            try
                            {
                                // A negative meter id, or an exception from the lookup, skips the
                                // row and lowers the count by one.
                                if (ARM.Program.dbManager.GetIdSchetByCodeinmaket(inTaskID, tempMaket.mCodeFider, myIMaket.Maket.mDate, false) < 0)
                                {
                                    WWErrors.ToConsole(WWErrors.MessageType.Error, myIMaket.SessionId, transport, false, ARM.Properties.CommonResource.errIPMHaveMetter, tempMaket.mCodeFider, myIMaket.Maket.mDate.Date);
                                    appResult.DataPercentage = appResult.DataPercentage - 1;
                                    continue;
                                }
                            }
                            catch (Exception)
                            {
                                WWErrors.ToConsole(WWErrors.MessageType.Error, myIMaket.SessionId, transport, false, ARM.Properties.CommonResource.errIPMMetter, tempMaket.mCodeFider);
                                appResult.DataPercentage = appResult.DataPercentage - 1;
                                continue;
                            }
                        }

                        // A fider-type result below -2 is treated as an unknown fider; Heat looks
                        // it up with serial 0.
                        if (ARM.Program.dbManager.GetIdTypeFiderByCodeinmaket(inTaskID, tempMaket.mCodeFider, myIMaket.Maket.mDate, isHeat ? 0 : tempMaket.mSerial) < -2)
                        {
                            WWErrors.ToConsole(WWErrors.MessageType.Error, myIMaket.SessionId, transport, false, ARM.Properties.CommonResource.errIPMFider, tempMaket.mCodeFider, tempMaket.mSerial > 0 ? String.Format(" (serial = {0})", tempMaket.mSerial) : String.Empty);
                            appResult.DataPercentage = appResult.DataPercentage - 1;
                            continue;
                        }

                        // finalDr starts as the raw code and is rewritten by the first unmasking
                        // step that succeeds. The order is the fider's own direction mask, then
                        // its quadrant mask, then the file-wide DrMask, then the file-wide
                        // Quadrants. && binds tighter than ||, so each ContainsKey guards only its
                        // own lookup. Heat rows keep the raw code.
                        int finalDr = tempMaket.mCodeParam;
                        if (!isHeat)
                        {
                            if (!(
                                    drMaskCollecton.ContainsKey(tempMaket.mCodeFider) && ARM.Program.dbManager.UnMaskDirection(drMaskCollecton[tempMaket.mCodeFider], task.SourceType, ref finalDr)
                                 || quadrantCollection.ContainsKey(tempMaket.mCodeFider) && ARM.Program.dbManager.UnMaskQuadrant(quadrantCollection[tempMaket.mCodeFider], task.SourceType, ref finalDr)
                                 || ARM.Program.dbManager.UnMaskDirection(myIMaket.Maket.DrMask, task.SourceType, ref finalDr)
                                 || ARM.Program.dbManager.UnMaskQuadrant(myIMaket.Maket.Quadrants, task.SourceType, ref finalDr)))
                            {
                                WWErrors.ToConsole(WWErrors.MessageType.Error, transport, ARM.Properties.CommonResource.errIPMConvert, tempMaket.mCodeFider, tempMaket.mCodeParam);
                                appResult.DataPercentage--;
                                continue;
                            }
                        }

                        // контрольные счетчики кладутся отдельно
                        // и дискретные аналоговые - передаются как контрольные к главным форидерам => будут прибавлены к активам
                        if (finalDr < 0)
                        {
                            AddList.AddData(tempMaket.mCodeFider, myIMaket.Maket.mDate, finalDr, tempMaket.mParam);
                        }

                        string TmpSQLCollector2 = "";
                        // Если определился контрольный код замера - ошибка в периоде - меняем значение и записываем.
                        switch (inDBUpdateType)
                        {
                            case DBProcessTypeEnum.Graph:
                                // Graph writes to the forecast table or to D_GR depending on the
                                // task; both return the fider id through outPokPy5DrIdFider.
                                if (task.IsForecast == true)
                                    TmpSQLCollector2 = ARM.Program.dbManager.AddForecast(inTaskID, tempMaket.mCodeFider, tempMaket.mParam, finalDr, myIMaket.Maket.mDate,
                                                                                                myIMaket.Maket.IntPeriod, out outPokPy5DrIdFider, myIMaket.Maket.RCode);
                                else
                                    TmpSQLCollector2 = ARM.Program.dbManager.AddToD_GR(inTaskID, tempMaket.mCodeFider, tempMaket.mParam, finalDr, myIMaket.Maket.mDate,
                                                                                                myIMaket.Maket.IntPeriod, out outPokPy5DrIdFider, myIMaket.Maket.RCode);

                                // Collects each distinct non-negative fider id once and widens the
                                // recalculation range to [mDate, mDate + 1 day).
                                if (AcceptedIds.IndexOf(outPokPy5DrIdFider) < 0 && outPokPy5DrIdFider > -1)
                                {
                                    AcceptedIds.Add(outPokPy5DrIdFider);
                                    if (Dgr2Dgr30StartDate > myIMaket.Maket.mDate)
                                    {
                                        Dgr2Dgr30StartDate = myIMaket.Maket.mDate;
                                    }

                                    if (Dgr2Dgr30FinishDate < myIMaket.Maket.mDate.AddDays(1))
                                    {
                                        Dgr2Dgr30FinishDate = myIMaket.Maket.mDate.AddDays(1);
                                    }
                                }
                                break;
                            case DBProcessTypeEnum.Autoread:
                                // Autoread rows are queued for meter refilling once the SQL has
                                // been run.
                                sReFillMeterData tmpToReFillData = new sReFillMeterData();
                                TmpSQLCollector2 = ARM.Program.dbManager.addFidersData(inTaskID, tempMaket.mCodeFider,
                                    myIMaket.Maket.mDate, tempMaket.mParam, finalDr, myIMaket.Maket.RCode, out tmpToReFillData);
                                MeterDataToRefill.Add(tmpToReFillData);
                                break;

                            case DBProcessTypeEnum.Paradox:
                                // Paradox returns its own start date, which can move the range
                                // start away from mDate.
                                TmpSQLCollector2 = ARM.Program.dbManager.addParadoxData(inTaskID, tempMaket.mCodeFider, myIMaket.Maket.mDate, tempMaket.mParam,
                                    finalDr, out outPokPy5DrDate, out outPokPy5DrIdFider);

                                // расчет потерь-параметпов
                                if (AcceptedIds.IndexOf(outPokPy5DrIdFider) < 0 && outPokPy5DrIdFider > -1)
                                {
                                    AcceptedIds.Add(outPokPy5DrIdFider);
                                    if (Dgr2Dgr30StartDate > outPokPy5DrDate)
                                    {
                                        Dgr2Dgr30StartDate = outPokPy5DrDate;
                                    }

                                    if (Dgr2Dgr30FinishDate < myIMaket.Maket.mDate.AddDays(1))
                                    {
                                        Dgr2Dgr30FinishDate = myIMaket.Maket.mDate.AddDays(1);
                                    }
                                }
                                break;

                            case DBProcessTypeEnum.Heat:
                                // Heat writes only the first period's value.
                                TmpSQLCollector2 = ARM.Program.dbManager.AddHeat(inTaskID, tempMaket.mCodeFider, tempMaket.mParam[0], finalDr, myIMaket.Maket.mDate, -1);
                                break;

                            default:
                                // With None no SQL is produced, so the empty-fragment check below
                                // also lowers the count.
                                WWErrors.ToConsole(WWErrors.MessageType.Error, transport, ARM.Properties.CommonResource.errIPMTypeWrong, inDBUpdateType);
                                break;
                        }

                        // An empty fragment means the row produced nothing to write and counts as
                        // a failure.
                        if (TmpSQLCollector2.Length > 0)
                        {
                            TmpSQLCollector = TmpSQLCollector + TmpSQLCollector2;
                        }
                        else
                        {
                            appResult.DataPercentage = appResult.DataPercentage - 1;
                        }
                    }
                    else
                    {
                        // Rows whose code and direction are not expected are logged but do not
                        // lower the count, because the count only covers waiting entries.
                        WWErrors.ToConsole(WWErrors.MessageType.Error, myIMaket.SessionId, transport, false, ARM.Properties.CommonResource.errIPMFiderWrong, tempMaket.mCodeFider, tempMaket.mCodeParam);
                    }
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }

            WWErrors.ToConsole(WWErrors.MessageType.PInfo, transport, "AddToDataBaseCommon() - ActiveList done");
            // Writes each merged control record once, with its mapped direction 3 or 4. An empty
            // fragment here also lowers the count. There is no Heat case, so Heat falls to the
            // default branch.
            for (int i = 0; i < AddList.ListSize; i++)
            {
                string TmpSQLCollector2 = "";

                // Если определился контрольный код замера - ошибка в периоде - меняем значение и записываем.
                switch (inDBUpdateType)
                {
                    case DBProcessTypeEnum.Graph:
                        // The Graph branch here mirrors the main loop; in this loop fider ids are
                        // collected only in the non-forecast branch.
                        if (task.IsForecast == true)
                            TmpSQLCollector2 = ARM.Program.dbManager.AddForecast(inTaskID, AddList.CodeFider(i), AddList.Param(i), AddList.Dr(i), myIMaket.Maket.mDate,
                                                                                            myIMaket.Maket.IntPeriod, out outPokPy5DrIdFider, myIMaket.Maket.RCode);
                        else
                        {
                            TmpSQLCollector2 = ARM.Program.dbManager.AddToD_GR(inTaskID, AddList.CodeFider(i), AddList.Param(i), AddList.Dr(i), myIMaket.Maket.mDate,                                                       myIMaket.Maket.IntPeriod, out outPokPy5DrIdFider, myIMaket.Maket.RCode);

                            if (AcceptedIds.IndexOf(outPokPy5DrIdFider) < 0 && outPokPy5DrIdFider > -1)
                            {
                                AcceptedIds.Add(outPokPy5DrIdFider);
                                if (Dgr2Dgr30StartDate > myIMaket.Maket.mDate)
                                {
                                    Dgr2Dgr30StartDate = myIMaket.Maket.mDate;
                                }

                                if (Dgr2Dgr30FinishDate < myIMaket.Maket.mDate.AddDays(1))
                                {
                                    Dgr2Dgr30FinishDate = myIMaket.Maket.mDate.AddDays(1);
                                }
                            }
                        }
                        break;
                    case DBProcessTypeEnum.Autoread:
                        sReFillMeterData tmpToReFillData = new sReFillMeterData();
                        TmpSQLCollector2 = ARM.Program.dbManager.addFidersData(inTaskID, AddList.CodeFider(i),
                            myIMaket.Maket.mDate, AddList.Param(i), AddList.Dr(i), myIMaket.Maket.RCode, out tmpToReFillData);

                        MeterDataToRefill.Add(tmpToReFillData);
                        break;

                    case DBProcessTypeEnum.Paradox:
                        // Paradox in this loop adds the returned id without the > -1 test used in
                        // the main loop.
                        string tmpFiderCode = AddList.CodeFider(i);
                        TmpSQLCollector2 = ARM.Program.dbManager.addParadoxData(inTaskID, tmpFiderCode, myIMaket.Maket.mDate, AddList.Param(i), AddList.Dr(i), out outPokPy5DrDate, out outPokPy5DrIdFider);

                        if (AcceptedIds.IndexOf(outPokPy5DrIdFider) < 0)
                        {
                            AcceptedIds.Add(outPokPy5DrIdFider);
                            if (Dgr2Dgr30StartDate > outPokPy5DrDate)
                            {
                                Dgr2Dgr30StartDate = outPokPy5DrDate;
                            }

                            if (Dgr2Dgr30FinishDate < myIMaket.Maket.mDate.AddDays(1))
                            {
                                Dgr2Dgr30FinishDate = myIMaket.Maket.mDate.AddDays(1);
                            }
                        }
                        break;

                    default:
                        WWErrors.ToConsole(WWErrors.MessageType.Error, transport, ARM.Properties.CommonResource.errIPMTypeWrong, inDBUpdateType);
                        break;
                }

                if (TmpSQLCollector2.Length > 0)
                {
                    TmpSQLCollector = TmpSQLCollector + TmpSQLCollector2;
                }
                else
                {
                    appResult.DataPercentage = appResult.DataPercentage - 1;
                }
            }

            WWErrors.ToConsole(WWErrors.MessageType.PInfo, transport, "AddToDataBaseCommon() - ReactiveList done");
            // All fragments run as one request, so rows are only written after both loops finish.
            // When nothing was collected the result is forced to 0.
            if (TmpSQLCollector.Length > 0)
            {
                WWErrors.ToConsole(WWErrors.MessageType.PInfo, transport, "AddToD_GR->dm.ExecCommand(TmpSQLCollector) Start SQL request: " + TmpSQLCollector);
                ARM.Program.dbManager.UseRequest(TmpSQLCollector);
                WWErrors.ToConsole(WWErrors.MessageType.PInfo, transport, "AddToD_GR->dm.ExecCommand(TmpSQLCollector) Finish SQL request");
            }
            else
            {
                appResult.DataPercentage = 0;
            }

            
            // Accepted fider ids and the date range go to follow-up processing except for forecast
            // tasks.
            if (!task.IsForecast)
            {
                ARM.Program.dbManager.ProcessAcceptedData(AcceptedIds, Dgr2Dgr30StartDate, Dgr2Dgr30FinishDate, transport, inDBUpdateType, task.DisablePokazRecalc);
            }
            // перезаполнение данных по счетчикам
            if (inDBUpdateType == DBProcessTypeEnum.Autoread)
            {
                foreach (sReFillMeterData tmpToReFillData in MeterDataToRefill)
                {
                    err = ARM.Recalc.ReFillMeterData(MainVar.localDM, tmpToReFillData.IdFider, tmpToReFillData.IdMeter, tmpToReFillData.Dr, tmpToReFillData.dtVal, logger);
                    if (err != null)
                    {
                        WWErrors.ToConsole(WWErrors.MessageType.Error, transport, "ReFillMeterData() Error - " + (string)err);
                    }
                }
            }
            else if (inDBUpdateType == DBProcessTypeEnum.Graph && task.IsForecast == true)
            {
                // Forecast tasks instead get one "SELECT calclossandparam(id, start, finish);" per
                // accepted id, joined by spaces into one request. With no accepted ids the string
                // is empty and nothing is sent.
                var req = string.Join(" ", AcceptedIds.Select(id => string.Format("SELECT calclossandparam({0}, {1}, {2});",
                            id,
                            ARM.MainVar.DateToDateTimeFormatNoZone(Dgr2Dgr30StartDate),
                            ARM.MainVar.DateToDateTimeFormatNoZone(Dgr2Dgr30FinishDate))));

                if (!string.IsNullOrEmpty(req))
                {
                    WWErrors.ToConsole(WWErrors.MessageType.PInfo, transport, "Forecast calclossandparam start: {0}", req);
                    ARM.Program.dbManager.UseRequest(req);
                    WWErrors.ToConsole(WWErrors.MessageType.PInfo, transport, "Forecast calclossandparam finish");
                }
            }

            // Turns the remaining success count into a share of the waiting entries, scaled by
            // 100.
            appResult.DataPercentage = appResult.DataPercentage / isMaketDataExsist.Length * 100;
            appResult.ReturnCodeParse();

            WWErrors.ToConsole(WWErrors.MessageType.PInfo, transport, "AddToDataBaseCommon() - Finish");
            return appResult;
        }

        //---------------------------------------
        public virtual Common.SMaketProcessingResult AddToDataBase(int inTaskID, SMaketItem myIMaket)
        {
            // Base version writes nothing; subclasses override it and can call AddToDataBaseCommon
            // with their destination type.
            return new SMaketProcessingResult(0);
        }

        //---------------------------------------
        protected static bool ObjectIDCheck(string inOrigObjID, string inReadObjID)
        {
            // Only the expected id is scanned for non-digit characters to decide how both ids are
            // compared.
            var chs = inOrigObjID.GetEnumerator();

            bool IsString = false;
            while (chs.MoveNext())
            {
                if (!Char.IsNumber((char)chs.Current))
                {
                    IsString = true;
                    break;
                }
            }
            string tmpOrigObjID = inOrigObjID;
            string tmpReadObjID = inReadObjID;

            // Purely numeric ids are compared without leading zeros, so "00123" matches "123". Any
            // other id is compared exactly, so "A0012" does not match "A12". An empty expected id
            // counts as numeric, and "0" matches "000" because both become empty.
            if (!IsString)
            {
                tmpOrigObjID = inOrigObjID.TrimStart(new char[] { '0' });
                tmpReadObjID = inReadObjID.TrimStart(new char[] { '0' });
            }

            return tmpOrigObjID == tmpReadObjID;
        }

        //---------------------------------------
        protected static double ValParsing(string inStrNumber, char inDecSeparator, ref bool outDataPresent)
        {
            // Brings the file's separator, '.' and ',' to the current culture's decimal separator
            // so Double.Parse, which uses the current culture, can read it. inStrNumber must not
            // be null, since this line runs outside the try.
            string tmpVal = inStrNumber.Replace(inDecSeparator, CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0]);
            //в зависимости от системых настроек разделитель может отлаться и ','

            //используется в качестве разделителя в файлах Landys
            tmpVal = tmpVal.Replace('.', CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0]);

            // Because ',' is also replaced, grouped text such as "1,234.5" becomes two decimal
            // separators and fails to parse.
            tmpVal = tmpVal.Replace(',', CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0]);

            // On a parse failure the caller gets -1 with outDataPresent false. On success it gets
            // the parsed value with outDataPresent true; for example "12,5" yields 12.5.
            double res = -1;
            outDataPresent = true;
            try
            {
                res = Double.Parse(tmpVal);
            }
            catch (Exception)
            {
                outDataPresent = false;
            }
            return res;
        }
    }
}
