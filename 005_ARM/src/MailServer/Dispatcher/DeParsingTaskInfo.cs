using System;
using Common;

namespace MailServer.Dispatcher
{
    /// <summary>
    /// Класс содержит информацию, необходимую для отправки файла
    /// </summary>
    public class DeParsingTaskInfo
    {
        public DeParsingTaskInfo()
        {
        }

        /// <summary>
        /// Тип создаваемого Макета
        /// </summary>
        public MaketTypes maketType;

        /// <summary>
        /// Имя файла, который будет отправлен
        /// </summary>
        public string fileName;

        /// <summary>
        /// Имя таски (человекочитаемое, для отображения в окне очереди отправки)
        /// </summary>
        public string taskName;

        /// <summary>
        /// Email адрес (Email задачи или email контактного лица для данной организации или другое что-то =))
        /// </summary>
        public string[] addr;

        /// <summary>
        /// Тема письма (Print to File? Пофиг!)
        /// </summary>
        public string topic;

        /// <summary>
        /// Тип транспорта, с помощью которого будет отправляться файл
        /// </summary>
        public TransportType transportType;

        /// <summary>
        /// Удалить файл после успешной или неуспешной (в зависимости от настроек задачи)
        /// отправки файла
        /// </summary>
        public bool delAfterSend;

        /// <summary>
        /// Время подготовки
        /// </summary>
        public DateTime date;

        /// <summary>
        /// Set when the task is resent on a schedule rather than once.
        /// </summary>
        public bool periodicaly;

        /// <summary>
        /// Время подготовки
        /// </summary>
        public DateTime taskTime;

        /// <summary>
        /// Interval between repeated runs, used together with periodicaly.
        /// </summary>
        public TimeSpan _periodicity;

        /// <summary>
        /// Counts failed send attempts only; a successful send leaves it unchanged.
        /// </summary>
        public int attemptCount; //При неуспешной попытке отправки, увеличиваем на единицу

        /// <summary>
        /// Subject used for the readiness notice, separate from topic which is the subject of the
        /// message carrying the file.
        /// </summary>
        public string simpleName = ARM.Properties.CommonResource.txtMaketSend; //Тема письма в сообщении о готовности

        /// <summary>The task and the transport, read again when a saved task is restored.</summary>
        public int taskId, transportId;
    }
}
