/*
 * Creates CallbackConnectors for the two notification families. A
 * TemporaryInstrumentationNotification helper is connected under
 * ITemporaryInstrumentationNotification, and a BaseDINotification helper under
 * IBaseDINotification. Each passes its close notification through to the base connector.
 */
namespace com.melsabex.introscope.spec.server.beans.dynamicinstrumentationtrace
{
	using Callback = com.melsabex.isengard.messageprimitives.callback.Callback;
	using PostOffice = com.melsabex.isengard.postoffice.PostOffice;
	using ICallbackConnectorCloseNotification = com.melsabex.isengard.messageprimitives.callback.ICallbackConnectorCloseNotification;
	using CallbackConnector = com.melsabex.isengard.messageprimitives.callback.CallbackConnector;

	public class DynamicInstrumentationNotificationConnector : CallbackConnector
	{

		public DynamicInstrumentationNotificationConnector(PostOffice po, TemporaryInstrumentationNotification helper, ICallbackConnectorCloseNotification notification) : base(po, helper, typeof(ITemporaryInstrumentationNotification), notification)
		{

		}

		/// <summary>
		/// Every BaseDINotification subclass is connected under the shared IBaseDINotification
		/// type, not its own specific interface.
		/// </summary>
		public DynamicInstrumentationNotificationConnector(PostOffice po, BaseDINotification helper, ICallbackConnectorCloseNotification notification) : base(po, helper, typeof(IBaseDINotification), notification)
		{

		}

	}
}
