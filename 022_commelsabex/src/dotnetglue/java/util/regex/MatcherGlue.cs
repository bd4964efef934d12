/*
 * Runs a PatternGlue's compiled Regex against one candidate string, which reset swaps while
 * returning this for chaining. matches needs a full match, while find accepts a match anywhere.
 */
using System;

namespace com.melsabex.dotnetglue.java.util.regex
{
	public class MatcherGlue
	{
		private readonly PatternGlue fParent;
		private string fCandidate;
		
		public MatcherGlue(
				PatternGlue parent,
				String candidate)
		{
			fParent = parent;
			fCandidate = candidate;
		}
		
		/// <summary>
		/// The pattern is anchored at both ends, so this succeeds only when the whole candidate
		/// matches.
		/// </summary>
		public bool matches()
		{
			System.Text.RegularExpressions.Regex regex = fParent.getRegex();
			// Builds a new regex from the pattern text with the same options, since IsMatch on the
			// stored Regex would also accept partial matches.
			return System.Text.RegularExpressions.Regex.IsMatch(fCandidate, "\\A(?:" + regex.ToString() + ")\\z", regex.Options);
		}
		
		public MatcherGlue reset(String newCandidate)
		{
			fCandidate = newCandidate;
			return this;
		}

		public String replaceAll(String replacement)
		{
			return fParent.getRegex().Replace(fCandidate, replacement);
		}
		
		public String replaceFirst(String replacement)
		{
			// A count of 1 replaces only the leftmost match, and replacement text uses .NET
			// substitution syntax.
			return fParent.getRegex().Replace(
					fCandidate, replacement, 1);
		}
		
		public bool find()
		{
			return fParent.getRegex().IsMatch(fCandidate);
		}
	}
}
