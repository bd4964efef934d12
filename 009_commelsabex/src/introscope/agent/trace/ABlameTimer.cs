using com.melsabex;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.spec.server;
using com.melsabex.introscope.stat.blame;
using com.melsabex.util;
using com.melsabex.util.properties;
using com.melsabex.wilyassert;

namespace com.melsabex.introscope.agent.trace
{
	/// <summary>
	/// Provide blame metric tracing with consistent and persisted "Component:" naming.
	/// 
	/// Restriction: only one tracer can be outstanding at any given time for one
	/// (this) tracer factory
	/// </summary>
	public abstract class ABlameTimer : ASingleInstanceTracerFactory
	{
		// cache string builder
		private const int kDefaultStringBufferSize = 128;

		/// <summary>
		/// Fixed at construction. When false, no concurrency counters are looked up or changed.
		/// </summary>
		private bool fTraceConcurrency;

		// cache attributes (performance optimization)
		//
		private CacheValue fCacheValue;

		/// <summary>
		/// Subclasses should supply the desired type of rate accumulator.
		/// Examples include "Rate :Invocations" "Rate :Invocations Per Second"
		/// </summary>
		protected internal abstract string getRateString();

		/// <summary>
		/// Subclasses should supply the desired type of average accumulator.
		/// Examples include "Average Response Time (ms)" "Average Response Time (ms, Including Children)"
		/// </summary>
		protected internal abstract string getAverageString();

		/// <summary>
		/// Subclasses should supply the desired type of count accumulator.
		/// Examples include "Concurrent Invocations" "Not Responded"
		/// </summary>
		protected internal abstract string getCountString();

		public ABlameTimer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject, bool traceConcurrency):base(agent, parameters, probe, sampleTracedObject)
		{

			fTraceConcurrency = traceConcurrency;
		}

		/// <summary>
		/// Subclasses must implement.
		/// 
		/// This timer can only have one "active" trace per thread. This should have
		/// been enforced in the startTrace() method
		/// </summary>
		public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
		{
			// The shared CacheValue and blame naming assume a single active trace per thread for
			// this factory.
			return ReentrancyLevel.kInstance;
		}

		/// <summary>
		/// This timer doesn't check for shutoffs. Therefore it never returns false.
		/// </summary>
		public override bool ITracerFactory_isShutoff()
		{
			return false;
		}

		/// <summary>
		/// override this if the instance name must be something other than the "simple class name". Default behavior
		/// uses the simple class name
		/// </summary>
		protected internal virtual string getInstanceName(int tracerIndex, InvocationData data)
		{
			return getProbeIdentification().getRuntimeSimpleClassName();
		}

		private bool traceConcurrency()
		{
			return fTraceConcurrency;
		}

		/// <summary>
		/// get the cache value by dynamically building it or getting it from cache (if enabled)
		/// 
		/// this value will determine metric strings:
		/// Component:This.Component, concurrency, rate, average
		/// This.Component:this.resource Concurrency, rate, average
		/// </summary>
		public override void ITracer_startTrace(int tracerIndex, InvocationData data)
		{
			// The start time and the component pushed here are what finishTrace later reads back
			// and pops. Each start must therefore be paired with a finish on the same
			// InvocationData.
			ComponentTracer componentTracer = getComponentTracer();
			IBlameStack blameStack = data.getStack(componentTracer, true);

			//record current time for end.
			data.storeWallClockStartTime();

			// With caching on, this is the value built on the first call, and later calls reuse it
			// unchanged.
			CacheValue cacheValue = getCacheValue(tracerIndex, data);

			// Pushes the blamed name onto the stack so that nested calls see this component as
			// their caller.
			componentTracer.addComponent(blameStack, cacheValue.getComponentName(), data);

			// The counters incremented here are decremented in finishTrace under the same flag.
			// Both sides must stay in step, or the concurrency counts drift.
			if (traceConcurrency())
			{
				IIntegerFluctuatingCounterDataAccumulator countAccumulator = cacheValue.getCategoryCount();
				Assertion.melsabexAssert(false); // should have "active trace" check before this point
				if (countAccumulator != null)
				{
					countAccumulator.IIntegerFluctuatingCounterDataAccumulator_increment();
				}

				countAccumulator = cacheValue.getComponentCount();
				Assertion.melsabexAssert(false); // should have "active trace" check before this point
				if (countAccumulator != null)
				{
					countAccumulator.IIntegerFluctuatingCounterDataAccumulator_increment();
				}
			}
		}

		/// <summary>
		/// get the cache value by dynamically building it or getting it from cache (if enabled)
		/// 
		/// this value will determine metric strings:
		/// Component:This.Component, concurrency, rate, average
		/// This.Component:this.resource Concurrency, rate, average
		/// </summary>
		public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
			// Passing false to getStack, unlike startTrace, means no new stack is created at
			// finish time.
			ComponentTracer componentTracer = getComponentTracer();
			IBlameStack blameStack = data.getStack(componentTracer, false);

			CacheValue cacheValue = getCacheValue(tracerIndex, data);

			// The component is popped before the snapshot is taken further down, so the snapshot
			// describes the callers only and not this component.
			componentTracer.removeComponent(blameStack, cacheValue.getComponentName());

			// Elapsed time since storeWallClockStartTime in startTrace, read as an int.
			int executionTime = data.getWallClockElapsedTimeAsInt();

			//category rate
			//
			IIntegerRateDataAccumulator accumulator = cacheValue.getCategoryRate();
			// A shut-off accumulator is skipped rather than written. Each accumulator is checked
			// on its own.
			if (!accumulator.IDataAccumulator_isShutOff())
			{
				accumulator.IIntegerRateDataAccumulator_addSingleIncident();
			}

			//category average
			//
			IIntegerAverageDataAccumulator accumulator2 = cacheValue.getCategoryAverage();
			if (!accumulator2.IDataAccumulator_isShutOff())
			{
				((IIntegerAggregatingDataAccumulator) accumulator2).IIntegerAggregatingDataAccumulator_recordDataPoint(executionTime);
			}

			//category count
			IIntegerFluctuatingCounterDataAccumulator countAccumulator = null;
			if (traceConcurrency())
			{
				countAccumulator = cacheValue.getCategoryCount();
				Assertion.melsabexAssert(false); // should have "active trace" check before this point

				if (countAccumulator != null)
				{
					countAccumulator.IIntegerFluctuatingCounterDataAccumulator_decrement();
				}
			}

			//blame stack
			BlameStackSnapshot blameStackSnapshot = componentTracer.getSnapshot(blameStack, cacheValue.getComponentName());

			//component rate
			//
			accumulator = cacheValue.getComponentRate();
			// The component-level metrics take the blame snapshot, while the category-level
			// metrics above are recorded without one.
			if (!accumulator.IDataAccumulator_isShutOff())
			{
				accumulator.IIntegerRateDataAccumulator_addSingleIncident(blameStackSnapshot);
			}

			//component average
			//
			accumulator2 = cacheValue.getComponentAverage();
			if (!accumulator2.IDataAccumulator_isShutOff())
			{
				((IIntegerAggregatingDataAccumulator) accumulator2).IIntegerAggregatingDataAccumulator_recordDataPoint(executionTime, blameStackSnapshot);
			}

			if (traceConcurrency())
			{
				countAccumulator = cacheValue.getComponentCount();
				Assertion.melsabexAssert(false); // should have "active trace" check before this point

				if (countAccumulator != null)
				{
					countAccumulator.IIntegerFluctuatingCounterDataAccumulator_decrement();
				}
			}
		}

		/// <summary>
		/// Once built with caching on, the value is keyed by nothing. The instance name and
		/// parameterized name from the first invocation are then used for all later ones.
		/// </summary>
		protected internal CacheValue getCacheValue(int tracerIndex, InvocationData data)
		{
			if (canUseCaching())
			{
				if (fCacheValue == null)
				{
					fCacheValue = buildCacheValue(getInstanceName(tracerIndex, data), formatParameterizedName(data), traceConcurrency());
				}
				return fCacheValue;
			}
			// Without caching, every call does the accumulator lookups again.
			return buildCacheValue(getInstanceName(tracerIndex, data), formatParameterizedName(data), traceConcurrency());
		}

		private CacheValue buildCacheValue(string instanceName, string metricName, bool traceConcurrency)
		{
			// finding data accumulators is expensive. Plus, make sure we re-use component names
			System.Text.StringBuilder strb = new System.Text.StringBuilder(kDefaultStringBufferSize);

		//
		// construct component instance name
		//
	
		// collect component Instances: e.g. Component:This.Component

		// collect component:Rates:CurrentConcurrency
		strb.Append(metricName);
		// index marks the spot just after "metricName" plus the metric separator. Each metric
		// suffix is appended there, after the buffer is cut back to that length.
		strb.Append(KESESpecifierConstants.kMetricSeparatorChar);
		int index = strb.Length;

		IIntegerFluctuatingCounterDataAccumulator concurrencyAccumulator = null;
		if (traceConcurrency)
		{
			strb.Append(getCountString());
			concurrencyAccumulator = getDataAccumulatorFactory().safeGetIntegerFluctuatingCounterDataAccumulator(strb.ToString());
		}

		// collect component:Rates:
		strb.Length = index;
		strb.Append(getRateString());
		IIntegerRateDataAccumulator rateAccumulator = getDataAccumulatorFactory().safeGetIntegerRateDataAccumulator(strb.ToString());

		//collect component Average stuff last so that we have a reference to the accumulator key string
		strb.Length = index;
		strb.Append(getAverageString());
		IIntegerAverageDataAccumulator averageAccumulator = getDataAccumulatorFactory().safeGetIntegerAverageDataAccumulator(strb.ToString());

		//
		// construct blamed instance name
		//

		// collect blamed instances: This.Component:Resource
		strb.Length = index;		//already has category:metric:
		strb[index - 1] = KESESpecifierConstants.kResourceSeparatorChar;
		strb.Append(instanceName);

		string componentBlamedMetricName = strb.ToString();
		strb.Append(KESESpecifierConstants.kMetricSeparatorChar);
		// The blamed metrics hang off the component name. For example, the rate name is the
		// component name, the metric separator, then getRateString().
		index = strb.Length;

		// collect blamed:Rates:CurrentConcurrency
		IIntegerFluctuatingCounterDataAccumulator blamedConcurrencyAccumulator = null;
		if (traceConcurrency)
		{
			strb.Append(getCountString());
			blamedConcurrencyAccumulator = getDataAccumulatorFactory().safeGetIntegerFluctuatingCounterDataAccumulator(strb.ToString());
		}

		// collect blamed:Rates:
		strb.Length = index;		//already has category:metric:
		strb.Append(getRateString());
		string blamedRateMetricName = strb.ToString();
		IIntegerRateDataAccumulator blamedRateAccumulator = getDataAccumulatorFactory().safeGetIntegerRateDataAccumulator(blamedRateMetricName);

		//collect blamed Average stuff last so that we have a reference to the accumulator key string
		strb.Length = index;		//already has category:metric:
		strb.Append(getAverageString());
		string blamedAverageMetricName = strb.ToString();
		IIntegerAverageDataAccumulator blamedAverageAccumulator = getDataAccumulatorFactory().safeGetIntegerAverageDataAccumulator(blamedAverageMetricName);
      
		return new CacheValue(componentBlamedMetricName, blamedRateMetricName, blamedAverageMetricName, concurrencyAccumulator, rateAccumulator, averageAccumulator, blamedConcurrencyAccumulator, blamedRateAccumulator, blamedAverageAccumulator);
		}

		/// <summary>
		/// Immutable holder for the names and accumulators found by buildCacheValue, so a cached
		/// instance can be reused without further lookups.
		/// </summary>
		protected internal sealed class CacheValue
		{
			private string fComponentName;
			private string fComponentBlamedRate;
			private string fComponentBlamedAverage;

			private IIntegerFluctuatingCounterDataAccumulator fCategoryCount;
			private IIntegerFluctuatingCounterDataAccumulator fComponentCount;

			private IIntegerRateDataAccumulator fCategoryRate;
			private IIntegerRateDataAccumulator fComponentRate;

			private IIntegerAverageDataAccumulator fCategoryAverage;
			private IIntegerAverageDataAccumulator fComponentAverage;

			public CacheValue(string componentName, string componentBlamedRate, string componentBlamedAverage, IIntegerFluctuatingCounterDataAccumulator categoryCount, IIntegerRateDataAccumulator categoryRate, IIntegerAverageDataAccumulator categoryAverage, IIntegerFluctuatingCounterDataAccumulator componentCount, IIntegerRateDataAccumulator componentRate, IIntegerAverageDataAccumulator componentAverage)
			{
				fComponentName = componentName;
				fComponentBlamedRate = componentBlamedRate;
				fComponentBlamedAverage = componentBlamedAverage;

				fCategoryCount = categoryCount;
				fCategoryRate = categoryRate;
				fCategoryAverage = categoryAverage;

				fComponentCount = componentCount;
				fComponentRate = componentRate;
				fComponentAverage = componentAverage;
			}

			public string getComponentName()
			{
				return fComponentName;
			}

			public string getComponentBlamedRate()
			{
				return fComponentBlamedRate;
			}

			public string getComponentBlamedAverage()
			{
				return fComponentBlamedAverage;
			}

			public IIntegerFluctuatingCounterDataAccumulator getCategoryCount()
			{
				return fCategoryCount;
			}

			public IIntegerRateDataAccumulator getCategoryRate()
			{
				return fCategoryRate;
			}

			public IIntegerAverageDataAccumulator getCategoryAverage()
			{
				return fCategoryAverage;
			}

			public IIntegerFluctuatingCounterDataAccumulator getComponentCount()
			{
				return fComponentCount;
			}

			public IIntegerRateDataAccumulator getComponentRate()
			{
				return fComponentRate;
			}

			public IIntegerAverageDataAccumulator getComponentAverage()
			{
				return fComponentAverage;
			}
		}
	}
}
