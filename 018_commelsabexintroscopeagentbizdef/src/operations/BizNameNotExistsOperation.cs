/*
 * Action that succeeds when a named parameter is absent. The six-argument matches returns true
 * when name, map or parameter is null; otherwise it is true only if parameter is the
 * BizUndefinedOperation.kUndefinedNameCheck marker and the map has no entry for the name. The
 * three-argument matches always returns false. Equality and hash follow the fixed name
 * NAME_NOT_EXISTS_OPERATION.
 */
using System;

using Logger = com.melsabex.util.log.Logger; 
using CaseSensitiveMap = com.melsabex.introscope.agent.bizdef.adt.CaseSensitiveMap;

namespace com.melsabex.introscope.agent.bizdef.operations
{
	
	using System;
	
	public class BizNameNotExistsOperation : IBizAction, IBizOperation
	{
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
			fName = "NAME_NOT_EXISTS_OPERATION";
		}
		
		public BizNameNotExistsOperation(IBizOperationType type)
		{
			InitBlock();
			fType = type;
		}
		
		public virtual bool matches(System.Object parameter, BizDefEncapsulatedPattern name, BizDefEncapsulatedPattern pattern, CaseSensitiveMap parameterMap, bool caseSensitivity, bool caseSensitivityValue)
		{
			if (name == null || parameterMap == null)
			{
				return true;
			}
			if (parameter == null)
			{
				return true;
			}

			// The marker is compared by reference, and && stops there, so any other parameter
			// object yields false without a map lookup.
			return (parameter == BizUndefinedOperation.kUndefinedNameCheck 
			        &&(name != null && parameterMap != null 
			                        && parameterMap.get_Renamed(name, caseSensitivity, caseSensitivityValue) == null));

		}
		
		public virtual IBizOperationType getType()
		{
			return fType;
		}
		
		public virtual bool matches(BizDefEncapsulatedPattern pattern, System.String value_Renamed, bool caseSensitiveValue)
		{
			return false;
		}
	}
}
