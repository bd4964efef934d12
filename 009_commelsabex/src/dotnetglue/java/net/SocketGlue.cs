using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace com.melsabex.dotnetglue.java.net
{
	/// <summary>
	/// Mirrors java.net.Socket over a TCP SocketExt: the constructors with an address connect at
	/// once, the streams are one NetworkStream that owns the socket, and socket failures surface
	/// as SocketExceptionGlue (an IOException), as in Java. The members are virtual so a
	/// transport over something other than TCP can stand in for it.
	/// </summary>
	public class SocketGlue
	{
		private SocketExt fSocket;
		private Stream fStream;

		/// <summary>
		/// For subclasses that carry the connection themselves; no socket is made.
		/// </summary>
		public SocketGlue()
		{
		}

		/// <summary>
		/// An unconnected TCP socket.
		/// </summary>
		public SocketGlue(SocketImplGlue impl)
		{
			fSocket = new SocketExt(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
		}

		public SocketGlue(String host, int port) : this(host, port, null, 0)
		{
		}

		public SocketGlue(IPAddress address, int port) : this(address, port, null, 0)
		{
		}

		/// <summary>
		/// Tries each address of the host in turn; the last failure is thrown.
		/// </summary>
		public SocketGlue(String host, int port, IPAddress localAddress, int localPort)
		{
			IPAddress[] addresses;
			try
			{
				addresses = Dns.GetHostAddresses(host);
			}
			catch (SocketException e)
			{
				throw new SocketExceptionGlue("Unknown host: " + host, e);
			}
			SocketExceptionGlue failure = new SocketExceptionGlue("No address for host: " + host);
			foreach (IPAddress address in addresses)
			{
				try
				{
					connect(address, port, localAddress, localPort);
					return;
				}
				catch (SocketExceptionGlue e)
				{
					failure = e;
				}
			}
			throw failure;
		}

		public SocketGlue(IPAddress address, int port, IPAddress localAddress, int localPort)
		{
			connect(address, port, localAddress, localPort);
		}

		private void connect(IPAddress address, int port, IPAddress localAddress, int localPort)
		{
			SocketExt socket = new SocketExt(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
			try
			{
				if (localAddress != null || localPort != 0)
				{
					socket.Bind(new IPEndPoint(localAddress != null ? localAddress : (address.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any), localPort));
				}
				socket.Connect(new IPEndPoint(address, port));
			}
			catch (SocketException e)
			{
				socket.Close();
				throw new SocketExceptionGlue("Connection to " + address + ":" + port + " failed: " + e.Message, e);
			}
			fSocket = socket;
		}

		/// <summary>
		/// The same stream each call; closing it closes the socket, as in Java.
		/// </summary>
		public virtual Stream getInputStream()
		{
			return getStream();
		}

		public virtual Stream getOutputStream()
		{
			return getStream();
		}

		private Stream getStream()
		{
			lock (this)
			{
				if (fStream == null)
				{
					if (fSocket == null || !fSocket.Connected)
					{
						throw new SocketExceptionGlue("Socket is not connected");
					}
					fStream = new NetworkStreamGlue(fSocket, true);
				}
				return fStream;
			}
		}

		public virtual void close()
		{
			lock (this)
			{
				if (fStream != null)
				{
					fStream.Close();
				}
				if (fSocket != null)
				{
					fSocket.Close();
				}
			}
		}

		public virtual void shutdownInput()
		{
			shutdown(SocketShutdown.Receive);
		}

		public virtual void shutdownOutput()
		{
			shutdown(SocketShutdown.Send);
		}

		private void shutdown(SocketShutdown how)
		{
			try
			{
				fSocket.Shutdown(how);
			}
			catch (SocketException e)
			{
				throw new SocketExceptionGlue(e.Message, e);
			}
		}

		public virtual int getReceiveBufferSize()
		{
			return fSocket.ReceiveBufferSize;
		}

		public virtual void setReceiveBufferSize(int size)
		{
			fSocket.ReceiveBufferSize = size;
		}

		public virtual int getSendBufferSize()
		{
			return fSocket.SendBufferSize;
		}

		public virtual void setSendBufferSize(int size)
		{
			fSocket.SendBufferSize = size;
		}

		/// <summary>
		/// Read timeout in milliseconds; 0 waits without a limit, in Java and .NET alike.
		/// </summary>
		public virtual int getSoTimeout()
		{
			return fSocket.ReceiveTimeout;
		}

		public virtual void setSoTimeout(int timeout)
		{
			fSocket.ReceiveTimeout = timeout;
		}

		public virtual bool NoDelay
		{
			get { return fSocket.NoDelay; }
			set { fSocket.NoDelay = value; }
		}

		/// <summary>
		/// Remote address, or null when not connected.
		/// </summary>
		public virtual IPAddress getInetAddress()
		{
			IPEndPoint remote = (fSocket != null && fSocket.Connected) ? fSocket.RemoteEndPoint as IPEndPoint : null;
			return (remote == null) ? null : remote.Address;
		}

		/// <summary>
		/// Remote port, or 0 when not connected.
		/// </summary>
		public virtual int getPort()
		{
			IPEndPoint remote = (fSocket != null && fSocket.Connected) ? fSocket.RemoteEndPoint as IPEndPoint : null;
			return (remote == null) ? 0 : remote.Port;
		}

		public virtual IPAddress getLocalAddress()
		{
			IPEndPoint local = (fSocket != null && fSocket.IsBound) ? fSocket.LocalEndPoint as IPEndPoint : null;
			return (local == null) ? IPAddress.Any : local.Address;
		}

		/// <summary>
		/// Local port, or -1 when not bound.
		/// </summary>
		public virtual int getLocalPort()
		{
			IPEndPoint local = (fSocket != null && fSocket.IsBound) ? fSocket.LocalEndPoint as IPEndPoint : null;
			return (local == null) ? -1 : local.Port;
		}

		public override String ToString()
		{
			IPAddress remote = getInetAddress();
			if (remote == null)
			{
				return "Socket[unconnected]";
			}
			return "Socket[addr=" + remote + ",port=" + getPort() + ",localport=" + getLocalPort() + "]";
		}
	}
}
