using System;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.spec.metric;
using com.melsabex.util.properties;

namespace com.melsabex.introscope.agent.trace.hc2
{
	/// <summary>
	/// The blame point of the high-concurrency transaction structure: each call enters the
	/// structure as a MelsabexTransactionElement named after its component, whose repositories
	/// hold the response time, responses per interval, concurrent invocations, errors and stalls
	/// of that path. The element is made once per path by constructTransactionElement; each call
	/// then counts itself in at start (concurrency) and out at end (time, count, concurrency).
	/// The classic tracer of the same name is trace.BlamePointTracer.
	/// </summary>
	public class BlamePointTracer : ASingleInstanceTracerFactoryHC, ITransactionElementProvider
	{
		private const String kResponseTimeAttr = ":Average Response Time (ms)";
		private const String kPerIntervalAttr = ":Responses Per Interval";
		private const String kConcurrentAttr = ":Concurrent Invocations";
		private const String kErrorsAttr = ":Errors Per Interval";
		private const String kStallAttr = ":Stall Count";
		private const String kForceStandardBlameMetricsKey = "forcestandardmetrics";

		private ReentrancyLevel fReentrancyLevel;

		/// <summary>The stripes of the repositories shared by all calls: the agent's high-concurrency stripe count.</summary>
		protected internal int fNumberOfStripes;

		public BlamePointTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
		{
			fReentrancyLevel = calculateReentrancyLevel(ReentrancyLevel.kNone);
			fNumberOfStripes = agent.IAgent_getIndexedProperties().getIntProperty(RepositoryFactory.kNumberOfStripes, RepositoryFactory.kHighConcurrencyNumberOfStripes);
		}

		/// <summary>The updater that adds a value to a repository (a response time).</summary>
		public static IUpdater getUpdater()
		{
			return UpdaterFactory.getCombiningUpdater();
		}

		/// <summary>The updater that counts one up (an invocation, an error, a stall).</summary>
		public static IUpdater getIncreaser()
		{
			return UpdaterFactory.getIncreasingUpdater();
		}

		/// <summary>The updater that counts one down (a stall that ended).</summary>
		public static IUpdater getDecreaser()
		{
			return UpdaterFactory.getDecreasingUpdater();
		}

		/// <summary>A new counting repository for a per-interval count.</summary>
		public static IRepository getCountQueuedRepository(bool shouldBeConsumedOnRead)
		{
			return RepositoryFactory.getCountQueuedRepository(shouldBeConsumedOnRead);
		}

		/// <summary>A new averaging repository for a time.</summary>
		public static IRepository getAverageMetricRepository()
		{
			return RepositoryFactory.getAverageMetricRepository();
		}

		public override void ITracer_startTrace(int tracerIndex, InvocationData data)
		{
			doStartBlamePointTrace(tracerIndex, data);
		}

		/// <summary>The start of a call: takes its start time and enters it in the transaction structure.</summary>
		protected internal virtual void doStartBlamePointTrace(int tracerIndex, InvocationData data)
		{
			data.storeWallClockStartTime();
			submitToTransactionStructureOnStartTrace(tracerIndex, data, this);
		}

		public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
			submitToTransactionStructureOnEndTrace(tracerIndex, data, this);
		}

		public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
		{
			return fReentrancyLevel;
		}

		public override bool ITracerFactory_isShutoff()
		{
			return false;
		}

		/// <summary>BlameTransactionElement's kind of this blame point: 0 here, kFrontend or kBackend in subclasses.</summary>
		protected internal virtual int getBlameStatus()
		{
			return 0;
		}

		/// <summary>Whether the element also counts the errors of the components it calls; here only its own.</summary>
		protected internal virtual bool subscribeToDownstreamErrors()
		{
			return false;
		}

		/// <summary>Whether the element also counts the stalls of the components it calls; here only its own.</summary>
		protected internal virtual bool subscribeToDownstreamStalls()
		{
			return false;
		}

		/// <summary>The filter bits the element enables; here every one but the top (MelsabexTransactionElement's own default).</summary>
		protected internal virtual long getFilterEnablerBit()
		{
			return long.MaxValue;
		}

		public virtual ITransactionElement getElement(Object key, ITransactionElement parent)
		{
			return getElementOnStartTrace(key, 0, null, parent);
		}

		/// <summary>The element of a new path: named after the component this call was blamed on.</summary>
		public virtual ITransactionElement getElementOnStartTrace(Object key, int tracerIndex, IStackElement stackElement, ITransactionElement parent)
		{
			InvocationData data = stackElement as InvocationData;
			if (data == null)
			{
				throw new TransactionTransitionException("Element is not a invocation data");
			}
			String componentName = data.getComponentNameAt(tracerIndex);
			if (componentName == null)
			{
				componentName = getComponentName(data);
			}
			// The blame element nearest above this one, if any.
			ITransactionElement previous = parent;
			while (previous != null && !(previous is IBlameTransactionElement))
			{
				previous = previous.getParent();
			}
			return constructTransactionElement(key, componentName, getBlameStatus(), true, parent, (IBlameTransactionElement) previous, null, data.getProbeInformation());
		}

		/// <summary>The end element of the path started by this call: it points back to the start element.</summary>
		public virtual ITransactionElement getElementOnEndTrace(Object key, int tracerIndex, IStackElement data, ITransactionElement parent)
		{
			MelsabexTransactionElement start = (MelsabexTransactionElement) data.getStartCursorAt(tracerIndex);
			return constructTransactionElement(key, start.getComponentName(), getBlameStatus(), false, parent, null, start, start.fInfo);
		}

		/// <summary>
		/// Builds an element. A start element gets its own repositories for response time and
		/// responses per interval (and, when standard metrics are forced, errors and stalls), each
		/// kept in the element's map with its metric; the concurrent invocations are shared by all
		/// elements of the same metric through the global gatherer. The metrics are registered as
		/// the component's metric group. An end element records nothing itself, its start does.
		/// </summary>
		protected virtual MelsabexTransactionElement constructTransactionElement(Object key, String metricName, int blameStatus, bool isStartTrace, ITransactionElement parent, IBlameTransactionElement previous, IBlameTransactionElement start, ProbeInformation probeInformation)
		{
			if (!isStartTrace)
			{
				return new MelsabexTransactionElement(key, metricName, blameStatus, false, parent, previous, start, (MapGlue) null, null, null, null, null, null, probeInformation, false, false, getFilterEnablerBit());
			}
			if (!ShouldCreateMetrics())
			{
				// The path is still an element of the structure, but records no metric.
				return new MelsabexTransactionElement(key, metricName, blameStatus, true, parent, previous, start, (MapGlue) null, null, null, null, null, null, probeInformation, subscribeToDownstreamErrors(), subscribeToDownstreamStalls(), getFilterEnablerBit());
			}
			MapGlue metricMap = new HashMapGlue(5);
			ListGlue metricsList = new ArrayListGlue(5);

			AgentMetric[] cm = createConcurrentInvocationMetric(getConcurrentInvocationMetricName(metricName));
			IRepository concurrent = getSharedRepositoryNoSharedStructure(false);
			IRepository shared = MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent(new AAgentMetricArray(cm), concurrent);
			if (shared != null)
			{
				concurrent = shared;
			}
			metricsList.add(cm[0]);

			AgentMetric[] tm = createTimerMetric(getTimerMetricName(metricName));
			IRepository timer = new SharedDataStructure2(AverageMetricGathererWrapper.getFactory(true));
			metricMap.put(timer, tm);
			metricsList.add(tm[0]);

			AgentMetric[] im = createPerIntervalMetric(getPerIntervalMetricName(metricName));
			IRepository perInterval = new SharedDataStructure2(CountMetricGathererWrapper.getFactory(true));
			metricMap.put(perInterval, im);
			metricsList.add(im[0]);

			IRepository errors = null, stalls = null;
			if (shouldForceStandardBlameMetrics())
			{
				AgentMetric[] sm = createStallsMetric(getStallsMetricName(metricName));
				stalls = getSharedRepositoryNoSharedStructure(false);
				metricMap.put(stalls, sm);
				metricsList.add(sm[0]);

				AgentMetric[] em = createErrorsMetric(getErrorsMetricName(metricName));
				errors = new SharedDataStructure2(CountMetricGathererWrapper.getFactory(true));
				metricMap.put(errors, em);
				metricsList.add(em[0]);
			}
			getAgent().IAgent_getMetricRecordingAdministrator().addMetricGroup(metricName, metricsList);
			return new MelsabexTransactionElement(key, metricName, blameStatus, true, parent, previous, start, metricMap, timer, perInterval, concurrent, errors, stalls, probeInformation, subscribeToDownstreamErrors(), subscribeToDownstreamStalls(), getFilterEnablerBit());
		}

		/// <summary>
		/// Whether the error and stall metrics exist even while nothing was counted: always for
		/// boundary blame (introscope.agent.blame.type unset or "boundary"), else as the
		/// "forcestandardmetrics" parameter says (default true).
		/// </summary>
		public virtual bool shouldForceStandardBlameMetrics()
		{
			String blameType = getAgent().IAgent_getIndexedProperties().getProperty("introscope.agent.blame.type");
			if (blameType == null || StringGlue.equalsIgnoreCase(blameType, "boundary"))
			{
				return true;
			}
			return calculateBooleanParameter(kForceStandardBlameMetricsKey, true);
		}

		protected internal virtual String getTimerMetricName(String component)
		{
			return component + kResponseTimeAttr;
		}

		protected internal virtual String getPerIntervalMetricName(String component)
		{
			return component + kPerIntervalAttr;
		}

		protected internal virtual String getConcurrentInvocationMetricName(String component)
		{
			return component + kConcurrentAttr;
		}

		protected internal virtual String getErrorsMetricName(String component)
		{
			return component + kErrorsAttr;
		}

		protected internal virtual String getStallsMetricName(String component)
		{
			return component + kStallAttr;
		}

		protected internal virtual AgentMetric[] createTimerMetric(String formattedMetricName)
		{
			return createMetric(formattedMetricName, MetricTypes.kIntegerDuration, KMetricNameConstants.kPlaceHolderIntegerAverageName);
		}

		protected internal virtual AgentMetric[] createPerIntervalMetric(String formattedMetricName)
		{
			return createMetric(formattedMetricName, MetricTypes.kLongIntervalCounter, KMetricNameConstants.kPlaceHolderLongIntervalCounterName);
		}

		protected internal virtual AgentMetric[] createConcurrentInvocationMetric(String formattedMetricName)
		{
			return createMetric(formattedMetricName, MetricTypes.kIntegerFluctuatingCounter, KMetricNameConstants.kPlaceHolderIntegerFluctuatingCounterName);
		}

		protected internal virtual AgentMetric[] createErrorsMetric(String formattedMetricName)
		{
			return createMetric(formattedMetricName, MetricTypes.kLongIntervalCounter, KMetricNameConstants.kPlaceHolderLongIntervalCounterName);
		}

		protected internal virtual AgentMetric[] createStallsMetric(String formattedMetricName)
		{
			return createMetric(formattedMetricName, MetricTypes.kIntegerAggregatingFluctuatingCounter, KMetricNameConstants.kPlaceHolderIntegerAggregatingFluctuatingCounterName);
		}

		/// <summary>A counter repository read without being consumed (concurrency, stalls); the argument is not used.</summary>
		protected internal IRepository getSharedRepositoryNoSharedStructure(bool shouldBeConsumedOnRead)
		{
			return new SharedDataStructure5(false);
		}

		/// <summary>A striped repository of the given gatherer kind, shared by all calls of a path.</summary>
		protected internal IRepository getSharedRepository(MetricGathererWrapper factory, int numberOfStripes)
		{
			return new SharedDataStructure4(factory, numberOfStripes);
		}

		/// <summary>A striped counting repository (responses or errors per interval), shared by all calls of a path.</summary>
		protected internal IRepository getSharedRepository(bool shouldBeConsumedOnRead, int numberOfStripes)
		{
			return new SharedDataStructure4(CountMetricGathererWrapper.getFactory(shouldBeConsumedOnRead), numberOfStripes);
		}

		/// <summary>
		/// Whether an element keeps its time, count, error and stall repositories in its own metric
		/// map, as constructTransactionElement here does, instead of in the global gatherer.
		/// </summary>
		public virtual bool hasContextualMetrics()
		{
			return true;
		}

		/// <summary>What the elements built now do: as <see cref="hasContextualMetrics"/> says.</summary>
		protected internal virtual bool computeHasContextualMetrics()
		{
			return hasContextualMetrics();
		}

		/// <summary>The metrics of a business transaction component: of the same kinds as the blame point's own.</summary>
		protected internal virtual AgentMetric[] createTimerMetricBtc(String formattedMetricName)
		{
			return createTimerMetric(formattedMetricName);
		}

		protected internal virtual AgentMetric[] createPerIntervalMetricBtc(String formattedMetricName)
		{
			return createPerIntervalMetric(formattedMetricName);
		}

		protected internal virtual AgentMetric[] createConcurrentInvocationMetricBtc(String formattedMetricName)
		{
			return createConcurrentInvocationMetric(formattedMetricName);
		}

		protected internal virtual AgentMetric[] createErrorsMetricBtc(String formattedMetricName)
		{
			return createErrorsMetric(formattedMetricName);
		}

		protected internal virtual AgentMetric[] createStallsMetricBtc(String formattedMetricName)
		{
			return createStallsMetric(formattedMetricName);
		}

		/// <summary>Counts a call in at the given element, for a subclass that starts its calls itself.</summary>
		protected internal void IncreaseConcurrentInvocations(long time, MelsabexTransactionElement element)
		{
			if (element != null)
			{
				changeConcurrency(element, true, time);
			}
		}

		/// <summary>Counts a call out at the given element, for a subclass that ends its calls itself.</summary>
		protected internal void DecreaseConcurrentInvocations(long time, MelsabexTransactionElement element)
		{
			if (element != null)
			{
				changeConcurrency(element, false, time);
			}
		}

		private AgentMetric[] createMetric(String formattedMetricName, int metricType, String placeHolderName)
		{
			return new AgentMetric[]{getDataAccumulatorFactory().safeGetMetricOfType(formattedMetricName, metricType, placeHolderName)};
		}

		/// <summary>Whether the start elements of this blame point carry metrics; a subclass may turn them off or on.</summary>
		protected virtual bool ShouldCreateMetrics()
		{
			return true;
		}

		/// <summary>False in a subclass that records the end of its calls itself (later, e.g. when a task completes).</summary>
		protected virtual bool ShouldUpdateMetrics()
		{
			return true;
		}

		/// <summary>Hook for the metrics a subclass records at the end of a call, after the standard ones.</summary>
		protected virtual void updateCustomMetricsIfAny(MelsabexTransactionElement start, InvocationData data)
		{
		}

		/// <summary>Keeps the element for the end of this call and counts the call in.</summary>
		public override void doOnStartTrace(int tracerIndex, IStackElement data, ITransactionElement element)
		{
			((InvocationData) data).setStartCursorAt(element, tracerIndex);
			MelsabexTransactionElement start = element as MelsabexTransactionElement;
			if (start != null)
			{
				changeConcurrency(start, true, data.getWallClockStartTime());
			}
		}

		/// <summary>Records the time and the response of the call in its start element, and counts it out.</summary>
		public override void doOnEndTrace(int tracerIndex, IStackElement data, ITransactionElement element)
		{
			MelsabexTransactionElement start = data.getStartCursorAt(tracerIndex) as MelsabexTransactionElement;
			if (start == null || !ShouldUpdateMetrics())
			{
				return;
			}
			long startTime = data.getWallClockStartTime();
			if (start.getTimerRepository() != null)
			{
				start.getTimerRepository().update(getUpdater(), data.getWallClockElapsedTime(), startTime, data.GetHashCode());
			}
			if (start.getPerIntervalRepository() != null)
			{
				start.getPerIntervalRepository().update(getIncreaser(), 0, startTime, data.GetHashCode());
			}
			changeConcurrency(start, false, data.getWallClockFinishTime());
			updateCustomMetricsIfAny(start, (InvocationData) data);
		}

		/// <summary>A call whose transaction was aborted is only counted out.</summary>
		protected internal override void doOnAbortedTransactionEndTrace(int tracerIndex, IStackElement data)
		{
			MelsabexTransactionElement start = data.getStartCursorAt(tracerIndex) as MelsabexTransactionElement;
			if (start != null)
			{
				changeConcurrency(start, false, data.getWallClockFinishTime());
			}
		}

		private static void changeConcurrency(MelsabexTransactionElement element, bool increase, long time)
		{
			ICounterRepository single = element.getConcurrentInvocations();
			ICounterRepository[] all = single != null ? new ICounterRepository[]{single} : element.getConcurrentInvocationsRepositoryAsArray();
			for (int i = 0; i < all.Length; i++)
			{
				if (all[i] == null)
				{
					continue;
				}
				if (increase)
				{
					all[i].increase(time);
				}
				else
				{
					all[i].decrease(time);
				}
			}
		}
	}
}
