namespace com.melsabex.util.task
{
	/// <summary>
	/// A queue that runs executable items one after another, in the order they were added, on a
	/// thread of its own.
	/// </summary>
	public interface IExecutionQueue
	{
		/// <summary>Queues the item and returns at once.</summary>
		void IExecutionQueue_addExecutableItem(IExecutableItem item);

		/// <summary>Queues the item and returns once it has run or been aborted.</summary>
		void IExecutionQueue_addExecutableItemAndWait(IExecutableItem item);

		/// <summary>Returns once every item queued before this call has run or been aborted.</summary>
		void IExecutionQueue_syncWithQueue();

		/// <summary>Stops the queue; items still queued are aborted.</summary>
		void IExecutionQueue_stop();
	}
}
