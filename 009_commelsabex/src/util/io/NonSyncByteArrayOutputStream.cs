namespace com.melsabex.util.io
{
	using System;
	using System.IO;

	using com.melsabex.dotnetglue.java.io;

	/// <summary>
	/// A growing byte buffer written as a stream, without locking: one thread at a time, or the
	/// caller locks. reset() empties it for reuse and keeps the buffer.
	/// </summary>
	public class NonSyncByteArrayOutputStream : AbstractByteArrayOutputStream
	{
		private const int kDefaultInitialSize = 32;

		private byte[] fBuffer;

		private int fCount;

		public NonSyncByteArrayOutputStream() : this(kDefaultInitialSize)
		{
		}

		public NonSyncByteArrayOutputStream(int initialSize)
		{
			if (initialSize < 0)
			{
				throw new ArgumentException("Negative initial size: " + initialSize);
			}
			fBuffer = new byte[initialSize];
		}

		private void ensureCapacity(int needed)
		{
			if (needed > fBuffer.Length)
			{
				byte[] larger = new byte[Math.Max(needed, fBuffer.Length * 2)];
				Buffer.BlockCopy(fBuffer, 0, larger, 0, fCount);
				fBuffer = larger;
			}
		}

		/// <summary>A copy of the bytes written so far.</summary>
		public virtual sbyte[] toByteArray()
		{
			sbyte[] result = new sbyte[fCount];
			Buffer.BlockCopy(fBuffer, 0, result, 0, fCount);
			return result;
		}

		public override int size()
		{
			return fCount;
		}

		public override void reset()
		{
			fCount = 0;
		}

		/// <summary>Overwrites the four bytes at position with value, high byte first, as DataOutput writes an int.</summary>
		public override void rewriteInt(int position, int value_Renamed)
		{
			if (position < 0 || position + 4 > fCount)
			{
				throw new ArgumentOutOfRangeException("position", "No int written at " + position);
			}
			fBuffer[position] = (byte) (value_Renamed >> 24);
			fBuffer[position + 1] = (byte) (value_Renamed >> 16);
			fBuffer[position + 2] = (byte) (value_Renamed >> 8);
			fBuffer[position + 3] = (byte) value_Renamed;
		}

		/// <summary>Writes the bytes written so far to out_Renamed; returns their number.</summary>
		public override int writeTo(DataOutputGlue out_Renamed)
		{
			out_Renamed.write(toByteArray());
			return fCount;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			ensureCapacity(fCount + count);
			Buffer.BlockCopy(buffer, offset, fBuffer, fCount, count);
			fCount += count;
		}

		public override void WriteByte(byte value)
		{
			ensureCapacity(fCount + 1);
			fBuffer[fCount++] = value;
		}

		public override bool CanRead
		{
			get
			{
				return false;
			}
		}

		public override bool CanSeek
		{
			get
			{
				return false;
			}
		}

		public override bool CanWrite
		{
			get
			{
				return true;
			}
		}

		public override long Length
		{
			get
			{
				return fCount;
			}
		}

		public override long Position
		{
			get
			{
				return fCount;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public override void Flush()
		{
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
	}
}
