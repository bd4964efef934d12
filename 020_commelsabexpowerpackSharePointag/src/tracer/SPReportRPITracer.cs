using System;

using System.Runtime.CompilerServices;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.stat.blame;
using com.melsabex.powerpack.SharePoint.agent.extensions.nameformatter.logger;
using com.melsabex.powerpack.SharePoint.agent.extensions.nameformatter.trace;
using com.melsabex.util.properties;

namespace com.melsabex.powerpack.SharePoint.agent.extensions.tracer
{
	using Agent = com.melsabex.introscope.agent.IAgent;
	using IComponentParameterCallback = com.melsabex.introscope.agent.blame.IComponentParameterCallback;
	using ILongIntervalCounterDataAccumulator = com.melsabex.introscope.agent.stat.ILongIntervalCounterDataAccumulator;
	using InvocationData = com.melsabex.introscope.agent.trace.InvocationData;
	using ProbeIdentification = com.melsabex.introscope.agent.trace.ProbeIdentification;
	using ReentrancyLevel = com.melsabex.introscope.agent.trace.ReentrancyLevel;
	using ComponentParameterTracer = com.melsabex.introscope.agent.trace.blame.ComponentParameterTracer;
	using BlameStackSnapshot = com.melsabex.introscope.stat.blame.BlameStackSnapshot;
	using AttributeListing = com.melsabex.util.properties.AttributeListing;

	/// <summary>
	/// A single instance tracer factory for SPReportRPITracer.
	/// It can contain many instances of the 
	/// same tracer, but SPReportRPITracer can
	/// have only one.
	/// </summary>
	public class SPReportRPITracer : ASingleInstanceTracerFactory
	{

	  // Force Control of Per-Component Blame Metrics

	  private const string kForceControlledBlameMetricsKey = "forceblamemetrics";

	  /// <summary>
	  /// Computed once in the constructor from a floor of kNone, so every trace asks the base class
	  /// for the same level.
	  /// </summary>
	  private ReentrancyLevel fReentrancyLevel;
	  private readonly static string kFrontendsCategoryPrefix = "Frontends|";
	  private readonly static string kPerIntervalAttr = "Responses Per Interval";
	  private string renamedPerIntervalAttrSuffix;

	  /// <summary>
	  /// One map per thread, so the lookup and insert in getPerIntervalDataAccumulator need no
	  /// lock. Each thread creates its own accumulator for a component on first use.
	  /// </summary>
	  private static readonly ThreadLocalGlue perIntervalCaches = new AnonymousClassThreadLocal1();

	  internal class AnonymousClassThreadLocal1 : ThreadLocalGlue
	  {
		protected override object initialValue()
		{
		  return new HashMapGlue();
		}
	  }

	  /// <summary>
	  /// used for the per interval metric
	  /// </summary>
	  private string perIntervalAttrSuffix;

	  /// <param name="agent"> the parent agent of this tracer </param>
	  /// <param name="parameters"> to the tracer </param>
	  /// <param name="probe"> that explains what is feeding us invocation data </param>
	  /// <param name="sampleTracedObject"> might be useful some time </param>
	  public SPReportRPITracer(Agent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
	  {

	  // Null means no "perintervalmetric" parameter was given. The single-argument getter then
	  // uses the default "Responses Per Interval" suffix and the per-thread cache.
	  renamedPerIntervalAttrSuffix = null;
		fReentrancyLevel = calculateReentrancyLevel(ReentrancyLevel.kNone);
		perIntervalAttrSuffix = ":" + kPerIntervalAttr;

		string perIntervalMetric = getParameter("perintervalmetric");
		if (perIntervalMetric != null)
		{
			renamedPerIntervalAttrSuffix = ":" + perIntervalMetric;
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
	  /// Returns a per-interval counter data accumulator for the given metric name.
	  /// @param formattedMetricName
	  /// </summary>
	  protected internal ILongIntervalCounterDataAccumulator createPerIntervalDataAccumulator(string formattedMetricName)
	  {
		return getDataAccumulatorFactory().safeGetLongIntervalCounterDataAccumulator(formattedMetricName);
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
		return SPReportRPITracer.kFrontendsCategoryPrefix + rootName;
	  }

	  /*
	   * Returns the per interval data accumulator for the component
	   */
	  protected internal ILongIntervalCounterDataAccumulator getPerIntervalDataAccumulator(string component)
	  {
		// The cache key is the bare component name, not the full metric name. This is safe only
		// while every cached accumulator uses perIntervalAttrSuffix.
		MapGlue cache = ((MapGlue) perIntervalCaches.getValue());

		// get per interval hashmap for thread,
		//   get aggregator for interval for thread
		ILongIntervalCounterDataAccumulator perIntervalDAM = (ILongIntervalCounterDataAccumulator) cache.getValue(component);
		// create agg and cache it for this component
		if (perIntervalDAM == null)
		{
		  // For example, component "Pages|Home" becomes metric "Pages|Home:Responses Per
		  // Interval".
		  perIntervalDAM = createPerIntervalDataAccumulator(component + perIntervalAttrSuffix);
		  cache.put(component, perIntervalDAM);
		}
		return perIntervalDAM;
	  }

	  /*
	   * Returns the per interval data accumulator for the component and metric suffix
	   */
	  protected internal ILongIntervalCounterDataAccumulator getPerIntervalDataAccumulator(string component, string suffix)
	  {
		// A renamed suffix skips the per-thread cache and asks the factory on every call. The
		// cache key is the component alone, so caching it here would mix the two metric names.
		if (suffix == null)
		{
		return getPerIntervalDataAccumulator(component);
		}
		return createPerIntervalDataAccumulator(component + suffix);
	  }

	  /*
	   * Hand moved from @Tracer "SPReportRPITracer"
	   * @see com.wily.introscope.agent.trace.ITracer#finishTrace(int)
	   */
	  public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
	  {
		// startTrace always writes this flag before it can return, so the cast assumes startTrace
		// ran for the same InvocationData.
		bool invFlag = ((bool) data.get_Renamed(Kconstants_Feilds.kTracerInvalidFlag));
		if (invFlag)
		{
		  if (SPLogger.Logger.isDebugEnabled())
		  {
			SPLogger.Logger.debug(SPLogger.Module, "SPReportRPITracer: InvalidFlag is Set. Exiting ITracer_finishTrace");
		  }
		  return;
		}

		string component = data.getComponentNameAt(tracerIndex);
		// Layout-page components are named and started like the rest but never counted.
		if (!component.Contains(Kconstants_Feilds.kLayoutPages))
		{
			 doFinishBlamePointTrace(tracerIndex, data, component);
		}
	  }

	  /*
	   * Hand moved from @Tracer "SPReportRPITracer"
	   * @see com.wily.introscope.agent.trace.ITracer#startTrace(int)
	   */
	  public override void ITracer_startTrace(int tracerIndex, InvocationData data)
	  {
		data.put(Kconstants_Feilds.kTracerInvalidFlag, Kconstants_Feilds.kFALSE);
		string component = getComponentName(data);
		// Names that are empty, or that hold these separator sequences, are marked invalid and not
		// traced. finishTrace then returns early because the flag is set.
		if (string.IsNullOrEmpty(component) || component.Contains(Kconstants_Feilds.kDoublePipe) || component.Contains(Kconstants_Feilds.kFOpenBrace) || component.Contains(Kconstants_Feilds.kColon) || component.Contains(Kconstants_Feilds.kPipeColon))
		{
		  data.put(Kconstants_Feilds.kTracerInvalidFlag, Kconstants_Feilds.kTRUE);
		  return;
		}

		// Stores the interned name so finishTrace reads the same string without formatting it
		// again.
		data.setComponentNameAt(component, tracerIndex);
		  doStartBlamePointTrace(tracerIndex, data, component);
	  }

	  /// <summary>
	  /// called when trace of a blamed component completes.
	  /// override in subclasses to supply custom or derived metrics.
	  /// default implementation records a single incident in the per interval
	  /// data accumulator using the blamestack snapshot.
	  /// </summary>
	  protected internal virtual void doFinishBlamePointTrace(int tracerIndex, InvocationData data, string component)
	  {
		BlameStackSnapshot blames = getComponentTracer().getSnapshot(component);
		 // Records one response for this call, attributed with the blame snapshot taken at finish
		 // time.
		 getPerIntervalDataAccumulator(component, renamedPerIntervalAttrSuffix).ILongIntervalCounterDataAccumulator_addSingleIncident(blames);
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
	}

}
