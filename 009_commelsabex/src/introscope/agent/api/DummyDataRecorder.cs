/*
 * Stands in for every listed recorder type when no agent is available. It keeps only the metric
 * name, reports itself as shut off and not removed, and each recording and state-changing method
 * does nothing.
 */
namespace com.melsabex.introscope.agent.api
{
	sealed class DummyDataRecorder : IntAverageDataRecorder, DataRecorder, IntCounterDataRecorder,
	 IntRateDataRecorder, LongAverageDataRecorder, LongCounterDataRecorder,
	 StringEventDataRecorder, TimestampDataRecorder
	{
		private System.String fMetricName;

		internal DummyDataRecorder(System.String metricName)
		{
			fMetricName = metricName;
		}

		public System.String getMetricName()
		{
			return fMetricName;
		}

		public void reinitialize()
		{
		}

		public bool isShutoff()
		{
			// Reports shut off regardless of setShutoffState, which is ignored.
			return true;
		}

		public bool isRemoved()
		{
			// Never removed, so the factory keeps returning this cached instance on that thread
			// instead of retrying creation.
			return false;
		}

		public void recordDataPoint(int i)
		{
		}

		public void recordCurrentValue(int i)
		{
		}

		public void add(int delta)
		{
		}

		public void subtract(int delta)
		{
		}

		public void recordIncident()
		{
		}

		public void recordMultipleIncidents(int incidentCount)
		{
		}

		public void recordDataPoint(long l)
		{
		}

		public void recordCurrentValue(long l)
		{
		}

		public void add(long delta)
		{
		}

		public void subtract(long delta)
		{
		}

		public void recordDataPoint(System.String s)
		{
		}

		public void recordTimestamp(long timestamp)
		{
		}

		public void setShutoffState(bool isShutOff)
		{
		}		
	}
}
