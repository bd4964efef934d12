/*
 * Average gatherer built around a RunningLongAverage engine. Two static instances, one per
 * consumed-on-read setting, act as factories and share one static engine. getInstance and
 * getSharedElementInstance return a new wrapper with its own engine. Values arrive one at a time
 * through combineValue or merge, or as whole aggregates through specificCombine; increase and
 * decrease throw.
 */
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.math;
using System;

namespace com.melsabex.introscope.agent.trace.hc2
{

	public class AverageMetricGathererWrapper : MetricGathererWrapper
	{
		/// <summary>
		/// Both factory instances use this single engine, so anything combined into either of them
		/// changes state they share.
		/// </summary>
		private static readonly RunningLongAverage kNullEngine = new RunningLongAverage();
		private static readonly AverageMetricGathererWrapper kConsumedInstancer = new AverageMetricGathererWrapper(true);
		private static readonly AverageMetricGathererWrapper kNonConsumedInstancer = new AverageMetricGathererWrapper(false);
		private RunningLongAverage engine;

		/// <summary>
		/// true returns the consumed-on-read instance and false the other one; each call returns
		/// the same object.
		/// </summary>
		public static AverageMetricGathererWrapper getFactory(bool shouldBeConsumed)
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

		/// <summary>
		/// Used only by the two static fields, which makes them share kNullEngine.
		/// </summary>
		private AverageMetricGathererWrapper(bool shouldBeConsumedOnRead) : this(shouldBeConsumedOnRead, isOnlyInstancer: true)
		{
		}

		private AverageMetricGathererWrapper(bool shouldBeConsumedOnRead, bool isOnlyInstancer) : base(shouldBeConsumedOnRead)
		{
			engine = isOnlyInstancer ? kNullEngine : new RunningLongAverage();
		}

		public override long getValue()
		{
			return engine.getAverage();
		}

		public override IGathererElement getInstance()
		{
			return getSharedElementInstance();
		}

		public override ISharedElement getSharedElementInstance()
		{
			// Keeps the consumed-on-read setting and gets a new engine, so values stay separate
			// per instance.
			return new AverageMetricGathererWrapper(shouldBeConsumendOnRead(), false);
		}

		public override long getCount()
		{
			return engine.getCount();
		}

		public override void combineValue(long i)
		{
			engine.combineValue(i);
		}

		public override void reset()
		{
			engine.reset();
		}

		public override long getMaximum()
		{
			return engine.getMaximum();
		}

		public override long getMinimum()
		{
			return engine.getMinimum();
		}

		/// <summary>
		/// Merges a whole aggregate (value, count, minimum, maximum) at once instead of one value.
		/// </summary>
		protected internal override void specificCombine(ISharedElement offered)
		{
			engine.combineValue(offered.getValue(), offered.getCount(), offered.getMinimum(), offered.getMaximum());
		}

		/// <summary>
		/// Records the start time, then adds the single value to the average.
		/// </summary>
		public void merge(long value_Renamed, long start)
		{
			combineTime(start);
			engine.combineValue(value_Renamed);
		}

		public void merge(int value_Renamed, long start)
		{
			combineTime(start);
			engine.combineValue(value_Renamed);
		}

		/// <summary>
		/// Throws ApplicationException; only value-based combining is supported.
		/// </summary>
		protected internal override void decrease()
		{
			throw new System.ApplicationException("Not Implemented");
		}

		protected internal override void increase()
		{
			throw new System.ApplicationException("Not Implemented");
		}

		public override void resetMinMax()
		{
			engine.resetMinMax();
		}

		/// <summary>
		/// Ignored; the average changes only by combining values or by reset.
		/// </summary>
		public override void setValue(long value_Renamed)
		{
		}

		protected internal override void forceSpecificCombine(ISharedElement offered)
		{
			specificCombine(offered);
		}
	}
}
