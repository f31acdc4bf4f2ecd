/*
 * Sends a file that already exists instead of building one. DoDeParsing may first run an external
 * module for the task's object id. It then searches the transport's outbox for files matching a
 * mask built from the task's file mask, keeps the newest by creation time as SpecialFileName and
 * deletes the other matches. DoParsing only returns a clone of this instance, and AddToDataBase
 * returns a default result, so incoming data is not stored.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Common;
using System.IO;
using System.Data.SqlClient;
using ARM;
using ARM.Dispatcher;
using ARM.Properties;

namespace MailServer.Parser
{
    internal class PMaketSending : IPMaket
    {
        public PMaketSending()
        {
        }

        public PMaketSending(MailTaskRecord inTaskRecord)
        {
            HeaderDateMask = inTaskRecord.date_mask;
            NumberMask = inTaskRecord.number_mask;
            DecSeparator = inTaskRecord.decimal_separator;
            ZeroMask = inTaskRecord.zero_value;
            NullMask = inTaskRecord.null_value;
            NeedCRAfterData = inTaskRecord.final_cr;
            NeedLastDot = inTaskRecord.final_colon;
            mCodeCompany = inTaskRecord.objectid;
            DrMask = inTaskRecord.DrMask; // Зависит от типа файла

        }

        public override IPMaket DoParsing(FileStream fin, ref SMaketProcessingResult outDataResult, int inTransport)
        {
            return new IPMaket().Clone(this);
        }

        public override SMaketProcessingResult DoDeParsing(MailTaskRecord Task, DateTime date,
            StreamWriter newFile, ref string SpecialFileName, ref string SpecialEmailSubject)
        {
            SMaketProcessingResult result;
            result = new SMaketProcessingResult();

            SpecialFileName = ""; //имя файла не обязательно, у нас fixed

            var transportItem = Program.dbManager.getTransportRecord(Task.IDTransport);
            // An empty object id skips the external module. The object id's length is also passed
            // to GetDOSMask below.
            if (string.Empty != Task.objectid)
            {
                CExternExecModules.ProcessExternalModule(Task.IDTransport, Task.objectid);
            }

            //Подготовка файла с нужной маской
            var TmpMask = MaskEditF.GetDOSMask(Task.FileMask, Task.objectid.Length);
            WWErrors.ToConsole(2, transportItem.idtransport, CommonResource.logSetMask, TmpMask);
            // An empty mask ends the method with no file name, and the result's ReturnCode stays
            // as constructed rather than DontSend.
            if (string.IsNullOrEmpty(TmpMask))
            {
                WWErrors.ToConsole(1, transportItem.idtransport, CommonResource.errSetMask, Task.TaskName);
                return result;
            }
            // Выбор файла
            var PredefinedFileList =
                Directory.GetFileSystemEntries(
                    Path.IsPathRooted(transportItem.outbox)
                        ? transportItem.outbox
                        : Path.Combine(Application.StartupPath, transportItem.outbox), TmpMask);
            WWErrors.ToConsole(2, transportItem.idtransport, @"string.IsNullOrEmpty(TmpMask) - '{0}, PredefinedFileList - {1}, Length - {2}", string.IsNullOrEmpty(TmpMask), (PredefinedFileList.Length != 0) ? PredefinedFileList[0] : "Not defined", PredefinedFileList.Length);

            // Picks the match with the latest creation time from the outbox; a relative outbox
            // path has been resolved against the startup folder. The test is strictly greater, so
            // on a tie the entry listed first is kept.
            var myCreationTime = DateTime.MinValue;
            foreach (var filename in PredefinedFileList)
            {
                var myFileInfo = new FileInfo(filename);
                if (myFileInfo.CreationTime > myCreationTime)
                {
                    myCreationTime = myFileInfo.CreationTime;
                    SpecialFileName = filename;
                }
            }
            // Every other matching file is deleted, so only the chosen file stays for this mask.
            foreach (var filename in PredefinedFileList)
            {
                if ((SpecialFileName != filename) && (File.Exists(filename)))
                {
                    File.Delete(filename);
                }
            }
            //Если файл не найден - не отправляем
            if (SpecialFileName == "")
            {
                // No matching file leaves SpecialFileName empty, and the task is marked not to be
                // sent.
                result.ReturnCode = eMaketReturnCode.DontSend;
            }
            return result;
        }

        public void DoDeParsingCommon(ArrayList fidersList, DateTime date,
            StreamWriter newFile, bool begin_file, bool end_file, string ObjectID,
            bool wo4950HalfHour)
        {
        }

        //Процедура добавления данных в базу
        public override SMaketProcessingResult AddToDataBase(int inTaskID, SMaketItem myIMaket)
        {
            // The default value is returned, so nothing of this maket type is written to the
            // database.
            return default(SMaketProcessingResult);
        }

    }
}
