/*
 * Reads a correlation ID from an incoming Web API request's headers when the traced call starts,
 * and creates a new CorrelationId if no usable header is found. It also registers itself as the
 * invocation's parameter callback, so that later, when trace parameters are gathered, it adds the
 * request URL parts. Both paths take invocation parameter 0 as the controller context and read its
 * Request property. They go on only if that Request's full type name is exactly
 * System.Net.Http.HttpRequestMessage. Finishing a trace does nothing, the tracer never reports
 * itself shut off, and it uses instance-level reentrancy.
 */
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.trace;
using System;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.util.feedback;
using com.melsabex.introscope.agent.common.util;
using com.melsabex.util.properties;
using System.Collections.Generic;
using System.Collections;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.agent.util;

namespace com.melsabex.introscope.agent.WebAPI
{
    public class WebApiCorrelationTracer : BlamePointTracer, IInvocationDataParameterCallback
    {
        static readonly Module module = new Module("WebApiCorrelationTracer");
        private readonly IModuleFeedbackChannel logger;
        /// <summary>
        /// Compared by full type name string, so a subclass of HttpRequestMessage has a different
        /// FullName and is rejected.
        /// </summary>
        private static string requestObjectExpectedType = "System.Net.Http.HttpRequestMessage";

        public WebApiCorrelationTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
            logger = agent.IAgent_getModuleFeedback();
            
        }
        /// <summary>
        /// Refreshed at the start of every trace, so a change in the module's debug level takes
        /// effect on the next call.
        /// </summary>
        bool isDebugEnabled;

        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            //Read Correlation and store it
            isDebugEnabled = logger.isDebugEnabled(module);
            // Registered before any of the checks below, so the URL parameters callback stays in
            // place even when this method returns early.
            data.setParameterCallback(this);

            bool callerInfoFound = false;

            // Each early return from here down also skips the fallback at the end, so no new
            // CorrelationId is created when the request cannot be read.
            object controllerContext = data.getInvocationParameterAsObject(0);
            if (controllerContext == null)
            {
                logger.debug(module, "ITracer_startTrace controllerContext parameter is null");
                return;
            }

            var request = Helper.GetProperty(controllerContext, "Request");
            if (request == null)
            {

                if (isDebugEnabled)
                {
                    logger.debug(module, "ITracer_startTrace Request property is null on Type:" + controllerContext.GetType().FullName);
                }
                return;
            }

            Type type = request.GetType();
            if (type.FullName != requestObjectExpectedType)
            {
                if (isDebugEnabled)
                {
                    logger.debug(module, string.Format("ITracer_startTrace Request is wrong type, expected {0}, but was {1}", requestObjectExpectedType, type.FullName));
                }
                return;
            }

            object headers = Helper.GetProperty(request, "Headers");
            if (headers == null)
            {
                if (isDebugEnabled)
                {
                    logger.debug(module, "ITracer_startTrace Headers property is null on Type:" + request.GetType().FullName);
                }
                return;
            }
            // Headers must enumerate as pairs of a name and a sequence of values; any other shape
            // ends the method without creating a correlation.
            var messageHeaders = headers as IEnumerable<KeyValuePair<string, IEnumerable<string>>>;
            if (messageHeaders == null)
            {
                if (isDebugEnabled)
                {
                    logger.debug(module, "ITracer_startTrace Headers is not correct format, Type = " + headers.GetType().FullName);
                }
                return;
            }

            foreach (KeyValuePair<string, IEnumerable<string>> header in messageHeaders)
            {
                // Header names are compared with case-insensitive string equality. Only the first
                // value of a matching header is used, and an empty first value counts as not
                // found.
                if(string.Equals(header.Key, SharedResources.CorrelationHeaderName, StringComparison.OrdinalIgnoreCase))
                {
                    string headerValue = string.Empty;
                    // The using block disposes the values enumerator after its first value has
                    // been read.
                    using (IEnumerator<string> itr = header.Value.GetEnumerator())
                    {
                        if (itr.MoveNext())
                        {
                            headerValue = itr.Current;
                        }
                        if (!string.IsNullOrEmpty(headerValue))
                        {
                            if (isDebugEnabled)
                            {
                                logger.debug(module, string.Format("ITracer_startTrace(..): read {0} from the Http header {1}",
                                                headerValue, SharedResources.CorrelationHeaderName));
                            }
                            // Builds a CorrelationId from the header value, then records caller
                            // info through AsyncLocalHelper for this invocation.
                            new CorrelationId(headerValue);
                            AsyncLocalHelper.SetCallerInfoFromHeaderAsyncLocal(data, this.logger, module);

                            // The loop does not stop here, so each matching header entry with a
                            // non-empty first value repeats these steps.
                            callerInfoFound = true;                 
                        }
                    }
                }
            }

            // Reached only when every check above passed but no matching header had a non-empty
            // first value; the correlation is then built with no argument.
            if (!callerInfoFound)
            {
                var correlation = new CorrelationId();
                if (isDebugEnabled)
                {
                    var msg = string.Format("ITracer_startTrace(..): Http header was null, created a new correlation: {0}",
                        correlation.getCorrelationId());
                    logger.debug(module, msg);
                }
            }
        }

        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
        }

        /// <summary>
        /// Gets only the invocation data, so it repeats the same context, Request and type checks
        /// as the start method rather than reusing anything from it.
        /// </summary>
        public void IInvocationDataParameterCallback_addParameters(InvocationData data, MapGlue parameters)
        {
            bool localisDebugEnabled = logger.isDebugEnabled(module);
            object controllerContext = data.getInvocationParameterAsObject(0);
            if (controllerContext == null)
            {
                if (localisDebugEnabled)
                {
                    logger.debug(module, "ProcessUrl (for TT Params) controllerContext parameter is null");
                }
                return;
            }

            var request = Helper.GetProperty(controllerContext, "Request");
            if (request == null)
            {

                if (localisDebugEnabled)
                {
                    logger.debug(module, "ProcessUrl (for TT Params) Request property is null");
                }
                return;
            }
            Type type = request.GetType();
            if (type.FullName != requestObjectExpectedType)
            {
                if (localisDebugEnabled)
                {
                    logger.debug(module, string.Format("ProcessUrl (for TT Params) Request is wrong type, expected {0}, but was {1}", 
                        requestObjectExpectedType, type.FullName));
                }
                return;
            }

            var uri = Helper.GetProperty(request, "RequestUri") as Uri;
            if (uri == null)
            {
                if (localisDebugEnabled)
                {
                    logger.debug(module, "ProcessUrl RequestUri property (on Request) is null");
                }
                return;
            }

            parameters.put("URL", uri.LocalPath);
            if (!string.IsNullOrEmpty(uri.Query))
            {
                parameters.put("URL Query", uri.Query);
            }
            parameters.put("Server Name", uri.Host);
            // When the URI has no explicit port, Uri.Port gives the scheme's default, for example
            // 80 for http.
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
