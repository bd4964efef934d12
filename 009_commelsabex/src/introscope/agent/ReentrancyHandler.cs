/*
 * Refuses re-entry by a thread that is already inside a guarded region. allowsEntry records the
 * thread in a fixed 64-slot array under a lock, and returns false if the thread is already there
 * or no slot is free; leave clears its slot. Call leave only after allowsEntry returned true.
 */
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.wilyassert;

namespace com.melsabex.introscope.agent
{
	public sealed class ReentrancyHandler
	{
		private const int kMaximumSimultaneousThreadCount = 64;
		private ThreadGlue[] fThreadList;
		private int fCursor;
		public ReentrancyHandler()
		{
			fThreadList = new ThreadGlue[kMaximumSimultaneousThreadCount];
			fCursor = 0;
		}
		public bool allowsEntry(ThreadGlue current)
		{
			return findOrAdd(current);
		}
		public void leave(ThreadGlue current)
		{
			remove(current);
		}
		private bool findOrAdd(ThreadGlue target)
		{
			lock (this)
			{
				if (find(target))
				{
					return false;
				}
				return add(target);
			}
		}
		private bool find(ThreadGlue target)
		{
			for (int i = 0; i < fCursor; i++)
			{
				if (fThreadList[i] == target)
				{
					return true;
				}
			}
			return false;
		}
		private bool add(ThreadGlue target)
		{
			for (int i = 0; i < fCursor; i++)
			{
				if (fThreadList[i] == null)
				{
					fThreadList[i] = target;
					return true;
				}
			}
			if (fCursor < kMaximumSimultaneousThreadCount)
			{
				fThreadList[fCursor++] = target;
				return true;
			}
			return false;
		}
		private void remove(ThreadGlue target)
		{
			lock (this)
			{
				for (int i = 0; i < fCursor; i++)
				{
					if (fThreadList[i] == target)
					{
						fThreadList[i] = null;
						if (i == fCursor - 1)
						{
							// Shrinks past trailing nulls: with A, B, C in slots 0-2 and B already
							// gone, leaving C drops fCursor from 3 to 1.
							while ((fCursor != 0) && (fThreadList[fCursor - 1] == null))
							{
								fCursor--;
							}
						}
						return;
					}
				}
				Assertion.wilyAssert(false);
			}
		}
	}
}
