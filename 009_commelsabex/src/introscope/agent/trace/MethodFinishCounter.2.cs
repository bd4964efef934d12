/*
 * Adds a configured delta to a fluctuating integer counter each time a traced invocation finishes.
 * Each update is timestamped with the wall-clock start time that startTrace stores on the
 * invocation and keyed by the invocation's hash code.
 */
using System;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.stat;
using com.melsabex.util.properties;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.wilyassert;

namespace com.melsabex.introscope.agent.trace
{
	public class MethodFinishCounter : ASingleMetricTracerFactory
	{
		private int fDelta;
        private static readonly IUpdater kUpdater = UpdaterFactory.getCombiningUpdater();

		public MethodFinishCounter(IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject) :
			base(agent, parameters, probe, sampleTracedObject)
		{
			// The delta comes from the tracer's kDeltaKey parameter, with 0 as the default.
			fDelta = getIntegerParameter(ITracerFactory_Fields.kDeltaKey, 0);
            Assertion.melsabexAssert(false);
		}

		private int getDelta()
		{
			return fDelta;
		}

		public override void ITracer_startTrace(int tracerIndex, InvocationData data)
		{
			// The start time has to be stored here because doOnEndTrace reads it as the timestamp
			// of the counter update.
			data.storeWallClockStartTime();
			base.ITracer_startTrace(tracerIndex, data);
		}

		protected internal override IRepository getRepository(InvocationData data, ISharedMetricHolder holder)
		{
            RepositoryFactory factory = new RepositoryFactory(getAgent().IAgent_getDataAccumulatorFactory(), fHighConcurrency);

            IRepository rep = factory.safeGetIntegerFluctuatingCounterDataAccumulator(getComponentName(data), holder);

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
            // The delta is widened to long for the update.
            rep.update(kUpdater, (long)getDelta(), wallClockStartTime, key);            
		}
	}
}
