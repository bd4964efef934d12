using System;
using System.Text;

namespace com.melsabex.util
{
	/// <summary> A .NET implementation of the java.lang.StringBuilder.
	///
	/// </summary>
	public sealed class WilyStringBuilder
	{
		/// <summary>
		/// The default capacity and the "+16" headroom in the string constructor both use this
		/// value.
		/// </summary>
		private const int DEFAULT_CAPACITY = 16;
		private const int NOT_FOUND = -1;
		private char[] contents;
		private int length_Renamed_Field;

		/// <summary> Constructs a StringBuilder with default size of 16.
		/// </summary>
		public WilyStringBuilder():this(DEFAULT_CAPACITY)
		{
		}
		
		/// <summary> Constructs a StringBuilder with the specified capacity.
		/// </summary>
		/// <param name="capacity">The initial capacity of this StringBuilder.
		/// The buffer grows when the size of the input exceeds the capacity.
		/// </param>
		public WilyStringBuilder(int capacity)
		{
			contents = new char[capacity];
		}
		
		/// <summary> Constructs a new StringBuilder from the given string.
		/// The initial size of the builder will be the length of the
		/// string passed in + 16
		///
		/// </summary>
		/// <param name="str">Initial contents from this StringBuilder will contain
		/// </param>
		/// <throws>  NullPointerException </throws>
		public WilyStringBuilder(System.String str)
		{
			length_Renamed_Field = str.Length;
			// A null str throws on .Length before anything is allocated.
			contents = new char[length_Renamed_Field + DEFAULT_CAPACITY];
			SupportClass.GetCharsFromString(str, 0, length_Renamed_Field, contents, 0);
		}
		
		/// <summary> Returns the capacity of this StringBuilder.
		///
		/// </summary>
		/// <returns> the capacity of this StringBuilder.
		/// </returns>
		public int capacity()
		{
			return contents.Length;
		}
		
		/// <summary>Appends a String to this StringBuilder.
		///
    	/// </summary>
		/// <param name="str">The String to append.
		/// </param>
		/// <returns>This StringBuilder after the append operation.
		/// </returns>
		/// <throws>  NullPointerException </throws>
		public WilyStringBuilder append(System.String str)
		{
			// A null argument appends the four characters "null" rather than throwing.
			System.String strTemp = (str == null ? "null" : str);
			int strLength = strTemp.Length;
			int newSize = length_Renamed_Field + strLength;
			// Growth must happen before the copy, because the copy writes at offset length into
			// contents.
			ensureCapacity(newSize);
			SupportClass.GetCharsFromString(strTemp, 0, strLength, contents, length_Renamed_Field);
			length_Renamed_Field = newSize;
			return this;
		}
		
		/// <summary>Appends a char to this StringBuilder.
		///
    	/// </summary>
		/// <param name="c">The char to append.
		/// </param>
		/// <returns>This StringBuilder after the append operation.
		/// </returns>
		public WilyStringBuilder append(char c)
		{
			ensureCapacity(length_Renamed_Field + 1);
			// The post-increment stores at the old length and then advances it, keeping length
			// equal to the next free slot.
			contents[length_Renamed_Field++] = c;
			return this;
		}
		
		/// <summary>Appends an int to this StringBuilder.
		///
    	/// </summary>
		/// <param name="i">The integer value to append.
		/// </param>
		/// <returns>This StringBuilder after the append operation.
		/// </returns>
		public WilyStringBuilder append(int i)
		{
			return append(System.Convert.ToString(i));
		}
		
		/// <summary> Replaces a substring within this StringBuilder with another
		/// substring.  The substring begins at the start and extends to the character
		/// at index end -1 or to the end of this StringBuilder if no such character
		/// exists.  The characters of the substring are removed, then the string
		/// str is inserted at that location.  The index start must be a non-negative
		/// value less than or equal to the length of this StringBuilder and less
		/// than or equal to index end.
		///
    	/// </summary>
		/// <param name="start">The beginning of the substring to replace, inclusive.
		/// </param>
		/// <param name="end">The ending of the substring to replace, exclusive.
		/// </param>
		/// <param name="str">The string to insert in place of the substring.
		/// The contents of this string will be placed at the indicated location.
		/// </param>
		/// <returns>This StringBuilder after the replace operation.
		/// </returns>
		/// <throws>  ArgumentOutOfRangeException if start is negative, greater than this
		/// StringBuilder's length or greater than end.</throws>
		/// <throws>  NullPointerException </throws>
		public WilyStringBuilder replace(int start, int end, System.String str)
		{
			if (start < 0)
			{
				throw new System.ArgumentOutOfRangeException(System.String.Empty, "start < 0");
			}
			if (start > end)
			{
				throw new System.ArgumentOutOfRangeException(System.String.Empty, "start > end");
			}
			// end may pass the current length; it is clamped to length below rather than rejected.
			if (start > length_Renamed_Field)
			{
				throw new System.ArgumentOutOfRangeException(System.String.Empty, "start > length()");
			}
			
			int len = str.Length;
			int end2 = System.Math.Min(length_Renamed_Field, end);
			// shift is the net change in length. Replacing "bc" in "abcd" (start 1, end 3) with
			// "XYZ" gives shift = -2 + 3 = 1, and the new length is 5.
			int shift = - (end2 - start) + len;
			int newCount = length_Renamed_Field + shift;
			ensureCapacity(newCount);
			
			if (shift != 0)
			{
				int followLength = length_Renamed_Field - end2;
				if (followLength > 0)
				{
					// The tail is moved before the new text is written so the insert cannot
					// overwrite characters not yet moved. Array.Copy handles the overlap within
					// the same array.
					System.Array.Copy(contents, end2, contents, start + len, followLength);
				}
			}
			
			SupportClass.GetCharsFromString(str, 0, len, contents, start);
			
			length_Renamed_Field = newCount;
			return this;
		}
		
		/// <summary> Returns the current length of this StringBuilder.
		/// </summary>
		/// <returns> the length of the string this builder represents.
		/// </returns>
		public int length()
		{
			return length_Renamed_Field;
		}
		
		/// <summary> Ensures that this StringBuilder can hold the specified
		/// number of characters without reallocating. If minimumCapacity exceeds
		/// the current capacity, the buffer grows to the larger of minimumCapacity
		/// and twice the current capacity plus 2.
		/// </summary>
		/// <param name="minimumCapacity">The number of characters that the buffer should hold.
		/// </param>
		public void ensureCapacity(int minimumCapacity)
		{
			if (minimumCapacity > contents.Length)
			{
				// The buffer doubles plus 2, so a capacity of 16 grows to 34 unless more is
				// requested. This keeps appends amortized linear.
				int newLength = System.Math.Max(minimumCapacity, contents.Length * 2 + 2);
				char[] newContents = new char[newLength];
				// Only the live characters up to the current length are copied; slack beyond it is
				// not carried over.
				System.Array.Copy(contents, 0, newContents, 0, length_Renamed_Field);
				contents = newContents;
			}
		}
		
		/// <summary> Sets the length of the character sequence in this StringBuilder.
		/// If the given length is less than the current length, this StringBuilder
		/// is truncated to the given length. Otherwise, nul characters are appended
		/// to this StringBuilder until its length is equal to the given length.
		///
    	/// </summary>
		/// <param name="newLength">The new length of this StringBuilder.
		/// </param>
		public void  setLength(int newLength)
		{
			if (newLength > length_Renamed_Field)
			{
				ensureCapacity(newLength);
				// Growing fills the gap with nul characters so stale data from earlier, longer
				// contents does not reappear. Shrinking just lowers the length and leaves the
				// buffer as it is.
				SupportClass.ArraySupport.Fill(contents, length_Renamed_Field, newLength, '\x0000');
			}
			length_Renamed_Field = newLength;
		}
		
		/// <summary> Sets the char sequence of this StringBuilder. The contents of
		/// this StringBuilder will be replaced with that of the input String.
		///
    	/// </summary>
		/// <param name="str">Contents that will be used to replace this StringBuilder's
		/// existing contents.
		/// </param>
		/// <returns>A StringBuilder object with value of to equal to that of the input String.
		/// </returns>
		/// <throws>  NullPointerException </throws>
		
		public WilyStringBuilder setString(System.String str)
		{
			if (str == null)
			{
				throw new System.NullReferenceException();
			}
			// The length is reset before ensureCapacity so that a growth copies no old characters
			// that are about to be overwritten.
			length_Renamed_Field = 0;
			int strSize = str.Length;
			ensureCapacity(strSize);
			SupportClass.GetCharsFromString(str, 0, strSize, contents, 0);
			length_Renamed_Field = strSize;
			return this;
		}
		
		/// <summary> Returns the position of the first occurrence of the input character
		/// sequence in this StringBuilder.  If it can not find a match, a -1
		/// is returned.
		///
    	/// </summary>
		/// <param name="str">Characters to find a match for in this StringBuilder.
		/// </param>
		/// <returns>The position of the found characters in this StringBuilder.
		/// </returns>
		/// <throws>  NullPointerException </throws>
		public int indexOf(char[] str)
		{
			if (str == null)
			{
				throw new System.NullReferenceException();
			}
			// An empty pattern matches at position 0, even in an empty builder.
			if (str.Length == 0)
			{
				return 0;
			}
			if (str.Length > length_Renamed_Field)
			{
				return NOT_FOUND;
			}
			// Starts past length - pattern length cannot hold the whole pattern, which keeps
			// contents[i + j] inside the live text. For a length of 5 and a pattern of 2, i runs
			// from 0 to 3.
			int right = length_Renamed_Field - str.Length + 1;
			for (int i = 0; i < right; i++)
			{
				if (contents[i] == str[0])
				{
					bool match = true;
					for (int j = 1; j < str.Length; j++)
					{
						if (contents[i + j] != str[j])
						{
							match = false;
							break;
						}
					}
					if (match)
					{
						return i;
					}
				}
			}
			return NOT_FOUND;
		}
		
		/// <summary> Converts the StringBuilder to a String object.
		/// This StringBuilder will not be reset to zero.
		///
    	/// </summary>
		/// <returns>A String object contain the contents of this StringBuilder.
		/// </returns>
		public override System.String ToString()
		{
			return new System.String(contents, 0, length_Renamed_Field);
		}
	}
}
