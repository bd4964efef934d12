/*
 * Turns interval-counter or rate values into a running total kept per set of pattern variables.
 * Each call adds the current value to the last total stored for the same Variables key, stores the
 * new total, and returns it as a monotonically increasing integer counter.
 */
using System.Collections.Generic;
using com.melsabex.introscope.spec.server.beans.metricdata;
using com.melsabex.introscope.stat.timeslice;
using com.melsabex.introscope.spec.metric;

namespace com.melsabex.introscope.agent.metric.calculator
{
	public class CounterOperation : UnaryOperation
	{
		private Dictionary<Variables, ANumericalTimeslicedValue> lastValueMap = new Dictionary<Variables, ANumericalTimeslicedValue>();
		
		public CounterOperation(Operation op) : base(op)
		{
		}
		
		protected override IMetricDataValue calculate(string[] vars, IMetricDataValue v)
		{
			Variables lvVar = new Variables(vars);
			ANumericalTimeslicedValue lastValue = null;
			if(this.lastValueMap.ContainsKey(lvVar))
			{
				lastValue = (ANumericalTimeslicedValue) this.lastValueMap[lvVar];
			}
			ANumericalTimeslicedValue currValue = v as ANumericalTimeslicedValue;
			ANumericalTimeslicedValue counterValue = null;
			int type = v.getType();
			// Any other type returns null and leaves the stored total unchanged.
			if (!TypeInquisitor.isIntervalCounter(type))
			{
				if (!TypeInquisitor.isRate(v.getType()))
				{
					return null;
				}
			}
			long value = currValue.getValueAsLong();
			long oldValue = 0;
			if (lastValue != null)
			{
				value += lastValue.getValueAsLong();
				oldValue = lastValue.getValueAsLong();
			}
			// Value and maximum are the new total, and minimum is the previous total. Example: a
			// previous total of 10 and a current value of 3 give value 13, min 10, max 13. With no
			// previous total, the value is 3 and the min is 0.
			counterValue = new IntegerTimeslicedValue(
				MetricTypes.kIntegerMonotonicallyIncreasingCounter,
				v.getStartTimestampInMillis(),
				v.getStopTimestampInMillis(),
				null, v.getDataPointCount(), false , (int) value, (int) oldValue, (int)value);
			if (this.lastValueMap.ContainsKey(lvVar))
			{
				this.lastValueMap[lvVar] = counterValue;
			}
			else
			{
				this.lastValueMap.Add(lvVar, counterValue);
			}
			return counterValue;
		}
	}
}
