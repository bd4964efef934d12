/*
 * Server-side recording service: starts a session for an agent regex with IP, language and timeout
 * filters, stops it, checks activity and validates the regex.
 */
using com.melsabex.introscope.spec.common.bizrecording;
using com.melsabex.isengard.messageprimitives.service;

namespace com.melsabex.introscope.spec.server.beans.bizrecording
{
	public interface IEMBizRecordingService : IMessageService
	{
		int startRecording(string sessionId, string agentRegEx, string clientIpFilter, string languageFilter, string sessionTimeout);

		void stopRecording(string sessionId);

		bool isActive(string sessionId);

		int validateAgentRegEx(string agentRegEx);
	}
}
