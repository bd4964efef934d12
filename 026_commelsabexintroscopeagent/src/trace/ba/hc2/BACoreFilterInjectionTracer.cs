/*
 * Wraps an ASP.NET Core response body in a BAJSInjectionFilter when a traced method starts, so
 * that a browser-agent script can be injected into HTML pages. ITracer_startTrace records the
 * wall-clock start time, makes sure BAInfoTracer is initialized and, if auto-injection is enabled,
 * calls injectBrtmFilter. That method finds the HttpContext by reflection and checks the response.
 * The response must not have started, must not already be wrapped, must not be a 301/302 redirect
 * and must pass shouldContinueAutoInjection; only then is the filter swapped in. A
 * FILTER_INJECTION_KEY entry in BTThreadLocalAdministrator marks the injection so that nested
 * traced calls skip it, and ITracer_finishTrace removes it.
 */
using System;
using System.Linq;
using System.Web;
using System.Reflection;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.util.properties;
using com.melsabex.introscope.agent.trace.asp.hc2;
using com.melsabex.util.feedback;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent.trace.ba.utils;
using System.IO;
using com.melsabex.introscope.agent;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using com.melsabex.introscope.agent.common.util;
using System.Net;
using HttpResponse = Microsoft.AspNetCore.Http.HttpResponse;
using HttpRequest = Microsoft.AspNetCore.Http.HttpRequest;
using HttpContext = Microsoft.AspNetCore.Http.HttpContext;
using Helper = com.melsabex.introscope.agent.common.util.Helper;

namespace com.melsabex.introscope.agent.trace.ba.hc2
{
    public class BACoreFilterInjectionTracer : ASingleInstanceTracerFactoryHC, ITracer
    {
        /// <summary>
        /// Feedback module that tags the debug and error messages this tracer writes.
        /// </summary>
        private static com.melsabex.util.feedback.Module sModule = new com.melsabex.util.feedback.Module("BrowserAgent");
        /// <summary>
        /// Key under which BTThreadLocalAdministrator records that a filter is installed.
        /// injectBrtmFilter sets it and ITracer_finishTrace clears it.
        /// </summary>
        private static String filterinjectedKey = "FILTER_INJECTION_KEY";
        private ReentrancyLevel fReentrancyLevel;
        IAgent fAgent;
        IModuleFeedbackChannel feedback;

        public BACoreFilterInjectionTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe,
                                      Object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
            fReentrancyLevel = calculateReentrancyLevel(ReentrancyLevel.kInstance);
            fAgent = agent;
            // The feedback channel is fetched once here and reused for all logging in this
            // instance.
            feedback = agent.IAgent_getModuleFeedback();
        }

        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            // -1 means no start time has been stored for this invocation yet. Storing it here lets
            // injectBrtmFilter pass it to the filter as the startTime suffix.
            if (data.getWallClockStartTime() == -1)
            {
                data.storeWallClockStartTime();
            }

            // BAInfoTracer must be initialized before injectBrtmFilter calls
            // BAInfoTracer.createInfoParamsMap.
            if (!BAInfoTracer.g_initialized)
            {
                BAInfoTracer.Init(fAgent);
            }
            if (BTThreadLocalAdministrator.getInstance().isAutoInjectionEnabled())
            {
                injectBrtmFilter(data);
            }
        }

        public void injectBrtmFilter(InvocationData data)
        {
            bool debugLogs = feedback.isDebugEnabled();
            if (debugLogs)
            {
                feedback.debug(sModule, "Filter Injection Started");
            }
            try
            {
                BTThreadLocalAdministrator propHash = BTThreadLocalAdministrator.getInstance();
                // A non-null entry means a filter was already installed earlier in this call chain
                // and has not yet been cleared by ITracer_finishTrace, so a second wrapper is not
                // stacked on top of it.
                if (propHash.get(filterinjectedKey) != null)
                {
                    return;
                }

                Object HttpContextObject = null;
                ProbeIdentification probe = data.getProbeInformation().getProbeIdentification();

                // For InvokeAsync probes, the HttpContext is read from the controller context that
                // Helper.GetControllerContext returns. For every other probe it is read as the
                // HttpContext property of the traced object itself.
                if (probe.getProbeMethodName().Equals("InvokeAsync"))
                {
                    Object objControllerContext = Helper.GetControllerContext(data);
                    HttpContextObject = GetPropValue(objControllerContext, "HttpContext");
                }
                else
                {
                    HttpContextObject = GetPropValue(data.getInvocationObject(), "HttpContext");
                }

                // The as cast yields null when the property is missing or holds another type; that
                // case is logged as an error and injection stops.
                HttpContext context = HttpContextObject as HttpContext;

                if (context == null)
                {
                    feedback.error(sModule, "Failed to get HttpContext Object from " + data.getInvocationObject()?.ToString());
                    return;
                }

                // ASP.NET Core rejects synchronous body I/O by default. Enabling it, when the
                // server exposes this feature, lets synchronous writes through the replaced Body
                // stream succeed.
                var bodyControlFeature = context.Features.Get<IHttpBodyControlFeature>();
                if (bodyControlFeature != null)
                {
                    bodyControlFeature.AllowSynchronousIO = true;
                }

                var request = context.Request;
                var response = context.Response;

                String rUrl = (String)request.Path;
                String cntType = response.ContentType;
                bool redirect = IsRedirected(response);

                // A missing header gives an empty StringValues, which converts to a null string
                // for the enc parameter, so shouldContinueAutoInjection skips its encoding check.
                var contentEncodingHeader = response.Headers["Content-Encoding"];

                // Each condition guards a separate case. The body cannot be swapped usefully once
                // the response has started. An existing BAJSInjectionFilter would mean double
                // injection. A 301/302 redirect carries no page. shouldContinueAutoInjection
                // applies the URL, encoding and AJAX rules.
                if (!response.HasStarted && !(response.Body is BAJSInjectionFilter) && !redirect
                        && shouldContinueAutoInjection(request, rUrl, contentEncodingHeader))
                {
                    // A null ContentType is accepted because the type may not be set yet when the
                    // trace starts. Otherwise the check is case-insensitive: "text/html;
                    // charset=utf-8" passes, while "application/json" does not.
                    if (cntType == null || cntType.ToLower().Contains("text/html"))
                    {
                        if (debugLogs)
                        {
                            ProbeIdentification pi = data.getProbeInformation().getProbeIdentification();
                            feedback.debug(sModule, "Adding filter for URL = " + rUrl + " class::method: " + pi.getRuntimePackageAndClassName() + "::" + pi.getProbeMethodName());
                        }

                        // The agent info stored here is what CookieUtils.getServerInfo later reads
                        // under AGENTINFO.
                        BTThreadLocalAdministrator.getInstance().insert(KBRTMConstants.AGENTINFO, BAInfoTracer.createInfoParamsMap(data));
                        // For example, a stored start time of 12345 gives ",startTime=12345".
                        String timeStampString = String.Format(",startTime={0}", data.getWallClockStartTime());

                        // The filter is given the original Body stream to forward to. Replacing
                        // response.Body routes every later write through the filter.
                        BAJSInjectionFilter filter1 = new BAJSInjectionFilter(fAgent, response.Body, response, feedback, timeStampString);
                        response.Body = filter1;
                        propHash.insert(filterinjectedKey, bool.TrueString);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure is only logged at debug level, so the traced method continues
                // normally.
                feedback.debug(sModule, "Failed to inject", e);
            }
        }

        /// <summary>
        /// Returns false for a null path, for a Content-Encoding that BTThreadLocalAdministrator
        /// lists as skipped, or for an AJAX request. Otherwise the path must match the configured
        /// include list.
        /// </summary>
        private bool shouldContinueAutoInjection(HttpRequest request, String fullURL, String enc)
        {
            if (fullURL == null)
            {
                return false;
            }

            if (enc != null)
            {
                if (BTThreadLocalAdministrator.getInstance().isSkippedContentEncoding(enc))
                {
                    return false;
                }
            }

            if (isAjaxRequest(request))
            {
                return false;
            }

            return BTThreadLocalAdministrator.getInstance().MatchURLWithIncludeList(fullURL);
        }

        /// <summary>
        /// Reads a public property by name through reflection, and returns null when the runtime
        /// type has no such property.
        /// </summary>
        public object GetPropValue(object src, string propName)
        {
            var prop = src.GetType().GetProperty(propName);
            return prop == null ? null : prop.GetValue(src, null);
        }

        /// <summary>
        /// Only 301 (Moved) and 302 (Found) count here; 303, 307 and 308 are not treated as
        /// redirects.
        /// </summary>
        public bool IsRedirected(HttpResponse response)
        {
            HttpStatusCode statusCode = (HttpStatusCode)response.StatusCode;
            return (statusCode == HttpStatusCode.Moved || statusCode == HttpStatusCode.Found);
        }

        /// <summary>
        /// A request counts as AJAX when it carries the x-apm-brtm-response-bt-id cookie;
        /// CookieUtils uses the same cookie to pick its AJAX branch.
        /// </summary>
        private bool isAjaxRequest(HttpRequest request)
        {
            return request.Cookies.ContainsKey("x-apm-brtm-response-bt-id");
        }

        /// <summary>
        /// Clearing the marker lets the next traced request inject its own filter.
        /// </summary>
        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            BTThreadLocalAdministrator propHash = BTThreadLocalAdministrator.getInstance();
            propHash.remove(filterinjectedKey);
        }

        /// <summary>
        /// Reports kNone regardless of the fReentrancyLevel field set in the constructor.
        /// </summary>
        public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
        {
            return ReentrancyLevel.kNone;
        }

        protected override void doOnAbortedTransactionEndTrace(int tracerIndex, IStackElement elementData)
        {
        }

        public override void doOnEndTrace(int tracerIndex, IStackElement elementData, ITransactionElement element)
        {
        }

        public override void doOnStartTrace(int tracerIndex, IStackElement elementData, ITransactionElement element)
        {
        }

        /// <summary>
        /// The factory is shut off whenever BTThreadLocalAdministrator reports auto-injection as
        /// disabled.
        /// </summary>
        public override bool ITracerFactory_isShutoff()
        {
            return !BTThreadLocalAdministrator.getInstance().isAutoInjectionEnabled();
        }

    }
}
