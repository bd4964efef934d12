namespace com.melsabex.introscope.agent.bizdef.adt {
	using System;
	using com.melsabex.dotnetglue.java.util;
	using com.melsabex.dotnetglue.java.util.regex;
	using com.melsabex.introscope.agent.bizdef.constants;
	using com.melsabex.util;
	
	/// <summary>
	/// Lowercased copies of the base map are built on first use and cached, so changes made to the
	/// base map afterwards do not show up in lookups that use those copies.
	/// </summary>
	public sealed class CaseSensitiveMap {
		private MapGlue fBaseMap;
		private MapGlue fLowercaseKeysMap;
		private MapGlue fLowercaseKeysValuesMap;
		private MapGlue fLowercaseValuesMap;

		private CaseSensitiveMap() {
			// use the static factory for creation
		}
		
		private CaseSensitiveMap(MapGlue baseMap) {
			fBaseMap = baseMap;
		}
		
		public static CaseSensitiveMap getInstance(MapGlue baseMap) {
			return new CaseSensitiveMap(baseMap);
		}
		
		public object get_Renamed(string key) {
			return fBaseMap.getValue(key);
		}

		/// <summary>
		/// Finds the values associated with given name and caseSensitiveName
		/// values. The values are stored in an tempList and returned
		/// in an ordered manner.
		/// </summary>
		/// <param name="name">
		/// The name of the parameters to be returned.
		/// </param>
		/// <param name="caseSensitivity">
		/// When false, wildcard matches are case insensitive.
		/// </param>
		/// <param name="lowercaseValue">
		/// Whether or not to return values in lowercase or not.
		/// </param>
		/// <param name="patternMatcher">
		/// the Pattern (if compiled and cached by the caller) to handle
		/// PIRs.
		/// </param>
		/// <returns>
		/// An list containing the values corresponding to the name.
		/// </returns>
		public ListGlue get_Renamed(BizDefEncapsulatedPattern name,	bool caseSensitivity, bool lowercaseValue, PatternGlue patternMatcher) {
			// Case-sensitive names with case-sensitive values fall through every branch and search
			// the base map itself.
			MapGlue tempMap = fBaseMap;
			ArrayListGlue tempList = null;
			if (!caseSensitivity && lowercaseValue != false) {
				// Get lowercased version of key map only
				if (fLowercaseKeysMap == null) {
					initializeLowercaseKeyMap();
				}
				tempMap = fLowercaseKeysMap;
			} else if (!lowercaseValue && caseSensitivity != false) {
				// Get lowercased version of value map only
				if (fLowercaseValuesMap == null) {
					initializeLowercaseValuesMap();
				}
				tempMap = fLowercaseValuesMap;
			} else if (!lowercaseValue && !caseSensitivity) {
				// Get lowercased version of both key and value map
				if (fLowercaseKeysValuesMap == null) {
					initializeLowercaseKeyValuesMap();
				}
				tempMap = fLowercaseKeysValuesMap;
			}
			
			
			// Time for the pattern search
			// Test the name against each param in the url of post params
			IteratorGlue iter = tempMap.entrySet().iterator();
			while (iter.hasNext()) {
				MapEntryGlue entry = (MapEntryGlue) iter.next();
				string key = entry.getKey().ToString();
				// Only the caller's compiled patternMatcher is tested; the name argument is never
				// read here, so the matcher must already carry the case handling the caller wants.
				MatcherGlue patternMatch = patternMatcher.matcher(key);
				if (patternMatch.matches()) {
					if (tempList == null) {
						tempList = new ArrayListGlue(3);
					}
					tempList.add(entry.getValue());
				}
			}
			// Returns null, not an empty list, when no key matches.
			return tempList;
		}

		public override string ToString() {
			MelsabexStringBuilder builder = new MelsabexStringBuilder();
			IteratorGlue iter = fBaseMap.entrySet().iterator();
			bool first = true;
			builder.append("{");
			while (iter.hasNext()) {
				if (first) {
					first = false;
				} else {
					builder.append(", ");
				}
				MapEntryGlue entry = (MapEntryGlue) iter.next();
				if (entry.getKey() != null) {
					builder.append(entry.getKey() + "=");
				}
				if (entry.getValue() != null) {
					if (entry.getValue() is string) {
						builder.append((string)entry.getValue());
					} else if (entry.getValue() is string[]) {
						// Only the first element of a multi-valued entry is shown.
						builder.append(((string[])entry.getValue())[0]);
					} else {
						builder.append(entry.getValue().ToString());
					}
				}
			}
			builder.append("}");
			return builder.ToString();
		}

		
		/// <summary>
		/// Gets the value associated with the given name and caseSensitiveName
		/// values. Care must be taken to add the case-sensitivity of the
		/// value matter to the map itself. This method presumes that if
		/// the name is case sensitive, the value is also case sensitive,
		/// and that if the name is case insensitive, the value is case
		/// insensitive.
		/// </summary>
		/// <param name="name">
		/// The name of the parameters to be returned.
		/// </param>
		/// <param name="caseSensitiveName">
		/// When false, wildcard matches are case insensitive.
		/// </param>
		/// <returns>
		/// An object containing either a single value of type
		/// string value or an array of strings corresponding
		/// to the name.
		/// </returns>
		public object get_Renamed(BizDefEncapsulatedPattern name, bool caseSensitiveName) {
			// Let's see if we can do a straight look up
			if (caseSensitiveName) {
				return fBaseMap.getValue(name.getPattern());
			} else {
				// Case-insensitive search is a linear scan that returns the first match in
				// iteration order; keys that differ only in case give no defined winner.
				string loweredName = name.getLowercaseOnlyPattern();
				// Go through the entire set to find a match,
				// without caring about the case of the map
				IteratorGlue iter = fBaseMap.entrySet().iterator();
				while (iter.hasNext()) {
				  MapEntryGlue entry = (MapEntryGlue) iter.next();
					string key = entry.getKey().ToString().ToLower();
					if (key.Equals(loweredName)) {
						return entry.getValue();
					}
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// Gets the value associated with the given name and caseSensitiveName
		/// values. Cares about the case of both the name and the value.
		/// </summary>
		/// <param name="name">
		/// The name of the parameters to be returned.
		/// </param>
		/// <param name="caseSensitiveName">
		/// If true, wildcard matches must be case sensitive.
		/// </param>
		/// <param name="caseSensitiveValue">
		/// If true, value match must be case sensitive.
		/// </param>
		/// <returns>
		/// An object containing either a single value of type
		/// string value or an array of strings corresponding
		/// to the name.
		/// </returns>
		public object get_Renamed(BizDefEncapsulatedPattern name, bool caseSensitiveName, bool caseSensitiveValue) {
			MapGlue tempMap = fBaseMap;
			if (!caseSensitiveName) {
				if (caseSensitiveValue) {
					// Get lowercased version of key map only
					if (fLowercaseKeysMap == null) {
						initializeLowercaseKeyMap();
					}
					tempMap = fLowercaseKeysMap;
				} else {
					// Get lowercased version of both key and value map
					if (fLowercaseKeysValuesMap == null) {
						initializeLowercaseKeyValuesMap();
					}
					tempMap = fLowercaseKeysValuesMap;
				}
			} else if (!caseSensitiveValue) {
				// Get lowercased version of value map only
				if (fLowercaseValuesMap == null) {
					initializeLowercaseValuesMap();
				}
				tempMap = fLowercaseValuesMap;
			}
			// The lookup key is lowered exactly when the map in use has lowered keys, so key and
			// map always agree.
			string key = caseSensitiveName ?
				name.getPattern() : name.getLowercaseOnlyPattern();
			return tempMap.getValue(key);
		}

		private void initializeLowercaseValuesMap() {
			fLowercaseValuesMap = new HashMapGlue();
			IteratorGlue iter = fBaseMap.entrySet().iterator();
			while (iter.hasNext()) {
				MapEntryGlue entry = (MapEntryGlue) iter.next();
				string entryKey = (string) entry.getKey();
				object entryValue = entry.getValue();
				string entryOverlayed = null;
				if (entryValue != null) {
					if (entryValue is string[]) {
						// Multi-valued entries keep only their first value, and that value is
						// lowered, so these maps always hold strings and never arrays.
						entryOverlayed = ((string[])entryValue)[0];
						if (entryOverlayed != null) {
							entryOverlayed = entryOverlayed.ToLower();
						}
					} else if (entryValue is string) {
						entryOverlayed = ((string)entryValue).ToLower();
					}
				}
				fLowercaseValuesMap.put(entryKey, entryOverlayed);
			}
		}
		
		private void initializeLowercaseKeyValuesMap() {
			fLowercaseKeysValuesMap = new HashMapGlue();
			IteratorGlue iter = fBaseMap.entrySet().iterator();
			while (iter.hasNext()) {
				MapEntryGlue entry = (MapEntryGlue) iter.next();
				string entryKey = (string) entry.getKey();
				object entryValue = entry.getValue();
				string entryOverlayed = null;
				if (entryValue != null) {
					if (entryValue is string[]) {
						entryOverlayed = ((string[])entryValue)[0];
						if (entryOverlayed != null) {
							entryOverlayed = entryOverlayed.ToLower();
						}
					} else if (entryValue is string) {
						entryOverlayed = ((string)entryValue).ToLower();
					}
				}
				// Keys that differ only by case collapse into one entry, and the last one iterated
				// wins.
				fLowercaseKeysValuesMap.put(entryKey.ToLower(), entryOverlayed);
			}
		}
		
		private void initializeLowercaseKeyMap() {
			fLowercaseKeysMap = new HashMapGlue();
			IteratorGlue iter = fBaseMap.entrySet().iterator();
			while (iter.hasNext()) {
				MapEntryGlue entry = (MapEntryGlue) iter.next();
				string entryKey = (string) entry.getKey();
				object entryValue = entry.getValue();
				// Values are left as stored, so arrays survive here, unlike in the maps that lower
				// values.
				fLowercaseKeysMap.put(entryKey.ToLower(), entryValue);
			}
		}
	}
}
