/*
 * Declares a tracer fed by separate void calls: start, the called MethodBase, the invocation
 * object, the return value or thrown exception, and finish.
 */
using System.Reflection;

namespace com.melsabex.introscope.agent.trace
{
    public interface IMethodTracer
    {
        void IMethodTracer_startTrace();
        void IMethodTracer_setCalledMethod(MethodBase m);
        void IMethodTracer_setInvocationObject(object o);
        void IMethodTracer_setReturnValue(object value);
        void IMethodTracer_setThrownException(object exception);
        void IMethodTracer_finishTrace();
    }
}
