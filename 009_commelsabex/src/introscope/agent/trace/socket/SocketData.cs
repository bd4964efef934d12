using System;
using System.Net;
using System.Net.Sockets;
using com.melsabex.util.feedback;

namespace com.melsabex.introscope.agent.trace.socket
{
	/// <summary>
	/// Holds information about a socket
	/// This includes the host address, port and whether it is a
	/// client socket or server socket.
	/// </summary>
	public sealed class SocketData
	{
		/// <summary>
		/// Remote host's address
		/// </summary>
		private String fHost;

		/// <summary>
		/// Remote host's port or for server sockets, their local port
		/// </summary>
		private int fPort;

		/// <summary>
		/// Remote host's name for client sockets
		/// </summary>
		private String fHostName;

		/// <summary>
		/// True if this is a server socket
		/// </summary>
		private bool fIsServer;

		/// <summary>
		/// IPv6 colons become dashes, so "fe80::1" is stored as "fe80--1"; host name and host start
		/// equal.
		/// </summary>
		public SocketData(IPEndPoint ep)
		{
			fHost = convertIPAddressToString(ep.Address);
			fPort = ep.Port;
			fHostName = fHost;
			fIsServer = false;
		}
		public SocketData(String address, int port, String hostName)
		{
			fHost = address;
			fPort = port;
			fHostName = hostName;
			fIsServer = false;
		}
		/// <summary>
		/// Server data has no remote host and leaves the host name null.
		/// </summary>
		public SocketData(int port)
		{
			fHost = null;
			fPort = port;
			fIsServer = true;
		}
		/// <summary>
		/// Drops the host but keeps the port and host name, so a bound local port becomes the
		/// server port.
		/// </summary>
		public void convertToServer()
		{
			fIsServer = true;
			fHost = null;
		}
		private String convertIPAddressToString(IPAddress address)
		{
			if (address.AddressFamily == AddressFamily.InterNetworkV6)
			{
				return address.ToString().Replace(':', '-');
			}
			else
			{
				return address.ToString();
			}
		}
		public String getHost()
		{
			return fHost;
		}
		public int getPort()
		{
			return fPort;
		}
		public bool isServer()
		{
			return fIsServer;
		}
		public String getHostName()
		{
			return fHostName;
		}
	}
}
