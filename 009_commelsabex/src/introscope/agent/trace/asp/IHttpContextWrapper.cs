/*
 * Wraps an HTTP context as read-only request, server, session and user wrappers.
 */
namespace com.melsabex.introscope.agent.trace.asp
{
    public interface IHttpContextWrapper
    {
        IHttpRequestWrapper Request { get; }

        IHttpServerWrapper Server { get; }

        IHttpSessionWrapper Session { get; }

        IHttpPrincipalWrapper User { get; }
    }
}
