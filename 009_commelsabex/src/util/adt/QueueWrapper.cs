using System;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.dotnetglue.java.lang;
namespace com.melsabex.util.adt
{
	public class QueueWrapper
	{
		private int fMaxSize;
		
		/// <summary>
		/// The counter is per instance, so each QueueWrapper enforces its own maxSize.
		/// </summary>
		private int estimateCount = 0;
		internal System.Collections.Queue list = System.Collections.Queue.Synchronized(new System.Collections.Queue());

		public QueueWrapper(int maxSize)
		{
			fMaxSize = maxSize;
		}
		
		public int offer(Object obj)
		{
			// Incrementing first and rolling back when over the limit keeps concurrent offers from
			// exceeding the limit; the returned value is the count after rollback.
			int tempCount = System.Threading.Interlocked.Increment(ref estimateCount);
			if (tempCount <= fMaxSize)
				list.Enqueue(obj);
			else
				tempCount = System.Threading.Interlocked.Decrement(ref estimateCount);
			
			return tempCount;
		}
		
		public void  removeCurrentInIterator(System.Collections.IEnumerator i)
		{
			try
			{
				// An empty queue is silently ignored; the estimate counter is decremented
				// only when an element is removed.
				list.Dequeue();
				System.Threading.Interlocked.Decrement(ref estimateCount);
			}
			catch (System.InvalidOperationException)
			{
				
			}
		}
		
		public System.Collections.IEnumerator iterator()
		{
			return list.GetEnumerator();
		}
		
		public int size()
		{
			return list.Count;
		}
		
		virtual public int getEstimateSize()
		{
			return estimateCount;
		}
	}
}
