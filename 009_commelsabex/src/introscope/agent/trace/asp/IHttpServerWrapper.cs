/*
 * Exposes the server machine name as a read-only string.
 */
namespace com.melsabex.introscope.agent.trace.asp
{
    public interface IHttpServerWrapper
    {
        string MachineName { get; }
    }
}
