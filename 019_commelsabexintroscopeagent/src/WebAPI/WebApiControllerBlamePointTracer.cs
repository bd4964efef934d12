/*
 * Blame point tracer for Web API controller methods that also creates metrics when the action
 * property is enabled. After the base start trace, it checks the cross process data cache for an
 * outgoing TxnTraceId. When one is found, the ID is stored in the invocation data and the tracer
 * registers itself as the parameter callback. That callback then adds the stored TxnTraceId, and
 * any SkipMap string from the transaction cache, to the trace parameters.
 */
using System;
using com.melsabex.util;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.agent.common.util;

namespace com.melsabex.introscope.agent.WebAPI
{
  /// <summary>
  /// This class will be used as a blame point tracer for WebAPICore controller methods instead of ControllerMethodBlamePointTracer
  /// because ControllerMethodBlamePointTracer takes the class name as a backend name always.
  /// </summary>
  public sealed class WebAPIControllerBlamePointTracer : BlamePointTracer, IInvocationDataParameterCallback
  {
    static readonly Module module = new Module("WebAPIControllerBlamePointTracer");

    readonly IModuleFeedbackChannel logger;

    readonly Boolean ShouldCreateActionMetrics;

    const string StoredTxnTraceId = "StoredTxnTraceId";

    public WebAPIControllerBlamePointTracer(
      IAgent agent,
      AttributeListing parameters,
      ProbeIdentification probe,
      Object sampleTracedObject)
      : base(agent, parameters, probe, sampleTracedObject)
    {
      logger = agent.IAgent_getModuleFeedback();

      // Read once at construction with a default of false, so later changes to the property do not
      // reach an existing tracer.
      ShouldCreateActionMetrics = agent.IAgent_getIndexedProperties().safeGetBooleanProperty(Helper.KActionEnabledPropertyKey, false, logger, agent.IAgent_getStringLocalizer());
    }

    protected override bool ShouldCreateMetrics()
    {
      return ShouldCreateActionMetrics || base.ShouldCreateMetrics();
    }

    public override void ITracer_startTrace(int tracerIndex, InvocationData data)
    {
      base.ITracer_startTrace(tracerIndex, data);

      SharedCrossProcessData xpData = base.getAgent().IAgent_getComponentTracer().getCrossProcessDataCache();
      if (xpData != null)
      {
        var txnTraceId = xpData.getStringParamOut("TxnTraceId");
        if (txnTraceId != null)
        {
          // The callback is registered only on this path, so SkipMap reaches the parameters only
          // for invocations that had a TxnTraceId.
          data.put(StoredTxnTraceId,txnTraceId);
          data.setParameterCallback(this);
        }
      }
    }

    public void IInvocationDataParameterCallback_addParameters(InvocationData data, MapGlue parameters)
    {
      var stored = data.get_Renamed(StoredTxnTraceId) as string;
      if (stored != null)
      {
        parameters.put("TxnTraceId", stored);
      }

      var skipMap = data.getFromTransactionCache("SkipMap") as string;
      if (skipMap != null)
      {
        parameters.put("SkipMap", skipMap);
      }
    }
  }
}
