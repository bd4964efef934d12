namespace com.melsabex.introscope.agent.stat
{
    /// <summary>
    /// String accumulator that records every value it is given.
    /// </summary>
    public interface IStringEveryEventDataAccumulator : IStringDataAccumulator, IDataAccumulator
    {
        /// <summary>Add string given value to the accumulator.
        /// 
        /// </summary>
        /// <param name="value">pointer to the string value.
        /// </param>
        void IStringEveryEventDataAccumulator_addString (string value);
    }
}
