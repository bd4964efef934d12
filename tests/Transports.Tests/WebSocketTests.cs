using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using com.melsabex.dotnetglue.java.net;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.server.property;
using com.melsabex.isengard.link.websocket;
using Xunit;

namespace com.melsabex.tests.transports
{
	/// <summary>
	/// The ws socket factory loaded from its extension, against a server end written here from
	/// RFC 6455 (Mono's HttpListener has no WebSockets): the upgrade request on /transport/socket
	/// with the profile's credential, each write of the agent stream as one masked binary frame,
	/// and each frame of the server read back as stream bytes.
	/// </summary>
	public class WebSocketTests
	{
		private const string kAcceptGuid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";

		[Fact]
		public void AdapterTunnelsTheAgentStreamInBinaryFrames()
		{
			IAgent agent = AgentProcess.start();
			ServerUrlProperty url = new ServerUrlProperty("agentManager.url.1", "ws://127.0.0.1", agent.IAgent_getModuleFeedback());
			Assert.Equal(typeof(WebSocketFactory).FullName, url.getSocketFactory());

			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			try
			{
				int port = ((IPEndPoint) listener.LocalEndpoint).Port;
				Task<TcpClient> accepted = listener.AcceptTcpClientAsync();
				Task<string> upgrade = accepted.ContinueWith(client => answerUpgrade(client.Result.GetStream()));

				WebSocketFactory factory = new WebSocketFactory(agent.IAgent_getIndexedProperties(), agent.IAgent_getModuleFeedback());
				SocketGlue socket = factory.createSocket("127.0.0.1", port);
				string request = upgrade.Result;
				Assert.StartsWith("GET /transport/socket HTTP/1.1\r\n", request);
				Assert.Contains("Authorization: Bearer " + AgentProcess.kCredential + "\r\n", request);

				Stream server = accepted.Result.GetStream();
				server.ReadTimeout = 30000;
				byte[] large = new byte[300];
				for (int i = 0; i < large.Length; i++)
				{
					large[i] = (byte) i;
				}
				socket.getOutputStream().Write(large, 0, large.Length);
				socket.getOutputStream().Write(new byte[] { 17, 0, 5 }, 1, 2);
				Assert.Equal(large, readClientFrame(server));
				Assert.Equal(new byte[] { 0, 5 }, readClientFrame(server));

				// 0x82: a final binary frame; server frames go unmasked
				server.Write(new byte[] { 0x82, 3, 17, 1, 2 }, 0, 5);
				byte[] buffer = new byte[64];
				Assert.Equal(3, socket.getInputStream().Read(buffer, 0, buffer.Length));
				Assert.Equal(new byte[] { 17, 1, 2 }, new ArraySegment<byte>(buffer, 0, 3));
				socket.close();
			}
			finally
			{
				listener.Stop();
			}
		}

		/// <summary>Reads the upgrade request and answers 101 with the key's accept value.</summary>
		private static string answerUpgrade(Stream stream)
		{
			StringBuilder request = new StringBuilder();
			while (!request.ToString().EndsWith("\r\n\r\n"))
			{
				int b = stream.ReadByte();
				if (b < 0)
				{
					break;
				}
				request.Append((char) b);
			}
			string key = null;
			foreach (string line in request.ToString().Split(new string[] { "\r\n" }, StringSplitOptions.None))
			{
				if (line.StartsWith("Sec-WebSocket-Key:", StringComparison.OrdinalIgnoreCase))
				{
					key = line.Substring(line.IndexOf(':') + 1).Trim();
				}
			}
			string accept = Convert.ToBase64String(SHA1.Create().ComputeHash(Encoding.ASCII.GetBytes(key + kAcceptGuid)));
			byte[] response = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
			stream.Write(response, 0, response.Length);
			return request.ToString();
		}

		/// <summary>Reads one client frame, which must be a final, masked binary frame; returns its payload.</summary>
		private static byte[] readClientFrame(Stream stream)
		{
			byte[] head = readExactly(stream, 2);
			Assert.Equal(0x82, head[0]);
			Assert.Equal(0x80, head[1] & 0x80);
			long length = head[1] & 0x7F;
			if (length == 126)
			{
				byte[] extended = readExactly(stream, 2);
				length = (extended[0] << 8) | extended[1];
			}
			else if (length == 127)
			{
				byte[] extended = readExactly(stream, 8);
				length = 0;
				for (int i = 0; i < 8; i++)
				{
					length = (length << 8) | extended[i];
				}
			}
			byte[] mask = readExactly(stream, 4);
			byte[] payload = readExactly(stream, (int) length);
			for (int i = 0; i < payload.Length; i++)
			{
				payload[i] ^= mask[i % 4];
			}
			return payload;
		}

		private static byte[] readExactly(Stream stream, int count)
		{
			byte[] bytes = new byte[count];
			int read = 0;
			while (read < count)
			{
				int n = stream.Read(bytes, read, count - read);
				Assert.True(n > 0, "the stream ended inside a frame");
				read += n;
			}
			return bytes;
		}
	}
}
