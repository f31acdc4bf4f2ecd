/*
 * Callbacks for changes to the task lists and for a task starting, finishing or terminating, each
 * identified by its id.
 */
namespace MailServer.Dispatcher
{
	public interface dispatcherListener
	{
		void taskListUpdated(System.Collections.ArrayList tasks, System.Collections.ArrayList tasksInProcessing);

		void taskStarted(ulong taskIndx);

		void taskTerminated(ulong taskIndx);

		void taskFinished(ulong taskIndx);
	}
}
