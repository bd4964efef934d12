/*
 * Frontend tracer for ASP.NET Core requests. When the first invocation parameter is present, it
 * reads Request.Path.Value and Request.QueryString.Value by reflection. It stores them as the
 * "URL" and "URL Query" ASP parameters together with that object, and marks the invocation as
 * having a frontend tracer. In every case it then starts the base trace. The tracer reports itself
 * as never shut off and as having no reentrancy level.
 */
using System;
using System.Reflection;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.util;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using com.melsabex.dotnetglue.extensions;

namespace com.melsabex.introscope.agent.tracer.aspnetcore
{
  public class AspNetCoreHttpFrontendTracer : FrontendTracer, ITracer
  {
    public AspNetCoreHttpFrontendTracer(
      IAgent agent,
      AttributeListing parameters,
      ProbeIdentification probe,
      object sampleTracedObject)
      : base(agent, parameters, probe, sampleTracedObject)
    {
    }

    public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
    {
      base.ITracer_finishTrace(tracerIndex, data);
    }

    public override void ITracer_startTrace(int tracerIndex, InvocationData data)
    {
      object requestObj = data.getInvocationParameterAsObject(0);
      if (requestObj != null)
      {
        PropertyInfo reqProp = requestObj.GetType().GetProperty("Request");
        object request = reqProp.GetValue(requestObj, null);
        PropertyInfo pathProp = request.GetType().GetProperty("Path");
        object path = pathProp.GetValue(request, null);
        string url = path.GetType().GetProperty("Value").GetValue(path, null) as string;

        PropertyInfo queryProp = request.GetType().GetProperty("QueryString");
        object query = queryProp.GetValue(request, null);
        string queryString = query.GetType().GetProperty("Value").GetValue(query, null) as string;

        HashMapGlue aspParams = new HashMapGlue();
        aspParams.put("URL", url);
        aspParams.put("URL Query", queryString);

        // The parameter object itself is passed along with the URL map.
        data.setASPSupport(requestObj, aspParams);

        // Set only when the request object was found; without a parameter the base trace still
        // runs, but without ASP data.
        data.setContainsFrontendTracer(true);
      }

      // go on with the rest to add metric data
      base.ITracer_startTrace(tracerIndex, data);
    }

    /// <summary>
    /// Always false, so this tracer never reports itself as shut off.
    /// </summary>
    public override Boolean ITracerFactory_isShutoff()
    {
      return false;
    }

    public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
    {
      return ReentrancyLevel.kNone;
    }
  }
}
