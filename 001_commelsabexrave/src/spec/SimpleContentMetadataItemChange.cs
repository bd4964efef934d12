/*
 * Records how one named metadata item changed, keeping its earlier and later string values. It is
 * serialized as three UTF strings, name, previous and later, and readExternal reads them back in
 * that order.
 */
using System;
namespace com.melsabex.rave.spec
{
	using Externalizable = com.melsabex.dotnetglue.java.io.ExternalizableGlue;
	using ObjectInput = com.melsabex.dotnetglue.java.io.ObjectInputGlue;
	using ObjectOutput = com.melsabex.dotnetglue.java.io.ObjectOutputGlue;
	
	public class SimpleContentMetadataItemChange : IContentMetadataItemChange, Externalizable
	{
		// This is for Externalizable support
		private const long serialVersionUID = 1L;
		
		private System.String itemName;
		/// <summary>
		/// These fields are internal rather than private, so other types in the same assembly can
		/// read or set the two values directly.
		/// </summary>
		internal System.String previousValue;
		internal System.String laterValue;
		
		public SimpleContentMetadataItemChange()
		{
		}
		
		public SimpleContentMetadataItemChange(System.String itemName, System.String previousValue, System.String laterValue)
		{
			this.itemName = itemName;
			this.previousValue = previousValue;
			this.laterValue = laterValue;
		}
		
		// From java.io.Externalizable
		public virtual void  writeExternal(ObjectOutput oo)
		{
			oo.writeUTF(this.itemName);
			oo.writeUTF(this.previousValue);
			oo.writeUTF(this.laterValue);
		}
		
		// From java.io.Externalizable
		public virtual void  readExternal(ObjectInput oi)
		{
			this.itemName = oi.readUTF();
			this.previousValue = oi.readUTF();
			this.laterValue = oi.readUTF();
		}
		
		
		public virtual System.String getItemName()
		{
			return itemName;
		}
		
		/// <summary>
		/// Values come back as object to match the interface shared with the date variant, so
		/// callers cast them to string.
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
