/*
 * Identifies the business transaction of a Web API request and makes it part of the blame trace. A
 * static thread-local counter limits the work to the outermost traced call on a thread. On that
 * call, ITracer_startTrace asks the biz def support for the transaction component of the current
 * HttpContext, unless an earlier tracer already set the identified flag. It stores the result in
 * the invocation data and the transaction cache, and registers this tracer as the parameter
 * callback that later writes the definition names into the trace. It then starts the base blame
 * trace and records that in a flag, which ITracer_finishTrace checks before finishing the base
 * trace. constructTransactionElement builds the metric repositories for each element.
 */
using System;
using System.Web;
using com.melsabex.util;
using com.melsabex.util.properties;
using com.melsabex.util.port;
using com.melsabex.collection;
using com.melsabex.introscope.spec.agent.beans.bizdef;
using com.melsabex.introscope.spec.agent.bizdef;
using com.melsabex.introscope.spec.metric;
using com.melsabex.util.feedback;
using com.melsabex.util.feedback.severity;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent.common.util;
using com.melsabex.introscope.agent.agentadapter;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.agent.metricgatherer;
using com.melsabex.introscope.agent.blame;

namespace com.melsabex.introscope.agent.MVC
{
  /// <summary>
  /// Blame point tracer for Web API controller methods that identifies the business transaction component
  /// of the current request and adds its business definition to the trace parameters.
  /// </summary>
  public class BizIdentificationWebAPITracer : BlamePointTracer, IInvocationDataParameterCallback
  {
    /// <summary>
    /// Static, so all instances of this tracer on a thread share one depth counter;
    /// AnonymousClassThreadLocal gives each thread its own MutableInteger starting at 0.
    /// </summary>
    private static readonly ThreadLocalGlue sStackDepthLocal;
    /// <summary>
    /// Used as a key, not a value: the invocation data holds true under it only when
    /// ITracer_startTrace reached the base startTrace call.
    /// </summary>
    private const String BIZ_IDENTIFICATION_WEBAPI_TRACER = "BASE_CLASS_CALLED";

    private static readonly Module module = new Module("BizIdentificationWebAPITracer");
    /// <summary>
    /// Set when the trace support cannot be loaded; both trace methods then return right after
    /// updating the depth counter.
    /// </summary>
    internal Boolean fShutoff;
    internal IBizDefSupportBean fBizDefSupport;

    static BizIdentificationWebAPITracer()
    {
      sStackDepthLocal = new AnonymousClassThreadLocal();
    }

    public BizIdentificationWebAPITracer(
      IAgent agent,
      AttributeListing parameters,
      ProbeIdentification probe,
      Object sampleTracedObject)
      : base(agent, parameters, probe, sampleTracedObject)
    {
      try
      {
        // Any exception while loading the biz def support by factory class name falls into the
        // catch below and disables the tracer instead of failing construction.
        fBizDefSupport = (IBizDefSupportBean)getAgent().IAgent_getTracerAdministrator().loadTraceSupport("com.melsabex.introscope.agent.bizdef.BizDefAdministratorFactory", "").getTraceSupportInstance();
        fShutoff = false;
      }
      catch (System.Exception t)
      {
        getAgent().IAgent_getModuleFeedback().warn(module, "Tracer failed initialization");
        getAgent().IAgent_getModuleFeedback().verbose(module, "Tracer failed initialization", t); //just verbose
        fShutoff = true;
      }
    }

    /// <summary>
    /// Nested calls on one thread skip all work: the outer call raises the depth to 1 and proceeds,
    /// while an inner call raises it to 2 and returns at once.
    /// </summary>
    public override void ITracer_startTrace(int tracerIndex, InvocationData data)
    {
      // only trace the first invocation
      MutableInteger stackDepth = (MutableInteger)sStackDepthLocal.getValue();
      // The increment comes before the shutoff check, so ITracer_finishTrace can decrement
      // unconditionally and the count stays balanced.
      stackDepth.inc();

      if (stackDepth.getValue() > 1)
      {
        return;
      }
      Boolean isDebugEnabled = getModuleFeedback().isDebugEnabled();
      try
      {
        if (fShutoff)
        {
          return;
        }
        // Written as false first, so every later early return leaves finishTrace reading false and
        // skipping the base finish.
        data.put(BIZ_IDENTIFICATION_WEBAPI_TRACER, false);
        
        // The last tracer that identified the BusinessTransactionComponent will stay.
        // Check if it was identified already
        BooleanGlue bizDefIdentified = (BooleanGlue)data.get_Renamed("introscope.agent.bizDefIdentified");
        // Only an unset or false flag leads to identification; if an earlier tracer already
        // identified the transaction, the flag stays false and no base trace is started here.
        if (bizDefIdentified == null || (bizDefIdentified != null && bizDefIdentified.Equals(BooleanGlue.kFalse)))
        {
          IBizTrx bizTrx = fBizDefSupport.getBusinessTransactionComponent(data, System.Web.HttpContext.Current, true);

          if (bizTrx == null)
          {
            if (isDebugEnabled)
            {
              getModuleFeedback().debug(module, "ITracer_startTrace After calling getBusinessTransactionComponent, bizTrx is NULL");
            }
            // Returning here leaves the base class flag false, so no blame trace is started or
            // finished for this call.
            return;
          }

          // addBizDefParameters reads the transaction back under this same key when the trace
          // parameters are built.
          data.put("BusinessTrxData", bizTrx);

          // make it available downstream
          VirtualStack.getTransactionCache().setBizTrx(bizTrx);

          if (isDebugEnabled)
          {
            String format = String.Format("ITracer_startTrace Added a bizTrx under key {0}", "BusinessTrxData");
            getModuleFeedback().debug(module, format);
          }

          // With this callback registered, IInvocationDataParameterCallback_addParameters adds the
          // business definition to this invocation's trace parameters.
          data.setParameterCallback(this);

          data.put(BIZ_IDENTIFICATION_WEBAPI_TRACER, true);

          base.ITracer_startTrace(tracerIndex, data);
        }
      }
      catch (System.Exception ex)
      {
        // Errors are logged, with the stack trace only at debug level, and not rethrown to the
        // caller.
        getModuleFeedback().error(module, ex.Message);
        if (isDebugEnabled)
          getModuleFeedback().debug(module, ex.Message, ex);
      }
    }

    /// <summary>
    /// Mirrors ITracer_startTrace: the depth is decremented first, so only the call that brings it
    /// back to 0 reaches the base finish; e.g. 2 to 1 returns, 1 to 0 proceeds.
    /// </summary>
    public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
    {
      Boolean isDebugEnabled = getModuleFeedback().isDebugEnabled();

      try
      {
        // only trace the first invocation
        MutableInteger stackDepth = (MutableInteger)sStackDepthLocal.getValue();
        stackDepth.dec();
        if (stackDepth.getValue() > 0)
        {
          return;
        }

        if (fShutoff)
        {
          return;
        }

        if (!((Boolean)data.get_Renamed(BIZ_IDENTIFICATION_WEBAPI_TRACER)))
        {
          // base startTrace of BlamePointTracer was not called
          if (isDebugEnabled)
          {
            String format = String.Format("ITracer_finishTrace base class startTrace was not called");
            getModuleFeedback().debug(module, format);
          }
          return;
        }

        base.ITracer_finishTrace(tracerIndex, data);
      }
      catch (System.Exception ex)
      {
        getModuleFeedback().error(module, ex.Message);
        if (isDebugEnabled)
          getModuleFeedback().debug(module, ex.Message, ex);
      }
    }

    /// <summary>
    /// Builds the concurrent invocation, timer and per interval metrics, plus stalls and errors
    /// when standard blame metrics are forced. With contextual metrics, each array except
    /// concurrent invocations goes into a map keyed by its repository. Otherwise each array is put
    /// into the global gatherer, and the repository returned from there is the one the element
    /// keeps. The first metric of each array is registered as a group under metricName.
    /// </summary>
    protected override MelsabexTransactionElement constructTransactionElement(Object key,
                                                                                 String metricName,
                                                                                 int blameStatus,
                                                                                 Boolean isStartTrace,
                                                                                 ITransactionElement parent,
                                                                                 IBlameTransactionElement previous,
                                                                                 IBlameTransactionElement start,
                                                                                 ProbeInformation probeInformation)
    {
      getMelsabexTransactionStructureInstance();

      bool hasContextualMetrics = computeHasContextualMetrics();

      // Stays null when there are no contextual metrics, and the element is then constructed with
      // a null map.
      MapGlue map = null;

      if (hasContextualMetrics)
      {
        map = new HashMapGlue(4);
      }

      ListGlue list = new ArrayListGlue(4);

      IRepository concurrInvocRep = null;
      IRepository timerRep = null;
      IRepository stallsRep = null;
      IRepository perIntervalRep = null;
      IRepository errorsRep = null;

      // When no metrics should be created, every repository stays null and an empty list is still
      // registered as the metric group.
      if (ShouldCreateMetrics())
      {
        // create the actual metrics and the repositories they should go into

        // metrics that NEVER have context created on them
        AgentMetric[] concurrInvocationMetricArray = createConcurrentInvocationMetricBtc(getConcurrentInvocationMetricName(metricName));
        // concurrent invocations don't have contextual tagging ever
        concurrInvocRep = getSharedRepositoryNoSharedStructure(false);
        // Concurrent invocations always go through the global gatherer, whether or not contextual
        // metrics are on.
        concurrInvocRep = MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent(new AAgentMetricArray(concurrInvocationMetricArray), concurrInvocRep);
        list.add(concurrInvocationMetricArray[0]);
        // create the actual metrics and the repositories they should go into

        AgentMetric[] timerMetricArray = createTimerMetricBtc(getTimerMetricName(metricName));
        // block timers can be tagged by default
        timerRep = getSharedRepository(AverageMetricGathererWrapper.getFactory(true), fNumberOfStripes);

        if (hasContextualMetrics)
        {
          map.put(timerRep, timerMetricArray);
        }
        else
        {
          timerRep = MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent(new AAgentMetricArray(timerMetricArray), timerRep);
        }

        list.add(timerMetricArray[0]);

        // create the actual metrics and the repositories they should go into

        AgentMetric[] perIntervalMetricArray = createPerIntervalMetricBtc(getPerIntervalMetricName(metricName));
        // per interval metrics can be tagged by default
        perIntervalRep = getSharedRepository(true, fNumberOfStripes);

        if (hasContextualMetrics)
        {
          map.put(perIntervalRep, perIntervalMetricArray);
        }
        else
        {
          perIntervalRep = MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent(new AAgentMetricArray(perIntervalMetricArray), perIntervalRep);
        }

        list.add(perIntervalMetricArray[0]);

        // force stalls and errors in for now until the manager figures out how to get them included by default

        if (shouldForceStandardBlameMetrics())

        {
          AgentMetric[] stallsMetricArray = createStallsMetricBtc(getStallsMetricName(metricName));
          // stalls are currently not contextual in NH/Blame-it but may be in the future
          stallsRep = getSharedRepositoryNoSharedStructure(false);

          if (hasContextualMetrics)
          {
            map.put(stallsRep, stallsMetricArray);
          }
          else
          {
            stallsRep = MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent(new AAgentMetricArray(stallsMetricArray), stallsRep);
          }

          list.add(stallsMetricArray[0]);

          // force errors in for now until the manager figures out how to get them included by default

          AgentMetric[] errorsMetricArray = createErrorsMetricBtc(getErrorsMetricName(metricName));
          // errors can be tagged by default
          errorsRep = getSharedRepository(true, fNumberOfStripes);

          if (hasContextualMetrics)
          {
            map.put(errorsRep, errorsMetricArray);
          }
          else
          {
            errorsRep = MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent(new AAgentMetricArray(errorsMetricArray), errorsRep);
          }

          list.add(errorsMetricArray[0]);
        }
        else
        {
          // pass in null to indicate that no stall metric has been created
          stallsRep = null;
          // Null repositories tell the element that no stall or error metrics exist.
          errorsRep = null;
        }
      }

      // The list holds only element 0 of each metric array, in creation order.
      base.getAgent().IAgent_getMetricRecordingAdministrator().addMetricGroup(metricName, list);

      return new MelsabexTransactionElement(key, metricName, blameStatus, isStartTrace, parent, previous, start,
                                         map, timerRep, perIntervalRep, concurrInvocRep, errorsRep, stallsRep, probeInformation,
                                         subscribeToDownstreamErrors(), subscribeToDownstreamStalls(), getFilterEnablerBit()
                                         );
    }


    /// <summary>
    /// A mutable counter, so the value held by the thread-local can be changed in place without
    /// setting it again on each call.
    /// </summary>
    private sealed class MutableInteger
    {
      private int i;

      public MutableInteger(int initVal)
      {
        i = initVal;
      }
      public void inc()
      {
        ++i;
      }
      public void dec()
      {
        --i;
      }
      public int getValue()
      {
        return i;
      }
      public void clear()
      {
        i = 0;
      }
    }



    private class AnonymousClassThreadLocal : ThreadLocalGlue
    {

      /// <summary>
      /// Runs on a thread's first read, so each thread's count starts at 0.
      /// </summary>
      protected override Object initialValue()
      {
        return new MutableInteger(0);
      }
    }


    public void IInvocationDataParameterCallback_addParameters(InvocationData data, MapGlue parameters)
    {
      addBizDefParameters(data, parameters);
    }


    /// <summary>
    /// Adds the full business definition name and the transaction name. It also forces a trace
    /// ("CEM Force Trace" = "true") when the transaction is not identifying. Nothing is added if
    /// startTrace stored no transaction.
    /// </summary>
    private static void addBizDefParameters(InvocationData data, MapGlue parameters)
    {
      IBizTrx bizTrx = (IBizTrx)data.get_Renamed("BusinessTrxData");

      if (bizTrx == null)
      {
        return;
      }
      parameters.put("Business Definition", bizTrx.getBizFullName());
      parameters.put("CEM Business Transaction", bizTrx.getBizTrxName());

      if (!bizTrx.isIdentifying())
      {
        parameters.put("CEM Force Trace", "true");
      }
    }

    /// <summary>
    /// Reads an "HttpContext" property from the invoked object by reflection. If that value is not
    /// a System.Web.HttpContext, it looks for one in a "_context" field of that value, and
    /// otherwise returns null.
    /// </summary>
    private System.Web.HttpContext GetHttpContext(InvocationData data)
    {
      Boolean isDebugEnabled = getModuleFeedback().isDebugEnabled(module);
      if (isDebugEnabled)
        getModuleFeedback().debug(module, "Trying to get HttpContext from " + data.getInvocationObject().GetType());
      
      object httpContextProp = Helper.GetProperty(data.getInvocationObject(), "HttpContext");

      if (httpContextProp is System.Web.HttpContext)
      {
        return (System.Web.HttpContext)httpContextProp;
      }

      // try to get context from the underlying field
      object context = Helper.GetField(httpContextProp, "_context");
      if (context is System.Web.HttpContext)
      {
        return (System.Web.HttpContext)context;
      }

      if (isDebugEnabled)
      {
        String format = "Trying to get HttpContext from underlying object " + context.GetType();
        getModuleFeedback().debug(module, format);
      }

      return null;
    }

  }
}
