/*
 * A weak key that compares referents by value, caching their hash so it survives collection.
 */
using System;
using com.melsabex.dotnetglue.java.lang.reference;
namespace com.melsabex.util.adt
{
	
	/// <summary> A WeakReference with value based hashing/equality</summary>
	public class WeakReferenceKey:WeakReferenceGlue, IReferenceKey
	{
		private int fHash;
		
		public WeakReferenceKey(System.Object referent, ReferenceQueueGlue q):base(referent, q)
		{
			// A null referent throws here, so each key must be built around a live object.
			fHash = referent.GetHashCode();
		}
		
		public  override bool Equals(System.Object o)
		{
			if (!(o is IReferenceKey))
				return false;
			System.Object oval = ((IReferenceKey) o).get_Renamed();
			System.Object val = get_Renamed();
			
			// Two keys whose referents are both collected match only by cached hash, while one
			// collected and one live key never match.
			if (oval == null && val == null)
				return fHash == o.GetHashCode();
			
			if (oval == null || val == null)
				return false;
			
			return val.Equals(oval);
		}
		
		public  override int GetHashCode()
		{
			return fHash;
		}
		
		public  System.Object get_Renamed()
		{
			return getTarget();
		}
	}
}
