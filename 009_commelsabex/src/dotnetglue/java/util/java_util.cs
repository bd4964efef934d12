using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.dotnetglue.java.util
{
	/// <summary>
	/// Static helpers shared by the java.util glue types.
	/// </summary>
	public class Helper
	{
		/// <summary>
		/// Compares bit by bit; arrays of different lengths are never equal. The cast throws
		/// InvalidCastException when o is not a BitArray, and a null o or bitArray throws on
		/// Length.
		/// </summary>
		public static bool BitSetEquals(System.Collections.BitArray bitArray, System.Object o)
		{
			System.Collections.BitArray bitSet = (System.Collections.BitArray) o;
			
			if (bitArray.Length != bitSet.Length)
			{
				return false;
			}
			
			for (int i = 0; i < bitSet.Length; i++)
			{
				if (bitSet.Get(i) != bitArray.Get(i))
				{
					return false;
				}
			}
			
			return true;
		}
	}
	
	/// <summary>
	/// Wraps System.Random behind the java.util.Random call names, so sequences differ from Java's
	/// for the same seed.
	/// </summary>
	public class RandomGlue
	{
		
		private System.Random fBackingRandom;
		
		public RandomGlue()
		{
			fBackingRandom = new System.Random();
		}
		public RandomGlue(long seed)
		{
			// The seed is truncated to its low 32 bits, so seeds that differ only above bit 31
			// give the same sequence.
			fBackingRandom = new System.Random((System.Int32) seed);
		}
		
		public int nextInt()
		{
			return fBackingRandom.Next();
		}
		
		public int nextInt(int n)
		{
			return fBackingRandom.Next(n);
		}
		
		/// <summary>
		/// Next() never returns a negative value, so both halves stay below 2^31 and only the sign
		/// step below makes the result negative.
		/// </summary>
		public long nextLong()
		{
			long result = nextInt();
			// The high half is shifted up and the low half is added, e.g. 1 then 2 gives
			// 4294967298.
			result = (result << 32) + nextInt();
			
			// Next(-1, 1) returns -1 or 0 with even odds, which picks the sign.
			if (fBackingRandom.Next(- 1, 1) < 0)
			{
				return - result;
			}
			return result;
		}
		
		/// <summary>
		/// Random fills only unsigned bytes, so they are generated separately and converted, then
		/// copied into the caller's array; bytes.Length is unchanged.
		/// </summary>
		public void  nextBytes(sbyte[] bytes)
		{
			byte[] unsignedBytes = new byte[bytes.Length];
			fBackingRandom.NextBytes(unsignedBytes);

			sbyte[] signedBytes = SupportClass.ToSByteArray(unsignedBytes);
			signedBytes.CopyTo(bytes, 0);
		}
		
		public void  nextBytes(byte[] bytes)
		{
			fBackingRandom.NextBytes(bytes);
		}
		
		public bool nextBoolean()
		{
			// The upper bound is exclusive, so i is 0 or 1.
			int i = fBackingRandom.Next(0, 2);
			return i != 0;
		}
		
		public double nextDouble()
		{
			return fBackingRandom.NextDouble();
		}
	}
	
	public class ResourceBundleGlue
	{
		private readonly PropertiesGlue fProperties;
		
		/// <summary>
		/// Loads every property from the stream up front; later lookups never touch the stream
		/// again.
		/// </summary>
		public ResourceBundleGlue(System.IO.Stream propertiesStream)
		{
			fProperties = new PropertiesGlue();
			fProperties.load(propertiesStream);
		}
		
		public System.String getString(System.String key)
		{
			System.String result = fProperties.getProperty(key);
			// A missing key throws instead of returning null.
			if (result == null)
			{
				throw new System.Resources.MissingManifestResourceException("couldn't find key: " + key);
			}
			return result;
		}
		
		/// <summary>
		/// The culture argument is never used: only resourceName + ".properties" is looked up, so
		/// no localized variant is chosen.
		/// </summary>
		public static ResourceBundleGlue getBundle(System.String resourceName, System.Globalization.CultureInfo culture, ClassLoaderGlue classLoader)
		{
			System.IO.Stream inputStream = classLoader.getResourceAsStream(resourceName + ".properties");
			if (inputStream == null)
			{
				throw new System.Resources.MissingManifestResourceException("can't find " + resourceName);
			}
			
			return new ResourceBundleGlue(inputStream);
		}
		
		public static ResourceBundleGlue getBundle(System.String resourceName, System.Globalization.CultureInfo culture)
		{
			return getBundle(resourceName, culture, ClassLoaderGlue.getSystemClassLoader());
		}
		
		public static ResourceBundleGlue getBundle(System.String resourceName)
		{
			return getBundle(resourceName, System.Globalization.CultureInfo.CurrentCulture, ClassLoaderGlue.getSystemClassLoader());
		}
	}
	
	public partial class TimerGlue
	{
		private System.Collections.Hashtable timers;
		private System.Object keepAlive;
		private System.Threading.Thread keepAliveThread;
		private bool cancelled;
		
		public TimerGlue() : this(false)
		{
		}
		
		
		/// <summary>
		/// A non-daemon timer starts a foreground thread that keeps the process alive until
		/// cancel() pulses keepAlive.
		/// </summary>
		public TimerGlue(bool isDaemon)
		{
			timers = new System.Collections.Hashtable();
			keepAlive = new System.Object();
			if (!isDaemon)
			{
				keepAliveThread = new System.Threading.Thread(new ThreadStart(waitForCancel));
				keepAliveThread.IsBackground = false;
				keepAliveThread.Start();
			}
		}
		
		/// <summary>Schedules the specified task for execution at the specified time.  If
		/// the time is in the past, the task is scheduled for immediate execution.
		/// </summary>
		/// <param name="task">task to be scheduled
		/// </param>
		/// <param name="time">time at which task is to be executed
		/// </param>
		public void  schedule(TimerTaskGlue task, System.DateTime time)
		{
			schedule(task, calculateDelay(time));
		}
		
		/// <summary>Schedules the specified task for repeated fixed-delay execution,
		/// beginning at the specified time.
		/// </summary>
		/// <param name="task">task to be scheduled
		/// </param>
		/// <param name="firstTime">First time at which task is to be executed.
		/// </param>
		/// <param name="period">time in milliseconds between successive task executions.
		/// </param>
		public void  schedule(TimerTaskGlue task, System.DateTime firstTime, long period)
		{
			schedule(task, calculateDelay(firstTime), period);
		}
		
		/// <summary>Schedules the specified task for execution after the specified delay.
		/// </summary>
		/// <param name="task">task to be scheduled
		/// </param>
		/// <param name="delay">delay in milliseconds before task is to be executed.
		/// </param>
		public void  schedule(TimerTaskGlue task, long delay)
		{
			// Storing the context lets the task remove itself from this timer when it is
			// cancelled.
			task.setTimerContext(this);			
			System.Threading.TimerCallback timerCallback = new System.Threading.TimerCallback(task.executeOnce);
			// When the delay expires, the task will start executing; the task cancels
			// itself after its first execution.
			System.Threading.Timer timer = new System.Threading.Timer(timerCallback, null, (int) delay, System.Threading.Timeout.Infinite);
			
			// Hashtable.Add throws ArgumentException if the same task is already scheduled on this
			// timer.
			lock (timers)
			{
				timers.Add(task, timer);
			}
		}
		
		/// <summary>Schedules the specified task for repeated fixed-delay execution,
		/// beginning after the specified delay.
		/// </summary>
		/// <param name="task">task to be scheduled
		/// </param>
		/// <param name="delay">delay in milliseconds before task is to be executed.
		/// </param>
		/// <param name="period">time in milliseconds between successive task executions.
		/// </param>
		public void  schedule(TimerTaskGlue task, long delay, long period)
		{
			task.setTimerContext(this);
			
			System.Threading.TimerCallback timerCallback = new System.Threading.TimerCallback(task.execute);
			// The casts wrap delays or periods above int.MaxValue milliseconds.
			System.Threading.Timer timer = new System.Threading.Timer(timerCallback, null, (int) delay, (int) period);
			
            lock (timers)
            {
                timers.Add(task, timer);
            }
		}
		
		/// <summary>Terminates this timer, discarding any currently scheduled tasks.  Pending
		/// executions of tasks are not affected.
		/// </summary>
		/// <remarks>This method does not wait for active task to complete.
		/// After a timer has been terminated, its keep-alive thread terminates gracefully.
		/// </remarks>
		public void  cancel()
		{
				lock (timers)
				{
					// The keys are copied to an array first because cancel(task) removes entries,
					// and removing from the live key collection while walking it would fail.
					System.Collections.ICollection timerTasksCopy = timers.Keys;
					int count = timerTasksCopy.Count;
					
					System.Object[] descendingSortedTimers = new System.Object[count];
					timerTasksCopy.CopyTo(descendingSortedTimers, 0);
					
					for (int i = 0; i < count; i++)
					{
						TimerTaskGlue timerTask = (TimerTaskGlue) descendingSortedTimers[i];
						cancel(timerTask);
					}
				}
				
			// Wakes waitForCancel so the keep-alive thread can exit; with a daemon timer no thread
			// is waiting, and the pulse is lost.
			lock (keepAlive)
			{
				cancelled = true;
				System.Threading.Monitor.Pulse(keepAlive);
			}
		}
		
		/// <summary>Cancels the designated task.
		/// </summary>
		protected internal void cancel(TimerTaskGlue task)
		{
			// Tasks that are no longer scheduled are ignored, so cancelling twice is harmless.
			lock (timers)
			{
				if (timers.Contains(task))
				{
					System.Threading.Timer timer = (System.Threading.Timer)timers[task];
					timers.Remove(task);
					timer.Dispose();
				}
			}
		}
		
		/// <summary> Does the common stuff for calculating the delay for the next execution
		/// of the task.
		/// </summary>
		/// <param name="time">time at which task is to be executed
		/// </param>
		protected static long calculateDelay(System.DateTime time)
		{
			// Both times are taken from local-time ticks, so the target time must be in the same
			// kind of clock as DateTime.Now.
			long currentTime = DateTime.Now.Ticks;
			long scheduledTime = time.Ticks;
			long delay = scheduledTime - currentTime;
			
			// normalize to milliseconds
			delay = (delay > 0)?(delay / TimeSpan.TicksPerMillisecond):0;
			
			return delay;
		}
		
		/// <summary>Implements the keep-a-live support.
		/// </summary>
		/// <remarks>This method blocks forever, waiting for the cancel() function to be called.
		/// 
		/// </remarks>
		private void  waitForCancel()
		{
			lock (keepAlive)
			{
				// This blocks until cancel() pulses keepAlive; the thread then ends.
				while (!cancelled)
				{
					System.Threading.Monitor.Wait(keepAlive);
				}
			}
		}
	}

	public abstract class TimerTaskGlue : RunnableGlue
	{
		public abstract void run();

		/// <summary>Cancels the scheduled execution of the task, if possible, or returns false. 
		/// E.g. if the scheduled task has already been run once.
		/// </summary>
		public virtual bool cancel()
		{
			// Clearing alive stops later callbacks from calling run(), even one that is already
			// queued on the thread pool.
			alive = false;
            if (timerContext != null)
                timerContext.cancel(this);
			// True only when run() has been reached at least once.
			return (lastExecutionTimeMs > 0L);
		}

		/// <summary>Execute the timer task. 
		/// </summary>
		/// <remarks>The default behavior will set the member variable "lastExecutionTimeMs"
		/// and then call run();  Overriding subclasses may take advantage of
		/// the boolean cancel() function result; if this boolean is true, this
		/// indicates that the last execution time return value of scheduledExecutionTime
		/// will have a valid value.  In this way, a overriding subclass may be able to
		/// discern the difference between scheduled and non-scheduled executions of run(),
		/// and also may be able to suppress the call to run() if the time is deemed
		/// inappropriate (such as too-early).
		/// </remarks>
		/// <param name="stateInfo">unused state information field, desigend for future 
		/// expansion
		/// </param>
		public virtual void  execute(System.Object stateInfo)
		{
			if (alive)
			{
				// The wall-clock time in milliseconds is recorded before run(), so it is the start
				// time of this execution.
				lastExecutionTimeMs = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
				run();
			}
		}

        public virtual void executeOnce(System.Object stateInfo)
        {
            this.execute(stateInfo);
            // One-shot tasks fire only once; this cancel removes them from the timer after the
            // first run.
            cancel();
        }

		/// <summary>Returns the scheduled execution time of the most recent actual 
		/// execution of the task. 
		/// </summary>
		/// <remarks>Note that the time returned is the execution time, not the 
		/// time that the task was scheduled for.
		/// 
		/// </remarks>
		public virtual long scheduledExecutionTime()
		{
			return lastExecutionTimeMs;
		}
		
		/// <summary>Sets the timerContext of the task to the context declared. 
		/// </summary>
		protected internal void  setTimerContext(TimerGlue context)
		{
			timerContext = context;
		}
		
		private long lastExecutionTimeMs = 0;
		private TimerGlue timerContext = null;
		private bool alive = true;
	}
}
