/*
 * Maps object wait, notify and notifyAll onto System.Threading.Monitor, wrapping every wait in
 * ThreadGlue interrupt checks before and after, and opens or creates named system mutexes. The
 * Monitor calls expect the caller to already hold the lock on the object.
 */
using System;
using System.Threading;
using System.Security.Principal;
using System.Security.AccessControl;

namespace com.melsabex.dotnetglue.java.lang
{
	// class used for thread syncronization
	public class ObjectSyncUtilities
	{ 
		public static void wait(Object o)
		{
			ThreadGlue currentThread = ThreadGlue.currentThread();
			currentThread.preflightInterruptedCheck();
			try
			{
				Monitor.Wait(o);
			}
			finally
			{
				currentThread.postflightInterruptedCheck();
			}
		}
        public static void wait(Object o, Int64 time)
        {
             // Milliseconds become 100-nanosecond ticks, so 5 ms gives 50000 ticks.
             wait(o, TimeSpan.FromTicks(time*10000));
        }

        public static void wait(Object o, Int64 time, int nano)
        {
            // Nanoseconds round up to whole ticks, so 1 ms and 150 ns gives 10000 + 2 ticks.
            wait(o, TimeSpan.FromTicks(time*10000 + (nano + 99)/100));
        }

        private static void wait(Object o, TimeSpan time)
        {
            ThreadGlue currentThread = ThreadGlue.currentThread();
            currentThread.preflightInterruptedCheck();
            try
            {
                // A zero span waits with no timeout, and any nonzero span, even one tick coming
                // from nanos alone, is a timed wait.
                if (time.Ticks == 0)
                    Monitor.Wait(o);
                else
                    Monitor.Wait(o, time);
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

        public static System.Threading.Mutex GetNamedMutex(string name, out bool mutexWasCreated)
        {
            Mutex m = null;
            mutexWasCreated = false;
            try
            {
                // Opening an existing mutex leaves mutexWasCreated false.
                m = System.Threading.Mutex.OpenExisting(name);
            }
            catch (System.Threading.WaitHandleCannotBeOpenedException)
            {
                try
                {
                    // grant everyone access so the mutex can be shared across user accounts
                    MutexSecurity mutexSecurity = new MutexSecurity();
                    MutexAccessRule accessRule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.FullControl, AccessControlType.Allow);
                    mutexSecurity.AddAccessRule(accessRule);

                    // The mutex is created without initial ownership, so callers must acquire it
                    // themselves, and any failure here returns null.
                    m = new System.Threading.Mutex(false, name, out mutexWasCreated, mutexSecurity);
                }
                catch (Exception) { 
                }
            }
            return m;
        }

    }
}
