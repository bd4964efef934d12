using System;
using System.IO;
using System.Net.Sockets;

namespace com.melsabex.dotnetglue.java.io
{
	/// <summary>
	/// Mirrors java.io.FilterInputStream as a .NET Stream. The Java calls are the ones to
	/// override; read returns -1 at the end of the stream, while the Stream members route to them
	/// and return 0 there, as .NET does.
	/// </summary>
	public class FilterInputStreamGlue : Stream
	{
		protected Stream fInputStream;

		private bool fDisposed = false;

		public FilterInputStreamGlue(Stream input)
		{
			fInputStream = input;
		}

		/// <summary>
		/// The next byte as 0 to 255, or -1 at the end.
		/// </summary>
		public virtual int read()
		{
			return fInputStream.ReadByte();
		}

		public virtual int read(sbyte[] b)
		{
			return read(b, 0, b.Length);
		}

		/// <summary>
		/// Bytes read, at least one unless len is 0; -1 at the end.
		/// </summary>
		public virtual int read(sbyte[] b, int off, int len)
		{
			if (len == 0)
			{
				return 0;
			}
			int count = fInputStream.Read((byte[])(object)b, off, len);
			return (count == 0) ? -1 : count;
		}

		public virtual long skip(long n)
		{
			long skipped = 0;
			byte[] buffer = new byte[(int)Math.Min(n > 0 ? n : 0, 8192)];
			while (skipped < n)
			{
				int count = fInputStream.Read(buffer, 0, (int)Math.Min(buffer.Length, n - skipped));
				if (count <= 0)
				{
					break;
				}
				skipped += count;
			}
			return skipped;
		}

		/// <summary>
		/// Bytes readable without blocking, as far as the wrapped stream tells.
		/// </summary>
		public virtual int available()
		{
			if (fInputStream is FilterInputStreamGlue)
			{
				return ((FilterInputStreamGlue)fInputStream).available();
			}
			if (fInputStream is NetworkStream)
			{
				return ((NetworkStream)fInputStream).DataAvailable ? 1 : 0;
			}
			if (fInputStream.CanSeek)
			{
				return (int)Math.Max(0, Math.Min(int.MaxValue, fInputStream.Length - fInputStream.Position));
			}
			return 0;
		}

		public virtual void close()
		{
			fInputStream.Close();
		}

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
			get { return false; }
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

		public override int Read(byte[] buffer, int offset, int count)
		{
			int result = read((sbyte[])(object)buffer, offset, count);
			return (result < 0) ? 0 : result;
		}

		public override int ReadByte()
		{
			return read();
		}

		public override void Flush()
		{
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException();
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Stream.Close and Dispose end in close(), once.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && !fDisposed)
			{
				fDisposed = true;
				close();
			}
			base.Dispose(disposing);
		}
	}
}
