using System;

namespace com.melsabex.introscope.agent.servletheaderdecorator
{
	/// <summary>
	/// A backend (host and port) that a traced request called. Ordered by host, then port, so a
	/// sorted set holds each backend once.
	/// </summary>
	public class TrackedBackendInfo : IComparable
	{
		private readonly System.String fHost;
		private readonly int fPort;

		public TrackedBackendInfo(System.String host, int port)
		{
			fHost = host == null ? "" : host;
			fPort = port;
		}

		public virtual System.String getHost()
		{
			return fHost;
		}

		public virtual int getPort()
		{
			return fPort;
		}

		public virtual int CompareTo(object other)
		{
			TrackedBackendInfo that = (TrackedBackendInfo) other;
			int result = System.String.CompareOrdinal(fHost, that.fHost);
			return result != 0 ? result : fPort.CompareTo(that.fPort);
		}

		public override bool Equals(object other)
		{
			TrackedBackendInfo that = other as TrackedBackendInfo;
			return that != null && fPort == that.fPort && fHost.Equals(that.fHost);
		}

		public override int GetHashCode()
		{
			return fHost.GetHashCode() * 31 + fPort;
		}
	}
}
