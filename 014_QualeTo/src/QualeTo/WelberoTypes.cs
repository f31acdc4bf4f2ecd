/*
 * Declares the numeric codes and record shapes for a request/response exchange. RequestType names
 * what is asked for, and ResponseType and ResponseError classify the reply. The remaining enums
 * give codes for meter kinds, access levels, quality parameters, controller commands and
 * modulation settings. Several enums give two or more names to one value, so turning a number back
 * into a name cannot tell those aliases apart. The [Serializable] structs hold week, day, season
 * and special-day schedule records built from byte arrays and small integers. No type here has
 * methods, so every rule lives in the numeric values.
 */
using ICSharpCode.SharpZipLib.Zip;
using System.Xml.XPath;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Collections.Generic;
using System;
using System.Data.SqlTypes;
using System.ComponentModel.Design.Serialization;
using System.Xml.Schema;
using ICSharpCode.SharpZipLib.GZip;
using System.Web.Script.Serialization;
using System.Net.Sockets;
namespace QualeTo
{
    /// <summary>
    /// Every member has an explicit value, and the run has gaps: 6, 7 and 16 are skipped, and
    /// GetDirectOutput (99) and DLMSData (126) sit far above the rest. Reordering lines changes
    /// nothing, but a new member needs a number not yet used.
    /// </summary>
    public enum RequestType
    {
        Unknown = 0,
        Version = 1,
        Autoread = 2,
        Profile = 3,
        Multim = 4,
        Events = 5,
        Login = 8,
        Logout = 9,
        CloseConnection = 10,
        QualityParams = 11,
        Meters = 12,
        Ports = 13,
        MetersExec = 14,
        PortsExec = 15,
        Controllers = 17,
        ControllersExec = 18,
        GetMeterTime = 19,
        GetRelayState = 20,
        SetRelayState = 21,
        GetDCTime = 22,
        SetMeterTime = 23,
        SetDCTime = 24,
        ReadAutoread = 25,
        ReadProfile = 26,
        ReadQualityParams = 27,
        ReadJournal = 28,
        GetMeterUserString = 29,
        SetMeterUserString = 30,
        GetDCParameters = 31,
        SetDCParameters = 32,
        GetControllerParams = 33,
        SetControllerParamsOrCmd = 34,
        GetDcSwVersion = 35,
        GetDcSettings = 36,
        SetDcSettings = 37,
        SetFWUpdateList = 38,
        SetFWUpdateImage = 39,
        StartFWUpdate = 40,
        GetFWUpdateStatus = 41,
        GetBWMeterList = 42,
        SetBlackMeterList = 43,
        SetWhiteMeterList = 44,
        SetDCImage = 45,
        GetDcSerialPorts = 46,
        SetDcSerialPorts = 47,
        GetDcStatus = 48,
        SetBroadcastFWUpdateList = 49,
        ReadMetersTableReq = 50,
        AutoAddingNewMeters = 51,
        InitFWUpdate = 52,
        CompleteFWUpdate = 53,
        DeleteMeterFromModemList = 54,
        LoadMeterTariffs = 55,
        WriteMeterTariffs = 56,
        SendXMLTemplateFile = 57,
        WriteXMLTemplate = 58,
        GetFileFromDCU = 59,
        SetDCImage2 = 60,
        /// <summary>
        /// UpgradeArchive and C_ExecImgDC_36 both equal SetDCImage (45), and UpgradeProject and
        /// C_UploadNoHeadDC both equal SetDCImage2 (60). They compare equal, and Enum.ToString on
        /// 45 or 60 may return any of the aliased names.
        /// </summary>
        UpgradeArchive = SetDCImage,
        UpgradeProject = SetDCImage2,
        C_ExecImgDC_36 = SetDCImage,
        C_UploadNoHeadDC = SetDCImage2,
        AllMetersAutoread = 61,
        Meters2 = 62,
        AllMetersProfiles = 63,
        AllMetersEvents = 64,
        AllMetersQualityParams = 65,
        UpdateDCUConfig = 66,
        RebootDCU = 67,
        DLMSData = 126,
        GetDirectOutput = 99
    }

    /// <summary>
    /// Codes only partly match RequestType by number. Version to Events (1–5), CloseConnection,
    /// QualityParams, Meters, Ports, 99 and DLMSData line up. Controllers, though, is 17 as a
    /// request and 14 here, and Meters2 is 62 versus 37, so casting a request value does not give
    /// its reply type.
    /// </summary>
    public enum ResponseType
    {
        Unknown = 0,
        /// <summary>ReadVersion</summary>
        Version = 1,
        /// <summary>ExecCommand</summary>
        Autoread = 2,
        /// <summary>ExecCommand</summary>
        Profile = 3,
        Multim = 4,
        /// <summary>ExecCommand</summary>
        Events = 5,
        /// <summary>ExecCommand</summary>
        Normal = 6,
        /// <summary>
        /// Success, ack_ok and RequestCompletedSuccessfully are aliases of Normal (6), so a test
        /// against any of them accepts the same reply.
        /// </summary>
        Success = Normal,
        ack_ok = Normal,
        RequestCompletedSuccessfully = Normal,
        /// <summary>ExecCommand</summary>
        MeterTime = 7,
        /// <summary>ExecCommand</summary>
        RelayState = 8,
        CloseConnection = 10,
        QualityParams = 11,
        /// <summary>ExecCommand - офсет базы счетчикоа
        Meters = 12,
        /// <summary>
        /// Meters2 is declared out of order with 37, which falls between the AllMeters* values 36
        /// and 38.
        /// </summary>
        Meters2 = 37,
        /// <summary>ExecCommand</summary>
        Ports = 13,
        /// <summary>ExecCommand - офсет базы контроллеров
        Controllers = 14,
        /// <summary>ExecCommand</summary>
        DCTime = 15,
        /// <summary>ExecCommand</summary>
        MeterUserString = 16,
        /// <summary>ExecCommand</summary>
        DCParameters = 17,
        /// <summary>ExecCommand</summary>
        ControllerParams = 18,
        /// <summary>ExecCommand</summary>
        DcSwVersion = 19,
        /// <summary>ExecCommand</summary>
        DcSettings = 20,
        /// <summary>ExecCommand</summary>
        FWUpdateStarting = 21,
        /// <summary>ExecCommand</summary>
        FWUpdateState = 22,
        /// <summary>ExecCommand</summary>
        FWUpdateEnd = 23,
        /// <summary>ExecCommand</summary>
        FWUpdateError = 24,
        /// <summary>ExecCommand</summary>
        WBMeterList = 25,
        /// <summary>ExecCommand</summary>
        GetMetersTable = 26,
        /// <summary>ExecCommand</summary>
        AutoAddingFromMetersTable = 27,
        /// <summary>ExecCommand</summary>
        MeterTariffs = 28,
        /// <summary>ExecCommand</summary>
        FileFromDCU = 29,
        /// <summary>ExecCommand</summary>
        DcSerialPorts = 30,
        /// <summary>ExecCommand</summary>
        DcStatus = 31,
        /// <summary>ExecCommand</summary>
        XMLTemplateStarting = 32,
        /// <summary>ExecCommand</summary>
        XMLTemplateState = 33,
        /// <summary>ExecCommand</summary>
        XMLTemplateEnd = 34,
        /// <summary>ExecCommand</summary>
        XMLTemplateError = 35,
        /// <summary>ExecCommand</summary>
        AllMetersAutoread = 36,
        /// <summary>ExecCommand</summary>
        AllMetersProfiles = 38,
        /// <summary>ExecCommand</summary>
        AllMetersEvents = 39,
        // <summary>ExecCommand</summary>
        AllMetersQualityParams = 40,
        /// <summary>The AllMeters* answers carry the compact cMeter*List bytes (FromBytes), not BinaryFormatter</summary>
        autoreadFileToDC = AllMetersAutoread,
        profileFileToDC = AllMetersProfiles,
        journalFileToDC = AllMetersEvents,
        multimetrFileToDC = AllMetersQualityParams,
        /// <summary>ExecCommand</summary>
        DirectOutput = 99,
        Login = 100,
        DLMSData = 126,
        /// <summary>
        /// NoAccess and Error take the top byte values 254 and 255, apart from the ordinary answer
        /// codes.
        /// </summary>
        NoAccess = 254,
        Error = 255
    }

    /// <summary>
    /// Codes 0 to 9 cover failures while reading or running a command, and 250 to 255 cover user
    /// identification, version and command failures. None (0) is the only value that means no
    /// error.
    /// </summary>
    public enum ResponseError
    {
        /// <summary>Нет ошибок</summary>
        None = 0,
        WrongInterval = 1,
        /// <summary>Счетчик не найден</summary>
        MeterNotFound = 2,
        /// <summary>Возникло исключение</summary>
        Exception = 3,
        /// <summary>Ошибка чтения по интерфейсу</summary>
        ReadMeterError = 4,
        /// <summary>Ошибка рукопожатия</summary>
        ReadMeterHandshakeError = 5,
        /// <summary>Неизвестная команда</summary>
        ReadMeterUnknownCommand = 6,
        /// <summary>Неверные параметры команды</summary>
        IncorrectCommandParameters = 7,
        // <summary>Порт занят</summary>
        PortIsBusy = 8,
        //Превышен лимит попыток чтения У3 очередника
        ReadMeterPLCLimitReached = 9,

        /// <summary>Ошибка идентификации пользоателя</summary>
        LoginError = 250,
        /// <summary>Не найден пользователь</summary>
        UserNotFound = 251,
        /// <summary>Неверный пароль</summary>
        IncorrectUserPassword = 252,
        UnsupportedVersion = 253,
        /// <summary>Несуществующая команда</summary>
        UnknownCommand = 254,
        /// <summary>Вернулись ошибочные данные</summary>
        Error = 255
    }

    /// <summary>
    /// NoLoad is an alias of None (0), so the two cannot be told apart once stored. OverwriteAll
    /// (4) is the only value beyond Create, Update and Delete.
    /// </summary>
    public enum Operation
    {
        None = 0,
        Create = 1,
        Update = 2,
        Delete = 3,
        NoLoad = None,
        OverwriteAll = 4,
    }

    /// <summary>
    /// Values are character codes widened to int: StrR4TM3_jp is 'R' (82), GAMA100 is '9' (57) and
    /// GAMA300 is '7' (55). Casting a char to this type gives the matching member, and any other
    /// char gives an unnamed value rather than UNKNOWN.
    /// </summary>
    public enum eMeterType : int
    {
        UNKNOWN = 0,
        StrUnknown = UNKNOWN,
        StrR4TM3_jp = 'R',
        GAMA100 = '9',
        GAMA300 = '7'
    }

    /// <summary>Уровни доступа к DC</summary>
    public enum eUserLevel
    {
        /// <summary>
        /// Members take implicit values 0 to 5 in declaration order (None 0, ReadWrite 4,
        /// OldVersion 5), so inserting or reordering a member renumbers the ones after it.
        /// </summary>
        None,
        Public,
        ReadOnly,
        FirmwareUpdate,
        ReadWrite,
        OldVersion
    }

    public enum eQualityParamType : int
    {
        Instant,
        Minimums,
        Averages,
        Maximums,
        /// <summary>
        /// All is 0xFF (255), well outside the 0–3 run of the single kinds.
        /// </summary>
        All = 0xFF
    }

    public enum eControllerType : int
    {
        /// <summary>
        /// 'Y' is stored as its char code, 89.
        /// </summary>
        PLC_Controller = 'Y'
    }

    /// <summary>
    /// After Unknown = 0 the members count up implicitly: WA is 1, VoltagePhaseA is 11 and
    /// AngleUAUC is 18. A member inserted in the middle shifts every later number.
    /// </summary>
    public enum eQualityParam : int
    {
        Unknown = 0,
        WA,
        WB,
        WC,
        VAA,
        VAB,
        VAC,
        Frequency,
        CurrentPhaseA,
        CurrentPhaseB,
        CurrentPhaseC,
        VoltagePhaseA,
        VoltagePhaseB,
        VoltagePhaseC,
        AngleIAUA,
        AngleIBUB,
        AngleICUC,
        AngleUAUB,
        AngleUAUC
    }

    public enum eControllerCommand : int
    {
        PLC_ClearTable = 1,
        PLC_LeaveNetwork = 2,
        /// <summary>
        /// 3 equals PLC_ClearTable | PLC_LeaveNetwork in value, but the enum has no Flags
        /// attribute, so 3 is a name of its own rather than a bit combination.
        /// </summary>
        PLC_ClearTableAndLeaveNetwork = 3,
        ReadMetersTable = 4,
        StartAutoNewMetersAdding = 5,
        ReadWhiteList = 6,
        WriteWhiteList = 7,
        ReadBlackList = 8,
        WriteBlackList = 9,
    }


    /// <summary>
    /// Implicit values: DIFFERENTIAL is 0 and COHERENT is 1.
    /// </summary>
    public enum eModulationScheme
    {
        DIFFERENTIAL,
        COHERENT
    }

    /// <summary>
    /// Implicit values run from ROBUST 0 to D8PSK 3 in declaration order.
    /// </summary>
    public enum eModulationType
    {
        ROBUST,
        DBPSK,
        DQPSK,
        D8PSK
    }


    /// <summary>
    /// [Serializable] lets runtime serializers write every public field. The byte array is a
    /// reference, so copies of the struct share one array, and default(week_profile) leaves
    /// week_profile_name null.
    /// </summary>
    [Serializable]
    public struct week_profile
    {
        public byte[] week_profile_name;
        public byte monday;
        public byte tuesday;
        public byte wednesday;
        public byte thursday;
        public byte friday;
        public byte saturday;
        public byte sunday;
    }

    [Serializable]
    public struct day_profile_action
    {
        public byte[] start_time;
        public byte[] script_logical_name;
        public ushort script_selector;
    }

    [Serializable]
    public struct day_profile
    {
        public byte day_id;
        /// <summary>
        /// day_schedule is a reference. It is null in a default day_profile, and struct copies
        /// share one list, so actions added through one copy show in the other.
        /// </summary>
        public List<day_profile_action> day_schedule;
    }

    [Serializable]
    public struct season
    {
        public byte[] season_profile_name;
        public byte[] season_start;
        public byte[] week_name;
    }

    /// <summary>
    /// As in the other records, the byte arrays are null in a default season and are shared when
    /// the struct is copied.
    /// </summary>
    [Serializable]
    public struct spec_day
    {
        /// <summary>
        /// day_id here is a ushort, while day_profile.day_id is a byte, so comparing the two needs
        /// a widening conversion.
        /// </summary>
        public ushort num;
        public byte[] day_date;
        public ushort day_id;
    }
}
