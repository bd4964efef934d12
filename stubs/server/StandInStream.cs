// Stand-in for the central server (outside this project): the part of its agent streams that
// neither seeks nor has a length.
using System;
using System.IO;

namespace com.melsabex.stubs.server
{
	/// <summary>
	/// A stream that is read and written in order only, as the server's transports (the WebSocket
	/// frames, the HTTP tunnel's requests) carry the agent's bytes.
	/// </summary>
	public abstract class StandInStream : Stream
	{
		public override bool CanRead
		{
			get { return true; }
		}

		public override bool CanSeek
		{
			get { return false; }
		}

		public override bool CanWrite
		{
			get { return true; }
		}

		public override long Length
		{
			get { throw new NotSupportedException(); }
		}

		public override long Position
		{
			get { throw new NotSupportedException(); }
			set { throw new NotSupportedException(); }
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}
	}
}
