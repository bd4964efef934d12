/*
 * Creates ThreadGlue objects for a runnable, and every thread it makes gets the daemon flag chosen
 * at construction.
 */
using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.util.thread
{
    /// <summary>
    /// A thread factory, which constructs generic daemon or non-daemon threads.
    /// </summary>
    public class DefaultThreadFactory : IThreadFactory
    {
        /// <summary>
        /// Named values for the constructor's generateDaemons argument.
        /// </summary>
        public const bool kGenerateDaemonThreads = true;
        public const bool kGenerateUserThreads = false;
        
        private bool fGenerateDaemons;
		
        public DefaultThreadFactory(bool generateDaemons)
        {
            fGenerateDaemons = generateDaemons;
        }
		
        public virtual ThreadGlue IThreadFactory_createNewThread(System.String nameFragment, RunnableGlue toRun)
        {
            // Without a priority, the call defers to the three-argument overload with priority 2.
            return IThreadFactory_createNewThread(2, nameFragment, toRun);
        }
		
        public virtual ThreadGlue IThreadFactory_createNewThread(int priority, System.String nameFragment, RunnableGlue toRun)
        {
            // The thread is configured and returned without being started; the caller starts it.
            ThreadGlue result = new ThreadGlue(toRun, nameFragment);
            result.setDaemon(fGenerateDaemons);
            result.setPriority(priority);
            return result;
        }
    }
}
