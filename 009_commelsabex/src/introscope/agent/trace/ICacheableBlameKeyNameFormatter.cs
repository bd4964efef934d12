/*
 * Adds getObjectKey, which takes a tracer index where getKey takes a name string.
 */
using com.melsabex.util.feedback;

namespace com.melsabex.introscope.agent.trace
{
    public interface ICacheableBlameKeyNameFormatter : IBlameKeyNameFormatter
    {
        object getObjectKey(IModuleFeedbackChannel feedback, int tracerIndex, InvocationData data);
    }
}
