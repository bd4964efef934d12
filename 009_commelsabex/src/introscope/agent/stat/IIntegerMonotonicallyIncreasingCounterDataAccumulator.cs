using com.melsabex.introscope.stat.blame;
 
 namespace com.melsabex.introscope.agent.stat
{
    /// <summary>
    /// Integer counter that only grows; deltas must be positive.
    /// </summary>
    public interface IIntegerMonotonicallyIncreasingCounterDataAccumulator : IIntegerCounterDataAccumulator, IDataAccumulator
	{
		/// <summary> Increment the counter by one.
		/// 
		/// 
		/// </summary>
		void IIntegerMonotonicallyIncreasingCounterDataAccumulator_increment();

		/// <summary>Add a value to the counter. The delta argument has to be positive.
		/// 
		/// </summary>
		/// <param name="delta">the value to add to the counter
		/// </param>
		void IIntegerMonotonicallyIncreasingCounterDataAccumulator_add(int delta);
		
		/// <summary> Increment the counter by one with blame stack.
		/// </summary>
		void IIntegerMonotonicallyIncreasingCounterDataAccumulator_increment (BlameStackSnapshot blameStack);
		
		/// <summary> Add a value to the counter. The delta argument has to be positive.
		/// </summary>
		/// <param name="delta">the value to add to the counter
		/// </param>
		/// <param name="blameStack">BlameStackSnapshot at the time of adding to the counter.
		/// </param>
		void IIntegerMonotonicallyIncreasingCounterDataAccumulator_add(int delta, BlameStackSnapshot blameStack);
	}
}
