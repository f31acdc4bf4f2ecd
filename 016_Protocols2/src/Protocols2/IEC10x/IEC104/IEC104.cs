/*
 * Implements both ends of an IEC 60870-5-104 link over a Connection by wrapping the ASDU layer
 * inherited from the base class in a 6-byte header: start character, length byte and four control
 * bytes. Read and Write are the only paths to the wire. ReadNum fills the shared localBuff and
 * Read counts and classifies the frame. Write either builds a short control frame in localBuff or
 * sends the ASDU frame that MakePack left there, so every Write of ft104ASDU must follow a
 * MakePack. RunMaster and RunSlave read one frame at a time and dispatch on its type: the master
 * pulls queued requests through SendNextRequest, and the slave answers commands with SendData,
 * SendDataV2 or RecieveFile. The sequence counters and the startDtActivation flag are instance
 * state shared by all of these methods.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using ARM;
using Common;

namespace Protocols2.IEC10x.IEC104
{
    public class IEC104 : ASDU
    {
        #region Const

        private const byte FIXED_PACK_SIZE = 4;
        private const byte FULL_PACK_SIZE = 6;

        #endregion Const

        #region Private fields

        /// <summary>
        /// Send sequence counter. MakePack writes it shifted left one bit into control bytes 2 and
        /// 3. Write increments it after each frame whose length byte is not 4, that is, each frame
        /// carrying more than the bare control field. Only RunSlave resets it to 0.
        /// </summary>
        private short sendNum;
        /// <summary>
        /// Receive sequence counter. MakePack writes it shifted into control bytes 4 and 5, and
        /// Read increments it for each received frame whose length byte is not 4.
        /// </summary>
        private short readNum;
        /// <summary>
        /// Set once a STARTDT exchange completes in either direction. While it is false,
        /// SendNextRequest does nothing; once it is true, SendDtActivation sends nothing. Nothing
        /// in this class sets it back to false.
        /// </summary>
        protected bool startDtActivation;
        /// <summary>
        /// Type of the last frame the slave loop read. It is also passed by reference to
        /// SendDtActivation, which overwrites it with the type of the reply.
        /// </summary>
        protected FrameType104 lastFt;

        #endregion Private fields

        #region Public properties

        /// <summary>
        /// Init sets the first two: by default the slave sends STARTDT activation and the master
        /// does not. The two SlaveSendData flags make RunSlave push a spontaneous C_IC_NA_1 data
        /// round after it confirms STARTDT or TESTFR respectively.
        /// </summary>
        public bool SlaveMustSendStartDt { get; set; }
        public bool MasterMustSendStartDt { get; set; }
        public bool SlaveSendDataAfterStartDt { get; set; }
        public bool SlaveSendDataAfterFrAct { get; set; }

        #endregion

        /// <summary>
        /// Runs the base default constructor, so no master flag or ASDU address is passed down
        /// here; only the log file name differs from the other constructors.
        /// </summary>
        public IEC104(string logFileName)
        {
            Init(logFileName);
        }

        /// <summary>
        /// Both address overloads hand the master flag and ASDU address to the base and log to the
        /// fixed file name iec104.log.
        /// </summary>
        public IEC104(bool isMaster, byte[] asduAddress) : base(isMaster, asduAddress)
        {
            Init("iec104.log");
        }

        public IEC104(bool isMaster, ushort asduAddress) : base(isMaster, asduAddress)
        {
            Init("iec104.log");
        }
        /// <summary>
        /// The log prefixes embed GetAsdu() at construction time, so they keep that address even if
        /// it changes later. LastReadDate starts at the current time.
        /// </summary>
        private void Init(string logName)
        {
            slaveName = "slave104(" + GetAsdu() + ")";
            masterName = "master104(" + GetAsdu() + ")";
            SlaveMustSendStartDt = true;
            MasterMustSendStartDt = false;
            LastReadDate = DateTime.Now;
            logFile = logName;
        }

        public override string ToString()
        {
            return "iec104(" + GetAsdu() + ")";
        }

        /// <summary>
        /// The 6 is the header length, so the base check looks at the ASDU that follows the start
        /// byte, the length byte and the four control bytes.
        /// </summary>
        protected bool IsLastDataFrame()
        {
            return IsLastDataFrame(6);
        }

        /// <summary>
        /// Has the base write the ASDU 6 bytes further in, then fills those 6 header bytes in front
        /// of it. The header is written only when the base reports NO_ERRORS; otherwise localBuff
        /// keeps whatever header it held before.
        /// </summary>
        protected override ecErrors MakePack(int offset, AsduType at, AsduCause ac, IObject[] ios)
        {
            ecErrors res = base.MakePack(offset + 6, at, ac, ios);
            if (res == ARM.ecErrors.NO_ERRORS)
            {
                localBuff[0] = ASDU.START_CHAR;
                // The length counts the four control bytes plus the ASDU, but not the first two
                // bytes. For example, asduSize 10 gives 14 here and a 16-byte frame, which matches
                // the 6 + asduSize that Write sends.
                localBuff[1] = (byte)(asduSize + 4);
                localBuff[2] = BitConverter.GetBytes(sendNum << 1)[0];
                localBuff[3] = BitConverter.GetBytes(sendNum << 1)[1];
                localBuff[4] = BitConverter.GetBytes(readNum << 1)[0];
                localBuff[5] = BitConverter.GetBytes(readNum << 1)[1];
            }
            return res;
        }
        /// <summary>
        /// Builds a 6-byte control frame in place with length byte 4, so neither Read nor Write
        /// counts it in the sequence counters.
        /// </summary>
        protected ecErrors MakeShortPack(byte[] outBuffer, FrameType104 ft)
        {
            // For an acknowledgement, bytes 2 and 3 are read before they are overwritten below, so
            // the receive number is taken from the frame the buffer last held, plus one shifted
            // step. For example, bytes 0x0A 0x00 (send number 5) give 12, written as 0x0C 0x00, a
            // receive number of 6.
            if (ft == FrameType104.ft104Confirm)
            {
                int rn = (outBuffer[2] | (outBuffer[3] << 8)) + 2;
                outBuffer[4] = (byte)rn;
                outBuffer[5] = (byte)(rn >> 8);
            }
            else
            {
                outBuffer[4] = 0;
                outBuffer[5] = 0;
            }

            outBuffer[0] = START_CHAR;
            outBuffer[1] = 4;
            outBuffer[2] = (byte)ft;
            outBuffer[3] = 0;
            return ecErrors.NO_ERRORS;
        }

        /// <summary>
        /// Reads one frame into localBuff starting at index 0: two header bytes, then as many body
        /// bytes as the length byte says. On success, size is set to the full frame length and
        /// LastReadDate is refreshed. Every failure, thrown exceptions included, comes back as
        /// ReadError, with the exception kept in LastException.
        /// </summary>
        protected ecErrors ReadNum(ref int size)
        {
            if (Connection == null)
            {
                return ecErrors.BadNetworkStream;
            }
            int bytesRead;
            try
            {
                int headerBytes = 0;
                bytesRead = 0;
                // In cyclic mode with fewer than two bytes waiting, the header is read one byte at
                // a time until Connection.Rtm milliseconds have passed. This lets a quiet link
                // return ReadError instead of blocking, and RunMaster turns that into a prompt to
                // send the next request.
                if (CylceRequest && Connection.CheckAvailable() < 2)
                {
                    DateTime embargo = DateTime.Now.AddMilliseconds((double)Connection.Rtm);
                    while (DateTime.Now < embargo && headerBytes < 2)
                    {
                        if (Connection.CheckAvailable() > 0)
                        {
                            bytesRead += Connection.Read(localBuff, headerBytes++, 1);
                        }
                        else
                        {
                            // Polls every 200 ms, so the wait can overrun the Rtm deadline by up
                            // to one sleep.
                            Thread.Sleep(200);
                        }
                    }
                    if (headerBytes < 2)
                    {
                        return ecErrors.ReadError;
                    }
                }
                else
                {
                    // Outside that case a plain two-byte read is used. How long it blocks depends
                    // on the Connection.
                    bytesRead = Connection.Read(localBuff, 0, 2);
                }
                InTraffic += (ulong)bytesRead;
                if (bytesRead == 0)
                {
                    return ecErrors.ReadError;
                }
                // The body length comes from the length byte just read. For example, a length byte
                // of 4 reads 4 more bytes and gives size 6, a control-only frame.
                bytesRead = Connection.Read(localBuff, 2, localBuff[1]);
                InTraffic += (ulong)bytesRead;
                if (bytesRead != localBuff[1])
                {
                    // A short body read reports only the two header bytes as read.
                    size = 2;
                    return ecErrors.ReadError;
                }
            }
            catch (Exception ex)
            {
                Logger.ToLogError("ReadNum", ex);
                LastException = ex;
                return ecErrors.ReadError;
            }
            size = bytesRead + 2;
            LastReadDate = DateTime.Now;
            return ecErrors.NO_ERRORS;
        }

        /// <summary>
        /// Frames under 6 bytes return BufferTooShort and leave ft unchanged.
        /// </summary>
        protected ecErrors GetFrameType(byte[] data, int size, ref FrameType104 ft)
        {
            if (size < 6)
            {
                return ecErrors.BufferTooShort;
            }
            // Only these exact values of byte 2 map to control types. Any other value, including
            // every I-format frame whatever its sequence number, is reported as ft104ASDU.
            switch (data[2])
            {
                case 131:
                    ft = FrameType104.ft104TestFrConfirm;
                    break;
                case 67:
                    ft = FrameType104.ft104TestFrActivation;
                    break;
                case 7:
                    ft = FrameType104.ft104StartDtActivation;
                    break;
                case 11:
                    ft = FrameType104.ft104StartDtConfirm;
                    break;
                case 1:
                    ft = FrameType104.ft104Confirm;
                    break;
                default:
                    ft = FrameType104.ft104ASDU;
                    break;
            }
            return ecErrors.NO_ERRORS;
        }

        /// <summary>
        /// The offset argument is ignored: ASDU parsing always starts after the 6-byte header.
        /// </summary>
        protected override ecErrors Translate(int offset)
        {
            return base.Translate(6);
        }

        protected ecErrors Logging(bool direction, byte[] data, int size)
        {
            return Logging(logFile, direction, data, size);
        }

        /// <summary>
        /// Builds a frame description and raw hex dump, appends it to fileName when saveToLog is
        /// set, and shows it through Message when detailLog is set. It always returns NO_ERRORS.
        /// </summary>
        protected ecErrors Logging(string fileName, bool direction, byte[] data, int size)
        {
            string text = string.Empty;
            DateTime now = DateTime.Now;
            // A direction of true marks a received frame and false a sent one. The name label is
            // masterName when this instance is not the master and slaveName when it is.
            string arrow = (!direction) ? "S-> " : "R<- ";
            string text3 = (!master) ? masterName : slaveName;
            // For ASDU frames the base overload is called with the 6-byte header offset and the
            // shared text.
            if (size >= 6)
            {
                FrameType104 ft104TestFrActivation = FrameType104.ft104TestFrActivation;
                GetFrameType(data, size, ref ft104TestFrActivation);
                if (ft104TestFrActivation == FrameType104.ft104ASDU)
                {
                    Logging(now, fileName, direction, data, 6, ref text);
                }
            }
            // Without a logger, each line carries its own timestamp and name label. With one, only
            // the direction arrow is prefixed.
            if (Logger == null)
            {
                text = string.Concat(new[]
                {
                    "[",
                    now.ToString(),
                    "] ",
                    text3,
                    arrow,
                    "104 FRAME INFO: ",
                    FrameType104ToString(data),
                    "\r\n"
                });
                text += string.Concat(new[]
                {
                    "[",
                    now.ToString(),
                    "] ",
                    text3,
                    arrow,
                    "DATA(",
                    size.ToString(),
                    "): ",
                    BitConverter.ToString(data, 0, size),
                    "\r\n\r\n"
                });
            }
            else
            {
                text = arrow + "104 FRAME INFO: " + FrameType104ToString(data) + "\r\n";
                text = text + arrow + "DATA(" + size.ToString() + "): " + BitConverter.ToString(data, 0, size) + "\r\n\r\n";
            }
            if (saveToLog)
            {
                // The file is created first when missing and then opened for append in Windows
                // code page 1251.
                if (!File.Exists(fileName))
                {
                    File.Create(fileName).Close();
                }
                using (StreamWriter streamWriter = new StreamWriter(fileName, true, Encoding.GetEncoding(1251)))
                {
                    streamWriter.Write(text);
                    streamWriter.Close();
                }
            }
            if (detailLog)
            {
                Message(false, text);
            }
            return ecErrors.NO_ERRORS;
        }

        /// <summary>
        /// Undoes the one-bit shift of the little-endian send number in bytes 2 and 3. For example,
        /// 0x0A 0x00 gives 5, and 0x00 0x01 gives 0 + 128 = 128.
        /// </summary>
        private short GetSendFrameNum(byte[] data)
        {
            return (short)((data[2] >> 1) + (data[3] * 256 >> 1));
        }

        /// <summary>
        /// Same decoding for the receive number in bytes 4 and 5.
        /// </summary>
        private short GetRecFrameNum(byte[] data)
        {
            return (short)((data[4] >> 1) + (data[5] * 256 >> 1));
        }

        protected string FrameType104ToString(byte[] data)
        {
            FrameType104 frameType = (FrameType104)data[2];
            if (frameType == FrameType104.ft104StartDtActivation)
            {
                return "Frame format = U. STARTDT, Activation";
            }
            if (frameType == FrameType104.ft104StartDtConfirm)
            {
                return "Frame format = U. STARTDT, Confirm";
            }
            if (frameType == FrameType104.ft104TestFrActivation)
            {
                return "Frame format = U. TESTFR, Activation";
            }
            if (frameType == FrameType104.ft104TestFrConfirm)
            {
                return "Frame format = U. TESTFR, Confirm";
            }
            byte formatBit = (byte)(data[2] & 1);
            if (formatBit == 0)
            {
                return "Frame format = I. S/N = " + GetSendFrameNum(data).ToString() + ", R/N = " + GetRecFrameNum(data).ToString();
            }
            if (formatBit == 1)
            {
                return "Frame format = S. R/N = " + GetRecFrameNum(data).ToString();
            }
            return "";
        }

        /// <summary>
        /// Reads one frame, advances readNum for any frame longer than the bare control field, logs
        /// it, and returns its type through ft. A failed read is neither logged nor counted.
        /// </summary>
        protected ecErrors Read(ref FrameType104 ft)
        {
            int size = 0;
            if (ReadNum(ref size) != ecErrors.NO_ERRORS)
            {
                return ecErrors.ReadError;
            }
            if (localBuff[1] != 4)
            {
                readNum += 1;
            }
            Logging(true, localBuff, size);
            return GetFrameType(localBuff, size, ref ft);
        }

        /// <summary>
        /// A control frame is built here in localBuff. For ft104ASDU nothing is built: the frame
        /// MakePack last left in localBuff is sent, 6 + asduSize bytes long.
        /// </summary>
        protected ecErrors Write(FrameType104 ft)
        {
            int size = 6;
            if (ft != FrameType104.ft104ASDU)
            {
                MakeShortPack(localBuff, ft);
            }
            else
            {
                size = 6 + asduSize;
            }
            try
            {
                Connection.Write(localBuff, 0, size);
                OutTrafic += (ulong)size;
            }
            catch (Exception ex)
            {
                // The exception is logged and rethrown, so a failed write ends RunMaster or
                // RunSlave through their catch blocks with ecErrors.Exception.
                Logger.ToLogError("Write", ex);
                LastException = ex;
                throw ex;
            }
            // The counter advances only after a successful write of a frame longer than the
            // control field.
            if (localBuff[1] != 4)
            {
                sendNum += 1;
            }
            Logging(false, localBuff, size);
            return ecErrors.NO_ERRORS;
        }

        /// <summary>
        /// Stores the logger and callbacks and takes the TTL from the connection before running the
        /// master loop.
        /// </summary>
        public ecErrors RunMaster(Connection client, MessageShowMethod msm, ecLogger l, NextDataMethod ndm)
        {
            Logger = l;
            MessageShow = msm;
            NextData = ndm;
            masterTTL = client.TTL;
            Connection = client;
            return RunMaster();
        }

        /// <summary>
        /// Master loop. It reads frames until a step fails or CheckConnectionTime or
        /// TimeToCloseConnection ends the session, and answers each frame type in the switch.
        /// OnRequestEnd runs in every case, including after exceptions.
        /// </summary>
        public override ecErrors RunMaster()
        {
            DateTime date = DateTime.Now;
            RequestObject ro = null;
            ecErrors ecErrors = ARM.ecErrors.NO_ERRORS;
            FrameType104 ft104TestFrConfirm = FrameType104.ft104TestFrConfirm;
            InTraffic = 0uL;
            OutTrafic = 0uL;
            // In cyclic mode an empty RequestObject is appended to the queue before the first one
            // is marked active.
            if (CylceRequest)
            {
                Requests.Add(new RequestObject());
            }
            // With an empty queue the code becomes RequestFinished and the loop is skipped, unless
            // the STARTDT branch below replaces the code.
            if (Requests.Count <= 0)
            {
                ecErrors = ARM.ecErrors.RequestFinished;
                Message(true, ARM.Properties.CommonResource.cRequestListIsEmpty);
            }
            else
            {
                Requests[0].Active = true;
            }
            try
            {
                // When the master opens the transfer itself, the first request goes out right
                // after a confirmed STARTDT.
                if (MasterMustSendStartDt)
                {
                    ecErrors = SendDtActivation(ref lastFt);
                    if (ecErrors == ecErrors.NO_ERRORS)
                    {
                        startDtActivation = true;
                        ecErrors = SendNextRequest(ref ro);
                    }
                }
                while (ecErrors == ARM.ecErrors.NO_ERRORS)
                {
                    ecErrors = CheckConnectionTime(date);
                    if (ecErrors != ecErrors.NO_ERRORS)
                    {
                        break;
                    }
                    ecErrors = Read(ref ft104TestFrConfirm);
                    if (ecErrors != ecErrors.NO_ERRORS)
                    {
                        // A failed read that is not yet past the close time is treated as a TESTFR
                        // confirmation, so the case below sends the next queued request instead of
                        // ending the loop.
                        if (TimeToCloseConnection(date))
                        {
                            break;
                        }
                        ft104TestFrConfirm = FrameType104.ft104TestFrConfirm;
                    }
                    switch (ft104TestFrConfirm)
                    {
                        // The peer started the transfer. It is confirmed, and the first request is
                        // sent only the first time.
                        case FrameType104.ft104StartDtActivation:
                            ecErrors = Write(FrameType104.ft104StartDtConfirm);
                            if (ecErrors == ARM.ecErrors.NO_ERRORS && !startDtActivation)
                            {
                                startDtActivation = true;
                                ecErrors = SendNextRequest(ref ro);
                            }
                            continue;

                        // TESTFR is confirmed. If no transfer has started yet, the master starts
                        // one itself and sends a request.
                        case FrameType104.ft104TestFrActivation:
                            ecErrors = Write(FrameType104.ft104TestFrConfirm);
                            if (ecErrors == ARM.ecErrors.NO_ERRORS && !startDtActivation)
                            {
                                ecErrors = SendDtActivation(ref ft104TestFrConfirm);
                                if (ecErrors == ARM.ecErrors.NO_ERRORS)
                                {
                                    ecErrors = SendNextRequest(ref ro);
                                }
                            }
                            continue;

                        case FrameType104.ft104TestFrConfirm:
                            ecErrors = SendNextRequest(ref ro);
                            continue;

                        // When the peer signals the last data frame, the next request is sent.
                        // Otherwise the ASDU is parsed, handled by ProcessFrame and acknowledged,
                        // except for frames with cause acInit, which get no acknowledgement.
                        case FrameType104.ft104ASDU:
                            if (IsLastDataFrame())
                            {
                                ecErrors = SendNextRequest(ref ro);
                            }
                            else
                            {
                                ecErrors = Translate(0);
                                if (ecErrors == ARM.ecErrors.NO_ERRORS)
                                {
                                    ecErrors = ProcessFrame(ro);
                                    if (ecErrors == ARM.ecErrors.NO_ERRORS && _asduCause != AsduCause.acInit)
                                    {
                                        ecErrors = Write(FrameType104.ft104Confirm);
                                    }
                                }
                            }
                            // StartDtConfirm and Confirm frames match no case, so the loop just
                            // reads again.
                            continue;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.ToLogError("RunMaster", ex);
                LastException = ex;
                ecErrors = ARM.ecErrors.Exception;
            }
            finally
            {
                OnRequestEnd(ref ecErrors, date);
            }
            return ecErrors;
        }

        /// <summary>
        /// Three entry points for the slave loop. They differ only in the logger and callback set
        /// stored before RunSlave() runs. The overload taking GetNextDataMethodV2 makes SendData
        /// use SendDataV2.
        /// </summary>
        public ecErrors RunSlave(Connection con, MessageShowMethod msm, GetNextDataMethod gndm, SetTimeMethod stm, GetIoaListMethod gmlm, NextDataMethod ndm)
        {
            MessageShow = msm;
            GetNextData = gndm;
            SetTime = stm;
            GetIoaList = gmlm;
            NextData = ndm;
            slaveTTL = con.TTL;
            Connection = con;
            return RunSlave();
        }

        public ecErrors RunSlave(Connection con, ecLogger l, GetNextDataMethodV2 gndm_v2)
        {
            Connection = con;
            Logger = l;
            GetNextDataV2 = gndm_v2;
            slaveTTL = con.TTL;
            return RunSlave();
        }

        public ecErrors RunSlave(Connection con, ecLogger l, GetNextDataMethod gndm, SetTimeMethod stm, GetIoaListMethod gmlm, NextDataMethod ndm)
        {
            Logger = l;
            GetNextData = gndm;
            SetTime = stm;
            GetIoaList = gmlm;
            NextData = ndm;
            slaveTTL = con.TTL;
            Connection = con;
            return RunSlave();
        }

        /// <summary>
        /// Slave loop. It resets the counters and then, for each frame read, confirms STARTDT and
        /// TESTFR and answers command ASDUs. Any failed step ends the loop, and OnRequestEnd always
        /// runs.
        /// </summary>
        public override ecErrors RunSlave()
        {
            DateTime date = DateTime.Now;
            ecErrors ecErrors = ARM.ecErrors.NO_ERRORS;
            InTraffic = 0uL;
            OutTrafic = 0uL;
            // The sequence counters restart at 0 for each slave session. startDtActivation is not
            // reset here.
            lastFt = FrameType104.ft104TestFrConfirm;
            sendNum = 0;
            readNum = 0;
            try
            {
                while (ecErrors == ARM.ecErrors.NO_ERRORS)
                {
                    ecErrors = CheckConnectionTime(date);
                    if (ecErrors != ecErrors.NO_ERRORS)
                    {
                        break;
                    }
                    // Called on every pass, but SendDtActivation only sends while no transfer has
                    // been started, so in practice this happens once per instance.
                    if (SlaveMustSendStartDt)
                    {
                        ecErrors = SendDtActivation(ref lastFt);
                        if (ecErrors != ecErrors.NO_ERRORS)
                        {
                            break;
                        }
                    }
                    ecErrors = Read(ref lastFt);
                    if (ecErrors != ecErrors.NO_ERRORS)
                    {
                        break;
                    }
                    switch (lastFt)
                    {
                        case FrameType104.ft104StartDtActivation:
                            ecErrors = Write(FrameType104.ft104StartDtConfirm);
                            if (SlaveSendDataAfterStartDt)
                            {
                                // The manual flag makes SendData use cause acSpont and skip the
                                // closing termination frame.
                                _asduType = AsduType.C_IC_NA_1;
                                _iObjects = new IObject[1]
                                {
                                    new IObject()
                                    {
                                        Value = new object[1],
                                        Date = DateTime.Now
                                    }
                                };
                                // The result of this SendData replaces the result of the preceding
                                // confirm Write.
                                ecErrors = SendData(true);
                            }
                            continue;

                        case FrameType104.ft104TestFrActivation:
                            ecErrors = Write(FrameType104.ft104TestFrConfirm);
                            if (SlaveSendDataAfterFrAct)
                            {
                                _asduType = AsduType.C_IC_NA_1;
                                _iObjects = new IObject[1]
                                {
                                    new IObject()
                                    {
                                        Value = new object[1],
                                        Date = DateTime.Now
                                    }
                                };
                                ecErrors = SendData(true);
                            }
                            continue;

                        case FrameType104.ft104ASDU:
                            ecErrors = Translate(0);
                            if (ecErrors == ARM.ecErrors.NO_ERRORS)
                            {
                                RequestType requestType = GetRequestType(_asduType, null);
                                // Logs the first information object of the command. An empty
                                // object array is logged as a default IObject.
                                if (_iObjects != null)
                                {
                                    IObject iObject = (_iObjects.Length != 0) ? _iObjects[0] : new IObject();
                                    object obj = (iObject.Value == null) ? null : iObject.Value[0];
                                    Message(true, new RequestObject(_asduType, iObject.Ioa, iObject.Date, obj).ToString());
                                }
                                switch (requestType)
                                {
                                    case RequestType.FileTransfer:
                                        ecErrors = RecieveFile();
                                        continue;

                                    // Hands the first object's address, value, date and user class
                                    // to the NextData callback, then returns the activation
                                    // confirmation.
                                    case RequestType.ParamLoad:
                                        if (NextData != null)
                                        {
                                            NextData.Invoke(_iObjects[0].IoaString, _iObjects[0].Value[0], 0, GetUserClass(_asduType, null), _iObjects[0].Date, this);
                                        }
                                        ecErrors = MakeDataRequest_ActCon();
                                        if (ecErrors == ARM.ecErrors.NO_ERRORS)
                                        {
                                            ecErrors = Write(FrameType104.ft104ASDU);
                                        }
                                        continue;

                                    // Answers with an activation confirmation, reads one more
                                    // frame without checking its type, then streams the requested
                                    // data.
                                    case RequestType.Default:
                                        ecErrors = MakeDataRequest_ActCon();
                                        if (ecErrors == ARM.ecErrors.NO_ERRORS)
                                        {
                                            ecErrors = Write(FrameType104.ft104ASDU);
                                            if (ecErrors == ARM.ecErrors.NO_ERRORS)
                                            {
                                                ecErrors = Read(ref lastFt);
                                                if (ecErrors == ARM.ecErrors.NO_ERRORS)
                                                {
                                                    ecErrors = SendData();
                                                }
                                            }
                                        }
                                        continue;
                                }
                            }
                            // This break leaves only the switch. The while condition then ends the
                            // loop if Translate failed, and continues for request types with no
                            // case.
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.ToLogError("RunSlave", ex);
                LastException = ex;
                ecErrors = ARM.ecErrors.Exception;
            }
            finally
            {
                OnRequestEnd(ref ecErrors, date);
            }
            return ecErrors;
        }

        /// <summary>
        /// Sends STARTDT activation only while no transfer is active, and succeeds only if the next
        /// frame read is a STARTDT confirmation. Any other frame gives ReadError and leaves the
        /// flag unset.
        /// </summary>
        protected ecErrors SendDtActivation(ref FrameType104 ft)
        {
            ecErrors ecErrors = ARM.ecErrors.NO_ERRORS;
            if (!startDtActivation)
            {
                Write(FrameType104.ft104StartDtActivation);
                ecErrors = Read(ref ft);
                if (ecErrors != ecErrors.NO_ERRORS)
                {
                    return ecErrors;
                }
                if (ft != FrameType104.ft104StartDtConfirm)
                {
                    return ARM.ecErrors.ReadError;
                }
                startDtActivation = true;
            }
            return ecErrors;
        }

        /// <summary>
        /// Answers a data request with one ASDU per value row, each followed by one read that is
        /// taken as the peer's reply. With GetNextDataV2 set, the work goes to SendDataV2 instead.
        /// </summary>
        protected ecErrors SendData(bool manual = false)
        {
            if (GetNextDataV2 != null)
            {
                return SendDataV2(manual);
            }
            ecErrors ecErrors = ARM.ecErrors.NO_ERRORS;
            FrameType104 ftConfirm = FrameType104.ft104ASDU;
            DateTime[] dates = new DateTime[1];
            UserClass idType = GetUserClass(_asduType, null);
            // Each address the list method returns for this user class is queried on its own.
            foreach (GetIoaListMethodObject ioaObject in IoaListForResponse(idType))
            {
                GetIoaListMethodObject getIoaListMethodObject = ioaObject;
                object[][] values = null;
                try
                {
                    dates[0] = GetRequestDate(_asduType);
                    // The ASDU address is passed only when AsduList has entries, otherwise null.
                    // The callback may replace the dates array through the ref parameter.
                    values = GetNextData((AsduList.Any<ushort>() ? GetAsdu2() : null), getIoaListMethodObject, idType, ref dates);
                    getIoaListMethodObject.val = ((values != null) ? values.FirstOrDefault<object[]>() : null);
                    GetIoaListMethodObject getIoaListMethodObject2 = getIoaListMethodObject;
                    DateTime? val_date;
                    if (dates == null)
                    {
                        val_date = null;
                    }
                    else
                    {
                        val_date = new DateTime?(dates.FirstOrDefault<DateTime>());
                    }
                    getIoaListMethodObject2.val_date = val_date;
                    if (detailLog)
                    {
                        if (values == null)
                        {
                            Message(true, string.Format("No data found for address [{0}]", getIoaListMethodObject.ioa));
                        }
                        else
                        {
                            Message(true, getIoaListMethodObject.ToString());
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.ToLogError("SendData", ex);
                    LastException = ex;
                    values = null;
                }
                // Rows that are null, empty or start with a null value are skipped. The single
                // IObject is reused for each row, with its value and date overwritten before each
                // MakePack.
                if (values != null && values[0] != null)
                {
                    IObject[] ios = new IObject[1];
                    ios[0] = new IObject();
                    ios[0].Ioa = GetIOA_V2(getIoaListMethodObject.ioa);
                    for (int i = 0; i < values.Length; i++)
                    {
                        if (values[i] != null && values[i].Length != 0 && values[i][0] != null)
                        {
                            ios[0].Value = values[i];
                            // Row i is paired with dates[i], so the callback must return at least
                            // as many dates as value rows.
                            ios[0].Date = dates[i];
                            AsduType asduType = GetAsduType(idType, values[i], manual);
                            // The ASDU type comes from the user class and the row's values. The
                            // cause is acSpont for manual sends and Retern20 otherwise.
                            MakePack(0, asduType, manual ? AsduCause.acSpont : AsduCause.Retern20, ios);
                            ecErrors = Write(FrameType104.ft104ASDU);
                            if (ecErrors != ecErrors.NO_ERRORS)
                            {
                                break;
                            }
                            ecErrors = Read(ref ftConfirm);
                            if (ecErrors != ecErrors.NO_ERRORS)
                            {
                                break;
                            }
                        }
                    }
                    if (ecErrors != ecErrors.NO_ERRORS)
                    {
                        break;
                    }
                }
            }
            // Unless the round is manual, an activation termination ASDU closes it, even when no
            // row was sent.
            if (ecErrors == ARM.ecErrors.NO_ERRORS && !manual)
            {
                MakeDataRequest_ActTerm();
                ecErrors = Write(FrameType104.ft104ASDU);
            }
            return ecErrors;
        }

        /// <summary>
        /// Sends ASDUs built from the records returned by GetNextDataV2. Each record with a date
        /// goes into the ASDU of its packet number, and each ASDU write is followed by one read.
        /// </summary>
        protected ecErrors SendDataV2(bool manual = false)
        {
            ecErrors ecErrors = ARM.ecErrors.NO_ERRORS;
            FrameType104 ftConfirm = FrameType104.ft104ASDU;
            List<GetIoaListMethodObject> db_objects = GetNextDataV2(AsduList.Any<ushort>() ? GetAsdu2() : null, manual);
            // Records without val_date are dropped. Those with a null packet number are grouped
            // together, as LINQ grouping treats null as one key.
            IEnumerable<IGrouping<int?, GetIoaListMethodObject>> source = from x in db_objects
                                                                          where x.val_date != null
                                                                          group x by x.packet;
            // Every record is shown, including those dropped above.
            foreach (GetIoaListMethodObject o in db_objects)
            {
                Message(true, string.Format("db_object={0}", o));
            }
            foreach (IGrouping<int?, GetIoaListMethodObject> grouping in source)
            {
                List<GetIoaListMethodObject> list = grouping.ToList<GetIoaListMethodObject>();
                int? key = grouping.Key;
                Message(true, string.Format("paket={0} objects={1}", key, string.Join(",", from o in list
                                                                                            select o.ToString())));
                IObject[] ios = (from x in list
                                 select new IObject
                                 {
                                     Ioa = GetIOA_V2(x.ioa),
                                     Value = x.val,
                                     Date = x.val_date.Value
                                 }).ToArray<IObject>();
                // The whole group is sent with the ASDU type of its first record, so records in
                // one packet are expected to share a type.
                int? asduType = list.First<GetIoaListMethodObject>().asdu_type;
                MakePack(0, (AsduType)(byte)asduType.Value, manual ? AsduCause.acSpont : AsduCause.Retern20, ios);
                ecErrors = Write(FrameType104.ft104ASDU);
                if (ecErrors != ecErrors.NO_ERRORS)
                {
                    break;
                }
                ecErrors = Read(ref ftConfirm);
                if (ecErrors != ecErrors.NO_ERRORS)
                {
                    break;
                }
            }
            // Same closing rule as SendData: termination unless the round is manual.
            if (ecErrors == ARM.ecErrors.NO_ERRORS && !manual)
            {
                MakeDataRequest_ActTerm();
                ecErrors = Write(FrameType104.ft104ASDU);
            }
            return ecErrors;
        }

        /// <summary>
        /// Receives a file the peer announces. It asks for it with F_SC_NA_1, writes each segment
        /// ASDU to disk and acknowledges it, and finishes when F_LS_NA_1 arrives.
        /// </summary>
        protected ecErrors RecieveFile()
        {
            FrameType104 ft = FrameType104.ft104ASDU;
            // Only the file name part of the requested path is kept, so the file is created
            // relative to the working directory. FileMode.Create overwrites an existing file.
            string fileName = Path.GetFileName((string)_iObjects[0].Value[0]);
            FileStream fileStream = new FileStream(fileName, FileMode.Create);
            try
            {
                IObject[] ios = new IObject[]
                {
                    new IObject
                    {
                        Value = new object[4]
                    }
                };
                ios[0].Value[0] = fileName;
                ios[0].Value[1] = (byte)0;
                MakePack(0, AsduType.F_SC_NA_1, AsduCause.acFile, ios);
                Write(FrameType104.ft104ASDU);
                ecErrors ecErrors;
                while ((ecErrors = Read(ref ft)) == ARM.ecErrors.NO_ERRORS)
                {
                    if ((ecErrors = Translate(0)) != ARM.ecErrors.NO_ERRORS)
                    {
                        return ecErrors;
                    }
                    // On the last-section ASDU an F_AF_NA_1 acknowledgement is sent, and the
                    // method returns success without checking that Write.
                    if (_asduType == AsduType.F_LS_NA_1)
                    {
                        ios[0].Value[2] = (byte)0;
                        MakePack(0, AsduType.F_AF_NA_1, AsduCause.acFile, ios);
                        Write(FrameType104.ft104ASDU);
                        fileStream.Close();
                        return ARM.ecErrors.NO_ERRORS;
                    }
                    // Each segment carries its data array in Value[3] and the number of valid
                    // bytes, as a byte, in Value[2].
                    fileStream.Write((byte[])_iObjects[0].Value[3], 0, (int)((byte)_iObjects[0].Value[2]));
                    fileStream.Flush();
                    ecErrors = Write(FrameType104.ft104Confirm);
                    if (ecErrors != ARM.ecErrors.NO_ERRORS)
                    {
                        return ecErrors;
                    }
                }
                // A read failure ends reception with that error, leaving the bytes already
                // received on disk.
                return ecErrors;
            }
            finally
            {
                fileStream.Close();
            }
        }

        /// <summary>
        /// Sends a file to the peer. The first ASDU, of the request's type, carries the name and
        /// length. The data follows in F_SG_NA_1 segments, and F_LS_NA_1 closes the transfer. Each
        /// frame waits for one reply read.
        /// </summary>
        protected ecErrors SendFile(RequestObject ro)
        {
            FrameType104 ft = FrameType104.ft104ASDU;
            int sent = 0;
            // Segments hold at most 234 bytes of the 235-byte buffer. For example, a 500-byte file
            // goes out as 234, 234 and 32 bytes.
            byte[] chunk = new byte[235];
            string fileName = (string)ro.Value[0];
            FileInfo fileInfo;
            FileStream fileStream = null;
            try
            {
                fileInfo = new FileInfo(fileName);
                fileStream = fileInfo.OpenRead();
            }
            catch
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                }
                return ARM.ecErrors.FileOperationError;
            }
            IObject[] ios = new IObject[]
            {
                new IObject
                {
                    Value = new object[4]
                }
            };
            ios[0].Value[0] = fileInfo.Name;
            // The first frame carries the file length as an int in Value[1]. Segment frames
            // overwrite it with byte 0.
            ios[0].Value[1] = (int)fileInfo.Length;
            MakePack(0, ro.RequestType, AsduCause.acFile, ios);
            ecErrors ecErrors;
            if ((ecErrors = Write(FrameType104.ft104ASDU)) == ARM.ecErrors.NO_ERRORS)
            {
                ecErrors = Read(ref ft);
                if (ecErrors == ARM.ecErrors.NO_ERRORS)
                {
                    while (sent < fileInfo.Length)
                    {
                        ios[0].Value[1] = (byte)0;
                        ios[0].Value[2] = (byte)fileStream.Read(chunk, 0, 234);
                        ios[0].Value[3] = chunk;
                        // The count is stored as a byte, so it fits because segments never exceed
                        // 234 bytes.
                        sent += (byte)ios[0].Value[2];
                        MakePack(0, AsduType.F_SG_NA_1, AsduCause.acFile, ios);
                        if ((ecErrors = Write(FrameType104.ft104ASDU)) != ARM.ecErrors.NO_ERRORS)
                        {
                            break;
                        }
                        if ((ecErrors = Read(ref ft)) != ARM.ecErrors.NO_ERRORS)
                        {
                            break;
                        }
                    }
                    if (ecErrors == ARM.ecErrors.NO_ERRORS)
                    {
                        // The closing frame reports 0 bytes and carries the last data array
                        // unchanged.
                        ios[0].Value[2] = (byte)0;
                        MakePack(0, AsduType.F_LS_NA_1, AsduCause.acFile, ios);
                        if ((ecErrors = Write(FrameType104.ft104ASDU)) == ARM.ecErrors.NO_ERRORS)
                        {
                            ecErrors = Read(ref ft);
                        }
                    }
                }
            }
            fileStream.Close();
            return ecErrors;
        }

        /// <summary>
        /// Takes the next queued request and performs its exchange. It does nothing until a STARTDT
        /// has completed, and it returns GetNextRequest's code when the queue yields no request.
        /// </summary>
        private ecErrors SendNextRequest(ref RequestObject ro)
        {
            if (!startDtActivation)
            {
                return ARM.ecErrors.NO_ERRORS;
            }
            ecErrors ecErrors = GetNextRequest(ref ro);
            if (ro == null)
            {
                return ecErrors;
            }
            FrameType104 ft = FrameType104.ft104TestFrActivation;
            Message(true, ro.ToString());
            switch (GetRequestType(ro.RequestType, ro))
            {
                // File transfers and parameter loads recurse straight into the next request, so a
                // run of them drains in one call. Default requests wait for the master loop to see
                // the last data frame.
                case RequestType.FileTransfer:
                    ecErrors = SendFile(ro);
                    if (ecErrors == ARM.ecErrors.NO_ERRORS)
                    {
                        ecErrors = SendNextRequest(ref ro);
                    }
                    break;

                case RequestType.ParamLoad:
                    ecErrors = MakeDataRequest_Act(ro);
                    if (ecErrors == ARM.ecErrors.NO_ERRORS)
                    {
                        ecErrors = Write(FrameType104.ft104ASDU);
                        if (ecErrors == ARM.ecErrors.NO_ERRORS)
                        {
                            ecErrors = Read(ref ft);
                            if (ecErrors == ARM.ecErrors.NO_ERRORS)
                            {
                                ecErrors = SendNextRequest(ref ro);
                            }
                        }
                    }
                    break;

                // Activation, one reply read and parsed, then an acknowledgement. Further data
                // frames are handled by the ASDU case of RunMaster.
                case RequestType.Default:
                    ecErrors = MakeDataRequest_Act(ro);
                    if (ecErrors == ARM.ecErrors.NO_ERRORS)
                    {
                        ecErrors = Write(FrameType104.ft104ASDU);
                        if (ecErrors == ARM.ecErrors.NO_ERRORS)
                        {
                            ecErrors = Read(ref ft);
                            if (ecErrors == ARM.ecErrors.NO_ERRORS)
                            {
                                ecErrors = Translate(0);
                                if (ecErrors == ARM.ecErrors.NO_ERRORS)
                                {
                                    ecErrors = Write(FrameType104.ft104Confirm);
                                }
                            }
                        }
                    }
                    break;

                // Sends TESTFR activation only. The peer's confirmation reaches RunMaster's
                // TestFrConfirm case, which sends the next request.
                case RequestType.TestNetwork:
                    ecErrors = Write(FrameType104.ft104TestFrActivation);
                    break;
            }
            return ecErrors;
        }
    }
}
