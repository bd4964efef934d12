namespace com.melsabex.isengard.messageprimitives.sink
{
	/// <summary>
	/// Marker of a sink that receives the raw call messages instead of invoking an interface.
	/// </summary>
	public interface IRawMessageSink
	{
	}
}
