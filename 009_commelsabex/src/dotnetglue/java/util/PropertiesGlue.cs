using System;
using System.IO;
using System.Text;

namespace com.melsabex.dotnetglue.java.util
{
	/// <summary>
	/// String properties, as java.util.Properties: a HashtableGlue of string keys and values, with an
	/// optional table of defaults that getProperty and propertyNames fall back to. load reads Java's
	/// .properties syntax.
	/// </summary>
	[Serializable]
	public class PropertiesGlue : HashtableGlue
	{
		/// <summary>
		/// Looked up when a key is not in this table; never changed by this table.
		/// </summary>
		protected internal PropertiesGlue fDefaults;

		public PropertiesGlue()
		{
		}

		/// <summary>
		/// An empty table whose lookups fall back to defaults. The defaults are not copied, so later
		/// changes to them show through.
		/// </summary>
		public PropertiesGlue(PropertiesGlue defaults)
		{
			fDefaults = defaults;
		}

		/// <summary>
		/// The value of key when it is a string, else the defaults' value, else null.
		/// </summary>
		public virtual String getProperty(String key)
		{
			String result = base.getValue(key) as String;
			if (result == null && fDefaults != null)
			{
				result = fDefaults.getProperty(key);
			}
			return result;
		}

		public virtual String getProperty(String key, String defaultValue)
		{
			String result = getProperty(key);
			return result == null ? defaultValue : result;
		}

		/// <summary>
		/// Returns the previous value of key, or null.
		/// </summary>
		public virtual Object setProperty(String key, String newValue)
		{
			return put(key, newValue);
		}

		/// <summary>
		/// The keys of this table and of its defaults, each once, enumerated from a copy taken now.
		/// </summary>
		public virtual EnumerationGlue propertyNames()
		{
			HashSetGlue seen = new HashSetGlue();
			ArrayListGlue names = new ArrayListGlue();
			collectNames(seen, names);
			return new VectorGlue.ArrayEnumeration(names.toArray());
		}

		private void collectNames(HashSetGlue seen, ArrayListGlue names)
		{
			if (fDefaults != null)
			{
				fDefaults.collectNames(seen, names);
			}
			Object[] keys = keySet().toArray();
			for (int i = 0; i < keys.Length; i++)
			{
				if (seen.add(keys[i]))
				{
					names.add(keys[i]);
				}
			}
		}

		/// <summary>
		/// Adds the properties read from inStream, which is read as ISO-8859-1 (other characters come
		/// in as \uXXXX escapes) and left open. The syntax is Java's: lines whose first non-blank
		/// character is # or ! are comments; a line ending in an odd number of backslashes goes on in
		/// the next line, whose leading blanks are dropped; the key ends at the first unescaped '=',
		/// ':' or blank, and one '=' or ':' with the blanks around it separates it from the value;
		/// \t \n \r \f and \uXXXX are escapes, and a backslash before any other character stands for
		/// that character. A malformed \u escape throws ArgumentException.
		/// </summary>
		public virtual void load(Stream inStream)
		{
			String text;
			// The reader is not disposed, since disposing it would close the caller's stream.
			StreamReader reader = new StreamReader(inStream, Encoding.GetEncoding("ISO-8859-1"), false);
			text = reader.ReadToEnd();
			int position = 0;
			StringBuilder line = new StringBuilder();
			while (readLogicalLine(text, ref position, line))
			{
				parseLine(line.ToString());
			}
		}

		/// <summary>
		/// As load(Stream), but the characters come from reader as they are (Java's load(Reader));
		/// the reader is left open.
		/// </summary>
		public virtual void load(TextReader reader)
		{
			String text = reader.ReadToEnd();
			int position = 0;
			StringBuilder line = new StringBuilder();
			while (readLogicalLine(text, ref position, line))
			{
				parseLine(line.ToString());
			}
		}

		/// <summary>
		/// Reads the next logical line that is neither blank nor a comment into line, with leading
		/// blanks and line continuations removed (escapes are kept for parseLine). False at the end.
		/// </summary>
		private static bool readLogicalLine(String text, ref int position, StringBuilder line)
		{
			line.Length = 0;
			int length = text.Length;
			bool skipBlanks = true;
			bool isNewLine = true;
			bool isComment = false;
			bool appendedLineBegin = false;
			bool precedingBackslash = false;
			while (position < length)
			{
				char c = text[position++];
				if (skipBlanks)
				{
					// Blank lines are skipped too, except right after a continuation, where the
					// empty line ends the logical line.
					if (c == ' ' || c == '\t' || c == '\f' || (!appendedLineBegin && (c == '\r' || c == '\n')))
					{
						continue;
					}
					skipBlanks = false;
					appendedLineBegin = false;
				}
				if (isNewLine)
				{
					isNewLine = false;
					if (c == '#' || c == '!')
					{
						isComment = true;
						continue;
					}
				}
				if (c != '\n' && c != '\r')
				{
					line.Append(c);
					precedingBackslash = c == '\\' && !precedingBackslash;
					continue;
				}
				// The end of a natural line; \r\n counts as one.
				if (c == '\r' && position < length && text[position] == '\n')
				{
					position++;
				}
				if (isComment || line.Length == 0)
				{
					// A comment never continues, whatever it ends with.
					isComment = false;
					isNewLine = true;
					skipBlanks = true;
					precedingBackslash = false;
					line.Length = 0;
					continue;
				}
				if (!precedingBackslash)
				{
					return true;
				}
				// The continuation backslash is dropped and the next line's blanks skipped.
				line.Length = line.Length - 1;
				skipBlanks = true;
				appendedLineBegin = true;
				precedingBackslash = false;
			}
			if (isComment || line.Length == 0)
			{
				return false;
			}
			if (precedingBackslash)
			{
				line.Length = line.Length - 1;
			}
			return true;
		}

		private void parseLine(String line)
		{
			int length = line.Length;
			int keyEnd = 0;
			int valueStart = length;
			bool hasSeparator = false;
			bool precedingBackslash = false;
			while (keyEnd < length)
			{
				char c = line[keyEnd];
				if ((c == '=' || c == ':') && !precedingBackslash)
				{
					valueStart = keyEnd + 1;
					hasSeparator = true;
					break;
				}
				if ((c == ' ' || c == '\t' || c == '\f') && !precedingBackslash)
				{
					valueStart = keyEnd + 1;
					break;
				}
				precedingBackslash = c == '\\' && !precedingBackslash;
				keyEnd++;
			}
			while (valueStart < length)
			{
				char c = line[valueStart];
				if (c != ' ' && c != '\t' && c != '\f')
				{
					if (!hasSeparator && (c == '=' || c == ':'))
					{
						hasSeparator = true;
					}
					else
					{
						break;
					}
				}
				valueStart++;
			}
			put(unescape(line, 0, keyEnd), unescape(line, valueStart, length));
		}

		private static String unescape(String text, int start, int end)
		{
			StringBuilder result = new StringBuilder(end - start);
			int i = start;
			while (i < end)
			{
				char c = text[i++];
				if (c != '\\' || i >= end)
				{
					result.Append(c);
					continue;
				}
				c = text[i++];
				switch (c)
				{
					case 'u':
						if (i + 4 > end)
						{
							throw new ArgumentException("Malformed \\uxxxx encoding.");
						}
						int code = 0;
						for (int k = 0; k < 4; k++)
						{
							int digit = hexValue(text[i++]);
							if (digit < 0)
							{
								throw new ArgumentException("Malformed \\uxxxx encoding.");
							}
							code = (code << 4) + digit;
						}
						result.Append((char) code);
						break;
					case 't':
						result.Append('\t');
						break;
					case 'n':
						result.Append('\n');
						break;
					case 'r':
						result.Append('\r');
						break;
					case 'f':
						result.Append('\f');
						break;
					default:
						result.Append(c);
						break;
				}
			}
			return result.ToString();
		}

		private static int hexValue(char c)
		{
			if (c >= '0' && c <= '9')
			{
				return c - '0';
			}
			if (c >= 'a' && c <= 'f')
			{
				return c - 'a' + 10;
			}
			if (c >= 'A' && c <= 'F')
			{
				return c - 'A' + 10;
			}
			return -1;
		}
	}
}
