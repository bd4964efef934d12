/*
 * Resolves placeholders in metric names for ASP.NET Core requests. "{application}" becomes the
 * configured introscope.agent.application.name, or the agent name with ".exe" removed. "{url}"
 * becomes Request.Path.Value of the first invocation parameter, read by reflection. That value is
 * "/" when the path is empty and "Unknown URL" when there is no parameter.
 */
using System;
using System.Reflection;
using com.melsabex.util;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.spec.agent.jmx;
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.spec.server.beans.metrics;
using com.melsabex.introscope.spec.agent.beans.bizdef;
using com.melsabex.util.feedback;

namespace com.melsabex.introscope.agent.tracer.aspnetcore
{
  public class AspNetCoreHttpNameFormatter : INameFormatter
  {
    public const String kApplicationPlaceHolder = "{application}";
    public const String kURLPlaceHolder = "{url}";

    private readonly IAgent fAgent;
    private readonly urlgroup.URLGrouping urlGrouping;

    public AspNetCoreHttpNameFormatter(
        IAgent agent)
    {
      fAgent = agent;
      urlGrouping = urlgroup.URLGrouping.GetInstance(agent);
    }

    public String INameFormatter_format(String name, InvocationData data)
    {
      if (name != null)
      {
        // Each placeholder is resolved only when present, so names without "{url}" skip the
        // reflective lookup; e.g. "Apps|{application}|{url}" for application "Shop" and path
        // "/cart" becomes "Apps|Shop|/cart".
        if (name.IndexOf(kApplicationPlaceHolder, 0) >= 0)
        {
          name = StringUtils.replace(name, kApplicationPlaceHolder, getApplicationName(data));
        }

        if (name.IndexOf(kURLPlaceHolder, 0) >= 0)
        {
          name = StringUtils.replace(name, kURLPlaceHolder, getURL(data));
        }
      }

      return name;
    }

    private string getURL(InvocationData data)
    {
      string retVal = "Unknown URL";

      if (data.getInvocationParameterAsObject(0) != null)
      {
        var httpContext = data.getInvocationParameterAsObject(0);
        PropertyInfo reqProp = httpContext.GetType().GetProperty("Request");
        object request = reqProp.GetValue(httpContext, null);
        if (request != null)
        {
          PropertyInfo pathProp = request.GetType().GetProperty("Path");
          object path = pathProp.GetValue(request, null);
          string url = path.GetType().GetProperty("Value").GetValue(path, null) as string;
          
          // PathBase is read only for the trace log line and does not become part of the returned
          // URL.
          PropertyInfo basePathProp = request.GetType().GetProperty("PathBase");
          object basePath = basePathProp.GetValue(request, null);
          string baseUrl = basePath.GetType().GetProperty("Value").GetValue(basePath, null) as string;

          fAgent.IAgent_getModuleFeedback().trace(".net core request path: " + url + " base: " + baseUrl);

          retVal = url;
          // For example, a request at the application root with an empty path "" is reported as
          // "/".
          if (retVal == null || retVal.Length == 0)
          {
            // default to root when URL is not present to avoid any pattern weirdness
            retVal = "/";
          }
        }
      }

      return retVal;
    }

    private string getApplicationName(InvocationData data)
    {
      // get application name from agent configuration if it's there
      String retVal = fAgent.IAgent_getIndexedProperties().getProperty("introscope.agent.application.name");
      if (retVal != null && retVal.Length > 0)
        return retVal;
      // string.Replace removes every ".exe" occurrence, so an agent named "Shop.exe" gives "Shop".
      return fAgent.IAgent_getName().Replace(".exe", ""); // return the process name as the application name
    }
  }
}
