using System;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent.connection;
using com.melsabex.introscope.spec.server.beans.bizrecording;
using com.melsabex.isengard.messageprimitives.callback;

namespace com.melsabex.introscope.agent.bizrecording
{
	/// <summary>
	/// A recording session the server started: the requests it records are those whose client
	/// address passes the IP filter and whose Accept-Language passes the language filter; each is
	/// handed to the server's callback. An empty filter or "*" passes everything; an IP filter
	/// ending in '*' is a prefix; a language filter passes when the Accept-Language value holds it
	/// (case ignored). The session ends timeout milliseconds after it was made.
	/// </summary>
	public class BizRecordingSession
	{
		private const string kMatchAll = "*";

		private readonly string fSessionId;
		private readonly string fClientIpFilter;
		private readonly string fLanguageFilter;
		private readonly long fTimeout;
		private readonly long fCreationTime;
		private readonly CallbackConnector fConnector;

		/// <summary>
		/// Connects to the callback through the post office of the server the agent is connected
		/// to; without a callback or a connection the session has no connector.
		/// </summary>
		public BizRecordingSession(IAgent agent, string sessionId, string clientIpFilter, string languageFilter, long timeout, EMBizRecordingCallbackWrapper callback)
		{
			fSessionId = sessionId;
			fClientIpFilter = clientIpFilter;
			fLanguageFilter = languageFilter;
			fTimeout = timeout;
			fCreationTime = SystemGlue.currentTimeMillis();
			fConnector = connect(agent, callback);
		}

		private static CallbackConnector connect(IAgent agent, EMBizRecordingCallbackWrapper callback)
		{
			if (callback == null)
			{
				return null;
			}
			IsengardServerConnectionManager connection = agent.IAgent_getIsengardServerConnection();
			ConnectedServer server = connection == null ? null : connection.getConnectedServer();
			if (server == null)
			{
				return null;
			}
			return new CallbackConnector(server.getPostOffice(), callback, typeof(IEMBizRecordingServiceCallback));
		}

		public virtual string getSessionId()
		{
			return fSessionId;
		}

		public virtual string getClientIpFilter()
		{
			return fClientIpFilter;
		}

		public virtual string getLanguageFilter()
		{
			return fLanguageFilter;
		}

		public virtual long getTimeout()
		{
			return fTimeout;
		}

		public virtual long getCreationTime()
		{
			return fCreationTime;
		}

		/// <summary>
		/// The connection to the server's callback, or null.
		/// </summary>
		public virtual CallbackConnector getConnector()
		{
			return fConnector;
		}

		public virtual bool matches(string remoteAddress, string acceptLanguage)
		{
			return matchesIp(remoteAddress) && matchesLanguage(acceptLanguage);
		}

		private bool matchesIp(string remoteAddress)
		{
			if (isMatchAll(fClientIpFilter))
			{
				return true;
			}
			if (remoteAddress == null)
			{
				return false;
			}
			string filter = fClientIpFilter.Trim();
			if (filter.EndsWith(kMatchAll))
			{
				return remoteAddress.StartsWith(filter.Substring(0, filter.Length - 1), StringComparison.Ordinal);
			}
			return remoteAddress.Equals(filter);
		}

		private bool matchesLanguage(string acceptLanguage)
		{
			if (isMatchAll(fLanguageFilter))
			{
				return true;
			}
			return acceptLanguage != null && acceptLanguage.IndexOf(fLanguageFilter.Trim(), StringComparison.OrdinalIgnoreCase) >= 0;
		}

		private static bool isMatchAll(string filter)
		{
			return filter == null || filter.Trim().Length == 0 || filter.Trim().Equals(kMatchAll);
		}
	}
}
