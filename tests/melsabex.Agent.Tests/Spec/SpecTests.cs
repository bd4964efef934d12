/*
 * Checks the metric and trace rules that reporting depends on, with each test building its own
 * objects. It covers how metric and agent names split into segments and which names are refused,
 * and the count, minimum, maximum and mean an average gatherer gives per timeslice. It also covers
 * which transaction traces the threshold, parameter, And, Or and CEM filters accept, the summing
 * of counters from two sources, and equal hashes for equal traces. A private helper builds the
 * two-level traces used by the filter and hashing tests.
 */
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.spec.server.beans.application;
using com.melsabex.introscope.spec.server.transactiontrace;
using com.melsabex.introscope.stat.blame;
using com.melsabex.introscope.stat.gatherer;
using com.melsabex.introscope.stat.timeslice;
using Xunit;

namespace melsabex.Agent.Tests.Spec
{
	/// <summary>
	/// Rules of the spec and stat layer that the agent's reporting rests on: the metric naming
	/// syntax, what an average timeslice reports, and which traces the filters let through.
	/// </summary>
	public class SpecTests
	{
		[Fact]
		public void MetricNamesParseIntoTheirPartsAndBadlyFormedOnesAreRefused()
		{
			AgentMetric metric = new AgentMetric("Frontends|Apps|Shop:Average Response Time (ms)", MetricTypes.kIntegerDuration);
			// The prefix is split on '|', so "Frontends|Apps|Shop" has three segments and segment
			// 1 is "Apps". The text after ':' is the attribute name.
			Assert.Equal(3, metric.getAgentMetricPrefix().getSegmentCount());
			Assert.Equal("Apps", metric.getSegment(1));
			Assert.Equal("Average Response Time (ms)", metric.getAttributeName());
			Assert.Equal("Frontends|Apps|Shop:Average Response Time (ms)", metric.getAttributeURL(null));

			// The first '|' segment is the domain, the rest is the process URL, and the last
			// segment is the agent name.
			AgentName agent = AgentName.getAgentName("SuperDomain|host1|IIS|Shop Agent");
			Assert.Equal("SuperDomain", agent.getDomain());
			Assert.Equal("host1|IIS|Shop Agent", agent.getProcessURLWithoutDomain());
			Assert.Equal("Shop Agent", agent.getAgentName());
			// An equal string gives back the very same instance.
			Assert.Same(agent, AgentName.getAgentName("SuperDomain|host1|IIS|Shop Agent"));
			// Index 26 is the '|' right after the fourth segment "Shop". "SuperDomain" spans 0 to
			// 10, and separators fall at 11, 17, 21 and 26.
			Assert.Equal(26, AgentName.findIndexOfPivotSeparatorInFullPath("SuperDomain|host1|IIS|Shop|Frontends", "|"));

			// An empty segment, a ':' inside the prefix, and an empty attribute are each refused.
			Assert.Throws<BadlyFormedNameException>(() => new AgentMetric("Frontends||Shop:Count", MetricTypes.kIntegerDuration));
			Assert.Throws<BadlyFormedNameException>(() => new AgentMetric("Front:ends|Shop:Count", MetricTypes.kIntegerDuration));
			Assert.Throws<BadlyFormedNameException>(() => new AgentMetric("Frontends|Shop:", MetricTypes.kIntegerDuration));
			// Three segments are too few for an agent name.
			Assert.Throws<BadlyFormedNameException>(() => AgentName.getAgentName("host1|IIS|Shop Agent"));
		}

		[Fact]
		public void BindLaterMetricTypeIsTheUnknownType()
		{
			Assert.Equal(15, MetricTypes.kBindLaterType);
		}

		[Fact]
		public void AgentApplicationIsFoundByTheAgentsName()
		{
			Application application = new Application("Shop");
			AgentName agent = AgentName.getAgentName("SuperDomain|host1|IIS|Shop Agent");
			// The lookup below is by the full agent name string, not by the application name
			// "Shop".
			AgentApplication agentApplication = new AgentApplication(agent, "Shop", "/shop", "");
			application.addAgentApplication(agentApplication);
			Assert.Same(agentApplication, application.getAgentApplication("SuperDomain|host1|IIS|Shop Agent"));
		}

		[Fact]
		public void AverageGathererReportsCountMinMaxAndMeanOfOneTimeslice()
		{
			// With a 15000 ms slice, a harvest at 30000 covers 15000 to 30000, as asserted below.
			IntegerAverageGatherer gatherer = new IntegerAverageGatherer(MetricTypes.kIntegerDuration, 15000);
			// Before any point is recorded, the harvested value reports its data as absent.
			Assert.True(((IntegerTimeslicedValue) gatherer.IGatherer_harvest(30000)[0]).dataIsAbsent());

			gatherer.recordOneDataPoint(40);
			gatherer.recordOneDataPoint(10);
			gatherer.recordOneDataPoint(70);
			IntegerTimeslicedValue slice = (IntegerTimeslicedValue) gatherer.IGatherer_harvestAndReset(30000)[0];
			Assert.False(slice.dataIsAbsent());
			Assert.Equal(3L, slice.getDataPointCount());
			Assert.Equal(10, slice.getMinimum());
			Assert.Equal(70, slice.getMaximum());
			// The mean is (40 + 10 + 70) / 3 = 40.
			Assert.Equal(40, slice.getValue());
			Assert.Equal(15000L, slice.getStartTimestampInMillis());
			Assert.Equal(30000L, slice.getStopTimestampInMillis());

			// The next timeslice starts empty: no points, yet present, since the metric exists.
			gatherer.recordOneDataPoint(5);
			IntegerTimeslicedValue next = (IntegerTimeslicedValue) gatherer.IGatherer_harvestAndReset(45000)[0];
			Assert.Equal(1L, next.getDataPointCount());
			Assert.Equal(5, next.getMinimum());
			// The next slice starts where the last one stopped, at 30000, and ends at the harvest
			// time 45000.
			Assert.Equal(30000L, next.getStartTimestampInMillis());
			// Once points have been recorded, an empty slice is reported as present with zero
			// points, not as absent.
			IntegerTimeslicedValue empty = (IntegerTimeslicedValue) gatherer.IGatherer_harvestAndReset(60000)[0];
			Assert.False(empty.dataIsAbsent());
			Assert.Equal(0L, empty.getDataPointCount());
		}

		[Fact]
		public void ThresholdAndParameterFiltersAcceptAndRefuseTheRightTraces()
		{
			ThresholdTransactionTraceFilter threshold = new ThresholdTransactionTraceFilter(500);
			Assert.True(threshold.ITransactionTraceFilter_passesFilter(trace(700, "/shop/checkout")));
			// The threshold is inclusive: a 500 ms trace passes a 500 ms threshold.
			Assert.True(threshold.ITransactionTraceFilter_passesFilter(trace(500, "/shop/checkout")));
			Assert.False(threshold.ITransactionTraceFilter_passesFilter(trace(300, "/shop/checkout")));
			Assert.False(threshold.isHeadFilter());

			// The trailing '*' matches any suffix, so "/shop/checkout" matches and "/shop/cart"
			// does not.
			ParameterValueTransactionTraceFilter url = new ParameterValueTransactionTraceFilter("URL", "/shop/check*");
			MapGlue head = new HashMapGlue();
			head.put("URL", "/shop/checkout");
			Assert.True(url.shouldCollect(head));
			head.put("URL", "/shop/cart");
			Assert.False(url.shouldCollect(head));
			// On a whole trace the URL is found on the called component, because the root built by
			// trace has no parameters.
			Assert.True(url.ITransactionTraceFilter_passesFilter(trace(10, "/shop/checkout")));
			Assert.False(url.ITransactionTraceFilter_passesFilter(trace(10, "/shop/cart")));

			AndTransactionTraceFilter both = new AndTransactionTraceFilter(new ITransactionTraceFilter[] {threshold, url});
			Assert.True(both.ITransactionTraceFilter_passesFilter(trace(900, "/shop/checkout")));
			Assert.False(both.ITransactionTraceFilter_passesFilter(trace(900, "/shop/cart")));
			// And needs both filters: the slow cart trace fails on URL, and the fast checkout
			// trace fails on duration.
			Assert.False(both.ITransactionTraceFilter_passesFilter(trace(100, "/shop/checkout")));
			// At the head only the parameter part decides; the duration is left to the tail check.
			head.put("URL", "/shop/checkout");
			Assert.True(both.shouldCollectHead(head).booleanValue());
			// The tail check still applies the threshold, so the 100 ms trace fails there.
			Assert.False(both.passesTailFilter(trace(100, "/shop/checkout")));
			OrTransactionTraceFilter either = new OrTransactionTraceFilter(new ITransactionTraceFilter[] {threshold, url});
			// Or needs just one filter: the fast checkout trace passes on URL, while the fast cart
			// trace fails both.
			Assert.True(either.ITransactionTraceFilter_passesFilter(trace(100, "/shop/checkout")));
			Assert.False(either.ITransactionTraceFilter_passesFilter(trace(100, "/shop/cart")));
		}

		[Fact]
		public void ACemFilterThatPassedATraceLeavesAnotherCemFilterToItsOwnTransaction()
		{
			MapGlue parameters = new HashMapGlue();
			parameters.put("CEM Business Transaction", "Checkout");
			// This trace has no children, so the CEM name is read from its own parameters.
			Assert.True(new CEMBusinessTransactionTraceFilter("Checkout").ITransactionTraceFilter_passesFilter(new TransactionComponentData("Frontends|Apps|Shop", 1000, 10, parameters)));
			// A filter for a different transaction does not collect these parameters.
			Assert.False(new CEMBusinessTransactionTraceFilter("Login").shouldCollect(parameters));
		}

		[Fact]
		public void LongCountersOfTwoSourcesAddUpWhenAggregatedBySpace()
		{
			LongTimeslicedValue first = new LongTimeslicedValue(MetricTypes.kLongMonotonicallyIncreasingCounter, 15000, 30000, BlameStackSnapshot.kEmptyBlameStackSnapshot, 5);
			LongTimeslicedValue second = new LongTimeslicedValue(MetricTypes.kLongMonotonicallyIncreasingCounter, 15000, 30000, BlameStackSnapshot.kEmptyBlameStackSnapshot, 7);
			// Two counter slices of the same type and span are summed: 5 + 7 = 12.
			LongTimeslicedValue total = (LongTimeslicedValue) GathererFactory.aggregateBySpace(first, second);
			Assert.Equal(12L, total.getValue());
		}

		[Fact]
		public void EqualTracesHashAlikeAfterAChildWasHashedOnItsOwn()
		{
			TransactionComponentData first = trace(700, "/shop/checkout");
			TransactionComponentData second = trace(700, "/shop/checkout");
			// Only one trace has a child hashed beforehand, yet the two traces must still be equal
			// and give equal hashes.
			first.getCalledComponent(0).GetHashCode();
			Assert.Equal(first, second);
			Assert.Equal(first.GetHashCode(), second.GetHashCode());
		}

		/// <summary>A root component of the given duration whose called component has the URL.</summary>
		private static TransactionComponentData trace(long durationMillis, string url)
		{
			MapGlue parameters = new HashMapGlue();
			parameters.put("URL", url);
			// The child lasts one millisecond less than the root and has no called components of
			// its own.
			TransactionComponentData servlet = new TransactionComponentData("Servlets|Shop", 1000, durationMillis - 1, parameters, TransactionComponentData.kNoCalledComponents);
			// The root has no parameters of its own; the URL sits only on its child.
			return new TransactionComponentData("Frontends|Apps|Shop", 1000, durationMillis, new TransactionComponentData[] {servlet});
		}
	}
}
