/*
 * These tests push hand-built integer bindings through CalculatorService.processTimeslice and then
 * look up the result binding by its metric name. Each test first starts the shared agent through
 * TracingTests.startAgent. It then builds one Calculator, in which "{0}" stands for the segment
 * between the bar and the colon of matching names, registers it in a CalculatorSet, and processes
 * a single timeslice. The binding helper makes the inputs and the find helper locates the output,
 * failing the test when it is absent.
 */
using System;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.metric.calculator;
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.stat.timeslice;
using Xunit;

namespace melsabex.Agent.Tests.Agent
{
	/// <summary>
	/// Each timeslice the agent reports goes through the calculator service: calculator sets
	/// registered by the agent's services and extensions read the interval's metrics by pattern and
	/// add their results to the bindings sent to the server.
	/// </summary>
	[Collection("Agent profile")]
	public class CalculatorTests
	{
		[Fact]
		public void ProductOfTwoIntegerMetricsIsReportedUnwrapped()
		{
			CalculatorService service = new CalculatorService(TracingTests.startAgent());
			Calculator calculator = new Calculator()
				.setMetricPattern("Shop|{0}:Orders")
				.addOperation(new MultiplyOperation(new MetricValue("Shop|{0}:Orders"), new MetricValue("Shop|{0}:Items")).setResultMetric("Shop|{0}:Order Items"));
			service.addCalculatorSet(new CalculatorSet("multiply", new Calculator[] { calculator }));

			// With "{0}" matched as "Books", both the Orders and the Items bindings take part in
			// the product.
			AgentMetricData[] output = service.processTimeslice(new AgentMetricData[] { binding("Shop|Books:Orders", 50000), binding("Shop|Books:Items", 50000) });

			// 50000 × 50000 = 2500000000, which is above Int32.MaxValue (2147483647), so the
			// result only matches if it is not truncated to 32 bits.
			Assert.Equal(2500000000L, ((ANumericalTimeslicedValue) find(output, "Shop|Books:Order Items").getDataValue()).getValueAsLong());
		}

		[Fact]
		public void RemovingASourceMetricAbsentFromTheIntervalKeepsTheResults()
		{
			CalculatorService service = new CalculatorService(TracingTests.startAgent());
			Calculator calculator = new Calculator()
				.setMetricPattern("Store|{0}:Orders")
				.addOperation(new AggregateOperation(new MetricValue("Store|{0}:Orders")).setResultMetric("Store|{0}:Total Orders"))
				.addOperation(new MetricValue("Store|{0}:Returns", true));
			service.addCalculatorSet(new CalculatorSet("remove", new Calculator[] { calculator }));

			// The interval holds only an Orders binding, so the Returns metric named by the second
			// operation is absent from it.
			AgentMetricData[] output = service.processTimeslice(new AgentMetricData[] { binding("Store|Books:Orders", 7) });

			// The aggregate over the single Orders value of 7 must still appear in the output
			// despite the absent Returns metric.
			Assert.Equal(7, ((ANumericalTimeslicedValue) find(output, "Store|Books:Total Orders").getDataValue()).getValueAsLong());
		}

		private static AgentMetricData binding(string metricName, int value)
		{
			long now = SystemGlue.currentTimeMillis();
			// Every input is a fluctuating integer counter covering the 15 seconds that end now,
			// at the agent's default frequency.
			return new AgentMetricData(AgentMetric.getAgentMetric(metricName, MetricTypes.kIntegerFluctuatingCounter), Frequency.kDefaultAgentFrequency, new IntegerTimeslicedValue(MetricTypes.kIntegerFluctuatingCounter, now - 15000, now, null, value));
		}

		private static AgentMetricData find(AgentMetricData[] bindings, string metricName)
		{
			// Null slots in the output array are skipped, and names are compared by their
			// ToString(null) text.
			AgentMetricData found = Array.Find(bindings, b => b != null && b.getAgentMetric().ToString(null) == metricName);
			Assert.NotNull(found);
			return found;
		}
	}
}
