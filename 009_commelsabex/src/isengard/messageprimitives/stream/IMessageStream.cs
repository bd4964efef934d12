namespace com.melsabex.isengard.messageprimitives.stream
{
	/// <summary>
	/// Marker of an interface whose calls a stream publisher sends to all its subscribers.
	/// </summary>
	public interface IMessageStream
	{
	}
}
