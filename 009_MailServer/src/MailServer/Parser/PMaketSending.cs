namespace MailServer.Parser
{
    using Common;
    using System;
    using IO = System.IO;
    using System.Collections;
    using static MailServerLib.Common;

    /// <summary>
    /// Класс содержит методы для реализации функциональности по исходящей почте.
    /// </summary>
    internal class PMaketSending : IPMaket
  {

    public PMaketSending ()
    {
    }

    /// <summary>
    /// Запись в очередь заданий на отправку по e-mail
    /// </summary>
    /// <param name="inTaskRecord">запись в информационный список для МП</param>
    public PMaketSending (Common.MailTaskRecord inTaskRecord)
    {
      this.HeaderDateMask = inTaskRecord.DateMask;
      this.NumberMask = inTaskRecord.NumberMask;
      this.DecSeparator = inTaskRecord.DecimalSeparator;
      this.ZeroMask = inTaskRecord.ZeroValue;
      this.NullMask = inTaskRecord.NullValue;
      this.NeedCRAfterData = inTaskRecord.FinalCR;
      this.NeedLastDot = inTaskRecord.FinalColon;
      this.mCodeCompany = inTaskRecord.ObjectId;
      this.DrMask = inTaskRecord.DrMask;
    }


    #region IPMaket Members

    /// <summary>
    /// Специального парсинга для исходящих писем не предусмотрено.
    /// Для интерфейсного метода сдклано заглушка.
    /// </summary>
    /// <param name="fin">входной поток</param>
    /// <param name="outDataResult">файловые остатки и обработанное последнее имя файла</param>
    /// <param name="inTransport">транспорт</param>
    /// <returns>новым значением становится ссылка на саму себя</returns>		
    public override IPMaket DoParsing (IO.FileStream fin, ref Common.SMaketProcessingResult outDataResult, int inTransport)
    {
      // Parsing returns a clone of this instance rather than the instance itself.
      IPMaket newMP = new IPMaket ().Clone (this);
      return newMP;
    }

    /// <summary>
    /// Поиск файла аттачмента для отправки по e-mail по маске задания
    /// и удаление прочих найденных файлов.
    /// </summary>
    /// <param name="Task">Задание на отправку</param>
    /// <param name="date">Точка времени исполнения задания</param>
    /// <param name="newFile">Выходной поток</param>
    /// <param name="SpecialFileName">Имя найденного файла</param>
    /// <param name="SpecialEmailSubject">Тема письма</param>
    /// <returns>Признак выполнения операции</returns>
    public override Common.SMaketProcessingResult DoDeParsing (Common.MailTaskRecord Task, DateTime date, System.IO.StreamWriter newFile,
      ref string SpecialFileName, ref string SpecialEmailSubject)
    {
      var retn = new Common.SMaketProcessingResult ();
      // The ref output is cleared first so a value from a previous call is never reported when the
      // mask is empty or nothing matches.
      SpecialFileName = "";

      // получение записи по транспорту из таблицы
      Common.STransportInfo stran = ARM.Program.dbManager.GetTransportRecord (Task.TransportId);
      // если указан код объекта, тогда запуск внешнего модуля

      if (String.Empty != Task.ObjectId)
      {
        // The external module runs before the directory listing, so files it writes to the outbox
        // are picked up by this search.
        ARM.Dispatcher.CExternExecModules.ProcessExternalModule (Task.TransportId, Task.ObjectId);
      }

      // генераци маски, как задания на поиск файла в точке выдачи
      var TmpMask = ARM.MaskEditF.GetSearchMask (Task.FileMask, Task.ObjectId.Length);
      // сообщение в консоль
      Common.WWErrors.ToConsole (WorkLevel.screen, stran.TransportId, ARM.Properties.CommonResource.logSetMask, TmpMask);

      // маска не сформирована
      if (string.IsNullOrEmpty (TmpMask))
      {
        Common.WWErrors.ToConsole (WorkLevel.error, stran.TransportId, ARM.Properties.CommonResource.errSetMask, Task.TaskName);
        // Returns a default result without the DontSend code, so this case differs from the case
        // of an empty match list.
        return retn;
      }

      // Get the list of files
      string[] PredefinedFileList = System.IO.Directory.GetFileSystemEntries (System.IO.Path.IsPathRooted (stran.OutboxPath) ? stran.OutboxPath : System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, stran.OutboxPath), TmpMask);

      Common.WWErrors.ToConsole (WorkLevel.screen, stran.TransportId, "string.IsNullOrEmpty(TmpMask) - '{0}, PredefinedFileList - {1}, Length - {2}"
                      , string.IsNullOrEmpty (TmpMask), PredefinedFileList.Length != 0 ? PredefinedFileList [0] : "Not defined", PredefinedFileList.Length);

      // MinValue lets the first file always win. With two matches created at 10:00 and 10:05, the
      // 10:05 file becomes the attachment. On equal creation times the earlier entry in the
      // listing is kept.
      DateTime xDtaCreate = DateTime.MinValue;
      // lets take latest file for message
      foreach (var element in PredefinedFileList)
      {
        IO.FileInfo fileinfo = new IO.FileInfo (element);

        if (fileinfo.CreationTime > xDtaCreate)
        {
          xDtaCreate = fileinfo.CreationTime;
          SpecialFileName = element;
        }
      }
      // Format 11 keeps every matching file; all other formats delete every match except the
      // newest, so only one attachment remains in the outbox.
      if (Task.MaketId != 11)
      {
        foreach (var element in PredefinedFileList)
        {
          // The Exists check lets the loop go on when a file vanished after the listing was taken,
          // since File.Delete is only reached for files still present.
          if (SpecialFileName != element && System.IO.File.Exists (element))
          {
            System.IO.File.Delete (element);
          }
        }
      }
      // SpecialFileName was reset to empty at the start, so it stays empty only when no entry
      // matched the mask.
      if (SpecialFileName == "")
        retn.ReturnCode = eMaketReturnCode.DontSend;
      return retn;
    }

    public void DoDeParsingCommon (ArrayList fidersList, DateTime date, IO.StreamWriter newFile,
      bool begin_file, bool end_file, string ObjectID, bool wo4950HalfHour)
    {
    }
    public override Common.SMaketProcessingResult AddToDataBase (int taskId, IPMaket.SMaketItem maketItem)
    {
      return new Common.SMaketProcessingResult ();
    }
    #endregion
  }
}
