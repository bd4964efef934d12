using com.melsabex.introscope.agent.recording;
namespace com.melsabex.introscope.agent.api
{
    /// <summary> An implementation of the LongAverageDataRecorder interface.
    /// 
    /// 
    /// </summary>
	internal sealed class LongAverageDataRecorderImpl:ADataRecorderImpl, LongAverageDataRecorder
	{
        /// <summary>
        /// Unchecked init ok,
        /// no SecurityManager use
        /// </summary>
        internal LongAverageDataRecorderImpl(com.melsabex.introscope.agent.stat.ILongAverageDataAccumulator backingAccumulator, MetricRecordingAdministrator metricRecordingAdministrator)
			:base(backingAccumulator, metricRecordingAdministrator)
		{  
		}
		/// <summary>
		/// The constructor only accepts an ILongAverageDataAccumulator, so this cast matches what
		/// the base class stores.
		/// </summary>
		private com.melsabex.introscope.agent.stat.ILongAverageDataAccumulator getBackingLongAverageDataAccumulator()
		{
			return (com.melsabex.introscope.agent.stat.ILongAverageDataAccumulator) getBackingDataAccumulator();
        }
        /// <summary> Records the average of the supplied data, to the precision specified when this recorder
        /// was created.  That is, turning on and off the precision (or altering the precision)
        /// after this recorder was created will not alter the behavior when recordDataPoint is called
        /// on this recorder.  The precision must be specified when the recorder is created, using the
        /// append methods on Metric Name.
        /// 
        /// </summary>
        public void recordDataPoint(long l)
        {
            // After shutoff the point is discarded without error. The accumulator's aggregating
            // interface does the averaging.
            if (!isShutoff())
            {
                ((com.melsabex.introscope.agent.stat.ILongAggregatingDataAccumulator)getBackingLongAverageDataAccumulator()).ILongAggregatingDataAccumulator_recordDataPoint(l);
            }
        } 
    }
}
