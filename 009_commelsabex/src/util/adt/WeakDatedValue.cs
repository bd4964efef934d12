using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.lang.reference;
using System;


namespace com.melsabex.util.adt
{
	
	/// <summary> A weak reference that contains a date.  This is used when we want to know the date
	/// information for an object, but do not want to keep the object alive.
	/// 
	/// </summary>
	public class WeakDatedValue:WeakReferenceGlue
	{
		internal long fDate;
		
		/// <summary> Constructor for WeakDatedValue, for System.Date objects</summary>
		/// <param name="d">the System.Date to timestamp these values with
		/// </param>
		/// <param name="referent">the value to wrap
		/// </param>
		public WeakDatedValue(ref System.DateTime d, System.Object referent):base(referent)
		{
			// The date is stored as milliseconds since the epoch, like the values from the other
			// constructors, so mixed dates can be compared.
			fDate = SystemGlue.convertToUnixTimebaseMillis(d.ToUniversalTime());
		}
		
		/// <summary> WeakDatedValue constructor specifying a long created either by System.Date.getTime() or 
		/// System.currentTimeMillis()
		/// 
		/// </summary>
		/// <param name="d">the value to timestamp with
		/// </param>
		/// <param name="referent">the value to wrap
		/// </param>
		public WeakDatedValue(long d, System.Object referent):base(referent)
		{
			// The date is stored as given, with no unit check.
			fDate = d;
		}
		
		/// <summary> Weak value wrapper for a System.Object, and uses the current time to 
		/// date this value. 
		/// </summary>
		/// <param name="referent">the value to be wrapped
		/// </param>
		public WeakDatedValue(System.Object referent):base(referent)
		{
			// The timestamp is in milliseconds and is set when the object is built. Only the
			// referent is weakly held; the date stays after the referent is collected.
			fDate = SystemGlue.currentTimeMillis();
		}
	}
}
