/*
 * Reads the current thread's CPU time through P/Invoke, calling kernel32 when the platform is not
 * Unix and the native profiler library when it is. The thread handle and the times come from the
 * same library, chosen on each call. A failed read marks CPU usage as unsupported and throws.
 */
namespace com.melsabex.introscope.agent.trace
{
    /// <summary>
    /// The CPU time of the current thread, from the thread times of the OS (kernel32, or the
    /// native profiler library on Unix).
    /// </summary>
    public class CpuUsageReporter : ICpuUsageReporter
    {
        /// <summary>
        /// Starts true and only a failed read clears it; nothing sets it back, so later callers can
        /// check support before asking again.
        /// </summary>
        bool fAvailable = true;
        
        public bool ICpuUsageReporter_isCpuUsageSupported()
        {
            return fAvailable;
        }

        public long ICpuUsageReporter_getCpuUsage()            
        {
            System.IntPtr hThread;

            if (System.Environment.OSVersion.Platform == System.PlatformID.Unix)
            {
                hThread = Native_GetCurrentThread();
            }
            else
            {
                hThread = GetCurrentThread();
            }

            long creationTime;
            long exitTime;
            long kernelTime;
            long userTime;
            long res;
            if (System.Environment.OSVersion.Platform == System.PlatformID.Unix)
            {
                res = Native_GetThreadTimes(hThread, out creationTime, out exitTime, out kernelTime, out userTime);
            }
            else
            {
                res = GetThreadTimes(hThread, out creationTime, out exitTime, out kernelTime, out userTime);
            }
            // Any nonzero result counts as success; only zero means the read failed.
            bool success = System.Convert.ToBoolean(res);

            if (!success)
            {
                fAvailable = false;
                throw new System.Exception(string.Format("CpuUsageReporter failed to get thread timestamp. Error code: {0}", res));
            }

            // Kernel plus user time, for example 300 + 700 = 1000; the creation and exit times are
            // read but not used.
            return kernelTime + userTime;
        }

        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        static extern long GetThreadTimes(System.IntPtr hThread,
            out long creationTime,
            out long exitTime,
            out long kernelTime,
            out long userTime);

        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        static extern System.IntPtr GetCurrentThread();

        [System.Runtime.InteropServices.DllImport("melsabex.NativeProfiler")]
        static extern long Native_GetThreadTimes(System.IntPtr hThread,
            out long creationTime,
            out long exitTime,
            out long kernelTime,
            out long userTime);

        [System.Runtime.InteropServices.DllImport("melsabex.NativeProfiler")]
        static extern System.IntPtr Native_GetCurrentThread();        
    }
}
