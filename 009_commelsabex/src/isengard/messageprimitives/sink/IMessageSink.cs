namespace com.melsabex.isengard.messageprimitives.sink
{
	/// <summary>
	/// Marker of an interface whose calls are published one way into a message sink.
	/// </summary>
	public interface IMessageSink
	{
	}
}
