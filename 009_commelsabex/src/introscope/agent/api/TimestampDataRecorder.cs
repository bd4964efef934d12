/*
 * Recorder that takes one long timestamp value per call.
 */
namespace com.melsabex.introscope.agent.api{
    public interface TimestampDataRecorder : DataRecorder
    {
        void recordTimestamp(long timestamp);
    }
}
