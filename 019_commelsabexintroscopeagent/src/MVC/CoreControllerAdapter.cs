/*
 * Adjusts start times and exceptions for controller adapter methods. A call to OnActionExecuting
 * stores the current time in an AsyncLocal. The next non-async traced method in that flow takes
 * this time as its wall-clock start and clears it, so its duration begins at OnActionExecuting. On
 * finish, for methods other than OnActionExecuting, an Exception property found on the first
 * invocation argument is reported as the thrown exception.
 */
using com.melsabex.introscope.agent.common.util;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using System.Threading;

namespace com.melsabex.introscope.agent.MVC
{
    public sealed class CoreControllerAdapter : BlamePointTracer
    {
        private IModuleFeedbackChannel fFeedback;
        private Module fModule = new Module("MVC.Adapter");

        /// <summary>
        /// A static AsyncLocal, so the value follows the logical call flow rather than the tracer
        /// instance; 0 means no start time is pending.
        /// </summary>
        private static AsyncLocal<long> fStartTime = new AsyncLocal<long>();

        public CoreControllerAdapter(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
            fFeedback = new ModuleFeedbackChannelWrapper(agent.IAgent_getModuleFeedback(), fModule);
        }

        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            // Async actions are ignored in both start and finish.
            if (Helper.IsActionAsync(data, fFeedback, fModule, fFeedback.isDebugEnabled()))
            {
                return;
            }
            else if (data.getProbeInformation().getProbeIdentification().getProbeMethodName() == "OnActionExecuting")
            {
                fStartTime.Value = com.melsabex.dotnetglue.java.lang.SystemGlue.currentTimeMillis();
            }
            else
            {
                // For example, if OnActionExecuting stored 1000 and a later method starts at 1040,
                // that method gets 1000 as its start and the slot resets to 0, so the value is
                // used only once.
                long buffer = fStartTime.Value;
                if (buffer > 0)
                {
                    data.setWallClockStartTime(buffer);
                    fStartTime.Value = 0;
                }
                else
                {
                    // Reached when no OnActionExecuting ran earlier in this flow, or when its time
                    // was already consumed.
                    fFeedback.warn("Start time was not set during " + data.getProbeInformation().getProbeIdentification().getProbeMethodName());
                }
            }
        }

        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            if (Helper.IsActionAsync(data, fFeedback, fModule, fFeedback.isDebugEnabled()))
            {
                return;
            }
            else if (data.getProbeInformation().getProbeIdentification().getProbeMethodName() == "OnActionExecuting")
            {
                // OnActionExecuting reports no exception; it only supplies the start time.
                return;
            }

            object context = data.getInvocationParameterAsObject(0);
            if (context != null)
            {
                // The property is read by reflection, so any argument type with an Exception
                // property is handled; a null value reports nothing.
                object exception = Helper.GetProperty(context, "Exception");
                if (exception != null)
                {
                    data.IParameterizedMethodTracer_setThrownException(exception);
                }
            }
        }
    }
}
