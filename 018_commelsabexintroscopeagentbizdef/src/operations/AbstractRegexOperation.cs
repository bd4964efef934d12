using System;
using System.Text;

using Logger = com.melsabex.util.log.Logger; 
using StringGlue = com.melsabex.dotnetglue.java.lang.StringGlue;
using ThreadLocalGlue = com.melsabex.dotnetglue.java.lang.ThreadLocalGlue;
using java_util_Map = com.melsabex.dotnetglue.java.util.MapGlue;
using HashMapGlue = com.melsabex.dotnetglue.java.util.HashMapGlue;
using PatternGlue = com.melsabex.dotnetglue.java.util.regex.PatternGlue;
using MatcherGlue = com.melsabex.dotnetglue.java.util.regex.MatcherGlue;

namespace com.melsabex.introscope.agent.bizdef.operations
{
	
	using System;
	
	
	/// <summary>
	/// Holds the per-thread cache of compiled patterns shared by the regex operations, plus string
	/// helpers.
	/// </summary>
	public class AbstractRegexOperation
	{
		/// <summary>
		/// Each thread gets its own map from AnonymousClassThreadLocal, so the unsynchronized
		/// HashMapGlue is never shared between threads.
		/// </summary>
		protected internal static ThreadLocalGlue sPatterns;

        protected internal static MatcherGlue getMatcher(System.String patternValue, System.String inputValue)
		{
			PatternGlue pattern = getPattern(patternValue);
			return pattern.matcher(inputValue);
		}
		
		// getPattern obviously gets the Java Pattern from the cache (or computes it), 
		// where the Java Pattern computation has proven expensive.
		protected internal static PatternGlue getPattern(System.String patternValue)
		{
			// Entries are keyed by the exact pattern string, so lower-case and mixed-case forms of
			// a pattern are cached separately and never evicted.
			var pMap = (java_util_Map) sPatterns.getValue();
			var pattern = (PatternGlue) pMap.getValue(patternValue);
			
			if (pattern != null)
			{
				return pattern;
			}
			else
			{
				// A pattern that fails to compile is not cached, so it is compiled again on each
				// call.
				pattern = PatternGlue.compile(patternValue);
				pMap.put(patternValue, pattern);
			}
			return pattern;
		}
		
		/// <summary>
		/// Puts a backslash before each regex metacharacter listed in requiresUnsupportedEscape;
		/// '*' is not in the list, so it stays a quantifier. For example "a.b*" becomes "a\.b*".
		/// </summary>
		protected internal static System.String escapeUnsupportedRegexChars(System.String clearText)
		{
			var sb = new StringBuilder();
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
		
		protected internal static bool requiresUnsupportedEscape(char inputCharacter)
		{
			switch (inputCharacter)
			{
				case '^': 
				case '$': 
				case '&': 
				case '.': 
				case '|': 
				case '?': 
				case '+': 
				case '-': 
				case '(': 
				case ')': 
				case '{': 
				case '}': 
				case '[': 
				case ']': 
				case '\\': 
					return true;
				
				default: 
					return false;
				
			}
		}

		/// <summary>
		/// Replaces every occurrence of pattern, scanning left to right without overlap; a null
		/// source gives "". For example replace("a*b*", "*", ".*") gives "a.*b.*".
		/// </summary>
		protected internal static System.String replace(System.String source, System.String pattern, System.String replace)
		{
			if (source != null)
			{
				int patternLength = pattern.Length;
				var buffer = new System.Text.StringBuilder();
				int index = - 1;
				int start = 0;
				while ((index = source.IndexOf(pattern, start)) != - 1)
				{
					buffer.Append(source.Substring(start, (index) - (start)));
					buffer.Append(replace);
					start = index + patternLength;
				}
				buffer.Append(source.Substring(start));
				return buffer.ToString();
			}
			
			return "";
		}

		/// <summary>
		/// True only above 10000 characters; null counts as not oversized.
		/// </summary>
		protected internal static bool paramValueExceedSize(System.String value_Renamed)
		{
			// disable regex matching for very large param values
			if (value_Renamed != null && value_Renamed.Length > 10000)
			{
				return true;
			}
			return false;
		}
		
		static AbstractRegexOperation()
		{
			// setup thread local pattern map
			sPatterns = new AnonymousClassThreadLocal();
			
			/*
			* We intend to reinitialize this map when (as directed by java.util.logging)
			* we reload the configuration.  Unfortunately, this will not be possible.
			* This is in contrast to java.util.logging, in which all-static classes make this
			* very common practice.  Regex in Java is scoped to the objects that use it;
			* doing this requires that we find and update all objects created
			* before configuration update.
			* 
			* So instead, for now, we accept the risk that a large number of Java pattern
			* objects can accumulate in this cache.
			*/
		}
		
		internal class AnonymousClassThreadLocal:ThreadLocalGlue
		{
			protected override System.Object initialValue()
			{
				// HashMap is not thread safe
				return new HashMapGlue();
			}
		}
	}
}
