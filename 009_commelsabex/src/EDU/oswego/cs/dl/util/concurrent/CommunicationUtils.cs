/*
 * Declares a small set of concurrency contracts: put and take endpoints that channels and bounded
 * channels combine, a Sync lock with acquire, timed attempt and release, a read/write lock, and
 * hooks for running a RunnableGlue and creating threads from one.
 */
using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.EDU.oswego.cs.dl.util.concurrent
{
    //
    // Interface BoundedChannel
    //
    public interface BoundedChannel : Channel, Puttable, Takable
    {
        new int capacity();
    }

    //
    // Interface Channel
    //
    public interface Channel : Puttable, Takable
    {
        new object peek();
    }

    //
    // Interface Executor
    //
    public interface Executor
    {
        void execute(RunnableGlue command);
    }

    //
    // Interface Puttable
    //
    public interface Puttable
    {
        void put(object item);
        bool offer(object item, long msecs);
    }

    //
    // Interface ReadWriteLock
    //
    public interface ReadWriteLock
    {
        /// <summary>
        /// Each lock handed out is itself a Sync, so the read and write sides use the same acquire,
        /// attempt and release calls.
        /// </summary>
        Sync readLock();
        Sync writeLock();
    }

    //
    // Interface Sync
    //
    public interface Sync
    {
        void acquire();
        bool attempt(long msecs);
        void release();
    }

    //
    // Interface Takable
    //
    public interface Takable
    {
        object take();
        object poll(long msecs);
    }

    //
    // Interface ThreadFactory
    //
    public interface ThreadFactory
    {
        ThreadGlue newThread(RunnableGlue command);
    }
}
