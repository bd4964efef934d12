namespace com.melsabex.introscope.agent.stat
{
    /// <summary>
    /// Constant accumulator holding a long.
    /// </summary>
    public interface ILongConstantDataAccumulator : IConstantDataAccumulator, IDataAccumulator
	{
		/// <summary> Gets the current long value represented by this accumulator.
		/// 
		/// </summary>
		/// <returns> long value.
		/// </returns>
		long ILongConstantDataAccumulator_getLongValue();
	}
}
