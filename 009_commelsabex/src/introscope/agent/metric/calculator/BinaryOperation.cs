/*
 * Base for operations that combine two child operations. invoke evaluates both children with the
 * same variable set, passes the pair to the subclass's calculate only when neither is null, and
 * records any non-null result. setService pushes the service down to both children so the whole
 * tree records through it.
 */
using com.melsabex.introscope.spec.server.beans.metricdata;

namespace com.melsabex.introscope.agent.metric.calculator
{
	public abstract class BinaryOperation : Operation
	{
		private Operation operand1;
		private Operation operand2;

		protected abstract IMetricDataValue calculate(IMetricDataValue v1, IMetricDataValue v2);

		public BinaryOperation(Operation op1, Operation op2)
		{
			operand1 = op1;
			operand2 = op2;
		}

		public override Operation setService(CalculatorService service)
		{
			this.service = service;
			operand1.setService(service);
			operand2.setService(service);
			return this;
		}

		public override IMetricDataValue invoke(string[] vars)
		{
			var v1 = operand1.invoke(vars);
			var v2 = operand2.invoke(vars);
			if ((v1 != null) & (v2 != null))
			{
				IMetricDataValue result = calculate(v1, v2);
				if (result != null)
				{
					recordResult(vars, result);
				}
				return result;
			}
			return null;
		}
	}
}
