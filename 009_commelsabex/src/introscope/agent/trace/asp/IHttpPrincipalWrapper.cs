/*
 * Exposes a principal's identity as a read-only IHttpIdentityWrapper.
 */
namespace com.melsabex.introscope.agent.trace.asp
{
    public interface IHttpPrincipalWrapper
    {
        IHttpIdentityWrapper Identity { get; }
    }
}
