/*
 * Adapts a System.Web HttpContext to the agent's context, request and server interfaces, with one
 * object filling all three roles. Request and Server return the wrapper itself, while Session and
 * User are always null. Headers, form fields, params and cookies are each wrapped in a new private
 * Map on every read.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;

namespace com.melsabex.introscope.agent.trace.asp
{
	/// <summary>
	/// The agent's request interfaces over a System.Web HttpContext (the melsabex.MVC wrapper
	/// takes only an ASP.NET Core one), as AspParameterLoader reads them.
	/// </summary>
	public sealed class SystemWebHttpContextWrapper : IHttpContextWrapper, IHttpRequestWrapper, IHttpServerWrapper
	{
		private readonly HttpContext fContext;

		public SystemWebHttpContextWrapper(HttpContext context)
		{
			fContext = context;
		}

		public IHttpRequestWrapper Request { get { return this; } }
		public IHttpServerWrapper Server { get { return this; } }
		public IHttpSessionWrapper Session { get { return null; } }
		public IHttpPrincipalWrapper User { get { return null; } }

		/// <summary>
		/// The host name comes from the request URL, not from the server's own machine name.
		/// </summary>
		public string MachineName { get { return fContext.Request.Url.Host; } }

		public string ApplicationPath { get { return fContext.Request.ApplicationPath; } }
		public string Path { get { return fContext.Request.Path; } }
		public string HttpMethod { get { return fContext.Request.HttpMethod; } }
		public Uri Url { get { return fContext.Request.Url; } }
		public Uri UrlReferrer { get { return fContext.Request.UrlReferrer; } }
		/// <summary>
		/// Map keeps a reference to the request's own collection rather than building a new one.
		/// </summary>
		public IHttpMapWrapper Headers { get { return new Map(fContext.Request.Headers); } }
		public IHttpMapWrapper Form { get { return new Map(fContext.Request.Form); } }
		public IHttpMapWrapper Params { get { return new Map(fContext.Request.Params); } }

		public IHttpMapWrapper Cookies
		{
			get
			{
				// Cookie values are copied into a fresh collection so that they read like the
				// other maps.
				NameValueCollection cookies = new NameValueCollection();
				foreach (string name in fContext.Request.Cookies.AllKeys)
				{
					// Add appends, so for two cookies sharing a name, Get returns both values
					// joined by commas.
					cookies.Add(name, fContext.Request.Cookies[name].Value);
				}
				return new Map(cookies);
			}
		}

		private sealed class Map : IHttpMapWrapper
		{
			private readonly NameValueCollection fValues;

			public Map(NameValueCollection values)
			{
				fValues = values;
			}

			public string Get(string key)
			{
				// A key that is not present gives null.
				return fValues.Get(key);
			}

			public ICollection<string> AllKeys { get { return fValues.AllKeys; } }
		}
	}
}
