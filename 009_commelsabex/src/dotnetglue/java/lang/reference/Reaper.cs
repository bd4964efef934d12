using System;
using System.Collections;
using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.dotnetglue.java.lang.reference
{
	/**
	 * One-instance-per-AppDomain singleton. This thread will run, and clean out the queues that might
	 * have collected objects as they are gc'd. It is necessary to do this since we won't know when the
	 * gc occurs in .net, and won't enqueue the ReferenceObject until it's added to one of the aforementioned
     * ReferenceQueues.
	 */
	class Reaper: RunnableGlue
	{
	    /// <summary>
	    /// Created when the type is first touched, which also starts the background thread. It is a
	    /// daemon thread, so it never keeps the process alive.
	    /// </summary>
	    static Reaper sSingleton = new Reaper();

	    ThreadGlue fReaperThread;
		IList fReferenceQueueList;
		object fLock;

		private Reaper()
		{
			fLock = new object();
			fReferenceQueueList = new ArrayList();

			fReaperThread = new ThreadGlue(this, "Agent Cleanup");
			fReaperThread.setDaemon(true);
            fReaperThread.start();
		}

		static internal Reaper getSingleton()
		{
		    return sSingleton;
		}

        internal void trackQueue(ReferenceQueueGlue q)
        {
            lock (fLock) 
            {
            	// Queues are held weakly so this list does not keep a dropped queue alive. Dead
            	// entries are pruned on the next sweep.
            	fReferenceQueueList.Add(new WeakReference(q));
			}
        }

        public void run()
        {
            while (true) 
            {
            	try
            	{
					// Cleared references reach their queues only on this 30-second cycle. A poll
					// made just after a collection can still return null.
					System.Threading.Thread.Sleep(30000);
	                reapAllQueues();
				}
				catch (Exception)
				{
				    // ignore, this background thread might be interrupted
				}
            }
        }

	    private void reapAllQueues()
		{
		    IList references = new ArrayList();

		    lock (fLock) 
		    {
		    	// NOTE: We can't call Reference::enqueue while we're holding onto the queue!
		    	IList discardReferences = new ArrayList();
			    foreach (WeakReference queueRef in fReferenceQueueList)
			    {
					ReferenceQueueGlue q=null;

					try 
					{
						q = queueRef.Target as ReferenceQueueGlue;
					}
					catch (Exception) 
					{
						q = null;
					}
					
					if(q == null)
						discardReferences.Add(queueRef);
					else
				    	references.Add(q);
				}
				
				// discard the references whose queues have been collected
				foreach(WeakReference weakref in discardReferences)
				{
					fReferenceQueueList.Remove(weakref);
				}
			}
			
			// reap takes each queue's own lock. Reaping after fLock is released means the two
			// locks are never held together.
			foreach(ReferenceQueueGlue q in references)
			{
				q.reap();
			}
		}
	}
}
