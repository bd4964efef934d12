/*
 * Case-insensitive regular-expression exclusion with optional include exceptions: a string is
 * excluded when it matches an exclude pattern and none of that pattern's include patterns. The
 * static matches checks an array of these in order.
 */
using System;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.dotnetglue.java.util.regex;
using com.melsabex.util;

namespace com.melsabex.util
{
	public class ExcludePattern
	{
		public ExcludePattern(System.String pattern)
		{
			fPattern = new PatternGlue(pattern, PatternGlue.CASE_INSENSITIVE);
		}
		
		public virtual void  addIncludePattern(System.String pattern)
		{
			if (fIncludePattern == null)
			{
				fIncludePattern = new LinkedListGlue();
			}
			fIncludePattern.add(new PatternGlue(pattern, PatternGlue.CASE_INSENSITIVE));
		}
		
		public static bool matches(ExcludePattern[] excludePatterns, System.String stringToMatch)
		{
			// A null array or a null string is never excluded.
			if (excludePatterns != null && stringToMatch != null)
			{
				for (int i = 0; i < excludePatterns.Length; ++i)
				{
					ExcludePattern exclude = excludePatterns[i];
					// IsMatch searches anywhere in the string, so an unanchored pattern java
					// matches java.home.
					if (exclude.fPattern.getRegex().IsMatch(stringToMatch))
					{
						// found a match, check whether include pattern also matches -- if so, include it
						if (exclude.fIncludePattern != null)
						{
							// The first matching exclude pattern decides: an include match returns
							// false, otherwise true, and later exclude patterns are not tried.
							IteratorGlue includeIt = exclude.fIncludePattern.iterator();
							while (includeIt.hasNext())
							{
								PatternGlue includePattern = (PatternGlue) includeIt.next();
								if (includePattern.getRegex().IsMatch(stringToMatch))
								{
									return false; // found include match
								}
							}
						}
						return true;
					}
				}
			}
			return false;
		}
		
		private PatternGlue fPattern;
		private ListGlue fIncludePattern; // the list of include patterns, if matches, overwrites the excludePattern
	}
}
