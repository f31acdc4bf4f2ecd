using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using ARM;
using Common;

namespace MailServer.Dispatcher
{
    /// <summary>
    /// The mail server's task queue: it keeps the waiting tasks ordered by their time, starts each
    /// one when its time comes (an immediate one at once), tells its listeners, and keeps the
    /// tasks that ran out of attempts in the queue of terminated tasks. The waiting and terminated
    /// tasks are saved to a folder when it stops and restored from it when it starts.
    /// </summary>
    public class TaskDispatcher
    {
        private const string TaskFileName = "task.xml";

        private static ulong lastUID;
        private static readonly object uidLock = new object();

        private readonly ArrayList tasks = new ArrayList();
        private readonly ArrayList tasksInProcessing = new ArrayList();
        private readonly ArrayList terminatedTasks = new ArrayList();
        private readonly List<dispatcherListener> listeners = new List<dispatcherListener>();
        private readonly object queueLock = new object();
        private Thread thread;
        private volatile bool working;

        public static ulong getUID()
        {
            lock (uidLock)
                return ++lastUID;
        }

        public void addListener(dispatcherListener listener)
        {
            lock (listeners)
                listeners.Add(listener);
        }

        public void addTask(abstractTask task)
        {
            task.setDispatcher(this);
            lock (queueLock)
            {
                tasks.Add(task);
                tasks.Sort();
            }
            FireListUpdated();
        }

        public void addToTeaskReminatedQueue(abstractTask task)
        {
            lock (queueLock)
            {
                tasksInProcessing.Remove(task);
                terminatedTasks.Add(task);
            }
            FireListUpdated();
        }

        /// <summary>The tasks that used up their attempts.</summary>
        public abstractTask[] TerminatedTasks
        {
            get { lock (queueLock) return terminatedTasks.Cast<abstractTask>().ToArray(); }
        }

        /// <summary>Whether any task waits or runs.</summary>
        public bool IsBusy
        {
            get { lock (queueLock) return tasks.Count > 0 || tasksInProcessing.Count > 0; }
        }

        public void Start()
        {
            if (working)
                return;
            working = true;
            thread = new Thread(Loop) { IsBackground = true, Name = "TaskDispatcher" };
            thread.Start();
        }

        public void Stop()
        {
            working = false;
            if (thread != null && thread != Thread.CurrentThread)
                thread.Join(2000);
            thread = null;
        }

        /// <summary>Starts the earliest task whose time has come, when none runs (the tasks share the data layer's connection).</summary>
        public void RunDueTasks()
        {
            abstractTask t;
            lock (queueLock)
            {
                t = tasksInProcessing.Count > 0 ? null : tasks.Cast<abstractTask>().FirstOrDefault(x => x.isImmediate() || x.getTaskTime() <= DateTime.Now);
                if (t == null)
                    return;
                tasks.Remove(t);
                tasksInProcessing.Add(t);
            }
            FireListUpdated();
            Fire(l => l.taskStarted(t.getTaskUID()));
            t.beginTask(TaskFinished, TaskTerminated);
        }

        private void Loop()
        {
            while (working)
            {
                try
                {
                    RunDueTasks();
                }
                catch (Exception ex)
                {
                    WWErrors.ToConsole(1, 0, ARM.Properties.CommonResource.cError + ": " + ex.Message);
                }
                Thread.Sleep(500);
            }
        }

        private void TaskFinished(ulong idTask)
        {
            lock (queueLock)
            {
                var t = tasksInProcessing.Cast<abstractTask>().FirstOrDefault(x => x.getTaskUID() == idTask);
                if (t != null)
                {
                    tasksInProcessing.Remove(t);
                    t.removeAssignFile();
                }
            }
            Fire(l => l.taskFinished(idTask));
            FireListUpdated();
        }

        private void TaskTerminated(ulong idTask)
        {
            Fire(l => l.taskTerminated(idTask));
        }

        private void FireListUpdated()
        {
            ArrayList waiting, processing;
            lock (queueLock)
            {
                waiting = (ArrayList)tasks.Clone();
                processing = (ArrayList)tasksInProcessing.Clone();
            }
            Fire(l => l.taskListUpdated(waiting, processing));
        }

        private void Fire(Action<dispatcherListener> action)
        {
            dispatcherListener[] ls;
            lock (listeners)
                ls = listeners.ToArray();
            foreach (var l in ls)
            {
                try
                {
                    action(l);
                }
                catch (Exception ex)
                {
                    WWErrors.ToConsole(1, 0, ARM.Properties.CommonResource.cError + ": " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Saves the waiting and terminated tasks, one folder each (named by the task), and empties
        /// the queue. Only a sending task can be restored (addSerializableInfo casts to DeParsingTask):
        /// a receive is left out, its transport's schedule queues it again.
        /// </summary>
        public void SaveTasks(string dir)
        {
            List<abstractTask> toSave;
            lock (queueLock)
            {
                toSave = tasks.Cast<abstractTask>().Concat(terminatedTasks.Cast<abstractTask>()).ToList();
                tasks.Clear();
                terminatedTasks.Clear();
            }
            var serializer = new DataContractSerializer(typeof(DeParsingTaskInfo));
            foreach (var t in toSave)
            {
                try
                {
                    DeParsingTaskInfo info = t.addSerializableInfo();
                    string taskDir = Path.Combine(dir, t.getSizializableFileName());
                    Directory.CreateDirectory(taskDir);
                    using (var fs = File.Create(Path.Combine(taskDir, TaskFileName)))
                        serializer.WriteObject(fs, info);
                }
                catch (InvalidCastException)
                {
                }
                catch (Exception ex)
                {
                    WWErrors.ToConsole(1, 0, ARM.Properties.CommonResource.cError + ": " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Queues the tasks saved in dir again; the saved file goes at once, the folder when the
        /// task has run (abstractTask.removeAssignFile).
        /// </summary>
        public int RestoreTasks(string dir)
        {
            if (!Directory.Exists(dir))
                return 0;
            int count = 0;
            var serializer = new DataContractSerializer(typeof(DeParsingTaskInfo));
            foreach (string taskDir in Directory.GetDirectories(dir))
            {
                string file = Path.Combine(taskDir, TaskFileName);
                if (!File.Exists(file))
                    continue;
                try
                {
                    DeParsingTaskInfo info;
                    using (var fs = File.OpenRead(file))
                        info = (DeParsingTaskInfo)serializer.ReadObject(fs);
                    File.Delete(file);
                    addTask(new abstractTask(info, taskDir));
                    count++;
                }
                catch (Exception ex)
                {
                    WWErrors.ToConsole(1, 0, ARM.Properties.CommonResource.cError + ": " + ex.Message);
                }
            }
            return count;
        }
    }
}
