namespace com.melsabex.introscope.agent.stat
{
    /// <summary>
    /// Constant accumulator holding an integer.
    /// </summary>
    public interface IIntegerConstantDataAccumulator : IConstantDataAccumulator, IDataAccumulator
	{
		/// <summary> Gets the current integer value represented by this accumulator.
		/// 
		/// </summary>
		/// <returns> integer value.
		/// </returns>
		int IIntegerConstantDataAccumulator_getIntegerValue();
	}
}
