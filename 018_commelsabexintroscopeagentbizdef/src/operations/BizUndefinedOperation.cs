/*
 * Catch-all operation: both action matches overloads return true whatever they are given, and the
 * name overload returns a shared one-element list holding the kUndefinedNameCheck marker whenever
 * a map is given. That marker is what BizNotEqualOperation.findValue and BizNameNotExistsOperation
 * test for by reference before looking a name up. Equality and hash follow the fixed name
 * UNDEFINED_OPERATION.
 */
using System;

using ArrayListGlue = com.melsabex.dotnetglue.java.util.ArrayListGlue;
using ListGlue = com.melsabex.dotnetglue.java.util.ListGlue;

using CaseSensitiveMap = com.melsabex.introscope.agent.bizdef.adt.CaseSensitiveMap;

namespace com.melsabex.introscope.agent.bizdef.operations
{
	
	using System;
	
	public class BizUndefinedOperation : IBizAction, IBizNameType, IBizOperation
	{
		override public System.String ToString()
		{
			return fName;
		}
		override public bool Equals(System.Object arg0)
		{
			if (arg0 == null)
			{
				return false;
			}
			return ToString().Equals(arg0.ToString());
		}
		
  override public int GetHashCode()
		{
			return ToString().GetHashCode();
		}
		private System.String fName;
		/// <summary>
		/// A plain object whose identity alone matters, since users compare it by reference.
		/// </summary>
		public static readonly System.Object kUndefinedNameCheck;
		private static readonly ArrayListGlue kUndefinedNameCheckList;
		private IBizOperationType fType;
		
		private void  InitBlock()
		{
			fName = "UNDEFINED_OPERATION";
		}
		
		public BizUndefinedOperation(IBizOperationType type)
		{
			InitBlock();
			fType = type;
		}
		
		public virtual bool matches(BizDefEncapsulatedPattern pattern, System.String value_Renamed, bool caseSensitiveValue)
		{
			return true;
		}
		
		public virtual bool matches(System.Object parameter, BizDefEncapsulatedPattern name, BizDefEncapsulatedPattern pattern, CaseSensitiveMap parameterMap, bool caseSensitiveName, bool caseSensitiveValue)
		{
			return true;
		}
		
		public virtual IBizOperationType getType()
		{
			return fType;
		}
		
		public virtual ListGlue matches(BizDefEncapsulatedPattern name, CaseSensitiveMap parameterMap, bool caseSensitivity, bool valueCaseSensitivity)
		{
			if (parameterMap != null)
			{
				// The same static list instance is returned to every caller.
				return kUndefinedNameCheckList;
			}
			return null;
		}

		static BizUndefinedOperation()
		{
			{
				// Built before the list so the list can hold it.
				kUndefinedNameCheck = new System.Object();
				kUndefinedNameCheckList = new ArrayListGlue(1);
				kUndefinedNameCheckList.add(kUndefinedNameCheck);
			}
		}
	}
}
