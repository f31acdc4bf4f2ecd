/*
 * Wraps an ITask with a run time, a retry count and an optional repeat period, and runs it on its
 * own thread. A run that ends normally goes to callbackThreadTerminated, which requeues periodic
 * tasks through the dispatcher set by setDispatcher and then notifies the finish listeners. A
 * failed run goes to callbackThreadTerminatedException, which restarts it while attempts remain
 * and otherwise notifies the terminate listeners. Tasks sort by taskTime. addSerializableInfo and
 * the first constructor save and restore a DeParsingTask's schedule.
 */
using ARM;
using ARM.Properties;
using Common;
using System;
using System.IO;
using System.Threading;

namespace MailServer.Dispatcher
{
	public class abstractTask : IComparable, taskInfo
	{
		/// <summary>
		/// Restores a saved task, rolling a past taskTime forward by whole periods until it is no
		/// longer before now. For example, at 10:30 a 08:00 start with a one-hour period becomes
		/// 11:00. With a zero period, a past time is kept as it is. The run time is then appended
		/// to the task name.
		/// </summary>
		public abstractTask(DeParsingTaskInfo infoObject, string assignFile)
		{
			this.assignFile = assignFile;
			this.taskContext = new DeParsingTask(infoObject);
			this.taskTime = infoObject.taskTime;
			this._periodicity = infoObject._periodicity;
			if (this.taskTime < DateTime.Now)
			{
				while (this.taskTime < DateTime.Now && this._periodicity > TimeSpan.Zero)
				{
					this.taskTime = this.taskTime.Add(this._periodicity);
				}
			}
			this.attemptCount = infoObject.attemptCount;
			this.periodicaly = infoObject.periodicaly;
			this.id = TaskDispatcher.getUID();
			this.taskContext.NewName(this.taskContext.GetSimpleName() + this.taskTime.ToLongTimeString());
		}

		public abstractTask(ITask taskContext, DateTime taskTime, int attemptCount, DateTime periodicity, bool periodicaly)
		{
			this.taskContext = taskContext;
			this.taskTime = taskTime;
			this.attemptCount = attemptCount;
			if (periodicaly)
			{
				// The period is the gap between the periodicity moment and the first run: a 10:00
				// run with periodicity 10:15 gives 15 minutes. For tasks that are not periodic it
				// stays zero.
				this._periodicity = new TimeSpan(periodicity.Ticks - this.taskTime.Ticks);
			}
			this.periodicaly = periodicaly;
			this.id = TaskDispatcher.getUID();
		}

		public abstractTask(ITask taskContext, int attemptCount, DateTime periodicity, bool periodicaly, bool immediate)
		{
			this.taskContext = taskContext;
			this.taskTime = DateTime.Now;
			this.attemptCount = attemptCount;
			if (periodicaly)
			{
				this._periodicity = new TimeSpan(periodicity.Ticks - this.taskTime.Ticks);
			}
			this.periodicaly = periodicaly;
			this.id = TaskDispatcher.getUID();
			this.immediate = immediate;
		}

		public abstractTask(ITask taskContext, DateTime taskTime, DateTime periodicity, bool periodicaly)
		{
			this.taskContext = taskContext;
			this.taskTime = taskTime;
			this.attemptCount = 0;
			if (periodicaly)
			{
				this._periodicity = new TimeSpan(periodicity.Ticks - this.taskTime.Ticks);
			}
			this.periodicaly = periodicaly;
			this.id = TaskDispatcher.getUID();
		}

		public abstractTask(ITask taskContext, DateTime taskTime)
		{
			this.taskContext = taskContext;
			this.taskTime = taskTime;
			this.attemptCount = 0;
			this.id = TaskDispatcher.getUID();
			this.periodicaly = false;
		}

		public abstractTask(ITask taskContext, bool immediate)
		{
			this.taskContext = taskContext;
			this.immediate = immediate;
			this.taskTime = DateTime.Now;
			this.attemptCount = 0;
			this.periodicaly = false;
			this.id = TaskDispatcher.getUID();
		}

		/// <summary>
		/// Calls Directory.Delete without recursion, and any failure, such as a non-empty folder,
		/// is swallowed.
		/// </summary>
		public void removeAssignFile()
		{
			try
			{
				if (this.assignFile != "")
				{
					Directory.Delete(this.assignFile);
				}
			}
			catch
			{
			}
		}

		public bool isImmediate()
		{
			return this.immediate;
		}

		public ulong getTaskUID()
		{
			return this.id;
		}

		/// <summary>
		/// Orders by run time only, and throws for null or anything that is not an abstractTask.
		/// </summary>
		public int CompareTo(object task)
		{
			return this.taskTime.CompareTo(((abstractTask)task).taskTime);
		}

		public void setDispatcher(TaskDispatcher instance)
		{
			this.dispatcher = instance;
		}

		public string getSizializableFileName()
		{
			return this.taskContext.GetSimpleName() + "_" + this.id.ToString();
		}

		public DeParsingTaskInfo addSerializableInfo()
		{
			// Needs a DeParsingTask context, otherwise the cast throws. The clone's schedule
			// fields are overwritten with this task's current values.
			DeParsingTaskInfo infoClone = ((DeParsingTask)this.taskContext).GetInfoClone();
			infoClone.periodicaly = this.periodicaly;
			infoClone.taskTime = this.taskTime;
			infoClone._periodicity = this._periodicity;
			infoClone.attemptCount = this.attemptCount;
			return infoClone;
		}

		public void callbackThreadTerminated()
		{
			try
			{
				// Advances by one period, renames the task and requeues itself. If setDispatcher
				// was never called, the null dispatcher throws, the listeners are skipped and the
				// error is only logged.
				if (this.periodicaly)
				{
					this.immediate = false;
					this.taskTime = this.taskTime.Add(this._periodicity);
					this.taskContext.NewName(this.taskContext.GetSimpleName() + this.taskTime.ToLongTimeString());
					this.dispatcher.addTask(this);
				}
				this.fireListenersMethod(this.id);
			}
			catch (Exception ex)
			{
				WWErrors.ToConsole(1, 0, CommonResource.cError + ": " + ex.Message, new object[0]);
			}
		}

		public void callbackThreadTerminatedException(Exception e)
		{
			try
			{
				// attemptCount is the number of retries left, so 2 allows three runs in all. Each
				// retry starts a fresh thread with the same listeners.
				if (this.attemptCount != 0)
				{
					this.attemptCount--;
					this.beginTask(this.fireListenersMethod, this.fireTerminatedEventListenersMethod);
				}
				else
				{
					this.fireTerminatedEventListenersMethod(this.id);
					Program.dispatcher.addToTeaskReminatedQueue(this);
				}
			}
			catch (Exception ex)
			{
				WWErrors.ToConsole(1, 0, CommonResource.cError + ": " + ex.Message, new object[0]);
			}
		}

		public string getTaskName()
		{
			return this.taskContext.GetTaskName();
		}

		public DateTime getTaskCreationTime()
		{
			return this.taskCreationTime;
		}

		public DateTime getTaskTime()
		{
			return this.taskTime;
		}

		public int getAttemtCount()
		{
			return this.attemptCount;
		}

		public TimeSpan getPeriodicity()
		{
			return this._periodicity;
		}

		private void doTask()
		{
			try
			{
				// Any exception here goes to the retry path, not the success callback.
				// A transport that failed counts as a failed attempt, as an exception does.
				if (taskContext.TaskRealization(false, true) == ETaskResult.TransportError)
					throw new Exception(CommonResource.cError);
				// callbackThreadTerminated catches its own exceptions, so a failure while
				// rescheduling never turns into a retry.
				if (this.ThreadTerminated != null)
				{
					this.callbackThreadTerminated();
				}
			}
			catch (Exception e)
			{
				if (this.ThreadCriticalTerminated != null)
				{
					this.callbackThreadTerminatedException(e);
				}
			}
		}

		public virtual void beginTask(fireListenersTaskFinished fireListenersMethod, fireListenersTaskFinished fireTerminatedEventListenersMethod)
		{
			try
			{
				// A foreground thread, so the process stays up until the task's run ends.
				Thread thread = new Thread(doTask);
				thread.IsBackground = false;
				// Assigning with = replaces the handlers, so a retry through beginTask does not
				// add them twice. A null fireListenersMethod makes this throw, and the catch drops
				// it without starting the thread.
				this.fireListenersMethod = fireListenersMethod.Invoke;
				this.ThreadTerminated = this.callbackThreadTerminated;
				this.fireTerminatedEventListenersMethod = fireTerminatedEventListenersMethod;
				this.ThreadCriticalTerminated = this.callbackThreadTerminatedException;
				thread.Start();
			}
			catch (Exception)
			{
			}
		}

		private ITask taskContext;

		private int attemptCount;

		private bool periodicaly;

		private TimeSpan _periodicity;

		public DateTime taskTime;

		private DateTime taskCreationTime = DateTime.Now;

		private ulong id;

		private string assignFile = "";

		private bool immediate;

		private TaskDispatcher dispatcher;

		private event fireListenersTaskFinished fireListenersMethod;

		private event fireListenersTaskFinished fireTerminatedEventListenersMethod;

		private event ThreadTerminatedEventHandler ThreadTerminated;

		private event ThreadCriticalTerminatedEventHandler ThreadCriticalTerminated;

		private delegate void ThreadCriticalTerminatedEventHandler(Exception e);

		private delegate void ThreadTerminatedEventHandler();

		public delegate void fireListenersTaskFinished(ulong idTask);
	}
}
