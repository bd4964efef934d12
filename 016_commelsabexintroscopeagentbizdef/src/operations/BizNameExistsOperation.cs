using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.bizdef.types;
using System;
using com.melsabex.introscope.agent.bizdef.adt;














namespace com.melsabex.introscope.agent.bizdef.operations
{
	// Name_Exists bizDef metric.
	// Checks if a parameter name exist that matches the pattern what was
	// providen in the business definition pattern.
	// The Parameter it's identified as the Name bizDef field ( .e.g ASPName,
	// HttpHeaderName, HttpCookieName ).
	// If name found, continue checking the value Pattern and decide if there's a
	// business transaction match and return that to the caller that should
	// be aware about that and trigger the metric if there's a match according
	// to the search metric mode.
	public class BizNameExistsOperation : IBizNameType, IBizOperation
	{
		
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
		
		/// <summary>
		/// A null name or map counts as no match, and so does a name that maps to a null value.
		/// </summary>
		public virtual ListGlue matches(BizDefEncapsulatedPattern name, CaseSensitiveMap parameterMap, bool caseSensitivity, bool valueSensitivity)
		{
			if (name != null && parameterMap != null)
			{
				Object v = parameterMap.get_Renamed(name, caseSensitivity, valueSensitivity);
				
				if (v != null)
				{
					ArrayListGlue found = new ArrayListGlue(1);
					
					found.add(v);
					
					return found;
				}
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
        /// All instances share one name, so any two instances compare equal, and so does any object
        /// whose ToString is that name.
        /// </summary>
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
