using Common;

namespace MailServer.Dispatcher
{
    /// <summary>
    /// Each task is run by the dispatcher and reports its outcome as an ETaskResult.
    /// </summary>
    public interface ITask
    {
        /// <summary>
        /// realization of task
        /// </summary>
        /// <param name="isManual">be executed manually from gui</param>
        /// <returns>result of task finish</returns>
        ETaskResult TaskRealization(bool isManual, bool useTransport);

        /// <summary>
        /// Имя задания
        /// </summary>
        string GetTaskName();

        /// <summary>
        /// Простое имя для обратной совместимости
        /// </summary>
        string GetSimpleName();

        /// <summary>
        /// Задает имя для сохранения
        /// </summary>
        /// <param name="name"></param>
        void NewName(string name);
    }
}
