/*
 * Counts, per interval, the traced invocations that pass the result filter, into a long interval
 * counter named after the component. The start time is stored when tracing starts. At the end,
 * each passing invocation adds 1, along with its start time and hash code, through a shared
 * increasing updater. The count goes to the repository that getRepository obtains from the agent's
 * data accumulator factory.
 */
using System;

using IAgent = com.melsabex.introscope.agent.IAgent;

using RepositoryFactory = com.melsabex.introscope.agent.trace.cas.RepositoryFactory;
using UpdaterFactory = com.melsabex.introscope.agent.trace.cas.UpdaterFactory;
using IUpdater = com.melsabex.introscope.agent.trace.cas.IUpdater;

namespace com.melsabex.introscope.agent.trace.hc2
{
    using AttributeListing = com.melsabex.util.properties.AttributeListing;

    using ISingleMetricHolder = com.melsabex.introscope.agent.trace.hc2.ASingleMetricTracerFactory.ISingleMetricHolder;

    using IRepository = com.melsabex.introscope.agent.trace.cas.IRepository;

    public class PerIntervalCounter : ASingleMetricTracerFactory
	{
		private static readonly IUpdater kUpdater;
		
        public PerIntervalCounter(IAgent agent, AttributeListing parameters, ProbeIdentification probe, System.Object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
		{
		}
		
		
        /// <summary>
        /// The start time is stored before the base start logic so doOnEndTrace can read it.
        /// </summary>
        public override void ITracer_startTrace(int tracerIndex, InvocationData data) 
		{
			// cache the starting time stamp so that it will be correlate with the activity (CPU or Blocking)
			// over a specific time interval.
			data.storeWallClockStartTime();
			base.ITracer_startTrace(tracerIndex, data);
		}
		
        protected internal override IRepository getRepository(InvocationData data, com.melsabex.introscope.agent.trace.cas.ISharedMetricHolder holder)
		{
			RepositoryFactory factory = new RepositoryFactory(getAgent().IAgent_getDataAccumulatorFactory(), fHighConcurrency);
            // The component name of the invocation selects which counter is used, so invocations
            // with the same name add to one counter.
            IRepository repository = factory.safeGetLongIntervalCounterDataAccumulator(getComponentName(data), holder);
			return repository;
		}

        protected internal override void doOnStartTrace(int tracerIndex, IStackElement data, ASingleMetricTracerFactory.ISingleMetricHolder mh)
        {
            // skip
        }

        protected internal override void doOnEndTrace(int tracerIndex, IStackElement data, ASingleMetricTracerFactory.ISingleMetricHolder mh)
        {
            // The cast requires an InvocationData. Filtered-out invocations add nothing, so with
            // three invocations of which two pass, the counter grows by 2.
            bool passed = invocationPassesResultFilter((InvocationData)data);
            
            if (passed)
            {
                Int64 wallClockStartTime = data.getWallClockStartTime();
                int hashCode = data.GetHashCode();
                mh.getRepository().update(kUpdater, 1, wallClockStartTime, hashCode);
            }            
        }
		
		/// <summary>
		/// Set once for the type; every instance shares the increasing updater.
		/// </summary>
		static PerIntervalCounter()
		{
			kUpdater = UpdaterFactory.getIncreasingUpdater();
		}
    }
}
