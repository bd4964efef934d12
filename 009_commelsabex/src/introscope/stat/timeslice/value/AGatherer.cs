using com.melsabex.introscope.spec.server.beans.metricdata;
using com.melsabex.introscope.stat.blame;
using com.melsabex.introscope.stat.gatherer;

namespace com.melsabex.introscope.stat.timeslice.value
{
	/// <summary>
	/// Base of the gatherers: keeps the type cookie, the start of the current timeslice, whether
	/// any data was ever seen and how many timeslices passed without new data, and runs the
	/// IGatherer operations under the gatherer's lock around the subclass's harvest, reset and
	/// combine steps.
	/// </summary>
	public abstract class AGatherer : IGatherer
	{
		private readonly int fTypeCookie;

		private long fStartTimestampInMillis;

		/// <summary>
		/// True until the first data point (or a present aggregate) arrives; a reset keeps it, a
		/// reinitialize restores it.
		/// </summary>
		private bool fDataIsAbsent = true;

		/// <summary>
		/// Timeslices ended since the last new data point: -1 right after one, so that it reads 0
		/// during the timeslice that follows the reset.
		/// </summary>
		private int fTimeslicesWithoutNewData = int.MaxValue;

		protected internal AGatherer(int typeCookie, long startTimestamp)
		{
			fTypeCookie = typeCookie;
			fStartTimestampInMillis = startTimestamp;
		}

		/// <summary>Builds the values of the current timeslice, ending at when.</summary>
		protected internal abstract ATimeslicedValue[] doHarvest(long when, BlameStackSnapshot blameStack);

		/// <summary>Clears the subclass's data at the end of a timeslice.</summary>
		protected internal abstract void doReset(long when);

		/// <summary>Brings the subclass's data back to its freshly created state.</summary>
		protected internal abstract void doReinitialize();

		/// <summary>Folds a value already harvested elsewhere into this gatherer.</summary>
		protected internal abstract void doAcceptAggregateTimeslicedValue(IMetricDataValue value);

		public int getESETypeCookie()
		{
			return fTypeCookie;
		}

		public long getStartTimestampInMillis()
		{
			return fStartTimestampInMillis;
		}

		protected internal void resetStartTimestamp(long when)
		{
			fStartTimestampInMillis = when;
		}

		public bool isDataAbsent()
		{
			return fDataIsAbsent;
		}

		protected internal void noteDataIsPresent()
		{
			fDataIsAbsent = false;
		}

		protected internal void newDataPointsReceived()
		{
			fTimeslicesWithoutNewData = -1;
		}

		public virtual ATimeslicedValue[] IGatherer_harvestAndReset(long when)
		{
			return IGatherer_harvestAndReset(when, BlameStackSnapshot.kEmptyBlameStackSnapshot);
		}

		public virtual ATimeslicedValue[] IGatherer_harvestAndReset(long when, BlameStackSnapshot blameStack)
		{
			lock (this)
			{
				ATimeslicedValue[] values = doHarvest(when, blameStack);
				resetNonSync(when);
				return values;
			}
		}

		public virtual ATimeslicedValue[] IGatherer_harvest(long when)
		{
			return IGatherer_harvest(when, BlameStackSnapshot.kEmptyBlameStackSnapshot);
		}

		public virtual ATimeslicedValue[] IGatherer_harvest(long when, BlameStackSnapshot blameStack)
		{
			lock (this)
			{
				return doHarvest(when, blameStack);
			}
		}

		public virtual void IGatherer_reset(long when)
		{
			lock (this)
			{
				resetNonSync(when);
			}
		}

		private void resetNonSync(long when)
		{
			if (fTimeslicesWithoutNewData != int.MaxValue)
			{
				fTimeslicesWithoutNewData++;
			}
			doReset(when);
		}

		public virtual void IGatherer_acceptAggregateTimeslicedValue(ATimeslicedValue newAggregate)
		{
			lock (this)
			{
				acceptValueNonSync(newAggregate);
			}
		}

		public virtual void IGatherer_reinitialize()
		{
			lock (this)
			{
				reinitializeNonSync();
			}
		}

		private void reinitializeNonSync()
		{
			fDataIsAbsent = true;
			fTimeslicesWithoutNewData = int.MaxValue;
			doReinitialize();
		}

		public virtual int IGatherer_getESETypeCookie()
		{
			return fTypeCookie;
		}

		public virtual bool IGatherer_canCombineData()
		{
			return false;
		}

		/// <summary>
		/// Makes the metric report a present (zero) value from now on even before any data point.
		/// </summary>
		public virtual void forceToExist(BlameStackSnapshot blameStack)
		{
			lock (this)
			{
				noteDataIsPresent();
			}
		}

		/// <summary>An absent value carries nothing to combine and leaves the gatherer as it is.</summary>
		public virtual void acceptValueNonSync(IMetricDataValue value)
		{
			if (!value.dataIsAbsent())
			{
				noteDataIsPresent();
				doAcceptAggregateTimeslicedValue(value);
			}
		}

		public virtual IMetricDataValue harvestAndReinitializeNonSync(long harvestTimeMS)
		{
			IMetricDataValue value = doHarvest(harvestTimeMS, BlameStackSnapshot.kEmptyBlameStackSnapshot)[0];
			reinitializeNonSync();
			resetStartTimestamp(harvestTimeMS);
			return value;
		}

		public virtual IMetricDataValue harvestAndAbandonNonSync(long harvestTimeMS)
		{
			return doHarvest(harvestTimeMS, BlameStackSnapshot.kEmptyBlameStackSnapshot)[0];
		}

		/// <summary>
		/// Whether new data arrived within the given number of ended timeslices (0: the current
		/// one and the one just harvested).
		/// </summary>
		public virtual bool IGatherer_hasNewData(int timeslices)
		{
			lock (this)
			{
				return fTimeslicesWithoutNewData <= timeslices;
			}
		}

		public virtual long IGatherer_getStartTimestamp()
		{
			return fStartTimestampInMillis;
		}
	}
}
