/*
 * Long-valued property whose convert falls back to the property's default value whenever the text
 * is null or only whitespace. Any other text is trimmed and handed to LongGlue to parse.
 */
using com.melsabex.util.feedback;
using com.melsabex.util.text;
using com.melsabex.dotnetglue.java.lang;
namespace com.melsabex.util.properties.hot
{
    public class LongConfigurationProperty : ConfigurationProperty
    {
        public LongConfigurationProperty(string name, LongGlue defaultValue, IModuleFeedbackChannel feedback,
            Module module, IStringLocalizer localizer) : base(name, defaultValue, feedback, module,
            localizer)
        {
        }

        public LongConfigurationProperty(string name, LongGlue defaultValue, string descriptionKey,
            IModuleFeedbackChannel feedback, Module module, IStringLocalizer localizer) : base(name,
            defaultValue, descriptionKey, feedback, module, localizer)
        {
        }

        public LongConfigurationProperty(string name, LongGlue defaultValue, string descriptionKey,
            string unitsKey, bool isHot, bool isNullValid, IModuleFeedbackChannel feedback, Module module,
            IStringLocalizer localizer) : base(name, defaultValue, descriptionKey, unitsKey, isHot,
            isNullValid, feedback, module, localizer)
        {
        }

        public override object convert(string s)
        {
            LongGlue convertedValue = null;

            // A null string and a blank string both give the default rather than throwing, so "
            // " yields getDefaultValue() while " 42 " is parsed from "42".
            if (s == null)
            {
                convertedValue = (LongGlue) getDefaultValue();
            }
            else
            {
                string val = s.Trim();
                if (val.Length == 0)
                {
                    convertedValue = (LongGlue) getDefaultValue();
                }
                else
                {
                    convertedValue = new LongGlue(val);
                }
            }

            return convertedValue;
        }
    }
}
