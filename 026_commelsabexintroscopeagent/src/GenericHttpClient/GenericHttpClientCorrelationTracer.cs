/*
 * Tracer factory around HTTP client calls that keeps the correlation count balanced on exit and
 * adds the called URL to the trace parameters. The constructor decides once, from the Net5-only
 * class names parameter, whether the tracer is shut off, and ITracerFactory_isShutoff only reports
 * that stored value. On finish the correlation count is decremented unconditionally. As a
 * parameter callback it adds a "Called Url" entry, but only when the invoked object is an
 * HttpWebRequest that carries a RequestUri.
 */
using System;
using System.Net;
using System.Reflection;

using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.agent.Generated;
using com.melsabex.introscope.agent.trace;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.feedback;
using agent.dotnet.Generated.com.wily.util.feedback;
using com.melsabex.util.properties;
using com.melsabex.introscope.agent.util;

namespace com.melsabex.introscope.agent.GenericHttpClient
{
    public class GenericHttpClientCorrelationTracer :  ASingleInstanceTracerFactory, IInvocationDataParameterCallback
    {
        private static readonly Module module = new Module("GenericHttpClientCorrelationTracer");
        private static string httpRequestMessageExpectedType = "System.Net.Http.HttpRequestMessage";
        private readonly IModuleFeedbackChannel logger;
        private bool isDebugEnabled;
        private volatile MethodBase AddMethod;
        private volatile PropertyInfo RequestHeadersProperty;
        private bool shouldShutOff;

        public GenericHttpClientCorrelationTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, System.Object sampleTracedObject)
            :base(agent, parameters, probe, sampleTracedObject)
        {
            logger = agent.IAgent_getModuleFeedback();
            // Computed once per factory; the shut-off decision therefore does not change after
            // construction.
            shouldShutOff = AsyncLocalHelper.shouldSkipTracerForNet5(getParameter(KAgentConstants.TR_classNamesOnlyForNet5_key), probe, agent, module);
        }

        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            // Decrement the correlation count even if we did not increment 
            // So that we maintain a correct exit
            int count = new CorrelationId().decrementCorrelationCount();
        }

        public override bool ITracerFactory_isShutoff()
        {
            return shouldShutOff;
        }

        public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
        {
            return ReentrancyLevel.kInstance;
        }

        /// <summary>
        /// When no URL can be read the map is left untouched, so no empty "Called Url" entry is
        /// ever recorded.
        /// </summary>
        public void IInvocationDataParameterCallback_addParameters(InvocationData data, MapGlue parameters)
        {
            Uri requestUrl = TryToGetRequestUrl(data, "IInvocationDataParameterCallback_addParameters");
            if (requestUrl != null)
            {
                parameters.put("Called Url", requestUrl.ToString());
            }
            else
            {
                if (isDebugEnabled)
                {
                    logger.debug(module, "Request URL was <NULL>");
                }
            }
        }

        /// <summary>
        /// Only an invoked object that is itself an HttpWebRequest yields a URI; any other type
        /// gives null. The location string only tags the debug message so the caller can be told
        /// apart in logs.
        /// </summary>
        private Uri TryToGetRequestUrl(InvocationData data, string location)
        {
            HttpWebRequest httpWebRequest = data.getInvocationObject() as HttpWebRequest;
            if (httpWebRequest == null)
            {
                if (isDebugEnabled)
                {
                    string msg = String.Format("{0} - Unable to get HttpWebRequest object, invocation object is {1}",
                        location, data.getInvocationObject().GetType().Name);
                    logger.debug(module, msg);
                }
                return null;
            }
            return httpWebRequest.RequestUri;
        }
    }
}
