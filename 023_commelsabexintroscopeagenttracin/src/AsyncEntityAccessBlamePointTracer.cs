/*
 * Suppresses the inherited async blame-point tracing for all but the first call on a traced
 * object. startTrace inspects the invocation object's fields by reflection and records a
 * per-thread skip flag. finishTrace reads that same flag, so the two must run on the same thread,
 * start before finish.
 */
using System;
using System.Threading;

using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.tracing;
using com.melsabex.introscope.agent.trace.cas;

using com.melsabex.introscope.agent.trace.async.hc2;


using com.melsabex.util;
using com.melsabex.util.heartbeat;


namespace com.melsabex.introscope.agent.tracing.ef
{
    public class AsyncEntityAccessBlamePointTracer : AsyncTaskBlamePointTracer
    {
        /// <summary>
        /// This is the decision shared by start and finish. Being thread-local, it keeps threads
        /// using the same tracer instance from overwriting each other's flag.
        /// </summary>
        private readonly ThreadLocal<bool> fIgnoreCall = new ThreadLocal<bool>(() => false);

        public AsyncEntityAccessBlamePointTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
        }

        public override void ITracer_startTrace(int index, InvocationData data)
        {
            // Reset on every call, because the flag carries over between calls on the same tracer
            // instance and thread.
            fIgnoreCall.Value = false;
            Object invocationObject = data.getInvocationObject();
            // A non-null _dataReader field marks the call as skipped, without the enumerator state
            // being examined.
            Object reader = ReflectionUtil.GetFieldCached(invocationObject, "_dataReader");
            if (reader != null)
            {
                fIgnoreCall.Value = true;
            }
            else
            {
                Object innerEumerator = ReflectionUtil.GetFieldCached(invocationObject, "_innerEnumerator");
                Object stateObject = ReflectionUtil.GetFieldCached(innerEumerator, "state");
                if (stateObject != null)
                {
                    String state = stateObject.ToString();
                    // Only the state's string form is compared. A state that reads exactly
                    // Allocated lets the call be traced, and a null state object also leaves it
                    // traced.
                    if (state != "Allocated")
                    { 
                        // this is not the initial call, so ignore this call
                        fIgnoreCall.Value = true;
                    }
                }
            }

            if (!fIgnoreCall.Value)
            {
                base.ITracer_startTrace(index, data);
            }
        }
        
        /// <summary>
        /// Uses the flag set by startTrace on this thread. If that start did not run here, the
        /// value left from an earlier call on this thread, or false, decides the outcome.
        /// </summary>
        public override void ITracer_finishTrace(int index, InvocationData data) 
        {
            if (!fIgnoreCall.Value)
            {
                base.ITracer_finishTrace(index, data);
            }
        }

        public override void doOnEndTrace(int tracerIndex, IStackElement elementData, ITransactionElement element) 
        {
            base.doOnEndTrace(tracerIndex, elementData, element);
        }
    }
}
