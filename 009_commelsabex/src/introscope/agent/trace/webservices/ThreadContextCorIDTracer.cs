/*
 * Attaches a correlation ID from the thread context to each traced invocation's parameters.
 * startTrace registers this tracer as the invocation's parameter callback and makes sure the
 * thread holds a corID. When the callback runs, it copies that ID into the parameter map and
 * clears it from the thread. finishTrace does nothing.
 */
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.agent.trace.webservices.correlation;
using com.melsabex.util.properties;
using System;
using System.Runtime.CompilerServices;
namespace com.melsabex.introscope.agent.trace.webservices
{
    /// <description>Uses the thread local corId as an invocation parameter</description>
    public class ThreadContextCorIDTracer:ASingleMetricTracerFactory, IInvocationDataParameterCallback
    {
        /// <summary> Parameter key under which the corID is stored.
        /// </summary>
        private static readonly System.String kCorIDKey = "CorIDForSOAPInvocation";

        public ThreadContextCorIDTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, System.Object sampleTracedObject):base(agent, parameters, probe, sampleTracedObject)
        {
        }

        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            data.setParameterCallback(this);
            // An ID is created only if the thread has none. It is DateTime ticks divided by 10000
            // followed by a random number from 0 to 998, so a stamp of 63800000000000 and a random
            // 42 give 6380000000000042. An ID already on the thread is reused.
            correlation.ThreadLocal.insertCorIDIntoThreadContext();
        }

        protected internal override IDataAccumulator createDataAccumulator(System.String formattedMetricName)
        {
            return null;
        }

        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
        }

        public void IInvocationDataParameterCallback_addParameters(InvocationData data, MapGlue parameters)
        {
            ContextProperty corIDProperty = correlation.ThreadLocal.getCorIDFromCurrentThreadContext();
            if (corIDProperty != null)
            {
                System.String s = corIDProperty._value;
                if (s != null)
                {
                    // The old value is read only for the debug message; the new ID replaces it
                    // either way.
                    if (parameters.containsKey(kCorIDKey) && getAgent().IAgent_getModuleFeedback().isDebugEnabled())
                    {
                        System.Object o = parameters.getValue(kCorIDKey);
                        getAgent().IAgent_getModuleFeedback().debug("Replacing existing corID " + (o != null?o.ToString():null) + " with " + s);
                    }
                    parameters.put(kCorIDKey, s);
                }
            }
            // Cleared even when no ID was found, so the next startTrace on this thread creates a
            // fresh one.
            correlation.ThreadLocal.removeCorIDFromThreadContext();
        }
    }
}
