/*
 * Resolves the URI of an outgoing asynchronous HTTP call for the inherited name formatter. It
 * reads the request message from the first invocation parameter and the client's BaseAddress from
 * the invoked object, both through reflection helpers. getURI prefers the request's RequestUri: an
 * absolute one is returned as is, a relative one is combined with BaseAddress, and a missing one
 * falls back to BaseAddress alone. The static helper is shared with the synchronous formatter,
 * which calls it when the invoked object is not an HttpWebRequest.
 */
using System;

using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.common.util;
using com.melsabex.util.feedback;

namespace com.melsabex.introscope.agent.GenericHttpClient
{
    public class GenericAsyncHttpClientNameFormatter: GenericHttpClientNameFormatter
    {
        /// <summary>
        /// Logging category for the static helper, which has no instance logger and so takes the
        /// caller's channel.
        /// </summary>
        private static readonly Module module = new Module("GenericAsyncHttpClientNameFormatter");

        public GenericAsyncHttpClientNameFormatter(IAgent agent) : base(agent)
        {
        }

        private Uri GetRequestURI(InvocationData data)
        {
            return GetUriFromHttpRequestMessage(data, logger);
        }

        /// <summary>
        /// Static so the base formatter can call it without an instance. Returns null when the
        /// first parameter is absent or when its RequestUri does not come back as a Uri.
        /// </summary>
        public static Uri GetUriFromHttpRequestMessage(InvocationData data, IModuleFeedbackChannel logger)
        {
            bool isDebugEnabled = logger.isDebugEnabled(module);
            System.Object httpReqMessage = data.getInvocationParameterAsObject(0);
            if (httpReqMessage == null)
            {
                if (isDebugEnabled) {
                    string msg = String.Format("Unable to get HttpWebRequest object, invocation parameter is {0}",
                              data.getInvocationObject().GetType().Name);
                    logger.debug(module, msg);
                }
                return null;
            }

            // Any request object whose RequestUri property yields a Uri works here; a value of
            // another type becomes null through the as cast.
            Uri reqUri = Helper.GetProperty(httpReqMessage, "RequestUri") as Uri;
            if (reqUri == null) {
                if (isDebugEnabled)
                {
                    string msg = String.Format("Uri obtained from HttpRequestMessage is NULL! httpReqMessage type = {0}", httpReqMessage.GetType());
                    logger.debug(module, msg);
                }
            }
            return reqUri;
        }

        private Uri GetBaseURI(InvocationData data)
        {
            // The client's base address is read from the invoked object and passed on to the
            // caller even when it is null.
            Uri baseUri = Helper.GetProperty(data.getInvocationObject(), "BaseAddress") as Uri;
            if (baseUri == null && isDebugEnabled)
            {
                string msg = String.Format("Uri obtained from HttpClient is NULL! type = {0}", data.getInvocationObject().GetType());
                logger.debug(module, msg);
            }
            return baseUri;
        }

        protected override Uri getURI(InvocationData data)
        {
            Uri reqUri = GetRequestURI(data);
            Uri baseUri = null;
            if (reqUri == null)
            {
                baseUri = GetBaseURI(data);
                return baseUri;
            }
            // If absolute return it
            if (reqUri.IsAbsoluteUri) {
                return reqUri;
            }
            baseUri = GetBaseURI(data);
            return new System.Uri(baseUri, reqUri);
        }
    }
}
