using BlameStackSnapshot = com.melsabex.introscope.stat.blame.BlameStackSnapshot;

using Assertion = com.melsabex.wilyassert.Assertion;

using com.melsabex.introscope.spec.server.beans.metricdata;
using com.melsabex.introscope.stat.timeslice;

namespace com.melsabex.introscope.stat.gatherer
{
	/// <summary>
	/// <p> IntegerConstantGatherer tracks a constant value; it enforces that
	/// it will never change.  It is built to handle so called SDIs, or
	/// statistics derived from inspection.  These object will report
	/// sampled type data within the loader, and hence it makes no
	/// sense for them to accumulate something. </p>
	/// </summary>
	public class IntegerConstantGatherer : AConstantGatherer
	{
		/// <summary>
		/// Set once from the constructor or replaced by an incoming aggregate; no method adds to
		/// it.
		/// </summary>
		private int fValue;

		/// <summary>
		/// Creates the gatherer without a value; asserts.
		/// </summary>
		public IntegerConstantGatherer(int typeCookie, long startTimestamp) : base(typeCookie, startTimestamp)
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
		public IntegerConstantGatherer(int typeCookie, long startTimestamp, int constantValue) : this(typeCookie, startTimestamp)
		{
			// mark data present
			noteDataIsPresent();

			// Data is marked present before the value is stored, so the first harvest reports the
			// constant instead of an absent slice.
			setIntValue(constantValue);
		}

		// Getters and setters for constant data
		public virtual int getIntValue()
		{
			return fValue;
		}

		private void setIntValue(int newValue)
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
				return new IntegerTimeslicedValue(getESETypeCookie(), getStartTimestampInMillis(), when, blameStack, true);
			}
			else
			{
				return new IntegerTimeslicedValue(getESETypeCookie(), getStartTimestampInMillis(), when, blameStack, getIntValue());
			}
		}

		protected internal override void doAcceptAggregateTimeslicedValue(IMetricDataValue value)
		{
			IntegerTimeslicedValue aggregate = IntegerTimeslicedValue.checkedCast(value);
			// An aggregate replaces the constant rather than combining with it, as a constant
			// cannot accumulate.
			setIntValue(aggregate.getValue());
		}
	}
}
