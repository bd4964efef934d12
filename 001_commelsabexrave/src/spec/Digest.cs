using System;

namespace com.melsabex.rave.spec
{
	using HashCodeUtils = com.melsabex.rave.utils.HashCodeUtils;
	
	/// <summary>
	/// Wraps a non-empty digest byte array with value equality and hexadecimal output.
	/// </summary>
	public sealed class Digest : com.melsabex.dotnetglue.java.io.ExternalizableGlue
	{
		private const long serialVersionUID = 1L;
		
		private static readonly char[] kHexStringChars = new char[]{'0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F'};
		
		private sbyte[] bytes;
		
		public Digest()
		{
		}// used by Externalizable interface
		
		public Digest(sbyte[] digestBytes)
		{
			// Empty or null input is refused, so every constructed Digest has at least one byte.
			if (digestBytes == null || digestBytes.Length == 0)
				throw new System.ArgumentException("Invalid digest: " + digestBytes);
			// The array is stored as given, not copied, so the caller must not change it
			// afterwards.
			bytes = digestBytes;
		}
		
		public sbyte[] getBytes()
		{
			return this.bytes;
		}
		
		/// <summary> Overridden for value semantics.
		/// 
		/// </summary>
		/// <param name="obj">the object to compare with.
		/// </param>
		/// <returns> true, if the Object is a Digest with the same bytes. false, otherwise.
		/// 
		/// </returns>
		public  override bool Equals(System.Object obj)
		{
			if (!(obj is Digest))
				return false;
			
			Digest other = (Digest) obj;
			return SupportClass.ArraySupport.Equals(SupportClass.ToByteArray(bytes), SupportClass.ToByteArray(other.bytes));
		}
		
		/// <summary> Overridden for value semantics because equals is overridden.
		/// 
		/// </summary>
		/// <returns> the hashcode value for the digest.
		/// 
		/// </returns>
		public  override int GetHashCode()
		{
			int hashValue = 0;
			
			for (int i = 0; i < bytes.Length; i++)
			{
				// Every byte in turn feeds the hash, so digests with equal bytes always give equal
				// hash codes.
				hashValue = HashCodeUtils.accumulateHashCode(hashValue, bytes[i]);
			}
			
			return hashValue;
		}
		
		/// <summary> Overridden. 
		/// 
		/// </summary>
		/// <returns> a Hex-decimal String value representing the internal digest.
		/// 
		/// 
		/// </returns>
		public  override System.String ToString()
		{
			// Each byte gives two characters; for example bytes 0x1F and 0xA0 give "1FA0".
			System.Text.StringBuilder buf = new System.Text.StringBuilder(bytes.Length);
			for (int i = 0; i < bytes.Length; i++)
			{
				// The mask removes the sign bits of negative sbyte values, so the index always
				// stays within 0 to 15.
				int high = (bytes[i] >> 4) & 0xF;
				buf.Append(kHexStringChars[high]);
				int low = bytes[i] & 0xF;
				buf.Append(kHexStringChars[low]);
			}
			
			return buf.ToString();
		}
		
		// From java.io.Externalizable
		public  void  writeExternal(com.melsabex.dotnetglue.java.io.ObjectOutputGlue oo)
		{
			// A leading string marks this length-prefixed format; readExternal treats any string
			// as that marker.
			oo.writeObject("Digest_8.0 ");
			oo.writeInt(bytes.Length);
			oo.write(bytes);
		}
		
		public  void  readExternal(com.melsabex.dotnetglue.java.io.ObjectInputGlue oi)
		{
			System.Object obj = oi.readObject();
			if (obj is System.String)
			{
				int l = oi.readInt();
				bytes = new sbyte[l];
				oi.readFully(bytes);
			}
			else
			{
				// Streams without the marker held the byte array directly as one object.
				bytes = (sbyte[]) obj;
			}
		}
	}
}
