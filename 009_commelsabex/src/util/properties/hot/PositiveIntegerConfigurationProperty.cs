/*
 * Integer property that adds a validation rule: a negative value is rejected by throwing an
 * ArgumentException with a localized message. Zero and null pass, so the accepted range is null or
 * any value of zero or more.
 */
using System;
using com.melsabex.dotnetglue;
using com.melsabex.util.feedback;
using com.melsabex.util.text;
using com.melsabex.dotnetglue.java.lang;
namespace com.melsabex.util.properties.hot
{
	public class PositiveIntegerConfigurationProperty : IntegerConfigurationProperty
	{
		public PositiveIntegerConfigurationProperty( string name, IntegerGlue defaultValue, IModuleFeedbackChannel feedback, Module module, IStringLocalizer localizer ) : base( name, defaultValue, feedback, module, localizer )
		{
		}

        public PositiveIntegerConfigurationProperty(string name, IntegerGlue defaultValue, string descriptionKey,
            IModuleFeedbackChannel feedback, Module module, IStringLocalizer localizer) : base(name,
            defaultValue, descriptionKey, feedback, module, localizer)
        {
        }

        public PositiveIntegerConfigurationProperty(string name, IntegerGlue defaultValue, string descriptionKey,
            string unitsKey, bool isHot, bool isNullValid, IModuleFeedbackChannel feedback, Module module,
            IStringLocalizer localizer) : base(name, defaultValue, descriptionKey, unitsKey, isHot,
            isNullValid, feedback, module, localizer)
        {
        }

        public override bool validate(object value)
		{
			// Rejection is signalled only by the exception, and the method returns true otherwise;
			// for example -1 throws, while 0 returns true.
			if( value != null && ((IntegerGlue)value).intValue() < 0 )
			{
				throw new ArgumentException( getLocalizer().IStringLocalizer_getLocalizedString("Hot_Property_Negative_"+"Value") );
			}
			return true;
		}
	}
}
