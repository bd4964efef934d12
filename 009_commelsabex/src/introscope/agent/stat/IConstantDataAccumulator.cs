namespace com.melsabex.introscope.agent.stat
{
    /// <summary>
    /// Base for accumulators whose value is fixed for the life of the process.
    /// </summary>
    public interface IConstantDataAccumulator : IDataAccumulator
	{
        /// <summary>Gets the value of this accumulator, regardless of the type.</summary>
        /// <returns> the object value that has been accumulated.
        /// </returns>
        object IConstantDataAccumulator_getValue();
	}
}
