/*
 * Long counterpart of the int average recorder, taking single data points.
 */
namespace com.melsabex.introscope.agent.api
{
    public interface LongAverageDataRecorder : DataRecorder
    {
        void recordDataPoint(long l);
    }
}
