/*
 * Reports HTTP error responses for calls made through HttpWebRequest. It reads the response the
 * request holds in its "_HttpResponse" field through Helper.GetField. buildErrorMessage and
 * getStatusCode both rely on TryToGetResponseStatusCode. That method returns null when the
 * invocation object is not an HttpWebRequest or when the field does not hold an HttpWebResponse.
 * The errors metric name is built by running the tracer's formatted name through a name formatter
 * chosen once in the constructor and appending ":Errors Per Interval".
 */
using System;
using System.Net;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.common.util;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;

namespace com.melsabex.introscope.agent.GenericHttpClient
{
    public class GenericHttpClientErrorCodeTracer : HTTPErrorCodeReporter
    {
        private static readonly Module module = new Module("GenericHttpClientErrorCodeTracer");
        /// <summary>
        /// The default formatter stays in place unless a formatter class name is configured and
        /// loads successfully.
        /// </summary>
        private readonly INameFormatter nameFormatter = ATracerFactory.kDefaultFormatter;
        private bool isDebugEnabled;

        //----------------------------------------------------------------------------

        public GenericHttpClientErrorCodeTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject) :            
            base(agent, parameters, probe, sampleTracedObject)
        {            
            // The logger field comes from the base class; it is set here before any use below.
            logger = agent.IAgent_getModuleFeedback();
            // With no formatter configured or loadable, kDefaultFormatter is used, both when
            // the key is absent and when the load fails.
            String className = getParameter(ITracerFactory_Fields.kNameFormatterKey);
            if (className != null)
            {
                // A null result means the class could not be loaded; the code then warns and falls
                // back to the default formatter.
                nameFormatter = base.getAgent().IAgent_getTracerAdministrator().loadNameFormatter(className);
                if (nameFormatter == null)
                {
                    logger.warn(module, "Could not load name formatter " + className);
                    nameFormatter = ATracerFactory.kDefaultFormatter;
                }
                else
                {
                    if(logger.isDebugEnabled(module))
                    {
                        logger.debug(module, "Successfully loaded nameformatter: " + className);

                    }
                }
            }
            else
            {
                // A missing key is only a warning, and the default formatter is kept.
                logger.warn(module, "No setting found for key: " + ITracerFactory_Fields.kNameFormatterKey);
            }
        }

        //----------------------------------------------------------------------------

        // Build error message to track errors on the metric monitor viewer, return null if no error code is present
        protected override String buildErrorMessage(InvocationData data)
        {
            HttpStatusCode? statusCode = TryToGetResponseStatusCode(data, "FinishTrace");

            // Missing responses and codes below FirstRealHttpError yield null, which means no
            // error is reported.
            if (!statusCode.HasValue || (int)statusCode.Value < FirstRealHttpError)
            {
                return null;
            }

            // The enum name follows the number, so NotFound becomes "404 - NotFound". A code with
            // no named member prints its number twice, for example "599 - 599".
            return string.Format("{0} - {1}", (int)statusCode.Value, statusCode.Value );
        }
        
        protected override HttpStatusCode? getStatusCode(InvocationData data)
        {
            logger.debug(module, "getStatusCode() called");
            return TryToGetResponseStatusCode(data, "getStatusCode");
        }
        
        private HttpStatusCode? TryToGetResponseStatusCode(InvocationData data, string location)
        {
            // Refreshed on every call because both entry points go through here.
            isDebugEnabled = logger.isDebugEnabled(module);
            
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

            // This field has no value until a response exists, so the as-cast below also yields
            // null then.
            Object o = Helper.GetField(request, "_HttpResponse");
            
            HttpWebResponse responseObject = o as HttpWebResponse;
            if (responseObject == null)
            {            
                if (isDebugEnabled)
                {
                    string message = string.Format("{0} - Unable to get HttpWebResponse, object is {1}", location, o == null ? "<NULL>" : o.GetType().Name);
                    logger.debug(module, message);
                }

                return null;
            }

            return responseObject.StatusCode;
        }
        
        protected override String getErrorsMetricName(String component, InvocationData data)
        {
            // The component argument is not used; the name comes from the formatter applied to
            // getFormattedName().
            string format = nameFormatter.INameFormatter_format(getFormattedName(), data);

            return format + ":" + "Errors Per Interval";
        }

    }
    }
