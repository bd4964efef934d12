/*
 * Decides an IS_MATCH rule whose pattern is either a literal or contains "*" wildcards. Without a
 * "*", the value must equal the pattern exactly, with both lowered when case is ignored. With one,
 * the pattern's escaped, replaced form is compiled and matched against the value. The class keeps
 * its own per-thread cache of compiled patterns in sPatterns, apart from the one in
 * AbstractRegexOperation. It also has private versions of the escaping, replacing and size-limit
 * helpers. Only the map-based overload resolves its value through BizNotEqualOperation.findValue
 * and rejects values over 10000 characters.
 */
using com.melsabex.introscope.agent.bizdef.constants;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.dotnetglue.java.util.regex;
using com.melsabex.introscope.agent.bizdef.types;
using System;
using System.Text;
using com.melsabex.introscope.agent.bizdef.adt;














namespace com.melsabex.introscope.agent.bizdef.operations
{
	// A IBizAction that allows for an IS_MATCH relationship for pattern matching.
	public class BizSimpleMatchValueOperation : IBizAction, IBizOperation
	{
		
		private System.String fName;
		/// <summary>
		/// Holds one map per thread from pattern string to compiled pattern. Each thread's map is
		/// created empty by initialValue on its first lookup.
		/// </summary>
		private static ThreadLocalGlue sPatterns;
		private IBizOperationType fType;
		
		static BizSimpleMatchValueOperation()
		{
			sPatterns = new PatternMapThreadLocal();
		}
		
		private void  InitBlock()
		{
			fName = "SIMPLE_MATCH_VALUE_OPERATION";
		}
		
        /// <summary>
        /// Swapping in a new holder means every thread starts over with an empty cache on its next
        /// lookup.
        /// </summary>
        private static void reinitializePatternMap()
        {
            sPatterns = new ReinitializedPatternMapThreadLocal();
        }

		public BizSimpleMatchValueOperation(IBizOperationType type)
		{
			InitBlock();
			fType = type;
		}
		
		public virtual bool matches(BizDefEncapsulatedPattern pattern, System.String value, bool caseSensitiveValue)
		{
			if (pattern == null || value == null)
				return false;
			
			System.String patternValue = pattern.getPattern();
			System.String valueS = value;
			
			if (!caseSensitiveValue)
			{
				patternValue = pattern.getLowercaseOnlyPattern();
				valueS = valueS.ToLower();
			}
			
			// A pattern with no "*" is a literal, and no regex is compiled. For example, "ABC"
			// with case ignored becomes "abc" and matches only a value that lowers to "abc".
			if (patternValue.IndexOf("*") < 0)
			{
				if (valueS.Equals(patternValue))
					return true;
				else
					return false;
			}
			else if (caseSensitiveValue)
			{
				// A wildcard pattern switches to its escaped, replaced form, which is compiled as
				// a regex. When case is ignored, the value keeps the lowered form set above.
				patternValue = pattern.getReplacedEscapedPattern();
			}
			else
			{
				patternValue = pattern.getLowerCaseReplacedEscapedPattern();
			}
			
			PatternGlue p = getPattern(patternValue);
			
			if (p != null)
			{
				MatcherGlue m = p.matcher(valueS);
				
				return m.matches();
			}
			
			return false;
		}
		
		public virtual bool matches(System.Object parameter, BizDefEncapsulatedPattern name, BizDefEncapsulatedPattern pattern, CaseSensitiveMap parameterMap, bool caseSensitiveName, bool caseSensitiveValue)
		{
			if (name != null && pattern != null && parameterMap != null)
			{
				System.String v = BizNotEqualOperation.findValue(parameter, name, parameterMap, caseSensitiveName, caseSensitiveValue);
				
				if (v == null)
					return false;
				
				// Prevent memory/performance problems from trying to use super-large
				// param values in regex operations.
				if (paramValueExceedSize(v))
					return false;
				
				System.String p = null;
				
				// The wildcard test reads the original pattern text, so whether the rule is a
				// literal or a regex does not depend on the case mode.
				System.Boolean containsPattern = pattern.getPattern().IndexOf("*") >= 0;
				
				if (containsPattern)
				{
					if (!caseSensitiveValue)
						p = pattern.getLowerCaseReplacedEscapedPattern();
					else
					{
						p = pattern.getReplacedEscapedPattern();
					}
				}
				else if (!caseSensitiveValue)
					p = pattern.getLowercaseOnlyPattern();
				else
					p = pattern.getPattern();
				
				// Literal patterns return here, so only wildcard patterns reach the compiled
				// cache.
				if (!containsPattern)
				{ // quick case
					if (v.Equals(p))
						return true;
					else
						return false;
				}
				
				PatternGlue p2 = getPattern(p);
				
				if (p2 == null)
					return false;
				
				MatcherGlue m = p2.matcher(v);
				
				return m.matches();
			}
			
			return false;
		}
		
		private System.String getLowercase(System.String value)
		{

		    return value.ToLower();
		}
		
		public virtual IBizOperationType getType()
		{
			return fType;
		}
		
		/// <summary>
		/// Looks the pattern up in the calling thread's own map, and compiles and stores it only on
		/// a miss. Because each thread has its own map, the same pattern may be compiled once per
		/// thread.
		/// </summary>
		private static PatternGlue getPattern(System.String patternValue)
		{
			MapGlue patterns = (MapGlue) sPatterns.getValue();
			
			// try to avoid synchronization as much as possible.
			PatternGlue p = (PatternGlue) patterns.getValue(patternValue);
			
			if (p != null)
			{
				return p;
			}
			else
			{
				// Patterns are not thread-safe
				p = PatternGlue.compile(patternValue);
				patterns.put(patternValue, p);
				
				return p;
			}
		}

        /// <summary>
        /// Puts a backslash before each character that requiresUnsupportedEscape lists, so "a.b"
        /// becomes "a\.b". The character "*" is not in the list and is copied unchanged.
        /// </summary>
        private static string escapeUnsupportedRegexChars(string clearText)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < clearText.Length; i++)
            {
                char c = clearText[i];
                if (requiresUnsupportedEscape(c))
                {
                    sb.Append("\\");
                }
                sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns true for exactly fifteen characters. Every other character, including "*", needs
        /// no backslash.
        /// </summary>
        private static bool requiresUnsupportedEscape(char inputCharacter)
        {
            switch (inputCharacter)
            {
                case '$':
                case '&':
                case '(':
                case ')':
                case '+':
                case '-':
                case '.':
                case '?':
                case '[':
                case ']':
                case '\\':
                case '^':
                case '{':
                case '|':
                case '}':
                    return true;

                default:
                    return false;
            }
        }

        // This is a more robust version that doesn't
        // add extra unnecessary slashes when replacing.
        private static string replace(String source, String pattern, String replace)
        {
            if (source != null)
            {
                // Scans left to right for non-overlapping occurrences. For source "aaa", pattern
                // "aa" and replace "b", the hit at 0 moves searchFrom to 2, no further hit
                // follows, and the result is "ba". A null source gives "".
                int patLen = pattern.Length;
                StringBuilder sb = new StringBuilder();
                int patIndex = -1;
                int searchFrom = 0;

                while ((patIndex = source.IndexOf(pattern, searchFrom)) != -1)
                {
                    sb.Append(source.Substring(searchFrom, patIndex - searchFrom));
                    sb.Append(replace);
                    searchFrom = patIndex + patLen;
                }

                // append the rest of the string after the final pattern instance.
                sb.Append(source.Substring(searchFrom));

                return sb.ToString();
            }

            return ("");
        }

        // "Fortify out" super large parameter values to REGEX methods, 
        // since that creates a major performance problem
        // 8/31/07: Increased the size allowed for param vals, due to Form and URI data.
        private static bool paramValueExceedSize(string value)
        {
            // Only values longer than 10000 characters count as too large. A null value, or one of
            // exactly 10000 characters, does not.
            if (value != null && value.Length > 10000)
            {
                return true;
            }
            return false;
        }

        public override System.String ToString()
        {
            return fName;
        }

        public override bool Equals(System.Object arg0)
        {
            return this.ToString().Equals(arg0.ToString());
        }

        public override int GetHashCode()
        {
            return this.ToString().GetHashCode();
        }

        internal class PatternMapThreadLocal : com.melsabex.dotnetglue.java.lang.ThreadLocalGlue
        {
            protected override object initialValue()
            {
                return new com.melsabex.dotnetglue.java.util.HashMapGlue();
            }
        }

        /// <summary>
        /// Used only by reinitializePatternMap. Like PatternMapThreadLocal, it gives each thread a
        /// fresh empty map.
        /// </summary>
        private class ReinitializedPatternMapThreadLocal : com.melsabex.dotnetglue.java.lang.ThreadLocalGlue
        {
            protected override object initialValue()
            {
                return new com.melsabex.dotnetglue.java.util.HashMapGlue();
            }
        }
	}
}
