/*
 * Reports HTTP client errors for HttpWebRequest calls. A response status of 400 or above becomes
 * an error message, and the errors metric is named through a formatter chosen by configuration.
 * The constructor loads the formatter class named by the name-formatter parameter and keeps the
 * default formatter when the key is missing or loading fails. Both getStatusCode and
 * buildErrorMessage go through TryToGetResponseStatusCode, which reads the response the request
 * already holds in a private field and returns null whenever the request or that response is not
 * available.
 */
using System;
using System.Net;
using System.Reflection;

using com.melsabex.util.feedback;
using com.melsabex.introscope.agent.trace;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.util.properties;
using com.melsabex.introscope.agent.common.util;
using Module = com.melsabex.util.feedback.Module;

namespace com.melsabex.introscope.agent.GenericHttpClient
{
    public class GenericHttpClientErrorCodeTracer : HTTPErrorCodeReporter
    {
        private static readonly Module module = new Module("GenericHttpClientErrorCodeTracer");
        private bool isDebugEnabled;
        /// <summary>
        /// Default formatter; the constructor replaces it only when a configured class loads
        /// successfully.
        /// </summary>
        private readonly INameFormatter nameFormatter = ATracerFactory.kDefaultFormatter;

        public GenericHttpClientErrorCodeTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, System.Object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
            logger = agent.IAgent_getModuleFeedback();
            // A null value means the key is not configured; a warning is logged and the default
            // formatter stays in place.
            string nameFormatterClass = getParameter(ITracerFactory_Fields.kNameFormatterKey);
            if (nameFormatterClass != null)
            {
                // When loading fails the default formatter is kept.
                INameFormatter loadedFormatter = getAgent().IAgent_getTracerAdministrator().loadNameFormatter(nameFormatterClass);
                if (loadedFormatter == null)
                {
                    logger.warn(module, "Could not load name formatter " + nameFormatterClass);
                }
                else
                {
                    nameFormatter = loadedFormatter;
                    if (logger.isDebugEnabled(module))
                        logger.debug(module, "Successfully loaded nameformatter: " + nameFormatterClass);
                }
            }
            else
            {
                logger.warn(module, "No setting found for key: " + ITracerFactory_Fields.kNameFormatterKey);
            }
        }

        protected override String buildErrorMessage(InvocationData data)
        {
            HttpStatusCode? statusCode = TryToGetResponseStatusCode(data, "FinishTrace");
            // Statuses below 400 (BadRequest) count as success and produce no message; a missing
            // status is handled the same way.
            if (!statusCode.HasValue || statusCode.Value < HttpStatusCode.BadRequest)
            {
                return null;
            }
            // Example: a 404 response gives "404 - NotFound", the numeric code followed by the
            // enum name.
            return String.Format("{0} - {1}", (int)statusCode.Value, statusCode.Value);
        }

        protected override HttpStatusCode?
            getStatusCode(InvocationData data)
        {
            logger.debug(module, "getStatusCode() called");
            return TryToGetResponseStatusCode(data, "getStatusCode");
        }

        private HttpStatusCode? TryToGetResponseStatusCode(InvocationData data, string location)
        {
            // Refreshed on every lookup so debug logging follows the current log level; the shared
            // field is updated as a side effect.
            isDebugEnabled = logger.isDebugEnabled(module);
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

            // Avoid exception when trying get response during  reflection
            Object httpResponse = Helper.GetField(httpWebRequest, "_HttpResponse");
            var httpWebResponse = httpResponse as HttpWebResponse;
            if (httpWebResponse == null)
            {
                if (isDebugEnabled)
                {
                    string msg = String.Format("{0} - Unable to get HttpWebResponse, object is {1}", location,
                                               httpResponse == null ? "<NULL>" : httpResponse.GetType().Name);
                    logger.debug(module, msg);
                }
                return null;
            }
            return httpWebResponse.StatusCode;
        }

        override protected string getErrorsMetricName(string component, InvocationData data)
        {
            // The probe's formatted name goes through the configured formatter before the suffix
            // is added. Example: if the formatter turns "Backends|{host}" into
            // "Backends|shop.local", the metric is "Backends|shop.local:Errors Per Interval".
            String formattedName = nameFormatter.INameFormatter_format(getFormattedName(), data);
            return formattedName + ":" + "Errors Per Interval";
        }
    }
}
