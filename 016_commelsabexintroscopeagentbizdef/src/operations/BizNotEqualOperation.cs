/*
 * Decides a NOT_EQUALS business definition rule by plain string comparison. The value can be
 * passed in directly, or looked up in the request's parameter map through findValue, which the
 * regex and simple-match operations also call to get their values. Equality and hashing rest only
 * on the fixed name string, so every instance of this class equals every other.
 */
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.bizdef.types;
using System;
using com.melsabex.introscope.agent.bizdef.adt;














namespace com.melsabex.introscope.agent.bizdef.operations
{
	// A IBizAction implementation that defines a NOT_EQUALS relationship for
	// pattern matching. Based on the negative of EQUALS operation.
	public class BizNotEqualOperation : IBizAction, IBizOperation
	{
		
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
		
		public virtual bool matches(BizDefEncapsulatedPattern pattern, System.String value, bool caseSensitivity)
		{
			if (pattern != null)
			{
				System.String s = pattern.getPattern();
				
				// When case is ignored, the pattern's stored lowercase form is used and the value
				// is lowered to match it. For example, "ABC" against the pattern "abc" gives
				// Equals true, so the method returns false.
				if (!caseSensitivity)
					s = pattern.getLowercaseOnlyPattern();

				System.String t = value;
				
				if (!caseSensitivity)
					t = t.ToLower();

                return (!s.Equals(t));
			}
			
			// A null pattern never counts as not-equal, so the rule fails rather than passes.
			return false;
		}
		
		public virtual bool matches(System.Object parameter, BizDefEncapsulatedPattern name, BizDefEncapsulatedPattern pattern, CaseSensitiveMap parameterMap, bool caseSensitiveName, bool caseSensitiveValue)
		{
			if (name != null && pattern != null && parameterMap != null)
			{
				System.String s = findValue(parameter, name, parameterMap, caseSensitiveName, caseSensitiveValue);
				
				// A parameter that is absent, or whose value is neither a string nor a string
				// array, fails the rule instead of counting as different.
				if (s == null)
					return false;
				
				System.String s2 = pattern.getPattern();
				
				if (caseSensitiveValue == false)
					s2 = pattern.getLowercaseOnlyPattern();

				if (caseSensitiveValue == true)
					return (!s.Equals(s2));
				else
					return (!s.ToLower().Equals(s2));
			}
			
			return false;
		}
		
		/// <summary>
		/// The kUndefinedNameCheck marker, compared by reference, means the value must be fetched
		/// from the map by the name pattern. Any other non-null object is taken as the value
		/// itself. A string array yields only its first element, so {"a","b"} gives "a". Any other
		/// type gives null.
		/// </summary>
		internal static System.String findValue(System.Object parameter, BizDefEncapsulatedPattern name, CaseSensitiveMap parameterMap, bool caseSensitiveName, bool caseSensitiveValue)
		{
			System.Object o = parameter; // cache local of static object.
			
			if (o != null && o == BizUndefinedOperation.kUndefinedNameCheck)
			{
				o = parameterMap.get_Renamed(name, caseSensitiveName, caseSensitiveValue);
			}
			
			if (o != null)
			{
				if (o is System.String[])
				{
					return ((System.String[]) o)[0];
				}
				else if (o is System.String)
				{
					return o.ToString();
				}
			}
			
			return null;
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
	}
}
