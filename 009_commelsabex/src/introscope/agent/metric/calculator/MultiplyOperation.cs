/*
 * Multiplies two numeric timesliced values component by component for value, minimum and maximum;
 * non-numeric inputs give null.
 */
using com.melsabex.introscope.spec.server.beans.metricdata;
using com.melsabex.introscope.stat.timeslice;
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.stat.blame;

namespace com.melsabex.introscope.agent.metric.calculator
{
	/// <summary>
	/// Multiplies two numeric values. The result is long when either side is long or the product exceeds int range, otherwise int.
	/// </summary>
	public class MultiplyOperation : BinaryOperation
	{
		public MultiplyOperation(Operation op1, Operation op2) : base(op1, op2)
		{
		}
		
		protected override IMetricDataValue calculate(IMetricDataValue v1, IMetricDataValue v2)
		{
			IMetricDataValue result = null;
			if (v1 is ANumericalTimeslicedValue && v2 is ANumericalTimeslicedValue)
			{
				result = multiplyNumericalTimeslicedValues((ANumericalTimeslicedValue) v1, (ANumericalTimeslicedValue) v2);
			}
			return result;
		}
		
		/// <summary>
		/// The type is v1's unless v1 is a constant, in which case it is v2's. Start and stop times
		/// are v1's when positive, otherwise v2's, and v1's blame stack is used unless it is null.
		/// Data is absent only when both sides are, and data point counts are added.
		/// </summary>
		private ANumericalTimeslicedValue multiplyNumericalTimeslicedValues(
			ANumericalTimeslicedValue v1, ANumericalTimeslicedValue v2)
		{
			ANumericalTimeslicedValue result = null;
			// Get result type
			int type = !TypeInquisitor.isConstant(v1.getType()) ? v1.getType()
					: v2.getType();
			// get timestamps
			long ts1 = v1.getStartTimestampInMillis() > 0 ? 
				v1.getStartTimestampInMillis() 
				: v2.getStartTimestampInMillis();
			long ts2 = v1.getStopTimestampInMillis() > 0 ? 
				v1.getStopTimestampInMillis() 
				: v2.getStopTimestampInMillis();
			// get blame stack
			BlameStackSnapshot blameStack = v1.getBlameStackSnapshot() != null ? 
				v1.getBlameStackSnapshot()
				: v2.getBlameStackSnapshot();
			// get absent
			bool dataIsAbsent = v1.dataIsAbsent() && v2.dataIsAbsent();
			// get datapointcount
			long dataPointCount = v1.getDataPointCount() + v2.getDataPointCount();
			// value, min, max
			if (v1 is LongTimeslicedValue || v2 is LongTimeslicedValue)
			{
				long value = v1.getValueAsLong()
						* v2.getValueAsLong();
				// Minimum and maximum are each multiplied with their counterpart: mins of 2 and 3
				// give 6, whatever the values are.
				long min = v1.getMinimumAsLong()
						* v2.getMinimumAsLong();
				long max = v1.getMaximumAsLong()
						* v2.getMaximumAsLong();
				result = new LongTimeslicedValue(type, ts1, ts2,
						blameStack, dataPointCount,
						dataIsAbsent, value, min, max);
			}
			else
			{
				// Products are computed as long; a long value is returned when they exceed int range.
				long value = v1.getValueAsLong()
						* v2.getValueAsLong();
				long min = v1.getMinimumAsLong()
						* v2.getMinimumAsLong();
				long max = v1.getMaximumAsLong()
						* v2.getMaximumAsLong();
				// All three products must fit for an int result, so one overflowing component
				// makes the whole result long. Example: 50000 × 50000 = 2,500,000,000 is above
				// int.MaxValue 2,147,483,647, so a LongTimeslicedValue is returned.
				if (fitsInInt(value) && fitsInInt(min) && fitsInInt(max))
				{
					result = new IntegerTimeslicedValue(type, ts1, ts2,
							blameStack, dataPointCount, dataIsAbsent,
							(int)value, (int)min, (int)max);
				}
				else
				{
					result = new LongTimeslicedValue(type, ts1, ts2,
							blameStack, dataPointCount,
							dataIsAbsent, value, min, max);
				}
			}
			return result;
		}
		
		/// <summary>
		/// The bounds are inclusive, so int.MinValue and int.MaxValue themselves still fit.
		/// </summary>
		private static bool fitsInInt(long x)
		{
			return x >= int.MinValue && x <= int.MaxValue;
		}
	}
}
