/*
 * Starts an agent recording session with IP, language and timeout filters and a callback wrapper,
 * and stops it by session id.
 */
using com.melsabex.isengard.messageprimitives.service;
using com.melsabex.introscope.spec.server.beans.bizrecording;

namespace com.melsabex.introscope.spec.agent.beans.bizrecording
{
	public interface IAgentBizRecordingService : IMessageService
	{
		void startRecording(string sessionId, string clientIpFilter, string languageFilter, string sessionTimeout, EMBizRecordingCallbackWrapper callbackWrapper);

		void stopRecording(string sessionId);
	}
}
