/*
 * Wraps an ITemporaryInstrumentationNotification in a post-office Callback registered under that
 * interface. DynamicInstrumentationNotificationConnector accepts this type as the helper for its
 * temporary-instrumentation connector.
 */
namespace com.melsabex.introscope.spec.server.beans.dynamicinstrumentationtrace
{
	using ICallback = com.melsabex.isengard.messageprimitives.callback.ICallback;
	using Callback = com.melsabex.isengard.messageprimitives.callback.Callback;
	using PostOffice = com.melsabex.isengard.postoffice.PostOffice;

	public class TemporaryInstrumentationNotification : Callback
	{
		private const long serialVersionUID = -4194520052797711758L;

		public TemporaryInstrumentationNotification()
		{
		}

		public TemporaryInstrumentationNotification(PostOffice po, ITemporaryInstrumentationNotification notification) : base(po, typeof(ITemporaryInstrumentationNotification), notification)
		{
		}
	}
}
