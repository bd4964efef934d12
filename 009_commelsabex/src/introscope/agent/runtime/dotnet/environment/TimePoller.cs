/*
 * Registers a fixed "Launch Time" metric set to the poller's creation time. Each scheduled run
 * then updates "Host:Wall Clock Time" with the timestamp passed in by the scheduler.
 */
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent.poll;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.spec.metric;
using com.melsabex.util.heartbeat;

namespace com.melsabex.introscope.agent.runtime.dotnet.environment
{
  /// <summary>
  /// A basic data poller for timestamps.
  /// </summary>
  public sealed class TimePoller : IMetricRecordingAwareDataPoller, ITimestampedRunnable
  {
    /// <summary>
    /// Cache these since the number is likely to appear at a
    /// high frequency.
    /// </summary>
    private static readonly string kLaunchTimeMetricName = "Launch Time";
    /// <summary>
    /// Captured once, when the poller is created, so the launch time reflects this object's
    /// construction.
    /// </summary>
    private readonly long fLaunchTime = SystemGlue.currentTimeMillis();
    private static readonly string kWallClockTimeMetricName = "Host:Wall Clock Time";

    private readonly ILongMonotonicallyIncreasingCounterDataAccumulator fWallClockTime;
    public TimePoller(DataAccumulatorFactory factory)
    {
      // The constant accumulator needs no further updates, so no reference to it is kept.
      factory.safeGetTimestampConstantDataAccumulator(kLaunchTimeMetricName, this.fLaunchTime);
      this.fWallClockTime = factory.safeGetTimestampDataAccumulator(kWallClockTimeMetricName);
    }

    public AgentMetric[] IMetricRecordingAwareDataPoller_getMetrics()
    {
      // Only the wall-clock metric is exposed here, because the launch-time value never changes.
      return new AgentMetric[] { this.fWallClockTime.IDataAccumulator_getMetric() };
    }

    public void IMetricRecordingAwareDataPoller_resetPoller()
    {
      // no op
    }

    public void ITimestampedRunnable_execute(long nowInMillis)
    {
      // Uses the caller's timestamp instead of reading the clock, so the value matches the
      // scheduler's tick.
      this.fWallClockTime.ILongCounterDataAccumulator_setValue(nowInMillis);
    }
  }
}
