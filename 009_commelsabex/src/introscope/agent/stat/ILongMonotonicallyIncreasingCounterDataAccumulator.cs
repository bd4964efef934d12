using com.melsabex.introscope.stat.blame;

namespace com.melsabex.introscope.agent.stat
{
    /// <summary>
    /// Long counter that only grows, though its deltas are int.
    /// </summary>
    public interface ILongMonotonicallyIncreasingCounterDataAccumulator : ILongCounterDataAccumulator, IDataAccumulator
	{
		/// <summary> Increment the counter by one.
		/// 
		/// 
		/// </summary>
		void ILongMonotonicallyIncreasingCounterDataAccumulator_increment();

		/// <summary>Add a value to the counter. The delta argument has to be positive.
		/// 
		/// </summary>
		/// <param name="delta">the positive int value to add to the counter
		/// </param>
		void ILongMonotonicallyIncreasingCounterDataAccumulator_add(int delta);
		
		/// <summary> Increment the counter by one with blame stack.
		/// </summary>
		void ILongMonotonicallyIncreasingCounterDataAccumulator_increment (BlameStackSnapshot blameStack);

		/// <summary>Add a value to the counter. The delta argument has to be positive.
		/// </summary>
		/// <param name="delta">The value to add to the counter, a positive int.
		/// </param>
		/// <param name="blameStack">BlameStackSnapshot of blame stack at the time of incrementing.
		/// </param>
		void ILongMonotonicallyIncreasingCounterDataAccumulator_add (int delta, BlameStackSnapshot blameStack);
	}
}
