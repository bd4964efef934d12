using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent.bizdef.constants;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.bizdef.types;
using System;
using com.melsabex.introscope.agent.bizdef.adt;














namespace com.melsabex.introscope.agent.bizdef.operations
{
	// Name_Not_Present bizDef metric operation.
	// Checks if a parameter name exist that matches or not matches the pattern.
	// There's not context to condition so this need to return or help searching
	// processors to evaluate if there's a match in the whole set and so to tell
	// if there's a match for Name_Present, all the others one should not be
	// there.
	// If Name not found, then continue checking the value that should not
	// be there.
	// Need the parameter known by the other processors as BizUndefinedOperation.kUndefinedNameCheck,
	// and that would trigger the evaluation, otherwise delay to other processors
	public class BizNameNotExistsOperation : IBizAction, IBizOperation
	{
		
		private System.String fName;
		private IBizOperationType fType;
		
		private void  InitBlock()
		{
			fName = "NAME_NOT_EXISTS_OPERATION";
		}
		
		public BizNameNotExistsOperation(IBizOperationType type)
		{
			InitBlock();
			fType = type;
		}
		
		public virtual bool matches(System.Object parameter, BizDefEncapsulatedPattern name, BizDefEncapsulatedPattern pattern, CaseSensitiveMap parameterMap, bool caseSensitivity, bool caseSensitivityValue)
		{
			// Both a missing name or map and a null parameter count as a match, because absence is
			// what this operation checks.
			if (name == null || parameterMap == null)
				return true;
			
			if (parameter == null)
				return true; // this is good. no true null declaration so far.
			
			// found it.
			if (parameter == BizUndefinedOperation.kUndefinedNameCheck)
				return(name != null && parameterMap != null && parameterMap.get_Renamed(name, caseSensitivity, caseSensitivityValue) == null);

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

        public override bool Equals(System.Object arg0)
        {
            if (arg0 == null)
            {
                return false;
            }
            return this.ToString().Equals(arg0.ToString());
        }

        public override int GetHashCode()
        {
            return this.ToString().GetHashCode();
        }

        /// <summary>
        /// This value-only form never matches, since absence cannot be judged from a single value.
        /// </summary>
        public virtual bool matches(BizDefEncapsulatedPattern pattern, System.String value, bool caseSensitiveValue)
		{
			return false;
		}
	}
}
