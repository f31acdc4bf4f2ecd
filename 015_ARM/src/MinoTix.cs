/*
 * Talks to an electricity meter in a framed binary protocol and stores what it reads through
 * AddToData and AddToLog calls run by ExecSqls. SendCommand builds each frame (header, one-byte
 * length, command, five address bytes from iCall, data, additive and XOR checksums), writes it,
 * reads and checks the reply with ReadData or ReadGPRSData, and resends up to cmdRepeat times; the
 * loaders only see true or false plus the reply buffer and error byte. With the GPRS_MODEM
 * parameter set to "1", every frame gets a four-byte packet and session header, InitGPRSChannel
 * opens a modem session before the handshake and Close ends it. HandShakeRemoute must succeed
 * first: it sets cmdRepeat and, on the first poll, reads the coefficients and constants that
 * LoadProfileData and LoadEnergyParam scale with. After an error 1 reply to the full archive,
 * profile or event command, isCutVersion switches those loaders to GetCutVersionData, which reads
 * records by position and searches them by date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlTypes;

namespace ARM
{
    /// <summary>
    /// Keeps per-meter state between calls: the five-byte address, the handshake flag of the base
    /// class, the cut-protocol switch, meter constants from the first poll, the GPRS packet counter
    /// and session id, and the record counts used by GetCutVersionData.
    /// </summary>
    public class MinoTix : MeterDevice
    {
        /// <summary>
        /// Chosen in the constructor from the NameTypeSchet column, with any other text leaving
        /// NONE; LoadEnergyParam adds two phase-angle records for TORGRIDS and compares against LEB
        /// while walking channel blocks.
        /// </summary>
        private enum MeterVers : int
        {
            NONE = -1,
            LEB = 1,
            TORGRIDS = 2
        }

        /// <summary>
        /// Set only in SendCommand, when the meter answers error 1 to the full archive, profile or
        /// event command, and never cleared in this class; once set, the loaders skip the full
        /// commands, call GetCutVersionData and read records two bytes further into each reply.
        /// </summary>
        private bool isCutVersion;
        /// <summary>
        /// Meter type and software version come from bytes 11 and 12 of the handshake reply;
        /// version 110 or later triggers CMD_GET_COEFS, and LoadLogEventData refuses versions below
        /// 0x69.
        /// </summary>
        private byte Meter_Type;
        private byte SW_Vers;
        /// <summary>
        /// Replies are read with the command echo at byte 3, the address at bytes 5-9, the error
        /// code at byte 10 and data from byte 11 on.
        /// </summary>
        private const byte DATA_START_IDX = 11;

        /// <summary>
        /// Every meter frame starts with HEAD1 then HEAD2; frames built by SendPLCCommand start
        /// with HEAD1 twice, which is how ReadPLCData tells the two forms apart.
        /// </summary>
        private const Byte HEAD1 = 0xAA;
        private const Byte HEAD2 = 0x55;
        private const Byte HEAD3 = 0xAA;

        /// <summary>
        /// Command codes go into byte 3 of a frame, and a reply must echo the same byte there or
        /// SendCommand discards it and resends.
        /// </summary>
        private const Byte CMD_HANDSHAKE = 128;
        private const Byte CMD_GETTIME = 131;
        private const Byte CMD_SETDATETIME = 145;
        private const Byte CMD_GET_COEFS = 199;
        /// <summary>
        /// Measurement constants read big-endian from the CMD_GETCONST reply during a first-poll
        /// handshake. LoadEnergyParam divides by SUMPRE and TENTH_HZ, so its values depend on that
        /// read having happened in this object.
        /// </summary>
        private UInt16 P_PER_KWH;      // imp/kWh
        private UInt16 WRATE;          // ведущей грани

        private UInt32 WRATE_MPU;
        private UInt16 VMAX;          // действующее В
        private UInt16 IMAX;          // действующее А
        private UInt32 TENTH_HZ;
        private UInt32 TWENTIETH_HZ;
        private UInt16 FS_INT;        // частота КмВыб
        private UInt16 SUMPRE;        // число квантов N вып/час
        private Single V_PER_CE_SQ;    // квадрат напр. на квант
        private Single A_PER_CE_SQ;    // квадрат тока на квант
        private Single AID_PER_CE_SQ;
        private Single W_PER_CE;       // мощ. на квант
        private Single SHIFT_PER_PHASE; // град. / квант
        private Single SHIFT_PER_PHASE_C; // град. / квант
        private Single QUANT_I_LSB;   // младш. бит ко
        private Single QUANT_ID_LSB;
        private Single QUANT_A_LSB;
        /// <summary>
        /// Channel count from CMD_GETCONST; LoadEnergyParam reads CNT_CHANNEL-1 channel blocks, so
        /// the default 2 reads one block.
        /// </summary>
        private byte CNT_CHANNEL = 2;


        private MeterVers mVersion = MeterVers.NONE;
        /// <summary>
        /// Five address bytes written to frame bytes 4-8 of every meter command and expected back
        /// in reply bytes 5-9.
        /// </summary>
        private readonly byte[] iCall = new byte[5] { 0, 0, 0, 0, 0 };
        /// <summary>
        /// Decides for the object's whole life whether frames carry the GPRS header and whether
        /// HandShakeRemoute and Close open and end a modem session.
        /// </summary>
        private readonly bool _useGprSmodem;

        /// <summary>
        /// Powers of ten, replaced by the CMD_GET_COEFS values on a first poll of software version
        /// 110 or later; koefGN_P scales every profile value in LoadProfileData.
        /// </summary>
        private double koefGN_P = 1e1;
        private double koefGN_Fi = 1e-3;
        private double koefGN_A = 1e-2;
        private double koefGN_V = 1e-2;

        /// <summary>
        /// Total attempts per command in SendCommand and SendGPRSCommand, so 1 means no resend.
        /// HandShakeRemoute sets it only after opening the GPRS session, so InitGPRSChannel runs
        /// with the value left from before.
        /// </summary>
        private int cmdRepeat = 1;
        /// <summary>
        /// 16-bit id in the GPRS header, shared by SendCommand and SendGPRSCommand; from 65535 it
        /// goes back to 1, so 0 is never sent, and ReadGPRSData rejects replies carrying another
        /// id.
        /// </summary>
        private UInt16 packetNum;
        /// <summary>
        /// Counts from a record descriptor reply, used by GetCutVersionData; -1 means not read yet
        /// in the current load. Positions wrap modulo recAll, and recFull sets how far the upper
        /// search bound lies from the position reported first.
        /// </summary>
        private int recAll = -1;
        private int recFull = -1;

        /// <summary>
        /// Read once during a first-poll handshake; its reply fills the constants above in a fixed
        /// big-endian layout starting at byte 11.
        /// </summary>
        const byte CMD_GETCONST = 132;//13.04.11 начало проверок на 110 версию сфирмы

        const byte CMD_MEASUREMENTS = 133;
        const byte CMD_CURRENT = 135;
        const byte CMD_CURRENT_LEB = 242;
        const byte CMD_CURRENT_EXT = 136;

        const byte CMD_SET_RELAY = 139;
        const byte CMD_GET_RELAY = 180;

        /// <summary>
        /// Cut-protocol record commands; GetCutVersionData sends them with four data bytes: a
        /// count, a flag byte and a 16-bit position, high byte first.
        /// </summary>
        const byte CMD_CUT_PROFILE = 217;
        const byte CMD_CUT_ARC = 218;
        const byte CMD_CUT_EVENT = 219;
        
        /// <summary>
        /// Cleared by SetConnectParameters.
        /// </summary>
        bool isTimeReaded;

        #region GPRS
        
        /// <summary>
        /// Modem session id, 0 until ReadGPRSData adopts the id the modem returns; it is then sent
        /// in every GPRS header, and a nonzero value makes Close send DEINIT.
        /// </summary>
        private ushort _gprsSessionId;

        /// <summary>
        /// Command byte of modem-service frames built by SendGPRSCommand, which carry zero address
        /// bytes and an operation code in byte 9.
        /// </summary>
        const Byte CMD_GPRS_INIT = 0xFF;

        #endregion

        #region ARM methods

        /// <summary>
        /// Reads CallNum, the meter type name and the GPRS flag from the row, builds the address
        /// bytes and adjusts the port object; it relies on nMeter, comPort and MeterParam already
        /// being available from the base class.
        /// </summary>
        public MinoTix(System.Data.IDataReader myRead, Connect con)
            : base(myRead, con)
        {
            // A missing or unreadable CallNum column falls back to "16".
            try
            {
                nCall = myRead["CallNum"].ToString();
            }
            catch
            {
                nCall = "16";
            }

            // An empty CallNum only logs a message; the address is still built below, with year 0.
            if (nCall == "")
            {
                WWErrors.ToConsole(Properties.CommonResource.cNoYearInLog);
            }


            // The address is built only when nMeter parses as a number; otherwise iCall stays five
            // zero bytes.
            UInt64 u;
            if (UInt64.TryParse(nMeter, out u))
            {
                iCall = GetBytesFromSerialNumber(u, nCall);
            }

            // TCP ports get a reopen count of 0 and UDP ports the old UDP handling; other port
            // types are left as they are.
            if (comPort is NetworkPort)
            {
                (comPort as NetworkPort).SetReopenCount(0);
            }

            if (comPort is NetworkPortUdp)
            {
                (comPort as NetworkPortUdp).UseOldUDP = true;
            }

            OnlyCurrent = false;

            switch (myRead["NameTypeSchet"].ToString())
            {
                case "Torgrids": mVersion = MeterVers.TORGRIDS; break;
                case "LEB": mVersion = MeterVers.LEB; break;
                default: mVersion = MeterVers.NONE; break;
            }

            // Only the exact text "1" turns GPRS mode on; without the parameter it stays off.
            if (MeterParam.ContainsKey("GPRS_MODEM"))
            {
                _useGprSmodem = MeterParam["GPRS_MODEM"].ToString() == "1";
            }
        }

        #region --Face level--

        /// <summary>
        /// Common send performer for common commands
        /// </summary>
        /// <param name="command">Command code</param>
        /// <param name="cdata">Data section buffer</param>
        /// <param name="answer">Returned data</param>
        /// <returns>true - executed without errors</returns>
        private bool SendCommand(Byte command, byte[] cdata, ref byte[] answer, ref int len, UInt32 tm, ref byte err)
        {
            // Each pass of the loop builds, sends and reads one frame. Passes repeat while
            // repeatCount stays below cmdRepeat, for a reply from another address, an echo of
            // another command, a checksum failure or an empty read with err 0; handshake commands
            // are never resent. Every exception, including the one thrown when attempts run out,
            // is caught at the bottom and becomes false, so callers learn the cause only from err
            // and len.
            int repeatCount = 0;
            try
            {
                while (true)
                {
                    // A frame is 10 header bytes, the data and two checksum bytes, and byte 2
                    // holds the total. For CMD_GETTIME with data {0x01} the frame is 13 bytes:
                    // data at index 10, sums at 11 and 12. The cast keeps only the low eight bits
                    // of the total.
                    byte[] cmd = new byte[12 + (cdata == null ? 0 : cdata.Length)];
                    cmd[0] = HEAD1;
                    cmd[1] = HEAD2;
                    cmd[2] = (byte)cmd.Length;
                    cmd[3] = command;
                    cmd[4] = iCall[0];
                    cmd[5] = iCall[1];
                    cmd[6] = iCall[2];
                    cmd[7] = iCall[3];
                    cmd[8] = iCall[4];
                    // Byte 9 is zero in meter commands; SendGPRSCommand puts its operation code in
                    // the same slot.
                    cmd[9] = 0x00;
                    if (cdata != null && cdata.Length > 0)
                    {
                        for (int ii = 0; ii < cdata.Length; ii++)
                        {
                            cmd[10 + ii] = cdata[ii];
                        }
                    }
                    // Both sums cover bytes 0 to Length-3, so neither trailing slot affects the
                    // other and they can be filled in either order.
                    cmd[cmd.Length - 2] = GetAddCRC(cmd);
                    cmd[cmd.Length - 1] = GetXorCRC(cmd);
                    
                    
                    
                    // Under GPRS each attempt, resends included, takes a new packetNum, so a late
                    // reply to an earlier attempt fails the packet-id check in ReadGPRSData. The
                    // header is packet id then session id, each high byte first: packet 258 with
                    // session 5 gives 01 02 00 05.
                    if (_useGprSmodem)
                    {
                        if (packetNum == ushort.MaxValue)
                        {
                            packetNum = 0;
                        }
                        packetNum++;

                        byte[] gprsHeader = new byte[]{
                            (byte)(packetNum/0x100), (byte)(packetNum), 
                            (byte)(_gprsSessionId/0x100), (byte)(_gprsSessionId)};

                        byte[] gprsCmd = new byte[gprsHeader.Length + cmd.Length];
                        Array.Copy(gprsHeader, gprsCmd, gprsHeader.Length);
                        Array.Copy(cmd, 0, gprsCmd, gprsHeader.Length, cmd.Length);

                        if (useDump)
                        {
                            WWErrors.ToConsole("S-> " + BitConverter.ToString(gprsCmd, 0, gprsCmd.Length));
                        }
                        comPort.Write(false, WriteTimeout, DelayHD, gprsCmd);
                    }
                    else
                    {
                        if (useDump)
                        {
                            WWErrors.ToConsole("S-> " + BitConverter.ToString(cmd, 0, cmd.Length));
                        }
                        comPort.Write(false, WriteTimeout, DelayHD, cmd);
                    }

                    try
                    {
                        if (_useGprSmodem)
                        {
                            // ReadGPRSData returns the datagram length including its four-byte
                            // header; when that is over 12 the header is cut off so the indices
                            // below (command at 3, address at 5-9, error at 10) match the serial
                            // layout.
                            len = ReadGPRSData(packetNum, _gprsSessionId, ReadTimeout, ref answer, ref err);
                            if (len > 12)
                            {
                                len -= 4;
                                byte[] newans = new byte[len];
                                Array.Copy(answer, 4, newans, 0, len);
                                answer = newans;
                            }
                        }
                        else
                        {
                            // ReadData sets err from byte 10 and returns 0 for most codes below
                            // 128, so such a reply reaches the length test below as an empty read
                            // with nonzero err.
                            len = ReadData(tm, ref answer, ref err);
                        }

                        // Error 1 to the full archive (0xCC), profile (0xCA) or event (0xCF)
                        // request marks the meter as cut-protocol; the false result makes the
                        // calling loader fall back to GetCutVersionData, and later loads no longer
                        // send these commands.
                        if (!isCutVersion)
                        {
                            if (err == 1 && (command == 0xCC || command == 0xCA || command == 0xCF))
                            {
                                isCutVersion = true;
                                if (useDump)
                                {
                                    WWErrors.ToConsole("Try to use 'cut meter' protocol");
                                }
                                return false;
                            }
                        }

                        // Address and command checks run for err 0, for a handshake answered with
                        // 0x21 and for codes above 128; replies with other codes go straight to
                        // the length test.
                        if (err == 0 || (command == CMD_HANDSHAKE && err == 0x21) || err > 128)
                        {
                            if (len > 10)
                            {
                                // Reply bytes 5-9 must equal iCall. On mismatch the input is
                                // cleared and the command resent unless attempts are used up or it
                                // is a handshake. Under GPRS with err 0xFF the session is first
                                // closed and reopened through HandShake(1), which also sets
                                // cmdRepeat to 1; the resend happens only if that leaves handshake
                                // set, otherwise the exception ends the call.
                                if (answer[5] != iCall[0] || answer[6] != iCall[1] ||
                                 answer[7] != iCall[2] || answer[8] != iCall[3] ||
                                 answer[9] != iCall[4])
                                {
                                    if (err != 0xFF)
                                    {
                                        WWErrors.ToConsole(Properties.CommonResource.cAnotherMeterAns);
                                    }
                                    ClearInputData();
                                    repeatCount++;
                                    if (repeatCount < cmdRepeat && command != CMD_HANDSHAKE)
                                    {
                                        if (_useGprSmodem && err == 0xFF)
                                        {
                                            Close();
                                            HandShake(1);
                                        }
                                        if (handshake) continue;                                        
                                    }
                                    throw new Exception(Properties.CommonResource.cError);
                                }
                                // A reply to another command is discarded and the command resent
                                // within the attempt limit; handshakes and the last attempt end in
                                // the exception.
                                if (answer[3] != cmd[3])
                                {
                                    WWErrors.ToConsole("Error - answer to other command");
                                    ClearInputData();
                                    repeatCount++;
                                    if (repeatCount < cmdRepeat && command != CMD_HANDSHAKE)
                                    {
                                        continue;
                                    }
                                    throw new Exception(Properties.CommonResource.cError);
                                }

                                // A handshake answered with 0x21 is still accepted: before
                                // returning true, a PLC frame with command 0x123 and the local
                                // time as year-2000, month, day, hour, minute and second is sent
                                // through SendPLCCommand, and its reply is not examined.
                                if (command == CMD_HANDSHAKE && err == 0x21)
                                {
                                    // Пришел пакет - попытка повторного входа.
                                    // Отправляем команду синхронизации времени
                                    DateTime dt = DateTime.Now;
                                    byte[] cdatat = new byte[6];
                                    cdatat[0] = (byte)(dt.Year - 2000);
                                    cdatat[1] = (byte)(dt.Month);
                                    cdatat[2] = (byte)dt.Day;
                                    cdatat[3] = (byte)dt.Hour;
                                    cdatat[4] = (byte)dt.Minute;
                                    cdatat[5] = (byte)dt.Second;
                                    SendPLCCommand(0x123, cdatat);
                                }
                                else if (err >= 128) // Модем занят
                                {
                                    // Codes from 128 up make the call wait err-128 seconds before
                                    // the reply is returned: 0x83 waits 3 s, 0x80 does not wait
                                    // and 0xFF waits 127 s.
                                    byte t = (byte)(err - 128);
                                    if (t > 0)
                                    {
                                        WWErrors.ToConsole("Модем прислал ответ 'я занят', ждем {0} сек...", t);
                                        System.Threading.Thread.Sleep(t * 1000);
                                    }
                                }


                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // ReadData and ReadGPRSData report checksum failures as exceptions whose
                        // message starts with "Incorrect CRC"; only these are resent, every other
                        // exception is rethrown and becomes false in the outer catch.
                        if (ex.Message.StartsWith("Incorrect CRC"))
                        {
                            repeatCount++;
                            if (repeatCount < cmdRepeat && command != CMD_HANDSHAKE)
                            {
                                if (useDump)
                                {
                                    WWErrors.ToConsole(Properties.CommonResource.cWrongCrcRepeat);
                                }
                                continue;
                            }
                            else
                            {
                                if (useDump)
                                {
                                    WWErrors.ToConsole(Properties.CommonResource.cCrcError);
                                }

                                throw;
                            }
                        }

                        throw;
                    }
                    // Any positive length counts as success even with a nonzero err, e.g. a busy
                    // code above 128 after its wait.
                    repeatCount++;
                    if (len > 0) return true;

                    // A failed read with err 0 (no header found, bad length, or from ReadGPRSData
                    // a wrong packet or session id) is resent; under GPRS the input is drained
                    // with ClearInputDataExt first. A nonzero err ends the loop at once.
                    if (err == 0 && repeatCount < cmdRepeat && command != CMD_HANDSHAKE)
                    {
                        if (useDump)
                        {
                            WWErrors.ToConsole(Properties.CommonResource.logPacketReadError);
                        }
                        if (_useGprSmodem)
                        {
                            ClearInputDataExt(true, true);
                        }
                        continue;
                    }
                    break;
                }
                
                // Leaving the loop means no usable reply; the exception is caught just below, so
                // the method returns false.
                if (useDump) WWErrors.ToConsole(Properties.CommonResource.cNoDataCommand + command.ToString("X2") + ")");
                throw new Exception(Properties.CommonResource.cNoDataCommand + command.ToString("X2") + ")");
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Sends a modem-service frame: command byte CMD_GPRS_INIT, zero address bytes, the
        /// operation code in byte 9, always behind the GPRS header for session sesId. The reply
        /// keeps its four-byte header, so callers index it with that offset, and err stays local to
        /// this method.
        /// </summary>
        private bool SendGPRSCommand(ushort sesId, byte cod_oper, byte[] cdata, ref byte[] answer, ref int len, UInt32 tm)
        {
            int repeatCount = 0;
            try
            {
                // packetNum moves once per call, before the loop, so every resend reuses the same
                // id and a reply to any attempt passes ReadGPRSData's id check.
                if (packetNum == ushort.MaxValue)
                {
                    packetNum = 0;
                }
                packetNum++;

                while (true)
                {
                    byte[] cmd = new byte[12 + (cdata == null ? 0 : cdata.Length)];
                    cmd[0] = HEAD1;
                    cmd[1] = HEAD2;
                    cmd[2] = (byte)cmd.Length;
                    cmd[3] = CMD_GPRS_INIT;
                    cmd[4] = 0x00;
                    cmd[5] = 0x00;
                    cmd[6] = 0x00;
                    cmd[7] = 0x00;
                    cmd[8] = 0x00;
                    cmd[9] = cod_oper;
                    if (cdata != null && cdata.Length > 0)
                    {
                        for (int ii = 0; ii < cdata.Length; ii++)
                        {
                            cmd[10 + ii] = cdata[ii];
                        }
                    }
                    cmd[cmd.Length - 2] = GetAddCRC(cmd);
                    cmd[cmd.Length - 1] = GetXorCRC(cmd);

                    byte[] gprsHeader = new byte[]{
                            (byte)(packetNum/0x100), (byte)(packetNum), 
                            (byte)(sesId/0x100), (byte)(sesId)};

                    byte[] gprsCmd = new byte[gprsHeader.Length + cmd.Length];
                    Array.Copy(gprsHeader, gprsCmd, gprsHeader.Length);
                    Array.Copy(cmd, 0, gprsCmd, gprsHeader.Length, cmd.Length);

                    if (useDump)
                    {
                        WWErrors.ToConsole("S-> " + BitConverter.ToString(gprsCmd, 0, gprsCmd.Length));
                    }
                                        
                    comPort.Write(false, WriteTimeout, DelayHD, gprsCmd);

                    byte err = 0;
                    try
                    {
                        // Passing sesId 0 lets ReadGPRSData adopt the session id the modem
                        // returns, which is how InitGPRSChannel learns _gprsSessionId.
                        len = ReadGPRSData(packetNum, sesId, tm, ref answer, ref err);
                        // Only 17-byte error-free replies are checked; with the header still in
                        // front, answer[7] is frame byte 3 and must be CMD_GPRS_INIT, and
                        // answer[9] must equal the operation code.
                        if (len == 17 && err == 0)
                        {
                            if (answer[7] != CMD_GPRS_INIT || answer[9] != cod_oper)
                            {
                                WWErrors.ToConsole("Error - answer to other command");
                                ClearInputData();
                                repeatCount++;
                                if (err == 0 && repeatCount < cmdRepeat)
                                {
                                    continue;
                                }
                                throw new Exception(Properties.CommonResource.cError);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        if (ex.Message.StartsWith("Incorrect CRC"))
                        {
                            repeatCount++;
                            if (repeatCount < cmdRepeat)
                            {
                                if (useDump)
                                {
                                    WWErrors.ToConsole(Properties.CommonResource.cWrongCrcRepeat);
                                }
                                continue;
                            }
                            else
                            {
                                if (useDump)
                                {
                                    WWErrors.ToConsole(Properties.CommonResource.cCrcError);
                                }

                                throw;
                            }
                        }

                        throw;
                    }
                    repeatCount++;
                    // ReadGPRSData returns 0 for codes below 128 other than 0x21; with err nonzero
                    // that ends the loop and the call returns false.
                    if (len > 0) return true;

                    if (err == 0 && repeatCount < cmdRepeat)
                    {
                        if (useDump)
                        {
                            WWErrors.ToConsole(Properties.CommonResource.logPacketReadError);
                        }
                        continue;
                    }
                    break;
                }

                if (useDump) WWErrors.ToConsole(Properties.CommonResource.cNoDataCommand + cod_oper.ToString("X2") + ")");
                throw new Exception(Properties.CommonResource.cNoDataCommand + cod_oper.ToString("X2") + ")");
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Adds bytes 0 to Length-3 in a byte, so the sum wraps modulo 256: AA 55 0C gives 0xFF,
        /// then 0x10B stored as 0x0B. The same routine fills a built frame and checks a received
        /// one, because the last two bytes are excluded either way.
        /// </summary>
        private Byte GetAddCRC(Byte[] cmd)
        {
            Byte result = 0;

            for (int ii = 0; ii < cmd.Length - 2; ii++)
            {
                result += cmd[ii];
            }
            return result;
        }

        /// <summary>
        /// XOR of the same bytes as GetAddCRC: AA 55 0C gives 0xFF, then 0xF3. With fewer than
        /// three bytes the loop does not run and 0 is returned.
        /// </summary>
        private Byte GetXorCRC(Byte[] cmd)
        {
            Byte result = 0;

            for (int ii = 0; ii < cmd.Length - 2; ii++)
            {
                result ^= cmd[ii];
            }
            return result;
        }

        /// <summary>
        /// Reads one serial frame into buffer and returns its length, -1 when no header is found,
        /// -2 for a length byte under 12, or 0 when byte 10 holds a code below 128 other than 0x21;
        /// checksum failures throw. err is cleared first so a code from an earlier call never
        /// carries into this result.
        /// </summary>
        private int ReadData(UInt32 tim, ref byte[] buffer, ref byte err)
        {
            err = 0;
            int ib = 0;
            byte[] buf = new byte[1];

            try
            {
                // Scans up to 513 bytes for HEAD1 followed by HEAD2; the first byte of each try
                // waits tim and the second tim/2, and a HEAD1 followed by any other byte consumes
                // that byte as well.
                int jj = 0;
                bool found = false;
                do
                {
                    comPort.Read(tim, buf, 1);
                    
                    if (buf[0] == HEAD1)
                    {
                        comPort.Read(tim / 2, buf, 1);
                        if (buf[0] == HEAD2)
                        {
                            found = true;
                            break;
                        }
                    }
                    jj++;
                }
                while (jj <= 512);
                // No header found: -1 is returned with err still 0, which SendCommand treats as an
                // empty read it may resend.
                if (!found)
                {
                    WWErrors.ToConsole(Properties.CommonResource.cCleanBufferGarbage);
                    return -1;
                }

                ib = 2;
                comPort.Read(tim / 2, buf, 1);
                // The length byte counts the whole frame, header and checksums included, so the
                // buffer is sized by it and the remaining Length-3 bytes follow: length 0x0D means
                // 10 more bytes.
                buffer = new byte[buf[0]];
                buffer[0] = HEAD1;
                buffer[1] = HEAD2;
                buffer[2] = buf[0];
                ib = 3;

                // Fewer than 12 bytes cannot hold the 10 header bytes and two sums, so no further
                // bytes are read and -2 is returned.
                if (buf[0] < 12)
                {
                    WWErrors.ToConsole("{0} {1:X2}", Properties.CommonResource.cDataLengthError, buf[0]);
                    return -2;
                }
                else
                {
                    byte[] data = new byte[buf[0] - 3];
                    comPort.Read(tim / 2, data, data.Length);

                    Array.Copy(data, 0, buffer, 3, data.Length);
                    ib += data.Length;

                    // SendCommand resends only on exceptions whose message starts with "Incorrect
                    // CRC", so these texts must keep that prefix.
                    if (GetAddCRC(buffer) != buffer[buffer.Length - 2])
                        throw new Exception("Incorrect CRC1");
                    if (GetXorCRC(buffer) != buffer[buffer.Length - 1])
                        throw new Exception("Incorrect CRC2");

                    // Byte 10 is the meter's error code. Codes below 128 return 0 except 0x21,
                    // which, like codes from 128 up, returns the full length so the caller can act
                    // on it; the listed cases fall into the default and behave the same.
                    if (buffer[10] > 0)
                    {
                        err = buffer[10];
                        WWErrors.ToConsole("{0} {1:X2}", Properties.CommonResource.cError, err);
                        if (err < 128)
                        {
                            switch (err)
                            {
                                case 0x21: 
                                    // попытка повторного входа
                                    break;
                                case 0x20:
                                case 0x22:
                                case 0x23:
                                case 0x24:
                                default:
                                    return 0;
                            }
                        }
                    }
                }
            }
            finally
            {
                // On an early return ib counts only the bytes placed so far, so the dump shows a
                // partial frame.
                if (useDump && buffer != null)
                {
                    WWErrors.ToConsole("R<- " + BitConverter.ToString(buffer, 0, ib));
                }
            }
            return ib;
        }

        /// <summary>
        /// Reads one whole datagram and returns its length with the header, -1 when it is too short
        /// or carries no frame header, -2 for a length mismatch, -3 for a wrong packet id, -4 for a
        /// wrong session, or 0 for a code below 128 other than 0x21; checksum failures throw as in
        /// ReadData.
        /// </summary>
        private int ReadGPRSData(uint packId, uint sesId, UInt32 tim, ref byte[] buffer, ref byte err)
        {
            err = 0;
            int ib = 0;
            try
            {
                buffer = null;
                buffer = comPort.Read(tim, false);
                ib = buffer == null ? 0 : buffer.Length;
                // 15 bytes is the smallest datagram accepted: 4 header bytes and an 11-byte frame.
                if (ib < 15)
                {
                    return -1;
                }
                else if (ib >= 15 && (buffer[4] != HEAD1 && buffer[5] != HEAD2))
                {
                    // The frame header follows the four GPRS bytes at indices 4 and 5; the
                    // datagram is dropped with -1 when neither byte matches.
                    return -1;
                }
                else if (buffer == null || ib < 15 || (buffer != null && buffer[6] != (ib - 4)))
                {
                    // The frame length byte at index 6 must equal the datagram size minus the
                    // header: a 17-byte datagram needs 13 there.
                    WWErrors.ToConsole("{0} {1:X2}", Properties.CommonResource.cDataLengthError, buffer[6]);
                    return -2;
                }
                else
                {
                    byte[] gprsHeader = new byte[4];
                    Array.Copy(buffer, gprsHeader, gprsHeader.Length);
                    // The session id is header bytes 2-3, high byte first. A caller passing 0
                    // adopts the modem's id into _gprsSessionId; a reply carrying 0 is accepted
                    // for any session.
                    int sesid = gprsHeader[2] * 0x100 + gprsHeader[3];
                    if (sesid != sesId)
                    {
                        if (sesId == 0)
                        {
                            _gprsSessionId = (ushort)sesid;
                        }
                        else if (sesid != 0)
                        {
                            WWErrors.ToConsole("Incorrect session ID");
                            return -4;
                        }
                    }

                    // The packet id in bytes 0-1 must equal the one sent: SendCommand uses a new
                    // id per attempt, SendGPRSCommand one per call.
                    if (((gprsHeader[0] * 0x100) + gprsHeader[1]) != packId)
                    {
                        WWErrors.ToConsole("Incorrect packet ID");
                        return -3;
                    }

                    // The frame without its GPRS header is checked with the same two sums as a
                    // serial frame.
                    byte[] data = new byte[buffer[6]];
                    Array.Copy(buffer, 4, data, 0, data.Length);

                    if (GetAddCRC(data) != data[data.Length - 2])
                        throw new Exception("Incorrect CRC1");
                    if (GetXorCRC(data) != data[data.Length - 1])
                        throw new Exception("Incorrect CRC2");

                    if (data[10] > 0)
                    {
                        err = data[10];
                        // A modem frame (command CMD_GPRS_INIT) with byte 4 equal to 2 and code
                        // 0xFF is passed on without a log line; any other nonzero code is logged,
                        // and those below 128 except 0x21 return 0.
                        if (data[3] != CMD_GPRS_INIT || data[4] != 0x02 || err != 0xFF)
                        {
                            WWErrors.ToConsole("{0} {1:X2}", Properties.CommonResource.cError, err);
                            if (err != 0x21 && err < 128)
                            {
                                return 0;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (useDump)
                {
                    if (buffer == null)
                    {
                        WWErrors.ToConsole("R<- ");
                    }
                    else
                    {
                        WWErrors.ToConsole("R<- " + BitConverter.ToString(buffer, 0, buffer.Length));
                    }
                }
            }

            return ib;
        }

        /// <summary>
        /// Reads a reply to SendPLCCommand in either frame form: HEAD1 HEAD2 with a one-byte total
        /// length of at least 13, or HEAD1 HEAD1 with a two-byte big-endian length from 10 to 1050.
        /// Returns the length read, -3 when no header turns up in 513 bytes, -2 for a bad length,
        /// or -1 for a checksum or any other failure; the frame is read under a lock on comPort.
        /// </summary>
        private int ReadPLCData(UInt32 tim, ref byte[] buffer)
        {
            int ib = 0;
            byte[] buf = new byte[2];
            try
            {
                lock (comPort)
                {

                    int jj = 0;
                    bool bIDFF = false;
                    do
                    {
                        comPort.Read(tim, buf, 1);
                        if (buf[0] == HEAD1)
                        {
                            comPort.Read(tim / 2, buf, 1);
                            if (buf[0] == HEAD2 || buf[0] == HEAD1)
                            {
                                if (buf[0] == HEAD1)
                                {
                                    bIDFF = true;
                                }
                                break;
                            }
                        }
                        jj++;
                    }
                    while (jj <= 512);
                    // jj only passes 512 when the loop ran out without a break.
                    if (jj > 512)
                    {
                        WWErrors.ToConsole(Properties.CommonResource.cCleanBufferGarbage);
                        return -3;
                    }

                    int iLen = 0;
                    ib = 2;
                    // The long form reads two length bytes, high first: 00 12 gives 18.
                    comPort.Read(tim / 2, buf, bIDFF ? 2 : 1);
                    if (bIDFF)
                    {
                        iLen = buf[0] * 0x100 + buf[1];
                        buffer = new byte[iLen];
                        buffer[0] = HEAD1;
                        buffer[1] = HEAD1;
                        buffer[2] = buf[0];
                        buffer[3] = buf[1];
                        ib = 4;
                        if (iLen > 1050)
                        {
                            if (useDump)
                            {
                                WWErrors.ToConsole(string.Format("Некорректная длина пакета len={0}>1050", iLen));
                                WWErrors.ToConsole("R<- " + BitConverter.ToString(buffer, 0, buffer.Length));
                            }
                            return -2;
                        }
                        if (iLen < 10)
                        {
                            if (useDump)
                            {
                                WWErrors.ToConsole(string.Format("Длина пакета слишком короткая len={0}<10", iLen));
                                WWErrors.ToConsole("R<- " + BitConverter.ToString(buffer, 0, buffer.Length));
                            }
                            return -2;
                        }
                    }
                    else
                    {
                        iLen = buf[0];
                        buffer = new byte[iLen];
                        buffer[0] = HEAD1;
                        buffer[1] = HEAD2;
                        buffer[2] = buf[0];
                        ib = 3;
                        if (iLen < 13)
                        {
                            if (useDump)
                            {
                                WWErrors.ToConsole(string.Format("Длина пакета слишком короткая len={0}<13", iLen));
                                WWErrors.ToConsole("R<- " + BitConverter.ToString(buffer, 0, buffer.Length));
                            }
                            return -2;
                        }
                    }
                    // The rest of the frame follows the header and length already stored, so ib
                    // ends equal to the declared length.
                    byte[] data = new byte[iLen - ib];
                    comPort.Read(tim / 2, data, data.Length);
                    Array.Copy(data, 0, buffer, ib, data.Length);
                    ib += data.Length;
                }
                if (GetAddCRC(buffer) != buffer[buffer.Length - 2])
                {
                    if (useDump)
                    {
                        WWErrors.ToConsole(string.Format("Incorrect CRC1"));
                    }
                    throw new Exception("Incorrect CRC1");
                }
                if (GetXorCRC(buffer) != buffer[buffer.Length - 1])
                {
                    if (useDump)
                    {
                        WWErrors.ToConsole(string.Format("Incorrect CRC2"));
                    }
                    throw new Exception("Incorrect CRC2");
                }
            }
            catch (Exception)
            {
                // Every exception, checksum errors included, ends here as -1 after the buffer is
                // dumped.
                if (useDump)
                {
                    WWErrors.ToConsole("R<- " + BitConverter.ToString(buffer, 0, buffer.Length));
                }
                return -1;
            }

            if (useDump)
            {
                WWErrors.ToConsole("R<- " + BitConverter.ToString(buffer, 0, buffer.Length));
            }

            return ib;
        }

        /// <summary>
        /// Builds a PLC frame: HEAD1 twice, 16-bit total length, 16-bit command, bytes 0 and 1, the
        /// parameters and the two sums. Command 0x123 with six time bytes gives length 16 (00 10)
        /// and command bytes 01 23. After a 100 ms pause the reply is read with ReadPLCData; the
        /// buffer it assigned is returned without looking at the returned length, or null when
        /// writing throws.
        /// </summary>
        private byte[] SendPLCCommand(UInt16 command, byte[] param)
        {
            try
            {
                UInt16 len = (UInt16)(8 + (param == null ? 0 : param.Length) + 2);
                byte[] cmd = new byte[len];
                cmd[0] = HEAD1;
                cmd[1] = HEAD1;
                cmd[2] = (byte)(len / 0x100);
                cmd[3] = (byte)(len % 0x100);
                cmd[4] = (byte)((command & 0xFF00) / 0x100);
                cmd[5] = (byte)((command & 0xFF));
                cmd[6] = 0;
                cmd[7] = 1;
                if (param != null)
                {
                    for (int ii = 0; ii < param.Length; ii++)
                    {
                        cmd[8 + ii] = param[ii];
                    }
                }
                cmd[cmd.Length - 2] = GetAddCRC(cmd);
                cmd[cmd.Length - 1] = GetXorCRC(cmd);

                if (useDump)
                {
                    WWErrors.ToConsole("S-> " + BitConverter.ToString(cmd, 0, cmd.Length));
                }
                comPort.Write(false, WriteTimeout, DelayHD, cmd);
                System.Threading.Thread.Sleep(100);
                byte[] answer = null;
                int ll = ReadPLCData(ReadTimeout, ref answer);

                return answer;
            }
            catch (Exception ex)
            {
                WWErrors.ToConsole("SendCommand exception: {0}", ex.Message);
                return null;
            }
        }
        #endregion

        #region --Additive methods--

        /// <summary>
        /// Packs the last seven decimal digits of the serial and the year into five address bytes,
        /// high byte first: bits 0-19 hold the last five digits, bits 24-31 the year and bits from
        /// 32 the two digits before them. For 1234567 and "2016": 34567 = 0x8707, year 16 = 0x10,
        /// prefix 12 = 0x0C, giving 0C 10 00 87 07.
        /// </summary>
        public static byte[] GetBytesFromSerialNumber(UInt64 num, string sYear)
        {
            UInt64 year;
            // Years above 2000 are cut to two digits, so "2016" and "16" both give 16; text that
            // is not a number gives 0.
            if (UInt64.TryParse(sYear, out year))
            {
                if (year > 2000)
                {
                    year -= 2000;
                }
            }
            else
            {
                year = 0;
            }
            // Padding to seven digits keeps both Substring calls in range for short serials;
            // digits before the last seven are dropped.
            string sNum = num.ToString().PadLeft(7, '0');
            UInt64 serial = UInt64.Parse(sNum.Substring(sNum.Length - 5, 5));
            UInt64 skipper = UInt64.Parse(sNum.Substring(sNum.Length - 7, 2));

            // GetBytes yields the value little-endian, so copying bytes 4 down to 0 gives the five
            // used bytes in big-endian order.
            byte[] b = BitConverter.GetBytes((serial & 0x000FFFFF) + (year << 24) + (skipper << 32));
            byte[] rr = new byte[5];
            int kk = 4;
            for (int ii = 0; ii < rr.Length; ii++)
            {
                rr[ii] = b[kk];
                kk--;
            }
            return rr;
        }

        /// <summary>
        /// Reverses GetBytesFromSerialNumber for five bytes at startIdx: they become the low 40
        /// bits of a number, the year byte is ignored, and the result is the 6-bit prefix at bits
        /// 32-37 written before the low 20 bits padded to five digits. 0C 10 00 87 07 gives "12" +
        /// "34567" = 1234567; a zero prefix leaves just the five digits.
        /// </summary>
        public static ulong GetSerialNumberFromBytes(byte[] bytes, int startIdx)
        {
            byte[] nmb = new byte[8];
            nmb[0] = 0; nmb[1] = 0; nmb[2] = 0;
            Array.Copy(bytes, startIdx, nmb, 3, 5);
            UInt64 num;
            byte[] b = new byte[8];
            for (int ii = 0; ii < nmb.Length; ii++)
            {
                b[ii] = nmb[7 - ii];
            }
            num = BitConverter.ToUInt64(b, 0);

            num = UInt64.Parse((((num & 0x3F00000000) >> 32).ToString() + ((num & 0x000FFFFF).ToString().PadLeft(5, '0'))));


            return num;
        }
        #endregion
        #endregion

        #region ADevice overrided methods

        /// <summary>
        /// SendCommand also calls HandShake(1) to reopen a GPRS session after a reply from another
        /// address.
        /// </summary>
        public override void HandShake(int repeat)
        {
            HandShakeRemoute(repeat);
        }

        public override void SetConnectParameters()
        {
            isTimeReaded = false;
        }

        #endregion



        #region Extended ADevice methods (need override)

        /// <summary>
        /// Device specific handshake
        /// </summary>
        public void HandShakeRemoute(int repeat)
        {
            try
            {
                // Under GPRS the modem session is opened on every call, before the handshake flag
                // is checked; if that fails, handshake is cleared and the method returns without
                // throwing.
                if (_useGprSmodem)
                {
                    if (!InitGPRSChannel(repeat))
                    {
                        handshake = false;
                        return;
                    }
                }

                // A completed handshake holds until Close or SendCloseSession clears the flag.
                if (handshake)
                {
                    return;
                }

                // The attempt count also becomes the resend limit of every later SendCommand and
                // SendGPRSCommand call.
                cmdRepeat = repeat;

                int ir = 0;
                // ir is incremented in the test, so it ends at repeat+1 only when every attempt
                // fell through: with repeat 3, a break in the third attempt leaves ir at 3 and a
                // failed third attempt leaves 4.
                while (ir++ < repeat)
                {
                    byte[] cdata = null;
                    byte[] answer = null;
                    int len = 0;
                    byte err = 0;

                    #region -- Тип счётчика, серийник --
                    // The handshake reply carries the meter type at byte 11 and the software
                    // version at byte 12.
                    if (SendCommand(CMD_HANDSHAKE, cdata, ref answer, ref len, ReadTimeout, ref err))
                    {
                        Meter_Type = answer[11];
                        SW_Vers = answer[12];
                        string meterVers = Meter_Type.ToString() + "." + SW_Vers.ToString();
                        #region -- Если это первый опрос счётчика, убедиться, что адрес верный. Запомнить его. --
                        // MeterSerial not yet positive means a first poll in this object:
                        // coefficients, the serial and the measurement constants are read now, and
                        // a failure of any of them starts the next attempt so the whole sequence
                        // runs again.
                        if (MeterSerial <= 0)
                        {
                            if (SW_Vers >= 110)
                            {
                                if (SendCommand(CMD_GET_COEFS, null, ref answer, ref len, ReadTimeout, ref err))
                                {
                                    // Each coefficient byte is a signed power of ten: 0x01 gives
                                    // 10 and 0xFE (-2) gives 0.01.
                                    koefGN_P = Math.Pow(10, (sbyte)answer[11]);
                                    koefGN_Fi = Math.Pow(10, (sbyte)answer[12]);
                                    koefGN_A = Math.Pow(10, (sbyte)answer[13]);
                                    koefGN_V = Math.Pow(10, (sbyte)answer[14]);
                                }
                                else
                                {
                                    // Команда CMD_GET_COEFS неожиданно не прошла
                                    continue;
                                }
                            }

                            // answer may now be the CMD_GET_COEFS reply; its bytes 5-9 carry the
                            // same address, since SendCommand checked them against iCall.
                            MeterSerial = GetSerialNumberFromBytes(answer, 5);

                            WWErrors.ToConsole(Properties.CommonResource.logMeterSerial + MeterSerial.ToString() + " " + Properties.CommonResource.cMeterVersion + meterVers, this);

                            len = 0;
                            if (SendCommand(CMD_GETCONST, null, ref answer, ref len, ReadTimeout, ref err))
                            {
                                // Fields are read big-endian from byte 11: the channel count, then
                                // 16- and 32-bit integers, then floats; SHIFT_PER_PHASE_C comes
                                // last, after the three QUANT values.
                                int idx = 11;
                                CNT_CHANNEL = answer[idx]; idx++;
                                P_PER_KWH = Buf2UShort(answer, idx); idx += 2;
                                WRATE = Buf2UShort(answer, idx); idx += 2;
                                WRATE_MPU = Buf2UInt32(answer, idx); idx += 4;
                                VMAX = Buf2UShort(answer, idx); idx += 2;
                                IMAX = Buf2UShort(answer, idx); idx += 2;
                                TENTH_HZ = Buf2UInt32(answer, idx); idx += 4;
                                TWENTIETH_HZ = Buf2UInt32(answer, idx); idx += 4;
                                FS_INT = Buf2UShort(answer, idx); idx += 2;
                                SUMPRE = Buf2UShort(answer, idx); idx += 2;
                                V_PER_CE_SQ = Buf2Float(answer, idx); idx += 4;
                                A_PER_CE_SQ = Buf2Float(answer, idx); idx += 4;
                                AID_PER_CE_SQ = Buf2Float(answer, idx); idx += 4;
                                W_PER_CE = Buf2Float(answer, idx); idx += 4;
                                SHIFT_PER_PHASE = Buf2Float(answer, idx); idx += 4;
                                QUANT_I_LSB = Buf2Float(answer, idx); idx += 4;
                                QUANT_ID_LSB = Buf2Float(answer, idx); idx += 4;
                                QUANT_A_LSB = Buf2Float(answer, idx); idx += 4;
                                SHIFT_PER_PHASE_C = Buf2Float(answer, idx);
                                break;
                            }

                            // Clearing MeterSerial makes the next attempt take the first-poll path
                            // again; after the last attempt the loop exits and the exception below
                            // is thrown.
                            MeterSerial = 0;
                            continue;
                        }
                        #endregion
                        break;
                    }
                    #endregion
                }

                // Exhausted attempts throw here, and the catch wraps this and every other failure
                // with the Capt prefix.
                if (ir > repeat)
                {
                    throw new Exception(Properties.CommonResource.cHandshakeNoAnswer);
                }

                handshake = true;
            }
            catch (Exception ex)
            {
                string sMess = Capt + Properties.CommonResource.cConnectionError;
                throw WWErrors.CatchException(ex, true, true, sMess);
            }

        }

        /// <summary>
        /// Opens a modem session and confirms that the meter behind the modem is the one in nMeter.
        /// INIT with operation 1 goes out with session 0 so the reply sets _gprsSessionId, and
        /// operation 4 under that session returns the attached meter's address at raw reply bytes
        /// 15-19. Only an INIT without a reply is repeated, after reopening the port, up to repeat
        /// times; every other failure and every exception return false.
        /// </summary>
        private bool InitGPRSChannel(int repeat)
        {
            if (!_useGprSmodem)
            {
                return false;
            }
            try
            {
                while (true)
                {
                    byte gprs_open_session = 0x01;
                    byte[] init = new byte[]{
                                (byte)'I', (byte)'N', (byte)'I', (byte)'T', gprs_open_session                            
                            };
                    byte[] answer = null;
                    int ans_len = 0;

                    if (SendGPRSCommand(0, 0x01, init, ref answer, ref ans_len, ReadTimeout))
                    {
                        // The reply still carries the GPRS header, so byte 10 is counted from the
                        // start of the datagram; anything but 0 there ends the attempt with false.
                        if (!SendGPRSCommand(_gprsSessionId, 0x04, null, ref answer, ref ans_len, ReadTimeout) || answer[10] != 0x00)
                        {
                            break;
                        }

                        ulong meterId = GetSerialNumberFromBytes(answer, 15);
                        if (meterId == 0)
                        {
                            WWErrors.ToConsole("Ни одного счетчика не подключено к модему. Опрос не будет производиться.", this);
                            return false;
                        }

                        WWErrors.ToConsole("К модему подключен счетчик с номером " + meterId.ToString(), this);
                        // UInt64.Parse throws for a non-numeric nMeter, and the catch below then
                        // returns false.
                        if (UInt64.Parse(nMeter) == meterId)
                        {
                            return true;
                        }
                        WWErrors.ToConsole(string.Format("Номер подключенного счетчика {0} не соответствует номеру введенному в БД {1}! Опрос не будет производиться.", meterId, nMeter));
                        break;
                    }
                    repeat--;
                    if (repeat <= 0) break;

                    comPort.Close();
                    comPort.Open();
                }

                return false;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Получение значения даты и времени из буфера
        /// </summary>
        /// <param name="buf">Буфер из которого получаем значения даты и времени</param>
        /// <param name="start">Позиция в буфере с которой нужно начать</param> 
        /// <returns>Дату-время</returns>
        public static DateTime BufToDateTime(Byte[] buf, int start)
        {
            // Six bytes: year offset from 2000, then month, day, hour, minute and second;
            // out-of-range values make the DateTime constructor throw.
            return new DateTime(2000 + buf[start], buf[start + 1], buf[start + 2], buf[start + 3], buf[start + 4], buf[start + 5]);
        }

        /// <summary>
        /// Преобразование даты и времени в набор байт.
        /// </summary>
        /// <param name="dt">Дата и время</param>
        /// <returns>Буфер байт, информирующих дату и время</returns>        
        public static Byte[] DateTimeToBuf(DateTime dt)
        {
            // Sent as the CMD_SETDATETIME data with a seventh byte of 1; the year byte is
            // Year-2000, so only years 2000 to 2255 fit.
            return new byte[] { (byte)(dt.Year - 2000), (byte)dt.Month, (byte)dt.Day, (byte)dt.Hour, (byte)dt.Minute, (byte)dt.Second, 1 };
        }

        /// <summary>
        /// Преобразование 4-х байт в значение с двумя знаками после запятой (0,01)
        /// </summary>
        /// <param name="buf">Буфер, из которого берётся значение</param>
        /// <param name="start">Позиция в буфере</param>
        /// <returns>Значение с двумя знаками после запятой</returns>
        public static double BufWatt10_toFloat(Byte[] buf, int start)
        {
            // The four bytes are a signed big-endian integer in hundredths: 00 00 30 39 is 12345,
            // returned as 123.45.
            return Buf2Int32(buf, start) / 100.0;
        }

        /// <summary>
        /// Bytes are reversed into little-endian order for BitConverter on a little-endian host;
        /// Buf2UInt32, Buf2Short, Buf2UShort and Buf2Float follow the same scheme.
        /// </summary>
        public static int Buf2Int32(Byte[] buf, int start)
        {
            byte[] temp = new byte[4];
            temp[3] = buf[start++];
            temp[2] = buf[start++];
            temp[1] = buf[start++];
            temp[0] = buf[start];
            return BitConverter.ToInt32(temp, 0);
        }

        public static UInt32 Buf2UInt32(Byte[] buf, int start)
        {
            byte[] temp = new byte[4];
            temp[3] = buf[start++];
            temp[2] = buf[start++];
            temp[1] = buf[start++];
            temp[0] = buf[start];
            return BitConverter.ToUInt32(temp, 0);
        }

        public static Int16 Buf2Short(Byte[] buf, int start)
        {
            byte[] temp = new byte[2];
            temp[1] = buf[start++];
            temp[0] = buf[start];
            return BitConverter.ToInt16(temp, 0);
        }

        public static UInt16 Buf2UShort(Byte[] buf, int start)
        {
            byte[] temp = new byte[2];
            temp[1] = buf[start++];
            temp[0] = buf[start];
            return BitConverter.ToUInt16(temp, 0);
        }

        /// <summary>
        /// Reads an IEEE single stored high byte first, the form of the float fields in the
        /// CMD_GETCONST reply.
        /// </summary>
        public static Single Buf2Float(Byte[] buf, int start)
        {
            byte[] temp = new byte[4];
            temp[3] = buf[start++];
            temp[2] = buf[start++];
            temp[1] = buf[start++];
            temp[0] = buf[start];
            return BitConverter.ToSingle(temp, 0);
        }

        /// <summary>
        /// Перевод даты в HEX 
        /// </summary>
        public static byte[] DateTime2Byte(DateTime date)
        {
            // Packs a date into 32 bits, high bit first: 6 bits two-digit year, 4 month, 5 day, 5
            // hour, 6 minute, 6 second. 2016-03-05 10:20:30 gives 010000 0011 00101 01010 010100
            // 011110, i.e. 40 CA A5 1E. Callers pass UTC, and Byte2DateTime reverses it.
            byte[] result = new byte[4];
            string sb = "";

            // The year comes from the "yy" format, so only the last two digits are kept, and six
            // bits hold up to 63.
            sb += ToBin(Convert.ToInt32((date.ToString("yy"))), 6);
            sb += ToBin(date.Month, 4);
            sb += ToBin(date.Day, 5);
            sb += ToBin(date.Hour, 5);
            sb += ToBin(date.Minute, 6);
            sb += ToBin(date.Second, 6);

            for (int ii = 0; ii < 4; ii++)
            {
                result[ii] = Convert.ToByte(sb.Substring(8 * ii, 8), 2);
            }
            return result;
        }

        /// <summary>
        /// Перевод даты из HEX 
        /// </summary>
        public static DateTime Byte2DateTime(byte[] bytes, int startIdx)
        {
            // Unpacks four bytes in the DateTime2Byte layout and converts to local time; the new
            // DateTime has unspecified kind, which ToLocalTime treats as UTC. Any invalid field,
            // e.g. a month of 0, returns DateTime.MinValue instead of throwing.
            try
            {
                string date = "";
                for (int ii = startIdx; ii < startIdx + 4; ii++)
                {
                    date += Convert.ToString(bytes[ii], 2).PadLeft(8, '0');
                }
                int year = 2000 + Convert.ToInt32(date.Substring(0, 6), 2);
                int month = Convert.ToInt32(date.Substring(6, 4), 2);
                int day = Convert.ToInt32(date.Substring(10, 5), 2);
                int hour = Convert.ToInt32(date.Substring(15, 5), 2);
                int min = Convert.ToInt32(date.Substring(20, 6), 2);
                int sec = Convert.ToInt32(date.Substring(26, 6), 2);
                // Seconds 61 to 63 fit in six bits but not in DateTime, so they become 0.
                if (sec > 60)
                {
                    sec = 0;
                }

                DateTime DT = new DateTime(year, month, day, hour, min, sec);

                return DT.ToLocalTime();
            }
            catch (Exception)
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Recursively writes the low len bits of value, most significant first, dropping higher
        /// bits: ToBin(5, 4) is "0101" and ToBin(19, 4) is "0011".
        /// </summary>
        public static string ToBin(int value, int len)
        {
            return (len > 1 ? ToBin(value >> 1, len - 1) : null) + "01"[value & 1];
        }




        public override DateTime GetTime()
        {
            try
            {
                // A year before 2016 is taken as an unset clock: the clock is set to now plus one
                // second and read again, and the second reading is returned whatever its year.
                bool isSmallYear = false;
                while (true)
                {
                    byte[] answer = null;
                    int len = 0;
                    byte err = 0;
                    // The data byte 0x01 goes with every time request; the date and time start at
                    // reply byte 11.
                    if (!SendCommand(CMD_GETTIME, new byte[] { 0x01 }, ref answer, ref len, ReadTimeout, ref err))
                    {
                        throw new Exception(Properties.CommonResource.cReadTimeError);
                    }

                    DateTime dt = BufToDateTime(answer, 11);

                    if (isSmallYear || dt.Year >= 2016)
                    {
                        return dt;
                    }

                    SetTime(DateTime.Now.AddSeconds(1));
                    isSmallYear = true;
                }
            }
            catch
            {
                // Every failure, including one from SetTime, is reported as cReadDateTimeError
                // without the original message.
                throw new Exception(Properties.CommonResource.cReadDateTimeError);
            }
        }

        public override void SetTime(DateTime newTime)
        {
            try
            {
                byte[] answer = null;
                int len = 0;
                byte err = 0;
                if (SendCommand(CMD_SETDATETIME, DateTimeToBuf(newTime), ref answer, ref len, ReadTimeout, ref err))
                {
                    return;
                }
                // SendCommand returns false for error 0x22 because ReadData returns 0 for it; that
                // code is still treated as success here.
                if (err == 0x22)
                {
                    return;
                }
                // Other failures throw NoMessageException so the first catch adds only the Capt
                // prefix; exceptions raised elsewhere also get their message appended.
                throw new NoMessageException();
            }
            catch (NoMessageException noEx)
            {
                string sMess = Capt + Properties.CommonResource.cSyncTimeError;
                throw WWErrors.CatchException(noEx, true, true, sMess);
            }
            catch (Exception ex)
            {
                string sMess = Capt + Properties.CommonResource.cSyncTimeError + ex.Message;
                throw WWErrors.CatchException(ex, true, true, sMess);
            }
        }

        /// <summary>
        /// Fetches records of the kind named by command from a cut-protocol meter. Without a stored
        /// position it searches for the record at date dt and reads cmdGet records from there;
        /// afterwards lastPosition holds the next position, so repeated calls read on in order.
        /// Returns false when the descriptor, a read or the search fails, or when the newest record
        /// is older than dt.
        /// </summary>
        private bool GetCutVersionData(byte command, DateTime dt, ref byte[] answer, ref int len, UInt32 readTm, ref int lastPosition)
        {
            len = 0;
            byte cmdGet = 1;
            byte cmdDT = 0, err = 0;
            // Each kind pairs with a descriptor command and a batch size: profile 0xC9 and 12
            // records, archive 0xCB and 1, events 0xCE and 10.
            switch (command)
            {
                case CMD_CUT_PROFILE: cmdDT = 0xC9; cmdGet = 12; break;
                case CMD_CUT_ARC: cmdDT = 0xCB; cmdGet = 1; break;
                case CMD_CUT_EVENT: cmdDT = 0xCE; cmdGet = 10; break;
                default:
                    WWErrors.ToConsole(string.Format("Unknown command {0:X2}", command));
                    return false;
            }
            // recAll -1 means the descriptor has not been read in this load; LoadArchiveData and
            // LoadProfileData reset it, while LoadLogEventData fills both counts itself. recFull
            // comes from reply byte 11 and recAll from byte 13.
            if (recAll == -1)
            {
                int tmpLen = 0;
                if (!SendCommand(cmdDT, null, ref answer, ref tmpLen, readTm, ref err))
                {
                    return false;
                }
                recFull = Buf2UShort(answer, 11);
                recAll = Buf2UShort(answer, 13);
                if (recAll <= 0)
                {
                    return false;
                }
            }

            // Continuation: cmdGet records are requested from the stored position, which then
            // moves on by the count the meter reports in byte 11; on failure lastPosition stays
            // -1, so the next call searches again.
            if (lastPosition >= 0)
            {
                int i1 = lastPosition;
                lastPosition = -1;
                //Запрос пакета
                bool ans_ok = SendCommand(command, new byte[] { cmdGet, 1, (byte)(i1 / 256), (byte)i1 }, ref answer, ref len, readTm, ref err);
                if (ans_ok)
                {
                    lastPosition = i1 + answer[11];
                }
                return ans_ok;

            }
            else
            {
                //Запрос первого пакета
                if (SendCommand(command, new byte[] { 0x01, 0, 0, 0 }, ref answer, ref len, readTm, ref err))
                {
                    // The first step read one record from position 0; its byte 12 gives position
                    // ip and bytes 14-17 the date used as the lower search bound.
                    DateTime min_date = Byte2DateTime(answer, 14);
                    //Количество записей в памяти счетчика
                    int ii = recAll;
                    int j = recFull;
                    //Позиция последней записи
                    UInt16 ip = Buf2UShort(answer, 12);

                    // ip2 lies recFull-1 positions after ip, wrapped by recAll: ip 95, recFull 10
                    // and recAll 100 give (95+9) % 100 = 4. Its record is read next as the upper
                    // bound.
                    int ip2 = (ip + j - 1) % ii;

                    // An exact match on the first record returns it at once, with the continuation
                    // starting after the records it reported.
                    if (min_date == dt)
                    {
                        lastPosition = answer[11];
                        return true;
                    }


                    //Запрос последнего пакета
                    if (!SendCommand(command, new byte[] { 0x01, 1, (byte)(ip2 / 256), (byte)ip2 }, ref answer, ref len, readTm, ref err))
                    {
                        return false;
                    }
                    DateTime max_date = Byte2DateTime(answer, 14);
                    // Нет данных
                    if (max_date < dt)
                    {
                        if (command != CMD_CUT_EVENT)
                        {
                            WWErrors.ToConsole("Еще нет данных на " + dt.ToString());
                        }
                        return false;
                    }



                    // ib estimates how many positions to step back from ip2: for profiles the
                    // minutes from dt to the newest record divided by meterInterval (120 minutes
                    // at 30 gives 4), none for the archive and cmdGet for events.
                    int ib = cmdGet;
                    switch (command)
                    {
                        case CMD_CUT_PROFILE:
                            TimeSpan diff = max_date - dt;
                            ib = (int)diff.TotalMinutes / meterInterval;
                            break;
                        case CMD_CUT_ARC:
                            ib = 0;
                            break;
                        case CMD_CUT_EVENT:
                            ib = cmdGet;
                            break;
                    }

                    // Проверка, в искомом ли мы пакете
                    if (ib < recFull)
                    {
                        // When the estimate lies within recFull, position ip2-ib is tried
                        // directly, wrapping below zero: ip2 4 and ib 6 with recAll 100 give 98.
                        int ip1 = ip2 - ib;
                        if (ip1 < 0)
                        {
                            ip1 = ii + ip1;
                        }

                        if (SendCommand(command, new byte[] { 0x01, 1, (byte)(ip1 / 256), (byte)ip1 }, ref answer, ref len, readTm, ref err))
                        {
                            DateTime t = Byte2DateTime(answer, 14);
                            // Archive records are compared by day only.
                            if (command == CMD_CUT_ARC)
                            {
                                t = t.Date;
                            }
                            // A record at or before dt starts the batch: for cmdGet 1 the record
                            // already read is returned, otherwise the batch is requested from that
                            // position.
                            if (t <= dt)
                            {
                                lastPosition = -1;
                                bool fl = cmdGet == 1 || SendCommand(command, new byte[] { cmdGet, 1, (byte)(ip1 / 256), (byte)ip1 }, ref answer, ref len, readTm, ref err);
                                if (fl)
                                {
                                    lastPosition = ip1 + answer[11];
                                }
                                return fl;
                            }
                        }
                    }

                    // Otherwise the search narrows between ip and ip2. dtmin and dtmax keep their
                    // starting values, so the range test below gives the same result on every
                    // pass; each probe lies 1/1.618 of the way from tempMin to tempMax (10 and 60
                    // give 10 + round(30.9) = 41), and its date moves one bound until it equals dt
                    // or the bounds are adjacent.
                    DateTime dtmin = min_date, dtmax = max_date, dtact = DateTime.MinValue;
                    ushort tempMin = ip;
                    int tempMax = ip2, tempip = 0;
                    // Попытка сузить диапазон поиска нужного пакета
                    bool isFinded = false;
                    while (!isFinded)
                    {
                        // искомый пакет должен лежать между min и max, иначе продолжить использовать квадратный поиск
                        if (dtmin < dt && dt < dtmax)
                        {
                            // В тестовых запросах лучший способ узнать "среднюю" точку - это число Фибоначчи
                            tempip = tempMin + (int)Math.Round((tempMax - tempMin) / 1.618);
                            // Нужную норму соблюдать необязательно (не всегда равно recFull), так что от tempip не высчитываем

                            //ушли куда-то не туда, потеряли данные - продолжим квадратный поиск только как-нибудь по другому
                            if (!SendCommand(command, new byte[] { 0x01, 1, (byte)(tempip / 256), (byte)tempip }, ref answer, ref len, readTm, ref err))
                            {
                                // A failed probe leaves isFinded false, so the method returns
                                // false.
                                break;
                            }
                            dtact = Byte2DateTime(answer, 14);
                            // нашли, что нам нужно
                            if (dtact == dt)
                            {
                                isFinded = true;
                                break;
                            }
                        }
                        else
                        {
                            // dt not strictly inside the bounds: the batch starts at tempMin when
                            // dt is earlier than dtmin, otherwise at tempMax.
                            tempip = dt < dtmin ? tempMin : tempMax;
                            isFinded = true;
                            break;
                        }

                        // зажимаем верхний и нижний диапазон
                        if (dtact < dt)
                        {
                            tempMin = (ushort)tempip;
                        }
                        else if (dtact > dt)
                        {
                            tempMax = (ushort)tempip;
                        }

                        // сузили диапазон до нельзя - дальше все делаем так, как будто пришел нужный нам пакет данных
                        if (tempMin + 1 >= tempMax)
                        {
                            tempip = tempMax;
                            isFinded = true;
                            break;
                        }
                    }

                    // искомый пакет найден
                    if (isFinded)
                    {
                        lastPosition = -1;
                        // The found position is read as a batch of cmdGet records and the
                        // continuation set after the records received.
                        bool fl = SendCommand(command, new byte[] { cmdGet, 1, (byte)(tempip / 256), (byte)tempip }, ref answer, ref len, readTm, ref err);
                        if (fl)
                        {
                            lastPosition = tempip + answer[11];
                        }
                        return fl;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Reads daily archive records from the last billing date in the database up to today, one
        /// request per day, storing each positive value of each record in range.
        /// </summary>
        public override void LoadArchiveData()
        {
            WWErrors.ToConsole(Properties.CommonResource.logLoadArchiveData, this);
            DateTime sdate = MeterDevice.GetLastDataBilling(IdDevice, PortID);
            DateTime edate = DateTime.Now;

            // bcp counts successful replies; the first failure of a load repeats the same day
            // once, later failures fall back to GetPLCArhiveData.
            int bcp = 0;
            int cutVersionIp = -1;
            // Forces GetCutVersionData to read the archive descriptor again for this load.
            recAll = -1;

            byte err = 0;
            do
            {
                byte[] answer = null;
                int len = 0;
                List<string> Query = new List<string>();

                #region -- Команда за сутки (без тела) --
                // Request data: a count byte of 1 and the start day packed in UTC by
                // DateTime2Byte.
                byte[] start_date = DateTime2Byte(sdate.ToUniversalTime());
                byte[] datecom = new byte[1 + start_date.Length];
                datecom[0] = Convert.ToByte(1); //1 - пакеты статус 1 - получить
                start_date.CopyTo(datecom, 1);
                WWErrors.ToConsole(Properties.CommonResource.logLoadArchiveDataFromDate.Trim() + " " + sdate.ToString(MainVar.cDT));

                bool isSuccess = false;
                if (!isCutVersion)
                {
                    isSuccess = SendCommand(0xCC, datecom, ref answer, ref len, ReadTimeout, ref err);
                }
                // Error 0x22 ends the whole load, not just the current day.
                if (err == 0x22)
                {
                    WWErrors.ToConsole("Нет данных, начиная с " + sdate.ToString(MainVar.cDT));
                    break;
                }

                if (isCutVersion && !isSuccess)
                {
                    isSuccess = GetCutVersionData(CMD_CUT_ARC, sdate, ref answer, ref len, ReadTimeout, ref cutVersionIp);
                }

                #endregion

                #region -- Обработка команды --
                if (isSuccess)
                {
                    bcp++;
                    // Byte 11 is the number of records in the reply; 0 ends the load.
                    byte dataCount = answer[11];
                    if (dataCount == 0)
                    {
                        WWErrors.ToConsole(Properties.CommonResource.cNoDataFor.Trim() + " " + sdate.ToString(MainVar.cDT));
                        break;
                    }

                    for (int i = 0; i < dataCount; i++)
                    {
                        // Records are 51 bytes from byte 12, two bytes later in cut replies: the
                        // third record of a cut reply starts at 14 + 102 = 116. A record needing
                        // more than the received bytes ends the loop.
                        int j = (12 + (isCutVersion ? 2 : 0)) + (i * 51);
                        if (j + 48 > answer.Length)
                        {
                            break;
                        }
                        DateTime t = Byte2DateTime(answer, j);

                        // Only records dated from sdate through now are stored; the MinValue that
                        // Byte2DateTime gives for a bad date falls before sdate and is skipped
                        // too.
                        if (t < sdate || t > edate)
                        {
                            continue;
                        }

                        // A record timestamp with a time of day is moved to midnight so it is
                        // stored against its day.
                        if (t.TimeOfDay != TimeSpan.Zero)
                        {
                            if (useDump)
                            {
                                WWErrors.ToConsole("Time correction from date {0} to {1}", t, t.Date);
                            }
                            {
                                t = t.Date;
                            }
                        }

                        // sdate follows the newest stored day, so the AddDays(1) at the end
                        // requests the day after it.
                        if (t > sdate)
                        {
                            sdate = t;
                        }
                        // After the 4-byte date come 4-byte big-endian values in hundredths, each
                        // stored only when positive; the third value and the three after the total
                        // are read but not stored.
                        j += 4;
                        if (t != DateTime.MinValue)
                        {
                            if (t.TimeOfDay == TimeSpan.Zero)
                            {
                                double text;
                                text = (double)(BufWatt10_toFloat(answer, j));
                                if (text>0)
                                    Query.Add(MainVar.MakeExecSQL("AddToData", idFider.ToString() + ",'" + t.ToString(MainVar.cDT) + "'," + text.ToString() + ",1,1,1,8,0,255,1,0"));
                                j += 4;

                                text = (double)(BufWatt10_toFloat(answer, j));
                                if (text > 0)
                                Query.Add(MainVar.MakeExecSQL("AddToData", idFider.ToString() + ",'" + t.ToString(MainVar.cDT) + "'," + text.ToString() + ",1,1,3,8,0,255,1,0"));
                                j += 4;

                                //Отбираенная реактивная
                                text = (double)(BufWatt10_toFloat(answer, j));
                                j += 4;

                                //Запасенная реактивная
                                text = (double)(BufWatt10_toFloat(answer, j));
                                if (text > 0)

                                Query.Add(MainVar.MakeExecSQL("AddToData", idFider.ToString() + ",'" + t.ToString(MainVar.cDT) + "'," + text.ToString() + ",1,1,2,8,0,255,1,0"));
                                j += 4;

                                //TARIF 1
                                text = (double)(BufWatt10_toFloat(answer, j));
                                if (text > 0)
                                Query.Add(MainVar.MakeExecSQL("AddToData", idFider.ToString() + ",'" + t.ToString(MainVar.cDT) + "'," + text.ToString() + ",1,1,1,8,1,255,1,0"));
                                j += 4;

                                //TARIF 2
                                text = (double)(BufWatt10_toFloat(answer, j));
                                if (BufWatt10_toFloat(answer, j)>0)
                                Query.Add(MainVar.MakeExecSQL("AddToData", idFider.ToString() + ",'" + t.ToString(MainVar.cDT) + "'," + text.ToString() + ",1,1,1,8,2,255,1,0"));
                                j += 4;

                                //TARIF 3
                                text = (double)(BufWatt10_toFloat(answer, j));
                                if (text>0)
                                Query.Add(MainVar.MakeExecSQL("AddToData", idFider.ToString() + ",'" + t.ToString(MainVar.cDT) + "'," + text.ToString() + ",1,1,1,8,3,255,1,0"));
                                j += 4;

                                //TARIF 4
                                text = (double)(BufWatt10_toFloat(answer, j));
                                if (text > 0)
                                Query.Add(MainVar.MakeExecSQL("AddToData", idFider.ToString() + ",'" + t.ToString(MainVar.cDT) + "'," + text.ToString() + ",1,1,1,8,4,255,1,0"));
                                j += 4;

                                //Суммарная активная (все тарифы)
                                double sum;
                                sum = (double)(BufWatt10_toFloat(answer, j));
                                if (sum>0)
                                Query.Add(MainVar.MakeExecSQL("AddToData", idFider.ToString() + ",'" + t.ToString(MainVar.cDT) + "'," + sum.ToString() + ",1,1,4,8,0,255,1,0"));
                                j += 4;

                                //CRC расчитанная
                                BufWatt10_toFloat(answer, j);
                                j += 4;

                                //CRC полученная - основное, что должно быть в порядке.
                                BufWatt10_toFloat(answer, j);
                                j += 4;

                                //Код ошибки счета
                                BufWatt10_toFloat(answer, j);
                            }
                        }
                    }
                }
                else if (bcp == 0)
                {
                    // The first failure of a load repeats the same day: continue goes to the loop
                    // test without advancing sdate.
                    bcp = 1;
                    continue;
                }
                else
                {
                    // Later failures try the archive over PLC instead; nothing is added to Query
                    // for that day here.
                    GetPLCArhiveData(idFider, MeterSerial.ToString(), nCall);
                }
                #endregion
                // Queries run once per day, and GetAuOK stays true once any day produced a query.
                queryResult = Query.ToArray(); 
                ExecSqls();

                GetAuOK |= queryResult.Any();

                #region -- Формирование даты следующего пакета для запроса --
                sdate = sdate.AddDays(1);
                #endregion
            }
            while (sdate.Date <= edate.Date);
        }


        /// <summary>
        /// Reads the present counter totals with CMD_CURRENT and CMD_CURRENT_EXT and stores every
        /// non-negative value with the current local time; if the first command fails nothing is
        /// stored.
        /// </summary>
        public override void LoadCurrent()
        {
            WWErrors.ToConsole(Properties.CommonResource.logLoadCurrent, this);

            byte[] answer = null;
            int len = 0;
            DateTime DE = DateTime.Now;
            byte err = 0;
            List<string> Query = new List<string>();

            if (SendCommand(CMD_CURRENT, null, ref answer, ref len, ReadTimeout, ref err))
            {
                // Values in the CMD_CURRENT reply are 5 bytes apart, one at 11 and one at 16, and
                // byte 27 gives the tariff count.
                int i = 11;

                double t = BufWatt10_toFloat(answer, i);
                if (t >=0.0)
                { Query.Add(MainVar.MakeExecSQL("AddToData", idFider.ToString() + ",'" + DE.ToString(MainVar.cDTime) + "'," + t.ToString() + ",1,1,1,8,0,255,1,0")); }

                i = 16;
                t = BufWatt10_toFloat(answer, i);
                if (t >=0.0)
                { Query.Add(MainVar.MakeExecSQL("AddToData", idFider.ToString() + ",'" + DE.ToString(MainVar.cDTime) + "'," + t.ToString() + ",1,1,3,8,0,255,1,0"));}

                i = 27;
                int tarifs = answer[27];
                // 0xFF means four tariffs; any other value is one less than the count, so 2 gives
                // 3.
                if (tarifs == 0xFF)
                {
                    tarifs = 4;
                }
                else
                {
                    tarifs++;
                }

                int rNum = answer[26];

                if(SendCommand(CMD_CURRENT_EXT, null, ref answer, ref len, ReadTimeout, ref err))
                {
                    i = 11;
                    t = BufWatt10_toFloat(answer, i);
                    if (t >=0.0)
                    { Query.Add(MainVar.MakeExecSQL("AddToData", idFider.ToString() + ",'" + DE.ToString(MainVar.cDTime) + "'," + t.ToString() + ",1,1,2,8,0,255,1,0")); }

                    // Tariff n is read from 16 + 5*(n-1), so tariffs 1 to 4 sit at 16, 21, 26 and
                    // 31; the bounds test stops early on a short reply.
                    for (byte itr = 1; itr <= tarifs; itr++)
                    {
                        i=16+(5*(itr-1));
                        if (i + 4 > answer.Length)
                        {
                            break;
                        }
                        t = BufWatt10_toFloat(answer, i);
                        if(t >=0.0)
                        { Query.Add(MainVar.MakeExecSQL("AddToData", idFider.ToString() + ",'" + DE.ToString(MainVar.cDTime) + "'," + t.ToString() + ",1,1,1,8," + itr.ToString() + ",255,1,0")); }
                    }

                    // Прямая сумма
                    i = 36;
                    // Of the totals from byte 36 on, only the one at 41 is stored; the values at
                    // 36, 46, 51 and 56 are decoded but not stored.
                    t = BufWatt10_toFloat(answer, i);

                    // Обратная сумма
                    i = 41;
                    double title = BufWatt10_toFloat(answer, i);
                    if (title >=0.0)
                    { Query.Add(MainVar.MakeExecSQL("AddToData", idFider.ToString() + ",'" + DE.ToString(MainVar.cDTime) + "'," + title.ToString() + ",1,1,4,8,0,255,1,0")); }

                    // Та, что исчислена счетчиком
                    i = 46;
                    double title1 = BufWatt10_toFloat(answer, i);

                    // Экспертная
                    i = 51;
                    double title2 = BufWatt10_toFloat(answer, i);

                    i = 56;
                    BufWatt10_toFloat(answer, i);
                }
            }
            queryResult = Query.ToArray();
            ExecSqls();
        }

        /// <summary>
        /// DB compatable billing load
        /// </summary>
        public override void LoadProfileData()
        {
            // Reading starts from the last stored profile point and stops at once when less than
            // one interval has passed on the meter clock returned by GetTimeSmart.
            DateTime lastDT = MeterDevice.GetLastPointProfilV2(IdDevice, PortID);
            WWErrors.ToConsole(Properties.CommonResource.cLoadProfileDataFrom.Trim() + " " + lastDT.ToString() + ")", this);

            if (lastDT.AddMinutes(meterInterval) > GetTimeSmart())
            {
                WWErrors.ToConsole(Properties.CommonResource.cReadNotNeeded, this);
                return;
            }

            byte[] answer = null;
            int len = 0;
            byte err = 0;

            #region --Boot--
            
            // The 0xC9 descriptor is read in both modes: it supplies recFull and recAll for
            // GetCutVersionData, the tariff mask at byte 31 and the interval in minutes at byte
            // 33. When it fails, nothing is loaded.
            recAll = -1;
            DateTime sdate = DateTime.MinValue;
            if (SendCommand(0xC9, null, ref answer, ref len, ReadTimeout, ref err))
            {
                recFull = Buf2UShort(answer, 11);
                recAll = Buf2UShort(answer, 13);
                short tarifRec = Buf2Short(answer, 31);
                int mInt = answer[33];
                // The loop walks the 16-bit mask from its lowest bit, so bit 0 means tariff 1, and
                // index 0, the top bit, is never checked: mask 0x0005 gives tariffs 1 and 3.
                string tarifStr = ToBin(tarifRec, 16);


                List<int> tarifMass = new List<int>();
                int tmpInt = 1;
                for (int i = tarifStr.Length - 1; i > 0; i--)
                {
                    if (tarifStr[i].Equals('1'))
                    {
                        tarifMass.Add(tmpInt);
                    }
                    tmpInt++;
                }
            #endregion

            #region -- FOR 1 --

                DateTime DE = DateTime.Now, finalDT = DateTime.MinValue;

                // The first request asks for the interval ending one interval after the last
                // stored point.
                DateTime tDataBillSIncr = lastDT.AddMinutes(mInt);
                byte summerTime = 0;
                bool isWinerTime = false;
                int lastPos = -1;
                do
                {

                    // Дата начала порции запроса
                    #region--Command--
                    byte[] start_dateB = DateTime2Byte(tDataBillSIncr.ToUniversalTime());
                    byte[] command = new byte[1 + start_dateB.Length];
                    // The first command byte is 0x32 on the autumn change day and 0x30 otherwise;
                    // the reply's record count must also stay below that value, 50 or 48.
                    command[0] = (byte)(MainVar.SummerToWinter(tDataBillSIncr) ? 0x32 : 0x30);
                    start_dateB.CopyTo(command, 1);
                    #endregion
                #region --Send--

                    WWErrors.ToConsole(Capt + ": " + Properties.CommonResource.cGetDataWith + " " + (tDataBillSIncr.AddMinutes(-mInt)).ToString(MainVar.cDTime));

                    bool isSuccess = false;
                    if (!isCutVersion)
                    {
                        isSuccess = SendCommand(0xCA, command, ref answer, ref len, ReadTimeout, ref err);
                    }
                    if (err == 0x22)
                    {
                        WWErrors.ToConsole("Нет данных, начиная с " + tDataBillSIncr.ToString(MainVar.cDT));
                        break;
                    }
                    if (isCutVersion && !isSuccess)
                    {
                        isSuccess = GetCutVersionData(CMD_CUT_PROFILE, tDataBillSIncr, ref answer, ref len, ReadTimeout, ref lastPos);
                    }
                #endregion

                #region --Receive--
                    // A reply is processed only with a record count from 1 to command[0]-1;
                    // anything else ends the load.
                    if (isSuccess && answer[11] > 0 && answer[11] < command[0])
                    {
                        List<string> Query = new List<string>();
                        int pointCount = 0;
                        int cCount = isCutVersion ? 2 : 0;
                        for (int i = 0; i < answer[11]; i++)
                        {
                            int pos;
                            // Each record is a 4-byte date plus 2 bytes per tariff in the mask,
                            // starting at 12 (14 in cut replies): two tariffs give 8-byte records
                            // at 12, 20, 28 and so on.
                            pos = 12 + cCount + (i * ((tarifMass.Count * 2) + 4));;
                            if (pos + 4 + (tarifMass.Count * 2) > answer.Length)
                            {
                                break;
                            }

                            DE = Byte2DateTime(answer, pos);

                                // Records no later than the last stored point (except the repeated
                                // autumn hour), in the future or not on the hour or half hour end
                                // the packet.
                                if (finalDT >= DE && !(MainVar.SummerToWinter(DE) && DE.Hour == 3 && (DE.Minute == 0 || (isWinerTime && DE.Minute == 30))))
                                {
                                    break;
                                }
                                else if (DE > DateTime.Now || DE.Second != 0 || (DE.Minute != 0 && DE.Minute != 30))
                                {
                                    if (useDump)
                                    {
                                        WWErrors.ToConsole("Incorrect date = " + DE.ToString());
                                    }
                                    break;
                                }

                            // summerTime is written with each value: 1 for the repeated 03:30
                            // record and the record after it, where isWinerTime is also cleared,
                            // and 0 otherwise.
                            if (isWinerTime && summerTime == 1)
                            {
                                summerTime = 1;
                                isWinerTime = false;
                            }
                            else
                            {
                                summerTime = 0;
                            }
                            // On the autumn change day a 03:00 record not later than the last one
                            // stored is the repeated hour: it is moved to 04:00 and isWinerTime is
                            // set.
                            if (DE.Hour == 3 && DE.Minute == 0 && DE <= finalDT && MainVar.SummerToWinter(DE))
                            {
                                //letnee vremya --> zimnee vremya
                                summerTime = 0;
                                isWinerTime = true;
                                DE = DE.Date.AddHours(4);
                            }
                            else if (isWinerTime && DE.Hour == 3 && DE.Minute == 30 && MainVar.SummerToWinter(DE))
                            {
                                //reset to letnee v_r
                                summerTime = 1;
                            }

                            // On the spring change day a 04:00 record is stored as 03:00.
                            if (MainVar.WinterToSummer(DE) && DE.Hour == 4 && DE.Minute == 0)
                            {
                                //zimnee vremya --> letnee vremya
                                DE = DE.Date.AddHours(3);
                            }

                            pos += 4;
                            if (DE != DateTime.MinValue)
                            {
                                #region --Work--

                                // Records are stamped at the end of their interval; moving DE back
                                // by mInt gives the start, and point numbers the interval within
                                // the day: 10:30 with 30-minute intervals gives 630/30 + 1 = 22.
                                DE=DE.AddMinutes(-mInt);
                                pointCount++;
                                int point = ((DE.Hour * 60) + DE.Minute) / mInt + 1;

                                // Each value is raw * koefGN_P / 2 / 1000: raw 300 with koefGN_P
                                // 10 gives 1.5. Values are read in mask order, and pos moves on
                                // only when the year check passes.
                                if (tarifMass.Contains(1))
                                {
                                    // Values up to the current year are stored.
                                    if (DE.Year <= DateTime.Now.Year)
                                    {
                                        double ad= (((double)Buf2UShort(answer, pos)) * koefGN_P / 2.0) / 1000.0;
                                        Query.Add(MainVar.MakeExecSQL("AddToData", idFider.ToString() + ",'" + DE.ToString(MainVar.cDTime)
                                            + "'," + ad.ToString()+ ",1,1,1,29," + summerTime.ToString() + ",255,100," + point));
                                        pos += 2;
                                    }
                                }
                                if (tarifMass.Contains(2))
                                {
                                    if (DE.Year <= DateTime.Now.Year)
                                    {
                                        double ad= (((double)Buf2UShort(answer, pos)) * koefGN_P / 2.0) / 1000.0;
                                        Query.Add(MainVar.MakeExecSQL("AddToData", idFider.ToString() + ",'" + DE.ToString(MainVar.cDTime) + "'," + ad.ToString()
                                            + ",1,1,2,29," + summerTime.ToString() + ",255,100," + point));
                                        pos += 2;
                                    }
                                }
                                if (tarifMass.Contains(3))
                                {
                                    if (DE.Year <= DateTime.Now.Year)
                                    {
                                        double ad= (((double)Buf2UShort(answer, pos)) * koefGN_P / 2.0) / 1000.0;
                                        Query.Add(MainVar.MakeExecSQL("AddToData", idFider.ToString() + ",'" + DE.ToString(MainVar.cDTime) + "'," + ad.ToString()
                                            + ",1,1,3,29," + summerTime.ToString() + ",255,100," + point));
                                        pos += 2;
                                    }
                                }
                                if (tarifMass.Contains(4))
                                {
                                    if (DE.Year <= DateTime.Now.Year)
                                    {
                                        double ad= (((double)Buf2UShort(answer, pos)) * koefGN_P / 2.0) / 1000.0;
                                        Query.Add(MainVar.MakeExecSQL("AddToData", idFider.ToString() + ",'" + DE.ToString(MainVar.cDTime) + "'," + ad.ToString()
                                            + ",1,1,4,29," + summerTime.ToString() + ",255,100," + point.ToString()));
                                        pos += 2;
                                    }
                                }
                                // finalDT is the start of the last stored interval, against which
                                // later records in this and following replies are checked.
                                finalDT = DE;

                                #endregion
                            }
                        }

                        queryResult = Query.ToArray();
                        ExecSqls();

                        GetGrOK |= queryResult.Any();
                       
                        #region--Formation etc--

                        // On the autumn change day a reply of more than four points advances the
                        // next request two intervals less.
                        if (MainVar.SummerToWinter(tDataBillSIncr) && pointCount > 4)
                        {
                            //Это сделано для того, что бы при переходе не пересекались максимумы
                            pointCount -= 2;
                        }
                        // The next request starts pointCount intervals later, or one interval
                        // after the last record when that is later.
                        tDataBillSIncr = tDataBillSIncr.AddMinutes(mInt * pointCount);
                        if (DE > tDataBillSIncr)
                        {
                            tDataBillSIncr = DE.AddMinutes(mInt);
                        }

                        len = 0; answer = null;
                        // An unreadable record date leaves DE at MinValue and ends the load.
                        if (DE == DateTime.MinValue)
                        {
                            break;
                        }
                        #endregion

                    }
                    else
                    {
                        break;
                    }
                    #endregion
                }
                while (tDataBillSIncr < DateTime.Now);
                #endregion
                return;
            }
        }

        public override void LoadAutoreadProfile()
        {
        }

        public override void LoadEnergyParam()
        {
            #region -- Текущие, инициализация --

            WWErrors.ToConsole(Properties.CommonResource.logLoadEnergyParam, this);

            byte[] answer = null;
            int len = 0;

            DateTime DE = DateTime.Now;

            List<string> Query = new List<string>();
            // tField and tarif go into each record; tarif is nonzero only while an angle record is
            // written.
            byte tField = 14;
            byte tarif = 0;
            byte err = 0;

            #endregion

            #region -- Get current measurements --
            // Frequency is (raw + TWENTIETH_HZ) / (TENTH_HZ * 10) from the signed integer at byte
            // 12: raw 4900, TWENTIETH_HZ 100 and TENTH_HZ 10 give 5000/100 = 50.
            if (SendCommand(CMD_MEASUREMENTS, null, ref answer, ref len, ReadTimeout, ref err))
            {
                int ii = 12;
                int energy = Buf2Int32(answer, ii);
                double freq = (energy + TWENTIETH_HZ) / (TENTH_HZ*10d);
                Query.Add(MainVar.MakeExecSQL("AddToData", idFider.ToString() + ",'" + DE.ToString(MainVar.cDTime) + "'," + freq.ToString("F5") + ",1,1," + tField.ToString()
                             + ",7," + tarif.ToString() + ",255,0,0"));
                // Channel blocks follow from byte 16, 21 bytes each: a channel byte, then four
                // big-endian integers for current squared, active, reactive and voltage squared.
                // jj runs from 1 to CNT_CHANNEL-1, and a block past the reply's end stops the
                // loop.
                ii = 16;
                for (byte jj = 1; jj < CNT_CHANNEL; jj++)
                {
                    if (ii == 50 && mVersion == MeterVers.LEB)
                    {
                        queryResult = Query.ToArray();
                        ExecSqls();
                        return;
                    }
                    if (ii + 21 > answer.Length)
                    {
                        break;
                    }
                    byte channel = answer[ii];
                    ii++;
                    energy = Buf2Int32(answer, ii);
                    ii += 4;

                    // Current is IMAX * sqrt(raw) * sqrt(A_PER_CE_SQ / SUMPRE) / 1000; a negative
                    // raw makes it NaN and no record is written. Fields step by 20 per channel:
                    // 31, 51, 71.
                    double amp = IMAX * Math.Sqrt(energy) * Math.Sqrt(A_PER_CE_SQ / SUMPRE) / 1000d;
                    if (!Double.IsNaN(amp))
                    {
                        if (amp < 0)
                        {
                            amp = 0;
                        }
                        tField = (byte)(31 + (jj - 1) * 20);
                        Query.Add(MainVar.MakeExecSQL("AddToData", idFider.ToString() + ",'" + DE.ToString(MainVar.cDTime) + "'," + amp.ToString("F5") + ",1,1," + tField.ToString() + ",7," + tarif.ToString() + ",255,0,0"));
                    }

                    energy = Buf2Int32(answer, ii);
                    ii += 4;

                    // Active power is W_PER_CE * IMAX * VMAX * raw * FS_INT / SUMPRE / 1000,
                    // stored at 21, 41, 61; reactive power below uses the same scale.
                    double psum = W_PER_CE * IMAX * VMAX * energy * FS_INT / SUMPRE/1000d;
                    if (!Double.IsNaN(psum))
                    {
                        tField = (byte)(21 + (jj - 1) * 20);
                        Query.Add(MainVar.MakeExecSQL("AddToData", idFider.ToString() + ",'" + DE.ToString(MainVar.cDTime) + "'," + psum.ToString("F5") + ",1,1," + tField.ToString() + ",7," + tarif.ToString() + ",255,0,0"));
                    }

                    energy = Buf2Int32(answer, ii);
                    ii += 4;

                    double qsum = W_PER_CE * IMAX * VMAX * energy * FS_INT / SUMPRE/1000d;
 
                    if (!Double.IsNaN(qsum))
                    {
                        // Мощность полная
                        double sqsum = Math.Sqrt(psum * psum + qsum * qsum);
                        // Apparent power sqrt(P² + Q²) goes to field 29, 49, 69: P 3 and Q 4 give
                        // 5.
                        tField = (byte)(29 + (jj - 1) * 20);
                        Query.Add(MainVar.MakeExecSQL("AddToData", idFider.ToString() + ",'" + DE.ToString(MainVar.cDTime) + "'," + sqsum.ToString("F5") + ",1,1," + tField.ToString() + ",7," + tarif.ToString() + ",255,0,0"));

                        // Угол на отдачу (обратный cosf)
                        try
                        {
                            // The angle is built from Cos2Angle(P/S) by quadrant: kept as is for
                            // P≥0 and Q≥0, subtracted from 360 for P≥0 and Q<0, subtracted from
                            // 180 for P<0 and Q≥0, added to 180 when both are negative.
                            double coskm = psum / sqsum;

                            double phases = Double.NaN;
                            if (psum >= 0 && qsum >= 0)
                            {
                                phases = Cos2Angle(coskm);
                            }
                            else if (psum >= 0 && qsum < 0)
                            {
                                phases = 360 - Cos2Angle(coskm);
                            }
                            else if (psum < 0 && qsum >= 0)
                            {
                                phases = 180 - Cos2Angle(coskm);
                            }
                            else if (psum < 0 && qsum < 0)
                            {
                                phases = 180 + Cos2Angle(coskm);
                            }
                            // The angle uses field 81 with tarif set per channel (40, 51, 62).
                            // tarif is reset afterwards, so the following records carry 0.
                            tField = 81;
                            if (jj == 1)
                            {
                                tarif = 40;
                            }
                            else if (jj == 2)
                            {
                                tarif = 51;
                            }
                            else if (jj == 3)
                            {
                                tarif = 62;
                            }
                            if (!Double.IsNaN(phases))
                                Query.Add(MainVar.MakeExecSQL("AddToData", idFider.ToString() + ",'" + DE.ToString(MainVar.cDTime) + "'," + phases.ToString("F5") + ",1,1," + tField.ToString() + ",7," + tarif.ToString() + ",255,0,0"));
                            tarif = 0;
                        }
                        catch { }
                    }

                    // Квадрат напряжения, квант 2^-14
                    energy = Buf2Int32(answer, ii);
                    ii += 4;

                    // Voltage is sqrt(V_PER_CE_SQ / SUMPRE) * VMAX * sqrt(raw) / 1000, stored at
                    // 32, 52, 72.
                    double volt = Math.Sqrt(V_PER_CE_SQ / SUMPRE) * VMAX * Math.Sqrt(energy)/1000d;
                    if (!Double.IsNaN(volt))
                    {
                        if (volt < 0)
                        {
                            volt = 0;
                        }
                        tField = (byte)(32 + (jj - 1) * 20);
                        Query.Add(MainVar.MakeExecSQL("AddToData", idFider.ToString() + ",'" + DE.ToString(MainVar.cDTime) + "'," + volt.ToString("F5") + ",1,1," + tField.ToString() + ",7," + tarif.ToString() + ",255,0,0"));
                    }
                }

                // Torgrids meters add two angles from bytes 72 and 76, each SHIFT_PER_PHASE or
                // SHIFT_PER_PHASE_C plus raw * 360 / SUMPRE, stored in field 81 with tarif 10 and
                // 20.
                if (mVersion == MeterVers.TORGRIDS)
                {
                    ii = 72;
                    // Квадрат фазового сдвигу, квант 2^-17 град.
                    energy = Buf2Int32(answer, ii);
                    ii += 4;

                    double angle1 = (SHIFT_PER_PHASE + energy * 360.0 / SUMPRE);
                    Query.Add(MainVar.MakeExecSQL("AddToData", idFider.ToString() + ",'" + DE.ToString(MainVar.cDTime) + "'," + angle1.ToString("F5") + ",1,1," + 81.ToString()
                                 + ",7," + 10.ToString() + ",255,0,0"));

                    // Квадрат фазового сдвигу, квант 2^-17 град.
                    energy = Buf2Int32(answer, ii);
                    double angle2 = (SHIFT_PER_PHASE_C + energy * 360.0 / SUMPRE);
                    Query.Add(MainVar.MakeExecSQL("AddToData", idFider.ToString() + ",'" + DE.ToString(MainVar.cDTime) + "'," + angle2.ToString("F5") + ",1,1," + 81.ToString()
                                 + ",7," + 20.ToString() + ",255,0,0"));
                }
            }
            #endregion

            queryResult = Query.ToArray();
            ExecSqls();
        }

        /// <summary>
        /// True when bit bitNumber of b is set: GetBit(0x100, 8) is true.
        /// </summary>
        static private bool GetBit(uint b, int bitNumber)
        {
            return ((b & (1 << bitNumber)) != 0);
        }

        public override void LoadLogEventData()
        {
            // Meters below software version 0x69 are skipped with a message.
            if (SW_Vers < 0x69)
            {
                WWErrors.ToConsole(Properties.CommonResource.cRequestedTypeNotSupported + " (SW vers=" + SW_Vers.ToString() + ")");
                return;
            }
            WWErrors.ToConsole(Properties.CommonResource.logLoadLogEventData, this);

            DateTime sDate = MeterDevice.GetLastDataJurnal(IdDevice, PortID);

            #region -- Определить количество действий на счетчике --
            byte[] answer = null;
            int len2 = default(int);
            byte err = 0;
            DateTime max_date = DateTime.MinValue;
            // The 0xCE descriptor gives recFull at 11, recAll at 13 (also used by
            // GetCutVersionData) and the newest event date at 19, which bounds the loop. Error
            // 0x22 means no events; other failures throw NoMessageException to the caller.
            if (SendCommand(0xCE, null, ref answer, ref len2, ReadTimeout, ref err))
            {
                recFull = Buf2Short(answer, 11);
                recAll = Buf2Short(answer, 13);
                max_date = Byte2DateTime(answer, 19);
            }
            else
            {
                if (err == 0x22)
                {
                    return;
                }
                throw new NoMessageException();
            }
            #endregion

            List<string> Query = new List<string>();


            DateTime t = sDate;
            // When the last stored journal date is after startDate, the first record kept is not
            // written, only remembered as the previous code; isNewDate is cleared after it.
            bool isNewDate = t > startDate;
            int ip = -1;
            do
            {
                byte[] start_date = DateTime2Byte(t.ToUniversalTime());
                byte[] datecom = new byte[1 + start_date.Length];
                // The count byte 10 goes before the packed UTC start date, as the count byte does
                // for the archive.
                datecom[0] = Convert.ToByte(10); //10 - данные за сутки
                start_date.CopyTo(datecom, 1);

                // oldval starts at 0 for every reply, so the first record of a reply finds no
                // cleared bits.
                uint oldval = 0;
                bool isSuccess = false;
                if (!isCutVersion)
                {
                    isSuccess = SendCommand(0xCF, datecom, ref answer, ref len2, ReadTimeout, ref err);
                }
                if (err == 0x22)
                {
                    WWErrors.ToConsole("Нет данных, начиная с " + t.ToString(MainVar.cDTime));
                    break;
                }
                if (isCutVersion && !isSuccess)
                {
                    isSuccess = GetCutVersionData(CMD_CUT_EVENT, t, ref answer, ref len2, ReadTimeout, ref ip);
                }
                int off = isCutVersion ? 2 : 0;

                if (isSuccess)
                {
                    #region -- Если откликнулся верно --
                    int fullCount = answer[11];
                    if (fullCount == 0)
                    {
                        break;
                    }
                    // Records are 8 bytes from 12 (14 in cut replies): a packed date, then a
                    // 32-bit big-endian event code.
                    for (int i = 0; i < fullCount; i++)
                    {
                        if ((16 + off) + i * 8 + 4 > answer.Length)
                        {
                            break;
                        }
                        t = Byte2DateTime(answer, (12 + off) + i * 8);
                        // Records before 2016, after tomorrow or before startDate are skipped and
                        // leave oldval as it was.
                        if (t.Year < 2016)
                        {
                            continue;
                        }
                        if (t > DateTime.Today.AddDays(1) || t < startDate)
                        {
                            continue;
                        }

                        byte[] bCode = new byte[4];
                        int j = (16 + off) + i * 8;
                        bCode[3] = answer[j++];
                        bCode[2] = answer[j++];
                        bCode[1] = answer[j++];
                        bCode[0] = answer[j];
                        uint code = BitConverter.ToUInt32(bCode, 0);

                        if (!isNewDate)
                        {
                            // Bits 0 to 30 are checked: each set bit is logged with its own value;
                            // from bit 8 on, a bit set in the previous record and clear now is
                            // logged as the bit value minus one, e.g. bit 8 clearing gives 255. A
                            // code of exactly 1 logs no clears.
                            for (int jj = 0; jj < 31; jj++)
                            {
                                uint bit = (uint)1 << jj;

                                if ((code & bit) == bit)
                                {
                                    Query.Add(MainVar.MakeExecSQL("AddToLog", idFider.ToString() + ",'" + t.ToString(MainVar.cDTime) + "'," + (bit).ToString()));
                                }
                                if (jj >= 8)
                                {
                                    if (code != 1 && GetBit(oldval, jj) == true && GetBit(code, jj) == false)
                                    {
                                        Query.Add(MainVar.MakeExecSQL("AddToLog", idFider.ToString() + ",'" + t.ToString(MainVar.cDTime) + "'," + (bit - 1).ToString()));
                                    }
                                }
                            }
                        }
                        isNewDate = false;
                        oldval = code;
                    }
                    #endregion
                }
                else
                {
                    break;
                }

                // The next request starts one second after the last decoded record; loading stops
                // once that passes the newest event date or falls before the start date.
                t = t.AddSeconds(1);
            }
            while (!(t > max_date || t < sDate));

            // A final reply with a nonzero error byte throws before the collected queries are run.
            if (answer != null)
            {
                if (len2 > 10)
                {
                    if (answer[10] > 0)
                    {
                        throw new Exception(Properties.CommonResource.logLoadLogEventDataError);
                    }
                }
            }

            queryResult = Query.ToArray();
            ExecSqls();
        }

        public override void LoadQualityParams()
        {
        }


        /// <summary>
        /// Clears the handshake flag and, under GPRS with a session id set, sends DEINIT with
        /// operation 2 without checking the result. SendCommand also calls it when a GPRS reply
        /// comes from another address.
        /// </summary>
        public override void Close()
        {
            SendCloseSession();
            if (_useGprSmodem)
            {
                if (_gprsSessionId != 0)
                {
                    byte[] init = new byte[]{
                                (byte)'D', (byte)'E', (byte)'I', (byte)'N', (byte)'I', (byte)'T'                                 
                            };
                    byte[] answer = null;
                    int ans_len = 0;

                    WWErrors.ToConsole("Close the GPRS session");
                    SendGPRSCommand(_gprsSessionId, 0x02, init, ref answer, ref ans_len, ReadTimeout);
                }
            }
        }

        private void SendCloseSession()
        {
            if (handshake)
            {
                this.handshake = false;
            }
        }

        /// <summary>
        /// Чтение состояния реле
        /// </summary>
        /// <returns></returns>
        public override int GetRelayState()
        {
            // Returns byte 12 of the CMD_GET_RELAY reply when byte 11 is 1, otherwise -1;
            // exceptions also give -1.
            try
            {
                byte[] a = null;
                int len = 0;
                byte err = 0;
                if(SendCommand(CMD_GET_RELAY, null, ref a, ref len, ReadTimeout, ref err))
                {
                    if(a[11] == 1)
                    {
                        return a[12];
                    }
                }
            }
            catch
            {
            }
            return -1;
        }

        /// <summary>
        /// Управление реле
        /// </summary>
        /// <returns></returns>
        public override void SetRelayState(int state)
        {
            // After CMD_SET_RELAY succeeds the state is polled once a second until it reads back
            // equal or about 10 seconds pass; failures of the set or of the polling are silent.
            try
            {
                byte[] a = null;
                int len = 0;
                byte err = 0;
                if (SendCommand(CMD_SET_RELAY, new byte[] { (byte)state }, ref a, ref len, ReadTimeout, ref err))
                {
                    int rs;
                    DateTime dt = DateTime.Now;
                    do
                    {
                        System.Threading.Thread.Sleep(1000);
                        rs = GetRelayState();
                        if (state == rs)
                        {
                            break;
                        }
                    }
                    while ((DateTime.Now - dt).TotalSeconds < 10);
                }
            }
            catch
            {
            }
        }

        private void GetPLCArhiveData(int idSlaveFider, string MeterSerial, string MeterYear)
        {
            // Runs only after a handshake and never under GPRS.
            if (!handshake)
            {
                return;
            }

            if (_useGprSmodem)
            {
                return;
            }

            try
            {
                // Latest date in d_autoread for the feeder; no date, or one from today on, means
                // nothing is read.
                DateTime? td = ((DateTime?)SQLQuery.SelectScalar(string.Format("select max(dt) from d_autoread where idfiders={0}", idSlaveFider), DBToolKit.sqlConn));
                if (!td.HasValue || td.Value.Date >= DateTime.Today)
                {
                    // Дату записанную в базе используем как сдвиг
                    return;
                }

                // The PLC request carries five address bytes built by GetBytesFromSerialNumber
                // from the serial and year passed in.
                byte[] mt = GetBytesFromSerialNumber(UInt64.Parse(MeterSerial), MeterYear);

                byte[] answer = SendPLCCommand(0x108/*CMD_READ_ARCH_BY_CODE*/, mt);

                // Only a reply longer than 12 bytes is decoded, and its packed date at byte 12
                // must lie between the stored date and now.
                if (answer != null && answer.Length > 12)
                {
                    int i = 12;

                    DateTime eDT = Byte2DateTime(answer, i);
                    if (eDT < td.Value || eDT > DateTime.Now)
                    {
                        return;
                    }
                    // Values start 8 bytes after the date as 4-byte hundredths, each stored only
                    // when positive; the third value is skipped.
                    i += 8;
                    List<string> Query = new List<string>();

                    double text;
                    //Активная из сети
                    text = BufWatt10_toFloat(answer, i);
                    if (text > 0.0)
                        Query.Add(MainVar.MakeExecSQL("AddToData", idSlaveFider.ToString() + ",'" + eDT.ToString(MainVar.cDT) + "'," + text.ToString() + ",1,1,1,8,0,255,1,0"));
                    i += 4;
                    //Активная в сеть
                    text = BufWatt10_toFloat(answer, i);
                    if (text > 0.0)
                        Query.Add(MainVar.MakeExecSQL("AddToData", idSlaveFider.ToString() + ",'" + eDT.ToString(MainVar.cDT) + "'," + text.ToString() + ",1,1,3,8,0,255,1,0"));
                    i += 4;
                    //Запасенная реактивная
                    i += 4; //пропускаем
                    //Отобранная реактивная
                    text = BufWatt10_toFloat(answer, i);
                    if (text > 0.0)
                        Query.Add(MainVar.MakeExecSQL("AddToData", idSlaveFider.ToString() + ",'" + eDT.ToString(MainVar.cDT) + "'," + text.ToString() + ",1,1,2,8,0,255,1,0"));
                    i += 4;
                    // TARIF 1
                    text = BufWatt10_toFloat(answer, i);
                    if (text > 0.0)
                        Query.Add(MainVar.MakeExecSQL("AddToData", idSlaveFider.ToString() + ",'" + eDT.ToString(MainVar.cDT) + "'," + text.ToString() + ",1,1,1,8,1,255,1,0"));
                    i += 4;
                    // TARIF 2
                    text = BufWatt10_toFloat(answer, i);
                    if (text > 0.0)
                        Query.Add(MainVar.MakeExecSQL("AddToData", idSlaveFider.ToString() + ",'" + eDT.ToString(MainVar.cDT) + "'," + text.ToString() + ",1,1,1,8,2,255,1,0"));
                    i += 4;
                    // TARIF 3
                    text = BufWatt10_toFloat(answer, i);
                    if (text > 0.0)
                        Query.Add(MainVar.MakeExecSQL("AddToData", idSlaveFider.ToString() + ",'" + eDT.ToString(MainVar.cDT) + "'," + text.ToString() + ",1,1,1,8,3,255,1,0"));
                    i += 4;
                    // TARIF 4
                    text = BufWatt10_toFloat(answer, i);
                    if (text > 0.0)
                        Query.Add(MainVar.MakeExecSQL("AddToData", idSlaveFider.ToString() + ",'" + eDT.ToString(MainVar.cDT) + "'," + text.ToString() + ",1,1,1,8,4,255,1,0"));
                    i += 4;
                    //Суммарная активная
                    text = BufWatt10_toFloat(answer, i);
                    if (text > 0.0)
                        Query.Add(MainVar.MakeExecSQL("AddToData", idSlaveFider.ToString() + ",'" + eDT.ToString(MainVar.cDT) + "'," + text.ToString() + ",1,1,4,8,0,255,1,0"));
                    // The built queries are passed to ExecSqls through queryResult.
                    queryResult = Query.ToArray();
                    // Database errors are logged rather than thrown, like every other failure of
                    // the PLC read.
                    try
                    {
                        ExecSqls();
                    }
                    catch (Exception exSql)
                    {
                        WWErrors.ToConsole("PLC read error : " + exSql.Message);
                    }
                }
            } catch(Exception ex) {
                WWErrors.ToConsole("PLC read error : "+ ex.Message);
            }
        }

        #endregion
    }
}
