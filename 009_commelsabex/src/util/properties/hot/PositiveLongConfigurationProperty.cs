/*
 * Long property that rejects negative values in validate by throwing an ArgumentException carrying
 * a localized message. Parsing, including the default-value fallback for null or blank text, comes
 * unchanged from LongConfigurationProperty.
 */
using System;
using com.melsabex.dotnetglue;
using com.melsabex.util.feedback;
using com.melsabex.util.text;
using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.util.properties.hot
{

    public class PositiveLongConfigurationProperty : LongConfigurationProperty
    {
        public PositiveLongConfigurationProperty(string name, LongGlue defaultValue, IModuleFeedbackChannel feedback,
            Module module, IStringLocalizer localizer) : base(name, defaultValue, feedback, module,
            localizer)
        {
        }

        public PositiveLongConfigurationProperty(string name, LongGlue defaultValue, string descriptionKey,
            IModuleFeedbackChannel feedback, Module module, IStringLocalizer localizer) : base(name,
            defaultValue, descriptionKey, feedback, module, localizer)
        {
        }

        public PositiveLongConfigurationProperty(string name, LongGlue defaultValue, string descriptionKey,
            string unitsKey, bool isHot, bool isNullValid, IModuleFeedbackChannel feedback, Module module,
            IStringLocalizer localizer) : base(name, defaultValue, descriptionKey, unitsKey, isHot,
            isNullValid, feedback, module, localizer)
        {
        }

        public override bool validate(object value)
        {
            // Null and zero are accepted, so -5 throws while 0 returns true; the method never
            // returns false.
            if (value != null && ((LongGlue) value).longValue() < 0)
            {
                throw new ArgumentException(getLocalizer().IStringLocalizer_getLocalizedString("Hot_Property_Negative_" + "Value"));
            }

            return true;
        }
    }
    }
