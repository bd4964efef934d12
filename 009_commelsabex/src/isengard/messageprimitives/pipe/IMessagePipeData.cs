namespace com.melsabex.isengard.messageprimitives.pipe
{
	/// <summary>
	/// Marker of an interface whose calls travel one way through a message pipe.
	/// </summary>
	public interface IMessagePipeData
	{
	}
}
