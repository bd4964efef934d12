using System;

/// <summary>
/// A MelsabexStringBuilder implements a mutable sequence of characters. This class
/// provides an API compatible with StringBuilder, but with no synchronization.
/// It can be used when you need a StringBuilder but where the 
/// thread-safety is not a issue.
/// </summary>

namespace com.melsabex.util {
	
	/// <summary>
	/// Only the first length_Renamed_Field chars of contents belong to the value. The rest is spare
	/// capacity.
	/// </summary>
	public sealed class MelsabexStringBuilder
	{
		private const int DEFAULT_CAPACITY = 16;
		private const int NOT_FOUND = -1;
		
		/// <summary> The characters that make up this buffer.</summary>
		private char[] contents;
		
		/// <summary> The count of characters used in this buffer.</summary>
		private int length_Renamed_Field;
		
		/// <summary>
		/// Constructs a new StringBuffer using the default capacity.
		/// </summary>
		public MelsabexStringBuilder() : this(DEFAULT_CAPACITY)
		{
		}
		
		/// <summary>
		/// Constructs a new StringBuffer using the specified capacity.
		/// </summary>
		public MelsabexStringBuilder(int capacity)
		{
			contents = new char[capacity];
		}
		
		/// <summary>
		/// Constructs a new StringBuffer using the specified initial value.
		/// </summary>
		public MelsabexStringBuilder(System.String str)
		{
			length_Renamed_Field = str.Length;
			// The initial string is given 16 spare chars beyond its length.
			contents = new char[length_Renamed_Field + DEFAULT_CAPACITY];
			SupportClass.GetCharsFromString(str, 0, length_Renamed_Field, contents, 0);
		}
		
		/// <summary>
		/// Returns the maximum size of the buffer. </summary>
		/// <returns> the maximum size of the buffer. </returns>
		public int capacity()
		{
			return contents.Length;
		}
		
		/// <summary>
		/// Appends the string to this string buffer. 
		/// </summary>
		public MelsabexStringBuilder append(System.String str)
		{
			// A null argument appends the four characters "null".
			System.String tmp = (str == null)?"null":str;
			int tmpLength = tmp.Length;
			int newCount = length_Renamed_Field + tmpLength;
			ensureCapacity(newCount);
			SupportClass.GetCharsFromString(tmp, 0, tmpLength, contents, length_Renamed_Field);
			length_Renamed_Field = newCount;
			return this;
		}
		
		/// <summary>
		/// Appends the char to this string buffer. 
		/// </summary>
		public MelsabexStringBuilder append(char c)
		{
			ensureCapacity(length_Renamed_Field + 1);
			contents[length_Renamed_Field++] = c;
			return this;
		}
		
		/// <summary>
		/// Appends the int to this string buffer. 
		/// </summary>
		public MelsabexStringBuilder append(int i)
		{
			return append(System.Convert.ToString(i));
		}
		
		/// <summary>
		/// An end past the length is clamped to the length, and start == length appends. A null str
		/// throws at str.Length, before anything is changed.
		/// </summary>
		public MelsabexStringBuilder replace(int start, int end, System.String str)
		{
			if (start < 0)
				throw new System.ArgumentOutOfRangeException(string.Empty, "start < 0");
			if (start > end)
				throw new System.ArgumentOutOfRangeException(string.Empty, "start > end");
			if (start > length_Renamed_Field)
				throw new System.ArgumentOutOfRangeException(string.Empty, "start > length()");
			
			int replacementLength = str.Length;
			
			int effectiveEnd = (length_Renamed_Field < end) ? length_Renamed_Field : end;
			// For "abcdef" with replace(1, 3, "WXYZ"): effectiveEnd 3, delta -2 + 4 = 2, new
			// length 8.
			int lengthDelta = -(effectiveEnd - start) + replacementLength;
			int newCount = length_Renamed_Field + lengthDelta;
			ensureCapacity(newCount);
			if (lengthDelta != 0)
			{
				int tailLength = length_Renamed_Field - effectiveEnd;
				if (tailLength > 0)
				{
					// The tail must be moved before str is copied in, or the copy would overwrite
					// it. In the example above, "def" moves from index 3 to index 5. Array.Copy
					// handles the overlapping ranges.
					System.Array.Copy(contents, effectiveEnd, contents, start + replacementLength, tailLength);
				}
			}
			SupportClass.GetCharsFromString(str, 0, replacementLength, contents, start);
			length_Renamed_Field = newCount;
			return this;
		}
		
		/// <summary>
		/// Returns the number of chars in this buffer. </summary>
		/// <returns> the current value of length.
		/// </returns>
		public int length()
		{
			return length_Renamed_Field;
		}
		
		/// <summary>
		/// Increase the capacity. 
		/// </summary>
		public void ensureCapacity(int minimumCapacity)
		{
			if (minimumCapacity > contents.Length)
			{
				// Capacity grows to twice plus 2 (16 becomes 34), or to exactly minimumCapacity if
				// that is larger. Only the used chars are carried over.
				int newLength = ((contents.Length * 2 + 2) < minimumCapacity)? minimumCapacity:(contents.Length * 2 + 2);
				char[] newContents = new char[newLength];
				System.Array.Copy(contents, 0, newContents, 0, length_Renamed_Field);
				contents = newContents;
			}
		}
		
		/// <summary>
		/// Set the length.
		/// </summary>
		public void setLength(int newLength)
		{
			// Growing pads the new chars with '\0'. Shrinking only lowers the count and leaves the
			// old chars in the array.
			if (newLength > length_Renamed_Field)
			{
				ensureCapacity(newLength);
				SupportClass.ArraySupport.Fill(contents, length_Renamed_Field, newLength, '\x0000');
			}
			
			length_Renamed_Field = newLength;
		}
		
        ///<summary> Sets the value of this String Builder to the input string.
        ///
        /// This method is required by this library; i.e., it is not
        /// available in StringBuilder. (StringBuilder has a single 
        /// public constructor using a String.)
        /// </summary>

		public MelsabexStringBuilder setString(System.String str)
		{
			if (str == null)
				throw new System.NullReferenceException();
			
			// The length is reset first, so ensureCapacity copies none of the old contents when it
			// grows.
			length_Renamed_Field = 0;
			int temp = str.Length;
			ensureCapacity(temp);
			SupportClass.GetCharsFromString(str, 0, temp, contents, 0);
			length_Renamed_Field = temp;
			return this;
		}
		
		/// <summary> 
		/// Find the position of the given array as a subarray of the string
		/// builder. 
		/// <p>
		/// This routine implements a simple O(m*l) lookup algorithm, where m is 
		/// the length  of the char array and l is the length of the buffer. It 
		/// is a variation of <code>indexOf(String)</code>.
		/// <p>
		/// It throws a NullReferenceException for a null array, returns 0 for an
		/// empty array and -1 when the array is longer than the buffer or is
		/// not found.
		/// </summary>
		public int indexOf(char[] str) 
		{
			if (str == null) 
			{
				throw new System.NullReferenceException();
			}
			
			if (str.Length == 0) 
			{
				return 0;
			}
			if (str.Length > length_Renamed_Field) 
			{
				return NOT_FOUND;
			}
			
			// This is the number of start positions where str still fits. For length 5 and str
			// length 2, positions 0 to 3 are tried.
			int searchRange = length_Renamed_Field - str.Length + 1;
			for (int i = 0; i < searchRange; i++) 
			{
				if (contents[i] == str[0]) 
				{
					bool found = true;
					for (int j = 1; j < str.Length; j++) 
					{
						if (contents[i + j] != str[j]) 
						{
							found = false;
							break;
						}
					}
					if (found) 
					{
						return i;
					}
				}
			}
			
			return NOT_FOUND;
		}
		
		/// <summary>
		/// Returns the String representation of this character sequence.
		/// </summary>
		public override System.String ToString()
		{
			return contents == null?null:new System.String(contents, 0, length_Renamed_Field);
		}
	}
}
