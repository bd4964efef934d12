using System;
using System.Collections.Concurrent;

namespace com.melsabex.dotnetglue.java.util
{
	/// <summary>
	/// An unbounded thread-safe first-in-first-out queue without locks, as
	/// java.util.concurrent.ConcurrentLinkedQueue. Null elements throw ArgumentNullException, so a
	/// null from poll or peek always means the queue was empty.
	/// </summary>
	[Serializable]
	public class ConcurrentLinkedQueue
	{
		private readonly ConcurrentQueue<Object> fQueue = new ConcurrentQueue<Object>();

		public ConcurrentLinkedQueue()
		{
		}

		/// <summary>
		/// Adds o at the tail; always true.
		/// </summary>
		public virtual bool offer(Object o)
		{
			if (o == null)
			{
				throw new ArgumentNullException("o");
			}
			fQueue.Enqueue(o);
			return true;
		}

		public virtual bool add(Object o)
		{
			return offer(o);
		}

		/// <summary>
		/// Removes and returns the head, or null when the queue is empty.
		/// </summary>
		public virtual Object poll()
		{
			Object head;
			return fQueue.TryDequeue(out head) ? head : null;
		}

		/// <summary>
		/// The head without removing it, or null when the queue is empty.
		/// </summary>
		public virtual Object peek()
		{
			Object head;
			return fQueue.TryPeek(out head) ? head : null;
		}

		/// <summary>
		/// Removes the first element equal to o, as java.util.Queue.remove; true when one was there.
		/// The others go back behind elements offered meanwhile.
		/// </summary>
		public virtual bool remove(Object o)
		{
			bool removed = false;
			for (int left = fQueue.Count; left > 0; left--)
			{
				Object element;
				if (!fQueue.TryDequeue(out element))
				{
					break;
				}
				if (!removed && element.Equals(o))
				{
					removed = true;
				}
				else
				{
					fQueue.Enqueue(element);
				}
			}
			return removed;
		}

		/// <summary>
		/// Removes the elements present; elements offered meanwhile may stay.
		/// </summary>
		public virtual void clear()
		{
			Object ignored;
			while (fQueue.TryDequeue(out ignored))
			{
			}
		}
	}
}
