using System;
using System.Threading;
using com.melsabex;
using com.melsabex.util.thread;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.lang.reflect;
using com.melsabex.EDU.oswego.cs.dl.util.concurrent;

namespace com.melsabex.isengard.util.thread
{


	/// <summary>This class gives the user the ability to do an action
	/// in a non-blocking fashion.  It ensures that the execute action
	/// is not interrupted when the object is instructed to stop.
	/// 
	/// </summary>
	public abstract class AThreadedExecutable:RunnableGlue
	{
		/// <summary> This synch object is used when modifying fIsExecuting.
		/// By localizing thread synchronization, we prevent deadlock.
		/// 
		/// </summary>
		private sbyte[] fSynch = new sbyte[0];
		
		/// <summary>
		/// Lets start() wait until the new thread has passed doInitialChecks.
		/// </summary>
		private Latch fLetChildThreadDoInitialChecks;
		private ThreadGlue fExecutionThread;
		
		/// <summary>This boolean is used to prevent subclasses from escaping the execution
		/// of doTask and from non thread-safe access of the isExecuting() method.
		/// </summary>
		private volatile bool fIsExecuting;
		/// <summary>
		/// Set by doInitialChecks when run() is entered while not executing. This detects a factory
		/// that ran or started the runnable itself.
		/// </summary>
		private volatile bool fExternalThreadAttemptedToStart;
		
		public AThreadedExecutable()
		{
			fLetChildThreadDoInitialChecks = new Latch();
		}

        public void start(IThreadFactory threadFactory, System.String nameFragment) 
        {
            lock (this) 
            {
                // The default priority is 2.
                start(threadFactory, nameFragment, 2);
            }
        }

        public void start(IThreadFactory threadFactory, System.String nameFragment, int priority) 
        {
            lock (this) 
            {
                fExternalThreadAttemptedToStart = false;
                if (isExecuting()) 
                {
                    throw new System.SystemException("This " + GetType().FullName + " is already started.");
                }
                // fIsExecuting is still false at this point, so if the factory invokes run()
                // itself, doInitialChecks throws and sets the flag checked below.
                fExecutionThread = threadFactory.IThreadFactory_createNewThread(priority, nameFragment, this);
                if (fExecutionThread.isAlive() || fExternalThreadAttemptedToStart) 
                {
                    throw new System.Threading.ThreadStateException("The thread factory: " + threadFactory + " attempted to start the execution thread itself.");
                }
                // This must be set after the factory returns and before start(), so the real
                // thread passes doInitialChecks.
                fIsExecuting = true;
                try 
                {
                    fExecutionThread.start();
                } 
                catch (System.ApplicationException e) 
                {
                    // The active threads are printed to stderr before the error propagates.
                    ThreadGlue[] threads = new ThreadGlue[ThreadGlue.activeCount()];
                    ThreadGlue.enumerate(threads);
                    System.Console.Error.WriteLine("Caught OutOfMemoryException: Dumping threads");
                    for (int i = 0; i < threads.Length; i++) 
                    {
                        System.Console.Error.WriteLine("  Running thread " + i + ": " + threads[i]);
                    }
                    throw e;
                }
                try 
                {
                    // Holding lock(this) here makes a concurrent start or stop(int) wait until the
                    // child has done its checks. An interrupt returns without waiting.
                    fLetChildThreadDoInitialChecks.acquire();
                } 
                catch (System.Threading.ThreadInterruptedException) 
                {
                }
            }
        }

        public void stop(bool blockUntilFinished) 
        {
            // Unlike stop(int), this runs without lock(this).
            if (isExecuting()) 
            {
                lock (fSynch) 
                {
                    // The flag is cleared before the interrupt, so doTask sees isExecuting() false
                    // when it wakes.
                    fIsExecuting = false;
                }
                interruptExecutionIfNonReentrant();
                if (blockUntilFinished) 
                {
                    // Waits up to int.MaxValue milliseconds, which is effectively unbounded.
                    blockUntilExecutionFinished(int.MaxValue);
                }
            }
        }

        public void stop(int blockTime) 
        {
            lock (this) 
            {
                if (isExecuting()) 
                {
                    lock (fSynch) 
                    {
                        fIsExecuting = false;
                    }
                    interruptExecutionIfNonReentrant();
                    blockUntilExecutionFinished(blockTime);
                }
            }
        }

        /// <summary>This method is provided so that clients of this service object can determine whether or not the service has been
        /// stopped.  Modifications to the isExecuting member variable are internally synchronized.  Call to this method
        /// are not explicitly synchronized and therefore invocation of this method is not guaranteed to return a result
        /// consistent with the results of start() and stop() invocations.
        /// </summary>
        public bool isExecuting() 
        {
            return fIsExecuting;
        }

        /// <summary>This method is the work horse of this class, and should <b>not</b> be invoked outside of this class.
        /// Although it is declared public it is being done so to support framework level polymorphism only.
        /// </summary>
        public virtual void run() 
        {
            try 
            {
                doInitialChecks();
            } 
            finally 
            {
                // Released in finally so start() never stays blocked, even when the checks throw.
                fLetChildThreadDoInitialChecks.release();
            }
            try 
            {
                doTask();
            } 
            finally 
            {
                // Cleared whether doTask returns or throws, so isExecuting() reports false
                // afterwards.
                lock (fSynch) 
                {
                    fIsExecuting = false;
                }
            }
        }
		
		/// <summary>This method synchronizes the invoking thread with the execution thread.
		/// If called from the execution thread, this method does <b>not</b> block.
		/// </summary>
		protected internal void  blockUntilExecutionFinished(int blockTime)
		{
			// The execution thread never joins itself, since that join could only return on
			// timeout.
			if (!isInvokingThreadSameAsExecutionThread())
			{
				try
				{
					// Waits at most blockTime milliseconds; an interrupt ends the wait silently.
					fExecutionThread.join(blockTime);
				}
				catch (System.Threading.ThreadInterruptedException)
				{
				}
			}
		}
		
        /// <summary>This method exists so that subclasses can determine from which (java.lang.Thread) thread
        /// they are running
        /// </summary>
		protected internal bool isInvokingThreadSameAsExecutionThread()
		{
            return ThreadGlue.currentThread() == fExecutionThread;
		}
		
		protected internal abstract void  doTask();
		
		private void  interruptExecutionIfNonReentrant()
		{
			// A thread stopping itself is not interrupted, so its own doTask is not disturbed.
			if (!isInvokingThreadSameAsExecutionThread())
			{
				fExecutionThread.interrupt();
			}
		}

        private void doInitialChecks() 
        {
            if (!isExecuting()) 
            {
                fExternalThreadAttemptedToStart = true;
                throw new System.SystemException("run() should not be invoked directly.");
            }
        }
	}
}
