using System;
using com.melsabex.util.feedback;
using com.melsabex.util.text;

namespace com.melsabex.util.properties.hot
{
	/// <summary>
	/// A property of the configuration (the agent profile) that the ConfigurationManager keeps
	/// up to date. The manager reads the text of the property, turns it into a value with
	/// <see cref="convert"/>, checks it with <see cref="validate"/>, and hands each new value to
	/// <see cref="set_Renamed"/>; a hot property takes changes of the file while running, any
	/// other only its starting value. The base property holds the text itself as its value.
	/// </summary>
	public class ConfigurationProperty
	{
		/// <summary>Receives the new value of a text property.</summary>
		public delegate void StringSetter(string value);

		/// <summary>When assigned, each new value of this property is passed to it.</summary>
		public StringSetter SetString { get; set; }

		private string fName;
		private object fDefaultValue;
		private object fValue;
		private string[] fValidValues;
		private string fDescriptionKey;
		private string fUnitsKey;
		private bool fIsHot;
		private bool fIsNullValid;
		private IModuleFeedbackChannel fFeedback;
		private Module fModule;
		private IStringLocalizer fLocalizer;
		private bool fHasBeenSet;
		private bool fInitialized;
		private bool fIsList;

		/// <summary>A hot property that accepts null, with the generic description.</summary>
		public ConfigurationProperty(string name, object defaultValue, IModuleFeedbackChannel feedback, Module module, IStringLocalizer localizer)
			: this(name, defaultValue, "Hot_Property_Configuration_Property", null, true, true, feedback, module, localizer)
		{
		}

		/// <summary>A hot property that accepts null.</summary>
		public ConfigurationProperty(string name, object defaultValue, string descriptionKey, IModuleFeedbackChannel feedback, Module module, IStringLocalizer localizer)
			: this(name, defaultValue, descriptionKey, null, true, true, feedback, module, localizer)
		{
		}

		public ConfigurationProperty(string name, object defaultValue, string descriptionKey, string unitsKey, bool isHot, bool isNullValid, IModuleFeedbackChannel feedback, Module module, IStringLocalizer localizer)
			: this(name, defaultValue, null, descriptionKey, unitsKey, isHot, isNullValid, feedback, module, localizer)
		{
		}

		/// <summary>
		/// With isList, the text is a comma-separated list: each item goes through convert, and the
		/// value is the list of the results.
		/// </summary>
		public ConfigurationProperty(string name, object defaultValue, string descriptionKey, string unitsKey, bool isHot, bool isNullValid, bool isList, IModuleFeedbackChannel feedback, Module module, IStringLocalizer localizer)
			: this(name, defaultValue, null, descriptionKey, unitsKey, isHot, isNullValid, feedback, module, localizer)
		{
			fIsList = isList;
		}

		/// <summary>A property whose text must be one of the valid values (see EnumConfigurationProperty).</summary>
		public ConfigurationProperty(string name, object defaultValue, string[] validValues, string descriptionKey, string unitsKey, bool isHot, bool isNullValid, IModuleFeedbackChannel feedback, Module module, IStringLocalizer localizer)
		{
			fName = name;
			fDefaultValue = defaultValue;
			fValue = defaultValue;
			fValidValues = validValues;
			fDescriptionKey = descriptionKey;
			fUnitsKey = unitsKey;
			fIsHot = isHot;
			fIsNullValid = isNullValid;
			fFeedback = feedback;
			fModule = module;
			fLocalizer = localizer;
		}

		public virtual string getName()
		{
			return fName;
		}

		public virtual object getDefaultValue()
		{
			return fDefaultValue;
		}

		/// <returns>the value in force: the last one set, else the default</returns>
		public virtual object getValue()
		{
			return fValue;
		}

		public virtual string[] getValidValues()
		{
			return fValidValues;
		}

		public virtual string getDescriptionKey()
		{
			return fDescriptionKey;
		}

		public virtual string getUnitsKey()
		{
			return fUnitsKey;
		}

		/// <returns>true when changes of the configuration are taken while running</returns>
		public virtual bool isHot()
		{
			return fIsHot;
		}

		public virtual bool isNullValid()
		{
			return fIsNullValid;
		}

		/// <returns>the feedback channel; may be null, then nothing is reported</returns>
		public virtual IModuleFeedbackChannel getFeedback()
		{
			return fFeedback;
		}

		public virtual Module getModule()
		{
			return fModule;
		}

		public virtual IStringLocalizer getLocalizer()
		{
			return fLocalizer;
		}

		/// <summary>Turns the text of the property into its value; the base keeps the text.</summary>
		/// <exception cref="ArgumentException">when the text is not a valid value</exception>
		public virtual object convert(string s)
		{
			return s;
		}

		/// <summary>The value of the text: convert's result, or for a list property the list of each item's.</summary>
		internal object convertText(string text)
		{
			if (!fIsList)
			{
				return convert(text);
			}
			com.melsabex.dotnetglue.java.util.ListGlue values = new com.melsabex.dotnetglue.java.util.ArrayListGlue();
			foreach (string item in text.Split(','))
			{
				values.add(convert(item));
			}
			return values;
		}

		/// <returns>the value written as text, as convert reads it</returns>
		public virtual string toString(object v)
		{
			return v == null ? "null" : v.ToString();
		}

		/// <returns>true when the value may be set; a subclass may throw instead, with the reason</returns>
		public virtual bool validate(object value)
		{
			return true;
		}

		/// <summary>
		/// Takes a new value. The base records it (getValue gives it from now on) and passes
		/// text to the SetString delegate when one is assigned.
		/// </summary>
		public virtual void set_Renamed(object value)
		{
			fValue = value;
			if (SetString != null)
			{
				SetString(value as string);
			}
		}

		/// <summary>Records the value that the manager is about to hand to set_Renamed.</summary>
		internal void setCurrentValue(object value)
		{
			fInitialized = fHasBeenSet;
			fHasBeenSet = true;
			fValue = value;
		}

		/// <returns>true once the manager has handed the property a value before the one it is handing now</returns>
		public virtual bool isInitialized()
		{
			return fInitialized;
		}

		/// <returns>the localized message of the key with the given parameters, or the key and parameters when no localizer is set</returns>
		public virtual string formatLocalizedMessage(string key, params string[] parameters)
		{
			if (fLocalizer == null)
			{
				return key + " " + string.Join(" ", parameters);
			}
			return fLocalizer.IStringLocalizer_getFormattedLocalizedString(key, parameters);
		}

		public override string ToString()
		{
			return fName + "=" + toString(fValue);
		}
	}
}
