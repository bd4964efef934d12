using System;

namespace com.melsabex.util
{
	public class GlobToRegularExpression
	{
		public static System.String convertGlob(Glob glob)
		{
			return convertGlobPattern(glob.getPattern());
		}
		
		public static System.String convertGlobPattern(System.String globPattern)
		{
			// The anchors below are decided from the raw pattern text, not from these pieces.
			System.String[] globs = StringUtils.parseAndTrimList(globPattern, "*", true);
			System.Text.StringBuilder buf = new System.Text.StringBuilder();
			if (!(globPattern.StartsWith("*")))
			{
				buf.Append("^");
			}
			for (int i = 0; i < globs.Length; i++)
			{
				buf.Append(escape(globs[i]));
				if (i != globs.Length - 1)
				{
					// A group goes only between consecutive pieces, so pieces a and b.c from a*b.c
					// give ^a(.*)b\.c$.
					buf.Append("(.*)");
				}
			}
			if (!(globPattern.EndsWith("*")))
			{
				buf.Append("$");
			}
			return buf.ToString();
		}
		
		public static System.String escape(System.String str)
		{
			int sz = str.Length;
			System.Text.StringBuilder buf = new System.Text.StringBuilder(2 * sz);
			for (int i = 0; i < sz; i++)
			{
				char ch = str[i];
				
				// handle unicode
				if (ch > 0x0fff)
				{
					buf.Append("\\u");
					buf.Append(System.Convert.ToString((int) ch, 16));
					continue;
				}
				if (ch > 0xff)
				{
					buf.Append("\\u0");
					buf.Append(System.Convert.ToString((int) ch, 16));
					continue;
				}
				if (ch > 0x7f)
				{
					buf.Append("\\u00");
					buf.Append(System.Convert.ToString((int) ch, 16));
					continue;
				}
				
				if (ch < 32)
				{
					switch (ch)
					{
						
						case '\b': 
							buf.Append('\\');
							buf.Append('b');
							break;
						
						case '\n': 
							buf.Append('\\');
							buf.Append('n');
							break;
						
						case '\t': 
							buf.Append('\\');
							buf.Append('t');
							break;
						
						case '\f': 
							buf.Append('\\');
							buf.Append('f');
							break;
						
						case '\r': 
							buf.Append('\\');
							buf.Append('r');
							break;
						
						default: 
							if (ch > 0xf)
							{
								buf.Append("\\u00");
								buf.Append(System.Convert.ToString((int) ch, 16));
							}
							else
							{
								buf.Append("\\u000");
								buf.Append(System.Convert.ToString((int) ch, 16));
							}
							break;
						
					}
				}
				else
				{
					// Printable ASCII: regex metacharacters and some extra punctuation such as
					// quotes, comma, colon, <, >, = and ! get a backslash.
					switch (ch)
					{
						
						case '\'': 
							buf.Append('\\');
							buf.Append('\'');
							break;
						
						case '"': 
							buf.Append('\\');
							buf.Append('"');
							break;
						
						case '\\': 
							buf.Append('\\');
							buf.Append('\\');
							break;
						
						case '[': 
							buf.Append('\\');
							buf.Append('[');
							break;
						
						case ']': 
							buf.Append('\\');
							buf.Append(']');
							break;
						
						case '$': 
							buf.Append('\\');
							buf.Append('$');
							break;
						
						case '^': 
							buf.Append('\\');
							buf.Append('^');
							break;
						
						case '+': 
							buf.Append('\\');
							buf.Append('+');
							break;
						
						case '*': 
							buf.Append('\\');
							buf.Append('*');
							break;
						
						case '.': 
							buf.Append('\\');
							buf.Append('.');
							break;
						
						case '-': 
							buf.Append('\\');
							buf.Append('-');
							break;
						
						case '(': 
							buf.Append('\\');
							buf.Append('(');
							break;
						
						case ')': 
							buf.Append('\\');
							buf.Append(')');
							break;
						
						case '&': 
							buf.Append('\\');
							buf.Append('&');
							break;
						
						case '|': 
							buf.Append('\\');
							buf.Append('|');
							break;
						
						case '?': 
							buf.Append('\\');
							buf.Append('?');
							break;
						
						case '{': 
							buf.Append('\\');
							buf.Append('{');
							break;
						
						case '}': 
							buf.Append('\\');
							buf.Append('}');
							break;
						
						case '!': 
							buf.Append('\\');
							buf.Append('!');
							break;
						
						case '<': 
							buf.Append('\\');
							buf.Append('<');
							break;
						
						case '>': 
							buf.Append('\\');
							buf.Append('>');
							break;
						
						case '=': 
							buf.Append('\\');
							buf.Append('=');
							break;
						
						case ',': 
							buf.Append('\\');
							buf.Append(',');
							break;
						
						case ':': 
							buf.Append('\\');
							buf.Append(':');
							break;
						
						// Letters, digits, space and unlisted characters such as / and _ are
						// copied unchanged.
						default: 
							buf.Append(ch);
							break;
						
					}
				}
			}
			return buf.ToString();
		}
	}
}
