namespace com.melsabex.util.obfuscation
{
	/// <summary>
	/// Transforms bytes one after another; each byte's result depends on the bytes transformed
	/// before it, so both ends must transform the same bytes in the same order.
	/// </summary>
	public interface IStatefulByteTransformer
	{
		sbyte transform(sbyte inputByte);

		/// <summary>Transforms len bytes of the array from off, in place.</summary>
		void transformInPlace(sbyte[] inputBytes, int off, int len);
	}
}
