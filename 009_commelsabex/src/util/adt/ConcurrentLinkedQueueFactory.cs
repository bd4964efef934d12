/*
 * Hands out queues that wrap a ConcurrentLinkedQueue behind the IConcurrentQueue interface. Each
 * getConcurrentQueue call builds a new wrapper, and each wrapper makes its own backing queue, so
 * queues from separate calls share no elements. The wrapper passes offer, poll and peek straight
 * to that backing queue.
 */
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;

namespace com.melsabex.util.adt
{
	public class ConcurrentLinkedQueueFactory : IConcurrentLinkedQueueFactory
	{

		public ConcurrentLinkedQueueFactory() : base()
		{
		}

      public ConcurrentLinkedQueueFactory(IModuleFeedbackChannel feedback, IndexedProperties properties) : base()
		{
		}

      public virtual IConcurrentQueue getConcurrentQueue()
      {
         // A new wrapper is returned on every call rather than a cached one.
         return new AnonymousClassIConcurrentQueue(this);
      }

      private class AnonymousClassIConcurrentQueue : IConcurrentQueue
      {
         public AnonymousClassIConcurrentQueue(ConcurrentLinkedQueueFactory enclosingInstance)
         {
            InitBlock(enclosingInstance);
         }
         private void InitBlock(ConcurrentLinkedQueueFactory enclosingInstance)
         {
            this.enclosingInstance = enclosingInstance;
         }
         private ConcurrentLinkedQueueFactory enclosingInstance;
         public ConcurrentLinkedQueueFactory Enclosing_Instance
         {
            get
            {
               return enclosingInstance;
            }
         }
         /// <summary>
         /// The field initializer runs once per wrapper, giving each wrapper its own backing queue.
         /// </summary>
         internal ConcurrentLinkedQueue backingQueue = new ConcurrentLinkedQueue();

         public virtual void offer(object o)
         {
            backingQueue.offer(o);
         }

         public virtual object poll()
         {
            // Whatever the backing queue returns, including its result when empty, is passed
            // through unchanged.
            return backingQueue.poll();
         }

         public virtual object peek()
         {
            return backingQueue.peek();
         }
      }
	}

}
