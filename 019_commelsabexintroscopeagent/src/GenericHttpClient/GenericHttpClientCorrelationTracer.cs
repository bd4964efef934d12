/*
 * Adds the correlation header to outgoing HTTP calls in two ways, depending on the request type.
 * When the traced object is an HttpWebRequest, it sets the header unless one is already present.
 * Otherwise it reflects into an HttpRequestMessage passed as the first argument and adds the
 * header there. startTrace registers this instance as the invocation's parameter callback, so
 * addParameters can later record the HttpWebRequest's URL as "Called Url". finishTrace decrements
 * the correlation count. Whether the factory is shut off is decided once, in the constructor.
 */
using System;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.common.util;
using com.melsabex.introscope.agent.correlation;
using com.melsabex.introscope.agent.trace;
using System.Net;
using System.Reflection;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.agent.urlgroup;
using com.melsabex.introscope.agent.util;
using com.melsabex.util;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;

namespace com.melsabex.introscope.agent.GenericHttpClient
{
    public class GenericHttpClientCorrelationTracer : ASingleInstanceTracerFactory, IInvocationDataParameterCallback
    {
        private static readonly com.melsabex.util.feedback.Module module = new com.melsabex.util.feedback.Module("GenericHttpClientCorrelationTracer");
        private readonly IModuleFeedbackChannel logger;
        /// <summary>
        /// Refreshed at each startTrace. The callback and TryToGetRequestUrl read the value set by
        /// the most recent startTrace on this instance.
        /// </summary>
        private bool isDebugEnabled;
        /// <summary>
        /// Reflection lookups are filled lazily on the first HttpRequestMessage call and reused for
        /// later calls, so every later message is assumed to share the first one's types.
        /// </summary>
        private volatile MethodBase AddMethod;
        private volatile PropertyInfo RequestHeadersProperty;
        /// <summary>
        /// Compared with the argument's exact runtime FullName, so a subclass of HttpRequestMessage
        /// does not match and gets no header.
        /// </summary>
        private static string httpRequestMessageExpectedType = "System.Net.Http.HttpRequestMessage";
        private bool shouldShutOff;
        
        //----------------------------------------------------------------------------

        public GenericHttpClientCorrelationTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject) :            
            base(agent, parameters, probe, sampleTracedObject)
        {
            logger = agent.IAgent_getModuleFeedback();
            shouldShutOff = AsyncLocalHelper.shouldSkipTracerForNet5(getParameter(KAgentConstants.TR_classNamesOnlyForNet5_key), probe, agent, module);
        }

        //----------------------------------------------------------------------------

        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            isDebugEnabled = logger.isDebugEnabled(module);
            // Registered before either branch, so the URL callback is attached even when the early
            // return below is taken.
            data.setParameterCallback(this);            
            HttpWebRequest request = data.getInvocationObject() as HttpWebRequest;
            if (request != null)
            {
                string correlationHeader =  request.Headers[SharedResources.CorrelationHeaderName];
                // A header already on the request is kept; a new outgoing id is created only when
                // the header is missing or empty.
                if (string.IsNullOrEmpty(correlationHeader))
                {
                    String correlationId = new CorrelationId().getOutgoingCorrelationIdStrippedForHeader();
                    request.Headers[SharedResources.CorrelationHeaderName] = correlationId;
                    if (isDebugEnabled)
                    {
                        logger.debug(module, string.Format("Adding string {0} to HTTP Header {1}", correlationId,SharedResources.CorrelationHeaderName));
                    }
                }
                else
                {
                    // The existing header value is passed to the CorrelationId constructor, and
                    // the created object is not kept.
                    new CorrelationId(correlationHeader);
                    if (isDebugEnabled)
                    {
                        logger.debug(module, string.Format("Found existing string {0} on HTTP Header {1}", correlationHeader, SharedResources.CorrelationHeaderName));
                    }
                }
            }
            else
            {
                var httpRequestMessageObject = data.getInvocationParameterAsObject(0);

                //Make sure we actually have a HttpRequestMessage object before attempting to add the header
                if (httpRequestMessageObject.GetType().FullName != httpRequestMessageExpectedType)
                {
                    return;
                }

                if (RequestHeadersProperty == null)
                {
                    // Non-public instance properties are included in the search, not only public
                    // ones.
                    RequestHeadersProperty = httpRequestMessageObject.GetType().GetProperty("Headers", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                }

                var httpRequestHeadersObject = RequestHeadersProperty.GetValue(httpRequestMessageObject, null);
                if (AddMethod == null)
                {
                    // Only an Add overload whose signature is exactly (string, string) matches.
                    AddMethod = httpRequestHeadersObject.GetType().GetMethod("Add", new Type[2] {typeof(string), typeof(string)});
                }
                String correlationId = new CorrelationId().getOutgoingCorrelationIdStrippedForHeader();
                
                AddMethod.Invoke(httpRequestHeadersObject, new object[] {SharedResources.CorrelationHeaderName, correlationId});
            }
        }

        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            new CorrelationId().decrementCorrelationCount();
        }

        public override bool ITracerFactory_isShutoff()
        {
            return shouldShutOff;
        }

        public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
        {
            return ReentrancyLevel.kInstance;
        }

        //----------------------------------------------------------------------------

        public void IInvocationDataParameterCallback_addParameters(InvocationData data, MapGlue parameters)
        {
            // Yields null for HttpRequestMessage calls, because only an HttpWebRequest invocation
            // object has a URL here. In that case no "Called Url" parameter is added.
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
        /// The location text is used only in the debug message, to show which caller failed.
        /// </summary>
        private Uri TryToGetRequestUrl(InvocationData data, string location)
        {
            HttpWebRequest request = data.getInvocationObject() as HttpWebRequest;
            if (request == null)
            {                
                if (isDebugEnabled)
                {
                    string message = string.Format("{0} - Unable to get HttpWebRequest object, invocation object is {1}", location, data.getInvocationObject().GetType().Name);                    
                    logger.debug(module, message);
                }                
                return null;
            }

            return request.RequestUri;
        }
    }

}
