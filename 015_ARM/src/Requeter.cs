/*
 * Declares shared types. They cover a progress callback for mass tasks, task kinds and task states
 * with localized description keys, meter type codes, the ecErrors result codes that connection
 * methods such as Open return, and Solar forecast and cloud sample structs.
 */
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
    /// idDcu and idonDcu are nullable, so a progress report need not carry either value.
    /// </summary>
    public delegate void updateProgressDelegate(cMassTask task, int? idDcu, int? idonDcu, float progres);


    /// <summary>
    /// None uses the standard Description attribute with "---", while the other members carry
    /// LDescription keys.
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
    /// LDescriptionAttribute and LDescription name the same attribute, because C# lets the
    /// Attribute suffix be omitted.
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


    public enum eMeridianMeterType
    {
        UNKNOWN = 0,
        SOE = 104,
        LTE = 105
    }

    /// <summary>
    /// Some codes are a base code times 1000: G15 is 57 × 1000 (GAMA100) and G35 is 55 × 1000
    /// (GAMA300). NIK2104 and NIK2300 take 23000 and 23001 from NIK's 23.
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
    /// Zero means success. Codes 18–19 and 45–99 are unassigned, and MeterTimeDiff stands apart at
    /// 100.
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
        MeterTimeDiff = 100
    }
}

namespace Solar
{
    /// <summary>
    /// One forecast sample: value val at time dt, with is25 held as a byte.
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
