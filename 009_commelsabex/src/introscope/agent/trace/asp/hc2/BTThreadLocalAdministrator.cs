using System;
using System.IO;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.introscope.agent.trace.asp.hc2
{
	/// <summary>
	/// One shared administrator of a per-thread store, in which the tracers of a request leave
	/// values for each other (the business transaction found, the request's URL, the external
	/// transaction header). A value inserted on one thread is not seen on another.
	/// </summary>
	public sealed class BTThreadLocalAdministrator
	{
		/// <summary>
		/// Agent property of the browser agent's switch (the key ExternalBizDefAdministrator uses).
		/// </summary>
		public const String kBrowserAgentEnabledKey = "introscope.agent.browseragent.enabled";

		/// <summary>
		/// File of the browser agent's script snippet, the name BRTMJSInjectionTracer reads the
		/// snippet from; here it is looked for beside the agent profile.
		/// </summary>
		public const String kJSSnippetFileName = "brtmjssnippet.js";

		private static readonly BTThreadLocalAdministrator sInstance = new BTThreadLocalAdministrator();

		/// <summary>
		/// The snippet, read once; null until first asked for.
		/// </summary>
		private String fJSSnippet;

		private readonly ThreadLocalGlue fThreadValues = new ThreadMapThreadLocal();

		private BTThreadLocalAdministrator()
		{
		}

		public static BTThreadLocalAdministrator getInstance()
		{
			return sInstance;
		}

		/// <summary>
		/// Stores the value under the key for the current thread, replacing an earlier one.
		/// </summary>
		public void insert(String key, Object value)
		{
			getThreadMap().put(key, value);
		}

		/// <summary>
		/// The value the current thread stored under the key, or null.
		/// </summary>
		public Object get(String key)
		{
			return getThreadMap().getValue(key);
		}

		/// <summary>
		/// Drops the value the current thread stored under the key.
		/// </summary>
		public void remove(String key)
		{
			getThreadMap().remove(key);
		}

		/// <summary>
		/// Whether the browser agent is switched on in the agent's properties (off by default).
		/// </summary>
		public bool isBRTMEnabled()
		{
			return AgentShim.getAgent().IAgent_getIndexedProperties().getBooleanProperty(kBrowserAgentEnabledKey, false);
		}

		/// <summary>
		/// The script snippet is injected into HTML pages while the browser agent is on: no other
		/// switch is named for it.
		/// </summary>
		public bool isAutoInjectionEnabled()
		{
			return isBRTMEnabled();
		}

		/// <summary>
		/// Responses carry the browser agent's correlation header while the browser agent is on: no
		/// other switch is named for it.
		/// </summary>
		public bool isResponseDecorationEnabled()
		{
			return isBRTMEnabled();
		}

		/// <summary>
		/// No cookie lifetime is configured (see getResponseDecorationCookieExpirationTime), so
		/// the decoration goes in the response header only, not in cookies.
		/// </summary>
		public bool isResponseDecorationCookieEnabled()
		{
			return false;
		}

		/// <summary>
		/// Seconds a decoration cookie lives before the browser's gap time is added: no lifetime
		/// is configured.
		/// </summary>
		public int getResponseDecorationCookieExpirationTime()
		{
			return 0;
		}

		/// <summary>
		/// No setting asks for the correlation GUID in the decoration; the agent's filter status
		/// may still add it (CookieUtils).
		/// </summary>
		public bool shouldAddCorGUID2Cookie()
		{
			return false;
		}

		/// <summary>
		/// A response with a content encoding (a compressed body) is not injected into: no list
		/// of encodings is configured, so every one present is skipped.
		/// </summary>
		public bool isSkippedContentEncoding(String contentEncoding)
		{
			return !String.IsNullOrEmpty(contentEncoding);
		}

		/// <summary>
		/// An ASP.NET page's character encoding: no list of encodings to skip is configured, and the
		/// filter decodes and encodes the page in its own encoding, so none is skipped.
		/// </summary>
		public bool isSkippedContentEncoding(System.Text.Encoding encoding)
		{
			return false;
		}

		/// <summary>
		/// Whether an MVC result's filter goes on when its OnResultExecuting ends: no setting asks
		/// for it, so the filter goes on only where the request starts.
		/// </summary>
		public bool isEncodingSupport()
		{
			return false;
		}

		/// <summary>
		/// Whether the URL is one the snippet goes into. No include list is configured, and with
		/// no include list every URL is included.
		/// </summary>
		public bool MatchURLWithIncludeList(String url)
		{
			return true;
		}

		/// <summary>
		/// The browser agent's script snippet, read once from kJSSnippetFileName beside the agent
		/// profile; empty if that file cannot be read, so that nothing is injected.
		/// </summary>
		public String getJSSnippet()
		{
			lock (this)
			{
				if (fJSSnippet == null)
				{
					fJSSnippet = "";
					IAgent agent = AgentShim.getAgent();
					try
					{
						using (StreamReader reader = new StreamReader(agent.IAgent_getConfigurationResource().IResource_getResourceReader().IResourceReader_getResource(kJSSnippetFileName)))
						{
							fJSSnippet = reader.ReadToEnd();
						}
					}
					catch (Exception e)
					{
						agent.IAgent_getModuleFeedback().error("Unable to read the browser agent snippet file " + kJSSnippetFileName + ": " + e.Message);
					}
				}
				return fJSSnippet;
			}
		}

		private MapGlue getThreadMap()
		{
			return (MapGlue) fThreadValues.getValue();
		}

		/// <summary>
		/// Every thread starts with its own empty map.
		/// </summary>
		private sealed class ThreadMapThreadLocal : ThreadLocalGlue
		{
			protected override Object initialValue()
			{
				return new HashMapGlue();
			}
		}
	}
}
