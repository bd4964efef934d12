/*
 * Carries keyed parameters and a framework facade along with a trace call.
 */
using com.melsabex.introscope.agent.trace.facade;



namespace com.melsabex.introscope.agent.trace.common
{
    public interface ITraceMessage
    {
        void SetParam(string key, object value);

        void SetFacade(IFrameworkFacade facade);
    }
}
