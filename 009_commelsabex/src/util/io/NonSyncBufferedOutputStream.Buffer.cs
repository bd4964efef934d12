using System;
using System.IO;
using com.melsabex.dotnetglue.java.io;

namespace com.melsabex.util.io
{
	/// <summary>
	/// Buffers bytes in front of another stream, as a buffered output stream without locking:
	/// one thread writes at a time. The bytes reach the wrapped stream when the buffer is full
	/// and on flush.
	/// </summary>
	public partial class NonSyncBufferedOutputStream
	{
		private const int kDefaultBufferSize = 8192;

		private byte[] fBuffer;

		private int fCount;

		public NonSyncBufferedOutputStream(Stream output) : this(output, kDefaultBufferSize)
		{
		}

		public NonSyncBufferedOutputStream(Stream output, int size) : base(output)
		{
			if (size <= 0)
			{
				throw new ArgumentException("Buffer size <= 0");
			}
			fBuffer = new byte[size];
		}

		private void flushBuffer()
		{
			if (fCount > 0)
			{
				fOutputStream.Write(fBuffer, 0, fCount);
				fCount = 0;
			}
		}

		public override void write(int b)
		{
			if (fCount >= fBuffer.Length)
			{
				flushBuffer();
			}
			fBuffer[fCount++] = (byte) b;
		}

		/// <summary>A block at least as large as the buffer is written through directly, after the buffered bytes.</summary>
		public override void write(sbyte[] b, int off, int len)
		{
			if (len >= fBuffer.Length)
			{
				flushBuffer();
				fOutputStream.Write((byte[]) (object) b, off, len);
				return;
			}
			if (len > fBuffer.Length - fCount)
			{
				flushBuffer();
			}
			Buffer.BlockCopy(b, off, fBuffer, fCount, len);
			fCount += len;
		}

		public override void flush()
		{
			flushBuffer();
			fOutputStream.Flush();
		}

		public partial class WriterAdapter
		{
			private NonSyncBufferedOutputStream enclosingInstance;

			/// <summary>When false, only characters of one byte can be written.</summary>
			private bool fSupportDoubleByte;

			/// <summary>Writes characters to the stream as one byte each, or two (high byte first) when double-byte.</summary>
			public WriterAdapter(NonSyncBufferedOutputStream enclosingInstance, bool supportDoubleByte) : base(enclosingInstance)
			{
				InitBlock(enclosingInstance);
				fSupportDoubleByte = supportDoubleByte;
			}
		}
	}
}
