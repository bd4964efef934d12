/*
 * Adapts integer-average data recording onto an accumulator kept by the base class. The
 * constructor hands the accumulator and the administrator to the base, a private helper casts the
 * stored accumulator back to its integer-average type, and recordDataPoint forwards each value
 * through that helper.
 */
using com.melsabex.introscope.agent.recording;

namespace com.melsabex.introscope.agent.api
{
    /// <summary> An implementation of the IntAverageDataRecorder interface.
    /// 
    /// 
    /// </summary>
	internal sealed class IntAverageDataRecorderImpl:ADataRecorderImpl, IntAverageDataRecorder
	{
        /// <summary>
        /// Unchecked init ok,
        /// no SecurityManager use
        /// </summary>
        internal IntAverageDataRecorderImpl(com.melsabex.introscope.agent.stat.IIntegerAverageDataAccumulator backingAccumulator, com.melsabex.introscope.agent.recording.MetricRecordingAdministrator metricRecordingAdministrator)
			: base(backingAccumulator, metricRecordingAdministrator)
		{
		}
		private com.melsabex.introscope.agent.stat.IIntegerAverageDataAccumulator getBackingIntegerAverageDataAccumulator()
		{
			return (com.melsabex.introscope.agent.stat.IIntegerAverageDataAccumulator) base.getBackingDataAccumulator();
		}
		public void  recordDataPoint(int i)
		{
			// While the recorder is shut off, the value is dropped silently and no error is
			// raised.
			if (!isShutoff())
			{
				((com.melsabex.introscope.agent.stat.IIntegerAggregatingDataAccumulator) getBackingIntegerAverageDataAccumulator()).IIntegerAggregatingDataAccumulator_recordDataPoint(i);
			}
		}
	}
}
