namespace com.melsabex.isengard.messageprimitives
{
	using System;
	
	/// This is a helper class for all other Versioned Interface helper classes.
	/// It defines a field which will be used very often in these classes.
	public struct IVersionedInterface_Fields
	{
		/// The name of the version field.
		/// 
		/// Every interface from the message service module must provide this.
		/// The interface with the default version has to define it. Versions
		/// which are greater than the default version must *not* provide a
		/// field with this name!!!
		/// 
		/// @value "kInterfaceVersion"
		public static readonly System.String kVersionNameField = "kInterfaceVersion";
	}
}
