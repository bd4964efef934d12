/*
 * Returns the operand's value unchanged, so the result equals its single input for each variable
 * set.
 */
using com.melsabex.introscope.spec.server.beans.metricdata;

namespace com.melsabex.introscope.agent.metric.calculator
{
	public class AggregateOperation : UnaryOperation
	{
		public AggregateOperation(Operation op)
			: base(op)
		{
		}

		protected override IMetricDataValue calculate(string[] vars, IMetricDataValue v)
		{
			return v;
		}
	}
}
