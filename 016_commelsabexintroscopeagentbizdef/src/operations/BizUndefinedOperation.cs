/*
 * A catch-all operation that accepts everything. Both value matches return true. The name match
 * returns a shared one-element list holding a sentinel object whenever a parameter map is given,
 * and null when it isn't. Its name is fixed at UNDEFINED_OPERATION whatever type is passed in, and
 * equality and hashing go through that name.
 */
using System;
using com.melsabex.dotnetglue;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.bizdef;
using com.melsabex.introscope.agent.bizdef.adt;
using com.melsabex.introscope.agent.bizdef.operations;
using com.melsabex.introscope.agent.bizdef.types;

namespace com.melsabex.introscope.agent.bizdef.operations
{
	public class BizUndefinedOperation : IBizAction, IBizOperation, IBizNameType
	{
		private void InitBlock()
		{
			fName = "UNDEFINED_OPERATION";
		}

		private String fName;
		/// <summary>
		/// The static constructor places this sentinel once in the shared list. Every call hands
		/// back the same list instance, so callers must not modify it.
		/// </summary>
		public static readonly object kUndefinedNameCheck = new object();

		private static readonly ArrayListGlue kUndefinedNameCheckList = new ArrayListGlue(1);

		private IBizOperationType fType;

		static BizUndefinedOperation()
		{
			kUndefinedNameCheckList.add(kUndefinedNameCheck);
		}

		public BizUndefinedOperation(IBizOperationType type)
		{
			InitBlock();
			fType = type;
		}

		public virtual bool matches(BizDefEncapsulatedPattern pattern, String value_Renamed, bool caseSensitiveValue)
		{
			return true;
		}

		public virtual bool matches(object parameter, BizDefEncapsulatedPattern name, BizDefEncapsulatedPattern pattern, CaseSensitiveMap parameterMap, bool caseSensitiveName, bool caseSensitiveValue)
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
				return kUndefinedNameCheckList;
			}
			return null;
		}

		public override String ToString()
		{
			return fName;
		}

		/// <summary>
		/// Compares ToString text, so it equals any object whose ToString is UNDEFINED_OPERATION,
		/// including that plain string.
		/// </summary>
		public override bool Equals(Object arg0)
		{
			if (arg0 == null)
			{
				return false;
			}
			return ToString().Equals((String) arg0.ToString());
		}

		public override int GetHashCode()
		{
			return (((System.Object) ToString())!=null?((System.Object) ToString()).GetHashCode():0);
		}
	}
}
