/*
 * Writes daily hourly data for DonDr feeders in a bracketed text format, and has no parsing or
 * database import. DoDeParsing loads hourly feeder data and combines its integrity flags. It then
 * calls DoDeParsingCommon, which uses FindGeneration to find the generation feeder of the DonDr
 * direction. For Selling feeders, values are rounded with a carried remainder and capped by the
 * generation value at the same hour. Each DonDr feeder becomes one "< ID=...; E=sum:values;
 * ST=...; >" line under a header holding the current time, the date and the energy unit.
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
	/// Summary description for PMaketDES.
	/// </summary>
	class PMaketDES : IPMaket
	{
		#region IMaketInterface Members

		public PMaketDES()
		{
		}

		/// <summary>
		/// Copies the task's masks, decimal separator and trailing-character flags used by the
		/// writer.
		/// </summary>
		public PMaketDES(MailTaskRecord inTaskRecord)
		{
            HeaderDateMask = inTaskRecord.DateMask;
            NumberMask = inTaskRecord.NumberMask;
            DecSeparator = inTaskRecord.DecimalSeparator;
            ZeroMask = inTaskRecord.ZeroValue;
            NullMask = inTaskRecord.NullValue;
            NeedCRAfterData = inTaskRecord.FinalCR;
            NeedLastDot = inTaskRecord.FinalColon;
		}

		/// <summary>
		/// Parsing is not supported: the call is logged and null is returned.
		/// </summary>
		public override IPMaket DoParsing(FileStream fin, ref SMaketProcessingResult outDataResult, int inTransport)
		{
			WWErrors.ToConsole((int)TError.error, inTransport, Properties.CommonResource.errProcessNotImplem, "Донбасский регион");
			return null;
		}

		public override SMaketProcessingResult DoDeParsing(MailTaskRecord Task, DateTime date, StreamWriter newFile, ref string SpecialFileName, ref string SpecialEmailSubject)
		{
			List<fiders_GR_info> fidersList;
			SMaketProcessingResult[] dArrayResult1;
			int i;

			try
			{
				// A database read failure gives a DataError result, and the error is rethrown when
				// its source is "DB_CONN_LOST".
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
				DoDeParsingCommon(fidersList, date, newFile, true, true, Task);
			}
		
			return tmpSMPR;

		}

		/// <summary>
		/// Returns the list index of the Generation feeder for each dr from 1 to 4 (dr must be in
		/// that range), or -1 where there is none; Dir becomes the dr of the last Generation feeder
		/// that is also DonDr.
		/// </summary>
		private int[] FindGeneration(List<fiders_GR_info> inFidersList, ref int Dir)
		{
			int[] genindex = new int[4];
			for (int j = 0; j < 4; j++)
				genindex[j] = -1;
			int z = 0;
			foreach (fiders_GR_info tmpGR in inFidersList)
			{
				if (tmpGR.FiderTypeCalc == ARM.MainVar.FiderAccCalcTypes.Generation)
				{
					genindex[tmpGR.dr - 1] = z;
					if (tmpGR.DonDr)
						Dir = tmpGR.dr;
				}
				z += 1;
			}
			return genindex;
		}

		public void DoDeParsingCommon(List<fiders_GR_info> fidersList, DateTime date, StreamWriter newFile, bool begin_file, bool end_file, MailTaskRecord Task)
		{
			if (fidersList == null)
			{
				WWErrors.ToConsole((int)TError.error, Task.TransportId, Properties.CommonResource.logNoData);
				return;
			}
			try
            {
				if (begin_file)
                {
					newFile.WriteLine("{0}",System.DateTime.Now.ToString("dd.MM.yy HH:mm:ss"));
					// The unit letter is K for kWt tasks and M otherwise.
					newFile.WriteLine("< DATE={0}; FORMAT={1}WT.H >", date.ToString("ddMMyy"), Task.EnergyUnit == EnergyUnits.kWt ? "K" : "M");
				}

				int genDir = -1;
				int[] GFider = FindGeneration(fidersList, ref genDir);

				foreach (fiders_GR_info tmpGR in fidersList)
				{
					//Запись шапки для донфидера

					if (tmpGR.DonDr)
					{
						// Feeder codes longer than 13 characters are logged and end writing with
						// an exception.
						if (tmpGR.CodeInMaket.ToString().Length > 13)
						{
							WWErrors.ToConsole((int)TError.error, Task.TransportId, Properties.CommonResource.errProcessLengthStr);
							throw new Exception();
						}

						newFile.Write("< ID={0}; ", tmpGR.CodeInMaket);

						bool DonExist = false;
						Sval[] vtmpGR = tmpGR.val;

						for (int i = 0; i < vtmpGR.Length; i++)
						{
							if (vtmpGR[i].DataPresent)
							{
								DonExist = true;
								break;
							}
						}
						// With no present value the line closes with "ST=-"; otherwise the sum and
						// values follow.
						if (DonExist)
						{
							// TmpRow refers to the feeder's own array, so the rounded values below
							// replace tmpGR.val and are what the writer prints.
							Sval[] TmpRow = tmpGR.val;

							int i = 0;
							double sum = 0.0; double GenVal;
							double currTail;
							if (tmpGR.FiderTypeCalc == ARM.MainVar.FiderAccCalcTypes.Selling && genDir > 0 && GFider[genDir - 1] >= 0)
							{
								double StepTailValue = 0.0;
								// Tailed modes start the carry from the database's stored tail,
								// and fail if it cannot be read; TAILED_MT_DAY starts from zero.
								if ((Task.RoundingType == ERoundType.TAILED_TRUNC) || (Task.RoundingType == ERoundType.TAILED_MATH) || (Task.RoundingType == ERoundType.TAILED_MATH_TRANSIT) || (Task.RoundingType == ERoundType.INVERTED_TMT))// Округление с "хвостами"
								{
									if (!Program.dbManager.FiderTailsCalculation(Task, int.Parse(tmpGR.CodeInMaket), tmpGR.dr, date, out StepTailValue))
										throw new Exception();
								}

								foreach (Sval vl in tmpGR.val)
								{
									GenVal = fidersList[GFider[genDir - 1]].val[i].val;

									if (Task.RoundingType == ERoundType.TAILED_TRUNC)// Округление с "хвостами"
									{

										// Carry plus the exact value is truncated and capped by
										// the generation value, and the difference becomes the
										// next carry.
										currTail = StepTailValue + TmpRow[i].real_val;
										double tmp1 = ARM.MainVar.TruncTo(currTail, Task.RoundingPlace);
										if (tmp1 > GenVal)
											tmp1 = GenVal;
										StepTailValue = currTail - tmp1;

										TmpRow[i].val = tmp1;
									}
									if ((Task.RoundingType == ERoundType.TAILED_MATH) || (Task.RoundingType == ERoundType.INVERTED_TMT))// Округление с "хвостами"
									{
										currTail = StepTailValue + TmpRow[i].real_val;
										// With one decimal place, a carry of 0 and an exact 1.26
										// give 1.3 and a carry of -0.04; an exact 2.34 next gives
										// 2.30, so 2.3 and a carry of 0.
										double tmp1 = Math.Round(currTail, Task.RoundingPlace,MidpointRounding.AwayFromZero);
										if (tmp1 > GenVal)
											tmp1 = GenVal;
										StepTailValue = currTail - tmp1;

										TmpRow[i].val = tmp1;
									}

									if ((Task.RoundingType == ERoundType.TAILED_MATH_TRANSIT) || (Task.RoundingType == ERoundType.TAILED_MT_DAY))// Округление с "хвостами"
									{
										currTail = StepTailValue + TmpRow[i].real_val;
										double tmp1 = Math.Round(currTail, Task.RoundingPlace, MidpointRounding.AwayFromZero);
										WWErrors.ToConsole((int)TError.debug, Task.TransportId, " TmpRow[i].real_val = " + TmpRow[i].real_val + " StepTailValue = " + StepTailValue + " NewCuttedValue = " + tmp1);
										if (tmp1 > GenVal)
											tmp1 = GenVal;

										WWErrors.ToConsole((int)TError.debug, Task.TransportId, "GenerationValue = " + GenVal);

										// A non-negative exact value that would round below zero
										// keeps its stored value and leaves the carry unchanged.
										if (TmpRow[i].real_val >= 0 && tmp1 < 0)
										{
										}
										else
										{
											StepTailValue = currTail - tmp1;

											WWErrors.ToConsole((int)TError.debug, Task.TransportId, "StepTailValue = " + StepTailValue + " TmpRow[i].real_val = " + TmpRow[i].real_val);
											TmpRow[i].val = tmp1;
											WWErrors.ToConsole((int)TError.debug, Task.TransportId, "Finally: TmpRow[i].real_val" + TmpRow[i].real_val);
										}
									}


									// Plain truncation only caps the value at the generation
									// value.
									if ((Task.RoundingType == ERoundType.TRUNC) && (TmpRow[i].val > GenVal)) // Обрезка
									{
										TmpRow[i].val = GenVal;
									}
									sum += TmpRow[i].val;
									i += 1;
								}
							}
							else
								sum = tmpGR.val_summ;

							// The sum is of the rounded values for Selling feeders with a
							// generation feeder; other feeders use val_summ.
							newFile.Write("E={0}:", sum.ToStringOur(sum == 0 ? ZeroMask : NumberMask).Replace('.', DecSeparator));

							i = 0;
							foreach (Sval v in TmpRow)
							{
								if (i != 0)
								{
									newFile.Write(",");
								}

								if (v.DataPresent)
								{
									newFile.Write("{0}", v.val.ToStringOur(v.val == 0 ? ZeroMask : NumberMask).Replace('.', DecSeparator));
								}
								else
								{
									newFile.Write("{0}", NullMask);
								}
								// At most 24 values are written per line, separated by commas.
								if (++i > 23) break;

							}
							newFile.WriteLine("; ST= ; >");
						}
						else
						{
							newFile.WriteLine("; ST=-; >");

						}
					}
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Database import is not supported: the call is logged and an empty result is returned.
		/// </summary>
		public override SMaketProcessingResult AddToDataBase(int inTaskID, SMaketItem myIMaket)
		{
			WWErrors.ToConsole((int)TError.error, Program.dbManager.GetTransportByTaskId(inTaskID), Properties.CommonResource.errProcessNotImplem, "Донбасский регион");
			return new SMaketProcessingResult(0);
		}

		#endregion
	}
}
