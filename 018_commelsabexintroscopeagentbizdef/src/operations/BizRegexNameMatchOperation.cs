/*
 * Name operation that selects parameters whose names match a regex. It takes the pattern's
 * replaced form, lowers it when names are case-insensitive, compiles it through the per-thread
 * cache in AbstractRegexOperation, and lets the map's regex lookup return the matching values as a
 * list. Equality and hash come from the fixed name REGEX_NAME_OPERATION.
 */
using System;

using ListGlue = com.melsabex.dotnetglue.java.util.ListGlue;
using PatternGlue = com.melsabex.dotnetglue.java.util.regex.PatternGlue;

using CaseSensitiveMap = com.melsabex.introscope.agent.bizdef.adt.CaseSensitiveMap;

namespace com.melsabex.introscope.agent.bizdef.operations
{
	
	
	public class BizRegexNameMatchOperation:AbstractRegexOperation, IBizNameType, IBizOperation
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
			fName = "REGEX_NAME_OPERATION";
		}
		
		public BizRegexNameMatchOperation(IBizOperationType type)
		{
			InitBlock();
			fType = type;
		}
		
		public virtual ListGlue matches(BizDefEncapsulatedPattern name, CaseSensitiveMap parameterMap, bool caseSensitivity, bool caseSensitivityValue)
		{
			if (name != null && parameterMap != null)
			{
				System.String regexPattern = name.getReplacedPattern();
				
				// Without case sensitivity the lower-case form is compiled, so the map
				// lookup receives a lower-case pattern.
				if (!caseSensitivity)
				{
					// Invariant lowering keeps the compiled pattern text independent of the
					// current culture.
					regexPattern = regexPattern.ToLowerInvariant();
				}
				// The same pattern text on the same thread reuses one compiled pattern from the
				// cache.
				var regex = (PatternGlue)AbstractRegexOperation.getPattern(regexPattern);
				if (regex == null)
				{
					return null;
				}
				return parameterMap.get_Renamed(name, caseSensitivity, caseSensitivityValue, regex);
			}
			return null;
		}
		
		public virtual IBizOperationType getType()
		{
			return fType;
		}
	}
}
