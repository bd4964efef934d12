/*
 * Wraps a map of parameter names to values and answers lookups with or without case sensitivity
 * for names and values. A value may be a String, a String[] whose first element is the one that
 * counts, or another object. Case-insensitive lookups go to HashMapGlue copies with lowercased
 * keys, lowercased values, or both. Each copy is built from the base map the first time it is
 * needed and then reused, so it keeps the base contents as they were at that moment. Pattern
 * lookups scan the chosen map and collect the values whose keys match a regex; exact lookups read
 * a single key.
 */
using System;
using System.Text;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.dotnetglue.java.util.regex;
using com.melsabex.introscope.agent.bizdef.adt;

namespace com.melsabex.introscope.agent.bizdef.adt
{
	public sealed class CaseSensitiveMap
	{
		private MapGlue fBaseMap;

		/// <summary>
		/// Derived copies stay null until the first lookup that needs them.
		/// </summary>
		private MapGlue fLowercaseKeysMap;

		private MapGlue fLowercaseKeysValuesMap;

		private MapGlue fLowercaseValuesMap;

		private CaseSensitiveMap()
		{
		}

		private CaseSensitiveMap(MapGlue baseMap)
		{
			fBaseMap = baseMap;
		}

		public static CaseSensitiveMap getInstance(MapGlue baseMap)
		{
			return new CaseSensitiveMap(baseMap);
		}

		public Object get_Renamed(String key)
		{
			return fBaseMap.getValue(key);
		}

		/// <summary>
		/// The flag pair picks the map to scan. caseSensitivity false with lowercaseValue true uses
		/// lowercased keys; true with false uses lowercased values; both false uses both
		/// lowercased; both true uses the base map. Returns null rather than an empty list when no
		/// key matches.
		/// </summary>
		public ListGlue get_Renamed(BizDefEncapsulatedPattern name, bool caseSensitivity, bool lowercaseValue, PatternGlue patternMatcher)
		{
			MapGlue internalMap = fBaseMap;
			ArrayListGlue commonNames = null;
			if (!caseSensitivity && lowercaseValue)
			{
				if (fLowercaseKeysMap == null)
				{
					initializeLowercaseKeyMap();
				}
				internalMap = fLowercaseKeysMap;
			}
			else if (!lowercaseValue && caseSensitivity)
			{
				if (fLowercaseValuesMap == null)
				{
					initializeLowercaseValuesMap();
				}
				internalMap = fLowercaseValuesMap;
			}
			else if (!lowercaseValue && !caseSensitivity)
			{
				if (fLowercaseKeysValuesMap == null)
				{
					initializeLowercaseKeyValuesMap();
				}
				internalMap = fLowercaseKeysValuesMap;
			}

			// Each key's string form is tested with patternMatcher, and the values of matching
			// keys are added in the map's iteration order.
			IteratorGlue it = internalMap.entrySet().iterator();
			while (it.hasNext())
			{
				MapEntryGlue entry = (MapEntryGlue) it.next();
				String key = entry.getKey().ToString();
				MatcherGlue keyMatcher = patternMatcher.matcher(key);
				if (keyMatcher.matches())
				{
					if (commonNames == null)
					{
						commonNames = new ArrayListGlue(3);
					}
					commonNames.add(entry.getValue());
				}
			}
			return commonNames;
		}

		/// <summary>
		/// Renders entries as {key=value, key=value}. A String[] value shows only its first
		/// element, so Path mapped to ["/a", "/b"] prints as Path=/a, and a null key or null value
		/// leaves its part out.
		/// </summary>
		public override String ToString()
		{
			StringBuilder result = new StringBuilder();
			IteratorGlue it = fBaseMap.entrySet().iterator();
			bool first = true;
			result.Append("{");
			while (it.hasNext())
			{
				if (first == true)
				{
					first = false;
				}
				else
				{
					result.Append(", ");
				}
				MapEntryGlue entry = (MapEntryGlue) it.next();
				if (entry.getKey() != null)
				{
					result.Append((entry.getKey() != null ? entry.getKey().ToString() : null) + "=");
				}
				if (entry.getValue() != null)
				{
					if (entry.getValue() is String)
					{
						result.Append((String) entry.getValue());
					}
					else if (entry.getValue() is String[])
					{
						result.Append(((String[]) entry.getValue())[0]);
					}
					else
					{
						result.Append(entry.getValue()?.ToString());
					}
				}
			}
			result.Append("}");
			return result.ToString();
		}

		/// <summary>
		/// With caseSensitiveName the pattern text is looked up as an exact key. Otherwise every
		/// key is lowercased and compared with the lowercase-only pattern, and the first equal key
		/// in iteration order wins, so with keys Host and HOST either may be returned; null when
		/// none is equal.
		/// </summary>
		public Object get_Renamed(BizDefEncapsulatedPattern name, bool caseSensitiveName)
		{
			if (caseSensitiveName)
			{
				return fBaseMap.getValue(name.getPattern());
			}
			else
			{
				String lowerCasedKey = name.getLowercaseOnlyPattern();
				IteratorGlue it = fBaseMap.entrySet().iterator();
				while (it.hasNext())
				{
					MapEntryGlue entry = (MapEntryGlue) it.next();
					String keyToCheck = entry.getKey()?.ToString().ToLower();
					if (keyToCheck.Equals(lowerCasedKey))
					{
						return entry.getValue();
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Names that are not case-sensitive use the lowercased-key map, which also has lowercased
		/// values unless caseSensitiveValue is set. Case-sensitive names with case-insensitive
		/// values use the lowercased-values map; otherwise the base map is used. A single exact
		/// lookup follows, with the pattern or its lowercase form.
		/// </summary>
		public Object get_Renamed(BizDefEncapsulatedPattern name, bool caseSensitiveName, bool caseSensitiveValue)
		{
			MapGlue internalMap = fBaseMap;
			if (!caseSensitiveName)
			{
				if (caseSensitiveValue)
				{
					if (fLowercaseKeysMap == null)
					{
						initializeLowercaseKeyMap();
					}
					internalMap = fLowercaseKeysMap;
				}
				else
				{
					if (fLowercaseKeysValuesMap == null)
					{
						initializeLowercaseKeyValuesMap();
					}
					internalMap = fLowercaseKeysValuesMap;
				}
			}
			else
			{
				if (!caseSensitiveValue)
				{
					if (fLowercaseValuesMap == null)
					{
						initializeLowercaseValuesMap();
					}
					internalMap = fLowercaseValuesMap;
				}
			}
			String nameToUse = caseSensitiveName ? name.getPattern() : name.getLowercaseOnlyPattern();
			return internalMap.getValue(nameToUse);
		}

		/// <summary>
		/// Keeps keys and reduces each value to a lowercased String: the first element of a
		/// String[], or the String itself. Any other value, or a null first element, is stored as
		/// null.
		/// </summary>
		private void initializeLowercaseValuesMap()
		{
			fLowercaseValuesMap = new HashMapGlue();
			IteratorGlue it = fBaseMap.entrySet().iterator();
			while (it.hasNext())
			{
				MapEntryGlue entry = (MapEntryGlue) it.next();
				String key = (String) entry.getKey();
				Object value_Renamed = entry.getValue();
				String valueToAdd = null;
				if (value_Renamed != null)
				{
					if (value_Renamed is String[])
					{
						valueToAdd = ((String[]) value_Renamed)[0];
						if (valueToAdd != null)
						{
							valueToAdd = valueToAdd.ToLower();
						}
					}
					else if (value_Renamed is String)
					{
						valueToAdd = ((String) value_Renamed).ToLower();
					}
				}
				fLowercaseValuesMap.put(key, valueToAdd);
			}
		}

		/// <summary>
		/// Reduces values as initializeLowercaseValuesMap does and lowercases the keys too. Keys
		/// that differ only in case collapse into one entry, and the one visited later overwrites
		/// the earlier.
		/// </summary>
		private void initializeLowercaseKeyValuesMap()
		{
			fLowercaseKeysValuesMap = new HashMapGlue();
			IteratorGlue it = fBaseMap.entrySet().iterator();
			while (it.hasNext())
			{
				MapEntryGlue entry = (MapEntryGlue) it.next();
				String key = (String) entry.getKey();
				Object value_Renamed = entry.getValue();
				String valueToAdd = null;
				if (value_Renamed != null)
				{
					if (value_Renamed is String[])
					{
						valueToAdd = ((String[]) value_Renamed)[0];
						if (valueToAdd != null)
						{
							valueToAdd = valueToAdd.ToLower();
						}
					}
					else if (value_Renamed is String)
					{
						valueToAdd = ((String) value_Renamed).ToLower();
					}
				}
				fLowercaseKeysValuesMap.put(key.ToLower(), valueToAdd);
			}
		}

		/// <summary>
		/// Lowercases keys only and keeps values unchanged; Host and HOST both become host, and the
		/// last one visited wins.
		/// </summary>
		private void initializeLowercaseKeyMap()
		{
			fLowercaseKeysMap = new HashMapGlue();
			IteratorGlue it = fBaseMap.entrySet().iterator();
			while (it.hasNext())
			{
				MapEntryGlue entry = (MapEntryGlue) it.next();
				String key = (String) entry.getKey();
				Object value_Renamed = entry.getValue();
				fLowercaseKeysMap.put(key.ToLower(), value_Renamed);
			}
		}
	}
}
