namespace com.melsabex.introscope.agent.stat
{
    /// <summary>
    /// An accumulator that holds values until they are handed to the gatherer.
    /// </summary>
    public interface IDeterministicDataAccumulator : IDataAccumulator
    {
        /// <summary> Answers whether there are recorded values waiting to be delivered to the <code>Gatherer</code>.
        /// <p/>
        /// <p/>If the accumulator contains a number of values waiting to be delivered, the result is <code>true</code>, otherwise <code>false</code>.
        /// </summary>
        /// <returns> a value of <code>true</code> when there are recorded data waiting to be delivered to the accumulator, otherwise <code>false</code>.
        /// 
        /// </returns>
        bool IDeterministicDataAccumulator_hasDataRemaining();
    }
}
