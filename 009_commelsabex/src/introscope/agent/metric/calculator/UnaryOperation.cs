/*
 * Base for calculator operations with a single operand: the operand is evaluated first and its
 * value handed to the subclass's calculate.
 */
using com.melsabex.introscope.spec.server.beans.metricdata;

namespace com.melsabex.introscope.agent.metric.calculator
{
    public abstract class UnaryOperation : Operation
    {
        private Operation operand;

        public UnaryOperation(Operation op) : base()
        {
            operand = op;
        }

        /// <summary>
        /// Passes the service down so the whole operand chain uses it, and returns this so the call
        /// can be chained.
        /// </summary>
        public override Operation setService(CalculatorService service)
        {
            this.service = service;
            operand.setService(service);
            return this;
        }

        /// <summary>
        /// A null from the operand ends evaluation with null before calculate runs, and only
        /// non-null results reach recordResult.
        /// </summary>
        public override IMetricDataValue invoke(string[] vars)
        {
            IMetricDataValue inputValue = operand.invoke(vars);
            if (inputValue == null)
            {
                return null;
            }

            IMetricDataValue result = calculate(vars, inputValue);
            if (result != null)
            {
                recordResult(vars, result);
            }
            return result;
        }

        protected abstract IMetricDataValue calculate(string[] vars, IMetricDataValue v);
    }
}
