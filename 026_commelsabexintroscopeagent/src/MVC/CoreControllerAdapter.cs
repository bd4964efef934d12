/*
 * Times an MVC action starting at its OnActionExecuting hook. That call stores the current time in
 * async-local storage. The next traced method on the same flow takes the stored time as its
 * wall-clock start and clears it. When that second method finishes, an exception found on its
 * first invocation parameter is set as the thrown exception. Async actions are skipped in both
 * start and finish.
 */
using System;
using System.Linq;
using System.Threading;
using com.melsabex.introscope.spec.server.beans.bizrecording;
using com.melsabex.introscope.spec.common.bizrecording;

using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.introscope.agent.util;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent;

using com.melsabex.introscope.agent.common.util;
using BlamePointTracer = com.melsabex.introscope.agent.trace.hc2.BlamePointTracer;
using Helper = com.melsabex.introscope.agent.common.util.Helper;

namespace com.melsabex.introscope.agent.MVC
{
  //instrumented method to get time for Frontend and error status
  public sealed class CoreControllerAdapter : BlamePointTracer
  {
    /// <summary>
    /// Static and async-local, so the value follows the logical call flow across awaits and is
    /// shared by every instance; 0 means no start time is stored.
    /// </summary>
    static AsyncLocal<long> fStartTime = new AsyncLocal<long>();
    private IModuleFeedbackChannel fFeedback;
    private Module fModule = new Module("MVC.Adapter");

    public CoreControllerAdapter(
    IAgent agent,
    AttributeListing parameters,
    ProbeIdentification probe,
    object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
    {
      fFeedback = new ModuleFeedbackChannelWrapper(agent.IAgent_getModuleFeedback(), fModule);
    }

    public override void ITracer_startTrace(int tracerIndex, InvocationData data)
    {
      if (Helper.IsActionAsync(data, fFeedback, fModule, fFeedback.isDebugEnabled()))
        return;

      if (data.getProbeInformation().getProbeIdentification().getProbeMethodName() == "OnActionExecuting")
      {
        // Stores, for example, 1000 ms for the later method to pick up.
        fStartTime.Value = SystemGlue.currentTimeMillis();
      }
      else
      {
        long startTime = fStartTime.Value;
        // Stored 1000 and a later call at 1250: that call's wall-clock start becomes 1000 and the
        // slot is reset to 0. A further call without a new OnActionExecuting then logs a warning
        // instead of reusing 1000.
        if (startTime > 0)
        {
          data.setWallClockStartTime(startTime);
          fStartTime.Value = 0;
        }
        else
        {
          fFeedback.warn("Start time was not set during " + data.getProbeInformation().getProbeIdentification().getProbeMethodName());
        }

      }
    }

    public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
    {
      if (Helper.IsActionAsync(data, fFeedback, fModule, fFeedback.isDebugEnabled()))
        return;

      if (data.getProbeInformation().getProbeIdentification().getProbeMethodName() == "OnActionExecuting")
      {
        // OnActionExecuting only records the time, so the exception check runs only for the other
        // method.
        return;
      }

      // if an unhandled exception occured during executig, we don't get it via the onException method, so we have to get it from the actionExecutedContext
      object context = data.getInvocationParameterAsObject(0);
      if (context != null)
      {
        // Exception is read by reflection; a null value means no exception is set on the trace.
        object exceptionObject = Helper.GetProperty(context, "Exception");
        if (exceptionObject != null)
        {
          data.IParameterizedMethodTracer_setThrownException(exceptionObject);
        }
      }
    }
  }
}
