namespace com.melsabex.util.obfuscation
{
	/// <summary> 
	/// SimpleDecryptor.
	/// 
	/// Implements the simple mask formula for decryption (inverse of SimpleEncryptor)
	/// </summary>
	public sealed class SimpleDecryptor:IStatefulByteTransformer
	{
		/// <summary>
		/// Initialize the encryption/decryption with a seed.
		/// </summary>
		/// <param name="key">The <code>int</code> seed value.</param>
		public SimpleDecryptor(int key)
		{
			fKey = key;
		}
		
		/// <summary> Implement the IStatefulByteTransformer interface.
		/// 
		/// </summary>
		/// <param name="inputByte">byte to transform (encrypt/decrypt).
		/// </param>
		/// <returns>transformed byte.
		/// </returns>
		public sbyte transform(sbyte inputByte)
		{
			// Rotates the key left by 3 bits before each byte. The uint cast makes the right shift
			// logical, so the top 3 bits wrap into the bottom. Only the low 8 bits reach the byte.
			// With key 1 the masks are 8, 64, then 0 (512 has a zero low byte).
			fKey = (int) (fKey << 3 | ((uint) fKey >> 29));
			// XOR is its own inverse, so this step matches SimpleEncryptor exactly. Decoding works
			// only with the same seed and the same byte order, because the key state carries
			// across calls.
			return (sbyte) (inputByte ^ fKey);
		}
		
		/// <summary> Implement the IByteTransformer interface.
		/// 
		/// Transforms (encrypts / decrypts) an array of bytes inline.
		/// 
		/// </summary>
		/// <param name="inputBytes">Data to transform (encrypt / decrypt).
		/// </param>
		public void  transformInPlace(sbyte[] inputBytes)
		{
			for (int i = 0; i < inputBytes.Length; i++)
			{
				inputBytes[i] = transform(inputBytes[i]);
			}
		}
		
		/// <summary> Implement the IByteTransformer interface.
		/// 
		/// Transforms (encrypts / decrypts) an array of bytes inline.
		/// 
		/// </summary>
		/// <param name="inputBytes">Data to transform (encrypt / decrypt).
		/// </param>
		/// <param name="off">offset to start transforming (encrypting/decrypting).
		/// </param>
		/// <param name="len">bytes to transform.
		/// 
		/// </param>
		public void  transformInPlace(sbyte[] inputBytes, int off, int len)
		{
			for (int i = off, iend = off + len; i < iend; i++)
			{
				// Must stay identical to transform(). A zero len leaves both the data and the key
				// unchanged.
				fKey = (int) (fKey << 3 | ((uint) fKey >> 29));
				inputBytes[i] = (sbyte) (inputBytes[i] ^ fKey);
			}
		}
		
		/// <summary> The encryption/decryption key.
		/// 
		/// </summary>
		private int fKey;
	}
}
