/*
 * Merges several read-only property dictionaries into one lookup, caching a flattened copy;
 * ContextPropertiesBase is the abstract indexer base for context property stores.
 */
using System;
using System.Collections;

namespace log4net.Util
{
    public sealed partial class CompositeProperties
    {
        private PropertiesDictionary m_flattened;

        internal CompositeProperties()
        {
            m_nestedProperties = new ArrayList();
        }

        public object this[string key]
        {
            get
            {
                // Once Flatten has run, lookups use the cached dictionary; otherwise nested
                // dictionaries are searched in insertion order and the first holding the key wins,
                // with null if none does.
                if (m_flattened != null) {
                    return m_flattened[key];
                }

                foreach(ReadOnlyPropertiesDictionary nested in m_nestedProperties)
                {
                    if (nested.Contains(key))
                    {
                        return nested[key];
                    }
                }
                return null;
            }
        }

        public void Add(ReadOnlyPropertiesDictionary properties)
        {
            // Dropping the cache makes the next Flatten rebuild with the new dictionary included.
            m_flattened = null;
            m_nestedProperties.Add(properties);
        }

        public PropertiesDictionary Flatten()
        {
            if (m_flattened == null) {
                m_flattened = new PropertiesDictionary();

                int count = m_nestedProperties.Count;

                // Walking from last to first lets earlier-added dictionaries overwrite later ones,
                // matching the indexer's first-added-wins search.
                while (--count >= 0)
                {
                    foreach(DictionaryEntry entry in (ReadOnlyPropertiesDictionary)m_nestedProperties[count])
                    {
                        m_flattened[(string)entry.Key] = entry.Value;
                    }
                }
            }
            return m_flattened;
        }
    }

    public abstract class ContextPropertiesBase
    {
        protected ContextPropertiesBase()
        {
        }

        public abstract object this[string key]
        {
            get;
            set;
        }
    }
}
