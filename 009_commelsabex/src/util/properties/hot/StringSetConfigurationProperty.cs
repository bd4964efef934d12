using System;
using System.Text;
using com.melsabex.util.feedback;
using com.melsabex.util.text;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.util.properties.hot
{
	/// <summary> 
	/// StringSetConfigurationProperty. 
	/// <p>
	/// A configuration property whose value is a set of strings, written as a
	/// comma separated list.
	/// </p>
	/// </summary>
	public class StringSetConfigurationProperty:ConfigurationProperty
	{
		/// <summary> Creates the property with an empty set as default value.
		/// </summary>
		public StringSetConfigurationProperty(System.String name, System.String descriptionKey, IModuleFeedbackChannel feedback, Module module, IStringLocalizer localizer):base(name, new HashSetGlue(), descriptionKey, feedback, module, localizer)
		{
		}
		
		/// <summary> Creates the property with an empty set as default value.
		/// </summary>
		public StringSetConfigurationProperty(System.String name, IModuleFeedbackChannel feedback, Module module, IStringLocalizer localizer):base(name, new HashSetGlue(), feedback, module, localizer)
		{
		}

		public StringSetConfigurationProperty(System.String name, SetGlue defaultValue, System.String descriptionKey, System.String unitsKey, System.Boolean isHot, System.Boolean isNullValid, IModuleFeedbackChannel feedback, Module module, IStringLocalizer localizer):base(name, defaultValue, descriptionKey, unitsKey, isHot, isNullValid, feedback, module, localizer)
		{
		}

        public override Object convert(System.String s)
        {
            SetGlue result = new HashSetGlue();
            // Splits the text on commas; pieces are trimmed again below before being added, so the
            // stored strings carry no surrounding whitespace.
            SetGlue parseOut = StringUtils.parseAndTrimListToSet(s, ",");
            IteratorGlue itt = parseOut.iterator();
            while (itt.hasNext())
            {
                System.String piece = ((System.String)itt.next()).Trim();
                // Adding to a set collapses duplicates, so "a, a,b" yields two entries.
                result.add(piece);
            }
            return result;
        }

        public override System.String toString(System.Object v)
        {
            StringBuilder buf = new StringBuilder();
            buf.Append('"');
            // A null value is written as an empty quoted string, "".
            if (v != null)
            {
                IteratorGlue it = ((SetGlue)v).iterator();
                // The delimiter starts empty and becomes "," after the first element, so the
                // output has no leading or trailing comma: {a,b} becomes "a,b".
                System.String delim = "";
                while (it.hasNext())
                {
                    buf.Append(delim);
                    delim = ",";
                    buf.Append(it.next());
                }
            }
            buf.Append('"');
            return buf.ToString();
        }
	}
}
