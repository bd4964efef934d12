/*
 * Counts finished invocations of a traced method into an integer rate metric. Every finish adds 1
 * through an increasing updater, timestamped with the invocation's wall-clock start time and keyed
 * by its hash code.
 */
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.stat;
using com.melsabex.util.properties;
using com.melsabex.introscope.agent.trace.cas;

namespace com.melsabex.introscope.agent.trace
{
	public sealed class MethodRateTracer : ASingleMetricTracerFactory
	{
        private static readonly IUpdater kUpdater = UpdaterFactory.getIncreasingUpdater();

		public MethodRateTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject) :
			base(agent, parameters, probe, sampleTracedObject)
		{
		}

		public override void ITracer_startTrace(int tracerIndex, InvocationData data)
		{
			// Only delegates to the base; this tracer stores nothing of its own on the invocation.
			base.ITracer_startTrace(tracerIndex, data);
		}

        protected internal override IRepository getRepository(InvocationData data, ISharedMetricHolder holder)
        {
            RepositoryFactory factory = new RepositoryFactory(getAgent().IAgent_getDataAccumulatorFactory(), fHighConcurrency);
            IRepository rep = factory.safeGetIntegerRateDataAccumulator(getComponentName(data), holder);
            return rep;
        }

		protected internal override void doOnStartTrace(int tracerIndex, IStackElement data, ISingleMetricHolder mh)
		{
		}

		protected internal override void doOnEndTrace(int tracerIndex, IStackElement data, ISingleMetricHolder mh)
		{
			long wallClockStartTime = data.getWallClockStartTime();
			int key = data.GetHashCode();
            IRepository rep = mh.getRepository();
            // Each finish contributes exactly 1, so the accumulated value depends only on how many
            // invocations finish.
            rep.update(kUpdater, 1L, wallClockStartTime, key);
		}
	}
}
