namespace com.melsabex.util.task
{
	/// <summary>
	/// A piece of work handed to an execution queue. The queue asks, when the item's turn comes,
	/// whether it should still run; if not, or if the queue stops first, the item is told it was
	/// aborted instead.
	/// </summary>
	public interface IExecutableItem
	{
		/// <summary>Does the work, on the queue's thread.</summary>
		void IExecutableItem_execute();

		/// <summary>Asked just before execution; false makes the queue abort the item.</summary>
		bool IExecutableItem_shouldStillExecute();

		/// <summary>Called instead of execute when the item will not run.</summary>
		void IExecutableItem_executionAborted();
	}
}
