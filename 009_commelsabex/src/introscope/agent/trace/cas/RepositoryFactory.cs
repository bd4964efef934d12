/*
 * Builds metric repositories for tracers and registers them with the caller's metric holder. Each
 * public safeGet method resolves an AgentMetric of one fixed metric type through the data
 * accumulator factory, creates a new repository and then pairs the two. Averages, percentages,
 * rates, saturation and interval or monotonic counters get a SharedDataStructure4 built with the
 * stripe count fixed in the constructor. Fluctuating counters get a SharedDataStructure5 that is
 * always offered to the global gatherer. A metric lookup that yields null or the null-metric
 * sentinel throws TransactionTransitionException, so nothing is built or registered for that name.
 * Instance lookups dereference fFactory, so it must be set first, either by a constructor or by
 * setFactory.
 */
using System;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.agent.trace.hc2;

namespace com.melsabex.introscope.agent.trace.cas
{
	
	public sealed class RepositoryFactory
	{
		/// <summary>
		/// Stripe count for high-concurrency repositories when the configured property cannot be
		/// read. The static helpers also use it unconditionally.
		/// </summary>
		internal const int kHighConcurrencyNumberOfStripes = 16;
		/// <summary>
		/// Stripe count for every repository built by a factory that is not in high-concurrency
		/// mode.
		/// </summary>
		private const int kLowConcurrencyNumberOfStripes = 1;
		/// <summary>
		/// Property key that the constructor reads to override the high-concurrency stripe count.
		/// </summary>
		internal const string kNumberOfStripes = "com.melsabex.introscope.agent.highconcurrency.numberofstripes";
		/// <summary>
		/// Result sink for the static non-throwing lookup. onSuccess gets a resolved metric, and
		/// onFailure gets whatever came back, which is null or the null-metric sentinel.
		/// </summary>
		public interface ISafeGetMetricOfTypeResultCallBack 
		{
			void  onSuccess(AgentMetric metric);
			void  onFailure(AgentMetric metric);
		}
		
		/// <summary>
		/// Volatile so that a factory set later through setFactory is visible to lookups on other
		/// threads. It is null after the parameterless constructor.
		/// </summary>
		private volatile DataAccumulatorFactory fFactory;
		/// <summary>
		/// Written once in the constructor and passed to every striped repository this instance
		/// builds.
		/// </summary>
		private int fNumberOfStripes;
		/// <summary>
		/// Defaults to low-concurrency mode, so every striped repository gets one stripe.
		/// </summary>
		public RepositoryFactory(DataAccumulatorFactory factory):this(factory, false)
		{
		}
		
		public RepositoryFactory(DataAccumulatorFactory factory, bool isHighConcurrency)
		{
			// Preset so that a missing agent leaves the high-concurrency default in place.
			int tmpConcurrencyLevel = kHighConcurrencyNumberOfStripes;
			try
			{
				// The property is read even in low-concurrency mode, where the result is then
				// discarded. AgentNotAvailableException is swallowed, so construction still
				// succeeds without an agent.
				tmpConcurrencyLevel = AgentShim.getAgent().IAgent_getIndexedProperties().getIntProperty(kNumberOfStripes, kHighConcurrencyNumberOfStripes);
			}
			catch (AgentNotAvailableException)
			{
			}
			fFactory = factory;
			// For example, with isHighConcurrency true and the property set to 8, the count is 8;
			// with no agent it is 16; with isHighConcurrency false it is 1 whatever the property
			// holds.
			fNumberOfStripes = isHighConcurrency?tmpConcurrencyLevel:kLowConcurrencyNumberOfStripes;
		}
		
		/// <summary>
		/// Leaves fFactory null, so setFactory must be called before any instance metric lookup.
		/// </summary>
		public RepositoryFactory() :this((DataAccumulatorFactory) null)
		{
		}
		
		/// <summary>
		/// The metric is looked up first, so a failed lookup throws before any repository exists or
		/// is registered. Consume-on-read is set, so each read is expected to clear the accumulated
		/// average.
		/// </summary>
		public IRepository safeGetIntegerAverageDataAccumulator(System.String metricName, ISharedMetricHolder target)
		{
			int? metricType = (System.Int32) com.melsabex.introscope.spec.metric.MetricTypes.kIntegerDuration;
			bool shouldBeConsumedOnRead = true;
			AgentMetric metric = this.unSafeGetMetricOfType(metricName, metricType.Value, KMetricNameConstants.kPlaceHolderIntegerAverageName);
			IRepository repo = safeGetIntegerAverageDataAccumulator(shouldBeConsumedOnRead, fNumberOfStripes);
			repo = combineMetricAndRepository(target, metric, repo);
			return repo;
		}

        /// <summary>
        /// Same steps as the integer average accumulator; only the metric type differs.
        /// </summary>
        public IRepository safeGetFrontendIntegerAverageDataAccumulator(System.String metricName, ISharedMetricHolder target)
        {
            int? metricType = (System.Int32)com.melsabex.introscope.spec.metric.MetricTypes.kFrontendIntegerDuration;
            bool shouldBeConsumedOnRead = true;
            AgentMetric metric = this.unSafeGetMetricOfType(metricName, metricType.Value, KMetricNameConstants.kPlaceHolderIntegerAverageName);
            IRepository repo = safeGetIntegerAverageDataAccumulator(shouldBeConsumedOnRead, fNumberOfStripes);
            repo = combineMetricAndRepository(target, metric, repo);
            return repo;
        }

        /// <summary>
        /// Same steps as the integer average accumulator; only the metric type differs.
        /// </summary>
        public IRepository safeGetBackendIntegerAverageDataAccumulator(System.String metricName, ISharedMetricHolder target)
        {
            int? metricType = (System.Int32)com.melsabex.introscope.spec.metric.MetricTypes.kBackendIntegerDuration;
            bool shouldBeConsumedOnRead = true;
            AgentMetric metric = this.unSafeGetMetricOfType(metricName, metricType.Value, KMetricNameConstants.kPlaceHolderIntegerAverageName);
            IRepository repo = safeGetIntegerAverageDataAccumulator(shouldBeConsumedOnRead, fNumberOfStripes);
            repo = combineMetricAndRepository(target, metric, repo);
            return repo;
        }

        /// <summary>
        /// Same steps as the integer average accumulator; only the metric type differs.
        /// </summary>
        public IRepository safeGetBizTrxIntegerAverageDataAccumulator(System.String metricName, ISharedMetricHolder target)
        {
            int? metricType = (System.Int32)com.melsabex.introscope.spec.metric.MetricTypes.kBizTrxIntegerDuration;
            bool shouldBeConsumedOnRead = true;
            AgentMetric metric = this.unSafeGetMetricOfType(metricName, metricType.Value, KMetricNameConstants.kPlaceHolderIntegerAverageName);
            IRepository repo = safeGetIntegerAverageDataAccumulator(shouldBeConsumedOnRead, fNumberOfStripes);
            repo = combineMetricAndRepository(target, metric, repo);
            return repo;
        }

        /// <summary>
        /// Percentages reuse the average gatherer and the integer-average placeholder name; only
        /// the metric type sets them apart.
        /// </summary>
        public IRepository safeGetIntegerPercentageDataAccumulator(System.String metricName, ISharedMetricHolder target)
		{
			int? metricType = (System.Int32) com.melsabex.introscope.spec.metric.MetricTypes.kIntegerPercentage;
			bool shouldBeConsumedOnRead = true;
			AgentMetric metric = this.unSafeGetMetricOfType(metricName, metricType.Value, KMetricNameConstants.kPlaceHolderIntegerAverageName);
			IRepository repo = safeGetIntegerAverageDataAccumulator(shouldBeConsumedOnRead, fNumberOfStripes);
			repo = combineMetricAndRepository(target, metric, repo);
			return repo;
		}
			
		public IRepository safeGetIntegerPercentageDataAccumulator(System.String metricName, int modifiers, ISharedMetricHolder target)
		{
			// The modifier bits are ORed into the type. With modifiers equal to 0 this overload
			// resolves the same type as the one without modifiers.
			int? metricType = (System.Int32) com.melsabex.introscope.spec.metric.MetricTypes.kIntegerPercentage|modifiers;
			bool shouldBeConsumedOnRead = true;
			AgentMetric metric = this.unSafeGetMetricOfType(metricName, metricType.Value, KMetricNameConstants.kPlaceHolderIntegerAverageName);
			IRepository repo = safeGetIntegerAverageDataAccumulator(shouldBeConsumedOnRead, fNumberOfStripes);
			repo = combineMetricAndRepository(target, metric, repo);
			return repo;
		}
			
		/// <summary>
		/// Long interval counters use the count gatherer with consume-on-read set.
		/// </summary>
		public IRepository safeGetLongIntervalCounterDataAccumulator(System.String metricName, ISharedMetricHolder target)
		{
			int? metricType = (System.Int32) com.melsabex.introscope.spec.metric.MetricTypes.kLongIntervalCounter;
			bool shouldBeConsumedOnRead = true;
			AgentMetric metric = this.unSafeGetMetricOfType(metricName, metricType.Value, KMetricNameConstants.kPlaceHolderLongIntervalCounterName);
			IRepository repo = safeGetLongIntervalCounterDataAccumulator(shouldBeConsumedOnRead, fNumberOfStripes);
			repo = combineMetricAndRepository(target, metric, repo);
			return repo;
		}

        public IRepository safeGetFrontendLongIntervalCounterDataAccumulator(System.String metricName, ISharedMetricHolder target)
        {
            int? metricType = (System.Int32)com.melsabex.introscope.spec.metric.MetricTypes.kFrontendLongIntervalCounter;
            bool shouldBeConsumedOnRead = true;
            AgentMetric metric = this.unSafeGetMetricOfType(metricName, metricType.Value, KMetricNameConstants.kPlaceHolderLongIntervalCounterName);
            IRepository repo = safeGetLongIntervalCounterDataAccumulator(shouldBeConsumedOnRead, fNumberOfStripes);
            repo = combineMetricAndRepository(target, metric, repo);
            return repo;
        }

        public IRepository safeGetBackendLongIntervalCounterDataAccumulator(System.String metricName, ISharedMetricHolder target)
        {
            int? metricType = (System.Int32)com.melsabex.introscope.spec.metric.MetricTypes.kBackendLongIntervalCounter;
            bool shouldBeConsumedOnRead = true;
            AgentMetric metric = this.unSafeGetMetricOfType(metricName, metricType.Value, KMetricNameConstants.kPlaceHolderLongIntervalCounterName);
            IRepository repo = safeGetLongIntervalCounterDataAccumulator(shouldBeConsumedOnRead, fNumberOfStripes);
            repo = combineMetricAndRepository(target, metric, repo);
            return repo;
        }

        public IRepository safeGetBizTrxLongIntervalCounterDataAccumulator(System.String metricName, ISharedMetricHolder target)
        {
            int? metricType = (System.Int32)com.melsabex.introscope.spec.metric.MetricTypes.kBizTrxLongIntervalCounter;
            bool shouldBeConsumedOnRead = true;
            AgentMetric metric = this.unSafeGetMetricOfType(metricName, metricType.Value, KMetricNameConstants.kPlaceHolderLongIntervalCounterName);
            IRepository repo = safeGetLongIntervalCounterDataAccumulator(shouldBeConsumedOnRead, fNumberOfStripes);
            repo = combineMetricAndRepository(target, metric, repo);
            return repo;
        }

        /// <summary>
        /// Fluctuating counters are built with consume-on-read off. They go through the
        /// forced-shared path, so even an IMetricHolder target receives the globally registered
        /// repository.
        /// </summary>
        public IRepository safeGetIntegerFluctuatingCounterDataAccumulator(System.String metricName, ISharedMetricHolder target)
		{
			int? metricType = (System.Int32) com.melsabex.introscope.spec.metric.MetricTypes.kIntegerFluctuatingCounter;
			bool shouldBeConsumedOnRead = false;
			AgentMetric metric = this.unSafeGetMetricOfType(metricName, metricType.Value, KMetricNameConstants.kPlaceHolderIntegerFluctuatingCounterName);
			IRepository repo = new SharedDataStructure5(shouldBeConsumedOnRead);
			repo = combineMetricAndRepositoryForcedShared(target, metric, repo);
			return repo;
		}

		/// <summary>
		/// Same steps as the integer fluctuating counter, with the long type and the long
		/// placeholder name.
		/// </summary>
		public IRepository safeGetLongFluctuatingCounterDataAccumulator(System.String metricName, ISharedMetricHolder target)
		{
			int? metricType = (System.Int32) com.melsabex.introscope.spec.metric.MetricTypes.kLongFluctuatingCounter;
			bool shouldBeConsumedOnRead = false;
			AgentMetric metric = this.unSafeGetMetricOfType(metricName, metricType.Value, KMetricNameConstants.kPlaceHolderLongFluctuatingCounterName);
			IRepository repo = new SharedDataStructure5(shouldBeConsumedOnRead);
			repo = combineMetricAndRepositoryForcedShared(target, metric, repo);
			return repo;
		}

        /// <summary>
        /// Same steps as the integer fluctuating counter; only the metric type differs.
        /// </summary>
        public IRepository safeGetFrontendIntegerFluctuatingCounterDataAccumulator(System.String metricName, ISharedMetricHolder target)
        {
            int? metricType = (System.Int32)com.melsabex.introscope.spec.metric.MetricTypes.kFrontendIntegerFluctuatingCounter;
            bool shouldBeConsumedOnRead = false;
            AgentMetric metric = this.unSafeGetMetricOfType(metricName, metricType.Value, KMetricNameConstants.kPlaceHolderIntegerFluctuatingCounterName);
            IRepository repo = new SharedDataStructure5(shouldBeConsumedOnRead);
            repo = combineMetricAndRepositoryForcedShared(target, metric, repo);
            return repo;
        }

        public IRepository safeGetBackendIntegerFluctuatingCounterDataAccumulator(System.String metricName, ISharedMetricHolder target)
        {
            int? metricType = (System.Int32)com.melsabex.introscope.spec.metric.MetricTypes.kBackendIntegerFluctuatingCounter;
            bool shouldBeConsumedOnRead = false;
            AgentMetric metric = this.unSafeGetMetricOfType(metricName, metricType.Value, KMetricNameConstants.kPlaceHolderIntegerFluctuatingCounterName);
            IRepository repo = new SharedDataStructure5(shouldBeConsumedOnRead);
            repo = combineMetricAndRepositoryForcedShared(target, metric, repo);
            return repo;
        }

        public IRepository safeGetBizTrxIntegerFluctuatingCounterDataAccumulator(System.String metricName, ISharedMetricHolder target)
        {
            int? metricType = (System.Int32)com.melsabex.introscope.spec.metric.MetricTypes.kBizTrxIntegerFluctuatingCounter;
            bool shouldBeConsumedOnRead = false;
            AgentMetric metric = this.unSafeGetMetricOfType(metricName, metricType.Value, KMetricNameConstants.kPlaceHolderIntegerFluctuatingCounterName);
            IRepository repo = new SharedDataStructure5(shouldBeConsumedOnRead);
            repo = combineMetricAndRepositoryForcedShared(target, metric, repo);
            return repo;
        }

        /// <summary>
        /// Aggregating fluctuating counters follow the fluctuating pattern and reuse the integer
        /// fluctuating placeholder name.
        /// </summary>
        public IRepository safeGetIntegerAggregatingFluctuatingCounterDataAccumulator(System.String metricName, ISharedMetricHolder target)
		{
			int? metricType = (System.Int32) com.melsabex.introscope.spec.metric.MetricTypes.kIntegerAggregatingFluctuatingCounter;
			bool shouldBeConsumedOnRead = false;
			AgentMetric metric = this.unSafeGetMetricOfType(metricName, metricType.Value, KMetricNameConstants.kPlaceHolderIntegerFluctuatingCounterName);
			IRepository repo = new SharedDataStructure5(shouldBeConsumedOnRead);
			repo = combineMetricAndRepositoryForcedShared(target, metric, repo);
			return repo;
		}

        public IRepository safeGetFrontendIntegerAggregatingFluctuatingCounterDataAccumulator(System.String metricName, ISharedMetricHolder target)
        {
            int? metricType = (System.Int32)com.melsabex.introscope.spec.metric.MetricTypes.kFrontendIntegerAggregatingFluctuatingCounter;
            bool shouldBeConsumedOnRead = false;
            AgentMetric metric = this.unSafeGetMetricOfType(metricName, metricType.Value, KMetricNameConstants.kPlaceHolderIntegerFluctuatingCounterName);
            IRepository repo = new SharedDataStructure5(shouldBeConsumedOnRead);
            repo = combineMetricAndRepositoryForcedShared(target, metric, repo);
            return repo;
        }

        public IRepository safeGetBackendIntegerAggregatingFluctuatingCounterDataAccumulator(System.String metricName, ISharedMetricHolder target)
        {
            int? metricType = (System.Int32)com.melsabex.introscope.spec.metric.MetricTypes.kBackendIntegerAggregatingFluctuatingCounter;
            bool shouldBeConsumedOnRead = false;
            AgentMetric metric = this.unSafeGetMetricOfType(metricName, metricType.Value, KMetricNameConstants.kPlaceHolderIntegerFluctuatingCounterName);
            IRepository repo = new SharedDataStructure5(shouldBeConsumedOnRead);
            repo = combineMetricAndRepositoryForcedShared(target, metric, repo);
            return repo;
        }

        public IRepository safeGetBizTrxIntegerAggregatingFluctuatingCounterDataAccumulator(System.String metricName, ISharedMetricHolder target)
        {
            int? metricType = (System.Int32)com.melsabex.introscope.spec.metric.MetricTypes.kBizTrxIntegerAggregatingFluctuatingCounter;
            bool shouldBeConsumedOnRead = false;
            AgentMetric metric = this.unSafeGetMetricOfType(metricName, metricType.Value, KMetricNameConstants.kPlaceHolderIntegerFluctuatingCounterName);
            IRepository repo = new SharedDataStructure5(shouldBeConsumedOnRead);
            repo = combineMetricAndRepositoryForcedShared(target, metric, repo);
            return repo;
        }
			
		/// <summary>
		/// Long averages use the same average gatherer factory as integer averages; only the metric
		/// type and placeholder name differ.
		/// </summary>
		public IRepository safeGetLongAverageDataAccumulator(System.String metricName, ISharedMetricHolder target)
		{
			int? metricType = (System.Int32) com.melsabex.introscope.spec.metric.MetricTypes.kLongDuration;
			bool shouldBeConsumedOnRead = true;
			AgentMetric metric = this.unSafeGetMetricOfType(metricName, metricType.Value, KMetricNameConstants.kPlaceHolderLongAverageName);
			IRepository repo = safeGetLongAverageDataAccumulator(shouldBeConsumedOnRead, fNumberOfStripes);
			repo = combineMetricAndRepository(target, metric, repo);
			return repo;
		}
			
		public IRepository safeGetIntegerSaturationDataAccumulator(System.String metricName, ISharedMetricHolder target)
		{
			int? metricType = (System.Int32) com.melsabex.introscope.spec.metric.MetricTypes.kIntegerSaturation;
			bool shouldBeConsumedOnRead = true;
			AgentMetric metric = this.unSafeGetMetricOfType(metricName, metricType.Value, KMetricNameConstants.kPlaceHolderIntegerSaturationName);
			IRepository repo = safeGetIntegerSaturationDataAccumulator(shouldBeConsumedOnRead, fNumberOfStripes);
			repo = combineMetricAndRepository(target, metric, repo);
			return repo;
		}
			
		/// <summary>
		/// Rates are built on the count gatherer, like the interval counters, and are consumed on
		/// read.
		/// </summary>
		public IRepository safeGetIntegerRateDataAccumulator(System.String metricName, ISharedMetricHolder target)
		{
			int? metricType = (System.Int32) com.melsabex.introscope.spec.metric.MetricTypes.kIntegerRate;
			bool shouldBeConsumedOnRead = true;
			AgentMetric metric = this.unSafeGetMetricOfType(metricName, metricType.Value, KMetricNameConstants.kPlaceHolderIntegerRateName);
			IRepository repo = safeGetIntegerRateDataAccumulator(shouldBeConsumedOnRead, fNumberOfStripes);
			repo = combineMetricAndRepository(target, metric, repo);
			return repo;
		}
			
		/// <summary>
		/// Monotonic counters are not consumed on read and use the interval-counter builder, which
		/// wraps the count gatherer.
		/// </summary>
		public IRepository safeGetIntegerMonotonicallyIncreasingCounterDataAccumulator(System.String metricName, ISharedMetricHolder target)
		{
			int? metricType = (System.Int32) com.melsabex.introscope.spec.metric.MetricTypes.kIntegerMonotonicallyIncreasingCounter;
			bool shouldBeConsumedOnRead = false;
			AgentMetric metric = this.unSafeGetMetricOfType(metricName, metricType.Value, KMetricNameConstants.kPlaceHolderIntegerMonotonicallyIncreasingCounterName);
			IRepository repo = safeGetIntegerIntervalCounterDataAccumulator(shouldBeConsumedOnRead, fNumberOfStripes);
			repo = combineMetricAndRepository(target, metric, repo);
			return repo;
		}

		public IRepository safeGetLongMonotonicallyIncreasingCounterDataAccumulator(System.String metricName, ISharedMetricHolder target)
		{
			int? metricType = (System.Int32) com.melsabex.introscope.spec.metric.MetricTypes.kLongMonotonicallyIncreasingCounter;
			bool shouldBeConsumedOnRead = false;
			AgentMetric metric = this.unSafeGetMetricOfType(metricName, metricType.Value, KMetricNameConstants.kPlaceHolderLongMonotonicallyIncreasingCounterName);
			IRepository repo = safeGetIntegerIntervalCounterDataAccumulator(shouldBeConsumedOnRead, fNumberOfStripes);
			repo = combineMetricAndRepository(target, metric, repo);
			return repo;
		}

		/// <summary>
		/// Resolves the long timestamp type with the long monotonic placeholder name and a
		/// count-gatherer repository that is not consumed on read.
		/// </summary>
		public IRepository safeGetTimestampDataAccumulator(System.String metricName, ISharedMetricHolder target)
		{
			int? metricType = (System.Int32) com.melsabex.introscope.spec.metric.MetricTypes.kLongTimestamp;
			bool shouldBeConsumedOnRead = false;
			AgentMetric metric = this.unSafeGetMetricOfType(metricName, metricType.Value, KMetricNameConstants.kPlaceHolderLongMonotonicallyIncreasingCounterName);
			IRepository repo = safeGetIntegerIntervalCounterDataAccumulator(shouldBeConsumedOnRead, fNumberOfStripes);
			repo = combineMetricAndRepository(target, metric, repo);
			return repo;
		}
		
		/// <summary>
		/// A target that is an IMetricHolder keeps the fresh repository for itself. Any other
		/// target goes through the global gatherer, where a non-null return means an earlier
		/// repository is already registered for the metric. That repository is registered and
		/// returned in place of the fresh one, which is dropped.
		/// </summary>
		private IRepository combineMetricAndRepository(ISharedMetricHolder target, AgentMetric metric, IRepository result)
		{
			if (target is IMetricHolder)
			{
				target.addMetric(metric, result);
				return result;
			}
			else
			{
				IRepository ir = MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent(metric, result);
				if (ir == null)
				{
					ir = result;
				}
				target.addMetric(metric, ir);
				return ir;
			}
		}
		
		/// <summary>
		/// Always consults the global gatherer, whatever the target type. If the metric already has
		/// a repository there, the target receives that one and the new one is discarded.
		/// </summary>
		private IRepository combineMetricAndRepositoryForcedShared(ISharedMetricHolder target, AgentMetric metric, IRepository result)
		{
			IRepository ir = MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent(metric, result);
			if (ir == null)
			{
				ir = result;
			}
			target.addMetric(metric, ir);
			return ir;
		}
		
		private IRepository safeGetIntegerAverageDataAccumulator(bool shouldBeConsumedOnRead, int numberOfStripes)
		{
			// Each call creates a new gatherer-backed structure; nothing is cached here, so
			// sharing happens only through the combine step.
			IRepository result = new SharedDataStructure4((ISharedElement) AverageMetricGathererWrapper.getFactory(shouldBeConsumedOnRead), numberOfStripes);
			return result;
		}

		private IRepository safeGetIntegerIntervalCounterDataAccumulator(bool shouldBeConsumedOnRead, int numberOfStripes)
		{
			IRepository result = new SharedDataStructure4((ISharedElement) CountMetricGathererWrapper.getFactory(shouldBeConsumedOnRead), numberOfStripes);
			return result;
		}
		
		private IRepository safeGetIntegerSaturationDataAccumulator(bool shouldBeConsumedOnRead, int numberOfStripes)
		{
			IRepository result = new SharedDataStructure4((ISharedElement) SaturationGathererWrapper.getFactory(shouldBeConsumedOnRead), numberOfStripes);
			return result;
		}
		
		private IRepository safeGetIntegerRateDataAccumulator(bool shouldBeConsumedOnRead, int numberOfStripes)
		{
			// The same construction as the interval counter builder; rates and counts share the
			// count gatherer.
			IRepository result = new SharedDataStructure4((ISharedElement) CountMetricGathererWrapper.getFactory(shouldBeConsumedOnRead), numberOfStripes);
			return result;
		}
		
		private IRepository safeGetLongAverageDataAccumulator(bool shouldBeConsumedOnRead, int numberOfStripes)
		{
			IRepository result = new SharedDataStructure4((ISharedElement) AverageMetricGathererWrapper.getFactory(shouldBeConsumedOnRead), numberOfStripes);
			return result;
		}
		
		private IRepository safeGetLongIntervalCounterDataAccumulator(bool shouldBeConsumedOnRead, int numberOfStripes)
		{
			IRepository result = new SharedDataStructure4((ISharedElement) CountMetricGathererWrapper.getFactory(shouldBeConsumedOnRead), numberOfStripes);
			return result;
		}
		
		/// <summary>
		/// Unlike the getters above, these helpers build a repository without a metric and without
		/// registering it with any holder.
		/// </summary>
		private IRepository getSharedRepository(bool shouldBeConsumedOnRead, int numberOfStripes)
		{
			return new SharedDataStructure4((ISharedElement) CountMetricGathererWrapper.getFactory(shouldBeConsumedOnRead), numberOfStripes);
		}
		
		private IRepository getSharedRepository(ISharedElement wrapper, int numberOfStripes)
		{
			return new SharedDataStructure4(wrapper, numberOfStripes);
		}

		internal IRepository getSharedRepositoryNoSharedStructure(bool shouldBeConsumedOnRead)
		{
			return new SharedDataStructure5(false);
		}
		
		/// <summary>
		/// Static, so it ignores the instance stripe setting and always uses 16 stripes with
		/// consume-on-read set.
		/// </summary>
		public static IRepository getAverageMetricRepository()
		{
			return new SharedDataStructure4((ISharedElement) AverageMetricGathererWrapper.getFactory(true), kHighConcurrencyNumberOfStripes);
		}
			
		/// <summary>
		/// Also fixed at 16 stripes; only consume-on-read is up to the caller.
		/// </summary>
		public static IRepository getCountQueuedRepository(bool shouldBeConsumedOnRead)
		{
			return new SharedDataStructure4((ISharedElement) CountMetricGathererWrapper.getFactory(shouldBeConsumedOnRead), kHighConcurrencyNumberOfStripes);
		}


        /**
         * Will not use shared object but is needed for compatibility
         */
        public static IRepository getCountImmediateRepository(bool shouldBeConsumedOnRead)
        {
            return new SharedDataStructure5(false);
		}
		
		/// <summary>
		/// The parameter shares the field's name, so the assignment needs this. Later instance
		/// lookups use the new factory.
		/// </summary>
		public void setFactory(DataAccumulatorFactory fFactory)
		{
			this.fFactory = fFactory;
		}
			
		/// <summary>
		/// Resolves through the given agent's factory instead of fFactory, so it works without a
		/// RepositoryFactory instance.
		/// </summary>
		public static AgentMetric unSafeGetMetricOfType(IAgent agent, System.String formattedMetricName, int metricType, System.String kplaceholderintegeraveragename)
		{			
			AgentMetric result = agent.IAgent_getDataAccumulatorFactory().safeGetMetricOfType(formattedMetricName, metricType, kplaceholderintegeraveragename);
			// Both a null result and the sentinel metric count as unresolved, and the exception
			// message carries the requested name.
			if (result == null || result == AgentMetric.kNullAgentMetric)
			{
				throw new TransactionTransitionException("Metric is null for " + formattedMetricName);
			}
			
			return result;
		}

		public AgentMetric unSafeGetMetricOfType(System.String formattedMetricName, int metricType, System.String kplaceholderintegeraveragename)
		{
			// Throws NullReferenceException if no factory has been set yet.
			AgentMetric result = fFactory.safeGetMetricOfType(formattedMetricName, metricType, kplaceholderintegeraveragename);
			if (result == null || result == AgentMetric.kNullAgentMetric)
			{
				throw new TransactionTransitionException("Metric is null for " + formattedMetricName);
			}
			
			return result;
		}
			
		/// <summary>
		/// The non-throwing counterpart: exactly one callback method runs per call, and failures
		/// reach onFailure instead of an exception.
		/// </summary>
		public static void  safeGetMetricOfType(IAgent agent, System.String formattedMetricName, int metricType, System.String kplaceholderintegeraveragename, ISafeGetMetricOfTypeResultCallBack result)
		{			
			AgentMetric am = agent.IAgent_getDataAccumulatorFactory().safeGetMetricOfType(formattedMetricName, metricType, kplaceholderintegeraveragename);
			if (am == null || am == AgentMetric.kNullAgentMetric)
			{
				result.onFailure(am);
			}
			else
			{
				result.onSuccess(am);
			}
		}
	}
}
