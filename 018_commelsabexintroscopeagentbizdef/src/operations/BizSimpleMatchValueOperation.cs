using System;
using System.Text;

using Logger = com.melsabex.util.log.Logger; 
using ThreadLocalGlue = com.melsabex.dotnetglue.java.lang.ThreadLocalGlue;
using java_util_Map = com.melsabex.dotnetglue.java.util.MapGlue;
using HashMapGlue = com.melsabex.dotnetglue.java.util.HashMapGlue;
using PatternGlue = com.melsabex.dotnetglue.java.util.regex.PatternGlue;
using MatcherGlue = com.melsabex.dotnetglue.java.util.regex.MatcherGlue;

using CaseSensitiveMap = com.melsabex.introscope.agent.bizdef.adt.CaseSensitiveMap;

namespace com.melsabex.introscope.agent.bizdef.operations
{
	
	using System;
	
	
	/// <summary>
	/// Matches values literally or with '*' wildcards; it keeps its own pattern cache and helpers,
	/// separate from AbstractRegexOperation.
	/// </summary>
	public class BizSimpleMatchValueOperation : IBizAction, IBizOperation
	{
		public override System.String ToString()
		{
			return fName;
		}
		public override bool Equals(System.Object arg0)
		{
			return ToString().Equals(arg0.ToString());
		}
		public override int GetHashCode()
		{
			return ToString().GetHashCode();
		}
		private System.String fName;
		/// <summary>
		/// A per-thread map, like the one in AbstractRegexOperation, but a separate cache.
		/// </summary>
		private static ThreadLocalGlue sPatterns;
		private IBizOperationType fType;
		
		private void  InitBlock()
		{
			fName = "SIMPLE_MATCH_VALUE_OPERATION";
		}

		/// <summary>
		/// Replaces the per-thread cache; threads then start with a new empty map and the old
		/// entries are dropped.
		/// </summary>
		private static void reinitializePatternMap()
		{
			// setup thread local pattern map
			sPatterns = new AnonymousClassThreadLocal1();
			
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
		public BizSimpleMatchValueOperation(IBizOperationType type)
		{
			InitBlock();
			fType = type;
		}
		
		/// <summary>
		/// Unlike the parameter-map overload, this one has no 10000-character limit.
		/// </summary>
		public virtual bool matches(BizDefEncapsulatedPattern pattern, System.String value_Renamed, bool caseSensitiveValue)
		{
			if (pattern == null || value_Renamed == null)
			{
				return false;
			}

			String bizPattern = pattern.getPattern();
			String targetValue = value_Renamed;

			if (! caseSensitiveValue)
			{
				bizPattern 		= pattern.getLowercaseOnlyPattern();
				targetValue 	= targetValue.ToLower();
			}
			
			// With no '*' the comparison is exact string equality, which skips the compile cost
			// and avoids regex metacharacters in the pattern.
			if (bizPattern.IndexOf("*") < 0)
			{
				if (targetValue.Equals(bizPattern))
				{
					return true;
				}
				// else the bizPattern is literal, so return false
				return false;
			}
			
			if (caseSensitiveValue)
			{
				// The wildcard form goes through the regex path; the escaped variant keeps
				// characters such as '.' literal.
				bizPattern 		= pattern.getReplacedEscapedPattern();
			}
            else
            {
                bizPattern = pattern.getLowerCaseReplacedEscapedPattern();
            }

			var regex = (PatternGlue) getPattern(bizPattern);
			if (regex != null) 
			{
				var matcher = regex.matcher(targetValue);
				return matcher.matches();
			}
			return false;
		}
		
		// if pattern and value_Renamed have not already been checked for null
		// we have to see if parameter and parameter history exists
		public virtual bool matches(System.Object parameter, BizDefEncapsulatedPattern name, BizDefEncapsulatedPattern pattern, CaseSensitiveMap parameterMap, bool caseSensitiveName, bool caseSensitiveValue)
		{
			if(name != null && pattern != null && parameterMap != null)
			{
				System.String targetValue = BizNotEqualOperation.findValue(parameter, name, parameterMap, caseSensitiveName, caseSensitiveValue);
				if(targetValue == null)
				{
					return false;
				}
				if (paramValueExceedSize(targetValue))
				{
					return false;
				}
				
				System.String pValue = null;
				// The wildcard check uses the raw pattern, so a '*' anywhere selects the regex
				// path.
				var wildCardExists = (pattern.getPattern().IndexOf("*") >= 0);
				if (wildCardExists)
				{
					if (!caseSensitiveValue)
					{
						pValue = pattern.getLowerCaseReplacedEscapedPattern();
					}
					else
					{
						pValue 		= pattern.getReplacedEscapedPattern();
					}
				}
				else if (!caseSensitiveValue)
				{
					pValue		= pattern.getLowercaseOnlyPattern();
				}
				else
				{
					pValue = pattern.getPattern();
				}
				
				// A literal pattern is compared by exact equality on the value that is lower-cased
				// only when case is ignored.
				if (!wildCardExists)
				{
					if (targetValue.Equals(pValue))
					{
						return true;
					}
					return false;
				}
				
				var regex = (PatternGlue) getPattern(pValue);
				if (regex == null)
				{
					return false;
				}
				var matcher = regex.matcher(targetValue);
				return matcher.matches();
			}
			return false;
		}
		
		private System.String getLowercase(System.String value_Renamed)
		{
			return value_Renamed.ToLower();
		}
		
		public virtual IBizOperationType getType()
		{
			return fType;
		}
		
		/// <summary>
		/// The same caching rule as AbstractRegexOperation.getPattern, but with this class's own
		/// map.
		/// </summary>
		private static PatternGlue getPattern(System.String patternValue)
		{
			var pMap = (java_util_Map) sPatterns.getValue();
			var pattern = (PatternGlue) pMap.getValue(patternValue);
			
			if (pattern != null)
			{
				return pattern;
			}
			else
			{
				pattern = PatternGlue.compile(patternValue);
				pMap.put(patternValue, pattern);
			}
			return pattern;
		}
		
		private static System.String escapeUnsupportedRegexChars(System.String clearText)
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
		
		private static bool requiresUnsupportedEscape(char inputCharacter)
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

		private static System.String replace(System.String source, System.String pattern, System.String replace)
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
		
		private static bool paramValueExceedSize(System.String value_Renamed)
		{
			// disable regex matching for very large param values
			if (value_Renamed != null && value_Renamed.Length > 10000)
			{
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// The static constructor fills the cache once per process; reinitializePatternMap is the
		/// only other place that replaces it.
		/// </summary>
		static BizSimpleMatchValueOperation()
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
		private class AnonymousClassThreadLocal1:ThreadLocalGlue
		{
			protected override System.Object initialValue()
			{
				// HashMap is not thread safe
				return new HashMapGlue();
			}
		}
	}
}
