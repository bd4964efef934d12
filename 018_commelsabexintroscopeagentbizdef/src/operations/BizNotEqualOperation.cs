/*
 * Action that succeeds when a value differs from a pattern's text, compared as plain strings after
 * optional lower-casing. The three-argument matches compares a given value; the six-argument one
 * first resolves the value through findValue, which the regex value operation also calls. A
 * missing value counts as no match, not as unequal.
 */
using System;

using Logger = com.melsabex.util.log.Logger; 
using CaseSensitiveMap = com.melsabex.introscope.agent.bizdef.adt.CaseSensitiveMap;

namespace com.melsabex.introscope.agent.bizdef.operations
{
	
	using System;
	
	public class BizNotEqualOperation : IBizAction, IBizOperation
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
			fName = "NOT_EQUALS_OPERATION";
		}
		
		public BizNotEqualOperation(IBizOperationType type)
		{
			InitBlock();
			fType = type;
		}
		
		public virtual IBizOperationType getType()
		{
			return fType;
		}

		public virtual bool matches(BizDefEncapsulatedPattern pattern,System.String value_Renamed, bool caseSensitivity)
		{
			if (pattern != null)
			{
				// Case-insensitive compare uses the pattern's prepared lower-case form and lowers
				// the value, so pattern Abc with value ABC compares abc with abc and returns
				// false.
				System.String pValue = pattern.getPattern();
				if (!caseSensitivity)
				{
					pValue = pattern.getLowercaseOnlyPattern();
				}
				System.String vValue = value_Renamed;
				if (!caseSensitivity)
				{
					vValue = vValue.ToLower();
				}
				return (!pValue.Equals(vValue));
			}
			
			// A null pattern means no match rather than unequal.
			return false;
		}
		
		
		public virtual bool matches(System.Object parameter, BizDefEncapsulatedPattern name, BizDefEncapsulatedPattern pattern, CaseSensitiveMap parameterMap, bool caseSensitiveName, bool caseSensitiveValue)
		{
			if(name != null && pattern != null && parameterMap != null)
			{
				System.String targetValue = findValue(parameter, name, parameterMap, 
						caseSensitiveName, caseSensitiveValue);
				if(targetValue == null)
				{
					// An absent or non-string value yields false.
					return false;
				}
				System.String pValue = pattern.getPattern();
				if(!caseSensitiveValue)
				{
					pValue = pattern.getLowercaseOnlyPattern();
				}
				
				if (caseSensitiveValue)
				{
					return !targetValue.Equals(pValue);
				}
				else
				{
					return !targetValue.ToLower().Equals(pValue);
				}				
				
			}
			return false;
		}

		/// <summary>
		/// Only the kUndefinedNameCheck marker triggers a map lookup; any other parameter object is
		/// used as the value itself. A String[] gives its first element, a String gives itself, and
		/// any other type or null gives null.
		/// </summary>
		internal static System.String findValue(System.Object parameter, BizDefEncapsulatedPattern name, CaseSensitiveMap parameterMap, bool caseSensitiveName, bool caseSensitiveValue)
		{
			
			System.Object value_Renamed = parameter;
			if(value_Renamed != null && value_Renamed == BizUndefinedOperation.kUndefinedNameCheck)
			{
				value_Renamed = parameterMap.get_Renamed(name, caseSensitiveName, caseSensitiveValue);
			}
			
			if (value_Renamed == null)
			{
				return null;
			}
			else if (value_Renamed is System.String[])
			{
				return ((System.String[]) value_Renamed)[0];
			}
			else if (value_Renamed is System.String)
			{
				return value_Renamed.ToString();
			}
			else
			{
				return null;
			}
		}
	}
}
