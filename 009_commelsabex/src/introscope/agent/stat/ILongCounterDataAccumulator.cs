using com.melsabex.introscope.stat.blame;

namespace com.melsabex.introscope.agent.stat
{
    /// <summary>
    /// Long counter whose value is set directly.
    /// </summary>
    public interface ILongCounterDataAccumulator : IDataAccumulator
    {
        /// <summary>Sets a new value on the counter value data accumulator.
        /// 
        /// </summary>
        /// <param name="value">A new long value for the counter.
        /// </param>
        void ILongCounterDataAccumulator_setValue(long value);
        
        /// <summary> Get the long value of the counter.</summary>
        /// <returns> a long with the counter's value.
        /// </returns>
        long ILongCounterDataAccumulator_getLongValue();

        /// <summary> Sets a new value on the counter value data accumulator.
        /// 
        /// </summary>
        /// <param name="value">A new long value for the counter.
        /// </param>
        /// <param name="blameStack">BlameStackSnapshot of the blame stack at the time of value capture.
        /// </param>
        void ILongCounterDataAccumulator_setValue(long value, BlameStackSnapshot blameStack);

        /// <summary> Get the long value of the counter.</summary>
        /// <param name="blameStack">blame stack at the time of capturing of value.
        /// </param>
        /// <returns> a long with the counter's value.
        /// </returns>
        long ILongCounterDataAccumulator_getLongValue(BlameStackSnapshot blameStack);
	}
}
