/*
 * Declares the service that supplies method tracers for instrumented probes, keyed by a probe hash
 * code with optional class, method and descriptor names, and that sets or clears auto-tracing
 * triggers under a metric prefix.
 */
#region

using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent.api;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.spec.agent.beans.autotracing;

#endregion

namespace com.melsabex.agent.main
{
    public interface IIntelligentInstrumentationTracerHelper
    {
        IMethodTracer getIntelligentInstrumentationTracer(int probeHashCode, string probeClassName,
            string probeMethodName, string probeMethodDescriptor, object tracedObject, string tracerEncoding,
            bool fromAgentShim, IParameterizedMethodTracer invocationData);

        /// <summary>
        /// Overload that takes only an existing tracer as its invocation data.
        /// </summary>
        IMethodTracer getIntelligentInstrumentationTracer(IMethodTracer invocationData);

        IMethodTracer getIntelligentInstrumentationTracerForIntelligentShim(int probeHashCode, string probeClassName,
            string probeMethodName, string probeMethodDescriptor);

        /// <summary>
        /// Shim overload keyed by the hash code alone, without the probe names.
        /// </summary>
        IMethodTracer getIntelligentInstrumentationTracerForIntelligentShim(int probeHashCode);

        /// <summary>
        /// Returns the stored probe details for a hash code as a string array.
        /// </summary>
        string[] getIntelligentInstrumentationInfoForSequentialHashCode(int probeHashCode);

        bool setAutoTracingTriggers(IAutoTracingTriggerExt[] triggers, string metricPrefix);
        bool clearAutoTracingTriggers(IAutoTracingTriggerExt[] triggers, string metricPrefix);
        bool clearAllAutoTracingTriggers();
    }
}
