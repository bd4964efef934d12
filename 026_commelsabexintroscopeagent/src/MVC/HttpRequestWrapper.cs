/*
 * Adapts an ASP.NET Core HttpRequest to IHttpRequestWrapper. Headers, cookies, form and query
 * wrappers are created on first access and cached. ApplicationPath is an empty string and
 * UrlReferrer is null.
 */
using Microsoft.AspNetCore.Http;
using System;
using com.melsabex.introscope.agent.trace.asp;

namespace com.melsabex.introscope.agent.MVC
{
    public class HttpRequestWrapper : IHttpRequestWrapper
    {
        HttpRequest _request;

        IHttpMapWrapper _headers;
        IHttpMapWrapper _cookies;
        IHttpMapWrapper _form;
        IHttpMapWrapper _query;

        public HttpRequestWrapper(Object request)
        {
            _request = (HttpRequest)request;
        }

        public String ApplicationPath
        {
            get
            {
                return String.Empty;
            }
        }
        public String Path
        {
            get
            {
                return (String)_request.Path;
            }
        }

        public String HttpMethod
        {
            get
            {
                return _request.Method;
            }
        }

        public Uri Url
        {
            get
            {
                return new Uri(_request.Scheme + "://"
                        + _request.Host.ToString() // includes host name and port info (if required)
                        + _request.Path                 // contains the path without the query string
                        + _request.QueryString.Value);  // not decoded just as recv from client. starts with '?'
            }
        }

        public Uri UrlReferrer
        {
            get
            {
                return null;
            }
        }
        
        public IHttpMapWrapper Headers
        {
            get
            {
                if (_headers == null)
                {
                    _headers = new HttpHeadersWrapper(_request.Headers);
                }

                return _headers;
            }
        }

        public IHttpMapWrapper Cookies
        {
            get
            {
                if (_cookies == null)
                {
                    _cookies = new HttpCookiesWrapper(_request.Cookies);
                }

                return _cookies;
            }
        }

        public IHttpMapWrapper Form
        {
            get
            {
                // Non-form requests get null, and the form body is not read.
                if (!_request.HasFormContentType)
                {
                    return null;
                }

                if (_form == null)
                {
                    try
                    {
                        _form = new HttpFormWrapper(_request.Form);
                    }
                    catch(Exception)
                    {
                        // Accessing form can throw exception with specific configurations. Catch and ignore.
                    }
                }

                return _form;
            }
        }

        /// <summary>
        /// Only the query collection is wrapped here; form fields are reached through Form.
        /// </summary>
        public IHttpMapWrapper Params
        {
            get
            {
                if (_query == null)
                {
                    _query = new HttpQueryWrapper(_request.Query);
                }

                return _query;
            }
        }
    }
}
