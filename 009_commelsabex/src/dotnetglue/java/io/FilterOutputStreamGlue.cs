using System;
using System.IO;

namespace com.melsabex.dotnetglue.java.io
{
	/// <summary>
	/// Mirrors java.io.FilterOutputStream as a .NET Stream, so it can stand wherever a Stream is
	/// taken. The Java calls (write, flush, close) are the ones to override; the Stream members
	/// route to them. As in Java, write(sbyte[], int, int) goes byte by byte through write(int),
	/// so a subclass overriding only write(int) sees every byte.
	/// </summary>
	public class FilterOutputStreamGlue : Stream
	{
		protected Stream fOutputStream;

		private bool fDisposed = false;

		public FilterOutputStreamGlue(Stream output)
		{
			fOutputStream = output;
		}

		public virtual void write(int b)
		{
			fOutputStream.WriteByte((byte)b);
		}

		public virtual void write(sbyte[] b)
		{
			write(b, 0, b.Length);
		}

		public virtual void write(sbyte[] b, int off, int len)
		{
			for (int i = 0; i < len; i++)
			{
				write(b[off + i]);
			}
		}

		public virtual void flush()
		{
			fOutputStream.Flush();
		}

		/// <summary>
		/// Flushes, then closes the wrapped stream.
		/// </summary>
		public virtual void close()
		{
			try
			{
				flush();
			}
			finally
			{
				fOutputStream.Close();
			}
		}

		public override bool CanRead
		{
			get { return false; }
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

		public override void Flush()
		{
			flush();
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			write((sbyte[])(object)buffer, offset, count);
		}

		public override void WriteByte(byte value)
		{
			write(value);
		}

		public override int Read(byte[] buffer, int offset, int count)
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
