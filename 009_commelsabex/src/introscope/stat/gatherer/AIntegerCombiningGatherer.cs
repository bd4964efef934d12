using com.melsabex.introscope.spec.server.beans.metricdata;
using com.melsabex.introscope.stat.blame;
using com.melsabex.introscope.stat.timeslice;

namespace com.melsabex.introscope.stat.gatherer
{
	/// <summary>
	/// Base of the combining gatherers of int values: harvests value, minimum and maximum as
	/// one IntegerTimeslicedValue and keeps the bounds of the current timeslice.
	/// </summary>
	public abstract class AIntegerCombiningGatherer : ACombiningGatherer
	{
		protected internal AIntegerCombiningGatherer(int typeCookie, long startTimestamp) : base(typeCookie, startTimestamp)
		{
		}

		public abstract int getIntValue();

		public abstract int getIntMinimum();

		public abstract int getIntMaximum();

		protected internal abstract void directSetIntMinimum(int minimum);

		protected internal abstract void directSetIntMaximum(int maximum);

		protected internal abstract void doAcceptAggregateIntegerTimeslicedValue(IntegerTimeslicedValue typedAggregate);

		protected internal override ATimeslicedValue doCombiningHarvest(long when, BlameStackSnapshot blameStack)
		{
			if (isDataAbsent())
			{
				return new IntegerTimeslicedValue(getESETypeCookie(), getStartTimestampInMillis(), when, blameStack, true);
			}
			return new IntegerTimeslicedValue(getESETypeCookie(), getStartTimestampInMillis(), when, blameStack, getDataPointCount(), false, getIntValue(), getIntMinimum(), getIntMaximum());
		}

		protected internal override void doAcceptAggregateTimeslicedValue(IMetricDataValue value)
		{
			doAcceptAggregateIntegerTimeslicedValue(IntegerTimeslicedValue.checkedCast(value));
		}

		/// <summary>
		/// Widens the bounds to a new point; the first point of a timeslice sets both bounds. Call
		/// it before counting the point.
		/// </summary>
		protected internal void syncSinglePointBounds(int value)
		{
			if (noDataPointsReceived())
			{
				directSetIntMinimum(value);
				directSetIntMaximum(value);
				return;
			}
			if (value < getIntMinimum())
			{
				directSetIntMinimum(value);
			}
			if (value > getIntMaximum())
			{
				directSetIntMaximum(value);
			}
		}

		/// <summary>
		/// Widens the bounds to those of a combined value; into an empty timeslice its bounds are
		/// taken as they are. Call it before adding the value's points.
		/// </summary>
		protected internal void syncAggregateBounds(IntegerTimeslicedValue typedAggregate)
		{
			if (noDataPointsReceived())
			{
				directSetIntMinimum(typedAggregate.getMinimum());
				directSetIntMaximum(typedAggregate.getMaximum());
				return;
			}
			if (typedAggregate.getMinimum() < getIntMinimum())
			{
				directSetIntMinimum(typedAggregate.getMinimum());
			}
			if (typedAggregate.getMaximum() > getIntMaximum())
			{
				directSetIntMaximum(typedAggregate.getMaximum());
			}
		}
	}
}
