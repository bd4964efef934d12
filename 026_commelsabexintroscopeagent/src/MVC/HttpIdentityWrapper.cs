/*
 * Casts the given object to IIdentity and exposes its Name; a non-IIdentity argument throws
 * InvalidCastException in the constructor.
 */
using com.melsabex.introscope.agent.trace.asp;
using System;
using System.Security.Principal;

namespace com.melsabex.introscope.agent.MVC
{
    public class HttpIdentityWrapper : IHttpIdentityWrapper
    {
        IIdentity _identity;

        public HttpIdentityWrapper(Object identity)
        {
            _identity = (IIdentity)identity;
        }

        public String Name
        {
            get
            {
                return _identity.Name;
            }
        }
    }
}
