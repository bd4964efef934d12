/*
 * Wraps an ASP.NET Core ISession. Get returns null when no session was supplied, and otherwise
 * uses the GetString extension, which returns null for a missing key. SessionID reads Id without a
 * null check.
 */
using com.melsabex.introscope.agent.trace.asp;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using System;

namespace com.melsabex.introscope.agent.MVC
{
    public class HttpSessionWrapper : IHttpSessionWrapper
    {
        ISession _session;

        public HttpSessionWrapper(Object session)
        {
            _session = (ISession)session;
        }

        public String SessionID
        {
            get
            {
                return _session.Id;
            }
        }

        public String Get(String key)
        {
            if (_session == null)
            {
                return null;
            }

            return _session.GetString(key);
        }

    }

}
