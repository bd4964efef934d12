namespace com.melsabex.util.io
{
	using System.IO;

	/// <summary>
	/// Reads a byte array as a stream, without locking.
	/// </summary>
	public class NonSyncByteArrayInputStream : MemoryStream
	{
		public NonSyncByteArrayInputStream(sbyte[] bytes) : base((byte[]) (System.Array) bytes, false)
		{
		}
	}
}
