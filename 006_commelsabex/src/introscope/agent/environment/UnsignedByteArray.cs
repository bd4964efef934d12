/*
 * Wraps a byte array so that two instances compare and hash by content, and converts between bytes
 * and text made of separated numeric fields. The parsing constructor reads decimal or hex fields,
 * packs each into bytesPerField bytes with the most significant byte first, and lets one empty
 * field stand for a run of zero fields. format() turns bytes back into fields the same way. The
 * mask constructor and and() together let an address be masked to a prefix. The array passed in is
 * stored and returned as is, not copied.
 */
using System;

namespace com.melsabex.introscope.agent.environment
{

	using IntegerGlue = com.melsabex.dotnetglue.java.lang.IntegerGlue;
	using MelsabexStringBuilder = com.melsabex.util.MelsabexStringBuilder;

	/// <summary>
	/// A simple class that wraps a byte[] and provides Object.equals() semantics.  Also provides
	/// some useful methods, such as masking and formatting.
	/// </summary>
	public class UnsignedByteArray
	{
		public UnsignedByteArray(byte[] bytes)
		{
			// A null array becomes an empty one, so no other member has to check for null.
			this.bytes = bytes == null ? new byte[0] : bytes;
		}

		public UnsignedByteArray(string str, int length, int bytesPerField, int maxFieldWidth, string separator, bool isDecimal)
		{
			// length must be a whole multiple of bytesPerField, and bytesPerField is capped at 4
			// so a field fits in an int.
			if (length < 0 || bytesPerField < 0 || bytesPerField > 4 || maxFieldWidth < 1 || length % bytesPerField > 0 || str == null || separator == null || separator.Length < 1)
			{
				throw new System.ArgumentException();
			}

			bytes = new byte[length];

			int nFields = length / bytesPerField;

			// Largest value one field may hold: bytesPerField 1 gives 255, and 2 gives 65535.
			int maxFieldValue = (int)(unchecked((uint)(-1)) >> ((4 - bytesPerField) * 8));
			int bytesIndex = 0;
			int offset = 0;
			int nextFieldBegin = 0;
			int sep = separator.Length;
			bool endFound = false;
			bool zeroRunFound = false;

			for (int fieldIndex = 0; fieldIndex < nFields && !endFound; ++fieldIndex)
			{
				nextFieldBegin = str.IndexOf(separator, offset);

				if (fieldIndex > 0 && nextFieldBegin == offset)
				{
					// Allow an empty field in the middle of the string as a shorthand for a run of zeros.
					// But allow only one.
					if (zeroRunFound)
					{
						throw new System.ArgumentException();
					}
					zeroRunFound = true;
					// Counts the separators still ahead. Each one ends a field after the gap, and
					// the field with no separator is the last. What is left over is the number of
					// zero fields the gap stands for, and those bytes stay zero. Example, hex with
					// 2 bytes per field, length 16, "fe80::1": at field 1 no separator follows, so
					// 8-1-1-0 gives 6 zero fields and bytesIndex jumps from 2 to 14.
					int startOfNextField = offset + separator.Length;
					int end = str.Length;
					int numZeroFields = 0;
					while (startOfNextField < end)
					{
						int startOfNextOfNextField = str.IndexOf(separator, startOfNextField);
						if (startOfNextOfNextField < 0)
						{
							break;
						}
						++numZeroFields;
						startOfNextField = startOfNextOfNextField + sep;
					}
					int numRemainingFields = nFields - fieldIndex - 1 - numZeroFields;
					// The gap must stand for at least one zero field.
					if (numRemainingFields < 1)
					{
						throw new System.ArgumentException();
					}
					bytesIndex += numRemainingFields * bytesPerField;
					// Makes offset skip the second separator of the pair at the bottom of the
					// loop.
					nextFieldBegin = offset;
				}
				else
				{
					endFound = nextFieldBegin < 0;
					if (endFound)
					{
						nextFieldBegin = str.Length;
					}

					string field = str.Substring(offset, nextFieldBegin - offset);
					int fieldLength = field.Length;
					if (fieldLength > maxFieldWidth)
					{
						throw new System.ArgumentException();
					}
					// A leading empty field, as in "::1", is read as 0.
					int fieldValue = fieldLength == 0 ? 0 : IntegerGlue.parseInt(field, isDecimal ? 10 : 16);
					if (fieldValue > maxFieldValue)
					{
						throw new System.ArgumentException();
					}
					for (int i = 0; i < bytesPerField; ++i)
					{
						// Stores the value most significant byte first: 0x1234 in 2 bytes becomes
						// 0x12, 0x34.
						this.bytes[bytesIndex + bytesPerField - i - 1] = (byte)((fieldValue >> (i * 8)) & 0xFF);
					}
					bytesIndex += bytesPerField;
				}
				offset = nextFieldBegin + sep;
			}
			// Every field was consumed but a separator was still found, so the text holds more
			// fields than length allows.
			if (! endFound)
			{
				throw new System.ArgumentException();
			}
		}

		public UnsignedByteArray(int length, int nLeadingOnes)
		{
			if (length < 0 || nLeadingOnes < 0 || nLeadingOnes > (length * 8))
			{
				throw new System.ArgumentException();
			}

			bytes = new byte[length];

			int nFullBytes = nLeadingOnes / 8;
			for (int i = 0; i < nFullBytes; ++i)
			{
				bytes[i] = (byte)0xFF;
			}
			int extraBits = nLeadingOnes % 8;
			if (extraBits > 0)
			{
				// Example: length 4 with 20 ones gives FF FF F0 00. When nLeadingOnes is a
				// multiple of 8, this branch is skipped, so the index never passes the end.
				bytes[nFullBytes] = (byte)(-1 << (8 - extraBits));
			}
		}

		public virtual byte[] getBytes()
		{
			return bytes;
		}

		public virtual int length()
		{
			return bytes.Length;
		}

		/// <summary>
		/// The result keeps this array's length. Bytes beyond the other array's length stay zero,
		/// and a null other yields all zeros.
		/// </summary>
		public virtual UnsignedByteArray and(UnsignedByteArray other)
		{
			byte[] otherBytes = other == null ? new byte[0] : other.getBytes();
			byte[] andedBytes = new byte[bytes.Length];

			int n = Math.Min(bytes.Length, otherBytes.Length);
			for (int i = 0; i < n; ++i)
			{
				andedBytes[i] = (byte)(bytes[i] & otherBytes[i]);
			}

			return new UnsignedByteArray(andedBytes);
		}

		public override bool Equals(object other)
		{
			// Instances are equal only with the exact same runtime type and identical bytes.
			if (other == null || other.GetType() != this.GetType())
			{
				return false;
			}

			byte[] otherBytes = ((UnsignedByteArray) other).getBytes();

			if (bytes.Length != otherBytes.Length)
			{
				return false;
			}

			for (int i = 0; i < bytes.Length; ++i)
			{
				if (bytes[i] != otherBytes[i])
				{
					return false;
				}
			}

			return true;
		}

		public override int GetHashCode()
		{
			int h = 0;
			for (int i = 0; i < bytes.Length; ++i)
			{
				// Depends only on the bytes, so it agrees with Equals. For [1, 2], h becomes 1 and
				// then 31^2 = 29.
				h = h * 31 ^ bytes[i];
			}
			return h;
		}

		/// <summary>
		/// bytes.Length must be a multiple of bytesPerField, or bytes[i + j] reads past the end.
		/// Each field is padded with leading zeros to minFieldOutputWidth. The separator goes only
		/// between fields.
		/// </summary>
		public virtual string format(int bytesPerField, int minFieldOutputWidth, string separator, bool formatAsDecimal, bool toUpper)
		{
			FieldFormatter fieldFormatter = formatAsDecimal ? decimalFormatter : hexFormatter;

			MelsabexStringBuilder buf = new MelsabexStringBuilder();
			string sep = "";
			for (int i = 0; i < bytes.Length; i += bytesPerField)
			{
				int word = 0;
				for (int j = 0; j < bytesPerField; ++j)
				{
					word <<= 8;
					int b = bytes[i + j] & 0xFF;
					word += b;
				}

				buf.append(sep);

				string field = fieldFormatter.toString(word);

				int nLeadingZeros = Math.Max(0, minFieldOutputWidth - field.Length);
				for (int count = 0; count < nLeadingZeros; ++count)
				{
					buf.append("0");
				}

				// Upper case applies only to hex output.
				buf.append(!formatAsDecimal && toUpper != false ? field.ToUpper() : field);

				sep = separator;
			}
			return buf.ToString();
		}

		public override string ToString()
		{
			// Two-digit upper-case hex bytes separated by spaces, for example [10, 255] gives "0A
			// FF".
			return format(1, 2, " ", false, true);
		}

		private interface FieldFormatter
		{
			string toString(int i);
		}

		private static readonly FieldFormatter decimalFormatter = new AnonymousClassFieldFormatter();

		private class AnonymousClassFieldFormatter : FieldFormatter
		{
			public virtual string toString(int i)
			{
				return IntegerGlue.toString(i);
			}
		}

		private static readonly FieldFormatter hexFormatter = new AnonymousClassFieldFormatter1();

		private class AnonymousClassFieldFormatter1 : FieldFormatter
		{
			public virtual string toString(int i)
			{
				return Convert.ToString(i, 16);
			}
		}

		private byte[] bytes;
	}
}
