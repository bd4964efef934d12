using System;
using com.melsabex.util.feedback;
using com.melsabex.util;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.common.util;

namespace com.melsabex.introscope.agent.GenericHttpClient
{
   /// <summary>
   /// Class to determine the backend name to be reported to Enterprise Manager for Async HttpClient backend metric.
   /// </summary>
   public class GenericAsyncHttpClientNameFormatter : GenericHttpClientNameFormatter
   {
      static readonly private Module module = new Module("GenericAsyncHttpClientNameFormatter");

      /// <summary>
      /// constructor
      /// </summary>
      /// <param name="agent"></param>
      public GenericAsyncHttpClientNameFormatter(IAgent agent) : base(agent) { }

      /// <summary>
      /// Async requests store HttpRequestMessage object in the invocation data.
      /// Different net versions use different constructor signatures, which in its turn leads to different HttpRequestMessage object.
      /// </summary>
      /// <param name="data"></param>
      /// <returns></returns>
      private Uri GetRequestURI(InvocationData data)
      {
        return GetUriFromHttpRequestMessage(data, logger);
      }

      /// <summary>
      /// Reads parameter 0 of the intercepted call as the request message and its RequestUri
      /// property by reflection. Returns null when either is missing; debug text is built only when
      /// debug logging is on.
      /// </summary>
      public static Uri GetUriFromHttpRequestMessage(InvocationData data, IModuleFeedbackChannel logger)
      {
        var isDebugEnabled = logger.isDebugEnabled(module);
        var httpReqMessage = data.getInvocationParameterAsObject(0);
        string debugString;
        if (httpReqMessage == null)
        {
          if (isDebugEnabled)
          {
            debugString = 
              String.Format("Unable to get HttpWebRequest object, invocation parameter is {0}", data.getInvocationObject().GetType().Name);
            logger.debug(module, debugString);
          }
          return null;
        }

        Uri requestUri = Helper.GetProperty(httpReqMessage, "RequestUri") as Uri;
        if (requestUri == null && isDebugEnabled)
        {
          debugString = String.Format("Uri obtained from HttpRequestMessage is NULL! httpReqMessage type = {0}", httpReqMessage.GetType());
          logger.debug(module, debugString);
        }

        return requestUri;
      }

      private Uri GetBaseURI(InvocationData data)
      {
        // HttpClient.BaseAddress
        Uri retVal = Helper.GetProperty(data.getInvocationObject(), "BaseAddress") as Uri;

        if (retVal == null && isDebugEnabled)
        {
          var debugStr = String.Format("Uri obtained from HttpClient is NULL! type = {0}", data.getInvocationObject().GetType());
          logger.debug(module, debugStr);
        }

        return retVal;
      }

      protected override Uri getURI(InvocationData data)
      {
        // Resolution order: an absolute request URI wins, a relative one is joined to
        // HttpClient.BaseAddress, and when there is no request URI at all the base address alone
        // is reported (possibly null).
        Uri requestUri = GetRequestURI(data);

        if (requestUri == null)
        {
          return GetBaseURI(data);
        }

        if (requestUri.IsAbsoluteUri)
        {
          return requestUri;
        }

        var baseUrl = GetBaseURI(data);
        return new Uri(baseUrl, requestUri);
      }
   }
}
