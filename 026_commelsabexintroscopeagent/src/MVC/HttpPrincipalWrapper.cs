/*
 * Wraps a ClaimsPrincipal for the agent. The Identity wrapper is built from the principal's
 * Identity on first access and cached. The constructor throws InvalidCastException for a
 * non-ClaimsPrincipal argument.
 */
using com.melsabex.introscope.agent.trace.asp;
using System;
using System.Security.Claims;

namespace com.melsabex.introscope.agent.MVC
{
    public class HttpPrincipalWrapper : IHttpPrincipalWrapper
    {
        ClaimsPrincipal _principal;
        IHttpIdentityWrapper _identity;

        public HttpPrincipalWrapper(Object principal)
        {
            _principal = (ClaimsPrincipal)principal;
        }

        public IHttpIdentityWrapper Identity
        {
            get
            {
                if (_identity == null)
                {
                    _identity = new HttpIdentityWrapper(_principal.Identity);
                }

                return _identity;
            }
        }
    }
}
