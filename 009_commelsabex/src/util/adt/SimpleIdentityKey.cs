using com.melsabex.dotnetglue.java.lang;
using System;

namespace com.melsabex.util.adt
{
	
	/// <summary> A key that wraps a referent and compares by object identity.
	/// 
	/// </summary>
	public class SimpleIdentityKey : IIdentityKey
	{
		private System.Object fReferent;
		
		public SimpleIdentityKey(System.Object referent)
		{
			fReferent = referent;
		}

        //* Standard accessor for the referent
        public virtual System.Object get_Renamed()
        {
            return fReferent;
        }
		
		/// <summary>We override the equality match to look directly at the identity </summary>
		/// <param name="o">object 
		/// </param>
		/// <returns> boolean
		/// </returns>
		public override bool Equals(System.Object o)
		{
			// Only other IIdentityKey instances can be equal, and only if they wrap the very same
			// referent object.
			if (o == null)
			{
				return false;
			}
			if (!(o is IIdentityKey))
			{
				return false;
			}
			var thatReferent = ((IIdentityKey) o).get_Renamed();
            return get_Renamed() == thatReferent;
		}
		
		/// <summary> The default SystemGlue.identityHashCode, which checks object identity </summary>
		/// <returns> hashcode
		/// </returns>
		public override int GetHashCode()
		{
			// The identity hash keeps GetHashCode consistent with the reference-equality Equals,
			// whatever the referent's own GetHashCode does.
			return SystemGlue.identityHashCode(fReferent);
		}
	}
}
