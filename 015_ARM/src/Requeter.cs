using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ICSharpCode.SharpZipLib.Zip;
using Npgsql;



using Protocols2;
using Protocols2.IEC10x;
using Protocols2.IEC10x.IEC101;
using Protocols2.IEC10x.IEC104;


using Common;

using RocketInit;


using System.Collections.Concurrent;
using System.Security.Policy;


namespace ARM
{
    /// <summary>
    /// The DCU ids are nullable so that progress can be reported for a whole task as well as for a
    /// single device; progres is a float fraction.
    /// </summary>
    public delegate void updateProgressDelegate(cMassTask task, int? idDcu, int? idonDcu, float progres);


    /// <summary>
    /// The values are the task kinds stored with each task, so renumbering would misread tasks that
    /// are already saved.
    /// </summary>
    public enum eTaskType
    {
        [System.ComponentModel.Description("---")]
        None = 0,
        [LDescription("eGetRelay")]
        GetRelay = 1,
        [LDescription("eSetRelay")]
        SetRelay = 2,
        [LDescription("eGetThreshold")]
        GetThreshold = 3,
        [LDescription("eSetThreshold")]
        SetThreshold = 4
    }

    /// <summary>
    /// States follow a task's lifecycle in ascending order, from New through Confirmed and
    /// InProcess to one of the two final states.
    /// </summary>
    public enum eTaskState
    {
        [System.ComponentModel.Description("---")]
        None = 0,
        [LDescription("eTaskState1")]
        New = 1,
        [LDescription("eTaskState2")]
        Confirmed = 2,
        [LDescription("eTaskState3")]
        InProcess = 3,
        [LDescriptionAttribute("eTaskState4")]
        DoneWithError = 4,
        [LDescriptionAttribute("eTaskState5")]
        Done = 5
    }


    /// <summary>
    /// The values are device type codes from the meters, not indexes, so they have gaps.
    /// </summary>
    public enum eMeridianMeterType
    {
        UNKNOWN = 0,
        SOE = 104,
        LTE = 105
    }

    /// <summary>
    /// The larger values appear to be a base code multiplied by 1000 or extended with extra digits
    /// (G15 = 57000 from GAMA100 = 57, G35 = 55000 from GAMA300 = 55), which keeps the variants
    /// apart while the base stays recognisable.
    /// </summary>
    public enum eMeterType2
    {
        UNKNOWN = 0,
        GAMA100 = 57,
        GAMA300 = 55,
        G1M = 106,
        G3M = 107,
        G15 = 57000,
        G35 = 55000,
        NIK = 23,
        NIK2104 = 23000,
        NIK2300 = 23001,
    }

    /// <summary>
    /// NO_ERRORS is 0, so a zero result means success; numbering skips 18, 19 and 41 to 99, and
    /// MeterTimeDiff stands apart at 100.
    /// </summary>
    public enum ecErrors
    {
        NO_ERRORS = 0,
        PacketTooShort = 1,
        BadStartChar = 2,
        BadProtocolConfig = 3,
        BadStopChar = 4,
        BadBufferPointer = 5,
        BadCheckSum = 6,
        SizeOutOfRange = 7,
        UnknownType = 8,
        BadLinkAddres = 9,
        BufferTooShort = 10,
        NotSuported = 11,
        BadNetworkStream = 12,
        ReadError = 13,
        MakePackError = 14,
        WriteError = 15,
        RequestFinished = 16,
        ProcessDataExcption = 17,
        NoRequests = 20,
        SyncMaxError = 21,
        Exception = 22,
        ConnectionTimeLimit = 23,
        WrongCommonAsduAdress = 24,
        FileOperationError = 25,
        NoClient = 26,
        CreateConnectionFail = 27,
        DataBaseParametrError = 28,
        CloseConnectionFail = 29,
        ParametrError = 30,
        PortNotFound = 31,
        UnknownResult = 32,
        InitError = 33,
        HandShakeError = 34,
        DataBaseConnectionError = 35,
        PortError = 36,
        DataBaseWriteError = 37,
        CloseDeviceError = 38,
        Cancel = 39,
        NotFullData = 40,
        CreateConnectionFail_Busy = 41,
        NoReadData = 42,
        CrcError = 43,
        NoMetersFound = 44,
        /// <summary>
        /// Kept far from the other codes, it may be a separate class of result rather than a link
        /// or protocol failure.
        /// </summary>
        MeterTimeDiff = 100
    }
}

namespace Protocols2
{
    /// <summary>
    /// The params array is used with message as a format string, and addTimeToMessage chooses
    /// whether a timestamp is prefixed.
    /// </summary>
    public delegate void MessageShowMethod(bool addTimeToMessage, string message, params object[] args);

    /// <summary>
    /// Функция обладает тем же протипом, чтов ней ? что и метод the_protocol.NextData(...)
    /// В тело функции вставляется обработка принятых  от устройства данных
    /// </summary>
    /// <param name="ioa"></param>
    /// <param name="value"></param>
    /// <param name="valueIndex"></param>
    /// <param name="uc"></param>
    /// <param name="dt"></param>
    /// <param name="dataUnit"></param>
    /// <returns></returns>
    public delegate bool NextDataMethod(string ioa, object value, int valueIndex, UserClass uc,  
                                        DateTime dt, ASDU dataUnit);

    /// <summary>
    /// Функция вызывается из thr_P101_104 при непосретственном запуске протокола,
    /// пред тем как производится Next_Data
    /// Назначение функции сформировать выходной список запросов данных соответствующих устройству с которым идет опрос
    /// </summary>
    /// <param name="uc"></param>
    /// <param name="asdu"></param>
    /// <param name="requestIoa"></param>
    /// <param name="logger"></param>
    /// <returns></returns>
    public delegate GetIoaListMethodObject[] GetIoaListMethod(UserClass uc, string asdu, string requestIoa, ARM.ecLogger logger = null);

    /// <summary>
    /// The manual flag lets a caller tell a user-started request apart from a scheduled one when
    /// building the list.
    /// </summary>
    public delegate List<GetIoaListMethodObject> GetNextDataMethodV2(string asdu, bool manual);

    /// <summary>
    /// dt is passed by ref so the callee can replace the array with one timestamp per returned row
    /// of values.
    /// </summary>
    public delegate object[][] GetNextDataMethod(string asdu, GetIoaListMethodObject ioa, UserClass uc, ref DateTime[] dt);

    public delegate bool SetTimeMethod(DateTime dt);
}

namespace Protocols2.IEC10x
{
    /// <summary>
    /// The backing type is byte because the type identifier is a single octet in the frame; values
    /// above 127 are private-range types outside the standard set.
    /// </summary>
    public enum AsduType : byte
    {
        NONE = 0,
        C_CI_NA_1 = 101,

        C_CS_NA_1 = 103,

        C_AS_TB_1 = 160,
        C_EV_NA_1 = 161,

        C_IC_NA_1 = 100,

        M_BO_NA_1 = 7,

        M_ME_TA_1 = 10,
        M_ME_NB_1 = 11,
        M_ME_TB_1 = 12,
        M_ME_NC_1 = 13,
        M_ME_TF_1 = 36,

        M_IT_TB_1 = 37,
        M_LP_TB_1 = 136,
        M_MU_TB_1 = 137,
        M_LG_TB_1 = 144,
        M_NU_TB_1 = 139,

        M_ITT_TC_1 = 141,

        M_SP_TB_1 = 30,

        F_FR_NA_1 = 120,
        F_SR_NA_1 = 121,
        F_SC_NA_1 = 122,
        F_LS_NA_1 = 123,
        F_AF_NA_1 = 124,
        F_SG_NA_1 = 125,
        F_DR_TA_1 = 126,

        P_ME_NA_1 = 110,
        M_DP_TB_1 = 31,
        M_ME_TE_1 = 35,

        C_SC_NA_1 = 45,
        C_DC_NA_1 = 46,
        M_EI_NA_1 = 70
    }

    /// <summary>
    /// These command codes sit in their own byte range, starting at 11, and are placed in requests
    /// to select which data set a meter returns.
    /// </summary>
    public enum AsduCmd : byte
    {
        GET_ID = 11,
        GET_TIME = 12,
        GET_LP = 13,
        GETE_3MI = 14,
        GETE_30MI = 15,

        GETE_1D = 16,
        GETE_1MO = 17,
        GETE_1D_TZ = 18,
        GETE_1MO_TZ = 19,

        GET_CPOW = 20,

        GET_3MPOW = 21,
        GET_30MPOW = 22,
        GET_CMV = 23,

        GET_1DMV = 24,
        GET_1MOMV = 25,
        GET_CMV_TZ = 26,

        GET_1DMV_TZ = 27,
        GET_1MOMV_TZ = 28,

        GET_EVLOG = 30,
        GET_TZS = 31,
        GET_MULT = 32,
        GET_LPMV = 33
    }

    /// <summary>
    /// Cause of transmission codes; acReqResp = 20 and ecWrongAsdu = 14 must match the values the
    /// peers send, so they are not renumbered.
    /// </summary>
    public enum AsduCause : int
    {
        acPerCyc = 1,
        acBack = 2,
        acSpont = 3,
        acInit = 4,
        acReq = 5,
        acAct = 6,
        acActCon = 7,
        acDeact = 8,
        acDeactCon = 9,
        acActTerm = 10,
        acRetRem = 11,
        acRetLoc = 12,
        acFile = 13,
        ecWrongAsdu = 14,
        acReqResp = 20,
        Retern20 = 20
    }

    public enum UserClass : byte
    {
        None = 0,
        UserClass0 = 0,
        UserClass1 = 1,
        UserClass2 = 2,
        UserClass3 = 3,
        /// <summary>
        /// The value 67 does not follow the sequence, so this member is matched by its value and
        /// not by its position.
        /// </summary>
        UserClass3_ = 67,
        UserClass4 = 4,
        UserClass5 = 5,
        UserClass6 = 6,
        UserClass7 = 7,
        UserClass8 = 8,
        UserClass9 = 9,

        UserClass100 = 100,
        UserClass101 = 101,
        UserClass102 = 102,
        UserClass103 = 103,
        UserClass104 = 104,
        /// <summary>
        /// The names and values differ by one here (UserClass106 is 105, UserClass107 is 106), so
        /// code must use the member and not its number as it is written in the name.
        /// </summary>
        UserClass106 = 105,
        UserClass107 = 106
    }

    /// <summary>
    /// Unknown is -1 so that it can never be confused with Default (0) or any valid type.
    /// </summary>
    public enum RequestType : int
    {
        Unknown = -1,
        Default = 0,
        FileTransfer = 1,
        ParamLoad = 2,
        TestNetwork = 3
    }
}

namespace Solar
{
    /// <summary>
    /// One forecast value at time dt; is25 is a byte flag attached to each point.
    /// </summary>
    public struct ForecastData
    {
        public DateTime dt;
        public double val;
        public byte is25;
    }

    public struct CloudsData
    {
        public DateTime dt;
        public double clouds;
        public double vis;
    }
}
