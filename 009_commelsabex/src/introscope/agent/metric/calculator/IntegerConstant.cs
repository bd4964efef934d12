/*
 * Wraps a fixed integer as a constant-typed IntegerTimeslicedValue with zero timestamps and
 * returns it whatever variables are passed. Because of the constant type and zero times, the
 * arithmetic operations take type and timestamps from the other operand.
 */
using com.melsabex.introscope.stat.timeslice;
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.spec.server.beans.metricdata;

namespace com.melsabex.introscope.agent.metric.calculator
{
	public class IntegerConstant : Operation
	{
		private IntegerTimeslicedValue value;

		private IntegerConstant(int value)
		{
			this.value = new IntegerTimeslicedValue(MetricTypes.kIntegerConstant, 0, 0, null, 0, false, value, value, value);
		}

		public override IMetricDataValue invoke(string[] vars)
		{
			return this.getValue();
		}

		public IntegerTimeslicedValue getValue()
		{
			return this.value;
		}
	}
}
