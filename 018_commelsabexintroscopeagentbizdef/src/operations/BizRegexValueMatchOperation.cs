/*
 * Action that succeeds when a value matches a regex built from the pattern's replaced form. Both
 * matches overloads skip values longer than 10000 characters, lower both value and pattern when
 * case-insensitive, and match with a compiled pattern from the per-thread cache. The six-argument
 * overload first resolves the value with BizNotEqualOperation.findValue. Equality and hash follow
 * the fixed name REGEX_VALUE_OPERATION.
 */
using System;

using Logger = com.melsabex.util.log.Logger; 
using MatcherGlue = com.melsabex.dotnetglue.java.util.regex.MatcherGlue;

using CaseSensitiveMap = com.melsabex.introscope.agent.bizdef.adt.CaseSensitiveMap;

namespace com.melsabex.introscope.agent.bizdef.operations
{
	
	
	public class BizRegexValueMatchOperation:AbstractRegexOperation, IBizAction, IBizOperation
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

		public virtual bool matches(BizDefEncapsulatedPattern pattern, System.String value_Renamed, bool caseSensitiveValue)
		{
			if (pattern == null || value_Renamed == null)
			{
				return false;
			}
			
			System.String targetValue = value_Renamed;
			// A value of 10001 characters returns false before any compile or match; one of 10000
			// is still matched.
			if (AbstractRegexOperation.paramValueExceedSize(targetValue))
			{
				return false;
			}
			System.String regexPattern = pattern.getReplacedPattern();
			if (!caseSensitiveValue)
			{
				// Pattern and value are both lowered, so letters that differ only by case do not
				// block a match.
				regexPattern = pattern.getLowercaseReplacedPattern();
				targetValue = targetValue.ToLower();
			}
			
			var matcher = (MatcherGlue) AbstractRegexOperation.getMatcher(regexPattern, targetValue);
			return matcher != null && matcher.matches();
		}
		
		public virtual bool matches(System.Object parameter, BizDefEncapsulatedPattern name, BizDefEncapsulatedPattern pattern, CaseSensitiveMap parameterMap, bool caseSensitiveName, bool caseSensitiveValue)
		{
			if(name != null && pattern != null && parameterMap != null)
			{
				// Shares findValue with BizNotEqualOperation, so marker lookup and String[]
				// handling are the same there.
				System.String targetValue = BizNotEqualOperation.findValue(parameter, name, parameterMap, caseSensitiveName, caseSensitiveValue);
				if(targetValue == null)
				{
					return false;
				}
				if (AbstractRegexOperation.paramValueExceedSize(targetValue))
				{
					return false;
				}
				
				System.String regexPattern = pattern.getReplacedPattern();
				if(!caseSensitiveValue)
				{
					regexPattern = pattern.getLowercaseReplacedPattern();
					targetValue = targetValue.ToLower();
				}
				var matcher = (MatcherGlue) AbstractRegexOperation.getMatcher(regexPattern, targetValue);
				if (matcher == null)
				{
					return false;
				}
				return matcher.matches();
			}
			return false;
		}
		
		public virtual IBizOperationType getType()
		{
			return fType;
		}
	}
}
