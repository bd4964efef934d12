/*
 * Collects text written through the StreamWriter interface into a growable in-memory char array
 * rather than the wrapped stream, so a caller can read it back with getString and clear it with
 * reset. Every Write and WriteLine overload ends in the char[] or String Write, which doubles the
 * buffer as needed and then copies at the cursor.
 */
using System;
using System.IO;

namespace com.melsabex.introscope.agent.exception
{

	/// <summary> A lightweight, flexible replacement for PrintStream for producing
	/// debug information.
	/// 
	/// </summary>
	internal sealed class StackTracePrintStream:StreamWriter
	{
        private const String kLineSeparatorPropertyName = "line.separator";
        /// <summary>
        /// Separator characters, read once from the "line.separator" property and appended by every
        /// WriteLine overload.
        /// </summary>
        private char[] fLineSeparator;
        /// <summary>
        /// Index of the next free slot, which is also the count of valid characters that getString
        /// returns.
        /// </summary>
        private int fCursor;
        private char[] fChars;
        private int fCharCount;

        /// <summary>
        /// The stream only satisfies the base constructor; the overrides here write into fChars
        /// instead.
        /// </summary>
        public StackTracePrintStream(Stream dummy, int initialSize)
				: base(dummy)
		{
            fLineSeparator = com.melsabex.dotnetglue.java.lang.SystemGlue.getProperty(kLineSeparatorPropertyName).ToCharArray();
			fCursor = 0;
			fChars = new char[initialSize];
			fCharCount = initialSize;
		}
		
		public override void Write(char[] data)
		{
			// Doubles until the data fits: with 16 slots and the cursor at 10, a 40-char write
			// grows the buffer to 32, then to 64.
			while (fCursor + data.Length > fCharCount)
			{
				growBuffer();
			}
			Array.Copy(data, 0, fChars, fCursor, data.Length);
			fCursor += data.Length;
		}
		
		public override void Write(String s)
		{
			if (s == null)
			{
				// A null string is written as the four characters "null".
				s = "null";
			}
			int length = s.Length;
			while (fCursor + length > fCharCount)
			{
				growBuffer();
			}
			SupportClass.GetCharsFromString(s, 0, length, fChars, fCursor);
			fCursor += length;
		}
		
		public override void Write(Object obj)
		{
			Write(System.Convert.ToString(obj));
		}
		
		public override void WriteLine(char[] data)
		{
			Write(data);
			printSeparator();
		}
		
		public override void WriteLine(String s)
		{
			Write(s);
			printSeparator();
		}
		
		public override void WriteLine(Object obj)
		{
			Write(obj);
			printSeparator();
		}
		
		public override void WriteLine()
		{
			printSeparator();
		}
		
		private void  printSeparator()
		{
			Write(fLineSeparator);
		}
		
		private void  growBuffer()
		{
			// Content up to the old size is copied over; doubling keeps the number of resizes
			// small as the text grows.
			int newCharCount = fCharCount * 2;
			char[] newChars = new char[newCharCount];
			Array.Copy(fChars, 0, newChars, 0, fCharCount);
			fCharCount = newCharCount;
			fChars = newChars;
		}
		
		/// <summary> Returns the string contents of this message.  WARNING: This uses more
		/// memory than necessary.  Should only be used to log nested exception
		/// stack traces.
		/// </summary>
		public String getString()
		{
			return new String(fChars, 0, fCursor); 
		}
		
		/// <summary>
		/// Only rewinds the cursor; the grown buffer is kept, and later writes overwrite the old
		/// characters.
		/// </summary>
		public void  reset()
		{
			fCursor = 0;
		}

        /// <summary>
        /// These overrides put nothing into the base writer, so there is nothing to push out.
        /// </summary>
        public override void Flush()
        {
            //nothing to do 
        }
    }
}
