/*
 * Supports tracing of ASP.NET Core controllers. AspNetControllerFacade wraps a controller object
 * and exposes its controller type, controller name, action name and request path. Each value is
 * read through reflection on first access and cached, with "unknown" when it cannot be found.
 * CommonControllerFrontendTracer creates a new facade for the invoked controller in each start
 * trace and hands it to the trace message. Its finish does nothing, and the factory hands out the
 * same instance for every tracer index.
 */
using System.Reflection;
using System.Collections.Generic;
using com.melsabex.util;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.aspnet;
using com.melsabex.introscope.agent.trace.common;
using com.melsabex.introscope.agent.common.util;
using com.melsabex.introscope.agent.trace.facade;
using com.melsabex.introscope.agent.trace.mvc;

namespace com.melsabex.introscope.agent.MVC.mpa
{
  /**
   * <summary>MVC specific facade implementation that exposes fields we may need with the correct types.</summary>
   */
  public class AspNetControllerFacade : FrameworkFacadeBase
  {
    public AspNetControllerFacade(object obj) : base(obj) { }

    const string kAspNetCoreRouteAttributeType = "Microsoft.AspNetCore.Mvc.RouteAttribute";

    /// <summary>
    /// "WebAPI" when Helper.GetAttribute finds the ASP.NET Core RouteAttribute on the controller
    /// type, "MVC" when it does not, and "unknown" when there is no framework object.
    /// </summary>
    public string ControllerType
    {
      get
      {
        if (fControllerType == null)
        {
          fControllerType = "unknown";
          if (FrameworkObject != null)
          {
            object routeAttribute = Helper.GetAttribute(FrameworkObject.GetType(), kAspNetCoreRouteAttributeType);
            fControllerType = routeAttribute == null ? "MVC" : "WebAPI";
          }
        }
        return fControllerType;
      }
    }

    public string ControllerName
    {
      get
      {
        if (fControllerName == null)
        {
          if (RouteData.TryGetValue("controller", out object cnObj))
          {
            // A route value that is not a string yields null here, so the field stays uncached and
            // the lookup is repeated on the next read.
            fControllerName = cnObj as string;
          }
          else
          {
            fControllerName = "unknown";
          }
        }
        return fControllerName;
      }
    }

    public string ActionName
    {
      get
      {
        if (fActionName == null)
        {
          if (RouteData.TryGetValue("action", out object anObj))
          {
            fActionName = anObj as string;
          }
          else
          {
            fActionName = "unknown";
          }
        }
        return fActionName;
      }
    }

    public string Url
    {
      get
      {
        if (fUrl == null)
        {
          // Reads Request.Path.Value through reflection; a missing link or a non-string result
          // leaves the value "unknown".
          if (ReflectionUtil.GetProperty(FrameworkObject, new string[] { "Request", "Path", "Value" }) is string url1)
          {
            fUrl = url1;
          }

          if (fUrl == null)
          {
            fUrl = "unknown";
          }
        }
        return fUrl;
      }
    }

    IDictionary<string, object> RouteData
    {
      get
      {
        if (fRouteData == null)
        {
          object routeData = ReflectionUtil.GetProperty(FrameworkObject, new string[] { "RouteData" });
          if (routeData != null)
          {
            fRouteData = ReflectionUtil.GetProperty(routeData, new string[] { "Values" }) as IDictionary<string, object>;
          }

          // A missing RouteData or a Values property that is not an IDictionary falls back to the
          // shared empty dictionary, so the name lookups yield "unknown".
          if (fRouteData == null)
          {
            fRouteData = kEmptyRouteData;
          }
        }
        return fRouteData;
      }
    }

    static Dictionary<string, object> kEmptyRouteData = new Dictionary<string, object>();
    IDictionary<string, object> fRouteData;
    string fControllerType, fControllerName, fActionName, fUrl;
  }

  public class CommonControllerFrontendTracer : ICommonTracer, ICommonTracerFactory
  {
    IAgent fAgent;

    public CommonControllerFrontendTracer(IAgent agent)
    {
      fAgent = agent;
    }

    public void ICommonTracer_startTrace(ICallData callData, ITraceMessage m)
    {
      object controller = callData.InvocationObject;

      AspNetControllerFacade facade = new AspNetControllerFacade(controller);
      m.SetFacade(facade);
    }

    public void ICommonTracer_finishTrace(ICallData callData, ITraceMessage m)
    {
    }

    /// <summary>
    /// One instance serves every tracer index because it keeps no per-call state, so there is
    /// nothing to release.
    /// </summary>
    public ICommonTracer ICommonTracerFactory_allocateTracer(int tracerIndex, ITraceMessage message)
    {
      return this;
    }

    public void ICommonTracerFactory_releaseTracer(int tracerIndex, ICommonTracer tracer)
    {
    }

    public com.melsabex.util.properties.AttributeListing ICommonTracerFactory_Parameters { get; set; }
  }
}
