using System;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.isengard.postoffice;
using com.melsabex.isengard.util.tree;

namespace com.melsabex.isengard.registry
{
	/// <summary>
	/// A registry entry: the addresses of the mailboxes offering what the path names, and
	/// string properties such as the service interface.
	/// </summary>
	public class RegistryEntry : DirectoryEntry, ExternalizableGlue, SerializableGlue
	{
		private const long serialVersionUID = 1L;

		private SetGlue fAddresses = new HashSetGlue();
		private MapGlue fProperties = new HashMapGlue();

		public RegistryEntry()
		{
		}

		/// <summary>One of the addresses, or null when there is none.</summary>
		public virtual Address getAddress()
		{
			IteratorGlue iter = fAddresses.iterator();
			return iter.hasNext() ? (Address) iter.next() : null;
		}

		/// <summary>Makes the address the only one of the entry.</summary>
		public virtual void setAddress(Address address)
		{
			fAddresses.clear();
			fAddresses.add(address);
		}

		public virtual void addAddress(Address address)
		{
			fAddresses.add(address);
		}

		public virtual void removeAddress(Address address)
		{
			fAddresses.remove(address);
		}

		public virtual SetGlue getAddresses()
		{
			return fAddresses;
		}

		public virtual void setProperty(String key, String value)
		{
			fProperties.put(key, value);
		}

		public virtual String getProperty(String key)
		{
			return (String) fProperties.getValue(key);
		}

		/// <summary>Adds every property of the map to the entry.</summary>
		public virtual void setProperties(MapGlue properties)
		{
			fProperties.putAll(properties);
		}

		public virtual void writeExternal(ObjectOutputGlue out_Renamed)
		{
			Object[] addresses = fAddresses.toArray();
			out_Renamed.writeInt(addresses.Length);
			for (int i = 0; i < addresses.Length; i++)
			{
				out_Renamed.writeObject(addresses[i]);
			}
			Object[] keys = fProperties.keySet().toArray();
			out_Renamed.writeInt(keys.Length);
			for (int i = 0; i < keys.Length; i++)
			{
				out_Renamed.writeUTF((String) keys[i]);
				out_Renamed.writeUTF((String) fProperties.getValue(keys[i]));
			}
		}

		public virtual void readExternal(ObjectInputGlue in_Renamed)
		{
			fAddresses.clear();
			fProperties.clear();
			int count = in_Renamed.readInt();
			for (int i = 0; i < count; i++)
			{
				fAddresses.add(in_Renamed.readObject());
			}
			count = in_Renamed.readInt();
			for (int i = 0; i < count; i++)
			{
				String key = in_Renamed.readUTF();
				fProperties.put(key, in_Renamed.readUTF());
			}
		}

		public override String ToString()
		{
			return "RegistryEntry: " + SupportClass.CollectionToString(fAddresses) + " " + SupportClass.CollectionToString(fProperties);
		}
	}
}
