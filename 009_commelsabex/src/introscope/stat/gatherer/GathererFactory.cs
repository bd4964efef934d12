/*
 * Turns a metric type cookie into a concrete gatherer by asking TypeInquisitor about the type. It
 * checks first whether the type is constant or changing, then whether it is integer, long or
 * string, then which counter kind it is. Three builders share this decision tree and differ mainly
 * for counters: a plain one, one for aggregating over time and one for aggregating across sources.
 * The aggregateByTime and aggregateBySpace helpers merge two metric values, either through a
 * gatherer class's own static merge or by feeding both into a fresh gatherer. A static array of
 * hash maps, chosen by a string's hash, holds the per-metric-class gatherer lists that
 * BlameHandlingGatherer fills.
 */
#nullable disable
using com.melsabex.wilyassert;
using System;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.spec.server.beans.metricdata;
using com.melsabex.introscope.stat.timeslice;
namespace com.melsabex.introscope.stat.gatherer
{
	
	
	public class GathererFactory
	{
		/// <summary>
		/// The cache has 2 to this power maps, so 8 gives 256 maps and a mask of 255.
		/// </summary>
		private const int kPowerOfTwoForMapCount = 8;
		private static readonly int kMetricGroupMapCount;
		private static readonly int kMask;
		/// <summary>
		/// Filled once by the static constructor with one empty map per slot and shared by every
		/// caller. BlameHandlingGatherer locks a map before changing the lists in it.
		/// </summary>
		public static MapGlue[] BlameStackSnapshotCache;
		
		private GathererFactory()
		{
		}
		
		public static IGatherer newGathererByTypeSafe(int typeCookie, long when)
		{
			return newGathererByType(typeCookie, when);
		}
		
		/// <summary>
		/// dataIsInitiallyPresent and initialValue are ignored, so the result equals
		/// newGathererByType(typeCookie, when).
		/// </summary>
		public static IGatherer newGathererByType(int typeCookie, long when, bool dataIsInitiallyPresent, ATimeslicedValue initialValue)
		{
			//this method ignores all the extra information provided by initialValue, because this implementation is Atomic
			return newGathererByType(typeCookie, when);
		}
		
		public static IGatherer newGathererByType(int typeCookie, long when)
		{
			// Constancy is tested before data kind, so a constant type gets the constant gatherer
			// for its data kind. A constant that is not a string, integer or long throws.
			TypeInquisitor inquisitor = new TypeInquisitor(typeCookie);
			if (inquisitor.isConstant())
			{
				if (inquisitor.isString())
				{
					return new StringConstantGatherer(typeCookie, when);
				}
				else if (inquisitor.isInteger())
				{
					return new IntegerConstantGatherer(typeCookie, when);
				}
				else if (inquisitor.isLong())
				{
					return new LongConstantGatherer(typeCookie, when);
				}
				else
				{
					throw new InternalException("unsupported type in newGathererByType");
				}
			}
			else if (inquisitor.isInteger())
			{
				if (inquisitor.isFluctuatingCounter())
				{
					//raw counts values
					IGatherer gatherer;
					// Integer fluctuating counters that are additive aggregators get the
					// aggregating subclass; all others get the plain one.
					if (!inquisitor.isAdditiveAggregator())
						gatherer = new IntegerFluctuatingCounterGatherer(typeCookie, when);
					else
						gatherer = new IntegerAggregatingFluctuatingCounterGatherer(typeCookie, when);
					return gatherer;
				}
				else if (inquisitor.isDuration() || inquisitor.isPercentage())
				{
					return new IntegerAverageGatherer(typeCookie, when);
				}
				else if (inquisitor.isRate())
				{
					return new RateGatherer(typeCookie, when);
				}
				else if (inquisitor.isSaturation())
				{
					return new IntegerMaxGatherer(typeCookie, when);
				}
				else if (inquisitor.isMonotonicallyIncreasingCounter() || inquisitor.isTimestamp())
				{
					return new IntegerMonotonicallyIncreasingCounterGatherer(typeCookie, when);
				}
				else
				{
					throw new InternalException("unsupported changing integer type in newGathererByType");
				}
			}
			else if (inquisitor.isLong())
			{
				// Long types have no rate or saturation branch here, so those kinds throw for
				// longs.
				if (inquisitor.isFluctuatingCounter())
				{
					return new LongFluctuatingCounterGatherer(typeCookie, when);
				}
				else if (inquisitor.isDuration() || inquisitor.isPercentage())
				{
					return new LongAverageGatherer(typeCookie, when);
				}
				else if (inquisitor.isIntervalCounter())
				{
					return new IntervalCounterGatherer(typeCookie, when);
				}
				else if (inquisitor.isMonotonicallyIncreasingCounter() || inquisitor.isTimestamp())
				{
					return new LongMonotonicallyIncreasingCounterGatherer(typeCookie, when);
				}
				else
				{
					throw new InternalException("unsupported changing long type in newGathererByType");
				}
			}
			else if (inquisitor.isString())
			{
				return new StringEveryEventGatherer(typeCookie, when);
			}
			else
			{
				throw new InternalException("unsupported changing type in newGathererByType");
			}
		}
		
		/// <summary>
		/// dataIsInitiallyPresent is ignored.
		/// </summary>
		public static IGatherer newTimeAggregatingGathererByType(int typeCookie, long when, bool dataIsInitiallyPresent)
		{
			return newTimeAggregatingGathererByType(typeCookie, when);
		}
		
		public static IGatherer newTimeAggregatingGathererByType(int typeCookie, long when)
		{
			TypeInquisitor inquisitor = new TypeInquisitor(typeCookie);
			if (inquisitor.isConstant())
			{
				if (inquisitor.isString())
				{
					return new StringConstantGatherer(typeCookie, when);
				}
				else if (inquisitor.isInteger())
				{
					return new IntegerConstantGatherer(typeCookie, when);
				}
				else if (inquisitor.isLong())
				{
					return new LongConstantGatherer(typeCookie, when);
				}
				else
				{
					throw new InternalException("unsupported type in newGathererByType");
				}
			}
			else if (inquisitor.isInteger())
			{
				// When aggregating over time, fluctuating counters keep the maximum unless the
				// type asks for the minimum, and the additive-aggregator distinction is not used.
				// The other kinds get the same gatherers as in newGathererByType.
				if (inquisitor.isFluctuatingCounter())
				{
					IGatherer gatherer;
					if (!inquisitor.isTimeAggregatingByMin())
						gatherer = new IntegerFluctuatingMaxGatherer(typeCookie, when);
					else
						gatherer = new IntegerFluctuatingMinGatherer(typeCookie, when);
					return gatherer;
				}
				else if (inquisitor.isDuration() || inquisitor.isPercentage())
				{
					return new IntegerAverageGatherer(typeCookie, when);
				}
				else if (inquisitor.isRate())
				{
					return new RateGatherer(typeCookie, when);
				}
				else if (inquisitor.isSaturation())
				{
					return new IntegerMaxGatherer(typeCookie, when);
				}
				else if (inquisitor.isMonotonicallyIncreasingCounter() || inquisitor.isTimestamp())
				{
					return new IntegerMonotonicallyIncreasingCounterGatherer(typeCookie, when);
				}
				else
				{
					throw new InternalException("unsupported changing integer type in newGathererByType");
				}
			}
			else if (inquisitor.isLong())
			{
				if (inquisitor.isFluctuatingCounter())
				{
					IGatherer gatherer;
					if (!inquisitor.isTimeAggregatingByMin())
						gatherer = new LongFluctuatingMaxGatherer(typeCookie, when);
					else
						gatherer = new LongFluctuatingMinGatherer(typeCookie, when);
					return gatherer;
				}
				else if (inquisitor.isDuration() || inquisitor.isPercentage())
				{
					return new LongAverageGatherer(typeCookie, when);
				}
				else if (inquisitor.isIntervalCounter())
				{
					return new IntervalCounterGatherer(typeCookie, when);
				}
				else if (inquisitor.isMonotonicallyIncreasingCounter() || inquisitor.isTimestamp())
				{
					return new LongMonotonicallyIncreasingCounterGatherer(typeCookie, when);
				}
				else
				{
					throw new InternalException("unsupported changing long type in newGathererByType");
				}
			}
			else if (inquisitor.isString())
			{
				return new StringEveryEventGatherer(typeCookie, when);
			}
			else
			{
				throw new InternalException("unsupported changing type in newGathererByType");
			}
		}
		
		public static IGatherer newSpaceAggregatingGathererByType(int typeCookie, long when, bool dataIsInitiallyPresent)
		{
			return newSpaceAggregatingGathererByType(typeCookie, when);
		}
		
		public static IGatherer newSpaceAggregatingGathererByType(int typeCookie, long when)
		{
			TypeInquisitor inquisitor = new TypeInquisitor(typeCookie);
			if (inquisitor.isConstant())
			{
				if (inquisitor.isString())
				{
					return new StringConstantGatherer(typeCookie, when);
				}
				else if (inquisitor.isInteger())
				{
					return new IntegerConstantGatherer(typeCookie, when);
				}
				else if (inquisitor.isLong())
				{
					return new LongConstantGatherer(typeCookie, when);
				}
				else
				{
					throw new InternalException("unsupported constant type in newGathererByType");
				}
			}
			else if (inquisitor.isInteger())
			{
				// When aggregating across sources, fluctuating counters, monotonically increasing
				// counters and timestamps are all summed. The other kinds match the
				// time-aggregating choices.
				if (inquisitor.isFluctuatingCounter())
				{
					return new IntegerSummingGatherer(typeCookie, when);
				}
				else if (inquisitor.isDuration() || inquisitor.isPercentage())
				{
					return new IntegerAverageGatherer(typeCookie, when);
				}
				else if (inquisitor.isRate())
				{
					return new RateGatherer(typeCookie, when);
				}
				else if (inquisitor.isSaturation())
				{
					return new IntegerMaxGatherer(typeCookie, when);
				}
				else if (inquisitor.isMonotonicallyIncreasingCounter() || inquisitor.isTimestamp())
				{
					return new IntegerSummingGatherer(typeCookie, when);
				}
				else
				{
					throw new InternalException("unsupported changing integer type in newGathererByType");
				}
			}
			else if (inquisitor.isLong())
			{
				if (inquisitor.isFluctuatingCounter())
				{
					return new LongSummingGatherer(typeCookie, when);
				}
				else if (inquisitor.isDuration() || inquisitor.isPercentage())
				{
					return new LongAverageGatherer(typeCookie, when);
				}
				else if (inquisitor.isIntervalCounter())
				{
					return new IntervalCounterGatherer(typeCookie, when);
				}
				else if (inquisitor.isMonotonicallyIncreasingCounter() || inquisitor.isTimestamp())
				{
					return new LongSummingGatherer(typeCookie, when);
				}
				else
				{
					throw new InternalException("unsupported changing long type in newGathererByType");
				}
			}
			else if (inquisitor.isString())
			{
				return new StringEveryEventGatherer(typeCookie, when);
			}
			else
			{
				throw new InternalException("unsupported changing type in newGathererByType");
			}
		}
		
		/// <summary>
		/// Starts a fresh time-aggregating gatherer at value1's start, feeds it both values and
		/// harvests at value2's stop. The result therefore spans from value1's start to value2's
		/// stop, so the earlier value should be passed first. value1 alone decides the type.
		/// </summary>
		private static IMetricDataValue genericAggregateByTime(IMetricDataValue value1, IMetricDataValue value2)
		{
			// nb:  This is inefficient, as the gatherer, e.g., IntegerFluctuatingMaxGatherer is really designed for
			// fast updates on arbitrary items arriving in arbitrary order.
			IGatherer gatherer = newTimeAggregatingGathererByType(value1.getType(), value1.getStartTimestampInMillis());
			gatherer.acceptValueNonSync(value1);
			gatherer.acceptValueNonSync(value2);
			IMetricDataValue result = gatherer.harvestAndAbandonNonSync(value2.getStopTimestampInMillis());
			return result;
		}
		
		/// <summary>
		/// Works like genericAggregateByTime, but with a space-aggregating gatherer.
		/// </summary>
		private static IMetricDataValue genericAggregateBySpace(IMetricDataValue value1, IMetricDataValue value2)
		{
            // nb:  This is inefficient, as the gatherer, e.g., IntegerFluctuatingMaxGatherer is really designed for
            // fast updates on arbitrary items arriving in arbitrary order.
            IGatherer gatherer = newSpaceAggregatingGathererByType(value1.getType(), value1.getStartTimestampInMillis());
			gatherer.acceptValueNonSync(value1);
			gatherer.acceptValueNonSync(value2);
			IMetricDataValue result = gatherer.harvestAndAbandonNonSync(value2.getStopTimestampInMillis());
			return result;
		}
		
		/// <summary>
		/// Every type takes the generic path, which builds one short-lived gatherer per call.
		/// </summary>
		public static IMetricDataValue aggregateBySpace(IMetricDataValue value1, IMetricDataValue value2)
		{
			return genericAggregateBySpace(value1, value2);
		}
		
		public static IMetricDataValue aggregateByTime(IMetricDataValue value1, IMetricDataValue value2)
		{
			// The type of value1 alone chooses the merge. Kinds whose gatherer class has a static
			// aggregateByTime use it. Constants, strings, monotonically increasing counters and
			// timestamps fall back to the generic gatherer path, and unsupported combinations
			// throw InternalException.
			TypeInquisitor inquisitor = new TypeInquisitor(value1.getType());
			IMetricDataValue outValue;
			if (inquisitor.isConstant())
			{
				if (inquisitor.isString())
				{
					outValue = genericAggregateByTime(value1, value2);
				}
				else if (inquisitor.isInteger())
				{
					outValue = genericAggregateByTime(value1, value2);
				}
				else if (inquisitor.isLong())
				{
					outValue = genericAggregateByTime(value1, value2);
				}
				else
				{
					throw new InternalException("unsupported type in newGathererByType");
				}
			}
			else if (inquisitor.isInteger())
			{
				if (inquisitor.isFluctuatingCounter())
				{
					//raw counts values
					if (inquisitor.isTimeAggregatingByMin())
					{
						outValue = IntegerFluctuatingMinGatherer.aggregateByTime(value1, value2);
					}
					else
					{
						outValue = IntegerFluctuatingMaxGatherer.aggregateByTime(value1, value2);
					}
				}
				else if (inquisitor.isDuration() || inquisitor.isPercentage())
				{
					outValue = IntegerAverageGatherer.aggregateByTime(value1, value2);
				}
				else if (inquisitor.isRate())
				{
					outValue = RateGatherer.aggregateByTime(value1, value2);
				}
				else if (inquisitor.isSaturation())
				{
					outValue = IntegerMaxGatherer.aggregateByTime(value1, value2);
				}
				else if (inquisitor.isMonotonicallyIncreasingCounter() || inquisitor.isTimestamp())
				{
					outValue = genericAggregateByTime(value1, value2);
				}
				else
				{
					throw new InternalException("unsupported changing integer type in newGathererByType");
				}
			}
			else if (inquisitor.isLong())
			{
				// In the long branch, monotonically increasing counters and timestamps are tested
				// before fluctuating counters, the reverse of the integer branch.
				if (inquisitor.isMonotonicallyIncreasingCounter() || inquisitor.isTimestamp())
				{
					outValue = genericAggregateByTime(value1, value2);
				}
				else if (inquisitor.isFluctuatingCounter())
				{
					if (inquisitor.isTimeAggregatingByMin())
					{
						outValue = LongFluctuatingMinGatherer.aggregateByTime(value1, value2);
					}
					else
					{
						outValue = LongFluctuatingMaxGatherer.aggregateByTime(value1, value2);
					}
				}
				else if (inquisitor.isDuration() || inquisitor.isPercentage())
				{
					outValue = LongAverageGatherer.aggregateByTime(value1, value2);
				}
				else if (inquisitor.isIntervalCounter())
				{
					outValue = IntervalCounterGatherer.aggregateByTime(value1, value2);
				}
				else
				{
					throw new InternalException("unsupported changing long type in newGathererByType");
				}
			}
			else if (inquisitor.isString())
			{
				outValue = genericAggregateByTime(value1, value2);
			}
			else
			{
				throw new InternalException("unsupported changing type in newGathererByType");
			}
			return outValue;
		}
		
		static GathererFactory()
		{
            // Math.Pow returns a double, and 2^8 is exactly 256.0, so the cast loses nothing.
            kMetricGroupMapCount = (int)(Math.Pow(2, kPowerOfTwoForMapCount));
            kMask = kMetricGroupMapCount - 1;
			MapGlue[] tempArray = new HashMapGlue[kMetricGroupMapCount];
			BlameStackSnapshotCache = tempArray;
			for (int i = 0; i < kMetricGroupMapCount; i++)
			{
				BlameStackSnapshotCache[i] = new HashMapGlue();
			}
		}
		
		
		
		/// <summary>
		/// Equal keys always land in the same map, but different keys can share a map, so each map
		/// is still keyed by the full string.
		/// </summary>
		public static MapGlue getBlameStackSnapshotCache(String key)
		{
			int index = getIndex(key);
			return BlameStackSnapshotCache[index];
		}
		
		/// <summary>
		/// Drops the low three bits of the hash and keeps the next eight, which gives 0 to 255 even
		/// for negative hashes because the mask clears the upper bits. For example, a hash of 4660
		/// shifts to 582, and 582 &amp; 255 is 70. string.GetHashCode is stable only within one
		/// process, so these indices should not be stored or shared across processes.
		/// </summary>
		public static int getIndex(String key)
		{
			int index = (key.GetHashCode() >> 3) & kMask;
			return index;
		}
	}
}
