using System;
using System.Collections.Generic;

using System.Runtime.CompilerServices;
using System.Threading;
using System.Timers;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.blame;
using com.melsabex.introscope.stat.blame;
using com.melsabex.powerpack.SharePoint.agent.extensions.nameformatter.logger;
using com.melsabex.powerpack.SharePoint.agent.extensions.nameformatter.trace;
using com.melsabex.util.properties;

namespace com.melsabex.powerpack.SharePoint.agent.extensions.tracer
{

	using IIntegerAggregatingDataAccumulator = com.melsabex.introscope.agent.stat.IIntegerAggregatingDataAccumulator;
	using Agent = com.melsabex.introscope.agent.IAgent;
	using IComponentParameterCallback = com.melsabex.introscope.agent.blame.IComponentParameterCallback;
	using InvocationData = com.melsabex.introscope.agent.trace.InvocationData;
	using ProbeIdentification = com.melsabex.introscope.agent.trace.ProbeIdentification;
	using ReentrancyLevel = com.melsabex.introscope.agent.trace.ReentrancyLevel;
	using ComponentParameterTracer = com.melsabex.introscope.agent.trace.blame.ComponentParameterTracer;
	using BlameStackSnapshot = com.melsabex.introscope.stat.blame.BlameStackSnapshot;
	using AttributeListing = com.melsabex.util.properties.AttributeListing;

	/// <summary>
	/// A single instance tracer factory for SPWebPartARTTracer.
	/// It contains incremental average, with options to use
	/// different metric type.
	/// It can contain many instances of the 
	/// same tracer, but SPWebPartARTTracer can
	/// have only one.
	/// </summary>
	public class SPWebPartARTTracer : ASingleInstanceTracerFactory
	{

	  // Force Control of Per-Component Blame Metrics

	  private const string kForceControlledBlameMetricsKey = "forceblamemetrics";
	  private ReentrancyLevel fReentrancyLevel;
	  private readonly static string kFrontendsCategoryPrefix = "Frontends|";
	  private readonly static string kResponseTimeAttr= "Average Response Time (ms)";
	  private string renamedResponseTimeAttrSuffix;
	  /// <summary>
	  /// Only referenced by getTimerDataAccumulator. Like the per-interval caches, it keeps one
	  /// component-to-accumulator map per thread, so it needs no lock.
	  /// </summary>
	  private readonly static ThreadLocalGlue timerCaches = new AnonymousClassThreadLocal();

	  internal class AnonymousClassThreadLocal : ThreadLocalGlue
	  {
		protected override object initialValue()
		{
		  return new HashMapGlue();
		}
	  }

	  private string responseTimeAttrSuffix;

	  /// used for webpart
	  private static com.melsabex.dotnetglue.java.util.HashtableGlue webPartARTAwareMap = null;


	  /// <summary>
	  /// Guards puts, removes and the clone. Reads outside it depend on HashtableGlue's own
	  /// behaviour.
	  /// </summary>
	  private static object lock_For_webPartARTAwareMap = new object();

	  /// <summary>
	  /// Clean up thread duration
	  /// </summary>
	  public static int DEFAULT_CLEAN_DURATION_IN_MILLISECONDS = 300000;


	  /// <summary>
	  /// Runs once per AppDomain. The timer lives for the process and is never stopped.
	  /// </summary>
	  static SPWebPartARTTracer()
	  {
		webPartARTAwareMap = new HashtableGlue();

		System.Timers.Timer timer = new System.Timers.Timer();

		timer.Elapsed += new ElapsedEventHandler(Clean);

		timer.AutoReset = true;
		// The sweep period matches the staleness limit in GetStaleKeys. An entry untouched for
		// 300000 ms (5 minutes) is removed at the next sweep, so it lasts at most about 10
		// minutes.
		timer.Interval = DEFAULT_CLEAN_DURATION_IN_MILLISECONDS;
		timer.Start();

		// For debugging purposes
		if (SPLogger.Logger.isDebugEnabled())
		{
		  SPLogger.Logger.debug(SPLogger.Module, "SPWebPartARTTracer: Added webPartARTAwareMap() to CleanerThread");
		  SPLogger.Logger.debug(SPLogger.Module, "SPWebPartARTTracer: Started CleanerThread");
		}
	  }

	  /// <param name="agent"> the parent agent of this tracer </param>
	  /// <param name="parameters"> to the tracer </param>
	  /// <param name="probe"> that explains what is feeding us invocation data </param>
	  /// <param name="sampleTracedObject"> might be useful some time </param>
	  public SPWebPartARTTracer(Agent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
	  {

	  renamedResponseTimeAttrSuffix= null;
		fReentrancyLevel = calculateReentrancyLevel(ReentrancyLevel.kNone);
		responseTimeAttrSuffix = ":" + kResponseTimeAttr;

		string responseTimeMetric = getParameter("responsetimemetric");
		if (responseTimeMetric != null)
		{
			renamedResponseTimeAttrSuffix = ":" + responseTimeMetric;
		}
	  }

	  /// <summary>
	  /// called when a component begins being measured.
	  /// override in subclasses to modify the tracer.
	  /// default implementation adds the component to this <seealso cref="ComponentParameterTracer"/>
	  ///
	  /// @param component
	  /// @param data
	  /// </summary>

	  protected internal virtual void addComponentToBlameStack(string component, InvocationData data)
	  {
		getComponentTracer().addComponent(component, (IComponentParameterCallback) data);
	  }

	  /// <summary>
	  /// Returns an Average Response Time data accumulator for the given metric name.
	  /// @param formattedMetricName
	  /// </summary>
	  protected internal IIntegerAggregatingDataAccumulator createTimerDataAccumulator(string formattedMetricName)
	  {
		return getDataAccumulatorFactory().safeGetIntegerAverageDataAccumulator(formattedMetricName);
	  }

	  /// <summary>
	  /// Formats the parameterized name and internalizes it
	  /// </summary>
	  protected internal virtual string getComponentName(InvocationData data)
	  {
		return string.Intern(base.formatParameterizedName(data));
	  }

	  /// <summary>
	  /// Given the component name, returns its name under the frontends category
	  /// </summary>
	  /// <param name="rootName">
	  /// @return </param>
	  protected internal virtual string getFrontendNameForComponent(string rootName)
	  {
		return SPWebPartARTTracer.kFrontendsCategoryPrefix + rootName;
	  }

	  /*
	   * Returns the data accumulator for the Average Response Time
	   */
	  protected internal IIntegerAggregatingDataAccumulator getTimerDataAccumulator(string component)
	  {
		MapGlue cache = ((MapGlue) timerCaches.getValue());

		// get per interval hashmap for thread,
		//   get aggregator for interval for thread
		IIntegerAggregatingDataAccumulator perIntervalDAM = (IIntegerAggregatingDataAccumulator) cache.getValue(component);
		// create agg and cache it for this component
		if (perIntervalDAM == null)
		{
		  perIntervalDAM = createTimerDataAccumulator(component + responseTimeAttrSuffix);
		  cache.put(component, perIntervalDAM);
		}
		return perIntervalDAM;
	  }
	  protected internal IIntegerAggregatingDataAccumulator getTimerDataAccumulator(string component, string suffix)
	  {
		if (suffix == null)
		{
		return getTimerDataAccumulator(component);
		}
		return createTimerDataAccumulator(component + suffix);
	  }

	  /*
	   * Hand moved from @Tracer "SPWebPartARTTracer"
	   * @see com.wily.introscope.agent.trace.ITracer#finishTrace(int)
	   */
	  public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
	  {
		try
		{
		  // Every exception is caught and logged, so a tracing failure never reaches the traced
		  // SharePoint call.
		  bool invFlag = ((bool) data.get_Renamed(Kconstants_Feilds.kTracerInvalidFlag));
		  if (invFlag)
		  {
			if (SPLogger.Logger.isDebugEnabled())
			{
			  SPLogger.Logger.debug(SPLogger.Module, "SPWebPartARTTracer: InvalidFlag is Set. Exiting ITracer_finishTrace");
			}
			return;
		  }
		  string component = data.getComponentNameAt(tracerIndex);
		  if (string.IsNullOrEmpty(component) || component.Contains(Kconstants_Feilds.kLayoutPages))
		  {
			return;
		  }


		  TotalElapsedDurationTimestampObject telapsedDurTsObj = null;
		  string eachInvokationKey, methodName;
		  // get hash code for every tracer object.
		  int hashCodeOfObject = data.getInvocationObject().GetHashCode();
		  eachInvokationKey = hashCodeOfObject + "";
		  // find out which method its tracing.
		  methodName = data.getProbeInformation().getProbeIdentification().getProbeMethodName();
		  // Calls to any probed method other than Render only add their elapsed time to the
		  // object's running total. Nothing is recorded until Render finishes.
		  if (!methodName.Equals("Render"))
		  {
			if (webPartARTAwareMap.containsKey(eachInvokationKey))
			{
			  telapsedDurTsObj = (TotalElapsedDurationTimestampObject) webPartARTAwareMap.getValue(eachInvokationKey);
			  // The read, add and timestamp happen outside the lock. The lock covers only the put
			  // of the same instance.
			  telapsedDurTsObj.totalElapsedTime += data.getWallClockElapsedTimeAsInt();
			  telapsedDurTsObj.lastTimestampInMilliseconds = SystemGlue.currentTimeMillis();
			  lock (lock_For_webPartARTAwareMap)
			  {
				webPartARTAwareMap.put(eachInvokationKey, telapsedDurTsObj);
			  }
			}
			else
			{
			  telapsedDurTsObj = new TotalElapsedDurationTimestampObject();
			  telapsedDurTsObj.totalElapsedTime += data.getWallClockElapsedTimeAsInt();
			  telapsedDurTsObj.lastTimestampInMilliseconds = SystemGlue.currentTimeMillis();
			  lock (lock_For_webPartARTAwareMap)
			  {
				webPartARTAwareMap.put(eachInvokationKey, telapsedDurTsObj);
			  }
			}
			return;
		  }
		  if (webPartARTAwareMap.containsKey(eachInvokationKey))
		  {
			telapsedDurTsObj = (TotalElapsedDurationTimestampObject) webPartARTAwareMap.getValue(eachInvokationKey);
		  }
		  // A Render with no earlier calls starts from zero, so the recorded value is Render's own
		  // time.
		  if (telapsedDurTsObj == null)
		  {
			telapsedDurTsObj = new TotalElapsedDurationTimestampObject();
		  }
		  // Render's own time is added before recording. For example, calls of 20 ms and 30 ms
		  // followed by a 50 ms Render record 100 ms.
		  telapsedDurTsObj.totalElapsedTime += data.getWallClockElapsedTimeAsInt();
		  telapsedDurTsObj.lastTimestampInMilliseconds = SystemGlue.currentTimeMillis();
		  lock (lock_For_webPartARTAwareMap)
		  {
			webPartARTAwareMap.put(eachInvokationKey, telapsedDurTsObj);
		  }

		  if (SPLogger.Logger.isDebugEnabled())
		  {
			SPLogger.Logger.debug(SPLogger.Module, "SPWebPartARTTracer: Render Method Detected for Key: " + eachInvokationKey);
		  }
		  doFinishBlamePointTrace(tracerIndex, data, component);
		}
		catch (Exception e)
		{
		  SPLogger.Logger.error(SPLogger.Module, "SPWebPartARTTracer: Exception in finishTrace." + e.Message, e);
		}
	  }

	  /*
	   * Hand moved from @Tracer "SPWebPartARTTracer"
	   * @see com.wily.introscope.agent.trace.ITracer#startTrace(int)
	   */
	  public override void ITracer_startTrace(int tracerIndex, InvocationData data)
	  {
		try
		{
		  data.put(Kconstants_Feilds.kTracerInvalidFlag, Kconstants_Feilds.kFALSE);
		  string component = getComponentName(data);
		  // The same name rules as the per-interval tracer. A rejected name sets the flag that
		  // makes finishTrace return early.
		  if (string.IsNullOrEmpty(component) || component.Contains(Kconstants_Feilds.kDoublePipe) || component.Contains(Kconstants_Feilds.kFOpenBrace) || component.Contains(Kconstants_Feilds.kColon) || component.Contains(Kconstants_Feilds.kPipeColon))
		  {
			data.put(Kconstants_Feilds.kTracerInvalidFlag, Kconstants_Feilds.kTRUE);
			return;
		  }

		  data.setComponentNameAt(component, tracerIndex);
		  doStartBlamePointTrace(tracerIndex, data, component);
		}
		catch (Exception e)
		{
		  SPLogger.Logger.error(SPLogger.Module, "SPWebPartARTTracer: Exception in startTrace." + e.Message, e);
		}
	  }

	  /// <summary>
	  /// called when trace of a blamed component completes.
	  /// override in subclasses to supply custom or derived metrics.
	  /// default implementation records the total elapsed time collected for the
	  /// invocation in the Average Response Time data accumulator and removes
	  /// the invocation from the webpart map.
	  /// </summary>
	  protected internal virtual void doFinishBlamePointTrace(int tracerIndex, InvocationData data, string component)
	  {
		BlameStackSnapshot blames = getComponentTracer().getSnapshot(component);
		 string eachInvokationKey;
		int hashCodeOfObject = data.getInvocationObject().GetHashCode();
		eachInvokationKey = hashCodeOfObject + "";
		// The entry may already have been removed by the cleaner after five idle minutes. In that
		// case nothing is recorded.
		if (webPartARTAwareMap.getValue(eachInvokationKey) == null)
		{
		  return;
		}
		 TotalElapsedDurationTimestampObject telapsedDurTsObj = (TotalElapsedDurationTimestampObject) webPartARTAwareMap.getValue(eachInvokationKey);

		 // The total is recorded as one data point, so the metric averages whole per-object
		 // totals, not individual calls.
		 getTimerDataAccumulator(component, renamedResponseTimeAttrSuffix).IIntegerAggregatingDataAccumulator_recordDataPoint(telapsedDurTsObj.totalElapsedTime, blames);
		lock (lock_For_webPartARTAwareMap)
		{
		  // Removing the entry lets the next Render on the same object start again from zero.
		  webPartARTAwareMap.remove(eachInvokationKey);
		}


		if (SPLogger.Logger.isDebugEnabled())
		{
		  SPLogger.Logger.debug(SPLogger.Module, "SPWebPartARTTracer: Component Removed from MAP Key: " + eachInvokationKey + " MAP Size is:" + webPartARTAwareMap.size());
		}

	  }

	  /// <summary>
	  /// called when trace of a blamed component begins.
	  /// override in subclasses to supply custom or derived metrics.
	  /// default implementation stores the wall clock start time.
	  /// </summary>
	  protected internal virtual void doStartBlamePointTrace(int tracerIndex, InvocationData data, string component)
	  {
		data.storeWallClockStartTime();
	  }

	  public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
	  {
		return fReentrancyLevel;
	  }

	  public override bool ITracerFactory_isShutoff()
	  {
		return false;
	  }

	  /// <summary>
	  /// called when a component stops being measured.
	  /// override in subclasses to modify the tracer.
	  /// default implementation removes the component from this <seealso cref="ComponentParameterTracer"/>
	  ///
	  /// @param component
	  /// @param data
	  /// </summary>
	  protected internal virtual void removeComponentFromBlameStack(string component, InvocationData data)
	  {
		getComponentTracer().removeComponent(component);
	  }


	  /// <summary>
	  /// periodic cleaning of webpart persistence map.
	  /// </summary>
	  private static void Clean(object source, System.Timers.ElapsedEventArgs e1)
	  {
		try
		{
		  HashtableGlue cloneMap = null;
		  lock (lock_For_webPartARTAwareMap)
		  {
			// Iterating over a copy keeps the lock short while the stale keys are chosen.
			cloneMap = (HashtableGlue) webPartARTAwareMap.Clone();
		  }
		  // Finding keys and removing them are separate steps. An entry refreshed between them can
		  // still be removed.
		  List<string> listOfKeys = GetStaleKeys(cloneMap);
		  CleanUp(listOfKeys);
		}
		catch (Exception e)
		{
		  // Any error drops only this sweep. The AutoReset timer still fires again.
		  if (SPLogger.Logger.isDebugEnabled())
		  {
			SPLogger.Logger.debug(SPLogger.Module, "CleanerThread: Exception caught. Continuing to clean other entries : " + e.Message);
		  }
		}
	  }

	  private static List<string> GetStaleKeys(HashtableGlue cloneMap)
	  {
		long currenttime;
		// This is a cutoff, not the current time. Entries whose last update is older than now
		// minus 5 minutes are stale.
		currenttime = SystemGlue.currentTimeMillis() - DEFAULT_CLEAN_DURATION_IN_MILLISECONDS;
		List<string> removableList = new List<string>();
		try
		{
		  SetGlue keyset = cloneMap.keySet();
		  string[] keysList = (string[]) keyset.toArray(new string[keyset.size()]);
		  if (keysList != null && keysList.Length > 0)
		  {
			TotalElapsedDurationTimestampObject telapsedDurTsObj;
			foreach (string eachKey in keysList)
			{
			  telapsedDurTsObj = null;
			  lock (lock_For_webPartARTAwareMap)
			  {
				// The value is re-read from the live map, so a key removed since the clone reads
				// as null and is skipped.
				telapsedDurTsObj = (TotalElapsedDurationTimestampObject) webPartARTAwareMap.getValue(eachKey);
			  }
			  if (telapsedDurTsObj != null && telapsedDurTsObj.lastTimestampInMilliseconds < currenttime)
			  {
				removableList.Add(eachKey);
			  }
			}
		  }
		}
		catch (Exception)
		{
		}
		return removableList;
	  }

	  private static void CleanUp(List<string> listOfKeys)
	  {
		if (SPLogger.Logger.isDebugEnabled())
		{
		  SPLogger.Logger.debug(SPLogger.Module, "CleanerThread: Size of the map before clean: " + webPartARTAwareMap.size());
		}
		foreach (string eachKey in listOfKeys)
		{
		  // The lock is taken per key rather than once, so tracing threads are not held up for the
		  // whole sweep.
		  lock (lock_For_webPartARTAwareMap)
		  {
			webPartARTAwareMap.remove(eachKey);
		  }
		}
		if (SPLogger.Logger.isDebugEnabled())
		{
		  SPLogger.Logger.debug(SPLogger.Module, "CleanerThread: Size of the map after clean: " + webPartARTAwareMap.size());
		}
	  }
	}
}
