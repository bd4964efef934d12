using System;
using com.melsabex.introscope.agent.recording;

namespace com.melsabex.introscope.agent.api
{
	/// <summary> A implementation of a per-interval counter data recorder. This data
	/// recorder can record incidents, incident counts, or arbitrary sample values.
	/// As the name suggests, the values are averaged over the course of the interval
	/// when reported.
	/// 
	/// Specialized Data Accumulator Selection for Per Interval Counters:
	/// 
	/// This recorder should use a com.melsabex.introscope.agent.stat.ILongIntervalCounterDataAccumulator
	/// backing accumulator instance.
	/// 
	/// 
	/// 
	/// 
	/// </summary>
	internal sealed class PerIntervalCounterDataRecorderImpl : ADataRecorderImpl, PerIntervalCounterDataRecorder
	{
        //Shouldn't ever change, is static
        private const System.String KNumberOfIncidentMustBePositiveMessage = "Number of incidents must be positive";

        /// <summary>
        /// Unchecked init ok,
        /// no SecurityManager use
        /// </summary>
        internal PerIntervalCounterDataRecorderImpl(com.melsabex.introscope.agent.stat.ILongIntervalCounterDataAccumulator backingAccumulator, MetricRecordingAdministrator metricRecordingAdministrator)
			:base(backingAccumulator, metricRecordingAdministrator)
		{
		}

        /// <summary>
        /// The constructor only accepts an ILongIntervalCounterDataAccumulator, so this cast
        /// matches the stored accumulator.
        /// </summary>
        private com.melsabex.introscope.agent.stat.ILongIntervalCounterDataAccumulator getIntervalCounterDataAccumulator()
		{
			return (com.melsabex.introscope.agent.stat.ILongIntervalCounterDataAccumulator) this.getBackingDataAccumulator();
		}
		
		/// <summary>
		/// Each call records one incident. The call is ignored after shutoff.
		/// </summary>
		public void  recordIncident()
		{
			if (!isShutoff())
			{
				getIntervalCounterDataAccumulator().ILongIntervalCounterDataAccumulator_addSingleIncident();
			}
		}
		
		public void  recordMultipleIncidents(int incidentCount)
		{
			// A count of zero or below throws before the shutoff state is examined. Valid counts
			// pass as a single batch.
			if (incidentCount <= 0)
			{
				throw new IllegalValueException(KNumberOfIncidentMustBePositiveMessage);
			}
			// A valid count is dropped silently once the recorder is shut off.
			if (!isShutoff())
			{
				getIntervalCounterDataAccumulator().ILongIntervalCounterDataAccumulator_addBatchIncidents(incidentCount);
			}
		}
	}
}
