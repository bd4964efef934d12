/*
 * Adds two numeric timesliced metric values into one: the sum of their values, minimums, maximums
 * and data point counts. The type, time window and blame stack are taken from one of the two
 * inputs. Any other pair of value kinds yields null.
 */
using com.melsabex.introscope.spec.server.beans.metricdata;
using com.melsabex.introscope.stat.timeslice;
using com.melsabex.introscope.spec.metric;

namespace com.melsabex.introscope.agent.metric.calculator
{
	public class AddOperation : BinaryOperation
	{
		public AddOperation(Operation op1, Operation op2)
			: base(op1, op2)
		{
		}

		protected override IMetricDataValue calculate(IMetricDataValue v1, IMetricDataValue v2)
		{
			IMetricDataValue result = null;
			// Null here means BinaryOperation records nothing for this variable set.
			if ((v1 is ANumericalTimeslicedValue) && (v2 is ANumericalTimeslicedValue))
			{
				result = addNumericalTimeslicedValues((ANumericalTimeslicedValue)v1, (ANumericalTimeslicedValue)v2);
			}
			return result;
		}

		private ANumericalTimeslicedValue addNumericalTimeslicedValues(ANumericalTimeslicedValue v1, ANumericalTimeslicedValue v2)
		{
			ANumericalTimeslicedValue result = null;
			//inherit the type of the first non-constant type, or just the first if both are not null
			int type = TypeInquisitor.isConstant(v1.getType()) ? v2.getType() : v1.getType();
			// A non-positive timestamp on the first value falls back to the second's; the stop
			// timestamp below follows the same rule.
			long start = v1.getStartTimestampInMillis() > 0 ? v1.getStartTimestampInMillis() : v2.getStartTimestampInMillis();
			long stop = v1.getStopTimestampInMillis() > 0 ? v1.getStopTimestampInMillis() : v2.getStopTimestampInMillis();
			//just choose the blame stack of the first if both are not null
			var blame = v1.getBlameStackSnapshot() != null ? v1.getBlameStackSnapshot() : v2.getBlameStackSnapshot();
			// The sum counts as absent only when both inputs are absent; one present input makes
			// it present.
			bool dataIsAbsent = v1.dataIsAbsent() && v2.dataIsAbsent();
			long dataPointCount = v1.getDataPointCount() + v2.getDataPointCount();

			//return longs if either value has longs in it
			if ((v1 is LongTimeslicedValue) || (v2 is LongTimeslicedValue))
			{
				// Example: value 3, min 1, max 5 plus value 4, min 2, max 6 gives value 7, min 3,
				// max 11.
				long value = v1.getValueAsLong() + v2.getValueAsLong();
				long min = v1.getMinimumAsLong() + v2.getMinimumAsLong();
				long max = v1.getMaximumAsLong() + v2.getMaximumAsLong();
				result = new LongTimeslicedValue(type, start, stop, blame, dataPointCount, dataIsAbsent, value, min, max);
			}
			else
			{
				// Each operand is narrowed to int before the addition.
				int value = (int)v1.getValueAsLong() + (int)v2.getValueAsLong();
				int min = (int)v1.getMinimumAsLong() + (int)v2.getMinimumAsLong();
				int max = (int)v1.getMaximumAsLong() + (int)v2.getMaximumAsLong();
				result = new IntegerTimeslicedValue(type, start, stop, blame, dataPointCount, dataIsAbsent, value, min, max);
			}
			return result;
		}
	}
}
