namespace com.melsabex.util.task
{
	/// <summary>
	/// The side of an interruptable task that its own work calls: it reports progress, checks
	/// between steps whether to pause or stop, and says how it ended.
	/// </summary>
	public interface IInterruptSource
	{
		void IInterruptSource_setProgress(double percentage);

		void IInterruptSource_setProgress(int currentCount, int totalCount);

		/// <summary>Blocks while a pause is requested.</summary>
		void IInterruptSource_pauseIfNecessary();

		/// <summary>True once a cancel is requested.</summary>
		bool IInterruptSource_shouldStop();

		void IInterruptSource_hasFinished();

		void IInterruptSource_hasCancelled();
	}
}
