/*
 * Converts between the 30917 text layout of half-hourly values and the program's feeder data. The
 * T variant, chosen by MaketId 2, differs only in how the writer formats row codes and suffixes.
 * DoParsing expects the header on the first line and checks its type, date and object id. It reads
 * each row into MaketData with a code, a parameter digit and up to 48 or 50 values, then
 * consolidates per-row integrity results into outDataResult. DoDeParsing loads feeder data,
 * optionally saves or restores manually entered data, and passes the list to DoDeParsingCommon to
 * write one row per feeder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ARM;

namespace MailServer.Parser
{
    /// <summary>
    /// Parser for the 30917 layout and its T variant, built on the IPMaket base.
    /// </summary>
    internal class PMaket30917 : IPMaket
    {
        #region Public methods

        public PMaket30917()
        {
        }

        /// <summary>
        /// Copies the format settings from the task. MaketId 2 selects the T variant, and IntPeriod
        /// is 48 half-hour slots.
        /// </summary>
        public PMaket30917(Common.MailTaskRecord inTaskRecord)
        {
            HeaderDateMask = inTaskRecord.DateMask;
            NumberMask = inTaskRecord.NumberMask;
            DecSeparator = inTaskRecord.DecimalSeparator;
            ZeroMask = inTaskRecord.ZeroValue;
            NullMask = inTaskRecord.NullValue;
            NeedCRAfterData = inTaskRecord.FinalCR;
            NeedLastDot = inTaskRecord.FinalColon;
            is30917T = inTaskRecord.MaketId == 2;
            mCodeCompany = inTaskRecord.ObjectId;
            DrMask = inTaskRecord.DrMask;
            IntPeriod = 48;
        }

        /// <summary>
        /// Used both as the expected slot count in the integrity check and as the cutoff for the
        /// optional slots 49 and 50 in the writer.
        /// </summary>
        private readonly int IntegrationPeriod = 48;
        private readonly bool is30917T;

        public bool Is30917T
        {
            get { return is30917T; }
        }

        #endregion

        #region Parsing

        /// <summary>
        /// Unlike the 30900 parser, this one reads only the first line as the header and returns
        /// null, rather than scanning on, when the header is rejected.
        /// </summary>
        public override IPMaket DoParsing(FileStream fin, ref Common.SMaketProcessingResult outDataResult, int inTransport)
        {
            // Reads the file as KOI8-R; the reader falls back to the default encoding only if no
            // encoding object is obtained.
            System.Text.Encoding enc = System.Text.Encoding.GetEncoding("KOI8-R");
            System.IO.StreamReader txtReader = enc != null ? new System.IO.StreamReader(fin, enc) : new System.IO.StreamReader(fin);
            // читаем заголовок маркета
            string textStr;
            try
            {
                textStr = txtReader.ReadLine();
            }
            catch (System.IO.IOException) { throw new System.IO.IOException(); }
            catch (OutOfMemoryException) { throw new OutOfMemoryException(); }
            catch (Exception) { throw new Exception(); }

            string[] fLine;
            try
            {
                // A header written by DoDeParsingCommon, "((//30917:date:code:++", loses its first
                // four characters and its last three, leaving "30917:date:code". Splitting that
                // gives type, date and object id.
                textStr = textStr.Substring(4, textStr.Length - 7);
                fLine = textStr.Split(':');
            }
            catch (ArgumentException) { throw new ArgumentException(); }
            catch (Exception) { throw new Exception(); }

            try
            {
                // проверка типа маркета
                if (Convert.ToInt32(fLine[0]) != 30917)
                {
                    Common.WWErrors.ToConsole(1, inTransport, ARM.Properties.CommonResource.errProcessMaket, "30917", fLine[0]);
                    return null;
                }
            }
            catch (Exception e)
            {
                Common.WWErrors.ToConsole(1, inTransport, ARM.Properties.CommonResource.errProcessBody + " " + e);
                return null;
            }

            try
            {
                // The date is parsed with the invariant culture, so month names and separators do
                // not depend on the machine's locale.
                mDate = DateTime.ParseExact(fLine[1], HeaderDateMask, System.Globalization.CultureInfo.InvariantCulture);

                // A date in the future is logged and moved back one year.
                if (mDate > DateTime.Now)
                {
                    Common.WWErrors.ToConsole(1, inTransport, ARM.Properties.CommonResource.errProcessDate, mDate);
                    Common.WWErrors.ToConsole(1, inTransport, ARM.Properties.CommonResource.logProcessChangeDate, mDate.AddYears(-1));
                    mDate = mDate.AddYears(-1);
                }

                // Sets the layout type to the T variant or the plain one according to the task's
                // MaketId.
                maket = Is30917T ? Common.MaketTypes.Maket_30917T : Common.MaketTypes.Maket_30917;
            }
            catch (Exception ex)
            {
                Common.WWErrors.ToConsole(1, inTransport, ARM.Properties.CommonResource.errProcessDate1 + ex.Message);
                Common.WWErrors.ToConsole(3, inTransport, "fLine[1] = " + fLine[1] + " HeaderDateMask = " + HeaderDateMask);
                return null;
            }
            int dayPeriod;
            // On a winter-to-summer switch day, 50 slots are allowed instead of 48.
            if (ARM.UI.DayLightSavingTime.GetDayLightSavingTime(mDate, ARM.Config.Instance.IsUseDaylightSavingTime) == ARM.UI.EDayLightSavingType.WinterToSummer)
            {
                dayPeriod = IntegrationPeriod + 2;
            }
            else
            {
                dayPeriod = IntegrationPeriod;
            }
            // A mismatched object id is logged and ends parsing with null.
            if (!ObjectIDCheck(mCodeCompany, fLine[2]))
            {
                Common.WWErrors.ToConsole(1, inTransport, ARM.Properties.CommonResource.errProcessID, mCodeCompany, fLine[2]);
                return null;
            }

            ParamList = new System.Collections.ArrayList();

            //Парсинг данных маркета
            try
            {
                while ((textStr = txtReader.ReadLine()) != null)  // Читаем строки данных из файла
                {
                    // Blank lines are skipped, and a line containing "==)" ends the data.
                    if (textStr.Length == 0) { continue; }

                    // проверка на конец данных в маркете
                    if (textStr.IndexOf("==)") >= 0) { break; }

                    MaketData mData = new MaketData();

                    // Разделяем строку с данными по ")"
                    int tmpInt = textStr.IndexOf(')');

                    // Код ведомости
                    mData.mCodeFider = textStr.Substring(1, tmpInt - 2);
                    // The last character before ')' is the parameter digit, and the characters
                    // before it form the code. For "(0011):..." the ')' is at index 5, so the code
                    // is "001" and the parameter is 1.
                    mData.mCodeParam = Convert.ToInt32(textStr.Substring(tmpInt - 1, 1));

                    // Строка данных
                    textStr = textStr.Substring(tmpInt + 2, textStr.Length - (tmpInt + 2));
                    // DataLine[0] is the row total; it is not read or checked here.
                    string[] DataLine = textStr.Split(':');

                    // заполняем данными код маркета
                    mData.mParam = new IPMaket.AcceptibleValues[dayPeriod];
                    // Field i fills slot i-1, up to dayPeriod slots; a field starting with '='
                    // ends the row.
                    for (int i = 1; i < DataLine.Length && i < dayPeriod + 1; i++)
                    {
                        if (DataLine[i] == "")
                        { mData.mParam[i - 1].IsDataPresent = false; }
                        else
                        {
                            if (DataLine[i][0] == '=') { break; }
                            mData.mParam[i - 1].Val = IPMaket.ValParsing(DataLine[i], DecSeparator, ref mData.mParam[i - 1].IsDataPresent);
                        }
                    }

                    // Marks the remaining slots as absent when the row has fewer fields than
                    // dayPeriod.
                    for (int i = DataLine.Length; i < dayPeriod; i++)
                    { mData.mParam[i].IsDataPresent = false; }

                    ParamList.Add(mData);

                }
            }
            catch (OverflowException) { throw new OverflowException(); }
            catch (ArgumentException) { throw new ArgumentException(); }
            catch (FormatException) { throw new FormatException(); }
            catch (Exception e) { throw new Exception(e.Message); }

            // Создание структуры для хранения кодов информации
            Common.SMaketProcessingResult[] tmpDataResultList = new Common.SMaketProcessingResult[ParamList.Count];
            int j = 0;

            // Integrity is judged by how many slots actually hold data, against 48 for the day.
            foreach (MaketData Item in ParamList)
            {
                int tmpSize = 0;
                for (int i = 0; i < Item.mParam.Length; i++)
                {
                    if (Item.mParam[i].IsDataPresent) tmpSize++;
                }
                tmpDataResultList[j++] = ARM.Program.dbManager.DataIntegrutyCheck(IntegrationPeriod, tmpSize, mDate);
            }

            outDataResult = ARM.Program.dbManager.MPRConsolidation(tmpDataResultList);


            // The caller receives whatever Clone returns when given this parser; null results
            // above mean the file was rejected.
            return new PMaket30917().Clone(this);
        }

        /// <summary>
        /// Builds one 30917 file for the task's day. Depending on the task's manual step, it may
        /// instead only save data or first restore saved data.
        /// </summary>
        public override Common.SMaketProcessingResult DoDeParsing(Common.MailTaskRecord Task, DateTime date, System.IO.StreamWriter newFile, ref string SpecialFileName, ref string SpecialEmailSubject)
        {
            List<Common.fiders_GR_info> fidersList;
            try
            {
                fidersList = ARM.Program.dbManager.GetFiderDataGR(Task, date, true, true, 30);

                // The UPPD_DATA_ASKING step stores the loaded data and returns DontSend without
                // writing anything. The UPPD_DATA_SENDING step replaces the loaded list with the
                // restored manual data before writing.
                switch (Task.UPPDManualStep)
                {
                    case Common.UPPDManualStep.UPPD_DATA_ASKING:
                        ARM.Program.dbManager.SaveManualData(fidersList, 50, 47);
                        Common.WWErrors.ToConsole(1, Task.TransportId, ARM.Properties.CommonResource.logProcessWriteArc);
                        return new Common.SMaketProcessingResult() { ReturnCode = Common.eMaketReturnCode.DontSend };
                    case Common.UPPDManualStep.UPPD_DATA_SENDING:
                        Common.fiders_GR_info[] restoredFiders = new Common.fiders_GR_info[fidersList.Count];
                        // The loaded rows are copied out before the list is cleared, so
                        // RestoreManualData receives them and refills fidersList.
                        fidersList.CopyTo(restoredFiders);
                        fidersList.Clear();
                        ARM.Program.dbManager.RestoreManualData(restoredFiders, ref fidersList);
                        Common.WWErrors.ToConsole(1, Task.TransportId, ARM.Properties.CommonResource.logProcessWriteArc1);
                        break;
                }

            }
            catch (Exception ex)
            {
                Common.SMaketProcessingResult ret = new Common.SMaketProcessingResult();
                ret.ReturnCode = Common.eMaketReturnCode.DataError;

                Common.WWErrors.ToConsole(1, Task.TransportId, ARM.Properties.CommonResource.errProcessCreateMaket + " " + ex);

                // A lost database connection (Source "DB_CONN_LOST") is rethrown; any other load
                // error becomes a DataError result.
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
                DoDeParsingCommon(fidersList, date, newFile, true, true, Task.ObjectId, Task.Without4950HH, Task.TransportId);

            // The archive request is built with 50 as its size argument, matching the maximum
            // half-hour slots.
            tmpDataResult.DataArchiveRequest = ARM.Program.dbManager.setArchivDataGPRequest(fidersList, Task, 50);
            return tmpDataResult;
        }

        /// <summary>
        /// begin_file and end_file control the header and the trailer. wo4950HalfHour drops empty
        /// slots 49 and 50 except on a winter-to-summer switch day.
        /// </summary>
        public void DoDeParsingCommon(List<Common.fiders_GR_info> fidersList, DateTime date, StreamWriter newFile,
                                         bool begin_file, bool end_file, string ObjectID, bool wo4950HalfHour, int inTransport)
        {
            // With a null list nothing is written, not even the header.
            if (fidersList == null)
            {
                Common.WWErrors.ToConsole(1, inTransport, ARM.Properties.CommonResource.logNoData);
                return;
            }

            try
            {
                if (begin_file)
                {
                    if (ObjectID == "0")
                    {
                        // An ObjectID of "0" means the firm code is used. This header has no ":1"
                        // field, unlike the 30900 header.
                        newFile.WriteLine(@"((//30917:{0}:{1}:++", date.ToString(HeaderDateMask), ARM.Program.dbManager.getFirmCode());
                    }
                    else
                    {
                        newFile.WriteLine(@"((//30917:{0}:{1}:++", date.ToString(HeaderDateMask), IPMaket.GetKOI8RString(ObjectID));
                    }
                }
                int n = 0;
                foreach (Common.fiders_GR_info Item in fidersList)
                {
                    // Calculated feeders are written only when their dr is 1, and then without a
                    // dr suffix.
                    if (Item.FiderType == ARM.MainVar.FiderAccTypes.Calculated && Item.dr != 1)
                        continue;
                    // A non-zero dr is appended directly after the row code inside the
                    // parentheses.
                    var DR = Item.dr == 0 ? string.Empty : Item.dr.ToString();
                    if (Item.FiderType == ARM.MainVar.FiderAccTypes.Calculated) DR = string.Empty;
                    // The plain variant formats the code with D3; the T variant writes it as is
                    // and adds ":(01)" at the end of the row.
                    if (!Is30917T)
                    {
                        newFile.Write("({0:D3}{1}):{2}", Item.CodeInMaket, DR,
                                (Item.val_summ == 0 ? Item.val_summ.ToStringOur(ZeroMask) : Item.val_summ.ToStringOur(NumberMask)).Replace('.', DecSeparator));
                    }
                    else
                    {
                        newFile.Write("({0}{1}):{2}", Item.CodeInMaket, DR,
                                (Item.val_summ == 0 ? Item.val_summ.ToStringOur(ZeroMask) : Item.val_summ.ToStringOur(NumberMask)).Replace('.', DecSeparator));
                    }
                    // i is the 1-based slot number, used to recognise slots 49 and 50.
                    int i = 1;
                    foreach (Common.Sval sval in Item.val)
                    {
                        // A present value is always written. An absent one is written as NullMask
                        // unless wo4950HalfHour is set, the slot is above 48, and the day is not a
                        // winter-to-summer switch. For example, an empty slot 49 on an ordinary
                        // day with the flag set is left out, so the row ends after 48 values.
                        if (sval.DataPresent == true)
                            newFile.Write(":{0}", (sval.val == 0 ? sval.val.ToStringOur(ZeroMask) : sval.val.ToStringOur(NumberMask)).Replace('.', DecSeparator));
                        else if (!wo4950HalfHour || (i <= IntegrationPeriod) || (ARM.UI.DayLightSavingTime.GetDayLightSavingTime(date, ARM.Config.Instance.IsUseDaylightSavingTime) == ARM.UI.EDayLightSavingType.WinterToSummer))
                            newFile.Write(":{0}", NullMask);
                        i++;
                    }

                    // n counts the rows written, so the line break can be left out after the last
                    // one.
                    n++;

                    // Adds a trailing colon to each row when the task asks for it.
                    if (NeedLastDot)
                        newFile.Write(":");

                    if (Is30917T)
                        newFile.Write(":(01)");

                    // Rows are separated by line breaks, but the last row is not ended here.
                    // Without NeedCRAfterData, the "==))" trailer goes on the same line as the
                    // last row.
                    if (n < fidersList.Count)
                        newFile.WriteLine("");
                }
                // Adds a blank line after the data rows when the task asks for it.
                if (NeedCRAfterData)
                {
                    newFile.WriteLine("");
                }

                // Writes the "==))" trailer only when this call is meant to close the file.
                if (end_file)
                {
                    newFile.WriteLine(@"==))");
                }
            }
            catch (Exception) { throw; }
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
