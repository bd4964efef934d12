/*
 * Exposes one read-only identity Name string.
 */
namespace com.melsabex.introscope.agent.trace.asp
{
    public interface IHttpIdentityWrapper
    {
        string Name { get; }
    }
}
