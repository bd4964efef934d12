using IIntegerFluctuatingCounterDataAccumulator = com.melsabex.introscope.agent.stat.IIntegerFluctuatingCounterDataAccumulator;

namespace com.melsabex.introscope.agent.trace.cas
{
    /// <summary>
	/// Represents a subscriber to stall-related
	/// information and publications in old-mode stalling.
	/// </summary>
	public interface IOldModeStallSubscriber
	{

        /// <summary>
		/// Returns the accumulator for subscription-stalls,
		/// to be exposed downstream.
		/// </summary>
		IIntegerFluctuatingCounterDataAccumulatorWrapper getSubscriptionStallAccumulator(bool isStalledItself);
	}
}
