namespace com.melsabex.dotnetglue.java.io
{
	/// <summary>
	/// Marker interface mirroring java.io.Serializable: a class that may be written to a stream.
	/// </summary>
	public interface SerializableGlue
	{
	}
}
