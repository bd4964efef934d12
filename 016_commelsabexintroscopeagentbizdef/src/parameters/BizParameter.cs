/*
 * Holds one request parameter in one of two shapes: a name with a single string value, or a name
 * with a whole map of values. Each constructor fills one shape and sets the other field to null.
 * Constructors taking a type string resolve it through BizDefType.getInstance. The text form,
 * equality and hashing all come from one string, so two parameters whose fields print the same
 * compare equal.
 */
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.bizdef.types;
using System;
using System.Text;
using com.melsabex.introscope.agent.bizdef.adt;




namespace com.melsabex.introscope.agent.bizdef.parameters
{
	// A IBizParameter represents a parameter with a name, type and result.
	// This interface provides methods for retrieving a parameter's type,
	// name and result.
	public class BizParameter:IBizParameter
	{
		private string fParameterName;
		private IBizParameterType fParameterType;
		private string fParameterResult;
		private CaseSensitiveMap fParameters;
		
		public BizParameter(string parameterName, string parameterValue, string type):this(parameterName, parameterValue, BizDefType.getInstance(type))
		{
		}
		
		public BizParameter(string parameterName, CaseSensitiveMap parameterValues, string type):this(parameterName, parameterValues, BizDefType.getInstance(type))
		{
		}
		
		/// <summary>
		/// Single-value form: getValues returns null, and getValue(key) returns null for any key.
		/// </summary>
		public BizParameter(string parameterName, string parameterValue, IBizParameterType type)
		{
			fParameterName = parameterName;
			fParameterResult = parameterValue;
			fParameterType = type;
			this.fParameters = null;
		}
		
		/// <summary>
		/// Map form: getValue() returns null, and values are read by key instead.
		/// </summary>
		public BizParameter(string parameterName, CaseSensitiveMap parameters, IBizParameterType type)
		{
			fParameterName = parameterName;
			fParameterType = type;
			this.fParameters = parameters;
			fParameterResult = null;
		}
		
		public virtual string getName()
		{
			return fParameterName;
		}
		
		public IBizParameterType getType()
		{
			return fParameterType;
		}
		
		public string getValue()
		{
			return fParameterResult;
		}

        // All the values are assigned to a single map; if a key holds several
        // values, the first one is returned.
        public virtual string getValue(string key)
        {
            if (this.fParameters != null)
            {
                Object value = this.fParameters.get_Renamed(key);
                if (value is string)
                {
                    return (string)value;
                }

                // A missing key, or a value of any type other than string or string array, falls
                // through to null.
                if (value is string[])
                {
                    return ((string[])value)[0];
                }
            }
            return null;
        }
		
		public CaseSensitiveMap getValues()
		{
			return fParameters;
		}

        /// <summary>
        /// Builds the "HttpParameterName=", "HttpParameterType=" and "HttpParameterValue=" parts
        /// from whichever fields are set, each followed by a space, then appends the map's text.
        /// </summary>
        public override string ToString()
        {
            StringBuilder buffer = new StringBuilder();

            if (fParameterName != null)
            {
                buffer.Append("HttpParameterName=" + fParameterName + " ");
            }

            if (fParameterType != null)
            {
                buffer.Append("HttpParameterType=" + fParameterType + " ");
            }

            if (fParameterResult != null)
            {
                buffer.Append("HttpParameterValue=" + fParameterResult + " ");
            }

            if (fParameters != null)
            {
                buffer.Append(fParameters.ToString());
            }

            if (buffer.Length > 0)
            {
                return buffer.ToString();
            }

            // When no field is set, the result is null rather than an empty string.
            return null;
        }

        public override bool Equals(System.Object arg0)
        {
            // Because of the null text form, a parameter with no fields set is equal to nothing,
            // not even itself.
            if (this.ToString() == null || arg0 == null)
            {
                return false;
            }
            return (this.ToString().Equals((string)arg0.ToString()));
        }

        public override int GetHashCode()
        {
            string toStr = ToString();
            if (toStr != null)
            {
                return toStr.GetHashCode();
            }
            // The all-null case hashes to 0, which fits its null text form.
            return 0;
        }
	}
}
