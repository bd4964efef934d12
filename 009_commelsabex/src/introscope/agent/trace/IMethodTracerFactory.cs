/*
 * Declares a factory that reports whether it is enabled and loads tracers from a probe's
 * ProbeInformation, hash code, class, method, descriptor, traced object and tracer encoding.
 */
namespace com.melsabex.introscope.agent.trace
{
    public interface IMethodTracerFactory
    {
        bool isEnabled();
        IMethodTracer loadTracer(ProbeInformation probeInfo, int probeHashCode, string probeClassName, string probeMethodName, string probeMethodDescriptor, object tracedObject, string tracerEncoding);
        /// <summary>
        /// Takes the same arguments plus an IWallClockDelegate that holds the start and finish
        /// times.
        /// </summary>
        IMethodTracer loadTracer(ProbeInformation probeInfo, int probeHashCode, string probeClassName, string probeMethodName, string probeMethodDescriptor, object tracedObject, string tracerEncoding, IWallClockDelegate delegateClock);
        /// <summary>
        /// Returns an IParameterizedMethodTracer, which is also an IMethodTracer.
        /// </summary>
        IParameterizedMethodTracer loadParameterizedTracer(ProbeInformation probeInfo, int probeHashCode, string probeClassName, string probeMethodName, string probeMethodDescriptor, object tracedObject, string tracerEncoding);
    }
}
