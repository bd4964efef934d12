using com.melsabex.dotnetglue.java.lang;
using com.melsabex.EDU.oswego.cs.dl.util.concurrent;

namespace com.melsabex.util.container
{
	/// <summary>
	/// A lock that one thread holds at a time. It is not reentrant: a thread that acquires it
	/// twice without releasing waits on itself. Any thread may release it.
	/// </summary>
	public class Mutex : Sync
	{
		private bool fInUse;

		/// <summary>Waits until the lock is free and takes it.</summary>
		public virtual void acquire()
		{
			lock (this)
			{
				while (fInUse)
				{
					ObjectSyncUtilities.wait(this);
				}
				fInUse = true;
			}
		}

		/// <summary>Takes the lock if it becomes free within msecs; false otherwise.</summary>
		public virtual bool attempt(long msecs)
		{
			lock (this)
			{
				if (!fInUse)
				{
					fInUse = true;
					return true;
				}
				if (msecs <= 0)
				{
					return false;
				}
				long deadline = SystemGlue.currentTimeMillis() + msecs;
				long waitTime = msecs;
				while (true)
				{
					ObjectSyncUtilities.wait(this, waitTime);
					if (!fInUse)
					{
						fInUse = true;
						return true;
					}
					waitTime = deadline - SystemGlue.currentTimeMillis();
					if (waitTime <= 0)
					{
						return false;
					}
				}
			}
		}

		public virtual void release()
		{
			lock (this)
			{
				fInUse = false;
				ObjectSyncUtilities.notify(this);
			}
		}
	}
}
