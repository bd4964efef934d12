using System;
using java = com.melsabex.dotnetglue.java;

namespace com.melsabex.rave.spec
{
	using Externalizable = com.melsabex.dotnetglue.java.io.ExternalizableGlue;
	using HashMap = com.melsabex.dotnetglue.java.util.HashMapGlue;
	using Map = com.melsabex.dotnetglue.java.util.MapGlue;
	using boolean = com.melsabex.dotnetglue.java.lang.BooleanGlue;
	using IAutoPersist = com.melsabex.util.persistence.perst.IAutoPersist;
	using HashCodeUtils = com.melsabex.rave.utils.HashCodeUtils;
	
    /// <summary>
    /// One shared instance per name, type and agent name is kept, either in the persistent store
    /// through FindDBObjects or in the static dataSources map, so equal data sources normally
    /// resolve to the same object.
    /// </summary>
    public class DataSourceInstance : IDataSourceInstance, IAutoPersist, Externalizable
	{
		
		/// <summary>
		/// Written after VERSION_STRING; readExternal rejects any other value found there, so
		/// changing it breaks reading of stored data.
		/// </summary>
		private const long serialVersionUID = 2L;
		
		/* The first version did not write a version marker. Instead of
		* changing the serialization format, the serialization allows us
		* to recognize a different format. The most recent version starts
		* with VERSION_STRING followed by serialVersionUID.
		*/
		private const System.String VERSION_STRING = "\nCD_VERSION&*\n";
		
		/* runtime name. short name, eg. "monitor/fs0". MUST be unique. */
		private System.String dsName;
		/* Display name. By default, it's the same as getName(), which is dsName. */
		private System.String dsDisplayName;
		/* What kind of data source. eg. "FSMonitor" */
		private System.String dsType;
		/* Reference to the agent where this data source is. We use agent name
		* instead of a reference to avoid creating too many Perst objects */
		private System.String agentName;
		/* deletion detection supported? When deletion detection is unsupported,
		* user will need to clear swat indexes manually
		*/
		private bool deletionSupport_Renamed_Field;
		
		
		public DataSourceInstance()
		{
		}
		
		/// <summary>
		/// Built lazily from name, type and agent name, so it must not be built before those fields
		/// are set.
		/// </summary>
		[NonSerialized]private Key fKey = null;
		
		/// <summary>
		/// Lookup key in the persistent store; it compares the same three fields as
		/// DataSourceInstance.Equals, and the display name and deletion flag are not part of it.
		/// </summary>
		private sealed class Key : IComparable
		{
			private const long serialVersionUID = 1L;
			private System.String fName;
			private System.String fType;
			private System.String fAgentName;
			
			internal Key(System.String name, System.String type, System.String agentName)
			{
				fName = name;
				fType = type;
				fAgentName = agentName;
			}
			
			public override bool Equals(Object other)
			{
				if (this == other)
					return true;
				if (other is Key)
				{
					Key key = (Key) other;
					if (fName.Equals(key.fName) && fType.Equals(key.fType) && fAgentName.Equals(key.fAgentName))
						return true;
				}
				return false;
			}
			
			public override String ToString()
			{
				return "Key for: " + fName + "/" + fType + "@" + fAgentName;
			}
			
			public override int GetHashCode()
			{
				// Must combine the same fields that Equals compares, so that equal keys always
				// give equal hash codes.
				int hash = HashCodeUtils.accumulateHashCode(fAgentName.GetHashCode(), fName);
				hash = HashCodeUtils.accumulateHashCode(hash, fType);
				return hash;
			}
			
			/// <summary>
			/// Orders by name, then type, then agent name, using ordinal comparison; the argument
			/// must be a Key or the cast throws.
			/// </summary>
			public int CompareTo(Object other)
			{
				Key otherKey = (Key) other;
				int compare = System.String.CompareOrdinal(this.fName, otherKey.fName);
				if (compare == 0)
				{
					compare = System.String.CompareOrdinal(this.fType, otherKey.fType);
					if (compare == 0)
					{
						compare = System.String.CompareOrdinal(this.fAgentName, otherKey.fAgentName);
					}
				}
				return compare;
			}
		}
		
		// From externalizization
		public virtual void  writeExternal(java.io.ObjectOutputGlue oo)
		{
			// The marker comes first so that readExternal can tell this format apart from the
			// older one, which began directly with the name.
			oo.writeUTF(VERSION_STRING);
			oo.writeLong(serialVersionUID);
			oo.writeUTF(dsName);
			// A missing display name is written as the name, because readExternal reads a non-null
			// string here.
			oo.writeUTF(dsDisplayName != null?dsDisplayName:dsName);
			oo.writeUTF(dsType);
			oo.writeUTF(agentName);
			oo.writeBoolean(deletionSupport_Renamed_Field);
		}
		
		// From externalizization
		public virtual void  readExternal(java.io.ObjectInputGlue oi)
		{
			// In the old format this first string is the name itself, so it is only known to be a
			// marker after it has been compared.
			System.String first = oi.readUTF();
			if (first.Equals(VERSION_STRING))
			{
				long version = oi.readLong();
				if (version == serialVersionUID)
				{
					dsName = System.String.Intern(oi.readUTF());
					dsDisplayName = System.String.Intern(oi.readUTF());
				}
				else
				{
					// Newer or unknown layouts are refused rather than guessed at, since the field
					// order after the version may differ.
					throw new System.TypeLoadException("Unknown serialVersionUID for DataSourceInstance: " + version);
				}
			}
			else
			{
				// Old format without a version marker: the first string is the name
				dsName = System.String.Intern(first);
				dsDisplayName = dsName;
			}
			// These fields follow in the same order in both formats.
			dsType = System.String.Intern(oi.readUTF());
			agentName = System.String.Intern(oi.readUTF());
			deletionSupport_Renamed_Field = oi.readBoolean();
		}
		
		/// <summary>
		/// Interns the strings so that the many instances which share names also share string
		/// storage; a null display name becomes the name.
		/// </summary>
		private void  intern()
		{
			dsName = System.String.Intern(dsName);
			if (dsDisplayName == null)
				dsDisplayName = dsName;
			else
				dsDisplayName = System.String.Intern(dsDisplayName);
			dsType = System.String.Intern(dsType);
			agentName = System.String.Intern(agentName);
		}
		
		/// <summary>
		/// Returns the shared instance for this key. The persistent store is checked first; when
		/// the store is not initialised the lookup returns null and the in-memory map is used
		/// instead.
		/// </summary>
		private DataSourceInstance checkForDup()
		{
			// Find a prior instance in the perst database, or map
			DataSourceInstance prior = (DataSourceInstance) FindDBObjects.getDBObject(getKey() as IComparable, typeof(IDataSourceInstance), this);
			// No need to write this back out.
			if (prior != null) {
				return prior;
			}

            // Lookup and insert happen under one lock, so two threads that race on the same key
            // still end up with one shared instance.
            lock (dataSources) 
            {
                // Find an already encountered instance in our cache
                prior = (DataSourceInstance)dataSources.getValue(this);
				if (prior == null) 
                {
                    // Only the instance that becomes shared is interned; duplicates are dropped.
                    intern()   ;
                    dataSources.put(this, this);
					prior = this;
				}
			}
			return prior;
		}
		
		/*
		Get a DI, matching up existing DI(s) if they exist to save some
		memory (we have a lot of these for inproc Sensors); if there are no
		duplicates, the caller's DI is returned as is.
		*/
		
		//Note: this will return the original object passed in if there is no duplicate
		public static DataSourceInstance get_Renamed(System.String name, System.String displayName, 
			System.String type, System.String agentName, bool deletionSupport)
		{
			// Callers must use the returned object, which may be an earlier instance whose display
			// name and deletion flag differ from the arguments.
			DataSourceInstance result = new DataSourceInstance(name, displayName, type, agentName, deletionSupport);
			return result.checkForDup();
		}
		
		
		private DataSourceInstance (System.String name, System.String displayName, 
			System.String type, System.String agentName, bool deletionSupport)
		{
			this.dsName = name;
			this.dsDisplayName = displayName;
			this.dsType = type;
			this.agentName = agentName;
			this.deletionSupport_Renamed_Field = deletionSupport;
		}
		
		// From IDataSourceInstance
		public virtual System.String getName()
		{
			return this.dsName;
		}
		
		/// <summary> Gets display name. If there is no display name, the name is returned.
		/// 
		/// </summary>
		/// <returns> display name
		/// </returns>
		public virtual System.String getDisplayName()
		{
			if (this.dsDisplayName == null)
				return this.dsName;
			else
				return this.dsDisplayName;
		}
		
		public virtual System.String getType()
		{
			return this.dsType;
		}
		
		public virtual System.String getAgentName()
		{
			return this.agentName;
		}
		
		
		public virtual bool deletionSupport()
		{
			return deletionSupport_Renamed_Field;
		}
		
		
		/// <summary>
		/// The display name and deletion flag are ignored, which matches Key and the shared lookup.
		/// </summary>
		public override bool Equals(Object other)
		{
			if (this == other)
				return true;
			if (other is DataSourceInstance)
			{
				DataSourceInstance inst = (DataSourceInstance) other;
				if (this.dsName.Equals(inst.dsName) && this.dsType.Equals(inst.dsType) && this.agentName.Equals(inst.agentName))
					return true;
			}
			return false;
		}
		
		
		public virtual Object getKey()
		{
			// Locking on the instance keeps concurrent callers from building separate Key objects.
			lock (this)
			{
				if (fKey == null)
				{
					fKey = new Key(dsName, dsType, agentName);
				}
				return fKey;
			}
		}
		
		/// <summary>
		/// Uses the same fields as Equals; all three must be non-null or this throws.
		/// </summary>
		public override int GetHashCode()
		{
			int hash = HashCodeUtils.accumulateHashCode(this.agentName.GetHashCode(), this.dsName);
			hash = HashCodeUtils.accumulateHashCode(hash, dsType);
			return hash;
		}
		
		
		public override System.String ToString()
		{
			return this.dsName + "/" + this.dsType + "@" + this.agentName;
		}

		/** HashMap of all datastance that have been encountered. This will ensure that
		 * there is only one copy of each datastance.  This cannot be used for removal
		 * from databases as some may return other datastructures because of this.
		 */
		private static readonly Map dataSources = new HashMap();

		
		/* After this object has been created and initialized it may need to be
		* replaced by another object if one with the name and type and agent name
		* is already in the database (deserialization may reinstantiate a
		* copy for us.)
		*/
		private System.Object readResolve()
		{
			// Called after deserialisation, so that a copy read from a stream is replaced by the
			// shared instance.
			return checkForDup();
		}
	}
}
