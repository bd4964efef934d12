using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.dotnetglue.java.util.regex;
using com.melsabex.introscope.agent.bizdef.types;
using System;
using System.Text;
using com.melsabex.introscope.agent.bizdef.adt;


namespace com.melsabex.introscope.agent.bizdef.operations
{
	// Regular Expression operation abstract class that implements shared methods
	// for different regular expression based Business Definition patterns.
	// The commmons regexp library is the strategy here.
	public class AbstractRegexOperation
	{
		// Static Methods
		
		internal protected static ThreadLocalGlue sPatterns;
		
		/// <summary>
		/// Each thread gets its own map of compiled patterns, so neither the map nor the compiled
		/// patterns are shared across threads without locking.
		/// </summary>
		static AbstractRegexOperation()
		{
			sPatterns = new PatternMapThreadLocal();
		}
		
		internal protected static MatcherGlue getMatcher(System.String patternValue, System.String inputValue)
		{
            PatternGlue pattern = getPattern(patternValue);
			return pattern.matcher(inputValue);
		}
		
		/// <summary>
		/// The cache is keyed by the exact pattern string and grows without bound, since entries
		/// are never evicted.
		/// </summary>
		internal protected static PatternGlue getPattern(System.String patternValue)
		{
			MapGlue patterns = (MapGlue) sPatterns.getValue();
			
			// try to avoid synchronization as much as possible.
			PatternGlue p = (PatternGlue) patterns.getValue(patternValue);
			
			if (p != null)
			{
				return p;
			}
			
			// Patterns are not threadsafe
			p = PatternGlue.compile(patternValue);
			patterns.put(patternValue, p);
			
			return p;
		}

        /// <summary>
        /// Puts a backslash before each regex metacharacter listed in requiresUnsupportedEscape;
        /// '*' is not in that list, so it passes through unescaped.
        /// </summary>
        internal protected static string escapeUnsupportedRegexChars(string clearText)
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

        internal protected static bool requiresUnsupportedEscape(char inputCharacter)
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
        internal protected static string replace(String source, String pattern, String replace)
        {
            if (source != null)
            {
                // An empty pattern would make IndexOf match at the same position forever.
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
        internal protected static bool paramValueExceedSize(string value)
        {
            if (value != null && value.Length > 10000)
            {
                return true;
            }
            return false;
        }

        internal class PatternMapThreadLocal : com.melsabex.dotnetglue.java.lang.ThreadLocalGlue
        {
            protected override object initialValue()
            {
                return new com.melsabex.dotnetglue.java.util.HashMapGlue();
            }
        }
	}
}
