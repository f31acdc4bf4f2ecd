/*
 * Decodes and encodes application service data units for an IEC 60870-5-101/104 style exchange
 * with meters, and keeps the queue of requests a session works through. Inbound, Translate reads a
 * frame from localBuff into _iObjects. ProcessFrame then sends each decoded value to the NextData
 * delegate, using GetNextValue, GetNextDt and GetUserClass. Outbound, MakePack writes a request or
 * reply into the same localBuff and sets asduSize. Requests are queued by the Add* methods and
 * advanced by NextRequest/GetNextRequest through each entry's Active flag. RunMaster and RunSlave
 * are overridable hooks selected by Run.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using System.Xml.Serialization;
using Common;
using System.Threading;
using ARM;

namespace Protocols2.IEC10x
{
    /// <summary>
    /// Класс реализующий протокол МЭК-870-5-101/104
    /// </summary>
    public class ASDU: ecProtocol
    {
        /// <summary>
        /// Field widths used in MakePack's asduSize sums. The common address is 2 bytes, the cause
        /// of transmission 1 byte and an information object address 3 bytes, and COMMON_ADDR_LEN
        /// also sizes _asduAddress in Init. Adding the type and VSQ bytes to these gives the
        /// header: 2 + 1 + 3 = 6, the same as iInfoObjStart. So a sum such as COMMON_ADDR_LEN +
        /// REASON_LEN + IOBJ_ADDR_LEN * 2 equals the header plus one address.
        /// </summary>
        public static readonly int COMMON_ADDR_LEN = 2;

        public static readonly int REASON_LEN = 1;

        public static readonly int IOBJ_ADDR_LEN = 3;

        /// <summary>
        /// Width of one 32-bit integer or single-precision float. Translate's M_MU_TB_1 and
        /// M_LP_TB_1 branches place their values at multiples of it, and MakePack's M_ITT_TC_1,
        /// M_MU_TB_1 and M_LP_TB_1 branches do the same.
        /// </summary>
        public static readonly int VAR_SIZE_LEN = 4;

        public static readonly byte START_FRAME_FIELD_LENGTH_SIZE = 2;

        public static readonly AsduType DEFAULT_TYPE = AsduType.C_CI_NA_1;

        public static readonly byte START_CHAR = 0x68;

        public static readonly byte START_CHAR2 = 0x10;

        public static readonly byte STOP_CHAR = 0x16;

        public static readonly bool UNBALANCED_MODE = true;

        /// <summary>
        /// AddRequestUC and AddRequestCmd test bits 0 up to and including this value. With 4 that
        /// is five direction bits, which become IOA suffix digits 1 to 5.
        /// </summary>
        public static readonly int DIRECTIONS_MAXIMUM = 4;

        /// <summary>
        /// master picks RunMaster or RunSlave in Run, the peer name printed by Logging, and which
        /// TTL CheckConnectionTime applies. showMessages gates Message. saveToLog makes Logging
        /// append to a file. detailLog echoes each Logging line and the IOA lists built in
        /// IoaListForResponse.
        /// </summary>
        protected bool master, showMessages, saveToLog, detailLog;

        protected const int localBuffSize = 2024;

        /// <summary>
        /// Session limit in seconds. CheckConnectionTime uses it when this instance is not the
        /// master, and any negative value turns the limit off.
        /// </summary>
        protected int slaveTTL = -1;
        /// <summary>
        /// Время жизни сесии для мастера в секундах, есди указать -1 функции не устанавливается
        /// </summary>
        public int SlaveTTL { get => slaveTTL; set => slaveTTL = value; }

        /// <summary>
        /// Session limit in seconds. CheckConnectionTime uses it when this instance is the master,
        /// and any negative value turns the limit off.
        /// </summary>
        protected int masterTTL = -1;
        /// <summary>
        /// Время жизни сесии для слейва в секундах, есди указать -1 функции не устанавливается
        /// </summary>
        public int MasterTTL { get => masterTTL; set => masterTTL = value; }

        public bool ShowMessages { get => showMessages; set => showMessages = value; }

        public bool SaveToLog { get => saveToLog; set => saveToLog = value; }

        public bool DetailLog { get => detailLog; set => detailLog = value; }

        protected string logFile = "iec.log";

        /// <summary>
        /// The one working buffer. Translate reads received frames from it and MakePack writes
        /// outgoing ones into it, each at a caller-supplied offset, and FrameFits bounds reads by
        /// its length. Building a reply overwrites the received bytes, so ActCon and ActTerm
        /// replies rebuild from _iObjects rather than from the buffer.
        /// </summary>
        protected byte[] localBuff = new byte[localBuffSize];

        /// <summary>
        /// NextRequest returns this list's first element ahead of anything in Requests and does not
        /// remove it. While it holds any entry, Requests is not advanced.
        /// </summary>
        public List<RequestObject> RequestsTU;

        /// <summary>
        /// Ordered request queue. The Active flag marks the entry NextRequest will hand out next.
        /// The Add* methods append to the list and AddRequestSync inserts into it.
        /// </summary>
        public List<RequestObject> Requests;

        /// <summary>
        /// Если установить в true алгоритм работы будет зациклить запросы, т.е продолжать задавать вопросы после окончания цикла запросов
        /// </summary>
        public bool CylceRequest;
        /// <summary>
        /// Точность округления для отсчетов получасовки (в сделанных приборах это значение составляет 4)
        /// </summary>
        public int Precision101;

        protected string masterName = ARM.Properties.CommonResource.cMasterStantion;
        protected string slaveName = ARM.Properties.CommonResource.cSlaveStation;

        public string MasterName { get => masterName; }
        public string SlaveName { get => slaveName; }
        /// <summary>
        /// Время последнего чтения данных
        /// </summary>
        public DateTime LastReadDate { get; protected set; }
        /// <summary>
        /// Версия протокола учет HX
        /// </summary>
        public Version Vers { get => version; set => version = value; }
        /// <summary>
        /// Минимальное время в сектндах в течениии которых время меняется без синхронизации
        /// </summary>
        public int SyncMin { get => syncMin; set => syncMin = value; }
        /// <summary>
        /// Максимальное время в сектндах в течениии которых время меняется без синхронизации
        /// </summary>
        public int SyncMax { get => syncMax; set => syncMax = value; }
        /// <summary>
        /// Выполнение синхронизации
        /// </summary>
        public bool Sync { get; set; }
        /// <summary>
        /// Последняя пойманая ошибка протокола
        /// </summary>
        public Exception LastException { get; protected set; }

        public Common.Connection Connection { get; set; }
        /// <summary>
        /// Входящий трафик (Байт)
        /// </summary>
        public ulong InTraffic { get; protected set; }
        /// <summary>
        /// Исходящий трафик(Байт)
        /// </summary>
        public ulong OutTrafic { get; protected set; }
        /// <summary>
        /// Время на последнюю сессию чтения
        /// </summary>
        public TimeSpan LastSessionDuration { get; protected set; }

        public ARM.ecLogger Logger { get; set; } = new ecLogger();

        /// <summary>
        /// Threshold in seconds for AddRequestSync. A clock difference smaller than this adds no
        /// time-synchronisation request.
        /// </summary>
        protected int syncMin = 5;

        protected int syncMax = 60000;

        protected Version version = new Version(1, 1, 0, 4);

        /// <summary>
        /// Extra common addresses this instance may switch to. Translate adopts a frame's address
        /// when it is in this list. When the list is non-empty, IoaListForResponse passes the
        /// current address in decimal to GetIoaList; otherwise it passes null.
        /// </summary>
        public List<ushort> AsduList { get; internal set; } = new List<ushort>();

        /// <summary>
        /// Set by MakePack to the total number of bytes written from offset, header included. For
        /// example C_CI_NA_1 gives 10: the 6-byte header, a 3-byte IOA and 1 qualifier byte.
        /// </summary>
        protected int asduSize;

        /// <summary>
        /// Common address, low byte at [0] and high byte at [1]. Translate compares [0] with header
        /// byte 4 and [1] with byte 5, and GetAsdu2 treats [1] as the high byte. GetIOA, GetAsdu,
        /// GetAsdu2 and MakePack read it, and Translate may replace both bytes.
        /// </summary>
        private byte[] _asduAddress;

        /// <summary>
        /// Objects decoded by the most recent Translate call. ProcessFrame, GetUserClass,
        /// GetRequestDate, GetNextValue, GetNextDt, IoaListForResponse and the ActCon/ActTerm
        /// builders all read it. Frame types that Translate accepts without decoding (C_CS_NA_1,
        /// M_BO_NA_1, M_EI_NA_1) leave it holding the previous frame's objects.
        /// </summary>
        protected IObject[] _iObjects;

        protected AsduType _asduType;

        protected AsduCause _asduCause;

        /// <summary>
        /// Raw VSQ byte of the last frame. Translate uses the whole byte directly as the object
        /// count, so a byte of 10 allocates ten objects.
        /// </summary>
        protected byte _vsq;

        /// <summary>
        /// When set and showMessages is true, Message sends each text line here instead of to
        /// Logger.
        /// </summary>
        protected MessageShowMethod MessageShow;
        /// <summary>
        /// Время продолжительности соединения с прибором при отсутствии данных
        /// </summary>
        public TimeSpan? NoDataDuration { get; set; }

        /// <summary>
        /// Делагат для содания ответа
        /// </summary>
        public NextDataMethod NextData;

        protected GetNextDataMethod GetNextData;

        protected GetNextDataMethodV2 GetNextDataV2;

        /// <summary>
        /// Called by Translate with the time decoded from a C_CS_NA_1 frame. An exception it throws
        /// is logged and kept in LastException, and the frame still returns NO_ERRORS.
        /// </summary>
        protected SetTimeMethod SetTime;

        /// <summary>
        /// Queried by IoaListForResponse. If it is null, the call throws inside that method's try
        /// block and an empty array is returned.
        /// </summary>
        protected GetIoaListMethod GetIoaList;

        /// <summary>
        /// OnRequestEnd closes Connection only while this is true.
        /// </summary>
        public bool IsCloseCon = true;

        /// <summary>
        /// Updated at the start of every Translate call. CheckConnectionTime ends the session when
        /// NoDataDuration passes beyond this moment.
        /// </summary>
        public DateTime LastDataTime { get; protected set; } = DateTime.Now;




        /// <summary>
        /// Конвертировать тип ASDU в строку
        /// </summary>
        /// <param name="at"></param>
        /// <param name="extParams">Внешние параметры для AsduCmd.C_AS_TB_1[0] - код команды</param>
        /// <returns></returns>
        public static string AsduTypeToString(AsduType at, params object[] extParams)
        {
            string res = "";
            switch (at)
            {
                case AsduType.C_CI_NA_1:
                    res = ARM.Properties.CommonResource.cMeterRequest;
                    break;
                // For C_AS_TB_1 the caller must pass an AsduCmd as extParams[0]; with no extra
                // parameter the indexer throws IndexOutOfRangeException. Logging supplies the
                // command byte for this case.
                case AsduType.C_AS_TB_1:
                    res = AsduCmdToString((AsduCmd)extParams[0]);
                    break;
                case AsduType.M_BO_NA_1:
                    res = ARM.Properties.CommonResource.cStringSend;
                    break;
                case AsduType.M_IT_TB_1:
                    res = ARM.Properties.CommonResource.cMeterReadingsSend;
                    break;
                case AsduType.M_LG_TB_1:
                    res = ARM.Properties.CommonResource.cMeterJurnalSend;
                    break;
                case AsduType.M_LP_TB_1:
                    res = ARM.Properties.CommonResource.cMeterHrSend;
                    break;
                case AsduType.M_ME_TF_1:
                    res = ARM.Properties.CommonResource.cValueSend;
                    break;
                case AsduType.M_ME_NC_1:
                    res = ARM.Properties.CommonResource.cValueSend;
                    break;
                case AsduType.M_ME_TA_1:
                    res = "Значение измеряемой величины, нормализованное значение с временной меткой";
                    break;
                case AsduType.M_ME_NB_1:
                    res = "Значение измеряемой величины, масштабированное значение";
                    break;
                case AsduType.M_ME_TB_1:
                    res = "Значение измеряемой величины, масштабированное значение с меткой времени";
                    break;
                case AsduType.M_DP_TB_1:
                    res = ARM.Properties.CommonResource.cValue2Send;
                    break;
                case AsduType.M_SP_TB_1:
                    res = "Single point information with time tag CP56Time2a";
                    break;
                case AsduType.C_DC_NA_1:
                    res = ARM.Properties.CommonResource.cTUSend;
                    break;
                case AsduType.C_SC_NA_1:
                    res = ARM.Properties.CommonResource.cTUSend;
                    break;
                case AsduType.M_ME_TE_1:
                    res = ARM.Properties.CommonResource.cValueDateSend;
                    break;
                case AsduType.M_MU_TB_1:
                    res = ARM.Properties.CommonResource.cMultimSend;
                    break;
                case AsduType.M_NU_TB_1:
                    res = ARM.Properties.CommonResource.cMeterTimeSend;
                    break;
                case AsduType.C_CS_NA_1:
                    res = ARM.Properties.CommonResource.cSyncSend;
                    break;
                case AsduType.M_ITT_TC_1:
                    res = ARM.Properties.CommonResource.cAutoreadSend;
                    break;
                case AsduType.F_FR_NA_1:
                    res = ARM.Properties.CommonResource.cFileSend;
                    break;
                case AsduType.F_SG_NA_1:
                    res = ARM.Properties.CommonResource.cSegmentFileSend;
                    break;
                case AsduType.F_AF_NA_1:
                    res = ARM.Properties.CommonResource.cConfirmFileSend;
                    break;
                case AsduType.F_LS_NA_1:
                    res = ARM.Properties.CommonResource.cEndFileSend;
                    break;
                case AsduType.P_ME_NA_1:
                    res = ARM.Properties.CommonResource.cParamSend;
                    break;
                case AsduType.C_IC_NA_1:
                    res = ARM.Properties.CommonResource.cCommandSend;
                    break;
                default:
                    // The fallback text already contains the enum name, so the final string shows
                    // the type twice: once in parentheses and once in brackets.
                    res = ARM.Properties.CommonResource.cUnknownType + "(" + at.ToString() + ")";
                    break;
            }

            // Every branch ends here, so the result is always the description followed by the enum
            // name in brackets, e.g. "<text> [C_CI_NA_1]".
            return res + " [" + at.ToString() + "]";
        }

        /// <summary>
        /// Describes the command carried in a C_AS_TB_1 request. Commands with no listed text fall
        /// back to their enum name.
        /// </summary>
        public static string AsduCmdToString(AsduCmd cmd)
        {
            switch (cmd)
            {
                case AsduCmd.GET_ID:
                    return ARM.Properties.CommonResource.cMeterIdSend;
                case AsduCmd.GET_TIME:
                    return ARM.Properties.CommonResource.cMeterTimeSend;
                case AsduCmd.GET_LP:
                    return ARM.Properties.CommonResource.cMeterGrSend;
                case AsduCmd.GET_MULT:
                    return ARM.Properties.CommonResource.cMultimSend;
                case AsduCmd.GET_EVLOG:
                    return ARM.Properties.CommonResource.cJurnalSend;
                case AsduCmd.GET_1DMV_TZ:
                    return ARM.Properties.CommonResource.cAutoreadZonesSend;
                case AsduCmd.GET_CMV_TZ:
                    return ARM.Properties.CommonResource.cCurrentReadingsSend;
                case AsduCmd.GET_LPMV:
                    return ARM.Properties.CommonResource.cMeterPGrDaySend;
                default:
                    return cmd.ToString();
            }
        }

        public ASDU(bool isMaster)
        {
            Init(isMaster, null);
        }

        public ASDU(bool isMaster, byte[] asduAddress)
        {
            Init(isMaster, asduAddress);
        }

        /// <summary>
        /// BitConverter.GetBytes uses the platform byte order, which puts the low byte first on
        /// little-endian machines. For example 0x1234 becomes {0x34, 0x12}, and GetAsdu then
        /// returns "1234".
        /// </summary>
        public ASDU(bool isMaster, ushort asduAddres)
        {
            byte[] tmp = BitConverter.GetBytes(asduAddres);
            Init(isMaster, tmp);
        }

        /// <summary>
        /// A parameterless instance acts as a slave with a zero common address.
        /// </summary>
        public ASDU()
        {
            Init(false, null);
        }

        /// <summary>
        /// Copies exactly COMMON_ADDR_LEN bytes. A null address gives zeros, a longer array has its
        /// extra bytes ignored, and a shorter one throws IndexOutOfRangeException. Both request
        /// lists are created new, so every constructor starts with empty queues and no active
        /// entry.
        /// </summary>
        private void Init(bool isMaster, byte[] inAsduAddress)
        {
            _asduAddress = new byte[COMMON_ADDR_LEN];
            for (int i = 0; i < COMMON_ADDR_LEN; i++)
            {
                _asduAddress[i] = inAsduAddress == null ? (byte)0 : inAsduAddress[i];
            }
            master = isMaster;
            Requests = new List<RequestObject>();
            RequestsTU = new List<RequestObject>();
        }

        public bool AddRequestFT(string fileName)
        {
            // A file-list request uses IOA suffix "000" and carries the file name as its value.
            // Like the other Add* methods, it always returns true.
            this.Requests.Add(new RequestObject(AsduType.F_FR_NA_1, GetIOA("000"), DateTime.Now, fileName));
            return true;
        }

        public bool AddRequest(AsduType at, string np, string dr, DateTime dt, Object val)
        {
            // The IOA is built by appending the two strings to the address digits. For example np
            // "01" and dr "1" give suffix "011"; see GetIOA.
            this.Requests.Add(new RequestObject(at, GetIOA(np + dr), dt, val));
            return true;
        }

        /// <summary>
        /// A dr of -1 adds one request with suffix "0". Any other value is read as a bit mask: each
        /// set bit i from 0 to DIRECTIONS_MAXIMUM adds a request with suffix i + 1. For example dr
        /// = 5 (binary 101) adds suffixes "1" and "3". dr = 0 adds nothing, and bits above 4 are
        /// ignored.
        /// </summary>
        public bool AddRequestUC(UserClass uc, string np, int dr)
        {
            if (dr == -1)
                this.Requests.Add(new RequestObject(uc, DateTime.MinValue, GetIOA(np + "0")));
            else
                for (int i = 0; i <= DIRECTIONS_MAXIMUM; i++)
                {
                    // Math.Pow returns a double, so it is cast to int to give the masks 1, 2, 4, 8
                    // and 16.
                    if ((dr & (int)Math.Pow(2, i)) > 0)
                        this.Requests.Add(new RequestObject(uc, DateTime.MinValue, GetIOA(np + (i + 1).ToString())));
                }
            return true;
        }

        public bool AddRequestUC(UserClass uc, string np)
        {
            this.Requests.Add(new RequestObject(uc, DateTime.MinValue, GetIOA(np + "0")));
            return true;
        }

        public bool AddRequestUC(UserClass uc)
        {
            this.Requests.Add(new RequestObject(uc, DateTime.MinValue, GetIOA("000")));
            return true;
        }

        /// <summary>
        /// Queues a time-sync request so it runs next. The sync takes the position of the first
        /// active entry, that entry is deactivated, and the sync is marked active. NextRequest
        /// activates the entry following the one it returns, so the displaced request, now one
        /// position later, runs right after the sync. If no entry is active, i ends equal to Count,
        /// the sync is appended and activated. Returns false and queues nothing when the difference
        /// is under syncMin.
        /// </summary>
        protected bool AddRequestSync(DateTime meterDate)
        {
            
            // The absolute difference is truncated to whole seconds, e.g. 7.9 s becomes 7. That
            // value is then both compared with syncMin and stored as the request value.
            int diff = (int)Math.Abs((DateTime.Now - meterDate).TotalSeconds);
            if (diff < syncMin)
                return false;

            int i;
            for (i = 0; i < Requests.Count; i++)
            {
                if (Requests[i].Active)
                {
                    Requests[i].Active = false;
                    break;
                }
            }


            // The sync request's IOA uses suffix "010".
            Requests.Insert(i, new RequestObject(AsduType.C_CS_NA_1, GetIOA("010"), DateTime.Now, diff));
            Requests[i].Active = true;


            return true;
        }

        /// <summary>
        /// Uses the same direction bit mask as AddRequestUC: -1 gives one request with suffix "0",
        /// otherwise each set bit i adds suffix i + 1.
        /// </summary>
        public bool AddRequestCmd(AsduCmd cmd, DateTime dt, string np, int dr)
        {
            if (dr == -1)
                this.Requests.Add(new RequestObject(cmd, dt, GetIOA(np + "0")));
            else
                for (int i = 0; i <= DIRECTIONS_MAXIMUM; i++)
                {
                    if ((dr & (int)Math.Pow(2, i)) > 0)
                        this.Requests.Add(new RequestObject(cmd, dt, GetIOA(np + (i + 1).ToString())));
                }
            return true;
        }

        public bool AddRequestCmd(AsduCmd cmd, DateTime dt, string np)
        {
            // Passes dr = -1, so a single request with suffix "0" is queued.
            return AddRequestCmd(cmd, dt, np, -1);
        }

        public bool AddRequestUC(params UserClass[] ucs)
        {
            foreach (UserClass uc in ucs)
                this.AddRequestUC(uc);
            return true;
        }

        /// <summary>
        /// Returns the 1-based position of the first active request, e.g. 3 when the third of four
        /// entries is active. If no entry is active the loop runs to the end and returns Count, and
        /// an empty list returns 0.
        /// </summary>
        public int GetActiveRequest()
        {
            int i = 0;
            foreach (RequestObject ro in Requests)
            {
                i++;
                if (ro.Active)
                    break;
            }
            return i;
        }

        /// <summary>
        /// Hands out the request marked active and moves the mark to the entry after it. Entries in
        /// RequestsTU take precedence and are returned without changing any flags. After the last
        /// entry is handed out nothing stays active. The next call then returns null, unless
        /// CylceRequest restarts the list. With no entry active and CylceRequest false, the result
        /// is null straight away.
        /// </summary>
        protected RequestObject NextRequest()
        {
            if (RequestsTU.Count > 0)
                return RequestsTU[0];


            bool next = false;
            RequestObject prevRO = null;
            foreach (RequestObject ro in Requests)
            {

                if (ro.Active)
                {
                    ro.Active = false;
                    next = true;
                    prevRO = ro;
                }
                else
                    if (next)
                    {
                        ro.Active = true;
                        break;
                    }
            }

            // With CylceRequest set and nothing active, the first entry is marked and the call
            // repeats. That second call returns Requests[0] and activates Requests[1]. The repeat
            // cannot loop again, because Requests[0] is now active.
            if ((prevRO == null) && (Requests.Count > 0) && CylceRequest)
            {
                Requests[0].Active = true;
                return NextRequest();
            }

            return prevRO;
        }

        /// <summary>
        /// Confirms the previous request through OnSuccess, then fetches the next one. It returns
        /// RequestFinished once the queue is exhausted. A request that is not yet due by
        /// TimeToRun(LastReadDate) is set aside. If the connection reports data waiting, it returns
        /// NO_ERRORS with ro null so the caller can read first. Otherwise it sleeps for ro.Delay
        /// and fetches again. ro is nulled so the loop continues and OnSuccess is not called for a
        /// skipped request.
        /// </summary>
        protected ecErrors GetNextRequest(ref RequestObject ro)
        {

            do
            {
                if (ro != null)
                    ro.OnSuccess();

                ro = NextRequest();

                if (ro == null)
                    return ecErrors.RequestFinished;

                if (!ro.TimeToRun(LastReadDate))
                {
                    if (Connection.CheckAvailable() > 0)
                    {
                        ro = null;
                        return ecErrors.NO_ERRORS;
                    }
                    Thread.Sleep(ro.Delay);
                    ro = null;
                }
            } while (ro == null);

            return ecErrors.NO_ERRORS;

        }

        protected bool IsLastDataFrame(int offset)
        {
            // Byte offset + 2 is the cause of transmission, so this is true only when the frame
            // carries acActTerm.
            return (localBuff[offset + 2] == (byte)AsduCause.acActTerm);

        }

        protected int GetIObjectCount()
        {
            if (_iObjects != null)
                return _iObjects.Length;
            // Returns -1 when nothing has been decoded, so ProcessFrame's loop runs zero times.
            return -1;
        }

        /// <summary>
        /// Splits text on CR and LF and sends each non-empty line on its own. For example "a\r\nb"
        /// yields "a" and "b", because the empty piece between CR and LF is skipped. Exceptions
        /// from MessageShow are swallowed. Logger receives the lines only when MessageShow is null.
        /// </summary>
        protected void Message(bool addTime, string text)
        {
            if (showMessages && MessageShow != null)
            {
                try
                {
                    string[] strMsgs = text.Split(new char[] { '\r', '\n' });
                    foreach (string s in strMsgs)
                    {
                        if (s.Length == 0) continue;
                        MessageShow(addTime, s);
                    }
                }
                catch (Exception)
                {
                }
            }

            else if (showMessages && Logger != null)
            {
                string[] strMsgs = text.Split(new char[] { '\r', '\n' });
                foreach (string s in strMsgs)
                {
                    if (s.Length == 0) continue;
                    Logger.ToLog(s, MsgType.MSG);
                }
            }
        }

        /// <summary>
        /// Formats a two-line summary of the ASDU at offset. It reads the type byte, VSQ at +1, the
        /// cause at +2 and the IOA at +6..+8. For C_AS_TB_1 it also reads the command byte at +9,
        /// the first byte after the IOA, which is where MakePack writes it. A timestamp and the
        /// peer's name are added only when Logger is null. direction true marks a received frame
        /// with "R&lt;- ". The text goes back through message, and file errors propagate as
        /// exceptions.
        /// </summary>
        protected ecErrors Logging(DateTime dt, string fileName, bool direction, byte[] data, int offset, ref string message)
        {
            string strDir = direction ? "R<- " : "S-> ";
            // The peer name is printed: slaveName when this instance is the master, masterName
            // otherwise.
            string curStantion = master ? slaveName : masterName;
            AsduType at = (AsduType)data[offset];
            string strAsduType = at == AsduType.C_AS_TB_1 ? AsduTypeToString(at, (AsduCmd)data[offset + 9]) : AsduTypeToString(at);

            byte[] ioa = GetIOA(data, offset + 6);
            // Little-endian 24-bit address. For example bytes 5B D4 12 give 91 + 212*256 +
            // 18*65536 = 1234011.
            int ioaInt = ioa[0] + ioa[1] * 256 + ioa[2] * 65536;
            if (Logger == null)
                message = "[" + dt.ToString() + "] " + curStantion + strDir + "ASDU FRAME TYPE: " + strAsduType +
                    "\r\n[" + dt.ToString() + "] " + curStantion + strDir + "ASDU FRAME INFO: VSQ=[" + data[offset + 1].ToString() + "] COT=[" + ((AsduCause)data[offset + 2]).ToString() +
                    "] IOA = [" + ioaInt.ToString() + "] \r\n";
            else
                message = strDir + "ASDU FRAME TYPE: " + strAsduType +
                    "\r\n" + strDir + "ASDU FRAME INFO: VSQ=[" + data[offset + 1].ToString() + "] COT=[" + ((AsduCause)data[offset + 2]).ToString() +
                    "] IOA = [" + ioaInt.ToString() + "] \r\n";

            if (saveToLog)
            {
                if (!File.Exists(fileName))
                {
                    FileStream fs = File.Create(fileName);
                    fs.Close();
                }
                // Appends the message to the file using Windows code page 1251.
                using (StreamWriter sw = new StreamWriter(fileName, true, System.Text.Encoding.GetEncoding(1251)))
                {
                    sw.Write(message);
                    sw.Close();
                }
            }


            if (detailLog)
                Message(false, message);
            return ecErrors.NO_ERRORS;
        }

        /// <summary>
        /// Maps a received ASDU type to the user class passed to NextData. M_IT_TB_1 becomes
        /// UserClass9 when it answers a C_AS_TB_1 request and UserClass2 otherwise. C_CI_NA_1 and
        /// C_AS_TB_1 take their class from the first decoded object's first value, the qualifier or
        /// command byte. Unlisted types give UserClass.None.
        /// </summary>
        protected UserClass GetUserClass(AsduType at, RequestObject ro)
        {
            switch (at)
            {
                case AsduType.M_ME_TA_1:
                    return UserClass.UserClass1;
                case AsduType.M_ME_NB_1:
                    return UserClass.UserClass1;
                case AsduType.M_ME_TB_1:
                    return UserClass.UserClass1;
                case AsduType.M_ME_TF_1:
                    return UserClass.UserClass1;
                case AsduType.M_IT_TB_1:
                    if (ro != null && ro.RequestType == AsduType.C_AS_TB_1)
                        return UserClass.UserClass9;
                    return UserClass.UserClass2;
                case AsduType.M_LP_TB_1:
                    return UserClass.UserClass3;
                case AsduType.M_MU_TB_1:
                    return UserClass.UserClass4;
                case AsduType.M_LG_TB_1:
                    return UserClass.UserClass5;

                case AsduType.C_CI_NA_1:
                    return (UserClass)_iObjects[0].Value[0];
                case AsduType.C_AS_TB_1:
                    return CmdToUserClass((AsduCmd)_iObjects[0].Value[0]);
                case AsduType.M_NU_TB_1:
                    return UserClass.UserClass6;
                case AsduType.C_CS_NA_1:
                    return UserClass.None;
                case AsduType.M_ITT_TC_1:
                    return UserClass.UserClass7;
                case AsduType.P_ME_NA_1:
                    return UserClass.UserClass8;


                //Спецификация МЭК
                case AsduType.C_IC_NA_1:
                    return UserClass.UserClass100;
                case AsduType.M_DP_TB_1:
                    return UserClass.UserClass101;
                case AsduType.M_ME_TE_1:
                    return UserClass.UserClass102;
                case AsduType.C_DC_NA_1:
                    return UserClass.UserClass103;
                case AsduType.C_SC_NA_1:
                    return UserClass.UserClass104;
                case AsduType.M_SP_TB_1:
                    return UserClass.UserClass106;


                default:
                    return UserClass.None;
            }

        }

        /// <summary>
        /// Chooses the date for a request. DateTime.MaxValue is used for a C_AS_TB_1 frame whose
        /// command is GET_CMV_TZ. The current time is used when nothing was decoded. Otherwise the
        /// first decoded object's Date is used.
        /// </summary>
        protected DateTime GetRequestDate(AsduType at)
        {

            if (at == AsduType.C_AS_TB_1 && (AsduCmd)_iObjects[0].Value[0] == AsduCmd.GET_CMV_TZ)
                return DateTime.MaxValue;
            if (_iObjects == null || _iObjects.Length == 0)
                return DateTime.Now;
            return _iObjects[0].Date;

        }

        /// <summary>
        /// Maps a C_AS_TB_1 command to a user class. GET_CMV_TZ and GET_1DMV_TZ both map to
        /// UserClass7, and commands not listed give None.
        /// </summary>
        protected UserClass CmdToUserClass(AsduCmd cmd)
        {
            switch (cmd)
            {
                case AsduCmd.GET_TIME:
                    return UserClass.UserClass6;
                case AsduCmd.GET_LP:
                    return UserClass.UserClass3;
                case AsduCmd.GET_CMV_TZ:
                case AsduCmd.GET_1DMV_TZ:
                    return UserClass.UserClass7;
                case AsduCmd.GET_EVLOG:
                    return UserClass.UserClass5;
                case AsduCmd.GET_MULT:
                    return UserClass.UserClass4;
                case AsduCmd.GET_LPMV:
                    return UserClass.UserClass9;
                default:
                    return UserClass.None;
            }


        }

        /// <summary>
        /// Type byte 0 is a network test only when the request says so, and Unknown otherwise.
        /// File-list and parameter types get their own kinds, and every other type is Default.
        /// </summary>
        protected RequestType GetRequestType(AsduType at, RequestObject ro)
        {
            if ((byte)at == 0)
            {
                if (ro != null && ro.NetworkTest)
                    return RequestType.TestNetwork;
                else
                    return RequestType.Unknown;
            }

            else if (at == AsduType.F_FR_NA_1)
                return RequestType.FileTransfer;
            else if (at == AsduType.P_ME_NA_1)
                return RequestType.ParamLoad;
            else return RequestType.Default;
        }

        /// <summary>
        /// В исходящем пакете получить ASDU
        /// </summary>
        /// <param name="objectIndx"></param>
        /// <returns></returns>
        protected string GetIoaAsdu(int objectIndx)
        {
            // Reverses GetIOA. The decimal IOA minus its last three digits is the address part,
            // e.g. 1234011 gives "1234". An IOA with fewer than three digits makes Substring throw
            // ArgumentOutOfRangeException.
            int ioaInt = _iObjects[objectIndx].Ioa[0] + _iObjects[objectIndx].Ioa[1] * 256 + _iObjects[objectIndx].Ioa[2] * 65536;
            return ioaInt.ToString().Substring(0, ioaInt.ToString().Length - 3);
        }

        /// <summary>
        /// В исходящем пакете получить номер направления запроса
        /// </summary>
        /// <param name="objectIndx"></param>
        /// <returns></returns>
        protected string GetIoaNP(int objectIndx)
        {
            int ioaInt = _iObjects[objectIndx].Ioa[0] + _iObjects[objectIndx].Ioa[1] * 256 + _iObjects[objectIndx].Ioa[2] * 65536;
            // The two digits before the last one, e.g. "01" from 1234011. These are the np digits
            // GetIOA appended.
            return ioaInt.ToString().Substring(ioaInt.ToString().Length - 3, 2);
        }
        /// <summary>
        /// В исходящем пакете получить номер тарифа запроса
        /// </summary>
        /// <param name="objectIndx"></param>
        /// <returns></returns>
        protected string GetIoaDR(int objectIndx)
        {
            int ioaInt = _iObjects[objectIndx].Ioa[0] + _iObjects[objectIndx].Ioa[1] * 256 + _iObjects[objectIndx].Ioa[2] * 65536;
            // The final decimal digit, e.g. "1" from 1234011. This is the dr digit GetIOA
            // appended.
            return ioaInt.ToString().Substring(ioaInt.ToString().Length - 1, 1);
        }


        /// <summary>
        /// Получить АСДУ в виде строки
        /// </summary>
        /// <returns></returns>
        public string GetAsdu()
        {
            // Uppercase hex, high byte first. For example address bytes {0x34, 0x12} give "1234".
            return BitConverter.ToString(_asduAddress, 1, 1) + BitConverter.ToString(_asduAddress, 0, 1);
        }

        /// <summary>
        /// Получить АСДУ в виде строки 2
        /// </summary>
        /// <returns></returns>
        public string GetAsdu2()
        {
            // The same address as a decimal number. For example {0x34, 0x12} is 0x1234, which
            // gives "4660".
            return ((_asduAddress[1] << 8) + _asduAddress[0]).ToString();
        }

        /// <summary>
        /// Builds an IOA from the address hex digits followed by prefix, read as a decimal number.
        /// For example address {0x34, 0x12} with prefix "011" gives "1234011", which is 0x12D45B,
        /// giving bytes 5B D4 12. If the hex contains A to F the parse fails and the IOA is 0, 0,
        /// 0. Numbers above 0xFFFFFF lose their top byte.
        /// </summary>
        protected byte[] GetIOA(string prefix)
        {

            int.TryParse(BitConverter.ToString(_asduAddress, 1, 1)
                + BitConverter.ToString(_asduAddress, 0, 1) + prefix, out int ioaInt);
            return new byte[] { BitConverter.GetBytes(ioaInt)[0], BitConverter.GetBytes(ioaInt)[1], BitConverter.GetBytes(ioaInt)[2] };
        }

        protected byte[] GetIOA_V2(string ioa)
        {

            // The string is read as a decimal number directly, e.g. "1234011" gives 5B D4 12. An
            // unparsable string gives three zero bytes.
            int.TryParse(ioa, out int ioaInt);

            return new byte[] { BitConverter.GetBytes(ioaInt)[0], BitConverter.GetBytes(ioaInt)[1], BitConverter.GetBytes(ioaInt)[2] };
        }

        protected byte[] GetIOA(byte[] data, int offset)
        {
            // Copies the three little-endian IOA bytes at offset.
            return new byte[] { data[offset], data[offset + 1], data[offset + 2] };
        }

        protected ecErrors GetAsduType(byte[] data, int offset)
        {
            _asduType = (AsduType)data[offset];
            return ecErrors.NO_ERRORS;
        }

        /// <summary>
        /// Maps a user class to the ASDU type used to answer it. UserClass3 and UserClass3_ share
        /// M_LP_TB_1, and UserClass2 and UserClass9 share M_IT_TB_1. UserClass100 gives M_SP_TB_1
        /// when the first supplied object is a byte. Otherwise it gives M_ME_TF_1 when ismanual is
        /// set and M_ME_NC_1 when not. Unlisted classes give NONE.
        /// </summary>
        protected AsduType GetAsduType(UserClass uc, object[] objects = null, bool ismanual = false)
        {
            switch (uc)
            {
                case UserClass.UserClass1:
                    return AsduType.M_ME_TF_1;
                case UserClass.UserClass2:
                    return AsduType.M_IT_TB_1;
                case UserClass.UserClass3:
                    return AsduType.M_LP_TB_1;
                case UserClass.UserClass3_:
                    return AsduType.M_LP_TB_1;
                case UserClass.UserClass4:
                    return AsduType.M_MU_TB_1;
                case UserClass.UserClass5:
                    return AsduType.M_LG_TB_1;
                case UserClass.UserClass6:
                    return AsduType.M_NU_TB_1;
                case UserClass.UserClass7:
                    return AsduType.M_ITT_TC_1;
                case UserClass.UserClass9:
                    return AsduType.M_IT_TB_1;

                //Спецификация МЭК
                case UserClass.UserClass100:
                    if (objects != null && objects.Length > 0 && objects[0] is byte)
                        return AsduType.M_SP_TB_1;
                    else
                    {
                        if (ismanual)
                            return AsduType.M_ME_TF_1;
                        return AsduType.M_ME_NC_1;
                    }

                case UserClass.UserClass101:
                    return AsduType.M_DP_TB_1;
                case UserClass.UserClass102:
                    return AsduType.M_ME_TE_1;
                case UserClass.UserClass103:
                    return AsduType.C_DC_NA_1;
                case UserClass.UserClass104:
                    return AsduType.C_SC_NA_1;
                case UserClass.UserClass106:
                    return AsduType.M_SP_TB_1;


                default:
                    return AsduType.NONE;
            }
        }

        private float GetGRKoef_ToFloat(object max, object min)
        {
            // Value of one raw step when 0..65535 spans min..max. For example max 10 and min 2
            // give 8 / 65535. Both arguments must be boxed floats, because casting a boxed double
            // straight to float throws InvalidCastException.
            return (((float)max - (float)min) / 65535);
        }

        private float GetGRKoef_ToInt16(object max, object min)
        {
            // Inverse of GetGRKoef_ToFloat, used when encoding: raw = (value - min) * result.
            // Equal max and min divide by zero, which for floats yields infinity.
            return 65535 / ((float)max - (float)min);
        }

        /// <summary>
        /// Decodes the ASDU at offset in localBuff into _asduType, _vsq, _asduCause and _iObjects.
        /// First it checks the common address, then it branches on the type byte. Each branch lays
        /// out its objects at a fixed stride from offset + 6. Branches with a FrameFits check
        /// return UnknownType when the declared objects would run past localBuff. Unlisted types
        /// also return UnknownType.
        /// </summary>
        protected virtual ecErrors Translate(int offset)
        {
            // Header layout: byte 0 type, 1 VSQ, 2 cause, 3 originator, 4..5 common address
            // low/high. Information objects start at byte 6.
            const int iInfoObjStart = 6;

            LastDataTime = DateTime.Now;


            byte[] data = localBuff;
            int i, iosize;

            _asduType = (AsduType)data[offset];
            _vsq = data[offset + 1];
            _asduCause = (AsduCause)data[offset + 2];

            ushort asduTmp;

            // A frame is rejected unless it carries this instance's address and its cause is not
            // ecWrongAsdu. The exception is an incoming address found in AsduList: _asduAddress is
            // then switched to it and decoding continues. Otherwise WrongCommonAsduAdress is
            // returned and _iObjects is left unchanged.
            if (_asduCause == AsduCause.ecWrongAsdu || _asduAddress[0] != data[offset + 4] || _asduAddress[1] != data[offset + 5])
            {
                // The same low/high combination as GetAsdu2. For example header bytes 0x34, 0x12
                // give 0x1234.
                asduTmp = (ushort)((data[offset + 5] << 8) + data[offset + 4]);
                if (AsduList.Contains(asduTmp))
                {
                    Message(true, "asdu change from 0x" + _asduAddress[1].ToString("X") + "-" + _asduAddress[0].ToString("X") + " to 0x" + data[offset + 5].ToString("X") + "-" + data[offset + 4].ToString("X"));
                    _asduAddress[0] = data[offset + 4];
                    _asduAddress[1] = data[offset + 5];
                }
                else
                {
                    Message(true, "мой асду=0x" + _asduAddress[1].ToString("X") + "-" + _asduAddress[0].ToString("X") +
                        " пришедший асду=0x" + data[offset + 5].ToString("X") + "-" + data[offset + 4].ToString("X"));
                    return ecErrors.WrongCommonAsduAdress;
                }
            }

            switch (_asduType)
            {
                case AsduType.P_ME_NA_1://Ответ на параметризацию
                    // Parameter reply, 6 bytes per object: 3 IOA bytes, then a little-endian
                    // 16-bit value, then one byte that is not read. Value[1] is set to the int 0.
                    iosize = 6;
                    // Bounds are measured against localBuff's length. For example 10 objects of 6
                    // bytes starting at offset + 6 need offset + 66 <= 2024.
                    if (!FrameFits(offset + iInfoObjStart, _vsq * iosize))
                        return ecErrors.UnknownType;
                    _iObjects = new IObject[_vsq];
                    for (int indx = 0; indx < _vsq; indx++)
                    {
                        _iObjects[indx] = new IObject();
                        _iObjects[indx].Value = new object[3];
                    }

                    for (i = 0; i < _iObjects.Length; i++)
                    {
                        _iObjects[i].Ioa = GetIOA(data, offset + iInfoObjStart + i * iosize);
                        _iObjects[i].Value[0] = (ushort)(data[offset + iInfoObjStart + i * iosize + 3] + data[offset + iInfoObjStart + i * iosize + 4] * 256);
                        _iObjects[i].Value[1] = 0;
                        _iObjects[i].Date = DateTime.Now;
                    }
                    return ecErrors.NO_ERRORS;

                case AsduType.F_LS_NA_1://Ответ - посегментное передача файла (с запросом)
                    // 7 bytes per object: IOA, two characters joined into a string, then two
                    // single bytes.
                    iosize = 7;
                    if (!FrameFits(offset + iInfoObjStart, _vsq * iosize))
                        return ecErrors.UnknownType;
                    _iObjects = new IObject[_vsq];
                    for (int indx = 0; indx < _vsq; indx++)
                    {
                        _iObjects[indx] = new IObject();
                        _iObjects[indx].Value = new object[3];
                    }

                    for (i = 0; i < _iObjects.Length; i++)
                    {
                        _iObjects[i].Ioa = GetIOA(data, offset + iInfoObjStart + i * iosize);
                        _iObjects[i].Value[0] = ((char)data[offset + iInfoObjStart + i * iosize + 3]).ToString() +
                            ((char)data[offset + iInfoObjStart + i * iosize + 4]).ToString();
                        _iObjects[i].Value[1] = (byte)(data[offset + iInfoObjStart + i * iosize + 5]);
                        _iObjects[i].Value[2] = (byte)(data[offset + iInfoObjStart + i * iosize + 6]);
                        _iObjects[i].Date = DateTime.Now;
                    }
                    return ecErrors.NO_ERRORS;

                case AsduType.F_AF_NA_1://Ответ - подтверждение файла (без запроса)
                    iosize = 7;
                    if (!FrameFits(offset + iInfoObjStart, _vsq * iosize))
                        return ecErrors.UnknownType;
                    _iObjects = new IObject[_vsq];
                    for (int indx = 0; indx < _vsq; indx++)
                    {
                        _iObjects[indx] = new IObject();
                        _iObjects[indx].Value = new object[3];
                    }

                    for (i = 0; i < _iObjects.Length; i++)
                    {
                        _iObjects[i].Ioa = GetIOA(data, offset + iInfoObjStart + i * iosize);
                        _iObjects[i].Value[0] = ((char)data[offset + iInfoObjStart + i * iosize + 3]).ToString() +
                            ((char)data[offset + iInfoObjStart + i * iosize + 4]).ToString();
                        _iObjects[i].Value[1] = (byte)data[offset + iInfoObjStart + i * iosize + 5];
                        _iObjects[i].Value[2] = (byte)data[offset + iInfoObjStart + i * iosize + 6];
                        _iObjects[i].Date = DateTime.Now;
                    }
                    return ecErrors.NO_ERRORS;

                case AsduType.F_FR_NA_1://Ответ - список файлов (с запросом)
                    // 8 bytes per object: IOA, a two-character string, then a 24-bit little-endian
                    // number stored as int. For example bytes 70 11 01 give 70000.
                    iosize = 8;
                    if (!FrameFits(offset + iInfoObjStart, _vsq * iosize))
                        return ecErrors.UnknownType;
                    _iObjects = new IObject[_vsq];
                    for (int indx = 0; indx < _vsq; indx++)
                    {
                        _iObjects[indx] = new IObject();
                        _iObjects[indx].Value = new object[2];
                    }

                    for (i = 0; i < _iObjects.Length; i++)
                    {
                        _iObjects[i].Ioa = GetIOA(data, offset + iInfoObjStart + i * iosize);
                        _iObjects[i].Value[0] = ((char)data[offset + iInfoObjStart + i * iosize + 3]).ToString() +
                            ((char)data[offset + iInfoObjStart + i * iosize + 4]).ToString();
                        _iObjects[i].Value[1] = (int)data[offset + iInfoObjStart + i * iosize + 5] +
                            (int)data[offset + iInfoObjStart + i * iosize + 6] * 256 +
                            (int)data[offset + iInfoObjStart + i * iosize + 7] * 65536;
                        _iObjects[i].Date = DateTime.Now;
                    }
                    return ecErrors.NO_ERRORS;

                case AsduType.F_SG_NA_1://Ответ посегментное передача файла (без запроса)
                    // Segments are read at a fixed 10-byte stride. Each has an IOA, a
                    // two-character string, one byte, a length byte l, and l data bytes starting
                    // at byte 7 of the object. Each segment's length is checked against the buffer
                    // separately before copying.
                    iosize = 10;
                    if (!FrameFits(offset + iInfoObjStart, _vsq * iosize))
                        return ecErrors.UnknownType;
                    _iObjects = new IObject[_vsq];
                    for (int indx = 0; indx < _vsq; indx++)
                    {
                        _iObjects[indx] = new IObject();
                        _iObjects[indx].Value = new object[4];
                    }


                    for (i = 0; i < _iObjects.Length; i++)
                    {
                        _iObjects[i].Ioa = GetIOA(data, offset + iInfoObjStart + i * iosize);
                        _iObjects[i].Value[0] = ((char)data[offset + iInfoObjStart + i * iosize + 3]).ToString() +
                            ((char)data[offset + iInfoObjStart + i * iosize + 4]).ToString();
                        _iObjects[i].Value[1] = (byte)data[offset + iInfoObjStart + i * iosize + 5];
                        byte l = (byte)data[offset + iInfoObjStart + i * iosize + 6];
                        _iObjects[i].Value[2] = l;

                        if (!FrameFits(offset + iInfoObjStart + i * iosize + 7, l))
                            return ecErrors.UnknownType;

                        byte[] fileData = new byte[l];
                        for (int j = 0; j < l; j++)
                            fileData[j] = (byte)data[offset + iInfoObjStart + i * iosize + 7 + j];

                        _iObjects[i].Value[3] = fileData;

                        _iObjects[i].Date = DateTime.Now;
                    }
                    return ecErrors.NO_ERRORS;

                case AsduType.M_ITT_TC_1://80 - Ответ автосчитывания (без запросса)
                    // 30 bytes per object: 3-byte IOA, five 32-bit integers, and a 7-byte
                    // CP56Time2a time.
                    iosize = 30;
                    if (!FrameFits(offset + iInfoObjStart, _vsq * iosize))
                        return ecErrors.UnknownType;
                    _iObjects = new IObject[_vsq];
                    for (int indx = 0; indx < _vsq; indx++)
                    {
                        _iObjects[indx] = new IObject();
                        _iObjects[indx].Value = new object[5];
                    }

                    for (i = 0; i < _vsq; i++)
                    {
                        _iObjects[i].Ioa = GetIOA(data, offset + iInfoObjStart + i * iosize);
                        Get_Int32(data, offset + iInfoObjStart + i * iosize + 3, _iObjects, i, 0);
                        Get_Int32(data, offset + iInfoObjStart + i * iosize + 7, _iObjects, i, 1);
                        Get_Int32(data, offset + iInfoObjStart + i * iosize + 11, _iObjects, i, 2);
                        Get_Int32(data, offset + iInfoObjStart + i * iosize + 15, _iObjects, i, 3);
                        Get_Int32(data, offset + iInfoObjStart + i * iosize + 19, _iObjects, i, 4);
                        Get_CP56Time2a(data, offset + iInfoObjStart + i * iosize + 23, _iObjects, i);
                    }
                    return ecErrors.NO_ERRORS;

                case AsduType.M_MU_TB_1://42 - Ответ «Мультиметр» (сГВ)
                    // Always decodes a single object, whatever the VSQ byte says. VAR_SIZE_LEN * k
                    // - 1 from offset + 6 gives offset + 9 for k = 1, directly after the IOA. So
                    // the twelve floats are contiguous up to offset + 56, and the time follows at
                    // offset + 57.
                    _iObjects = new IObject[1];
                    _iObjects[0] = new IObject();
                    _iObjects[0].Value = new object[12];
                    {
                        _iObjects[0].Ioa = GetIOA(data, offset + iInfoObjStart);
                        Get_ShortFloat(data, offset + iInfoObjStart + VAR_SIZE_LEN - 1, _iObjects, 0, 0);
                        Get_ShortFloat(data, offset + iInfoObjStart + VAR_SIZE_LEN * 2 - 1, _iObjects, 0, 1);
                        Get_ShortFloat(data, offset + iInfoObjStart + VAR_SIZE_LEN * 3 - 1, _iObjects, 0, 2);
                        Get_ShortFloat(data, offset + iInfoObjStart + VAR_SIZE_LEN * 4 - 1, _iObjects, 0, 3);
                        Get_ShortFloat(data, offset + iInfoObjStart + VAR_SIZE_LEN * 5 - 1, _iObjects, 0, 4);
                        Get_ShortFloat(data, offset + iInfoObjStart + VAR_SIZE_LEN * 6 - 1, _iObjects, 0, 5);
                        Get_ShortFloat(data, offset + iInfoObjStart + VAR_SIZE_LEN * 7 - 1, _iObjects, 0, 6);
                        Get_ShortFloat(data, offset + iInfoObjStart + VAR_SIZE_LEN * 8 - 1, _iObjects, 0, 7);
                        Get_ShortFloat(data, offset + iInfoObjStart + VAR_SIZE_LEN * 9 - 1, _iObjects, 0, 8);
                        Get_ShortFloat(data, offset + iInfoObjStart + VAR_SIZE_LEN * 10 - 1, _iObjects, 0, 9);
                        Get_ShortFloat(data, offset + iInfoObjStart + VAR_SIZE_LEN * 11 - 1, _iObjects, 0, 10);
                        Get_ShortFloat(data, offset + iInfoObjStart + VAR_SIZE_LEN * 12 - 1, _iObjects, 0, 11);
                        Get_CP56Time2a(data, offset + iInfoObjStart + VAR_SIZE_LEN * 13 - 1, _iObjects, 0);
                    }
                    return ecErrors.NO_ERRORS;

                case AsduType.M_LG_TB_1://87 - Ответ «Журнал событий» (сГВ)
                    // One object with 30 records of 8 bytes after the IOA: an event code byte and
                    // a CP56Time2a time. Each record's time is decoded through _iObjects[0].Date
                    // and then copied into the odd slots. Value[2i] is the code and Value[2i+1] is
                    // the time, and Date ends holding the last record's time.
                    _iObjects = new IObject[1];
                    _iObjects[0] = new IObject();
                    _iObjects[0].Value = new object[60];

                    _iObjects[0].Ioa = GetIOA(data, offset + iInfoObjStart);
                    for (i = 0; i < 30; i++)
                    {
                        _iObjects[0].Value[i * 2] = (byte)data[offset + iInfoObjStart + IOBJ_ADDR_LEN + i * 8];
                        Get_CP56Time2a(data, offset + iInfoObjStart + IOBJ_ADDR_LEN + i * 8 + 1, _iObjects, 0);
                        _iObjects[0].Value[i * 2 + 1] = _iObjects[0].Date;
                    }
                    return ecErrors.NO_ERRORS;

                case AsduType.M_LP_TB_1://122 - Ответ профиля мощности(сГВ)
                    {

                        // Sample count, taken from the byte directly after the IOA. It sizes Value
                        // and the sample loop.
                        byte par = (byte)data[offset + iInfoObjStart + VAR_SIZE_LEN - 1];

                        // The check covers at least 50 three-byte samples plus 7 time bytes, or
                        // par samples when par is larger. This is enough for either time position
                        // read below.
                        if (!FrameFits(offset + iInfoObjStart + VAR_SIZE_LEN * 3, Math.Max((int)par, 50) * 3 + 7))
                            return ecErrors.UnknownType;

                        {
                            _iObjects = new IObject[1];
                            _iObjects[0] = new IObject();
                            // Value layout: [0] count, [1] max, [2] min, then a (value, quality)
                            // pair for each sample. Sample l therefore sits at [3 + 2l] and its
                            // quality byte at [4 + 2l].
                            _iObjects[0].Value = new object[3 + par * 2];
                            _iObjects[0].Ioa = GetIOA(data, offset + iInfoObjStart);
                            _iObjects[0].Value[0] = par;
                            Get_ShortFloat(data, offset + iInfoObjStart + VAR_SIZE_LEN, _iObjects, 0, 1);//max
                            Get_ShortFloat(data, offset + iInfoObjStart + VAR_SIZE_LEN * 2, _iObjects, 0, 2);//min
                            float kof = GetGRKoef_ToFloat(_iObjects[0].Value[1], _iObjects[0].Value[2]);

                            int j = 3;
                            for (int l = 0; l < par; l++)
                            {
                                // Each sample is a 16-bit little-endian raw value scaled back to
                                // min..max, followed by a quality byte. For example with max 10
                                // and min 2, raw 32768 gives 32768 * 8 / 65535 + 2 = 6.00006….
                                // With Precision101 = 4 that is rounded to 6.0001 and stored as a
                                // double; without rounding a float is stored.
                                if (Precision101 > 0)
                                    _iObjects[0].Value[j++] = Math.Round((BitConverter.ToUInt16(data, offset + iInfoObjStart + VAR_SIZE_LEN * 3 + l * 3) * kof + (float)_iObjects[0].Value[2]), Precision101, MidpointRounding.AwayFromZero);
                                else
                                    _iObjects[0].Value[j++] = BitConverter.ToUInt16(data, offset + iInfoObjStart + VAR_SIZE_LEN * 3 + l * 3) * kof + (float)_iObjects[0].Value[2];
                                _iObjects[0].Value[j++] = data[offset + iInfoObjStart + VAR_SIZE_LEN * 3 + 2 + l * 3];
                            }

                            // This tests absolute byte 1 of localBuff, not a byte relative to
                            // offset. When it is 0xb3 the time is read after 50 sample slots,
                            // otherwise after 48.
                            if (data[1] == 0xb3)
                            {
                                Get_CP56Time2a(data, offset + iInfoObjStart + VAR_SIZE_LEN * 3 + 50 * 3, _iObjects, 0);
                            }
                            else
                            {
                                Get_CP56Time2a(data, offset + iInfoObjStart + VAR_SIZE_LEN * 3 + 48 * 3, _iObjects, 0);
                            }
                        }

                        return ecErrors.NO_ERRORS;
                    }
                case AsduType.C_CI_NA_1://100 - Ответ общего опроса
                    // 11-byte stride. Only the IOA and the following qualifier byte are read, and
                    // that byte later gives GetUserClass its class. Date is set to MinValue.
                    iosize = 11;
                    if (!FrameFits(offset + iInfoObjStart, _vsq * iosize))
                        return ecErrors.UnknownType;
                    _iObjects = new IObject[_vsq];
                    for (int indx = 0; indx < _vsq; indx++)
                    {
                        _iObjects[indx] = new IObject();
                        _iObjects[indx].Value = new object[1];
                    }

                    for (i = 0; i < _iObjects.Length; i++)
                    {
                        _iObjects[i].Ioa = GetIOA(data, offset + iInfoObjStart + i * iosize);
                        _iObjects[i].Value[0] = data[offset + iInfoObjStart + i * iosize + 3];
                        _iObjects[i].Date = DateTime.MinValue;
                    }
                    return ecErrors.NO_ERRORS;

                case AsduType.M_IT_TB_1://37 - Ответ «Счетчик интегральных показателей» (сГВ)
                    // 15 bytes per object: IOA, a 32-bit counter, a quality byte that GetNextValue
                    // checks, and a CP56Time2a time.
                    iosize = 15;
                    if (!FrameFits(offset + iInfoObjStart, _vsq * iosize))
                        return ecErrors.UnknownType;
                    _iObjects = new IObject[_vsq];
                    for (int indx = 0; indx < _vsq; indx++)
                    {
                        _iObjects[indx] = new IObject();
                        _iObjects[indx].Value = new object[2];
                    }
                    for (i = 0; i < _iObjects.Length; i++)
                    {
                        _iObjects[i].Ioa = GetIOA(data, offset + iInfoObjStart + i * iosize);
                        Get_Int32(data, offset + iInfoObjStart + i * iosize + 3, _iObjects, i, 0);
                        _iObjects[i].Value[1] = data[offset + iInfoObjStart + i * iosize + 7];
                        Get_CP56Time2a(data, offset + iInfoObjStart + i * iosize + 8, _iObjects, i);
                    }
                    return ecErrors.NO_ERRORS;

                case AsduType.M_ME_TA_1://34 – Ответ ТОЛЬКО для ГВ
                    // 9 bytes per object: IOA, a normalised 16-bit value, a quality byte, and a
                    // 3-byte CP24Time2a time. For example raw 16384 decodes to 0.5.
                    iosize = 9;
                    if (!FrameFits(offset + iInfoObjStart, _vsq * iosize))
                        return ecErrors.UnknownType;
                    _iObjects = new IObject[_vsq];
                    for (int indx = 0; indx < _vsq; indx++)
                    {
                        _iObjects[indx] = new IObject();
                        _iObjects[indx].Value = new object[2];
                    }
                    for (i = 0; i < _iObjects.Length; i++)
                    {
                        _iObjects[i].Ioa = GetIOA(data, offset + iInfoObjStart + i * iosize);
                        Get_Normal41(data, offset + iInfoObjStart + i * iosize + 3, _iObjects, i, 0);
                        _iObjects[i].Value[1] = data[offset + iInfoObjStart + i * iosize + 5];
                        Get_CP24Time2a(data, offset + iInfoObjStart + i * iosize + 6, _iObjects, i);
                    }
                    return ecErrors.NO_ERRORS;

                case AsduType.M_ME_NB_1://35 – Ответ ТОЛЬКО для ГВ (без метки)
                    // 6 bytes per object: IOA, a signed 16-bit value, a quality byte. No time is
                    // read, so Date keeps IObject's initial value.
                    iosize = 6;
                    if (!FrameFits(offset + iInfoObjStart, _vsq * iosize))
                        return ecErrors.UnknownType;
                    _iObjects = new IObject[_vsq];
                    for (int indx = 0; indx < _vsq; indx++)
                    {
                        _iObjects[indx] = new IObject();
                        _iObjects[indx].Value = new object[2];
                    }

                    for (i = 0; i < _iObjects.Length; i++)
                    {
                        _iObjects[i].Ioa = GetIOA(data, offset + iInfoObjStart + i * iosize);
                        Get_Int16(data, offset + iInfoObjStart + i * iosize + 3, _iObjects, i, 0);
                        _iObjects[i].Value[1] = data[offset + iInfoObjStart + i * iosize + 5];
                    }
                    return ecErrors.NO_ERRORS;

                case AsduType.M_ME_TB_1://35 – Ответ ТОЛЬКО для ГВ; M_ME_NB_1 с меткой времени
                    // The same value and quality layout as M_ME_NB_1, plus a CP24Time2a time,
                    // giving 9 bytes.
                    iosize = 9;
                    if (!FrameFits(offset + iInfoObjStart, _vsq * iosize))
                        return ecErrors.UnknownType;
                    _iObjects = new IObject[_vsq];
                    for (int indx = 0; indx < _iObjects.Length; indx++)
                    {
                        _iObjects[indx] = new IObject();
                        _iObjects[indx].Value = new object[2];
                    }

                    for (i = 0; i < _iObjects.Length; i++)
                    {
                        _iObjects[i].Ioa = GetIOA(data, offset + iInfoObjStart + i * iosize);
                        Get_Int16(data, offset + iInfoObjStart + i * iosize + 3, _iObjects, i, 0);
                        _iObjects[i].Value[1] = data[offset + iInfoObjStart + i * iosize + 5];
                        Get_CP24Time2a(data, offset + iInfoObjStart + i * iosize + 6, _iObjects, i);
                    }
                    return ecErrors.NO_ERRORS;

                case AsduType.M_ME_TF_1://36 – Ответ «Значение измеряемой величины, короткий формат с плавающей запятой соотметкой времени CP56Time2a» (сГВ)
                    // 15 bytes per object: IOA, a 4-byte float, a quality byte, and a CP56Time2a
                    // time.
                    iosize = 15;
                    if (!FrameFits(offset + iInfoObjStart, _vsq * iosize))
                        return ecErrors.UnknownType;
                    _iObjects = new IObject[_vsq];
                    for (int indx = 0; indx < _vsq; indx++)
                    {
                        _iObjects[indx] = new IObject();
                        _iObjects[indx].Value = new object[2];
                    }

                    for (i = 0; i < _iObjects.Length; i++)
                    {
                        _iObjects[i].Ioa = GetIOA(data, offset + iInfoObjStart + i * iosize);
                        Get_ShortFloat(data, offset + iInfoObjStart + i * iosize + 3, _iObjects, i, 0);
                        _iObjects[i].Value[1] = data[offset + iInfoObjStart + i * iosize + 7];
                        Get_CP56Time2a(data, offset + iInfoObjStart + i * iosize + 8, _iObjects, i);
                    }
                    return ecErrors.NO_ERRORS;

                case AsduType.M_ME_NC_1://13 – Ответ ТОЛЬКО для ГВ
                    // 8 bytes per object: IOA, a 4-byte float, a quality byte. No time is read.
                    iosize = 8;
                    if (!FrameFits(offset + iInfoObjStart, _vsq * iosize))
                        return ecErrors.UnknownType;
                    _iObjects = new IObject[_vsq];
                    for (int indx = 0; indx < _vsq; indx++)
                    {
                        _iObjects[indx] = new IObject();
                        _iObjects[indx].Value = new object[2];
                    }

                    for (i = 0; i < _iObjects.Length; i++)
                    {
                        _iObjects[i].Ioa = GetIOA(data, offset + iInfoObjStart + i * iosize);
                        Get_ShortFloat(data, offset + iInfoObjStart + i * iosize + 3, _iObjects, i, 0);
                        _iObjects[i].Value[1] = (byte)data[offset + iInfoObjStart + i * iosize + 7];
                    }
                    return ecErrors.NO_ERRORS;

                case AsduType.M_DP_TB_1://TI:3 двухпозиционная информация с меткой времени
                    // 11 bytes per object: IOA, one state byte, and a CP56Time2a time.
                    iosize = 11;
                    if (!FrameFits(offset + iInfoObjStart, _vsq * iosize))
                        return ecErrors.UnknownType;
                    _iObjects = new IObject[_vsq];
                    for (int indx = 0; indx < _vsq; indx++)
                    {
                        _iObjects[indx] = new IObject();
                        _iObjects[indx].Value = new object[1];
                    }

                    for (i = 0; i < _iObjects.Length; i++)
                    {
                        _iObjects[i].Ioa = GetIOA(data, offset + iInfoObjStart + i * iosize);
                        _iObjects[i].Value[0] = data[offset + iInfoObjStart + i * iosize + 3];
                        Get_CP56Time2a(data, offset + iInfoObjStart + i * iosize + 4, _iObjects, i);
                    }
                    return ecErrors.NO_ERRORS;

                case AsduType.M_SP_TB_1://TI:30 информация об одиночном событии с меткой времени CP56Time2a
                    iosize = 11;
                    if (!FrameFits(offset + iInfoObjStart, _vsq * iosize))
                        return ecErrors.UnknownType;
                    _iObjects = new IObject[_vsq];
                    for (int indx = 0; indx < _vsq; indx++)
                    {
                        _iObjects[indx] = new IObject();
                        _iObjects[indx].Value = new object[1];
                    }

                    for (i = 0; i < _iObjects.Length; i++)
                    {
                        _iObjects[i].Ioa = GetIOA(data, offset + iInfoObjStart + i * iosize);
                        _iObjects[i].Value[0] = data[offset + iInfoObjStart + i * iosize + 3];
                        Get_CP56Time2a(data, offset + iInfoObjStart + i * iosize + 4, _iObjects, i);
                    }
                    return ecErrors.NO_ERRORS;

                case AsduType.M_ME_TE_1://34 – Ответ ТОЛЬКО для ГВ; M_ME_TE_1 Ответ «Значения измеряемых величин,  масштабированное значение с меткой времени СР56Time2a.» (сГВ)
                    // 13 bytes per object: IOA, an unsigned 16-bit value, a quality byte, and a
                    // CP56Time2a time.
                    iosize = 13;
                    if (!FrameFits(offset + iInfoObjStart, _vsq * iosize))
                        return ecErrors.UnknownType;
                    _iObjects = new IObject[_vsq];
                    for (int indx = 0; indx < _vsq; indx++)
                    {
                        _iObjects[indx] = new IObject();
                        _iObjects[indx].Value = new object[2];
                    }

                    for (i = 0; i < _iObjects.Length; i++)
                    {
                        _iObjects[i].Ioa = GetIOA(data, offset + iInfoObjStart + i * iosize);
                        _iObjects[i].Value[0] = BitConverter.ToUInt16(data, offset + iInfoObjStart + i * iosize + 3);
                        _iObjects[i].Value[1] = data[offset + iInfoObjStart + i * iosize + 5];
                        Get_CP56Time2a(data, offset + iInfoObjStart + i * iosize + 6, _iObjects, i);
                    }
                    return ecErrors.NO_ERRORS;

                case AsduType.C_AS_TB_1://178 Параметры и ответ подстанции;  134 Ответ общего опроса;  0  15 параметров «Ответ общего опроса» (сГВ)
                    // 14 bytes per object: IOA, four single bytes (the first is the command that
                    // GetUserClass and GetRequestDate read), and a CP56Time2a time.
                    iosize = 14;
                    if (!FrameFits(offset + iInfoObjStart, _vsq * iosize))
                        return ecErrors.UnknownType;
                    _iObjects = new IObject[_vsq];
                    for (int indx = 0; indx < _vsq; indx++)
                    {
                        _iObjects[indx] = new IObject();
                        _iObjects[indx].Value = new object[4];
                    }

                    for (i = 0; i < _iObjects.Length; i++)
                    {
                        _iObjects[i].Ioa = GetIOA(data, offset + iInfoObjStart + i * iosize);
                        _iObjects[i].Value[0] = data[offset + iInfoObjStart + i * iosize + 3];
                        _iObjects[i].Value[1] = data[offset + iInfoObjStart + i * iosize + 4];
                        _iObjects[i].Value[2] = data[offset + iInfoObjStart + i * iosize + 5];
                        _iObjects[i].Value[3] = data[offset + iInfoObjStart + i * iosize + 6];
                        Get_CP56Time2a(data, offset + iInfoObjStart + i * iosize + 7, _iObjects, i);
                    }
                    return ecErrors.NO_ERRORS;

                case AsduType.M_NU_TB_1://36 – Ответ «Значение измеряемой величины, короткий формат с плавающей запятой с меткой времени CP56Time2a» (сГВ)
                    // 17 bytes per object: IOA, then two CP56Time2a times. The first goes into
                    // Value[0] and the second into Date.
                    iosize = 17;
                    if (!FrameFits(offset + iInfoObjStart, _vsq * iosize))
                        return ecErrors.UnknownType;
                    _iObjects = new IObject[_vsq];
                    for (int indx = 0; indx < _vsq; indx++)
                    {
                        _iObjects[indx] = new IObject();
                        _iObjects[indx].Value = new object[1];
                    }

                    for (i = 0; i < _iObjects.Length; i++)
                    {
                        _iObjects[i].Ioa = GetIOA(data, offset + iInfoObjStart + i * iosize);
                        DateTime dtAps = default(DateTime);
                        Get_CP56Time2a(data, offset + iInfoObjStart + i * iosize + 3, ref dtAps);
                        _iObjects[i].Value[0] = dtAps.AddSeconds(0);
                        Get_CP56Time2a(data, offset + iInfoObjStart + i * iosize + 3 + 7, _iObjects, i);
                    }

                    // When Sync is on, the first object's time in Value[0] is compared with the
                    // local clock. AddRequestSync queues a correction only for a difference of
                    // syncMin seconds or more.
                    if (Sync)
                        AddRequestSync((DateTime)_iObjects[0].Value[0]);

                    return ecErrors.NO_ERRORS;

                case AsduType.C_CS_NA_1://103 –  Ответ синхронизация времени
                    {
                        DateTime newTime = default(DateTime);
                        // The time is read directly after the IOA and handed to SetTime. _iObjects
                        // is not replaced.
                        Get_CP56Time2a(data, offset + iInfoObjStart + IOBJ_ADDR_LEN, ref newTime);

                        try
                        {
                            if (SetTime != null)
                                SetTime(newTime);
                        }
                        catch (Exception e)
                        {
                            Logger.ToLogError("Translate", e);
                            LastException = e;
                        }

                        return ecErrors.NO_ERRORS;
                    }
                case AsduType.C_IC_NA_1://ASDU=100, Ответ на общий опрос
                    // 11-byte stride; only the IOA and one following byte are read. Date is set to
                    // the current time.
                    iosize = 11;
                    if (!FrameFits(offset + iInfoObjStart, _vsq * iosize))
                        return ecErrors.UnknownType;
                    _iObjects = new IObject[_vsq];
                    for (int indx = 0; indx < _vsq; indx++)
                    {
                        _iObjects[indx] = new IObject();
                        _iObjects[indx].Value = new object[1];
                    }

                    for (i = 0; i < _iObjects.Length; i++)
                    {
                        _iObjects[i].Ioa = GetIOA(data, offset + iInfoObjStart + i * iosize);
                        _iObjects[i].Value[0] = data[offset + iInfoObjStart + i * iosize + 3];
                        _iObjects[i].Date = DateTime.Now;
                    }

                    return ecErrors.NO_ERRORS;

                case AsduType.C_DC_NA_1://ASDU=46, Ответ на ТУ
                    // 10-byte stride; only the IOA and the command byte are read. Date is set to
                    // the current time.
                    iosize = 10;
                    if (!FrameFits(offset + iInfoObjStart, _vsq * iosize))
                        return ecErrors.UnknownType;
                    _iObjects = new IObject[_vsq];
                    for (int indx = 0; indx < _vsq; indx++)
                    {
                        _iObjects[indx] = new IObject();
                        _iObjects[indx].Value = new object[1];
                    }

                    for (i = 0; i < _iObjects.Length; i++)
                    {
                        _iObjects[i].Ioa = GetIOA(data, offset + iInfoObjStart + i * iosize);
                        _iObjects[i].Value[0] = data[offset + iInfoObjStart + i * iosize + 3];
                        _iObjects[i].Date = DateTime.Now;
                    }

                    return ecErrors.NO_ERRORS;

                case AsduType.C_SC_NA_1://ASDU=45, Ответ на ТУ
                    // 10-byte stride; only the IOA and the command byte are read. Date is set to
                    // the current time.
                    iosize = 10;
                    if (!FrameFits(offset + iInfoObjStart, _vsq * iosize))
                        return ecErrors.UnknownType;
                    _iObjects = new IObject[_vsq];
                    for (int indx = 0; indx < _vsq; indx++)
                    {
                        _iObjects[indx] = new IObject();
                        _iObjects[indx].Value = new object[1];
                    }

                    for (i = 0; i < _iObjects.Length; i++)
                    {
                        _iObjects[i].Ioa = GetIOA(data, offset + iInfoObjStart + i * iosize);
                        _iObjects[i].Value[0] = data[offset + iInfoObjStart + i * iosize + 3];
                        _iObjects[i].Date = DateTime.Now;
                    }

                    return ecErrors.NO_ERRORS;

                default:
                    // Unlisted types are reported as UnknownType. _asduType and the other header
                    // fields have already been updated at this point.
                    return ecErrors.UnknownType;

                // These two types are accepted without decoding, so _iObjects keeps the previous
                // frame's objects.
                case AsduType.M_BO_NA_1:
                    return ecErrors.NO_ERRORS;

                case AsduType.M_EI_NA_1:
                    return ecErrors.NO_ERRORS;
            }
        }

        private bool FrameFits(int start, int length)
        {
            // Checks that [start, start + length) lies inside localBuff. For example start 6 with
            // length 150 passes, because 156 <= 2024. Negative starts or lengths fail.
            return start >= 0 && length >= 0 && start + length <= localBuff.Length;
        }

        private ecErrors Get_ShortFloat(byte[] data, int offset, IObject[] objects, int objIndx, int valueIndx)
        {
            // Reads 4 bytes in platform byte order and stores them as a boxed float, which
            // GetGRKoef_ToFloat and GetNextValue rely on.
            objects[objIndx].Value[valueIndx] = BitConverter.ToSingle(data, offset);
            return ecErrors.NO_ERRORS;
        }

        private ecErrors Get_Normal41(byte[] data, int offset, IObject[] objects, int objIndx, int valueIndx)
        {
            // A signed 16-bit value divided by 32768 gives a range from -1 up to just under 1. For
            // example -32768 gives -1.0.
            objects[objIndx].Value[valueIndx] = BitConverter.ToInt16(data, offset) / 32768.0f;
            return ecErrors.NO_ERRORS;
        }

        private ecErrors Get_Int32(byte[] data, int offset, IObject[] objects, int objIndx, int valueIndx)
        {
            objects[objIndx].Value[valueIndx] = BitConverter.ToInt32(data, offset);
            return ecErrors.NO_ERRORS;
        }

        private ecErrors Get_Int16(byte[] data, int offset, IObject[] objects, int objIndx, int valueIndx)
        {
            objects[objIndx].Value[valueIndx] = BitConverter.ToInt16(data, offset);
            return ecErrors.NO_ERRORS;
        }

        private ecErrors Set_ShortFloat(byte[] data, int offset, float f)
        {
            // Writes the 4 float bytes in platform byte order at offset.
            BitConverter.GetBytes(f).CopyTo(data, offset);
            return ecErrors.NO_ERRORS;
        }

        private ecErrors Set_ShortFloat(byte[] data, int offset, IObject[] objects, int objIndx, int valueIndx)
        {
            // The Value entry must be a boxed double, because unboxing it as any other type throws
            // InvalidCastException. It is then narrowed to float.
            return Set_ShortFloat(data, offset, (float)(double)objects[objIndx].Value[valueIndx]);
        }

        private ecErrors Set_Int32(byte[] data, int offset, IObject[] objects, int objIndx, int valueIndx)
        {
            // The Value entry must be a boxed double. The cast to int truncates toward zero, e.g.
            // 12.9 becomes 12.
            BitConverter.GetBytes((int)(double)objects[objIndx].Value[valueIndx]).CopyTo(data, offset);
            return ecErrors.NO_ERRORS;
        }

        private ecErrors Get_CP56Time2a(byte[] data, int offset, IObject[] objects, int objIndx)
        {
            // Passes the object's Date field by reference, so the decoded time is written straight
            // into that object.
            return Get_CP56Time2a(data, offset, ref objects[objIndx].Date);
        }

        private ecErrors Get_CP24Time2a(byte[] data, int offset, IObject[] objects, int objIndx)
        {
            return Get_CP24Time2a(data, offset, ref objects[objIndx].Date);
        }

        /// <summary>
        /// Decodes CP56Time2a. Bytes 0-1 hold milliseconds within the minute; for example 15000
        /// (0x98 0x3A) becomes 15 s 0 ms. Byte 2 gives the minute (low 6 bits), byte 3 the hour
        /// (low 5 bits), byte 4 the day (low 5 bits), byte 5 the month (low 4 bits) and byte 6 the
        /// year within the current century (low 7 bits). Out-of-range fields, such as month 0, make
        /// the DateTime constructor throw ArgumentOutOfRangeException.
        /// </summary>
        private ecErrors Get_CP56Time2a(byte[] data, int offset, ref DateTime dt)
        {

            dt = new DateTime(DateTime.Now.Year / 100 * 100 + (data[offset + 6] & 0x7F), (data[offset + 5] & 0xF), (data[offset + 4] & 0x1F), (data[offset + 3] & 0x1F), (data[offset + 2] & 0x3F),
                BitConverter.ToUInt16(data, offset) / 1000, BitConverter.ToUInt16(data, offset) % 1000);

            return ecErrors.NO_ERRORS;
        }

        private ecErrors Get_CP24Time2a(byte[] data, int offset, ref DateTime dt)
        {
            // The first two bytes are milliseconds including seconds, and the low 6 bits of the
            // third byte are the minute. For example, at 10:05 a minute of 50 first gives 10:50.
            // That is in the future, so an hour is added to diff and the result is 09:50 of the
            // same day.
            int ms = data[offset] + data[offset + 1] * 256;
            int min = data[offset + 2] & 0x3f;
            bool IV = (data[offset + 2] & 0x80) == 0x80;

            DateTime now = DateTime.Now;
            TimeSpan diff = new TimeSpan(0);
            if (!IV)
            {
                // CP24Time2a has only milliseconds and the minute of the hour, so the date is
                // rebuilt as the latest moment not after now with that minute and millisecond
                // count. If the invalid bit 0x80 is set, the result is the current time.
                diff = now - new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0, now.Kind).AddMinutes(min).AddMilliseconds(ms);
                if (diff.Ticks < 0)
                    diff += TimeSpan.FromHours(1);
            }

            dt = now - diff;
            return ecErrors.NO_ERRORS;
        }

        /// <summary>
        /// Encodes CP56Time2a. For example 12 s 345 ms becomes 12345, written little-endian as 0x39
        /// 0x30. The year is stored as Year - 2000, and every field is masked to the same widths
        /// Get_CP56Time2a reads, so the day-of-week bits are always zero.
        /// </summary>
        private ecErrors Set_CP56Time2a(byte[] data, int offset, DateTime dt)
        {
            data[offset + 6] = (byte)(dt.Year - 2000);
            data[offset + 6] &= 0x7F;
            data[offset + 5] = (byte)dt.Month;
            data[offset + 5] &= 0x0F;
            data[offset + 4] = (byte)dt.Day;
            data[offset + 4] &= 0x1F;
            data[offset + 3] = (byte)dt.Hour;
            data[offset + 3] &= 0x1F;
            data[offset + 2] = (byte)dt.Minute;
            data[offset + 2] &= 0x3F;
            BitConverter.GetBytes((ushort)((ushort)dt.Second * 1000 + (ushort)dt.Millisecond)).CopyTo(data, offset);
            return ecErrors.NO_ERRORS;
        }

        private ecErrors Set_CP56Time2a(byte[] data, int offset, IObject[] objects, int objIndx)
        {
            return Set_CP56Time2a(data, offset, objects[objIndx].Date);
        }

        /// <summary>
        /// Writes only the date fields. The hour, minute and millisecond bytes are zeroed, so the
        /// encoded time is midnight.
        /// </summary>
        private ecErrors Set_CP56Time2a_OnlyDate(byte[] data, int offset, DateTime dt)
        {
            data[offset + 6] = (byte)(dt.Year - 2000);
            data[offset + 6] &= 0x7F;
            data[offset + 5] = (byte)dt.Month;
            data[offset + 5] &= 0x0F;
            data[offset + 4] = (byte)dt.Day;
            data[offset + 4] &= 0x1F;
            data[offset + 3] = 0;
            data[offset + 2] = 0;
            data[offset + 1] = 0;
            data[offset] = 0;
            return ecErrors.NO_ERRORS;
        }

        /// <summary>
        /// Encodes an ASDU at offset in localBuff and sets asduSize to its total length. The header
        /// gets the type, the cause, a zero originator and the current common address. The object
        /// count goes into the VSQ byte last. Types with no branch keep the default size of 6 and a
        /// count of 0. Several branches index objects[0] without a null check, so those require
        /// objects.
        /// </summary>
        protected virtual ecErrors MakePack(int offset, AsduType at, AsduCause ac, IObject[] objects)
        {
            const int iInfoObjStart = 6;

            byte[] data = localBuff;
            // A type of 0 leaves the type byte already in the buffer unchanged.
            data[offset] = (byte)at != 0 ? (byte)at : data[offset];

            data[offset + 2] = (byte)ac;
            data[offset + 3] = 0;
            data[offset + 4] = _asduAddress[0];
            data[offset + 5] = _asduAddress[1];

            byte cnt = 0;
            asduSize = COMMON_ADDR_LEN + REASON_LEN + IOBJ_ADDR_LEN;

            switch (at)
            {
                case AsduType.P_ME_NA_1://Запрос параметров М
                    cnt = 1;
                    // 12 bytes: header, IOA, the value as a 16-bit little-endian number, and a
                    // zero byte. Value[0] must be a boxed ushort.
                    asduSize = COMMON_ADDR_LEN + REASON_LEN + IOBJ_ADDR_LEN * 3;
                    if (objects != null)
                    {
                        objects[0].Ioa.CopyTo(data, offset + iInfoObjStart);
                        BitConverter.GetBytes((ushort)objects[0].Value[0]).CopyTo(data, offset + iInfoObjStart + IOBJ_ADDR_LEN);
                        data[offset + iInfoObjStart + IOBJ_ADDR_LEN + 2] = 0;
                    }
                    break;

                case AsduType.F_SC_NA_1:
                    cnt = 1;
                    // 12 bytes: header, IOA, the first two characters of the string in Value[0],
                    // and the byte in Value[1].
                    asduSize = COMMON_ADDR_LEN + REASON_LEN + IOBJ_ADDR_LEN * 2 + 3;
                    if (objects != null)
                    {
                        objects[0].Ioa.CopyTo(data, offset + iInfoObjStart);
                        data[offset + iInfoObjStart + IOBJ_ADDR_LEN] = (byte)((string)objects[0].Value[0])[0];
                        data[offset + iInfoObjStart + IOBJ_ADDR_LEN + 1] = (byte)((string)objects[0].Value[0])[1];
                        data[offset + iInfoObjStart + IOBJ_ADDR_LEN + 2] = (byte)objects[0].Value[1];
                    }
                    break;

                case AsduType.F_LS_NA_1:
                    cnt = 1;
                    // 13 bytes: like F_SC_NA_1, with the byte in Value[2] added.
                    asduSize = COMMON_ADDR_LEN + REASON_LEN + IOBJ_ADDR_LEN * 2 + 4;
                    if (objects != null)
                    {
                        objects[0].Ioa.CopyTo(data, offset + iInfoObjStart);
                        data[offset + iInfoObjStart + IOBJ_ADDR_LEN] = (byte)((string)objects[0].Value[0])[0];
                        data[offset + iInfoObjStart + IOBJ_ADDR_LEN + 1] = (byte)((string)objects[0].Value[0])[1];
                        data[offset + iInfoObjStart + IOBJ_ADDR_LEN + 2] = (byte)objects[0].Value[1];
                        data[offset + iInfoObjStart + IOBJ_ADDR_LEN + 3] = (byte)objects[0].Value[2];
                    }
                    break;

                case AsduType.F_SG_NA_1:
                    cnt = 1;
                    if (objects != null)
                    {
                        // The length comes from the segment length byte in Value[2]: 6 header + 3
                        // IOA + 4 fixed bytes + the data length. Without objects, asduSize stays
                        // at the default 6.
                        asduSize = COMMON_ADDR_LEN + REASON_LEN + IOBJ_ADDR_LEN * 2 + 4 + (byte)objects[0].Value[2];
                        objects[0].Ioa.CopyTo(data, offset + iInfoObjStart);
                        data[offset + iInfoObjStart + IOBJ_ADDR_LEN] = (byte)((string)objects[0].Value[0])[0];
                        data[offset + iInfoObjStart + IOBJ_ADDR_LEN + 1] = (byte)((string)objects[0].Value[0])[1];
                        data[offset + iInfoObjStart + IOBJ_ADDR_LEN + 2] = (byte)objects[0].Value[1];
                        data[offset + iInfoObjStart + IOBJ_ADDR_LEN + 3] = (byte)objects[0].Value[2];
                        (objects[0].Value[3] as byte[]).CopyTo(data, offset + iInfoObjStart + IOBJ_ADDR_LEN + 4);
                    }
                    break;

                case AsduType.F_AF_NA_1:
                    cnt = 1;
                    // asduSize is 14. The bytes written after the IOA are two characters and one
                    // byte.
                    asduSize = COMMON_ADDR_LEN + REASON_LEN + IOBJ_ADDR_LEN * 2 + 5;
                    if (objects != null)
                    {
                        objects[0].Ioa.CopyTo(data, offset + iInfoObjStart);
                        data[offset + iInfoObjStart + IOBJ_ADDR_LEN] = (byte)((string)objects[0].Value[0])[0];
                        data[offset + iInfoObjStart + IOBJ_ADDR_LEN + 1] = (byte)((string)objects[0].Value[0])[1];
                        data[offset + iInfoObjStart + IOBJ_ADDR_LEN + 2] = (byte)objects[0].Value[1];
                    }
                    break;

                case AsduType.F_FR_NA_1://ASDU=120
                    cnt = 1;
                    asduSize = COMMON_ADDR_LEN + REASON_LEN + IOBJ_ADDR_LEN * 2 + 5;
                    if (objects != null)
                    {
                        objects[0].Ioa.CopyTo(data, offset + iInfoObjStart);
                        data[offset + iInfoObjStart + IOBJ_ADDR_LEN] = (byte)((string)objects[0].Value[0])[0];
                        data[offset + iInfoObjStart + IOBJ_ADDR_LEN + 1] = (byte)((string)objects[0].Value[0])[1];
                        // Value[1] is written as a 24-bit little-endian number. For example 70000
                        // (0x011170) gives 70 11 01.
                        data[offset + iInfoObjStart + IOBJ_ADDR_LEN + 2] = (byte)((int)objects[0].Value[1] & 0xFF);
                        data[offset + iInfoObjStart + IOBJ_ADDR_LEN + 3] = (byte)(((int)objects[0].Value[1] & 0xFF00) >> 8);
                        data[offset + iInfoObjStart + IOBJ_ADDR_LEN + 4] = (byte)(((int)objects[0].Value[1] & 0xFF0000) >> 16);
                    }
                    break;

                case AsduType.C_AS_TB_1://178 - Параметры и ответ подстанции (Для запроса минуток 20;Для запроса получасовок 13)
                    cnt = 1;
                    // 20 bytes: header, IOA, the command byte from Value[0], three fixed bytes,
                    // and a CP56Time2a time at offset + 13 taken from the request's Date.
                    asduSize = COMMON_ADDR_LEN + REASON_LEN + IOBJ_ADDR_LEN * 3 + 8;
                    if (objects != null)
                    {
                        objects[0].Ioa.CopyTo(data, offset + iInfoObjStart);
                        data[offset + iInfoObjStart + IOBJ_ADDR_LEN] = (byte)objects[0].Value[0];
                        data[offset + iInfoObjStart + IOBJ_ADDR_LEN + 1] = 0x4;
                        data[offset + iInfoObjStart + IOBJ_ADDR_LEN + 2] = 0x64;
                        data[offset + iInfoObjStart + IOBJ_ADDR_LEN + 3] = 0xFA;//когда ставим 0 или 250 то АЗУ бесконечная 
                        Set_CP56Time2a(data, offset + iInfoObjStart + 7, objects, 0);
                    }
                    //Запрос типа 1, дата начала 10.05.2018 день считывания 13 число; Дата конца 10.05.2018, День считывания 13 число;
                    //2А 0B 84 1F 04 64 03 0D 0A 05 12 0D 0A 05 12   AC 4C-
                    //Запрос типа 2, дата начала 10.05.2018, глубина 1 час, Дата конца 10.05.2018, время связи 13:03
                    //2A 0B 84 1F 04 64 03 73 0A 05 12 0D 03 0A 05 12   D4 E6
                    // Дата начала 10.05.2018, день чтения 1 число(10 мая 2018 в 1:00), Дата конца 10.05.2018, 13:04
                    //2A 0B 84 1F 04 64 03 01 0A 05 12 0D 03 0A 05 12   A2 4F
                    //Дата начала       10.05.2018      длительность 1 минута   Дата конца 10.05.2018 13:03
                    //2A 0B 84 1F 04 64 03 81 0A 05 12 0D 03 0A 05 12   D2 4D
                    break;

                case AsduType.M_SP_TB_1://TI:30 информация об одиночном событии с меткой времени CP56Time2a
                    cnt = 1;
                    // 17 bytes: header, IOA, one byte from Value[0], and a CP56Time2a time from
                    // Date.
                    asduSize = COMMON_ADDR_LEN + REASON_LEN + IOBJ_ADDR_LEN * 2 + 1 + 7;
                    if (objects != null)
                    {
                        objects[0].Ioa.CopyTo(data, offset + iInfoObjStart);
                        data[offset + iInfoObjStart + IOBJ_ADDR_LEN] = (byte)objects[0].Value[0];
                        Set_CP56Time2a(data, offset + iInfoObjStart + IOBJ_ADDR_LEN + 1, objects, 0);
                    }
                    break;

                case AsduType.C_CI_NA_1://100 – Общий опрос (Генеральный опрос)
                    cnt = 1;
                    // 10 bytes: header, IOA, and a qualifier byte. The qualifier is written only
                    // when the class is non-zero, so a zero class leaves whatever byte localBuff
                    // already held.
                    asduSize = COMMON_ADDR_LEN + REASON_LEN + IOBJ_ADDR_LEN * 2 + 1;
                    if (objects != null)
                    {
                        objects[0].Ioa.CopyTo(data, offset + iInfoObjStart);
                        if ((byte)(UserClass)objects[0].Value[0] != 0)
                            data[offset + iInfoObjStart + IOBJ_ADDR_LEN] = (byte)(UserClass)objects[0].Value[0];
                    }
                    break;


                //Спецификация МЭК
                case AsduType.C_DC_NA_1://ASDU=46, Команда управления двухпозиционным прибором и объектом
                    cnt = 1;
                    // 10 bytes: header, IOA, and the command byte from Value[0].
                    asduSize = COMMON_ADDR_LEN + REASON_LEN + IOBJ_ADDR_LEN * 2 + 1;
                    if (objects != null)
                    {
                        objects[0].Ioa.CopyTo(data, offset + iInfoObjStart);
                        data[offset + iInfoObjStart + IOBJ_ADDR_LEN] = (byte)objects[0].Value[0];
                    }
                    break;

                case AsduType.C_SC_NA_1:
                    cnt = 1;
                    // 10 bytes: header, IOA, and the command byte from Value[0].
                    asduSize = COMMON_ADDR_LEN + REASON_LEN + IOBJ_ADDR_LEN * 2 + 1;
                    if (objects != null)
                    {
                        objects[0].Ioa.CopyTo(data, offset + iInfoObjStart);
                        data[offset + iInfoObjStart + IOBJ_ADDR_LEN] = (byte)objects[0].Value[0];
                    }
                    break;

                case AsduType.M_IT_TB_1://Запрос счетчика с меткой
                    // One 15-byte element per entry of objects[0].Value, all sharing
                    // objects[0].Ioa. Times step by 30 minutes from objects[0].Date, so element 2
                    // is stamped Date + 60 min. A negative value is replaced in the caller's array
                    // by 0.0 and written with the other quality byte. Values must be boxed
                    // doubles.
                    cnt = (byte)objects[0].Value.Length;
                    asduSize = (COMMON_ADDR_LEN + REASON_LEN + IOBJ_ADDR_LEN) + cnt * 15;
                    DateTime datet = objects[0].Date;
                    for (int i = 0; i < cnt; i++)
                    {
                        objects[0].Ioa.CopyTo(data, offset + iInfoObjStart + i * 15);
                        byte qual = 0x6C;
                        if ((double)objects[0].Value[i] < 0)
                        {
                            objects[0].Value[i] = 0.0d;
                            qual = 0xC9;
                        }

                        Set_Int32(data, offset + iInfoObjStart + IOBJ_ADDR_LEN + i * 15, objects, 0, i);
                        data[offset + iInfoObjStart + IOBJ_ADDR_LEN + VAR_SIZE_LEN + i * 15] = qual;

                        Set_CP56Time2a(data, offset + iInfoObjStart + IOBJ_ADDR_LEN + VAR_SIZE_LEN + 1 + i * 15, datet.AddMinutes(30 * i));
                    }
                    break;

                case AsduType.M_ITT_TC_1://Ответ автосчитывания
                    cnt = 1;
                    // 36 bytes: header, IOA, five 32-bit integers from Value[0..4] (boxed
                    // doubles), and a CP56Time2a time from Date.
                    asduSize = COMMON_ADDR_LEN + REASON_LEN + IOBJ_ADDR_LEN * 2 + VAR_SIZE_LEN * 5 + 7;
                    objects[0].Ioa.CopyTo(data, offset + iInfoObjStart);
                    for (int k = 0; k < 5; k++)
                        Set_Int32(data, offset + iInfoObjStart + IOBJ_ADDR_LEN + k * VAR_SIZE_LEN, objects, 0, k);
                    Set_CP56Time2a(data, offset + iInfoObjStart + IOBJ_ADDR_LEN + VAR_SIZE_LEN * 5, objects, 0);
                    break;

                case AsduType.M_ME_TF_1://Значения с плавающей запятой с меткой времени
                    {
                        // One 15-byte element per object: IOA, float from Value[0] (a boxed
                        // double), quality byte from Value[1], and a CP56Time2a time. The count is
                        // cast to byte, so more than 255 objects wraps.
                        cnt = (byte)objects.Length;
                        asduSize = COMMON_ADDR_LEN + REASON_LEN + IOBJ_ADDR_LEN + cnt * 15;
                        int pos = offset + iInfoObjStart;
                        for (int k = 0; k < cnt; k++)
                        {
                            objects[k].Ioa.CopyTo(data, pos);
                            pos += IOBJ_ADDR_LEN;
                            Set_ShortFloat(data, pos, objects, k, 0);
                            pos += VAR_SIZE_LEN;
                            data[pos++] = (byte)objects[k].Value[1];
                            Set_CP56Time2a(data, pos, objects, k);
                            pos += 7;
                        }
                    }
                    break;

                case AsduType.M_ME_NC_1://Значения с плавающей запятой
                    {
                        // One 8-byte element per object: IOA, float from Value[0], and quality
                        // byte from Value[1]. No time is written.
                        cnt = (byte)objects.Length;
                        asduSize = COMMON_ADDR_LEN + REASON_LEN + IOBJ_ADDR_LEN + cnt * 8;
                        int pos = offset + iInfoObjStart;
                        for (int k = 0; k < cnt; k++)
                        {
                            objects[k].Ioa.CopyTo(data, pos);
                            pos += IOBJ_ADDR_LEN;
                            Set_ShortFloat(data, pos, objects, k, 0);
                            pos += VAR_SIZE_LEN;
                            data[pos++] = (byte)objects[k].Value[1];
                        }
                    }
                    break;

                case AsduType.M_LP_TB_1://Профиль мощности
                    {
                        // Every entry in Value is a sample, and the sample count is written after
                        // the IOA. asduSize = 6 + 12 (IOA, count, max, min) + 3 bytes for each of
                        // par + 2 slots + 7 time bytes. For example par 48 gives 175.
                        byte par = (byte)objects[0].Value.Length;
                        cnt = 1;
                        asduSize = iInfoObjStart + 12 + 3 * (par + 2) + 7;
                        objects[0].Ioa.CopyTo(data, offset + iInfoObjStart);

                        // max is the largest value, and min is the smallest non-negative value, so
                        // missing samples marked negative do not pull the scale down.
                        float min = float.MaxValue;
                        float max = float.MinValue;
                        foreach (object v in objects[0].Value)
                        {
                            if ((double)v > max)
                                max = (float)(double)v;
                            if ((double)v >= 0 && (double)v < min)
                                min = (float)(double)v;
                        }

                        data[offset + iInfoObjStart + IOBJ_ADDR_LEN] = par;
                        Set_ShortFloat(data, offset + iInfoObjStart + VAR_SIZE_LEN, max);
                        Set_ShortFloat(data, offset + iInfoObjStart + VAR_SIZE_LEN * 2, min);
                        float kof = GetGRKoef_ToInt16(max, min);

                        for (int l = 0; l < par; l++)
                        {
                            int pos = offset + iInfoObjStart + VAR_SIZE_LEN * 3 + l * 3;
                            if ((double)objects[0].Value[l] < 0)
                            {
                                BitConverter.GetBytes((ushort)0).CopyTo(data, pos);
                                data[pos + 2] = 0xC9;
                            }
                            else
                            {
                                // Scales into 0..65535 and truncates. For example with min 2 and
                                // max 10, kof is 8191.875, and 6.0 gives 32767.5, which becomes
                                // raw 32767.
                                BitConverter.GetBytes((ushort)(((float)(double)objects[0].Value[l] - min) * kof)).CopyTo(data, pos);
                                data[pos + 2] = 0x6C;
                            }
                        }

                        // Slots 48 and 49 are always filled with a zero raw value and the other
                        // quality byte, whatever par is.
                        for (int l = 48; l < 50; l++)
                        {
                            BitConverter.GetBytes((ushort)0).CopyTo(data, offset + iInfoObjStart + VAR_SIZE_LEN * 3 + l * 3);
                            data[offset + iInfoObjStart + VAR_SIZE_LEN * 3 + 2 + l * 3] = 0xC9;
                        }

                        // The date-only time follows par + 2 sample slots. For par 48 that is slot
                        // 50, matching where Translate reads it when byte 1 is not 0xb3.
                        Set_CP56Time2a_OnlyDate(data, offset + iInfoObjStart + VAR_SIZE_LEN * 3 + 3 * (par + 2), objects[0].Date);
                    }
                    break;

                case AsduType.M_MU_TB_1://Мультиметр
                    cnt = 1;
                    // 64 bytes: header, IOA, twelve floats from Value[0..11] (boxed doubles), and
                    // a CP56Time2a time from Date.
                    asduSize = 64;
                    objects[0].Ioa.CopyTo(data, offset + iInfoObjStart);
                    for (int k = 0; k < 12; k++)
                        Set_ShortFloat(data, offset + iInfoObjStart + IOBJ_ADDR_LEN + k * VAR_SIZE_LEN, objects, 0, k);
                    Set_CP56Time2a(data, offset + iInfoObjStart + IOBJ_ADDR_LEN + VAR_SIZE_LEN * 12, objects[0].Date);
                    break;

                case AsduType.M_LG_TB_1://Журнал событий
                    // 249 bytes: header, IOA, and 30 records of an event code plus time. Each
                    // record's time is copied into objects[0].Date before encoding, so afterwards
                    // Date holds the last record's time. cnt is not set in this branch, so the VSQ
                    // byte is written as 0.
                    asduSize = 249;
                    objects[0].Ioa.CopyTo(data, offset + iInfoObjStart);
                    for (int i = 0; i < 30; i++)
                    {
                        data[offset + iInfoObjStart + IOBJ_ADDR_LEN + i * 8] = (byte)objects[0].Value[i * 2];
                        objects[0].Date = (DateTime)objects[0].Value[i * 2 + 1];
                        Set_CP56Time2a(data, offset + iInfoObjStart + IOBJ_ADDR_LEN + i * 8 + 1, objects, 0);
                    }
                    break;

                case AsduType.M_NU_TB_1://Команда установки времени
                    cnt = 1;
                    // 23 bytes: header, IOA, the time in Value[0], then the time in Date.
                    asduSize = COMMON_ADDR_LEN + REASON_LEN + IOBJ_ADDR_LEN * 2 + 7 + 7;
                    objects[0].Ioa.CopyTo(data, offset + iInfoObjStart);

                    Set_CP56Time2a(data, offset + iInfoObjStart + IOBJ_ADDR_LEN, (DateTime)objects[0].Value[0]);
                    Set_CP56Time2a(data, offset + iInfoObjStart + IOBJ_ADDR_LEN + 7, objects, 0);

                    break;

                case AsduType.C_CS_NA_1://103 –  Синхронизация времени
                    cnt = 1;
                    // 16 bytes: header, IOA, and the current local time at the moment of encoding.
                    // The objects' Date is ignored.
                    asduSize = COMMON_ADDR_LEN + REASON_LEN + IOBJ_ADDR_LEN * 2 + 7;
                    if (objects != null)
                    {
                        objects[0].Ioa.CopyTo(data, offset + iInfoObjStart);
                        Set_CP56Time2a(data, offset + iInfoObjStart + IOBJ_ADDR_LEN, DateTime.Now);
                    }
                    break;

                case AsduType.C_IC_NA_1://ASDU=100, Запрос на общий опрос
                    // Without objects, nothing but the header is written, and cnt stays 0.
                    if (objects != null && objects.Length > 0)
                    {
                        cnt = 1;
                        asduSize = COMMON_ADDR_LEN + REASON_LEN + IOBJ_ADDR_LEN * 2 + 1;
                        objects[0].Ioa.CopyTo(data, offset + iInfoObjStart);
                        if (objects[0].Value != null && objects[0].Value.Length > 0 && objects[0].Value[0] != null)
                            data[offset + iInfoObjStart + IOBJ_ADDR_LEN] = (byte)objects[0].Value[0];
                    }
                    break;

                case AsduType.M_BO_NA_1:
                    break;



            }

            // The VSQ byte gets the element count chosen by the branch.
            data[offset + 1] = cnt;
            return ecErrors.NO_ERRORS;
        }

        /// <summary>
        /// Wraps a queued request as one object and encodes it at offset 0 with cause acAct. Value
        /// is the request's own array, so changes MakePack makes to it, such as zeroed negatives
        /// for M_IT_TB_1, remain in the request.
        /// </summary>
        protected ecErrors MakeDataRequest_Act(RequestObject ro)
        {
            IObject[] io = new IObject[1];
            io[0] = new IObject();
            io[0].Value = ro.Value;
            io[0].Date = ro.Date;
            io[0].Ioa = ro.Ioa;
            return MakePack(0, ro.RequestType, AsduCause.acAct, io);
        }

        /// <summary>
        /// Echoes the last decoded type and objects with cause acActTerm, overwriting localBuff
        /// from offset 0.
        /// </summary>
        protected ecErrors MakeDataRequest_ActTerm()
        {
            return MakePack(0, _asduType, AsduCause.acActTerm, _iObjects);
        }

        /// <summary>
        /// Echoes the last decoded type and objects with cause acActCon, overwriting localBuff from
        /// offset 0.
        /// </summary>
        protected ecErrors MakeDataRequest_ActCon()
        {
            return MakePack(0, _asduType, AsduCause.acActCon, _iObjects);
        }

        /// <summary>
        /// Dispatches by the role given at construction.
        /// </summary>
        public ecErrors Run()
        {
            if (master)
                return RunMaster();
            return RunSlave();
        }

        /// <summary>
        /// Base implementation performs no I/O and reports success.
        /// </summary>
        public virtual ecErrors RunSlave()
        {
            return ecErrors.NO_ERRORS;
        }

        /// <summary>
        /// Base implementation performs no I/O and reports success.
        /// </summary>
        public virtual ecErrors RunMaster()
        {
            return ecErrors.NO_ERRORS;
        }

        /// <summary>
        /// Ends a session on either of two limits. The first is NoDataDuration passing since the
        /// last Translate. The second is the role's TTL in seconds passing since start; for example
        /// a masterTTL of 300 ends a master session five minutes after start. A negative TTL skips
        /// only the second check.
        /// </summary>
        protected ecErrors CheckConnectionTime(DateTime start)
        {
            if (NoDataDuration != null && LastDataTime.Add((TimeSpan)NoDataDuration) < DateTime.Now)
            {
                return ecErrors.ConnectionTimeLimit;
            }

            if (master && masterTTL < 0)
                return ecErrors.NO_ERRORS;
            if (!master && slaveTTL < 0)
                return ecErrors.NO_ERRORS;
            if (DateTime.Now > start.AddSeconds(master ? masterTTL : slaveTTL))
                return ecErrors.ConnectionTimeLimit;
            return ecErrors.NO_ERRORS;
        }

        /// <summary>
        /// Asks GetIoaList for the IOAs to answer a user class, passing the first decoded object's
        /// IoaString. The decimal common address is passed only when AsduList has entries. Any
        /// exception, including a null delegate, is logged and stored, and an empty array is
        /// returned.
        /// </summary>
        protected GetIoaListMethodObject[] IoaListForResponse(UserClass uc)
        {
            try
            {
                string objIoa = null;
                if (_iObjects != null && _iObjects.Length != 0)
                    objIoa = _iObjects[0].IoaString;
                if (detailLog)
                    Message(true,"get ioa list for asdu ["+GetAsdu2()+ "]");
                var arr = GetIoaList(uc, AsduList.Any() ? GetAsdu2() : null, objIoa);

                if (detailLog)
                    Message(true, "ioa list=" + string.Join(",", arr.Select(x => x.ToString())));
               return arr;
            }
            catch (Exception e)
            {
                Logger.ToLogError("IoaListForResponse", e);
                LastException = e;
                return new GetIoaListMethodObject[0];
            }
        }

        /// <summary>
        /// Number of values ProcessFrame asks GetNextValue for in each object. For M_LP_TB_1 it is
        /// the sample count. For M_MU_TB_1 it is 18: the twelve decoded floats plus six derived
        /// values. M_LG_TB_1 gives 30 events, M_ITT_TC_1 gives five counters, and everything else
        /// gives 1.
        /// </summary>
        protected byte GetSubObjCnt()
        {
            if (_asduType == AsduType.M_LP_TB_1)
                return (byte)_iObjects[0].Value[0];
            else if (_asduType == AsduType.M_MU_TB_1)
                return 18;
            else if (_asduType == AsduType.M_LG_TB_1)
                return 30;
            else if (_asduType == AsduType.M_ITT_TC_1)
                return 5;
            return 1;
        }

        /// <summary>
        /// Runs after a session. It closes the connection if IsCloseCon is set, treats
        /// RequestFinished as success, then reports the result, traffic and duration. It also sets
        /// LastSessionDuration from dtStart.
        /// </summary>
        protected void OnRequestEnd(ref ecErrors result, DateTime dtStart)
        {
            if (IsCloseCon)
                Connection.Close();

            if (result == ecErrors.RequestFinished)
                result = ecErrors.NO_ERRORS;

            if (result != ecErrors.NO_ERRORS)
                Message(true, ecLogger.GetErrorMessage(result) + "\r\n" + (LastException == null ? " " : LastException.ToString()));
            else
                Message(true, ARM.Properties.CommonResource.cRequestEnd);
            Message(true, string.Format(ARM.Properties.CommonResource.cTraffic, InTraffic, OutTrafic));
            LastSessionDuration = DateTime.Now - dtStart;
            Message(true, string.Format(ARM.Properties.CommonResource.cDuration, LastSessionDuration));
        }

        /// <summary>
        /// Frames whose cause is acInit, acActCon or acActTerm are skipped. For every other frame,
        /// each decoded object's sub-values go to NextData with the object's IOA, the sub-index,
        /// the user class and the value's time. The first exception stops processing and returns
        /// ProcessDataExcption, so values already delivered stay delivered.
        /// </summary>
        protected  ecErrors ProcessFrame(RequestObject ro)
        {
            if (this._asduCause != AsduCause.acInit && this._asduCause != AsduCause.acActCon && this._asduCause != AsduCause.acActTerm)
            {
                int iAmount = GetIObjectCount();
                for (int j = 0; j < iAmount; j++)
                {
                    byte count = GetSubObjCnt();
                    try
                    {
                        if (NextData != null)
                            for (byte count1 = 0; count1 < count; count1++)
                                NextData(_iObjects[j].IoaString, GetNextValue(j, count1), count1, GetUserClass(_asduType, ro), GetNextDt(j, count1),this);
                    }
                    catch (Exception e)
                    {
                        Logger.ToLogError("ProcessFrame", e);
                        LastException = e;
                        return ecErrors.ProcessDataExcption;
                    }
                }
            }

            return ecErrors.NO_ERRORS;
        }

        /// <summary>
        /// Turns decoded fields into the values reported. M_IT_TB_1 divides the counter by 10000,
        /// e.g. 123456 gives 12.3456, but returns -1 when its quality byte is outside 100..200.
        /// M_ITT_TC_1 divides by 1000. Types not listed return null.
        /// </summary>
        protected object GetNextValue(int indx, byte subIndx)
        {
            if (_asduType == AsduType.M_IT_TB_1)
            {
                if ((byte)_iObjects[indx].Value[1] > 200 || (byte)_iObjects[indx].Value[1] < 100)
                    return -1;
                else
                    return (int)_iObjects[indx].Value[0] / 10000.0f;
            }
            else if (_asduType == AsduType.M_ITT_TC_1)
                return (int)_iObjects[indx].Value[subIndx] / 1000.0f;
            else if (_asduType == AsduType.M_ME_TF_1)
            {
                // Only the float is returned; the quality byte in Value[1] is not checked.
                return _iObjects[indx].Value[0];
            }
            else if (_asduType == AsduType.M_LP_TB_1)
                if ((byte)_iObjects[indx].Value[subIndx * 2 + 4] == 0)//Если на агрегате точка то пишем значение
                    return _iObjects[indx].Value[subIndx * 2 + 3];
                else if ((byte)_iObjects[indx].Value[subIndx * 2 + 4] > 200)//В ином случае (есть знак вопроса) то помечаем -1
                    return -1;
                else
                {
                    // M_LP_TB_1 samples are returned when their quality byte is 0 or lies in
                    // 100..200. Other quality values return -1.
                    if ((byte)_iObjects[indx].Value[subIndx * 2 + 4] < 100)
                    {
                        return -1;
                    }
                    else
                        return _iObjects[indx].Value[subIndx * 2 + 3];
                }
            else if (_asduType == AsduType.M_MU_TB_1)
            {
                // Sub-values 12 to 14 are Value[k] * Value[k+3] * |cos(Value[k+6] degrees)| / 1000
                // for k = 0, 1, 2, returned as double. For example 230 * 10 * cos 60° / 1000 =
                // 1.15. Sub-values 15 to 17 leave out the cosine and are returned as float.
                // Sub-values 0 to 11 return the decoded floats.
                if (subIndx == 12)
                    return ((float)_iObjects[indx].Value[0] * (float)_iObjects[indx].Value[3] * (Math.Abs(Math.Cos(((float)_iObjects[indx].Value[6] * 2 * Math.PI / (float)360.0))))) / 1000;
                else if (subIndx == 13)
                    return ((float)_iObjects[indx].Value[1] * (float)_iObjects[indx].Value[4] * (Math.Abs(Math.Cos(((float)_iObjects[indx].Value[7] * 2 * Math.PI / (float)360.0))))) / 1000;
                else if (subIndx == 14)
                    return ((float)_iObjects[indx].Value[2] * (float)_iObjects[indx].Value[5] * (Math.Abs(Math.Cos(((float)_iObjects[indx].Value[8] * 2 * Math.PI / (float)360.0))))) / 1000;
                else if (subIndx == 15)
                    return ((float)_iObjects[indx].Value[0] * (float)_iObjects[indx].Value[3]) / 1000;
                else if (subIndx == 16)
                    return ((float)_iObjects[indx].Value[1] * (float)_iObjects[indx].Value[4]) / 1000;
                else if (subIndx == 17)
                    return ((float)_iObjects[indx].Value[2] * (float)_iObjects[indx].Value[5]) / 1000;
                else
                    return _iObjects[indx].Value[subIndx];
            }
            else if (_asduType == AsduType.M_LG_TB_1)
            {
                // Even slots hold the event codes.
                return _iObjects[indx].Value[subIndx * 2];
            }

            else if (_asduType == AsduType.M_NU_TB_1)
                return _iObjects[indx].Value[0];
            else
                if (_asduType == AsduType.M_DP_TB_1)
                return _iObjects[indx].Value[0];
            else
                if (_asduType == AsduType.M_SP_TB_1)
                return _iObjects[indx].Value[0];
            else
                if (_asduType == AsduType.M_ME_TE_1)
                return _iObjects[indx].Value[0];
            return null;
        }

        /// <summary>
        /// Gives the time for a reported value. For M_LP_TB_1 it is the date of the object's Date
        /// plus 30 minutes per sample, so sample 3 gets 01:30. For M_LG_TB_1 it is each event's own
        /// time, and for other types it is the object's Date.
        /// </summary>
        protected DateTime GetNextDt(int indx, byte subIndx)
        {
            if (_asduType == AsduType.M_LP_TB_1)
            {
                return _iObjects[indx].Date.Date + new DateTime().AddMinutes(30 * subIndx).TimeOfDay;
            }
            else if (_asduType == AsduType.M_LG_TB_1)
                return (DateTime)_iObjects[indx].Value[subIndx * 2 + 1];

            return _iObjects[indx].Date;
        }

        protected bool TimeToCloseConnection(DateTime dtStart)
        {
            // Only applies when requests are not cycled. Connection.Rtm is in milliseconds, so
            // 60000 allows one minute after dtStart.
            return CylceRequest == false && dtStart.AddMilliseconds(Connection.Rtm) < DateTime.Now;
        }
    }
}
