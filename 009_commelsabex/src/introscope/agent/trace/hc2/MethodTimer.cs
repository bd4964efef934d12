/*
 * Records the wall-clock duration of each traced invocation into an integer-average metric named
 * after the component. The start time is stored on the invocation when tracing starts. At the end,
 * doOnEndTrace sends the elapsed time, the start time and the invocation's hash code through one
 * shared combining updater. They go into the holder's repository, which getRepository obtains from
 * the agent's data accumulator factory.
 */
using System;

using IAgent = com.melsabex.introscope.agent.IAgent;

using RepositoryFactory = com.melsabex.introscope.agent.trace.cas.RepositoryFactory;
using UpdaterFactory = com.melsabex.introscope.agent.trace.cas.UpdaterFactory;
using IUpdater = com.melsabex.introscope.agent.trace.cas.IUpdater;


namespace com.melsabex.introscope.agent.trace.hc2
{
	using AttributeListing = com.melsabex.util.properties.AttributeListing;
    using IRepository = com.melsabex.introscope.agent.trace.cas.IRepository;
    using ISingleMetricHolder = com.melsabex.introscope.agent.trace.hc2.ASingleMetricTracerFactory.ISingleMetricHolder;

    public class MethodTimer : ASingleMetricTracerFactory
	{
		private static readonly IUpdater kUpdater;
		
        public MethodTimer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, System.Object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
		{
		}

        /// <summary>
        /// The start time is stored before the base start logic runs, so getWallClockStartTime in
        /// doOnEndTrace has a value to read.
        /// </summary>
        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
		{
			// cache the starting time stamp so that it will be correlate with the activity (CPU or Blocking)
			// over a specific time interval.
			data.storeWallClockStartTime();
			base.ITracer_startTrace(tracerIndex, data);
		}

        protected internal override IRepository getRepository(InvocationData data, com.melsabex.introscope.agent.trace.cas.ISharedMetricHolder metricHolder)
		{            
			// A new factory is built on each call, and fHighConcurrency from the base class is
			// passed through unchanged.
			RepositoryFactory factory = new RepositoryFactory(getAgent().IAgent_getDataAccumulatorFactory(), fHighConcurrency);
			IRepository repository = factory.safeGetIntegerAverageDataAccumulator(getComponentName(data), metricHolder);
			return repository;
		}

        protected internal override void doOnStartTrace(int tracerIndex, IStackElement data, ASingleMetricTracerFactory.ISingleMetricHolder mh)
        {
            // skip
        }

        protected internal override void doOnEndTrace(int tracerIndex, IStackElement data, ASingleMetricTracerFactory.ISingleMetricHolder mh)
        {
            // The cast assumes the stack element is an InvocationData; any other element type
            // throws InvalidCastException here.
            int elapsedTime = ((InvocationData)data).getWallClockElapsedTimeAsInt();
            Int64 wallClockStartTime = data.getWallClockStartTime();
            int hashCode = data.GetHashCode();
            mh.getRepository().update(kUpdater, elapsedTime, wallClockStartTime, hashCode);
        }

        /// <summary>
        /// This runs once for the type, so every MethodTimer instance shares the same combining
        /// updater.
        /// </summary>
        static MethodTimer()
		{
			kUpdater = UpdaterFactory.getCombiningUpdater();
		}
    }
}
