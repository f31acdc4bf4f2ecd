namespace Common
{
    /// <summary>
    /// Commands sent to a remote program. The members count from 0, and None is fixed far away at
    /// 99.
    /// </summary>
    public enum ConfigRemoteCmd { 
        /// <summary>
        /// Запустить requester на чтение по задаче по IDTask.
        /// </summary>
        TaskReqByIDTask = 0, 
        /// <summary>
        /// Запустить requester на чтение по перечисленным транспортам.
        /// </summary>
        TaskReqByIDTransport, 
        /// <summary>
        /// Запустить программу в авторежиме
        /// </summary>
        AutoStart, 
        /// <summary>
        /// Остановить программу в авторежиме
        /// </summary>
        AutoStop, 
        /// <summary>
        /// Запросить информацию о почтовой программе
        /// </summary>
        MailerStatusReq,
        /// <summary>
        /// Запросить UPPD
        /// </summary>
        UPPDManualDataAsking,
        /// <summary>
        /// Передать UPPD
        /// </summary>
        UPPDManualDataSending,
        /// <summary>
        /// Запросить готовность макета
        /// </summary>
        ReadyMaketDataAsking,
        /// <summary>
        /// Передать готовность макета
        /// </summary>
        ReadyMaketDataSending,
        /// <summary>
        /// Послать тестовое уведомление по email
        /// </summary>
        SendAlarmMail,
        /// <summary>
        /// Kept at 99, outside the sequential range, so adding a command does not collide with it.
        /// </summary>
        None = 99
    }
}
