using System;
using java = com.melsabex.dotnetglue.java;

namespace com.melsabex.rave.spec
{
	using Externalizable = com.melsabex.dotnetglue.java.io.ExternalizableGlue;
	using ObjectInput = com.melsabex.dotnetglue.java.io.ObjectInputGlue;
	using ObjectOutput = com.melsabex.dotnetglue.java.io.ObjectOutputGlue;
	using HashCodeUtils = com.melsabex.rave.utils.HashCodeUtils;

    /// <summary>
    /// Value equality lets previously recorded metadata be compared with new metadata by content,
    /// not by reference.
    /// </summary>
    public class DateContentMetadataItem : IContentMetadataItem, Externalizable
	{
		
		/*
		* The reason why we need hashCode and equals is that dependency
		* checking code may have to compare what was deployed previously
		* and what has been deployed now. For example, if dependency files
		* are deployed before the other types of files, and metadata of
		* those files were recorded during the deployment. Then at redeployment
		* time, we have to look at the meta data and diff it against the
		* meta data to be redeployed.
		*
		* However, if we don't do this, we are actually comparing with
		* reference instead of value.
		*
		*/
		
		// For Externalizable support
		private const long serialVersionUID = 1L;
		
		//the name of this meta data item
		private System.String name;
		
		/// <summary>the value of the meta data </summary>
		private System.DateTime value_Renamed;
		
		public DateContentMetadataItem()
		{
		}
		
		/// <summary>
		/// The DateTime is passed by ref only to receive it; the value is copied into the field.
		/// </summary>
		public DateContentMetadataItem(System.String name, ref System.DateTime value_Renamed)
		{
			this.name = name;
			this.value_Renamed = value_Renamed;
		}
		
		// From java.io.Externalizable
		public virtual void  writeExternal(ObjectOutput oo)
		{
			oo.writeUTF(this.name);
			// The date is written as an object, not as UTF text, so readExternal must read it back
			// with readObject and cast it to DateTime.
			oo.writeObject(this.value_Renamed);
		}
		
		// From java.io.Externalizable
		public virtual void  readExternal(ObjectInput oi)
		{
			this.name = oi.readUTF();
			this.value_Renamed = (System.DateTime) oi.readObject();
		}
		
		public virtual System.String getItemName()
		{
			return this.name;
		}
		
		public virtual System.Object getItemValue()
		{
			return this.value_Renamed;
		}
		
		public override bool Equals(System.Object other)
		{
			if (this == other)
				return true;
			if (other is DateContentMetadataItem)
			{
				DateContentMetadataItem o = (DateContentMetadataItem) other;
				// Both the name and the date must match; name must be non-null.
				if (this.name.Equals(o.name) && this.value_Renamed.Equals(o.value_Renamed))
					return true;
			}
			return false;
		}
		
		public override int GetHashCode()
		{
			// Combines the same two fields that Equals compares.
			return HashCodeUtils.accumulateHashCode(this.name.GetHashCode(), this.value_Renamed);
		}
	}
}
