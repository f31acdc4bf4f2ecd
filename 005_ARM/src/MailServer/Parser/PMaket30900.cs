/*
 * Converts between the 30900 text layout of daily hourly values and the program's feeder data.
 * DoParsing scans a stream for a "//30900" header and checks its type number, date and object id.
 * It then reads rows until the next header or "))", checks each row's values against the control
 * sum that leads the row, and collects the accepted rows in ParamList. Their integrity results are
 * consolidated into outDataResult. DoDeParsing loads feeder data through the database manager,
 * consolidates its integrity and passes the list to DoDeParsingCommon, which writes the header, a
 * "3.1" total row and one "3.1.N" row per feeder. Both directions use the date mask, number masks,
 * separator and IntPeriod set by the task constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ARM;

namespace MailServer.Parser
{
    /// <summary>
    /// Parser for the 30900 layout; it uses the IPMaket base for the shared mask fields, ParamList,
    /// ValParsing and the database step.
    /// </summary>
    class PMaket30900 : IPMaket
    {
        #region Constructors

        /// <summary>
        /// Sets no format fields, so masks, separator and IntPeriod keep their defaults.
        /// </summary>
        public PMaket30900()
        {
        }

        /// <summary>
        /// Copies the format settings from the mail task. IntPeriod is fixed at 24 hourly values; a
        /// row may carry one more value as a 25th slot.
        /// </summary>
        public PMaket30900(Common.MailTaskRecord inTaskRecord)
        {
            HeaderDateMask = inTaskRecord.DateMask;
            NumberMask = inTaskRecord.NumberMask;
            DecSeparator = inTaskRecord.DecimalSeparator;
            ZeroMask = inTaskRecord.ZeroValue;
            NullMask = inTaskRecord.NullValue;
            NeedCRAfterData = inTaskRecord.FinalCR;
            NeedLastDot = inTaskRecord.FinalColon;
            mCodeCompany = inTaskRecord.ObjectId;
            DrMask = inTaskRecord.DrMask;
            IntPeriod = 24;
            // When this is set, the writer adds the 25th value only on a summer-to-winter switch
            // day.
            without4950HH = inTaskRecord.Without4950HH;
        }

        #endregion

        #region Parsing

        /// <summary>
        /// Only the first header whose object id matches is parsed; the method returns straight
        /// after that block. It returns null when no header is accepted or when the type number is
        /// wrong or cannot be read. A bad date throws OverflowException.
        /// </summary>
        public override IPMaket DoParsing(FileStream fin, ref Common.SMaketProcessingResult outDataResult, int inTransport)
        {
            // No encoding is given, so the reader's default applies; the 30917 parser below reads
            // KOI8-R instead.
            System.IO.StreamReader txtReader = new System.IO.StreamReader(fin);
            // читаем тело маркета
            string textStr;
            while ((textStr = txtReader.ReadLine()) != null)
            {
                //цикл парсинга тела маркета
                int tmpInt = textStr.IndexOf("//30900");
                // The header may sit anywhere in the file; lines before it are ignored.
                if (tmpInt >= 0) //признак тела начала маркета
                {
                    //определяем данные маркета
                    string[] fLine;
                    try
                    {
                        // For a header written by DoDeParsingCommon, "((//30900:date:code:1:++",
                        // the marker is at index 2. Starting at index 4 with length Length-7 drops
                        // the leading "((//" and the trailing ":++", leaving "30900:date:code:1".
                        // Splitting that gives fLine[0] = type, fLine[1] = date and fLine[2] =
                        // object id.
                        textStr = textStr.Substring(tmpInt + 2, textStr.Length - 7);
                        fLine = textStr.Split(':');
                    }
                    catch (ArgumentException) { throw new ArgumentException(); }
                    catch (Exception) { throw new Exception(); }

                    // проверка типа маркета
                    try
                    {
                        // Also returns null when fLine[0] is not a number, through the catch
                        // below.
                        if (Convert.ToInt32(fLine[0]) != 30900)
                        {
                            Common.WWErrors.ToConsole(1, inTransport, ARM.Properties.CommonResource.errProcessMaket, "30900", fLine[0]);
                            return null;
                        }
                    }
                    catch (Exception e)
                    {
                        Common.WWErrors.ToConsole(1, inTransport, ARM.Properties.CommonResource.errProcessBody + " " + e);
                        return null;
                    }

                    // Обработка даты=
                    try
                    {
                        // mDate becomes the reference day for the integrity check below. A future
                        // date logs both messages, but mDate keeps the parsed value.
                        mDate = DateTime.ParseExact(fLine[1], HeaderDateMask, null);
                        if (mDate > DateTime.Now)
                        {
                            Common.WWErrors.ToConsole(1, inTransport, ARM.Properties.CommonResource.errProcessDate, mDate);
                            Common.WWErrors.ToConsole(1, inTransport, ARM.Properties.CommonResource.logProcessChangeDate, mDate.AddYears(-1));
                        }

                        maket = Common.MaketTypes.Maket_30900;
                    }
                    catch (Exception e)
                    {
                        Common.WWErrors.ToConsole(1, inTransport, ARM.Properties.CommonResource.errProcessDate1 + e.Message);
                        // Any date problem reaches the caller as an OverflowException, ending the
                        // whole parse.
                        throw new OverflowException();
                    }

                    // On a mismatched id, continue resumes the outer scan, so a later header with
                    // the right id can still be accepted.
                    if (!ObjectIDCheck(mCodeCompany, fLine[2]))
                    {
                        continue;
                    }

                    // A fresh list is started for each accepted block.
                    ParamList = new System.Collections.ArrayList();

                    //Парсинг данных маркета  
                    try
                    {
                        while ((textStr = txtReader.ReadLine()) != null)  // Читаем строки данных из файла
                        {
                            if (textStr.Length == 0) { continue; }
                            // A block ends at the next header or at any line containing "))", such
                            // as the "==))" trailer.
                            if ((textStr.IndexOf("//30900") >= 0) || (textStr.IndexOf("))") >= 0))//признак конца маркета
                            {
                                break;
                            }
                            // Rows look like "(code):sum:v1:...:==". The text between "(" and ")"
                            // is the row code, and everything after "):" is split on ':'.
                            MaketData mData = new MaketData();

                            // Разделяем строку с данныими по ")"
                            tmpInt = textStr.IndexOf(')');

                            // Код ведомости
                            mData.mCodeFider = textStr.Substring(1, tmpInt - 1);
                            // The 30900 layout has no parameter digit, so every row gets 1.
                            mData.mCodeParam = 1;  //для 30900 признак не используется

                            // Строка данных
                            string[] DataLine = textStr.Substring(tmpInt + 2, textStr.Length - (tmpInt + 2)).Split(':');


                            bool lastItemCorrect = false;
                            double valSumma;
                            decimal valSumma1 = 0;
                            int lastItem = 0, ArridLen;
                            string EDRPOUstr;

                            // Only "3.1" and "3.1.N" rows are understood; others are logged and
                            // dropped.
                            switch (mData.mCodeFider)
                            {
                                case "3.1":
                                    valSumma = IPMaket.ValParsing(DataLine[0], DecSeparator, ref lastItemCorrect);
                                    // DataLine holds the sum, the values and a trailing "=="
                                    // field. With 24 values it has 26 fields, and 26-2 = 24 is not
                                    // above 24, so 24 slots are made. With 25 values, 27-2 = 25
                                    // gives 25 slots.
                                    if (DataLine.Length - 2 > IntPeriod)
                                    {
                                        lastItem = IntPeriod + 1;
                                    }
                                    else
                                    {
                                        lastItem = IntPeriod;
                                    }
                                    // заполняем данными код маркета
                                    ArridLen = lastItem;
                                    mData.mParam = new IPMaket.AcceptibleValues[ArridLen];
                                    // DataLine[0] is the control sum, so value i is read from
                                    // DataLine[i+1]; a field starting with '=' marks the end of
                                    // the values.
                                    for (int i = 0; i < DataLine.Length && i < ArridLen; i++)
                                    {
                                        if (DataLine[i + 1] == "")
                                        { mData.mParam[i].IsDataPresent = false; }
                                        else
                                        {
                                            if (DataLine[i + 1][0] == '=') { break; }
                                            mData.mParam[i].Val = IPMaket.ValParsing(DataLine[i + 1], DecSeparator, ref mData.mParam[i].IsDataPresent);
                                            if (mData.mParam[i].IsDataPresent) { valSumma1 += (decimal)mData.mParam[i].Val; }
                                        }
                                    }
                                    // Runs only when the row has fewer than 24 fields, marking the
                                    // remaining slots as absent.
                                    for (int i = DataLine.Length; i < IntPeriod; i++)
                                    { mData.mParam[i].IsDataPresent = false; }
                                    // The sum of the present values must equal the leading sum
                                    // exactly, compared as decimal. On a mismatch the row is
                                    // logged, and continue moves to the next line without adding
                                    // it.
                                    if (valSumma1 != (decimal)valSumma)
                                    {
                                        Common.WWErrors.ToConsole(1, inTransport, ARM.Properties.CommonResource.errProcessControlSum, textStr); continue;
                                    }
                                    ParamList.Add(mData);
                                    break;

                                case "3.1.N":
                                    // заполняем данными код маркета
                                    ArridLen = (DataLine.Length - (ARM.Config.Instance.V29122018OfMaket30900 ? 4 : 3) > IntPeriod) ? IntPeriod + 1 : IntPeriod;
                                    mData.mParam = new IPMaket.AcceptibleValues[ArridLen];
                                    EDRPOUstr = "";

                                    {
                                        // shift is 1 when the leading position field is present,
                                        // moving the sum and every value one field to the right.
                                        int shift = 0;
                                        if (ARM.Config.Instance.V29122018OfMaket30900)
                                        {
                                            shift = 1;
                                            // The position field becomes the prefix of the stored
                                            // code, joined with '_'.
                                            EDRPOUstr = DataLine[0] + "_";//позиция Графа по ТУ
                                        }
                                        valSumma = IPMaket.ValParsing(DataLine[shift], DecSeparator, ref lastItemCorrect);
                                        // The bound is inclusive, so the loop reads one field past
                                        // the last value slot; that field holds the row's
                                        // identifier, not a value.
                                        for (int i = shift; i < DataLine.Length && i <= ArridLen + shift; i++)
                                        {
                                            if (DataLine[i + 1] == "")
                                            {
                                                // An empty identifier field is treated as a
                                                // malformed file. The thrown exception is replaced
                                                // by a plain Exception in the outer catch.
                                                if (i - shift >= ArridLen)
                                                {
                                                    Common.WWErrors.ToConsole(1, inTransport, ARM.Properties.CommonResource.errProcessEDRPOU, textStr);
                                                    throw new Exception(ARM.Properties.CommonResource.errProcessEDRPOU1);//маркет заполнен неверно
                                                }
                                                mData.mParam[i - shift].IsDataPresent = false;
                                            }
                                            else
                                            {
                                                if (DataLine[i + 1][0] == '=') { break; }
                                                // At i-shift == ArridLen the field is the
                                                // identifier, appended after any position prefix.
                                                if (i - shift == ArridLen) { EDRPOUstr += DataLine[i + 1].Trim(); }
                                                else
                                                {
                                                    mData.mParam[i - shift].Val = IPMaket.ValParsing(DataLine[i + 1], DecSeparator, ref mData.mParam[i - shift].IsDataPresent);
                                                    if (mData.mParam[i - shift].IsDataPresent) { valSumma1 += (decimal)mData.mParam[i - shift].Val; }
                                                }
                                            }
                                        }
                                        for (int i = DataLine.Length; i < IntPeriod; i++)
                                        { mData.mParam[i].IsDataPresent = false; }
                                        if (valSumma1 != (decimal)valSumma)
                                        {
                                            // The message reports the code and the last hourly
                                            // value of the rejected row.
                                            Common.WWErrors.ToConsole(1, inTransport, ARM.Properties.CommonResource.errProcessControlSum1, mData.mCodeFider, mData.mParam[IntPeriod - 1].Val); continue;
                                        }

                                        // The stored code becomes "position_ID" or "ID"; the
                                        // writer later splits CodeInMaket on '_' to restore the
                                        // position field.
                                        mData.mCodeFider = EDRPOUstr;
                                        ParamList.Add(mData);
                                        break;
                                    }
                                default:
                                    Common.WWErrors.ToConsole(1, inTransport, ARM.Properties.CommonResource.errProcessUnknownStr, textStr);
                                    break;
                            }
                        }
                    }
                    catch (OverflowException) { throw new OverflowException(); }
                    catch (ArgumentException) { throw new ArgumentException(); }
                    catch (FormatException) { throw new FormatException(); }
                    catch (Exception) { throw new Exception(); }
                    // Создание структуры для хранения кодов информации

                    Common.SMaketProcessingResult[] tmpDataResultList = new Common.SMaketProcessingResult[ParamList.Count];
                    int j = 0;
                    foreach (MaketData Item in ParamList)
                    {
                        // Each row is checked by its slot count (24 or 25) against IntPeriod for
                        // mDate, and the per-row results are merged into one outcome.
                        tmpDataResultList[j++] = ARM.Program.dbManager.DataIntegrutyCheck(IntPeriod, Item.mParam.Length, mDate);
                    }
                    outDataResult = ARM.Program.dbManager.MPRConsolidation(tmpDataResultList);

                    // The caller receives whatever Clone returns when given this parser; a null
                    // return elsewhere means nothing was parsed.
                    return new PMaket30817().Clone(this);
                }
            }
            // Reached when the stream ends without an accepted header.
            return null;
        }

        /// <summary>
        /// Builds one 30900 file for the task's day and returns the consolidated integrity result
        /// together with an archive request.
        /// </summary>
        public override Common.SMaketProcessingResult DoDeParsing(Common.MailTaskRecord Task, DateTime date, System.IO.StreamWriter newFile, ref string SpecialFileName, ref string SpecialEmailSubject)
        {
            List<Common.fiders_GR_info> fidersList;
            try
            {
                // A lost database connection (Source "DB_CONN_LOST") is rethrown; any other load
                // error becomes a DataError result with nothing written.
                fidersList = ARM.Program.dbManager.GetFiderDataGR(Task, date, true, false, 60);
            }
            catch (Exception ex)
            {
                Common.SMaketProcessingResult ret = new Common.SMaketProcessingResult();
                ret.ReturnCode = Common.eMaketReturnCode.DataError;

                Common.WWErrors.ToConsole(1, Task.TransportId, ARM.Properties.CommonResource.errProcessCreateMaket + " " + ex);

                if (ex.Source == "DB_CONN_LOST")
                    throw ex;
                return ret;
            }
            Common.SMaketProcessingResult[] tmpDataResultList = new Common.SMaketProcessingResult[fidersList.Count];

            int j = 0;
            foreach (Common.fiders_GR_info Item in fidersList)
            {
                tmpDataResultList[j++] = Item.DataIntegrity;
            }

            Common.SMaketProcessingResult tmpDataResult = ARM.Program.dbManager.MPRConsolidation(tmpDataResultList);

            // Data is written unless it failed the integrity check and the task demands complete
            // data only.
            if (tmpDataResult.ReturnCode != Common.eMaketReturnCode.DataError || !Task.SendFullDataOnly)
                DoDeParsingCommon(fidersList, date, newFile, true, true, Task.ObjectId, Task.TransportId);

            // The archive request is built with 25 as its size argument, matching the 25 hourly
            // slots.
            tmpDataResult.DataArchiveRequest = ARM.Program.dbManager.setArchivDataGPRequest(fidersList, Task, 25);
            return tmpDataResult;
        }

        /// <summary>
        /// begin_file and end_file control the header and the "==))" trailer. The ObjectID may be
        /// plain text or an XML element that also yields a document type and project code.
        /// </summary>
        public void DoDeParsingCommon(List<Common.fiders_GR_info> fidersList, DateTime date, StreamWriter newFile, bool begin_file, bool end_file, string ObjectID, int inTransport)
        {
            // On a summer-to-winter switch day the day has 25 hours, so a 25th value is written.
            bool IsDSTEnd = ARM.UI.DayLightSavingTime.GetDayLightSavingTime(date, (ARM.Config.Instance.IsUseDaylightSavingTime)) == ARM.UI.EDayLightSavingType.SummerToWinter;

            // With a null list nothing is written, not even the header.
            if (fidersList == null)
            {
                Common.WWErrors.ToConsole(1, inTransport, ARM.Properties.CommonResource.logNoData);
                return;
            }
            try
            {
                #region Собираем сумму для проекта-эксперимента
                // Builds slot-wise totals of the present values over all feeders, plus a grand
                // total. For example, two feeders with hour-1 values 2 and 3 give
                // AggrData.val[0].val = 5 and add 5 to val_summ.
                Common.fiders_GR_info AggrData = new Common.fiders_GR_info(0);
                foreach (Common.fiders_GR_info Item in fidersList)
                {
                    for (int t = 0; t < 25; t++)
                    {
                        if (Item.val[t].DataPresent)
                        {
                            AggrData.val[t].val += Item.val[t].val;
                            AggrData.val_summ += Item.val[t].val;
                        }
                    }
                }
                string ProjectCode = null, DocType = null;

                ObjectID = ObjectID.Trim();
                if (ObjectID.IndexOf("<T") >= 0)
                {
                    System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                    xmlDoc.LoadXml(ObjectID);

                    System.Xml.XmlElement xmlRoot = xmlDoc.DocumentElement;
                    if (!xmlRoot.HasAttribute("I"))
                        throw new Exception(ARM.Properties.CommonResource.txtWrong30900Tag);
                    // For I="A B C", DocType is A and ProjectCode is B. ObjectID becomes C, which
                    // the later header and every 3.1.N row use.
                    string[] attributVal = xmlRoot.GetAttribute("I").Split(' ');
                    if (attributVal.Count() != 3)
                        throw new Exception(ARM.Properties.CommonResource.txtWrong30900TagAttributVal);

                    DocType = attributVal[0];
                    ProjectCode = attributVal[1];
                    ObjectID = attributVal[2];

                    // Writes an extra block before the main one: a document type line, a header
                    // carrying the project code, and the aggregate 3.1 row.
                    newFile.WriteLine();
                    newFile.WriteLine(".{0} TRAS.", IPMaket.GetKOI8RString(DocType));
                    newFile.WriteLine(@"((//30900:{0}:{1:D4}:1:++", date.ToString(HeaderDateMask), IPMaket.GetKOI8RString(ProjectCode));
                    // A zero uses ZeroMask and other values use NumberMask; '.' is then replaced
                    // by the configured separator.
                    newFile.Write("(3.1):{0}", (AggrData.val_summ == 0 ? AggrData.val_summ.ToStringOur(ZeroMask) : AggrData.val_summ.ToStringOur(NumberMask)).Replace('.', DecSeparator));
                    for (int j = 0; j < 24; j++)
                    {
                        newFile.Write(":{0}", (AggrData.val[j].val == 0 ? AggrData.val[j].val.ToStringOur(ZeroMask) : AggrData.val[j].val.ToStringOur(NumberMask)).Replace('.', DecSeparator));
                    }
                    // In this block the 25th value depends only on the switch day, not on
                    // without4950HH.
                    if (IsDSTEnd)
                    {
                        newFile.Write(":{0}", AggrData.val[24].val.ToStringOur(NumberMask).Replace('.', DecSeparator));
                    }
                    newFile.WriteLine(":==");
                }
                #endregion
                if (begin_file)
                {
                    // An ObjectID of "0" means the firm code from the database is used in the
                    // header.
                    if (ObjectID == "0")
                    {
                        newFile.WriteLine(@"((//30900:{0}:{1:D4}:1:++", date.ToString(HeaderDateMask), ARM.Program.dbManager.getFirmCode());
                    }
                    else
                    {
                        newFile.WriteLine(@"((//30900:{0}:{1:D4}:1:++", date.ToString(HeaderDateMask), IPMaket.GetKOI8RString(ObjectID));
                    }
                }
                // With the option on, the 3.1 row comes from the feeder whose code is "3.1" rather
                // than from the totals. If no such feeder exists, no 3.1 row is written.
                if (ARM.Config.Instance.V29122018OfMaket30900)
                {
                    bool bHeaderWrote = false;
                    foreach (Common.fiders_GR_info Item in fidersList)
                    {
                        if (Item.CodeInMaket == "3.1")
                        {
                            bHeaderWrote = true;
                            newFile.Write("(3.1):{0}", (Item.val_summ == 0 ? Item.val_summ.ToStringOur(ZeroMask) : Item.val_summ.ToStringOur(NumberMask)).Replace('.', DecSeparator));
                            for (int i = 0; i < 24; i++)
                            {
                                newFile.Write(":{0}", (Item.val[i].val == 0 ? Item.val[i].val.ToStringOur(ZeroMask) : Item.val[i].val.ToStringOur(NumberMask)).Replace('.', DecSeparator));
                            }
                            // The 25th value is added on a switch day, or on any day when
                            // without4950HH is off.
                            if (IsDSTEnd || !without4950HH)
                            {
                                newFile.Write(":{0}", Item.val[24].val.ToStringOur(NumberMask).Replace('.', DecSeparator));
                            }
                        }
                    }
                    if (bHeaderWrote)
                    {
                        newFile.WriteLine(":==");
                    }
                }
                else
                {
                    // Without the option, the 3.1 row is the aggregate of all feeders built above.
                    newFile.Write("(3.1):{0}", (AggrData.val_summ == 0 ? AggrData.val_summ.ToStringOur(ZeroMask) : AggrData.val_summ.ToStringOur(NumberMask)).Replace('.', DecSeparator));
                    for (int i = 0; i < 24; i++)
                    {
                        newFile.Write(":{0}", (AggrData.val[i].val == 0 ? AggrData.val[i].val.ToStringOur(ZeroMask) : AggrData.val[i].val.ToStringOur(NumberMask)).Replace('.', DecSeparator));
                    }
                    if (IsDSTEnd || !without4950HH)
                    {       
                        newFile.Write(":{0}", AggrData.val[24].val.ToStringOur(NumberMask).Replace('.', DecSeparator));
                    }
                    newFile.WriteLine(":==");
                }

                foreach (Common.fiders_GR_info Item in fidersList)
                {
                    // The "3.1" feeder was already written as the total row, so it is not repeated
                    // as a 3.1.N row.
                    if (ARM.Config.Instance.V29122018OfMaket30900)
                    {
                        if (Item.CodeInMaket == "3.1")
                            continue;
                    }
                    // The format puts argument 1 before argument 0. A CodeInMaket of "7_X" writes
                    // "(3.1.N):7:" and then the sum; a code without '_' writes the sum directly.
                    newFile.Write("(3.1.N):{1}{0}", (Item.val_summ == 0 ? Item.val_summ.ToStringOur(ZeroMask) : Item.val_summ.ToStringOur(NumberMask)).Replace('.', DecSeparator),
                                 Item.CodeInMaket.IndexOf("_") >= 0 ? Item.CodeInMaket.Split('_')[0] + ":" : string.Empty);
                    // Counts written slots so that only the first 24 are written in this loop.
                    int jcounter = 0;
                    foreach (Common.Sval sval in Item.val)
                    {
                        // An absent slot is written as zero with ZeroMask, not left empty.
                        if (sval.DataPresent == true)
                            newFile.Write(":{0}", (sval.val == 0 ? sval.val.ToStringOur(ZeroMask) : sval.val.ToStringOur(NumberMask)).Replace('.', DecSeparator));
                        else
                            newFile.Write(":{0}", 0.ToString(ZeroMask).Replace('.', DecSeparator));
                        ++jcounter; if (jcounter > 23)
                            break;
                    }
                    if (IsDSTEnd || !without4950HH)
                    {
                        // The optional 25th slot follows the same rule, with zero written when it
                        // is absent.
                        newFile.Write(":{0}", Item.val[24].DataPresent == true ? Item.val[24].val.ToStringOur(NumberMask).Replace('.', DecSeparator) : 0.ToString(ZeroMask).Replace('.', DecSeparator));
                    }
                    // The trailing object id is the field that DoParsing reads as the row
                    // identifier.
                    newFile.Write(":{0}", ObjectID);
                    newFile.WriteLine(":==");
                }

                // Adds a blank line after the data rows when the task asks for it.
                if (NeedCRAfterData)
                {
                    newFile.WriteLine("");
                }

                if (end_file)
                {
                    // The trailer contains "))", which is what DoParsing uses to stop reading a
                    // block.
                    newFile.WriteLine(@"==))");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Stores parsed data using the Graph processing mode of the shared base routine.
        /// </summary>
        public override Common.SMaketProcessingResult AddToDataBase(int inTaskID, IPMaket.SMaketItem myIMaket)
        {
            return this.AddToDataBaseCommon(inTaskID, myIMaket, IPMaket.DBProcessTypeEnum.Graph);
        }
    }
    #endregion
}
