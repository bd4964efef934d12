using System;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.thread;
namespace com.melsabex.util.task
{
	/// <summary> ATask provides the core capabilities for a task, including 
	/// the progression of the task, the completion of the task, and 
	/// the notification of the results.
	/// </summary>
	public abstract class ATask : ITask
	{
		/// <summary>
		/// Queue access and state changes use separate lock objects, so setting the execution queue
		/// never waits on a state transition.
		/// </summary>
		private System.Object fQueueLock;
		private System.Object fStateLock;
		
		#region Fields
						private const System.String kTaskThreadName = "Task Thread";
				
		/// <summary> Indicates the task has not yet started the processing.</summary>
		protected internal const int kNewState = 0;
		
		/// <summary> Indicates that the task processing is underway.</summary>
		protected internal const int kRunningState = 1;
		
		/// <summary> Indicates that the task processing has finished without an 
		/// exception being thrown.
		/// </summary>
		protected internal const int kFinishedState = 2;
		
		/// <summary> Indicates that the task processing has finished with 
		/// an exception being encountered.
		/// </summary>
		protected internal const int kExceptionState = 3;
		
		private const System.String kNoCurrentTaskThread = "There is not a current task thread";
		
		/// <summary> Represents the state of the task.</summary>
		private int fState;
		
		/// <summary> Holds the thread the task is running in.</summary>
		private ThreadGlue fTaskThread;

		private VectorGlue fTaskCompletionHandlers;
		
		private TaskException fTaskException;
		
		private IExecutionQueue fExecutionQueue;
		#endregion

		#region Constructors
		/// <summary>
		/// Runs before initialize() so the lock objects exist before any state is touched.
		/// </summary>
		private void  InitBlock()
		{
			fQueueLock = new TaskQueueLock();
			fStateLock = new TaskStateLock();
		}
		/// <summary>
		/// The task starts in the new state with no thread and no exception.
		/// </summary>
		public ATask()
		{
			InitBlock();
			initialize();
		}
		#endregion
		#region Useful setters and getters
		private System.Object getQueueLock()
		{
			return fQueueLock;
		}
		/// <summary> Allow subclasses to overide the default fStateLock value in case they want
		/// to use their own object for synchronization. This means that state checking
		/// is no longer based solely on the fStateLock, but on the subclasses 
		/// MyStateLock object as well. 
		/// </summary>
		/// <returns> the object that the subclass wants to use as its synchronization
		/// object for state checking
		/// </returns>
		protected internal virtual System.Object getStateLock()
		{
			return fStateLock;
		}
		#endregion
		
		#region Initialization methods
		/// <summary> Sets the task to a new state, clearing its thread and any
		/// exception it encountered.
		/// </summary>
		protected internal virtual void  initialize()
		{
			fState = kNewState;
			fTaskThread = null;
			fTaskException = null;
		}
		#endregion
		
		#region Lifecycle methods
		
		/// <summary> Starts the task processing. doTask() is invoked on a separate, non-daemon,
		/// thread. If the task is already started, a TaskAlreadyStartedException is thrown.
		/// </summary>
		public virtual void  ITask_startTask()
		{
			// Every overload ends up in the factory overload. The monitor on this is re-entrant,
			// so the nested locks do not block.
			lock (this)
			{
				ITask_startTask(kTaskThreadName, false);
			}
		}
		/// <summary> Starts the task processing. doTask() is invoked on a separate
		/// thread. If the task is already started, a TaskAlreadyStartedException is thrown.
		/// </summary>
		/// <param name="isDaemon">if the task should be run a daemon thread or not
		/// </param>
		public virtual void  ITask_startTask(bool isDaemon)
		{
			lock (this)
			{
				ITask_startTask(kTaskThreadName, isDaemon);
			}
		}
		
		/// <summary> Starts the task processing. doTask() is invoked on a separate
		/// thread. If the task is already started, a TaskAlreadyStartedException is thrown.
		/// </summary>
		/// <param name="isDaemon">if the task should be run a daemon thread or not
		/// </param>
        public virtual void ITask_startTask(System.String name, bool isDaemon)
        {
            lock (this)
            {
                ITask_startTask(name, new DefaultThreadFactory(isDaemon));
            }
        }
		
		/// <summary> Starts the task processing. doTask() is invoked on a separate
		/// thread. If the task is already started, a TaskAlreadyStartedException is thrown.
		/// </summary>
		/// <param name="factory">the factory for creating the thread
        /// </param>
        public virtual void ITask_startTask(System.String name, IThreadFactory factory)
		{
			lock (this)
			{
				// A non-null thread means the task was started. Only initialize() clears it, so a
				// task runs again only after ITask_resetTask().
				if ( fTaskThread != null)
				{
					throw new TaskAlreadyStartedException();
				}
                // The thread is created and started while holding the lock, so two concurrent
                // calls cannot both start a thread.
                fTaskThread = factory.IThreadFactory_createNewThread(name, new CoreTask(this));
                fTaskThread.start();
			}
		}
		
		/// <summary> Returns true if the task is started or false if the task is not started.
		/// </summary>
		/// <returns> true if the task has been started, false otherwise
		/// </returns>
		public virtual bool ITask_isStarted()
		{
			// This stays true after the task completes, until a reset clears the thread.
			return fTaskThread != null;
		}

        /// <summary> Determines if the task finished successfully or not</summary>
        /// <returns> true if the task finished successfully, false otherwise</returns>
        public virtual bool ITask_wasSuccessful()
        {
            return (getState() == kFinishedState);
        }

        /// <summary> Determines if the task failed or not</summary>
        /// <returns> true if the task was a failure, false otherwise</returns>
        public virtual bool ITask_wasFailed()
        {
            return (getState() == kExceptionState);
        }

        /// <summary> Determines if the task is at an end state</summary>
        /// <returns> true if the task is completed, false otherwise</returns>
		public virtual bool ITask_isCompleted()
		{
			int state = getState();
			return isFinishedState(state);
		}
		
		/// <summary> Returns any exception that was thrown by the task</summary>
		/// <returns> the exception the task encountered
		/// </returns>
		public virtual TaskException ITask_getException()
		{
			return fTaskException;
		}
		#endregion
		
		#region Task Methods
		
		/// <summary> Performs a reset of the task via the initialize() method.
		/// 
		/// </summary>
		/// <exception cref="TaskStillRunningException"> If the task has already started but is not finished, a 
		/// TaskStillRunningException will be thrown.
		/// </exception>
		public virtual void  ITask_resetTask()
		{
			lock (getStateLock())
			{
				// A reset is allowed when the task was never started or has reached an end state.
				// It is refused only while the task is started and still new or running.
				if (ITask_isStarted() && !ITask_isCompleted())
				{
					throw new TaskStillRunningException();
				}
				// Clears the thread and exception but keeps the completion handlers and the
				// execution queue.
				initialize();
			}
		}
		#endregion
		#region Notification methods
		/// <summary> Allows clients to be notified when the task completes. Completion is 
		/// defined as any way the task ends - finished normally, threw an exception 
		/// that it didn't catch, or was stopped.
		/// 
		/// </summary>
		/// <param name="taskCompletionHandler">the object to be notified when the task ends
		/// </param>
		public virtual void  ITask_addTaskCompletionHandler(ITaskCompletionHandler taskCompletionHandler)
		{
			lock (this)
			{
				if (fTaskCompletionHandlers == null)
				{
					// The list is created on first use. Duplicates are kept, so a handler added
					// twice is notified twice.
					fTaskCompletionHandlers = new VectorGlue(1);
				}
				fTaskCompletionHandlers.add(taskCompletionHandler);
			}
		}
		
		/// <summary> Notifies all the interested parties of the task's completion.</summary>
		internal virtual void  notifyTaskCompletionHandlers()
		{
			// This is called on the task thread after the end state is set. Handlers are notified
			// in the order they were added.
			if (fTaskCompletionHandlers != null)
			{
				EnumerationGlue enumeration = fTaskCompletionHandlers.elements();
				while (enumeration.hasMoreElements())
				{
					ITaskCompletionHandler handler = (ITaskCompletionHandler) enumeration.nextElement();
					notifyCompletionHandler(handler);
				}
			}
		}
		
		/// <summary> Called as part of the cleanup after the task processing has completed to
		/// notify the handler based on the internal state of the task.
		/// </summary>
		/// <param name="handler">the completion handler of the task
		/// </param>
		protected internal virtual void  notifyCompletionHandler(ITaskCompletionHandler handler)
		{
			// A task still new or running produces no callback.
			switch (getState())
			{
				
				case kFinishedState: 
					handler.ITaskCompletionHandler_taskFinished();
					break;
				
				case kExceptionState: 
					handler.ITaskCompletionHandler_taskFailed(fTaskException);
					break;
				}
		}
		#endregion
		
		#region State Methods
		/// <summary> Determines if the state is a valid value</summary>
		/// <param name="state">the state to test for validity
		/// </param>
		/// <returns> the supplied state value is a known value
		/// </returns>
		protected internal virtual bool isValidState(int state)
		{
			// Valid states are the contiguous range 0 (new) to 3 (exception).
			return (state >= kNewState) && (state <= kExceptionState);
		}
		#endregion
		
		#region Priority methods
		/// <summary> Returns the normal priority of the thread that the 
		/// task is currently using.
		/// </summary>
		/// <Exception> ArgumentException if no task is currently running.
		/// </Exception>
        /// <returns> the task thread's priority</returns>
		protected internal virtual int getPriority()
		{
			// Throws while no thread exists, that is before start or after a reset.
			lock (this)
			{
				if (fTaskThread == null)
				{
					throw new System.ArgumentException(kNoCurrentTaskThread);
				}
				return fTaskThread.getPriority();
			}
		}
		
		/// <summary> Allows clients to set the priority of the thread that the task 
		/// is executing in. The highest possible priority is MAX_PRIORITY, 
		/// the lowest possible priority value is MIN_PRIORITY, normal 
		/// priority is represented by NORM_PRIORITY. The priority level in 
		/// effect now is "max(min(priority, group.getMaxPriority())" and 
		/// will be used if that is less than any currently executing task 
		/// thread.
		/// 
		/// </summary>
		/// <Exception> ArgumentException if no task is currently running.
		/// </Exception>
		/// <param name="newPriority">the new task priority.
		/// </param>
		protected internal virtual void  setPriority(int newPriority)
		{
			lock (this)
			{
				if (fTaskThread == null)
				{
					throw new System.ArgumentException(kNoCurrentTaskThread);
				}
				fTaskThread.setPriority(newPriority);
			}
		}
		#endregion
		
		#region Task processing methods
		/// <summary> doTask provides the thread's processing. This method is called 
		/// on the thread that the task is running in and should not be 
		/// directly called. You may use the provided startTask method which will
		/// invoke the doTask method internally.
		/// </summary>
		/// <exception cref="TaskException"> Any exception thrown while 
		/// processing the task.
		/// </exception>
		protected internal abstract void  doTask();
		/// <summary> Interrupts the task. This method is provided in the abstract class
		/// as a convenience.
		/// </summary>
		protected internal virtual void  interruptTask()
		{
			lock (this)
			{
				if (fTaskThread == null)
				{
					throw new System.ArgumentException(kNoCurrentTaskThread);
				}
				fTaskThread.interrupt();
			}
		}
		#endregion
		
		#region Task end methods
		
		/// <summary> Called on the thread that the task is running in when the task itself 
		/// catches an exception.
		/// 
		/// </summary>
		/// <param name="te">the exception that the task encountered
		/// </param>
		protected internal virtual void  recordException(TaskException te)
		{
			// The exception is stored before the state changes, so a thread woken by the state
			// change can read it.
			fTaskException = te;
			lock (getStateLock())
			{
				setState(kExceptionState);
			}
		}
		
		/// <summary> When the task has completed normally, this should be called on the
		/// thread it's running in.
		/// </summary>
		protected internal virtual void  forceFinished()
		{
			lock (getStateLock())
			{
				int state = getState();
				// A task already in an end state keeps it, so an exception state is never turned
				// into finished.
				if ( !isFinishedState(state))
				{
					setState(kFinishedState);
				}
			}
		}
		#endregion
		
		#region State setters and getters
		
		/// <summary> Sets the task's state to running if it has not started processing yet.
		/// This method has no effect if the task has already started.
		/// </summary>
		protected internal virtual void  setAsRunning()
		{
			lock (getStateLock())
			{
				int state = getState();
				// Only the new state moves to running. Repeated calls, or calls after the task
				// ends, do nothing.
				if (state == kNewState)
				{
					setState(kRunningState);
				}
			}
		}
		
		/// <summary> Sets the task state to the state indicated by state if the state is one
		/// of the known state values.
		/// </summary>
		protected internal virtual void  setState(int state)
		{
			// Unknown values are ignored silently. Callers in this class hold the state lock,
			// which the wake-up of waiters runs under.
			if (isValidState(state))
			{
				fState = state;
                ObjectSyncUtilities.notifyAll(getStateLock()); 
			}
		}
		
		/// <summary> Gets the current state of the task. If no setState invocations have
		/// been sent, initialize() has been invoked.
		/// 
		/// </summary>
		/// <seealso cref="setState">
		/// </seealso>
		protected internal virtual int getState()
		{
			return fState;
		}
		
		/// <summary> Determines if the indicated state is a finished state</summary>
		/// <returns> If the state is a finished state (either ABNORMAL or NORMAL), true. 
		/// Otherwise false.
		/// </returns>
		protected internal virtual bool isFinishedState(int state)
		{
			return ((state == kFinishedState) || (state == kExceptionState));
		}
		#endregion
		/// <summary> Sets the IExecutionQueue that the task should be placed in when invoked.</summary>
		public virtual void ITask_setExecutionQueue(IExecutionQueue queue)
		{
			lock (getQueueLock())
			{
				fExecutionQueue = queue;
			}
		}
		
		/// <summary> Get the IExecutionQueue that the task was placed in when invoked.</summary>
		public virtual IExecutionQueue ITask_getExecutionQueue()
		{
			lock (getQueueLock())
			{
				// A default asynchronous queue is created on first read if none was set.
				if (fExecutionQueue == null)
				{
					fExecutionQueue = new AsynchExecutionQueue();
				}
			}
			return fExecutionQueue;
		}
		
		private sealed class TaskQueueLock
		{
		}
		private sealed class TaskStateLock
		{
		}

        /// <summary>
        /// The runnable body of the task thread.
        /// </summary>
        private class CoreTask : RunnableGlue
        {
            private void InitBlock(ATask enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            private ATask enclosingInstance;
            public ATask Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }
            public CoreTask(ATask enclosingInstance)
            {
                InitBlock(enclosingInstance);
            }
            public virtual void  run()
            {
                try
                {
                    // The order is fixed: running, the subclass work, then finished. forceFinished
                    // does not override an exception state.
                    Enclosing_Instance.setAsRunning();
                    Enclosing_Instance.doTask();
                    Enclosing_Instance.forceFinished();
                }
                catch (TaskException te)
                {
				    Enclosing_Instance.recordException(te);
                }
                catch (System.Exception)
                {
                    // Any other exception ends the task in the exception state too, and then goes
                    // on to the thread, which reports it as before.
                    Enclosing_Instance.recordException(null);
                    Enclosing_Instance.notifyTaskCompletionHandlers();
                    throw;
                }

                // Tell the completion listener that we are done.
                Enclosing_Instance.notifyTaskCompletionHandlers();

            }
		}
	}
}
