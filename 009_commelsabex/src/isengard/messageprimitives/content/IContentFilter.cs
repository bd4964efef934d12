namespace com.melsabex.isengard.messageprimitives.content
{
	/// <summary>
	/// Decides whether a message content is passed on to a subscriber.
	/// </summary>
	public interface IContentFilter
	{
	}
}
