/*
 * Declares a queue of runnables with enqueue and enqueue-and-wait, start, pause and stop controls,
 * draining, syncing with the queue, a size cap and debugging hooks.
 */
using System.Runtime.ConstrainedExecution;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.util.concurrent
{
    public interface IExecutionQueue 
    {
        void IExecutionQueue_enqueue(RunnableGlue item);

        void IExecutionQueue_enqueueAndWait(RunnableGlue item);

        void IExecutionQueue_stop();

        void IExecutionQueue_drainAndStop();

        void IExecutionQueue_start();

        void IExecutionQueue_pause();

        /// <summary>
        /// Returns the drained items as a list.
        /// </summary>
        ListGlue IExecutionQueue_drain();

        void IExecutionQueue_syncWithQueue();

        void IExecutionQueue_setMaxQueueSize(int upperLimit);

        void IExecutionQueue_setQueueDebuggingFeature(string whichFeature, string logMessage, object parameter);
    }
}
