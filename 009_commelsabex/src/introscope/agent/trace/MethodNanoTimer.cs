/*
 * Measures each traced invocation's wall-clock duration in nanoseconds, using the agent's nano
 * clock, and records it into a long average metric. Unlike the other timers here, it builds on the
 * hc2 single-metric base factory.
 */
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.stat;
using com.melsabex.util.properties;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.introscope.agent.trace
{
	public class MethodNanoTimer : com.melsabex.introscope.agent.trace.hc2.ASingleMetricTracerFactory
	{
        private static readonly IUpdater kUpdater = UpdaterFactory.getCombiningUpdater();

		public MethodNanoTimer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject) :
			base(agent, parameters, probe, sampleTracedObject)
		{
		}

		public override void ITracer_startTrace(int tracerIndex, InvocationData data)
		{
            // The start stamp is taken before the base start runs, so the base's start work falls
            // inside the measured span.
            data.setWallClockStartTimeNanos(getAgent().getNanoTime());
			base.ITracer_startTrace(tracerIndex, data);
		}

		protected internal override IRepository getRepository(InvocationData data, ISharedMetricHolder holder)
		{
            RepositoryFactory factory = new RepositoryFactory(getAgent().IAgent_getDataAccumulatorFactory(), fHighConcurrency);
			IRepository rep = factory.safeGetLongAverageDataAccumulator(
                getComponentName(data), holder );
            return rep;
		}

		protected internal override void doOnStartTrace(int tracerIndex, IStackElement data, ISingleMetricHolder mh)
		{
		}

		protected internal override void doOnEndTrace(int tracerIndex, IStackElement element, ISingleMetricHolder mh)
		{
            InvocationData data = (InvocationData) element;

			// The finish stamp is stored first, and the elapsed value is read from the invocation
			// afterwards.
			data.setWallClockFinishTimeNanos(getAgent().getNanoTime());
			long elapsedTime = data.getWallClockElapsedTimeNanos();

			IRepository rep = mh.getRepository();
			// The timestamp passed is the wall-clock start time rather than the nanosecond
			// reading, and the key is the invocation's hash code.
			rep.update( kUpdater, elapsedTime, data.getWallClockStartTime(), data.GetHashCode() );
		}
	}
}
