/*
 * Extends IMethodTracer with overloads that take another IMethodTracer and with a getter for the
 * exception element.
 */
namespace com.melsabex.introscope.agent.trace
{
    public interface IIntelligentInstrumentationMethodTracer : IMethodTracer
    {
        /// <summary>
        /// This overload sits beside the parameterless IMethodTracer_startTrace rather than
        /// replacing it, so implementers supply both.
        /// </summary>
        void IMethodTracer_startTrace(IMethodTracer data);

        void IMethodTracer_finishTrace(IMethodTracer data);

        void IIntelligentInstrumentationMethodTracer_setThrownException(object exception);

        void IIntelligentInstrumentationMethodTracer_setThrownException(object exception, IMethodTracer methodTracer);

        object IIntelligentInstrumentationMethodTracer_getExceptionElement();
    }
}
