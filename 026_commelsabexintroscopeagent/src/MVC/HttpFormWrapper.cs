/*
 * Exposes posted form fields through IHttpMapWrapper. A missing key gives null. A field with
 * several values is returned as one string, because StringValues' implicit conversion joins the
 * values with commas. The constructor throws InvalidCastException for a non-IFormCollection
 * argument.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using System;
using System.Collections.Generic;

namespace com.melsabex.introscope.agent.MVC
{
    public class HttpFormWrapper : trace.asp.IHttpMapWrapper
    {
        IFormCollection _form;

        public HttpFormWrapper(Object form)
        {
            _form = (IFormCollection)form;
        }

        public ICollection<string> AllKeys
        {
            get
            {
                return _form.Keys;
            }
        }

        public string Get(string key)
        {
            StringValues val;

            if (_form.TryGetValue(key, out val))
            {
                return val;
            }

            return null;
        }
    }
}
