/*
 * Each scheduled run records the GC heap's in-use bytes, the process's private memory as total
 * bytes, and process CPU utilization into accumulators obtained once in the constructor. The CPU
 * percentage is derived from the change in processor time and wall time since the previous run, so
 * it depends on state carried between calls. When the hot-reloadable interval property is
 * positive, a run also forces a full collection, with large-object-heap compaction where the
 * runtime offers it. Such a collection happens at most once per interval.
 */
using System;
using System.Diagnostics;
using com.melsabex.introscope.agent.poll;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.agent.util;
using com.melsabex.introscope.spec.metric;
using com.melsabex.util.feedback;
using com.melsabex.util.heartbeat;
using com.melsabex.util.properties.hot;

namespace com.melsabex.introscope.agent.runtime.dotnet.environment
{
  /// <summary>
  /// A basic data poller for reading process GC heap usage and CPU utilization.
  /// </summary>
  public sealed class GCHeapUsagePoller : IMetricRecordingAwareDataPoller, ITimestampedRunnable
  {
    private const string kForceGCIntervalMinuteKey = "introscope.agent.exp.forceGCIntervalMinutes";
    private readonly ILongFluctuatingCounterDataAccumulator fGCHeapInUseBytes;
    private readonly ILongFluctuatingCounterDataAccumulator fGCHeapTotalBytes;
    private readonly IIntegerFluctuatingCounterDataAccumulator fCPUUtilization;
    /// <summary>
    /// Starts at construction time, so the first forced collection comes only after a full interval
    /// has passed.
    /// </summary>
    private DateTime fLastForceGC = DateTime.Now;
    /// <summary>
    /// Zero marks that no sample has been taken yet. The first run therefore only records a
    /// baseline and reports no CPU value.
    /// </summary>
    private long fLastSampleTicks = 0L;
    private long fLastCpuTicks = 0L;
    private IModuleFeedbackChannel fLog;
    private int fForceGCIntervalMinutes = 0;

    public GCHeapUsagePoller(DataAccumulatorFactory factory)
    {
      this.fGCHeapInUseBytes = factory.safeGetLongFluctuatingCounterDataAccumulator(KMetricNameConstants.kGCBytesInUse);
      this.fGCHeapTotalBytes = factory.safeGetLongFluctuatingCounterDataAccumulator(KMetricNameConstants.kGCBytesTotal);
      this.fCPUUtilization = factory.safeGetIntegerFluctuatingCounterDataAccumulator("CPU:Utilization % (process)");
      IAgent agent = AgentShim.getAgent();
      this.fLog = agent.IAgent_getModuleFeedback();
      HotUtil hotUtil = new HotUtil(agent, null, null, null);
      // The setter runs whenever the property changes. The default of 0 leaves forced collection
      // off, and any value of 0 or less also disables it.
      hotUtil.DefineHotProperty(new IntegerConfigurationProperty.Setter((val) => fForceGCIntervalMinutes = val), kForceGCIntervalMinuteKey, 0, string.Empty);
    }

    public AgentMetric[] IMetricRecordingAwareDataPoller_getMetrics()
    {
      return new AgentMetric[] { this.fGCHeapInUseBytes.IDataAccumulator_getMetric() };
    }

    public void IMetricRecordingAwareDataPoller_resetPoller()
    {
      // no op
    }

    public void ITimestampedRunnable_execute(long nowInMillis)
    {
      // Passing false reads the current size without first triggering a collection.
      long totalMemory = System.GC.GetTotalMemory(false);
      if (this.fGCHeapInUseBytes != null)
      {
        this.fGCHeapInUseBytes.ILongCounterDataAccumulator_setValue(totalMemory);
      }
      if (fForceGCIntervalMinutes > 0 )
      { 
        if (DateTime.Now.Subtract(fLastForceGC).TotalMinutes > fForceGCIntervalMinutes)
        {
          fLastForceGC = DateTime.Now;          
          try
          {
            this.fLog.debug("Running GC.Collect() with LargeObjectHeapCompaction enabled.");
            // The property is looked up by reflection, so a runtime without it only logs a warning
            // and still performs the plain collection.
            System.Reflection.PropertyInfo lohMode = typeof(System.Runtime.GCSettings).GetProperty("LargeObjectHeapCompactionMode");
            if (lohMode != null)
            {
              // CompactOnce applies to the next blocking collection only, which is the Collect
              // call below.
              lohMode.SetValue(null, System.Runtime.GCLargeObjectHeapCompactionMode.CompactOnce);
            }
            else
            {
              this.fLog.warn("LargeObjectHeapCompactionMode GC setting not available.");
            }
            System.GC.Collect();
            this.fLog.debug("Done running GC.Collect()");
          }
          catch (Exception e)
          {
            this.fLog.error("Error running LOH GC", e);          
          }          
        }
      }

      long privateMemorySize;
      using (Process currentProcess = Process.GetCurrentProcess())
      {
        privateMemorySize = currentProcess.PrivateMemorySize64;
        this.fGCHeapTotalBytes.ILongCounterDataAccumulator_setValue(privateMemorySize);
        long cpuTicks = currentProcess.TotalProcessorTime.Ticks;
        long nowTicks = System.DateTime.Now.Ticks;

        if (fLastSampleTicks != 0L)
        {
          // Both differences are measured in 100-ns ticks, so their ratio is the share of one CPU
          // that was used.
          long cpuMs = cpuTicks - fLastCpuTicks;
          long elapsedMs = nowTicks - fLastSampleTicks;

          // For example, 8,000,000 CPU ticks over 10,000,000 elapsed ticks on 4 processors gives
          // 0.8 × 100 / 4 = 20%.
          int pct = (int)(((double)cpuMs / elapsedMs) * 100 / Environment.ProcessorCount);
          // Caps the result at 100, since timing skew can push the ratio above the real share.
          int val = (pct > 100) ? 100 : pct;

          this.fCPUUtilization.IIntegerCounterDataAccumulator_setValue(val);
        }
        // The baseline is updated on every run, including the first, so each percentage covers
        // only the most recent interval.
        fLastCpuTicks = cpuTicks;
        fLastSampleTicks = nowTicks;
      }
    }
  }
}
