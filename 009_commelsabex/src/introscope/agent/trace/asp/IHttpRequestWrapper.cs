/*
 * Wraps an HTTP request: paths and method as strings, the URL and referrer as Uri, and headers,
 * cookies, form and params as IHttpMapWrapper string maps.
 */
using System;

namespace com.melsabex.introscope.agent.trace.asp
{
    public interface IHttpRequestWrapper
    {
        string ApplicationPath { get; }

        string Path { get; }

        string HttpMethod { get; }

        Uri Url { get; }

        Uri UrlReferrer { get; }

        IHttpMapWrapper Headers { get; }

        IHttpMapWrapper Cookies { get; }

        IHttpMapWrapper Form { get; }

        IHttpMapWrapper Params { get; }
    }
}
