using System;
using System.Collections.Generic;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.util.properties
{
    public class MultiPropertyKeyAdapter
    {
        private PropertiesGlue fProperties; // Properties to adapt the keys
        private MapGlue fUpdatedPropertyKeys = new HashtableGlue(); // Hashtable containing a list of main key names mapped

        /// <summary>
        ///    Construct a MultiPropertyKeyAdapter using the specified Properties
        ///    object as a base.  Makes a copy of the properties and will
        ///		 return the copy from {@see #getAdaptedProperties()}. This
        ///		 ensures the original properties are left untouched.
        /// </summary>
        public MultiPropertyKeyAdapter(PropertiesGlue propertiesToAdapt)
        {
            PropertiesGlue propertyCopy = new PropertiesGlue();
            // Copying while holding the source's lock keeps other code that locks it from changing
            // it partway through the copy.
            lock (propertiesToAdapt)
            {
                propertyCopy.putAll(propertiesToAdapt);
            }
            // Only this private copy is read later, never the object passed in.
            fProperties = propertyCopy;
        }

        /// <summary>
        /// Answers the question of whether passed in property key exists in the internal properties object
        ///
        /// <param name="key">- the string key name to test</param>
        /// <returns>boolean - true if the key is contained by the properties</returns>
        /// </summary>
        public Boolean propertyExists(String key)
        {
            // A null key is reported as absent instead of being passed on to the settings lookup.
            if (key == null) {
                return false;
            }
            return fProperties.containsKey(key);
        }

        /// <summary>
        ///		 Creates $mappedkey$ if it does not exist and maps the $mainKey$ to it.
        ///		 Adds the $mainKey$ to the $mappedkey$s internal property key list.
        ///		 When the $mainKey$ value is needed, the {@see #getValueAsPrecedence(List, Properties)}
        ///		 will be used to resolve its value.
        ///
        ///    <param name="mappedkey">- the property key to map, might be a precedence driven List or a String</param>
        ///    <param name="mainKey">- the main key name that will be mapped to $mappedkey$
        ///               this key name is ultimately used to get its proper value returned</param>
        /// </summary>
        public void setKeyMapping(Object mappedkey, String mainKey)
        {
            // Must be a real key and property key mapping
            if (mainKey == null || mappedkey == null) {
                throw new NullReferenceException("Key(s) can't be null");
            }

            // Create mapping list if it doesn't exist
            if (!fUpdatedPropertyKeys.containsKey(mainKey)) {
                // The list keeps the order of setKeyMapping calls, and that order is the lookup
                // precedence, first added being tried first.
                List<Object> mappedKeys = new List<Object>();
                if (!mappedKeys.Contains(mappedkey)) {
                    mappedKeys.Add(mappedkey);
                    fUpdatedPropertyKeys.put(mainKey, mappedKeys);
                }
            }
            else {
                List<Object> mappedKeys = (List<Object>)fUpdatedPropertyKeys.getValue(mainKey);
                // Adding the same alternative again is not checked for here, so it can appear
                // twice in the list.
                mappedKeys.Add(mappedkey);
            }
        }

        /// <summary>
        ///    Return a copy of the properties updated with all the property keys
        ///    that were mapped with $setKeyMapping$
        /// </summary>
        public PropertiesGlue getAdaptedProperties()
        {
            // A fresh copy is returned each time, so callers may change it without touching the
            // private settings.
            PropertiesGlue updatedPropertyKeys = new PropertiesGlue();
            updatedPropertyKeys.putAll(fProperties);
            updatePropertyKeys(updatedPropertyKeys);
            return updatedPropertyKeys;
        }

        /// <summary>
        ///    Get the property value associated with $mainKey$. The order/precendence
		/// 	 of how the property is to be resolved is determined by the List that
		/// 	 $mainKey$ is mapped to with $setKeyMapping(...)$. Precedence is determined by the order of
		/// 	 element, with first occurring element having the highest precedence.
		///
        /// <returns>String - the value of the property</returns>
        /// </summary>
        public String getMappedPropertyValue(String mainKey)
        {
            if (mainKey == null) {
                throw new NullReferenceException("Key can't be null");
            }
            // The main name must have been mapped with setKeyMapping first.
            List<Object> keysInPrecendenceOrder = (List<Object>)this.fUpdatedPropertyKeys.getValue(mainKey);
            // A copy is searched, so the alternatives found stay in the private settings.
            String value = getValueAsPerPrecedence(keysInPrecendenceOrder, (PropertiesGlue) fProperties.Clone());
            return value;
        }

        /// <summary>
        ///    Get the system property value associated with $key$.
        ///
        /// <returns>String - the value of the system property</returns>
        /// </summary>
        private String getSystemPropertyValue(String key)
        {
            if (key == null) {
                return null;
            }
            return SystemGlue.getProperty(key);
        }

		private void updatePropertyKeys(PropertiesGlue properties)
		{

			// Rename properties keys for list of mappings
            IteratorGlue mappingIter = fUpdatedPropertyKeys.entrySet().iterator();
			while (mappingIter.hasNext()) {
                MapEntryGlue entry = (MapEntryGlue) mappingIter.next();
                String mainKey = (String) entry.getKey(); // aka prefferd property key value
                List<Object> mappedKeys = (List<Object>) entry.getValue();

                // Lookups and removals go to the fresh copy being filled, so fProperties keeps
                // every alternative for later calls.
                String value = getValueAsPerPrecedence(mappedKeys, properties);
                // A main name with no value anywhere is left unset, so any value already stored
                // under that name stays.
                if (value != null)
                    properties.put(mainKey, value);
            }
		}

		/// <summary>
        ///     Get the property value given the List of property key names to look for.
        ///     The element are look for in order and the property is checked for in two places:
        ///
        ///     1) In the system properties
        ///     2) In the Passed in properties parameter.
        ///
        ///  <returns>String - the value of the property</returns>
        /// </summary>
        private String getValueAsPerPrecedence(List<Object> keysInPrecendenceOrder, PropertiesGlue properties)
        {
            // Find system property first
            String value = null;
            for (int i = 0; i < keysInPrecendenceOrder.Count; i++) {
            	Object objKey = keysInPrecendenceOrder[i];
                // A derived entry is looked up process-wide by its property name here, but in the
                // second pass it supplies its own value.
                if(objKey is IDerivedProperty)
                {
                	IDerivedProperty derivedProperty = (IDerivedProperty)objKey;
                	value = getSystemPropertyValue(derivedProperty.getPropertyName());
                }
                else
                {
	                String key = (String) objKey; // Is a string based property key
                	value = getSystemPropertyValue(key);
                  	if (value != null && value.Length > 0)
						properties.remove(key);
                }
                // An empty process-wide value does not count as set, so the next alternative is
                // tried.
                if (value != null && value.Length > 0)
                    break;
            }

            // Didn't find system property, hence not breaking out of the loop, keep checking in the properies object through the list of keys
            if (value == null || value.Length == 0) {
                for (int index = 0; index < keysInPrecendenceOrder.Count; index++) {
                    Object objKey = keysInPrecendenceOrder[index];
                    if(objKey is IDerivedProperty)
	                {
	                	IDerivedProperty derivedProperty = (IDerivedProperty)objKey;
	                	value = derivedProperty.getValue();
	                }
	                else
					{
	                    String key = (String) objKey; // Is a string based property key
						// Removing each alternative found here means the main name replaces it, so
						// getAdaptedProperties returns only the main name; the private settings are
						// never passed here, so later lookups still see that alternative.
						value = (String) properties.remove(key);
					}
                    if (value != null && value.Length > 0)
                        break;
                }
            }
            return value;
        }

    }
}
