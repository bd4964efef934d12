/*
 * Maps monitor wait and notify onto Monitor and brackets every wait with ThreadGlue interrupt
 * checks. All timed waits go through the private TimeSpan overload. GetNamedMutex opens or creates
 * a named mutex.
 */
using System;
using System.Threading;

namespace com.melsabex.dotnetglue.java.lang
{
    public class ObjectSyncUtilities
    {
        public static void wait(object o)
        {
            var currentThread = ThreadGlue.currentThread();
            currentThread.preflightInterruptedCheck();
            try
            {
                // Monitor.Wait requires the caller to hold o's lock. The finally runs the
                // post-wait check even when the wait throws.
                Monitor.Wait(o);
            }
            finally
            {
                currentThread.postflightInterruptedCheck();
            }
        }

        public static void wait(object o, long time)
        {
            wait(o, new System.TimeSpan(time * TimeSpan.TicksPerMillisecond));
        }

        public static void wait(object o, long time, int nano)
        {
            // Each millisecond becomes 10,000 ticks and nanoseconds are integer-divided by 100, so
            // time 2 with nano 550 gives 20,005 ticks.
            wait(o, new System.TimeSpan(time * TimeSpan.TicksPerMillisecond +
                                        nano / 100/*nanoseconds per tick*/));
        }

        private static void wait(object o, System.TimeSpan time)
        {
            var currentThread = ThreadGlue.currentThread();
            currentThread.preflightInterruptedCheck();
            try
            {
                // A zero span, as from wait(o, 0) or wait(o, 0, 99), waits with no timeout until
                // pulsed.
                if (time.Ticks == 0)
                {
                    Monitor.Wait(o);
                }
                else
                {
                    Monitor.Wait(o, time);
                }
            }
            finally
            {
                currentThread.postflightInterruptedCheck();
            }
        }

        public static void notify(Object o)
        {
            Monitor.Pulse(o);
        }

        public static void notifyAll(Object o)
        {
            Monitor.PulseAll(o);
        }

        public static Mutex GetNamedMutex(string name, out bool mutexWasCreated)
        {
            Mutex mutex = null;
            mutexWasCreated = false;
            try
            {
                // Opens an existing mutex first. Only WaitHandleCannotBeOpenedException leads to
                // creation, so other errors from OpenExisting reach the caller.
                mutex = Mutex.OpenExisting(name);
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                try
                {
                    // Created unowned. If another process creates the same name in between, this
                    // call opens that mutex and mutexWasCreated stays false; a failure here
                    // returns null.
                    mutex = new Mutex(false, name, out mutexWasCreated);
                }
                catch (Exception)
                {
                }
            }

            return mutex;
        }
    }
}
