/*
 * Pairs a name with a string value to describe one piece of content metadata. Equals and
 * GetHashCode compare by value, so metadata recorded at different deployments can be diffed by
 * content rather than by reference. The item is serialized as two UTF strings, name then value.
 */
using System;
namespace com.melsabex.rave.spec
{
	using Externalizable = com.melsabex.dotnetglue.java.io.ExternalizableGlue;
	using ObjectInput = com.melsabex.dotnetglue.java.io.ObjectInputGlue;
	using ObjectOutput = com.melsabex.dotnetglue.java.io.ObjectOutputGlue;
	using HashCodeUtils = com.melsabex.rave.utils.HashCodeUtils;
	
	public class SimpleContentMetadataItem:IContentMetadataItem, Externalizable
	{
		// For Externalizable support
		private const long serialVersionUID = 1L;
		
		//the name of this meta data item
		private System.String name;
		
		/// <summary>the value of the meta data </summary>
		private System.String value_Renamed;
		
		public SimpleContentMetadataItem()
		{
		}
		
		public SimpleContentMetadataItem(System.String name, System.String value_Renamed)
		{
			this.name = name;
			this.value_Renamed = value_Renamed;
		}
		
		// From java.io.Externalizable
		public virtual void  writeExternal(ObjectOutput oo)
		{
			// readExternal reads the same two strings in this order, so any change to the order
			// must be made on both sides.
			oo.writeUTF(this.name);
			oo.writeUTF(this.value_Renamed);
		}
		
		// From java.io.Externalizable
		public virtual void  readExternal(ObjectInput oi)
		{
			this.name = oi.readUTF();
			this.value_Renamed = oi.readUTF();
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
			if (other is SimpleContentMetadataItem)
			{
				SimpleContentMetadataItem o = (SimpleContentMetadataItem) other;
				// Both name and value must match. This item's name and value must be non-null,
				// because Equals is called on them.
				if (this.name.Equals(o.name) && this.value_Renamed.Equals(o.value_Renamed))
					return true;
			}
			return false;
		}
		
		public override int GetHashCode()
		{
			// The name's hash seeds the accumulation and the value is folded in, so items that are
			// equal by name and value hash the same.
			return HashCodeUtils.accumulateHashCode(this.name.GetHashCode(), this.value_Renamed);
		}
	}
}
