/*
 * Blame-point tracer for MVC controller actions. It names the component from the invocation on
 * every call. It runs the base blame-point start and finish only for calls that are neither Razor
 * pages nor async actions. On finish, every call is first registered with the stall feature as a
 * pending task. Whether metrics are created also depends on an agent property read once when the
 * tracer is built.
 */
using com.melsabex.introscope.spec.server.beans.bizrecording;
using com.melsabex.introscope.spec.common.bizrecording;

using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.introscope.agent.util;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.common.util;
using BlamePointTracer = com.melsabex.introscope.agent.trace.hc2.BlamePointTracer;
using Helper = com.melsabex.introscope.agent.common.util.Helper;

namespace com.melsabex.introscope.agent.MVC
{
  public sealed class ControllerBlamePointTracer : BlamePointTracer
  {
    private static readonly Module module = new Module("ControllerBlamePointTracer");
    private readonly IModuleFeedbackChannel logger;
    private readonly bool ShouldCreateActionMetrics;

    public ControllerBlamePointTracer(
      IAgent agent,
      AttributeListing parameters,
      ProbeIdentification probe,
      object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
    {
      logger = agent.IAgent_getModuleFeedback();
      // Read once in the constructor with a default of false; later changes to the property do not
      // reach this instance.
      ShouldCreateActionMetrics =
        agent.IAgent_getIndexedProperties().safeGetBooleanProperty(Helper.KActionEnabledPropertyKey, false, logger,
          agent.IAgent_getStringLocalizer());
    }

    public override void ITracer_startTrace(int tracerIndex, InvocationData data)
    {
      string name = getComponentName(data);

      // The name is stored before the Razor/async check, so skipped calls carry it as well.
      data.setComponentNameAt(name, tracerIndex);

      if (Helper.IsRazorPage(data) == false && Helper.IsActionAsync(data, logger, module, logger.isDebugEnabled(module)) == false)
        base.ITracer_startTrace(tracerIndex, data);
    }

    public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
    {
      // Runs before the check, so Razor pages and async actions are registered too.
      feature.StallFeatureBase.ResisterPendingTask(data);

      if (Helper.IsRazorPage(data) == false && Helper.IsActionAsync(data, logger, module, logger.isDebugEnabled(module)) == false)
        base.ITracer_finishTrace(tracerIndex, data);
    }

    protected override bool ShouldCreateMetrics()
    {
      // Either the action property or the base rule is enough to enable metrics.
      return ShouldCreateActionMetrics || base.ShouldCreateMetrics();
    }
  }
}
