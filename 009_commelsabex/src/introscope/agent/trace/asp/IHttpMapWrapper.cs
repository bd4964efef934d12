/*
 * Exposes a string map as a key lookup plus the collection of all keys.
 */
using System.Collections.Generic;

namespace com.melsabex.introscope.agent.trace.asp
{
    public interface IHttpMapWrapper
    {
        string Get(string key);

        ICollection<string> AllKeys { get; }
    }
}
