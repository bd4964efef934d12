using System;
using com.melsabex.introscope.agent.recording;

namespace com.melsabex.introscope.agent.api
{
    /// <summary>* An implementation of the StringEventDataRecorder interface.
    /// 
    /// The timeslicing metrics are created using 
    /// the SimpleEventDictionaryAccumulator
    /// 
    /// </summary>
	internal sealed class StringEventDataRecorderImpl : ADataRecorderImpl, StringEventDataRecorder
	{
        /// <summary>
        /// Unchecked init ok,
        /// no SecurityManager use
        /// </summary>
        internal StringEventDataRecorderImpl(com.melsabex.introscope.agent.stat.IStringEveryEventDataAccumulator backingAccumulator, MetricRecordingAdministrator metricRecordingAdministrator)
			: base(backingAccumulator, metricRecordingAdministrator)
		{
		}

        /// <summary>
        /// The constructor only accepts an IStringEveryEventDataAccumulator, so this cast is
        /// consistent with what it stores.
        /// </summary>
        private com.melsabex.introscope.agent.stat.IStringEveryEventDataAccumulator getBackingStringEveryEventDataAccumulator()
		{
			return (com.melsabex.introscope.agent.stat.IStringEveryEventDataAccumulator) getBackingDataAccumulator();
        }

        ///<summary>  Records a data point with the supplied string value.  This metric makes special
        ///use of long names, because the buckets are the "first N" reported.  The keys
        ///which are reported are the buckets with <b>"metric Name" "/" "string value"</b>.
        /// 
        /// This is a really <i>special purpose</i> metric type which should be used only after
        /// being advised to do so by Introscope support personnel.
        /// 
        /// </summary>
        public void  recordDataPoint(System.String str)
        {
            // A null string is ignored without an exception, whether or not the recorder is shut
            // off.
            if (str != null)
            {
                if (!isShutoff())
                {
                    // Each non-null string is handed to the accumulator as a separate event, so
                    // repeated values are added again rather than collapsed.
                    getBackingStringEveryEventDataAccumulator().IStringEveryEventDataAccumulator_addString(str);
                }
            }
        }
    }
}
