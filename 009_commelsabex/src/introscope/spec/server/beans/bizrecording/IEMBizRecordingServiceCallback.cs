/*
 * Callback pipe interface that receives recorded business transaction components for a session id,
 * one at a time or as an array.
 */
using com.melsabex.isengard.messageprimitives.callback;
using com.melsabex.isengard.messageprimitives.pipe;
using com.melsabex.introscope.spec.common.bizrecording;

namespace com.melsabex.introscope.spec.server.beans.bizrecording
{
	public interface IEMBizRecordingServiceCallback : ICallback, IMessagePipeData
	{

		void recordComponent(string sessionID, BizTransactionRecordedComponent comp);

		void recordComponents(string sessionID, BizTransactionRecordedComponent[] comp);
	}
}
