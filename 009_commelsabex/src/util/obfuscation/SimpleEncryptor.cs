namespace com.melsabex.util.obfuscation
{
	/// <summary> 
	/// SimpleEncryptor.
	/// 
	/// Implements the simple mask formula for encryption (inverse of SimpleDecryptor)
	/// </summary>
	public sealed class SimpleEncryptor:IStatefulByteTransformer
	{
		/// <summary>
		/// Initialize the encryption/decryption with a seed.
		/// </summary>
		/// <param name="key">The <code>int</code> seed value.</param>
		public SimpleEncryptor(int key)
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
			// Rotates the key left by 3 bits before each byte, with the uint cast making the right
			// shift logical so the top bits wrap. The key state persists across calls, so bytes
			// must later be restored in the same order from the same seed.
			fKey = (int) (fKey << 3 | ((uint) fKey >> 29));
			// XOR with the key's low 8 bits. Applying the same step again restores the byte.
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
