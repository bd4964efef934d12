using System;
using System.IO;
using System.IO.Compression;
using SharpCompress.Compressors.LZMA;
using com.melsabex.dotnetglue.java.io;

namespace com.melsabex.util
{
	/// <summary>
	/// Base64 text of bytes that may be compressed first. The options say how: <c>kGzip</c> or
	/// <c>kLzma</c>, else none. Decoding with a compression option still accepts bytes that were
	/// sent uncompressed, since a sender compresses only data past its size limit.
	/// </summary>
	public class Base64
	{
		public const int kNoOptions = 0;
		public const int kGzip = 2;
		public const int kLzma = 64;

		/// <summary>An LZMA block: the coder's properties, the original length (8 bytes), the data.</summary>
		private const int kLzmaHeaderLength = 13;

		private Base64()
		{
		}

		public static string encodeBytes(sbyte[] source, int options)
		{
			byte[] bytes = SupportClass.ToByteArray(source);
			if ((options & kLzma) != 0)
			{
				bytes = lzmaCompress(bytes);
			}
			else if ((options & kGzip) != 0)
			{
				MemoryStream compressed = new MemoryStream();
				using (GZipStream gzip = new GZipStream(compressed, CompressionMode.Compress))
				{
					gzip.Write(bytes, 0, bytes.Length);
				}
				bytes = compressed.ToArray();
			}
			return Convert.ToBase64String(bytes);
		}

		public static sbyte[] decode(string text, int options)
		{
			byte[] bytes = Convert.FromBase64String(text);
			if ((options & kLzma) != 0 && bytes.Length >= kLzmaHeaderLength)
			{
				bytes = tryUncompress(bytes, true);
			}
			else if ((options & kGzip) != 0 && bytes.Length > 2 && bytes[0] == 0x1f && bytes[1] == 0x8b)
			{
				bytes = tryUncompress(bytes, false);
			}
			return SupportClass.ToSByteArray(bytes);
		}

		private static byte[] lzmaCompress(byte[] bytes)
		{
			MemoryStream compressed = new MemoryStream();
			LzmaStream lzma = new LzmaStream(new LzmaEncoderProperties(), false, compressed);
			lzma.Write(bytes, 0, bytes.Length);
			lzma.Close();
			byte[] data = compressed.ToArray();
			byte[] result = new byte[kLzmaHeaderLength + data.Length];
			Array.Copy(lzma.Properties, result, 5);
			Array.Copy(BitConverter.GetBytes((long) bytes.Length), 0, result, 5, 8);
			Array.Copy(data, 0, result, kLzmaHeaderLength, data.Length);
			return result;
		}

		/// <summary>The uncompressed bytes, or the bytes as given when they are not compressed data.</summary>
		private static byte[] tryUncompress(byte[] bytes, bool lzmaBlock)
		{
			try
			{
				MemoryStream result = new MemoryStream();
				if (lzmaBlock)
				{
					byte[] properties = new byte[5];
					Array.Copy(bytes, properties, 5);
					long length = BitConverter.ToInt64(bytes, 5);
					if (length < 0 || length > (long) bytes.Length * 1024)
					{
						return bytes;
					}
					using (LzmaStream lzma = new LzmaStream(properties, new MemoryStream(bytes, kLzmaHeaderLength, bytes.Length - kLzmaHeaderLength), bytes.Length - kLzmaHeaderLength, length))
					{
						lzma.CopyTo(result);
					}
					if (result.Length != length)
					{
						return bytes;
					}
				}
				else
				{
					using (GZipStream gzip = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress))
					{
						gzip.CopyTo(result);
					}
				}
				return result.ToArray();
			}
			catch (Exception)
			{
				return bytes;
			}
		}
	}
}
