using System;

namespace ARM
{
    /// <summary>
    /// Result codes for exchanges with drivers and meters. Values 18 and 19 are not defined, and
    /// stored or transmitted numbers depend on each value staying fixed.
    /// </summary>
    public enum ecErrors
    {
        NO_ERRORS = 0,                          //ошибок нет
        PacketTooShort = 1,                     //слишком короткий пакет
        BadStartChar = 2,                       //плохой стартовый символ
        BadProtocolConfig = 3,                  // ошибка в конфигурации протокола
        BadStopChar = 4,                        //плохой стоп символ
        BadBufferPointer = 5,                   // плохой указатель на байтовый буфер(внутренняя ошибка)
        BadCheckSum = 6,                        // плохая контрольная сумма
        SizeOutOfRange = 7,                     // размер пакета вне диапазона
        UnknownType = 8,                        // неизвестный тип пакета
        BadLinkAddres = 9,                      // плохой адрес звена данных
        BufferTooShort = 10,                    // буффер очень короткий
        NotSuported = 11,                       // не поддерживается
        BadNetworkStream = 12,                  // плохой сетевой поток
        ReadError = 13,                         // ошибка чтения потока
        MakePackError = 14,                     // ошибка формирования пакета
        WriteError = 15,                        // ошибка записи
        RequestFinished = 16,                   // запрос выполнен
        ProcessDataExcption = 17,               // ошибка обработки данных
        /// <summary>
        /// Numbering jumps from 17 to 20 here.
        /// </summary>
        NoRequests = 20,                        // нет запросов к драйверу
        SyncMaxError = 21,                      // превышен лимит циклов синхронизации
        Exception = 22,                         // исключение
        ConnectionTimeLimit = 23,               // превышен лимит времени работы соединения
        WrongCommonAsduAdress = 24,             // адрес собеседника в ответе не соответствует запрашиваемому
        FileOperationError = 25,                // ошибка при работе с файлом
        NoClient = 26,                          // не задан субъект выполняющий запрос
        CreateConnectionFail = 27,              // не удалось создать соединение с точкой учета
        DataBaseParametrError = 28,             // ошибка параметров подключения к базе данных
        CloseConnectionFail = 29,               // не удалось закрыть соединение с точкой учета
        ParametrError = 30,                     // ошибка в параметрах
        PortNotFound = 31,                      // не удалось открыть указанный порт
        UnknownResult = 32,                     // неизвестный результат
        InitError = 33,                         // ошибка инициализации
        HandShakeError = 34,                    // ошибка установки связи
        DataBaseConnectionError = 35,           // ошибка подключения к базе данных
        PortError = 36,                         // ошибка порта
        DataBaseWriteError = 37,                // ошибка записи в базу данных
        CloseDeviceError = 38,                  // ошибка при закрытии устройства 
        Cancel = 39,                            // прервано пользоватем
        NotFullData = 40,                       // не полные данные
        CreateConnectionFail_Busy = 41,         // точка учета занята. Данные не считаны.
        NoReadData = 42,                        // данные не считаны
        CrcError = 43,                          // ошибка контрольной суммы
    }
}
namespace ARM.Common
{
    /// <summary>
    /// Priority of a script result. None is -1, so it sorts below Low when compared numerically.
    /// </summary>
    public enum ScriptResultPriority
    {
        //Пустое значение.
        None = -1,
        //Низкий приоритет.
        Low = 0,
        //Средний приоритет.
        Middle = 1,
        //Высокий приоритет.
        High = 2
    }
}
