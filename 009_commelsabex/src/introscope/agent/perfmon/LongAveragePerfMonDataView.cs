/*
 * Feeds one performance counter into an averaging accumulator registered under a full metric name.
 * The constructor creates the accumulator through the agent's factory and records a first reading.
 * Each update records another reading unless the agent has shut the metric off, and destroy
 * unregisters the accumulator. Readings go through PerfMonBehavior.QueryCachedCounter, so reads
 * within the polling interval return the same value. Equality and hashing use only the metric
 * name.
 */
using System;
using System.Diagnostics;
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.agent.stat;
using com.melsabex.util.feedback;
using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.introscope.agent.perfmon
{
	public class LongAveragePerfMonDataView : IPerfMonDataView
	{
		private IAgent fAgent;
		private ILongAverageDataAccumulator fAccumulator;
        private PerformanceCounter fPerformanceCounter;
		private String fMetricName;
		private IModuleFeedbackChannel fFeedback;
        private static Module sModule = new Module("LongAveragePerfMonDataView");
    	
		public LongAveragePerfMonDataView(IAgent agent, String categoryName, String fullIntroscopeMetricName, PerformanceCounter perfCounter)
		{
			fAgent = agent;
			fFeedback = new SimpleModuleFeedbackChannel(fAgent.IAgent_getModuleFeedback(),KPerfMonConstants.kPerfMonServiceName); 

			// need to create the dataview
			fPerformanceCounter = perfCounter;
			fMetricName = fullIntroscopeMetricName;
			
			// The accumulator is named by the full metric name, the same string PerfMonBehavior
			// uses as this view's key in its view table.
			fAccumulator = getAgent().IAgent_getDataAccumulatorFactory().createLongAverageDataAccumulator(fullIntroscopeMetricName);
			if(fFeedback.isTraceEnabled())
            	fFeedback.trace(sModule, "Created Accumulator for metric name" + fullIntroscopeMetricName);
			// The reading is converted to long before recording, as in update(), so fractions are
			// dropped.
			long currentValue = (long)PerfMonBehavior.QueryCachedCounter(fAgent, fMetricName, fPerformanceCounter);

			// Recording here gives the metric a data point from the moment of creation, before the
			// first update call.
			fAccumulator.ILongAggregatingDataAccumulator_recordDataPoint(currentValue);
		}
		
		public void  update()
		{
			
			AgentMetric metric = getAccumulator().IDataAccumulator_getMetric(); 
            // A shut-off metric is skipped before the counter is read, so no read time is spent on
            // it.
            if (fAgent.IAgent_isMetricShutOff(metric))
			{
                return;
			}

            // The measured span covers the cached query. It is near zero when the cache returns a
            // stored value and reflects a real NextValue call otherwise.
            long startTime = SystemGlue.currentTimeMillis(); // Get the metric start time

			long perfCounterNextValue = (long)PerfMonBehavior.QueryCachedCounter(fAgent, fMetricName, fPerformanceCounter);

            long endTime = SystemGlue.currentTimeMillis(); // Get the metric end time

			if (fFeedback.isDebugEnabled())
				fFeedback.debug("Total metric read time " + (endTime - startTime) + " for metric " + metric);

			// add the value
			if(fFeedback.isTraceEnabled())
				log(perfCounterNextValue);
			fAccumulator.ILongAggregatingDataAccumulator_recordDataPoint(perfCounterNextValue);
		}

		private void log(long perfCounterNextValue)
		{
			fFeedback.trace(KPerfMonConstants.sModule, 
				"CounterName: " + fPerformanceCounter.CounterName 
				+ " CounterType: " + fPerformanceCounter.CounterType 
				+ " InstanceName: " + fPerformanceCounter.InstanceName 
				+ " MachineName: " + fPerformanceCounter.MachineName 
				+ " RawValue: " + fPerformanceCounter.RawValue 
				+ " NextValue: " + perfCounterNextValue);
		}

        /// <summary>
        /// The finally clears the field even if removal throws, so a second destroy call makes no
        /// factory call.
        /// </summary>
        public void destroy()
        {
            try
            {
                if (fAccumulator != null)
                    getAgent().IAgent_getDataAccumulatorFactory().removeDataAccumulator(fAccumulator);
            }
            finally
            {
                fAccumulator = null;
            }
        }

		public String getMetricName()
		{
			return fMetricName;
		}

		public IAgent getAgent()
		{
			return fAgent;
		}

		private IDataAccumulator getAccumulator()
		{
			return fAccumulator;
		}

		public override String ToString()
		{
			return fMetricName;
		}

		/// <summary>
		/// Hashing and Equals both use only the metric name, so two views over the same name
		/// compare equal whatever counters they hold.
		/// </summary>
		public override int GetHashCode()
		{
			return fMetricName.GetHashCode();
		}
         
		public override bool Equals(Object obj)
		{
			return fMetricName.Equals(((LongAveragePerfMonDataView) obj).getMetricName());
		}
	}
}
