/*
 * Stores a choice from a fixed list of strings as the IntegerGlue index of that string in the
 * list. convert maps text to its index and toString maps an index back to its text, so the list's
 * order decides the stored number. The constructor insists on a non-empty list and on a default
 * index inside it.
 */
using System;
using System.Text;
using com.melsabex.dotnetglue;
using com.melsabex.util.feedback;
using com.melsabex.util.text;
using com.melsabex.dotnetglue.java.lang;
namespace com.melsabex.util.properties.hot
{
    public class EnumConfigurationProperty : ConfigurationProperty
    {
        /// <summary>
        /// This shorter form uses a preset description key, no units key, marks the property as
        /// hot, and does not accept null.
        /// </summary>
        public EnumConfigurationProperty(string name, IntegerGlue defaultValue, string[] validValues, IModuleFeedbackChannel feedback, Module module, IStringLocalizer localizer) : this(name, defaultValue, validValues, "Hot_Property_Configuration_Property", null, true, false, feedback, module, localizer)
        {
        }

        public EnumConfigurationProperty(string name, IntegerGlue defaultValue, string[] validValues, string descriptionKey,
            IModuleFeedbackChannel feedback, Module module, IStringLocalizer localizer
            ) : this(name, defaultValue, validValues, descriptionKey, null, true, false, feedback, module, localizer)
        {
        }

        public EnumConfigurationProperty(string name, IntegerGlue defaultValue, string[] validValues, string descriptionKey,
            string unitsKey, bool isHot, bool isNullValid, IModuleFeedbackChannel feedback, Module module, IStringLocalizer localizer
            ) : base(name, defaultValue, validValues, descriptionKey, unitsKey, isHot, isNullValid, feedback, module,
            localizer)
        {
            if (validValues.Length == 0)
            {
                throw new ArgumentException("No valid values");
            }

            int index = defaultValue.intValue();

            // With three valid values, only indexes 0 to 2 are accepted, so a default of 3 or -1
            // throws.
            if( index < 0 || index >= validValues.Length )
            {
                throw new ArgumentException("Invalid default value (" + index + ")");
            }
        }

        public override object convert(string val)
        {
            string s = val.Trim();
            string[] validValues = getValidValues();
            for (int i = 0; i < validValues.Length; i++)
            {
                // The match is exact and case-sensitive; with the list ["low", "high"], "high"
                // gives 1 and "High" matches nothing. If a string appears twice, its first index
                // is used.
                if (s.Equals(validValues[i]))
                {
                    return new IntegerGlue(i);
                }
            }

            // Builds the list of accepted values for the error text, for example 'low', 'high'.
            // Null entries are left unquoted and add nothing, so they show up only as an extra
            // separator.
            StringBuilder sb = new StringBuilder();
            string separator = "";
            for (int i = 0; i < validValues.Length; i++)
            {
                string v = validValues[i];
                sb.Append(separator);
                if (v != null) sb.Append("'");
                sb.Append(v);
                if (v != null) sb.Append("'");
                separator = ", ";
            }

            throw new ArgumentException(getLocalizer().IStringLocalizer_getFormattedLocalizedString("Hot_Property_" + "Unrecognized_" + "Value",
                sb.ToString()));
        }


        public override string toString(object v)
        {
            // The stored index is turned back into its string before the base class formats it;
            // null is passed through as null.
            return base.toString(
                v == null ? null : getValidValues()[((IntegerGlue) v).intValue()]);
        }
    }
}
