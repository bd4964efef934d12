/*
 * Base for calculator expression nodes. Subclasses implement invoke to produce a value for a set
 * of pattern variables. recordResult publishes a value under the result pattern resolved with
 * those variables, merging it with anything already written under that name in the current
 * timeslice. setService, normally called through CalculatorSet.setService, must have run before
 * results are recorded.
 */
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.stat.gatherer;
using com.melsabex.introscope.spec.server.beans.metricdata;
using System;

namespace com.melsabex.introscope.agent.metric.calculator
{
	public abstract class Operation
	{
		protected string resultMetricPattern;
		protected object[] resultTokens;

		protected CalculatorService service;
		
		public Operation() {}

		public abstract IMetricDataValue invoke(string[] vars);

		public virtual Operation setResultMetric(string metric)
		{
			this.resultMetricPattern = metric;
			this.resultTokens = MetricPatternUtils.parseMetricPattern(resultMetricPattern);
			return this;
		}

		public virtual Operation setService(CalculatorService service)
		{
			this.service = service;
			return this;
		}
		
		/// <summary>
		/// Does nothing without a result pattern or service. A name that already has an output is
		/// combined with GathererFactory.aggregateBySpace, and incompatible types drop the new
		/// value and skip the last-seen update. A badly formed name is printed to the console; the
		/// output is still stored, and null is passed to updateLastSeenMetricCache, which ignores
		/// it.
		/// </summary>
		protected void recordResult(string[] vars, IMetricDataValue value)
		{
			if (resultTokens == null || this.service == null)
			{   
				return;
			}
			string resultMetric = MetricPatternUtils.resolveMetric(this.resultTokens, vars);
			IMetricDataValue current = this.service.getOutputMetric(resultMetric);
			IMetricDataValue @new = value;
			if (current != null)
			{
				try
				{
					@new = GathererFactory.aggregateBySpace(current, value);
				}
				catch (IncompatibleTypesException)
				{
					return;
				}
			}
			this.service.putOutputMetric(resultMetric, @new);

			AgentMetric m = null;
			try
			{
				m = AgentMetric.getAgentMetric(resultMetric, value.getType());
			}
			catch (BadlyFormedNameException e)
			{
				Console.WriteLine("Exception in Operation::recordResult {0}", e.Message);
			}

			this.service.updateLastSeenMetricCache(m);
			
		}
	}
}
