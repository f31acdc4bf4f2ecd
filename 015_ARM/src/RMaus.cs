/*
 * Polls electricity meters through a radio-network gateway on a serial link, using CR LF
 * terminated text commands, and stores their archive and event data in the database.
 * HandShakeRemoute asks the gateway for its own id and then for its neighbour list, keeps that
 * list in NearId, and sets handshake only when at least one meter is listed. GetArhiveData needs
 * that handshake: for each active meter linked to this feeder whose serial is in NearId, ReadTable
 * forwards a read request and returns the meter's reply lines. Values are then picked out by name
 * from "name(value)" entries and turned into AddToData calls, and readEventData turns event lines
 * into AddToLog calls.
 */
using System;
using ComponentFactory.Krypton.Toolkit;
using System.Text;
using System.IO.Ports;
using System.Data;
using System.Windows.Forms;

namespace ARM
{
    public class RMaus : MeterDevice
    {
        /// <summary>
        /// ASCII control codes for framing. CR+LF ends every command and reply line, ReadData stops
        /// after one byte when that byte is ACK or NAK, and ACK is placed before the table selector
        /// in ReadTable's request.
        /// </summary>
        const char      SOH = (char)0x01;
        const char      STX = (char)0x02;
        const char      ETX = (char)0x03;
        const char      EOT = (char)0x04;
        const char      ACK = (char)0x06;
        const char      NAK = (char)0x15;
        const char      CR = (char)0x0D;
        const char      LF = (char)0x0A;

        /// <summary>
        /// Instance buffer that GetArhiveData passes to GetMeterReadDate for current readings.
        /// HandShakeRemoute and ReadTable declare locals with these same names, so the buffers they
        /// read go into those locals.
        /// </summary>
        char[]          Buf;
        int             bufLen;
        /// <summary>
        /// Sentinel date. readEventData drops any event whose parsed timestamp equals this value
        /// exactly.
        /// </summary>
        DateTime        dt_empty = new DateTime(1996, 01, 01, 00, 00, 00, 00);
        /// <summary>
        /// Either '0' or '1'. BufToDate sets it to '1' and nothing here sets it back.
        /// DateTimeToHexStr writes it as the first character of the strings it builds.
        /// </summary>
        char            isSummerDate = '0';

        /// <summary>
        /// Raw neighbour list from "/!getnearid", with lines separated by CR LF. MeterInRaconet,
        /// GetSNumber and CountMeterInRaconet all search this text, so it is only meaningful after
        /// a handshake.
        /// </summary>
        string          NearId = "";

        //*************************************************************************************
        //*************************************************************************************

        public RMaus(IDataReader myRead, Connect con)
            : base(myRead, con)
        {
            // The caption prefixes most console messages and exception texts below. useTimeRequest
            // is false, which matches GetTime returning the PC clock.
            capt = "RMaus SN-" + this.Nmeter;
            deviceType = 1;
            useTimeRequest = false;
        }

        //****************************************************************************************
        //*************************************************************************************

        static string ReplaceNotReadChar(char[] buf, int len)
        {
            // Makes a received dump printable. Every character with code 0 to 20 other than CR and
            // LF is replaced by its hex code in angle brackets, so 0x06 becomes "<06>".
            // String.Replace swaps every occurrence of that character at once, and the inserted
            // '<', '>' and hex digits are all 21 or above, so they are never rewritten again.
            string       str= new string(buf, 0, len);
            for (int i = 0; i <str.Length; i++ )
            {
                if (((int)str[i]) < 21 && str[i] != '\n' && str[i] != '\r')
                {
                    str = str.Replace(str[i].ToString() ?? "",string.Format("<{0:X2}>", (int)str[i]));
                }
            }
            return str;
        }

        /// <summary>
        /// Reads a raw reply into buffer and returns the number of characters stored. A null buffer
        /// gets 64000 characters, and at most Length-1 are filled. The first byte waits the full
        /// tim; each later byte waits a thirtieth of it. A lone ACK or NAK returns 1 at once.
        /// </summary>
        int ReadData(uint tim, ref char[] buffer)
        {
            if (buffer == null) { buffer = new char[64000]; }
            int cn = 0;
            byte[] ch = new byte[1];
            try
            {
                comPort.Read(tim, ch, 1, false);
                buffer[0] = (char)ch[0];
                cn = 1;
                if (buffer[0] == ACK || buffer[0] == NAK)
                {
                    return 1;
                } // выходим если это код ошибки
                // The loop exits only when the buffer is full or comPort.Read throws. The empty
                // catch swallows the exception, so cn is then the count of bytes read so far. If
                // the very first read throws, the result is 0.
                do
                {
                    comPort.Read(tim / 30, ch, 1, false);
                    buffer[cn] = (char)ch[0];
                    cn++;
                } while (cn < buffer.Length - 1);
            }
            catch
            {
            }
            // The dump is logged even when nothing was read, which gives an empty "R<- " line.
            if (this.useDump) { WWErrors.ToConsole("R<- " + ReplaceNotReadChar(buffer, cn), new object[0]); }
            return cn;
        }

        public override void HandShake(int repeat)
        {
            HandShakeRemoute(repeat);
        }
        //**********************************************************************************

        public override void SetConnectParameters()
        {
            // These serial settings (7 data bits, even parity, one stop bit) are applied only when
            // the port is a SerialPort2. Any other port type keeps its own settings.
            if (comPort is ARM.SerialPort2)
            {
                ((SerialPort2)comPort).sp.DataBits = 7;
                ((SerialPort2)comPort).sp.Parity = Parity.Even;
                ((SerialPort2)comPort).sp.StopBits = StopBits.One;
            }
        }
        //***********************************************************************************

        	string ReadStr(uint tm)
		{
            byte[] ch=new byte[1];
            string rez="";
            try{
            do{
            comPort.Read(tm, ch, 1, false);
            if(ch[0]==CR)
                {
                 comPort.Read(tm, ch, 1, false);
                 if (ch[0] == LF) { return rez;}
            }
             rez+=((char)ch[0]).ToString();
            }while(rez.Length<=10000);
            }catch {}
            return rez;
		}

        /// <summary>
        /// Plain substring test on NearId, so serial "123" also matches inside "41234". A match at
        /// index 0 counts as not found because the test is "&gt; 0".
        /// </summary>
        bool MeterInRaconet(string meterSN)
        {
            return (NearId.IndexOf(meterSN) > 0);
        }
        /// <summary>
        /// Returns the gateway address used in "/!fwdpacket". The default is "1(" plus the serial
        /// padded with zeros to 8 digits plus ")", so "4567" gives "1(00004567)". If the serial
        /// occurs in NearId, the result is instead the text from the start of that line up to and
        /// including the first ')' after the match.
        /// </summary>
        string GetSNumber(string meterSN)
        {
            string    s = meterSN;
            while (s.Length < 8) { s = "0" + s; }
            string    sn="1("+s+")";
            int pos = NearId.IndexOf(meterSN);
            if (pos > 0)
            {
                // Steps back to the character after the previous '\n' to find the start of the
                // line. If there is no earlier '\n', the line starts at index 0.
                int p = pos - 1;
                while (p >= 0)
                {
                    if (NearId[p] == '\n') { break; }
                    p--;
                }
                if (p < 0) { p = 0; } else { p++; }
                int p1 = pos+1;
                while (p1 < NearId.Length)
                {
                    if (NearId[p1] == ')') { break; }
                    p1++;
                }
                if (p1 > p)
                {
                    sn = NearId.Substring(p, p1 - p + 1);
                }
            }
            return sn;   
        }

        /// <summary>
        /// Counts CR LF pairs in NearId and returns one less, so three listed lines give 2.
        /// Searching from pos+1 means a pair at index 0 is never counted, and a reply with a single
        /// line gives 0, which does not complete the handshake.
        /// </summary>
        int CountMeterInRaconet()
        {
            int n=0;
            int pos=0;
            while (true)
            {
                pos = NearId.IndexOf("\r\n",pos+1);
                if(pos>0){n++;}
                else{break;}
            }
            return (n-1);
        }

        /// <summary>
        /// Handshake through the gateway. It returns immediately when handshake is already set, so
        /// repeat is not used here. The first exchange must return an id line and then "ok";
        /// otherwise the neighbour list is not requested and handshake stays false.
        /// </summary>
        public void HandShakeRemoute(int repeat)
        {
            try
            {
                if (handshake) { return; }
            // 1. Запрос получения ид:
                string sSend="/!getshortid"+CR+LF;
                comPort.Write(WriteTimeout, DelayHD, Encoding.GetEncoding(Device.CodePage).GetBytes(sSend));
                string sRcv = ReadStr(ReadTimeout);
                // An empty id or status line throws. The catch below wraps that into a
                // HandShakeError with this device's caption.
                if (sRcv == "") { throw new Exception();}
                WWErrors.ToConsole("id=" + sRcv, new object[0]);
                // sSend is reused here to hold the received status line.
                sSend = ReadStr(ReadTimeout);
                if (sSend == "") { throw new Exception();}
                WWErrors.ToConsole(sSend, new object[0]);
                
                if (sSend == "ok")
                {
                    WWErrors.ToConsole("Соединение с Raconet Maus установлено, идет поиск сети ...", new object[0]);
            // 2. Запрос получения соседей
                    sSend = "/!getnearid " + sRcv + CR + LF;
                    comPort.Write(WriteTimeout, DelayHD, Encoding.GetEncoding(Device.CodePage).GetBytes(sSend));

            // 3. Чтение ID соседей:
                    char[] Buf = new char[5000];
                    // The neighbour list can be long, so the first byte may wait ten times
                    // ReadTimeout.
                    int bufLen = ReadData(ReadTimeout*10, ref Buf);
                    // NearId is cleared first, so a repeated handshake holds only the latest list.
                    NearId = "";
                    for (int i = 0; i < bufLen; i++) { NearId += (Buf[i]).ToString(); }
                    if (NearId.Length > 0)
                    {
                        // If the gateway reply contains "error" anywhere after the first
                        // character, it is logged and the method returns without setting
                        // handshake.
                        if (NearId.IndexOf("error") > 0)
                        {
                            WWErrors.ToConsole("Ошибка: " + NearId, new object[0]);
                            return;
                        }
                        // Handshake succeeds only when CountMeterInRaconet finds at least one
                        // meter. An empty or one-line list leaves it false, and GetArhiveData then
                        // does nothing.
                        int n = CountMeterInRaconet();
                        if (n > 0)
                        {
                            WWErrors.ToConsole("Количество счетчиков в сети - " + n.ToString(), new object[0]);
                            handshake = true;
                        }
                    }
                }
            }
            catch (Exception e1)
            {
                string capt = this.Capt + ": Ошибка соединения, устройство не отвечает";
                throw WWErrors.CatchException(e1, capt, ecErrors.HandShakeError);
            }
        }

        /// <summary>
        /// Returns the text between the first '(' and the next ')', so "1.8.0(00123.4)" gives
        /// "00123.4". "()" and a string without '(' give "". The character at the last index is
        /// never copied, which costs nothing when that character is the closing ')'.
        /// </summary>
        string GetDataStr(string wStr)
        {
            int pos = 0;
            string str = "";
            while (pos < wStr.Length - 1)
            {
                if (wStr[pos] == '(')
                {
                    if (wStr[pos + 1] == ')') { return str; }
                    break;
                }
                pos++;
            }
            pos++;
            while (pos < wStr.Length - 1)
            {
                if (wStr[pos] == ')') { break; }
                str += (wStr[pos]).ToString();
                pos++;
            }
            return str;
        }

        /// <summary>
        /// Block check value: XOR of every character from index 1 on, with the first character
        /// skipped, masked to 7 bits after each step. For "\x02AB", 'A' (0x41) XOR 'B' (0x42) gives
        /// 0x03.
        /// </summary>
        byte BCC(string s)
        {
            byte mBCC = 0;
            for (int i = 1; i < s.Length; i++)
            {
                mBCC ^= (byte)s[i];
                mBCC &= 0x7F;
            }
            return mBCC;
        }

        /// <summary>
        /// The last of the len characters is left out of the string, so the check value is computed
        /// over the frame without its trailing check byte and then compared with CRC.
        /// </summary>
        bool isCorrectBCC(char[] Buf, int len, byte CRC)
        {
            string st = "";
            for (int i = 0; i < len - 1; i++)
                st += Buf[i];
            return (BCC(st) == CRC);
        }

        DateTime BufToDate(char[] Buf, int start)
        {

            // A '1' just before the date digits marks the date as summer time through
            // isSummerDate. Reading any other date never clears the flag.
            if ((start > 0) && (Buf[start - 1] == '1'))
            {
                this.isSummerDate = '1';
            }
            // Expects six digits YYMMDD starting at start, with 2000 added to the year. Non-digits
            // make int.Parse throw, and an out-of-range month or day makes the DateTime
            // constructor throw.
            int y = int.Parse("" + Buf[start] + Buf[start + 1]) + 2000;
            int m = int.Parse("" + Buf[start + 2] + Buf[start + 3]);
            int d = int.Parse("" + Buf[start + 4] + Buf[start + 5]);
            return new DateTime(y, m, d, 0, 0, 0, 0);
        }

        DateTime BufToTime(char[] Buf, int start, DateTime dt)
        {
            // Expects HHMMSS at start and keeps the date part of dt, so "130509" gives 13:05:09 on
            // dt's day.
            int h = int.Parse("" + Buf[start] + Buf[start + 1]);
            int m = int.Parse("" + Buf[start + 2] + Buf[start + 3]);
            int s = int.Parse("" + Buf[start + 4] + Buf[start + 5]);
            return new DateTime(dt.Year, dt.Month, dt.Day, h, m, s, 0);
        }


        DateTime BufToDateTime(string Buf, int start)
        {

            // Expects a 13-character field: a flag character at start, then YYMMDDhhmmss. All-zero
            // digits would give month 0 and throw, which is why GetArhiveData skips
            // "0000000000000".
            int y = int.Parse("" + Buf[start + 1] + Buf[start + 2]) + 2000;
            int mon = int.Parse("" + Buf[start + 3] + Buf[start + 4]);
            int d = int.Parse("" + Buf[start + 5] + Buf[start + 6]);
            int h = int.Parse("" + Buf[start + 7] + Buf[start + 8]);
            int m = int.Parse("" + Buf[start + 9] + Buf[start + 10]);
            int s = int.Parse("" + Buf[start + 11] + Buf[start + 12]);
            DateTime date = new DateTime(y, mon, d, h, m, s, 0);
            // Flag '2' converts the time with ToLocalTime. For a DateTime of unspecified kind,
            // .NET treats the value as UTC during that conversion.
            if(Buf[start]=='2') {date = date.ToLocalTime();} 
            return date;
        }

        /// <summary>
        /// Parses len decimal digits starting at start. The hex variant below parses the same slice
        /// as hexadecimal, so "1A" gives 26.
        /// </summary>
        int BufToInt(string Buf, int start, int len)
        {
            string Num = "";
            for (int i = 0; i < len; i++) { Num += Buf[start + i]; }
            return int.Parse(Num);
        }

        int BufHexToInt(string Buf, int start, int len)
        {
            string Num = "";
            for (int i = 0; i < len; i++) { Num += Buf[start + i]; }
            return int.Parse(Num, System.Globalization.NumberStyles.HexNumber);
        }

        public override DateTime GetTime()
        {
            // Returns the PC clock, not a time read from the meter. SetTime below has no effect.
            return DateTime.Now;
        }

        public override void SetTime(DateTime newTime)
        {
        }

        void GetMeashurement()
        {
        }

        void SendCloseSession()
        {
            // Only clears the flag, so the next HandShakeRemoute asks the gateway again for its id
            // and neighbour list.
            handshake = false;
        }

        int GetMeterVers(char[] buf, int len, string mSerial)
        {
            // Type is taken from the first line of the table: 1 if it contains "ED" after index 0,
            // 2 if it contains "ITZ" after index 0, otherwise -1. GetArhiveData skips meters of
            // type -1.
            int i = 1;
            string str = this.GetLineByNum(buf,len,1);
            if (str.IndexOf("ED") > 0) { i = 1; }
            else
            {
                if (str.IndexOf("ITZ") > 0) { i = 2; }
                else
                {
                    i = -1;
                }
            }
            return i;
        }

        DateTime GetMeterReadDate(char[] buf, int len, string mSerial, DateTime defDate)
        {
            // Every argument is ignored. Current readings are stamped with the PC time at the
            // moment of the call.
            return DateTime.Now;
        }

        void GetArhiveData()
        {
            // 2. Чтение данных
            this.HandShakeRemoute(this.Repeat);
            if (!this.handshake) { return; }
            bool isGetProfile = false;
            int metervers = 0;
            // Selects the active meters, those with dt_end null, whose feeder is linked as a slave
            // to this device's feeder. idSchet and serial identify each meter for the steps below.
            string cSQL = "select l.*,m.idSchet,m.serial from t_FiderLink l, t_schet m where l.idSlave=m.idFiders and m.dt_end is null and l.idMaster=" + this.idFider;
            DBToolKit.sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
            IDataReader myReader = SQLQuery.Select(cSQL, DBToolKit.sqlConn, true);
            while (myReader.Read())
            {
                string mSerial = myReader["serial"].ToString();
                int IdSlaveDevice = int.Parse(myReader["idSlave"].ToString());
                int IdSlaveFider = int.Parse(myReader["idSchet"].ToString());
                if (mSerial == "") { continue; }
                if (!this.MeterInRaconet(mSerial))
                {
                    WWErrors.ToConsole("Предупреждение: Опрос счетчика с серийным номером " + mSerial + " не производится, он не найден в сети!", new object[0]);
                    continue;
                }
                int len=0;
                // Table 0 requests "050". If ReadTable fails before setting outlen, len keeps its
                // initial 0, and the meter is skipped with a "no data" message.
                char[] buf = this.ReadTable(mSerial,ref len, 0);
                if (len <= 0)
                {
                    WWErrors.ToConsole(this.Capt + " Нет данных по счетчику " + mSerial, new object[0]);
                    continue;
                }
                metervers = this.GetMeterVers(buf, len,mSerial);
                if (metervers != 1 && metervers != 2)
                {
                    WWErrors.ToConsole("Ошибка: Неизвестный тип счетчика. "+this.GetLineByNum(buf,len,1)+". Опрос не будет проводится", new object[0]);
                    continue;
                }
                switch (metervers)
                {
                    case 1:
	                WWErrors.ToConsole("Счетчик ED2500 (" + mSerial + ")", new object[0]);
                    break;
                    case 2:
                    WWErrors.ToConsole("Счетчик ITZ (" + mSerial + ")", new object[0]);
                    break;
                }
                try
                {
                    Double[] tA = new Double[4];
                    double[] rA = new double[4];
                    double[] rR = new double[4];
                    double[] rTA = new double[4];
                    // The newest stored billing date decides how many days of archive to ask for.
                    // A last date in the future is clamped to -1, which means current readings
                    // only.
                    DateTime dtLastData = MeterDevice.GetLastDataBilling(IdSlaveFider, 0);
                    int idays;
                    TimeSpan dts = DateTime.Now - dtLastData;
                    int i;
                    idays = (int)dts.TotalDays;
                    if (idays < 0) { idays = -1; }
                    // Only type 2 reads daily archives. Type 1 always uses idays = -1, so only the
                    // current values are taken.
                    if (metervers == 2)
                    {
                        if (idays > 0) { WWErrors.ToConsole(this.Capt + " Счетчик " + mSerial + ARM.Properties.CommonResource.logRequestArchiveForDate + idays.ToString() + " дней", new object[0]); }
                    }
                    else
                    {
                        idays = -1;
                    }
                    DateTime cDT = DateTime.Now;
                    DateTime cDTime = cDT;
                    // Each pass of the loop below writes at most 5 statements for each of 4
                    // tariffs, which is 20, and there are idays+2 passes (idays down to -1). For
                    // example, idays 3 gives 100 slots. Capping idays afterwards can only lower
                    // the count.
                    this.queryResult = new string[(idays + 2) * 20];
                    int cnq = 0;
                    int numT = 4;
                    if (metervers == 1) { numT = 1; }
                    string mStr = "";
                    for (int i1 = 0; i1 < len; i1++) { mStr += buf[i1]; }
                    int mCountDay = 0;
                    // "0.1.0" holds the meter's current archive index. If it is missing,
                    // Int32.Parse("") throws, and the outer catch logs a read error for this
                    // meter.
                    if (metervers == 2) {mCountDay = Int32.Parse(this.GetValByName(mStr, "0.1.0")); }
                    if (idays > mCountDay) { idays = mCountDay; }
                    string str = "";
                    // Passes run from the oldest requested day down to i = -1, which is the
                    // current readings. Current readings use names without a suffix, such as
                    // "1.8.0".
                    for (i = idays; i >= -1; i--)
                    {
                        tA[0] = rA[0] = rR[0] = rTA[0] = 0;
                        tA[1] = rA[1] = rR[1] = rTA[1] = 0;
                        tA[2] = rA[2] = rR[2] = rTA[2] = 0;
                        tA[3] = rA[3] = rR[3] = rTA[3] = 0;
                        if (i == -1)
                        {
                            WWErrors.ToConsole(this.Capt + " " + ARM.Properties.CommonResource.cMeter + " " + mSerial + ". " + ARM.Properties.CommonResource.logCurrentReadings, new object[0]);
                            str = "";
                            cDT = this.GetMeterReadDate(this.Buf, this.bufLen, mSerial, cDTime);
                        
                        }
                        else
                        {
                            // Maps the day offset to an archive suffix, wrapping below zero by
                            // adding 100. With mCountDay 12, i = 3 gives "*09" and i = 2 gives
                            // "*10", so values are read as names like "1.8.0*09".
                            int i1 = mCountDay - i;
                            if(i1<0){i1=100+i1;}
                            string mDI = "*";
                            if (i1 < 10) { str = mDI + "0" + i1.ToString(); }
                            else { str = mDI + i1.ToString(); }
                            string tStr = GetValByName(mStr, "0.1.2"+str);
                            // The "0.1.2" stamp for that archive entry gives its date. An empty
                            // stamp or one of all zeros means there is no entry, and a stamp not
                            // newer than the last stored billing date is skipped to avoid
                            // duplicates.
                            if (tStr == "" || tStr == "0000000000000") { continue; }
                            cDT = BufToDateTime(tStr, 0);
                            if (dtLastData >= cDT) { continue; }
                            // metervers is always 1 or 2 here, so a stamp with a non-zero hour or
                            // minute is moved to the first day of its month at midnight. Midnight
                            // stamps keep their own day.
                            if ((cDT.Hour > 0) || (cDT.Minute > 0))
                            {
                                if ((metervers != 1) && (metervers != 2))
                                {
                                    continue;
                                }
                                else
                                {
                                    cDT = new DateTime(cDT.Year, cDT.Month, 1, 0, 0, 0);
                                }
                            }
                            cDT = cDT.Date;
                            WWErrors.ToConsole(this.Capt + " Счетчик " + mSerial + ". Получение архивных данных за " + cDT.ToString(MainVar.cDT), new object[0]);
                        }
 
                        string[] ss = new string[4];
                        for (int ti = 1; ti <= numT; ti++)
                        {
                            // Tariff ti reads "ti.8.0" through "ti.8.3" with the same suffix. A
                            // missing "ti.8.0" is logged and stored as 0. double.Parse follows the
                            // current culture, so the meter's decimal separator must match it.
                            ss[0]=GetValByName(mStr,ti.ToString()+".8.0"+str);
                            if (ss[0] == "")
                            {
                                WWErrors.ToConsole(this.Capt + " Счетчик " + mSerial + ". Предупреждение: Значение общего тарифа " + ti.ToString() + ".8.0" + str + " не найдено!", new object[0]);
                                tA[ti - 1] = 0;
                            }
                            else
                            {
                             tA[ti-1]=double.Parse(ss[0]);
                            }
                            ss[1]=GetValByName(mStr,ti.ToString()+".8.1"+str);
                            if (ss[1] == "")
                            {
                                rA[ti - 1] = 0;
                                rR[ti-1]=0;
                                rTA[ti-1]=0;
                            }
                            else
                            {
                                rA[ti - 1] = double.Parse(ss[1]);
                            }

                            ss[2] = GetValByName(mStr, ti.ToString() + ".8.2"+str);
                            if (ss[2]=="")
                            {
                                rR[ti-1]=0;
                                rTA[ti-1]=0;
                            }
                            else
                            {
                                rR[ti - 1] = double.Parse(ss[2]);
                            }
                            ss[3] = GetValByName(mStr, ti.ToString() + ".8.3"+str);
                            if (ss[3]=="")
                            {
                                // When "ti.8.3" is absent, it is derived as total minus the .8.1
                                // and .8.2 parts. For example, 100 - (60 + 30) stores 10.
                                rTA[ti-1]=tA[ti - 1] - (rA[ti - 1] + rR[ti-1]);
                            }
                            else
                            {
                                rTA[ti - 1] = double.Parse(ss[3]);
                            }
                            // Four billing rows are written per tariff, with the last code pair
                            // 8,0 up to 8,3, all stamped with cDT.
                            queryResult[cnq++] = MainVar.MakeExecSQL("AddToData", IdSlaveDevice.ToString() + ", '" + cDT.ToString(MainVar.cDTime) + "', " + tA[ti-1].ToString() + ", 1, 1, " + ti.ToString() + ", 8, 0, 255,1,0");
                            queryResult[cnq++] = MainVar.MakeExecSQL("AddToData", IdSlaveDevice.ToString() + ", '" + cDT.ToString(MainVar.cDTime) + "', " + rA[ti - 1].ToString() + ", 1, 1, " + ti.ToString() + ", 8, 1, 255,1,0");
                            queryResult[cnq++] = MainVar.MakeExecSQL("AddToData", IdSlaveDevice.ToString() + ", '" + cDT.ToString(MainVar.cDTime) + "', " + rR[ti-1].ToString() + ", 1, 1, " + ti.ToString() + ", 8, 2, 255,1,0");
                            queryResult[cnq++] = MainVar.MakeExecSQL("AddToData", IdSlaveDevice.ToString() + ", '" + cDT.ToString(MainVar.cDTime) + "', " + rTA[ti-1].ToString() + ", 1, 1, " + ti.ToString() + ", 8, 3, 255,1,0");

                            // The profile row goes into a time slot numbered from 1. For example,
                            // with a 30-minute meterInterval and mTim 13:30, pos is
                            // (13*60+30)/30+1 = 28. Archive dates are midnight and so give slot 1.
                            DateTime mTim = cDT.RoundToNearest(new TimeSpan(0, this.meterInterval, 0));
                            int pos = (mTim.Hour * 60 + mTim.Minute) / this.meterInterval+1;
                            // For current readings, the profile row is skipped when mTim differs
                            // from the read time by 5 minutes or more.
                            if (i <= (-1))
                            {
                                dts = mTim - cDT;
                               if (Math.Abs(dts.TotalMinutes) >= 5) { continue; }
                            }
                             queryResult[cnq++] = MainVar.MakeExecSQL("AddToData", IdSlaveDevice.ToString() + ", '" + mTim.ToString(MainVar.cDTime) + "', " + tA[ti-1].ToString("F5") + ", 1, 1, " + ti.ToString() + ", 30, 0, 255 , 100, " + pos.ToString());
                             isGetProfile = true;
                         }
                    }
                    try
                    {
                        DBToolKit.sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
                        SQLQuery.ExecNonQueryNoDEMO(DBToolKit.sqlConn, this.queryResult);
                        // Statements are executed even when cnq is 0. The OK flags are set only if
                        // at least one row was built, and GetGrPOK and OnlyCurrent are also set
                        // when a profile row was added.
                        if (cnq > 0) { 
                            this.GetAuOK = true;
                            if (isGetProfile) { this.GetGrPOK = true; this.OnlyCurrent = true; }
                        }
                    }
                    catch
                    {
                        WWErrors.ToConsole(this.Capt + ": Ошибка записи архивных данных в БД по счетчику " + mSerial, new object[0]);
                    }
                }
                catch
                {
                    WWErrors.ToConsole(this.Capt + ": Ошибка чтения архивных данных по счетчику " + mSerial, new object[0]);
                }
                // Runs after the archive step for every meter that passed the type check, even if
                // that step failed. The third argument is received as readEventData's
                // IdSlaveDevice parameter, and the last one as its idSlaveFider parameter.
                this.readEventData(mSerial, metervers, IdSlaveFider, buf,len, IdSlaveDevice);
            }
        }

        string DateTimeToHexStr(DateTime dt, bool tm)
        {
            // Builds isSummerDate followed by two-digit year minus 2000, month, day, then hour and
            // minute, or "0000" when tm is false, for 11 characters in all. For example, 9:05 ends
            // the string with "0905".
            string tDay=(dt.Year-2000).ToString();
            if(tDay.Length==1) {tDay="0"+tDay;}
            string tMonth=dt.Month.ToString();
            if (tMonth.Length == 1) { tMonth = "0" + tMonth; }
            string tD = dt.Day.ToString();
            if (tD.Length == 1) { tD = "0" + tD; }
            if (tm)
            {
                string tH = dt.Hour.ToString();
                if (tH.Length == 1) { tH = "0" + tH; }
                string tMi = dt.Minute.ToString();
                if (tMi.Length == 1) { tMi = "0" + tMi; }
                return (this.isSummerDate.ToString() + tDay + tMonth + tD + tH + tMi);
            }
            else
            {
                return (this.isSummerDate.ToString() + tDay + tMonth + tD + "0000");
            }
        }

        /// <summary>
        /// Returns line n, counted from 1, of a CR LF separated buffer, without its CR LF. For
        /// "A\r\nBC\r\n", n = 2 gives "BC". A missing line, an empty line and a last line without
        /// CR LF all give "", and callers stop reading at "".
        /// </summary>
        string GetLineByNum(char[] buf, int buflen, int n)
        {
            string retstr = "";
            int nLine = 0;
            int rs = 0;
            for (int i = rs; i < buflen; i++)
            {
                if ((i + 1) >= buflen) { return retstr; }
                if ((buf[i] == '\r') && (buf[i + 1] == '\n'))
                {
                    nLine++;
                    if (nLine < n)
                    {
                        // rs keeps the position of the CR that ends the previous line. Skipping
                        // two characters below moves it to the start of the wanted line. For n =
                        // 1, rs stays 0 and no skip happens.
                        rs = i;
                    }
                }
                if (nLine == n)
                {
                    if (buf[rs] == '\r') { rs += 2; }
                    for (int j = rs; j < i; j++)
                    {
                        retstr += (buf[j]).ToString();
                    }
                    return retstr;
                }
            }
            return retstr;
        }

        /// <summary>
        /// Returns the text after the first "name(" up to the next ')' or '*', so
        /// "1.8.0(001234.5*kWh)" gives "001234.5". Empty names, a match at index 0, "name()" and
        /// unterminated values all give "". The search is a plain substring search, so a longer
        /// name that ends with name also matches.
        /// </summary>
        string GetValByName(char[] buf, int buflen, string name)
        {
            if (name == "") { return ""; }
            name += "(";
            string tStr = "";
            for (int i = 0; i < buflen; i++) { tStr += (buf[i]).ToString(); }
            int pos = tStr.IndexOf(name);
            if (pos <= 0) { return ""; }
            else
            {
                string vStr = "";
                int rs = pos + name.Length;
                while (tStr[rs] != ')' && (tStr[rs] != '*'))
                {
                    vStr += (tStr[rs]).ToString();
                    rs++;
                    if (rs >= tStr.Length) { return ""; }
                    if (tStr[rs] == ')' || (tStr[rs] == '*')) { return vStr; }
                }
            }
            return "";
        }

        /// <summary>
        /// Same lookup as the char[] overload, but working directly on a string that has already
        /// been built.
        /// </summary>
        string GetValByName(string rez, string name)
        {
            if (name == "") { return ""; }
            name += "(";
            int pos = rez.IndexOf(name);
            if (pos <= 0) { return ""; }
            else
            {
                string vStr = "";
                int rs = pos + name.Length;
                while (rez[rs] != ')' && (rez[rs] != '*'))
                {
                    vStr += (rez[rs]).ToString();
                    rs++;
                    if (rs >= rez.Length) { return ""; }
                    if (rez[rs] == ')' || (rez[rs] == '*')) { return vStr; }
                }
            }
            return "";
        }

        /// <summary>
        /// Parses the valNum-th parenthesised group as a double, so "x(1)(2.5)" with valNum 2 gives
        /// 2.5. It returns 0 when there are fewer groups, when the group is empty, or when the
        /// group is unterminated.
        /// </summary>
        double GetVal(string valStr, int valNum)
        {
            double val = 0;
            string vStr = "";
            int cn = 0;
            int i=0;
            while (cn < valNum)
            {
                if (valStr[i] == '(') { cn++; }
                i++;
                if (cn == valNum) 
                {
                    while (valStr[i] != ')')
                    {
                        vStr += (valStr[i]).ToString();i++;
                        if (i >= valStr.Length) { return 0; }
                        if (valStr[i] == ')') { return double.Parse(vStr); }
                    }
                }
                if (i >= valStr.Length) { return val; }
            }
            return val;
        }

        /// <summary>
        /// Forwards a read request to one meter through the gateway and returns only that meter's
        /// data lines, re-terminated with CR LF, with their count in outlen. tabNum 1 to 3 selects
        /// "051" to "053", and any other value selects "050".
        /// </summary>
        char[] ReadTable(string mSerial, ref int outlen, int tabNum)
        {
            char[] retBuf = null;
            string mID=this.GetSNumber(mSerial);
            string tStr = "050";
            switch (tabNum)
            {
                case 1:
                    tStr = "051";
                    break;
                case 2:
                    tStr = "052";
                    break;
                case 3:
                    tStr = "053";
                    break;
                default:
                    tStr = "050";
                    break;
            }
            WWErrors.ToConsole("Попытка чтения таблицы " + tStr + " со счетчика " + mSerial + " ...", new object[0]);
            string sSend = "/!fwdpacket 25 1 " + mID + CR + LF +
                            "02 05,1,/?!" + CR + LF +
                            " 06,1,"+ACK + tStr + CR + LF;
            // The gateway must answer "ok" first. Any other line is logged and null is returned
            // without setting outlen.
            comPort.Write(WriteTimeout, DelayHD, Encoding.GetEncoding(Device.CodePage).GetBytes(sSend));
            string sRcv = ReadStr(ReadTimeout);
            if (sRcv != "ok")
            {
                WWErrors.ToConsole("Ошибка - "+sRcv, new object[0]);
                return retBuf;
            }
            char[] Buf = new char[64000];
            int bufLen = ReadData(ReadTimeout * 10, ref Buf);
            if (bufLen <= 0)
            {
                outlen = 0;
                return retBuf;
            }
            WWErrors.ToConsole("Прочитано " + bufLen.ToString() + " байт", new object[0]);
            int n = 1;
            outlen = 0;
            // Only lines that follow a "/!data" header containing the serial after index 0 are
            // copied. Each line is copied without its original CR LF and then given a new CR LF,
            // so the output never exceeds bufLen and fits in a buffer of Buf's size.
            retBuf=new char[Buf.Length];
            while (true)
            {
                string str = this.GetLineByNum(Buf, bufLen, n);
                // An empty line or a "!" line ends the search. If no matching header was found,
                // outlen stays 0 and the caller skips the meter.
                if (str == "" || (str == "!")) { break; }
                if ((str.StartsWith("/!data") && (str.IndexOf(mSerial) > 0)))
                {
                    while (true)
                    {
                        n++;
                        str = this.GetLineByNum(Buf, bufLen, n);
                        // An empty line stops the copy only once n > 3, so a blank line right
                        // after an early header is kept as a bare CR LF. A "!" line always stops
                        // it.
                        if (str == "" && n > 3 || (str == "!")) { return retBuf; }
                        str = str + CR + LF;
                        for (int i = 0; i < str.Length; i++)
                        {                           
                            retBuf[outlen] = str[i];outlen++;
                        }

                    } // while 

                }
                n++;
            }
            return retBuf;
        }

        void GetLogEventData()
        {
        }

        /// <summary>
        /// Turns event lines of one meter's table into AddToLog statements. Only events newer than
        /// the last stored journal date are added. Statements go into a fresh 1000-slot
        /// queryResult, which is executed even after a read error.
        /// </summary>
        void readEventData(string mSerial, int metervers, int IdSlaveDevice, char[] buf, int len, int idSlaveFider)
        {
            try
            {
                DateTime dtLastData = MeterDevice.GetLastDataJurnal(IdSlaveDevice, 0);
                int type_con = 0;
                DateTime eDT=DateTime.Today;
                queryResult = new string[1000];
                int cn = 0;

                int n=0;
                // Matched and unmatched non-empty lines jump straight to the next line. An empty
                // line, which is also what comes back past the end of the buffer, ends the scan
                // once n > 2. A parse exception or an unknown meter type ends it at once.
                while(true){
                    n++;
                    string tStr = this.GetLineByNum(buf, len, n);
                    if (tStr != "")
                    {
                        try
                        {
                            if (metervers == 1 || metervers == 2)
                            {

                                int pos = tStr.IndexOf('(') + 1;
                                // Only values exactly 13 characters long inside the parentheses
                                // are accepted, which is the flag plus YYMMDDhhmmss layout that
                                // BufToDateTime reads.
                                if (tStr.IndexOf(')') - pos != 13) { continue; }
                                                            // The prefix picks the event code: "C.51.1" to ".3"
                                                            // give 0, "C.52.1" to ".3" give 1, and "C.51.5",
                                                            // "C.51.6", "C.52.5", "C.52.6" give 317 to 320 in
                                                            // that order.
                                                            if (tStr.StartsWith("C.51.1"))
                                {
                                    eDT = BufToDateTime(tStr, pos);type_con = 0; goto Lend;
                                }
                                if (tStr.StartsWith("C.51.2"))
                                {
                                    eDT = BufToDateTime(tStr, pos);type_con = 0; goto Lend;
                                }
                                if (tStr.StartsWith("C.51.3"))
                                {
                                    eDT = BufToDateTime(tStr, pos);type_con = 0; goto Lend;
                                }
                                if (tStr.StartsWith("C.52.1"))
                                {
                                    eDT = BufToDateTime(tStr, pos);type_con = 1; goto Lend;
                                }
                                if (tStr.StartsWith("C.52.2"))
                                {
                                    eDT = BufToDateTime(tStr, pos);type_con = 1; goto Lend;
                                }
                                if (tStr.StartsWith("C.52.3"))
                                {
                                    eDT = BufToDateTime(tStr, pos); type_con = 1; goto Lend;
                                }

                                    if (tStr.StartsWith("C.51.5"))
                                    {
                                        eDT = BufToDateTime(tStr, pos);
                                        type_con = 317; goto Lend;
                                    }
                                    if (tStr.StartsWith("C.51.6"))
                                    {
                                        eDT = BufToDateTime(tStr, pos); 
                                        type_con = 318;
                                        goto Lend;
                                    }
                                    if (tStr.StartsWith("C.52.5"))
                                    {
                                        eDT = BufToDateTime(tStr, pos);
                                        type_con = 319; goto Lend;
                                    }
                                    if (tStr.StartsWith("C.52.6"))
                                    {
                                        eDT = BufToDateTime(tStr, pos); 
                                        type_con = 320;
                                        goto Lend;
                                    }

                                    continue;

                                Lend:
                                if (eDT.CompareTo(dt_empty) != 0)
                                {
                                    if (eDT > dtLastData)
                                    {
                                        queryResult[cn++] = MainVar.MakeExecSQL("AddToLog", idSlaveFider.ToString() + ", '" + eDT.ToString(MainVar.cDTimeMiSec) + "'," + type_con.ToString());
                                    }
                                }
                                continue;
                            }
                            break;
                        }
                        catch
                        {
                            break;
                        }
                    }
                    if (n > 2) { break; }
                }
            }
            catch
            {
                WWErrors.ToConsole(this.Capt + ": Счетчик " + mSerial + ". Ошибка при чтении журнала событий" , new object[0]);
                }
            
            try
            {
                DBToolKit.sqlConn = DBToolKit.OpenConnection(DBToolKit.sqlConn);
                SQLQuery.ExecNonQueryNoDEMO(DBToolKit.sqlConn,this.queryResult);
            }
            catch
            {
                WWErrors.ToConsole(this.Capt + ": Счетчик " + mSerial + ".Ошибка записи журнала событий ", new object[0]);
            }
        }

        string GetSerial()
        {
            try
            {
                // Returns Nmeter as text. Any exception is rethrown as a WWErrors error carrying
                // this device's caption.
                return Nmeter.ToString();
            }
            catch (Exception e1)
            {
                string capt = this.Capt + ": Ошибка получения серийного номера";
                throw WWErrors.CatchException(e1, capt, ecErrors.Exception);
            }
        }

        public override void LoadProfileData()
        {
        }

        public override void LoadArchiveData()
        {
            // The archive pass also writes the event log through readEventData, and
            // GetLogEventData below has no body.
            GetArhiveData();
        }

        public override void LoadEnergyParam()
        {
        }

        public override void LoadLogEventData()
        {
            GetLogEventData();
        }
    }
}
