/*
 * Names a logging module. Equality and hash codes depend only on the name, which is compared
 * ordinally. Each instance can carry one logger object, held weakly, so the logger may be
 * collected while the module is still alive.
 */
using System;
using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.util.feedback
{
	
	public class Module
	{
		public static readonly Module kIsengardMessaging = new Module("IsengardMessaging");
		public static readonly Module kReporting = new Module("Reporting");
		public static readonly Module kAction = new Module("Action");
		
		private System.String fModuleName;
		private System.WeakReference fLogger;
		
		/// <summary>
		/// Leaves the name null. Two unnamed modules compare equal and both hash to 0, since
		/// CompareOrdinal treats two nulls as equal.
		/// </summary>
		public Module()
		{
		}
		
		public Module(System.String module)
		{
			fModuleName = module;
		}

		override public System.String ToString()
		{
			return fModuleName;
		}
		
		public virtual System.String getName()
		{
			return fModuleName;
		}
		
		public virtual void  setName(System.String name)
		{
			fModuleName = name;
		}
		
		
		/*
		* Attach or retrieve annotated information that applies to the underlying
		* logging module.
		*/
		public System.Object GetLogger()
		{
			// Returns null when no logger was set or when the weak reference's target has been
			// collected.
			if (fLogger != null)
			{
				return fLogger.Target;
			}
			return null;
		}
		
		public  void  SetLogger(System.Object logger)
		{
			fLogger = new System.WeakReference(logger);
		}

		public override System.Boolean Equals(System.Object o)
		{
			if (this == o)
				return true;
			Module module = o as Module;
			if (module == null)
				return false;
			return String.CompareOrdinal(getName(), module.getName()) == 0;
		}
		
		/// <summary>
		/// Renaming with setName changes the hash, so a module must not be renamed while it is a
		/// key in a hashed map.
		/// </summary>
		override public int GetHashCode()
		{
			return fModuleName == null ? 0 : fModuleName.GetHashCode();
		}
	}
}
