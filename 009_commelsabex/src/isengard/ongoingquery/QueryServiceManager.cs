/*
 * Concrete query service manager built on a ConcurrentHashMap of queries, a reentrant
 * writer-preference read/write lock and a DirectExecutor. Each notification runs in the thread
 * that triggers it.
 */
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.EDU.oswego.cs.dl.util.concurrent;
using com.melsabex.isengard.postoffice;
using System.Threading;

namespace com.melsabex.isengard.ongoingquery
{
    public class QueryServiceManager : AbstractQueryServiceManager
    {

        public QueryServiceManager(PostOffice po) : base(po)
        {
            notifier = new DirectExecutor();

        }
        protected internal override void runNotification(RunnableGlue command)
        {
            try
            {
                // DirectExecutor runs the command on the calling thread. If it reports an
                // interrupt instead, that notification is dropped without error.
                notifier.execute(command);
            }
            catch (ThreadInterruptedException)
            {
            }
        }

        protected internal override MapGlue getQueries()
        {
            return queries;
        }

        private Executor notifier;
        private MapGlue queries = new ConcurrentHashMap();
        /// <summary>
        /// Writer preference means new readers wait once a writer is waiting. Reentrancy lets a
        /// thread that already holds the read lock take it again.
        /// </summary>
        private ReadWriteLock stateLock = new ReentrantWriterPreferenceReadWriteLock();

        public override void acquireReadStateLock()
        {
            stateLock.readLock().acquire();
        }

        public override void releaseReadStateLock()
        {
            stateLock.readLock().release();
        }

        public override void acquireWriteStateLock()
        {
            stateLock.writeLock().acquire();
        }

        public override void releaseWriteStateLock()
        {
            stateLock.writeLock().release();
        }
    }
}
