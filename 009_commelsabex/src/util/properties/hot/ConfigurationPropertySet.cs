/*
 * Keeps configuration properties in a map keyed by each property's name, so a name can be looked
 * up directly or all properties can be walked through the iterator. Null properties are ignored on
 * add and remove, and a second property with a name already present is dropped. Subclasses can
 * override the validate and set_Renamed hooks, which do nothing here, and can read the flag that
 * says whether valid changes are rejected when the set is rejected.
 */
using com.melsabex.dotnetglue.java.util;
namespace com.melsabex.util.properties.hot
{
    public abstract class ConfigurationPropertySet
    {
        MapGlue configurationProperties = new HashMapGlue();
        private bool rejectValidChangesWhenSetRejected;

        /// <summary>
        /// The parameterless form turns the reject flag on.
        /// </summary>
        public ConfigurationPropertySet() : this(true)
        {
        }

        public ConfigurationPropertySet(bool rejectValidChangesWhenSetRejected)
        {
            this.rejectValidChangesWhenSetRejected = rejectValidChangesWhenSetRejected;
        }

        public void add(ConfigurationProperty cp)
        {
            if (cp == null) return;
            // The first property added under a name wins, and later adds with that name are
            // silently ignored rather than replacing it.
            if (configurationProperties.containsKey(cp.getName())) return;
            configurationProperties.put(cp.getName(), cp);
        }

        public void remove(ConfigurationProperty cp)
        {
            if (cp == null) return;
            // The map is keyed by name, so removal passes the property's name as the key.
            configurationProperties.remove( cp.getName() );
        }

        public ConfigurationProperty getConfigurationProperty(string name)
        {
            return (ConfigurationProperty)configurationProperties.getValue(name);
        }

        public IteratorGlue iterator()
        {
            return configurationProperties.values().iterator(); 
        }

        /// <summary>
        /// The base set accepts any state.
        /// </summary>
        public virtual bool validate()
        {
            return true;
        }

        public virtual void set_Renamed()
        {
        }

        public virtual bool rejectValidPropertyChangesWhenSetRejected()
        {
            return rejectValidChangesWhenSetRejected;
        }


    }
}
