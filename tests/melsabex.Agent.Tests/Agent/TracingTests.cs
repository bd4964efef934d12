using System;
using System.IO;
using System.Threading;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.introscope.install;
using com.melsabex.introscope.stat.timeslice;
using com.melsabex.util.properties;
using Xunit;

namespace melsabex.Agent.Tests.Agent
{
	/// <summary>
	/// Instrumented code reaches the tracers only through the AgentShim entry points: the tracer
	/// encoding names the tracer class and its parameters, the agent builds the tracers of the
	/// probe, and the returned method tracer (the call's InvocationData) times the call and hands
	/// it to them. A MethodTimer must record the call's duration into the accumulator of its
	/// metric name, with "{n}" in the name standing for argument n of a parameterized probe.
	/// </summary>
	[Collection("Agent profile")]
	public class TracingTests
	{
		private const string kVoidDescriptor = "[mscorlib]System.Void()";
		private const string kStringDescriptor = "[mscorlib]System.Void([mscorlib]System.String)";

		[Fact]
		public void MethodTimerLoadedThroughTheShimRecordsTheCallDurationUnderItsMetricName()
		{
			IAgent agent = startAgent();
			string metric = "TracingTests|Cart:Average Response Time (ms)";
			IMethodTracer tracer = AgentShim.ProbeBuilderEntryPoint_loadTracer(7101, "Shop.Cart", "Checkout", kVoidDescriptor, null, encoding(metric));
			Assert.IsType<InvocationData>(tracer);
			Thread.Sleep(60);
			tracer.IMethodTracer_finishTrace();

			ATimeslicedValue value = harvest(agent, metric);
			Assert.Equal(1, value.getDataPointCount());
			Assert.InRange(value.getValueAsDouble(-1), 50, 5000);

			string orderMetric = "TracingTests|Orders|{0}:Average Response Time (ms)";
			IParameterizedMethodTracer parameterized = AgentShim.ProbeBuilderEntryPoint_loadParameterizedTracer(7102, "Shop.Orders", "Place", kStringDescriptor, null, encoding(orderMetric));
			parameterized.IParameterizedMethodTracer_setParameter(0, (object) "Books");
			parameterized.IMethodTracer_startTrace();
			parameterized.IMethodTracer_finishTrace();

			Assert.Equal(1, harvest(agent, "TracingTests|Orders|Books:Average Response Time (ms)").getDataPointCount());
		}

		[Fact]
		public void GatheredValuesSurviveTheReadsAndResetsOfTheirStores()
		{
			// a read of the single-element store returns what the writers gathered, and consumes it
			SharedDataStructureCAS2 store = new SharedDataStructureCAS2(new AtomicCountMetricGathererWrapper(true, new DoubleIntInLong(), new DoubleIntInLong()));
			store.update(UpdaterFactory.getIncreasingUpdater(), 0, 0, 0);
			store.update(UpdaterFactory.getIncreasingUpdater(), 0, 0, 0);
			ISharedElement read = store.read();
			Assert.Equal(2, read.getValue());
			Assert.Equal(2, read.getCount());
			Assert.Equal(0, store.read().getCount());

			// a merge adds the merged element's data points, not one
			SharedDataStructure5.SynchronizedCounter counter = new SharedDataStructure5.SynchronizedCounter(true);
			counter.add(5);
			counter.add(3);
			SharedDataStructure5.SynchronizedStateCounter merged = new SharedDataStructure5.SynchronizedStateCounter(true);
			merged.merge(counter);
			Assert.Equal(8, merged.getValue());
			Assert.Equal(2, merged.getCount());

			// a running average restarts only its bounds, from the average
			AverageMetricGathererWrapper average = (AverageMetricGathererWrapper) AverageMetricGathererWrapper.getFactory(false).getSharedElementInstance();
			average.combineValue(10);
			average.combineValue(20);
			average.resetMinMax();
			average.combineValue(30);
			Assert.Equal(20, average.getValue());
			Assert.Equal(3, average.getCount());
			Assert.Equal(15, average.getMinimum());
			Assert.Equal(30, average.getMaximum());

			// a list store made without an instancer holds only the elements offered to it
			ListSharedDataStructure list = new ListSharedDataStructure();
			list.offer(counter);
			Assert.Same(counter, list.get_Renamed());
			Assert.Null(list.get_Renamed());
		}

		private static string encoding(string metricName)
		{
			AttributeListing parameters = new AttributeListing();
			parameters.put(ITracerFactory_Fields.kNameKey, metricName);
			return typeof(com.melsabex.introscope.agent.trace.MethodTimer).FullName + "," + parameters.save();
		}

		private static ATimeslicedValue harvest(IAgent agent, string metricName)
		{
			IDataAccumulator accumulator = agent.IAgent_getDataAccumulatorFactory().safeGetIntegerAverageDataAccumulator(metricName);
			ATimeslicedValue[] values = accumulator.IDataAccumulator_getGatherer().IGatherer_harvest(SystemGlue.currentTimeMillis());
			Assert.Single(values);
			return values[0];
		}

		/// <summary>The agent of this process, started by the shim from a profile of its own.</summary>
		internal static IAgent startAgent()
		{
			string home = Path.Combine(Path.GetTempPath(), "a1-tracing-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(home);
			string profile = Path.Combine(home, KIntroscopeConfigConstants.kDefaultAgentProfileFileName);
			File.WriteAllText(profile, "introscope.agent.agentName=TracingTests\n");
			SystemGlue.setProperty(KIntroscopeConfigConstants.kAgentProfilePathKey.ToLower(), profile);
			AgentShim.ProbeBuilderEntryPoint_initializeAgentShim("TracingTests");
			IAgent agent = AgentShim.getAgent();
			Assert.NotNull(agent);
			return agent;
		}
	}
}
