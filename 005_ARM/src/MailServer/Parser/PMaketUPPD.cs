/*
 * Writes the UPPD text layout from per-feeder data that the database manager returns for a task
 * and date. The task-record constructor copies the task's masks, decimal separator and trailing
 * colon and line-break flags into fields that DoDeParsingCommon reads when it formats values.
 * DoDeParsing fetches the rows, then looks at the task's manual step. In the data-asking step it
 * saves the rows and returns a result that says not to send. Otherwise it merges each row's
 * integrity result and passes the rows to DoDeParsingCommon to write the file. AddToDataBase hands
 * the stored item to AddToDataBaseCommon, and DoParsing only logs an error.
 */
using System;
using System.Collections;
using System.IO;
using ARM;
using Common;

namespace MailServer.Parser
{
    internal class PMaketUPPD : IPMaket
    {
        public PMaketUPPD()
        {
        }

        /// <summary>
        /// Copies the task's formatting settings into the fields used when writing, and puts the
        /// task's ObjectId into mCodeCompany.
        /// </summary>
        public PMaketUPPD(MailTaskRecord inTaskRecord)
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
            IntPeriod = 48;
        }

        /// <summary>
        /// Reading this layout is not supported here: it logs an error resource for the given
        /// transport and returns null, so callers get no parsed maket.
        /// </summary>
        public override IPMaket DoParsing(FileStream fin, ref SMaketProcessingResult outDataResult, int inTransport)
        {
            WWErrors.ToConsole(1, inTransport, ARM.Properties.CommonResource.errProcessNotImplem, "Билинг ZaltaVo-excel");
            return null;
        }

        public override SMaketProcessingResult DoDeParsing(MailTaskRecord Task, DateTime date, StreamWriter newFile,
            ref string SpecialFileName, ref string SpecialEmailSubject)
        {
            ArrayList ToDeParsing;
            try
            {
                // The 25 passed here equals the number of value/status pairs written per feeder in
                // DoDeParsingCommon.
                ToDeParsing = Program.dbManager.GetFiderDataGR_UPPDByTask(Task, date, 25);

                // Any step other than the two cases falls through to generation, the same as
                // UPPD_DATA_SENDING.
                switch (Task.UPPDManualStep)
                {
                    case UPPDManualStep.UPPD_DATA_ASKING:
                        // In the data-asking step the rows are only stored. Nothing is written to
                        // newFile, and DontSend tells the caller to skip sending.
                        Program.dbManager.SaveUPPDManualData(ToDeParsing);
                        WWErrors.ToConsole(1, Task.TransportId, ARM.Properties.CommonResource.logProcessWriteArc);
                        return new SMaketProcessingResult(0)
                            {ReturnCode = eMaketReturnCode.DontSend}; //Не надо ничего отправлять

                    case UPPDManualStep.UPPD_DATA_SENDING:
                        break; //Источник был ручным, а теперь надо генерировать и отправлять
                }
            }
            catch (Exception ex)
            {
                var mpr = new SMaketProcessingResult(0);
                mpr.ReturnCode = eMaketReturnCode.DataError;
                WWErrors.ToConsole(1, Task.TransportId, ARM.Properties.CommonResource.errProcessCreateMaket + " " + ex);
                // A lost database connection is rethrown to the caller. Every other failure
                // becomes a DataError result with nothing written.
                if (ex.Source == "DB_CONN_LOST")
                    throw ex;
                return mpr;
            }

            //Конвертировать ArrayList в массив SMaketProcessingResult
            var mprs = new SMaketProcessingResult[ToDeParsing.Count];
            var i = 0;
            foreach (fiders_GR_UPPD_info tdp in ToDeParsing)
            {
                // Collects each row's DataIntegrity so MPRConsolidation can merge them into one
                // overall result for the task.
                mprs[i++] = tdp.DataIntegrity;
            }
            var DI = Program.dbManager.MPRConsolidation(mprs);

            // The file is skipped only when the merged result is DataError and the task sends full
            // data only. A DataError task with SendFullDataOnly false is still written. DI is
            // returned in both cases.
            if (DI.ReturnCode != eMaketReturnCode.DataError || !Task.SendFullDataOnly)
                DoDeParsingCommon(ToDeParsing, date, newFile, true, true, Task.ObjectId, Task.Without4950HH,
                    Task.TransportId);

            return DI;
        }

        /// <summary>
        /// Создание Макета "Графики"
        /// </summary>
        /// <param name="fidersList">Список фидеров для Макета</param>
        /// <param name="date">Дата</param>
        /// <param name="newFile">Файл для записи</param>
        /// <param name="begin_file">Добавлять строку текста в начало</param>
        /// <param name="end_file">Добваить строку текста в конец</param>
        /// <param name="ObjectID">Идентификатор Организации</param>
        public void DoDeParsingCommon(ArrayList fidersList, DateTime date, StreamWriter newFile, bool begin_file,
            bool end_file, string ObjectID, bool wo4950HalfHour, int inTransport)
        {
            // A null list logs "no data" and writes nothing, not even the header line.
            if (fidersList == null)
            {
                WWErrors.ToConsole(1, inTransport, ARM.Properties.CommonResource.logNoData);
                return;
            }

            try
            {
                //Начало файла
                if (begin_file)
                {
                    // For ObjectID "0" the header carries the database manager's ContractId
                    // instead of the KOI8-R form of the object id.
                    if (ObjectID == "0")
                        newFile.WriteLine("((//UPPD:{0}:{1}:++", date.ToString(HeaderDateMask),
                            Program.dbManager.ContractId);
                    else
                        newFile.WriteLine("((//UPPD:{0}:{1}:++", date.ToString(HeaderDateMask),
                            GetKOI8RString(ObjectID));
                }

                int count = 0;
                foreach (fiders_GR_UPPD_info fid_data in fidersList)
                {
                    // Each feeder line starts with the channel padded to three digits and then its
                    // sum. For example, channel 7 gives "(007):". A zero uses ZeroMask, any other
                    // value uses NumberMask, and '.' becomes DecSeparator.
                    newFile.Write("({0:D3}):{1}",
                        fid_data.Channel,
                        fid_data.summ_val.ToStringOur(fid_data.summ_val == 0 ? ZeroMask : NumberMask)
                            .Replace('.', DecSeparator));

                    // Writes 25 ":value_status" pairs from indices 0 to 24 of val and rcs, so both
                    // arrays need at least 25 items.
                    for (int i = 0; i < 25; i++)
                    {
                        newFile.Write(":{0}_{1}",
                            fid_data.val[i].ToStringOur(fid_data.val[i] == 0 ? ZeroMask : NumberMask)
                                .Replace('.', DecSeparator),
                            fid_data.rcs[i]);
                    }

                    count++;
                    if (NeedLastDot)
                        newFile.Write(":");
                    // Puts a line break only between feeders, so the last feeder line ends without
                    // one unless NeedCRAfterData adds it.
                    if (count < fidersList.Count)
                        newFile.WriteLine("");
                }

                if (NeedCRAfterData)
                    newFile.WriteLine("");
                if (end_file)
                    newFile.WriteLine("==))");
            }
            catch (Exception)
            {
                // Any failure while writing reaches the caller as a new plain Exception, with the
                // original exception not attached.
                throw new Exception();
            }
        }

        public override SMaketProcessingResult AddToDataBase(int taskId, SMaketItem maketItem)
        {
            // Stores the item with the Graph process type.
            return AddToDataBaseCommon(taskId, maketItem, DBProcessTypeEnum.Graph);
        }
    }
}
