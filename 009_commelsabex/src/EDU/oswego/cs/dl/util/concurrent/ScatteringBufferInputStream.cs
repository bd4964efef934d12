using System;
using System.IO;

namespace com.melsabex.EDU.oswego.cs.dl.util.concurrent
{
	/// <summary>
	/// An input stream over a ring buffer of fixed size that a writer fills with
	/// <see cref="fillFromArray"/>. Reads never wait: with nothing buffered they return -1
	/// (callers wait on <see cref="available"/> themselves). Bytes beyond the free room are lost.
	/// Not thread-safe: callers lock around it.
	/// </summary>
	public class ScatteringBufferInputStream : Stream
	{
		private readonly byte[] fBuffer;
		private int fHead;
		private int fCount;
		private bool fClosed;

		/// <summary>A stream buffering at most <paramref name="bufferSize"/> bytes.</summary>
		public ScatteringBufferInputStream(int bufferSize)
		{
			fBuffer = new byte[bufferSize];
		}

		/// <summary>Appends the bytes as far as there is room; the rest is dropped.</summary>
		public virtual void fillFromArray(sbyte[] bytes)
		{
			int toCopy = Math.Min(bytes.Length, fBuffer.Length - fCount);
			for (int i = 0; i < toCopy; i++)
			{
				fBuffer[(fHead + fCount + i) % fBuffer.Length] = unchecked((byte) bytes[i]);
			}
			fCount += toCopy;
		}

		/// <summary>The bytes buffered.</summary>
		public virtual int available()
		{
			return fCount;
		}

		/// <summary>The next byte (0-255), or -1 when none is buffered.</summary>
		public override int ReadByte()
		{
			if (fCount == 0)
			{
				return -1;
			}
			int b = fBuffer[fHead];
			fHead = (fHead + 1) % fBuffer.Length;
			fCount--;
			return b;
		}

		/// <summary>Up to <paramref name="len"/> buffered bytes; -1 when none is buffered.</summary>
		public virtual int read(sbyte[] b, int off, int len)
		{
			if (len == 0)
			{
				return 0;
			}
			if (fCount == 0)
			{
				return -1;
			}
			int n = Math.Min(len, fCount);
			for (int i = 0; i < n; i++)
			{
				b[off + i] = unchecked((sbyte) ReadByte());
			}
			return n;
		}

		/// <summary>As <see cref="read(sbyte[], int, int)"/>, with 0 in place of -1 (.NET streams).</summary>
		public override int Read(byte[] buffer, int offset, int count)
		{
			int n = Math.Min(count, fCount);
			for (int i = 0; i < n; i++)
			{
				buffer[offset + i] = (byte) ReadByte();
			}
			return n;
		}

		/// <summary>Drops what is buffered.</summary>
		public override void Close()
		{
			fClosed = true;
			fCount = 0;
			base.Close();
		}

		public override bool CanRead
		{
			get { return !fClosed; }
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

		public override void Flush()
		{
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException();
		}
	}
}
