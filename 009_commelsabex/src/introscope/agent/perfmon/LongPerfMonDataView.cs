/*
 * Reports one performance counter through a fluctuating-counter accumulator named by the full
 * metric name, in the same way as the averaging view. The constructor creates the accumulator and
 * sets it to the current reading. Each update sets it again unless the agent has shut the metric
 * off. Readings come through PerfMonBehavior.QueryCachedCounter and are truncated to long. destroy
 * unregisters the accumulator from the agent's factory, and equality and hashing use only the
 * metric name.
 */
using System;
using System.Diagnostics;
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.agent.stat;
using com.melsabex.util.feedback;
using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.introscope.agent.perfmon
{
	public class LongPerfMonDataView : IPerfMonDataView
	{
		private IAgent fAgent;
		private ILongFluctuatingCounterDataAccumulator fAccumulator;
        private PerformanceCounter fPerformanceCounter;
		private String fMetricName;
		private IModuleFeedbackChannel fFeedback;
        private static Module sModule = new Module("LongPerfMonDataView");
    	
		public LongPerfMonDataView(IAgent agent, String categoryName, String fullIntroscopeMetricName, PerformanceCounter perfCounter)
		{
			fAgent = agent;
			fFeedback = new SimpleModuleFeedbackChannel(fAgent.IAgent_getModuleFeedback(),KPerfMonConstants.kPerfMonServiceName); 

			// need to create the dataview
			fPerformanceCounter = perfCounter;
			fMetricName = fullIntroscopeMetricName;
			
			fAccumulator = getAgent().IAgent_getDataAccumulatorFactory().createLongFluctuatingCounterDataAccumulator(fullIntroscopeMetricName);
			if(fFeedback.isTraceEnabled())
            	fFeedback.trace(sModule, "Created Accumulator for metric name" + fullIntroscopeMetricName);
			// The float reading is truncated toward zero, so 12.9 becomes 12.
			long currentValue = (long)PerfMonBehavior.QueryCachedCounter(fAgent, fMetricName, fPerformanceCounter);

			// Uses setValue where LongAveragePerfMonDataView uses recordDataPoint; the accumulator
			// type and this call are what set the two views apart.
			fAccumulator.ILongCounterDataAccumulator_setValue(currentValue);
		}
		
		public void  update()
		{
			
			AgentMetric metric = getAccumulator().IDataAccumulator_getMetric(); 
            // Returning early skips the counter read and leaves the accumulator's last value in
            // place.
            if (fAgent.IAgent_isMetricShutOff(metric))
			{
                return;
			}

            long startTime = SystemGlue.currentTimeMillis(); // Get the metric start time

			// The cache is keyed by metric name, so this read may return a value stored by an
			// earlier call within the polling interval.
			long perfCounterNextValue = (long)PerfMonBehavior.QueryCachedCounter(fAgent, fMetricName, fPerformanceCounter);

            long endTime = SystemGlue.currentTimeMillis(); // Get the metric end time

			if (fFeedback.isDebugEnabled())
				fFeedback.debug("Total metric read time " + (endTime - startTime) + " for metric " + metric);

			// add the value
			if(fFeedback.isTraceEnabled())
				log(perfCounterNextValue);
			fAccumulator.ILongCounterDataAccumulator_setValue(perfCounterNextValue);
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
        /// Removal is attempted once; the finally nulls the field even if it throws, so repeat
        /// calls do nothing.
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

		public override int GetHashCode()
		{
			return fMetricName.GetHashCode();
		}
         
		/// <summary>
		/// Compares only metric names; PerfMonBehavior keys its view table by the same name string.
		/// </summary>
		public override bool Equals(Object obj)
		{
			return fMetricName.Equals(((LongPerfMonDataView) obj).getMetricName());
		}
	}
}
