using System;
using System.Threading;

namespace com.melsabex.EDU.oswego.cs.dl.util.concurrent
{
	/// <summary>
	/// A read-write lock: many readers or one writer; a waiting writer goes before new readers.
	/// The holder of either lock may take it again, and must release it as often. Each lock must
	/// be released by the thread that took it.
	/// </summary>
	public class ReentrantWriterPreferenceReadWriteLock : ReadWriteLock
	{
		private readonly ReaderWriterLockSlim fLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
		private readonly Sync fReadLock;
		private readonly Sync fWriteLock;

		/// <summary>A lock free of readers and writers.</summary>
		public ReentrantWriterPreferenceReadWriteLock()
		{
			fReadLock = new Side(fLock, false);
			fWriteLock = new Side(fLock, true);
		}

		/// <summary>The shared side.</summary>
		public virtual Sync readLock()
		{
			return fReadLock;
		}

		/// <summary>The exclusive side.</summary>
		public virtual Sync writeLock()
		{
			return fWriteLock;
		}

		private sealed class Side : Sync
		{
			private readonly ReaderWriterLockSlim fLock;
			private readonly bool fWrite;

			internal Side(ReaderWriterLockSlim rwLock, bool write)
			{
				fLock = rwLock;
				fWrite = write;
			}

			public void acquire()
			{
				if (fWrite)
				{
					fLock.EnterWriteLock();
				}
				else
				{
					fLock.EnterReadLock();
				}
			}

			public bool attempt(long msecs)
			{
				int timeout = (int) Math.Min(Math.Max(msecs, 0), int.MaxValue);
				return fWrite ? fLock.TryEnterWriteLock(timeout) : fLock.TryEnterReadLock(timeout);
			}

			public void release()
			{
				if (fWrite)
				{
					fLock.ExitWriteLock();
				}
				else
				{
					fLock.ExitReadLock();
				}
			}
		}
	}
}
