using System;
using System.IO;
using System.Threading;
using Common;
using MailServer.Dispatcher;
using Xunit;

namespace MailServer.Tests
{
    /// <summary>The queue's retries and periodic tasks, the tasks it keeps at stop, and the transports' schedules.</summary>
    public class DispatcherTests
    {
        private class CountingTask : ITask
        {
            public int Runs;
            public int Failures;

            public ETaskResult TaskRealization(bool isManual, bool useTransport)
            {
                Runs++;
                if (Runs <= Failures)
                    throw new Exception("failed");
                return ETaskResult.AllOk;
            }

            public string GetTaskName() => "counting";
            public string GetSimpleName() => "counting";
            public void NewName(string name) { }
        }

        private static void Wait(Func<bool> done)
        {
            for (int i = 0; i < 100 && !done(); i++)
                Thread.Sleep(50);
        }

        [Fact]
        public void Retries_ThenTheTaskIsTerminated()
        {
            var dispatcher = new TaskDispatcher();
            ARM.Program.dispatcher = dispatcher;
            var work = new CountingTask { Failures = 10 };
            var task = new abstractTask(work, 2, DateTime.MinValue, false, true);
            dispatcher.addTask(task);
            dispatcher.RunDueTasks();
            Wait(() => dispatcher.TerminatedTasks.Length > 0);
            Assert.Equal(3, work.Runs);
            Assert.Same(task, dispatcher.TerminatedTasks[0]);
        }

        [Fact]
        public void Retry_SucceedsOnTheNextAttempt()
        {
            var dispatcher = new TaskDispatcher();
            var work = new CountingTask { Failures = 1 };
            dispatcher.addTask(new abstractTask(work, 2, DateTime.MinValue, false, true));
            dispatcher.RunDueTasks();
            Wait(() => !dispatcher.IsBusy);
            Assert.Equal(2, work.Runs);
            Assert.Empty(dispatcher.TerminatedTasks);
        }

        [Fact]
        public void PeriodicTask_IsQueuedAgainOnePeriodLater()
        {
            var dispatcher = new TaskDispatcher();
            var work = new CountingTask();
            DateTime start = DateTime.Now.AddSeconds(-1);
            var task = new abstractTask(work, start, start.AddHours(1), true);
            dispatcher.addTask(task);
            dispatcher.RunDueTasks();
            Wait(() => work.Runs == 1 && task.getTaskTime() != start);
            Assert.Equal(start.AddHours(1), task.getTaskTime());
            Assert.True(dispatcher.IsBusy);
            dispatcher.RunDueTasks();
            Assert.Equal(1, work.Runs);
        }

        [Fact]
        public void SaveTasks_LeavesOutAReceive()
        {
            string dir = Path.Combine(Path.GetTempPath(), "mailserver-tasks-" + Guid.NewGuid().ToString("N"));
            try
            {
                var dispatcher = new TaskDispatcher();
                dispatcher.addTask(new abstractTask(new ParsingTask(new STransportInfo { TransportName = "in" }), true));
                dispatcher.SaveTasks(dir);
                Assert.Empty(Directory.Exists(dir) ? Directory.GetFileSystemEntries(dir) : new string[0]);
            }
            finally
            {
                if (Directory.Exists(dir))
                    Directory.Delete(dir, true);
            }
        }

        private static STransportPeriodity Schedule(int periodity, int weekSchedule = 0, bool continuously = false)
        {
            return new STransportPeriodity { Periodity = periodity, WeekSchedule = weekSchedule, IntervalStart = "08:00", IntervalFinish = "12:00", Continuously = continuously };
        }

        [Fact]
        public void Schedule_DueSlots()
        {
            var monday = new DateTime(2023, 6, 5);
            Assert.Null(MailWork.DueSlot(Schedule(0), monday.AddHours(9)));
            Assert.Null(MailWork.DueSlot(Schedule(2), monday.AddHours(7.9)));
            Assert.Equal(monday.AddHours(8), MailWork.DueSlot(Schedule(2), monday.AddHours(9.5)));
            Assert.Null(MailWork.DueSlot(Schedule(2), monday.AddHours(12.5)));
            Assert.Equal(monday.AddHours(10), MailWork.DueSlot(Schedule(1), monday.AddHours(10.75)));
            Assert.Equal(monday.AddHours(8), MailWork.DueSlot(Schedule(3, 1), monday.AddHours(9)));
            Assert.Null(MailWork.DueSlot(Schedule(3, 1), monday.AddDays(1).AddHours(9)));
            Assert.Equal(monday.AddHours(8), MailWork.DueSlot(Schedule(4, 5), monday.AddHours(9)));
            Assert.Null(MailWork.DueSlot(Schedule(4, 6), monday.AddHours(9)));
            Assert.Equal(monday.AddHours(11), MailWork.DueSlot(Schedule(2, 0, true), monday.AddHours(11)));
        }
    }
}
