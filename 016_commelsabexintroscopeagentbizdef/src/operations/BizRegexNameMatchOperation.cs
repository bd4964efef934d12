using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.dotnetglue.java.util.regex;
using com.melsabex.introscope.agent.bizdef.types;
using System;
using com.melsabex.introscope.agent.bizdef.adt;














namespace com.melsabex.introscope.agent.bizdef.operations
{
	// Regular Expression name operation.  Uses the commons regexp library to
	// perform regular expression matches on parameter
	// names.
	public class BizRegexNameMatchOperation : AbstractRegexOperation, IBizNameType, IBizOperation
	{
		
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
		
		/// <summary>
		/// Compiles the name pattern, using its lowercase form when names are case-insensitive,
		/// then lets the map collect the entries whose names match.
		/// </summary>
		public virtual ListGlue matches(BizDefEncapsulatedPattern name, CaseSensitiveMap parameterMap, bool caseSensitivity, bool caseSensitivityValue)
		{
			if (name != null && parameterMap != null)
			{
				System.String regexPattern = name.getReplacedPattern();
				
				if (!caseSensitivity)
					regexPattern = name.getLowercaseReplacedPattern();
				
				PatternGlue p = AbstractRegexOperation.getPattern(regexPattern);
				
				if (p == null)
					return null;
				
				return parameterMap.get_Renamed(name, caseSensitivity, caseSensitivityValue, p);
			}
			
			return null;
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
        /// Unlike the name operations, a null argument throws here rather than returning false.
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
