using System;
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

		private static readonly BTThreadLocalAdministrator sInstance = new BTThreadLocalAdministrator();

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
		/// Whether the browser agent is switched on in the agent's properties (off by default).
		/// </summary>
		public bool isBRTMEnabled()
		{
			return AgentShim.getAgent().IAgent_getIndexedProperties().getBooleanProperty(kBrowserAgentEnabledKey, false);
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
