/*
 * Base for the recorder interfaces: metric name, reinitialize, shut-off state and a removed flag.
 */
namespace com.melsabex.introscope.agent.api
{
    public interface DataRecorder
    {
        string getMetricName();
        void reinitialize();
        bool isShutoff();
        void setShutoffState(bool isShutOff);
        bool isRemoved();
    }
}
