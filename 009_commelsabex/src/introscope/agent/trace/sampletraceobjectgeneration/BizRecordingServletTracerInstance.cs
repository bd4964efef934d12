using System.Web;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.bizrecording;
using com.melsabex.introscope.spec.common.bizrecording;
using com.melsabex.introscope.spec.server.beans.bizrecording;
using Helper = com.melsabex.introscope.agent.common.util.Helper;

namespace com.melsabex.introscope.agent.trace.sampletraceobjectgeneration
{
	/// <summary>
	/// Records one web request for the business recording sessions that were open when it
	/// started: at start it captures the request (and starts copying the response), at finish it
	/// sends the recorded component to the server callback of every session whose client address
	/// and language filters the request matches.
	/// </summary>
	public class BizRecordingServletTracerInstance : ITracer
	{
		private readonly IAgent fAgent;
		private readonly MapGlue fSessions;
		private BizRecordingDataWrapper fRecording;

		public BizRecordingServletTracerInstance(IAgent agent, MapGlue sessions)
		{
			fAgent = agent;
			fSessions = sessions;
		}

		public virtual void ITracer_startTrace(int tracerIndex, InvocationData data)
		{
			BizRecordingDataWrapper.resetThreadLocalData();
			HttpContext context = Helper.GetHttpContext(data.getInvocationParameterCount() > 0 ? data.getInvocationParameterAsObject(0) : null);
			if (context != null)
			{
				fRecording = new BizRecordingDataWrapper(data, context.Request, context.Response);
			}
		}

		public virtual void ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
			if (fRecording == null)
			{
				return;
			}
			BizTransactionRecordedComponent component = new BizTransactionRecordedComponent();
			component.setRecordingDate(fRecording.getRecordingDate());
			component.setName(fRecording.getName());
			component.setPathParams(fRecording.getPath());
			component.setServerIPAddress(fRecording.getServerAddress());
			component.setServerPort(fRecording.getServerPort());
			component.setRequestHeader(fRecording.getRequestHeader());
			component.setRequestBody(fRecording.getRequestBody());
			component.setResponseHeader(fRecording.getResponseHeader());
			component.setResponseBody(fRecording.getResponseBody());
			IteratorGlue sessions = fSessions.values().iterator();
			while (sessions.hasNext())
			{
				BizRecordingSession session = (BizRecordingSession) sessions.next();
				if (session.getConnector() != null && session.matches(fRecording.getRemoteAddress(), fRecording.getAcceptLanguage()))
				{
					try
					{
						((IEMBizRecordingServiceCallback) session.getConnector().getInterface()).recordComponent(session.getSessionId(), component);
					}
					catch (System.Threading.ThreadAbortException)
					{
						throw;
					}
					catch (System.Exception e)
					{
						fAgent.IAgent_getModuleFeedback().debug(e);
					}
				}
			}
			fRecording = null;
		}
	}
}
