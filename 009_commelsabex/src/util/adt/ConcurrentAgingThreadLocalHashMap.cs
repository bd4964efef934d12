using System.Collections.Concurrent;
using com.melsabex.util.clock;
using com.melsabex.util.feedback;
using com.melsabex.util.heartbeat;

namespace com.melsabex.util.adt
{
	/// <summary>
	/// A ConcurrentThreadLocalHashMap whose entries put through putAged carry the time they were
	/// last put. Once aging is started on a heartbeat, every check removes the entries put longer
	/// ago than the aging time, so a key put again after that is new again.
	/// </summary>
	public class ConcurrentAgingThreadLocalHashMap : ConcurrentThreadLocalHashMap
	{
		private const long serialVersionUID = 1L;

		/// <summary>Time of the last putAged of each key, in milliseconds.</summary>
		private ConcurrentDictionary<object, long> fPutTimes = new ConcurrentDictionary<object, long>();
		private long fAgingTime;
		private IRegisteredBehavior fAgingBehavior;

		public ConcurrentAgingThreadLocalHashMap(IModuleFeedbackChannel feedback, bool useThreadLocal) : base(feedback, useThreadLocal, false)
		{
		}

		public ConcurrentAgingThreadLocalHashMap(IntervalHeartbeat beat, IModuleFeedbackChannel feedback, bool useThreadLocal, long agingTime, long updateAgingFrequency) : base(feedback, useThreadLocal, false)
		{
			startAging(beat, agingTime, updateAgingFrequency);
		}

		/// <summary>
		/// Puts the value and dates the key now; returns the value the key had, or null.
		/// </summary>
		public virtual object putAged(object key, object value_Renamed)
		{
			fPutTimes[key] = MasterClock.currentTimeMillis();
			return put(key, value_Renamed);
		}

		public override object remove(object key)
		{
			long putTime;
			fPutTimes.TryRemove(key, out putTime);
			return base.remove(key);
		}

		/// <summary>
		/// Removes, every updateAgingFrequency millis on the heartbeat, the entries older than
		/// agingTime millis. A later call replaces the earlier schedule.
		/// </summary>
		public virtual void startAging(IntervalHeartbeat beat, long agingTime, long updateAgingFrequency)
		{
			lock (this)
			{
				fAgingTime = agingTime;
				if (fAgingBehavior != null)
				{
					fAgingBehavior.close();
					fAgingBehavior = null;
				}
				if (beat != null)
				{
					fAgingBehavior = beat.addBehavior(new AgingBehavior(this), "Aging of " + GetType().Name, true, updateAgingFrequency, false);
				}
			}
		}

		/// <summary>Removes the entries put before nowInMillis minus the aging time; returns their number.</summary>
		public virtual int removeAgedEntries(long nowInMillis)
		{
			int removed = 0;
			long oldest = nowInMillis - fAgingTime;
			foreach (System.Collections.Generic.KeyValuePair<object, long> entry in fPutTimes)
			{
				if (entry.Value < oldest)
				{
					remove(entry.Key);
					removed++;
				}
			}
			return removed;
		}

		private sealed class AgingBehavior : ITimestampedRunnable
		{
			private ConcurrentAgingThreadLocalHashMap fMap;

			internal AgingBehavior(ConcurrentAgingThreadLocalHashMap map)
			{
				fMap = map;
			}

			public void ITimestampedRunnable_execute(long nowInMillis)
			{
				fMap.removeAgedEntries(nowInMillis);
			}
		}
	}
}
