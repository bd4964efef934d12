/*
 * Adds recording sessions by id with IP, language and timeout values, all strings, and removes
 * them by the same id.
 */
using com.melsabex.isengard.messageprimitives.service;

namespace com.melsabex.introscope.agent.bizrecording
{
    public interface IBizRecordingService : IMessageService
    {
        void addBizRecordingSession(string sessionID, string ipFilter, string languageFilter, string timeout);
        void removeBizRecordingSession(string sessionID);
    }
}
