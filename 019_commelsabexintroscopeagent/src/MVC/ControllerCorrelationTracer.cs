/*
 * Establishes the correlation id for a controller request. On start it registers itself as the
 * parameter callback and reads the correlation header from the request's Headers when that is a
 * NameValueCollection. With a header value it builds a CorrelationId from it and copies caller
 * info into AsyncLocal data; without one it creates a fresh CorrelationId. Finish does nothing.
 * When the agent later asks for parameters, the callback adds the URL path, query, host, port and
 * scheme.
 */
using System;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.common.util;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.agent.util;
using com.melsabex.util.properties;
using com.melsabex.util.feedback;

namespace com.melsabex.introscope.agent.MVC
{
    public class ControllerCorrelationTracer : BlamePointTracer, IInvocationDataParameterCallback
    {
        private static readonly Module module = new Module("ControllerCorrelationTracer");
        private readonly IModuleFeedbackChannel logger;

        /// <summary>
        /// Used to Cache boolean to avoid call to Logger.isDebugEnabled
        /// </summary>
        private bool isDebugEnabled;

        public ControllerCorrelationTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
            logger = agent.IAgent_getModuleFeedback();
        }

        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            ProbeIdentification probeIdentification = data.getProbeInformation().getProbeIdentification();

            // Refreshed on each start, so the debug checks within this call use the current
            // setting.
            isDebugEnabled = logger.isDebugEnabled(module);

            // Add callback for parameter
            data.setParameterCallback(this);

            bool found = false;

            // Get the HttpRequest or  System.Web.HttpRequestWrapper     
            object requestObject = Helper.GetRequestFromCacheOrViaReflection(data);

            // Without a request, found stays false and a new correlation id is created below.
            if (requestObject == null)
            {
                if (isDebugEnabled)
                {
                    string msg = string.Format( "ITracer_startTrace(..): null requestObject for invocationObject {0}", data.getInvocationObject().GetType());
                    logger.debug(module, msg);
                }
            }
            else
            {
                // Headers is read by reflection, so any request type exposing that property works,
                // but only a NameValueCollection is searched.
                object headers = Helper.GetProperty(requestObject, "Headers");
                if (headers == null)
                {
                    if (isDebugEnabled)
                    {
                        logger.debug(module, "ITracer_startTrace(..): null Headers");
                    }
                }
                else
                {
                    String headerVal = null;
                    // The cross-process correlation id may arrive in an HTTP header; with it we can
                    // correlate the requests 
                    System.Collections.Specialized.NameValueCollection hdrs = headers as System.Collections.Specialized.NameValueCollection;
                    if (hdrs != null)
                    {
                        // The indexer returns null when the header is absent, which leads to a new
                        // id below.
                        headerVal = hdrs[SharedResources.CorrelationHeaderName];
                        if (isDebugEnabled)
                        {
                            logger.debug(module, string.Format("ITracer_startTrace(..): read {0} from the Http header NameValueCollection {1}", headerVal, SharedResources.CorrelationHeaderName));
                        }
                    }
                    else if (isDebugEnabled)
                    {
                        string msg = string.Format("ITracer_startTrace(..): headersObject is {0} expected NameValueCollection", headers.GetType().FullName);
                        logger.debug(module, msg);
                    }

                    // Missing and empty values are treated alike: both fall through to a fresh
                    // correlation id.
                    if (!String.IsNullOrEmpty(headerVal))
                    {
                        // The object itself is read only by the debug message below.
                        CorrelationId correlationId = new CorrelationId(headerVal);
                        if (isDebugEnabled)
                        {
                            logger.debug(module, "CorreclationId found in header for method [" + probeIdentification.getProbeMethodName()
                                + "], CorrelationId: " + correlationId.getCorrelationId());
                        }
                        found = true;
                    }
                }
            }

            if (!found)
            {
                new CorrelationId();//we need a new correlationId to avoid having duplicate ids across multiple requests

                if (isDebugEnabled)
                {
                    logger.debug(module, "CorreclationId not found in header for method [" + probeIdentification.getProbeMethodName() + "]");
                }
            }
            else
            {
                //update the AsyncLocal data
                AsyncLocalHelper.SetCallerInfoFromHeaderAsyncLocal(data, logger, module);
            }
        }

        /// <summary>
        /// Nothing is undone here: the correlation id and the callback set in startTrace are left
        /// as they are.
        /// </summary>
        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            // NOP
            return;   
        }

        /// <summary>
        /// Called through the callback registered in startTrace. It reads the debug flag fresh
        /// instead of using the cached field.
        /// </summary>
        public void IInvocationDataParameterCallback_addParameters(InvocationData data, MapGlue parameters)
        {
            bool debugEnabled = logger.isDebugEnabled(module);

            // With a System.Uri whose host is shop, port 8443, path /cart/view and query ?id=7,
            // this adds URL=/cart/view, URL Query=?id=7, Server Name=shop, Server Port=8443 and
            // Scheme=https.
            var url = Helper.GetUrl(data, logger,module, debugEnabled);

            // now add the tracer parameters
            parameters.put("URL", url.LocalPath);

            // URL Query is added only when non-empty; the other four keys are always put.
            if (!String.IsNullOrEmpty(url.Query))
                parameters.put("URL Query", url.Query);

            parameters.put("Server Name", url.Host);
            parameters.put("Server Port", url.Port.ToString());
            parameters.put("Scheme", url.Scheme);
        }

        public override bool ITracerFactory_isShutoff()
        {
            // Must return false since there are several Controller methods critical to CorrelationId
            return false;
        }

        public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
        {
            // Since every method is instrumented allow reentrancy for all
            return ReentrancyLevel.kInstance;
        }
    }
}
