/*
 * Splits one metric's data across underlying gatherers, one per blame stack snapshot, all built by
 * GathererFactory from the same type cookie. The empty snapshot always maps to a default gatherer
 * made at construction. Any other snapshot gets its gatherer lazily in fGatherers, looked up and
 * created under fGathererLock. Full harvests, resets and reinitializations handle the default
 * gatherer first, then copy the map under the lock and walk the copy outside it. When built with a
 * metric, each new snapshot is also recorded by its first component and registered in the
 * factory's shared per-class cache.
 */
#nullable disable
using com.melsabex.wilyassert;
using System;
using com.melsabex.util;
using com.melsabex.util.clock;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.spec.server.beans.metricdata;
using com.melsabex.introscope.stat.blame;
using com.melsabex.introscope.stat.timeslice;
namespace com.melsabex.introscope.stat.gatherer
{

	
	public class BlameHandlingGatherer : IGatherer
	{
		private int fTypeCookie;
		/// <summary>
		/// Snapshot-to-gatherer map for non-empty snapshots. It stays null until the first one is
		/// seen and is guarded by fGathererLock.
		/// </summary>
		private MapGlue fGatherers;
		private IGatherer fDefaultGatherer;
		private bool fCanCombine;
		/// <summary>
		/// Maps a snapshot's first component to that snapshot. Only the metric constructor makes it
		/// non-null, and that non-null state is what enables class registration and removeGatherer.
		/// </summary>
		private MapGlue fBlameStackSnapshot;
		private AgentMetric fMetric;
		private System.Object fGathererLock = new System.Object();
		
		public BlameHandlingGatherer(int typeCookie)
		{
			Assertion.melsabexAssert(false);
			fTypeCookie = typeCookie;
			fGatherers = null;
			fDefaultGatherer = createUnderlyingGatherer();
			fMetric = null;
			fBlameStackSnapshot = null;
			// This needs fDefaultGatherer to be set already: the empty snapshot returns it, so
			// combinability is taken from the default gatherer alone.
			fCanCombine = getGathererForBlameStackSnapshot(BlameStackSnapshot.kEmptyBlameStackSnapshot).IGatherer_canCombineData();
		}
		
		public BlameHandlingGatherer(int typeCookie, AgentMetric metric)
		{
			Assertion.melsabexAssert(false);
			fTypeCookie = typeCookie;
			fGatherers = null;
			fDefaultGatherer = createUnderlyingGatherer();
			fMetric = metric;
			fBlameStackSnapshot = new HashMapGlue(2);
			fCanCombine = getGathererForBlameStackSnapshot(BlameStackSnapshot.kEmptyBlameStackSnapshot).IGatherer_canCombineData();
		}
		
		private int getTypeCookie()
		{
			return fTypeCookie;
		}
		
		private IGatherer createUnderlyingGatherer()
		{
			return GathererFactory.newGathererByType(getTypeCookie(), MasterClock.currentTimeMillis());
		}
		
		public virtual AgentMetric getMetric()
		{
			return fMetric;
		}
		
		/// <summary>
		/// Creates the map on first call without taking fGathererLock, unlike the lookup below.
		/// </summary>
		virtual protected internal MapGlue getGatherersMap()
		{
			if (fGatherers == null)
			{
				fGatherers = new HashMapGlue(2);
			}
			return fGatherers;
		}
		
		/// <summary>
		/// The empty snapshot skips the lock and the map and gets the default gatherer. Any other
		/// snapshot is looked up and, if absent, gets a new gatherer that is stored, so repeated
		/// calls with equal snapshots share one gatherer.
		/// </summary>
		public virtual IGatherer getGathererForBlameStackSnapshot(BlameStackSnapshot blameStack)
		{
			if (blameStack.equals(BlameStackSnapshot.kEmptyBlameStackSnapshot))
				return fDefaultGatherer;
			
			lock(fGathererLock)
			{
				if (fGatherers == null)
				{
					fGatherers = new HashMapGlue(2);
				}
				IGatherer gatherer = (IGatherer) fGatherers.getValue(blameStack);
				if (gatherer == null)
				{
					gatherer = createUnderlyingGatherer();
					fGatherers.put(blameStack, gatherer);
					if (!blameStack.equals(BlameStackSnapshot.kEmptyBlameStackSnapshot))
					{
						//Need this for deletion of Custom Metric.
						//To delete Metric of Metric Class, we need the mapping from Metric class to Metric
						String metricClass = blameStack.getComponent(0);
						// The map keeps one snapshot per first component. A later snapshot with
						// the same component replaces the earlier entry, so removeGatherer drops
						// only the latest one.
						if (fBlameStackSnapshot != null)
						{
							fBlameStackSnapshot.put(metricClass, blameStack);
							//Need this for efficiency in METRIC agent timeslice processor caching
							MapGlue idCache = GathererFactory.getBlameStackSnapshotCache(metricClass);
							
							//synchronize on the ValueByBSSMap to avoid other threads adding/modifying the Gatherer list
							//otherwise, it could result in ConCurrentModification exception
							lock (idCache)
							{
								// fGathererLock is still held while idCache is locked, so code
								// that nests these locks must take them in the same order. This
								// wrapper is appended once per newly created snapshot gatherer, so
								// it can appear in the list several times.
								ArrayListGlue gathererList = (ArrayListGlue) idCache.getValue(metricClass);
								if (gathererList == null)
								{
									gathererList = new ArrayListGlue(5);
									idCache.put(metricClass, gathererList);
								}
								gathererList.add(this);
							}
						}
					}
				}
				return gatherer;
			}
		}
		
		public virtual ATimeslicedValue[] IGatherer_harvestAndReset(long when, BlameStackSnapshot blameStack)
		{
			ATimeslicedValue[] result = ATimeslicedValue.kZeroLengthTimeslicedValueArray;
			// Harvesting a snapshot not seen before creates and keeps a gatherer for it as a side
			// effect.
			IGatherer gatherer = getGathererForBlameStackSnapshot(blameStack);
			if (gatherer != null)
			{
				result = gatherer.IGatherer_harvestAndReset(when, blameStack);
			}
			return result;
		}
		
		public virtual ATimeslicedValue[] IGatherer_harvest(long when, BlameStackSnapshot blameStack)
		{
			ATimeslicedValue[] result = ATimeslicedValue.kZeroLengthTimeslicedValueArray;
			IGatherer gatherer = getGathererForBlameStackSnapshot(blameStack);
			if (gatherer != null)
			{
				result = gatherer.IGatherer_harvest(when, blameStack);
			}
			return result;
		}
		
		public virtual ATimeslicedValue[] IGatherer_harvestAndReset(long when)
		{
			ATimeslicedValue[] result = ATimeslicedValue.kZeroLengthTimeslicedValueArray;
			// The default gatherer's values come first in the result. Each snapshot gatherer's
			// values follow, in the copied map's iteration order.
			ATimeslicedValue[] temp = fDefaultGatherer.IGatherer_harvestAndReset(when, BlameStackSnapshot.kEmptyBlameStackSnapshot);
			if (temp != null)
			{
				result = combineValues(result, temp);
			}
			
			MapGlue copy = null;
			lock (fGathererLock)
			{
				if (fGatherers == null)
					return result;
				// Copying under the lock lets the loop call into gatherers without holding
				// fGathererLock while other threads add snapshots. Gatherers added after the copy
				// are skipped this round.
				copy = new HashMapGlue(fGatherers);
			}
			
			IteratorGlue iter = copy.entrySet().iterator();
			while (iter.hasNext())
			{
				MapEntryGlue entry = (MapEntryGlue) iter.next();
				BlameStackSnapshot key = (BlameStackSnapshot) entry.getKey();
				IGatherer gatherer = (IGatherer) entry.getValue();
				ATimeslicedValue[] values = gatherer.IGatherer_harvestAndReset(when, key);
				if (values != null)
				{
					result = combineValues(result, values);
				}
			}
			
			return result;
		}
		
		public virtual ATimeslicedValue[] IGatherer_harvest(long when)
		{
			ATimeslicedValue[] result = ATimeslicedValue.kZeroLengthTimeslicedValueArray;
			// Same ordering and copy rules as harvestAndReset(long), except that no gatherer is
			// reset.
			ATimeslicedValue[] temp = fDefaultGatherer.IGatherer_harvest(when, BlameStackSnapshot.kEmptyBlameStackSnapshot);
			if (temp != null)
			{
				result = combineValues(result, temp);
			}
			
			MapGlue copy = null;
			lock (fGathererLock)
			{
				if (fGatherers == null)
					return result;
				copy = new HashMapGlue(fGatherers);
			}
			
			IteratorGlue iter = copy.entrySet().iterator();
			while (iter.hasNext())
			{
				MapEntryGlue entry = (MapEntryGlue) iter.next();
				BlameStackSnapshot key = (BlameStackSnapshot) entry.getKey();
				IGatherer gatherer = (IGatherer) entry.getValue();
				ATimeslicedValue[] values = gatherer.IGatherer_harvest(when, key);
				if (values != null)
				{
					result = combineValues(result, values);
				}
			}
			
			return result;
		}
		
		/// <summary>
		/// Appends array2 after array1 through ArrayUtilities.append as an ATimeslicedValue array.
		/// A full harvest calls this once per gatherer that returns values.
		/// </summary>
		private ATimeslicedValue[] combineValues(ATimeslicedValue[] array1, ATimeslicedValue[] array2)
		{ //lots of object allocation, though it does get garbage collected rather often
			return (com.melsabex.introscope.stat.timeslice.ATimeslicedValue[]) ArrayUtilities.append((System.Object[])array1, (System.Object[])array2, typeof(com.melsabex.introscope.stat.timeslice.ATimeslicedValue));
		}
		
		public virtual void IGatherer_reset(long when)
		{
			// The default gatherer is reset before the snapshot gatherers, which are walked over a
			// copy taken under the lock.
			fDefaultGatherer.IGatherer_reset(when);
			
			
			MapGlue copy = null;
			lock (fGathererLock)
			{
				if (fGatherers == null)
					return ;
				copy = new HashMapGlue(fGatherers);
			}
			
			IteratorGlue iter = copy.values().iterator();
			while (iter.hasNext())
			{
				IGatherer gatherer = (IGatherer) iter.next();
				gatherer.IGatherer_reset(when);
			}
		}
		
		public virtual void IGatherer_acceptAggregateTimeslicedValue(ATimeslicedValue newAggregate)
		{
			// Routes by the value's own snapshot, so a snapshot not seen before gets a new
			// gatherer before the value is accepted.
			IGatherer gatherer = getGathererForBlameStackSnapshot(newAggregate.getBlameStackSnapshot());
			gatherer.IGatherer_acceptAggregateTimeslicedValue(newAggregate);
		}
		
		public virtual void IGatherer_reinitialize()
		{
			fDefaultGatherer.IGatherer_reinitialize();

			MapGlue copy = null;
			lock (fGathererLock)
			{
				if (fGatherers == null)
					return ;
				copy = new HashMapGlue(fGatherers);
			}
			
			IteratorGlue iter = copy.values().iterator();
			while (iter.hasNext())
			{
				IGatherer gatherer = (IGatherer) iter.next();
				gatherer.IGatherer_reinitialize();
			}
		}
		
		public virtual int IGatherer_getESETypeCookie()
		{
			return getTypeCookie();
		}
		
		public virtual bool IGatherer_canCombineData()
		{
			return fCanCombine;
		}

		public virtual void  forceToExist(BlameStackSnapshot blameStack)
		{
			// Creates the snapshot's gatherer if needed, then has it force its own entry.
			getGathererForBlameStackSnapshot(blameStack).forceToExist(blameStack);
		}

		public virtual void acceptValueNonSync(IMetricDataValue value)
		{
			Assertion.unimplemented();
		}
		
		public virtual IMetricDataValue harvestAndReinitializeNonSync(long harvestTimeMS)
		{
			Assertion.unimplemented();
			return null;
		}
		
		public virtual IMetricDataValue harvestAndAbandonNonSync(long harvestTimeMS)
		{
			Assertion.unimplemented();
			return null;
		}
		
		//to remove gatherers for certain Custom Metrics
		public virtual void removeGatherer(String metricResourceComponent)
		{
			lock (fGathererLock)
			{
				if (fBlameStackSnapshot != null)
				{
					// Finds the snapshot by metric class and drops its gatherer. Without a metric,
					// nothing happens.
					BlameStackSnapshot blameStack = (BlameStackSnapshot) fBlameStackSnapshot.remove(metricResourceComponent);
					if (fGatherers == null)
						return ;
					fGatherers.remove(blameStack);
				}
			}
		}
		
		
		public virtual bool IGatherer_hasNewData(int timeslice)
		{
			bool hasNewData = fDefaultGatherer.IGatherer_hasNewData(timeslice);
			
			
			
			// Unlike the harvest methods, this walks the live map with the lock held and stops at
			// the first gatherer that reports new data. The default gatherer is checked first,
			// outside the lock.
			lock (fGathererLock)
			{
				if (fGatherers == null)
					return hasNewData;
				
				IteratorGlue iter = fGatherers.values().iterator();
				while (!hasNewData && iter.hasNext())
				{
					IGatherer gatherer = (IGatherer) iter.next();
					hasNewData = hasNewData || gatherer.IGatherer_hasNewData(timeslice);
				}
			}
			return hasNewData;
		}
		
		public virtual long IGatherer_getStartTimestamp()
		{
			// Reports 0 regardless of the underlying gatherers.
			return 0;
		}
	}
}
