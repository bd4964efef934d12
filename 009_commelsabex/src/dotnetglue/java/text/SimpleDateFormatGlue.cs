using System;
using System.Text;

namespace com.melsabex.dotnetglue.java.text
{
	/// <summary>
	/// Mirrors java.text.SimpleDateFormat for formatting. The Java pattern is turned into a .NET
	/// custom format: S is milliseconds, a the AM/PM mark, E the day name, z and Z the UTC offset;
	/// y, M, d, H, h, m, s mean the same in both. Other characters, '/' and ':' included, are
	/// literal, as they are in Java; text in single quotes stays literal.
	/// </summary>
	public class SimpleDateFormatGlue : DateFormatGlue
	{
		public SimpleDateFormatGlue(String pattern) : base(toDotNetPattern(pattern))
		{
		}

		private static String toDotNetPattern(String pattern)
		{
			StringBuilder result = new StringBuilder();
			int i = 0;
			while (i < pattern.Length)
			{
				char c = pattern[i];
				int run = 1;
				while (i + run < pattern.Length && pattern[i + run] == c)
				{
					run++;
				}
				if (c == '\'')
				{
					int end = pattern.IndexOf('\'', i + 1);
					if (end == i + 1)
					{
						result.Append("\\'");
						i += 2;
						continue;
					}
					if (end < 0)
					{
						end = pattern.Length;
					}
					for (int j = i + 1; j < end; j++)
					{
						result.Append('\\').Append(pattern[j]);
					}
					i = end + 1;
					continue;
				}
				switch (c)
				{
					case 'y':
					case 'M':
					case 'd':
					case 'H':
					case 'h':
					case 'm':
					case 's':
						result.Append(c, run);
						break;
					case 'S':
						result.Append('f', Math.Min(run, 7));
						break;
					case 'a':
						result.Append("tt");
						break;
					case 'E':
						result.Append(run >= 4 ? "dddd" : "ddd");
						break;
					case 'z':
					case 'Z':
						result.Append("zzz");
						break;
					default:
						for (int j = 0; j < run; j++)
						{
							if (Char.IsLetter(c) || c == '\\' || c == '"' || c == '%')
							{
								result.Append('\\');
							}
							else if (c == '/' || c == ':')
							{
								result.Append('\\');
							}
							result.Append(c);
						}
						break;
				}
				i += run;
			}
			return result.ToString();
		}
	}
}
