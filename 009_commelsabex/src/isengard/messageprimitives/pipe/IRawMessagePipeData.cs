namespace com.melsabex.isengard.messageprimitives.pipe
{
	/// <summary>
	/// Marker of a pipe endpoint that receives the raw call messages instead of invoking an
	/// interface.
	/// </summary>
	public interface IRawMessagePipeData
	{
	}
}
