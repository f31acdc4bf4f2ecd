/*
 * Reads a semicolon-separated file of hourly values per column code and stores them day by day as
 * graph data. DoParsing takes the codes from the first line, skips the second, and checks that
 * each version on the third line starts with the company number. It then fills a dictionary from
 * date to one MaketData per code, each with 25 hourly slots. AddToDataBase walks that dictionary,
 * drops codes with no values, and passes each day separately to AddToDataBaseCommon.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using ARM;
using ARM.Properties;
using Common;

namespace MailServer.Parser
{
    class PMaketIBSSupplierDataMMS : IPMaket
    {
        public PMaketIBSSupplierDataMMS()
        {
            maket = MaketTypes.Maket_IBS_SupplierData_MMS;
            // 24 hours per day; arrays get one extra slot, index 24, for the repeated hour at the
            // summer-to-winter change.
            IntPeriod = 24;
        }

        /// <summary>
        /// The task supplies DrMask and the company code, which DoParsing requires to be an
        /// integer.
        /// </summary>
        public PMaketIBSSupplierDataMMS(MailTaskRecord task)
        {
            maket = MaketTypes.Maket_IBS_SupplierData_MMS;
            IntPeriod = 24;
            DrMask = task.DrMask;
            mCodeCompany = task.ObjectId;
        }

        public override IPMaket DoParsing(FileStream fin, ref SMaketProcessingResult outDataResult, int inTransport)
        {
            int codeCompany;
            if (!int.TryParse(mCodeCompany, out codeCompany))
            {
                throw new Exception(CommonResource.errCompanyCodeMustBeNumber);
            }
            StreamReader SReader = new StreamReader(fin, Encoding.Default);
            string strRead;
            while ((strRead = SReader.ReadLine()) != null)
            {
                // Empty fields are dropped; the first remaining field is a label and the rest are
                // the codes, matched by position to the value fields of the data rows.
                string[] splittedStr = strRead.SplitRemoveEmpty(';');
                if (splittedStr.Length < 2)
                {
                    throw new Exception(CommonResource.errWrongColumnsNumber);
                }

                List<string> fiderList = splittedStr.ToList(); fiderList.RemoveAt(0);
                // The second line is read and ignored; the third holds the versions, and its first
                // field is dropped like the header's. An early end of file returns null.
                if (SReader.ReadLine() == null || (strRead = SReader.ReadLine()) == null)
                {
                    return null;
                }
                List<string> versionList = strRead.SplitRemoveEmpty(';').ToList(); versionList.RemoveAt(0);
                // Each version must start with the company number before any '_'. With company
                // 123, '123_2' passes, while '124_1' stops the parse with a console message and a
                // null result.
                if (!versionList.All(p => { int v; return int.TryParse(p.SplitRemoveEmpty('_')[0], out v) && v == codeCompany; }))
                {
                    WWErrors.ToConsole(1, inTransport, CommonResource.errVersionsAreNotEqualsToCompanyCode);
                    return null;
                }

                Dictionary<DateTime, List<MaketData>> resultHash = new Dictionary<DateTime, List<MaketData>>();
                ParamList = new ArrayList();
                DateTime dtPrev = DateTime.MinValue;
                try
                {
                    // A row whose first field doesn't yield a date in MainVar.cDT and a time in
                    // MainVar.cTime is skipped.
                    while ((strRead = SReader.ReadLine()) != null)
                    {
                        splittedStr = strRead.SplitRemoveEmpty(';');
                        string[] splittedTime = splittedStr[0].SplitRemoveEmpty(' ');
                        DateTime dt, dtTime;
                        if (DateTime.TryParseExact(splittedTime[0], MainVar.cDT, null, System.Globalization.DateTimeStyles.None, out dt) &&
                            DateTime.TryParseExact(splittedTime[1], MainVar.cTime, null, System.Globalization.DateTimeStyles.None, out dtTime))
                        {
                            // A new day starts when the date changes. Rows of one day must be
                            // adjacent, because a date that reappears after another day is added
                            // again and Add throws ArgumentException.
                            if (dtPrev != dt)
                            {
                                dtPrev = dt;
                                resultHash.Add(dtPrev, new List<MaketData>(fiderList.Select(f => new MaketData() { mCodeFider = f, mCodeParam = 1, mParam = new AcceptibleValues[IntPeriod + 1] })));
                            }
                            // Field i goes to code i - 1; a value that doesn't parse leaves its
                            // slot without data.
                            for (int i = 1; i < splittedStr.Length; i++)
                            {
                                double value;
                                if (double.TryParse(splittedStr[i].ReplaceDecSeparator(String.Empty), out value))
                                {
                                    int hour = dtTime.Hour;
                                    // On the summer-to-winter change day, a row whose second and
                                    // fourth space-separated time tokens differ goes into the
                                    // extra slot 24 instead of its hour.
                                    if (MainVar.SummerToWinter(dtPrev) && splittedTime[1] != splittedTime[3])
                                    {
                                        hour = IntPeriod;
                                    }
                                    resultHash[dtPrev][i - 1].mParam[hour].IsDataPresent = true;
                                    resultHash[dtPrev][i - 1].mParam[hour].Val = value;
                                }
                            }
                        }
                    }
                    // The whole dictionary becomes the single element of ParamList.
                    ParamList.Add(resultHash);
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
                return new PMaketIBSSupplierDataMMS().Clone(this);
            }
            return null;
        }

        public override SMaketProcessingResult AddToDataBase(int inTaskID, IPMaket.SMaketItem myIMaket)
        {
            // The dictionary is fetched from ParamList[0] once. Inside the loop, ParamList and
            // mDate are set to one day's list and date before each AddToDataBaseCommon call. The
            // result is always 100 with DataOk.
            foreach (KeyValuePair<DateTime, List<MaketData>> kvp in (Dictionary <DateTime, List<MaketData>>)myIMaket.Maket.ParamList[0])
            {
                kvp.Value.RemoveAll(f => f.mParam.All(v => !v.IsDataPresent));
                if (kvp.Value.Count != 0)
                {
                    myIMaket.Maket.mDate = kvp.Key;
                    myIMaket.Maket.ParamList = new ArrayList(kvp.Value);
                    AddToDataBaseCommon(inTaskID, myIMaket, IPMaket.DBProcessTypeEnum.Graph);
                }
            }
            return new SMaketProcessingResult()
            {
                DataPercentage = 100,
                ReturnCode = eMaketReturnCode.DataOk
            };
        }
    }
}
