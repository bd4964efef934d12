using com.melsabex.introscope.agent.trace.cas;

namespace com.melsabex.introscope.agent.trace.hc2
{
	/// <summary>
	/// Counting gatherer: the value goes up and down by one per event (or by a combined amount),
	/// the count is the number of events, and minimum and maximum follow the value. When it is
	/// consumed on read (a per-interval count) a reset starts the value again at 0; otherwise (a
	/// running count such as concurrent invocations) the value outlives the reset. The two static
	/// instancers only create working instances.
	/// </summary>
	public class CountMetricGathererWrapper : MetricGathererWrapper
	{
		private static readonly CountMetricGathererWrapper kConsumedInstancer = new CountMetricGathererWrapper(true);
		private static readonly CountMetricGathererWrapper kNonConsumedInstancer = new CountMetricGathererWrapper(false);

		protected long fValue;
		protected long fCount;
		private long fMinimum;
		private long fMaximum;

		public static CountMetricGathererWrapper getFactory(bool shouldBeConsumed)
		{
			if (!shouldBeConsumed)
			{
				return kNonConsumedInstancer;
			}
			else
			{
				return kConsumedInstancer;
			}
		}

		protected CountMetricGathererWrapper(bool shouldBeConsumedOnRead) : base(shouldBeConsumedOnRead)
		{
		}

		public override long getValue()
		{
			return fValue;
		}

		public override long getCount()
		{
			return fCount;
		}

		public override long getMinimum()
		{
			return fMinimum;
		}

		public override long getMaximum()
		{
			return fMaximum;
		}

		public override void setValue(long value_Renamed)
		{
			fValue = value_Renamed;
			widenMinMax(value_Renamed);
		}

		public override void combineValue(long l)
		{
			fValue += l;
			fCount++;
			widenMinMax(fValue);
		}

		protected internal override void increase()
		{
			combineValue(1);
		}

		protected internal override void decrease()
		{
			combineValue(-1);
		}

		/// <summary>The events of this interval are gone; a running count keeps its value.</summary>
		public override void reset()
		{
			if (shouldBeConsumendOnRead())
			{
				fValue = 0;
			}
			fCount = 0;
			resetMinMax();
		}

		public override void resetMinMax()
		{
			fMinimum = fValue;
			fMaximum = fValue;
		}

		/// <summary>Adds the other part's value and events (the parts of one metric sum up).</summary>
		protected internal override void specificCombine(ISharedElement offered)
		{
			fValue += offered.getValue();
			fCount += offered.getCount();
			widenMinMax(offered.getMinimum());
			widenMinMax(offered.getMaximum());
			widenMinMax(fValue);
		}

		protected internal override void forceSpecificCombine(ISharedElement offered)
		{
			specificCombine(offered);
		}

		public override IGathererElement getInstance()
		{
			return getSharedElementInstance();
		}

		/// <summary>A new working instance with the same consume-on-read setting.</summary>
		public override ISharedElement getSharedElementInstance()
		{
			return new CountMetricGathererWrapper(shouldBeConsumendOnRead());
		}

		protected void widenMinMax(long value_Renamed)
		{
			if (value_Renamed < fMinimum)
			{
				fMinimum = value_Renamed;
			}
			if (value_Renamed > fMaximum)
			{
				fMaximum = value_Renamed;
			}
		}
	}
}
