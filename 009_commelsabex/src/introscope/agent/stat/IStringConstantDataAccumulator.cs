namespace com.melsabex.introscope.agent.stat
{
    /// <summary>
    /// Constant accumulator holding a string.
    /// </summary>
    public interface IStringConstantDataAccumulator : IConstantDataAccumulator, IDataAccumulator
	{
		/// <summary> Gets the current string value represented by this accumulator.
		/// 
		/// </summary>
		/// <returns> string value.
		/// </returns>
		string IStringConstantDataAccumulator_getStringValue();
	}
}
