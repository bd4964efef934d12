/*
 * Replays a scripted sequence of integers as timesliced values for callers that harvest and reset
 * it like any other gatherer. addValues appends to the script. Harvest reports the current entry
 * over the span since the last reset, and reset advances the position. Once the script runs out,
 * harvests return a value built with the flag overload instead. State changes happen under
 * lock(this), which is re-entrant, so the harvest and reset paths can call each other and
 * hasDataRemaining.
 */
#nullable disable
using com.melsabex.wilyassert;
using System;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.spec.server.beans.metricdata;
using com.melsabex.introscope.stat.blame;
using com.melsabex.introscope.stat.timeslice;
namespace com.melsabex.introscope.stat.gatherer
{
	

	public class DeterministicIntegerGatherer:IGatherer
	{
		
		public DeterministicIntegerGatherer(int typeCookie, long startTimestamp)
		{
			fTypeCookie = typeCookie;
			fValues = new int[0];
			fCurIndex = 0;
			fLastTimestamp = startTimestamp;
			fTimeToIncrement = false;
		}
		
		public  void  addValues(int[] newValues)
		{
			lock(this)
			{ 
				// Copies into a fresh array with the new values after the old ones, so the current
				// read position stays valid.
				int[] oldValues = fValues;
				int combinedLength = (oldValues.Length + newValues.Length);
				fValues = new int[combinedLength]; 
				//copy over old values
				Array.Copy((Array) oldValues, 0, (Array) fValues, 0, oldValues.Length);
				//copy over new values
				Array.Copy((Array) newValues, 0, (Array) fValues, oldValues.Length, newValues.Length);
			}
		}
		
		public  bool hasDataRemaining()
		{
			lock(this)
			{
				return fCurIndex < fValues.Length;
			}
		}
		
		public  ATimeslicedValue[] IGatherer_harvestAndReset(long when)
		{
			return IGatherer_harvestAndReset(when, BlameStackSnapshot.kEmptyBlameStackSnapshot);
		}
		
		public  ATimeslicedValue[] IGatherer_harvestAndReset(long when, BlameStackSnapshot blameStack)
		{
			// Holds the lock across both harvest and reset, so no other call can move the index
			// between them.
			lock(this)
			{
				ATimeslicedValue[] outValue = IGatherer_harvest(when, blameStack);
				IGatherer_reset(when);
				return outValue;
			}
		}
		
		public  ATimeslicedValue[] IGatherer_harvest(long when)
		{
			return IGatherer_harvest(when, BlameStackSnapshot.kEmptyBlameStackSnapshot);
		}
		
		public  ATimeslicedValue[] IGatherer_harvest(long when, BlameStackSnapshot blameStack)
		{
			lock(this)
			{ 
				ATimeslicedValue[] outValue = new ATimeslicedValue[1]; 
				if (hasDataRemaining())
				{ 
					outValue[0] = new IntegerTimeslicedValue(fTypeCookie, fLastTimestamp, when, blameStack, fValues[fCurIndex]);
				}
				else
				{
					// Past the end of the script, the overload with the boolean flag is used
					// instead of a value.
					outValue[0] = new IntegerTimeslicedValue(fTypeCookie, fLastTimestamp, when, blameStack, true);
				}
				return outValue;
			}
		}
		
		public  void  IGatherer_reset(long when)
		{
			lock(this)
			{
				fLastTimestamp = when;
				// Each entry is reported for two reset cycles, because the index moves only on
				// every second reset. For {5, 7}: reset 1 keeps index 0, reset 2 moves it to 1,
				// reset 3 keeps it, and reset 4 moves it to 2, which ends the data. Later resets
				// change only the timestamp.
				if (hasDataRemaining())
				{
					if (fTimeToIncrement)
					{
						++fCurIndex;
					}
					fTimeToIncrement = !fTimeToIncrement;
				}
			}
		}
		
		public  void  IGatherer_acceptAggregateTimeslicedValue(ATimeslicedValue newAggregate)
		{
			throw new IncompatibleTypesException("Can't change value of a deterministic gatherer");
		}
		
		public  void  IGatherer_reinitialize()
		{
		}
		
		public  int IGatherer_getESETypeCookie()
		{
			return fTypeCookie;
		}
		
		private int fTypeCookie;

        virtual public bool IGatherer_canCombineData()
		{
			return false;
		}
		
		private int[] fValues;

		private int fCurIndex;

        virtual public void  forceToExist(BlameStackSnapshot blameStack)
		{
		}
		private long fLastTimestamp;

		private bool fTimeToIncrement;

        virtual public void acceptValueNonSync(IMetricDataValue value)
		{
			throw new IncompatibleTypesException("Can't change value of a deterministic gatherer");
		}
		
		/// <summary>
		/// Harvests without resetting, so the position and the start timestamp stay unchanged.
		/// </summary>
		virtual public IMetricDataValue harvestAndReinitializeNonSync(long harvestTimeMS)
		{
			return IGatherer_harvest(harvestTimeMS)[0];
		}
		
		virtual public bool IGatherer_hasNewData(int timeslices)
		{
			return true;
		}
		
		virtual public long IGatherer_getStartTimestamp()
		{
			return fLastTimestamp;
		}
		
		virtual public IMetricDataValue harvestAndAbandonNonSync(long harvestTimeMS)
		{
			return IGatherer_harvest(harvestTimeMS)[0];
		}
	}
}
