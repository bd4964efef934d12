/*
 * Holds TCP transport settings for a JIP connection, all fixed at construction: server address and
 * port, local IP and port, read and write buffer counts and a socket read timeout. The type string
 * is TCP, and equals uses it to decide whether another properties object can be compared field by
 * field.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace com.melsabex.jip.tcp
{
	public class JIPTCPTransportProperties : IJIPTransportProperties
	{
		public const string kTransportType_TCP = "TCP";

		private string fServerAddress;
		private int fPort, fLocalPort;
		private readonly string fLocalIP;
		private readonly int fReadBufferCount, fWriteBufferCount;
		private readonly int fSocketReadTimeoutInMillis;

		public JIPTCPTransportProperties(string serverAddress, int port, string localIP, int localPort, int readBufferCount, int writeBufferCount, int socketReadTimeoutInMillis)
		{
			fServerAddress = serverAddress;
			fPort = port;
			fLocalPort = localPort;
			fLocalIP = localIP;
			fReadBufferCount = readBufferCount;
			fWriteBufferCount = writeBufferCount;
			fSocketReadTimeoutInMillis = socketReadTimeoutInMillis;
		}

		public virtual string getServerAddress()
		{
			return fServerAddress;
		}

		public virtual int getPort()
		{
			return fPort;
		}

		public virtual int getLocalPort()
		{
			return fLocalPort;
		}

		public virtual string getLocalIP()
		{
			return fLocalIP;
		}

		public virtual int getReadBufferCount()
		{
			return fReadBufferCount;
		}

		public virtual int getWriteBufferCount()
		{
			return fWriteBufferCount;
		}

		public virtual int getSocketReadTimeoutInMillis()
		{
			return fSocketReadTimeoutInMillis;
		}

		public virtual string IJIPTransportProperties_getType()
		{
			return kTransportType_TCP;
		}
		public override string ToString()
		{
			// The socket read timeout is left out of this text.
			return getServerAddress() + ":" + getPort().ToString() + " with local port: " + getLocalPort().ToString() + " with local ip: " + getLocalIP() + " with read buffer: " + getReadBufferCount().ToString() + " write buffer: " + getWriteBufferCount().ToString();
		}

		public bool equals(IJIPTransportProperties properties)
		{
			// The type check runs before the cast, so the cast only happens for properties
			// reporting TCP; a null properties argument throws on this call.
			if (!kTransportType_TCP.Equals(properties.IJIPTransportProperties_getType()))
			{
				return false;
			}
			var other = (JIPTCPTransportProperties)properties;
			// All fields except the socket read timeout must match, so two settings that differ
			// only in timeout count as equal. Server address and local IP are compared with Equals
			// and must be non-null on this side.
			if (getServerAddress().Equals(other.getServerAddress()) && getPort() == other.getPort() && getLocalPort() == other.getLocalPort() && getLocalIP().Equals(other.getLocalIP()) && getWriteBufferCount() == other.getWriteBufferCount() && getReadBufferCount() == other.getReadBufferCount())
			{
				return true;
			}
			return false;
		}
	}
}
