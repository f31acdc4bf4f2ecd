/*
 * Writes a semicolon-separated list of meter readings, one row per feeder, taken from the day
 * before the report date. Reading and database loading only log that they are not implemented.
 * DoDeParsing fetches the readings and merges their integrity results. It writes rows through
 * DoDeParsingCommon unless the data is incomplete and the task wants full data only. It also
 * attaches the archive request built from the same list in every successful case.
 */
using System;
using System.IO;
using System.Collections.Generic;
using ARM;
using ARM.UI;
using Properties = ARM.Properties;
using Common;

namespace MailServer.Parser
{
    class PMaketExcel : IPMaket
    {
        #region IMaketInterface Members

        public PMaketExcel()
        {
        }

        public PMaketExcel(MailTaskRecord inTaskRecord)
        {
            HeaderDateMask = inTaskRecord.DateMask;
            NumberMask = inTaskRecord.NumberMask;
            DecSeparator = inTaskRecord.DecimalSeparator;
            ZeroMask = inTaskRecord.ZeroValue;
            NullMask = inTaskRecord.NullValue;
            NeedCRAfterData = inTaskRecord.FinalCR;
            NeedLastDot = inTaskRecord.FinalColon;
            mCodeCompany = inTaskRecord.ObjectId;
        }

        public override IPMaket DoParsing(FileStream fin, ref SMaketProcessingResult outDataResult, int inTransport)
        {
            WWErrors.ToConsole((int)TError.error, inTransport, Properties.CommonResource.errProcessNotImplem, "Билинг КиевОбл-excel");
            return null;
        }

        public override SMaketProcessingResult DoDeParsing(MailTaskRecord Task, DateTime date, StreamWriter newFile, ref string SpecialFileName, ref string SpecialEmailSubject)
        {
            List<fiders_AUTOREAD_info> fidersList;
            SMaketProcessingResult dArrayResult2 = new SMaketProcessingResult(0);
            
            try
            {
                // Readings are requested for the day before the given date.
                fidersList = Program.dbManager.GetFiderDataAUTOREAD(date.AddDays(-1), Task, false);
            }
            catch (Exception e)
            {
                // A load failure logs both a data-retrieval and a creation error and returns a
                // DataError result. It rethrows only when Source is "DB_CONN_LOST".
                WWErrors.ToConsole((int)TError.error, Task.TransportId, Properties.CommonResource.errProcessGetData);
                dArrayResult2.ReturnCode = eMaketReturnCode.DataError;
                WWErrors.ToConsole((int)TError.error, Task.TransportId, Properties.CommonResource.errProcessCreateMaket + " " + e);
                // Если здесь будет сгенерирована ошибка, то это критическая ошибка
                if (e.Source == "DB_CONN_LOST")
                    throw e;
                return dArrayResult2;
            }

            SMaketProcessingResult[] dArrayResult1 = new SMaketProcessingResult[fidersList.Count];
            int i = 0;
            foreach (fiders_AUTOREAD_info fider in fidersList)
            {
                dArrayResult1[i++] = fider.DataIntegrity;
            }

            dArrayResult2 = Program.dbManager.MPRConsolidation(dArrayResult1);
            if (dArrayResult2.ReturnCode != eMaketReturnCode.DataError || !Task.SendFullDataOnly)
            {
                DoDeParsingCommon(fidersList, date, newFile, Task.ObjectId, Task.TransportId);
            }
            dArrayResult2.DataArchiveRequest = Program.dbManager.setArchivDataAutoreadRequest(fidersList,Task);

            return dArrayResult2;
        }

        public void DoDeParsingCommon(List<fiders_AUTOREAD_info> fidersList, DateTime date, StreamWriter newFile, string ObjectID, int inTransport)
        {
            int j = 0;
            int i = 0;
            if (fidersList == null)
            {
                WWErrors.ToConsole((int)TError.error, inTransport, Properties.CommonResource.logNoData);
                return;
            }

            try
            {
                foreach (fiders_AUTOREAD_info fider in fidersList)
                {
                    // Feeders with a negative reading are skipped. Each row is
                    // "idFider;00;01;reading;date;00:00:00;17;serial", with the reading rounded up
                    // (123.2 becomes 124) and the date in the current culture's short form. The
                    // zero test uses the unrounded value, so 0.3 prints as 1 with NumberMask. The
                    // serial is SerialBilNumber when non-empty, else SerialNumber.
                    if (fider.Zn1 >= 0)
                        newFile.WriteLine("{0};00;01;{1};{2};00:00:00;17;{3}", fider.idFider, Math.Ceiling(fider.Zn1).ToStringOur(fider.Zn1 == 0 ? ZeroMask : NumberMask), fider.DT.ToShortDateString(), fider.SerialBilNumber.Length > 0 ? fider.SerialBilNumber : fider.SerialNumber);



                    if (fider.Zn1 >= 0)
                        ++j;
                    ++i;
                }

                // NeedCRAfterData adds an empty line after the rows.
                if (NeedCRAfterData)
                    newFile.WriteLine("");
            }
            catch (Exception)
            {
                throw new Exception();
            }

        }

        public override SMaketProcessingResult AddToDataBase(int inTaskID, SMaketItem myIMaket)
        {
            // Loading this format is not supported, so the call logs and returns an empty result.
            WWErrors.ToConsole((int)TError.error, Program.dbManager.GetTransportByTaskId(inTaskID), Properties.CommonResource.errProcessNotImplem, "Билинг КиевОбл-excel");
            return new SMaketProcessingResult(0);
        }

        #endregion
    }
}
