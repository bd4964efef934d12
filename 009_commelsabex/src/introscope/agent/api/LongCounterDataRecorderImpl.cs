using com.melsabex.introscope.agent.recording;

namespace com.melsabex.introscope.agent.api
{
    /// <summary> A Implementation of a Counter DataRecorder that works with long sample
    /// values. The interface to this implementation only provides the "add"
    /// and "subtract" methods (well the "recordCurrentValue(long)" method is
    /// provided, but its use is discouraged). Other performance metric types are
    /// provided and are described on the public API.
    /// 
    /// Specialized Data Accumulator selection for Long Counters:
    /// 
    /// This recorder should use a com.melsabex.introscope.agent.stat.ILongCounterDataAccumulator
    /// backing accumulator instance.
    /// 
    /// </summary>
    internal sealed class LongCounterDataRecorderImpl : ADataRecorderImpl, LongCounterDataRecorder
    {
        /// <summary>
        /// Unchecked init ok,
        /// no SecurityManager use
        /// </summary>
        internal LongCounterDataRecorderImpl(com.melsabex.introscope.agent.stat.ILongFluctuatingCounterDataAccumulator backingAccumulator, MetricRecordingAdministrator metricRecordingAdministrator)
            : base(backingAccumulator, metricRecordingAdministrator)
        {
        }

        /// <summary>
        /// The cast holds because the constructor requires an
        /// ILongFluctuatingCounterDataAccumulator.
        /// </summary>
        private com.melsabex.introscope.agent.stat.ILongFluctuatingCounterDataAccumulator getBackingLongFluctuatingCounterDataAccumulator()
        {
            // Both recordCurrentValue and the delta methods reach the accumulator through this
            // single accessor.
            return (com.melsabex.introscope.agent.stat.ILongFluctuatingCounterDataAccumulator)getBackingDataAccumulator();
        }

        /// <summary> This records the value of the observed value at the time that it was observed. Later observations
        /// overwrite earlier observations.  This behavior is most similar to the traditional meaning of a counter metric.
        /// Only one observation per recording interval is used per metric.
        /// 
        /// Warning: it is recommended to use {@link #add} and {@link #subtract} instead of this method unless you have a very
        /// specialized use-case.  
        /// 
        /// </summary>
        /// <param name="l">the counter value which needs to be recorded</param>
        /// <seealso cref="LongCounterDataRecorder.recordCurrentValue(long)">
        /// </seealso>
        public void recordCurrentValue(long l)
        {
            ((com.melsabex.introscope.agent.stat.ILongCounterDataAccumulator)getBackingLongFluctuatingCounterDataAccumulator()).ILongCounterDataAccumulator_setValue(l);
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
        /// 
        /// </summary>
        /// <param name="delta">the amount by which to increment the counter value</param>
        /// <seealso cref="LongCounterDataRecorder.add(long)">
        /// </seealso>
        public void @add(long delta)
        {
            // No shutoff check is made here, so the delta is applied even when the recorder is
            // shut off.
            getBackingLongFluctuatingCounterDataAccumulator().ILongFluctuatingCounterDataAccumulator_add(delta);
            // This explicit return has no effect on behaviour.
            return;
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
        /// 
        /// </summary>
        /// <param name="delta">the amount by which to decrement the counter value
        /// </param>
        /// <seealso cref="LongCounterDataRecorder.subtract(long)">
        /// </seealso>
        public void subtract(long delta)
        {
            // The delta goes to the accumulator's subtract unchanged and is not checked against
            // the shutoff state.
            getBackingLongFluctuatingCounterDataAccumulator().ILongFluctuatingCounterDataAccumulator_subtract(delta);
        }
    }
}
