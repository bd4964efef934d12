using System;
using System.Threading;

namespace com.melsabex.EDU.oswego.cs.dl.util.concurrent
{
	/// <summary>
	/// A one-shot gate: acquire blocks until the first release, after which every acquire,
	/// past or future, passes at once. It never closes again.
	/// </summary>
	public class Latch : Sync
	{
		private bool fLatched = false;

		/// <summary>Waits until released; throws <see cref="ThreadInterruptedException"/> when interrupted.</summary>
		public virtual void acquire()
		{
			lock (this)
			{
				while (!fLatched)
				{
					Monitor.Wait(this);
				}
			}
		}

		/// <summary>Waits at most <paramref name="msecs"/> ms; true when released.</summary>
		public virtual bool attempt(long msecs)
		{
			lock (this)
			{
				if (fLatched)
				{
					return true;
				}
				if (msecs <= 0)
				{
					return false;
				}
				DateTime deadline = DateTime.UtcNow.AddMilliseconds(msecs);
				while (!fLatched)
				{
					TimeSpan left = deadline - DateTime.UtcNow;
					if (left <= TimeSpan.Zero)
					{
						return false;
					}
					Monitor.Wait(this, left);
				}
				return true;
			}
		}

		/// <summary>Opens the gate for good.</summary>
		public virtual void release()
		{
			lock (this)
			{
				fLatched = true;
				Monitor.PulseAll(this);
			}
		}
	}

	/// <summary>
	/// A counting semaphore: acquire takes a permit, waiting for one; release adds one.
	/// </summary>
	public class Semaphore : Sync
	{
		/// <summary>The permits available.</summary>
		protected long fPermits;

		/// <summary>Starts with <paramref name="initialPermits"/> (may be negative).</summary>
		public Semaphore(long initialPermits)
		{
			fPermits = initialPermits;
		}

		/// <summary>Takes a permit, waiting for one; throws <see cref="ThreadInterruptedException"/> when interrupted.</summary>
		public virtual void acquire()
		{
			lock (this)
			{
				while (fPermits <= 0)
				{
					Monitor.Wait(this);
				}
				fPermits--;
			}
		}

		/// <summary>Takes a permit, waiting at most <paramref name="msecs"/> ms; true when taken.</summary>
		public virtual bool attempt(long msecs)
		{
			lock (this)
			{
				DateTime deadline = DateTime.UtcNow.AddMilliseconds(Math.Max(msecs, 0));
				while (fPermits <= 0)
				{
					TimeSpan left = deadline - DateTime.UtcNow;
					if (left <= TimeSpan.Zero)
					{
						return false;
					}
					Monitor.Wait(this, left);
				}
				fPermits--;
				return true;
			}
		}

		/// <summary>Adds a permit.</summary>
		public virtual void release()
		{
			lock (this)
			{
				fPermits++;
				Monitor.Pulse(this);
			}
		}

		/// <summary>The permits available now.</summary>
		public virtual long permits()
		{
			lock (this)
			{
				return fPermits;
			}
		}
	}
}
