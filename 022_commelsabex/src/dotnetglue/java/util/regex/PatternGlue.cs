/*
 * Compiles a pattern string into a .NET Regex that its MatcherGlue instances share. Any
 * ArgumentException from the Regex constructor, including one for a null pattern, becomes a
 * PatternSyntaxExceptionGlue.
 */
using System;
using System.Text.RegularExpressions;

namespace com.melsabex.dotnetglue.java.util.regex
{
	public class PatternGlue
	{
		public static readonly int CASE_INSENSITIVE = 2;
		public static readonly int LITERAL = 16;

		private readonly string fPattern;
		private readonly Regex fRegex;

		public PatternGlue(string pattern)
		{
			try {
				fPattern = pattern;
				fRegex = new Regex(pattern);
			} catch (ArgumentException e) {
				throw new PatternSyntaxExceptionGlue(e.Message);
			}
		}

		public PatternGlue(string pattern, int flag)
		{
			try {
				// Only the exact value CASE_INSENSITIVE adds IgnoreCase. Any other flag, LITERAL
				// or 2|16 included, compiles the pattern with no options, so its metacharacters
				// keep their meaning.
				if (flag == CASE_INSENSITIVE) {
					fPattern = pattern;
					fRegex = new Regex(
					             pattern, RegexOptions.IgnoreCase);
				} else {
					fPattern = pattern;
					fRegex = new Regex(pattern);
				}
			} catch (ArgumentException e) {
				throw new PatternSyntaxExceptionGlue(e.Message);
			}
		}

		public Regex getRegex()
		{
			return fRegex;
		}

		public static PatternGlue compile(string pattern)
		{
			return new PatternGlue(pattern);
		}

		public static PatternGlue compile(string pattern, int flag)
		{
			return new PatternGlue(pattern, flag);
		}

		public MatcherGlue matcher(string candidate)
		{
			return new MatcherGlue(this, candidate);
		}
	}
}
