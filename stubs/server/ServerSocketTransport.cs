// Stand-in for the central server (outside this project): the server end of one agent's socket.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.isengard.postoffice;
using com.melsabex.isengard.postofficehub;
using com.melsabex.isengard.postofficehub.link;
using com.melsabex.isengard.postofficehub.link.v1;

namespace com.melsabex.stubs.server
{
	/// <summary>
	/// The server end of a socket transport: the mirror of ClientHandShaker and
	/// ABaseClientTransport.connect. It says hello, reads the protocol version, then (scrambled, like
	/// the client's socket transport) reads the group, names its node, reads the credential, accepts
	/// it and gives the client hub its name, reads the serialization mode and starts the same
	/// session delivery as the client.
	/// </summary>
	public sealed class ServerSocketTransport : ABaseTransport
	{
		private TcpClient fClient;
		private Stream fStream;
		private IPEndPoint fRemote;

		public ServerSocketTransport(TcpClient client, int version) : this(client, client.GetStream(), version)
		{
		}

		/// <summary>
		/// The agent stream of an HTTP tunnel (no socket of its own): unscrambled, as the client's
		/// ClientHttpTransport sends it.
		/// </summary>
		public ServerSocketTransport(Stream stream, IPEndPoint remote, int version) : base(version)
		{
			fStream = stream;
			fRemote = remote;
		}

		/// <summary>The agent stream carried by the socket inside another protocol (WebSocket, TLS).</summary>
		public ServerSocketTransport(TcpClient client, Stream stream, int version) : base(version)
		{
			fClient = client;
			fStream = stream;
			fRemote = (IPEndPoint) client.Client.RemoteEndPoint;
		}

		/// <summary>
		/// Runs the handshake and the login; returns the group the client named. The registry
		/// address goes out first, so the client knows it before the hub's acknowledgement.
		/// </summary>
		public string accept(string serverNodeName, string clientHubName, Address registryAddress)
		{
			DataOutputStreamGlue rawOut = new DataOutputStreamGlue(getRawOutputStream());
			DataInputStreamGlue rawIn = new DataInputStreamGlue(getRawInputStream());
			rawOut.writeByte(KHandshakeOpcodes.kOp_hello);
			rawOut.Flush();
			int opcode = rawIn.readByte();
			if (opcode != KHandshakeOpcodes.kOp_IsengardProtocol)
			{
				throw new IOException("Unexpected handshake opcode from client: " + opcode);
			}
			int version = rawIn.readInt();
			if (version != getIsengardProtocolVersion())
			{
				throw new IOException("Unsupported isengard protocol version: " + version);
			}

			DataStreams streams = createStreams(getRawInputStream(), getRawOutputStream(), false);
			DataOutputStreamGlue os = streams.getDataOutputStream();
			DataInputStreamGlue is_Renamed = streams.getDataInputStream();
			string group = is_Renamed.readUTF();
			os.writeUTF(serverNodeName);
			os.Flush();
			is_Renamed.readUTF();
			// The stand-in accepts every credential.
			os.writeBoolean(true);
			os.writeUTF(clientHubName);
			os.Flush();
			int mode = is_Renamed.readByte();
			setNodeName(clientHubName);
			setSerializationHandler(mode);

			sendMessage(new RegistryAvailableMessage(registryAddress), new Address(getPostOfficeHub()));
			completeConnection(streams, new SessionBasedMessageDeliveryStrategy(this), false);
			return group;
		}

		public override Stream getRawInputStream()
		{
			return fStream;
		}

		public override Stream getRawOutputStream()
		{
			return fStream;
		}

		public override IPAddress getRemoteAddress()
		{
			return fRemote.Address;
		}

		public override int getRemotePort()
		{
			return fRemote.Port;
		}

		public override string getRemoteHostName()
		{
			return getRemoteAddress().ToString();
		}

		public override void closeRemoteConnection()
		{
			try
			{
				if (fClient == null)
				{
					fStream.Close();
				}
				else
				{
					fClient.Close();
				}
			}
			catch (Exception)
			{
				// already closed
			}
		}

		/// <summary>Socket traffic is scrambled after the handshake, as on the client end; tunnel traffic is not.</summary>
		protected override bool isTrafficObfuscated()
		{
			return fClient != null;
		}

		public override string getType()
		{
			return fClient != null ? "socket" : "http";
		}

		public override string ToString()
		{
			return "Server socket transport with " + fRemote;
		}
	}
}
