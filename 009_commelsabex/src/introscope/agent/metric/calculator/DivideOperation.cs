/*
 * Divides one numeric timesliced value by another, component by component: value by value, minimum
 * by minimum and maximum by maximum. Non-numeric inputs give null.
 */
using com.melsabex.introscope.spec.server.beans.metricdata;
using com.melsabex.introscope.stat.timeslice;
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.stat.blame;

namespace com.melsabex.introscope.agent.metric.calculator
{
	public class DivideOperation : BinaryOperation
	{
		public DivideOperation(Operation op1, Operation op2) : base(op1, op2)
		{
		}
		
		protected override IMetricDataValue calculate(IMetricDataValue v1, IMetricDataValue v2)
		{
			IMetricDataValue result = null;
			if (v1 is ANumericalTimeslicedValue && v2 is ANumericalTimeslicedValue)
			{
				result = divideNumericalTimeslicedValues((ANumericalTimeslicedValue) v1, (ANumericalTimeslicedValue) v2);
			}
			return result;
		}
		
		/// <summary>
		/// The result takes v1's type unless v1 is a constant, in which case it takes v2's. Start
		/// and stop times come from v1 unless they are not positive, and v1's blame stack is used
		/// unless it is null. Data is absent only when both sides are absent, and data point counts
		/// are added.
		/// </summary>
		private ANumericalTimeslicedValue divideNumericalTimeslicedValues(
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
				// Any zero divisor yields 0 for that component instead of throwing. Example: value
				// 10/2 = 5, min 4/0 = 0, max 20/5 = 4.
				long value = v2.getValueAsLong() != 0 ? v1.getValueAsLong()
						/ v2.getValueAsLong() : 0;
				long min = v2.getMinimumAsLong() != 0 ? v1.getMinimumAsLong()
						/ v2.getMinimumAsLong() : 0;
				long max = v2.getMaximumAsLong() != 0 ? v1.getMaximumAsLong()
						/ v2.getMaximumAsLong() : 0;
				result = new LongTimeslicedValue(type, ts1, ts2,
						blameStack, dataPointCount,
						dataIsAbsent, value, min, max);
			}
			else
			{
				// Both sides are cast to int before dividing, and integer division truncates
				// toward zero, so 7/2 gives 3 and -7/2 gives -3.
				int value = v2.getValueAsLong() != 0 ? (int)v1.getValueAsLong()
						/ (int)v2.getValueAsLong() : 0;
				int min = v2.getMinimumAsLong() != 0 ? (int)v1.getMinimumAsLong()
						/ (int)v2.getMinimumAsLong() : 0;
				int max = v2.getMaximumAsLong() != 0 ? (int)v1.getMaximumAsLong()
						/ (int)v2.getMaximumAsLong() : 0;
				result = new IntegerTimeslicedValue(type, ts1, ts2,
						blameStack, dataPointCount, dataIsAbsent,
						value, min, max);
			}
			return result;
		}
	}
}
