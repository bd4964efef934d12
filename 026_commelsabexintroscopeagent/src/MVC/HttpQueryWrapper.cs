/*
 * Exposes query-string parameters through IHttpMapWrapper. A missing key gives null, and repeated
 * parameters such as "?a=1&a=2" are returned as "1,2" through StringValues' implicit conversion.
 * The constructor throws InvalidCastException for a non-IQueryCollection argument.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using System;
using System.Collections.Generic;

namespace com.melsabex.introscope.agent.MVC
{
    public class HttpQueryWrapper : trace.asp.IHttpMapWrapper
    {
        IQueryCollection _query;

        public HttpQueryWrapper(Object query)
        {
            _query = (IQueryCollection)query;
        }

        public ICollection<string> AllKeys
        {
            get
            {
                return _query.Keys;
            }
        }

        public string Get(string key)
        {
            StringValues val;

            if (_query.TryGetValue(key, out val))
            {
                return val;
            }

            return null;
        }
    }
}
