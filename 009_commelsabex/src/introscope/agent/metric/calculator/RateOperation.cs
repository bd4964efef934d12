/*
 * Converts a counter into its change since the previous call for the same Variables key. The
 * current value is stored before anything is returned, so the first call for a key only primes the
 * state and returns null.
 */
using System.Collections.Generic;
using com.melsabex.introscope.spec.server.beans.metricdata;
using com.melsabex.introscope.stat.timeslice;
using com.melsabex.introscope.spec.metric;

namespace com.melsabex.introscope.agent.metric.calculator
{
	public class RateOperation : UnaryOperation
	{
		private Dictionary<Variables, ANumericalTimeslicedValue> lastValueMap = new Dictionary<Variables, ANumericalTimeslicedValue>();
		
		public RateOperation(Operation op) : base(op)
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
			ANumericalTimeslicedValue rateValue = null;
			int type = v.getType();
			// Non-counter types return null without touching the stored value.
			if (!TypeInquisitor.isCounter(type))
			{
				return null;
			}
			if (this.lastValueMap.ContainsKey(lvVar))
			{
				this.lastValueMap[lvVar] = currValue;
			}
			else
			{
				this.lastValueMap.Add(lvVar, currValue);
			}
			if (lastValue == null)
			{
				return null;
			}
			// Example: a previous value of 100 and a current value of 130 give a rate of 30,
			// stored with minimum 0 and maximum 30. The difference is cast to int.
			int value = (int) (currValue.getValueAsLong() - lastValue.getValueAsLong());
			rateValue = new IntegerTimeslicedValue(MetricTypes.kIntegerRate,
				v.getStartTimestampInMillis(), v.getStopTimestampInMillis(), null,
				v.getDataPointCount(), false, value, 0, value);
			return rateValue;
		}
	}
}
