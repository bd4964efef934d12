/*
 * Adds browser-agent correlation data to the ASP.NET Core response when a traced method starts, by
 * calling CookieUtils.decorateResponseCookiesForCore. For OnActionExecuted and
 * OnPageHandlerExecuted probes it always decorates. For other probes it skips actions flagged as
 * async, unless the probe's async parameter is true. ITracer_finishTrace removes the USERID entry
 * that decoration may have stored, and the factory is shut off while response decoration is
 * disabled.
 */
using System;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.util.properties;
using com.melsabex.util.feedback;
using com.melsabex.introscope.spec.agent.bizdef;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.trace.asp.hc2;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.lang.reflect;
using com.melsabex.introscope.agent.trace.hc2;
using System.Reflection;
using System.Web;
using com.melsabex.introscope.agent.trace.ba.utils;
using Microsoft.AspNetCore.Http;

namespace com.melsabex.introscope.agent.trace.ba.hc2
{
    /// <summary>
    /// Decorate the HttpResponse after the controller method completes.
    /// This is for AspNetCore MVC with BrowserAgent enabled.
    /// </summary>
    public class BACorrelationTracer : ASingleInstanceTracerFactory, ITracer
    {
        private readonly IAgent agent;
        private ReentrancyLevel fReentrancyLevel;
        private bool IsAsync;
        private static com.melsabex.util.feedback.Module sModule = new com.melsabex.util.feedback.Module("BrowserAgent");

        ///Constructor
        public BACorrelationTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
            fReentrancyLevel = calculateReentrancyLevel(ReentrancyLevel.kInstance);
            this.agent = agent;
            // Comes from the probe's "async" parameter and defaults to false. When it is true,
            // actions flagged as async are decorated by this probe too.
            IsAsync = calculateBooleanParameter("async", false);
        }

        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            // -1 means no start time is stored yet. The value is written into the ",startTime="
            // part of the cookie and header.
            if (data.getWallClockStartTime() == -1)
            {
                data.storeWallClockStartTime();
            }

            if (!BAInfoTracer.g_initialized)
            {
                BAInfoTracer.Init(this.agent);
            }
            string method = data.getProbeInformation().getProbeIdentification().getProbeMethodName();

            // These filter callbacks run after the action or page handler, and they decorate
            // regardless of the async setting.
            if(method.Equals("OnActionExecuted") || method.Equals("OnPageHandlerExecuted")) 
            {
                CookieUtils.decorateResponseCookiesForCore(this.agent, data);
            }
            else
            {
                // When IsAsync is false, a start on an action flagged as async returns here
                // without decorating.
                if (!IsAsync && IsActionAsync(data))
                    return;
                CookieUtils.decorateResponseCookiesForCore(this.agent, data);
            }          
            
        }

        private bool IsActionAsync(InvocationData data)
        {
            // The flag counts only when stored as exactly "True" (bool.TrueString). Null, "true"
            // or any other value means not async.
            string action = data.get_Renamed(KAgentConstants.MVCActionAsyncKey) as string;
            if( action != null && action.Equals(bool.TrueString))
                return true;
            return false;
        }

        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            // CookieUtils.getUserIDCookie inserts USERID during decoration. Removing it here keeps
            // a later trace from seeing this request's user ID.
            BTThreadLocalAdministrator.getInstance().remove(KBRTMConstants.USERID);
        }

        ///Get the reentrancy level
        public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
        {
            return ReentrancyLevel.kNone;
        }

        public override bool ITracerFactory_isShutoff()
        {
            // Shut off whenever response decoration is disabled, which matches the first check in
            // decorateResponseCookiesForCore.
            return !BTThreadLocalAdministrator.getInstance().isResponseDecorationEnabled();
        }
    }
}
