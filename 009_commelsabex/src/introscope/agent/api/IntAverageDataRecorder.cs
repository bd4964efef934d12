/*
 * Recorder that takes individual int data points for its metric.
 */
namespace com.melsabex.introscope.agent.api
{
    public interface IntAverageDataRecorder : DataRecorder
    {
        void recordDataPoint(int i);
    }
}
