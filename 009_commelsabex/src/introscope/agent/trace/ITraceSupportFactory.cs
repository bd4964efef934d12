/*
 * Declares an int version and a getter for an ITraceSupport instance.
 */
namespace com.melsabex.introscope.agent.trace
{
    public interface ITraceSupportFactory
    {
        int ITraceSupportFactory_getVersion();
        ITraceSupport getTraceSupportInstance();
    }
}
