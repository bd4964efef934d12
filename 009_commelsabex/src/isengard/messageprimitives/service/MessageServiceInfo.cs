/*
 * Holds a registered service's address, name and property map. writeExternal writes the address,
 * the name and the properties in that order, and the ObjectInputGlue constructor reads them back
 * in the same order, so the two must change together. Equality compares name, properties and
 * address. The hash uses the name alone, which stays consistent with Equals because equal infos
 * have equal names.
 */
using System;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.isengard.postoffice;
using com.melsabex.util.io;

namespace com.melsabex.isengard.messageprimitives.service
{
    public class MessageServiceInfo : IConstructorExternalizable
    {
		public MessageServiceInfo(Address address, System.String serviceName, MapGlue properties)
		{
			fAddress = address;
			fServiceName = serviceName;
			fProperties = properties;
		}
		public MessageServiceInfo(ObjectInputGlue in_Renamed)
		{
			fAddress = (Address) in_Renamed.readObject();
			fServiceName = in_Renamed.readUTF();
			fProperties = (MapGlue) in_Renamed.readObject();
		}
		public virtual System.String getServiceName()
		{
			return fServiceName;
		}		
		public virtual Address getServiceAddress()
		{
			return fAddress;
		}		
		public virtual System.Type getServiceClass()
		{			
			// Loads the type named by the "Interface" entry of the property map through
			// ClassGlue.forName.
			return ClassGlue.forName((System.String) fProperties.getValue("Interface"));
		}		
		public virtual MapGlue getProperties()
		{
			return fProperties;
		}		
		public virtual void writeExternal(ObjectOutputGlue out_Renamed)
		{
			out_Renamed.writeObject(fAddress);
			out_Renamed.writeUTF(fServiceName);
			out_Renamed.writeObject(fProperties);
		}		
		override public System.String ToString()
		{
			return "Service=" + fServiceName + ", " + fAddress + ", Properties=" + SupportClass.CollectionToString(fProperties);
		}		
		override public System.Boolean Equals(System.Object o)
		{
			if (this == o)
				return true;
			
			if (o is MessageServiceInfo)
			{
				MessageServiceInfo info = (MessageServiceInfo) o;
				if (fServiceName != info.fServiceName)			
					return false;				
				// Object.Equals accepts a null map on either side.
				if (!System.Object.Equals(fProperties, info.fProperties))			
					return false;				
				if (!fAddress.Equals(info.fAddress))			
					return false;	
				return true;
			}
			return false;
		}		
		override public int GetHashCode()
		{
			return fServiceName.GetHashCode();
		}

		private System.String fServiceName;
		private MapGlue fProperties;
		private Address fAddress;
    }
}
