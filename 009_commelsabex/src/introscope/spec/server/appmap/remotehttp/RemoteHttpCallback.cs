/*
 * Wraps a RemoteHttpCallbackHandler in a post-office Callback that is registered under the
 * RemoteHttpCallbackHandler interface type.
 */
using com.melsabex.isengard.messageprimitives.callback;
using com.melsabex.isengard.postoffice;

namespace com.melsabex.introscope.spec.server.appmap.remotehttp
{
	public class RemoteHttpCallback : Callback
	{
		public RemoteHttpCallback()
		{
		}
		public RemoteHttpCallback(PostOffice po, RemoteHttpCallbackHandler handler) : base(po, typeof(RemoteHttpCallbackHandler), handler)
		{
		}
	}
}
