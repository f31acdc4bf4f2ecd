/*
 * Drives a serial modem link: opens and configures the port, optionally wakes the modem with a
 * start string, can read the SIM balance by dialling an operator-specific string, then waits for
 * carrier and collects incoming data. CreateConnection must run first; it leaves the modem with
 * echo off and numeric result codes, which the code-string comparisons below rely on. Incoming
 * bytes reach OnComReceive either through the DataReceived handler passed to CreateConnection or
 * through the polling loop in startReceivingCom. Received bytes accumulate in the
 * ModemSerialPort's own buffer and index until packetReceived is set.
 */
using System;
using System.Runtime.InteropServices;
using System.Data;
using System.Text;
using System.Threading;
using System.IO.Ports;

namespace ARM
{
    /// <summary>
    /// Класс потока для каждого доступного клиента в процессе выполнения программного средства RequesterUV
    /// </summary>
    public class UspdModemRequesterThread
    {
        public readonly static int TIMEOUT_WRITE = 20000;
        public readonly static int TIMEOUT_READ  = 20000;
        public readonly static int TIMEOUT_GET_BALANCE = 5000;
        public readonly static int TIMEOUT_BEFORE_HANDSHAKE = 0;
        /// <summary>
        /// Deadline in milliseconds for carrier detect after the init string is sent (120000 ms is
        /// two minutes); used with DateTime.AddMilliseconds in CreateConnection.
        /// </summary>
        public readonly static int TIMEOUT_HANDSHAKE = 120000;
        /// <summary>
        /// Pause in milliseconds after the carrier wait, before CreateConnection returns the port.
        /// </summary>
        public readonly static int TIMEOUT_AFTER_HANDSHAKE = 3000;
        public readonly static int TIMEOUT_DATA_RECEIVE = 120000;

        public readonly static uint WM_USPD_MODEM_DONE = 0x7D1;
        public              Thread thread;

        /// <summary>
        /// Forwards unchanged to ecLogger.SendMessage.
        /// </summary>
        public static IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam) { return ecLogger.SendMessage(hWnd, Msg, wParam, lParam); }


        /// <summary>
        /// Sets the language and decimal separator on the calling thread, then starts a worker
        /// thread that receives param.
        /// </summary>
        public UspdModemRequesterThread(Object param)
        {
            MainVar.SetLanguage(Config.Instance.activeLanguage);
            FuncClass.SetDecSeparator(".");
            // ParameterizedThreadStart needs a method taking one object, so the ThreadFunc(Object)
            // overload is the one bound here.
            thread            = new Thread(new ParameterizedThreadStart(ThreadFunc));
            thread.Start(param);
        }

        /// <summary>
        /// Parameterless entry point: the current thread's Name is passed on as the parameter.
        /// </summary>
        public static void ThreadFunc()
        {
            ThreadFunc(System.Threading.Thread.CurrentThread.Name);
        }

        /// <summary>
        /// Runs on the worker thread; the language is set again there before handing off to
        /// FuncClass.ThreadFunc with the flag true.
        /// </summary>
        public static void ThreadFunc(Object param)
        {
            MainVar.SetLanguage(Config.Instance.activeLanguage);
            FuncClass.ThreadFunc(param, true);
        }

        /// <summary>
        /// Serves both as a DataReceived handler and as the body of the polling loop, which passes
        /// null for e; e is never read. Until rsConnection is true, each call consumes one result
        /// line and checks it for a connect code. Afterwards every call appends raw bytes. Any
        /// exception, including a ReadTo timeout, clears rsConnection, so the next call starts
        /// looking for a connect code again.
        /// </summary>
        public static void OnComReceive(Object sender, SerialDataReceivedEventArgs e)
        {
            ModemSerialPort RS = (ModemSerialPort)sender;
            try
            {
                byte[] buff = new byte[MainVar.LengthRequesterBuf];
                if (RS.rsConnection)
                {
                    AppendData(RS, buff);
                }
                else
                {
                    // With ATE0V0 active the modem answers with a bare numeric code followed by
                    // CR. ReadTo drops the CR and Trim removes only NUL characters, so
                    // isConnectCode compares the exact digits.
                    string recieved = RS.ReadTo("\r").Trim(new char[] { '\0' });
                    FuncClass.DumpIt(recieved, true);
                    RS.rsConnection = isConnectCode(recieved);
                    if (RS.rsConnection)
                    {
                        // Bytes that follow the connect line in the same burst are picked up
                        // straight away instead of waiting for the next event.
                        AppendData(RS, buff);
                    }
                }
            }
            catch
            {
                RS.rsConnection = false;
            }
        }

        /// <summary>
        /// Copies pending bytes into RS.MODEM_DATA starting at RS.MODEM_INDX. When use101 is false,
        /// the first four bytes of a packet are a length header that is read into
        /// OriginalPackSizeBuf. The header may arrive in pieces. For example, if two bytes come
        /// first, OriginalPackSizeSize becomes 2 and the method returns. On the next call the
        /// remaining two are read, the Int32 is built in BitConverter (machine) byte order, and the
        /// four header bytes are copied into MODEM_DATA before the body.
        /// </summary>
        private static void AppendData(ModemSerialPort RS, byte[] buf)
        {
            if (RS.BytesToRead != 0)
            {
                if (!RS.use101 && RS.OriginalPackSizeSize < 4)
                {
                    int length = RS.Read(RS.OriginalPackSizeBuf, RS.OriginalPackSizeSize, 4 - RS.OriginalPackSizeSize);
                    // Logs the header span starting at the offset it had before this read, because
                    // OriginalPackSizeSize is only advanced on the next line.
                    FuncClass.DumpIt(BitConverter.ToString(RS.OriginalPackSizeBuf, RS.OriginalPackSizeSize, 4 - RS.OriginalPackSizeSize), true);
                    RS.OriginalPackSizeSize += length;
                    if (RS.OriginalPackSizeSize >= 4)
                    {
                        RS.OriginalPackSize = BitConverter.ToInt32(RS.OriginalPackSizeBuf, 0);
                        for (int i = 0; i < RS.OriginalPackSizeSize; i++)
                        {
                            RS.MODEM_DATA[RS.MODEM_INDX + i] = RS.OriginalPackSizeBuf[i];
                        }
                        RS.MODEM_INDX += RS.OriginalPackSizeSize;
                    }
                    else
                    {
                        return;
                    }
                }
                // A read of zero bytes leaves the buffer unchanged, so a header that ends exactly
                // at the end of a burst is harmless.
                int readed = RS.Read(buf, 0, RS.BytesToRead);
                if (readed != 0)
                {
                    FuncClass.DumpIt(BitConverter.ToString(buf, 0, readed), true);
                    for (int i = 0; i < readed; i++)
                    {
                        RS.MODEM_DATA[RS.MODEM_INDX + i] = buf[i];
                    }
                    RS.MODEM_INDX += readed;
                    // The packet counts as complete once the stored bytes reach body length plus
                    // header length. For example, a header value of 100 with a four-byte header
                    // completes at MODEM_INDX 104 when starting from zero. When use101 is true the
                    // header is not parsed here, so both fields keep whatever values they were
                    // given elsewhere.
                    if (RS.MODEM_INDX >= RS.OriginalPackSize + RS.OriginalPackSizeSize)
                    {
                        RS.packetReceived = true;
                    }
                }
            }
        }
        
        /// <summary>
        /// Sends a text-mode SMS. AT+CMGF=1 selects text mode, AT+CMGS opens the message for the
        /// given number, and the body is ended with Ctrl-Z (0x1A), which submits it. Replies are
        /// read only to drain the port and are discarded. Fixed pauses of 500, 500 and 2000 ms
        /// stand in for waiting on the prompt and result, and every error is swallowed.
        /// </summary>
        public static void SendSms(SerialPort RS, string smsMsg, string smsNum)
        {
            try
            {
                string commandString = "AT+CMGF=1" + "\r" ;
                RS.Write(commandString);
                Thread.Sleep(500);
                string ss = RS.ReadExisting();
                commandString = "AT+CMGS=" + smsNum + "\r";
                RS.Write(commandString);
                Thread.Sleep(500);
                ss = RS.ReadExisting();
                RS.Write(smsMsg + "\x001A");
                Thread.Sleep(2000);
                ss = RS.ReadExisting();  
            }
            catch { }
        }

        /// <summary>
        /// Same AT sequence as the SerialPort overload, sent through SerialPort2's Write and Read
        /// calls with fixed numeric arguments.
        /// </summary>
        public static void SendSms(SerialPort2 RS, string smsMsg, string smsNum)
        {
            try
            {
                string commandString = "AT+CMGF=1" + "\r";
                RS.Write(1000, 300, Encoding.ASCII.GetBytes(commandString));
                Thread.Sleep(500);
                string ss = RS.Read(1000);
                commandString = "AT+CMGS=" + smsNum + "\r";
                RS.Write(1000, 300, Encoding.ASCII.GetBytes(commandString));
                Thread.Sleep(500);
                ss = RS.Read(1000);
                RS.Write(1000, 300, Encoding.ASCII.GetBytes(smsMsg + "\x001A"));
                Thread.Sleep(2000);
                ss = RS.Read(1000);  
            }
            catch { }
        }

        /// <summary>
        /// Asks for the IMSI with AT+CIMI and returns the first token of the reply, after CR and LF
        /// are turned into spaces and the text is trimmed. It falls back to fifteen zeros when the
        /// token is empty or any call throws.
        /// </summary>
        public static string getImsi(SerialPort RS)
        {
            string result = "000000000000000";
            try
            {
                RS.Write("AT+CIMI\r");
                Thread.Sleep(500);
                string r = RS.ReadExisting();
                string r2 = r.Replace('\r', ' ').Replace('\n', ' ').Trim().Split(new char[]{' '})[0];
                if(r2.Length > 0){
                    result = r2;   
                }
            }
            catch { }
            return result;
        }

        /// <summary>
        /// Same parsing as the SerialPort overload; only the read call differs.
        /// </summary>
        public static string getImsi(SerialPort2 RS)
        {
            string result = "000000000000000";
            try
            {
                RS.Write(1000, 300, Encoding.ASCII.GetBytes("AT+CIMI\r"));
                Thread.Sleep(500);
                string r = RS.Read(Config.Instance.useDump_, 1000, true);
                string r2 = r.Replace('\r', ' ').Replace('\n', ' ').Trim().Split(new char[] { ' ' })[0];
                if (r2.Length > 0)
                {
                    result = r2;
                }
            }
            catch { }
            return result;
        }

        /// <summary>
        /// Parses a balance reply, decides whether to send a low-balance SMS, and returns a display
        /// string. The IMSI is read first and serves as the database key for the SMS-sent flag.
        /// Parsing takes the second comma field, removes quotes, keeps the text before "grn" and
        /// takes its last word. For example, the reply text `+CUSD: 0,"Balans 12.50 grn",15` yields
        /// 12.5. Any parse or database failure returns the Russian text meaning "could not obtain".
        /// </summary>
        public static string CheckAndSendSms(string result, object RS)
        {
            try
            {
                string gsmGsmID;
                if (RS is SerialPort)
                {
                    gsmGsmID = getImsi((SerialPort)RS);
                }
                else
                {
                    gsmGsmID = getImsi((SerialPort2)RS);
                }
                string value = result.Split(new char[] { ',' })[1].Replace('"', ' ').Trim();
                value = value.Split(new string[] { "grn" }, StringSplitOptions.RemoveEmptyEntries)[0].Trim();
                string[] arr = value.Split(new char[] { ' ' });
                value = arr[arr.Length - 1].Trim();
                float valF = float.Parse(value.Replace(',', '.'));
                // An SMS goes out only when the balance is below the configured minimum and the
                // flag for this IMSI is not already set. When a low balance is still flagged,
                // nothing further is sent.
                bool balanceLow = valF < ModuleDB.GetMinBalance();
                bool smsSended = ModuleDB.isBalanceSmsSend(gsmGsmID);
                if (balanceLow && !smsSended)
                {
                    string smsNumber = ModuleDB.GetSmsPhone();
                    string smsMsg = String.Format("Message from RalroLor: Warning! SIM-Balance = {0} {1}", valF, "grn");
                    if( smsNumber.Length > 0)
                    {
                        if (RS is SerialPort)
                        {
                            SendSms((SerialPort)RS, smsMsg, smsNumber);
                        }
                        else
                        {
                            SendSms((SerialPort2)RS, smsMsg, smsNumber);
                        }
                        // The logged value is in hundredths, so 12.5 is stored as 1250. Nothing is
                        // logged when no SMS phone number is configured.
                        WWErrors.ToDbLog(gsmGsmID, -14, -1, MainVar.DbLogMessageType.Sms, (int)(valF * 100));
                    }
                }
                // A flagged IMSI whose balance is back at or above the minimum is reset, so a
                // later drop can trigger another SMS.
                if(smsSended && !balanceLow)
                {
                    ModuleDB.BalanceRestore(gsmGsmID);
                }
                return valF.ToString() + " гривень";
            }
            catch { }
            return "Не удалось получить";
        }

        /// <summary>
        /// Reads the operator name from the third comma field of AT+COPS?, for example "KYIVSTAR"
        /// from `+COPS: 0,0,"KYIVSTAR",2`, and turns it into a dial string with
        /// FuncClass.GetBallanceString. It then sends ATD with a trailing semicolon. If the reply
        /// contains numeric "0" or "ok" followed by CR, it waits 10 s and hands the next reply to
        /// CheckAndSendSms. Otherwise the raw dial reply is returned, and exceptions come back as
        /// the error resource plus the message.
        /// </summary>
        public static string GetBalanceResult(SerialPort RS)
        {
            try
            {
                //AT+COPS?
                //+COPS: 0, 0, «UMC UA», 2
                Thread.Sleep(300);
                string commandString = "AT+COPS?" + "\r";
                RS.Write(commandString);
                Thread.Sleep(500);
                string ss = RS.ReadExisting();
                string[] arr = ss.Split(new char[] { ',' });
                if (ss.IndexOf("COPS") == -1 || arr == null || arr.Length < 3)
                {
                    throw new Exception(ARM.Properties.CommonResource.cSimOperatorError);
                }
                string hns = FuncClass.GetBallanceString(arr[2].Split(new char[] { '"' })[1]);
                //+COPS: 0,0,"KYIVSTAR",2
                commandString = "ATD" + hns + ";" + "\r";
                RS.Write(commandString);
                Thread.Sleep(500);
                ss = RS.ReadExisting();
                if (ss.IndexOf("0\r") != -1 || ss.ToLower().IndexOf("ok\r") != -1 )
                {
                    Thread.Sleep(10000);
                    ss = RS.ReadExisting();
                    ss = CheckAndSendSms(ss, RS); 
                }
                return ss;
            }
            catch (Exception ex)
            {
                return ARM.Properties.CommonResource.cGetBalanceError + ex.Message;
            }
        }

        public static string GetBalanceResult(Port RS)
        {
            try
            {
                // A non-empty AT_BALANCE value in t_sysparam is sent as the complete dial command,
                // and the operator lookup is skipped.
                string ATD = ModuleDB.SelectString("select val from t_sysparam where paramname = 'AT_BALANCE'");
                if (string.IsNullOrEmpty(ATD))
                {
                    RS.Write(1000, 300, Encoding.ASCII.GetBytes("AT+COPS?" + "\r"));
                    Thread.Sleep(300);
                    string ss = RS.Read(1000);
                    string[] arr = ss.Split(new char[] { ',' });
                    if (ss.IndexOf("COPS") == -1 || arr.Length < 3)
                    {
                        throw new Exception(ARM.Properties.CommonResource.cSimOperatorError);
                    }
                    string operatorName = string.Empty;
                    try
                    {
                        // If the reply has no quoted name, operatorName stays empty and is still
                        // passed to GetBallanceString.
                        operatorName = arr[2].Split(new char[] { '"' })[1];
                    }
                    catch { }
                    //+COPS: 0,0,"KYIVSTAR",2
                    ATD = "ATD" + FuncClass.GetBallanceString(operatorName) + ";";
                }
                RS.Write(1000, 300, Encoding.ASCII.GetBytes(ATD + "\r"));
                Thread.Sleep(300);
                string result = RS.Read(1000);
                // Unlike the SerialPort overload, the whole reply must equal "0" or "ok"
                // (case-insensitive); the balance text is then awaited with a 15000 argument.
                if (result == "0" ||
                    result.ToLower() == "ok")
                {
                    result = RS.Read(15000);
                    WWErrors.ToConsole(result, Config.Instance.useDump_);
                    result = CheckAndSendSms(result, RS);
                }
                return result;
            }
            catch (Exception ex)
            {
                return ARM.Properties.CommonResource.cGetBalanceError + ex.Message;
            }
        }

        /// <summary>
        /// Opens RS with 8N1, no flow control and DTR/RTS raised, using the given read and write
        /// timeouts. It runs the optional start sequence, the AT setup, the optional balance check
        /// and the init string, then waits for carrier. The new port is both assigned through ref
        /// and returned. ReceivedBytesThreshold of 1 makes DataReceived fire for every arriving
        /// byte.
        /// </summary>
        public static ModemSerialPort CreateConnection(string modemInitString, int RSPort, int RSSpeed, bool use101, ref ModemSerialPort RS, SerialDataReceivedEventHandler handle, bool useB, int rtm, int wtm)
        {
            string commandString;
            bool useBalance = useB;
            RS = new ModemSerialPort();
            RS.BaudRate = RSSpeed;
            RS.use101 = use101;
            RS.PortName = Common.Rs232Connection.PortName(RSPort);
            RS.ReceivedBytesThreshold = 1;
            RS.WriteTimeout = wtm;
            RS.ReadTimeout = rtm;
            RS.DataBits = 8;
            RS.StopBits = StopBits.One;
            RS.Handshake = Handshake.None;
            RS.Parity = Parity.None;
            RS.DtrEnable = true;
            RS.RtsEnable = true;

            RS.Close();
            RS.Open();
            RS.DiscardInBuffer();            
            DateTime dt;

            string modemStartString = "";
            // An init string starting with '@' carries a start token up to the first space, which
            // is split off before the rest is sent. An empty modemInitString throws
            // IndexOutOfRangeException here.
            if (modemInitString[0] == '@')
            {
                modemStartString = modemInitString.Split(new char[] { ' ' })[0];
                modemInitString = modemInitString.Replace(modemStartString + " ", "");
            }           

            if(modemStartString != "" && modemStartString.Contains("TC65CALL"))
            {
                Common.ModemConnection.Tc65Call(new Common.Rs232Connection(RS));
            }
            else if (modemStartString != "")
            {
                // The start token is sent twice at a fixed 19200 baud, followed by a 10 s pause.
                // The port is then reopened at the configured speed, and AT+COPS? is polled up to
                // ten times at 5 s intervals until "+COPS: 0," appears. Failure raises the
                // modem-init error with the start token, wrapping the inner exception.
                RS.Close();
                int baudRate = RS.BaudRate;
                RS.BaudRate = 19200;
                RS.Open();
                try
                {
                    RS.Write(modemStartString);
                    RS.Write(modemStartString);
                    Thread.Sleep(10000);
                    RS.Close();
                    RS.BaudRate = baudRate;
                    RS.Open();
                    string init = "AT+COPS?" + "\r";
                    string res = "";
                    bool initOk = false;
                    int count = 0;
                    do
                    {
                        Thread.Sleep(5000);
                        RS.Write(init);
                        try
                        {
                            res = RS.ReadExisting();
                        }
                        catch { }
                        if (res.ToUpper().IndexOf("+COPS: 0,") != -1)
                        {
                            initOk = true;
                            break;
                        }
                        count += 1;
                    }while(count < 10);
                    if (!initOk)
                    {
                        throw new Exception("Init error");
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception(ARM.Properties.CommonResource.cModemInitError + modemStartString, ex);
                }
            }
            
            // AT&D2 ties DTR to hangup. ATE0V0 turns off echo and selects numeric result codes,
            // which is why replies are compared with "0" and with the digit codes in
            // isConnectCode.
            commandString = "AT&D2\r";
            RS.Write(commandString);
            Thread.Sleep(300);
            RS.ReadExisting();
            commandString = "ATE0V0\r";
            RS.Write(commandString);
            Thread.Sleep(300);
            RS.ReadExisting();

            // The balance check runs before the handler is attached, so its replies are read
            // directly and not taken by OnComReceive.
            if (useBalance)
            {
                WWErrors.ToConsole(ARM.Properties.CommonResource.logBalanceResult + GetBalanceResult(RS));
            }
            // In use101 mode no handler is attached; the connect code is read synchronously after
            // the carrier wait instead.
            if (!use101)
            {
                RS.DataReceived += handle;
            }
            
            Thread.Sleep(TIMEOUT_BEFORE_HANDSHAKE);
            
            FuncClass.DumpIt(modemInitString, false);
            RS.Write(modemInitString + "\r");
            dt = DateTime.Now.AddMilliseconds(TIMEOUT_HANDSHAKE);
            // Busy-waits on carrier detect up to TIMEOUT_HANDSHAKE. On timeout it simply
            // continues, without raising an error.
            while (!RS.CDHolding)
            {
                if (dt < DateTime.Now)
                {
                    break;
                }
            }
            if (use101)
            {
                // Blocks for one result line within ReadTimeout; a timeout propagates out of
                // CreateConnection as an exception.
                string recieved = RS.ReadTo("\r").Trim(new char[] { '\0' });
                FuncClass.DumpIt(recieved, true);
                RS.rsConnection = isConnectCode(recieved);
            }
            Thread.Sleep(TIMEOUT_AFTER_HANDSHAKE);
            return RS;
        }

        /// <summary>
        /// Polls OnComReceive every TIMEOUT_READ / 2 ms (10000 ms) for the lifetime of the thread.
        /// OnComReceive swallows its own errors, so the loop ends only if the cast fails or the
        /// sleep is interrupted.
        /// </summary>
        public static void startReceivingCom(Object _RS)
        {
            try
            {
                ModemSerialPort RS = (ModemSerialPort)_RS;
                while (true)
                {
                    OnComReceive(RS, null);
                    Thread.Sleep(TIMEOUT_READ / 2);
                }
            }
            catch { }

        }

        /// <summary>
        /// Returns true only for the exact strings listed: "1" and a fixed set of codes between 10
        /// and 70. "0", "2" to "9", any code not listed (such as "13" or "14"), padded text and
        /// null all give false.
        /// </summary>
        public static bool isConnectCode(string s)
        {
            if (s == "1" ||
                s == "10" ||
                s == "11" ||
                s == "12" ||
                s == "15" ||
                s == "16" ||
                s == "17" ||
                s == "22" ||
                s == "24" ||
                s == "25" ||
                s == "26" ||
                s == "27" ||
                s == "28" ||
                s == "29" ||
                s == "30" ||
                s == "32" ||
                s == "34" ||
                s == "36" ||
                s == "37" ||
                s == "38" ||
                s == "39" ||
                s == "40" ||
                s == "42" ||
                s == "44" ||
                s == "46" ||
                s == "47" ||
                s == "48" ||
                s == "49" ||
                s == "50" ||
                s == "52" ||
                s == "54" ||
                s == "56" ||
                s == "57" ||
                s == "58" ||
                s == "59" ||
                s == "60" ||
                s == "62" ||
                s == "64" ||
                s == "66" ||
                s == "67" ||
                s == "68" ||
                s == "69" ||
                s == "70"
                )
                return true;
            return false;
        }

    }
}
