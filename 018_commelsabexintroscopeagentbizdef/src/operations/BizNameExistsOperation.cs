/*
 * Name operation that looks up one named parameter in a CaseSensitiveMap with the given case flags
 * and, when it has a value, returns it in a one-element list; otherwise it returns null. Identity,
 * equality and hashing come from the fixed name LITERAL_NAME_OPERATION, so every instance equals
 * every other whatever type it was built with.
 */
using System;

using Logger = com.melsabex.util.log.Logger; 
using ArrayListGlue = com.melsabex.dotnetglue.java.util.ArrayListGlue;
using ListGlue = com.melsabex.dotnetglue.java.util.ListGlue;

using CaseSensitiveMap = com.melsabex.introscope.agent.bizdef.adt.CaseSensitiveMap;

namespace com.melsabex.introscope.agent.bizdef.operations
{
	
	using System;
	
	public class BizNameExistsOperation : IBizNameType, IBizOperation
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
			// Compares text forms, so it equals any object whose ToString gives
			// LITERAL_NAME_OPERATION.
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
			fName = "LITERAL_NAME_OPERATION";
		}
		public BizNameExistsOperation(IBizOperationType type)
		{
			InitBlock();
			fType = type;
		}
		
		public virtual ListGlue matches(BizDefEncapsulatedPattern name, CaseSensitiveMap parameterMap, bool caseSensitivity, bool valueSensitivity)
		{
			if (name != null && parameterMap != null)
			{
				var value_Renamed = parameterMap.get_Renamed(name, caseSensitivity, valueSensitivity);
				if (value_Renamed != null)
				{
					var result = new ArrayListGlue(1);
					result.add(value_Renamed);
					return result;
				}
			}
			// Null, not an empty list, signals no value or missing inputs.
			return null;
		}
		
		public virtual IBizOperationType getType()
		{
			return fType;
		}
	}
}
