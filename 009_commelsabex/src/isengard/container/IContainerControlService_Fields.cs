namespace com.melsabex.isengard.container
{
	using IMessageService = com.melsabex.isengard.messageprimitives.service.IMessageService;
	using MessageServiceInfo = com.melsabex.isengard.messageprimitives.service.MessageServiceInfo;

	/// <summary>
	/// A service interface to control the state of an IsengardContainer.
	/// </summary>
	public interface IContainerControlService : IMessageService
	{
	}

	/// <summary>
	/// Interface version constant for IContainerControlService.
	/// </summary>
	public struct IContainerControlService_Fields
	{
		public static readonly int kInterfaceVersion = 1;
	}
}
