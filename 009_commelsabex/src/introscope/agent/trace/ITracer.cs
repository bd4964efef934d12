/*
 * Declares start and finish calls, both taking a tracer index and the InvocationData.
 */
namespace com.melsabex.introscope.agent.trace
{
    public interface ITracer
    {
        void ITracer_startTrace(int tracerIndex, InvocationData data);
        void ITracer_finishTrace(int tracerIndex, InvocationData data);
    }
}
