/*
 * Holds one parameter under a name and type, either as a single string value or as a
 * CaseSensitiveMap of values; each constructor sets one form and nulls the other. String type
 * names become a type through BizDefType.getInstance. getValue(key) reads from the map, returning
 * the string or the first element of a string array. ToString concatenates whichever fields are
 * set, and equality and hash come from that text.
 */
using System;
using System.Text;

using Logger = com.melsabex.util.log.Logger; 
using BizDefType = com.melsabex.introscope.agent.bizdef.types.BizDefType;
using CaseSensitiveMap = com.melsabex.introscope.agent.bizdef.adt.CaseSensitiveMap;

namespace com.melsabex.introscope.agent.bizdef.parameters
{
	
	using System;
  public class BizParameter : IBizParameter
	{
		private System.String fParameterName;
		private IBizParameterType fParameterType;
		private System.String fParameterResult;
		/// <summary>
		/// Null when built with a single value; getValue(key) then returns null.
		/// </summary>
		private CaseSensitiveMap fParameters;
		
		public BizParameter(System.String parameterName, System.String parameterValue, System.String type)
			: this(parameterName, parameterValue, (IBizParameterType) BizDefType.getInstance(type))
		{
		}
		
		public BizParameter(System.String parameterName, CaseSensitiveMap parameterValues, System.String type)
			: this(parameterName, parameterValues, (IBizParameterType) BizDefType.getInstance(type))
		{
		}

		public BizParameter(System.String parameterName, System.String parameterValue, IBizParameterType type)
		{
			fParameterName = parameterName;
			fParameterResult = parameterValue;
			fParameterType = type;
			fParameters = null;
		}

		public BizParameter(System.String parameterName, CaseSensitiveMap parameters, IBizParameterType type)
		{
			fParameterName = parameterName;
			fParameterType = type;
			fParameters = parameters;
			fParameterResult = null;
		}

		public virtual System.String getName()
		{
			return fParameterName;
		}

		public IBizParameterType getType()
		{
			return fParameterType;
		}

		public System.String getValue()
		{
			return fParameterResult;
		}

		public virtual System.String getValue(System.String key)
		{
			if (fParameters != null)
			{
				// Uses the single-argument lookup of CaseSensitiveMap, not the case-flag overloads
				// the operations call.
				var keyValue = fParameters.get_Renamed(key);
				if (keyValue is System.String)
				{
					return ((System.String) keyValue);
				}
				else if (keyValue is System.String[])
				{
					// For a String[] value such as {a, b} only a is returned; other types or a
					// missing key give null.
					return ((System.String[]) keyValue)[0];
				}
			}
			return null;
		}

		public CaseSensitiveMap getValues()
		{
			return fParameters;
		}
      public override System.String ToString()
      {
          var msgBuf = new StringBuilder();
          if (fParameterName != null)
          {
              msgBuf.Append("HttpParameterName=" + fParameterName + " ");
          }
          if (fParameterType != null)
          {
              msgBuf.Append("HttpParameterType=" + fParameterType + " ");
          }
          if (fParameterResult != null)
          {
              msgBuf.Append("HttpParameterValue=" + fParameterResult + " ");
          }
          if (fParameters != null)
          {
              msgBuf.Append(fParameters.ToString());
          }
          if (msgBuf.Length > 0)
          {
              return msgBuf.ToString();
          }
          // Null when every field is null.
          return null;
      }
      public override bool Equals(System.Object arg0)
      {
          // Null text makes the object unequal to everything, itself included.
          return (ToString() != null && arg0 != null && ToString().Equals(arg0.ToString()));
      }
      public override int GetHashCode()
      {
          System.String val = ToString();
          if (val != null)
          {
              return val.GetHashCode();
          }
          // Zero for the all-null case, where there is no text to hash.
          return 0;
      }
	}
}
