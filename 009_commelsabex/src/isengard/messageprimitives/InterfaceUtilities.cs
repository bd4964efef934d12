using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.lang.reflect;
using System;
using System.Reflection;

namespace com.melsabex.isengard.messageprimitives
{
	
	/// <summary>Utility class containing helper methods for interface management
	/// 
	/// </summary>
	public class InterfaceUtilities
	{
		
		/// <summary>Gets the interface version.</summary>
		/// <param name="clazz">The clazz.
		/// </param>
		/// <returns> 
		/// </returns>
		public static int getInterfaceVersion(Type clazz)
		{
			try 
			{
				// DeclaredOnly: a version field that is only inherited is not seen, and the
				// default is used.
				FieldInfo f = clazz.GetField(IVersionedInterface_Fields.kVersionNameField,
					BindingFlags.DeclaredOnly | BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (f != null)
				{
					// Any failure, such as a field that is not an int, falls through to the
					// default.
					return (int) f.GetValue(clazz);
				}
			}
            catch (Exception)
            {
            }
			// Default version is 1 when the field is absent or unreadable.
			return 1;
		}
	}
}
