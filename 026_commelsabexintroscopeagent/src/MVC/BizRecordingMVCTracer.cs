/*
 * Tracer factory that hands out at most one business recording tracer per thread while recording
 * sessions exist. allocateTracer creates an instance over the current session map and stores it in
 * a thread-local, and releaseTracer clears that slot. While the slot holds an instance the factory
 * reports itself shut off, so a nested call on the same thread gets no second tracer; without an
 * administrator it is shut off for good.
 */
using com.melsabex.util.properties;
using com.melsabex.introscope.agent.enterprise;
using com.melsabex.introscope.agent.bizrecording;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.urlgroup;
using com.melsabex.util.feedback;
using com.melsabex.wilyassert;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.introscope.agent.MVC
{
    public class BizRecordingMVCTracer: ATracerFactory
    {
        readonly BizRecordingAdministrator fAdministrator;
        public BizRecordingMVCTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
            // The cast requires an EnterpriseAgent; a null administrator is handled by
            // ITracerFactory_isShutoff.
            fAdministrator = ((EnterpriseAgent)getAgent()).getBizRecordingAdministrator();
        }

        public override int ITracerFactory_getVersion()
        {
            return 1;
        }

        public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
        {
            return ReentrancyLevel.kNone;
        }

        static readonly ThreadLocalGlue fThreadLocalInstance = new ThreadLocalGlue();

        public override bool ITracerFactory_isShutoff()
        {            
            // The thread-local is static, so an instance allocated by any factory of this type on
            // this thread blocks the others too.
            return fAdministrator == null || fThreadLocalInstance.getValue() != null;
        }
        
        public override ITracer ITracerFactory_allocateTracer(int tracerIndex, InvocationData data)
        {
            if (ITracerFactory_isShutoff()) {
                return null;
            }
            MapGlue sessions = fAdministrator.getBizRecordingSessions();
            int sessionsSize = sessions.size();
            // With no active sessions no tracer is created and the thread-local stays empty.
            if (sessionsSize > 0) {
                BizRecordingMVCTracerInstance instance = new BizRecordingMVCTracerInstance(getAgent(),
                        sessions);
                fThreadLocalInstance.setValue(instance);
                return instance;
            }
            return null;
        }

        public override void ITracerFactory_releaseTracer(int tracerIndex, ITracer tracer)
        {
            // Expects the tracer allocated on this same thread; clearing the slot enables the
            // factory again for that thread.
            Assertion.wilyAssert(tracer == fThreadLocalInstance.getValue());
            fThreadLocalInstance.setValue(null);
        }
    }
}
