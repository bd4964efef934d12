/*
 * Captures an MVC request and response while business-transaction recording sessions exist, and on
 * finish sends one recorded component to each session whose filters match the request. Start
 * resets the thread-local recording data, finds the HttpRequest and HttpResponse, and keeps them
 * in a BizRecordingDataWrapper held on the instance. Finish reads that wrapper back, so start must
 * run before finish on the same instance. The session map comes from whoever created the tracer
 * and is only read here. Both methods do nothing while it is empty. Failures go to the debug
 * feedback channel rather than being thrown.
 */
using System;
using System.Text;
using System.Threading;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.bizrecording;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util.feedback;
using com.melsabex.introscope.spec.common.bizrecording;
using com.melsabex.introscope.spec.server.beans.bizrecording;
using com.melsabex.isengard.messageprimitives;
using com.melsabex.isengard.messageprimitives.service;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using System.Web;
using com.melsabex.introscope.agent.common.util;
using Helper = com.melsabex.introscope.agent.common.util.Helper;

namespace com.melsabex.introscope.agent.MVC
{
  public class BizRecordingMVCTracerInstance : ITracer
  {
    private static readonly Module module = new Module("BizRecordingMVCTracerInstance");

    private readonly IAgent fAgent;
    private readonly IModuleFeedbackChannel fFeedback;
    private readonly MapGlue fSessions;

    /// <summary>
    /// Set by ITracer_startTrace and read by ITracer_finishTrace; null until a start succeeds.
    /// </summary>
    private BizRecordingDataWrapper fWrapper;

    public BizRecordingMVCTracerInstance(IAgent agent, MapGlue sessions)
    {
      fAgent = agent;
      fFeedback = fAgent.IAgent_getModuleFeedback();
      fSessions = sessions;

      fWrapper = null;
    }

    public virtual void ITracer_startTrace(int tracerIndex, InvocationData data)
    {
      // The reset runs before the empty-session check, so thread-local data from an earlier
      // request is cleared even when nothing will be recorded.
      BizRecordingDataWrapper.resetThreadLocalData();

      if (fSessions.size() == 0)
      {
        return;
      }

      try
      {
        var context = Helper.GetRequestFromCacheOrViaReflection(data);

        HttpRequest request = context as HttpRequest;
        // When the cached object is not an HttpRequest itself, its _httpRequest field is tried; if
        // that also fails, request stays null and is passed on as null.
        if (request == null)
        {
          var _httpRequest = Helper.GetField(context, "_httpRequest");
          request = _httpRequest as HttpRequest;
        }

        var context1 = Helper.GetResponseFromCacheOrViaReflection(data);
        HttpResponse response = context1 as HttpResponse;
        if (response == null)
        {
          var _httpResponse = Helper.GetField(context1, "_httpResponse");
          response = _httpResponse as HttpResponse;
        }

        // An exception while locating the objects leaves fWrapper unchanged and is only logged.
        fWrapper = new BizRecordingDataWrapper(data, request, response);
      }
      catch (Exception e)
      {
        fFeedback.debug(module, "Failed to start recording in BizRecordingTracer", e);
      }
    }

    public virtual void ITracer_finishTrace(int tracerIndex, InvocationData data)
    {
      if (fSessions.size() == 0)
      {
        return;
      }
      ProcessBizDefRecording(fSessions, fWrapper, fFeedback);
    }

    private static void ProcessBizDefRecording(MapGlue sessions, BizRecordingDataWrapper wrapper,
      IModuleFeedbackChannel feedback)
    {

      // Built on the first matching session and then reused, so every matching session receives
      // the same component object and the wrapper getters run once.
      BizTransactionRecordedComponent component = null;

      try
      {
        string client = wrapper.getRemoteAddress();
        string language = wrapper.getAcceptLanguage();

        IteratorGlue it = sessions.entrySet().iterator();
        while (it.hasNext())
        {
          MapEntryGlue entry = (MapEntryGlue) it.next();
          BizRecordingSession session = (BizRecordingSession) entry.getValue();

          // Each session is matched on client address and Accept-Language; with three sessions
          // where the first and third match, the component is built during the first and sent to
          // both.
          if (session.matches(client, language))
          {
            if (component == null)
            {
              component = new BizTransactionRecordedComponent();
              component.setName(wrapper.getName());
              component.setPathParams(wrapper.getPath());
              component.setRecordingDate(wrapper.getRecordingDate());
              component.setServerIPAddress(wrapper.getServerAddress());
              component.setServerPort(wrapper.getServerPort());
              component.setRequestHeader(wrapper.getRequestHeader());
              component.setRequestBody(wrapper.getRequestBody());
              component.setResponseHeader(wrapper.getResponseHeader());
              component.setResponseBody(wrapper.getResponseBody());
            }
            // A matching session without a connector still causes the component to be built but is
            // sent nothing.
            if (session.getConnector() != null)
            {
              // A failing session is logged and the next ones still get the component.
              try
              {
                IEMBizRecordingServiceCallback callback =
                  (IEMBizRecordingServiceCallback) session.getConnector().getInterface();
                callback.recordComponent(session.getSessionId(), component);
              }
              catch (ConnectionException e)
              {
                feedback.debug(module, "Failed to record in ProcessBizDefRecording", e);
              }
              catch (ServiceException e)
              {
                feedback.debug(module, "Failed to record in ProcessBizDefRecording", e);
              }
            }
          }
          else if (feedback.isDebugEnabled())
          {
            // Both request values are shown next to the session's filters so the mismatch can be
            // read from the debug log.
            StringBuilder buffer = new StringBuilder();

            buffer.Append("BizRecording component rejected").Append("\nAddress=").Append(client)
              .Append(" vs ClientIPFilter=").Append(session.getClientIpFilter()).Append("\nLanguage=")
              .Append(language).Append(" vs LanguageFilter=").Append(session.getLanguageFilter()).Append('\n');

            feedback.debug(module, buffer.ToString());
          }
        }

        // Logged once per request, and only when at least one session matched.
        if ((component != null) && feedback.isDebugEnabled(module))
        {
          StringBuilder buffer = new StringBuilder();

          buffer.Append("BizRecording component recorded").Append("\nName=").Append(wrapper.getName())
            .Append("\nPath=").Append(wrapper.getPath()).Append("\nDate=").Append(wrapper.getRecordingDate())
            .Append("\nAddress=").Append(wrapper.getServerAddress()).Append("\nPort=").Append(wrapper.getServerPort())
            .Append("\nRequestHeader=\n").Append(wrapper.getRequestHeader()).Append("\nRequestBody=")
            .Append(wrapper.getRequestBody()).Append("\nResponseHeader=\n").Append(wrapper.getResponseHeader())
            .Append("\nResponseBody=").Append(wrapper.getResponseBody()).Append('\n');

          feedback.debug(module, buffer.ToString());
        }
      }
      catch (ThreadAbortException e)
      {
        // don't log this
        throw e;
      }
      catch (Exception e)
      {
        feedback.debug(module, "Failed to record in ProcessBizDefRecording", e);
      }
    }
  }
}
