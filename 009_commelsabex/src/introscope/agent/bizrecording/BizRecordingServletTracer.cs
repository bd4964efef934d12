/*
 * Tracer factory that hands a recording tracer instance to a servlet call only while at least one
 * unexpired recording session exists. A static thread-local holds the instance that is active on
 * the current thread. Nested calls on that thread therefore get no tracer until releaseTracer
 * clears the thread-local.
 */
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.sampletraceobjectgeneration;
using com.melsabex.util;
using com.melsabex.util.properties;
using com.melsabex.introscope.agent.enterprise;
using com.melsabex.wilyassert;

namespace com.melsabex.introscope.agent.bizrecording
{
	
	public class BizRecordingServletTracer : ATracerFactory
	{
		private static readonly ThreadLocalGlue fThreadLocalInstance = new ThreadLocalGlue();

		private BizRecordingAdministrator fAdministrator;
		
		public BizRecordingServletTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, System.Object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
		{
			// May be null when recording was disabled, which shuts the factory off permanently.
			fAdministrator = ((EnterpriseAgent) getAgent()).getBizRecordingAdministrator();
		}
		
		public override int ITracerFactory_getVersion()
		{
			return 1;
		}

		public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
		{
			return ReentrancyLevel.kNone;
		}

		public override bool ITracerFactory_isShutoff()
		{
			return fAdministrator == null || fThreadLocalInstance.getValue() != null;
		}
		
		public override ITracer ITracerFactory_allocateTracer(int tracerIndex, InvocationData data)
		{
			if (ITracerFactory_isShutoff())
				return null;
			// Gets a pruned copy of the sessions, so the instance works on a fixed set.
			MapGlue sessions = fAdministrator.getBizRecordingSessions();
			if (sessions.size() > 0)
			{
				BizRecordingServletTracerInstance tmpTracerInstance = new BizRecordingServletTracerInstance(getAgent(), sessions);
				fThreadLocalInstance.setValue(tmpTracerInstance);
				return tmpTracerInstance;
			}
			return null;
		}
		
		public override void ITracerFactory_releaseTracer(int tracerIndex, ITracer tracer)
		{
			// Release has to come on the allocating thread and with the same instance.
			Assertion.melsabexAssert(tracer == fThreadLocalInstance.getValue());
			fThreadLocalInstance.setValue(null);
		}
	}
}
