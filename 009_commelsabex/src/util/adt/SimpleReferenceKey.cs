using System;

namespace com.melsabex.util.adt
{
	
	/// <summary> A key that wraps a referent and compares by the referent's equality.
	/// 
	/// </summary>
	public class SimpleReferenceKey : IReferenceKey
	{
		private System.Object ref_Renamed;
		
		public SimpleReferenceKey(System.Object referent)
		{
			ref_Renamed = referent;
		}

        //* Accessor for the key, e.g. a string for StringWeakMAp
        public virtual System.Object get_Renamed()
        {
            return ref_Renamed;
        }
		
		/// <summary>Not a true symmetric equals since it can handle the comparison
		/// of itself to an "referent-less" key, not a IIdentityKey.The
		/// impl could be reversed, but this is a more efficient for alot
		/// of internal checks to find 
		/// </summary>
		/*<param name="o"> is a IReferenceKey
		*</param>
		*<returns> bool
		*</returns> */
		public override bool Equals(System.Object o)
		{
			// Equality is not symmetric here: it uses this referent's Equals against any
			// IReferenceKey's referent.
			if (!(o is IReferenceKey))
			{
				return false;
			}
			System.Object thatRef = ((IReferenceKey) o).get_Renamed();
			// A null referent on either side never matches, not even another null key.
			if (thatRef == null)
			{
				return false;
			}
			return (ref_Renamed != null && ref_Renamed.Equals(thatRef));
		}
		
		/// <summary> HashCode of the referent, or 0, if the reference has been cleared.
		/// 
		/// </summary>
		/// <returns> the hashcode
		/// </returns>
		public override int GetHashCode()
		{
			// A null referent hashes to 0.
			if (ref_Renamed != null)
			{
				return ref_Renamed.GetHashCode();
			}
			else
			{
				return 0;
			}
		}
	}
}
