/*
 * Runs submitted executable items one at a time on a background task thread, using the pause and
 * cancel states inherited from AAsynchTask. Each submission is wrapped in a new WrapperItem and
 * put in a BlockingQueue. doTask dequeues it, runs or aborts it, then calls notifyAll on that
 * wrapper, which releases a caller blocked in addExecutableItemAndWait. Cancel and pause requests
 * set the state and then interrupt the task thread, so a blocked dequeue wakes and the loop reads
 * the new state.
 */
using System;
using com.melsabex.util.feedback;
using com.melsabex.util.text;
using com.melsabex.util.adt;
using com.melsabex.util.thread;
using com.melsabex.dotnetglue.java.lang;
using System.Threading;

namespace com.melsabex.util.task
{
    /// <summary>
    /// An execution queue is a simple task used by clients to execute
    /// items in the background, concurrently with the client thread's
    /// other operations.  This is the primary mechanism of sending
    /// messages from one asynchronous entity to another, concurrently.
    /// </summary>
    public class AsynchExecutionQueue : AAsynchTask, IExecutionQueue
    {
        /// <summary>
        /// Constants - properties of new thread
        /// </summary>
        private const System.String kDefaultName = "Asynchronous Execution Queue";

        /// <summary>
        /// Each submission gets its own wrapper, so the monitor that doTask and cancelItem notify,
        /// and that addExecutableItemAndWait waits on, belongs to that one submission rather than
        /// to the caller's item object.
        /// </summary>
        private sealed class WrapperItem : IExecutableItem
        {
            private IExecutableItem fItem;

            public WrapperItem(IExecutableItem item)
            {
                fItem = item;
            }

            public bool IExecutableItem_shouldStillExecute()
            {
                return fItem.IExecutableItem_shouldStillExecute();
            }

            public void IExecutableItem_executionAborted()
            {
                fItem.IExecutableItem_executionAborted();
            }

            public void IExecutableItem_execute()
            {
                fItem.IExecutableItem_execute();
            }
        }

        /// <summary>
        /// Does nothing when executed. syncWithQueue submits one and waits, so that call returns
        /// once the task thread has taken the marker off the queue and run or aborted it.
        /// </summary>
        private sealed class MarkerItem : ASimpleExecutableItem
        {
            public MarkerItem()
            {
            }

            public override void IExecutableItem_execute()
            {
                // just a wait-object, do not execute
            }
        }

        private IModuleFeedbackChannel fFeedback;

        private IStringLocalizer fLocalizer;

        private IThreadFactory fThreadFactory;

        private BlockingQueue fInternalQueue;

        private System.String fName;

        /// <summary>
        /// Held by enqueue around its completion check and insert, and by doTask while it drains
        /// the queue on cancel. An item therefore either lands before the drain and is aborted by
        /// it, or sees the completed state and is aborted directly.
        /// </summary>
        private readonly System.Object fStopLock = new System.Object();

        public AsynchExecutionQueue():
            this(kDefaultName, (IModuleFeedbackChannel) null, (IStringLocalizer) null, (IThreadFactory) null, true)
        {

        }

        public AsynchExecutionQueue(System.String name):
            this(name, (IModuleFeedbackChannel) null, (IStringLocalizer) null, (IThreadFactory) null, true)
        {
        }

        public AsynchExecutionQueue(string name, IModuleFeedbackChannel feedback, IStringLocalizer localizer):
            this(name, feedback, localizer, (IThreadFactory) null, true)
        {
        }

        public AsynchExecutionQueue(string name, IModuleFeedbackChannel feedback, IStringLocalizer localizer, bool shouldStart):
            this(name, feedback, localizer, (IThreadFactory) null, shouldStart)
        {
        }

        public AsynchExecutionQueue(System.String name, IModuleFeedbackChannel feedback, IStringLocalizer localizer, IThreadFactory factory):
            this(name, feedback, localizer, factory, true)
        {
        }

        /// <summary>
        /// The BlockingQueue is built before start, so items can be queued even when shouldStart is
        /// false; the state is not completed yet, so enqueue accepts them and they wait until start
        /// runs doTask.
        /// </summary>
        public AsynchExecutionQueue(System.String name, IModuleFeedbackChannel feedback, IStringLocalizer localizer, IThreadFactory factory, bool shouldStart)
        {
            fName = name;
            fFeedback = feedback;
            fLocalizer = localizer;
            fThreadFactory = factory;

            fInternalQueue = new BlockingQueue(fName, fFeedback);

            try
            {
                if (shouldStart)
                {
                    start();
                }
            }
            catch (TaskAlreadyStartedException)
            {
                // can't happen - first time running task.
            }
        }

        public virtual void start()
        {
            // With a factory, the base start receives the name plus " Execution" together with the
            // factory; otherwise it receives fName and true as the daemon flag, as in
            // AAsynchTask.ITask_startTask(bool).
            if (fThreadFactory != null)
            {
                base.ITask_startTask(fName + " Execution", fThreadFactory);
                return;
            }

            base.ITask_startTask(fName, true);
        }

        private bool hasFeedbackAndLocalizer()
        {
            return fFeedback != null && fLocalizer != null;
        }

        private IModuleFeedbackChannel getModuleFeedback()
        {
            return fFeedback;
        }

        private IStringLocalizer getStringLocalizer()
        {
            return fLocalizer;
        }


        public virtual void setMaxQueueSize(int limit)
        {
            fInternalQueue.setLimit(limit);
        }

        public virtual void setQueueDebuggingFeature(System.String whichFeature, System.String logMessage, System.Object parameter)
        {
            fInternalQueue.setDebuggingFeature(whichFeature, logMessage, parameter);
        }

        protected internal override void doTask()
        {
            IExecutableItem currentItem = null;

            while (true)
            {
                // Blocks here for as long as the state is paused.
                IInterruptSource_pauseIfNecessary();

                // On cancel, the queue is drained under fStopLock, which aborts and notifies every
                // item left. The state is then set to cancelled and doTask returns, ending the
                // thread.
                if (IInterruptSource_shouldStop())
                {
                    lock (fStopLock)
                    {
                        clearQueue();
                    }
                    IInterruptSource_hasCancelled();
                    return ;
                }

                try
                {
                    // Blocks until an item arrives. An interrupt from cancel or pause surfaces as
                    // ThreadInterruptedException, caught at the bottom of the loop, and the loop
                    // then re-checks pause and cancel.
                    currentItem = (IExecutableItem) fInternalQueue.interruptableDequeue();
                    try
                    {
                        // An item whose shouldStillExecute returns false is aborted instead of
                        // run, and its waiter is still notified by the finally block.
                        if (currentItem.IExecutableItem_shouldStillExecute())
                        {
                            currentItem.IExecutableItem_execute();
                        }
                        else
                        {
                            currentItem.IExecutableItem_executionAborted();
                        }
                    }
                    catch (System.Exception e)
                    {
                        // Any exception from the item is swallowed so the loop goes on to the next
                        // item; this includes an interrupt that arrives during execute. The
                        // exception is reported only when both feedback and localizer were given.
                        if (hasFeedbackAndLocalizer())
                        {
                            getModuleFeedback().warn(getStringLocalizer().IStringLocalizer_getLocalizedString("Asynch_Execution_Queue_Item_Execution_Failed"));
                            getModuleFeedback().error(e);	
                        }
                    }
                    finally
                    {
                        // This is the same wrapper monitor that addExecutableItemAndWait holds
                        // from before enqueue until it waits, so this notify cannot run before
                        // that caller is waiting.
                        lock (currentItem)
                        {
                            // notify that it is done, even if it failed
                            ObjectSyncUtilities.notifyAll(currentItem);
                            currentItem = null;
                        }
                    }
                }
                catch (System.Threading.ThreadInterruptedException)
                {
                    // just go on from here.
                }
            }
        }

        /// <summary>
        /// Once the task has completed (finished or cancelled), the item is aborted at once and
        /// false is returned, so addExecutableItemAndWait does not wait. Otherwise the queue's own
        /// enqueue result is returned.
        /// </summary>
        private bool enqueue(IExecutableItem item)
        {
            lock (fStopLock)
            {
                if (!ITask_isCompleted())
                {
                    return fInternalQueue.enqueue(item);
                }
            }
            cancelItem(item);
            return false;
        }

        /// <summary>
        /// Uses the plain dequeue and loops until isEmpty, retrying after any interrupt, so every
        /// remaining item is aborted and its waiter notified.
        /// </summary>
        private void  clearQueue()
        {
            while (!fInternalQueue.isEmpty())
            {
                try
                {
                    IExecutableItem item = (IExecutableItem) fInternalQueue.dequeue();
                    cancelItem(item);
                }
                catch (System.Threading.ThreadInterruptedException)
                {
                    // keep emptying
                }
            }
        }

        /// <summary>
        /// Exceptions from executionAborted are swallowed. With feedback and localizer present, the
        /// warning text is sent only when verbose is enabled, while the exception itself always
        /// goes to verbose.
        /// </summary>
        private void cancelItem(IExecutableItem item)
        {
            try
            {
                item.IExecutableItem_executionAborted();
            }
            catch (System.Exception e)
            {
                if (hasFeedbackAndLocalizer())
                {
                    if (getModuleFeedback().isVerboseEnabled())
                    {
                        getModuleFeedback().warn(getStringLocalizer().IStringLocalizer_getLocalizedString("Asynch_Execution_Queue_Cancel_Failed"));
                    }
                    getModuleFeedback().verbose(e);
                }
            }
            finally
            {
                lock (item)
                {
                    // notify failure or success
                    ObjectSyncUtilities.notifyAll(item);
                }
            }
        }

        public virtual void IExecutionQueue_addExecutableItem(IExecutableItem item)
        {
            this.enqueue(new WrapperItem(item));
        }

        public virtual void IExecutionQueue_addExecutableItemAndWait(IExecutableItem item)
        {
            WrapperItem waitItem = new WrapperItem(item);
            // The wrapper's lock is taken before enqueue, so the task thread's notify must wait
            // until this thread releases the lock inside wait. An interrupt of this thread ends
            // the wait early without error.
            lock (waitItem)
            {
                // queue and wait only if not cancelled
                if (this.enqueue(waitItem))
                {
                    try
                    {
                        ObjectSyncUtilities.wait(waitItem);		// wait for item to be executed		
                    }
                    catch (System.Threading.ThreadInterruptedException)
                    {
                    }
                }
            }
        }

        public virtual void IExecutionQueue_syncWithQueue()
        {
            IExecutionQueue_addExecutableItemAndWait(new MarkerItem());
        }

        public virtual void IExecutionQueue_stop()
        {
            this.IInterruptableTask_cancelAsynch();
        }

        public override void IInterruptableTask_cancelAsynch()
        {
            // After the state is set to cancelled, interrupting the task thread wakes a blocked
            // dequeue, so doTask reaches its cancel check instead of waiting for the next item.
            base.IInterruptableTask_cancelAsynch();
            interruptTask();
        }

        /// <summary>
        /// The base asynchronous cancel has already set the cancelled state, so the base
        /// synchronous cancel finds cancel() false but wasCancelled true and still waits for
        /// fHasEnded. On an already finished queue both are false, and it returns at once.
        /// </summary>
        public override void IInterruptableTask_cancelSynch()
        {
            // try and cancel normally
            base.IInterruptableTask_cancelAsynch();

            // this is the crux of the difference between synch and asynch .
            // asynch only sets the local variable to show cancelled - it does
            // not actually shut look into the level of checking for internalQueue's 
            // emptiness.  The task will spontaneously complete as soon as the 
            // internal queue is wrapped up.  Here we will force this to speed 
            // things up.
            this.interruptTask();

            // don't know what state we are in - so let's always wait for task
            // to finish.
            base.IInterruptableTask_cancelSynch();
        }

        public override void IInterruptableTask_pauseAsynch()
        {
            // The base call only moves running to paused; the interrupt then wakes a blocked
            // dequeue so the thread parks in pauseIfNecessary.
            base.IInterruptableTask_pauseAsynch();
            interruptTask();
        }

        public override void IInterruptableTask_pauseSynch()
        {
            // try and pause normally
            base.IInterruptableTask_pauseAsynch();

            // wake the task thread so that it notices the pause request.
            this.interruptTask();

            // wait for the task to actually pause.
            base.IInterruptableTask_pauseSynch();
        }
    }
}
