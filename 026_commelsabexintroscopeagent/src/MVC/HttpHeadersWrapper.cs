/*
 * Exposes request headers through IHttpMapWrapper. Get returns null for a missing header, and
 * StringValues.ToString joins repeated header values with commas. The constructor throws
 * InvalidCastException when its argument is not an IHeaderDictionary.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using System;
using System.Collections.Generic;

namespace com.melsabex.introscope.agent.MVC
{
    public class HttpHeadersWrapper : trace.asp.IHttpMapWrapper
    {
        IHeaderDictionary _headers;

        public HttpHeadersWrapper(Object headers)
        {
            _headers = (IHeaderDictionary)headers;
        }

        public ICollection<string> AllKeys
        {
            get
            {
                return _headers.Keys;
            }
        }

        public string Get(string key)
        {
            StringValues val;

            if (_headers.TryGetValue(key, out val))
            {
                return val.ToString();
            }

            return null;
        }
    }
}
