/*
 * Frontend tracer for MVC controllers. It runs the base frontend start and finish only for calls
 * that are neither Razor pages nor async actions, but stores async-local data for every call. When
 * sharing is turned on, the first qualifying invocation is kept as a shared top component for
 * other tracers. When a frontend blame element ends, the FrontendTxnTraceId entry is removed from
 * the cross-process correlation cache.
 */
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.common.util;
using com.melsabex.introscope.agent.correlation;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.agent.util;
using com.melsabex.introscope.spec.common.bizrecording;
using com.melsabex.introscope.spec.server.beans.bizrecording;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using System.Web;

namespace com.melsabex.introscope.agent.MVC
{
  internal class ControllerFrontendTracer : FrontendTracer
  {
    private static readonly Module module = new Module("ControllerFrontendTracer");
    private readonly IModuleFeedbackChannel logger;

    public ControllerFrontendTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject) 
    : base(agent, parameters, probe, sampleTracedObject)
    {
       logger = agent.IAgent_getModuleFeedback();
    }

    public override void ITracer_startTrace(int tracerIndex, InvocationData data)
    {
      if ((Helper.IsRazorPage(data) == false) &&
          (Helper.IsActionAsync(data, logger, module, logger.isDebugEnabled(module)) == false))
      {
        base.ITracer_startTrace(tracerIndex, data);

        // Used to indiviually fake Async_local by passing the TOP componet to ControllerBackendTracer and ViewTracer
        if (AsyncLocalHelper.useSharedTopComponent && AsyncLocalHelper.sharedTopComponent == null)
        {
          // Set only while the slot is null, so later starts leave an already stored component
          // unchanged.
          AsyncLocalHelper.sharedTopComponent = data;
        }
      }

      // Runs outside the check, so Razor pages and async actions also store their data.
      AsyncLocalHelper.SetGlobalAsyncLocalData(data, logger, module);
    }

    public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
    {
      if ((Helper.IsRazorPage(data) == false) &&
          (Helper.IsActionAsync(data, logger, module, logger.isDebugEnabled(module)) == false))
      {
        base.ITracer_finishTrace(tracerIndex, data);
      }
    }

    public override void doOnEndTrace(int tracerIndex, IStackElement elementData, ITransactionElement element)
    {
      // The base end-of-trace work runs first, and the cache cleanup follows it.
      base.doOnEndTrace(tracerIndex, elementData, element);

       //this is to cleanup the cache in ControllerFrontendTracer 
       //the cache can be populated by compnent which are not attached to transaction
       //like ControllerActionTracer, which we don't instrument
      IBlameTransactionElement btElement = element as IBlameTransactionElement;
      // Elements that are not blame elements, or are not frontend, leave the cache untouched.
      if (btElement != null && btElement.isFrontend())
      {
        checkCacheConsistency();
      }
    }
    
		private void checkCacheConsistency() 
    {
		
		SharedCrossProcessData scpDataCache = CrossProcessCorrelationAdmin.getCrossProcessCorrelationCache();
			
		// A null cache means there is nothing to clean.
		if (scpDataCache != null)
		{
      scpDataCache.removeParamIn("FrontendTxnTraceId");
		}
	}
  }
}
