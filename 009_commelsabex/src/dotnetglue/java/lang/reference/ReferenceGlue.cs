using System;

namespace com.melsabex.dotnetglue.java.lang.reference
{
	// this is a part of the cross-language glue and must be available dotnet safe (they can always be disabled there if necessary)
	public abstract class ReferenceGlue
	{
	    private readonly WeakReference fBackingWeakReference;
	    private readonly ReferenceQueueGlue fQueue;
	    private readonly WeakReference fWeakHandle;
	    
		/// <summary>
		/// Without a queue the reference is never tracked and never enqueued.
		/// </summary>
		public ReferenceGlue(object target) : this(target, null)
		{

		}

        /**
         * This Reference will be registered with the given queue.
         */
        public ReferenceGlue(object target, ReferenceQueueGlue q)
        {
            fBackingWeakReference = new WeakReference(target);

            fQueue = q;
            if (fQueue != null)
            {
                // The queue holds this weak handle instead of the reference itself, so the queue
                // does not keep references alive. A reference dropped by user code is forgotten
                // rather than enqueued.
                fWeakHandle = new WeakReference(this);
                fQueue.track(this);
            }
        }

		public object getTarget()
		{
			try
			{
				return fBackingWeakReference.Target;
			}
			catch(InvalidOperationException e)
			{
				return null;
			}
		}

		/// <summary>
		/// Untracking first stops the reaper from enqueuing an explicitly cleared reference.
		/// Clearing the target alone would make it look dead and enqueue it.
		/// </summary>
		public void clear()
		{
		    if (fQueue != null)
		    {
				fQueue.untrack(this);
		    }

			fBackingWeakReference.Target = null;
		}

		/// <summary>
		/// Soft and weak references both behave as plain weak references here.
		/// </summary>
		public bool isAlive()
		{
			try
			{
				return fBackingWeakReference.IsAlive;
			}
			catch(InvalidOperationException e)
			{
				return false;
			}
		}

        /**
         * Package accessible method to inspect the Reference. For use in the ReferenceQueue implementation.
         */
        internal WeakReference getWeakHandle()
        {
            return fWeakHandle;
        }
	}
}
