namespace com.melsabex.isengard.messageprimitives.service
{
	/// <summary>
	/// Marker of an interface offered as a message service: MessageService.initialize accepts
	/// only interfaces that extend it.
	/// </summary>
	public interface IMessageService
	{
	}
}
