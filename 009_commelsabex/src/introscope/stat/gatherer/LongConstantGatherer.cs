using BlameStackSnapshot = com.melsabex.introscope.stat.blame.BlameStackSnapshot;

using Assertion = com.melsabex.wilyassert.Assertion;

using com.melsabex.introscope.spec.server.beans.metricdata;
using com.melsabex.introscope.stat.timeslice;

namespace com.melsabex.introscope.stat.gatherer
{
	/// <summary>
	/// <p> LongConstantGatherer tracks a constant value; it enforces that
	/// it will never change.  It is built to handle so called SDIs, or
	/// statistics derived from inspection.  These object will report
	/// sampled type data within the loader, and hence it makes no
	/// sense for them to accumulate something. </p>
	/// </summary>
	public class LongConstantGatherer : AConstantGatherer
	{
		private long fValue;

		/// <summary>
		/// Creates the gatherer without a value; asserts.
		/// </summary>
		public LongConstantGatherer(int typeCookie, long startTimestamp) : base(typeCookie, startTimestamp)
		{
			// The value-less constructor asserts so that a constant gatherer is created only with
			// a value.
			Assertion.melsabexAssert(false);
		}

		/// <summary>
		/// Sets the value of the constant and marks the data as present in the next
		/// harvest. This constructor is required to support SDIs whose loaders do
		/// not want to use constants as samples.
		/// </summary>
		public LongConstantGatherer(int typeCookie, long startTimestamp, long constantValue) : base(typeCookie, startTimestamp)
		{
			// mark data present
			noteDataIsPresent();

			setLongValue(constantValue);
		}

		// Getters and setters for constant data
		public virtual long getLongValue()
		{
			return fValue;
		}

		private void setLongValue(long newValue)
		{
			fValue = newValue;
		}

		// Harvest implementation
		protected internal override ATimeslicedValue doConstantHarvest(long when, BlameStackSnapshot blameStack)
		{
			if (isDataAbsent())
			{
				// An absent harvest carries no value, so readers can tell it apart from a constant
				// of zero.
				return new LongTimeslicedValue(getESETypeCookie(), getStartTimestampInMillis(), when, blameStack, true);
			}
			else
			{
				return new LongTimeslicedValue(getESETypeCookie(), getStartTimestampInMillis(), when, blameStack, getLongValue());
			}
		}

		protected internal override void doAcceptAggregateTimeslicedValue(IMetricDataValue value)
		{
			LongTimeslicedValue aggregate = LongTimeslicedValue.checkedCast(value);
			// An aggregate replaces the constant rather than combining with it.
			setLongValue(aggregate.getValue());
		}
	}
}
