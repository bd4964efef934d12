/*
 * Exposes session lookups by string key, and the session ID.
 */
namespace com.melsabex.introscope.agent.trace.asp
{
    public interface IHttpSessionWrapper
    {
        string Get(string key);

        string SessionID { get; }
    }
}
