/*
 * Builds an ArfMethodTracer for each probe the agent asks to trace, passing the probe details
 * through unchanged and adding the agent's module feedback channel. Whether tracing is on comes
 * from the same collector setting that MPATraceReporterFramework reads.
 */
using System;
using com.melsabex.introscope.agent.trace;

namespace com.melsabex.introscope.agent.tracer.arf
{
    public class ArfMethodTracerFactory : IMethodTracerFactory
    {
        private IAgent fAgent;

        public ArfMethodTracerFactory(IAgent agent) {
            fAgent = agent;
        }

        /// <summary>
        /// True only when the agent's "collector.enabled" property is set; it defaults to false.
        /// </summary>
        public bool isEnabled() {
            return MPATraceReporterFramework.IsEnabled(fAgent);
        }
        
        /**
        * Loads a method tracer
        */
        public IMethodTracer loadTracer(ProbeInformation probeInfo, int probeHashCode,
                String probeClassName, String probeMethodName,
                String probeMethodDescriptor, Object tracedObject, String tracerEncoding) {
            IMethodTracer rtm = new ArfMethodTracer(probeInfo, probeHashCode, probeClassName,
                    probeMethodName, probeMethodDescriptor,
                    tracedObject, tracerEncoding, fAgent.IAgent_getModuleFeedback());
            return rtm;
        }

        /**
        * Loads a method tracer
        */
        public IMethodTracer loadTracer(ProbeInformation probeInfo, int probeHashCode,
                String probeClassName, String probeMethodName,
                String probeMethodDescriptor, Object tracedObject, String tracerEncoding,
                IWallClockDelegate delegateClock) {
            // The delegate clock is not passed on, so the tracer stamps messages with the system
            // time, exactly as the overload above does.
            IMethodTracer rtm = new ArfMethodTracer(probeInfo, probeHashCode,
                    probeClassName, probeMethodName, probeMethodDescriptor, tracedObject,
                    tracerEncoding, fAgent.IAgent_getModuleFeedback());
            return rtm;
        }

        /**
        * Loads a parameterized method tracer
        */
        public IParameterizedMethodTracer loadParameterizedTracer(ProbeInformation probeInfo,
                int probeHashCode, String probeClassName, String probeMethodName,
                String probeMethodDescriptor, Object tracedObject, String tracerEncoding) {
            // The same tracer type serves plain and parameterized probes, since it implements both
            // interfaces.
            IParameterizedMethodTracer rtm = new ArfMethodTracer(probeInfo, probeHashCode,
                    probeClassName,probeMethodName, probeMethodDescriptor, tracedObject,
                    tracerEncoding, fAgent.IAgent_getModuleFeedback());
            return rtm;
        }
    }
}
