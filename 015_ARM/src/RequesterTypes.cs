using System;
using System.Xml.Serialization;

namespace ARM
{
    /// <summary>
    /// t_ports.idtypeport: the kind of link Connect builds for a port (sp_typeport rows of the same
    /// numbers: 1 Ethernet, 2 RS, 3 Modem, 4 Ethernet server, 5 UDP server, 6 File, 7 UDP).
    /// </summary>
    public enum PortType
    {
        NetWork = 1,
        ComPort = 2,
        LocalModem = 3,
        NetWorkToComPort = 4,
        NetWorkUdpToComPort = 5,
        FilePort = 6,
        NetWorkUdp = 7
    }

    /// <summary>The same numbers as the connection kinds shown for a point (RPoint.ConType).</summary>
    public enum ConnectionTypes
    {
        Ethernet = 1,
        Rs = 2,
        Modem = 3,
        TcpServer = 4,
        UdpServer = 5,
        File = 6,
        Udp = 7
    }

    /// <summary>
    /// remotetasks.isdone: 0 a new task, 1 done, 2 ended with an error, 3 a ping-only request;
    /// the others are the steps of a task the Requester runs.
    /// </summary>
    public enum TaskState
    {
        Created = 0,
        Closed = 1,
        Error = 2,
        Reading = 4,
        Read = 5,
        Set = 6,
        ToExecute = 15
    }

    /// <summary>
    /// The first byte of a USPD packet: the request kinds the Requester sends and the reply kinds
    /// the USPD answers with.
    /// </summary>
    public enum REQUEST_TYPES : byte
    {
        NO_REQUEST = 0,
        TRANSFER_ASK = 1,
        MODIFY_BASE_ASK = 2,
        DATETIME_ASK = 3,
        DATETIME_MODIFY = 4,
        VERSION_ASK = 5,
        DATA_INTERVAL_ASK = 6,
        DATA_INTERVAL_BYID_ASK = 7,
        TRANSFER_BYID_ASK = 8,
        INFO = 101,
        MODIFIED = 102,
        FAIL = 103,
        CRC_ERROR = 104,
        VERSION = 105,
        TIME = 106,
        SET = 107,
        DATA_INTERVAL = 108,
        INTERVALSBYID = 109,
        INFOBYID = 110
    }

    /// <summary>The outcome of one step of a USPD exchange (REQUEST.Send and Translate).</summary>
    public enum REQUEST_STATUS
    {
        REQUEST_END,
        REQUEST_COUNTINUE,
        REQUEST_RETRY,
        REQUEST_FAIL,
        REQUEST_UNKNOWN
    }

    /// <summary>
    /// The command byte of an Astel UDP modem frame (byte 3); INFO frames start "MMT-", whose
    /// fourth byte is 0x2D.
    /// </summary>
    public enum eAstelCommand : byte
    {
        NONE = 0,
        REQREAD = 1,
        DATA = 2,
        SUCCESS = 3,
        REQSYN = 4,
        REPSYN = 5,
        REPNOTREADY = 24,
        INFO = 0x2D,
        REQBAT = 60
    }

    /// <summary>Versions of the GAMA G1M/G3M meters (Gama_M).</summary>
    public enum GamaMVers
    {
        NONE,
        G1M,
        G3M
    }

    /// <summary>The ALPHA meter data classes read first by ABBMeters.</summary>
    public enum ClassesID
    {
        Current = 0,
        DateTime = 9,
        EnergyDayEvent = 11,
        LogUsersEvent = 16
    }

    /// <summary>Tables of t_schetextparam (idtable): what a meter reads and how deep.</summary>
    public enum EXTPARAM_TABLE
    {
        EXTPARAM_TABLE_BILLING = 1,
        EXTPARAM_TABLE_GRPROFIL = 2,
        EXTPARAM_TABLE_JURNAL = 3,
        EXTPARAM_TABLE_MULTIMDATA = 4,
        EXTPARAM_TABLE_OUTJURNAL = 5
    }

    /// <summary>d_quality parameter codes of the concentrator readings (ClientAPI).</summary>
    public enum TYPE_Q_REQ : short
    {
        P_MOMENT = 1, Q_MOMENT = 2, S_MOMENT = 3, K_POWER = 4,
        I_A = 8, I_B = 9, I_C = 10, U_A = 11, U_B = 12, U_C = 13, INDEF = 14,
        U_A_ABS = 15, U_B_ABS = 16, U_C_ABS = 17,
        A_P_MOMENT = 18, A_Q_MOMENT = 19, A_S_MOMENT = 20, A_K_POWER_MOMENT = 21,
        A_U_FIX_PROFILE = 22, A_U_COS_PHI = 23, A_U_SIN_PHI = 24, A_U_COS_PHI_TEMP = 25,
        MOMENT_LIMIT1 = 41, MOMENT_LIMIT2 = 42, MOMENT_LIMIT3 = 43, MOMENT_LIMIT4 = 44, MOMENT_LIMIT5 = 45,
        MOMENT_LIMIT6 = 51, MOMENT_LIMIT7 = 52, MOMENT_LIMIT8 = 53, MOMENT_LIMIT9 = 54, MOMENT_LIMIT10 = 55,
        MOMENT_LIMIT11 = 61, MOMENT_LIMIT12 = 62, MOMENT_LIMIT13 = 63, MOMENT_LIMIT14 = 64, MOMENT_LIMIT15 = 65
    }

    /// <summary>d_quality parameter codes of the heat meters (Multical_66).</summary>
    public enum QualityItems
    {
        tsupin1 = 101, treturn1 = 102, tk1 = 103, tx1 = 104, tsupout = 105, treturn = 106,
        mass8 = 107, volumeflow4 = 108, nasosimeter1 = 109, q5 = 110, q6 = 111, reletest = 112,
        massOneDay = 113, volFlowMaxOneDay = 114, tsupOneDay = 115, treturnOneDay = 116, wktOneDay = 117,
        qsInOneDayCalc = 118, qsInOneDayMaxCalc = 119
    }

    /// <summary>Channel (parameter) numbers of the heat meter values in d_gr (Multical_66).</summary>
    public enum Channels
    {
        Q5 = 4773, Q6 = 4774, Time = 4775, QsInOneDay = 4776, QsInOneDayMax = 4777,
        TsupOneDay = 4778, TreturnOneDay = 4779, WorkHoursOneDay = 4780
    }

    /// <summary>MeterDevice.deviceType of the modem link (DB_NovaSys) and the weather data (DB_Weather).</summary>
    public static class DeviceType
    {
        public const int Modem = 3;
        public const int NON_RESIDENT = 20;
    }

    /// <summary>MeterDevice.deviceType of the concentrators.</summary>
    public static class ArmDeviceType
    {
        public const int ELG_DC24 = 24;
    }

    /// <summary>MeterDevice.deviceType of the fuel importers (DB_Palne).</summary>
    public enum eDevType
    {
        DBFUEL = 30
    }

    /// <summary>Parameter codes of AddToData for the imported powers (DB_Intera).</summary>
    public enum ConstantKeys
    {
        PAp = 1,
        PReact = 3
    }

    /// <summary>Parameter codes of AddToData for the fuel volumes (DB_Palne).</summary>
    public static class Cnst
    {
        public const int PARAM_TotalVolume = 6001;
        public const int PARAM_TotalVolumePSA = 6002;
    }

    /// <summary>One parameter of the KitSL1 parameter list (Data/ListFiles.xml "ParamsKitSL1").</summary>
    [XmlRoot(ElementName = "Param")]
    public class KitSL1XmlParamClass
    {
        [XmlAttribute]
        public int IdParameter;
    }
}
