using System;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.feedback;
using com.melsabex.util.text;

namespace com.melsabex.util.properties.hot
{
	/// <summary>
	/// Keeps the configuration properties of the agent up to date with its configuration. A
	/// property added takes its starting value from the current properties (else its default);
	/// each time the configuration changes (<see cref="onChange"/>), every property whose value
	/// changed is handed the new value. A bad value is reported and leaves the old value. A set
	/// of properties changes as one: its members first, then the set itself.
	/// </summary>
	public class ConfigurationManager : IConfigurationListener
	{
		private readonly object fLock = new object();
		private IndexedProperties fProperties;
		private IModuleFeedbackChannel fFeedback;
		private IStringLocalizer fLocalizer;
		private ListGlue fConfigurationProperties = new ArrayListGlue();
		private ListGlue fSets = new ArrayListGlue();

		public ConfigurationManager(IndexedProperties properties, IModuleFeedbackChannel feedback, IStringLocalizer localizer)
		{
			fProperties = properties;
			fFeedback = feedback;
			fLocalizer = localizer;
		}

		/// <summary>
		/// Adds a property. Its setter is called at once with its starting value (the configured
		/// value, else its default): its owner's fields start from that call, not from the default.
		/// </summary>
		public virtual void add(ConfigurationProperty property)
		{
			add(property, true);
		}

		/// <summary>
		/// Adds a property; with forceInitialSet its setter is called at once in every case, else only
		/// when the configured value is not its default.
		/// </summary>
		public virtual void add(ConfigurationProperty property, bool forceInitialSet)
		{
			if (property == null)
			{
				return;
			}
			lock (fLock)
			{
				fConfigurationProperties.add(property);
				object value;
				if (!readValue(property, fProperties, out value))
				{
					value = property.getDefaultValue();
				}
				if (forceInitialSet || !equal(value, property.getDefaultValue()))
				{
					apply(property, value);
				}
			}
		}

		/// <summary>Adds a set; its members start as added properties do, then the set is told.</summary>
		public virtual void add(ConfigurationPropertySet set, bool forceInitialSet)
		{
			if (set == null)
			{
				return;
			}
			lock (fLock)
			{
				fSets.add(set);
				bool changed = false;
				IteratorGlue it = set.iterator();
				while (it.hasNext())
				{
					ConfigurationProperty property = (ConfigurationProperty) it.next();
					object value;
					if (!readValue(property, fProperties, out value))
					{
						value = property.getDefaultValue();
					}
					if (forceInitialSet || !equal(value, property.getDefaultValue()))
					{
						apply(property, value);
						changed = true;
					}
				}
				if (changed)
				{
					set.set_Renamed();
				}
			}
		}

		public virtual void remove(ConfigurationProperty property)
		{
			lock (fLock)
			{
				fConfigurationProperties.remove(property);
			}
		}

		public virtual void remove(ConfigurationPropertySet set)
		{
			lock (fLock)
			{
				fSets.remove(set);
			}
		}

		/// <summary>Removes a set; with removeMembers, each of its properties added on its own goes too.</summary>
		public virtual void remove(ConfigurationPropertySet set, bool removeMembers)
		{
			lock (fLock)
			{
				fSets.remove(set);
				if (removeMembers)
				{
					IteratorGlue it = set.iterator();
					while (it.hasNext())
					{
						fConfigurationProperties.remove(it.next());
					}
				}
			}
		}

		/// <summary>Takes the new configuration and hands every changed value to its property.</summary>
		public virtual void onChange(IndexedProperties newProps)
		{
			lock (fLock)
			{
				fProperties = newProps;
				for (int i = 0; i < fConfigurationProperties.size(); i++)
				{
					ConfigurationProperty property = (ConfigurationProperty) fConfigurationProperties.getValue(i);
					object value;
					if (readChange(property, newProps, out value))
					{
						apply(property, value);
					}
				}
				for (int i = 0; i < fSets.size(); i++)
				{
					changeSet((ConfigurationPropertySet) fSets.getValue(i), newProps);
				}
			}
		}

		/// <summary>
		/// The members' new values are read first; when one is bad and the set rejects all on a
		/// bad one, nothing changes. The set may refuse the new values (validate), then the old
		/// ones come back.
		/// </summary>
		private void changeSet(ConfigurationPropertySet set, IndexedProperties newProps)
		{
			ListGlue changed = new ArrayListGlue();
			ListGlue newValues = new ArrayListGlue();
			bool rejected = false;
			IteratorGlue it = set.iterator();
			while (it.hasNext())
			{
				ConfigurationProperty property = (ConfigurationProperty) it.next();
				object value;
				if (readChange(property, newProps, out value))
				{
					changed.add(property);
					newValues.add(value);
				}
				else if (readFailed(property, newProps))
				{
					rejected = true;
				}
			}
			if (changed.isEmpty())
			{
				return;
			}
			if (rejected && set.rejectValidPropertyChangesWhenSetRejected())
			{
				report(true, "Hot_Property_Prop_Failed_Reject_Others", ((ConfigurationProperty) changed.getValue(0)).getName());
				return;
			}
			object[] oldValues = new object[changed.size()];
			for (int i = 0; i < changed.size(); i++)
			{
				ConfigurationProperty property = (ConfigurationProperty) changed.getValue(i);
				oldValues[i] = property.getValue();
				property.setCurrentValue(newValues.getValue(i));
			}
			if (!set.validate())
			{
				for (int i = 0; i < changed.size(); i++)
				{
					((ConfigurationProperty) changed.getValue(i)).setCurrentValue(oldValues[i]);
				}
				report(true, "Hot_Property_Set_Validate_Failed_No_Detail_Message", ((ConfigurationProperty) changed.getValue(0)).getName());
				return;
			}
			for (int i = 0; i < changed.size(); i++)
			{
				apply((ConfigurationProperty) changed.getValue(i), newValues.getValue(i));
			}
			set.set_Renamed();
		}

		/// <returns>true with the new value when the property's value changed and may be taken</returns>
		private bool readChange(ConfigurationProperty property, IndexedProperties properties, out object value)
		{
			if (!readValue(property, properties, out value))
			{
				return false;
			}
			if (equal(value, property.getValue()))
			{
				return false;
			}
			if (!property.isHot())
			{
				report(true, "Not_Hot_Property_Change_Attempt_Message", property.getName());
				return false;
			}
			return true;
		}

		private bool readFailed(ConfigurationProperty property, IndexedProperties properties)
		{
			object value;
			return !readValue(property, properties, out value, false);
		}

		private bool readValue(ConfigurationProperty property, IndexedProperties properties, out object value)
		{
			return readValue(property, properties, out value, true);
		}

		/// <summary>
		/// Reads the value of the property: its converted text, or its default when the key is
		/// absent. A value that can't be converted, is null where null is invalid or fails
		/// validation is reported (when asked) and gives false.
		/// </summary>
		private bool readValue(ConfigurationProperty property, IndexedProperties properties, out object value, bool reportProblems)
		{
			value = null;
			string text = properties == null ? null : properties.getProperty(property.getName());
			try
			{
				value = text == null ? property.getDefaultValue() : property.convertText(text);
			}
			catch (Exception e)
			{
				if (reportProblems)
				{
					report(true, "Hot_Property_Invalid_Message", property.getName(), text);
				}
				return false;
			}
			if (value == null && !property.isNullValid())
			{
				if (reportProblems)
				{
					report(true, "Hot_Property_Null_Is_Invalid", property.getName());
				}
				return false;
			}
			try
			{
				if (!property.validate(value))
				{
					if (reportProblems)
					{
						report(true, "Hot_Property_Invalid_Message", property.getName(), text);
					}
					return false;
				}
			}
			catch (Exception e)
			{
				if (reportProblems)
				{
					report(true, "Hot_Property_Invalid_Message", property.getName(), text);
				}
				return false;
			}
			return true;
		}

		private void apply(ConfigurationProperty property, object value)
		{
			property.setCurrentValue(value);
			try
			{
				property.set_Renamed(value);
				report(false, "Hot_Property_Set_Message", property.getName(), property.toString(value));
			}
			catch (Exception e)
			{
				report(true, "Hot_Property_Invalid_Message", property.getName(), property.toString(value));
			}
		}

		private static bool equal(object a, object b)
		{
			return a == null ? b == null : a.Equals(b);
		}

		private void report(bool isWarning, string key, params string[] parameters)
		{
			if (fFeedback == null)
			{
				return;
			}
			string message = fLocalizer == null ? key + " " + string.Join(" ", parameters) : fLocalizer.IStringLocalizer_getFormattedLocalizedString(key, parameters);
			if (isWarning)
			{
				fFeedback.warn(message);
			}
			else if (fFeedback.isVerboseEnabled())
			{
				fFeedback.verbose(message);
			}
		}
	}
}
