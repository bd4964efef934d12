namespace com.melsabex.util.task
{
	/// <summary>
	/// A task that another thread can pause, resume or cancel, each either asynchronously
	/// (request only) or synchronously (waiting until the task has reacted).
	/// </summary>
	public interface IInterruptableTask
	{
		bool IInterruptableTask_hasProgressInfo();

		double IInterruptableTask_getProgressPercentage();

		bool IInterruptableTask_wasCancelled();

		void IInterruptableTask_pauseAsynch();

		void IInterruptableTask_pauseSynch();

		void IInterruptableTask_resume();

		void IInterruptableTask_cancelAsynch();

		void IInterruptableTask_cancelSynch();

		void IInterruptableTask_waitForTask();

		bool IInterruptableTask_isActive();
	}
}
