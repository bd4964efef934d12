using System.Net;
using com.melsabex.dotnetglue.java.net;

namespace com.melsabex.jip.ext
{
	/// <summary>
	/// Describes a factory class that generates java.net.Socket instances
	/// through a factory interface.  Consumers may register their own factory
	/// with net.createServerSocket() prior to initialization of any type
	/// that requires sockets.
	/// </summary>
	public interface ISocketFactory
	{
		SocketGlue createSocket(string host, int port);
		
		/// <summary>
		/// The only parameterless overload among the socket factories shown.
		/// </summary>
		SocketGlue createSocket();

        SocketGlue createSocket(string host, int port, IPAddress localHost, int localPort);

        SocketGlue createSocket(IPAddress host, int port);

        SocketGlue createSocket(IPAddress address, int port, IPAddress localAddress, int localPort);
    }
}
