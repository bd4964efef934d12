using com.melsabex.introscope.agent.recording;

namespace com.melsabex.introscope.agent.api
{
    /// <summary> A Implementation of a Counter DataRecorder that works with integer sample
    /// values. The interface to this implementation only provides the "add"
    /// and "subtract" methods (well the "recordCurrentValue(int)" method is
    /// provided, but its use is discouraged). Other performance metric types are
    /// provided and are described on the public API.
    /// 
    /// Specialized Data Accumulator selection for Integer Counters:
    /// 
    /// This recorder should use a com.melsabex.introscope.agent.stat.IIntegerCounterDataAccumulator
    /// backing accumulator instance.
    /// 
    /// 
    /// 
    /// 
    /// </summary>
	internal sealed class IntCounterDataRecorderImpl : ADataRecorderImpl, IntCounterDataRecorder
	{
        /// <summary>
        /// Unchecked init ok,
        /// no SecurityManager use
        /// </summary>
        internal IntCounterDataRecorderImpl(com.melsabex.introscope.agent.stat.IIntegerFluctuatingCounterDataAccumulator backingAccumulator, MetricRecordingAdministrator metricRecordingAdministrator):base(backingAccumulator, metricRecordingAdministrator)
		{
		}
		/// <summary>
		/// The constructor only accepts an IIntegerFluctuatingCounterDataAccumulator, so this cast
		/// holds for any accumulator the base class returns.
		/// </summary>
		private com.melsabex.introscope.agent.stat.IIntegerFluctuatingCounterDataAccumulator getBackingIntegerFluctuatingCounterDataAccumulator()
		{
			// This narrows the base accumulator back to the type the constructor required.
			return (com.melsabex.introscope.agent.stat.IIntegerFluctuatingCounterDataAccumulator) base.getBackingDataAccumulator();
        }
		/// <summary> This records the value of the observed value at the time that it was observed. Later observations
		/// overwrite earlier observations.  This behavior is most similar to the traditional meaning of a counter metric.
		/// Only one observation per recording interval is used per metric.
		/// 
		/// Warning: it is recommended to use {@link #add} and {@link #subtract} instead of this method unless you have a very
		/// specialized use-case.  
		/// 
		/// </summary>
		/// <param name="i">the counter value which should be recorded
		/// </param>
		/// <seealso cref="IntCounterDataRecorder.recordCurrentValue(int)">
		/// </seealso>
		public void  recordCurrentValue(int i)
		{
			((com.melsabex.introscope.agent.stat.IIntegerCounterDataAccumulator) getBackingIntegerFluctuatingCounterDataAccumulator()).IIntegerCounterDataAccumulator_setValue(i);
		}
		
		/// <summary> This method adds the given delta to the value of the counter.
        /// 
        /// This method should <b>not</b> be used to overwrite the existing counter value.
        /// 
        /// The agent instruments guarantee the locking that ensures that multiple threads
        /// updating the counter at the same time will not result in incorrect data.
        /// 
        /// The data accumulated are available for reporting purposes at a later time.
        /// 
        /// The delta may be negative, zero, or positive.
        /// 
        /// A call to this method is lock-free, very fast and thread-safe.
		/// 
		/// </summary>
		/// <param name="delta">the amount by which to increment the counter value
		/// </param>
		/// <seealso cref="IntCounterDataRecorder.add(int)">
		/// </seealso>
		public void  @add(int delta)
		{
			// Unlike the averaging and rate recorders, add does not check isShutoff, so deltas
			// still reach the accumulator after shutoff.
			getBackingIntegerFluctuatingCounterDataAccumulator().IIntegerFluctuatingCounterDataAccumulator_add(delta);
		}
		
		/// <summary> This method subtracts the given delta from the value of the counter.
        /// 
        /// This method should <b>not</b> be used to overwrite the existing counter value.
        /// 
        /// The agent instruments guarantee the locking that ensures that multiple threads
        /// updating the counter at the same time will not result in incorrect data.
        /// 
        /// The data accumulated are available for reporting purposes at a later time.
        /// 
        /// The delta may be negative, zero, or positive.
        /// 
        /// A call to this method is lock-free, very fast and thread-safe.
        /// 
        /// </summary>
		/// <param name="delta"> the amount by which to decrement the counter value
		/// </param>
		/// <seealso cref="IntCounterDataRecorder.subtract(int)">
		/// </seealso>
		public void  subtract(int delta)
		{
			// The delta is passed through without negating or checking it, and the shutoff state
			// is not consulted. A delta of -5 is handed to subtract as -5.
			getBackingIntegerFluctuatingCounterDataAccumulator().IIntegerFluctuatingCounterDataAccumulator_subtract(delta);
		}
	}
}
