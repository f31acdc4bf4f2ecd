/*
 * Writes the EVREVIK report: an optional header date followed by one line per feeder with its code
 * and total value. Reading and database loading only log that they are not implemented.
 * DoDeParsing loads feeder data and merges their integrity results. It writes the report unless
 * the data is incomplete and the task asks for full data only, then sets the archive request in
 * either case.
 */
using System;
using System.IO;
using System.Collections.Generic;
using ARM;
using Properties = ARM.Properties;
using Common;

namespace MailServer.Parser
{
	/// <summary>
	/// Summary description for PMaketEVREVIK.
	/// </summary>
	class PMaketEVREVIK : IPMaket
	{
		#region IMaketInterface Members

		public PMaketEVREVIK()
		{
		}

		public PMaketEVREVIK(MailTaskRecord inTaskRecord)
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
			// The not-implemented parse logs an error but returns this rather than null, so
			// callers get a non-null result.
			WWErrors.ToConsole((int)TError.error, inTransport, Properties.CommonResource.errProcessNotImplem, "EVREVIK");
			return this;
		}

		public override SMaketProcessingResult DoDeParsing(MailTaskRecord Task, DateTime date, StreamWriter newFile, ref string SpecialFileName, ref string SpecialEmailSubject)
		{
			List<fiders_GR_info> fidersList;
			SMaketProcessingResult[] dArrayResult1;
			int i;

			try
			{
				// A load failure returns a DataError result unless the exception Source is
				// "DB_CONN_LOST", which is rethrown.
				fidersList = Program.dbManager.GetFiderDataGR(Task, date, true, false, 60);
			}
			catch (Exception e)
			{
				SMaketProcessingResult MPR = new SMaketProcessingResult(0); // не важно что указывать создаем только для возврата кода
				MPR.ReturnCode = eMaketReturnCode.DataError;
				WWErrors.ToConsole((int)TError.error, Task.TransportId, Properties.CommonResource.errProcessCreateMaket + " " + e);
				// Если здесь будет сгенерирована ошибка, то это критическая ошибка
				if (e.Source == "DB_CONN_LOST")
					throw e;
				return MPR;
			}
			

			dArrayResult1 = new SMaketProcessingResult[fidersList.Count];
			i = 0;
			foreach (fiders_GR_info fider in fidersList)
			{
				dArrayResult1[i++] = fider.DataIntegrity;
			}

			SMaketProcessingResult tmpSMPR = Program.dbManager.MPRConsolidation(dArrayResult1);

			if (tmpSMPR.ReturnCode != eMaketReturnCode.DataError || !Task.SendFullDataOnly)
			{
				DoDeParsingCommon(fidersList, date, newFile, true, true, Task.ObjectId, Task.TransportId);
			}
			// The archive request is built from the loaded list even when the file was not
			// written.
			tmpSMPR.DataArchiveRequest = Program.dbManager.setArchivDataGPRequest(fidersList,Task,25);
		
			return tmpSMPR;

		}

		public void DoDeParsingCommon(List<fiders_GR_info> fidersList, DateTime date, StreamWriter newFile, bool begin_file, bool end_file, string ObjectID,int inTransport)
		{
			if (fidersList == null)
			{
				WWErrors.ToConsole((int)TError.error, inTransport, Properties.CommonResource.logNoData);
				return;
			}
			try
			{
				// No line break follows the date. Each feeder line below starts with one, so
				// header and rows sit on separate lines, and the last row ends without a break
				// unless NeedCRAfterData is set.
				if (begin_file)
					newFile.Write("{0}", date.ToString(HeaderDateMask));
				foreach (fiders_GR_info tmpGR in fidersList)
				{
					newFile.WriteLine("");

					// Code and total are separated by three spaces, and a zero total uses
					// ZeroMask.
					newFile.Write("{0}   {1}", tmpGR.CodeInMaket, tmpGR.val_summ.ToStringOur(tmpGR.val_summ == 0 ? ZeroMask : NumberMask).Replace('.', DecSeparator));
				}
				if (NeedCRAfterData)
					newFile.WriteLine("");
			}
			catch (Exception)
			{
				throw new System.Exception();
			}
		}

		public override SMaketProcessingResult AddToDataBase(int inTaskID, SMaketItem myIMaket)
		{
			// Loading this format is not supported, so the call logs and returns an empty result.
			WWErrors.ToConsole((int)TError.error, Program.dbManager.GetTransportByTaskId(inTaskID), Properties.CommonResource.errProcessNotImplem, "EVREVIK");
			return new SMaketProcessingResult(0);
		}

		#endregion
	}
}
