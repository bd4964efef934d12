using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.dotnetglue.java.io
{
	/// <summary>
	/// The Java-conversion helpers (byte signedness, unsigned shifts, stream reads with Java's
	/// end-of-stream value, Java-style collection text, tokenizers). One class for every name
	/// callers use: the global <c>SupportClass</c> hands on to this one.
	/// </summary>
	public class SupportClass
	{
		/// <summary>Only the global-namespace name derives from this class.</summary>
		protected SupportClass()
		{
		}

		/// <summary>Java's <c>&gt;&gt;&gt;</c>: shifts in zeros whatever the sign.</summary>
		public static int URShift(int number, int bits)
		{
			return (int) (((uint) number) >> bits);
		}

		/// <summary>Java's <c>&gt;&gt;&gt;</c>; the count is taken modulo 32 as in Java.</summary>
		public static int URShift(int number, long bits)
		{
			return URShift(number, (int) bits);
		}

		/// <summary>Java's <c>&gt;&gt;&gt;</c> on a long.</summary>
		public static long URShift(long number, int bits)
		{
			return (long) (((ulong) number) >> bits);
		}

		/// <summary>Java's <c>&gt;&gt;&gt;</c>; the count is taken modulo 64 as in Java.</summary>
		public static long URShift(long number, long bits)
		{
			return URShift(number, (int) bits);
		}

		/// <summary>Same bits, read as unsigned.</summary>
		public static byte[] ToByteArray(sbyte[] sbyteArray)
		{
			if (sbyteArray == null)
			{
				return null;
			}
			byte[] byteArray = new byte[sbyteArray.Length];
			Buffer.BlockCopy(sbyteArray, 0, byteArray, 0, sbyteArray.Length);
			return byteArray;
		}

		/// <summary>One byte per character (the low eight bits), as JLCA did.</summary>
		public static byte[] ToByteArray(string sourceString)
		{
			if (sourceString == null)
			{
				return null;
			}
			byte[] byteArray = new byte[sourceString.Length];
			for (int i = 0; i < sourceString.Length; i++)
			{
				byteArray[i] = (byte) sourceString[i];
			}
			return byteArray;
		}

		/// <summary>Boxed numbers to their low byte (null counts as zero).</summary>
		public static byte[] ToByteArray(object[] tempObjectArray)
		{
			if (tempObjectArray == null)
			{
				return null;
			}
			byte[] byteArray = new byte[tempObjectArray.Length];
			for (int i = 0; i < tempObjectArray.Length; i++)
			{
				byteArray[i] = tempObjectArray[i] == null ? (byte) 0 : unchecked((byte) Convert.ToInt64(tempObjectArray[i]));
			}
			return byteArray;
		}

		/// <summary>Same bits, read as signed (Java's byte).</summary>
		public static sbyte[] ToSByteArray(byte[] byteArray)
		{
			if (byteArray == null)
			{
				return null;
			}
			sbyte[] sbyteArray = new sbyte[byteArray.Length];
			Buffer.BlockCopy(byteArray, 0, sbyteArray, 0, byteArray.Length);
			return sbyteArray;
		}

		/// <summary>One character per byte (Latin-1), the reverse of <c>ToByteArray(string)</c>.</summary>
		public static char[] ToCharArray(byte[] byteArray)
		{
			char[] chars = new char[byteArray.Length];
			for (int i = 0; i < byteArray.Length; i++)
			{
				chars[i] = (char) byteArray[i];
			}
			return chars;
		}

		/// <summary>Same as <c>ToCharArray(ToByteArray(sbyteArray))</c>.</summary>
		public static char[] ToCharArray(sbyte[] sByteArray)
		{
			return ToCharArray(ToByteArray(sByteArray));
		}

		/// <summary>
		/// Java's <c>InputStream.read(byte[], int, int)</c>: the count read, or -1 at the end of
		/// the stream; a zero count asked returns 0.
		/// </summary>
		public static int ReadInput(Stream sourceStream, sbyte[] target, int start, int count)
		{
			if (target.Length == 0 || count == 0)
			{
				return 0;
			}
			byte[] receiver = new byte[count];
			int bytesRead = sourceStream.Read(receiver, 0, count);
			if (bytesRead <= 0)
			{
				return -1;
			}
			Buffer.BlockCopy(receiver, 0, target, start, bytesRead);
			return bytesRead;
		}

		/// <summary>Java's <c>Reader.read(char[], int, int)</c>: the count read, or -1 at the end.</summary>
		public static int ReadInput(TextReader sourceTextReader, sbyte[] target, int start, int count)
		{
			if (target.Length == 0 || count == 0)
			{
				return 0;
			}
			char[] charArray = new char[count];
			int bytesRead = sourceTextReader.Read(charArray, 0, count);
			if (bytesRead <= 0)
			{
				return -1;
			}
			for (int index = 0; index < bytesRead; index++)
			{
				target[start + index] = unchecked((sbyte) charArray[index]);
			}
			return bytesRead;
		}

		/// <summary>Writes the whole array.</summary>
		public static void WriteOutput(Stream stream, sbyte[] data)
		{
			stream.Write(ToByteArray(data), 0, data.Length);
		}

		/// <summary>Java's <c>String.getChars(srcBegin, srcEnd, dst, dstBegin)</c>.</summary>
		public static void GetCharsFromString(string sourceString, int sourceStart, int sourceEnd, char[] destinationArray, int destinationStart)
		{
			sourceString.CopyTo(sourceStart, destinationArray, destinationStart, sourceEnd - sourceStart);
		}

		/// <summary>Java's <c>printStackTrace(PrintWriter)</c>: the exception text and its stack.</summary>
		public static void WriteStackTrace(Exception throwable, TextWriter stream)
		{
			stream.Write(throwable.ToString());
			stream.Flush();
		}

		/// <summary>
		/// As <c>WriteStackTrace</c>, with a stack given as text in place of the exception's own.
		/// </summary>
		public static void WriteStackTrace(Exception throwable, TextWriter stream, string stackTrace)
		{
			stream.WriteLine(throwable.GetType().FullName + ": " + throwable.Message);
			if (stackTrace != null)
			{
				stream.Write(stackTrace);
			}
			stream.Flush();
		}

		/// <summary>
		/// Java's <c>toString()</c> of a collection: <c>[a, b]</c> for collections and
		/// <c>{k=v, ...}</c> for maps, nested ones alike; any other object its own text.
		/// </summary>
		public static string CollectionToString(object c)
		{
			if (c == null)
			{
				return "null";
			}
			StringBuilder s = new StringBuilder();
			if (c is MapGlue)
			{
				s.Append("{");
				bool first = true;
				for (IteratorGlue it = ((MapGlue) c).entrySet().iterator(); it.hasNext();)
				{
					MapEntryGlue entry = (MapEntryGlue) it.next();
					s.Append(first ? "" : ", ").Append(elementToString(entry.getKey(), c)).Append("=").Append(elementToString(entry.getValue(), c));
					first = false;
				}
				return s.Append("}").ToString();
			}
			if (c is CollectionGlue)
			{
				s.Append("[");
				bool first = true;
				for (IteratorGlue it = ((CollectionGlue) c).iterator(); it.hasNext();)
				{
					s.Append(first ? "" : ", ").Append(elementToString(it.next(), c));
					first = false;
				}
				return s.Append("]").ToString();
			}
			if (c is IDictionary)
			{
				s.Append("{");
				bool first = true;
				foreach (DictionaryEntry entry in (IDictionary) c)
				{
					s.Append(first ? "" : ", ").Append(elementToString(entry.Key, c)).Append("=").Append(elementToString(entry.Value, c));
					first = false;
				}
				return s.Append("}").ToString();
			}
			if (c is ICollection)
			{
				s.Append("[");
				bool first = true;
				foreach (object element in (ICollection) c)
				{
					s.Append(first ? "" : ", ").Append(elementToString(element, c));
					first = false;
				}
				return s.Append("]").ToString();
			}
			return c.ToString();
		}

		private static string elementToString(object element, object owner)
		{
			if (element == owner)
			{
				return "(this Collection)";
			}
			if (element is bool)
			{
				return ((bool) element) ? "true" : "false";
			}
			if (element is string || element == null)
			{
				return element == null ? "null" : (string) element;
			}
			return CollectionToString(element);
		}

		/// <summary>
		/// Java's <c>DocumentBuilder.parse(InputSource)</c>: loads the source into
		/// <paramref name="document"/> and returns it.
		/// </summary>
		public static System.Xml.XmlDocument ParseDocument(System.Xml.XmlDocument document, global::XmlSourceSupport source)
		{
			if (source.Characters != null)
			{
				document.Load(source.Characters);
			}
			else if (source.Bytes != null)
			{
				document.Load(source.Bytes);
			}
			else
			{
				document.Load(source.Uri);
			}
			return document;
		}

		/// <summary>Java's <c>Arrays.equals</c> and <c>Arrays.fill</c>.</summary>
		public class ArraySupport
		{
			/// <summary>Same length and equal elements (null arrays only equal each other).</summary>
			public static bool Equals(Array array1, Array array2)
			{
				if (array1 == array2)
				{
					return true;
				}
				if (array1 == null || array2 == null || array1.Length != array2.Length)
				{
					return false;
				}
				for (int i = 0; i < array1.Length; i++)
				{
					if (!object.Equals(array1.GetValue(i), array2.GetValue(i)))
					{
						return false;
					}
				}
				return true;
			}

			/// <summary>Every element to <paramref name="fillValue"/>.</summary>
			public static void Fill(Array array, object fillValue)
			{
				Fill(array, 0, array.Length, fillValue);
			}

			/// <summary>Elements from <paramref name="fromindex"/> (inclusive) to <paramref name="toindex"/> (exclusive).</summary>
			public static void Fill(Array array, int fromindex, int toindex, object fillValue)
			{
				if (fromindex > toindex)
				{
					throw new ArgumentException("fromIndex(" + fromindex + ") > toIndex(" + toindex + ")");
				}
				if (fromindex < 0 || toindex > array.Length)
				{
					throw new IndexOutOfRangeException();
				}
				for (int i = fromindex; i < toindex; i++)
				{
					array.SetValue(fillValue, i);
				}
			}
		}

		/// <summary>Java's <c>Collection.toArray(T[])</c> over a .NET collection.</summary>
		public class ICollectionSupport
		{
			/// <summary>Copies into <paramref name="objects"/> when it is big enough, else into a new array of its type.</summary>
			public static object[] ToArray(ICollection c, object[] objects)
			{
				if (objects.Length < c.Count)
				{
					objects = (object[]) Array.CreateInstance(objects.GetType().GetElementType(), c.Count);
				}
				int index = 0;
				foreach (object element in c)
				{
					objects[index++] = element;
				}
				return objects;
			}
		}

		/// <summary>Java's <c>equals</c> of collections: same elements in the same order.</summary>
		public class EqualsSupport
		{
			/// <summary>True when <paramref name="obj"/> is a collection with the same elements in order.</summary>
			public static bool Equals(ICollection source, object obj)
			{
				if (source == obj)
				{
					return true;
				}
				ICollection target = obj as ICollection;
				if (source == null || target == null || source.Count != target.Count)
				{
					return false;
				}
				IEnumerator e1 = source.GetEnumerator();
				IEnumerator e2 = target.GetEnumerator();
				while (e1.MoveNext() && e2.MoveNext())
				{
					if (!object.Equals(e1.Current, e2.Current))
					{
						return false;
					}
				}
				return true;
			}
		}

		/// <summary>Java's <c>StringTokenizer</c>.</summary>
		public class Tokenizer : IEnumerator
		{
			private long fCurrentPos = 0;
			private readonly string fDelimiters = " \t\n\r\f";
			private readonly char[] fChars;
			private readonly bool fIncludeDelimiters = false;

			/// <summary>Splits at the given delimiter characters.</summary>
			public Tokenizer(string source, string delimiters)
			{
				fChars = source.ToCharArray();
				fDelimiters = delimiters;
			}

			/// <summary>With <paramref name="includeDelimiters"/>, each delimiter is a token of its own.</summary>
			public Tokenizer(string source, string delimiters, bool includeDelimiters) : this(source, delimiters)
			{
				fIncludeDelimiters = includeDelimiters;
			}

			/// <summary>The next token.</summary>
			public string NextToken()
			{
				if (fCurrentPos == fChars.Length)
				{
					throw new ArgumentOutOfRangeException();
				}
				if (Array.IndexOf(fDelimiters.ToCharArray(), fChars[fCurrentPos]) != -1 && fIncludeDelimiters)
				{
					return "" + fChars[fCurrentPos++];
				}
				return nextToken(fDelimiters.ToCharArray());
			}

			private string nextToken(char[] delimiters)
			{
				string token = "";
				long pos = fCurrentPos;
				// skip leading delimiters
				while (Array.IndexOf(delimiters, fChars[fCurrentPos]) != -1)
				{
					if (++fCurrentPos == fChars.Length)
					{
						fCurrentPos = pos;
						throw new ArgumentOutOfRangeException();
					}
				}
				while (Array.IndexOf(delimiters, fChars[fCurrentPos]) == -1)
				{
					token += fChars[fCurrentPos];
					if (++fCurrentPos == fChars.Length)
					{
						break;
					}
				}
				return token;
			}

			/// <summary>True while a token is left.</summary>
			public bool HasMoreTokens()
			{
				long pos = fCurrentPos;
				try
				{
					NextToken();
				}
				catch (ArgumentOutOfRangeException)
				{
					return false;
				}
				finally
				{
					fCurrentPos = pos;
				}
				return true;
			}

			/// <summary>The number of tokens left, without consuming them.</summary>
			public int Count
			{
				get
				{
					long pos = fCurrentPos;
					int i = 0;
					try
					{
						while (true)
						{
							NextToken();
							i++;
						}
					}
					catch (ArgumentOutOfRangeException)
					{
						fCurrentPos = pos;
						return i;
					}
				}
			}

			/// <summary>The current token (IEnumerator).</summary>
			public object Current
			{
				get { return NextToken(); }
			}

			/// <summary>IEnumerator.</summary>
			public bool MoveNext()
			{
				return HasMoreTokens();
			}

			/// <summary>IEnumerator.</summary>
			public void Reset()
			{
			}
		}

		/// <summary>
		/// Java's <c>StreamTokenizer</c> over a string: word, quote, whitespace and comment
		/// characters; no number parsing once <c>ResetSyntax</c> has run.
		/// </summary>
		public class StreamTokenizerSupport
		{
			/// <summary>End of the input.</summary>
			public const int TT_EOF = -1;
			/// <summary>End of a line (only when line ends are significant).</summary>
			public const int TT_EOL = '\n';
			/// <summary>A number token.</summary>
			public const int TT_NUMBER = -2;
			/// <summary>A word token.</summary>
			public const int TT_WORD = -3;
			private const int kNothing = -4;

			private const byte kWhitespace = 1;
			private const byte kDigit = 2;
			private const byte kAlpha = 4;
			private const byte kQuote = 8;
			private const byte kComment = 16;

			private readonly byte[] fCharTypes = new byte[256];
			private readonly string fSource;
			private int fPosition;

			/// <summary>The type of the last token.</summary>
			public int ttype = kNothing;
			/// <summary>The text of the last word or quoted token.</summary>
			public string sval;
			/// <summary>The value of the last number token.</summary>
			public double nval;

			/// <summary>Java's default syntax over <paramref name="source"/>.</summary>
			public StreamTokenizerSupport(string source)
			{
				fSource = source;
				WordChars('a', 'z');
				WordChars('A', 'Z');
				WordChars(128 + 32, 255);
				WhitespaceChars(0, ' ');
				CommentChar('/');
				QuoteChar('"');
				QuoteChar('\'');
				for (int c = '0'; c <= '9'; c++)
				{
					fCharTypes[c] |= kDigit;
				}
				fCharTypes['.'] |= kDigit;
				fCharTypes['-'] |= kDigit;
			}

			/// <summary>Every character becomes ordinary.</summary>
			public void ResetSyntax()
			{
				for (int i = 0; i < fCharTypes.Length; i++)
				{
					fCharTypes[i] = 0;
				}
			}

			/// <summary>Characters from <paramref name="low"/> to <paramref name="hi"/> are word characters.</summary>
			public void WordChars(int low, int hi)
			{
				for (int i = Math.Max(low, 0); i <= hi && i < fCharTypes.Length; i++)
				{
					fCharTypes[i] |= kAlpha;
				}
			}

			/// <summary>Characters from <paramref name="low"/> to <paramref name="hi"/> separate tokens.</summary>
			public void WhitespaceChars(int low, int hi)
			{
				for (int i = Math.Max(low, 0); i <= hi && i < fCharTypes.Length; i++)
				{
					fCharTypes[i] = kWhitespace;
				}
			}

			/// <summary>The character delimits quoted strings.</summary>
			public void QuoteChar(int ch)
			{
				if (ch >= 0 && ch < fCharTypes.Length)
				{
					fCharTypes[ch] = kQuote;
				}
			}

			/// <summary>The character starts a comment to the end of the line.</summary>
			public void CommentChar(int ch)
			{
				if (ch >= 0 && ch < fCharTypes.Length)
				{
					fCharTypes[ch] = kComment;
				}
			}

			private int read()
			{
				return fPosition < fSource.Length ? fSource[fPosition++] : -1;
			}

			private byte typeOf(int c)
			{
				return c < 256 ? fCharTypes[c] : kAlpha;
			}

			/// <summary>Reads the next token and returns its type (<c>ttype</c>).</summary>
			public int NextToken()
			{
				sval = null;
				int c = read();
				while (true)
				{
					if (c < 0)
					{
						return ttype = TT_EOF;
					}
					byte ctype = typeOf(c);
					if ((ctype & kWhitespace) != 0)
					{
						c = read();
						continue;
					}
					if ((ctype & kComment) != 0)
					{
						while ((c = read()) >= 0 && c != '\n' && c != '\r')
						{
						}
						continue;
					}
					if ((ctype & kDigit) != 0 && (ctype & kAlpha) == 0)
					{
						int start = fPosition - 1;
						while ((c = read()) >= 0 && c < 256 && (fCharTypes[c] & kDigit) != 0 && c != '-')
						{
						}
						if (c >= 0)
						{
							fPosition--;
						}
						string text = fSource.Substring(start, fPosition - start);
						double value;
						if (text != "-" && text != "." && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
						{
							nval = value;
							return ttype = TT_NUMBER;
						}
						fPosition = start + 1;
						return ttype = text[0];
					}
					if ((ctype & kAlpha) != 0)
					{
						int start = fPosition - 1;
						while ((c = read()) >= 0 && (typeOf(c) & (kAlpha | kDigit)) != 0)
						{
						}
						if (c >= 0)
						{
							fPosition--;
						}
						sval = fSource.Substring(start, fPosition - start);
						return ttype = TT_WORD;
					}
					if ((ctype & kQuote) != 0)
					{
						int quote = c;
						StringBuilder text = new StringBuilder();
						while ((c = read()) >= 0 && c != quote && c != '\n' && c != '\r')
						{
							text.Append((char) c);
						}
						sval = text.ToString();
						return ttype = quote;
					}
					return ttype = c;
				}
			}
		}

		/// <summary>Java's <c>NumberFormat.getInstance()</c>, for whole numbers.</summary>
		public class TextNumberFormat
		{
			private readonly NumberFormatInfo fNumberFormat;
			private int fMinIntDigits = 1;
			private bool fGroupingUsed = true;

			private TextNumberFormat()
			{
				fNumberFormat = (NumberFormatInfo) CultureInfo.CurrentCulture.NumberFormat.Clone();
			}

			/// <summary>A number format of the current culture.</summary>
			public static TextNumberFormat getTextNumberInstance()
			{
				return new TextNumberFormat();
			}

			/// <summary>Zero-pads to at least this many digits.</summary>
			public void setMinimumIntegerDigits(int newValue)
			{
				fMinIntDigits = newValue;
			}

			/// <summary>Whether group separators are written.</summary>
			public bool GroupingUsed
			{
				get { return fGroupingUsed; }
				set { fGroupingUsed = value; }
			}

			/// <summary>The number in this format.</summary>
			public string FormatLong(long number)
			{
				string digits = Math.Abs(number).ToString(fGroupingUsed ? "#,0" : "0", fNumberFormat);
				if (!fGroupingUsed)
				{
					digits = digits.PadLeft(fMinIntDigits, '0');
				}
				else
				{
					string plain = Math.Abs(number).ToString(CultureInfo.InvariantCulture);
					if (plain.Length < fMinIntDigits)
					{
						digits = long.Parse(plain.PadLeft(fMinIntDigits, '0')).ToString("#,0", fNumberFormat).PadLeft(fMinIntDigits, '0');
					}
				}
				return number < 0 ? fNumberFormat.NegativeSign + digits : digits;
			}
		}

		/// <summary>Java's <c>DateFormat</c> styles.</summary>
		public enum DateTimeFormatFlag
		{
			FULL,
			LONG,
			MEDIUM,
			SHORT
		}

		/// <summary>A format of the time only.</summary>
		public const int TIME_FIELD = 1;

		/// <summary>A format of the date only.</summary>
		public const int DATE_FIELD = 0;

		/// <summary>
		/// Java's <c>DateFormat.getTimeInstance(style, locale)</c> (or the date one): the culture's
		/// format with the pattern of the style made its full date-time pattern.
		/// </summary>
		public static DateTimeFormatInfo GetDateTimeFormatInstance(int field, DateTimeFormatFlag style, CultureInfo culture)
		{
			DateTimeFormatInfo format = (DateTimeFormatInfo) culture.DateTimeFormat.Clone();
			if (field == TIME_FIELD)
			{
				format.FullDateTimePattern = (style == DateTimeFormatFlag.SHORT) ? format.ShortTimePattern : format.LongTimePattern;
			}
			else
			{
				format.FullDateTimePattern = (style == DateTimeFormatFlag.SHORT) ? format.ShortDatePattern : format.LongDatePattern;
			}
			return format;
		}

		/// <summary>The date in the format's full pattern (as set by <c>GetDateTimeFormatInstance</c>).</summary>
		public static string FormatDateTime(DateTimeFormatInfo format, DateTime date)
		{
			return date.ToString(format.FullDateTimePattern, format);
		}

		/// <summary>Java's <c>Calendar</c> instances over .NET calendars: each holds its date, now by default.</summary>
		public class CalendarManager
		{
			/// <summary>The one manager.</summary>
			public static readonly CalendarManager manager = new CalendarManager();

			private readonly Hashtable fCalendarDates = new Hashtable();

			/// <summary>The date set on the calendar, or now when none was set.</summary>
			public DateTime GetDateTime(Calendar calendar)
			{
				lock (fCalendarDates)
				{
					object date = fCalendarDates[calendar];
					return date == null ? DateTime.Now : (DateTime) date;
				}
			}

			/// <summary>Sets the calendar's date.</summary>
			public void SetDateTime(Calendar calendar, DateTime date)
			{
				lock (fCalendarDates)
				{
					fCalendarDates[calendar] = date;
				}
			}
		}
	}
}

/// <summary>
/// The global name of the Java-conversion helpers, which most converted files use unqualified;
/// all its members are those of <see cref="com.melsabex.dotnetglue.java.io.SupportClass"/>.
/// </summary>
public class SupportClass : com.melsabex.dotnetglue.java.io.SupportClass
{
	private SupportClass()
	{
	}
}

/// <summary>
/// Java's <c>InputSource</c>: where an XML document is read from (a byte stream, a character
/// stream or a URI).
/// </summary>
public class XmlSourceSupport
{
	/// <summary>The byte stream, or null.</summary>
	public System.IO.Stream Bytes;
	/// <summary>The character stream, or null.</summary>
	public System.IO.TextReader Characters;
	/// <summary>The URI, or null.</summary>
	public string Uri;

	/// <summary>A source reading the byte stream.</summary>
	public XmlSourceSupport(System.IO.Stream source)
	{
		Bytes = source;
	}

	/// <summary>A source reading the character stream.</summary>
	public XmlSourceSupport(System.IO.TextReader source)
	{
		Characters = source;
	}

	/// <summary>A source reading the URI.</summary>
	public XmlSourceSupport(string uri)
	{
		Uri = uri;
	}
}
