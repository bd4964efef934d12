/*
 * Traces a web service call as a blame point. On start it names the component, reads namespace,
 * service and operation name from the invocation data, attaches the non-empty ones to the
 * component tracer, registers itself as the data's parameter callback and starts the blame point
 * trace. When the tracer has a service parameter, the metric is then flagged to stall propagation.
 * The callback repeats the same lookup but writes into the map it is given.
 */
using com.melsabex.introscope.agent.blame;
using com.melsabex.util.feedback;

using System;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util.properties;
using com.melsabex.powerpack.webservices.dotnet;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.powerpack.webservices.@extension.agent.trace
{
    public class WebServiceBlamePointTracer : BlamePointTracer, IInvocationDataParameterCallback
    {
        /// <summary>
        /// isServiceContext checks only whether this tracer parameter is present, not what value it
        /// holds.
        /// </summary>
        private const string kServiceTag = "service";

        /// <summary>
        /// Taken from the agent once; each use checks it for null, so a missing channel just drops
        /// the debug output.
        /// </summary>
        private IModuleFeedbackChannel logger;

        public WebServiceBlamePointTracer(IAgent agent, AttributeListing attributeListing, ProbeIdentification probeIdentification, object sample)
            : base(agent, attributeListing, probeIdentification, sample)
        {
            logger = agent.IAgent_getModuleFeedback();
        }

        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            if (logger != null && logger.isDebugEnabled())
                logger.debug("WebServiceBlamePointTracer:ITracer_startTrace");

            // The name is stored at this tracer's index and reused for the trace start and the
            // stall flag, so all three refer to the same metric.
            String fullMetricName = getComponentName(data);
            data.setComponentNameAt(fullMetricName, tracerIndex);

            // Get the invocation variables and add them to the
            // synchronized transaction trace component tracer.
            String nameSpace = (String)data.get_Renamed(KConstants.kNamespaceKey);
            String serviceName = (String)data.get_Renamed(KConstants.kServiceNameKey);
            String operationName = (String)data.get_Renamed(KConstants.kOperationNameKey);

            // Null and empty both count as no operation name, and either one falls back to the
            // probed method's name.
            if (operationName == null || operationName.Length == 0)
            {
                // try to get it from the invoked method		
                if (logger != null && logger.isDebugEnabled())
                    logger.debug("WebServiceBlamePointTracer:ITracer_startTrace : operationname is null, using method name");
                operationName = data.getProbeInformation().getProbeIdentification().getProbeMethodName();
            }

            if (logger != null && logger.isDebugEnabled())
            {
                logger.debug("WebServiceBlamePointTracer : namespace" + nameSpace);
                logger.debug("WebServiceBlamePointTracer : serviceName" + serviceName);
                logger.debug("WebServiceBlamePointTracer : operationName" + operationName);
            }

            // Empty or missing values are not added to the component tracer.
            if (serviceName != null && serviceName.Length > 0)
                getComponentTracer().addExtraParameter(KConstants.kTTParamNameSpace, serviceName);
            if (nameSpace != null && nameSpace.Length > 0)
                getComponentTracer().addExtraParameter(KConstants.kTTParamNameSpace, nameSpace);
            if (operationName != null && operationName.Length > 0)
                getComponentTracer().addExtraParameter(KConstants.kTTParamOperation, operationName);

            // The callback is set only when none is initialized yet, so an existing one is not
            // replaced.
            if (!data.isParameterCallbackInitialized())
                data.setParameterCallback(this);

            // The stall flag below is set after the trace has started, on the same metric name.
            doStartBlamePointTrace(tracerIndex, data, fullMetricName);

            // if service context, also stall
            if (isServiceContext())
                getComponentTracer().setComponentMetricPropagateFlag(fullMetricName, IBoundaryBlameStack_Fields.kMetricPropagateStall);
        }

        protected internal virtual bool isServiceContext()
        {
            if (getParameter(kServiceTag) != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Fills the given map at callback time with the same values ITracer_startTrace adds to the
        /// component tracer, including the method-name fallback for the operation.
        /// </summary>
        public virtual void IInvocationDataParameterCallback_addParameters(InvocationData data, MapGlue parameters)
        {
            // Get the invocation variables and add them to the
            // parameter map.
            String nameSpace = (String)data.get_Renamed(KConstants.kNamespaceKey);
            String serviceName = (String)data.get_Renamed(KConstants.kServiceNameKey);
            String operationName = (String)data.get_Renamed(KConstants.kOperationNameKey);

            if (operationName == null || operationName.Length == 0)
            {
                // try to get it from the invoked method		
                if (logger != null && logger.isDebugEnabled())
                    logger.debug("WebServiceBlamePointTracer:ITracer_startTrace : operationname is null, using method name");
                operationName = data.getProbeInformation().getProbeIdentification().getProbeMethodName();
            }

            if (logger != null && logger.isDebugEnabled())
            {
                logger.debug("WebServiceBlamePointTracer : namespace" + nameSpace);
                logger.debug("WebServiceBlamePointTracer : serviceName" + serviceName);
                logger.debug("WebServiceBlamePointTracer : operationName" + operationName);
            }

            // Only non-empty values are put into the map.
            if (serviceName != null && serviceName.Length > 0)
                parameters.put(KConstants.kTTParamNameSpace, serviceName);
            if (nameSpace != null && nameSpace.Length > 0)
                parameters.put(KConstants.kTTParamNameSpace, nameSpace);
            if (operationName != null && operationName.Length > 0)
                parameters.put(KConstants.kTTParamOperation, operationName);
        }
    }
}
