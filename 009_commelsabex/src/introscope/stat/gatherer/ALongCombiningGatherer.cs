using com.melsabex.introscope.spec.server.beans.metricdata;
using com.melsabex.introscope.stat.blame;
using com.melsabex.introscope.stat.timeslice;

namespace com.melsabex.introscope.stat.gatherer
{
	/// <summary>
	/// Base of the combining gatherers of long values: harvests value, minimum and maximum as
	/// one LongTimeslicedValue and keeps the bounds of the current timeslice.
	/// </summary>
	public abstract class ALongCombiningGatherer : ACombiningGatherer
	{
		protected internal ALongCombiningGatherer(int typeCookie, long startTimestamp) : base(typeCookie, startTimestamp)
		{
		}

		public abstract long getLongValue();

		public abstract long getLongMinimum();

		public abstract long getLongMaximum();

		protected internal abstract void directSetLongMinimum(long minimum);

		protected internal abstract void directSetLongMaximum(long maximum);

		protected internal abstract void doAcceptAggregateLongTimeslicedValue(LongTimeslicedValue typedAggregate);

		protected internal override ATimeslicedValue doCombiningHarvest(long when, BlameStackSnapshot blameStack)
		{
			if (isDataAbsent())
			{
				return new LongTimeslicedValue(getESETypeCookie(), getStartTimestampInMillis(), when, blameStack, true);
			}
			return new LongTimeslicedValue(getESETypeCookie(), getStartTimestampInMillis(), when, blameStack, getDataPointCount(), false, getLongValue(), getLongMinimum(), getLongMaximum());
		}

		protected internal override void doAcceptAggregateTimeslicedValue(IMetricDataValue value)
		{
			doAcceptAggregateLongTimeslicedValue(LongTimeslicedValue.checkedCast(value));
		}

		/// <summary>
		/// Widens the bounds to a new point; the first point of a timeslice sets both bounds. Call
		/// it before counting the point.
		/// </summary>
		protected internal void syncSinglePointBounds(long value)
		{
			if (noDataPointsReceived())
			{
				directSetLongMinimum(value);
				directSetLongMaximum(value);
				return;
			}
			if (value < getLongMinimum())
			{
				directSetLongMinimum(value);
			}
			if (value > getLongMaximum())
			{
				directSetLongMaximum(value);
			}
		}

		/// <summary>
		/// Widens the bounds to those of a combined value; into an empty timeslice its bounds are
		/// taken as they are. Call it before adding the value's points.
		/// </summary>
		protected internal void syncAggregateBounds(LongTimeslicedValue typedAggregate)
		{
			if (noDataPointsReceived())
			{
				directSetLongMinimum(typedAggregate.getMinimum());
				directSetLongMaximum(typedAggregate.getMaximum());
				return;
			}
			if (typedAggregate.getMinimum() < getLongMinimum())
			{
				directSetLongMinimum(typedAggregate.getMinimum());
			}
			if (typedAggregate.getMaximum() > getLongMaximum())
			{
				directSetLongMaximum(typedAggregate.getMaximum());
			}
		}
	}
}
