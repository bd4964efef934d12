/*
 * Records how one named date-valued metadata item changed, keeping its earlier and later DateTime.
 * The name is written as a UTF string and each date as a boxed object. readExternal reads them
 * back in the same order and unboxes each date with a cast.
 */
using System;
namespace com.melsabex.rave.spec
{
	using Externalizable = com.melsabex.dotnetglue.java.io.ExternalizableGlue;
	using ObjectInput = com.melsabex.dotnetglue.java.io.ObjectInputGlue;
	using ObjectOutput = com.melsabex.dotnetglue.java.io.ObjectOutputGlue;
	
	public class DateContentMetadataItemChange : IContentMetadataItemChange, Externalizable
	{
		// This is for Externalizable support
		private const long serialVersionUID = 1L;
		
		private System.String itemName;
		internal System.DateTime previousValue;
		internal System.DateTime laterValue;
		
		public DateContentMetadataItemChange()
		{
		}
		
		/// <summary>
		/// DateTime is a value type, so the ref arguments are copied into the fields, and later
		/// changes to the caller's variables do not reach this object.
		/// </summary>
		public DateContentMetadataItemChange(System.String itemName, ref System.DateTime previousValue, ref System.DateTime laterValue)
		{
			this.itemName = itemName;
			this.previousValue = previousValue;
			this.laterValue = laterValue;
		}
		
		// From java.io.Externalizable
		public virtual void  writeExternal(ObjectOutput oo)
		{
			oo.writeUTF(this.itemName);
			oo.writeObject(this.previousValue);
			oo.writeObject(this.laterValue);
		}
		
		// From java.io.Externalizable
		public virtual void  readExternal(ObjectInput oi)
		{
			this.itemName = oi.readUTF();
			this.previousValue = (System.DateTime) oi.readObject();
			this.laterValue = (System.DateTime) oi.readObject();
		}
		
		public virtual System.String getItemName()
		{
			return itemName;
		}
		
		/// <summary>
		/// The date is returned boxed as object because the shared change interface also serves
		/// string-valued items.
		/// </summary>
		public virtual System.Object getPreviousItemValue()
		{
			return previousValue;
		}
		
		public virtual System.Object getLaterItemValue()
		{
			return laterValue;
		}
	}
}
