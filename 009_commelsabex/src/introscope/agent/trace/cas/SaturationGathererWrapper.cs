using com.melsabex.introscope.agent.trace.hc2;

namespace com.melsabex.introscope.agent.trace.cas
{
	/// <summary>
	/// Saturation gatherer: the value is the current level of a resource in use (set directly,
	/// or moved up and down by one per use), minimum and maximum are the lowest and highest
	/// levels since the last reset, the count is the number of level changes. The level outlives
	/// a reset; the two static instancers only create working instances.
	/// </summary>
	public class SaturationGathererWrapper : MetricGathererWrapper
	{
		private static readonly SaturationGathererWrapper kConsumedInstancer = new SaturationGathererWrapper(true);
		private static readonly SaturationGathererWrapper kNonConsumedInstancer = new SaturationGathererWrapper(false);

		private long fValue;
		private long fCount;
		private long fMinimum;
		private long fMaximum;

		public static SaturationGathererWrapper getFactory(bool shouldBeConsumed)
		{
			return shouldBeConsumed ? kConsumedInstancer : kNonConsumedInstancer;
		}

		private SaturationGathererWrapper(bool shouldBeConsumedOnRead) : base(shouldBeConsumedOnRead)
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

		/// <summary>The level is now l.</summary>
		public override void combineValue(long l)
		{
			setValue(l);
		}

		public override void setValue(long value_Renamed)
		{
			fValue = value_Renamed;
			fCount++;
			widenMinMax(value_Renamed);
		}

		protected internal override void increase()
		{
			setValue(fValue + 1);
		}

		protected internal override void decrease()
		{
			setValue(fValue - 1);
		}

		public override void reset()
		{
			fCount = 0;
			resetMinMax();
		}

		public override void resetMinMax()
		{
			fMinimum = fValue;
			fMaximum = fValue;
		}

		/// <summary>The parts of one resource add up to its level.</summary>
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

		public override ISharedElement getSharedElementInstance()
		{
			return new SaturationGathererWrapper(shouldBeConsumendOnRead());
		}

		private void widenMinMax(long value_Renamed)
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
