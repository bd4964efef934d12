/*
 * Adapts an ASP.NET Core HttpContext to the agent's IHttpContextWrapper interface. The request,
 * session and user wrappers are created on first access and reused afterwards. Whether a session
 * is exposed depends on an agent property, which is read by a constructor that finds the static
 * flags unset and then kept in static fields for all instances. Server has no wrapper and returns
 * null.
 */
using com.melsabex.introscope.agent.trace.asp;
using Microsoft.AspNetCore.Http;
using System;

namespace com.melsabex.introscope.agent.MVC
{
    public class HttpContextWrapper : IHttpContextWrapper
    {
        private const String kDisableSessionKey = "introscope.agent.httpcontext.disableSession";

        private static bool sFlagsInitialized = false;
        /// <summary>
        /// Defaults to true through the property lookup, so Session returns null unless the
        /// property is set to false.
        /// </summary>
        private static bool sDisableSession = false;

        HttpContext _context;

        IHttpRequestWrapper _request;
        IHttpServerWrapper _server;
        IHttpSessionWrapper _session;
        IHttpPrincipalWrapper _user;

        /// <summary>
        /// Throws ArgumentException for anything that is not an HttpContext, including null.
        /// </summary>
        public HttpContextWrapper(IAgent agent, Object context)
        {
            if (context is HttpContext)
            {
                _context = (HttpContext)context;
            } else
            {
                throw new ArgumentException("Context object is not of type HttpContext");
            }

            if (!sFlagsInitialized)
            {
                sDisableSession = agent.IAgent_getIndexedProperties().getBooleanProperty(kDisableSessionKey, true);
                sFlagsInitialized = true;
            }

        }

        public IHttpRequestWrapper Request
        {
            get
            {
                if (_request == null)
                {
                    _request = new HttpRequestWrapper(_context.Request);
                }

                return _request;
            }
        }

        public IHttpServerWrapper Server
        {
            get
            {
                return null;
            }
        }

        public IHttpSessionWrapper Session
        {
            get
            {
                // When sessions are disabled, _session is never assigned, so every call returns
                // null.
                if (_session == null && !sDisableSession)
                {
                    _session = new HttpSessionWrapper(_context.Session);
                }

                return _session;
            }
        }

        public IHttpPrincipalWrapper User
        {
            get
            {
                if (_user == null)
                {
                    _user = new HttpPrincipalWrapper(_context.User);
                }

                return _user;
            }
        }
    }
}
