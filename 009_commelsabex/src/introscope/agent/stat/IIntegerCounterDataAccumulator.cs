using com.melsabex.introscope.stat.blame;

namespace com.melsabex.introscope.agent.stat
{
    /// <summary>
    /// Counter whose value is set directly rather than built up.
    /// </summary>
    public interface IIntegerCounterDataAccumulator : IDataAccumulator
    {
        /// <summary>Sets a new value on the counter value data accumulator.
        /// 
        /// </summary>
        /// <param name="value">A new integer value for the counter.
        /// </param>
        void IIntegerCounterDataAccumulator_setValue(int value);
        
        /// <summary> Sets a new value on the counter value data accumulator.
        /// 
        /// </summary>
        /// <param name="value">A new integer value for the counter.
        /// </param>
        /// <param name="blameStack">BlameStackSnapshot of the blame stack at the time of value capture.
        /// </param>
        void IIntegerCounterDataAccumulator_setValue(int value, BlameStackSnapshot blameStack);
    }
}
