/*
 * Reads an incoming correlation header on Web API controller calls and adds request URL details to
 * the trace. At start the tracer registers itself as the parameter callback and walks from the
 * first invocation parameter to its Request. It checks that the request is an HttpRequestMessage
 * and scans its headers for the correlation header. A non-empty value becomes the current
 * CorrelationId and caller info is set; when the headers were read but held no usable value, a new
 * CorrelationId is created instead. When parameters are collected, the callback repeats the same
 * walk to read the RequestUri.
 */
using System;
using System.Collections.Generic;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.common.util;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.introscope.agent.util;
using com.melsabex.util;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using BlamePointTracer = com.melsabex.introscope.agent.trace.hc2.BlamePointTracer;

namespace com.melsabex.introscope.agent.WebAPI
{
    public class WebApiCorrelationTracer : BlamePointTracer, IInvocationDataParameterCallback
    {
        private static readonly Module module = new Module("WebApiCorrelationTracer");

        /// <summary>
        /// Compared with the request's full type name, so only that exact type passes and a
        /// subclass is rejected.
        /// </summary>
        private static string requestObjectExpectedType = "System.Net.Http.HttpRequestMessage";
        private readonly IModuleFeedbackChannel logger;
        /// <summary>
        /// Refreshed at each start from the logger, so a change of debug level takes effect on the
        /// next call.
        /// </summary>
        private bool isDebugEnabled;

        public WebApiCorrelationTracer(IAgent agent, AttributeListing parameters,
            ProbeIdentification probe, object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
            this.logger = agent.IAgent_getModuleFeedback();
        }

        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            isDebugEnabled = logger.isDebugEnabled(module);

            // Registered before any early return, so URL parameters are still collected when the
            // header cannot be read.
            data.setParameterCallback( this );

            bool isCorrelationEstablished = false;

            // Each failed step below returns without creating any correlation, unlike the case
            // where headers are read but hold no correlation value.
            object controllerContext = data.getInvocationParameterAsObject(0);
            if( controllerContext == null )
            {
                logger.debug(module, "ITracer_startTrace controllerContext parameter is null");
                return;
              
            }           

            object requestObject = Helper.GetProperty( controllerContext, "Request" );
            if( requestObject == null )
            {
                if (isDebugEnabled)
                {
                    logger.debug(module, "ITracer_startTrace Request property is null on Type:" + controllerContext.GetType().FullName);
                }
                return;
            }

            Type requestObjectType = requestObject.GetType();
            if( requestObjectType.FullName != requestObjectExpectedType )
            {
               if (isDebugEnabled)
                {
                    logger.debug(module, String.Format("ITracer_startTrace Request is wrong type, expected {0}, but was {1}", requestObjectExpectedType, requestObjectType.FullName));
                }
                return;
            }

            object requestHeaders = Helper.GetProperty( requestObject, "Headers" );
            if (requestHeaders == null)
            {
                if (isDebugEnabled)
                {
                    logger.debug(module, "ITracer_startTrace Headers property is null on Type:" + requestObject.GetType().FullName);
                }
                return;
            }

            // The headers object is accepted only if it can be enumerated as name-to-values pairs;
            // anything else ends the start.
            IEnumerable<KeyValuePair<string,IEnumerable<string>>> headers = requestHeaders as IEnumerable<KeyValuePair<string,IEnumerable<string>>>;
            if( headers == null )
            {
                if (isDebugEnabled)
                {
                    logger.debug(module, "ITracer_startTrace Headers is not correct format, Type = " + requestHeaders.GetType().FullName);
                }
                return;
            }

            // The loop does not stop at a match, so each matching header with a non-empty first
            // value is processed in turn.
            foreach( KeyValuePair<string,IEnumerable<string>> header in headers )
            {
                // Ordinal, case-insensitive comparison: a header sent as "corid" is also matched.
                if( String.Equals(header.Key, SharedResources.CorrelationHeaderName, StringComparison.OrdinalIgnoreCase) )
                {
                    // Only the first value of the header is used; an empty or missing first value
                    // is treated as no header.
                    string xCorrelationValue = String.Empty;
                    using (IEnumerator<string> enumerator = header.Value.GetEnumerator())
                    {
                        if (enumerator.MoveNext())
                        {
                            xCorrelationValue = enumerator.Current;
                        }
                       if (!String.IsNullOrEmpty(xCorrelationValue))
                        {
                            if (isDebugEnabled)
                            {
                                logger.debug(module,
                                    String.Format(
                                        "ITracer_startTrace(..): read {0} from the Http header {1}",
                                        xCorrelationValue, SharedResources.CorrelationHeaderName));
                            }
                            CorrelationId tempId = new CorrelationId(xCorrelationValue);
                            // Runs only after a usable header value, so caller info is set only
                            // for requests that arrived with a correlation id.
                            AsyncLocalHelper.SetCallerInfoFromHeaderAsyncLocal(data, this.logger, module);
                            isCorrelationEstablished = true;
                        }
                    }
                }
            }
            // Reached after a full scan of readable headers; the new CorrelationId gives a fresh
            // correlation to requests that arrived without one.
            if (!isCorrelationEstablished)
            {
                CorrelationId idObj = new CorrelationId();
                if (isDebugEnabled)
                {
                    string msg = String.Format("ITracer_startTrace(..): Http header was null, created a new correlation: {0}", idObj.getCorrelationId());
                    logger.debug(module, msg);
                }
            }
        }

        /// <summary>
        /// Nothing happens at finish; the correlation chosen at start is not cleared here.
        /// </summary>
        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
        }


        /// <summary>
        /// Repeats the start's walk because only the invocation data is passed in; each failure
        /// returns without adding any parameter.
        /// </summary>
        public void IInvocationDataParameterCallback_addParameters(InvocationData data, com.melsabex.dotnetglue.java.util.MapGlue parameters)
        {
            bool isDebug = logger.isDebugEnabled(module);

            object controllerContext = data.getInvocationParameterAsObject(0);
            if (controllerContext == null)
            {
                if (isDebug)
                {
                    logger.debug(module, "ProcessUrl (for TT Params) controllerContext parameter is null");
                }
                return;
            }

            object requestObject = Helper.GetProperty( controllerContext, "Request" );
            if (requestObject == null)
            {
                if (isDebug)
                {
                    logger.debug(module, "ProcessUrl (for TT Params) Request property is null");
                }
                return;
            }

            Type requestObjectType = requestObject.GetType();
            if (requestObjectType.FullName != requestObjectExpectedType)
            {
                if (isDebug)
                {
                    logger.debug(module, String.Format("ProcessUrl (for TT Params) Request is wrong type, expected {0}, but was {1}", requestObjectExpectedType, requestObjectType.FullName));
                }
                return;
            }

            Uri uri = Helper.GetProperty( requestObject, "RequestUri" ) as Uri;
            if (uri == null)
            {
                if (isDebug)
                {
                    logger.debug(module, "ProcessUrl RequestUri property (on Request) is null");
                }
                return;           
            }

            // Example: a request for /orders/7?id=3 on host localhost, port 8080, over http gives
            // URL /orders/7, URL Query ?id=3 with its leading question mark, Server Name
            // localhost, Server Port 8080 and Scheme http.
            parameters.put( "URL", uri.LocalPath );
            // URL Query is left out when the request has no query.
            if( !String.IsNullOrEmpty(uri.Query) )
            {
                parameters.put("URL Query", uri.Query);
            }
            parameters.put("Server Name", uri.Host);
            parameters.put("Server Port", uri.Port.ToString());
            parameters.put("Scheme", uri.Scheme);
        }

        public override bool ITracerFactory_isShutoff()
        {
            return false;
        }

        public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
        {
            return ReentrancyLevel.kInstance;
        }

    }



}
