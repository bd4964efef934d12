/*
 * A weak key that matches other identity keys by reference to the same object, hashing by the
 * referent's identity.
 */
using System;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.lang.reference;
namespace com.melsabex.util.adt
{
	
	/// <summary>
	/// A WeakReference that uses identity for equality.
	/// </summary>
	public class WeakIdentityKey:WeakReferenceGlue, IIdentityKey
	{
		/// <summary>
		/// Kept from construction so the hash stays fixed after the referent is collected.
		/// </summary>
		private int fHash;
		
		public WeakIdentityKey(System.Object referent, ReferenceQueueGlue q):base(referent, q)
		{
			fHash = SystemGlue.identityHashCode(referent);
		}
		
		public  override bool Equals(System.Object o)
		{
			if (!(o is IIdentityKey))
				return false;
			System.Object oval = ((IIdentityKey) o).get_Renamed();
			
			// With the other referent gone, only hashes can be compared, so a collected key can
			// still match its stored entry.
			if (oval == null)
				return o.GetHashCode() == fHash;
			
			return get_Renamed() == oval;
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
