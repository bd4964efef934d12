using System;
using System.IO;

namespace com.melsabex.dotnetglue.java.io
{
	/// <summary>
	/// Mirrors java.io.DataOutputStream: big-endian values, and writeUTF in Java's modified UTF-8
	/// (a two-byte length, '\0' as two bytes, a supplementary character as two three-byte
	/// surrogates), so a Java DataInputStream reads what this writes and the other way round.
	/// </summary>
	public class DataOutputStreamGlue : FilterOutputStreamGlue, DataOutputGlue
	{
		public DataOutputStreamGlue(Stream output) : base(output)
		{
		}

		public override void write(int b)
		{
			fOutputStream.WriteByte((byte)b);
		}

		public override void write(sbyte[] b)
		{
			write(b, 0, b.Length);
		}

		public override void write(sbyte[] b, int off, int len)
		{
			fOutputStream.Write((byte[])(object)b, off, len);
		}

		public void writeBoolean(bool v)
		{
			fOutputStream.WriteByte(v ? (byte)1 : (byte)0);
		}

		public void writeByte(int v)
		{
			fOutputStream.WriteByte((byte)v);
		}

		public void writeShort(int v)
		{
			writeBigEndian(v, 2);
		}

		public void writeChar(int v)
		{
			writeBigEndian(v, 2);
		}

		public void writeInt(int v)
		{
			writeBigEndian(v, 4);
		}

		public void writeLong(long v)
		{
			writeBigEndian(v, 8);
		}

		public void writeFloat(float v)
		{
			writeInt(BitConverter.ToInt32(BitConverter.GetBytes(v), 0));
		}

		public void writeDouble(double v)
		{
			writeLong(BitConverter.DoubleToInt64Bits(v));
		}

		/// <summary>
		/// The low byte of each character.
		/// </summary>
		public void writeBytes(String s)
		{
			byte[] bytes = new byte[s.Length];
			for (int i = 0; i < s.Length; i++)
			{
				bytes[i] = (byte)s[i];
			}
			fOutputStream.Write(bytes, 0, bytes.Length);
		}

		public void writeChars(String s)
		{
			for (int i = 0; i < s.Length; i++)
			{
				writeChar(s[i]);
			}
		}

		/// <summary>
		/// Throws IOException (Java's UTFDataFormatException) when the encoded text passes 65535
		/// bytes; nothing is written then.
		/// </summary>
		public void writeUTF(String s)
		{
			int length = 0;
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				length += (c >= '\u0001' && c <= '\u007F') ? 1 : (c <= '\u07FF') ? 2 : 3;
			}
			if (length > 65535)
			{
				throw new IOException("encoded string too long: " + length + " bytes");
			}
			byte[] bytes = new byte[length + 2];
			int pos = 0;
			bytes[pos++] = (byte)(length >> 8);
			bytes[pos++] = (byte)length;
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c >= '\u0001' && c <= '\u007F')
				{
					bytes[pos++] = (byte)c;
				}
				else if (c <= '\u07FF')
				{
					bytes[pos++] = (byte)(0xC0 | ((c >> 6) & 0x1F));
					bytes[pos++] = (byte)(0x80 | (c & 0x3F));
				}
				else
				{
					bytes[pos++] = (byte)(0xE0 | ((c >> 12) & 0x0F));
					bytes[pos++] = (byte)(0x80 | ((c >> 6) & 0x3F));
					bytes[pos++] = (byte)(0x80 | (c & 0x3F));
				}
			}
			fOutputStream.Write(bytes, 0, bytes.Length);
		}

		private void writeBigEndian(long v, int size)
		{
			byte[] bytes = new byte[size];
			for (int i = size - 1; i >= 0; i--)
			{
				bytes[i] = (byte)v;
				v >>= 8;
			}
			fOutputStream.Write(bytes, 0, size);
		}
	}
}
