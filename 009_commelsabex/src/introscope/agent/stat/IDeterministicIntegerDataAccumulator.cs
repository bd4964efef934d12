namespace com.melsabex.introscope.agent.stat
{
    /// <summary>
    /// Integer accumulator that can take several values at once.
    /// </summary>
    public interface IDeterministicIntegerDataAccumulator : IDeterministicDataAccumulator, IDataAccumulator
    {
        /// <summary> Deliver values in bulk. These methods are mainly for use by the SocketInputStream where a read may deliver multiple bytes of data.</summary>
        void IDeterministicIntegerDataAccumulator_addValues(int[] values);
    }
}
