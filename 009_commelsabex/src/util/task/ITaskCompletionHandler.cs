namespace com.melsabex.util.task
{
	/// <summary>
	/// Told how a task ended, on the task's thread, once for each time it was added.
	/// </summary>
	public interface ITaskCompletionHandler
	{
		void ITaskCompletionHandler_taskFinished();

		void ITaskCompletionHandler_taskFailed(TaskException exception);

		void ITaskCompletionHandler_taskCancelled();
	}
}
