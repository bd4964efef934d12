using com.melsabex.introscope.spec.server.beans.metricdata;
using com.melsabex.introscope.stat.blame;
using com.melsabex.introscope.stat.timeslice;
using com.melsabex.introscope.stat.timeslice.value;

namespace com.melsabex.introscope.stat.gatherer
{
	/// <summary>
	/// Base of the gatherers whose timeslice is one value combined from many data points: keeps
	/// the data point count of the current timeslice and harvests one value per timeslice.
	/// </summary>
	public abstract class ACombiningGatherer : AGatherer
	{
		private long fDataPointCount;

		protected internal ACombiningGatherer(int typeCookie, long startTimestamp) : base(typeCookie, startTimestamp)
		{
		}

		/// <summary>The value of the current timeslice, ending at when.</summary>
		protected internal abstract ATimeslicedValue doCombiningHarvest(long when, BlameStackSnapshot blameStack);

		protected internal abstract void doResetCombiningGatherer(long when);

		protected internal abstract void doReinitializeCombiningGatherer();

		protected internal override ATimeslicedValue[] doHarvest(long when, BlameStackSnapshot blameStack)
		{
			return new ATimeslicedValue[] {doCombiningHarvest(when, blameStack)};
		}

		/// <summary>
		/// The subclass's values are cleared before the start timestamp moves, so the new
		/// timeslice begins only after the old values are gone.
		/// </summary>
		protected internal override void doReset(long when)
		{
			fDataPointCount = 0;
			doResetCombiningGatherer(when);
			resetStartTimestamp(when);
		}

		protected internal override void doReinitialize()
		{
			fDataPointCount = 0;
			doReinitializeCombiningGatherer();
		}

		public override bool IGatherer_canCombineData()
		{
			return true;
		}

		public long getDataPointCount()
		{
			return fDataPointCount;
		}

		/// <summary>Whether the current timeslice has no data point yet.</summary>
		protected internal bool noDataPointsReceived()
		{
			return fDataPointCount == 0;
		}

		/// <summary>Counts one new data point.</summary>
		protected internal void incrementDataPointCount()
		{
			lock (this)
			{
				incrementDataPointCountNonSync();
			}
		}

		protected internal void incrementDataPointCountNonSync()
		{
			fDataPointCount++;
			newDataPointsReceived();
		}

		/// <summary>Adds the points of a combined value (or a batch); callers note new data themselves.</summary>
		protected internal void addToDataPointCount(long count)
		{
			lock (this)
			{
				addToDataPointCountNonSync(count);
			}
		}

		protected internal void addToDataPointCountNonSync(long count)
		{
			fDataPointCount += count;
		}

		/// <summary>
		/// Merges two integer values of which at least one is absent: the result spans both
		/// times and carries the data of the present one, or is absent when both are.
		/// </summary>
		public static IMetricDataValue absentInt(IntegerTimeslicedValue value1, IntegerTimeslicedValue value2)
		{
			IntegerTimeslicedValue present = !value1.dataIsAbsent() ? value1 : (!value2.dataIsAbsent() ? value2 : null);
			if (present == null)
			{
				return new IntegerTimeslicedValue(value1.getType(), value1.getStartTimestampInMillis(), value2.getStopTimestampInMillis(), null, true);
			}
			return new IntegerTimeslicedValue(value1.getType(), value1.getStartTimestampInMillis(), value2.getStopTimestampInMillis(), null, present.getDataPointCount(), false, present.getValue(), present.getMinimum(), present.getMaximum());
		}

		/// <summary>As absentInt, for long values.</summary>
		public static IMetricDataValue absentLong(LongTimeslicedValue value1, LongTimeslicedValue value2)
		{
			LongTimeslicedValue present = !value1.dataIsAbsent() ? value1 : (!value2.dataIsAbsent() ? value2 : null);
			if (present == null)
			{
				return new LongTimeslicedValue(value1.getType(), value1.getStartTimestampInMillis(), value2.getStopTimestampInMillis(), null, true);
			}
			return new LongTimeslicedValue(value1.getType(), value1.getStartTimestampInMillis(), value2.getStopTimestampInMillis(), null, present.getDataPointCount(), false, present.getValue(), present.getMinimum(), present.getMaximum());
		}
	}
}
