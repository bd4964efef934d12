using System;
using System.Collections;
using System.Text;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.util
{
	/// <summary>
	/// String helpers of the Java code: replacing, list parsing and null-safe tests.
	/// </summary>
	public sealed class StringUtils
	{
		/// <summary>
		/// Characters with a meaning in the server's trace query syntax.
		/// </summary>
		private const string kQuerySpecialChars = "+-&|!(){}[]^\"~*?:\\/";

		private StringUtils()
		{
		}

		/// <summary>
		/// Every occurrence of <paramref name="pattern"/> in <paramref name="source"/> replaced,
		/// left to right; a null source or an empty pattern gives the source unchanged, a null
		/// replacement counts as empty.
		/// </summary>
		public static string replace(string source, string pattern, string replacement)
		{
			if (source == null || pattern == null || pattern.Length == 0)
			{
				return source;
			}
			return source.Replace(pattern, replacement == null ? "" : replacement);
		}

		/// <summary>
		/// Each character of <paramref name="illegalChars"/> replaced by <paramref name="replacement"/>.
		/// </summary>
		public static string replaceIllegalChars(string source, char[] illegalChars, char replacement)
		{
			if (source == null || illegalChars == null)
			{
				return source;
			}
			char[] chars = source.ToCharArray();
			for (int i = 0; i < chars.Length; i++)
			{
				if (Array.IndexOf(illegalChars, chars[i]) != -1)
				{
					chars[i] = replacement;
				}
			}
			return new string(chars);
		}

		/// <summary>
		/// Every character that is neither a letter nor a digit replaced by <paramref name="replacement"/>.
		/// </summary>
		public static string replaceNonAlphaNumericCharacters(string source, char replacement)
		{
			if (source == null)
			{
				return null;
			}
			char[] chars = source.ToCharArray();
			for (int i = 0; i < chars.Length; i++)
			{
				if (!char.IsLetterOrDigit(chars[i]))
				{
					chars[i] = replacement;
				}
			}
			return new string(chars);
		}

		/// <summary>
		/// The string without the characters that have a meaning in a trace query.
		/// </summary>
		public static string stripQuerySpecialChars(string source)
		{
			if (source == null)
			{
				return null;
			}
			StringBuilder stripped = new StringBuilder(source.Length);
			foreach (char c in source)
			{
				if (kQuerySpecialChars.IndexOf(c) == -1)
				{
					stripped.Append(c);
				}
			}
			return stripped.ToString();
		}

		/// <summary>True for null or "".</summary>
		public static bool isEmpty(string s)
		{
			return s == null || s.Length == 0;
		}

		/// <summary>The trimmed string; null stays null.</summary>
		public static string trim(string s)
		{
			return s == null ? null : s.Trim();
		}

		/// <summary>Equal, or both null.</summary>
		public static bool nullHandlingEquals(object a, object b)
		{
			return a == null ? b == null : a.Equals(b);
		}

		/// <summary>True when the string ends with white space.</summary>
		public static bool containsTrailingSpaces(string s)
		{
			return s != null && s.Length > 0 && char.IsWhiteSpace(s[s.Length - 1]);
		}

		/// <summary>
		/// The parts between the delimiter characters, as they are; empty parts are dropped (as
		/// Java's <c>StringTokenizer</c> does). Null gives an empty array.
		/// </summary>
		public static string[] parseList(string list, string delimiters)
		{
			return split(list, delimiters, false, false);
		}

		/// <summary>
		/// The parts between the delimiter characters, trimmed; parts empty after trimming are dropped.
		/// </summary>
		public static string[] parseAndTrimList(string list, string delimiters)
		{
			return split(list, delimiters, true, false);
		}

		/// <summary>
		/// As <see cref="parseAndTrimList(string, string)"/>; with <paramref name="keepEmpty"/>, empty
		/// parts are kept, so "*a*" split at "*" gives "", "a", "".
		/// </summary>
		public static string[] parseAndTrimList(string list, string delimiters, bool keepEmpty)
		{
			return split(list, delimiters, true, keepEmpty);
		}

		/// <summary>
		/// The trimmed, non-empty parts as a set.
		/// </summary>
		public static SetGlue parseAndTrimListToSet(string list, string delimiters)
		{
			SetGlue set = new HashSetGlue();
			foreach (string part in parseAndTrimList(list, delimiters))
			{
				set.add(part);
			}
			return set;
		}

		private static string[] split(string list, string delimiters, bool trimParts, bool keepEmpty)
		{
			if (list == null)
			{
				return new string[0];
			}
			string[] parts = list.Split(delimiters.ToCharArray());
			ArrayList result = new ArrayList(parts.Length);
			foreach (string part in parts)
			{
				string p = trimParts ? part.Trim() : part;
				if (keepEmpty || p.Length > 0)
				{
					result.Add(p);
				}
			}
			return (string[]) result.ToArray(typeof(string));
		}

		/// <summary>
		/// The text cut into lines of at most <paramref name="width"/> characters, at spaces where
		/// possible; a word longer than a line is cut. Line breaks in the text are kept.
		/// </summary>
		public static string[] wordWrap(string text, int width)
		{
			ArrayList lines = new ArrayList();
			if (text == null)
			{
				return new string[0];
			}
			if (width < 1)
			{
				width = 1;
			}
			foreach (string paragraph in text.Replace("\r\n", "\n").Split('\n'))
			{
				string rest = paragraph;
				while (rest.Length > width)
				{
					int cut = rest.LastIndexOf(' ', width);
					if (cut <= 0)
					{
						lines.Add(rest.Substring(0, width));
						rest = rest.Substring(width);
					}
					else
					{
						lines.Add(rest.Substring(0, cut));
						rest = rest.Substring(cut + 1);
					}
				}
				lines.Add(rest);
			}
			return (string[]) lines.ToArray(typeof(string));
		}
	}
}
