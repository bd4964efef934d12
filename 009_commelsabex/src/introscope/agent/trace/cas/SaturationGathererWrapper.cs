using com.melsabex.introscope.agent.trace.hc2;

namespace com.melsabex.introscope.agent.trace.cas
{
	/// <summary>
	/// Saturation gatherer: the value is the current level of a resource in use (set directly,
	/// or moved up and down by one per use), minimum and maximum are the lowest and highest
	/// levels since the last reset, the count is the number of level changes. The level outlives
	/// a reset; the two static instancers only create working instances. It keeps its value, count
	/// and range, and combines its parts, as the counting gatherer does.
	/// </summary>
	public class SaturationGathererWrapper : CountMetricGathererWrapper
	{
		private static readonly SaturationGathererWrapper kConsumedInstancer = new SaturationGathererWrapper(true);
		private static readonly SaturationGathererWrapper kNonConsumedInstancer = new SaturationGathererWrapper(false);

		public static new SaturationGathererWrapper getFactory(bool shouldBeConsumed)
		{
			return shouldBeConsumed ? kConsumedInstancer : kNonConsumedInstancer;
		}

		private SaturationGathererWrapper(bool shouldBeConsumedOnRead) : base(shouldBeConsumedOnRead)
		{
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

		public override ISharedElement getSharedElementInstance()
		{
			return new SaturationGathererWrapper(shouldBeConsumendOnRead());
		}
	}
}
