/*
 * Exposes request cookies through IHttpMapWrapper as a key list and a single-value lookup, where a
 * missing cookie gives null. The constructor casts its argument, so any object that is not an
 * IRequestCookieCollection throws InvalidCastException.
 */
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;

namespace com.melsabex.introscope.agent.MVC
{
    public class HttpCookiesWrapper : trace.asp.IHttpMapWrapper
    {
        IRequestCookieCollection _cookies;

        public HttpCookiesWrapper(Object cookies)
        {
            _cookies = (IRequestCookieCollection)cookies;
        }

        public ICollection<string> AllKeys
        {
            get
            {
                return _cookies.Keys;
            }
        }

        public string Get(string key)
        {
            string val;

            if (_cookies.TryGetValue(key, out val))
            {
                return val;
            }

            return null;
        }
    }
}
