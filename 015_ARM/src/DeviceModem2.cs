/*
 * Drives an AT-command modem on a serial port as a device connection. The constructor reads
 * timeouts, the dial string, the retry count and two system parameters from the database. Open can
 * run a pre-command and an init string, switches to echo-off verbose replies, then dials until
 * CONNECT, until the retries run out, or until a reboot path re-enters Open. Close escapes to
 * command mode with +++ and sends ATH, and it records how long the data call lasted. current_try
 * and oneReboot are only ever incremented here, so the retry budget and the single reboot are
 * shared by every Open call on one instance. SendSms reuses the dial string as the SMS recipient.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace ARM
{
    public class DeviceModem2 : DeviceConnection
    {
        /// <summary>
        /// The shared unit seen as a Port. isTerminated checks for SerialPort2 with as, while
        /// Try_DTR_Reboot casts directly and relies on its catch if the cast fails.
        /// </summary>
        private Port comPort
        {
            get
            {
                return intUnit;
            }
        }

        /// <summary>
        /// Only element 0 is dialed. For example, "ATD123:extra" dials "ATD123".
        /// </summary>
        private string[] ArrayConnectString
        {
            get
            {
                return connectString.Split(':');
            }
        }

        /// <summary>
        /// Set in Close from dtCsdStart, which is stamped when CONNECT arrives.
        /// </summary>
        public TimeSpan CsdDuration => csd_duration;

        /// <summary>
        /// Values used: -1 before dialing, 0 connected, -6 failed or no data call, -7 busy, -8 read
        /// exception, 1 port banned after a failed registration. The dial loop repeats only while
        /// this is negative, so 1 also ends the retries.
        /// </summary>
        public int connect_result = -1;

        public string initString = "";

        private readonly string connectString = "";

        private readonly string AddCommand = "";

        /// <summary>
        /// Upper bound on dial attempts, compared with current_try.
        /// </summary>
        private readonly byte repeatRing;

        private readonly int pauseRing;

        /// <summary>
        /// Milliseconds to wait for the dial reply: 90 s by default, replaced by MODEM_TIMEOUT.
        /// </summary>
        private readonly int waitConnect;

        /// <summary>
        /// Reboot counter shared by the DTR path and the AT+CFUN path, so only the first of them
        /// ever reboots the modem.
        /// </summary>
        private int oneReboot;

        private int current_try;

        /// <summary>
        /// Port names or numbers from REBOOT_MODEM that may be rebooted after a quick dial failure.
        /// </summary>
        private List<string> RebootModem = new List<string>();

        protected TimeSpan csd_duration;

        protected DateTime dtCsdStart;

        public DeviceModem2(IDataReader myRead, Connect con) : base(myRead, con)
        {
            try
            {
                // Any parse failure here is rewrapped by the outer catch with the caption.
                timeOutR = uint.Parse(myRead["readtm"].ToString());
                timeOutW = uint.Parse(myRead["writetm"].ToString());
                delayHD = uint.Parse(myRead["writedelay"].ToString());
                connectString = myRead["ModemStr"].ToString();
                // A dial string of only whitespace is rejected as empty.
                if (string.IsNullOrEmpty(connectString.Trim()))
                {
                    WWErrors.ToConsole(ARM.Properties.CommonResource.logModemEmptyConnectString);
                    throw new Exception("EMPTY_INIT_STRING");
                }

                initString = "";
                // A leading '@' marks a pre-command token. For example, "@TC65CALL ATD123" gives
                // AddCommand "@TC65CALL" and connectString "ATD123". With no space, AddCommand is
                // the whole string and connectString is left unchanged.
                if (connectString[0] == '@')
                {
                    AddCommand = connectString.Split(' ')[0];
                    connectString = connectString.Replace(AddCommand + " ", "");
                }

                repeatRing = byte.Parse(myRead["repeatCnt"].ToString());
                // The config value is in seconds and is converted to milliseconds for
                // Thread.Sleep.
                pauseRing = Config.Instance.PauseRing * 1000;
                waitConnect = 90000;
                // The value is in seconds. An unparsable value makes TryParse yield 0, and that
                // value, like anything under 15, keeps 90 s. A value of 30 gives 30000 ms.
                object obj = SQLQuery.SelectScalar("select val from t_sysparam where paramname='MODEM_TIMEOUT'", DBToolKit.sqlConn);
                if (obj != null)
                {
                    int result;
                    int.TryParse(obj.ToString(), out result);
                    if (result >= 15)
                    {
                        waitConnect = result * 1000;
                    }
                }

                obj = SQLQuery.SelectScalar("select val from t_sysparam where paramname='REBOOT_MODEM'", DBToolKit.sqlConn);
                if (obj != null)
                {
                    // For example, "COM3, 5" becomes ["COM3","5"], matched later against
                    // comPort.Name or comPort.Number.
                    RebootModem = obj.ToString().Split(',').Select(x => x.Trim()).ToList();
                }

                // A failure to build the caption is ignored, so it cannot abort construction.
                try
                {
                    capt = myRead["nameports"]?.ToString() + " (modem device)";
                }
                catch (Exception)
                {
                }
            }
            catch (Exception ex)
            {
                // Every constructor failure leaves as a plain Exception carrying only the message
                // text of the original.
                throw new Exception(ARM.Properties.CommonResource.cParamReadError + Capt + " " + ex.Message);
            }
        }

        public override void Close()
        {
            // Nothing to hang up when no connection was opened.
            if (!isOpen)
            {
                return;
            }

            // "-" means no dialing is done, so there is no call to end.
            if (connectString == "-")
            {
                return;
            }

            int result;
            int attempt = 0;
            // The loop condition attempt < 0 is false after the first pass, so hang-up is tried
            // exactly once.
            do
            {
                if (attempt > 0)
                {
                    Thread.Sleep(pauseRing);
                }

                try
                {
                    // One second of silence before and after "+++" serves as the escape guard
                    // time. The reply to +++ is read and discarded.
                    Thread.Sleep(1000);
                    comPort.Write(timeOutW, delayHD, Encoding.GetEncoding(Device.CodePage).GetBytes("+++"));
                    comPort.Read(timeOutR);
                    Thread.Sleep(1000);
                    comPort.Write(timeOutW, delayHD, Encoding.GetEncoding(Device.CodePage).GetBytes("ATH\r"));
                }
                catch
                {
                }

                attempt++;
                // This read is outside the try, so a read exception leaves Close with isOpen still
                // true.
                string text = comPort.Read(timeOutR);
                // Hang-up counts as done on "OK", on any "0" in the reply, or on "cmd:".
                if (text.ToUpper().IndexOf("OK") != -1 || text.IndexOf("0") != -1 || text.IndexOf("cmd:") != -1)
                {
                    result = 0;
                }
                else
                {
                    result = -1;
                }
            } while (attempt < 0 && result != 0);

            // The duration is recorded even when hang-up fails, before the exception below.
            if (dtCsdStart != DateTime.MinValue)
            {
                csd_duration = DateTime.Now - dtCsdStart;
            }

            if (result != 0)
            {
                throw new Exception(ARM.Properties.CommonResource.cModemCloseError + Capt);
            }

            // isOpen is cleared only after a confirmed hang-up.
            isOpen = false;
        }

        public bool isTerminated()
        {
            // True only for a SerialPort2 with carrier checking on and carrier detect dropped.
            // Open then redials even though isOpen is set.
            return comPort as SerialPort2 != null && SerialPort2.CdHoldingCheck && !((SerialPort2)(object)comPort).sp.CDHolding;
        }

        public override void Open()
        {
            if (isOpen && !isTerminated())
            {
                return;
            }

            // initString is public and starts empty. "-" skips all of Open.
            if (initString == "-")
            {
                return;
            }

            string buf = "";
            string s;
            bool registered = false;
            string text;
            if (AddCommand != "" && AddCommand.Contains("TC65CALL"))
            {
                // The TC65CALL pre-command is handled by its own helper instead of being sent raw.
                Common.ModemConnection.Tc65Call(comPort);
            }
            else if (AddCommand != "")
            {
                // Other pre-commands are sent twice at 19200 baud, followed by a 15 s pause,
                // before the original rate is restored.
                uint baudRate = (uint)comPort.BaudRate;
                comPort.SetBoudRate(19200u);
                s = AddCommand;
                try
                {
                    comPort.Write(timeOutW, delayHD, Encoding.GetEncoding(Device.CodePage).GetBytes(s));
                    comPort.Write(timeOutW, delayHD, Encoding.GetEncoding(Device.CodePage).GetBytes(s));
                    Thread.Sleep(15000);
                    comPort.SetBoudRate(baudRate);
                    int attempt = 0;
                    s = "AT+COPS?\r";
                    // Polls AT+COPS? up to 10 times, 5 s apart. A read error leaves buf holding
                    // the previous reply.
                    do
                    {
                        Thread.Sleep(5000);
                        comPort.Write(timeOutW, delayHD, Encoding.GetEncoding(Device.CodePage).GetBytes(s));
                        try
                        {
                            buf = comPort.Read(timeOutR);
                        }
                        catch
                        {
                        }

                        // A reply containing "+COPS: 0," is taken as network registration.
                        if (buf.ToUpper().IndexOf("+COPS: 0,") != -1)
                        {
                            registered = true;
                            break;
                        }

                        attempt++;
                    } while (attempt < 10);
                    if (!registered)
                    {
                        // Thrown inside the try, so it reaches the caller wrapped with the
                        // pre-command in the message.
                        throw new Exception("Init error");
                    }
                }
                catch (Exception ex)
                {
                    string msgErr = Capt + ": " + ARM.Properties.CommonResource.cModemInitError + AddCommand;
                    throw WWErrors.CatchException(ex, true, true, msgErr);
                }
            }

            if (initString != "")
            {
                s = initString + "\r";
                try
                {
                    // The init string is written once, and then up to 5 replies are read looking
                    // for OK, a '0' or "cmd:".
                    int attempt = 0;
                    comPort.Write(timeOutW, delayHD, Encoding.GetEncoding(Device.CodePage).GetBytes(s));
                    do
                    {
                        buf = comPort.Read(timeOutR);
                        if (buf.ToUpper().IndexOf("OK") != -1 || buf.IndexOf("0") != -1 || buf.IndexOf("cmd:") != -1)
                        {
                            break;
                        }

                        attempt++;
                    } while (attempt < 5);
                    // Rechecked because the loop can also end by running out of attempts.
                    if (buf.ToUpper().IndexOf("OK") == -1 && buf.IndexOf("0") == -1 && buf.IndexOf("cmd:") == -1)
                    {
                        throw new Exception(ARM.Properties.CommonResource.cModemCommutationError);
                    }

                    Thread.Sleep(2000);
                }
                catch (Exception ex2)
                {
                    string msgErr2 = Capt + ": " + ARM.Properties.CommonResource.cModemCommutationErrorInit + initString;
                    throw WWErrors.CatchException(ex2, true, true, msgErr2);
                }
            }

            // With "-", Open stops after initialization and returns without setting isOpen.
            if (connectString == "-")
            {
                return;
            }

            s = ArrayConnectString[0] + "\r";
            connect_result = -1;
            text = string.Empty;
            // Echo off and verbose results, so the replies parsed below are text, not echoed
            // commands.
            comPort.Write(timeOutW, delayHD, Encoding.GetEncoding(Device.CodePage).GetBytes("ATE0V1\r"));
            try
            {
                text = comPort.Read(timeOutR);
            }
            catch
            {
            }
            
            // When the reply lacks OK, the spaced form is tried. If that also fails, a one-time
            // DTR reboot re-enters Open, and only if it did not succeed is the error thrown.
            if (!Config.Instance.ignoreATE0V1 && text.ToUpper().IndexOf("OK") == -1)
            {
                comPort.Write(timeOutW, delayHD, Encoding.GetEncoding(Device.CodePage).GetBytes("AT E0 V1\r"));
                try
                {
                    text = comPort.Read(timeOutR);
                }
                catch
                {
                }

                if (text.ToUpper().IndexOf("OK") == -1)
                {
                    if (Try_DTR_Reboot())
                    {
                        return;
                    }

                    Exception ex3 = new Exception(ARM.Properties.CommonResource.cModemError);
                    WWErrors.ToConsole(Capt + ": " + ARM.Properties.CommonResource.cModemErrorATE0V1 + " - " + text, ex3);
                    throw ex3;
                }
            }

            try
            {
                if (FuncClass.UseBalance())
                {
                    WWErrors.ToConsole(ARM.Properties.CommonResource.logBalanceResult + UspdModemRequesterThread.GetBalanceResult(comPort));
                }

                // current_try persists across calls, so a later Open call also pauses before its
                // first dial and may get fewer attempts.
                do
                {
                    if (current_try > 0)
                    {
                        WWErrors.ToConsole(Capt + ": " + ARM.Properties.CommonResource.cWaitBeforeReconect + string.Format("[{0}/{1}] (", current_try + 1, repeatRing) + pauseRing / 1000 + " " + ARM.Properties.CommonResource.cSecond + ")... ");
                        Thread.Sleep(pauseRing);
                    }

                    WWErrors.ToConsole(Capt + ": " + ARM.Properties.CommonResource.logCalling + " " + s.Replace('\r', ' '));
                    comPort.Write(timeOutW, delayHD, Encoding.GetEncoding(Device.CodePage).GetBytes(s));
                    // now and now2 bracket the dial reply. A failure answered in under 3 s
                    // triggers the reboot logic below.
                    DateTime now = DateTime.Now;
                    current_try++;
                    DateTime now2;
                    try
                    {
                        // The long waitConnect timeout covers the whole dial and handshake.
                        buf = comPort.Read((uint)waitConnect);
                        now2 = DateTime.Now;
                    }
                    catch (Exception ex4)
                    {
                        WWErrors.ToConsole(ARM.Properties.CommonResource.logOpenError, ex4);
                        // isOpen is forced true so that Close really sends the hang-up. If Close
                        // throws, the outer catch handles it, and otherwise -8 leads to the throw
                        // after the loop.
                        isOpen = true;
                        Close();
                        connect_result = -8;
                        break;
                    }
                    WWErrors.ToConsole(Capt + ": " + buf);
                    List<string> c = new List<string>
                    {
                        "NO DIALTONE",
                        "ERROR",
                        "NO CARRIER",
                        "3",
                        "4",
                        "6"
                    };
                    // "CONNEC" also matches CONNECT with a speed suffix. A reply starting with "1"
                    // is the numeric CONNECT code.
                    if (buf.ToUpper().IndexOf("CONNEC") != -1 || buf.IndexOf("1") == 0)
                    {
                        connect_result = 0;
                        dtCsdStart = DateTime.Now;
                        break;
                    }

                    // OK (numeric 0) ends a dial without a data call, e.g. a voice call: no
                    // connection. A failure reply holding a 0 still goes on to the list below.
                    if (buf.ToUpper().IndexOf("OK") != -1 || buf.IndexOf("0") != -1)
                    {
                        connect_result = -6;
                    }

                    // Failure texts and their numeric codes. A listed failure also logs the signal
                    // level before any reboot decision.
                    if (c.Any((string x) => buf.ToUpper().Contains(x)))
                    {
                        connect_result = -6;
                        CheckSignalLevel();
                        // Reboot handling applies only when the failure came back in under 3 s,
                        // the port is in REBOOT_MODEM, and this is the first try or config allows
                        // reboots on every try.
                        if ((now2 - now).TotalSeconds < 3.0 && RebootModem.Any((string x) => x == comPort.Name || x == comPort.Number.ToString()) && (current_try == 1 || !Config.Instance.UseRebootOnlyOnFirstTry))
                        {
                            // Post-increment: reboots holds the count before this failure, so 0 means
                            // no reboot has been tried yet.
                            int reboots = oneReboot;
                            oneReboot = reboots + 1;
                            // After one reboot, whether by DTR or AT+CFUN, a further quick failure
                            // checks registration instead of rebooting again.
                            if (reboots != 0)
                            {
                                WWErrors.ToConsole(Capt + ": Registration check(AT+CREG?)");
                                comPort.Write(timeOutW, delayHD, Encoding.GetEncoding(Device.CodePage).GetBytes("AT+CREG?\r"));
                                try
                                {
                                    text = comPort.Read((uint)waitConnect);
                                    WWErrors.ToConsole(Capt + ": " + text);
                                    // A registration status of 0 after the comma bans the port and
                                    // sets connect_result to 1, which stops the retries.
                                    if (Regex.Match(text, "\\+CREG: \\d+,\\s*0", RegexOptions.Multiline).Success)
                                    {
                                        WWErrors.ToConsole(Capt + ": Registration fail (+REG: x,0)");
                                        PoolController.BanPort(comPort);
                                        connect_result = 1;
                                    }
                                    else
                                    {
                                        WWErrors.ToConsole(Capt + ": Registration success (+REG: x,not 0)");
                                    }
                                }
                                catch (Exception ex5)
                                {
                                    WWErrors.ToConsole(Capt + ": Registration check error:" + ex5);
                                }
                            }
                            else
                            {
                                WWErrors.ToConsole(Capt + ": " + ARM.Properties.CommonResource.cModemReboot + " AT+CFUN=1,1");
                                // AT+CFUN=1,1 resets the modem. After 15 s and the configured
                                // wait, Open is re-entered, and its result stands as this call's
                                // result.
                                comPort.Write(timeOutW, delayHD, Encoding.GetEncoding(Device.CodePage).GetBytes("AT+CFUN=1,1\r"));
                                Thread.Sleep(15000);
                                try
                                {
                                    text = comPort.Read((uint)waitConnect);
                                    WWErrors.ToConsole(Capt + ": " + text);
                                    Thread.Sleep(Config.Instance.WaitModemReboot * 1000);
                                    Open();
                                    return;
                                }
                                catch (Exception ex6)
                                {
                                    WWErrors.ToConsole(ARM.Properties.CommonResource.cModemRebootError, ex6);
                                    // In a do-while, continue jumps to the loop condition, so this
                                    // failure counts as one spent attempt.
                                    continue;
                                }
                            }
                        }
                    }
                    else if (buf.ToUpper().IndexOf("BUSY") != -1 || buf.IndexOf("7") != -1)
                    {
                        connect_result = -7;
                    }
                } while (current_try < repeatRing && connect_result < 0);
            }
            catch (Exception ex7)
            {
                string msgErr3 = Capt + ":" + ARM.Properties.CommonResource.cModemCommunicationErrorInit + s;
                throw WWErrors.CatchException(ex7, false, true, msgErr3);
            }

            // Any non-zero result, including -8 and a ban, becomes an exception here.
            if (connect_result != 0)
            {
                throw new Exception(ARM.Properties.CommonResource.cModemCommutationError);
            }

            isOpen = true;
        }

        private bool Try_DTR_Reboot()
        {
            // The post-increment lets only the first call on this instance reboot, and it also
            // blocks the later AT+CFUN reboot.
            if (Config.Instance.RebootDTR && oneReboot++ == 0)
            {
                try
                {
                    WWErrors.ToConsole(MainVar.ToLang(Config.Instance.activeLanguage, "Спроба перезавантажити модем (DTR)...", "Attempting to reboot the modem (DTR)...", "Попытка перезагрузить модем (DTR)..."));
                    bool dtrEnable = ((SerialPort2)(object)comPort).sp.DtrEnable;
                    int tms = 100;
                    // Nine 100 ms low/high pulses, about 1.8 s in all. The loop ends with DTR
                    // high.
                    for (int j = 0; j < 9; j++)
                    {
                        ((SerialPort2)(object)comPort).sp.DtrEnable = false;
                        Thread.Sleep(tms);
                        ((SerialPort2)(object)comPort).sp.DtrEnable = true;
                        Thread.Sleep(tms);
                    }

                    // Restores DTR to low if it was low before the pulses.
                    if (!dtrEnable)
                    {
                        ((SerialPort2)(object)comPort).sp.DtrEnable = false;
                    }

                    Thread.Sleep(Config.Instance.WaitModemReboot * 1000);
                    // Any exception here, including one from the re-entered Open or the cast, is
                    // swallowed and reported as false, so the caller throws its own error.
                    Open();
                    return true;
                }
                catch
                {
                }
            }

            return false;
        }

        public override void SendSms(string message)
        {
            // The message is transliterated before sending in SMS text mode.
            string text = Translit.ToTranslit(message);
            // Strips any leading run of the characters a, t and d. For example, "ATDT0501234567"
            // becomes "0501234567", because 't' is also stripped.
            string number = connectString.ToLower().TrimStart('a', 't', 'd');
            // The replies to these commands are discarded.
            SendCommand("AT+CMGF=1\r");
            SendCommand("AT+CMGS=\"" + number + "\"\r");
            SendCommand(text);
            // Ctrl-Z ends the message body, and the 3 s sleep gives the modem time to send it.
            SendCommand(string.Format("{0}", '\u001a'));
            Thread.Sleep(3000);
        }

        /// <summary>
        /// Errors from writing or reading yield an empty string rather than an exception.
        /// </summary>
        private string SendCommand(string command)
        {
            try
            {
                comPort.Write(timeOutW, delayHD, Encoding.GetEncoding(Device.CodePage).GetBytes(command));
                return comPort.Read(timeOutR);
            }
            catch
            {
            }

            return string.Empty;
        }

        private void CheckSignalLevel()
        {
            try
            {
                comPort.Write(timeOutW, delayHD, Encoding.GetEncoding(Device.CodePage).GetBytes("AT+CSQ\r"));
                // CR and LF become spaces so the reply can be searched as one line.
                string s = comPort.Read((uint)waitConnect).Replace('\r', ' ').Replace('\n', ' ');
                // The offset 6 assumes the reply begins with "+CSQ: ". For example, "+CSQ: 17,99
                // OK" has its first comma at index 8, so Substring(6, 2) gives "17". If parsing
                // fails, the flattened raw reply is logged, and if Substring throws, the catch
                // logs the error.
                if (s.Contains("+CSQ:") && s.Contains("OK") && int.TryParse(s.Substring(6, s.IndexOf(',') - 6).Trim(), out var result))
                {
                    s = result + " (0..31)";
                }

                WWErrors.ToConsole(Capt + ": " + ARM.Properties.CommonResource.logSignalLevelResult + " = " + s);
            }
            catch (Exception ex)
            {
                WWErrors.ToConsole(Capt + ": " + ARM.Properties.CommonResource.logSignalLevelGetError + " - " + ex.Message);
            }
        }
    }
}
