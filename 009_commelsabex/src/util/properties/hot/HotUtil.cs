using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent;
using com.melsabex.util.feedback;
using com.melsabex.util.text;

namespace com.melsabex.util.properties.hot
{
	/// <summary>
	/// Defines hot properties of the agent in one line each: the property is made around a
	/// setter delegate and registered with the agent's ConfigurationManager, which calls the
	/// setter at once with the configured value (else the default) and again on each change.
	/// </summary>
	public class HotUtil
	{
		private IAgent fAgent;
		private IModuleFeedbackChannel fFeedback;
		private Module fModule;
		private IStringLocalizer fLocalizer;

		/// <param name="feedback">where changes and bad values are reported; null reports nothing</param>
		/// <param name="localizer">null takes the agent's</param>
		public HotUtil(IAgent agent, IModuleFeedbackChannel feedback, Module module, IStringLocalizer localizer)
		{
			fAgent = agent;
			fFeedback = feedback;
			fModule = module;
			fLocalizer = localizer != null ? localizer : agent.IAgent_getStringLocalizer();
		}

		public virtual ConfigurationProperty DefineHotProperty(BooleanConfigurationProperty.Setter setter, string key, bool defaultValue, string description)
		{
			BooleanConfigurationProperty property = new BooleanConfigurationProperty(key, new BooleanGlue(defaultValue), description, fFeedback, fModule, fLocalizer);
			property.Set = setter;
			return register(property);
		}

		public virtual ConfigurationProperty DefineHotProperty(IntegerConfigurationProperty.Setter setter, string key, int defaultValue, string description)
		{
			IntegerConfigurationProperty property = new IntegerConfigurationProperty(key, new IntegerGlue(defaultValue), description, fFeedback, fModule, fLocalizer);
			property.Set = setter;
			return register(property);
		}

		public virtual ConfigurationProperty DefineHotProperty(DoubleConfigurationProperty.Setter setter, string key, double defaultValue, string description)
		{
			DoubleConfigurationProperty property = new DoubleConfigurationProperty(key, new DoubleGlue(defaultValue), description, fFeedback, fModule, fLocalizer);
			property.Set = setter;
			return register(property);
		}

		public virtual ConfigurationProperty DefineHotProperty(ConfigurationProperty.StringSetter setter, string key, string defaultValue, string description)
		{
			ConfigurationProperty property = new ConfigurationProperty(key, defaultValue, description, fFeedback, fModule, fLocalizer);
			property.SetString = setter;
			return register(property);
		}

		private ConfigurationProperty register(ConfigurationProperty property)
		{
			fAgent.IAgent_getConfigurationManager().add(property, true);
			return property;
		}
	}
}
