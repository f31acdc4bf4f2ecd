/*
 * Reads and writes the 30817 text format: a header "((//30817:date:code:++", data lines
 * "(code):sum:v1:...:vN" and a trailer line containing "==)". DoParsing reads a code-page-1251
 * file, checks the header's code, object ID and date, and parses each data line into MaketData
 * with up to IntPeriod+1 values and a sum check. Integrity results for all lines are consolidated
 * into outDataResult. DoDeParsing loads feeder data from dbManager, handles the manual
 * save/restore steps and writes the file through DoDeParsingCommon. The masks, separators and
 * flags set from MailTaskRecord in the constructor govern both directions.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Common;
using ARM;
using ARM.UI;
using ARM.Properties;
using System.IO;
using System.Collections;


namespace MailServer.Parser
{
    class PMaket30817 : IPMaket
    {
        /// <summary>
        /// True when the task's MaketId is 9. Parsing then skips the future-date correction, and
        /// writing shifts the header date forward one day.
        /// </summary>
        private readonly bool is30817P;

        public bool Is30817P
        {
            get { return is30817P; }
        }

        /// <summary>
        /// When set, the whole text between '(' and ')' becomes the group code with parameter 1;
        /// otherwise the last character before ')' is the parameter digit.
        /// </summary>
        bool lUseRawIDasGroupID;

        /// <summary>
        /// Creates the empty instance on which DoParsing calls Clone.
        /// </summary>
        public PMaket30817()
        {
        }
        
        public PMaket30817(Common.MailTaskRecord inTaskRecord)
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
            is30817P = inTaskRecord.MaketId == 9;
            lUseRawIDasGroupID = inTaskRecord.RawIdAsGroupId;
            // Parsed value arrays get IntPeriod+1 slots, i.e. 25.
            IntPeriod = 24;
        }
        

        public override IPMaket DoParsing(FileStream fin, ref SMaketProcessingResult outDataResult, int inTransport)
        {
            Encoding enc = System.Text.Encoding.GetEncoding(1251);
            System.IO.StreamReader reader = enc != null ? new System.IO.StreamReader(fin, enc) : new System.IO.StreamReader(fin);
            string buffer;
            try
            {
                buffer = reader.ReadLine();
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

            string[] s;
            try
            {
                // Drops the first 4 and last 3 characters, so "((//30817:date:code:++" becomes
                // "30817:date:code", and s holds code, date and object ID.
                buffer = buffer.Substring(4, buffer.Length - 7);

                s = buffer.Split(':');
            }
            catch (ArgumentException)
            {
                throw new ArgumentException();
            }
            catch (Exception)
            {
                throw new Exception();
            }

            int index;
            try
            {
                // Returning null tells the caller the file was rejected; each header check below
                // does the same after logging.
                if (int.Parse(s[0]) != 30817)
                {
                    WWErrors.ToConsole(1, inTransport, CommonResource.errProcessMaket, "30817", s[0]);
                    return null;
                }
            }
            catch (Exception e)
            {
                WWErrors.ToConsole(1, inTransport, CommonResource.errProcessBody + " " + e);
                return null;
            }

            if (!IPMaket.ObjectIDCheck(mCodeCompany, s[2]))
            {
                WWErrors.ToConsole(1, inTransport, CommonResource.errProcessID, mCodeCompany, s[2]);
                return null;
            }

            try
            {
                mDate = DateTime.ParseExact(s[1], HeaderDateMask, null);
                // A future date is logged and moved back one year.
                if (!Is30817P && mDate > DateTime.Now)
                {
                    WWErrors.ToConsole(1, inTransport, CommonResource.errProcessDate, mDate);
                    WWErrors.ToConsole(1, inTransport, CommonResource.logProcessChangeDate, mDate.AddYears(-1));
                    mDate = mDate.AddYears(-1);
                }
                maket = Common.MaketTypes.Maket_30817;
            }
            catch (Exception e)
            {
                WWErrors.ToConsole(1, inTransport, CommonResource.errProcessDate1 + " Error:" + e);
                WWErrors.ToConsole(3, inTransport, " In string:" + s[1] + " HeaderDateMask:" + HeaderDateMask);
                return null;
            }

            ParamList = new ArrayList();

            try
            {
                // Blank lines are skipped, and the first line containing "==)" ends the data.
                while ((buffer = reader.ReadLine()) != null)
                {
                    if (buffer.Length == 0)
                        continue;

                    if (buffer.IndexOf("==)") >= 0)
                        break;

                    MaketData param = new MaketData();

                    // With "(0012):..." index is 5; normally the code is "001" and the parameter
                    // 2, while with lUseRawIDasGroupID the code is "0012" and the parameter 1.
                    index = buffer.IndexOf(')');
                    if (lUseRawIDasGroupID)
                    {
                        param.mCodeFider = buffer.Substring(1, index - 1);
                        param.mCodeParam = 1;
                    }
                    else
                    {
                        param.mCodeFider = buffer.Substring(1, index - 2);
                        param.mCodeParam = Convert.ToInt32(buffer.Substring(index - 1, 1));
                    }
                    // index+2 skips ")" and ":"; g[0] is the declared sum and g[1..] are the
                    // values.
                    string[] g = buffer.Substring(index + 2, buffer.Length - (index + 2)).Split(':');
                    param.mParam = new AcceptibleValues[IntPeriod+1];

                    double sum = 0;
                    // Field g[i] goes to slot i-1, filling at most slots 0..IntPeriod. An empty
                    // field is marked absent, and a field starting with '=' ends the line.
                    for (int i = 1; i < g.Length && i < IntPeriod+2; i++)
                    {
                        if (g[i] == "")
                        {
                            param.mParam[i-1].IsDataPresent = false; ;
                            continue;
                        }

                        if (g[i][0] == '=')
                            break;

                        param.mParam[i - 1].Val=ValParsing(g[i], DecSeparator, ref param.mParam[i - 1].IsDataPresent);
                        if (param.mParam[i - 1].IsDataPresent)
                            sum += param.mParam[i - 1].Val;
                    }

                    // Marks slots from index g.Length up to IntPeriod-1 as absent when the line is
                    // short.
                    for (int i = g.Length; i < IntPeriod; i++)
                        param.mParam[i].IsDataPresent = false;


                    bool check = false;
                    // The declared sum must parse and match the total of present values to five
                    // decimals. A mismatching line is dropped only when DataSummCheck is on;
                    // otherwise it is kept.
                    double sdr = ValParsing(g[0], DecSeparator, ref check);
                    if (!check || Math.Round(sdr, 5) != Math.Round(sum, 5))
                    {
                        if (Config.Instance.DataSummCheck)
                        {
                            WWErrors.ToConsole(1, inTransport, CommonResource.errProcessErrData, param.mCodeFider, param.mCodeParam);
                            continue;
                        }
                    }

                    ParamList.Add(param);
                }
            }
            catch (OverflowException)
            {
                throw new OverflowException();
            }
            catch (ArgumentException)
            {
                throw new ArgumentException();
            }
            catch (FormatException)
            {
                throw new FormatException();
            }
            catch (Exception)
            {
                throw new Exception();
            }

            // Each accepted line's count of present slots is checked against IntPeriod and the
            // header date, and the per-line results are consolidated into one.
            SMaketProcessingResult[] arr = new SMaketProcessingResult[ParamList.Count];
            int ind = 0;
            foreach (MaketData p in ParamList)
            {
                int dataCount = 0;
                for (int i = 0; i < p.mParam.Length; i++)
                {
                    if (p.mParam[i].IsDataPresent)
                        dataCount++;
                }
                arr[ind++] = Program.dbManager.DataIntegrutyCheck(IntPeriod, dataCount, mDate);
            }

            outDataResult = Program.dbManager.MPRConsolidation(arr);
            // The caller receives a clone, not this instance.
            return new PMaket30817().Clone(this);
        }

        public override SMaketProcessingResult DoDeParsing(Common.MailTaskRecord Task, DateTime date, StreamWriter newFile, ref string SpecialFileName, ref string SpecialEmailSubject)
        {
            List<Common.fiders_GR_info> fidersList;

            try
            {
                fidersList = Program.dbManager.GetFiderDataGR(Task, date, true, true, 60);

                switch (Task.UPPDManualStep)
                {
                    // The asking step only saves the data and returns DontSend, so no file is
                    // written.
                    case UPPDManualStep.UPPD_DATA_ASKING:
                        Program.dbManager.SaveManualData(fidersList, 25, 23);
                        WWErrors.ToConsole(1, Task.TransportId, CommonResource.logProcessWriteArc);
                        return new SMaketProcessingResult(0) { ReturnCode = eMaketReturnCode.DontSend };

                    // The sending step copies the list to an array and clears it, then
                    // RestoreManualData refills fidersList by ref before writing continues.
                    case UPPDManualStep.UPPD_DATA_SENDING:
                        Common.fiders_GR_info[] arr = new Common.fiders_GR_info[fidersList.Count];
                        fidersList.CopyTo(arr);
                        fidersList.Clear();
                        Program.dbManager.RestoreManualData(arr, ref fidersList);
                        WWErrors.ToConsole(1, Task.TransportId, CommonResource.logProcessWriteArc1);
                        break;
                }
            }
            catch (Exception e)
            {
                SMaketProcessingResult outResult = new SMaketProcessingResult(0);
                outResult.ReturnCode = eMaketReturnCode.DataError;
                WWErrors.ToConsole(1, Task.TransportId, CommonResource.errProcessCreateMaket + " " + e);
                // A lost DB connection propagates to the caller; any other error becomes a
                // DataError result.
                if (e.Source == "DB_CONN_LOST")
                {
                    throw e;
                }

                return outResult;
            }

            SMaketProcessingResult[] arrD = new SMaketProcessingResult[fidersList.Count];
            int indexD = 0;
            foreach (Common.fiders_GR_info d in fidersList)
            {
                arrD[indexD++] = d.DataIntegrity;
            }
                       
            SMaketProcessingResult ret = Program.dbManager.MPRConsolidation(arrD);

            // The file is skipped only when the data is incomplete and the task demands complete
            // data.
            if (ret.ReturnCode != eMaketReturnCode.DataError || (!Task.SendFullDataOnly))
            {
                DoDeParsingCommon(fidersList, date, newFile, true, true, Task.ObjectId, Task.TransportId);
            }

            // The archive request is built whether or not the file was written.
            ret.DataArchiveRequest = Program.dbManager.setArchivDataGPRequest(fidersList, Task, 25);

            return ret;
        }

        public void DoDeParsingCommon(List<Common.fiders_GR_info> fidersList, DateTime date,
                                        StreamWriter newFile, bool begin_file, bool end_file, string ObjectID, int inTransport)
        {
            if (fidersList == null)
            {
                WWErrors.ToConsole(1, inTransport, CommonResource.logNoData);
                return;
            }

            try
            {
                if (begin_file)
                {
                    DateTime sup = is30817P ? date.AddDays(1) : date;
                    // Object ID "0" writes the firm code from dbManager; any other ID is converted
                    // by GetKOI8RString.
                    if (ObjectID == "0")
                        newFile.WriteLine("((//30817:{0}:{1:D4}:++", sup.ToString(HeaderDateMask), ARM.Program.dbManager.getFirmCode());
                    else
                        newFile.WriteLine("((//30817:{0}:{1:D4}:++", sup.ToString(HeaderDateMask), GetKOI8RString(ObjectID));

                }
                
                foreach (Common.fiders_GR_info fi in fidersList)
                {
                    // Calculated feeders are written only when dr is 1, and then without a dr
                    // suffix.
                    if (fi.FiderType == MainVar.FiderAccTypes.Calculated && fi.dr != 1)
                        continue;

                    string szDr;
                    szDr = fi.dr == 0 ? "" : (fi.dr).ToString();
                    if (fi.FiderType == MainVar.FiderAccTypes.Calculated)
                        szDr = "";


                    // CodeInMaket 12 with dr 2 gives "(0122):". Zero values use ZeroMask and
                    // others NumberMask, with '.' replaced by DecSeparator.
                    newFile.Write("({0:D3}{1}):{2}", fi.CodeInMaket, szDr, Convert.ToDouble(fi.val_summ).ToStringOur(
                                               fi.val_summ == 0 ? ZeroMask : NumberMask).Replace('.', DecSeparator));
                    int i = 0;
                    foreach (Common.Sval fid in fi.val)
                    {
                        if (fid.DataPresent)
                            newFile.Write(":{0}", Convert.ToDouble(fid.val).ToStringOur(fid.val == 0 ? ZeroMask : NumberMask).Replace('.', DecSeparator));
                        else
                            newFile.Write(":{0}", NullMask);

                        // i counts written values, and the loop stops once i passes endHour: after
                        // 24 values normally, or 25 when GetDayLightSavingTime returns 0.
                        i++;
                        int endHour = 23;
                        if (DayLightSavingTime.GetDayLightSavingTime(date, Config.Instance.IsUseDaylightSavingTime) == 0)
                            endHour++;
                        if (i > endHour)
                            break;
                    }

                    // Adds a trailing ':' after the last value when the task asks for it.
                    if (NeedLastDot)
                        newFile.Write(":");
                    newFile.WriteLine("");
                }

                // если надо CR перед '=='
                if (NeedCRAfterData)
                    newFile.WriteLine("");

                // Writes the "==))" trailer only for the last block, which is the line the parser
                // stops at.
                if (end_file)
                    newFile.WriteLine("==))");

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Delegates to the shared routine with the Graph processing type.
        /// </summary>
        public override SMaketProcessingResult AddToDataBase(int inTaskID, IPMaket.SMaketItem myIMaket)
        {
            return AddToDataBaseCommon(inTaskID, myIMaket, IPMaket.DBProcessTypeEnum.Graph);
        }
    }
}
