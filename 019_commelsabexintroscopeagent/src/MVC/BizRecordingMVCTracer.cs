/*
 * Records web requests for active business-recording sessions. The factory hands out a
 * BizRecordingMVCTracerInstance only when three conditions hold: the agent's recording
 * administrator exists, it holds at least one session, and no instance is already stored in the
 * static slot. releaseTracer clears that slot, so each allocate must be paired with a release. The
 * instance captures the request and response into a BizRecordingDataWrapper in startTrace.
 * finishTrace then passes that wrapper to ProcessBizDefRecording, which builds one recorded
 * component and sends it to every session that accepts the client address and language and has a
 * connector.
 */
using System;
using System.Text;
using System.Web;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.bizrecording;
using com.melsabex.introscope.agent.common.util;
using com.melsabex.introscope.agent.enterprise;
using com.melsabex.introscope.agent.trace;
using com.melsabex.isengard.messageprimitives;
using com.melsabex.isengard.messageprimitives.service;
using com.melsabex.introscope.spec.common.bizrecording;
using com.melsabex.introscope.spec.server.beans.bizrecording;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using com.melsabex.wilyassert;

namespace com.melsabex.introscope.agent.MVC
{
    /// <summary>
    /// Decides for each invocation whether a recording tracer is created, and keeps the live
    /// instance in fThreadLocalInstance until it is released.
    /// </summary>
    public class BizRecordingMVCTracer : ATracerFactory
    {
        /// <summary>
        /// Obtained by casting the agent to EnterpriseAgent. When it is null, isShutoff reports
        /// true and no tracer is ever allocated.
        /// </summary>
        private readonly BizRecordingAdministrator fAdministrator;
        /// <summary>
        /// Static, so it is shared by every factory instance. It holds the tracer that was
        /// allocated and not yet released, and a non-null value blocks further allocation until
        /// release.
        /// </summary>
        private static readonly ThreadLocalGlue fThreadLocalInstance = new ThreadLocalGlue();

        public BizRecordingMVCTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
            fAdministrator = ((EnterpriseAgent)getAgent()).getBizRecordingAdministrator();
        }

        public override int ITracerFactory_getVersion()
        {
            return 1;
        }

        public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
        {
            return ReentrancyLevel.kNone;
        }

        public override bool ITracerFactory_isShutoff()
        {
            // Shut off when there is no administrator, or when a previously allocated instance has
            // not yet been released.
            return fAdministrator == null || fThreadLocalInstance.getValue() != null;
        }

        public override ITracer ITracerFactory_allocateTracer(int tracerIndex, InvocationData data)
        {
            if (ITracerFactory_isShutoff())
            {
                return null;
            }

            // The instance keeps this same map and checks its size again at start and at finish.
            MapGlue bizrecordingSessions = fAdministrator.getBizRecordingSessions();
            // With no sessions, null is returned and the slot stays empty.
            if (bizrecordingSessions.size() > 0)
            {
                BizRecordingMVCTracerInstance tracerInstance = new BizRecordingMVCTracerInstance(getAgent(), bizrecordingSessions);
                // Stored before returning, so releaseTracer can check that it receives the same
                // instance.
                fThreadLocalInstance.setValue(tracerInstance);

                return tracerInstance;
            }

            return null;
        }

        public override void ITracerFactory_releaseTracer(int tracerIndex, ITracer tracer)
        {
            // The tracer passed to release is expected to be the one that allocate stored.
            Assertion.melsabexAssert(tracer == fThreadLocalInstance.getValue());

            // Clearing the slot lets isShutoff return false again, so the next allocation can
            // proceed.
            fThreadLocalInstance.setValue(null);
        }
    }

    /// <summary>
    /// One instance exists per allocated invocation; it holds the captured request data between
    /// startTrace and finishTrace.
    /// </summary>
    public class BizRecordingMVCTracerInstance : ITracer
    {
        private static readonly Module module = new Module("BizRecordingMVCTracerInstance");

        private readonly IAgent fAgent;
        private readonly IModuleFeedbackChannel fFeedback;
        private readonly MapGlue fSessions;
        /// <summary>
        /// Stays null if startTrace returned early or failed. Any exception ProcessBizDefRecording
        /// then raises is caught there and logged at debug level.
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
            // Reset before the session check, so each trace begins with reset wrapper thread-local
            // data even when nothing will be recorded.
            BizRecordingDataWrapper.resetThreadLocalData();

            if (fSessions.size() == 0)
            {
                return;
            }

            try
            {
                object req = Helper.GetRequestFromCacheOrViaReflection(data);

                // A direct HttpRequest is used as is; otherwise the wrapped instance is read from
                // the _httpRequest field.
                HttpRequest request = req as HttpRequest;
                if (request == null)
                {
                    // try System.Web.HttpRequestWrapper
                    object obj = Helper.GetField(req, "_httpRequest");
                    // Either lookup can leave request null; the wrapper is still built with that
                    // null.
                    request = obj as HttpRequest;
                }

                // The response goes through the same two-step lookup as the request, using the
                // _httpResponse field.
                object resp = Helper.GetResponseFromCacheOrViaReflection(data);
                HttpResponse response = resp as HttpResponse;

                if (response == null)
                {
                    // try System.Web.HttpResponseWrapper
                    object obj = Helper.GetField(resp, "_httpResponse");
                    response = obj as HttpResponse;
                }

                // Assigned only when every lookup above completed without throwing. An exception
                // leaves fWrapper null and is only logged.
                fWrapper = new BizRecordingDataWrapper(data, request, response);
            }
            catch (Exception ex)
            {
                fFeedback.debug(module, "Failed to start recording in BizRecordingTracer", ex);
            }
        }

        public virtual void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            // Same early exit as startTrace: with no sessions, nothing is sent.
            if (fSessions.size() == 0)
            {
                return;
            }

            // State is passed explicitly to the static helper. Exceptions inside it are logged
            // rather than propagated, except ThreadAbortException.
            ProcessBizDefRecording(fSessions, fWrapper, fFeedback);
        }

        private static void ProcessBizDefRecording(MapGlue sessions, BizRecordingDataWrapper wrapper, IModuleFeedbackChannel feedback)
        {
            // Created lazily on the first matching session and reused for every later match, so
            // the component is built once however many sessions accept the request.
            BizTransactionRecordedComponent bizTransactionRecordedComponent = null;
            try
            {
                // The address and language values are read once and then tested against each
                // session's filters.
                string remoteAddress = wrapper.getRemoteAddress();
                string acceptLanguage = wrapper.getAcceptLanguage();
                // Entries are walked in the map's own order. Each value must be a
                // BizRecordingSession; otherwise the cast throws and the remaining sessions are
                // skipped.
                IteratorGlue iterator_sessions = ((CollectionGlue)sessions.entrySet()).iterator();
                while (iterator_sessions.hasNext())
                {
                    MapEntryGlue sessionEntry = (MapEntryGlue)iterator_sessions.next();
                    BizRecordingSession session = (BizRecordingSession)sessionEntry.getValue();

                    // A session whose filters reject the values gets only a debug message that
                    // lists the values next to the filters.
                    if (session.matches(remoteAddress, acceptLanguage))
                    {
                        if (bizTransactionRecordedComponent == null)
                        {
                            bizTransactionRecordedComponent = new BizTransactionRecordedComponent();
                            bizTransactionRecordedComponent.setName(wrapper.getName());
                            bizTransactionRecordedComponent.setPathParams(wrapper.getPath());
                            bizTransactionRecordedComponent.setRecordingDate(wrapper.getRecordingDate());
                            bizTransactionRecordedComponent.setServerIPAddress(wrapper.getServerAddress());
                            bizTransactionRecordedComponent.setServerPort(wrapper.getServerPort());
                            bizTransactionRecordedComponent.setRequestHeader(wrapper.getRequestHeader());
                            bizTransactionRecordedComponent.setRequestBody(wrapper.getRequestBody());
                            bizTransactionRecordedComponent.setResponseHeader(wrapper.getResponseHeader());
                            bizTransactionRecordedComponent.setResponseBody(wrapper.getResponseBody());
                        }

                        // A matching session without a connector still causes the component to be
                        // built, but nothing is sent to it.
                        if (session.getConnector() != null)
                        {
                            try
                            {
                                IEMBizRecordingServiceCallback sessionCaller = (IEMBizRecordingServiceCallback)session.getConnector().getInterface();
                                sessionCaller.recordComponent(session.getSessionId(), bizTransactionRecordedComponent);
                            }
                            catch (ConnectionException ce)
                            {
                                // Connection and service failures are logged for that session
                                // only, and the loop continues with the next session.
                                feedback.debug(module, "ConnectionException in ProcessBizDefRecording", ce);
                            }
                            catch (ServiceException se)
                            {
                                feedback.debug(module, "ServiceException in ProcessBizDefRecording", se);
                            }
                        }
                    }
                    else if (feedback.isDebugEnabled())
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append("BizRecording component rejected")
                            .Append("\nAddress=").Append(remoteAddress).Append(" vs ClientIPFilter=").Append(session.getClientIpFilter())
                            .Append("\nLanguage=").Append(acceptLanguage).Append(" vs LanguageFilter=").Append(session.getLanguageFilter())
                            .Append('\n');

                        feedback.debug(module, sb.ToString());
                    }
                }

                // This summary is logged only when at least one session matched.
                if (bizTransactionRecordedComponent != null && feedback.isDebugEnabled(module))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("BizRecording component recorded")
                        .Append("\nName="+wrapper.getName())
                        .Append("\nPath=" + wrapper.getPath())
                        .Append("\nDate=" + wrapper.getRecordingDate())
                        .Append("\nAddress=" + wrapper.getServerAddress())
                        .Append("\nPort=" + wrapper.getServerPort())
                        .Append("\nRequestHeader=\n"+wrapper.getRequestHeader())
                        .Append("\nRequestBody=" + wrapper.getRequestBody())
                        .Append("\nResponseHeader=\n" + wrapper.getResponseHeader())
                        .Append("\nResponseBody=" + wrapper.getResponseBody())
                        .Append('\n');

                    feedback.debug(module, sb.ToString());
                }
            }
            catch (System.Threading.ThreadAbortException e)
            {
                // Rethrown so that the general handler below does not treat a thread abort as an
                // ordinary recording failure.
                throw e;
            }
            catch (Exception e)
            {
                feedback.debug(module, "Failed to record in ProcessBizDefRecording", e);
            }
        }
    }
}
