using System;

namespace MailServer.Dispatcher
{
    /// <summary>
    /// What the mail server's window reads of a queued task (abstractTask implements it).
    /// </summary>
    public interface taskInfo
    {
        string getTaskName();

        DateTime getTaskTime();

        DateTime getTaskCreationTime();

        int getAttemtCount();

        TimeSpan getPeriodicity();

        ulong getTaskUID();

        bool isImmediate();
    }
}
