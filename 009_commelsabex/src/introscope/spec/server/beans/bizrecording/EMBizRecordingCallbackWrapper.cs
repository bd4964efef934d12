/*
 * Wraps an IEMBizRecordingServiceCallback in a post-office Callback. The two-argument constructor
 * registers it with the given PostOffice under the IEMBizRecordingServiceCallback interface type.
 */
namespace com.melsabex.introscope.spec.server.beans.bizrecording
{
	using ICallback = com.melsabex.isengard.messageprimitives.callback.ICallback;
	using Callback = com.melsabex.isengard.messageprimitives.callback.Callback;
	using PostOffice = com.melsabex.isengard.postoffice.PostOffice;

	public class EMBizRecordingCallbackWrapper : Callback
	{
		public EMBizRecordingCallbackWrapper()
		{
		}

		public EMBizRecordingCallbackWrapper(PostOffice po, IEMBizRecordingServiceCallback callback) : base(po, typeof(IEMBizRecordingServiceCallback), callback)
		{
		}
	}
}
