/*
 * Decides a regular-expression rule on a parameter value, using the per-thread compiled pattern
 * cache from AbstractRegexOperation. One matches overload tests a value passed in directly. The
 * other first resolves the value through BizNotEqualOperation.findValue. Both reject values over
 * 10000 characters before any pattern is compiled, and both succeed only when the matcher's
 * matches call returns true.
 */
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.dotnetglue.java.util.regex;
using com.melsabex.introscope.agent.bizdef.types;
using System;
using com.melsabex.introscope.agent.bizdef.adt;














namespace com.melsabex.introscope.agent.bizdef.operations
{
	// Regular Expression operation.  Uses the commons regexp library to
	// perform regular expression matches on parameter
	// values.
	public class BizRegexValueMatchOperation : AbstractRegexOperation, IBizAction, IBizOperation
	{
		
		private System.String fName;
		private IBizOperationType fType;
		
		private void  InitBlock()
		{
			fName = "REGEX_VALUE_OPERATION";
		}
		
		public BizRegexValueMatchOperation(IBizOperationType type)
		{
			InitBlock();
			fType = type;
		}
		
		public virtual bool matches(BizDefEncapsulatedPattern pattern, System.String value, bool caseSensitiveValue)
		{
			if (pattern == null || value == null)
				return false;
			
			System.String valueToMatch = value;
			
			// Prevent memory/performance problems from trying to use super-large
			// param values in regex operations.
			if (AbstractRegexOperation.paramValueExceedSize(valueToMatch))
				return false;
			
			// This uses the replaced form of the pattern, not the raw text that the equality
			// operations compare. When case is ignored, both the pattern and the value are
			// lowered, so the two sides stay consistent.
			System.String patternValue = pattern.getReplacedPattern();
			
			if (!caseSensitiveValue)
			{
				patternValue = pattern.getLowercaseReplacedPattern();
				valueToMatch = valueToMatch.ToLower();
			}
			
			// Compiled patterns are cached per thread, keyed by pattern string. The original and
			// lowercase forms of one rule are therefore compiled and cached separately.
			MatcherGlue m = AbstractRegexOperation.getMatcher(patternValue, valueToMatch);
			
			return m != null && m.matches();
		}
		
		public virtual bool matches(System.Object parameter, BizDefEncapsulatedPattern name, BizDefEncapsulatedPattern pattern, CaseSensitiveMap parameterMap, bool caseSensitiveName, bool caseSensitiveValue)
		{
			if (name != null && pattern != null && parameterMap != null)
			{
				// A missing parameter, or a value that is not a string or string array, fails the
				// rule.
				System.String value = BizNotEqualOperation.findValue(parameter, name, parameterMap, caseSensitiveName, caseSensitiveValue);
				
				if (value == null)
					return false;
				
				// Prevent memory/performance problems from trying to use super-large
				// param values in regex operations.
				if (AbstractRegexOperation.paramValueExceedSize(value))
					return false;
				
				System.String patternValue = pattern.getReplacedPattern();
				
				if (!caseSensitiveValue)
				{
					patternValue = pattern.getLowercaseReplacedPattern();
					value = value.ToLower();
				}
				
				MatcherGlue m = AbstractRegexOperation.getMatcher(patternValue, value);
				
				if (m == null)
					return false;
				
				return m.matches();
			}
			
			return false;
		}
		
		public virtual IBizOperationType getType()
		{
			return fType;
		}
		
		public override System.String ToString()
		{
			return fName;
		}

        /// <summary>
        /// Equality and hashing rest only on the fixed name string, so all instances of this class
        /// compare equal.
        /// </summary>
        public override bool Equals(System.Object arg0)
        {
            return this.ToString().Equals(arg0.ToString());
        }

        public override int GetHashCode()
        {
            return this.ToString().GetHashCode();
        }
	}
}
