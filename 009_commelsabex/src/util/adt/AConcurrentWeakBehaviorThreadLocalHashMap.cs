using com.melsabex.dotnetglue.java.lang.reference;
using com.melsabex.util.feedback;
using com.melsabex.util.heartbeat;

namespace com.melsabex.util.adt
{
	/// <summary>
	/// A ConcurrentThreadLocalHashMap whose keys may be weak references registered with
	/// fWeakReferenceQueue. Given a heartbeat, it removes on each stale check the entries whose
	/// keys have been collected; without one, removeStaleEntries must be called.
	/// </summary>
	public abstract class AConcurrentWeakBehaviorThreadLocalHashMap : ConcurrentThreadLocalHashMap
	{
		/// <summary>Collected weak keys arrive here, to be removed from the map.</summary>
		protected internal ReferenceQueueGlue fWeakReferenceQueue = new ReferenceQueueGlue();

		private IRegisteredBehavior fStaleCheckBehavior;

		protected AConcurrentWeakBehaviorThreadLocalHashMap() : base((IModuleFeedbackChannel) null)
		{
		}

		protected AConcurrentWeakBehaviorThreadLocalHashMap(IntervalHeartbeat beat, IModuleFeedbackChannel feedback, bool useThreadLocal, long staleCheckFrequency) : base(feedback, useThreadLocal, false)
		{
			startStaleCheck(beat, staleCheckFrequency);
		}

		protected AConcurrentWeakBehaviorThreadLocalHashMap(IntervalHeartbeat beat, IModuleFeedbackChannel feedback, bool useThreadLocal, int initialSize, int threadLocalSize, float loadFactor, long staleCheckFrequency, int numThreads) : base(feedback, useThreadLocal, false, initialSize, threadLocalSize, loadFactor, numThreads)
		{
			startStaleCheck(beat, staleCheckFrequency);
		}

		private void startStaleCheck(IntervalHeartbeat beat, long staleCheckFrequency)
		{
			if (beat != null)
			{
				fStaleCheckBehavior = beat.addBehavior(new StaleCheckBehavior(this), "Stale entry check of " + GetType().Name, true, staleCheckFrequency, false);
			}
		}

		/// <summary>Removes the entries whose weak keys have been collected; returns their number.</summary>
		public virtual int removeStaleEntries()
		{
			int removed = 0;
			ReferenceGlue stale;
			while ((stale = fWeakReferenceQueue.poll()) != null)
			{
				if (remove(stale) != null)
				{
					removed++;
				}
			}
			return removed;
		}

		/// <summary>Ends the stale checks on the heartbeat.</summary>
		public virtual void stopStaleCheck()
		{
			if (fStaleCheckBehavior != null)
			{
				fStaleCheckBehavior.close();
				fStaleCheckBehavior = null;
			}
		}

		private sealed class StaleCheckBehavior : ITimestampedRunnable
		{
			private AConcurrentWeakBehaviorThreadLocalHashMap fMap;

			internal StaleCheckBehavior(AConcurrentWeakBehaviorThreadLocalHashMap map)
			{
				fMap = map;
			}

			public void ITimestampedRunnable_execute(long nowInMillis)
			{
				fMap.removeStaleEntries();
			}
		}
	}
}
