using com.melsabex.util.thread;

namespace com.melsabex.util.task
{
	/// <summary>
	/// A unit of work run on a thread of its own, whose end (finished or failed) can be asked
	/// for or reported to completion handlers.
	/// </summary>
	public interface ITask
	{
		void ITask_startTask();

		void ITask_startTask(bool isDaemon);

		void ITask_startTask(System.String name, bool isDaemon);

		void ITask_startTask(System.String name, IThreadFactory factory);

		bool ITask_isStarted();

		bool ITask_wasSuccessful();

		bool ITask_wasFailed();

		bool ITask_isCompleted();

		TaskException ITask_getException();

		void ITask_resetTask();

		void ITask_addTaskCompletionHandler(ITaskCompletionHandler taskCompletionHandler);

		void ITask_setExecutionQueue(IExecutionQueue queue);

		IExecutionQueue ITask_getExecutionQueue();
	}

	public struct ITask_Fields
	{
		/// <summary>The state of a task that has not started; the same value as ATask's new state.</summary>
		public const int kUninitializedState = 0;
	}
}
