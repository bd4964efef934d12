using com.melsabex.introscope.stat.blame;

namespace com.melsabex.introscope.agent.stat
{
    /// <summary>
    /// Integer counter that may go up or down; deltas may be negative.
    /// </summary>
    public interface IIntegerFluctuatingCounterDataAccumulator : IIntegerCounterDataAccumulator, IDataAccumulator
	{
		/// <summary> Increment the counter by one.
		/// 
		/// 
		/// </summary>
		void IIntegerFluctuatingCounterDataAccumulator_increment();

		/// <summary> Decrement the counter by one.
		/// 
		/// </summary>
		void IIntegerFluctuatingCounterDataAccumulator_decrement();

		/// <summary> Add a value to the counter. The delta argument can be negative, to make a negative adjustment.</summary>
		/// <param name="delta">the value to add to the counter
		/// 
		/// </param>
		/// <seealso cref="#subtract"/>
		void IIntegerFluctuatingCounterDataAccumulator_add(int delta);

		/// <summary> Subtract a value from the counter. The delta argument can be negative, to make a negative adjustment.
		/// 
		/// </summary>
		/// <param name="delta">the value to subtract from the counter
		/// </param>
		/// <seealso cref="#add"/>
		void IIntegerFluctuatingCounterDataAccumulator_subtract(int delta);

		/// <summary> Get the integer value of the counter.</summary>
		/// <returns> an int with the counter's value.
		/// </returns>
		int IIntegerFluctuatingCounterDataAccumulator_getIntValue();
		
		/// <summary> Increment the counter by one with blame stack.
		/// </summary>
		void IIntegerFluctuatingCounterDataAccumulator_increment (BlameStackSnapshot blameStack);
		
		/// <summary> Decrement the counter by one with blame stack.
		/// </summary>
		void IIntegerFluctuatingCounterDataAccumulator_decrement (BlameStackSnapshot blameStack);
		
		/// <summary> Add a value to the counter with blame stack. The delta argument can be negative, to make a negative adjustment.</summary>
		/// <param name="delta">the value to add to the counter
		/// </param>
		/// <param name="blameStack">the blame stack at the time of incrementing counter.
		/// </param>
		void IIntegerFluctuatingCounterDataAccumulator_add (int delta, BlameStackSnapshot blameStack);
		
		/// <summary> Subtract a value from the counter with blame stack. The delta argument can be negative, to make a negative adjustment.
		/// </summary>
		/// <param name="delta">the value to subtract from the counter
		/// </param>
		/// <param name="blameStack">the blame stack at the time of decrementing counter.
		/// </param>
		void IIntegerFluctuatingCounterDataAccumulator_subtract(int delta, BlameStackSnapshot blameStack);

		/// <summary> Get the integer value of the counter.</summary>
		/// <param name="blameStack">the blame stack at the time of capturing value.
		/// </param>
		/// <returns> an int with the counter's value.
		/// </returns>
		int IIntegerFluctuatingCounterDataAccumulator_getIntValue (BlameStackSnapshot blameStack);
	}
}
