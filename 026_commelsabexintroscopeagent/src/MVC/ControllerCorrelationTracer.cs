/*
 * Reads the correlation header of an incoming controller request at the start of each call. It
 * builds a CorrelationId from the header, or builds one without an argument when the header is
 * missing. When the header was found, it copies caller information into async-local storage. It
 * also registers itself as the invocation's parameter callback, which adds the request URL, query,
 * host, port and scheme to the trace parameters. Headers are read as a WebHeaderCollection or as
 * an ASP.NET Core IHeaderDictionary. Finish does nothing.
 */
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
 using System.Collections.Specialized;
 using Microsoft.AspNetCore.Http;
 using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.agent.common.util;
using com.melsabex.introscope.agent.util;
using com.melsabex.dotnetglue.java.util;
using System.Net;
using BlamePointTracer = com.melsabex.introscope.agent.trace.hc2.BlamePointTracer;
using Helper = com.melsabex.introscope.agent.common.util.Helper;

namespace com.melsabex.introscope.agent.MVC
{
  public class ControllerCorrelationTracer : BlamePointTracer , IInvocationDataParameterCallback
  {
    private static readonly Module module = new Module("ControllerCorrelationTracer");
    private readonly IModuleFeedbackChannel logger;
    /// <summary>
    /// Refreshed from the module's debug setting at every start; the parameter callback reads the
    /// setting again for itself.
    /// </summary>
    bool isDebugEnabled;
    public ControllerCorrelationTracer(IAgent agent,
      AttributeListing parameters,
      ProbeIdentification probe,
      object sampleTracedObject)
      : base(agent, parameters, probe, sampleTracedObject)
    {
      logger = agent.IAgent_getModuleFeedback();
    }

    public override void ITracer_startTrace(int tracerIndex, InvocationData data)
    {
      ProbeIdentification id = data.getProbeInformation().getProbeIdentification();
      isDebugEnabled = logger.isDebugEnabled(module);

      // Registered before the header search, so the callback is in place for every call whatever
      // the search finds.
      data.setParameterCallback(this);
      bool foundCorrelationKey = false;

      var context = Helper.GetRequestFromCacheOrViaReflection(data);
      if (context == null)
      {
        if (isDebugEnabled)
        {
           string report = $"ITracer_startTrace(..): null requestObject for invocationObject {data.getInvocationObject().GetType()}";
           logger.debug(module, report);
        }
      }
      else
      {
          // Headers is read by reflection, and its runtime type decides which branch below reads
          // the correlation value.
          var obj = Helper.GetProperty(context, "Headers");
          if (obj == null) 
          {
            if (isDebugEnabled)
              logger.debug(module, $"ITracer_startTrace(..): null Headers");
          } 
          else
          {
            string value = null;

            // WebHeaderCollection is tried first and IHeaderDictionary only when that cast fails;
            // if neither matches, value stays null and the header counts as not found.
            WebHeaderCollection whc = obj as WebHeaderCollection;
            if (whc != null)
            {
              value = whc[SharedResources.CorrelationHeaderName];
              if (isDebugEnabled)
                logger.debug(module, $"ITracer_startTrace(..): read {value} from the Http header NameValueCollection {SharedResources.CorrelationHeaderName}");

            }
            else
            {
              if (isDebugEnabled)
              {
                string report = $"ITracer_startTrace(..): headersObject is {obj.GetType().FullName} expected NameValueCollection";
                logger.debug(module, report);
              }

              Microsoft.AspNetCore.Http.IHeaderDictionary _headers = obj as Microsoft.AspNetCore.Http.IHeaderDictionary;
              if (_headers != null)
              {
                value = (string)_headers[SharedResources.CorrelationHeaderName];
                if (isDebugEnabled)
                  logger.debug(module, $"ITracer_startTrace(..): read {value} from the Http header IHeaderDictionary {SharedResources.CorrelationHeaderName}");
              }
            }

            // An empty header value is treated the same as a missing one.
            if (!string.IsNullOrEmpty(value))
            {
              var key = new CorrelationId(value);
              if (isDebugEnabled)
              {
                logger.debug(module, "CorreclationId found in header for method [" + id.getProbeMethodName() + "], CorrelationId: " + key.getCorrelationId());
              }
              foundCorrelationKey = true;
            }
          }
      }

      // Only a found header leads to the async-local caller info being set.
      if (!foundCorrelationKey)
      {
        var key = new CorrelationId();
        if (isDebugEnabled)
        {
          logger.debug(module, "CorreclationId not found in header for method [" + id.getProbeMethodName() + "]");
        }
      }
      else
      {
        AsyncLocalHelper.SetCallerInfoFromHeaderAsyncLocal(data, logger, module);
      }
    }

    public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
    {
    }

    public void IInvocationDataParameterCallback_addParameters(InvocationData data, MapGlue parameters)
    {
      bool enabled = logger.isDebugEnabled(module);
      var requestUrl = Helper.GetUrl(data, logger, module, enabled);
      // When no URL can be obtained, no parameters are added.
      if (requestUrl == null)
      {
        logger.debug(module, "ControllerCorrelationTracer::IInvocationDataParameterCallback_addParameters() - url is null; skip processing url for parameters.");
        return;
      }
      parameters.put("URL", requestUrl.LocalPath);
      if (!string.IsNullOrEmpty(requestUrl.Query))
      {
        parameters.put("URL Query", requestUrl.Query);
      }
      parameters.put("Server Name", requestUrl.Host);
      parameters.put("Server Port", requestUrl.Port.ToString());
      parameters.put("Scheme", requestUrl.Scheme);
    }

    /// <summary>
    /// Never reports itself as shut off, so it stays active for every call.
    /// </summary>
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
