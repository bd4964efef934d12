/*
 * Decodes big-endian binary values and Java's modified UTF-8 strings from fInputStream. Each
 * fixed-size read goes through readBigEndian, which fills a buffer with readFully and folds the
 * bytes most significant first. The typed readers then cast that long, and the cast sets the sign.
 * Input that ends early throws EndOfStreamException rather than giving a partial value.
 */
using System;
using System.IO;
using System.Text;

namespace com.melsabex.dotnetglue.java.io
{
	/// <summary>
	/// Mirrors java.io.DataInputStream: reads what DataOutputStreamGlue (or Java's
	/// DataOutputStream) writes. A stream that ends inside a value throws EndOfStreamException,
	/// Java's EOFException.
	/// </summary>
	public class DataInputStreamGlue : FilterInputStreamGlue, DataInputGlue
	{
		public DataInputStreamGlue(Stream input) : base(input)
		{
		}

		public bool readBoolean()
		{
			return readUnsignedByte() != 0;
		}

		public sbyte readByte()
		{
			return (sbyte)readUnsignedByte();
		}

		public int readUnsignedByte()
		{
			int b = fInputStream.ReadByte();
			if (b < 0)
			{
				throw new EndOfStreamException();
			}
			return b;
		}

		public short readShort()
		{
			// The cast keeps the low 16 bits, so bytes FF FE (65534) become -2, while
			// readUnsignedShort keeps 65534.
			return (short)readBigEndian(2);
		}

		public int readUnsignedShort()
		{
			return (int)readBigEndian(2);
		}

		public char readChar()
		{
			return (char)readBigEndian(2);
		}

		public int readInt()
		{
			return (int)readBigEndian(4);
		}

		public long readLong()
		{
			return readBigEndian(8);
		}

		public float readFloat()
		{
			// GetBytes and ToSingle use the same byte order, so the int's bits are read back
			// unchanged as a float.
			return BitConverter.ToSingle(BitConverter.GetBytes(readInt()), 0);
		}

		public double readDouble()
		{
			return BitConverter.Int64BitsToDouble(readLong());
		}

		public void readFully(sbyte[] b)
		{
			readFully(b, 0, b.Length);
		}

		public void readFully(sbyte[] b, int off, int len)
		{
			// sbyte[] and byte[] share a layout, so the cast through object lets the bytes land in
			// the caller's own array.
			readFully((byte[])(object)b, off, len);
		}

		public int skipBytes(int n)
		{
			return (int)skip(n);
		}

		/// <summary>
		/// Reads bytes as Latin-1 characters up to "\n", "\r" or "\r\n"; null at the end of the
		/// stream when nothing was read.
		/// </summary>
		public String readLine()
		{
			StringBuilder line = new StringBuilder();
			int c = fInputStream.ReadByte();
			if (c < 0)
			{
				return null;
			}
			while (c >= 0 && c != '\n')
			{
				if (c == '\r')
				{
					// Only a seekable stream can look one byte past '\r' and step back when that
					// byte is not '\n'.
					if (fInputStream.CanSeek)
					{
						int next = fInputStream.ReadByte();
						if (next >= 0 && next != '\n')
						{
							fInputStream.Seek(-1, SeekOrigin.Current);
						}
					}
					break;
				}
				line.Append((char)c);
				c = fInputStream.ReadByte();
			}
			return line.ToString();
		}

		/// <summary>
		/// Reads a two-byte length and that many bytes of Java's modified UTF-8; malformed bytes
		/// throw IOException (Java's UTFDataFormatException).
		/// </summary>
		public String readUTF()
		{
			int length = readUnsignedShort();
			byte[] bytes = new byte[length];
			readFully(bytes, 0, length);
			StringBuilder result = new StringBuilder(length);
			int pos = 0;
			while (pos < length)
			{
				// The array holds unsigned bytes, so a lies in 0 to 255 and the masks below sort
				// it by its lead bits.
				int a = bytes[pos];
				if ((a & 0x80) == 0)
				{
					result.Append((char)a);
					pos += 1;
				}
				else if ((a & 0xE0) == 0xC0)
				{
					if (pos + 1 >= length || (bytes[pos + 1] & 0xC0) != 0x80)
					{
						throw new IOException("malformed input around byte " + pos);
					}
					// Example: C3 A9 gives (0x03 << 6) | 0x29 = 0xE9, 'é'.
					result.Append((char)(((a & 0x1F) << 6) | (bytes[pos + 1] & 0x3F)));
					pos += 2;
				}
				else if ((a & 0xF0) == 0xE0)
				{
					if (pos + 2 >= length || (bytes[pos + 1] & 0xC0) != 0x80 || (bytes[pos + 2] & 0xC0) != 0x80)
					{
						throw new IOException("malformed input around byte " + pos);
					}
					result.Append((char)(((a & 0x0F) << 12) | ((bytes[pos + 1] & 0x3F) << 6) | (bytes[pos + 2] & 0x3F)));
					pos += 3;
				}
				else
				{
					// Lead bytes of the form 10xxxxxx or 1111xxxx end up here.
					throw new IOException("malformed input around byte " + pos);
				}
			}
			return result.ToString();
		}

		private void readFully(byte[] b, int off, int len)
		{
			int done = 0;
			while (done < len)
			{
				int count = fInputStream.Read(b, off + done, len - done);
				// Read gives 0 only at the end of the stream, so a short stream throws here
				// instead of looping forever.
				if (count <= 0)
				{
					throw new EndOfStreamException();
				}
				done += count;
			}
		}

		private long readBigEndian(int size)
		{
			byte[] bytes = new byte[size];
			readFully(bytes, 0, size);
			long v = 0;
			for (int i = 0; i < size; i++)
			{
				// Example: bytes 00 00 01 02 give (1 << 8) | 2 = 258.
				v = (v << 8) | bytes[i];
			}
			return v;
		}
	}
}
