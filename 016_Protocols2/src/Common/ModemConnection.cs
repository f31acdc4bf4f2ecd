/*
 * Drives a modem over the serial link inherited from Rs232Connection, using Hayes AT commands to
 * dial out or wait for an incoming call, and to send text-mode SMS. Open and SendSms both open the
 * base port, hang up any earlier session with CloseSession, then run Init. Init may first pass a
 * leading '@' command from the call string to a TC65 midlet or a modem script, then sets echo,
 * result-code and DTR options. Open then waits for carrier detect and scans the buffered replies
 * for a numeric connect code, handing the outcome to Reopen.
 */
using System;
using System.Threading;

namespace Common
{
	public class ModemConnection : Rs232Connection
    {
        #region Переменные и Константы
        /// <summary>
        /// Holds the dial command, or the SMS recipient in SendSms, after TranslateCallString has
        /// stripped any leading '@' token.
        /// </summary>
        public string CallString;
        public string AddCommand;
        /// <summary>
        /// Makes Init send its commands only once per object; nothing resets it, so later opens
        /// skip setup.
        /// </summary>
        bool WasInit=false;
        public const string ConstTc65Changemode="TC65CALL";
        /// <summary>
        /// Milliseconds an active (dialling) connection waits for carrier detect; a passive one
        /// waits without limit.
        /// </summary>
        public uint HandshakeTm = 35000;
    
        public const int ConstTc65BaudRate=115200;
        #endregion

        #region Конструкторы

    #region	ToString
        public override string ToString()
        {
            return ARM.Properties.CommonResource.cModemConnection+Name+")";
        }
    #endregion

        public ModemConnection(string callString, string portNum, int boundRate,bool isActive ):base(portNum,boundRate)
        {
            TranslateCallString(callString);
            active=isActive;
            Name="com"+portNum;

        }

        public ModemConnection(string callString, string portNum, int boundRate,bool isActive, int writetm, int readtm ):base(portNum,boundRate, writetm, readtm)
        {
            TranslateCallString(callString);
            active=isActive;
            Name="com"+portNum;

        }

        void TranslateCallString(string callString)
        {
            CallString= callString;
            if (!string.IsNullOrEmpty( CallString) && CallString[0]=='@')
            {
                AddCommand=CallString.Split(' ')[0];
                CallString=CallString.Replace(AddCommand+" ","");
            }
    
        }
        #endregion

        #region Init
        void Init()
        {
            if (WasInit) return;
            if (!string.IsNullOrEmpty(AddCommand))
            {
                
                // An AddCommand containing TC65CALL goes through Tc65Call; any other '@' command
                // is sent by ChangeSim.
                if (AddCommand.Contains(ConstTc65Changemode))
                    Tc65Call(this);
                else ChangeSim();
            }

            // V0 makes the modem reply with numeric result codes, which isConnectCode expects.
            SendCommand("ATE0V0\r");
            SendCommand("AT&D2\r");
            // Only a passive connection enables auto-answer, so it can pick up the incoming call
            // while Open waits for carrier.
            if (!active)
            {
            SendCommand("ATS0=1\r");
            }
            SendCommand("AT&W\r");
            WasInit=true;
        }

    public static void Tc65Call(ISimpleConnection port)
    {
        try
        {
            port.WriteLine(ConstTc65Changemode);
            // A null reply becomes empty text, which fails the check below and throws.
            string ers=port.ReadLine_Null();
            if (ers!=null)
                ers=ers.ToUpper();
            else ers="";
            // A reply containing "0", "OK" or "ERROR" is accepted; anything else, including empty
            // text, throws.
            if (ers.Contains("0")|| ers.Contains("OK") || ers.Contains("ERROR"))
            {
                return;
            }

            throw new Exception(ARM.Properties.CommonResource.cMidletError + ers + ']');
        }
        catch(Exception ex)
        {
            // Every failure, including the midlet error thrown just above, is rethrown with the
            // TC65 message and the full text of the caught exception.
            throw new Exception( ARM.Properties.CommonResource.cTC65Error + ex);
        }
    }

        /// <summary>
        /// Reopens the port at 19200 baud and writes AddCommand twice. It then restores the
        /// original rate and polls AT+COPS? until a reply holds "+COPS: 0,"; otherwise it throws,
        /// wrapped with the init error and AddCommand.
        /// </summary>
        void ChangeSim()
        {
            port.Close();
            int oldBaudRate=port.BaudRate;
            
            port.BaudRate = 19200;
            port.Open();
            try
			{
				port.Write(AddCommand);
                Log(AddCommand, ARM.MsgType.TRACE);
				port.Write(AddCommand);
                Log(AddCommand, ARM.MsgType.TRACE);
				Thread.Sleep(10000); // даем время отработать скрипту на модеме
				port.Close();
				port.BaudRate = oldBaudRate;
				port.Open();
				string answer="";
				bool OpIsOk=false;
				int i=0;
				do
				{
					Thread.Sleep(5000);
					port.Write("AT+COPS?\r");
                    Log(AddCommand, ARM.MsgType.TRACE);
					try
					{
						answer = port.ReadExisting();
                        Log(answer, ARM.MsgType.TRACE, 1);
					}
					catch  {}
					// If ReadExisting throws, answer keeps its previous value.
					if (answer.ToUpper().IndexOf("+COPS: 0,")!=-1)
					{
						OpIsOk=true;
						break;
					}

			
					// Ten tries at 5 s each limit polling to about 50 s after the 10 s script
					// wait.
					if (++i >= 10)
					{
						break;
					}
				} while(true);

				if (! OpIsOk)
				{
					throw new Exception("Init error");
				}
		
			}
			catch (Exception ex)
			{
				throw new Exception( ARM.Properties.CommonResource.cInitModemError + AddCommand, ex);
			}
        }
        #endregion
        #region Open-Close
        public override ARM.ecErrors Open()
        {
            LastException = null;
            ARM.ecErrors err = base.Open();
            if (err == ARM.ecErrors.NO_ERRORS && port != null && port.IsOpen)
            {
                try
                {
                    // Hanging up first clears any call left on the modem before setup and
                    // dialling.
                    CloseSession();
                    Init();
                    if (active)
                    {

                        SendCommand(CallString + "\r");
                    }
                    DateTime tm=DateTime.Now.AddMilliseconds(HandshakeTm);
                    while (!port.CDHolding)
                    {
                        // Only active connections time out here; a passive one loops until carrier
                        // appears.
                        if (active && tm< DateTime.Now) break;

                        Thread.Sleep(1000);
                    }

                    Thread.Sleep(2000);
                    // Failure is assumed until a connect code appears. Lines are read while bytes
                    // remain, so a reply "1" sets NO_ERRORS and stops reading.
                    err = ARM.ecErrors.CreateConnectionFail;
                    while (port.BytesToRead>0)
                    {
                        string s = ReadLine();
                        Log(s, ARM.MsgType.TRACE, 1);

                        if (isConnectCode(s))
                        {
                            err = ARM.ecErrors.NO_ERRORS;
                            break;
                        }
                    }

                }
                catch (Exception ex)
                {
                    err = ARM.ecErrors.CreateConnectionFail;
                    this.LastException = ex;
                }
            }
            return  Reopen(err);
        }

        /// <summary>
        /// Swallows any exception and returns "", so setup and hang-up commands never abort Open.
        /// SendCommandOrThrow lets errors reach SendSms's catch.
        /// </summary>
        string SendCommand(string command)
        {
        
            try
            {
                port.Write(command);
    
                Log(command, ARM.MsgType.TRACE);
                // The 300 ms pause gives the modem time to answer before ReadExisting takes
                // whatever has arrived.
                Thread.Sleep(300);
                string mess=port.ReadExisting();
                Log(mess, ARM.MsgType.TRACE,1);
                return mess;
    
            }
            catch{
            }
            return "";
    
        }

        string SendCommandOrThrow(string command)
        {
            port.Write(command);
            Log(command, ARM.MsgType.TRACE);
            Thread.Sleep(300);
            string mess=port.ReadExisting();
            Log(mess, ARM.MsgType.TRACE,1);
            return mess;
        }

        void CloseSession()
        {

            // One-second quiet periods around "+++" let the modem treat it as the escape to
            // command mode; ATH0 then hangs up and ATZ resets.
            Thread.Sleep(1000);
            SendCommand("+++");
        
            Thread.Sleep(1000);
            SendCommand("ATH0\r");
            SendCommand("ATZ\r");
        }

        public override ARM.ecErrors Close()
        {
            CloseSession();
            return base.Close();
        }
        #endregion
        #region IsConnectCode
        bool isConnectCode(string s)
        {

            // Only the last space-separated token counts: "\r\n1\r" yields "1" and true, while an
            // empty line yields "" and false.
            string[] sPartS=s.Replace('\r',' ').Replace('\n',' ').Trim().Split(' ');
            s=sPartS[(sPartS.Length-1)];

            Log("ConnectCode: " + s + "("+s.Length+")", ARM.MsgType.TRACE,  1);
        
            switch(s)
            {
                case "1":
                case "10":
                case "11":
                case "12":
                case "15":
                case "16":
                case "17":
                case "22":
                case "24":
                case "25":
                case "26":
                case "27":
                case "28":
                case "29":
                case "30":
                case "32":
                case "34":
                case "36":
                case "37":
                case "38":
                case "39":
                case "40":
                case "42":
                case "44":
                case "46":
                case "47":
                case "48":
                case "49":
                case "50":
                case "52":
                case "54":
                case "56":
                case "57":
                case "58":
                case "59":
                case "60":
                case "62":
                case "64":
                case "66":
                case "67":
                case "68":
                case "69":
                case "70":
                    return true;
                default:
                    break;
            }
            return false;
        }
        #endregion

        public ARM.ecErrors SendSms(string text)
        {
            ARM.ecErrors err = base.Open();
            if (err == ARM.ecErrors.NO_ERRORS && port != null && port.IsOpen)
            {
                try
                {
                    CloseSession();
                    Init();
                    SendCommandOrThrow("AT+CMGF=1\r");
                    SendCommandOrThrow("AT+CMGS=\"" + CallString + "\"\r");
                    SendCommandOrThrow(text);
                    SendCommandOrThrow("\u001A");
                    // Gives the modem time to send the message before returning.
                    Thread.Sleep(3000);

                }
                catch (Exception)
                {
                    err = ARM.ecErrors.CreateConnectionFail;
                }
            }
            return err;
        }
 

    }
}
