// Stand-in for the central server (outside this project): the server end of the agent's WebSocket
// transport (RFC 6455 over a plain socket, as Mono's HttpListener has no WebSockets).
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace com.melsabex.stubs.server
{
	/// <summary>
	/// The agent stream carried in WebSocket frames: accept() answers the upgrade request on
	/// /transport/socket; then each client frame (masked) is read back as stream bytes and each
	/// write goes out as one final, unmasked binary frame.
	/// </summary>
	public sealed class StandInWebSocket : StandInStream
	{
		private const string kAcceptGuid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";

		private Stream fStream;
		private byte[] fMask = new byte[4];
		private long fRemaining;
		private long fMaskIndex;
		private bool fClosed;

		private StandInWebSocket(Stream stream)
		{
			fStream = stream;
		}

		/// <summary>Reads the upgrade request; answers 101 (or 404 and throws for another path).</summary>
		public static StandInWebSocket accept(Stream stream)
		{
			StringBuilder request = new StringBuilder();
			while (!request.ToString().EndsWith("\r\n\r\n"))
			{
				int b = stream.ReadByte();
				if (b < 0)
				{
					throw new IOException("Connection closed during the WebSocket upgrade");
				}
				request.Append((char) b);
			}
			string[] lines = request.ToString().Split(new string[] { "\r\n" }, StringSplitOptions.None);
			string key = null;
			foreach (string line in lines)
			{
				if (line.StartsWith("Sec-WebSocket-Key:", StringComparison.OrdinalIgnoreCase))
				{
					key = line.Substring(line.IndexOf(':') + 1).Trim();
				}
			}
			if (key == null || !lines[0].StartsWith("GET /transport/socket "))
			{
				byte[] notFound = Encoding.ASCII.GetBytes("HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\n\r\n");
				stream.Write(notFound, 0, notFound.Length);
				throw new IOException("Not a WebSocket upgrade to /transport/socket: " + lines[0]);
			}
			string accept = Convert.ToBase64String(SHA1.Create().ComputeHash(Encoding.ASCII.GetBytes(key + kAcceptGuid)));
			byte[] response = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
			stream.Write(response, 0, response.Length);
			stream.Flush();
			return new StandInWebSocket(stream);
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			while (fRemaining == 0)
			{
				if (fClosed || !readFrameHead())
				{
					return 0;
				}
			}
			int n = fStream.Read(buffer, offset, (int) Math.Min(count, fRemaining));
			if (n <= 0)
			{
				return 0;
			}
			for (int i = 0; i < n; i++)
			{
				buffer[offset + i] ^= fMask[fMaskIndex++ % 4];
			}
			fRemaining -= n;
			return n;
		}

		/// <summary>Reads a frame's head; false at a close frame or the end of the stream. Pings are skipped.</summary>
		private bool readFrameHead()
		{
			byte[] head = readExactly(2);
			if (head == null)
			{
				return false;
			}
			int opcode = head[0] & 0x0F;
			long length = head[1] & 0x7F;
			int extra = length == 126 ? 2 : (length == 127 ? 8 : 0);
			if (extra > 0)
			{
				byte[] extended = readExactly(extra);
				length = 0;
				for (int i = 0; i < extra; i++)
				{
					length = (length << 8) | extended[i];
				}
			}
			if ((head[1] & 0x80) != 0)
			{
				fMask = readExactly(4);
			}
			else
			{
				fMask = new byte[4];
			}
			fMaskIndex = 0;
			fRemaining = length;
			if (opcode == 0x8)
			{
				fClosed = true;
				return false;
			}
			if (opcode >= 0x8)
			{
				// a control frame (ping/pong): its payload is no stream data
				readExactly((int) length);
				fRemaining = 0;
			}
			return true;
		}

		private byte[] readExactly(int count)
		{
			byte[] bytes = new byte[count];
			int read = 0;
			while (read < count)
			{
				int n = fStream.Read(bytes, read, count - read);
				if (n <= 0)
				{
					return null;
				}
				read += n;
			}
			return bytes;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			MemoryStream frame = new MemoryStream(count + 10);
			frame.WriteByte(0x82);
			if (count < 126)
			{
				frame.WriteByte((byte) count);
			}
			else if (count < 65536)
			{
				frame.WriteByte(126);
				frame.WriteByte((byte) (count >> 8));
				frame.WriteByte((byte) count);
			}
			else
			{
				frame.WriteByte(127);
				for (int i = 7; i >= 0; i--)
				{
					frame.WriteByte((byte) ((long) count >> (8 * i)));
				}
			}
			frame.Write(buffer, offset, count);
			lock (fStream)
			{
				fStream.Write(frame.GetBuffer(), 0, (int) frame.Length);
			}
		}

		public override void Flush()
		{
			fStream.Flush();
		}
	}
}
