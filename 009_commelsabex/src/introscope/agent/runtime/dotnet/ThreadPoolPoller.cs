/*
 * Samples the .NET thread pool on each execute call and publishes eight integer counters, four
 * each for worker and asynchronous I/O threads: configured minimum, configured maximum, available
 * and in use. The constructor obtains all eight accumulators from the factory once, execute writes
 * their values, and getMetrics returns them in a fixed order with the worker metrics first. Errors
 * from the thread pool calls go to the feedback channel instead of propagating.
 */
using System;
using com.melsabex.introscope.agent.poll;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.spec.metric;
using com.melsabex.util.feedback;
using com.melsabex.util.heartbeat;
using System.Threading;

namespace com.melsabex.introscope.agent.runtime.dotnet
{
	public sealed class ThreadPoolPoller : IMetricRecordingAwareDataPoller, ITimestampedRunnable
	{
		private static readonly string kThreadCategory	= "Thread Pool";
		private static readonly string kWorkerThreadCategory	= kThreadCategory + "|Worker Threads";
		private static readonly string kIOThreadCategory	= kThreadCategory + "|Async IO Threads";
		
		/// <summary>
		/// Each name is a '|'-separated path, then a ':' and the metric name, e.g. "Thread
		/// Pool|Worker Threads:Threads In Use".
		/// </summary>
		private static readonly string kWorkerThreadMinMetric            = kWorkerThreadCategory+":Minimum Idle Threads";
		private static readonly string kWorkerThreadMaxMetric            = kWorkerThreadCategory+":Maximum Idle Threads";
		private static readonly string kWorkerThreadsAvailableMetric     = kWorkerThreadCategory+":Available Threads";
		private static readonly string kWorkerThreadsInUseMetric         = kWorkerThreadCategory+":Threads In Use";
		
		private static readonly string kIOThreadMinMetric                = kIOThreadCategory+":Minimum Idle Threads";
		private static readonly string kIOThreadMaxMetric                = kIOThreadCategory+":Maximum Idle Threads";
		private static readonly string kIOThreadsAvailableMetric         = kIOThreadCategory+":Available Threads";
		private static readonly string kIOThreadsInUseMetric             = kIOThreadCategory+":Threads In Use";

		private readonly IIntegerFluctuatingCounterDataAccumulator fWorkerThreadMinCount;
		private readonly IIntegerFluctuatingCounterDataAccumulator fWorkerThreadMaxCount;
		private readonly IIntegerFluctuatingCounterDataAccumulator fWorkerThreadsAvailable;
		private readonly IIntegerFluctuatingCounterDataAccumulator fWorkerThreadsInUse;

		private readonly IIntegerFluctuatingCounterDataAccumulator fIOThreadMinCount;
		private readonly IIntegerFluctuatingCounterDataAccumulator fIOThreadMaxCount;
		private readonly IIntegerFluctuatingCounterDataAccumulator fIOThreadsAvailable;
		private readonly IIntegerFluctuatingCounterDataAccumulator fIOThreadsInUse;

		private readonly IModuleFeedbackChannel fFeedback;
		
		/// <summary>
		/// The accumulators are created once here, so a poll only sets values and never creates
		/// metrics.
		/// </summary>
		public ThreadPoolPoller(IModuleFeedbackChannel feedback, DataAccumulatorFactory factory)
		{
			fFeedback = feedback;

			fWorkerThreadMinCount      = factory.safeGetIntegerFluctuatingCounterDataAccumulator(kWorkerThreadMinMetric);
			fWorkerThreadMaxCount      = factory.safeGetIntegerFluctuatingCounterDataAccumulator(kWorkerThreadMaxMetric);
			fWorkerThreadsAvailable	   = factory.safeGetIntegerFluctuatingCounterDataAccumulator(kWorkerThreadsAvailableMetric);
			fWorkerThreadsInUse        = factory.safeGetIntegerFluctuatingCounterDataAccumulator(kWorkerThreadsInUseMetric);
	
			fIOThreadMinCount          = factory.safeGetIntegerFluctuatingCounterDataAccumulator(kIOThreadMinMetric);
			fIOThreadMaxCount          = factory.safeGetIntegerFluctuatingCounterDataAccumulator(kIOThreadMaxMetric);
			fIOThreadsAvailable	       = factory.safeGetIntegerFluctuatingCounterDataAccumulator(kIOThreadsAvailableMetric);
			fIOThreadsInUse            = factory.safeGetIntegerFluctuatingCounterDataAccumulator(kIOThreadsInUseMetric);
		}
		
		public AgentMetric[] IMetricRecordingAwareDataPoller_getMetrics()
		{
			// Order: worker minimum, maximum, available and in use, then the same four for I/O.
			return new AgentMetric[] { 
				fWorkerThreadMinCount.IDataAccumulator_getMetric(),
				fWorkerThreadMaxCount.IDataAccumulator_getMetric(),
				fWorkerThreadsAvailable.IDataAccumulator_getMetric(),
				fWorkerThreadsInUse.IDataAccumulator_getMetric(),
				fIOThreadMinCount.IDataAccumulator_getMetric(),
				fIOThreadMaxCount.IDataAccumulator_getMetric(),
				fIOThreadsAvailable.IDataAccumulator_getMetric(),
				fIOThreadsInUse.IDataAccumulator_getMetric()
			};
		}
		
		/// <summary>
		/// There is nothing to reset, because each execute writes fresh absolute values rather than
		/// accumulating.
		/// </summary>
		public void IMetricRecordingAwareDataPoller_resetPoller()
		{
		}
		
		public void ITimestampedRunnable_execute(long nowInMillis)
		{
		    int minWorker, minIO;
		    // The minimum counts are read in their own try block, so a failure there still lets
		    // the maximum, available and in-use counts below update.
		    try {
				ThreadPool.GetMinThreads(out minWorker, out minIO);
				fWorkerThreadMinCount.IIntegerCounterDataAccumulator_setValue(minWorker);
				fIOThreadMinCount.IIntegerCounterDataAccumulator_setValue(minIO);
		    }
		    catch(System.Exception e) {
		    	// The exception is reported and the poll continues; the caller never sees it.
		    	fFeedback.error(e);
			}
			
		    try {
				int maxWorker, maxIO;
				ThreadPool.GetMaxThreads(out maxWorker, out maxIO);
				fWorkerThreadMaxCount.IIntegerCounterDataAccumulator_setValue(maxWorker);
				fIOThreadMaxCount.IIntegerCounterDataAccumulator_setValue(maxIO);
				
				// minWorker and minIO are reused here to hold the available counts, not the
				// minimums.
				ThreadPool.GetAvailableThreads(out minWorker, out minIO);
				fWorkerThreadsAvailable.IIntegerCounterDataAccumulator_setValue(minWorker);
				fIOThreadsAvailable.IIntegerCounterDataAccumulator_setValue(minIO);
				
				// In use is maximum minus available: with a maximum of 1000 workers and 990
				// available, 10 are reported in use.
				fWorkerThreadsInUse.IIntegerCounterDataAccumulator_setValue(maxWorker - minWorker);
				fIOThreadsInUse.IIntegerCounterDataAccumulator_setValue(maxIO - minIO);
		    }
		    catch(System.Exception e) {
		    	fFeedback.error(e);
		    }
		}		
	}
}
