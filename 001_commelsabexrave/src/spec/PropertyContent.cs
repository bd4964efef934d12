/*
 * Wraps one named property and its string value as content tied to a data source. The object also
 * serves as its own summary. getChange compares two snapshots of the same property by building a
 * PropertyContentChange that holds both. Serialization writes the name, a version long, the value
 * and then the data source, and readExternal reads them back in exactly that order.
 */
using System;
using java = com.melsabex.dotnetglue.java;
using com.melsabex.util.persistence.perst;

namespace com.melsabex.rave.spec
{
	using HashCodeUtils = com.melsabex.rave.utils.HashCodeUtils;
	using Externalizable = com.melsabex.dotnetglue.java.io.ExternalizableGlue;
	using ObjectInputStream = com.melsabex.dotnetglue.java.io.ObjectInputStreamGlue;
	using ObjectInput = com.melsabex.dotnetglue.java.io.ObjectInputGlue;
	using ObjectOutput = com.melsabex.dotnetglue.java.io.ObjectOutputGlue;
	using Long = com.melsabex.dotnetglue.java.lang.LongGlue;
	
    public class PropertyContent : IContent, IContentSummary, IAutoPersist, Externalizable
	{
		
		// For Externalizable support
		private const long serialVersionUID = 1L;
		
		// The property name of a particular instance of this class.
		private System.String fPropertyName;
		
		// The property value of a particular instance of this class.
		private IContentValue fPropertyValue;
		
		// The DataSourceInstance to which the content is related
		private IDataSourceInstance fDataSourceInstance;
		
		/// <summary>This is called by the externalization software. </summary>
		public PropertyContent()
		{
		}
		
		/// <summary> Creates a IContent for a single Property</summary>
		public PropertyContent(IDataSourceInstance dsInstance, System.String propertyName, System.String propertyValue)
		{
			fDataSourceInstance = dsInstance;
			fPropertyName = propertyName;
			// The raw string is wrapped so that the value is compared and serialized through
			// PropertyValue's own Equals and externalization.
			fPropertyValue = new PropertyValue(propertyValue);
		}
		
		// From java.io.Externalizable
		public virtual void  writeExternal(ObjectOutput oo)
		{
			oo.writeUTF(fPropertyName);
			oo.writeLong(serialVersionUID);
			oo.writeObject(fPropertyValue);
			oo.writeObject(fDataSourceInstance);
		}
		
		// From java.io.Externalizable
		public virtual void  readExternal(ObjectInput oi)
		{
			fPropertyName = oi.readUTF();
			// The long written after the name must be 1; any other value throws TypeLoadException
			// before the value or the data source is read.
			long version = oi.readLong();
			
			System.Object obj = new java.lang.LongGlue(version);
			if (obj is java.lang.LongGlue)
			{
				long id = ((java.lang.LongGlue) obj).longValue();
				if (!(id == 1L))
				{
					throw new System.TypeLoadException("Unknown serialVersionUID for PropertyContent: " + id);
				}
				fPropertyValue = (IContentValue) oi.readObject();
			}
			else if (obj is IContentValue)
			{ 
				fPropertyValue = (IContentValue) obj;
			}
			fDataSourceInstance = (IDataSourceInstance) oi.readObject();
		}
		
		// From IContent
		public virtual long getChangeTimestamp()
		{
			// Not available
			return - 1L;
		}
		
		// From IContent
		public virtual System.String getResourceName()
		{
			return fPropertyName;
		}
		
		// From IContent
		public virtual System.String getResourceOwner()
		{
			return null;
		}
		
		// From IContent
		public virtual IContentValue getResourceValue()
		{
			return fPropertyValue;
		}
		
		/// <summary> Returns the DataSourceInstance that was used to create this content.</summary>
		public virtual IDataSourceInstance getDataSourceInstance()
		{
			return fDataSourceInstance;
		}
		
		// From IContent
		public virtual IContentChange getChange(long changeDetectionTime, IContent priorContent)
		{
			// Only another PropertyContent can be diffed, and any other type throws InvalidContent
			// naming both types. PropertyContentChange also throws InvalidContent unless both
			// contents have the same resource name.
			if (!(priorContent is PropertyContent))
				throw new InvalidContent("Not same type content! This: " + typeof(PropertyContent).FullName + "; prior content: " + priorContent.GetType().FullName);
			PropertyContent prior = (PropertyContent) priorContent;
			return new PropertyContentChange(changeDetectionTime, prior, this);
		}
		
		// From IContent
		public virtual IContentSummary getContentSummary()
		{
			// The content is its own summary, so the summary compares by the same data source,
			// name and value.
			return this;
		}
		
		public override bool Equals(System.Object other)
		{
			if (this == other)
				return true;
			if (other is PropertyContent)
			{
				PropertyContent content = (PropertyContent) other;
				if (fDataSourceInstance.Equals(content.fDataSourceInstance) && fPropertyName.Equals(content.fPropertyName) && fPropertyValue.Equals(content.fPropertyValue))
					return true;
			}
			return false;
		}
		
		public override int GetHashCode()
		{
			// The value is left out of the hash, so two snapshots of one property with different
			// values share a hash while Equals still tells them apart. Equal objects therefore
			// still hash equally.
			int hash = HashCodeUtils.accumulateHashCode(fDataSourceInstance.GetHashCode(), fPropertyName);
			return hash;
		}
		
		public virtual bool hasMetadata()
		{
			// No metadata is kept, so callers should check this before calling getMetadata, which
			// throws NotSupportedException.
			return false;
		}
		
		public virtual IContentMetadataItem[] getMetadata()
		{
			throw new System.NotSupportedException();
		}
		
		private void  readObject(ObjectInputStream in_Renamed)
		{
			in_Renamed.defaultReadObject();
		}
	}
}
