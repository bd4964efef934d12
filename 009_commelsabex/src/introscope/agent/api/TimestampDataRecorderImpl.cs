using System;
using com.melsabex.introscope.agent.recording;

namespace com.melsabex.introscope.agent.api
{
    /// <summary>
    /// A recorder for recording a timestamp.
    /// </summary>
    internal sealed class TimestampDataRecorderImpl : ADataRecorderImpl, TimestampDataRecorder
    {
        /// <summary>
        /// These are the exception messages for the two ways recordTimestamp rejects its input.
        /// </summary>
        private const System.String kTimestampLessThanRecordedTimestampMessage = "timestamp is less than the currently recorded timestamp";
        private const System.String kTimestampCannotBeNegativeMessage = "timestamp cannot be negative";

        /// <summary>
        /// The accumulator is also used through ILongCounterDataAccumulator to read and set the
        /// current value.
        /// </summary>
        internal TimestampDataRecorderImpl(com.melsabex.introscope.agent.stat.ILongMonotonicallyIncreasingCounterDataAccumulator backingAccumulator, MetricRecordingAdministrator metricRecordingAdministrator)
            : base(backingAccumulator, metricRecordingAdministrator)
        {
        }

        private com.melsabex.introscope.agent.stat.ILongMonotonicallyIncreasingCounterDataAccumulator getBackingLongMonotonicallyIncreasingCounterAccumulator()
        {
            return (com.melsabex.introscope.agent.stat.ILongMonotonicallyIncreasingCounterDataAccumulator)getBackingDataAccumulator();
        }

        /// <summary>
        /// Records a timestamp in milliseconds that is at or after the currently recorded timestamp.
        /// </summary>
        /// <param name="timestamp"></param>
        /// <exception cref="IllegalValueException">
        /// If the proposed timestamp is less than the current timestamp, and also if the
        /// proposed timestamp is less than zero.
        /// </exception>
        public void recordTimestamp(long timestamp)
        {
            // The read-compare-set sequence must be atomic. Otherwise two threads could both pass
            // the check, and the smaller value could land last.
            lock (this)
            {
                // The negative check comes first, so -1 reports the negative message even when it
                // is also below the current value.
                if (timestamp < 0)
                {
                    throw new IllegalValueException(kTimestampCannotBeNegativeMessage);
                }
                else if (timestamp < getCurrentTimestamp())
                {
                    // An equal timestamp is accepted. Only a value strictly less than the recorded
                    // one throws; for example, 100 after 150 is rejected.
                    throw new IllegalValueException(kTimestampLessThanRecordedTimestampMessage);
                }
                else
                {
                    // record to the backing accumulator
                    ((com.melsabex.introscope.agent.stat.ILongCounterDataAccumulator)getBackingLongMonotonicallyIncreasingCounterAccumulator()).ILongCounterDataAccumulator_setValue(timestamp);
                }
            }
        }

        /// <summary>
        /// This reads the value last set through ILongCounterDataAccumulator. It is called only
        /// while the lock is held.
        /// </summary>
        private long getCurrentTimestamp()
        {
            return ((com.melsabex.introscope.agent.stat.ILongCounterDataAccumulator)getBackingLongMonotonicallyIncreasingCounterAccumulator()).ILongCounterDataAccumulator_getLongValue();
        }
    }
}
