using com.melsabex.dotnetglue.java.lang;
using System;


namespace com.melsabex.util.adt
{
	
	/// <summary> A wrapped value that uses a date.  This is used when we want to know the date
	/// information for an object that does not have time information built into it
	/// for example a HashMap
	/// 
	/// </summary>
	public class DatedValue
	{
		internal System.Object fObject;
		internal long fDate;
		
		/// <summary> Constructor for DatedValue, for System.Date objects</summary>
		/// <param name="d">the System.Date to timestamp these values with
		/// </param>
		/// <param name="referent">the value to wrap
		/// </param>
		public DatedValue(ref DateTime d, System.Object referent)
		{
			fObject = referent;
			// This stores milliseconds since 1970-01-01 UTC, the same unit as the other
			// constructors, so dates made by different constructors can be compared directly.
			fDate = SystemGlue.convertToUnixTimebaseMillis(d.ToUniversalTime());
		}
		
		/// <summary> DatedValue constructor specifying a long created either by System.Date.getTime() or 
		/// System.currentTimeMillis()
		/// 
		/// </summary>
		/// <param name="d">the value to timestamp with
		/// </param>
		/// <param name="referent">the value to wrap
		/// </param>
		public DatedValue(long d, System.Object referent)
		{
			fObject = referent;
			fDate = d;
		}
		
		/// <summary> DatedValue wrapper for a System.Object, and uses the current time to 
		/// date this value. 
		/// </summary>
		/// <param name="referent">the value to be wrapped
		/// </param>
		public DatedValue(System.Object referent)
		{
			fObject = referent;
			// The current time is in milliseconds, the same unit as the long constructor.
			fDate = SystemGlue.currentTimeMillis();
		}
		
		/// <summary> Standard object accessor</summary>
		/// <returns> 
		/// </returns>
		public virtual System.Object get_Renamed()
		{
			return fObject;
		}
	}
}
