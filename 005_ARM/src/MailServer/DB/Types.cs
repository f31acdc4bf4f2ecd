using System;
using MailServer.DB;

namespace MailServer.DB
{
    #region .mail.ru
    /// <summary>
    /// Направление передачи данных - отправка/получение
    /// </summary>
    public enum TransferDirections
    {
        /// <summary>
        /// Signed values let a direction act as a sign; do not renumber.
        /// </summary>
        SENDING = -1,
        RECEIVING = 1
    }

    /// <summary>
    /// Типы объектов влияющих на направление пртоков учета
    /// </summary>
    public struct DirectionMask
    {
        public int DrAPlus;
        public int DrAMinus;
        public int DrRPlus;
        public int DrRMinus;
    }

    /// <summary>
    /// Тактиры сбора данных по 4 квадрантам.
    /// Используеся в R-квадрантах (сбор данных в зависимости от типа активного канала А).
    /// </summary>
    public struct SQuadrant
    {
        public int ROne;
        public int RTwo;
        public int RThree;
        public int RFour;
    }
    #endregion .mail.ru


    /// <summary>
    /// Config from File
    /// </summary>
    public enum ConfigRemoteCmd
    {
        /// <summary>
        /// послать задание IDTask
        /// </summary>
        TaskReqByIDTask,
        /// <summary>
        /// послать задание IDTransport
        /// </summary>
        TaskReqByIDTransport,
        /// <summary>
        /// Команда автостарта
        /// </summary>
        AutoStart,
        /// <summary>
        /// Команда Остановки
        /// </summary>
        AutoStop,
        /// <summary>
        /// Прислать Статус 
        /// </summary>
        MailerStatusReq,

        UPPDManualDataAsking,

        UPPDManualDataSending,

        ReadyMaketDataAsking,

        ReadyMaketDataSending,

        SendAlarmMail,
        
        None = 99
    }

    public struct STransportPeriodity
    {
        public int idtransport;
        public TransferDirections direction;
        public int periodity;
        public int week_schedule;
        public int retry_number;
        public string ConnectionPeriodStart;
        public string ConnectionPeriodFinish;
        public bool continuously;
    }

    #region rapair

    /// <summary>
    /// Тип транспорта сервера данных
    /// </summary>
    public enum TransportType
    {
        /// <summary>
        /// Stored as integers; NotDeiined takes the next value, 4.
        /// </summary>
        ByEmail = 0,
        ByUPPD = 1,
        ByFTP = 2,
        ByFile = 3,
        NotDeiined
    }

    public enum FTPType
    {
        Unix = 0,
        Windows = 1
    }

    public enum ETaskResult
    {
        /// <summary>
        /// Values follow order from 0; reordering changes stored or compared results.
        /// </summary>
        TarnsportError = 0,
        DataError,
        AllOk,
        DataNotArrived
    }

    public enum UPPDManualStep
    {
        NONE = 0,
        UPPD_DATA_ASKING = 1,
        UPPD_DATA_SENDING = 2,
        READY_MAKET_ASKING = 3,
        READY_MAKET_SENDING = 4
    }

    /// <summary>
    /// Описание задание на прием отправку данных
    /// </summary>
    public struct MailTaskRecord
    {
        public int IDSession;
        public int IDTask;
        public int IDMaket;
        public int IDTransport;

        public String TaskName;
        public TransferDirections Direct;

        public String FileMask;
        public DateTime ReportTime;
        public Boolean IsActive;

        public String date_mask;
        public String number_mask;
        /// <summary>
        /// Kept as a char, so only a single-character separator is possible.
        /// </summary>
        public Char decimal_separator;
        public String zero_value;
        public String null_value;
        public Boolean final_colon;
        public Boolean final_cr;
        public String objectid;
        public Boolean useKoef;
        public EnergyUnits energyUnit;
        public Boolean revertDr;
        public Boolean useLoss;
        public Boolean LossOnly;
        public ERoundType roundtype;
        public int roundplace;
        public DirectionMask DrMask;
        public SQuadrant Quadrant;
        public Boolean sendFullDataOnly;
        public Boolean without4950HH;
        
        public Boolean isManual;

        public String email_addres_list;
        public String email_subject;
        public String email_inbodytext;

        public UPPDManualStep UPPD_ManualStep;

        public Boolean RawIDasGroupID;
        public Boolean autoCompensation;
    }

    /// <summary>
    /// Коды принадлежности мейкета, определяющие его в списке на клиенте
    /// </summary>
    public enum MaketTypeClasse
    {
        /// <summary>
        /// 3xxxx
        /// </summary>
        Templated = 4,
    }

    /// <summary>
    /// Объект опроса
    /// </summary>
    public struct Objects
    {
        public string Name;
        public int id;
        public string Fider;
    }

    /// <summary>
    /// Значение с кодом результата
    /// </summary>
    public struct Sval
    {
        public double val;
        public double real_val;
        public int rcode;
        public bool DataPresent;
    }

    /// <summary>
    /// Единица энергии в Config.ini
    /// </summary>
    public enum EnergyUnits
    {
        /// <summary>
        /// кВт.*ч
        /// </summary>
        kWt,

        /// <summary>
        /// МВт.*ч
        /// </summary>
        MWt
    }

    public enum eMaketReturnCode
    {
        /// <summary>
        /// данные получены в полном объеме
        /// </summary>
        DataOk = 0,

        /// <summary>
        /// данные получены частично (
        /// </summary>
        DataNotFull = 1,

        /// <summary>
        /// данные отсутствуют
        /// </summary>
        DataAbsent = 2,

        /// <summary>
        /// данные неверны
        /// </summary>
        DataError = 3,

        /// <summary>
        /// мейкет не подлежит отправке (не является обязательным в данный интервал данных)
        /// </summary>
        DontSend = 4
    }

    /// <summary>
    /// Маки кодов отказов при неверныхмых данных
    /// </summary>
    public enum RCodes
    {
        /// <summary>
        /// Both members equal 100, so the two names cannot be told apart at runtime and ToString
        /// may print either.
        /// </summary>
        WrongEmptyDataFider = 100,
        WrongEmptyDataGroup = 100
    }

    public enum ERoundType
    {
        //без округления
        NOTHING = 0,
        //округление до целых (по правилам математики)
        MATH = 1,
        //округление вниз (aka floor) усечением дробной части
        TRUNC = 2,
        //округление токов до значимых целых и напряжения до двух цифр после запрятой
        TAILED_TRUNC = 3,
        //округление токов до значимых целых и напряжения до двух цифр после запрятой
        TAILED_MATH = 4,
        //округление токов до значимых целых и напряжения до двух цифр после запрятой - для 83х страниц
        TAILED_MATH_TRANSIT = 5,
        //округление токов до значимых целых и напряжения до двух цифр после запрятой - для 83х страниц
        INVERTED_TMT = 6,
        //округление токов до значимых целых и напряжения до двух цифр после запрятой - только для мейкета 30900
        TAILED_MT_DAY = 7
    }

    /// <summary>
    /// Структура описывает упрощенный реквизиты счетчика
    /// </summary>
    public struct fiders_info
    {
        /// <summary>
        /// строка объекта
        /// </summary>
        public String FiderObject;

        /// <summary>
        /// идентификатор  фидера
        /// </summary>
        public Int32 FiderCode;

        /// <summary>
        /// кодовое имя фидера в мейкете
        /// </summary>
        public String FiderCodeInMaket;

        /// <summary>
        /// имя фидера
        /// </summary>
        public String FiderName;

        /// <summary>
        /// направление измерения фидера
        /// </summary>
        public String Direction;

        /// <summary>
        /// флаг объекта учета - тока для указателей
        /// </summary>
        public Boolean IsCalcData;

        /// <summary>
        /// путь фидера
        /// </summary>
        public String FiderPath;

        /// <summary>
        /// серийный номер устройства
        /// </summary>
        public String SerialNumber;

        /// <summary>
        /// сортеровочный номер счетчика
        /// </summary>
        public String SortNum;
    }

    #endregion
}

namespace MailServer.Parser
{
    /// <summary>
    /// Типы мейкетов, реализованных в программе 
    /// </summary>
    public enum MaketTypes
    {

        /// <summary>
        /// Принадлежность мейкета Балансу ПАЙМ
        /// </summary>
        Maket_30817 = 30817,

        /// <summary>
        /// Принадлежность мейкета Балансу ПАРМ
        /// </summary>
        Maket_30917 = 30917,

        /// <summary>
        /// 30818
        /// </summary>
        Maket_30818 = 30818,

        /// <summary>
        /// мейкет 4024
        /// </summary>
        Maket_4024 = 4024,

        /// <summary>
        /// мейкет 30900
        /// </summary>
        Maket_30900 = 30900,

        /// <summary>
        /// Удобный баланс
        /// </summary>
        Paradox = 1,

        /// <summary>
        /// 30917
        /// </summary>
        Maket_30917T = 2,

        /// <summary>
        /// 30918
        /// </summary>
        Maket_30818T = 3,

        /// <summary>
        /// 30818
        /// </summary>
        Maket_30818Z = 4,

        /// <summary>
        /// DES
        /// </summary>
        Maket_DES = 5,

        /// <summary>
        /// Баланс в формате XML
        /// </summary>
        Maket_XML = 6,

        /// <summary>
        /// Баланс в формате Excel
        /// </summary>
        Maket_Excel = 7,

        /// <summary>
        /// Баланс
        /// </summary>
        Maket_EvreVik = 8,

        /// <summary>
        /// Баланс ПАИМ без скользящей 30-31
        /// </summary>
        Maket_30817P = 9,

        /// <summary>
        /// Баланс УППД
        /// </summary>
        Maket_UPPD = 10,


        /// <summary>
        /// Письмо-отчет о результатах отправки
        /// </summary>
        Maket_Sending = 11
    }
}
