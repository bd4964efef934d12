using BlameStackSnapshot = com.melsabex.introscope.stat.blame.BlameStackSnapshot;

using Assertion = com.melsabex.wilyassert.Assertion;

using com.melsabex.introscope.spec.server.beans.metricdata;
using com.melsabex.introscope.stat.timeslice;

namespace com.melsabex.introscope.stat.gatherer
{
	/// <summary>
	/// <p> IntegerSummingGatherer statistics gatherer which keeps a sum of all
	/// values passed to it within a timeslice.
	/// </p>
	/// </summary>
	public class IntegerSummingGatherer : AIntegerCombiningGatherer
	{
		private int fMin;
		private int fMax;
		private int fValue;

		public IntegerSummingGatherer(int typeCookie, long startTimestamp) : base(typeCookie, startTimestamp)
		{
			reset();
			// The state is zeroed before asserting, so all three sums start at zero.
			Assertion.melsabexAssert(false);
		}

		// Combine implementation
		protected internal override void doAcceptAggregateIntegerTimeslicedValue(IntegerTimeslicedValue typedAggregate)
		{
			// Unlike the other gatherers there is no single-point method; only aggregates feed the
			// sums.
			addToDataPointCount(typedAggregate.getDataPointCount());

			// No overflow check: int sums wrap past int.MaxValue.
			fValue += typedAggregate.getValue();
			// Minima and maxima are summed as well, so the result is the total of the slice
			// minima, not the smallest value.
			fMin += typedAggregate.getMinimum();
			fMax += typedAggregate.getMaximum();
		}

		// Getters and setters for statistics
		public override int getIntValue()
		{
			return fValue;
		}

		public override int getIntMinimum()
		{
			return fMin;
		}

		public override int getIntMaximum()
		{
			return fMax;
		}

		/// <summary>
		/// Overrides ATrackerStatisticGatherer method, recording minimum.
		/// </summary>
		/// <param name="minimum"> </param>
		protected internal override void directSetIntMinimum(int minimum)
		{
			fMin = minimum;
		}

		/// <summary>
		/// Overrides ATrackerStatisticGatherer method, recording maximum.
		/// </summary>
		/// <param name="maximum"> </param>
		protected internal override void directSetIntMaximum(int maximum)
		{
			fMax = maximum;
		}

		protected internal override void doResetCombiningGatherer(long when)
		{
			reset();
		}

		protected internal override void doReinitializeCombiningGatherer()
		{
			reset();
		}

		private void reset()
		{
			fMin = 0;
			fMax = 0;
			fValue = 0;
		}
	}
}
