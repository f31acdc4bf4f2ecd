using System;

namespace Common
{
    /// <summary>
    /// Тип задачи
    /// </summary>
    public enum TaskType : short
    {
        /// <summary>
        /// Вывод данных на почту или сторонний источник
        /// </summary>
        Mailer = 1,
        /// <summary>
        /// Запрос программы на считывание данных
        /// </summary>
        Requester = 2,
        /// <summary>Layouts built or received by the mail server (the same as Mailer).</summary>
        MAKET = Mailer,
        /// <summary>Requests a user queued for the mail server (ms_remoterequest).</summary>
        RemoteRequest = 3
    }
    /// <summary>
    /// Bit flags combined into one integer. Each flag is a distinct power of two, so 1 | 8 = 9
    /// means an active task that uses the coefficient.
    /// </summary>
    [Flags]
    public enum TaskCombineMasks
    {
        IsActive = 1,
        FinalColon = 2,
        FinalCR = 4,
        UseKoef = 8,
        RevertDr = 16,
        UseLoss = 32,
        SendFullDataOnly = 64,
        /// <summary>
        /// Leaves out half-hours 49 and 50.
        /// </summary>
        Without4950HalfHour = 128,
        LossOnly = 256,
        RawIdAsGroupId = 512,
        AutoCompensation = 1024,
        IsForecast = 2048
    }
    /// <summary>
    /// TransportError is 0, so a default value reads as a transport error.
    /// </summary>
    public enum ETaskResult
    {
        TransportError = 0, // ошибки транспорта 
        DataError = 1, // ошибка чтения данных (но при этом транспорт работал нормально)
        AllOk = 2, // все прочиталось
        DataNotArrived = 3 // ошибки транспорта или не полностью прочитанные данные
    }
    /// <summary>
    /// Transport schedule settings for a task.
    /// </summary>
    public struct STransportPeriodity
    {
        public int TransportId, Periodity, WeekSchedule, RetryNumber;
        public TransferDirections Direction;
        public string IntervalStart, IntervalFinish;
        public Boolean Continuously;
        public Boolean SendToFirstSuccess;
    }
}
