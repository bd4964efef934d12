using System;
namespace com.melsabex.rave.spec
{
	/// <summary>
	/// Shared constant strings for the Rave runtime.
	/// </summary>
	public class RaveGlobalConstants
	{
		
		/// <summary>Identifier of the custom class loader used for the Rave runtime classes. </summary>
		public const System.String RAVE_CLASSLOADER_ID = "com.melsabex.rave.RaveClassloader";
	}
}
