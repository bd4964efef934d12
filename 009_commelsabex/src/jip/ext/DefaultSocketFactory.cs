using System;
using System.Net;
using System.Net.Sockets;
using com.melsabex.dotnetglue.java.net;
using com.melsabex.isengard.postofficehub.link;
using com.melsabex.isengard.postofficehub.link.net;

namespace com.melsabex.jip.ext
{

	/*
	 * When we create a TCPTransportStrategy, we need to provide ISocketFactory.
	 * Since most users would like to use default, this class will be used as 
	 * a default one.
	 */
	public class DefaultSocketFactory : ISocketFactory, IURLSocketFactory
	{

		public DefaultSocketFactory()
		{
		}

		public virtual SocketGlue createSocket()
		{
			// Only sockets bound to a known host can be made. A caller that needs an unconnected
			// socket gets NotSupportedException.
			throw new System.NotSupportedException();
		}

		public virtual SocketGlue createSocket(string host, int port)
		{
			// Host won't be null
			return new SocketGlue(host, port);
		}

		public virtual SocketGlue createSocket(string host, int port, IPAddress localHost, int localPort)
		{
			// Host and localhost won't be null
			return new SocketGlue(host, port, localHost, localPort);
		}

		public virtual SocketGlue createSocket(IPAddress host, int port)
		{
			// Host won't be null
			return new SocketGlue(host, port);
		}

		public virtual SocketGlue createSocket(IPAddress address, int port, IPAddress localAddress, int localPort)
		{
			// Host and localhost won't be null
			return new SocketGlue(address, port, localAddress, localPort);
		}

		public int getPort()
		{
			// This fixed value is returned no matter which port the sockets were opened on.
			return 5001;
		}

		public string getScheme()
		{
			return "tcp";
		}
	}
}
