using System;
using System.Diagnostics;
using System.Threading;

namespace com.melsabex.dotnetglue.java.lang
{
	/// <summary>
	/// Java-style thread over System.Threading.Thread. The .NET thread is made in the constructor and
	/// runs run() once start() is called; a subclass overrides run(), or a RunnableGlue or delegate
	/// is passed in. Daemon maps to IsBackground. The Java interrupt flag is kept here and mirrored by
	/// a pending .NET interrupt, so a blocked sleep, wait or join throws ThreadInterruptedException.
	/// </summary>
	public class ThreadGlue : RunnableGlue
	{
		/// <summary>
		/// A plain method to run as the body of the thread.
		/// </summary>
		public delegate void RunnableHandler();

		public const int MIN_PRIORITY = 1;
		public const int NORM_PRIORITY = 5;
		public const int MAX_PRIORITY = 10;

		/// <summary>
		/// The ThreadGlue of the running thread; made on first use for threads not started here.
		/// </summary>
		[ThreadStatic]
		private static ThreadGlue sCurrentThread;

		/// <summary>
		/// Group of threads not made by ThreadGlue, and so of the threads they create.
		/// </summary>
		private static readonly ThreadGroupGlue sMainGroup = new ThreadGroupGlue("main");

		private static int sThreadNumber = 0;

		private readonly Thread fThread;
		private readonly RunnableGlue fRunnable;
		private readonly RunnableHandler fHandler;
		private readonly ThreadGroupGlue fGroup;
		private String fName;
		private int fPriority = NORM_PRIORITY;
		private volatile bool fInterrupted = false;

		public ThreadGlue() : this(null, null, null, null)
		{
		}

		public ThreadGlue(RunnableGlue target) : this(null, target, null, null)
		{
		}

		public ThreadGlue(RunnableGlue target, String name) : this(null, target, null, name)
		{
		}

		public ThreadGlue(ThreadGroupGlue group, RunnableGlue target, String name) : this(group, target, null, name)
		{
		}

		public ThreadGlue(RunnableHandler handler) : this(null, null, handler, null)
		{
		}

		private ThreadGlue(ThreadGroupGlue group, RunnableGlue target, RunnableHandler handler, String name)
		{
			// As in Java, a thread made without a group joins the group of the thread making it.
			fGroup = (group != null) ? group : currentThread().getThreadGroup();
			fRunnable = target;
			fHandler = handler;
			fName = (name != null) ? name : "Thread-" + Interlocked.Increment(ref sThreadNumber);
			fThread = new Thread(new ThreadStart(threadMain));
			fThread.Name = fName;
			fThread.IsBackground = currentThread().isDaemon();
		}

		/// <summary>
		/// Wraps a thread that was not started through ThreadGlue.
		/// </summary>
		private ThreadGlue(Thread existing)
		{
			fThread = existing;
			fGroup = sMainGroup;
			fName = (existing.Name != null) ? existing.Name : "Thread-" + existing.ManagedThreadId;
		}

		/// <summary>
		/// Java's uncaught-exception behaviour: the thread ends with its stack trace on stderr
		/// while the process goes on.
		/// </summary>
		private void threadMain()
		{
			sCurrentThread = this;
			try
			{
				run();
			}
			catch (ThreadInterruptedException)
			{
			}
			catch (ThreadAbortException)
			{
				// a daemon thread ended with the process, silently as in Java
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("Exception in thread \"" + fName + "\" " + e);
			}
		}

		/// <summary>
		/// Runs the runnable or delegate given at construction; subclasses override it.
		/// </summary>
		public virtual void run()
		{
			if (fRunnable != null)
			{
				fRunnable.run();
			}
			else if (fHandler != null)
			{
				fHandler();
			}
		}

		/// <summary>
		/// Starts the thread; a second call throws ThreadStateException.
		/// </summary>
		public virtual void start()
		{
			fGroup.add(new WeakReference(this));
			fThread.Start();
		}

		public static ThreadGlue currentThread()
		{
			ThreadGlue current = sCurrentThread;
			if (current == null)
			{
				current = new ThreadGlue(Thread.CurrentThread);
				sCurrentThread = current;
			}
			return current;
		}

		/// <summary>
		/// Sleeps the current thread. long.MaxValue and other values past int.MaxValue sleep
		/// without a limit.
		/// </summary>
		public static void sleep(long millis)
		{
			ThreadGlue current = currentThread();
			current.preflightInterruptedCheck();
			try
			{
				Thread.Sleep(millis >= int.MaxValue ? Timeout.Infinite : (int)millis);
			}
			finally
			{
				current.postflightInterruptedCheck();
			}
		}

		public static void yield()
		{
			Thread.Yield();
		}

		/// <summary>
		/// Returns and clears the interrupt flag of the current thread.
		/// </summary>
		public static bool interrupted()
		{
			ThreadGlue current = currentThread();
			bool wasInterrupted = current.fInterrupted;
			if (wasInterrupted)
			{
				current.fInterrupted = false;
				clearPendingInterrupt();
			}
			return wasInterrupted;
		}

		public static void dumpStack()
		{
			Console.Error.WriteLine("Stack trace");
			Console.Error.WriteLine(new StackTrace(1, true).ToString());
		}

		public static int activeCount()
		{
			return currentThread().getThreadGroup().activeCount();
		}

		public static int enumerate(ThreadGlue[] threads)
		{
			return currentThread().getThreadGroup().enumerate(threads);
		}

		public void interrupt()
		{
			fInterrupted = true;
			fThread.Interrupt();
		}

		public bool isInterrupted()
		{
			return fInterrupted;
		}

		/// <summary>
		/// Called by the current thread before it blocks: an interrupt already set throws at once
		/// and is cleared, as Java's wait and sleep do.
		/// </summary>
		public void preflightInterruptedCheck()
		{
			if (fInterrupted)
			{
				fInterrupted = false;
				clearPendingInterrupt();
				throw new ThreadInterruptedException();
			}
		}

		/// <summary>
		/// Called by the current thread after it blocked. If the block consumed the .NET interrupt
		/// the flag is cleared; an interrupt that came after the block stays set and pending.
		/// </summary>
		public void postflightInterruptedCheck()
		{
			if (fInterrupted)
			{
				try
				{
					Thread.Sleep(0);
					fInterrupted = false;
				}
				catch (ThreadInterruptedException)
				{
					fThread.Interrupt();
				}
			}
		}

		/// <summary>
		/// Consumes a pending .NET interrupt of the calling thread, if any.
		/// </summary>
		private static void clearPendingInterrupt()
		{
			try
			{
				Thread.Sleep(0);
			}
			catch (ThreadInterruptedException)
			{
			}
		}

		public void join()
		{
			fThread.Join();
		}

		/// <summary>
		/// Waits at most millis; 0 waits without a limit, as in Java.
		/// </summary>
		public void join(long millis)
		{
			if (millis == 0)
			{
				fThread.Join();
			}
			else
			{
				fThread.Join(millis >= int.MaxValue ? Timeout.Infinite : (int)millis);
			}
		}

		public bool isAlive()
		{
			return fThread.IsAlive;
		}

		public void setDaemon(bool on)
		{
			fThread.IsBackground = on;
		}

		public bool isDaemon()
		{
			return fThread.IsBackground;
		}

		/// <summary>
		/// Java priorities 1..10 map onto the five .NET levels, 5 being Normal.
		/// </summary>
		public void setPriority(int newPriority)
		{
			fPriority = newPriority;
			ThreadPriority p;
			if (newPriority <= 2)
				p = ThreadPriority.Lowest;
			else if (newPriority <= 4)
				p = ThreadPriority.BelowNormal;
			else if (newPriority == NORM_PRIORITY)
				p = ThreadPriority.Normal;
			else if (newPriority <= 7)
				p = ThreadPriority.AboveNormal;
			else
				p = ThreadPriority.Highest;
			fThread.Priority = p;
		}

		public int getPriority()
		{
			return fPriority;
		}

		public String getName()
		{
			return fName;
		}

		/// <summary>
		/// A .NET thread takes its name only once, so the first name given stays on it.
		/// </summary>
		public void setName(String name)
		{
			fName = name;
			if (fThread.Name == null)
			{
				fThread.Name = name;
			}
		}

		public ThreadGroupGlue getThreadGroup()
		{
			return fGroup;
		}

		public override String ToString()
		{
			return "Thread[" + fName + "," + fPriority + "," + (fGroup.getName() == null ? "" : fGroup.getName()) + "]";
		}
	}
}
