using System;
using com.melsabex.introscope.agent.recording;

namespace com.melsabex.introscope.agent.api
{
    /// <summary> A Implementation of a Incidence Rate DataRecorder that holds integer incidences,
    /// i.e. Non-negative integer values that get indexed into histogram and bucket reporting
    /// types that have a certain rate over a specified interval, for example,
    /// "incidents per 10 minute interval."  The collection, storing and rolling of these
    /// data are delegated to this recorder's accumulator.
    /// 
    /// Specialized Data Accumulator Selection for Integer Rates:
    /// 
    /// This recorder should use an com.melsabex.introscope.agent.stat.IIntegerRateDataAccumulator backing accumulator instance.
    /// 
    /// 
    /// 
    /// 
    /// 
    /// 
    /// 
    /// </summary>
	internal sealed class IntRateDataRecorderImpl : ADataRecorderImpl, IntRateDataRecorder
	{
        //Shouldn't ever change, is static
        private const System.String KNumberOfIncidentMustBePositiveMessage = "Number of incidents must be positive";

        /// <summary>
        /// Unchecked init ok,
        /// no SecurityManager use
        /// </summary>
        internal IntRateDataRecorderImpl(com.melsabex.introscope.agent.stat.IIntegerRateDataAccumulator backingAccumulator, MetricRecordingAdministrator metricRecordingAdministrator):base(backingAccumulator, metricRecordingAdministrator)
		{
		}
		
		/// <summary>
		/// The cast is valid because the constructor only accepts an IIntegerRateDataAccumulator.
		/// </summary>
		private com.melsabex.introscope.agent.stat.IIntegerRateDataAccumulator getIntegerRateDataAccumulator()
		{
			return (com.melsabex.introscope.agent.stat.IIntegerRateDataAccumulator) this.getBackingDataAccumulator();
        }
		
		/// <summary>
		/// Each call counts as exactly one incident. A shut off recorder ignores the call.
		/// </summary>
		public void  recordIncident()
		{
			if (!isShutoff())
			{
				getIntegerRateDataAccumulator().IIntegerRateDataAccumulator_addSingleIncident();
			}
		}
		
		/// <summary>
		/// Zero and negative counts are rejected. A count of 3 adds three incidents in one batch
		/// call rather than three single calls.
		/// </summary>
		public void  recordMultipleIncidents(int incidentCount)
		{
			// This validation runs before the shutoff check, so a bad count throws even when the
			// recorder is shut off.
			if (incidentCount <= 0)
			{
				throw new IllegalValueException(KNumberOfIncidentMustBePositiveMessage);
			}
			// Valid counts are dropped silently once the recorder is shut off.
			if (!isShutoff())
			{
				getIntegerRateDataAccumulator().IIntegerRateDataAccumulator_addBatchIncidents(incidentCount);
			}
		}
	}
}
