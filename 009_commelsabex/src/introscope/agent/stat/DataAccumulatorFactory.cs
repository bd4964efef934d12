/*
 * Hands out metric accumulators keyed by AgentMetric, creating at most one per metric in each
 * factory and caching it so later requests get the same instance. Public calls resolve a name and
 * metric type to an AgentMetric, then go through getDataAccumulator,
 * getDeterministicDataAccumulator or the constant getters, which do a lookup, then a recheck and
 * create under lock(this), then register the new accumulator with the tracker. The safeGet family
 * falls back to placeholder or suffixed names and logs instead of throwing; the get family returns
 * an existing accumulator; the create family refuses one that already exists. Removal drops the
 * cache entry, untracks it and marks the accumulator removed so per-thread caches discard it.
 */
using System;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.stat.blame;
using com.melsabex.introscope.stat.gatherer;
using com.melsabex.util;
using com.melsabex.util.adt;
using com.melsabex.util.feedback;
using com.melsabex.util.text;
using com.melsabex.wilyassert;


namespace com.melsabex.introscope.agent.stat
{
	/// <summary>
	/// Each factory has its own cache and tracker, so the same AgentMetric can map to different
	/// accumulators in two factories; only the static null accumulator and the removal key are
	/// shared by all instances.
	/// </summary>
	public sealed class DataAccumulatorFactory
	{
		/// <summary>
		/// Upper bound on the names safeGetMetricOfType tries: the loop runs tries 1 through 100,
		/// and when all of them fail it throws InternalException instead of looping forever.
		/// </summary>
		private const int kSafeMetricNameArbitraryCeiling = 100;
		
		/// <summary>
		/// Static, so every factory returns this one instance for kNullAgentMetric on the
		/// non-deterministic paths; it implements every accumulator interface, so each typed cast
		/// in this class succeeds on it.
		/// </summary>
		private static readonly IDataAccumulator kNullDataAccumulator = new NullAccumulatorImpl();
		private static volatile int metricRemovedCount = 0;
		/// <summary>
		/// Static and shared by all factories; updateRemovalMetricKey increments it and
		/// getRemovalMetricKey reads it.
		/// </summary>
		private static int fRemovalMetricKey;

		/// <summary>
		/// Two-level cache from AgentMetric to accumulator: a synchronized global map that all
		/// threads share, in front of which each thread keeps its own identity map, so repeat
		/// lookups from one thread mostly skip the synchronized map.
		/// </summary>
		private class AccumulatorCache
		{
			/// <summary>
			/// Shared map that is read when a thread's own map misses; a put or remove here is what
			/// other threads see.
			/// </summary>
			private MapGlue globalMap;
			/// <summary>
			/// Supplies each thread its own WeakWeakIdentityHashMap, created on first use by
			/// AnonymousClassThreadLocal.initialValue.
			/// </summary>
			private ThreadLocalGlue threadLocal;
			
			public AccumulatorCache()
			{
				this.globalMap = CollectionsGlue.synchronizedMap(new HashMapGlue());
				this.threadLocal = new AnonymousClassThreadLocal(this);
			}

			/// <summary>
			/// Returns the calling thread's map; the first call on a thread creates an empty one,
			/// so this never needs a null check.
			/// </summary>
			private WeakWeakIdentityHashMap getThreadLocalMap()
			{
				return (WeakWeakIdentityHashMap) this.threadLocal.getValue();
			}
			
			/// <summary>
			/// Writes the calling thread's map first, then the global map, and returns the global
			/// map's previous value; trackAccumulatorForMetric relies on that value being null to
			/// decide whether the tracker hears about a new accumulator. Other threads' maps are
			/// not touched and pick up the value from the global map on their next local miss.
			/// </summary>
			public System.Object put(System.Object key, System.Object value_Renamed)
			{
				getThreadLocalMap().put(key, value_Renamed);
				return this.globalMap.put(key, value_Renamed);
			}
			
			/// <summary>
			/// Looks in the calling thread's map first, then in the global map; an entry whose
			/// accumulator reports isRemoved is purged from whichever map holds it, and null is
			/// returned so the caller creates a fresh accumulator.
			/// </summary>
			public System.Object get_Renamed(System.Object key)
			{
				System.Object retv = getThreadLocalMap().get_Renamed(key);
				// A stale entry in this thread's map is dropped here, which is how a removal made
				// on another thread (via setRemoval) reaches a thread that had cached the old
				// accumulator.
				if (retv is IDataAccumulator && ((IDataAccumulator) retv).isRemoved())
				{
					getThreadLocalMap().remove(key);
					retv = null;
				}
				if (retv == null)
				{
					// Local miss or stale local entry: fall back to the map all threads share.
					retv = this.globalMap.getValue(key);
					if (retv != null)
					{
						// The global entry is also checked for removal; on a hit it is deleted and
						// null returned without copying it into the thread map.
						if (((IDataAccumulator) retv).isRemoved())
						{
							this.globalMap.remove(key);
							return null;
						}
						// Copying the live global value into this thread's map means the next
						// lookup from this thread is answered without the synchronized map.
						getThreadLocalMap().put(key, retv);
					}
				}
				return retv;
			}
			
			/// <summary>
			/// Clears only the calling thread's map and the global map; other threads' maps still
			/// hold the accumulator until their next lookup sees isRemoved, which depends on the
			/// caller also calling setRemoval.
			/// </summary>
			public System.Object remove(System.Object key)
			{
				getThreadLocalMap().remove(key);
				return this.globalMap.remove(key);
			}
			
			/// <summary>
			/// Per-thread initializer for AccumulatorCache; it keeps a reference to the owning
			/// cache but only initialValue does any work.
			/// </summary>
			private class AnonymousClassThreadLocal : ThreadLocalGlue
			{
				public AnonymousClassThreadLocal(AccumulatorCache enclosingInstance)
				{
				InitBlock(enclosingInstance);
				}
				private void InitBlock(AccumulatorCache enclosingInstance)
				{
					this.enclosingInstance = enclosingInstance;
				}
				private AccumulatorCache enclosingInstance;
				public AccumulatorCache Enclosing_Instance
				{
					get
					{
						return enclosingInstance;
					}
					
				}
				/// <summary>
				/// Called once per thread on that thread's first getValue, so each thread starts
				/// with an empty map of its own.
				/// </summary>
				protected override System.Object initialValue()
				{
					return new WeakWeakIdentityHashMap();
				}
			}
		}
		
		/// <summary>
		/// Receives track calls for each newly cached accumulator and untrack calls on removal.
		/// </summary>
		private IDataAccumulatorTracker fTracker;
		/// <summary>
		/// Target of the error and verbose messages written by the logging helpers below.
		/// </summary>
		private IModuleFeedbackChannel fFeedbackChannel;
		/// <summary>
		/// Formats the localized messages for the logging helpers; only the logging methods use it.
		/// </summary>
		private IStringLocalizer fStringLocalizer;
		/// <summary>
		/// Per-factory cache that every lookup and removal in this class goes through.
		/// </summary>
		private AccumulatorCache fCache;
		private int fAccumulatorClamp;
		/// <summary>
		/// Lazily built under lock(this) the first time a deterministic accumulator is requested
		/// for kNullAgentMetric, then reused by this factory.
		/// </summary>
		private IDeterministicDataAccumulator fNullDeterministicDataAccumulator;
		private NullAccumulatorInvocationHandler fNullAccumulatorInvocationHandler;
		
		/// <summary>
		/// Stores the three collaborators and builds an empty cache; no accumulator exists until
		/// the first request.
		/// </summary>
		public DataAccumulatorFactory(IDataAccumulatorTracker tracker, 
		                              IModuleFeedbackChannel feedback, 
		                              IStringLocalizer localizer)
		{
			this.fTracker = tracker;
			this.fFeedbackChannel = feedback;
			this.fStringLocalizer = localizer;
			this.fCache = new AccumulatorCache();
			this.fAccumulatorClamp = - 1;
			this.fNullAccumulatorInvocationHandler = new NullAccumulatorInvocationHandler();
		}
		
		private IDataAccumulatorTracker getDataAccumulatorTracker()
		{
			return this.fTracker;
		}
		
		private IModuleFeedbackChannel getFeedbackChannel()
		{
			return this.fFeedbackChannel;
		}
		
		private IStringLocalizer getStringLocalizer()
		{
			return this.fStringLocalizer;
		}
		
		
		/// <summary>
		/// The safeGet family never fails on a malformed name or a type clash: safeGetMetricOfType
		/// substitutes a placeholder or a suffixed name and logs instead. For constants a value
		/// that differs from the stored one is logged and the stored accumulator is returned
		/// unchanged.
		/// </summary>
		public IIntegerConstantDataAccumulator safeGetIntegerConstantDataAccumulator(System.String metricName, int value_Renamed)
		{
			return safeGetIntegerConstantDataAccumulator(metricName, value_Renamed, MetricTypes.kIntegerConstant);
		}

		public ILongConstantDataAccumulator safeGetLongConstantDataAccumulator(System.String metricName, long value_Renamed)
		{
			return safeGetLongConstantDataAccumulator(metricName, value_Renamed, MetricTypes.kLongConstant);
		}

		/// <summary>
		/// Timestamps use the same long constant accumulator as plain long constants; only the
		/// metric type passed to the metric lookup differs.
		/// </summary>
		public ILongConstantDataAccumulator safeGetTimestampConstantDataAccumulator(System.String metricName, long value_Renamed)
		{
			return safeGetLongConstantDataAccumulator(metricName, value_Renamed, MetricTypes.kLongTimestampConstant);
		}

		public IStringConstantDataAccumulator safeGetStringConstantDataAccumulator(System.String metricName, System.String value_Renamed)
		{
			return safeGetStringConstantDataAccumulator(metricName, value_Renamed, MetricTypes.kStringConstant);
		}

		/// <summary>
		/// Frontend, backend and BizTrx variants below take the same path and differ only in the
		/// metric type constant they pass.
		/// </summary>
		public IIntegerAverageDataAccumulator safeGetIntegerAverageDataAccumulator(System.String metricName)
		{
			return safeGetIntegerAverageDataAccumulator(metricName, MetricTypes.kIntegerDuration);
		}
		
		public IIntegerAverageDataAccumulator safeGetFrontendIntegerAverageDataAccumulator(System.String metricName)
		{
			return safeGetIntegerAverageDataAccumulator(metricName, MetricTypes.kFrontendIntegerDuration);
		}
		
		 public IIntegerAverageDataAccumulator safeGetBackendIntegerAverageDataAccumulator(System.String metricName)
		{
			return safeGetIntegerAverageDataAccumulator(metricName, MetricTypes.kBackendIntegerDuration);
		}
		
		public IIntegerAverageDataAccumulator safeGetBizTrxIntegerAverageDataAccumulator(System.String metricName)
		{
			return safeGetIntegerAverageDataAccumulator(metricName, MetricTypes.kBizTrxIntegerDuration);
		}
		
		/// <summary>
		/// Percentages share the integer average accumulator; createDataAccumulator maps both
		/// duration and percentage types to IntegerAverageDataAccumulator.
		/// </summary>
		public IIntegerAverageDataAccumulator safeGetIntegerPercentageDataAccumulator(System.String metricName)
		{
			return safeGetIntegerAverageDataAccumulator(metricName, MetricTypes.kIntegerPercentage);
		}

		/// <summary>
		/// The modifier bits are OR-ed into the percentage type, so passing 0 yields exactly the
		/// type of the one-argument overload above.
		/// </summary>
		public IIntegerAverageDataAccumulator safeGetIntegerPercentageDataAccumulator(System.String metricName, System.Int32 modifiers)
		{
			return safeGetIntegerAverageDataAccumulator(metricName, MetricTypes.kIntegerPercentage | modifiers);
		}

		public IIntegerRateDataAccumulator safeGetIntegerRateDataAccumulator(System.String metricName)
		{
			return safeGetIntegerRateDataAccumulator(metricName, MetricTypes.kIntegerRate);
		}

		public IIntegerSaturationDataAccumulator safeGetIntegerSaturationDataAccumulator(System.String metricName)
		{
			return safeGetIntegerSaturationDataAccumulator(metricName, MetricTypes.kIntegerSaturation);
		}

		public IIntegerFluctuatingCounterDataAccumulator safeGetIntegerFluctuatingCounterDataAccumulator(System.String metricName)
		{
			return safeGetIntegerFluctuatingCounterDataAccumulator(metricName, MetricTypes.kIntegerFluctuatingCounter);
		}
		
		public IIntegerFluctuatingCounterDataAccumulator safeGetFrontendIntegerFluctuatingCounterDataAccumulator(System.String metricName)
		{
			return safeGetIntegerFluctuatingCounterDataAccumulator(metricName, MetricTypes.kFrontendIntegerFluctuatingCounter);
		}
		
		public IIntegerFluctuatingCounterDataAccumulator safeGetBackendIntegerFluctuatingCounterDataAccumulator(System.String metricName)
		{
			return safeGetIntegerFluctuatingCounterDataAccumulator(metricName, MetricTypes.kBackendIntegerFluctuatingCounter);
		}
		
		public IIntegerFluctuatingCounterDataAccumulator safeGetBizTrxIntegerFluctuatingCounterDataAccumulator(System.String metricName)
		{
			return safeGetIntegerFluctuatingCounterDataAccumulator(metricName, MetricTypes.kBizTrxIntegerFluctuatingCounter);
		}
		
		/// <summary>
		/// Aggregating variants use their own placeholder name in
		/// safeGetIntegerAggregatingFluctuatingCounterDataAccumulator but are cast to the same
		/// fluctuating counter interface.
		/// </summary>
		public IIntegerFluctuatingCounterDataAccumulator safeGetIntegerAggregatingFluctuatingCounterDataAccumulator(System.String metricName)
		{
			return safeGetIntegerAggregatingFluctuatingCounterDataAccumulator(metricName, MetricTypes.kIntegerAggregatingFluctuatingCounter);
		}
		
		public IIntegerFluctuatingCounterDataAccumulator safeGetFrontendIntegerAggregatingFluctuatingCounterDataAccumulator(System.String metricName)
		{
			return safeGetIntegerAggregatingFluctuatingCounterDataAccumulator(metricName, MetricTypes.kFrontendIntegerAggregatingFluctuatingCounter);
		}
		
		public IIntegerFluctuatingCounterDataAccumulator safeGetBackendIntegerAggregatingFluctuatingCounterDataAccumulator(System.String metricName)
		{
			return safeGetIntegerAggregatingFluctuatingCounterDataAccumulator(metricName, MetricTypes.kBackendIntegerAggregatingFluctuatingCounter);
		}

		public IIntegerFluctuatingCounterDataAccumulator safeGetBizTrxIntegerAggregatingFluctuatingCounterDataAccumulator(System.String metricName)
		{
			return safeGetIntegerAggregatingFluctuatingCounterDataAccumulator(metricName, MetricTypes.kBizTrxIntegerAggregatingFluctuatingCounter);
		}

		/// <summary>
		/// Builds a deterministic accumulator for a fluctuating counter type. The cache is keyed
		/// only by AgentMetric, so if a non-deterministic accumulator already exists for the same
		/// metric the cast fails and surfaces as InternalException.
		/// </summary>
		public IDeterministicIntegerDataAccumulator safeGetDeterministicIntegerFluctuatingCounterDataAccumulator(System.String metricName)
		{
			return safeGetDeterministicIntegerDataAccumulator(metricName, MetricTypes.kIntegerFluctuatingCounter);
		}
		
		public IIntegerMonotonicallyIncreasingCounterDataAccumulator safeGetIntegerMonotonicallyIncreasingCounterDataAccumulator(System.String metricName)
		{
			return safeGetIntegerMonotonicallyIncreasingCounterDataAccumulator(metricName, MetricTypes.kIntegerMonotonicallyIncreasingCounter);
		}

		public ILongAverageDataAccumulator safeGetLongAverageDataAccumulator(System.String metricName)
		{
			return safeGetLongAverageDataAccumulator(metricName, MetricTypes.kLongDuration);
		}
		
		/// <summary>
		/// Passes requireUniqueName false, so the metric is looked up with
		/// AgentMetric.getAgentMetric instead of getUniqueNameAgentMetric.
		/// </summary>
		public ILongAverageDataAccumulator NON_UNIQUE_NAME_safeGetLongAverageDataAccumulator(System.String metricName)
		{
			return safeGetLongAverageDataAccumulator(metricName, MetricTypes.kLongDuration, false);
		}
		
		public ILongFluctuatingCounterDataAccumulator safeGetLongFluctuatingCounterDataAccumulator(System.String metricName)
		{
			return safeGetLongFluctuatingCounterDataAccumulator(metricName, MetricTypes.kLongFluctuatingCounter);
		}
		
		public ILongFluctuatingCounterDataAccumulator NON_UNIQUE_NAME_safeGetLongFluctuatingCounterDataAccumulator(System.String metricName)
		{
			return safeGetLongFluctuatingCounterDataAccumulator(metricName, MetricTypes.kLongFluctuatingCounter, false);
		}
		
		public ILongMonotonicallyIncreasingCounterDataAccumulator safeGetLongMonotonicallyIncreasingCounterDataAccumulator(System.String metricName)
		{
			return safeGetLongMonotonicallyIncreasingCounterDataAccumulator(metricName, MetricTypes.kLongMonotonicallyIncreasingCounter);
		}

		/// <summary>
		/// Timestamps are served by the long monotonically increasing counter accumulator with the
		/// timestamp type.
		/// </summary>
		public ILongMonotonicallyIncreasingCounterDataAccumulator safeGetTimestampDataAccumulator(System.String metricName)
		{
			return safeGetLongMonotonicallyIncreasingCounterDataAccumulator(metricName, MetricTypes.kLongTimestamp);
		}

		public ILongIntervalCounterDataAccumulator safeGetLongIntervalCounterDataAccumulator(System.String metricName)
		{
			return safeGetLongIntervalCounterDataAccumulator(metricName, MetricTypes.kLongIntervalCounter);
		}
		
		public ILongIntervalCounterDataAccumulator safeGetFrontendLongIntervalCounterDataAccumulator(System.String metricName)
		{
			return safeGetLongIntervalCounterDataAccumulator(metricName, MetricTypes.kFrontendLongIntervalCounter);
		}
		
		public ILongIntervalCounterDataAccumulator safeGetBackendLongIntervalCounterDataAccumulator(System.String metricName)
		{
			return safeGetLongIntervalCounterDataAccumulator(metricName, MetricTypes.kBackendLongIntervalCounter);
		}
		
		public ILongIntervalCounterDataAccumulator safeGetBizTrxLongIntervalCounterDataAccumulator(System.String metricName)
		{
			return safeGetLongIntervalCounterDataAccumulator(metricName, MetricTypes.kBizTrxLongIntervalCounter);
		}
		
		public ILongIntervalCounterDataAccumulator NON_UNIQUE_NAME_safeGetLongIntervalCounterDataAccumulator(System.String metricName)
		{
			return safeGetLongIntervalCounterDataAccumulator(metricName, MetricTypes.kLongIntervalCounter, false);
		}
		
		/// <summary>
		/// Overload that lets the NON_UNIQUE_NAME variant choose the metric lookup; the
		/// two-argument overload further down always requires a unique name.
		/// </summary>
		private ILongIntervalCounterDataAccumulator safeGetLongIntervalCounterDataAccumulator(System.String metricName, int metricType, bool requireUniqueName)
		{
			try
			{
				AgentMetric metric = safeGetMetricOfType(metricName, metricType, KMetricNameConstants.kPlaceHolderLongIntervalCounterName, requireUniqueName);
				return (ILongIntervalCounterDataAccumulator) this.getDataAccumulator(metric);
			}
			catch (System.InvalidCastException rtte)
			{
				throw new InternalException(rtte);
			}
		}
		
		/// <summary>
		/// System log, thrown exception and caught exception metrics below all share the string
		/// every-event accumulator and the same placeholder name, differing only in metric type.
		/// </summary>
		public IStringEveryEventDataAccumulator safeGetStringEveryEventDataAccumulator(System.String metricName)
		{
			return safeGetStringEveryEventDataAccumulator(metricName, MetricTypes.kStringIndividualEvents);
		}

		public IStringEveryEventDataAccumulator safeGetSystemLogDataAccumulator(System.String metricName)
		{
			return safeGetStringEveryEventDataAccumulator(metricName, MetricTypes.kStringSystemLog);
		}

		public IStringEveryEventDataAccumulator safeGetThrownExceptionDataAccumulator(System.String metricName)
		{
			return safeGetStringEveryEventDataAccumulator(metricName, MetricTypes.kStringThrownException);
		}

		public IStringEveryEventDataAccumulator safeGetCaughtExceptionDataAccumulator(System.String metricName)
		{
			return safeGetStringEveryEventDataAccumulator(metricName, MetricTypes.kStringCaughtException);
		}
		
		
		/// <summary>
		/// The get family returns the existing accumulator when there is one and creates it
		/// otherwise; a bad name or type clash is not caught here, and for constants a differing
		/// value throws ConstantValueCannotChangeException to the caller.
		/// </summary>
		public IIntegerConstantDataAccumulator getIntegerConstantDataAccumulator(System.String metricName, int value_Renamed)
		{
			return getIntegerConstantDataAccumulator(metricName, value_Renamed, MetricTypes.kIntegerConstant);
		}

		public ILongConstantDataAccumulator getLongConstantDataAccumulator(System.String metricName, long value_Renamed)
		{
			return getLongConstantDataAccumulator(metricName, value_Renamed, MetricTypes.kLongConstant);
		}

		public ILongConstantDataAccumulator getTimestampConstantDataAccumulator(System.String metricName, long value_Renamed)
		{
			return getLongConstantDataAccumulator(metricName, value_Renamed, MetricTypes.kLongTimestampConstant);
		}

		public IStringConstantDataAccumulator getStringConstantDataAccumulator(System.String metricName, System.String value_Renamed)
		{
			return getStringConstantDataAccumulator(metricName, value_Renamed, MetricTypes.kStringConstant);
		}

		public IIntegerAverageDataAccumulator getIntegerAverageDataAccumulator(System.String metricName)
		{
			return getIntegerAverageDataAccumulator(metricName, MetricTypes.kIntegerDuration);
		}

		public IIntegerAverageDataAccumulator getIntegerPercentageDataAccumulator(System.String metricName)
		{
			return getIntegerAverageDataAccumulator(metricName, MetricTypes.kIntegerPercentage);
		}

		public IIntegerRateDataAccumulator getIntegerRateDataAccumulator(System.String metricName)
		{
			return getIntegerRateDataAccumulator(metricName, MetricTypes.kIntegerRate);
		}

		public IIntegerFluctuatingCounterDataAccumulator getIntegerFluctuatingCounterDataAccumulator(System.String metricName)
		{
			return getIntegerFluctuatingCounterDataAccumulator(metricName, MetricTypes.kIntegerFluctuatingCounter);
		}

		public IDeterministicIntegerDataAccumulator getDeterministicIntegerFluctuatingCounterDataAccumulator(System.String metricName)
		{
			return getDeterministicIntegerDataAccumulator(metricName, MetricTypes.kIntegerFluctuatingCounter);
		}

		public IIntegerMonotonicallyIncreasingCounterDataAccumulator getIntegerMonotonicallyIncreasingCounterDataAccumulator(System.String metricName)
		{
			return getIntegerMonotonicallyIncreasingCounterDataAccumulator(metricName, MetricTypes.kIntegerMonotonicallyIncreasingCounter);
		}

		public ILongAverageDataAccumulator getLongAverageDataAccumulator(System.String metricName)
		{
			return getLongAverageDataAccumulator(metricName, MetricTypes.kLongDuration);
		}

		public ILongFluctuatingCounterDataAccumulator getLongFluctuatingCounterDataAccumulator(System.String metricName)
		{
			return getLongFluctuatingCounterDataAccumulator(metricName, MetricTypes.kLongFluctuatingCounter);
		}

		public ILongMonotonicallyIncreasingCounterDataAccumulator getLongMonotonicallyIncreasingCounterDataAccumulator(System.String metricName)
		{
			return getLongMonotonicallyIncreasingCounterDataAccumulator(metricName, MetricTypes.kLongMonotonicallyIncreasingCounter);
		}

		/// <summary>
		/// Saturation is handled inline rather than through a typed helper; the one-argument
		/// getDataAccumulator allows duplicates and wraps the impossible already-exists case in
		/// InternalException.
		/// </summary>
		public IIntegerSaturationDataAccumulator getIntegerSaturationDataAccumulator(System.String metricName)
		{
			try
			{
				AgentMetric metric = getMetricOfType(metricName, MetricTypes.kIntegerSaturation);
				return (IIntegerSaturationDataAccumulator) this.getDataAccumulator(metric);
			}
			catch (System.InvalidCastException rtte)
			{
				throw new InternalException(rtte);
			}
		}

		/// <summary>
		/// Same long monotonic counter path as
		/// getLongMonotonicallyIncreasingCounterDataAccumulator, with the timestamp type.
		/// </summary>
		public ILongMonotonicallyIncreasingCounterDataAccumulator getTimestampDataAccumulator(System.String metricName)
		{
			return getLongMonotonicallyIncreasingCounterDataAccumulator(metricName, MetricTypes.kLongTimestamp);
		}

		public ILongIntervalCounterDataAccumulator getLongIntervalCounterDataAccumulator(System.String metricName)
		{
			return getLongIntervalCounterDataAccumulator(metricName, MetricTypes.kLongIntervalCounter);
		}

		public IStringEveryEventDataAccumulator getStringEveryEventDataAccumulator(System.String metricName)
		{
			return getStringEveryEventDataAccumulator(metricName, MetricTypes.kStringIndividualEvents);
		}

		public IStringEveryEventDataAccumulator getSystemLogDataAccumulator(System.String metricName)
		{
			return getStringEveryEventDataAccumulator(metricName, MetricTypes.kStringSystemLog);
		}

		public IStringEveryEventDataAccumulator getThrownExceptionDataAccumulator(System.String metricName)
		{
			return getStringEveryEventDataAccumulator(metricName, MetricTypes.kStringThrownException);
		}

		public IStringEveryEventDataAccumulator getCaughtExceptionDataAccumulator(System.String metricName)
		{
			return getStringEveryEventDataAccumulator(metricName, MetricTypes.kStringCaughtException);
		}

		
		/// <summary>
		/// The create family passes allowDuplicates false, so requesting a metric that already has
		/// a cached accumulator throws AccumulatorAlreadyExistsException to the caller instead of
		/// returning it.
		/// </summary>
		public IIntegerConstantDataAccumulator createIntegerConstantDataAccumulator(System.String metricName, int value_Renamed)
		{
			return createIntegerConstantDataAccumulator(metricName, value_Renamed, MetricTypes.kIntegerConstant);
		}

		public ILongConstantDataAccumulator createLongConstantDataAccumulator(System.String metricName, long value_Renamed)
		{
			return createLongConstantDataAccumulator(metricName, value_Renamed, MetricTypes.kLongConstant);
		}

		public ILongConstantDataAccumulator createTimestampConstantDataAccumulator(System.String metricName, long value_Renamed)
		{
			return createLongConstantDataAccumulator(metricName, value_Renamed, MetricTypes.kLongTimestampConstant);
		}

		public IStringConstantDataAccumulator createStringConstantDataAccumulator(System.String metricName, System.String value_Renamed)
		{
			return createStringConstantDataAccumulator(metricName, value_Renamed, MetricTypes.kStringConstant);
		}

		public IIntegerAverageDataAccumulator createIntegerAverageDataAccumulator(System.String metricName)
		{
			return createIntegerAverageDataAccumulator(metricName, MetricTypes.kIntegerDuration);
		}

		public IIntegerAverageDataAccumulator createIntegerPercentageDataAccumulator(System.String metricName)
		{
			return createIntegerAverageDataAccumulator(metricName, MetricTypes.kIntegerPercentage);
		}

		public IIntegerRateDataAccumulator createIntegerRateDataAccumulator(System.String metricName)
		{
			return createIntegerRateDataAccumulator(metricName, MetricTypes.kIntegerRate);
		}

		public IIntegerFluctuatingCounterDataAccumulator createIntegerFluctuatingCounterDataAccumulator(System.String metricName)
		{
			return createIntegerFluctuatingCounterDataAccumulator(metricName, MetricTypes.kIntegerFluctuatingCounter);
		}

		public IDeterministicIntegerDataAccumulator createDeterministicIntegerFluctuatingCounterDataAccumulator(System.String metricName)
		{
			return createDeterministicIntegerDataAccumulator(metricName, MetricTypes.kIntegerFluctuatingCounter);
		}

		public IIntegerMonotonicallyIncreasingCounterDataAccumulator createIntegerMonotonicallyIncreasingCounterDataAccumulator(System.String metricName)
		{
			return createIntegerMonotonicallyIncreasingCounterDataAccumulator(metricName, MetricTypes.kIntegerMonotonicallyIncreasingCounter);
		}

		/// <summary>
		/// Calls getDataAccumulator with allowDuplicates false, so an existing saturation
		/// accumulator for this metric makes this throw AccumulatorAlreadyExistsException; only a
		/// failed cast is wrapped.
		/// </summary>
		public IIntegerSaturationDataAccumulator createIntegerSaturationDataAccumulator(System.String metricName)
		{
			try
			{
				AgentMetric metric = getMetricOfType(metricName, MetricTypes.kIntegerSaturation);
				return (IIntegerSaturationDataAccumulator) this.getDataAccumulator(metric, false);
			}
			catch (System.InvalidCastException rtte)
			{
				throw new InternalException(rtte);
			}
		}

		public ILongAverageDataAccumulator createLongAverageDataAccumulator(System.String metricName)
		{
			return createLongAverageDataAccumulator(metricName, MetricTypes.kLongDuration);
		}

		public ILongFluctuatingCounterDataAccumulator createLongFluctuatingCounterDataAccumulator(System.String metricName)
		{
			return createLongFluctuatingCounterDataAccumulator(metricName, MetricTypes.kLongFluctuatingCounter);
		}

		public ILongMonotonicallyIncreasingCounterDataAccumulator createLongMonotonicallyIncreasingCounterDataAccumulator(System.String metricName)
		{
			return createLongMonotonicallyIncreasingCounterDataAccumulator(metricName, MetricTypes.kLongMonotonicallyIncreasingCounter);
		}

		public ILongMonotonicallyIncreasingCounterDataAccumulator createTimestampDataAccumulator(System.String metricName)
		{
			return createLongMonotonicallyIncreasingCounterDataAccumulator(metricName, MetricTypes.kLongTimestamp);
		}

		public ILongIntervalCounterDataAccumulator createLongIntervalCounterDataAccumulator(System.String metricName)
		{
			return createLongIntervalCounterDataAccumulator(metricName, MetricTypes.kLongIntervalCounter);
		}

		public IStringEveryEventDataAccumulator createStringEveryEventDataAccumulator(System.String metricName)
		{
			return createStringEveryEventDataAccumulator(metricName, MetricTypes.kStringIndividualEvents);
		}

		public IStringEveryEventDataAccumulator createSystemLogDataAccumulator(System.String metricName)
		{
			return createStringEveryEventDataAccumulator(metricName, MetricTypes.kStringSystemLog);
		}

		public IStringEveryEventDataAccumulator createThrownExceptionDataAccumulator(System.String metricName)
		{
			return createStringEveryEventDataAccumulator(metricName, MetricTypes.kStringThrownException);
		}

		public IStringEveryEventDataAccumulator createCaughtExceptionDataAccumulator(System.String metricName)
		{
			return createStringEveryEventDataAccumulator(metricName, MetricTypes.kStringCaughtException);
		}
		
		
		/// <summary>
		/// AgentMetric.removeAgentMetric supplies the metric object for the name; the accumulator
		/// is then dropped from the cache, untracked and marked removed.
		/// </summary>
		public void removeMetric(System.String fullMetricName)
		{
			AgentMetric metric = AgentMetric.removeAgentMetric(fullMetricName);
			untrackAccumulatorForMetric(metric);
		}
		
		/// <summary>
		/// Removes the metric itself before untracking, so the cache entry and the metric go away
		/// together.
		/// </summary>
		public void removeMetric(AgentMetric metric)
		{
			metric.remove();
			untrackAccumulatorForMetric(metric);
		}
		
		/// <summary>
		/// Removes the metric but only drops the cache entry; unlike removeMetric it neither
		/// notifies the tracker nor calls setRemoval on the accumulator.
		/// </summary>
		public void removeMetricCache(AgentMetric metric)
		{
			metric.remove();
			untrackAccumulatorForMetricCache(metric);
		}
		
		/// <summary>
		/// Untracks by the accumulator's own metric, so it has the same effect as removeMetric
		/// without removing the AgentMetric itself.
		/// </summary>
		public void removeDataAccumulator(IDataAccumulator accumulator)
		{
			untrackAccumulatorForMetric(accumulator.IDataAccumulator_getMetric());
		}
		
		
		/// <summary>
		/// Resolves the name with the integer constant placeholder as fallback, then delegates to
		/// the metric-based overload that logs instead of throwing on a value mismatch.
		/// </summary>
		private IIntegerConstantDataAccumulator safeGetIntegerConstantDataAccumulator(System.String metricName, int value_Renamed, int metricType)
		{
			try
			{
				AgentMetric metric = safeGetMetricOfType(metricName, metricType, KMetricNameConstants.kPlaceHolderIntegerConstantName);
				return safeGetIntegerConstantDataAccumulator(metric, value_Renamed);
			}
			catch (System.InvalidCastException rtte)
			{
				throw new InternalException(rtte);
			}
		}

		private ILongConstantDataAccumulator safeGetLongConstantDataAccumulator(System.String metricName, long value_Renamed, int metricType)
		{
			try
			{
				AgentMetric metric = safeGetMetricOfType(metricName, metricType, KMetricNameConstants.kPlaceHolderLongConstantName);
				return safeGetLongConstantDataAccumulator(metric, value_Renamed);
			}
			catch (System.InvalidCastException rtte)
			{
				throw new InternalException(rtte);
			}
		}

		private IStringConstantDataAccumulator safeGetStringConstantDataAccumulator(System.String metricName, System.String value_Renamed, int metricType)
		{
			try
			{
				AgentMetric metric = safeGetMetricOfType(metricName, metricType, KMetricNameConstants.kPlaceHolderStringConstantName);
				return safeGetStringConstantDataAccumulator(metric, value_Renamed);
			}
			catch (System.InvalidCastException rtte)
			{
				throw new InternalException(rtte);
			}
		}

		/// <summary>
		/// Deterministic accumulators go through getDeterministicDataAccumulator, which builds them
		/// with createDeterministicDataAccumulator rather than createDataAccumulator.
		/// </summary>
		private IDeterministicIntegerDataAccumulator safeGetDeterministicIntegerDataAccumulator(System.String metricName, int metricType)
		{
			try
			{
				AgentMetric metric = safeGetMetricOfType(metricName, metricType, KMetricNameConstants.kPlaceHolderDeterministicIntegerName);
				return (IDeterministicIntegerDataAccumulator) this.getDeterministicDataAccumulator(metric);
			}
			catch (System.InvalidCastException rtte)
			{
				throw new InternalException(rtte);
			}
		}

		private IIntegerAverageDataAccumulator safeGetIntegerAverageDataAccumulator(System.String metricName, int metricType)
		{
			try
			{
				AgentMetric metric = safeGetMetricOfType(metricName, metricType, KMetricNameConstants.kPlaceHolderIntegerAverageName);
				return (IIntegerAverageDataAccumulator) this.getDataAccumulator(metric);
			}
			catch (System.InvalidCastException rtte)
			{
				throw new InternalException(rtte);
			}
		}

		private IIntegerRateDataAccumulator safeGetIntegerRateDataAccumulator(System.String metricName, int metricType)
		{
			try
			{
				AgentMetric metric = safeGetMetricOfType(metricName, metricType, KMetricNameConstants.kPlaceHolderIntegerRateName);
				return (IIntegerRateDataAccumulator) this.getDataAccumulator(metric);
			}
			catch (System.InvalidCastException rtte)
			{
				throw new InternalException(rtte);
			}
		}

		private IIntegerSaturationDataAccumulator safeGetIntegerSaturationDataAccumulator(System.String metricName, int metricType)
		{
			try
			{
				AgentMetric metric = safeGetMetricOfType(metricName, metricType, KMetricNameConstants.kPlaceHolderIntegerSaturationName);
				return (IIntegerSaturationDataAccumulator) this.getDataAccumulator(metric);
			}
			catch (System.InvalidCastException rtte)
			{
				throw new InternalException(rtte);
			}
		}

		private IIntegerFluctuatingCounterDataAccumulator safeGetIntegerFluctuatingCounterDataAccumulator(System.String metricName, int metricType)
		{
			try
			{
				AgentMetric metric = safeGetMetricOfType(metricName, metricType, KMetricNameConstants.kPlaceHolderIntegerFluctuatingCounterName);
				// The intermediate variable only separates the lookup from the cast; a failed cast
				// still becomes InternalException.
				IDataAccumulator da = this.getDataAccumulator(metric);
				return (IIntegerFluctuatingCounterDataAccumulator) da;
			}
			catch (System.InvalidCastException rtte)
			{
				throw new InternalException(rtte);
			}
		}
		
		private IIntegerFluctuatingCounterDataAccumulator safeGetIntegerAggregatingFluctuatingCounterDataAccumulator(System.String metricName, int metricType)
		{
			try
			{
				AgentMetric metric = safeGetMetricOfType(metricName, metricType, KMetricNameConstants.kPlaceHolderIntegerAggregatingFluctuatingCounterName);
				IDataAccumulator da = this.getDataAccumulator(metric);
				return (IIntegerFluctuatingCounterDataAccumulator) da;
			}
			catch (System.InvalidCastException rtte)
			{
				throw new InternalException(rtte);
			}
		}
		
		private IIntegerMonotonicallyIncreasingCounterDataAccumulator safeGetIntegerMonotonicallyIncreasingCounterDataAccumulator(System.String metricName, int metricType)
		{
			try
			{
				AgentMetric metric = safeGetMetricOfType(metricName, metricType, KMetricNameConstants.kPlaceHolderIntegerMonotonicallyIncreasingCounterName);
				return (IIntegerMonotonicallyIncreasingCounterDataAccumulator) this.getDataAccumulator(metric);
			}
			catch (System.InvalidCastException rtte)
			{
				throw new InternalException(rtte);
			}
		}

		private ILongAverageDataAccumulator safeGetLongAverageDataAccumulator(System.String metricName, int metricType)
		{
			// Defaults requireUniqueName to true; only
			// NON_UNIQUE_NAME_safeGetLongAverageDataAccumulator passes false.
			return safeGetLongAverageDataAccumulator(metricName, metricType, true);
		}

		private ILongAverageDataAccumulator safeGetLongAverageDataAccumulator(System.String metricName, int metricType, bool requireUniqueName)
		{
			try
			{
				AgentMetric metric = safeGetMetricOfType(metricName, metricType, KMetricNameConstants.kPlaceHolderLongAverageName, requireUniqueName);
				return (ILongAverageDataAccumulator) this.getDataAccumulator(metric);
			}
			catch (System.InvalidCastException rtte)
			{
				throw new InternalException(rtte);
			}
		}

		private ILongFluctuatingCounterDataAccumulator safeGetLongFluctuatingCounterDataAccumulator(System.String metricName, int metricType)
		{
			// Defaults requireUniqueName to true for every caller except the NON_UNIQUE_NAME
			// variant.
			return safeGetLongFluctuatingCounterDataAccumulator(metricName, metricType, true);
		}
		
		private ILongFluctuatingCounterDataAccumulator safeGetLongFluctuatingCounterDataAccumulator(System.String metricName, int metricType, bool requireUniqueName)
		{
			try
			{
				AgentMetric metric = safeGetMetricOfType(metricName, metricType, KMetricNameConstants.kPlaceHolderLongFluctuatingCounterName, requireUniqueName);
				return (ILongFluctuatingCounterDataAccumulator) this.getDataAccumulator(metric);
			}
			catch (System.InvalidCastException rtte)
			{
				throw new InternalException(rtte);
			}
		}

		private ILongMonotonicallyIncreasingCounterDataAccumulator safeGetLongMonotonicallyIncreasingCounterDataAccumulator(System.String metricName, int metricType)
		{
			try
			{
				AgentMetric metric = safeGetMetricOfType(metricName, metricType, KMetricNameConstants.kPlaceHolderLongMonotonicallyIncreasingCounterName);
				return (ILongMonotonicallyIncreasingCounterDataAccumulator) this.getDataAccumulator(metric);
			}
			catch (System.InvalidCastException rtte)
			{
				throw new InternalException(rtte);
			}
		}

		private ILongIntervalCounterDataAccumulator safeGetLongIntervalCounterDataAccumulator(System.String metricName, int metricType)
		{
			try
			{
				AgentMetric metric = safeGetMetricOfType(metricName, metricType, KMetricNameConstants.kPlaceHolderLongIntervalCounterName);
				return (ILongIntervalCounterDataAccumulator) this.getDataAccumulator(metric);
			}
			catch (System.InvalidCastException rtte)
			{
				throw new InternalException(rtte);
			}
		}

		private IStringEveryEventDataAccumulator safeGetStringEveryEventDataAccumulator(System.String metricName, int metricType)
		{
			try
			{
				AgentMetric metric = safeGetMetricOfType(metricName, metricType, KMetricNameConstants.kPlaceHolderStringIndividualEventsName);
				return (IStringEveryEventDataAccumulator) this.getDataAccumulator(metric);
			}
			catch (System.InvalidCastException rtte)
			{
				throw new InternalException(rtte);
			}
		}


		/// <summary>
		/// Uses allowDuplicates true with shouldThrow true, so AccumulatorAlreadyExistsException
		/// can never be raised here, while a requested value differing from the stored one throws
		/// ConstantValueCannotChangeException out of this method.
		/// </summary>
		private IIntegerConstantDataAccumulator getIntegerConstantDataAccumulator(System.String metricName, int value_Renamed, int metricType)
		{
			try
			{
				AgentMetric metric = getMetricOfType(metricName, metricType);
				return getIntegerConstantDataAccumulator(metric, value_Renamed, true);
			}
			catch (AccumulatorAlreadyExistsException rtte)
			{
				throw new InternalException(rtte);
			}
			catch (System.InvalidCastException rtte)
			{
				throw new InternalException(rtte);
			}
		}

		private ILongConstantDataAccumulator getLongConstantDataAccumulator(System.String metricName, long value_Renamed, int metricType)
		{
			try
			{
				AgentMetric metric = getMetricOfType(metricName, metricType);
				return getLongConstantDataAccumulator(metric, value_Renamed, true);
			}
			catch (AccumulatorAlreadyExistsException rtte)
			{
				throw new InternalException(rtte);
			}
			catch (System.InvalidCastException rtte)
			{
				throw new InternalException(rtte);
			}
		}

		private IStringConstantDataAccumulator getStringConstantDataAccumulator(System.String metricName, System.String value_Renamed, int metricType)
		{
			try
			{
				AgentMetric metric = getMetricOfType(metricName, metricType);
				return getStringConstantDataAccumulator(metric, value_Renamed, true);
			}
			catch (AccumulatorAlreadyExistsException rtte)
			{
				throw new InternalException(rtte);
			}
			catch (System.InvalidCastException rtte)
			{
				throw new InternalException(rtte);
			}
		}
		
		/// <summary>
		/// allowDuplicates true means an existing deterministic accumulator is returned; a metric
		/// type that is not an integer makes createDeterministicDataAccumulator throw
		/// InternalException.
		/// </summary>
		private IDeterministicIntegerDataAccumulator getDeterministicIntegerDataAccumulator(System.String metricName, int metricType)
		{
			try
			{
				AgentMetric metric = getMetricOfType(metricName, metricType);
				return (IDeterministicIntegerDataAccumulator) this.getDeterministicDataAccumulator(metric, true);
			}
			catch (AccumulatorAlreadyExistsException rtte)
			{
				throw new InternalException(rtte);
			}
			catch (System.InvalidCastException rtte)
			{
				throw new InternalException(rtte);
			}
		}

		private IIntegerAverageDataAccumulator getIntegerAverageDataAccumulator(System.String metricName, int metricType)
		{
			try
			{
				AgentMetric metric = getMetricOfType(metricName, metricType);
				return (IIntegerAverageDataAccumulator) this.getDataAccumulator(metric, true);
			}
			catch (AccumulatorAlreadyExistsException rtte)
			{
				throw new InternalException(rtte);
			}
			catch (System.InvalidCastException rtte)
			{
				throw new InternalException(rtte);
			}
		}

		private IIntegerRateDataAccumulator getIntegerRateDataAccumulator(System.String metricName, int metricType)
		{
			try
			{
				AgentMetric metric = getMetricOfType(metricName, metricType);
				return (IIntegerRateDataAccumulator) this.getDataAccumulator(metric, true);
			}
			catch (AccumulatorAlreadyExistsException rtte)
			{
				throw new InternalException(rtte);
			}
			catch (System.InvalidCastException rtte)
			{
				throw new InternalException(rtte);
			}
		}

		private IIntegerFluctuatingCounterDataAccumulator getIntegerFluctuatingCounterDataAccumulator(System.String metricName, int metricType)
		{
			try
			{
				AgentMetric metric = getMetricOfType(metricName, metricType);
				return (IIntegerFluctuatingCounterDataAccumulator) this.getDataAccumulator(metric, true);
			}
			catch (AccumulatorAlreadyExistsException rtte)
			{
				throw new InternalException(rtte);
			}
			catch (System.InvalidCastException rtte)
			{
				throw new InternalException(rtte);
			}
		}

		private IIntegerMonotonicallyIncreasingCounterDataAccumulator getIntegerMonotonicallyIncreasingCounterDataAccumulator(System.String metricName, int metricType)
		{
			try
			{
				AgentMetric metric = getMetricOfType(metricName, metricType);
				return (IIntegerMonotonicallyIncreasingCounterDataAccumulator) this.getDataAccumulator(metric, true);
			}
			catch (AccumulatorAlreadyExistsException rtte)
			{
				throw new InternalException(rtte);
			}
			catch (System.InvalidCastException rtte)
			{
				throw new InternalException(rtte);
			}
		}

		private ILongAverageDataAccumulator getLongAverageDataAccumulator(System.String metricName, int metricType)
		{
			try
			{
				AgentMetric metric = getMetricOfType(metricName, metricType);
				return (ILongAverageDataAccumulator) this.getDataAccumulator(metric, true);
			}
			catch (AccumulatorAlreadyExistsException rtte)
			{
				throw new InternalException(rtte);
			}
			catch (System.InvalidCastException rtte)
			{
				throw new InternalException(rtte);
			}
		}

		private ILongFluctuatingCounterDataAccumulator getLongFluctuatingCounterDataAccumulator(System.String metricName, int metricType)
		{
			try
			{
				AgentMetric metric = getMetricOfType(metricName, metricType);
				return (ILongFluctuatingCounterDataAccumulator) this.getDataAccumulator(metric, true);
			}
			catch (AccumulatorAlreadyExistsException rtte)
			{
				throw new InternalException(rtte);
			}
			catch (System.InvalidCastException rtte)
			{
				throw new InternalException(rtte);
			}
		}

		private ILongMonotonicallyIncreasingCounterDataAccumulator getLongMonotonicallyIncreasingCounterDataAccumulator(System.String metricName, int metricType)
		{
			try
			{
				AgentMetric metric = getMetricOfType(metricName, metricType);
				return (ILongMonotonicallyIncreasingCounterDataAccumulator) this.getDataAccumulator(metric, true);
			}
			catch (AccumulatorAlreadyExistsException rtte)
			{
				throw new InternalException(rtte);
			}
			catch (System.InvalidCastException rtte)
			{
				throw new InternalException(rtte);
			}
		}

		private ILongIntervalCounterDataAccumulator getLongIntervalCounterDataAccumulator(System.String metricName, int metricType)
		{
			try
			{
				AgentMetric metric = getMetricOfType(metricName, metricType);
				return (ILongIntervalCounterDataAccumulator) this.getDataAccumulator(metric, true);
			}
			catch (AccumulatorAlreadyExistsException rtte)
			{
				throw new InternalException(rtte);
			}
			catch (System.InvalidCastException rtte)
			{
				throw new InternalException(rtte);
			}
		}

		private IStringEveryEventDataAccumulator getStringEveryEventDataAccumulator(System.String metricName, int metricType)
		{
			try
			{
				AgentMetric metric = getMetricOfType(metricName, metricType);
				return (IStringEveryEventDataAccumulator) this.getDataAccumulator(metric, true);
			}
			catch (AccumulatorAlreadyExistsException rtte)
			{
				throw new InternalException(rtte);
			}
			catch (System.InvalidCastException rtte)
			{
				throw new InternalException(rtte);
			}
		}

		/// <summary>
		/// With allowDuplicates false an existing accumulator makes the helper throw
		/// AccumulatorAlreadyExistsException before any value comparison; that exception reaches
		/// the caller while a value clash is wrapped in InternalException.
		/// </summary>
		private IIntegerConstantDataAccumulator createIntegerConstantDataAccumulator(System.String metricName, int value_Renamed, int metricType)
		{
			try
			{
				AgentMetric metric = getMetricOfType(metricName, metricType);
				return this.getIntegerConstantDataAccumulator(metric, value_Renamed, false);
			}
			catch (ConstantValueCannotChangeException rtte)
			{
				throw new InternalException(rtte);
			}
			catch (System.InvalidCastException rtte)
			{
				throw new InternalException(rtte);
			}
		}

		private ILongConstantDataAccumulator createLongConstantDataAccumulator(System.String metricName, long value_Renamed, int metricType)
		{
			try
			{
				AgentMetric metric = getMetricOfType(metricName, metricType);
				return this.getLongConstantDataAccumulator(metric, value_Renamed, false);
			}
			catch (ConstantValueCannotChangeException rtte)
			{
				throw new InternalException(rtte);
			}
			catch (System.InvalidCastException rtte)
			{
				throw new InternalException(rtte);
			}
		}

		private IStringConstantDataAccumulator createStringConstantDataAccumulator(System.String metricName, System.String value_Renamed, int metricType)
		{
			try
			{
				AgentMetric metric = getMetricOfType(metricName, metricType);
				return this.getStringConstantDataAccumulator(metric, value_Renamed, false);
			}
			catch (ConstantValueCannotChangeException rtte)
			{
				throw new InternalException(rtte);
			}
			catch (System.InvalidCastException rtte)
			{
				throw new InternalException(rtte);
			}
		}

		/// <summary>
		/// allowDuplicates false here only takes effect in the recheck under the lock; an
		/// accumulator found by the first unlocked lookup is returned as is.
		/// </summary>
		private IDeterministicIntegerDataAccumulator createDeterministicIntegerDataAccumulator(System.String metricName, int metricType)
		{
			try
			{
				AgentMetric metric = getMetricOfType(metricName, metricType);
				return (IDeterministicIntegerDataAccumulator) this.getDeterministicDataAccumulator(metric, false);
			}
			catch (System.InvalidCastException rtte)
			{
				throw new InternalException(rtte);
			}
		}

		private IIntegerAverageDataAccumulator createIntegerAverageDataAccumulator(System.String metricName, int metricType)
		{
			try
			{
				AgentMetric metric = getMetricOfType(metricName, metricType);
				return (IIntegerAverageDataAccumulator) this.getDataAccumulator(metric, false);
			}
			catch (System.InvalidCastException rtte)
			{
				throw new InternalException(rtte);
			}
		}

		private IIntegerRateDataAccumulator createIntegerRateDataAccumulator(System.String metricName, int metricType)
		{
			try
			{
				AgentMetric metric = getMetricOfType(metricName, metricType);
				return (IIntegerRateDataAccumulator) this.getDataAccumulator(metric, false);
			}
			catch (System.InvalidCastException rtte)
			{
				throw new InternalException(rtte);
			}
		}

		private IIntegerFluctuatingCounterDataAccumulator createIntegerFluctuatingCounterDataAccumulator(System.String metricName, int metricType)
		{
			try
			{
				AgentMetric metric = getMetricOfType(metricName, metricType);
				return (IIntegerFluctuatingCounterDataAccumulator) this.getDataAccumulator(metric, false);
			}
			catch (System.InvalidCastException rtte)
			{
				throw new InternalException(rtte);
			}
		}

		private IIntegerMonotonicallyIncreasingCounterDataAccumulator createIntegerMonotonicallyIncreasingCounterDataAccumulator(System.String metricName, int metricType)
		{
			try
			{
				AgentMetric metric = getMetricOfType(metricName, metricType);
				return (IIntegerMonotonicallyIncreasingCounterDataAccumulator) this.getDataAccumulator(metric, false);
			}
			catch (System.InvalidCastException rtte)
			{
				throw new InternalException(rtte);
			}
		}

		private ILongAverageDataAccumulator createLongAverageDataAccumulator(System.String metricName, int metricType)
		{
			try
			{
				AgentMetric metric = getMetricOfType(metricName, metricType);
				return (ILongAverageDataAccumulator) this.getDataAccumulator(metric, false);
			}
			catch (System.InvalidCastException rtte)
			{
				throw new InternalException(rtte);
			}
		}

		private ILongFluctuatingCounterDataAccumulator createLongFluctuatingCounterDataAccumulator(System.String metricName, int metricType)
		{
			try
			{
				AgentMetric metric = getMetricOfType(metricName, metricType);
				return (ILongFluctuatingCounterDataAccumulator) this.getDataAccumulator(metric, false);
			}
			catch (System.InvalidCastException rtte)
			{
				throw new InternalException(rtte);
			}
		}

		private ILongMonotonicallyIncreasingCounterDataAccumulator createLongMonotonicallyIncreasingCounterDataAccumulator(System.String metricName, int metricType)
		{
			try
			{
				AgentMetric metric = getMetricOfType(metricName, metricType);
				return (ILongMonotonicallyIncreasingCounterDataAccumulator) this.getDataAccumulator(metric, false);
			}
			catch (System.InvalidCastException rtte)
			{
				throw new InternalException(rtte);
			}
		}

		private ILongIntervalCounterDataAccumulator createLongIntervalCounterDataAccumulator(System.String metricName, int metricType)
		{
			try
			{
				AgentMetric metric = getMetricOfType(metricName, metricType);
				return (ILongIntervalCounterDataAccumulator) this.getDataAccumulator(metric, false);
			}
			catch (System.InvalidCastException rtte)
			{
				throw new InternalException(rtte);
			}
		}

		private IStringEveryEventDataAccumulator createStringEveryEventDataAccumulator(System.String metricName, int metricType)
		{
			try
			{
				AgentMetric metric = getMetricOfType(metricName, metricType);
				return (IStringEveryEventDataAccumulator) this.getDataAccumulator(metric, false);
			}
			catch (System.InvalidCastException rtte)
			{
				throw new InternalException(rtte);
			}
		}
		
		
		/// <summary>
		/// Flags are allowDuplicates true, shouldLog true, shouldThrow false: an existing
		/// accumulator is reused and a differing value is only logged, so neither caught exception
		/// is raised on this path.
		/// </summary>
		private IIntegerConstantDataAccumulator safeGetIntegerConstantDataAccumulator(AgentMetric metric, int value_Renamed)
		{
			try
			{
				return getIntegerConstantDataAccumulator(metric, value_Renamed, true, true, false);
			}
			catch (AccumulatorAlreadyExistsException rtte)
			{
				throw new InternalException(rtte);
			}
			catch (ConstantValueCannotChangeException rtte)
			{
				throw new InternalException(rtte);
			}
		}
		
		
		/// <summary>
		/// Default flags log nothing and throw on a duplicate (when allowDuplicates is false) or on
		/// a differing value.
		/// </summary>
		private IIntegerConstantDataAccumulator getIntegerConstantDataAccumulator(AgentMetric metric, int value_Renamed, bool allowDuplicates)
		{
			return getIntegerConstantDataAccumulator(metric, value_Renamed, allowDuplicates, false, true);
		}
		
		/// <summary>
		/// Shared core for integer constants. Example: a first call with 5 creates and tracks an
		/// accumulator holding 5; a later safe call with 7 finds it, logs existing 5 against
		/// requested 7 and returns it; the same call on the get path throws
		/// ConstantValueCannotChangeException instead.
		/// </summary>
		private IIntegerConstantDataAccumulator getIntegerConstantDataAccumulator(AgentMetric metric, int value_Renamed, bool allowDuplicates, bool shouldLog, bool shouldThrow)
		{
			// The null metric gets the shared static null accumulator, without caching, tracking
			// or value checks.
			if (metric == AgentMetric.kNullAgentMetric)
			{
				return (IIntegerConstantDataAccumulator) kNullDataAccumulator;
			}
			// Unlocked first lookup; the common case where the accumulator already exists never
			// takes the lock.
			IIntegerConstantDataAccumulator retv = (IIntegerConstantDataAccumulator) lookupAccumulator(metric);
			if (retv == null)
			{
				bool newlyCreated = false;
				lock (this)
				{
					// Recheck under lock(this) so two threads racing on the same metric cannot
					// both construct and track an accumulator.
					retv = (IIntegerConstantDataAccumulator) lookupAccumulator(metric);
					if (retv == null)
					{
						// The constant value is fixed at construction; later calls can only
						// compare against it, never change it.
						retv = new IntegerConstantDataAccumulator(metric, value_Renamed);
						newlyCreated = true;
					}
					else if (shouldThrow && !allowDuplicates)
					{
						throwAccumulatorAlreadyExistsExceptionForMetric(metric);
					}
					if (newlyCreated)
					{
						// Tracking happens inside the lock, so a second thread's recheck already
						// sees the new cache entry.
						trackAccumulatorForMetric(metric, retv);
					}
				}
			}
			else if (shouldThrow && !allowDuplicates)
			{
				// Duplicate found by the unlocked lookup; thrown only for callers that both forbid
				// duplicates and allow throwing.
				throwAccumulatorAlreadyExistsExceptionForMetric(metric);
			}
			
			// For a freshly created accumulator this compares against the value just passed to its
			// constructor.
			int currentValue = retv.IIntegerConstantDataAccumulator_getIntegerValue();
			if (currentValue != value_Renamed)
			{
				// Logging and throwing are independent; a caller may ask for either, both or
				// neither.
				if (shouldLog)
				{
					logConstantValueChangeAttempt(metric.getAttributeName(), System.Convert.ToString(currentValue), System.Convert.ToString(value_Renamed));
				}
				if (shouldThrow)
				{
					throwConstantValueCannotChangeExceptionForMetric(metric, System.Convert.ToString(currentValue), System.Convert.ToString(value_Renamed));
				}
			}
			
			return retv;
		}
		
		private ILongConstantDataAccumulator safeGetLongConstantDataAccumulator(AgentMetric metric, long value_Renamed)
		{
			try
			{
				return getLongConstantDataAccumulator(metric, value_Renamed, true, true, false);
			}
			catch (AccumulatorAlreadyExistsException rtte)
			{
				throw new InternalException(rtte);
			}
			catch (ConstantValueCannotChangeException rtte)
			{
				throw new InternalException(rtte);
			}
		}
		
		
		private ILongConstantDataAccumulator getLongConstantDataAccumulator(AgentMetric metric, long value_Renamed, bool allowDuplicates)
		{
			return getLongConstantDataAccumulator(metric, value_Renamed, allowDuplicates, false, true);
		}
		
		/// <summary>
		/// Same sequence as the integer constant method, with long values compared by != and
		/// converted to strings only for messages.
		/// </summary>
		private ILongConstantDataAccumulator getLongConstantDataAccumulator(AgentMetric metric, long value_Renamed, bool allowDuplicates, bool shouldLog, bool shouldThrow)
		{
			if (metric == AgentMetric.kNullAgentMetric)
			{
				return (ILongConstantDataAccumulator) kNullDataAccumulator;
			}
			ILongConstantDataAccumulator retv = (ILongConstantDataAccumulator) lookupAccumulator(metric);
			
			if (retv == null)
			{
				bool newlyCreated = false;
				lock (this)
				{
					retv = (ILongConstantDataAccumulator) lookupAccumulator(metric);
					if (retv == null)
					{
						retv = new LongConstantDataAccumulator(metric, value_Renamed);
						newlyCreated = true;
					}
					else if (shouldThrow && !allowDuplicates)
					{
						throwAccumulatorAlreadyExistsExceptionForMetric(metric);
					}
					if (newlyCreated)
					{
						trackAccumulatorForMetric(metric, retv);
					}
				}
			}
			else if (shouldThrow && !allowDuplicates)
			{
				throwAccumulatorAlreadyExistsExceptionForMetric(metric);
			}
			
			long currentValue = retv.ILongConstantDataAccumulator_getLongValue();
			if (currentValue != value_Renamed)
			{
				if (shouldLog)
				{
					logConstantValueChangeAttempt(metric.getAttributeName(), System.Convert.ToString(currentValue), System.Convert.ToString(value_Renamed));
				}
				if (shouldThrow)
				{
					throwConstantValueCannotChangeExceptionForMetric(metric, System.Convert.ToString(currentValue), System.Convert.ToString(value_Renamed));
				}
			}
			
			return retv;
		}
		
		private IStringConstantDataAccumulator safeGetStringConstantDataAccumulator(AgentMetric metric, System.String value_Renamed)
		{
			try
			{
				return getStringConstantDataAccumulator(metric, value_Renamed, true, true, false);
			}
			catch (AccumulatorAlreadyExistsException rtte)
			{
				throw new InternalException(rtte);
			}
			catch (ConstantValueCannotChangeException rtte)
			{
				throw new InternalException(rtte);
			}
		}
		
		private IStringConstantDataAccumulator getStringConstantDataAccumulator(AgentMetric metric, System.String value_Renamed, bool allowDuplicates)
		{
			return getStringConstantDataAccumulator(metric, value_Renamed, allowDuplicates, false, true);
		}
		
		/// <summary>
		/// Same sequence as the integer version; strings are compared with
		/// StringUtils.nullHandlingEquals instead of !=, and the raw strings, including null, go to
		/// the message.
		/// </summary>
		private IStringConstantDataAccumulator getStringConstantDataAccumulator(AgentMetric metric, System.String value_Renamed, bool allowDuplicates, bool shouldLog, bool shouldThrow)
		{
			if (metric == AgentMetric.kNullAgentMetric)
			{
				return (IStringConstantDataAccumulator) kNullDataAccumulator;
			}
			IStringConstantDataAccumulator retv = (IStringConstantDataAccumulator) lookupAccumulator(metric);
			if (retv == null)
			{
				bool newlyCreated = false;
				lock (this)
				{
					retv = (IStringConstantDataAccumulator) lookupAccumulator(metric);
					if (retv == null)
					{
						retv = new StringConstantDataAccumulator(metric, value_Renamed);
						newlyCreated = true;
					}
					else if (shouldThrow && !allowDuplicates)
					{
						throwAccumulatorAlreadyExistsExceptionForMetric(metric);
					}
					if (newlyCreated)
					{
						trackAccumulatorForMetric(metric, retv);
					}
				}
			}
			else if (shouldThrow && !allowDuplicates)
			{
				throwAccumulatorAlreadyExistsExceptionForMetric(metric);
			}
			
			System.String currentValue = retv.IStringConstantDataAccumulator_getStringValue();
			if (!StringUtils.nullHandlingEquals(currentValue, value_Renamed))
			{
				if (shouldLog)
				{
					logConstantValueChangeAttempt(metric.getAttributeName(), currentValue, value_Renamed);
				}
				if (shouldThrow)
				{
					throwConstantValueCannotChangeExceptionForMetric(metric, currentValue, value_Renamed);
				}
			}
			
			return retv;
		}
		
		/// <summary>
		/// Wraps the duplicate-allowing call; with allowDuplicates true the already-exists
		/// exception cannot occur, so the catch only converts types.
		/// </summary>
		private IDeterministicDataAccumulator getDeterministicDataAccumulator(AgentMetric metric)
		{
			try
			{
				return getDeterministicDataAccumulator(metric, true);
			}
			catch (AccumulatorAlreadyExistsException rtte)
			{
				throw new InternalException(rtte);
			}
		}
		
		/// <summary>
		/// The null metric skips the unlocked lookup and is always resolved under the lock; because
		/// its accumulator is never put in the cache, each such request takes the lock again.
		/// </summary>
		private IDeterministicDataAccumulator getDeterministicDataAccumulator(AgentMetric metric, bool allowDuplicates)
		{
			IDataAccumulator retv = null;
			if (metric != AgentMetric.kNullAgentMetric)
			{
				retv = lookupAccumulator(metric);
			}
			if (retv == null)
			{
				bool newlyCreated = false;
				lock (this)
				{
					// For a real metric this is the recheck that keeps two racing threads from
					// creating two accumulators.
					retv = lookupAccumulator(metric);
					if (retv == null)
					{
						if (metric != AgentMetric.kNullAgentMetric)
						{
							retv = createDeterministicDataAccumulator(metric);
							newlyCreated = true;
						}
						else
						{
							/*
							*  null accumulators are shared singletons per factory;
							*  sharing a single instance isn't harmful in any way, as this
							*  accumulator has no state in itself.
							*/
							if (this.fNullDeterministicDataAccumulator == null)
							{
								// Created once per factory and kept in a field rather than the
								// cache, so the tracker never receives it.
								this.fNullDeterministicDataAccumulator = this.getNullDeterministicAccumulator();
							}
							retv = this.fNullDeterministicDataAccumulator;
						}
					}
					else if (!allowDuplicates)
					{
						throwAccumulatorAlreadyExistsExceptionForMetric(metric);
					}
					Assertion.melsabexAssert(false);
					// Only accumulators built for a real metric are tracked; the null case leaves
					// newlyCreated false.
					if (newlyCreated)
					{
						trackAccumulatorForMetric(metric, retv);
					}
				}
			}
			return (IDeterministicDataAccumulator) retv;
		}
		
		/// <summary>
		/// Allows duplicates, so an existing accumulator is returned; the catch only converts the
		/// exception type for the compiler path.
		/// </summary>
		private IDataAccumulator getDataAccumulator(AgentMetric metric)
		{
			try
			{
				return getDataAccumulator(metric, true);
			}
			catch (AccumulatorAlreadyExistsException rtte)
			{
				throw new InternalException(rtte);
			}
		}
		
		/// <summary>
		/// Core for non-constant accumulators: null metric short-circuit, unlocked lookup, then
		/// create and track under the lock.
		/// </summary>
		private IDataAccumulator getDataAccumulator(AgentMetric metric, bool allowDuplicates)
		{
			if (metric == AgentMetric.kNullAgentMetric)
			{
				return kNullDataAccumulator;
			}
			
			IDataAccumulator retv = lookupAccumulator(metric);
			// With duplicates forbidden, an accumulator seen by the unlocked lookup throws at once
			// without taking the lock.
			if (retv != null && !allowDuplicates)
			{
				throwAccumulatorAlreadyExistsExceptionForMetric(metric);
			}
			
			if (retv == null)
			{
				bool newlyCreated = false;
				lock (this)
				{
					retv = lookupAccumulator(metric);
					if (retv == null)
					{
						// createDataAccumulator picks the class from the metric's type and throws
						// InternalException for constant or unsupported types.
						retv = createDataAccumulator(metric);
						newlyCreated = true;
					}
					else if (!allowDuplicates)
					{
						throwAccumulatorAlreadyExistsExceptionForMetric(metric);
					}
					Assertion.melsabexAssert(false);
					if (newlyCreated)
					{
						// Tracked inside the lock so the cache entry exists before another thread
						// can recheck.
						trackAccumulatorForMetric(metric, retv);
					}
				}
			}
			return retv;
		}
		
		
		/// <summary> This method will create a specific IDataAccumulator implementation based
		/// using the AgentMetric type. This method is only meant to be called by
		/// whichever class is responsible for canonicalization of IDataAccumulators
		/// with a specific AgentMetric
		/// </summary>
		/// <returns> a specific IDataAccumulator implementation matching an  AgentMetric type
		/// </returns>
		private static IDataAccumulator createDataAccumulator(AgentMetric metric)
		{
			IDataAccumulator retv = null;
			
			// TypeInquisitor answers the type questions below from the metric's attribute type.
			TypeInquisitor ti = new TypeInquisitor(metric.getAttributeType());
			
			// Constant types are rejected before any other check, so a constant that is also
			// integer or long never reaches the branches below.
			if (ti.isConstant())
			{
				// this is an assumption;  for now, constant metrics should 
				// never cause this method to be called, as they are created directly,
				// via the accumulator class normally used for them.
				throw new InternalException("unsupported constant types in createDataAccumulator");
			}
			
			// Strings are tested before integer and long, and every string type gets the
			// every-event accumulator.
			if (ti.isString())
			{
				retv = new StringEveryEventDataAccumulator(metric);
			}
			else if (ti.isInteger())
			{
				// Order matters: a type that is both a counter and a duration would be taken by
				// the first matching branch. Example: an integer percentage type fails the counter
				// tests and lands on IntegerAverageDataAccumulator.
				if (ti.isMonotonicallyIncreasingCounter() || ti.isTimestamp())
				{
					retv = new IntegerMonotonicallyIncreasingCounterDataAccumulator(metric);
				}
				else if (ti.isFluctuatingCounter())
				{
					retv = new IntegerFluctuatingCounterDataAccumulator(metric);
				}
				else if (ti.isDuration() || ti.isPercentage())
				{
					retv = new IntegerAverageDataAccumulator(metric);
				}
				else if (ti.isRate())
				{
					retv = new IntegerRateDataAccumulator(metric);
				}
				else if (ti.isSaturation())
				{
					retv = new IntegerSaturationDataAccumulator(metric);
				}
				else
				{
					throw new InternalException("unsupported integer type in createDataAccumulator");
				}
			}
			else if (ti.isLong())
			{
				// Long types have no rate or saturation branch; an interval counter is served here
				// instead, and any other long kind throws.
				if (ti.isMonotonicallyIncreasingCounter() || ti.isTimestamp())
				{
					retv = new LongMonotonicallyIncreasingCounterDataAccumulator(metric);
				}
				else if (ti.isFluctuatingCounter())
				{
					retv = new LongFluctuatingCounterDataAccumulator(metric);
				}
				else if (ti.isDuration() || ti.isPercentage())
				{
					retv = new LongAverageDataAccumulator(metric);
				}
				else if (ti.isIntervalCounter())
				{
					retv = new LongIntervalCounterDataAccumulator(metric);
				}
				else
				{
					throw new InternalException("unsupported long type in createDataAccumulator");
				}
			}
			else
			{
				throw new InternalException("unsupported type in createDataAccumulator");
			}
			return retv;
		}


		/// <summary> This method will create a specific IDeterministicDataAccumulator implementation based
		/// using the AgentMetric type. This method is only meant to be called by
		/// whichever class is responsible for canonicalization of IDataAccumulators
		/// with a specific AgentMetric
		/// </summary>
		/// <returns> a specific IDeterministicDataAccumulator implementation matching an  AgentMetric type
		/// </returns>
		private static IDeterministicDataAccumulator createDeterministicDataAccumulator(AgentMetric metric)
		{
			IDeterministicDataAccumulator retv = null;
			
			// Deterministic accumulators exist only for integer types; constants are rejected
			// first, and long or string types fall to the final throw.
			TypeInquisitor ti = new TypeInquisitor(metric.getAttributeType());
			
			if (ti.isConstant())
			{
				// this is an assumption;  for now, constant metrics should 
				// never cause this method to be called, as they are created directly,
				// via the accumulator class normally used for them.
				throw new InternalException("unsupported constant types in createDeterministicDataAccumulator");
			}
			if (ti.isInteger())
			{
				retv = new DeterministicIntegerDataAccumulator(metric);
			}
			else
			{
				throw new InternalException("unsupported type in createDeterministicDataAccumulator");
			}
			return retv;
		}
		
		
		/// <summary>
		/// Attempts to get a metric of the specified type, and to fall back
		/// on a metric of a known good type, if valid, or to fall back on
		/// a placeholder name if the given name was not valid.
		/// 
		/// This method always returns something.
		/// </summary>
		public AgentMetric safeGetMetricOfType(string metricName, int metricType, string safeFallbackName)
		{
			// Public entry that always asks for a unique name.
			return safeGetMetricOfType(metricName, metricType, safeFallbackName, true);
		}
		
		private AgentMetric safeGetMetricOfType(string metricName, int metricType, string safeFallbackName, bool requireUniqueName)
		{
			string name = metricName;
			// Each pass either returns a metric or changes the name; exceptions other than the two
			// caught below leave the loop immediately.
			for (int tries = 1; tries <= kSafeMetricNameArbitraryCeiling; tries++)
			{
				try
				{
					return getMetricOfType(name, metricType, requireUniqueName);
				}
				catch (BadlyFormedNameException bfne)
				{
					// After a malformed name the base name becomes the fallback placeholder, so
					// later suffixes are built on the placeholder instead of the bad name.
					logBadName(bfne, name);
					metricName = safeFallbackName;
					name = metricName;
				}
				catch (ConflictingTypesException cte)
				{
					logTypeConflict(cte, name);
					// The suffix is built from the base name, not the previous attempt. Example:
					// base "Foo" clashing twice tries "Foo (conflicting type 1 )" and then "Foo
					// (conflicting type 2 )", never a doubly suffixed name.
					name = metricName + " (conflicting type " + System.Convert.ToString(tries) + " )";
				}
			}
			// Reached only after 100 attempts all hit a bad name or a type clash.
			throw new InternalException("Unable to find a unique metric name");
		}
		
		private AgentMetric getMetricOfType(string metricName, int metricType)
		{
			// The two-argument form always uses the unique-name lookup; it is what the get and
			// create families call.
			return AgentMetric.getUniqueNameAgentMetric(metricName, metricType);
		}
		
		private AgentMetric getMetricOfType(string metricName, int metricType, bool requireUniqueName)
		{
			// Selects between the unique-name and plain lookups; only the NON_UNIQUE_NAME paths
			// reach the plain one.
			if (requireUniqueName)
			{
				return AgentMetric.getUniqueNameAgentMetric(metricName, metricType);
			}
			return AgentMetric.getAgentMetric(metricName, metricType);
		}
		
		/// <summary>
		/// Sends the localized error to the feedback channel and the exception only at verbose
		/// level; any failure while logging is swallowed so logging cannot abort the fallback loop.
		/// </summary>
		private void logBadName(BadlyFormedNameException bfne, System.String metricName)
		{
			try
			{
				System.String message = getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Accumulator_Factory_Bad_Metric_Name_Error_Message", metricName);
				IModuleFeedbackChannel channel = getFeedbackChannel();
				channel.error(message);
				channel.verbose(bfne);
			}
			catch (System.Exception)
			{ //silently absorbed, no way out
				
			}
		}
		
		/// <summary>
		/// Same pattern as logBadName for a type clash; the name logged is the one that clashed,
		/// possibly already suffixed.
		/// </summary>
		private void logTypeConflict(ConflictingTypesException cte, System.String metricName)
		{
			try
			{
				System.String message = getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Accumulator_Factory_Conflicting_Types_For_Metric_Error_Message", metricName);
				IModuleFeedbackChannel channel = getFeedbackChannel();
				channel.error(message);
				channel.verbose(cte);
			}
			catch (System.Exception)
			{ //silently absorbed, no way out
				
			}
		}
		
		/// <summary>
		/// Logs the constant name with the existing and requested values already rendered as
		/// strings; failures while logging are swallowed.
		/// </summary>
		private void logConstantValueChangeAttempt(System.String metricName, System.String existingValue, System.String requestedValue)
		{
			try
			{
				System.String message = getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Accumulator_Factory_Constant_Value_Change_Error_Message", metricName, existingValue, requestedValue);
				IModuleFeedbackChannel channel = getFeedbackChannel();
				channel.error(message);
			}
			catch (System.Exception)
			{ //silently absorbed, no way out
				
			}
		}
		
		private void throwAccumulatorAlreadyExistsExceptionForMetric(AgentMetric metric)
		{
			// The localized message and the plain text message both carry the metric's attribute
			// name.
			ILocalizableMessage message = new FormattedLocalizableMessage("Agent_Accumulator_Already_Exists_Message", metric.getAttributeName());
			throw new AccumulatorAlreadyExistsException("Accumulator already exists for " + metric.getAttributeName(), message);
		}
		
		private void throwConstantValueCannotChangeExceptionForMetric(AgentMetric metric, System.String existingValue, System.String value_Renamed)
		{
			// Carries both values so the caller can see the stored constant and the rejected
			// request.
			ILocalizableMessage message = new FormattedLocalizableMessage("Agent_Metric_Constant_Value_Cannot_Change_Message", metric.getAttributeName(), existingValue, value_Renamed);
			throw new ConstantValueCannotChangeException("Attempted to change constant value for " + metric.getAttributeName() + ": Existing=" + existingValue + " Requested=" + value_Renamed, message);
		}
		
		
		private IDataAccumulator lookupAccumulator(AgentMetric metric)
		{
			// All lookups go through the two-level cache, which returns null for entries marked
			// removed, causing the callers to create a replacement.
			return (IDataAccumulator) this.fCache.get_Renamed(metric);
		}
		
		/// <summary> Tracks a IDataAccumulator for a AgentMetric
		/// 
		/// </summary>
		/// <param name="metric">AgentMetric to track
		/// </param>
		/// <param name="accumulator">IDataAccumulator to track
		/// </param>
		public void trackAccumulatorForMetric(AgentMetric metric, IDataAccumulator accumulator)
		{
			// The tracker is told only when the global map had no prior entry, so putting a second
			// accumulator for the same metric replaces the cache entry without telling the tracker
			// about either.
			System.Object oldAccumulator = this.fCache.put(metric, accumulator);
			if (oldAccumulator == null)
			{
				getDataAccumulatorTracker().IDataAccumulatorTracker_trackAccumulator(accumulator);
			}
		}
		
		private void untrackAccumulatorForMetric(AgentMetric metric)
		{
			IDataAccumulator da;
			lock ( this )
			{
				// Only the cache removal is under the lock; tracker and removal flag are updated
				// after it is released.
				da = (IDataAccumulator) this.fCache.remove(metric);
			}
			Assertion.melsabexAssert(false);
			if (da != null)
			{
				// Untracking and setRemoval happen only if the cache held an accumulator;
				// setRemoval is what makes other threads' cached copies read as removed.
				getDataAccumulatorTracker().IDataAccumulatorTracker_untrackAccumulator(da);
				da.setRemoval();
			}
		}
		
		private void untrackAccumulatorForMetricCache(AgentMetric metric)
		{
			// Cache only, without the lock; see removeMetricCache for what is skipped compared
			// with untrackAccumulatorForMetric.
			this.fCache.remove(metric);
		}
		
		/// <summary> Updates the shared removal key for all DataAccumulator instances.
		/// 
		/// </summary>
		public void updateRemovalMetricKey()
		{
			// Instance method that changes the static key, so a call on any factory is seen by
			// getRemovalMetricKey for every factory.
			fRemovalMetricKey++;
		}
		
		public static int getRemovalMetricKey()
		{
			// Static read of the key shared by all factories.
			return fRemovalMetricKey;
		}
		
		private IDataAccumulator getNullAccumulator()
		{
			// Builds a fresh instance, unlike the static kNullDataAccumulator the lookup paths
			// return.
			return new NullAccumulatorImpl();
		}
		
		private IDeterministicDataAccumulator getNullDeterministicAccumulator()
		{
			// Passes this factory in; the null deterministic accumulator stores it but none of its
			// members shown here use it.
			return new NullDeterministicAccumulatorImpl(this);
		}
		
		
		/// <summary>
		/// Do-nothing accumulator returned for kNullAgentMetric; implementing every accumulator
		/// interface lets any typed cast in the factory succeed, so callers can record data without
		/// checking for the null metric.
		/// </summary>
		public class NullAccumulatorImpl : IConstantDataAccumulator, IDataAccumulator, IIntegerAggregatingDataAccumulator, IIntegerAverageDataAccumulator, IIntegerConstantDataAccumulator, IIntegerCounterDataAccumulator, IIntegerFluctuatingCounterDataAccumulator, IIntegerMonotonicallyIncreasingCounterDataAccumulator, IIntegerRateDataAccumulator, IIntegerSaturationDataAccumulator, ILongAggregatingDataAccumulator, ILongAverageDataAccumulator, ILongConstantDataAccumulator, ILongCounterDataAccumulator, ILongFluctuatingCounterDataAccumulator, ILongIntervalCounterDataAccumulator, ILongMonotonicallyIncreasingCounterDataAccumulator, IStringConstantDataAccumulator, IStringDataAccumulator, IStringEveryEventDataAccumulator
		{
			#region IConstantDataAccumulator Members

			/// <summary>
			/// Constant getters report no value: null for object and string, 0 for numeric.
			/// </summary>
			public object IConstantDataAccumulator_getValue()
			{
				return null;
			}

			#endregion

			#region IDataAccumulator Members

			public com.melsabex.introscope.stat.gatherer.IGatherer IDataAccumulator_getGatherer()
			{
				return null;
			}

			public com.melsabex.introscope.spec.metric.AgentMetric IDataAccumulator_getMetric()
			{
				// Returns null rather than kNullAgentMetric, so passing this accumulator to
				// removeDataAccumulator untracks by a null metric.
				return null;
			}

			public bool IDataAccumulator_hasNewData(int timeslices)
			{
				return false;
			}

			public bool isRemoved()
			{
				// Never reports removed, so the cache never discards it, though it is never cached
				// by the factory paths.
				return false;
			}

			public void setRemoval()
			{
			}

			public bool IDataAccumulator_isConstant()
			{
				return false;
			}

			public bool IDataAccumulator_isShutOff()
			{
				// Reports itself shut off while the setter below ignores its argument, so it stays
				// shut off.
				return true;
			}

			public void IDataAccumulator_setShutOff(bool isShutOff)
			{
			}

			public void forceMetricToExist(BlameStackSnapshot snapshot)
			{
			}

			#endregion

			#region IIntegerAggregatingDataAccumulator Members

			/// <summary>
			/// Every recording method here discards its input; getters return 0 whatever was
			/// recorded.
			/// </summary>
			public void IIntegerAggregatingDataAccumulator_recordDataPoint(int dataPoint)
			{
			}

			public void IIntegerAggregatingDataAccumulator_recordDataPoint(int dataPoint, BlameStackSnapshot blameStack)
			{
			}

			#endregion

			#region IIntegerConstantDataAccumulator Members

			public int IIntegerConstantDataAccumulator_getIntegerValue()
			{
				return 0;
			}

			#endregion

			#region IIntegerCounterDataAccumulator Members

			public void IIntegerCounterDataAccumulator_setValue(int value)
			{
			}

			public void IIntegerCounterDataAccumulator_setValue(int value, BlameStackSnapshot blameStack)
			{
			}

			#endregion

			#region IIntegerFluctuatingCounterDataAccumulator Members

			public void IIntegerFluctuatingCounterDataAccumulator_add(int delta)
			{
			}

			public void IIntegerFluctuatingCounterDataAccumulator_add(int delta, BlameStackSnapshot blameStack)
			{
			}

			public void IIntegerFluctuatingCounterDataAccumulator_decrement()
			{
			}

			public void IIntegerFluctuatingCounterDataAccumulator_decrement(BlameStackSnapshot blameStack)
			{
			}

			/// <summary>
			/// Always 0, whatever add, subtract, increment or decrement was called beforehand.
			/// </summary>
			public int IIntegerFluctuatingCounterDataAccumulator_getIntValue()
			{
				return 0;
			}

			public int IIntegerFluctuatingCounterDataAccumulator_getIntValue(BlameStackSnapshot blameStack)
			{
				return 0;
			}

			public void IIntegerFluctuatingCounterDataAccumulator_increment()
			{
			}

			public void IIntegerFluctuatingCounterDataAccumulator_increment(BlameStackSnapshot blameStack)
			{
			}

			public void IIntegerFluctuatingCounterDataAccumulator_subtract(int delta)
			{
			}

			public void IIntegerFluctuatingCounterDataAccumulator_subtract(int delta, BlameStackSnapshot blameStack)
			{
			}

			#endregion

			#region IIntegerMonotonicallyIncreasingCounterDataAccumulator Members

			public void IIntegerMonotonicallyIncreasingCounterDataAccumulator_add(int delta)
			{
			}

			public void IIntegerMonotonicallyIncreasingCounterDataAccumulator_add(int delta, BlameStackSnapshot blameStack)
			{
			}

			public void IIntegerMonotonicallyIncreasingCounterDataAccumulator_increment()
			{
			}

			public void IIntegerMonotonicallyIncreasingCounterDataAccumulator_increment(BlameStackSnapshot blameStack)
			{
			}

			#endregion

			#region IIntegerRateDataAccumulator Members

			public void IIntegerRateDataAccumulator_addBatchIncidents(int incidentCount)
			{
			}

			public void IIntegerRateDataAccumulator_addBatchIncidents(int incidentCount, BlameStackSnapshot blameStack)
			{
			}

			public void IIntegerRateDataAccumulator_addSingleIncident()
			{
			}

			public void IIntegerRateDataAccumulator_addSingleIncident(BlameStackSnapshot blameStack)
			{
			}

			#endregion

			#region ILongAggregatingDataAccumulator Members

			public void ILongAggregatingDataAccumulator_recordDataPoint(long dataPoint)
			{
			}

			public void ILongAggregatingDataAccumulator_recordDataPoint(long dataPoint, BlameStackSnapshot blameStack)
			{
			}

			#endregion

			#region ILongConstantDataAccumulator Members

			public long ILongConstantDataAccumulator_getLongValue()
			{
				return 0;
			}

			#endregion

			#region ILongCounterDataAccumulator Members

			/// <summary>
			/// Counter getters return 0 regardless of prior setValue calls.
			/// </summary>
			public long ILongCounterDataAccumulator_getLongValue()
			{
				return 0;
			}

			public long ILongCounterDataAccumulator_getLongValue(BlameStackSnapshot blameStack)
			{
				return 0;
			}

			public void ILongCounterDataAccumulator_setValue(long value)
			{
			}

			public void ILongCounterDataAccumulator_setValue(long value, BlameStackSnapshot blameStack)
			{
			}

			#endregion

			#region ILongFluctuatingCounterDataAccumulator Members

			public void ILongFluctuatingCounterDataAccumulator_add(long delta)
			{
			}

			public void ILongFluctuatingCounterDataAccumulator_add(long delta, BlameStackSnapshot blameStack)
			{
			}

			public void ILongFluctuatingCounterDataAccumulator_decrement()
			{
			}

			public void ILongFluctuatingCounterDataAccumulator_decrement(BlameStackSnapshot blameStack)
			{
			}

			public void ILongFluctuatingCounterDataAccumulator_increment()
			{
			}

			public void ILongFluctuatingCounterDataAccumulator_increment(BlameStackSnapshot blameStack)
			{
			}

			public void ILongFluctuatingCounterDataAccumulator_subtract(long delta)
			{
			}

			public void ILongFluctuatingCounterDataAccumulator_subtract(long delta, BlameStackSnapshot blameStack)
			{
			}

			#endregion

			#region ILongIntervalCounterDataAccumulator Members

			public void ILongIntervalCounterDataAccumulator_addBatchIncidents(long incidentCount)
			{
			}

			public void ILongIntervalCounterDataAccumulator_addBatchIncidents(long incidentCount, BlameStackSnapshot blameStack)
			{
			}

			public void ILongIntervalCounterDataAccumulator_addSingleIncident()
			{
			}

			public void ILongIntervalCounterDataAccumulator_addSingleIncident(BlameStackSnapshot blameStack)
			{
			}

			#endregion

			#region ILongMonotonicallyIncreasingCounterDataAccumulator Members

			/// <summary>
			/// The long monotonic counter's add takes an int delta in this interface; the null
			/// version discards it like every other recorder.
			/// </summary>
			public void ILongMonotonicallyIncreasingCounterDataAccumulator_add(int delta)
			{
			}

			public void ILongMonotonicallyIncreasingCounterDataAccumulator_add(int delta, BlameStackSnapshot blameStack)
			{
			}

			public void ILongMonotonicallyIncreasingCounterDataAccumulator_increment()
			{
			}

			public void ILongMonotonicallyIncreasingCounterDataAccumulator_increment(BlameStackSnapshot blameStack)
			{
			}

			#endregion

			#region IStringConstantDataAccumulator Members

			public string IStringConstantDataAccumulator_getStringValue()
			{
				return null;
			}

			#endregion

			#region IStringEveryEventDataAccumulator Members

			/// <summary>
			/// Strings passed here are dropped.
			/// </summary>
			public void IStringEveryEventDataAccumulator_addString(string value)
			{
			}

			#endregion
		}
		
		/// <summary>
		/// Deterministic counterpart of NullAccumulatorImpl, one per factory, handed out for
		/// kNullAgentMetric by getDeterministicDataAccumulator.
		/// </summary>
		public class NullDeterministicAccumulatorImpl : IDataAccumulator, IDeterministicDataAccumulator, IDeterministicIntegerDataAccumulator
		{
			public NullDeterministicAccumulatorImpl(DataAccumulatorFactory enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}
			private void InitBlock(DataAccumulatorFactory enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			/// <summary>
			/// Reference to the creating factory; none of the members shown read it.
			/// </summary>
			private DataAccumulatorFactory enclosingInstance;
			public DataAccumulatorFactory Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			#region IDataAccumulator Members

			public com.melsabex.introscope.stat.gatherer.IGatherer IDataAccumulator_getGatherer()
			{
				return null;
			}

			public com.melsabex.introscope.spec.metric.AgentMetric IDataAccumulator_getMetric()
			{
				return null;
			}

			/// <summary>
			/// Never reports new data, so nothing would be reported for it.
			/// </summary>
			public bool IDataAccumulator_hasNewData(int timeslices)
			{
				return false;
			}

			public bool isRemoved()
			{
				return false;
			}

			public void setRemoval()
			{
			}

			public bool IDataAccumulator_isConstant()
			{
				return false;
			}

			public bool IDataAccumulator_isShutOff()
			{
				// Always shut off; the setter below ignores its argument.
				return true;
			}

			public void IDataAccumulator_setShutOff(bool isShutOff)
			{
			}

			public void forceMetricToExist(BlameStackSnapshot snapshot)
			{
			}

			#endregion

			#region IDeterministicDataAccumulator Members

			public bool IDeterministicDataAccumulator_hasDataRemaining()
			{
				// Never has data remaining, since addValues keeps nothing.
				return false;
			}

			#endregion

			#region IDeterministicIntegerDataAccumulator Members

			/// <summary>
			/// Discards the whole array without reading it.
			/// </summary>
			public void IDeterministicIntegerDataAccumulator_addValues(int[] values)
			{
			}

			#endregion
		}
	}
}
