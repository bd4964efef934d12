using System;
using java = com.melsabex.dotnetglue.java;
using com.melsabex.util.persistence.perst;

namespace com.melsabex.rave.spec
{
	using Externalizable = com.melsabex.dotnetglue.java.io.ExternalizableGlue;
	using ObjectInput = com.melsabex.dotnetglue.java.io.ObjectInputGlue;
	using ObjectOutput = com.melsabex.dotnetglue.java.io.ObjectOutputGlue;

    /// <summary>
    /// Holds a single string as a content value. It is compared and hashed by that string and
    /// serialized as one UTF string.
    /// </summary>
    public class PropertyValue : IContentValue, IAutoPersist, Externalizable
	{
		// For Externalizable support
		private const long serialVersionUID = 1L;
		
		private System.String fValue;
		
		/// <summary>This is called by the externalization software. </summary>
		public PropertyValue()
		{
		}
		
		public PropertyValue(System.String value_Renamed)
		{
			fValue = value_Renamed;
		}
		
		// From java.io.Externalizable
		public virtual void  writeExternal(ObjectOutput oo)
		{
			oo.writeUTF(fValue);
		}
		
		// From java.io.Externalizable
		public virtual void  readExternal(ObjectInput oi)
		{
			fValue = oi.readUTF();
		}
		
		public virtual System.String getStringValue()
		{
			return fValue;
		}
		
		public override bool Equals(System.Object other)
		{
			if (other is PropertyValue)
			{
				PropertyValue value_Renamed = (PropertyValue) other;
				// Equality is by string content only. This instance's string must be non-null,
				// because Equals is called on it.
				return fValue.Equals(value_Renamed.fValue);
			}
			else
			{
				return false;
			}
		}
		
		public override int GetHashCode()
		{
			// A null string hashes to 0; otherwise the string's own hash is used, so equal strings
			// give equal hashes.
			return fValue == null ? 0 : fValue.GetHashCode();
		}
	}
}
