using System;
using System.Collections.Generic;
using System.Threading;

namespace com.melsabex.EDU.oswego.cs.dl.util.concurrent
{
	/// <summary>
	/// An unbounded FIFO channel: put and offer never wait; take waits for an item, poll waits at
	/// most the given time and returns null when none came. Null items are refused.
	/// </summary>
	public class LinkedQueue : Channel
	{
		/// <summary>The items, head first; also the lock waiters wait on.</summary>
		protected readonly LinkedList<object> fItems = new LinkedList<object>();

		/// <summary>An empty queue.</summary>
		public LinkedQueue()
		{
		}

		/// <summary>Adds at the tail.</summary>
		public virtual void put(object item)
		{
			offer(item, 0);
		}

		/// <summary>Adds at the tail; always true.</summary>
		public virtual bool offer(object item, long msecs)
		{
			if (item == null)
			{
				throw new ArgumentException("null item");
			}
			lock (fItems)
			{
				fItems.AddLast(item);
				Monitor.PulseAll(fItems);
			}
			return true;
		}

		/// <summary>Removes the head, waiting for one.</summary>
		public virtual object take()
		{
			lock (fItems)
			{
				while (fItems.Count == 0)
				{
					Monitor.Wait(fItems);
				}
				return removeHead();
			}
		}

		/// <summary>Removes the head, waiting at most <paramref name="msecs"/> ms; null when none came.</summary>
		public virtual object poll(long msecs)
		{
			lock (fItems)
			{
				DateTime deadline = DateTime.UtcNow.AddMilliseconds(Math.Max(msecs, 0));
				while (fItems.Count == 0)
				{
					TimeSpan left = deadline - DateTime.UtcNow;
					if (left <= TimeSpan.Zero)
					{
						return null;
					}
					Monitor.Wait(fItems, left);
				}
				return removeHead();
			}
		}

		/// <summary>The head without removing it, or null.</summary>
		public virtual object peek()
		{
			lock (fItems)
			{
				return fItems.Count == 0 ? null : fItems.First.Value;
			}
		}

		/// <summary>Whether no item is queued.</summary>
		public virtual bool isEmpty()
		{
			lock (fItems)
			{
				return fItems.Count == 0;
			}
		}

		/// <summary>Called with the lock held and an item present.</summary>
		protected virtual object removeHead()
		{
			object head = fItems.First.Value;
			fItems.RemoveFirst();
			Monitor.PulseAll(fItems);
			return head;
		}
	}

	/// <summary>
	/// A FIFO channel of fixed capacity: put waits for room, offer waits at most the given time
	/// and returns false when no room came.
	/// </summary>
	public class BoundedLinkedQueue : LinkedQueue, BoundedChannel
	{
		private readonly int fCapacity;

		/// <summary>A queue of the default capacity (1024).</summary>
		public BoundedLinkedQueue() : this(1024)
		{
		}

		/// <summary>A queue holding at most <paramref name="capacity"/> items.</summary>
		public BoundedLinkedQueue(int capacity)
		{
			if (capacity <= 0)
			{
				throw new ArgumentException("capacity must be positive");
			}
			fCapacity = capacity;
		}

		/// <summary>The most items held at once.</summary>
		public virtual int capacity()
		{
			return fCapacity;
		}

		/// <summary>The items held now.</summary>
		public virtual int size()
		{
			lock (fItems)
			{
				return fItems.Count;
			}
		}

		/// <summary>Adds at the tail, waiting for room.</summary>
		public override void put(object item)
		{
			offer(item, long.MaxValue);
		}

		/// <summary>Adds at the tail, waiting at most <paramref name="msecs"/> ms for room.</summary>
		public override bool offer(object item, long msecs)
		{
			if (item == null)
			{
				throw new ArgumentException("null item");
			}
			lock (fItems)
			{
				DateTime deadline = msecs >= (long) TimeSpan.MaxValue.TotalMilliseconds / 2 ? DateTime.MaxValue : DateTime.UtcNow.AddMilliseconds(Math.Max(msecs, 0));
				while (fItems.Count >= fCapacity)
				{
					if (deadline == DateTime.MaxValue)
					{
						Monitor.Wait(fItems);
						continue;
					}
					TimeSpan left = deadline - DateTime.UtcNow;
					if (left <= TimeSpan.Zero)
					{
						return false;
					}
					Monitor.Wait(fItems, left);
				}
				fItems.AddLast(item);
				Monitor.PulseAll(fItems);
				return true;
			}
		}
	}
}
