using com.melsabex.dotnetglue.java.lang;
using com.melsabex.util.feedback;
using com.melsabex.util.text;

namespace com.melsabex.util.properties.hot
{
	/// <summary>A configuration property whose value is a BooleanGlue: "true" (any case) or anything else, false.</summary>
	public class BooleanConfigurationProperty : ConfigurationProperty
	{
		public delegate void Setter(bool value);

		/// <summary>When assigned, each new value goes to it as a plain bool instead of to the base setter.</summary>
		public Setter Set { get; set; }

		public BooleanConfigurationProperty(string name, BooleanGlue defaultValue, IModuleFeedbackChannel feedback, Module module, IStringLocalizer localizer)
			: base(name, defaultValue, feedback, module, localizer)
		{
		}

		public BooleanConfigurationProperty(string name, BooleanGlue defaultValue, string descriptionKey, IModuleFeedbackChannel feedback, Module module, IStringLocalizer localizer)
			: base(name, defaultValue, descriptionKey, feedback, module, localizer)
		{
		}

		public BooleanConfigurationProperty(string name, BooleanGlue defaultValue, string descriptionKey, bool isHot, bool isNullValid, IModuleFeedbackChannel feedback, Module module, IStringLocalizer localizer)
			: base(name, defaultValue, descriptionKey, null, isHot, isNullValid, feedback, module, localizer)
		{
		}

		public BooleanConfigurationProperty(string name, BooleanGlue defaultValue, string descriptionKey, string unitsKey, bool isHot, bool isNullValid, IModuleFeedbackChannel feedback, Module module, IStringLocalizer localizer)
			: base(name, defaultValue, descriptionKey, unitsKey, isHot, isNullValid, feedback, module, localizer)
		{
		}

		/// <summary>Surrounding space is ignored; null text throws.</summary>
		public override object convert(string s)
		{
			return BooleanGlue.valueOf(s.Trim());
		}

		public override void set_Renamed(object value)
		{
			if (Set != null)
			{
				Set(((BooleanGlue) value).booleanValue());
			}
			else
			{
				base.set_Renamed(value);
			}
		}
	}
}
