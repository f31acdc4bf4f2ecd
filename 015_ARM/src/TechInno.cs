/*
 * Reads per-minute meter counters from files on an FTP server and stores the consumption between
 * consecutive files as profile points. HandShake loads the channels linked to this feeder with
 * their last stored times, then builds the list of files to process. When the oldest channel is
 * more than a day behind, the list comes from a server listing, trying both passive and active
 * mode. Otherwise it generates one expected file name per minute. LoadProfileData walks that list,
 * downloads each newer file, takes each channel's two-byte counter from its slot and writes the
 * difference from the previous value through AddToData. Channels, file list, the last download and
 * previous counter values live in fields shared by these steps.
 */
namespace ARM
{
    using ARM.Properties;
    using static MainVar;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.IO;
    using System.Net;

    public class TechInno : MeterDevice
    {
        /// <summary>
        /// Channel entries in channel-number order from LoadChannels; positions here match the
        /// indices of dataValLastDay.
        /// </summary>
        private ArrayList channels;
        /// <summary>
        /// "C" followed by the two-digit logical number, so nCall "7" gives C07. Every file name
        /// starts with it, and listing entries are filtered by it. It stays null when nCall is not
        /// numeric.
        /// </summary>
        private readonly string chanFilePrefix;
        /// <summary>
        /// Last counter value per channel, or -1 while none is known; reset to -1 by every
        /// LoadChannels call.
        /// </summary>
        private float[] dataValLastDay;
        /// <summary>
        /// FileStruct entries to process, built by HandShake; null until then, and LoadProfileData
        /// depends on it being set.
        /// </summary>
        private ArrayList FileList;
        private FtpWebRequest FTPRequest;
        private sFTPLogin lFTPLogin;
        /// <summary>
        /// Oldest lastData over all channels. It starts at MaxValue so the first channel sets it,
        /// and both file generation and LoadProfileData start from it.
        /// </summary>
        private DateTime minLastDataDate = DateTime.MaxValue;
        /// <summary>
        /// With prevBufferLen and prevFileName, a one-entry cache of the last download by name. It
        /// also caches a not-found result as a null buffer with length -1, so FindPrevValFile and
        /// the main loop do not fetch the same file twice in a row.
        /// </summary>
        private byte[] prevBuffer;
        private int prevBufferLen = -1;
        private string prevFileName = "";
        /// <summary>
        /// Download attempts per file, taken from HandShake's repeat argument; with 0 or less,
        /// DownloadBinaryBuffer throws without trying.
        /// </summary>
        private int repeatCnt;
        private readonly string server;
        /// <summary>
        /// Separates login and password in the modemstr column.
        /// </summary>
        private static readonly char[] SplitChar = new char[] { '@' };
        /// <summary>
        /// FTP mode for downloads; ListDirectory stores the mode that succeeded so later requests
        /// reuse it.
        /// </summary>
        private bool usePassive = true;

        /// <summary>
        /// Credentials come from modemstr as login@password. With fewer than two parts or a read
        /// error, they stay unset and the error is ignored. The server URL is built from the
        /// network port's address and number.
        /// </summary>
        public TechInno(IDataReader myRead, Connect con) : base(myRead, con)
        {
            int port;
            sFTPLogin login;
            try
            {
                string[] loginStr = myRead["modemstr"].ToString().Split(SplitChar);
                if (loginStr.Length > 1)
                {
                    login.Login = loginStr[0];
                    login.Password = loginStr[1];
                    this.lFTPLogin = login;
                }
            }
            catch
            {
            }
            this.capt = "USPD TI - " + this.Nmeter;
            this.isNeedPortConnect = false;
            this.useTimeRequest = false;
            this.deviceType = 1;
            long nPort = this.comPort.Number;
            string address = (this.comPort as NetworkPort).Address;
            this.server = "ftp://";
            if ((port = address.IndexOf('/')) > 0)
            {
                this.server = this.server + address.Substring(0, port) + ((nPort == 0L) ? "" : (":" + nPort)) + "/" + address.Substring(port + 1);
            }
            else
            {
                this.server = this.server + address + ((nPort == 0L) ? "" : (":" + nPort));
            }
            // When nCall is not numeric, only a console message is written and chanFilePrefix
            // stays null.
            if (int.TryParse(this.nCall, out port))
            {
                this.chanFilePrefix = "C" + string.Format("{0:D2}", port);
            }
            else
            {
                WWErrors.ToConsole("Ошибка определения логического номера устройства опроса (не задано или нечисловое значение).", this);
            }
        }

        /// <summary>
        /// Returns the file's bytes and length, from the cache when the same name is asked for
        /// again. Each attempt sends RETR with the stored credentials and mode, keeps what one Read
        /// call returns and trims the buffer to that length. A reply containing 550 is cached and
        /// returned as null with length -1, without retrying. Other errors use up repeatCnt
        /// attempts, after which it throws.
        /// </summary>
        private byte[] DownloadBinaryBuffer(string file, out int outReadedLen)
        {
            if (this.prevFileName == file)
            {
                outReadedLen = this.prevBufferLen;
                return this.prevBuffer;
            }
            if (this.useDump)
            {
                WWErrors.ToConsole("Выгрузка файла " + file, this);
            }
            int repeat = this.repeatCnt;
            outReadedLen = -1;
            while (repeat > 0)
            {
                try
                {
                    if (repeat != this.repeatCnt)
                    {
                        WWErrors.ToConsole("Повтор выгрузки файла " + file, this);
                    }
                    // Backslashes become slashes, so either form of name builds the same URL.
                    this.FTPRequest = (FtpWebRequest) WebRequest.Create(this.server + "/" + file.Replace(@"\", "/"));
                    this.FTPRequest.Timeout = (int) this.handHTimeOut;
                    this.FTPRequest.ReadWriteTimeout = (int) this.ReadTimeout;
                    this.FTPRequest.Method = "RETR";
                    this.FTPRequest.UsePassive = this.usePassive;
                    this.FTPRequest.Credentials = new NetworkCredential(this.lFTPLogin.Login, this.lFTPLogin.Password);
                    // An empty WebProxy sends the request directly rather than through the system
                    // proxy.
                    this.FTPRequest.Proxy = new WebProxy();
                    FtpWebResponse response = (FtpWebResponse) this.FTPRequest.GetResponse();
                    Stream responseStream = response.GetResponseStream();
                    byte[] outBuffer = new byte[0x401];
                    outReadedLen = responseStream.Read(outBuffer, 0, 0x401);
                    Array.Resize(ref outBuffer, outReadedLen);
                    responseStream.Close();
                    response.Close();
                    if (this.useDump)
                    {
                        WWErrors.ToConsole("Выгрузка прошла успешно", this);
                    }
                    this.prevFileName = file;
                    this.prevBufferLen = outReadedLen;
                    this.prevBuffer = outBuffer;
                    return outBuffer;
                }
                catch (Exception ex)
                {
                    if (ex.ToString().Contains("(550)"))
                    {
                        WWErrors.ToConsole("Файл " + file + ". Файл не найден: " + ex, this);
                        this.prevFileName = file;
                        this.prevBufferLen = -1;
                        this.prevBuffer = null;
                        return null;
                    }
                    if (this.useDump)
                    {
                        WWErrors.ToConsole("Файл " + file + ". Ошибка при выгрузке: " + ex, this);
                    }
                    outReadedLen = -1;
                    repeat--;
                }
            }
            WWErrors.ToConsole("Файл " + file + " не выгружен. Ошибка при выгрузке с FTP-сервера.", this);
            throw new Exception("Ошибка чтения данных!");
        }

        /// <summary>
        /// Fetches the file stamped with the channel's last stored time and returns that file's
        /// counter for the channel. A lastData at 14:05 with prefix C07 gives a name ending
        /// H14M05.dat. It returns -1 when the file is missing, empty or too short, and
        /// LoadProfileData then starts from the current file instead.
        /// </summary>
        private int FindPrevValFile(Channel inChan)
        {
            int iRet = -1;
            DateTime dt = inChan.lastData;
            string fileName = string.Format(this.chanFilePrefix + "Y{0:d04}M{1:d02}D{2:d02}H{3:d02}M{4:d02}.dat", new object[] { dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute });
            int readedLen;
            byte[] buffer = this.DownloadBinaryBuffer(fileName, out readedLen);
            if ((buffer != null) && (readedLen > 0))
            {
                iRet = this.Get2ByteInVal(buffer, inChan);
                if (iRet < 0)
                {
                    WWErrors.ToConsole("Ошибка чтения предыдущего значения показаний из файла " + fileName, this);
                }
            }
            return iRet;
        }

        /// <summary>
        /// Each channel owns a 4-byte slot numbered from 1, and the value is its first two bytes
        /// little-endian. positionInFile 2 reads bytes 4 and 5, and the bytes 0x10 0x02 give 0x0210
        /// = 528. The result is -1 unless the buffer is longer than iPos + 4.
        /// </summary>
        private int Get2ByteInVal(byte[] inBuff, Channel inChan)
        {
            int nDataVal = -1;
            int iPos = (inChan.positionInFile - 1) * 4;
            if ((iPos >= 0) && ((iPos + 4) < inBuff.Length))
            {
                nDataVal = inBuff[iPos] + (inBuff[iPos + 1] << 8);
                if (this.useDump)
                {
                    WWErrors.ToConsole("Buffer = " + string.Format("{0:X} {1:X}", inBuff[iPos], inBuff[iPos + 1]) + " fider = " + inChan.idSlaveFider + " Dr = " + inChan.Dr + " val = " + nDataVal + " is " + ((float) (inBuff[iPos] + (inBuff[iPos + 1] << 8))) + " koef = " + inChan.koeff, this);
                }
            }
            return nDataVal;
        }

        /// <summary>
        /// Generates one expected file per minute from minLastDataDate up to but not including
        /// inFixedNow, without contacting the server; 10:00 to 10:03 gives entries for 10:00, 10:01
        /// and 10:02. Names that do not exist on the server come back from DownloadBinaryBuffer as
        /// null and are skipped.
        /// </summary>
        private ArrayList ListADirectory(DateTime inFixedNow)
        {
            ArrayList currFileList = new ArrayList();
            FileStruct addfile;
            DateTime dt = this.minLastDataDate;
            while (dt < inFixedNow)
            {
                addfile.rt = dt;
                addfile.fileName = string.Format(this.chanFilePrefix + "Y{0:d04}M{1:d02}D{2:d02}H{3:d02}M{4:d02}.dat", new object[] { dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute });
                currFileList.Add(addfile);
                dt = dt.AddMinutes(1.0);
            }
            return currFileList;
        }

        /// <summary>
        /// Lists names with NLST in the given mode, one per line. usePassive is updated only after
        /// a successful read, so the mode that worked is kept; errors go to the retry loop in
        /// HandShake.
        /// </summary>
        private string[] ListDirectory(bool isPassive)
        {
            List<string> filenames = new List<string>();
            this.FTPRequest = (FtpWebRequest) WebRequest.Create(this.server + "/");
            this.FTPRequest.Method = "NLST";
            this.FTPRequest.UsePassive = isPassive;
            this.FTPRequest.Credentials = new NetworkCredential(this.lFTPLogin.Login, this.lFTPLogin.Password);
            this.FTPRequest.Proxy = new WebProxy();
            using (FtpWebResponse response = (FtpWebResponse) this.FTPRequest.GetResponse())
            {
                using (Stream responseStream = response.GetResponseStream())
                {
                    using (StreamReader rd = new StreamReader(responseStream, true))
                    {
                        while (!rd.EndOfStream)
                        {
                            filenames.Add(rd.ReadLine());
                        }
                    }
                }
            }
            this.usePassive = isPassive;
            return filenames.ToArray();
        }

        /// <summary>
        /// Rebuilds channels from this feeder's linked meters that are not closed, ordered by
        /// channel and narrowed to SubDevices when set. Rows with a non-numeric Channel are logged
        /// and skipped, while other parse failures throw. Each channel gets its last stored profile
        /// point, and minLastDataDate is lowered to the oldest one. Returns true only if at least
        /// one channel was loaded.
        /// </summary>
        private bool LoadChannels()
        {
            int channel;
            string query = "select l.*, m.idSchet, m.serial, m.callnum, m.meterkoef from t_FiderLink l, t_schet m where l.idSlave=m.idFiders and m.dt_end is null and l.idMaster=" + this.idFider;
            if ((this.SubDevices != null) && (this.SubDevices.Count > 0))
            {
                query = query + " and l.idslave in (select idfiders from t_schet where idschet in (" + this.SubDevicesString + "))";
            }
            query = query + " order by channel";
            if (this.useDump)
            {
                WWErrors.ToConsole("Формирование списка счетчиков", this);
            }
            IDataReader myRead = null;
            DBToolKit.sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
            try
            {
                myRead = SQLQuery.Select(query, DBToolKit.sqlConn, true);
                this.channels = new ArrayList();
                while (myRead.Read())
                {
                    Channel addChan = new Channel {
                        idSlaveFider = int.Parse(myRead["idSlave"].ToString()),
                        idSlaveMeter = int.Parse(myRead["idSchet"].ToString()),
                        Dr = int.Parse(myRead["Dr"].ToString()),
                        serial = myRead["serial"].ToString()
                    };
                    if (!int.TryParse(myRead["Channel"].ToString(), out channel))
                    {
                        WWErrors.ToConsole("Ошибка определения логического номера счетчика(не задано или нечисловое значение).", this);
                        continue;
                    }
                    addChan.positionInFile = channel;
                    addChan.koeff = int.Parse(myRead["koef"].ToString());
                    addChan.lastData = MeterDevice.GetLastPointProfil(addChan.idSlaveMeter, base.PortID);
                    string serial = myRead["serial"].ToString();
                    if (addChan.lastData < this.minLastDataDate)
                    {
                        this.minLastDataDate = addChan.lastData;
                    }
                    this.channels.Add(addChan);
                    if (this.useDump)
                    {
                        WWErrors.ToConsole("Счетчик " + serial + ", направление " + addChan.Dr + ", номер канала " + addChan.positionInFile, this);
                    }
                }
                myRead.Close();
                // Sized to the new channel list and filled with -1, so previous values are looked
                // up again after each reload.
                this.dataValLastDay = new float[this.channels.Count];
                for (int i = 0; i < this.channels.Count; i++)
                {
                    this.dataValLastDay[i] = -1f;
                }
            }
            finally
            {
                // Closes the reader when an exception left it open; on the normal path it was
                // already closed above.
                if ((myRead != null) && !myRead.IsClosed)
                {
                    myRead.Close();
                }
            }
            return (this.channels != null) && (this.channels.Count > 0);
        }

        /// <summary>
        /// Stores repeat for downloads, then returns at once if already done. Otherwise it loads
        /// channels, throwing if there are none, and builds FileList; handshake is true only when
        /// FileList is set. A server listing with no entries leaves FileList null and handshake
        /// false. Every error is rethrown through WWErrors with the connection-error caption.
        /// </summary>
        public override void HandShake(int repeat)
        {
            this.repeatCnt = repeat;
            try
            {
                if (this.handshake)
                {
                    return;
                }
                if (!this.LoadChannels())
                {
                    throw new Exception("Ошибка загрузки каналов.");
                }
                string[] dirList = new string[0];
                DateTime now = DateTime.Now;
                // The server is listed only when some channel is more than a day behind. At 10:00
                // today, an oldest point at 09:00 yesterday triggers a listing, while 11:00
                // yesterday generates names instead.
                if (this.minLastDataDate.AddDays(1.0) < now)
                {
                    if (!(base.comPort is NetworkPort))
                    {
                        throw new Exception("Соединение должно быть описано как Ethernet");
                    }
                    this.FileList = null;
                    try
                    {
                        if (this.useDump)
                        {
                            WWErrors.ToConsole("Начало вычитки списка файлов с устройства", this);
                        }
                        // Tries the current mode first and then the other one; pass counts
                        // failures, and the second failure is rethrown, so at most two attempts
                        // are made.
                        int pass = 0;
                        bool ispassive = this.usePassive;
                        while (pass <= 2)
                        {
                            try
                            {
                                dirList = this.ListDirectory(ispassive);
                                break;
                            }
                            catch
                            {
                                pass++;
                                if (pass >= 2)
                                {
                                    throw;
                                }
                                ispassive = !ispassive;
                            }
                        }
                        if (this.useDump)
                        {
                            WWErrors.ToConsole("Список файлов прочитан", this);
                        }
                    }
                    catch (Exception ex)
                    {
                        WWErrors.ToConsole("Ошибка подключения к FTP-серверу - " + ex, this);
                        throw new Exception("Ошибка подключения к FTP-серверу");
                    }
                    if (dirList.Length != 0)
                    {
                        if (this.FileList == null)
                        {
                            this.FileList = new ArrayList();
                        }
                        foreach (string sFile in dirList)
                        {
                            // Only names containing this device's prefix are kept, and a name
                            // whose time cannot be parsed is skipped without a message.
                            if (sFile.Contains(this.chanFilePrefix))
                            {
                                try
                                {
                                    FileStruct f;
                                    f.fileName = sFile;
                                    // The time is cut from the text after the last Y, the first M,
                                    // D, H and the last M, so in H14M05 the last M gives minute 05
                                    // while the first M gives the month.
                                    f.rt = DateTime.ParseExact(sFile.Substring(sFile.LastIndexOf('Y') + 1, 4) + "-" + sFile.Substring(sFile.IndexOf('M') + 1, 2) + "-" + sFile.Substring(sFile.IndexOf('D') + 1, 2) + " " + sFile.Substring(sFile.IndexOf('H') + 1, 2) + ":" + sFile.Substring(sFile.LastIndexOf('M') + 1, 2), "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
                                    this.FileList.Add(f);
                                }
                                catch
                                {
                                }
                            }
                        }
                        // Ordinal name order, which for names in the fixed-width generated format
                        // is also time order.
                        this.FileList.Sort(default(ComparerFiles));
                    }
                }
                else
                {
                    // The file list is generated locally here, without contacting the server.
                    this.FileList = this.ListADirectory(now);
                }
                this.handshake = this.FileList != null;
            }
            catch (Exception ex)
            {
                throw WWErrors.CatchException(ex, true, true, this.Capt + CommonResource.cConnectionError);
            }
        }

        public override DateTime GetTime()
        {
            return DateTime.Now;
        }

        public override void LoadArchiveData()
        {
        }

        public override void LoadEnergyParam()
        {
        }

        public override void LoadLogEventData()
        {
        }

        /// <summary>
        /// Walks FileList in order and processes only files newer than the oldest channel point.
        /// For each downloaded file, every channel still behind that file's time is compared with
        /// its previous counter. One AddToData statement per such channel is batched and executed,
        /// and GetGrOK is set when anything was sent. A channel with no known previous value only
        /// records the current counter for that file. Any error stops the run, and its message
        /// names the file.
        /// </summary>
        public override void LoadProfileData()
        {
            WWErrors.ToConsole(CommonResource.logLoadProfileDataFromDate + this.minLastDataDate.ToString(), this);
            foreach (FileStruct ffile in this.FileList)
            {
                if (ffile.rt > this.minLastDataDate)
                {
                    try
                    {
                        int readedLen;
                        byte[] fileBuffer = DownloadBinaryBuffer(ffile.fileName, out readedLen);
                        if ((fileBuffer != null) && (readedLen > 0))
                        {
                            int iChanSent = 0;
                            // One slot per channel; iChanSent counts the filled slots.
                            queryResult = new string[channels.Count];
                            foreach (Channel ichan in channels)
                            {
                                // Files not newer than this channel's last stored point are skipped
                                // for it. Files are processed in time order, so lastData only
                                // moves forward.
                                if (ffile.rt > ichan.lastData)
                                {
                                    int iChan = this.channels.IndexOf(ichan);
                                    // First use of this channel in the run: the previous counter
                                    // comes from the file at its lastData time.
                                    if (dataValLastDay[iChan] < 0)
                                    {
                                        dataValLastDay[iChan] = FindPrevValFile(ichan);
                                    }
                                    int iVal = Get2ByteInVal(fileBuffer, ichan);
                                    if (dataValLastDay[iChan] < 0)
                                    {
                                        dataValLastDay[iChan] = iVal;
                                    }
                                    else
                                    {
                                        float dataValDiff = 0f;
                                        if (iVal >= 0)
                                        {
                                            // A counter lower than the previous one writes 0.
                                            // Otherwise the step is divided by koeff: previous
                                            // 500, current 520 and koeff 2 give 10.
                                            if (dataValLastDay[iChan] > iVal)
                                            {
                                                dataValDiff = 0;
                                            }
                                            else
                                            {
                                                dataValDiff = (iVal - dataValLastDay[iChan]) / ichan.koeff;
                                            }
                                            dataValLastDay[iChan] = iVal;
                                        }
                                        else
                                        {
                                            // An unreadable slot logs a message but still writes a
                                            // zero for this file, and the previous value stays as
                                            // it was.
                                            WWErrors.ToConsole("Принятый файл меньше по размеру чем указанный номер ячейки устройства(Логический номер счетчика). Файл - " + ffile.fileName + " Сер.№ счетчика - " + ichan.serial + " Логический номер счетчика - " + ichan.positionInFile, new object[0]);
                                        }
                                        // Point number within the day, using integer division:
                                        // 14:05 with meterInterval 5 gives 845 / 5 + 1 = 170.
                                        int iPointNum = (((ffile.rt.Hour * 60) + ffile.rt.Minute) / this.meterInterval) + 1;
                                        queryResult[iChanSent++] = MainVar.MakeExecSQL("AddToData", ichan.idSlaveFider + ",'" + ffile.rt.ToString(MainVar.cDTime) + "'," + dataValDiff + ",1,1," + ichan.Dr + ",29,0,255,100," + iPointNum);
                                        ichan.lastData = ffile.rt;
                                        WWErrors.ToDbLog(ichan.serial + " " + ichan.Dr, this.logSession, base.PortID, MainVar.DbLogMessageType.EndrequestUspdMeter, ichan.idSlaveFider);
                                    }
                                }
                            }
                            if (iChanSent > 0)
                            {
                                base.ExecSqls();
                                this.GetGrOK = true;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw WWErrors.CatchException(ex, true, true, this.Capt + ": Ошибка чтения данных (файл-" + ffile.fileName + ")");
                    }
                }
            }
        }

        public override void SetTime(DateTime newTime)
        {
        }

        /// <summary>
        /// Compares entries by ordinal file name only; rt plays no part in the order.
        /// </summary>
        private struct ComparerFiles : IComparer
        {
            public int Compare(object a, object b)
            {
                TechInno.FileStruct a1 = (TechInno.FileStruct) a;
                TechInno.FileStruct b1 = (TechInno.FileStruct) b;
                int result = string.CompareOrdinal(a1.fileName, b1.fileName);
                return ((result != 0) ? result : string.CompareOrdinal(a1.fileName, b1.fileName));
            }
        }

        /// <summary>
        /// Per-meter state: positionInFile is the 1-based slot in each file, and koeff divides the
        /// counter difference. lastData is the time of the last stored point and is advanced as
        /// files are processed.
        /// </summary>
        private class Channel
        {
            public int idSlaveFider;
            public int idSlaveMeter;
            public int Dr;
            public string serial;
            public int positionInFile;
            public int koeff;
            public DateTime lastData;
        }

        /// <summary>
        /// A file name with the time parsed from it or used to generate it.
        /// </summary>
        private struct FileStruct
        {
            public string fileName;
            public DateTime rt;
        }

        /// <summary>
        /// Credentials sent with every FTP request.
        /// </summary>
        private struct sFTPLogin
        {
            public string Login;
            public string Password;
        }
    }
}
