/*
 * Declares CPU usage as a long and a flag for whether it is supported.
 */
namespace com.melsabex.introscope.agent.trace
{
    public interface ICpuUsageReporter
    {
        long ICpuUsageReporter_getCpuUsage();
        bool ICpuUsageReporter_isCpuUsageSupported();
    }
}
