/*
 * Measures the CPU time each invocation uses on the current thread and attaches it to the
 * invocation data as trace decorations. PutStartDataPoint records the thread's total and user
 * processor time in nanoseconds on the data. PutEndDataPoint must then run on the same data to
 * take end readings, derive total, user and other milliseconds, and pass them to decorateTT.
 * decorateTT stores the figures under the decoration keys and installs a shared callback that
 * later copies them as strings into a parameter map. A configuration property, created and
 * registered on first read, controls whether collection is on.
 */
using com.melsabex.compat;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.properties.hot;

namespace com.melsabex.introscope.agent.feature
{
    public class CpuTimingFeature
    {

        public const string kUserCpuTimeMetricName = ":Average User CPU Time (ms)";
        public const string kSystemCpuTimeMetricName = ":Average System CPU Time (ms)";
        public const string kCpuTotalDecoration = "CPU Time (ms)";
        public const string kCpuUserDecoration = "CPU User Time (ms)";
        public const string kCpuSystemDecoration = "CPU System Time (ms)";
        public const string kOtherDecoration = "Other Time (ms)";

        private const string kUserCpuTimeStart = "userCPUTimeStart";
        private const string kMethodTimeBreakdownEnable = "introscope.agent.cpumethodtimebreakdown.enable";

        private static BooleanConfigurationProperty sCpuMetricEnabledConf;

        /// <summary>
        /// On the first read, builds the breakdown-enable property with a default of true and
        /// registers it with the agent's configuration manager; later reads reuse that same
        /// property object.
        /// </summary>
        private static bool CpuMetricEnabled
        {
            get
            {
                if (sCpuMetricEnabledConf == null)
                {
                    var agent = AgentShim.getAgent();
                    sCpuMetricEnabledConf = new BooleanConfigurationProperty(kMethodTimeBreakdownEnable,
                            BooleanGlue.kTrue, null, null, agent.IAgent_getStringLocalizer());
                    agent.IAgent_getConfigurationManager().add(sCpuMetricEnabledConf);
                }
                return (sCpuMetricEnabledConf.getValue() as BooleanGlue).booleanValue();
            }
        }

        public static bool ShouldCollectCpuTiming(IAgent agent)
        {
            return CpuMetricEnabled;
        }

        /// <summary>
        /// Returns true when the user-start key was absent on entry and no Win32Exception occurred,
        /// including when no current thread was found; if the key is already present nothing is
        /// recorded and it returns false.
        /// </summary>
        public static bool PutStartDataPoint(com.melsabex.introscope.agent.trace.InvocationData data)
        {
            bool hasGottenThread = false;
            try
            {
                if (data.get_Renamed(kUserCpuTimeStart) == null)
                {
                    var thread = AsyncUtils.GetCurrentProcessThread();
                    if (thread != null)
                    {
                        // An earlier start reading is kept, and only a negative value means no
                        // reading has been taken yet.
                        if (data.getCPUStartTimeNanos() < 0)
                        {
                            // The cast truncates the milliseconds before scaling, so the stored
                            // nanosecond value is whole milliseconds, e.g. 12.7 ms becomes
                            // 12,000,000.
                            data.setCPUStartTimeNanos((long)thread.TotalProcessorTime.TotalMilliseconds * 1000000);
                        }
                        // Stored as a boxed long, which the end step checks with an is-long test
                        // before using it.
                        data.put(kUserCpuTimeStart, (long)thread.UserProcessorTime.TotalMilliseconds * 1000000);
                    }
                    hasGottenThread = true;
                }
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                data.getProbeInformation().getAgent().IAgent_getModuleFeedback().error(ex);
            }
            return hasGottenThread;
        }

        public static void PutEndDataPoint(com.melsabex.introscope.agent.trace.InvocationData data)
        {
            try
            {
                var thread = AsyncUtils.GetCurrentProcessThread();
                // Once the total-CPU decoration exists, later calls on the same data leave the
                // first result in place.
                if (thread != null && data.get_Renamed(kCpuTotalDecoration) == null)
                {
                    //determine cpu times
                    long totalMs = data.getWallClockElapsedTime();
                    // Holds the total processor start reading set by PutStartDataPoint; if it is
                    // negative, no start reading was taken and nothing is decorated.
                    long userCpuTimeStart = data.getCPUStartTimeNanos();
                    long totalCpuTimeEnd = -1;

                    if (userCpuTimeStart >= 0)
                    {
                        // A finish time already on the data is reused; otherwise the current
                        // reading is taken and saved, so later readers see the same end point.
                        totalCpuTimeEnd = data.getCPUFinishTimeNanos();
                        if (totalCpuTimeEnd < 0)
                        {
                            totalCpuTimeEnd = (long)thread.TotalProcessorTime.TotalMilliseconds * 1000000;
                            data.setCPUFinishTimeNanos(totalCpuTimeEnd);
                        }
                    }
                    if (userCpuTimeStart >= 0 && totalCpuTimeEnd >= 0)
                    {
                        long cpuTotalMs = -1;
                        long cpuUserMs = -1;
                        long cpuSystemMs = -1;
                        long otherMs = -1;

                        // Example: a start of 10,000,000 ns and an end of 40,000,000 ns give 30
                        // ms, which stays 30 against a 50 ms wall clock and leaves 20 ms of other
                        // time; 70 ms of CPU against 50 ms of wall clock would be clamped to 50,
                        // leaving 0 ms of other time.
                        cpuTotalMs = ElapsedTime(userCpuTimeStart, totalCpuTimeEnd) / (1000 * 1000);
                        if (cpuTotalMs > totalMs)
                        {
                            cpuTotalMs = totalMs;
                        }
                        otherMs = ElapsedTime(cpuTotalMs, totalMs);

                        object userCpuStartObj = data.get_Renamed(kUserCpuTimeStart);
                        // User time is split out only when the start step stored a long; e.g. user
                        // readings of 5,000,000 and 30,000,000 ns give 25 ms, capped at the total
                        // so the 5 ms system share of a 30 ms total never goes negative.
                        if (userCpuStartObj is long && (long)userCpuStartObj >= 0)
                        {
                            long userCpuTimeEnd = (long)thread.UserProcessorTime.TotalMilliseconds * 1000000;
                            cpuUserMs = ElapsedTime((long)userCpuStartObj, userCpuTimeEnd) / (1000 * 1000);
                            if (cpuTotalMs < cpuUserMs)
                            {
                                cpuUserMs = cpuTotalMs;
                            }
                            cpuSystemMs = cpuTotalMs - cpuUserMs;
                        }
                        else
                        {
                            // Without a user start reading, all CPU time counts as user, so the
                            // system decoration comes out as 0.
                            cpuUserMs = cpuTotalMs;
                        }
                        decorateTT(data, cpuTotalMs, cpuUserMs, otherMs);
                    }
                }
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                data.getProbeInformation().getAgent().IAgent_getModuleFeedback().error(ex);
            }
        }

        /// <summary>
        /// A shared callback with no state that copies each decoration present on the data into the
        /// parameter map as its string form; decorations that are missing are left out.
        /// </summary>
        private class ParameterCallback : com.melsabex.introscope.agent.trace.IInvocationDataParameterCallback
        {
            public static ParameterCallback sharedInstance = new ParameterCallback();
            public void IInvocationDataParameterCallback_addParameters(com.melsabex.introscope.agent.trace.InvocationData data, MapGlue parameters)
            {
                object cpuTotal = data.get_Renamed(kCpuTotalDecoration);
                if (cpuTotal != null)
                {
                    parameters.put(kCpuTotalDecoration, cpuTotal.ToString());
                }
                object cpuUser = data.get_Renamed(kCpuUserDecoration);
                if (cpuUser != null)
                {
                    parameters.put(kCpuUserDecoration, cpuUser.ToString());
                }
                object cpuSystem = data.get_Renamed(kCpuSystemDecoration);
                if (cpuSystem != null)
                {
                    parameters.put(kCpuSystemDecoration, cpuSystem.ToString());
                }
                object otherTime = data.get_Renamed(kOtherDecoration);
                if (otherTime != null)
                {
                    parameters.put(kOtherDecoration, otherTime.ToString());
                }
            }
        }

        /// <summary>
        /// Installs the shared callback first, then stores only non-negative figures, so a -1
        /// leaves that key absent; system time is recomputed here as total minus user.
        /// </summary>
        public static void decorateTT(com.melsabex.introscope.agent.trace.InvocationData data,
                long cpuTotal, long cpuUser, long otherTime)
        {
            data.setParameterCallback(CpuTimingFeature.ParameterCallback.sharedInstance);

            long cpuSystem = cpuTotal - cpuUser;
            if (cpuTotal >= 0)
            {
                data.put(kCpuTotalDecoration, cpuTotal);
            }
            if (cpuUser >= 0)
            {
                data.put(kCpuUserDecoration, cpuUser);
            }
            if (cpuSystem >= 0)
            {
                data.put(kCpuSystemDecoration, cpuSystem);
            }
            if (otherTime >= 0)
            {
                data.put(kOtherDecoration, otherTime);
            }
        }

        /// <summary>
        /// Multiplies before casting, so sub-millisecond precision is kept; returns 0 when no
        /// current thread is found, the same value as a zero reading.
        /// </summary>
        public static long GetTotalProcessorTimeNanos()
        {
            System.Diagnostics.ProcessThread thread = AsyncUtils.GetCurrentProcessThread();
            if (thread != null)
            {
                return (long)(thread.TotalProcessorTime.TotalMilliseconds * 1000000.0);
            }
            return 0;
        }

        public static long GetUserProcessorTimeNanos()
        {
            System.Diagnostics.ProcessThread thread = AsyncUtils.GetCurrentProcessThread();
            if (thread != null)
            {
                return (long)(thread.UserProcessorTime.TotalMilliseconds * 1000000.0);
            }
            return 0;
        }

        /// <summary>
        /// Returns zero when finish is not after start, e.g. (40, 30) gives 0, so derived durations
        /// are never negative.
        /// </summary>
        private static long ElapsedTime(long start, long finish)
        {
            if (finish <= start)
            {
                return 0;
            }
            else
            {
                return finish - start;
            }
        }

    }
}
