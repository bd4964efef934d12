using System;
using com.melsabex.util.clock;
using com.melsabex.util.feedback;
using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.util.adt
{
	/// <summary>
	/// A LimitingQueue whose dequeue and peek calls wait on this object's monitor until an item
	/// arrives. Every lock and wait uses this same instance.
	/// </summary>
	public class BlockingQueue:LimitingQueue
	{
		public BlockingQueue(System.String name, IModuleFeedbackChannel feedback) : base(name, feedback)
		{
		}
		
		public override bool enqueue(System.Object data)
		{
			lock (this)
			{
				// Only a successful enqueue wakes waiters. A rejected item leaves them asleep.
				bool success = base.enqueue(data);
				if (success)
				{
					// notifyAll is used rather than waking a single thread, because dequeuers and
					// peekers may both be waiting and each re-checks isEmpty in its own loop.
					ObjectSyncUtilities.notifyAll(this);
				}
				return success;
			}
		}
		
		public override System.Object dequeue()
		{
			lock (this)
			{
				// This is a loop, not an if, because another consumer may take the item between
				// the wake-up and reacquiring the lock.
				while (isEmpty())
				{
					ObjectSyncUtilities.wait(this);
				}
				return base.dequeue();
			}
		}
		
		public virtual void  dequeueToBuffer(System.Object[] result)
		{
			lock (this)
			{
				while (isEmpty())
				{
					ObjectSyncUtilities.wait(this);
				}
				base.dequeueToBuffer(result);
			}
		}
		
		/// <summary> Fetch an object from the queue, blocking until an item becomes available, throwing an exception if
		/// the queue cannot be satisfied in the given amount of time.
		/// <p>
		/// WARNING: In principle, this method could throw a DequeueTimedOutException even if enough time has passed,
        /// but the queue still did not receive an item. This can happen because of the way we deal with InterruptedExceptions,
        /// which are ignored until a timeout is reached, used by the main MelsabexTV thread. We view this as a feature, not
        /// a bug, since Accumulate or Incremental Aggregation shouldn't respond to interruptions.
		/// 
		/// </summary>
		public virtual object dequeue(long timeoutInMillis)
		{
			lock (this)
			{
				while (isEmpty())
				{
					// An interruption skips the subtraction below, so time spent in an interrupted
					// wait is not charged against the timeout.
					try
					{
						long before = 0L;
						long after = 0L;
                        // With a timeout of zero or less, no time is tracked and
                        // DequeueTimedOutException is never thrown.
                        if (timeoutInMillis > 0L) {
						  before = MasterClock.currentTimeMillis();
                        }
						ObjectSyncUtilities.wait(this, timeoutInMillis);
                        if (timeoutInMillis > 0L) {
						  after = MasterClock.currentTimeMillis();
						  // Example: with a timeout of 500, waking after 200 with the queue still
						  // empty gives the next wait 300. Once the elapsed time reaches the
						  // remaining budget, the exception is thrown.
						  if (before + timeoutInMillis > after) {
							timeoutInMillis -= (after - before);
						  }
						  else {
							throw new DequeueTimedOutException();
						  }
						}
					}
					catch (System.Threading.ThreadInterruptedException)
					{
						// ignore interruptions until we get a timeout
					}
				}
				return base.dequeue();
			}
		}

		public virtual object interruptableDequeue()
		{
			lock (this)
			{
				while (isEmpty())
				{
					ObjectSyncUtilities.wait(this);
				}
				return base.dequeue();
			}
		}

        /// <summary>
        /// Unlike dequeue(long), this catches no ThreadInterruptedException, so an interruption
        /// reaches the caller.
        /// </summary>
        public virtual object interruptableDequeue(long timeoutInMillis) {
			lock (this)
			{
				while (isEmpty())
				{
				  long before = 0L;
				  long after = 0L;
                  if (timeoutInMillis > 0L) {
                    before = MasterClock.currentTimeMillis();
                  }
                  ObjectSyncUtilities.wait(this, timeoutInMillis);
                  if (timeoutInMillis > 0L) {
                    after = MasterClock.currentTimeMillis();
                    if (before + timeoutInMillis > after) {
                      timeoutInMillis -= (after - before);
                    }
                    else {
                      throw new DequeueTimedOutException();
                    }
                  }
                }
                return base.dequeue();
            }
        }

        public virtual object interruptablePeek(long timeoutInMillis) {
          lock (this) {
            while (isEmpty()) {
              long before = 0L;
              long after = 0L;
              if (timeoutInMillis > 0L) {
                before = MasterClock.currentTimeMillis();
              }
              ObjectSyncUtilities.wait(this, timeoutInMillis);
              if (timeoutInMillis > 0L) {
                after = MasterClock.currentTimeMillis();
                if (before + timeoutInMillis > after) {
                  timeoutInMillis -= (after - before);
                }
                else {
                  throw new DequeueTimedOutException();
                }
              }
            }
            // Returns the head without removing it.
            return base.peek();
          }
        }
    }
}
