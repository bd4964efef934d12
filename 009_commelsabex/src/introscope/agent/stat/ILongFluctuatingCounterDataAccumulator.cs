using com.melsabex.introscope.stat.blame;

namespace com.melsabex.introscope.agent.stat
{
    /// <summary>
    /// Long counter that may go up or down; deltas may be negative.
    /// </summary>
    public interface ILongFluctuatingCounterDataAccumulator : ILongCounterDataAccumulator, IDataAccumulator
	{
		/// <summary> Increment the counter by one.
		/// 
		/// 
		/// </summary>
		void ILongFluctuatingCounterDataAccumulator_increment();

		/// <summary> Decrement the counter by one.
		/// 
		/// </summary>
		void ILongFluctuatingCounterDataAccumulator_decrement();

		/// <summary> Add a value to the counter. The delta argument can be negative, to make a negative adjustment.</summary>
		/// <param name="delta">the value to add to the counter
		/// 
		/// </param>
		/// <seealso cref="#subtract"/>
		void ILongFluctuatingCounterDataAccumulator_add(long delta);

		/// <summary> Subtract a value from the counter. The delta argument can be negative, to make a negative adjustment.
		/// 
		/// </summary>
		/// <param name="delta">the value to subtract from the counter
		/// </param>
		/// <seealso cref="#add"/>
		void ILongFluctuatingCounterDataAccumulator_subtract(long delta);
		
		/// <summary> Increment the counter by one with blame stack.
		/// </summary>
		void ILongFluctuatingCounterDataAccumulator_increment (BlameStackSnapshot blameStack);
		
		/// <summary> Decrement the counter by one with blame stack.
		/// </summary>
		void ILongFluctuatingCounterDataAccumulator_decrement (BlameStackSnapshot blameStack);
		
		/// <summary> Add a value to the counter with blame stack. The delta argument can be negative, to make a negative adjustment.</summary>
		/// <param name="delta">the value to add to the counter
		/// </param>
		/// <param name="blameStack">the blame stack at the time of incrementing counter.
		/// </param>
		void ILongFluctuatingCounterDataAccumulator_add (long delta, BlameStackSnapshot blameStack);
		
		/// <summary> Subtract a value from the counter with blame stack. The delta argument can be negative, to make a negative adjustment.
		/// </summary>
		/// <param name="delta">the value to subtract from the counter
		/// </param>
		/// <param name="blameStack">the blame stack at the time of decrementing counter.
		/// </param>
		void ILongFluctuatingCounterDataAccumulator_subtract(long delta, BlameStackSnapshot blameStack);
	}
}
