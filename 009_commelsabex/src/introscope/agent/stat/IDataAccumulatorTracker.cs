namespace com.melsabex.introscope.agent.stat
{
    /// <summary>
    /// Keeps the set of live accumulators; every tracked accumulator should be untracked when it is
    /// removed.
    /// </summary>
    public interface IDataAccumulatorTracker
    {
        /// <summary>Track the accumulator instance in the collection of live accumulator.</summary>
        /// <param name="accumulator">Running accumulator created by NumericAccumulatorFactory.</param>
        void IDataAccumulatorTracker_trackAccumulator(IDataAccumulator accumulator);

        /// <summary>Remove the accumulator instance from the collection of live accumulators.</summary>
        /// <param name="accumulator">The accumulator created by NumericAccumulatorFactory.</param>
        void IDataAccumulatorTracker_untrackAccumulator(IDataAccumulator accumulator);
    }
}
