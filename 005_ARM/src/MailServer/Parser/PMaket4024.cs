/*
 * Reads and writes the 4024 text format of per-feeder half-hourly values. DoParsing checks a
 * file's header (type, date, object ID) and reads each data row into MaketData entries in
 * ParamList, halving every value. It then reports each row's completeness through one combined
 * result. DoDeParsing loads feeder data from the database, combines its integrity flags and has
 * DoDeParsingCommon write the header, rows and end marker. The writer doubles each value, the
 * reverse of the reader's halving. All format settings come from the task record given to the
 * constructor.
 */
using System;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using ARM;
using Properties = ARM.Properties;
using Common;

namespace MailServer.Parser
{
	/// <summary>
	/// Summary description for PMaket4024.
	/// </summary>
	class PMaket4024 : IPMaket
	{
		#region IMaketInterface Members

		public PMaket4024()
		{
		}

		/// <summary>
		/// Copies the task's date, number, zero and null masks, decimal separator and
		/// trailing-character flags; IntPeriod of 48 sets the length of each row's value array and
		/// bounds both parsing and the integrity check.
		/// </summary>
		public PMaket4024(MailTaskRecord inTaskRecord)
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
		/// Returns this object with outDataResult filled, or null when the type code or object ID
		/// does not match or the type code cannot be read; read and split failures are rethrown as
		/// new exceptions of the same kind.
		/// </summary>
		public override IPMaket DoParsing(FileStream fin, ref SMaketProcessingResult outDataResult, int inTransport)
		{
			StreamReader sr = new StreamReader(fin);
			String tmp;

			try
			{
				tmp = sr.ReadLine();
			}
			catch (IOException)
			{
				throw new IOException();
			}
			catch (OutOfMemoryException)
			{
				throw new OutOfMemoryException();
			}
			catch (Exception)
			{
				throw new Exception();
			}

			String[] TmpArray;
			try
			{
				tmp = tmp.Trim();
				// Drops the first four and last two characters, so a header written as
				// "((//4024:date:id++" becomes "4024:date:id" and splits into type, date and ID.
				tmp = tmp.Substring(4, tmp.Length - 6);
				TmpArray = tmp.Split(':');
			}
			catch (ArgumentException)
			{
				throw new ArgumentException();
			}
			catch (Exception)
			{
				throw new Exception();
			}

			try
			{		
				if (Int32.Parse(TmpArray[0]) != (int)MaketTypes.Maket_4024)
				{
					WWErrors.ToConsole((int)TError.error, inTransport, Properties.CommonResource.errProcessMaket, "4024", TmpArray[0]);
					return null;
				}
			}
			catch (Exception e)
			{
				WWErrors.ToConsole((int)TError.error, inTransport, Properties.CommonResource.errProcessBody + " " + e);
				return null;
			}

			SMaketProcessingResult[] dArrayResult1;
			int idx;

			try
			{
				mDate = DateTime.ParseExact(TmpArray[1], HeaderDateMask, null);
				// A header date in the future is logged and moved back one year.
				if (mDate > DateTime.Now)
				{
					WWErrors.ToConsole((int)TError.error, inTransport, Properties.CommonResource.errProcessDate, mDate);
					WWErrors.ToConsole((int)TError.error, inTransport, Properties.CommonResource.logProcessChangeDate, mDate.AddYears(-1));
					mDate = mDate.AddYears(-1);
				}
				maket = MaketTypes.Maket_4024;
			}
			catch (Exception e)
			{
				WWErrors.ToConsole((int)TError.error, inTransport, Properties.CommonResource.errProcessDate1 + e.Message);
				// Any date parse failure reaches the caller as an OverflowException after logging.
				throw new OverflowException();
			}
            if (!ObjectIDCheck(mCodeCompany, TmpArray[2]))
			{
				WWErrors.ToConsole((int)TError.error, inTransport, Properties.CommonResource.errProcessID, mCodeCompany, TmpArray[2]);
				return null;
			}

			ParamList = new ArrayList();
			try
			{
				while ((tmp = sr.ReadLine()) != null)
				{
					if (tmp.Length == 0)
						continue;
					// Reading stops at the first line containing the end marker, such as the
					// "==))" the writer emits.
					if (tmp.IndexOf("==)") >= 0) break;

					MaketData TmpMaketData = new MaketData();

					string FiderCode = "";
					// Collects the text between the leading character and the first ')', for
					// example "12:01:30" from "(12:01:30):100:5:6"; its first two ':' fields
					// become the feeder code and parameter number.
					for (int i = 1; i < tmp.Length; i++)
					{
						if (tmp[i] == ')') break;
						FiderCode += tmp[i].ToString();
					}

					String[] IDString = FiderCode.Split(':');
                    TmpMaketData.mCodeFider = Convert.ToString(IDString[0]);
					TmpMaketData.mCodeParam = Convert.ToInt32(IDString[1]);


					// Skips the '(' , ')' and ':' around the code, so for "(12:01:30):100:5:6"
					// this gives ["100","5","6"]; element 0 is the row sum and is not stored, and
					// slots 0 and 1 become 2.5 and 3.
					String[] TmpArrayParams = tmp.Substring(FiderCode.Length + 3).Split(':');
					TmpMaketData.mParam = new AcceptibleValues[IntPeriod];
					for (int i = 0; i < TmpArrayParams.Length - 1 && i < IntPeriod; i++)
					{
						// добавляем пустое значение если данные отсутствуют
						if (TmpArrayParams[i + 1] == "")
						{
							TmpMaketData.mParam[i].IsDataPresent = false;
						}
						else
						{
							// последняя запись надо разделить по ":" иначе могут быть данные после символов конца таблицы
							if (TmpArrayParams[i + 1][0] == '=') break;

							// делим значения на 2, так как они приходят на 30 минут
							TmpMaketData.mParam[i].Val = ValParsing(TmpArrayParams[i + 1], DecSeparator, ref TmpMaketData.mParam[i].IsDataPresent) / 2;
						}
					}

					// Marks as absent every slot beyond the values the row supplied; a row with 10
					// values gives an array of 11, so slots 10 to 47 are cleared.
					for (int i = TmpArrayParams.Length - 1; i < IntPeriod; i++)
					{
                        TmpMaketData.mParam[i].IsDataPresent = false;
					}
					ParamList.Add(TmpMaketData);
				}
			}
			catch (OverflowException)
			{
				throw new System.OverflowException();
			}
			catch (ArgumentException)
			{
				throw new System.ArgumentException();
			}
			catch (System.FormatException)
			{
				throw new System.FormatException();
			}
			catch (Exception)
			{
				throw new Exception();
			}

			dArrayResult1 = new SMaketProcessingResult[ParamList.Count];
			idx = 0;
			foreach (MaketData tmpData in ParamList)
			{
				int len = 0;
				for (int k = 0; k < tmpData.mParam.Length; k++)
				{
					if (tmpData.mParam[k].IsDataPresent)
						len++;
				}
				// Each row's count of present values is checked against IntPeriod for the header
				// date, and the per-row results are merged into one.
				dArrayResult1[idx++] = Program.dbManager.DataIntegrutyCheck(IntPeriod, len, mDate);
			}

			outDataResult = Program.dbManager.MPRConsolidation(dArrayResult1);

			return this;
		}

		/// <summary>
		/// On a database read failure this returns a DataError result, but rethrows when the
		/// exception source is "DB_CONN_LOST".
		/// </summary>
		public override SMaketProcessingResult DoDeParsing(MailTaskRecord Task, DateTime date, StreamWriter newFile, ref string SpecialFileName, ref string SpecialEmailSubject)
		{
			List<fiders_GR_info> fidersList;
			SMaketProcessingResult[] dArrayResult1;
			int i;

			try
			{
				fidersList = Program.dbManager.GetFiderDataGR(Task, date, true, true, 30, 2);
			}
			catch (Exception e)
			{
				SMaketProcessingResult MPR = new SMaketProcessingResult(0);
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

			// The file is written unless the data is incomplete and the task asks for full data
			// only.
			if (tmpSMPR.ReturnCode != eMaketReturnCode.DataError || !Task.SendFullDataOnly)
			{
                DoDeParsingCommon(fidersList, date, newFile, true, true, Task.TaskId, Task.ObjectId, Task.Without4950HH, Task.TransportId);
			}
            // An archive request is recorded for the task whether or not the file was written.
            tmpSMPR.DataArchiveRequest = Program.dbManager.setArchivDataGPRequest(fidersList, Task, 50);
			return tmpSMPR;
		}

		/// <summary>
		/// Writes the 4024 text for the given feeders, with the header and end marker each written
		/// only when its flag is set; a null list is logged and nothing is written.
		/// </summary>
		public void DoDeParsingCommon(List<fiders_GR_info> fidersList, DateTime date, StreamWriter newFile, bool begin_file, bool end_file, int idTask, string ObjectID, bool wo4950HalfHour, int inTransport)
		{
			if (fidersList == null)
			{
                WWErrors.ToConsole((int)TError.error, inTransport, Properties.CommonResource.logNoData);
				return;
			}
			try
			{
                if (begin_file)
                {
                    // A negative task ID takes the firm code, padded to four digits, in place of
                    // the object ID.
                    if (idTask < 0)
                        newFile.WriteLine("((//4024:" + date.ToString(HeaderDateMask) + ":{0:D4}" + "++", Program.dbManager.getFirmCode());
                    else
                        newFile.WriteLine("((//4024:" + date.ToString(HeaderDateMask) + ":{0}" + "++", IPMaket.GetKOI8RString(ObjectID));
                }

				int k = 0;
				foreach (fiders_GR_info fider in fidersList)
				{
					// Calculated feeders are written only when dr is 1, and then with direction 0.
					if (fider.FiderType == ARM.MainVar.FiderAccTypes.Calculated && fider.dr != 1) continue;

					int drTmp = fider.dr;
					if (fider.FiderType == ARM.MainVar.FiderAccTypes.Calculated) // для задач загружающих РИТМ
						drTmp = 0;

                    newFile.Write("(" + fider.CodeInMaket.ToString() + ":0" + drTmp + ":30)" + ":");

					double val_sum = fider.val_summ;
					string sint = "";
					// Builds the fraction part of the sum's format from NumberMask: "0.000" has
					// its dot at 1, so three zeros give "000000.000".
					int pos = NumberMask.LastIndexOf('.');
					if (pos > 0)
						sint = "." + sint.PadRight(NumberMask.Length - pos - 1, '0');

                    newFile.Write("{0}", val_sum.ToStringOur("000000" + sint).Replace('.', DecSeparator));

					int j = 1;
					foreach (Sval w in fider.val)
					{
						try
						{
							// Present values are doubled; a missing value is written as NullMask
							// except past slot IntPeriod when wo4950HalfHour is set and the date
							// is not a regular daylight-saving date, where nothing is written.
							if (w.DataPresent)
							{
								newFile.Write(":{0}", (w.val * 2).ToStringOur(w.val == 0 ? ZeroMask : NumberMask).Replace('.', DecSeparator));
							}
							else if (!wo4950HalfHour || (j <= IntPeriod) || ARM.UI.DayLightSavingTime.GetDayLightSavingTime(date, ARM.Config.Instance.IsUseDaylightSavingTime) == ARM.UI.EDayLightSavingType.RegularDate)
							{
								newFile.Write(":{0}", NullMask);
							}
						}
						catch (Exception e)
						{
							WWErrors.ToConsole((int)TError.error, inTransport, Properties.CommonResource.errProcessBadData, "4024", e);
						}
						j++;
					}

					if (NeedLastDot)
					{
						newFile.Write(":");
					}

					// A line break goes between rows, and none follows the row that raises k to
					// the list count.
					if (++k < fidersList.Count)
                        newFile.WriteLine("");
                }

				if (NeedCRAfterData)
                    newFile.WriteLine("");

				if (end_file)
                    newFile.WriteLine("==))");
			}
			catch (Exception)
			{
				throw;
			}
		}
		
		/// <summary>
		/// Stores parsed data by the shared routine in graph mode.
		/// </summary>
		public override SMaketProcessingResult AddToDataBase(int inTaskID, SMaketItem myIMaket)
		{
			return AddToDataBaseCommon(inTaskID, myIMaket, DBProcessTypeEnum.Graph );
        }

		#endregion
	}
}
