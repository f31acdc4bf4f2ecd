/*
 * Fetches daily meter archives from an FTP server and turns them into database inserts. The
 * handshake first builds the server URL from the NetworkPort address and port number, then lists
 * the server's /data/ folder and loads the feeder-to-meter channel table from the database.
 * LoadArchiveData then works through each channel. It finds a listed file whose name contains the
 * meter serial, downloads it to a temp file, ungzips it and opens the result as an SQLite
 * database. It reads lData rows newer than the last stored billing date and sends the midnight
 * readings to the AddToData procedure through ExecSqls. The server, fileList and channels fields
 * are filled only by the handshake, so it must run before archive loading.
 */
using System;
using System.Net;
using System.IO;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data.SQLite;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Core;
using System.Linq;
using ARM.Properties;

namespace ARM
{
    /// <summary>
    /// Протокол ФТП с удаленного сервера (архивы от счетчиков "Кобра")
    /// </summary>
    public class P2LPC_K587 : MeterDevice
    {
        /// <summary>
        /// Request object shared by GetFileList and DownloadFile; SendCloseSession sets it back to
        /// null.
        /// </summary>
        private FtpWebRequest request;

        /// <summary>
        /// Base URL ending in "/data/", so DownloadFile can append a listed file name to it
        /// directly.
        /// </summary>
        string server;

        /// <summary>
        /// Bare file names from the server's /data/ listing; GetArhiveData searches it by meter
        /// serial.
        /// </summary>
        private List<string> fileList;

        /// <summary>
        /// Channel structs filled by loadChannels in the order of their channel number.
        /// </summary>
        private System.Collections.ArrayList channels;

        /// <summary>
        /// Work table that Chint_CHS320.CreateHT fills from each archive record; the same instance
        /// is passed for every row of every channel.
        /// </summary>
        private readonly Hashtable HT = new Hashtable();

        /// <summary>
        /// Свойство для создания класса Счетчика
        /// </summary>
        public P2LPC_K587(IDataReader myRead, Connect con)
            : base(myRead, con)
        {
            // If reading CallNum throws, nCall becomes empty and the check below replaces it with
            // the default login.
            try
            {
                nCall = myRead["CallNum"].ToString();
            }
            catch
            {
                nCall = "";
            }
            // nCall is used as the FTP user name in GetFileList and DownloadFile.
            if (nCall == "")
            {
                nCall = "p2lpc00000";
            }
            // A default password is set only when the passw column is empty; otherwise this
            // constructor leaves password as it is.
            if (myRead["passw"].ToString() == "")
            {
                password = "<DEFAULT_DEVICE_PASSWORD>";  // Password
            }
            capt = "P2LPC-K587 " + Nmeter;
            // The device is reached over FTP through the NetworkPort address, so no port
            // connection is requested and time requests are switched off; GetTime just returns the
            // PC clock.
            isNeedPortConnect = false;
            useTimeRequest = false;
            deviceType = 1;
        }

        #region вспомогательные методы для него самого

        /// <summary>
        /// Рукопожатие
        /// </summary>
        public override void HandShake(int repeat)
        {
            // The remote handshake does the whole job, and the repeat count is passed through
            // unchanged.
            HandShakeRemoute(repeat);
        }

        /// <summary>
        /// One entry of a detailed FTP listing; Items holds the children of a directory and is null
        /// for a file.
        /// </summary>
        private struct DirectoryItem
        {
            public Uri BaseUri;
            public DateTime DateCreated;
            public bool IsDirectory;
            public string Name;
            public List<DirectoryItem> Items;

            /// <summary>
            /// Joins the base URI and the entry name with a slash, giving the address used for the
            /// recursive listing.
            /// </summary>
            public string AbsolutePath
            {
                get
                {
                    return string.Format("{0}/{1}", BaseUri, Name);
                }
            }
        }

        /// <summary>
        /// Recursively lists a directory tree, sending one ListDirectoryDetails request per
        /// directory and parsing each line by fixed column positions.
        /// </summary>
        private static List<DirectoryItem> GetDirectoryInformation(string address, string username, string password)
        {
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(address);
            request.Method = WebRequestMethods.Ftp.ListDirectoryDetails;
            request.Credentials = new NetworkCredential(username, password);
            request.UsePassive = true;
            request.UseBinary = true;
            request.KeepAlive = false;

            List<DirectoryItem> result = new List<DirectoryItem>();

            string[] dd = null;

            using (var response = (FtpWebResponse)request.GetResponse())
            using (var responseStream = new StreamReader(response.GetResponseStream()))
                dd = responseStream.ReadToEnd().Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

            // Characters 0–16 of each line are parsed as the date and time in the current culture.
            // After the first 24 characters come 5 that read "<dir>" for directories, and 10 more
            // are skipped, so the name starts at column 39. A shorter line makes Substring or
            // Remove throw, and the exception reaches the caller.
            for (int i = 0; i < dd.Length; i++)
            {
                DateTime dateCreated = DateTime.Parse(dd[i].Substring(0, 17));
                string directorydetail = dd[i].Remove(0, 24);
                bool isdir = directorydetail.Substring(0, 5).Equals("<dir>", StringComparison.InvariantCultureIgnoreCase);
                string name = directorydetail.Remove(0, 5).Remove(0, 10);

                DirectoryItem dir = new DirectoryItem();
                dir.BaseUri = new Uri(address);
                dir.DateCreated = dateCreated;
                dir.IsDirectory = isdir;
                dir.Name = name;
                // Directories are listed by calling this method again, so the depth of the server
                // tree sets the depth of recursion.
                dir.Items = dir.IsDirectory ? GetDirectoryInformation(dir.AbsolutePath, username, password) : null;

                result.Add(dir);
            }

            return result;
        }

        /// <summary>
        /// Gets the plain name listing of the given URI, logging in with the nCall and password
        /// fields.
        /// </summary>
        private List<string> GetFileList(string nik, string pwd, string uri)
        {
            request = (FtpWebRequest)WebRequest.Create(uri);
            request.Method = WebRequestMethods.Ftp.ListDirectory;
            request.UsePassive = true;
            request.Credentials = new NetworkCredential(nCall, password);
            // An empty WebProxy makes the request connect directly instead of through the system
            // default proxy.
            request.Proxy = new WebProxy();

            FtpWebResponse responseFileList = (FtpWebResponse)request.GetResponse();
            StreamReader readerFileList = new StreamReader(responseFileList.GetResponseStream());

            List<String> FileList = new List<string>();
            string name = readerFileList.ReadLine();
            // Reading stops at the end of the stream or at the first empty line, so nothing after
            // a blank line is collected.
            while (name != null && name != "")
            {
                FileList.Add(name);
                name = readerFileList.ReadLine();
            }
            readerFileList.Close();
            return FileList;
        }

        /// <summary>
        /// Downloads one listed file into a new temp file and returns its path. Any failure is
        /// logged and returns an empty string.
        /// </summary>
        private string DownloadFile(string file)
        {
            try
            {
                if (useDump)
                {
                    WWErrors.ToConsole(CommonResource.logFileLoading.TrimEnd() + " " + file + " ...");
                }
                // The file name is appended to the "/data/" base URL, with backslashes turned into
                // forward slashes.
                request = (FtpWebRequest)WebRequest.Create(server+file.Replace("\\", "/"));
                request.Method = WebRequestMethods.Ftp.DownloadFile;
                request.UsePassive = true;
                request.Credentials = new NetworkCredential(nCall, password);
                request.Proxy = new WebProxy();

                FtpWebResponse response = (FtpWebResponse)request.GetResponse();
                Stream responseStream = response.GetResponseStream();
                // GetTempFileName already creates an empty file, which is then marked Temporary
                // and overwritten below.
                string tempFileName = System.IO.Path.GetTempFileName();

                FileInfo fi = new FileInfo(tempFileName);
                fi.Attributes = FileAttributes.Temporary;

                using (Stream output = File.OpenWrite(tempFileName))
                {
                    CopyStream(responseStream, output);
                }
                if (responseStream != null)
                    responseStream.Close();

                response.Close();
                if (useDump)
                {
                    WWErrors.ToConsole(CommonResource.logLoadComlete);
                }
                return tempFileName;
            }
            catch (Exception e)
            {
                WWErrors.ToConsole(CommonResource.logFileLoadErr.TrimEnd() + " " + file + " :" + e.Message);
                return "";

            }
        }
        /// <summary>
        /// Copies in 8 KB blocks until Read returns 0, which marks the end of the FTP stream.
        /// </summary>
        private void CopyStream(Stream input, Stream output)
        {
            byte[] buffer = new byte[8192];

            int bytesRead;
            while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, bytesRead);
            }
        }

        #endregion
        /// <summary>
        /// Рукопожатие
        /// </summary>
        public void HandShakeRemoute(int repeat)
        {
            // Does nothing once handshake is true; otherwise it needs a NetworkPort and wraps
            // every failure with the device caption.
            try
            {
                // Была ли связь со счетчиком ранее
                if (this.handshake == true)
                    return;
                if (!(comPort is NetworkPort))
                {
                    throw new Exception("Соединение должно быть описано как Ethernet");
                }
                
                fileList = null;
                string address = (comPort as NetworkPort).Address;
                long port = comPort.Number;
                
                server = "ftp://" + address +":"+ port.ToString() + "/data/";

                fileList = GetFileList(nCall, password, server);
                // GetFileList either returns a list, which may be empty, or throws, so handshake
                // is true whenever the listing request succeeds.
                handshake = fileList != null;
                if (handshake)
                {
                    loadChannels();
                }
            }
            catch (Exception e)
            {
                string message = Capt + CommonResource.cConnectionError;
                throw WWErrors.CatchException(e, true, true, message);
            }
        }

        /// <summary>
        /// Время прибора
        /// </summary>
        /// <returns></returns>
        public override DateTime GetTime()
        {
            // The device clock is not read; the local PC time is reported instead.
            return DateTime.Now;
        }

        /// <summary>
        /// Установка времени прибора
        /// </summary>
        public override void SetTime(DateTime newTime)
        {
        }

        /// <summary>
        /// Значение текущих параметров прибора
        /// </summary>
        private void GetMeashurement()
        {
        }

        /// <summary>
        /// Закрытие сессии
        /// </summary>
        private void SendCloseSession()
        {
            // Clearing handshake makes the next HandShake call list the server and load the
            // channels again.
            if (this.handshake == true)
            {
                request = null;
                this.handshake = false;
            }
        }

        /// <summary>
        /// Links a slave feeder to its current meter. Dr is passed to AddToData, and serial is
        /// matched against file names.
        /// </summary>
        private struct Channel
        {
            public int idSlaveFider;
            public int idSlaveMeter;
            public int Dr;
            public string serial;
        }

        /// <summary>
        /// Загружает таблицу соответствия каналов ДВМ фидерам
        /// </summary>
        private bool loadChannels()
        {
            //загружаем привязку каналов к фидерам
            string ssql = "select l.*, m.idSchet, m.serial from t_FiderLink l, t_schet m where l.idSlave=m.idFiders and m.dt_end is null and l.idMaster="
                + idFider.ToString();
            // отбор опрашиваемых каналов связи
            if (SubDevices != null)
            {
                // When sub-devices are given, only the feeders of those meters are read.
                ssql += " and l.idslave in (select idfiders from t_schet where idschet in (" + SubDevicesString + "))";
            }
            ssql += " order by channel";
            if (useDump)
            {
                WWErrors.ToConsole(CommonResource.logCreateMeterList, this);
            }
            IDataReader rd = null;
            // Opens or reuses the shared DBToolKit connection before the query.
            DBToolKit.sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
            try
            {
                rd = SQLQuery.Select(ssql, DBToolKit.sqlConn);
                channels = new System.Collections.ArrayList();
                while (rd.Read())
                {
                    Channel ch;
                    // int.Parse throws on an empty or non-numeric value; the finally block still
                    // closes the reader.
                    ch.idSlaveFider = int.Parse(rd["idSlave"].ToString());
                    ch.idSlaveMeter = int.Parse(rd["idSchet"].ToString());
                    ch.Dr = int.Parse(rd["Dr"].ToString());
                    ch.serial = rd["serial"].ToString();
                    channels.Add(ch);
                    if (useDump)
                    {
                        WWErrors.ToConsole(CommonResource.cCounter + " " + rd["serial"]?.ToString() + ", " + CommonResource.lblDr + " " + ch.Dr.ToString(), this);
                    }
                }
                rd.Close();
            }
            finally
            {
                if (rd != null && !rd.IsClosed)
                {
                    rd.Close();
                }
            }
            // Returns true only when at least one linked meter was found.
            if (channels == null)
            {
                return false;
            }
            else
            {
                return channels.Count > 0;
            }
        }

        /// <summary>
        /// Writes the decompressed file next to the archive under its name without extension, for
        /// example "tmp1A2.tmp" becomes "tmp1A2". Any error returns an empty string.
        /// </summary>
        private string ExtractGZipFile(string gzipFileName, string targetDir)
        {
            string targetFileName = string.Empty;

            try
            {
                byte[] data = new byte[4096];
                using (Stream inStream = new FileStream(gzipFileName, FileMode.Open, FileAccess.Read))
                {
                    using (GZipInputStream gzipStream = new GZipInputStream(inStream))
                    {
                        targetFileName = Path.Combine(targetDir, Path.GetFileNameWithoutExtension(gzipFileName));

                        // copy from gzip to target file
                        using (FileStream fs = File.Create(targetFileName))
                        {
                            StreamUtils.Copy(gzipStream, fs, data);
                        }
                    }
                }
                return targetFileName;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Converts to UTC and formats as 14 digits, so comparing the numbers in the query gives
        /// chronological order.
        /// </summary>
        private string DateTime2Sqlite(DateTime dt)
        {
            return dt.ToUniversalTime().ToString("yyyyMMddHHmmss");
        }
        /// <summary>
        /// The parsed value has no kind, so ToLocalTime treats it as UTC. A string that cannot be
        /// parsed gives DateTime.MinValue.
        /// </summary>
        private DateTime FromSqliteDate(string dt)
        {
            DateTime d;
            try
            {
                d = DateTime.ParseExact(dt, "yyyyMMddHHmmss", null, System.Globalization.DateTimeStyles.None);
                d = d.ToLocalTime();
            }
            catch
            {
                d = DateTime.MinValue;
            }
            return d;
        }

        /// <summary>
        /// Turns each pair of hex characters at an even index into one byte, so "0AFF" gives {0x0A,
        /// 0xFF}. An odd-length string throws on its last pair.
        /// </summary>
        public static byte[] StringToByteArray(string hex)
        {
            return Enumerable.Range(0, hex.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                             .ToArray();
        }
        /// <summary>
        /// For each channel, turns the midnight readings from its downloaded archive into AddToData
        /// statements and runs them per meter.
        /// </summary>
        private void GetArhiveData()
        {
            int resCnt = 0;

            try
            {
                foreach (Channel channel in channels)
                {
                    try
                    {
                        // Rows with a timestamp at or after this last stored date are read, so the
                        // row at exactly that time is read again.
                        DateTime m_dt = GetLastDataBilling(channel.idSlaveMeter, PortID);
                        WWErrors.ToConsole(CommonResource.logCalcAutoread.TrimEnd() + ". "+CommonResource.cCounter+" " + channel.serial + " " + CommonResource.cDateInDB + " " + m_dt.ToString(MainVar.cDTime));

                        List<string> res = new List<string>();

                        // Takes the first listed name that contains the serial anywhere in it.
                        var fn = fileList.FindIndex(e => e.Contains(channel.serial));
                        if (fn >= 0)
                        {
                            // Есть новый файл для этого счетчика.
                            string filename = DownloadFile(fileList[fn]);
                            if (filename != string.Empty)
                            {
                                string zipfilename = ExtractGZipFile(filename, System.IO.Path.GetDirectoryName(filename));

                                if (zipfilename != string.Empty)
                                {

                                    // The extracted file is opened as an existing SQLite database.
                                    using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + zipfilename + ";Version=3;New=False;Compress=True;"))
                                    {
                                        conn.Open();
                                        using (SQLiteCommand cmd = new SQLiteCommand(string.Format("Select * from lData where timeStamp>={0} order by timeStamp", DateTime2Sqlite(m_dt)), conn))
                                        {
                                            using (SQLiteDataReader reader = cmd.ExecuteReader())
                                            {
                                                while (reader.Read())
                                                {
                                                    // Column 2 holds the timestamp and column 3 holds a
                                                    // hex string that is decoded into HT.
                                                    DateTime m_dtread= FromSqliteDate(reader[2].ToString());
                                                    Chint_CHS320.CreateHT(StringToByteArray(reader[3].ToString()), false, HT); // распарсить буферную запись в неупорядоченном виде
                                                    // Only records stamped at exactly midnight that give
                                                    // at least four HT entries produce data. Keys 1 to 3
                                                    // are used only if they hold uint values.
                                                    if (HT.Count >= 4 &&  m_dtread.Hour == 0 && m_dtread.Minute == 0)
                                                    {
                                                        for (int i = 1; i < 4; i++)
                                                        {
                                                            if (HT[i] is uint)
                                                            {
                                                                int Dr = channel.Dr;
                                                                // A zero Dr is sent as 1.
                                                                if (Dr == 0)
                                                                    Dr = 1;
                                                                // The raw count is divided by 1000, so 123456
                                                                // becomes 123.456.
                                                                double x = ((uint)HT[i])/1000.0;
                                                                // Keys 1, 2 and 3 are sent with i - 1, that is 0, 1
                                                                // and 2, together with the fixed codes shown.
                                                                res.Add(MainVar.MakeExecSQL("AddToData", channel.idSlaveFider + ",'" + m_dtread.ToString(MainVar.cDT) + "'," + x.ToString() + ",1,1," + Dr + ",8," + (i - 1) + ",255,100,0"));
                                                                if (i == 1) // сделать дробную запись
                                                                {
                                                                    // Key 1 also yields a second statement with code 30
                                                                    // and a final argument of 1.
                                                                    res.Add(MainVar.MakeExecSQL("AddToData", channel.idSlaveFider + ",'" + m_dtread.ToString(MainVar.cDT) + "'," + x.ToString() + ",1,1," + Dr + ",30,0,255,100,1"));
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                reader.Close();
                                            }
                                        }
                                        conn.Close();
                                    }
                                }
                                // Both temp files are deleted. If extraction failed, zipfilename
                                // is empty, Delete throws, and the error is ignored here.
                                try
                                {
                                    System.IO.File.Delete(zipfilename);
                                    System.IO.File.Delete(filename);

                                }
                                catch { }


                            }
                        }

                        // A channel's statements run in one ExecSqls call through queryResult, and
                        // only then are the success flags set.
                        if (res.Count > 0)
                        {
                            queryResult = res.ToArray();
                            ExecSqls();
                            resCnt += 1;
                            ReadAuOK = true;
                            GetAuOK = true;
                        }

                    }
                    catch (Exception err)
                    {
                        // An error on one channel is wrapped with its serial and rethrown, which
                        // stops the remaining channels.
                        string message = CommonResource.cCalcAutoreadError + " (" + CommonResource.cCounter + " " + channel.serial + ")";
                        throw WWErrors.CatchException(err, true, true, message);
                    }
                }
            }
            finally
            {
            }
        }

        /// <summary>
        /// Загрузка профиля мощности для электросчетчиков
        /// </summary>
        public override void LoadProfileData()
        {
        }

        /// <summary>
        /// Обработка архивных электросчетчиков данных
        /// </summary>
        public override void LoadArchiveData()
        {
            // Depends on HandShake having filled channels and fileList; neither is set anywhere
            // else.
            WWErrors.ToConsole(CommonResource.logLoadArchiveData, this);

            GetArhiveData();
        }
        /// <summary>
        /// Загрузка энергетических параметров
        /// </summary>
        public override void LoadEnergyParam()
        {
        }
        /// <summary>
        /// Загрузка событий
        /// </summary>
        public override void LoadLogEventData()
        {
        }
    }
}
