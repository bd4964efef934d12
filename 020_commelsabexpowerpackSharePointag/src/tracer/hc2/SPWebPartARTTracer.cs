/*
 * Measures the total time spent in a web part across several traced calls on the same object, and
 * reports that total as one timer metric when the object's Render call finishes.
 * ITracer_startTrace checks the formatted component name and flags the invocation as invalid if
 * the name is rejected. ITracer_finishTrace adds each valid call's wall-clock time into a static
 * map shared by all instances and keyed by the invocation object's hash code. Calls other than
 * Render only accumulate; a Render call adds its own time, reports the sum through
 * doFinishBlamePointTrace and removes the entry. A timer started in the static constructor
 * regularly drops entries that have not been updated within the clean duration.
 */
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.agent.trace.hc2;
using BlamePointTracer = com.melsabex.introscope.agent.trace.hc2.BlamePointTracer;
using com.melsabex.introscope.spec.metric;
using com.melsabex.powerpack.SharePoint.agent.extensions.nameformatter.logger;
using com.melsabex.powerpack.SharePoint.agent.extensions.nameformatter.trace;
using com.melsabex.util.properties;
using System;
using System.Collections.Generic;
using System.Timers;
namespace com.melsabex.powerpack.SharePoint.agent.extensions.tracer.hc2
{
	public class SPWebPartARTTracer : ASingleInstanceTracerFactory
	{
		public SPWebPartARTTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, global::System.Object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
		{
			renamedResponseTimeAttrSuffix = null;
			// Computed once here and returned unchanged by ITracerFactory_getReentrancyLevel.
			fReentrancyLevel = calculateReentrancyLevel(ReentrancyLevel.kNone);
			responseTimeAttrSuffix = ":" + Kconstants_Feilds.kResponseTimeAttr;
			// The metric suffix is chosen once here: the default response-time attribute, or the
			// value of the responsetimemetric parameter when it is set. For example, a parameter
			// value of Avg gives metric names ending in :Avg.
			string responseTimeMetric = getParameter("responsetimemetric");
			if (responseTimeMetric != null)
			{
				renamedResponseTimeAttrSuffix = ":" + responseTimeMetric;
			}
			structure = MelsabexTransactionStructure.getInstance();
		}
		protected internal virtual string getComponentName(InvocationData data)
		{
			// Interned so that equal component names share one string instance.
			return string.Intern(formatParameterizedName(data));
		}
		public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
			try
			{
				// ITracer_startTrace stores this flag at the start of every invocation, so an
				// invocation whose name was rejected stops here with nothing accumulated or
				// reported.
				bool tracerInvalid = (bool)data.get_Renamed(Kconstants_Feilds.kTracerInvalidFlag);
				if (tracerInvalid)
				{
					if (SPLogger.Logger.isDebugEnabled())
					{
						SPLogger.Logger.debug(SPLogger.Module, "SPWebPartARTTracer: InvalidFlag is Set. Exiting ITracer_finishTrace");
					}
					return;
				}
				string componentNameAt = data.getComponentNameAt(tracerIndex);
				// Names that are empty or contain kLayoutPages are ignored without touching the
				// map.
				if (string.IsNullOrEmpty(componentNameAt) || componentNameAt.Contains(Kconstants_Feilds.kLayoutPages))
				{
					return;
				}
				TotalElapsedDurationTimestampObject totalElapsedDurationTimestampObject = null;
				// All calls on the same object share one map entry, keyed by the decimal string of
				// its hash code.
				int hashCode = data.getInvocationObject().GetHashCode();
				string key = hashCode.ToString();
				string probeMethodName = data.getProbeInformation().getProbeIdentification().getProbeMethodName();
				// Calls other than Render only add their elapsed time and refresh the timestamp,
				// then return without reporting. For example, calls of 20 ms and 30 ms followed by
				// a 50 ms Render report 100 ms.
				if (!probeMethodName.Equals("Render"))
				{
					if (webPartARTAwareMap.containsKey(key))
					{
						totalElapsedDurationTimestampObject = (TotalElapsedDurationTimestampObject)webPartARTAwareMap.getValue(key);
						totalElapsedDurationTimestampObject.totalElapsedTime += data.getWallClockElapsedTimeAsInt();
						totalElapsedDurationTimestampObject.lastTimestampInMilliseconds = SystemGlue.currentTimeMillis();
						global::System.Object obj2;
						global::System.Threading.Monitor.Enter(obj2 = lock_For_webPartARTAwareMap);
						try
						{
							// The entry is re-put under the lock so the write does not overlap the
							// cleaner's reads and removals.
							webPartARTAwareMap.put(key, totalElapsedDurationTimestampObject);
							return;
						}
						finally
						{
							global::System.Threading.Monitor.Exit(obj2);
						}
					}
					// The first call seen for this object creates its entry.
					totalElapsedDurationTimestampObject = new TotalElapsedDurationTimestampObject();
					totalElapsedDurationTimestampObject.totalElapsedTime += data.getWallClockElapsedTimeAsInt();
					totalElapsedDurationTimestampObject.lastTimestampInMilliseconds = SystemGlue.currentTimeMillis();
					global::System.Object obj3;
					global::System.Threading.Monitor.Enter(obj3 = lock_For_webPartARTAwareMap);
					try
					{
						webPartARTAwareMap.put(key, totalElapsedDurationTimestampObject);
						return;
					}
					finally
					{
						global::System.Threading.Monitor.Exit(obj3);
					}
				}
				if (webPartARTAwareMap.containsKey(key))
				{
					totalElapsedDurationTimestampObject = (TotalElapsedDurationTimestampObject)webPartARTAwareMap.getValue(key);
				}
				// A Render call with no earlier calls still reports, using only its own elapsed
				// time.
				if (totalElapsedDurationTimestampObject == null)
				{
					totalElapsedDurationTimestampObject = new TotalElapsedDurationTimestampObject();
				}
				totalElapsedDurationTimestampObject.totalElapsedTime += data.getWallClockElapsedTimeAsInt();
				totalElapsedDurationTimestampObject.lastTimestampInMilliseconds = SystemGlue.currentTimeMillis();
				global::System.Object obj4;
				global::System.Threading.Monitor.Enter(obj4 = lock_For_webPartARTAwareMap);
				try
				{
					webPartARTAwareMap.put(key, totalElapsedDurationTimestampObject);
				}
				finally
				{
					global::System.Threading.Monitor.Exit(obj4);
				}
				if (SPLogger.Logger.isDebugEnabled())
				{
					SPLogger.Logger.debug(SPLogger.Module, "SPWebPartARTTracer: Render Method Detected for Key: " + key);
				}
				// Reports the accumulated total and removes the entry.
				doFinishBlamePointTrace(tracerIndex, data, componentNameAt);
			}
			catch (global::System.Exception ex)
			{
				// Every exception is logged and swallowed here, so a tracing failure does not
				// propagate into the traced call.
				SPLogger.Logger.error(SPLogger.Module, "SPWebPartARTTracer: Exception in finishTrace." + ex.Message, ex);
			}
		}
		public override void ITracer_startTrace(int tracerIndex, InvocationData data)
		{
			try
			{
				// Set to false first so ITracer_finishTrace always finds a flag to cast, even for
				// rejected names.
				data.put(Kconstants_Feilds.kTracerInvalidFlag, Kconstants_Feilds.kFALSE);
				string componentName = getComponentName(data);
				// Names that are empty or contain any of these delimiter constants are rejected.
				// The invocation is then flagged and no start time is stored.
				if (string.IsNullOrEmpty(componentName) || componentName.Contains(Kconstants_Feilds.kDoublePipe) || componentName.Contains(Kconstants_Feilds.kFOpenBrace) || componentName.Contains(Kconstants_Feilds.kColon) || componentName.Contains(Kconstants_Feilds.kPipeColon))
				{
					data.put(Kconstants_Feilds.kTracerInvalidFlag, Kconstants_Feilds.kTRUE);
				}
				else
				{
					// Stored at tracerIndex so ITracer_finishTrace can read the same name back
					// with getComponentNameAt.
					data.setComponentNameAt(componentName, tracerIndex);
					doStartBlamePointTrace(tracerIndex, data, componentName);
				}
			}
			catch (global::System.Exception ex)
			{
				SPLogger.Logger.error(SPLogger.Module, "SPWebPartARTTracer: Exception in startTrace." + ex.Message, ex);
			}
		}
		protected internal virtual void doFinishBlamePointTrace(int tracerIndex, InvocationData data, string component)
		{
			int hashCode = data.getInvocationObject().GetHashCode();
			string key = hashCode.ToString();
			// Returns without a metric when the entry is gone, for instance after the cleaner
			// removed it as stale.
			if (webPartARTAwareMap.getValue(key) == null)
			{
				return;
			}
			TotalElapsedDurationTimestampObject totalElapsedDurationTimestampObject = (TotalElapsedDurationTimestampObject)webPartARTAwareMap.getValue(key);
			long wallClockStartTime = data.getWallClockStartTime();
			long wallClockFinishTime = data.getWallClockFinishTime();
			// The metric name is the component name plus the response-time suffix, or the renamed
			// suffix when the constructor set one.
			AgentMetric agentMetric = createTimerMetric(component + (renamedResponseTimeAttrSuffix != null ? renamedResponseTimeAttrSuffix : responseTimeAttrSuffix));
			IRepository repository = BlamePointTracer.getAverageMetricRepository();
			// If the gatherer returns a repository, that one replaces the default average
			// repository, so updates go to the repository already registered for this metric.
			IRepository registeredRepository = MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent(agentMetric, repository);
			if (registeredRepository != null)
			{
				repository = registeredRepository;
			}
			// The recorded value is the summed total of all calls on the object, not this Render
			// call's own duration. The start and finish times are those of the Render call.
			repository.update(BlamePointTracer.getUpdater(), (long)totalElapsedDurationTimestampObject.totalElapsedTime, wallClockStartTime, wallClockFinishTime);
			global::System.Object obj;
			global::System.Threading.Monitor.Enter(obj = lock_For_webPartARTAwareMap);
			try
			{
				webPartARTAwareMap.remove(key);
			}
			finally
			{
				global::System.Threading.Monitor.Exit(obj);
			}
			if (SPLogger.Logger.isDebugEnabled())
			{
				SPLogger.Logger.debug(SPLogger.Module, "SPWebPartARTTracer: Component Removed from MAP Key: " + key + " MAP Size is:" + webPartARTAwareMap.size());
			}
		}
		protected internal virtual void doStartBlamePointTrace(int tracerIndex, InvocationData data, string component)
		{
			// Only records the start time; the wall-clock elapsed time read in ITracer_finishTrace
			// depends on it.
			data.storeWallClockStartTime();
		}
		/// <summary>
		/// Gets an integer-duration metric under the formatted name, passing the integer-average
		/// placeholder name as the third argument.
		/// </summary>
		protected internal virtual AgentMetric createTimerMetric(string formattedMetricName)
		{
			int kIntegerDuration = MetricTypes.kIntegerDuration;
			if (SPLogger.Logger.isDebugEnabled())
			{
				SPLogger.Logger.debug(SPLogger.Module, "SPWebPartARTTracer::formattedMetricName:" + formattedMetricName);
			}
			return base.getDataAccumulatorFactory().safeGetMetricOfType(formattedMetricName, kIntegerDuration, KMetricNameConstants.kPlaceHolderIntegerAverageName);
		}
		public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
		{
			return fReentrancyLevel;
		}
		public override bool ITracerFactory_isShutoff()
		{
			// This tracer never reports itself as shut off.
			return false;
		}
		/// <summary>
		/// Runs on each timer tick. The map is cloned under the lock so the stale scan works on a
		/// snapshot instead of holding the lock for the whole pass. Lookups and removals then take
		/// the lock one key at a time.
		/// </summary>
		private static void Clean(global::System.Object source, ElapsedEventArgs e1)
		{
			try
			{
				HashtableGlue hashtableGlue = null;
				global::System.Object obj;
				global::System.Threading.Monitor.Enter(obj = lock_For_webPartARTAwareMap);
				try
				{
					hashtableGlue = (HashtableGlue)webPartARTAwareMap.Clone();
				}
				finally
				{
					global::System.Threading.Monitor.Exit(obj);
				}
				List<string> staleKeys = GetStaleKeys(hashtableGlue);
				CleanUp(staleKeys);
			}
			catch (global::System.Exception ex)
			{
				// Errors are only logged at debug level; the timer keeps firing, so the next tick
				// tries again.
				if (SPLogger.Logger.isDebugEnabled())
				{
					SPLogger.Logger.debug(SPLogger.Module, "CleanerThread: Exception caught. Continuing to clean other entries : " + ex.Message);
				}
			}
		}
		private static List<string> GetStaleKeys(HashtableGlue cloneMap)
		{
			// Entries last updated before the cutoff (now minus the clean duration) are stale.
			// With now at 1,000,000 ms the cutoff is 700,000, so an entry stamped 650,000 is
			// removed and one stamped 800,000 is kept.
			long num = SystemGlue.currentTimeMillis() - (long)DEFAULT_CLEAN_DURATION_IN_MILLISECONDS;
			List<string> list = new List<string>();
			try
			{
				SetGlue setGlue = cloneMap.keySet();
				string[] arr = (string[])setGlue.toArray(new string[setGlue.size()]);
				if (arr != null && arr.Length > 0)
				{
					for (int i = 0; i < arr.Length; i++)
					{
						string str = arr[i];
						TotalElapsedDurationTimestampObject totalElapsedDurationTimestampObject = null;
						global::System.Object obj;
						global::System.Threading.Monitor.Enter(obj = lock_For_webPartARTAwareMap);
						try
						{
							// Reads the live map rather than the clone, so an entry updated since
							// the snapshot is judged by its newer timestamp.
							totalElapsedDurationTimestampObject = (TotalElapsedDurationTimestampObject)webPartARTAwareMap.getValue(str);
						}
						finally
						{
							global::System.Threading.Monitor.Exit(obj);
						}
						if (totalElapsedDurationTimestampObject.lastTimestampInMilliseconds < num)
						{
							list.Add(str);
						}
					}
				}
			}
			catch (global::System.Exception)
			{
			}
			// If any step throws, for example when a key left the live map after the snapshot, the
			// scan stops and the keys found up to then are returned.
			return list;
		}
		private static void CleanUp(List<string> listOfKeys)
		{
			if (SPLogger.Logger.isDebugEnabled())
			{
				SPLogger.Logger.debug(SPLogger.Module, "CleanerThread: Size of the map before clean: " + webPartARTAwareMap.size());
			}
			// Each removal takes the lock separately, so tracer threads can interleave between
			// removals.
			foreach (string current in listOfKeys)
			{
				global::System.Object obj;
				global::System.Threading.Monitor.Enter(obj = lock_For_webPartARTAwareMap);
				try
				{
					webPartARTAwareMap.remove(current);
				}
				finally
				{
					global::System.Threading.Monitor.Exit(obj);
				}
			}
			if (SPLogger.Logger.isDebugEnabled())
			{
				SPLogger.Logger.debug(SPLogger.Module, "CleanerThread: Size of the map after clean: " + webPartARTAwareMap.size());
			}
		}
		static SPWebPartARTTracer()
		{
			webPartARTAwareMap = null;
			lock_For_webPartARTAwareMap = new global::System.Object();
			// The same value serves as both the timer interval and the stale age: 300000 ms, or
			// five minutes. The interval is read only here, so a later change to this public field
			// moves the stale cutoff but not the tick rate.
			DEFAULT_CLEAN_DURATION_IN_MILLISECONDS = 300000;
			webPartARTAwareMap = new HashtableGlue();
			// Created once when the class is initialised. AutoReset makes it fire repeatedly,
			// raising Elapsed on a thread-pool thread.
			System.Timers.Timer timer = new System.Timers.Timer();
			timer.Elapsed += new ElapsedEventHandler(SPWebPartARTTracer.Clean);
			timer.AutoReset = true;
			timer.Interval = (double)SPWebPartARTTracer.DEFAULT_CLEAN_DURATION_IN_MILLISECONDS;
			timer.Start();
			if (SPLogger.Logger.isDebugEnabled())
			{
				SPLogger.Logger.debug(SPLogger.Module, "SPWebPartARTTracer: Added webPartARTAwareMap() to CleanerThread");
				SPLogger.Logger.debug(SPLogger.Module, "SPWebPartARTTracer: Started CleanerThread");
			}
		}
		private ReentrancyLevel fReentrancyLevel;
		private string renamedResponseTimeAttrSuffix;
		private string responseTimeAttrSuffix;
		protected internal MelsabexTransactionStructure structure;
		/// <summary>
		/// Shared by all instances of this tracer; every put, remove and clone locks on
		/// lock_For_webPartARTAwareMap.
		/// </summary>
		private static HashtableGlue webPartARTAwareMap;
		private static global::System.Object lock_For_webPartARTAwareMap;
		public static int DEFAULT_CLEAN_DURATION_IN_MILLISECONDS;
	}
}
