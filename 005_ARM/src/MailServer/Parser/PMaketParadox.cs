/*
 * Moves Paradox table data in both directions through the OleDb provider configured in
 * ParadoxConnectionStr. DoParsing accepts a .db file or a zip archive holding one. It exposes the
 * file under a temporary .db name, reads one row per counter channel into MaketData (four totals
 * plus 48 half-hour values), and deletes the temporary file. DoDeParsing builds a TmpBase Paradox
 * table from feeder data in the output file's directory and renames it to a name derived from that
 * output file. It can also zip the result, and it returns the file name and mail subject through
 * ref parameters. The masks and the text encoding come from the MailTaskRecord constructor; the
 * parameterless constructor leaves them unset, and textEncoding then stays 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;
using System.Globalization;
using ARM;
using ARM.Properties;
using System.Data.OleDb;
using System.Windows.Forms;
using Common;
using System.Data;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;

namespace MailServer.Parser
{
    internal class PMaketParadox : IPMaket
    {
        /// <summary>
        /// Code page used to re-decode feeder names; 0 or a value equal to defaultEncoding leaves
        /// names unchanged.
        /// </summary>
        private readonly int textEncoding;
        private readonly int defaultEncoding = 1251;

        public PMaketParadox()
        {
        }

        public PMaketParadox(MailTaskRecord inTaskRecord)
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
            textEncoding = inTaskRecord.TextEncoding;
        }

        public override IPMaket DoParsing(FileStream fin, ref SMaketProcessingResult outDataResult, int inTransport)
        {
            string path = Path.GetDirectoryName(fin.Name);
            string innerFileName = "";
            string sourceDbFilePath = String.Empty;

            // Only a lower-case ".zip" extension takes the archive path, since the comparison is
            // case-sensitive.
            bool isZip = Path.GetExtension(fin.Name) == ".zip";
            if (isZip)
            {
                ExtractZipFile(fin, string.Empty, path, ref innerFileName, inTransport);
                // The extracted file is renamed to letters, digits and underscores plus a
                // timestamp, because its name becomes the table name in the SELECT below.
                string renameTo = new string(Path.GetFileNameWithoutExtension(innerFileName).Where(c => char.IsLetterOrDigit(c) || c == '_').ToArray()) + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".db";
                File.Move(Path.Combine(Path.GetDirectoryName(fin.Name), innerFileName), Path.Combine(Path.GetDirectoryName(fin.Name), renameTo));
                innerFileName = renameTo;
            }
            else
            {
                // A plain .db input is copied to "<name>_.db" in the same directory, and that copy
                // is the table queried and later deleted.
                innerFileName = Path.GetFileNameWithoutExtension(fin.Name) + "_" + ".db";
                sourceDbFilePath = Path.Combine(Path.GetDirectoryName(fin.Name), innerFileName);
                File.Copy(fin.Name, sourceDbFilePath);
            }

            // The data source is the directory; the table is picked by file name in the FROM
            // clause.
            using (OleDbConnection Connect = new OleDbConnection(Config.Instance.ParadoxConnectionStr + "Data Source=" + path + ";"))
            {
                Connect.Open();
                // Column 0 joins substation and point with '|'. Columns 4 to 55 are the four
                // totals followed by 48 half-hour columns.
                OleDbCommand Command = new OleDbCommand($"SELECT Podstan + '|' + Point, NumberCounter, [Date], Channel, Pok_S, Pok_T1, Pok_T2, Pok_T3, T00_00, T00_30, T01_00, T01_30, T02_00, T02_30, T03_00, T03_30, T04_00, T04_30, T05_00, T05_30, T06_00, T06_30, T07_00, T07_30, T08_00, T08_30, T09_00, T09_30, T10_00, T10_30, T11_00, T11_30, T12_00, T12_30, T13_00, T13_30, T14_00, T14_30, T15_00, T15_30, T16_00, T16_30, T17_00, T17_30, T18_00, T18_30, T19_00, T19_30, T20_00, T20_30, T21_00, T21_30, T22_00, T22_30, T23_00, T23_30 FROM {innerFileName}", Connect);
                OleDbDataReader Reader = Command.ExecuteReader();
                ParamList = new ArrayList();
                bool firstString = true;
                while (Reader.Read())
                {
                    if (firstString) // первую строку обрабатываем отдельно
                    {

                        try
                        {
                            //отделяем время от даты
                            this.mDate = DateTime.ParseExact(Reader[2].ToString().Substring(0, 10), HeaderDateMask, null);
                            maket = MaketTypes.Paradox;
                        }
                        catch (Exception myEx)
                        {
                            WWErrors.ToConsole(1, inTransport, CommonResource.errProcessDate2, Reader[2].ToString(), myEx.Message);
                            throw new OverflowException();
                        }
                        firstString = false; // после первой строки - снимаем флаг
                    }
                    // обрабатываем строки файла
                    MaketData myPData = new MaketData();
                    myPData.mParam = new AcceptibleValues[52];
                    // The channel conversion sits outside the try, so a non-numeric channel aborts
                    // the whole parse instead of skipping the row.
                    myPData.mCodeParam = Convert.ToInt32(Reader[3].ToString()); // поле "Канал"

                    myPData.mSerial = Convert.ToInt64(Reader[1]);
                    try
                    {
                        //1251 переделато для корректрной работы с дата-файлами
                        myPData.mCodeFider = Reader[0].ToString();
                        // The name is encoded back to bytes with the task's code page and decoded
                        // as 1251; if either encoding is unavailable the raw text is kept.
                        if (this.textEncoding != this.defaultEncoding && this.textEncoding != 0)
                        {
                            try
                            {
                                Encoding encoding = Encoding.GetEncoding(this.textEncoding);
                                Encoding defEncoding = Encoding.GetEncoding(this.defaultEncoding);
                                myPData.mCodeFider = defEncoding.GetString(encoding.GetBytes(Reader[0].ToString()));
                            }
                            catch
                            {
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // A failure while reading the name logs the serial number and drops the
                        // row, so it never reaches ParamList.
                        WWErrors.ToConsole(1, inTransport, CommonResource.errProcessSerNum, Reader[1].ToString());
                        continue; // пропускаем проблемное поле
                    }
                    // парсим 52 значения. не забываем - индексы идут с нуля
                    for (int i = 4; i < 56; i++)
                    {
                        // Reader index i maps to mParam[i - 4]. For example, i = 8 is T00_00 in
                        // mParam[4], the first value the next check halves.
                        myPData.mParam[i - 4].Val = ValParsing(Reader[i].ToString(), DecSeparator, ref myPData.mParam[i - 4].IsDataPresent);
                        // корректировка данных, с учетом того, что поля триады возвращают кВт*15 минут:
                        if (i > 7)
                            myPData.mParam[i - 4].Val = myPData.mParam[i - 4].Val / 2;

                        if (!myPData.mParam[i - 4].IsDataPresent)
                        {
                            WWErrors.ToConsole(1, inTransport, CommonResource.errProcessNullVal,
                                myPData.mCodeFider, myPData.mCodeParam, i);
                        }
                    }
                    ParamList.Add(myPData);
                }
                Reader.Close();
                // The result is reported as complete once every row is read, even when some values
                // were missing and logged.
                outDataResult.ReturnCode = eMaketReturnCode.DataOk;
                outDataResult.DataPercentage = 100;
                Connect.Close();
            }
            try
            {
                // Deletes the temporary .db made above; a failed delete is ignored and does not
                // affect the returned parser.
                if (isZip)
                {
                    File.Delete(Path.Combine(path, innerFileName));
                }
                else
                {
                    File.Delete(sourceDbFilePath);
                }
            }
            catch
            {
            }
            return this;
        }

        /// <summary>
        /// Extracts every file entry of the archive into outFolder and returns the first extracted
        /// name in outInnerFileName. Later entries are still written but logged as an archive
        /// error. Setting IsStreamOwner in the finally block makes Close also close fs, so callers
        /// can only use its Name afterwards.
        /// </summary>
        public void ExtractZipFile(FileStream fs, string password, string outFolder, ref string outInnerFileName, int inTransport)
        {
            ZipFile zf = null;
            outInnerFileName = "";

            try
            {
                zf = new ZipFile(fs);
                if (!String.IsNullOrEmpty(password))
                {
                    zf.Password = password;
                }

                foreach (ZipEntry zipEntry in zf)
                {
                    if (!zipEntry.IsFile)
                    {
                        // Ignore directories
                        continue;
                    }

                    String fileName = zipEntry.Name;

                    String outPutPath = Path.Combine(outFolder, fileName);
                    // Entries whose resolved path falls outside outFolder, such as names with
                    // "..", are logged and not written.
                    if (!IsInsideFolder(outFolder, outPutPath))
                    {
                        WWErrors.ToConsole(1, inTransport, CommonResource.errProcessArc, fs.Name);
                        continue;
                    }

                    if (outInnerFileName == "")
                    {
                        outInnerFileName = fileName;
                    }
                    else
                    {
                        WWErrors.ToConsole(1, inTransport, CommonResource.errProcessArc, fs.Name);
                    };

                    byte[] buffer = new byte[4096];	// 4K is optimum
                    Stream zipStream = zf.GetInputStream(zipEntry);

                    String myDir = Path.GetDirectoryName(outPutPath);
                    // An entry with a folder in its name gets that folder created first, and
                    // outInnerFileName then keeps the relative path.
                    if (myDir.Length > 0)
                    {
                        Directory.CreateDirectory(myDir);
                    }

                    using (FileStream streamWriter = File.Create(outPutPath))
                    {
                        StreamUtils.Copy(zipStream, streamWriter, buffer);
                        if (streamWriter != null)
                        {
                            streamWriter.Close();
                        }
                    };
                };
            }
            finally
            {
                if (zf != null)
                {
                    zf.IsStreamOwner = true;	// Makes close also shut the underlying stream
                    zf.Close();	// Ensure we release resources
                }
            }
        }

        /// <summary>
        /// Adding a trailing separator before the prefix test stops "C:\data" from matching
        /// "C:\data2\x"; the comparison ignores case, and an empty folder means the current
        /// directory.
        /// </summary>
        private static bool IsInsideFolder(string folder, string filePath)
        {
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(folder) ? Directory.GetCurrentDirectory() : folder);
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseFull += Path.DirectorySeparatorChar;
            return Path.GetFullPath(filePath).StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// With SyriToRounding on, 1.25 at one place becomes 1.3 (away from zero). Invariant
        /// culture keeps '.' as the decimal mark inside the SQL text.
        /// </summary>
        private string GetAutoread(double val, int roundplace) => (ARM.Config.Instance.SyriToRounding ? Math.Round(val, roundplace, MidpointRounding.AwayFromZero) : val).ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Doubles single quotes so a value like O'Neil is inserted as 'O''Neil'.
        /// </summary>
        private static string EscapeSqlText(object value) => Convert.ToString(value).Replace("'", "''");

        public override SMaketProcessingResult DoDeParsing(MailTaskRecord Task, DateTime date,
            StreamWriter newFile, ref string SpecialFileName, ref string SpecialEmailSubject)
        {
            // Each half-hour value is multiplied by this factor before it is written.
            var Koeff = ARM.Config.Instance.SyriToDoubling ? 2 : 1;//украинцы дают в кВт*15 минут, нужно делевать для получения кВтч

            List<fiders_GR_info> fidersDataGR;
            try
            {
                // Fetches feeder data at a 30-minute step; every item must supply 48 entries in
                // val for the insert below.
                fidersDataGR = Program.dbManager.GetFiderDataGR(Task, date, false, false, 30);
            }
            catch (Exception e)
            {
                var myError = new SMaketProcessingResult(0);
                myError.ReturnCode = eMaketReturnCode.DataError;
                WWErrors.ToConsole(1, Task.TransportId, CommonResource.errProcessCreateMaket + " " + e?.ToString());
                // A lost database connection is rethrown to the caller; any other load error
                // becomes a DataError result.
                if (e.Source == "DB_CONN_LOST") throw e;
                return myError;
            }
            WWErrors.ToConsole(3, Task.TransportId, CommonResource.errStep + " 1");
            if (fidersDataGR == null)
            {
                WWErrors.ToConsole(1, Task.TransportId, CommonResource.logNoData);
                return new SMaketProcessingResult(0) { ReturnCode = eMaketReturnCode.DataAbsent };
            }

            WWErrors.ToConsole(3, Task.TransportId, CommonResource.errStep + " 2");
            //собираем статистику в SMaketProcessingResult 
            var fidersStat = new SMaketProcessingResult[fidersDataGR.Count];
            var id = 0;
            foreach (var fider in fidersDataGR)
            {
                fidersStat[id++] = fider.DataIntegrity;
            }
            // Combines every feeder's integrity result into one, which is both the early-exit
            // check and the base of the returned result.
            var Result1 = Program.dbManager.MPRConsolidation(fidersStat);

            //если на входе "данные не полные - не отправляем!", а данных недостаточно - выход
            if (Result1.ReturnCode == eMaketReturnCode.DataError && Task.SendFullDataOnly)
                return Result1;

            WWErrors.ToConsole(3, Task.TransportId, CommonResource.errStep + " 3");
            try
            {
                // BaseStream must be a FileStream; only its directory and name are used, and the
                // new table is created beside it.
                var filename = ((FileStream)newFile.BaseStream).Name; //во временном файле лежит ative.txt
                var path = Path.GetDirectoryName(filename);//в одной директории с ative.txt временный Task.db
                if (!Directory.Exists(path))
                {
                    //каталог из конфигурации просто не существует
                    WWErrors.ToConsole(1, Task.TransportId, CommonResource.errProcessTransportDir, path);
                    return new SMaketProcessingResult(0) { ReturnCode = eMaketReturnCode.DataAbsent };
                }
                filename = Path.GetFileName(filename);//теперь здесь просто имя временного файла

                int counter = 0;

                // Удаляем временный файл
                if (File.Exists(Path.Combine(path, "TmpBase.db")))
                    File.Delete(Path.Combine(path, "TmpBase.db"));


                //Создаем пустую бызу данных Paradox
                WWErrors.ToConsole(3, Task.TransportId, CommonResource.errStep + " 4");
                string ConnectStr = Config.Instance.ParadoxConnectionStr + "Data Source=" + path + ";";
                DataSet objDataSet = new DataSet();

                using (OleDbConnection ConnectionPar = new OleDbConnection(ConnectStr))
                {
                    string cmd = string.Format(
@"CREATE TABLE {0}
(
	Podstan character varying(250),
	Point character varying(250),
	NumberCounter character varying(250),
	Period integer,
	[Date] date,
	Channel character varying(250),
	StatusCode integer,
	Pok_S double precision,
	Pok_T1 double precision,
	Pok_T2 double precision,
	Pok_T3 double precision,
	{1},
	CONSTRAINT {0} PRIMARY KEY(Podstan, Point, NumberCounter, Period, [Date], Channel)
)"
, "TmpBase", string.Join(", ", Enumerable.Range(0, 48).Select(j => { var z = DateTime.MinValue; return string.Format("T{0:HH_mm} double precision", z.AddMinutes(j * 30)); }).ToArray()));
                    WWErrors.ToConsole(3, Task.TransportId, CommonResource.errStep + " 5");
                    OleDbDataAdapter objAdapter = new OleDbDataAdapter(cmd, ConnectionPar);

                    WWErrors.ToConsole(3, Task.TransportId, CommonResource.errStep + " 5.1");
                    ConnectionPar.Open();
                    WWErrors.ToConsole(3, Task.TransportId, CommonResource.errStep + " 5.2");
                    // Fill runs the CREATE TABLE text as the adapter's select command; this is
                    // what creates the empty table.
                    objAdapter.Fill(objDataSet, "TmpBase");


                    WWErrors.ToConsole(3, Task.TransportId, CommonResource.errStep + " 6");
                    var commonInfo = date.ToString("dd/MM/yyyy");
                    foreach (var fid in fidersDataGR)
                    {
                        // Period is fixed at 30 and StatusCode at 0. The billing serial is used
                        // when present, otherwise the meter serial.
                        var zapros3 = string.Format(
                            "INSERT INTO {0} VALUES ('{1}', '{2}', '{3}', 30, '{4}', '{5}', 0, {6}, {7}, {8}, {9}, {10})",
                            "TmpBase",
                            EscapeSqlText(fid.Object),
                            EscapeSqlText(fid.FiderName),
                            EscapeSqlText(string.IsNullOrEmpty(fid.SerialBilNumber) ? fid.SerialNumber : fid.SerialBilNumber),
                            commonInfo,
                            fid.dr,
                            GetAutoread(fid.zn1, Task.RoundingPlace),
                            GetAutoread(fid.zn2, Task.RoundingPlace),
                            GetAutoread(fid.zn3, Task.RoundingPlace),
                            GetAutoread(fid.zn4, Task.RoundingPlace),
                            string.Join(", ", Enumerable.Range(0, 48).Select(j => (fid.val[j].val*Koeff).ToString(CultureInfo.InvariantCulture)).ToArray()));

                        objAdapter.SelectCommand = new OleDbCommand(zapros3, ConnectionPar);
                        objAdapter.SelectCommand.ExecuteNonQuery();

                        counter++;
                    }
                    WWErrors.ToConsole(3, Task.TransportId, CommonResource.errStep + " 7");
                    //Завершение работы
                    ConnectionPar.Close();
                }

                // The output name must have at least 32 characters because characters 22 to 31 are
                // reused below; a shorter name ends in the outer catch.
                if (filename.Length < 32)
                {
                    WWErrors.ToConsole(1, Task.TransportId, CommonResource.errProcessMaketName);
                    throw new Exception();
                }

                // Keeps characters 0 to 11, replaces 12 to 21 with the row count, and keeps 22 to
                // 31. For example, 57 rows gives "0000000057" in the middle.
                filename = filename.Substring(0, 12) + counter.ToString("0000000000") + filename.Substring(22, 10);


                File.Move(Path.Combine(path, "TmpBase.db"), Path.Combine(path, filename + ".db"));
                // Only the .db file is renamed; the TmpBase.px file beside it is deleted.
                File.Delete(Path.Combine(path, "TmpBase.px"));

                WWErrors.ToConsole(3, Task.TransportId, CommonResource.errStep + " 8");
                //Архивация файла, если это указано в конфигурации.
                if (Config.Instance.UseZipPacking)
                {
                    try
                    {
                        string fileToCompress = Path.Combine(path, filename + ".db");
                        SpecialFileName = Path.Combine(path, filename + ".zip");

                        //создаем выходной/архивный поток
                        using (ZipOutputStream ZOut = new ZipOutputStream(File.Create(SpecialFileName)))
                        {
                            // Level 9 is the strongest compression, and Zip64 is turned off for
                            // the single entry.
                            ZOut.SetLevel(9);//максимальный левел компресии = 9, лішнее время - стартует на 5, 0 - значит без компресии
                            ZOut.UseZip64 = UseZip64.Off;

                            var buffer = new byte[4096];
                            var entry = new ZipEntry(Path.GetFileName(fileToCompress));

                            // Setup the entry data as required.

                            // Crc and size are handled by the library for seakable streams
                            // so no need to do them here.

                            // Could also use the last write time or similar for the file.
                            entry.DateTime = DateTime.Now;
                            ZOut.PutNextEntry(entry);

                            using (FileStream fs = File.OpenRead(fileToCompress))
                            {
                                // Using a fixed size buffer here makes no noticeable difference for output
                                // but keeps a lid on memory usage.
                                int sourceBytes;
                                // The loop ends after a read returns 0, so the last Write call
                                // writes no bytes.
                                do
                                {
                                    sourceBytes = fs.Read(buffer, 0, buffer.Length);
                                    ZOut.Write(buffer, 0, sourceBytes);
                                } while (sourceBytes > 0);
                            }

                            // Finish/Close arent needed strictly as the using statement does this automatically

                            // Finish is important to ensure trailing information for a Zip file is appended.  Without this
                            // the created file would be invalid.
                            ZOut.Finish();

                            // Close is important to wrap things up and unlock the file.
                            ZOut.Close();

                            // The uncompressed .db is removed once it has been archived, so only
                            // the .zip remains.
                            File.Delete(Path.Combine(path, filename + ".db"));
                        }

                    }
                    catch (Exception ex)
                    {
                        // Archive errors are only logged, and processing goes on to build the mail
                        // subject.
                        WWErrors.ToConsole(1, Task.TransportId, CommonResource.errArc, ex.Message);
                    }
                }
                else
                {
                    // если без архивации, то просто указываем имя получившегося файла
                    SpecialFileName = Path.Combine(path, filename + ".db");
                }
                // The subject repeats characters 22 to 31 of the file name and the number of
                // inserted rows.
                SpecialEmailSubject = "CodPredpr=" + filename.Substring(22, 10) + ";CountRecord=" + counter.ToString();
                WWErrors.ToConsole(1, Task.TransportId, CommonResource.logProcessCreateStr, counter);
            }
            catch (Exception ex)
            {
                WWErrors.ToConsole(1, Task.TransportId, CommonResource.errProcessCreateMaket2, ex.ToString());
                // Any failure from step 3 on, including a short file name, is logged with details
                // and rethrown as a bare Exception.
                throw new Exception();
            }
            var Result2 = Result1;
            // The archive request is attached to the consolidated integrity result before
            // returning.
            Result2.DataArchiveRequest = Program.dbManager.setArchivDataGPRequest(fidersDataGR, Task, 50);
            return Result2;
        }

        public override SMaketProcessingResult AddToDataBase(int inTaskID, SMaketItem myIMaket)
        {
            return AddToDataBaseCommon(inTaskID, myIMaket, DBProcessTypeEnum.Paradox);
        }

    }
}
