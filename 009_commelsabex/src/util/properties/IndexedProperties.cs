using System;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.feedback;
using com.melsabex.util.text;

namespace com.melsabex.util.properties
{
	/// <summary>
	/// Properties (Java .properties syntax, read by the inherited load) with typed readers.
	/// The get readers throw on a malformed value; the safeGet readers report it through a
	/// feedback channel and give the default instead. Indexed properties are the keys
	/// <code>prefix.0</code>, <code>prefix.1</code>, ... of a list.
	/// </summary>
	public class IndexedProperties : PropertiesGlue
	{
		private const char kIndexSeparator = '.';

		public IndexedProperties() : base()
		{
		}

		/// <summary>Properties backed by defaults, which are looked up when a key is absent.</summary>
		public IndexedProperties(PropertiesGlue defaults) : base(defaults)
		{
		}

		/// <summary>Properties holding a copy of every entry of the map.</summary>
		public IndexedProperties(MapGlue entries) : base()
		{
			putAll(entries);
		}

		/// <returns>a new IndexedProperties holding every property of the given ones, defaults included</returns>
		public static IndexedProperties newInstance(PropertiesGlue properties)
		{
			IndexedProperties copy = new IndexedProperties();
			EnumerationGlue names = properties.propertyNames();
			while (names.hasMoreElements())
			{
				string name = (string) names.nextElement();
				copy.setProperty(name, properties.getProperty(name));
			}
			return copy;
		}

		/// <returns>the value with surrounding white space removed, or null when absent</returns>
		public virtual string getTrimmedProperty(string key)
		{
			string value = getProperty(key);
			return value == null ? null : value.Trim();
		}

		/// <returns>the trimmed value, or the default when absent</returns>
		public virtual string getTrimmedProperty(string key, string defaultValue)
		{
			string value = getTrimmedProperty(key);
			return value == null ? defaultValue : value;
		}

		/// <returns>the value of <code>key.name</code>, or of <code>key</code> when the named one is absent</returns>
		public virtual string getNamedProperty(string key, string name)
		{
			string value = null;
			if (name != null)
			{
				// a prefix that ends with the separator ("client.socketfactory.") takes the name directly
				value = getProperty(key[key.Length - 1] == kIndexSeparator ? key + name : key + kIndexSeparator + name);
			}
			return value == null ? getProperty(key) : value;
		}

		/// <summary>A password is taken as written: it is not trimmed.</summary>
		public virtual string getPasswordProperty(string key)
		{
			return getProperty(key);
		}

		/// <returns>true only when the trimmed value is "true", ignoring case</returns>
		public virtual bool getBooleanProperty(string key)
		{
			return getBooleanProperty(key, false);
		}

		/// <returns>the default when absent, else true only for "true", ignoring case</returns>
		public virtual bool getBooleanProperty(string key, bool defaultValue)
		{
			string value = getTrimmedProperty(key);
			if (value == null)
			{
				return defaultValue;
			}
			return StringGlue.equalsIgnoreCase(value, "true");
		}

		/// <exception cref="FormatException">when the value is not an integer</exception>
		public virtual int getIntProperty(string key, int defaultValue)
		{
			string value = getTrimmedProperty(key);
			return value == null || value.Length == 0 ? defaultValue : IntegerGlue.parseInt(value);
		}

		/// <exception cref="FormatException">when the value is absent or not an integer</exception>
		public virtual long getLongProperty(string key)
		{
			return LongGlue.parseLong(getTrimmedProperty(key));
		}

		/// <exception cref="FormatException">when the value is not an integer</exception>
		public virtual long getLongProperty(string key, long defaultValue)
		{
			string value = getTrimmedProperty(key);
			return value == null || value.Length == 0 ? defaultValue : LongGlue.parseLong(value);
		}

		/// <summary>Like safeGetBooleanProperty with a default of false.</summary>
		public virtual bool safeGetBooleanProperty(string key, IModuleFeedbackChannel feedback, IStringLocalizer localizer)
		{
			return safeGetBooleanProperty(key, false, feedback, localizer);
		}

		/// <summary>
		/// Reads "true" or "false", ignoring case and surrounding space. Any other value is
		/// reported as a warning and gives the default.
		/// </summary>
		public virtual bool safeGetBooleanProperty(string key, bool defaultValue, IModuleFeedbackChannel feedback, IStringLocalizer localizer)
		{
			string value = getTrimmedProperty(key);
			if (value == null || value.Length == 0)
			{
				return defaultValue;
			}
			if (StringGlue.equalsIgnoreCase(value, "true"))
			{
				return true;
			}
			if (StringGlue.equalsIgnoreCase(value, "false"))
			{
				return false;
			}
			warn(feedback, localizer, "Indexed_Properties_Boolean_Wasnt_Key", key, value, BooleanGlue.valueOf(defaultValue).ToString());
			return defaultValue;
		}

		/// <summary>Reads an integer; a malformed value is reported and gives the default.</summary>
		public virtual int safeGetIntProperty(string key, int defaultValue, IModuleFeedbackChannel feedback, IStringLocalizer localizer)
		{
			return safeGetIntProperty(key, defaultValue, int.MinValue, "Indexed_Properties_Integer_Wasnt_Key", feedback, localizer);
		}

		/// <summary>Reads an integer above zero; any other value is reported and gives the default.</summary>
		public virtual int safeGetPositiveIntProperty(string key, int defaultValue, IModuleFeedbackChannel feedback, IStringLocalizer localizer)
		{
			return safeGetIntProperty(key, defaultValue, 1, "Indexed_Properties_Positive_Integer_Wasnt_Key", feedback, localizer);
		}

		/// <summary>Reads an integer of zero or more; any other value is reported and gives the default.</summary>
		public virtual int safeGetNonNegativeIntProperty(string key, int defaultValue, IModuleFeedbackChannel feedback, IStringLocalizer localizer)
		{
			return safeGetIntProperty(key, defaultValue, 0, "Indexed_Properties_Non_Negative_Integer_Wasnt_Key", feedback, localizer);
		}

		private int safeGetIntProperty(string key, int defaultValue, int minimum, string messageKey, IModuleFeedbackChannel feedback, IStringLocalizer localizer)
		{
			string value = getTrimmedProperty(key);
			if (value == null || value.Length == 0)
			{
				return defaultValue;
			}
			int result;
			if (int.TryParse(value, System.Globalization.NumberStyles.AllowLeadingSign, System.Globalization.CultureInfo.InvariantCulture, out result) && result >= minimum)
			{
				return result;
			}
			warn(feedback, localizer, messageKey, key, value, IntegerGlue.toString(defaultValue));
			return defaultValue;
		}

		/// <summary>Like safeGetSeparatedProperty with no default: absent gives an empty array.</summary>
		public virtual string[] safeGetSeparatedProperty(string key, string separator)
		{
			return safeGetSeparatedProperty(key, separator, new string[0]);
		}

		/// <returns>
		/// the value split on the separator, each piece trimmed and empty pieces dropped; the
		/// default when the key is absent
		/// </returns>
		public virtual string[] safeGetSeparatedProperty(string key, string separator, string[] defaultValue)
		{
			string value = getProperty(key);
			if (value == null)
			{
				return defaultValue;
			}
			string[] pieces = value.Split(new string[] { separator }, StringSplitOptions.None);
			ArrayListGlue result = new ArrayListGlue(pieces.Length);
			for (int i = 0; i < pieces.Length; i++)
			{
				string piece = pieces[i].Trim();
				if (piece.Length > 0)
				{
					result.add(piece);
				}
			}
			return toStringArray(result);
		}

		/// <returns>
		/// every key that is the prefix itself or starts with <code>prefix.</code>, sorted
		/// </returns>
		public virtual string[] getIndexedKeys(string prefix)
		{
			ArrayListGlue keys = new ArrayListGlue();
			EnumerationGlue names = propertyNames();
			while (names.hasMoreElements())
			{
				string name = (string) names.nextElement();
				if (name.Equals(prefix) || (name.StartsWith(prefix) && name.Length > prefix.Length && name[prefix.Length] == kIndexSeparator))
				{
					keys.add(name);
				}
			}
			string[] result = toStringArray(keys);
			Array.Sort(result, StringComparer.Ordinal);
			return result;
		}

		/// <summary>
		/// The list held in <code>prefix.0</code>, <code>prefix.1</code>, ...: every index that
		/// is a number counts, in the order of the numbers; values are trimmed and empty ones are
		/// left out, so the list has no gaps.
		/// </summary>
		public virtual string[] getAndCondenseAllTrimmedIndexedProperties(string prefix)
		{
			int[] indices = getIndices(prefix);
			ArrayListGlue values = new ArrayListGlue(indices.Length);
			for (int i = 0; i < indices.Length; i++)
			{
				string value = getTrimmedProperty(prefix + kIndexSeparator + indices[i]);
				if (value != null && value.Length > 0)
				{
					values.add(value);
				}
			}
			return toStringArray(values);
		}

		/// <summary>Appends the value to the indexed list of the prefix, after its highest index.</summary>
		public virtual void addIndexedProperty(string prefix, string value)
		{
			int[] indices = getIndices(prefix);
			int next = indices.Length == 0 ? 0 : indices[indices.Length - 1] + 1;
			setProperty(prefix + kIndexSeparator + next, value);
		}

		/// <summary>
		/// Replaces the indexed list of the prefix by the values, stored at <code>prefix.0</code>,
		/// <code>prefix.1</code>, ... in their order.
		/// </summary>
		public virtual void putIndexedProperties(string prefix, string[] values)
		{
			int[] indices = getIndices(prefix);
			for (int i = 0; i < indices.Length; i++)
			{
				remove(prefix + kIndexSeparator + indices[i]);
			}
			for (int i = 0; i < values.Length; i++)
			{
				setProperty(prefix + kIndexSeparator + i, values[i]);
			}
		}

		/// <returns>the indexed list of the prefix, in index order; empty (never null) when there is none</returns>
		public virtual string[] getIndexedProperties(string prefix)
		{
			return getAndCondenseAllTrimmedIndexedProperties(prefix);
		}

		private int[] getIndices(string prefix)
		{
			string start = prefix + kIndexSeparator;
			System.Collections.Generic.List<int> indices = new System.Collections.Generic.List<int>();
			EnumerationGlue names = propertyNames();
			while (names.hasMoreElements())
			{
				string name = (string) names.nextElement();
				int index;
				if (name.StartsWith(start) && int.TryParse(name.Substring(start.Length), System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out index))
				{
					if (!indices.Contains(index))
					{
						indices.Add(index);
					}
				}
			}
			indices.Sort();
			return indices.ToArray();
		}

		private static string[] toStringArray(ListGlue list)
		{
			string[] result = new string[list.size()];
			for (int i = 0; i < result.Length; i++)
			{
				result[i] = (string) list.getValue(i);
			}
			return result;
		}

		private static void warn(IModuleFeedbackChannel feedback, IStringLocalizer localizer, string messageKey, string key, string value, string defaultValue)
		{
			if (feedback == null)
			{
				return;
			}
			string message;
			if (localizer != null)
			{
				message = localizer.IStringLocalizer_getFormattedLocalizedString(messageKey, new string[] { key, value, defaultValue });
			}
			else
			{
				message = messageKey + ": " + key + "=" + value + " (" + defaultValue + ")";
			}
			feedback.warn(message);
		}
	}
}
