using System;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.util.feedback;

namespace com.melsabex.util.task
{
    /// <summary>
    /// An instance of an implementation of this class is a task that we execute asynchronously
    /// on a separate thread.  This class and its subclasses can be used either as a concrete
    /// implementation only if the method doTask() (or execute() in the 
    /// Runnable interface implementation) is overridden to do something useful.  
    /// Alternatively, the class may be extended by external classes and passed into 
    /// objects that use the Runnable interface to execute some abstract task.  
    /// 
    /// To execute an asynch task that runs something on a separate thread, create 
    /// the task object, then call start() to start it running in the background.
    /// startTask(boolean) and startTask(ThreadFactory) allow settings of
    /// the daemon-nature of the thread, as well as its ID.
    /// 
    /// An asynchronous task can be in one of th following possible states:
    /// [incomplete - ] not started
    /// running
    /// pause requested (running)
    /// paused
    /// running (after resume)
    /// [complete - ] finished OR cancel requested (running) OR cancelled
    /// 
    /// Sequence chart of events in an AAsynchTask:
    /// 
    /// The synch client forks out a new thread that the task's doTask method is run
    /// in.  Now the Server is capable of running tasks asynchronously.
    /// 
    /// At this point the synchronous client can opt to wait until the task
    /// completes, or it can continue doing its own thing, and ask the server to 
    /// wait for the task to spontaneously complete itself.  The latter approach
    /// should be used only when the task is sure it will complete for some reason, 
    /// since there is no way to otherwise break the wait.
    /// 
    /// The client may also ask the server to pause or to cancel the task.  Either 
    /// of these actions may be done synchronously or asynchronously.  Cancellation
    /// of an operation typically is complete when the server detects that the 
    /// cancel method was called and that the global status is set to finished.  
    /// Pausing differs from cancelling in that the server will not have the status
    /// field set to pause until the internal task code determines where it is 'safe'
    /// to do so.  This places the burden of allowing pause on the implementer of
    /// the task's doTask method.  The client may also ask to 'resume' a paused
    /// task.
    /// 
    /// Finally when the task does finish (without being asked to cancel), the 
    /// doTask method should inform any user interface module of the successful
    /// completion.
    /// </summary>
    public abstract class AAsynchTask : ATask, IInterruptableTask, IInterruptSource
    {
        /// <summary>
        /// Constants - states that represent the task being cancelled of paused
        /// </summary>
        protected internal const int kPausedState = 4;

        /// <summary>
        /// Paused and cancelled extend the base states and are accepted by isValidState. Only
        /// cancelled counts as finished.
        /// </summary>
        protected internal const int kCancelledState = 5;

        /// <summary>
        /// Constants - properties of new thread
        /// </summary>
        private const System.String kTaskThreadName = "Asynchronous Task Thread";

        /// <summary>
        /// True only while the task thread is blocked in IInterruptSource_pauseIfNecessary;
        /// IInterruptableTask_pauseSynch waits for it.
        /// </summary>
        private bool fIsPaused;

        /// <summary>
        /// Set by the task thread once doTask has returned; IInterruptableTask_cancelSynch waits
        /// for it, as a cancelled task already counts as completed.
        /// </summary>
        private bool fHasEnded;

        /// <summary>
        /// status information about progress percentages
        /// </summary>
        private double fPercentage;

        private int fTotalCount;

        private int fCurrentCount;

        /// <summary>
        /// Build a new asynch task.  If the given task involves the
        /// execution of an external routine only - task must be 
        /// specified (should be a Runnable object)
        /// </summary>
        public AAsynchTask()
        {
            initialize();
        }

        protected internal override void initialize()
        {
            base.initialize();

            // do not report to exec queue by default
            ITask_setExecutionQueue(null);

            // -1 marks "no progress reported"; IInterruptableTask_hasProgressInfo tests for values
            // of zero or more.
            fPercentage = -1;
            fTotalCount = -1;
            fCurrentCount = -1;
            fHasEnded = false;
        }

        /// <summary>
        /// overriden so that only default start has task ID.   Do not over-ride.
        /// </summary>
        public override void ITask_startTask()
        {
            // Every default start uses the same thread name and a non-daemon thread.
            base.ITask_startTask(kTaskThreadName, false);
        }

        /// <summary>
        /// designed to override default daemon-ness, while keeping the thread ID constant.
        /// </summary>
        public override void ITask_startTask(bool isDaemon)
        {
            base.ITask_startTask(kTaskThreadName, isDaemon);
        }

        protected internal override void forceFinished()
        {
            // A cancelled or finished state is left as it is, so a cancellation is not overwritten
            // by finished.
            lock (getStateLock())
            {
                int state = getState();
                if (!isFinishedState(state))
                {
                    setState(kFinishedState);
                }
                fHasEnded = true;
                ObjectSyncUtilities.notifyAll(getStateLock());
            }
        }

        protected internal override bool isFinishedState(int state)
        {
            return base.isFinishedState(state) || (state == kCancelledState);
        }

        public virtual bool IInterruptableTask_hasProgressInfo()
        {
            return (fPercentage >= 0 || fTotalCount >= 0);
        }

        public virtual double IInterruptableTask_getProgressPercentage()
        {
            if (fPercentage >= 0)
            {
                return fPercentage;
            }

            if (fTotalCount >= 0)
            {
                // For example 3 of 12 gives 0.25. With counts of 0 and 0 the result is NaN.
                return (double) fCurrentCount / (double) fTotalCount;
            }

            return 0;
        }

        public virtual bool IInterruptableTask_wasCancelled()
        {
            return (getState()) == kCancelledState;
        }

        public virtual void IInterruptableTask_pauseAsynch()
        {
            // State changes are made under the state lock so they pair with the waits on that
            // lock.
            lock (getStateLock())
            {
                pause();
            }
        }

        public virtual void IInterruptableTask_pauseSynch()
        {
            lock (getStateLock())
            {
                if (pause())
                {
                    // Loops because wait returns on any notify or interruption; it exits once the
                    // task thread reports it is blocked, or the state leaves paused (finished,
                    // cancelled or resumed).
                    while (!fIsPaused && getState() == kPausedState)
                    {
                        try
                        {
                            ObjectSyncUtilities.wait(getStateLock());
                        }
                        catch (System.Threading.ThreadInterruptedException)
                        {
                            // do nothing if interrupted
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The caller must hold the state lock. Only running becomes paused, and false tells the
        /// caller not to wait.
        /// </summary>
        private bool pause()
        {
            int state = getState();
            if (state == kRunningState)
            {
                setState(kPausedState);
                return true;
            }

            return false;
        }

        public virtual void IInterruptableTask_resume()
        {
            lock (getStateLock())
            {
                int state = getState();
                // Resume acts only on a paused task; any other state is left unchanged.
                if (state == kPausedState)
                {
                    setState(kRunningState);
                }
            }
        }

        public virtual void IInterruptableTask_cancelAsynch()
        {
            lock (getStateLock())
            {
                cancel();
            }
        }

        public virtual void IInterruptableTask_cancelSynch()
        {
            lock (getStateLock())
            {
                if (cancel() || IInterruptableTask_wasCancelled())
                {
                    while (ITask_isStarted() && !fHasEnded && IInterruptableTask_wasCancelled())
                    {
                        // wait for completion
                        try
                        {
                            ObjectSyncUtilities.wait(getStateLock());
                        }
                        catch (System.Threading.ThreadInterruptedException)
                        {
                            // do nothing if interrupted
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The caller must hold the state lock. Not started, paused and running become cancelled;
        /// false means the task was already finished or cancelled.
        /// </summary>
        private bool cancel()
        {
            int state = getState();
            switch (state)
            {
                // not started
                case ITask_Fields.kUninitializedState:
                // paused
                case kPausedState:
                // running
                case kRunningState:
                    setState(kCancelledState);
                    return true;

                default:
                    break;
            }

            return false;
        }

        public virtual void IInterruptableTask_waitForTask()
        {
            lock (getStateLock())
            {
                // Interruptions are swallowed, so a waiting thread leaves only when the task
                // completes.
                while (!ITask_isCompleted())
                {
                    try
                    {
                        ObjectSyncUtilities.wait(getStateLock());
                    }
                    catch (System.Threading.ThreadInterruptedException)
                    {
                        // do nothing if interrupted
                    }
                }
            }
        }

        public virtual bool IInterruptableTask_isActive()
        {
            return ITask_isStarted() && !ITask_isCompleted();
        }

        /// <summary>
        /// IInterruptSource methods
        /// </summary>
        public virtual void IInterruptSource_setProgress(double percentage)
        {
            // Clamped to the range 0 to 1; for example 1.5 becomes 1 and -0.2 becomes 0.
            if (percentage < 0)
            {
                percentage = 0;
            }

            if (percentage > 1)
            {
                percentage = 1;
            }

            fPercentage = percentage;
        }

        public virtual void IInterruptSource_setProgress(int currentCount, int totalCount)
        {
            // Both counts are clamped to zero or more, with current no larger than total; for
            // example (15, 10) becomes (10, 10).
            if (totalCount < 0)
            {
                totalCount = 0;
            }

            if (currentCount < 0)
            {
                currentCount = 0;
            }

            if (currentCount > totalCount)
            {
                currentCount = totalCount;
            }

            fCurrentCount = currentCount;
            fTotalCount = totalCount;
        }

        public virtual void IInterruptSource_pauseIfNecessary()
        {
            // This methiod must only be called from the doTask() of the runtime thread.
            // If this method is not called that's OK; the task is not very interruptable,
            // but if this method is called must only be called from the doTask() method.

            // We give the UIThread a chance to reset the status
            // before we check it and permit this doTask method to 'run'.
            try
            {
                // Yields so other threads get a chance to change the state before it is checked.
                ThreadGlue.yield();
            }
            catch (System.Threading.ThreadInterruptedException e)
            {
                System.Console.WriteLine("\nASynchTask - IInterruptSource_pauseIfNecessary run() threw an ThreadInterruptedException\n{0}\n", e.ToString());
            }

            lock (getStateLock())
            {
                // Blocks until the state leaves paused, through either resume or cancel.
                while (getState() == kPausedState)
                {
                    fIsPaused = true;
                    try
                    {

                        // let anybody waiting on actions know that we are waiting
                        ObjectSyncUtilities.notifyAll(getStateLock());

                        // wait for somebody to 'resume' the thread
                        try
                        {
                            ObjectSyncUtilities.wait(getStateLock());
                        }
                        catch (System.Threading.ThreadInterruptedException)
                        {
                            // do nothing if interrupted
                        }
                    }
                    finally
                    {

                        // Reset in finally so the flag is true only while the thread is actually
                        // blocked.
                        fIsPaused = false;
                    }
                }
            }
        }

        public virtual bool IInterruptSource_shouldStop()
        {
            return (getState()) == kCancelledState;
        }

        public virtual void IInterruptSource_hasFinished()
        {
            lock (getStateLock())
            {
                setState(kFinishedState);
            }
        }

        public virtual void IInterruptSource_hasCancelled()
        {
            lock (getStateLock())
            {
                setState(kCancelledState);
            }
        }

        protected internal override bool isValidState(int state)
        {
            return base.isValidState(state) 
                || (state == kPausedState) 
                || (state == kCancelledState);
        }

        public override bool ITask_isCompleted()
        {
            return base.ITask_isCompleted() || (getState() == kCancelledState);
        }

        /// <summary>
        /// template callback method for handling completion events.
        /// </summary>
        protected internal override void notifyCompletionHandler(ITaskCompletionHandler handler)
        {
            // A cancelled task reports taskCancelled instead of the base completion notice.
            if (getState() == kCancelledState)
            {
                handler.ITaskCompletionHandler_taskCancelled();
                return;
            }

            base.notifyCompletionHandler(handler);
        }
        /// <summary>
        /// Overriden so that state can be reset.  Need to cancel tasks if they are running
        /// </summary>
        public override void ITask_resetTask()
        {
            lock (getStateLock())
            {
                // A running task is cancelled before its state is reinitialized. The state lock is
                // reentrant, so the nested lock in cancelSynch does not block.
                if (ITask_isStarted() && !ITask_isCompleted())
                {
                    IInterruptableTask_cancelSynch();
                }
                initialize();
            }
        }
    }
}
